/*
 * The main window holds the whole interface. The constructor registers it as App.MainAppWindow,
 * Window_Loaded starts the logon, and StatusPage calls LogonComplete, which shows the home page
 * and runs the one-time start work. RunCommand is the central dispatcher: the strip menu, the
 * control box, links, command lines and the wake word all lead into it. Most pages appear as
 * overlays in SlidingFrameWindows, which are held in _slidingWindows and mirrored as entries in
 * OpenWindowCombo; AddSlidingWindow and RemoveSlidingWindow keep the list, the combo and the
 * numbering in step. The panel geometry properties tell those windows where to sit, and ShutDown,
 * guarded by _shuttingDown, is the one way out, which window closing is also routed through.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using EllaFen;
using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    /// <summary>
    /// The program's main window: a top panel (strip menu, open windows, window buttons) over the
    /// panel that the sliding windows cover. It runs the start (first run, logon or wizard, then
    /// the home page and the command the program was started with) and every command of
    /// CommandRegistry.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every sliding window this window manages. Each one has a matching OpenWindow entry in
        /// OpenWindowCombo, added and removed together with it.
        /// </summary>
        readonly List<SlidingFrameWindow> _slidingWindows = new List<SlidingFrameWindow>();
        /// <summary>
        /// The combo's entry for creating a new package. It is added in the constructor before any
        /// window entry, and selecting it opens a new package instead of switching windows.
        /// </summary>
        readonly OpenWindow _createNewItem = new OpenWindow();
        /// <summary>
        /// This flag is set while code selects a combo entry, so that
        /// OpenWindowCombo_SelectionChanged ignores selections the program makes itself.
        /// </summary>
        bool _selectingOpenWindow;
        /// <summary>
        /// The start work at the end of LogonComplete runs only for the first logon of the process;
        /// later logons skip it.
        /// </summary>
        bool _startDone;
        /// <summary>
        /// This flag makes ShutDown run only once and lets Window_Closing go through once the
        /// shutdown has begun.
        /// </summary>
        bool _shuttingDown;
        /// <summary>
        /// Created on first use by NowPlayingWindowInstance and reset to null when that window
        /// closes.
        /// </summary>
        NowPlayingWindow _nowPlayingWindow;

        /// <summary>The menu the sliding windows belong to.</summary>
        public MainMenu MainMenu = new MainMenu();
        /// <summary>
        /// These named windows are cleared by RemoveSlidingWindow when their window leaves the
        /// list, so a stale reference is never reused.
        /// </summary>
        public SlidingFrameWindow InWindow;
        public SlidingFrameWindow OutWindow;
        public SlidingFrameWindow PeopleWindow;
        public SlidingFrameWindow OnlineViewerWindow;
        /// <summary>
        /// Created in LogonComplete if it doesn't exist yet, and stopped in ShutDown.
        /// </summary>
        public DropDirectoryMonitor DropDirectoryMonitor;

        public MainWindow()
        {
            // The window registers itself before InitializeComponent, so any code reached during
            // initialisation already finds it through App.
            App.MainAppWindow = this;
            InitializeComponent();
            OpenWindowCombo.ItemTemplateSelector = new PackageComboTemplateSelector();
            OpenWindowCombo.Items.Add(_createNewItem);
            // Strip menu commands reach RunCommand without a parameter.
            StripMenu.ButtonClick += cmd => RunCommand(cmd, null);
            // A device click moves this window and its sliding windows to that screen.
            ControlBox.DeviceClick += screen => Move(screen);
            SetDefaultTrayIcon();
            if (App.StartMinimized)
                WindowState = WindowState.Minimized;
        }

        #region Start
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.LogStartupTiming("MainWindow loaded");
            // A failure to create the tray icon is logged and does not stop the start.
            try { TrayIcon.ForceCreate(false); } catch (Exception ex) { App.LogException(ex, "TrayIcon"); }
            App.LoadTheme();
            App.StartMemoryMonitor();
            App.SplashScreen?.TrackWindow(this);
            // If the screen is below the minimum resolution, the program exits without asking, and
            // no logon is attempted.
            if (!App.CheckForMinimumResolution())
            {
                ShutDown(false);
                return;
            }
            StartLogon();
        }

        /// <summary>
        /// First run page, else the saved user logs straight on, else the list of users, else the
        /// setup wizard.
        /// </summary>
        void StartLogon()
        {
            // When FirstRun reports true, the start stops here after the splash screen is
            // dismissed.
            if (App.FirstRun())
            {
                App.DismissSplashScreen();
                return;
            }
            string email = App.CurrentUserEmail;
            // The saved password is read only when an email address is known.
            string savedPassword = string.IsNullOrEmpty(email) ? "" : App.SavedPassword;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(savedPassword))
            {
                App.UpdateSplashStatus("logging on " + email);
                // With both an address and a saved password, the user logs on without seeing a
                // page; LogonComplete follows once StatusPage has finished.
                App.StatusPage.Logon(email, savedPassword, true);
                return;
            }
            ShowLogon();
        }

        /// <summary>The logon page (with the known users), or the setup wizard when there are none.</summary>
        public void ShowLogon()
        {
            App.DismissSplashScreen();
            // For example, with two known users the list page opens. With none, the wizard runs,
            // and the plain logon page opens only if the wizard reports that it didn't start.
            if (App.LogonListPage.UserCount > 0)
                FrameNavigate(App.LogonListPage, true);
            else if (!App.StartupWizard())
                FrameNavigate(App.LogonPage, true);
        }

        /// <summary>
        /// Called by StatusPage once a user is logged on: the home page, then what the program was
        /// started with.
        /// </summary>
        public void LogonComplete()
        {
            // The monitor is created only once, so logging on again reuses it.
            if (DropDirectoryMonitor == null)
                DropDirectoryMonitor = new DropDirectoryMonitor(); // the People page sweeps it as it loads its books
            App.LoadAddressBooks();
            App.CleanDataDir();
            App.FoldersPage.SetupFolders(); // In, Out, People and Search, then the welcome page's user info
            EmailLibrary.EmailNotificationWriter.NotificationsFolderPath = App.GetNotificationsFolder(); // the user's own, where the readers look
            App.SettingsPage.UpdateUserSettings();
            App.SettingsPage.LoadSyncSettings();
            FrameNavigate(App.WelcomePage, true);
            StripMenu.Visibility = btnMainLighthouse.Visibility = Visibility.Visible; // hidden by the first run page and the wizard
            App.DismissSplashScreen();
            if (App.GetUserSettingBool("WakeWordEnabled"))
                StartWakeWordListening();
            // Reminders, email, push notifications and the pending start inputs are handled once
            // per process, however many times a user logs on.
            if (!_startDone)
            {
                _startDone = true;
                App.RemindersPage.CheckDue(); // the page's timer shows reminders from now on
                App.InitEmailMasterPage();
                // The task is discarded without being awaited; InitPushNotifications catches and
                // logs its own exceptions, so none is lost unobserved.
                _ = InitPushNotifications();
                if (!string.IsNullOrEmpty(App.PendingIncomingUrl))
                {
                    // The pending URL is copied and cleared before use, so it is consumed only
                    // once.
                    string url = App.PendingIncomingUrl;
                    App.PendingIncomingUrl = null;
                    App.NavigateURL(url);
                }
                if (!string.IsNullOrEmpty(App.PendingStartupCommand))
                {
                    // As with the URL, the command is cleared before it runs.
                    string command = App.PendingStartupCommand;
                    App.PendingStartupCommand = null;
                    App.LogEvent("MainWindow: running pending startup command " + command);
                    RunCommand(command, null);
                }
                // Files, mitaren:// links and --share go on as a second start's do; /command: and the
                // http address were taken by OnStartup and ran above.
                ProcessCommandLines(App.CommandLineArguments.Where(a => !a.StartsWith("/command:", StringComparison.OrdinalIgnoreCase) && !App.IsHttpUrl(a)).ToList());
            }
        }

        public void ShowSetupWizard()
        {
            App.StartupWizard(StartupWizardWindow.Mode.FirstRunMessageMode);
        }

        public async Task InitPushNotifications()
        {
            try
            {
                await PushNotificationManager.InitWithCascade();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "InitPushNotifications");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Runs one of the commands CommandRegistry lists (by name or alias, any case), and the
        /// few the menus raise beside them (exit, chat, queued, flagged).
        /// </summary>
        public void RunCommand(string command, object param = null)
        {
            // A null or empty command does nothing.
            if (string.IsNullOrEmpty(command))
                return;
            var info = CommandRegistry.Lookup(command);
            // The registry maps aliases to a canonical name. Text the registry doesn't know is
            // lowercased and still tried, so "EXIT" reaches the exit case.
            string name = info != null ? info.Name : command.ToLowerInvariant();
            App.LogEntry("commands", "MainWindow.RunCommand(" + command + ")");
            // Any exception from a command is logged here instead of reaching the caller, such as
            // the strip menu handler.
            try
            {
                switch (name)
                {
                    // Navigation
                    case "home": FrameNavigate(App.WelcomePage, true); break;
                    case "folders":
                        FrameNavigate(App.FoldersPage.InFolderPage, true);
                        App.FoldersPage.InFolderPage.SetOpeningPivot(); // new items, else recent ones
                        break;
                    case "navigate":
                        // A non-empty string parameter is opened as an address; with any other
                        // parameter, the browser window is opened empty and brought to the front.
                        if (param is string url && url.Length > 0)
                            App.NavigateURL(url);
                        else
                        {
                            // The browser window is set up before App.BrowserWindow is used, both
                            // here and for search.
                            App.InitMitarenBrowserWindow(this);
                            App.BrowserWindow.Show();
                            App.BrowserWindow.Activate();
                        }
                        break;
                    case "search":
                        App.InitMitarenBrowserWindow(this);
                        App.BrowserWindow.RunCommand("search", param);
                        break;
                    case "lobby":
                    case "chat":
                        FrameNavigate(App.LobbyPage, true); break;
                    case "fileexplorer": OpenFileExplorer(param as string, null); break;
                    case "reminders": FrameNavigate(App.RemindersPage, true); break;

                    // Email
                    case "email": App.ShowEmailPage("email"); break;
                    case "drafts": ToggleDrafts(); break;

                    // Compose
                    case "compose":
                        var composePage = NewPackage("Multimedia");
                        // Compose with the parameter "facebook", in any case, also adds the share
                        // option to the new package.
                        if ("facebook".Equals(param as string, StringComparison.OrdinalIgnoreCase))
                            composePage?.AddFacebookShareOption();
                        break;
                    case "playlist": FrameNavigate(new AttachFilePage(BrowseMode.Media, true), true); break;
                    case "feedback":
                    case "bug":
                        // Both commands open a package addressed to the support contact; the
                        // subject depends on which name came in.
                        NewPackage("Multimedia", name == "bug" ? "Bug report" : "Feedback", new Contact("Mitaren Support", "support@vendor.example", ""));
                        break;
                    case "newyoutubeveam":
                    case "attachyoutube":
                        // The parameter, if it is a string, is passed on to the package page's
                        // youtube command.
                        NewPackage("Multimedia")?.RunCommand("youtube", param as string);
                        break;

                    // Recording
                    case "screenshot": NewPackage("Multimedia")?.RunCommand("screenshot", null); break;
                    case "recordscreen": NewPackage("Multimedia")?.RunCommand("recordscreen", null); break;
                    case "recordvideo": NewPackage("Multimedia")?.RunCommand("video", null); break;
                    case "recordaudio": NewPackage("Multimedia")?.RunCommand("voice", null); break;

                    // Channels
                    case "channels":
                        // When the channels page can't be shown, the channel list inside the
                        // folders page is opened instead.
                        if (!App.ShowChannelsPage())
                            FrameNavigate(App.FoldersPage.ChannelListPage, true);
                        break;
                    case "userchannels": App.ShowUserChannelsPage(); break;
                    case "discover":
                    case "recommended":
                        FrameNavigate(App.FoldersPage.ChannelListPage, true);
                        App.FoldersPage.ChannelListPage.RunCommand("discover");
                        break;
                    case "channelsync": App.StatusPage.SyncNow(); break;
                    case "unviewedpackages": ShowInFolder("unviewed"); break;

                    // Browser
                    case "youtube": App.ShowYoutubeSearchWindow(this); break;
                    case "games": App.ShowGamesPage(); break;

                    // Social
                    case "facebook": App.ShowFacebookPage(); break;
                    case "socialimport": FrameNavigate(App.SocialImportPage, true); break;
                    case "discussions": FrameNavigate(App.DiscussionsPage, true); break;
                    case "cast": App.ShowCastPage(); break;
                    case "logofffacebook": App.FacebookPage.Logoff(); break;

                    // Status
                    case "status":
                        FrameNavigate(App.StatusPage, true);
                        // A channel passed as the parameter also becomes the channel that the
                        // status page syncs.
                        if (param is SSChannel channel)
                            App.StatusPage.SetSyncChannel(channel);
                        break;
                    case "downloads": FrameNavigate(App.StatusPage, true); break;
                    case "errorflag":
                        FrameNavigate(App.StatusPage, true);
                        // The error flag opens the status page on its diagnostics tab.
                        App.StatusPage.tabDiagnostics.IsSelected = true;
                        break;
                    case "uploads": FrameNavigate(App.FoldersPage.OutFolderPage, true); break;
                    case "notifications": FrameNavigate(App.AccountSummaryPage, true); break;
                    case "queue":
                        // The command text as it came in decides which view opens: "flagged" in
                        // any case opens flagged, and any other text opens queued.
                        ShowInFolder(command.Equals("flagged", StringComparison.OrdinalIgnoreCase) ? "flagged" : "queued"); break;

                    // Account
                    case "settings": FrameNavigate(App.SettingsPage, true); break;
                    case "userprofile": FrameNavigate(new Tutorials.UserProfileSetupPage(), true); break;
                    case "emailsettings": FrameNavigate(new EmailSettingsPage(), true); break;
                    case "syncsettings": FrameNavigate(new SyncSettingsPage(), true); break;
                    case "updates": FrameNavigate(App.UpdatePage, true); break;
                    case "about": MessageWindow.ShowMessageWindow(App.BuildInfo, "about mitaren"); break;
                    case "logoff": App.LogOff(true); break;
                    case "people": FrameNavigate(App.FoldersPage.PeoplePage, true); break;
                    case "help": MessageWindow.ShowMessageWindow(CommandRegistry.GetHelpText(param as string), "mitaren commands"); break;

                    // System
                    case "ask":
                    case "speech":
                        App.ShowAskWindow(); break;
                    case "tutorial": ShowSetupWizard(); break;
                    case "support": ToggleHelp(); break;
                    case "exit": App.CloseApp(true); break;

                    // Internal
                    case "processcmdline": ProcessCommandLines(App.CommandLineArguments); break;
                    case "menu": StripMenu.ToggleMenu(); break;
                    case "showstripmenu": StripMenu.ShowMenu(true); break;
                    case "closestripmenu": StripMenu.ShowMenu(false); break;
                    case "anchor": ShowTopPanel(true); break;

                    default:
                        // Unknown commands are both logged and shown in a balloon, and nothing
                        // else happens.
                        App.LogEvent("MainWindow.RunCommand: unknown command " + command);
                        App.ShowBalloonNotification("unknown command: " + command);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The command text as it came in, not the resolved name, is logged with the
                // exception.
                App.LogException(ex, "MainWindow.RunCommand(" + command + ")");
            }
        }

        void ShowInFolder(string folderCommand)
        {
            FrameNavigate(App.FoldersPage.InFolderPage, true);
            App.FoldersPage.InFolderPage.RunCommand(folderCommand);
        }

        /// <summary>
        /// Command lines handed to the program: /command:x, mitaren:// links, web addresses,
        /// --share file, and files to view.
        /// </summary>
        public void ProcessCommandLines(IList<string> lines)
        {
            // The loop uses an index because --share takes the next argument as its file. For
            // ["--share", "a.txt", "b.pdf"], a.txt is shared and b.pdf is viewed if it exists.
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                    continue;
                // The checks run in this order: /command:, the program's link scheme, http
                // addresses, --share, and then existing files other than .exe. A line that matches
                // none of them is ignored.
                if (line.StartsWith("/command:", StringComparison.OrdinalIgnoreCase))
                    RunCommand(line.Substring("/command:".Length), null);
                else if (line.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
                    HandleUWPUri(new Uri(line));
                else if (App.IsHttpUrl(line))
                    App.NavigateURL(line);
                else if (line == "--share" && i + 1 < lines.Count)
                    HandleShareFiles(new[] { lines[++i] });
                else if (File.Exists(line) && !line.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    ViewFile(line);
            }
        }

        /// <summary>
        /// mitaren://runcommand?command=name[&amp;param=value], or mitaren://name/value.
        /// </summary>
        public void HandleUWPUri(Uri uri)
        {
            App.LogEvent("HandleUWPUri: " + uri);
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            // The host names the command. A link with host help and path /compose runs help with
            // the parameter compose. With host runcommand, the command and parameter are taken
            // from the query instead.
            string command = uri.Host;
            string param = query["param"];
            // In the runcommand form, a missing command key gives null, which RunCommand ignores.
            if (command.Equals("runcommand", StringComparison.OrdinalIgnoreCase))
                command = query["command"];
            else if (param == null && uri.AbsolutePath.Length > 1)
                param = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
            RunCommand(command, param);
        }

        /// <summary>
        /// A link into the program's web pages: a command, or a package to play, or a channel.
        /// </summary>
        public bool HandleMitarenURL(string url)
        {
            App.LogEvent("HandleMitarenURL: " + url);
            NameValueCollection query;
            // A string that isn't a valid URI gives false instead of throwing.
            try { query = HttpUtility.ParseQueryString(new Uri(url).Query); }
            catch (UriFormatException) { return false; }
            // The keys are checked in this order: command, then packageid, then channel. The
            // method returns false when none of them has a value.
            if (!string.IsNullOrEmpty(query["command"]))
            {
                RunCommand(query["command"], query["param"]);
                return true;
            }
            if (!string.IsNullOrEmpty(query["packageid"]))
            {
                App.PlayPackage(query["packageid"]);
                return true;
            }
            if (!string.IsNullOrEmpty(query["channel"]))
            {
                RunCommand("channels", null);
                return true;
            }
            return false;
        }

        public void HandleShareFiles(string[] paths)
        {
            var page = NewPackage("Multimedia");
            // If no package page could be created, nothing is attached.
            if (page == null)
                return;
            // Paths that don't exist are skipped; the remaining files are all attached to the same
            // new package.
            foreach (var path in paths.Where(File.Exists))
                page.AttachFile(path);
        }

        public void OpenFileExplorer(string path, ComposePackagePage packagePage)
        {
            // An existing file is attached to the given package, or viewed when there is no
            // package. Any other path opens a folder in Explorer.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                if (packagePage != null)
                    packagePage.AttachFile(path);
                else
                    ViewFile(path);
                return;
            }
            // A missing or non-folder path falls back to the program's documents folder.
            string folder = !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : App.GetMitarenDocumentsDirectory();
            // The folder is quoted so that paths with spaces reach Explorer as one argument.
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
        }

        /// <summary>Hides the draft (compose) window shown, else shows the latest one.</summary>
        public void ToggleDrafts()
        {
            // The first visible draft window is hidden. If none is visible, the most recently
            // added draft window is shown; with no drafts at all, SwitchToOpenWindow gets null and
            // does nothing.
            var w = _slidingWindows.FirstOrDefault(s => s.PackagePage != null && s.IsVisible);
            if (w != null)
                w.SlideUpAndHide(true);
            else
                SwitchToOpenWindow(_slidingWindows.LastOrDefault(s => s.PackagePage != null)?.PackagePage);
        }

        public void ToggleHelp()
        {
            // A visible help window is hidden; otherwise FrameNavigate shows help, reusing its
            // window if one exists.
            var w = _slidingWindows.FirstOrDefault(s => s.CurrentPage == App.HelpPage);
            if (w != null && w.IsVisible)
                w.SlideUpAndHide(true);
            else
                FrameNavigate(App.HelpPage, true);
        }
        #endregion

        #region Pages and sliding windows
        /// <summary>
        /// Shows a page: as an overlay in a sliding window over the panel (returned), or in the
        /// main window's own frame.
        /// </summary>
        public SlidingFrameWindow FrameNavigate(System.Windows.Controls.Page page, bool isOverlay = false)
        {
            // A null page returns null and shows nothing.
            if (page == null)
                return null;
            App.LogEntry("commands", "MainWindow.FrameNavigate(" + page.GetType().Name + ", " + isOverlay + ")");
            // Without the overlay flag, the page goes into the main window's own frame, and there
            // is no sliding window to return.
            if (!isOverlay)
            {
                TargetFrame.Navigate(page);
                return null;
            }
            // A window already showing this page instance is reused, so this path never opens a
            // second window for the same page.
            var window = _slidingWindows.FirstOrDefault(w => w.CurrentPage == page);
            if (window == null)
            {
                window = new SlidingFrameWindow();
                // A page without a title is labelled with its type name.
                window.TitleBarText = page.Title ?? page.GetType().Name;
                window.NavigatePage(page);
                AddSlidingWindow(window);
            }
            window.SlideDown(true);
            SetOpenWindowComboItem(window);
            return window;
        }

        public void FrameNavigateBack()
        {
            // The current sliding window is hidden if this window manages it; otherwise the main
            // frame goes back one page if it can.
            var window = SlidingFrameWindow.CurrentWindow;
            if (window != null && _slidingWindows.Contains(window))
                window.SlideUpAndHide(true);
            else if (TargetFrame.CanGoBack)
                TargetFrame.GoBack();
        }

        /// <summary>
        /// The window is registered before it is returned, so it already has its combo entry and
        /// number.
        /// </summary>
        SlidingFrameWindow NewSlidingWindow()
        {
            var window = new SlidingFrameWindow();
            AddSlidingWindow(window);
            return window;
        }

        /// <summary>
        /// A new package (veam) in its own sliding window. sendToContact is a Contact to send to,
        /// or a tag text; channel a channel to publish to; pageData a web page to attach.
        /// </summary>
        public ComposePackagePage NewPackage(string categoryName = "Multimedia", string subject = null, object sendToContact = null,
            string description = null, TelmeToChannel channel = null, WebPageData pageData = null, string lstAttachmentOptions = null)
        {
            App.LogEntry("commands", "MainWindow.NewPackage(" + categoryName + ")");
            var window = NewSlidingWindow();
            // lstAttachmentOptions, when given, replaces categoryName as the page's category
            // argument.
            var page = window.CreateNewPackagePage(lstAttachmentOptions ?? categoryName ?? "Multimedia", description);
            if (!string.IsNullOrEmpty(subject))
            {
                page.UseDefaultSubject = false;
                page.txtSubject.Text = subject;
            }
            // A Contact becomes an email recipient and a non-empty string becomes the tag text;
            // any other value is ignored.
            if (sendToContact is Contact contact)
                page.AddEmailRecipient(contact);
            else if (sendToContact is string tag && tag.Length > 0)
                page.Tagger.Text = tag;
            if (channel != null)
                page.AddUserChannelPublishTo(channel);
            if (pageData != null)
                page.AttachWebPage(pageData);
            // The new window is shown and selected in the combo; the selection guard stops that
            // from opening another package.
            window.SlideDown(true);
            SetOpenWindowComboItem(window);
            return page;
        }

        public ComposePackagePage NewResponsePackage(SSPackageListItem packagelistitem, string responseType)
        {
            // For example, responseType "reply" and subject "Trip" give "reply: Trip"; a null item
            // gives "reply: ".
            var page = NewPackage("Multimedia", responseType + ": " + packagelistitem?.Subject);
            page?.AddPackageReference(packagelistitem, responseType);
            return page;
        }

        public ComposePackagePage NewAttachmentPackage(string file, string responseType)
        {
            var page = NewPackage("Multimedia", responseType);
            page?.AttachFile(file);
            return page;
        }

        /// <summary>The package of the given window, or a new one when it holds none.</summary>
        public ComposePackagePage OpenExistingPackageFromWindow(Window ownerWindow)
        {
            // A window that isn't a sliding window, or holds no package, gets a new package
            // instead.
            var page = (ownerWindow as SlidingFrameWindow)?.PackagePage;
            return page ?? NewPackage("Multimedia");
        }

        public void SwitchToOpenWindow(ComposePackagePage page)
        {
            // A null page, or a page with no window, does nothing.
            var window = page?.m_SlidingFrameWindow;
            if (window == null)
                return;
            window.SlideDown(true);
            SetOpenWindowComboItem(window);
        }

        /// <summary>
        /// Each of these viewers opens in a new sliding window of its own and reuses no existing
        /// one.
        /// </summary>
        public void ViewFile(string file)
        {
            NewSlidingWindow().ViewFile(file);
        }

        public void ViewPackage(SSPackageListItem item)
        {
            NewSlidingWindow().ViewPlaylist(item);
        }

        public void ViewOnline(SSPackageListItem item)
        {
            NewSlidingWindow().ViewPlaylist2(item);
        }

        public void CastPackage(SSPackageListItem item)
        {
            NewSlidingWindow().CastPlaylist(item);
        }

        public void CastYoutube(string id, string title, string thumbnail)
        {
            NewSlidingWindow().CastYoutube(id, title, thumbnail);
        }

        public ContactProfilePage OpenContactPage(Contact contact, string tab = null)
        {
            var window = NewSlidingWindow();
            var page = window.OpenContactPage(contact, tab);
            window.SlideDown(true);
            return page;
        }

        public void RunOnlineViewer(string url, bool addCredentials)
        {
            // The viewer page is created once and kept on FoldersPage. Its window is created again
            // only if it is missing or has been removed from the list.
            if (App.FoldersPage.OnlineViewerPage == null)
                App.FoldersPage.OnlineViewerPage = new OnlineViewerPage();
            if (OnlineViewerWindow == null || !_slidingWindows.Contains(OnlineViewerWindow))
            {
                OnlineViewerWindow = NewSlidingWindow();
                OnlineViewerWindow.OnlineViewer();
            }
            App.FoldersPage.OnlineViewerPage.Navigate(url, addCredentials);
            OnlineViewerWindow.SlideDown(true);
        }

        public void RunOnlineViewerCommand(string command)
        {
            // The command is joined to the web pages address with a slash and opened with
            // credentials.
            RunOnlineViewer(App.WebPagesUrl + "/" + command, true);
        }

        public void LogonFacebook()
        {
            // The page is given its sliding window before the session starts.
            App.FacebookPage.SlidingWindow = FrameNavigate(App.FacebookPage, true);
            App.FacebookPage.InitializeFacebookSession();
        }

        public void InitializeFacebook(bool bPopupOnlyIfLogonFails)
        {
            App.FacebookPage.InitializeFacebookSession(bPopupOnlyIfLogonFails);
        }

        public void AddSlidingWindow(SlidingFrameWindow window)
        {
            // Null windows and windows already registered are ignored, so no combo entry is ever
            // duplicated.
            if (window == null || _slidingWindows.Contains(window))
                return;
            _slidingWindows.Add(window);
            OpenWindowCombo.Items.Add(new OpenWindow(window));
            RenumberOpenWindows();
        }

        public void RemoveSlidingWindow(SlidingFrameWindow window)
        {
            // Removing an unknown window is harmless: both removals find nothing, and the
            // numbering is simply redone.
            _slidingWindows.Remove(window);
            var item = FindOpenWindow(window);
            if (item != null)
                OpenWindowCombo.Items.Remove(item);
            if (window == OnlineViewerWindow) OnlineViewerWindow = null;
            if (window == InWindow) InWindow = null;
            if (window == OutWindow) OutWindow = null;
            if (window == PeopleWindow) PeopleWindow = null;
            RenumberOpenWindows();
        }

        public void UpdateSlidingWindow(SlidingFrameWindow window)
        {
            FindOpenWindow(window)?.Update();
            // Refresh makes the combo redraw the updated title.
            OpenWindowCombo.Items.Refresh();
        }

        public void RefreshOpenWindowTitle(SlidingFrameWindow window)
        {
            UpdateSlidingWindow(window);
        }

        public void SetOpenWindowComboItem(SlidingFrameWindow window)
        {
            var item = FindOpenWindow(window);
            if (item == null)
                return;
            // The guard is set around the change so that OpenWindowCombo_SelectionChanged returns
            // at once instead of acting on it.
            _selectingOpenWindow = true;
            OpenWindowCombo.SelectedItem = item;
            _selectingOpenWindow = false;
        }

        OpenWindow FindOpenWindow(SlidingFrameWindow window)
        {
            return OpenWindowCombo.Items.OfType<OpenWindow>().FirstOrDefault(o => o.SlidingWindow == window);
        }

        void RenumberOpenWindows()
        {
            // Real windows are numbered from 1 in combo order, skipping the create-new entry;
            // three windows get "1", "2" and "3". The strip menu's draft count is the number of
            // windows that hold a package.
            int i = 1;
            foreach (var item in OpenWindowCombo.Items.OfType<OpenWindow>().Where(o => !o.IsCreateNewPlaceholder))
                item.IndexLabel = (i++).ToString();
            StripMenu.DraftCount = _slidingWindows.Count(w => w.PackagePage != null);
        }

        private void OpenWindowCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingOpenWindow)
                return;
            var item = OpenWindowCombo.SelectedItem as OpenWindow;
            if (item == null)
                return;
            // The create-new entry opens a package, whose own selection then moves the combo to
            // the new window.
            if (item.IsCreateNewPlaceholder)
                NewPackage("Multimedia");
            else
                item.SlidingWindow?.SlideDown(true);
        }

        // Picking the entry already selected (a minimised window is made the selected one) changes no selection.
        private void OpenWindowCombo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(OpenWindowCombo, e.OriginalSource as DependencyObject);
            if (container != null && OpenWindowCombo.ItemContainerGenerator.ItemFromContainer(container) == OpenWindowCombo.SelectedItem)
                OpenWindowCombo_SelectionChanged(OpenWindowCombo, null);
        }

        public void HideAllOtherWindows(SlidingFrameWindow keep)
        {
            // The loop runs over a copy, and each window can decline to be hidden through
            // ShouldHide.
            foreach (var window in _slidingWindows.ToList())
                if (window != keep && window.IsVisible && window.ShouldHide())
                    window.Hide();
        }

        public void HideAllWindows()
        {
            foreach (var window in _slidingWindows.ToList())
                if (window.IsVisible)
                    window.Hide();
        }

        public void CloseAllWindows()
        {
            foreach (var window in _slidingWindows.ToList())
            {
                try { window.Close(); } catch (Exception ex) { App.LogException(ex, "CloseAllWindows"); }
                // This comes after Close and is harmless if closing has already removed the
                // window.
                RemoveSlidingWindow(window);
            }
        }

        public void CloseAllPlayerWindows(SlidingFrameWindow except)
        {
            foreach (var window in _slidingWindows.Where(w => w != except && w.IsPlayerWindow).ToList())
            {
                try { window.Close(); } catch (Exception ex) { App.LogException(ex, "CloseAllPlayerWindows"); }
                RemoveSlidingWindow(window);
            }
        }

        /// <summary>Keeps the visible sliding windows over the panel after the main window moves or resizes.</summary>
        public void MoveAndResizeWindows()
        {
            // Only visible windows are placed on the panel; hidden ones keep their old position.
            foreach (var window in _slidingWindows.Where(w => w.IsVisible).ToList())
                window.Resize(PanelLeft, PanelTop, PanelWidth, PanelHeight);
        }

        public void ShowChannelLoadingOverlay(SSChannel channel)
        {
            txtChannelLoading.Text = "loading " + (channel?.Name ?? "channel") + "...";
            ChannelLoadingOverlay.Visibility = Visibility.Visible;
        }

        public void HideChannelLoadingOverlay()
        {
            ChannelLoadingOverlay.Visibility = Visibility.Collapsed;
        }

        public bool NowPlaying(PlaylistViewer viewer)
        {
            return NowPlayingWindowInstance().NowPlaying(viewer);
        }

        public bool NowPlaying(HtmlPlaylistViewer viewer)
        {
            return NowPlayingWindowInstance().NowPlaying(viewer);
        }

        NowPlayingWindow NowPlayingWindowInstance()
        {
            // The window is created once; its Closed handler clears the field, so the next call
            // builds a new one.
            if (_nowPlayingWindow == null)
            {
                _nowPlayingWindow = new NowPlayingWindow { Owner = this };
                _nowPlayingWindow.Closed += (s, e) => _nowPlayingWindow = null;
            }
            return _nowPlayingWindow;
        }

        public void CloseNowPlayingWindow()
        {
            _nowPlayingWindow?.Close();
            // The field is cleared even when no window is open.
            _nowPlayingWindow = null;
        }

        public void SetNowPlayingTimeText(string time)
        {
            _nowPlayingWindow?.SetVideoTime(time);
        }

        public void UpdateOutgoingCount()
        {
            StripMenu.MessagesUploading = App.PackagesPreparing;
        }
        #endregion

        #region Panel geometry
        /// <summary>The area under the top panel that the sliding windows cover, in screen units.</summary>
        public double PanelLeft => WindowState == WindowState.Maximized ? App.ScreenLeft : Left;
        /// <summary>
        /// Maximized, the panel comes from App's screen area; otherwise it comes from the window
        /// itself. Below the top panel, ScreenTop 0 with a panel 60 high gives PanelTop 60, and
        /// ScreenHeight 1040 gives PanelHeight 980.
        /// </summary>
        public double PanelTop => (WindowState == WindowState.Maximized ? App.ScreenTop : Top) + TopPanel.ActualHeight;
        public double PanelWidth => WindowState == WindowState.Maximized ? App.ScreenWidth : ActualWidth;
        /// <summary>
        /// Max(0, …) keeps the height from going negative when the window is shorter than its top
        /// panel.
        /// </summary>
        public double PanelHeight => Math.Max(0, (WindowState == WindowState.Maximized ? App.ScreenHeight : ActualHeight) - TopPanel.ActualHeight);

        public void ShowTopPanel(bool bShow)
        {
            // A collapsed top panel has an ActualHeight of 0 after layout, so the panel area then
            // starts at the window's top.
            TopPanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            MoveAndResizeWindows();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MoveAndResizeWindows();
        }
        #endregion

        #region Window state
        public void Max()
        {
            // Show comes first because Min(true) can leave the window hidden as well as minimized.
            Show();
            WindowState = WindowState.Maximized;
            Activate();
        }

        public void Min(bool bHideToTray = false)
        {
            WindowState = WindowState.Minimized;
            // With the flag set, the window is also hidden, so only the tray icon remains;
            // TrayIconClicked checks IsVisible to restore it.
            if (bHideToTray)
                Hide();
        }

        public void Normal()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        public void HideWindow(string how)
        {
            // Only "Min" minimizes; any other value hides the window.
            if (how == "Min")
                Min(false);
            else
                Hide();
        }

        public void RestoreFromRecorder()
        {
            // Unlike Normal, this keeps a maximized window maximized and restores only a minimized
            // one.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Show();
            Activate();
        }

        public void TaskBarClicked()
        {
            if (WindowState == WindowState.Minimized)
                Normal();
        }

        public void TrayIconClicked()
        {
            // Clicking the tray icon restores a hidden or minimized window and always clears the
            // alert icon.
            if (!IsVisible || WindowState == WindowState.Minimized)
                Normal();
            SetTrayIconAlert(false);
        }

        /// <summary>Moves the window, and its sliding windows, to another screen.</summary>
        public void Move(WpfScreen screen)
        {
            if (screen == null)
                return;
            var state = WindowState;
            // The window is switched to Normal so that Left and Top take effect; the previous
            // state, such as Maximized, is then applied again on the new screen.
            WindowState = WindowState.Normal;
            Left = screen.WorkingArea.Left;
            Top = screen.WorkingArea.Top;
            WindowState = state;
            foreach (var window in _slidingWindows.ToList())
                window.Move(screen);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing hides every sliding window; any other state change moves the visible ones
            // back over the panel.
            if (WindowState == WindowState.Minimized)
                HideAllWindows();
            else
                MoveAndResizeWindows();
        }

        private void TopPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles between maximized and normal. Otherwise the top panel drags
            // the window, and DragMove is called only while the button is down, as it requires.
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Maximized) Normal(); else Max();
            }
            else if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void btnMainLighthouse_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("home", null);
        }

        private void ControlBox_ButtonClick(string command)
        {
            // The control box's own buttons are handled here; any other name is run as a command.
            switch (command)
            {
                case "btnMin": Min(false); break;
                case "btnMax": Max(); break;
                case "btnNormal": Normal(); break;
                case "btnClose": ShutDown(true); break;
                default: RunCommand(command, null); break;
            }
        }

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        /// <summary>Puts the main window back at the bottom of the z-order (behind its sliding windows).</summary>
        public static void SendWinZ()
        {
            var window = App.MainAppWindow;
            if (window == null)
                return;
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // The flags keep the size, position and activation as they are. An insert-after handle
            // of 1 is the Win32 HWND_BOTTOM position.
            const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOACTIVATE = 0x10;
            SetWindowPos(handle, new IntPtr(1), 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }
        #endregion

        #region Tray icon
        public void SetDefaultTrayIcon()
        {
            // The standard system icons are used for the normal, error and alert states.
            TrayIcon.Icon = System.Drawing.SystemIcons.Application;
            TrayIcon.ToolTipText = "Mitaren";
        }

        public void SetErrorTrayIcon()
        {
            TrayIcon.Icon = System.Drawing.SystemIcons.Error;
            TrayIcon.ToolTipText = "Mitaren - " + (App.ConnectionErrorReason ?? "connection error");
        }

        public void SetTrayIconAlert(bool bAlert)
        {
            // Clearing the alert puts the error icon back while App reports connection errors, and
            // the default icon otherwise.
            if (bAlert)
                TrayIcon.Icon = System.Drawing.SystemIcons.Information;
            else if (App.ConnectionErrors)
                SetErrorTrayIcon();
            else
                SetDefaultTrayIcon();
        }
        #endregion

        #region Wake word
        public void StartWakeWordListening()
        {
            try
            {
                // The listener is created and subscribed only once; later calls reuse it, so its
                // handlers are never attached twice.
                if (App.WakeWordListener == null)
                {
                    App.WakeWordListener = new SpeechLibrary.WakeWordListener();
                    // Recognition events are posted to this window's dispatcher, so commands run
                    // on the UI thread whichever thread raises them.
                    App.WakeWordListener.WakeWordRecognized += (s, phrase) => Dispatcher.BeginInvoke(new Action(() => RunCommand("ask", null)));
                    App.WakeWordListener.CommandRecognized += (s, command) => Dispatcher.BeginInvoke(new Action(() => App.RunVoiceCommand(command)));
                    App.WakeWordListener.DebugMessage += (s, message) => App.LogEvent("[WakeWord] " + message);
                }
                // A missing or null setting falls back to the default phrase.
                App.WakeWordListener.SetWakePhrase(App.GetUserSetting("WakeWordPhrase", "Hey Mitaren") ?? "Hey Mitaren");
                // The listener is started only if it isn't already listening; the phrase above is
                // set either way.
                if (!App.WakeWordListener.IsListening)
                    App.WakeWordListener.StartListening();
                App.WelcomePage?.UpdateWakeWordStatus();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "StartWakeWordListening");
            }
        }

        public void StopWakeWordListening()
        {
            // The welcome page's wake-word status is updated even when nothing was listening.
            if (App.WakeWordListener != null && App.WakeWordListener.IsListening)
                App.WakeWordListener.StopListening();
            App.WelcomePage?.UpdateWakeWordStatus();
        }
        #endregion

        #region Shut down
        /// <summary>Ends the program, after asking when bPrompt is set.</summary>
        public void ShutDown(bool bPrompt)
        {
            // A second call while a shutdown is in progress does nothing.
            if (_shuttingDown)
                return;
            // Answering anything but Yes cancels the exit and leaves everything running.
            if (bPrompt && MessageWindow.ShowMessageWindow("do you want to exit mitaren?", "exit", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            // The flag is set before any cleanup so that the Window_Closing raised during the
            // shutdown passes straight through.
            _shuttingDown = true;
            App.LogEvent("MainWindow.ShutDown");
            // A failure in any cleanup step is logged and skips the remaining steps, but the
            // application is still shut down.
            try
            {
                StopWakeWordListening();
                App.StatusPage?.StopSync();
                App.ScreensaverManager?.Stop();
                DropDirectoryMonitor?.Stop();
                CloseAllWindows();
                CloseNowPlayingWindow();
                TrayIcon.Dispose();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "ShutDown");
            }
            Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_shuttingDown)
                return;
            // A close that doesn't come from ShutDown is cancelled and asked about through
            // ShutDown(true); answering No keeps the window open.
            e.Cancel = true;
            ShutDown(true);
        }
        #endregion
    }
}
