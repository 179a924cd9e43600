/*
 * Saves through one SSSettings instance and reads through a fresh one on the same file, checking
 * typed values, overwrites, groups and the ID kept in the file. Other cases show that a missing or
 * malformed file gives an empty store flagged NewID, that typed getters return their default for
 * missing or unparsable values, and that a removed group stays gone after a reload.
 */
using System;
using System.IO;
using Xunit;

namespace TelmeTo.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsReadBackFromFile()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "settings.xml");
                var settings = new SSSettings(file, "Settings", true);
                settings.SaveSetting("Installation", "SettingsBuildNumber", 42);
                // This setting is saved twice, and the later value is the one read back.
                settings.SaveSetting("ann@example.org", "Token", "t<1>&2");
                settings.SaveSetting("ann@example.org", "ThemeIsDark", true);
                settings.SaveSetting("ann@example.org", "Volume", 0.75);
                settings.SaveSetting("ann@example.org", "LastUpdate", new DateTime(2024, 5, 1, 13, 45, 0, DateTimeKind.Utc));
                settings.SaveSetting("ann@example.org", "Token", "t2");

                var read = new SSSettings(file, "Settings", true);

                Assert.False(read.NewID);
                // The ID is read from the file, so the fresh instance matches it and NewID is
                // false.
                Assert.Equal(settings.ID, read.ID);
                Assert.Equal(42, read.GetSettingInt("Installation", "SettingsBuildNumber", 0));
                Assert.Equal("t2", read.GetSetting("ann@example.org", "Token", ""));
                Assert.True(read.GetSettingBool("ann@example.org", "ThemeIsDark", false));
                Assert.Equal(0.75, read.GetSettingDouble("ann@example.org", "Volume", 0));
                // The date is compared after ToUniversalTime, so the getter may hand it back in
                // local time.
                Assert.Equal(new DateTime(2024, 5, 1, 13, 45, 0, DateTimeKind.Utc), read.GetSettingDate("ann@example.org", "LastUpdate").ToUniversalTime());
                // Groups come back in the order they were first saved, and saving Token a second
                // time adds no group.
                Assert.Equal(new[] { "Installation", "ann@example.org" }, read.GetGroups());
            }
        }

        [Fact]
        public void MissingOrUnreadableFileStartsEmptyWithNewID()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "settings.xml");
                Assert.True(new SSSettings(file, "Settings", true).NewID);
                Assert.False(File.Exists(file));

                // This is unterminated XML, so loading fails and the instance starts empty with a
                // new ID instead of throwing.
                File.WriteAllText(file, "<Settings");
                var broken = new SSSettings(file, "Settings", true);

                Assert.True(broken.NewID);
                Assert.Empty(broken.GetGroups());
            }
        }

        [Fact]
        public void MissingOrMalformedValuesGiveTheDefault()
        {
            using (var dir = new TempDir())
            {
                var settings = new SSSettings(Path.Combine(dir.Path, "s.xml"), "Settings", true);
                settings.SaveSetting("Sound", "DeviceIndex", "two");

                // "two" does not parse as an integer, so the given default comes back.
                Assert.Equal(3, settings.GetSettingInt("Sound", "DeviceIndex", 3));
                Assert.Equal(7L, settings.GetSettingLong("Sound", "Missing", 7));
                Assert.False(settings.GetSettingBool("Other", "DownloadApproved"));
                // A value that doesn't parse as a date gives DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, settings.GetSettingDate("Sound", "DeviceIndex"));
                Assert.Null(settings.GetSetting("Sound", "Missing", null));
            }
        }

        [Fact]
        public void RemovedGroupIsGoneAfterReload()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "settings.xml");
                var settings = new SSSettings(file, "Settings", true);
                settings.SaveSetting("ann@example.org", "Name", "Ann");
                settings.SaveSetting("bob@example.org", "Name", "Bob");

                // RemoveGroup writes through to the file, as the fresh reader below shows.
                settings.RemoveGroup("ann@example.org");

                var read = new SSSettings(file, "Settings", true);
                Assert.Equal(new[] { "bob@example.org" }, read.GetGroups());
                Assert.Equal("", read.GetSetting("ann@example.org", "Name", ""));
            }
        }
    }
}
