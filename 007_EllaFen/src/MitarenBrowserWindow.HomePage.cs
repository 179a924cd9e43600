/*
 * Builds a self-contained HTML start page from the current theme colours, routes the Home, Stop
 * and directory actions to the "recommended" command, and opens the current address in the
 * system's default handler. The window also serves as host for two tab systems. The
 * `ITabManagerHost` members forward to existing window methods. The `ITabHost` callbacks keep the
 * shared `Pages` collection, the frame and the tab list in step as tabs are activated, created,
 * closed or pinned.
 */
using Microsoft.Web.WebView2.Core;
using TreeView = System.Windows.Controls.TreeView;
using Microsoft.Win32;
using TelmeTo;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using DrawingColor = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using ThreadingTimer = System.Threading.Timer;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, TabbedBrowser.ITabHost
    {
        /// <summary>
        /// Produces the full page as one string. Theme colours are read when this runs, so the
        /// result reflects the theme at call time and must be regenerated to pick up a later theme
        /// change. Everything else is fixed markup, inline CSS and an inline script, so the page
        /// needs no external files.
        /// </summary>
        public static string GenerateHomePage()
        {
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset='UTF-8'>");
            sb.AppendLine("    <meta name='viewport' content='width=device-width, initial-scale=1.0'>");
            sb.AppendLine("    <title>Mitaren Browser</title>");
            
            // Generate theme-based CSS
            var theme = HtmlThemeInfo.Current;
            sb.AppendLine("    <style>");
            sb.AppendLine("        * { margin: 0; padding: 0; box-sizing: border-box; }");
            sb.AppendLine("        body { ");
            sb.AppendLine("            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Oxygen, Ubuntu, Cantarell, sans-serif;");
            // The accent colour sits at the centre and blends into the background colour by 40% of
            // the ellipse radius. Past that point the body is solid background colour.
            sb.AppendLine("            background: radial-gradient(ellipse at center, " + theme.AccentColor + " 0%, " + theme.BackgroundColor + " 40%);");
            sb.AppendLine("            color: " + theme.TextColor + ";");
            sb.AppendLine("            display: flex;");
            sb.AppendLine("            align-items: center;");
            sb.AppendLine("            justify-content: center;");
            sb.AppendLine("            min-height: 100vh;");
            // Flex centring with a 100vh minimum height keeps the block in the middle of the
            // viewport. Hidden overflow means content taller or wider than the window is clipped
            // rather than scrollable.
            sb.AppendLine("            overflow: hidden;");
            sb.AppendLine("        }");
            sb.AppendLine("        .container { text-align: center; }");
            sb.AppendLine("        .logo {");
            sb.AppendLine("            width: 400px;");
            sb.AppendLine("            height: auto;");
            sb.AppendLine("            margin-bottom: 60px;");
            // This glow uses a fixed blue, as does the clock's text shadow, so neither follows the
            // theme colours.
            sb.AppendLine("            filter: drop-shadow(0 0 20px rgba(26, 77, 153, 0.6));");
            sb.AppendLine("        }");
            sb.AppendLine("        .welcome-text {");
            sb.AppendLine("            font-size: 2.5em;");
            sb.AppendLine("            font-weight: 300;");
            sb.AppendLine("            margin-bottom: 60px;");
            // The gradient runs from accent to link colour and is clipped to the glyphs. The text
            // fill is made transparent so the gradient shows through. The prefixed and unprefixed
            // clip lines are both set so either form is honoured.
            sb.AppendLine("            background: linear-gradient(135deg, " + theme.AccentColor + " 0%, " + theme.LinkColor + " 100%);");
            sb.AppendLine("            -webkit-background-clip: text;");
            sb.AppendLine("            -webkit-text-fill-color: transparent;");
            sb.AppendLine("            background-clip: text;");
            sb.AppendLine("        }");
            sb.AppendLine("        .time-display {");
            sb.AppendLine("            font-size: 6em;");
            sb.AppendLine("            font-weight: 300;");
            sb.AppendLine("            margin-bottom: 20px;");
            sb.AppendLine("            letter-spacing: 0.05em;");
            sb.AppendLine("            text-shadow: 0 0 20px rgba(26, 77, 153, 0.5);");
            sb.AppendLine("        }");
            sb.AppendLine("        .date-display {");
            sb.AppendLine("            font-size: 1.5em;");
            sb.AppendLine("            opacity: 0.7;");
            sb.AppendLine("            font-weight: 300;");
            sb.AppendLine("        }");
            sb.AppendLine("    </style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("    <div class='container'>");
            // With a 626×131 viewBox, a 400px width and auto height, the logo scales by about
            // 0.639. That makes it roughly 84px tall, with the aspect ratio kept.
            sb.AppendLine("        <svg class='logo' viewBox='0 0 626 131' xmlns='http://www.w3.org/2000/svg'>");
            // Every path inherits this group's white fill at 0.9 opacity. The logo stays white
            // regardless of theme.
            sb.AppendLine("            <g fill='white' opacity='0.9'>");
            sb.AppendLine("                <!-- Lighthouse icon -->");
            sb.AppendLine("                <path d='M43.7185,86.0321 43.0492,74.1028 13.1159,83.4961 12.4212,95.8495z'/>");
            sb.AppendLine("                <path d='M14.4179,60.2972 13.7739,71.7879 42.4152,62.8012 41.7925,51.7079z'/>");
            sb.AppendLine("                <path d='M11.7641,107.558 10.6668,127.11 46.0241,127.11 44.3535,97.3342z'/>");
            sb.AppendLine("                <path d='M41.1573,40.4065 40.1507,22.4572 16.5413,22.4572 15.0747,48.5892z'/>");
            sb.AppendLine("                <path d='M38.9179,11.1773 38.2899,0 18.4005,0 17.7739,11.1773z'/>");
            sb.AppendLine("                <!-- V -->");
            sb.AppendLine("                <path d='M124.242,46.7261 98.282,113.287 86.5673,113.287 60.4753,46.7261 71.3913,46.7261 92.426,102.639 113.325,46.7261z'/>");
            sb.AppendLine("                <!-- e -->");
            sb.AppendLine("                <path d='M161.65,54.7139c-6.124,0-11.271,1.909-15.442,5.724-3.906,3.64-6.304,8.387-7.189,14.245h45.263c-0.888-5.859-3.284-10.605-7.19-14.245-4.172-3.815-9.318-5.724-15.442-5.724zM162.45,105.301c8.961,0,15.394-3.727,19.302-11.183h10.916c-2.309,6.037-5.97,10.917-10.984,14.644-5.013,3.729-11.47,5.591-19.368,5.591-10.029,0-18.194-3.328-24.494-9.984-6.124-6.478-9.187-14.598-9.187-24.363c0-9.848,2.929-17.971,8.787-24.36,6.21-6.656,14.288-9.986,24.228-9.986,9.938,0,18.016,3.33,24.229,9.986,5.856,6.389,8.787,14.512,8.787,24.36v4h-55.779c0.708,6.123,3.148,11.183,7.321,15.177,4.259,4.084,9.672,6.123,16.242,6.123z'/>");
            sb.AppendLine("                <!-- a -->");
            sb.AppendLine("                <path d='M236.331,105.3c7.189,0,12.866-2.484,17.04-7.456,3.993-4.703,5.99-10.648,5.99-17.839,0-7.187-1.997-13.132-5.99-17.837-4.174-4.97-9.851-7.455-17.04-7.455-7.1,0-12.868,2.485-17.306,7.455-4.172,4.705-6.257,10.65-6.257,17.837,0,7.191,2.085,13.136,6.257,17.839,4.438,4.972,10.206,7.456,17.306,7.456zM258.829,102.639c-5.325,7.809-13.269,11.713-23.829,11.713-9.585,0-17.396-3.328-23.429-9.984-5.859-6.565-8.787-14.688-8.787-24.363,0-9.672,2.928-17.792,8.787-24.36,6.033-6.656,14.065-9.984,24.094-9.984,10.028,0,17.75,3.95,23.164,11.848v-10.784h9.984v66.562h-9.984V102.639z'/>");
            sb.AppendLine("                <!-- m -->");
            sb.AppendLine("                <path d='M296.101,56.8433c4.438-7.455,11.184-11.183,20.236-11.183,4.436,0,8.54,1.177,12.314,3.528,3.77,2.352,6.722,5.657,8.853,9.918,3.015-5.592,7.721-9.585,14.111-11.983,2.572-0.974,5.478-1.463,8.72-1.463,3.238,0,6.344,0.645,9.318,1.93,2.972,1.288,5.612,3.128,7.92,5.526,4.97,5.324,7.455,11.98,7.455,19.968v40.202h-9.984V73.35c0-5.5-1.553-10.027-4.659-13.577-3.108-3.372-7.056-5.059-11.848-5.059-5.058,0-9.276,1.643-12.646,4.926-3.551,3.373-5.326,7.987-5.326,13.845v39.802h-9.985V73.35c0-5.5-1.553-10.027-4.659-13.577-3.108-3.372-7.056-5.059-11.848-5.059-5.057,0-9.274,1.643-12.646,4.926-3.551,3.373-5.326,7.987-5.326,13.845v39.802h-9.982V46.726h9.982V56.8433z'/>");
            sb.AppendLine("                <!-- c -->");
            sb.AppendLine("                <path d='M448.983,103.678c0.448,0.565,0.929,1.153,1.433,1.771,0.508,0.62,1.042,1.21,1.603,1.77-2.925,2.251-6.153,4.022-9.696,5.311-3.539,1.293-7.277,1.943-11.211,1.943-4.612,0-8.912-0.874-12.901-2.615-3.991-1.743-7.448-4.076-10.369-7-2.926-2.923-5.258-6.377-7.998-10.371-1.745-3.987-2.613-8.288-2.613-12.897,0-4.495,0.868-8.77,2.613-14.816,1.74-4.045,4.072-7.529,6.998-10.455,2.921-2.924,6.378-5.253,10.369-6.998,3.989-1.741,8.289-2.615,12.901-2.615,4.047,0,7.84,0.651,11.382,1.941,3.541,1.292,6.714,3.064,9.525,5.312-0.561,0.564-1.095,1.152-1.603,1.771-0.504,0.619-0.985,1.208-1.433,1.769-2.472-1.911-5.227-3.428-8.26-4.553-3.035-1.124-6.241-1.687-9.611-1.687-3.938,0-7.618,0.734-11.045,2.192-3.432,1.463-6.408,3.487-8.937,6.071-2.53,2.588-4.528,5.593-5.986,9.022-1.462,3.431-2.193,7.109-2.193,11.046,0,3.935,0.731,7.617,2.193,11.044,1.458,3.429,3.456,6.408,5.986,8.937,2.529,2.528,5.505,4.526,8.937,5.987,3.427,1.461,7.107,2.191,11.045,2.191,3.482,0,6.716-0.532,9.694-1.602,2.978-1.065,5.705-2.554,8.177-4.469z'/>");
            sb.AppendLine("                <!-- a -->");
            sb.AppendLine("                <path d='M465.174,81.5895c0,3.935,0.73,7.617,2.192,11.044,1.458,3.429,3.452,6.409,5.987,8.937,2.528,2.529,5.504,4.526,8.936,5.988,3.425,1.46,7.108,2.189,11.043,2.189,3.934,0,7.642-0.729,11.13-2.189,3.482-1.462,6.518-3.459,9.106-5.988,2.584-2.528,4.608-5.508,6.072-8.937,1.457-3.427,2.19-7.109,2.19-11.044,0-3.935-0.733-7.615-2.19-11.044-1.464-3.429-3.488-6.436-6.072-9.023-2.588-2.585-5.624-4.608-9.106-6.072-3.488-1.457-7.196-2.192-11.13-2.192-3.935,0-7.618,0.735-11.043,2.192-3.432,1.464-6.408,3.487-8.936,6.072-2.535,2.587-4.529,5.594-5.987,9.023-1.462,3.429-2.192,7.109-2.192,11.044zM460.452,81.5895c0-4.495,0.844-8.737,2.528-12.732,1.686-3.99,4.02-7.476,6.998-10.454,2.976-2.979,6.461-5.338,10.452-7.082,3.99-1.741,8.29-2.615,12.9-2.615,3.37,0,6.578,0.48,9.612,1.435,3.036,0.953,5.817,2.276,8.346,3.961,2.528,1.685,4.722,3.655,6.576,5.903,1.856,2.249,3.288,4.61,4.302,7.081,0-2.808,0.054-5.62,0.168-8.431,0.11-2.809,0.28-5.54,0.505-8.465h3.543v63.233h-4.216v-8.432-8.765c-1.915,5.057-5.424,9.357-10.539,12.896-5.119,3.541-11.212,5.369-18.297,5.484-4.61,0-8.91-0.872-12.9-2.615-3.991-1.741-7.476-4.074-10.452-7-2.98-2.921-5.314-6.377-7-10.369-1.684-3.987-2.528-8.289-2.528-12.898z'/>");
            sb.AppendLine("                <!-- s -->");
            sb.AppendLine("                <path d='M574.779,56.4645c-0.452,0.563-0.924,1.124-1.431,1.687-0.508,0.564-0.987,1.123-1.435,1.685-1.574-1.912-3.737-3.399-6.493-4.471-2.756-1.065-5.367-1.599-7.84-1.599-1.348,0-2.781,0.225-4.299,0.673-1.517,0.451-2.896,1.125-4.132,2.024-1.236,0.9-2.274,2.136-3.12,3.709-0.842,1.576-1.264,3.429-1.264,5.565,0,2.925,0.812,5.171,2.446,6.744,1.628,1.575,3.652,2.867,6.07,3.878,2.416,1.011,5.03,1.913,7.841,2.7,2.809,0.787,5.422,1.828,7.841,3.12,2.414,1.292,4.41,2.979,5.986,5.058,1.572,2.081,2.359,4.975,2.359,8.685,0,2.023-0.367,4.13-1.096,6.32-0.731,2.194-1.911,4.216-3.539,6.074-1.63,1.853-3.71,3.372-6.238,4.552-2.531,1.18-5.595,1.77-9.192,1.77-3.15,0-6.575-0.59-10.286-1.77-3.708-1.18-6.746-3.23-9.106-6.154,0.562-0.562,1.097-1.097,1.602-1.605,0.507-0.505,1.038-1.036,1.603-1.599,0.784,1.011,1.855,1.912,3.201,2.696,1.35,0.788,2.784,1.463,4.304,2.026,1.516,0.562,3.087,1.01,4.72,1.349,1.63,0.336,3.175,0.505,4.636,0.505,1.348,0,2.867-0.278,4.554-0.844,1.685-0.562,3.288-1.404,4.804-2.528,1.518-1.122,2.781-2.529,3.794-4.217,1.011-1.687,1.518-3.711,1.518-6.068,0-3.147-0.786-5.592-2.36-7.336-1.575-1.743-3.571-3.147-5.984-4.216-2.42-1.065-5.036-1.967-7.843-2.696-2.811-0.732-5.425-1.659-7.839-2.784-2.42-1.123-4.444-2.67-6.07-4.638-1.634-1.964-2.448-4.748-2.448-8.348,0-2.808,0.534-5.28,1.601-7.418,1.069-2.135,2.447-3.933,4.133-5.396,1.686-1.46,3.599-2.555,5.735-3.289,2.132-0.729,4.213-1.095,6.237-1.095,2.362,0,5.198,0.535,8.515,1.601,3.316,1.071,6.156,2.952,8.515,5.649z'/>");
            sb.AppendLine("                <!-- t -->");
            sb.AppendLine("                <path d='M601.131,14.1708h4.552v36.729h20.574v4.551h-20.574v57.838h-4.552V55.4508h-14.838v-4.5507h14.838V14.1708z'/>");
            sb.AppendLine("            </g>");
            sb.AppendLine("        </svg>");
            sb.AppendLine("        <div class='welcome-text'>Welcome to Your Browser</div>");
            // These placeholders are visible only until the script below runs, which overwrites
            // both elements on its first call.
            sb.AppendLine("        <div class='time-display' id='time'>00:00:00</div>");
            sb.AppendLine("        <div class='date-display' id='date'>Loading...</div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("    <script>");
            // Uses the viewer's local clock. Each part is zero-padded to two digits, so 9:05:03
            // renders as "09:05:03".
            sb.AppendLine("        function updateTime() {");
            sb.AppendLine("            const now = new Date();");
            sb.AppendLine("            const hours = String(now.getHours()).padStart(2, '0');");
            sb.AppendLine("            const minutes = String(now.getMinutes()).padStart(2, '0');");
            sb.AppendLine("            const seconds = String(now.getSeconds()).padStart(2, '0');");
            sb.AppendLine("            document.getElementById('time').textContent = hours + ':' + minutes + ':' + seconds;");
            sb.AppendLine("            ");
            sb.AppendLine("            const options = { weekday: 'long', year: 'numeric', month: 'long', day: 'numeric' };");
            // Passing undefined as the locale uses the browser's default locale. The options give
            // a long weekday and month name plus numeric day and year.
            sb.AppendLine("            document.getElementById('date').textContent = now.toLocaleDateString(undefined, options);");
            sb.AppendLine("        }");
            // Called once immediately so the placeholders are replaced at load, then every 1000
            // ms. The interval is not aligned to second boundaries, so the shown seconds can trail
            // the real clock by up to almost a second.
            sb.AppendLine("        updateTime();");
            sb.AppendLine("        setInterval(updateTime, 1000);");
            sb.AppendLine("    </script>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            // Each line ends with the newline that `AppendLine` appends, so the string is
            // multi-line HTML ready to hand to a web view as markup.
            return sb.ToString();
        }

        /// <summary>
        /// Navigate to the Home page by showing the directory view.
        /// </summary>
        public void NavigateHome()
        {
            // Home does not use `GenerateHomePage` here. It logs and then delegates entirely to
            // the directory view.
            MitarenLogger.LogEvent("=== NavigateHome: CALLED - redirecting to ShowDirectory ===");
            ShowDirectory();
        }

        /// <summary>
        /// Display the directory view by running the "recommended" command.
        /// </summary>
        public void ShowDirectory()
        {
            MitarenLogger.LogEvent("=== ShowDirectory: CALLED ===");
            // The directory view is one of the named commands dispatched through `RunCommand`,
            // here with no second argument.
            RunCommand("recommended", null);
        }

        /// <summary>
        /// Stop is routed to the same directory view as Home. In this method it makes no call on
        /// the current web view.
        /// </summary>
        public void Stop()
        {
            ShowDirectory();
        }

        private void btnDefaultBrowser_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional chain gives null when there is no current web view or it has no
            // source. That case falls through to the information message instead of throwing.
            string url = CurrentWebView?.Source?.ToString();

            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // `UseShellExecute` must be true so the operating system resolves the URL
                    // through its registered handler. Without it, the URL would be treated as an
                    // executable file name and the start would fail.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    // Any failure to launch is caught and shown to the user, so the window keeps
                    // running.
                    MessageBox.Show($"Failed to open the URL in the default browser: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("No valid URL to open.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #region ITabManagerHost implementation

        /// <summary>
        /// These explicit interface members are reachable only through an `ITabManagerHost`
        /// reference. Each one forwards to an existing window member, so the window's own public
        /// surface is unchanged.
        /// </summary>
        System.Windows.Controls.Frame ITabManagerHost.BrowserFrame => BrowserFrame;

        void ITabManagerHost.RefreshTabsList() => UpdateTabsList();
        /// <summary>
        /// When `ToolBarOverlay` is null, the toolbar calls are silently skipped rather than
        /// throwing.
        /// </summary>
        void ITabManagerHost.SetToolbarUrl(string url) => ToolBarOverlay?.SetUrl(url);
        void ITabManagerHost.ShowToolbarWebViewButtons() => ToolBarOverlay?.ShowWebViewButtons();
        void ITabManagerHost.ShowLoadingOverlay(string title, string url) => ShowTabLoadingPage(title, url);
        void ITabManagerHost.HideLoadingOverlay() => HideTabLoadingPage();
        void ITabManagerHost.ShrinkPanels() => ShrinkPanels();
        void ITabManagerHost.ShowHomePage() => ShowHomePage();
        /// <summary>
        /// The tab manager's search request is served by the same command dispatcher as the
        /// directory view, using the "search" command.
        /// </summary>
        void ITabManagerHost.ShowSearchOverlay() => RunCommand("search", null);
        void ITabManagerHost.UpdateTabSetUI() => UpdateTabSetUI();
        /// <summary>
        /// The tab manager always gets `SyncUrlBar` with false. Callers needing the other argument
        /// must call the window method directly.
        /// </summary>
        void ITabManagerHost.SyncUrlBar() => SyncUrlBar(false);
        void ITabManagerHost.ShowBackgroundBorder(bool show) => ShowBackgroundBorder(show);
        void ITabManagerHost.UpdateCompactTabButtonVisibility() => UpdateCompactTabButtonVisibility();
        void ITabManagerHost.ShowTab(WebPageData pageData) => ShowTab(pageData);

        #endregion

        #region ITabHost implementation

        /// <summary>
        /// A null tab clears the active tab and leaves the frame showing whatever it had.
        /// </summary>
        void TabbedBrowser.ITabHost.OnActiveTabChanged(TabbedBrowser.BrowserTab tab)
        {
            if (tab == null)
            {
                SetActiveTab(null);
                return;
            }

            // Lazy: create the page on demand if it hasn't been materialised yet
            var page = tab.EnsureBrowserPage();
            // A tab with a browser page becomes the active tab before the frame navigates to it. A
            // tab without one falls back to its `ContentPage`, which is navigated to without
            // changing the active tab. If both are null, nothing happens.
            if (page != null)
            {
                SetActiveTab(page);
                BrowserFrame.Navigate(page);
            }
            else if (tab.ContentPage != null)
            {
                BrowserFrame.Navigate(tab.ContentPage);
            }
        }

        void TabbedBrowser.ITabHost.OnTabCreated(TabbedBrowser.BrowserTab tab)
        {
            // Only tabs that already have a browser page are registered, and only when `Pages`
            // exists. Entries are keyed by the tab's URL and title.
            if (tab?.BrowserPage != null && Pages != null)
            {
                Pages.AddOrUpdateEntry(tab.Url, tab.Title, tab.BrowserPage);
                // The cached collections are refreshed after the add and before the tab list is
                // rebuilt, so the list reflects the new entry.
                Pages.RefreshCachedCollections();
                UpdateTabsList();
            }
        }

        void TabbedBrowser.ITabHost.OnTabClosing(TabbedBrowser.BrowserTab tab)
        {
            // The page is removed only when the tab carries page data. The compact tab button's
            // visibility is recomputed on every close, even when nothing was removed.
            if (tab?.PageData != null && Pages != null)
                Pages.RemovePage(tab.PageData);
            UpdateCompactTabButtonVisibility();
        }

        void TabbedBrowser.ITabHost.OnTabPinChanged(TabbedBrowser.BrowserTab tab)
        {
            if (tab?.PageData != null)
            {
                // Pin state and order are copied from the tab to its page data. The cached
                // collections are refreshed and then saved, so the persisted state includes the
                // new order. If `Pages` is null, the page data is still updated but nothing is
                // saved.
                tab.PageData.IsPinned = tab.IsPinned;
                tab.PageData.PinnedOrder = tab.PinnedOrder;
                Pages?.RefreshCachedCollections();
                Pages?.Save();
            }
        }

        void TabbedBrowser.ITabHost.OnAllTabsClosed()
        {
            // When the last tab closes, the home page is shown so the frame is not left on a
            // closed tab.
            ShowHomePage();
        }

        #endregion
    }
}
