/*
 * Page that shows the user's subscribed channels or own channels, switches between that list and
 * pages hosted in PageFrame, and turns button and pivot commands into subscribe, unsubscribe, open
 * and publish actions. The constructor hooks App.ChannelManager events. Handlers that change UI
 * queue that work on the page's Dispatcher, and package events go straight to the open
 * ChannelInfoPage. User edits first change App.CurrentUser's channel or subscription array, then
 * ask the manager to sync, then refilter the list. _currentDisplaySet picks what the list shows,
 * _currentGroupSet picks what an opened info page navigates through, and a 10-second window limits
 * repeated syncs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TelmeTo;
using TelmeTo.ServiceReference;


namespace Calrorio
{
    public partial class ChannelListPage : Page
    {
        /// <summary>
        /// The set shown by the list view; refresh and set-update handling reload it.
        /// </summary>
        SSChannelManager.ChannelSet _currentDisplaySet = SSChannelManager.ChannelSet.ChannelSubscriptions;
        /// <summary>
        /// Passed to an opened ChannelInfoPage as its NavigationSet. It can differ from the display
        /// set after a hosted page is shown.
        /// </summary>
        SSChannelManager.ChannelSet _currentGroupSet = SSChannelManager.ChannelSet.ChannelSubscriptions;
        ChannelSubscriptionPage _SubscriptionPage;
        /// <summary>
        /// The last page opened by OpenChannelPage. Package and subscription events reach it only
        /// while this is non-null.
        /// </summary>
        public ChannelInfoPage CurrentChannelInfoPage;
        public SlidingFrameWindow CurrentChannelWindow;

        /// <summary>
        /// Time of the last full sync in ShowChannelList. MinValue means there has been none, so
        /// the first call always syncs.
        /// </summary>
        private DateTime _lastShowChannelListTime = DateTime.MinValue;

        public ChannelListPage()
        {
            InitializeComponent();

            App.ChannelManager.ChannelSetUpdateComplete += new SSChannelManager.ChannelSetUpdateCompleteHandler(ChannelManager_ChannelSetUpdateComplete);
            App.ChannelManager.FireLogEvent += new SSChannelManager.LogEventHandler(ChannelManager_FireLogEvent);
            App.ChannelManager.UserSubscriptionChangeComplete += new SSChannelManager.UpdateUserSubscriptionHandler(ChannelManager_UserSubscriptionChangeComplete);
            App.ChannelManager.PackageRemovedFromChannel += new SSChannelManager.PackageRemovedFromChannelHandler(ChannelManager_PackageRemovedFromChannel);
            App.ChannelManager.PackagesRemovedFromChannelReceived += new SSChannelManager.PackagesRemovedFromChannelReceivedHandler(ChannelManager_PackagesRemovedFromChannelReceived);
            App.ChannelManager.PackageRestoredToChannel += new SSChannelManager.PackageRestoredToChannelHandler(ChannelManager_PackageRestoredToChannel);
            // The first fill filters with the current user; most later refills pass null instead.
            ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptions, App.CurrentUser);

            PageFrame.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(PageFrame_Navigating);
        }

        void PageFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
        }

        void ChannelManager_PackageRemovedFromChannel(string strPackageID, string strChannelName, string strResult)
        {
            // With no info page open, the event is dropped.
            if (CurrentChannelInfoPage != null )
            {
                CurrentChannelInfoPage.PackageRemovedFromChannel(strPackageID, strChannelName, strResult);
            }
        }

        void ChannelManager_PackagesRemovedFromChannelReceived(string strChannelName, TelmeToPackage[] packages, string strError)
        {
            if (CurrentChannelInfoPage != null)
            {
                CurrentChannelInfoPage.ReceiveRemovedPackages(strChannelName, packages, strError);
            }
        }

        void ChannelManager_PackageRestoredToChannel(string strPackageID, string strChannelName, string strResult)
        {
            if (CurrentChannelInfoPage != null)
            {
                CurrentChannelInfoPage.PackageRestoredToChannel(strPackageID, strChannelName, strResult);
            }
        }


        /// <summary>
        /// Failure results and the success path are both marshalled to the dispatcher.
        /// </summary>
        private void ChannelManager_ChannelDataUpdated(TelmeToChannel channel)
        {
            // On failure the message is copied out first, so the queued delegate only touches the
            // status text on the dispatcher.
            if (channel.Result.Results != TelmeToDBResults.Success)
            {
                string strMessage = channel.Result.Message;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate() { txtStatus.Text = strMessage; });
                return;
            }

            Action a = delegate()
            {
                try
                {
                    // update the appropriate lists
                    ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptions, null);
                    if (this.SubscriptionPage != null)
                        this.SubscriptionPage.ChannelListView.Items.Refresh();

                    // if the channel info page is up, we must have initiated an update, no need to update info page again
                    if (CurrentChannelInfoPage != null && CurrentChannelInfoPage.CurrentChannelName == channel.Name)
                        CurrentChannelInfoPage.UpdateChannelData(channel);
                }
                catch (Exception ex)
                {
                    App.LogException(ex, null);
                }
            };
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, a);
        }

        public void SyncCurrentUserChannels(string strChannelName, bool bRegistered)
        {
            IEnumerable<SSChannel> _FilteredChannels2;

            if (bRegistered)
            {
                // Contains on the object array compares with Equals, so the add is skipped only
                // for an exact, case-sensitive duplicate.
                if (!((Object[])App.CurrentUser.UserChannels).Contains(strChannelName))
                {
                    List<string> channels = new List<string>();
                    foreach (string strChannel in (Object[])App.CurrentUser.UserChannels)
                    {
                        channels.Add(strChannel);
                    }
                    channels.Add(strChannelName);
                    // The array is rebuilt with the name appended; for example, ["a","b"] plus "c"
                    // gives ["a","b","c"].
                    App.CurrentUser.UserChannels = channels.ToArray();
                }
            }
            else
            {
                // Removal runs only when an exact match exists, and then it drops every entry
                // equal ignoring case. For example, removing "News" from ["news","News"] leaves
                // [].
                if (((Object[])App.CurrentUser.UserChannels).Contains(strChannelName))
                {
                    List<string> channels = new List<string>();
                    foreach (string strChannel in (Object[])App.CurrentUser.UserChannels)
                    {
                        if (strChannel.ToLower() != strChannelName.ToLower())
                        {
                            channels.Add(strChannel);
                        }
                    }
                    App.CurrentUser.UserChannels = channels.ToArray();
                }
            }
            // The manager syncs after the local array change, and the list then shows the
            // UserChannels set filtered for the current user.
            App.ChannelManager.SyncUser(true);
            _FilteredChannels2 = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.UserChannels, App.CurrentUser);
            ChannelListView.DataContext = _FilteredChannels2;
        }

        public void SyncCurrentUserSubscriptions(string strChannelName, bool bSubscribed)
        {
            IEnumerable<SSChannel> _FilteredChannels2;

            if (bSubscribed)
            {
                // As with user channels, an exact duplicate is not added twice.
                if (!((Object[])App.CurrentUser.ChannelSubscriptions).Contains(strChannelName))
                {
                    List<string> subscriptions = new List<string>();
                    foreach (string strChannel in (Object[])App.CurrentUser.ChannelSubscriptions)
                    {
                        subscriptions.Add(strChannel);
                    }
                    subscriptions.Add(strChannelName);
                    App.CurrentUser.ChannelSubscriptions = subscriptions.ToArray();
                }
            }
            else
            {
                // Unsubscribing rebuilds the array without any guard and drops exact,
                // case-sensitive matches. An absent name leaves the entries unchanged but still
                // triggers the sync below.
                List<string> subscriptions = new List<string>();
                foreach (string strChannel in (Object[])App.CurrentUser.ChannelSubscriptions)
                {
                    if (strChannel != strChannelName)
                    {
                        subscriptions.Add(strChannel);
                    }
                }
                App.CurrentUser.ChannelSubscriptions = subscriptions.ToArray();
            }
            App.ChannelManager.SyncChannels(App.CurrentUser);
            _FilteredChannels2 = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptions, App.CurrentUser);
            ChannelListView.DataContext = _FilteredChannels2;
            // Count enumerates the filtered sequence again just to log its size.
            App.StatusPage.LogChannelManagerEvent("SyncCurrentUserSubscriptions:" + _FilteredChannels2.Count().ToString());
        }

        private void ChannelManager_UserSubscriptionChangeComplete(TelmeToChannel channel, bool bSubscribed)
        {
            App.LogEvent("subscription change complete: " + channel.Name + " " + bSubscribed.ToString());

            // This reapplies the change locally. When HandleChannelCommand already made it, the
            // add is skipped and the remove leaves the same entries, but the sync runs again.
            SyncCurrentUserSubscriptions(channel.Name, bSubscribed);

            // Replaces the user-filtered list that SyncCurrentUserSubscriptions set with the
            // subscription set filtered with a null user, then forces the view to re-read it.
            ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptions, null);
            ChannelListView.Items.Refresh();

            // update the subspage
            if (SubscriptionPage != null)
            {
                SubscriptionPage.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptionsSearch, null);
                SubscriptionPage.ChannelListView.Items.Refresh();
            }

            // if the page is open, close it and reopen it
            if (CurrentChannelInfoPage != null)
            {
                // The open info page is closed first and then handed the updated channel.
                CurrentChannelInfoPage.RunAction("closeinfo", null);
                CurrentChannelInfoPage.UpdateChannelData(channel);

            }
        }

        private void ChannelManager_ChannelSetUpdateComplete(SSChannelManager.ChannelSet set, string strSet)
        {
            // make sure we've updated the ui, we may have lost some channels

            Action a = delegate()
            {
                // The queued delegate reads _currentDisplaySet when it runs, so a set change made
                // before then takes effect.
                LoadingSpinner.Visibility = Visibility.Hidden;

                ChannelListView.DataContext = App.ChannelManager.FilterCommand(_currentDisplaySet, null);
                // The list becomes visible only while no hosted page is showing in PageFrame.
                if (PageFrame.Visibility != Visibility.Visible)
                    ChannelListView.Visibility = Visibility.Visible;

                // strSet appears as status text only for the search set.
                if (set == SSChannelManager.ChannelSet.ChannelSubscriptionsSearch)
                    txtStatus.Text = strSet;

                if (this.SubscriptionPage != null)
                {
                    this.SubscriptionPage.ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.ChannelSubscriptionsSearch, null);
                }
            };
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, a);
            // This call runs at once on the calling thread, outside the dispatcher, so it can run
            // before the queued UI update.
            App.StatusPage.ChannelManager_ChannelSetUpdateComplete(set, strSet);
        }

        private void ChannelManager_FireLogEvent(string strEvent)
        {
            try
            {
                App.LogEvent(strEvent);
                Action a = delegate()
                {
                    // Any message containing "no endpoint" is shown as "connection failure", and
                    // other messages appear as they are. The surrounding try covers only logging
                    // and queuing; errors inside the delegate happen later on the dispatcher.
                    if (strEvent.Contains("no endpoint"))
                    {
                        txtStatus.Text = "connection failure";
                    }
                    else
                    {
                        txtStatus.Text = strEvent;
                    }
                };
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, a);
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        private ChannelSubscriptionPage SubscriptionPage
        {
            get
            {
                return _SubscriptionPage;
            }
            set
            {
                _SubscriptionPage = value;
            }
        }

        public void PivotSelector_TextBlockClick(PackagesPivotSelector pivot, string strCommand)
        {
            // Package pivot clicks go to the folders page, unlike ChannelsPivotSelector clicks,
            // which run on this page.
            App.FoldersPage.InFolderPage.RunCommand(strCommand);
        }

        public void SetOpeningPivots()
        {
            // Any set other than UserChannels selects the "subscriptions" pivot.
            if (_currentDisplaySet == SSChannelManager.ChannelSet.UserChannels)
            {
                Pivot.SetCommand("my channels");
            }
            else
            {
                Pivot.SetCommand("subscriptions");
            }
        }

        private void ChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ChannelList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void ChannelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The DataContext text is shown only when it is a string.
            MessageBox.Show((sender as System.Windows.Controls.Button).DataContext as string);
        }

        private void ShowUserChannelList()
        {
            // Only the group set changes. _currentDisplaySet keeps the last list shown, so a later
            // refresh reloads that list. A new UserChannelListPage is built on each call.
            _currentGroupSet = SSChannelManager.ChannelSet.UserChannels;
            Pivot.SetCommand("my channels");
            ShowPageFrame(new UserChannelListPage(this));
        }

        private void NewChannel()
        {
            UserChannelListPage page = new UserChannelListPage(this);
            ShowPageFrame(page);
            // NewChannel is called on the page after navigating to it, and the group set is left
            // as it was.
            page.NewChannel();
        }

        private void SubscribeListButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowChannelList(SSChannelManager.ChannelSet.ChannelSubscriptions);
        }

        private void ShowSubscriptionPage()
        {
            _currentGroupSet = SSChannelManager.ChannelSet.ChannelSubscriptionsSearch;
            // The page is created once on first use and then reused, so its state lasts between
            // visits.
            if (this.SubscriptionPage == null)
                this.SubscriptionPage = new ChannelSubscriptionPage(this);
            ShowPageFrame(SubscriptionPage);
            Pivot.SetCommand("discover and subscribe");
        }

        public void ShowChannelList(SSChannelManager.ChannelSet set = SSChannelManager.ChannelSet.ChannelSubscriptions)
        {
            if (App.CurrentUser == null)
            {
                // Without a user nothing is synced, and the sets and visibility are left
                // unchanged.
                txtNoChannels.Text = "user is not fully logged on yet";
                return;
            }

            // Both sets follow the list being shown, so info pages opened from it navigate through
            // the same set.
            _currentDisplaySet = set;
            _currentGroupSet = set;

            if (set == SSChannelManager.ChannelSet.UserChannels)
                Pivot.SetCommand("my channels");
            else if (set == SSChannelManager.ChannelSet.ChannelSubscriptions)
                Pivot.SetCommand("subscriptions");

            // if the listview has been populated and the time is within 10 seconds...
            // then don't update, there is a chance the server is overloaded right now and we don't want to overload it
            // we'll let the channel update protocol update the channel set
            if (ChannelListView.Items.Count > 0)
            {
                // With items already listed and the last full sync less than 10 seconds ago, only
                // visibility changes. For example, a sync at 0 s and a call at 4 s gives 4 < 10,
                // so it returns; a call at 12 s syncs again. This path keeps the current
                // DataContext, so the list is not refiltered for a newly passed set.
                if ((DateTime.UtcNow - _lastShowChannelListTime).TotalSeconds < 10)
                {
                    LoadingSpinner.Visibility = Visibility.Hidden;
                    PageFrame.Visibility = Visibility.Hidden;
                    ChannelListView.Visibility = Visibility.Visible;
                    return;
                }
            }
            // The time is stamped before syncing, so even an empty result starts a new 10-second
            // window.
            _lastShowChannelListTime = DateTime.UtcNow;

            LoadingSpinner.Visibility = Visibility.Visible;
            App.ChannelManager.SyncChannels(App.CurrentUser);
            ChannelListView.DataContext = App.ChannelManager.FilterCommand(set, null);

            PageFrame.Visibility = Visibility.Hidden;
            // Items.Count is read right after the DataContext changes. With no items, the spinner
            // stays on until ChannelSetUpdateComplete hides it and shows the list.
            if (ChannelListView.Items.Count > 0)
            {
                ChannelListView.Visibility = Visibility.Visible;
                LoadingSpinner.Visibility = Visibility.Hidden;
            }
            else
            {
                ChannelListView.Visibility = Visibility.Hidden;
            }
        }

        public void ShowPageFrame(Page page)
        {
            // The frame and the list view are shown one at a time; ShowChannelList and the
            // set-update handler switch back to the list.
            PageFrame.Navigate(page);
            LoadingSpinner.Visibility = Visibility.Hidden;
            PageFrame.Visibility = Visibility.Visible;
            ChannelListView.Visibility = Visibility.Hidden;
        }

        public bool OpenChannelPage(SSChannel channel, bool bModerate)
        {
            // The new page replaces any earlier one as the target of forwarded events. Its
            // NavigationSet is the group set filtered with a null user. The method always returns
            // true.
            CurrentChannelInfoPage = new ChannelInfoPage(channel, null);
            CurrentChannelInfoPage.ModerateMode = bModerate;
            CurrentChannelInfoPage.NavigationSet = App.ChannelManager.FilterCommand(_currentGroupSet, null);
            CurrentChannelWindow = App.MainAppWindow.FrameNavigate(CurrentChannelInfoPage, true);
            return true;
        }

        public void RemoveChannel(SSChannel channel)
        {
            // The channel is removed from the manager's list first, then from the user's array,
            // which also syncs and refilters.
            App.ChannelManager.UserChannels.Remove(channel);
            SyncCurrentUserChannels(channel.Name, false);
        }

        public void HandleChannelCommand(string strCommand, object dataContext)
        {
            SSChannel channel = dataContext as SSChannel;
            if (channel == null)
                return;

            // Commands are compared in lower case, so the casing of Tag or Content does not
            // matter.
            switch (strCommand.ToLower())
            {
                case "subscribe":
                    // The local subscription array and the list change before the server request;
                    // the completion event later reapplies the change.
                    SyncCurrentUserSubscriptions(channel.Name, true);
                    App.ChannelManager.SubscribeToChannel(channel);
                    channel.WaitMessage = "subscribing";
                    break;
                case "removechannel":
                // Both commands unsubscribe with the comment "channel removed".
                case "unsubscribe":
                    SyncCurrentUserSubscriptions(channel.Name, false);
                    App.ChannelManager.UnsubscribeFromChannelWithComments(channel, "channel removed");
                    channel.WaitMessage = "unsubscribing";
                    break;

                case "info":
                   OpenChannelPage(channel, false);
                    break;
                case "moderate":
                    OpenChannelPage(channel, true);
                    break;
                case "play":
                case "playall":
                    OpenChannelPage(channel, false);
                    break;
                case "rate":
                    {
                        // Every value is URL-escaped, and null fields become empty strings. The
                        // channel address is escaped twice: once as a path part and once as a
                        // query value.
                        string albumUrl = "https://media.example/channel/" + Uri.EscapeDataString(channel.Name ?? "");
                        string id = Uri.EscapeDataString(channel.Name ?? "");
                        string title = Uri.EscapeDataString(channel.Avatar ?? "");
                        string desc = Uri.EscapeDataString(channel.Description ?? "");
                        string base_ = App.AIApiUrl;
                        App.NavigateURL(base_ + "/wizard/panel.html?action=rate&url=" + Uri.EscapeDataString(albumUrl) + "&title=" + id + "&thumb=" + title + "&desc=" + desc + "&api=" + Uri.EscapeDataString(base_), "", false);
                    }
                    break;
                case "publish":
                    {
                        TelmeToChannel dc = channel;
                        if (dc != null)
                        {
                            // The channel's Avatar is overwritten with the local image path before
                            // the channel goes to NewPackage.
                            dc.Avatar = App.GetImagePath("Television.png");
                            App.MainAppWindow.NewPackage("Multimedia", null, null, null, dc, null, null);
                        }
                    }
                    break;

                // Unknown commands are ignored.
                default:
                    break;
            }
        }

        public void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = sender as Button;

            string strCommand = string.Empty;
            // Tag takes precedence, and Content is used only when Tag is missing or empty; both
            // are lowercased. Content must be non-null for ToString.
            if (b.Tag != null)
                strCommand = b.Tag.ToString().ToLower();
            string strContent = b.Content.ToString().ToLower();

            string strCommandToUse = strCommand;
            if (string.IsNullOrEmpty(strCommandToUse))
                strCommandToUse = strContent;

            switch (strCommandToUse)
            {
                case "addchannel":
                    {
                        SSChannel c = b.DataContext as SSChannel;
                        // Expects the button's DataContext to be an SSChannel whose PublishPage is
                        // a ComposePackagePage.
                        ComposePackagePage page = c.PublishPage as ComposePackagePage;
                        page.AddUserChannelPublishTo(c);
                    }
                    break;

                default:
                    HandleChannelCommand(strCommandToUse, b.DataContext);
                    break;
            }
        }

        public static void UpdateChannel(SSChannel channel, EventHandler<GetChannelCompletedEventArgs> CompletedEvent = null)
		{
			// A given completion handler is passed through to the manager.
			App.ChannelManager.UpdateLocalChannelFromServer(channel, CompletedEvent);
		}

        public static void UpdateChannelImage(TelmeToChannel channel, Image i)
        {
            if (channel == null)
                return;

            string strLibPath = App.GetChannelStoragePath(channel.Name);
            if (!System.IO.Directory.Exists(strLibPath))
                return;
            try
            {
                if (i.Source == null)
                    return;

                // A source exactly 1 high is not saved.
                if (i.Source.Height == 1)
                    return;

                Uri u = new Uri(i.Source.ToString());
                // Only a source whose URI is not a local file is saved, so a logo already loaded
                // from disk is not written back. The Uri constructor throws for relative text, and
                // the catch below logs that.
                if (!u.IsFile)
                {
                    string strImagePath = strLibPath + "ChannelLogo.jpg";
                    SaveImageToJPEG(i, strImagePath);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        /// <summary>
        /// Save provided image to jpeg format at the desired location
        /// </summary>
        /// <param name="ImageToSave">Image to Save</param>
        /// <param name="Location">Location to Save to</param>
        public static void SaveImageToJPEG(Image ImageToSave, string Location)
        {
            // The element is rendered at its laid-out size, truncated to whole pixels at 96 DPI;
            // for example, 120.7 × 80.4 becomes 120 × 80.
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                                        (int)ImageToSave.ActualWidth,
                                        (int)ImageToSave.ActualHeight,
                                        96d,
                                        96d,
                                        PixelFormats.Default);

            bmp.Render(ImageToSave);
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // FileMode.Create replaces any existing logo file.
            using (Stream stm = new FileStream(Location, FileMode.Create))
            {
                encoder.Save(stm);
                stm.Flush();
                stm.Close();
            }
        }


        private void PivotSelector_TextBlockClick(ChannelsPivotSelector sender, string strCommand)
        {
            RunCommand(strCommand);
        }

        private void DiscoverAndSubscribe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RunCommand("discover and subscribe");
        }

        public void RunCommand(string strCommand)
        {
            App.LogEntry("commands", "ChannelListPage.RunCommand(" + strCommand + ")");

            // The spinner is shown and both views hidden first; each branch then decides what
            // becomes visible.
            LoadingSpinner.Visibility = Visibility.Visible;
            ChannelListView.Visibility = Visibility.Hidden;
            PageFrame.Visibility = Visibility.Hidden;

            // Matching is exact and case-sensitive, unlike HandleChannelCommand.
            switch (strCommand)
            {
                case "discover":
                case "discover and subscribe":
                    ShowSubscriptionPage();
                    break;
                case "subscriptions":
                    // The app switches to the channels page before this page fills its list.
                    App.ShowChannelsPage();
                    ShowChannelList(SSChannelManager.ChannelSet.ChannelSubscriptions);
                    break;
                case "my channels":
                case "userchannels":
                    App.ShowUserChannelsPage();
                    ShowUserChannelList();
                    break;
                case "create a channel":
                    NewChannel();
                    break;
                case "folders":
                    App.MainAppWindow.RunCommand(strCommand, null);
                    break;
                default:
                    MessageWindow.ShowMessageWindow("unhandled command: " + strCommand);
                    break;
            }
        }


        private void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Resetting to MinValue defeats the 10-second window, so Refresh always syncs.
            _lastShowChannelListTime = DateTime.MinValue;
            ShowChannelList(_currentDisplaySet);
        }

        private void ChannelListView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {

        }

        private void SyncStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The sync status command is handed to the main window.
            App.MainAppWindow.RunCommand("channelsync", null);
        }
    }
}
