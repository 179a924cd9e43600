/*
 * Launches an external screensaver process once the user has been idle for a set number of
 * minutes, and feeds it data through a JSON file. After Start, a DispatcherTimer ticks every five
 * seconds. Each tick either refreshes the data file about once a minute while the launched process
 * runs, or compares idle time with the timeout and launches. WriteDataFile gathers one list from
 * each registered provider whose Id is enabled, and the Show flags become a /panels argument.
 * Providers must be registered before LoadDataListSettings, which reads settings only for
 * providers already in the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;
using TelmeTo;
using EllaFen;
using Calrorio.Screensaver;

namespace Calrorio
{
    public class ScreensaverManager
    {
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread, so provider Collect calls and file
        /// writes from a tick run there too.
        /// </summary>
        private readonly DispatcherTimer _idleTimer;
        /// <summary>
        /// Only the process started by LaunchScreensaver is kept here. LaunchTest's process is not,
        /// so Dismiss and the tick ignore it.
        /// </summary>
        private Process _screensaverProcess;
        private bool _enabled;
        private int _timeoutMinutes = 10;
        /// <summary>
        /// MinValue makes the first refresh due at once. It advances only after a successful write,
        /// so a failed write is retried on the next tick.
        /// </summary>
        private DateTime _lastDataWrite = DateTime.MinValue;

        // Panel visibility flags (set externally from settings)
        public bool ShowTime { get; set; } = true;
        public bool ShowNews { get; set; } = true;
        public bool ShowWeather { get; set; } = true;
        public bool ShowStatus { get; set; } = true;

        /// <summary>
        /// The Screensaver directory is created by WriteDataFile when it is missing.
        /// </summary>
        private static readonly string DataFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Mitaren", "Screensaver", "data.json");

        private readonly List<IScreensaverDataProvider> _providers = new List<IScreensaverDataProvider>();
        /// <summary>
        /// Holds provider Ids. An Id can be enabled before its provider is registered, but lists
        /// are written only for Ids that also match a registered provider.
        /// </summary>
        private readonly HashSet<string> _enabledLists = new HashSet<string>();

        public bool IsEnabled => _enabled;
        public int TimeoutMinutes => _timeoutMinutes;
        public IReadOnlyList<IScreensaverDataProvider> Providers => _providers;

        public ScreensaverManager()
        {
            _idleTimer = new DispatcherTimer();
            _idleTimer.Interval = TimeSpan.FromSeconds(5);
            _idleTimer.Tick += IdleTimer_Tick;
        }

        public void RegisterProvider(IScreensaverDataProvider provider)
        {
            // A null provider, or a second provider with an Id already in use, is ignored, so the
            // first registration for an Id wins.
            if (provider != null && _providers.All(p => p.Id != provider.Id))
            {
                _providers.Add(provider);
            }
        }

        public bool IsListEnabled(string id) => _enabledLists.Contains(id);

        public void SetListEnabled(string id, bool enabled)
        {
            if (enabled)
                _enabledLists.Add(id);
            else
                _enabledLists.Remove(id);

            // Saved per Id, so LoadDataListSettings restores the choice after a restart.
            App.SaveInstallationSetting("ScreensaverDataList_" + id, enabled);
        }

        public void LoadDataListSettings()
        {
            foreach (var provider in _providers)
            {
                // A provider with no saved setting counts as enabled.
                bool enabled = App.GetInstallationSettingBool("ScreensaverDataList_" + provider.Id, true);
                if (enabled)
                    _enabledLists.Add(provider.Id);
                else
                    _enabledLists.Remove(provider.Id);
            }
        }

        public void LoadPanelSettings()
        {
            ShowTime = App.GetInstallationSettingBool("ScreensaverShowTime", true);
            ShowNews = App.GetInstallationSettingBool("ScreensaverShowNews", true);
            ShowWeather = App.GetInstallationSettingBool("ScreensaverShowWeather", true);
            ShowStatus = App.GetInstallationSettingBool("ScreensaverShowStatus", true);
        }

        public void Start(int timeoutMinutes)
        {
            // Values below 1, including 0 and negatives, become 1 minute. Because the tick is 5
            // seconds, a launch can come up to about 5 seconds after the timeout.
            _timeoutMinutes = Math.Max(1, timeoutMinutes);
            _enabled = true;
            _idleTimer.Start();
        }

        public void Stop()
        {
            _enabled = false;
            _idleTimer.Stop();
        }

        public void UpdateTimeout(int timeoutMinutes)
        {
            _timeoutMinutes = Math.Max(1, timeoutMinutes);
        }

        private void IdleTimer_Tick(object sender, EventArgs e)
        {
            if (!_enabled) return;

            // If screensaver is already running, just update data periodically
            if (_screensaverProcess != null && !_screensaverProcess.HasExited)
            {
                // With the 5-second tick and a 60-second threshold, refreshes land roughly every
                // 60 to 65 seconds.
                var elapsed = DateTime.UtcNow - _lastDataWrite;
                if (elapsed.TotalSeconds >= 60)
                {
                    WriteDataFile();
                }
                return;
            }

            try
            {
                var idle = User32Interop.GetLastInput();
                // Launches once the idle TimeSpan reaches the timeout. After that, the
                // running-process branch above stops further launches until the process exits.
                if (idle.TotalMinutes >= _timeoutMinutes)
                {
                    LaunchScreensaver();
                }
            }
            catch (Exception)
            {
                // Fail silently — don't disrupt the main app
            }
        }

        public void WriteDataFile()
        {
            try
            {
                var payload = new ScreensaverDataPayload
                {
                    WrittenAt = DateTime.UtcNow.ToString("o"),
                    Lists = new List<ScreensaverDataList>()
                };

                foreach (var provider in _providers)
                {
                    if (!_enabledLists.Contains(provider.Id)) continue;

                    try
                    {
                        // A provider that throws or returns null adds no list, and the other
                        // providers are still written.
                        var dataList = provider.Collect();
                        if (dataList != null)
                        {
                            payload.Lists.Add(dataList);
                        }
                    }
                    catch (Exception)
                    {
                        // Skip provider if collection fails
                    }
                }

                var dir = Path.GetDirectoryName(DataFilePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Serializing to .tmp and then moving means DataFilePath only ever holds a
                // complete payload, though between Delete and Move it briefly does not exist.
                var tempFile = DataFilePath + ".tmp";
                var serializer = new DataContractJsonSerializer(typeof(ScreensaverDataPayload));
                using (var stream = File.Create(tempFile))
                {
                    serializer.WriteObject(stream, payload);
                }

                // File.Move does not overwrite an existing target, so the old file has to be
                // deleted first.
                if (File.Exists(DataFilePath))
                    File.Delete(DataFilePath);
                File.Move(tempFile, DataFilePath);

                _lastDataWrite = DateTime.UtcNow;
            }
            catch (Exception)
            {
                // Fail silently
            }
        }

        private string BuildPanelArgs()
        {
            var panels = new List<string>();
            if (ShowTime) panels.Add("time");
            if (ShowNews) panels.Add("news");
            if (ShowWeather) panels.Add("weather");
            if (ShowStatus) panels.Add("status");
            // With only ShowTime and ShowWeather set, this returns " /panels:time,weather". With
            // all four off, the argument is left out entirely.
            if (panels.Count == 0) return "";
            return " /panels:" + string.Join(",", panels);
        }

        private void LaunchScreensaver()
        {
            var scrPath = GetScreensaverPath();
            // Without the file nothing launches and _screensaverProcess keeps its old value, so
            // the check repeats on every tick.
            if (!File.Exists(scrPath)) return;

            // The data file is written before the process starts, so current data is on disk from
            // its first moment.
            WriteDataFile();

            try
            {
                // /s is the Windows screensaver switch for running full screen.
                var args = "/s" + BuildPanelArgs();
                _screensaverProcess = Process.Start(scrPath, args);
            }
            catch (Exception)
            {
                // Fail silently
            }
        }

        public void LaunchTest()
        {
            var scrPath = GetScreensaverPath();
            if (File.Exists(scrPath))
            {
                WriteDataFile();
                try
                {
                    var args = "/s" + BuildPanelArgs();
                    Process.Start(scrPath, args);
                }
                catch (Exception)
                {
                    // Fail silently
                }
            }
        }

        public void Dismiss()
        {
            try
            {
                // A process that has already exited stays referenced here; the tick's HasExited
                // check treats it as gone.
                if (_screensaverProcess != null && !_screensaverProcess.HasExited)
                {
                    _screensaverProcess.Kill();
                    _screensaverProcess = null;
                }
            }
            catch (Exception)
            {
                // Any failure, such as the process exiting just before Kill, still drops the
                // reference.
                _screensaverProcess = null;
            }
        }

        public bool ScreensaverFileExists()
        {
            return File.Exists(GetScreensaverPath());
        }

        private static string GetScreensaverPath()
        {
            // Both names are looked up in the entry assembly's folder, and the .scr name is
            // preferred.
            var dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var scrPath = Path.Combine(dir, "WelveZa.scr");
            if (File.Exists(scrPath))
            {
                return scrPath;
            }
            // Fallback: if .scr not found, try .exe
            var exePath = Path.Combine(dir, "WelveZa.exe");
            // When neither file exists the .scr path is returned, so the callers' File.Exists
            // check fails and nothing launches.
            return File.Exists(exePath) ? exePath : scrPath;
        }
    }
}
