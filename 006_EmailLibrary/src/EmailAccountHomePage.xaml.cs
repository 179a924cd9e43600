/*
 * Shows one account's mail and turns commands into changes of view. The constructor builds the
 * account's EmailAccountViewModel and passes on its update and log events. If that fails, the page
 * keeps the exception and most members tolerate a null ViewModel. RunCommand handles button Uids
 * and commands from outside callers. Choosing a folder runs SelectFolder, and choosing a message
 * runs ViewMessage, which reuses one lazily created viewer. CurrentMode and _currentPackage decide
 * how ShowViewerAlone splits the two grid columns. Search filters the folders' loaded package
 * lists and can replace the list shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace EmailLibrary
{
    /// <summary>
    /// The page of one mail account: its folders (FoldersList, bound to the account's
    /// EmailAccountViewModel), one folder's messages (FolderPanel, bound to the selected
    /// EmailFolderViewModel) and the message viewer beside the list (Pane mode) or alone (Full mode).
    /// </summary>
    public partial class EmailAccountHomePage : Page
    {
        /// <summary>Pane: list and viewer side by side. Full: one of them fills the page.</summary>
        public enum Mode { Pane, Full }

        /// <summary>One search hit: the message with the folder and account it is in.</summary>
        public class EmailSearchResults
        {
            public SSPackageListItem Package { get; set; }
            public EmailFolderViewModel Folder { get; set; }
            public string AccountEmail { get; set; }

            public override string ToString()
            {
                // The "g" format gives the short date and time; a folder without a name shows as
                // empty after the slash.
                return $"{Package.DateCreated:g}  {Package.OwnerName}  {Package.Subject}  ({AccountEmail}/{Folder?.Name})";
            }
        }

        /// <summary>
        /// The relayed event adds the AccountViewModel to the view model's arguments, so listeners
        /// covering several accounts can tell which one changed.
        /// </summary>
        public delegate void PackageUpdateEvent(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem);
        public event PackageUpdateEvent PackageUpdated;

        public AccountViewModel Account { get; private set; }
        public EmailAccountViewModel ViewModel { get; private set; }

        /// <summary>Set when the account's sync model could not be built; the page is then not used.</summary>
        public Exception Error { get; private set; }

        public Mode CurrentMode { get; private set; } = Mode.Pane;

        /// <summary>
        /// Created on the first ViewMessage and reused for every later message.
        /// </summary>
        private MessageViewerPage _viewer;
        /// <summary>
        /// The message on show, or null when none is open. It anchors prev/next and delete and
        /// decides whether Full mode shows the viewer alone.
        /// </summary>
        private SSPackageListItem _currentPackage;

        public EmailAccountHomePage(AccountViewModel account)
        {
            InitializeComponent();
            Account = account;
            try
            {
                // If construction throws, ViewModel stays null; most commands use ?. and do
                // nothing, while Search still reads ViewModel.FolderPath directly.
                ViewModel = new EmailAccountViewModel(account);
                ViewModel.PackageUpdated += (folder, strEvent, item) => PackageUpdated?.Invoke(Account, folder, strEvent, item);
                ViewModel.OnLogEvent += ViewModel_OnLogEvent;
                FoldersList.DataContext = ViewModel;
                SettingsPanel.DataContext = ViewModel;
            }
            catch (Exception ex)
            {
                Error = ex;
                EmailMasterPage.LogEvent($"EmailAccountHomePage: could not open {account?.Email}: {ex.Message}");
            }
            // The placeholder is shown even when construction failed, so the frame is never empty.
            MessageFrame.Navigate(new NoMessageSelectedPage(this));
        }

        private void ViewModel_OnLogEvent(string strEvent)
        {
            Account.LastLogEvent = strEvent;
            // LastLogEvent is set on the calling thread, but LogList is only touched through the
            // Dispatcher, so a log raised off the UI thread is safe to show.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LogList.Items.Add(strEvent);
                // Caps the list at 500 entries: the 501st entry removes the oldest.
                if (LogList.Items.Count > 500) LogList.Items.RemoveAt(0);
            }));
        }

        /// <summary>
        /// Null until a folder has been selected, because only SelectFolder sets
        /// FolderPanel.DataContext.
        /// </summary>
        private EmailFolderViewModel CurrentFolder => FolderPanel.DataContext as EmailFolderViewModel;

        /// <summary>
        /// Commands of the page, its buttons and the message viewer: refresh, logs, settings,
        /// folders (also "contacts", as the master page's folders command sends it), inbox, close,
        /// full, pane, toggleview, prev, next, delete.
        /// </summary>
        public void RunCommand(string cmd)
        {
            // The match ignores case, and a null command becomes empty and reaches the default
            // branch, which logs it as unknown.
            switch ((cmd ?? "").ToLower())
            {
                case "refresh":
                    ViewModel?.SyncImapAccount(true);
                    break;
                case "logs":
                    ShowLogs(LogPanel.Visibility != Visibility.Visible);
                    break;
                case "settings":
                    ToggleSettings();
                    break;
                case "folders":
                // "contacts" shows the same folder list as "folders".
                case "contacts":
                    FolderPanel.Visibility = Visibility.Collapsed;
                    FoldersList.Visibility = Visibility.Visible;
                    break;
                case "inbox":
                    NavigateToInbox();
                    break;
                case "close":
                    // Clearing the current message first means a later SetMode(Full) shows the
                    // list, not a stale viewer.
                    _currentPackage = null;
                    _viewer?.CancelLoad();
                    MessageFrame.Navigate(new NoMessageSelectedPage(this));
                    // In Full mode the empty viewer gives way to the list again.
                    if (CurrentMode == Mode.Full) ShowViewerAlone(false);
                    break;
                case "full":
                    SetMode(Mode.Full);
                    break;
                case "pane":
                    SetMode(Mode.Pane);
                    break;
                case "toggleview":
                    SetMode(CurrentMode == Mode.Full ? Mode.Pane : Mode.Full);
                    break;
                case "prev":
                case "next":
                    // cmd is known to be non-null here, since it matched a case; "next" steps +1,
                    // "prev" steps -1.
                    ViewAdjacent(cmd.ToLower() == "next" ? 1 : -1);
                    break;
                case "delete":
                    // The delete runs without being awaited; the command returns at once.
                    _ = DeleteCurrentMessage();
                    break;
                default:
                    EmailMasterPage.LogEvent("EmailAccountHomePage: unknown command " + cmd);
                    break;
            }
        }

        private void SetMode(Mode mode)
        {
            CurrentMode = mode;
            _viewer?.SetMode(mode);
            // Full with an open message shows the viewer alone, and Full without one shows the
            // list alone. In Pane mode ShowViewerAlone returns at once, so the widths below apply.
            ShowViewerAlone(mode == Mode.Full && _currentPackage != null);
            if (mode == Mode.Pane)
            {
                // 2* and 3* split the width 40% for the list and 60% for the viewer.
                ListColumn.Width = new GridLength(2, GridUnitType.Star);
                ViewerColumn.Width = new GridLength(3, GridUnitType.Star);
            }
        }

        /// <summary>In Full mode the open message takes the whole page, otherwise the list does.</summary>
        private void ShowViewerAlone(bool viewerAlone)
        {
            if (CurrentMode != Mode.Full) return;
            // A zero width hides a column. For example, in Full mode with a message open the list
            // is 0 and the viewer takes 1*.
            ListColumn.Width = viewerAlone ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            ViewerColumn.Width = viewerAlone ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        public void ShowSettings(bool show)
        {
            // Keeps the view model's flag in step with the panel's visibility.
            if (ViewModel != null) ViewModel.ShowSettings = show;
            SettingsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ToggleSettings()
        {
            // Toggles from the panel's visibility, not from the view model's flag.
            ShowSettings(SettingsPanel.Visibility != Visibility.Visible);
        }

        public void ShowLogs(bool show)
        {
            LogPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Opens the inbox (the first folder whose name contains "inbox").</summary>
        public void NavigateToInbox()
        {
            // ToLower makes the match ignore case, so "INBOX" matches, and so does any name
            // containing it. The first match in folder order wins. With no match, or no ViewModel,
            // the folder list is shown instead.
            var inbox = ViewModel?.Folders.FirstOrDefault(f => f.Name.ToLower().Contains("inbox"));
            if (inbox != null)
                SelectFolder(inbox);
            else
                RunCommand("folders");
        }

        public void SelectFolder(EmailFolderViewModel folder)
        {
            // A null folder is ignored.
            if (folder == null) return;
            // The folder's list is loaded before it is bound, so the message list does not bind to
            // a list that is still empty.
            folder.LoadPackageList(ViewModel?.FolderPath, false);
            FolderPanel.DataContext = folder;
            // Binding straight to the folder's items replaces any search results shown before.
            MessageList.ItemsSource = folder.PackageList?.PackageListItems;
            // Setting SelectedItem raises FoldersList_SelectionChanged. The DataContext is set
            // first, so that handler sees the folder as current and does not call SelectFolder
            // again.
            FoldersList.SelectedItem = folder;
            FoldersList.Visibility = Visibility.Collapsed;
            FolderPanel.Visibility = Visibility.Visible;
        }

        private void FoldersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The equality check stops the re-entry that SelectFolder's own SelectedItem change
            // would otherwise cause.
            if (FoldersList.SelectedItem is EmailFolderViewModel folder && folder != CurrentFolder)
                SelectFolder(folder);
        }

        private async void MessageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list holds either plain packages or EmailSearchResults, depending on what was
            // last bound to it.
            var item = MessageList.SelectedItem as SSPackageListItem
                ?? (MessageList.SelectedItem as EmailSearchResults)?.Package;
            // Reselecting the message already shown does not load it again.
            if (item != null && item != _currentPackage)
                await ViewMessage(item, MessageViewerPage.SlideDirection.None);
        }

        private void CommandButton_Click(object sender, RoutedEventArgs e)
        {
            // Each command button's Uid is the command name.
            RunCommand((sender as FrameworkElement)?.Uid);
        }

        /// <summary>Shows the message in the viewer (one viewer page is kept and reused).</summary>
        public async Task ViewMessage(SSPackageListItem packageListItem, MessageViewerPage.SlideDirection direction)
        {
            if (packageListItem == null) return;
            // Set before the first await, so commands arriving during the load already act on the
            // new message.
            _currentPackage = packageListItem;
            if (_viewer == null) _viewer = new MessageViewerPage(this);
            _viewer.SetSlideDirection(direction);
            _viewer.PrepareForNewMessage(packageListItem);
            // Navigation happens only when the frame shows something else, such as the placeholder
            // after "close".
            if (MessageFrame.Content != _viewer) MessageFrame.Navigate(_viewer);
            // This makes the viewer fill the page in Full mode and does nothing in Pane mode.
            ShowViewerAlone(true);
            await _viewer.Load(CurrentMode);
        }

        /// <summary>Opens the message after (step 1) or before (step -1) the current one in the list.</summary>
        private async void ViewAdjacent(int step)
        {
            // Rows are mapped to packages whichever kind the list holds. If the current message is
            // at index 3 and step is 1, the target is 4. If the current message is missing,
            // IndexOf gives -1: "next" opens row 0 and "prev" gives -2 and returns.
            var items = MessageList.Items.Cast<object>().Select(o => o as SSPackageListItem ?? (o as EmailSearchResults)?.Package).ToList();
            int index = items.IndexOf(_currentPackage) + step;
            if (index < 0 || index >= items.Count) return;
            MessageList.SelectedIndex = index;
            // "next" slides up and "prev" slides down.
            await ViewMessage(items[index], step > 0 ? MessageViewerPage.SlideDirection.Up : MessageViewerPage.SlideDirection.Down);
        }

        private async Task DeleteCurrentMessage()
        {
            var item = _currentPackage;
            // With no folder open, as after a search across folders, the folder is found as the
            // one whose list contains the message.
            var folder = CurrentFolder ?? ViewModel?.Folders.FirstOrDefault(f => f.PackageList?.PackageListItems.Contains(item) == true);
            if (item == null || folder == null) return;
            // The viewer closes only when the folder reports the delete succeeded.
            if (await folder.DeleteMessage(item))
                RunCommand("close");
        }

        /// <summary>
        /// Messages whose sender or reply-to contains fromto and whose subject contains keywords
        /// (empty terms match all), in the open folder or, with allFolders, in every folder. Unless
        /// the caller only wants the hits (allFolders), the open folder's list shows them.
        /// </summary>
        public IEnumerable<EmailSearchResults> Search(string fromto, string keywords, bool allFolders = false)
        {
            // The search covers every folder when asked to, or when none is open; otherwise only
            // the open folder. With no ViewModel there is nothing to search.
            var folders = allFolders || CurrentFolder == null ? ViewModel?.Folders.ToList() ?? new List<EmailFolderViewModel>() : new List<EmailFolderViewModel> { CurrentFolder };
            var results = new List<EmailSearchResults>();
            foreach (var folder in folders)
            {
                folder.LoadPackageList(ViewModel.FolderPath, false);
                // Iterating over a copy keeps the loop working even if the folder's collection
                // changes meanwhile.
                foreach (var p in folder.PackageList?.PackageListItems.ToList() ?? new List<SSPackageListItem>())
                {
                    if (Matches(fromto, p.OwnerEmail, p.OwnerName, p.ReplyToEmail) && Matches(keywords, p.Subject))
                        results.Add(new EmailSearchResults { Package = p, Folder = folder, AccountEmail = Account.Email });
                }
            }
            // The newest messages come first.
            results = results.OrderByDescending(r => r.Package.DateCreated).ToList();
            if (!allFolders)
            {
                // With no open folder, the first one is selected so the message panel becomes
                // visible. Its list is then replaced by the hits on the next line, so this order
                // matters.
                if (CurrentFolder == null && folders.Count > 0) SelectFolder(folders[0]);
                // The list is given the packages themselves, not EmailSearchResults, so it shows
                // them as it shows a folder.
                MessageList.ItemsSource = results.Select(r => r.Package).ToList();
            }
            return results;
        }

        private static bool Matches(string term, params string[] fields)
        {
            // A blank term matches everything. Otherwise the trimmed term must appear whole,
            // ignoring case, in at least one non-null field: "quarterly report" does not match
            // "report, quarterly".
            if (string.IsNullOrWhiteSpace(term)) return true;
            return fields.Any(f => f != null && f.IndexOf(term.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public async Task<bool> TestOauth()
        {
            // This returns false at once, without a test, when the view model could not be built.
            return ViewModel != null && await ViewModel.TestOauth(Account);
        }

        public async Task<bool> Test()
        {
            // As with TestOauth, this returns false when the ViewModel is null.
            return ViewModel != null && await ViewModel.Test();
        }
    }
}
