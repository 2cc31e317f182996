/*
 * Builds a throwaway site folder under the temp directory with a fixed web.config and sign-in
 * page, then reads those files back, loads the config into a PINsafeSettings, or strips the
 * PINsafe settings block from config text. Tests call Make first and pass its folder to the other
 * helpers.
 */
using System.IO;
using System.Text.RegularExpressions;
using com.cydalix.pinsafe;
using Xunit;

namespace com.cydalix.filter.config.Tests
{
    /// <summary>
    /// A site folder for a try: a web.config and a sign-in page with the anchors that the page
    /// customisation looks for.
    /// </summary>
    internal static class Site
    {
        public const string WEB_CONFIG = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""Other"" value=""1"" />
  </appSettings>
  <system.webServer>
    <modules>
      <add name=""Existing"" type=""Some.Module"" />
    </modules>
  </system.webServer>
</configuration>
";

        public const string LOGIN_PAGE = @"<%@ Page Language=""C#"" %>
<asp:Content ID=""Main"" runat=""server"">
<h1>Sign in</h1>
<div class=""box"">
<table>
    <tr>
        <td><asp:TextBox ID=""UsernameTextBox"" runat=""server"" /></td>
    </tr>
    <tr>
        <td><asp:TextBox ID=""PasswordTextBox"" TextMode=""Password"" runat=""server"" /></td>
    </tr>
    <tr>
        <td><asp:Button ID=""Go"" runat=""server"" /></td>
    </tr>
</table>
</div>
</asp:Content>
";

        public static string Make(bool withFiles = true)
        {
            // GetRandomFileName gives a new name on each call, so every test gets its own folder;
            // nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // With withFiles false the folder stays empty, and Config and Page then throw
            // FileNotFoundException.
            if (withFiles)
            {
                File.WriteAllText(Path.Combine(folder, "web.config"), WEB_CONFIG);
                File.WriteAllText(Path.Combine(folder, "FormsSignIn.aspx"), LOGIN_PAGE);
            }
            return folder;
        }

        public static string Config(string site)
        {
            return File.ReadAllText(Path.Combine(site, "web.config"));
        }

        public static string Page(string site)
        {
            return File.ReadAllText(Path.Combine(site, "FormsSignIn.aspx"));
        }

        public static PINsafeSettings Load(string site)
        {
            PINsafeSettings settings = new PINsafeSettings(false);
            // A false result from LoadSettings fails the calling test here, so callers never see a
            // settings object that did not load.
            Assert.True(settings.LoadSettings(Path.Combine(site, "web.config")));
            return settings;
        }

        /// <summary>
        /// The web.config text without the settings block and the line it stands on.
        /// </summary>
        public static string WithoutBlock(string config)
        {
            // Singleline lets the dot cross line breaks, and the leading \s* also removes the
            // newline and indent before the start marker; the greedy .* runs to the last end
            // marker.
            return Regex.Replace(config, @"\s*<!-- PINsafe settings -->.*<!-- End of PINsafe settings -->", "", RegexOptions.Singleline);
        }
    }
}
