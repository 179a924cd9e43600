/*
 * Shows one channel's packages in a WPF page and lets the viewer play, reorder, filter, search,
 * remove, restore and manage them, switching the visible controls between moderate, subscribed and
 * unsubscribed modes. The constructor reads the cached channel from disk, loads the saved drag
 * order, applies the saved view mode, binds a filtered list and asks the server for a fresh copy,
 * whose reply arrives in SSChannelManager_GetChannelCompleted and flows into UpdateChannelData.
 * Assigning CurrentChannel also sets the page DataContext, which reruns FilterPackages; that
 * method turns raw packages into list items, drops tombstoned, archived, removed, viewed or
 * uncached ones according to the checkboxes, and applies the drag order. Button clicks and many
 * command handlers funnel into RunAction, keyed by a lowercase action string. Server callbacks for
 * removed, restored and listed-removed packages patch CurrentChannel.Packages in memory and then
 * rerun UpdateChannelData.
 */
using Meziantou.Framework.WPF;
using Microsoft.AspNetCore.SignalR.Client;
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ChannelInfoPage.xaml
    /// </summary>
    public partial class ChannelInfoPage : Page
    {
        
        /// <summary>
        /// The steps run in a fixed order: CurrentChannel is assigned before ModerateMode,
        /// LoadPackageOrder, the view-mode RunAction and UpdateChannelData because each of them
        /// reads it, and the server refresh is requested last so its completion handler finds the
        /// page fully built.
        /// </summary>
        public ChannelInfoPage(SSChannel channel, ChannelListPage listpage = null)
        {
            InitializeComponent();
            // The channel template selector is set here; CacheAll swaps in a
            // FolderItemTemplateSelector later, so the selector is not fixed for the life of the
            // page.
            PackageListBox.ItemTemplateSelector = new ChannelItemTemplateSelector();
            // Hooking DataContextChanged before CurrentChannel is assigned means the assignment
            // further down already triggers the first FilterPackages pass.
            DataContextChanged += ChannelInfoPage_DataContextChanged;
            // An empty Title lets UpdateChannelData accept the first channel it sees; after that
            // Title holds the channel name, and calls for a channel with a different name are
            // rejected there.
            Title = string.Empty;

            InfoBorder.Visibility = Visibility.Collapsed;

            // The sync handler is added here, removed on Unloaded and added again on Loaded;
            // removing before adding in Loaded keeps a single registration when the page loads
            // right after construction, so each PackageSyncComplete event refreshes the list once.
            App.IncomingManifest.PackageSyncComplete += IncomingManifest_PackageSyncComplete;
            Unloaded += (s, e) => App.IncomingManifest.PackageSyncComplete -= IncomingManifest_PackageSyncComplete;
            Loaded += (s, e) =>
            {
                App.IncomingManifest.PackageSyncComplete -= IncomingManifest_PackageSyncComplete;
                App.IncomingManifest.PackageSyncComplete += IncomingManifest_PackageSyncComplete;
            };

            App.FoldersPage.CurrentFolder = channel.Name;
            m_ChannelListPage = listpage;

            var oldchannel = channel;
            // The cached copy on disk replaces the object passed in, and the passed object is kept
            // as oldchannel only so its owner fields can fill gaps in the cached copy.
            channel = App.ChannelManager.ReadChannelXML(channel.Name);

            // cached.json from another device can lack owner on tombstones; merge from the REST result in memory
            if (string.IsNullOrEmpty(channel.OwnerEmail) && !string.IsNullOrEmpty(oldchannel.OwnerEmail))
            {
                channel.OwnerEmail = oldchannel.OwnerEmail;
                channel.OwnerID = oldchannel.OwnerID;
                channel.OwnerName = oldchannel.OwnerName;
            }

            // An empty array instead of null lets later Count(), Any() and ToList() calls on
            // Packages run without null checks failing, and AddOutboundPackageToView can insert
            // into it.
            if (channel.Packages == null)
            {
                List<TelmeToPackage> pkglist = new List<TelmeToPackage>();
                channel.Packages = pkglist.ToArray();
            }

            CurrentChannel = channel;

            // Only owners and moderators get moderate mode; the ModerateMode setter ignores a
            // value for anyone who is neither, so this assignment is also guarded there.
            ModerateMode = (CurrentChannel.IsUserOwned(App.CurrentUser) || IsModerator());

            LoadPackageOrder();

            // Only the three known view modes are accepted; for example a stored value of
            // "carousel" or an empty string falls back to "tiles".
            string savedMode = App.GetUserSetting("channellistmode", "tiles");
            if (savedMode != "tiles" && savedMode != "verticallist" && savedMode != "datalist") savedMode = "tiles";
            // RunAction applies the list style for the mode and writes the setting back, so the
            // stored value ends up normalised to one of the three names.
            RunAction(savedMode);
            UpdateSelectedViewIcon(savedMode);

            UpdateChannelData(CurrentChannel);
            SetChannelMode();

            // The list is bound again after UpdateChannelData and SetChannelMode have settled
            // ModerateMode and the checkbox visibility, which FilterPackages depends on.
            PackageListBox.DataContext = FilterPackages();

            StartTimer();

            txtChecking.Visibility = Visibility.Visible;
            // The reply is handled by SSChannelManager_GetChannelCompleted, which moves to the UI
            // thread, merges owner and package data with the cached copy, writes it to disk and
            // reruns UpdateChannelData.
            App.ChannelManager.UpdateLocalChannelFromServer(channel, SSChannelManager_GetChannelCompleted);
            // ModerateGrid stays hidden until the server reply arrives; the completion handler
            // shows it for owners or when the returned channel has no owner ID.
            ModerateGrid.Visibility = Visibility.Hidden;

            PackageListBox.Focus();
        }

        #region CurrentChannel properties and methods
        /// <summary>
        /// Gets the name of the current channel.  The channel name is used in many 
        /// locations, and having it tied to the current channel is solid.
        /// </summary>
        public string CurrentChannelName
        {
            // Null when no channel is set, so callers comparing names with ToLower must check for
            // a channel first.
            get { return CurrentChannel == null ? null : CurrentChannel.Name; }
        }
        #endregion


        /// <summary>
        /// Gets or sets the current channel.  The channel is set to the data context of the pane, so when the
        /// data context is set, internally we are only concerned with the data object that represents
        /// the channel. 
        /// </summary>
        public SSChannel CurrentChannel
        {
            get { return _CurrentChannel; }
            set
            {
                // The channel manager's current channel, the backing field and DataContext are all
                // updated together; setting DataContext last raises DataContextChanged, and
                // because the field is already set, the FilterPackages run it triggers sees the
                // new channel.
                App.ChannelManager.CurrentChannel = value;
                _CurrentChannel = value;
                DataContext = value;
            }
        }
        #region SetColor and SetChannelMode
        private void SetColor()
        {
            // The colour holder gets a radial gradient from black at the centre to transparent at
            // the edge, independent of mode.
            RadialGradientBrush brush = new RadialGradientBrush();
            brush.GradientStops = new GradientStopCollection();
            brush.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
            brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
            txtColorHolder.Background = brush;

            // Moderate mode takes precedence over subscription: a subscribed moderator in moderate
            // mode shows red, not black.
            if (ModerateMode)
            {
                txtColorHolder.Foreground = Brushes.Red;
            }
            else if (IsSubscribed())
            {
                txtColorHolder.Foreground = Brushes.Black;
            }
            else
            {
                txtColorHolder.Foreground = Brushes.DarkGray;
            }

            Brush b = txtColorHolder.Foreground;
            // Each of the three foreground brushes assigned above is a SolidColorBrush, so the
            // path fill follows the foreground; Lime is used only if Foreground holds some other
            // kind of brush.
            if (b is SolidColorBrush)
            {
                ColorHolderPath.Fill = b;
            }
            else
            {
                ColorHolderPath.Fill = Brushes.Lime;
            }

        }
        /// <summary>
        /// Sets the mode message, the subscribe, test and moderate buttons and which filter
        /// checkbox is visible, based on ModerateMode, ownership, moderator and subscription
        /// status, then refreshes the action bar; ModerateMode's change callback calls it too.
        /// </summary>
        private void SetChannelMode()
        {
            SetColor();

            bool isOwner = CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser);

            if (ModerateMode)
            {
                txtChannelModeMessage.Text = "you are moderator";
                // In moderate mode the test button is offered only to moderators who do not own
                // the channel, so an owner has no button to leave moderate mode.
                TestButton.Visibility = isOwner ? Visibility.Collapsed : Visibility.Visible;
                ModerateButton.Visibility = Visibility.Collapsed;
                chkShowDeletedItems.Visibility = Visibility.Visible;
                chkShowViewedItems.Visibility = Visibility.Collapsed;
            }
            else
            {
                // For a moderator outside moderate mode the message set here is overwritten below
                // with "* you are testing", because the IsModerator block runs afterwards.
                if (IsSubscribed() || IsModerator())
                {
                    SubscribeButton.Visibility = Visibility.Collapsed;
                    if (IsModerator())
                    {
                        txtChannelModeMessage.Text = "you are moderator";
                    }
                    else
                    {
                        txtChannelModeMessage.Text = "you are subscribed";
                    }

                }
                else
                {
                    SubscribeButton.Visibility = Visibility.Visible;
                }

                // Moderators get the show-deleted checkbox instead of the show-viewed one even
                // outside moderate mode, so FilterPackages sees only one of them as visible for
                // this user.
                if (IsModerator())
                {
                    chkShowDeletedItems.Visibility = Visibility.Visible;
                    chkShowViewedItems.Visibility = Visibility.Collapsed;
                    txtChannelModeMessage.Text = "* you are testing";
                }
                else
                {
                    chkShowDeletedItems.Visibility = Visibility.Collapsed;
                    chkShowViewedItems.Visibility = Visibility.Visible;

                }

                TestButton.Visibility = Visibility.Collapsed;
                // Non-owners see a moderate button; pressing it runs "moderate", whose
                // ModerateMode assignment has no effect unless the user is listed as a moderator.
                ModerateButton.Visibility = isOwner ? Visibility.Collapsed : Visibility.Visible;
            }

            UpdateActionButtonBar();
        }

        private void UpdateActionButtonBar()
        {
            // Recomputes each role flag fresh instead of reading ModerateMode, so the bar depends
            // on ownership, moderator and subscription status, not on the current view mode.
            bool isOwner = CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser);
            bool isModerator = IsModerator();
            bool isSubscribed = IsSubscribed();
            bool isEmpty = CurrentChannel == null || CurrentChannel.Packages == null || CurrentChannel.Packages.Count() == 0;

            BarModerateButton.Visibility = Visibility.Collapsed;

            // Owners and moderators see a remove button in place of unsubscribe; the button's Tag
            // is the action string that Button_Click lowercases and passes to RunAction.
            if (isOwner || isModerator)
            {
                BarUnsubscribeButton.Tag = "removechannel";
                txtBarUnsubscribeText.Text = "remove";
                BarUnsubscribeButton.Background = Brushes.DarkRed;
                // Remove is only offered when the channel has no packages, matching the "channel
                // is not empty" refusal in RemoveChannel.
                BarUnsubscribeButton.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
                BarSubscribeButton.Visibility = Visibility.Collapsed;
            }
            else if (isSubscribed)
            {
                BarUnsubscribeButton.Tag = "unsubscribe";
                txtBarUnsubscribeText.Text = "unsubscribe";
                BarUnsubscribeButton.Background = Brushes.Maroon;
                BarUnsubscribeButton.Visibility = Visibility.Visible;
                BarSubscribeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                BarSubscribeButton.Visibility = Visibility.Visible;
                BarUnsubscribeButton.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        string m_SearchText = string.Empty;

        DispatcherTimer timer = new DispatcherTimer();
        List<SSPackageListItem> RemovedPackages = new List<SSPackageListItem>();
        void StartTimer()
        {
            // 388 milliseconds; the tick handler below stops the timer on its first tick.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 388);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                return;
            };
            timer.Start();
        }
        // when a change occurs to the data context, set and run the filter on 
        // the package list.
        private void ChannelInfoPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any change to the page DataContext, including each CurrentChannel assignment,
            // rebuilds the bound list.
            PackageListBox.DataContext = FilterPackages();
        }
        private void CacheAll()
        {

            // go through each package and download it if not downloaded or the manifest.
            List<SSPackageListItem> pkglist = PackageListBox.DataContext as List<SSPackageListItem>;
            // Trace of the cap: cacheindex is tested before it is incremented, so items 1 to 10
            // see 0 to 9 and continue, and the 11th item sees 10, is queued and started, and the
            // method returns from inside the loop.
            int cacheindex = 0;
            foreach (SSPackageListItem item in pkglist)
            {
                App.IncomingManifest.AddInboundPackage(item, true);
                item.StartDownload();
                if (cacheindex++ > 9)
                    return;
            }
            // save to disk
            App.IncomingManifest.Synchronize();

            PackageListBox.ItemTemplateSelector = new FolderItemTemplateSelector();
            App.FoldersPage.InFolderPage.PackageListBox.ItemTemplateSelector = new FolderItemTemplateSelector();

            if (App.FoldersPage.ChannelListPage != null && App.FoldersPage.ChannelListPage.CurrentChannelInfoPage != null)
            {
                App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.PackageListBox.ItemTemplateSelector = new ChannelItemTemplateSelector();
            }
        }
        /// <summary>
        /// convert TelmeToPackages received from a web service into a list of packages to present.
        /// </summary>
        /// <param name="Packages"></param>
        /// <returns></returns>
        List<SSPackageListItem> ConvertPackagesToPackageListItems(TelmeToPackage[] Packages)
        {
            // Null is returned when there are no packages or no incoming manifest; FilterPackages
            // and GetFullPackageOrder treat null as nothing to show.
            if (Packages == null)
                return null;
            if (App.IncomingManifest == null)
                return null;

            List<SSPackageListItem> list = new List<SSPackageListItem>();
            int Count = 0;
            // N counts packages carrying this channel's removal tag and ends up in
            // RemovedInThisResponse.
            int N = 0;

            foreach (TelmeToPackage pkg in Packages)
            {
                Count++;
                bool deleted = false;
                if (pkg.Channels != null)
                {
                    // look for an entry that starts with "x--channelname" to see if it's
                    // in a 'removed' state from this channel.

                    string strChannelToken = "x--" + CurrentChannel.Name.ToLower();

                    foreach (string strChannel in pkg.Channels)
                    {
                        if (strChannel != null && strChannel.ToLower() == strChannelToken)
                        {
                            deleted = true;
                            // The tombstone is counted before the show-deleted check, so N
                            // includes packages that are then skipped.
                            N++;
                            break;
                        }
                    }

                }
                // case 2139 -- if the package is flagged by a (removed) tombstone, it's deleted.
                if (deleted)
                {
                    // Only an explicit false hides tombstoned packages; a true or indeterminate
                    // checkbox keeps them, flagged Deleted.
                    if (chkShowDeletedItems.IsChecked == false)
                    {
                        continue;
                    }
                }
                SSPackageListItem item = new SSPackageListItem(pkg, App.IncomingManifest.PackageList);
                if (deleted)
                    item.Deleted = true;

                // In moderate mode archived packages are listed too; otherwise a package with
                // Archived set is left out.
                if (ModerateMode)
                {
                    list.Add(item);
                }
                else
                {
                    if (item.Archived == false)
                    {
                        list.Add(item);
                    }
                }
            }   // for each

            // Sorted newest first by DateCreated: a package from Tuesday comes before one from
            // Monday.
            list.Sort((a, b) => b.DateCreated.CompareTo(a.DateCreated));
            RemovedInThisResponse = N;
            return list;
        }
        /// <summary>
        /// find the package with the given packageID and refresh the package list
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public bool UpdatePackage(SSPackage package)
        {
            // Items is the view after the search filter, so a package hidden by the search box is
            // not found and the method returns false; only the first match by ID is updated.
            foreach (SSPackageListItem item in PackageListBox.Items)
            {
                if (item.ID == package.ID)
                {
                    item.PercentComplete = package.PercentComplete;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// adds an outbound package to the view.
        /// </summary>
        /// <param name="outboundPkg"></param>
        public void AddOutboundPackageToView(TelmeToPackage outboundPkg)
        {
            if (CurrentChannel == null) return;
            // A package already present in the channel is not inserted twice.
            if (CurrentChannel.Packages != null &&
                CurrentChannel.Packages.Any(p => p.ID == outboundPkg.ID))
                return;

            // insert the new package as the most recent (index 0), add it to the view list so it appears immediately,
            // and mark it so the user can see the post is actually sending.
            List<TelmeToPackage> pkgs = CurrentChannel.Packages?.ToList() ?? new List<TelmeToPackage>();
            // Index 0 is the newest slot in the raw array; the displayed position is then set by
            // FilterPackages' date sort and the saved drag order.
            pkgs.Insert(0, outboundPkg);
            CurrentChannel.Packages = pkgs.ToArray();

            PackageListBox.DataContext = FilterPackages();

            // When FilterPackages returns null the DataContext is null and no item is marked.
            if (PackageListBox.DataContext is ObservableCollection<SSPackageListItem> view)
            {
                var item = view.FirstOrDefault(i => i.ID == outboundPkg.ID);
                if (item != null)
                    item.WaitMessage = "sending...";
            }
        }
        /// <summary>
        /// clears the outbound-send "sending..." marker on a posted package once the send has finished.
        /// </summary>
        /// <param name="packageId"></param>
        public void ClearPackageWaitMessage(string packageId)
        {
            // Nothing happens when the list is not bound to an ObservableCollection, for example
            // after UpdateChannelData set it to null.
            if (!(PackageListBox.DataContext is ObservableCollection<SSPackageListItem> view)) return;
            var item = view.FirstOrDefault(i => i.ID == packageId);
            if (item != null)
                item.WaitMessage = string.Empty;
        }
        public void UpdateChannelData(TelmeToChannel telmetochannel = null)
        {
            // The spinner is shown first and only hidden at the end once a server response has
            // been received.
            try { PackageLoadingSpinner.Visibility = Visibility.Visible; } catch { }

            // LockObject is static, so channel updates from every ChannelInfoPage instance are
            // serialised against each other.
            lock (LockObject)
            {
                // With no argument the current channel is re-applied, which is how filter
                // checkboxes and server callbacks ask for a plain refresh.
                if (telmetochannel == null)
                    telmetochannel = CurrentChannel;

                // Once a channel name is in the Title, a channel with a different name (compared
                // case-insensitively) is logged, beeped and ignored, so stale replies for another
                // channel cannot replace this page's content.
                if (false == string.IsNullOrEmpty(Title))
                {
                    if (Title.ToLower() != telmetochannel.Name.ToLower())
                    {
                        App.LogEvent("Channel Info Page... Title not equal to channel name");
                        App.Beep();
                        return;
                    }
                }


                Title = telmetochannel.Name;

                // No packages in the incoming data: the on-disk copy is tried first and used only
                // when it carries an owner email, since that keeps the owner-based buttons
                // working.
                if (telmetochannel.Packages == null || telmetochannel.Packages.Count() == 0)
                {
                    SSChannel cachedchannel = App.ChannelManager.ReadChannelXML(telmetochannel.Name);
                    if (cachedchannel != null && !string.IsNullOrEmpty(cachedchannel.OwnerEmail))
                        CurrentChannel = cachedchannel;
                    else
                        CurrentChannel = new SSChannel(telmetochannel, App.ChannelManager);

                    if (CurrentChannel.UserOwned)
                    {
                        ModerateMode = true;
                    }
                    if (CurrentChannel.Packages == null || CurrentChannel.Packages.Count() == 0)
                    {
                        // "No content" is only shown after the server has answered and reports
                        // zero packages, so the page does not claim emptiness while the first
                        // request is pending.
                        if (_serverResponseReceived && CurrentChannel.PackageCount == 0)
                        {
                            string str = @"no content published to '" + telmetochannel.Name + "'";
                            txtNoItems.Text = str;
                        }
                    }
                    // A non-success database result replaces the message with the error text,
                    // lowercased.
                    if (CurrentChannel.Result != null && CurrentChannel.Result.Results != TelmeToDBResults.Success)
                    {
                        string str = "err: " + telmetochannel.Result.Message;
                        txtNoItems.Text = str.ToLower();
                    }
                }
                else
                {
                    // remember owner info before CurrentChannel gets replaced — guards against GSI table
                    // probe glitches that return blank owner on an existing channel and strip its button-bar role.
                    string preservedOwnerEmail = this.CurrentChannel?.OwnerEmail;
                    string preservedOwnerID = this.CurrentChannel?.OwnerID;
                    string preservedOwnerName = this.CurrentChannel?.OwnerName;
                    CurrentChannel = new SSChannel(telmetochannel, App.ChannelManager);
                    if (string.IsNullOrEmpty(CurrentChannel.OwnerEmail) && !string.IsNullOrEmpty(preservedOwnerEmail))
                    {
                        CurrentChannel.OwnerEmail = preservedOwnerEmail;
                        CurrentChannel.OwnerID = preservedOwnerID;
                        CurrentChannel.OwnerName = preservedOwnerName;
                    }
                    // Either ownership check turns moderate mode on; the setter still decides
                    // whether the value is accepted.
                    if (CurrentChannel.IsUserOwned(App.CurrentUser) ||
                       CurrentChannel.UserOwned)
                    {
                        ModerateMode = true;
                    }
                    // This standby text is cleared below when at least one package survives
                    // filtering, or replaced by "no items".
                    string str = @"standby.... loading '" + telmetochannel.Name + "'";
                    txtNoItems.Text = str.ToLower();


                }
                // SetChannelMode runs after CurrentChannel is replaced, so buttons and colours
                // follow the new channel object.
                SetChannelMode();
                if (CurrentChannel == null || CurrentChannel.Packages == null ||
                    CurrentChannel.Packages.Count() == 0)
                {
                    // App.CurrentPackageList is shared state that mirrors what this page shows; it
                    // is cleared when the channel has no packages.
                    App.CurrentPackageList = null;
                    PackageListBox.DataContext = null;
                }
                else
                {
                    // FilterPackages returns an ObservableCollection, which is bound directly so
                    // code that casts DataContext to ObservableCollection keeps working.
                    ObservableCollection<SSPackageListItem> filtered = FilterPackages();
                    // A List copy of the filtered items is published to App.CurrentPackageList,
                    // while the ObservableCollection itself is bound so moves and item lookups
                    // operate on the displayed instance.
                    App.CurrentPackageList = filtered.ToList();

                    if (App.CurrentPackageList.Count() > 0)
                    {
                        PackageListBox.DataContext = filtered;
                        txtNoItems.Text = string.Empty;
                    }
                    else
                    {
                        PackageListBox.DataContext = null;
                        txtNoItems.Text = "no items";
                    }
                }
                // The update button is shown after any refresh that passes the Title check.
                UpdateButton.Visibility = Visibility.Visible;

                if (_serverResponseReceived)
                {
                    try { PackageLoadingSpinner.Visibility = Visibility.Collapsed; } catch { }
                }
            }
        }

        #region local package order (drag-to-reorder)
        /// <summary>
        /// Package IDs in the user's drag order for this channel; null or missing IDs leave those
        /// packages in date order after the listed ones.
        /// </summary>
        List<string> m_PackageOrder;

        /// <summary>
        /// Loads the drag order from disk immediately, then fetches the server copy on a background
        /// thread and, when it arrives, saves it to disk and rebinds the list on the UI thread.
        /// </summary>
        void LoadPackageOrder()
        {
            if (CurrentChannel == null)
                return;

            // show whatever order we last had on disk right away; the server copy is the source of truth
            // and overwrites the disk value as soon as the read lands.
            m_PackageOrder = SSPackageOrder.ReadFromDisk(CurrentChannel.ChannelDirectory);

            string channelName = CurrentChannel.Name;
            string ownerId = CurrentChannel.OwnerID;
            // Without an owner ID there is no server copy to read, so the disk order is the only
            // one used.
            if (string.IsNullOrEmpty(ownerId))
                return;

            // A background thread keeps the read off the UI thread and does not keep the process
            // alive on exit; a null result leaves the disk order in place.
            Thread worker = new Thread(() =>
            {
                List<string> remote = SSPackageOrder.ReadFromS3(ownerId, channelName);
                if (remote == null)
                    return;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // The page may have switched channels while the read was running, so a
                        // result for a different channel name is dropped.
                        if (CurrentChannel == null || CurrentChannel.Name != channelName)
                            return;
                        m_PackageOrder = remote;
                        SSPackageOrder.SaveToDisk(CurrentChannel.ChannelDirectory, remote);
                        PackageListBox.DataContext = FilterPackages();
                    }
                    catch { }
                }));
            }) { IsBackground = true };
            worker.Start();
        }

        /// <summary>
        /// puts the cached items into their saved drag order (anything not listed keeps a date-sorted
        /// position after the ordered ones).
        /// </summary>
        ObservableCollection<SSPackageListItem> ApplyOrder(IEnumerable<SSPackageListItem> items)
        {
            // Hands the items, the saved order and the ID and date selectors to
            // SSPackageOrder.Apply and wraps the result in a new ObservableCollection for binding.
            return new ObservableCollection<SSPackageListItem>(
                SSPackageOrder.Apply(items.ToList(), m_PackageOrder, p => p.PackageID, p => p.DateCreated));
        }
        #endregion
        /// <summary>
        /// Returns the packages to show in the list.  This function
        /// applies filters.
        /// </summary>
        /// <returns></returns>
        ObservableCollection<SSPackageListItem> FilterPackages()
        {
            // Returns null when there is no channel or ConvertPackagesToPackageListItems returns
            // null, which callers bind as an empty list.
            if (CurrentChannel == null) return null;
            List<SSPackageListItem> list =
                ConvertPackagesToPackageListItems(CurrentChannel.Packages);
            if (list == null)
                return null;
            // Packages removed in this session are hidden by ID right away, before any server
            // update reflects the removal.
            IEnumerable<SSPackageListItem> ilist = list.Where(p =>
                 RemovedPackages.Any(p2 => p2.ID == p.ID) == false);
            // Four combinations: cached plus show-viewed keeps every fully downloaded item; cached
            // alone keeps fully downloaded items not yet viewed; show-viewed alone keeps every
            // item; neither keeps only unviewed items. Each result is date-sorted newest first and
            // then reordered by ApplyOrder.
            if (chkOnlyShowCachedItems.IsChecked == true)
            {
                if (chkShowViewedItems.IsChecked == true)
                {
                    txtFilters.Text = "showing all cached items";
                    var clist = ilist.Where(p => p.FullDownload).ToList<SSPackageListItem>();
                    return ApplyOrder(clist.OrderByDescending(p => p.DateCreated));
                }

            }
            // only cached items
            if (chkOnlyShowCachedItems.IsChecked == true)
            {
                txtFilters.Text = "showing cached unviewed";
                var clist = ilist.Where(p => p.FullDownload == true && p.Viewed == false).ToList<SSPackageListItem>();
                return ApplyOrder(clist.OrderByDescending(p => p.DateCreated));
            }

            // unviewed items -- exclude viewed packages unless the show-viewed filter is on
            if (chkShowViewedItems.IsChecked == true)
            {
                txtFilters.Text = "showing unviewed";
                var clist = ilist.Select(p => p).ToList<SSPackageListItem>();
                return ApplyOrder(clist.OrderByDescending(p => p.DateCreated));
            }
            else
            {
                txtFilters.Text = "showing all items";

                var clist = ilist.Where(p => p.Viewed == false).ToList<SSPackageListItem>();

                return ApplyOrder(clist.OrderByDescending(p => p.DateCreated));
            }
        }

        void PopupPanelButton_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Returns true, after showing the channel info panel, when the user is neither subscribed
        /// nor a moderator; the caller gets false for subscribers and moderators and no panel is
        /// shown.
        /// </summary>
        public bool HandleClose()
        {
            if (!IsSubscribed() && !IsModerator())
            {
                RunAction("info");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Highlights the selected channel/view-mode toggle button and updates the data list header visibility and row layout.
        /// </summary>
        private void UpdateSelectedViewIcon(string activeMode)
        {
            // Maps each canonical mode name to its toolbar button; any other name leaves all three
            // dimmed.
            var buttons = new System.Collections.Generic.Dictionary<string, Button>
            {
                { "tiles",          TilesViewButton },
                { "verticallist",   ListViewButton  },
                { "datalist",       DataListViewButton }
            };

            foreach (var kvp in buttons)
            {
                bool selected = (kvp.Key == activeMode);
                // The active button is fully opaque with a white bottom border; the others drop to
                // 40% opacity with no border.
                kvp.Value.Opacity = selected ? 1.0 : 0.4;
                kvp.Value.BorderThickness = selected ? new Thickness(0, 0, 0, 2) : new Thickness(0);
                kvp.Value.BorderBrush = selected ? System.Windows.Media.Brushes.White : null;
            }

            // Show the sortable column header only in data list mode
            DataListHeader.Visibility = activeMode == "datalist" ? Visibility.Visible : Visibility.Collapsed;

            // Push the list down when the header row is visible
            var existingMargin = PackageListBox.Margin;
            // The list's top margin is 120 in data-list mode to leave room for the header row and
            // 88 otherwise; left, right and bottom margins are kept.
            PackageListBox.Margin = new Thickness(
                existingMargin.Left,
                activeMode == "datalist" ? 120d : 88d,
                existingMargin.Right,
                existingMargin.Bottom);

            // Re-apply any active search filter so switching view modes keeps results scoped
            ApplySearchFilter();
        }

        /// <summary>
        /// Sorts the package list by the clicked column header.
        /// Clicking the same column again reverses the direction.
        /// </summary>
        private string _currentSortProperty = null;
        /// <summary>
        /// Together with _currentSortProperty this remembers the last sorted column so a second
        /// click on it flips the direction.
        /// </summary>
        private ListSortDirection _currentSortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Sorts by the column named in the clicked button's Tag; clicking "Subject" twice goes
        /// ascending then descending, and clicking "Tag" after that restarts at ascending.
        /// </summary>
        private void DataListHeader_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn) || btn.Tag == null) return;

            string property = btn.Tag.ToString();

            if (_currentSortProperty == property)
                _currentSortDirection = _currentSortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            else
            {
                _currentSortProperty = property;
                _currentSortDirection = ListSortDirection.Ascending;
            }

            // GetDefaultView returns null when ItemsSource is null, in which case only the arrows
            // are updated.
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(PackageListBox.ItemsSource);
            if (view != null)
            {
                // Existing sort descriptions are cleared so only one column sorts at a time.
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(property, _currentSortDirection));
            }

            // Update arrow indicators
            foreach (var prop in new[] { "Subject", "Tag", "PublisherName", "DateCreated" })
            {
                // Each column's arrow is looked up by name, e.g. "SortArrow_Subject"; the sorted
                // column shows ▲ or ▼ and the rest are blanked.
                var arrow = FindName("SortArrow_" + prop) as System.Windows.Controls.TextBlock;
                if (arrow != null)
                    arrow.Text = prop == property
                        ? (_currentSortDirection == ListSortDirection.Ascending ? " ▲" : " ▼")
                        : "";
            }
        }
        #region Handlers
        /// <summary>
        /// Turns a button into an action: the lowercased Tag wins, and the lowercased Content is
        /// used only when there is no Tag; the button's DataContext is passed as the package item,
        /// so list-row buttons act on their own row.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Button btn = sender as Button;
            string strAction = string.Empty;
            if (btn.Tag != null)
            {
                strAction = btn.Tag.ToString().ToLower();
            }
            string contentAction = btn.Content.ToString().ToLower();
            // When the page has no channel yet, the button's DataContext is adopted as the
            // channel, which also reruns the filter through the CurrentChannel setter.
            if (CurrentChannel == null)
            {
                CurrentChannel = btn.DataContext as SSChannel;
            }

            string actionToRun = strAction;
            if (string.IsNullOrEmpty(actionToRun))
                actionToRun = contentAction;

            RunAction(actionToRun, btn.DataContext as SSPackageListItem);
            e.Handled = true;
        }
        #endregion

        #region freakout!
        bool IsModerator()
        {
            // Moderator status is an exact, case-sensitive match of the channel name in the user's
            // channel list; a null list means not a moderator.
            string strChannel = CurrentChannel.Name;
            if (App.CurrentUser.UserChannels != null &&
                 ((object[])App.CurrentUser.UserChannels).Contains(strChannel))
                return true;
            else
                return false;

        }
        bool IsSubscribed()
        {
            // Subscription is checked the same way against the user's subscription list, also
            // case-sensitive.
            string strChannel = CurrentChannel.Name;
            if (App.CurrentUser.ChannelSubscriptions != null &&
                 ((object[])App.CurrentUser.ChannelSubscriptions).Contains(strChannel))
                return true;
            else
                return false;
        }
        #endregion

        /// <summary>
        /// Moves a package one position up (direction -1) or down (direction +1) in the displayed order,
        /// then persists the arrangement to the local cache and the channel's server copy.
        /// </summary>
        void MovePackage(SSPackageListItem item, int direction)
        {
            // Nothing happens for a null item, no channel, an unbound list, an item not in the
            // view, or a move past either end, such as moving the first item up.
            if (item == null || CurrentChannel == null) return;

            var view = PackageListBox.DataContext as ObservableCollection<SSPackageListItem>;
            if (view == null) return;

            int oldIndex = view.IndexOf(item);
            if (oldIndex < 0) return;

            int newIndex = oldIndex + direction;
            if (newIndex < 0 || newIndex >= view.Count) return;

            // Move shifts the item within the bound collection, so the display updates without
            // rebuilding the list.
            view.Move(oldIndex, newIndex);

            // the new order covers every channel package (ordered ones in their place, then anything new or
            // wandering off the view list keeps relative position at the date-sorted end)
            List<string> full = GetFullPackageOrder();
            // After the move the element at the old index is the neighbour that was swapped.
            // Example: view [A,B,C], moving B up gives [B,A,C], view[1] is A; full order [A,B,C,D]
            // minus B is [A,C,D], A is at 0, and inserting before it gives [B,A,C,D]. Moving B
            // down instead gives neighbour C at 1 and insertion after it, [A,C,B,D].
            string movedId = view[oldIndex].PackageID;
            full.Remove(item.PackageID);
            int neighborIndex = full.IndexOf(movedId);
            // If the neighbour is not in the full order, the moved item goes to the front.
            if (neighborIndex < 0)
                full.Insert(0, item.PackageID);
            else
                full.Insert(direction < 0 ? neighborIndex : neighborIndex + 1, item.PackageID);
            m_PackageOrder = full;

            // The local copy is written first so the order survives a failed upload; the upload
            // runs asynchronously and its error is shown on the UI thread.
            SSPackageOrder.SaveToDisk(CurrentChannel.ChannelDirectory, m_PackageOrder);
            string channelName = CurrentChannel.Name;
            SSPackageOrder.PushToS3Async(CurrentChannel.OwnerID, channelName, m_PackageOrder, error =>
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    try { MessageWindow.ShowNonModalMessage("couldn't publish the new order for " + channelName, error); }
                    catch { }
                })));

            // The moved item is reselected and scrolled into view so repeated up or down presses
            // keep acting on it.
            PackageListBox.SelectedItem = item;
            PackageListBox.ScrollIntoView(item);
        }

        /// <summary>
        /// The drag order for the whole channel, including veams sitting in tiles the user can't see
        /// (e.g. ones in a 'waiting...' state), so nothing ends up unsaved on the server.
        /// </summary>
        List<string> GetFullPackageOrder()
        {
            // Builds the order from every item ConvertPackagesToPackageListItems returns, so items
            // hidden only by the viewed, cached, search or session-removal filters keep their
            // place in the saved order.
            List<SSPackageListItem> all = ConvertPackagesToPackageListItems(CurrentChannel.Packages);
            if (all == null)
                return new List<string>();
            return SSPackageOrder.Apply(all, m_PackageOrder, p => p.PackageID, p => p.DateCreated)
                .Select(p => p.PackageID).ToList();
        }
        /// <summary>
        /// Runs a named action; names are matched lowercase, and any exception inside is shown in
        /// txtChannelStatus and logged instead of propagating.
        /// </summary>
        public void RunAction(string strAction, object Parameter = null)
        {
            try
            {
                // Actions whose name contains "subscribe" or "options" leave the info panel as it
                // is; every other action closes it and shows the list. This check is
                // case-sensitive on the raw name, while the switch below lowercases it.
                if (strAction.Contains("subscribe") == false &&
                    strAction.Contains("options") == false)
                {
                    InfoBorder.Visibility = Visibility.Collapsed;
                    PackageListBox.Visibility = Visibility.Visible;
                }

                // The folder button is hidden for every action that reaches this line.
                FolderButton.Visibility = Visibility.Collapsed;
                switch (strAction.ToLower())
                {
                    case "options":
                        // "options" toggles the options panel, while "hideoptions" and
                        // "showoptions" set it explicitly.
                        if (HideOptions.IsVisible)
                            HideOptions.Visibility = Visibility.Hidden;
                        else
                            HideOptions.Visibility = Visibility.Visible;
                        return;

                    case "hideoptions":
                        HideOptions.Visibility = Visibility.Hidden;
                        return;

                    case "showoptions":
                        HideOptions.Visibility = Visibility.Visible;
                        return;

                    case "confirmremovefromchannel":
                        {
                            SSPackageListItem confirmItem = Parameter as SSPackageListItem;
                            // The confirmation path needs a package item; after Yes it reruns as
                            // "removefromchannel" with the same item.
                            if (confirmItem == null) return;
                            var confirmResult = MessageWindow.ShowMessageWindow(
                                "remove from channel?", confirmItem.DisplaySubject, MessageBoxButton.YesNo);
                            if (confirmResult != MessageBoxResult.Yes) return;
                            RunAction("removefromchannel", confirmItem);
                        }
                        return;

                    case "removefromchannel":
                        {
                            SSPackageListItem removeItem = Parameter as SSPackageListItem;
                            // The item is flagged and added to RemovedPackages so FilterPackages
                            // hides it immediately, then the server removal is requested.
                            removeItem.Removed = true;
                            RemovedPackages.Add(removeItem);
                            App.ChannelManager.RemovePackageFromChannel(removeItem.PackageID, CurrentChannelName);
                            // During a multi-select removal the flag skips the per-item rebuild;
                            // MultiSelectRemove_Click rebinds once after the loop.
                            if (m_SuppressPackageListRefresh) return;
                            PackageListBox.DataContext = FilterPackages();
                        }
                        return;

                    case "restore":
                        {
                            SSPackageListItem restoreItem = Parameter as SSPackageListItem;
                            if (restoreItem == null)
                                return;

                            // The wait message stays up until HideWaitMessage runs, which
                            // PackageRestoredToChannel does on completion.
                            ShowWaitMessage("restoring...");
                            App.ChannelManager.RestorePackage(restoreItem.PackageID, CurrentChannelName);
                        }
                        return;

                    case "moveup":
                        // Up and down map to direction -1 and +1 for MovePackage.
                        MovePackage(Parameter as SSPackageListItem, -1);
                        return;

                    case "movedown":
                        MovePackage(Parameter as SSPackageListItem, 1);
                        return;

                    case "closeinfo":
                        HideWaitMessage();
                        InfoBorder.Visibility = Visibility.Collapsed;
                        PackageListBox.Visibility = Visibility.Visible;
                        return;

                    case "facebook":
                        // "settings" runs first so the settings frame is shown before the Facebook
                        // tab is selected on the edit page.
                        RunAction("settings");
                        m_EditChannelPage.SetFacebookTab();
                        return;
                    case "settings":
                    case "info":
                    case "edit":
                        // Owners get the channel edit page in the info frame; others get the
                        // subscribe page, whose ButtonClicked is wired to Button_Click so its
                        // buttons run through RunAction on this page.
                        if (CurrentChannel.IsUserOwned(App.CurrentUser))
                        {
                            m_EditChannelPage = new EditUserChannelPage();
                            m_EditChannelPage.EditChannel(CurrentChannel);
                            InfoAndSettingsFrame.Navigate(m_EditChannelPage);
                        }
                        else
                        {
                            m_SubscribeToChannelPage = new SubscribeToChannelPage();
                            m_SubscribeToChannelPage.ButtonClicked += Button_Click;
                            m_SubscribeToChannelPage.DataContext = CurrentChannel;
                            InfoAndSettingsFrame.Navigate(m_SubscribeToChannelPage);
                        }
                        HideWaitMessage();
                        InfoBorder.Visibility = Visibility.Visible;
                        // The options panel is hidden by a nested RunAction call; "hideoptions"
                        // contains "options", so that call leaves the info panel that was just
                        // shown.
                        RunAction("hideoptions");
                        return;
                    case "oldinfo":
                        // Unlike "settings", this variant always opens the edit page, whatever the
                        // ownership, and hides the package list behind it.
                        m_EditChannelPage = new EditUserChannelPage();
                        m_EditChannelPage.EditChannel(CurrentChannel);
                        InfoAndSettingsFrame.Navigate(m_EditChannelPage);
                        HideWaitMessage();
                        InfoBorder.Visibility = Visibility.Visible;
                        PackageListBox.Visibility = Visibility.Collapsed;
                        RunAction("hideoptions");
                        return;
                    // Same ownership split as "settings" but without hiding the options panel.
                    case "infoxx":
                        if (CurrentChannel.IsUserOwned(App.CurrentUser))
                        {
                            m_EditChannelPage = new EditUserChannelPage();
                            m_EditChannelPage.EditChannel(CurrentChannel);
                            InfoAndSettingsFrame.Navigate(m_EditChannelPage);
                        }
                        else
                        {
                            m_SubscribeToChannelPage = new SubscribeToChannelPage();
                            m_SubscribeToChannelPage.ButtonClicked += Button_Click;
                            m_SubscribeToChannelPage.DataContext = CurrentChannel;
                            InfoAndSettingsFrame.Navigate(m_SubscribeToChannelPage);
                        }
                        HideWaitMessage();
                        InfoBorder.Visibility = Visibility.Visible;
                        return;

                    case "carousel":
                    case "tiles":
                    case "horizontaltilestack":
                    case "horizontalstack":
                        // Several legacy names map to the tiles view; the saved setting and
                        // toolbar highlight use "tiles".
                        txtTilesNotReady.Visibility = Visibility.Collapsed;
                        bool ownsChannelForTiles = CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser);
                        // Owners get a separate tile style from other viewers.
                        PackageListBox.Style = (ownsChannelForTiles)
                        ?  this.FindResource("HorizontalUserChannelTileListStyle") as Style
                        : this.FindResource("HorizontalTileListStyle") as Style;
                        // The chosen mode is persisted, so the constructor restores it next time.
                        App.SaveUserSetting("channellistmode", "tiles");
                        UpdateSelectedViewIcon("tiles");
                        return;

                    case "verticallist":
                    case "verticalstack":
                        bool ownsChannelForList = CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser);
                        PackageListBox.Style = (ownsChannelForList)
                        ? this.FindResource("VerticalUserChannelListStyle") as Style
                        : this.FindResource("VerticalChannelListStyle") as Style;
                        App.SaveUserSetting("channellistmode", "verticallist");
                        UpdateSelectedViewIcon("verticallist");
                        return;

                    case "datalist":
                    {
                            bool ownsChannelForDataList = CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser);
                            PackageListBox.Style = (ownsChannelForDataList)
                            ? this.FindResource("DataListUserChannelStyle") as Style
                            : this.FindResource("DataListChannelStyle") as Style;
                            App.SaveUserSetting("channellistmode", "datalist");
                            UpdateSelectedViewIcon("datalist");
                            return;
                    }

                    case "updatechannel":
                        // Refreshes the channel from the server with the same completion handler
                        // the constructor uses; ModerateGrid and the update button reappear when
                        // it completes.
                        if (CurrentChannel == null) return;
                        txtNoItems.Text = @"updating " + CurrentChannel.Name + "...";
                        ModerateGrid.Visibility = Visibility.Hidden;
                        UpdateButton.Visibility = Visibility.Hidden;
                        ChannelListPage.UpdateChannel(CurrentChannel, SSChannelManager_GetChannelCompleted);
                        ShowWaitMessage("updating " + CurrentChannel.Name);
                        return;

                    case "subscribe":
                        // Subscribes, refreshes the page mode, closes the channel window if one is
                        // open and returns to the channels page.
                        ShowWaitMessage("subscribing to " + CurrentChannel.Name);
                        App.ChannelManager.SubscribeToChannel(CurrentChannel);
                        SetChannelMode();
                        if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
                            App.FoldersPage.ChannelListPage.CurrentChannelWindow.SlideUpAndClose(true);
                        App.ShowChannelsPage();
                        return;

                    case "unsubscribe":
                        ShowWaitMessage("unsubscribing from " + CurrentChannel.Name);
                        // The unsubscribe comment comes from the subscribe page's text box when
                        // that page has been opened, otherwise it is empty.
                        App.ChannelManager.UnsubscribeFromChannelWithComments(CurrentChannel, m_SubscribeToChannelPage?.txtComments.Text ?? string.Empty);
                        App.FoldersPage.ChannelListPage.RemoveChannel(CurrentChannel);

                        if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
                            App.FoldersPage.ChannelListPage.CurrentChannelWindow.SlideUpAndClose(true);
                        App.ShowChannelsPage();
                        return;

                    case "cancel":
                        if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
                            App.FoldersPage.ChannelListPage.CurrentChannelWindow.SlideUpAndClose(true);
                        App.MainAppWindow.RunCommand("discover");
                        return;

                    // "moderate" and "test" switch ModerateMode and rebuild the list; the setter
                    // drops the change for users who are neither moderators nor owners.
                    case "moderate":
                        ModerateMode = true;
                        UpdateChannelData(CurrentChannel);
                        return;

                    case "test":
                        ModerateMode = false;
                        UpdateChannelData(CurrentChannel);
                        return;
                    case "editx":
                        m_EditChannelPage = new EditUserChannelPage();
                        m_EditChannelPage.EditChannel(CurrentChannel);
                        App.MainAppWindow.FrameNavigate(m_EditChannelPage);

                        if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
                            App.FoldersPage.ChannelListPage.CurrentChannelWindow.SlideUpAndClose(true);
                        return;

                    case "cache":
                        App.Beep();

                        return;

                    case "marknew":
                    case "folder":
                    case "markread":
                    case "queue":

                        // These package commands are forwarded with the original, un-lowercased
                        // action name and the package item to the folder page.
                        App.FoldersPage.InFolderPage.RunCommand(strAction, Parameter as SSPackageListItem);
                        return;
                    case "channelfolder":

                        // Starts a process on the channel's storage path.
                        string path = App.GetChannelStoragePath(CurrentChannel.Name);
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = path;
                        Process folderProcess = new Process();
                        folderProcess.StartInfo = psi;
                        folderProcess.Start();
                        return;

                    case "cacheall":
                        App.Beep();
                        return;

                    case "publish":
                        // The page DataContext is used as the target channel for a new multimedia
                        // package, with a stock avatar image.
                        TelmeToChannel channel = DataContext as TelmeToChannel;
                        channel.Avatar = App.GetImagePath("Television.png");
                        App.MainAppWindow.NewPackage("Multimedia", null, null,
                            null, channel, null, null);
                        return;

                    case "playall":
                        {
                            // Plays whatever the channel returns from GetPackagesToPlay, skipping
                            // when that is null or empty; "play" and "testplay" below do the same.
                            List<SSPackageListItem> vplPackages = CurrentChannel.GetPackagesToPlay();
                            if (vplPackages != null && vplPackages.Count > 0)
                                App.PlayPackages(vplPackages);
                            return;
                        }

                    case "barcode":
                    case "link":
                    case "share":
                        {
                            // With a package item the share page is built for that package;
                            // otherwise it is built for the whole channel.
                            SSPackageListItem pkgItem = Parameter as SSPackageListItem;
                            if (pkgItem != null)
                            {
                                PackageOptionsPage pop = new PackageOptionsPage(pkgItem.PackageID, pkgItem.OwnerID,
                                    CurrentChannelName ?? string.Empty, pkgItem as SSPackageListItem);
                                MessageWindow.ShowPackageOptionsPage(pop, "share link");
                            }
                            else if (CurrentChannel != null)
                            {
                                PackageOptionsPage pop = new PackageOptionsPage(CurrentChannel);
                                MessageWindow.ShowPackageOptionsPage(pop, "share link");
                            }
                            return;
                        }
                    case "popupoptions":
                        App.MainAppWindow.RunCommand("closestripmenu");
                        return;

                    case "closepopupoptions":
                        App.MainAppWindow.RunCommand("showstripmenu");
                        return;

                    case "rate":
                        if (CurrentChannel == null)
                            return;
                        // The rating page is shown only when a channel is set.
                        RatePage rp = new RatePage(CurrentChannel);
                        MessageWindow.ShowRatePage(rp, "Rate");
                        return;

                    case "pin":
                        MessageWindow.ShowMessageWindow("pinning will make this video the first that gets played.  only one video for each channel can be pinned", "not implemented yet");
                        return;
                    case "removechannel":
                        {
                            // The list is hidden and a wait message shown before RemoveChannel,
                            // which restores both if the removal is refused or declined.
                            TelmeToChannel ongoingChannel = this.DataContext as TelmeToChannel;
                            PackageListBox.Visibility = Visibility.Hidden;
                            ShowWaitMessage("removing " + ongoingChannel.Name);
                            RemoveChannel(ongoingChannel);
                            return;
                        }
                    case "testplay":
                    case "play":
                        {
                            List<SSPackageListItem> playPackages = CurrentChannel.GetPackagesToPlay();
                            if (playPackages != null && playPackages.Count > 0)
                                App.PlayPackages(playPackages);
                            return;
                        }
                    case "testsync":
                    case "sync":
                        // Starts a background sync of every package in the channel and points the
                        // status page at it.
                        SSChannel syncChannel = this.DataContext as SSChannel;
                        App.MainAppWindow.RunCommand("channelsync");
                        App.ChannelManager.SyncAllPackagesForChannelInNewThread(syncChannel);
                        App.StatusPage.SetSyncChannel(syncChannel);
                        return;
                    case "syncstatus":
                        SSChannel statusChannel = this.DataContext as SSChannel;
                        App.MainAppWindow.RunCommand("status", statusChannel);
                        return;
                    case "channeldropdown":
                        // The dropdown opens the user's own channels for owners and the general
                        // channel list for everyone else.
                        if (CurrentChannel.IsUserOwned(App.CurrentUser))
                        {
                            App.MainAppWindow.RunCommand("userchannels");
                        }
                        else
                        {
                            App.MainAppWindow.RunCommand("channels");
                        }
                        return;
                    case "nextchannel":
                        OpenNextChannelInGroup();
                        return;
                    case "open":
                        {
                            SSPackageListItem item = Parameter as SSPackageListItem;
                            if (item == null)
                                return;
                            // The tapped item is marked read before playback starts.
                            item.Read = true;
                            // if the tapped veam isn't the last one on the channel, line its autoplay up with the rest of
                            // the channel first instead of the old get-one-video-and-be-done behaviour
                            List<SSPackageListItem> allPackages = CurrentChannel?.GetPackagesToPlay();
                            // Example: with five playable packages P0..P4, tapping P2 gives index
                            // 2 and 5 - 2 = 3 > 1, so P2, P3 and P4 play in sequence; tapping P4
                            // gives 5 - 4 = 1, and a package not in the list gives -1, both of
                            // which play only the tapped item.
                            int tapped = allPackages != null
                                ? allPackages.FindIndex(p => p != null && p.ID == item.ID)
                                : -1;
                            if (allPackages != null && tapped >= 0 && allPackages.Count - tapped > 1)
                            {
                                List<SSPackageListItem> playlist = new List<SSPackageListItem> { item };
                                playlist.AddRange(allPackages.GetRange(tapped + 1, allPackages.Count - tapped - 1));
                                App.PlayPackages(playlist);
                            }
                            else
                            {
                                App.PlayPackage(item);
                            }
                            return;
                        }
                    default:
                        // Unrecognised actions go to the folder page's command handler with the
                        // original name.
                        App.FoldersPage.InFolderPage.RunCommand(strAction, Parameter as SSPackageListItem);
                        break;



                }   // end switch


            }   // end try
            catch (Exception ex)
            {
                // The message is shown on this page and the exception is logged; the action stops
                // at the point it threw.
                txtChannelStatus.Text = ex.Message;
                App.LogException(ex);
            }
        }

        /// <summary>
        /// Goes to the next channel in the current channel group (the same set you came into this
        /// channel from - your channels, or your subscription group), wrapping back to the first one
        /// when you're at the end, so you can just keep going without backing out to the channel list.
        /// </summary>
        private void OpenNextChannelInGroup()
        {
            // An explicit NavigationSet wins over the channel manager's current set; null entries
            // are removed and fewer than two channels means there is nowhere to go.
            IEnumerable<SSChannel> set = NavigationSet ?? App.ChannelManager.CurrentSet;
            if (set == null || CurrentChannel == null)
                return;

            List<SSChannel> channels = set.Where(c => c != null).ToList();
            if (channels.Count < 2)
                return;

            int idx = channels.FindIndex(c => c.Name == CurrentChannel.Name);
            if (idx < 0)
                return;

            // The index wraps: in a set of three channels the one at index 2 moves to (2 + 1) % 3
            // = 0, the first.
            SSChannel next = channels[(idx + 1) % channels.Count];
            if (next == null || next.Name == CurrentChannel.Name)
                return;

            // the set order/navigation is stable for next/previous - keep it pointed at this same group
            App.ChannelManager.CurrentSet = channels;

            // borrow the wait overlay and slide the current page off while the next one comes in
            App.MainAppWindow.ShowChannelLoadingOverlay(next);
            // ModerateMode is captured now so the next page opens in the same mode even though
            // this page is torn down by the animation callback.
            bool moderate = ModerateMode;
            // The next page is opened only after the exit animation finishes, or at once if it
            // cannot run.
            AnimateOutThen(() => App.FoldersPage.ChannelListPage.OpenChannelPage(next, moderate));
        }


        /// <summary>
        /// Shows the wait overlay with the given text; HideWaitMessage undoes it.
        /// </summary>
        void ShowWaitMessage(string strMessage)
        {
            WaitBorder.Visibility = Visibility.Visible;
            txtWaitMessage.Text = strMessage;
        }
        public void HideWaitMessage()
        {
            WaitBorder.Visibility = Visibility.Hidden;
            txtWaitMessage.Text = string.Empty;
            // Hiding the overlay also makes the list visible again, which undoes the list hiding
            // done by "removechannel" and the refusal paths in RemoveChannel.
            PackageListBox.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Removes the channel specified from the server.
        /// </summary>
        /// <param name="channel"></param>
        void RemoveChannel(TelmeToChannel channel)
        {
            // A channel with any packages is refused with a message; an empty one needs
            // confirmation, and answering No restores the list and cancels.
            if (channel.Packages != null && channel.Packages.Count() > 0)
            {
                MessageWindow.ShowMessageWindow("channel is not empty");
                HideWaitMessage();
                return;
            }
            var result = MessageWindow.ShowMessageWindow("remove '" + channel.Name + "'", "are you sure?", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                HideWaitMessage();
                return;
            }

            // The server registration is removed first, then the channel list page is resynced to
            // drop this channel name.
            App.ChannelManager.UnregisterUserChannel(channel);
            App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(channel.Name, false);
        }
        /// <summary>
        /// Handle the Async update routine for the channel.  This routine is different
        /// because we need to marshal the data context properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SSChannelManager_GetChannelCompleted(object sender, GetChannelCompletedEventArgs e)
        {
            // Runs on the UI thread: shows ModerateGrid for owners, ignores a reply for a
            // different channel name, merges owner and packages from the current copy, writes the
            // merged channel to disk and rebuilds the page through UpdateChannelData.
            Action act = () =>
                {
                    if (CurrentChannel != null && CurrentChannel.IsUserOwned(App.CurrentUser))
                        ModerateGrid.Visibility = Visibility.Visible;

                    if (e.Error == null)
                    {
                        TelmeToChannel telmetochannel = e.Result;
                        UpdateButton.Visibility = Visibility.Visible;

                        // A reply for another channel is dropped after the update button is shown,
                        // so a late reply from an earlier page leaves this one unchanged.
                        if (CurrentChannel != null && CurrentChannel.Name.ToLower() != telmetochannel.Name.ToLower())
                            return;


                        if (telmetochannel.Result.Results == TelmeToDBResults.Success)
                        {
                            SSChannel telmeToChannel = new SSChannel(telmetochannel, App.ChannelManager);

                            // keep the owner from the cached channel if the server response dropped it (tombstone reads)
                            if (string.IsNullOrEmpty(telmeToChannel.OwnerEmail) && CurrentChannel != null &&
                                !string.IsNullOrEmpty(CurrentChannel.OwnerEmail))
                            {
                                telmeToChannel.OwnerEmail = CurrentChannel.OwnerEmail;
                                telmeToChannel.OwnerID = CurrentChannel.OwnerID;
                                telmeToChannel.OwnerName = CurrentChannel.OwnerName;
                                telmetochannel.OwnerEmail = CurrentChannel.OwnerEmail;
                                // The raw server object is patched as well as the wrapper, because
                                // UpdateChannelData below rebuilds CurrentChannel from
                                // telmetochannel, and without these lines the owner fields would
                                // be blank again.
                                telmetochannel.OwnerID = CurrentChannel.OwnerID;
                                telmetochannel.OwnerName = CurrentChannel.OwnerName;
                            }

                            // the server's packages array can be stale (e.g. an update freshly published from a delete would list the
                            // deleted veam); keep any local cached packages the server is missing so they don't vanish
                            if (CurrentChannel != null)
                            {
                                // SyncPackages merges the current packages into the server copy,
                                // and the merged array is copied back to the raw object because
                                // UpdateChannelData below rebuilds CurrentChannel from it.
                                telmeToChannel.SyncPackages(CurrentChannel);
                                telmetochannel.Packages = telmeToChannel.Packages;
                            }
                            // Only successful replies are written to disk; the raw object is still
                            // passed to UpdateChannelData either way.
                            App.ChannelManager.WriteChannelXML(telmeToChannel);
                        }

                        // A reply with no owner ID also reveals the moderation grid.
                        if (telmetochannel.OwnerID == null)
                            ModerateGrid.Visibility = Visibility.Visible;
                        // The flag is set before UpdateChannelData so that call can hide the
                        // spinner and show the "no content" message.
                        _serverResponseReceived = true;
                        UpdateChannelData(telmetochannel);
                    }
                    else
                    {
                        // On error the flag is still set and the error text fills both the
                        // empty-list message and the last-check label.
                        _serverResponseReceived = true;
                        txtNoItems.Text = txtLastCheck.Text = e.Error.Message;
                        try { PackageLoadingSpinner.Visibility = Visibility.Collapsed; } catch { }
                    }
                    HideWaitMessage();
                };

            // Invoke blocks the calling thread until the UI work finishes.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, act);

        }           // SSChannelManager_GetChannelCompleted

        /// <summary>
        /// Stays false until the first server reply or error, and gates the spinner hide and the
        /// "no content" message in UpdateChannelData.
        /// </summary>
        bool _serverResponseReceived = false;

        /// <summary>
        /// Static, so one lock is shared by every page instance.
        /// </summary>
        private static object LockObject = new object();
        /// <summary>
        /// Dependency property backing ModerateMode, default false; each accepted change calls
        /// SetChannelMode through OnModerateModeChanged.
        /// </summary>
        public static DependencyProperty ModerateModeProperty =
            DependencyProperty.Register("ModerateMode", typeof(bool), typeof(ChannelInfoPage),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnModerateModeChanged)));
        /// <summary>
        /// Created on first keystroke and reused; each keystroke restarts it so the search runs 350
        /// ms after typing stops.
        /// </summary>
        private DispatcherTimer m_SearchDebounceTimer;

        private static void OnModerateModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelInfoPage cip = (ChannelInfoPage)d;

            cip.SetChannelMode();
        }
        /// <summary>
        /// Reads the dependency property; writes pass through the permission and first-time checks
        /// below.
        /// </summary>
        public bool ModerateMode
        {
            get { return (bool)GetValue(ModerateModeProperty); }
            set
            {
                // Only permit changing moderate mode if the current
                // user is likely a moderator.  Each channel updates
                // the list of moderators and user channels upon receiving
                // a list of packages so don't set this prior to loading
                // the list.

                if (IsModerator() == false)
                {
                    // A user who is neither a moderator nor the channel's owner cannot change the
                    // mode; the value is ignored.
                    if (CurrentChannel == null || CurrentChannel.IsUserOwned(App.CurrentUser) == false)
                        return;
                }

                // bFirstTime lets the first permitted assignment reach SetValue even when it
                // equals the current value; after that, equal values are skipped.
                if (ModerateMode == value && bFirstTime == false)
                    return;

                bFirstTime = false;
                SetValue(ModerateModeProperty, value);
            }
        }
        bool bFirstTime = true;
        ChannelListPage m_ChannelListPage;

        /// <summary>
        /// The channels to step through with "next channel"; falls back to the channel manager's current set.
        /// </summary>
        public IEnumerable<SSChannel> NavigationSet;

        /// <summary>
        /// Backing field for CurrentChannel.
        /// </summary>
        SSChannel _CurrentChannel;

        /// <summary>
        /// Created by the info and settings actions for non-owners; "unsubscribe" reads its comment
        /// box when it exists.
        /// </summary>
        SubscribeToChannelPage m_SubscribeToChannelPage;
        public EditUserChannelPage m_EditChannelPage;

        /// <summary>
        /// Number of tombstoned packages seen in the last ConvertPackagesToPackageListItems pass.
        /// </summary>
        int RemovedInThisResponse;
        /// <summary>
        /// True only while MultiSelectRemove_Click removes a batch; it stops "removefromchannel"
        /// from rebuilding the list after each item.
        /// </summary>
        bool m_SuppressPackageListRefresh;

        #region Delete Me Thinking
        private void Log(object sender, ExecutedRoutedEventArgs e)
        {
        }
        private void OpenThread(object sender, ExecutedRoutedEventArgs e)
        {
        }
        /// <summary>
        /// These command handlers forward to the matching button handlers on the folder page,
        /// passing the original source as the sender.
        /// </summary>
        private void MarkNew(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnMarkNew_Click(e.OriginalSource, e);
        }
        private void Forward(object sender, ExecutedRoutedEventArgs e)
        {
        }
        private void Folder(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnViewDir_Click(e.OriginalSource, e);
        }

        DispatcherTimer ArchiveTimer;
        private void Archive(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnArchive_Click(e.OriginalSource, e);
            // One second after archiving, the list is refreshed once and the timer stops itself;
            // each archive command creates a new timer.
            ArchiveTimer = new DispatcherTimer();
            ArchiveTimer.Interval = new TimeSpan(0, 0, 1);
            ArchiveTimer.Tick += (sender2, e2) =>
            {
                RefreshList();
                ArchiveTimer.Stop(); //Don't want to keep running this
            };
            ArchiveTimer.Start();
        }
        private void Respond(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnRespond_Click(e.OriginalSource, e);
        }
        private void Open(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnOpen_Click(e.OriginalSource, e);
        }
        private void ClearFollowUp(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnClearFollowup_Click(e.OriginalSource, e);
        }
        private void FollowUp(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnFollowup_Click(e.OriginalSource, e);
        }
        private void MarkRead(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnMarkRead_Click(e.OriginalSource, e);
        }
        void ViewOnline(object sender, ExecutedRoutedEventArgs e)
        {
            // Builds a watch link from the owner and package IDs of the clicked button's data,
            // which may be a list item or a raw package, and opens it with a new process.
            Button b = e.OriginalSource as Button;
            string strLink = "http://channelportal.example/watch?ownerid=";
            SSPackageListItem pkg = b.DataContext as SSPackageListItem;
            if (pkg != null)
            {
                strLink += pkg.OwnerID;
                strLink += "&packageid=";
                strLink += pkg.PackageID;
            }
            else
            {
                TelmeToPackage spkg = b.DataContext as TelmeToPackage;
                strLink += spkg.OwnerID;
                strLink += "&packageid=";
                strLink += spkg.ID;
            }
            ProcessStartInfo psi = new ProcessStartInfo(strLink);
            Process p = new Process();
            p.StartInfo = psi;
            p.Start();
        }
        /// <summary>
        /// Sync completion events trigger a list refresh so download state shown in the items
        /// updates.
        /// </summary>
        void IncomingManifest_PackageSyncComplete(SSPackage package)
        {
            RefreshList();
        }

        /// <summary>
        /// call in new thread since the control is invoked in another thread
        /// </summary>
        void RefreshList()
        {
            // The refresh is marshalled to the page's dispatcher so it can be called from the
            // thread raising the sync event; Invoke waits for it to finish.
            Action act = () =>
                {
                    PackageListBox.Items.Refresh();
                };
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, act);
        }
        void CancelDownload(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnCancelDownload_Click(e.OriginalSource, e);
            RefreshList();
        }
        void DownloadNow(object sender, ExecutedRoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.btnDownloadNow_Click(sender, e);
        }
        /// <summary>
        /// Every bound command is enabled, and routing stops at this page so outer handlers do not
        /// decide it.
        /// </summary>
        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.ContinueRouting = false;
        }
        void PublishChannelButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Scale Slide transition stuff
        /// <summary>
        /// Example: on a 1000 px wide page the entrance starts 220 px to the right and the exit
        /// ends 220 px to the left; entrance takes 320 ms and exit 180 ms.
        /// </summary>
        private const double SlideFraction = 0.22;   // entrance starts this far off to the right
        private const int EntranceMs = 320;          // new page
        private const int ExitMs = 180;              // current page sliding out before switching

        // entrance: slide in from the right, scale out from 0.985, fade up, ease-out — the new page
        // rides the loading window while this plays
        private void PlayEntranceAnimation()
        {
            // Slides in from the right, fades from 0 to 1 and scales from 0.985 to 1, all with the
            // same ease-out curve and duration.
            try
            {
                double width = RootBorder.ActualWidth;
                // With no layout width yet, 1200 px is assumed, so the slide starts at 1200 × 0.22
                // = 264 px.
                if (width <= 0) width = 1200;   // may not be laid out yet when Loaded fires

                CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseOut };

                var x = new DoubleAnimation(width * SlideFraction, 0, new Duration(TimeSpan.FromMilliseconds(EntranceMs)))
                { EasingFunction = ease };
                RootTranslate.BeginAnimation(TranslateTransform.XProperty, x);

                var opacity = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(EntranceMs)))
                { EasingFunction = ease };
                RootBorder.BeginAnimation(UIElement.OpacityProperty, opacity);

                var scale = new DoubleAnimation(0.985, 1, new Duration(TimeSpan.FromMilliseconds(EntranceMs)))
                { EasingFunction = ease };
                RootScale.BeginAnimation(ScaleTransform.ScaleXProperty, scale);
                // One animation object drives both scale axes so they stay uniform.
                RootScale.BeginAnimation(ScaleTransform.ScaleYProperty, scale);
            }
            catch
            {
                // already visible with identity transforms - never fail the page load over an animation
            }
        }

        // exit: slide left + fade, then run 'onComplete' — used when swapping to the next/previous
        // channel, so this page gets out of the way instead of snapping away
        private void AnimateOutThen(Action onComplete)
        {
            // Slides left and fades out, then runs onComplete once; without a measured width, or
            // if starting the animation throws, onComplete runs at once.
            try
            {
                double width = RootBorder.ActualWidth;
                if (width <= 0)
                {
                    onComplete();
                    return;
                }

                CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseIn };
                Duration duration = new Duration(TimeSpan.FromMilliseconds(ExitMs));

                var x = new DoubleAnimation(0, -width * SlideFraction, duration) { EasingFunction = ease };

                // The fade starts from the current opacity, so a page still fading in does not
                // jump to fully opaque first.
                var opacity = new DoubleAnimation(RootBorder.Opacity, 0, duration) { EasingFunction = ease };
                // The flag keeps onComplete to a single run even if Completed is raised more than
                // once, and exceptions from it are logged.
                bool fired = false;
                opacity.Completed += (s, e) =>
                {
                    if (fired)
                        return;
                    fired = true;
                    try
                    {
                        onComplete();
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex);
                    }
                };

                RootTranslate.BeginAnimation(TranslateTransform.XProperty, x);
                RootBorder.BeginAnimation(UIElement.OpacityProperty, opacity);
            }
            catch
            {
                onComplete();
            }
        }
        #endregion

        /// <summary>
        /// Plays the entrance and hides the loading overlay at Loaded priority, after layout has
        /// had a chance to run.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PlayEntranceAnimation();

            // the dashboard stays up behind the channel while it loads - drop it once this page has had
            // a chance to lay out, so the page is actually in place
            Dispatcher.BeginInvoke((Action)(() => App.MainAppWindow?.HideChannelLoadingOverlay()),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void RemoveFromChannel(object sender, ExecutedRoutedEventArgs e)
        {
            // A command not raised by a button plays the error sound and removes nothing.
            Button b = e.OriginalSource as Button;
            if (b == null)
            {
                App.PlaySound("error");
                return;
            }

            RunAction("removefromchannel", b.DataContext as SSPackageListItem);
        }
        /// <summary>
        /// Server callback for a removal: hides the wait message and, for this channel (compared
        /// case-insensitively), drops the package by ID, saves the channel to disk and rebuilds the
        /// page.
        /// </summary>
        public void PackageRemovedFromChannel(string strPackageID, string strChannelName, string strResult)
        {
            HideWaitMessage();
            if (strChannelName.ToLower() == CurrentChannelName.ToLower())
            {
                foreach (TelmeToPackage spkg in CurrentChannel.Packages)
                {
                    if (spkg.ID == strPackageID)
                    {
                        // Filtering rebuilds the array; the loop is still enumerating the old
                        // array and returns right after this match.
                        CurrentChannel.Packages = CurrentChannel.Packages.Where(p => p.ID != strPackageID).ToArray();
                        try
                        {

                            string channelname = spkg.Channels.Where(c => c == CurrentChannel.Name.ToLower()).First().ToString();
                            channelname = "xx-" + channelname;
                        }
                        catch
                        {

                        }
                        // Reassigning DataContext reruns the filter, and the disk write keeps the
                        // cached copy in step before UpdateChannelData runs.
                        this.DataContext = CurrentChannel;
                        App.ChannelManager.WriteChannelXML(CurrentChannel);
                        UpdateChannelData();
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Handles the Checked/Unchecked events for all of the filter checkboxes.
        /// Reloads the package list from cache when the user wants to show deleted
        /// items, otherwise just refreshes with the current in-memory list.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Turning show-deleted on asks the server for removed packages, whose reply arrives in
            // ReceiveRemovedPackages; any other checkbox change just rebuilds from memory.
            if (DataContext == null)
                return;

            if (chkShowDeletedItems.IsChecked == true)
            {
                ShowWaitMessage("loading removed veams...");
                App.ChannelManager.GetPackagesRemovedFromChannel(CurrentChannelName);
            }
            else
            {
                UpdateChannelData();
            }
        }

        // the call for this is done through ManageStorage PackageHandler
        public void ReceiveRemovedPackages(string strChannelName, TelmeToPackage[] packages, string strError)
        {
            // The wait message is hidden first, so it goes away even when the reply is for another
            // channel or carries an error.
            HideWaitMessage();

            if (CurrentChannel == null || string.IsNullOrEmpty(strChannelName) ||
                strChannelName.ToLower() != CurrentChannelName.ToLower())
                return;

            // On error the failure is logged and the page rebuilds from what it already has.
            if (strError != null)
            {
                App.LogEvent("could not load removed veams for '" + strChannelName + "': " + strError);
                UpdateChannelData();
                return;
            }

            if (packages != null && packages.Length > 0)
            {
                List<TelmeToPackage> current = CurrentChannel.Packages?.ToList() ?? new List<TelmeToPackage>();

                foreach (TelmeToPackage package in packages)
                {
                    // Removed packages are appended only when their ID is not already present, so
                    // repeated requests do not duplicate entries.
                    if (!current.Any(p => p.ID == package.ID))
                        current.Add(package);
                }

                CurrentChannel.Packages = current.ToArray();
            }

            UpdateChannelData();
        }

        /// <summary>
        /// Server callback for a restore: clears the package from the session removal list and its
        /// removal tag, then reloads deleted items or rebuilds the page depending on the
        /// show-deleted checkbox.
        /// </summary>
        public void PackageRestoredToChannel(string strPackageID, string strChannelName, string strResult)
        {
            HideWaitMessage();

            if (CurrentChannel == null || strChannelName.ToLower() != CurrentChannelName.ToLower())
                return;

            // the restore response can outlive the filter; drop it from the tombstone
            // list and the in-memory channel regardless, so a later filter pass doesn't
            // read the x-- removed tag and resurface a veam that's actually back.
            RemovedPackages.RemoveAll(p => p.PackageID == strPackageID || p.ID == strPackageID);

            // Example: for channel "News", Channels ["x--news", "other"] becomes ["other",
            // "news"], the tag removed and the lowercase channel name added if missing, so the
            // next filter pass no longer sees it as deleted.
            if (CurrentChannel.Packages != null)
            {
                string strTombstone = "x--" + CurrentChannelName.ToLower();
                foreach (var pkg in CurrentChannel.Packages)
                {
                    if (pkg != null && pkg.ID == strPackageID && pkg.Channels != null)
                    {
                        // strip the x-- tombstone locally too, in case the restore fired
                        // before the REST call for this veam's removal had even been sent
                        // (the server's own UnDelete supersedes anyway)
                        var channels = pkg.Channels.Where(c => c != null && c.ToLower() != strTombstone).ToList();
                        if (!channels.Any(c => c.ToLower() == CurrentChannelName.ToLower()))
                            channels.Add(CurrentChannelName.ToLower());
                        pkg.Channels = channels.ToArray();
                    }
                }
            }

            // With show-deleted on the removed list is fetched again, since the restored package
            // has left it.
            if (chkShowDeletedItems.IsChecked == true)
            {
                App.ChannelManager.GetPackagesRemovedFromChannel(CurrentChannelName);
            }
            else
            {
                UpdateChannelData();
            }
        }


        #region Subscribe Controls and Code

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SubscribeButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribes and refreshes the mode; unlike the "subscribe" action, the page stays
            // open.
            App.ChannelManager.SubscribeToChannel(CurrentChannel);
            SetChannelMode();
        }
        #endregion

        #region Folder
        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            Process folder = new Process();
            folder.Start();
        }
        private void AvatarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the avatar opens the channel's storage folder and plays a beep.
            RunAction("channelfolder");
            App.PlaySound("beep");
        }

        private void RemoveChannel(object sender, ExecutedRoutedEventArgs e)
        {
            // Routes removal through the info page held by the channel list, passing this page's
            // channel as the parameter.
            App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.RunAction("removechannel", DataContext as SSChannel);
        }


        #endregion

        /// <summary>
        /// Refilters whenever the PackageListBox's DataContext changes.
        /// Handles the case where the data arrives after the page is constructed
        /// (e.g. updatefiles was triggered before the page loaded, so DataContext
        /// was null at construction time and the event never fired).
        /// </summary>
        private void PackageListBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // New data gets a fresh item view, so the current search text is applied to it again.
            PackageListBox.Items.Refresh();
            ApplySearchFilter();
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The trimmed text drives filtering, while the clear button follows the raw text, so
            // whitespace alone shows the button but filters nothing.
            m_SearchText = SearchBox.Text == null ? string.Empty : SearchBox.Text.Trim();
            SearchClearButton.Visibility = string.IsNullOrEmpty(SearchBox.Text) ? Visibility.Collapsed : Visibility.Visible;

            if (m_SearchDebounceTimer == null)
            {
                m_SearchDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
                m_SearchDebounceTimer.Tick += (s, args) => { m_SearchDebounceTimer.Stop(); ApplySearchFilter(); };
            }

            // Each keystroke restarts the timer, so typing "cat" quickly filters once, 350 ms
            // after the last letter.
            m_SearchDebounceTimer.Stop();
            // Clear immediately so the list doesn't briefly show stale results
            if (string.IsNullOrEmpty(m_SearchText))
            {
                // Clearing the box removes the filter at once without waiting for the debounce.
                ApplySearchFilter();
                return;
            }
            m_SearchDebounceTimer.Start();
        }

        private void SearchClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box raises TextChanged, which removes the filter, and focus returns to
            // the box.
            SearchBox.Clear();
            SearchBox.Focus();
        }

        /// <summary>
        /// Applies a live filter on the package list based on the search text.
        /// Shows only packages whose subject, tag, or publisher names contain the search text.
        /// </summary>
        private void ApplySearchFilter()
        {
            // Filters the list view in place without rebuilding the bound collection; empty or
            // whitespace search text removes the filter.
            if (PackageListBox == null || PackageListBox.Items == null)
                return;

            if (string.IsNullOrWhiteSpace(m_SearchText))
            {
                if (PackageListBox.Items.Filter != null)
                    PackageListBox.Items.Filter = null;
                return;
            }

            // Matching is a case-insensitive substring test: "Cat" matches a subject "Concatenate"
            // because both become lowercase and "concatenate" contains "cat".
            string search = m_SearchText.ToLowerInvariant();
            PackageListBox.Items.Filter = obj =>
            {
                var pkg = obj as SSPackageListItem;
                // Entries that are not package items always pass, and a package passes if its
                // subject, tag or publisher name contains the text.
                if (pkg == null) return true;
                if (pkg.Subject != null && pkg.Subject.ToLowerInvariant().Contains(search)) return true;
                if (pkg.Tag != null && pkg.Tag.ToLowerInvariant().Contains(search)) return true;
                if (pkg.PublisherName != null && pkg.PublisherName.ToLowerInvariant().Contains(search)) return true;
                return false;
            };
        }

        private void PopupPanel_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus closes the options panel.
            RunAction("hideoptions");
        }

        private void ChannelDropDown_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            RunAction("play");
        }

        private void PackageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMultiSelectPanel();
        }

        private void UpdateMultiSelectPanel()
        {
            if (MultiSelectActionPanel == null || MultiSelectHintPanel == null) return;
            // More than one selected item shows the action panel with the count and tags the list
            // "multi"; zero or one shows the hint panel and tags it "single".
            int count = PackageListBox.SelectedItems.Count;
            ((FrameworkElement)PackageListBox).Tag = count > 1 ? "multi" : "single";
            if (count > 1)
            {
                MultiSelectActionPanel.Visibility = Visibility.Visible;
                MultiSelectHintPanel.Visibility = Visibility.Collapsed;
                txtSelectedCount.Text = count.ToString();
            }
            else
            {
                MultiSelectActionPanel.Visibility = Visibility.Collapsed;
                MultiSelectHintPanel.Visibility = Visibility.Visible;
            }
        }

        private void MultiSelectPlay_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are played in selection order; nothing happens with no selection.
            var selected = PackageListBox.SelectedItems.Cast<SSPackageListItem>().ToList();
            if (selected.Count == 0) return;
            App.PlayPackages(selected);
        }

        private void MultiSelectRemove_Click(object sender, RoutedEventArgs e)
        {
            var selected = PackageListBox.SelectedItems.Cast<SSPackageListItem>().ToList();
            if (selected.Count == 0) return;
            // The prompt uses "veam" for one item and "veams" otherwise, for example "remove 3
            // veams from this channel?".
            if (MessageWindow.ShowMessageWindow($"remove {selected.Count} veam{(selected.Count > 1 ? "s" : "")} from this channel?",
                    "confirm remove", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // The suppression flag is reset in finally, so a failure during the loop does not
            // leave later single removals without a rebuild.
            m_SuppressPackageListRefresh = true;
            try
            {
                foreach (var item in selected)
                    RunAction("removefromchannel", item);
            }
            finally
            {
                m_SuppressPackageListRefresh = false;
            }
            // One rebuild after the batch replaces the per-item rebuilds that were skipped, and
            // the selection panel is updated for the new list.
            PackageListBox.DataContext = FilterPackages();
            UpdateMultiSelectPanel();
        }

        private void MultiSelectAll_Click(object sender, RoutedEventArgs e)
        {
            PackageListBox.SelectAll();
        }

        private void MultiSelectClear_Click(object sender, RoutedEventArgs e)
        {
            PackageListBox.UnselectAll();
        }
    }

}
