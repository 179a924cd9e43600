/*
 * Application entry point and shared static state for the desktop client. Main lets only one
 * instance run per Windows user. In that first instance, OnStartup connects library hooks, shows
 * the splash window, requires the WebView2 runtime, builds the core pages and records command-line
 * input for later use. Arguments sent to the already running instance arrive through
 * SignalExternalCommandLineArgs and are queued onto the main window's dispatcher. The settings
 * helpers read and write through the static Settings object, with an installation-wide section and
 * a section per user email, and ChannelManager builds its manager lazily on first access.
 */
using CastLib;
using EmailLibrary;
using GoogleCastLib;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.ServiceModel.Description;
using TelmeTo;
using EllaFen;
using Microsoft.Shell;
using NAudio.Wave;
using SpeechLibrary;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using static System.Windows.Application;
using static System.Windows.Forms.AxHost;
using Keyboard = System.Windows.Input.Keyboard;
using Point = System.Windows.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;
using DragDropEffects = System.Windows.DragDropEffects;
namespace Calrorio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        #region Hide to systray
        /// <summary>
        /// Win32 imports for finding a top-level window by class or title, posting a message to it,
        /// and registering a named window message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);
        #endregion
        /// <summary>
        /// Set in OnStartup from the first "/command:" argument with the prefix removed, so
        /// "/command:email" is stored as "email" and can run once the main window exists.
        /// </summary>
        public static string PendingStartupCommand;
        /// <summary>
        /// Backing store for every installation and user setting helper below. While it is null,
        /// the installation getters return the caller's default, but the save helpers have no such
        /// guard.
        /// </summary>
        public static TelmeTo.SSSettings Settings;
        public const int SettingsBuildNumber = 2;
        public static DateTime AppStartupTime;
        public static string SessionLogFolder;
        public static SpeechLibrary.WakeWordListener WakeWordListener;

        /// <summary>
        /// Formats the startup stopwatch as minutes:seconds.milliseconds using whole total minutes.
        /// For example, 1 minute 15.042 seconds gives TotalMinutes 1.25, truncated to 1, then
        /// "01:15.042". Past 99 minutes the minute field simply grows wider, because D2 is only a
        /// minimum width.
        /// </summary>
        public static string StartupElapsed()
        {
            var elapsed = StartupStopwatch.Elapsed;
            return $"{(int)elapsed.TotalMinutes:D2}:{elapsed.Seconds:D2}.{elapsed.Milliseconds:D3}";
        }

        /// <summary>
        /// Writes the same timing-prefixed line to both the startup log and the event log, so the
        /// two logs can be lined up against each other.
        /// </summary>
        public static void LogStartupTiming(string message)
        {
            var line = $"[TIMING {StartupElapsed()}] {message}";
            WriteToStartupLog(line);
            LogEvent(line);
        }
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
        /// <summary>
        /// Set to true in OnStartup when the launch argument contains "startminimized" in any
        /// letter case. In that case the splash window is hidden instead of shown.
        /// </summary>
        public static bool StartMinimized = false;

        public static Windows.Services.Store.StoreContext WindowsStoreContext;
        public static Exception WindowsStoreContextException;

        /// <summary>
        /// Backing field for ChannelManager. Assigning it directly skips the
        /// SSChannel.ChannelManager update that the property setter performs.
        /// </summary>
        public static SSChannelManager _ChannelManager;
        public static TelmeTo.ServiceReference.TelmeToInstallation Installation;

        public static AddressBook ContactsBook;
        public static AddressBook OutlookBook;
        public static AddressBook FaceBook;

        #region Build and release date constants

        public static MitarenUWPInterface MitarenUWPInterface;

        #endregion
        public static SplashWindow SplashScreen;
        public static SettingsPage SettingsPage;
        public static LogonPage LogonPage;
        public static LogonListPage LogonListPage;
        public static StatusPage StatusPage;
        public static FirstRunPage FirstRunPage;
        /// <summary>
        /// Cached page instances. LoadStaticPages resets all of these except the AI insights,
        /// reminders and social page fields to null.
        /// </summary>
        private static LobbyPage _lobbyPage;
        private static UpdatePage _updatePage;
        private static FoldersPage _foldersPage;
        private static NewUserPage _newUserPage;
        private static AIInsightsPage _aiInsightsPage;
        private static WelcomePage _welcomePage;
        private static HelpPage _helpPage;
        private static DiscussionsPage _discussionsPage;
        private static BrowserPage _browserPage;
        private static AccountSummaryPage _accountSummaryPage;
        private static RemindersPage _remindersPage;
        private static FacebookPage _facebookPage;
        private static FacebookUserPage _facebookUserPage;
        private static SocialImportPage _socialImportPage;
        public static ImportSocialMediaPage ImportSocialMediaPage;
        public static string PendingImportPlatform;
        public static string PendingImportChannelName;
        public static BrowserPage EmailPage;
        public static BrowserPage GenericBrowserPage;
        public static ScreensaverManager ScreensaverManager;
        static MainWindow mainAppWindow = null;
        public static TrayWindow TrayWindow;

        /// <summary>
        /// Package manifests. IncomingManifest is handed to the channel manager when ChannelManager
        /// first builds it, so it must be set before that first access.
        /// </summary>
        public static TelmeTo.SSManifest OutgoingManifest;
        public static TelmeTo.SSManifest IncomingManifest;
        public static TelmeTo.SSManifest QueueManifest;

        private static bool _ConnectionErrors = false;

        private static long _FacebookID = 0;

        // logon used when logon checkbox is unchecked.
        static string m_strHashedPassword;

        public static int PackagesPreparing = 0;

        /// <summary>
        /// Holds no list of its own; both accessors go straight to the static list on
        /// SSPackageList.
        /// </summary>
        public static List<TelmeTo.SSPackageListItem> CurrentPackageList
        {
            get { return TelmeTo.SSPackageList.CurrentPackageList; }
            set { TelmeTo.SSPackageList.CurrentPackageList = value; }
        }
        /// <summary>
        /// Gets the next package in the play queue, falling back to the normal
        /// channel-based order when the item is not in the play queue.
        /// </summary>
        public static TelmeTo.SSPackageListItem GetNextPackage(TelmeTo.SSPackageListItem currentpackagelistitem)
        {
            // The play queue takes priority only when the current item is actually in it. With a
            // queue [A, B, C], B gives C and C gives null, so play stops at the end of the queue.
            // An item outside the queue, or a null queue, uses the library's channel-based order.
            if (_PlayQueue != null && currentpackagelistitem != null)
            {
                int idx = _PlayQueue.IndexOf(currentpackagelistitem);
                if (idx >= 0)
                {
                    return (idx + 1 < _PlayQueue.Count) ? _PlayQueue[idx + 1] : null;
                }
            }
            return TelmeTo.SSPackageList.GetNextPackage(currentpackagelistitem);
        }

        public static TelmeTo.SSPackageListItem GetPreviousPackage(TelmeTo.SSPackageListItem currentpackagelistitem)
        {
            // Mirrors GetNextPackage. With a queue [A, B, C], B gives A and A gives null. Items
            // outside the queue fall back to the library's channel-based order.
            if (_PlayQueue != null && currentpackagelistitem != null)
            {
                int idx = _PlayQueue.IndexOf(currentpackagelistitem);
                if (idx >= 0)
                {
                    return (idx - 1 >= 0) ? _PlayQueue[idx - 1] : null;
                }
            }
            return TelmeTo.SSPackageList.GetPreviousPackage(currentpackagelistitem);
        }

        /// <summary>
        /// Thin wrapper over _CurrentUser. CurrentUserName and its setter read this to choose a
        /// display name and to decide whether to save one.
        /// </summary>
        public static TelmeTo.ServiceReference.TelmeToUser CurrentUser
        {
            get { return _CurrentUser; }
            set { _CurrentUser = value; }
        }

        static bool _bLogToFiles = false;
        #region NotifyIcon
        public static System.Windows.Forms.NotifyIcon tray;
        public static System.Windows.Forms.ContextMenu TrayMenu;
        #endregion

        #region Single instance check
        /// <summary>
        /// Carriage return plus line feed, used as a line separator.
        /// </summary>
        const string CRLF = "\r\n";
        #endregion

        /// <summary>
        /// Starts the app.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The single-instance key is a fixed prefix plus the Windows user name, so each
            // signed-in Windows account gets its own instance. Later launches by the same account
            // take the else branch and only log.
            try
            {
                if (SingleInstance<App>.InitializeAsFirstInstance("mitaren " + Environment.UserName))
                {
                    // Run blocks until the application shuts down. After that, Cleanup releases
                    // the single-instance registration for the next launch.
                    var application = new App();
                    application.InitializeComponent();
                    application.Run();
                    SingleInstance<App>.Cleanup();
                }
                else
                {
                    // A second launch does nothing here except log. Arguments meant for the
                    // running copy are handled in SignalExternalCommandLineArgs.
                    AppStartupTime = DateTime.Now;
                    LogEvent("Beep- Startup but Mitaren is already running.");
                }

            }

            catch (Exception E)
            {
                // Last-resort crash record in the user's local application data folder.
                // WriteAllText overwrites the file, so only the latest crash is kept. Each logging
                // step is wrapped on its own so that a failure there cannot stop the message box.
                try { File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren", "crash.log"), DateTime.Now.ToString("o") + " [Main]\r\n" + E.ToString()); } catch { }
                try { LogException(E, "Main startup"); } catch { }
                MessageBox.Show(E.ToString());
            }
        }

        #region Beep
        /// <summary>
        /// These overloads only enqueue a frequency and duration; the default is 800 Hz for 200 ms.
        /// Console.Beep blocks for the whole duration, so playing the sound on the beep thread
        /// keeps callers, including the UI thread, from stalling.
        /// </summary>
        public static void Beep()
        {
            _beepQueue.TryAdd((800, 200));
        }

        public static void Beep(string strLogEvent)
        {
            LogEvent("Beep-" + strLogEvent);
            _beepQueue.TryAdd((800, 200));
        }

        public static void Beep(int frequency, int duration)
        {
            _beepQueue.TryAdd((frequency, duration));
        }

        /// <summary>
        /// Consumes the beep queue in order, one tone at a time, and waits whenever the queue is
        /// empty. It is a background thread, so it does not keep the process alive at exit.
        /// Console.Beep errors, such as a frequency outside the range it accepts, are swallowed so
        /// that one bad request does not end the loop.
        /// </summary>
        static Thread StartBeepThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var beep in _beepQueue.GetConsumingEnumerable())
                {
                    try { Console.Beep(beep.Item1, beep.Item2); } catch { }
                }
            }) { IsBackground = true, Name = "BeepThread" };
            thread.Start();
            return thread;
        }
        #endregion

        #region Single instance check
        static Mutex _singleInstanceMutex;
        #endregion

        #region IncomingCommands

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (MainAppWindow != null)
            {
                // The window is brought up before any argument is handled, even when no usable
                // argument was passed.
                MainAppWindow.Max();
                if (args != null && args.Count > 1)
                {
                    var fileArg = args[1];
                    LogEvent($"SignalExternalCommandLineArgs: received '{fileArg}'");
                    if (fileArg == "--share" && args.Count > 2)
                    {
                        // Share Target — open the compose page with the shared file attached
                        var sharePath = args[2];
                        LogEvent($"SignalExternalCommandLineArgs: --share '{sharePath}'");
                        // BeginInvoke queues the work onto the window's UI thread and returns at
                        // once, so this callback does not wait for the share to finish.
                        MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainAppWindow.HandleShareFiles(new[] { sharePath });
                        }));
                    }
                    else if (fileArg.StartsWith("/command:", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removes the prefix exactly as the jump-list tasks build it, so
                        // "/command:ask" runs the command "ask".
                        var command = fileArg.Substring("/command:".Length);
                        LogEvent($"SignalExternalCommandLineArgs: running command '{command}'");
                        MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainAppWindow.RunCommand(command, null);
                        }));
                    }
                    else if (fileArg.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
                    {
                        LogEvent($"SignalExternalCommandLineArgs: mitaren:// URI '{fileArg}'");
                        MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The whole URI is passed as a one-item list to the same routine that
                            // processes command lines.
                            MainAppWindow.ProcessCommandLines(new List<string> { fileArg });
                        }));
                    }
                    else
                    {
                        MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Any argument that matches none of the prefixes is opened as a file
                            // path, which covers file associations.
                            MainAppWindow.ViewFile(fileArg);
                        }));
                    }
                }
            }
            return true;
        }
        #endregion

        public static string _RootStorageFolder;
        public static StartupWizardWindow StartupWizardWindow;

        #region Startup wizard
        static string AppDataPath;

        public static string Theme;
        public static string ThemePath;
        public static bool SavePassword = false;
        public static string LatestOAuthHostUrl = null;
        #endregion

        #region Upload Logs
        static Thread UploadLogsThread;
        #endregion

        #region memory monitor
        static DispatcherTimer _memoryTimer;
        static long _peakWorkingSet = 0;
        static int _memTickCount = 0;
        #endregion

        #region Browser
        private static EllaFen.BrowserSettings _BrowserSettings;
        private static EllaFen.MitarenBrowserWindow _BrowserWindow;
        private static Action<string> _aiPostMessage;
        private static AIContextBridge _aiContextBridge;
        private static AIStreamHandler _aiStreamHandler;
        public static EllaFen.YoutubeSearchResultsWindow YoutubeSearchWindow;
        public static EmailLibrary.EmailMasterPage EmailMasterPage;
        public static EmailLibrary.EmailWindow EmailWindow;
        private static System.Windows.Window _voicePopupWindow;
        public static bool LoggedOn = false;
        public static PreLoginBrowserWindow PreLoginBrowser;
        static System.Speech.Synthesis.SpeechSynthesizer Synthesizer;
        const uint WM_KEYDOWN = 0x0100;
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;
        #endregion

        #region Ask and speak
        static Process onScreenKeyboardProc; //keyboard support
        private static SpeechLibrary.AskPage askPage;
        private static SpeechLibrary.SpeechRecogntionPage speechPage;
        private static OSKWindow OSKWindow;
        private static System.Windows.Controls.TextBox TargetTextBox;
        public static string AppInfo;
        private static AskWindow askWindow;
        private static string _pendingAIQuery = null;
        private static DispatcherTimer _importReminderTimer;
        #endregion

        #region Application Settings

        /// <summary>
        /// Save the specified setting with the specified value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <param name="objValue"></param>
        public static void SaveInstallationSetting(string strSetting, object objValue)
        {
            // Logs to the "commands" category before saving, and a null value shows as empty text
            // in that log. Values go into the "Installation" section, which is shared by every
            // user account. Unlike the getters, this does not check Settings for null.
            LogEntry("commands", "App.SaveInstallationSetting(" + strSetting + ", " + (objValue != null ? objValue.ToString() : null) + ")");
            Settings.SaveSetting("Installation", strSetting, objValue);
        }

        /// <summary>
        /// Get the specified setting with no default value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <returns></returns>
        public static string GetInstallationSetting(string strSetting)
        {
            // Passes an empty string as the default, so an unset key reads as "" rather than null
            // once Settings exists.
            return GetInstallationSetting(strSetting, "");
        }

        /// <summary>
        /// Get the specified setting with the specified default value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string GetInstallationSetting(string strSetting, string strDefault)
        {
            // Startup code can read installation settings before Settings is loaded; until then,
            // every such read returns the caller's default.
            if (Settings == null)
            {
                // At startup before Settings is initialized, return the default
                return strDefault;
            }
            return Settings.GetSetting("Installation", strSetting, strDefault);

        }

        /// <summary>
        /// Get the specified boolean setting with no default
        /// </summary>
        /// <param name="strSetting"></param>
        /// <returns></returns>
        public static bool GetInstallationSettingBool(string strSetting)
        {
            // An unset or unreadable value reads as false.
            return GetInstallationSettingBool(strSetting, false);
        }

        /// <summary>
        ///  get the specified boolean setting with the specified default
        /// </summary>
        /// <param name="strSetting"></param>
        /// <param name="bDefault"></param>
        /// <returns></returns>
        public static bool GetInstallationSettingBool(string strSetting, bool bDefault)
        {
            if (Settings == null)
            {
                return bDefault; // Before Settings is initialized, return the default
            }
            return Settings.GetSettingBool("Installation", strSetting, bDefault);
        }

        /// <summary>
        /// Same pattern as the string and bool getters: the caller's default is returned until
        /// Settings is assigned, and after that parsing is left to Settings.
        /// </summary>
        public static double GetInstallationSettingDouble(string strSetting, double dDefault)
        {
            if (Settings == null)
            {
                return dDefault; // Before Settings is initialized, return the default
            }
            return Settings.GetSettingDouble("Installation", strSetting, dDefault);
        }

        public static int GetInstallationSettingInt(string strSetting, int nDefault)
        {
            if (Settings == null)
            {
                return nDefault; // Before Settings is initialized, return the default
            }
            return Settings.GetSettingInt("Installation", strSetting, nDefault);
        }


        /// <summary>
        /// Save the specified User setting with the specified value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <param name="objValue"></param>
        public static void SaveUserSetting(string strSetting, object objValue)
        {
            // User settings are stored under a section named by the current user's email, which
            // keeps each account's values apart. With no email the value is not saved. Instead, an
            // exception is logged with the full stack trace so the caller that ran too early can
            // be found.
            LogEntry("commands", "App.SaveUserSetting(" + strSetting + ", " + (objValue != null ? objValue.ToString() : null) + ")");
            if (!string.IsNullOrEmpty(CurrentUserEmail))
                Settings.SaveSetting(CurrentUserEmail, strSetting, objValue);
            else
            {
                var trace = new StackTrace(true);
                LogException(new Exception($"Save User Setting '{strSetting}' called without CurrentUserEmail\nStack trace:\n{trace}"));
            }
        }

        /// <summary>
        /// Get the specified User setting with no Default value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <returns></returns>
        public static string GetUserSetting(string strSetting)
        {
            return GetUserSetting(strSetting, "");
        }

        public static double GetUserSettingDouble(string strSetting, double dDefault)
        {
            // Reads CurrentUserEmail.Length, so the email must be non-null here. When it is empty
            // the result is 0.0 whatever default was passed.
            if (CurrentUserEmail.Length == 0)
                return 0.0;
            return Settings.GetSettingDouble(CurrentUserEmail, strSetting, dDefault);
        }

        public static int GetUserSettingInt(string strSetting, int nDefault)
        {
            // Returns 0, not the given default, when no user email is set.
            if (CurrentUserEmail.Length == 0)
                return 0;
            return Settings.GetSettingInt(CurrentUserEmail, strSetting, nDefault);
        }

        public static bool GetUserSettingBool(string strSetting, bool bDefault = false)
        {
            // Returns false, not the given default, when no user email is set.
            if (CurrentUserEmail.Length == 0)
                return false;
            return Settings.GetSettingBool(CurrentUserEmail, strSetting, bDefault);
        }

        /// <summary>
        /// Get the specified user setting with the specified default value
        /// </summary>
        /// <param name="strSetting"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string GetUserSetting(string strSetting, string strDefault)
        {
            // With no user email this returns null rather than strDefault, so callers must handle
            // null. CurrentUserName is one such caller.
            if (CurrentUserEmail.Length == 0)
                return null;
            return Settings.GetSetting(CurrentUserEmail, strSetting, strDefault);
        }
        #endregion

        #region Launch new IE instance
        /// <summary>
        /// async void, so callers cannot await this or catch errors from the send.
        /// </summary>
        public static async void LaunchURLInProcess(string strURL, string strTitle)
        {
            await MitarenUWPInterface.SendURLToMitarenUWP(strURL, strTitle);
        }

        public static void LaunchURLInProcessEdge(string strURL)
        {
            try
            {
                Process p;
                p = new Process();
                // The "microsoft-edge:" protocol prefix hands the URL to the shell's protocol
                // handler instead of starting an executable by path. Any failure is shown in a
                // message box.
                Process.Start("microsoft-edge:" + strURL);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
           
        }

        public static void LaunchURLInProcessIE(string strURL)
        {
            try
            {
                Process p;
                p = new Process();
                // Double quotes in the URL become %22 and the whole URL is wrapped in quotes, so
                // it reaches the browser as a single argument. For example, a"b becomes "a%22b". A
                // null URL passes an empty quoted argument.
                Process.Start("iexplore.exe", "\"" + strURL?.Replace("\"", "%22") + "\"");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        #endregion
        #region First Run
        /// <summary>
        /// If the first run page is required, hide the menu bar and display the first run page
        /// </summary>
        public static bool FirstRun()
        {
            // Builds a new first-run page on every call and hides the menu strip while it is
            // shown. It returns true so the caller knows the first-run flow has taken over the
            // frame.
            if (FirstRunPage.IsFirstRun)
            {
                FirstRunPage = new FirstRunPage();

                MainAppWindow.FrameNavigate(FirstRunPage, true);
                MainAppWindow.StripMenu.Visibility = Visibility.Hidden;
                return true;
            }

            return false;
        }
        #endregion

        public static void ResetInstallation()
        {
            // Only an explicit "No" cancels. After that, the data folder is opened in the shell
            // and the app closes, so its files are no longer in use when they are deleted.
            if (MessageWindow.ShowMessageWindow("if you continue, mitaren will exit and the data directory will be opened... delete all the files in that directory", "do you want to do this?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            var p = new Process();
            p.StartInfo = new ProcessStartInfo(GetDataPath());
            p.Start();
            CloseApp(false);
        }

        #region Screen resolution check
        //check if the screen resolution is set high enough
        public static bool CheckForMinimumResolution()
        {
            // Prompts only when either dimension is below its minimum. A screen narrower than
            // MinWidth prompts even when its height is enough. Any answer other than Yes returns
            // false.
            if (ScreenWidth < MinWidth || ScreenHeight < MinHeight)
            {
                var min = MinWidth.ToString() + "x" + MinHeight.ToString();
                var resolution = ScreenWidth.ToString() + "x" + ScreenHeight.ToString();
                if (MessageWindow.ShowMessageWindow("This pre-release software was designed to work at resolutions of greater than " + min + ".\r\nYour resolution is: " + resolution + "\r\n\r\nDo you want to continue?", "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return false;
            }
            return true;
        }
        #endregion

        #region Startup and shutdown

        /// <summary>
        /// Each task relaunches this executable with "/command:&lt;name&gt;". On a fresh launch
        /// OnStartup stores that name in PendingStartupCommand; when an instance is already
        /// running, the argument reaches SignalExternalCommandLineArgs instead. Every task uses
        /// icon 0 from the executable. Any failure is swallowed, so the app still starts without a
        /// jump list.
        /// </summary>
        private void SetupJumpList()
        {
            try
            {
                var jumpList = new JumpList();
                // The assembly location serves as both the program each task starts and the file
                // its icon comes from.
                var exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Email",
                    Description = "Open email",
                    ApplicationPath = exePath,
                    Arguments = "/command:email",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Browser",
                    Description = "Open the Mitaren browser",
                    ApplicationPath = exePath,
                    Arguments = "/command:navigate",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "A.I. Query",
                    Description = "Open the AI assistant",
                    ApplicationPath = exePath,
                    Arguments = "/command:ask",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Veam",
                    Description = "Compose a new veam",
                    ApplicationPath = exePath,
                    Arguments = "/command:compose",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Search",
                    Description = "Open search",
                    ApplicationPath = exePath,
                    Arguments = "/command:search",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Screenshot",
                    Description = "Take a screenshot",
                    ApplicationPath = exePath,
                    Arguments = "/command:screenshot",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "New Screen Recording",
                    Description = "Record the screen",
                    ApplicationPath = exePath,
                    Arguments = "/command:recordscreen",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "Record New Video",
                    Description = "Record video from webcam",
                    ApplicationPath = exePath,
                    Arguments = "/command:recordvideo",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "Record New Audio",
                    Description = "Record audio",
                    ApplicationPath = exePath,
                    Arguments = "/command:recordaudio",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title = "Help",
                    Description = "Show available commands",
                    ApplicationPath = exePath,
                    Arguments = "/command:help",
                    IconResourcePath = exePath,
                    IconResourceIndex = 0
                });

                // Turning off the recent and frequent categories leaves only the fixed tasks above
                // in the list.
                jumpList.ShowFrequentCategory = false;
                jumpList.ShowRecentCategory = false;

                JumpList.SetJumpList(System.Windows.Application.Current, jumpList);
                LogEvent("SetupJumpList: Jump list registered");
            }
            catch (Exception)
            {
            }
        }

        public static bool IsHttpUrl(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            return value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   value.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Scans the installer dependency keys under HKEY_LOCAL_MACHINE and skips entries whose
        /// names contain "dotnet" or "microsoft" in any case. It looks for a DisplayName with "C++
        /// 2015" followed later by "(x86)", so "C++ 2015-2019 Redistributable (x86)" matches and
        /// the "(x64)" variant does not. If the parent key is missing, it returns false.
        /// </summary>
        public static bool IsVC2015x86Installed()
        {
            const string keyPath = @"SOFTWARE\Classes\Installer\Dependencies";
            using (var hive = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (hive == null) return false;
                var depNames = hive.GetSubKeyNames()
                    .Where(n => !n.ToLower().Contains("dotnet") && !n.ToLower().Contains("microsoft"));
                foreach (var name in depNames)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(keyPath + "\\" + name))
                    {
                        var displayName = key.GetValue("DisplayName")?.ToString();
                        if (string.IsNullOrEmpty(displayName)) continue;
                        // The regex escapes the plus signs and the parentheses so they are matched
                        // as literal text.
                        if (System.Text.RegularExpressions.Regex.IsMatch(displayName, @"C\+\+ 2015.*\(x86\)"))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// In a UWP-packaged run, the runtime is assumed present and this returns true. Otherwise,
        /// when no x86 2015 runtime is found, the user is warned only if an earlier webcam attempt
        /// saved "failure"; in every other case it returns false silently. Either way, the
        /// recorder's error text is set only on that failure path.
        /// </summary>
        static bool EnsureVCRedistInstalled()
        {
            if (IsRunningAsUwp()) return true;
            RecorderLibrary.WebcamRecorder.DoesMediaCaptureWPFNativeDLLLoad();
            IsVC2015x86Installed();
            if (IsVC2015x86Installed())
                return true;

            if (App.GetInstallationSetting("webcamstatus") == "failure")
            {
                RecorderLibrary.WebcamRecorder.Error = "Visual C++ runtime not found. Please install vc_redist.x86.exe from Microsoft's website.";
                MessageBox.Show("Visual C++ runtime not found.\r\n\r\nVideo recording may not work.\r\nPlease install vc_redist.x86.exe from Microsoft's website.",
                    "Mitaren - Runtime Missing");
            }
            return false;
        }

        /// <summary>
        /// Asking for the available browser version throws when no runtime is installed, and that
        /// exception is the signal to try the bundled installer. The installer runs elevated
        /// through "runas", which needs UseShellExecute. The call blocks until the installer exits,
        /// and only exit code 0 counts as success. A declined elevation prompt throws and returns
        /// false.
        /// </summary>
        static bool EnsureWebView2Installed()
        {
            try
            {
                // Quick check: try to get available browser version
                var version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                return true;
            }
            catch (Exception)
            {
                // Runtime not found, try to install from bundled installer
            }

            try
            {
                var installerPath = Path.Combine(GetRootApplicationPath(), "Webview2", "MicrosoftEdgeWebview2Setup.exe");
                if (File.Exists(installerPath))
                {
                    var p = Process.Start(new ProcessStartInfo(installerPath, " /silent /install")
                    {
                        Verb = "runas",
                        UseShellExecute = true
                    });
                    p.WaitForExit();
                    if (p.ExitCode == 0)
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the settings, logon and logon-list pages and the UWP interface immediately, and
        /// clears the cached page fields. It runs after WebView2 is confirmed.
        /// </summary>
        static void LoadStaticPages()
        {
            SettingsPage = new SettingsPage();
            LogonPage = new LogonPage();
            LogonListPage = new LogonListPage();
            MitarenUWPInterface = new MitarenUWPInterface();
            _updatePage = null;
            _foldersPage = null;
            _newUserPage = null;
            _welcomePage = null;
            _helpPage = null;
            _facebookPage = null;
            _facebookUserPage = null;
            _browserPage = null;
            _discussionsPage = null;
            _lobbyPage = null;
            _socialImportPage = null;
            _accountSummaryPage = null;
        }

        /// <summary>
        /// Gets the query string parameters the app was activated with when network deployed.
        /// </summary>
        private NameValueCollection GetQueryStringParameters()
        {
            // Returns an empty collection when the app was not network deployed, and null if
            // reading the activation URI throws. OnStartup checks for null before logging the
            // pairs.
            try
            {
                var parameters = new NameValueCollection();
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    parameters = HttpUtility.ParseQueryString(System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query);
                return parameters;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The steps run in a fixed order. Library hooks are connected first. StatusPage and its
        /// service client come before anything that may contact the service, and WebView2 must be
        /// confirmed before the pages are built. Command-line work comes last. If WebView2 is
        /// missing, the method returns early and base.OnStartup never runs.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {

            WriteToStartupLog($"[TIMING {StartupElapsed()}] OnStartup - START");
            // Sets the default desired frame rate of every animation timeline to 60, unless a
            // timeline sets its own.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new System.Windows.FrameworkPropertyMetadata { DefaultValue = 60 });

            // Wire securely-stored credentials into the TelmeTo library
            SSCredentials.GetCredential = AppCredentials.GetCredential;
            // Credential lookups and missing-credential reports from the TelmeTo library are
            // routed to this app's credential store and event log.
            SSCredentials.OnCredentialsMissing = msg => LogEvent($"SSCredentials: {msg}");

            // Wire paths for the ScreenRecorderLibrary (it cannot see Calrorio statics)
            ScreenRecorderLibrary.ScreenRecorderHost.AppPathProvider = () => GetAppPath();
            ScreenRecorderLibrary.ScreenRecorderHost.TempPathProvider = sub => GetTempPath(sub);
            ScreenRecorderLibrary.ScreenRecorderHost.RestoreMainWindowAction = () => MainAppWindow?.RestoreFromRecorder();
            ScreenRecorderLibrary.ScreenRecorderHost.MinimizeMainWindowAction = () => MainAppWindow?.Min(false);
            ScreenRecorderLibrary.ScreenRecorderHost.IsMainWindowVisibleProvider = () => MainAppWindow != null && MainAppWindow.WindowState != WindowState.Minimized;
            ScreenRecorderLibrary.ScreenRecorderHost.TranscribeFileAsync = path => new SpeechLibrary.Listener().TranscribeFile(path);
            ScreenRecorderLibrary.ScreenRecorderHost.LogAction = msg => LogEvent("[ScreenRecorder] " + msg);

            WriteToStartupLog("OnStartup: Creating StatusPage");
            StatusPage = new StatusPage();
            StatusPage.SetupServiceClient(); // the wizard's sign-up calls the service before any logon
            WriteToStartupLog("OnStartup: StatusPage created");

            // Set API base URL early so web pages can call CoreAPI
            MitarenBrowserWindow.ApiBaseUrl = AIApiUrl;

            // Set ApiWwwRoot early so all web pages (help.html, account_summary.html, etc.)
            // can load local resources (CSS, JS) that were copied to bin/wwwroot.
            var apiWwwRootPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..",
                "MitarenAPI", "wwwroot"));
            // The path goes three folders up from the binary folder and then into the API
            // project's wwwroot. For a base of C:\s\App\bin\Debug\, the three ".." steps reach
            // C:\s. ApiWwwRoot is left unset when that folder does not exist, as in a deployed
            // install.
            if (System.IO.Directory.Exists(apiWwwRootPath))
            {
                MitarenBrowserWindow.ApiWwwRoot = apiWwwRootPath;
                WriteToStartupLog($"OnStartup: ApiWwwRoot set early to: {apiWwwRootPath}");
            }

            // Removes state left from an earlier session before anything new starts, and marks
            // that no user has logged on in this session yet.
            KillOrphanedFFmpegProcesses();
            ClearVideoRecorderDebugLog();
            SaveInstallationSetting("UserHasLoggedOnThisSession", false);

            // The ClickOnce activation data is taken first, then replaced by the first
            // command-line argument if there is one. Every argument is also copied into
            // CommandLineArguments for the later scans.
            string launchArgs = "";
            try
            {
                if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null)
                    launchArgs = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData[0];
            }
            catch { }

            if (e.Args.Count() > 0)
            {
                launchArgs = e.Args[0];
                for (var i = 0; i < e.Args.Count(); i++)
                {
                    LogEvent("Command Line Argument " + i.ToString() + ":" + e.Args[i]);
                    CommandLineArguments.Add(e.Args[i]);
                }
            }

            SplashScreen = new SplashWindow();
            SplashScreen.PositionOnCorrectScreen();
            // ToLower makes the test case-insensitive, and Contains lets any argument holding the
            // word, such as "--StartMinimized", count.
            if (launchArgs.ToLower().Contains("startminimized"))
            {
                StartMinimized = true;
                SplashScreen.Hide();
            }
            else
                SplashScreen.Show();

            // WebView2 is required. Without it the splash is hidden, the user is told, and
            // Shutdown is requested before returning, so nothing after this line runs.
            if (!EnsureWebView2Installed())
            {
                SplashScreen.Hide();
                MessageBox.Show("Installation of Microsoft Edge failed.  Please contact support@vendor.example");
                Shutdown();
                return;
            }

            // PreWarm runs only after the runtime check passes. The ffmpeg path is fixed relative
            // to the application folder.
            WebView2EnvironmentHelper.PreWarm();
            LoadStaticPages();
            FFMPEGUtilsWrapper.FFMpegPath = Path.Combine(GetAppPath(), "Converter", "ffmpeg.exe");

            // Check for VC runtime if webcam status is not already successful
            if (GetInstallationSetting("webcamstatus") != "success")
                RecorderLibrary.WebcamRecorder.VCRedistLibrariesInstalled = EnsureVCRedistInstalled();

            // Logs each key and value pair; a key with several values is logged once per value.
            NameValueCollection ndtlQueryStringParameters = GetQueryStringParameters();
            if (ndtlQueryStringParameters != null)
            {
                foreach (var strKey in ndtlQueryStringParameters.Keys)
                {
                    foreach (var strValue in ndtlQueryStringParameters.GetValues((string)strKey))
                    {
                        LogEvent("Query String Parameter " + strKey + " : " + strValue);
                    }
                }
            }

            #region File Association (handled in SingleInstance callback)
            // Instance-aware command-line URL handling
            foreach (var arg in CommandLineArguments)
            {
                // Only the first http or https argument is handled; later ones are ignored.
                if (IsHttpUrl(arg))
                {
                    HandleIncomingUrl(arg);
                    break;
                }
            }
            // Store /command: for later execution after MainWindow is loaded
            foreach (var arg in CommandLineArguments)
            {
                // Only the first "/command:" argument is kept. It is stored rather than run here
                // because the main window does not exist yet.
                if (arg.StartsWith("/command:", StringComparison.OrdinalIgnoreCase))
                {
                    PendingStartupCommand = arg.Substring("/command:".Length);
                    LogEvent($"OnStartup: Pending command from jump list: {PendingStartupCommand}");
                    break;
                }
            }
            #endregion
            #region Jump List
            SetupJumpList();
            #endregion


            WriteToStartupLog($"[TIMING {StartupElapsed()}] OnStartup - DONE");
            // Called last, so Startup event handlers run only after all of the setup above.
            base.OnStartup(e);
        }

        #endregion
        #region Background Colors

        #region methods

        /// <summary>
        /// Black at both ends and the given color at the midpoint. Vertical runs top to bottom,
        /// from (0.5,0) to (0.5,1) in relative coordinates; otherwise it runs left to right, from
        /// (0,0.5) to (1,0.5).
        /// </summary>
        public static LinearGradientBrush GetGradientBrush(Color color, bool bVertical)
        {
            var brush = new LinearGradientBrush();
            if (bVertical)
            {
                brush.StartPoint = new Point(0.5, 0);
                brush.EndPoint = new Point(0.5, 1);
            }
            else
            {
                brush.StartPoint = new Point(0, 0.5);
                brush.EndPoint = new Point(1, 0.5);
            }

            brush.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
            brush.GradientStops.Add(new GradientStop(color, 0.5));
            brush.GradientStops.Add(new GradientStop(Colors.Black, 1.0));
            return brush;
        }
        #endregion
        #endregion

        #region DB connection management
        /// <summary>
        /// The first non-empty value wins: the CurrentUser name, then the saved "UserName" setting,
        /// then the user's email. With no CurrentUser, only the saved setting is used, which is
        /// null when no user email is set. The setter does nothing without a CurrentUser; otherwise
        /// it updates both the object and the saved setting.
        /// </summary>
        public static string CurrentUserName
        {
            get
            {
                var strUserName = GetUserSetting("UserName", "");
                if (CurrentUser != null)
                {
                    if (string.IsNullOrEmpty(CurrentUser.Name) == false)
                        strUserName = CurrentUser.Name;
                    if (string.IsNullOrEmpty(strUserName))
                        strUserName = CurrentUserEmail;
                }
                return strUserName;
            }
            set
            {
                if (CurrentUser != null)
                {
                    CurrentUser.Name = value;
                    SaveUserSetting("UserName", value);
                }
            }
        }
        #endregion

        #region ChannelManager
        public static SSChannelManager ChannelManager
        {
            get
            {
                // Built on the first read using the incoming package path, IncomingManifest, the
                // channel storage root and ServiceClient as they are at that moment. The event
                // handlers are attached only at creation, so a manager assigned through the setter
                // arrives without them.
                if (_ChannelManager == null)
                {
                    _ChannelManager = new SSChannelManager(GetPackageStoragePath("In"), IncomingManifest);
                    _ChannelManager.ChannelStoragePath = GetChannelStoragePath(null);
                    _ChannelManager.ServiceClient = ServiceClient;
                    _ChannelManager.FireLogEvent += new SSChannelManager.LogEventHandler(_ChannelManager_FireLogEvent);
                    _ChannelManager.FireLogException += new SSChannelManager.LogExceptionHandler(_ChannelManager_FireLogException);
                    _ChannelManager.UserMessage += new SSChannelManager.UserMessageHandler(_ChannelManager_UserMessage);
                }
                return _ChannelManager;
            }
            // The setter also copies the manager to SSChannel.ChannelManager. The lazy getter does
            // not do this.
            set { _ChannelManager = value; SSChannel.ChannelManager = value; }
        }

        private static void _ChannelManager_UserMessage(string strMessage)
        {
           // Messages from the channel manager appear to the user in a message window titled as a
           // channel manager error.
           MessageWindow.ShowMessageWindow(strMessage, "error in Mitaren channel manager");
        }

        private static void _ChannelManager_FireLogEvent(string strEvent)
        {
            // Requires StatusPage, which OnStartup creates before any channel work.
            StatusPage.LogChannelManagerEvent(strEvent);
        }

        private static void _ChannelManager_FireLogException(Exception ex)
        {
            // Tags exceptions with "Channel Manager" so their source shows in the exception log.
            LogException(ex, "Channel Manager");
        }
        #endregion
    }
}
