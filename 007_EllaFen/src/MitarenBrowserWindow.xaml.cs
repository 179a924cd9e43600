using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;
using MimeKit;
using TelmeTo;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using EllaFen.TabbedBrowser;


namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MitarenBrowserWindow.xaml
    /// </summary>
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, EllaFen.TabbedBrowser.ITabHost
    {
        MitarenBrowserOverlayPage OverlayPage;
        BrowserHomePage _homePage;

		private TabbedBrowser.BrowserTabCollection _tabCollection;
		
		private TabbedBrowser.BrowserTab _overlayTab; // The "Browser & Tabs" overlay tab
		private bool _intentionallyVisible;


		public const string HOME_PAGE_URL = "mitaren:home";


		// Track current window components
		public static string CacheFolderPath;
		public static BrowserSettings Settings;
		public static SearchHistory SearchHistory;
		public static BrowserHistory BrowserHistory;
		public static BrowserFavorites Favorites;
		public static BrowserPages Pages;
		public static BrowserCredentialManager CredentialManager;

		public static MitarenBrowserWindow CurrentBrowserWindow;

		private MitarenBrowserPage _CurrentBrowserPage;
		private bool _showShareFormOnNavigationCompleted;

		// Share panel web view state
		private bool _sharePanelWebViewInitialized;
		private string _currentSharePanelAction;

		public void RequestShareForm()
		{
			_showShareFormOnNavigationCompleted = true;
		}

		// Tab mode — attach only

		public bool IsAttachMode { get; private set; }

		public void EnableAttachMode()
		{
			IsAttachMode = true;
			if (OverlayPage != null)
				OverlayPage.ShowAttachButton(true);
		}

        public void DisableAttachMode()
        { 
            IsAttachMode = false;
            if (OverlayPage != null)
                OverlayPage.ShowAttachButton(false);
		}

		#region Summarize call flow

		/// <summary>Called by wizard overlay to inject the AI summary page</summary>
		public void SetSummaryPage(Page page, Action refreshAction)
		{
			if (OverlayPage == null) return;
			OverlayPage.SummaryPage = page;
			OverlayPage.OnSummaryRequested = refreshAction;
		}
		#endregion

		#region Share integration

		public static string ApiWwwRoot { get; set; }

		/// <summary>
		/// Returns the JSON array of the user's open drafts
		/// (query=drafts&flag=open), passed to the share panel so it can offer
		/// "Create a new post" or "Update an existing post".
		/// </summary>
		public static Func<string> GetOpenDraftsJson { get; set; }

		/// <summary>
		/// Returns the Mitaren user token from the MainWindow's API client.
		/// </summary>
		public static Func<string> GetMitarenToken { get; set; }

		/// <summary>
		/// Returns the current Mitaren user's email, or null when signed out.
		/// </summary>
		public static Func<string> GetMitarenUserEmail { get; set; }

		/// <summary>
		/// Returns this installation's ID.
		/// </summary>
		public static Func<string> GetMitarenInstallationId { get; set; }

		/// <summary>
		/// Clears the current Mitaren user token from the app and API client.
		/// </summary>
		public static Action UnlinkMitarenAccount { get; set; }

		public void UpdateFolderCounts(int nNew, int nFlagged, int nQueued)
		{
			ToolBarOverlay.UpdateFolderCounts(nNew, nFlagged, nQueued);
		}

		#endregion


		// Track navigation history for browser
		private List<string> _navHistory = new List<string>();
		private int _navHistoryIndex = -1;

		// Mouse motion
		private System.Windows.Point lastPos = new System.Windows.Point(0, 0);
		#region Individual overlay page handlers

		int _zoomLevel = 100;

		#endregion


		public MitarenBrowserWindow(Window WindowToOverlay, BrowserSettings settings)
		{
			MitarenLogger.LogEvent("Browser: Constructor started (new window)");

			// Track current window components
			CurrentBrowserWindow = this;
			Settings = settings;
			var UserDir = Settings.GetSetting("UserDir");

			// Reset history
			if (BrowserHistory == null) BrowserHistory = new BrowserHistory(UserDir);
			if (Favorites == null) Favorites = new BrowserFavorites(UserDir);
			if (SearchHistory == null) SearchHistory = new SearchHistory(UserDir);

			// Reset favorites
			if (Favorites == null) Favorites = new BrowserFavorites(UserDir);

			// Reset browser pages
			if (Pages == null) Pages = new BrowserPages(UserDir);

			// Initialize tab manager
			if (TabManager == null)
			{
				// TabManager is created only once per window, and its BrowserEventHandler is set
				// here alone. It is not changed by SetActiveTab.
				TabManager = new TabManager(Pages, this);
				TabManager.BrowserEventHandler = _CurrentBrowserPage_BrowserEvent;
			}
				
			
			// Credential manager for login handling
			if (CredentialManager == null) CredentialManager = new BrowserCredentialManager(UserDir);


			// Assure browser cache folder
			CacheFolderPath = Path.Combine(UserDir, "Cache");
			if (!Directory.Exists(CacheFolderPath)) Directory.CreateDirectory(CacheFolderPath);


			// InitializeComponent must run before any named element such as LogList, TabsPanel or
			// NewTabStrip is used below.
			InitializeComponent();
			SetResourceReference(BackgroundProperty, "BrowserBackground");
			
			ControlBox.RegisterWindow(this, "BrowserWindow",
				"Browser", false);

			// Sidebar log (debug feed)
			LogList.DataContext = MitarenBrowserLog.Entries;

			// Tab panel (live from Pages collection)
			TabsPanel.DataContext = Pages;

			// Tab count (live)
			TabCountText.DataContext = Pages;

			// Tab overview button panel
			TabButtonPanel.DataContext = Pages;

			// Tab strip bound to BrowserPages
			CompactTabsPanel.DataContext = Pages;

		// Initialize new TabbedBrowser tab strip.
		_tabCollection = new TabbedBrowser.BrowserTabCollection();
		NewTabStrip.TabCollection = _tabCollection;

		// Populate with existing tabs from BrowserPages
		_tabCollection.SyncFromBrowserPages(Pages);

		// Bind tab count to Pages
		ToolBarOverlay.SetBinding(BrowserToolBarOverlay.TabCountProperty,
			new System.Windows.Data.Binding("TabCount") { Source = Pages });

		// Share panel initial state
		SharePanel.Visibility = Visibility.Collapsed;

		// Wire window into panel, then overlay
		SetWindowToOverlay(WindowToOverlay);

			AnimatedShow();

			// Start timed checks and events
			StartTimer();

			// Start periodic URL sync timer
			StartUrlSyncTimer();

			// Start orphan sweep timer
			StartOrphanSweepTimer();

			// Hook up navigation events for frame (used for home page and other content pages)
			BrowserFrame.Navigated += BrowserFrame_Navigated;

			// Get last settings

			// Overlay
			var strOverlayTab = Settings.GetSetting("LastBrowserOverlayTab");

			// Pinned (read BEFORE creating OverlayPage so Search tab uses correct state)
			var strPinned = Settings.GetSetting("BrowserWindow_Pinned");
			// Read before the OverlayPage is created, so the page is built with the saved pinned
			// state. A missing or unparsable value leaves Pinned at its default.
			bool bPinned;
            if (!String.IsNullOrEmpty(strPinned))
            {
				if (bool.TryParse(strPinned, out bPinned))
				{
					Pinned = bPinned;
				}
			}

			// Tab bar pinned
			var strToolbarPinned = Settings.GetSetting("BrowserWindow_ToolbarPinned");
			bool toolbarPin;
            if (!String.IsNullOrEmpty(strToolbarPinned))
            {
				if (bool.TryParse(strToolbarPinned, out toolbarPin))
				{
					ToolbarPinned = toolbarPin;
				}
			}

            // An empty or missing saved tab falls back to "search"; the same string both builds
            // the overlay page and is run as the first command.
            var strTab = !String.IsNullOrEmpty(strOverlayTab) ? strOverlayTab : "search";

			// Track overlay page (overlay to the browser page)
			MitarenLogger.LogEvent("Browser: Creating OverlayPage with tab: " + strTab);
			OverlayPage = new MitarenBrowserOverlayPage(strTab);
	

            OverlayPage.OverlayEvent += new MitarenBrowserOverlayPage.OverlayEventHandler(delegate (string strEvent, 
				object param)
            {
                RunCommand(strEvent, param);
            });

			ToolBarOverlay.OverlayEvent += new OverlayEventHandler(delegate (string strEvent,
                object param)
            {
                RunCommand(strEvent, param);
            });

		// Generate the initial tab strip on load
		TabsList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

		// Show the overlay page; the overlay only overlays the browser frame
		MitarenLogger.LogEvent("Browser: Navigating OverlayFrame to OverlayPage");
			OverlayFrame.Navigate(OverlayPage);

			// Create and show home page by default. Opened tabs swap from here.
			_homePage = new BrowserHomePage();
			_homePage.TabClicked += delegate (string cmd) { RunCommand(cmd, null); };
			BrowserFrame.Navigate(_homePage);

			// Show the appropriate overlay bar page (this also shows the browser & overlay grid & back button as needed)
			MitarenLogger.LogEvent("Browser: RunCommand(" + strTab + ") - showing overlay");
			// Runs after both frames have content, because the command decides whether the overlay
			// grid or the browser grid is shown.
			RunCommand(strTab, null);
			MitarenLogger.LogEvent(String.Format("Browser: After RunCommand({0}) - OverlayGrid.Visibility={1}, BrowserGrid.Visibility={2}",
				strTab, OverlayGrid.Visibility, BrowserGrid.Visibility));

			// Update URL info panel visibility based on right panel state
			UpdateUrlInfoPanelVisibility();

			_isCompactTabsMinimized = false;

			ShowCompactTabsPanelAnimated();
			
			Activated += MitarenBrowserWindow_Activated;

			// Defensive: catch any other code path that calls Show() on this window directly.
			// If no one has bracketed that call with _intentionallyVisible=true,
			// we hide right after the current dispatch frame unwinds.
			IsVisibleChanged += MitarenBrowserWindow_IsVisibleChanged;
		}


		private void MitarenBrowserWindow_Activated(object sender, EventArgs e)
		{
			if (OverlayGrid.Visibility == Visibility.Collapsed)
			{
				// Focus goes to the web view only when the overlay is collapsed, so an open
				// overlay keeps keyboard focus.
				if (_CurrentBrowserPage?.webView != null)
				{
					// Delay slightly to allow window activation to complete
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
					{
						try
						{
							// Checked again inside the callback because the current page can
							// change or be cleared before the Background-priority work runs.
							if (_CurrentBrowserPage?.webView != null)
							{
								_CurrentBrowserPage.webView.Focus();
							}
						}
						catch { }
					}));
				}
			}
		}

		private void MitarenBrowserWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only unrequested shows are undone: AnimatedShow sets _intentionallyVisible before
			// Show(), and Hide() clears it, so a Show() not bracketed that way is hidden again.
			if ((bool)e.NewValue && !_intentionallyVisible)
			{
				// Deferred at Send priority rather than hidden inside the handler, so the show in
				// progress can unwind first; the flag and IsVisible are checked again because
				// either may change before the callback runs.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (IsVisible && !_intentionallyVisible)
						Hide();
				}), DispatcherPriority.Send);
			}
		}

		private void AnimatedShow()
		{
			// Must be set before Show(), because IsVisibleChanged fires during Show() and would
			// otherwise schedule an immediate Hide.
			_intentionallyVisible = true;
			Show();
			return;

		}

		/// <summary>
		/// This hides Window.Hide rather than overriding it, so calls made through a Window
		/// reference skip clearing _intentionallyVisible.
		/// </summary>
		public void Hide()
		{
			_intentionallyVisible = false;
			base.Hide();
		}

		public void ShowBackgroundBorder(bool bShow)
		{
			Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 340));

			// Start the animation
			DoubleAnimation opacityAnimation = new DoubleAnimation(1, duration);
			DoubleAnimation opacityAnimationRev = new DoubleAnimation(0, duration);

			if (bShow) BackgroundBorder.BeginAnimation(OpacityProperty, opacityAnimation);
			else BackgroundBorder.BeginAnimation(OpacityProperty, opacityAnimationRev);
		}


		public static string LocalWebRoot { get; set; }

		public TabManager TabManager { get; private set; }

		public void NewBrowserPage(string url, bool isIncognito = false)
		{
			MitarenLogger.LogCommand(("MitarenBrowserWindow.NewBrowserPage(" + url + ")"));
			MitarenLogger.LogActivity("Browser: new tab — " + url);

			// Create browser page
			CurrentBrowserPage = new MitarenBrowserPage(url, isIncognito);
		}

		public void ShowHomePage()
		{
			if (_homePage == null)
			{
				_homePage = new BrowserHomePage();
				_homePage.TabClicked += delegate (string cmd) { RunCommand(cmd, null); };
			}
			BrowserFrame.Navigate(_homePage);
		}

		public MitarenBrowserPage CurrentBrowserPage
		{
			get { return _CurrentBrowserPage; }
			set
			{
				SetActiveTab(value);
			}
		}

		/// <summary>
		/// Central method to switch the active browser page.
		/// </summary>
		public void SetActiveTab(MitarenBrowserPage page)
		{
			// Captured before _CurrentBrowserPage is replaced, so the log records both the source
			// and destination tab.
			string srcUrl = _CurrentBrowserPage?.PageData?.Url;
			string srcTitle = _CurrentBrowserPage?.PageData?.Title;
			string dstUrl = page?.PageData?.Url;
			string dstTitle = page?.PageData?.Title;
			MitarenBrowserLog.LogEntry($"[TabLife] SetActiveTab — switching from [{srcTitle} | {srcUrl}] → [{dstTitle} | {dstUrl}]");

			// Unsubscribe from old
			if (_CurrentBrowserPage != null)
			{
				// Unsubscribe before switching so events from a page that is no longer active do
				// not reach the handler. Subscribing again without this would make the handler
				// fire twice.
				_CurrentBrowserPage.BrowserEvent -= _CurrentBrowserPage_BrowserEvent;
			}

			_CurrentBrowserPage = page;

			// Clear IsCurrentPage for ALL pages across ALL tab sets
			if (Pages != null)
			{
				// Every page in every tab set is cleared first, so at most one entry is marked
				// current after the switch. Passing null leaves no browser page marked current.
				foreach (var set in Pages.TabSets)
				{
					foreach (var fp in set.SortedPages) fp.IsCurrentPage = false;
				}
			}

			// Subscribe to new
			if (_CurrentBrowserPage != null)
			{
				_CurrentBrowserPage.BrowserEvent += _CurrentBrowserPage_BrowserEvent;
				MitarenLogger.LogActivity("Browser: tab switch — " + (_CurrentBrowserPage.PageData?.Title ?? "(untitled)") + " (" + _CurrentBrowserPage.PageData?.Url + ")");
				_CurrentBrowserPage.AnimateIn();

				// Prefer direct reference; fall back to search.
				if (_CurrentBrowserPage.PageData != null)
					_CurrentBrowserPage.PageData.IsCurrentPage = true;
				else if (Pages != null)
				{
					// Fallback for pages that have no PageData back-reference: a linear search
					// across all tab sets by BrowserPage identity.
					var pd = Pages.TabSets.SelectMany(t => t.SortedPages)
						.FirstOrDefault(p => p.BrowserPage == _CurrentBrowserPage);
					if (pd != null) pd.IsCurrentPage = true;
				}

				SyncUrlBar(true);

				// Refresh share panel if showing (share panel is window-level)
				if (SharePanel.Visibility == Visibility.Visible && _currentSharePanelAction != null)
				{
					ShowSharePanelWithAction(_currentSharePanelAction);
				}
			}

			// Sync tab strip highlight — find the BrowserTab that wraps this page
			SyncTabStripActiveTab(page);
		}

		/// <summary>
		/// Show an existing browser page without navigating.
		/// Used by the tab strip to switch between browsing tabs.
		/// </summary>
		public void ShowBrowserPage(MitarenBrowserPage page)
		{
			if (page == null) return;
			SetActiveTab(page);
			// Navigate only when the frame is not already showing this page; navigating to the
			// same page would add a history entry for no reason.
			if (BrowserFrame.Content != page)
				BrowserFrame.Navigate(page);
		}

		/// <summary>
		/// Switch to a tab's content. If the tab has a ContentPage (home, options, etc.),
		/// navigate BrowserFrame to it. If it has a BrowserPage (live webview), show that.
		/// </summary>
		public void ShowTab(WebPageData pageData)
		{
			if (pageData == null) return;

			MitarenBrowserLog.LogEntry($"[TabLife] ShowTab — url=\"{pageData.Url}\", title=\"{pageData.Title}\", hasBrowserPage={pageData.BrowserPage != null}, hasContentPage={pageData.ContentPage != null}");

			// Content pages are checked before browser pages. SetActiveTab(null) detaches web view
			// events, and IsCurrentPage is then set by hand because SetActiveTab only marks
			// browser pages.
			if (pageData.ContentPage != null)
			{
				// Content page tab (home, options, settings page)
				SetActiveTab(null);
				pageData.IsCurrentPage = true;
				BrowserFrame.Navigate(pageData.ContentPage);

				// Sync TabCollection so the tab strip shows the correct active state
				if (_tabCollection != null)
				{
					var tab = _tabCollection.FindByPageData(pageData);
					if (tab != null && _tabCollection.ActiveTab != tab)
						_tabCollection.ActiveTab = tab;
				}
			}
			else if (pageData.BrowserPage != null && !pageData.BrowserPage.IsDisposed)
			{
				ShowBrowserPage(pageData.BrowserPage);
			}
			else if (!string.IsNullOrEmpty(pageData.Url))
			{
				// Tab never attached — re-open in a new browser page
				var newPage = new MitarenBrowserPage(pageData.Url, false);
				pageData.BrowserPage = newPage;
				newPage.PageData = pageData;
				ShowBrowserPage(newPage);
			}
		}

		// -----------------------------------------------------------------------
		//  Share panel — uses a WebView2 to host wizard/panel.html.
		// -----------------------------------------------------------------------

		/// <summary>
		/// Unwrap known social-network outbound-redirect URLs so the shared URL is
		/// the actual destination rather than a tracking
		/// redirect (e.g. l.facebook.com/l.php?u=...).
		/// </summary>
		private static string ResolveRedirectUrl(string url)
		{
			// Null and empty input are returned unchanged. A relative or malformed URL throws in
			// the Uri constructor and is also returned unchanged.
			if (string.IsNullOrEmpty(url)) return url;
			try
			{
				var uri = new Uri(url);
				var host = uri.Host.ToLowerInvariant();
				var path = uri.AbsolutePath.ToLowerInvariant();

				// Facebook:  l.facebook.com/l.php?u=<encoded-url>
				if (host.EndsWith(".facebook.com") && path == "/l.php")
				{
					var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
					var u = qs["u"];
					// The unwrapped value is used only if it is an absolute URI; otherwise the
					// original redirect URL is kept.
					if (!string.IsNullOrEmpty(u) && Uri.IsWellFormedUriString(u, UriKind.Absolute))
					{
						MitarenLogger.LogEvent("[Redirect] Resolved Facebook l.php → " + u);
						return u;
					}
				}

				// Google:  google.com/url?q=<encoded-url>
				if (host.Contains("google.") && path == "/url")
				{
					var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
					// "url" takes precedence over "q" when both are present.
					var u = qs["url"] ?? qs["q"];
					if (!string.IsNullOrEmpty(u) && Uri.IsWellFormedUriString(u, UriKind.Absolute))
					{
						MitarenLogger.LogEvent("[Redirect] Resolved Google /url → " + u);
						return u;
					}
				}

				// YouTube:  youtube.com/redirect?q=<encoded-url>
				if (host.Contains("youtube.com") && path == "/redirect")
				{
					var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
					var u = qs["q"];
					if (!string.IsNullOrEmpty(u) && Uri.IsWellFormedUriString(u, UriKind.Absolute))
					{
						MitarenLogger.LogEvent("[Redirect] Resolved YouTube /redirect → " + u);
						return u;
					}
				}
			}
			catch { /* ignore */ }
			return url;
		}

		private async void ShowSharePanelWithAction(string action)
		{
			// Ensure CurrentPageData is populated from the current browser page
			EnsureSharePanelData();

			// If there is no URL from either the page data or the web view, nothing is shown and
			// the previous action is kept.
			var pageUrl = CurrentPageData?.Url ?? CurrentBrowserPage?.webView?.Source?.AbsoluteUri ?? "";
			if (string.IsNullOrEmpty(pageUrl)) return;

			var title = Uri.EscapeDataString(CurrentPageData?.Title ?? "");
			var thumb = CurrentPageData?.Thumbnail ?? "";
			var thumbParam = Uri.EscapeDataString(thumb);
			var desc = Uri.EscapeDataString(CurrentPageData?.Description ?? "");
			MitarenLogger.LogEvent($"ShowSharePanelWithAction({action}): url='{pageUrl}', title='{CurrentPageData?.Title ?? "NULL"}', thumbnail='{thumb}', ThumbnailUrl='{CurrentPageData?.ThumbnailUrl ?? "NULL"}', isImageUrl={WebPageData.IsImageUrl(pageUrl)}");

			// When a local wwwroot folder exists, the panel is loaded from the virtual host mapped
			// to it below; otherwise it comes from ApiBaseUrl. The api parameter always carries
			// ApiBaseUrl.
			var apiBase = !string.IsNullOrEmpty(ApiWwwRoot) && System.IO.Directory.Exists(ApiWwwRoot)
				? "https://api.mitaren.app"
				: ApiBaseUrl;
			var panelUrl = apiBase + "/wizard/panel.html?action=" + action +
				"&url=" + Uri.EscapeDataString(pageUrl) +
				"&title=" + title +
				"&thumb=" + thumbParam +
				"&desc=" + desc +
				"&api=" + Uri.EscapeDataString(ApiBaseUrl);
			try
			{
				// An empty array "[]" is left out to keep the URL short. A delegate that is unset
				// or throws simply omits drafts.
				var drafts = GetOpenDraftsJson?.Invoke();
				if (!string.IsNullOrEmpty(drafts) && drafts != "[]")
					panelUrl += "&drafts=" + Uri.EscapeDataString(drafts);
			}
			catch (Exception) { /* drafts optional — panel still works without them */ }

			GrowPanel(SharePanel);

			// Set up only once per window. If setup fails, the flag stays false, so the next call
			// retries and this call returns without navigating.
			if (!_sharePanelWebViewInitialized)
			{
				try
				{
					await SharePanelWebView.EnsureCoreWebView2Async();
					SharePanelWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
					if (!string.IsNullOrEmpty(ApiWwwRoot) && System.IO.Directory.Exists(ApiWwwRoot))
					{
						SharePanelWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
							"api.mitaren.app", ApiWwwRoot,
							CoreWebView2HostResourceAccessKind.Allow);
					}
					SharePanelWebView.CoreWebView2.NavigationStarting += (s, e) =>
					{
						if (e.Uri.StartsWith("mitaren://"))
						{
							e.Cancel = true;
							HandleSharePanelProtocol(e.Uri);
						}
					};
					_sharePanelWebViewInitialized = true;
				}
				catch (Exception ex)
				{
					MitarenLogger.LogEvent("SharePanelWebView init failed: " + ex.Message);
					return;
				}
			}

			// Saved only when a navigation is about to happen, so a tab switch or refresh can
			// reopen the panel with the same action.
			_currentSharePanelAction = action;
			MitarenLogger.LogEvent($"Browser: ShowSharePanelWithAction({action}) → {panelUrl}");
			SharePanelWebView.CoreWebView2.Navigate(panelUrl);
		}

		/// <summary>
		/// Handle mitaren:// protocol messages from the panel WebView's JS.
		/// wizard-confirm → build data dict + raise "shareconfirm" event
		/// panel-refresh → re-show with fresh metadata
		/// </summary>
		private void HandleSharePanelProtocol(string uri)
		{
			try
			{
				var parsed = new Uri(uri);
				var qs = System.Web.HttpUtility.ParseQueryString(parsed.Query);
				// Both hosts are handled the same way. Missing query values become "" and action
				// defaults to "share".
				if (parsed.Host == "wizard-confirm" || parsed.Host == "panel-confirm")
				{
					var data = new Dictionary<string, object>
					{
						{ "url",         qs["url"]   ?? "" },
						{ "title",       qs["title"] ?? "" },
						{ "description", qs["desc"]  ?? "" },
						{ "thumbnailUrl", qs["thumb"] ?? "" },
						{ "action",      qs["action"] ?? "share" },
						{ "shareLink",   true },
						{ "draftId",     qs["draftId"] ?? "" },
					};
					// Only navigate for drafts (openUrl param present) —
					// social/image shares stay on the current page
					var openUrl = qs["openUrl"];
					// Only draft confirmations carry openUrl, so only they open a new browser and
					// set shareTarget. The panel shrinks and the event is raised in both cases.
					if (!string.IsNullOrEmpty(openUrl))
					{
						data["shareTarget"] = qs["shareTarget"] ?? "";
						NewBrowser(openUrl, false);
					}
						ShrinkPanel(SharePanel);
						OnOverlayEvent("shareconfirm", data);
					}
					else if (parsed.Host == "panel-refresh")
					{
						// Clear cached metadata so ShowSharePanelWithAction gets fresh values
						if (CurrentPageData != null)
						{
							// Clearing the cached fields makes EnsureSharePanelData fetch fresh
							// values when the panel is shown again.
							CurrentPageData.Title = null;
							CurrentPageData.Subject = null;
							CurrentPageData.Description = null;
							CurrentPageData.ThumbnailUrl = null;
							CurrentPageData.Ico = null;
							MitarenLogger.LogEvent("HandleSharePanelProtocol: panel-refresh — cleared cached metadata");
						}
						ShowSharePanelWithAction(_currentSharePanelAction ?? "share");
					}
				else if (parsed.Host == "panel-close")
				{
					ShrinkPanel(SharePanel);
				}
			}
			catch (Exception ex)
			{
				MitarenLogger.LogEvent("HandleSharePanelProtocol error: " + ex.Message);
			}
		}
	}
}
