/*
 * Hosts a WebView2 browser for a web login and reads the URL at the start of each navigation to
 * decide success or failure. Logon and Logoff navigate to _url only when AllowFacebookLogon is
 * true or the installation setting enables it; navigation runs on the UI dispatcher after the
 * shared WebView2 environment is attached. HandleNavigation parses an access token from a success
 * URL, stores it on the FacebookPage and raises LogonComplete(true) the first time. Failure-type
 * paths raise LogonComplete(false), and every URL seen is added to a log combo box.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using EllaFen;
using System.Net.Http;
using Newtonsoft.Json.Linq;
namespace Calrorio
{
    /// <summary>
    /// Interaction logic for FacebookLogonPage.xaml
    /// </summary>
    public partial class FacebookLogonPage : Page
    {
        /// <summary>
        /// Receives the access token parsed from the success URL.
        /// </summary>
        FacebookPage _FacebookPage;
        /// <summary>
        /// When true, Navigate reloads even if the browser already shows _url; it is cleared after
        /// each navigation attempt.
        /// </summary>
        public bool ResetLogon = false;
        /// <summary>
        /// Once the installation setting turns this on, Navigate never turns it off.
        /// </summary>
        public bool AllowFacebookLogon = false;
        Dispatcher dispatcher;
        string _url;
        /// <summary>
        /// Raised with true on the first successful token, and with false on failure pages or the
        /// close button.
        /// </summary>
        public delegate void LogonCompleteEventHandler(bool bSuccess);
        public event LogonCompleteEventHandler LogonComplete;

        public FacebookLogonPage(string url, FacebookPage facebookpage)
        {
            InitializeComponent();

            webBrowser.NavigationCompleted += webBrowser_NavigationCompleted;
            webBrowser.NavigationStarting += webBrowser_NavigationStarting;
            SetURL(url);
            _FacebookPage = facebookpage;

        }

        public void SetURL(string url)
        {
            _url = url;
        }

        public void Logoff(string strURL)
        {
            // Logoff overwrites _url, so a later Logon goes to this URL unless SetURL is called
            // again.
            URL = strURL;
            Navigate();
        }

        public void Logon()
        {

            // This only captures the dispatcher and clears ResetLogon; no page is loaded here.
            NavigateLoadingPage();
            Navigate();
        }

        private void NavigateLoadingPage()
        {
            try
            {
                dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                ResetLogon = false;
            }
            catch (System.Exception ex)
            {
                App.LogException(ex);
            }
            
        }


        private void Navigate()
        {
            if (App.GetInstallationSettingBool("AllowLogOnAsFacebook", false))
                AllowFacebookLogon = true;

            if (!AllowFacebookLogon)
                return;
            try
            {
                dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                // The async lambda returns to Invoke at its first pending await, so the WebView2
                // setup and navigation finish later on the UI thread.
                this.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(async () =>
                {
                    var env = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    await webBrowser.EnsureCoreWebView2Async(env);
                    // Skips navigating when the browser already shows the target URL, unless
                    // ResetLogon asks for a reload.
                    if (!ResetLogon && webBrowser.Source != null && webBrowser.Source.AbsoluteUri == _url)
                        return;
                    // Because of CoreWebView2's STA-only requirement, all interaction
                    // with the WebView2 control must happen on the UI thread.
                    if (webBrowser.CoreWebView2 != null)
                    {
                        webBrowser.CoreWebView2.Navigate(_url);
                    }
                }));

                ResetLogon = false;
            }
            catch (System.Exception ex)
            {
                App.LogException(ex);
            }
        }

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        public Dictionary<string, string> SessionProperties { get; set; }
        public bool LoggedOn { get; set; }

        private void DebugPrint(string strEntry, string strCallingFN)
        {
            ComboLogEntry.Items.Add(strEntry);
        }

        private void webBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Decisions are made as navigation starts; the completed handler does nothing.
            HandleNavigation(e.Uri);
        }

        private void webBrowser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        private void HandleNavigation(string strUrl)
        {
            Uri uri = new Uri(strUrl);

            if (string.IsNullOrEmpty(strUrl))
                return;
            DebugPrint(strUrl, "webBrowser_Navigated");

            // For a URL containing access_token=abc&expires_in=60, the text after the key is
            // abc&expires_in=60 and the cut at the first & leaves abc; without an & the rest of
            // the URL becomes the token.
            if (uri.PathAndQuery.StartsWith("/connect/login_success.html"))
            {
                // note that we always get this page on the first authentication
                // and only when expiring token on subsequent authentications

                string strBeginAccessToken = "access_token=";

                int nStart = strUrl.IndexOf(strBeginAccessToken);
                string strAccessToken = string.Empty;
                if (nStart > -1)
                {
                    int nLength = nStart + strBeginAccessToken.Length;
                    strAccessToken = strUrl.Substring(nLength);
                    nLength = strAccessToken.IndexOf("&");
                    if (nLength > -1)
                        strAccessToken = strAccessToken.Substring(0, nLength);
                }

                // A success page without a token logs off both the page and the whole app.
                if (string.IsNullOrEmpty(strAccessToken))
                {
                    DebugPrint(strUrl, "blank access token");
                    App.FacebookPage.Logoff();
                    App.LogOff(true, false);
                    return;
                }
                
                _FacebookPage.FacebookAccessToken = strAccessToken;

                // LogonComplete(true) fires only on the transition to logged on, since the success
                // page can return when the token is renewed.
                if (!LoggedOn)
                {
                    LogonComplete(true);
                }

                LoggedOn = true;


            }
            else if (uri.PathAndQuery.StartsWith("/connect/login_failure.html"))
            {
                LoggedOn = false;
                LogonComplete(false);
            }
            else if (uri.PathAndQuery.StartsWith("/connect/uiserver.php"))
            {
                LoggedOn = false;
                LogonComplete(false);
            }
            else if (uri.PathAndQuery.StartsWith("/login.php?api"))
            {
                LoggedOn = false;
                LogonComplete(false);
            }
            else if (uri.PathAndQuery.StartsWith("/login.php"))
            {
                LoggedOn = false;
                // The plain login page marks the session logged off without raising LogonComplete,
                // leaving the browser there for the user to sign in.
                NameValueCollection query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                if (query != null)
                {
                    foreach (string e in query.AllKeys)
                    {
                        if (e == "next")
                        {
                            if (string.IsNullOrEmpty(query[e]))
                            {
                                return;////first login screen
                            }
                        }
                    }
                }

            }
        }



        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
           
            // Closing the page is reported as a failed logon.
            LogonComplete(false);
        }

        private void webBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri != null)
                DebugPrint(e.Uri.ToString(), "webBrowser_Navigating");
        }
       
    }
}
