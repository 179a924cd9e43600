using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// The members of App that the other pieces use and that no piece declares.
    /// </summary>
    public partial class App
    {
        #region Main window
        public static MainWindow MainAppWindow
        {
            get { return mainAppWindow ?? Current?.MainWindow as MainWindow; }
            set { mainAppWindow = value; }
        }

        // The smallest screen the pages are laid out for (see CheckForMinimumResolution).
        public const double MinWidth = 800;
        public const double MinHeight = 600;
        #endregion

        #region Web service addresses
        // The Default* addresses come from the appSettings of Calrorio.exe.config, so a run can
        // point them at this machine; the installation settings WebserviceURL, WebPagesUrl and
        // AIApiUrl still take precedence, and UseLocalWebServices switches to the Local* ones.
        static string AppSetting(string key, string fallback)
        {
            string value = null;
            try { value = ConfigurationManager.AppSettings[key]; } catch { }
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
        public static string DefaultWebserviceURL => AppSetting("DefaultWebserviceURL", "https://mitaren.example/TelmeToService.svc");
        public static string LocalWebserviceURL => AppSetting("LocalWebserviceURL", "http://localhost:8733/TelmeToService.svc");
        public static string DefaultWebPagesUrl => AppSetting("DefaultWebPagesUrl", "https://mitaren.example");
        public static string LocalWebPagesUrl => AppSetting("LocalWebPagesUrl", "http://localhost:5300");
        public static string DefaultAIApiUrl => AppSetting("DefaultAIApiUrl", "https://api.mitaren.example");
        public static string LocalAIApiUrl => AppSetting("LocalAIApiUrl", "http://localhost:5301");
        public static bool UseLocalWebServices => GetInstallationSettingBool("UseLocalWebServices", false);
        #endregion

        #region State
        public static int BuildNumber;
        public static bool Deployed;
        public static bool IsDesktopVersion;
        public static bool BackupRestored;
        public static string ConnectionErrorReason;
        public static DateTime LastNewMessage = DateTime.MinValue;
        public static readonly List<string> CommandLineArguments = new List<string>();
        public static readonly Dictionary<string, PendingSocialShareInfo> PendingSocialShares = new Dictionary<string, PendingSocialShareInfo>();
        // An http(s) address from the command line, opened by the main window once it has loaded.
        public static string PendingIncomingUrl;

        static readonly Stopwatch StartupStopwatch = Stopwatch.StartNew();
        static TelmeTo.ServiceReference.TelmeToUser _CurrentUser;
        static List<TelmeTo.SSPackageListItem> _PlayQueue;
        static string _DataPath;
        static string RootApplicationPath;
        const string _StorageLocationFile = @"\storagelocation.setting";
        const string _UWPDataPathLocationFile = @"\uwpdatapath.setting";

        static readonly object UserFileLock = new object();
        static readonly object lockAddressBookObject = new object();
        static readonly object loglockobject = new object();
        static readonly object LogEntryLock = new object();

        static bool isShuttingDown;
        static bool bFirstUserList = true;
        static bool bFirstLogEntry = true;
        static bool _bFirstEntry = true;
        static bool bLogFilesUploaded;
        static bool _balloonShowing;
        static DateTime _lastBalloonTime = DateTime.MinValue;
        static DateTime _lastCallBalloonTime = DateTime.MinValue;

        static readonly BlockingCollection<(int, int)> _beepQueue = new BlockingCollection<(int, int)>(16);
        static readonly System.Threading.Thread _beepThread = StartBeepThread();
        #endregion

        #region Paths
        public static string GetEmailRootPath()
        {
            return CreateDirectoryIfItDoesntExist(GetUserRootStoragePath() + @"\Email");
        }

        public static string GetSpeechPath(string strFileName)
        {
            return Path.Combine(GetRootApplicationPath(), "Speech", strFileName);
        }
        #endregion

        #region Message pump
        public static void DoEventsWPF()
        {
            TelmeTo.SSManifest.DoEventsWPF();
        }

        public static void DoEvents()
        {
            TelmeTo.SSManifest.DoEvents();
        }
        #endregion

        #region Log off
        /// <summary>
        /// Ends the session of the current user: sync stops and the user is forgotten.
        /// bShowLogonPage takes the main window back to the logon page; bRemoveCredentials also
        /// drops the user's saved password; bAutoLogon keeps the user as the current one, so the
        /// next start logs on again by itself.
        /// </summary>
        public static void LogOff(bool bShowLogonPage = true, bool bRemoveCredentials = false, bool bAutoLogon = false)
        {
            LogEvent("LogOff showlogon=" + bShowLogonPage + " removecredentials=" + bRemoveCredentials + " autologon=" + bAutoLogon);
            LoggedOn = false;
            SaveInstallationSetting("UserHasLoggedOnThisSession", false);
            StatusPage?.StopSync();
            if (bRemoveCredentials)
                RemoveLogonCredentials();
            CurrentUser = null;
            if (!bAutoLogon)
                CurrentUserEmail = CurrentUserID = "";
            if (bShowLogonPage && !bAutoLogon && MainAppWindow != null)
                MainAppWindow.Dispatcher.BeginInvoke(new Action(() => { LogonListPage?.UpdateUserList(); MainAppWindow.ShowLogon(); }));
        }

        /// <summary>
        /// Forgets the saved password of the current user, so the next start asks for it.
        /// </summary>
        public static void RemoveLogonCredentials()
        {
            try
            {
                if (string.IsNullOrEmpty(CurrentUserEmail))
                    return;
                string credPath = GetUserProfileStoragePath() + "\\cred.dat";
                if (File.Exists(credPath))
                    File.Delete(credPath);
                Settings.SaveSetting(CurrentUserEmail, "SavedPassword", "");
                SavePassword = false;
            }
            catch (Exception e)
            {
                LogException(e, "RemoveLogonCredentials");
            }
        }
        #endregion

        #region Start-up helpers
        /// <summary>
        /// Makes this installation's id and the date of its first start once, when the settings have none
        /// (the web service calls and the account page read them).
        /// </summary>
        static void EnsureInstallationID()
        {
            if (!string.IsNullOrEmpty(InstallationID))
                return;
            InstallationID = Guid.NewGuid().ToString();
            SaveInstallationSetting("InstallationDate", DateTime.UtcNow.ToString("o"));
        }

        static void KillOrphanedFFmpegProcesses()
        {
            // ffmpeg processes started from this program's Converter folder by an earlier run
            // that ended without stopping them.
            string converterDir = Path.Combine(GetAppPath(), "Converter");
            foreach (var p in Process.GetProcessesByName("ffmpeg"))
            {
                try
                {
                    string file = p.MainModule?.FileName;
                    if (file != null && file.StartsWith(converterDir, StringComparison.OrdinalIgnoreCase))
                    {
                        p.Kill();
                        LogEvent("Killed orphaned ffmpeg process " + p.Id);
                    }
                }
                catch { }
                finally { p.Dispose(); }
            }
        }

        static void HandleIncomingUrl(string url)
        {
            LogEvent("HandleIncomingUrl: " + url);
            if (MainAppWindow != null && MainAppWindow.IsLoaded)
                NavigateURL(url);
            else
                PendingIncomingUrl = url;
        }

        public static void PopulateAppInfo()
        {
            AppInfo = BuildInfo + CRLF + SystemInfo;
            try { InstallUnInstallAppEvent(); } catch (Exception e) { AppInfo += CRLF + e.Message; }
        }
        #endregion

        #region Social import
        public static void SavePendingImport(string platform, string channelName)
        {
            SaveInstallationSetting("PendingImportPlatform", platform ?? "");
            SaveInstallationSetting("PendingImportChannelName", channelName ?? "");
        }

        public static void ClearPendingImport()
        {
            SaveInstallationSetting("PendingImportPlatform", "");
            SaveInstallationSetting("PendingImportChannelName", "");
            _importReminderTimer?.Stop();
        }
        #endregion

        #region Keyboard and speech
        /// <summary>
        /// Shows or closes the Windows on-screen keyboard.
        /// </summary>
        public static void ShowOnScreenKeyboard(bool bShow)
        {
            try
            {
                if (bShow)
                {
                    if (onScreenKeyboardProc == null || onScreenKeyboardProc.HasExited)
                        onScreenKeyboardProc = Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
                }
                else if (onScreenKeyboardProc != null)
                {
                    if (!onScreenKeyboardProc.HasExited)
                        onScreenKeyboardProc.Kill();
                    onScreenKeyboardProc = null;
                }
            }
            catch (Exception e)
            {
                LogException(e, "ShowOnScreenKeyboard");
            }
        }

        /// <summary>
        /// Opens the program's own keyboard window over the panel; accepted text goes into the box.
        /// </summary>
        public static void ShowOSKWindow(ref TextBox textBox)
        {
            TargetTextBox = textBox;
            if (OSKWindow == null)
            {
                OSKWindow = new OSKWindow();
                OSKWindow.TextAccepted += s => { if (TargetTextBox != null) TargetTextBox.Text = s; };
                OSKWindow.Closed += (sender, e) => OSKWindow = null;
            }
            OSKWindow.Show();
            OSKWindow.Activate();
        }

        /// <summary>
        /// The assistant window over the main window, one at a time; a typed or spoken "ai" question
        /// from it opens the AI window with that question.
        /// </summary>
        public static void ShowAskWindow()
        {
            if (askWindow == null)
            {
                askWindow = new AskWindow();
                askWindow.SpeechCommand += (speechevent, value) =>
                {
                    if (speechevent == "ai" && value is string prompt)
                        new AIWindow().RunOverWindow(MainAppWindow, "ask", "", "", prompt, prompt);
                };
                askWindow.Closed += (sender, e) => askWindow = null;
            }
            askWindow.Ask();
        }

        /// <summary>
        /// A command the wake-word listener heard: the open assistant window takes it ("Listen"),
        /// else the main window runs it.
        /// </summary>
        public static void RunVoiceCommand(string command)
        {
            if (askWindow != null)
                askWindow.HandleVoiceCommand(command);
            else
                MainAppWindow?.RunCommand(command, null);
        }

        public static void SpeakAloud(string text, string voiceName, SpeechLibrary.Speaker.Callback callback, Action onCompleted = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                onCompleted?.Invoke();
                return;
            }
            _ = SpeechLibrary.Speaker.Speak(text, voiceName, callback, onCompleted: onCompleted);
        }
        #endregion
    }
}
