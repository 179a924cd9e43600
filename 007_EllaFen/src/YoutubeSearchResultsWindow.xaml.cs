/*
 * Runs a search window laid over another window. Keyword, region, category and featured searches
 * go to the SearchResults list, and a chosen result is either played in an embedded browser page
 * or passed on as an overlay event. The mode methods switch which panels and which Uid-named parts
 * of TopOverlay are visible, looking each part up on every call. CurrentSearchTerms holds the last
 * query, so repeating it fetches more results instead of starting over. Events from the preview
 * overlay, the options panel and the close button reach subscribers through OnOverlayEvent or
 * OverlayEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using static EllaFen.YoutubeSearchV3;

namespace EllaFen
{
    ///<summary>
    ///  Interaction logic for YoutubeSearchResultsWindow.xaml
    ///</summary>
    public partial class YoutubeSearchResultsWindow : Window, IOverlayWindow
    {
        /// <summary>
        /// The window this one is laid over. SetWindowToOverlay builds its helper from its own
        /// argument, not from this field.
        /// </summary>
        public Window WindowToOverlay;
        /// <summary>
        /// Created in SetWindowToOverlay, so each call there replaces it with a new instance whose
        /// OverlayEvent is wired to this window.
        /// </summary>
        private YoutubePreviewOverlayWindow PreviewOverlayWindow;
        private OverlayWindowHelper Helper;

        /// <summary>
        /// Last query sent to SearchResults: keyword and region searches store the terms or region,
        /// and category search stores the feature text. Null makes the next search start fresh.
        /// </summary>
        private string CurrentSearchTerms;
        /// <summary>
        /// Created on the first preview and reused for every later preview.
        /// </summary>
        private BrowserPage m_BrowserPage;

        /// <summary>
        /// The result last chosen in the list; the parameterless PreviewYoutubeVideo plays this
        /// one.
        /// </summary>
        public resultEntry SelectedResult;

        public delegate void ResultSelectedHandler(resultEntry SelectedResult, string strActionRequested);

        public YoutubeSearchResultsWindow(Window windowToOverlay)
        {
            WindowToOverlay = windowToOverlay;
            // InitializeComponent has to run before OptionsPanel, TopOverlay and SearchResults are
            // used, since the XAML creates them.
            InitializeComponent();
            OptionsPanel.Visibility = Visibility.Collapsed;

            TopOverlay.WindowToSetStateOn = this;
            TopOverlay.StateChange += TopOverlay_StateChange;
            // This call creates PreviewOverlayWindow, which every mode method touches, so it
            // belongs in the constructor.
            SetWindowToOverlay(WindowToOverlay);
            SearchResults.ResultsChanged += SearchResults_ResultsChanged;

            this.StateChanged += YoutubeSearchResultsWindow_StateChanged;
        }

        /// <summary>
        /// Any state change from the top overlay, whatever strState is, reaches subscribers as
        /// 'cancel'; bCancel is left unchanged.
        /// </summary>
        private void TopOverlay_StateChange(string strState, ref bool bCancel)
        {
            OverlayEvent("cancel", null);
        }

        private void YoutubeSearchResultsWindow_StateChanged(object sender, EventArgs e)
        {
        }


        public Page SetSharePage(Page PackagePage)
        {
            // Returns null while no preview overlay window exists.
            return (PreviewOverlayWindow != null) ? PreviewOverlayWindow.SetSharePage(PackagePage) : null;
        }

        public void ClearSharePage()
        {
            if (PreviewOverlayWindow != null) PreviewOverlayWindow.ClearSharePage();
        }
            
        /// <summary>
        /// The results list and the options panel get the same cache folder.
        /// </summary>
        public void SetCachedSearchesFolder(string strPath)
        {
            SearchResults.CacheFolder = strPath;
            SearchOptionsPanel.SetCachedSearchesFolder(strPath);
        }

        public void SetWindowToOverlay(Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay,false);

            // Starts in the same window state as the window underneath, such as maximized or
            // normal.
            WindowState = WindowToOverlay.WindowState;

            PreviewOverlayWindow = new YoutubePreviewOverlayWindow(this);
            PreviewOverlayWindow.OverlayEvent += PreviewOverlayWindow_OverlayEvent;
        }

        /// <summary>
        /// Preview overlay events go through OnOverlayEvent, which drops param, so subscribers
        /// receive null.
        /// </summary>
        private void PreviewOverlayWindow_OverlayEvent(string strEvent, object param)
        {
            OnOverlayEvent(strEvent);
        }

        #region Overlay Events

        public event OverlayEventHandler OverlayEvent;


        public void OnOverlayEvent(string strEvent, object param = null)
        {
            // Matching ignores case, but subscribers receive strEvent with its original casing.
            string strEventAction = strEvent.ToLower();

            switch(strEventAction)
            {
                // These three events all leave preview mode; any other event passes through
                // without changing the view.
                case "share":
                case "cache":
                case "closepreview":

                    // Stop any playing videos and go back to the blank page in case someone returns to this page later.
                    if (m_BrowserPage != null)
                    {
                        m_BrowserPage.StopVideo();
                        m_BrowserPage.NavigateToBlankPage();
                    }

                    // Revert window to search results window
                    SetSearchMode();
                    break;
            }
            // Subscribers are notified after the view has switched back.
            if (OverlayEvent != null) OverlayEvent.Invoke(strEvent, param);
        }

        #endregion

        public void HandleAction(string strAction, object param = null)
        {
        }

        public void GetFeaturedResults(string strFeatureString, string strParams, string strKeywords)
        {
            // Clearing CurrentSearchTerms makes the next keyword, region or category search start
            // a new query rather than fetching more.
            SearchResults.ClearList();
            CurrentSearchTerms = null;
            TextBlock feature = TopOverlay.GetElementByUid("txtFeatureString") as TextBlock;
            feature.Text = strFeatureString;

            SearchResults.GetFeaturedResults(strFeatureString, strParams, strKeywords);

            SetFeaturedMode();

            Show();
        }

        public void KeywordSearch(string strSearchTerms)
        {
            if (string.IsNullOrEmpty(strSearchTerms))
            {
                // An empty query falls back to the fixed phrase 'most popular', which the search
                // box then shows.
                strSearchTerms = "most popular";
            }
            TextBox SearchTerms = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;


            SearchTerms.Text = strSearchTerms;

            SetSearchMode();

            Show();

            // Repeating the current terms, for instance pressing Go twice with 'cats', calls
            // GetMore for the next batch instead of searching again.
            if (CurrentSearchTerms != strSearchTerms)
            {
                CurrentSearchTerms = strSearchTerms;
                SearchResults.KeywordSearch(strSearchTerms);
            }
            else
            {
                SearchResults.GetMore();
            }
        }

        public void RegionSearch(string strRegion, string strRegionName)
        {
            TextBox SearchTerms = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;
            // The box shows a phrase built from the region, but CurrentSearchTerms stores only the
            // region, so repeats are detected by region.
            SearchTerms.Text = "most popular for " + strRegion;


            SetSearchMode();

            Show();

            if (CurrentSearchTerms != strRegion)
            {
                CurrentSearchTerms = strRegion;
                SearchResults.RegionSearch(strRegion, strRegionName);
            }
            else
            {
                SearchResults.GetMore();
            }
        }

        public void CategorySearch(string strCategory, string strKeywords)
        {
            // The feature text shows the keywords, and that text is what CurrentSearchTerms is
            // compared with, so the repeat check looks at the keywords only, not at strCategory.
            TextBlock feature = TopOverlay.GetElementByUid("txtFeatureString") as TextBlock;
            feature.Text = strKeywords;
            SetFeaturedMode();

            Show();

            if (CurrentSearchTerms != feature.Text)
            {
                CurrentSearchTerms = feature.Text;

                SearchResults.CategorySearch(strCategory, strKeywords);
            }
            else
            {
                SearchResults.GetMore();
            }
        }

        private void SearchResults_ResultsChanged(string strResults)
        {
            // Each change in the results summary makes ResultsPanel visible again with the new
            // text.
            UIElement resultsTextbox = TopOverlay.GetElementByUid("ResultsPanel");
            resultsTextbox.Visibility = Visibility.Visible;
            TextBlock results = TopOverlay.GetElementByUid("txtResults") as TextBlock;
            results.Text = strResults;
        }

        private void Go_Click(object sender, RoutedEventArgs e)
        {
            TextBox SearchTerms = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;
            KeywordSearch(SearchTerms.Text);
            UIElement resultsTextbox = TopOverlay.GetElementByUid("ResultsPanel");
            // Hidden keeps the panel's layout space; SearchResults_ResultsChanged shows it again
            // the next time SearchResults raises ResultsChanged.
            resultsTextbox.Visibility = Visibility.Hidden;
        }

        public event ResultSelectedHandler ResultSelected;


        private void SearchResults_ResultSelected(resultEntry selectedResult, string strActionRequested)
        {
            SelectedResult = selectedResult;

            // Open and preview play the video here; every other action, cache and share included,
            // goes through OnOverlayEvent. ResultSelected is raised afterwards in all cases.
            switch(strActionRequested.ToLower())
            {
                case "open":
                case "preview":
                    PreviewYoutubeVideo();
                    break;
                case "cache":
                case "share":
                default:
                    // Pass to the next overlay layer to handle.
                    OnOverlayEvent(strActionRequested);
                    break;
            }

            if (ResultSelected != null) ResultSelected(selectedResult,strActionRequested);
        }


        private void PreviewYoutubeVideo()
        {
            PreviewYoutubeVideo(SelectedResult);
        }

        public void PreviewYoutubeVideo(resultEntry SelectedResult)
        {
            PreviewOverlayWindow.DataContext = SelectedResult;

            // The result's id is what the browser page receives as the video to play.
            string strURL = SelectedResult.id;
            
            YoutubeURLParser parser = new YoutubeURLParser();

            parser.ParseApiURL(SelectedResult.id);

            // The first preview creates the page and subscribes to its actions once; the bool
            // passed to PlayYoutubeVideo is true only on that first call.
            if (m_BrowserPage == null)
            {
                m_BrowserPage = new BrowserPage();
                m_BrowserPage.BrowserAction += BrowserPage_BrowserAction;
                m_BrowserPage.PlayYoutubeVideo(strURL,true);
            }
            else
            {
                m_BrowserPage.PlayYoutubeVideo(strURL,false);
            }

            // The frame navigates to the same page object each time, then the view switches to
            // preview.
            PreviewFrame.Navigate(m_BrowserPage);

            SetPreviewMode();
        }

        private void BrowserPage_BrowserAction(BrowserPage page, string strAction, object param)
        {
            // Browser page actions are relayed to the preview overlay window.
            PreviewOverlayWindow.HandleAction(strAction,param);
        }

        private void SetPreviewMode()
        {
            // Preview hides the search panel, results list and both toolbars, shows the frame and
            // the preview overlay, and sets ControlBox to Hidden, which keeps its layout space.
            UIElement searchPanel = TopOverlay.GetElementByUid("SearchPanel");
            searchPanel.Visibility = Visibility.Collapsed;
            PreviewFrame.Visibility = Visibility.Visible;
            SearchResults.Visibility = Visibility.Collapsed;
            PreviewOverlayWindow.Visibility = Visibility.Visible;
            UIElement searchingToolBar = TopOverlay.GetElementByUid("SearchingToolBar");
            searchingToolBar.Visibility = Visibility.Collapsed;
            UIElement featuredToolBar = TopOverlay.GetElementByUid("FeaturedToolBar");
            featuredToolBar.Visibility = Visibility.Collapsed;
            UIElement controlBox = TopOverlay.GetElementByUid("ControlBox");
            controlBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Browse mode shows BrowsePanel and leaves SearchResults and ControlBox as they were.
        /// </summary>
        public void SetBrowseMode()
        {
            PreviewFrame.Visibility = Visibility.Collapsed;
            PreviewOverlayWindow.Visibility = Visibility.Collapsed;
            UIElement searchPanel = TopOverlay.GetElementByUid("SearchPanel");
            searchPanel.Visibility = Visibility.Collapsed;
            UIElement searchingToolBar = TopOverlay.GetElementByUid("SearchingToolBar");
            searchingToolBar.Visibility = Visibility.Collapsed;
            UIElement featuredToolBar = TopOverlay.GetElementByUid("FeaturedToolBar");
            featuredToolBar.Visibility = Visibility.Collapsed;
            BrowsePanel.Visibility = Visibility.Visible;

            Show();
        }

        public void ShowSearchOptions()
        {
            PreviewFrame.Visibility = Visibility.Collapsed;
            PreviewOverlayWindow.Visibility = Visibility.Collapsed;
            UIElement searchPanel = TopOverlay.GetElementByUid("SearchPanel");
            searchPanel.Visibility = Visibility.Collapsed;
            UIElement searchingToolBar = TopOverlay.GetElementByUid("SearchingToolBar");
            searchingToolBar.Visibility = Visibility.Collapsed;
            UIElement featuredToolBar = TopOverlay.GetElementByUid("FeaturedToolBar");
            featuredToolBar.Visibility = Visibility.Collapsed;
            UIElement controlBox = TopOverlay.GetElementByUid("ControlBox");
            controlBox.Visibility = Visibility.Visible;

            // See if searching within a page, then bring that page's results back up
            if (SearchResults.ShowExistingResults())
            {
                SetSearchMode();
                UIElement resultsPanel = TopOverlay.GetElementByUid("ResultsPanel");
                resultsPanel.Visibility = Visibility.Visible;
            }
            else
            {
                OptionsPanel.Visibility = Visibility.Visible;
            }

            Show();
        }

        /// <summary>
        /// Search and featured modes differ only in which toolbar is visible: SearchingToolBar
        /// here, FeaturedToolBar in SetFeaturedMode.
        /// </summary>
        public void SetSearchMode()
        {
            UIElement searchPanel = TopOverlay.GetElementByUid("SearchPanel");
            searchPanel.Visibility = Visibility.Visible;
            PreviewFrame.Visibility = Visibility.Collapsed;
            SearchResults.Visibility = Visibility.Visible;
            PreviewOverlayWindow.Visibility = Visibility.Collapsed;
            UIElement searchingToolBar = TopOverlay.GetElementByUid("SearchingToolBar");
            searchingToolBar.Visibility = Visibility.Visible;
            UIElement featuredToolBar = TopOverlay.GetElementByUid("FeaturedToolBar");
            featuredToolBar.Visibility = Visibility.Collapsed;
            UIElement controlBox = TopOverlay.GetElementByUid("ControlBox");
            controlBox.Visibility = Visibility.Visible;
        }

        private void SetFeaturedMode()
        {
            UIElement searchPanel = TopOverlay.GetElementByUid("SearchPanel");
            searchPanel.Visibility = Visibility.Visible;
            PreviewFrame.Visibility = Visibility.Collapsed;
            SearchResults.Visibility = Visibility.Visible;
            PreviewOverlayWindow.Visibility = Visibility.Collapsed;
            UIElement searchingToolBar = TopOverlay.GetElementByUid("SearchingToolBar");
            searchingToolBar.Visibility = Visibility.Collapsed;
            UIElement featuredToolBar = TopOverlay.GetElementByUid("FeaturedToolBar");
            featuredToolBar.Visibility = Visibility.Visible;
            UIElement controlBox = TopOverlay.GetElementByUid("ControlBox");
            controlBox.Visibility = Visibility.Visible;
        }

        private void txtSearchTerms_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox SearchTerms = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;
            // Selecting all text on focus lets typing replace the previous query.
            SearchTerms.SelectAll();
        }

        private void ClearResults_Click(object sender, RoutedEventArgs e)
        {
            // Resetting CurrentSearchTerms makes the next search start fresh instead of calling
            // GetMore.
            SearchResults.ClearList();
            CurrentSearchTerms = null;
            TextBox textbox = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;
            textbox.Text = "";
            TextBlock results = TopOverlay.GetElementByUid("txtResults") as TextBlock;
            results.Text = "";
            UIElement resultsPanel = TopOverlay.GetElementByUid("ResultsPanel");
            resultsPanel.Visibility = Visibility.Collapsed;
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            SearchResults.GetMore();
            // Marked handled so the click does not route further up the element tree.
            e.Handled = true;
        }

        private void DropDown_Click(object sender, RoutedEventArgs e)
        {
            if (OptionsPanel.Visibility == Visibility.Collapsed)
            {
                OptionsPanel.Visibility = Visibility.Visible;
            }
            else
            {
                OptionsPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void FeaturedToolBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void YoutubeSearchOptionsPanel_SearchEvent(string strSearchType, string strParam, string strKeywords)
        {
            // 'clearsearchterms' returns before the options panel is collapsed, so the panel stays
            // open; every other case collapses it. Any type not listed is taken as the name of a
            // featured search.
            switch (strSearchType.ToLower())
            {
                case "clearsearchterms":
                    OverlayEvent("clearsearchterms", null);
                    return;
                case "close":
                    OverlayEvent("cancel", null);
                    break;
                case "navigate":
                    // Navigate forwards strParam to subscribers as a 'go' event.
                    if (OverlayEvent != null) OverlayEvent("go", strParam);
                    break;
                case "keywords":
                    KeywordSearch(strKeywords);
                    break;
                case "category":
                    // Category and region take the category or region from strParam, and the
                    // keywords or region name from strKeywords.
                    CategorySearch(strParam, strKeywords);
                    break;
                case "region":
                    RegionSearch(strParam, strKeywords);
                    break;
                default:
                    // featured search
                    GetFeaturedResults(strSearchType, "", strKeywords);
                    SetFeaturedMode();
                    break;
            }

            SearchOptionsPanel.Visibility = Visibility.Collapsed;
        }

        private void ShowOptions_Click(object sender, RoutedEventArgs e)
        {
            // Terms, results and CurrentSearchTerms are cleared before the options view opens.
            ClearSearchTermsButton_Click(sender, e);

            SearchOptionsPanel.Visibility = Visibility.Visible;
            ShowSearchOptions();
        }
        private void SearchMode_Click(object sender, RoutedEventArgs e)
        {
            SetSearchMode();
        }

        private void ClearSearchTermsButton_Click(object sender, RoutedEventArgs e)
        {
            TextBox SearchTerms = TopOverlay.GetElementByUid("txtSearchTerms") as TextBox;
            SearchTerms.Text = "";
            // ClearResults_Click also empties the list and the summary text and resets
            // CurrentSearchTerms.
            ClearResults_Click(sender, e);
        }

        private void SetTextStyle(TextBlock textblock, bool bSelect)
        {
            if (bSelect)
            {
                // FindResource looks the key up in this window's resources and those above it;
                // both SelectedText and UnselectedText must exist there.
                textblock.Style = (Style)this.FindResource("SelectedText");
            }
            else
            {
                textblock.Style = (Style)this.FindResource("UnselectedText");
            }
        }
        private void Browse_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only one of the Browse and Search labels gets the selected style at a time.
            SetTextStyle(txtBrowse, true);
            SetTextStyle(txtSearch, false);
        }

        private void Search_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SetTextStyle(txtBrowse, false);
            SetTextStyle(txtSearch, true);
        }

        private void Browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            string strPath;

            strPath = "";

            BrowserUrl.Text = strPath;
            
            if(!IsValidYoutubeURL(strPath))
            {
                System.Console.Beep();
            }
        }
        
        private bool IsValidYoutubeURL(string strURL)
        {
            // A URL counts as valid when GetDownloadUrls returns without throwing; any exception
            // gives false.
            try
            {
                var vids = YoutubeExtractor.DownloadUrlResolver.GetDownloadUrls(strURL);

                return true;
            }
            catch(Exception)
            {
            }
            return false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            OverlayEvent("cancel", null);
        }
    }
}
