using System;
using System.Collections.Generic;
using System.Linq;

namespace EllaFen
{
    /// <summary>
    /// Manages the lifecycle and organization of browser tabs.
    /// Handles creation, switching, closure, and grouping into tab sets.
    /// Manages a single active tab that syncs with the URL bar.
    /// Central controller for all tab-related operations.
    /// </summary>
    public class TabManager
    {
        /// <summary>
        /// Handler for browser events that need to be attached to the active tab.
        /// </summary>
        public MitarenBrowserPage.BrowserEventHandler BrowserEventHandler { get; set; }

        /// <summary>
        /// Event raised when the active tab changes.
        /// </summary>
        public event Action<MitarenBrowserPage> ActiveTabChanged;

        private readonly BrowserPages _pages;
        private readonly ITabManagerHost _host;
        private MitarenBrowserPage _activeTab;

        /// <summary>
        /// Gets the BrowserPages collection that holds all tab sets and pages.
        /// </summary>
        public BrowserPages Pages => _pages;

        /// <summary>
        /// Initializes a new instance of the TabManager class.
        /// </summary>
        /// <param name="pages">The browser pages collection to manage.</param>
        /// <param name="host">The UI host for visibility and sync operations.</param>
        public TabManager(BrowserPages pages, ITabManagerHost host)
        {
            _pages = pages ?? throw new ArgumentNullException(nameof(pages));
            _host = host ?? throw new ArgumentNullException(nameof(host));
        }

        #region Active Tab Management

        /// <summary>
        /// Gets or sets the currently active tab.
        /// Setting this property handles cleanup of the previous tab
        /// and initialization of the new tab.
        /// </summary>
        public MitarenBrowserPage ActiveTab
        {
            get => _activeTab;
            set => SetActiveTab(value);
        }

        /// <summary>
        /// Sets the active tab and performs necessary cleanup and initialization.
        /// </summary>
        /// <param name="page">The page to set as active (can be null).</param>
        public void SetActiveTab(MitarenBrowserPage page)
        {
            // Remove browser event handler from previous tab
            if (_activeTab != null && BrowserEventHandler != null)
            {
                // Detach before replacing the field, otherwise the old tab keeps raising events
                // into the handler after it is no longer active.
                _activeTab.BrowserEvent -= BrowserEventHandler;
            }

            // Assigned before the flags are cleared so that a null page still leaves every page
            // unmarked.
            _activeTab = page;

            // Unmark all pages
            if (_pages != null)
            {
                // Every page in every tab set is cleared first so at most one page ends up marked
                // as current.
                foreach (var tabSet in _pages.TabSets)
                {
                    foreach (var p in tabSet.SortedPages)
                    {
                        p.IsCurrentPage = false;
                    }
                }
            }

            // Setup new active tab
            if (_activeTab != null)
            {
                // Reattach browser event handler if provided
                if (BrowserEventHandler != null)
                {
                    _activeTab.BrowserEvent += BrowserEventHandler;
                }

                // Animate in the new active tab
                _activeTab.AnimateIn();

                // Mark the new tab as the current page
                if (_activeTab.PageData != null)
                {
                    _activeTab.PageData.IsCurrentPage = true;
                }
                else if (_pages != null)
                {
                    // Find matching page data if not set
                    var pageData = _pages.TabSets
                        .SelectMany(t => t.SortedPages)
                        .FirstOrDefault(p => p.BrowserPage == _activeTab);
                    // Falls back to a lookup by BrowserPage when PageData was never linked; if
                    // none matches, no page is marked current.
                    if (pageData != null)
                    {
                        pageData.IsCurrentPage = true;
                    }
                }

                // The URL bar is synced only for a non-null tab; clearing the active tab leaves
                // the bar as it was.
                _host.SyncUrlBar();
            }

            // Raised on every call, including with null and when the same tab is set again.
            ActiveTabChanged?.Invoke(_activeTab);
        }

        #endregion

        #region Create Tab

        /// <summary>
        /// Creates a new tab and sets it as active.
        /// </summary>
        /// <param name="url">URL to load, or null for new tab page.</param>
        /// <param name="isIncognito">Whether to create an incognito tab.</param>
        /// <returns>The newly created tab.</returns>
        public MitarenBrowserPage CreateTab(string url, bool isIncognito = false)
        {
            MitarenLogger.LogCommand("TabManager.CreateTab([URL])");

            // The new tab is not added to the page collection here; only SetActiveTab runs on it.
            var tab = new MitarenBrowserPage(url, isIncognito);

            SetActiveTab(tab);

            return tab;
        }

        #endregion

        #region Close Tab

