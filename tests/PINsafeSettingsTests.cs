/*
 * Round-trips PINsafeSettings through real web.config files, each written into a fresh folder by
 * ConfigFile. The tests cover the edge cases of LoadSettings and SaveSettings: replacing an
 * existing block, creating appSettings, defaults for missing or unparsable values, and failure on
 * a missing or non-XML file.
 */
using System.IO;
using com.cydalix.pinsafe;
using Xunit;

namespace com.cydalix.filter.config.Tests
{
    public class PINsafeSettingsTests
    {
        private static string ConfigFile(string content)
        {
            string file = Path.Combine(Site.Make(false), "web.config");
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public void SavedSettingsLoadBackAndTheRestOfTheFileStays()
        {
            string file = ConfigFile(Site.WEB_CONFIG);
            // The secret mixes ';', quotes and angle brackets; it must survive because each
            // setting is its own XML attribute and ';' only splits ExcludedPaths.
            PINsafeSettings saved = new PINsafeSettings(false)
            {
                Server = "auth.local", Port = 9443, Context = "ctx", Secret = "s;e<c>r\"et", Ssl = true,
                AcceptSelfSigned = true, AllowNonPINsafeUsers = true, IgnoreDomainPrefix = true, IgnoreDomainSuffix = true,
                LogonUrl = "/in", LogoffUrl = "/out", ExcludedPaths = new[] { "/a", "", "/b" }, ShowTURing = true,
                ShowMessage = true, ShowBlankImageForUnknownUser = true, UsernameField = "user", UseridField = "uid",
                OTCField = "otc", CookieSecret = "cookie"
            };
            Assert.True(saved.SaveSettings(file));

            PINsafeSettings loaded = new PINsafeSettings(false);
            Assert.True(loaded.LoadSettings(file));
            // ExcludedPaths is saved as "/a;;/b" and split on load with empty entries dropped, so
            // the expected value loses its blank entry.
            saved.ExcludedPaths = new[] { "/a", "/b" };
            // Reflection compares every public property, so a property left out of saving or
            // loading fails here.
            foreach (var property in typeof(PINsafeSettings).GetProperties())
            {
                Assert.Equal(property.GetValue(saved, null), property.GetValue(loaded, null));
            }
            Assert.Equal(Site.WEB_CONFIG, Site.WithoutBlock(File.ReadAllText(file)));
        }

        [Fact]
        public void SaveReplacesTheBlockOrAddsAppSettings()
        {
            string file = ConfigFile(Site.WEB_CONFIG);
            PINsafeSettings settings = new PINsafeSettings(false) { Server = "first" };
            Assert.True(settings.SaveSettings(file));
            settings.Server = "second";
            Assert.True(settings.SaveSettings(file));
            string config = File.ReadAllText(file);
            // The end marker's text does not contain "<!-- PINsafe settings -->", so equal first
            // and last indexes mean the second save replaced the block rather than adding another.
            Assert.Equal(config.IndexOf("<!-- PINsafe settings -->"), config.LastIndexOf("<!-- PINsafe settings -->"));
            Assert.Equal("second", Site.Load(Path.GetDirectoryName(file)).Server);

            // With no appSettings, the save creates it; having no whitespace child, the block gets
            // the default indent and is appended.
            file = ConfigFile("<configuration>\n</configuration>");
            Assert.True(settings.SaveSettings(file));
            Assert.Equal("second", Site.Load(Path.GetDirectoryName(file)).Server);
        }

        [Fact]
        public void LoadTakesTheDefaultsForWhatIsMissing()
        {
            // Server sits outside the markers and is ignored, and Port "x" fails to parse, so both
            // keep their defaults.
            string file = ConfigFile("<configuration><appSettings><add key=\"Server\" value=\"outside\" />" +
                "<!-- PINsafe settings --><add key=\"Context\" value=\"ctx\" /><add key=\"Port\" value=\"x\" />" +
                "<!-- End of PINsafe settings --></appSettings></configuration>");
            PINsafeSettings settings = Site.Load(Path.GetDirectoryName(file));
            Assert.Equal("ctx", settings.Context);
            Assert.Equal("", settings.Server);
            Assert.Equal(8080, settings.Port);
            Assert.Empty(settings.ExcludedPaths);

            // LoadSettings resets the defaults before reading, so a failed load also drops the
            // Context read just before.
            Assert.False(settings.LoadSettings(ConfigFile("not xml")));
            Assert.Equal("pinsafe", settings.Context);
            Assert.False(settings.LoadSettings(file + ".missing"));
        }

        [Fact]
        public void SaveFailsOnAMissingOrBrokenFile()
        {
            PINsafeSettings settings = new PINsafeSettings(false);
            string file = ConfigFile("not xml");
            // A non-XML file is left untouched and a missing one is not created, because the file
            // is read before anything is written.
            Assert.False(settings.SaveSettings(file));
            Assert.Equal("not xml", File.ReadAllText(file));
            Assert.False(settings.SaveSettings(file + ".missing"));
            Assert.False(File.Exists(file + ".missing"));
        }
    }
}
