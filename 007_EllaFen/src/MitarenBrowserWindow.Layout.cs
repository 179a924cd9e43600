/*
 * Builds the browser window's whole visual tree in code, storing each named element in a field and
 * attaching event handlers that live in other parts of this partial class. NewBrowser then uses
 * those fields to open a tab. For the home page it creates the page and shows the directory. For
 * any other URL it shows a loading page first, then creates, navigates, registers and reveals the
 * tab in a later dispatcher pass.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using EllaFen.TabbedBrowser;
using Path = System.Windows.Shapes.Path;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, ITabHost
    {
        /// <summary>
        /// Static, so every window shares one value; it can be reassigned before any call reads it.
        /// </summary>
        public static string ApiBaseUrl { get; set; } = "https://api.mitaren.example";
        /// <summary>
        /// Static and concurrent, so all windows and threads share one table of string keys to
        /// flags without extra locking.
        /// </summary>
        public static readonly ConcurrentDictionary<string, bool> DnsCache = new ConcurrentDictionary<string, bool>();

        // ── Layout ────────────────────────────────────────────────────────────────

        internal MitarenBrowserWindow window;
        internal Border BackgroundBorder;
        internal Button btnLighthouse;
        internal ToggleButton PinToolbar;
        internal Grid TopPanelGrid;
        internal DockPanel TopPanel;
        internal Button UrlInfoPanel;
        /// <summary>
        /// The same brush is the UrlInfoPanel background, so changing the three stops repaints that
        /// button directly.
        /// </summary>
        internal LinearGradientBrush PageInfoLoadingGradient;
        internal GradientStop PageInfoGradientStop1;
        internal GradientStop PageInfoGradientStop2;
        internal GradientStop PageInfoGradientStop3;
        internal BrowserToolBarOverlay ToolBarOverlay;
        internal Grid CompactTabsPanel;
        /// <summary>
        /// NewBrowser removes any running animation on this transform and resets ScaleY to 1 to
        /// show a minimized strip in full.
        /// </summary>
        internal ScaleTransform CompactTabsScaleTransform;
        internal Border CompactTabsPanelBorder;
        internal TranslateTransform TabsPanelTranslate;
        internal SkewTransform TabsPanelSkew;
        internal Button NewSearchButton;
        internal Button BrowseModeButton;
        internal Border BrowseModeIndicator;
        internal Button SearchModeButton;
        internal Border SearchModeIndicator;
        internal Button SocialModeButton;
        internal Border SocialModeIndicator;
        internal Button ClearAllTabsButton;
        internal Button SwitchToVerticalTabsButton;
        internal Path SwitchTabModeIcon;
        internal Button CloseSearchTabsButton;
        internal ToggleButton PinWindowButton;
        internal Button NewTabButton;
        internal ToggleButton TabSetDropdownButton;
        internal TextBlock TabSetDropdownCount;
        internal TextBlock TabSetDropdownModeLabel;
        internal Popup TabSetDropdownPopup;
        internal StackPanel TabSetDropdownPanel;
        internal Button ActiveTabSetRedoSearch;
        internal Button ActiveTabSetClose;
        internal TextBlock ActiveTabSetLabel;
        internal TextBlock ActiveTabSetCount;
        internal Ellipse ActiveTabSetDot;
        internal ToggleButton TabBarPinButton;
        internal TabStripControl NewTabStrip;
        internal Grid TabsPanel;
        internal Border TabsPanelBorder;
        internal ListBox TabsList;
        internal Grid SidePanel;
        internal Frame SidePanelFrame;
        internal Grid SplitViewGrid;
        internal RowDefinition SharePanelRow;
        internal Grid SharePanel;
        internal WebView2 SharePanelWebView;
        internal Border SharePanelBorder;
        internal ToggleButton PinShareButton;
        internal Button AIButton;
        internal Grid ShareButtons;
        internal Button btnDefaultBrowser;
        internal Grid ShareDataPanel;
        internal Grid GradientBackground;
        internal Grid RatingsAndCommentsPanel;
        internal RatingsAndCommentsControl RatingsAndCommentsControl;
        internal Grid PageDataPanel;
        internal Grid Details;
        internal StackPanel DetailsText;
        internal Grid Headers;
        internal TextBox txtHeaders;
        internal Grid Links;
        internal Grid Images;
        internal ListBox ImagesList;
        internal BrowserOverlayPivotSelector Pivot;
        internal Button unpinshare;
        internal Button pinshare;
        internal Grid ShareFormPanel;
        internal TextBlock ShareFormAIStatus;
        internal Button ShareFormBackButton;
        internal Button ShareFormConfirmButton;
        internal Button ShareFormAIButton;
        internal Image ShareFormThumbnailImage;
        internal Button ShareFormChooseImageButton;
        internal ImagePickerPanel ShareFormImagePickerControl;
        internal TextBlock ShareFormTitle;
        internal TextBlock ShareFormDescription;
        internal TextBlock ShareFormUrl;
        internal TextBlock ShareFormUrlPlaceholder;
        internal Button ShareFormTestLink;
        internal Button ShareFormViewPDF;
        internal Button ShareFormViewHTML;
        internal StackPanel ShareFormLinkPickerSection;
        internal TextBlock ShareFormLinkPickerCount;
        internal TextBlock ShareFormLinkPickerLoading;
        internal ScrollViewer ShareFormLinkPicker;
        internal WrapPanel ShareFormLinkPickerPanel;
        internal Grid BrowserAndOverlayGrid;
        internal Grid BrowserGrid;
        internal Frame BrowserFrame;
        internal Grid LoadingGrid;
        internal TextBlock LoadingTitleText;
        internal TextBlock LoadingUrlText;
        internal Grid OverlayGrid;
        internal Frame OverlayFrame;
        internal Grid TabButtonPanel;
        internal TextBlock TabCountText;
        internal DockPanel LogGrid;
        internal ListBox LogList;
        internal Border DownloadPanel;
        internal Path DownloadIcon;
        internal Path DownloadCheckIcon;
        internal TextBlock DownloadFileName;
        internal Border DownloadProgressTrack;
        internal Border DownloadProgressFill;
        internal TextBlock DownloadPercentText;
        internal Button DownloadCancelButton;
        internal Button DownloadOpenFolderButton;
        internal ControlBox ControlBox;
        internal Border CredentialNotification;
        internal TextBlock CredentialNotificationTitle;
        internal TextBlock CredentialNotificationText;

        /// <summary>
        /// Must run before any field here is used, since every element is created in this method.
        /// Children added to root get no row or column, so they share one cell, and later additions
        /// draw on top of earlier ones. Every Button placed inside ShareButtons gets Button_Click
        /// through the implicit style in its resources.
        /// </summary>
        public void InitializeComponent()
        {
            window = this;
            Closed += Window_Closed;
            MouseMove += window_MouseMove;
            MouseDoubleClick += window_MouseDoubleClick;
            PreviewKeyDown += Window_PreviewKeyDown;
            PreviewMouseDown += Window_PreviewMouseDown;

            var fadeAnimation = new DoubleAnimation();
            fadeAnimation.Completed += fadeCompleted;
            var fadeStoryboard = new Storyboard();
            fadeStoryboard.Children.Add(fadeAnimation);
            Resources.Add("FadeStoryboard", fadeStoryboard);

            var root = new Grid();

            BackgroundBorder = new Border();
            root.Children.Add(BackgroundBorder);

            btnLighthouse = new Button();
            btnLighthouse.Click += Lighthouse_Click;
            btnLighthouse.MouseEnter += Lighthouse_MouseEnter;
            btnLighthouse.MouseLeave += Lighthouse_MouseLeave;
            root.Children.Add(btnLighthouse);

            PinToolbar = new ToggleButton();
            PinToolbar.Click += PinToggle_Click;
            root.Children.Add(PinToolbar);

            // Top panel
            TopPanelGrid = new Grid();
            TopPanelGrid.MouseEnter += TopPanelGrid_MouseEnter;
            TopPanelGrid.MouseLeave += TopPanelGrid_MouseLeave;
            TopPanel = new DockPanel();
            PageInfoGradientStop1 = new GradientStop();
            PageInfoGradientStop2 = new GradientStop();
            PageInfoGradientStop3 = new GradientStop();
            PageInfoLoadingGradient = new LinearGradientBrush();
            PageInfoLoadingGradient.GradientStops.Add(PageInfoGradientStop1);
            PageInfoLoadingGradient.GradientStops.Add(PageInfoGradientStop2);
            PageInfoLoadingGradient.GradientStops.Add(PageInfoGradientStop3);
            UrlInfoPanel = new Button { Background = PageInfoLoadingGradient };
            UrlInfoPanel.Click += UrlInfoPanel_Click;
            TopPanel.Children.Add(UrlInfoPanel);
            ToolBarOverlay = new BrowserToolBarOverlay();
            TopPanel.Children.Add(ToolBarOverlay);
            TopPanelGrid.Children.Add(TopPanel);
            root.Children.Add(TopPanelGrid);

            // Compact tabs panel
            CompactTabsPanel = new Grid();
            CompactTabsPanel.MouseEnter += CompactTabsPanel_MouseEnter;
            CompactTabsPanel.MouseLeave += CompactTabsPanel_MouseLeave;
            CompactTabsScaleTransform = new ScaleTransform();
            CompactTabsPanel.RenderTransform = CompactTabsScaleTransform;
            TabsPanelTranslate = new TranslateTransform();
            TabsPanelSkew = new SkewTransform();
            var tabsPanelTransform = new TransformGroup();
            tabsPanelTransform.Children.Add(TabsPanelTranslate);
            tabsPanelTransform.Children.Add(TabsPanelSkew);
            CompactTabsPanelBorder = new Border { RenderTransform = tabsPanelTransform };
            var compactTabsContent = new StackPanel { Orientation = Orientation.Horizontal };

            NewSearchButton = new Button();
            NewSearchButton.Click += NewSearchButton_Click;
            compactTabsContent.Children.Add(NewSearchButton);

            BrowseModeIndicator = new Border();
            BrowseModeButton = new Button { Content = BrowseModeIndicator };
            BrowseModeButton.Click += BrowseMode_Click;
            compactTabsContent.Children.Add(BrowseModeButton);

            SearchModeIndicator = new Border();
            SearchModeButton = new Button { Content = SearchModeIndicator };
            SearchModeButton.Click += SearchMode_Click;
            compactTabsContent.Children.Add(SearchModeButton);

            SocialModeIndicator = new Border();
            SocialModeButton = new Button { Content = SocialModeIndicator };
            SocialModeButton.Click += SocialMode_Click;
            compactTabsContent.Children.Add(SocialModeButton);

            ClearAllTabsButton = new Button();
            ClearAllTabsButton.Click += ClearAllTabs_Click;
            compactTabsContent.Children.Add(ClearAllTabsButton);

            SwitchTabModeIcon = new Path();
            SwitchToVerticalTabsButton = new Button { Content = SwitchTabModeIcon };
            SwitchToVerticalTabsButton.Click += SwitchTabMode_Click;
            compactTabsContent.Children.Add(SwitchToVerticalTabsButton);

            CloseSearchTabsButton = new Button();
            CloseSearchTabsButton.Click += CloseSearchTabs_Click;
            compactTabsContent.Children.Add(CloseSearchTabsButton);

            PinWindowButton = new ToggleButton();
            PinWindowButton.Click += PinToggle_Click;
            compactTabsContent.Children.Add(PinWindowButton);

            NewTabButton = new Button();
            NewTabButton.Click += NewTab_Click;
            compactTabsContent.Children.Add(NewTabButton);

            TabSetDropdownCount = new TextBlock();
            TabSetDropdownModeLabel = new TextBlock();
            var dropdownButtonContent = new StackPanel { Orientation = Orientation.Horizontal };
            dropdownButtonContent.Children.Add(TabSetDropdownCount);
            dropdownButtonContent.Children.Add(TabSetDropdownModeLabel);
            TabSetDropdownButton = new ToggleButton { Content = dropdownButtonContent };
            TabSetDropdownButton.Click += TabSetDropdown_Click;
            compactTabsContent.Children.Add(TabSetDropdownButton);

            TabSetDropdownPanel = new StackPanel();
            ActiveTabSetRedoSearch = new Button();
            ActiveTabSetRedoSearch.Click += ActiveTabSetRedoSearch_Click;
            TabSetDropdownPanel.Children.Add(ActiveTabSetRedoSearch);
            ActiveTabSetClose = new Button();
            ActiveTabSetClose.Click += ActiveTabSetClose_Click;
            TabSetDropdownPanel.Children.Add(ActiveTabSetClose);
            ActiveTabSetLabel = new TextBlock();
            TabSetDropdownPanel.Children.Add(ActiveTabSetLabel);
            ActiveTabSetCount = new TextBlock();
            TabSetDropdownPanel.Children.Add(ActiveTabSetCount);
            ActiveTabSetDot = new Ellipse();
            TabSetDropdownPanel.Children.Add(ActiveTabSetDot);
            TabSetDropdownPopup = new Popup
            {
                Child = TabSetDropdownPanel,
                PlacementTarget = TabSetDropdownButton,
            };
            TabSetDropdownPopup.Closed += TabSetDropdownPopup_Closed;
            compactTabsContent.Children.Add(TabSetDropdownPopup);

            TabBarPinButton = new ToggleButton();
            TabBarPinButton.Click += TabBarPin_Click;
            compactTabsContent.Children.Add(TabBarPinButton);

            NewTabStrip = new TabStripControl();
            NewTabStrip.TabSelected += NewTabStrip_TabSelected;
            NewTabStrip.TabCloseRequested += NewTabStrip_TabCloseRequested;
            NewTabStrip.TabPinToggled += NewTabStrip_TabPinToggled;
            NewTabStrip.NewTabRequested += NewTabStrip_NewTabRequested;
            compactTabsContent.Children.Add(NewTabStrip);

            CompactTabsPanelBorder.Child = compactTabsContent;
            CompactTabsPanel.Children.Add(CompactTabsPanelBorder);
            root.Children.Add(CompactTabsPanel);

            // Vertical tabs panel
            TabsPanel = new Grid();
            TabsPanelBorder = new Border();
            TabsList = new ListBox();
            TabsList.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("SortedPages"));
            TabsList.MouseMove += TabsPanel_MouseMove;
            TabsList.SelectionChanged += TabsList_SelectionChanged;
            TabsPanelBorder.Child = TabsList;
            TabsPanel.Children.Add(TabsPanelBorder);
            root.Children.Add(TabsPanel);

            // Side panel
            SidePanel = new Grid();
            var sidePanelCloseButton = new Button();
            sidePanelCloseButton.Click += SidePanelClose_Click;
            SidePanel.Children.Add(sidePanelCloseButton);
            SidePanelFrame = new Frame();
            SidePanel.Children.Add(SidePanelFrame);
            root.Children.Add(SidePanel);

            // Split view: share panel and browser
            SplitViewGrid = new Grid();
            SharePanelRow = new RowDefinition();
            SplitViewGrid.RowDefinitions.Add(SharePanelRow);
            SplitViewGrid.RowDefinitions.Add(new RowDefinition());

            SharePanel = new Grid();
            SharePanelWebView = new WebView2();
            SharePanel.Children.Add(SharePanelWebView);
            SharePanelBorder = new Border();
            var sharePanelContent = new StackPanel();

            PinShareButton = new ToggleButton();
            PinShareButton.Click += PinToggle_Click;
            sharePanelContent.Children.Add(PinShareButton);

            AIButton = new Button();
            AIButton.Click += Button_Click;
            sharePanelContent.Children.Add(AIButton);

            ShareButtons = new Grid();
            var shareButtonStyle = new Style(typeof(Button));
            shareButtonStyle.Setters.Add(new EventSetter(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click)));
            ShareButtons.Resources.Add(typeof(Button), shareButtonStyle);
            sharePanelContent.Children.Add(ShareButtons);

            btnDefaultBrowser = new Button();
            btnDefaultBrowser.Click += btnDefaultBrowser_Click;
            sharePanelContent.Children.Add(btnDefaultBrowser);

            ShareDataPanel = new Grid();
            var shareThumbnailImage = new Image();
            shareThumbnailImage.ImageFailed += ShareThumbnailImage_ImageFailed;
            ShareDataPanel.Children.Add(shareThumbnailImage);
            var recentActivityLink = new TextBlock();
            recentActivityLink.MouseLeftButtonDown += RecentActivityLink_MouseDown;
            ShareDataPanel.Children.Add(recentActivityLink);
            sharePanelContent.Children.Add(ShareDataPanel);

            GradientBackground = new Grid();
            sharePanelContent.Children.Add(GradientBackground);

            RatingsAndCommentsPanel = new Grid();
            RatingsAndCommentsControl = new RatingsAndCommentsControl();
            RatingsAndCommentsPanel.Children.Add(RatingsAndCommentsControl);
            sharePanelContent.Children.Add(RatingsAndCommentsPanel);

            PageDataPanel = new Grid();
            Details = new Grid();
            DetailsText = new StackPanel();
            Details.Children.Add(DetailsText);
            PageDataPanel.Children.Add(Details);
            Headers = new Grid();
            txtHeaders = new TextBox();
            Headers.Children.Add(txtHeaders);
            PageDataPanel.Children.Add(Headers);
            Links = new Grid();
            PageDataPanel.Children.Add(Links);
            Images = new Grid();
            ImagesList = new ListBox();
            Images.Children.Add(ImagesList);
            PageDataPanel.Children.Add(Images);
            Pivot = new BrowserOverlayPivotSelector();
            PageDataPanel.Children.Add(Pivot);
            var pageDataButton = new Button();
            pageDataButton.Click += Button_Click;
            PageDataPanel.Children.Add(pageDataButton);
            sharePanelContent.Children.Add(PageDataPanel);

            unpinshare = new Button();
            unpinshare.Click += Button_Click;
            sharePanelContent.Children.Add(unpinshare);

            pinshare = new Button();
            pinshare.Click += Button_Click;
            sharePanelContent.Children.Add(pinshare);

            // Share form
            ShareFormPanel = new Grid();
            var shareFormContent = new StackPanel();
            ShareFormAIStatus = new TextBlock();
            shareFormContent.Children.Add(ShareFormAIStatus);
            ShareFormBackButton = new Button();
            ShareFormBackButton.Click += ShareFormBackButton_Click;
            shareFormContent.Children.Add(ShareFormBackButton);
            ShareFormConfirmButton = new Button();
            ShareFormConfirmButton.Click += ShareFormConfirmButton_Click;
            shareFormContent.Children.Add(ShareFormConfirmButton);
            ShareFormAIButton = new Button();
            ShareFormAIButton.Click += ShareFormAIButton_Click;
            shareFormContent.Children.Add(ShareFormAIButton);
            ShareFormThumbnailImage = new Image();
            shareFormContent.Children.Add(ShareFormThumbnailImage);
            ShareFormChooseImageButton = new Button();
            ShareFormChooseImageButton.Click += ShareFormChooseImage_Click;
            shareFormContent.Children.Add(ShareFormChooseImageButton);
            ShareFormImagePickerControl = new ImagePickerPanel();
            shareFormContent.Children.Add(ShareFormImagePickerControl);
            ShareFormTitle = new TextBlock();
            shareFormContent.Children.Add(ShareFormTitle);
            ShareFormDescription = new TextBlock();
            shareFormContent.Children.Add(ShareFormDescription);
            ShareFormUrl = new TextBlock();
            shareFormContent.Children.Add(ShareFormUrl);
            ShareFormUrlPlaceholder = new TextBlock();
            shareFormContent.Children.Add(ShareFormUrlPlaceholder);
            ShareFormTestLink = new Button();
            ShareFormTestLink.Click += ShareFormTestLink_Click;
            shareFormContent.Children.Add(ShareFormTestLink);
            ShareFormViewPDF = new Button();
            ShareFormViewPDF.Click += ShareFormViewPDF_Click;
            shareFormContent.Children.Add(ShareFormViewPDF);
            ShareFormViewHTML = new Button();
            ShareFormViewHTML.Click += ShareFormViewHTML_Click;
            shareFormContent.Children.Add(ShareFormViewHTML);

            ShareFormLinkPickerSection = new StackPanel();
            ShareFormLinkPickerCount = new TextBlock();
            ShareFormLinkPickerSection.Children.Add(ShareFormLinkPickerCount);
            ShareFormLinkPickerLoading = new TextBlock();
            ShareFormLinkPickerSection.Children.Add(ShareFormLinkPickerLoading);
            ShareFormLinkPickerPanel = new WrapPanel();
            ShareFormLinkPicker = new ScrollViewer { Content = ShareFormLinkPickerPanel };
            ShareFormLinkPickerSection.Children.Add(ShareFormLinkPicker);
            shareFormContent.Children.Add(ShareFormLinkPickerSection);

            ShareFormPanel.Children.Add(shareFormContent);
            sharePanelContent.Children.Add(ShareFormPanel);

            SharePanelBorder.Child = sharePanelContent;
            SharePanel.Children.Add(SharePanelBorder);
            Grid.SetRow(SharePanel, 0);
            SplitViewGrid.Children.Add(SharePanel);

            // Browser and overlay
            BrowserAndOverlayGrid = new Grid();
            BrowserAndOverlayGrid.MouseMove += BrowserAndOverlayGrid_MouseMove;
            BrowserGrid = new Grid();
            BrowserFrame = new Frame();
            BrowserGrid.Children.Add(BrowserFrame);
            LoadingGrid = new Grid();
            var loadingContent = new StackPanel();
            LoadingTitleText = new TextBlock();
            loadingContent.Children.Add(LoadingTitleText);
            LoadingUrlText = new TextBlock();
            loadingContent.Children.Add(LoadingUrlText);
            LoadingGrid.Children.Add(loadingContent);
            BrowserGrid.Children.Add(LoadingGrid);
            BrowserAndOverlayGrid.Children.Add(BrowserGrid);
            OverlayGrid = new Grid();
            OverlayFrame = new Frame();
            OverlayGrid.Children.Add(OverlayFrame);
            BrowserAndOverlayGrid.Children.Add(OverlayGrid);
            Grid.SetRow(BrowserAndOverlayGrid, 1);
            SplitViewGrid.Children.Add(BrowserAndOverlayGrid);

            root.Children.Add(SplitViewGrid);

            // Tab count
            TabButtonPanel = new Grid();
            TabCountText = new TextBlock();
            TabCountText.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("TabCount"));
            TabButtonPanel.Children.Add(TabCountText);
            root.Children.Add(TabButtonPanel);

            // Log
            LogGrid = new DockPanel();
            var logButton = new Button();
            logButton.Click += Button_Click;
            LogList = new ListBox();
            LogGrid.Children.Add(LogList);
            LogGrid.Children.Add(logButton);
            root.Children.Add(LogGrid);

            // Download
            DownloadPanel = new Border();
            var downloadContent = new StackPanel();
            DownloadIcon = new Path();
            downloadContent.Children.Add(DownloadIcon);
            DownloadCheckIcon = new Path();
            downloadContent.Children.Add(DownloadCheckIcon);
            DownloadFileName = new TextBlock();
            downloadContent.Children.Add(DownloadFileName);
            DownloadProgressFill = new Border();
            DownloadProgressTrack = new Border { Child = DownloadProgressFill };
            downloadContent.Children.Add(DownloadProgressTrack);
            DownloadPercentText = new TextBlock();
            downloadContent.Children.Add(DownloadPercentText);
            DownloadCancelButton = new Button();
            DownloadCancelButton.Click += DownloadCancelButton_Click;
            downloadContent.Children.Add(DownloadCancelButton);
            DownloadOpenFolderButton = new Button();
            DownloadOpenFolderButton.Click += DownloadOpenFolderButton_Click;
            downloadContent.Children.Add(DownloadOpenFolderButton);
            DownloadPanel.Child = downloadContent;
            root.Children.Add(DownloadPanel);

            ControlBox = new ControlBox();
            ControlBox.ButtonClick += ControlBox_ButtonClick;
            ControlBox.DeviceClick += ControlBox_DeviceClick;
            root.Children.Add(ControlBox);

            // Credential notification
            CredentialNotification = new Border();
            var credentialContent = new StackPanel();
            CredentialNotificationTitle = new TextBlock();
            credentialContent.Children.Add(CredentialNotificationTitle);
            CredentialNotificationText = new TextBlock();
            credentialContent.Children.Add(CredentialNotificationText);
            CredentialNotification.Child = credentialContent;
            root.Children.Add(CredentialNotification);

            Content = root;
        }

        // ── NewBrowser ────────────────────────────────────────────────────────────
        //
        // Opens a new tab and navigates to the URL, optionally in incognito mode.
        //
        public void NewBrowser(string url = "", bool isIncognito = false)
        {
            // The ?. and ?? chain logs a count of 0 when Pages or its list is not yet set.
            MitarenBrowserLog.LogEntry(
                $"[TabLife] NewBrowser() — url=\"{url}\", isIncognito={isIncognito}, " +
                $"currentTabCount={Pages?.SortedPages?.Count() ?? 0}");

            // The redirect is resolved before the home check, so a URL that resolves to the home
            // page takes the directory path.
            url = ResolveRedirectUrl(url);
            RunCommand("closenavigate", null);

            if (url == HOME_PAGE_URL || url == "home" || url == HOME_PAGE_URL)
            {
                // The home page is always opened non-incognito, whatever isIncognito says.
                NewBrowserPage(url, false);

                // Link BrowserPage → PageData so restore can find and remove this
                // tab if it is closed before the page finishes loading.
                if (CurrentPageData != null)
                    CurrentPageData.BrowserPage = CurrentBrowserPage;

                ShowDirectory();
                return;
            }

            // Show the loading page while waiting for the WebView2 to finish.
            ShowTabLoadingPage(url, url);
            // These UI changes run at once, before the deferred block below, so the user sees the
            // loading state immediately.
            ShowBackgroundBorder(true);
            ToolBarOverlay.Mode = BrowserToolBarOverlay.Modes.Browse;

            // Deferring to Input priority lets the loading page render before the heavier page
            // creation runs. The DispatcherOperation is discarded, so callers return before the
            // tab exists.
            _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(async () =>
            {
                NewBrowserPage(url, isIncognito);

                var newPage = CurrentBrowserPage;
                // Stops if page creation produced nothing or the page was already disposed before
                // this deferred block ran.
                if (newPage == null || newPage.IsDisposed) return;

                BrowserFrame.Navigate(newPage);

                // The result may be null; in that case the page keeps no PageData and the data
                // fetch below is skipped.
                var pageData = Pages.AddOrUpdateEntry(url, null,
                                                                newPage);

                if (pageData != null)
                {
                    newPage.PageData = pageData;
                    pageData.IsCurrentPage = true;
                    pageData.IsSelected = true;
                    MitarenBrowserLog.LogEntry(
                    $"[TabLife] NewBrowser — tab registered. " +
                    $"PageData=[url=\"{pageData.Url}\", title=\"{pageData.Title}\", " +
                    $"hash={pageData.GetHashCode()}], " +
                    $"page.PageData.hash={newPage.PageData?.GetHashCode()}");
                }

                UpdateTabsList();
                // There are three cases. If the panel is hidden, it is shown with animation. If it
                // is visible but minimized, it is restored to full size at once. If it is visible
                // and expanded, nothing changes.
                if (CompactTabsPanel.Visibility != Visibility.Visible)
                {
                    _isCompactTabsMinimized = false;
                    ShowCompactTabsPanelAnimated();
                }
                else if (_isCompactTabsMinimized)
                {
                    _isCompactTabsMinimized = false;
                    // Passing null removes the running animation. While an animation holds ScaleY,
                    // a local value has no effect, so this must come before the assignment.
                    CompactTabsScaleTransform.BeginAnimation(
                        System.Windows.Media.ScaleTransform.ScaleYProperty, null);
                    CompactTabsScaleTransform.ScaleY = 1.0;
                }

                // Page data is fetched last and only for a real address with a registered entry,
                // so the tab is usable before the fetch completes.
                if (url != "about:blank" && pageData != null)
                    await pageData.GetPageData();
            }));
        }
    }
}
