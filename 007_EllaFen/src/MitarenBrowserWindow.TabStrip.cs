/*
 * Runs the window's tab strips: a looping shimmer on the page-info gradient, hover and show/hide
 * timing for the compact tabs panel, and the select, close, pin and new-tab handlers of the newer
 * tab strip. A tab click from either strip stores the requested page in _pendingTabSwitch and
 * restarts one 200 ms debounce timer, and ShowTab runs only when that timer fires.
 * SyncTabCollection rebuilds _tabCollection from the pages held in Pages, re-marks the active tab,
 * then logs any drift between tabs, page data and the live WebView2. One reused overlay tab stands
 * for the Navigate panel. A tab closed from the compact panel fades out before
 * DeleteTabWithNavigation removes it.
 */
using FFMpegUtils;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EllaFen
{
	public partial class MitarenBrowserWindow : Window, ITabManagerHost, EllaFen.TabbedBrowser.ITabHost
	{
		#region Tab Loading Animations

		/// <summary>
		/// The storyboard is built on the first call only and reused after that, and each call
		/// restarts it from the beginning. All three stops move two units in 1.5 s and stay 0.5
		/// apart, so a light band sweeps across and then repeats forever. For example, the offsets
		/// go from -0.5, 0, 0.5 at the start to 1.5, 2, 2.5 at the end.
		/// </summary>
		private void StartPageInfoLoadingAnimation()
		{
			if (pageInfoLoadingStoryboard == null)
			{
				pageInfoLoadingStoryboard = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };

				var animation1 = new DoubleAnimation { From = -0.5, To = 1.5, Duration = TimeSpan.FromSeconds(1.5) };
				Storyboard.SetTarget(animation1, PageInfoGradientStop1);
				Storyboard.SetTargetProperty(animation1, new PropertyPath("Offset"));

				var animation2 = new DoubleAnimation { From = 0, To = 2, Duration = TimeSpan.FromSeconds(1.5) };
				Storyboard.SetTarget(animation2, PageInfoGradientStop2);
				Storyboard.SetTargetProperty(animation2, new PropertyPath("Offset"));

				var animation3 = new DoubleAnimation { From = 0.5, To = 2.5, Duration = TimeSpan.FromSeconds(1.5) };
				Storyboard.SetTarget(animation3, PageInfoGradientStop3);
				Storyboard.SetTargetProperty(animation3, new PropertyPath("Offset"));

				pageInfoLoadingStoryboard.Children.Add(animation1);
				pageInfoLoadingStoryboard.Children.Add(animation2);
				pageInfoLoadingStoryboard.Children.Add(animation3);
			}

			pageInfoLoadingStoryboard.Begin();
		}

		/// <summary>
		/// Does nothing if the animation was never started. Otherwise it stops the sweep and puts
		/// the stops back at 0, 0.5 and 1 so the gradient is left at rest rather than frozen
		/// mid-sweep.
		/// </summary>
		private void StopPageInfoLoadingAnimation()
		{
			if (pageInfoLoadingStoryboard != null)
			{
				pageInfoLoadingStoryboard.Stop();
				PageInfoGradientStop1.Offset = 0;
				PageInfoGradientStop2.Offset = 0.5;
				PageInfoGradientStop3.Offset = 1;
			}
		}

		#endregion

		#region CompactTabsPanel Mouse Interactions

		/// <summary>
		/// Entering the panel un-minimizes it, expands a collapsed toolbar and cancels any pending
		/// collapse.
		/// </summary>
		private void CompactTabsPanel_MouseEnter(object sender, MouseEventArgs e)
		{
			isMouseOverCompactTabsPanel = true;

			RestoreCompactTabsFromMinimized();

			if (isToolbarCollapsed)
			{
				ExpandToolbar();
			}

            // Without this, a 5 s collapse timer armed by an earlier mouse leave would still
            // collapse the toolbar while the pointer is over the panel.
            if (collapseDelayTimer != null)
            {
                collapseDelayTimer.Stop();
                collapseDelayTimer = null;
            }

			// Reset any running slide or skew animation
			TabsPanelTranslate.BeginAnimation(TranslateTransform.YProperty, null);
			// Passing null to BeginAnimation on the line above removes the running animation
			// clock; only after that does setting the plain value take effect instead of being
			// overridden by the animation.
			TabsPanelTranslate.Y = 0;
			TabsPanelSkew.BeginAnimation(SkewTransform.AngleXProperty, null);
			TabsPanelSkew.AngleX = 0;

			// Restart inactivity timer on mouse enter
			if (_compactTabsInactivityTimer != null)
			{
				_compactTabsInactivityTimer.Stop();
				_compactTabsInactivityTimer.Start();
			}
        }

		/// <summary>
		/// Leaving the panel restarts the inactivity timer. It arms a 5 s collapse timer only when
		/// the toolbar is expanded, neither pin flag is set, no panel is open and the pointer is
		/// not over the toolbar.
		/// </summary>
		private void CompactTabsPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			isMouseOverCompactTabsPanel = false;

			// Restart inactivity timer on mouse leave
			if (_compactTabsInactivityTimer != null)
			{
				_compactTabsInactivityTimer.Stop();
				_compactTabsInactivityTimer.Start();
			}

            // If toolbar is pinned, don't start collapse timer
            if (!isToolbarCollapsed && !Pinned && !ToolbarPinned && !IsAnyPanelOpen() && !isMouseOverToolbar)
            {
                // Any earlier timer is dropped first, so at most one collapse is pending. Leaving
                // the panel again restarts the full 5 s count.
                if (collapseDelayTimer != null)
                {
                    collapseDelayTimer.Stop();
                    collapseDelayTimer = null;
                }

                collapseDelayTimer = new DispatcherTimer();
                collapseDelayTimer.Interval = TimeSpan.FromSeconds(5);
                collapseDelayTimer.Tick += (s, args) =>
                {
                    // The timer stops and clears itself before collapsing, so it fires only once
                    // and a later mouse enter finds no live timer to cancel.
                    collapseDelayTimer.Stop();
                    collapseDelayTimer = null;
                    CollapseToolbar();
                };
                collapseDelayTimer.Start();
            }
		}

		/// <summary>
		/// Every animation on the panel is cleared first, so a show that interrupts a hide starts
		/// from a known state. The panel is made visible before the scale animation starts so it
		/// can render while it grows.
		/// </summary>
		private void ShowCompactTabsPanelAnimated()
		{
			// Ensure clean starting state
			TabsPanelTranslate.BeginAnimation(TranslateTransform.YProperty, null);
			TabsPanelTranslate.Y = 0;
			TabsPanelSkew.BeginAnimation(SkewTransform.AngleXProperty, null);
			TabsPanelSkew.AngleX = 0;
			CompactTabsPanelBorder.BeginAnimation(UIElement.OpacityProperty, null);
			CompactTabsPanelBorder.Opacity = 1;
			// Clearing the scale animation drops any fold in progress, including its Completed
			// handler's effect on the running clock. The new animation then grows from 0 to 1 over
			// 250 ms.
			CompactTabsScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
			_isCompactTabsMinimized = false;
			CompactTabsPanel.Visibility = Visibility.Visible;

			// Animate scale from 0 to 1 with ease-out
			var scaleAnimation = new DoubleAnimation
			{
				From = 0,
				To = 1,
				Duration = new Duration(TimeSpan.FromMilliseconds(250)),
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
			};

			CompactTabsScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);

			ToolBarOverlay.SetTabsToggleState(true);
		}

		/// <summary>
		/// The animation has no From value, so the fold starts wherever ScaleY currently is. For
		/// example, a hide during a half-finished show folds from 0.5 rather than jumping back to
		/// 1. The panel stays laid out until the animation's Completed handler collapses it.
		/// </summary>
		private void HideCompactTabsPanelAnimated()
		{
			// The reverse of ShowCompactTabsPanelAnimated: the strip folds up, then collapses.
			var scaleAnimation = new DoubleAnimation
			{
				To = 0,
				Duration = new Duration(TimeSpan.FromMilliseconds(250)),
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
			};
			scaleAnimation.Completed += (s, e) => CompactTabsPanel.Visibility = Visibility.Collapsed;
			CompactTabsScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);

			ToolBarOverlay.SetTabsToggleState(false);
		}

		/// <summary>
		/// The page switch itself is deferred. Right away, the handler shows a loading page titled
		/// ShareSubject, else Title, else "Loading...", marks this page as current and updates the
		/// toolbar URL.
		/// </summary>
		private void CompactTabItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button btn && btn.Tag is WebPageData pageData)
			{
                _pendingTabSwitch = pageData;
                ShowTabLoadingPage(pageData.ShareSubject ?? pageData.Title ?? "Loading...", pageData.Url);

                // Clears IsCurrentPage on every page of every tab set, so the clicked page is the
                // only current one among them.
                if (Pages != null && Pages.SortedPages != null)
                {
                    foreach (TabSet ts in Pages.TabSets)
                    {
                        foreach (WebPageData wpd in ts.SortedPages)
                        {
                            wpd.IsCurrentPage = false;
                        }
                    }
                }
                pageData.IsCurrentPage = true;

                if (!string.IsNullOrEmpty(pageData.Url))
                {
                    this.ToolBarOverlay?.SetUrl(pageData.Url);
                }

                // The timer is created once and its Tick handler is attached once. Stop followed
                // by Start restarts the 200 ms count, so only the last click is shown. For
                // example, clicks at 0 ms and 150 ms lead to one ShowTab for the second page at
                // 350 ms.
                if (_tabSwitchDebounceTimer == null)
                {
                    _tabSwitchDebounceTimer = new DispatcherTimer();
                    _tabSwitchDebounceTimer.Interval = TimeSpan.FromMilliseconds(200);
                    _tabSwitchDebounceTimer.Tick += TabSwitchDebounce_Tick;
                }
                _tabSwitchDebounceTimer.Stop();
                _tabSwitchDebounceTimer.Start();
			}
		}

        /// <summary>
        /// Stopping the timer first makes each debounce fire once. The pending page is taken and
        /// cleared, then shown, and a visible overlay grid is hidden so the web view appears again.
        /// </summary>
        private void TabSwitchDebounce_Tick(object sender, EventArgs e)
        {
            _tabSwitchDebounceTimer.Stop();

            var pageData = _pendingTabSwitch;
            // A tick with no pending request does nothing.
            if (pageData == null) return;
            _pendingTabSwitch = null;

            ShowTab(pageData);
            DeactivateOverlayTab();

            if (this.OverlayGrid.Visibility == Visibility.Visible)
            {
                OverlayGrid.Visibility = Visibility.Hidden;
                if (this.CurrentWebView != null)
                    this.CurrentWebView.Visibility = Visibility.Visible;
                this.ShowBackgroundBorder(true);
            }
            this.ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
            this.ToolBarOverlay?.ShowWebViewButtons();

            // These steps are queued at Loaded priority, so the loading page is removed and the
            // lists are refreshed only after the new tab has been through layout.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                HideTabLoadingPage();
                UpdateUrlInfoPanelVisibility();
                this.UpdateTabsList();
            }));
        }

		#endregion

		#region New Tab Strip Integration

		/// <summary>
		/// An overlay tab is made active and runs its overlay command, unless the overlay is
		/// already visible. A page tab closes a visible overlay with "closenavigate", becomes the
		/// active tab, and then goes through the same debounce as a compact-panel click.
		/// </summary>
		private void NewTabStrip_TabSelected(object sender, EllaFen.TabbedBrowser.BrowserTab tab)
		{
			if (tab == null)
				return;

			if (tab.IsOverlayTab)
			{
				if (_tabCollection != null && _tabCollection.ActiveTab != tab)
					_tabCollection.ActiveTab = tab;

				if (OverlayGrid.Visibility != Visibility.Visible)
					RunCommand(tab.OverlayCommand, null);
				return;
			}
			// A non-overlay tab without page data has nothing to show, so it is ignored.
			if (tab.PageData == null)
				return;

			if (OverlayGrid.Visibility == Visibility.Visible)
				RunCommand("closenavigate", null);

			if (_tabCollection != null && _tabCollection.ActiveTab != tab)
				_tabCollection.ActiveTab = tab;

            ShowTabLoadingPage(tab.Title ?? "Loading...", tab.Url);

            if (!string.IsNullOrEmpty(tab.Url))
            {
                this.ToolBarOverlay?.SetUrl(tab.Url);
            }

            _pendingTabSwitch = tab.PageData;
            if (_tabSwitchDebounceTimer == null)
            {
                _tabSwitchDebounceTimer = new DispatcherTimer();
                _tabSwitchDebounceTimer.Interval = TimeSpan.FromMilliseconds(200);
                _tabSwitchDebounceTimer.Tick += TabSwitchDebounce_Tick;
            }
            _tabSwitchDebounceTimer.Stop();
            _tabSwitchDebounceTimer.Start();
		}

		/// <summary>
		/// Overlay tabs, tabs without page data and pinned tabs are never closed here.
		/// </summary>
		private void NewTabStrip_TabCloseRequested(object sender, EllaFen.TabbedBrowser.BrowserTab tab)
		{
			if (tab == null || tab.IsOverlayTab)
				return;

			if (tab.PageData == null)
				return;

			if (tab.IsPinned)
				return;

			bool wasActive = tab.IsActive;
			EllaFen.TabbedBrowser.BrowserTab nextTab = null;

			// The neighbour is picked while the tab is still in the list, because its index is
			// needed. The right-hand neighbour is preferred, then the left. For example, closing
			// index 2 of 3 picks index 1, and closing index 0 of 3 picks index 1. A lone tab has
			// no neighbour.
			if (wasActive && _tabCollection != null)
			{
				int index = _tabCollection.Tabs.IndexOf(tab);
				int count = _tabCollection.Tabs.Count;
				if (count > 1)
				{
					if (index + 1 < count)
						nextTab = _tabCollection.Tabs[index + 1];
					else if (index > 0)
						nextTab = _tabCollection.Tabs[index - 1];
				}
			}

			// A page that belongs to a tab set is closed through TabManager; any other page is
			// removed from Pages directly.
			var ownerTabSet = Pages.FindTabSetForPage(tab.PageData);
			if (ownerTabSet != null)
			{
				this.TabManager.CloseTab(tab.PageData);
			}
			else
			{
				Pages.RemovePage(tab.PageData);
			}

			// The Contains check makes this removal harmless if closing the page has already taken
			// the tab off the strip.
			if (_tabCollection != null && _tabCollection.Tabs.Contains(tab))
			{
				_tabCollection.Tabs.Remove(tab);
			}

			// This only matters when the closed tab was the active one. A neighbour with a live
			// page is shown. An overlay neighbour runs its command, or "search" if it has none. In
			// every other case, the "search" command runs.
			if (wasActive)
			{
				if (nextTab?.PageData != null && !nextTab.PageData.IsDisposed)
				{
					ShowTab(nextTab.PageData);
				}
				else if (nextTab != null && nextTab.IsOverlayTab)
				{
					RunCommand(nextTab.OverlayCommand ?? "search", null);
				}
				else if (Pages == null || Pages.SortedPages.Count == 0)
				{
					RunCommand("search", null);
				}
				else
				{
					RunCommand("search", null);
				}
			}

			UpdateTabsList();
		}

		private void NewTabStrip_NewTabRequested(object sender, EventArgs e)
		{
			RunCommand("search", null);
		}

		/// <summary>
		/// Copies the tab's pin state and order onto its page data. A newly pinned tab with a URL
		/// navigates there. The cached collections are then refreshed and saved, so the pin
		/// persists.
		/// </summary>
		private void NewTabStrip_TabPinToggled(object sender, EllaFen.TabbedBrowser.BrowserTab tab)
		{
			if (tab?.PageData == null)
				return;

			tab.PageData.IsPinned = tab.IsPinned;
			tab.PageData.PinnedOrder = tab.PinnedOrder;

			if (tab.IsPinned && !string.IsNullOrEmpty(tab.Url))
			{
				Navigate(tab.Url, false, false);
			}

			Pages?.RefreshCachedCollections();
			Pages?.Save();
		}

		/// <summary>
		/// Does nothing until both the tab collection and Pages exist.
		/// </summary>
		private void SyncTabCollection()
		{
			if (_tabCollection == null || Pages == null)
				return;

			// Collect managed pages: all pages of the tab sets plus the
			// non-empty, live pages of the browse tab set
			var allManagedPages = new HashSet<WebPageData>();
			// Every tab-set page is included even if it is disposed or empty. The add loop below
			// skips those, so they keep an existing tab but never get a new one.
			foreach (TabSet ts in Pages.TabSets)
				foreach (WebPageData p in ts.SortedPages)
					allManagedPages.Add(p);
			foreach (WebPageData p in Pages.BrowseTabSet.RawPages)
				if (!p.IsDisposed && !BrowserPages.IsEmptyTab(p))
					allManagedPages.Add(p);

			// Remove tab strip tabs whose PageData is no longer managed (skip overlay tabs)
			var toRemove = new List<EllaFen.TabbedBrowser.BrowserTab>();
			// Tabs to remove are gathered first and removed after the loop, because changing the
			// collection while enumerating it with foreach throws.
			foreach (var tab in _tabCollection.Tabs)
			{
				if (tab.IsOverlayTab)
					continue;
				if (tab.PageData != null && allManagedPages.Contains(tab.PageData))
					continue;

				TabSet ownerSet = Pages.FindTabSetForPage(tab.PageData);
				bool inBrowseRaw = tab.PageData != null && Pages.BrowseTabSet.RawPages.Contains(tab.PageData);
				MitarenBrowserLog.LogEntry(
					$"[SyncTab] REMOVING tab '{tab.DisplayTitle}' url={tab.Url} — PageData null={tab.PageData == null}, inAllPages=false, ownerTabSet={ownerSet?.Name ?? "none"}, inBrowseRaw={inBrowseRaw}, disposed={tab.PageData?.IsDisposed}");

				// Keep a live browse tab that is still in BrowseTabSet.RawPages
				if (inBrowseRaw && tab.PageData != null && !tab.PageData.IsDisposed)
				{
					MitarenBrowserLog.LogEntry(
						$"[SyncTab] BLOCKED removal of browse tab '{tab.DisplayTitle}' — still in BrowseTabSet.RawPages");
					// A browse page can be left out of the managed set because it is empty while
					// still live in RawPages. Such a tab keeps its existing strip entry.
					continue;
				}
				toRemove.Add(tab);
			}
			foreach (var tab in toRemove)
				_tabCollection.Tabs.Remove(tab);

			// Add missing tabs
			foreach (WebPageData pageData in allManagedPages)
			{
				if (pageData.IsDisposed || BrowserPages.IsEmptyTab(pageData))
					continue;
				// FindByPageData prevents duplicates, so repeated syncs add each page's tab at
				// most once.
				if (_tabCollection.FindByPageData(pageData) == null)
				{
					var tab = EllaFen.TabbedBrowser.BrowserTab.FromPageData(pageData);
					if (tab != null)
						_tabCollection.Tabs.Add(tab);
				}
			}

			SyncTabStripActiveTab(_CurrentBrowserPage);
			SanityCheckTabStripState();
		}

		/// <summary>
		/// Looks up the active tab by page data first, then by browser page. With no page, it takes
		/// the first tab whose page is current and has a ContentPage. If nothing matches, the
		/// active tab stays unchanged. ActiveTab is assigned only when it differs.
		/// </summary>
		private void SyncTabStripActiveTab(MitarenBrowserPage page)
		{
			if (_tabCollection == null)
				return;

			EllaFen.TabbedBrowser.BrowserTab activeTab = null;
			if (page?.PageData != null)
			{
				activeTab = _tabCollection.FindByPageData(page.PageData);
			}
			else if (page != null)
			{
				activeTab = _tabCollection.FindByBrowserPage(page);
			}
			else
			{
				// Page is null — fall back to any current page with a ContentPage.
				activeTab = _tabCollection.Tabs.FirstOrDefault(t =>
					t.PageData != null && t.PageData.IsCurrentPage && t.PageData.ContentPage != null);
			}

			if (activeTab != null && _tabCollection.ActiveTab != activeTab)
				_tabCollection.ActiveTab = activeTab;
		}

		/// <summary>
		/// Show an overlay tab for the Navigate panel (search, history, favorites, etc.).
		/// The overlay tab is an empty placeholder that represents the Navigate overlay.
		/// </summary>
		private void ShowOverlayTab(string overlayCommand)
		{
			if (_tabCollection == null)
				return;

			// If an overlay tab already exists, reuse it — update command and title if needed
			if (_overlayTab != null)
			{
				if (_overlayTab.OverlayCommand != overlayCommand)
				{
					_overlayTab.OverlayCommand = overlayCommand;
					string newTitle;
					switch ((overlayCommand ?? "").ToLowerInvariant())
					{
						case "search": newTitle = "Search"; break;
						case "history": newTitle = "History"; break;
						case "favorites": newTitle = "Favorites"; break;
						case "directory": newTitle = "Directory"; break;
						case "a.i.": newTitle = "A.I."; break;
						case "a.i. insights": newTitle = "A.I. Insights"; break;
						case "recommended": newTitle = "Recommended"; break;
						case "activity": newTitle = "Activity"; break;
						case "summary": newTitle = "Summary"; break;
						default: newTitle = overlayCommand ?? "Overlay"; break;
					}
					_overlayTab.Title = newTitle;
					_overlayTab.Url = "mitaren://" + overlayCommand;
				}
				if (_tabCollection.ActiveTab != _overlayTab)
					_tabCollection.ActiveTab = _overlayTab;
				return;
			}

			// Only the first call creates the tab, and later calls reuse that instance, so this
			// method never adds a second overlay tab.
			_overlayTab = EllaFen.TabbedBrowser.BrowserTab.CreateOverlayTab(overlayCommand);
			_tabCollection.Tabs.Add(_overlayTab);
			_tabCollection.ActiveTab = _overlayTab;
		}

		/// <summary>
		/// Remove the overlay tab from the collection.
		/// </summary>
		private void RemoveOverlayTab()
		{
			// The tab is disposed even if it has already left the collection. Clearing the field
			// makes the next ShowOverlayTab create a fresh tab.
			if (_overlayTab == null || _tabCollection == null)
				return;
			if (_tabCollection.Tabs.Contains(_overlayTab))
				_tabCollection.Tabs.Remove(_overlayTab);
			_overlayTab.Dispose();
			_overlayTab = null;
		}

		/// <summary>
		/// Deactivate the overlay tab (no-op).
		/// </summary>
		private void DeactivateOverlayTab()
		{
		}

		/// <summary>
		/// Only writes log entries and changes nothing. Each tab's URL, title, selection and pin
		/// state are compared with its page data, and the page data is compared with what WebView2
		/// is actually showing.
		/// </summary>
		private void SanityCheckTabStripState()
		{
			if (_tabCollection == null || Pages == null)
				return;

			foreach (var tab in _tabCollection.Tabs)
			{
				var pageData = tab.PageData;
				if (pageData == null)
				{
					MitarenBrowserLog.LogEntry(
						$"[TabSanity] Tab '{tab.DisplayTitle}' (id={tab.Id}) has no PageData");
					continue;
				}

				// Check URL mismatch (tab URL vs PageData URL)
				if (tab.Url != pageData.Url)
				{
					MitarenBrowserLog.LogEntry(
						$"[TabSanity] URL mismatch: tab.Url='{tab.Url}' vs PageData.Url='{pageData.Url}'");
				}

				// Check for CurrentSource vs Url mismatch
				// This detects when the webview shows a different page than what PageData thinks
				string liveUrl = null;
				string liveTitle = null;
				// Any exception while reading the live values is swallowed. The values then stay
				// null, so the live URL and title checks below are skipped.
				try
				{
					liveUrl = pageData.BrowserPage?.webView?.CoreWebView2?.Source;
					liveTitle = pageData.BrowserPage?.webView?.CoreWebView2?.DocumentTitle;
				}
				catch { }

				// An empty live URL or about:blank is not treated as a mismatch.
				if (!string.IsNullOrEmpty(liveUrl) && liveUrl != "about:blank")
				{
					if (pageData.Url != liveUrl)
					{
						MitarenBrowserLog.LogEntry(
							$"[TabSanity] LIVE URL MISMATCH: PageData.Url='{pageData.Url}' but WebView2 shows '{liveUrl}' (liveTitle='{liveTitle}')");
					}
				}

				// Check if live title differs from PageData title
				if (!string.IsNullOrEmpty(liveTitle) && !string.IsNullOrEmpty(pageData.Title))
				{
					if (pageData.Title != liveTitle)
					{
						MitarenBrowserLog.LogEntry(
							$"[TabSanity] LIVE TITLE MISMATCH: PageData.Title='{pageData.Title}' but WebView2 shows '{liveTitle}' (liveUrl='{liveUrl}')");
					}
				}

				// Check title mismatch
				var pageDataTitle = pageData.Title ?? pageData.ShareSubject ?? pageData.Url;
				// The tab title is compared against Title, then ShareSubject, then Url, whichever
				// is the first non-null one. Nothing is logged when either side is empty.
				if (!string.IsNullOrEmpty(tab.Title) && !string.IsNullOrEmpty(pageDataTitle) && tab.Title != pageDataTitle)
				{
					MitarenBrowserLog.LogEntry(
						$"[TabSanity] Title mismatch: tab.Title='{tab.Title}' vs PageData.Title='{pageDataTitle}'");
				}

				// Check selected mismatch
				if (tab.IsActive != pageData.IsCurrentPage)
				{
					MitarenBrowserLog.LogEntry(
						$"[TabSanity] Selected mismatch: tab '{tab.DisplayTitle}' IsActive={tab.IsActive} vs PageData.IsCurrentPage={pageData.IsCurrentPage}");
				}

				// Check pin state mismatch
				if (tab.IsPinned != pageData.IsPinned)
				{
					MitarenBrowserLog.LogEntry(
						$"[TabSanity] Pin mismatch: tab '{tab.DisplayTitle}' IsPinned={tab.IsPinned} vs PageData.IsPinned={pageData.IsPinned}");
				}
			}

			// Check that exactly one tab is active
			int activeCount = _tabCollection.Tabs.Count(t => t.IsActive);
			// An empty strip is not flagged. Having zero active tabs, or two or more, is logged.
			if (activeCount != 1 && _tabCollection.Tabs.Count > 0)
			{
				MitarenBrowserLog.LogEntry(
					$"[TabSanity] Expected 1 active tab, found {activeCount} (total tabs: {_tabCollection.Tabs.Count})");
			}
		}

		/// <summary>
		/// The click is always marked handled, so the routed event stops bubbling to enclosing
		/// elements.
		/// </summary>
		private void CompactTabClose_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			MitarenBrowserLog.LogEntry($"CompactTabClose_Click: Button clicked, sender={sender?.GetType().Name}");

			WebPageData pageData = btn?.Tag as WebPageData;
			if (pageData != null)
			{
				MitarenBrowserLog.LogEntry($"CompactTabClose_Click: PageData found - Url={pageData.Url}, Title={pageData.Title}, IsPinned={pageData.IsPinned}");

				var ownerTabSet = Pages.FindTabSetForPage(pageData);
				// A page from a non-persisted tab set closes at once, with no animation and no pin
				// check. If no sorted pages remain, the window slides up and hides.
				if (ownerTabSet != null && ownerTabSet.IsPersisted == false)
				{
					MitarenBrowserLog.LogEntry($"CompactTabClose_Click: Closing tab from tabset {ownerTabSet.Name}");
					this.TabManager.CloseTab(pageData);
					UpdateTabsList();
					if (Pages == null || Pages.SortedPages.Count == 0)
						this.SlideUpAndHide();
					e.Handled = true;
					return;
				}

				if (pageData.IsPinned)
				{
					MitarenBrowserLog.LogEntry($"CompactTabClose_Click: Tab is pinned, cannot close");
					e.Handled = true;
					return;
				}

				// Find the TabItemBorder ancestor for animation
				DependencyObject parent = btn;
				Border tabBorder = null;

				int depth = 0;
				// The walk up the visual tree is capped at 20 levels. If no Border named
				// TabItemBorder is found, the tab is deleted immediately without animation.
				while (parent != null && depth < 20)
				{
					parent = VisualTreeHelper.GetParent(parent);
					depth++;
					if (parent is Border b && b.Name == "TabItemBorder")
					{
						tabBorder = b;
						MitarenBrowserLog.LogEntry($"CompactTabClose_Click: Found TabItemBorder at depth {depth}");
						break;
					}
				}

				if (tabBorder != null)
				{
					MitarenBrowserLog.LogEntry($"CompactTabClose_Click: Starting animation for tab");
					AnimateTabDeletion(tabBorder, pageData);
				}
				else
				{
					MitarenBrowserLog.LogEntry($"CompactTabClose_Click: TabItemBorder not found, deleting immediately");
					DeleteTabWithNavigation(pageData);
				}
			}
			else
			{
				MitarenBrowserLog.LogEntry($"CompactTabClose_Click: No PageData found in button tag");
			}

			e.Handled = true;
		}

		/// <summary>
		/// The browser page is closed and disposed before the animation, so only the tab's visual
		/// fades out. Over 300 ms, the tab fades to 0, shrinks to 0.7 and slides down 50 units. The
		/// property paths expect the RenderTransform to be a TransformGroup with a ScaleTransform
		/// at index 0 and a TranslateTransform at index 1. Any exception while setting up or
		/// starting the storyboard goes to the catch, which deletes the tab without animation.
		/// </summary>
		private void AnimateTabDeletion(Border tabBorder, WebPageData pageData)
		{
			MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Starting animation for tab - Url={pageData.Url}");

			if (pageData.BrowserPage != null && !pageData.BrowserPage.IsDisposed)
				pageData.BrowserPage.CloseAndDispose();

			try
			{
				var storyboard = new Storyboard();

				var opacityAnimation = new DoubleAnimation
				{
					From = 1.0,
					To = 0.0,
					Duration = TimeSpan.FromMilliseconds(300),
					EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
				};

				var scaleXAnimation = new DoubleAnimation
				{
					From = 1.0,
					To = 0.7,
					Duration = TimeSpan.FromMilliseconds(300),
					EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
				};

				var scaleYAnimation = new DoubleAnimation
				{
					From = 1.0,
					To = 0.7,
					Duration = TimeSpan.FromMilliseconds(300),
					EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
				};

				var translateYAnimation = new DoubleAnimation
				{
					From = 0.0,
					To = 50.0,
					Duration = TimeSpan.FromMilliseconds(300),
					EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
				};

				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Setting up animation targets");

				Storyboard.SetTarget(scaleXAnimation, tabBorder);
				Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

				Storyboard.SetTarget(scaleYAnimation, tabBorder);
				Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

				Storyboard.SetTarget(translateYAnimation, tabBorder);
				Storyboard.SetTargetProperty(translateYAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.Y)"));

				Storyboard.SetTarget(opacityAnimation, tabBorder);
				Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));

				storyboard.Children.Add(scaleXAnimation);
				storyboard.Children.Add(scaleYAnimation);
				storyboard.Children.Add(translateYAnimation);
				storyboard.Children.Add(opacityAnimation);

				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Animations added to storyboard, attaching Completed handler");

				// Deletion waits for the storyboard to complete, so the tab stays in the list
				// until the fade has finished.
				storyboard.Completed += (s, e) =>
				{
					MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Animation completed, calling DeleteTabWithNavigation");
					DeleteTabWithNavigation(pageData);
				};

				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Beginning animation");
				// The storyboard is begun on the tab border as a controllable storyboard.
				storyboard.Begin(tabBorder, true);
				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: Animation started successfully");
			}
			catch (Exception ex)
			{
				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: ERROR - {ex.Message}");
				MitarenBrowserLog.LogEntry($"AnimateTabDeletion: StackTrace - {ex.StackTrace}");
				DeleteTabWithNavigation(pageData);
			}
		}

		#endregion
	}
}
