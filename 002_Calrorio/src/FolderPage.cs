/*
 * Shows one folder's packages (incoming, outgoing or search results) in a WPF page, switches the
 * list between tile, vertical list, sortable data list and multi-select layouts, and turns pivot
 * and per-item commands into calls on the application's shared services. LoadFolder picks the
 * App-wide manifest for the folder, reads its package list on a worker thread when it isn't cached
 * yet, and binds a subset to PackageListBox.DataContext; FilterCommand and RunCommand later
 * replace that binding with filtered results. The Manifest field is the state most methods check
 * first, returning early or empty while it or its PackageList is still null. Item changes usually
 * follow one order: change the item's flags, notify App.StatusPage, then re-filter or refresh the
 * list and recount FolderStats on a background thread that posts back to the dispatcher. The In,
 * Out and Search pages of App.FoldersPage are instances of this class, and RunCommand often
 * filters or navigates one of those rather than itself.
 */
namespace Calrorio {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Threading.Tasks;
    
    /// <summary>
    /// Interaction logic for FolderPage.xaml
    /// </summary>
    public partial class FolderPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Setup order matters: the selector is attached before any data binds,
        /// UpdatePackageList(false) only queues a list refresh without a stats recount (Manifest is
        /// still null here), and the saved layout is applied last so HandleAction finds the style
        /// resources and the view-mode buttons already built.
        /// </summary>
        public FolderPage() {
            InitializeComponent();
            // The list styles carry no item template: the selector picks each package's tile.
            PackageListBox.ItemTemplateSelector = new FolderItemTemplateSelector();
            UpdatePackageList(false);

            // The stored setting is kept only when it is one of the four modes
            // UpdateSelectedViewIcon knows; anything else, including an unset value or "carousel",
            // falls back to "tiles". For example a stored "carousel" is replaced by "tiles", and
            // HandleAction then saves "tiles" back as the setting.
            string savedMode = App.GetUserSetting("listmode");
            if(savedMode != "tiles" && savedMode != "verticallist" && savedMode != "datalist" && savedMode != "multiselect")
                savedMode = "tiles";
            HandleAction(savedMode);
            UpdateSelectedViewIcon(savedMode);
            _currentListMode = savedMode;
        }

