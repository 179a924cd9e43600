/*
 * Checks how mail provider settings are stored and loaded. The first test changes one host on the
 * default settings, saves them as XML and reads them back, expecting both the change and untouched
 * defaults such as ports, SSL flags and domain mappings. The second hands
 * MailProviderService.Initialize a JSON file and expects the file's default provider to take
 * effect.
 */
using System.IO;
using EmailLibrary.Providers;
using Xunit;

namespace EmailLibrary.Tests
{
    // The provider settings file in its XML form, as MailProviderService.Initialize reads a .xml path.
    public class ProviderSettingsTests
    {
        [Fact]
        public void XmlSettings_SaveAndLoad_KeepProvidersAndDomainMappings()
        {
            string file = Path.GetTempFileName();
            try
            {
                var settings = MailProviderSettings.CreateDefault();
                settings.DefaultProvider = "gmail";
                settings.Providers["gmail"].ImapHost = "imap.example.com";
                settings.SaveToXml(file);

                var loaded = MailProviderSettings.LoadFromXml(file);
                Assert.Equal("gmail", loaded.DefaultProvider);
                Assert.Equal("imap.example.com", loaded.GetProviderConfig("gmail").ImapHost);
                Assert.Equal(993, loaded.GetProviderConfig("gmail").ImapPort);
                Assert.True(loaded.GetProviderConfig("outlook").UseSsl);
                Assert.Equal("outlook", loaded.DomainMappings["hotmail.com"]);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Initialize_KeepsTheFilesDefaultProvider()
        {
            // The random name gets a .json extension so Initialize is handed a JSON file rather
            // than an XML one.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
            try
            {
                File.WriteAllText(file, "{ \"DefaultProvider\": \"gmail\" }");
                // Settings is static state shared by every caller, so the finally block resets it
                // with a null settings object after the check.
                MailProviderService.Initialize(file);
                Assert.Equal("gmail", MailProviderService.Settings.DefaultProvider);
            }
            finally { File.Delete(file); MailProviderService.Initialize((MailProviderSettings)null); }
        }
    }
}
