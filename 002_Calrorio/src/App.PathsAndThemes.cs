using Microsoft.Shell;
using TelmeTo;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Mitaren;
using Windows.Storage;
using Calrorio.Properties;
using static Calrorio.VoiceRecorder;
using static Calrorio.WelcomePage;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        #region capturing codecs
        public static string GetInstalledCodecs()
        {
            System.Drawing.Imaging.ImageCodecInfo[] CodecInfo;
            CodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            int Number = CodecInfo.GetLength(0);
            int i = 0;
            string s = "Installed codecs:\r\n";
            if (Number > 0)
            {
                string[] Codecs = new string[Number * 10];
                for (i = 0; i <= Number - 1; i++)
                {
                    Codecs[i * 10] = "Codec Name = " + CodecInfo[i].CodecName;
                    Codecs[(i * 10) + 1] = "Class ID = " + CodecInfo[i].Clsid.ToString();
                    Codecs[(i * 10) + 2] = "DLL Name = " + CodecInfo[i].DllName;
                    Codecs[(i * 10) + 3] = "Filename Ext. = " + CodecInfo[i].FilenameExtension;
                    Codecs[(i * 10) + 4] = "Flags = " + CodecInfo[i].Flags.ToString();
                    Codecs[(i * 10) + 5] = "Format Descrip. = " + CodecInfo[i].FormatDescription;
                    Codecs[(i * 10) + 6] = "Format ID = " + CodecInfo[i].FormatID.ToString();
                    Codecs[(i * 10) + 7] = "MimeType = " + CodecInfo[i].MimeType;
                    Codecs[(i * 10) + 8] = "Version = " + CodecInfo[i].Version.ToString();
                    Codecs[(i * 10) + 9] = " ";

                }
                int length = Codecs.GetLength(0);
                for (i = 0; i <= length - 1; i++)
                {
                    s = s + Codecs[i] + CRLF;
                }
            }
            else
            {
                s = s + "No Codecs Found";
            }
            return s;

        }
        #endregion

        public static string BuildInfo
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                String strAppVersion = string.Empty;
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    Deployed = true;
                    Version version = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    IsDesktopVersion = true;
                    strAppVersion = string.Format("desktop version {0}.{1} build: {2} ", version.Major, version.Minor, version.Build);
                    BuildNumber = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.Build;
                }
                else if (assembly != null)
                {
                    strAppVersion = App.GetAppVersion();
                }
                string strType = IsRunningAsUwp() ? "store" : "beta";
                string strDebug = IsDebugRelease ? " debug" : string.Empty;
                return strAppVersion.ToLower() + " (" + strType + strDebug + ")";
            }
        }
        public static bool IsDebugRelease
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public static string AssemblyNameAndVersion
        {
            get
            {
                AssemblyName name = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                Version version = name.Version;
                return string.Format("{0}, Version {1}", name.Name, version.ToString());
            }
        }

        private void EnsureSingleInstance()
        {
            string mutexName = @"Local\Mitaren_SingleInstance_" + System.Environment.UserName;
            bool createdNew;

            _singleInstanceMutex = new Mutex(true, mutexName, out createdNew);

            if (!createdNew)
            {
                this.Shutdown();
            }
        }
        #region microsoft single instance stuff

        public static void SyncMitarenAsFacebookUser()
        {
            StatusPage.Logon(FacebookPage);
        }
       
        public static void CloseApp(bool bPrompt = true)
        {
            LogEvent("CloseApp " + bPrompt.ToString());
            if (MainAppWindow != null)
                MainAppWindow.ShutDown(bPrompt);
            else
            {
                Application.Current.Shutdown();
            }
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            try
            {
                if (MainAppWindow != null && MainAppWindow.IsLoaded)
                {
                    MainAppWindow.Activate();
                    MainAppWindow.Topmost = true;
                    MainAppWindow.Topmost = false;
                    return MessageBox.Show(MainAppWindow, message, caption, button, icon);
                }
                else
                    return MessageBox.Show(message, caption, button, icon);
            }
            catch (Exception ex)
            {
                LogEvent("ShowMessageBox error: " + ex.Message);
                return MessageBox.Show(message, caption, button, icon);
            }
        }
        #endregion

        public Process[] GetProcessList()
        {
            return Process.GetProcesses();
        }
        private static string ReadDataPathFromSettingsFile()
        {
            string strDataDirectory;
            string sLocationPath = App.GetAppDataPath() + _StorageLocationFile;
            if (File.Exists(sLocationPath))
            {
                strDataDirectory = LoadFileIntoString(sLocationPath);
                if (string.IsNullOrEmpty(strDataDirectory))
                    return null;
                if (!Directory.Exists(strDataDirectory))
                    strDataDirectory = null;
            }
            else
                strDataDirectory = null;
            return strDataDirectory;
        }

        public static string GetDropDirectory()
        {
            if (!string.IsNullOrEmpty(SettingsPage.DropDirectory))
                return SettingsPage.DropDirectory;

            try
            {
                string dropFolder = Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path, "Drop");
                if (!Directory.Exists(dropFolder)) Directory.CreateDirectory(dropFolder);
                SettingsPage.DropDirectory = dropFolder;
                return SettingsPage.DropDirectory;
            }
            catch
            {
                SettingsPage.DropDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", "27855Mitaren.Mitaren_1pfpjzkzfcffw", "LocalCache", "Drop");
                return SettingsPage.DropDirectory;
            }
        }
        public static bool IsRunningAsUwp()
        {
            DesktopBridge.Helpers helpers = new DesktopBridge.Helpers();
            return helpers.IsRunningAsUwp();
        }
        public static string GetDataPath()
        {
            if (!string.IsNullOrEmpty(_DataPath))
                return _DataPath;

            if (App.IsRunningAsUwp())
                _DataPath = GetUWPDataPath();
            else
                _DataPath = GetAppDataPath();

            return _DataPath;
        }

        public static bool StartupWizard(StartupWizardWindow.Mode mode = StartupWizardWindow.Mode.FirstRunMessageMode, string param = null, string param2 = null)
        {
            _RootStorageFolder = ReadDataPathFromSettingsFile();
            App.MainAppWindow.Visibility = Visibility.Collapsed;
            if (StartupWizardWindow == null)
            {
                StartupWizardWindow = new StartupWizardWindow(MainAppWindow);
                StartupWizardWindow.IsVisibleChanged += (s, e) => {
                    if (StartupWizardWindow != null && StartupWizardWindow.IsVisible == false)
                    {
                        MainAppWindow.StripMenu.DraftsButton.Visibility = Visibility.Visible;
                        if (MainAppWindow.Visibility != Visibility.Visible)
                        {
                            MainAppWindow.Visibility = Visibility.Visible;
                        }

                        MainAppWindow.Activate();
                        MainAppWindow.Topmost = true;
                        MainAppWindow.Topmost = false;
                        MainAppWindow.Focus();
                    }
                };
            }

            App.MainAppWindow.btnMainLighthouse.Visibility = Visibility.Collapsed;
            App.MainAppWindow.StripMenu.DraftsButton.Visibility = Visibility.Collapsed;
            if (mode != StartupWizardWindow.Mode.FirstRunMessageMode)
                StartupWizardWindow.SetMode(mode, param, param2);

            StartupWizardWindow.Show();

            App.DismissSplashScreen();
            if (StartupWizardWindow.result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(StartupWizardWindow.SelectedPath))
            {
                WriteStringToFile(_RootStorageFolder = StartupWizardWindow.SelectedPath, App.GetAppDataPath() + _StorageLocationFile);
                App.MainAppWindow.Visibility = Visibility.Visible;
                return true;
            }
            else
                return false;
        }
        public static void DeleteAllDataInAppDataFolder()
        {
            string strAppData = App.GetAppDataPath();
            MessageBox.Show("delete all files in " + strAppData + " and restart mitaren", "delete files from previous installation", MessageBoxButton.OK);
            Application.Current.Shutdown();
        }
        public static string PromptForDataPath()
        {

            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            StartupWizardWindow startupWizardWindow = new StartupWizardWindow(App.MainAppWindow);

            startupWizardWindow.Show();
            if (startupWizardWindow.ShowFolderBrowserDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderDialog.SelectedPath = startupWizardWindow.SelectedPath;
                WriteStringToFile(folderDialog.SelectedPath, App.GetAppDataPath() + _StorageLocationFile);
                string mitarenWasMoved = "storage path changed.  the app will restart.  move or delete the files if you wish to retain your settings and files but leave the storagelocation.setting file if it exists";
                MessageBox.Show(folderDialog.SelectedPath, mitarenWasMoved);
                Process.Start(App.GetDataPath());
                System.Threading.Thread.Sleep(1000);
                Process.Start(folderDialog.SelectedPath);
                App.CloseApp(true);
            }
            else
                MessageBox.Show("no change to storage directory", App.GetDataPath());

            startupWizardWindow.Close();
            return null;
        }
        public static string GetAppDataPath()
        {
            if (IsRunningAsUwp())
                return GetUWPDataPath();
          
            CreateDirectoryIfItDoesntExist(App.GetAppDataPath(@"\Local"));
            return CreateDirectoryIfItDoesntExist(App.GetAppDataPath(@"\Local\Mitaren"));
        }

        private static bool FixUWPDataPath()
        {
            string strUWP = SettingsPage.UWPDataPath;
            CreateDirectoryIfItDoesntExist(App.GetAppDataPath() + @"\uwp");
            string sLocationPath = App.GetAppDataPath() + @"\uwp" + _UWPDataPathLocationFile;
            if (string.IsNullOrEmpty(strUWP))
            {
                if (File.Exists(sLocationPath))
                {
                    SettingsPage.UWPDataPath = LoadFileIntoString(sLocationPath);
                    return true;
                }
                else
                    return false;
            }
            else
            {
                WriteStringToFile(strUWP, sLocationPath);
            }
            return false;
        }
        private static string GetUWPDataPath()
        {
            string strUWPDataPath = SettingsPage.GetUWPDataPath();
            if (string.IsNullOrEmpty(strUWPDataPath))
                return null;

            CreateDirectoryIfItDoesntExist(strUWPDataPath);
            return strUWPDataPath;
        }

        private static string GetUWPDataPath(string strAppName)
        {
            string strUWPDataPath = SettingsPage.GetUWPDataPath();
            int lastBackslash = strUWPDataPath.LastIndexOf(@"\");
            strUWPDataPath = strUWPDataPath.Substring(0, lastBackslash);
            if (!Directory.Exists(strUWPDataPath))
                Directory.CreateDirectory(strUWPDataPath);
            return strUWPDataPath + strAppName;
        }

        public static string GetAppDataPath(string strAppName)
        {
            if (!string.IsNullOrEmpty(AppDataPath))
                return AppDataPath;

            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (IsRunningAsUwp())
                strPath = GetUWPDataPath();
            int lastBackslash = strPath.LastIndexOf(@"\");
            strPath = strPath.Substring(0, lastBackslash);

            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);
            return strPath + strAppName;
        }
        public static string GetMitarenDocumentsDirectory()
        {
            return (CreateDirectoryIfItDoesntExist(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Mitaren"));
        }
        public static string GetSavedClipsPath()
        {
            return (CreateDirectoryIfItDoesntExist(GetMitarenDocumentsDirectory() + @"\SavedClips"));
        }
        public static string GetEXEPath()
        {
            Process p = Process.GetCurrentProcess();
            return p.MainModule.FileName;
        }
        public static string GetCredentialsPath(string fileName = null)
        {
            string strPath = GetRootApplicationPath() + @"\Credentials\";
            if (!string.IsNullOrEmpty(fileName))
                strPath += fileName;
            return strPath;
        }
        public static string GetImagePath(string strImageFileName)
        {
            return GetRootApplicationPath() + @"\Images\" + strImageFileName;
        }
        public static string GetPlaylistTemplatesDirectory()
        {
            return (GetRootApplicationPath() + @"\PlayListTemplates");
        }
        public static string GetAppPath()
        {
            return Path.GetDirectoryName(GetEXEPath());
        }

        public static string GetRootSolutionPath()
        {
            string strRootApplicationPath = GetAppPath();
            int nLastSlash;

            for (int i = 0; i < 3; i++)
            {
                nLastSlash = strRootApplicationPath.LastIndexOf(@"\");
                strRootApplicationPath = strRootApplicationPath.Substring(0, nLastSlash);
            }
            return strRootApplicationPath;
        }

        public static string GetRootApplicationPath()
        {
            if (!string.IsNullOrEmpty(RootApplicationPath))
                return RootApplicationPath;

            RootApplicationPath = GetAppPath();
            int nLastSlash;

            string strRoot = RootApplicationPath;
            for (int i = 0; i < 3; i++)
            {
                if (System.IO.Directory.Exists(strRoot + @"\PlayListTemplates"))
                {
                    RootApplicationPath = strRoot;
                    return RootApplicationPath;
                }
                nLastSlash = strRoot.LastIndexOf(@"\");
                strRoot = RootApplicationPath.Substring(0, nLastSlash);
            }
 
            LogEvent("RootApplicationPath=" + RootApplicationPath);
            return RootApplicationPath;
        }
        public static string GetUserRootStoragePath()
        {
           string strRootPath = GetDataPath();
            if(string.IsNullOrEmpty(strRootPath))
                return string.Empty;

            if (!string.IsNullOrEmpty(CurrentUserEmail))
            {
                string directory = strRootPath + @"\" + CurrentUserEmail;
                CreateDirectoryIfItDoesntExist(directory);
                return directory;
            }
            return string.Empty;
        }
        
        public static string GetCacheStoragePath(string strFileName = "")
        {
            string strRootPath = GetUserRootStoragePath();
            if (string.IsNullOrEmpty(strRootPath))
                return string.Empty;

            strRootPath += @"\Cache";
            CreateDirectoryIfItDoesntExist(strRootPath);
            return CreateDirectoryIfItDoesntExist(strRootPath) + @"\" + strFileName;
        }
        public static string GetCachedSearchesStoragePath(string strFileName = "")
        {
            string appDataPath = GetCacheStoragePath("") + "Cached Searches";
            CreateDirectoryIfItDoesntExist(appDataPath);
            return CreateDirectoryIfItDoesntExist(appDataPath) + @"\" + strFileName;
        }
        
    
        public static string GetCachedImagesStoragePath(string strFileName = "")
        {
            string appDataPath = App.GetAppDataPath() + @"\Cached Images";
            CreateDirectoryIfItDoesntExist(appDataPath);
            return CreateDirectoryIfItDoesntExist(appDataPath) + @"\" + strFileName;
        }
        public static string GetTransportStoragePath(string strFolder)
        {
            string userRootPath = GetUserRootStoragePath() + @"\Transport";
            CreateDirectoryIfItDoesntExist(userRootPath);
            return CreateDirectoryIfItDoesntExist(userRootPath + @"\" + strFolder + @"\");
        }
        public static string GetPackageStoragePath(string strID)
        {
            string userRootPath = GetDataPath() + @"\Packages";
            CreateDirectoryIfItDoesntExist(userRootPath);
            return CreateDirectoryIfItDoesntExist(userRootPath + @"\" + strID + @"\");
        }
        public static string GetDraftsPath()
        {
            string strPath = GetDataPath() + @"\Drafts";
            CreateDirectoryIfItDoesntExist(strPath);
            return strPath;
        }
        public static string GetChannelStoragePath(string strChannelName = null)
        {
            string channelPath = GetUserRootStoragePath() + @"\Channels";
            CreateDirectoryIfItDoesntExist(channelPath);

            if (!string.IsNullOrEmpty(strChannelName))
            {

                char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
                // Join the remaining characters into a new string
                strChannelName = new String(strChannelName.Where(x => !invalidChars.Contains(x)).ToArray());
                strChannelName = strChannelName.Replace("!", "").Trim();
                strChannelName = strChannelName.Replace(".", "").Trim();

                channelPath = channelPath + @"\" + strChannelName + @"\";
                CreateDirectoryIfItDoesntExist(channelPath);
            }
            return channelPath;
        }
        public static string GetChatStoragePath(string strSenderID = null, string strFilename = null)
        {
            string chatPath = GetUserRootStoragePath() + @"\Chat";
            CreateDirectoryIfItDoesntExist(chatPath);
            if (!string.IsNullOrEmpty(strSenderID))
            {
                chatPath = chatPath + @"\" + strSenderID + @"\";
                CreateDirectoryIfItDoesntExist(chatPath);
                if (!string.IsNullOrEmpty(strFilename))
                    chatPath += strFilename;
            }
            return chatPath;
        }
        public static string GetRootContactsStoragePath()
        {
            string contactsPath = GetUserRootStoragePath() + @"\Contacts";
            CreateDirectoryIfItDoesntExist(contactsPath);
            return CreateDirectoryIfItDoesntExist(contactsPath);
        }
        public static string GetRootSystemInfoStoragePath()
        {
            string systemPath = GetDataPath() + @"\System Info";
            CreateDirectoryIfItDoesntExist(systemPath);
            return CreateDirectoryIfItDoesntExist(systemPath);
        }
        public static string GetExceptionsLogPath()
        {
            string systemPath = GetRootSystemInfoStoragePath() + @"\Exceptions";
            CreateDirectoryIfItDoesntExist(systemPath);
            return CreateDirectoryIfItDoesntExist(systemPath);
        }

        private static void InitializeSessionLogFolder()
        {
            if (SessionLogFolder != null)
                return;
            
            DateTime startTime = AppStartupTime != DateTime.MinValue ? AppStartupTime : DateTime.Now;
            if (AppStartupTime == DateTime.MinValue)
            {
                AppStartupTime = startTime;
            }
            string newFolderName = $"logs_{startTime:yyyy-MM-ddTHH-mm-ss}";

            string baseLogsPath = GetRootSystemInfoStoragePath() + @"\Logs";
            CreateDirectoryIfItDoesntExist(baseLogsPath);
            SessionLogFolder = System.IO.Path.Combine(baseLogsPath, newFolderName);
            CreateDirectoryIfItDoesntExist(SessionLogFolder);
        }        
        
        public static string GetLogPath()
        {
            if (!string.IsNullOrEmpty(SessionLogFolder))
                return SessionLogFolder;
            
            string systemPath = GetRootSystemInfoStoragePath() + @"\Logs";
            CreateDirectoryIfItDoesntExist(systemPath);
            return systemPath;
        }
        public static string GetOtherUserProfileStoragePath(string strEmail)
        {
            return GetDataPath() + @"\" + strEmail + @"\profile";
        }
        public static string GetUserProfileStoragePath()
        {
            string path = GetUserRootStoragePath() + @"\Profile";
            CreateDirectoryIfItDoesntExist(path);
            return CreateDirectoryIfItDoesntExist(path);
        }
        public static string GetUserCommentsStoragePath()
        {
            string path = GetUserRootStoragePath() + @"\Comments";
            CreateDirectoryIfItDoesntExist(path);
            return CreateDirectoryIfItDoesntExist(path);
        }
        public static string GetNewGUID()
        {
            Guid g = Guid.NewGuid();
            return g.ToString("N");
        }
        public static string GetPackageTempPath(string packageId, string strFolder)
        {
            string rootPath = GetDataPath() + @"\" + CurrentUserEmail;
            CreateDirectoryIfItDoesntExist(rootPath);
            string path = rootPath + @"\Temp";
            CreateDirectoryIfItDoesntExist(path);
            return CreateDirectoryIfItDoesntExist(System.IO.Path.Combine(path, packageId) + @"\" + strFolder + @"\");
        }
        public static string GetTempPath(string strFolder)
        {
            string rootPath = GetDataPath() + @"\" + CurrentUserEmail;
            CreateDirectoryIfItDoesntExist(rootPath);
            string path = rootPath + @"\Temp";
            CreateDirectoryIfItDoesntExist(path);
            return CreateDirectoryIfItDoesntExist(path + @"\" + strFolder + @"\");
        }
        public static bool PlaySound(string strSoundName)
        {
            if (App.Settings == null)
            {
                Beep(1000, 1000);
                return false;
            }
            if (!strSoundName.ToLower().EndsWith(".wav"))
                strSoundName += ".wav";
            string strFile = ThemePath + @"\SoundEffects\" + strSoundName;
            if (!File.Exists(strFile))
            {
                strFile = ThemeDictonaryPath + @"\SoundEffects\" + strSoundName;
                if (!File.Exists(strFile))
                    return false;
            }

            if (!GetUserSettingBool("PlaySounds", true))
                return false;

            Thread thSoundPlayer = new Thread(new ThreadStart(delegate ()
            {
                App.MainAppWindow.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(strFile);
                            soundPlayer.LoadAsync();
                            soundPlayer.Play();
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }));
            }));
            thSoundPlayer.Start();
            return true;
        }

        public static string CreateDirectoryIfItDoesntExist(string strPath)
        {
            try
            {
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPath;
        }
        public static string ThemeDictonaryPath
        {
            get
            {
                return App.GetRootApplicationPath() + @"\Themes\_Dictionaries";
            }
        }
        public static string ThemeRoot
        {
            get
            {
                return App.GetRootApplicationPath() + @"\Themes\";
            }
        }

        /// <summary>
        /// Load the user's theme from settings and apply it
        /// For non-logged-in users: use installation-wide theme (defaults to BlueAndWhite)
        /// </summary>
        public static void LoadTheme()
        {
            LogEvent("LoadTheme() called");

            string strDefaultTheme = "BlueAndWhite";

            // For non-logged-in users, first check installation-wide theme
            string strInstallTheme = GetInstallationSetting("Theme", strDefaultTheme);
            LogEvent($"LoadTheme: Installation theme={strInstallTheme}, CurrentUser={(App.CurrentUser != null ? "set" : "null")}");

            if (!Directory.Exists(ThemeRoot + strInstallTheme))
            {
                strInstallTheme = strDefaultTheme;  // the default theme
            }

            // If user is logged in, check their preference
            string strTheme = strInstallTheme;
            if (App.CurrentUser != null)
            {
                string userTheme = GetUserSetting("Theme", strDefaultTheme);
                if (!Directory.Exists(ThemeRoot + userTheme))
                {
                    userTheme = strDefaultTheme;  // the default theme
                }
                strTheme = userTheme;
            }

            LoadTheme(strTheme, true);
            SettingsPage.PopulateThemesList();
        }

        /// <summary>
        /// Load and apply the specified theme
        /// </summary>
        /// <param name="strThemeName">Theme name (e.g., "Default", "BlueAndWhite", "LightTheme", etc.)</param>
        /// <param name="bSave">If true, save theme to user or installation settings</param>
        public static void LoadTheme(string strThemeName, bool bSave = false)
        {
            LogEvent($"LoadTheme({strThemeName}, bSave={bSave}) called");

            if (App.Current == null)
            {
                LogEvent("LoadTheme: App.Current is null, returning");
                return;
            }

            if (Theme != strThemeName || bSave)
            {
                LogEvent($"LoadTheme: Loading theme {strThemeName} (current={Theme})");
                Theme = strThemeName;

                App.Current.Resources.MergedDictionaries.Clear();

                ThemePath = ThemeRoot + Theme;
                LoadThemeDirectory(ThemePath);

                App.Current.Resources["ThemeButtonBackground"] = App.Current.Resources["Accent"];

                bool isDarkTheme = true;
                if (App.Current.Resources.Contains("IsDarkTheme"))
                    isDarkTheme = (bool)App.Current.Resources["IsDarkTheme"];

                Brush textForeground = (App.Current.Resources["TextForeground"] as Brush) ?? Brushes.White;

                if (MainAppWindow != null)
                {
                    Brush baseBackground = (App.Current.Resources["BaseBackground"] as Brush) ?? (!isDarkTheme ? Brushes.White : Brushes.Black);
                    MainAppWindow.Background = baseBackground;
                    MainAppWindow.Foreground = textForeground;

                    if (_welcomePage != null)
                    {
                        _welcomePage.Foreground = textForeground;
                        _welcomePage.Background = baseBackground;
                    }
                }

                if (bSave)
                {
                    if (!string.IsNullOrEmpty(CurrentUserEmail))
                    {
                        // User is logged in - save to user profile
                        SaveUserSetting("Theme", strThemeName);
                    }
                    else
                    {
                        // No user logged in - save to installation settings
                        // This ensures WelcomePage and subsequent users get the correct theme
                        SaveInstallationSetting("Theme", strThemeName);
                    }
                }
            }

            SettingsPage.LoadEditorFromTheme();
            FontFamily family = new System.Windows.Media.FontFamily("Segoe UI Light");
            App.Current.Resources["AppFontFamily"] = family;

            if (MainAppWindow != null)
            {
                MainAppWindow.FontFamily = family;
            }
        }
        

        /// <summary>
        /// Load all theme resources from a directory
        /// </summary>
        private static void LoadThemeDirectory(string strThemePath)
        {
            // Set up default theme colors for dynamic UI elements
            App.Current.Resources["BaseBackgroundColor"] = Colors.White;
            App.Current.Resources["BaseForegroundColor"] = Colors.Black;
            App.Current.Resources["AccentColor"] = (Color)ColorConverter.ConvertFromString("#183466");
            App.Current.Resources["TextColor"] = Colors.Black;
            App.Current.Resources["IsDarkTheme"] = false;
            App.Current.Resources["ListAlternateBackground"] = new SolidColorBrush(Color.FromArgb(20, 0, 0, 0));
            App.Current.Resources["ListSectionBorder"] = new SolidColorBrush(Color.FromArgb(48, 0, 0, 0));

            DirectoryInfo dirInfo = new DirectoryInfo(ThemeDictonaryPath + @"\NamedStyles");
            foreach (FileInfo resourceFile in dirInfo.GetFiles("*.xaml"))
            {
                MergeDictionary(resourceFile.FullName);
            }
            MergeDictionary(strThemePath + @"\Styles.xaml");
            MergeDictionary(ThemeDictonaryPath + @"\DefaultStyles.xaml");
        }

        private static bool MergeDictionary(string strDictionary)
        {
            FileInfo fi = new FileInfo(strDictionary);
            if (!fi.Exists)
                return false;
            try
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri(strDictionary, UriKind.Absolute);
                App.Current.Resources.MergedDictionaries.Add(dictionary);
                return true;
            }
            catch (System.Windows.Markup.XamlParseException xe)
            {
                LogException(xe);
                if (System.Windows.MessageBox.Show("xaml error:\r\n" + xe.ToString() + "\r\n\r\nopen logs?", "loading " + fi.Name, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo(GetExceptionsLogPath());
                    process.Start();
                }
                return false;
            }
            catch (Exception ex)
            {
                LogEvent("Failed to load resource dictionary " + fi.Name + ": " + ex.Message);
                return false;
            }
        }

        public static Brush GetRadialPlayerBorderBackground(Color color)
        {
            return new RadialGradientBrush
            {
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(128, 0, 0, 0), 1.0),
                    new GradientStop(color,                        0.5),
                    new GradientStop(Color.FromArgb(128, 0, 0, 0), 0.0)
                }
            };
        }
        public static Brush GetLinearPlayerBorderBackground(Color color)
        {
            return new LinearGradientBrush
            {
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(172, 0, 0, 0), 1.0),
                    new GradientStop(color,                        0.5),
                    new GradientStop(Color.FromArgb(172, 0, 0, 0), 0.0)
                }
            };
        }
        public static bool MoveFolderEx(string strSourceFolder, string strDestinationFolder)
        {
            try
            {
                if (Directory.Exists(strDestinationFolder))
                {
                    CopyFolder(strSourceFolder, strDestinationFolder);
                    Directory.Delete(strSourceFolder, true);

                }
                else
                    Directory.Move(strSourceFolder, strDestinationFolder);

            }
            catch (System.Exception e)
            {
                App.LogException(e);
                try
                {
                    Thread.Sleep(500);
                    CopyFolder(strSourceFolder, strDestinationFolder);
                    Directory.Delete(strSourceFolder, true);
                }
                catch (System.Exception e2)
                {
                    App.LogException(e2);
                    return false;
                }
            }
            return true;
        }
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest,true);
            }

            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        public static System.Windows.Point GetScreenPoint(System.Windows.Controls.Control control, System.Windows.Point ClientPoint)
        {
            try
            {
                var screenPoint = control.PointToScreen(ClientPoint);
                var m = System.Windows.PresentationSource.FromVisual(control).CompositionTarget.TransformFromDevice;
                return m.Transform(screenPoint);
            }
            catch (Exception)
            {
                return new System.Windows.Point(0, 0);
            }
        }

        public static System.Windows.Point GetScreenPoint(System.Windows.Controls.Control control, double x, double y)
        {
            return GetScreenPoint(control, new System.Windows.Point(x, y));
        }


        public static bool ValidateEmailAddress(string sEmail)
        {
            if (sEmail == null)
                return false;
            if (sEmail.Contains("mailchimp.com"))
                return true;

            //First, we'll just check that there's one @, and that it's not the 
            //first or last character.            
            int atPosition = sEmail.IndexOf('@');
            int lastAtPosition = sEmail.LastIndexOf('@');

            if (atPosition < 1 || lastAtPosition != atPosition || atPosition >= sEmail.Length - 1)
                return false;

            //Next, we use a regular expression to check that the email is valid
            string regexEmail = @"^(?("")(""[^""]+?""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$";
            return Regex.IsMatch(sEmail, regexEmail);
        }
    }
}
