/*
 * Manages the window's tabs: deleting, pinning, docking out and clearing them, opening
 * search-input, search-result and social tab sets, and keeping the tab-set header, mode buttons
 * and dropdown in step with the Pages model. Most actions first change Pages (adding or deleting
 * entries, setting ActiveTabSet, calling RefreshCachedCollections) and then call UpdateTabSetUI
 * and UpdateTabsList so the controls read the new state. Pages are shown through ShowBrowserPage,
 * BrowserFrame.Navigate or Navigate, and SetActiveTab(null) together with IsCurrentPage marks the
 * current tab. The timer fields and the minimized flag are shared with the rest of the partial
 * window class. Errors during deletion and docking are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Cursors = System.Windows.Input.Cursors;
using MediaBrushes = System.Windows.Media.Brushes;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MitarenBrowserWindow.xaml
    /// </summary>
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, TabbedBrowser.ITabHost
    {
        #region Search Tab Delete Handling

        /// <summary>
        /// Deletes a tab from any location (compact panel, ellipses menu, or grid) and handles navigation.
        /// </summary>
        private void DeleteTabWithNavigation(WebPageData pageData)
        {
            // Panels are shrunk before any list changes, whichever control started the delete.
            ShrinkPanels();
            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Starting deletion for tab - Url={pageData.Url}");

            // Any exception is logged with its stack trace and then swallowed, so the steps after
            // the one that failed do not run and the tab list may be left partly updated.
            try
            {
                // Check if this is the currently active page BEFORE deleting
                bool isClosingCurrentPage = pageData == CurrentPageData;
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: isClosingCurrentPage={isClosingCurrentPage}");

                // Find the index and get sorted pages to navigate to next
                var sortedPages = Pages.SortedPages.ToList();
                // The index is taken from a snapshot made before the delete, so it still gives the
                // closed tab's old position afterwards.
                var pageIndex = sortedPages.IndexOf(pageData);
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Tab index={pageIndex}, Total tabs before deletion={sortedPages.Count}");

                // Perform the actual deletion
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Calling Pages.DeleteEntry");
                // The tab is removed before the replacement is chosen, so the remaining list no
                // longer contains it.
                Pages.DeleteEntry(pageData);
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Pages.DeleteEntry completed");

                // If we closed the current page, navigate to adjacent tab
                if (isClosingCurrentPage)
                {
                    MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Closed current page, need to navigate");

                    // Get remaining tabs
                    var remainingTabs = Pages.SortedPages.ToList();
                    MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Remaining tabs count={remainingTabs.Count}");

                    // Worked example with five tabs: closing index 2 leaves four, and
                    // remainingTabs[2] is the tab that was at index 3. Closing index 4 leaves
                    // four, 4 < 4 fails, and the code falls back to remainingTabs[3], the new last
                    // tab.
                    if (remainingTabs.Count > 0)
                    {
                        // Navigate to the tab at the same index, or the previous one if we closed the last tab
                        WebPageData nextPage = null;
                        if (pageIndex < remainingTabs.Count)
                        {
                            // Navigate to the next tab (which now occupies the same index)
                            nextPage = remainingTabs[pageIndex];
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Navigating to next tab at same index={pageIndex}");
                        }
                        else if (pageIndex > 0)
                        {
                            // We closed the last tab, navigate to the previous one
                            nextPage = remainingTabs[pageIndex - 1];
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Navigating to previous tab at index={pageIndex - 1}");
                        }
                        else
                        {
                            // Only one tab remains
                            nextPage = remainingTabs[0];
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Navigating to first tab");
                        }

                        // A tab with a ContentPage, such as the search-input page, is shown
                        // directly in the frame because it has no URL to load. Other tabs are
                        // reloaded by URL through Navigate.
                        if (nextPage != null && nextPage.ContentPage != null)
                        {
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Navigating to ContentPage tab");
                            // The current flag is cleared from every tab before the new tab is
                            // marked, so only one tab ends up current.
                            SetActiveTab(null);
                            nextPage.IsCurrentPage = true;
                            BrowserFrame.Navigate(nextPage.ContentPage);
                        }
                        else if (nextPage != null && !string.IsNullOrEmpty(nextPage.Url))
			{
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Navigating to Url={nextPage.Url}");
			    Navigate(nextPage.Url);
			}
			else
			{
                            MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: nextPage is null or has empty URL");
			}
                    }
                    else
                    {
                        // No tabs left, hide the window
                        MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: No tabs left, closing window");
                        // With no tabs left, the current page reference is cleared before the
                        // window slides away, so nothing points at the deleted page.
                        CurrentBrowserPage = null;
                        SlideUpAndHide();
                    }
                }

                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Updating button visibility");
                // This runs whether or not the current page was closed, because any deletion can
                // change which compact tab buttons should be shown.
                UpdateCompactTabButtonVisibility();
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: Deletion complete");
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: ERROR - {ex.Message}");
                MitarenBrowserLog.LogEntry($"DeleteTabWithNavigation: StackTrace - {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Toggles a tab's pinned state from the compact panel. The button's Tag carries the tab's
        /// WebPageData.
        /// </summary>
        private void CompactTabPin_Click(object sender, RoutedEventArgs e)
        {
            var pageData = (sender as System.Windows.Controls.Button)?.Tag as WebPageData;
            if (pageData != null)
            {
                pageData.IsPinned = !pageData.IsPinned;
                if (pageData.IsPinned)
                {
                    // Tick values keep growing, so a later pin gets a larger PinnedOrder than an
                    // earlier one. Unpinning resets it to 0.
                    pageData.PinnedOrder = DateTime.Now.Ticks;
                    if (!string.IsNullOrEmpty(pageData.Url))
                    {
                        // Pinning also brings the pinned tab into view by navigating to its URL.
                        // Unpinning leaves the view where it is.
                        Navigate(pageData.Url);
                    }
                }
                else
                {
                    pageData.PinnedOrder = 0;
                }

                if (Pages != null)
                {
                    // Raising the change for SortedPages makes bindings re-read the order, which
                    // depends on IsPinned and PinnedOrder.
                    Pages.OnPropertyChanged(new PropertyChangedEventArgs("SortedPages"));
                }
            }
            // Marking the event handled stops the click from bubbling to the enclosing tab row, so
            // the row's own click handling does not run.
            e.Handled = true;
        }

        private void CompactTabDockOut_Click(object sender, RoutedEventArgs e)
        {
            var pageData = (sender as System.Windows.Controls.Button)?.Tag as WebPageData;
            if (pageData != null)
            {
                DockOutTab(pageData);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Moves a tab's live browser page into its own DockedBrowserWindow. The main window then
        /// shows another tab or the home page, so it is never left displaying the page it gave
        /// away.
        /// </summary>
        private void DockOutTab(WebPageData pageData)
        {
            try
            {
                var browserPage = pageData.BrowserPage;
                // Only tabs that own a MitarenBrowserPage can be docked out. ContentPage-only tabs
                // are logged and skipped.
                if (browserPage == null)
                {
                    MitarenBrowserLog.LogEntry($"DockOutTab: No BrowserPage for {pageData.Url}");
                    return;
                }

                // If this is the current page, switch to another tab first
                if (CurrentBrowserPage == browserPage)
                {
                    // The replacement is the first other tab in sorted order that has a browser
                    // page. If there is none, the home page is shown instead.
                    var otherTab = Pages.SortedPages.FirstOrDefault(p => p != pageData && p.BrowserPage != null);
                    if (otherTab != null)
                    {
                        BrowserFrame.Content = null;
                        ShowBrowserPage(otherTab.BrowserPage);
                        DataContext = otherTab;
                    }
                    else
                    {
                        CurrentBrowserPage = null;
                        ShowHomePage();
                    }
                }

                // The frame may still hold the page, for example when no other tab was found.
                // Clearing it releases the page before the docked window takes it.
                if (BrowserFrame.Content == browserPage)
                {
                    BrowserFrame.Content = null;
                }

                var dockedWindow = new DockedBrowserWindow(this, pageData, browserPage);
                // The handler is attached before Show so a dock-back request from the new window
                // is always routed back here.
                dockedWindow.DockBackRequested += DockedWindow_DockBackRequested;
                dockedWindow.Show();

                MitarenBrowserLog.LogEntry($"DockOutTab: Docked out {pageData.Url}");
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry($"DockOutTab: ERROR - {ex.Message}");
            }
        }

        /// <summary>
        /// Reverses DockOutTab: takes the page back from the docked window, shows it here, and
        /// clears the tab's DockedWindow link.
        /// </summary>
        private void DockedWindow_DockBackRequested(DockedBrowserWindow dockedWindow, WebPageData pageData, MitarenBrowserPage browserPage)
        {
            try
            {
                // The page is detached before Close so that closing the docked window does not
                // take the page with it, and the main window can host it again.
                dockedWindow.DetachBrowserPage();
                dockedWindow.Close();

                ShowBrowserPage(browserPage);
                // DataContext is switched to the returned tab so the window's bindings describe
                // it.
                DataContext = pageData;

                pageData.DockedWindow = null;

                MitarenBrowserLog.LogEntry($"DockedWindow_DockBackRequested: Docked back {pageData.Url}");
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry($"DockedWindow_DockBackRequested: ERROR - {ex.Message}");
            }
        }

        /// <summary>
        /// Clears clutter without touching anything kept. It removes unpersisted tab sets, then
        /// every unpinned tab except the current one and the home page.
        /// </summary>
        private void ClearAllTabs_Click(object sender, RoutedEventArgs e)
        {
            // Remove all unpersisted tab sets entirely (delete = gone)
            foreach (var ts in Pages.TabSets.Where(t => !t.IsPersisted).ToList())
            {
                // Only tab sets with IsPersisted false are removed. Persisted sets, such as the
                // Browse set, stay even when they are empty.
                Pages.RemoveTabSet(ts);
            }

            // Remove unpinned tabs other than the current page and the home page
            if (Pages != null)
            {
                // Tabs are collected first and deleted in a second loop, so SortedPages is not
                // changed while it is being enumerated.
                var tabsToRemove = new List<WebPageData>();
                foreach (var sortedPage in Pages.SortedPages)
                {
                    // Example: with tabs [home, A pinned, B current, C], only C is deleted.
                    if (!sortedPage.IsPinned && sortedPage != CurrentPageData && sortedPage.Url != HOME_PAGE_URL)
                    {
                        tabsToRemove.Add(sortedPage);
                    }
                }

                foreach (var tab in tabsToRemove)
                {
                    Pages.DeleteEntry(tab);
                }

                UpdateCompactTabButtonVisibility();
            }
        }

        #endregion

        #region Search Color Bank

        /// <summary>
        /// Each colour property is read fresh from the IsDarkTheme application resource on every
        /// access. The dark value is used only when that resource exists, is a bool, and is true. A
        /// missing resource or one of another type gives the light value.
        /// </summary>
        private Color RegularPanelTop => Application.Current.TryFindResource("IsDarkTheme") is bool isDark && isDark
            ? (Color)ColorConverter.ConvertFromString("#1A1A1A")
            : Colors.White;

        private Color RegularPanelBottom => Application.Current.TryFindResource("IsDarkTheme") is bool isDark && isDark
            ? (Color)ColorConverter.ConvertFromString("#111111")
            : (Color)ColorConverter.ConvertFromString("#F5F5F5");

        // Search panel gradient (avoids red/pink/green/black)
        private Color SearchPanelTop => Application.Current.TryFindResource("IsDarkTheme") is bool isDark && isDark
            ? (Color)ColorConverter.ConvertFromString("#1C1C1C")
            : (Color)ColorConverter.ConvertFromString("#F0F0F0");

        private Color SearchPanelBottom => Application.Current.TryFindResource("IsDarkTheme") is bool isDark && isDark
            ? (Color)ColorConverter.ConvertFromString("#141414")
            : (Color)ColorConverter.ConvertFromString("#E8E8E8");

        #endregion

        #region Compact Tabs Inactivity Timer

        /// <summary>
        /// Restarts the inactivity countdown. The previous timer is stopped and replaced, so a new
        /// call begins the full 8 seconds again.
        /// </summary>
        private void StartCompactTabsInactivityTimer()
        {
            _compactTabsInactivityTimer?.Stop();
            _compactTabsInactivityTimer = new DispatcherTimer();
            _compactTabsInactivityTimer.Interval = TimeSpan.FromSeconds(8);
            _compactTabsInactivityTimer.Tick += CompactTabsInactivityTimer_Tick;
            _compactTabsInactivityTimer.Start();
        }

        /// <summary>
        /// Stops the timer and drops the reference, so a later Start builds a new one and a Tick
        /// handler that runs afterwards finds null.
        /// </summary>
        private void StopCompactTabsInactivityTimer()
        {
            if (_compactTabsInactivityTimer != null)
            {
                _compactTabsInactivityTimer.Stop();
                _compactTabsInactivityTimer = null;
            }
        }

        /// <summary>
        /// The tick only stops the timer, so each countdown fires at most once per Start.
        /// </summary>
        private void CompactTabsInactivityTimer_Tick(object sender, EventArgs e)
        {
            _compactTabsInactivityTimer?.Stop();
        }

        /// <summary>
        /// Undoes the minimized look by animating the panel's opacity and vertical scale back to 1
        /// over 200 ms. The flag check makes repeat calls do nothing.
        /// </summary>
        private void RestoreCompactTabsFromMinimized()
        {
            if (!_isCompactTabsMinimized) return;

            _isCompactTabsMinimized = false;

            // No From value is set, so each animation starts at whatever value the property
            // currently has. That keeps it smooth if a minimize animation is still running.
            var minimizeAnim = new DoubleAnimation
            {
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            var panelMinimizeAnim = new DoubleAnimation
            {
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            // BeginAnimation replaces any running animation on these properties, so this restore
            // wins over an earlier minimize.
            CompactTabsPanelBorder.BeginAnimation(OpacityProperty, panelMinimizeAnim);
            CompactTabsScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, minimizeAnim);
        }

        private void CloseSearchTabs_Click(object sender, RoutedEventArgs e)
        {
            HideCompactTabsPanelAnimated();
        }

        #endregion

        #region Search Tab Management

        /// <summary>
        /// Opens or reuses the single search-input tab in the Browse set, optionally prefilled,
        /// makes it current, and shows the compact tabs panel.
        /// </summary>
        private void OpenSearchTab(string initialSearchText = null)
        {
            MitarenBrowserLog.LogEntry("OpenSearchTab: Opening search-input tab, prefill='" + initialSearchText + "'");

            // Hide navigate overlay if visible
            if (OverlayGrid.Visibility == Visibility.Visible)
            {
                // The navigate overlay is closed first so it does not cover the search page.
                RunCommand("closenavigate");
            }

            // Look for existing search-input tab in Browse
            var searchTab = Pages.BrowseTabSet.RawPages.FirstOrDefault(
                p => !p.IsDisposed && p.Url == "mitaren://search" && p.ContentPage is BrowserSearchPage);

            WebPageData pageData;
            BrowserSearchPage searchPage;

            // A reused tab gets a fresh BrowserSearchPage, so the new prefill text applies instead
            // of the old page's state. Tabs that are disposed, have another URL, or hold another
            // content type are not reused.
            if (searchTab != null)
            {
                pageData = searchTab;
                searchPage = new BrowserSearchPage((cmd, param) => RunCommand(cmd, param), initialSearchText);
                pageData.ContentPage = searchPage;
            }
            else
            {
                searchPage = new BrowserSearchPage((cmd, param) => RunCommand(cmd, param), initialSearchText);
                pageData = Pages.AddTabToSet(Pages.BrowseTabSet, "mitaren://search", "Search");
                pageData.ContentPage = searchPage;
            }

            // Switch to Browse tab set
            Pages.ActiveTabSet = Pages.BrowseTabSet;
            // Cached collections are refreshed after the set switch and before the UI updates, so
            // UpdateTabSetUI and UpdateTabsList read the Browse set's current pages.
            Pages.RefreshCachedCollections();

            UpdateTabSetUI();
            UpdateTabsList();

            SetActiveTab(null);
            pageData.IsCurrentPage = true;
            BrowserFrame.Navigate(searchPage);

            // Passing null marks no entry as active in the tab strip, the same way
            // SetActiveTab(null) does for the tab flags.
            SyncTabStripActiveTab(null);

            var url = "mitaren://search";
            if (!string.IsNullOrEmpty(initialSearchText))
                url += "?q=" + HttpUtility.UrlEncode(initialSearchText);
            ToolBarOverlay?.SetUrl(url);
            RecordMitarenUrl(url);

            // Show panel
            if (CompactTabsPanel.Visibility != Visibility.Visible)
            {
                ShowCompactTabsPanelAnimated();
            }
        }

        /// <summary>
        /// Opens a tab for each search result and navigates to the first one.
        /// </summary>
        private void OpenSearchTabs(string query, List<BrowserSearchPage.SearchItem> items)
        {
            // Remembers the query, records a mitaren search URL, adds one tab per result to the
            // search tab set for this query, switches to that set, and shows the first result.
            _lastSearchQuery = query;
            MitarenBrowserLog.LogEntry($"OpenSearchTabs: Opening {items.Count} search tabs for query: {query}");

            var searchUrl = "mitaren://search?q=" + HttpUtility.UrlEncode(query);
            RecordMitarenUrl(searchUrl);

            // Create or reuse a search tab set for this query
            var searchTabSet = Pages.GetOrCreateSearchTabSet(query);
            // Set only once, for the first item, so it ends up as the page of items[0]. It stays
            // null if items is empty.
            MitarenBrowserPage firstSearchResultPage = null;

            foreach (var item in items)
            {
                var browserPage = new MitarenBrowserPage(item.Url, false);
                // IsSearchTab is set here but not in OpenSocialTabs. That is the only difference
                // in how the two methods build their browser pages.
                browserPage.IsSearchTab = true;
                // Titles join the result source and the query. For example, item "News" with query
                // "tea" gives "News: tea".
                var tabTitle = $"{item.Name}: {query}";
                var pageData = Pages.AddTabToSet(searchTabSet, item.Url, tabTitle, browserPage, item.Name, item.Color);
                // The page is linked back to its tab data as soon as the tab is created, without
                // waiting for its navigation to finish.
                browserPage.PageData = pageData;

                if (firstSearchResultPage == null)
                {
                    firstSearchResultPage = browserPage;
                }
            }

            // The panel's visibility is read before any switching, so a panel that was already
            // open is not animated in again.
            bool keepPanelOpen = CompactTabsPanel.Visibility == Visibility.Visible;

            // Switch to the search tab set
            Pages.ActiveTabSet = searchTabSet;
            Pages.RefreshCachedCollections();

            UpdateTabSetUI();
            UpdateTabsList();

            // Navigate to the first search result page
            if (firstSearchResultPage != null)
            {
                // Guarded by the null check above, so First() is not reached with an empty list.
                var firstItem = items.First();
                var tabTitle = firstItem.Name + ": " + query;
                // A loading placeholder is shown at once, and the real page is shown later through
                // the dispatcher.
                ShowTabLoadingPage(tabTitle, firstItem.Url);

                var page = firstSearchResultPage;
                // Input priority is lower than Render in WPF, so the placeholder can be drawn
                // before ShowBrowserPage replaces it.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    ShowBrowserPage(page);
                }));
            }

            if (!keepPanelOpen)
            {
                ShowCompactTabsPanelAnimated();
            }
        }

        /// <summary>
        /// Updates the tab count badge on the search tab circle in CompactTabsList.
        /// </summary>
        private void UpdateSearchTabCountBadge()
        {
            // The badge is part of the tab-set header, so refreshing the whole header updates it.
            UpdateTabSetUI();
        }

        #endregion

        #region Tab Set System
        /// <summary>
        /// Rebuilds the header for the active tab set from Pages, falling back to the Browse set
        /// when none is active.
        /// </summary>
        public void UpdateTabSetUI()
        {
            var activeTabSet = Pages.ActiveTabSet ?? Pages.BrowseTabSet;

            // Row 1: left-justified label = tabset displayName
            ActiveTabSetLabel.Text = activeTabSet.DisplayName;
            ActiveTabSetDot.Fill = new SolidColorBrush(activeTabSet.AccentColor);

            // Row 2: latest query in parentheses or page count
            int tabCount = activeTabSet.SortedPages.Count;
            // Worked examples: query "tea" with 3 tabs gives "tea  (3)". No query, Name equal to
            // DisplayName, and 3 tabs gives "3 tabs". No query, same names, and 0 tabs gives "".
            string subLabel = "";
            if (!string.IsNullOrEmpty(activeTabSet.SearchQuery))
            {
                subLabel = activeTabSet.SearchQuery;
            }
            else if (activeTabSet.Name != activeTabSet.DisplayName && !string.IsNullOrEmpty(activeTabSet.Name))
            {
                subLabel = activeTabSet.Name;
            }
            if (tabCount > 0)
            {
                subLabel = string.IsNullOrEmpty(subLabel) ? $"{tabCount} tabs" : $"{subLabel}  ({tabCount})";
            }
            ActiveTabSetCount.Text = subLabel;

            // Always show dropdown button; count of sibling tabsets
            var siblings = Pages.GetSiblingTabSets(activeTabSet);
            // The dropdown button is always visible but only clickable when there are at least two
            // sibling sets. The count label still shows 0 or 1.
            TabSetDropdownButton.Visibility = Visibility.Visible;
            TabSetDropdownCount.Text = siblings.Count.ToString();
            TabSetDropdownButton.IsEnabled = siblings.Count > 1;

            // Row 3: Mode type name
            switch (activeTabSet.ModeType)
            {
                case "browse":
                    TabSetDropdownModeLabel.Text = "browser";
                    break;
                case "search":
                    TabSetDropdownModeLabel.Text = "search";
                    break;
                case "social":
                    TabSetDropdownModeLabel.Text = "posts";
                    break;
                default:
                    // Unrecognised mode types are shown as they are, and a null mode type shows an
                    // empty label.
                    TabSetDropdownModeLabel.Text = activeTabSet.ModeType ?? "";
                    break;
            }

            // Redo search: only for search-type tabsets with a query
            ActiveTabSetRedoSearch.Visibility = !string.IsNullOrEmpty(activeTabSet.SearchQuery) ? Visibility.Visible : Visibility.Collapsed;

            // Close this tabset: hidden for non-removable tabsets (e.g. BrowseTabSet)
            ActiveTabSetClose.Visibility = activeTabSet.IsPersisted ? Visibility.Collapsed : Visibility.Visible;

            // Pencil (new search): visible only for search mode (bottom border of search tab area)
            NewSearchButton.Visibility = activeTabSet.ModeType == "search"
                ? Visibility.Visible : Visibility.Collapsed;

            // Mode selector indicators
            UpdateModeIndicators(activeTabSet.ModeType);
        }

        /// <summary>
        /// The pencil button opens a fresh, empty search-input tab through the shared command path.
        /// </summary>
        private void NewSearchButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("search", null);
        }

        private void NewTab_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("newtab", null);
        }

        private void NewTabInline_Click(object sender, RoutedEventArgs e)
        {
            // Same as search — opens a fresh search input tab
            RunCommand("search", null);
        }

        /// <summary>
        /// Flips the pinned toolbar state and keeps the toggle button's checked state in step with
        /// it.
        /// </summary>
        private void TabBarPin_Click(object sender, RoutedEventArgs e)
        {
            ToolbarPinned = !ToolbarPinned;
            TabBarPinButton.IsChecked = ToolbarPinned;
        }

        private void BrowseMode_Click(object sender, RoutedEventArgs e)
        {
            SwitchToMode("browse");
        }

        private void SearchMode_Click(object sender, RoutedEventArgs e)
        {
            SwitchToMode("search");
        }

        private void SocialMode_Click(object sender, RoutedEventArgs e)
        {
            SwitchToMode("social");
        }

        /// <summary>
        /// Moves to a tab set of the requested mode. If the window is already in that mode,
        /// repeated clicks cycle through its tab sets. Otherwise the last set in the list is
        /// chosen.
        /// </summary>
        private void SwitchToMode(string modeType)
        {
            var tabSets = Pages.GetTabSetsOfType(modeType);
            // With no sets of this mode, only Browse has a fallback, the Browse set itself. Search
            // and social clicks do nothing.
            if (tabSets.Count == 0)
            {
                // For Browse mode, switch to the BrowseTabSet
                if (modeType == "browse")
                {
                    SwitchToTabSet(Pages.BrowseTabSet);
                }
                return;
            }

            var currentActive = Pages.ActiveTabSet;
            // If already in this mode and multiple tabsets exist, cycle to the next
            if (currentActive != null && currentActive.ModeType == modeType && tabSets.Count > 1)
            {
                int currentIndex = -1;
                for (int i = 0; i < tabSets.Count; i++)
                {
                    if (tabSets[i] == currentActive) { currentIndex = i; break; }
                }
                // Example with three search sets: if the active set is at index 2, (2 + 1) % 3 =
                // 0, so the cycle wraps to the first set. If the active set is not in the list,
                // the index stays -1 and also leads to index 0.
                int nextIndex = (currentIndex + 1) % tabSets.Count;
                SwitchToTabSet(tabSets[nextIndex]);
            }
            else
            {
                // Switch to latest tabset of this mode type
                SwitchToTabSet(tabSets[tabSets.Count - 1]);
            }
        }

        /// <summary>
        /// Updates the mode selector button indicators to highlight the active mode type.
        /// </summary>
        private void UpdateModeIndicators(string activeModeType)
        {
            // The three indicators are checked one by one, so at most one is visible, and none is
            // visible for any other mode type.
            BrowseModeIndicator.Visibility = activeModeType == "browse"
                ? Visibility.Visible : Visibility.Collapsed;
            SearchModeIndicator.Visibility = activeModeType == "search"
                ? Visibility.Visible : Visibility.Collapsed;
            SocialModeIndicator.Visibility = activeModeType == "social"
                ? Visibility.Visible : Visibility.Collapsed;

            // Browse button is always at full opacity; the others dim if no tabsets of their type exist
            BrowseModeButton.Opacity = 1.0;
            // The mode buttons are dimmed to 0.3 opacity when no tab sets of their type exist.
            // Clicking a dimmed button still calls SwitchToMode, which then does nothing.
            SearchModeButton.Opacity = Pages.GetTabSetsOfType("search").Count > 0 ? 1.0 : 0.3;
            SocialModeButton.Opacity = Pages.GetTabSetsOfType("social").Count > 0 ? 1.0 : 0.3;
        }

        // --- Tab Set Dropdown ---

        private void TabSetDropdown_Click(object sender, RoutedEventArgs e)
        {
            // A second click on the dropdown button closes an open popup instead of rebuilding it.
            if (TabSetDropdownPopup.IsOpen)
            {
                TabSetDropdownPopup.IsOpen = false;
                return;
            }

            var activeTabSet = Pages.ActiveTabSet ?? Pages.BrowseTabSet;
            var sibs = Pages.GetSiblingTabSets(activeTabSet);

            // The rows are rebuilt on every open, so names, counts and the active marker always
            // reflect the current Pages state.
            TabSetDropdownPanel.Children.Clear();

            foreach (var ts in sibs)
            {
                bool isActive = ts == activeTabSet;
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                // Dot
                row.Children.Add(new Ellipse
                {
                    Width = 8, Height = 8,
                    Fill = new SolidColorBrush(ts.AccentColor),
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                // Label
                row.Children.Add(new TextBlock
                {
                    Text = ts.DisplayName,
                    FontSize = 13,
                    FontWeight = isActive ? FontWeights.Bold : FontWeights.Normal,
                    Foreground = (System.Windows.Media.Brush)FindResource("BrowserTabText"),
                    VerticalAlignment = VerticalAlignment.Center
                });
                // Count
                if (ts.SortedPages.Count > 0)
                {
                    row.Children.Add(new TextBlock
                    {
                        Text = $" ({ts.SortedPages.Count})",
                        FontSize = 11,
                        Foreground = (System.Windows.Media.Brush)FindResource("BrowserTabText"),
                        Opacity = 0.4,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }

                // The active set's row is disabled, shows an arrow cursor, and gets a faint white
                // fill (alpha 30) to mark it.
                var btn = new Button
                {
                    Content = row,
                    Tag = ts,
                    Padding = new Thickness(8, 6, 8, 6),
                    Cursor = isActive ? Cursors.Arrow : Cursors.Hand,
                    Background = isActive
                        ? new SolidColorBrush(Color.FromArgb((byte)30, (byte)255, (byte)255, (byte)255))
                        : MediaBrushes.Transparent,
                    BorderThickness = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    IsEnabled = !isActive,
                    Focusable = false
                };

                // Custom template so Background on Button actually paints the filled area
                btn.Template = CreateDropdownRowTemplate();

                // Only inactive rows get a click handler. The popup closes before the switch, and
                // the target set is read from the button's Tag.
                if (!isActive)
                {
                    btn.Click += (s, args) =>
                    {
                        TabSetDropdownPopup.IsOpen = false;
                        if ((s as FrameworkElement)?.Tag is TabSet tabSet)
                            SwitchToTabSet(tabSet);
                    };
                }

                TabSetDropdownPanel.Children.Add(btn);
            }

            // The popup is opened only after all rows have been added.
            TabSetDropdownPopup.IsOpen = true;
        }

        /// <summary>
        /// Resets the dropdown toggle when the popup closes by any route, including clicks outside
        /// it.
        /// </summary>
        private void TabSetDropdownPopup_Closed(object sender, EventArgs e)
        {
            TabSetDropdownButton.IsChecked = false;
        }

        /// <summary>
        /// Creates a button template where the inner Border paints Background so that
        /// Button.Background is visible as a filled rounded rectangle.
        /// </summary>
        private static System.Windows.Controls.ControlTemplate CreateDropdownRowTemplate()
        {
            // A custom template is needed so the Button's Background actually fills the row.
            var template = new System.Windows.Controls.ControlTemplate(typeof(Button));

            // The Border is named RowBorder so the hover trigger below can target it by name.
            var border = new FrameworkElementFactory(typeof(Border), "RowBorder");
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            border.SetValue(Border.PaddingProperty, new Thickness(0));
            border.SetBinding(Border.BackgroundProperty,
                new Binding("Background") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            // The button's Padding is applied as the content's margin, because the border itself
            // has zero padding.
            content.SetBinding(FrameworkElement.MarginProperty,
                new Binding("Padding") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);

            border.AppendChild(content);
            template.VisualTree = border;

            // Hover — show a subtle highlight in place of the existing background
            var hover = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
            // On hover, the trigger overrides the bound background with a fainter white (alpha
            // 20).
            hover.Setters.Add(new Setter(Border.BackgroundProperty,
                new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)), "RowBorder"));
            template.Triggers.Add(hover);

            // Disabled (active tabset row)
            var disabled = new Trigger { Property = Button.IsEnabledProperty, Value = false };
            // Opacity stays at 1.0 when disabled, so the active row is shown at full strength even
            // though it cannot be clicked.
            disabled.Setters.Add(new Setter(Button.OpacityProperty, 1.0));
            template.Triggers.Add(disabled);

            return template;
        }

        // --- Active Row Buttons ---

        private void ActiveTabSetRedoSearch_Click(object sender, RoutedEventArgs e)
        {
            // Re-runs the active set's stored query through the search command. Sets without a
            // query are ignored, which matches the button being hidden for them.
            var activeTabSet = Pages.ActiveTabSet;
            if (activeTabSet != null && !string.IsNullOrEmpty(activeTabSet.SearchQuery))
            {
                MitarenBrowserLog.LogEntry($"ActiveTabSetRedoSearch_Click: Redoing search for '{activeTabSet.SearchQuery}'");
                RunCommand("search", activeTabSet.SearchQuery);
            }
        }

        private void ActiveTabSetClose_Click(object sender, RoutedEventArgs e)
        {
            var activeTabSet = Pages.ActiveTabSet;
            // Persisted sets cannot be closed here, which matches the close button being hidden
            // for them.
            if (activeTabSet != null && !activeTabSet.IsPersisted)
            {
                MitarenBrowserLog.LogEntry($"ActiveTabSetClose_Click: Closing tabset {activeTabSet.Name} ({activeTabSet.DisplayName})");
                Pages.RemoveTabSet(activeTabSet);
                // The compact panel is hidden once no tab set has any pages left.
                if (!Pages.TabSets.Any(t => t.SortedPages.Count > 0)) HideCompactTabsPanelAnimated();
                // Afterwards the first Browse tab is shown, if there is one. Otherwise the frame
                // keeps what it had.
                if (Pages.BrowseTabSet.SortedPages.Count > 0)
                    ShowTab(Pages.BrowseTabSet.SortedPages[0]);
                UpdateTabSetUI();
                UpdateTabsList();
            }
        }

        private void TabSetClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the set carried in the button's Tag, which can be any set and not only the
            // active one. It does not check IsPersisted.
            var tabSet = (sender as Button)?.Tag as TabSet;
            if (tabSet != null)
            {
                MitarenBrowserLog.LogEntry($"TabSetClose_Click: Closing tabset {tabSet.Name} ({tabSet.DisplayName})");
                Pages.RemoveTabSet(tabSet);
                if (!Pages.TabSets.Any(t => t.SortedPages.Count > 0)) HideCompactTabsPanelAnimated();

                if (Pages.BrowseTabSet.SortedPages.Count > 0)
                {
                    var firstBrowse = Pages.BrowseTabSet.SortedPages[0];
                    ShowTab(firstBrowse);
                }

                UpdateTabSetUI();
            }
            // The click is always marked handled, so it does not also reach the row that contains
            // the button.
            e.Handled = true;
        }

        private void TabSetRedoSearch_Click(object sender, RoutedEventArgs e)
        {
            // Same as the active-row redo, but for the set carried in the button's Tag.
            var tabSet = (sender as Button)?.Tag as TabSet;
            if (tabSet != null && !string.IsNullOrEmpty(tabSet.SearchQuery))
            {
                MitarenBrowserLog.LogEntry($"TabSetRedoSearch_Click: Redoing search for '{tabSet.SearchQuery}'");
                // The click is always marked handled, so the enclosing row does not also react.
                RunCommand("search", tabSet.SearchQuery);
            }
            e.Handled = true;
        }

        private void SwitchToTabSet(TabSet tabSet)
        {
            // A null set is ignored. Otherwise the switch is handed to TabManager, and the logging
            // happens only after it returns.
            if (tabSet == null) return;
            TabManager.SwitchToTabSet(tabSet);
            MitarenBrowserLog.LogEntry($"SwitchToTabSet: -> {tabSet.Name}");
        }

        /// <summary>
        /// Opens one tab per social network and navigates to the first one.
        /// </summary>
        public void OpenSocialTabs(string displayLabel, List<BrowserSearchPage.SearchItem> items)
        {
            // Always creates a new social set titled "Post to " plus the label. Unlike search
            // sets, social sets are never looked up and reused.
            MitarenBrowserLog.LogEntry($"OpenSocialTabs: Opening {items.Count} social tabs for: {displayLabel}");

            var socialTabSet = Pages.CreateSocialTabSet("Post to " + displayLabel);
            MitarenBrowserPage firstPage = null;
            foreach (var item in items)
            {
                var browserPage = new MitarenBrowserPage(item.Url, false);
                var tabTitle = item.Name + ": " + displayLabel;
                var pageData = Pages.AddTabToSet(socialTabSet, item.Url, tabTitle, browserPage, item.Name, item.Color);
                // Explicitly link PageData so GetActivePageData works even before
                // the asynchronous NavigationCompleted handler runs.
                browserPage.PageData = pageData;
                if (firstPage == null) firstPage = browserPage;
            }

            // Panel visibility is read before switching sets, as in OpenSearchTabs, so an already
            // open panel is not animated again.
            bool keepPanelOpen = CompactTabsPanel.Visibility == Visibility.Visible;

            Pages.ActiveTabSet = socialTabSet;
            Pages.RefreshCachedCollections();

            UpdateTabSetUI();
            UpdateTabsList();

            // Show the first page — browser chrome shows its URL + preview popup
            if (firstPage != null)
            {
                // Only reached when items was not empty, so First() has an element.
                var tabTitle = items.First().Name + ": " + displayLabel;
                ShowTabLoadingPage(tabTitle, items.First().Url);
                var page = firstPage;
                // Input priority lets the loading placeholder render before the real page replaces
                // it.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    ShowBrowserPage(page);
                }));
            }

            if (!keepPanelOpen)
            {
                ShowCompactTabsPanelAnimated();
            }
        }

        #endregion

        #region URL Sync Timer

        /// <summary>
        /// A second call while the timer exists does nothing, so only one 2.5-second sync timer
        /// runs.
        /// </summary>
        private void StartUrlSyncTimer()
        {
            if (_urlSyncTimer != null) return;
            _urlSyncTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.5) };
            _urlSyncTimer.Tick += UrlSyncTimer_Tick;
            _urlSyncTimer.Start();
        }

        #endregion
    }

}
