using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EllaFen.TabbedBrowser
{
    /// <summary>
    /// Observable collection of BrowserTab instances.
    /// Manages tab lifecycle (create, close, reorder) and keeps BrowserPages in sync.
    /// </summary>
    public class BrowserTabCollection : INotifyPropertyChanged
    {
        private BrowserTab _activeTab;

        public BrowserTabCollection()
        {
            Tabs = new ObservableCollection<BrowserTab>();
            Tabs.CollectionChanged += OnTabsChanged;
        }

        /// <summary>All tabs in the window, in display order</summary>
        public ObservableCollection<BrowserTab> Tabs { get; }

        /// <summary>Currently active/visible tab</summary>
        public BrowserTab ActiveTab
        {
            get => _activeTab;
            set
            {
                // Switching tabs puts the old one to sleep before the new one wakes, so at most
                // one tab's page stays awake through this path.
                if (_activeTab == value) return;

                // Deactivate old
                if (_activeTab != null)
                {
                    _activeTab.IsActive = false;
                    _activeTab.Sleep();
                }

                _activeTab = value;

                // Activate new
                if (_activeTab != null)
                {
                    _activeTab.IsActive = true;
                    _activeTab.Wake();
                }

                OnPropertyChanged(nameof(ActiveTab));
                ActiveTabChanged?.Invoke(this, _activeTab);
            }
        }

        /// <summary>Raised when the active tab changes</summary>
        public event EventHandler<BrowserTab> ActiveTabChanged;

        /// <summary>Raised when a tab is about to be closed</summary>
        public event EventHandler<TabClosingEventArgs> TabClosing;

        /// <summary>
        /// Create a new tab, insert it after the active tab, and optionally activate it.
        /// </summary>
        public BrowserTab AddTab(string url, bool activate = true, bool isIncognito = false)
        {
            var tab = new BrowserTab(url, isIncognito);
            // New tabs go right after the active tab, or at the end if there is none. They are
            // never placed among the pinned tabs, which stay grouped at the front.
            int insertIndex = Tabs.Count;
            if (_activeTab != null)
            {
                int activeIdx = Tabs.IndexOf(_activeTab);
                if (activeIdx >= 0) insertIndex = activeIdx + 1;
            }
            int lastPinned = -1;
            for (int i = 0; i < Tabs.Count; i++)
            {
                if (Tabs[i].IsPinned) lastPinned = i;
            }
            if (!tab.IsPinned && insertIndex <= lastPinned)
                insertIndex = lastPinned + 1;
            // This insert fires OnTabsChanged, which may already activate the tab when no active
            // tab is valid.
            Tabs.Insert(insertIndex, tab);
            if (activate) ActiveTab = tab;
            return tab;
        }

        /// <summary>
        /// Close a tab. If it's the active tab, activates an adjacent one.
        /// </summary>
        public bool CloseTab(BrowserTab tab)
        {
            // Overlay tabs and tabs not in the collection are refused, and a TabClosing handler
            // can veto the close.
            if (tab == null || !Tabs.Contains(tab)) return false;

            // Overlay tabs are never closed.
            if (tab.IsOverlayTab) return false;

            // Ask if cancel needed
            var args = new TabClosingEventArgs(tab);
            TabClosing?.Invoke(this, args);
            if (args.Cancel) return false;

            int idx = Tabs.IndexOf(tab);
            bool wasActive = (tab == _activeTab);

            // The tab is removed before it is disposed. Removing it fires OnTabsChanged, which may
            // activate Tabs[0] first; the adjacent pick below then replaces that.
            Tabs.Remove(tab);
            tab.Dispose();

            // If we closed the active tab, activate an adjacent one
            if (wasActive && Tabs.Count > 0)
            {
                // The tab that slides into the closed tab's slot is chosen, or the last tab if the
                // closed one was last. For example, closing index 2 of 3 selects the new index 1.
                int newIdx = Math.Min(idx, Tabs.Count - 1);
                ActiveTab = Tabs[newIdx];
            }
            else if (Tabs.Count == 0)
            {
                ActiveTab = null;
            }

            return true;
        }

        /// <summary>
        /// Close all tabs except the given one.
        /// </summary>
        public void CloseOtherTabs(BrowserTab keepTab, bool forceClosePinned = false)
        {
            // A snapshot list is used because CloseTab changes Tabs while it runs. Tabs that a
            // TabClosing handler vetoes stay open.
            var toClose = Tabs.Where(t => t != keepTab && (forceClosePinned || !t.IsPinned)).ToList();
            foreach (var tab in toClose) CloseTab(tab);
        }

        /// <summary>
        /// Close all unpinned tabs (keeps pinned tabs).
        /// </summary>
        public void CloseAllUnpinned()
        {
            var toClose = Tabs.Where(t => !t.IsPinned).ToList();
            foreach (var tab in toClose) CloseTab(tab);
        }

        /// <summary>
        /// Move active tab to next/previous.
        /// </summary>
        public void ActivateNextTab()
        {
            if (Tabs.Count <= 1) return;
            // The index wraps around at the end. If there is no active tab, IndexOf gives -1,
            // which selects Tabs[0].
            int idx = (Tabs.IndexOf(_activeTab) + 1) % Tabs.Count;
            ActiveTab = Tabs[idx];
        }

        public void ActivatePreviousTab()
        {
            if (Tabs.Count <= 1) return;
            // Adding Count keeps the index non-negative. For example, 4 tabs with the active tab
            // at 0 gives (0 - 1 + 4) % 4 = 3.
            int idx = (Tabs.IndexOf(_activeTab) - 1 + Tabs.Count) % Tabs.Count;
            ActiveTab = Tabs[idx];
        }

        /// <summary>
        /// Move a tab to a new position (drag reorder).
        /// </summary>
        public void MoveTab(BrowserTab tab, int newIndex)
        {
            int oldIndex = Tabs.IndexOf(tab);
            // Out-of-range or no-op moves are silently ignored. Pinned grouping is not enforced
            // here.
            if (oldIndex < 0 || oldIndex == newIndex) return;
            if (newIndex < 0 || newIndex >= Tabs.Count) return;
            Tabs.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Move a tab by index (drag reorder).
        /// </summary>
        public void MoveTab(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= Tabs.Count) return;
            if (newIndex < 0 || newIndex >= Tabs.Count) return;
            if (oldIndex == newIndex) return;
            Tabs.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Find tab by ID.
        /// </summary>
        public BrowserTab FindById(string id)
        {
            return Tabs.FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Find tab by URL.
        /// </summary>
        public BrowserTab FindByUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            url = url.TrimEnd('/');
            return Tabs.FirstOrDefault(t => t.Url != null && t.Url.TrimEnd('/').Equals(url, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Find tab by WebPageData reference.
        /// </summary>
        public BrowserTab FindByPageData(WebPageData pageData)
        {
            if (pageData == null) return null;
            return Tabs.FirstOrDefault(t => t.PageData == pageData);
        }

        /// <summary>
        /// Find tab by MitarenBrowserPage reference.
        /// </summary>
        public BrowserTab FindByBrowserPage(MitarenBrowserPage browserPage)
        {
            if (browserPage == null) return null;
            return Tabs.FirstOrDefault(t => t.BrowserPage == browserPage);
        }

        /// <summary>
        /// Add an existing BrowserTab (created via FromPageData) to the collection.
        /// </summary>
        public void AddExistingTab(BrowserTab tab, bool activate = false)
        {
            if (tab == null || Tabs.Contains(tab)) return;
            if (tab.IsPinned)
            {
                int lastPinned = -1;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (Tabs[i].IsPinned) lastPinned = i;
                }
                // Pinned tabs join the end of the pinned group. Other tabs go to the very end.
                Tabs.Insert(lastPinned + 1, tab);
            }
            else
            {
                Tabs.Add(tab);
            }
            if (activate) ActiveTab = tab;
        }

        /// <summary>
        /// Sync the BrowserTabCollection from the legacy BrowserPages collection.
        /// Creates BrowserTabs for any pages that don't already have one.
        /// </summary>
        public void SyncFromBrowserPages(BrowserPages pages)
        {
            if (pages == null) return;

            foreach (var page in pages.SortedPages)
            {
                if (page.IsDisposed) continue;
                // Pages that already have a tab, disposed pages and empty pages are skipped, so
                // repeated syncs do not add duplicates.
                if (BrowserPages.IsEmptyTab(page)) continue; // Skip welcome pages

                if (FindByPageData(page) == null)
                {
                    var tab = BrowserTab.FromPageData(page);
                    if (tab != null) Tabs.Add(tab);
                }
            }
        }

        /// <summary>
        /// Sleep all tabs.
        /// </summary>
        public void SleepAll()
        {
            foreach (var tab in Tabs) tab.Sleep();
        }

        public void WakeAll()
        {
            foreach (var tab in Tabs) tab.Wake();
        }

        /// <summary>
        /// Dispose all tabs.
        /// </summary>
        public void DisposeAll()
        {
            // The active tab is cleared before Clear, so OnTabsChanged does not try to wake a tab
            // that is about to be disposed.
            _activeTab = null;
            var toDispose = Tabs.ToList();
            Tabs.Clear();
            foreach (var tab in toDispose) tab.Dispose();
        }

        #region INotifyPropertyChanged

        private void OnTabsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Tabs));
            // If the active tab is gone or none is selected, pick the first
            if (Tabs.Count > 0 && (_activeTab == null || !Tabs.Contains(_activeTab)))
            {
                ActiveTab = Tabs[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }

    /// <summary>Event args for tab closing (can cancel)</summary>
    public class TabClosingEventArgs : EventArgs
    {
        public BrowserTab Tab { get; }
        public bool Cancel { get; set; }

        public TabClosingEventArgs(BrowserTab tab)
        {
            Tab = tab;
        }
    }
}
