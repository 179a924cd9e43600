/*
 * Shows one toggle tab per search item above a single WebView2, loads the selected item's URL, and
 * sends navigations that leave the results page to the system browser. The constructor builds the
 * tabs. Loaded initializes the view, attaches the navigation, new-window and message handlers,
 * injects a link-intercepting script and checks the first tab. Selecting a tab sets
 * _isTabNavigation, so NavigationStarting records that page's path as the one allowed to stay.
 * Unloaded detaches the handlers and disposes the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;

namespace EllaFen
{
    public partial class TabbedSearchResultsPage : Page
    {
        private List<BrowserSearchPage.SearchItem> _searchItems;
        private MitarenBrowserOverlayPage _overlayPage;
        private ToggleButton _selectedTab;
        /// <summary>
        /// Set just before a tab load and cleared by the next NavigationStarting, which then takes
        /// that navigation's path as _searchBasePath.
        /// </summary>
        private bool _isTabNavigation;
        /// <summary>
        /// Holds the path only, without query or host, and stays null until a tab navigation or
        /// redirect URI parses.
        /// </summary>
        private string _searchBasePath;

        public TabbedSearchResultsPage()
        {
            InitializeComponent();
        }

        public TabbedSearchResultsPage(MitarenBrowserOverlayPage overlayPage, string searchQuery, List<BrowserSearchPage.SearchItem> searchItems)
        {
            InitializeComponent();
            _overlayPage = overlayPage;
            _searchItems = searchItems;

            // The query is shown in double quotes, so cats is displayed as "cats".
            txtSearchQuery.Text = "\"" + searchQuery + "\"";

            // Tabs are built here, before Loaded, so the Loaded handler finds them in
            // TabHeadersPanel and can check the first one.
            CreateTabs();

            // Only this constructor hooks Loaded and Unloaded; a page built with the parameterless
            // one gets no tabs, no web handlers and no cleanup.
            this.Loaded += TabbedSearchResultsPage_Loaded;
            this.Unloaded += TabbedSearchResultsPage_Unloaded;
        }

        private void TabbedSearchResultsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // CoreWebView2 is null when initialization never completed, and in that case no
                // handlers were attached.
                if (webView.CoreWebView2 != null)
                {
                    webView.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
                    webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    webView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                }
                webView.Dispose();
            }
            catch (Exception) { }
            // Dropping the overlay makes the later ?. calls to it do nothing once the page is
            // gone.
            _overlayPage = null;
        }

        private async void TabbedSearchResultsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // If initialization reports failure, no handlers or script are attached, no tab is
            // loaded, and the loader is never hidden.
            bool webInitResult = await webView.InitializeAsync();
            if (!webInitResult) return;

            webView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

            // The script runs in every new document before the page's own scripts and records the
            // path that document opened on. For links and pushState calls that leave it, the
            // script posts the URL and stops the page from moving. With searchPath "/search", a
            // link to "/search?page=2" works normally, while one to "/watch" is sent out. An
            // intercepted pushState returns without calling the original, so the address bar is
            // left unchanged.
            await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"
                (function() {
                    var searchPath = window.location.pathname;

                    // Intercept link clicks in capture phase (before SPA handlers)
                    document.addEventListener('click', function(e) {
                        var link = e.target.closest('a');
                        if (link && link.href && link.href.startsWith('http')) {
                            try {
                                var linkUrl = new URL(link.href);
                                if (linkUrl.pathname !== searchPath) {
                                    e.preventDefault();
                                    e.stopPropagation();
                                    window.chrome.webview.postMessage(link.href);
                                }
                            } catch(ex) {}
                        }
                    }, true);

                    // Intercept pushState for SPA navigation (YouTube etc.)
                    var origPushState = history.pushState;
                    history.pushState = function() {
                        var url = arguments[2];
                        if (url) {
                            try {
                                var newUrl = new URL(url, window.location.origin);
                                if (newUrl.pathname !== searchPath) {
                                    window.chrome.webview.postMessage(newUrl.href);
                                    return;
                                }
                            } catch(ex) {}
                        }
                        return origPushState.apply(this, arguments);
                    };
                })();
            ");

            // Auto-load first tab
            if (TabHeadersPanel.Children.Count > 0)
            {
                // Only the first child is loaded automatically; with no search items, the view
                // stays blank.
                var firstTab = TabHeadersPanel.Children[0] as ToggleButton;
                if (firstTab != null)
                {
                    firstTab.IsChecked = true;
                    SelectTab(firstTab);
                }
            }

            _overlayPage?.HideLoader();
        }

        private void CreateTabs()
        {
            foreach (var item in _searchItems)
            {
                // Content shows the item's name, and Tag carries its URL, which SelectTab reads
                // back to navigate.
                var tab = new ToggleButton
                {
                    Content = item.Name,
                    Tag = item.Url,
                    Padding = new Thickness(20, 10, 20, 10),
                    Margin = new Thickness(3),
                    FontSize = 16,
                    Background = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
                    Foreground = Brushes.White,
                    BorderThickness = new Thickness(0),
                    Cursor = Cursors.Hand
                };

                // Each tab gets its own newly built Style instance.
                tab.Style = CreateTabStyle();
                tab.Checked += Tab_Checked;

                TabHeadersPanel.Children.Add(tab);
            }
        }

        private Style CreateTabStyle()
        {
            // The template replaces the default chrome with a Border named "border", which both
            // triggers target: checked turns it blue and hover turns it lighter grey. The hover
            // trigger is added later, so a checked tab under the mouse shows grey.
            var style = new Style(typeof(ToggleButton));

            var template = new ControlTemplate(typeof(ToggleButton));
            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "border";
            border.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(60, 60, 60)));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5, 5, 0, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(20, 10, 20, 10));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(content);

            template.VisualTree = border;

            var trigger = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            trigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0, 120, 215)), "border"));
            template.Triggers.Add(trigger);

            var hoverTrigger = new Trigger { Property = ToggleButton.IsMouseOverProperty, Value = true };
            hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(80, 80, 80)), "border"));
            template.Triggers.Add(hoverTrigger);

            style.Setters.Add(new Setter(Control.TemplateProperty, template));
            style.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            style.Setters.Add(new Setter(MarginProperty, new Thickness(3)));

            return style;
        }

        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            var tab = sender as ToggleButton;
            if (tab != null)
            {
                SelectTab(tab);
            }
        }

        private void SelectTab(ToggleButton selectedTab)
        {
            // Unchecking raises Unchecked rather than Checked, so clearing the other tabs does not
            // re-enter this method, and the tabs behave as a single-choice group.
            foreach (var child in TabHeadersPanel.Children)
            {
                var tab = child as ToggleButton;
                if (tab != null && tab != selectedTab)
                {
                    tab.IsChecked = false;
                }
            }

            _selectedTab = selectedTab;
            var url = selectedTab.Tag as string;
            // A tab with no URL still becomes selected, but the page already in the view stays.
            if (!string.IsNullOrEmpty(url))
            {
                NavigateToUrl(url);
            }
        }

        private async void NavigateToUrl(string url)
        {
            try
            {
                // The flag is set before the await, so the navigation started by assigning Source
                // finds it. Any exception, such as one from a malformed URL, is swallowed, and the
                // tab stays selected without loading.
                _isTabNavigation = true;
                bool webInitResult = await webView.InitializeAsync();
                if (!webInitResult) return;
                webView.Source = new Uri(url);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The first navigation after a tab switch, and any server redirect of an allowed
        /// navigation, records its path as the results path; later navigations to that same path
        /// stay in place (e.g. a new query on the same results page), all others are cancelled and
        /// opened in the system browser. If the path was never recorded, every later navigation leaves.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (_isTabNavigation || e.IsRedirected)
            {
                _isTabNavigation = false;
                // If e.Uri fails to parse, the path recorded earlier is kept.
                try { _searchBasePath = new Uri(e.Uri).AbsolutePath; }
                catch { }
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(_searchBasePath) && new Uri(e.Uri).AbsolutePath == _searchBasePath)
                    return;
            }
            catch { }
            // An unparseable URI also lands here, and OpenInDefaultBrowser then drops it through
            // its own TryCreate check.
            e.Cancel = true;
            OpenInDefaultBrowser(e.Uri);
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Setting Handled without supplying a NewWindow stops WebView2 from opening its own
            // popup, so the target goes to the system browser instead.
            e.Handled = true;
            OpenInDefaultBrowser(e.Uri);
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The injected script posts each outbound URL as a plain string.
            string url = e.TryGetWebMessageAsString();
            if (!string.IsNullOrEmpty(url))
                OpenInDefaultBrowser(url);
        }

        private void OpenInDefaultBrowser(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            Uri uri;
            // Only absolute http or https URLs pass this check; for example, "mailto:a" is
            // dropped. UseShellExecute hands the URL to the system's registered browser, and
            // launch failures are swallowed.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Hands control back to the overlay's search command, and does nothing after Unloaded
            // has cleared the reference.
            _overlayPage?.RunCommand("search", null);
        }
    }
}
