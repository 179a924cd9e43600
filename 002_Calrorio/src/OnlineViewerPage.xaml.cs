/*
 * Hosts a Windows Forms web browser inside a WPF page and watches every navigation it starts. Each
 * target URL is echoed into the address box and tested as a YouTube link. If it is one, the load
 * is cancelled and the link is handed to the compose page passed in at construction, or, when
 * there is none, to the main window as a command. Navigate loads pages on request and can append
 * the saved user ID and password; the Go button feeds the typed address to it.
 */
using EmailLibrary;
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for OnlineViewerPage.xaml
    /// </summary>

    public partial class OnlineViewerPage : Page
    {
        /// <summary>
        /// When null, YouTube links go to the main window instead of a compose page.
        /// </summary>
        public ComposePackagePage PackagePage;

        public OnlineViewerPage(ComposePackagePage packagepage)
        {
            PackagePage = packagepage;
            Init();
        }

        public OnlineViewerPage()
        {
            Init();
        }

        private void Init()
        {
            InitializeComponent();
            // Event hookup sits here so that both constructors get it after the controls exist.
            webBrowser.Navigating += webBrowser_Navigating;
            webBrowser.Navigated += webBrowser_Navigated;
        }

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
        }

        private void webBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string URL = e.Url.ToString();
            txtURL.Text = URL;

            // Cancelling keeps the browser from loading a YouTube page that has already been
            // handed off elsewhere.
            e.Cancel = ProcessYouTubeURL(URL);
        }


        private bool ProcessYouTubeURL(string strURL)
        {
            // The link counts as YouTube only when the extractor finds a video ID.
            TelmeTo.SSYoutubeExtractor t = new TelmeTo.SSYoutubeExtractor(strURL, null);

            if (t.YouTubeVideoID != null)
            {
                if (PackagePage == null)
                {
                    App.MainAppWindow.RunCommand("newyoutubeveam", t.YouTubePageURL);
                }
                else
                {
                    PackagePage.AttachYouTube(strURL);
                }
                return (true);
            }
            return (false);
        }

        private void OnlineViewerPage_NavigateComplete2(Object pDisp, ref Object URL)
        {
        }

        /// <summary>
        /// Opens a requested new window's URL in this browser and cancels the separate window.
        /// </summary>
        private void MainWindow_NewWindow3(ref Object ppDisp, ref bool Cancel, uint dwFlags, String bstrUrlContext, String bstrUrl)
        {
            webBrowser.Navigate(bstrUrl);
            Cancel = true;
        }

        public void Navigate(string strURL, bool bAddCredentials = false)
        {
            if (bAddCredentials == true)
            {
                // Assumes strURL already ends with a query parameter that takes the user ID, e.g.
                // "...?u=" becomes "...?u=ID&hp=PASSWORD", with both values escaped.
                strURL = strURL + Uri.EscapeDataString(App.CurrentUserID) + "&hp=" + Uri.EscapeDataString(App.SavedPassword);
            }

            // Skips a repeat request for the page already shown, so it is not reloaded.
            if (webBrowser.Url != null && webBrowser.Url.ToString() == strURL)
            {
                return;
            }

            webBrowser.Navigate(strURL);
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            string test = e.ToString();
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            return;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Pivot_TextBlockClick(PackagesPivotSelector sender, string strCommand)
        {
            // Hides the viewer before the command reaches the folder page's pivot handler.
            App.MainAppWindow.OnlineViewerWindow.SlideUpAndHide(true);

            App.FoldersPage.InFolderPage.PivotSelector_TextBlockClick(sender, strCommand);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Go_Click(object sender, RoutedEventArgs e)
        {
            Navigate(txtURL.Text, false);
        }

    }
}