        /// <summary>
        /// Fires after InitializeComponent — all XAML controls are guaranteed non-null here.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Wire up SelectionChanged here rather than in InitializeComponent so that
            // PackageListBox is guaranteed to be initialized before we attach the handler.
            PackageListBox.SelectionChanged += (sender2, e2) => {
                PackageList_SelectionChanged(sender2, e2);
                // Keeps the newly selected item on screen, which also covers selections set from
                // code, such as the neighbour reselected after an archive refresh.
                PackageListBox.ScrollIntoView(PackageListBox.SelectedItem);
            };
        }


        /// <summary>
        /// Set by LoadFolder to the name it was given; null until the first load.
        /// </summary>
        public String FolderName {
            get {
                return m_strFolderName;
            }
        }
        String m_strFolderName;
        
        /// <summary>
        /// Rebound as the list's DataContext when btnCloseFilter_Click clears the filters.
        /// </summary>
        public TelmeTo.SSPackageList UnfilteredPackageList;
        
        /// <summary>
        /// Nullable because a WPF CheckBox reports null in its indeterminate state; the value is
        /// read from the checkbox on each access.
        /// </summary>
        private System.Nullable<bool> UnreadOnlyFilter {
            get {
                return this.chkUnreadOnly.IsChecked;
            }
        }
        
        private System.Nullable<bool> FollowUpFilter {
            get {
                return this.chkFollowUp.IsChecked;
            }
        }
        
        /// <summary>
        /// Fixed at true regardless of any control state.
        /// </summary>
        private System.Nullable<bool> ArchiveFilter {
            get {
                return true;
            }
        }
        
        /// <summary>
        /// The keyword, thread and contact filters are plain fields written by the filter controls'
        /// handlers and reset together by btnCloseFilter_Click; the "All" choices map to an empty
        /// string or null.
        /// </summary>
        string KeywordFilter = "";
        
        string ThreadFilter = "";
        
        Contact ContactFilter;
        
        /// <summary>
        /// Written on the UI thread by UpdateStats' dispatched callback, and NewPackageCount also
        /// by RefreshNewMessages; SetOpeningPivot and RunCommand read NewPackageCount to choose
        /// between the inbox and recent views.
        /// </summary>
        public Stats FolderStats = new Stats();
        
        /// <summary>
        /// The manifest whose PackageList this page shows; chosen by LoadFolderAsync, filled in by
        /// SearchButton_Click when still null, and cleared by ClearFolder. Most public methods log
        /// and return an empty result while it or its PackageList is null.
        /// </summary>
        TelmeTo.SSManifest Manifest;

        /// <summary>
        /// Cached by GetCurrentVertical from the list's template so RestoreVerticalPosition can
        /// scroll it later; null until GetCurrentVertical has found it.
        /// </summary>
        ScrollViewer VerticalScrollBar;

        /// <summary>
        /// One pending delayed refresh shared by btnArchive_Click and the archive commands of
        /// RunCommand; each stops the previous timer before starting a new one, so quick repeated
        /// archives produce a single refresh.
        /// </summary>
        System.Windows.Threading.DispatcherTimer RefreshTimer = null;

        /// <summary>
        /// Last layout applied through the constructor or ChangeListStyleButton_Click; RunCommand's
        /// layout aliases don't update it.
        /// </summary>
        private string _currentListMode = null;
        /// <summary>
        /// Column and direction of the current DataList sort; a repeat click on the same column
        /// flips the direction.
        /// </summary>
        private string _currentSortProperty = null;
        private ListSortDirection _currentSortDirection = ListSortDirection.Ascending;
        
        /// <summary>
        /// Holds the most recently started UpdateStats worker; each call replaces it.
        /// </summary>
        System.Threading.Thread thread;
        
        /// <summary>
        /// Manifest is cleared on the calling thread, while the binding reset is marshalled onto
        /// the UI thread with a synchronous Invoke, so the list is unbound by the time this
        /// returns.
        /// </summary>
        public void ClearFolder() {
            this.Manifest = null;
            // Must be on the UI thread — called from folder-click path while rebinding.
            this.Dispatcher.Invoke(new System.Action(() => {
                this.PackageListBox.DataContext = null;
            }));
        }

        /// <summary>
        /// Delegates to the package list; while the folder is still loading it returns an empty
        /// sequence rather than null, so callers can enumerate the result either way.
        /// GetPackagesFromUser below follows the same pattern.
        /// </summary>
        public IEnumerable<TelmeTo.SSPackageListItem> GetPackagesToUser(String strUserID) {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.GetPackagesToUser: Manifest or PackageList not yet loaded (folder still loading?)");
                return System.Linq.Enumerable.Empty<TelmeTo.SSPackageListItem>();
            }
            return this.Manifest.PackageList.GetPackagesToUser(strUserID);
        }

        public IEnumerable<TelmeTo.SSPackageListItem> GetPackagesFromUser(String strUserID) {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.GetPackagesFromUser: Manifest or PackageList not yet loaded (folder still loading?)");
                return System.Linq.Enumerable.Empty<TelmeTo.SSPackageListItem>();
            }
            return this.Manifest.PackageList.GetPackagesFromUser(strUserID);
        }

        
        /// <summary>
        /// Alias for GetNewItems.
        /// </summary>
        public IEnumerable<TelmeTo.SSPackageListItem> GetUnviewedItems() {
            return GetNewItems();
        }
        
        
        /// <summary>
        /// New items are picked by matching against the current user's NewMessageIds.
        /// </summary>
        public IEnumerable<TelmeTo.SSPackageListItem> GetNewItems() {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.GetNewItems: Manifest or PackageList not yet loaded (folder still loading?)");
                return System.Linq.Enumerable.Empty<TelmeTo.SSPackageListItem>();
            }
            var appUser = App.CurrentUser;
            // ToList copies the user's ids, so the package list works on a snapshot; a missing
            // user or id array becomes an empty list.
            var newMessageIdsFromUser = appUser?.NewMessageIds?.ToList();
            if(newMessageIdsFromUser == null) {
                newMessageIdsFromUser = new List<string>();
            }            
            var newMessageIds = newMessageIdsFromUser;
            return this.Manifest.PackageList.GetNewItems(newMessageIds);
        }
        
        /// <summary>
        /// Resets the title and hides the search panel, then picks the data source by folder name,
        /// ignoring case: "in" and "out" load asynchronously, "search" shows the search panel and
        /// binds every incoming item, and any other name returns without binding or focusing.
        /// Exceptions raised synchronously are shown in a message box.
        /// </summary>
        public void LoadFolder(string strFolderName) {
            try {
                this.m_strFolderName = strFolderName;
                this.Title = strFolderName;
                this.SearchPanel.Visibility = Visibility.Collapsed;

                switch(strFolderName.ToUpper()) {
                    case "IN":
                    case "OUT":
                        // Run deserialization in the background so the folder tile animation
                        // and all other UI transitions aren't blocked by XML parsing.
                        LoadFolderAsync(strFolderName);
                        break;

                    case "SEARCH":
                        this.SearchPanel.Visibility = Visibility.Visible;
                        this.PivotPanel.Visibility = Visibility.Collapsed;
                        this.SearchPanel.Focus();
                        if(App.IncomingManifest.PackageList != null) {
                            this.PackageListBox.DataContext = App.IncomingManifest.PackageList.GetAllItems(0);
                        }
                        break;
                    default:
                        return;
                }
                // When the package list has to be read from disk, LoadFolderAsync returns at its
                // await, so focus moves here before the data is bound.
                this.PackageListBox.Focus();
            } catch(Exception e) {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Already-loaded manifests are reused instantly. Otherwise the XML is read
        /// off the UI thread.
        /// </summary>
        private async void LoadFolderAsync(string strFolderName) {
            // As an async void method its exceptions don't reach LoadFolder's catch; the catch
            // below logs them instead.
            try {
                bool isIn = strFolderName.Equals("IN", StringComparison.OrdinalIgnoreCase);
                // The page shares the App-wide manifest object, so a list loaded here is also seen
                // through App.IncomingManifest or App.OutgoingManifest.
                this.Manifest = isIn ? App.IncomingManifest : App.OutgoingManifest;
                // Reuse needs at least one item: a null or empty list is read from disk again on
                // each load.
                var pl = this.Manifest.PackageList;

                // Reuse already-loaded package list immediately — no disk I/O needed
                if(pl != null && pl.PackageListItems != null && pl.PackageListItems.Count > 0) {
                    App.LogEvent($"FolderPage: LoadFolderAsync reusing already-loaded PackageList for '{strFolderName}' ({pl.PackageListItems.Count} items)");
                } else {
                    // Capture strings on the UI thread so we don't touch WPF objects from the background thread.
                    string strDirectoryPath  = App.GetPackageStoragePath(strFolderName);
                    string currentUserEmail  = App.CurrentUserEmail;
                    string rootContactsPath  = App.GetRootContactsStoragePath();
                    string imagePath         = App.GetImagePath(string.Empty);

                    App.LogEvent($"FolderPage: LoadFolderAsync starting background deserialize for '{strFolderName}'");
                    // The XML read runs on a thread-pool thread and receives only the strings
                    // captured above.
                    pl = await System.Threading.Tasks.Task.Run(() => {
                        return TelmeTo.SSPackageList.ReadPackageListFromXML(currentUserEmail, strDirectoryPath, rootContactsPath, imagePath);
                    });
                    App.LogEvent($"FolderPage: LoadFolderAsync deserialize complete for '{strFolderName}'");
                    this.Manifest.PackageList = pl; // cache it back on the manifest
                }

                // A null result from the read leaves the list's current DataContext untouched.
                if(pl == null) {
                    App.LogEvent($"FolderPage: LoadFolderAsync — no PackageList available for '{strFolderName}', skipping bind");
                    return;
                }

                // Back on the UI thread (async/await resumes on the originating SynchronizationContext)
                // safe to touch WPF objects from here.
                pl.CurrentUserEmail = App.CurrentUserEmail;
                // These are set on every load, reused or freshly read, so the list carries the
                // current user and channel manager.
                pl.ChannelManager   = App.ChannelManager;
                pl.FireLogEvent    += new TelmeTo.SSPackageList.LogEventHandler(this.PackageList_FireLogEvent);

                // The incoming folder opens on its recent items, the outgoing one on all items.
                if(isIn) {
                    this.PackageListBox.DataContext = pl.GetRecentItems(0);
                } else {
                    this.PackageListBox.DataContext = pl.GetAllItems(0);
                }
            } catch(Exception ex) {
                App.LogException(ex, $"LoadFolderAsync({strFolderName})");
            }
        }
        
        /// <summary>
        /// Forwards the package list's log events to the app log; LoadFolderAsync subscribes it.
        /// </summary>
        private void PackageList_FireLogEvent(string strEvent) {
            App.LogEvent(strEvent);
        }
        
        private void DAExpand_Completed(object sender, EventArgs e) {
        }

        /// <summary>
        /// Finds the package before this package in the list.
        /// Returns null if the package is the first.
        /// </summary>
        public TelmeTo.SSPackageListItem GetPreviousPackage(TelmeTo.SSPackageListItem CurrentItem) {
            // The search starts with index at Count, so an item that isn't in the list maps to the
            // last item; with an empty list, or when the item is first, the result is null. Items
            // are compared by reference.
            int index = PackageListBox.Items.Count;
            for (int i = 0; i < PackageListBox.Items.Count; i++) {
                if (PackageListBox.Items[i] == CurrentItem) {
                    index = i;
                    break;
                }
            }

            if (index <= 0)
                return null;

            return PackageListBox.Items[index - 1] as TelmeTo.SSPackageListItem;
        }

        /// <summary>
        /// Finds the package after this package in the list.
        /// Returns null if the package is the last.
        /// </summary>
        public TelmeTo.SSPackageListItem GetNextPackage(TelmeTo.SSPackageListItem CurrentItem) {
            // Starting at -1 means an item that isn't in the list yields the first item (index 0).
            // Example: with three items and CurrentItem at index 2, index becomes 3, which equals
            // Count, so null is returned.
            int index = -1;
            for (int i = 0; i < PackageListBox.Items.Count; i++) {
                if (PackageListBox.Items[i] == CurrentItem) {
                    index = i;
                    break;
                }
            }

            index = index + 1;
            if (index >= PackageListBox.Items.Count)
                return null;

            return PackageListBox.Items[index] as TelmeTo.SSPackageListItem;
        }

        /// <summary>
        /// Returns the last item in the package list, or null if unavailable.
        /// </summary>
        public TelmeTo.SSPackageListItem GetLastPackageListItem() {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.GetLastPackageListItem: PackageList not yet loaded");
                return null;
            }
            return this.Manifest.PackageList.GetLastPackageListItem();
        }
        
        public TelmeTo.SSPackageListItem GetPackageFromID(String strPackageID, String strOwnerID) {
            return null;    
        }
        
        public void AddPackageToList(string strPackageFolderPath) {
            // Dispatch to UI thread — called from RestInBoundManifest sync (background thread)
            // and from PackageReceiver event handlers (potentially background thread),
            // but we touch WPF ItemsSource and RefreshTimer which require the UI thread.
            if(!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new System.Action(() => {
                    AddPackageToList(strPackageFolderPath);
                }));
                return;
            }

            DirectoryInfo di = new DirectoryInfo(strPackageFolderPath);
            // Falls back to the incoming manifest's list when this page has no manifest yet, so
            // packages received before the folder is opened still reach the shared list.
            var pl = this.Manifest?.PackageList ?? App.IncomingManifest?.PackageList;
            if(pl == null) {
                App.LogEvent("FolderPage.AddPackageToList: PackageList not yet loaded, cannot add package");
                return;
            }
            pl.AddDirectoryItem(di);
            // Queues a refresh of the bound view and a stats recount once the directory has been
            // added.
            UpdatePackageList(true);
        }

        /// <summary>
        /// Relies on the ListBox template's first visual child being a Decorator that wraps the
        /// ScrollViewer; before the template is applied there are no children and -1 is returned.
        /// </summary>
        double GetCurrentVertical() {
            if(VisualTreeHelper.GetChildrenCount(PackageListBox) < 1)
                return -1;

            Decorator bd = VisualTreeHelper.GetChild(PackageListBox, 0) as Decorator;
            VerticalScrollBar = bd.Child as ScrollViewer;
            return VerticalScrollBar.VerticalOffset;
        }

        /// <summary>
        /// Offsets below 1, including GetCurrentVertical's -1, are ignored; VerticalScrollBar must
        /// have been set by GetCurrentVertical beforehand.
        /// </summary>
        void RestoreVerticalPosition(double vertical) {
            if(vertical < 1) 
                return;
            VerticalScrollBar.ScrollToVerticalOffset(vertical);
        }

        
        /// <summary>
        /// Toggles the button's item between archived and unarchived. A flagged item can't be
        /// archived until its flag is cleared. Unarchiving notifies the status page and stops any
        /// pending refresh but returns before refreshing the list; archiving refreshes now and
        /// re-filters three seconds later.
        /// </summary>
        public void btnArchive_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem CurrentItem = btn.DataContext as TelmeTo.SSPackageListItem;

            bool bNewArchive = !CurrentItem.Archived;
            if(bNewArchive == true && CurrentItem.FollowUp == true) {
                MessageWindow.ShowMessageWindow("this is flagged and cannot be archived. Remove the flag and try again.", "Cannot archive!", MessageBoxButton.OK);
                return;
            }

            CurrentItem.Archived = bNewArchive;
            App.StatusPage.ProcessPackageFlag(CurrentItem.PackageID);
            // Stopping and dropping the old timer keeps at most one delayed refresh pending.
            if(RefreshTimer != null) {
                RefreshTimer.Stop();
            }
            RefreshTimer = null;

            // Only refresh the folder list when archiving.
            if(!bNewArchive) return;

            RefreshTimer = new System.Windows.Threading.DispatcherTimer();
            RefreshTimer.Interval = new System.TimeSpan(0, 0, 3);
            // After three seconds the current pivot is re-applied through the "refresh" command;
            // the timer stops itself after one tick.
            RefreshTimer.Tick += new System.EventHandler((object sender2, EventArgs e2) => {
                this.FilterCommand("refresh", null);
                RefreshTimer.Stop();
            });
            RefreshTimer.Start();

            this.UpdatePackageList(true);
        }
        
        
        private void FolderList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        }
        
        /// <summary>
        /// The button's Tag names the action; for example a Tag of "mark all viewed" runs
        /// MarkAllViewed and collapses the popup.
        /// </summary>
        public void PopupPanelButton_Click(object sender, RoutedEventArgs e) {
            Button btn = (Button)sender;
            string strAction = btn.Tag.ToString();
            HandleAction(strAction);
        }
        
        /// <summary>
        /// Reads Tag from the clicked button and applies the corresponding list view mode.
        /// Accepted tag values: "tiles", "verticallist", "datalist", "multiselect"
        /// </summary>
        public void ChangeListStyleButton_Click(object sender, RoutedEventArgs e) {
            // The action comes from the button's Tag, falling back to this page's own Content
            // text; the chosen mode is then applied, highlighted and remembered in
            // _currentListMode.
            Button btn = sender as Button;
            if(btn == null) {
                App.LogEvent("DexButton_Click sender is null");
                App.Beep();
            }
            string strAction;
            if(btn.Tag != null)
                strAction = btn.Tag.ToString();
            else if(Content != null)
                strAction = Content.ToString();
            else {
                MessageBox.Show("Empty button action");
                return;
            }
            HandleAction(strAction);
            UpdateSelectedViewIcon(strAction);
            _currentListMode = strAction;
        }

        /// <summary>
        /// Dims non-selected view mode buttons and restores full opacity + white bottom bar
        /// on the active one in the popup menu.
        /// </summary>
        private void UpdateSelectedViewIcon(string activeMode) {
            // Maps each mode string to its popup button; a mode not in this map, such as
            // "carousel", leaves all four buttons dimmed.
            var modeButtons = new Dictionary<string, Button> {
                { "tiles",      TilesViewButton      },
                { "verticallist", ListViewButton     },
                { "datalist",   DataListViewButton   },
                { "multiselect",MultiSelectViewButton }
            };

            foreach(var kvp in modeButtons) {
                bool isActive = kvp.Key == activeMode;
                // Active button: full opacity and a 2-pixel white bottom border; the others drop
                // to 0.4 opacity with no border.
                kvp.Value.Opacity      = isActive ? 1.0 : 0.4;
                kvp.Value.BorderThickness = isActive
                    ? new Thickness(0, 0, 0, 2)
                    : new Thickness(0);
                kvp.Value.BorderBrush  = isActive
                    ? System.Windows.Media.Brushes.White
                    : null;
            }

            // Show / hide the DataList header and push the PackageListBox down to make room
            DataListHeader.Visibility = activeMode == "datalist"
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Only the top margin changes: 34 leaves room for the DataList header, 0 otherwise;
            // left, right and bottom are kept.
            var lbMargin = PackageListBox.Margin;
            PackageListBox.Margin = new Thickness(
                lbMargin.Left,
                activeMode == "datalist" ? 34 : 0,
                lbMargin.Right,
                lbMargin.Bottom);

            // Re-applies the multi-select panels and bottom margin for the current selection after
            // the margin was rebuilt above.
            UpdateMultiSelectPanel();
        }

        /// <summary>
        /// Handles column-header clicks in DataList mode — sorts PackageListBox by the
        /// clicked column and draws a directional arrow on the active column.
        /// </summary>
        private void DataListHeader_Click(object sender, RoutedEventArgs e) {
            // Buttons without a Tag are ignored; the Tag is the property name used as the sort
            // key.
            Button btn = sender as Button;
            if(btn?.Tag == null) return;

            string sortProp = btn.Tag.ToString();

            // Example: a first click on Subject sorts ascending, a second click on Subject
            // descending, then a click on Tag switches to Tag ascending.
            if(_currentSortProperty == sortProp) {
                _currentSortDirection = _currentSortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            } else {
                _currentSortProperty  = sortProp;
                _currentSortDirection = ListSortDirection.Ascending;
            }

            // Sort the owning ICollectionView (not the ItemsControl directly)
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(
                PackageListBox.ItemsSource);
            // Clearing first keeps a single sort key. The default view is null when ItemsSource is
            // null, and sorting is then skipped.
            if(view != null) {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(
                    new SortDescription(sortProp, _currentSortDirection));
            }

            // Update all four header arrow indicators
            string[] cols = { "Subject", "Tag", "PublisherName", "DateCreated" };
            // Arrow TextBlocks are looked up by name as "SortArrow_" plus the column; the sorted
            // column gets ▲ or ▼, the rest are blanked, and names that aren't found are skipped.
            foreach(string col in cols) {
                TextBlock arrow = this.FindName("SortArrow_" + col) as TextBlock;
                if(arrow != null)
                    arrow.Text = col == sortProp
                        ? (_currentSortDirection == ListSortDirection.Ascending ? " ▲" : " ▼")
                        : "";
            }
        }

        /// <summary>
        /// Counts an element as visible when its top-left or bottom-right corner falls inside the
        /// container, so partly scrolled items count. Example: in a container 400 high, an item
        /// spanning 380 to 440 has its top-left inside, so it is visible. A null element, as
        /// returned for an unrealized virtualized item, is not visible.
        /// </summary>
        private static bool IsElementVisible(FrameworkElement element, FrameworkElement container) {
            if(element == null) return false;
            if(!element.IsVisible) return false;
            var bounds = element.TransformToAncestor(container)
                .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            var visibleRect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return visibleRect.Contains(bounds.TopLeft) || visibleRect.Contains(bounds.BottomRight);
        }

        //slow
        //http://www.codeproject.com/Articles/37535/Virtualization-of-the-WPF-ListBox-a-Perspective-an
        private List<object> GetVisibleItemsFromListbox(ListBox listBox) {
            // Walks items in order and stops at the first hidden item after a visible run, so the
            // result is the contiguous visible block; hidden items before it are passed over.
            // Visibility is measured against ListGrid, while containers come from the listBox
            // argument.
            FrameworkElement container = ListGrid;
            List<object> visibleItems = new List<object>();
            foreach(object item in PackageListBox.Items) {
                ListBoxItem listBoxItemContainer = listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if(IsElementVisible(listBoxItemContainer, container)) {
                    visibleItems.Add(item);
                } else if(visibleItems.Any()) {
                    break;
                }
            }
            return visibleItems;
        }

        /// <summary>
        /// Remembers an item to bring back after a style change, applies the action, then reselects
        /// and centres that item. The popup actions (mark all viewed, clear all queued, clear all
        /// flags) close the popup and return early, as does carousel; layout modes are saved as the
        /// listmode setting.
        /// </summary>
        private void HandleAction(string strAction) {
            try {
                // Grab anything selected, same thing with visible
                object o = this.PackageListBox.SelectedItem;
                // The loop leaves o on the last visible item; the selected item survives only when
                // nothing is visible.
                foreach(object oItem in GetVisibleItemsFromListbox(this.PackageListBox)) {
                    o = oItem;
                }

                switch(strAction) {

                    case "mark all viewed":
                        MarkAllViewed();
                        this.PopupPanel.Visibility = Visibility.Collapsed;
                        return;

                    case "clear all queued":
                        ClearAllQueued();
                        this.PopupPanel.Visibility = Visibility.Collapsed;
                        return;

                    case "clear all flags":
                        MessageWindow.ShowMessageWindow("not implemented yet");
                        this.PopupPanel.Visibility = Visibility.Collapsed;
                        return;

                    // Carousel returns before the reselect step below.
                    case "carousel":
                        SetCarouselMode();
                        App.SaveUserSetting("listmode", strAction);
                        return;

                    case "tiles":
                        this.txtTilesNotReady.Visibility = Visibility.Collapsed;
                        this.PackageListBox.Style = (System.Windows.Style)this.FindResource("VeamTileFolderListStyle");
                        App.SaveUserSetting("listmode", strAction);
                        break;

                    case "verticallist":
                        this.PackageListBox.Style = (System.Windows.Style)this.FindResource("VerticalListStyle");
                        App.SaveUserSetting("listmode", strAction);
                        break;

                    case "datalist":
                        this.PackageListBox.Style = (System.Windows.Style)this.FindResource("DataListStyle");
                        App.SaveUserSetting("listmode", strAction);
                        break;

                    case "multiselect":
                        this.PackageListBox.Style = (System.Windows.Style)this.FindResource("MultiSelectListStyle");
                        App.SaveUserSetting("listmode", strAction);
                        break;

                    // These two actions are accepted without doing anything.
                    case "popupoptions":
                        break;

                    case "closepopupoptions":
                        break;

                    // An unknown action shows a message and still reaches the reselect step.
                    default:
                        MessageBox.Show("unhandled :" + strAction);
                        break;
                }

                // The remembered item is reselected and centred after the style change.
                if(o != null) {
                    this.PackageListBox.SelectedItem = o;
                    this.PackageListBox.ScrollToCenterOfView(o);
                }
           } catch(Exception ex) {
                // Errors are logged and shown with the full exception text instead of being
                // rethrown.
                App.LogException(ex, null);
                MessageWindow.ShowMessageWindow("Error in FolderPage::HandleAction", ex.ToString());
            }
        }
        
        /// <summary>
        /// FindResource throws if the storyboard key is missing; a given target is set before Begin
        /// so the animation acts on that element.
        /// </summary>
        private void StartStoryBoard(string strStoryBoard, DependencyObject target = null) {
            Storyboard stryBrd = this.FindResource(strStoryBoard) as Storyboard;
            if(target != null) {
                Storyboard.SetTarget(stryBrd, target);
            }
            stryBrd.Begin();
        }

        /// <summary>
        /// Starts a process on the item's local storage path; the sender must be a button whose
        /// DataContext is a package item.
        /// </summary>
        public void btnViewDir_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;            
            TelmeTo.SSPackageListItem obj = btn.DataContext as TelmeTo.SSPackageListItem;
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo = new System.Diagnostics.ProcessStartInfo(obj.LocalStoragePath);
            proc.Start();
        }

        /// <summary>
        /// Mirrors the ListBox selection onto each item's Selected flag and logs each added item.
        /// The first added or removed entry that isn't a package item ends the handler, so later
        /// entries and the panel update are skipped.
        /// </summary>
        private void PackageList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            for(int i = 0; i < e.AddedItems.Count; i++) {
                TelmeTo.SSPackageListItem Item = e.AddedItems[i] as TelmeTo.SSPackageListItem;
                if(Item == null) {
                    return;
                }
                Item.Selected = true;
                App.LogActivity("Package: selected — " + Item.Subject + " (ID=" + Item.ID + ")");
            }

            for(int i = 0; i < e.RemovedItems.Count; i++) {
                TelmeTo.SSPackageListItem Item = e.RemovedItems[i] as TelmeTo.SSPackageListItem;
                if(Item == null) {
                    return;
                }
                Item.Selected = false;
            }

            UpdateMultiSelectPanel();
        }

        /// <summary>
        /// The bottom margin follows which bar is shown: 64 with the action panel and its count
        /// (for example "3"), 48 with the hint panel when nothing is selected.
        /// </summary>
        private void UpdateMultiSelectPanel() {
            int selected = PackageListBox.SelectedItems.Count;
            if(selected > 0) {
                MultiSelectActionPanel.Visibility = Visibility.Visible;
                MultiSelectHintPanel.Visibility = Visibility.Collapsed;
                txtSelectedCount.Text = selected.ToString();
                var m = PackageListBox.Margin;
                PackageListBox.Margin = new Thickness(m.Left, m.Top, m.Right, 64);
            } else {
                MultiSelectActionPanel.Visibility = Visibility.Collapsed;
                MultiSelectHintPanel.Visibility = Visibility.Visible;
                var m = PackageListBox.Margin;
                PackageListBox.Margin = new Thickness(m.Left, m.Top, m.Right, 48);
            }
        }

        /// <summary>
        /// One item goes through PlayPackage so email items reach the mail view; several items go
        /// to App.PlayPackages together.
        /// </summary>
        private void MultiSelectPlay_Click(object sender, RoutedEventArgs e) {
            var selected = PackageListBox.SelectedItems
                .Cast<TelmeTo.SSPackageListItem>()
                .ToList();
            if(selected.Count == 0) return;
            if(selected.Count == 1) {
                PlayPackage(selected[0]);
            } else {
                App.PlayPackages(selected);
            }
        }

        private void MultiSelectRemove_Click(object sender, RoutedEventArgs e) {
            var selected = PackageListBox.SelectedItems
                .Cast<TelmeTo.SSPackageListItem>()
                .ToList();
            if(selected.Count == 0) return;
            // Example: two selected items ask "Remove 2 selected packages?"; a single item drops
            // the trailing s.
            var result = MessageBox.Show(
                $"Remove {selected.Count} selected package{(selected.Count > 1 ? "s" : "")}?",
                "Confirm Remove", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if(result != MessageBoxResult.Yes) return;
            foreach(var item in selected)
                RunCommand("archive", item);
            // Each archive command stops the previous RefreshTimer, so only the last item's
            // delayed refresh runs; flagged items are refused one by one with a message.
            UpdateMultiSelectPanel();
        }

        private void MultiSelectAll_Click(object sender, RoutedEventArgs e) {
            PackageListBox.SelectAll();
        }

        private void MultiSelectClear_Click(object sender, RoutedEventArgs e) {
            PackageListBox.UnselectAll();
        }

        /// <summary>
        /// Carousel reuses SetTileMode with bTile false, which selects the virtualizing carousel
        /// style.
        /// </summary>
        void SetCarouselMode() {
            SetTileMode(bTile: false);
        }
        
        void SetTileMode(bool bTile = true) {
            this.txtTilesNotReady.Visibility = Visibility.Collapsed;

            if(bTile) {
                this.PackageListBox.Style = (System.Windows.Style)this.FindResource("VeamVirtualizingTilePanelStyle");
            } else {
                this.PackageListBox.Style = (System.Windows.Style)this.FindResource("VeamVirtualizingCarouselStyle");
            }
        }

        /// <summary>
        /// Pending items come from this page's list, but each cancellation goes through
        /// App.IncomingManifest, with DownloadApproved cleared first.
        /// </summary>
        public void CancelAllIncoming() {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.CancelAllIncoming: PackageList not yet loaded");
                return;
            }
            var packageList = this.Manifest.PackageList.GetPendingItems();
            foreach(TelmeTo.SSPackageListItem item in packageList) {
                item.DownloadApproved = false;
                App.IncomingManifest.CancelDownload(item);
            }
        }

        /// <summary>
        /// Unqueues every queued item, unticks the cached-only box and re-filters with
        /// FoldersPage.CurrentFolder, which FilterCommand records as the last pivot, then recounts
        /// stats.
        /// </summary>
        public void ClearAllQueued() {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.ClearAllQueued: PackageList not yet loaded");
                return;
            }
            var pl = this.Manifest.PackageList.GetQueuedItems();
            foreach(TelmeTo.SSPackageListItem item in pl) {
                item.Queued = false;
            }
                this.chkOnlyShowCachedItems.IsChecked = false;
                this.FilterCommand(App.FoldersPage.CurrentFolder) ;
            UpdateStats();
        }

        /// <summary>
        /// Marks each unviewed item read, reports its flags to the status page, unticks show-viewed
        /// and re-runs the current pivot.
        /// </summary>
        public void MarkAllViewed() {
            if(this.Manifest?.PackageList == null) {
                App.LogEvent("FolderPage.MarkAllViewed: PackageList not yet loaded");
                return;
            }
            var pl = this.Manifest.PackageList.GetUnviewedItems();
            foreach(TelmeTo.SSPackageListItem item in pl) {
                item.Read = true;
                App.StatusPage.ProcessPackageFlag(item.PackageID);
            }
                this.chkShowViewedItems.IsChecked = false;
                this.FilterCommand(App.FoldersPage.CurrentFolder) ;
            UpdateStats();
        }

        /// <summary>
        /// Mark-new and mark-read change only Read; "refresh" re-applies the current pivot without
        /// changing it. Unlike RunCommand's marknew and markread, these don't update the user's
        /// NewMessageIds.
        /// </summary>
        public void btnMarkNew_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;

            TelmeTo.SSPackageListItem CurrentItem = btn.DataContext as TelmeTo.SSPackageListItem;
            CurrentItem.Read = false;
            App.StatusPage.ProcessPackageFlag(CurrentItem.PackageID);
            FilterCommand("refresh");
            UpdateStats();
        }
        
        public void btnMarkRead_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;

            TelmeTo.SSPackageListItem CurrentItem = btn.DataContext as TelmeTo.SSPackageListItem;
            CurrentItem.Read = true;
            App.StatusPage.ProcessPackageFlag(CurrentItem.PackageID);
            FilterCommand("refresh");
            UpdateStats();
        }
        
        /// <summary>
        /// Queues the refresh at Normal priority on the list's dispatcher, so callers on any thread
        /// can use it; the refresh itself runs later on the UI thread. The try covers only the
        /// queuing, not exceptions inside the queued action.
        /// </summary>
        public void UpdatePackageList(bool bUpdateStats = true) {
            try {
                Action ThreadMethod = () => {
                    this.PackageListBox.Items.Refresh();
                    if(bUpdateStats) {
                        UpdateStats();
                    }
                };
                this.PackageListBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ThreadMethod);
            } catch(Exception e) {
                App.LogException(e, "UpdatePackageList");
            }
        }
        
        /// <summary>
        /// Finds the displayed item with the same ID and copies the download percentage; false
        /// means the package isn't in the current view.
        /// </summary>
        public bool UpdatePackage(TelmeTo.SSPackage package) {
            foreach(TelmeTo.SSPackageListItem item in this.PackageListBox.Items) {
                if(item.ID == package.ID) {
                    item.PercentComplete = package.PercentComplete;
                    return true;
                }
            }
            return false;
        }
        
        public Boolean UpdatePackageFlags(string strPackageID, string strFlags) {
            throw new Exception("not implemented yet");
        }

        /// <summary>
        /// Reads the counts on a new thread and posts them back to the UI at Background priority.
        /// Nothing happens without a current user, or on the worker without a loaded list. The UI
        /// callback updates FolderStats, the count label and the pivot's viewed filter, then the
        /// welcome page.
        /// </summary>
        public void UpdateStats()
        {
            App.LogEvent("FolderPage: UpdateStats : " + m_strFolderName);
            if (App.CurrentUser == null)
            {
                return;
            }

            try
            {
                thread = new System.Threading.Thread(() =>
                 {
                     int totalCount, newCount, localCount, followUpCount, unarchivedCount, personalCount, queuedCount;
                     // The check is repeated inside the try with a captured reference, since
                     // Manifest can be cleared from another thread between reads.
                     if (this.Manifest == null || this.Manifest.PackageList == null)
                         return;

                     try
                     {
                         var pl = this.Manifest?.PackageList;
                         if(pl == null) return;
                         totalCount = pl.TotalPackageCount;
                         newCount = pl.UnviewedPackageCount;
                         localCount = pl.LocalPackageCount;
                         followUpCount = pl.FollowUpPackageCount;
                         unarchivedCount = pl.UnarchivedPackageCount;
                         personalCount = pl.PersonalItemCount;
                         queuedCount = pl.QueuedPackageCount;
                     }
                     catch (Exception ex)
                     {
                         App.LogException(ex, null);
                         return;
                     }

                     if(this.Dispatcher == null) {
                         // App is shutting down — nothing to update.
                         return;
                     }
                     // Counts were copied into locals on the worker, so the UI callback only
                     // assigns them.
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                     {
                        try
                        {
                            FolderStats.TotalPackageCount    = totalCount;
                            FolderStats.NewPackageCount      = newCount;
                            FolderStats.LocalPackageCount    = localCount;
                            FolderStats.FollowUpPackageCount = followUpCount;
                            FolderStats.UnarchivedPackageCount = unarchivedCount;
                            FolderStats.PersonalItemCount    = personalCount;
                            FolderStats.QueuedPackageCount   = queuedCount;

                         // The strip menu's unviewed label is reset to "-" on every stats update.
                         if(App.MainAppWindow?.StripMenu?.txtUnviewedPackages != null) {
                             App.MainAppWindow.StripMenu.txtUnviewedPackages.Text = "-";
                         }

                         // Returning here also skips the welcome-page update below.
                         if(this.Manifest == null || this.Manifest.PackageList == null) {
                             if(this.Manifest == null)
                                 App.LogEvent("Manifest null in UpdateStats... do we care?");
                             return;
                         }

                         // The label uses LocalPackageCount read again on the UI thread, not the
                         // worker's copy. Example: 12 local packages show "All  [12]".
                         UpdatePackageCount(Manifest.PackageList.LocalPackageCount);
                         // Any unviewed package turns on the pivot's viewed filter; zero turns it
                         // off.
                         if(FolderStats.NewPackageCount > 0) {
                             this.Pivot.FilterViewed = true;
                         } else {
                             this.Pivot.FilterViewed = false;
                         }

                     }
                     catch (Exception ex) { App.LogException(ex, " UpdateStats"); }
                     // Runs after the catch, so the welcome page is updated even when the
                     // assignments above threw.
                     if (App.WelcomePage != null)
                     {
                         App.WelcomePage.UpdateUserInfo();
                     }
                  }));
                 });

                // A new Thread is a foreground thread by default, so a long count can keep the
                // process alive until it ends.
                thread.Start();
            }
            catch (Exception e)
            {
                App.LogException(e, "UpdateStats2");
            }
        }

        /// <summary>
        /// Writes the same count to the checkbox Tag and the status text, marshalling with a
        /// synchronous Invoke when called off the UI thread.
        /// </summary>
        void UpdatePackageCount(int nPackageCount)
        {
            if(!this.txtFilterStatus.Dispatcher.CheckAccess()) {
                this.txtFilterStatus.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                    this.chkUnreadOnly.Tag = "Show All  [" + nPackageCount.ToString() + "]";
                    this.txtFilterStatus.Text = "All  [" + nPackageCount.ToString() + "]";
                }));
            } else {
                this.chkUnreadOnly.Tag = "Show All  [" + nPackageCount.ToString() + "]";
                this.txtFilterStatus.Text = "All  [" + nPackageCount.ToString() + "]";
            }
        }

        /// <summary>
        /// Opens the item's package log entries in the log viewer; the sender's DataContext must be
        /// a package item. btnViewLog_Click does the same.
        /// </summary>
        private void btnStats_Click(object sender, RoutedEventArgs e)
        {
            ViewLogPage l = new ViewLogPage((((Button)sender).DataContext as TelmeTo.SSPackageListItem).PackageLogFile.GetLogEntries());
            App.MainAppWindow.FrameNavigate(l, true);
        }

        private void btnViewLog_Click(object sender, RoutedEventArgs e) {
            ViewLogPage l = new ViewLogPage((((Button)sender).DataContext as TelmeTo.SSPackageListItem).PackageLogFile.GetLogEntries());
            App.MainAppWindow.FrameNavigate(l, true);
        }

        /// <summary>
        /// File-tree handlers: log entries open in the log viewer, and incoming or outgoing actions
        /// pass to the status page with the package id.
        /// </summary>
        void FileTree_FileLogButtonClicked(List<string> LogEntries) {
            ViewLogPage l = new ViewLogPage(LogEntries);
            App.MainAppWindow.FrameNavigate(l, true);
        }

        void OutgoingFileTree_ActionRequested(string strAction, string strID) {
            App.StatusPage.UpdateOutgoingPackage(strAction, strID);
        }

        void IncomingFileTree_ActionRequested(string strAction, string strID) {
            App.StatusPage.UpdateIncomingPackage(strAction, strID);
        }
        
        private void StartPlayer() {
        }
        
        private void PausePlayer() {
        }
        
        private void ResetPlayer() {
        }
        
        MediaElement Player;
        
        /// <summary>
        /// Keeps the last loaded media element as Player for the play and pause buttons; Play
        /// followed by Pause opens the media and leaves it paused.
        /// </summary>
        private void MediaElement_Loaded(object sender, RoutedEventArgs e) {
            Player = sender as MediaElement;
            Player.Play();
            Player.Pause();
            Image_Loaded(sender, e);
        }
        
        /// <summary>
        /// Opens a fixed web page through Process.Start and closes the Process handle without
        /// waiting on it.
        /// </summary>
        private void btnAPI_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("http://www.esri.com/software/mapping_for_everyone/api/index.html?utm_campaign=codeprojectenewstext-developer&utm_medium=enewstext&utm_source=codeproject&utm_content=developer");
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = psi;
            p.Start();
            p.Close(); 
        }
        
        /// <summary>
        /// Command relays: each forwards to the matching button handler with e.OriginalSource as
        /// sender, so the handler reads the package item from the DataContext of the element that
        /// raised the command.
        /// </summary>
        private void Log(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnViewLog_Click(e.OriginalSource, e);
        }
        
        private void Stats(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnStats_Click(e.OriginalSource, e);
        }
        
        /// <summary>
        /// Turns the item's subject into a thread name with MassageThreadString and selects the
        /// matching entry in the thread combo; with no match nothing changes, and a source without
        /// a package item beeps.
        /// </summary>
        private void OpenThread(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            var O = (e.OriginalSource as FrameworkElement).DataContext as TelmeTo.SSPackageListItem;
            if(O == null) {
                App.Beep();
                return;
            }

            var strThread = TelmeTo.SSPackageList.MassageThreadString(O.Subject);
            foreach(string s in this.ThreadFilterCombo.Items) {
                if(s == strThread) {
                    this.ThreadFilterCombo.SelectedItem = s;
                    // The drop-down handler is called directly to apply the selection: it clears
                    // the other filters and stores the thread filter.
                    ThreadFilterCombo_DropDownClosed(null, null);
                    return;
                }
            }
        }
        
        private void MarkNew(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnMarkNew_Click(e.OriginalSource, e);
        }
        
        private void Forward(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnForward_Click(e.OriginalSource, e);
        }
        
        private void Folder(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnViewDir_Click(e.OriginalSource, e);
        }
        
        private void Archive(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnArchive_Click(e.OriginalSource, e);
        }
        
        private void Respond(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnRespond_Click(e.OriginalSource, e);
        }
        
        private void Open(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnOpen_Click(e.OriginalSource, e);
        }
        
        private void ClearFollowUp(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnClearFollowup_Click(e.OriginalSource, e);
        }
        
        private void FollowUp(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnFollowup_Click(e.OriginalSource, e);
        }
        
        private void MarkRead(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnMarkRead_Click(e.OriginalSource, e);
        }
        
        /// <summary>
        /// Builds a query address from the owner id and package id and opens it; when the
        /// DataContext isn't a list item it is read as a service package, whose ID stands where
        /// PackageID would.
        /// </summary>
        private void ViewOnline(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            String strURL;
            Button btn = e.OriginalSource as Button;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            strURL = "http://portal.example/item?ownerid=";
            if(pli != null) {
                strURL += pli.OwnerID;
                strURL += "&packageid=";
                strURL += pli.PackageID;
            } else {
                TelmeTo.ServiceReference.TelmeToPackage p = btn.DataContext as TelmeTo.ServiceReference.TelmeToPackage;
                strURL += p.OwnerID;
                strURL += "&packageid=";
                strURL += p.ID;
            }
            var proc = new System.Diagnostics.Process();
            proc.StartInfo = new System.Diagnostics.ProcessStartInfo(strURL);
            proc.Start();
        }        
        
        /// <summary>
        /// The relay passes its own sender; the handler reads the button from e.OriginalSource
        /// instead.
        /// </summary>
        public void CancelDownload(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnCancelDownload_Click(sender, e);
        }        
        /// <summary>
        /// The DataContext may be a list item or a full package; whichever matches is cancelled
        /// through the incoming manifest before the list refresh.
        /// </summary>
        public void btnCancelDownload_Click(object sender, RoutedEventArgs e) {
            Button btn = e.OriginalSource as Button;

            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            if(pli != null) {
                App.IncomingManifest.CancelDownload(pli);
            }

            TelmeTo.SSPackage p = btn.DataContext as TelmeTo.SSPackage;
            if(p != null) {
                App.IncomingManifest.CancelDownload(p);
            }
            UpdatePackageList(true);
        }
        
        public void DownloadNow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.btnDownloadNow_Click(sender, e);
        }        
        /// <summary>
        /// The button turns lime and is disabled first, so it can't be clicked again while the
        /// download is set up. For a list item the download starts, the item is added to the
        /// inbound manifest and the manifest synchronizes.
        /// </summary>
        public void btnDownloadNow_Click(object sender, RoutedEventArgs e) {
            Button btn = e.OriginalSource as Button;
            btn.Background = System.Windows.Media.Brushes.Lime;
            btn.IsEnabled = false;

            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            if(pli != null) {
                pli.StartDownload();
                App.IncomingManifest.AddInboundPackage(pli, true);
                App.IncomingManifest.Synchronize();

                UpdatePackageList(true);
            }
        }
        
        /// <summary>
        /// Every command bound here is enabled, and the query stops here instead of routing further
        /// up the tree.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.ContinueRouting = false;
        }
        
        /// <summary>
        /// Reply, reply-all, forward and respond differ in the mode string passed to
        /// NewResponsePackage; forward and respond first update the item's folder, and respond also
        /// marks the item read.
        /// </summary>
        public void btnReply_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            App.MainAppWindow.NewResponsePackage(pli, "Reply");
        }
        
        public void btnReplyAll_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            App.MainAppWindow.NewResponsePackage(pli, "ReplyAll");
        }
        
        public void btnForward_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            App.FoldersPage.UpdateFolderForItem(pli);
            App.MainAppWindow.NewResponsePackage(pli, "Forward");
        }        

        public void btnRespond_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;
            pli.Read = true;
            App.FoldersPage.UpdateFolderForItem(pli);
            
            App.MainAppWindow.NewResponsePackage(pli, "Respond");
        }
        
        /// <summary>
        /// Player is set by MediaElement_Loaded; play and pause act on the last element loaded.
        /// </summary>
        public void btnPlay_Click(object sender, RoutedEventArgs e) {           
                       Player.Play();
        }

        public void btnPause_Click(object sender, RoutedEventArgs e) {
            Player.Pause();
        }
        
        /// <summary>
        /// At the end the position returns to the start and playback stays paused, ready to replay.
        /// </summary>
        private void Player_MediaEnded(object sender, RoutedEventArgs e) {
            Player.Position = new System.TimeSpan(0, 0, 0);
            Player.Pause();
        }
        
        /// <summary>
        /// Uses FrameworkElement so any element bound to a package item can open it; any other
        /// DataContext does nothing. After playing, stats are recounted and the pivot highlight is
        /// cleared.
        /// </summary>
        public void btnOpen_Click(object sender, RoutedEventArgs e) {
            FrameworkElement btn = sender as FrameworkElement;
            TelmeTo.SSPackageListItem pli = btn.DataContext as TelmeTo.SSPackageListItem;

            if(pli == null) {
                return;
            }

            this.PlayPackage(pli);
            this.UpdateStats();
            this.Pivot.SetCommand(string.Empty);
        }

        /// <summary>
        /// Marks the item read and selects it, then routes by AccountName: a value containing "@"
        /// opens the email page and views the message in the account with that address, matched
        /// ignoring case; anything else goes to App.PlayPackage.
        /// </summary>
        private void PlayPackage(TelmeTo.SSPackageListItem item) {
            item.Read = true;
            this.PackageListBox.SelectedItem = item;
            if(item.AccountName != null && item.AccountName.Contains("@")) {
                App.LogEvent("FolderPage.PlayPackage: Email package detected, routing to email window. Subject='" + item.Subject + "', AccountName='" + item.AccountName + "'");
                App.ShowEmailPage("email");
                // Without an email master page only the page switch above happens; an unknown
                // account is logged.
                if(App.EmailMasterPage != null) {
                    var accounts = EmailLibrary.EmailMasterPage.AccountsPage?.Accounts;
                    var account = accounts?.FirstOrDefault(a => string.Equals(a.Email, item.AccountName, StringComparison.OrdinalIgnoreCase));
                    if(account != null) {
                        EmailLibrary.EmailMasterPage.CurrentAccountPage = EmailLibrary.EmailMasterPage.AccountsPage.GetAccountPage(account);
                        EmailLibrary.EmailMasterPage.CurrentAccountPage?.ViewMessage(item, EmailLibrary.MessageViewerPage.SlideDirection.None);
                    } else {
                        App.LogEvent($"FolderPage.PlayPackage: Could not find email account for AccountName='{item.AccountName}'");
                    }
                }
            } else {
                App.PlayPackage(item);
            }
        }
        
        /// <summary>
        /// A DataContext that isn't a package item becomes null, which RunCommand's item overload
        /// treats as a plain pivot command.
        /// </summary>
        public void VeamlistTemplate_OverlayEvent(string strEvent, object DataContext) {
            TelmeTo.SSPackageListItem pli = DataContext as TelmeTo.SSPackageListItem;
            RunCommand(strEvent, pli);
        }
        
        private void Image_Loaded(object sender, RoutedEventArgs e) {           
        }
        
        private void NotImplementedYet(object sender, EventArgs e) {
            MessageWindow.ShowMessageWindow("Not implemented");
        }
        
        /// <summary>
        /// Hover preview state: the control under the mouse, its contact, and a one-second delay
        /// timer.
        /// </summary>
        Control MouseOverControl;
        
        Contact MouseOverContact;
        
        System.Windows.Threading.DispatcherTimer MouseOverTimer = new System.Windows.Threading.DispatcherTimer();
        
        /// <summary>
        /// A click shows the preview at once without waiting for the timer.
        /// </summary>
        private void ContactButton_Click(object sender, RoutedEventArgs e) {
            this.MouseOverControl = sender as Control;
            MouseOverTimer_Tick(sender, e);
        }
        
        /// <summary>
        /// Each enter adds the tick handler and starts a one-second timer; leaving before it fires
        /// stops it and removes the handler, so the preview shows only after a full second of
        /// hovering.
        /// </summary>
        private void ContactButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            this.MouseOverControl = (Control)sender;
            this.MouseOverTimer.Tick += new EventHandler(MouseOverTimer_Tick);
            this.MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            this.MouseOverTimer.Start();
        }
        
        /// <summary>
        /// Stops the timer first so each hover shows the preview once; a DataContext that isn't a
        /// Contact hands null to the preview.
        /// </summary>
        private void MouseOverTimer_Tick(object sender, EventArgs e) {
            this.MouseOverTimer.Stop();
            this.MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(this.MouseOverContact, this.MouseOverControl);
        }
        
        private void ContactButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.MouseOverTimer.Stop();
            // Removing with a new delegate works because delegates to the same method on the same
            // instance compare equal.
            this.MouseOverTimer.Tick -= new EventHandler(MouseOverTimer_Tick);
        }
        
        private void SenderFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }
        
        /// <summary>
        /// Index 0 is the combo's first entry; Handled stops the click from bubbling to parent
        /// elements.
        /// </summary>
        private void btnRemoveContactFilter_Click(object sender, RoutedEventArgs e) {
            this.SenderFilterCombo.SelectedIndex = 0;
            e.Handled = true;
        }
        
        /// <summary>
        /// Flag changes recount stats and, when the flagged pivot is showing, re-filter it so the
        /// item leaves or joins the list; the status page is notified last. btnFollowup_Click below
        /// does the same with the flag set.
        /// </summary>
        public void btnClearFollowup_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pl = btn.DataContext as TelmeTo.SSPackageListItem;
            pl.FollowUp = false;
            UpdateStats();
            if(App.FoldersPage.CurrentFolder == "flagged") {
                FilterCommand("flagged");
            }
            App.StatusPage.ProcessPackageFlag(pl.PackageID) ;
        }
        
        public void btnFollowup_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            TelmeTo.SSPackageListItem pl = btn.DataContext as TelmeTo.SSPackageListItem;
            pl.FollowUp = true;
            UpdateStats();
            if(App.FoldersPage.CurrentFolder == "flagged") {
                FilterCommand("flagged");
            }
            App.StatusPage.ProcessPackageFlag(pl.PackageID) ;
        }
        
        private void chkUnreadOnly_Click(object sender, RoutedEventArgs e) {
        }
        
        /// <summary>
        /// Clears every filter control and field and rebinds the unfiltered list. It ignores its
        /// arguments, so RunCommand and FiltersButton_Click call it with nulls.
        /// </summary>
        private void btnCloseFilter_Click(object sender, RoutedEventArgs e) {
            chkUnreadOnly.IsChecked = false;
            ResetKeywordTimer(true);
            ThreadFilterCombo.SelectedIndex = 0;
            SenderFilterCombo.SelectedIndex = 0;
            this.ContactFilter = null;
            this.ThreadFilter = null;
            KeywordFilter = ThreadFilter = "";
            this.PackageListBox.DataContext = this.UnfilteredPackageList;
        }
        
        /// <summary>
        /// Debounce timer for keyword typing; null when no keyword change is pending.
        /// </summary>
        System.Windows.Threading.DispatcherTimer KeywordsChangedTimer = null;
        
        /// <summary>
        /// Stops and drops any pending keyword timer and turns the box back to white. Clearing the
        /// text raises TextChanged, which starts a new timer, and the lines below stop that one
        /// too.
        /// </summary>
        private void ResetKeywordTimer(bool bClearTextBox = false) {
            if(bClearTextBox) {
                this.txtKeywords.Text = "";                
            }
            if(this.KeywordsChangedTimer != null) {
                this.KeywordsChangedTimer.Stop();
                this.KeywordsChangedTimer = null;
            }
            this.txtKeywords.Background = System.Windows.Media.Brushes.White;
        }
        
        /// <summary>
        /// Every keystroke restarts a one-second timer and shows yellow while a change is pending.
        /// Example: typing "abc" quickly restarts the timer three times; one second after the last
        /// key the tick stores "abc".
        /// </summary>
        private void txtKeywords_TextChanged(object sender, TextChangedEventArgs e) {
            this.ResetKeywordTimer();
            this.txtKeywords.Background = System.Windows.Media.Brushes.Yellow;

            this.KeywordsChangedTimer = new System.Windows.Threading.DispatcherTimer();
            this.KeywordsChangedTimer.Tick += new EventHandler(SearchTextChangedTimer_Tick);
            this.KeywordsChangedTimer.Interval = new TimeSpan(0, 0, 1);
            this.KeywordsChangedTimer.Start();
        }
        
        /// <summary>
        /// wait until the user stops typing keywords before applying the filter
        /// </summary>
        private void SearchTextChangedTimer_Tick(object sender, EventArgs e) {
            // Applying keywords clears the thread filter and resets the thread combo to its first
            // entry.
            this.ResetKeywordTimer();
            ThreadFilter = null;
            ThreadFilterCombo.SelectedIndex = 0;
            KeywordFilter = txtKeywords.Text;
        }
        
        /// <summary>
        /// Picking a sender clears the thread filter; a contact named "All" clears the sender
        /// filter, and a selection that isn't a contact does nothing.
        /// </summary>
        private void SenderFilterCombo_DropDownClosed(object sender, EventArgs e) {
            var C = this.SenderFilterCombo.SelectedItem as Contact;
            if(C == null) {
                return;
            }
            ThreadFilter = null;
            ThreadFilterCombo.SelectedIndex = 0;
            if(C.Name == "All") {
                ContactFilter = null;
                return;
            }
            ContactFilter = C; 
        }
        
        /// <summary>
        /// A thread choice clears the keywords, the unread checkbox and the sender filter before
        /// storing the thread; "All" sets an empty thread filter.
        /// </summary>
        private void ThreadFilterCombo_DropDownClosed(object sender, EventArgs e) {
            if(ThreadFilterCombo.SelectedItem == null) {
                return;
            }
            string strItem = ThreadFilterCombo.SelectedItem.ToString();

            ResetKeywordTimer(true);
            this.chkUnreadOnly.IsChecked = false;
            this.ContactFilter = null;
            this.SenderFilterCombo.SelectedIndex = 0;
            if(strItem == "All") {
                this.ThreadFilter = "";
                return;
            }
            ThreadFilter = strItem;
        }

        /// <summary>
        /// if there isn't anything new to see, then just show all recent items
        /// </summary>
        public void SetOpeningPivot() {
            // Uses the incoming page's stats whichever page this is: zero or fewer new packages
            // opens "recent", otherwise "inbox".
            if(App.FoldersPage.InFolderPage.FolderStats.NewPackageCount <= 0) {
                this.RunCommand("recent");
            } else {
                this.RunCommand("inbox");
            }
        }
        
        /// <summary>
        /// Last pivot command other than "refresh"; FilterCommand("refresh") re-runs it.
        /// </summary>
        string m_strCurrentCommand;
        
        public void PivotSelector_TextBlockClick(PackagesPivotSelector pivot, string strCommand) {
            this.RunCommand(strCommand);
        }
        /// <summary>
        /// Last raw result of FilterCommand, before duplicates are removed; GetLastContactTime
        /// searches it.
        /// </summary>
        IEnumerable<TelmeTo.SSPackageListItem> PackageListItems;
        /// <summary>
        /// Runs a filter on this page's package list and binds the distinct results, also published
        /// as App.CurrentPackageList. Nothing happens until a manifest exists; the pivot is set
        /// before the list check, so it shows the command even when the list isn't loaded yet.
        /// </summary>
        private void FilterCommand(string strCommand, object parameter = null) {
            var SW = new StopWatch("");
            try {
                if(this.Manifest == null) {
                    return;
                }

                if(strCommand == "refresh") {                 // this doesn't clear the current pivot
                    strCommand = this.m_strCurrentCommand;
                } else {
                    this.m_strCurrentCommand = strCommand;    // and this does reset the current pivot
                    // A new pivot is also recorded as the app-wide current folder, which the flag
                    // and queue handlers compare against.
                    App.FoldersPage.CurrentFolder = strCommand;
                }
                this.Pivot.SetCommand(strCommand);
                if(strCommand == "refresh") {
                    this.m_strCurrentCommand = string.Empty; // so we want to clear the current command for refresh
                }

                if(this.Manifest?.PackageList == null) {
                    App.LogEvent("FolderPage.FilterCommand: PackageList not yet loaded, skipping '" + strCommand + "'");
                    return;
                }

                // Every command goes to the package list's own FilterCommand with the optional
                // parameter.
                switch(strCommand) {
                    default:
                        PackageListItems = this.Manifest.PackageList.FilterCommand(strCommand, parameter);
                        break;
                }
                // Materialized so the binding can iterate the same result repeatedly.
                App.CurrentPackageList = PackageListItems.Distinct(new DistinctItemComparer()).ToList();
                // The view binds the same list object as App.CurrentPackageList, which
                // SyncLocalFlags later iterates.
                this.PackageListBox.DataContext = App.CurrentPackageList;

                // The empty-list text depends on the show-viewed box: unticked shows "no items
                // match criteria", ticked shows the list's EmptyListMessage, which the search
                // combo sets; a non-empty list clears it.
                if(!(bool)chkShowViewedItems.IsChecked) {
                    if(this.PackageListBox.Items.Count == 0) {
                        txtNoPackages.Text = "no items match criteria";
                    } else {
                        txtNoPackages.Text = string.Empty;
                    }
                } else {
                    if(this.PackageListBox.Items.Count == 0) {
                        txtNoPackages.Text = Manifest.PackageList.EmptyListMessage;
                    } else {
                        txtNoPackages.Text = string.Empty;
                    }
                }
            } catch(Exception e) {
                // Exceptions are logged and their message shown in the empty-list text.
                App.LogException(e, null);
                txtNoPackages.Text = e.Message;
            }
            // Early returns above skip this timing entry.
            App.LogEvent("FolderPage.FilterCommand(" + strCommand + ")" + SW.Stop());
        }

        /// <summary>
        /// Counts the packages in the channel set named by the command; a null set counts as 0.
        /// </summary>
        private int GetPackageCountFromSubscriptionsAndUserChannels(string strCommand) {
            var channelsFiltered = App.ChannelManager.GetChannelSetPackages(strCommand);
            if(channelsFiltered != null) {
                return channelsFiltered.Count();
            }
            return 0;
        }
        
        /// <summary>
        /// Clears filters, then runs a named pivot, usually by navigating the main frame to the In,
        /// Out or Search page and filtering that page. The new-item state is read before the clear,
        /// and exceptions are logged and rethrown to the caller.
        /// </summary>
        public void RunCommand(string strCommand) {
            App.LogEntry("commands", "FolderPage.RunCommand(" + strCommand + ")");
            try {
                var hadNewItems = this.FolderStats.NewPackageCount > 0;

                btnCloseFilter_Click(null, null);   // it's not really close, it's clear, but is what makes this distinguishable from the other RunCommand

                // Each pivot hides the filter panel flag and shows this page's bottom panel;
                // "sent" hides the Out page's panel again.
                this.bShowFiltersPanel = false;
                this.BottomPanel.Visibility = Visibility.Visible;

                switch(strCommand) {
                    // cached, queued and feed navigate to the In page, filter it, set its pivot
                    // and then tick show-viewed.
                    case "cached":
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        this.chkShowViewedItems.IsChecked = true;
                        txtFilters.Text = "showing only items that have been cached";
                        txtFilters2.Text = "items have been previously viewed";
                        break;

                    case "queued":
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        this.chkShowViewedItems.IsChecked = true;
                        txtFilters.Text = "showing only queued items";
                        txtFilters2.Text = "sorted";
                        break;

                    case "feed":
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        this.chkShowViewedItems.IsChecked = true;
                        txtFilters.Text = "feed items published to your channels or addressed to you";
                        txtFilters2.Text = "showing items have been previously viewed";
                        break;
                    // recent filters the In page without navigating the frame.
                    case "recent":
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        this.chkShowViewedItems.IsChecked = true;
                        txtFilters.Text = "recent items published to your channels or addressed to you";
                        txtFilters2.Text = "showing items have been previously viewed";
                        break;

                    case "inbox":
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);

                        // With new items the inbox opens on unviewed ones; otherwise it shows all
                        // inbox items including viewed ones.
                        if(hadNewItems) {
                            this.chkShowViewedItems.IsChecked = false;
                            App.FoldersPage.InFolderPage.FilterCommand("unviewedinbox");
                            txtFilters.Text = "showing only unviewed items addressed to you";
                            txtFilters2.Text = "only items that haven't been viewed";
                        } else {
                            this.chkShowViewedItems.IsChecked = true;
                            App.FoldersPage.InFolderPage.FilterCommand(strCommand);

                            txtFilters.Text = "showing only items addressed to you";
                            txtFilters2.Text = "items have been previously viewed";
                        }

                        this.chkOnlyShowCachedItems.IsChecked = false;
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        break;

                    // Three aliases run the same "unviewedinbox" filter but highlight the inbox
                    // pivot.
                    case "unviewedinbox":
                    case "inboxunviewed":
                    case "unviewed":
                        txtFilters.Text = "showing only items addressed to you";
                        txtFilters2.Text = "only items that haven't been viewed";
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);
                        App.FoldersPage.InFolderPage.FilterCommand("unviewedinbox");
                        App.FoldersPage.InFolderPage.Pivot.SetCommand("inbox");
                        break;

                    case "sent":
                        txtFilters2.Text = "items sent by you";

                        // The Out page gets the sent-items style and loses its bottom panel before
                        // it is shown.
                        App.FoldersPage.OutFolderPage.PackageListBox.Style = this.FindResource("VerticalStackSentItemsListStyle") as Style;;
                        App.FoldersPage.OutFolderPage.BottomPanel.Visibility = Visibility.Collapsed;
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.OutFolderPage, true);
                        
                        App.FoldersPage.OutFolderPage.FilterCommand(strCommand);

                        App.FoldersPage.OutFolderPage.Pivot.SetCommand(strCommand);
                        break;

                    // flagged ticks show-viewed on the In page itself before filtering it.
                    case "flagged":
                        txtFilters2.Text = "items that have been flagged";
                        App.FoldersPage.InFolderPage.chkShowViewedItems.IsChecked = true;
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);  //only because we're coming from a child window and already in OutFolderPage
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        break;

                    // search filters and sets the pivot before navigating to the Search page.
                    case "search":
                        App.FoldersPage.SearchFolderPage.FilterCommand(strCommand);
                        App.FoldersPage.SearchFolderPage.Pivot.SetCommand(strCommand);
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.SearchFolderPage, true);
                        break;

                    case "online":
                        App.MainAppWindow.RunOnlineViewerCommand(strCommand);
                        break;

                    // Channel views fill the channel list page with a channel set; userchannels
                    // highlights the pivot as "my channels".
                    case "userchannels":
                        App.FoldersPage.InFolderPage.Pivot.SetCommand("my channels");
                        App.FoldersPage.UpdateChannelListPage(TelmeTo.SSChannelManager.ChannelSet.UserChannels);
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.ChannelListPage, true);
                        break;

                    case "channels":
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        App.FoldersPage.UpdateChannelListPage(TelmeTo.SSChannelManager.ChannelSet.AllChannels);
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.ChannelListPage, true);
                        break;

                    case "channel":
                    case "nowplaying":
                        App.MainAppWindow.FrameNavigate(App.FoldersPage.InFolderPage, true);//  a little silly, but we're calling RunCommand from the popup window and 
                        App.FoldersPage.InFolderPage.FilterCommand(strCommand);             //we just want to know how to navigate back and run the appropriate filter command
                        App.FoldersPage.InFolderPage.Pivot.SetCommand(strCommand);
                        break;

                    // Layout aliases map onto the two layouts HandleAction knows: tile variants,
                    // carousel included, become "tiles" and the others "verticallist"; the icons
                    // follow.
                    case "tiles":
                    case "carousel":
                    case "horizontaltilestack":  //for the popup panel, this is the same as tile
                        this.HandleAction("tiles");
                        UpdateSelectedViewIcon("tiles");
                        break;
                    case "verticalstack":
                    case "verticallist":
                    case "horizontalstack":        //for the popup, this is the same as vertical
                        this.HandleAction("verticallist");
                        UpdateSelectedViewIcon("verticallist");
                        break;

                    default:
                        System.Windows.MessageBox.Show("not implemented yet:" + strCommand);
                        break;
                }
            } catch(Exception e) {
                App.LogException(e, null);
                throw e;
            }
        }
        
        /// <summary>
        /// Searches the incoming list, binds the results and shows their count; the results are
        /// enumerated once for the label and again for the log. A page without a manifest adopts
        /// the incoming one so later filters have a list.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e) {
            this.txtSearchResults.Text = "searching...";
            var SW = new StopWatch("");

            if(App.IncomingManifest?.PackageList == null) {
                App.LogEvent("FolderPage.SearchButton_Click: IncomingManifest.PackageList not yet loaded");
                this.txtSearchResults.Text = "folder still loading...";
                return;
            }
            App.LogActivity("Search: query=\"" + this.txtSearch.Text + "\"");
            var results = App.IncomingManifest.PackageList.SearchResults(this.txtSearch.Text);
            this.PackageListBox.DataContext = results;
            this.txtSearchResults.Text = results.Count().ToString() + " records found";
            App.LogActivity($"Search: \"{this.txtSearch.Text}\" — {results.Count()} results");
            if(this.Manifest == null) {
                this.Manifest = App.IncomingManifest;
            }
        }
        
        /// <summary>
        /// Binds a service-side keyword search result as a list of service packages; a null result
        /// shows "no records found".
        /// </summary>
        private void ServiceClient_SearchUserPackagesForKeywordsCompleted(object sender, TelmeTo.ServiceReference.SearchUserPackagesForKeywordsCompletedEventArgs e) {
            if(e.Result == null) {
                this.txtSearchResults.Text = "no records found";
                return;
            }

            List<TelmeTo.ServiceReference.TelmeToPackage> list = new List<TelmeTo.ServiceReference.TelmeToPackage>(e.Result);
            this.PackageListBox.DataContext = list;
            this.txtSearchResults.Text = list.Count.ToString() + " records found";
        }
        
        /// <summary>
        /// toggle filters panel
        /// </summary>
        bool bShowFiltersPanel = false;
        
        /// <summary>
        /// Toggles the filter panel; both opening and closing clear all filters.
        /// </summary>
        private void FiltersButton_Click(object sender, RoutedEventArgs e) {
            bShowFiltersPanel = !bShowFiltersPanel;
            if(bShowFiltersPanel) {
                this.FiltersPanel.Visibility = Visibility.Visible;
            } else {
                this.FiltersPanel.Visibility = Visibility.Collapsed;
            }
            this.btnCloseFilter_Click(null, null);   // it's not really close, it's clear, but is what makes this distinguishable from the other RunCommand
        }
        
        /// <summary>
        /// Ignores selections raised before the page is loaded, such as an initial selection set in
        /// markup. Only "all" and "in progress" rebind the list; they also store their empty-list
        /// text on the incoming list for FilterCommand to show.
        /// </summary>
        private void SearchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(!this.IsLoaded) {
                return;
            }
            var oComboItem = e.AddedItems[0] as ComboBoxItem;
            if(oComboItem.Content == null)
                return;
            var strComboItem = oComboItem.Content.ToString();
            switch(strComboItem) {
                case "all":
                    this.txtNoPackages.Text = "none found";
                    if(App.IncomingManifest?.PackageList != null) {
                        App.IncomingManifest.PackageList.EmptyListMessage = this.txtNoPackages.Text;
                        this.PackageListBox.DataContext = App.IncomingManifest.PackageList.GetAllItems(0);
                    } else {
                        App.LogEvent("FolderPage.SearchComboBox: PackageList not yet loaded for 'all'");
                    }
                    break;
                    
                case "in progress":
                    this.txtNoPackages.Text = "none in progress";
                    if(App.IncomingManifest?.PackageList != null) {
                        App.IncomingManifest.PackageList.EmptyListMessage = this.txtNoPackages.Text;
                        this.PackageListBox.DataContext = App.IncomingManifest.PackageList.GetPendingItems();
                    } else {
                        App.LogEvent("FolderPage.SearchComboBox: PackageList not yet loaded for 'in progress'");
                    }
                    break;
                    
                // These actions are accepted but do nothing here.
                case "share":
                    break;
                    
                case "reply":
                    break;
                    
                case "forward":
                    break;
                    
                case "respond":
                    break;
                    
                case "marknew":
                    break;
                    
                case "folder":
                    break;
                    
                case "markviewed":
                    break;
                    
                default:
                    this.txtNoPackages.Text = "not yet implemented:" + strComboItem;
                    break;
            }
        }
        
        /// <summary>
        /// Brings back the pivot panel, clears the search box and results and unbinds the list.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e) {
            this.PivotPanel.Visibility = Visibility.Visible;
            this.txtSearchResults.Text = this.txtSearch.Text = string.Empty;
            this.PackageListBox.DataContext = null;
            App.Beep();
        }
        
        /// <summary>
        /// Return or Space opens the selected package in the main window; with no package selected
        /// an error sound plays.
        /// </summary>
        private void PackageListBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            switch(e.Key) {
                case System.Windows.Input.Key.Return:
                case System.Windows.Input.Key.Space:
                    TelmeTo.SSPackageListItem oItem = this.PackageListBox.SelectedItem as TelmeTo.SSPackageListItem;
                    if(oItem != null) {
                        App.MainAppWindow.ViewPackage(oItem);
                    } else {
                        App.PlaySound("error");
                    }
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Maps the two boxes to a filter. Show-viewed and cached-only both off: the full
        /// "unviewed" pivot through RunCommand. Both on: "cached". Only cached-only on:
        /// "unviewedcached". Only show-viewed on: "recent" with parameter true and no pivot
        /// highlight.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            bool bShowViewedItems = (bool)chkShowViewedItems.IsChecked;
            bool bShowCachedItems = (bool)chkOnlyShowCachedItems.IsChecked;

            if((bShowViewedItems == false) && (bShowCachedItems == false)) {
                this.txtNoPackages.Text =string.Empty;
                this.RunCommand("unviewed");
                this.txtCurrentFilters.Text = "unviewed";
                return;
            }
            if((bShowCachedItems == true) && (bShowViewedItems == true)) {
                this.txtNoPackages.Text =string.Empty;
                this.FilterCommand("cached");
                this.txtCurrentFilters.Text = "cached";
                return;
            }
            if((bShowCachedItems == true) && (bShowViewedItems == false)) {
                this.FilterCommand("unviewedcached");
                this.txtCurrentFilters.Text = "unviewed and cached";
                return;
            }
            
            this.FilterCommand("recent", true);
            this.txtCurrentFilters.Text = "recent";
            this.Pivot.SetCommand(string.Empty);
            return;
        }
        
        /// <summary>
        /// The tile button picks the virtualizing tile style directly, without saving the listmode
        /// setting or updating the icons.
        /// </summary>
        private void TilesButton_Click(object sender, RoutedEventArgs e) {
            SetTileMode();
        }
        
        /// <summary>
        /// Passing "carousel" dims every mode button, since the icon map has no carousel entry.
        /// </summary>
        private void CarouselButton_Click(object sender, RoutedEventArgs e) {
            this.SetCarouselMode();
            UpdateSelectedViewIcon("carousel");
        }

        /// <summary>
        /// Shows a fixed message box.
        /// </summary>
        private void CommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            System.Windows.MessageBox.Show("FolderPage CommandExecuted");
        }
        /// <summary>
        /// Applies a per-item command; a null item falls back to the pivot overload. The current
        /// channel, when the channel list page has one open, decides how open and cast treat items.
        /// </summary>
        public void RunCommand(string strCommand, TelmeTo.SSPackageListItem packagelistitem) {
            App.LogEntry("commands", "FolderPage.RunCommand(" + strCommand + ", " + (packagelistitem?.ToString() ?? "null") + ")");
            var channel = (App.FoldersPage?.ChannelListPage?.CurrentChannelInfoPage)?.CurrentChannel as TelmeTo.SSChannel;
            

            if(packagelistitem == null) {
                this.RunCommand(strCommand);
                return;
            }
            
            TelmeTo.SSPackageListItem nextitem;
            TelmeTo.SSPackageListItem previousitem;
            switch(strCommand.ToLower()) {
                // requeue resets the item and re-enters this method as "queue".
                case "requeue":
                    packagelistitem.Reset();
                    this.RunCommand("queue", packagelistitem);
                    break;
                    
                case "unqueue":
                case "dequeue":
                case "queue":
                    // Only "queue" sets Queued; queuing also approves the download, while
                    // unqueuing leaves approval as it was. The item is then written into the
                    // incoming list, its folder updated, the queued pivot re-filtered if showing,
                    // and the manifest synchronized.
                    packagelistitem.Queued = (strCommand.ToLower() == "queue") ? true : false;
                    if(packagelistitem.Queued) {
                        packagelistitem.DownloadApproved = true;
                    }

                    App.IncomingManifest?.PackageList?.UpdateOrAddPackage(packagelistitem, true);
                    App.FoldersPage.UpdateFolderForItem(packagelistitem);
                    if(App.FoldersPage.CurrentFolder == "queued") {
                        this.FilterCommand("queued");
                    }

                    App.IncomingManifest.Synchronize();
                    break;
                        
                // log and stats open web reports for the package id through Process.Start.
                case "log":
                    System.Diagnostics.Process.Start("http://portal.example/reports/usagereport.aspx?packageid=" + packagelistitem.PackageID);
                    break;
                        
                // folder starts a process on the local storage path, like btnViewDir_Click.
                case "folder":
                    ProcessStartInfo psi = new ProcessStartInfo(packagelistitem.LocalStoragePath);
                    Process p = new Process();
                    p.StartInfo = psi;
                    p.Start();
                    break;
                        
                case "forward":
                    App.FoldersPage.UpdateFolderForItem(packagelistitem);
                    App.MainAppWindow.NewResponsePackage(packagelistitem, "Forward");
                    break;

                case "info":
                    MessageWindow.ShowInfoPage(new InfoPage(packagelistitem), "Info");
                    break;

                case "rate":
                    MessageWindow.ShowRatePage(new RatePage(packagelistitem), "Rate");
                    break;

                // reply is handled as respond: the item is marked read and the response mode is
                // "Respond".
                case "respond":
                case "reply":
                    packagelistitem.Read = true;
                    App.FoldersPage.UpdateFolderForItem(packagelistitem);
                    App.MainAppWindow.NewResponsePackage(packagelistitem, "Respond");                    
                    break;
                    
                // Same as the follow-up buttons: set or clear the flag, recount, re-filter the
                // flagged pivot if showing, notify the status page.
                case "clearfollowup":
                case "followup":
                    packagelistitem.FollowUp = (strCommand.ToLower() == "followup") ? true : false;
                    UpdateStats();
                    if(App.FoldersPage.CurrentFolder == "flagged") {
                        this.FilterCommand("flagged");
                    }
                    App.StatusPage.ProcessPackageFlag(packagelistitem.PackageID) ;
                    break;
                    
                // Read changes here also update the user's new-message ids through
                // RefreshNewMessages.
                case "marknew":
                case "markread":
                    packagelistitem.Read = (strCommand.ToLower() == "markread") ? true : false;
                    RefreshNewMessages(packagelistitem);
                    break;
                    
                // All four names flip Archived; the name doesn't pick the direction. Archiving a
                // flagged item is refused with a message.
                case "restore":
                case "archive":
                case "dismiss":
                case "unarchive":
                    // Neighbours are captured before the change, while the item is still in the
                    // list, so one of them can be reselected when the refreshed view no longer
                    // holds it.
                    previousitem = GetPreviousPackage(packagelistitem);
                    nextitem = GetNextPackage(packagelistitem);
                    bool newval = !packagelistitem.Archived;
                    if(newval && packagelistitem.FollowUp) {
                        MessageWindow.ShowMessageWindow("this is flagged and cannot be archived. Remove the flag and try again.", "Cannot archive!", MessageBoxButton.OK);
                        return;
                    }
                    packagelistitem.Archived = newval;

                    // Archived might change and remove the item from the displayed folder
                    // so we need to refresh everything and then "restore" the selected item
                    // otherwise the the current item will be null and it'll play the first package in the list

                    App.StatusPage.ProcessPackageFlag(packagelistitem.PackageID);
                    if(this.RefreshTimer != null) {
                        this.RefreshTimer.Stop();
                    }
                    RefreshTimer = null;
                    RefreshTimer = new System.Windows.Threading.DispatcherTimer();
                    // After 500 ms the list is refreshed, the current pivot re-run and the next
                    // item selected, or the previous one when there is no next; the timer stops
                    // after one tick, and a newer archive cancels an older pending one.
                    RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    RefreshTimer.Tick += new System.EventHandler((object sender2, EventArgs e2) => {
                        this.UpdatePackageList();
                        this.FilterCommand("refresh");
                        if(nextitem != null) {
                            this.PackageListBox.SelectedItem = nextitem;                           
                        }else if(previousitem != null) {
                            this.PackageListBox.SelectedItem = previousitem;
                        }
                        RefreshTimer.Stop();
                    });
                    RefreshTimer.Start();
                    break;
                        
                case "stats":
                    System.Diagnostics.Process.Start("http://portal.example/reports/packagestats.aspx?packageid=" + packagelistitem.PackageID);
                    break;
                        
                // Inside a channel, an item listed on that channel, names compared ignoring case,
                // is marked read and played directly by App.PlayPackage. Otherwise the channel
                // page's current channel is cleared and the item goes through PlayPackage, which
                // may route it to the mail view.
                case "open":
                    if(channel != null) {   // need to wind back to the channel page we came from, otherwise the pivot will be wrong
                        bool bOnChannel = false;
                        if(packagelistitem.Channels != null) {
                            String[] channels = packagelistitem.Channels;
                            for(int i = 0; i < channels.Length; i++) {
                                if(channels[i].Equals(channel.Name, System.StringComparison.CurrentCultureIgnoreCase)) {
                                    bOnChannel = true;
                                    break;
                                }
                            }
                        }
                        if(bOnChannel == false) {
                            App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.CurrentChannel = null;   // ask for this item in info(not if we click open from the list inside the channel) because it's probably stale
                        } else {
                            packagelistitem.Read = true;

                            App.PlayPackage(packagelistitem);
                            break;
                        }
                    }
                    this.PlayPackage(packagelistitem);
                    
                    break;
                    
                case "downloadnow":
                    MessageWindow.ShowMessageWindow("gabba gabba");
                    break;
                    
                // Share, link and barcode open the package options page with the item's first
                // channel, or an empty string when it has none; the hint is "options" since the
                // item is non-null here.
                case "barcode":
                case "share":
                case "link":
                    string strChannel = string.Empty;
                    if(packagelistitem.Channels != null && packagelistitem.Channels.Length > 0 && packagelistitem.Channels[0] != null) {
                        strChannel = packagelistitem.Channels[0];
                    }
                    var PG = new PackageOptionsPage(packagelistitem.PackageID, packagelistitem.OwnerID, strChannel, packagelistitem);
                    string strHint = string.Empty;
                    if(packagelistitem != null)
                        strHint = "options";
                    MessageWindow.ShowPackageOptionsPage(PG, strHint);
                    break;
                        
                // Within a channel, an item with no channels, or whose array doesn't hold the
                // channel's lower-cased name, clears the current channel before casting; Contains
                // on the array is an exact, case-sensitive match.
                case "cast": 
                    if(channel != null) {
                        if(packagelistitem.Channels == null) {
                            // the subscription list may be a little late getting here... or this a totally broken item from another device
                            App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.CurrentChannel = null;   // ask for this item in info(not if we click open from the list inside the channel) because it's probably stale
                        }else if(packagelistitem.Channels.Contains(channel.Name.ToLower()) == false) {
                            App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.CurrentChannel = null;   // ask for this item in info(not if we click open from the list inside the channel) because it's probably stale
                        }
                    }
                    App.CastPackage(packagelistitem);
                    break;

                case "viewonline":
                    App.ViewOnline(packagelistitem);
                    break;

                // These commands are accepted and do nothing.
                case "play":
                case "stream":
                case "cache":
                case "removefromchannel":
                    break;

                default:
                    MessageWindow.ShowMessageWindow("unhandled template overlayevent: " + strCommand);
                    break;
            }
        }
        
        /// <summary>
        /// Adds or removes the item's id in the user's new-message list based on Viewed, then
        /// copies the list and its count to the user, the incoming package list and FolderStats,
        /// re-runs the pivot and notifies the status page. Example: ids [A, B] with item B viewed
        /// leave [A] and a count of 1.
        /// </summary>
        public void RefreshNewMessages(TelmeTo.SSPackageListItem packagelistItem) {
            System.Console.WriteLine("RefreshNewMessages");
            var newMessageIds  = App.CurrentUser.NewMessageIds?.ToList() ?? null;
            if(newMessageIds == null) {
                newMessageIds = new List<string>();
            }

            if(packagelistItem.Viewed)
                newMessageIds.Remove(packagelistItem.PackageID);
            else
                newMessageIds.Add(packagelistItem.PackageID);

            // The list is written back as a new array, so readers of NewMessageIds see the change.
            App.CurrentUser.NewMessageIds = newMessageIds.ToArray();
            App.CurrentUser.NewMessageCount = newMessageIds.Count();

            if(App.IncomingManifest?.PackageList != null) {
                App.IncomingManifest.PackageList.NewPackageCount = newMessageIds.Count();
                App.IncomingManifest.PackageList.NewMessageIds = newMessageIds;
            }
            this.FolderStats.NewPackageCount = newMessageIds.Count();
                                    
            FilterCommand("refresh");
            App.StatusPage.ProcessPackageFlag(packagelistItem.PackageID);
            UpdatePackageList();
        }

        /// <summary>
        /// Toggles the popup and focuses it either way, so a later click elsewhere raises LostFocus
        /// and closes it.
        /// </summary>
        private void DropDownButton_Click(object sender, RoutedEventArgs e) {
            if(PopupPanel.Visibility==Visibility.Visible) {
                PopupPanel.Visibility = Visibility.Collapsed;
            } else {
                PopupPanel.Visibility = Visibility.Visible;
            }
            // Give the panel keyboard focus so LostFocus fires when user clicks elsewhere
            this.PopupPanel.Focus();
        }

        /// <summary>
        /// Collapse the popup panel when the user clicks outside it
        /// (causes LostFocus on the StackPanel, which fires this handler).
        /// </summary>
        private void PopupPanel_LostFocus(object sender, RoutedEventArgs e) {
            PopupPanel.Visibility = Visibility.Collapsed;
        }

        
        /// <summary>
        /// Searches the last FilterCommand result for items whose OwnerName equals the address and
        /// returns the latest LastUpdate; the ordering has no effect on Max. No match returns
        /// default(DateTime).
        /// </summary>
        public DateTime GetLastContactTime(string strEmailAddress) {
            var dateList = PackageListItems.Where(p => p.OwnerName == strEmailAddress).OrderByDescending(dis=>dis.DateCreated).Select(p => p.LastUpdate);
            if((dateList != null) && (dateList.Count() > 0))
                return dateList.Max();
            return new DateTime();
        }
        
        /// <summary>
        /// Passes the new, flagged and queued counts to the pivot.
        /// </summary>
        public void UpdateFolderCounts(int nNew, int nFlagged, int nQueued) {
            this.Pivot.UpdateFolderCounts(nNew, nFlagged, nQueued);
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        private void X_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            PopupPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the read state of the items in the current package list from the
        /// user's new message ids.
        /// </summary>
        internal void SyncLocalFlags() {
            // An item is read exactly when its id is absent from NewMessageIds. Example: ids [A]
            // mark item A unread and item B read; a null id array marks every item read.
            var flaggedIds = App.CurrentUser.NewMessageIds ?? new string[0];
            if(App.CurrentPackageList == null) {
                return;
            }
            foreach(var item in App.CurrentPackageList)
                item.Read = !flaggedIds.Contains(item.PackageID);
        }
    }
}
