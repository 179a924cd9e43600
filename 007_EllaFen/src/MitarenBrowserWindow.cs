/*
 * Builds the clickable link tiles for the share form's link picker and runs the browser window's
 * hide, reshow and shutdown paths, its toolbar auto-hide, its loading indicators and its tab
 * navigation. Each tile stores its PageLink in Tag. A click reads the link back, copies its URL,
 * title, description and thumbnail into the share form, and writes the thumbnail into
 * CurrentPageData. Closing, minimizing and rolling up all set _intentionallyVisible to false
 * before hiding, and Reshow restores position, opacity, timers and a live page afterwards. Toolbar
 * visibility and loading indicators rely on shared DispatcherTimer fields that are stopped and
 * replaced, never restarted. Tab navigation paints a loading page first and then runs the real
 * navigation later through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EllaFen
{
    public partial class MitarenBrowserWindow
    {
        /// <summary>
        /// Set to true by the top panel's MouseEnter handler and to false by its MouseLeave
        /// handler.
        /// </summary>
        private bool isMouseOverToolbar = false;

        #region Link Picker Tiles

        /// <summary>
        /// Returns a 180-pixel-wide Border holding an 80-pixel thumbnail area above a text area.
        /// Any exception makes it return null instead of throwing, so callers must check for null
        /// before adding the tile. The link is kept in Tag so ShareFormLinkPicker_LinkClick can
        /// read it back.
        /// </summary>
        private System.Windows.Controls.Border CreateLinkTile(WebPageData.PageLink link)
        {
            try
            {
                // The content is 176 wide because the outer Border is 180 wide with a 2-pixel
                // border on each side, and 180 − 2 − 2 = 176.
                var tileContent = new System.Windows.Controls.StackPanel { Width = 176 };

                // Thumbnail / icon area
                var thumb = new System.Windows.Controls.Border
                {
                    Height = 80,
                    CornerRadius = new System.Windows.CornerRadius(4, 4, 0, 0),
                    ClipToBounds = true,
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(16, 255, 255, 255))
                };

                // Resolve thumbnail URL — use explicit thumbnail, or generate from YouTube video ID
                string thumbUrl = link.ThumbnailUrl;
                // An explicit ThumbnailUrl always wins. The video ID is used only when
                // ThumbnailUrl is null or empty.
                if (string.IsNullOrEmpty(thumbUrl) && !string.IsNullOrEmpty(link.VideoId))
                {
                    // The same derived thumbnail address is built again in
                    // ShareFormLinkPicker_LinkClick, so the tile and the hero image show the same
                    // picture.
                    thumbUrl = "https://img.youtube.com/vi/" + link.VideoId + "/mqdefault.jpg";
                }

                // When neither source gives a URL, the else branch shows a letter placeholder
                // instead of an image.
                if (!string.IsNullOrEmpty(thumbUrl))
                {
                    try
                    {
                        // Fix protocol-relative URLs (//host/path → https://host/path)
                        if (thumbUrl.StartsWith("//"))
                        {
                            // A value that starts with two slashes has no scheme, so https is put
                            // in front before the absolute Uri is built below.
                            thumbUrl = "https:" + thumbUrl;
                        }
                        else if (thumbUrl.StartsWith("/"))
                        {
                            // Root-relative URL — make it absolute using the page URL
                            try
                            {
                                // If the link's own Url does not parse, the empty catch leaves
                                // thumbUrl unchanged. Any failure to build the Uri below then
                                // lands in the outer catch, which leaves the thumbnail area empty.
                                var pageUri = new Uri(link.Url);
                                thumbUrl = pageUri.Scheme + "://" + pageUri.Host + thumbUrl;
                            }
                            catch { }
                        }

                        // BeginInit and EndInit group the property settings. For web URIs WPF
                        // downloads the image after EndInit, so a failed download does not throw
                        // into the surrounding catch; that catch covers only URI and setup errors.
                        var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new System.Uri(thumbUrl, System.UriKind.Absolute);
                        // Decoding to the tile's width keeps memory low. Because only the width is
                        // set, WPF keeps the image's aspect ratio.
                        bitmap.DecodePixelWidth = 180;
                        bitmap.EndInit();
                        var thumbImage = new System.Windows.Controls.Image
                        {
                            Stretch = System.Windows.Media.Stretch.UniformToFill,
                            Source = bitmap
                        };
                        // UniformToFill crops and scales the 180-pixel decode into the tile, and
                        // HighQuality scaling smooths that resize.
                        System.Windows.Media.RenderOptions.SetBitmapScalingMode(thumbImage,
                            System.Windows.Media.BitmapScalingMode.HighQuality);
                        thumb.Child = thumbImage;
                    }
                    catch
                    {
                        // Leave the thumbnail area empty
                    }
                }
                else
                {
                    // Video gives "V", Document gives "D", and every other link type gives "L".
                    var fallback = link.Type == WebPageData.PageLink.LinkType.Video ? "V" :
                                   link.Type == WebPageData.PageLink.LinkType.Document ? "D" : "L";
                    thumb.Child = new System.Windows.Controls.TextBlock
                    {
                        Text = fallback,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(179, 157, 255)),
                        FontSize = 28,
                        FontWeight = System.Windows.FontWeights.Bold,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Opacity = 0.5
                    };
                }

                tileContent.Children.Add(thumb);

                // Text area
                var textPanel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(6, 4, 6, 4) };

                // Whitespace-only values count as missing, so the order is Title, then Text, then
                // Url.
                string displayText = !string.IsNullOrWhiteSpace(link.Title) ? link.Title :
                                     (!string.IsNullOrWhiteSpace(link.Text) ? link.Text : link.Url);

                // A MaxHeight of 34 at font size 12 allows about two wrapped lines before the text
                // is clipped with an ellipsis.
                textPanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = displayText,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 12,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    MaxHeight = 34,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                });

                // The author line is added only when the author is not blank, so tiles without one
                // stay shorter.
                if (!string.IsNullOrWhiteSpace(link.Author))
                {
                    textPanel.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = link.Author,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(153, 255, 255, 255)),
                        FontSize = 10,
                        Margin = new System.Windows.Thickness(0, 2, 0, 0),
                        TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                    });
                }

                // The badge text is the enum name in upper case, for example "VIDEO". Other link
                // types get no badge.
                if (link.Type == WebPageData.PageLink.LinkType.Video || link.Type == WebPageData.PageLink.LinkType.Document)
                {
                    textPanel.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = link.Type.ToString().ToUpper(),
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(179, 157, 255)),
                        FontSize = 9,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Margin = new System.Windows.Thickness(0, 2, 0, 0)
                    });
                }

                tileContent.Children.Add(textPanel);

                // Outer border (hover target)
                var outer = new System.Windows.Controls.Border
                {
                    Width = 180,
                    Margin = new System.Windows.Thickness(4),
                    CornerRadius = new System.Windows.CornerRadius(6),
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(24, 255, 255, 255)),
                    ClipToBounds = true,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderThickness = new System.Windows.Thickness(2),
                    BorderBrush = System.Windows.Media.Brushes.Transparent,
                    Tag = link,
                    Child = tileContent
                };

                // The handler identifies the link through the Tag set above, not through a
                // closure, so one shared method serves every tile.
                outer.MouseLeftButtonUp += ShareFormLinkPicker_LinkClick;

                // Hover effects
                outer.MouseEnter += (s, ev) =>
                {
                    var b = (System.Windows.Controls.Border)s;
                    // The selected tile keeps its solid accent border. Hover changes only
                    // unselected tiles, so MouseLeave cannot wipe out the selection highlight.
                    if (b != _selectedLinkTile)
                    {
                        b.BorderBrush = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(128, 179, 157, 255));
                    }
                };
                outer.MouseLeave += (s, ev) =>
                {
                    var b = (System.Windows.Controls.Border)s;
                    // Same check as MouseEnter: leaving the selected tile must not reset its
                    // border to transparent.
                    if (b != _selectedLinkTile)
                    {
                        b.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    }
                };

                return outer;
            }
            catch (Exception)
            {
                // A null return signals that building the tile failed for this link.
                return null;
            }
        }

        /// <summary>
        /// Keeps a single selection. The previously selected tile returns to a transparent border,
        /// the clicked one gets the solid accent colour, and _selectedLinkTile, which the hover
        /// handlers also read, is updated.
        /// </summary>
        private void ShareFormLinkPicker_LinkClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tile = sender as System.Windows.Controls.Border;
            var link = tile?.Tag as WebPageData.PageLink;
            // A sender that is not a Border, or has no PageLink in Tag, is ignored without
            // touching the form.
            if (link == null) return;

            // Highlight selected tile
            if (_selectedLinkTile != null)
            {
                _selectedLinkTile.BorderBrush = System.Windows.Media.Brushes.Transparent;
            }
            tile.BorderBrush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(179, 157, 255));
            _selectedLinkTile = tile;

            ShareFormUrl.Text = link.Url;
            // Unlike the tile's label, there is no fallback to Url here, so the title can end up
            // null when both Title and Text are blank.
            ShareFormTitle.Text = !string.IsNullOrWhiteSpace(link.Title) ? link.Title : link.Text;
            ShareFormDescription.Text = link.Description ?? "";
            // The placeholder is hidden because the URL box now holds the link's address.
            ShareFormUrlPlaceholder.Visibility = Visibility.Collapsed;

            // Update thumbnail hero image
            if (!string.IsNullOrEmpty(link.ThumbnailUrl))
            {
                // If the link has neither a thumbnail nor a video ID, the hero image and
                // CurrentPageData.ThumbnailUrl both keep their previous values.
                try
                {
                    // Only the protocol-relative form is rewritten here. Root-relative paths are
                    // not resolved as they are in CreateLinkTile.
                    string thumbUrl = link.ThumbnailUrl;
                    if (thumbUrl.StartsWith("//")) thumbUrl = "https:" + thumbUrl;
                    ShareFormThumbnailImage.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(thumbUrl, UriKind.Absolute));
                    // Sync picked hero image back to page data so AddShare reads the right value
                    if (CurrentPageData != null) CurrentPageData.ThumbnailUrl = thumbUrl;
                }
                catch { /* leave existing thumbnail */ }
            }
            else if (!string.IsNullOrEmpty(link.VideoId))
            {
                try
                {
                    // This is the same derived thumbnail address that CreateLinkTile uses for
                    // video links that have no explicit thumbnail.
                    string ytThumb = "https://img.youtube.com/vi/" + link.VideoId + "/mqdefault.jpg";
                    ShareFormThumbnailImage.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(ytThumb, UriKind.Absolute));
                    if (CurrentPageData != null) CurrentPageData.ThumbnailUrl = ytThumb;
                }
                catch { /* leave existing thumbnail */ }
            }
        }

        #endregion

        #region Control Buttons

        /// <summary>
        /// Closing works in two stages. While a page is showing (overlay hidden), the first call
        /// only returns to the overlay in Navigate mode and mutes audio. When the overlay is
        /// already visible, the window fades out and DAOpacity_Completed hides it.
        /// </summary>
        private void CloseWindow()
        {
            MitarenLogger.LogEvent($"Browser: CloseWindow called - OverlayGrid.Visibility={OverlayGrid.Visibility}");
            // Being in the overlay state decides which stage runs.
            if (OverlayGrid.Visibility != Visibility.Visible)
            {
                try
                {
                    if (CurrentWebView != null)
                    {
                        CurrentWebView.Visibility = Visibility.Collapsed;
                    }
                }
                catch (ObjectDisposedException)
                {
                    // WebView2 control was already disposed — nothing to hide.
                }

                // When not navigating, hide the web view, showing the 
                // overlay frame with a default overlay of the search/history page
                ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;

                OverlayGrid.Visibility = Visibility.Visible;

                if (_overlayTab != null)
                {
                    // When the overlay tab has no command of its own, the "search" command is
                    // used.
                    ShowOverlayTab(_overlayTab.OverlayCommand ?? "search");
                }

                UpdateUrlInfoPanelVisibility();
                if (ToolBarOverlay != null) ToolBarOverlay.HideWebViewButtons();

                // Mute audio while the overlay is shown
                try
                {
                    if (CurrentWebView != null && CurrentWebView.CoreWebView2 != null)
                    {
                        CurrentWebView.CoreWebView2.IsMuted = true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // CoreWebView2 not yet created — nothing to mute.
                }
                return;
            }

            // Second stage: the overlay frame is collapsed before the fade, and Reshow makes it
            // visible again.
            OverlayFrame.Visibility = Visibility.Collapsed;

            // The fade goes from 1 to 0 over 880 ms. The animation holds its end value, which is
            // why Reshow and the roll-up callback clear it before setting Opacity back to 1.
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 880));
            System.Windows.Media.Animation.DoubleAnimation animF = new System.Windows.Media.Animation.DoubleAnimation(1, 0, duration);

            animF.Completed += DAOpacity_Completed;

            // Perform the animation
            BeginAnimation(OpacityProperty, animF);
        }

        /// <summary>
        /// Hides the window rather than closing it, so Reshow can bring it back. Tabs are put to
        /// sleep through TabManager before the hide, and the four data stores are saved afterwards.
        /// </summary>
        private void DAOpacity_Completed(object sender, EventArgs e)
        {
            MitarenLogger.LogEvent("Browser: DAOpacity_Completed - suspending and hiding");
            _intentionallyVisible = false;
            SleepAll();
            Hide();

            // When closing start saving the data to file
            BrowserHistory.Save();
            Favorites.Save();
            SearchHistory.Save();
            Pages.Save();

            // Reshow starts this timer again, or calls StartTimer when it is null.
            if (Timer != null) Timer.Stop();
        }

        #endregion

        #region Side Panel
        /// <summary>
        /// Side dock places the panel on the right at 340 wide with automatic height. Any other
        /// value places it at the top at 280 high with automatic width. The first child's border
        /// becomes a one-pixel edge facing the content: the left edge for the side dock, the bottom
        /// edge for the top dock.
        /// </summary>
        public void ShowSidePanel(System.Windows.Controls.Page content, BrowserPanelDock dock = BrowserPanelDock.Side)
        {
            if (dock == BrowserPanelDock.Side)
            {
                DockPanel.SetDock(SidePanel, Dock.Right);
                SidePanel.Width = 340;
                SidePanel.Height = double.NaN;
                // If the first child is not a Border, the pattern match fails and the thickness is
                // simply left as it was.
                if (SidePanel.Children[0] is System.Windows.Controls.Border b)
                    b.BorderThickness = new Thickness(1, 0, 0, 0);
            }
            else
            {
                DockPanel.SetDock(SidePanel, Dock.Top);
                SidePanel.Height = 280;
                SidePanel.Width = double.NaN;
                if (SidePanel.Children[0] is System.Windows.Controls.Border b)
                    b.BorderThickness = new Thickness(0, 0, 0, 1);
            }
            // The Page object is navigated into the frame directly rather than loaded by URI.
            SidePanelFrame.Navigate(content);
            SidePanel.Visibility = Visibility.Visible;
        }

        public void HideSidePanel()
        {
            SidePanel.Visibility = Visibility.Collapsed;
            // Clearing Content leaves no page in the hidden panel. The next ShowSidePanel
            // navigates to a new one.
            SidePanelFrame.Content = null;
        }

        private void SidePanelClose_Click(object sender, RoutedEventArgs e)
        {
            HideSidePanel();
        }
        #endregion

        #region Re-show window

        /// <summary>
        /// Brings a hidden window back over windowToOverlay. It copies that window's bounds and
        /// state, restarts the timer, wakes the tabs, replaces a disposed current page, clears the
        /// leftover fade, and shows the window with an animation. It then copies the bounds twice
        /// more and, when navigation is allowed and nothing is pinned, shows the toolbar with a
        /// 4-second hide timer.
        /// </summary>
        public void Reshow(Window windowToOverlay)
        {
            MitarenLogger.LogEvent($"Browser: Reshow called - OverlayGrid.Visibility={OverlayGrid.Visibility}, BrowserGrid.Visibility={BrowserGrid.Visibility}, CurrentWebView null={CurrentWebView == null}");
            // Setting Owner keeps this window above the window it covers.
            this.Owner = windowToOverlay;
            this.Top = windowToOverlay.Top;
            this.Left = windowToOverlay.Left;
            this.Width = windowToOverlay.Width;
            this.Height = windowToOverlay.Height;
            this.WindowState = windowToOverlay.WindowState;

            if (Timer != null)
                Timer.Start();
            else
                StartTimer();

            // Tabs are woken before the disposal check below, so that check sees each page's state
            // after waking.
            WakeFromSleep();

            // If the page we were viewing was disposed while we were asleep/hidden, navigate to another
            if (_CurrentBrowserPage != null && _CurrentBrowserPage.IsDisposed)
            {
                MitarenLogger.LogEvent("Browser: Reshow — current page is disposed, recovering");
                // Takes the first page in SortedPages order whose BrowserPage exists and is not
                // disposed. Null-conditional access makes this null when Pages or SortedPages is
                // null.
                var livePage = Pages?.SortedPages?.FirstOrDefault(p => p.BrowserPage != null && !p.BrowserPage.IsDisposed);
                if (livePage != null)
                {
                    ShowBrowserPage(livePage.BrowserPage);
                }
                else
                {
                    // No live pages left — reset to Navigate mode so the user isn't stuck
                    // on a dead WebView when reopening the browser.
                    SetActiveTab(null);
                    // With no live page left, the active tab is cleared before navigating home.
                    NavigateHome();
                }
            }

            // CloseWindow collapsed this frame before its fade, so it has to be made visible again
            // here.
            OverlayFrame.Visibility = Visibility.Visible;

            // Clear any active opacity animation before reshowing.
            // The close animation leaves a fill=Stay animation holding Opacity at 0
            // which overrides Show() and makes the window permanently invisible.
            BeginAnimation(OpacityProperty, null);
            this.Opacity = 1;

            AnimatedShow();

            // Re-enforce browser position during and after the show animation.
            var targetWindow = windowToOverlay;
            // Loaded priority runs after layout and Background priority runs after that. Each pass
            // copies the owner's bounds again, overwriting any change made while the show runs.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                this.Top = targetWindow.Top;
                this.Left = targetWindow.Left;
                this.Width = targetWindow.Width;
                this.Height = targetWindow.Height;
            }));
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.Top = targetWindow.Top;
                this.Left = targetWindow.Left;
                this.Width = targetWindow.Width;
                this.Height = targetWindow.Height;
            }));

            // Show toolbar auto-hide behavior (like first launch) when navigation is available
            if (!this.disableNavigation && !this.Pinned && !this.ToolbarPinned)
            {
                // Show the top panel area temporarily
                ShowTopPanel(true);

                // Start a timer that hides it after 4 seconds unless the user
                // moves the mouse over the top panel (MouseEnter stops the timer).
                if (HideTopPanelTimer != null)
                {
                    // The old timer is stopped before the field is replaced, so it cannot tick and
                    // hide the panel early.
                    HideTopPanelTimer.Stop();
                }

                // A new timer is created on every reshow. TopPanelGrid_MouseEnter and
                // ShowBrowserLoader stop it and set the field to null.
                HideTopPanelTimer = new DispatcherTimer();
                HideTopPanelTimer.Interval = TimeSpan.FromSeconds(4);
                HideTopPanelTimer.Tick += HideTopPanelTimer_Tick;
                HideTopPanelTimer.Start();
            }
        }

        /// <summary>
        /// Suspend all WebView2 controls when the window is hidden.
        /// </summary>
        public void SleepAll()
        {
            // With no TabManager, nothing is suspended. WakeFromSleep follows the same rule.
            if (TabManager != null)
            {
                TabManager.SleepAll();
            }
        }

        /// <summary>
        /// Resume WebView2 controls when the window becomes visible again.
        /// </summary>
        public void WakeFromSleep()
        {
            if (TabManager != null)
            {
                TabManager.WakeAll();
            }
        }

        #endregion

        #region Window Events

        /// <summary>
        /// Runs when the window is really closed rather than hidden. It saves the data stores,
        /// sends every tab page to a blank page, stops the timer and clears the stored overlay tab,
        /// and then CleanupBrowserResources disposes the web views and saves again.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            EllaFen.ControlBox.UnregisterWindow(this);

            // Save state before full disposal
            if (OverlayPage != null)
                OverlayPage.RunCommand("close", null);

            BrowserHistory.Save();
            Favorites.Save();
            SearchHistory.Save();
            Pages.Save();

            // Navigate all tab pages to a blank page
            foreach (WebPageData page in Pages.SortedPages)
            {
                if (page.BrowserPage != null)
                {
                    // Pages are sent to a blank page here, before CleanupBrowserResources disposes
                    // their web views.
                    page.BrowserPage.NavigateToBlankPage();
                }
            }

            if (Timer != null)
            {
                Timer.Stop();
            }

            // Storing an empty string means the next read of this setting finds no overlay tab.
            Settings.SaveSetting("LastBrowserOverlayTab", string.Empty);

            EllaFen.MitarenBrowserLog.LogEntry("Cleaning up browser resources");
            CleanupBrowserResources();
        }

        /// <summary>
        /// Clean up all browser resources to prevent memory leaks
        /// </summary>
        private void CleanupBrowserResources()
        {
            // Each stage has its own try/catch, so a failure while disposing, saving or sweeping
            // is logged and the later stages still run. The outer catch covers the timer and
            // SetActiveTab steps.
            try
            {
                // Stop all timers
                if (Timer != null)
                {
                    Timer.Stop();
                    // Timers are set to null as well as stopped, so code that checks for null
                    // (such as Reshow) treats them as gone.
                    Timer = null;
                }

                if (_urlSyncTimer != null)
                {
                    _urlSyncTimer.Stop();
                    _urlSyncTimer = null;
                }

                if (_orphanSweepTimer != null)
                {
                    _orphanSweepTimer.Stop();
                    _orphanSweepTimer = null;
                }

                // Clean up all tab pages to prevent memory leaks
                if (Pages != null)
                {
                    // ToList takes a copy, so the loop is unaffected if disposing a page changes
                    // SortedPages.
                    foreach (WebPageData page in Pages.SortedPages.ToList())
                    {
                        if (page.BrowserPage != null)
                        {
                            try
                            {
                                page.BrowserPage.DisposeWebView();
                            }
                            catch (Exception ex)
                            {
                                EllaFen.MitarenBrowserLog.LogEntry($"Error disposing browser page: {ex.Message}");
                            }
                        }
                    }
                    
                    // Save pages data
                    try
                    {
                        Pages.Save();
                    }
                    catch (Exception ex)
                    {
                        EllaFen.MitarenBrowserLog.LogEntry($"Error saving pages: {ex.Message}");
                    }
                }

                // Save browser data
                try
                {
                    if (BrowserHistory != null) BrowserHistory.Save();
                    if (Favorites != null) Favorites.Save();
                    if (SearchHistory != null) SearchHistory.Save();
                }
                catch (Exception ex)
                {
                    EllaFen.MitarenBrowserLog.LogEntry($"Error saving browser data: {ex.Message}");
                }

                // Clean up share panel WebView
                try
                {
                    // The flag makes sure the share panel's web view is disposed only if it was
                    // initialized, and only once.
                    if (_sharePanelWebViewInitialized)
                    {
                        SharePanelWebView.Dispose();
                        _sharePanelWebViewInitialized = false;
                    }
                }
                catch (Exception ex)
                {
                    EllaFen.MitarenBrowserLog.LogEntry($"Error disposing SharePanelWebView: {ex.Message}");
                }

                // Switch to Navigate mode so no live tab controls are visible
                SetActiveTab(null);

                // Final orphan sweep
                try
                {
                    // Called with an empty page list after every tab page above has had
                    // DisposeWebView called.
                    WebViewManager.Instance.SweepOrphans(new List<MitarenBrowserPage>());
                }
                catch (Exception ex)
                {
                    EllaFen.MitarenBrowserLog.LogEntry($"Error in final orphan sweep: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                EllaFen.MitarenBrowserLog.LogEntry($"Error in cleanup: {ex.Message}");
            }
        }

        private void ControlBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ControlBox_DeviceClick(WpfScreen screen)
        {
            // The window is set to Normal first, because a maximized window ignores new Left, Top
            // and size values until it is restored.
            WindowState = WindowState.Normal;
            // WorkingArea excludes the taskbar, so the window fills the chosen screen's usable
            // area.
            Left = screen.WorkingArea.Left;
            Top = screen.WorkingArea.Top;
            this.Width = screen.WorkingArea.Width;
            this.Height = screen.WorkingArea.Height;
            Activate();
        }

        public static void SendWinZ()
        {
        }
        #endregion

        /// <summary>
        /// Matches by Url, so the first tab with an equal URL wins. Returns -1 when no tab matches.
        /// </summary>
        private int GetPageIndex(WebPageData pageData)
        {
            int index = 0;
            foreach (WebPageData page in TabsList.Items)
            {
                if (page.Url == pageData.Url) return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Moves the list selection forward and wraps to the first item. For example, with 3 items
        /// and index 2 selected, 3 is not below 3, so index 0 is selected and returned. With
        /// nothing selected (-1), index 0 is chosen.
        /// </summary>
        public WebPageData GetNextPage(WebPageData pageData)
        {
            if (TabsList.Items.Count == 0) return null;

            int index = TabsList.SelectedIndex;

            if (++index < TabsList.Items.Count)
            {
                var result = TabsList.Items[index] as WebPageData;
                TabsList.SelectedIndex = index;
                return result;
            }

            TabsList.SelectedIndex = 0;
            return TabsList.Items[0] as WebPageData;
        }

        /// <summary>
        /// Moves the selection back. With index 2 selected, index 1 is returned. With index 0 or
        /// nothing selected, the decremented index is not above -1, so the selection is set to 0
        /// and the first item is returned.
        /// </summary>
        public WebPageData GetPreviousPage(WebPageData pageData)
        {
            if (TabsList.Items.Count == 0) return null;

            int index = TabsList.SelectedIndex;

            if (--index > -1)
            {
                var result = TabsList.Items[index] as WebPageData;
                TabsList.SelectedIndex = index;
                return result;
            }

            TabsList.SelectedIndex = 0;
            return TabsList.Items[0] as WebPageData;
        }

        #region Tab list events

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Once item containers are generated, the selected tab is scrolled into view.
            TabsList.ScrollIntoView(TabsList.SelectedItem);
        }

        private void TabsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var Item = e.AddedItems[0] as WebPageData;
                // UpdateLayout runs first so a newly added item has a container before
                // ScrollIntoView needs it.
                TabsList.UpdateLayout();
                TabsList.ScrollIntoView(Item);
            }
        }
        #endregion

        #region Control Box

        /// <summary>
        /// OverlayEvent gets the raw command before the switch handles it. The switch compares in
        /// lower case, and unknown commands do nothing.
        /// </summary>
        private void ControlBox_ButtonClick(string strCommand)
        {
            if (OverlayEvent != null) OverlayEvent(strCommand, null);
            switch (strCommand.ToLower())
            {
                case "btnmax":
                case "max":
                    ControlBox.SetState(WindowState.Normal);
                    break;
                case "btnmin":
                case "min":
                    // Minimizing does not use WindowState; it runs the height slide in
                    // SlideUpAndHide, which ends by hiding the window.
                    SlideUpAndHide();
                    break;
                case "btnrollup":
                    // Intentional dock animation — the window slides into the
                    // taskbar, so suppress the portal return animation.
                    _intentionallyVisible = false;
                    ControlBox.PlayDockAnimation(this, (s, ev) =>
                    {
                        this.Hide();
                        // Clearing the animation and setting Opacity to 1 keeps the next Show from
                        // starting transparent, for the same reason as in Reshow.
                        this.BeginAnimation(UIElement.OpacityProperty, null);
                        this.Opacity = 1;
                    });
                    break;
                case "close":
                case "btnclose":
                    CloseWindow();
                    break;
                case "btnaudiopin":
                    {
                        WebViewManager mgr = WebViewManager.Instance;
                        // Flips the manager's setting and copies the new value to the control box,
                        // so the button state matches.
                        mgr.AllowAudioWhenMinimized = !mgr.AllowAudioWhenMinimized;
                        this.ControlBox.IsAudioPinned = mgr.AllowAudioWhenMinimized;
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Animates Height from the current ActualHeight to 0 over 500 ms, easing in. On completion
        /// it hides the window, removes the animation (which would otherwise hold Height at 0) and
        /// restores the captured height.
        /// </summary>
        private void SlideUpAndHide()
        {
            _intentionallyVisible = false;

            // Slide the window height from its current value to zero so the
            // content appears to slide up into the taskbar.
            double startHeight = this.ActualHeight;
            Duration duration = new Duration(TimeSpan.FromMilliseconds(500));
            var animHeight = new System.Windows.Media.Animation.DoubleAnimation(startHeight, 0, duration);
            animHeight.EasingFunction = new System.Windows.Media.Animation.QuadraticEase
                { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn };

            animHeight.Completed += (s, e) =>
            {
                Hide();
                // Restore height so the next Show()/animation
                // starts from a known state.
                this.BeginAnimation(FrameworkElement.HeightProperty, null);
                this.Height = startHeight;
            };

            this.BeginAnimation(FrameworkElement.HeightProperty, animHeight);
        }

        /// <summary>
        /// While the pointer is over the toolbar, it is made fully opaque and expanded, and both
        /// the 4-second hide timer and the 5-second collapse timer are cancelled.
        /// </summary>
        private void TopPanelGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isMouseOverToolbar = true;
            // Passing null removes any running opacity animation, so the direct assignment of 1
            // takes effect.
            ToolBarOverlay.BeginAnimation(Window.OpacityProperty, null);
            ToolBarOverlay.Opacity = 1;

            if (isToolbarCollapsed)
            {
                ExpandToolbar();
            }

            if (HideTopPanelTimer != null)
            {
                HideTopPanelTimer.Stop();
                HideTopPanelTimer = null;
            }

            // Cancel any pending collapse timer
            if (collapseDelayTimer != null)
            {
                collapseDelayTimer.Stop();
                collapseDelayTimer = null;
            }
        }

        /// <summary>
        /// Starts the 5-second collapse timer only when the toolbar is expanded, neither pin is
        /// set, no panel is open and the pointer is not over the compact tabs panel.
        /// </summary>
        private void TopPanelGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isMouseOverToolbar = false;
            MouseMoved();

            // Only start the collapse timer if nothing else is holding it open
            if (!isToolbarCollapsed && !Pinned && !ToolbarPinned && !IsAnyPanelOpen() && !isMouseOverCompactTabsPanel)
            {
                if (collapseDelayTimer != null)
                {
                    collapseDelayTimer.Stop();
                    collapseDelayTimer = null;
                }

                // A new timer is made each time, and the old one is stopped first. Tick stops it
                // and clears the field before collapsing, so it fires only once.
                collapseDelayTimer = new System.Windows.Threading.DispatcherTimer();
                collapseDelayTimer.Interval = TimeSpan.FromSeconds(5);
                collapseDelayTimer.Tick += (a, b) =>
                {
                    collapseDelayTimer.Stop();
                    collapseDelayTimer = null;

                    CollapseToolbar();
                };
                collapseDelayTimer.Start();
            }
        }

        /// <summary>
        /// Allows the user to click on the URL info panel (page title + URL)
        /// to switch from Navigate mode back to the navigation panel.
        /// </summary>
        private void UrlInfoPanel_Click(object sender, RoutedEventArgs e)
        {
            // The click switches to Navigate mode only while a page is showing. While the overlay
            // is visible it is logged and ignored.
            if (OverlayGrid.Visibility != Visibility.Visible)
            {
                MitarenLogger.LogEvent("Browser: UrlInfoPanel clicked - toggling to NavigationPanel (webview visible)");
                ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Navigate;
                UpdateUrlInfoPanelVisibility();
            }
            else
            {
                MitarenLogger.LogEvent("Browser: UrlInfoPanel clicked - but overlay is visible, ignoring");
            }
        }

        #region Browser Loader

        /// <summary>
        /// Show the loading animations on the reload/stop button and URL bar.
        /// Called when navigation starts (before page content loads).
        /// </summary>
        private void ShowBrowserLoader()
        {
            // Expand the toolbar so the loader buttons in the URL bar are visible
            // even when the compact indicator strip is showing.
            ToolBarOverlay.BeginAnimation(Window.OpacityProperty, null);
            // Any running opacity animation was removed on the line above, so this direct
            // assignment takes effect.
            ToolBarOverlay.Opacity = 1;

            if (isToolbarCollapsed)
            {
                ExpandToolbar();
            }

            // Stop the toolbar auto-collapse timers so the user can still see
            // the loading animations even while waiting for the page.
            if (HideTopPanelTimer != null)
            {
                HideTopPanelTimer.Stop();
                HideTopPanelTimer = null;
            }

            if (collapseDelayTimer != null)
            {
                collapseDelayTimer.Stop();
                collapseDelayTimer = null;
            }

            // BrowserLoader and FavoriteButton are checked for null, while the URL bar indicator
            // calls are made unconditionally.
            if (ToolBarOverlay.BrowserLoader != null)
            {
                ToolBarOverlay.BrowserLoader.Visibility = Visibility.Visible;
            }
            ToolBarOverlay.ShowUrlBarLoadingIndicators();
            if (ToolBarOverlay.FavoriteButton != null) ToolBarOverlay.FavoriteButton.IsEnabled = false;
            UpdateUrlInfoPanelVisibility();

            // Add animated border flash to the URL info panel while loading
            StartPageInfoLoadingAnimation();

            // Safety timeout — auto-hide after 12 s in case a navigation
            // event never fires.
            if (_browserLoaderTimeoutTimer != null) _browserLoaderTimeoutTimer.Stop();
            // A new 12-second timer replaces the old one, which was stopped first so two timeouts
            // cannot both fire. HideBrowserLoader stops it when navigation ends normally.
            _browserLoaderTimeoutTimer = new DispatcherTimer();
            _browserLoaderTimeoutTimer.Interval = TimeSpan.FromSeconds(12);
            _browserLoaderTimeoutTimer.Tick += (s, e) =>
            {
                _browserLoaderTimeoutTimer.Stop();
                HideBrowserLoader();
            };
            _browserLoaderTimeoutTimer.Start();
        }

        /// <summary>
        /// Hide and reset the reload/stop button loading animation.
        /// Called when navigation completes (success or failure).
        /// </summary>
        private void HideBrowserLoader()
        {
            // Stopping the timeout here means a later tick cannot hide the indicators of a newer
            // load.
            if (_browserLoaderTimeoutTimer != null)
            {
                _browserLoaderTimeoutTimer.Stop();
            }

            if (ToolBarOverlay.BrowserLoader != null)
            {
                ToolBarOverlay.BrowserLoader.Visibility = Visibility.Collapsed;
            }
            ToolBarOverlay.HideUrlBarLoadingIndicators();
            // In Navigate mode the favorite button stays disabled, as ShowBrowserLoader left it.
            // In other modes it is re-enabled.
            if (ToolBarOverlay.FavoriteButton != null && ToolBarOverlay.Mode != BrowserToolBarOverlay.Modes.Navigate) ToolBarOverlay.FavoriteButton.IsEnabled = true;
            UpdateUrlInfoPanelVisibility();

            StopPageInfoLoadingAnimation();
        }
        #endregion

        #region Tab Loading Page

        /// <summary>
        /// Shows the loading grid in place of the overlay, using "Loading..." when the title is
        /// null or empty and an empty string for a null URL. A 3-second timer hides the grid if
        /// nothing else does first; each call replaces that timer.
        /// </summary>
        public void ShowTabLoadingPage(string title, string url)
        {
            LoadingTitleText.Text = !string.IsNullOrEmpty(title) ? title : "Loading...";
            LoadingUrlText.Text = url ?? "";
            LoadingGrid.Visibility = Visibility.Visible;
            OverlayGrid.Visibility = Visibility.Collapsed;

            // When coming from Navigate mode, OverlayGrid is already hidden
            // so the check in ToggleOverlayTab fails — explicitly clean up
            DeactivateOverlayTab();

            if (_loadingTimeoutTimer != null) _loadingTimeoutTimer.Stop();
            _loadingTimeoutTimer = new DispatcherTimer();
            _loadingTimeoutTimer.Interval = TimeSpan.FromSeconds(3);
            _loadingTimeoutTimer.Tick += (s, e) =>
            {
                _loadingTimeoutTimer.Stop();
                HideTabLoadingPage();
                MitarenLogger.LogEvent("Loading page timeout — auto-hiding overlay");
            };
            _loadingTimeoutTimer.Start();
        }

        /// <summary>
        /// Stopping the timer keeps an earlier timeout from firing after the page has already been
        /// hidden here.
        /// </summary>
        public void HideTabLoadingPage()
        {
            if (_loadingTimeoutTimer != null) _loadingTimeoutTimer.Stop();
            LoadingGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The loading page shows ShareSubject when it is set, otherwise the URL. The navigation is
        /// queued at Input priority, which is lower than Render, so WPF paints the loading page
        /// before NavigateToTabDeferred runs.
        /// </summary>
        private void NavigateToTabWithLoadingPage(WebPageData webPageData)
        {
            ShrinkPanels();

            // Show loading page immediately
            string title = webPageData.ShareSubject ?? webPageData.Url;
            ShowTabLoadingPage(title, webPageData.Url);
            ShowBackgroundBorder(true);

            // Switch to Browse mode before navigation
            ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;

            // Defer the navigation so the loading page can be painted first.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                NavigateToTabDeferred(webPageData);
            }));
        }

        /// <summary>
        /// Handles three cases. A live page whose source is about:blank gets the tab's URL and
        /// waits for loading. A live page at any other source is shown at once. A missing or
        /// disposed page is replaced by a new page, which also waits. In the waiting path this
        /// method does not hide the loading page or call SetActiveTab, so the 3-second timeout from
        /// ShowTabLoadingPage hides the loading page if nothing else does first.
        /// </summary>
        private void NavigateToTabDeferred(WebPageData webPageData)
        {
            MitarenBrowserPage targetPage;
            bool waitForLoad = false;

            if (webPageData.BrowserPage != null && !webPageData.BrowserPage.IsDisposed)
            {
                targetPage = webPageData.BrowserPage;
                Uri uri = new Uri(webPageData.Url);

                // Uri equality compares the address, so only a page still at about:blank is loaded
                // again. A page already showing content is reused as it is.
                if (targetPage.Source == new Uri("about:blank"))
                {
                    targetPage.Source = uri;
                    waitForLoad = true;
                }
            }
            else
            {
                targetPage = new MitarenBrowserPage(webPageData.Url, false);
                // The new page is stored on the tab data, so the next visit to this tab reuses it
                // instead of creating another.
                webPageData.BrowserPage = targetPage;
                targetPage.Source = new Uri(webPageData.Url);
                waitForLoad = true;
            }

            if (waitForLoad)
            {
                MitarenBrowserPage.BrowserEventHandler tempHandler = null;
                // The variable is declared as null first so the lambda can refer to itself and
                // unsubscribe. That makes the handler one-shot: the frame is navigated again on
                // the first "navigationcompleted" event and never after.
                tempHandler = (strEvent, param) =>
                {
                    if (strEvent == "navigationcompleted")
                    {
                        targetPage.BrowserEvent -= tempHandler;
                        BrowserFrame.Navigate(targetPage);
                    }
                };
                targetPage.BrowserEvent += tempHandler;
                // The frame is navigated to the page at once and again when loading completes.
                BrowserFrame.Navigate(targetPage);
                return;
            }

            // For an already loaded page, the loading grid is hidden first, then the tab is made
            // active, shown in the frame, and the toolbar and tab list are refreshed.
            HideTabLoadingPage();
            SetActiveTab(targetPage);
            BrowserFrame.Navigate(targetPage);
            UpdateUrlInfoPanelVisibility();
            ToolBarOverlay.ShowWebViewButtons();

            UpdateTabsList();
        }
        #endregion
    }
}
