/*
 * Hosts an embedded web browser inside a WPF page and relays its activity to the host through
 * events. A JavascriptManager is set as the browser's scripting object, and script calls, document
 * mouse events and navigations surface as BrowserAction or Navigating events. Navigate hides the
 * browser's host border until the document completes, failed navigations are replaced by an
 * offline notice, and pop-up requests open in a new overlaid browser window or are redirected into
 * this browser. Close_Click closes the owning window and disposes the browser control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Navigation;

namespace EllaFen
{
    public partial class BrowserPage : Page
    {
        /// <summary>
        /// Set only by the window-taking constructor; Close_Click closes it when present.
        /// </summary>
        Window PageWindow;

        public delegate void ActionHandler(BrowserPage page, string strAction, object param);
        public event ActionHandler BrowserAction;

        public delegate void NavigatingHandler(BrowserPage page, WebBrowserNavigatingEventArgs e);
        public event NavigatingHandler Navigating;

        JavascriptManager m_ScriptManager;

        public BrowserPage(Window window)
        {
            PageWindow = window;
            Init();
        }

        public BrowserPage()
        {
            Init();            
        }

        void Init()
        {
            InitializeComponent();
            // Assigning this object as ObjectForScripting makes it reachable from page script as
            // window.external.
            m_ScriptManager = new JavascriptManager(this);
            webBrowser.ObjectForScripting = m_ScriptManager;
            webBrowser.NavigateError += BrowserPage_NavigateError;
            webBrowser.NewWindow2 += OnlineViewerPage_NewWindow2;
            webBrowser.NewWindow3 += MainWindow_NewWindow3;
            webBrowser.NavigateComplete2 += OnlineViewerPage_NavigateComplete2;
            // Each completed document re-shows the border hidden by Navigate and attaches fresh
            // mouse handlers to the then-current Document.
            webBrowser.DocumentCompleted += (s, e) =>
            {
                FormHostBorder.Visibility = Visibility.Visible;
                webBrowser.Document.MouseDown += (o, a) => webBrowser_MouseEvent("MouseDown", o, a);
                webBrowser.Document.MouseMove += (o, a) => webBrowser_MouseEvent("MouseMove", o, a);
            };
        }
        
        // Cancels the failed navigation and shows an offline notice in its place.
        private void BrowserPage_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            // Cancelling stops the control's own error page so the notice written to DocumentText
            // below is shown instead.
            Cancel = true;

            TelmeTo.HtmlThemeInfo theme = TelmeTo.HtmlThemeInfo.Current;
            // The body style starts with the current theme's style string, followed by fixed
            // layout rules.
            string strHTML = "<html><body style='" + theme.GetBodyStyle() + "overflow:hidden;border:0;text-align:center;'><br><br><br><br><br>";
            strHTML += "<h2>you must be online to view this</h2>";
            strHTML += "<img src='../../../images/avatar.jpg'/>";
            strHTML += "<h3>please check your internet connection</h3>";
            strHTML += "<h4>navigation error: " + GetStatusCodeText(StatusCode) + "</h4>";
            strHTML += "</center></body></html>";

            webBrowser.DocumentText = strHTML;
            webBrowser.Focus();
            // Ctrl+0 is sent to the focused browser, the usual key for resetting zoom to 100%.
            System.Windows.Forms.SendKeys.SendWait("^0");
        }

        private string GetStatusCodeText(object StatusCode)
        {
            // Shows the raw status value as text; a null StatusCode throws here.
            return StatusCode.ToString();
        }

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
        }

        private void webBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // Each navigation, repeated URLs included, is inserted at the top and selected, so the
            // list runs newest first and can hold duplicates.
            string strURL = e.Url.ToString();
            URLList.Items.Insert(0, strURL);
            URLList.SelectedIndex = 0;

            if (this.Navigating != null)
                Navigating(this, e);
        }

        /// <summary>
        /// Write-only: it fills the address box without navigating; Go_Click navigates to whatever
        /// the box holds.
        /// </summary>
        public string PagetoAttach
        {
            set { txtURL.Text = value; }
        }

        private bool ProcessYouTubeURL(string strURL)
        {
            return false;
        }

        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public object BrowserActiveXInstance
        {
            get
            {
                return webBrowser.ActiveXInstance;
            }
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// The pop-up gets its own browser window overlaid on this page's window, plus a default
        /// overlay window on top; handing back its ActiveX instance through ppDisp makes the new
        /// content load in that window.
        /// </summary>
        private void OnlineViewerPage_NewWindow2(ref object ppDisp, ref bool Cancel)
        {
            BrowserPageWindow newWindow = new BrowserPageWindow();
            Window ownerWindow = Window.GetWindow(this);
            newWindow.SetWindowToOverlay(ownerWindow);

            DefaultBrowserOverlayWindow overlayWindow = new DefaultBrowserOverlayWindow();
            overlayWindow.SetWindowToOverlay(newWindow);

            ppDisp = newWindow.BrowserActiveXInstance;
            newWindow.Show();
        }

        private void OnlineViewerPage_NavigateComplete2(object pDisp, ref object URL)
        {
        }

        /// <summary>
        /// The requested URL is loaded in this browser and the separate window is cancelled.
        /// </summary>
        private void MainWindow_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            webBrowser.Navigate(bstrUrl);
            Cancel = true;
        }

        public void Navigate(string strURL, bool bAddCredentials = false)
        {
            if (webBrowser.Url != null && webBrowser.Url.ToString() == strURL)
                return;

            // The host stays hidden until DocumentCompleted shows it again.
            FormHostBorder.Visibility = Visibility.Hidden;
            webBrowser.Navigate(strURL);
        }


        private void Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
        }       

        public void Close_Click(object sender, RoutedEventArgs e)
        {
            if (PageWindow != null)
                PageWindow.Close();

            // After disposal this page's browser is unusable; NavigateToBlankPage guards with
            // IsDisposed, but other methods do not.
            webBrowser.Dispose();
        }

        private void Go_Click(object sender, RoutedEventArgs e)
        {
            Navigate(txtURL.Text);
        }

        public void NavigateToBlankPage()
        {
            try
            {
                // Makes a call after Close_Click a no-op instead of touching the disposed control.
                if (webBrowser != null && !webBrowser.IsDisposed)
                {
                    try
                    {
                        webBrowser.Url = new Uri("about:blank");
                    }
                    catch (Exception ex)
                    {
                        MitarenBrowserLog.LogEntry($"Error navigating to blank page: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry($"Error in NavigateToBlankPage: {ex.Message}");
            }
        }

        /// <summary>
        /// Forwards an event name and parameter to BrowserAction subscribers; with none attached it
        /// only beeps.
        /// </summary>
        public void MethodToCallFromScript(string strEvent, string strParam)
        {
            if (BrowserAction != null)
                BrowserAction(this, strEvent, strParam);
            else
                Console.Beep();
        }

        public void StopVideo()
        {
            try
            {
                // Calls the page's StopVideo then ClearVideo functions; a null Document or a
                // missing function raises an exception that is caught and dropped.
                webBrowser.Document.InvokeScript("StopVideo");
                webBrowser.Document.InvokeScript("ClearVideo");
            }
            catch (Exception ex)
            { }
        }

        public void PlayYoutubeVideo(string strYoutubeID, bool bFirstTime = false)
        {
            // For an id "abc" this resolves the template path for
            // "youtubeplayertemplate.aspx?videoid=abc".
            string strURL = YoutubeURLParser.GetHTMLTemplatePath("youtubeplayertemplate.aspx?videoid=" + strYoutubeID);            

            if (bFirstTime)
            {
                webBrowser.Navigate(new Uri(strURL));
            }
            else
            {
                try
                {
                    // Later calls reuse the loaded player page; if the call fails, such as when
                    // the template is not loaded, the full template URL is loaded instead.
                    webBrowser.Document.InvokeScript("PlayVideo", new object[] { strYoutubeID });
                }
                catch (Exception ex)
                {
                    webBrowser.Navigate(new Uri(strURL));
                }
            }

            this.Focus();
        }

        /// <summary>
        /// Document mouse events reach the host with an empty parameter; with no subscribers
        /// nothing happens, unlike the beep in MethodToCallFromScript.
        /// </summary>
        private void webBrowser_MouseEvent(string strEvent, object sender, HtmlElementEventArgs e)
        {
            if (BrowserAction != null)
                BrowserAction(this, strEvent, string.Empty);
        }
    }
}
