/*
 * Keeps all filter settings in one mutable object that Load fills from an XML file and Save writes
 * back. Load reads the PINsafe element, flattens its property elements into a name-to-value
 * dictionary, then turns each entry into a typed value, using a per-key default when the key is
 * missing or cannot be parsed. Rule elements become AccessRule objects. Any failure while reading
 * makes Load fall back to SetDefaults. Save rebuilds a fresh document through the same dictionary
 * shape, so a saved file reads back to the same values.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace com.cydalix.iisfilter.config
{
    /// <summary>
    /// A new instance has empty ExcludedAddresses and Rules lists, but its other properties hold
    /// type defaults (null strings, false, 0) until Load or SetDefaults is called.
    /// </summary>
    public class PINsafeSettings
    {
        /// <summary>
        /// File layout: a root element holding a PINsafe element, which holds property elements
        /// carrying name and value attributes plus rule elements. Load does not check the root's
        /// name; Save always writes it as configuration.
        /// </summary>
        private const string CONFIG_NAME = "configuration";
        private const string PINSAFE_ELEM_NAME = "PINsafe";
        private const string SETTINGS_ELEM_NAME = "property";
        private const string SETTINGS_NAME_ATTR = "name";
        private const string SETTINGS_VALUE_ATTR = "value";
	
        /// <summary>
        /// These strings are the name attributes of property elements in existing files, so
        /// renaming one stops that setting from being read back.
        /// </summary>
        private const string SSL_NAME = "SSL";
        /// <summary>
        /// This key backs the IgnoreCertErrors property.
        /// </summary>
        private const string PERMIT_SELF_SIGNED_SSL = "PermitSelfSignedSSL";
        private const string SERVER = "Server";
        private const string PORT = "Port";
        private const string CONTEXT = "Context";
		
        private const string PROXY_SSL = "ProxySSL";
        private const string PROXY_SERVER = "ProxyServer";
        private const string PROXY_PORT = "ProxyPort";
        private const string PROXY_CONTEXT = "ProxyContext";
		
        private const string SECRET = "Secret";
        private const string SINGLE_CHANNEL = "SingleChannel";
        private const string SHOW_PINPAD = "ShowPinpad";
        private const string ON_DEMAND_DUAL_CHANNEL = "OnDemandDualChannel";
        private const string AUTO_SHOW_IMAGE = "AutoShow";
		
        /// <summary>
        /// Passwords backs ShowPassword and ChangePinPasswords backs ShowChangePinPassword.
        /// </summary>
        private const string PASSWORDS = "Passwords";
        private const string CP_PASSWORDS = "ChangePinPasswords";
        private const string SELF_RESET = "SelfReset";
		
        private const string IDLE_TIME = "IdleTime";
        private const string USERNAME_HEADER = "UsernameHeader";
        private const string COOKIE_SECRET = "CookieSecret";
        private const string LOGGING_LEVEL = "LoggingLevel";
		
        private const string EXCLUDED_ADDRESSES = "ExcludedAddresses";
		
        private const string LOGOUT_PATH = "LogoutPath";
        private const string VIRTUAL_WEB_PATH = "VirtualWebPath";
        private const string DEFAULT_PATH = "DefaultPath";
        private const string HELP_URL = "HelpURL";
		
        /// <summary>
        /// Attributes of a rule element. paramName, paramValues and excludeByValue are written only
        /// when filterByParam is true, and read only in that case.
        /// </summary>
        private const string RULE_ELEM_NAME = "rule";
        private const string RULE_NAME_ATTR = "name";
        private const string RULE_PATH_ATTR = "path";
        private const string RULE_AUTH_REQUIRED_ATTR = "authRequired";
        private const string RULE_FILTER_BY_PARAM_ATTR = "filterByParam";
        private const string RULE_PARAM_NAME_ATTR = "paramName";
        private const string RULE_PARAM_VALUES_ATTR = "paramValues";
        private const string RULE_EXCLUDE_BY_VALUE_ATTR = "excludeByValue";
		
        /// <summary>
        /// Appended to VirtualWebPath by the derived properties, so each one starts with a slash.
        /// </summary>
        private const string LOGIN_FILE = "/login.asp";
        private const string LOGIN_STYLESHEET = "/login.css";
        private const string IMAGE_FILE = "/image.asp";
        private const string PINPAD_FILE = "/pinpad.asp";
        private const string MESSAGE_FILE = "/message.asp";
        private const string RESET_FILE = "/reset.asp";
        private const string BIN_PATH = "/bin";

        #region Enabled and common settings properties

        /// <summary>
        /// Use SSL for outgoing requests
        /// </summary>
        public bool SSL { get; set; }

        /// <summary>
        /// Server url for outgoing requests
        /// </summary>
        public String Server { get; set; }

        /// <summary>
        /// Port to make outgoing requests to
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Path to PINsafe webservice to make requests to.
        /// </summary>
        public String Context { get; set; }

        /// <summary>
        /// Use SSL for proxy requests
        /// </summary>
        public bool ProxySSL { get; set; }

        /// <summary>
        /// Proxy server url for outgoing requests
        /// </summary>
        public String ProxyServer { get; set; }

        /// <summary>
        /// Proxy port to make outgoing requests to
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// Path to the proxy. Only required for webservice emulation.
        /// </summary>
        public String ProxyContext { get; set; }

        /// <summary>
        /// Secret key to use to encrypt requests to the PINsafe proxy or server
        /// </summary>
        public String Secret { get; set; }

        /// <summary>
        /// Ignore certificate errors - e.g. self-signed certificates, when using SSL for outgoing requests
        /// </summary>
        public bool IgnoreCertErrors { get; set; }

        /// <summary>
        /// Allow authentication with a single channel - i.e. just SMS/OATH/etc.
        /// </summary>
        public bool SingleChannel { get; set; }

        /// <summary>
        /// Show the PINpad dialog by default to users
        /// </summary>
        public bool ShowPinpad { get; set; }

        /// <summary>
        /// Show the PINpad dialog by on-demand (i.e. only when required) to users
        /// </summary>
        public bool OnDemandDualChannel { get; set; }

        /// <summary>
        /// Automatically show (if shown) the PINpad match image
        /// </summary>
        public bool AutoShow { get; set; }

        /// <summary>
        /// Allow authentication with a password in addition to PIN
        /// </summary>
        public bool ShowPassword { get; set; }

        /// <summary>
        /// Allow users to change their PIN
        /// </summary>
        public bool ShowChangePinPassword { get; set; }

        /// <summary>
        /// Allow self-reset of forgotten PINs
        /// </summary>
        public bool SelfReset { get; set; }

        /// <summary>
        /// Number of seconds before users are required to provide their credentials again
        /// </summary>
        public int IdleTime { get; set; }

        /// <summary>
        /// Name of header to send to proxied server containing authenticated username
        /// </summary>
        public String UsernameHeader { get; set; }

        /// <summary>
        /// Secret key to use to encrypt the authentication cookie.
        /// </summary>
        public String CookieSecret { get; set; }

        /// <summary>
        /// List of regular expression matching addresses to never require authentication for.
        /// </summary>
        public List<String> ExcludedAddresses { get; private set; }

        /// <summary>
        /// Location to send a user to after they have logged out
        /// </summary>
        public String LogoutPath { get; set; }

        /// <summary>
        /// Location within website that PINsafe data is stored
        /// </summary>
        public String VirtualWebPath { get; set; }

        /// <summary>
        /// Location to send a user to after they have successfully logged in - only used when not serving 
        /// a resource.
        /// </summary>
        public String DefaultPath { get; set; }

        /// <summary>
        /// URL for a help page to provide for users whose authentication has failed - this will always be linked
        /// to from the login page
        /// </summary>
        public String HelpUrl { get; set; }
        #endregion
		
        #region Derived settings
        /// <summary>
        /// Plain concatenation: with VirtualWebPath "/PINsafe" this gives "/PINsafe/login.asp". A
        /// trailing slash on VirtualWebPath would produce "//login.asp", and a null VirtualWebPath
        /// gives just "/login.asp".
        /// </summary>
        public String LoginPath { get { return VirtualWebPath + LOGIN_FILE; } }
        public String LoginStylePath { get { return VirtualWebPath + LOGIN_STYLESHEET; } }
        public String ImagePath { get { return VirtualWebPath + IMAGE_FILE; } }
        public String PinpadPath { get { return VirtualWebPath + PINPAD_FILE; } }
        public String MessagePath { get { return VirtualWebPath + MESSAGE_FILE; } }
        public String ResetPath { get { return VirtualWebPath + RESET_FILE; } }
        public String BinaryPath { get { return VirtualWebPath + BIN_PATH; } }
        #endregion

        #region Unused settings properties

        /// <summary>
        /// Read with a default of 0 and written back like the other settings.
        /// </summary>
        public int LoggingLevel { get; set; }

        #endregion Unused settings properties

        #region Rule settings

        /// <summary>
        /// Filled in document order by LoadFromXml. SetDefaults replaces the contents with a single
        /// rule named Default.
        /// </summary>
        public List<AccessRule> Rules { get; private set; }

        #endregion

        /// <summary>
        /// Creating both lists here keeps them non-null for every instance, because their setters
        /// are private and the rest of the class only clears and refills them.
        /// </summary>
        public PINsafeSettings()
        {
            ExcludedAddresses = new List<string>();
            Rules = new List<AccessRule>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="s">instance to copy</param>
        public PINsafeSettings(PINsafeSettings s) : this()
        {
            // Scalar settings are copied field by field, so a later change to one instance does
            // not affect the other.
            SSL = s.SSL;
            Server = s.Server;
            Port = s.Port;
            Context = s.Context;
            ProxySSL = s.ProxySSL;
            ProxyServer = s.ProxyServer;
            ProxyPort = s.ProxyPort;
            ProxyContext = s.ProxyContext;
            Secret = s.Secret;
            IgnoreCertErrors = s.IgnoreCertErrors;
            SingleChannel = s.SingleChannel;
            ShowPinpad = s.ShowPinpad;
            OnDemandDualChannel = s.OnDemandDualChannel;
            AutoShow = s.AutoShow;
            ShowPassword = s.ShowPassword;
            ShowChangePinPassword = s.ShowChangePinPassword;
            SelfReset = s.SelfReset;
            IdleTime = s.IdleTime;
            UsernameHeader = s.UsernameHeader;
            CookieSecret = s.CookieSecret;

            // Each instance keeps its own list object, so adding or removing entries on the copy
            // leaves the source's list unchanged.
            ExcludedAddresses.Clear();
            ExcludedAddresses.AddRange(s.ExcludedAddresses);

            LogoutPath = s.LogoutPath;
            VirtualWebPath = s.VirtualWebPath;
            DefaultPath = s.DefaultPath;
            HelpUrl = s.HelpUrl;
            LoggingLevel = s.LoggingLevel;

            Rules.Clear();
            Rules.AddRange(s.Rules);
        }

        /// <summary>
        /// Read a settings file into this instance
        /// </summary>
        /// <param name="location">filesystem path to file</param>
        /// <returns>true on success, false on any kind of error reading and parsing the file</returns>
        public bool Load(String location)
        {
            bool loaded = false;
            try
            {
                // A new document on each call, so nothing from an earlier load carries over into
                // parsing.
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch any external DTD or entity that the
                // file refers to.
                doc.XmlResolver = null;
                using (StreamReader sr = new StreamReader(location))
                {
                    doc.Load(sr);
                }


                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    // The indexer returns the first child element named PINsafe, or null. A
                    // missing element leaves loaded false, and the method falls back to defaults.
                    XmlElement settingsElem = root[PINSAFE_ELEM_NAME];
                    if (settingsElem != null)
                    {
                        // Values are assigned one by one, so if an exception interrupts this call,
                        // some properties may already have changed. The defaults applied below
                        // then overwrite all of them.
                        loaded = LoadFromXml(settingsElem);
                    }
                }
            }
            catch 
            {
                // Ignore exception and set defaults
                loaded = false;
            }

            if (!loaded)
            {
                // Resets every property, including a new random CookieSecret, so a missing or
                // broken file always leaves a complete, usable configuration.
                SetDefaults();
            }

            return loaded;
        }

        #region loading from xml

        /// <summary>
        /// Turns the flattened property dictionary into typed values and adds one AccessRule per
        /// rule element. Any exception propagates to Load's catch block.
        /// </summary>
        private bool LoadFromXml(XmlElement settingsElem)
        {
            Dictionary<string, string> settings = SettingsFromXml(settingsElem);
            if (settings == null)
            {
                return false;
            }

            // Each getter returns the given default when the key is absent or cannot be parsed.
            // For example, a missing Port gives 8080.
            SSL = GetBoolElement(settings, SSL_NAME, false);
            IgnoreCertErrors = GetBoolElement(settings, PERMIT_SELF_SIGNED_SSL, false);
            Server = GetStringElement(settings, SERVER);
            Port = GetIntElement(settings, PORT, 8080);
            Context = GetStringElement(settings, CONTEXT, "pinsafe");

            Secret = GetStringElement(settings, SECRET);

            ProxySSL = GetBoolElement(settings, PROXY_SSL, false);
            ProxyServer = GetStringElement(settings, PROXY_SERVER);
            ProxyPort = GetIntElement(settings, PROXY_PORT, 8443);
            ProxyContext = GetStringElement(settings, PROXY_CONTEXT, "proxy");

            // Several defaults here differ from those in SetDefaults: SSL and ProxySSL fall back
            // to false here, and ShowPassword, ShowChangePinPassword and SelfReset are inverted.
            // So a file without those keys loads differently from an unreadable file.
            SingleChannel = GetBoolElement(settings, SINGLE_CHANNEL, true);
            ShowPinpad = GetBoolElement(settings, SHOW_PINPAD, false);
            OnDemandDualChannel = GetBoolElement(settings, ON_DEMAND_DUAL_CHANNEL, false);
            AutoShow = GetBoolElement(settings, AUTO_SHOW_IMAGE, true);

            ShowPassword = GetBoolElement(settings, PASSWORDS, true);
            ShowChangePinPassword = GetBoolElement(settings, CP_PASSWORDS, true);
            SelfReset = GetBoolElement(settings, SELF_RESET, false);

            // The default is 5 * 60 = 300 seconds.
            IdleTime = GetIntElement(settings, IDLE_TIME, 5 * 60);
            UsernameHeader = GetStringElement(settings, USERNAME_HEADER);
            CookieSecret = GetStringElement(settings, COOKIE_SECRET);
            LogoutPath = GetStringElement(settings, LOGOUT_PATH);
            VirtualWebPath = GetStringElement(settings, VIRTUAL_WEB_PATH, "/PINsafe");
            DefaultPath = GetStringElement(settings, DEFAULT_PATH, "/");
            HelpUrl = GetStringElement(settings, HELP_URL);

            // The list is cleared first, so it holds only the addresses found in this file.
            GetArrayElement(settings, ExcludedAddresses, EXCLUDED_ADDRESSES);

            LoggingLevel = GetIntElement(settings, LOGGING_LEVEL, 0);

            // The list is cleared first, so it holds only the rules found in this file.
            Rules.Clear();
            // GetElementsByTagName searches all descendants, not only direct children. A missing
            // attribute reads as an empty string, so a rule may end up with an empty name or path.
            XmlNodeList ruleElements = settingsElem.GetElementsByTagName(RULE_ELEM_NAME);
            foreach (XmlElement ruleElem in ruleElements)
            {
                AccessRule rule = new AccessRule(ruleElem.GetAttribute(RULE_NAME_ATTR));
                rule.Path = ruleElem.GetAttribute(RULE_PATH_ATTR);
                // Authentication stays required unless the attribute parses as false. An absent or
                // misspelt value gives true.
                rule.AuthenticationRequired = GetBoolValue(ruleElem.GetAttribute(RULE_AUTH_REQUIRED_ATTR), true);
                // Without a parsable true filterByParam, SetFilterByParam is not called and the
                // rule keeps whatever parameter filter its constructor set up.
                if (GetBoolValue(ruleElem.GetAttribute(RULE_FILTER_BY_PARAM_ATTR), false))
                {
                    List<string> values = new List<string>();
                    GetArray(values, ruleElem.GetAttribute(RULE_PARAM_VALUES_ATTR));
				
					rule.SetFilterByParam(ruleElem.GetAttribute(RULE_PARAM_NAME_ATTR), values, 
						GetBoolValue(ruleElem.GetAttribute(RULE_EXCLUDE_BY_VALUE_ATTR), false));
                }
                Rules.Add(rule);
            }

            return true;
        }

        /// <summary>
        /// Only a missing key gives the default. A key whose value is empty returns "". For
        /// example, a property named Context with value "" yields Context "" instead of "pinsafe".
        /// </summary>
        private static String GetStringElement(IDictionary<string, string> settings, string name, string defValue = "")
        {
            if (!settings.ContainsKey(name))
            {
                return defValue;
            }
            return settings[name];
        }

        /// <summary>
        /// The default is formatted and later parsed back, so one code path handles both the
        /// missing and present cases. bool.TryParse ignores case and surrounding whitespace, so
        /// "TRUE" and " false " parse, while "yes" or "1" yield the default.
        /// </summary>
        private static bool GetBoolElement(IDictionary<string, string> settings, string name, bool defValue)
        {
            string value = GetStringElement(settings, name, defValue.ToString(CultureInfo.InvariantCulture));
            return GetBoolValue(value, defValue);
        }

        private static bool GetBoolValue(string value, bool defValue)
        {
            bool result;
            if (!bool.TryParse(value, out result))
            {
                result = defValue;
            }
            return result;
        }

        /// <summary>
        /// int.TryParse rejects "80.5", empty strings and values beyond the Int32 range such as
        /// "99999999999", and each of those yields the default. Negative numbers are accepted as
        /// they are.
        /// </summary>
        private static int GetIntElement(IDictionary<string, string> settings, string name, int defValue)
        {
            string value = GetStringElement(settings, name, defValue.ToString(CultureInfo.InvariantCulture));
            return GetIntValue(value, defValue);
        }

        private static int GetIntValue(string value, int defValue)
        {
            int result;
            if (!int.TryParse(value, out result))
            {
                result = defValue;
            }
            return result;
        }

        private static void GetArrayElement(IDictionary<string, string> settings, List<string> list, string name)
        {
            string value = GetStringElement(settings, name);
            GetArray(list, value);
        }

        /// <summary>
        /// Splits on ';' and drops empty pieces. For example, "a;;b;" becomes ["a", "b"], and ""
        /// becomes an empty list. The value is never null here, because both callers pass
        /// dictionary values or attribute values.
        /// </summary>
        private static void GetArray(List<string> list, string value)
        {
            list.Clear();
            String[] values = value.Split(';');
            list.AddRange(values.Where(item => !string.IsNullOrEmpty(item)));
        }

        /// <summary>
        /// Builds the name-to-value map that LoadFromXml reads. Elements without a name attribute
        /// are skipped. If a name appears twice, the later element's value wins. Property elements
        /// nested anywhere below the PINsafe element are also picked up.
        /// </summary>
        private static Dictionary<String, String> SettingsFromXml(XmlElement settingsElem)
        {
            Dictionary<String, String> settings = new Dictionary<String, String>();
            XmlNodeList settingElements = settingsElem.GetElementsByTagName(SETTINGS_ELEM_NAME);
            foreach (XmlElement settingElem in settingElements)
            {
                String name = settingElem.GetAttribute(SETTINGS_NAME_ATTR);
                if (!string.IsNullOrEmpty(name))
                {
                    String value = settingElem.GetAttribute(SETTINGS_VALUE_ATTR);
                    settings[name] = value;
                }
            }
            return settings;
        }

        #endregion loading from xml

        /// <summary>
        /// Set default settings
        /// </summary>
        public void SetDefaults()
        {

            // Every property is assigned, and both lists are cleared, so nothing from an earlier
            // Load survives this call.
            SSL = true;
            Server = "";
            Port = 8080;
            Context = "pinsafe";

            ProxySSL = true;
            ProxyServer = "";
            ProxyPort = 8443;
            ProxyContext = "proxy";

            Secret = "";
            IgnoreCertErrors = false;
            SingleChannel = true;
            ShowPinpad = false;
            OnDemandDualChannel = false;
            AutoShow = true;

            ShowPassword = false;
            ShowChangePinPassword = false;
            SelfReset = true;

            IdleTime = 5 * 60;
            UsernameHeader = "";
            // A new secret is generated on every call, so each fallback to defaults produces a
            // different cookie key from any earlier one.
            CookieSecret = GetRandomSecret();

            ExcludedAddresses.Clear();

            LogoutPath = "Logout.asp";
            VirtualWebPath = "/PINsafe";
            DefaultPath = "/";
            HelpUrl = "";

            Rules.Clear();

            // Applies to the site root and does not require authentication.
            AccessRule defaultRule = new AccessRule("Default");
            defaultRule.Path = "/";
            defaultRule.AuthenticationRequired = false;

            Rules.Add(defaultRule);
        }

        /// <summary>
        /// Save this settings to a file
        /// </summary>
        /// <param name="location">filesystem path to save to</param>
        /// <returns>true on success, false on any error</returns>
        public bool Save(String location)
        {
            // Builds a fresh document from the current property values only, so any unrecognised
            // elements in the file being overwritten are not preserved.
            XmlDocument doc = new XmlDocument();
            
            XmlElement root = doc.CreateElement(CONFIG_NAME);
            doc.AppendChild(root);
            
            XmlElement settingsElem = doc.CreateElement(PINSAFE_ELEM_NAME);
            root.AppendChild(settingsElem);

            // This runs outside the try block, so only errors from opening or writing the file are
            // turned into a false return.
            SaveToXml(doc, settingsElem);

            // Tab indentation with LF line endings. NewLineHandling.Replace also normalises line
            // breaks inside attribute values to this form.
            XmlWriterSettings ws = new XmlWriterSettings
                                   {
                                       Indent = true,
                                       IndentChars = "\t",
                                       NewLineChars = "\n",
                                       NewLineHandling = NewLineHandling.Replace
                                   };
            try
            {
                // Creates the file or overwrites it entirely. There is no temporary file, so a
                // write that fails part-way can leave a truncated file, which Load would then
                // treat as a failure and fall back to defaults.
                using (StreamWriter sw = new StreamWriter(location))
                using (XmlWriter xw = XmlWriter.Create(sw, ws))
                {
                    doc.Save(xw);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #region Saving to XML

        /// <summary>
        /// Writes "true" or "false" in lower case. The rule attributes below use bool.ToString,
        /// which gives "True" or "False" instead. Both forms read back, because bool.TryParse
        /// ignores case.
        /// </summary>
        private static string BoolToString(bool value)
        {
            return value.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every setting is written, even when it is empty. Because GetStringElement returns a
        /// present-but-empty value as it is, reloading gives back exactly the saved values rather
        /// than defaults.
        /// </summary>
        private void SaveToXml(XmlDocument doc, XmlElement parent)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            settings[SSL_NAME] = BoolToString(SSL);
            settings[PERMIT_SELF_SIGNED_SSL] = BoolToString(IgnoreCertErrors);
            settings[SERVER] = Server;
            settings[PORT] = Port.ToString(CultureInfo.InvariantCulture);
            settings[CONTEXT] = Context;

            settings[SECRET] = Secret;

            settings[PROXY_SSL] = BoolToString(ProxySSL);
            settings[PROXY_SERVER] = ProxyServer;
            settings[PROXY_PORT] = ProxyPort.ToString(CultureInfo.InvariantCulture);
            settings[PROXY_CONTEXT] = ProxyContext;

            settings[SINGLE_CHANNEL] = BoolToString(SingleChannel);
            settings[SHOW_PINPAD] = BoolToString(ShowPinpad);
            settings[ON_DEMAND_DUAL_CHANNEL] = BoolToString(OnDemandDualChannel);
            settings[AUTO_SHOW_IMAGE] = BoolToString(AutoShow);

            settings[PASSWORDS] = BoolToString(ShowPassword);
            settings[CP_PASSWORDS] = BoolToString(ShowChangePinPassword);
            settings[SELF_RESET] = BoolToString(SelfReset);

            settings[IDLE_TIME] = IdleTime.ToString(CultureInfo.InvariantCulture);
            settings[USERNAME_HEADER] = UsernameHeader;
            settings[COOKIE_SECRET] = CookieSecret;
            settings[LOGOUT_PATH] = LogoutPath;
            settings[VIRTUAL_WEB_PATH] = VirtualWebPath;
            settings[DEFAULT_PATH] = DefaultPath;
            settings[HELP_URL] = HelpUrl;
            settings[LOGGING_LEVEL] = LoggingLevel.ToString(CultureInfo.InvariantCulture);

            // Stored as a single ';'-joined value in the same dictionary as the scalar settings.
            SetArrayElement(settings, EXCLUDED_ADDRESSES, ExcludedAddresses);

            // One property element per dictionary entry. Their order follows the dictionary's
            // enumeration, and loading does not depend on that order.
            foreach (KeyValuePair<string, string> setting in settings)
            {
                XmlElement settingElem = doc.CreateElement(SETTINGS_ELEM_NAME);
                settingElem.SetAttribute(SETTINGS_NAME_ATTR, setting.Key);
                settingElem.SetAttribute(SETTINGS_VALUE_ATTR, setting.Value);
                parent.AppendChild(settingElem);
            }

            foreach (AccessRule rule in Rules)
            {
                XmlElement ruleElem = doc.CreateElement(RULE_ELEM_NAME);
                ruleElem.SetAttribute(RULE_NAME_ATTR, rule.Name);
                ruleElem.SetAttribute(RULE_PATH_ATTR, rule.Path);
                ruleElem.SetAttribute(RULE_AUTH_REQUIRED_ATTR, rule.AuthenticationRequired.ToString(CultureInfo.InvariantCulture));
                ruleElem.SetAttribute(RULE_FILTER_BY_PARAM_ATTR, rule.FilterByParam.ToString(CultureInfo.InvariantCulture));
                // Mirrors LoadFromXml, which reads these three attributes only when filterByParam
                // parses as true.
                if (rule.FilterByParam)
                {
                    ruleElem.SetAttribute(RULE_PARAM_NAME_ATTR, rule.ParamName);
                    ruleElem.SetAttribute(RULE_PARAM_VALUES_ATTR, rule.ParamValuesString);
                    ruleElem.SetAttribute(RULE_EXCLUDE_BY_VALUE_ATTR, rule.ExcludeByValue.ToString(CultureInfo.InvariantCulture));
                }
                parent.AppendChild(ruleElem);
            }
        }

        /// <summary>
        /// Joins with ';' and no escaping. For example, ["a", "b"] becomes "a;b". On load, an entry
        /// containing ';' comes back as several entries and empty entries disappear, so only
        /// entries without ';' round-trip unchanged.
        /// </summary>
        private static void SetArrayElement(IDictionary<string, string> settings, string name, IList<string> values)
        {
            if (values == null || values.Count == 0)
            {
                settings[name] = "";
                return;
            }

            StringBuilder sb = new StringBuilder(values[0]);
            for (int i = 1; i < values.Count; i++)
            {
                sb.Append(';');
                sb.Append(values[i]);
            }

            settings[name] = sb.ToString();
        }
       
        #endregion Saving to XML

        /// <summary>
        /// Returns a string of 48 characters by default, each drawn from one cryptographically
        /// random byte.
        /// </summary>
        private static string GetRandomSecret(int length = 48)
        {
            char[] chars = new char[length];
            byte[] randomBytes = new byte[length];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(randomBytes);
            }
            // Each byte modulo 64 is added to 32, so every character lies in the 64 code points
            // from 32 to 95 (space through underscore). Because 256 is a multiple of 64, each of
            // those characters is equally likely.
            for (int i = 0; i < length; i++)
            {
                // Allowed characters are ASCII printable characters - probably not huge amounts of entropy
                chars[i] = (char)(32 + randomBytes[i] % 64);
            }
            return new string(chars);
        }
    }
}
