using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EllaFen
{
    /// <summary>
    /// One browser tab: a page holding a WebView2. It reports what happens in the web view to its
    /// host through BrowserEvent (event name and parameter), and keeps its WebPageData in step.
    /// </summary>
    public partial class MitarenBrowserPage : Page
    {
        public delegate void BrowserEventHandler(string strEvent, object param);
        public event BrowserEventHandler BrowserEvent;

        public delegate void ActionHandler(MitarenBrowserPage page, string strAction, object param);
        public event ActionHandler BrowserAction;

        public MitarenWebView2 webView;

        public WebPageData PageData { get; set; }
        public bool IsDisposed { get; private set; }
        public bool IsSearchTab { get; set; }
        public bool IsFullscreen { get; private set; }
        public bool IsIncognito { get; }

        // The address to load once the web view is ready; WebView2 can't navigate before that.
        private string _pendingUrl;
        private CoreWebView2DownloadOperation _download;

        // Posts scrolls and submitted log-in forms back to the host as web messages.
        private const string PageScript = @"
(function () {
  if (!window.chrome || !window.chrome.webview) return;
  var post = function (m) { window.chrome.webview.postMessage(JSON.stringify(m)); };
  var lastY = 0;
  window.addEventListener('scroll', function () {
    if (Math.abs(window.scrollY - lastY) > 40) { lastY = window.scrollY; post({ type: 'scroll' }); }
  }, { passive: true });
  document.addEventListener('submit', function (e) {
    var form = e.target, pass = form.querySelector('input[type=password]');
    if (!pass || !pass.value) return;
    var user = form.querySelector('input[type=email],input[type=text],input:not([type])');
    post({ type: 'credentialCaptured', url: location.href,
           username: user ? user.value : '', password: pass.value,
           usernameFieldId: user ? (user.id || user.name) : '', passwordFieldId: pass.id || pass.name });
  }, true);
})();";

        // In a search tab, a click on a result link is posted to the host, which opens the
        // result as a browse tab instead of leaving the results.
        private const string SearchResultScript = @"
(function () {
  var searchPath = location.pathname;
  document.addEventListener('click', function (e) {
    var link = e.target.closest('a');
    if (!link || !link.href || !link.href.startsWith('http')) return;
    if (new URL(link.href).pathname === searchPath) return;
    e.preventDefault(); e.stopPropagation();
    window.chrome.webview.postMessage(link.href);
  }, true);
})();";

        public MitarenBrowserPage(string url, bool isIncognito = false)
        {
            IsIncognito = isIncognito;
            // A null or empty address becomes about:blank, so the web view always has something to
            // load once it is ready.
            _pendingUrl = string.IsNullOrEmpty(url) ? "about:blank" : url;

            webView = new MitarenWebView2 { InstanceName = "Tab " + _pendingUrl };
            webView.Ready += WebView_Ready;
            // A renderer crash reaches the host as "browsercrashed", with the failure kind as
            // text.
            webView.ProcessCrashed += (s, e) => OnBrowserEvent("browsercrashed", e.ProcessFailedKind.ToString());
            Content = webView;

            // The web view is created once the page is in a window; a failed (timed-out) start is
            // retried each time the page is shown again.
            Loaded += async (s, e) =>
            {
                // Loaded fires again each time the page re-enters a window. An already ready view
                // only announces itself as visible again.
                if (IsDisposed) return;
                if (webView.HasFailed) webView.ResetForRetry();
                if (!webView.IsReady) await webView.InitializeAsync();
                else OnBrowserEvent("webviewvisible", this);
            };
        }

        /// <summary>
        /// Every event goes to both handlers: BrowserEvent without the page, BrowserAction with
        /// this page as sender.
        /// </summary>
        private void OnBrowserEvent(string strEvent, object param)
        {
            BrowserEvent?.Invoke(strEvent, param);
            BrowserAction?.Invoke(this, strEvent, param);
        }

        #region Web view events

        private void WebView_Ready(object sender, EventArgs e)
        {
            var core = webView.CoreWebView2;
            // Registered once the view is ready. CloseAndDispose and DisposeWebView unregister it.
            WebViewManager.Instance.Register(this);

            // These mappings serve the app's pages from local folders under the two host names
            // that Core_WebMessageReceived trusts. With no folder, the host name is not mapped.
            if (!string.IsNullOrEmpty(MitarenBrowserWindow.LocalWebRoot) && Directory.Exists(MitarenBrowserWindow.LocalWebRoot))
                core.SetVirtualHostNameToFolderMapping("mitaren.app", MitarenBrowserWindow.LocalWebRoot, CoreWebView2HostResourceAccessKind.Allow);
            if (!string.IsNullOrEmpty(MitarenBrowserWindow.ApiWwwRoot) && Directory.Exists(MitarenBrowserWindow.ApiWwwRoot))
                core.SetVirtualHostNameToFolderMapping("api.mitaren.app", MitarenBrowserWindow.ApiWwwRoot, CoreWebView2HostResourceAccessKind.Allow);

            core.NavigationStarting += Core_NavigationStarting;
            core.NavigationCompleted += Core_NavigationCompleted;
            core.SourceChanged += (s, a) => OnSourceChanged();
            core.DocumentTitleChanged += (s, a) => OnTitleChanged();
            // The host reads this anonymous object by property name, so CanGoBack and CanGoForward
            // must keep these names.
            core.HistoryChanged += (s, a) =>
                OnBrowserEvent("updatebuttonstates", new { CanGoBack = core.CanGoBack, CanGoForward = core.CanGoForward });
            core.NewWindowRequested += Core_NewWindowRequested;
            core.ContainsFullScreenElementChanged += (s, a) =>
            {
                IsFullscreen = core.ContainsFullScreenElement;
                OnBrowserEvent("fullscreenchanged", IsFullscreen ? "true" : "false");
            };
            core.DownloadStarting += Core_DownloadStarting;
            core.WebMessageReceived += Core_WebMessageReceived;
            _ = core.AddScriptToExecuteOnDocumentCreatedAsync(PageScript);
            // IsSearchTab is read only here, so it must be set before the view becomes ready.
            // Setting it later adds no script.
            if (IsSearchTab) _ = core.AddScriptToExecuteOnDocumentCreatedAsync(SearchResultScript);

            OnBrowserEvent("webviewvisible", this);

            // _pendingUrl is cleared before navigating, so Source and the navigate methods go
            // straight to the core from now on.
            string url = _pendingUrl;
            _pendingUrl = null;
            if (url != null) NavigateNow(url);
        }

        private void Core_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Handed-off addresses are cancelled before "startnavwheel", so no loading indicator
            // starts for them.
            if (HandOff(e.Uri))
            {
                e.Cancel = true;
                return;
            }
            OnBrowserEvent("startnavwheel", e.Uri);
        }

        /// <summary>
        /// App links and local files are not loaded here: they go to the host, which runs the
        /// link or opens the file in its viewer.
        /// </summary>
        private bool HandOff(string url)
        {
            // HOME_PAGE_URL is exempt because NavigateNow renders it in place.
            if (url.StartsWith("mitaren:", StringComparison.OrdinalIgnoreCase) && url != MitarenBrowserWindow.HOME_PAGE_URL)
            {
                OnBrowserEvent("mitarenprotocol", url);
                return true;
            }
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                OnBrowserEvent("openfile", new Uri(url).LocalPath);
                return true;
            }
            return false;
        }

        private async void Core_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            OnBrowserEvent("stopnavwheel", null);
            var core = webView.CoreWebView2;
            // The core can be gone by now if the view was disposed during the navigation.
            if (core == null) return;

            // Only real failures of http(s) addresses get the offline page. A cancelled
            // navigation, such as one superseded by a newer one, is left alone.
            if (!e.IsSuccess && e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled && IsWebAddress(core.Source))
                core.NavigateToString(MitarenBrowserWindow.GetOfflinePageHtml(core.Source));

            OnBrowserEvent("updatebuttonstates", new { CanGoBack = core.CanGoBack, CanGoForward = core.CanGoForward });
            OnBrowserEvent("navigationcompleted", this);

            if (e.IsSuccess && PageData != null && IsWebAddress(core.Source))
            {
                // A private tab is not read into history; its tab only takes the title.
                if (IsIncognito)
                    PageData.Title = core.DocumentTitle;
                else
                    await PageData.GetPageData(webView);
                // This is raised after the await, so it always follows "navigationcompleted" for
                // the same navigation.
                OnBrowserEvent("pagedataupdated", PageData);
            }
        }

        private void OnSourceChanged()
        {
            string url = webView.CoreWebView2?.Source;
            // Non-web sources such as about:blank or pages loaded from strings are ignored.
            // PageData and the toolbar keep the last real address.
            if (!IsWebAddress(url)) return;
            if (PageData != null) PageData.Url = url;
            OnBrowserEvent("sourcechanged", url);
        }

        private void OnTitleChanged()
        {
            string title = webView.CoreWebView2?.DocumentTitle;
            // The title event is always raised, but the title is stored only for web pages and
            // only when it is non-empty.
            if (PageData != null && IsWebAddress(webView.CoreWebView2?.Source) && !string.IsNullOrEmpty(title))
                PageData.Title = title;
            OnBrowserEvent("titlechanged", title);
        }

        private void Core_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Pop-ups open as tabs of the window that hosts this page.
            e.Handled = true;
            OnBrowserEvent("newwindow", e.Uri);
        }

        private void Core_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            var download = e.DownloadOperation;
            // Only the latest download is kept for CancelDownload. Earlier ones still report
            // progress but can no longer be cancelled.
            _download = download;
            // Handled hides WebView2's own download UI. The host shows progress from the events
            // raised below.
            e.Handled = true;
            OnBrowserEvent("downloadStarted", new { FileName = Path.GetFileName(e.ResultFilePath), FilePath = e.ResultFilePath });

            download.BytesReceivedChanged += (s, a) =>
            {
                // An unknown or zero total gives 0 percent. For example, 5,000,000 of 20,000,000
                // bytes gives 25.
                double percent = download.TotalBytesToReceive > 0 ? 100.0 * download.BytesReceived / download.TotalBytesToReceive.Value : 0;
                OnBrowserEvent("downloadProgress", new { Percent = percent, BytesReceived = download.BytesReceived });
            };
            download.StateChanged += (s, a) =>
            {
                if (download.State == CoreWebView2DownloadState.Completed)
                    OnBrowserEvent("downloadCompleted", download.ResultFilePath);
                else if (download.State == CoreWebView2DownloadState.Interrupted)
                    OnBrowserEvent("downloadFailed", download.InterruptReason.ToString());
                // The field is cleared only if it still holds this operation, so a newer download
                // stays cancellable.
                if (download.State != CoreWebView2DownloadState.InProgress && _download == download)
                    _download = null;
            };
        }

        private void Core_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Messages are JSON objects {type: ...}; the type names the event, the object is its
            // parameter. A message that is a plain link is a clicked search result.
            string text;
            // TryGetWebMessageAsString throws ArgumentException for non-string messages. The raw
            // JSON is then parsed instead. PageScript posts strings made by JSON.stringify.
            try { text = e.TryGetWebMessageAsString(); }
            catch (ArgumentException) { text = e.WebMessageAsJson; }
            if (string.IsNullOrEmpty(text)) return;

            // The search script posts a bare link. Tabs that are not search tabs drop such
            // messages.
            if (Uri.IsWellFormedUriString(text, UriKind.Absolute))
            {
                if (IsSearchTab) OnBrowserEvent("searchresultclicked", text);
                return;
            }
            // Any site may report scrolls and submitted log-ins; the app's own pages (its mapped
            // hosts) may raise any of the host's events.
            bool fromApp = Uri.TryCreate(e.Source, UriKind.Absolute, out Uri source)
                && (source.Host == "mitaren.app" || source.Host == "api.mitaren.app");
            try
            {
                var message = JObject.Parse(text);
                string type = (string)message["type"];
                if (string.IsNullOrEmpty(type)) return;
                if (!fromApp && type != "scroll" && type != "credentialCaptured") return;
                object param = message;
                // A url member replaces the whole object as the parameter. Credential messages
                // keep the object because the handler needs every field.
                if (message["url"] != null && type != "credentialCaptured") param = (string)message["url"];
                OnBrowserEvent(type, param);
            }
            catch (JsonException) { }
        }

        #endregion

        #region Navigation

        private static bool IsWebAddress(string url)
        {
            return !string.IsNullOrEmpty(url) && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        private void NavigateNow(string url)
        {
            var core = webView.CoreWebView2;
            // Both the home page URL and "home" render the generated home page rather than
            // navigating.
            if (url == MitarenBrowserWindow.HOME_PAGE_URL || url == "home")
                core.NavigateToString(MitarenBrowserWindow.GenerateHomePage());
            else if (!HandOff(url))
                core.Navigate(url);
        }

        /// <summary>
        /// The address shown. Setting it before the web view is ready loads it once it is.
        /// </summary>
        public Uri Source
        {
            get
            {
                if (IsCoreWebView2Available()) return webView.Source;
                // Before the view is ready, this is the pending address when it is absolute.
                // Otherwise it is null, as for "home".
                return _pendingUrl != null && Uri.TryCreate(_pendingUrl, UriKind.Absolute, out var uri) ? uri : null;
            }
            set
            {
                if (value == null) return;
                if (IsCoreWebView2Available()) webView.CoreWebView2.Navigate(value.AbsoluteUri);
                else _pendingUrl = value.AbsoluteUri;
            }
        }

        public string DocumentTitle => IsCoreWebView2Available() ? webView.CoreWebView2.DocumentTitle : PageData?.Title;

        public bool IsCoreWebView2Available()
        {
            return !IsDisposed && webView != null && webView.IsUsable();
        }

        /// <summary>
        /// Shows the loading page first; its script then goes on to the address.
        /// </summary>
        public void NavigateWithLoadingPage(string url)
        {
            if (IsDisposed || string.IsNullOrEmpty(url) || HandOff(url)) return;
            if (IsCoreWebView2Available())
                webView.CoreWebView2.NavigateToString(MitarenBrowserWindow.GetLoadingHtml(url));
            else
                _pendingUrl = url;
        }

        public void NavigateToBlankPage()
        {
            if (IsCoreWebView2Available()) webView.CoreWebView2.Navigate("about:blank");
            else _pendingUrl = "about:blank";
        }

        /// <summary>
        /// Goes back in this tab's history; false when there is nowhere to go back to.
        /// </summary>
        public bool GoBack()
        {
            if (!IsCoreWebView2Available() || !webView.CanGoBack) return false;
            webView.GoBack();
            return true;
        }

        public void Refresh()
        {
            if (IsCoreWebView2Available()) webView.Reload();
        }

        public void PlayYoutubeVideo(string strYoutubeId, bool autoPlay)
        {
            // The id is escaped so it cannot add path or query parts. The autoplay query is added
            // only when asked for.
            string url = "https://www.youtube.com/embed/" + Uri.EscapeDataString(strYoutubeId) + (autoPlay ? "?autoplay=1" : "");
            if (IsCoreWebView2Available()) webView.CoreWebView2.Navigate(url);
            else _pendingUrl = url;
        }

        /// <summary>
        /// Fades the page in when it becomes the shown tab.
        /// </summary>
        public void AnimateIn()
        {
            // The animation starts from 0 each time, so a page that is already shown goes
            // transparent and fades back in.
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
        }

        #endregion

        #region Scripts and content

        public async Task PauseMedia()
        {
            await ExecuteScriptAsync("document.querySelectorAll('video,audio').forEach(m => m.pause())");
        }

        public async Task<string> ExecuteScriptAsync(string script)
        {
            if (!IsCoreWebView2Available()) return null;
            // Script errors return null, the same as having no usable view.
            try { return await webView.CoreWebView2.ExecuteScriptAsync(script); }
            catch (Exception) { return null; }
        }

        public void PostWebMessage(string json)
        {
            if (!IsCoreWebView2Available()) return;
            try { webView.CoreWebView2.PostWebMessageAsJson(json); }
            catch (Exception) { }
        }

        private async Task<string> GetScriptStringAsync(string script)
        {
            string json = await ExecuteScriptAsync(script);
            // The result arrives as JSON, and a string comes back quoted and escaped, which
            // DeserializeObject removes. For example, "\"a\\nb\"" becomes a, newline, b. A "null"
            // result means the script returned null or undefined.
            if (string.IsNullOrEmpty(json) || json == "null") return "";
            return JsonConvert.DeserializeObject<string>(json);
        }

        public Task<string> GetPageTextAsync() => GetScriptStringAsync("document.body ? document.body.innerText : ''");

        public Task<string> GetPageHtmlAsync() => GetScriptStringAsync("document.documentElement.outerHTML");

        public async Task<bool> PrintToPdfAsync(string path)
        {
            if (!IsCoreWebView2Available()) return false;
            return await webView.CoreWebView2.PrintToPdfAsync(path);
        }

        public void CancelDownload()
        {
            // Does nothing when no download is being tracked.
            _download?.Cancel();
        }

        #endregion

        #region Sleep and disposal

        /// <summary>
        /// Suspends the web view's renderer while the tab is not shown.
        /// </summary>
        public async void Sleep()
        {
            // A view that is already suspended is not suspended again.
            if (!IsCoreWebView2Available() || webView.CoreWebView2.IsSuspended) return;
            try { await webView.CoreWebView2.TrySuspendAsync(); }
            catch (Exception) { }
        }

        public void Wake()
        {
            if (!IsCoreWebView2Available()) return;
            try { webView.CoreWebView2.Resume(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Ends the tab: stops its page and leaves the manager's list. The web view itself goes in
        /// DisposeWebView.
        /// </summary>
        public void CloseAndDispose()
        {
            if (IsDisposed) return;
            // The blank page is loaded before IsDisposed is set, because NavigateToBlankPage does
            // nothing once the page counts as disposed.
            NavigateToBlankPage();
            IsDisposed = true;
            WebViewManager.Instance.Unregister(this);
        }

        public void DisposeWebView()
        {
            // This can also follow CloseAndDispose, in which case Unregister runs a second time.
            IsDisposed = true;
            WebViewManager.Instance.Unregister(this);
            if (webView == null) return;
            try { webView.Dispose(); }
            catch (Exception) { }
            // Clearing Content takes the disposed control out of the page.
            Content = null;
        }

        #endregion
    }
}
