/*
 * Backs a WPF settings page. It loads stored user and installation settings into its controls, and
 * each control's handler writes its change straight back through App's save methods. Besides plain
 * preferences it handles the account and avatar, service endpoints with live HTTP, SignalR, WNS
 * and Firebase checks, the screensaver, a small local HTTP server used with an Android TV, and a
 * theme editor. In the theme editor the hex text box, the RGB sliders and two dark/light flags
 * stay in step, and an accepted colour ends in ApplyLiveThemeChange, which writes
 * application-level resources so DynamicResource users repaint at once. Boolean suppress and
 * loading fields stop handlers from re-applying or re-saving while code sets control values.
 * Speech results, server log lines and finished avatar downloads reach the controls through the
 * page's Dispatcher.
 */
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Newtonsoft.Json;
using RecorderLibrary;
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using EllaFen;
using MessageBox = System.Windows.MessageBox;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>

    public partial class SettingsPage : Page
    {
        private string strMyDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Static, so it is shared by every SettingsPage instance; while it is true,
        /// PopulateAccountInfo starts an avatar download even when a non-empty avatar file already
        /// exists.
        /// </summary>
        private static bool bFirstTime = true;

        /// <summary>
        /// Local HTTP server created on port 8000 by InitializeAndroidTVServer from the
        /// constructor; the test, start, stop and send-URL handlers all use this one instance and
        /// check it for null first.
        /// </summary>
        private AndroidTVServer _androidTVServer;
        /// <summary>
        /// Set only by LoadSyncSettings; SetTab("syncsettings") calls RunCommand on it, so
        /// LoadSyncSettings must have run before that tab is requested.
        /// </summary>
        SyncSettingsPage _SyncSettingsPage = null;
        /// <summary>
        /// Avatar path whose download was last started; PopulateAccountInfo won't start a second
        /// download for the same path, and DownloadDone resets it to an empty string once the file
        /// exists.
        /// </summary>
        string FileDownloading = null;

        /// <summary>
        /// Static cache filled by GetDropDirectory; once it is non-empty, later calls return it
        /// without touching the app-data API.
        /// </summary>
        public static string DropDirectory = null;
        /// <summary>
        /// Static cache filled by GetUWPDataPath; the constructor shows it as it stands, so the box
        /// is empty unless GetUWPDataPath has already run.
        /// </summary>
        public static string UWPDataPath = null;

        /// <summary>
        /// Page recorded by SetTabAndPageToReturnTo; for a package page it holds that page's
        /// current inner page rather than the package page itself.
        /// </summary>
        private Page ReturnPage = null;
        private ComposePackagePage PackagePage = null;

        /// <summary>
        /// True while LoadScreensaverSettings copies manager state into the controls, so the
        /// checkbox handlers don't save values the user didn't change.
        /// </summary>
        private bool _loadingScreensaverSettings = false;
        /// <summary>
        /// Theme name captured by LoadEditorFromTheme when the editor is initialised.
        /// </summary>
        private string _origThemeName = null;
        /// <summary>
        /// Set while the editor loads or a preset writes txtThemeColor, so ThemeColor_TextChanged,
        /// the sliders and the mode and preset buttons don't apply or save a half-finished change.
        /// </summary>
        private bool _suppressColorChanged = false;
        /// <summary>
        /// Dark mode gives a darkened gradient background and black browser surfaces; light mode a
        /// white background and white surfaces.
        /// </summary>
        private bool _isDarkMode = false;
        /// <summary>
        /// Text colour choice: true gives black text, false white. Every mode switch in the shown
        /// code sets it to the opposite of _isDarkMode.
        /// </summary>
        private bool _isDarkText = false;
        /// <summary>
        /// Raised by UpdateSlidersFromColor so that moving the sliders from code doesn't run
        /// RgbSlider_ValueChanged, which would write the text box and loop back through
        /// TextChanged.
        /// </summary>
        private bool _suppressSliderChanged = false;
        /// <summary>
        /// Raised while PopulateFontComboBox rebuilds the list, so the selection it restores is not
        /// applied and saved again as if the user had picked it.
        /// </summary>
        private bool _suppressFontChanged = false;

        /// <summary>
        /// Fonts offered in the font combo box; a saved ThemeFont that matches an entry
        /// (case-insensitive) is selected, any other value falls back to the first entry.
        /// </summary>
        private static readonly string[] AvailableFonts = new string[]
        {
            "Segoe UI", "Segoe UI Light", "Calibri", "Arial", "Verdana",
            "Trebuchet MS", "Tahoma", "Georgia", "Cambria", "Consolas"
        };


        /// <summary>
        /// Order matters: InitializeComponent creates the named controls every later step writes
        /// to, LoadSettings fills them from stored values, and the Android TV server object must
        /// exist before UpdateServerUI can draw its status.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            LoadVideoDeviceFromSettings();

            LoadSettings();

            txtProductInfo.Text = App.BuildInfo;

            InitializeAndroidTVServer();

            // This text replaces whatever PopulateServiceStats may have written during
            // LoadSettings, and is itself replaced at the next stats refresh.
            if (App.IsTestWebService)
            {
                lblWebserviceURL.Text = "local web service! -- SHOULD ONLY BE DONE IN DEBUG modes";

            }
            else
            {
                lblWebserviceURL.Text = "default web service";
            }

            // These path boxes are set only here; clicking the root, UWP, user and storage boxes
            // opens the matching folder through their MouseDown handlers.
            txtRootDirectory.Text = App.GetAppDataPath();
            txtUserDirectory.Text = App.GetUserRootStoragePath();
            txtUWPRootDirectory.Text = SettingsPage.UWPDataPath;
            txtDropDirectory.Text = App.GetDropDirectory();
            txtStorageFolder.Text = App.GetDataPath();
        }

        /// <summary>
        /// Scales the whole page down, never up, to fit a host smaller than a 1600x900 design size:
        /// at 1200x900 the scales are 0.75 and 1.0, so a uniform 0.75 transform is applied; at
        /// 1920x1080 both exceed 1 and the identity transform is restored.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Zero sizes occur before layout has run; dividing them would give a zero scale and
            // collapse the grid.
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                double scaleX = ActualWidth / 1600;
                double scaleY = ActualHeight / 900;
                // Using the smaller axis keeps the aspect ratio, and the cap at 1.0 stops the page
                // growing past its design size.
                double scale = Math.Min(Math.Min(scaleX, scaleY), 1.0);
                if (scale < 1.0)
                {
                    RootGrid.LayoutTransform = new ScaleTransform(scale, scale);
                }
                else
                {
                    RootGrid.LayoutTransform = System.Windows.Media.Transform.Identity;
                }
            }
        }

        /// <summary>
        /// Runs CalcDataDirectorySize on a new thread so the click handler returns at once.
        /// </summary>
        private void CalcDataDirectorySizeAsync()
        {
            Thread thread = new Thread(CalcDataDirectorySize);
            thread.Start();
        }

        /// <summary>
        /// Shows a placeholder, sums every file under App.GetDataPath recursively, shows the total
        /// formatted by SSFile.GetFileSizeString, then plays the alert sound.
        /// </summary>
        private void CalcDataDirectorySize()
        {
            Action proc = delegate ()
            {
                txtDataDirectorySize.Text = "calculating..";

                DirectoryInfo directoryInfo = new DirectoryInfo(App.GetDataPath());

                long directorySize = CalculateDirectorySize(directoryInfo, true);

                txtDataDirectorySize.Text = SSFile.GetFileSizeString(directorySize);
            };

            // Dispatcher.Invoke blocks the calling thread until the delegate has run on the UI
            // thread, so the sound plays only after the size text is set.
            Dispatcher.Invoke(DispatcherPriority.Normal, proc);
            App.PlaySound("alert");
        }

        /// <summary>
        /// Adds the Length of each file directly in directory and, when includeSubdirectories is
        /// set, recurses into each subdirectory with the flag still on. An empty tree gives 0.
        /// Example: files of 100 and 200 bytes plus a subfolder holding a 50-byte file give 350.
        /// </summary>
        private static long CalculateDirectorySize(DirectoryInfo directory, bool includeSubdirectories)
        {
            long directorySize = 0;

            // Calculate size of all files in the current directory
            foreach (FileInfo file in directory.GetFiles())
            {
                directorySize += file.Length;
            }

            // If includeSubdirectories is true, recursively calculate size of subdirectories
            if (includeSubdirectories)
            {
                foreach (DirectoryInfo subdirectory in directory.GetDirectories())
                {
                    directorySize += CalculateDirectorySize(subdirectory, true);
                }
            }

            return directorySize;
        }

        /// <summary>
        /// Copies stored values into the controls. Some come from installation settings and some
        /// from user settings; the second argument to each getter is the value used when nothing is
        /// stored.
        /// </summary>
        public void LoadSettings()
        {
            chkPreloadRecorder.IsChecked = App.GetInstallationSettingBool("PreloadRecorder", true);
            chkWakeWordEnabled.IsChecked = App.GetUserSettingBool("WakeWordEnabled", false);
            txtWakeWordPhrase.Text = App.GetUserSetting("WakeWordPhrase", "Hey Mitaren");
            // The status text depends on the checkbox just set, so this call has to follow that
            // assignment.
            UpdateWakeWordStatus();
            chkRestoreBrowserOnStartup.IsChecked = App.GetUserSettingBool("RestoreBrowserOnStartup", true);
            chkCloseToTray.IsChecked = App.GetUserSettingBool("CloseToTray", true);
            chkPlaySounds.IsChecked = App.GetUserSettingBool("PlaySounds", true);
            chkUseSpeech.IsChecked = App.GetUserSettingBool("UseSpeech", true);
            chkShowSplashScreen.IsChecked = App.GetInstallationSettingBool("ShowSplashScreen", true);
            
            chkSendEmailNotifications.IsChecked = App.GetUserSettingBool("SendNotificationEmails", true);

            chkUseOnscreenKeyboard.IsChecked = App.GetUserSettingBool("UseOnScreenKeyboard", false);

            // Logging state is read from App.ShouldLogToFile rather than from a stored setting.
            chkEnableLogging.IsChecked = App.ShouldLogToFile;

            chkUploadLogFiles.IsChecked = App.GetInstallationSettingBool("UploadLogFiles", true);

            // Load video conversion quality
            string quality = App.GetInstallationSetting("VideoConversionQuality", "Medium");
            // Selects the item whose Tag text equals the stored quality; with no match the combo
            // box keeps whatever selection it had.
            for (int i = 0; i < cboVideoConversionQuality.Items.Count; i++)
            {
                if ((cboVideoConversionQuality.Items[i] as ComboBoxItem)?.Tag?.ToString() == quality)
                {
                    cboVideoConversionQuality.SelectedIndex = i;
                    break;
                }
            }

            txtSystemInfo.Text = App.SystemInfo;
            // PopulateAccountInfo returns early when no user ID is set or the data folder doesn't
            // exist, leaving the account fields as they were.
            PopulateAccountInfo();
            LoadCredentialsSettings();
        }

        /// <summary>
        /// Compares App.BuildNumber with the latest and minimum builds for this install's channel
        /// (store numbers when running as UWP, beta numbers otherwise) and reports on UpdatePage
        /// and WelcomePage. It runs through Dispatcher.Invoke, so a worker thread can call it and
        /// waits until the UI is updated.
        /// </summary>
        public void UpdateBuildInfo()
        {
            Action proc = delegate ()
            {
                bool bIsWindowsStoreBuild = App.IsRunningAsUwp();
                int latestBuild = bIsWindowsStoreBuild ? App.Installation.LatestStoreBuild : App.Installation.LatestBuild;
                int minimumBuild = bIsWindowsStoreBuild ? App.Installation.MinimumStoreBuild : App.Installation.MinimumBuild;
                string distributionChannel = bIsWindowsStoreBuild ? "store" : "beta";

                App.UpdatePage.txtBuildNumber.Text = "build number: " + App.BuildNumber;
                App.UpdatePage.txtLastestBuild.Text = "latest release: " + latestBuild + " (" + distributionChannel + ")";
                App.UpdatePage.txtMinimumBuild.Text = "minimum build number: " + minimumBuild;

                // A build below the minimum forces the update page. Build 0 is excluded, so
                // unnumbered builds are never forced; e.g. build 120 with minimum 125 beeps and
                // navigates to UpdatePage with the mandatory status.
                if (App.BuildNumber != 0 && App.BuildNumber < minimumBuild)
                {
                    App.Beep();
                    App.UpdatePage.txtUpdateStatus.Text = bIsWindowsStoreBuild ? "mandatory update — please update via the Microsoft Store" : "mandatory update";
                    App.MainAppWindow.FrameNavigate(App.UpdatePage, true);
                    return;
                }

                // E.g. build 130 with latest 135 reports an update and runs the Updates command.
                // Build 0 is below any positive latest build, so it is caught first and reported
                // as having no update.
                if (App.BuildNumber < latestBuild)
                {
                    if (App.BuildNumber == 0)
                    {
                        App.WelcomePage.txtUpdateStatus.Text = "no update available";
                        App.UpdatePage.txtUpdateStatus.Text = "DEBUG builds are not numbered";
                        return;
                    }

                    string status = bIsWindowsStoreBuild ? "update available in the Microsoft Store" : "update available";
                    App.UpdatePage.txtUpdateStatus.Text = App.WelcomePage.txtUpdateStatus.Text = status;
                    App.MainAppWindow.RunCommand("Updates", null);
                    return;
                }

                // Reached when the build is at or above the latest release for its channel.
                App.UpdatePage.txtUpdateStatus.Text = App.WelcomePage.txtUpdateStatus.Text = "no update available";
            };

            Dispatcher.Invoke(DispatcherPriority.Normal, proc);
        }

        /// <summary>
        /// Writes the counts straight into text blocks with no Dispatcher call, so callers must
        /// already be on the UI thread.
        /// </summary>
        public void UpdateAccountStats(int nIncomingTotal, int nIncomingLocal, int nOutgoingTotal, int nOutgoingLocal, int nUnviewed, int nFlagged, int nContacts, int nUnarchived, int nPersonalCount)
        {
            txtIncomingTotal.Text = nIncomingTotal.ToString();
            txtIncomingLocal.Text = nIncomingLocal.ToString();
            txtOutgoingTotal.Text = nOutgoingTotal.ToString();
            txtOutgoingLocal.Text = nOutgoingLocal.ToString();
            txtUnviewedCount.Text = nUnviewed.ToString();
            txtFlaggedCount.Text = nFlagged.ToString();
            txtContactCount.Text = nContacts.ToString();
            txtUnarchivedCount.Text = nUnarchived.ToString();
            txtPersonalItemsCount.Text = nPersonalCount.ToString();
        }

        /// <summary>
        /// Persists the current user's ID, email, dates and avatar name, reconciles the display
        /// name, then refreshes the account fields. Does nothing when no user is set.
        /// </summary>
        public void UpdateUserSettings()
        {
            if (App.CurrentUser == null)
                return;

            App.SaveUserSetting("ID", App.CurrentUser.ID);
            App.SaveUserSetting("Email", App.CurrentUserEmail);
            App.SaveUserSetting("LastUpdate", App.CurrentUser.LastUpdate);
            App.SaveUserSetting("DateJoined", App.CurrentUser.DateCreated);

            // Preserve user-chosen display name — don't overwrite with email
            if (!string.IsNullOrEmpty(App.CurrentUser.Name))
            {
                App.SaveUserSetting("Name", App.CurrentUser.Name);
            }
            else
            {
                string savedName = App.GetUserSetting("Name", "");
                if (string.IsNullOrEmpty(savedName))
                    savedName = App.GetUserSetting("UserName", "");
                if (!string.IsNullOrEmpty(savedName) && !savedName.Contains("@"))
                    App.CurrentUser.Name = savedName;
            }

            App.SaveUserSetting("Avatar", App.CurrentUser.Avatar);

            Action proc = delegate ()
            {
                txtStorageMessage.Text = App.CurrentUser.StorageMessage;
                App.SettingsPage.txtProfileStatus.Text = "profile updated";
                PopulateAccountInfo();
            };

            // BeginInvoke queues the UI update without waiting, so this method can be called from
            // a worker thread and returns before the fields are redrawn.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, proc);
        }

        /// <summary>
        /// Stores the current IsChecked state, with a null (indeterminate) state saved as false.
        /// </summary>
        private void chkPreloadRecorder_Checked(object sender, RoutedEventArgs e)
        {
            App.Settings.SaveSetting("Installation", "PreloadRecorder", chkPreloadRecorder.IsChecked ?? false);
        }

        /// <summary>
        /// Saves the flag, starts or stops the listener on the main window, then refreshes the
        /// status text here and on the welcome page. Both pages are null-checked, so a toggle
        /// before they exist only saves the setting.
        /// </summary>
        private void chkWakeWordEnabled_CheckChanged(object sender, RoutedEventArgs e)
        {
            bool enabled = chkWakeWordEnabled.IsChecked ?? false;
            App.SaveUserSetting("WakeWordEnabled", enabled);

            if (enabled)
                App.MainAppWindow?.StartWakeWordListening();
            else
                App.MainAppWindow?.StopWakeWordListening();

            UpdateWakeWordStatus();
            App.WelcomePage?.UpdateWakeWordStatus();
        }

        private void txtWakeWordPhrase_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trims surrounding spaces before the phrase is checked and saved.
            string phrase = txtWakeWordPhrase.Text?.Trim();
            // A blank or whitespace-only phrase is replaced by the default "Hey Mitaren", and the
            // box is updated to show it.
            if (string.IsNullOrEmpty(phrase))
            {
                phrase = "Hey Mitaren";
                txtWakeWordPhrase.Text = phrase;
            }

            App.SaveUserSetting("WakeWordPhrase", phrase);
            // Pushes the new phrase to a running listener; without one, only the stored value
            // changes and the listener reads it when created.
            App.WakeWordListener?.SetWakePhrase(phrase);
        }

        /// <summary>
        /// Three states: off in gray when unchecked, listening in lime when the listener reports
        /// IsListening, and starting in yellow when enabled but the listener is missing or not yet
        /// listening.
        /// </summary>
        private void UpdateWakeWordStatus()
        {
            if (!(chkWakeWordEnabled.IsChecked ?? false))
            {
                txtWakeWordStatus.Text = "wake word detection is off";
                txtWakeWordStatus.Foreground = new SolidColorBrush(Colors.Gray);
                return;
            }

            if (App.WakeWordListener != null && App.WakeWordListener.IsListening)
            {
                txtWakeWordStatus.Text = "listening for wake word (local System.Speech)...";
                txtWakeWordStatus.Foreground = new SolidColorBrush(Colors.Lime);
                return;
            }

            txtWakeWordStatus.Text = "wake word enabled — starting listener...";
            txtWakeWordStatus.Foreground = new SolidColorBrush(Colors.Yellow);
        }

        /// <summary>
        /// Queues a timestamped line such as "[14:05:09] MATCH: ..." at the top of the list. The
        /// work runs through BeginInvoke, so the recogniser can call this from its own thread.
        /// </summary>
        public void AddRecognizedSpeech(string text, bool isKeywordMatch = false)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                string time = DateTime.Now.ToString("HH:mm:ss");
                string label = isKeywordMatch ? "MATCH" : "heard";
                string entry = "[" + time + "] " + label + ": " + text;

                lstRecognizedSpeech.Items.Insert(0, entry);

                // Keeps the newest 50 entries: the 51st insert pushes the oldest line off the
                // bottom.
                while (lstRecognizedSpeech.Items.Count > 50)
                    lstRecognizedSpeech.Items.RemoveAt(lstRecognizedSpeech.Items.Count - 1);
            }));
        }

        public void PopulateThemesList()
        {
        }

        /// <summary>
        /// Creates a fresh SyncSettingsPage on every call and hosts it in SyncSettingsFrame.
        /// LoadedInSettingsPage is set before Navigate so the flag is in place when the page is
        /// first shown, and LoadSettings(true) runs after navigation.
        /// </summary>
        public void LoadSyncSettings()
        {
            _SyncSettingsPage = new SyncSettingsPage();
            _SyncSettingsPage.LoadedInSettingsPage = true;

            SyncSettingsFrame.Navigate(_SyncSettingsPage);
            _SyncSettingsPage.LoadSettings(true);
        }

        /// <summary>
        /// Fills the account and profile fields and starts an avatar download when one is needed.
        /// Requires a logged-on user ID and an existing data folder; without them it returns and
        /// leaves every field untouched.
        /// </summary>
        public void PopulateAccountInfo()
        {
            if (string.IsNullOrEmpty(App.CurrentUserID))
                return;

            if (!Directory.Exists(App.GetDataPath()))
                return;

            txtAppStartupTime.Text = App.AppStartupTime.ToString();
            txtInstallationID.Text = "Installation ID: " + App.InstallationID;
            txtWebserviceURL.Text = App.WebServiceURL;
            PopulateServiceStats();

            txtName.Text = App.GetUserSetting("Name", "");
            // With no saved name, the cloud name is shown unless it contains '@', so an email
            // address is not shown as the name.
            if (string.IsNullOrEmpty(txtName.Text))
            {
                string cloudName = App.CurrentUserName;
                if (!string.IsNullOrEmpty(cloudName) && !cloudName.Contains("@"))
                    txtName.Text = cloudName;
            }

            txtEmail.Text = App.CurrentUserEmail;
            txtUserID.Text = App.CurrentUserID;

            txtAccountInstallationID.Text = App.InstallationID;
            string installationDateString = App.GetInstallationSetting("InstallationDate");
            // A parseable installation date is shown in local time as month name, day and
            // four-digit year; text that doesn't parse is shown exactly as stored, including an
            // empty value.
            if (DateTime.TryParse(installationDateString, out DateTime installationDate))
            {
                txtAccountDateInstalled.Text = installationDate.ToLocalTime().ToString("MMMM d, yyyy");
            }
            else
            {
                txtAccountDateInstalled.Text = installationDateString;
            }

            btnCoding.Visibility = Visibility.Collapsed; // debug code

            string strAvatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";

            // Shows whatever avatar is on disk now, or the bundled default, before any download
            // finishes.
            SetAvatar(strAvatarFile);

            FileInfo fi = new FileInfo(strAvatarFile);

            // A download is wanted on first use or when the file is missing or empty. The
            // FileDownloading check stops a second download for the same path from starting while
            // the first is pending; DownloadDone clears it.
            if (bFirstTime || !fi.Exists || fi.Length == 0)
            {
                if (FileDownloading != strAvatarFile)
                {
                    // With FacebookID 0 the avatar is fetched by user ID, otherwise by Facebook
                    // ID; both downloads call DownloadDone when finished.
                    if (App.FacebookID == 0)
                        SSFile.DownloadUserAvatar(strAvatarFile, App.CurrentUserID, DownloadDone);
                    else
                        SSFile.DownloadUserFacebookAvatar(strAvatarFile, App.FacebookID, DownloadDone);

                    SetAvatar(strAvatarFile);
                }
                FileDownloading = strAvatarFile;
            }
        }

        /// <summary>
        /// Download callback. If no file arrived, the AvatarImage setting is blanked and the UI is
        /// left alone. Otherwise the in-progress marker and SetAvatar's cached path are cleared, so
        /// the queued SetAvatar call reloads the file even though the path is the same as before.
        /// </summary>
        private void DownloadDone(string str)
        {
            string strAvatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";

            if (!File.Exists(strAvatarFile))
            {
                App.SaveUserSetting("AvatarImage", "");
                return;
            }

            FileDownloading = "";
            _AvatarPath = null;

            Action proc = delegate ()
            {
                SetAvatar(strAvatarFile);
            };

            // BeginInvoke moves the image load onto the UI thread, since the callback may run on
            // the download's thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, proc);
        }

        /// <summary>
        /// Opens the folder by starting its path; on .NET Framework UseShellExecute defaults to
        /// true, so the shell opens it in Explorer.
        /// </summary>
        private void btnDataDirectory_Click(object sender, RoutedEventArgs e)
        {
            string strStoragePath = App.GetAppDataPath();
            new Process { StartInfo = new ProcessStartInfo(strStoragePath) }.Start();
        }

        private void btnStorageFolder_Click(object sender, RoutedEventArgs e)
        {
            string strStoragePath = App.GetDataPath();
            new Process { StartInfo = new ProcessStartInfo(strStoragePath) }.Start();
        }

        /// <summary>
        /// Opens a fixed path rather than the value cached in UWPDataPath.
        /// </summary>
        private void btnUWPDataDirectory_Click(object sender, RoutedEventArgs e)
        {
            string strStoragePath = "C:\\Users\\SampleUser\\AppData\\Local\\Packages\\PACKAGE_FAMILY_NAME\\LocalCache\\";
            new Process { StartInfo = new ProcessStartInfo(strStoragePath) }.Start();
        }

        private void btnAppDirectory_Click(object sender, RoutedEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.GetAppPath()) }.Start();
        }

        private void btnChannelsDirectory_Click(object sender, RoutedEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.GetChannelStoragePath(null)) }.Start();
        }
        private void btnUserDirectory_Click(object sender, RoutedEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.GetUserRootStoragePath()) }.Start();
        }
        /// <summary>
        /// Shows the WinRT folder picker, starting in the Documents library in list view, and
        /// awaits the user's choice.
        /// </summary>
        public static async void PickFolder()
        {
            var folderPicker = new Windows.Storage.Pickers.FolderPicker();
            folderPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            folderPicker.ViewMode = Windows.Storage.Pickers.PickerViewMode.List;
            folderPicker.FileTypeFilter.Add(".txt");

            Windows.Storage.StorageFolder folder = await folderPicker.PickSingleFolderAsync();
        }
        /// <summary>
        /// Returns the cached drop folder, creating a "Drop" subfolder of the app's
        /// LocalCacheFolder on first use; OpenIfExists reuses one that already exists. If the
        /// app-data call throws, a fixed fallback path is cached and returned, so the failing call
        /// is not repeated.
        /// </summary>
        public static async Task<string> GetDropDirectory()
        {
            try
            {
                if (string.IsNullOrEmpty(DropDirectory))
                {
                    Windows.Storage.StorageFolder folder = await Windows.Storage.ApplicationData.Current.LocalCacheFolder.CreateFolderAsync("Drop", Windows.Storage.CreationCollisionOption.OpenIfExists);
                    DropDirectory = folder.Path;
                }

                return DropDirectory;
            }
            catch (Exception)
            {
                DropDirectory = "C:\\Users\\SampleUser\\AppData\\Local\\Packages\\PACKAGE_FAMILY_NAME\\LocalCache\\Drop";
                return DropDirectory;
            }

        }
        /// <summary>
        /// Same pattern as GetDropDirectory for the LocalCacheFolder path itself. Only null
        /// triggers the lookup, so any cached value is returned unchanged.
        /// </summary>
        public static string GetUWPDataPath()
        {
            try
            {
                if (UWPDataPath == null)
                    UWPDataPath = Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path;
                return UWPDataPath;
            }
            catch (Exception)
            {
                UWPDataPath = "C:\\Users\\SampleUser\\AppData\\Local\\Packages\\PACKAGE_FAMILY_NAME\\LocalCache\\Local\\Mitaren";
                return UWPDataPath;
            }

        }
        private void btnArchiveDirectory_Click(object sender, RoutedEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.GetPackageStoragePath("Archives")) }.Start();
        }

        private void btnThemeDirectory_Click(object sender, RoutedEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.ThemePath) }.Start();
        }

        /// <summary>
        /// Asks for confirmation, removes stored logon credentials only when chkRemoveCredentials
        /// is ticked, then runs the logoff command and marks the logon page as logged off.
        /// </summary>
        private void btnLogOff_Click(object sender, RoutedEventArgs e)
        {
            if (MessageWindow.ShowMessageWindow("mitaren will restart so you can log on as a different user", "log off?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            if (chkRemoveCredentials.IsChecked ?? false)
                App.RemoveLogonCredentials();

            App.MainAppWindow.RunCommand("logoff", null);
            App.LogonPage.txtStatus.Text = "logged off";
        }

        private void btnCoding_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new CodingPage());
        }
        /// <summary>
        /// Loads tab content when a tab is chosen: the update page is navigated into its frame, the
        /// video frame gets a new VideoSettingsPage each time, and the screensaver controls are
        /// reloaded from the manager.
        /// </summary>
        private void SettingsTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SettingsTabs.SelectedItem == tabUpdates)
            {
                App.UpdatePage.txtProductInfo.Text = txtProductInfo.Text;
                UpdateFrame.Navigate(App.UpdatePage);
            }

            if (SettingsTabs.SelectedItem == tabVideoSettings)
            {
                VideoSettingsFrame.Navigate(new VideoSettingsPage(null));
            }
            
            if (SettingsTabs.SelectedItem == tabScreensaver)
            {
                LoadScreensaverSettings();
            }
        }

        /// <summary>
        /// Calls HideAllWindows first, then selects the tab named by strTab, compared after ToLower
        /// so case doesn't matter. An unknown name leaves the current tab selected.
        /// </summary>
        public void SetTab(string strTab)
        {
            App.MainAppWindow.HideAllWindows();

            switch (strTab.ToLower())
            {
                case "accountinfo":
                    SettingsTabs.SelectedItem = tabAccountInfo;
                    break;
                case "about":
                    SettingsTabs.SelectedItem = tabAbout;
                    break;
                case "updates":
                    SettingsTabs.SelectedItem = tabUpdates;
                    break;
                case "voice":
                    SettingsTabs.SelectedItem = tabVoiceSettings;
                    break;
                case "video":
                    SettingsTabs.SelectedItem = tabVideoSettings;
                    break;
                case "general":
                    SettingsTabs.SelectedItem = tabGeneralSettings;
                    break;
                case "theme":
                    SettingsTabs.SelectedItem = tabTheme;
                    break;
                case "systeminfo":
                    SettingsTabs.SelectedItem = tabSystemInfo;
                    break;
                // "services" opens the System Info tab, selects its inner Services tab and
                // refreshes the figures shown there.
                case "services":
                    SettingsTabs.SelectedItem = tabSystemInfo;
                    tabSystemInfoInner.SelectedItem = tabServices;
                    PopulateServiceStats();
                    break;
                case "userprofile":
                    SettingsTabs.SelectedItem = tabUserProfile;
                    break;
                case "emailsettings":
                    SettingsTabs.SelectedItem = tabEmailSettings;
                    break;
                case "syncsettings":
                    // Sends the sync page the confirm command matching SyncManually (default true)
                    // before its tab is shown.
                    bool syncManually = App.GetInstallationSettingBool("SyncManually", true);
                    if (syncManually)
                        _SyncSettingsPage.RunCommand("manualok");
                    else
                        _SyncSettingsPage.RunCommand("scheduleok");

                    SettingsTabs.SelectedItem = tabSyncSettings;
                    break;
                case "screensaver":
                    // Reloaded before the tab is selected so it opens with the manager's current
                    // values.
                    LoadScreensaverSettings();
                    SettingsTabs.SelectedItem = tabScreensaver;
                    break;
                case "credentials":
                    SettingsTabs.SelectedItem = tabCredentials;
                    break;
            }
        }

        /// <summary>
        /// Records where to go back to after settings and jumps to the related tab. Types are
        /// compared by full name string, so a renamed or moved class stops matching. An
        /// AttachVoicePage selects the voice tab, an AttachVideoPage the video tab; other pages
        /// only set ReturnPage.
        /// </summary>
        public void SetTabAndPageToReturnTo(Page Page)
        {
            // For the package page, the page to return to is the inner page it is currently
            // showing.
            if (Page.GetType().ToString() == "Calrorio.CreatePackagePage")
            {
                this.PackagePage = Page as ComposePackagePage;
                this.ReturnPage = PackagePage.CurrentPage;
            }
            else
                this.ReturnPage = Page;

            switch (ReturnPage.GetType().ToString())
            {
                case "Calrorio.AttachVoicePage":
                    SettingsTabs.SelectedItem = tabVoiceSettings;
                    break;
                case "Calrorio.AttachVideoPage":
                    SettingsTabs.SelectedItem = tabVideoSettings;
                    break;
            }

        }

        void LoadVideoDeviceFromSettings()
        {
        }


        /// <summary>
        /// Saves the edited name, the avatar file name and full path, and the notification choice.
        /// Returns early when StatusPage or CurrentUser is null.
        /// </summary>
        public void SaveUserProfile()
        {
            if (App.StatusPage == null)
                return;

            if (App.CurrentUser == null)
                return;

            App.SaveUserSetting("ProfileStatus", "Changed");

            string strAvatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";

            App.SaveUserSetting("Name", txtName.Text);
            // One chained assignment updates the user object and the welcome page's name label
            // together.
            App.WelcomePage.txtUserName.Text = App.CurrentUser.Name = txtName.Text;
            App.SaveUserSetting("Avatar", "Avatar.jpg");
            App.SaveUserSetting("AvatarImage", strAvatarFile);

            // Save email notification setting
            bool sendNotifications = chkSendEmailNotifications.IsChecked ?? false;
            App.SaveUserSetting("SendNotificationEmails", sendNotifications);
        }

        /// <summary>
        /// Parameterless overloads create the shortcut; the bool overload deletes it when passed
        /// false.
        /// </summary>
        private void CreateStartupMenuShortCut()
        {
            CreateStartupMenuShortCut(true);
        }

        private void btnWindowsStartupDirectory_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Shortcut.StartupMenuPathForUserDisplay());
        }

        /// <summary>
        /// Creating adds a startup-folder shortcut to the app's Start Menu entry with the
        /// /startminimized argument; false removes it by name.
        /// </summary>
        private void CreateStartupMenuShortCut(bool bCreate)
        {
            if (bCreate)
            {
                string strProgramFilesPath = Shortcut.GetStartMenuPath(@"\Programs\Mitaren");

                Shortcut.CreateStartupMenuShortcut("Mitaren", strProgramFilesPath, "video email and more", "Mitaren.appref-ms", App.GetImagePath("Mitaren.ico"), "/startminimized");
            }
            else
                Shortcut.DeleteStartupMenuShortcut("Mitaren");
        }

        private void CreateDesktopShortCut()
        {
            CreateDesktopShortCut(true);
        }

        /// <summary>
        /// Creating points a desktop shortcut at the app's Start Menu entry; false deletes three
        /// shortcuts by name instead.
        /// </summary>
        private void CreateDesktopShortCut(bool bCreate)
        {
            if (bCreate)
            {
                string strProgramFilesPath = Shortcut.GetStartMenuPath(@"\Programs\Mitaren\Mitaren.appref-ms");

                Shortcut.CreateDesktopShortcut("Mitaren", strProgramFilesPath, "Mitaren", "", App.GetImagePath("Mitaren.ico"));
            }
            else
            {
                Shortcut.DeleteDesktopShortcut("Data Folder (debug)");
                Shortcut.DeleteDesktopShortcut("Exe Folder (debug)");
                Shortcut.DeleteDesktopShortcut("Calrorio");
            }
        }

        /// <summary>
        /// Shows the bundled avatar, lets the user pick an image, stores a resized copy as the
        /// profile's Avatar.jpg, saves the profile and uploads the file in the background. Any
        /// exception is shown in a message window.
        /// </summary>
        private void btnChangeAvatar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAvatar(App.GetImagePath("Avatar.jpg"));

                System.Windows.Forms.OpenFileDialog OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
                string strMyDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string strLastAttachments = App.GetUserSetting("LastAttachmentsPath", strMyDocumentsDirectory);

                OpenFileDialog.Filter = "Image Files(*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png";
                OpenFileDialog.InitialDirectory = strLastAttachments;

                string strAvatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";

                if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo fi = new FileInfo(OpenFileDialog.FileName);

                    if (fi.Exists)
                    {
                        // The old file is deleted before ResizePhoto writes the new one to the
                        // same path; the chosen source file is never changed.
                        if (File.Exists(strAvatarFile))
                            File.Delete(strAvatarFile);

                        SSPlayList.ResizePhoto(fi.FullName, strAvatarFile, 300, 200);
                    }
                    else
                        App.Beep();
                }

                // Runs even when the dialog is cancelled, so the stored avatar replaces the
                // default shown at the start.
                SetAvatar(strAvatarFile);

                // SaveUserProfile records the avatar name and path whether or not a new picture
                // was chosen.
                SaveUserProfile();

                // Upload avatar so other devices don't overwrite with default
                if (!string.IsNullOrEmpty(App.CurrentUserID))
                {
                    // The upload runs on a BackgroundWorker thread so this handler returns without
                    // waiting; App.LogEvent is passed as the upload's callback.
                    System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                    backgroundWorker.DoWork += (s2, e2) => {
                        SSFile.UploadUserProfileFile(strAvatarFile, App.CurrentUserID, App.LogEvent);
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message, ex.ToString(), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Path last shown by SetAvatar; a request for the same path returns at once without
        /// reloading.
        /// </summary>
        string _AvatarPath = null;
        /// <summary>
        /// Loads an image into this page's avatar and into the menu, welcome and lobby avatars when
        /// those exist. A missing or zero-length file falls back to the bundled Avatar.png. Every
        /// exception is swallowed, leaving the previous image in place.
        /// </summary>
        public void SetAvatar(string strAvatarPath)
        {
            if (_AvatarPath == strAvatarPath)
                return;

            try
            {
                string strFilePath = null;

                if (!string.IsNullOrEmpty(strAvatarPath))
                {
                    FileInfo fiDownloadedJPGFile = new FileInfo(strAvatarPath);

                    // Only an existing, non-empty file is used; its path is also stored as the
                    // AvatarImage setting.
                    if (fiDownloadedJPGFile.Exists && fiDownloadedJPGFile.Length > 0)
                    {
                        strFilePath = strAvatarPath;
                        App.SaveUserSetting("AvatarImage", strAvatarPath);
                    }
                }

                // The fallback path is cached so repeated calls with no usable file don't reload
                // the default, while the requested path is not, so a later call with it tries
                // again once the file exists.
                if (string.IsNullOrEmpty(strFilePath))
                {
                    strFilePath = App.GetImagePath("Avatar.png");
                    _AvatarPath = strFilePath;
                }

                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad reads the whole file now and releases it, and IgnoreImageCache bypasses
                // WPF's image cache for the URI, so a file replaced at the same path shows its new
                // content and can later be deleted or overwritten.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(strFilePath);
                bi.EndInit();

                AvatarImage.Source = bi;

                if (App.MainAppWindow != null)
                    App.MainAppWindow.StripMenu.AvatarImage.Source = bi;

                if (App.WelcomePage != null)
                    App.WelcomePage.AvatarImage.Source = bi;

                if (App.LobbyPage != null)
                    App.LobbyPage.AvatarImage.Source = bi;

                // The requested path is cached only once the main window and welcome page exist,
                // so calls made before that repeat the load and update those avatars when they
                // appear.
                if (App.MainAppWindow != null && App.WelcomePage != null && strFilePath == strAvatarPath)
                {
                    _AvatarPath = strAvatarPath;
                }
            }
            catch { }
        }

        private void btnSnapShot_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("not yet");
        }

        /// <summary>
        /// Stores Free as the inverse of the checkbox: checked saves Free=false. IsChecked.Value
        /// throws if the box is ever indeterminate.
        /// </summary>
        private void chkEnablePremiumFeatures_Checked(object sender, RoutedEventArgs e)
        {
            bool isFree = chkEnablePremiumFeatures.IsChecked.Value;

            App.SaveInstallationSetting("Free", !isFree);

        }

        /// <summary>
        /// Sets the converter's current quality by parsing the item Tag as a VideoConversionQuality
        /// member name, using Medium when the Tag is null. A Tag that names no member makes
        /// Enum.Parse throw.
        /// </summary>
        private void cboVideoConversionQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboVideoConversionQuality.SelectedItem is ComboBoxItem selectedItem)
            {
                string quality = selectedItem.Tag?.ToString() ?? "Medium";
                VideoConversionService.CurrentQuality = (VideoConversionQuality)Enum.Parse(typeof(VideoConversionQuality), quality);
            }
        }

        /// <summary>
        /// Order: store the URL, rebuild the service client, reconnect the notification client,
        /// then refresh the stats panel. The confirmation shows App.WebServiceURL, the value App
        /// reports after the save.
        /// </summary>
        private void SaveWebService(object sender, RoutedEventArgs e)
        {
            string newUrl = txtWebserviceURL.Text;
            App.SaveInstallationSetting("WebserviceURL", newUrl);
            App.StatusPage.SetupServiceClient();
            App.StatusPage.ReconnectNotificationClient();
            PopulateServiceStats();
            MessageWindow.ShowMessageWindow("Web service updated to: " + App.WebServiceURL);
        }
        /// <summary>
        /// Puts the default URL in the box and saves it through SaveWebService, passing nulls
        /// because that handler doesn't use its arguments.
        /// </summary>
        private void DefaultWebService(object sender, RoutedEventArgs e)
        {
            string newUrl = App.DefaultWebserviceURL;
            txtWebserviceURL.Text = newUrl; // Update the textbox
            SaveWebService(null, null);
        }

        /// <summary>
        /// Same as DefaultWebService with the local URL.
        /// </summary>
        private void LocalWebService(object sender, RoutedEventArgs e)
        {
            string newUrl = App.LocalWebserviceURL;
            txtWebserviceURL.Text = newUrl; // Update the textbox
            SaveWebService(null, null);
        }

        /// <summary>
        /// Only the AI API URL changes; the notification client is reconnected because the SignalR
        /// hub address shown in the stats panel is built from this URL.
        /// </summary>
        private void DefaultAIApi(object sender, RoutedEventArgs e)
        {
            string newUrl = App.DefaultAIApiUrl;
            App.SaveInstallationSetting("AIApiUrl", newUrl);
            // Close existing connection and reconnect with new URL
            App.StatusPage.ReconnectNotificationClient();
            PopulateServiceStats();
            MessageWindow.ShowMessageWindow("AI API set to: " + newUrl);
        }

        /// <summary>
        /// Same as DefaultAIApi with the local AI API URL.
        /// </summary>
        private void LocalAIApi(object sender, RoutedEventArgs e)
        {
            string newUrl = App.LocalAIApiUrl;
            App.SaveInstallationSetting("AIApiUrl", newUrl);
            // Close existing connection and reconnect with new URL
            App.StatusPage.ReconnectNotificationClient();
            PopulateServiceStats();
            MessageWindow.ShowMessageWindow("AI API set to: " + newUrl);
        }

        /// <summary>
        /// Saves and refreshes only; nothing is reconnected when the web pages URL changes.
        /// </summary>
        private void DefaultWebPages_Click(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("WebPagesUrl", App.DefaultWebPagesUrl);
            PopulateServiceStats();
            MessageWindow.ShowMessageWindow("Browser web pages set to: " + App.DefaultWebPagesUrl);
        }

        private void LocalWebPages_Click(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("WebPagesUrl", App.LocalWebPagesUrl);
            PopulateServiceStats();
            MessageWindow.ShowMessageWindow("Browser web pages set to: " + App.LocalWebPagesUrl);
        }

        /// <summary>
        /// GETs the web pages URL with a 10-second timeout and shows status code, reason and
        /// elapsed time, e.g. "200 OK (143ms)". Any HTTP reply counts as reachable: 2xx shows
        /// green, other codes orange. Exceptions, the timeout included, show red with the message.
        /// </summary>
        private async void TestWebPages_Click(object sender, RoutedEventArgs e)
        {
            lblWebPagesTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblWebPagesTestResult.Text = "testing...";
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var response = await client.GetAsync(App.WebPagesUrl);
                    sw.Stop();
                    lblWebPagesTestResult.Foreground = response.IsSuccessStatusCode
                        ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.Orange;
                    lblWebPagesTestResult.Text = $"{(int)response.StatusCode} {response.ReasonPhrase} ({sw.ElapsedMilliseconds}ms)";
                }
            }
            catch (Exception ex)
            {
                lblWebPagesTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblWebPagesTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Same probe against App.WebServiceURL.
        /// </summary>
        private async void TestWebService_Click(object sender, RoutedEventArgs e)
        {
            lblWebServiceTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblWebServiceTestResult.Text = "testing...";
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var response = await client.GetAsync(App.WebServiceURL);
                    sw.Stop();
                    lblWebServiceTestResult.Foreground = response.IsSuccessStatusCode
                        ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.Orange;
                    lblWebServiceTestResult.Text = $"{(int)response.StatusCode} {response.ReasonPhrase} ({sw.ElapsedMilliseconds}ms)";
                }
            }
            catch (Exception ex)
            {
                lblWebServiceTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblWebServiceTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Probes the Swagger page of the AI API with the same timeout and colours.
        /// </summary>
        private async void TestAIApi_Click(object sender, RoutedEventArgs e)
        {
            lblAIApiTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblAIApiTestResult.Text = "testing...";
            try
            {
                // TrimEnd('/') stops a double slash when the stored base URL ends with '/'.
                string swaggerPath = App.AIApiUrl.TrimEnd('/') + "/swagger/index.html";
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var response = await client.GetAsync(swaggerPath);
                    sw.Stop();
                    lblAIApiTestResult.Foreground = response.IsSuccessStatusCode
                        ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.Orange;
                    lblAIApiTestResult.Text = $"{(int)response.StatusCode} {response.ReasonPhrase} ({sw.ElapsedMilliseconds}ms)";
                }
            }
            catch (Exception ex)
            {
                lblAIApiTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblAIApiTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Same switch as DefaultAIApi, but it reports in the SignalR label instead of a message
        /// window.
        /// </summary>
        private void DefaultSignalR_Click(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("AIApiUrl", App.DefaultAIApiUrl);
            App.StatusPage.ReconnectNotificationClient();
            PopulateServiceStats();
            lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblSignalRTestResult.Text = "switched to " + App.DefaultAIApiUrl;
        }

        private void DevSignalR_Click(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("AIApiUrl", App.LocalAIApiUrl);
            App.StatusPage.ReconnectNotificationClient();
            PopulateServiceStats();
            lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblSignalRTestResult.Text = "switched to " + App.LocalAIApiUrl;
        }

        /// <summary>
        /// Starts a reconnect, then checks once after 3 seconds: the timer stops itself in its
        /// first Tick, so it fires once. The result is IsConnected at that moment, so a connection
        /// that takes longer reads as failed.
        /// </summary>
        private void ReconnectSignalR_Click(object sender, RoutedEventArgs e)
        {
            App.StatusPage.ReconnectNotificationClient();
            lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblSignalRTestResult.Text = "reconnecting...";

            // Show result after a short delay
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                PopulateServiceStats();
                var client = App.StatusPage?._notificationClient;
                lblSignalRTestResult.Text = client?.IsConnected == true ? "reconnected" : "failed to connect";
                lblSignalRTestResult.Foreground = client?.IsConnected == true
                    ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.IndianRed;
            };
            timer.Start();
        }

        /// <summary>
        /// POSTs an empty body to the hub's negotiate endpoint, the first request a SignalR client
        /// makes, so a 2xx reply shows the hub answers without opening a connection.
        /// </summary>
        private async void TestSignalR_Click(object sender, RoutedEventArgs e)
        {
            lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblSignalRTestResult.Text = "testing...";
            try
            {
                string negotiateUrl = App.AIApiUrl.TrimEnd('/') + "/notificationHub/negotiate?negotiateVersion=1";
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    var response = await client.PostAsync(negotiateUrl, null);
                    sw.Stop();
                    lblSignalRTestResult.Foreground = response.IsSuccessStatusCode
                        ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.Orange;
                    lblSignalRTestResult.Text = $"{(int)response.StatusCode} {response.ReasonPhrase} ({sw.ElapsedMilliseconds}ms)";
                }
            }
            catch (Exception ex)
            {
                lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblSignalRTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Sends a call notification addressed to the current user through the live SignalR client
        /// and times the send. Stats are refreshed afterwards in every outcome except the
        /// not-connected return.
        /// </summary>
        private async void TestSignalRCall_Click(object sender, RoutedEventArgs e)
        {
            lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblSignalRTestResult.Text = "sending test call to self...";

            try
            {
                var client = App.StatusPage?._notificationClient;
                // Requires a connected client. The test notification then gets an ID of "test-"
                // plus the first 8 of the 32 hex digits that GUID format N produces, so test calls
                // stand out in the log.
                if (client == null || !client.IsConnected)
                {
                    lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                    lblSignalRTestResult.Text = "SignalR not connected";
                    return;
                }

                // Send a test call notification to our own UserId
                var testNotification = new CallNotificationArgs
                {
                    NotificationId = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                    SenderUserID = App.CurrentUserID,
                    SenderEmail = App.CurrentUserEmail,
                    SenderName = App.CurrentUser?.Name ?? "Test",
                    SenderInstallationID = App.InstallationID,
                    Subject = "TestCall",
                    Message = "SignalR call test roundtrip",
                    DateCreated = DateTime.UtcNow
                };

                var sw = System.Diagnostics.Stopwatch.StartNew();
                // The stopwatch covers only SendCallNotificationAsync, from start to its result.
                bool sent = await client.SendCallNotificationAsync(App.CurrentUserID, testNotification);
                sw.Stop();

                // The success text follows only the boolean returned by SendCallNotificationAsync.
                if (sent)
                {
                    lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.LimeGreen;
                    lblSignalRTestResult.Text = $"test call sent + received ({sw.ElapsedMilliseconds}ms) — check events.log";
                }
                else
                {
                    lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                    lblSignalRTestResult.Text = "send failed — check events.log";
                }
            }
            catch (Exception ex)
            {
                lblSignalRTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblSignalRTestResult.Text = $"test call failed: {ex.Message}";
            }
            PopulateServiceStats();
        }

        /// <summary>
        /// Re-registers background tasks, then requests a new WNS channel URI; the stats panel is
        /// refreshed before the result is shown.
        /// </summary>
        private async void ReconnectWNS_Click(object sender, RoutedEventArgs e)
        {
            lblWNSTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblWNSTestResult.Text = "re-registering channel...";
            try
            {
                await PushNotificationManager.InitBackgroundTasks();
                bool ok = await PushNotificationManager.RequestPushNotificationChannelUri();
                PopulateServiceStats();
                lblWNSTestResult.Foreground = ok ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.IndianRed;
                lblWNSTestResult.Text = ok ? "channel registered" : "failed to register channel";
            }
            catch (Exception ex)
            {
                lblWNSTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblWNSTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Checks cached channel state with no network call. Order: no URI is red, expired is
        /// orange, no recent push is orange, otherwise green. A default expiry means unknown and is
        /// not counted as expired.
        /// </summary>
        private void TestWNS_Click(object sender, RoutedEventArgs e)
        {
            string channelUri = PushNotificationManager.PushNotificationChannelUri;
            if (string.IsNullOrEmpty(channelUri))
            {
                lblWNSTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblWNSTestResult.Text = "no channel URI registered";
                return;
            }

            var expiry = PushNotificationManager.PushChannelExpirationTime;
            bool expired = expiry != default && expiry < DateTimeOffset.Now;
            bool active = PushNotificationManager.PushNotificationsActive;

            if (expired)
            {
                lblWNSTestResult.Foreground = System.Windows.Media.Brushes.Orange;
                lblWNSTestResult.Text = $"channel expired {expiry.LocalDateTime:g}";
                return;
            }

            if (!active)
            {
                lblWNSTestResult.Foreground = System.Windows.Media.Brushes.Orange;
                lblWNSTestResult.Text = "channel registered but no recent push received";
                return;
            }

            lblWNSTestResult.Foreground = System.Windows.Media.Brushes.LimeGreen;
            lblWNSTestResult.Text = "channel registered and active";
        }

        /// <summary>
        /// Times a fresh channel request; unlike ReconnectWNS_Click it doesn't re-register
        /// background tasks.
        /// </summary>
        private async void TestWNSCall_Click(object sender, RoutedEventArgs e)
        {
            lblWNSTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblWNSTestResult.Text = "requesting channel from WNS...";

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                bool ok = await PushNotificationManager.RequestPushNotificationChannelUri();
                sw.Stop();
                PopulateServiceStats();

                lblWNSTestResult.Foreground = ok ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.IndianRed;
                lblWNSTestResult.Text = ok
                    ? $"WNS channel roundtrip OK ({sw.ElapsedMilliseconds}ms)"
                    : $"WNS channel request failed ({sw.ElapsedMilliseconds}ms)";
            }
            catch (Exception ex)
            {
                lblWNSTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblWNSTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Stops any current listener, waits half a second, then starts Firebase alone again. When
        /// firebase is null only the init runs.
        /// </summary>
        private async void ReconnectFirebase_Click(object sender, RoutedEventArgs e)
        {
            lblFirebaseTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblFirebaseTestResult.Text = "reconnecting...";
            try
            {
                PushNotificationManager.firebase?.StopFirebaseListener();
                await Task.Delay(500);
                bool ok = await PushNotificationManager.InitFirebaseOnly();
                PopulateServiceStats();
                lblFirebaseTestResult.Foreground = ok ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.IndianRed;
                lblFirebaseTestResult.Text = ok ? "reconnected" : "failed to connect";
            }
            catch (Exception ex)
            {
                lblFirebaseTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblFirebaseTestResult.Text = $"failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Colours the stored status: exactly "connected" is green, a status containing "locked"
        /// orange, anything else red. The last error is appended after a dash when present.
        /// </summary>
        private void TestFirebase_Click(object sender, RoutedEventArgs e)
        {
            var fb = PushNotificationManager.firebase;
            if (fb == null)
            {
                lblFirebaseTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblFirebaseTestResult.Text = "not initialized";
                return;
            }

            string status = fb.Status;
            lblFirebaseTestResult.Foreground = status == "connected" ? System.Windows.Media.Brushes.LimeGreen
                : status.Contains("locked") ? System.Windows.Media.Brushes.Orange
                : System.Windows.Media.Brushes.IndianRed;
            lblFirebaseTestResult.Text = $"status: {status}" + (fb.LastError != null ? $" — {fb.LastError}" : "");
        }

        /// <summary>
        /// Like ReconnectFirebase_Click without the delay, and it times InitFirebaseOnly. The
        /// failure text reads LastError from whatever firebase instance exists after the init.
        /// </summary>
        private async void TestFirebaseCall_Click(object sender, RoutedEventArgs e)
        {
            lblFirebaseTestResult.Foreground = System.Windows.Media.Brushes.Gray;
            lblFirebaseTestResult.Text = "testing Firebase roundtrip...";

            try
            {
                var fb = PushNotificationManager.firebase;
                fb?.StopFirebaseListener();

                var sw = System.Diagnostics.Stopwatch.StartNew();
                bool ok = await PushNotificationManager.InitFirebaseOnly();
                sw.Stop();

                PopulateServiceStats();
                lblFirebaseTestResult.Foreground = ok ? System.Windows.Media.Brushes.LimeGreen : System.Windows.Media.Brushes.IndianRed;
                lblFirebaseTestResult.Text = ok
                    ? $"Firebase roundtrip OK ({sw.ElapsedMilliseconds}ms)"
                    : $"Firebase connect failed ({sw.ElapsedMilliseconds}ms) — {PushNotificationManager.firebase?.LastError}";
            }
            catch (Exception ex)
            {
                lblFirebaseTestResult.Foreground = System.Windows.Media.Brushes.IndianRed;
                lblFirebaseTestResult.Text = $"failed: {ex.Message}";
            }
        }

        private void RefreshServiceStats_Click(object sender, RoutedEventArgs e)
        {
            PopulateServiceStats();
        }

        /// <summary>
        /// Rebuilds every field of the services panel from App, PushNotificationManager and
        /// StatusPage. Any exception is logged, and the fields not yet reached keep their old
        /// values.
        /// </summary>
        public void PopulateServiceStats()
        {
            try
            {
                // WebService
                string url = App.WebServiceURL;
                // The web service counts as default unless App.IsTestWebService is set; in that
                // case the default URL is shown rather than the stored one.
                bool isDefault = !App.IsTestWebService;
                lblWebserviceURL.Text = isDefault ? "default" : "custom";
                lblServiceUrl.Text = isDefault ? App.DefaultWebserviceURL : url;

                // AI API
                string aiApiUrl = App.AIApiUrl;
                // The AI API and web pages URLs are compared with their defaults ignoring case.
                bool aiIsDefault = aiApiUrl.Equals(App.DefaultAIApiUrl, StringComparison.OrdinalIgnoreCase);
                lblAIApiEndpoint.Text = aiIsDefault ? "default" : "custom";
                lblAIApiUrl.Text = aiApiUrl;

                // WebPages
                string webPagesUrl = App.WebPagesUrl;
                bool webPagesIsDefault = webPagesUrl.Equals(App.DefaultWebPagesUrl, StringComparison.OrdinalIgnoreCase);
                lblWebPagesEndpoint.Text = webPagesIsDefault ? "default" : "custom";
                lblWebPagesUrl.Text = webPagesUrl;

                // Push / WNS
                string pushChannel = PushNotificationManager.PushNotificationChannelUri;
                // Registration is judged only by whether a channel URI is stored.
                lblPushStatus.Text = string.IsNullOrEmpty(pushChannel) ? "not registered" : "registered";

                var pushExpiry = PushNotificationManager.PushChannelExpirationTime;
                // An unset expiry (default DateTimeOffset) shows "unknown"; otherwise the local
                // time is shown, marked and red when it has already passed.
                if (pushExpiry != default)
                {
                    bool expired = pushExpiry < DateTimeOffset.Now;
                    lblPushExpiration.Text = pushExpiry.LocalDateTime.ToString("g") + (expired ? "  (expired)" : "");
                    lblPushExpiration.Foreground = expired ? System.Windows.Media.Brushes.IndianRed : System.Windows.Media.Brushes.White;
                }
                else
                    lblPushExpiration.Text = "unknown";

                // MinValue means no push has arrived since start.
                if (PushNotificationManager.LastPushNotificationReceived != DateTime.MinValue)
                {
                    var elapsed = DateTime.Now - PushNotificationManager.LastPushNotificationReceived;
                    // Uses the largest unit that exceeds 1, truncated: 90 minutes gives "1h ago",
                    // 45 seconds "45s ago". Exactly one hour falls through to "60m ago" because
                    // the comparisons are strict.
                    string agoStr = elapsed.TotalDays > 1 ? $"{(int)elapsed.TotalDays}d ago"
                        : elapsed.TotalHours > 1 ? $"{(int)elapsed.TotalHours}h ago"
                        : elapsed.TotalMinutes > 1 ? $"{(int)elapsed.TotalMinutes}m ago"
                        : $"{(int)elapsed.TotalSeconds}s ago";
                    lblLastPushReceived.Text = PushNotificationManager.LastPushNotificationReceived.ToString("T") + "  (" + agoStr + ")";
                }
                else
                    lblLastPushReceived.Text = "never";

                bool pushActive = PushNotificationManager.PushNotificationsActive;
                lblPushActive.Text = pushActive ? "yes" : "no";
                lblPushActive.Foreground = pushActive ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.IndianRed;

                // Firebase
                var fb = PushNotificationManager.firebase;
                // Same colour rule as TestFirebase_Click, with LightGreen for connected; a null
                // firebase shows gray "not initialized".
                if (fb != null)
                {
                    lblFirebaseStatus.Text = fb.Status;
                    lblFirebaseStatus.Foreground = fb.Status == "connected" ? System.Windows.Media.Brushes.LightGreen
                        : fb.Status.Contains("locked") ? System.Windows.Media.Brushes.Orange
                        : System.Windows.Media.Brushes.IndianRed;
                    lblFirebaseError.Text = fb.LastError ?? "none";
                }
                else
                {
                    lblFirebaseStatus.Text = "not initialized";
                    lblFirebaseStatus.Foreground = System.Windows.Media.Brushes.Gray;
                    lblFirebaseError.Text = "";
                }

                // SignalR
                string signalRUrl = App.AIApiUrl.TrimEnd('/') + "/notificationHub";
                lblSignalRUrl.Text = signalRUrl;
                var notificationClient = App.StatusPage?._notificationClient;
                if (notificationClient != null)
                {
                    lblSignalRStatus.Text = notificationClient.IsConnected ? "connected" : "disconnected";
                    lblSignalRStatus.Foreground = notificationClient.IsConnected ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.IndianRed;
                }
                else
                {
                    lblSignalRStatus.Text = "not initialized";
                    lblSignalRStatus.Foreground = System.Windows.Media.Brushes.Gray;
                }

                // App info
                lblAppStarted.Text = App.AppStartupTime.ToString("g");
                // Uptime uses >=, so exactly one day reads "1d 0h 0m"; 26.5 hours gives "1d 2h
                // 30m", 90 minutes "1h 30m", and under an hour only whole minutes.
                TimeSpan uptime = DateTime.Now - App.AppStartupTime;
                if (uptime.TotalDays >= 1)
                    lblUptime.Text = $"{(int)uptime.TotalDays}d {uptime.Hours}h {uptime.Minutes}m";
                else if (uptime.TotalHours >= 1)
                    lblUptime.Text = $"{(int)uptime.TotalHours}h {uptime.Minutes}m";
                else
                    lblUptime.Text = $"{(int)uptime.TotalMinutes}m";

                // Sync timer
                var syncTimer = App.StatusPage?.SyncTimer;
                if (syncTimer != null)
                {
                    // Shows the interval in whole minutes and whether push is active, labelled
                    // polling otherwise.
                    lblSyncInterval.Text = $"{(int)syncTimer.Interval.TotalMinutes} min" + (pushActive ? "  (push active)" : "  (polling)");
                }
                else
                    lblSyncInterval.Text = "not started";

                // Sync times and counts are static StatusPage members; MinValue means no sync has
                // happened yet.
                if (StatusPage.LastSyncTime != DateTime.MinValue)
                {
                    var elapsed = DateTime.Now - StatusPage.LastSyncTime;
                    lblLastSync.Text = StatusPage.LastSyncTime.ToString("T") + $"  ({(int)elapsed.TotalMinutes}m ago)";
                }
                else
                    lblLastSync.Text = "not yet";

                if (StatusPage.FirstSyncTime != DateTime.MinValue)
                    lblFirstSync.Text = StatusPage.FirstSyncTime.ToString("T");
                else
                    lblFirstSync.Text = "not yet";

                lblSyncCount.Text = StatusPage.SyncCount.ToString();
                lblConnectionErrors.Text = StatusPage.SyncErrorCount.ToString();
                // Any sync error count above zero is shown in red.
                lblConnectionErrors.Foreground = StatusPage.SyncErrorCount > 0
                    ? System.Windows.Media.Brushes.IndianRed : System.Windows.Media.Brushes.White;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PopulateServiceStats");
            }
        }

        /// <summary>
        /// Starts control.exe with mmsys.cpl,,1, which opens the Sound control panel on its second
        /// tab, Recording.
        /// </summary>
        private void btnMicrophoneSettings_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo("control.exe");
            psi.Arguments = "mmsys.cpl,,1";
            p.StartInfo = psi;
            p.Start();
        }

        private void btnUserProfileDirectory_Click(object sender, RoutedEventArgs e)
        {
            string strStoragePath = App.GetUserProfileStoragePath();
            new Process { StartInfo = new ProcessStartInfo(strStoragePath) }.Start();
        }

        private void OpenOnlineViewer(object sender, RoutedEventArgs e)
        {
        }
        private void chkRestoreBrowserOnStartup_Checked(object sender, RoutedEventArgs e)
        {
            App.SaveUserSetting("RestoreBrowserOnStartup", chkRestoreBrowserOnStartup.IsChecked ?? false);
        }

        private void chkCloseToTray_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the box is ever indeterminate, unlike the handlers that
            // use ?? false.
            bool on = chkCloseToTray.IsChecked.Value;

            App.SaveUserSetting("CloseToTray", on);
        }

        private void chkPlaySounds_Checked(object sender, RoutedEventArgs e)
        {
            bool on = chkPlaySounds.IsChecked.Value;
            App.SaveUserSetting("PlaySounds", on);
        }

        private void chkShowSplashScreen_Checked(object sender, RoutedEventArgs e)
        {
            bool on = chkShowSplashScreen.IsChecked.Value;
            App.SaveInstallationSetting("ShowSplashScreen", on);
        }

        private void btnTutorial_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow?.ShowSetupWizard();
        }

        /// <summary>
        /// Opens the Packages subfolder of the data path; a failure is logged and reported instead
        /// of thrown.
        /// </summary>
        private void btnOpenDraftsFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string packagesPath = App.GetDataPath() + "\\Packages";
                Process.Start(new ProcessStartInfo(packagesPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
                MessageWindow.ShowMessageWindow("could not open packages folder: " + ex.Message);
            }
        }

        private void btnShutdown_Click(object sender, RoutedEventArgs e)
        {
            App.CloseApp(true);
        }

        /// <summary>
        /// Confirms, starts the launcher with --reset-data, and ends this process with code 0. If
        /// the launcher can't be found or started, the app keeps running and reports the failure.
        /// </summary>
        private void btnResetMitaren_Click(object sender, RoutedEventArgs e)
        {
            if (MessageWindow.ShowMessageWindow("reset all accounts and data?", "are you sure?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            try
            {
                string launcherPath = ResolveLauncherPath();
                if (launcherPath != null)
                {
                    // UseShellExecute=false starts the executable directly with --reset-data as
                    // its argument.
                    Process.Start(new ProcessStartInfo(launcherPath, "--reset-data") { UseShellExecute = false });
                }
                else
                {
                    MessageWindow.ShowMessageWindow("could not find RenteVel.exe", "reset failed");
                    return;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
                MessageWindow.ShowMessageWindow(ex.Message, "reset failed");
                return;
            }

            // Environment.Exit ends the process at once, without App.CloseApp; it is reached only
            // after the launcher has started.
            Environment.Exit(0);
        }

        /// <summary>
        /// Looks for the launcher first in a sibling folder one level above the app folder, then in
        /// a Release build output three levels up, and returns the full path of the first that
        /// exists, or null.
        /// </summary>
        private string ResolveLauncherPath()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            // Launcher is in ..\RenteVel\ relative to the app directory
            string allUsersLayout = Path.Combine(appDir, "..\\RenteVel\\RenteVel.exe");
            if (File.Exists(allUsersLayout))
                return Path.GetFullPath(allUsersLayout);
            string devLayout = Path.Combine(appDir, "..\\..\\..\\RenteVel\\bin", "Release", "RenteVel.exe");
            if (File.Exists(devLayout))
                return Path.GetFullPath(devLayout);
            return null;
        }

        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            CalcDataDirectorySizeAsync();
        }

        private void ThemesDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            string strThemesPath = App.ThemeRoot;
            new Process { StartInfo = new ProcessStartInfo(strThemesPath) }.Start();
        }

        private void SoundsDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the SoundEffects subfolder of the current theme dictionary path.
            string strSoundsPath = App.ThemeDictonaryPath + "\\SoundEffects\\";
            new Process { StartInfo = new ProcessStartInfo(strSoundsPath) }.Start();
        }

        /// <summary>
        /// Switches logging through App.ShouldLogToFile and then logs the change itself.
        /// </summary>
        private void chkEnableLogging_Checked(object sender, RoutedEventArgs e)
        {
            bool enableLogging = chkEnableLogging.IsChecked ?? false;
            App.ShouldLogToFile = enableLogging;
            App.LogEvent($"logging {(enableLogging ? "enabled" : "disabled")}");
        }

        private void chkUploadLogFiles_Checked(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("UploadLogFiles", chkUploadLogFiles.IsChecked ?? false);
        }

        private void chkSendEmailNotifications_Checked(object sender, RoutedEventArgs e)
        {
            App.SaveUserSetting("SendNotificationEmails", chkSendEmailNotifications.IsChecked ?? false);
        }
        /// <summary>
        /// Name edits are saved when the box loses focus, through SaveUserProfile.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            SaveUserProfile();
        }

        /// <summary>
        /// Confirms, hides the button and asks the service to reset the account asynchronously; the
        /// handler is subscribed before the call so the reply is not missed, and it arrives in
        /// ServiceClient_ResetUserAccountCompleted.
        /// </summary>
        public void btnResetAccount_Click(object sender, RoutedEventArgs e)
        {
            if (MessageWindow.ShowMessageWindow("are you sure you want to reset account?", "set all your veams to viewed and archived?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            btnResetAccount.Visibility = Visibility.Collapsed;
            txtReset.Text = "setting all your veams to viewed and archived and unflagged...";
            txtReset.Text += "\r\n...app will hang until done...\r\n...restart mitaren when done";

            App.ServiceClient.ResetUserAccountCompleted += ServiceClient_ResetUserAccountCompleted;

            App.ServiceClient.ResetUserAccountAsync(App.CurrentUserID);
        }

        /// <summary>
        /// After a successful reset (Results 0) removes the user's settings group, logs off,
        /// deletes the user's storage folder, logs off again and closes the app. A service error,
        /// non-zero Results or an exception reading the result stops before anything local is
        /// removed.
        /// </summary>
        private void ServiceClient_ResetUserAccountCompleted(object sender, ResetUserAccountCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageWindow.ShowMessageWindow(e.Error.Message, "failure resetting account");
                return;
            }

            try
            {
                TelmeToDBResult result = e.Result;
                txtReset.Text = result.Message;

                if (result.Results != 0)
                {
                    MessageWindow.ShowMessageWindow(result.Message, "failure resetting account");
                    return;
                }
                else
                    MessageWindow.ShowMessageWindow(result.Message, "account reset");
            }
            catch (Exception ex)
            {
                txtReset.Text = ex.Message;
                return;
            }

            App.DoEventsWPF();

            // The per-user folder is the data path joined with the current user's email address.
            string strStorageFolder = App.GetDataPath() + "\\" + App.CurrentUserEmail;
            string userEmail = App.CurrentUserEmail;
            App.Settings.RemoveGroup(userEmail);

            App.LogOff(true, false); // remove cookie so when restarting it will not relogon

            App.DoEventsWPF();

            try
            {
                // remove folders
                if (Directory.Exists(strStorageFolder))
                    Directory.Delete(strStorageFolder, true);

                string strCaption = "restart mitaren";
                string strMessage = "account removed '" + userEmail + "'";
                MessageWindow.ShowMessageWindow(strCaption, strMessage);
            }
            catch (Exception ex)
            {
                // Delete failures whose message mentions Avatar are ignored; other failures ask
                // the user to delete the folder by hand and open the data folder.
                if (!ex.Message.Contains("Avatar"))
                {
                    string strCaption = "cannot delete directory: " + ex.Message;
                    MessageWindow.ShowMessageWindow("delete the directory named " + "'" + userEmail + "'" + " and restart mitaren", strCaption);
                    new Process { StartInfo = new ProcessStartInfo(App.GetDataPath()) }.Start();
                }
            }

            App.LogOff(true, false); // remove cookie so when restarting it will not relogon

            App.CloseApp(false);
        }

        private void AvatarImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // If the avatar image fails to load, the placeholder icon is shown instead.
            UserIcon.Visibility = Visibility.Visible;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.RunOnlineViewer(txtURL.Text, true);
        }

        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            App.ShowFacebookUserPage();
        }

        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            App.ShowEmailPage("email");
        }

        private void chkUseOnscreenKeyboard_Checked(object sender, RoutedEventArgs e)
        {
            bool on = chkUseOnscreenKeyboard.IsChecked.Value;
            App.SaveUserSetting("UseOnScreenKeyboard", on);
        }
        private void btnExceptionsDirectory_Click(object sender, RoutedEventArgs e)
        {
            // Starting a file path opens it with the program associated with its file type.
            string strLogfile = App.GetExceptionsLogPath();

            Process.Start(strLogfile);
        }
        private void btnPackagesDirectory_Click(object sender, RoutedEventArgs e)
        {
            string strLogfile = App.GetPackageStoragePath("");

            Process.Start(strLogfile);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UninstallationInformation_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://vendor.example/uninstall.aspx");
        }

        private void btnAccountInfo_Click(object sender, RoutedEventArgs e)
        {
            SetTab("accountinfo");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            App.ShowToastNotification();
        }

        /// <summary>
        /// Blanks the avatar and the email, contact count and name fields.
        /// </summary>
        public void ClearUserInfo()
        {
            AvatarImage.Source = null;
            txtEmail.Text = txtContactCount.Text = txtName.Text = string.Empty;
        }

        private void ViewSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens settings.xml from the app data folder through App.NavigateURL.
            string strSettingsFile = App.GetAppDataPath() + "\\settings.xml";
            App.NavigateURL(strSettingsFile, strSettingsFile, false);
        }

        private void btnChangeRootDirectory_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Shows the XAML file, line and column the clicked button came from. Source info exists
        /// only when XAML source information was recorded for the element, as when debugging;
        /// otherwise a fallback message is shown.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;

            System.Windows.Diagnostics.XamlSourceInfo info = System.Windows.Diagnostics.VisualDiagnostics.GetXamlSourceInfo(b);
            string strInfo = "No source info for " + b;
            if (info != null)
                strInfo = string.Format("source:{0}, line:{1}, col:{2}", info.SourceUri, info.LineNumber, info.LinePosition);

            MessageBox.Show(strInfo);
        }

        private void txtRootDirectory_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the path text opens the same folder as its button.
            btnDataDirectory_Click(sender, e);
        }
        private void txtUWPRootDirectory_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnUWPDataDirectory_Click(sender, e);
        }

        private void txtStorageFolder_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnStorageFolder_Click(sender, e);
        }

        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:contact@vendor.example");
        }

        private void UWPSetPath_Click(object sender, RoutedEventArgs e)
        {
            // These three handlers pass work to the UWP side through App.MitarenUWPInterface.
            App.MitarenUWPInterface.InitUWPAppSettings();
        }

        private void ShowUWPAds_Click(object sender, RoutedEventArgs e)
        {
            App.MitarenUWPInterface.RunUWPAppCommand("ShowAds");
        }

        private void Roku_Click(object sender, RoutedEventArgs e)
        {
            App.MitarenUWPInterface.RunUWPAppCommand("Roku");
        }

        /// <summary>
        /// ShowDialog blocks until the window closes; setting Owner keeps it above the main window.
        /// </summary>
        void ShowVoiceCommandsWindow()
        {
            VoiceCommandsWindow win = new VoiceCommandsWindow();
            win.Owner = App.MainAppWindow;
            win.ShowDialog();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // App.AppInfo is rebuilt before it is shown, so the text is current at click time.
            App.PopulateAppInfo();
            txtAppInfo.Text = App.AppInfo;
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void btnRegisterBackgroundTasks_Click(object sender, RoutedEventArgs e)
        {
            // Shows the status string InitBackgroundTasks returns.
            App.SettingsPage.txtBackgroundTaskStatus.Text = await PushNotificationManager.InitBackgroundTasks();
        }

        /// <summary>
        /// Picks the test from the clicked button's Content text, so each button's caption must
        /// match a case exactly; other captions do nothing.
        /// </summary>
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            string test = (sender as Button).Content.ToString();
            switch (test)
            {
                case "test1":
                    // test1 shows the new-package notification for the last item in the current
                    // folder, if there is one; test2 a message balloon from the current user;
                    // test3 a plain balloon; test4 the Android TV check.
                    SSPackageListItem lastTruncatedPackageListItem = App.FoldersPage.InFolderPage.GetLastPackageListItem();
                    if (lastTruncatedPackageListItem != null)
                        App.ShowNewPackageNotification(App.GetPackageStoragePath(App.FoldersPage.InFolderPage.FolderName) + lastTruncatedPackageListItem.ID);
                    break;

                case "test2":
                    Contact fromContact = new Contact(App.CurrentUser);
                    TelmeToPushNotification notification = new TelmeToPushNotification();
                    notification.Message = "gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey! gabba gabba hey!";

                    App.ShowNewMessageBalloon(new LobbyListItem(fromContact), notification);
                    break;

                case "test3":
                    App.ShowBalloonNotification("how now brown cow", null);
                    break;
                case "test4":
                    // Test Android TV service
                    TestAndroidTVService();
                    break;
            }
        }
        private void btnLicenseInfo_Click(object sender, RoutedEventArgs e)
        {
            // Reads WindowsStoreContext, then waits for the license text and shows its character
            // count in a balloon.
            _ = App.WindowsStoreContext;
            string licenseText = GetLicense().Result;
            App.ShowBalloonNotification(licenseText.Count().ToString(), null);
        }

        static async Task<string> GetLicense()
        {
            var license = await App.WindowsStoreContext.GetAppLicenseAsync();
            return license.ToString();
        }

        private void txtUserDirectory_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            new Process { StartInfo = new ProcessStartInfo(App.GetUserRootStoragePath()) }.Start();
        }

        /// <summary>
        /// Saved only while logged on, since UseSpeech is stored as a user setting; the nullable
        /// IsChecked is passed as it is.
        /// </summary>
        private void chkUseSpeech_Checked(object sender, RoutedEventArgs e)
        {
            if (App.LoggedOn)
                App.SaveUserSetting("UseSpeech", chkUseSpeech.IsChecked);
        }

        private void btnRemoveAccount_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks the TV link step by step: start the local server if needed and confirm it runs
        /// after 2 seconds, GET the TV's /status on port 8080, GET the local server URL, send that
        /// URL to the TV, then POST the launch command. Each step reports in a balloon, and the
        /// first exception returns.
        /// </summary>
        private async void TestAndroidTVService()
        {
            try
            {
                // First ensure server is running
                if (_androidTVServer == null || !_androidTVServer.IsRunning)
                {
                    App.ShowBalloonNotification("Starting Android TV Server first...");

                    if (_androidTVServer == null)
                    {
                        App.ShowBalloonNotification("Initializing server...");
                        InitializeAndroidTVServer();
                    }

                    if (_androidTVServer != null)
                    {
                        try
                        {
                            await _androidTVServer.StartAsync();
                            App.ShowBalloonNotification("Server start command sent...");

                            // Wait a bit longer to ensure server is fully started
                            await Task.Delay(2000);

                            if (_androidTVServer.IsRunning)
                            {
                                App.ShowBalloonNotification("✅ Server started successfully!");
                                UpdateServerUI();
                            }
                            else
                            {
                                App.ShowBalloonNotification("❌ Server failed to start - check for port conflicts");
                                return; // Exit here if server won't start
                            }
                        }
                        catch (Exception startEx)
                        {
                            App.ShowBalloonNotification($"❌ Server start failed: {startEx.Message}");
                            return;
                        }
                    }
                    else
                    {
                        App.ShowBalloonNotification("❌ Failed to initialize server");
                        return;
                    }
                }
                else
                {
                    App.ShowBalloonNotification("✅ Server already running");
                }

                // Get the server info
                string localIP = GetLocalIPAddress();
                // Falls back to 8000, the port InitializeAndroidTVServer uses, if the server is
                // null.
                int port = _androidTVServer?.Port ?? 8000;
                // Built from this machine's LAN IPv4 address so the TV, not this PC, can reach it.
                string calrorioServerUrl = $"http://{localIP}:{port}/";

                App.ShowBalloonNotification($"Calrorio Server URL: {calrorioServerUrl}");

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);

                    // Test Android TV response
                    HttpResponseMessage statusResponse;
                    try
                    {
                        App.ShowBalloonNotification("Testing Android TV status...");
                        statusResponse = await client.GetAsync("http://" + AndroidTVServer.DefaultAndroidTVAddress + ":8080/status");
                        string statusContent = await statusResponse.Content.ReadAsStringAsync();
                        App.ShowBalloonNotification($"Android TV Status OK: {statusResponse.StatusCode}");
                    }
                    catch (Exception statusEx)
                    {
                        App.ShowBalloonNotification($"Android TV Status failed: {statusEx.Message}");
                        return;
                    }

                    // Send the local server URL to the TV
                    try
                    {
                        App.ShowBalloonNotification($"Testing local server first: {calrorioServerUrl}");

                        // First verify local server is actually running on port 8000
                        try
                        {
                            // Fetching the local URL confirms the server answers HTTP before the
                            // TV is asked to open it; any response counts, only an exception ends
                            // the test.
                            var localTestResponse = await client.GetAsync(calrorioServerUrl);
                            App.ShowBalloonNotification($"Local server test: {localTestResponse.StatusCode}");
                        }
                        catch (Exception localEx)
                        {
                            App.ShowBalloonNotification($"⚠️ Local server not reachable: {localEx.Message}");
                            App.ShowBalloonNotification("Please check if Calrorio server is running in Settings");
                            return;
                        }

                        App.ShowBalloonNotification($"📡 Sending command to Android TV...");
                        App.ShowBalloonNotification($"URL: {calrorioServerUrl}");
                        App.ShowBalloonNotification($"Target: {AndroidTVServer.DefaultAndroidTVAddress}:8080");

                        if (_androidTVServer != null)
                        {
                            // A false result is reported, but the launch test below still runs.
                            if (await _androidTVServer.SendUrlToAndroidTV(calrorioServerUrl, AndroidTVServer.DefaultAndroidTVAddress))
                            {
                                App.ShowBalloonNotification($"✅ SUCCESS! Command sent to Android TV");
                                App.ShowBalloonNotification($"📺 TV should launch and navigate to URL now...");
                            }
                            else
                            {
                                App.ShowBalloonNotification($"❌ Failed to send URL to Android TV");
                                App.ShowBalloonNotification($"Check if Android TV service is running on port 8080");
                            }
                        }
                        else
                        {
                            App.ShowBalloonNotification("❌ Android TV Server not initialized");
                        }
                    }
                    catch (Exception pushEx)
                    {
                        App.ShowBalloonNotification($"URL send failed: {pushEx.Message}");
                        return;
                    }

                    // Test launch
                    try
                    {
                        App.ShowBalloonNotification("Testing launch command...");
                        // The launch request has no body; its reply text is shown with the status
                        // code.
                        statusResponse = await client.PostAsync("http://" + AndroidTVServer.DefaultAndroidTVAddress + ":8080/remote/launch/mitaren", null);
                        string result = await statusResponse.Content.ReadAsStringAsync();
                        App.ShowBalloonNotification($"Launch: {statusResponse.StatusCode} - {result}");
                    }
                    catch (Exception launchEx)
                    {
                        App.ShowBalloonNotification($"Launch failed: {launchEx.Message}");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ShowBalloonNotification($"HTTP Client error: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the server object on port 8000 without starting it. Log messages go through
        /// BeginInvoke so the server can raise OnLog from any thread.
        /// </summary>
        private void InitializeAndroidTVServer()
        {
            _androidTVServer = new AndroidTVServer(8000);

            _androidTVServer.OnLog += (message) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    App.ShowBalloonNotification($"TV Server: {message}");
                }));
            };

            UpdateServerUI();
        }

        private async void StartAndroidTVServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts only a stopped server; UpdateServerUI then swaps which of the Start and
                // Stop buttons is enabled.
                if (_androidTVServer != null && !_androidTVServer.IsRunning)
                {
                    await _androidTVServer.StartAsync();
                    UpdateServerUI();
                }
            }
            catch (Exception ex)
            {
                App.ShowBalloonNotification($"Failed to start TV server: {ex.Message}");
            }
        }

        private void StopAndroidTVServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_androidTVServer != null && _androidTVServer.IsRunning)
                {
                    _androidTVServer.Stop();
                    UpdateServerUI();
                }
            }
            catch (Exception ex)
            {
                App.ShowBalloonNotification($"Failed to stop TV server: {ex.Message}");
            }
        }

        /// <summary>
        /// Running: green status, the LAN URL and only Stop enabled. Stopped: red status, no URL
        /// and only Start enabled. Nothing changes while the server object is null.
        /// </summary>
        private void UpdateServerUI()
        {
            if (_androidTVServer == null)
                return;

            if (_androidTVServer.IsRunning)
            {
                txtAndroidTVServerStatus.Text = $"Server running on port {_androidTVServer.Port}";
                txtAndroidTVServerStatus.Foreground = System.Windows.Media.Brushes.Green;

                string localIP = GetLocalIPAddress();
                txtAndroidTVServerURL.Text = $"http://{localIP}:{_androidTVServer.Port}/";

                btnStartAndroidTVServer.IsEnabled = false;
                btnStopAndroidTVServer.IsEnabled = true;
            }
            else
            {
                txtAndroidTVServerStatus.Text = "Server stopped";
                txtAndroidTVServerStatus.Foreground = System.Windows.Media.Brushes.Red;
                txtAndroidTVServerURL.Text = "";

                btnStartAndroidTVServer.IsEnabled = true;
                btnStopAndroidTVServer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address of this host outside the link-local 169.254.x.x range, so
        /// the TV gets a LAN address; if none is found, or DNS throws, returns "localhost". With
        /// several adapters the first in list order wins.
        /// </summary>
        private string GetLocalIPAddress()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !ip.ToString().StartsWith("169.254"))
                    {
                        return ip.ToString();
                    }
                }
                return "localhost";
            }
            catch
            {
                return "localhost";
            }
        }

        /// <summary>
        /// Sends the trimmed URL from the test box to the TV's default address; this doesn't
        /// require the local server to be running.
        /// </summary>
        private async void SendURLToTV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string testURL = txtTestURL.Text.Trim();

                if (string.IsNullOrEmpty(testURL))
                {
                    App.ShowBalloonNotification("Please enter a URL to send");
                    return;
                }

                if (_androidTVServer != null)
                {
                    App.ShowBalloonNotification("Sending URL to Android TV...");

                    if (await _androidTVServer.SendUrlToAndroidTV(testURL, AndroidTVServer.DefaultAndroidTVAddress))
                    {
                        App.ShowBalloonNotification("URL sent successfully!");
                    }
                    else
                    {
                        App.ShowBalloonNotification("Failed to send URL to Android TV");
                    }
                }
                else
                {
                    App.ShowBalloonNotification("Server not initialized");
                }
            }
            catch (Exception ex)
            {
                App.ShowBalloonNotification($"Error sending URL: {ex.Message}");
            }
        }

        private void FirewallHelp_Click(object sender, RoutedEventArgs e)
        {
            // Fixed help text on opening TCP port 8000 in Windows Firewall so other devices on the
            // network can reach the server.
            MessageBox.Show(
                "🔥 Windows Firewall Setup for Android TV Server\r\n\r\n" +
                "To allow Android TV to connect to your Calrorio server on port 8000:\r\n\r\n" +
                "METHOD 1 - Windows Firewall (Recommended):\r\n" +
                "1. Press Win + R, type 'wf.msc', press Enter\r\n" +
                "2. Click 'Inbound Rules' in left panel  \r\n" +
                "3. Click 'New Rule...' in right panel\r\n" +
                "4. Select 'Port', click Next\r\n" +
                "5. Select 'TCP', enter '8000' in 'Specific local ports'\r\n" +
                "6. Select 'Allow the connection', click Next\r\n" +
                "7. Check all profiles (Domain, Private, Public), click Next\r\n" +
                "8. Name: 'Calrorio Android TV Server', click Finish\r\n\r\n" +
                "METHOD 2 - Command Line (Run as Administrator):\r\n" +
                "netsh advfirewall firewall add rule name=\"Calrorio Android TV Server\" dir=in action=allow protocol=TCP localport=8000\r\n\r\n" +
                "METHOD 3 - Windows Settings:\r\n" +
                "1. Settings → Update & Security → Windows Security\r\n" +
                "2. Firewall & network protection → Advanced settings\r\n" +
                "3. Follow METHOD 1 steps above\r\n\r\n" +
                "After setup:\r\n" +
                "• Restart Calrorio server (Stop/Start buttons)\r\n" +
                "• Test from Android TV or another device: http://192.168.1.34:8000/\r\n" +
                "• Try the 'test4' button again\r\n\r\n" +
                "Need help? The server must be accessible from other devices on your network for Android TV to connect.",
                "Firewall Setup Instructions",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void LoadCredentialsSettings()
        {
        }
        private void ViewAccountsAndCredentials_Click(object sender, RoutedEventArgs e)
        {
            SettingsTabs.SelectedItem = tabCredentials;
        }

        /// <summary>
        /// Copies App.ScreensaverManager state into the tab. With no screensaver file every control
        /// is disabled and the checkboxes are left as they were. When enabled the manager's timeout
        /// is shown; when disabled the saved ScreensaverTimeout, default 10 minutes.
        /// </summary>
        private void LoadScreensaverSettings()
        {
            _loadingScreensaverSettings = true;

            var mgr = App.ScreensaverManager;
            bool exists = mgr.ScreensaverFileExists();

            if (!exists)
            {
                txtScreensaverStatus.Text = "screensaver file not found";
                btnSetScreensaver.IsEnabled = false;
                btnRemoveScreensaver.IsEnabled = false;
                btnStartScreensaver.IsEnabled = false;
                sliderTimeout.IsEnabled = false;
                _loadingScreensaverSettings = false;
                return;
            }

            if (mgr.IsEnabled)
            {
                txtScreensaverStatus.Text = "enabled";
                btnSetScreensaver.IsEnabled = false;
                btnRemoveScreensaver.IsEnabled = true;
                // Setting the slider raises sliderTimeout_ValueChanged, which doesn't check
                // _loadingScreensaverSettings, so it saves the same timeout back and passes it to
                // UpdateTimeout.
                sliderTimeout.Value = mgr.TimeoutMinutes;
            }
            else
            {
                txtScreensaverStatus.Text = "disabled";
                btnSetScreensaver.IsEnabled = true;
                btnRemoveScreensaver.IsEnabled = false;
                int savedTimeout = App.GetInstallationSettingInt("ScreensaverTimeout", 10);
                sliderTimeout.Value = savedTimeout;
            }

            btnStartScreensaver.IsEnabled = true;
            sliderTimeout.IsEnabled = true;

            // Load panel config checkboxes
            chkScreensaverTime.IsChecked = mgr.ShowTime;
            chkScreensaverNews.IsChecked = mgr.ShowNews;
            chkScreensaverWeather.IsChecked = mgr.ShowWeather;
            chkScreensaverStatus.IsChecked = mgr.ShowStatus;

            // Rebuilt on every load, so the provider list matches the manager each time the tab
            // opens.
            LoadDataListCheckboxes();
            // Cleared last so none of the assignments above reach the panel checkbox handler.
            _loadingScreensaverSettings = false;
        }

        /// <summary>
        /// Saves enabled and the slider's whole-minute timeout, starts the manager with it and
        /// swaps the Set and Remove buttons; the slider value is truncated, e.g. 7.8 becomes 7.
        /// </summary>
        private void btnSetScreensaver_Click(object sender, RoutedEventArgs e)
        {
            int minutes = (int)sliderTimeout.Value;
            App.SaveInstallationSetting("ScreensaverEnabled", true);
            App.SaveInstallationSetting("ScreensaverTimeout", minutes);

            App.ScreensaverManager.Start(minutes);

            txtScreensaverStatus.Text = "enabled";
            btnSetScreensaver.IsEnabled = false;
            btnRemoveScreensaver.IsEnabled = true;
        }

        /// <summary>
        /// Saves disabled and stops the manager; the stored timeout stays for the next time it is
        /// enabled.
        /// </summary>
        private void btnRemoveScreensaver_Click(object sender, RoutedEventArgs e)
        {
            App.SaveInstallationSetting("ScreensaverEnabled", false);

            App.ScreensaverManager.Stop();

            txtScreensaverStatus.Text = "disabled";
            btnSetScreensaver.IsEnabled = true;
            btnRemoveScreensaver.IsEnabled = false;
        }

        private void btnStartScreensaver_Click(object sender, RoutedEventArgs e)
        {
            App.ScreensaverManager.LaunchTest();
        }

        /// <summary>
        /// txtTimeoutValue is null when the slider's initial value raises this during
        /// InitializeComponent, before the text block exists; after that each change is saved and
        /// pushed to the manager at once.
        /// </summary>
        private void sliderTimeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (txtTimeoutValue == null) return;
            int minutes = (int)sliderTimeout.Value;
            txtTimeoutValue.Text = minutes.ToString();
            App.SaveInstallationSetting("ScreensaverTimeout", minutes);
            App.ScreensaverManager.UpdateTimeout(minutes);
        }

        /// <summary>
        /// Writes all four panel flags to the manager and to settings on any single change. The
        /// null checks cover events raised while InitializeComponent is still creating the
        /// checkboxes.
        /// </summary>
        private void chkScreensaverPanel_Changed(object sender, RoutedEventArgs e)
        {
            if (_loadingScreensaverSettings) return;
            if (App.ScreensaverManager == null) return;
            if (chkScreensaverTime == null || chkScreensaverNews == null || chkScreensaverWeather == null || chkScreensaverStatus == null)
                return;
            var mgr = App.ScreensaverManager;
            mgr.ShowTime = chkScreensaverTime.IsChecked ?? false;
            mgr.ShowNews = chkScreensaverNews.IsChecked ?? false;
            mgr.ShowWeather = chkScreensaverWeather.IsChecked ?? false;
            mgr.ShowStatus = chkScreensaverStatus.IsChecked ?? false;

            App.SaveInstallationSetting("ScreensaverShowTime", mgr.ShowTime);
            App.SaveInstallationSetting("ScreensaverShowNews", mgr.ShowNews);
            App.SaveInstallationSetting("ScreensaverShowWeather", mgr.ShowWeather);
            App.SaveInstallationSetting("ScreensaverShowStatus", mgr.ShowStatus);
        }

        /// <summary>
        /// Replaces the list with one checkbox per provider, checked from IsListEnabled and tagged
        /// with the provider Id. IsChecked is set before the handlers are attached, so building the
        /// list saves nothing.
        /// </summary>
        private void LoadDataListCheckboxes()
        {
            if (stkDataListCheckboxes == null) return;
            stkDataListCheckboxes.Children.Clear();

            var mgr = App.ScreensaverManager;
            if (mgr == null) return;

            foreach (var provider in mgr.Providers)
            {
                var cb = new CheckBox
                {
                    Content = provider.DisplayName,
                    Width = 300,
                    Margin = new Thickness(5),
                    IsChecked = mgr.IsListEnabled(provider.Id),
                    Tag = provider.Id
                };
                cb.Checked += chkDataList_Changed;
                cb.Unchecked += chkDataList_Changed;
                stkDataListCheckboxes.Children.Add(cb);
            }
        }

        /// <summary>
        /// Saves one provider's enabled state, keyed by the Id held in the checkbox Tag.
        /// </summary>
        private void chkDataList_Changed(object sender, RoutedEventArgs e)
        {
            if (_loadingScreensaverSettings) return;
            if (App.ScreensaverManager == null) return;
            var cb = sender as CheckBox;
            if (cb?.Tag == null) return;

            string providerId = cb.Tag.ToString();
            bool enabled = cb.IsChecked ?? false;
            App.ScreensaverManager.SetListEnabled(providerId, enabled);
        }

        // ==================== Theme Tab ====================

        private void ClearLiveResourceOverrides()
        {
            // Keys the theme code writes directly into application resources. Direct entries take
            // precedence over merged dictionaries, so removing them lets the theme files' values
            // show again.
            string[] seededKeys =
            {
                "BaseBackgroundColor", "BaseForegroundColor", "AccentColor",
                "IsDarkTheme", "BaseForeground", "BaseBackground", "Accent",
                "ThemeButtonBackground", "BK"
            };
            foreach (string key in seededKeys)
                Application.Current.Resources.Remove(key);
        }

        /// <summary>
        /// Initialises the theme editor: #183466 unless a parseable ThemeColor is saved, in which
        /// case ThemeIsDark is read too, with text colour set opposite to the mode. It then fills
        /// the controls, applies the theme live and loads the fonts, with _suppressColorChanged set
        /// so TextChanged doesn't apply or save a second time.
        /// </summary>
        public void LoadEditorFromTheme()
        {
            _suppressColorChanged = true;
            try
            {
                string strThemeName = App.Theme;

                _origThemeName = strThemeName;

                // Check for user-saved theme color preference first
                Color themeColor = (Color)ColorConverter.ConvertFromString("#183466");
                bool isDark = false;

                string savedColor = App.GetUserSetting("ThemeColor", "");
                if (!string.IsNullOrEmpty(savedColor) && TryParseHexColor(savedColor, out Color parsedSavedColor))
                {
                    themeColor = parsedSavedColor;
                    isDark = App.GetUserSettingBool("ThemeIsDark", false);
                }

                _isDarkMode = isDark;
                _isDarkText = !isDark; // dark mode has white text; light mode black

                // Writing the text raises TextChanged, which returns at once because of the flag;
                // the steps it would have done follow by hand.
                txtThemeColor.Text = ColorToHex(themeColor);
                swatchThemeColor.Background = new SolidColorBrush(themeColor);
                UpdateSlidersFromColor(themeColor);
                UpdateDarkLightButtons();

                // Applied explicitly because TextChanged is suppressed, which also rewrites the
                // live resources when the editor loads.
                ApplyLiveThemeChange();
                RefreshThemeDebugPanel();
                PopulateFontComboBox();
            }
            finally
            {
                // finally clears the flag even if applying throws; left set, every later colour
                // edit would be ignored.
                _suppressColorChanged = false;
            }
        }

        /// <summary>
        /// Lists current values of known theme keys for the debug view: colours with a swatch, the
        /// IsDarkTheme flag, and brushes described by colour or gradient kind plus where the key
        /// was found. Missing keys are skipped; a value of an unexpected type ends the scan, and
        /// the error is logged.
        /// </summary>
        private void RefreshThemeDebugPanel()
        {
            try
            {
                var resources = new List<ThemeDebugEntry>();

                string[] colorKeys = new[]
                {
                    "BaseBackgroundColor", "BaseForegroundColor", "AccentColor",
                    "TextColor", "TabBaseBackgroundColor", "TabBaseForegroundColor"
                };
                string[] brushKeys = new[]
                {
                    "BaseBackground", "BaseForeground", "TextForeground", "Accent",
                    "ThemeButtonBackground", "FolderItemBorderBackground",
                    "FolderItemBackground", "SelectedContactBorderBackground",
                    "ContactTabBorderBackground", "ContactTabForeground",
                    "ContactTabBorderBrush", "PageBackground",
                    "FilterDropDownBorderBrush",
                    "OpenWindowItemBackground", "OpenWindowItemBorderBrush"
                };
                string[] boolKeys = new[] { "IsDarkTheme" };

                foreach (string key in colorKeys)
                {
                    if (Application.Current.Resources.Contains(key))
                    {
                        // The cast throws if the resource is not a Color; the catch below logs it.
                        var color = (Color)Application.Current.Resources[key];
                        resources.Add(new ThemeDebugEntry { Key = key, Value = color.ToString(), Swatch = new SolidColorBrush(color), Source = GetResourceSource(key) });
                    }
                }
                foreach (string key in boolKeys)
                {
                    if (Application.Current.Resources.Contains(key))
                    {
                        object val = Application.Current.Resources[key];
                        resources.Add(new ThemeDebugEntry { Key = key, Value = val.ToString(), Swatch = System.Windows.Media.Brushes.Transparent, Source = GetResourceSource(key) });
                    }
                }
                foreach (string key in brushKeys)
                {
                    if (Application.Current.Resources.Contains(key))
                    {
                        // A value that is not a brush gives the type text "null" with a
                        // transparent swatch.
                        var obj = Application.Current.Resources[key] as System.Windows.Media.Brush;
                        string type = "null";
                        System.Windows.Media.Brush swatch = System.Windows.Media.Brushes.Transparent;
                        if (obj is SolidColorBrush scb) { type = scb.Color.ToString(); swatch = scb; }
                        else if (obj is LinearGradientBrush lgb) { type = "LinearGradient"; swatch = lgb; }
                        else if (obj is RadialGradientBrush rgb) { type = "RadialGradient"; swatch = rgb; }
                        resources.Add(new ThemeDebugEntry { Key = key, Value = type + " [" + GetResourceSource(key) + "]", Swatch = swatch });
                    }
                }

                themeDebugList.ItemsSource = resources;
            }
            catch (Exception ex)
            {
                App.LogEvent("ThemeDebug error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns "missing" when the application resources don't report the key, "merged" when a
        /// top-level merged dictionary has it, otherwise "direct". Nested merged dictionaries are
        /// not searched, so their keys read as direct.
        /// </summary>
        private string GetResourceSource(string key)
        {
            if (Application.Current.Resources.Contains(key))
            {
                foreach (ResourceDictionary rd in Application.Current.Resources.MergedDictionaries)
                {
                    if (rd.Contains(key)) return "merged";
                }
                return "direct";
            }
            return "missing";
        }

        /// <summary>
        /// Saves the current theme color and dark/light mode to user settings
        /// so the selection persists across app restarts.
        /// </summary>
        private void SaveThemeToUserSettings()
        {
            // Nothing is saved unless the box holds a parseable colour; it is stored without alpha
            // as #RRGGBB.
            if (TryParseHexColor(txtThemeColor.Text, out Color color))
            {
                App.SaveUserSetting("ThemeColor", ColorToHex(color));
                App.SaveUserSetting("ThemeIsDark", _isDarkMode);
            }
        }

        /// <summary>
        /// Highlights whichever mode button is active with full opacity, a thick blue border and a
        /// faint blue tint, and dims the other to 0.4 with a thin grey border. Template parts are
        /// looked up by name and skipped when absent, as before the templates are applied.
        /// </summary>
        private void UpdateDarkLightButtons()
        {
            if (btnDarkMode == null || btnLightMode == null) return;

            var darkBorder = btnDarkMode.Template?.FindName("DarkBorder", btnDarkMode) as Border;
            var darkHighlight = btnDarkMode.Template?.FindName("DarkHighlight", btnDarkMode) as Border;
            var lightBorder = btnLightMode.Template?.FindName("LightBorder", btnLightMode) as Border;
            var lightHighlight = btnLightMode.Template?.FindName("LightHighlight", btnLightMode) as Border;

            if (_isDarkMode)
            {
                btnDarkMode.Opacity = 1.0;
                btnLightMode.Opacity = 0.4;
                if (darkBorder != null)
                {
                    darkBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(102, 187, 255));
                    darkBorder.BorderThickness = new Thickness(3);
                }
                if (darkHighlight != null)
                    darkHighlight.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x66, 0xBB, 0xFF));
                if (lightBorder != null)
                {
                    lightBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(204, 204, 204));
                    lightBorder.BorderThickness = new Thickness(1);
                }
                if (lightHighlight != null)
                    lightHighlight.Background = Brushes.Transparent;
            }
            else
            {
                btnLightMode.Opacity = 1.0;
                btnDarkMode.Opacity = 0.4;
                if (lightBorder != null)
                {
                    lightBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 153, 255));
                    lightBorder.BorderThickness = new Thickness(3);
                }
                if (lightHighlight != null)
                    lightHighlight.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x33, 0x99, 0xFF));
                if (darkBorder != null)
                {
                    darkBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(68, 68, 68));
                    darkBorder.BorderThickness = new Thickness(1);
                }
                if (darkHighlight != null)
                    darkHighlight.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Returns the text between a key's opening tag and the next '&lt;': for &lt;Color
        /// x:Key="AccentColor"&gt;#183466&lt;/Color&gt; and key AccentColor it gives #183466. The
        /// key attribute must end the tag directly. Black is returned when the marker, the next
        /// '&lt;' or the parse is missing.
        /// </summary>
        private Color ParseColorFromXaml(string xaml, string key)
        {
            string marker = "x:Key=\"" + key + "\">";
            int idx = xaml.IndexOf(marker);
            if (idx < 0) return Colors.Black;
            idx += marker.Length;
            int end = xaml.IndexOf('<', idx);
            if (end < 0) return Colors.Black;
            string hex = xaml.Substring(idx, end - idx).Trim();
            try { return (Color)ColorConverter.ConvertFromString(hex); }
            catch { return Colors.Black; }
        }

        /// <summary>
        /// Drops alpha: RGB 24, 52, 102 gives "#183466".
        /// </summary>
        private string ColorToHex(Color c)
        {
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }

        /// <summary>
        /// Accepts anything ColorConverter does, named colours like Red and #AARRGGBB included; on
        /// failure returns false with color left black.
        /// </summary>
        private bool TryParseHexColor(string text, out Color color)
        {
            color = Colors.Black;
            if (string.IsNullOrEmpty(text)) return false;
            try
            {
                color = (Color)ColorConverter.ConvertFromString(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The accent is the theme colour itself. Dark mode darkens it to a quarter, e.g. #183466
        /// becomes #060D19; light mode uses white. The foreground comes from _isDarkText, not from
        /// isDark.
        /// </summary>
        private void DeriveColors(Color themeColor, bool isDark, out Color bgColor, out Color fgColor, out Color accentColor)
        {
            accentColor = themeColor;
            if (isDark)
            {
                // Dark mode: background is a dark version of the theme color
                bgColor = DarkenColor(themeColor, 0.25);
            }
            else
            {
                // Light mode: background is white (fixed)
                bgColor = Colors.White;
            }
            // Foreground matches text dark/light choice, independent of dark/light mode
            fgColor = _isDarkText ? Colors.Black : Colors.White;
        }

        /// <summary>
        /// Colour changes from the sliders, the colour dialog and the reset buttons all set the
        /// text box and land here. A valid colour updates the swatch and sliders, applies live and
        /// saves; invalid non-empty text shows the reset button and changes nothing else.
        /// </summary>
        private void ThemeColor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressColorChanged) return;

            if (TryParseHexColor(txtThemeColor.Text, out Color color))
            {
                if (btnColorReset != null) btnColorReset.Visibility = Visibility.Collapsed;
                swatchThemeColor.Background = new SolidColorBrush(color);
                // Sync sliders
                UpdateSlidersFromColor(color);
                ApplyLiveThemeChange();
                SaveThemeToUserSettings();
            }
            else
            {
                if (btnColorReset != null && !string.IsNullOrEmpty(txtThemeColor.Text))
                    btnColorReset.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds #RRGGBB from the three sliders and writes it to the text box; values are
        /// truncated to bytes, e.g. 127.9 becomes 127.
        /// </summary>
        private void RgbSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressColorChanged || _suppressSliderChanged) return;
            if (sliderR == null || sliderG == null || sliderB == null) return;

            byte r = (byte)sliderR.Value;
            byte g = (byte)sliderG.Value;
            byte b = (byte)sliderB.Value;

            if (txtSliderR != null) txtSliderR.Text = r.ToString();
            if (txtSliderG != null) txtSliderG.Text = g.ToString();
            if (txtSliderB != null) txtSliderB.Text = b.ToString();

            string hex = $"#{r:X2}{g:X2}{b:X2}";
            txtThemeColor.Text = hex;
            // TextChanged will fire and handle the preview + save
        }

        /// <summary>
        /// Moves the sliders and labels to a colour. Without _suppressSliderChanged, each slider
        /// move would write the text box at once and send a partly updated colour through
        /// TextChanged.
        /// </summary>
        private void UpdateSlidersFromColor(Color c)
        {
            _suppressSliderChanged = true;
            try
            {
                if (sliderR != null) sliderR.Value = c.R;
                if (sliderG != null) sliderG.Value = c.G;
                if (sliderB != null) sliderB.Value = c.B;
                if (txtSliderR != null) txtSliderR.Text = c.R.ToString();
                if (txtSliderG != null) txtSliderG.Text = c.G.ToString();
                if (txtSliderB != null) txtSliderB.Text = c.B.ToString();
            }
            finally
            {
                _suppressSliderChanged = false;
            }
        }

        /// <summary>
        /// Opens the WinForms colour dialog pre-set to the current colour; OK writes #RRGGBB to the
        /// text box, which applies and saves through TextChanged.
        /// </summary>
        private void ThemeColorSwatch_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var dlg = new System.Windows.Forms.ColorDialog();
            dlg.FullOpen = true;

            // Pre-select current color
            if (TryParseHexColor(txtThemeColor.Text, out Color current))
            {
                dlg.Color = System.Drawing.Color.FromArgb(current.R, current.G, current.B);
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtThemeColor.Text = $"#{dlg.Color.R:X2}{dlg.Color.G:X2}{dlg.Color.B:X2}";
            }
        }

        private void ColorReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset to default midnight blue theme
            _isDarkMode = false;
            // The flags and button visuals are set before the text so the TextChanged it raises
            // applies and saves light mode.
            _isDarkText = true;
            UpdateDarkLightButtons();
            txtThemeColor.Text = "#183466";
        }

        /// <summary>
        /// Resets the theme editor to default midnight blue colors and applies live.
        /// </summary>
        private void ResetToDefaultTheme_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as ColorReset_Click.
            _isDarkMode = false;
            _isDarkText = true;
            UpdateDarkLightButtons();
            txtThemeColor.Text = "#183466";
        }

        /// <summary>
        /// Derives background, foreground and accent from the text box colour and the two mode
        /// flags, and writes them, with brushes built from them, straight into
        /// Application.Current.Resources, where direct entries override the merged theme
        /// dictionaries and DynamicResource users update at once. It also repaints the main window
        /// and welcome page, the email page, the HTML email theme and the app font. Unparseable
        /// text changes nothing.
        /// </summary>
        private void ApplyLiveThemeChange()
        {
            if (!TryParseHexColor(txtThemeColor.Text, out Color themeColor))
                return;

            DeriveColors(themeColor, _isDarkMode, out Color bgColor, out Color fgColor, out Color accentColor);

            Application.Current.Resources["BaseBackgroundColor"] = bgColor;
            Application.Current.Resources["BaseForegroundColor"] = fgColor;
            Application.Current.Resources["AccentColor"] = accentColor;
            Application.Current.Resources["IsDarkTheme"] = _isDarkMode;

            // Update BaseForeground and TextColor — overrides theme file, used by TextForeground
            Application.Current.Resources["BaseForeground"] = new SolidColorBrush(fgColor);
            // TextColor follows _isDarkText, the same choice DeriveColors makes for fgColor, so
            // BaseForeground and TextForeground carry the same colour.
            Color textColor = _isDarkText ? Colors.Black : Colors.White;
            Application.Current.Resources["TextColor"] = textColor;
            Application.Current.Resources["TextForeground"] = new SolidColorBrush(textColor);

            // Update derived brushes
            if (_isDarkMode)
            {
                // The dark gradient runs top to bottom from the background at 70% through the
                // background itself at the middle to 40% at the bottom; for #183466 that is
                // #040911, #060D19, #02050A.
                var bgBrush = new LinearGradientBrush();
                bgBrush.StartPoint = new Point(0, 0);
                bgBrush.EndPoint = new Point(0, 1);
                bgBrush.GradientStops.Add(new GradientStop(DarkenColor(bgColor, 0.7), 0));
                bgBrush.GradientStops.Add(new GradientStop(bgColor, 0.5));
                bgBrush.GradientStops.Add(new GradientStop(DarkenColor(bgColor, 0.4), 1));
                Application.Current.Resources["BaseBackground"] = bgBrush;
            }
            else
            {
                // A single stop paints one solid colour, which is white in light mode.
                var bgBrush = new LinearGradientBrush();
                bgBrush.StartPoint = new Point(0, 0);
                bgBrush.EndPoint = new Point(0, 1);
                bgBrush.GradientStops.Add(new GradientStop(bgColor, 0.5));
                Application.Current.Resources["BaseBackground"] = bgBrush;
            }

            // Accent at offset 0 and a 30% darkened accent at offset 2; that stop lies beyond the
            // brush edge at 1, so the rim blends only about halfway toward the dark colour.
            var accentBrush = new RadialGradientBrush();
            accentBrush.GradientStops.Add(new GradientStop(DarkenColor(accentColor, 0.3), 2));
            accentBrush.GradientStops.Add(new GradientStop(accentColor, 0));
            Application.Current.Resources["Accent"] = accentBrush;
            Application.Current.Resources["ThemeButtonBackground"] = accentBrush;

            // BK blends from the accent at the centre to the background at the edge.
            var bkBrush = new RadialGradientBrush();
            bkBrush.GradientStops.Add(new GradientStop(accentColor, 0));
            bkBrush.GradientStops.Add(new GradientStop(bgColor, 1));
            Application.Current.Resources["BK"] = bkBrush;

            // Browser-specific resources
            // Dark mode → black browser surfaces; Light mode → white browser surfaces
            if (_isDarkMode)
            {
                // Browser and list colours depend only on the mode, apart from the selected
                // browser tab, which takes the accent.
                Application.Current.Resources["BrowserBackgroundColor"] = Colors.Black;
                Application.Current.Resources["BrowserToolbarIconColor"] = Colors.White;
                Application.Current.Resources["BrowserBackground"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["BrowserToolbarIconBrush"] = new SolidColorBrush(Colors.White);
                Application.Current.Resources["BrowserTabBackground"] = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
                Application.Current.Resources["BrowserTabSelectedBackground"] = new SolidColorBrush(accentColor);
                Application.Current.Resources["BrowserTabText"] = new SolidColorBrush(Colors.White);
                Application.Current.Resources["BrowserTabBorder"] = new SolidColorBrush(Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF));
                Application.Current.Resources["BrowserTabPanelBackground"] = new SolidColorBrush(Colors.Black);
                // Email tab colors — dark: alternating dark grays and white text
                Application.Current.Resources["ListAlternateBackground"] = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
                Application.Current.Resources["ListSectionBorder"] = new SolidColorBrush(Color.FromArgb(0x50, 0xFF, 0xFF, 0xFF));
            }
            else
            {
                Application.Current.Resources["BrowserBackgroundColor"] = Colors.White;
                Application.Current.Resources["BrowserToolbarIconColor"] = Colors.Black;
                Application.Current.Resources["BrowserBackground"] = new SolidColorBrush(Colors.White);
                Application.Current.Resources["BrowserToolbarIconBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["BrowserTabBackground"] = new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD));
                Application.Current.Resources["BrowserTabSelectedBackground"] = new SolidColorBrush(accentColor);
                Application.Current.Resources["BrowserTabText"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["BrowserTabBorder"] = new SolidColorBrush(Color.FromArgb(0x22, 0x00, 0x00, 0x00));
                Application.Current.Resources["BrowserTabPanelBackground"] = new SolidColorBrush(Colors.White);
                // Email tab colors — light: alternating grays and black text
                Application.Current.Resources["ListAlternateBackground"] = new SolidColorBrush(Color.FromArgb(0x14, 0x00, 0x00, 0x00));
                Application.Current.Resources["ListSectionBorder"] = new SolidColorBrush(Color.FromArgb(0x30, 0x00, 0x00, 0x00));
            }

            // Refresh the window background and foreground brush assignments
            Brush bg = Application.Current.Resources["BaseBackground"] as Brush;

            Brush txt = Application.Current.Resources["TextForeground"] as Brush;
            if (txt == null)
                txt = _isDarkText ? Brushes.Black : Brushes.White;

            if (App.MainAppWindow != null)
            {
                App.MainAppWindow.Background = bg ?? (_isDarkMode ? Brushes.Black : Brushes.White);
                App.MainAppWindow.Foreground = txt;
            }
            if (App.WelcomePage != null)
            {
                App.WelcomePage.Background = bg ?? (_isDarkMode ? Brushes.Black : Brushes.White);
                App.WelcomePage.Foreground = txt;
            }

            // Refresh email page colors if it exists
            if (App.EmailMasterPage != null)
            {
                // The email page refreshes its own colours from the resources just written.
                App.EmailMasterPage.ApplyEmailTheme();
            }

            // Update active HTML template so newly-rendered emails use current theme colors
            HtmlThemeInfo.Current = HtmlThemeInfo.CreateFromColors(
                _isDarkMode,
                HtmlThemeInfo.ColorToHex(bgColor.R, bgColor.G, bgColor.B),
                HtmlThemeInfo.ColorToHex(textColor.R, textColor.G, textColor.B),
                HtmlThemeInfo.ColorToHex(accentColor.R, accentColor.G, accentColor.B));

            // Update font if one is set in user theme
            Object fontObj = Application.Current.Resources["AppFontFamily"];
            // AppFontFamily is set by ApplyFont; when it is absent or not a FontFamily the window
            // font is left as it is.
            if (fontObj is FontFamily font && App.MainAppWindow != null)
            {
                App.MainAppWindow.FontFamily = font;
            }

            RefreshThemeDebugPanel();
        }

        /// <summary>
        /// Scales each channel toward black by factor and truncates: (24,52,102) at 0.3 gives
        /// (7,15,30). Color.FromRgb makes the result opaque.
        /// </summary>
        private Color DarkenColor(Color c, double factor = 0.3)
        {
            return Color.FromRgb(
                (byte)(c.R * factor),
                (byte)(c.G * factor),
                (byte)(c.B * factor));
        }

        /// <summary>
        /// Ignored while the editor is loading or already dark; otherwise switches to white text,
        /// repaints and saves.
        /// </summary>
        private void DarkMode_Click(object sender, RoutedEventArgs e)
        {
            if (_suppressColorChanged) return;
            if (_isDarkMode) return; // already dark
            _isDarkMode = true;
            _isDarkText = false;
            UpdateDarkLightButtons();
            ApplyLiveThemeChange();
            SaveThemeToUserSettings();
        }

        private void LightMode_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of DarkMode_Click: ignored while loading or already light, otherwise black
            // text, repaint and save.
            if (_suppressColorChanged) return;
            if (!_isDarkMode) return; // already light
            _isDarkMode = false;
            _isDarkText = true;
            UpdateDarkLightButtons();
            ApplyLiveThemeChange();
            SaveThemeToUserSettings();
        }

        /// <summary>
        /// Toggles the attached main window's background between dark and light themes.
        /// </summary>
        public void ToggleDarkLightMode()
        {
            // Flips both flags together, keeping the text colour opposite to the mode, and always
            // applies and saves, unlike the buttons, which ignore a click for the mode already
            // active.
            if (_isDarkMode) { _isDarkMode = false; _isDarkText = true; }
            else { _isDarkMode = true; _isDarkText = false; }
            UpdateDarkLightButtons();
            ApplyLiveThemeChange();
            SaveThemeToUserSettings();
        }

        /// <summary>
        /// Applies a preset from the button Tag, e.g. "#183466|dark" sets that colour in dark mode;
        /// any second part other than "dark" means light. A Tag with fewer than two parts is
        /// ignored.
        /// </summary>
        private void PresetTheme_Click(object sender, RoutedEventArgs e)
        {
            if (_suppressColorChanged) return;
            var btn = sender as Button;
            if (btn?.Tag == null) return;

            // Tag is "HexColor|dark" or "HexColor|light"
            string[] parts = btn.Tag.ToString().Split('|');
            if (parts.Length < 2) return;

            string hex = parts[0];
            bool dark = parts[1] == "dark";
            _isDarkMode = dark;
            _isDarkText = !dark; // dark mode = white text; light mode = black text

            // The text is written with TextChanged suppressed, so the new flags and colour are
            // applied once, by the explicit calls below, not by the handler.
            _suppressColorChanged = true;
            try
            {
                txtThemeColor.Text = hex;
            }
            finally
            {
                _suppressColorChanged = false;
            }
            // Swatch and sliders are updated by hand because TextChanged was suppressed.
            swatchThemeColor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            UpdateSlidersFromColor((Color)ColorConverter.ConvertFromString(hex));
            UpdateDarkLightButtons();
            ApplyLiveThemeChange();
            SaveThemeToUserSettings();
        }

        /// <summary>
        /// Fills the list with each font drawn in its own face at size 18 and selects the saved
        /// ThemeFont. The default is Segoe UI Light; a saved font not in AvailableFonts leaves
        /// index 0, Segoe UI.
        /// </summary>
        public void PopulateFontComboBox()
        {
            if (cboFonts == null) return;
            _suppressFontChanged = true;
            try
            {
                cboFonts.Items.Clear();
                string currentFont = App.GetUserSetting("ThemeFont") ?? "Segoe UI Light";
                int selectedIndex = 0;

                for (int i = 0; i < AvailableFonts.Length; i++)
                {
                    string fontName = AvailableFonts[i];
                    var item = new ComboBoxItem
                    {
                        Content = fontName,
                        FontFamily = new FontFamily(fontName),
                        FontSize = 18,
                        Tag = fontName
                    };
                    cboFonts.Items.Add(item);
                    if (string.Equals(fontName, currentFont, StringComparison.OrdinalIgnoreCase))
                        selectedIndex = i;
                }
                // Setting the index raises SelectionChanged, which returns because
                // _suppressFontChanged is still set.
                cboFonts.SelectedIndex = selectedIndex;
            }
            finally
            {
                _suppressFontChanged = false;
            }
        }

        /// <summary>
        /// Applies and saves the chosen font; skipped while the list is rebuilt and for items
        /// without a Tag.
        /// </summary>
        private void CboFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressFontChanged) return;
            var item = cboFonts?.SelectedItem as ComboBoxItem;
            if (item == null) return;
            string fontName = item.Tag?.ToString();
            if (string.IsNullOrEmpty(fontName)) return;

            ApplyFont(fontName);
            App.SaveUserSetting("ThemeFont", fontName);
        }

        /// <summary>
        /// Stores the family as the AppFontFamily resource, which ApplyLiveThemeChange reapplies
        /// after later colour changes, and sets it on the main window now.
        /// </summary>
        private void ApplyFont(string fontName)
        {
            var fam = new FontFamily(fontName);
            Application.Current.Resources["AppFontFamily"] = fam;
            if (App.MainAppWindow != null)
                App.MainAppWindow.FontFamily = fam;
        }

        /// <summary>
        /// Builds the text of a Backgrounds.xaml resource dictionary: the three colours,
        /// IsDarkTheme and TextColor as values, a BaseBackground gradient matching the live one,
        /// foreground brushes bound to TextColor, and the Accent radial brush. The gradient's
        /// middle stop and the foreground brushes use DynamicResource, so they follow later changes
        /// to those keys.
        /// </summary>
        private string GenerateBackgroundsXaml(string themeName, Color bgColor, Color fgColor, Color accentColor, bool isDark)
        {
            string bgHex = ColorToHex(bgColor);
            string fgHex = ColorToHex(fgColor);
            string accentHex = ColorToHex(accentColor);
            string isDarkStr = isDark ? "True" : "False";
            var accentDark = DarkenColor(accentColor, 0.3);
            string accentDarkHex = ColorToHex(accentDark);

            string gradientStops;
            // Dark stops match ApplyLiveThemeChange: 70% at the top, the BaseBackgroundColor
            // resource at the middle, 40% at the bottom.
            if (isDark)
            {
                Color darkEnd = DarkenColor(bgColor, 0.7);
                Color darkMid = DarkenColor(bgColor, 0.4);
                gradientStops =
                    "        <GradientStop Offset=\"0\" Color=\"" + ColorToHex(darkEnd) + "\"/>\n" +
                    "        <GradientStop Offset=\".5\" Color=\"{DynamicResource BaseBackgroundColor}\"/>\n" +
                    "        <GradientStop Offset=\"1\" Color=\"" + ColorToHex(darkMid) + "\"/>";
            }
            else
            {
                gradientStops = "        <GradientStop Offset=\".5\" Color=\"{DynamicResource BaseBackgroundColor}\"/>";
            }

            // The named colours Black and White are valid XAML Color values.
            string textColor = _isDarkText ? "Black" : "White";

            // The theme name goes into an XML comment at the top so the written file shows which
            // theme it belongs to.
            return "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n" +
                   "                    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\r\n" +
                   "                    xmlns:System=\"clr-namespace:System;assembly=mscorlib\">\r\n" +
                   "    <!--" + themeName + " \\ Backgrounds.xaml-->\r\n\r\n" +
                   "    <Color x:Key=\"BaseBackgroundColor\">" + bgHex + "</Color>\r\n" +
                   "    <Color x:Key=\"BaseForegroundColor\">" + fgHex + "</Color>\r\n" +
                   "    <Color x:Key=\"AccentColor\">" + accentHex + "</Color>\r\n" +
                   "    <System:Boolean x:Key=\"IsDarkTheme\">" + isDarkStr + "</System:Boolean>\r\n" +
                   "    <Color x:Key=\"TextColor\">" + textColor + "</Color>\r\n\r\n" +
                   "    <LinearGradientBrush x:Key=\"BaseBackground\" StartPoint=\"0,0\" EndPoint=\"0,1\">\r\n" +
                   gradientStops + "\r\n" +
                   "    </LinearGradientBrush>\r\n\r\n" +
                   "    <SolidColorBrush x:Key=\"BaseForeground\" Color=\"{DynamicResource TextColor}\"/>\r\n" +
                   "    <SolidColorBrush x:Key=\"TextForeground\" Color=\"{DynamicResource TextColor}\"/>\r\n\r\n" +
                   "    <RadialGradientBrush x:Key=\"Accent\">\r\n        <GradientStop Color=\"" + accentDarkHex + "\" Offset=\"2\"/>\r\n        <GradientStop Color=\"{DynamicResource AccentColor}\"/>\r\n    </RadialGradientBrush>\r\n\r\n" +
                   "</ResourceDictionary>\r\n";
        }
    }
}
