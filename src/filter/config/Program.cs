/*
 * Installs or removes a request-filter module in an ASP.NET site folder. With -u, Main removes the
 * copied files and their GAC entries, restores the sign-in page from its backup, and takes the
 * module and settings block out of web.config. Otherwise it shows ConfigForm. If the form asks for
 * the sign-in page to be changed, it copies the DLLs and two .aspx pages, registers the DLLs in
 * the GAC, adds the module to web.config and rewrites the page. Every step adds its problems to
 * one shared errors list, shown in a single message box at the end.
 */
using System;
using System.Collections.Generic;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using com.cydalix.filter.config.Properties;
using com.cydalix.pinsafe;

namespace com.cydalix.filter.config
{
    /// <summary>
    /// Keeps no state of its own; the site folder carries over between runs through
    /// Settings.Default.WebFolder.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Appended directly to a site folder that already ends in a backslash.
        /// </summary>
        private const string BIN_FOLDER = "Bin\\";
        private const string FILTER_DLL = "PINsafeASPNetFilter.dll";
        private const string CLIENT_DLL = "PINsafeClient.dll";
        /// <summary>
        /// These names start with a backslash and are appended to the folder as they are.
        /// </summary>
        private const string SCIMAGE_FILE = "\\pinsafe_image.aspx";
        private const string EXISTS_FILE = "\\exists.aspx";
        private const string WEB_CONFIG = "\\web.config";

        private const string PINSAFE_FILTER_NAME = "PINsafeFilter";
        /// <summary>
        /// Written as the type attribute of the module entry. It names the module class together
        /// with the assembly identity.
        /// </summary>
        private const string PINSAFE_FILTER_STRONG_NAME = "com.cydalix.filter.PINsafeHttpModule, PINsafeASPNetFilter, Version=1.0.1.0, Culture=Neutral, PublicKeyToken=7410363c6f9a59d4";

        /// <summary>
        /// STAThread is required for the Windows Forms dialog that the install path shows.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            string webLocation = Settings.Default.WebFolder;
            bool bUninstall = false;

