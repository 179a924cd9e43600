/*
 * Reacts to the string-named events that browser pages raise, and opens a wizard page built from
 * the current page. NavigateToWizard pauses media and builds a wizard URL. The URL carries the
 * page's address, title, thumbnail, API base, optional drafts JSON, and links and images scraped
 * by script from the live WebView2, and is then opened in a new browser.
 * _CurrentBrowserPage_BrowserEvent sends each event to toolbar updates, panel visibility changes,
 * tab-list upkeep, download handlers or OverlayEvent. Captured form credentials are stored through
 * CredentialManager and announced by a short fade-in, fade-out notification. The shared state read
 * here includes CurrentBrowserPage, the stored share-panel action and one-shot flags such as
 * _showShareFormOnNavigationCompleted.
 */
using EllaFen.TabbedBrowser;
using FFMpegUtils;
using HtmlAgilityPack;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MimeKit;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost
    {
        /// <summary>
        /// Being async void, callers cannot await it. The wizard opens only after the awaits for
        /// media pausing and both scraping scripts have finished.
        /// </summary>
        private async void NavigateToWizard(string action)
        {
            if (CurrentBrowserPage != null) await CurrentBrowserPage.PauseMedia();
            EnsureSharePanelData();
            // The page address comes from the page data's Url first, then from the WebView's
            // source URI. If both are missing, the value is empty and the method returns without
            // opening anything.
            var pageData = CurrentPageData?.Url ?? CurrentBrowserPage?.webView?.Source?.AbsoluteUri ?? "";
            if (string.IsNullOrEmpty(pageData)) {
                return; 
            }
            // Title and thumbnail are escaped here and go into the query unchanged. A null title
            // gives an empty parameter, as in "&title=&thumb=".
            var pageTitle = Uri.EscapeDataString(CurrentPageData?.Title ?? "");
            var pageThumb = Uri.EscapeDataString(CurrentPageData?.Thumbnail ?? "");
            // Local mode needs ApiWwwRoot to be set and the directory to exist. It changes only
            // the host the wizard page loads from; both branches still pass ApiBaseUrl as the api
            // parameter.
            bool useLocalHost = !string.IsNullOrEmpty(MitarenBrowserWindow.ApiWwwRoot) && Directory.Exists(MitarenBrowserWindow.ApiWwwRoot);
            string wizardUrl;
            if (useLocalHost)
            {
                // The query string is the same in both branches and only the prefix differs. The
                // action value is inserted without escaping, while the other values are escaped.
                wizardUrl = "https://portal.example" + "/wizard/index.html" + $"?action={action}&url={Uri.EscapeDataString(pageData)}&title={pageTitle}&thumb={pageThumb}&api={Uri.EscapeDataString(ApiBaseUrl)}";
            }
            else
            {
                wizardUrl = ApiBaseUrl + "/wizard/index.html" + $"?action={action}&url={Uri.EscapeDataString(pageData)}&title={pageTitle}&thumb={pageThumb}&api={Uri.EscapeDataString(ApiBaseUrl)}";
            }

            // Add drafts data to URL
            try
            {
                // GetOpenDraftsJson is an optional delegate, so a missing delegate yields null.
                // Null, empty and "[]" add no drafts parameter. An exception from the delegate is
                // swallowed, so the wizard still opens without drafts.
                var draftsJson = GetOpenDraftsJson?.Invoke();
                if (!string.IsNullOrEmpty(draftsJson) && draftsJson != "[]")
                {
                    wizardUrl += "&drafts=" + Uri.EscapeDataString(draftsJson);
                }
            }
            catch { }

            // Scrape all <a href> links from the source page (same domain, non-trivial text)
            var browser = this.CurrentBrowserPage;
            // Scraping runs only on a live page: not disposed, with CoreWebView2 initialised.
            // Otherwise the wizard URL has no pages or images parameters.
            if (browser != null && !browser.IsDisposed && browser.webView?.CoreWebView2 != null)
            {
                // Both scripts share one try. If the link script succeeds but the image script
                // throws, the pages parameter already appended stays and only images is left out.
                try
                {
                    // The script keeps anchors on the page's own origin, deduplicated by href. It
                    // skips links with empty text, text longer than 120 characters, or a target
                    // equal to the current page, and returns at most 20 as a JSON string.
                    var linksScript = @"
                        (function() {
                            var links = [];
                            var seen = {};
                            var origin = window.location.origin;
                            document.querySelectorAll('a[href]').forEach(function(a) {
                                var href = a.href;
                                if (!href || !href.startsWith(origin) || seen[href]) return;
                                var title = (a.textContent || '').trim();
                                if (!title || title.length > 120 || href === window.location.href) return;
                                seen[href] = true;
                                links.push({url: href, title: title});
                            });
                            return JSON.stringify(links.slice(0, 20));
                        })()
                    ";
                    // ExecuteScriptAsync returns the script result JSON-encoded. Because the
                    // script returns a string, the result is a quoted string literal with escaped
                    // inner quotes, or "null" when nothing usable comes back.
                    var pagesResult = await browser.webView.ExecuteScriptAsync(linksScript);
                    if (!string.IsNullOrEmpty(pagesResult) && pagesResult != "null")
                    {
                        // Regex.Unescape turns the escaped inner quotes back into plain quotes,
                        // and the next line strips the outer pair. For example, a result of "[]"
                        // in quotes becomes [] and is then skipped.
                        var pagesJson = System.Text.RegularExpressions.Regex.Unescape(pagesResult);
                        if (pagesJson.StartsWith("\"") && pagesJson.EndsWith("\"")) pagesJson = pagesJson.Substring(1, pagesJson.Length - 2);
                        if (pagesJson != "[]")
                        {
                            wizardUrl += "&pages=" + Uri.EscapeDataString(pagesJson);
                        }
                    }

                // Scrape images from the source page
                    string imgScript = @"
                        (function() {
                            var imgs = [];
                            var seen = {};
                            document.querySelectorAll('meta[property=""og:image""], meta[name=""twitter:image""]').forEach(function(m) {
                                var src = m.getAttribute('content');
                                if (src && !seen[src]) { seen[src] = true; imgs.push(src); }
                            });
                            document.querySelectorAll('img').forEach(function(img) {
                                var src = img.currentSrc || img.src;
                                if (!src || seen[src]) return;
                                var w = img.naturalWidth || img.width;
                                var h = img.naturalHeight || img.height;
                                if ((w > 0 && w < 120) || (h > 0 && h < 120)) return;
                                seen[src] = true;
                                imgs.push(src);
                            });
                            return JSON.stringify(imgs.slice(0, 12));
                        })()
                    ";
                    // Image sources come from og:image and twitter:image meta tags first, then
                    // from img elements. Images whose known width or height is below 120 are
                    // dropped, while a size of 0 counts as unknown and is kept. Sources are
                    // deduplicated and capped at 12.
                    var imgResult = await browser.webView.ExecuteScriptAsync(imgScript);
                    if (!string.IsNullOrEmpty(imgResult) && imgResult != "null")
                    {
                        var imgJson = System.Text.RegularExpressions.Regex.Unescape(imgResult);
                        // Same unwrapping as for the links: the outer quotes are removed so the
                        // parameter carries a bare JSON array.
                        if (imgJson.StartsWith("\"") && imgJson.EndsWith("\"")) imgJson = imgJson.Substring(1, imgJson.Length - 2);
                        if (imgJson != "[]")
                        {
                            wizardUrl += "&images=" + Uri.EscapeDataString(imgJson);
                        }
                    }
                }
                catch { }
            }

            // The log line includes the complete wizard URL with all appended parameters.
            MitarenLogger.LogEvent($"Browser: NavigateToWizard({action}) useLocal={useLocalHost} ApiWwwRoot='{MitarenBrowserWindow.ApiWwwRoot ?? "NULL"}' → {wizardUrl}");
            ShrinkPanels();
            // Panels are shrunk first, then the wizard opens through NewBrowser rather than
            // replacing the current page.
            NewBrowser(wizardUrl, false);
        }

        /// <summary>
        /// The type of param depends on the event. It is a URL string for newwindow,
        /// searchresultclicked and sourcechanged, "true" or "false" text for fullscreenchanged, a
        /// MitarenBrowserPage for navigationcompleted, and an object with CanGoBack and
        /// CanGoForward for updatebuttonstates. Names not listed are only logged.
        /// </summary>
        private void _CurrentBrowserPage_BrowserEvent(string strEvent, object param)
        {
            // The nav-wheel events are not logged. Other params are cut to 100 characters, and
            // credentialCaptured shows "[redacted]" so no password text reaches the log.
            if (strEvent != "stopnavwheel" && strEvent != "startnavwheel")
                MitarenLogger.LogEvent($"[BrowserEvent] {strEvent} param={(strEvent == "credentialCaptured" ? "[redacted]" : param?.ToString()?.Substring(0, Math.Min(param?.ToString()?.Length ?? 0, 100)))}");
            switch (strEvent)
                {
                    case "webviewvisible":
                        if (ToolBarOverlay != null)
                            ToolBarOverlay.ShowWebViewButtons();
                        break;

                    case "fullscreenchanged":
                        // Only the exact text "true" turns fullscreen on; any other text turns it
                        // off.
                        m_bFullscreen = param.ToString() == "true" ? true : false;

                        // Entering fullscreen hides the top panel, shrinks panels, removes the
                        // background border and sets the height to the device height of the
                        // Owner's screen. Width and position are not changed here. Leaving
                        // fullscreen only restores the border.
                        if (m_bFullscreen)
                        {
                            ShowTopPanel(false);

                            ShrinkPanels();

                            ShowBackgroundBorder(false);

                            var screen = WpfScreen.GetScreenFrom(base.Owner);
                            var bounds = screen.DeviceBounds;

                            this.Height = bounds.Height;
                        }
                        else ShowBackgroundBorder(true);
                        break;

                    case "newwindow":
                        // A param that is not a string reaches NewBrowser as null.
                        NewBrowser(param as string);
                        break;

                    case "openfile":
                        OverlayEvent?.Invoke("openfile", param);
                        break;

                    case "searchresultclicked":
                        // The clicked result opens as a new page. The page is registered in Pages
                        // and shown, the browse tab set becomes active, and the compact tab strip
                        // is revealed. Fuller page data is then fetched after a delay.
                        var clickedUrl = param as string;
                        MitarenLogger.LogEvent($"[SRC] ENTER url={clickedUrl ?? "null"}");
                        if (!string.IsNullOrEmpty(clickedUrl))
                        {
                            // Resolve redirect URLs to the actual destination so favorites/pins use the real page.
                            clickedUrl = ResolveRedirectUrl(clickedUrl);
                            NewBrowserPage(clickedUrl, false);
                            // The lines below treat CurrentBrowserPage as the page just opened for
                            // clickedUrl.
                            var newPageData = new WebPageData(clickedUrl) { BrowserPage = CurrentBrowserPage };
                            var added = Pages.AddOrUpdateEntry(newPageData, true);
                            // When AddOrUpdateEntry returns null, the page's PageData is not
                            // reassigned here.
                            if (added != null) { CurrentBrowserPage.PageData = added; added.IsCurrentPage = true; }
                            ShowBrowserPage(CurrentBrowserPage);
                            Pages.ActiveTabSet = Pages.BrowseTabSet;
                            Pages.RefreshCachedCollections();
                            UpdateTabSetUI();
                            // IsCurrentPage ends up true only for browse entries bound to the
                            // current browser page, which clears the flag on every other entry in
                            // that set.
                            foreach (var p in Pages.BrowseTabSet.SortedPages)
                                p.IsCurrentPage = (p.BrowserPage == CurrentBrowserPage);
                            // There are three cases. A hidden strip is animated in. A visible but
                            // minimised strip is restored at once. A strip that is already visible
                            // and expanded is left as it is.
                            if (CompactTabsPanel.Visibility != Visibility.Visible)
                            {
                                _isCompactTabsMinimized = false;
                                ShowCompactTabsPanelAnimated();
                            }
                            else if (_isCompactTabsMinimized)
                            {
                                _isCompactTabsMinimized = false;
                                // Passing null removes the running ScaleY animation. Without that,
                                // the animation's held value would override the ScaleY = 1 set on
                                // the next line.
                                CompactTabsScaleTransform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, null);
                                CompactTabsScaleTransform.ScaleY = 1;
                            }
                            UpdateTabsList();
                            // Capture THIS tab's browser page for the delayed handler,
                            // not CurrentBrowserPage which may have changed by then
                            var capturedPage = CurrentBrowserPage;
                            // The fetch runs at background priority after 1.5 seconds. The tab may
                            // have been closed by then, which is why disposal and PageData are
                            // checked before awaiting GetPageData.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                            {
                                await System.Threading.Tasks.Task.Delay(1500);
                                if (capturedPage != null && !capturedPage.IsDisposed && capturedPage.PageData != null)
                                {
                                    await capturedPage.PageData.GetPageData();
                                    Pages.RefreshCachedCollections();
                                }
                            }));
                        }
                        // This also runs when clickedUrl is null or empty, passing that value to
                        // SetUrl.
                        ToolBarOverlay?.SetUrl(clickedUrl);
                        break;

                    case "mitarenprotocol":
                        OverlayEvent?.Invoke("mitarenprotocol", param);
                        break;

                    case "openveam":
                        OverlayEvent?.Invoke("openveam", param);
                        break;

                    case "screenshot":
                    case "recordscreen":
                    case "recordaudio":
                        // These three events are forwarded under their own name with no parameter.
                        OverlayEvent?.Invoke(strEvent, null);
                        break;

                    case "credentialCaptured":
                        HandleCredentialCaptured(param);
                        break;

                case "startnavwheel":
                    // The keep-visible flag is cleared on the next start of navigation, so it
                    // affects only one navigation.
                    ShowBrowserLoader();
                    if (keepNavPanelVisibleAfterNavigation)
                    {
                        // Keep nav panel visible (e.g., clicking pinned items)
                        keepNavPanelVisibleAfterNavigation = false;
                    }
                    break;

                case "pagedataupdated":
                    MitarenLogger.LogEvent($"pagedataupdated event - UrlInfoPanel visible: {UrlInfoPanel.Visibility == Visibility.Visible}");
                    if (CurrentPageData != null)
                    {
                        MitarenLogger.LogEvent($"CurrentPageData: Title='{CurrentPageData.Title}', Url='{CurrentPageData.Url}', Thumbnail={CurrentPageData.Thumbnail != null}");
                    }
                    else
                    {
                        MitarenLogger.LogEvent("CurrentPageData is NULL in pagedataupdated!");
                    }

                    // The info panel is rebound only while it is shown. Reassigning DataContext
                    // makes it display the updated title, URL and thumbnail.
                    if (UrlInfoPanel.Visibility == Visibility.Visible)
                    {
                        MitarenLogger.LogEvent($"Browser: Page data updated - refreshing page info button");
                        UrlInfoPanel.DataContext = CurrentPageData;
                    }

                    // If Share panel is open, refresh its content too (title/thumbnail)
                    if (SharePanel.Visibility == Visibility.Visible)
                    {
                        MitarenLogger.LogEvent($"Browser: Page data updated while SharePanel open - refreshing share panel data");
                        EnsureSharePanelData();
                        RefreshShareFormData();
                    }

                    // The URL bar is left alone while the user is typing in it, so their edit is
                    // not overwritten.
                    if (CurrentPageData != null && !String.IsNullOrEmpty(CurrentPageData.Url) && !ToolBarOverlay.IsUrlTextBoxFocused)
                        ToolBarOverlay.SetUrl(CurrentPageData.Url);
                    break;

                    // The share panel is rebuilt only when it is open and an action was stored for
                    // it. It is rebuilt with that same action so it picks up the new title.
                    case "titlechanged":
                        // When page title updates, refresh the share panel if open
                        if (SharePanel.Visibility == Visibility.Visible && _currentSharePanelAction != null)
                        {
                            // Re-populate with updated page data (title/thumbnail)
                            ShowSharePanelWithAction(_currentSharePanelAction);
                        }
                        break;

                    case "updatebuttonstates":
                        if (param != null && ToolBarOverlay != null)
                        {
                            // Read CanGoBack/CanGoForward via reflection
                            var properties = param.GetType().GetProperties();
                            bool canGoBack = false, canGoForward = false;

                            foreach (var prop in properties)
                            {
                                if (prop.Name == "CanGoBack")
                                    canGoBack = (bool)prop.GetValue(param);
                                else if (prop.Name == "CanGoForward")
                                    canGoForward = (bool)prop.GetValue(param);
                            }

                            ToolBarOverlay.UpdateButtonStates(canGoBack, canGoForward);
                        }
                        break;

                    case "sourcechanged":
                        // A non-string param gives null, which skips both the URL-bar update and
                        // the history push.
                        string sourceUrl = param as string;
                        if (!String.IsNullOrEmpty(sourceUrl) && ToolBarOverlay != null)
                        {
                            // Don't overwrite URL if the user is currently editing it
                            if (!ToolBarOverlay.IsUrlTextBoxFocused)
                                ToolBarOverlay.SetUrl(sourceUrl);
                        }
                        // Push to navigation history (skip empty and about:blank)
                        if (!string.IsNullOrEmpty(sourceUrl) && sourceUrl != "about:blank")
                            PushNavHistory(sourceUrl);
                        // If Share panel is open, reload it with the new URL
                        if (SharePanel.Visibility == Visibility.Visible && _currentSharePanelAction != null)
                        {
                            // The panel is reloaded with its stored action so its contents follow
                            // the new URL.
                            ShowSharePanelWithAction(_currentSharePanelAction);
                        }
                        // Always refresh share form data
                        RefreshShareFormData();
                        // RefreshShareFormData runs on every source change, whether or not the
                        // share panel is open.
                        break;

                    case "navigationcompleted":
                        // Events whose param is not a MitarenBrowserPage give null and are handled
                        // as if they came from the active tab.
                        var nav = param as MitarenBrowserPage;

                        // Only handle events from the ACTIVE tab's browser page
                        if (nav != null && nav != _CurrentBrowserPage)
                        {
                            break; // Ignore events from inactive tabs
                        }

                        HideBrowserLoader();
                        HideTabLoadingPage();

                        // Update button state based on new page (if it's in Pins collection)
                        UpdateFavoriteButtonState();

                        // Sync URL bar with the active page's actual URL after navigation
                        SyncUrlBar(false);

                        // Open the wizard for attach if it was requested
                        if (_showShareFormOnNavigationCompleted)
                        {
                            // The flag is cleared before the call. Later navigationcompleted
                            // events, including those from the wizard page, therefore do not open
                            // the wizard again.
                            _showShareFormOnNavigationCompleted = false;
                            MitarenLogger.LogEvent("Navigation completed - opening wizard for attach");
                            NavigateToWizard("attach");
                        }
                        // Refresh share panel if still open after regular navigation
                        else if (SharePanel.Visibility == Visibility.Visible && _currentSharePanelAction != null)
                        {
                            MitarenLogger.LogEvent("Navigation completed while SharePanel open - refreshing share panel");
                            ShowSharePanelWithAction(_currentSharePanelAction);
                        }

                        // Hide top panel unless mouse cursor is hovering at the top
                        var mousePos = System.Windows.Forms.Cursor.Position;
                        var windowLocation = this.PointToScreen(new System.Windows.Point(0, 0));
                        var mouseYInWindow = mousePos.Y - windowLocation.Y;
                        MitarenLogger.LogEvent($"Navigation completed - mouse Y: {mouseYInWindow}");

                        // Only hide if mouse is more than 100px from window top (not just in tab panel area)
                        if (mouseYInWindow > 100 && !IsAnyPanelOpen())
                        {
                            MitarenLogger.LogEvent("Navigation completed - hiding top panel (cursor not at top)");
                            ShowTopPanel(false);
                            ShrinkPanels();
                        }
                        else
                        {
                            MitarenLogger.LogEvent("Navigation completed - keeping top panel visible (cursor at top)");
                        }
                        break;

                    case "downloadStarted":
                        HandleDownloadStarted(param);
                        break;

                    case "downloadProgress":
                        HandleDownloadProgress(param);
                        break;

                    case "downloadCompleted":
                        HandleDownloadCompleted(param as string);
                        break;

                    case "downloadFailed":
                        HandleDownloadFailed(param as string);
                        break;

                    case "browsercrashed":
                        HideBrowserLoader();
                        HideTabLoadingPage();
                        break;

                    case "scroll":
                        // Scrolling does nothing while the window is pinned or the toolbar is
                        // already collapsed.
                        if (!Pinned && !isToolbarCollapsed)
                        {
                            // Stop the hide timer so the top panel doesn't pop up
                            if (HideTopPanelTimer != null)
                                HideTopPanelTimer.Stop();

                            ShowTopPanel(false);

                            // Each scroll event creates its own timer, which stops itself on its
                            // first tick and collapses the toolbar half a second after the scroll.
                            var scrollCollapseTimer = new System.Windows.Threading.DispatcherTimer();
                            scrollCollapseTimer.Interval = TimeSpan.FromSeconds(0.5);
                            scrollCollapseTimer.Tick += (s, ev) =>
                            {
                                scrollCollapseTimer.Stop();
                                CollapseToolbar();
                            };
                            scrollCollapseTimer.Start();
                        }
                        break;
                }
        }

        #region Credential Management

        /// <summary>
        /// Fields are read by member name through dynamic binding. A missing member, a non-string
        /// value or an unparsable URL throws, and the empty catch then leaves nothing saved and no
        /// notification shown.
        /// </summary>
        private void HandleCredentialCaptured(object param)
        {
            try
            {
                dynamic data = param as dynamic;
                // A null param stays null after the dynamic cast, so the method returns before
                // reading any member.
                if (data == null) return;

                string pageUrl = data.url;
                string username = data.username;
                string password = data.password;
                string usernameFieldId = data.usernameFieldId;
                string passwordFieldId = data.passwordFieldId;

                // Extract domain from URL
                var uri = new Uri(pageUrl);
                string domain = uri.Host;

                // Create and save credential
                var credential = new SavedCredential
                {
                    Domain = domain,
                    Url = pageUrl,
                    Username = username,
                    Password = password,
                    UsernameFieldId = usernameFieldId,
                    PasswordFieldId = passwordFieldId,
                    DateSaved = DateTime.Now,
                    LastUsed = DateTime.Now,
                    UseCount = 1
                };

                // Both dates are set to now and the use count to 1. How this merges with an
                // existing entry for the same site is left to AddOrUpdateCredential.
                CredentialManager.AddOrUpdateCredential(credential);

                // Show notification to user
                ShowCredentialNotification("Form submitted - User: " + username + " on " + domain, "Credential saved for " + username + "@" + domain);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the body on the UI thread, so this can be called from another
        /// thread. The caller waits until the animation has been started.
        /// </summary>
        private void ShowCredentialNotification(string title, string message)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    CredentialNotificationTitle.Text = title;
                    CredentialNotificationText.Text = message;

                    // Fade in and out animation
                    var fadeIn = new System.Windows.Media.Animation.DoubleAnimation
                    {
                        From = 0,
                        To = 1,
                        Duration = TimeSpan.FromMilliseconds(300)
                    };

                    // After the fade-in ends, the fade-out clock waits 3 seconds and then fades
                    // over 300 ms, so the notification is visible for about 3.6 seconds. With the
                    // default HoldEnd fill, opacity then stays at 0.
                    var fadeOut = new System.Windows.Media.Animation.DoubleAnimation
                    {
                        From = 1,
                        To = 0,
                        Duration = TimeSpan.FromMilliseconds(300),
                        BeginTime = TimeSpan.FromSeconds(3)
                    };

                    // The handler is attached before BeginAnimation, whose clock takes a frozen
                    // copy of fadeIn with the handlers it has at that moment.
                    fadeIn.Completed += (s, e) =>
                    {
                        // Starting fadeOut on the same property replaces the held fade-in value.
                        // Because fadeOut has an explicit From of 1, it begins from full opacity.
                        CredentialNotification.BeginAnimation(System.Windows.UIElement.OpacityProperty, fadeOut);
                    };
                    CredentialNotification.BeginAnimation(System.Windows.UIElement.OpacityProperty, fadeIn);
                });
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
