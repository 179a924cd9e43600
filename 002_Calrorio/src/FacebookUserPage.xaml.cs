/*
 * Shows the logged-on Facebook user and runs automatic posting and page management from one WPF
 * page. DisplayUserData fills the user fields and starts a one-minute DispatcherTimer. Each tick
 * calls IsTimeForNextPostCycle, which lets PostCycle run at most once every five minutes. The
 * channel-sync tab reads the Facebook page tied to the selected channel from its share options,
 * then loads, counts and removes that page's posts through App.FacebookPage. BindList and
 * RemoveAllPagePosts start threads that send control updates back through Dispatcher.Invoke. A
 * PostEntry log, filtered by check boxes, records what happened.
 */
using Meziantou.Framework.WPF.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Windows.Input;
using System;
using System.Diagnostics;
using System.ComponentModel;
using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{


    public partial class FacebookUserPage : Page
    {

        /// <summary>
        /// Static, so it is shared by every instance of the page; the constructor reads it to
        /// redisplay a user that was set before this instance existed.
        /// </summary>
        private static dynamic FacebookUser = null;
        /// <summary>
        /// Created by StartChannelSyncTimer; PostCycle stops it while posting and starts it again
        /// afterwards.
        /// </summary>
        private DispatcherTimer ChannelSyncTimer;

        /// <summary>
        /// Backing fields for properties whose setters also write the value into text blocks on the
        /// page.
        /// </summary>
        private DateTime _FirstPostCycle;
        private DateTime _LastPostCycle;
        private long _PostCycleCount;
        /// <summary>
        /// Set by LoadPages once it has started an import, so later calls skip the import unless a
        /// refresh is requested.
        /// </summary>
        private bool _bPagesTabLoaded;
        private bool _bChannelSyncTabLoaded;
        /// <summary>
        /// Set only by the "cancel" button and cleared at the start of every Button_Click;
        /// RemoveAllPagePosts' worker thread reads it after each wait.
        /// </summary>
        private bool _bCancel;
        /// <summary>
        /// Static, so the list height toggle is shared by all instances; false means the next
        /// toggle sets the short height.
        /// </summary>
        static bool m_bToggleChannelSyncList = false;
        /// <summary>
        /// Channel chosen in ChannelListDropDown; the open, changeassociation, syncnow and
        /// associatechannel buttons act on it.
        /// </summary>
        SSChannel _SelectedChannel;

        public FacebookUserPage()
        {

            // The user fields are shown only after InitializeComponent, because DisplayUserData
            // writes into controls it creates.
            InitializeComponent();

            // show data if user is logged in
            if (null != FacebookUser)
            {
                DisplayUserData();
            }
        }

        public void PopulateExceptionData(Exception ex)
        {
        }


        /// <summary>
        /// Switches the buttons panel and both profile buttons together; hiding uses Hidden, so the
        /// layout space stays reserved.
        /// </summary>
        public void ShowButtons(bool bShow)
        {
            if (bShow)
            {
                ButtonsPanel.Visibility = System.Windows.Visibility.Visible;
                ViewMitarenProfileButton.Visibility = ViewFacebookProfileButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ButtonsPanel.Visibility = System.Windows.Visibility.Hidden;
                ViewFacebookProfileButton.Visibility = ViewMitarenProfileButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The steps run in order: the buttons are hidden, the user is stored in the shared static
        /// field and displayed, and then the server copy is updated from it.
        /// </summary>
        public void SetUser(dynamic facebookuser)
        {
            ShowButtons(false);

            FacebookUser = facebookuser;
            DisplayUserData();

            UpdateUserOnServer();
        }

        /// <summary>
        /// Returns false without contacting the server when there is no current user, when its
        /// Result.Results is nonzero, or when no Facebook user is stored. A true result means only
        /// that the asynchronous update was started, not that it finished.
        /// </summary>
        public bool UpdateUserOnServer()
        {
            if (null == App.CurrentUser)
            {
                return false;
            }

            if (App.CurrentUser.Result.Results != 0)
            {
                return false;
            }

            if (null == FacebookUser)
            {
                return false;
            }

            // The Facebook name is copied onto the app's user object before it is sent, so the
            // server receives the Facebook name.
            App.CurrentUser.Name = FacebookUser.name;
            txtUnverifiedEmail.Text = App.CurrentUserEmail;

            App.LogEvent("updating user information after logging on as facebook: " + App.CurrentUserEmail + " facebook id:" + App.FacebookID.ToString());
            App.ServiceClient.UpdateUserAsync(App.CurrentUser);
            return true;
        }

        /// <summary>
        /// With no stored user, it writes placeholder text, hides the strip menu's Facebook button
        /// and returns. Otherwise it fills the property list and text fields, sets the same avatar
        /// URL on four image controls, updates the welcome page, and finally restarts the sync
        /// timer.
        /// </summary>
        public void DisplayUserData()
        {
            if (null == FacebookUser)
            {
                txtName.Text = "error";
                txtEmail.Text = "no logged on facebook user";
                App.MainAppWindow.StripMenu.ShowFacebookButton(false);
                return;
            }

            App.MainAppWindow.StripMenu.ShowFacebookButton(true);

            // The dynamic user object is enumerated member by member; each member's ToString is
            // listed with a "v: " prefix ahead of the explicit id, name and email lines.
            foreach (var prop in FacebookUser)
            {
                FacebookPropertiesList.Items.Add("v: " + prop.ToString());
            }
            FacebookPropertiesList.Items.Add("id: " + FacebookUser.id);
            FacebookPropertiesList.Items.Add("name: " + FacebookUser.name);
            FacebookPropertiesList.Items.Add("email: " + FacebookUser.email);


            txtName.Text = FacebookUser.name;
            txtEmail.Text = FacebookUser.email;
            string url = "http://graph.facebook.com/" + FacebookUser.id + "/picture?type=large";
            // A separate BitmapImage is created for each image control, all from the same URL.
            FacebookAvatar.Source = new BitmapImage(new Uri(url));
            App.CurrentUserName = FacebookUser.name;
            App.WelcomePage.UpdateUserInfo();
            App.WelcomePage.AvatarImage.Source = new BitmapImage(new Uri(url));
            App.MainAppWindow.StripMenu.AvatarImage.Source = new BitmapImage(new Uri(url));
            App.LobbyPage.AvatarImage.Source = new BitmapImage(new Uri(url));

            // Started last, so every successful display begins a fresh one-minute timer.
            StartChannelSyncTimer();
        }

        /// <summary>
        /// Any existing timer is stopped and dropped before the new one is made, so repeated calls
        /// leave only one timer from this page ticking, at a one-minute interval.
        /// </summary>
        private void StartChannelSyncTimer()
        {
            if (null != ChannelSyncTimer)
            {
                ChannelSyncTimer.Stop();
                ChannelSyncTimer = null;
            }

            ChannelSyncTimer = new System.Windows.Threading.DispatcherTimer();
            ChannelSyncTimer.Tick += ChannelSyncTimer_Tick;
            ChannelSyncTimer.Interval = new TimeSpan(0, 1, 0);
            ChannelSyncTimer.Start();
        }

        /// <summary>
        /// The setter writes the value to txtFirstCycle before storing it.
        /// </summary>
        private DateTime FirstPostCycle
        {
            get { return _FirstPostCycle; }
            set
            {
                txtFirstCycle.Text = value.ToString();
                _FirstPostCycle = value;
            }
        }

        /// <summary>
        /// The setter also sets FirstPostCycle the first time it is called, while FirstPostCycle
        /// still holds default(DateTime), so the first cycle time is kept from then on.
        /// </summary>
        private DateTime LastPostCycle
        {
            get { return _LastPostCycle; }
            set
            {
                txtLastCycle.Text = value.ToString();
                _LastPostCycle = value;
                if (FirstPostCycle == default(DateTime))
                {
                    FirstPostCycle = value;
                }
            }
        }

        /// <summary>
        /// When the page list was never loaded, it starts LoadPages and reports not due. An empty
        /// list logs an error entry on every tick. Otherwise the cycle is due once more than five
        /// minutes have passed, and LastPostCycle is stamped at once. Example: last cycle at 10:00,
        /// a tick at 10:04 gives 4 minutes and false, and a tick at 10:06 gives 6 minutes, true,
        /// and a new stamp of 10:06. The initial default time makes the first check after pages
        /// load due.
        /// </summary>
        private bool IsTimeForNextPostCycle()
        {
            if (null == App.FaceBook.FacebookPages)
            {
                LoadPages();
                return false;
            }

            if(0 == App.FaceBook.FacebookPages.Count)
            {
                AllPagesPostsLogEntry(PostEntryType.ErrorEntry, "0 facebook pages found");
                return false;
            }

            TimeSpan timeSpan = DateTime.Now - LastPostCycle;
            if (timeSpan.TotalMinutes > 5)
            {
                LastPostCycle = DateTime.Now;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The clock text is refreshed on every tick, even when no cycle runs.
        /// </summary>
        private void ChannelSyncTimer_Tick(object sender, EventArgs e)
        {
            txtCurrentTime.Text = DateTime.Now.ToShortTimeString();

            // IsTimeForNextPostCycle stamps LastPostCycle when it returns true, so that stamp
            // stays even if the current-user check below then stops the cycle.
            if (!IsTimeForNextPostCycle())
            {
                return;
            }

            if (null == App.CurrentUser)
            {
                return;
            }

            PostCycle();
        }

        /// <summary>
        /// The setter stores the count and mirrors it into txtCycles.
        /// </summary>
        private long PostCycleCount
        {
            get { return _PostCycleCount; }
            set
            {
                _PostCycleCount = value;
                txtCycles.Text = value.ToString();
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The button is disabled and the timer stopped for
        /// the duration, so neither a click nor a tick can start a second cycle while
        /// PostOneVeamFromEachChannel is working. LastPostCycle is stamped after the cycle
        /// finishes, so the five-minute wait counts from its end.
        /// </summary>
        public void PostCycle()
        {
            PostCycleButton.IsEnabled = false;
            PostCycleCount++;
            // LoadPages returns at once when pages were already loaded, so this only triggers the
            // first import.
            LoadPages();
            ChannelSyncTimer.Stop();
            txtLastCycle.Text = "cycling...";
            PostOneVeamFromEachChannel();
            txtLastCycle.Text = DateTime.Now.ToShortTimeString();
            ChannelSyncTimer.Start();
            LastPostCycle = DateTime.Now;
            PostCycleButton.IsEnabled = true;
        }

        private void PostOneVeamFromEachChannel()
        {
            // All posting work is done by the app-wide FacebookPage object; this page only wraps
            // the call.
            App.FacebookPage.PostOneVeamFromEachChannel();
        }

        /// <summary>
        /// Shared by the filter check boxes; any change re-evaluates the visibility of every log
        /// row.
        /// </summary>
        private void chk_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshPostsList();
        }

        /// <summary>
        /// Raises PostVisibility change notifications on every log entry, so each row's binding
        /// calls IsPostVisible again against the current check box states. Dispatcher.Invoke makes
        /// it callable from any thread.
        /// </summary>
        public void RefreshPostsList()
        {
            Action b = new Action(() =>
                {
                    if (null != AllPagesPostsLogList)
                    {
                        foreach (PostEntry postEntry in AllPagesPostsLogList.Items)
                        {
                            postEntry.FirePostVisibilityPropertyChanged();
                        }
                    }
                }
            );
            Dispatcher.Invoke(DispatcherPriority.Normal, b);
        }

        /// <summary>
        /// Builds a PostEntry, inserts it at index 0 so the newest entry is shown first, and
        /// refreshes the post count from App.FacebookPage.PostCount. The work runs through
        /// Dispatcher.Invoke because PostLogEntry calls this from background threads. The channel,
        /// package and share option arguments are optional and drive which parts of the row are
        /// shown.
        /// </summary>
        public void AllPagesPostsLogEntry(PostEntryType entryType, string strEntry, SSChannel userchannel = null, SSPackageListItem packagelistitem = null, ShareOption shareoption = null)
        {
            Action b = new Action(() =>
            {
                PostEntry postEntry = new PostEntry()
                {
                    EntryType = entryType,
                    LogEntry = strEntry,
                    EntryTime = DateTime.Now,
                    UserChannel = userchannel,
                    PackageListItem = packagelistitem,
                    ShareOption = shareoption
                };
                AllPagesPostsLogList.Items.Insert(0, postEntry);
                txtPosts.Text = App.FacebookPage.PostCount.ToString();
            }
            );
            Dispatcher.Invoke(DispatcherPriority.Normal, b);
        }

        /// <summary>
        /// View model for one log row. Its derived properties read the optional channel, package
        /// item and share option, and fall back to Collapsed, null or new DateTime() when one is
        /// missing. Only PostVisibility raises change notifications.
        /// </summary>
        public class PostEntry : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, e);
                }
            }


            public string LogEntry { get; set; }
            public string EntryResult { get; set; }
            public DateTime EntryTime { get; set; }
            public SSChannel UserChannel { get; set; }
            public SSPackageListItem PackageListItem { get; set; }
            public ShareOption ShareOption { get; set; }

            /// <summary>
            /// The channel part of the row is shown only when the entry carries a channel.
            /// </summary>
            public Visibility ChannelVisibility
            {
                get
                {
                    if (null == UserChannel)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }
            public Visibility PackageVisibility
            {
                get
                {
                    if (null == PackageListItem)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }
            public string UserChannelName
            {
                get
                {
                    if (null == UserChannel)
                    {
                        return null;
                    }
                    return UserChannel.Name;
                }
            }
            public string Subject
            {
                get
                {
                    if (null == PackageListItem)
                    {
                        return null;
                    }
                    return PackageListItem.Subject;
                }
            }
            /// <summary>
            /// new DateTime() is DateTime.MinValue, which is what a row without a package item
            /// shows.
            /// </summary>
            public DateTime NextFacebookEligibility
            {
                get
                {
                    if (null == PackageListItem)
                    {
                        return new DateTime();
                    }
                    return PackageListItem.NextFacebookEligibility;
                }
            }
            public DateTime LastChannelPost
            {
                get
                {
                    if (null == UserChannel)
                    {
                        return new DateTime();
                    }
                    return UserChannel.LastFacebookAutoPost;
                }
            }
            public DateTime LastPackagePost
            {
                get
                {
                    if (null == PackageListItem)
                    {
                        return new DateTime();
                    }
                    return PackageListItem.LastFacebookAutoPost;
                }
            }
            /// <summary>
            /// A share option with a non-null Avatar is required, but the image itself comes from
            /// the loaded Facebook page whose ID equals the option's PageID. It returns null when
            /// pages are not loaded or no ID matches. A new BitmapImage is built on every get.
            /// </summary>
            public BitmapImage PagePic
            {
                get
                {
                    if (null == ShareOption || null == ShareOption.Avatar)
                    {
                        return null;
                    }

                    if(null == App.FaceBook.FacebookPages)
                    {
                        return null;
                    }

                    string id = ShareOption.PageID;
                    foreach (PageResult page in App.FaceBook.FacebookPages)
                    {
                        if (page.ID == id)
                        {
                            return new BitmapImage(new Uri(page.Avatar));
                        }
                    }
                    return null;
                }
            }
            /// <summary>
            /// A new BitmapImage is created from the channel's avatar URL on each read; null when
            /// there is no channel or no avatar.
            /// </summary>
            public BitmapImage UserChannelLogo
            {
                get
                {
                    if (null == UserChannel || null == UserChannel.Avatar)
                    {
                        return null;
                    }

                    return new BitmapImage(new Uri(UserChannel.Avatar));
                }
            }
            public BitmapImage Thumbnail
            {
                get
                {
                    if (null == PackageListItem)
                    {
                        return null;
                    }
                    return PackageListItem.Thumbnail;
                }
            }

            public string PageName
            {
                get
                {
                    if (null == ShareOption)
                    {
                        return null;
                    }
                    return ShareOption.PageName;
                }
            }
            /// <summary>
            /// True for entries that carry no package item.
            /// </summary>
            bool IsNonAssociatedChannel
            {
                get
                {
                    return null == PackageListItem;
                }
            }
            /// <summary>
            /// Always false.
            /// </summary>
            bool IsSuppressedPost
            {
                get
                {
                    return false;
                }
            }
            public PostEntryType EntryType { get; set; }
            /// <summary>
            /// Each of the status icon properties below is Visible for exactly its own entry types:
            /// removed, delayed, successful, error, and info for both LogEntry and
            /// NoChannelAssociation.
            /// </summary>
            public Visibility RemovedIconVisibility
            {
                get
                {
                    if (EntryType == PostEntryType.RemovedPostEntry)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }
            public Visibility HourGlassVisibility
            {
                get
                {
                    if (EntryType == PostEntryType.DelayedPostEntry)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }
            public Visibility ThumbsUpVisibility
            {
                get
                {
                    if (EntryType == PostEntryType.SuccessfulPostEntry)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }
            public Visibility WarningVisibility
            {
                get
                {
                    if (EntryType == PostEntryType.ErrorEntry)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }
            /// <summary>
            /// Two entry types share the info icon, matching how IsPostVisible puts both under the
            /// info check box.
            /// </summary>
            public Visibility InfoVisibility
            {
                get
                {
                    if (EntryType == PostEntryType.LogEntry)
                    {
                        return Visibility.Visible;
                    }

                    if (EntryType == PostEntryType.NoChannelAssociation)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }


            /// <summary>
            /// True only when the entry has both a package item and a share option.
            /// </summary>
            bool IsPost
            {
                get
                {
                    return null != PackageListItem && null != ShareOption;
                }
            }
            /// <summary>
            /// Called by RefreshPostsList; the change event names PostVisibility, which is read
            /// through IsPostVisible.
            /// </summary>
            public void FirePostVisibilityPropertyChanged()
            {
                OnPropertyChanged(new PropertyChangedEventArgs("PostVisibility"));
            }

            public Visibility PostVisibility
            {
                get
                {
                    if (IsPostVisible)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }
            /// <summary>
            /// Reads the filter check boxes on App.FacebookUserPage. LogEntry and
            /// NoChannelAssociation are hidden together by chkShowInfoEntries, and each other
            /// filtered type by its own box. Entry types without a filter stay visible. Example: an
            /// ErrorEntry with chkShowErrorEntries unchecked passes the earlier checks and returns
            /// false at the error test.
            /// </summary>
            public bool IsPostVisible
            {
                get
                {
                    // GetValueOrDefault turns an indeterminate (null) box into false, so
                    // indeterminate hides entries the same way as unchecked.
                    bool bShowInfo = App.FacebookUserPage.chkShowInfoEntries.IsChecked.GetValueOrDefault();

                    if (!bShowInfo && EntryType == PostEntryType.LogEntry)
                    {
                        return false;
                    }

                    if (!bShowInfo && EntryType == PostEntryType.NoChannelAssociation)
                    {
                        return false;
                    }

                    if (!App.FacebookUserPage.chkShowDelayedEntries.IsChecked.GetValueOrDefault() && EntryType == PostEntryType.DelayedPostEntry)
                    {
                        return false;
                    }

                    if (!App.FacebookUserPage.chkShowRemovedEntries.IsChecked.GetValueOrDefault() && EntryType == PostEntryType.RemovedPostEntry)
                    {
                        return false;
                    }

                    if (!App.FacebookUserPage.chkShowPostEntries.IsChecked.GetValueOrDefault() && EntryType == PostEntryType.SuccessfulPostEntry)
                    {
                        return false;
                    }

                    if (!App.FacebookUserPage.chkShowErrorEntries.IsChecked.GetValueOrDefault() && EntryType == PostEntryType.ErrorEntry)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }


        /// <summary>
        /// Returns at once when pages were loaded before, unless bRefresh is set. Otherwise it
        /// creates a ContactBooksPage, subscribes to its page list's DataContextChanged, and starts
        /// its Facebook import. The handler then binds this page's list to the shared
        /// App.FaceBook.FacebookPages. The loaded flag is set as soon as the import is started.
        /// </summary>
        [STAThread]
        public void LoadPages(bool bRefresh = false)
        {
            if (_bPagesTabLoaded && !bRefresh)
            {
                return;
            }

            ContactBooksPage _FacebookContactBooksPage = new ContactBooksPage();
            _FacebookContactBooksPage.FacebookPagesList.DataContextChanged += FacebookPagesList_DataContextChanged;
            _FacebookContactBooksPage.StartFacebookImport();

            _bPagesTabLoaded = true;
        }

        /// <summary>
        /// Returns true only when it assigned the user-owned channel set. It returns false when the
        /// drop-down does not exist yet or when the tab was already loaded and no refresh was asked
        /// for.
        /// </summary>
        bool LoadChannelSyncTab(bool bRefresh = false)
        {
            if (null == ChannelListDropDown)
            {
                return false;
            }

            if (_bChannelSyncTabLoaded && !bRefresh)
            {
                return false;
            }

            ChannelListDropDown.ChannelSet = SSChannelManager.ChannelSet.UserOwnedChannels;
            _bChannelSyncTabLoaded = true;
            return true;
        }


        /// <summary>
        /// Whenever the import page's list receives a new data context, this page's list is rebound
        /// to the shared page collection rather than to that context.
        /// </summary>
        private void FacebookPagesList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FacebookPagesList.DataContext = App.FaceBook.FacebookPages;
        }

        /// <summary>
        /// Dispatches on the clicked element's Uid. Most cases act directly. The facebookprofile,
        /// viewfeed and groups cases, and the default case that takes the Uid itself as a URL, set
        /// url instead; that URL is then opened in the in-app Facebook browser after the switch.
        /// The syncnow, viewpage and associatechannel cases can return early and so skip that step.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UIElement uiElement = (sender as UIElement);

            string url = null;
            // Cleared on every click, so only a "cancel" click leaves a cancel request standing;
            // any other button click withdraws it.
            _bCancel = false;

            switch (uiElement.Uid)
            {
                case "open":
                    {
                        App.MainAppWindow.RunCommand("userchannels");
                        App.FoldersPage.ChannelListPage.OpenChannelPage(_SelectedChannel, true);
                    }
                    break;

                case "reloadchannels":
                    ChannelListDropDown.Reload();
                    break;

                case "cancel":
                    _bCancel = true;
                    HideStatusPanel();
                    break;

                case "test":
                    ShowStatusPanel("test");
                    break;

                case "closesettingspanel":
                    SettingsPanel.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case "showsettingspanel":
                    SettingsPanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "closehelppanel":
                    HelpPanel.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case "showhelppanel":
                    HelpPanel.Visibility = System.Windows.Visibility.Visible;
                    break;


                // The button's DataContext must be the SSChannel of its row; the channel is
                // selected in the drop-down by name after switching to the sync tab.
                case "channelsync":
                    {
                        Button button = (sender as Button);
                        string pageid = button.Tag.ToString();
                        SSChannel userChannel = (button.DataContext as SSChannel);
                        Tabs.SelectedItem = ChannelSyncTab;
                        ChannelListDropDown.SetSelectedChannel(userChannel.Name);
                    }
                    break;

                case "refresh":
                    BindList(true);
                    break;

                // Windows are closed before the channel page opens, and the "facebook" action then
                // runs on the channel info page it opened.
                case "changeassociation":

                    App.MainAppWindow.CloseAllWindows();
                    App.FoldersPage.ChannelListPage.OpenChannelPage(_SelectedChannel, _SelectedChannel.IsUserOwned(App.CurrentUser));
                    App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.RunAction("facebook");
                    break;

                // Both Uids run the same full cycle.
                case "postone":
                case "postcycle":
                    PostCycle();
                    break;

                // The page is found by comparing the name text box with each loaded page name,
                // ignoring case. The first match is synced with the selected channel and the
                // handler returns. With pages not loaded or no match, nothing happens.
                case "syncnow":
                    string name = txtFacebookPageName.Text;
                    if (null == App.FaceBook.FacebookPages)
                    {
                        break;
                    }
                    foreach (PageResult page in App.FaceBook.FacebookPages)
                    {
                        if (page.Name.ToLower() == name.ToLower())
                        {
                            string pageid = page.ID;
                            App.FacebookPage.SyncChannelWithPage(_SelectedChannel, pageid);
                            return;
                        }
                    }
                    break;

                // The page to open comes from the text boxes unless the clicked button's
                // DataContext is a PageResult. The first loaded page whose name matches ignoring
                // case, or whose ID matches exactly, is opened with its Link. For example, the
                // text "My Page" matches a page named "my page".
                case "viewpage":
                    string strPageToLaunch = txtFacebookPageName.Text;
                    string strPageIDToLaunch = txtFacebookPageID.Text;

                    // A button inside a page row carries its PageResult, and its name and ID
                    // replace the text box values.
                    Button btnFacebook = sender as Button;
                    if (null != btnFacebook)
                    {
                        PageResult pageResult = btnFacebook.DataContext as PageResult;
                        if (null != pageResult)
                        {
                            strPageToLaunch = pageResult.Name;
                            strPageIDToLaunch = pageResult.ID;
                        }
                    }

                    if (null != App.FaceBook.FacebookPages)
                    {
                        foreach (PageResult page in App.FaceBook.FacebookPages)
                        {
                            if (page.Name.ToLower() == strPageToLaunch.ToLower() || page.ID == strPageIDToLaunch)
                            {
                                App.LaunchURLInProcess(page.Link, strPageToLaunch);
                                return;
                            }
                        }
                    }

                    break;

                case "removeallposts":
                    RemoveAllPagePosts();
                    break;

                // Does nothing when no channel is selected; it returns in both cases, so no URL
                // step follows.
                case "associatechannel":
                    if (null != _SelectedChannel)
                    {
                        App.MainAppWindow.CloseAllWindows();
                        App.FoldersPage.ChannelListPage.OpenChannelPage(_SelectedChannel, _SelectedChannel.IsUserOwned(App.CurrentUser));

                        App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.RunAction("facebook");
                    }
                    return;


                case "posttowall":
                    App.MainAppWindow.RunCommand("compose", "facebook");
                    break;

                case "mitarenprofile":
                    App.MainAppWindow.RunCommand("userprofile");
                    break;

                case "facebookprofile":
                    url = "http://facebook.com/profile.php?id=" + App.FacebookID.ToString();
                    break;

                case "viewfeed":
                    url = "https://www.facebook.com/?sk=nf&m=" + App.CurrentUserEmail;
                    break;

                case "home":
                case "welcome":
                    App.MainAppWindow.RunCommand("welcome");
                    break;

                case "logofffacebook":
                    App.FacebookPage.LogoffFacebook();
                    break;

                // The static flag starts false, so the first click sets the posts list height to
                // 140, the next to 540, and so on alternately.
                case "togglechannelsynclist":
                    if (m_bToggleChannelSyncList)
                    {
                        PagePostsList.Height = 540;
                    }
                    else
                    {
                        PagePostsList.Height = 140;
                    }
                    m_bToggleChannelSyncList = !m_bToggleChannelSyncList;
                    break;

                case "groups":
                    url = "https://www.facebook.com/groups/feed/";
                    break;

                case "schedulesync":
                    break;
                // An empty Uid is ignored instead of reaching the default case, which would take
                // it as a URL.
                case "":
                    break;
                default:
                    url = uiElement.Uid;
                    break;
            }

            // Only cases that set url reach the in-app browser; the page is navigated first and
            // then shown.
            if (!String.IsNullOrEmpty(url))
            {
                App.FacebookPage.FacebookBrowserPage.Navigate(url, true);
                App.ShowFacebookPage();
            }
        }

        /// <summary>
        /// The order matters. The stored profile is removed under the old email before
        /// App.CurrentUserEmail is replaced with the edited address. Only then does the app log off
        /// with auto logon and close. SendVerificationEmail is a synchronous service call, so the
        /// UI waits for its result string before the second message is shown.
        /// </summary>
        private void ResendValidationButton_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowNonModalMessage("sending validation email", "mitaren will shut down");

            string result = App.ServiceClient.SendVerificationEmail(App.CurrentUserEmail, txtUnverifiedEmail.Text);
            MessageWindow.ShowNonModalMessage(result, "please restart mitaren");
            LogonListPage.RemoveProfile(App.CurrentUserEmail);
            App.CurrentUserEmail = txtUnverifiedEmail.Text;
            App.LogOff(bAutoLogon: true);
            App.CloseApp(false);
        }

        private void FacebookLogo_Click(object sender, RoutedEventArgs e)
        {
            App.ShowFacebookPage();
        }

        /// <summary>
        /// Returns false when the user page cannot be shown. Otherwise the tab switch and channel
        /// selection are queued with BeginInvoke, so they run after the current dispatcher work,
        /// and false is returned in that path as well.
        /// </summary>
        public bool SyncChannelWithPage(TelmeToChannel ChannelBeingEdited, string strFacebookPageID)
        {
            if (!App.ShowFacebookUserPage())
            {
                return false;
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Tabs.SelectedItem = ChannelSyncTab;
                ChannelListDropDown.SetSelectedChannel(ChannelBeingEdited.Name);
            }));

            return false;
        }

        /// <summary>
        /// Tabs load lazily on first selection. The channel sync tab also loads pages, because its
        /// page lookups read the loaded page list.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = Tabs.SelectedItem as TabItem;
            if (null == data) return;
            string Name = data.Name;

            switch (Name)
            {
                case "PagesTab":
                    LoadPages();
                    break;

                case "ChannelSyncTab":
                    LoadPages();
                    LoadChannelSyncTab();
                    break;
            }
        }

        /// <summary>
        /// Forces both loads, ignoring the flags that normally skip them.
        /// </summary>
        public void RefreshData()
        {
            LoadPages(true);
            LoadChannelSyncTab(true);
        }
        /// <summary>
        /// Touches controls directly, so it must be called on the UI thread. App.DoEventsWPF is
        /// called after the panel is made visible.
        /// </summary>
        void ShowStatusPanel(string strStatus)
        {
            txtStatus.Text = strStatus;
            StatusPanel.Visibility = Visibility.Visible;
            App.DoEventsWPF();
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so the background loop in RemoveAllPagePosts can hide the panel
        /// too.
        /// </summary>
        void HideStatusPanel()
        {
            Action b = new Action(() =>
            {
                txtStatus.Text = string.Empty;
                StatusPanel.Visibility = Visibility.Hidden;
            });

            Dispatcher.Invoke(DispatcherPriority.Normal, b);
        }

        /// <summary>
        /// The details panel is hidden until a channel is selected. The selected channel's name,
        /// avatar and packages are then shown, and the page fields and page log are cleared. The
        /// first share option whose service is facebook and whose type is page fills the page name,
        /// ID and image, starts BindList and shows the page buttons; BindList hides the status
        /// panel once posts are loaded. With no such option, the status panel is hidden here and
        /// the no-page panel is shown.
        /// </summary>
        private void ChannelListDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChannelDetailsPanel.Visibility = Visibility.Hidden;

            if (null == ChannelListDropDown.SelectedItem)
            {
                return;
            }

            App.DoEventsWPF();

            _SelectedChannel = ChannelListDropDown.SelectedItem;

            txtChannelName.Text = _SelectedChannel.Name;
            ShowStatusPanel("loading " + _SelectedChannel.Name);
            if (!String.IsNullOrEmpty(_SelectedChannel.Avatar))
            {
                ChannelImage.Source = new BitmapImage(new Uri(_SelectedChannel.Avatar));
            }

            PackageListBox.DataContext = _SelectedChannel.Packages;
            ChannelDetailsPanel.Visibility = Visibility.Visible;
            // Page fields are reset before the share options are scanned, so a channel without a
            // page never shows the previous channel's page.
            txtFacebookPageName.Text = string.Empty;
            FacebookPageImage.Source = null;
            PagePostsList.DataContext = null;
            txtVeamCount.Text = PackageListBox.Items.Count.ToString();
            PagePostsLogList.Items.Clear();

            App.DoEventsWPF();

            if (null != _SelectedChannel.ShareOptions)
            {
                foreach (string strShareOption in _SelectedChannel.ShareOptions)
                {
                    ShareOption option = new ShareOption(strShareOption);
                    if (option.ServiceDesc == "page" && option.ServiceName == "facebook")
                    {
                        txtFacebookPageName.Text = option.PageName;
                        txtFacebookPageID.Text = option.PageID;
                        FacebookPageImage.Source = LookupFacebookPageAvatar(option);
                        BindList(true);
                        FacebookPageButtonsPanel.Visibility = Visibility.Visible;
                        NoPageAssociatedPanel.Visibility = Visibility.Collapsed;
                        // Returning here leaves the status panel visible until BindList's
                        // dispatched work hides it.
                        return;
                    }
                }
            }

            HideStatusPanel();
            FacebookPageButtonsPanel.Visibility = Visibility.Collapsed;
            NoPageAssociatedPanel.Visibility = Visibility.Visible;
            return;
        }

        /// <summary>
        /// A new thread is started, but its whole body runs through Dispatcher.Invoke, so
        /// LoadPagePosts and every control update happen on the UI thread. The page ID is read from
        /// txtFacebookPageID when that work runs, not when BindList is called. A null result logs a
        /// message and sets the three counts to "-".
        /// </summary>
        public void BindList(bool bLogCount = false)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Action b = new Action(() =>
                {
                    // The list is emptied before loading, so old posts are not shown while the new
                    // ones load.
                    PagePostsList.DataContext = (null);
                    List<FacebookPage.PostResult> posts = App.FacebookPage.LoadPagePosts(txtFacebookPageID.Text);
                    PagePostsList.DataContext = (posts);
                    HideStatusPanel();

                    if (null == posts)
                    {
                        PostLogEntry(txtFacebookPageName.Text + " posts null!", false);
                        txtVeamPostCount.Text = txtVeamAdCount.Text = txtPostCount.Text = "-";
                        return;
                    }

                    if (bLogCount)
                    {
                        PostLogEntry(txtFacebookPageName.Text + " " + posts.Count().ToString() + " posts", false);
                    }

                    // A veam post has caption mitaren.com and a name different from its message,
                    // and an ad has name equal to message. For example, posts (caption
                    // mitaren.com, "A"/"B"), ("C"/"C") and (no caption, "D"/"E") give 1 veam post,
                    // 1 ad and 3 posts.
                    txtVeamPostCount.Text = posts.Where(p => p.Caption == "mitaren.com" && p.Name != p.Message).Count().ToString();
                    txtVeamAdCount.Text = posts.Where(p => p.Name == p.Message).Count().ToString();
                    // Posts whose Name is null are left out of this count.
                    txtPostCount.Text = posts.Where(p => p.Name != null).Count().ToString();
                });
                Dispatcher.Invoke(DispatcherPriority.Normal, b);
            })).Start();
        }

        /// <summary>
        /// Returns an image for the first loaded page whose ID equals the option's PageID, or null
        /// when pages are not loaded or none matches.
        /// </summary>
        System.Windows.Media.Imaging.BitmapImage LookupFacebookPageAvatar(ShareOption option)
        {
            if (null != App.FaceBook.FacebookPages)
            {
                foreach (PageResult page in App.FaceBook.FacebookPages)
                {
                    if (page.ID == option.PageID)
                    {
                        return new BitmapImage(new Uri(page.Avatar));
                    }
                }
            }

            return null;
        }
        private void ViewPage_Click(object sender, RoutedEventArgs e)
        {

        }

        private void FacebookPage_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Removes every listed post whose Name equals the clicked post's Name, not only the
        /// clicked one, one blocking call after another on the UI thread. The button is enabled
        /// again only when a removal fails; after successes it stays disabled. nCount numbers each
        /// attempt in the status text.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            button.IsEnabled = false;
            FacebookPage.PostResult postResult = button.DataContext as FacebookPage.PostResult;
            int nCount = 0;

            List<FacebookPage.PostResult> posts = new List<FacebookPage.PostResult>();
            // The items are copied first, because BindList rebinds PagePostsList after each
            // success.
            foreach (FacebookPage.PostResult post in PagePostsList.Items)
            {
                posts.Add(post);
            }


            foreach (FacebookPage.PostResult post in posts)
            {
                if (post.Name == postResult.Name)
                {
                    ShowStatusPanel("removing " + post.Name + " (" + (++nCount).ToString() + ")");

                    string strResult = RemovePost(txtFacebookPageID.Text, post);

                    // Failure is detected by substring: "error" from the removal call, or "can not
                    // remove" from RemovePost's check for liked posts.
                    if (strResult.Contains("error") || strResult.Contains("can not remove"))
                    {
                        button.IsEnabled = true;
                    }
                    else
                    {
                        BindList();
                        PostLogEntry("removed " + post.Name, false);
                    }
                }
            }

            HideStatusPanel();
        }
        /// <summary>
        /// Removes only the clicked post; the button is enabled again only when the result contains
        /// "error".
        /// </summary>
        private void oLDRemove_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            button.IsEnabled = false;
            FacebookPage.PostResult postResult = button.DataContext as FacebookPage.PostResult;
            ShowStatusPanel("removing " + postResult.Name);

            string strResult = RemovePost(txtFacebookPageID.Text, postResult);

            if (strResult.Contains("error"))
            {
                button.IsEnabled = true;
            }
            else
            {
                BindList();
                PostLogEntry("removed " + postResult.Name, false);
            }

            HideStatusPanel();
        }

        /// <summary>
        /// Posts with a non-null Likes value are refused here with a message containing "can not
        /// remove", which callers check for. Every other post is passed to
        /// App.FacebookPage.RemovePost.
        /// </summary>
        public string RemovePost(string strPageID, FacebookPage.PostResult postResult)
        {
            if (null != postResult.Likes)
            {
                return "can not remove posts that have been liked";
            }

            return App.FacebookPage.RemovePost(strPageID, postResult);
        }

        /// <summary>
        /// The entry first goes to the all-pages log as a LogEntry. Then, on the UI thread, it goes
        /// to the status page's event log, to the app log under "posts", and to the top of the page
        /// log, where it is selected and shown as the last entry. bShowDisabler defaults to true,
        /// so calls without it raise the overlay that covers the channel detail tabs until it is
        /// clicked.
        /// </summary>
        public void PostLogEntry(string strEntry, bool bShowDisabler = true)
        {
            AllPagesPostsLogEntry(PostEntryType.LogEntry, strEntry);

            Action b = new Action(() =>
                {
                    App.StatusPage.EventLogEntry(strEntry);
                    App.LogEntry("posts", strEntry);
                    PagePostsLogList.Items.Insert(0, strEntry);
                    PagePostsLogList.SelectedIndex = 0;
                    txtLastLogEntry.Text = strEntry;
                    if (bShowDisabler)
                    {
                        ChannelDetailTabsDisabler.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ChannelDetailTabsDisabler.Visibility = Visibility.Collapsed;
                    }
                }
            );
            Dispatcher.Invoke(DispatcherPriority.Normal, b);
        }

        /// <summary>
        /// Page ID and name are read from the text boxes on the UI thread before the worker starts,
        /// so changing the selection later does not change which page is cleared. Example with
        /// posts A, B (liked) and C: A is removed; B's refusal is logged and stored in its Result;
        /// the next pass drops B as an error without waiting; C is removed. The summary then reads
        /// 2 removed of 3 total.
        /// </summary>
        void RemoveAllPagePosts()
        {
            string strPageID = txtFacebookPageID.Text;
            string strPageName = txtFacebookPageName.Text;

            ShowStatusPanel("removing all posts for " + strPageName);

            // Posts are copied into a ConcurrentObservableCollection, which both the worker thread
            // and the dispatched UI actions change and bind to.
            ConcurrentObservableCollection<FacebookPage.PostResult> posts = new ConcurrentObservableCollection<FacebookPage.PostResult>();
            foreach (FacebookPage.PostResult post in PagePostsList.Items)
            {
                posts.Add(post);
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                int nRemoves = 0;
                int nErrors = 0;
                int nPosts = 0;
                int nSecs = 5;
                bool bCanceled = false;

                while (true)
                {
                    if (null == posts || 0 == posts.Count)
                    {
                        break;
                    }

                    // The loop always works on the first item; a post leaves the collection only
                    // when it is removed or dropped as an error, and the loop ends when the
                    // collection is empty.
                    FacebookPage.PostResult post = posts[0];

                    if (null == post)
                    {
                        break;
                    }

                    // A non-empty Result means this post was tried before. An expired session
                    // resets App.FacebookPage and falls through to try the same post again; any
                    // other result is logged and the post is dropped without waiting.
                    if (!String.IsNullOrEmpty(post.Result))
                    {
                        if (post.Result.Contains("Session has expired"))
                        {
                            App.FacebookPage.Reset();
                        }
                        else
                        {
                            Action a = new Action(() =>
                            {
                                PostLogEntry("error count:" + (++nErrors).ToString() + " result: " + post.Name + post.Result);
                                posts.Remove(post);
                                PagePostsList.DataContext = posts;
                            });
                            Dispatcher.Invoke(DispatcherPriority.Normal, a);
                            continue;
                        }
                    }

                    // nPosts counts removal attempts, so a retried post is counted again.
                    nPosts++;
                    nSecs = 5;
                    post.Result = RemovePost(strPageID, post);

                    // On failure the post stays first with its Result set, so the next pass
                    // handles it through the stored-result branch above.
                    if (post.Result.Contains("error") || post.Result.Contains("can not remove"))
                    {
                        Action b = new Action(() =>
                        {
                            PostLogEntry(post.Result);
                        });
                        Dispatcher.Invoke(DispatcherPriority.Normal, b);
                    }
                    else
                    {
                        Action b = new Action(() =>
                        {
                            posts.Remove(post);
                            PagePostsList.DataContext = posts;
                        });
                        Dispatcher.Invoke(DispatcherPriority.Normal, b);
                        nRemoves++;

                        // Called from the worker thread; PostLogEntry sends its control work
                        // through the dispatcher itself.
                        PostLogEntry("deleting all posts for page: " + strPageName + ". " + nRemoves.ToString() + " removed. waiting " + nSecs.ToString() + "s", false);
                    }

                    // Every attempt, whether it succeeded or failed, is followed by a fixed
                    // five-second wait.
                    System.Threading.Thread.Sleep(nSecs * 1000);

                    // Cancel is checked only after the wait, so a cancel takes effect after the
                    // current removal and its pause.
                    if (_bCancel)
                    {
                        bCanceled = true;
                        break;
                    }
                }

                if (bCanceled)
                {
                    PostLogEntry("canceling operation... page: " + strPageName + ". " + nRemoves.ToString() + " removed.", false);
                }

                PostLogEntry(nRemoves.ToString() + " posts removed. " + nPosts.ToString() + " total posts", false);

                HideStatusPanel();

            })).Start();


        }


        private void Thumb_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            FacebookPage.PostResult postResult = button.DataContext as FacebookPage.PostResult;
            string link = postResult.Link;
            string picture = postResult.Picture;
        }

        /// <summary>
        /// Clicking the overlay shown by PostLogEntry removes it and uncovers the tabs.
        /// </summary>
        private void ChannelDetailTabsDisabler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChannelDetailTabsDisabler.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Forwards the link's absolute URI and this page's Title to
        /// App.MitarenUWPInterface.SendURLToMitarenUWP; being async void, the handler returns to
        /// the dispatcher while that call is awaited.
        /// </summary>
        private async void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.AbsoluteUri;
            await App.MitarenUWPInterface.SendURLToMitarenUWP(url, this.Title);
        }
        private void Button_Click(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
