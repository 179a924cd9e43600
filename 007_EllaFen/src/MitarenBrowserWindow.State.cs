using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace EllaFen
{
    /// <summary>
    /// The window's own state: the fields, timers and small handlers the other pieces share.
    /// </summary>
    public partial class MitarenBrowserWindow
    {
        #region Timers

        // Ticks every 1.34 s: data context, control box position and top panel idle hide.
        private DispatcherTimer Timer;
        // Hides the top panel after a spell without mouse moves near the top.
        private DispatcherTimer HideTopPanelTimer;
        // Fades the toolbar some seconds after the mouse leaves it.
        private DispatcherTimer collapseDelayTimer;
        private DispatcherTimer _compactTabsInactivityTimer;
        private DispatcherTimer _tabSwitchDebounceTimer;
        private DispatcherTimer _downloadAutoHideTimer;
        private DispatcherTimer _loadingTimeoutTimer;
        private DispatcherTimer _browserLoaderTimeoutTimer;
        private DispatcherTimer _urlSyncTimer;
        private DispatcherTimer _orphanSweepTimer;

        #endregion

        #region Panel and toolbar state

        private bool _Pinned;
        private bool _ToolbarPinned;
        private bool _SharePanelPinned;
        private bool _disableTopPanel;
        private bool isToolbarCollapsed;
        private bool isMouseOverCompactTabsPanel;
        private bool _isCompactTabsMinimized;
        private bool _tabsWereVisibleBeforeCollapse;
        private bool keepNavPanelVisibleAfterNavigation;
        private bool m_bFullscreen;
        private bool _isNavHistoryNavigation;
        private DateTime _LastMove = DateTime.Now;
        private Storyboard pageInfoLoadingStoryboard;

        // The spinning logo of the window chrome and its animation.
        private UIElement spinLogo;
        private DoubleAnimation startSpin;

        #endregion

        #region Tabs, share form and downloads

        private WebPageData _pendingTabSwitch;
        private string _lastSearchQuery;
        private Border _selectedLinkTile;
        private string _shareFormCurrentUrl;
        private string _shareFormPageText;
        private string _shareFormPdfPath;
        private string _shareFormHtmlPath;
        private string _downloadFilePath;

        #endregion

        #region Overlay windows

        private OverlayWindowHelper Helper;
        private RatingsAndCommentsWindow _RatingsAndCommentsWindow;
        private YoutubePlayerOverlayWindow m_YoutubeOverlay;
        private YoutubePreviewOverlayWindow PreviewOverlayWindow;

        #endregion

        #region Window input

        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves over child grids reach here too; the position check makes each move count once.
            Point pos = e.GetPosition(this);
            if (pos == lastPos) return;
            lastPos = pos;
            MouseMoved();
        }

        private void BrowserAndOverlayGrid_MouseMove(object sender, MouseEventArgs e)
        {
            window_MouseMove(sender, e);
        }

        private void TabsPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving over the tab list keeps the top panels from hiding under the pointer.
            if (HideTopPanelTimer != null)
            {
                HideTopPanelTimer.Stop();
                HideTopPanelTimer.Start();
            }
        }

        private void window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click on the top strip works like one on a title bar.
            if (e.GetPosition(this).Y > 34) return;
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            ControlBox.SetState(WindowState);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool alt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            string command = null;

            if (key == Key.F5 || key == Key.BrowserRefresh) command = "refresh";
            else if ((alt && key == Key.Left) || key == Key.BrowserBack) command = "back";
            else if ((alt && key == Key.Right) || key == Key.BrowserForward) command = "forward";
            else if (ctrl && key == Key.T) command = "newtab";
            else if (ctrl && key == Key.F) command = "findonpage";
            else if (ctrl && key == Key.P) command = "print";
            else if (ctrl && (key == Key.OemPlus || key == Key.Add)) command = "zoomin";
            else if (ctrl && (key == Key.OemMinus || key == Key.Subtract)) command = "zoomout";

            if (command == null) return;
            e.Handled = true;
            RunCommand(command, null);
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The mouse's own back and forward buttons.
            if (e.ChangedButton == MouseButton.XButton1) RunCommand("back", null);
            else if (e.ChangedButton == MouseButton.XButton2) RunCommand("forward", null);
            else return;
            e.Handled = true;
        }

        private void fadeCompleted(object sender, EventArgs e)
        {
            DAOpacity_Completed(sender, e);
        }

        #endregion

        #region Frame, tabs and URL panel

        private void BrowserFrame_Navigated(object sender, NavigationEventArgs e)
        {
            UpdateUrlInfoPanelVisibility();
            if (e.Content is MitarenBrowserPage)
                SyncUrlBar(false);
        }

        private void UrlSyncTimer_Tick(object sender, EventArgs e)
        {
            SyncUrlBar(false);
        }

        /// <summary>
        /// The page title and address button shows while a web page is on screen and the toolbar
        /// is not showing its own navigation panel.
        /// </summary>
        private void UpdateUrlInfoPanelVisibility()
        {
            bool show = OverlayGrid.Visibility != Visibility.Visible
                && CurrentPageData != null
                && ToolBarOverlay.Mode != BrowserToolBarOverlay.Modes.Navigate;
            UrlInfoPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (show) UrlInfoPanel.DataContext = CurrentPageData;
        }

        /// <summary>
        /// "Clear all tabs" is offered only while there are tabs to clear.
        /// </summary>
        private void UpdateCompactTabButtonVisibility()
        {
            bool anyTabs = Pages != null && Pages.SortedPages.Any();
            ClearAllTabsButton.Visibility = anyTabs ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// After an in-tab navigation, marks the current tab (now at the given address) as the
        /// one shown.
        /// </summary>
        private void UpdateCurrentPageHighlight(string url)
        {
            foreach (WebPageData page in Pages.SortedPages)
                page.IsCurrentPage = page == CurrentPageData;
            MitarenBrowserLog.LogEntry("UpdateCurrentPageHighlight: " + url);
            UpdateTabsList();
        }

        private void SwitchTabMode_Click(object sender, RoutedEventArgs e)
        {
            // Switches between the compact tab strip and the vertical tab list.
            if (TabsPanel.Visibility == Visibility.Visible)
            {
                ShrinkPanel(TabsPanel);
                ShowCompactTabsPanelAnimated();
            }
            else
            {
                UpdateTabsList();
                GrowPanel(TabsPanel);
            }
        }

        /// <summary>
        /// Shows the open web views (title and memory) in the side panel, or closes it.
        /// </summary>
        private void ToggleBrowserManager()
        {
            if (SidePanel.Visibility == Visibility.Visible && SidePanelFrame.Content is Page shown && shown.Title == "Browser Manager")
            {
                HideSidePanel();
                return;
            }
            WebViewManager.Instance.RefreshAllStats();
            var list = new ListBox { ItemsSource = WebViewManager.Instance.Entries };
            var row = new FrameworkElementFactory(typeof(TextBlock));
            row.SetBinding(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0}  ({1})",
                Bindings = { new Binding("Title"), new Binding("MemoryDisplay") }
            });
            list.ItemTemplate = new DataTemplate { VisualTree = row };
            ShowSidePanel(new Page { Title = "Browser Manager", Content = list });
        }

        #endregion

        #region Share panel

        /// <summary>
        /// Makes sure the current page has page data to share: registers the page when it has
        /// none, and fills a cleared title from the live page.
        /// </summary>
        private void EnsureSharePanelData()
        {
            var page = CurrentBrowserPage;
            if (page == null || page.IsDisposed) return;
            if (page.PageData == null)
            {
                string url = page.Source?.AbsoluteUri;
                if (string.IsNullOrEmpty(url)) return;
                page.PageData = Pages.AddOrUpdateEntry(url, page.DocumentTitle, page);
            }
            if (page.PageData != null && string.IsNullOrEmpty(page.PageData.Title))
                page.PageData.Title = page.DocumentTitle;
        }

        private static void SetYouTubeThumbnail(Image image, string videoId)
        {
            image.Source = new BitmapImage(new Uri("https://i.ytimg.com/vi/" + videoId + "/maxresdefault.jpg"));
            image.Visibility = Visibility.Visible;
        }

        private void ShareThumbnailImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A thumbnail that can't be loaded leaves an empty space rather than a broken image.
            if (sender is Image image) image.Visibility = Visibility.Collapsed;
        }

        private void RecentActivityLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunCommand("activity", null);
        }

        /// <summary>
        /// Hands a streamed AI reply (JSON) to the page that shows the AI conversation.
        /// </summary>
        public void ShowPopupAnthropic(string json)
        {
            Dispatcher.Invoke(() =>
            {
                if (OverlayGrid.Visibility == Visibility.Visible)
                    OverlayPage?.PostWebMessage(json);
                else
                    CurrentBrowserPage?.PostWebMessage(json);
            });
        }

        #endregion
    }
}
