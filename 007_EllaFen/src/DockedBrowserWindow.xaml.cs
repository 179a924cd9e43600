/*
 * Shows a MitarenBrowserPage in its own window that stays linked to the WebPageData it came from.
 * The constructor stores the window in pageData.DockedWindow, registers it with ControlBox, makes
 * the main window its owner and keeps pageData.ScreenNumber in step with the monitor the window
 * sits on. The pin button switches between an owned, taskbar-hidden mode and an ownerless,
 * taskbar-visible mode. The dock-back and close buttons both only raise DockBackRequested and do
 * not close the window themselves. On Closed the window unregisters and clears the page data link
 * if it still points here.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace EllaFen
{
    public partial class DockedBrowserWindow : Window
    {
        public event DockBackRequestedHandler DockBackRequested;

        /// <summary>
        /// Starts true because the constructor makes the main window the owner.
        /// </summary>
        private bool _isPinned = true;
        private readonly WebPageData _pageData;
        private readonly MitarenBrowserPage _browserPage;
        private readonly Window _mainAppWindow;

        public DockedBrowserWindow(Window mainAppWindow, WebPageData pageData, MitarenBrowserPage browserPage)
        {
            InitializeComponent();
            _pageData = pageData;
            _browserPage = browserPage;
            _mainAppWindow = mainAppWindow;
            DataContext = pageData;

            // Closed clears this link again, but only while it still refers to this window.
            pageData.DockedWindow = this;

            // Register with ControlBox to ensure it appears on control screen
            ControlBox.RegisterWindow(this, "DockedBrowser", pageData.Title ?? "Browser", false);

            // Set as owned window for proper clustering with main window
            this.Owner = mainAppWindow;
            this.ShowInTaskbar = false;

            BrowserFrame.Navigate(browserPage);

            // Fills ScreenNumber once at creation; later moves update it through LocationChanged.
            UpdateScreenNumber();
            LocationChanged += DockedBrowserWindow_LocationChanged;
            Closed += DockedBrowserWindow_Closed;
        }

        private void DockedBrowserWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdateScreenNumber();
        }

        private void UpdateScreenNumber()
        {
            try
            {
                var currentScreen = WpfScreen.GetScreenFrom(this);
                // A null screen leaves the last stored number unchanged, and errors are only
                // written to debug output, so moving the window never throws from here.
                if (currentScreen != null)
                {
                    _pageData.ScreenNumber = currentScreen.DeviceNumber;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error updating screen number: {ex.Message}");
            }
        }
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first click of a double-click also goes to the DragMove branch; the second click
            // toggles between maximized and normal.
            if (e.ClickCount == 2)
            {
                // Double-click to maximize/restore
                WindowState = WindowState == WindowState.Maximized ?
                    WindowState.Normal : WindowState.Maximized;
            }
            else
            {
                DragMove();
            }
        }

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            _isPinned = !_isPinned;

            // Animate the rotation of the pin
            DoubleAnimation animation = new DoubleAnimation
            {
                To = _isPinned ? 0 : 45,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            PinRotation.BeginAnimation(RotateTransform.AngleProperty, animation);

            // Toggle pinned state
            if (_isPinned)
            {
                try
                {
                    // Unpinning sets the owner to null, so re-pinning restores the main window
                    // as owner.
                    this.Owner = _mainAppWindow;
                }
                catch (Exception)
                {
                    // Ignore ownership issues
                }

                // Keep hidden from taskbar if pinned
                this.ShowInTaskbar = false;
            }
            else
            {
                // Remove ownership (floating mode)
                this.Owner = null;

                // Show in taskbar when floating
                this.ShowInTaskbar = true;
            }
        }

        private void DockBackButton_Click(object sender, RoutedEventArgs e)
        {
            DockBackRequested?.Invoke(this, _pageData, _browserPage);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // For docked browser, closing just docks it back
            DockBackRequested?.Invoke(this, _pageData, _browserPage);
        }

        // Method to properly release browser page before closing
        public void DetachBrowserPage()
        {
            // Only the frame's reference to the page is cleared; nothing else is done to the page
            // object.
            BrowserFrame.Content = null;
        }

        private void DockedBrowserWindow_Closed(object sender, EventArgs e)
        {
            ControlBox.UnregisterWindow(this);

            // Another window may have been linked to the same page data since this one opened, so
            // the link and screen number are reset only if they still belong to this window.
            if (ReferenceEquals(_pageData.DockedWindow, this))
            {
                _pageData.DockedWindow = null;
                _pageData.ScreenNumber = null;
            }

            // Clean up event handlers
            LocationChanged -= DockedBrowserWindow_LocationChanged;
        }
    }
}
