/*
 * Hosts a WebView2 browser with a URL box, back and forward commands, and an event log. Navigate
 * prepares the WebView2 control against a shared environment before loading, and remembers the URL
 * as the Home target. NavigationStarting copies the address into the URL box and sends
 * mitaren-scheme links to the main window instead of loading them. LogEntry feeds both the on-page
 * log list and the app status page. The constructor writes per-executable Internet Explorer
 * feature settings into the current user's registry. Several handlers (Navigating, Navigated,
 * NewWindow3 and zoom) are written against the older ActiveX WebBrowser types.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Speech.Recognition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using SHDocVw;
using EllaFen;
namespace Calrorio
{
    public partial class BrowserPage : Page
    {
        /// <summary>
        /// When this is null, the minimize button hides itself on first use instead of sliding the
        /// window.
        /// </summary>
        public SlidingFrameWindow SlidingWindow = null;
        private SHDocVw.WebBrowser ActiveXBrowser;
        /// <summary>
        /// Every Navigate call sets this, so Home returns to the last URL passed to Navigate, not
        /// to pages reached by clicking links. After Stop it is about:blank.
        /// </summary>
        private string strHome;

        /// <summary>
        /// Flag bits that match the dwFlags argument of NewWindow3; each value is a distinct power
        /// of two, so several can be combined with bitwise OR.
        /// </summary>
        private enum NWMF  //New window flags
        {
            NWMF_UNLOADING = 1,
            NWMF_USERINITED = 2,
            NWMF_FIRST = 4,
            NWMF_OVERRIDEKEY = 8,
            NWMF_SHOWHELP = 16,
            NWMF_HTMLDIALOG = 32,
            NWMF_FROMDIALOGCHILD = 64,
            NWMF_USERREQUESTED = 128,
            NWMF_USERALLOWED = 256,
            NWMF_FORCEWINDOW = 65536,
            NWMF_FORCETAB = 131072,
            NWMF_SUGGESTWINDOW = 262144,
            NWMF_SUGGESTTAB = 524288,
            NWMF_INACTIVETAB = 1048576,
        }

        public BrowserPage()
        {
            try
            {
                // Runs before InitializeComponent, so the registry values are written before the
                // XAML creates the browser control.
                SetBrowserCompatibilityMode();

                InitializeComponent();

                
                // Hook the useful events
                Browser.NavigationCompleted += Browser_NavigationCompleted;
                Browser.NavigationStarting += Browser_NavigationStarting;

                Browser.MessageHook += Browser_MessageHook;
                Browser.Loaded += (s, e) =>
                {
                };
            }
            catch (Exception e)
            {
                // A setup failure is logged, not thrown, so the page still constructs, possibly
                // without some of its event hooks.
                App.LogException(e, null);
            }
        }


        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (e.Uri == null)
            {
                App.Beep();
                LogEntry($"Browser_Navigating uri null???");
                return;
            }
            string strURL = e.Uri.ToString();
            LogEntry($"navigating: {strURL}");
            // The URL box is updated before the scheme check, so even cancelled mitaren links
            // appear in it.
            txtUrl.Text = e.Uri;

            // Intercept mitaren:// URLs in WebView2
            try
            {
                // Parsing can throw for an address string WebView2 reports; the catch only logs,
                // and navigation continues.
                Uri uri = new Uri(strURL);
                if (uri.Scheme == "mitaren")
                {
                    // Cancelling before the hand-off keeps WebView2 from loading a scheme it
                    // cannot serve.
                    e.Cancel = true;  // Stop WebView2 from trying to navigate
                    LogEntry($"intercepted mitaren link: {strURL}");

                    // Handle it manually
                    App.MainAppWindow.HandleUWPUri(uri);
                }
            }
            catch (Exception ex)
            {
                LogEntry($"error parsing uri: {ex.Message}");
            }
        }

        private void Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri == null)
            {
                App.Beep();
                LogEntry($"Browser_Navigating uri null???");
                return;
            }
            string strURL = e.Uri.ToString();
            LogEntry($"navigating: {strURL}");
            txtUrl.Text = e.Uri.OriginalString;
        }

        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        private void Browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Uri == null)
                return;

            string strURL = e.Uri.ToString();
            // A null WebResponse is logged as a failed navigation; in both cases memory is flushed
            // after the navigation.
            if (e.WebResponse == null)
            {
                LogEntry($"error navigating to {strURL}");
            }
            else
            {
                LogEntry($"navigated: {strURL}");
            }
            SetProcessWorkingSize.FlushMemory();
        }

        void activeX_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext,
                                                   string bstrUrl)
        {
            // Channel list pages load in this page instead of a new window; setting Cancel
            // suppresses the popup.
            if (bstrUrl.Contains("channellistpage.aspx"))
            {
                Navigate(bstrUrl, true);
                Cancel = true;
                return;
            }

            // Links that resolve to a mitaren.com URL go to the main window, and the popup is
            // cancelled only when that handler returns true.
            if (HandleMitarenURL(bstrUrl))
            {
                Cancel = true;
                return;
            }
        }

        private bool HandleMitarenURL(string strURL)
        {
            string mitaRenURL = GetMitarenURL(strURL);
            if (string.IsNullOrEmpty(mitaRenURL))
                return false;

            return App.MainAppWindow.HandleMitarenURL(mitaRenURL);
        }

        private string GetMitarenURL(string strURL)
        {
            string mitaRenURL = "";

            // The prefix check is case-sensitive and covers http only, so an https link goes
            // through query parsing instead.
            if (strURL.StartsWith("http://mitaren.com"))
                return strURL;

            Uri url = new Uri(strURL);
            NameValueCollection querystrings =
                System.Web.HttpUtility.ParseQueryString(url.Query);


            for (int i = 0; i < querystrings.Count; i++)
            {
                if (querystrings[i].Contains("mitaren.com"))
                {
                    if (querystrings[i].StartsWith("http://mitaren.com"))
                    {
                        mitaRenURL = querystrings[i];
                        return mitaRenURL;
                    }
                    else
                    {
                        return GetMitarenURL(querystrings[i]);
                    }
                }
            }
            return mitaRenURL;
        }



        private nint Browser_MessageHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            return hwnd;
        }

        private void LogEntry(string strEntry)
        {
            // Inserted at index 0 so the newest entry sits at the top.
            LogList.Items.Insert(0, strEntry);
            App.StatusPage.EventLogEntry(strEntry);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; failures are caught
        /// below and added to the log list.
        /// </summary>
        public async void Navigate(string strURL, bool bRefresh = true)
        {
            try
            {
                LogEntry($"navigate: {strURL}");

                strHome = strURL;
                // bFirst is true only while the control has no Source. With bRefresh false, only
                // the first call loads a page, and later calls just show the panels.
                bool bFirst = true;

                if (Browser.Source != null)
                {
                    bFirst = false;
                }
                if ((bFirst | bRefresh) & (Browser != null))
                {
                    // The shared environment must exist before EnsureCoreWebView2Async, and
                    // CoreWebView2 is null until that call completes, so the Navigate below
                    // depends on both awaits.
                    CoreWebView2Environment env = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    
                    // Then ensure the CoreWebView2 is initialized with the shared environment
                    await Browser.EnsureCoreWebView2Async(env);
                    
                    // Now navigate
                    Browser.CoreWebView2.Navigate(strURL);
                }

                // Both the log panel and the browser end up visible; ShowNavPanel later switches
                // to showing only one of them.
                LogComboPanel.Visibility = Visibility.Visible;
                Browser.Visibility = Visibility.Visible;
            }
            catch (Exception up)
            {
                // Errors are added at the end of the list and are not sent to the status page,
                // unlike entries written through LogEntry.
                LogList.Items.Add($"error: {up.Message}");
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Browser.Reload();
            }
            catch (Exception up)
            {
                LogList.Items.Add($"error: {up.Message}");
            }
        }

      

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.RunCommand("compose", "facebook");
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            if (SlidingWindow == null)
            {
                // With no sliding window there is nothing to slide, so the button hides itself and
                // a beep marks the no-op.
                btnMin.Visibility = Visibility.Collapsed;
                App.Beep();
                return;
            }

            SlidingWindow.SlideUpAndHide(true);
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            Navigate(strHome, true);
        }

        public void LogOffAllEmailAccounts()
        {
            Navigate("http://mitaren.com/logoffemailaccounts.aspx");
        }

      

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the handlers added in the constructor before disposing the control; any
                // exception during teardown is ignored.
                Browser.NavigationCompleted -= Browser_NavigationCompleted;
                Browser.NavigationStarting -= Browser_NavigationStarting;
                Browser.MessageHook -= Browser_MessageHook;
                Browser.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void Slider_ValueChanged(object sender,  RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                Browser.Focus();
                // The slider value is cut to an integer and passed on as the optical zoom value; a
                // failure is logged and then rethrown.
                BrowserZoom((int)e.NewValue);

            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
                throw;
            }
        }

        /// <summary>
        /// Acts only when an ActiveX browser object is set. It returns false only when ExecWB
        /// throws, and true otherwise, including when there is no object to zoom.
        /// </summary>
        private bool BrowserZoom(int zoom)
        {
            try
            {
                if (ActiveXBrowser != null)
                {
                    object zoomValue = zoom;
                    // ExecWB takes both its input and its output by reference as objects, so both
                    // are boxed locals.
                    object output = IntPtr.Zero;
                    ActiveXBrowser.ExecWB(SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM,
                                                    OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER,
                                                    ref zoomValue,
                                                    ref output
                                                );
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ShowLogButton_Click(object sender, RoutedEventArgs e)
        {
            ShowNavPanel();
        }

        public void ShowNavPanel()
        {
            // Shows either the log panel or the browser. Hidden keeps the browser's layout space
            // while the log panel is shown.
            if (LogComboPanel.Visibility == Visibility.Collapsed)
            {
                LogComboPanel.Visibility = Visibility.Visible;
                Browser.Visibility = Visibility.Hidden;
            }
            else
            {
                LogComboPanel.Visibility = Visibility.Collapsed;
                Browser.Visibility = Visibility.Visible;
            }
        }

        

        private void txtUrl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NavigateToUrlText();
            }
        }

        private void BrowseBack_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Browser != null && this.Browser.CanGoBack;
        }

        private void BrowseBack_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Going back also makes the URL panel visible, which going forward does not.
            URLPanel.Visibility = Visibility.Visible;
            this.Browser.GoBack();
        }

        private void BrowseForward_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Browser != null && this.Browser.CanGoForward;
        }

        private void BrowseForward_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Browser.GoForward();
            ShowNavPanel();
        }

        private void GoToPage_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void GoToPage_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            NavigateToUrlText();
        }

        public void NavigateToUrlText()
        {
            string s = txtUrl.Text;
            if (!Uri.IsWellFormedUriString(s, UriKind.Absolute))
            {
                s = "http://" + s;
            }
            // check if it is formatted
            if (!Uri.IsWellFormedUriString(s, UriKind.Absolute))
            {
                txtUrl.Background = Brushes.DeepPink;
                App.Beep();
            }
            else
            {
                Navigate(s);
            }
            // Runs whether or not a navigation started, so each submit switches the visible panel.
            ShowNavPanel();
        }

        private void SetBrowserCompatibilityMode()
        {
            // The executable's file name becomes the registry value name, so the settings apply
            // only to this program.
            string appName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

            // When the host process is devenv.exe, nothing is written, so no entry is created
            // under the IDE's name.
            if (String.Compare(appName, "devenv.exe", true) == 0)
                return;

            // CreateSubKey opens the key or creates it when it is missing; each using block
            // releases its handle after a single write.
            using (var registryKey = Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint value = 10000;
                registryKey.SetValue(appName, value, RegistryValueKind.DWord);
            }

            using (var registryKey = Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BLOCK_LMZ_SCRIPT", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint value = 0;
                registryKey.SetValue(appName, value, RegistryValueKind.DWord);
            }

            using (var registryKey = Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_NINPUT_LEGACYMODE", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint value = 0;
                registryKey.SetValue(appName, value, RegistryValueKind.DWord);
            }
        }
       

        


        



        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            App.ShowFacebookUserPage();
        }

        internal void Stop()
        {
            // Also replaces the Home target with about:blank, because Navigate stores every URL it
            // is given.
            Navigate("about:blank");
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            Uri pageUri = Browser.Source;
            string strVideoTitle = (sender as Button).Tag as string;
        }
    }
}