        /// <summary>
        /// Closes the specified tab and handles navigation to an adjacent tab if needed.
        /// </summary>
        /// <param name="pageData">The page data to close.</param>
        public void CloseTab(WebPageData pageData)
        {
            if (pageData == null)
            {
                return;
            }

            MitarenBrowserLog.LogEntry($"TabManager.CloseTab: Url={pageData.Url}");

            // Shrink the panels before closing
            _host.ShrinkPanels();

            // Check if this is the currently active tab
            bool isActiveTab = pageData.BrowserPage == _activeTab;

            // Get the index of the tab to close, used for navigation after closing
            var allPages = _pages.SortedPages.ToList();
            // Index is taken before removal so the neighbour at the same position can be chosen
            // afterwards; -1 when the page is not in SortedPages.
            int closingTabIndex = allPages.IndexOf(pageData);

            // Find the tab set containing this page
            TabSet tabSet = _pages.FindTabSetForPage(pageData);

            // A non-persisted set, such as search or post results, is handled on its own; a null
            // set falls through to the regular removal path.
            if (tabSet != null && !tabSet.IsPersisted)
            {
                // This is a search tab set
                if (tabSet.RawPages.Count > 1)
                {
                    if (isActiveTab)
                    {
                        // The next tab is shown before removal so the set never shows the closing
                        // page as active while it still exists.
                        var nextTab = tabSet.RawPages.FirstOrDefault(p => p != pageData && !p.IsDisposed);
                        if (nextTab != null)
                            _host.ShowTab(nextTab);
                    }
                    _pages.RemoveTabFromSet(tabSet, pageData);
                    _host.UpdateTabSetUI();
                }
                else
                {
                    // Closing the last tab of a non-persisted set removes the set itself and
                    // returns to the search overlay, even when the closed tab was not active.
                    _pages.RemoveTabFromSet(tabSet, pageData);
                    _pages.RemoveTabSet(tabSet);
                    if (isActiveTab)
                    {
                        // No other tabs to show - go to search
                        SetActiveTab(null);
                    }
                    _host.ShowSearchOverlay();
                    _host.UpdateTabSetUI();
                }
            }
            else
            {
                // Regular page in a persisted tab set
                _pages.RemovePage(pageData);

                if (isActiveTab)
                {
                    var updatedSortedPages = _pages.SortedPages.ToList();
                    if (updatedSortedPages.Count > 0)
                    {
                        WebPageData nextPage;
                        // Prefers the tab that slid into the closed position, then the one before
                        // it. Example: closing index 2 of 3 leaves 2 pages, so index 1 is shown.
                        // An index of -1 picks index 0 through the first branch's failed bound and
                        // the final fallback.
                        if (closingTabIndex >= 0 && closingTabIndex < updatedSortedPages.Count)
                        {
                            nextPage = updatedSortedPages[closingTabIndex];
                        }
                        else if (closingTabIndex > 0)
                        {
                            nextPage = updatedSortedPages[closingTabIndex - 1];
                        }
                        else
                        {
                            nextPage = updatedSortedPages[0];
                        }
                        if (nextPage != null)
                        {
                            _host.ShowTab(nextPage);
                        }
                    }
                    else
                    {
                        // Truly no tabs left - show search
                        SetActiveTab(null);
                        _host.ShowSearchOverlay();
                    }
                }
            }

            // Runs on every path, since any removal can change how many tabs are left.
            _host.UpdateCompactTabButtonVisibility();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Navigates to a specific tab.
        /// </summary>
        /// <param name="pageData">The page data representing the tab to navigate to.</param>
        public void NavigateToTab(WebPageData pageData)
        {
            if (pageData == null)
            {
                return;
            }

            _host.ShowTab(pageData);
        }

        #endregion

        #region Tab Set Operations

        /// <summary>
        /// Switches to a specific tab set, updating the UI and activating the first tab.
        /// </summary>
        /// <param name="tabSet">The tab set to switch to.</param>
        public void SwitchToTabSet(TabSet tabSet)
        {
            if (tabSet == null)
            {
                return;
            }

            // Caches are refreshed after the set changes so the UI updates below read the new
            // set's pages.
            _pages.ActiveTabSet = tabSet;
            _pages.RefreshCachedCollections();
            _host.UpdateTabSetUI();
            _host.RefreshTabsList();

            // Switch to the first tab in this tab set
            if (tabSet.SortedPages.Count > 0)
            {
                // An empty set is switched to without changing the active tab.
                NavigateToTab(tabSet.SortedPages[0]);
            }

            MitarenBrowserLog.LogEntry($"TabManager.SwitchToTabSet: -> {tabSet.Name}");
        }

        /// <summary>
        /// Opens search result tabs in a new tab set.
        /// </summary>
        /// <param name="query">The search query.</param>
        /// <param name="items">List of search items to open.</param>
        /// <returns>The created tab set containing the search results.</returns>
        public TabSet OpenSearchTabs(string query, List<BrowserSearchPage.SearchItem> items)
        {
            // Items must not be null. An empty list still creates and activates an empty tab set,
            // leaving the active tab unchanged.
            MitarenBrowserLog.LogEntry($"TabManager.OpenSearchTabs: {items.Count} tabs for: {query}");

            TabSet searchTabSet = _pages.CreateSearchTabSet(query);
            MitarenBrowserPage firstPage = null;

            foreach (var item in items)
            {
                var tab = new MitarenBrowserPage(item.Url, false);
                tab.IsSearchTab = true;
                string title = item.Name + ": " + query;
                // PageData is linked back to the tab so SetActiveTab can mark it current without a
                // lookup.
                var pageData = _pages.AddTabToSet(searchTabSet, item.Url, title, tab, item.Name, item.Color);
                tab.PageData = pageData;

                if (firstPage == null)
                {
                    firstPage = tab;
                }
            }

            // Switch to the search tab set and show the first tab
            _pages.ActiveTabSet = searchTabSet;
            // The set becomes active before the first tab is activated so the tab list shows the
            // new set.
            _pages.RefreshCachedCollections();
            _host.UpdateTabSetUI();
            _host.RefreshTabsList();
            if (firstPage != null)
            {
                SetActiveTab(firstPage);
            }

            return searchTabSet;
        }

        /// <summary>
        /// Opens social post tabs in a new tab set.
        /// </summary>
        /// <param name="displayLabel">The display label for the tab set (platform/account).</param>
        /// <param name="items">List of search items representing social platform tabs to open.</param>
        /// <returns>The created tab set containing the social tabs.</returns>
        public TabSet OpenSocialTabs(string displayLabel, List<BrowserSearchPage.SearchItem> items)
        {
            MitarenBrowserLog.LogEntry($"TabManager.OpenSocialTabs: {items.Count} tabs for: {displayLabel}");

            // Unlike search tabs, these tabs are not flagged as IsSearchTab.
            TabSet socialTabSet = _pages.CreateSocialTabSet("Post to " + displayLabel);
            MitarenBrowserPage firstPage = null;

            foreach (var item in items)
            {
                var tab = new MitarenBrowserPage(item.Url, false);

                // Create tab title using platform name and account
                string title = item.Name + ": " + displayLabel;
                var pageData = _pages.AddTabToSet(socialTabSet, item.Url, title, tab, item.Name, item.Color);
                tab.PageData = pageData;

                if (firstPage == null)
                {
                    firstPage = tab;
                }
            }

            // Switch to the social tab set and show the first tab
            _pages.ActiveTabSet = socialTabSet;
            _pages.RefreshCachedCollections();
            _host.UpdateTabSetUI();
            _host.RefreshTabsList();
            if (firstPage != null)
            {
                SetActiveTab(firstPage);
            }

            return socialTabSet;
        }

        #endregion

        #region Tab Control Operations

        /// <summary>
        /// Puts all tab WebViews to sleep (calls Sleep on each tab).
        /// </summary>
        public void SleepAll()
        {
            if (_pages == null)
            {
                MitarenLogger.LogEvent("TabManager.SleepAll: Pages collection is null");
                return;
            }

            foreach (var tabSet in _pages.TabSets)
            {
                foreach (var pageData in tabSet.SortedPages)
                {
                    pageData.BrowserPage?.Sleep();
                }
            }
        }

        /// <summary>
        /// Wakes all tab WebViews (calls Wake on each tab).
        /// </summary>
        public void WakeAll()
        {
            if (_pages == null) return;

            foreach (var tabSet in _pages.TabSets)
            {
                foreach (var pageData in tabSet.SortedPages)
                {
                    pageData.BrowserPage?.Wake();
                }
            }
        }

        /// <summary>
        /// Closes all non-persisted tab sets and all tabs except pinned tabs, the home tab and the active tab.
        /// </summary>
        public void CloseAllUnpinned()
        {
            // Close non-persisted tab sets
            var searchTabSets = _pages.TabSets.Where(t => !t.IsPersisted).ToList();
            // Removing whole sets first takes their pages out before the pinned filter runs on the
            // rest.
            foreach (var tabSet in searchTabSets)
            {
                _pages.RemoveTabSet(tabSet);
            }

            // Close unpinned pages in persisted tab sets
            var pagesToRemove = _pages.SortedPages
                .Where(p => !p.IsPinned && p.BrowserPage != _activeTab && p.Url != "mitaren:home")
                .ToList();
            foreach (var pageData in pagesToRemove)
            {
                _pages.RemovePage(pageData);
            }

            _host.UpdateCompactTabButtonVisibility();
        }

        /// <summary>
        /// Clears the active tab.
        /// </summary>
        public void Cleanup()
        {
            SetActiveTab(null);
        }

        #endregion
    }
}
