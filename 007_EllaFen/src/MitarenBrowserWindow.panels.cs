/*
 * Runs the window's download status panel, favorite star, back/forward history and the show, hide
 * and collapse behaviour of the top toolbar. Download handlers move the panel through started,
 * progress, done or failed states, and they share _downloadFilePath and one _downloadAutoHideTimer
 * that fades the panel out later. The history keeps a list and a current index: PushNavHistory
 * appends visited URLs, while NavigateToHistoryEntry replays the entry at the index with
 * _isNavHistoryNavigation set, so pushes arriving meanwhile are ignored. ShowTopPanel fades the
 * toolbar in or out, and its hide path can schedule CollapseToolbar, which ExpandToolbar undoes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Speech.Synthesis;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using EllaFen.TabbedBrowser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using EllaFen.Properties;
using EllaFen;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, ITabHost
    {
        /// <summary>
        /// Reads FileName and FilePath late-bound from param; a missing property throws, and the
        /// catch swallows it, so the panel is not shown. The UI is reset to its in-progress look
        /// because a previous download may have left it in the Done or Failed state.
        /// </summary>
        private void HandleDownloadStarted(object param)
        {
            try
            {
                dynamic d = param;
                var fileName = (string)d.FileName;

                _downloadFilePath = (string)d.FilePath;

                // Invoke runs the UI changes synchronously on the window's dispatcher thread, so
                // this handler can be raised from another thread.
                this.Dispatcher.Invoke(() =>
                {
                    // Stops any pending auto-hide from an earlier completion or failure, which
                    // would otherwise fade out the panel for this new download.
                    _downloadAutoHideTimer?.Stop();


                    DownloadFileName.Text = fileName;
                    DownloadPercentText.Text = "0%";
                    DownloadProgressFill.Width = 0;
                    DownloadIcon.Visibility = System.Windows.Visibility.Visible;
                    DownloadCheckIcon.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadCancelButton.Visibility = System.Windows.Visibility.Visible;
                    DownloadOpenFolderButton.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadProgressTrack.Visibility = System.Windows.Visibility.Visible;


                    // The panel is made visible before the fade starts, and From = 0 restarts the
                    // fade even if the panel was already showing.
                    DownloadPanel.Visibility = System.Windows.Visibility.Visible;
                    var anim = new System.Windows.Media.Animation.DoubleAnimation
                    {
                        From = 0.0,
                        To = 1.0,
                        Duration = System.TimeSpan.FromMilliseconds(200)
                    };
                    DownloadPanel.BeginAnimation(System.Windows.UIElement.OpacityProperty, anim);
                });
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Percent is taken as 0 to 100 and scaled onto a 120-pixel track. For example, 42.7 shows
        /// "43%" (F0 rounds) and a fill width of 0.427 × 120 = 51.24.
        /// </summary>
        private void HandleDownloadProgress(object param)
        {
            try
            {
                dynamic d = param;
                double percent = (double)d.Percent;
                long received = (long)d.BytesReceived;

                this.Dispatcher.Invoke(() =>
                {
                    DownloadPercentText.Text = string.Format("{0:F0}%", percent);
                    double barWidth = (percent / 100.0) * 120;
                    DownloadProgressFill.Width = barWidth;
                });
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Fills the bar to the full 120 width, swaps the spinner for the check mark and offers
        /// Open Folder instead of Cancel. The stored path is what DownloadOpenFolderButton_Click
        /// later selects in Explorer.
        /// </summary>
        private void HandleDownloadCompleted(string filePath)
        {
            try
            {
                _downloadFilePath = filePath;

                this.Dispatcher.Invoke(() =>
                {
                    DownloadProgressFill.Width = 120;
                    DownloadPercentText.Text = "Done";
                    DownloadIcon.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadCheckIcon.Visibility = System.Windows.Visibility.Visible;
                    DownloadCancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadOpenFolderButton.Visibility = System.Windows.Visibility.Visible;
                    DownloadProgressTrack.Visibility = System.Windows.Visibility.Collapsed;


                    // A fresh timer is created for each completion, after stopping the earlier one.
                    // The Tick handler stops it, so the panel is hidden once, 5 seconds after
                    // the last completion.
                    _downloadAutoHideTimer?.Stop();
                    _downloadAutoHideTimer = new System.Windows.Threading.DispatcherTimer();
                    _downloadAutoHideTimer.Interval = System.TimeSpan.FromSeconds(5);
                    _downloadAutoHideTimer.Tick += (s, e) =>
                    {
                        _downloadAutoHideTimer.Stop();
                        HideDownloadPanel();
                    };
                    _downloadAutoHideTimer.Start();
                });

                // Raised after Invoke has returned, on the caller's thread, not inside the
                // dispatcher callback.
                OverlayEvent?.Invoke("downloadcompleted", filePath);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// The progress track stays visible here, so the bar remains where the download stopped.
        /// Failures hide the panel after 4 seconds rather than 5.
        /// </summary>
        private void HandleDownloadFailed(string reason)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    DownloadPercentText.Text = "Failed";
                    // This red foreground is only changed back to grey in HideDownloadPanel's fade
                    // completion; no other handler here resets it.
                    DownloadPercentText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(239, 83, 80));
                    DownloadIcon.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadCheckIcon.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadCancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    DownloadOpenFolderButton.Visibility = System.Windows.Visibility.Collapsed;


                    _downloadAutoHideTimer?.Stop();
                    _downloadAutoHideTimer = new System.Windows.Threading.DispatcherTimer();
                    _downloadAutoHideTimer.Interval = System.TimeSpan.FromSeconds(4);
                    _downloadAutoHideTimer.Tick += (s, e) =>
                    {
                        _downloadAutoHideTimer.Stop();
                        HideDownloadPanel();
                    };
                    _downloadAutoHideTimer.Start();
                });
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Has no dispatcher marshalling, so it must run on the UI thread; its callers are
        /// DispatcherTimer ticks and button clicks, which already do. From = 1.0 makes a half-faded
        /// panel jump to full opacity before it fades out.
        /// </summary>
        private void HideDownloadPanel()
        {
            var fadeOut = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = System.TimeSpan.FromMilliseconds(300)
            };
            // The collapse and the colour reset wait for the 300 ms fade to finish so the panel
            // stays laid out while it fades.
            fadeOut.Completed += (s, e) =>
            {
                DownloadPanel.Visibility = System.Windows.Visibility.Collapsed;

                DownloadPercentText.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(170, 170, 170));
            };
            DownloadPanel.BeginAnimation(System.Windows.UIElement.OpacityProperty, fadeOut);
        }

        /// <summary>
        /// Cancels through whichever page is current when clicked and hides the panel at once,
        /// without waiting for a failure event.
        /// </summary>
        private void DownloadCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                CurrentBrowserPage?.CancelDownload();
                HideDownloadPanel();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Explorer's /select, switch opens the containing folder with the file highlighted. The
        /// path is quoted so spaces survive. A moved or deleted file just hides the panel.
        /// </summary>
        private void DownloadOpenFolderButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_downloadFilePath) && System.IO.File.Exists(_downloadFilePath))
                {
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + _downloadFilePath + "\"");
                }
                HideDownloadPanel();
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Null while no page is selected; it reads the backing field directly rather than the
        /// CurrentBrowserPage property.
        /// </summary>
        public WebView2 CurrentWebView
        {
            get
            {
                return _CurrentBrowserPage?.webView;
            }
        }
        #region Panel Data




        /// <summary>
        /// A failed Save is ignored, so the in-memory list and the star still change even if
        /// nothing was persisted.
        /// </summary>
        private void AddFavorite()
        {
            if (CurrentPageData == null) return;
            Favorites.AddOrUpdateEntry(CurrentPageData, false);
            try { Favorites.Save(); } catch (Exception) { }
            UpdateFavoriteButtonState();
        }

        /// <summary>
        /// Matching is exact and case-sensitive (string ==), unlike the case-insensitive comparison
        /// the history stack uses.
        /// </summary>
        private bool IsFavorite(string url)
        {
            if (Favorites == null || Favorites.Favorites == null) return false;
            return Favorites.Favorites.Any(f => f.Url == url);
        }

        /// <summary>
        /// The favorite check uses the page's Source URL, but an added entry is built from
        /// CurrentPageData. Home and blank pages can never be starred.
        /// </summary>
        private void ToggleFavorite()
        {
            if (CurrentBrowserPage == null || CurrentBrowserPage.Source == null) return;
            var url = CurrentBrowserPage.Source.ToString();
            var title = CurrentBrowserPage.DocumentTitle;
            if (url == HOME_PAGE_URL || url == HOME_PAGE_URL || url == "home" || url == "about:blank") return;

            if (IsFavorite(url))
            {

                // Only the first entry with this URL is deleted; if duplicates existed, IsFavorite
                // would still report true afterwards.
                var existing = Favorites.Favorites.FirstOrDefault(f => f.Url == url);
                if (existing != null)
                {
                    Favorites.DeleteEntry(existing);
                }
            }
            else
            {
                if (CurrentPageData != null)
                {
                    Favorites.AddOrUpdateEntry(CurrentPageData, false);
                }
            }

            try { Favorites.Save(); } catch (Exception) { }
            UpdateFavoriteButtonState();
        }

        /// <summary>
        /// If FavoriteButton is null, nothing is updated, including the star and label. Home and
        /// blank pages disable the button and keep whatever star state it last had.
        /// </summary>
        private void UpdateFavoriteButtonState()
        {
            if (CurrentBrowserPage == null || CurrentBrowserPage.Source == null) return;

            var url = CurrentBrowserPage.Source.ToString();

            if (url == HOME_PAGE_URL || url == HOME_PAGE_URL || url == "home" || url == "about:blank")
            {

                if (ToolBarOverlay?.FavoriteButton != null)
                    ToolBarOverlay.FavoriteButton.IsEnabled = false;
                return;
            }

            if (ToolBarOverlay?.FavoriteButton != null)
            {
                ToolBarOverlay.FavoriteButton.IsEnabled = true;

                bool isFav = IsFavorite(url);


                if (ToolBarOverlay.FavoriteStar != null)
                {
                    // Gold (255, 215, 0) is used for both states: filled when favorite, outline
                    // only with a transparent fill when not.
                    var starColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 215, 0));
                    if (isFav)
                    {
                        ToolBarOverlay.FavoriteStar.Fill = starColor;
                        ToolBarOverlay.FavoriteStar.Stroke = starColor;
                    }
                    else
                    {
                        ToolBarOverlay.FavoriteStar.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                        ToolBarOverlay.FavoriteStar.Stroke = starColor;
                    }
                }


                if (ToolBarOverlay.FavoriteLabel != null)
                {
                    ToolBarOverlay.FavoriteLabel.Text = isFav ? "FAVORITES" : "FAVORITE";
                }
            }
        }

        #endregion


        /// <summary>
        /// Binds both the window and the toolbar overlay to the same page data; call again whenever
        /// CurrentPageData is replaced, or the bindings show the old page.
        /// </summary>
        private void SetDataContext()
        {
            this.DataContext = CurrentPageData;
            ToolBarOverlay.DataContext = CurrentPageData;
        }


        #region Navigation History Stack


        /// <summary>
        /// Works like browser history: it skips replays, empty URLs, about:blank and a repeat of
        /// the current entry. It drops any forward entries, then appends. Example: [A, B, C] at
        /// index 0, pushing D removes 3 − 0 − 1 = 2 entries to give [A], then adds D to give [A, D]
        /// with index 1.
        /// </summary>
        private void PushNavHistory(string url)
        {
            if (_isNavHistoryNavigation) return;
            if (string.IsNullOrEmpty(url) || url == "about:blank") return;

            // The bounds check covers the empty list, where the index is -1, before the current
            // entry is read.
            if (_navHistoryIndex >= 0 && _navHistoryIndex < _navHistory.Count &&
                string.Equals(_navHistory[_navHistoryIndex], url, System.StringComparison.OrdinalIgnoreCase))
                return;


            if (_navHistoryIndex < _navHistory.Count - 1)
            {
                _navHistory.RemoveRange(_navHistoryIndex + 1, _navHistory.Count - _navHistoryIndex - 1);
            }

            _navHistory.Add(url);
            _navHistoryIndex = _navHistory.Count - 1;
            MitarenLogger.LogEvent($"[Browser][NavStack] PUSH \"{url}\" — index={_navHistoryIndex}, count={_navHistory.Count}");
            UpdateNavHistoryButtonStates();
        }

        /// <summary>
        /// Callers move _navHistoryIndex first and then call this to load that entry. An index out
        /// of range does nothing.
        /// </summary>
        private void NavigateToHistoryEntry()
        {
            if (_navHistoryIndex < 0 || _navHistoryIndex >= _navHistory.Count) return;
            var url = _navHistory[_navHistoryIndex];
            MitarenLogger.LogEvent($"[Browser][NavStack] NavigateTo \"{url}\" — index={_navHistoryIndex}");
            // The flag is set for the whole navigation. The finally block clears it even on the
            // early return for mitaren links, and refreshes the buttons.
            _isNavHistoryNavigation = true;
            try
            {
                if (url.StartsWith("mitaren://", System.StringComparison.OrdinalIgnoreCase))
                {
                    var (command, query) = ParseMitarenUrl(url);
                    RunCommand(command, query);
                    return;
                }


                // Closes the overlay first so the loaded page is not left hidden behind it.
                if (OverlayGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    RunCommand("closenavigate", null);
                }

                if (CurrentWebView != null)
                {
                    // The web view is made visible because GrowPanel collapses it while the tabs
                    // panel is open.
                    CurrentWebView.Visibility = System.Windows.Visibility.Visible;
                    try { CurrentWebView.CoreWebView2?.Navigate(url); }
                    catch { }
                }
            }
            finally
            {
                _isNavHistoryNavigation = false;
                UpdateNavHistoryButtonStates();
            }
        }

        /// <summary>
        /// For an empty list the index is -1, so both flags are false (-1 &gt; 0 and -1 &lt; -1
        /// fail). At the last entry only Back is enabled.
        /// </summary>
        private void UpdateNavHistoryButtonStates()
        {
            if (ToolBarOverlay == null) return;
            bool canBack = _navHistoryIndex > 0;
            bool canForward = _navHistoryIndex < _navHistory.Count - 1;
            ToolBarOverlay.UpdateButtonStates(canBack, canForward);
        }

        /// <summary>
        /// mitaren URLs go through the same push rules, so repeats and forward truncation apply to
        /// them too.
        /// </summary>
        private void RecordMitarenUrl(string veamUrl)
        {
            if (string.IsNullOrEmpty(veamUrl)) return;
            PushNavHistory(veamUrl);
        }

        private (string Command, string Query) ParseMitarenUrl(string veamUrl)
        {
            var stripped = veamUrl.Substring("mitaren://".Length).Trim();
            var qIdx = stripped.IndexOf('?');
            string command;
            string query = null;
            if (qIdx >= 0)
            {
                command = stripped.Substring(0, qIdx).ToLowerInvariant();
                var queryString = stripped.Substring(qIdx);
                // ParseQueryString skips the leading '?' and URL-decodes the values; only the q
                // parameter is kept.
                var nv = System.Web.HttpUtility.ParseQueryString(queryString);
                query = nv["q"];
            }
            else
            {
                command = stripped.ToLowerInvariant();
            }

            if (command == "ai-insights") command = "a.i. insights";
            else if (command == "ai") command = "a.i.";

            return (command, query);
        }

        #endregion

        #region Top Panel



        /// <summary>
        /// LastMove is stamped even when navigation is disabled, because the early return comes
        /// after it. Showing fades the toolbar to full opacity in 18 ms and expands a collapsed
        /// toolbar. Hiding fades it to 0.34 over 3.5 s and, once that finishes, may schedule a
        /// collapse.
        /// </summary>
        private void ShowTopPanel(bool bShow = true)
        {
            LastMove = DateTime.Now;
            var duration = new Duration(new TimeSpan(0, 0, 0, 0, 18));
            var daShow = new DoubleAnimation(1, duration);
            var daHide = new DoubleAnimation(0.34, new Duration(new TimeSpan(0, 0, 0, 0, 3500)));
            if (disableNavigation) return;
            if (bShow)
            {
                ToolBarOverlay.Visibility = System.Windows.Visibility.Visible;
                // The pin button fades slowly to 0.34 over 3.5 s while the toolbar itself appears
                // almost at once.
                PinToolbar.BeginAnimation(UIElement.OpacityProperty, daHide);

                ExpandToolbar();

                daShow.Completed += (sender, e) =>
                {
                    if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Navigate)
                    {
                        BackgroundBorder.BeginAnimation(UIElement.OpacityProperty, daHide);
                    }
                };

                ToolBarOverlay.BeginAnimation(UIElement.OpacityProperty, daShow);
            }
            else
            {
                // Pinning only keeps the toolbar up outside fullscreen; in fullscreen it hides
                // even when pinned.
                if (!m_bFullscreen)
                {
                    if (Pinned || ToolbarPinned) return;
                }
                if (ToolBarOverlay.Opacity == 0) return;
                if (RatingsAndCommentsPanel.IsVisible) return;
                // In Navigate mode the toolbar is never faded; only the background border is
                // hidden.
                if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Navigate)
                {
                    ShowBackgroundBorder(false);
                    ToolBarOverlay.Visibility = System.Windows.Visibility.Visible;
                    return;
                }

                if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Share)
                {
                    ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;
                }

                // Runs after the 3.5 s fade. In Browse mode it restores the border (except in
                // fullscreen) and the pin button to full opacity. In other modes both fade to 0 in
                // 18 ms.
                daHide.Completed += (sender, e) =>
                {
                    ToolBarOverlay.ShowMitarenMenu(false);

                    if (!IsAnyPanelOpen())
                        ShrinkPanels();

                    daShow = new DoubleAnimation(1, duration);
                    var da = new DoubleAnimation(0, duration);

                    if (ToolBarOverlay.Mode == BrowserToolBarOverlay.Modes.Browse)
                    {
                        if (!m_bFullscreen)
                            BackgroundBorder.BeginAnimation(UIElement.OpacityProperty, daShow);
                        PinToolbar.BeginAnimation(UIElement.OpacityProperty, daShow);


                        // Any earlier pending collapse is cancelled first, so at most one collapse
                        // timer is live at a time.
                        if (collapseDelayTimer != null)
                        {
                            collapseDelayTimer.Stop();
                            collapseDelayTimer = null;
                        }


                        // Collapse is scheduled 3 seconds later, only when the toolbar is not
                        // already collapsed and not pinned; CollapseToolbar rechecks its own
                        // guards when the timer fires.
                        if (!isToolbarCollapsed && !ToolbarPinned)
                        {
                            collapseDelayTimer = new DispatcherTimer();
                            collapseDelayTimer.Interval = TimeSpan.FromSeconds(3);
                            collapseDelayTimer.Tick += (a, b) =>
                            {
                                collapseDelayTimer.Stop();
                                collapseDelayTimer = null;
                                CollapseToolbar();
                            };
                            collapseDelayTimer.Start();
                        }
                    }
                    else
                    {
                        BackgroundBorder.BeginAnimation(UIElement.OpacityProperty, da);
                        PinToolbar.BeginAnimation(UIElement.OpacityProperty, da);
                    }
                };

                ToolBarOverlay.BeginAnimation(UIElement.OpacityProperty, daHide);
                UpdateUrlInfoPanelVisibility();
            }
        }

        /// <summary>
        /// An empty tabs list keeps the tabs panel collapsed. The share panel is sized through its
        /// grid row with no animation. Other panels get a fresh ScaleTransform with ScaleY animated
        /// to 1.
        /// </summary>
        private void GrowPanel(Panel panel)
        {

            if (panel == TabsPanel && TabsList.Items.Count == 0)
            {
                panel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (panel == SharePanel)
            {
                panel.Visibility = System.Windows.Visibility.Visible;

                SharePanelRow.Height = new GridLength(1, GridUnitType.Star);
                return;
            }

            DoubleAnimation daScale = new DoubleAnimation();
            daScale.To = 1;
            daScale.Duration = TimeSpan.FromSeconds(0.34);

            ScaleTransform scale = new ScaleTransform(1, 1);
            panel.LayoutTransform = scale;
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, daScale);
            panel.Visibility = System.Windows.Visibility.Visible;
            if (panel == TabsPanel)
            {
                // WebView2 content is drawn in a hosted native window above WPF elements, so the
                // web view is collapsed to keep the tabs panel visible.
                if (CurrentBrowserPage?.webView != null)
                {
                    CurrentBrowserPage.webView.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Only the share panel is affected here, and only when it is not pinned.
        /// </summary>
        public void ShrinkPanels()
        {
            if (!SharePanelPinned)
            {
                HideShareForm();
                ShrinkPanel(SharePanel);
            }
        }

        /// <summary>
        /// Used to block both the collapse and the shrink that follows a hide, so an open panel
        /// keeps the toolbar up.
        /// </summary>
        private bool IsAnyPanelOpen()
        {
            return SharePanel.Visibility == System.Windows.Visibility.Visible
                || TabsPanel.Visibility == System.Windows.Visibility.Visible
                || (ToolBarOverlay != null && ToolBarOverlay.IsMoreOptionsOpen);
        }
        /// <summary>
        /// Fades the toolbar and pin button to 0.08 opacity over 0.8 s instead of hiding them. It
        /// is skipped while pinned, already collapsed, hovered or with a panel open.
        /// </summary>
        private void CollapseToolbar()
        {
            MitarenLogger.LogEvent($"Browser: CollapseToolbar called - Pinned={Pinned}, ToolbarPinned={ToolbarPinned}, isCollapsed={isToolbarCollapsed}, isMouseOver={isMouseOverToolbar}");
            if (Pinned || ToolbarPinned || isToolbarCollapsed || isMouseOverToolbar) return;
            if (IsAnyPanelOpen()) return;
            MitarenLogger.LogEvent("Browser: CollapseToolbar - fading toolbar to near-transparent");

            isToolbarCollapsed = true;


            var fade = new DoubleAnimation
            {
                To = 0.08,
                Duration = TimeSpan.FromSeconds(0.8),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            ToolBarOverlay.BeginAnimation(UIElement.OpacityProperty, fade);
            PinToolbar.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation
            {
                To = 0.08,
                Duration = TimeSpan.FromSeconds(0.8),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            });


            // Remembered so ExpandToolbar restores the compact tabs only if they were showing
            // before the collapse.
            _tabsWereVisibleBeforeCollapse = CompactTabsPanel.Visibility == Visibility.Visible;
            if (_tabsWereVisibleBeforeCollapse)
            {
                var tabFade = new DoubleAnimation
                {
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.8),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                tabFade.Completed += (s, ev) =>
                {
                    // An expand during the 0.8 s fade clears isToolbarCollapsed, and then the tabs
                    // are left visible.
                    if (isToolbarCollapsed)
                    {
                        CompactTabsPanel.Visibility = Visibility.Collapsed;
                    }
                };
                CompactTabsPanelBorder.BeginAnimation(UIElement.OpacityProperty, tabFade);
            }
        }

        /// <summary>
        /// Does nothing unless the toolbar is collapsed, and it also cancels a pending collapse
        /// timer.
        /// </summary>
        private void ExpandToolbar()
        {
            if (!isToolbarCollapsed) return;


            if (collapseDelayTimer != null)
            {
                collapseDelayTimer.Stop();
                collapseDelayTimer = null;
            }

            isToolbarCollapsed = false;

            // Passing null removes the running animation, whose held value would otherwise
            // override the Opacity assignment that follows.
            ToolBarOverlay.BeginAnimation(UIElement.OpacityProperty, null);
            ToolBarOverlay.Opacity = 1;

            TopPanelGrid.Visibility = Visibility.Visible;
            TopPanelGrid.BeginAnimation(UIElement.OpacityProperty, null);
            TopPanelGrid.Opacity = 1;


            BrowserGrid.Margin = new Thickness(3, 0, 18, 3);

            var scaleTransforms = TopPanelGrid.LayoutTransform as ScaleTransform;
            if (scaleTransforms != null)
            {
                scaleTransforms.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                scaleTransforms.ScaleY = 1;
            }


            // The flag is cleared first so a later expand does not replay the tab slide-down.
            if (_tabsWereVisibleBeforeCollapse)
            {
                _tabsWereVisibleBeforeCollapse = false;
                CompactTabsPanel.Visibility = Visibility.Visible;
                CompactTabsPanelBorder.BeginAnimation(UIElement.OpacityProperty, null);
                CompactTabsPanelBorder.Opacity = 1;

                var slideDown = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(300),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // ScaleY goes from 0 to 1 over 300 ms, so the compact tabs grow downward into
                // view.
                CompactTabsScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, slideDown);
            }
        }

        #endregion
    }
}
