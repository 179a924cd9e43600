using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using TelmeTo;
using EllaFen.TabbedBrowser;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, ITabHost
    {
        /// <summary>
        /// Collapses a panel. The share panel goes at once; the others animate their vertical scale
        /// to zero. The pinned checks come first so that a pinned panel is left untouched.
        /// </summary>
        private void ShrinkPanel(Panel panel)
        {
            // While a page is shown outside fullscreen, a pinned tab bar or a pinned
            // share panel stays open.
            if (CurrentBrowserPage != null && !CurrentBrowserPage.IsFullscreen)
            {
                // The pin only holds outside fullscreen. In fullscreen, or with no current page, a
                // pinned tab bar is shrunk like any other panel.
                if (Pinned && panel == TabsPanel) return;
                if (SharePanelPinned && panel == SharePanel) return;
            }

            if (panel == SharePanel)
            {
                panel.Visibility = System.Windows.Visibility.Collapsed;
                // The share panel is collapsed without animation. Its row goes back to Auto so
                // that the space it used is released.
                SharePanelRow.Height = GridLength.Auto; // Restore the auto row
                // Clearing the action means the next share command has to set it again before the
                // panel is reused.
                _currentSharePanelAction = null;

                return;
            }

            DoubleAnimation doubleAnimation = new DoubleAnimation();

            double dNewValue = 0;
            doubleAnimation.To = dNewValue;
            // 0.34 seconds. Visibility is only set to Collapsed in Completed, so the panel keeps
            // its layout space until the animation ends.
            doubleAnimation.Duration = TimeSpan.FromSeconds(.34);

            // Runs once the scale reaches 0. The panel is collapsed only here, after it has
            // finished shrinking.
            doubleAnimation.Completed += (sender, e) =>
            {
                panel.Visibility = System.Windows.Visibility.Collapsed;
                // When the tabs panel is shrunk away, show the tab page again - but only
                // if the overlay grid isn't visible.
                if (panel == TabsPanel)
                {
                    // The web view is shown again only if the overlay grid is not covering it.
                    // Otherwise the page would appear over a help or e-mail form.
                    if (CurrentBrowserPage?.webView != null && OverlayGrid.Visibility != Visibility.Visible)
                        CurrentBrowserPage.webView.Visibility = Visibility.Visible;
                }
            };
            // A fresh ScaleTransform at 1 is installed each time, so the animation always runs
            // from full height (1) to 0 whatever transform was there before.
            ScaleTransform scaletransform = new ScaleTransform(1, 1);
            panel.LayoutTransform = scaletransform;
            scaletransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation);
        }
        private void HideTopPanelTimer_Tick(object sender, EventArgs e)
        {
            MitarenLogger.LogEvent("HideTopPanelTimer_Tick - Timer fired");
            
            // Check if URL textbox has focus - if so, skip hiding and restart timer
            if (ToolBarOverlay != null)
            {
                // While the URL box has focus the timer is restarted rather than allowed to hide
                // the toolbar under the user's typing. Every tick then repeats this check until
                // focus leaves.
                bool isFocused = ToolBarOverlay.IsUrlTextBoxFocused;
                MitarenLogger.LogEvent($"UrlTextBox focused: {isFocused}");
                if (isFocused)
                {
                    MitarenLogger.LogEvent("URL textbox has focus - restarting timer without hiding");
                    // Restart the timer immediately
                    HideTopPanelTimer.Stop();
                    HideTopPanelTimer.Start();
                    return;
                }
            }
            
            // An open panel stops the timer outright, not just for this tick. Nothing hides until
            // a later mouse move creates a new timer.
            if (IsAnyPanelOpen())
            {
                MitarenLogger.LogEvent("HideTopPanelTimer - skipping, panels are open");
                HideTopPanelTimer.Stop();
                return;
            }
            
            MitarenLogger.LogEvent("Hiding top panel and shrinking panels");
            // The top panel is hidden before the panels are shrunk. This is the last step of the
            // idle countdown, after which the timer is stopped for good.
            ShowTopPanel(false);
            ShrinkPanels();
            HideTopPanelTimer.Stop();
        }

        private DateTime LastMove
        {
            get { return _LastMove; }
            set { _LastMove = value; }
        }

        private bool MouseMoved()
        {
            // PointToScreen throws InvalidOperationException when the window is not connected to a
            // presentation source, for example while it is closing. The catch below turns that
            // into "no move".
            try
            {
                // Only consider a mouse move when the cursor is within the top 34px of the window.
                Point pos = Mouse.GetPosition(this);
                PointToScreen(pos);
                // Only a pointer within 34 px of the window's top edge counts as a move. Anything
                // lower returns false without touching LastMove, so the hide timers keep counting
                // down.
                if (pos.Y > 34)
                    return false;

                var span = DateTime.Now - LastMove;

                // LastMove is stamped before the disableNavigation check. Timer_Tick's 2 second
                // idle test therefore restarts even when the panels are not shown.
                LastMove = DateTime.Now;

                if (disableNavigation)
                {
                    PinToolbar.Visibility = Visibility.Collapsed;
                    return false;
                }

                ShowTopPanel(true);

                // Only expand the tab strip when the toolbar is in its default Browse mode,
                // not fullscreen, and the tab strip is visible.
                if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Browse && !m_bFullscreen && TabsPanel.Visibility == Visibility.Visible)
                    GrowPanel(TabsPanel);

                // Stop the old timer, then create a new one.
                if (HideTopPanelTimer != null)
                    HideTopPanelTimer.Stop();

                // A new 18 second timer replaces the old one on every qualifying move. The hide
                // countdown restarts from the latest move, not from the first.
                HideTopPanelTimer = new DispatcherTimer();
                // Eighteen seconds. The top panel then hides unless the URL box has focus or a
                // panel is open.
                HideTopPanelTimer.Interval = new TimeSpan(0, 0, 0, 18);
                HideTopPanelTimer.Tick += new EventHandler(HideTopPanelTimer_Tick);
                HideTopPanelTimer.Start();

                return true;
            }
            catch (System.InvalidOperationException)
            {
                // do nothing...
                return false;
            }
        }
        private bool disableNavigation
        {
            get { return _disableTopPanel; }
            set
            {
                _disableTopPanel = value;
                if (value)
                {
                    // A chained assignment that collapses all four panels with the one value.
                    PinToolbar.Visibility = TopPanel.Visibility = TabsPanel.Visibility = SharePanel.Visibility = Visibility.Collapsed;
                    ControlBox.Background = new SolidColorBrush(Colors.Black);
                    ControlBox.Foreground = new SolidColorBrush(Colors.White);
                    // With the top panels gone, the browser grid is pushed down 118 px, leaving
                    // room for the control box shown in their place.
                    BrowserAndOverlayGrid.Margin = new Thickness(0, 118, 0, 0);
                    ControlBox.Visibility = Visibility.Visible;
                    Background = new SolidColorBrush(Colors.Black);
                    BackgroundBorder.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Only the pin and the top panel come back here. The tab and share panels stay
                    // collapsed until something else shows them.
                    PinToolbar.Visibility = TopPanel.Visibility = Visibility.Visible;

                    // Restore the themed background brush (switches dark/light with the OS).
                    SetResourceReference(BackgroundProperty, "BrowserBackground");

                    BackgroundBorder.Visibility = Visibility.Visible;
                }
            }
        }

        private async Task StartSpeechRecogntion()
        {
        }

        /// <summary>
        /// Keeps the window's top-right corner inside the screen's working area so the control box
        /// can still be grabbed. Called on every Timer tick.
        /// </summary>
        private void EnsureControlBoxVisibility()
        {
            // Make sure the ControlBox is on some part of the screen.. so that you can move the window.

            try
            {
                WpfScreen parentBoundsScreen = WpfScreen.GetScreenFrom(this);
                // "width" is the window's right edge and "height" is its top edge. Only the right
                // and top sides are clamped.
                double width = Left + Width;
                double height = Top;

                if (width > parentBoundsScreen.WorkingArea.Right ||
                    height < parentBoundsScreen.WorkingArea.Top)
                {

                    if (width > parentBoundsScreen.WorkingArea.Right)
                    {
                        // For example, a working area ending at 1920 with Width 800 and Left 1300
                        // gives a right edge of 2100, so Left becomes 1120.
                        Left = parentBoundsScreen.WorkingArea.Right - Width;
                    }
                    if (height < parentBoundsScreen.WorkingArea.Top)
                    {
                        Top = parentBoundsScreen.WorkingArea.Top;
                    }
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }
        private void StartTimer()
        {
            Timer = new DispatcherTimer();
            Timer.Tick += new EventHandler(Timer_Tick);
            // 1 second 340 ms. The interval sets how quickly the idle check below can hide the top
            // panel.
            Timer.Interval = new TimeSpan(0, 0, 0, 1, 340);
            Timer.Start();
        }

        private void StartOrphanSweepTimer()
        {
            // Every 30 seconds any WebView2 no longer held by a tab or the current page is handed
            // back to WebViewManager.
            _orphanSweepTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _orphanSweepTimer.Tick += OrphanSweepTimer_Tick;
            _orphanSweepTimer.Start();
        }

        private void OrphanSweepTimer_Tick(object sender, EventArgs e)
        {
            SweepOrphanedWebViews();
        }

        /// <summary>
        /// Collects the BrowserPage of every WebPageData owned by any tab set (plus the
        /// current page) and asks WebViewManager to recycle any WebView2 not among them.
        /// </summary>
        public void SweepOrphanedWebViews()
        {
            try
            {
                if (Pages == null) return;
                // RawPages is copied with ToList so that a tab set changing during the sweep
                // cannot break the enumeration.
                var alive = Pages.TabSets
                                 .SelectMany(ts => ts.RawPages.ToList())
                                 .Select(p => p.BrowserPage)
                                 .Where(p => p != null)
                                 .ToList();
                // The current page may not belong to any tab set yet, for example before Navigate
                // registers it. Adding it here keeps its WebView2 from being swept.
                if (CurrentBrowserPage != null && !alive.Contains(CurrentBrowserPage))
                    alive.Add(CurrentBrowserPage);
                WebViewManager.Instance.SweepOrphans(alive);
            }
            catch (Exception)
            {
                // Never let an orphan sweep throw back into the UI.
            }
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            SetDataContext();
            EnsureControlBoxVisibility();
            // Runs on every Timer tick. The top panel is hidden once the mouse has been away from
            // the top strip for more than 2 seconds, unless the user is typing in the URL box.
            if ((DateTime.Now - LastMove).Seconds > 2)
            {
                if (ToolBarOverlay != null && ToolBarOverlay.IsUrlTextBoxFocused)
                {
                    return;
                }
                ShowTopPanel(false);
            }
        }
        /// <summary>
        /// The WebPageData for the page currently shown in this window, taken from the
        /// CurrentBrowserPage's own PageData. Null when there is no current page.
        /// </summary>
        public WebPageData CurrentPageData
        {
            get
            {
                return CurrentBrowserPage?.PageData;
            }
        }

        /// <summary>
        /// Sync the top URL toolbar with the address of the currently active tab.
        /// - If the URL box is currently focused (user is typing), don't clobber it unless force is true.
        /// - Uses the web view's source, falling back to the page data's URL.
        /// </summary>
        public void SyncUrlBar(bool force = false)
        {
            if (ToolBarOverlay == null) return;
            if (!force && ToolBarOverlay.IsUrlTextBoxFocused) return;

            string currentSource = null;
            // Reading Source can throw once the web view is gone. Any failure just falls back to
            // the page data's URL.
            try { currentSource = CurrentBrowserPage?.webView?.Source?.AbsoluteUri; } catch { }

            // The live web view address wins over the stored PageData.Url, which may be stale
            // after in-page navigation. With neither one set the URL bar is left as it is.
            if (!string.IsNullOrEmpty(currentSource))
            {
                ToolBarOverlay.SetUrl(currentSource);
            }
            else if (CurrentPageData != null && !string.IsNullOrEmpty(CurrentPageData.Url))
            {
                ToolBarOverlay.SetUrl(CurrentPageData.Url);
            }
        }

        public void SetWindowToOverlay(System.Windows.Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay);
            WindowState = WindowToOverlay.WindowState;
        }


        public event OverlayEventHandler OverlayEvent;
        private void TopOverlay_StateChange(string strState, ref bool bCancel)
        {
            if (OverlayEvent != null)
                OverlayEvent("cancel", null);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hl = sender as Hyperlink;
            // Hyperlinks carry their command name in Tag and their argument in DataContext.
            // Buttons use Uid instead.
            var command = hl.Tag.ToString();
            var parm = hl.DataContext;
            RunCommand(command, parm);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var command = btn.Uid;
            var parm = btn.DataContext;
            RunCommand(command, parm);
        }
        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            // Anchor the window switcher just below the Lighthouse button of the
            // toolbar overlay, or the window's own button when there is none.
            var lightBtn = ToolBarOverlay?.LighthouseButton ?? btnLighthouse;
            // The switcher is anchored to the overlay's Lighthouse button when the overlay exists,
            // otherwise to the window's own button.
            ControlBox.ShowWindowSwitcherAt(lightBtn);

            if (ToolBarOverlay != null) ToolBarOverlay.SpinLighthouse();
        }

        private void Lighthouse_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover state is forwarded so that the control box can style its own button to
            // match.
            ControlBox.SetExternalButtonHover(true);
        }

        private void Lighthouse_MouseLeave(object sender, MouseEventArgs e)
        {
            ControlBox.SetExternalButtonHover(false);
        }

        private void PinToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            if (toggleButton == null)
                return;
            var command = toggleButton.Uid;
            var parm = toggleButton.DataContext;
            RunCommand(command, parm);
        }


        public YoutubePlayerOverlayWindow PlayYoutubeVideo(string strYoutubeId)
        {
            // Each call replaces m_YoutubeOverlay. The overlay window is returned to the caller
            // even when there is no current page to play into.
            m_YoutubeOverlay = new YoutubePlayerOverlayWindow();
            m_YoutubeOverlay.SetWindowToOverlay(this);
            CurrentBrowserPage?.PlayYoutubeVideo(strYoutubeId, true);
            return m_YoutubeOverlay;
        }

        public void SetUrlBarText(string text, bool navigate = false)
        {
            ToolBarOverlay.SetUrlText(text, navigate);
        }

        /// <summary>
        /// Set text in the Search page's query box without triggering search/nav.
        /// </summary>
        public void SetSearchPageText(string text)
        {
            OverlayPage?.CurrentSearchPage?.SetSearchText(text);
        }

        /// <summary>
        /// Set the Search page's microphone indicator (Listening vs Ready).
        /// </summary>
        public void SetSearchPageMicState(bool isListening)
        {
            OverlayPage?.CurrentSearchPage?.SetMicState(isListening);
        }

        public MitarenBrowserPage OpenUrlInNewTab(string targetUrl)
        {
            MitarenLogger.LogEvent("[Browser][Nav] OpenUrlInNewTab — opening \"" + targetUrl + "\" in a NEW browse tab");

            // Always create a fresh page for the new tab; the existing tabs keep their own pages.
            var newPage = new MitarenBrowserPage(targetUrl);
            var newTab = Pages.AddTabToSet(Pages.BrowseTabSet, targetUrl, targetUrl, newPage);
            if (newTab != null) newPage.PageData = newTab;

            // The browse set is made active and the cached collections are refreshed before
            // ShowBrowserPage, so the tab list shows the new tab as current.
            Pages.ActiveTabSet = Pages.BrowseTabSet;
            Pages.RefreshCachedCollections();
            ShowBrowserPage(newPage);
            SyncTabCollection();
            UpdateTabsList();
            return newPage;
        }

        private static string NormalizeUrl(string url)
        {
            // Pasted and shared links may arrive with stray quotes, extra whitespace,
            // or a scheme that lost its colon ("https//"). Clean those up.
            if (string.IsNullOrWhiteSpace(url)) return url;
            url = url.Trim().Trim('"', '\'').Trim();
            if (url.StartsWith("https//", StringComparison.OrdinalIgnoreCase))
                url = "https://" + url.Substring("https//".Length);
            else if (url.StartsWith("http//", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url.Substring("http//".Length);
            return url;
        }

        public async void Navigate(string url, bool disableNavigation = false, bool openInNewTab = false)
        {
            string currentSource = CurrentBrowserPage != null && !CurrentBrowserPage.IsDisposed ? CurrentWebView?.CoreWebView2?.Source ?? "(no webview)" : "(no webview)";
            MitarenLogger.LogEvent($"[Browser][Nav] Navigate() called — url=\"{url}\", disableNavigation={disableNavigation}, currentSource=\"{currentSource}\"");
            // Normalizing comes after the log line, so the log records the address exactly as it
            // was received.
            url = NormalizeUrl(url);
            // Assigning the property, not the parameter, shows or hides the toolbar chrome before
            // anything else runs.
            this.disableNavigation = disableNavigation;
            // Closing the navigate state also unpins and regrows the top panel for every
            // navigation.
            RunCommand("closenavigate");

            // The old thumbnail is dropped so that the tab doesn't show the previous page's image
            // while the new one loads.
            if (CurrentPageData != null)
                CurrentPageData.ThumbnailUrl = null;

            if (url == HOME_PAGE_URL || url == "home" || url == HOME_PAGE_URL)
            {
                NavigateHome();
                return;
            }

            if (url == "about:blank")
            {
                NavigateHome();
                return;
            }

            // Input without an http or https scheme is treated as a URL only if its host resolves,
            // it is a well-formed URI, or it names an existing file or folder. Anything else
            // becomes a search for the text.
            if (!(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                bool urlOK = await IsValidURLAsync(url);
                bool WellFormed = Uri.IsWellFormedUriString(url, UriKind.Absolute);
                bool FileExists = File.Exists(url);
                bool DirExists = Directory.Exists(url);

                if (!urlOK && !WellFormed && !FileExists && !DirExists)
                {
                    MitarenLogger.LogEvent($"[Browser][Nav] URL validation failed — urlOK={urlOK}, WellFormed={WellFormed}, FileExists={FileExists}, DirExists={DirExists} — falling back to search for \"{url}\"");
                    RunCommand("search", url);
                    return;
                }
            }

            try
            {
                var uriBuilder = new UriBuilder(url);
                var targetUrl = uriBuilder.Uri.ToString();

                MitarenLogger.LogEvent($"[Browser][Nav] Resolved targetUrl=\"{targetUrl}\" — dispatching to WebView2");

                // The loading page is put up first. The navigation itself is queued below so this
                // frame can render before WebView2 starts.
                ShowTabLoadingPage(CurrentPageData?.ShareSubject ?? targetUrl, targetUrl);
                ShowBackgroundBorder(true);
                
                // Invoke at Input priority to ensure ShowTabLoadingPage's UI changes render first.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    // An "open in new tab" request, or a missing/disposed current page,
                    // always gets a brand new tab. Otherwise navigate in place with the
                    // loading animation.
                    if (openInNewTab
                        || CurrentBrowserPage == null
                        || CurrentBrowserPage.IsDisposed)
                    {
                        OpenUrlInNewTab(targetUrl);
                        return;
                    }

                    MitarenBrowserLog.LogEntry($"[TabLife] Navigate — in-tab nav to \"{targetUrl}\", currentPageData=[url=\"{CurrentPageData?.Url}\", title=\"{CurrentPageData?.Title}\"]");

                    CurrentBrowserPage.NavigateWithLoadingPage(targetUrl);
                    ShowBrowserPage(CurrentBrowserPage);

                    // The first navigation in a page with no PageData registers a tab entry for
                    // it. Later navigations only move the highlight to the new URL.
                    if (CurrentPageData == null)
                    {
                        var newTab = Pages.AddOrUpdateEntry(targetUrl, null, CurrentBrowserPage);
                        // AddOrUpdateEntry may return null, in which case the page stays without
                        // PageData and the next navigation tries again.
                        if (newTab != null)
                        {
                            CurrentBrowserPage.PageData = newTab;
                            newTab.IsCurrentPage = true;
                        }
                        UpdateTabsList();
                    }
                    else
                    {
                        UpdateCurrentPageHighlight(targetUrl);
                    }
                }));
            }
            catch (Exception ex)
            {
                MitarenLogger.LogEvent("[Browser] Navigate exception for url: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether the hostname of the given URI resolves to an address.
        /// </summary>
        public static async Task<bool> IsValidURLAsync(string uriString)
        {
            try
            {
                if (!uriString.Contains("://"))
                    uriString = "http://" + uriString;

                if (!Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
                    return false;

                string host = uri.DnsSafeHost;

                // Reuse an earlier lookup of the same host.
                if (DnsCache.TryGetValue(host, out bool cached))
                    return cached;

                IPAddress[] entry = await Dns.GetHostAddressesAsync(host);
                // Resolution counts as success when at least one address comes back.
                bool resolved = entry.Length > 0;
                DnsCache[host] = resolved;
                return resolved;
            }
            catch (Exception)
            {
                // Unresolved host — report false, and cache the miss so repeated checks in
                // the same session don't probe the host again.
                try
                {
                    if (Uri.TryCreate(uriString.Contains("://") ? uriString : "http://" + uriString, UriKind.Absolute, out Uri u))
                        DnsCache[u.DnsSafeHost] = false;
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// The loading page with no redirect script; GetLoadingHtml adds one.
        /// </summary>
        public static string LoadingHtml => GetShipWheelHtml(null);

        public static string GetLoadingHtml(string url) => GetShipWheelHtml(url);

        private static string GetShipWheelHtml(string url)
        {
            string redirectScript = "";
            if (!string.IsNullOrEmpty(url))
            {
                // SerializeObject yields a quoted JavaScript string literal with quotes and
                // backslashes escaped, so the URL ends the script string only where the serializer
                // does.
                string jsonUrl = Newtonsoft.Json.JsonConvert.SerializeObject(url);
                redirectScript = $"<script>window.location.href = {jsonUrl};</script>";
            }

            // Colours come from the current theme, so the pages follow the app's dark or light
            // setting each time they are built.
            var theme = TelmeTo.HtmlThemeInfo.Current;
            return $@"<!DOCTYPE html>
<html><head><style>
* {{ margin: 0; padding: 0; }}
body {{ background: {theme.BackgroundColor}; display: flex; align-items: center; justify-content: center; height: 100vh; overflow: hidden; }}
.wheel-container {{ opacity: 0.4; animation: spin 6s linear infinite; }}
@keyframes spin {{ from {{ transform: rotate(0deg); }} to {{ transform: rotate(360deg); }} }}
svg {{ width: 220px; height: 220px; }}
</style></head><body>
<div class=""wheel-container"">
<svg viewBox=""0 0 100 100"" xmlns=""http://www.w3.org/2000/svg"">
  <circle cx=""50"" cy=""50"" r=""38"" fill=""none"" stroke=""{theme.IconColor}"" stroke-width=""4.5""/>
  <circle cx=""50"" cy=""50"" r=""28"" fill=""none"" stroke=""{theme.IconColor}"" stroke-width=""2""/>
  <circle cx=""50"" cy=""50"" r=""7"" fill=""{theme.IconColor}""/>
  <line x1=""60"" y1=""50"" x2=""88"" y2=""50"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""50"" y1=""60"" x2=""50"" y2=""88"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""40"" y1=""50"" x2=""12"" y2=""50"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""50"" y1=""40"" x2=""50"" y2=""12"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""57.07"" y1=""57.07"" x2=""76.87"" y2=""76.87"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""42.93"" y1=""57.07"" x2=""23.13"" y2=""76.87"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""42.93"" y1=""42.93"" x2=""23.13"" y2=""23.13"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""57.07"" y1=""42.93"" x2=""76.87"" y2=""23.13"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <circle cx=""94"" cy=""50"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""50"" cy=""94"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""6"" cy=""50"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""50"" cy=""6"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""81.11"" cy=""81.11"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""18.89"" cy=""81.11"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""18.89"" cy=""18.89"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""81.11"" cy=""18.89"" r=""4"" fill=""{theme.IconColor}""/>
</svg>
</div>
{redirectScript}
</body></html>";
        }

        public static string GetOfflinePageHtml(string failedUrl)
        {
            string host = "this site";
            // A null, empty or unparseable URL leaves the text as "this site".
            try { if (!string.IsNullOrEmpty(failedUrl)) host = new Uri(failedUrl).Host; } catch { }
            // A null URL becomes "" so that the Try Again handler still gets a valid string
            // literal.
            string jsonUrl = Newtonsoft.Json.JsonConvert.SerializeObject(failedUrl ?? "");
            var theme = TelmeTo.HtmlThemeInfo.Current;
            return $@"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><style>
* {{ margin: 0; padding: 0; box-sizing: border-box; }}
body {{ background: {theme.BackgroundColor}; color: {theme.TextColor}; font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;
       display: flex; flex-direction: column; align-items: center; justify-content: center;
       height: 100vh; overflow: hidden; }}
.wheel {{ opacity: 0.25; animation: spin 20s linear infinite; margin-bottom: 40px; }}
@keyframes spin {{ from {{ transform: rotate(0deg); }} to {{ transform: rotate(360deg); }} }}
svg {{ width: 140px; height: 140px; }}
h1 {{ font-size: 28px; font-weight: 600; margin-bottom: 8px; color: {theme.HeadingColor}; }}
.subtitle {{ font-size: 15px; color: {theme.MutedTextColor}; margin-bottom: 32px; }}
.buttons {{ display: flex; gap: 12px; }}
.btn {{ display: inline-block; padding: 10px 24px; border-radius: 6px; font-size: 14px; font-weight: 500;
        text-decoration: none; cursor: pointer; border: none; transition: background 0.2s; }}
.btn-primary {{ background: {theme.ButtonPrimaryBg}; color: #fff; }}
.btn-primary:hover {{ background: {theme.ButtonPrimaryHover}; }}
.btn-secondary {{ background: {theme.ButtonSecondaryBg}; color: {theme.ButtonSecondaryText}; border: 1px solid {theme.BorderSubtle}; }}
.btn-secondary:hover {{ background: {theme.ButtonSecondaryHover}; }}
</style></head><body>
<div class=""wheel"">
<svg viewBox=""0 0 100 100"" xmlns=""http://www.w3.org/2000/svg"">
  <circle cx=""50"" cy=""50"" r=""38"" fill=""none"" stroke=""{theme.IconColor}"" stroke-width=""4.5""/>
  <circle cx=""50"" cy=""50"" r=""28"" fill=""none"" stroke=""{theme.IconColor}"" stroke-width=""2""/>
  <circle cx=""50"" cy=""50"" r=""7"" fill=""{theme.IconColor}""/>
  <line x1=""60"" y1=""50"" x2=""88"" y2=""50"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""50"" y1=""60"" x2=""50"" y2=""88"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""40"" y1=""50"" x2=""12"" y2=""50"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""50"" y1=""40"" x2=""50"" y2=""12"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""57.07"" y1=""57.07"" x2=""76.87"" y2=""76.87"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""42.93"" y1=""57.07"" x2=""23.13"" y2=""76.87"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""42.93"" y1=""42.93"" x2=""23.13"" y2=""23.13"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <line x1=""57.07"" y1=""42.93"" x2=""76.87"" y2=""23.13"" stroke=""{theme.IconColor}"" stroke-width=""3"" stroke-linecap=""round""/>
  <circle cx=""94"" cy=""50"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""50"" cy=""94"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""6"" cy=""50"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""50"" cy=""6"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""81.11"" cy=""81.11"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""18.89"" cy=""81.11"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""18.89"" cy=""18.89"" r=""4"" fill=""{theme.IconColor}""/>
  <circle cx=""81.11"" cy=""18.89"" r=""4"" fill=""{theme.IconColor}""/>
</svg>
</div>
<h1>You're Offline</h1>
<p class=""subtitle"">Unable to reach {System.Net.WebUtility.HtmlEncode(host)}</p>
<div class=""buttons"">
  <button class=""btn btn-primary"" onclick=""window.location.href={System.Net.WebUtility.HtmlEncode(jsonUrl)}"">Try Again</button>
  <a class=""btn btn-secondary"" href=""https://browser-home.example/Games/index.html"">Play Games</a>
</div>
</body></html>";
        }

        private void ShowRatingsAndCommentsWindow(bool bShow = true, string action = "rate")
        {
            if (bShow)
            {
                // Each call creates a new window over this one for the current page. Hiding closes
                // only the latest one.
                _RatingsAndCommentsWindow = new RatingsAndCommentsWindow(CurrentPageData, action);
                _RatingsAndCommentsWindow.OverlayEvent += Overlay_OverlayEvent;
                _RatingsAndCommentsWindow.SetWindowToOverlay(window);
            }
            else if (_RatingsAndCommentsWindow != null)
                _RatingsAndCommentsWindow.Close();
        }

        private void Overlay_OverlayEvent(string strEvent, object param)
        {
            RunCommand(strEvent, param);
        }

        /// <summary>
        /// Apply zoom level to WebView2
        /// </summary>
        private void ApplyZoom()
        {
            try
            {
                if (CurrentWebView?.CoreWebView2 != null)
                {
                    // _zoomLevel is a percent, so 150 gives a ZoomFactor of 1.5. Without
                    // CoreWebView2 only the toolbar readout changes.
                    CurrentWebView.ZoomFactor = _zoomLevel / 100.0;
                }
                // Update toolbar zoom level display
                ToolBarOverlay?.UpdateZoomLevel(_zoomLevel);
            }
            catch (Exception)
            {
                // Ignore zoom errors
            }
        }

        private bool Pinned
        {
            get { return _Pinned; }
            set
            {
                _Pinned = value;

                // The setter syncs the pin button and the share pin icons, and saves the value
                // whenever Settings exists.
                PinWindowButton.IsChecked = _Pinned;
                if (_Pinned)
                {
                    pinshare.Visibility = Visibility.Collapsed;
                    unpinshare.Visibility = Visibility.Visible;
                }
                else
                {
                    // Unpinning shrinks the panels at once instead of waiting for the hide timer.
                    ShrinkPanels();
                    pinshare.Visibility = Visibility.Visible;
                    unpinshare.Visibility = Visibility.Collapsed;
                }

                if (Settings != null)
                    Settings.SaveSetting("BrowserWindow_Pinned", _Pinned.ToString());
            }
        }

        private bool ToolbarPinned
        {
            get { return _ToolbarPinned; }
            set
            {
                _ToolbarPinned = value;

                // The overlay, both pin buttons and the saved setting are updated together so that
                // every toolbar shows the same pin state.
                ToolBarOverlay.SetToolbarPinned(_ToolbarPinned);

                PinToolbar.IsChecked = _ToolbarPinned;
                TabBarPinButton.IsChecked = _ToolbarPinned;
                if (_ToolbarPinned)
                {
                    unpinshare.Visibility = Visibility.Collapsed;
                    // A pinned toolbar is forced fully opaque.
                    TopPanel.Opacity = 1;
                    BackgroundBorder.Opacity = 1;
                }
                else if (Pinned)
                {
                    unpinshare.Visibility = Visibility.Visible;
                }

                if (Settings != null)
                    Settings.SaveSetting("BrowserWindow_ToolbarPinned", _ToolbarPinned.ToString());
            }
        }

        private bool SharePanelPinned
        {
            get { return _SharePanelPinned; }
            set
            {
                _SharePanelPinned = value;

                // Only the button is updated. This value is not saved to Settings.
                PinShareButton.IsChecked = _SharePanelPinned;
            }
        }

#if USES_OTHER_PRODUCT // repeat of RunCommand in MitarenBrowserWindow.Commands.cs (the fuller one); it uses another product's types, so it stays out of the build
        public async void RunCommand(string command, object param = null)
        {
            MitarenLogger.LogEvent($"[Browser][Nav] RunCommand — command='{command}', param='{param}', thread={System.Threading.Thread.CurrentThread.ManagedThreadId}");
            // The first 8 frames of the caller stack are logged so each command can be traced back
            // to the control that sent it.
            var stackTrace = new System.Diagnostics.StackTrace();
            MitarenLogger.LogEvent($"[Browser][Nav] RunCommand stack trace:");
            for (int i = 0; i < Math.Min(stackTrace.FrameCount, 8); i++)
            {
                var frame = stackTrace.GetFrame(i);
                if (frame != null)
                    MitarenLogger.LogEvent($"[Browser][Nav]   #{i}: {frame.GetMethod()?.DeclaringType?.Name}.{frame.GetMethod()?.Name}");
            }
            // Command names are matched in lower case, so "GoBack" and "goback" run the same case.
            switch (command.ToLower())
            {
                case "closeoverlay":

                    break;
                case "closelighthouse":

                    break;
                case "goback":
                    if (CurrentWebView?.CoreWebView2?.CanGoBack == true)
                    {
                        // The flag is set before GoBack so that the navigation handlers can tell
                        // history moves apart from new navigations.
                        NavigationFromBackForward = true;
                        CurrentWebView.CoreWebView2.GoBack();
                    }
                    else if (!string.IsNullOrEmpty(CurrentPageData?.BackUrl))
                        Navigate(CurrentPageData.BackUrl, false);
                    break;
                case "goforward":
                    if (CurrentWebView?.CoreWebView2?.CanGoForward == true)
                    {
                        NavigationFromBackForward = true;
                        CurrentWebView.CoreWebView2.GoForward();
                    }
                    else if (!string.IsNullOrEmpty(CurrentPageData?.ForwardUrl))
                        Navigate(CurrentPageData.ForwardUrl, false);
                    break;
                case "reload":
                    if (CurrentWebView?.CoreWebView2 != null)
                        NoHashReload(CurrentPageData);
                    break;
                case "minimize":
                    if (notifyIcon != null)
                    {
                        // Now show balloon tip notification.
                        notifyIcon.ShowBalloonTip(
                        "Mitaren Browser", // Title of the notification.
                        @"Click to return to browser.",  // Message of the notification
                        Hardcodes.MitarenIconSource,    // Notification icon.
                        5500                             // How long the notification should be displayed, in milliseconds.
                        );
                    }
                    // Hide, not minimize. The window is brought back from the notify icon, and the
                    // balloon tip only shows when that icon exists.
                    Hide();


                    break;
                case "zoomin":
                    // Steps of 10 percent, capped at 300. For example, 295 becomes 300, not 305.
                    _zoomLevel = Math.Min(_zoomLevel + 10, 300); // Max 300%
                    ApplyZoom();
                    break;
                case "zoomout":
                    // Floors at 25. For example, 30 becomes 25.
                    _zoomLevel = Math.Max(_zoomLevel - 10, 25); // Min 25%
                    ApplyZoom();
                    break;
                case "zoomreset":
                    _zoomLevel = 100;
                    ApplyZoom();
                    break;
                case "close":
                case "browser-quit":
                    // "Quit" — exits the whole application. Closing a single window is a
                    // different command — see browser-closewindow.
                    System.Windows.Application.Current.Shutdown();
                    break;

                case "browser-closewindow":
                    // Close one tab; `param` is the tab the sender wants closed, or nothing
                    // for the tab currently showing.
                    CloseTabCommand = new CloseTabCommandClass(this, param as CIOShowsTransfer.TabInfo);
                    if (CloseTabCommand.CanExecute(null))
                        CloseTabCommand.Execute(null);
                    break;
                case "reopenwindow":
                    // Undoes browser-closewindow: brings back the most recently closed window.
                    ReopenLastClosedWindow();
                    break;

                case "printwindow":
                    PrintUtility printUtility = new PrintUtility();
                    printUtility.PrintAsync(CurrentWebView.CoreWebView2);
                    break;

                case "articlewindow":
                    ControlBox.ShowTabsEverything();
                    ControlBox.ShowOptionPanel(false);
                    break;
                case "sharewindow":
                    ControlBox.ShowTabsEverything(false);
                    ControlBox.ShowOptionPanel(false);
                    Pinned = false;
                    break;
                case "menuwindow":
                    ControlBox.ShowTabsEverything(false);
                    ControlBox.ShowNavigatePanel(false);
                    Pinned = false;

                    ControlBox.ShowOptionPanel();
                    break;

                case "search":
                    NavigateSearch(param);
                    break;

                case "eportal":
                    Pinned = false;
                    // Home and portal buttons always open in a new tab and unpin the tab bar
                    // first.
                    Navigate(HOME_PAGE_URL, false, true);
                    break;
                case "eovwa":
                    Pinned = false;
                    Navigate("http://portal-home.example/index.html", false, true);
                    break;
                case "mitaren-open-home":
                    // Toolbar home button.
                    Pinned = false;
                    Navigate(HOME_PAGE_URL, false, true);
                    break;
                case "mitaren-navigate-url":
                    // Toolbar URL bar go button.
                    Pinned = false;
                    Navigate(param?.ToString(), false, true);
                    break;

                case "videos":
                    Pinned = false;
                    break;

                case "bookmark":
                    BookMarkPage();
                    break;
                case "share-current-page":
                    // Share reflects the address currently shown in the browser URL bar.
                    RunCommand("shareemail");
                    break;

                case "switchwindows":
                    ControlBox.ShowTabsEverything(false);
                    ControlBox.ShowNavigatePanel(false);
                    ControlBox.ShowOptionPanel(false);

                    break;

                case "closenavigate":
                    PinToolbar.IsChecked = false;
                    Pinned = false;
                    GrowPanel(TopPanel);
                    break;
                case "closeoptionpanels":
                    ControlBox.ShowOptionPanel(false);

                    Pinned = false;
                    break;
                case "closesharepanel":
                    SharePanelPinned = false;
                    ShrinkPanel(SharePanel);
                    break;

                case "shareemail":
                case "shareemailall":
                case "shareemailselected":
                case "shareemailaddresses":
                    // Open the share panel directly on the Addresses page.
                    PinShareEmailAddressesToggleButton.IsChecked = false;
                    switch (command)
                    {
                        case "shareemailall":
                            _currentEquipmentType = SelectionType.All;
                            break;
                        case "shareemailselected":
                            _currentEquipmentType = SelectionType.Selected;
                            break;
                        case "shareemail":
                            _currentEquipmentType = SelectionType.Nothing;
                            break;
                    }

                    GrowPanel(SharePanel);
                    // Set after the panel is grown, since GrowPanel on the share panel must not
                    // see an action from the previous use.
                    _currentSharePanelAction = SharePanel_SelectAddressesCommand;
                    BuildAddressesGrid();
                    break;
                case "shareemailequipmentlighthouses":
                case "shareemailequipmentdevices":
                case "shareemailequipment":
                case "shareemailequipmentall":
                case "shareemailequipmentselected":
                    PinShareEmailToggleButton.IsChecked = false;
                    // The panel is grown before the action and the equipment type are chosen.
                    GrowPanel(SharePanel);
                    // *** NOTE ***: _currentSharePanelAction must be one of the SharePanel_SelectEquipmentType* commands or the routine will throw it out
                    _currentSharePanelAction = SharePanel_SelectEquipmentTypeCommand;

                    // the remainder after "shareemailequipment" selects the equipment type -- "", "all", or "selected",
                    // or builds the lighthouses/devices panel

                    switch (command)
                    {
                        case "shareemailequipmentlighthouses":
                            BuildLighthousesActionPanel(SelectionType.None, SelectionItemType.Lighthouses, SharePanel_SelectLighthousesCommand);
                            break;
                        case "shareemailequipmentdevices":
                            BuildDevicesActionPanel(SelectionType.None, SharePanel_SelectedDevicesCommand);
                            break;
                        case "shareemailequipment":
                            _currentEquipmentType = SelectionType.Nothing;
                            break;

                        case "shareemailequipmentall":
                            _currentEquipmentType = SelectionType.All;
                            break;
                        case "shareemailequipmentselected":
                            _currentEquipmentType = SelectionType.Selected;
                            break;
                    }
                    break;
                case "shareemailselecteddevices":
                    RunCommand("shareemailequipmentdevices", param);
                    break;
                case "shareemailselectedlighthouses":
                    RunCommand("shareemailequipmentlighthouses", param);
                    break;
                case "sendfile":
                    SendMailWithFile((param as WaygateDevice)?.DeviceId);
                    break;
                case "shareemailallequipment":
                    RunCommand("shareemailequipmentall", param);
                    break;

                case "emailavett":
                    {
                        break;
                    }
                case "emailguest":
                    {
                        EmailGuestForm comment = new EmailGuestForm();
                        comment.OverlayEvent += Send_OverlayEvent;
                        // Every e-mail form follows the same steps. The overlay grid is made
                        // visible, the form is added on top, and the newly added last child gets
                        // focus.
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(comment);
                        OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        break;
                    }
                case "emailnotice":
                    {
                        EmailNoticeForm comment = new EmailNoticeForm();
                        comment.OverlayEvent += Send_OverlayEvent;
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(comment);
                        OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        break;
                    }
                case "emailreceipt":
                    {
                        // Devices and lighthouses get their own forms. Anything else is passed on
                        // as a Thing, null when it isn't one.
                        if (param is WaygateDevice)
                        {
                            EmailReceiptDetailsForm form = new EmailReceiptDetailsForm(param as WaygateDevice);
                            form.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(form);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        else if (param is Lighthouse)
                        {
                            EmailRequestDetailsForm form = new EmailRequestDetailsForm(param as Lighthouse, false);
                            form.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(form);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        else
                        {
                            EmailReceiptDetailsForm comment = new EmailReceiptDetailsForm(param as Thing);
                            comment.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(comment);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        break;
                    }
                case "emailreceipttoanon":
                    {
                        EmailReceiptToAnonymousDetailsForm comment = new EmailReceiptToAnonymousDetailsForm(param as Thing);
                        comment.OverlayEvent += Send_OverlayEvent;
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(comment);
                        OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        break;
                    }
                case "sendrequest":
                    {
                        if (param is WaygateDevice)
                        {
                            // Before a request form opens, the inventory and party selections are
                            // reset. For a lighthouse the Lights box is rechecked when
                            // LightsOrOther is set.
                            AppInventory = false;
                            OLiveOnlinerApi.LightsOrOther = false;
                            ControlBox.Party.IsChecked = false;
                            EmailRequestDetailsForm form = new EmailRequestDetailsForm(param as WaygateDevice, true);
                            form.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(form);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        else
                        {
                            AppInventory = false;
                            if (OLiveOnlinerApi.LightsOrOther == true)
                                ControlBox.Lights.IsChecked = true;
                            ControlBox.Party.IsChecked = false;
                            EmailRequestDetailsForm comment = new EmailRequestDetailsForm(param as Lighthouse, true);
                            comment.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(comment);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        break;
                    }

                case "emailsupport":
                    {
                        EmailSupportDetailsForm comment = new EmailSupportDetailsForm();
                        comment.OverlayEvent += Send_OverlayEvent;
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(comment);
                        OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        break;
                    }
                case "emailadevice":
                    {
                        if (param is WaygateDevice)
                        {
                            EmailDeviceDetailsForm form = new EmailDeviceDetailsForm(param as WaygateDevice);
                            form.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(form);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        else if (param is Lighthouse)
                        {
                            EmailRequestDetailsForm form = new EmailRequestDetailsForm(param as Lighthouse, false);
                            form.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(form);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        else
                        {
                            EmailDeviceDetailsForm comment = new EmailDeviceDetailsForm(param as Thing);
                            comment.OverlayEvent += Send_OverlayEvent;
                            OverlayGrid.Visibility = Visibility.Visible;
                            OverlayGrid.Children.Add(comment);
                            OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        }
                        break;
                    }
                case "emailsantas":
                    {
                        EmailSantasDetailsForm comment = new EmailSantasDetailsForm(param as Thing);
                        comment.OverlayEvent += Send_OverlayEvent;
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(comment);
                        OverlayGrid.Children[OverlayGrid.Children.Count - 1].Focus();
                        break;
                    }

                case "emailcommentarticle":
                    // The form opens only if the internet check lets the action run.
                    EnsureInternetOrDo(() =>
                    {
                        ControlBox.beenStripped = true;
                        EmailCommentaryDetailsForm form = new EmailCommentaryDetailsForm(CurrentPageData);
                        form.OverlayEvent += Send_OverlayEvent;
                        OverlayGrid.Visibility = Visibility.Visible;
                        OverlayGrid.Children.Add(form);
                    });
                    break;

                case "help":
                case "browser-help":
                    _RatingsAndCommentsWindow?.Close();
                    BrowserHelp help = new BrowserHelp();
                    help.OverlayEvent += Overlay_OverlayEvent;
                    if (OverlayGrid != null)
                        OverlayGrid.Visibility = Visibility.Visible;
                    if (OverlayGrid != null)
                        OverlayGrid.Children.Clear();
                    if (BrowserScreenShot != null)
                        BrowserScreenShot.Visibility = Visibility.Collapsed;
                    if (YoutubeHost != null)
                        YoutubeHost.Visibility = Visibility.Collapsed;
                    if (CurrentBrowserPage?.webView != null)
                        CurrentBrowserPage.webView.Visibility = Visibility.Collapsed;
                    if (OverlayGrid != null)
                        OverlayGrid.Children.Add(help);
                    break;
                // ===== NAVIGATION COMMANDS =====
                case "navigatetourl":
                    // Handle URL navigation from NavigationListPage
                    if (param is string url)
                    {
                        MitarenLogger.LogEvent($"navigateToUrl command received in RunCommand with URL='{url}'");
                        // Hide the overlay page and the tabs panel, then show the browser page
                        if (OverlayPage != null) OverlayPage.Visibility = Visibility.Collapsed;
                        // The tab strip is collapsed outright, not animated, before the browser
                        // page is shown again.
                        TabsPanel.Visibility = Visibility.Collapsed;
                        ShowBrowserPage(CurrentBrowserPage);
                        // Use the existing Navigate method to go to the URL
                        Navigate(url);
                        MitarenLogger.LogEvent($"Navigate called with URL='{url}'");
                    }
                    else
                    {
                        MitarenLogger.LogEvent($"navigateToUrl command received but param is not a string: {param?.GetType().Name}");
                    }
                    break;

                case "navigatehome":
                    // Hide the overlay page and the tabs panel, then navigate to home
                    if (OverlayPage != null) OverlayPage.Visibility = Visibility.Collapsed;
                    TabsPanel.Visibility = Visibility.Collapsed;
                    ShowBrowserPage(CurrentBrowserPage);
                    if (CurrentBrowserPage != null)
                    {
                        // With a current page, home is loaded inside that page. Without one,
                        // Navigate opens a tab for it.
                        CurrentBrowserPage.Navigate(HOME_PAGE_URL);
                    }
                    else
                    {
                        Navigate(HOME_PAGE_URL);
                    }
                    MitarenLogger.LogEvent($"navigateHome command received - navigating to {HOME_PAGE_URL}");
                    break;

                // ===== OVERLAY PAGE NAVIGATION =====
                case "tabslist":
                    // Show the tabs list overlay page (not a table view)
                    _showTabsList = true;
                    ShowBrowserPage(CurrentBrowserPage);
                    ShowOverlayPageAsync();
                    MitarenLogger.LogEvent("tabslist command received - showing tabs list overlay");
                    break;

                case "navigateback":
                    if (OverlayPage != null)
                    {
                        OverlayPage.NavigateBack();
                        MitarenLogger.LogEvent("Navigated back in overlay page");
                    }
                    break;

                case "navigateforward":
                    if (OverlayPage != null)
                    {
                        OverlayPage.NavigateForward();
                        MitarenLogger.LogEvent("Navigated forward in overlay page");
                    }
                    break;

                case "hideoverlaypage":
                    if (OverlayPage != null)
                    {
                        OverlayPage.Visibility = Visibility.Collapsed;
                        ShowBrowserPage(CurrentBrowserPage);
                        MitarenLogger.LogEvent("Overlay page hidden");
                    }
                    break;

                // ===== ROUTING COMMANDS =====
                case "routetopage":
                case "urlnavigationrequest":
                    // Route to a page or URL navigation request
                    // param should be a UrlNavigationRequest
                    if (param is UrlNavigationRequest request)
                    {
                        MitarenLogger.LogEvent($"[Browser][Nav] Routing navigation request: {request.RequestType} - {request.InputText}");

                        // Hide the overlay page and tabs before handling the request
                        if (OverlayPage != null) OverlayPage.Visibility = Visibility.Collapsed;
                        // The overlay and tabs are hidden before the request is handled so that
                        // the result appears in the browser view.
                        TabsPanel.Visibility = Visibility.Collapsed;

                        HandleUrlNavigationRequest(request);
                    }
                    else
                    {
                        MitarenLogger.LogEvent($"[Browser][Nav] routetopage command received but param is not a UrlNavigationRequest: {param?.GetType().Name}");
                    }
                    break;

                case "noactiveborder":
                    // Hide the active page border when video background or other conditions require it
                    if (OverlayPage?.CurrentTabsListPage != null)
                    {
                        OverlayPage.CurrentTabsListPage.IsActivePageBorderHidden = true;
                        MitarenLogger.LogEvent("Active page border hidden");
                    }
                    else
                    {
                        MitarenLogger.LogEvent("Tabs list page is not available - cannot hide active border");
                    }
                    break;

                case "credits":
                    ShowSlideShow(Properties.Resources.SlideShowList);
                    break;

                case "about":
                    _RatingsAndCommentsWindow?.Close();
                    BrowserAbout about = new BrowserAbout(param as String);
                    about.OverlayEvent += Overlay_OverlayEvent;
                    if (OverlayGrid != null)
                        OverlayGrid.Visibility = Visibility.Visible;
                    // Cleared so that the about page replaces any earlier overlay instead of
                    // stacking on it.
                    OverlayGrid.Children.Clear();

                    if (BrowserScreenShot != null)
                        BrowserScreenShot.Visibility = Visibility.Collapsed;
                    if (YoutubeHost != null)
                        YoutubeHost.Visibility = Visibility.Collapsed;
                    if (CurrentBrowserPage?.webView != null)
                        CurrentBrowserPage.webView.Visibility = Visibility.Collapsed;
                    OverlayGrid.Children.Add(about);
                    break;

                case "zrating":
                    ShowRatingsAndCommentsWindow(true, param as string);
                    break;

                case "clearhistory":
                    ShowTabLoadingPage(Hardcodes.MitarenWebSiteText, Hardcodes.MitarenHomeWebPage);
                    // Runs the clearing off the UI thread. The loading page above is what the user
                    // sees while it runs.
                    var tskClrPgs = Task.Run(() => CurrentBrowserPage.ClearPages(openInNewTab: true));
                    break;

                case "addcurrenttofavorites":
                    if (CurrentPageData != null)
                    {
                        GetWebSiteTabFavorites();
                        WebSitePageFavorites.GetSaveTabFavorite(CurrentPageData.WebTab);
                    }
                    break;

                case "webwin":
                    break;

                case "favoritewebsites":
                    ShowWebSiteFavorites(true, param as String);
                    break;

                case "completehttp":
                    CompleteRegistration10(param as string);
                    break;

                case "refreshwaypage":
                    break;

                case "tally":
                    MitarenTip.Tip.StartIt("3.4", CurrentPageData);
                    break;

                case "toggleslide":
                    GrowPanel(TopPanel);
                    PinToolbar.IsChecked = false;
                    PinWindowButton.IsChecked = false;
                    break;
                case "step2":
                    // Switch back to controlbox without animation when scrolling
                    // Use AllowsTransparency=true while we switch, then turn it off after
                    var controlBoxParent = ControlBox.Parent;
                    if (controlBoxParent is Border border)
                    {
                        border.Child = null;
                        ControlBox.AllowsTransparency = true;
                        ControlBox.GoGridGo();
                        ControlBox.WindowState = WindowState.Minimized;
                        border.Child = ControlBox;

                        // After 0.12 seconds, turn off AllowsTransparency to restore normal appearance
                        var animationDuration = TimeSpan.FromSeconds(.12);
                        // The delay continuation runs on a pool thread, so the property is reset
                        // through the dispatcher after 0.12 seconds.
                        System.Threading.Tasks.Task.Delay(animationDuration).ContinueWith(_ =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ControlBox.AllowsTransparency = false;
                            });
                        });
                    }
                    break;

                case "versions":
                    MitarenApplication.ShowVersionsWindow();
                    break;

                case "weather":
                    BrowserHelp.ShowWeather(CurrentPageData);
                    break;

                case "metrodat":
                    BrowserHelp.ShowMetroGridDat(CurrentPageData);
                    break;

                // ===== ADDITIONAL MITAREN FEATURES =====
                case "teasesetcentral":
                    MitarenLogger.LogEvent("Teases & Setcentral requested");
                    break;

                case "watchpages":
                    MitarenLogger.LogEvent("Watch Pages requested");
                    break;

                case "snapshot":
                case "grabber":
                case "synccontroller":
                    MitarenLogger.LogEvent($"{command} requested");
                    break;

                case "renamepage":
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
#endif
    }
}
