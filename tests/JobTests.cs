/*
 * Drives the configuration tool end to end for each of its jobs: opening a site, saving, closing,
 * changing the folder, installing into a site and uninstalling. A Tool is scripted before Run:
 * each On handler acts on the window with that title when it appears, and each Answer picks a
 * button in a message box with that title. Both are used in the order given, so one title can be
 * handled more than once. Tool.Messages records each answered box as title, colon, text, and Run
 * returns a number the tests check. Site builds the test folders and reads back web.config and the
 * sign-in page.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.cydalix.filter.config.Properties;
using com.cydalix.pinsafe;
using Xunit;

namespace com.cydalix.filter.config.Tests
{
    /// <summary>
    /// The jobs of the tool, each started as a user starts it and run in a process of its own.
    /// </summary>
    public class JobTests
    {
        private const string RESTART = "Restart IIS now?";
        /// <summary>
        /// The same path that Publish builds for its gac folder, so the GAC side of install and
        /// uninstall can be checked on disk.
        /// </summary>
        private static readonly string GAC = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "gac");

        [Fact]
        public void OpenShowsTheSiteSettingsAndRemembersTheFolder()
        {
            // When InOwnProcess returns false the test returns at once, and the body runs only
            // where it returns true; the same guard opens every test here.
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            // The settings are saved through PINsafeSettings first, so the window has stored
            // values to show rather than defaults.
            PINsafeSettings saved = new PINsafeSettings(false)
            {
                Server = "auth.local", Port = 9443, Ssl = true, ExcludedPaths = new[] { "/public", "/health" },
                ShowTURing = true, OTCField = "otc"
            };
            Assert.True(saved.SaveSettings(Path.Combine(site, "web.config")));

            object[] shown = null;
            // The handler copies the control values while the window is open and then closes it;
            // they are compared only after Run has returned.
            new Tool().On(Tool.CONFIG_WINDOW, form =>
            {
                shown = new object[]
                {
                    Tool.Find<TextBox>(form, "txtServer").Text, Tool.Find<TextBox>(form, "txtPort").Text,
                    Tool.Find<ComboBox>(form, "drpSecure").Text, Tool.Find<TextBox>(form, "txtExcPaths").Lines,
                    Tool.Find<CheckBox>(form, "chkShowImage").Checked, Tool.Find<TextBox>(form, "txtOTCField").Text,
                    Tool.Find<Label>(form, "lblWebFolder").Text
                };
                Tool.Click(form, "Close");
            }).Run(site);

            // Port 9443 shows as text, Ssl true as "https" in drpSecure, ExcludedPaths as one line
            // each, ShowTURing as the chkShowImage tick, and the folder with a trailing backslash.
            Assert.Equal(new object[] { "auth.local", "9443", "https", new[] { "/public", "/health" }, true, "otc", site + "\\" }, shown);
            // Reload rereads the stored user settings, so the assertion sees what the tool
            // persisted rather than a value cached in this process.
            Settings.Default.Reload();
            Assert.Equal(site + "\\", Settings.Default.WebFolder);
        }

        [Fact]
        public void SaveWritesTheSettingsAndRestartsIIS()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            // Two boxes share the restart title: Yes answers the question, and OK dismisses the
            // result box that follows, which becomes the last recorded message.
            Tool tool = new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    Tool.Find<TextBox>(form, "txtServer").Text = "auth.local";
                    Tool.Find<TextBox>(form, "txtPort").Text = "9443";
                    Tool.Click(form, "Save");
                })
                .Answer(RESTART, "Yes")
                .Answer(RESTART, "OK");

            Assert.Equal(0, tool.Run(site));

            PINsafeSettings saved = Site.Load(site);
            Assert.Equal("auth.local", saved.Server);
            Assert.Equal(9443, saved.Port);
            // CookieSecret defaults to empty and the window never set it, yet 64 characters come
            // back, so saving fills it in.
            Assert.Equal(64, saved.CookieSecret.Length);
            // Stripping the settings block must give back the starting file, which shows the save
            // changed nothing else in web.config.
            Assert.Equal(Site.WEB_CONFIG, Site.WithoutBlock(Site.Config(site)));
            Assert.Equal(RESTART + ": Successfully restarted IIS", tool.Messages.Last());

            // A web.config that can no longer be written by the time of the save is reported.
            Tool failed = new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    // Deleting web.config while the window is open makes SaveSettings fail as it
                    // does for any missing file; the tool shows one error box and still returns 0.
                    File.Delete(Path.Combine(site, "web.config"));
                    Tool.Find<TextBox>(form, "txtServer").Text = "other.local";
                    Tool.Click(form, "Save");
                })
                .Answer("Error saving changes", "OK");
            Assert.Equal(0, failed.Run(site));
            Assert.StartsWith("Error saving changes: Failed to save changes", failed.Messages.Single());
        }

        [Fact]
        public void CloseAsksWhetherToSave()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            // Cancel keeps the window; the values already taken from it then close it unasked.
            Tool cancel = Edit(site)
                .Answer(Tool.CLOSING, "Cancel")
                .On(Tool.CONFIG_WINDOW, form => Tool.Click(form, "Close"));
            Assert.Equal(0, cancel.Run(site));
            // Cancel saved nothing, so web.config is still the file Site.Make wrote.
            Assert.Equal(Site.WEB_CONFIG, Site.Config(site));

            Assert.Equal(0, Edit(site).Answer(Tool.CLOSING, "No").Run(site));
            Assert.Equal(Site.WEB_CONFIG, Site.Config(site));

            // Yes saves the edited server before closing, and the restart question that the save
            // raises is declined.
            Tool yes = Edit(site).Answer(Tool.CLOSING, "Yes").Answer(RESTART, "No");
            Assert.Equal(0, yes.Run(site));
            Assert.Equal("auth.local", Site.Load(site).Server);
        }

        [Fact]
        public void SaveStopsWhenTheSecretsDiffer()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            Tool tool = new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    // The secret and its confirmation differ by one character, which makes Save
                    // show an "Error" box instead of writing.
                    Tool.Find<TextBox>(form, "txtSecret").Text = "secret";
                    Tool.Find<TextBox>(form, "txtSecret2").Text = "secret!";
                    Tool.Click(form, "Save");
                })
                .Answer("Error", "OK")
                // The window stayed: putting the stored secret back lets it close unchanged.
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    Tool.Find<TextBox>(form, "txtSecret").Text = "";
                    Tool.Click(form, "Close");
                });

            Assert.Equal(0, tool.Run(site));
            // That error box is the only message and web.config is unchanged, so the mismatch
            // stopped the save entirely.
            Assert.Equal(new[] { "Error: <0>" }, tool.Messages);
            Assert.Equal(Site.WEB_CONFIG, Site.Config(site));
        }

        [Fact]
        public void ChangeSetsTheSiteFolder()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            // A second fresh folder, so the label and the remembered WebFolder can only show it if
            // the change took effect.
            string other = Site.Make();
            string label = null;
            new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    Tool.Find<TabControl>(form, "tabControl1").SelectedIndex = 1;
                    Tool.Click(form, "Change...");
                })
                .On("Browse For Folder", dialog =>
                {
                    // Picks the folder in the dialog behind Mono's window, as a click in its tree would.
                    FolderBrowserDialog browser = (FolderBrowserDialog)dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                    browser.SelectedPath = other;
                    Tool.Click(dialog, "OK");
                })
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    label = Tool.Find<Label>(form, "lblWebFolder").Text;
                    Tool.Click(form, "Close");
                })
                .Run(site);

            // The chosen folder gains a trailing backslash both on the label and in the stored
            // setting.
            Assert.Equal(other + "\\", label);
            Settings.Default.Reload();
            Assert.Equal(other + "\\", Settings.Default.WebFolder);
        }

        [Fact]
        public void InstallCustomisesTheSiteOnce()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            Install(site);

            // Both assemblies go into the site's Bin folder and into the gac folder, and two .aspx
            // pages are copied into the site root.
            Assert.True(File.Exists(Path.Combine(site, "Bin", "PINsafeASPNetFilter.dll")));
            Assert.True(File.Exists(Path.Combine(site, "Bin", "PINsafeClient.dll")));
            Assert.True(File.Exists(Path.Combine(site, "pinsafe_image.aspx")));
            Assert.True(File.Exists(Path.Combine(site, "exists.aspx")));
            Assert.True(File.Exists(Path.Combine(GAC, "PINsafeASPNetFilter.dll")));
            Assert.True(File.Exists(Path.Combine(GAC, "PINsafeClient.dll")));
            string config = Site.Config(site);
            Assert.Contains("<add name=\"PINsafeFilter\" type=\"com.cydalix.filter.PINsafeHttpModule, PINsafeASPNetFilter,", config);
            string page = Site.Page(site);
            Assert.Contains("<script language=\"JavaScript\">", page);
            // With the image and request options ticked, the username box calls ShowTuring on blur
            // and both the Show TURing and Send Message buttons are added.
            Assert.Contains("ID=\"UsernameTextBox\" onblur=\"ShowTuring()\"", page);
            Assert.Contains("<input type=\"password\" ID=\"otc\" name=\"otc\" />", page);
            Assert.Contains("value=\"Show TURing\"", page);
            Assert.Contains("value=\"Send Message\"", page);
            // The backup holds the page exactly as it was before the change.
            Assert.Equal(Site.LOGIN_PAGE, File.ReadAllText(Path.Combine(site, "FormsSignIn.aspx.sav")));

            // A second run with Customise Logon Page ticked again must leave both files as the
            // first run left them, so the customisation is not applied twice.
            new Tool().On(Tool.CONFIG_WINDOW, form =>
            {
                Tool.Find<CheckBox>(form, "chkUpdatePage").Checked = true;
                Tool.Click(form, "Close");
            }).Run(site);
            Assert.Equal(config, Site.Config(site));
            Assert.Equal(page, Site.Page(site));
        }

        [Fact]
        public void UninstallUndoesTheInstall()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            string site = Site.Make();
            Install(site);

            // -u names no folder: it acts on the site the install run used, and returns 1 here,
            // where it finishes cleanly.
            Assert.Equal(1, new Tool().Run("-u"));

            // The page comes back from the backup, and the backup itself is deleted.
            Assert.Equal(Site.LOGIN_PAGE, Site.Page(site));
            Assert.False(File.Exists(Path.Combine(site, "FormsSignIn.aspx.sav")));
            Assert.Empty(Directory.GetFiles(Path.Combine(site, "Bin")));
            Assert.False(File.Exists(Path.Combine(site, "pinsafe_image.aspx")));
            Assert.False(File.Exists(Path.Combine(site, "exists.aspx")));
            // Install deleted the gac folder before installing, so an empty folder means both
            // assemblies were removed again.
            Assert.Empty(Directory.GetFiles(GAC));
            string config = Site.Config(site);
            // Everything naming PINsafe is removed, while the entries the starting web.config
            // already had remain.
            Assert.DoesNotContain("PINsafe", config);
            Assert.Contains("<add key=\"Other\" value=\"1\" />", config);
            Assert.Contains("<add name=\"Existing\" type=\"Some.Module\" />", config);
        }

        [Fact]
        public void ProblemsAreReportedTogether()
        {
            if (!Tool.InOwnProcess(GetType()))
            {
                return;
            }
            // Make(false) leaves out web.config and the sign-in page, as the missing-file messages
            // below show.
            string site = Site.Make(false);
            Tool install = new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    Tool.Find<CheckBox>(form, "chkUpdatePage").Checked = true;
                    Tool.Click(form, "Close");
                })
                .Answer(Tool.CLOSING, "No")
                .Answer("Errors", "OK");
            Assert.Equal(0, install.Run(site));
            // Both missing files appear in the one final "Errors" box rather than in separate
            // boxes.
            string errors = install.Messages.Last();
            Assert.Contains("web.config\" does not exist", errors);
            Assert.Contains("FormsSignIn.aspx\" does not exist", errors);

            Tool uninstall = new Tool().Answer("Errors", "OK");
            // With nothing to restore, uninstall returns 0 and reports in a single box that
            // neither the page nor its backup exists.
            Assert.Equal(0, uninstall.Run("-u"));
            Assert.Contains("FormsSignIn.aspx\" nor its backup exist", uninstall.Messages.Single());
        }

        /// <summary>
        /// Changes the server and closes the window.
        /// </summary>
        private static Tool Edit(string site)
        {
            // The closing question is left to each caller's own Answer.
            return new Tool().On(Tool.CONFIG_WINDOW, form =>
            {
                Tool.Find<TextBox>(form, "txtServer").Text = "auth.local";
                Tool.Click(form, "Close");
            });
        }

        /// <summary>
        /// Ticks the page options and Customise Logon Page, then saves, declining the IIS restart.
        /// </summary>
        private static void Install(string site)
        {
            // Starting without a gac folder makes the GAC assertions, including uninstall's
            // empty-folder check, reflect this install alone.
            if (Directory.Exists(GAC))
            {
                Directory.Delete(GAC, true);
            }
            Tool tool = new Tool()
                .On(Tool.CONFIG_WINDOW, form =>
                {
                    Tool.Find<CheckBox>(form, "chkShowImage").Checked = true;
                    Tool.Find<CheckBox>(form, "chkRequestString").Checked = true;
                    Tool.Find<CheckBox>(form, "chkUpdatePage").Checked = true;
                    // These field names match the IDs the customised page is checked for,
                    // UsernameTextBox and otc.
                    Tool.Find<TextBox>(form, "txtUseridField").Text = "UsernameTextBox";
                    Tool.Find<TextBox>(form, "txtOTCField").Text = "otc";
                    Tool.Click(form, "Save");
                })
                .Answer(RESTART, "No");
            Assert.Equal(0, tool.Run(site));
        }
    }
}