            // Parse command-line parameters
            if (args.Length > 0)
            {
                // Only the first argument is read. An argument that is neither -u nor an existing
                // folder is ignored, and the saved folder is used.
                string arg = args[0];

                if (String.Compare(arg, "-u", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bUninstall = true;
                }
                else if (Directory.Exists(arg))
                {
                    if (!arg.EndsWith("\\"))
                    {
                        arg += "\\";
                    }
                    // A new folder is saved only when it differs ignoring case; for example,
                    // C:\Web\ and c:\web\ count as the same and nothing is written.
                    if (String.Compare(webLocation, arg, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        Settings.Default.WebFolder = arg;
                        webLocation = arg;
                        Settings.Default.Save();
                    }
                }
            }

            List<string> errors = new List<string>();

            if (bUninstall)
            {
                // RemoveFiles and UndoWebConfig return true on every path. So ok becomes false
                // only when RestoreLoginPage finds neither the page nor its backup. Exceptions
                // from deleting files are not caught here.
                bool ok = RemoveFiles(webLocation);
                ok &= CustomisePage.RestoreLoginPage(webLocation, errors);
                ok &= UndoWebConfig(webLocation + WEB_CONFIG, errors);

                if (errors.Count > 0)
                {
                    ShowErrors(errors);
                }

                // The exit code is 1 when ok is true and 0 otherwise.
                return ok ? 1 : 0;
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                ConfigForm config = new ConfigForm();
                config.WebFolder = webLocation;
                config.AppLocation = webLocation;
                // Application.Run blocks until the form closes. The folder is read back afterwards
                // because the form may have changed it.
                Application.Run(config);
                webLocation = config.WebFolder;
                if (!webLocation.EndsWith("\\"))
                {
                    webLocation += "\\";
                }
                Settings.Default.WebFolder = webLocation;
                Settings.Default.Save();
                // Files and GAC registration come first, then web.config, then the sign-in page,
                // whose script requests pinsafe_image.aspx and exists.aspx. Each step runs even if
                // an earlier one recorded errors, and ModifyLoginPage's return value is not used.
                if (config.ChangeLogonPage)
                {
                    CopyFiles(webLocation, errors);
                    AmendWebConfig(webLocation + WEB_CONFIG, errors);
                    CustomisePage.ModifyLoginPage(webLocation, config.Settings, errors);
                }
                if (errors.Count > 0)
                {
                    ShowErrors(errors);
                }
                // Form settings are saved after the error box is closed, whatever errors occurred.
                if (config.SaveRequired)
                {
                    config.SaveSettings();
                }
                // The install path always exits with 0.
                return 0;
            }
        }

        /// <summary>
        /// Removes the configureation for the PINsafe filter from web.config
        /// </summary>
        /// <param name="configFile">The path and file name of the web.config file</param>
        /// <param name="errors">List to add any error messages to</param>
        /// <returns>Always returns true</returns>
        private static bool UndoWebConfig(string configFile, List<string> errors)
        {
            if (!File.Exists(configFile))
            {
                errors.Add(String.Format("Config file \"{0}\" does not exist", configFile));
                return true;
            }
            XmlDocument configDocument = new XmlDocument();
            // Whitespace is kept so the file's layout survives apart from removed nodes. With a
            // null XmlResolver, no external DTD or entity is fetched during loading.
            configDocument.PreserveWhitespace = true;
            configDocument.XmlResolver = null;
            using (StreamReader sr = new StreamReader(configFile))
            {
                try
                {
                    configDocument.LoadXml(sr.ReadToEnd());
                }
                catch (Exception e)
                {
                    errors.Add("Error reading config file or not a valid XML file");
                    return true;
                }
            }
            XmlElement root = configDocument.DocumentElement;
            if (root == null)
            {
                errors.Add("Config file is empty");
                return true;
            }

            XmlElement webServer = root["system.webServer"];
            if (webServer == null)
            {
                // Missing sections are created only in memory. If nothing is removed, changed
                // stays false and they are never saved.
                webServer = configDocument.CreateElement("system.webServer");
                root.AppendChild(webServer);
            }

            XmlElement modules = webServer["modules"];
            if (modules == null)
            {
                modules = configDocument.CreateElement("modules");
                webServer.AppendChild(modules);
            }

            bool changed = false;
            // GetElementsByTagName matches add elements at any depth under modules. Only the first
            // one named PINsafeFilter is removed; any duplicates stay.
            XmlNodeList addElements = modules.GetElementsByTagName("add");
            XmlElement oldModule =
                addElements.Cast<XmlElement>().FirstOrDefault(
                    module => PINSAFE_FILTER_NAME.Equals(module.GetAttribute("name")));

            if (oldModule != null)
            {
                modules.RemoveChild(oldModule);
                changed = true;
            }

            XmlElement appSettings = root["appSettings"];
            if (appSettings != null)
            {
                XmlNode start;
                XmlNode end;
                // Removal runs only when FindBlock returns an end node. It removes each sibling
                // from start up to, but not including, end, and then end itself.
                PINsafeSettings.FindBlock(appSettings, out start, out end);
                if (end != null)
                {
                    XmlNode node = start;
                    while ((node != null) && (node != end))
                    {
                        // The next sibling is read before the current node is removed, because a
                        // removed node has no siblings.
                        XmlNode saveNode = node;
                        node = node.NextSibling;
                        appSettings.RemoveChild(saveNode);
                    }
                    appSettings.RemoveChild(end);
                    changed = true;
                }
			}

            // The file is rewritten, tab-indented, only when something was removed. The
            // StreamWriter truncates the file on opening, so a save failure is recorded but the
            // old content is already gone.
            if (changed)
            {
                using (StreamWriter sw = new StreamWriter(configFile))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "\t";
                    XmlWriter w = XmlWriter.Create(sw, settings);
                    try
                    {
                        configDocument.Save(w);
                    }
                    catch (Exception e) 
                    {
                        errors.Add(String.Format("Failed to save web.config file \"{0}\"", configFile));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Remove the filter and client DLLs from the specified website and its GAC
        /// </summary>
        /// <param name="location">Website ot use</param>
        /// <returns>True if the files were removed without errors</returns>
        private static bool RemoveFiles(string location)
        {
            if (!Directory.Exists(location))
            {
                // Ignore if directory does not exist
                return true;
            }
            // Bin\ lies directly under the site folder, which is expected to end in a backslash.
            string folder = location + BIN_FOLDER;

            // GAC removal runs before the deletions because UninstallGac skips any DLL that is no
            // longer on disk.
            UninstallGac(folder);

            // File.Delete does not throw if the file is missing, but it does throw if its folder is
            // missing, hence the check, and on access errors, which nothing here catches, so such
            // an error stops the whole uninstall.
            if (Directory.Exists(folder))
            {
                File.Delete(folder + CLIENT_DLL);
                File.Delete(folder + FILTER_DLL);
            }
            // The two .aspx pages are deleted from the site folder itself.
            File.Delete(location + SCIMAGE_FILE);
            File.Delete(location + EXISTS_FILE);
            return true;
        }

        /// <summary>
        /// Puts each error on its own line under a heading and shows them all in one modal error
        /// box with the Resources.Errors caption.
        /// </summary>
        private static void ShowErrors(IEnumerable<string> errors)
        {
            StringBuilder errorMessage = new StringBuilder("The following errors occurred:\n");

            foreach (string error in errors)
            {
                errorMessage.Append("\n");
                errorMessage.Append(error);
            }
            MessageBox.Show(errorMessage.ToString(), Resources.Errors, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Copies one file by joining each folder to filename, and creates destDir if needed. An
        /// existing destination file is kept, so a rerun never replaces copied files. A missing
        /// source or a failed copy goes into errors; exceptions from creating the folder are not
        /// caught.
        /// </summary>
        private static void CopyFile(string sourceDir, string destDir, string filename, List<string> errors)
        {
            if (!Directory.Exists(sourceDir))
            {
                errors.Add(String.Format("Directory \"{0}\" does not exist", sourceDir));
                return;
            }
            string sourcePath = sourceDir + filename;
            if (!File.Exists(sourcePath))
            {
                errors.Add(String.Format("File \"{0}\" does not exist", sourcePath));
                return;
            }
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            string destPath = destDir + filename;
            if (File.Exists(destPath))
            {
                return;
            }
            try
            {
                File.Copy(sourcePath, destPath);
            }
            catch (Exception e)
            {
                errors.Add(String.Format("Failed to copy \"{0}\" to \"{1}\"", sourcePath, destPath));
            }
        }

        /// <summary>
        /// Copies the two DLLs into the site's Bin folder and the two .aspx pages into the site
        /// folder, then registers the Bin copies in the GAC. A failed copy is recorded, and the
        /// remaining steps still run.
        /// </summary>
        private static void CopyFiles(string location, List<string> errors)
        {
            // Setup 
            string appFolder = Application.ExecutablePath;
            // This keeps the directory of the running executable including its trailing separator.
            // The source files must sit next to the installer.
            appFolder = appFolder.Substring(0, appFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            string binFolder = location + BIN_FOLDER;
            if (!Directory.Exists(binFolder))
            {
                Directory.CreateDirectory(binFolder);
            }
            CopyFile(appFolder, binFolder, FILTER_DLL, errors);
            CopyFile(appFolder, binFolder, CLIENT_DLL, errors);
            CopyFile(appFolder, location, SCIMAGE_FILE, errors);
            CopyFile(appFolder, location, EXISTS_FILE, errors);
            InstallGac(binFolder, errors);
        }

        /// <summary>
        /// Adds the module entry to system.webServer/modules, creating both sections in memory when
        /// missing. If an add element named PINsafeFilter already exists, it returns without
        /// writing, so repeated installs leave one entry.
        /// </summary>
        private static void AmendWebConfig(string fileLoc, List<string> errors)
        {
            if (!File.Exists(fileLoc))
            {
                errors.Add(String.Format("Config file \"{0}\" does not exist", fileLoc));
                return;
            }
            XmlDocument configDocument = new XmlDocument();
            configDocument.PreserveWhitespace = true;
            configDocument.XmlResolver = null;
            using (StreamReader sr = new StreamReader(fileLoc))
            {
                try
                {
                    configDocument.LoadXml(sr.ReadToEnd());
                }
                catch (Exception e)
                {
                    errors.Add("Error reading config file or not a valid XML file");
                    return;
                }
            }
            XmlElement root = configDocument.DocumentElement;
            if (root == null)
            {
                errors.Add("Config file is empty");
                return;
            }

            XmlElement webServer = root["system.webServer"];
            if (webServer == null)
            {
                webServer = configDocument.CreateElement("system.webServer");
                root.AppendChild(webServer);
            }

            XmlElement modules = webServer["modules"];
            if (modules == null)
            {
                modules = configDocument.CreateElement("modules");
                webServer.AppendChild(modules);
            }

            XmlNodeList addElements = modules.GetElementsByTagName("add");
            bool found = addElements.Cast<XmlElement>().Any(addElem => PINSAFE_FILTER_NAME.Equals(addElem.GetAttribute("name")));

            if (found)
            {
                return;
            }

            // Create the filter element
            XmlElement moduleElem = configDocument.CreateElement("add");
            moduleElem.SetAttribute("name", PINSAFE_FILTER_NAME);
            moduleElem.SetAttribute("type", PINSAFE_FILTER_STRONG_NAME);

            // Example: with whitespace, add A, whitespace, add B, the whitespace before B is
            // cloned. The result is B, cloned whitespace, new entry, which keeps the existing
            // indentation.
            if (addElements.Count > 0)
            {
                // Insert the element after the last add element
                XmlNode lastItem = addElements[addElements.Count - 1];
                XmlNode whitespace = lastItem.PreviousSibling;

                // Assume that the element before a module node is whitespace - save the processor time needed to look for and cast to XmlWhitespace
                if (whitespace != null)
                {
                    whitespace = whitespace.CloneNode(true);
                    modules.InsertAfter(whitespace, lastItem);
                    modules.InsertAfter(moduleElem, whitespace);
                }
                else
                {
                    modules.AppendChild(moduleElem);
                }
            }
            else
            {
                modules.AppendChild(moduleElem);
            }
            // StreamWriter truncates the file when it opens; a failed save is recorded in errors.
            using (StreamWriter sw = new StreamWriter(fileLoc))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                XmlWriter w = XmlWriter.Create(sw, settings);
                try
                {
                    configDocument.Save(w);
                }
                catch (Exception e)
                {
                    errors.Add(String.Format("Failed to save web.config file \"{0}\"", fileLoc));
                }
            }
        }

        /// <summary>
        /// Registers both DLLs from the folder with the GAC through Publish.GacInstall, client
        /// first. Only a SecurityException is caught and reported; any other exception reaches the
        /// caller.
        /// </summary>
        private static void InstallGac(string location, List<string> errors)
        {
            if (String.IsNullOrEmpty(location))
            {
                return;
            }
            if (!location.EndsWith("\\"))
            {
                location += "\\";
            }
            try
            {
                Publish pub = new Publish();
                String dllFile = location + CLIENT_DLL;
                pub.GacInstall(dllFile);
                dllFile = location + FILTER_DLL;
                pub.GacInstall(dllFile);
            }
            catch (SecurityException)
            {
                errors.Add("Unable to register Filter DLL in GAC");
            }
        }

        /// <summary>
        /// Removes both DLLs from the GAC, filter first, using the files in the folder; each one is
        /// skipped when its file is absent. A SecurityException is swallowed without any message.
        /// </summary>
        private static void UninstallGac(string location)
        {
            if (String.IsNullOrEmpty(location))
            {
                return;
            }
            if (!location.EndsWith("\\"))
            {
                location += "\\";
            }
            try
            {
                Publish pub = new Publish();
                String dllFile = location + FILTER_DLL;
                if (File.Exists(dllFile))
                {
                    pub.GacRemove(dllFile);
                }
                dllFile = location + CLIENT_DLL;
                if (File.Exists(dllFile))
                {
                    pub.GacRemove(dllFile);
                }
            }
            catch (SecurityException)
            {
            }
        }
    }
}
