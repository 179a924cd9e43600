/*
 * Dispatches named toolbar and overlay commands for the browser window. RunCommand lowercases the
 * command, logs it, and runs one large switch that toggles panels, opens or closes the overlay
 * screen, moves between tabs and keeps the toolbar URL bar in step. After the switch, the command
 * and its param (possibly replaced) are passed to OnOverlayEvent. Many cases call RunCommand
 * recursively, for example toggletabs to togglecompacttabs, so one user action can forward several
 * events, with the inner ones first. Cases that return instead of break skip that forwarding, and
 * the outer catch swallows any exception that escapes the switch.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using EllaFen.TabbedBrowser;
using System.Speech.Synthesis;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using TelmeTo;
using System.Web;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MitarenBrowserWindow.xaml
    /// </summary>
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, ITabHost
    {
        /// <summary>
        /// Entry point for toolbar and overlay commands. Because it is async void, callers cannot
        /// await it or see its exceptions. The only awaits are in the find and print cases, so only
        /// those forward their event after the script call finishes. Every other case runs to the
        /// end synchronously on the calling thread.
        /// </summary>
        public async void RunCommand(string command, object param = null)
        {
            // Lowercasing makes matching case-insensitive, so a saved tab name such as "A.I.
            // Insights" arrives as "a.i. insights" and hits the fixed-screen case. The lowered
            // string is also what gets forwarded at the end.
            command = command.ToLower();
            MitarenLogger.LogCommand($"MitarenBrowserWindow.RunCommand({command})");
            // The param's ToString is logged only when param is non-null, so a call without a
            // param adds nothing after the command.
            MitarenBrowserLog.LogEntry($"MitarenBrowserWindow -> RunCommand : {command}" + (param != null ? $" param = {param.ToString()}" : ""));

            // Recursive RunCommand calls run inside their own try, so an exception in an inner
            // command never stops the outer one from continuing.
            try
            {
                // Cases that end in break fall through to OnOverlayEvent after the switch. Cases
                // that end in return (go, refreshactivity, attach and the no-page exit of
                // scrolling) skip it.
                switch (command)
                {
                    #region Panel Control

                    // Toggles the dropdown tab list based on its current visibility, and the
                    // helpers animate the change.
                    case "togglecompacttabs":
                        // dropdown tabs panel (from toolbar Tabs button)
                        if (CompactTabsPanel.Visibility == Visibility.Visible)
                        {
                            HideCompactTabsPanelAnimated();
                        }
                        else
                        {
                            ShowCompactTabsPanelAnimated();
                        }
                        break;

                    case "browsermanager":
                        ToggleBrowserManager();
                        break;

                    // Resets browsing: it clears the URL bar and the page collection and navigates
                    // home. It then toggles the compact tabs panel through toggletabs, which
                    // forwards its own events before this one.
                    case "cleartabs":
                        ToolBarOverlay.SetUrl("");
                        Pages.Clear();
                        NavigateHome();
                        RunCommand("toggletabs", null);
                        break;

                    case "scrollleft":
                    case "scrollright":
                        // The window's DataContext is taken as the selected page. Without one
                        // there is nothing to move from, so the command returns and nothing is
                        // forwarded.
                        var selectedPage = DataContext as WebPageData;

                        if (selectedPage == null)
                        {
                            MitarenBrowserLog.LogEntry("selectedPage == null !");
                            return;
                        }

                        WebPageData? nextPage = null;

                        // scrollleft steps to the previous page and scrollright to the next one.
                        // At either end the helper yields null and the case breaks without
                        // changing tabs.
                        if (command == "scrollleft") nextPage = GetPreviousPage(selectedPage);
                        else
                            nextPage = GetNextPage(selectedPage);

                        if (nextPage == null) break;

                        ShowTab(nextPage);

                        // If the toolbar is still in Navigate mode, the overlay is closed so the
                        // newly shown tab is visible.
                        if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Navigate)
                            RunCommand("closenavigate", null);

                        UpdateTabsList();
                        break;

                    case "pin":
                    case "unpin":
                        // Both names flip the same flag, so the result depends on the current
                        // value, not on which name was sent. closetabpanel relies on this by
                        // sending unpin only while Pinned is true.
                        Pinned = !Pinned;
                        break;

                    // The toolbar and share panel pins use the same flip-the-flag pattern.
                    case "pintoolbar":
                        ToolbarPinned = !ToolbarPinned;
                        break;

                    case "pinshare":
                        SharePanelPinned = !SharePanelPinned;
                        break;
                    #endregion

                    #region Page Data Panel

                    case "log":
                        // Runs navigate first, which closes the overlay if it is open or otherwise
                        // reopens the last overlay screen. It then toggles the log grid
                        // independently of that.
                        RunCommand("navigate", null);

                        if (LogGrid.Visibility == Visibility.Collapsed)
                        {
                            LogGrid.Visibility = Visibility.Visible;
                        }
                        else
                            LogGrid.Visibility = Visibility.Collapsed;

                        break;

                    case "details":
                        // Only Details is shown among the four sub-panels, and unlike the other
                        // page-data cases this one leaves PageDataPanel's own visibility
                        // unchanged.
                        Details.Visibility = Visibility.Visible;
                        Headers.Visibility = Visibility.Collapsed;
                        Links.Visibility = Visibility.Collapsed;
                        Images.Visibility = Visibility.Collapsed;

                        break;

                    case "headers":
                        // The headers text is refreshed from the current page when there is one;
                        // otherwise the previous text stays.
                        if (CurrentPageData != null)
                            txtHeaders.Text = CurrentPageData.Headers;

                        Details.Visibility = Visibility.Collapsed;
                        Headers.Visibility = Visibility.Visible;
                        Links.Visibility = Visibility.Collapsed;
                        Images.Visibility = Visibility.Collapsed;
                        PageDataPanel.Visibility = Visibility.Visible;
                        break;

                    case "links":
                        Details.Visibility = Visibility.Collapsed;
                        Headers.Visibility = Visibility.Collapsed;
                        Links.Visibility = Visibility.Visible;
                        Images.Visibility = Visibility.Collapsed;
                        PageDataPanel.Visibility = Visibility.Visible;
                        break;

                    case "closepanels":
                        // Hides the page-data panel, closes the ratings window with the rate
                        // action and shows the background border again.
                        PageDataPanel.Visibility = Visibility.Collapsed;

                        ShowRatingsAndCommentsWindow(false, "rate");

                        ShowBackgroundBorder(true);

                        break;

                    case "images":
                        // The images list is parsed again from the current page each time this
                        // case runs and becomes the Images DataContext.
                        if (CurrentPageData != null)
                            this.Images.DataContext = CurrentPageData.ParseImages();

                        Headers.Visibility = Visibility.Collapsed;
                        Links.Visibility = Visibility.Collapsed;
                        Images.Visibility = Visibility.Visible;
                        ShareButtons.Visibility = Visibility.Collapsed;
                        PageDataPanel.Visibility = Visibility.Visible;
                        break;

                    case "info":
                        if (CurrentPageData != null)
                            this.Images.DataContext = CurrentPageData.ParseImages();

                        // info shows links and images together while hiding headers and the share
                        // buttons.
                        Headers.Visibility = Visibility.Collapsed;
                        Links.Visibility = Visibility.Visible;
                        Images.Visibility = Visibility.Visible;
                        ShareButtons.Visibility = Visibility.Collapsed;

                        PageDataPanel.Visibility = Visibility.Visible;
                        break;

                    #endregion

                    #region share

                    case "menu":

                        // The background border is hidden whether the share panel ends up opened
                        // or closed.
                        ShowBackgroundBorder(false);

                        // Works as a toggle. An open share panel is unpinned, its form is hidden
                        // and the panel shrinks; a closed panel opens on the share action.
                        if (SharePanel.Visibility == Visibility.Visible)
                        {
                            Pinned = false;

                            HideShareForm();
                            ShrinkPanel(SharePanel);
                        }
                        else
                        {
                            ShowSharePanelWithAction("share");
                        }

                        // Replacing param makes the forwarded overlay event carry the current page
                        // instead of whatever the caller passed.
                        param = CurrentPageData;
                        break;

                    case "share":
                    case "review":
                    case "report":
                    case "rate":

                        // Repeating the action already on show closes the panel. A different
                        // action while the panel is open, or any action while it is closed, shows
                        // the panel switched to that action. Example: rate then rate closes the
                        // panel, and rate then share switches it to share.
                        if (SharePanel.Visibility == Visibility.Visible && _currentSharePanelAction == command)
                        {
                            HideShareForm();
                            ShrinkPanel(SharePanel);
                        }
                        else
                        {
                            ShowSharePanelWithAction(command);
                        }

                        // As with menu, the forwarded event receives the current page, not the
                        // caller's param.
                        param = CurrentPageData;
                        break;

                    #endregion

                    #region Browsing

                    // Each shortcut site opens in a new browser through NewBrowser.
                    case "youtube":
                    case "ythome":
                        NewBrowser("https://youtube.com");
                        break;

                    case "twitter":
                        NewBrowser("https://twitter.com");
                        break;

                    case "facebook":
                        NewBrowser("https://facebook.com");
                        break;

                    case "yahoo":
                        NewBrowser("https://yahoo.com");
                        break;

                    case "linkedin":
                        NewBrowser("https://linkedin.com");
                        break;

                    case "openurlnewwindow":
                        // param is used directly as the URL through its ToString.
                        NewBrowser(param.ToString());
                        break;

                    case "newwindow":
                        // The overlay is closed first, so the new browser appears over the normal
                        // page view.
                        RunCommand("closenavigate", null);

                        // param may be a plain URL string or the WebView2 new-window event args.
                        // For the args, the requested Uri is taken and Handled is set, so WebView2
                        // does not open its own window.
                        string? newUrl = param as string;

                        if (newUrl == null)
                        {
                            var args = param as CoreWebView2NewWindowRequestedEventArgs;
                            if (args != null)
                            {
                                newUrl = args.Uri;
                                args.Handled = true;
                            }
                        }

                        // An empty or unresolved URL opens nothing, but the event is still
                        // forwarded.
                        if (!string.IsNullOrEmpty(newUrl))
                        {
                            NewBrowser(newUrl);
                        }
                        break;

                    case "go":
                        MitarenLogger.LogEvent($"[Browser][Nav] GO command from toolbar — url=\"{param}\"");

                        // Check if input is a mitaren://local/ URL
                        string? goUrl = param as string;
                        // The prefix check ignores case, so an upper-case scheme also routes to a
                        // command.
                        if (!string.IsNullOrEmpty(goUrl) && goUrl.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
                        {
                            // Convert mitaren:// URL to command and dispatch it
                            var (vcCmd, vcParam) = ParseMitarenUrl(goUrl);
                            MitarenLogger.LogEvent($"[Browser][Nav] GO — mitaren:// protocol, routing to command: {vcCmd}, param: {vcParam}");
                            // When parsing yields an empty command, nothing is dispatched.
                            if (!string.IsNullOrEmpty(vcCmd))
                            {
                                RunCommand(vcCmd, vcParam);
                            }
                        }
                        else
                        {
                            // Normal URL navigation
                            // If overlay is open, navigate normally, then return to browser and show nav bar
                            bool wasOverlayOpen = (OverlayGrid.Visibility == Visibility.Visible);
                            if (wasOverlayOpen)
                            {
                                // Set flag to keep nav panel visible after navigation completes
                                keepNavPanelVisibleAfterNavigation = true;
                            }

                            // The flag passed on is true when a current browser page exists and is
                            // not disposed, and false otherwise, including when there is no page.
                            bool currentTabFailed = CurrentBrowserPage != null && !CurrentBrowserPage.IsDisposed;
                            // The keep-visible flag is set before Navigate is called, so it is
                            // already in effect for the navigation this call starts.
                            Navigate(goUrl, false, currentTabFailed);

                            // If overlay was open, close it and show nav panel with URL bar
                            if (wasOverlayOpen)
                            {
                                MitarenLogger.LogEvent("Browser: Go clicked - closing overlay, keeping nav panel visible");
                                ShowBackgroundBorder(true);
                                OverlayGrid.Visibility = Visibility.Collapsed;
                                DeactivateOverlayTab();
                                // Reapply WebView visibility since we're going back to browser
                                if (CurrentWebView != null)
                                    CurrentWebView.Visibility = Visibility.Visible;
                                // Set Navigate mode and show WebView buttons immediately
                                MitarenLogger.LogEvent("Browser: Go - restoring Navigate mode immediately");
                                // Navigate mode is restored right away.
                                // UpdateUrlInfoPanelVisibility runs after the mode change so it
                                // sees the new mode.
                                ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;
                                UpdateUrlInfoPanelVisibility();
                                if (ToolBarOverlay != null)
                                    ToolBarOverlay.ShowWebViewButtons();
                            }
                        }
                        // Returning skips forwarding a go event. A mitaren URL instead forwards
                        // the event of the command it was routed to.
                        return;


                    case "opennavigate":
                    case "navigate":
                        // navigate works as a toggle for the overlay: if it is open, it closes
                        // back to the current page; if it is closed, it reopens.
                        if (OverlayGrid.Visibility == Visibility.Visible)
                        {
                            // if we are access right now from another level like overview etc.. than we will close the overlay
                            MitarenLogger.LogEvent("Browser: Navigate clicked - closing overlay, keeping nav panel visible");
                            ShowBackgroundBorder(true);
                            OverlayGrid.Visibility = Visibility.Collapsed;
                            DeactivateOverlayTab();
                            UpdateUrlInfoPanelVisibility();
                            // Reapply WebView visibility since we're going back to browser
                            if (CurrentWebView != null)
                                CurrentWebView.Visibility = Visibility.Visible;
                            if (ToolBarOverlay != null)
                            {
                                ToolBarOverlay.ShowWebViewButtons();
                                ToolBarOverlay.SetActiveButton("Navigate");
                            }
                            // This break skips the TabsPanel collapse below, which applies only
                            // when the overlay is being opened.
                            break;
                        }
                        else
                        {
                            // if we are currently not overlayed, we will
                            // will show the last visited item
                            var last = MitarenBrowserWindow.Settings.GetSetting("LastBrowserOverlayTab");
                            MitarenLogger.LogEvent($"Browser: Navigate clicked - opening overlay to last tab: {last ?? "search"}");

                            if (string.IsNullOrEmpty(last))
                                RunCommand("search", null);
                            else
                                RunCommand(last, null);

                            // After the overlay reopens, the tabs panel is collapsed so it does
                            // not sit over the overlay.
                            TabsPanel.Visibility = Visibility.Collapsed;
                        }

                        break;

                    case "refreshactivity":
                        // The overlay page refreshes its activity data first, and then the
                        // activity screen is shown. Returning skips forwarding refreshactivity
                        // itself, while the inner activity call forwards its own event.
                        OverlayPage.RunCommand("refreshactivity", null);
                        RunCommand("activity", null);
                        return;

                    #endregion

                    case "addtab":
                    case "newtab":
                        // open new tab in dropdown panel if not already visible
                        if (CompactTabsPanel.Visibility != Visibility.Visible)
                        {
                            ShowCompactTabsPanelAnimated();
                        }
                        break;

                    case "switchbrowsemode":
                        TabManager.SwitchToTabSet(Pages.BrowseTabSet);
                        break;

                    case "searchtabs":
                    case "switchsearchmode":
                        // Both names reuse the search overlay, so the search event is forwarded
                        // first and then one for the original name.
                        RunCommand("search", null);
                        break;

                    case "opensearchtabs":
                        RunCommand("closenavigate", null);

                        // The overlay closes before any tabs open. param must be a tuple of a
                        // query string and a search-item list; any other value opens no tabs.
                        var searchData = param as Tuple<string, List<BrowserSearchPage.SearchItem>>;

                        if (searchData != null)
                            OpenSearchTabs(searchData.Item1, searchData.Item2);

                        break;

                    case "opensocialtabs":
                        RunCommand("closenavigate", null);

                        // Social tabs follow the same tuple rule as search tabs.
                        var snData = param as Tuple<string, List<BrowserSearchPage.SearchItem>>;

                        if (snData != null)
                            OpenSocialTabs(snData.Item1, snData.Item2);

                        break;

                    case "directory":
                    case "recommended":
                    case "a.i. insights":
                    case "activity":
                    case "welcome":
                    case "a.i.":
                        // These are fixed overlay screens. The overlay page switches to the named
                        // screen, and the current tab's WebView is hidden behind it.
                        MitarenBrowserLog.LogEntry($"BrowserWindow RunCommand: '{command}' → dispatching to OverlayPage, OverlayPage={OverlayPage != null}");
                        ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;
                        OverlayPage.RunCommand(command, param);

                        if (CurrentBrowserPage != null && CurrentWebView != null)
                        {
                            MitarenBrowserLog.LogEntry($"  CurrentBrowserPage exists, hiding its WebView, URL={CurrentWebView.Source?.AbsoluteUri}");
                            // The current tab's URL is handed to the overlay page, or about:blank
                            // when the WebView has no source.
                            OverlayPage.SetUrl(CurrentWebView.Source?.AbsoluteUri ?? "about:blank");
                            CurrentWebView.Visibility = Visibility.Collapsed;
                        }

                        // The overlay is made visible before UpdateUrlInfoPanelVisibility so that
                        // method sees it as open.
                        OverlayGrid.Visibility = Visibility.Visible;
                        UpdateUrlInfoPanelVisibility();

                        ShowOverlayTab(command);

                        // Shrinking the side panels and hiding the border leave the overlay as the
                        // only visible layer.
                        ShrinkPanels();
                        ShowBackgroundBorder(false);

                        // Update toolbar button states and URL bar for fixed screens
                        if (ToolBarOverlay != null)
                        {
                            string mitarenCmd = "mitaren://" + command.Replace(" ", "-").Replace(".", "");
                            ToolBarOverlay.SetUrl(mitarenCmd);
                            // The string passed to RecordMitarenUrl is the same one shown in the
                            // URL bar, and the page buttons are hidden because no WebView is in
                            // front.
                            RecordMitarenUrl(mitarenCmd);
                            ToolBarOverlay.HideWebViewButtons();
                            ToolBarOverlay.SetActiveButton("Navigate");
                        }

                        break;

                    #region Unified Navigation

                    case "closenavigatebutton":
                        // User clicked the Navigate toolbar button to close the overlay
                        ShowBackgroundBorder(true);
                        // Unlike navigate, this case also switches the toolbar to Browse mode.
                        ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
                        OverlayGrid.Visibility = Visibility.Collapsed;
                        DeactivateOverlayTab();

                        // Show URL info panel (NavigateControl) with current tab URL
                        UpdateUrlInfoPanelVisibility();

                        // Show WebView page buttons since we're back in browse mode
                        if (ToolBarOverlay != null)
                        {
                            if (CurrentWebView != null)
                            {
                                ToolBarOverlay.SetUrl(CurrentWebView.Source?.AbsoluteUri ?? "");
                            }
                            ToolBarOverlay.ShowWebViewButtons();
                        }

                        // After the overlay closes, the current page is asked to go back. If
                        // GoBack returns false, the overlay reopens on history, or on recommended
                        // when the overlay pivot already shows history. With no current page,
                        // nothing more happens.
                        if (CurrentBrowserPage != null && !CurrentBrowserPage.GoBack())
                        {
                            if (OverlayPage.BrowserOptionsPivot.SelectedTextBlock.Text == "history")
                            {
                                RunCommand("recommended", null);
                            }
                            else
                            {
                                RunCommand("history", null);
                            }
                        }
                        break;

                    case "closenavigate":
                        ShowBackgroundBorder(true);
                        // Leaves the overlay for browse mode and syncs the overlay page, the
                        // toolbar and the nav stack from the WebView's actual source.
                        ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
                        OverlayGrid.Visibility = Visibility.Collapsed;
                        DeactivateOverlayTab();

                        UpdateUrlInfoPanelVisibility();

                        // Restore WebView visibility and page buttons
                        if (CurrentWebView != null)
                        {
                            CurrentWebView.Visibility = Visibility.Visible;
                            string closeNavCurrentUrl = CurrentWebView.Source?.AbsoluteUri ?? "";
                            // An empty source is passed to the overlay page as about:blank, while
                            // the toolbar gets the empty string as it is. Empty and about:blank
                            // URLs are never pushed onto the nav stack.
                            OverlayPage.SetUrl(closeNavCurrentUrl.Length > 0 ? closeNavCurrentUrl : "about:blank");
                            // Sync toolbar header with actual WebView URL
                            ToolBarOverlay?.SetUrl(closeNavCurrentUrl);
                            // Ensure the WebView's current URL is in the nav stack
                            if (!string.IsNullOrEmpty(closeNavCurrentUrl) && closeNavCurrentUrl != "about:blank")
                                PushNavHistory(closeNavCurrentUrl);
                        }

                        if (ToolBarOverlay != null)
                            ToolBarOverlay.ShowWebViewButtons();
                        break;

                    // --- Back / Forward / Refresh navigation commands ---

                    case "back":
                        // _navHistoryIndex marks the current entry in _navHistory. Back moves only
                        // while the index is above 0, and forward moves only while it is below
                        // Count - 1. Example: with 3 entries at index 2, forward only logs the
                        // end, while back moves to 1.
                        if (_navHistoryIndex > 0)
                        {
                            MitarenLogger.LogEvent($"[Browser][Nav] BACK — navStack index {_navHistoryIndex} → {_navHistoryIndex - 1}");
                            _navHistoryIndex--;
                            // The index changes before NavigateToHistoryEntry is called, so the
                            // entry loaded is the new one.
                            NavigateToHistoryEntry();
                        }
                        else
                        {
                            MitarenLogger.LogEvent("[Browser][Nav] BACK — at beginning of nav stack");
                        }
                        break;

                    case "forward":
                        if (_navHistoryIndex < _navHistory.Count - 1)
                        {
                            MitarenLogger.LogEvent($"[Browser][Nav] FORWARD — navStack index {_navHistoryIndex} → {_navHistoryIndex + 1}");
                            _navHistoryIndex++;
                            NavigateToHistoryEntry();
                        }
                        else
                        {
                            MitarenLogger.LogEvent("[Browser][Nav] FORWARD — at end of nav stack");
                        }
                        break;

                    case "refresh":
                        try
                        {
                            // Reload is tried only once CoreWebView2 has been initialized; before
                            // that, only a log line is written.
                            if (CurrentWebView != null && CurrentWebView.CoreWebView2 != null)
                            {
                                MitarenLogger.LogEvent($"[Browser][Nav] REFRESH \"{CurrentWebView.CoreWebView2.Source}\"");
                                CurrentWebView.Reload();
                            }
                            else
                            {
                                MitarenLogger.LogEvent("[Browser][Nav] REFRESH — no WebView2 available");
                            }
                        }
                        catch (InvalidOperationException cex)
                        {
                            // WebView2 browser process crashed
                            MitarenLogger.LogEvent($"[Browser][Nav] REFRESH FAILED — browser process crashed: {cex.Message}");
                        }
                        break;

                    case "updatebuttonstates":
                        UpdateNavHistoryButtonStates();
                        break;

                    #endregion

                    case "compose":
                        // Several commands are simply handed to OverlayEvent subscribers; the
                        // null-conditional call does nothing when there are none.
                        OverlayEvent?.Invoke("compose", null);
                        break;

                    case "folders":
                    case "home":
                        // folders and home close the window instead of navigating; the in-browser
                        // home page is reached through homex.
                        CloseWindow();
                        break;

                    case "lighthouse":
                        // Anchors the window switcher at the lighthouse button and animates that
                        // button.
                        ControlBox.ShowWindowSwitcherAt(ToolBarOverlay.LighthouseButton);
                        ToolBarOverlay.SpinLighthouse();
                        break;

                    case "homex":
                        MitarenLogger.LogEvent("Browser: Home clicked");
                        // Goes home first, then closes the overlay if it was open, so the home
                        // page is what shows.
                        NavigateHome();
                        if (OverlayGrid.Visibility == Visibility.Visible)
                        {
                            MitarenLogger.LogEvent("Browser: Home - closing overlay");
                            ShowBackgroundBorder(true);
                            OverlayGrid.Visibility = Visibility.Collapsed;
                            DeactivateOverlayTab();
                            UpdateUrlInfoPanelVisibility();
                            if (CurrentWebView != null)
                                CurrentWebView.Visibility = Visibility.Visible;
                            if (ToolBarOverlay != null)
                                ToolBarOverlay.ShowWebViewButtons();
                        }
                        break;

                    // When SortedPages is null, Count is null and the > 0 test fails, so a null
                    // list is treated like having no tabs and the window slides away.
                    case "closebrowser":
                        // Close the Browse overlay without closing the window
                        // If there are still tabs, stay in browser - just close the overlay
                        if (Pages != null && Pages.SortedPages?.Count > 0)
                        {
                            MitarenLogger.LogEvent("Browser: closebrowser - tabs exist, closing overlay");
                            // The overlay tab is deactivated even when the overlay grid is already
                            // hidden.
                            DeactivateOverlayTab();
                            if (OverlayGrid.Visibility == Visibility.Visible)
                            {
                                ShowBackgroundBorder(true);
                                OverlayGrid.Visibility = Visibility.Collapsed;
                                UpdateUrlInfoPanelVisibility();
                                if (CurrentWebView != null)
                                    CurrentWebView.Visibility = Visibility.Visible;
                                if (ToolBarOverlay != null)
                                    ToolBarOverlay.ShowWebViewButtons();
                            }
                        }
                        else
                        {
                            // No tabs remaining - close the window
                            MitarenLogger.LogEvent("Browser: closebrowser - no tabs, closing window");
                            SlideUpAndHide();
                        }
                        break;

                    case "closewindow":
                    case "close":
                        // Close button behavior:
                        // 1. If overlay visible, close it and return to browser
                        // 2. If PageDataPanel visible, close the panel first
                        // 3. If Browser welcome screen is showing, close the window directly
                        // 4. If on a regular website, show tabs instead of closing
                        if (OverlayGrid.Visibility == Visibility.Visible)
                        {
                            // The first matching state in the order listed above wins, so a Close
                            // click only ever does one of these actions.
                            MitarenLogger.LogEvent("Browser: Close clicked - closing overlay");
                            ShowBackgroundBorder(true);
                            OverlayGrid.Visibility = Visibility.Collapsed;
                            DeactivateOverlayTab();
                            UpdateUrlInfoPanelVisibility();
                            if (CurrentWebView != null)
                                CurrentWebView.Visibility = Visibility.Visible;
                            if (ToolBarOverlay != null)
                                ToolBarOverlay.ShowWebViewButtons();
                        }
                        else if (PageDataPanel.Visibility == Visibility.Visible)
                        {
                            MitarenLogger.LogEvent("Browser: Close clicked - closing PageDataPanel");
                            RunCommand("closepanels", null);
                        }
                        else if (BrowserFrame.Content == _homePage)
                        {
                            // Browser welcome screen is showing - close the browser window
                            MitarenLogger.LogEvent("Browser: Close clicked - welcome tab showing, closing window");
                            SlideUpAndHide();
                        }
                        else if (Pages == null || Pages.SortedPages.Count == 0)
                        {
                            // No tabs at all - show welcome by closing
                            MitarenLogger.LogEvent("Browser: Close clicked - no tabs remain, closing window");
                            SlideUpAndHide();
                        }
                        else
                        {
                            // On a regular website or with tabs - show the compact tabs panel
                            MitarenLogger.LogEvent($"Browser: Close clicked - showing tabs ({(Pages?.SortedPages?.Count ?? 0)} open)");
                            // Browse mode is set before UpdateUrlInfoPanelVisibility, so the URL
                            // info panel reflects browse mode when the tabs panel slides in.
                            this.ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
                            UpdateUrlInfoPanelVisibility();
                            ShowCompactTabsPanelAnimated();
                        }
                        break;

                    case "closeoverlay":
                        // when user closes overlay with tabs, show tabs panel outside of the browser
                        MitarenLogger.LogEvent("Browser: closeoverlay - closing overlay, showing tabs");
                        // Deactivation always runs. Everything else happens only when at least one
                        // tab exists, so with no tabs the overlay grid stays as it is.
                        DeactivateOverlayTab();

                        // Close overlay if visible
                        if (Pages != null && Pages.SortedPages.Count > 0)
                        {
                            if (OverlayGrid.Visibility == Visibility.Visible)
                            {
                                OverlayGrid.Visibility = Visibility.Collapsed;
                                if (CurrentWebView != null)
                                    CurrentWebView.Visibility = Visibility.Visible;
                                if (ToolBarOverlay != null)
                                    ToolBarOverlay.ShowWebViewButtons();
                            }

                            ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
                            UpdateUrlInfoPanelVisibility();

                            ShowCompactTabsPanelAnimated();

                            // With no current page, the first sorted page is shown, so the browser
                            // is not left blank behind the tabs panel.
                            if (CurrentPageData == null)
                                ShowTab(Pages.SortedPages[0]);
                        }
                        break;

                    case "closesidepanel":
                        HideSidePanel();
                        break;

                    case "favorite":
                        // Adds the current page to favorites, then opens the favorites overlay,
                        // which forwards its own event first.
                        AddFavorite();
                        RunCommand("favorites", null);
                        break;

                    case "togglefavorite":
                        ToggleFavorite();
                        break;

                    case "toggletabs":
                        // Redirect "toggletabs" to the compact tabs panel
                        RunCommand("togglecompacttabs", null);
                        break;

                    case "tabs":
                        // SetResourceReference binds the border to the BrowserBackground resource,
                        // so it follows later changes to that resource.
                        BackgroundBorder.SetResourceReference(Border.BackgroundProperty, "BrowserBackground");

                        GrowPanel(TabsPanel);

                        SharePanel.Visibility = Visibility.Collapsed;
                        break;

                    case "newsearch":
                    case "search":
                    case "favorites":
                    case "history":
                        // "newsearch" is rewritten into "search" carrying the last query. From
                        // here on, the overlay, the tab highlight, the mitaren URL and the
                        // forwarded event all see "search".
                        if (command == "newsearch") {
                            command = "search";
                            param = _lastSearchQuery;
                        }
                        // A plain search without a param also reuses the last query; if none was
                        // stored, param stays null.
                        if (param == null && command == "search" && _lastSearchQuery != null)
                            param = _lastSearchQuery;

                        MitarenLogger.LogEvent($"Browser: RunCommand({command}) - setting overlay visible");
                        this.ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;

                        // Side panels shrink and the WebView is hidden before the overlay shows,
                        // so only the overlay is visible.
                        ShrinkPanels();

                        // Hide WebView - overlay has its own background
                        if (CurrentWebView != null)
                            CurrentWebView.Visibility = Visibility.Collapsed;

                        // A navigate overlay event goes out before the overlay page is told which
                        // screen to show.
                        OnOverlayEvent("navigate", null);
                        OverlayPage.RunCommand(command, param);

                        OverlayGrid.Visibility = Visibility.Visible;
                        UpdateUrlInfoPanelVisibility();

                        ShowBackgroundBorder(false);
                        ShowOverlayTab(command);

                        // Update toolbar button states for standalone commands
                        if (ToolBarOverlay != null)
                        {
                            string mitarenCmd = "mitaren://" + command;
                            // For search commands, append the query as a URL param
                            if (command == "search" && param is string searchQuery && !string.IsNullOrEmpty(searchQuery))
                            {
                                mitarenCmd += "?q=" + System.Web.HttpUtility.UrlEncode(searchQuery);
                            }
                            ToolBarOverlay.SetUrl(mitarenCmd);
                            RecordMitarenUrl(mitarenCmd);
                            ToolBarOverlay.HideWebViewButtons();
                            // search highlights the Search button, while favorites and history
                            // highlight Navigate.
                            ToolBarOverlay.SetActiveButton(command == "search" ? "Search" : "Navigate");
                        }

                        MitarenLogger.LogEvent($"Browser: RunCommand({command}) done - OverlayGrid.Visibility={OverlayGrid.Visibility}");
                        break;

                    case "attach":
                        // Opens the attach wizard and returns, so no attach event is forwarded.
                        NavigateToWizard("attach");
                        return;

                    case "attachmentoptions":
                        RatingsAndCommentsControl.ShowAttachmentButtons(true);
                        break;

                    case "screenshot":
                    case "recordaudio":
                    case "recordscreen":
                        OverlayEvent?.Invoke(command, null);
                        break;

                    case "savetab":
                        // The raw param is stored as LastBrowserOverlayTab, and navigate later
                        // replays it as a command.
                        MitarenBrowserWindow.Settings.SaveSetting("LastBrowserOverlayTab", param.ToString());
                        ShowBackgroundBorder(false);

                        if (param != null)
                            ShowOverlayTab(param.ToString());

                        if (ToolBarOverlay != null && param != null)
                        {
                            // The value is lowercased first, so display names map to the same
                            // mitaren URL form the fixed-screen commands build.
                            string saveTabUrl = "mitaren://" + param.ToString().ToLower().Replace(" ", "-").Replace(".", "");
                            ToolBarOverlay.SetUrl(saveTabUrl);
                            RecordMitarenUrl(saveTabUrl);
                            ToolBarOverlay.HideWebViewButtons();
                        }
                        break;

                    case "deletefavorite":
                        MitarenBrowserWindow.Favorites.DeleteEntry(param as WebPageData);
                        break;

                    case "closetabpanel":
                        // Sending unpin only while pinned makes sure the toggle ends in the
                        // unpinned state.
                        if (Pinned)
                            RunCommand("unpin", null);
                        ShrinkPanels();
                        ShowTopPanel(true);
                        break;

                    case "closetab":
                        // Errors in this block are caught here, so the closetab event is still
                        // forwarded afterwards.
                        try
                        {
                            // The close button's DataContext identifies the tab, and the button is
                            // collapsed before the tab manager closes that tab.
                            var closeTabControl = param as Button;
                            var pageToClose = closeTabControl.DataContext as WebPageData;

                            closeTabControl.Visibility = Visibility.Collapsed;
                            TabManager.CloseTab(pageToClose);

                            UpdateTabsList();

                            // Closing the last tab, or having no page list, slides the window
                            // away.
                            if (Pages == null || Pages.SortedPages.Count == 0)
                            {
                                SlideUpAndHide();
                            }
                        }
                        catch { }
                        break;

                    case "browsertablistitem":
                        // The clicked list item's button carries the target page as DataContext. A
                        // missing page ends the case; otherwise the tab is shown through a loading
                        // page.
                        var newPage = (param as Button).DataContext as WebPageData;

                        if (newPage == null) break;

                        NavigateToTabWithLoadingPage(newPage);

                        break;


                    case "voice":
                        // The synthesis page path is built from the rootdir setting and opened in
                        // a new browser.
                        string pager = MitarenBrowserWindow.Settings.GetSetting("rootdir") + @"\speech\synthesis.html";
                        NewBrowser(pager);

                        break;

                    case "ai":
                        // The ai event receives the current page, which may be null.
                        if (OverlayEvent != null)
                            OverlayEvent("ai", CurrentPageData);

                        break;

                    case "email":
                        if (OverlayEvent != null)
                            OverlayEvent("email", null);

                        break;

                    case "summary":
                        // summary follows the fixed-screen pattern, with a fixed URL instead of
                        // one built from the command.
                        ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;
                        OverlayPage.RunCommand(command, null);

                        if (CurrentBrowserPage != null && CurrentWebView != null)
                        {
                            OverlayPage.SetUrl(CurrentWebView.Source?.AbsoluteUri ?? "about:blank");
                            CurrentWebView.Visibility = Visibility.Collapsed;
                        }

                        OverlayGrid.Visibility = Visibility.Visible;
                        UpdateUrlInfoPanelVisibility();

                        ShrinkPanels();
                        ShowBackgroundBorder(false);
                        ShowOverlayTab(command);

                        // Update toolbar for summary screen
                        if (ToolBarOverlay != null)
                        {
                            ToolBarOverlay.SetUrl("mitaren://summary");
                            RecordMitarenUrl("mitaren://summary");
                            ToolBarOverlay.HideWebViewButtons();
                            ToolBarOverlay.SetActiveButton("Navigate");
                        }
                        break;

                    case "mic":
                        OverlayEvent?.Invoke("mic", null);
                        break;

                    case "searchmic":
                        OverlayEvent?.Invoke("searchmic", null);
                        break;

                    case "downloads":
                        // The Downloads folder under the user profile directory is sent with
                        // openfileexplorer for subscribers to open.
                        string myDownloads = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        OverlayEvent?.Invoke("openfileexplorer", myDownloads);
                        break;

                    case "find":
                    case "findonpage":
                        try
                        {
                            // The script runs only after CoreWebView2 is initialized, and its
                            // errors are ignored. This await is where RunCommand yields to its
                            // caller before the event is forwarded.
                            if (CurrentWebView?.CoreWebView2 != null)
                                await CurrentWebView.ExecuteScriptAsync("window.find()");
                        }
                        catch { }
                        break;

                    case "print":
                        try
                        {
                            // print uses the same guard and error handling as find.
                            if (CurrentWebView?.CoreWebView2 != null)
                                await CurrentWebView.ExecuteScriptAsync("window.print()");
                        }
                        catch { }
                        break;

                    case "zoomin":
                        // Zoom steps by 10 and is clamped to 25 through 300. Example: from 100,
                        // seven zoomouts reach 30 and the eighth stops at 25 instead of 20; from
                        // 295, zoomin stops at 300.
                        _zoomLevel = Math.Min(_zoomLevel + 10, 300);
                        ApplyZoom();
                        break;

                    case "zoomout":
                        _zoomLevel = Math.Max(_zoomLevel - 10, 25);
                        ApplyZoom();
                        break;

                    case "theme":
                        OverlayEvent?.Invoke("theme", null);
                        break;

                    case "settings":
                        OverlayEvent?.Invoke("settings", null);
                        break;

                    case "shareairequest":
                    case "togglemenu":
                    case "btnscreens":
                    case "btnnormal":
                    case "removetag":
                    case "airequest":
                    case "stopnavwheel":
                    case "aipageloaded":
                    case "shareconfirm":
                    case "startnavwheel":
                    case "black":
                    case "white":
                    case "tag":
                    case "btnclose":
                    case "btnmax":
                    case "btnmin":
                    case "cancel":
                    case "submit":
                    case "post":
                    case "insightspageloaded":
                        // These commands need no window-level work here. Listing them keeps them
                        // out of the default message box, and they are still forwarded below.
                        break;

                    default:
                        // An unknown command shows a message box and is then still forwarded.
                        MessageBox.Show("unknown command: " + command);
                        break;
                }

                // Forwards the lowercased command, possibly rewritten (newsearch becomes search),
                // along with param, which the menu, share-panel and search cases may have
                // replaced.
                OnOverlayEvent(command, param);
            }
            catch (Exception)
            {
            }
        }

    }
}
