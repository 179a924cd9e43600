/*
 * Holds the application-wide static state and services used by the rest of the program: the stored
 * user record and password hash, the address books, the lazily created pages, the web-service
 * URLs, screen and DPI measurements, logging, and crash and diagnostic reports. The constructor
 * sets up the process in a fixed order. It loads the default Window style, enforces a single
 * instance, opens the session log folder, and loads the settings before any installation setting
 * is read. It then starts the screensaver, wires logging and credential callbacks into the
 * libraries, and installs the global exception handlers. Most members read or write the shared
 * Settings object under the "Installation" group or a per-user group.
 */
namespace Calrorio
{
    using EmailLibrary;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using RecorderLibrary;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.ServiceModel.Security;
    using System.Speech.Recognition;
    using System.Threading;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;

    using EllaFen;


    using Microsoft.Shell;

    using Rectangle = System.Drawing.Rectangle;

    using static Calrorio.Kernel32;


using Microsoft.WindowsAPICodePack.Shell;

    using System.Windows.Documents;
    using Microsoft.Identity.Client;
    using System.Net.Http;
    using System.Threading.Tasks;



    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Handles a message passed to the running instance. "ping" and unknown messages are
        /// ignored, and "tokenvalidation" is forwarded to the code-entry page only when that page
        /// exists.
        /// </summary>
        public static void SystemMessage(string message)
        {
            if (message != "ping")
            {
                if (message == "tokenvalidation")
                {
                    if (StartupWizardWindow.EnterCodePage != null)
                        StartupWizardWindow.EnterCodePage.RunCommand(message);
                }
            }
        }
        /// <summary>
        /// Stores HashString of the current user's password in cred.dat under the user profile
        /// folder. CachedPassword reads this file back when ReadCurrentUserFromFile checks an
        /// entered password.
        /// </summary>
        public static void EncryptAndWriteOutUserPassword()
        {
            string hashedPassword = HashString(CurrentUser.Password);
            string IDFilePath = GetUserProfileStoragePath() + "\\cred.dat";
            WriteStringToFile(hashedPassword, IDFilePath);
        }

