using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace com.cydalix.pinsafe
{
    /// <summary>
    /// The filter's settings for one site. They live in the site's web.config, inside appSettings,
    /// as one add element per property between a comment holding "PINsafe settings" and one
    /// holding "End of PINsafe settings", the block that the installer removes on uninstall.
    /// </summary>
    public class PINsafeSettings
    {
        private const string APPSETTINGS_NAME = "appSettings";
        private const string SETTINGS_ELEM_NAME = "add";
        private const string SETTINGS_KEY_ATTR = "key";
        private const string SETTINGS_VALUE_ATTR = "value";
        private const string START_COMMENT = " PINsafe settings ";
        private const string END_COMMENT = " End of PINsafe settings ";
        private const string DEFAULT_INDENT = "\n\t\t";

        /// <summary>
        /// The keys of the add elements, so renaming one stops that setting from being read back.
        /// </summary>
        private const string SERVER = "Server";
        private const string PORT = "Port";
        private const string CONTEXT = "Context";
        private const string SECRET = "Secret";
        private const string SSL = "Ssl";
        private const string ACCEPT_SELF_SIGNED = "AcceptSelfSigned";
        private const string ALLOW_NON_PINSAFE_USERS = "AllowNonPINsafeUsers";
        private const string IGNORE_DOMAIN_PREFIX = "IgnoreDomainPrefix";
        private const string IGNORE_DOMAIN_SUFFIX = "IgnoreDomainSuffix";
        private const string LOGON_URL = "LogonUrl";
        private const string LOGOFF_URL = "LogoffUrl";
        private const string EXCLUDED_PATHS = "ExcludedPaths";
        private const string SHOW_TURING = "ShowTURing";
        private const string SHOW_MESSAGE = "ShowMessage";
        private const string SHOW_BLANK_IMAGE = "ShowBlankImageForUnknownUser";
        private const string USERNAME_FIELD = "UsernameField";
        private const string USERID_FIELD = "UseridField";
        private const string OTC_FIELD = "OTCField";
        private const string COOKIE_SECRET = "CookieSecret";

        public String Server { get; set; }
        public int Port { get; set; }
        public String Context { get; set; }
        public String Secret { get; set; }
        public bool Ssl { get; set; }
        public bool AcceptSelfSigned { get; set; }
        public bool AllowNonPINsafeUsers { get; set; }
        public bool IgnoreDomainPrefix { get; set; }
        public bool IgnoreDomainSuffix { get; set; }
        public String LogonUrl { get; set; }
        public String LogoffUrl { get; set; }
        /// <summary>
        /// Stored as one value joined with ';'. Empty entries are dropped when it is read back.
        /// </summary>
        public String[] ExcludedPaths { get; set; }
        public bool ShowTURing { get; set; }
        public bool ShowMessage { get; set; }
        public bool ShowBlankImageForUnknownUser { get; set; }
        public String UsernameField { get; set; }
        public String UseridField { get; set; }
        public String OTCField { get; set; }
        public String CookieSecret { get; set; }

        /// <summary>
        /// The tool passes false: the instance starts from the defaults and reads nothing until
        /// LoadSettings is called.
        /// </summary>
        public PINsafeSettings(bool load)
        {
            SetDefaults();
        }

        /// <summary>
        /// Reads the settings block of a web.config. Keys that are absent take the defaults.
        /// </summary>
        /// <returns>true if the file was read, false (with the defaults) if it is missing or not XML</returns>
        public bool LoadSettings(string configFile)
        {
            SetDefaults();
            XmlDocument configDocument = ReadConfig(configFile);
            if (configDocument == null)
            {
                return false;
            }

            Dictionary<string, string> settings = new Dictionary<string, string>();
            XmlElement appSettings = configDocument.DocumentElement[APPSETTINGS_NAME];
            if (appSettings != null)
            {
                XmlNode start;
                XmlNode end;
                FindBlock(appSettings, out start, out end);
                for (XmlNode node = start; (node != null) && (node != end); node = node.NextSibling)
                {
                    XmlElement settingElem = node as XmlElement;
                    if ((settingElem != null) && (settingElem.Name == SETTINGS_ELEM_NAME))
                    {
                        settings[settingElem.GetAttribute(SETTINGS_KEY_ATTR)] = settingElem.GetAttribute(SETTINGS_VALUE_ATTR);
                    }
                }
            }

            Server = GetString(settings, SERVER, Server);
            Port = GetInt(settings, PORT, Port);
            Context = GetString(settings, CONTEXT, Context);
            Secret = GetString(settings, SECRET, Secret);
            Ssl = GetBool(settings, SSL, Ssl);
            AcceptSelfSigned = GetBool(settings, ACCEPT_SELF_SIGNED, AcceptSelfSigned);
            AllowNonPINsafeUsers = GetBool(settings, ALLOW_NON_PINSAFE_USERS, AllowNonPINsafeUsers);
            IgnoreDomainPrefix = GetBool(settings, IGNORE_DOMAIN_PREFIX, IgnoreDomainPrefix);
            IgnoreDomainSuffix = GetBool(settings, IGNORE_DOMAIN_SUFFIX, IgnoreDomainSuffix);
            LogonUrl = GetString(settings, LOGON_URL, LogonUrl);
            LogoffUrl = GetString(settings, LOGOFF_URL, LogoffUrl);
            ExcludedPaths = GetString(settings, EXCLUDED_PATHS, "").Split(';').Where(path => path.Length > 0).ToArray();
            ShowTURing = GetBool(settings, SHOW_TURING, ShowTURing);
            ShowMessage = GetBool(settings, SHOW_MESSAGE, ShowMessage);
            ShowBlankImageForUnknownUser = GetBool(settings, SHOW_BLANK_IMAGE, ShowBlankImageForUnknownUser);
            UsernameField = GetString(settings, USERNAME_FIELD, UsernameField);
            UseridField = GetString(settings, USERID_FIELD, UseridField);
            OTCField = GetString(settings, OTC_FIELD, OTCField);
            CookieSecret = GetString(settings, COOKIE_SECRET, CookieSecret);
            return true;
        }

        /// <summary>
        /// Writes the settings block into a web.config, in place of the one there or at the end of
        /// appSettings (created if missing). The rest of the file is kept as it was.
        /// </summary>
        /// <returns>false if the file is missing, not XML or cannot be written</returns>
        public bool SaveSettings(string configFile)
        {
            XmlDocument configDocument = ReadConfig(configFile);
            if (configDocument == null)
            {
                return false;
            }
            XmlElement root = configDocument.DocumentElement;
            XmlElement appSettings = root[APPSETTINGS_NAME];
            if (appSettings == null)
            {
                appSettings = configDocument.CreateElement(APPSETTINGS_NAME);
                root.AppendChild(appSettings);
            }

            XmlNode start;
            XmlNode end;
            FindBlock(appSettings, out start, out end);
            XmlWhitespace firstSpace = appSettings.ChildNodes.OfType<XmlWhitespace>().FirstOrDefault();
            string indent = (firstSpace != null) ? firstSpace.Value : DEFAULT_INDENT;
            XmlNode next;
            if (end != null)
            {
                // The old block is replaced where it stands.
                next = end.NextSibling;
                XmlNode node = start;
                while (node != next)
                {
                    XmlNode saveNode = node;
                    node = node.NextSibling;
                    appSettings.RemoveChild(saveNode);
                }
            }
            else
            {
                // A new block goes after the last entry, before the whitespace that ends appSettings.
                next = appSettings.LastChild as XmlWhitespace;
                appSettings.InsertBefore(configDocument.CreateWhitespace(indent), next);
            }

            appSettings.InsertBefore(configDocument.CreateComment(START_COMMENT), next);
            foreach (KeyValuePair<string, string> setting in GetValues())
            {
                XmlElement settingElem = configDocument.CreateElement(SETTINGS_ELEM_NAME);
                settingElem.SetAttribute(SETTINGS_KEY_ATTR, setting.Key);
                settingElem.SetAttribute(SETTINGS_VALUE_ATTR, setting.Value);
                appSettings.InsertBefore(configDocument.CreateWhitespace(indent), next);
                appSettings.InsertBefore(settingElem, next);
            }
            appSettings.InsertBefore(configDocument.CreateWhitespace(indent), next);
            appSettings.InsertBefore(configDocument.CreateComment(END_COMMENT), next);

            try
            {
                using (StreamWriter sw = new StreamWriter(configFile))
                {
                    configDocument.Save(sw);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void SetDefaults()
        {
            Server = "";
            Port = 8080;
            Context = "pinsafe";
            Secret = "";
            Ssl = false;
            AcceptSelfSigned = false;
            AllowNonPINsafeUsers = false;
            IgnoreDomainPrefix = false;
            IgnoreDomainSuffix = false;
            LogonUrl = "";
            LogoffUrl = "";
            ExcludedPaths = new string[0];
            ShowTURing = false;
            ShowMessage = false;
            ShowBlankImageForUnknownUser = false;
            UsernameField = "";
            UseridField = "";
            OTCField = "";
            CookieSecret = "";
        }

        private IEnumerable<KeyValuePair<string, string>> GetValues()
        {
            yield return new KeyValuePair<string, string>(SERVER, Server);
            yield return new KeyValuePair<string, string>(PORT, Port.ToString(CultureInfo.InvariantCulture));
            yield return new KeyValuePair<string, string>(CONTEXT, Context);
            yield return new KeyValuePair<string, string>(SECRET, Secret);
            yield return new KeyValuePair<string, string>(SSL, BoolToString(Ssl));
            yield return new KeyValuePair<string, string>(ACCEPT_SELF_SIGNED, BoolToString(AcceptSelfSigned));
            yield return new KeyValuePair<string, string>(ALLOW_NON_PINSAFE_USERS, BoolToString(AllowNonPINsafeUsers));
            yield return new KeyValuePair<string, string>(IGNORE_DOMAIN_PREFIX, BoolToString(IgnoreDomainPrefix));
            yield return new KeyValuePair<string, string>(IGNORE_DOMAIN_SUFFIX, BoolToString(IgnoreDomainSuffix));
            yield return new KeyValuePair<string, string>(LOGON_URL, LogonUrl);
            yield return new KeyValuePair<string, string>(LOGOFF_URL, LogoffUrl);
            yield return new KeyValuePair<string, string>(EXCLUDED_PATHS, String.Join(";", ExcludedPaths));
            yield return new KeyValuePair<string, string>(SHOW_TURING, BoolToString(ShowTURing));
            yield return new KeyValuePair<string, string>(SHOW_MESSAGE, BoolToString(ShowMessage));
            yield return new KeyValuePair<string, string>(SHOW_BLANK_IMAGE, BoolToString(ShowBlankImageForUnknownUser));
            yield return new KeyValuePair<string, string>(USERNAME_FIELD, UsernameField);
            yield return new KeyValuePair<string, string>(USERID_FIELD, UseridField);
            yield return new KeyValuePair<string, string>(OTC_FIELD, OTCField);
            yield return new KeyValuePair<string, string>(COOKIE_SECRET, CookieSecret);
        }

        /// <summary>
        /// Reads the file as the installer does: whitespace kept, nothing external fetched.
        /// </summary>
        /// <returns>The document, or null if the file is missing or not XML</returns>
        private static XmlDocument ReadConfig(string configFile)
        {
            if (!File.Exists(configFile))
            {
                return null;
            }
            XmlDocument configDocument = new XmlDocument();
            configDocument.PreserveWhitespace = true;
            configDocument.XmlResolver = null;
            try
            {
                using (StreamReader sr = new StreamReader(configFile))
                {
                    configDocument.LoadXml(sr.ReadToEnd());
                }
            }
            catch (Exception)
            {
                return null;
            }
            return configDocument;
        }

        /// <summary>
        /// Finds the first comment holding "PINsafe settings" and the next one holding "End of
        /// PINsafe settings". end is null when either is missing. The end marker also holds the
        /// start text, which is why it is only looked for once a start has been found. The
        /// installer's uninstall finds the block it removes here too.
        /// </summary>
        public static void FindBlock(XmlElement appSettings, out XmlNode start, out XmlNode end)
        {
            start = null;
            end = null;
            foreach (XmlComment comment in appSettings.ChildNodes.OfType<XmlComment>())
            {
                if (start == null)
                {
                    if (comment.InnerText.Contains(START_COMMENT.Trim()))
                    {
                        start = comment;
                    }
                }
                else if (comment.InnerText.Contains(END_COMMENT.Trim()))
                {
                    end = comment;
                    return;
                }
            }
        }

        private static string GetString(IDictionary<string, string> settings, string name, string defValue)
        {
            string value;
            return settings.TryGetValue(name, out value) ? value : defValue;
        }

        private static bool GetBool(IDictionary<string, string> settings, string name, bool defValue)
        {
            bool result;
            return bool.TryParse(GetString(settings, name, ""), out result) ? result : defValue;
        }

        private static int GetInt(IDictionary<string, string> settings, string name, int defValue)
        {
            int result;
            return int.TryParse(GetString(settings, name, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defValue;
        }

        private static string BoolToString(bool value)
        {
            return value ? "true" : "false";
        }
    }
}
