using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Calrorio.Screensaver;
using TelmeTo;
using WelveZa;
using Xunit;

namespace Calrorio.Tests
{
    // What the start path runs without WPF types: the screensaver data file (ScreensaverManager, read back by
    // 001's reader) and the call summary the account summary page shows and clears. App's settings start
    // (LoadSettings, CheckSettingsBuildNumber), SingleInstance<App>, App.OnStartup's and MainWindow's command-line
    // handling and the two data providers reach App (a WPF Application) or 007's browser window, which do not
    // load under Mono, so they are not tested here; CommandRegistry's lookups are tested in RemindersCommandsImportTests.cs.
    public class ScreensaverDataFileTests : IDisposable
    {
        // Under Mono, LocalApplicationData is $XDG_DATA_HOME; it is set before either side builds its path.
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), "calrorio-" + Guid.NewGuid().ToString("N"));
        static ScreensaverDataFileTests() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome); }

        public void Dispose() { if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true); }

        class Provider : IScreensaverDataProvider
        {
            public string Id { get; set; }
            public string DisplayName => Id;
            public Func<ScreensaverDataList> Data;
            public ScreensaverDataList Collect() => Data();
        }

        [Fact]
        public void EnabledListsWrittenByTheManagerAreReadByTheScreensaver()
        {
            var manager = new ScreensaverManager();
            manager.RegisterProvider(new Provider { Id = "unreademail", Data = () => new ScreensaverDataList
            {
                Id = "unreademail", Label = "Unread email", TotalCount = 12,
                Items = { new ScreensaverDataItem { Title = "Hello", Subtitle = "Ann", Detail = "INBOX", Timestamp = "2026-01-02T03:04:05" } }
            } });
            manager.RegisterProvider(new Provider { Id = "recentsearches", Data = () => new ScreensaverDataList { Id = "recentsearches" } });
            manager.RegisterProvider(new Provider { Id = "broken", Data = () => throw new IOException() });
            // LoadDataListSettings fills this set from App's settings (not loadable here): two lists on, one off.
            var enabled = (HashSet<string>)typeof(ScreensaverManager).GetField("_enabledLists", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            enabled.Add("unreademail");
            enabled.Add("broken");

            manager.WriteDataFile();
            var payload = ScreensaverDataReader.ReadDataFile();

            var list = Assert.Single(payload.Lists);
            Assert.Equal("Unread email", list.Label);
            Assert.Equal(12, list.TotalCount);
            Assert.Equal("Ann", list.Items[0].Subtitle);
            Assert.Equal("2026-01-02T03:04:05", list.Items[0].Timestamp);
            Assert.True(DateTime.UtcNow - DateTime.Parse(payload.WrittenAt).ToUniversalTime() < TimeSpan.FromMinutes(5));
        }
    }

    public class CallSummaryTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "calrorio-calls-" + Guid.NewGuid().ToString("N"));

        public CallSummaryTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        NotificationSummary Read() => NotificationSummary.ReadFromFile(Path.Combine(folder, "CallNotificationSummary.xml"));

        [Fact]
        public void CallsAreKeptNewestFirstOnceEachAndMarkedReadTogether()
        {
            CallNotificationWriter.Record(folder, "c1", "Ann", "Video call", new DateTime(2026, 1, 1));
            CallNotificationWriter.Record(folder, "c2", null, null, new DateTime(2025, 1, 1));
            CallNotificationWriter.Record(folder, "c1", "Ann again", "", DateTime.Now);

            var summary = Read();
            Assert.Equal(2, summary.UnreadCount);
            Assert.Equal(new[] { "c2", "c1" }, summary.RecentItems.ConvertAll(i => i.Id));
            Assert.Equal("(unknown)", summary.RecentItems[0].Title);

            CallNotificationWriter.MarkAllRead(folder);
            summary = Read();
            Assert.Equal(0, summary.UnreadCount);
            Assert.True(summary.RecentItems.TrueForAll(i => i.IsRead));
        }
    }
}
