using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace EllaFen.TabbedBrowser
{
    /// <summary>
    /// Represents a single browser tab. Wraps MitarenBrowserPage with WPF-bindable properties.
    /// </summary>
    public class BrowserTab : INotifyPropertyChanged, IDisposable
    {
        private string _title;
        private string _url;
        private string _faviconUrl;
        private bool _isActive;
        private bool _isLoading;
        private bool _isDisposed;
        private bool _isPinned;
        private long _pinnedOrder;
        private bool _isPlayingAudio;
        private bool _isMuted;
        private string _thumbnailPath;
        private MitarenBrowserPage _browserPage;
        private Page _contentPage;
        private WebPageData _pageData;
        private bool _isSearchTab;
        private bool _isOverlayTab;
        private string _overlayCommand; // "history", "search", "favorites", etc.

        /// <summary>
        /// A null URL becomes "about:blank", and the title starts out equal to the URL. The Id is
        /// the first 8 hex characters of a new Guid, so it is short but not guaranteed unique.
        /// </summary>
        public BrowserTab(string url, bool isIncognito = false)
        {
            _url = url ?? "about:blank";
            _title = _url;
            IsIncognito = isIncognito;
            Id = Guid.NewGuid().ToString("N").Substring(0, 8);
            CreatedAt = DateTime.Now;
        }

        /// <summary>
        /// Create a BrowserTab wrapping an existing WebPageData (used when adopting pre-existing pages).
        /// </summary>
        public static BrowserTab FromPageData(WebPageData pageData)
        {
            // A null page data gives a null tab instead of throwing, and callers check for that.
            if (pageData == null) return null;

            var tab = new BrowserTab(pageData.Url ?? "about:blank", false);
            tab._pageData = pageData;
            // The title falls back from Title to ShareSubject to Url, so a page with no title
            // still shows something.
            tab._title = pageData.Title ?? pageData.ShareSubject ?? pageData.Url;
            tab._isPinned = pageData.IsPinned;
            tab._pinnedOrder = pageData.DisplayOrder;
            tab._faviconUrl = pageData.FaviconUrl ?? pageData.Ico;
            tab._isSearchTab = (pageData.Url ?? "").StartsWith("mitaren://search", StringComparison.OrdinalIgnoreCase);

            // Adopt existing MitarenBrowserPage if present
            if (pageData.BrowserPage != null && !pageData.BrowserPage.IsDisposed)
            {
                tab._browserPage = pageData.BrowserPage;
                tab._browserPage.BrowserEvent += tab.OnBrowserEvent;
            }
            if (pageData.ContentPage != null)
            {
                tab._contentPage = pageData.ContentPage;
            }

            return tab;
        }

        /// <summary>
        /// Create an overlay tab for a non-page UI (history, favorites, directory, etc.).
        /// This tab's ContentPage will be set directly by the host when the overlay is shown.
        /// </summary>
        public static BrowserTab CreateOverlayTab(string overlayCommand)
        {
            string title;
            // The lookup ignores case, but the command is stored exactly as passed in. IsSearchTab
            // uses an exact, case-sensitive comparison, so "Search" gets the title "Search" but
            // IsSearchTab stays false.
            switch ((overlayCommand ?? "").ToLowerInvariant())
            {
                case "search": title = "Search"; break;
                case "history": title = "History"; break;
                case "favorites": title = "Favorites"; break;
                case "directory": title = "Directory"; break;
                case "a.i.": title = "A.I."; break;
                case "a.i. insights": title = "A.I. Insights"; break;
                case "recommended": title = "Recommended"; break;
                case "activity": title = "Activity"; break;
                case "summary": title = "Summary"; break;
                default: title = overlayCommand ?? "Overlay"; break;
            }

            var tab = new BrowserTab("mitaren://" + overlayCommand, false);
            tab._title = title;
            tab._isOverlayTab = true;
            tab._overlayCommand = overlayCommand;
            tab._isSearchTab = (overlayCommand == "search");
            return tab;
        }
        #region Properties

        /// <summary>Unique ID for this tab instance</summary>
        public string Id { get; }

        /// <summary>When this tab was created</summary>
        public DateTime CreatedAt { get; }

        /// <summary>Whether this is an incognito tab</summary>
        public bool IsIncognito { get; }

        /// <summary>True when the browser created a temporary search tab for result content.</summary>
        public bool IsSearchTab
        {
            get => _isSearchTab;
            set => SetField(ref _isSearchTab, value);
        }

        /// <summary>True if this tab is showing an overlay UI (History, Favorites, etc.).</summary>
        public bool IsOverlayTab
        {
            get => _isOverlayTab;
            set => SetField(ref _isOverlayTab, value);
        }

        /// <summary>The overlay command name (e.g. "history", "search") when IsOverlayTab is true.</summary>
        public string OverlayCommand
        {
            get => _overlayCommand;
            set => SetField(ref _overlayCommand, value);
        }

        /// <summary>Page title shown in tab strip</summary>
        public string Title
        {
            get => _title;
            // DisplayTitle is computed from Title and Url, so a change to either one has to notify
            // DisplayTitle as well.
            set { if (SetField(ref _title, value)) OnPropertyChanged(nameof(DisplayTitle)); }
        }

        /// <summary>Current URL of this tab</summary>
        public string Url
        {
            get => _url;
            set { if (SetField(ref _url, value)) OnPropertyChanged(nameof(DisplayTitle)); }
        }

        /// <summary>Favicon URL for this tab</summary>
        public string FaviconUrl
        {
            get => _faviconUrl;
            set => SetField(ref _faviconUrl, value);
        }

        /// <summary>Whether this tab is currently active (visible)</summary>
        public bool IsActive
        {
            get => _isActive;
            set => SetField(ref _isActive, value);
        }

        /// <summary>Whether the tab is currently loading content</summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetField(ref _isLoading, value);
        }

        /// <summary>Whether this tab is pinned</summary>
        public bool IsPinned
        {
            get => _isPinned;
            set => SetField(ref _isPinned, value);
        }

        /// <summary>Pinned order (for drag reorder)</summary>
        public long PinnedOrder
        {
            get => _pinnedOrder;
            set => SetField(ref _pinnedOrder, value);
        }

        /// <summary>Whether this tab is playing audio (for audio indicator)</summary>
        public bool IsPlayingAudio
        {
            get => _isPlayingAudio;
            set => SetField(ref _isPlayingAudio, value);
        }

        /// <summary>Whether this tab is muted</summary>
        public bool IsMuted
        {
            get => _isMuted;
            set => SetField(ref _isMuted, value);
        }

        /// <summary>Path to thumbnail image for frozen (sleeping) tabs</summary>
        public string ThumbnailPath
        {
            get => _thumbnailPath;
            set => SetField(ref _thumbnailPath, value);
        }

        /// <summary>Whether this tab has been disposed (resources freed)</summary>
        public bool IsDisposed => _isDisposed;

        /// <summary>The WebPageData associated with this tab (if wrapping an existing page)</summary>
        public WebPageData PageData
        {
            get => _pageData;
            set => _pageData = value;
        }

        #endregion

        #region MitarenBrowserPage Access

        /// <summary>
        /// The MitarenBrowserPage instance for this tab.
        /// </summary>
        public MitarenBrowserPage BrowserPage
        {
            get => _browserPage;
            set => SetField(ref _browserPage, value);
        }

        /// <summary>Secondary page widget (search results, PDFs, viewers, history, etc.)</summary>
        public Page ContentPage
        {
            get => _contentPage;
            set { if (SetField(ref _contentPage, value)) OnPropertyChanged(nameof(DisplayPage)); }
        }

        /// <summary>The Page currently shown for this tab. Prefer ContentPage, otherwise owned BrowserPage.</summary>
        public Page DisplayPage => ContentPage ?? BrowserPage;

        /// <summary>
        /// Computed title for display — falls back to URL host if no title set.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Title) && Title != Url) return Title;
                if (!string.IsNullOrWhiteSpace(Url) && Url != "about:blank")
                {
                    // A relative or malformed URL makes Uri throw, and the raw URL is shown
                    // instead.
                    try { return new Uri(Url).Host; } catch { return Url; }
                }
                return "New Tab";
            }
        }

        /// <summary>
        /// Ensure MitarenBrowserPage is created.
        /// </summary>
        public MitarenBrowserPage EnsureBrowserPage()
        {
            // This creates the page at most once, and never after the tab is disposed, so a closed
            // tab never spawns a new WebView page.
            if (_browserPage != null) return _browserPage;
            if (_isDisposed) return null;

            _browserPage = new MitarenBrowserPage(Url, IsIncognito);
            _browserPage.BrowserEvent += OnBrowserEvent;

            // Link the page data with the new page if we have one
            if (_pageData != null)
            {
                // The page data and the browser page are linked in both directions, so later page
                // updates reach this tab's PageData.
                _pageData.BrowserPage = _browserPage;
                _browserPage.PageData = _pageData;
            }

            OnPropertyChanged(nameof(BrowserPage));
            OnPropertyChanged(nameof(DisplayPage));
            return _browserPage;
        }

        /// <summary>
        /// Navigate this tab to a URL.
        /// </summary>
        public void Navigate(string url)
        {
            // Url is updated even when no browser page exists yet, so EnsureBrowserPage later
            // opens this URL.
            Url = url;
            if (_browserPage != null)
            {
                _browserPage.NavigateWithLoadingPage(url);
            }
        }

        /// <summary>
        /// Sleep this tab.
        /// </summary>
        public void Sleep()
        {
            _browserPage?.Sleep();
        }

        /// <summary>
        /// Wake this tab from sleep.
        /// </summary>
        public void Wake()
        {
            _browserPage?.Wake();
        }

        /// <summary>
        /// Toggle pin state.
        /// </summary>
        public void TogglePin()
        {
            IsPinned = !IsPinned;
            // Pinning stamps the current ticks, so tabs pinned later sort after earlier ones.
            // Unpinning resets the order to 0.
            PinnedOrder = IsPinned ? DateTime.Now.Ticks : 0;
        }

        /// <summary>
        /// Toggle mute state.
        /// </summary>
        public void ToggleMute()
        {
            IsMuted = !IsMuted;
            // The mute flag flips even when WebView2 is not ready. Errors from the core are
            // swallowed so that toggling never throws.
            if (_browserPage?.IsCoreWebView2Available() == true)
            {
                try
                {
                    _browserPage.webView.CoreWebView2.IsMuted = IsMuted;
                }
                catch { }
            }
        }

        #endregion

        #region Event Forwarding

        /// <summary>Forward BrowserEvent from the underlying MitarenBrowserPage</summary>
        public event Action<BrowserTab, string, object> BrowserEvent;

        private void OnBrowserEvent(string eventType, object param)
        {
            MitarenBrowserLog.LogEntry($"[TabLife] BrowserTab.OnBrowserEvent({eventType}) — tabId={Id}, ContentPage={(_contentPage != null ? "<set>" : "<null>")}, Url=\"{_url}\", Title=\"{_title}\"");
            // Update our observable properties from the page
            switch (eventType)
            {
                case "pagedataupdated":
                    MitarenBrowserLog.LogEntry($"[TabLife] BrowserTab.OnBrowserEvent(pagedataupdated) — tabId={Id}, before: Title=\"{_title}\", Url=\"{_url}\"");
                    SyncFromPageData();
                    MitarenBrowserLog.LogEntry($"[TabLife] BrowserTab.OnBrowserEvent(pagedataupdated) — tabId={Id}, after: Title=\"{_title}\", Url=\"{_url}\"");

                    break;
                case "sourcechanged":
                    // Only a string parameter updates the URL. Any other payload is ignored but
                    // still forwarded below.
                    if (param is string url)
                    {
                        MitarenBrowserLog.LogEntry($"[TabLife] BrowserTab.OnBrowserEvent(sourcechanged) — tabId={Id}, oldUrl=\"{_url}\", newUrl=\"{url}\", Title=\"{_title}\"");
                        Url = url;
                    }
                    break;
                case "startnavwheel":
                    IsLoading = true;
                    break;
                case "stopnavwheel":
                    IsLoading = false;
                    break;
                case "audioplaying":
                    // A non-bool parameter counts as not playing.
                    IsPlayingAudio = param is bool b && b;
                    break;
            }

            // Forward to any listeners
            BrowserEvent?.Invoke(this, eventType, param);
        }

        private void SyncFromPageData()
        {
            if (_browserPage?.PageData == null) return;
            var pd = _browserPage.PageData;
            Title = pd.Title ?? pd.Url;
            FaviconUrl = pd.FaviconUrl ?? pd.Ico;
            // This only ever turns audio on. Turning it off comes only from the "audioplaying"
            // event.
            if (pd.IsPlayingAudio) IsPlayingAudio = true;

            // Sync back to our PageData
            if (_pageData != null)
            {
                _pageData.Title = pd.Title;
                _pageData.FaviconUrl = pd.FaviconUrl;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Dispose runs its body only once, so a second call does nothing.
            if (_isDisposed) return;
            _isDisposed = true;

            // Overlay tabs don't own their page, so it is not disposed here.
            if (!_isOverlayTab && _browserPage != null)
            {
                _browserPage.BrowserEvent -= OnBrowserEvent;
                _browserPage.CloseAndDispose();
            }

            OnPropertyChanged(nameof(IsDisposed));
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Nothing is raised when the new value equals the old one. The return value tells
            // callers whether dependent properties need notifying too.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        #endregion
    }
}