        /// <summary>
        /// Serializes CurrentUser to user.xml and returns false after logging any failure.
        /// UserFileLock is shared with ReadCurrentUserFromFile, so a read never sees a half-written
        /// file.
        /// </summary>
        public static bool WriteCurrentUserToFile()
        {
            try
            {                
                lock (UserFileLock)
                {
                string UserFilePath = GetUserProfileStoragePath() + "\\user.xml";
                DataContractSerializer dcs = new DataContractSerializer(typeof(TelmeTo.ServiceReference.TelmeToUser));
                var u = CurrentUser;
                // A non-empty password is first saved as a hash in cred.dat, so the XML written
                // below never carries the password itself.
                if (!String.IsNullOrEmpty(u.Password))
                    EncryptAndWriteOutUserPassword();
                    // This line sits outside the if, so Password is emptied on every call, even
                    // when it was already empty.
                    u.Password = String.Empty;

                    // Write to temp file first, then replace via File.Copy
                    string tempPath = UserFilePath + ".tmp";
                    using (FileStream wfs = new FileStream(tempPath, FileMode.Create))
                    {
                        dcs.WriteObject(wfs, u);
                    }
                    // Retry loop: the copy may briefly fail while the file is held
                    int retryDelay = 50;
                    // Four attempts in all. A failed copy on attempts 0, 1 and 2 waits 50, 100 and
                    // then 200 ms. On attempt 3 the exception filter is false, so the IOException
                    // reaches the outer catch: it is logged, the method returns false, and the
                    // temp-file delete below is skipped.
                    for (int attempt = 0; attempt < 4; attempt++)
                    {
                        try { File.Copy(tempPath, UserFilePath, true); break; }
                        catch (IOException) when (attempt < 3) { Thread.Sleep(retryDelay); retryDelay *= 2; }
                    }
                    // Removing the temp file is best effort; a leftover .tmp does not change the
                    // result.
                    try { File.Delete(tempPath); } catch { }
                    return true;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                return false;
            }
        }
        /// <summary>
        /// Loads CurrentUser from user.xml and returns true only when the file exists,
        /// deserializes, and passes the password check below. A missing file returns false, and so
        /// does any exception, which is logged.
        /// </summary>
        public static bool ReadCurrentUserFromFile()
        {
            try
            {
                lock (UserFileLock)
                {
                    string UserFilePath = GetUserProfileStoragePath() + "\\user.xml";
                    LogEvent("reading user data from " + UserFilePath );
                    if (File.Exists(UserFilePath))
                    {
                        FileStream ufs = new FileStream(UserFilePath, FileMode.Open);
                        DataContractSerializer dcs = new DataContractSerializer(typeof(TelmeTo.ServiceReference.TelmeToUser));
                        CurrentUser = dcs.ReadObject(ufs) as TelmeTo.ServiceReference.TelmeToUser;
                        // The loaded record is stamped with the current local time, not the time
                        // it was saved.
                        CurrentUser.LastUpdate = DateTime.Now;
                        ufs.Close();
                        // The check runs only when a password has been entered. It compares
                        // HashString of PasswordEntered with the contents of cred.dat. On a
                        // mismatch the user is logged off and false is returned, unless the loaded
                        // user has a non-empty FacebookID.
                        if (!String.IsNullOrEmpty(PasswordEntered))
                        {
                            // If logged in via Facebook (FacebookID present), skip password check
                            if (HashString(PasswordEntered) != CachedPassword && string.IsNullOrEmpty(CurrentUser.FacebookID))
                            {
                                LogOff(true, false);
                                return false;
                            }
                        }
                        else
                            LogEvent("black PasswordEntered in ReadCurrentUserFromFile");
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                return false;
            }
        }

        public static TelmeTo.ServiceReference.TelmeToServiceClient ServiceClient {get;set;}

        /// <summary>
        /// Local web services take precedence. Otherwise the installation setting is used, falling
        /// back to the default URL when it is not set.
        /// </summary>
        public static string WebPagesUrl
        {
            get
            {
                if (UseLocalWebServices)
                    return LocalWebPagesUrl;
                return GetInstallationSetting("WebPagesUrl", DefaultWebPagesUrl);
            }
        }

        /// <summary>
        /// Same precedence as WebPagesUrl: the local URL first, then the installation setting, then
        /// the default.
        /// </summary>
        public static string AIApiUrl
        {
            get
            {
                if (UseLocalWebServices)
                    return LocalAIApiUrl;
                return GetInstallationSetting("AIApiUrl", DefaultAIApiUrl);
            }
        }

        /// <summary>
        /// Returns false when either the effective or the default service URL is empty. Otherwise
        /// it returns true whenever the lower-cased effective URL lacks the fixed host name checked
        /// below.
        /// </summary>
        public static bool IsTestWebService
        { 
            get 
            {
                if (string.IsNullOrEmpty(WebServiceURL) || string.IsNullOrEmpty(DefaultWebserviceURL))
		            return false; 
                return !WebServiceURL.ToLower().Contains("mitaren.example");
            }
        }

        /// <summary>
        /// Starts from the local URL and replaces it only when local services are off. The explicit
        /// empty check covers a setting that exists but holds an empty string, which the setting
        /// default would not replace.
        /// </summary>
        public static string WebServiceURL
        {
            get
            {
                string url = LocalWebserviceURL;
                if (!UseLocalWebServices)
                {
                    url = GetInstallationSetting("WebserviceURL", DefaultWebserviceURL);
                    if (url.Length == 0)
                        url = DefaultWebserviceURL;
                }
                return url;
            }
        }

        public void PreviewContact(Contact contact, object sender)
        {
            ContactPreviewWindow.PreviewContact(contact, sender as System.Windows.Controls.Control);
        }
        /// <summary>
        /// Rebuilds all three address books under lockAddressBookObject. Only the contacts and
        /// outlook files are loaded here, and only ContactsBook gets the added-or-updated handler.
        /// </summary>
        public static void LoadAddressBooks()
        {
            lock (lockAddressBookObject)
            {
                ContactsBook = new AddressBook(GetRootContactsStoragePath() + "\\contacts.xml");
                ContactsBook.ContactAddedOrUpdated += ContactsBook_ContactAddedOrUpdated;
                ContactsBook.LoadContactsFile();
                OutlookBook = new AddressBook(GetRootContactsStoragePath() + "\\outlook.xml");
                OutlookBook.LoadContactsFile();
                FaceBook = new AddressBook(GetRootContactsStoragePath() + "\\facebook.xml");

                Application app = System.Windows.Application.Current;
                if (app != null)
                {
                    System.Windows.Threading.Dispatcher d = app.Dispatcher;
                    if (d != null)
                    {
                        // Dispatcher.Invoke runs synchronously on the UI thread, so this method
                        // does not return until the people page has re-read the books. The lock is
                        // still held during that call.
                        d.Invoke(new Action(() => { if (FoldersPage.PeoplePage != null) FoldersPage.PeoplePage.InitializeAddressBooks(); }));
                    }
                }
            }
        }
        /// <summary>
        /// Contacts without an ID are ignored. Every other added or updated contact, new or not, is
        /// pushed through its own Update call.
        /// </summary>
        static private void ContactsBook_ContactAddedOrUpdated(Contact contact, bool bNew)
        {
            if (string.IsNullOrEmpty(contact.ID))
                return;
            contact.Update();
        }
        /// <summary>
        /// Status updates are optional: a null splash screen is skipped and any exception is
        /// swallowed.
        /// </summary>
        public static void UpdateSplashStatus(string text)
        {
            try { SplashScreen?.UpdateStatus(text); } catch { }
        }
        /// <summary>
        /// The caller attributes fill in the calling member, file and line, giving an id such as
        /// "MainWindow.OnLoaded:120" that is logged or passed to Dismiss, so repeated or late
        /// dismiss calls can be traced.
        /// </summary>
        public static void DismissSplashScreen(
            [System.Runtime.CompilerServices.CallerMemberName] string caller = "",
            [System.Runtime.CompilerServices.CallerFilePath] string callerFile = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int callerLine = 0)
        {
            try
            {
                string callerId = string.Format("{0}.{1}:{2}", System.IO.Path.GetFileNameWithoutExtension(callerFile), caller, callerLine);
                if (SplashScreen == null)
                {
                    LogEvent($"SplashWindow: DismissSplashScreen from {callerId} — no splash instance (already released)");
                    return;
                }
                SplashScreen.Dismiss(callerId);
            }
            catch { }
        }
        /// <summary>
        /// Each page property below creates its page on first read and keeps it. Assigning null
        /// makes the next read build a fresh instance.
        /// </summary>
        public static LobbyPage LobbyPage
        {
            get
            {
                if (_lobbyPage == null)
                    _lobbyPage = new LobbyPage();
                return _lobbyPage;
            }
            set { _lobbyPage = value; }
        }
        public static UpdatePage UpdatePage
        {
            get
            {
                if (_updatePage == null)
                    _updatePage = new UpdatePage();
                return _updatePage;
            }
            set { _updatePage = value; }
        }
        public static FoldersPage FoldersPage
        {
            get
            {
                if (_foldersPage == null)
                    _foldersPage = new FoldersPage();
                return _foldersPage;
            }
            set { _foldersPage = value; }
        }
        public static NewUserPage NewUserPage
        {
            get
            {
                if (_newUserPage == null)
                    _newUserPage = new NewUserPage();
                return _newUserPage;
            }
            set { _newUserPage = value; }
        }
        public static AIInsightsPage AIInsightsPage
        {
            get
            {
                if (_aiInsightsPage == null)
                    _aiInsightsPage = new AIInsightsPage();
                return _aiInsightsPage;
            }
            set { _aiInsightsPage = value; }
        }
        public static WelcomePage WelcomePage
        {
            get
            {
                if (_welcomePage == null)
                    _welcomePage = new WelcomePage();
                return _welcomePage;
            }
            set
            {
                _welcomePage = value;
            }
        }
        public static HelpPage HelpPage
        {
            get
            {
                if (_helpPage == null)
                    _helpPage = new HelpPage();
                return _helpPage;
            }
            set
            {
                _helpPage = value;
            }
        }
        public static DiscussionsPage DiscussionsPage
        {
            get
            {
                if (_discussionsPage == null)
                    _discussionsPage = new DiscussionsPage();
                return _discussionsPage;
            }
            set
            {
                _discussionsPage = value;
            }
        }
        public static BrowserPage BrowserPage
        {
            get
            {
                if (_browserPage == null)
                    _browserPage = new BrowserPage();
                return _browserPage;
            }
            set
            {
                _browserPage = value;
            }
        }
        public static AccountSummaryPage AccountSummaryPage
        {
            get
            {
                if (_accountSummaryPage == null)
                    _accountSummaryPage = new AccountSummaryPage();
                return _accountSummaryPage;
            }
            set
            {
                _accountSummaryPage = value;
            }
        }
        public static RemindersPage RemindersPage
        {
            get
            {
                if (_remindersPage == null)
                    _remindersPage = new RemindersPage();
                return _remindersPage;
            }
            set
            {
                _remindersPage = value;
            }
        }
        public static FacebookPage FacebookPage
        {
            get
            {
                if (_facebookPage == null)
                    _facebookPage = new FacebookPage();
                return _facebookPage;
            }
            set
            {
                _facebookPage = value;
            }
        }
        public static FacebookUserPage FacebookUserPage
        {
            get
            {
                if (_facebookUserPage == null)
                    _facebookUserPage = new FacebookUserPage();
                return _facebookUserPage;
            }
            set
            {
                _facebookUserPage = value;
            }
        }
        public static SocialImportPage SocialImportPage
        {
            get
            {
                if (_socialImportPage == null)
                    _socialImportPage = new SocialImportPage();
                return _socialImportPage;
            }
            set
            {
                _socialImportPage = value;
            }
        }

        /// <summary>
        /// The setter switches the tray icon and mirrors the flag into the strip menu, so
        /// MainAppWindow must already exist when it is assigned.
        /// </summary>
        public static bool ConnectionErrors
		{
			get { return _ConnectionErrors; }
			set 
            {
                if (value)
                    MainAppWindow.SetErrorTrayIcon();
                else
                    MainAppWindow.SetDefaultTrayIcon();
                _ConnectionErrors = value;
                MainAppWindow.StripMenu.ConnectionErrors = value; 
            }
		}

        /// <summary>
        /// A null reason is stored as "Unknown connection error". The flag is raised before the
        /// diagnostic entry, and that entry is skipped when StatusPage is null.
        /// </summary>
        public static void SetConnectionError(string reason)
        {
            ConnectionErrorReason = reason ?? "Unknown connection error";
            ConnectionErrors = true;
            StatusPage?.AddDiagnosticEntry("Connection error", ConnectionErrorReason, isError: true);
        }

        public static string MainWindowStatusText
        {
            get { return MainAppWindow.StripMenu.StatusText; }
            set { MainAppWindow.StripMenu.StatusText = value; }
        }

        /// <summary>
        /// Returns the inverse of the device transform, turning device pixels into
        /// device-independent units. For example, M11 = 1.5 at 150% scaling gives ScaleX = 0.6667.
        /// A window with no presentation source yet gets an identity scale of 1.0.
        /// </summary>
        public static System.Windows.Media.ScaleTransform DPITransform(System.Windows.Window window)
        {
            // Method to get the current DPI Factors. 
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(window);
            if (source == null) return new System.Windows.Media.ScaleTransform(1.0, 1.0);

            System.Windows.Media.Matrix matrix = source.CompositionTarget.TransformToDevice;
            return (new System.Windows.Media.ScaleTransform(1.0 / matrix.M11, 1.0 / matrix.M22));
        }

        /// <summary>
        /// Scales the working-area width of the screen holding the main window by ScaleX. For
        /// example, a width of 1920 with M11 = 1.5 gives 1280. On failure it logs, shows a message
        /// box, and returns 0.
        /// </summary>
        public static double ScreenWidth
		{
			get 
			{
				try
				{
                    var r = WpfScreen.GetScreenFrom(MainAppWindow).WorkingArea;
                    return r.Width * GetScaleX(MainAppWindow);
				}
				catch(Exception e)
				{
                    LogException(e, "ScreenWidth");

                    System.Windows.MessageBox.Show(e.Message, "Exception in ScreenWidth function");
                    return 0;
                }
            }
		}
        public static double GetScaleX(Window window)
        {
            System.Windows.Media.ScaleTransform scaleTransform = DPITransform(window);
            return scaleTransform.ScaleX;
        }
        public static double GetScaleY(Window window)
        {
            System.Windows.Media.ScaleTransform scaleTransform = DPITransform(window);
            return scaleTransform.ScaleY;
        }
        /// <summary>
        /// Same as ScreenWidth but for the height, using ScaleY.
        /// </summary>
        public static double ScreenHeight
		{
			get 
			{
				try
				{
                    var r = WpfScreen.GetScreenFrom(MainAppWindow).WorkingArea;
                    return r.Height * GetScaleY(MainAppWindow);
                }
				catch (Exception e)
				{
                    LogException(e, "ScreenHeight");
                    MessageBox.Show(e.Message, "Exception in ScreenHeight function");
                    return 0;
                }
            }
		}
        /// <summary>
        /// Unlike ScreenWidth and ScreenHeight, any failure here silently returns 0, with no log or
        /// message box.
        /// </summary>
        public static double ScreenTop
        {
            get
            {
                try
                {
                    var r = WpfScreen.GetScreenFrom(MainAppWindow).WorkingArea;
                    return r.Top * DPITransform(MainAppWindow).ScaleY;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public static double ScreenLeft
        {
            get
            {
                try
                {
                    var r = WpfScreen.GetScreenFrom(MainAppWindow).WorkingArea;
                    return r.Left * DPITransform(MainAppWindow).ScaleX;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public static MainMenu MainAppMenu
        {
            get
            {
                return MainAppWindow.MainMenu;
            }
        }
        /// <summary>
        /// The identity and account properties below persist straight to the "Installation"
        /// settings group on each set and read it again on each get.
        /// </summary>
        public static string InstallationID
        {
            get
            {
                return GetInstallationSetting("InstallationID", "");
            }
            set { SaveInstallationSetting("InstallationID", value); }
        }
        public static string CurrentUserEmail
        {
            get
            {
                // Only the read is trimmed; the setter stores the value exactly as given.
                return GetInstallationSetting("CurrentUserEmail", "").Trim();
            }
            set { SaveInstallationSetting("CurrentUserEmail", value); }
        }
        public static string CurrentUserID
        {
            get
            {
                return GetInstallationSetting("CurrentUserID", "");
            }
            set { SaveInstallationSetting("CurrentUserID", value); }
        }
        /// <summary>
        /// Stored in the per-user settings group named by CurrentUserEmail and re-read on every
        /// get. With no current email the getter returns 0, and the setter only updates the
        /// in-memory field.
        /// </summary>
        public static long FacebookID
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentUserEmail))
                    return 0;
                _FacebookID = Settings.GetSettingLong(CurrentUserEmail, "FacebookID", 0);
                return _FacebookID;
            }
            set
            {
                _FacebookID = value;
                if (string.IsNullOrEmpty(CurrentUserEmail))
                    return;
                Settings.SaveSetting(CurrentUserEmail, "FacebookID", _FacebookID);
            }
        }
        /// <summary>
        /// Reads cred.dat from disk on every access. EncryptAndWriteOutUserPassword writes that
        /// file.
        /// </summary>
        public static string CachedPassword
        {
            get 
             {
                return LoadFileIntoString(GetUserProfileStoragePath() + "\\cred.dat");
            }
        }
        /// <summary>
        /// Holds a hash, not the typed text. The setter hashes non-empty input and ignores an empty
        /// string, keeping any earlier value.
        /// </summary>
        public static string PasswordEntered
        {
            get
            {
                return m_strHashedPassword;
            }
            set
            {
                if (value.Length > 0)
                    m_strHashedPassword = HashString(value);
            }
        }

        /// <summary>
        /// For each known user, deletes Temp subfolders whose matching Transport\Outgoing folder is
        /// missing or has no draft.xml. Folders with a draft are kept. An error for one user is
        /// logged and the loop moves on to the next.
        /// </summary>
        public static void CleanDataDir()
        {
            if (!bFirstUserList)
                return;
            string DataDirPath = GetDataPath();
            foreach (Contact contact in GetUserList())
            {
                try
                {
                    DirectoryInfo TempDbDirInfo = new DirectoryInfo(Path.Combine(DataDirPath, contact.EmailAddress, "Temp"));
                    if (!TempDbDirInfo.Exists)
                        continue;
                    DirectoryInfo[] dirInfoArray = TempDbDirInfo.GetDirectories();
                    foreach (DirectoryInfo dbDirInfo in dirInfoArray)
                    {
                        string OutgoingDbFolderPath = Path.Combine(
                            Path.Combine(DataDirPath, contact.EmailAddress, "Transport", "Outgoing"), dbDirInfo.Name);
                        string TempDbFolderPath = dbDirInfo.FullName;
                        if (!Directory.Exists(OutgoingDbFolderPath))
                        {
                            Directory.Delete(TempDbFolderPath, true);
                            continue;
                        }
                        if (!File.Exists(Path.Combine(OutgoingDbFolderPath, "draft.xml")))
                        {
                            Directory.Delete(TempDbFolderPath, true);
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogException(e);
                }

            }
            bFirstUserList = true;
        }
        public static List<Contact> GetUserList()
        {
            List<Contact> UserList = new List<Contact>();
            List<string> groups = Settings.GetGroups();
            foreach (string group in groups)
            {
                if (group == "Installation")
                    continue;
                string emailAddress = group.Replace("-at-", "@");
                Contact contact = new Contact(Settings.GetSetting(group, "Name", ""), emailAddress, "");
                contact.Avatar = Settings.GetSetting(group, "AvatarImage", "");
                // Falls back to the bundled Avatar.png when no avatar path is stored or the stored
                // file no longer exists.
                if (contact.Avatar.Length == 0 || !File.Exists(contact.Avatar))
                    contact.Avatar = GetImagePath("Avatar.png");
                contact.LastUpdate = Settings.GetSettingDate(group, "LastUpdate");
                string sUserID = Settings.GetSetting(group, "UserID", "");
                string path = System.IO.Path.Combine(GetDataPath(), emailAddress);
                // A group is listed only if it has a stored UserID or a data folder named after
                // its address.
                if (!String.IsNullOrEmpty(sUserID) || System.IO.Directory.Exists(path))
                    UserList.Add(contact);
            }
            return UserList;
        }

        public static string GetMachineName()
        { 
            return System.Net.Dns.GetHostName();
        }
        public static TelmeTo.SSPlayList NewPlaylist()
        {
            return StatusPage.NewPlayList();
        }

        /// <summary>
        /// The preparing-packages counter is decremented only when it is above zero.
        /// </summary>
        public static void AddOutboundPlaylist(TelmeTo.SSPlayList PlayList)
        {
            StatusPage.AddOutboundPlaylist(PlayList);
            if (PackagesPreparing > 0)
                Interlocked.Decrement(ref PackagesPreparing);
        }

        /// <summary>
        /// The first read loads LogToFiles from the installation settings. The setter updates the
        /// field and persists it.
        /// </summary>
        public static bool ShouldLogToFile
        {
            get
            {
                if (_bFirstEntry)
                    _bLogToFiles = Settings.GetSettingBool("Installation", "LogToFiles", true);
                _bFirstEntry = false;
                return true;
            }
            set
            {
                _bLogToFiles = value;
                Settings.SaveSetting("Installation", "LogToFiles", _bLogToFiles);
            }
        }

        /// <summary>
        /// Appends directly to startup.log without going through LogEntry. Any failure, such as a
        /// missing folder, is swallowed so startup timing never breaks startup.
        /// </summary>
        public static void WriteToStartupLog(string message)
        {
            // Write directly to file to ensure we capture timing even if logging is disabled
            try
            {
                string startupLogPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren",
                    "startup.log");
                System.IO.File.AppendAllText(startupLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + message + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>
        /// A null event beeps instead of logging. Otherwise the entry goes to the status page, when
        /// one exists, and to the "events" log.
        /// </summary>
        public static void LogEvent(string strEvent)
        {
            if (strEvent == null)
            {
                Beep("log event called with null"); 
                return;
            }
            if (StatusPage != null)
                StatusPage.EventLogEntry(strEvent);
            LogEntry("events", strEvent);           
        }
        public static void LogActivity(string strActivity)
        {
            LogEntry("activity", strActivity);            
        }
        
        /// <summary>
        /// Writes each message twice: through LogEvent, prefixed with "ERROR: " when isError is
        /// true, and to VideoRecorderDebug.log beside the executing assembly, tagged ERROR or INFO.
        /// </summary>
        public static void LogVideoRecorderEvent(string message, bool isError = false)
        {
            string logMessage = $"[VideoRecorder] {message}";
            
            // Log to standard logging system
            if (isError)
            {
                LogEvent($"ERROR: {logMessage}");
            }
            else
            {
                LogEvent(logMessage);
            }
            
            try
            {
                // Also log to dedicated video recorder debug file for easier diagnosis
                string debugLogPath = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "VideoRecorderDebug.log"
                );
                
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string debugMessage = $"{timestamp} - {(isError ? "ERROR" : "INFO")} - {message}\r\n";
                
                System.IO.File.AppendAllText(debugLogPath, debugMessage);
            }
            catch
            {
                // Ignore file logging errors
            }
        }
        
        /// <summary>
        /// Deletes the dedicated debug file and then writes "Debug log started", so a fresh file
        /// always begins with that entry.
        /// </summary>
        public static void ClearVideoRecorderDebugLog()
        {
            try
            {
                string debugLogPath = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "VideoRecorderDebug.log"
                );
                
                if (System.IO.File.Exists(debugLogPath))
                {
                    System.IO.File.Delete(debugLogPath);
                }
                
                LogVideoRecorderEvent("Debug log started");
            }
            catch
            {
                // Ignore errors
            }
        }

        private void TrayIcon_Click(object sender, EventArgs e)
		{
			MainAppWindow.TrayIconClicked();
		}
        /// <summary>
        /// Loads settings.xml and keeps settings_backup.xml in step with it.
        /// </summary>
        private static void LoadSettings()
		{
            string SettingsFilePath = GetAppDataPath() + "\\settings.xml";
            string SettingsBackupFilePath = GetAppDataPath() + "\\settings_backup.xml";

            // With no data path configured, both settings files are moved aside under names
            // carrying the current file time, so the load below starts from new files.
            if (String.IsNullOrEmpty(GetDataPath()))
            {
                string sTime = DateTime.Now.ToFileTime().ToString();
                string sArchivedFilePath = GetAppDataPath() + "\\archived_settings" + sTime + ".xml";
                if (System.IO.File.Exists(SettingsFilePath))
                    File.Move(SettingsFilePath, sArchivedFilePath);
                sArchivedFilePath = GetAppDataPath() + "\\archived_settings_backup" + sTime + ".xml";
                if (System.IO.File.Exists(SettingsBackupFilePath))
                    File.Move(SettingsBackupFilePath, sArchivedFilePath);
            }

            Settings = new TelmeTo.SSSettings(SettingsFilePath, "Settings", true);
            // When Settings reports NewID and a backup exists, the backup is copied over the main
            // file, the settings are loaded again, and BackupRestored is set. Otherwise the loaded
            // file is copied over the backup.
            if (Settings.NewID)
            {
                if (File.Exists(SettingsBackupFilePath))
                {
                    File.Copy(SettingsBackupFilePath, SettingsFilePath, true);
                    Settings = new TelmeTo.SSSettings(SettingsFilePath, "Settings", true);
                    BackupRestored = true;
                }
            }
            else
            {
                File.Copy(SettingsFilePath, SettingsBackupFilePath, true);
            }
		}
        /// <summary>
        /// When the stored SettingsBuildNumber differs from the current one, every file and folder
        /// under the app data path is deleted. Each deletion ignores its own errors. Settings is
        /// then recreated and the new number saved. It relies on LoadSettings having run first, and
        /// any exception is swallowed.
        /// </summary>
        private static void CheckSettingsBuildNumber()
        {
            try
            {
                if (GetInstallationSettingInt("SettingsBuildNumber", 0) != SettingsBuildNumber)
                {
                    string AppDataPath = GetAppDataPath();
                    if (System.IO.Directory.Exists(AppDataPath))
                    {
                        // Delete files in App Data
                        string[] sFiles = Directory.GetFiles(AppDataPath);
                        foreach (string sFile in sFiles)
                        {
                            try
                            {
                                System.IO.File.Delete(sFile);
                            }
                            catch { }
                        }
                        // Delete directories in App Data
                        string[] sDirs = Directory.GetDirectories(AppDataPath);
                        foreach (string sDir in sDirs)
                        {
                            try
                            {
                                System.IO.Directory.Delete(sDir, recursive: true);
                            }
                            catch { }
                        }
                    }
                    Settings = new TelmeTo.SSSettings(AppDataPath + "\\settings.xml", "Settings", true);
                    SaveInstallationSetting("SettingsBuildNumber", SettingsBuildNumber);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs the startup sequence described in the overview. Any exception writes crash.log,
        /// replacing any earlier content, and shows the full exception text in a message box.
        /// </summary>
        public App()
        { 
            WriteToStartupLog("[TIMING " + StartupElapsed() + "] App() constructor - START");
            try
            {
                DisableBrowserSounds.DisableSoundsInRegistry();

                // With explicit shutdown, closing windows does not end the process; only CloseApp
                // or Shutdown does.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // A Windows logoff or shutdown closes the app through CloseApp(false), and any
                // error there is ignored.
                this.SessionEnding += (s, e) =>
                {
                    LogEvent("SessionEnding: Windows session ending (reason=" + e.ReasonSessionEnding + "), shutting down");
                    try { CloseApp(false); } catch { }
                };

                // The default Window style is looked up in App.xaml's resources, so they load first
                // (Main's later InitializeComponent call then does nothing).
                InitializeComponent();
                FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window),
                    new FrameworkPropertyMetadata { DefaultValue = FindResource(typeof(Window)) });

                EnsureSingleInstance();
                InitializeSessionLogFolder();
                EmailMasterPage.SessionLogFolder = SessionLogFolder;                
                EmailNotificationWriter.CountsChanged += () =>
                {
                    WelcomePage?.RefreshEmailCount();
                };
                // Settings must load before CheckSettingsBuildNumber and EnsureInstallationID,
                // both of which read installation settings.
                LoadSettings();
                CheckSettingsBuildNumber();                
                EnsureInstallationID();
                
                ScreensaverManager = new ScreensaverManager();
                ScreensaverManager.LoadPanelSettings();
                ScreensaverManager.RegisterProvider(new Calrorio.Screensaver.UnreadEmailDataProvider());
                ScreensaverManager.RegisterProvider(new Calrorio.Screensaver.RecentSearchesDataProvider());
                ScreensaverManager.LoadDataListSettings();
                bool screensaverEnabled = GetInstallationSettingBool("ScreensaverEnabled", true);
                // The screensaver starts only when enabled. The timeout defaults to 10 when the
                // setting is absent.
                if (screensaverEnabled)
                {
                    int screensaverTimeout = GetInstallationSettingInt("ScreensaverTimeout", 10);
                    ScreensaverManager.Start(screensaverTimeout);
                }

                // Initialize logging callbacks for EllaFen library
                // Use EllaFen.MitarenLogger for library-level callbacks
                EllaFen.MitarenLogger.LogEventCallback = (msg) => LogEvent(msg);
                EllaFen.MitarenLogger.LogExceptionCallback = (ex, context) => LogException(ex, context);
                EllaFen.MitarenLogger.LogCommandCallback = (msg) => LogEntry("commands", msg);
                EllaFen.MitarenLogger.LogActivityCallback = (msg) => LogEntry("activity", msg);

                // Register AppCredentials as the credential source for SpeechLibrary
                SpeechLibrary.Listener.GetCredential = (key) => AppCredentials.GetCredential(key);
                
                // Initialize MitarenOAuthHelper paths for proper credential file storage
                string dataPath = App.GetDataPath();
                string credentialsPath = App.GetCredentialsPath();
                MitarenOAuthHelper.Initialize(dataPath, credentialsPath);
                MitarenOAuthHelper.ExternalLogCallback = (msg) => LogEvent(msg);
                // The helper gets the main window handle on demand. It returns IntPtr.Zero when
                // the window does not exist yet or the handle lookup throws.
                MitarenOAuthHelper.GetMainWindowHandle = () =>
                {
                    try
                    {
                        if (App.MainAppWindow != null)
                        {
                            var helper = new System.Windows.Interop.WindowInteropHelper(App.MainAppWindow);
                            return helper.Handle;
                        }
                    }
                    catch { }
                    return IntPtr.Zero;
                };
                LogEvent($"App: Initialized MitarenOAuthHelper with paths - Data: {dataPath}, Creds: {credentialsPath}");

                // All three global handlers are installed only while GlobalExceptionHandler is
                // true, its default.
                if (GetInstallationSettingBool("GlobalExceptionHandler", true))
                {
                    // UI thread unhandled exceptions
                    Dispatcher.CurrentDispatcher.UnhandledException += App_DispatcherUnhandledException;

                    // Non-UI thread unhandled exceptions
                    AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                    {
                        if (args.ExceptionObject is Exception ex)
                            LogException(ex, "AppDomain.UnhandledException (background thread)");
                    };

                    // Unobserved task exceptions
                    System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, args) =>
                    {
                        LogException(args.Exception, "TaskScheduler.UnobservedTaskException");
                        // Marking the exception observed stops the runtime from escalating it
                        // after it has been logged.
                        args.SetObserved();
                    };
                }

                // StartupUri is set last, so the main window opens only after the setup above has
                // succeeded.
                Application.Current.StartupUri = new Uri("MainWindow.xaml", UriKind.RelativeOrAbsolute);
                WriteToStartupLog("[TIMING " + StartupElapsed() + "] App() constructor - DONE");
            }
            catch (Exception e)
            {
                // Log to crash.log for early failures
                try
                {
                    string startupLogPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Mitaren",
                        "crash.log");
                    System.IO.File.WriteAllText(startupLogPath, DateTime.Now.ToString("o") + CRLF + e.ToString());
                }
                catch { }
                
                System.Windows.MessageBox.Show(e.ToString());
            }
        }

		void App_Activated(object sender, EventArgs e)
		{
			MainAppWindow.TaskBarClicked();
		}
        /// <summary>
        /// Returns true for known harmless messages: drag-move without the mouse button down, a
        /// visual with no presentation source, and name-resolution or connect failures. The
        /// dispatcher handler then marks these handled without logging them.
        /// </summary>
        private static bool FilterException(Exception ex)
        {
            if (ex.Message.Contains("Can only call DragMove when primary mouse button is down"))
                return true;
            if (ex.Message.Contains("This Visual is not connected to a PresentationSource"))
                return true;
            if (ex.Message.StartsWith("The remote name could not be resolved"))
                return true;
            if (ex.Message.StartsWith("Unable to connect"))
                return true;
            return false;
        }
        /// <summary>
        /// Non-filtered exceptions are logged. When CatchAllExceptions is "True", the default, the
        /// exception is marked handled and, once per process, a message box is queued and then the
        /// app shuts down. Any later exception is only logged.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{ 		
			if (!FilterException(e.Exception))
			{
                LogException(e.Exception);
                if (GetInstallationSetting("CatchAllExceptions", "True") == "True")
				{
                    e.Handled = true;
                    if (!isShuttingDown)
                    {
                        isShuttingDown = true;
                        e.Handled = true;
                        Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(
                                $"An unexpected error occurred and the application needs to close.\n\n{e.Exception.Message}\n\nDetails have been logged to the Exceptions folder.",
                                "Mitaren — Unhandled Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            this.Shutdown();
                        }));
                    }
                }
            }
            else
			    e.Handled = true;
		}     
        /// <summary>
        /// Concatenates every file in the exceptions folder, each preceded by a dashed separator
        /// line. A directory error is appended as text rather than thrown.
        /// </summary>
        public static string ExceptionInfo
        {
            get
            {
                string Info = "";
                try
                {
                    DirectoryInfo DirInfo = new DirectoryInfo(GetExceptionsLogPath());
                    foreach (FileInfo fi in DirInfo.GetFiles())
                    {
                        Info += "---------------------------------------\r\n\r\n";
                        Info += LoadFileIntoString(fi.FullName) + "\r\n\r\n";
                    }
                }
                catch (Exception e)
                {
                    Info += "Error in ExceptionInfo " + e.Message;
                }
                return Info;
            }
        }
        /// <summary>
        /// Deletes every file in the exceptions folder. The first failure stops the loop and is
        /// logged.
        /// </summary>
        public static void ClearExceptionInfo()
        {
            try
            {
                DirectoryInfo DirInfo = new DirectoryInfo(GetExceptionsLogPath());
                foreach (FileInfo fi in DirInfo.GetFiles())
                {
                    System.IO.File.Delete(fi.FullName);
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        /// <summary>
        /// Builds a diagnostic report of the OS, each screen's working area, system screen metrics,
        /// the chosen video source and the Windows Media Player version. The whole report is
        /// lower-cased on return.
        /// </summary>
        public static string SystemInfo
        {
            get
            {
                string Info = "System Information\r\n\r\n";
                Info += "Operating System:" + System.Environment.OSVersion.ToString();
                if (System.Environment.Is64BitOperatingSystem)
                    Info += " (64 bit)\r\n";
                else
                    Info += " (32 bit)\r\n";
                Info += "\r\nDisplay Info from WPFScreen classes: \r\n";
                foreach (WpfScreen screen in new System.Collections.Generic.List<WpfScreen>(WpfScreen.AllScreens(MainAppWindow)))
                {
                    Info += screen.DeviceName.Replace("\\", "") + " -" + screen.WorkingArea.ToString() + CRLF;
                }
                Info += "\r\nDisplay Info from System.Windows.SystemParamters:\r\n";
                Info += "  PrimaryScreenHeight:" + System.Windows.SystemParameters.PrimaryScreenHeight.ToString() + CRLF;
                Info += "  PrimaryScreenWidth:" + System.Windows.SystemParameters.PrimaryScreenWidth.ToString() + CRLF;
                Info += "  FullPrimaryScreenHeight:" + System.Windows.SystemParameters.FullPrimaryScreenHeight.ToString() + CRLF;
                Info += "  FullPrimaryScreenWidth:" + System.Windows.SystemParameters.FullPrimaryScreenWidth.ToString() + CRLF;
                Info += "  MaximizedPrimaryScreenHeight:" + System.Windows.SystemParameters.MaximizedPrimaryScreenHeight.ToString() + CRLF;
                Info += "  MaximizedPrimaryScreenWidth:" + System.Windows.SystemParameters.MaximizedPrimaryScreenWidth.ToString() + CRLF;
                Info += "  VirtualScreenHeight:" + System.Windows.SystemParameters.VirtualScreenHeight.ToString() + CRLF;
                Info += "  VirtualScreenWidth:" + System.Windows.SystemParameters.VirtualScreenWidth.ToString() + CRLF;
                Info += "\r\nSelected video source: " + GetInstallationSetting("VideoSource", "");
                Info += "\r\n\r\nVideo devices:\r\n\r\n not populated";
                FileVersionInfo Version = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles),
                    "Windows Media Player\\wmplayer.exe"));
                Info += "Windows Media Player version: " + Version.FileVersion;
                // Only versions starting with "9" trigger the warning box, so a version such as
                // "12.0" passes.
                if (Version.FileVersion.StartsWith("9"))
                    MessageBox.Show("mitaren requires windows media player version 10 or above for some features",
                        "installed version: " + Version.FileVersion);
                Info += "\r\n";
                return Info.ToLower();
            }
        }

    }
}
