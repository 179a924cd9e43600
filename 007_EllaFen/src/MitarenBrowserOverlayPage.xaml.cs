/*
 * Hosts an overlay page that switches between a WPF Frame showing in-app pages and a persistent
 * WebView2 control showing web content, driven by string commands passed to RunCommand from
 * buttons, the pivot selector, the home page and applinks. Every RunCommand call bumps a
 * generation counter. Navigations record that counter when they start, and NavigationCompleted,
 * the 300 ms delayed reveals and the 15-second loader timeout compare against it, so work
 * belonging to an earlier command is dropped. If WebView2 is not ready when a navigation is
 * requested, the URL is parked and resumed from the control's Ready event. NavigationStarting lets
 * known hosts load in place, turns applinks into commands, and cancels other URLs, handing them to
 * the parent as "go" through OverlayEvent, which also carries tab saves, button states, new-window
 * requests, page-loaded notices and script messages.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EllaFen
{
    public partial class MitarenBrowserOverlayPage : Page
    {
        /// <summary>
        /// The param type depends on strEvent: a URL string for "go", the command name for
        /// "savetab", a KeyValuePair&lt;bool,bool&gt; for "updatebuttonstates", the WebView2 event
        /// args for "NewWindow", the parsed dictionary for "aiRequest", and this page for the
        /// page-loaded events.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, object param = null);
        /// <summary>
        /// Go and the "savetab" calls in RunCommand invoke this without a null check, so a handler
        /// has to be attached before those commands run.
        /// </summary>
        public event OverlayEventHandler OverlayEvent;

        /// <summary>
        /// Replaced with a new page on every "search" command; the previous instance is not reused.
        /// </summary>
        public BrowserSearchPage CurrentSearchPage { get; set; }
        /// <summary>
        /// Assigned from outside; the "summary" command navigates the frame to it only when it is
        /// non-null.
        /// </summary>
        public Page SummaryPage { get; set; }
        /// <summary>
        /// Invoked by "summary" before SummaryPage is read, so the handler can assign SummaryPage
        /// just in time.
        /// </summary>
        public Action OnSummaryRequested { get; set; }
        /// <summary>
        /// Static, so every instance shares one value and the most recently constructed page
        /// overwrites it.
        /// </summary>
        private static string OpeningTab;
        /// <summary>
        /// Holds at most one URL waiting for the WebView2 Ready event; a later deferred request
        /// replaces an earlier one.
        /// </summary>
        private string _pendingNavUrl;
        /// <summary>
        /// Set only after a successful CoreWebView2InitializationCompleted; Unloaded checks it
        /// before detaching the CoreWebView2 handlers.
        /// </summary>
        private bool HasCoreWebView2BeenInitialized = false;
        /// <summary>
        /// Both NavigateInOverlayBrowser and the init-completed handler may subscribe the
        /// certificate handlers; whichever runs first sets this, and the other then skips its
        /// subscription.
        /// </summary>
        private bool _certHandlerWired = false;

        /// <summary>
        /// Generation counter — incremented on each RunCommand to discard stale navigation completions.
        /// </summary>
        private int _navGeneration = 0;
        /// <summary>Generation when the current navigation was initiated (captured at NavigateInOverlayBrowser time).</summary>
        private int _navGenWhenNavigated = 0;

        /// <summary>
        /// Work that needs the visual tree is deferred to Loaded. Unloaded detaches handlers and
        /// disposes the WebView.
        /// </summary>
        public MitarenBrowserOverlayPage(string openingTab)
        {
            InitializeComponent();
            OpeningTab = openingTab;
            Loaded += (s, e) =>
            {
                // Forces a layout pass on the URL panel before it is made visible.
                txtUrlPanel.UpdateLayout();
                txtUrlPanel.Visibility = Visibility.Visible;

                // Pre-initialize WebView2 in the background so the first overlay
                // navigation does not have to wait for initialization.
                _ = PreInitializeWebViewAsync();
            };

            Unloaded += MitarenBrowserOverlayPage_Unloaded;
        }

        /// <summary>
        /// Pre-initialize WebView2 in the background once the overlay page has loaded.
        /// </summary>
        private async Task PreInitializeWebViewAsync()
        {
            // Skips the work when the control is already ready, for example because a navigation
            // initialized it first.
            if (webView.IsReady) return;
            try
            {
                MitarenBrowserLog.LogEntry("PreInitializeWebViewAsync: starting background WebView2 init");
                // A false result is only logged; NavigateInOverlayBrowser calls InitializeAsync
                // again itself and defers when that also fails.
                bool ok = await webView.InitializeAsync();
                MitarenBrowserLog.LogEntry($"PreInitializeWebViewAsync: result={ok}");
            }
            catch (Exception ex)
            {
                // The caller discards the task, so an exception here would otherwise go
                // unobserved; it is logged and dropped.
                MitarenBrowserLog.LogEntry($"PreInitializeWebViewAsync: exception {ex.Message}");
            }
        }

        /// <summary>
        /// Detaches the handlers attached to CoreWebView2 only when initialization succeeded and
        /// the core object still exists, then disposes the control. Any exception is swallowed, so
        /// unloading cannot throw from here.
        /// </summary>
        private void MitarenBrowserOverlayPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (HasCoreWebView2BeenInitialized)
                {
                    if (webView?.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                        webView.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;
                        webView.CoreWebView2.DocumentTitleChanged -= CoreWebView2_DocumentTitleChanged;
                        webView.CoreWebView2.HistoryChanged -= CoreWebView2_HistoryChanged;
                        webView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                        webView.CoreWebView2.ServerCertificateErrorDetected -= CoreWebView2_ServerCertificateErrorDetected;
                        webView.CoreWebView2.ClientCertificateRequested -= CoreWebView2_ClientCertificateRequested;
                    }
                }
                // Runs whether or not the core was ever initialized.
                webView?.Dispose();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Declared async void, so RunCommand continues (for example raising "savetab") before the
        /// navigation actually starts. Sequence: initialize if needed, park the URL if that fails,
        /// wire certificate handlers once, record the generation, then set Source.
        /// </summary>
        private async void NavigateInOverlayBrowser(string url)
        {
            MitarenBrowserLog.LogEntry("NavigateInOverlayBrowser called: url=" + url);
            MitarenBrowserLog.LogEntry($"  webView.Visibility={webView.Visibility}, frame.Visibility={frame.Visibility}");

            if (!webView.IsReady)
            {
                // May overlap the background pre-initialization started from Loaded; both await
                // the same control.
                bool ok = await webView.InitializeAsync();
                // Defers only when initialization both reported failure and left the control not
                // ready; if InitializeAsync returns false but IsReady is true, the navigation goes
                // ahead.
                if (!ok && !webView.IsReady)
                {
                    _pendingNavUrl = url;
                    // Removing before adding keeps exactly one subscription, even when several
                    // navigations are deferred in a row.
                    webView.Ready -= WebView_ReadyResumePending;
                    webView.Ready += WebView_ReadyResumePending;
                    DumpState("NavigateInOverlayBrowser DEFERRED: WebView2 not ready, will resume on Ready (url=" + url + ")");
                    return;
                }
            }

            // Cleared so that a later Ready event does not replay a URL that has already been
            // superseded by this navigation.
            _pendingNavUrl = null;

            // Wire cert error + client cert handlers once per CoreWebView2 instance
            if (!_certHandlerWired)
            {
                webView.CoreWebView2.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
                webView.CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
                _certHandlerWired = true;
                MitarenBrowserLog.LogEntry("NavigateInOverlayBrowser: wired cert handler");
            }

            // Capture current generation so we can detect stale NavigationCompleted events
            _navGenWhenNavigated = _navGeneration;

            MitarenBrowserLog.LogEntry("NavigateInOverlayBrowser: setting Source to " + url + " (gen=" + _navGeneration + ")");
            // Setting Source starts the navigation. webView_NavigationStarting then filters it,
            // and webView_NavigationCompleted compares _navGenWhenNavigated with the current
            // generation.
            webView.Source = new Uri(url);

            DumpState("NavigateInOverlayBrowser after Source=" + url);
            // 3s delayed re-dump
            _ = Task.Run(async () => {
                // The delayed dump runs on a pool thread and marshals back through
                // Dispatcher.Invoke, because DumpState reads WPF element properties that belong to
                // the UI thread.
                await Task.Delay(3000);
                Dispatcher.Invoke(() => DumpState("3s after NavigateInOverlayBrowser(" + url + ")"));
            });
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes first, so each deferral resumes at most once. It
        /// does nothing if a successful navigation already cleared the pending URL. The resumed
        /// call re-checks readiness and can defer again.
        /// </summary>
        private void WebView_ReadyResumePending(object sender, EventArgs e)
        {
            webView.Ready -= WebView_ReadyResumePending;
            string pending = _pendingNavUrl;
            if (string.IsNullOrEmpty(pending)) return;
            _pendingNavUrl = null;
            MitarenBrowserLog.LogEntry("WebView2 Ready — resuming deferred overlay navigation to " + pending);
            NavigateInOverlayBrowser(pending);
        }

        private void CoreWebView2_ServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            // Leave certificate errors to WebView2's default handling, which blocks the page.
            e.Action = CoreWebView2ServerCertificateErrorAction.Default;
            // Only logs the status and URI; the Default action set above decides the outcome.
            MitarenBrowserLog.LogEntry("Overlay server certificate error: " + e.ErrorStatus + " for " + e.RequestUri);
        }

        /// <summary>
        /// Handled is set in both branches, so the system certificate dialog never appears. With
        /// two mutually trusted certificates, certs[0] is sent; with none, the request proceeds
        /// with no certificate.
        /// </summary>
        private void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            // Silently respond without showing the Windows certificate picker dialog.
            // Prefer a mutually trusted cert if available; otherwise respond without a cert
            // so the server (which requires a client cert) responds without presenting the dialog.
            IReadOnlyList<CoreWebView2ClientCertificate> certs = e.MutuallyTrustedCertificates;
            if (certs.Count > 0)
            {
                e.SelectedCertificate = certs[0];
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Key carries CanGoBack and Value carries CanGoForward. After following one link from an
        /// earlier page, for example, the parent receives (true, false).
        /// </summary>
        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent("updatebuttonstates", new KeyValuePair<bool, bool>(webView.CanGoBack, webView.CanGoForward));
            }
        }

        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {

        }

        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {

        }

        /// <summary>
        /// Writes each line to the application log and appends the whole block to a file under
        /// LocalApplicationData. The block is prefixed with an HH:mm:ss.fff timestamp and followed
        /// by a blank line. File errors are ignored, so a locked or unwritable log never breaks
        /// navigation.
        /// </summary>
        private void DumpState(string context)
        {
            string[] lines = new string[]
            {
                "=== STATE DUMP: " + context + " ===",
                $"  webView.Visibility={webView.Visibility}",
                "  webView.Source=" + (webView.Source?.AbsoluteUri ?? "(null)"),
                $"  webView.ActualWidth={webView.ActualWidth}, ActualHeight={webView.ActualHeight}",
                $"  webView.Opacity={webView.Opacity}",
                $"  webView.IsVisible={webView.IsVisible}",
                $"  frame.Visibility={frame.Visibility}",
                $"  frame.ActualWidth={frame.ActualWidth}, ActualHeight={frame.ActualHeight}",
                $"  LoadingPanel.Visibility={LoadingPanel.Visibility}",
                $"  CoreWebView2Init={HasCoreWebView2BeenInitialized}",
                "  CoreWebView2=" + (webView.CoreWebView2 != null ? "exists" : "NULL"),
                $"  Parent.ActualWidth={(Content as FrameworkElement)?.ActualWidth}, Parent.ActualHeight={(Content as FrameworkElement)?.ActualHeight}",
                "=== END STATE DUMP ==="
            };
            foreach (string line in lines)
                MitarenBrowserLog.LogEntry(line);
            // Write to a separate log file the user can tail
            try
            {
                string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren", "System Info", "Logs");
                // CreateDirectory does nothing when the folder already exists, so this is repeated
                // safely on every dump.
                Directory.CreateDirectory(logDir);
                string logPath = Path.Combine(logDir, "overlay-nav-debug.log");
                File.AppendAllText(logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {string.Join("\n", lines)}\n\n");
            }
            catch { }
        }

        /// <summary>
        /// The deferral is completed synchronously right after OverlayEvent returns, so the parent
        /// must act on the args inside its handler. With no subscriber, the request is left
        /// untouched and WebView2's default handling applies.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            if (OverlayEvent != null)
            {
                var deferral = e.GetDeferral();
                OverlayEvent("NewWindow", e);
                deferral.Complete();
            }
        }

        private void CheckUrlForActions()
        {
        }

        /// <summary>
        /// Does not navigate the overlay WebView itself; it ignores null or empty input and hands
        /// the URL to the parent as a "go" event.
        /// </summary>
        void Go(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            OverlayEvent("go", url);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid holds the command name, and the current address-box text is passed
            // as the parameter.
            string strCommand = (sender as Button).Uid;
            RunCommand(strCommand, txtUrl.Text);
        }
        /// <summary>
        /// Uses the WebBaseUrl setting, or the hard-coded fallback when Settings is null or returns
        /// null, then appends the UserId setting as the userid query value.
        /// </summary>
        public string DirectoryUrl
        {
            get
            {
                string directoryUrl = (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com") + "/webdirectory?userid=" + MitarenBrowserWindow.Settings.GetSetting("UserId");
                return directoryUrl;
            }
        }
        /// <summary>
        /// Uses the virtual host that the init-completed handler maps to LocalWebRoot when its ai
        /// subfolder exists, otherwise the WebBaseUrl base. The separator logic gives
        /// "?theme=dark&amp;accent=%23FF0000" for ThemeIsDark "True" and ThemeColor "#FF0000",
        /// "?theme=dark" with no colour, and "?accent=..." with no dark setting.
        /// </summary>
        public string AssistantUrl
        {
            get
            {
                string assistantBase;
                string localAiDir = string.IsNullOrEmpty(MitarenBrowserWindow.LocalWebRoot) ? null : Path.Combine(MitarenBrowserWindow.LocalWebRoot, "ai");
                if (localAiDir != null && Directory.Exists(localAiDir))
                    assistantBase = "https://mitaren.app";
                else
                    assistantBase = (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com");
                string assistantUrl = assistantBase + "/ai/index.html";

                // Pass current theme preference so the Assistant page matches
                string themeColor = MitarenBrowserWindow.Settings?.GetSetting("ThemeColor") ?? "";
                string themeIsDark = MitarenBrowserWindow.Settings?.GetSetting("ThemeIsDark") ?? "";
                string sep = "?";
                if (!string.IsNullOrEmpty(themeIsDark))
                {
                    // Any value other than a case-insensitive "True" counts as light; "yes" or
                    // "1", for example, give theme=light.
                    bool isDark = themeIsDark.Equals("True", StringComparison.OrdinalIgnoreCase);
                    assistantUrl += sep + "theme=" + (isDark ? "dark" : "light");
                    sep = "&";
                }
                if (!string.IsNullOrEmpty(themeColor))
                    assistantUrl += sep + "accent=" + Uri.EscapeDataString(themeColor);

                return assistantUrl;
            }
        }
        /// <summary>
        /// The query always starts with the escaped tab, so theme and accent are appended with
        /// "&amp;". Example: tab "chat" with ThemeIsDark "True" gives
        /// ".../ai-insights/index.html?tab=chat&amp;theme=dark". The base is the virtual host
        /// mapped to ApiWwwRoot only when its ai-insights subfolder exists, otherwise ApiBaseUrl.
        /// </summary>
        public string GetInsightsUrl(string tab = "email")
        {
            string baseUrl = (!string.IsNullOrEmpty(MitarenBrowserWindow.ApiWwwRoot) && Directory.Exists(Path.Combine(MitarenBrowserWindow.ApiWwwRoot, "ai-insights")))
                ? "https://api.mitaren.app"
                : MitarenBrowserWindow.ApiBaseUrl;
            string url = $"{baseUrl}/ai-insights/index.html?tab={Uri.EscapeDataString(tab)}";

            // Pass current theme + accent
            string themeColor = MitarenBrowserWindow.Settings?.GetSetting("ThemeColor") ?? "";
            string themeIsDark = MitarenBrowserWindow.Settings?.GetSetting("ThemeIsDark") ?? "";
            if (!string.IsNullOrEmpty(themeIsDark))
            {
                bool isDark = themeIsDark.Equals("True", StringComparison.OrdinalIgnoreCase);
                url += "&theme=" + (isDark ? "dark" : "light");
            }
            if (!string.IsNullOrEmpty(themeColor))
                url += "&accent=" + Uri.EscapeDataString(themeColor);

            return url;
        }
        /// <summary>
        /// The folder test mirrors the virtual host mapping made when WebView2 initializes, so the
        /// local page is chosen only when that host can serve it.
        /// </summary>
        public string NewsUrl
        {
            get
            {
                // Use local web root for portable, fast loading
                string localNewsDir = string.IsNullOrEmpty(MitarenBrowserWindow.LocalWebRoot) ? null : Path.Combine(MitarenBrowserWindow.LocalWebRoot, "news");
                if (localNewsDir != null && Directory.Exists(localNewsDir))
                    return "https://mitaren.app/news/index.html";
                return (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com") + "/news";
            }
        }
        /// <summary>
        /// Same choice as NewsUrl, using the video subfolder and path.
        /// </summary>
        public string VideoUrl
        {
            get
            {
                string localVideoDir = string.IsNullOrEmpty(MitarenBrowserWindow.LocalWebRoot) ? null : Path.Combine(MitarenBrowserWindow.LocalWebRoot, "video");
                if (localVideoDir != null && Directory.Exists(localVideoDir))
                    return "https://mitaren.app/video/index.html";
                return (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com") + "/video";
            }
        }
        /// <summary>
        /// Built fresh on each read, so the "recommended" command compares against the current
        /// WebBaseUrl setting.
        /// </summary>
        public string RecommendationsUrl
        {
            get
            {
                string recommendationsUrl = (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com") + "/recommendations";
                return recommendationsUrl;
            }
        }
        /// <summary>
        /// Uses the same base and fallback as DirectoryUrl and also appends the UserId setting.
        /// </summary>
        public string RatingsandCommentsUrl
        {
            get
            {
                string ratingsandcommentsUrl = (MitarenBrowserWindow.Settings?.GetSetting("WebBaseUrl") ?? "https://mitaren.com") + "/Reports/RatingsAndCommentsReport.aspx?userid=" + MitarenBrowserWindow.Settings.GetSetting("UserId");
                return ratingsandcommentsUrl;
            }
        }
        /// <summary>
        /// Pivot clicks run the selected command with no parameter, so branches that read param
        /// fall back to their defaults (for example "chat" for Insights).
        /// </summary>
        private void PivotSelector_TextBlockClick(BrowserOverlayPivotSelector sender, string strCommand)
        {
            RunCommand(strCommand, null);
        }
        /// <summary>
        /// Shows about:blank as an empty box; any other URL is shown verbatim.
        /// </summary>
        public void SetUrl(string url)
        {
            if (url == "about:blank")
            {
                txtUrl.Text = string.Empty;
                return;
            }
            txtUrl.Text = url;
        }
        /// <summary>
        /// Show the attach button only when the overlay content supports attachments (e.g. A.I.).
        /// </summary>
        public void ShowAttachButton(bool show)
        {
            // Collapsed rather than Hidden, so the button gives up its layout space when not
            // shown.
            AttachButton.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public string SearchUrl = "https://duckduckgo.com";

        /// <summary>
        /// Every call bumps the generation, shows the loader and syncs the pivot before switching
        /// on the lower-cased command. Frame commands collapse the WebView and navigate the frame.
        /// Web commands collapse the frame and either navigate or reuse the current page when
        /// Source already matches. Unrecognised commands are forwarded to the parent.
        /// </summary>
        public void RunCommand(string strCommand, object param = null)
        {
            MitarenLogger.LogCommand("MitarenBrowserOverlayPage.RunCommand(" + strCommand + ")");

            // Bump generation BEFORE any navigation so stale completions are ignored
            _navGeneration++;

            string debug = "MitarenBrowserOverlayPage -> RunCommand : " + strCommand;
            if (param != null)
                debug += " param = " + param.ToString();
            MitarenBrowserLog.LogEntry(debug + $" (gen={_navGeneration})");

            // This overload neither collapses the WebView nor starts the 15-second timeout;
            // branches that load web content call ShowLoader(tabName) for that.
            ShowLoader();


            // Closes any open options drop-down and highlights the matching pivot entry, even for
            // commands handed to the parent.
            BrowserOptionsPivot.CloseOptionsDropDown();
            BrowserOptionsPivot.SelectText(strCommand);

            // Restored for every command; only the "history" branch hides it again.
            HistoryDropDown.Visibility = Visibility.Visible;

            // WebView2 is a persistent sibling in a Panel (not a child of Frame).
            // Commands that navigate WebView2 (Activity, AI, News, etc.) must hide the
            // Frame and show the WebView. Other commands show the Frame content.

            switch (strCommand.ToLower())
            {
                // The home page's TabClicked re-enters RunCommand, so each tab click on it bumps
                // the generation again.
                case "welcome":
                    BrowserOptionsPivot.SelectText(strCommand);
                    // Hide webview, show frame for home page
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    var homePage = new BrowserHomePage();
                    homePage.TabClicked += (cmd) =>
                    {
                        RunCommand(cmd, null);
                    };
                    frame.Navigate(homePage);
                    HideLoader();
                    OverlayEvent("savetab", strCommand);
                    break;
                // Both spellings reach the same page, and the page receives this overlay so it can
                // call back into it.
                case "favorite":
                case "favorites":
                    BrowserOptionsPivot.SelectText(strCommand);
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new BrowserFavoritesPage(this));
                    OverlayEvent("savetab", strCommand);
                    break;

                case "history":
                    // Hidden rather than Collapsed keeps the drop-down's space in the layout while
                    // the history page is shown.
                    HistoryDropDown.Visibility = Visibility.Hidden;
                    BrowserOptionsPivot.SelectText(strCommand);
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new BrowserHistoryPage(this));
                    OverlayEvent("savetab", strCommand);
                    break;

                // The callback runs before SummaryPage is read, so it can build or replace the
                // page for this navigation.
                case "summary":
                    BrowserOptionsPivot.SelectText(strCommand);
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    OnSummaryRequested?.Invoke();
                    if (SummaryPage != null)
                        frame.Navigate(SummaryPage);

                    HideLoader();
                    OverlayEvent("savetab", strCommand);
                    break;

                case "search":
                    BrowserOptionsPivot.SelectText(strCommand);
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    // A non-string param becomes a null query through the "as" cast.
                    CurrentSearchPage = new BrowserSearchPage(this, param as string);
                    frame.Navigate(CurrentSearchPage);
                    OverlayEvent("savetab", strCommand);
                    break;

                // When Source already contains "/ai-insights", the page is not reloaded, so a tab
                // passed in param only takes effect on a fresh navigation. Otherwise the Insights
                // URL is built for the requested tab.
                case "a.i. insights":
                    BrowserOptionsPivot.SelectText(strCommand);
                    {
                        string insightsSrc = webView.Source?.ToString() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        // param from toolbar selects the Insights tab; defaults to "chat"
                        string insightsTab = (param as string) ?? "chat";
                        if (!insightsSrc.Contains("/ai-insights") || insightsSrc == "about:blank")
                        {
                            ShowLoader("a.i. insights");
                            NavigateInOverlayBrowser(GetInsightsUrl(insightsTab));
                        }
                        else
                        {
                            // Capture gen at request time, defer showing the webView 300ms
                            ShowLoader("a.i. insights");
                            // Example: Insights is clicked at generation 5 and Video within 300 ms
                            // makes it 6; the delayed reveal captured 5, sees 6 and returns
                            // without showing the WebView.
                            int gen = _navGeneration;
                            _ = Task.Run(async () => {
                                await Task.Delay(300);
                                Dispatcher.Invoke(() => {
                                    if (_navGeneration != gen) return;
                                    webView.Visibility = Visibility.Visible;
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                });
                            });
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "settings":
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new BrowserSettingsPage());
                    HideLoader();
                    break;

                case "offers":
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new BrowserSettingsPage());
                    HideLoader();
                    break;

                case "help":
                    webView.Visibility = Visibility.Collapsed;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new BrowserSettingsPage());
                    HideLoader();
                    break;

                // Reloads in place only when the report is already loaded. Setting
                // _navGenWhenNavigated first makes the reload's NavigationCompleted match the
                // current generation instead of being treated as stale.
                case "refreshactivity":
                    if (webView.IsReady && webView.CoreWebView2 != null
                        && (webView.Source?.ToString()?.ToLower().Contains("ratingsandcomments") == true))
                    {
                        _navGenWhenNavigated = _navGeneration;
                        webView.CoreWebView2.Reload();
                    }
                    else
                    {
                        NavigateInOverlayBrowser(RatingsandCommentsUrl);
                    }
                    break;

                // The reuse test is case-insensitive, and unlike News or Video the reuse path
                // reveals the WebView immediately, without the 300 ms delay.
                case "activity":
                    {
                        string activitySubstring = "ratingsandcomments";
                        string activitySource = webView.Source?.ToString()?.ToLower() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        if (!activitySource.Contains(activitySubstring))
                        {
                            ShowLoader("activity");
                            NavigateInOverlayBrowser(RatingsandCommentsUrl);
                        }
                        else
                        {
                            webView.Visibility = Visibility.Visible;
                            LoadingPanel.Visibility = Visibility.Collapsed;
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "recommended":
                    {
                        string recSource = webView.Source?.ToString() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        // The full RecommendationsUrl must appear in Source, so after WebBaseUrl
                        // changes the old page no longer matches and is reloaded.
                        if (!recSource.Contains(RecommendationsUrl))
                        {
                            ShowLoader("recommended");
                            NavigateInOverlayBrowser(RecommendationsUrl);
                        }
                        else
                        {
                            webView.Visibility = Visibility.Visible;
                            LoadingPanel.Visibility = Visibility.Collapsed;
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "news":
                    {
                        string newsSource = webView.Source?.ToString() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        // "/news" matches both the local page path and the remote path, so either
                        // one is reused.
                        if (!newsSource.Contains("/news") || newsSource == "about:blank")
                        {
                            ShowLoader("news");
                            NavigateInOverlayBrowser(NewsUrl);
                        }
                        else
                        {
                            // Defer showing the webView; capture _navGeneration so we
                            // don't show a stale webView if the user navigated away.
                            ShowLoader("news");
                            int gen = _navGeneration;
                            _ = Task.Run(async () => {
                                await Task.Delay(300);
                                Dispatcher.Invoke(() => {
                                    if (_navGeneration != gen) return;
                                    webView.Visibility = Visibility.Visible;
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                });
                            });
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "video":
                    {
                        string videoSource = webView.Source?.ToString() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        if (!videoSource.Contains("/video") || videoSource == "about:blank")
                        {
                            ShowLoader("video");
                            NavigateInOverlayBrowser(VideoUrl);
                        }
                        else
                        {
                            ShowLoader("video");
                            int gen = _navGeneration;
                            _ = Task.Run(async () => {
                                await Task.Delay(300);
                                Dispatcher.Invoke(() => {
                                    if (_navGeneration != gen) return;
                                    webView.Visibility = Visibility.Visible;
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                });
                            });
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "a.i.":
                    {
                        string aiSource = webView.Source?.ToString() ?? string.Empty;
                        frame.Visibility = Visibility.Collapsed;
                        // An Insights page does not contain "/ai/" because its path is
                        // "/ai-insights/", so switching from Insights to A.I. always navigates.
                        if (!aiSource.Contains("/ai/") || aiSource == "about:blank")
                        {
                            ShowLoader("a.i.");
                            NavigateInOverlayBrowser(AssistantUrl);
                        }
                        else
                        {
                            ShowLoader("a.i.");
                            int gen = _navGeneration;
                            _ = Task.Run(async () => {
                                await Task.Delay(300);
                                Dispatcher.Invoke(() => {
                                    if (_navGeneration != gen) return;
                                    webView.Visibility = Visibility.Visible;
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                });
                            });
                        }
                        OverlayEvent("savetab", strCommand);
                    }
                    break;

                case "directory":
                {
                    // Reuse depends on this fixed host substring, not on DirectoryUrl, so the
                    // check is unaffected by the WebBaseUrl setting.
                    string dirChk = "web.mitaren.com/sites";
                    string directorySource = webView.Source?.ToString() ?? string.Empty;
                    frame.Visibility = Visibility.Collapsed;
                    if (!directorySource.Contains(dirChk))
                    {
                        ShowLoader("directory");
                        NavigateInOverlayBrowser(DirectoryUrl);
                    }
                    else
                    {
                        ShowLoader("directory");
                        int gen = _navGeneration;
                        _ = Task.Run(async () => {
                            await Task.Delay(300);
                            Dispatcher.Invoke(() => {
                                if (_navGeneration != gen) return;
                                webView.Visibility = Visibility.Visible;
                                LoadingPanel.Visibility = Visibility.Collapsed;
                            });
                        });
                    }
                    OverlayEvent("savetab", strCommand);
                    break;
                }

                // A parameter overrides the box text. The box is cleared and the WebView made
                // visible, but the frame's visibility is left as it is and the URL itself goes to
                // the parent through Go.
                case "go":
                    string url = txtUrl.Text;
                    if (param != null)
                    {
                        url = param as string;
                    }
                    txtUrl.Text = string.Empty;
                    webView.Visibility = Visibility.Visible;
                    Go(url);
                    break;

                // Clears the box and returns focus to it; the TextChanged handler would also
                // collapse ClearUrl, and this does it directly.
                case "clearurl":
                    txtUrl.Text = string.Empty;
                    txtUrl.Focus();
                    ClearUrl.Visibility = Visibility.Collapsed;
                    HideLoader();
                    break;

                case "pasteurl":
                    txtUrl.Text = Clipboard.GetText();
                    if (!IsValidUrl(txtUrl.Text))
                    {
                        HideLoader();
                    }
                    else
                    {
                        RunCommand("go", txtUrl.Text);
                    }
                    break;

                // Passes param through unchanged for the parent to open, then hides the loader
                // shown at the top.
                case "opensearchtabs":
                    // Forward to parent browser for opening multiple tabs
                    if (OverlayEvent != null)
                    {
                        OverlayEvent("opensearchtabs", param);
                    }
                    HideLoader();
                    break;

                // Receives the original-case command, not the lower-cased switch value.
                default:
                    // Forward unrecognized commands to parent browser
                    if (OverlayEvent != null)
                    {
                        OverlayEvent(strCommand, param);
                    }
                    HideLoader();
                    break;
            }
        }

        private bool IsValidUrl(string text)
        {
            return text.StartsWith("http://") || text.StartsWith("https://");
        }


        /// <summary>
        /// Extracts the Mitaren command from an applink, or returns null if not an applink
        /// </summary>
        public string ExtractMitarenCommand(string input)
        {
            // Returns everything after the fixed prefix, with no URL decoding; the prefix followed
            // by "news" yields "news". The match is case-sensitive, but NavigationStarting
            // lower-cases URLs before calling here.
            if (input == null) return null;

            string prefix = "https://mitaren.com/applink?link=";

            if (input.StartsWith(prefix))
            {
                return input.Substring(prefix.Length);
            }

            return null;
        }

        // ----
        // FilterMitarenUrl
        bool FilterMitarenUrl(string url)
        {
            // Returns true when the URL was an applink and its command has already run, which
            // tells NavigationStarting to cancel the navigation.
            string command = ExtractMitarenCommand(url);
            if (command != null)
            {
                RunCommand(command);
                return true;
            }
            else
            {
                // not an applink
                return false;
            }
        }

        /// <summary>
        /// Checks run in order: localhost, any host containing "ryzen", Mitaren hosts (applinks
        /// become commands), the DuckDuckGo domain, data URIs and about:blank. Anything else is
        /// cancelled, beeps, and goes to the parent through Go.
        /// </summary>
        private void webView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            MitarenBrowserLog.LogEntry("Overlay NavigationStarting: " + e.Uri);
            // Only show loader while no frame page is displayed
            if (frame.Visibility != Visibility.Visible)
            {
                // When a frame page is shown, the WebView is navigating behind it, so the loader
                // is left alone.
                LoadingPanel.Visibility = Visibility.Visible;
            }

            // Lower-casing makes every host and prefix check case-insensitive, while Go later
            // receives e.Uri in its original case.
            string url = e.Uri.ToLower();
            // A string that does not parse as absolute yields an empty host, which fails every
            // host test and leaves only the data and about:blank prefix checks.
            string host = Uri.TryCreate(url, UriKind.Absolute, out Uri navUri) ? navUri.Host : string.Empty;
            if (host == "localhost")
            {
                MitarenBrowserLog.LogEntry("  → allowed (localhost)");
                return;
            }
            if (host.Contains("ryzen"))
            {
                MitarenBrowserLog.LogEntry("  → allowed (ryzen)");
                return;
            }
            if (IsMitarenHost(host))
            {
                if (FilterMitarenUrl(url))
                {
                    MitarenBrowserLog.LogEntry("  → CANCELLED (FilterMitarenUrl matched — extracted applink command)");
                    // Cancelling stops the WebView from loading the applink page after its command
                    // has already been run by FilterMitarenUrl.
                    e.Cancel = true;
                    return;
                }
                MitarenBrowserLog.LogEntry("  → allowed (mitaren, no applink)");
                return;
            }
            if (host == "duckduckgo.com" || host.EndsWith(".duckduckgo.com"))
            {
                MitarenBrowserLog.LogEntry("  → allowed (duckduckgo)");
                return;
            }
            if (url.StartsWith("data"))
            {
                MitarenBrowserLog.LogEntry("  → allowed (data:)");
                return;
            }
            if (url.StartsWith("about:blank"))
            {
                MitarenBrowserLog.LogEntry("  → allowed (about:blank)");
                return;
            }
            MitarenBrowserLog.LogEntry("  → CANCELLED + Go (unrecognized URL)");
            e.Cancel = true;
            Beep();
            // Forwards the original, non-lower-cased URI to the parent as a "go" event.
            Go(e.Uri);
        }
        private void Beep()
        {
            // Console.Beep plays the system beep on Windows.
            Console.Beep();
        }

        /// <summary>
        /// Tests only the second-to-last label: "api.mitaren.app" gives labels api, mitaren, app
        /// and returns true; a bare "mitaren" has one label and returns false; "mitaren.co.uk" has
        /// "co" there and returns false.
        /// </summary>
        private static bool IsMitarenHost(string host)
        {
            string[] labels = host.Split('.');
            return labels.Length >= 2 && labels[labels.Length - 2] == "mitaren";
        }

        /// <summary>
        /// Enter with an empty box does nothing; otherwise the box text is sent as the "go"
        /// parameter.
        /// </summary>
        private void txtUrl_KeyUp(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(txtUrl.Text))
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                RunCommand("go", txtUrl.Text);
            }
        }

        /// <summary>
        /// The clear button appears whenever the box has any text and disappears when it is
        /// emptied.
        /// </summary>
        private void txtUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtUrl.Text.Length == 0)
            {
                ClearUrl.Visibility = Visibility.Collapsed;
            }
            else
            {
                ClearUrl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Example: a navigation starts at generation 3, then the user picks Settings (generation
        /// 4). This completion sees 4 ≠ 3 and keeps the WebView hidden. Current navigations hide
        /// the loader, reveal the WebView unless it shows about:blank or a frame page is visible,
        /// dump state, then raise page-loaded events.
        /// </summary>
        private void webView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            string srcUri = webView.Source?.AbsoluteUri ?? "(null)";
            MitarenBrowserLog.LogEntry($"Overlay NavigationCompleted: IsSuccess={e.IsSuccess}, HttpStatus={e.HttpStatusCode}, WebErrorStatus={e.WebErrorStatus}, URL={srcUri}");
            MitarenBrowserLog.LogEntry($"  frame.Visibility={frame.Visibility}, webView.Visibility={webView.Visibility}, gen={_navGeneration}, navGen={_navGenWhenNavigated}");

            // Check for stale navigation completion — RunCommand was called again while
            // this page was navigating, so we've navigated away. Don't show the stale result.
            if (_navGeneration != _navGenWhenNavigated)
            {
                MitarenBrowserLog.LogEntry($"  → NavigationCompleted IGNORED — stale navigation (navGen={_navGenWhenNavigated} vs current gen={_navGeneration})");
                // Still hide the loader if a frame page is displayed
                if (this.frame.Visibility == Visibility.Visible)
                {
                    // A stale completion hides the loader only when a frame page is on screen;
                    // otherwise the newer navigation's completion or timeout does it.
                    LoadingPanel.Visibility = Visibility.Collapsed;
                }
                return;
            }

            LoadingPanel.Visibility = Visibility.Collapsed;

            // Only show webview if a frame page isn't currently shown
            if (webView.Source.AbsoluteUri != "about:blank" && frame.Visibility != Visibility.Visible)
            {
                this.webView.Visibility = Visibility.Visible;
                MitarenBrowserLog.LogEntry("  → webView made Visible");
            }
            else
            {
                MitarenBrowserLog.LogEntry($"  → webView NOT made visible (about:blank={webView.Source.AbsoluteUri == "about:blank"}, frame visible={frame.Visibility == Visibility.Visible})");
            }

            // Dump state after navigation completes for debugging
            DumpState("NavigationCompleted final state");

            // Fire page-loaded events so the main browser window can update tab icons
            try
            {
                // The Insights test must come first: an Insights URL also contains "/ai", and
                // checking it second would misreport the page as aiPageLoaded.
                string currentSrc = webView.CoreWebView2?.Source ?? "";
                if (currentSrc.Contains("/ai-insights/"))
                {
                    MitarenBrowserLog.LogEntry("  → AI Insights page detected, firing insightsPageLoaded");
                    OverlayEvent?.Invoke("insightsPageLoaded", this);
                }
                else if (currentSrc.Contains("/ai/") || currentSrc.EndsWith("/ai") || currentSrc.Contains("/ai?") || currentSrc.Contains("/ai/index.html"))
                {
                    MitarenBrowserLog.LogEntry("  → AI page detected, firing aiPageLoaded");
                    OverlayEvent?.Invoke("aiPageLoaded", this);
                }
            }
            catch { }
        }

        /// <summary>Receive AI requests from JS in the overlay WebView2 and forward to MainWindow</summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Only JSON objects with a "type" field equal to "mitaren-request" are forwarded, as
            // "aiRequest" with the whole dictionary. A posted plain string such as "hi" cannot
            // deserialize into a dictionary; the resulting exception is swallowed and the message
            // ignored.
            try
            {
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(e.WebMessageAsJson);
                if (json == null || !json.ContainsKey("type")) return;

                string type = json["type"].ToString();
                if (type == "mitaren-request")
                {
                    OverlayEvent?.Invoke("aiRequest", json);
                }
            }
            catch (Exception) { }
        }

        /// <summary>Post a JSON message to the overlay WebView2 from C#</summary>
        public void PostWebMessage(string json)
        {
            // Does nothing before CoreWebView2 exists, and posting errors are swallowed, so the
            // caller gets no signal either way.
            if (webView?.CoreWebView2 == null) return;
            try { webView.CoreWebView2.PostWebMessageAsJson(json); }
            catch (Exception) { }
        }

        /// <summary>Execute JavaScript in the overlay WebView2</summary>
        public async Task<string> ExecuteScriptAsync(string script)
        {
            // Returns null when the core is missing or the script call throws; otherwise it
            // returns WebView2's JSON-encoded result string.
            if (webView?.CoreWebView2 == null) return null;
            try { return await webView.CoreWebView2.ExecuteScriptAsync(script); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// The 100 ms delay lets the click that gave the box focus finish before all the text is
        /// selected.
        /// </summary>
        private void txtUrl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtUrl.Text != null)
            {
                Task.Run(() =>
                {
                    Dispatcher.Invoke(async () =>
                    {
                        await Task.Delay(100);
                        txtUrl.SelectAll();
                    });
                });
            }
        }

        /// <summary>
        /// On failure it only logs, leaving HasCoreWebView2BeenInitialized false so Unloaded skips
        /// detaching. On success it maps the virtual host names used by AssistantUrl, NewsUrl,
        /// VideoUrl and GetInsightsUrl to local folders when those folders exist, then subscribes
        /// the event handlers.
        /// </summary>
        private void webView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess || webView.CoreWebView2 == null)
            {
                MitarenBrowserLog.LogEntry("Overlay WebView2 init FAILED: " + e.InitializationException?.Message);
                return;
            }

            MitarenBrowserLog.LogEntry("Overlay WebView2 init SUCCESS");

            // Ensure virtual host mappings (CoreWebView2InitializationCompleted can fire
            // on a different CoreWebView2 instance than the one created during startup)
            if (!string.IsNullOrEmpty(MitarenBrowserWindow.LocalWebRoot) && Directory.Exists(MitarenBrowserWindow.LocalWebRoot))
            {
                // Allow lets pages served from the mapped folder request resources from other
                // origins as well.
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "mitaren.app",
                    MitarenBrowserWindow.LocalWebRoot,
                    CoreWebView2HostResourceAccessKind.Allow);
                MitarenBrowserLog.LogEntry($"Virtual host mapped: mitaren.app → {MitarenBrowserWindow.LocalWebRoot}");
            }

            if (!string.IsNullOrEmpty(MitarenBrowserWindow.ApiWwwRoot) && Directory.Exists(MitarenBrowserWindow.ApiWwwRoot))
            {
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "api.mitaren.app",
                    MitarenBrowserWindow.ApiWwwRoot,
                    CoreWebView2HostResourceAccessKind.Allow);
                MitarenBrowserLog.LogEntry($"Virtual host mapped: api.mitaren.app → {MitarenBrowserWindow.ApiWwwRoot}");
            }

            // Track popups/new windows
            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            // Track page url changes
            webView.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            // Track title changes
            webView.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            // Track history changes
            webView.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
            // Receive messages from Mitaren WebApps
            webView.CoreWebView2.WebMessageReceived
                += CoreWebView2_WebMessageReceived;
            // Wire cert error handler for WebView2 ServerCertificateErrorDetected
            if (!_certHandlerWired)
            {
                webView.CoreWebView2.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
                webView.CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
                _certHandlerWired = true;
            }

            // Set last, after every handler is attached, so Unloaded detaches only after a
            // complete wiring.
            HasCoreWebView2BeenInitialized = true;
        }

        /// <summary>
        /// Raised for every frame navigation, including those started by RunCommand, so frame pages
        /// also show the loader.
        /// </summary>
        private void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Show loader while a frame page loads
            LoadingPanel.Visibility = Visibility.Visible;
            MitarenBrowserLog.LogEntry("Frame navigating - showing loader");
        }

        private void frame_Navigated(object sender, NavigationEventArgs e)
        {
            MitarenBrowserLog.LogEntry("Frame navigated");
        }

        /// <summary>
        /// Clears the tab caption and shows the panel; the WebView keeps its current visibility.
        /// </summary>
        public void ShowLoader()
        {
            LoadingPanel.Visibility = Visibility.Visible;
            LoadingTabName.Text = string.Empty;
            MitarenBrowserLog.LogEntry("Loader shown");
        }

        /// <summary>
        /// Collapses the WebView so the previous page is not visible under the loader. Example:
        /// called at generation 7 with no completion within 15 seconds and no newer command, the
        /// timeout hides the loader and reveals the WebView unless it shows about:blank or a frame
        /// page is visible.
        /// </summary>
        public void ShowLoader(string tabName)
        {
            LoadingPanel.Visibility = Visibility.Visible;
            LoadingTabName.Text = tabName ?? string.Empty;

            // When loading overlay web content, hide the persistent overlay WebView2 so it
            // doesn't display the previously-loaded tab's content underneath the loader.
            webView.Visibility = Visibility.Collapsed;

            MitarenBrowserLog.LogEntry("Loader shown for tab: " + tabName);

            // Safety: auto-hide loader after 15s so it never permanently blocks clicks
            // if navigation events fail to fire (e.g. cert error, nav cancelled internally)
            int gen = _navGeneration;
            _ = Task.Run(async () => {
                await Task.Delay(15000);
                Dispatcher.Invoke(() => {
                    // A newer command means the loader belongs to it, so this timeout leaves it
                    // alone.
                    if (_navGeneration != gen) return;
                    if (LoadingPanel.Visibility == Visibility.Visible)
                    {
                        MitarenBrowserLog.LogEntry("Loader TIMEOUT — auto-hiding after 15s");
                        LoadingPanel.Visibility = Visibility.Collapsed;
                        if (webView.Source?.AbsoluteUri != "about:blank" && frame.Visibility != Visibility.Visible)
                        {
                            webView.Visibility = Visibility.Visible;
                        }
                    }
                });
            });
        }

        public void HideLoader()
        {
            // Only the panel is collapsed; the WebView's visibility is left unchanged.
            LoadingPanel.Visibility = Visibility.Collapsed;
            MitarenBrowserLog.LogEntry("Loader hidden");
        }

        /// <summary>
        /// Does not bump the generation. It switches to the frame and shows a new results page that
        /// receives this overlay, the query and the items.
        /// </summary>
        public void ShowTabbedSearchResults(string searchQuery, List<BrowserSearchPage.SearchItem> searchItems)
        {
            ShowLoader();
            webView.Visibility = Visibility.Collapsed;
            frame.Visibility = Visibility.Visible;
            frame.Navigate(new TabbedSearchResultsPage(this, searchQuery, searchItems));
            MitarenBrowserLog.LogEntry("Showing tabbed search results for: " + searchQuery);
        }
    }
}
