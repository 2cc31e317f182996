/*
 * Checks how CustomisePage rewrites and restores a site's FormsSignIn.aspx. Each case builds a
 * fresh folder with Site.Make, writes or moves the page there, calls ModifyLoginPage or
 * RestoreLoginPage with the folder plus a trailing backslash, and reads the result back with
 * Site.Page. Problems and notices are not thrown: they are appended to the errors list the caller
 * passes in, and the tests assert on its entries.
 */
using System.Collections.Generic;
using System.IO;
using com.cydalix.pinsafe;
using Xunit;

namespace com.cydalix.filter.config.Tests
{
    public class CustomisePageTests
    {
        /// <summary>
        /// The folder gets a trailing backslash, the same form the tool stores a site folder in;
        /// ModifyLoginPage is expected to return true even when it could not change the page.
        /// </summary>
        private static string Modify(PINsafeSettings settings, string page, List<string> errors)
        {
            string site = Site.Make();
            File.WriteAllText(Path.Combine(site, "FormsSignIn.aspx"), page);
            Assert.True(CustomisePage.ModifyLoginPage(site + "\\", settings, errors));
            return site;
        }

        [Fact]
        public void TheOptionsChooseTheInsertedParts()
        {
            // One errors list serves all four calls, so the final Assert.Empty shows that none of
            // these option sets produced a message.
            List<string> errors = new List<string>();
            string site = Modify(new PINsafeSettings(false) { AllowNonPINsafeUsers = true, ShowMessage = true }, Site.LOGIN_PAGE, errors);
            string page = Site.Page(site);
            Assert.Contains("ID=\"UsernameTextBox\" onblur=\"CheckUser()\"", page);
            Assert.Contains("value=\"Send Message\"", page);
            Assert.DoesNotContain("value=\"Show TURing\"", page);

            // The function that the onblur calls is one that the inserted script defines.
            site = Modify(new PINsafeSettings(false) { ShowMessage = true }, Site.LOGIN_PAGE, errors);
            page = Site.Page(site);
            Assert.Contains("ID=\"UsernameTextBox\" onblur=\"SendMessage()\"", page);
            Assert.Contains("function SendMessage()", page);

            site = Modify(new PINsafeSettings(false) { AllowNonPINsafeUsers = true }, Site.LOGIN_PAGE, errors);
            page = Site.Page(site);
            Assert.Contains("ID=\"UsernameTextBox\" onblur=\"CheckUser()\"", page);
            Assert.Contains("function CheckUser()", page);

            // With every option off, only the otc password field is added: no script, no onblur
            // handler and no TURing image.
            site = Modify(new PINsafeSettings(false), Site.LOGIN_PAGE, errors);
            page = Site.Page(site);
            Assert.Contains("<input type=\"password\" ID=\"otc\"", page);
            Assert.DoesNotContain("<script", page);
            Assert.DoesNotContain("onblur", page);
            Assert.DoesNotContain("imgTuring", page);
            Assert.Empty(errors);
        }

        [Fact]
        public void APageWithoutItsAnchorsIsLeftAlone()
        {
            // Each variant spoils one anchor the modifier needs, the div's class attribute or the
            // TextMode attribute; either one alone makes it report one error, leave the page
            // untouched and write no .sav backup.
            foreach (string page in new[] { Site.LOGIN_PAGE.Replace("<div class=", "<div id="), Site.LOGIN_PAGE.Replace("TextMode=", "Mode=") })
            {
                List<string> errors = new List<string>();
                string site = Modify(new PINsafeSettings(false) { ShowTURing = true }, page, errors);
                Assert.Equal(new[] { "Unable to modify sign-in page" }, errors);
                Assert.Equal(page, Site.Page(site));
                Assert.False(File.Exists(Path.Combine(site, "FormsSignIn.aspx.sav")));
            }
        }

        [Fact]
        public void RestoreNeedsTheBackup()
        {
            List<string> errors = new List<string>();
            string site = Site.Make();
            // With no backup, RestoreLoginPage still returns true, leaves the page as it was and
            // reports the problem as the first list entry.
            Assert.True(CustomisePage.RestoreLoginPage(site + "\\", errors));
            Assert.Contains("does not exist. Cannot be restored", errors[0]);
            Assert.Equal(Site.LOGIN_PAGE, Site.Page(site));

            // Moving the page to FormsSignIn.aspx.sav leaves only the backup for restore to put
            // back; its notice lands at index 1 because the list already holds the earlier
            // message.
            File.Move(Path.Combine(site, "FormsSignIn.aspx"), Path.Combine(site, "FormsSignIn.aspx.sav"));
            Assert.True(CustomisePage.RestoreLoginPage(site + "\\", errors));
            Assert.Contains("Backup file has been restored", errors[1]);
            Assert.Equal(Site.LOGIN_PAGE, Site.Page(site));
        }
    }
}
