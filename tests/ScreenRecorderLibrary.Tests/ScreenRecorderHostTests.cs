/*
 * Checks ScreenRecorderHost, a static class whose settable delegates let a host supply the app and
 * temp paths, window minimize and restore, a visibility check and logging. Each test changes these
 * statics. xUnit builds a new instance for every test and disposes it afterwards. Dispose restores
 * the two path providers to the values captured at construction and clears the other callbacks, so
 * no test leaks its settings into the next. The tests show that callbacks run when set, that null
 * callbacks are skipped, and that exceptions thrown by callbacks are swallowed.
 */
using System;
using System.IO;
using Xunit;

namespace ScreenRecorderLibrary.Tests
{
    // The host contract the recorder window calls. The window's ffmpeg command lines are built
    // inside the WPF window itself, which cannot load under Mono (no PresentationFramework).
    public class ScreenRecorderHostTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit constructs the class for a test, that is, before the test has
        /// changed anything.
        /// </summary>
        readonly Func<string> appPath = ScreenRecorderHost.AppPathProvider;
        readonly Func<string, string> tempPath = ScreenRecorderHost.TempPathProvider;

        public void Dispose()
        {
            ScreenRecorderHost.AppPathProvider = appPath;
            ScreenRecorderHost.TempPathProvider = tempPath;
            ScreenRecorderHost.MinimizeMainWindowAction = null;
            ScreenRecorderHost.RestoreMainWindowAction = null;
            ScreenRecorderHost.IsMainWindowVisibleProvider = null;
            ScreenRecorderHost.LogAction = null;
        }

        [Fact]
        public void NewRecordingFile_GetsItsOwnTempFolder()
        {
            // The GUID comes in "N" form: 32 lowercase hex digits with no hyphens, and two calls
            // give different values.
            string guid = ScreenRecorderHost.GetNewGUID();
            Assert.Matches("^[0-9a-f]{32}$", guid);
            Assert.NotEqual(guid, ScreenRecorderHost.GetNewGUID());

            string root = Path.Combine(Path.GetTempPath(), "MitarenScreenRecorder");
            // GetTempPath creates the named subfolder under MitarenScreenRecorder in the system
            // temp folder and returns it with a trailing backslash; the test deletes the folder
            // afterwards.
            string folder = ScreenRecorderHost.GetTempPath(guid);
            Assert.Equal(Path.Combine(root, guid) + @"\", folder);
            Assert.True(Directory.Exists(Path.Combine(root, guid)));
            Directory.Delete(Path.Combine(root, guid));

            // No subfolder gives the shared root; a bad name reaches the caller.
            Assert.Equal(root + @"\", ScreenRecorderHost.GetTempPath(null));
            // ThrowsAny also accepts types derived from ArgumentException, whichever one path
            // handling raises for the NUL character.
            Assert.ThrowsAny<ArgumentException>(() => ScreenRecorderHost.GetTempPath("a\0b"));
        }

        [Fact]
        public void Host_RedirectsAppAndTempFolders()
        {
            // With no provider set, the default app path names a folder that exists.
            Assert.True(Directory.Exists(ScreenRecorderHost.GetAppPath()));

            ScreenRecorderHost.AppPathProvider = () => "/opt/host";
            // Once a provider is set, its result comes back unchanged, trailing separator
            // included.
            ScreenRecorderHost.TempPathProvider = sub => "/tmp/host/" + sub + "/";
            Assert.Equal("/opt/host", ScreenRecorderHost.GetAppPath());
            Assert.Equal("/tmp/host/x/", ScreenRecorderHost.GetTempPath("x"));
        }

        [Fact]
        public void MainWindowCallbacks_RunWhenRegistered_AndFailuresAreSwallowed()
        {
            // With neither action set, HasHostMainWindow is false and the minimize and restore
            // calls do nothing.
            Assert.False(ScreenRecorderHost.HasHostMainWindow);
            ScreenRecorderHost.MinimizeMainWindow();
            ScreenRecorderHost.RestoreMainWindow();

            int minimized = 0, restored = 0;
            ScreenRecorderHost.MinimizeMainWindowAction = () => minimized++;
            Assert.True(ScreenRecorderHost.HasHostMainWindow);
            ScreenRecorderHost.MinimizeMainWindow();
            Assert.Equal(1, minimized);

            ScreenRecorderHost.MinimizeMainWindowAction = null;
            ScreenRecorderHost.RestoreMainWindowAction = () => restored++;
            // Setting either action on its own is enough to make HasHostMainWindow true.
            Assert.True(ScreenRecorderHost.HasHostMainWindow);
            ScreenRecorderHost.RestoreMainWindow();
            Assert.Equal(1, restored);

            ScreenRecorderHost.MinimizeMainWindowAction = () => throw new InvalidOperationException();
            ScreenRecorderHost.RestoreMainWindowAction = () => throw new InvalidOperationException();
            // Callbacks that throw must not escape; the test fails if either call raises.
            ScreenRecorderHost.MinimizeMainWindow();
            ScreenRecorderHost.RestoreMainWindow();
        }

        [Fact]
        public void IsMainWindowVisible_IsFalseWithoutOrOnFailingProvider()
        {
            // A missing provider reads as not visible, and so does one that throws.
            Assert.False(ScreenRecorderHost.IsMainWindowVisible());
            ScreenRecorderHost.IsMainWindowVisibleProvider = () => true;
            Assert.True(ScreenRecorderHost.IsMainWindowVisible());
            ScreenRecorderHost.IsMainWindowVisibleProvider = () => throw new InvalidOperationException();
            Assert.False(ScreenRecorderHost.IsMainWindowVisible());
        }

        [Fact]
        public void Log_GoesToHost_AndFailuresAreSwallowed()
        {
            // With LogAction null, Log does nothing and must not throw.
            ScreenRecorderHost.Log("no host");
            string logged = null;
            ScreenRecorderHost.LogAction = m => logged = m;
            ScreenRecorderHost.Log("started");
            Assert.Equal("started", logged);
            // An IOException thrown by the logging sink is swallowed as well.
            ScreenRecorderHost.LogAction = m => throw new IOException();
            ScreenRecorderHost.Log("lost");
        }
    }
}
