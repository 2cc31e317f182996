/*
 * Rewrites an ASP.NET forms sign-in page so it also collects a one-time code, and can undo that
 * from a backup. ModifyLoginPage reads the whole page and looks for fixed markup anchors in a set
 * order. It rebuilds the page in a StringBuilder, adding script, an onblur attribute, an OTC table
 * row and an image area. Each block sits between start and end marker comments so a later run can
 * find it and skip it. The first modifying run moves the untouched page to a .sav backup, and
 * RestoreLoginPage moves that backup back. Expected problems go into the caller's errors list;
 * file system exceptions are not caught.
 */
using System;
using System.Collections.Generic;
using com.cydalix.pinsafe;
using System.IO;
using System.Text;

namespace com.cydalix.filter.config
{
    class CustomisePage
    {
        /// <summary>
        /// Returns false only when neither the page nor its backup exists. Every other outcome
        /// returns true, with a note in errors when the backup or the page was missing.
        /// </summary>
        public static bool RestoreLoginPage(string location, List<string> errors)
        {
            string loginPage = location + LOGIN_PAGE;
            string backupLoginPage = location + BACKUP_LOGIN_PAGE;
            if (!File.Exists(backupLoginPage))
            {
                if (!File.Exists(loginPage))
                {
                    errors.Add(String.Format("Neither \"{0}\" nor its backup exist. Cannot be restored", loginPage));
                    return false;
                }
                // With only the page present nothing is touched, and the method still returns
                // true.
                errors.Add(String.Format("Backup file \"{0}\" does not exist. Cannot be restored", backupLoginPage));
            }
            else
            {
                if (File.Exists(loginPage))
                {
                    // The current page is deleted first because File.Move throws when its
                    // destination already exists.
                    File.Delete(loginPage);
                }
                else
                {
                    errors.Add(String.Format("File \"{0}\" does not exist. Backup file has been restored.", loginPage));
                }
                // Moving consumes the backup, so the next ModifyLoginPage run makes a fresh one
                // from whatever page it finds then.
                File.Move(backupLoginPage, loginPage);
            }
            return true;
        }

