using MimeKit;
using MimeKit.Text;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EmailLibrary
{
	/// <summary>
	/// Interaction logic for EmailHomePage.xaml
	/// </summary>
	public partial class EmailHomePage : Page
	{
        public EmailContactsManager ContactsManager;
        private bool _aiWebViewInitialized = false;
        private bool _isInitialized = false;
        private System.Windows.Threading.DispatcherTimer? _searchDebounceTimer;
        private string _lastSearchText = "";

        private bool _isUpdatingSelection = false;
        private bool _isTabSwitchInProgress = false;
        private TabItem? _lastSelectedTab = null;
        private System.Windows.Threading.DispatcherTimer? _firstSyncCheckTimer;
        private int _firstSyncCheckAttempts = 0;
        private const int MAX_FIRST_SYNC_CHECK_ATTEMPTS = 60;
        private HashSet<string> _accountsCheckedForFirstSync = new HashSet<string>();
        private EmailContact? _currentPopupContact;
        private TelmeTo.SSPackageListItem? _selectedOverlayEmail;
        private EmailContact? _selectedContact;
        private bool _recentContactsLoaded = false;
        private int _contactsRetryCount = 0;
        private const int MaxContactsRetries = 20;
        private System.Windows.Threading.DispatcherTimer? _contactsRetryTimer;
        private System.Windows.Threading.DispatcherTimer? _contactsSlowRetryTimer;

        public EmailHomePage()
        {
            InitializeComponent();
            this.ContactsManager = new EmailContactsManager(EmailMasterPage.MasterPage.EmailRootDirectory);
            this.ContactsManager.OnLogEvent += ContactsManager_OnLogEvent;

            this.DataContext = ContactsManager;
            LogListGrid.Visibility = Visibility.Collapsed;

            // Load accounts and open the first one by default
            LoadAccounts();

            // Mark initialization complete
            _isInitialized = true;

            // Initialize filter button highlights (buttons are in RecentTab which is now the first tab)
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateTimeFilterButtons();
                UpdateCategoryFilterButtons();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void ContactsManager_OnLogEvent(string strEvent)
        {
            // Invoke blocks the calling thread until the entry is added. This lets the event be
            // raised from any thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The log keeps at most 100 entries, with the oldest removed first.
                LogList.Items.Add(strEvent);
                if (LogList.Items.Count > 100)
                {
                    LogList.Items.RemoveAt(0);
                }
                LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
            }));
        }

        internal void AddContactToQueue(MailboxAddress address,TelmeTo.SSPackageListItem packagelistItem, EmailFolderViewModel emailFolderViewModel)
        {
            ContactsManager.AddContactToQueue(address, packagelistItem, emailFolderViewModel);
        }

        private void ContactsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PlusButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is EmailContact contact)
            {
                ContactPanel.DataContext = contact;
                ContactPanel.Visibility = Visibility.Visible;
            }
        }

        private void MinusButton_Click(object sender, RoutedEventArgs e)
        {
            ContactPanel.Visibility = Visibility.Collapsed;
        }

        private void MessageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void MessageList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CloseLogsButton_Click(object sender, RoutedEventArgs e)
        {
            LogListGrid.Visibility = Visibility.Collapsed;
        }
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.RunCommand("close", null);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MenuDropdown.IsDropDownOpen = false;

            Button? button = sender as Button;
            // The button Uid is the command, in lower case. Only "list" and "recent" return true;
            // every other command is also passed on to the current account page.
            string strCommand = button.Uid.ToLower();

            // Run commands related to EmailHomePage
            if (RunCommand(strCommand, button)) return;

            // Run commands related Account Page
            if (EmailMasterPage.CurrentAccountPage != null)
            {
                EmailMasterPage.CurrentAccountPage.RunCommand( strCommand); 
            }
        }
        private void SearchContacts(string keywords)
        {
            ContactsManager.SetFilter(keywords);
        }

        private void RecentSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isEmpty = string.IsNullOrEmpty(RecentSearchBox.Text);
            SearchPlaceholder.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            SearchClearButton.Visibility = isEmpty ? Visibility.Collapsed : Visibility.Visible;

            // Debounce the actual search - wait 350ms after user stops typing
            if (_searchDebounceTimer == null)
            {
                // The timer is created once and restarted on each keystroke, so the search runs
                // 350 ms after the last change. Text equal to the last search does not reload.
                _searchDebounceTimer = new System.Windows.Threading.DispatcherTimer();
                _searchDebounceTimer.Interval = TimeSpan.FromMilliseconds(350);
                _searchDebounceTimer.Tick += (s, ev) =>
                {
                    _searchDebounceTimer.Stop();
                    string currentText = RecentSearchBox.Text;
                    if (currentText != _lastSearchText)
                    {
                        _lastSearchText = currentText;
                        ContactsManager.SetFilter(currentText);
                        // Reload recent contacts with the new filter
                        LoadRecentContactsAsync();
                    }
                };
            }

            // Reset the timer (restart the debounce window)
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Start();
        }

        private void SearchClearButton_Click(object sender, RoutedEventArgs e)
        {
            RecentSearchBox.Text = "";
            RecentSearchBox.Focus();
            // Resetting the last text keeps a pending debounce tick from skipping, or re-running,
            // the cleared search.
            _lastSearchText = "";
            ContactsManager.SetFilter("");
            LoadRecentContactsAsync();
        }

        private bool RunCommand(string cmd, Button? b)
        {
            switch (cmd)
            {
                case "list":
                    // Switch to ContactsList view within OuterGrid
                    RecentGrid.Visibility = Visibility.Collapsed;
                    ContactsListGrid.Visibility = Visibility.Visible;
                    // Refresh the contacts list
                    ContactsManager.OnPropertyChanged("Contacts");
                    return true;

                case "recent":
                    // Switch to RecentGrid view
                    RecentGrid.Visibility = Visibility.Visible;
                    ContactsListGrid.Visibility = Visibility.Collapsed;
                    // Refresh recent contacts
                    ContactsManager.OnPropertyChanged("RecentContacts");
                    return true;

                case "filter":
                    // Handle filter menu item selection
                    TextBlock filterLabel = null;
                    Button filterButton = null;
                    FrameworkElement parentControl = b.Parent as FrameworkElement;
                    while (parentControl != null && !(parentControl is Border))
                    {
                        parentControl = parentControl.Parent as FrameworkElement;
                    }
                    
                    if (parentControl != null)
                    {
                        filterButton = (parentControl as Border).FindName("openfilters") as Button;
                        if (filterButton != null)
                        {
                            filterLabel = filterButton.Content as TextBlock;
                        }
                    }
                    
                    if (filterLabel != null)
                    {
                        // The filter label takes the menu item's text content, or "no filter" when
                        // the content is not a string.
                        filterLabel.Text = b.Content as string ?? "no filter";
                    }

                    Border filterMenu = parentControl.FindName("FilterMenuBorder") as Border;
                    if (filterMenu != null)
                    {
                        filterMenu.Visibility = Visibility.Collapsed;
                    }
                    break;

                case "openfilters":
                    Border borderFromOpenFilters = b.Parent as Border;
                    if (borderFromOpenFilters != null)
                    {
                        FrameworkElement parentContainer = borderFromOpenFilters.Parent as FrameworkElement;
                        if (parentContainer != null)
                        {
                            Border filterMenuBorder = parentContainer.FindName("FilterMenuBorder") as Border;
                            if (filterMenuBorder != null)
                            {
                                // Each click toggles the filter menu between shown and hidden.
                                filterMenuBorder.Visibility = 
                                    filterMenuBorder.Visibility == Visibility.Visible 
                                        ? Visibility.Collapsed 
                                        : Visibility.Visible;
                            }
                        }
                    }
                    break;

                case "logs":
                    if (LogListGrid != null)
                    {
                        LogListGrid.Visibility = 
                            LogListGrid.Visibility == Visibility.Visible 
                                ? Visibility.Collapsed 
                                : Visibility.Visible;
                    }
                    break;

                case "opencontact":
                    EmailContact ec = b.DataContext as EmailContact;
                    if (ec != null)
                    {
                        EmailMasterPage.RunCommand("opencontact",ec);
                    }
                    break;
            }
            
            return false;
        }
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string tabName = HomeTabs?.SelectedItem is TabItem ta ? ta.Header?.ToString() ?? "null" : "null";
            EmailMasterPage.LogEvent($"TabControl_SelectionChanged: FIRED tab={tabName} _isUpdating={_isUpdatingSelection} _inProgress={_isTabSwitchInProgress} source={e.OriginalSource?.GetType().Name}");
            // Only respond to direct TabControl selection changes, not bubbled events from child controls (e.g. DropDown)
            if (e.OriginalSource != HomeTabs)
                return;
            // Code that sets SelectedItem under this flag (SetNavigationTab, account selection,
            // the reverts below) changes only the highlighted tab. None of the per-tab navigation
            // below runs.
            if (_isUpdatingSelection)
                return;

            if (HomeTabs == null || HomeTabs.SelectedItem == null)
                return;

            // Skip if a tab switch is already in progress - prevent rapid consecutive switches
            if (_isTabSwitchInProgress)
            {
                e.Handled = true;
                return;
            }

            // Lightweight page updates - do this first while WPF animates the tab switch internally
            TabItem? selectedTab = HomeTabs.SelectedItem as TabItem;

            // Track removed items so we can restore the last selected tab if needed
            if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is TabItem removedTab)
            {
                _lastSelectedTab = removedTab;
            }

            if (selectedTab == null)
                return;

            _isTabSwitchInProgress = true;

            // Hide account frame immediately during tab switch.
            // Account frame content must NEVER overlay navigation tabs.
            if (AccountFrame != null)
                AccountFrame.Visibility = Visibility.Collapsed;

            // Show tab switch loader overlay BEFORE WPF starts switching
            // This masks the legacy canvas rendering path (AVs from dirty regions)
            // Skip the loader for tabs that render synchronously (Search, AI, Summary)
            // since blocking the UI thread prevents the loader from rendering at all
            bool needsLoader = selectedTab != SearchTab && selectedTab != AITab && selectedTab != SummaryTab;
            if (needsLoader)
            {
                ShowTabSwitchLoader(true);

                // CRITICAL: Yield to let the Render dispatcher process the loader
                // before WPF starts the new tab. Without this, WPF's legacy canvas
                // renders crash (AV in HxD2DDrawingContext::DrawText / PushTransform)
                // because the legacy rendering path can't handle the complex UI during transition.
                this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
                System.Threading.Thread.Sleep(250);
            }

            // WPF has the loader in focus. Now do the heavy tab switch.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If another selection update started in the meantime, this queued switch is
                // dropped. The in-progress flag then remains set, because the finally below is not
                // reached.
                if (_isUpdatingSelection) return;
                try
                {
                    _isUpdatingSelection = true;

                    // Close in-tab search when switching away from the Search tab
                    // so the Search overlay doesn't persist across tabs.
                    if (selectedTab != SearchTab)
                    {
                        EmailMasterPage.RunCommand("closesearch", null);
                    }

                    // Handle navigation based on selected tab
                    if (selectedTab == RecentTab)
                    {
                        // Recent tab: Hide account page and show Recent contacts
                        StopFirstSyncCheckTimer();
                        if (AccountFrame != null)
                            AccountFrame.Visibility = Visibility.Collapsed;
                        if (FirstSyncOverlay != null)
                            FirstSyncOverlay.Visibility = Visibility.Collapsed;

                        // Reset loading state
                        _recentContactsLoaded = false;
                        _contactsRetryCount = 0;

                        // Show loading indicator
                        if (RecentLoadingIndicator != null)
                            RecentLoadingIndicator.Visibility = Visibility.Visible;
                        if (RecentContactsScroller != null)
                            RecentContactsScroller.Visibility = Visibility.Collapsed;
                        if (LoadingSubText != null)
                            LoadingSubText.Text = "Syncing your inbox";

                        // Yield to render the loading indicator before synchronous contact load blocks the UI thread
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Call LoadRecentContactsAsync() which builds a filter snapshot
                            // on the UI thread, then does heavy iteration on a background thread
                            LoadRecentContactsAsync();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else if (selectedTab == InboxTab)
                    {
                        // Inbox tab: Show account page (mailbox) without settings
                        AccountViewModel account = EmailMasterPage.CurrentAccountPage?.Account;

                        if (account != null)
                        {
                            EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                            if (accountPage != null)
                            {
                                accountPage.ShowSettings(false);
                                accountPage.NavigateToInbox();

                                // Navigate the account frame to the account page
                                this.NavigateToAccount(accountPage);
                                if (AccountFrame != null)
                                    AccountFrame.Visibility = Visibility.Visible;

                                // Check first sync status and show overlay if needed
                                CheckFirstSyncStatus(account);
                            }
                        }
                    }
                    else if (selectedTab == ContactsTab)
                    {
                        // Contacts tab: Hide account page (for now, users use the buttons on Recent tab)
                        StopFirstSyncCheckTimer();
                        if (AccountFrame != null)
                            AccountFrame.Visibility = Visibility.Collapsed;
                        if (FirstSyncOverlay != null)
                            FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    }
                    else if (selectedTab == FoldersTab)
                    {
                        // Folders tab: folder panel is shown by default
                        StopFirstSyncCheckTimer();
                        AccountViewModel account = EmailMasterPage.CurrentAccountPage?.Account;
                        if (account != null)
                        {
                            EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                            if (accountPage != null)
                            {
                                accountPage.ShowSettings(false);
                                NavigateToAccount(accountPage);
                                if (AccountFrame != null)
                                    AccountFrame.Visibility = Visibility.Visible;
                                if (FirstSyncOverlay != null)
                                    FirstSyncOverlay.Visibility = Visibility.Collapsed;

                                // Reset FolderPanel transitions and show the folders list
                                accountPage.FolderPanel.BeginAnimation(Page.OpacityProperty, null);
                                accountPage.FolderPanel.RenderTransform = null;
                                accountPage.FolderPanel.Visibility = Visibility.Collapsed;
                                accountPage.FolderPanel.Opacity = 1;
                                accountPage.FoldersList.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else if (selectedTab == SettingsTab)
                    {
                        // Settings tab: Hide account page and show settings instead
                        StopFirstSyncCheckTimer();
                        AccountViewModel account = EmailMasterPage.CurrentAccountPage?.Account;
                        if (account != null)
                        {
                            // Unlike the other branches, this one has no null checks on
                            // AccountsPage or on the returned page.
                            EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                            accountPage.ShowSettings(true);

                            // Navigate the account frame to the account page
                            this.NavigateToAccount(accountPage);
                            if (AccountFrame != null)
                                AccountFrame.Visibility = Visibility.Visible;
                            if (FirstSyncOverlay != null)
                                FirstSyncOverlay.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (selectedTab == SearchTab)
                    {
                        // Search tab: Hide account page, show Search within EmailHomePage
                        StopFirstSyncCheckTimer();
                        EmailMasterPage.RunCommand("opensearch", null);
                        if (AccountFrame != null)
                            AccountFrame.Visibility = Visibility.Collapsed;
                        if (FirstSyncOverlay != null)
                            FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    }
                    else if (selectedTab == SummaryTab)
                    {
                        // Summary tab: Open summary within EmailHomePage, hide account page
                        StopFirstSyncCheckTimer();
                        EmailMasterPage.MasterPage?.MailCommand("summary", null);
                        if (AccountFrame != null)
                            AccountFrame.Visibility = Visibility.Collapsed;
                        if (FirstSyncOverlay != null)
                            FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    }
                    else if (selectedTab == AITab)
                    {
                        if (!_isInitialized)
                        {
                            // The AI tab needs the constructor to have finished. Before that, the
                            // selection is moved to Inbox; the return still runs the finally,
                            // which clears both flags and hides the loader.
                            HomeTabs.SelectedItem = InboxTab;
                            return;
                        }
                        StopFirstSyncCheckTimer();
                        LoadAIInsights();
                        if (AccountFrame != null)
                            AccountFrame.Visibility = Visibility.Collapsed;
                        if (FirstSyncOverlay != null)
                            FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    }
                    else if (selectedTab == VelnemexTab)
                    {
                        if (!_isInitialized)
                        {
                            HomeTabs.SelectedItem = InboxTab;
                            return;
                        }
                        // Close the app and navigate to folders
                        StopFirstSyncCheckTimer();
                        // The Velnemex tab is used as an action, not a destination. It closes the
                        // mail view and asks the host's MainAppWindow, found through reflection,
                        // to show folders.
                        EmailMasterPage.MasterPage?.runCommand("close", null);

                        // Navigate to folders via _MainAppWindow
                        try
                        {
                            // MainAppWindow is looked up as a public static property on the
                            // running Application type. If it does not exist, the lookup yields
                            // null and nothing is sent.
                            dynamic mainAppWindow = Application.Current.GetType().GetProperty("MainAppWindow", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null);
                            if (mainAppWindow != null)
                            {
                                mainAppWindow.RunCommand("folders");
                            }
                        }
                        catch (Exception ex)
                        {
                            EmailMasterPage.LogEvent($"EmailHomePage: Error navigating to folders: {ex.Message}");
                        }

                        // Revert tab selection back to last tab (Velnemex tab shouldn't stay selected)
                        HomeTabs.SelectedItem = _lastSelectedTab ?? InboxTab;
                    }
                }
                finally
                {
                    _isUpdatingSelection = false;
                    _isTabSwitchInProgress = false;

                    // Hide small logs button on tabs other than Inbox
                    if (EmailMasterPage.MasterPage?.SmallLogsButton != null)
                    {
                        // The small logs button is visible only on the Inbox tab, and this is
                        // recomputed after every tab switch.
                        EmailMasterPage.MasterPage.SmallLogsButton.Visibility =
                            (selectedTab == InboxTab)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    }

                    // Hide the overlay loader
                    if (needsLoader)
                    {
                        ShowTabSwitchLoader(false);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Show/hide the tab switch loader overlay with smooth fade animation.
        /// Covers the tab control area to mask legacy canvas rendering issues.
        /// </summary>
        private void ShowTabSwitchLoader(bool show)
        {
            if (TabSwitchLoader == null) return;

            // Fading in takes 150 ms and fading out takes 200 ms.
            DoubleAnimation anim = new DoubleAnimation
            {
                To = show ? 1.0 : 0.0,
                Duration = new Duration(TimeSpan.FromMilliseconds(show ? 150 : 200)),
                EasingFunction = new QuadraticEase { EasingMode = show ? EasingMode.EaseOut : EasingMode.EaseIn }
            };

            if (show)
            {
                TabSwitchLoader.Visibility = Visibility.Visible;
                TabSwitchLoader.BeginAnimation(Grid.OpacityProperty, anim);
            }
            else
            {
                // The loader is collapsed only after the fade-out finishes, so it stays visible,
                // and keeps blocking input, until then.
                anim.Completed += (s, e) =>
                {
                    TabSwitchLoader.Visibility = Visibility.Collapsed;
                };
                TabSwitchLoader.BeginAnimation(Grid.OpacityProperty, anim);
            }
        }

        internal void NavigateToAccount(EmailAccountHomePage currentAccountPage)
        {
            // Update user email display when navigating to an account
            if (currentAccountPage?.Account != null)
            {
                txtUserEmail.Text = currentAccountPage.Account.Email;
            }

            // Navigate to the page - ShowSettings may have flipped IsDefaultPage so the
            // correct cached page (CoverPage or AccountPage) is selected
            AccountFrame.Navigate(currentAccountPage);

            // Update visibility based on selected tab
            TabItem? selectedTab = HomeTabs?.SelectedItem as TabItem;

            // Inbox tab, Settings tab and Folders tab show the account page
            if (selectedTab == InboxTab || selectedTab == SettingsTab || selectedTab == FoldersTab)
            {
                if (AccountFrame != null)
                    AccountFrame.Visibility = Visibility.Visible;
                if (FirstSyncOverlay != null)
                    FirstSyncOverlay.Visibility = Visibility.Collapsed;

                // Check first sync status after navigation is complete
                if (selectedTab == InboxTab && currentAccountPage?.Account != null)
                {
                    var account = currentAccountPage.Account;
                    // The first-sync check is deferred until the navigated page has loaded, so its
                    // folders are read after navigation completes.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CheckFirstSyncStatus(account);
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
            else
            {
                // Other tabs hide the account page - it's cached so navigation is instant when returning
                if (AccountFrame != null)
                    AccountFrame.Visibility = Visibility.Collapsed;
            }
        }

        private void AccountList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingSelection)
                return;

            try
            {
                _isUpdatingSelection = true;

                // Switch to Recent tab when selecting an account
                if (HomeTabs != null && HomeTabs.SelectedItem != RecentTab)
                {
                    HomeTabs.SelectedItem = RecentTab;
                }

                OpenSelectedAccount(false, (sender as Selector)?.SelectedItem as AccountViewModel);
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }
        private void AccountList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedAccount(false, (sender as Selector)?.SelectedItem as AccountViewModel);
        }
        private void OpenSelectedAccount(bool startSync = false, AccountViewModel selected = null)
        {


            // Open the selected account, else the first account from the sorted accounts list
            List<AccountViewModel> sortedAccounts = EmailMasterPage.AccountsPage.SortedAccounts;
            if (sortedAccounts.Count == 0)
                return;

            AccountViewModel account = selected ?? sortedAccounts[0];

            // Open the account - this will set CurrentAccountPage correctly
            EmailMasterPage.MasterPage.OpenAccount(account);

            // Build account if account isn't first sync complete
            if (startSync || (account?.Credentials != null && !account.Credentials.FirstSyncComplete))
            {
                EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage.GetAccountPage(account);

                // Ensure FolderPanel is visible so folders window shows
                accountPage.ShowSettings(false);

                accountPage.RunCommand("refresh");
            }

            // Always show account frame when an account is opened from tabs
            TabItem? selectedTab = HomeTabs?.SelectedItem as TabItem;
            // The account frame is shown only on the Inbox, Settings and Folders tabs. On every
            // other tab it stays hidden so it never covers tab content.
            if (selectedTab == InboxTab || selectedTab == SettingsTab || selectedTab == FoldersTab)
            {
                AccountFrame.Visibility = Visibility.Visible;

                // Check first sync status
                CheckFirstSyncStatus(account);
            }
            else
            {
                AccountFrame.Visibility = Visibility.Collapsed;
            }
        }
        private void DeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            // Open the Add Account window (like the original account list menu)
            EmailMasterPage.MasterPage.runCommand("AddAccount", null);
        }

        /// <summary>
        /// Loads email accounts into AccountFrame.
        /// </summary>
        internal void LoadAccounts()
        {
            EmailMasterPage.LogEvent("EmailHomePage.LoadAccounts called");

            // Load accounts from AccountsPage
            if (EmailMasterPage.AccountsPage.Accounts.Count == 0)
            {
                EmailMasterPage.AccountsPage.LoadAccounts();
            }

            List<AccountViewModel> accountsList = EmailMasterPage.AccountsPage.SortedAccounts;
            EmailMasterPage.LogEvent($"Got {accountsList.Count} accounts from AccountsPage");

            if (accountsList.Count > 0)
            {
                // Update user email display
                txtUserEmail.Text = accountsList[0].Email;
                txtAccountCount.Text = accountsList.Count.ToString();
                // Auto-open the first account to load inbox - defer until UI is fully loaded
                // This prevents ObjectDisposedException during tab switch rendering
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EmailMasterPage.MasterPage.OpenAccount(accountsList[0]);
                    EmailMasterPage.LogEvent($"Auto-opened first account to load inbox: {accountsList[0].Email}");
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            else
            {
                txtUserEmail.Text = "No accounts";
            }
        }
        
        private void AccountDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingSelection)
                return;

            try
            {
                _isUpdatingSelection = true;

                // Switch to Recent tab when selecting an account
                if (HomeTabs != null && HomeTabs.SelectedItem != RecentTab)
                {
                    HomeTabs.SelectedItem = RecentTab;
                }

                // Open the account in the AccountFrame
                OpenSelectedAccount(false, (sender as Selector)?.SelectedItem as AccountViewModel);
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }

        internal void AddAndOpenAccount(AccountViewModel account)
        {
            EmailMasterPage.AccountsPage.AddAccount(account);

            EmailMasterPage.LogEvent($"Added account to AccountsPage. Current count: {EmailMasterPage.AccountsPage.Accounts.Count}");

            // Update account count
            txtAccountCount.Text = EmailMasterPage.AccountsPage.Accounts.Count.ToString();

            // Update current account display
            if (account != null)
            {
                txtUserEmail.Text = account.Email;
            }

            // Open the account and start syncing
            OpenSelectedAccount(true, account);
        }

        private void ShowOptionsMenu_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void MenuDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        private void AccountDropdown_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedAccount(false, (sender as Selector)?.SelectedItem as AccountViewModel);
        }

        private void SearchMessages(string searchText)
        {
            // Searching is handled within EmailAccountHomePage now
            // Get the current account and trigger search there
            if (string.IsNullOrWhiteSpace(searchText))
                return;

            AccountViewModel account = EmailMasterPage.CurrentAccountPage?.Account;
            if (account == null)
                return;

            EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
            if (accountPage == null)
                return;

            // Use the account page's search
            accountPage.Search("", searchText);
        }

        private void Page_Unloaded(object? sender, RoutedEventArgs e)
        {
            StopFirstSyncCheckTimer();
            DisposeAIWebView();
        }

        private async void LoadAIInsights()
        {
            try
            {
                // The WebView is set up only once, using the shared environment. Later visits to
                // the tab just navigate.
                if (!_aiWebViewInitialized)
                {
                    AILoadingText.Visibility = Visibility.Visible;
                    AIWebView.Visibility = Visibility.Collapsed;

                    var env = await EllaFen.WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    await AIWebView.EnsureCoreWebView2Async(env);

                    // Map the API host to the deployed latest API folder (sibling to Apps folder)
                    if (!string.IsNullOrEmpty(EllaFen.MitarenBrowserWindow.ApiWwwRoot) && System.IO.Directory.Exists(EllaFen.MitarenBrowserWindow.ApiWwwRoot))
                    {
                        AIWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                            "api.insights.example",
                            EllaFen.MitarenBrowserWindow.ApiWwwRoot,
                            Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
                    }

                    // Open target="_blank" links in a browser tab instead of a new window
                    AIWebView.CoreWebView2.NewWindowRequested += (s, args) =>
                    {
                        args.Handled = true;
                        EmailMasterPage.MasterPage?.LinkClick(args.Uri, null);
                    };

                    _aiWebViewInitialized = true;
                }

                string url = GetAIInsightsUrl("email");
                AIWebView.CoreWebView2.Navigate(url);
                AIWebView.Visibility = Visibility.Visible;
                AILoadingText.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("LoadAIInsights: FAILED - " + ex.Message);
                AILoadingText.Text = "Failed to load A.I. Insights";
                AILoadingText.Visibility = Visibility.Visible;
            }
        }

        private string GetAIInsightsUrl(string tab)
        {
            var apiRoot = !string.IsNullOrEmpty(EllaFen.MitarenBrowserWindow.ApiWwwRoot)
                ? System.IO.Path.Combine(EllaFen.MitarenBrowserWindow.ApiWwwRoot, "ai-insights")
                : "";
            // The local virtual host is used only when the ai-insights folder exists under the API
            // root. Otherwise the remote ApiBaseUrl is used.
            var aiInsightsPage = (!string.IsNullOrEmpty(apiRoot) && System.IO.Directory.Exists(apiRoot))
                ? "https://api.insights.example"
                : EllaFen.MitarenBrowserWindow.ApiBaseUrl;
            // For example, tab "email" with a dark theme and accent "#336699" gives a URL ending
            // in "index.html?tab=email&theme=dark&accent=%23336699".
            var url = aiInsightsPage + "/ai-insights/index.html?tab=" + Uri.EscapeDataString(tab);

            // Pass theme colors
            var accent = EllaFen.MitarenBrowserWindow.Settings?.GetSetting("ThemeColor") ?? "";
            var isDark = EllaFen.MitarenBrowserWindow.Settings?.GetSetting("ThemeIsDark") ?? "";
            // The theme parameter is added only when the setting exists. Any value other than
            // "True", in any case, is sent as light.
            if (!string.IsNullOrEmpty(isDark))
            {
                var themeIsDark = isDark.Equals("True", StringComparison.OrdinalIgnoreCase);
                url += "&theme=" + (themeIsDark ? "dark" : "light");
            }
            if (!string.IsNullOrEmpty(accent))
                url += "&accent=" + Uri.EscapeDataString(accent);

            return url;
        }

        private void DisposeAIWebView()
        {
            try
            {
                if (_aiWebViewInitialized && AIWebView != null)
                {
                    // The WebView is navigated to a blank page before it is disposed, so the
                    // loaded page is unloaded first. Errors during teardown are ignored.
                    AIWebView.CoreWebView2?.Navigate("about:blank");
                    AIWebView.Dispose();
                    _aiWebViewInitialized = false;
                }
            }
            catch { }
        }

        private void AccountDropdown_DropDownClosed(object sender, EventArgs e)
        {
            // The account frame is shown again whenever the account dropdown closes.
            AccountFrame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handle user profile button clicks
        /// </summary>
        private void UserProfileButton_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                string command = btn.Tag.ToString();

                // Navigate to EmailMasterPage options via _MainAppWindow
                try
                {
                    // Get _MainAppWindow through property
                    dynamic mainAppWindow = Application.Current.GetType().GetProperty("MainAppWindow", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null);
                    if (mainAppWindow != null)
                    {
                        // UserProfile tab should switch to the UserProfile page
                        if (command.ToLower() == "userprofile")
                        {
                            EmailMasterPage.MasterPage.runCommand("close", null);
                        }
                        
                        mainAppWindow.RunCommand("EmailOptions", command);
                        
                    }
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent($"EmailHomePage: Error navigating to {command}: {ex.Message}");
                }
            }
        }

        #region First Sync Overlay

        /// <summary>
        /// Called when the user clicks the "Show Me" button on the first sync overlay.
        /// Switches the AccountFrame to show the actual user account page.
        /// </summary>
        private void FirstSyncShowMe_Click(object sender, RoutedEventArgs e)
        {
            // Hide the overlay and show the account frame
            FirstSyncOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called when the user clicks the "Show Me" button via MouseDoubleClick or other events.
        /// </summary>
        private void FirstSyncShowMe_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Both handlers only hide the overlay. The account frame beneath it is already set up.
            FirstSyncOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks if this is the first time running for the account (inbox is empty).
        /// Shows the first sync overlay if inbox is not populated.
        /// Starts a timer to check periodically until inbox is ready.
        /// </summary>
        internal void CheckFirstSyncStatus(AccountViewModel account)
        {
            if (account == null || account.Credentials == null)
            {
                // Without credentials there is no account key to track, so the overlay and its
                // polling are cleared.
                FirstSyncOverlay.Visibility = Visibility.Collapsed;
                StopFirstSyncCheckTimer();
                return;
            }

            string accountKey = account.Credentials.UserName;
            EmailMasterPage.LogEvent($"CheckFirstSyncStatus: Checking inbox population status for {accountKey}");

            // Check if inbox has any folders/messages
            bool isInboxPopulated = IsInboxPopulated(account);
            EmailMasterPage.LogEvent($"CheckFirstSyncStatus: Inbox populated = {isInboxPopulated}");

            // Check if this is the first time checking this account
            bool isFirstCheck = !_accountsCheckedForFirstSync.Contains(accountKey);
            _accountsCheckedForFirstSync.Add(accountKey);

            if (isInboxPopulated)
            {
                // Inbox is populated - hide overlay and navigate to inbox
                EmailMasterPage.LogEvent($"FirstSyncOverlay: Inbox populated - hiding overlay");
                FirstSyncOverlay.Visibility = Visibility.Collapsed;
                StopFirstSyncCheckTimer();

                // Switch to inbox view
                EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                if (accountPage != null)
                {
                    accountPage.ShowSettings(false);
                    accountPage.NavigateToInbox();
                    if (AccountFrame != null)
                        AccountFrame.Visibility = Visibility.Visible;
                    EmailMasterPage.LogEvent($"FirstSyncOverlay: Navigated to inbox");
                }
            }
            else
            {
                if (isFirstCheck)
                {
                    // First check and inbox is empty - show the overlay
                    FirstSyncOverlay.Visibility = Visibility.Visible;
                    EmailMasterPage.LogEvent($"FirstSyncOverlay: Showing overlay - first run with empty inbox");

                    // Start timer to check until inbox is populated
                    StartFirstSyncCheckTimer(account);
                }
                else
                {
                    // Not first check and inbox still not ready - the timer is already waiting for the inbox
                    EmailMasterPage.LogEvent("FirstSyncOverlay: Not first check, inbox still not ready - timer should be running");
                }
            }
        }

        /// <summary>
        /// Checks whether the account has an inbox folder or any folders loaded.
        /// </summary>
        private bool IsInboxPopulated(AccountViewModel account)
        {
            try
            {
                EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                if (accountPage == null)
                {
                    return false;
                }

                EmailAccountViewModel mailAccount = accountPage.ViewModel;
                if (mailAccount == null || mailAccount.Folders == null)
                {
                    return false;
                }

                // An empty folder list means the first sync has not delivered folders yet.
                if (mailAccount.Folders.Count == 0)
                {
                    return false;
                }

                // Check for Inbox folder specifically
                var inboxFolder = mailAccount.Folders.FirstOrDefault(f => 
                    f.Name?.ToLower().Contains("inbox") == true || 
                    f.Folder?.Name?.ToLower().Contains("inbox") == true);

                if (inboxFolder != null)
                {
                    return true;
                }

                return mailAccount.Folders.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a timer to check periodically if the inbox is populated.
        /// </summary>
        private void StartFirstSyncCheckTimer(AccountViewModel account)
        {
            // Stop existing timer if any
            StopFirstSyncCheckTimer();

            _firstSyncCheckAttempts = 0;
            _firstSyncCheckTimer = new System.Windows.Threading.DispatcherTimer();
            _firstSyncCheckTimer.Interval = TimeSpan.FromMilliseconds(1000); // Check every second
            _firstSyncCheckTimer.Tick += (sender, e) =>
            {
                _firstSyncCheckAttempts++;

                // Safety: stop checking after max attempts
                if (_firstSyncCheckAttempts >= MAX_FIRST_SYNC_CHECK_ATTEMPTS)
                {
                    FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    StopFirstSyncCheckTimer();
                    return;
                }

                // Check if still on inbox tab
                if (HomeTabs?.SelectedItem != InboxTab)
                {
                    StopFirstSyncCheckTimer();
                    return;
                }

                // Check if inbox is now populated
                if (IsInboxPopulated(account))
                {
                    // Inbox has items - hide overlay and navigate to inbox
                    FirstSyncOverlay.Visibility = Visibility.Collapsed;
                    StopFirstSyncCheckTimer();

                    // Switch to inbox view after a short delay to ensure UI is ready
                    EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                    if (accountPage != null)
                    {
                        // Wait a short delay to ensure folders are synced to UI
                        var navTimer = new System.Windows.Threading.DispatcherTimer();
                        navTimer.Interval = TimeSpan.FromMilliseconds(500);
                        navTimer.Tick += (s2, e2) =>
                        {
                            navTimer.Stop();
                            // Still on inbox tab?
                            if (HomeTabs?.SelectedItem != InboxTab)
                                return;

                            accountPage.ShowSettings(false);
                            accountPage.NavigateToInbox();
                            this.NavigateToAccount(accountPage);
                            if (AccountFrame != null)
                                AccountFrame.Visibility = Visibility.Visible;
                        };
                        navTimer.Start();
                    }
                }
            };
            _firstSyncCheckTimer.Start();

            // Also do an immediate check - this handles the case where inbox check
            // might have timing issues when called right after NavigateToAccount
            if (IsInboxPopulated(account))
            {
                // Inbox already has items - hide overlay and show inbox immediately
                FirstSyncOverlay.Visibility = Visibility.Collapsed;
                StopFirstSyncCheckTimer();

                EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                if (accountPage != null)
                {
                    accountPage.ShowSettings(false);
                    accountPage.NavigateToInbox();
                    this.NavigateToAccount(accountPage);
                    if (AccountFrame != null)
                        AccountFrame.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Stops the first sync check timer.
        /// </summary>
        private void StopFirstSyncCheckTimer()
        {
            if (_firstSyncCheckTimer != null)
            {
                _firstSyncCheckTimer.Stop();
                _firstSyncCheckTimer = null;
            }
        }

        #endregion

        #region Navigation Queue

        /// <summary>
        /// Returns true if the currently selected tab is the Folders tab
        /// </summary>
        internal bool IsFoldersTabActive => HomeTabs?.SelectedItem == FoldersTab;

        /// <summary>
        /// Sets the selected tab programmatically.
        /// Called from MasterPage when switching email pages to keep tab highlight in sync.
        /// </summary>
        internal void SetNavigationTab(string tabName)
        {
            // Nothing happens while a tab switch is running. The change is made under
            // _isUpdatingSelection, so only the tab highlight moves and no tab handler runs.
            if (HomeTabs == null || _isUpdatingSelection || _isTabSwitchInProgress)
                return;

            try
            {
                _isUpdatingSelection = true;
                TabItem? targetTab = null;

                // Matching ignores case. Unknown names, including summary, AI and Velnemex, leave
                // the selection unchanged.
                switch (tabName.ToLower())
                {
                    case "recent": targetTab = RecentTab; break;
                    case "inbox": targetTab = InboxTab; break;
                    case "contacts": targetTab = ContactsTab; break;
                    case "settings": targetTab = SettingsTab; break;
                    case "search": targetTab = SearchTab; break;
                    case "folders": targetTab = FoldersTab; break;
                }

                if (targetTab != null && HomeTabs.SelectedItem != targetTab)
                {
                    HomeTabs.SelectedItem = targetTab;
                }
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }

        #endregion

        #region Recent Contacts & Filters

        private void RecentContactAction_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
                return;

            var contact = button.DataContext as EmailContact;
            if (contact == null) return;

            switch (button.Uid)
            {
                case "emails":
                    // Toggle popup showing emails from this contact
                    ShowContactEmails(contact);
                    break;
                case "favorite":
                    contact.IsFavorite = !contact.IsFavorite;
                    // Persisting runs on the thread pool without waiting, so the toggle in the UI
                    // responds immediately.
                    Task.Run(() => ContactsManager.Flush());
                    break;
                case "urgent":
                    contact.IsUrgent = !contact.IsUrgent;
                    Task.Run(() => ContactsManager.Flush());
                    break;
                case "bulk":
                    contact.IsBulk = !contact.IsBulk;
                    Task.Run(() => ContactsManager.Flush());
                    break;
                case "junk":
                    contact.IsJunk = !contact.IsJunk;
                    Task.Run(() => ContactsManager.Flush());
                    break;
                case "block":
                    BlockContact(contact);
                    break;
                case "more":
                    ShowMoreOptions(contact, button);
                    break;
            }
        }

        /// <summary>
        /// Shows the overlay with emails from the specified contact.
        /// </summary>
        private async void ShowContactEmails(EmailContact contact)
        {
            _currentPopupContact = contact;

            // Clear previous content to avoid flash of stale data
            if (OverlayEmailsList != null)
            {
                // The list, selection and body are cleared first, so the previous contact's emails
                // never show while the new ones load.
                OverlayEmailsList.ItemsSource = null;
                OverlayEmailsList.SelectedItem = null;
            }
            _selectedOverlayEmail = null;
            if (RecentViewerPlaceholder != null) RecentViewerPlaceholder.Visibility = Visibility.Visible;
            if (RecentEmailViewer != null) RecentEmailViewer.Visibility = Visibility.Collapsed;
            if (RecentEmailBody != null) RecentEmailBody.NavigateToString($"<html><body style='background:{TelmeTo.HtmlThemeInfo.Current.BackgroundColor};'></body></html>");

            // Set up the overlay with contact info
            if (OverlayContactName != null) OverlayContactName.Text = contact.Name ?? contact.EmailAddress;
            if (OverlayContactEmail != null) OverlayContactEmail.Text = contact.EmailAddress;
            if (OverlayContactInitials != null) OverlayContactInitials.Text = contact.Initials ?? "";
            if (OverlayContactAvatar != null && contact.ContactBackground != null)
            {
                OverlayContactAvatar.Background = contact.ContactBackground;
            }

            // Show overlay with loading state
            if (ContactEmailsOverlay != null) ContactEmailsOverlay.Visibility = Visibility.Visible;
            if (OverlayLoadingIndicator != null) OverlayLoadingIndicator.Visibility = Visibility.Visible;
            if (OverlayEmailCount != null) OverlayEmailCount.Text = "Loading...";

            EmailMasterPage.LogEvent($"ShowContactEmails: Looking for emails from '{contact.EmailAddress}'");

            // Get the current account
            AccountViewModel? currentAccount = EmailMasterPage.CurrentAccountPage?.Account;
            EmailAccountHomePage? accountPage = currentAccount != null
                ? EmailMasterPage.AccountsPage?.GetAccountPage(currentAccount)
                : null;

            string contactEmail = NormalizeEmail(contact.EmailAddress);

            // Capture folder items on UI thread to avoid concurrent collection modification
            var allEmails = new List<TelmeTo.SSPackageListItem>();
            if (accountPage?.ViewModel?.Folders != null)
            {
                foreach (var folder in accountPage.ViewModel.Folders)
                {
                    if (folder?.PackageList?.PackageListItems != null)
                    {
                        allEmails.AddRange(folder.PackageList.PackageListItems.ToList());
                    }
                }
            }

            EmailMasterPage.LogEvent($"ShowContactEmails: Captured {allEmails.Count} emails from folders");

            // Heavy work: filter, sort, and take off UI thread
            var emailsFromContact = await Task.Run(() =>
            {
                // A contact without a usable address shows zero emails rather than matching every
                // message that has no owner.
                if (string.IsNullOrEmpty(contactEmail))
                    return new List<TelmeTo.SSPackageListItem>();

                var matches = allEmails
                    .Where(p =>
                        p != null &&
                        !string.IsNullOrEmpty(p.OwnerEmail) &&
                        NormalizeEmail(p.OwnerEmail).Equals(contactEmail, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(e => e.DateCreated)
                    .ToList();

                EmailMasterPage.LogEvent($"ShowContactEmails: Found {matches.Count} emails for '{contactEmail}'");
                foreach (var match in matches.Take(5))
                {
                    EmailMasterPage.LogEvent($"ShowContactEmails: Match[{matches.IndexOf(match)}] - Subject='{match.Subject}', FolderName='{match.FolderName}', OwnerEmail='{match.OwnerEmail}', ID={match.ID}");
                }
                return matches;
            });

            // The stored count is corrected from the actual match count and persisted only when it
            // differs.
            if (contact.PackageCount != emailsFromContact.Count)
            {
                contact.PackageCount = emailsFromContact.Count;
                Task.Run(() => ContactsManager.Flush());
            }

            // Update UI on main thread
            if (OverlayEmailsList != null) OverlayEmailsList.ItemsSource = emailsFromContact;
            if (OverlayEmailCount != null) OverlayEmailCount.Text = $"{emailsFromContact.Count} emails";
            if (OverlayLoadingIndicator != null) OverlayLoadingIndicator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the email's folder in Windows Explorer.
        /// </summary>
        private void FolderButton_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            TelmeTo.SSPackageListItem? package = (sender as Border)?.Tag as TelmeTo.SSPackageListItem;
            if (package == null)
                return;

            string? folderPath = package.LocalStoragePath;
            if (!string.IsNullOrEmpty(folderPath) && System.IO.Directory.Exists(folderPath))
            {
                // The folder is opened only if it exists on disk; otherwise only the missing path
                // is logged.
                System.Diagnostics.Process.Start("explorer.exe", folderPath);
                EmailMasterPage.LogEvent($"FolderButton_Click: Opened '{folderPath}'");
            }
            else
            {
                EmailMasterPage.LogEvent($"FolderButton_Click: Folder not found - '{folderPath}'");
            }
        }

        /// <summary>
        /// Handles click on an email in the contact's email list to view it in overlay.
        /// </summary>
        private async void ContactEmail_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border) return;
            var package = border.DataContext as TelmeTo.SSPackageListItem;
            if (package == null) return;

            // Close popup and switch to inbox tab, then view email in account page
            ContactEmailsPopup.IsOpen = false;

            // Switch to inbox tab
            if (HomeTabs != null)
            {
                // These handlers never leave the user on the Recent tab. They return to the
                // previously used tab, or to Inbox if that was Recent or unknown.
                TabItem targetTab = _lastSelectedTab ?? InboxTab;
                if (targetTab == RecentTab) targetTab = InboxTab;
                HomeTabs.SelectedItem = targetTab;
            }

            // Find the folder containing this package and select the email
            AccountViewModel? currentAccount = EmailMasterPage.CurrentAccountPage?.Account;
            if (currentAccount != null)
            {
                EmailAccountHomePage? accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(currentAccount);
                if (accountPage != null)
                {
                    // Find which folder this package belongs to
                    EmailFolderViewModel? folderVM = accountPage.ViewModel?.Folders?
                        .FirstOrDefault(f => f.PackageList?.PackageListItems?.Contains(package) == true);

                    if (folderVM != null)
                    {

                        // Select the folder first
                        accountPage.SelectFolder(folderVM);

                        // Now view the email in the account page's MessageViewerPage
                        await accountPage.ViewMessage(package, MessageViewerPage.SlideDirection.None);


                    }
                }
            }
        }

        /// <summary>
        /// Handles click on "View All" link to view all emails from current contact.
        /// </summary>
        private void ViewAllContactEmails_Click(object sender, RoutedEventArgs e)
        {
            ContactEmailsPopup.IsOpen = false;

            if (_currentPopupContact == null)
                return;

            // Switch to inbox tab
            if (HomeTabs != null)
            {
                TabItem targetTab = _lastSelectedTab ?? InboxTab;
                if (targetTab == RecentTab) targetTab = InboxTab;
                HomeTabs.SelectedItem = targetTab;
            }

            // Search for emails from this contact
            AccountViewModel? currentAccount = EmailMasterPage.CurrentAccountPage?.Account;
            if (currentAccount != null)
            {
                EmailAccountHomePage? accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(currentAccount);
                if (accountPage != null)
                {
                    accountPage.Search("", _currentPopupContact.EmailAddress);
                }
            }
        }

        /// <summary>
        /// Closes the contact emails popup.
        /// </summary>
        private void CloseContactEmailsPopup_Click(object sender, RoutedEventArgs e)
        {
            ContactEmailsPopup.IsOpen = false;
        }

        /// <summary>
        /// Closes the contact emails overlay
        /// </summary>
        private void CloseEmailsOverlay_Click(object sender, RoutedEventArgs e)
        {
            if (ContactEmailsOverlay != null)
                ContactEmailsOverlay.Visibility = Visibility.Collapsed;

            // Reset embedded viewer
            if (RecentViewerPlaceholder != null) RecentViewerPlaceholder.Visibility = Visibility.Visible;
            if (RecentEmailViewer != null) RecentEmailViewer.Visibility = Visibility.Collapsed;
            _selectedOverlayEmail = null;
            if (OverlayEmailsList != null) OverlayEmailsList.SelectedItem = null;
        }

        /// <summary>
        /// Handles selection change in overlay emails list - loads email into embedded viewer
        /// </summary>
        private async void OverlayEmailsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            var package = listBox?.SelectedItem as TelmeTo.SSPackageListItem;

            EmailMasterPage.LogEvent($"OverlayEmailsList_SelectionChanged: Event fired, package={package?.Subject ?? "null"}");
            if (package == null) return;
            // Reselecting the current email is ignored, so its body is not loaded again.
            if (_selectedOverlayEmail == package)
            {
                EmailMasterPage.LogEvent("OverlayEmailsList_SelectionChanged: Same email selected, skipping");
                return;
            }

            _selectedOverlayEmail = package;

            // Show embedded viewer
            if (RecentViewerPlaceholder != null) RecentViewerPlaceholder.Visibility = Visibility.Collapsed;
            if (RecentEmailViewer != null) RecentEmailViewer.Visibility = Visibility.Visible;
            if (RecentEmailBody != null) RecentEmailBody.NavigateToString($"<html><body style='{TelmeTo.HtmlThemeInfo.Current.GetBodyStyle()}padding:40px;text-align:center;'><p>Loading...</p></body></html>");
            if (RecentEmailSubject != null) RecentEmailSubject.Text = package.Subject ?? "(No Subject)";
            if (RecentEmailFrom != null) RecentEmailFrom.Text = package.OwnerEmail ?? "";
            if (RecentEmailDate != null) RecentEmailDate.Text = package.DateCreated.ToString("MMM d, yyyy h:mm tt");

            // Load email body
            EmailMasterPage.LogEvent($"OverlayEmailsList_SelectionChanged: Loading email body for '{package.Subject}', ID={package.ID}, Path={package.EmailMessageFilePath}");
            await LoadRecentEmailBody(package);
            EmailMasterPage.LogEvent($"OverlayEmailsList_SelectionChanged: Email body loaded");
            package.EmailViewed = true;
        }

        /// <summary>
        /// Normalizes an email address for comparison (lowercase, extracts just the email part).
        /// </summary>
        private static string NormalizeEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return string.Empty;

            // Extract email from format like "Name <email@domain.com>"
            email = email.Trim();
            // The last '<' and the last '>' are used. Text is extracted only when a '>' follows
            // the '<'. Otherwise the whole trimmed string is kept as the address.
            int start = email.LastIndexOf('<');
            int end = email.LastIndexOf('>');

            if (start >= 0 && end > start)
            {
                email = email.Substring(start + 1, end - start - 1);
            }

            return email.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Finds a visual child of a given type.
        /// </summary>
        private T? FindVisualChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                    return result;

                T? descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        /// <summary>
        /// Loads the email body content into the embedded viewer.
        /// </summary>
        private async Task LoadRecentEmailBody(TelmeTo.SSPackageListItem package)
        {
            try
            {
               
                string htmlContent = "";

                // Try to load from local file path (.eml file)
                string emailPath = package.EmailMessageFilePath;

                // Check if this is a directory path (message.eml in package folder)
                if (!string.IsNullOrEmpty(emailPath) && !string.IsNullOrEmpty(package.ID))
                {
                    string folderPath = Path.GetDirectoryName(emailPath);
                    string fileName = Path.GetFileName(emailPath);

                    // Check if path ends in message.eml (folder-based package)
                    if (fileName.Equals("message.eml", StringComparison.OrdinalIgnoreCase))
                    {
                        // Construct the direct .eml path
                        string shortId = package.ID.Length > 20 ? package.ID.Substring(package.ID.Length - 20) : package.ID;
                        // Each character that is invalid in a file name is replaced by "_". For
                        // example, "ab/cd" becomes "ab_cd", which gives the file name
                        // msg_ab_cd.eml.
                        string sanitizedId = string.Join("_", shortId.Split(Path.GetInvalidFileNameChars()));
                        emailPath = Path.Combine(folderPath, $"msg_{sanitizedId}.eml");
                    }
                }

                // If local file doesn't exist, try to download from Graph
                if (string.IsNullOrEmpty(emailPath) || !File.Exists(emailPath))
                {
                    // Show downloading indicator
                    if (RecentEmailBody != null)
                        RecentEmailBody.NavigateToString($"<html><body style='{TelmeTo.HtmlThemeInfo.Current.GetBodyStyle()}padding:40px;text-align:center;'><p>Downloading email...</p></body></html>");

                    // Download via Graph API if available
                    AccountViewModel currentAccount = EmailMasterPage.CurrentAccountPage?.Account;
                    if (currentAccount != null)
                    {
                        EmailAccountHomePage accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(currentAccount);
                        if (accountPage?.ViewModel?.IsUsingGraphApi == true)
                        {
                            try
                            {
                                bool success = await accountPage.ViewModel.DownloadGraphMessageAsync(package.ID, emailPath);
                                if (success)
                                {
                                    package.NotifyMessageDownloaded();
                                }
                            }
                            catch (Exception ex)
                            {
                                EmailMasterPage.LogEvent($"Graph download error: {ex.Message}");
                            }
                        }
                    }
                }

                // Now load the file (either existing or just downloaded)
                if (!string.IsNullOrEmpty(emailPath) && File.Exists(emailPath))
                {
                    // Parsing runs on the thread pool so that a large .eml file does not block the
                    // UI thread. Results are applied after the await, back on the UI context.
                    var mimeMessage = await Task.Run(() => MimeKit.MimeMessage.Load(emailPath));
                    if (mimeMessage != null)
                    {
                        htmlContent = mimeMessage.HtmlBody;
                        if (!string.IsNullOrEmpty(htmlContent))
                        {
                            htmlContent = FilterEmailHtml(htmlContent);
                        }
                        // Plain text is used only when the HTML body is missing, or when filtering
                        // left it empty. It is wrapped in pre-wrap so the original line breaks
                        // survive.
                        if (string.IsNullOrEmpty(htmlContent) && !string.IsNullOrEmpty(mimeMessage.TextBody))
                        {
                            // The ampersand must be escaped first. Otherwise the "&" inside the
                            // "&lt;" and "&gt;" added afterwards would be escaped again into
                            // "&amp;lt;".
                            string text = mimeMessage.TextBody
                                .Replace("&", "&amp;")
                                .Replace("<", "&lt;")
                                .Replace(">", "&gt;");
                            htmlContent = $"<html><body style='{TelmeTo.HtmlThemeInfo.Current.GetBodyStyle()}padding:20px;'><pre style='white-space:pre-wrap;'>{text}</pre></body></html>";
                        }
                    }
                }

                // Fallback if no content
                if (string.IsNullOrEmpty(htmlContent))
                {
                    htmlContent = $"<html><body style='{TelmeTo.HtmlThemeInfo.Current.GetBodyStyle()}padding:40px;text-align:center;'><p>Email content not available</p></body></html>";
                }

                // Set the content
                if (RecentEmailBody != null)
                    RecentEmailBody.NavigateToString(htmlContent);
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"Error loading email body: {ex.Message}");
                // The exception message is placed into the page as-is, without HTML escaping.
                if (RecentEmailBody != null)
                    RecentEmailBody.NavigateToString($"<html><body style='{TelmeTo.HtmlThemeInfo.Current.GetBodyStyle()}padding:20px;'>Error loading email: {ex.Message}</body></html>");
            }
        }

        /// <summary>
        /// Removes script-capable elements, event handler attributes and script URLs from message HTML.
        /// </summary>
        private static string FilterEmailHtml(string html)
        {
            var converter = new HtmlToHtml
            {
                HtmlTagCallback = (ctx, writer) =>
                {
                    switch (ctx.TagId)
                    {
                        case HtmlTagId.Script:
                        case HtmlTagId.Object:
                        case HtmlTagId.Embed:
                        case HtmlTagId.Applet:
                        case HtmlTagId.IFrame:
                        case HtmlTagId.Frame:
                        case HtmlTagId.FrameSet:
                        case HtmlTagId.Style:
                            // Deleting the start and end tag alone would still emit the text
                            // between them, such as inline script source. SuppressInnerContent
                            // discards that text as well.
                            ctx.DeleteTag = true;
                            ctx.DeleteEndTag = true;
                            ctx.SuppressInnerContent = true;
                            return;
                        case HtmlTagId.Meta:
                        case HtmlTagId.Base:
                        case HtmlTagId.Link:
                            ctx.DeleteTag = true;
                            return;
                    }

                    // End tags carry no attributes, so they are written straight through without
                    // the attribute filter below.
                    if (ctx.IsEndTag)
                    {
                        ctx.WriteTag(writer, true);
                        return;
                    }

                    // Passing false writes only the opening of the tag. The attributes are then
                    // added one by one, so any skipped attribute never reaches the output.
                    ctx.WriteTag(writer, false);
                    foreach (var attribute in ctx.Attributes)
                    {
                        // The check is on the "on" prefix with any case, so onclick and ONLOAD are
                        // both dropped. Any other attribute name that happens to start with "on"
                        // is dropped too.
                        if (attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase))
                            continue;
                        // The value is trimmed before the scheme test, so a value like "
                        // javascript:..." is still caught. A null value is treated as empty and
                        // kept.
                        string value = attribute.Value?.Trim() ?? "";
                        if (value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ||
                            value.StartsWith("vbscript:", StringComparison.OrdinalIgnoreCase) ||
                            (value.StartsWith("data:", StringComparison.OrdinalIgnoreCase) &&
                             (!value.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase) ||
                              value.StartsWith("data:image/svg", StringComparison.OrdinalIgnoreCase))))
                            continue;
                        if (attribute.Name.Equals("style", StringComparison.OrdinalIgnoreCase) &&
                            (value.IndexOf("expression", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             value.IndexOf("javascript:", StringComparison.OrdinalIgnoreCase) >= 0))
                            continue;
                        writer.WriteAttribute(attribute);
                    }
                }
            };
            return converter.Convert(html);
        }

        /// <summary>
        /// Blocks a contact by marking them as junk
        /// </summary>
        private void BlockContact(EmailContact contact)
        {
            // Blocking only sets the junk flag, and never clears it. Toggling junk from the action
            // button can undo it.
            contact.IsJunk = true;
            Task.Run(() => ContactsManager.Flush());
            EmailMasterPage.LogEvent($"Blocked contact: {contact.EmailAddress}");
        }

        /// <summary>
        /// Shows context menu with additional options for a contact
        /// </summary>
        private void ShowMoreOptions(EmailContact contact, Button button)
        {
            // Create context menu
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 40, 60)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(60, 80, 120)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4),
                MinWidth = 200
            };

            // Define menu item style for hover effect
            Style menuItemStyle = new Style(typeof(System.Windows.Controls.MenuItem));
            menuItemStyle.Setters.Add(new Setter(System.Windows.Controls.MenuItem.ForegroundProperty, System.Windows.Media.Brushes.White));
            menuItemStyle.Setters.Add(new Setter(System.Windows.Controls.MenuItem.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            menuItemStyle.Setters.Add(new Setter(System.Windows.Controls.MenuItem.PaddingProperty, new Thickness(12, 8, 12, 8)));
            menuItemStyle.Setters.Add(new Setter(System.Windows.Controls.MenuItem.FontSizeProperty, 14.0));

            // Hover trigger
            Trigger hoverTrigger = new Trigger { Property = System.Windows.Controls.MenuItem.IsHighlightedProperty, Value = true };
            hoverTrigger.Setters.Add(new Setter(System.Windows.Controls.MenuItem.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(50, 70, 110))));
            menuItemStyle.Triggers.Add(hoverTrigger);

            // Add to Address Book
            System.Windows.Controls.MenuItem addToAddressBookItem = new System.Windows.Controls.MenuItem
            {
                Header = "Add to Address Book",
                Style = menuItemStyle
            };
            addToAddressBookItem.Click += (s, args) =>
            {
                EmailMasterPage.RunCommand("opencontact", contact);
            };
            contextMenu.Items.Add(addToAddressBookItem);

            // Copy Email Address
            System.Windows.Controls.MenuItem copyAddressItem = new System.Windows.Controls.MenuItem
            {
                Header = "Copy Email Address",
                Style = menuItemStyle
            };
            copyAddressItem.Click += (s, args) =>
            {
                // The address is copied as stored. A null address makes SetText throw.
                Clipboard.SetText(contact.EmailAddress);
            };
            contextMenu.Items.Add(copyAddressItem);

            // Compose New Email
            System.Windows.Controls.MenuItem composeEmailItem = new System.Windows.Controls.MenuItem
            {
                Header = "Compose New Email",
                Style = menuItemStyle
            };
            composeEmailItem.Click += (s, args) =>
            {
                // This item only logs the address.
                EmailMasterPage.LogEvent($"Compose email to: {contact.EmailAddress}");
            };
            contextMenu.Items.Add(composeEmailItem);

            // Show context menu
            contextMenu.IsOpen = true;
            // PlacementTarget is set after IsOpen.
            contextMenu.PlacementTarget = button;
            contextMenu.Placement = PlacementMode.Bottom;
        }

        /// <summary>
        /// Handles single click on contact item to toggle selection glow
        /// </summary>
        private void ContactItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border)
                return;

            var contact = border.DataContext as EmailContact;
            if (contact == null)
                return;

            // Deselect previous contact
            if (_selectedContact != null && _selectedContact != contact)
            {
                _selectedContact.IsSelected = false;
            }

            // Toggle or select current contact
            contact.IsSelected = !contact.IsSelected;
            _selectedContact = contact.IsSelected ? contact : null;
        }

        /// <summary>
        /// Handles time filter button clicks (Today/Week/Month/Year/All)
        /// </summary>
        private void TimeFilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button || button.Tag == null)
                return;

            // The button Tag holds the filter index. A Tag that is not an integer is ignored.
            if (int.TryParse(button.Tag.ToString(), out int timeFilter))
            {
                ContactsManager.TimeFrameFilter = timeFilter;
                UpdateTimeFilterButtons();

                // Recompute contacts with new filter (immediate) - force fresh load
                _recentContactsLoaded = false;
                _contactsRetryCount = 0;

                // Show loading indicator (same as first load since contacts are recomputed)
                if (RecentLoadingIndicator != null)
                    RecentLoadingIndicator.Visibility = Visibility.Visible;
                if (RecentContactsScroller != null)
                    RecentContactsScroller.Visibility = Visibility.Collapsed;
                if (LoadingSubText != null)
                    LoadingSubText.Text = "Applying filter...";

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadRecentContactsAsync();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Updates the highlight state of time filter buttons
        /// </summary>
        private void UpdateTimeFilterButtons()
        {
            // Buttons for indexes 0 to 4 are Today, Week, Month, Year and All. The active one is
            // drawn opaque, and the others use white at alpha 51 out of 255.
            var highlightColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 102, 204));
            var normalColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(51, 255, 255, 255));
            int currentFilter = ContactsManager.TimeFrameFilter;

            if (btnFilterToday != null) btnFilterToday.Background = currentFilter == 0 ? highlightColor : normalColor;
            if (btnFilterWeek != null) btnFilterWeek.Background = currentFilter == 1 ? highlightColor : normalColor;
            if (btnFilterMonth != null) btnFilterMonth.Background = currentFilter == 2 ? highlightColor : normalColor;
            if (btnFilterYear != null) btnFilterYear.Background = currentFilter == 3 ? highlightColor : normalColor;
            if (btnFilterAll != null) btnFilterAll.Background = currentFilter == 4 ? highlightColor : normalColor;
        }

        /// <summary>
        /// Handles refresh button click
        /// </summary>
        private void RefreshRecent_Click(object sender, RoutedEventArgs e)
        {
            _recentContactsLoaded = false;
            _contactsRetryCount = 0;

            // Show loading indicator
            if (RecentLoadingIndicator != null)
                RecentLoadingIndicator.Visibility = Visibility.Visible;
            if (RecentContactsScroller != null)
                RecentContactsScroller.Visibility = Visibility.Collapsed;
            if (LoadingSubText != null)
                LoadingSubText.Text = "Refreshing...";

            // Yield to render the loading indicator before synchronous contact load blocks the UI thread
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadRecentContactsAsync();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Handles unread-only filter checkbox toggle
        /// </summary>
        private void UnreadCheckbox_Click(object sender, RoutedEventArgs e)
        {
            _recentContactsLoaded = false;
            _contactsRetryCount = 0;
            if (RecentLoadingIndicator != null)
                RecentLoadingIndicator.Visibility = Visibility.Visible;
            if (RecentContactsScroller != null)
                RecentContactsScroller.Visibility = Visibility.Collapsed;
            if (LoadingSubText != null)
                LoadingSubText.Text = "Applying filter...";

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadRecentContactsAsync();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Handles category filter button clicks (All/Favorite/Urgent/Bulk/Junk)
        /// </summary>
        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button || button.Tag == null)
                return;

            if (int.TryParse(button.Tag.ToString(), out int filter))
            {
                ContactsManager.CategoryFilter = filter;
                UpdateCategoryFilterButtons();

                // Show loading indicator while contacts recompute
                _recentContactsLoaded = false;
                _contactsRetryCount = 0;
                if (RecentLoadingIndicator != null)
                    RecentLoadingIndicator.Visibility = Visibility.Visible;
                if (RecentContactsScroller != null)
                    RecentContactsScroller.Visibility = Visibility.Collapsed;
                if (LoadingSubText != null)
                    LoadingSubText.Text = "Applying filter...";

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadRecentContactsAsync();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Updates the highlight state of category filter buttons
        /// </summary>
        private void UpdateCategoryFilterButtons()
        {
            var highlightColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 102, 204));
            var normalColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(51, 255, 255, 255));
            // Indexes 0 to 4 map to All, Favorite, Urgent, Bulk and Junk, using the same highlight
            // colours as the time filters.
            int currentFilter = ContactsManager.CategoryFilter;

            if (btnCatAll != null) btnCatAll.Background = currentFilter == 0 ? highlightColor : normalColor;
            if (btnCatFavorite != null) btnCatFavorite.Background = currentFilter == 1 ? highlightColor : normalColor;
            if (btnCatUrgent != null) btnCatUrgent.Background = currentFilter == 2 ? highlightColor : normalColor;
            if (btnCatBulk != null) btnCatBulk.Background = currentFilter == 3 ? highlightColor : normalColor;
            if (btnCatJunk != null) btnCatJunk.Background = currentFilter == 4 ? highlightColor : normalColor;
        }

        /// <summary>
        /// Loads recent contacts and updates the UI.
        /// Heavy work (contact loading, filtering, iteration) runs off the UI thread.
        /// </summary>
        private async void LoadRecentContactsAsync()
        {
            try
            {
                // Get account data on UI thread
                AccountViewModel? currentAccount = EmailMasterPage.CurrentAccountPage?.Account;
                EmailAccountHomePage? accountPage = currentAccount != null ? EmailMasterPage.AccountsPage?.GetAccountPage(currentAccount) : null;
                // The folder list is copied on the UI thread. The background work then reads this
                // copy, not the live collection.
                List<EmailFolderViewModel>? folders = accountPage?.ViewModel?.Folders?.ToList();

                // Heavy work: load contacts and count in background
                var result = await Task.Run(() =>
                {
                    // Load contacts first (expensive database operation)
                    ContactsManager.LoadRecentContacts();

                    var contactsSnapshot = ContactsManager.RecentContacts;
                    // The total is counted before any filtering. This is what the "of N total"
                    // text compares against.
                    int count = contactsSnapshot?.Count ?? 0;

                    if (contactsSnapshot == null || contactsSnapshot.Count == 0)
                        return (contactsSnapshot, count);

                    // Only update package counts and filter by unread when account folders have loaded
                    if (folders != null && folders.Any(f => f?.PackageList?.PackageListItems != null && f.PackageList.PackageListItems.Count > 0))
                    {
                        bool countsChanged = false;
                        foreach (var contact in contactsSnapshot.ToList())
                        {
                            if (contact == null || string.IsNullOrEmpty(contact.EmailAddress)) continue;

                            int emailsInFolders = 0;
                            bool hasUnread = false;
                            // Cost is contacts × total messages, which is why this loop runs
                            // inside Task.Run rather than on the UI thread.
                            foreach (var folder in folders)
                            {
                                if (folder?.PackageList?.PackageListItems != null)
                                {
                                    var emails = folder.PackageList.PackageListItems
                                        .Where(p => p != null && !string.IsNullOrEmpty(p.OwnerEmail) &&
                                                   NormalizeEmail(p.OwnerEmail).Equals(contact.EmailAddress, StringComparison.OrdinalIgnoreCase))
                                        .ToList();
                                    emailsInFolders += emails.Count;
                                    if (!hasUnread)
                                    {
                                        if (emails.Any(p => !p.EmailViewed))
                                            hasUnread = true;
                                    }
                                }
                            }

                            if (contact.PackageCount != emailsInFolders)
                            {
                                contact.PackageCount = emailsInFolders;
                                countsChanged = true;
                            }
                            if (contact.HasUnread != hasUnread)
                            {
                                contact.HasUnread = hasUnread;
                                countsChanged = true;
                            }
                        }

                        // The contact store is written only when some count or unread flag
                        // actually changed. This avoids a write on every refresh.
                        if (countsChanged) ContactsManager.Flush();

                        bool unreadOnly = ContactsManager.ShowUnreadOnly;
                        var filteredContacts = new ObservableCollection<EmailContact>(
                            contactsSnapshot.Where(c => c != null && c.PackageCount > 0 && (!unreadOnly || c.HasUnread))
                        );
                        return (filteredContacts, count);
                    }
                    else
                    {
                        // Folders not ready yet - apply unread filter (HasUnread defaults to true)
                        // to hide contacts until their unread status is properly computed from folder data
                        if (ContactsManager.ShowUnreadOnly)
                        {
                            var filteredContacts = new ObservableCollection<EmailContact>(
                                contactsSnapshot.Where(c => c != null && c.HasUnread)
                            );
                            return (filteredContacts, count);
                        }
                    }

                    return (contactsSnapshot, count);
                });

                var filteredContacts = result.Item1;
                int totalContactCount = result.Item2;

                // UI updates are queued back to the dispatcher, because the code after the
                // Task.Run is not relied on to resume on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Update UI on main thread
                    RecentContactsList.ItemsSource = filteredContacts;

                    // The manager's RecentContacts collection is emptied and refilled with the
                    // filtered set. This keeps bindings to it, such as the count and description
                    // properties raised below, consistent with the list shown.
                    var recentSnapshot = ContactsManager.RecentContacts;
                    if (!ReferenceEquals(recentSnapshot, filteredContacts))
                        recentSnapshot.Clear();
                    if (filteredContacts != null && !ReferenceEquals(recentSnapshot, filteredContacts))
                    {
                        foreach (var c in filteredContacts) recentSnapshot.Add(c);
                    }
                    int filteredCount = filteredContacts?.Count ?? 0;


                    // Update total count display
                    if (txtTotalContactCount != null)
                    {
                        // The total is shown only when filtering hid something. For example, 50
                        // loaded and 12 shown gives "of 50 total"; if all 50 are shown, the text
                        // is cleared.
                        if (totalContactCount > filteredCount)
                        {
                            txtTotalContactCount.Text = $"of {totalContactCount} total";
                        }
                        else
                        {
                            txtTotalContactCount.Text = "";
                        }
                    }

                    // Check if we got results
                    bool hasResults = filteredContacts != null && filteredContacts.Count > 0;

                    if (hasResults)
                    {
                        // Success - hide loading indicator, show contacts
                        if (RecentLoadingIndicator != null)
                            RecentLoadingIndicator.Visibility = Visibility.Collapsed;
                        if (RecentContactsScroller != null)
                            RecentContactsScroller.Visibility = Visibility.Visible;

                        _recentContactsLoaded = true;
                        _contactsRetryCount = 0;

                        // Stop any slow retry timer
                        _contactsSlowRetryTimer?.Stop();
                        _contactsSlowRetryTimer = null;
                        EmailMasterPage.LogEvent($"Recent contacts loaded: {filteredContacts.Count} contacts");
                    }
                    else if (_contactsRetryCount < MaxContactsRetries)
                    {
                        // No results - schedule retry
                        _contactsRetryCount++;
                        EmailMasterPage.LogEvent($"No contacts found, scheduling retry {_contactsRetryCount}/{MaxContactsRetries} in 3 seconds...");

                        // Keep loading indicator
                        if (RecentLoadingIndicator != null)
                            RecentLoadingIndicator.Visibility = Visibility.Visible;
                        if (RecentContactsScroller != null)
                            RecentContactsScroller.Visibility = Visibility.Collapsed;

                        if (LoadingStatusText != null)
                            LoadingStatusText.Text = "Loading contacts...";
                        if (LoadingSubText != null)
                            LoadingSubText.Text = $"Syncing inbox... ({_contactsRetryCount * 3}s)";

                        // Any pending retry timer is stopped before a new one is created, so only
                        // one 3-second retry is ever scheduled.
                        _contactsRetryTimer?.Stop();
                        _contactsRetryTimer = new System.Windows.Threading.DispatcherTimer();
                        _contactsRetryTimer.Interval = TimeSpan.FromSeconds(3);
                        _contactsRetryTimer.Tick += (s, args) =>
                        {
                            _contactsRetryTimer.Stop();
                            _recentContactsLoaded = false;
                            LoadRecentContactsAsync();
                        };
                        _contactsRetryTimer.Start();
                    }
                    else
                    {
                        // Max retries reached - show empty but clickable, start slow periodic retry
                        EmailMasterPage.LogEvent($"No contacts found after {MaxContactsRetries} retries, starting slow retry (every 10s)");

                        if (RecentLoadingIndicator != null)
                            RecentLoadingIndicator.Visibility = Visibility.Collapsed;
                        if (RecentContactsScroller != null)
                            RecentContactsScroller.Visibility = Visibility.Visible;

                        // Once retries run out, the empty list is treated as loaded so the page
                        // stays usable. The slow retry then keeps watching for contacts to appear.
                        _recentContactsLoaded = true; // Mark as loaded so clicks aren't blocked

                        // Start slow retry timer to check for contacts every 10s
                        StartSlowContactsRetry();
                    }

                    ContactsManager.OnPropertyChanged("RecentContactsCount");
                    ContactsManager.OnPropertyChanged("RecentContactsDescription");
                    UpdateTimeFilterButtons();
                    UpdateCategoryFilterButtons();

                    // Update the filtered accounts list
                    if (hasResults)
                    {
                        // The accounts list is rebuilt only when contacts are shown. After an
                        // empty result, it keeps whatever it showed before.
                        UpdateFilteredAccountsAsync(filteredContacts);
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"Error loading recent contacts: {ex.Message}");

                // Retry on error
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Errors share the same retry counter and 3-second interval as empty results.
                    // After the limit is reached, the loader is hidden and no slow retry is
                    // started.
                    if (_contactsRetryCount < MaxContactsRetries)
                    {
                        _contactsRetryCount++;
                        EmailMasterPage.LogEvent($"Error occurred, scheduling retry {_contactsRetryCount}/{MaxContactsRetries}...");
                        _contactsRetryTimer?.Stop();
                        _contactsRetryTimer = new System.Windows.Threading.DispatcherTimer();
                        _contactsRetryTimer.Interval = TimeSpan.FromSeconds(3);
                        _contactsRetryTimer.Tick += (s, args) =>
                        {
                            _contactsRetryTimer.Stop();
                            _recentContactsLoaded = false;
                            LoadRecentContactsAsync();
                        };
                        _contactsRetryTimer.Start();
                    }
                    else
                    {
                        if (RecentLoadingIndicator != null)
                            RecentLoadingIndicator.Visibility = Visibility.Collapsed;
                        if (RecentContactsScroller != null)
                            RecentContactsScroller.Visibility = Visibility.Visible;
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Starts a slow periodic retry that checks for contacts every 10 seconds.
        /// </summary>
        private void StartSlowContactsRetry()
        {
            // Every 10 seconds, this checks whether the full Contacts collection has any entries.
            // If it does, it stops itself and reruns the normal load with a fresh retry budget.
            // Until then it keeps ticking with no upper limit.
            _contactsSlowRetryTimer?.Stop();
            _contactsSlowRetryTimer = new System.Windows.Threading.DispatcherTimer();
            _contactsSlowRetryTimer.Interval = TimeSpan.FromSeconds(10);
            _contactsSlowRetryTimer.Tick += (s, e) =>
            {
                // Check if contacts are available now
                bool hasContacts = false;
                try
                {
                    // Contacts is locked while it is read, so the count is not taken while another
                    // thread changes the collection.
                    lock (ContactsManager.Contacts)
                    {
                        hasContacts = ContactsManager.Contacts != null && ContactsManager.Contacts.Count > 0;
                    }
                }
                catch { }

                if (hasContacts)
                {
                    EmailMasterPage.LogEvent("Slow retry: Contacts detected, reloading recent contacts");
                    _contactsSlowRetryTimer.Stop();
                    _contactsSlowRetryTimer = null;
                    // Reset fresh-load flag so LoadRecentContactsAsync shows the loading indicator
                    _recentContactsLoaded = false;
                    _contactsRetryCount = 0;
                    LoadRecentContactsAsync();
                }
            };
            _contactsSlowRetryTimer.Start();
        }

        /// <summary>
        /// Updates the list of email accounts that have messages from the filtered recent contacts.
        /// Heavy work (account iteration, folder scanning) runs off the UI thread.
        /// </summary>
        private async void UpdateFilteredAccountsAsync(ObservableCollection<EmailContact> filteredContacts)
        {
            try
            {
                var accounts = EmailMasterPage.AccountsPage?.SortedAccounts;
                // With no accounts, contacts or addresses, the list is cleared rather than left
                // showing a previous result.
                if (accounts == null || accounts.Count == 0 || filteredContacts == null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (FilteredAccountsList != null)
                            FilteredAccountsList.ItemsSource = null;
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }

                // The addresses are lower-cased into a set, and owner addresses are normalized
                // before lookup. Matching is therefore case-insensitive, with one set lookup per
                // message.
                var contactEmails = new HashSet<string>(
                    filteredContacts.Where(c => !string.IsNullOrEmpty(c?.EmailAddress))
                                    .Select(c => c.EmailAddress.ToLowerInvariant())
                );

                if (contactEmails.Count == 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (FilteredAccountsList != null)
                            FilteredAccountsList.ItemsSource = null;
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }

                // Heavy iteration: account folders scanned off UI thread
                var accountsSnapshot = accounts.ToList();
                var filteredAccounts = await Task.Run(() =>
                {
                    var result = new List<FilteredAccountInfo>();

                    foreach (var account in accountsSnapshot)
                    {
                        EmailAccountHomePage? accountPage = EmailMasterPage.AccountsPage?.GetAccountPage(account);
                        var folders = accountPage?.ViewModel?.Folders;
                        if (folders == null) continue;

                        var folderSnapshot = folders.ToList();
                        int emailCount = 0;
                        foreach (var folder in folderSnapshot)
                        {
                            var packageListItems = folder?.PackageList?.PackageListItems;
                            if (packageListItems == null) continue;

                            emailCount += packageListItems.ToList()
                                .Count(p => p != null && !string.IsNullOrEmpty(p.OwnerEmail) &&
                                           contactEmails.Contains(NormalizeEmail(p.OwnerEmail)));
                        }

                        // Accounts with no messages from the shown contacts are left out. The rest
                        // are ordered by match count, highest first.
                        if (emailCount > 0)
                        {
                            result.Add(new FilteredAccountInfo
                            {
                                Email = account.Email,
                                FilteredEmailCount = emailCount,
                                Account = account
                            });
                        }
                    }

                    return result.OrderByDescending(a => a.FilteredEmailCount).ToList();
                });

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (FilteredAccountsList != null)
                        FilteredAccountsList.ItemsSource = filteredAccounts;
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"Error updating filtered accounts: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles click on filtered account to navigate to that account's mailbox
        /// </summary>
        private void FilteredAccount_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border || border.DataContext is not FilteredAccountInfo accountInfo)
                return;

            // Clicking a filtered account opens that account directly. The current tab is not
            // changed.
            if (accountInfo.Account != null)
            {
                // Navigate to this account's mailbox in the AccountFrame
                EmailMasterPage.MasterPage?.OpenAccount(accountInfo.Account);
            }
        }

        #endregion
    }
}
