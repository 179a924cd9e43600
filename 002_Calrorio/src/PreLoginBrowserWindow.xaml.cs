using System;
using System.Windows;

namespace Calrorio
{
    /// <summary>
    /// Window for pre-login pages using WebView2
    /// </summary>
    public partial class PreLoginBrowserWindow : Window
    {
        public string CurrentUrl { get; private set; }

        public PreLoginBrowserWindow()
        {
            InitializeComponent();
            this.Loaded += PreLoginBrowserWindow_Loaded;
        }

        /// <summary>
        /// async void: exceptions are caught here because nothing awaits this handler.
        /// </summary>
        private async void PreLoginBrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize WebView2
            try
            {
                // A separate profile folder keeps pre-login browsing data apart from other
                // WebView2 instances.
                var userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren", "WebView2_PreLogin");

                var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await webView.EnsureCoreWebView2Async(env);

                // Subscribe to title changes to update window title
                webView.CoreWebView2.DocumentTitleChanged += (s, args) =>
                {
                    // An empty title falls back to "Mitaren", e.g. "Home" becomes "Home -
                    // Mitaren".
                    var docTitle = webView.CoreWebView2.DocumentTitle;
                    Title = string.IsNullOrEmpty(docTitle) ? "Mitaren" : $"{docTitle} - Mitaren";
                };

                // Navigate to the initial URL
                if (!string.IsNullOrEmpty(CurrentUrl))
                {
                    webView.CoreWebView2.Navigate(CurrentUrl);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PreLoginBrowserWindow: WebView2 init error: {ex.Message}");
            }
        }

        /// <summary>
        /// Navigate to a URL directly
        /// </summary>
        public void Navigate(string url)
        {
            CurrentUrl = url;
            // Before initialization only the URL is stored; the Loaded handler navigates to it.
            if (webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.Navigate(url);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Dispose WebView2 cleanly
            try
            {
                // Dispose errors are swallowed so base.OnClosed still runs.
                webView.Dispose();
            }
            catch { }

            base.OnClosed(e);
        }
    }
}