        /// <summary>
        /// Output is built as copied slices of the original plus inserted text.
        /// copyFromIndex always marks where copying from the original should resume.
        /// </summary>
        public static bool ModifyLoginPage(string location, PINsafeSettings settings, List<string> errors)
        {
            string loginPage = location + LOGIN_PAGE;
            if (!File.Exists(loginPage))
            {
                errors.Add(String.Format("Login page \"{0}\" does not exist.", loginPage));
                return false;
            }

            // Every search below runs on this unmodified text, so the offsets stay valid while
            // newLoginCode grows.
            string loginCode;
            StringBuilder newLoginCode = null;
            using (StreamReader sr = new StreamReader(loginPage))
            {
                loginCode = sr.ReadToEnd();
            }
            // changed decides whether anything is written at all. Any anchor failure below resets
            // it to false, which throws away every edit already placed in newLoginCode.
            bool changed = false;

            // The first "<div class=" is where the script block goes and where the search for
            // later anchors starts. A result of 0 counts as failure, the same as -1.
            int copyFromIndex = loginCode.IndexOf("<div class=", StringComparison.Ordinal);
            if (copyFromIndex > 0)
            {
                // The text before the div is copied unchanged; for example, if the div starts at
                // offset 120, characters 0 to 119 are copied.
                newLoginCode = new StringBuilder(loginCode.Substring(0, copyFromIndex));
                int indexCustom;
                // The script is judged present only if a start marker appears before the div. A
                // marker that appears only further down still lets the script be inserted.
                if (settings.ShowTURing || settings.ShowMessage || settings.AllowNonPINsafeUsers)
                {
                    indexCustom = loginCode.IndexOf(PINSAFE_CUSTOM_START, StringComparison.Ordinal);
                    if ((indexCustom < 0) || (indexCustom > copyFromIndex))
                    {
                        InsertJavaScriptComplete(newLoginCode, settings.UseridField, settings.AllowNonPINsafeUsers);
                        changed = true;
                    }
                }
                // At most one onblur attribute is added, chosen in priority order:
                // AllowNonPINsafeUsers, then ShowTURing, then ShowMessage.
                int anchorIndex = loginCode.IndexOf("ID=\"UsernameTextBox\"", copyFromIndex, StringComparison.Ordinal);
                if (anchorIndex > 0)
                {
                    anchorIndex += 20; // Add length of ID="UsernameTextBox" to point to after last character - should be whitespace - preceeding the greater than sign
                    if (settings.AllowNonPINsafeUsers)
                    {
                        // If the email address exists in PINsafe then prompt for OTC instead of password.
                        int indexOnBlur = loginCode.IndexOf("onblur=\"CheckUser()\"", anchorIndex, StringComparison.Ordinal);
                        // IndexOf from anchorIndex returns -1 or a position at or past it. So this
                        // holds only when CheckUser is not referenced anywhere later in the page.
                        if (indexOnBlur < anchorIndex)
                        {
                            // Insert the onblur method
                            newLoginCode.Append(loginCode, copyFromIndex, anchorIndex - copyFromIndex);
                            newLoginCode.Append(" onblur=\"CheckUser()\"");
                            // The original text from the anchor onward is copied later. This puts
                            // the new attribute right after the ID attribute, inside the same tag.
                            copyFromIndex = anchorIndex;
                            changed = true;
                        }
                    }
                    else if (settings.ShowTURing)
                    {
                        // This check is exact: the 22 characters right after the ID attribute must
                        // already be the ShowTuring attribute. Otherwise the attribute is
                        // inserted, even if the page has it elsewhere.
                        if (String.CompareOrdinal(loginCode.Substring(anchorIndex, 22), " onblur=\"ShowTuring()\"") != 0)
                        {
                            // Insert the onblur method
                            newLoginCode.Append(loginCode, copyFromIndex, anchorIndex - copyFromIndex);
                            newLoginCode.Append(" onblur=\"ShowTuring()\"");
                            copyFromIndex = anchorIndex;
                            changed = true;
                        }
                    }
                    else if (settings.ShowMessage)
                    {
                        if (String.CompareOrdinal(loginCode.Substring(anchorIndex, 23), " onblur=\"SendMessage()\"") != 0)
                        {
                            // Insert the onblur method
                            newLoginCode.Append(loginCode, copyFromIndex, anchorIndex - copyFromIndex);
                            newLoginCode.Append(" onblur=\"SendMessage()\"");
                            copyFromIndex = anchorIndex;
                            changed = true;
                        }
                    }
                }
                // Searched from copyFromIndex, so the password box must come after the username
                // anchor. If it is missing, the whole modification is abandoned.
                anchorIndex = loginCode.IndexOf("TextMode=\"Password\"", copyFromIndex, StringComparison.Ordinal);
                if (anchorIndex > 0)
                {
                    // A marker counts as an earlier OTC insertion only if it comes before the next
                    // <tr> after the password box.
                    indexCustom = loginCode.IndexOf(PINSAFE_CUSTOM_START, anchorIndex, StringComparison.Ordinal);
                    // The OTC row goes right before the first <tr> that follows the password
                    // field.
                    anchorIndex = loginCode.IndexOf("<tr>", anchorIndex, StringComparison.Ordinal);
                    if (anchorIndex > 0)
                    {
                        if ((indexCustom < 0) || (indexCustom > anchorIndex))
                        {
                            // Add the OTC text entry box
                            newLoginCode.Append(loginCode.Substring(copyFromIndex, anchorIndex - copyFromIndex));
                            newLoginCode.Append(PINSAFE_CUSTOM_START);
                            newLoginCode.Append(@"
		<!-- Insert the following table row to add a one-time code field -->
        <tr>
            <td>
                <span class=""Label"">OTC</span>
            </td>
            <td>
                <input type=""password"" ID=""otc"" name=""");
                            // settings.OTCField is written unchanged as the value of the input's
                            // name attribute.
                            newLoginCode.Append(settings.OTCField);
                            newLoginCode.Append(@""" />
            </td>
            <td>&nbsp;</td>
        </tr>
");
                            newLoginCode.Append(PINSAFE_CUSTOM_END);
                            changed = true;
                            // copyFromIndex now points at the <tr>, so that row and the rest of
                            // the page are copied after the new block.
                            copyFromIndex = anchorIndex;

                            // The image area is only tried in a run that has just inserted the OTC
                            // row. A page that already has the row gets no image area.
                            if (settings.ShowTURing || settings.ShowMessage)
                            {
                                // Searches the original text only, so the block just added to
                                // newLoginCode cannot match here.
                                indexCustom = loginCode.IndexOf(PINSAFE_CUSTOM_START, copyFromIndex, StringComparison.Ordinal);
                                // This searches from the start of the page, not from
                                // copyFromIndex. The image table goes right before the first
                                // </asp:Content>.
                                anchorIndex = loginCode.IndexOf("</asp:Content>", StringComparison.Ordinal);
                                if (anchorIndex > 0)
                                {
                                    if ((indexCustom < 0) || (indexCustom > anchorIndex))
                                    {
                                        // Add the TURing image area
                                        newLoginCode.Append(loginCode.Substring(copyFromIndex, anchorIndex - copyFromIndex));
                                        newLoginCode.Append(PINSAFE_CUSTOM_START);
                                        newLoginCode.Append(@"
	<!-- Insert the following table to display the TURing image -->
    <table width=""300"" border=""0"" cellpadding=""0"" cellspacing=""0"">
      <tr>
        <td width=""300"" align=""center"">
          ");
                                        // One or both buttons are written. Each calls a function
                                        // from the inserted script, and that function fills the
                                        // hidden imgTuring image below.
                                        if (settings.ShowTURing)
                                        {
                                            newLoginCode.Append(@"<input type=""button"" value=""Show TURing"" onclick=""ShowTuring();"" class=""Resizable"" />");
                                        }
                                        if (settings.ShowMessage)
                                        {
                                            newLoginCode.Append(@"<input type=""button"" value=""Send Message"" onclick=""SendMessage();"" class=""Resizable"" />");
                                        }
                                        newLoginCode.Append(@"<br/>
          <img id=""imgTuring"" style=""display:none"" />
        </td>
      </tr>
    </table>
");
                                        newLoginCode.Append(PINSAFE_CUSTOM_END);
                                        copyFromIndex = anchorIndex;
                                    }
                                }
                                else if (anchorIndex < 0)
                                {
                                    errors.Add("Unable to modify sign-in page");
                                    // Clearing changed throws away the OTC row and any earlier
                                    // additions, so the page stays untouched.
                                    changed = false;
                                }
                            }
                        }
                    }
                    else if (anchorIndex < 0)
                    {
                        errors.Add("Unable to modify sign-in page");
                        changed = false;
                    }
                }
                else
                {
                    errors.Add("Unable to modify sign-in page");
                    changed = false;
                }
                if (changed)
                {
                    // Append the rest of the original code
                    newLoginCode.Append(loginCode.Substring(copyFromIndex));
                }
            }
            else
            {
                // A page with no "<div class=", or one that starts with it, is reported and left
                // untouched.
                errors.Add("Unable to modify sign-in page");
            }

            // Every anchor failure also ends here and returns true, so callers learn of those
            // problems only from errors.
            if (!changed)
            {
                // Nothing changed, therefore just leave
                return true;
            }

            // If a backup file does not exist then create one. Overwrite the login page afterwards.
            string backupLoginPage = location + BACKUP_LOGIN_PAGE;
            // Only a run that finds no backup creates one, so the backup keeps the page as it was
            // before the first modification. Because the page is moved, not copied, the writer
            // below creates a new file.
            if (!File.Exists(backupLoginPage))
            {
                File.Move(loginPage, backupLoginPage);
            }

            // If this write fails after the move, the earlier page survives only as the backup.
            using (StreamWriter sw = new StreamWriter(loginPage))
            {
                sw.Write(newLoginCode);
            }
            return true;
        }

        /// <summary>
        /// Adds a showTuring(type) function to the end of an existing script file, embedding
        /// usernameField as the element id. A file that already contains the lowercase function
        /// name is left alone. Before appending, the file is copied to a .sav file; File.Copy
        /// without overwrite throws if that copy already exists.
        /// </summary>
        private static void AmendRenderscripts(string fileLoc, string usernameField, List<string> errors)
        {

            if (!File.Exists(fileLoc))
            {
                errors.Add(String.Format("Javascript file \"{0}\" does not exist", fileLoc));
                return;
            }

            string renderscripts;
            using (StreamReader sr = new StreamReader(fileLoc))
            {
                renderscripts = sr.ReadToEnd();
            }

            if (renderscripts.Contains("function showTuring("))
            {
                //Old TURing
                return;
            }

            File.Copy(fileLoc, fileLoc + ".sav");
            using (StreamWriter sw = new StreamWriter(fileLoc, true))
            {
                //Write the new TURing code
                sw.Write(@"
        function showTuring(type) {
            var usernameField = document.getElementById(""" + usernameField + @""");
            var imgTuring = document.getElementById(""imgTuring"");
            if (usernameField && usernameField.value && imgTuring) {
                imgTuring.style.display = """";
                imgTuring.src = ""pinsafe_image.aspx?type="" + type + ""&username="" + usernameField.value + ""&random="" + Math.round(Math.random() * 10000);
            }
        }");
            }
        }

        /// <summary>
        /// Each inserted block is wrapped in these markers. ModifyLoginPage's duplicate checks
        /// search only for the start marker.
        /// </summary>
        private const string PINSAFE_CUSTOM_START = "<!-- PINsafe customisation start -->";
        /// <summary>
        /// The end marker carries two newlines, so the original markup that follows starts after a
        /// blank line.
        /// </summary>
        private const string PINSAFE_CUSTOM_END = "<!-- PINsafe customisation end -->\n\n";
        private const string LOGIN_PAGE = "\\FormsSignIn.aspx";
        private const string BACKUP_LOGIN_PAGE = "\\FormsSignIn.aspx.sav";

        /// <summary>
        /// Wraps the generated functions in a script element between the markers, using CRLF line
        /// breaks.
        /// </summary>
        private static void InsertJavaScriptComplete(StringBuilder text, string usernameField, bool allowUnknownUsers)
        {
            text.Append(PINSAFE_CUSTOM_START);
            text.Append("\r\n<script language=\"JavaScript\">\r\n");
            InsertJavaScript(text, usernameField, allowUnknownUsers);
            text.Append("\r\n</script>\r\n");
            text.Append(PINSAFE_CUSTOM_END);
        }

        /// <summary>
        /// Writes the client-side functions, putting usernameField in three times as the username
        /// input's id. ShowTuring and SendMessage point imgTuring at pinsafe_image.aspx, and
        /// SendMessage adds type=message; a random number makes each URL differ. CheckUser calls
        /// exists.aspx asynchronously. onUserExists counts a 200 response whose body is exactly "1"
        /// as an existing user. setUserExists then shows or hides OTCRow, TuringRow and
        /// StartSession. createXMLHttpRequest returns the first factory that does not throw, or
        /// false if none works.
        /// </summary>
        private static void InsertJavaScript(StringBuilder text, string usernameField, bool allowUnknownUsers)
        {
            text.Append(@"

function GetUsername() {
    username = document.getElementById(""");
            text.Append(usernameField);
            text.Append(@""");
    if ((username != null) && (username.value != """")) {
		return username.value;
    }
	return """";
}

function ShowTuring() {
    // Change the following line depending on the name of the username field.
    var usernameField = document.getElementById(""");
            text.Append(usernameField);
            text.Append(@""");
    var imgTuring = document.getElementById(""imgTuring"");
    if (usernameField && usernameField.value && imgTuring) {
        imgTuring.style.display = """";
        imgTuring.src = ""pinsafe_image.aspx?username="" + encodeURIComponent(usernameField.value) + ""&random="" + Math.round(Math.random() * 10000);
    }
}

function SendMessage() {
    // Change the following line depending on the name of the username field.
    var usernameField = document.getElementById(""");
            text.Append(usernameField);
            text.Append(@""");
    var imgTuring = document.getElementById(""imgTuring"");
    if (usernameField && usernameField.value && imgTuring) {
        imgTuring.style.display = """";
        imgTuring.src = ""pinsafe_image.aspx?type=message&username="" + encodeURIComponent(usernameField.value) + ""&random="" + Math.round(Math.random() * 10000);
    }
}
		
var xmlHttp;

var XMLHttpFactories = [
    function () {return new XMLHttpRequest()},
    function () {return new ActiveXObject(""Msxml3.XMLHTTP"")},
    function () {return new ActiveXObject(""Msxml2.XMLHTTP"")},
    function () {return new ActiveXObject(""Microsoft.XMLHTTP"")}
];

function createXMLHttpRequest() {
    var xmlhttp = false;
    for (var i=0;i<XMLHttpFactories.length;i++) {
	    try {
		    xmlhttp = XMLHttpFactories[i]();
	    }
	    catch (e) {
		    continue;
	    }
	    break;
    }
    return xmlhttp;
}

function onUserExists()
{
    if (xmlHttp.readyState != 4) return;
    var exists = false;
    if (xmlHttp.status == 200) {
	    var resultText = xmlHttp.responseText;
	    exists = (resultText == ""1"");
    }
    setUserExists(exists);
}

function setUserExists(exists)
{
    var rowOtc = document.getElementById(""OTCRow"");
    var rowTuring = document.getElementById(""TuringRow"");
    var btnRefresh = document.getElementById(""StartSession"");
    if (exists) {
	    if (rowOtc) {
		    rowOtc.style.display = """";
	    }
	    if (rowTuring) {
		    rowTuring.style.display = """";
		    ShowTuring();
	    }
	    if (btnRefresh) {
	        btnRefresh.style.display = """";
	    }
    } else {
	    if (rowOtc) {
		    rowOtc.style.display = ""none"";
	    }
	    if (rowTuring) {
		    rowTuring.style.display = ""none"";
	    }
	    if (btnRefresh) {
	        btnRefresh.style.display = ""none"";
	    }
    }
}

var fCheckUserExists;

function CheckUser()
{
    var username = GetUsername();
    if (username != """")
    {
	    var pinsafeUrl = ""./exists.aspx?username="" + encodeURIComponent(username) + ""&random="" + Math.floor(Math.random()*100000);
	    xmlHttp = createXMLHttpRequest();
	    xmlHttp.onreadystatechange = onUserExists;
	    xmlHttp.open(""GET"", pinsafeUrl, true);
	    xmlHttp.send(null);
    } else {
	    setUserExists(false);
    }
}
");
        }
    }
}
