/*
 * Edits the filter's settings stored in a web.config under an application folder: it loads them
 * into the form's controls and copies back only the fields the user changed. Setting AppLocation
 * loads the file and makes sure a cookie secret exists. The form's Load event loads the file again
 * and fills the controls. The Save and Close buttons both check the secret confirmation and then
 * run a compare pass that writes changed control values into the shared settings object. The
 * handlers only set SaveRequired. Writing the file is left to whoever calls SaveSettings, which
 * also offers an IIS restart.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using com.cydalix.filter.config.Properties;
using com.cydalix.pinsafe;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Globalization;

namespace com.cydalix.filter.config
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Single settings object shared by loading, the compare pass, saving and the public
        /// Settings property; every read and write of configuration goes through it.
        /// </summary>
        private readonly PINsafeSettings settings = new PINsafeSettings(false);

        private string appLocation;
        /// <summary>
        /// Set when a cookie secret is generated or a save succeeds. SaveSettings reads it to
        /// decide whether to offer an IIS restart.
        /// </summary>
        private bool settingsChanged;
        private string configFile;
        /// <summary>
        /// Result of the most recent LoadSettings call; it stays true until a load is attempted.
        /// </summary>
        private bool settingsValid = true;

        private string webFolder;

        public ConfigForm()
        {
            SaveRequired = false;
            InitializeComponent();
            settingsChanged = false;
        }

        public string AppLocation
        {
            get { return appLocation; }
            set
            {
                // The config path is built by appending "\\web.config", so
                // "C:\\inetpub\\wwwroot\\app" gives "C:\\inetpub\\wwwroot\\app\\web.config".
                // CheckCookieSecret runs even when the load reports failure.
                appLocation = value;
                configFile = appLocation + "\\web.config";
                settingsValid = settings.LoadSettings(configFile);
                CheckCookieSecret();
            }
        }

        public bool SettingsValid
        {
            get { return settingsValid; }
        }

        public void SaveSettings()
        {
            // If the write fails, settingsChanged keeps its earlier value, so a secret generated
            // earlier still leads to the restart prompt.
            if (settings.SaveSettings(configFile))
            {
                settingsChanged = true;
            }
            else
            {
                MessageBox.Show(string.Format(Resources.Failed_to_save_changes, configFile),
                    Resources.Error_saving_changes, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!settingsChanged)
            {
                return;
            }

            if (MessageBox.Show(Resources.Settings_have_changed, Resources.Restart_IIS, MessageBoxButtons.YesNo) ==
                DialogResult.Yes)
            {
                ResetIIS();
            }
            // Cleared so a later call does not prompt again unless something new has changed.
            settingsChanged = false;
        }

        public string WebFolder
        {
            get { return webFolder; }
            set
            {
                // Keeps the visible label in step with the stored folder.
                lblWebFolder.Text = value;
                webFolder = value;
            }
        }

        /// <summary>
        /// Set to true only by the Save button or by answering Yes to the closing prompt; the
        /// caller reads it after the form closes.
        /// </summary>
        public bool SaveRequired { get; private set; }

        public PINsafeSettings Settings
        {
            get { return settings; }
        }

        public bool ChangeLogonPage
        {
            get { return chkUpdatePage.Checked; }
        }

        private void SetValues()
        {
            //Load settings from config file
            settingsValid = settings.LoadSettings(configFile);
            if (!settingsValid)
            {
                return;
            }
            CheckCookieSecret();
            txtServer.Text = settings.Server;
            txtPort.Text = settings.Port.ToString(CultureInfo.InvariantCulture);
            txtContext.Text = settings.Context;
            txtSecret.Text = settings.Secret;
            txtSecret2.Text = settings.Secret;
            // Index 1 is "https" and index 0 is "http", matching the order of the drop-down items.
            drpSecure.SelectedIndex = settings.Ssl ? 1 : 0;
            chkSelfSigned.Checked = settings.AcceptSelfSigned;
            chkAllowUnknown.Checked = settings.AllowNonPINsafeUsers;
            chkIgnoreDomainPrefix.Checked = settings.IgnoreDomainPrefix;
            chkIgnoreDomainSuffix.Checked = settings.IgnoreDomainSuffix;
            txtLogonPath.Text = settings.LogonUrl;
            txtLogoffPath.Text = settings.LogoffUrl;
            txtExcPaths.Lines = settings.ExcludedPaths;
            chkShowImage.Checked = settings.ShowTURing;
            chkRequestString.Checked = settings.ShowMessage;
            chkBlankImage.Checked = settings.ShowBlankImageForUnknownUser;
            txtUsernameField.Text = settings.UsernameField;
            txtUseridField.Text = settings.UseridField;
            txtOTCField.Text = settings.OTCField;
        }

        /// <summary>
        /// Both secret boxes start with the stored secret, so an unchanged secret needs no
        /// confirmation. Only a new secret must match the confirm box; on a mismatch the method
        /// focuses that box and returns false.
        /// </summary>
        private bool CheckSecret()
        {
            if (String.CompareOrdinal(txtSecret.Text, settings.Secret) == 0)
            {
                return true;
            }
            if (String.CompareOrdinal(txtSecret.Text, txtSecret2.Text) != 0)
            {
                MessageBox.Show(Resources.Secrets_do_not_match, Resources.Error, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                txtSecret2.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each control value that differs from settings into settings and reports whether
        /// any did. It changes settings even if the user later declines to save.
        /// </summary>
        private bool CheckValues()
        {
            bool changed = false;
            //Check server URI
            if (String.CompareOrdinal(txtServer.Text, settings.Server) != 0)
            {
                settings.Server = txtServer.Text;
                changed = true;
            }
            int p;
            // Text that is not a number is ignored: "abc" leaves Port unchanged and does not count
            // as a change.
            if (int.TryParse(txtPort.Text, out p) && p != settings.Port)
            {
                settings.Port = p;
                changed = true;
            }
            if (String.CompareOrdinal(txtContext.Text, settings.Context) != 0)
            {
                settings.Context = txtContext.Text;
                changed = true;
            }
            if (String.CompareOrdinal(txtSecret.Text, settings.Secret) != 0)
            {
                settings.Secret = txtSecret.Text;
                changed = true;
            }
            // Only indexes 0 and 1 are tested, so with nothing selected (-1) the Ssl value is
            // kept.
            if (((drpSecure.SelectedIndex == 0) && (settings.Ssl)) || ((drpSecure.SelectedIndex == 1) && (!settings.Ssl)))
            {
                settings.Ssl = drpSecure.SelectedIndex == 1;
                changed = true;
            }
            if (chkSelfSigned.Checked != settings.AcceptSelfSigned)
            {
                settings.AcceptSelfSigned = chkSelfSigned.Checked;
                changed = true;
            }
            if (chkAllowUnknown.Checked != settings.AllowNonPINsafeUsers)
            {
                settings.AllowNonPINsafeUsers = chkAllowUnknown.Checked;
                changed = true;
            }
            if (chkIgnoreDomainPrefix.Checked != settings.IgnoreDomainPrefix)
            {
                settings.IgnoreDomainPrefix = chkIgnoreDomainPrefix.Checked;
                changed = true;
            }
            if (chkIgnoreDomainSuffix.Checked != settings.IgnoreDomainSuffix)
            {
                settings.IgnoreDomainSuffix = chkIgnoreDomainSuffix.Checked;
                changed = true;
            }
            if (chkShowImage.Checked != settings.ShowTURing)
            {
                settings.ShowTURing = chkShowImage.Checked;
                changed = true;
            }
            if (chkRequestString.Checked != settings.ShowMessage)
            {
                settings.ShowMessage = chkRequestString.Checked;
                changed = true;
            }
            if (chkBlankImage.Checked != settings.ShowBlankImageForUnknownUser)
            {
                settings.ShowBlankImageForUnknownUser = chkBlankImage.Checked;
                changed = true;
            }
            if (String.CompareOrdinal(txtLogonPath.Text, settings.LogonUrl) != 0)
            {
                settings.LogonUrl = txtLogonPath.Text;
                changed = true;
            }
            if (String.CompareOrdinal(txtLogoffPath.Text, settings.LogoffUrl) != 0)
            {
                settings.LogoffUrl = txtLogoffPath.Text;
                changed = true;
            }
            string[] paths = txtExcPaths.Lines;
            string[] oldExcPaths = settings.ExcludedPaths;
            // A different line count replaces the list at once. With equal counts, lines are
            // compared by position, so ["/a","/b"] against ["/a","/c"] differs at index 1.
            if (paths.Length != oldExcPaths.Length)
            {
                settings.ExcludedPaths = paths;
                changed = true;
            }
            else if (paths.Where((t, idx) => String.CompareOrdinal(t, oldExcPaths[idx]) != 0).Any())
            {
                settings.ExcludedPaths = paths;
                changed = true;
            }
            if (String.CompareOrdinal(txtUsernameField.Text, settings.UsernameField) != 0)
            {
                settings.UsernameField = txtUsernameField.Text;
                changed = true;
            }
            if (String.CompareOrdinal(txtUseridField.Text, settings.UseridField) != 0)
            {
                settings.UseridField = txtUseridField.Text;
                changed = true;
            }
            if (String.CompareOrdinal(txtOTCField.Text, settings.OTCField) != 0)
            {
                settings.OTCField = txtOTCField.Text;
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// The secret is checked first. CheckValues runs before SaveRequired is tested, so the
        /// controls are always copied into settings; swapping the two operands would let Save close
        /// without copying. Yes marks a save and exits, No exits without one, and Cancel keeps the
        /// form open.
        /// </summary>
        private bool AllowExit()
        {
            if (!CheckSecret())
            {
                return false;
            }
            if (CheckValues() && (!SaveRequired))
            {
                switch (MessageBox.Show(Resources.Save_changes, Resources.Program_Closing,
                    MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.Yes:
                        SaveRequired = true;
                        break;
                    case DialogResult.No:
                        return true;
                    case DialogResult.Cancel:
                        return false;
                }
            }
            return true;
        }

        private static void ResetIIS()
        {
            // Waits for iisreset to finish so the confirmation message shows only after the
            // restart; Process.Start can return null.
            using (Process iisreset = Process.Start("iisreset", "/noforce"))
            {
                if (iisreset != null) iisreset.WaitForExit();
            }
            MessageBox.Show(Resources.IIS_restarted, Resources.Restart_IIS, MessageBoxButtons.OK);
        }

        //Event Handlers
        #region Event Handlers

        private void BtnSaveClick(object sender, EventArgs e)
        {
            // Setting SaveRequired before AllowExit means the "save changes" prompt is skipped,
            // because the user has already asked to save.
            if (!CheckSecret())
            {
                return;
            }
            SaveRequired = true;
            if (AllowExit())
            {
                Close();
            }
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            if (AllowExit())
            {
                Close();
            }
        }

        private void ConfigFormLoad(object sender, EventArgs e)
        {
            // The controls are filled from configFile, so AppLocation must be set before the form
            // is shown.
            SetValues();
        }

        #endregion

        private void BtnSetFolderClick(object sender, EventArgs e)
        {
            // The folder browser opens at the current folder.
            var dlg = new FolderBrowserDialog {SelectedPath = webFolder};
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            WebFolder = dlg.SelectedPath;
            // Goes through the WebFolder setter so the label and field both get the trailing
            // backslash: "D:\\site" becomes "D:\\site\\".
            if (!WebFolder.EndsWith("\\"))
            {
                WebFolder += "\\";
            }
        }

        /// <summary>
        /// Generates a secret only when the stored one is null or empty, and sets settingsChanged
        /// so SaveSettings offers the restart.
        /// </summary>
        private void CheckCookieSecret()
        {
            if (!string.IsNullOrEmpty(settings.CookieSecret))
            {
                return;
            }
            settings.CookieSecret = GenSecret();
            settingsChanged = true;
        }

        private static string GenSecret()
        {
            // 48 random bytes encode to exactly 64 Base64 characters with no padding, since 48 / 3
            // × 4 = 64.
            var b = new byte[48];
            var crng = new RNGCryptoServiceProvider();
            crng.GetBytes(b);
            return Convert.ToBase64String(b);
        }
    }
}
