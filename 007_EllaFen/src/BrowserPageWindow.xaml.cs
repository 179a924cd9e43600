/*
 * Hosts browser pages in this window's frame and turns user input into named overlay events. The
 * Left and Right keys, and the media play and pause app-commands caught by the window's message
 * hook, all go through OnOverlayEvent, which passes the string to OverlayEvent subscribers.
 * NavigateURL and the BrowserActiveXInstance getter each discard the current BrowserPage and show
 * a new one through NavigatePage. PlayYoutubeVideo instead reuses one static page that every
 * instance shares. Navigating and BrowserAction events from the pages are raised again unchanged
 * to this window's own listeners.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System;
using System.Speech.Synthesis;
using Microsoft.Win32;
using System.Net.Http;
using static EllaFen.BrowserPage;
using Image = System.Drawing.Image;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserPageWindow.xaml
    /// </summary>
    public partial class BrowserPageWindow : Window, IOverlayWindow
    {
        /// <summary>
        /// Set in the Loaded handler so the static WndProc can reach a window; with several
        /// instances, the last one loaded receives every app-command.
        /// </summary>
        static BrowserPageWindow _BrowserPageWindow;

        OverlayWindowHelper Helper;

        public BrowserPageWindow()
        {
            InitializeComponent();
            Loaded += BrowserPageWindow_Loaded;
            PreviewKeyDown += BrowserPageWindow_KeyDown;
            this.ShowInTaskbar = false;
        }

        private void BrowserPageWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    OnOverlayEvent("left");
                    break;

                case Key.Right:
                    OnOverlayEvent("right");
                    break;
            }
        }

        private void BrowserPageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _BrowserPageWindow = this;

            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // The hook is added in Loaded because the native window handle exists by then.
            hwndSource.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const uint WM_APPCOMMAND = 0x319;

            switch (msg)
            {
                case (int)WM_APPCOMMAND:
                    // The command sits in the high word of lParam, with device bits in its top
                    // four bits that the mask clears; for example 0x802E0000 shifts to 0x802E and
                    // masks to 0x2E, which raises play.
                    uint keyData = ((uint)(int)lParam >> 16) & ~0xF000u;
                    switch (keyData)
                    {
                        case 0x2e:
                            _BrowserPageWindow.OnOverlayEvent("play");
                            break;
                        case 0x2f:
                            _BrowserPageWindow.OnOverlayEvent("pause");
                            break;
                    }
                    break;
            }

            // handled is never set, so the message still goes on to the default processing.
            return IntPtr.Zero;
        }

        public void SetWindowToOverlay(Window WindowToOverlay)
        {
            // Stop drops this helper again.
            Helper = new OverlayWindowHelper(this, WindowToOverlay);

            this.WindowState = WindowToOverlay.WindowState;

            // players may need access to the data context
            this.DataContext = WindowToOverlay.DataContext;
        }
 
        public event OverlayEventHandler OverlayEvent;

        public void OnOverlayEvent(string strEvent, object param = null)
        {
            if (OverlayEvent != null)
                OverlayEvent(strEvent, param);
        }

        public void HandleAction(string strAction, object param = null)
        {

        }

        BrowserPage m_BrowserPage;

        /// <summary>
        /// Every read has side effects: it cleans up any previous page, creates a new one and shows
        /// it in the frame before returning that page's control instance.
        /// </summary>
        public object BrowserActiveXInstance
        {
            get
            {
                if (m_BrowserPage != null)
                {
                    m_BrowserPage.Cleanup();
                }

                m_BrowserPage = new BrowserPage();

                NavigatePage(m_BrowserPage);

                return m_BrowserPage.BrowserActiveXInstance;
            }
        }

        public void Stop()
        {
            if (m_BrowserPage != null)
            {
                // The page object is kept here and only its content is replaced, while the overlay
                // helper is released.
                m_BrowserPage.Navigate("about:blank", false);
            }

            Helper = null;
        }

        public delegate void NavigatingHandler(BrowserPage page, System.Windows.Forms.WebBrowserNavigatingEventArgs e);
        public event NavigatingHandler Navigating;
        public void NavigateURL(string strURL)
        {
            if (m_BrowserPage != null)
            {
                m_BrowserPage.Cleanup();
                m_BrowserPage = null;
            }

            // Unlike the getter, this page is given this window, and the Navigating handler is
            // attached before Navigate so that this navigation's events can be forwarded too.
            m_BrowserPage = new BrowserPage(this);

            m_BrowserPage.Navigating += Page_Navigating; ;

            m_BrowserPage.Navigate(strURL);

            NavigatePage(m_BrowserPage);

            this.Focus();
        }

        private void Page_Navigating(BrowserPage page, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            if (Navigating != null)
                Navigating(page, e);
        }

        Page CurrentPage;

        private void NavigatePage(Page page)
        {
            if (CurrentPage != null)
            {
                CurrentPage = null;
            }

            CurrentPage = page;
            PageFrame.Navigate(page);

            this.Focus();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so any exception is
                // swallowed.
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception)
            {

            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the static page makes the next PlayYoutubeVideo build a fresh page and
            // attach its action handler again.
            if (m_YoutubeBrowserPage != null)
            {
                m_YoutubeBrowserPage.NavigateToBlankPage();
                m_YoutubeBrowserPage = null;
            }

            if (m_BrowserPage != null)
            {
                m_BrowserPage.Cleanup();
            }
        }

        static BrowserPage m_YoutubeBrowserPage;

        public void PlayYoutubeVideo(string strYoutubeID)
        {
            // The page is static and shared across instances, but BrowserAction is hooked only
            // when it is created, so its actions go to the window that created it.
            if (m_YoutubeBrowserPage == null)
            {
                m_YoutubeBrowserPage = new BrowserPage();
                m_YoutubeBrowserPage.BrowserAction += Page_BrowserAction;
                m_YoutubeBrowserPage.PlayYoutubeVideo(strYoutubeID, true);
            }
            else
            {
                m_YoutubeBrowserPage.PlayYoutubeVideo(strYoutubeID);
            }

            // The YouTube page replaces the frame content without updating CurrentPage.
            PageFrame.Navigate(m_YoutubeBrowserPage);

            this.Show();
        }

        public delegate void ActionHandler(BrowserPage page, string strAction, object param);
        public event ActionHandler BrowserAction;

        private void Page_BrowserAction(BrowserPage page, string strAction, object param)
        {
            if (BrowserAction != null)
                BrowserAction(page, strAction, param);
        }
    }
}
