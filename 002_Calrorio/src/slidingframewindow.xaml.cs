/*
 * Runs a borderless child window that rolls down over the main application window and shows one
 * page at a time in PageFrame: composers, contacts, folders, searches, feeds and media players.
 * The open methods (ViewFile, ViewPlaylist, CastPlaylist, CreateNewPackagePage and others) set
 * colours, a loading thumbnail and handlers on SlideDownCompleted, then call SlideDown. SlideDown
 * places the window from the main window's panel or from stored geometry and animates PageFrame's
 * height; DARollDown_Completed then sizes the frame and raises SlideDownCompleted. Closing runs
 * btnClose_Click, SlideUpAndClose, a storyboard, Close_Completed and CloseCompleted, and ends in
 * the Closed handler's cleanup. Hiding runs SlideUpAndHide and then Minimize_Completed. The static
 * CurrentWindow and the static player-viewer fields are shared by every instance, and
 * _intentionallyVisible decides whether a show is allowed to stick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using EllaFen;
using Calrorio.Controls;
using System.ServiceModel;
using TelmeTo;
using System.IO;
using System.Windows.Interop;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for SlidingFrameWindow.xaml
    /// </summary>
    public partial class SlidingFrameWindow : Window
    {
        // Window state manager for saving/restoring window positions
        private WindowStateManager _windowManager;
        private bool _isInitialized;
        /// <summary>
        /// Geometry this window was last placed at, set by Resize or by the first SlideDown;
        /// m_width staying at its default 0 is how SlideDown tells a first open from a reopen.
        /// </summary>
        private double m_left, m_top, m_width, m_height;
        /// <summary>
        /// Shared by all instances: the window most recently slid down, cleared by SlideUpAndClose
        /// or SlideUpAndHide only when it still points at the window being put away.
        /// </summary>
        public static SlidingFrameWindow CurrentWindow;
        /// <summary>
        /// Title passed to ShowPage, reused as the package type when the title bar animation
        /// completes and DAHeight_Completed creates the compose page.
        /// </summary>
        private string m_strButtonText;
        private SSPackageList _PackageList;
        /// <summary>
        /// Set by the Closed handler and by Dispose; once true, SlideDown, SlideUpAndClose and
        /// SlideUpAndHide return at once and Dispose(bool) does nothing.
        /// </summary>
        private bool _bIsDisposed;
        /// <summary>
        /// Last position seen by Resize and the LocationChanged handler; written on every move and
        /// read by nothing in this class.
        /// </summary>
        private double _previousLeft;
        private double _previousTop;
        /// <summary>
        /// Re-entrancy guard for btnClose_Click; it stays true from the start of a slide-up close
        /// until CloseCompleted's finally block clears it.
        /// </summary>
        private bool _isProcessingClose = false;
        

        /// <summary>
        /// Win32 call that moves the system cursor to absolute screen coordinates; LeftMouseClick
        /// uses it before sending the click.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// Win32 call that injects a mouse input event; LeftMouseClick sends one press and one
        /// release with it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        /// <summary>
        /// Standard mouse_event flags for the left button going down (0x02) and up (0x04).
        /// </summary>
        public const int MOUSEEVENTF_LEFTDOWN = 0x02;
        public const int MOUSEEVENTF_LEFTUP = 0x04;

        // Resource tracking
        private List<IDisposable> _disposableResources = new List<IDisposable>();

        /// <summary>
        /// Builds a window sized and placed from the main window's panel and owned by the main
        /// window, so it stays above the main window and is minimized along with it. It also adds
        /// the guard that re-hides unrequested shows, the Closed cleanup, the LocationChanged
        /// screen clamp and the deferred clamp after a return to Normal state.
        /// </summary>
        public SlidingFrameWindow()
        {
            // Must run before IsTitleBarEditable, because that setter changes named XAML elements
            // that exist only after InitializeComponent.
            InitializeComponent();
            this.IsTitleBarEditable = false;

            // Only Width, Left and Top come from the panel here; Height is assigned later, by
            // SlideDown or Resize.
            Menu = App.MainAppWindow.MainMenu;
            Width = App.MainAppWindow.PanelWidth;
            Left = App.MainAppWindow.PanelLeft;
            Top = App.MainAppWindow.PanelTop;

            var mw = App.MainAppWindow;
            App.LogEvent($"[SFW] Constructor: MainWindow.State={mw.WindowState}, MW.Left={mw.Left}, MW.Top={mw.Top}, MW.ActualW={mw.ActualWidth}, MW.ActualH={mw.ActualHeight}");
            App.LogEvent($"[SFW] Constructor: PanelLeft={mw.PanelLeft}, PanelTop={mw.PanelTop}, PanelWidth={mw.PanelWidth}, PanelHeight={mw.PanelHeight}");
            App.LogEvent($"[SFW] Constructor: Assigned Left={Left}, Top={Top}, Width={Width} (NaN check: L={double.IsNaN(Left)}, T={double.IsNaN(Top)}, W={double.IsNaN(Width)})");

            // Seeds the position tracking with the panel position before any move happens.
            _previousLeft = Left;
            _previousTop = Top;
            this.Owner = App.MainAppWindow;

            // Check for unexpected WPF visibility changes
            this.IsVisibleChanged += (s, e) =>
            {
                // WPF can show an owned window on its own, for example when the owner is restored.
                // Any show that did not happen while _intentionallyVisible was true gets undone
                // here.
                var v = (bool)e.NewValue;
                App.LogEvent($"[SFW] IsVisibleChanged: NewValue={v}, _intentionallyVisible={_intentionallyVisible}, Title='{this.TitleBarText}', L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}");
                if (v && !_intentionallyVisible)
                {
                    // WPF auto-showed us — re-hide immediately
                    App.LogEvent($"[SFW] IsVisibleChanged: AUTO-SHOWN by WPF, re-hiding: '{this.TitleBarText}'");
                    // Hiding is queued at Send priority instead of being done inside the
                    // visibility callback. The flag is checked again on arrival, so a SlideDown
                    // that runs in between keeps the window visible.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.IsVisible && !_intentionallyVisible)
                            this.Hide();
                    }), DispatcherPriority.Send);
                }
            };

            this.Closed += SlidingFrameWindow_Closed;
            // PageFrame starts collapsed; SlideDown's roll-down animation grows it to the window
            // height minus 50.
            PageFrame.Height = 0;
            this.FontFamily = new FontFamily("Segoe UI Light");

            // Initialize window state manager but don't restore position yet
            this._windowManager = WindowStateManager.GetManager(this);

            // Register for LocationChanged event
            this.RegisterLocationChangedHandler();

            // After a return from Maximized or Minimized to Normal, waits 200 ms for the new
            // bounds to settle and then pulls the window back inside its screen's working area.
            StateChanged += (s, e) =>
            {
                if (WindowState == System.Windows.WindowState.Normal)
                {
                    // The timer is one-shot: it stops itself on the first tick, so each state
                    // change costs one clamp.
                    var timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(200);
                    timer.Tick += (sender, args) =>
                    {
                        timer.Stop();
                        EnsureControlBoxVisibility();
                    };
                    timer.Start();
                }
            };
        }

        /// <summary>
        /// Creates an EllaFen overlay helper that ties this window to windowToOverlay. It also
        /// schedules a one-shot clamp 200 ms later so the control box stays on screen after the
        /// overlay moves the window.
        /// </summary>
        public EllaFen.OverlayWindowHelper CreateOverlayHelper(Window windowToOverlay)
        {
            EllaFen.OverlayWindowHelper helper = new EllaFen.OverlayWindowHelper(this, windowToOverlay, true);

            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                EnsureControlBoxVisibility();
            };
            timer.Start();

            return helper;
        }

        /// <summary>
        /// Runs once, when the window closes. It marks the window disposed first, so slide calls
        /// and Dispose that come later do nothing. It then releases the browser page, the player
        /// viewers, frame content, tracked resources, event handlers, animations and the loading
        /// image, and finally saves the window geometry. Any failure is logged and the remaining
        /// steps are skipped.
        /// </summary>
        private void SlidingFrameWindow_Closed(object sender, EventArgs e)
        {
            _bIsDisposed = true;

            try
            {
                // Unregister window from control box registry
                EllaFen.ControlBox.UnregisterWindow(this);

                // Clear browser content if needed
                if (this.mitarenBrowserPage != null)
                {
                    // Navigating the browser page to a blank page before dropping the reference
                    // stops whatever it was loading or playing.
                    this.mitarenBrowserPage.NavigateToBlankPage();
                    this.mitarenBrowserPage = null;
                }

                // Clear file viewers
                if (this.IsPlayerWindow && this.PlaylistViewer != null)
                {
                    // The viewer fields are static and shared, so nulling them here also clears
                    // them for every other SlidingFrameWindow.
                    this.PlaylistViewer.CleanUp();
                    this.PlaylistViewer = null;
                }

                if (this.IsPlayerWindow && this.HtmlPlaylistViewer != null)
                {
                    this.HtmlPlaylistViewer.CleanUp();
                    this.HtmlPlaylistViewer = null;
                }

                // Clear page frame
                if (this.PageFrame != null)
                {
                    this.PageFrame.Content = null;
                    // Drops the journal entry for the page that was just shown, so the frame's
                    // back stack no longer holds it.
                    this.PageFrame.NavigationService.RemoveBackEntry();
                }

                // Dispose tracked resources
                this.DisposeResources();

                // Clear all event subscriptions
                this.SlideDownCompleted = null;

                // Stop any active animations
                this.StopAllAnimations();

                // Clear any remaining packagelistitem reference
                this.m_packagelistitem = null;

                // Clear any remaining images or resources
                if (this.LoadingImage != null)
                {
                    this.LoadingImage.Source = null;
                }

                if (this._windowManager != null)
                {
                    // Saves position and size through the manager before releasing it, so the next
                    // window that gets a manager for this window can restore them.
                    this._windowManager.SaveWindowState();
                    this._windowManager = null;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "SlidingFrameWindow_Closed");
            }
        }

        // Tracks disposable resources
        public void TrackResource(IDisposable resource)
        {
            // Adds a resource to be disposed when the window closes or Dispose runs; null and
            // duplicate entries are ignored, so each object is disposed only once.
            if (resource != null && !_disposableResources.Contains(resource))
            {
                _disposableResources.Add(resource);
            }
        }

        // Disposes tracked resources
        private void DisposeResources()
        {
            // Disposes the entries in the order they were added. A failure is logged and the loop
            // moves on, so one faulty resource does not stop the others.
            foreach (var resource in _disposableResources)
            {
                try
                {
                    resource.Dispose();
                }
                catch (Exception ex)
                {
                    App.LogException(ex, "Error disposing resource");
                }
            }
            // The list is emptied afterwards, so running this again from both Closed and Dispose
            // calls nothing twice.
            _disposableResources.Clear();
        }

        // Helper to stop all animations
        private void StopAllAnimations()
        {
            // Passing null to BeginAnimation removes the running animation on that property, so
            // the property falls back to its local or base value. This covers every property the
            // slide and fade methods in this class animate on the frame, the window, the title
            // bar, the logo, the loading text and the canvas.
            try
            {
                // Stop any ongoing animations by applying null values
                PageFrame.BeginAnimation(FrameworkElement.HeightProperty, null);
                PageFrame.BeginAnimation(FrameworkElement.WidthProperty, null);
                PageFrame.BeginAnimation(UIElement.OpacityProperty, null);

                this.BeginAnimation(UIElement.OpacityProperty, null);
                this.BeginAnimation(FrameworkElement.WidthProperty, null);
                this.BeginAnimation(FrameworkElement.HeightProperty, null);
                this.BeginAnimation(Window.LeftProperty, null);
                this.BeginAnimation(Window.TopProperty, null);

                TitleBar.BeginAnimation(FrameworkElement.HeightProperty, null);

                Logo.BeginAnimation(UIElement.OpacityProperty, null);
                txtLoadingMessage.BeginAnimation(UIElement.OpacityProperty, null);

                // Canvas animations
                if (FrameCanvas != null)
                {
                    FrameCanvas.BeginAnimation(UIElement.OpacityProperty, null);
                    FrameCanvas.BeginAnimation(Canvas.LeftProperty, null);
                    FrameCanvas.BeginAnimation(FrameworkElement.WidthProperty, null);
                    FrameCanvas.BeginAnimation(FrameworkElement.HeightProperty, null);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "StopAllAnimations");
            }
        }

        // Disposal
        ~SlidingFrameWindow()
        {
            // Finalizer path: with disposing false, only the disposed flag changes, and no managed
            // objects are touched from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Public disposal; suppressing finalization afterwards means the finalizer never runs a
        /// second, redundant pass.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern. With disposing true it releases tracked resources, detaches
        /// the Closed handler and clears the event, then cleans up the viewers and the browser
        /// page. If Closed has already run, _bIsDisposed is true and nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_bIsDisposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    this.DisposeResources();

                    // Unsubscribe from events
                    this.Closed -= this.SlidingFrameWindow_Closed;
                    this.SlideDownCompleted = null;

                    // Clean up child resources
                    if (this.PlaylistViewer != null)
                    {
                        this.PlaylistViewer.CleanUp();
                        this.PlaylistViewer = null;
                    }

                    if (this.HtmlPlaylistViewer != null)
                    {
                        this.HtmlPlaylistViewer.CleanUp();
                        this.HtmlPlaylistViewer = null;
                    }

                    if (this.mitarenBrowserPage != null)
                    {
                        this.mitarenBrowserPage.NavigateToBlankPage();
                        this.mitarenBrowserPage = null;
                    }
                }

                // Mark as disposed
                _bIsDisposed = true;
            }
        }

        // Cleanly resets file viewers
        public void CleanupFileViewer()
        {
            // Stops playback without closing the window. It cleans up the viewers and blanks the
            // browser page but keeps their references, clears a bitmap loading image, and stops
            // and unloads every MediaElement inside the page the frame currently shows.
            try
            {
                // Clean up any viewers
                if (this.PlaylistViewer != null)
                {
                    this.PlaylistViewer.CleanUp();
                }

                if (this.HtmlPlaylistViewer != null)
                {
                    this.HtmlPlaylistViewer.CleanUp();
                }

                if (this.mitarenBrowserPage != null)
                {
                    this.mitarenBrowserPage.NavigateToBlankPage();
                }

                // Clear loading image to prevent memory leaks
                if (this.LoadingImage != null && this.LoadingImage.Source != null)
                {
                    // Only bitmap sources are cleared; other image source types are left in place.
                    if (this.LoadingImage.Source is System.Windows.Media.Imaging.BitmapSource bitmapSource)
                    {
                        this.LoadingImage.Source = null;
                    }
                }

                // Stop any media elements on the current page
                if (this.PageFrame != null)
                {
                    // Only content that is a Page is searched, so other frame content keeps any
                    // media it holds.
                    var page = this.PageFrame.Content as Page;
                    if (page != null)
                    {
                        foreach (var media in this.FindVisualChildren<MediaElement>(page))
                        {
                            media.Stop();
                            media.Source = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "CleanupFileViewer");
            }
        }

        // Helper method to find descendants of a specific type in the visual tree
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Lazy depth-first walk of the visual tree: each child is yielded before its own
            // descendants, so results come in document order. A null root yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recurses into every child whether or not it matched, so matches nested
                    // inside other matches are found as well.
                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private MainWindow MainAppWindow
        {
            get
            {
                return App.MainAppWindow;
            }
        }

        /// <summary>
        /// Moves and sizes the window and its frame to the given rectangle, but only while the
        /// window is visible. When the main window is maximized, the rectangle is replaced by the
        /// working area of the main window's screen. The result is cached in m_left..m_height so
        /// the next SlideDown reuses it.
        /// </summary>
        public void Resize(double left, double top, double width, double height)
        {
            // Hidden windows keep their old geometry cache; SlideDown re-reads the panel only when
            // m_width is still 0.
            if (!IsVisible) return;
            var mainWin = App.MainAppWindow;
            if (mainWin.WindowState == WindowState.Maximized)
            {
                var screen = WpfScreen.GetScreenFrom(mainWin);
                left = screen.WorkingArea.Left;
                top = screen.WorkingArea.Top;
                width = screen.WorkingArea.Width;
                height = screen.WorkingArea.Height;
            }
            App.LogEvent($"[SFW] Resize: Title='{this.TitleBarText}', L={left}, T={top}, W={width}, H={height}, MW.State={mainWin.WindowState}");
            // Diagnostic text in the window showing the applied rectangle.
            this.txtDiag.Text = "left: " + left.ToString() + " top: " + top.ToString() + " width: " + width.ToString() + " height: " + height.ToString();
            this.Opacity = 1;
            m_left = left;
            m_top = top;
            m_width = width;
            m_height = height;
            Left = m_left;
            Top = m_top;
            this.Width = m_width;
            this.Height = m_height;

            // Update tracking fields
            _previousLeft = Left;
            // Keeps the tracking fields in step, because setting Left and Top here also raises
            // LocationChanged.
            _previousTop = Top;

            // The frame fills the window minus the main window's window-picker combo height.
            // Example: height 800 with a 30-pixel combo gives a frame 770 high.
            PageFrame.Width = m_width;
            PageFrame.Height = m_height - MainAppWindow.OpenWindowCombo.ActualHeight;
        }

        /// <summary>
        /// Shows this window as the current panel and plays the roll-down. It hides the other
        /// sliding windows, sets geometry (from the main window's panel on first open, from the
        /// cache afterwards), starts the fade and height animations, and then shows and activates
        /// the window. When the height animation ends, DARollDown_Completed raises
        /// SlideDownCompleted. bShowTopPanel controls the main window's top panel and is forced off
        /// for player windows.
        /// </summary>
        public void SlideDown(bool bShowTopPanel = false)
        {
            if (_bIsDisposed)
                return;

            App.LogEvent($"[SFW] SlideDown: START, Title='{this.TitleBarText}', IsVisible={this.IsVisible}, _intentionallyVisible={_intentionallyVisible}, AllowsTransparency={this.AllowsTransparency}");

            // Any player viewer, including one set by another window through the shared static
            // fields, keeps the top panel hidden.
            if (PlaylistViewer != null || HtmlPlaylistViewer != null)
                bShowTopPanel = false;

            MainAppWindow.ShowTopPanel(bShowTopPanel);
            CurrentWindow = this;
            // Becomes the shared CurrentWindow before the other windows are hidden.
            App.MainAppWindow.HideAllOtherWindows(this);

            // m_width is still 0 only before the first Resize or SlideDown, so this branch reads
            // geometry from the main window once and caches it.
            if (m_width <= 0)
            {
                var mw = App.MainAppWindow;
                if (mw.WindowState == WindowState.Maximized)
                {
                    var screen = WpfScreen.GetScreenFrom(mw);
                    this.Left = screen.WorkingArea.Left;
                    this.Top = screen.WorkingArea.Top;
                    this.Width = screen.WorkingArea.Width;
                    this.Height = screen.WorkingArea.Height;
                    App.LogEvent($"[SFW] SlideDown: MAXIMIZED path — Screen=({screen.WorkingArea.Left},{screen.WorkingArea.Top},{screen.WorkingArea.Width},{screen.WorkingArea.Height})");
                }
                else
                {
                    this.Left = mw.PanelLeft;
                    this.Top = mw.PanelTop;
                    this.Width = mw.PanelWidth;
                    this.Height = mw.PanelHeight;
                    App.LogEvent($"[SFW] SlideDown: NORMAL path — Panel=({mw.PanelLeft},{mw.PanelTop},{mw.PanelWidth},{mw.PanelHeight}), MW.State={mw.WindowState}");
                }

                // A NaN or non-positive height is reset to 0 and an error sound plays. The window
                // then opens with an empty frame instead of throwing during layout.
                if (double.IsNaN(this.Height) || this.Height <= 0)
                {
                    App.LogEvent($"[SFW] SlideDown: WARNING Height is {this.Height} (NaN={double.IsNaN(this.Height)}), setting to 0");
                    this.Height = 0;
                    App.PlaySound("error");
                }
                // Left or Top can still be NaN when the panel has not been laid out; the top-left
                // of the main window's screen is used in that case.
                if (double.IsNaN(Left) || double.IsNaN(Top))
                {
                    App.LogEvent($"[SFW] SlideDown: WARNING Left/Top NaN (L={Left}, T={Top}), falling back to screen bounds");
                    var fallbackScreen = WpfScreen.GetScreenFrom(mw);
                    Left = fallbackScreen.WorkingArea.Left;
                    Top = fallbackScreen.WorkingArea.Top;
                }
                // Caches the chosen geometry so later opens skip the panel lookup.
                m_left = Left;
                m_top = Top;
                m_width = this.Width;
                m_height = this.Height;
                App.LogEvent($"[SFW] SlideDown: First open — stored L={m_left}, T={m_top}, W={m_width}, H={m_height}");
            }
            else
            {
                // Reopen path: the cached rectangle wins over any size or position the window
                // picked up while hidden.
                Left = m_left;
                Top = m_top;
                Width = m_width;
                Height = m_height;
                App.LogEvent($"[SFW] SlideDown: Reusing stored dims — L={m_left}, T={m_top}, W={m_width}, H={m_height}");
            }

            // Durations: 1000 ms window fade-in, 300 ms logo and loading-text fade, 300 ms frame
            // roll-down.
            var fadeInDuration = new Duration(new TimeSpan(0, 0, 0, 0, 1000));
            var logoFadeDuration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            var rollDownDuration = new Duration(new TimeSpan(0, 0, 0, 0, 300));


            // The window fades from 0.5 to 1. While the animation runs, its value takes precedence
            // over the local Opacity set just after.
            var oAnimation = new DoubleAnimation(0.5, 1.0, fadeInDuration);
            this.BeginAnimation(Window.OpacityProperty, oAnimation);
            this.Opacity = 1;

            // One animation instance drives both the logo and the loading message from 1 to 0.5.
            var oAnimation2 = new DoubleAnimation(1.0, 0.5, logoFadeDuration);
            Logo.BeginAnimation(UIElement.OpacityProperty, oAnimation2);
            txtLoadingMessage.BeginAnimation(UIElement.OpacityProperty, oAnimation2);

            // The title bar stays collapsed during the roll-down and reappears in
            // DARollDown_Completed.
            this.TitleBar.Visibility = Visibility.Collapsed;

            // Both branches give the window height minus 50. Example: height 900 rolls the frame
            // down from 0 to 850.
            double nHeight = (_windowManager != null) ? this.Height - 50 : this.Height - 50;
            App.LogEvent($"[SFW] SlideDown: Animation targetHeight={nHeight} (Window.Height={this.Height})");
            // DARollDown_Completed is the only place that raises SlideDownCompleted for this path,
            // so handlers added before SlideDown run about 300 ms later.
            var oAnimation3 = new DoubleAnimation(0, nHeight, rollDownDuration);
            oAnimation3.Completed += new EventHandler(DARollDown_Completed);
            PageFrame.BeginAnimation(FrameworkElement.HeightProperty, oAnimation3);

            try
            {
                // Set before Show so the IsVisibleChanged guard accepts this show instead of
                // re-hiding the window.
                _intentionallyVisible = true;
                this.Show();
                App.LogEvent($"[SFW] SlideDown: After Show() — Left={this.Left}, Top={this.Top}, Width={this.Width}, Height={this.Height}, ActualW={this.ActualWidth}, ActualH={this.ActualHeight}, WindowState={this.WindowState}");
                // Position is applied again right after Show and once more at Loaded priority, so
                // the cached position is what remains after the window appears and its first
                // layout pass.
                this.Left = m_left;
                this.Top = m_top;
                App.LogEvent($"[SFW] SlideDown: After re-apply — Left={this.Left}, Top={this.Top}");


                // Lets the main window rearrange its sliding windows, then brings this one to the
                // front.
                App.MainAppWindow.MoveAndResizeWindows();
                this.Activate();

                // Re-apply position after layout settles to ensure it sticks
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                {
                    App.LogEvent($"[SFW] SlideDown: Loaded callback — re-applying L={m_left}, T={m_top}, current L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}, ActualW={this.ActualWidth}, ActualH={this.ActualHeight}");
                    this.Left = m_left;
                    this.Top = m_top;
                }));

                // One-shot check one second after opening: logs the final geometry and pulls the
                // window back inside its screen.
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1000);
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    App.LogEvent($"[SFW] SlideDown: 1s timer — L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}, ActualW={this.ActualWidth}, ActualH={this.ActualHeight}, IsVisible={this.IsVisible}");
                    EnsureControlBoxVisibility();
                };
                timer.Start();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "SlidingFrameWindow.SlideDown");
            }
        }

        /// <summary>
        /// Closes this window with an animation. It clears the intended-visible flag, stops the
        /// browser window if its centre lies over the main window, releases the player viewers,
        /// saves the geometry and plays the ScaleUpAnimation storyboard. When the storyboard
        /// completes, Close_Completed closes the window. If the storyboard resource is missing, the
        /// close runs at once.
        /// </summary>
        public void SlideUpAndClose(bool bShowTopPanel = true)
        {
            if (_bIsDisposed)
                return;

            App.LogEvent($"[SFW] SlideUpAndClose: Title='{this.TitleBarText}', IsVisible={this.IsVisible}");

            try
            {
                // Cleared first so any show WPF makes during the close animation is undone by the
                // visibility guard.
                _intentionallyVisible = false;
                // "Overlapping" means the browser window's centre point lies inside the main
                // window's bounds; see IsOverlappingMainWindow.
                if (App.BrowserWindow != null && IsOverlappingMainWindow(App.BrowserWindow))
                {
                    App.BrowserWindow.Stop();
                }
                // Stop all media if this is a file viewer
                if (this.IsPlayerWindow && this.PlaylistViewer != null)
                {
                    this.PlaylistViewer.CleanUp();
                    this.PlaylistViewer = null;
                }

                if (this.IsPlayerWindow && this.HtmlPlaylistViewer != null)
                {
                    this.HtmlPlaylistViewer.CleanUp();
                    this.HtmlPlaylistViewer = null;
                }

                if (bShowTopPanel)
                    MainAppWindow.ShowTopPanel(true);

                // Only clears the shared CurrentWindow if it still points here, so closing a
                // background window does not unset another window that is current.
                if (CurrentWindow == this)
                    CurrentWindow = null;

                // Black fills the canvas behind the frame while the close animation scales the
                // window.
                FrameCanvas.Background = Brushes.Black;

                // Save window state before closing
                if (this._windowManager != null)
                {
                    // Geometry is saved before the animation, while the window still has its open
                    // size.
                    this._windowManager.SaveWindowState();
                }

                // Set up scale-up animation for closing
                this.RenderTransformOrigin = new Point(0.5, 0.5);

                // Get the scale-up animation from resources
                var scaleUpStoryboard = this.FindResource("ScaleUpAnimation") as Storyboard;
                // FindResource throws when the key is not found, and that path lands in the catch
                // below. The null check covers a resource found under the key that is not a
                // Storyboard.
                if (scaleUpStoryboard != null)
                {
                    // Add completed handler
                    scaleUpStoryboard.Completed += Close_Completed;

                    // Start animation
                    scaleUpStoryboard.Begin(this);
                }
                else
                {
                    // Fall back to completion if animation not found
                    Close_Completed(null, null);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        /// <summary>
        /// Fits PageFrame to the window's current actual size: height is ActualHeight minus the
        /// main window's combo height, width is Width minus 20. Example: ActualHeight 700, combo 28
        /// and Width 1000 give a frame of 980 by 672.
        /// </summary>
        public void SizeFrame()
        {
            try
            {
                // The combo's ActualHeight is 0 until it has been laid out, and the frame then
                // takes the full window height.
                double nOwnerHeight = App.MainAppWindow.OpenWindowCombo.ActualHeight;
                double nHeight = this.ActualHeight - nOwnerHeight;
                App.LogEvent($"[SFW] SizeFrame: ActualH={this.ActualHeight}, ComboH={nOwnerHeight}, nHeight={nHeight}, Width={this.Width}, m_width={m_width}");
                // NaN, for example before layout, or a negative result when the window is shorter
                // than the combo, is clamped to 0.
                if (double.IsNaN(nHeight) || nHeight < 0)
                {
                    App.LogEvent($"[SFW] SizeFrame: WARNING nHeight={nHeight} is bad, clamping to 0");
                    nHeight = 0;
                }
                PageFrame.Height = nHeight;

                // Grows the window back to the cached width if it has shrunk below it; a cache of
                // 0 is ignored.
                if (m_width > this.Width && m_width > 0)
                    this.Width = m_width;

                // Below 20 pixels the frame width would be zero or negative, so only the height is
                // applied and the width stays as it was.
                if (this.Width < 20)
                {
                    App.LogEvent($"[SFW] SizeFrame: WARNING Width={this.Width} < 20, bailing out");
                    return;
                }
                this.PageFrame.Width = this.Width - 20;
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        /// <summary>
        /// Save window size and position to settings
        /// </summary>
        public void SaveWindowState()
        {
            if (_windowManager != null)
            {
                _windowManager.SaveWindowState();
            }
        }

        /// <summary>
        /// Restore window size and position from saved settings
        /// </summary>
        public void RestoreWindowState()
        {
            if (_windowManager != null)
            {
                _windowManager.RestoreWindowState();
            }
        }

        /// <summary>
        /// Set only for the duration of DragMove in LayoutRoot_MouseDown. It is cleared again when
        /// the drag returns or throws.
        /// </summary>
        public bool IsBeingDragged { get; private set; }
        public bool IsBeingResized { get; private set; }

        /// <summary>
        /// Left double-click toggles between Maximized and Normal. A single left press starts a
        /// native window drag. A drag of 10 pixels or more is clamped to the screen, and a player
        /// window is then stretched to fill the screen it was dropped on.
        /// </summary>
        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // ClickCount above 1 covers double and triple clicks; both toggle the window
                    // state.
                    if (e.ClickCount > 1)
                    {
                        if (this.WindowState == WindowState.Maximized)
                        {
                            this.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            this.WindowState = WindowState.Maximized;
                        }
                        this.UpdateLayout();
                    }
                    else
                    {
                        // Position before the drag, compared afterwards to tell a drag from a
                        // click.
                        var beforeDrag = new Point(Left, Top);

                        // Only set flags when a real drag actually occurs
                        IsBeingDragged = true;
                        // DragMove blocks until the mouse button is released, so the lines after
                        // it see the final position.
                        this.DragMove();
                        IsBeingDragged = false;

                        // Get some info about the window's new position on the screen
                        Point ptPostDrag = new Point(Left, Top);
                        // The two axes are measured separately, not as one straight-line distance.
                        double distanceX = Math.Abs(ptPostDrag.X - beforeDrag.X);
                        double distanceY = Math.Abs(ptPostDrag.Y - beforeDrag.Y);

                        // If position has barely budged from the last position, we should treat this
                        // more like a click than a drag.
                        const double DRAG_MINIMUM = 10; // distance in pixels to be considered a drag rather than a click

                        // Movement under 10 pixels on both axes counts as a click: no clamp and no
                        // player resize. Example: a move of (6, 9) returns here; (6, 12) does not.
                        if (distanceX < DRAG_MINIMUM && distanceY < DRAG_MINIMUM)
                            return;

                        EnsureControlBoxVisibility();

                        // Player windows remember the device name of the drop screen under
                        // "PlayerScreenDeviceName" and resize to that screen's working area.
                        if (this.IsPlayerWindow)
                        {
                            // get the screen the window has now been dragged to
                            WpfScreen screen = EllaFen.WpfScreen.GetScreenFrom(this);

                            // store its name to use the next time this player app is opened
                            App.SaveUserSetting("PlayerScreenDeviceName", screen.DeviceName);

                            // after this window has been dragged into any screen, always make it full screen on 
                            // that screen
                            var scaleTransform = App.DPITransform(this);
                            // Working-area values are multiplied by the scale App.DPITransform
                            // returns for this window. Example: a 1920x1040 area at scale 1.25
                            // becomes 2400x1300.
                            this.Width = screen.WorkingArea.Width * scaleTransform.ScaleX;
                            this.Height = screen.WorkingArea.Height * scaleTransform.ScaleY;
                            this.Left = screen.WorkingArea.Left * scaleTransform.ScaleX;
                            this.Top = screen.WorkingArea.Top * scaleTransform.ScaleY;

                            PageFrame.Height = this.Height;
                            PageFrame.Width = this.Width;

                            // make sure its height is sized appropriately for the new screen its on
                            var DAHeight = new DoubleAnimation(0, this.Height - 50, new TimeSpan(0, 0, 0, 0, 500));
                            // Rolls the frame from 0 to the window height minus 50 over 500 ms,
                            // which overrides the full-height value set just above while the
                            // animation runs.
                            PageFrame.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);

                            EnsureControlBoxVisibility();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBeingDragged = false;
                App.LogEvent("exception in LayoutRoot_MouseDown" + ex.Message);
            }
        }

        

        /// <summary>
        /// Lighter construction tied to a SlidingButton. It takes the button's menu and adds the
        /// Closed cleanup, but it skips the panel geometry, the owner, the visibility guard, the
        /// window manager and the LocationChanged clamp that the parameterless constructor sets up.
        /// </summary>
        public SlidingFrameWindow(SlidingButton button)
        {
            this.Button = button;
            this.Menu = button.Menu;
            InitializeComponent();
            this.Closed += new EventHandler(SlidingFrameWindow_Closed);
            // Comes after InitializeComponent because the setter changes named title-bar elements.
            this.IsTitleBarEditable = false;          
        }

        
        
        /// <summary>
        /// Snaps Width and Left back to the cached m_width and m_left with 1 ms animations. The
        /// animations keep holding those values after they finish, so later plain assignments to
        /// Width or Left have no visible effect until the animations are removed, for example by
        /// StopAllAnimations.
        /// </summary>
        private void DAHeight_Completed2(object sender, EventArgs e)
        {
            var timeSpan = new Duration(new TimeSpan(0, 0, 0, 0, 1));
            var DAWidth = new DoubleAnimation(this.Width, m_width, timeSpan);
            this.BeginAnimation(FrameworkElement.WidthProperty, DAWidth);

            var DALeft = new DoubleAnimation(Left, m_left, timeSpan);
            this.BeginAnimation(Window.LeftProperty, DALeft);
        }

        public delegate void SlideDownCompletedHandler(SlidingFrameWindow window);

        /// <summary>
        /// Raised when a roll-down finishes, with the window as argument. The open methods add
        /// lambdas with += and nothing removes them before Closed, so every handler added over the
        /// window's life runs on each later completion.
        /// </summary>
        public event SlideDownCompletedHandler SlideDownCompleted;


        /// <summary>
        /// Reference comparison with the shared CurrentWindow.
        /// </summary>
        public static bool IsCurrentWindow(SlidingFrameWindow window)
        {
            if (window == SlidingFrameWindow.CurrentWindow)
                return true;
            return false;
        }

        /// <summary>
        /// Reads the title of the shared CurrentWindow, not this instance, and reports whether it
        /// contains "Settings" (case-sensitive). It throws if CurrentWindow is null.
        /// </summary>
        public bool IsSettingsWindow()
        {
            if (CurrentWindow.TitleBarText != null)
            {
                if (CurrentWindow.TitleBarText.Contains("Settings"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when this instance is one of the main window's InWindow, OutWindow or PeopleWindow.
        /// </summary>
        public bool IsFolderWindow()
        {
            if (this == App.MainAppWindow.InWindow)
                return true;
            if (this == App.MainAppWindow.OutWindow)
                return true;
            if (this == App.MainAppWindow.PeopleWindow)
                return true;
            return false;
        }

        public double TargetHeight { get; set; }

        /// <summary>
        /// Ends SlideDown's roll-down. Removing the height animation first lets SizeFrame's height
        /// assignment take effect; while the animation holds its end value, assigned heights are
        /// ignored. It then shows the title bar and canvas, sizes the frame, removes the border and
        /// raises SlideDownCompleted.
        /// </summary>
        private void DARollDown_Completed(object sender, EventArgs e)
        {
            App.LogEvent($"[SFW] DARollDown_Completed: Title='{this.TitleBarText}', L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}, ActualW={this.ActualWidth}, ActualH={this.ActualHeight}, IsVisible={this.IsVisible}, WindowState={this.WindowState}");
            PageFrame.BeginAnimation(FrameworkElement.HeightProperty, null);

            TitleBar.Visibility = Visibility.Visible;
            FrameCanvas.Visibility = Visibility.Visible;
            // SizeFrame uses ActualHeight, which by now reflects the window shown by SlideDown.
            SizeFrame();
            this.BorderThickness = new Thickness(0);
            App.LogEvent($"[SFW] DARollDown_Completed: After SizeFrame — PageFrame.W={PageFrame.Width}, PageFrame.H={PageFrame.Height}, SlideDownCompleted={SlideDownCompleted != null}");

            // Notify that slide down animation is complete
            if (SlideDownCompleted != null)
            {
                // Invoke the event
                SlideDownCompleted(this);
            }
        }

        /// <summary>
        /// Plays a 300 ms zoom-in on PageFrame: scale goes from 0.7 to 1 and skew from 10 to 0
        /// degrees on both axes, around the window's centre.
        /// </summary>
        private void AnimateSlideDown()
        {
            var timeSpan = new Duration(TimeSpan.FromMilliseconds(300));
            var oTransformGroup = new System.Windows.Media.TransformGroup();

            // Scale transformation
            var scaleTransform = new ScaleTransform();
            // Centres are taken from Width and Height at the moment of the call; a later resize
            // does not move them.
            scaleTransform.CenterX = this.Width / 2;
            scaleTransform.CenterY = this.Height / 2;

            var DAScaleY = new DoubleAnimation(0.7, 1.0, timeSpan);
            var DAScaleX = new DoubleAnimation(0.7, 1.0, timeSpan);

            oTransformGroup.Children.Add(scaleTransform);

            // Skew transformation
            var skewTransform = new SkewTransform(0, 0);
            skewTransform.CenterX = this.Width / 2;
            skewTransform.CenterY = this.Height / 2;

            var DASkewX = new DoubleAnimation(10.0, 0.0, timeSpan);
            var DASkewY = new DoubleAnimation(10.0, 0.0, timeSpan);

            oTransformGroup.Children.Add(skewTransform);

            // Apply transformations
            PageFrame.RenderTransform = oTransformGroup;

            // Start animations
            skewTransform.BeginAnimation(System.Windows.Media.SkewTransform.AngleXProperty, DASkewX);
            skewTransform.BeginAnimation(System.Windows.Media.SkewTransform.AngleYProperty, DASkewY);
            scaleTransform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, DAScaleY);
            scaleTransform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, DAScaleX);
        }

        /// <summary>
        /// Same finishing steps as DARollDown_Completed, but it leaves any height animation on
        /// PageFrame in place.
        /// </summary>
        private void DAOpacity_Completed(object sender, EventArgs e)
        {
            TitleBar.Visibility = Visibility.Visible;
            FrameCanvas.Visibility = Visibility.Visible;
            SizeFrame();
            this.BorderThickness = new Thickness(0);
            if (SlideDownCompleted != null)
            {
                // Invoke the event
                SlideDownCompleted(this);
            }
        }

        public void HideTitleBar()
        {
            TitleBar.Height = 0;
        }

        /// <summary>
        /// Grows the title bar from 0 to dHeight over 500 ms and sets the title. When the growth
        /// finishes, DAHeight_Completed creates a compose page using strTitle as the package type.
        /// </summary>
        public void ShowPage(double dHeight, string strTitle)
        {
            

            var timeSpan = new Duration(new TimeSpan(0, 0, 0, 0, 500));
            var DAHeight = new DoubleAnimation(0, dHeight, timeSpan);
            DAHeight.Completed +=new EventHandler(DAHeight_Completed);

            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);
            TitleBarText = strTitle;
            m_strButtonText = strTitle;
            // Registers with EllaFen's ControlBox under the id strTitle + "Window"; the Closed
            // handler unregisters it.
            EllaFen.ControlBox.RegisterWindow(this, strTitle + "Window", strTitle,false);
        }

        /// <summary>
        /// Runs when ShowPage's title animation ends: the stored button text becomes the package
        /// type for a new compose page, and the frame is fitted to the window.
        /// </summary>
        private void DAHeight_Completed(object sender, EventArgs e)
        {
            CreateNewPackagePage(m_strButtonText, null);
            SizeFrame();
            
        }

        /// <summary>
        /// Grows PageFrame from nothing to its full size over 750 ms while fading it in.
        /// </summary>
        public void SlideFrameDown()
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 750);


            // Target height is the panel height minus the combo height minus 25. Example: 900 - 30
            // - 25 = 845.
            double ndHeight = App.MainAppWindow.PanelHeight - App.MainAppWindow.OpenWindowCombo.ActualHeight -25;

            var DAHeight = new DoubleAnimation(0, ndHeight, timeSpan);
            PageFrame.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);
            var DAWidth = new DoubleAnimation(0, ActualWidth, timeSpan);
            PageFrame.BeginAnimation(FrameworkElement.WidthProperty, DAWidth);

            var oAnimation = new DoubleAnimation(0, 1, timeSpan);
            PageFrame.BeginAnimation(UIElement.OpacityProperty, oAnimation);
        }

        /// <summary>
        /// Grows FrameCanvas from 0 to the window size and fades it in, while the title bar grows
        /// from 0 to 50, all over 750 ms.
        /// </summary>
        public void SlideFrameInFromNextButton()
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 750);

            var oAnimation = new DoubleAnimation(0, 1, timeSpan);
            FrameCanvas.BeginAnimation(UIElement.OpacityProperty, oAnimation);

            var DAWidth = new DoubleAnimation(0, this.Width, timeSpan);
            FrameCanvas.BeginAnimation(FrameworkElement.WidthProperty, DAWidth);

            var DAHeight = new DoubleAnimation(0, this.Height, timeSpan);
            FrameCanvas.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);

            var DATitleSize = new DoubleAnimation(0, 50, timeSpan);
            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DATitleSize);
        }

        /// <summary>
        /// First half of a page-turn to the right: the canvas fades to 0.5 and slides from 0 to the
        /// window width while the title bar shrinks from 50 to 0. SlideFrameInRight runs when the
        /// slide ends.
        /// </summary>
        public void SlideFrameRight()
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 750);

            var oAnimation = new DoubleAnimation(1, 0.5, timeSpan);
            FrameCanvas.BeginAnimation(UIElement.OpacityProperty, oAnimation);

            // Only the slide's Completed starts the second half; the fade and title animations
            // have the same 750 ms length.
            var DALeft = new DoubleAnimation(0, this.Width, timeSpan);
            DALeft.Completed += new EventHandler(SlideFrameInRight);
            FrameCanvas.BeginAnimation(Canvas.LeftProperty, DALeft);

            var DAHeight = new DoubleAnimation(50, 0, timeSpan);
            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);

            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Second half of the rightward turn: the canvas enters from one window width to the left
        /// (-Width to 0), fading back to 1 while the title bar regrows to 50 over 750 ms.
        /// </summary>
        public void SlideFrameInRight(object sender, EventArgs e)
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 750);

            var oAnimation = new DoubleAnimation(0.5, 1, timeSpan);
            FrameCanvas.BeginAnimation(UIElement.OpacityProperty, oAnimation);

            // Starting at minus the width puts the canvas just off the left edge.
            var DALeft = new DoubleAnimation(0 - this.Width, 0, timeSpan);
            FrameCanvas.BeginAnimation(Canvas.LeftProperty, DALeft);

            var DAHeight = new DoubleAnimation(0, 50, timeSpan);
            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);
        }

        /// <summary>
        /// Mirror of SlideFrameRight: the canvas slides out to minus the width, then
        /// SlideFrameInLeft brings it in from the right.
        /// </summary>
        public void SlideFrameLeft()
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 750);

            var oAnimation = new DoubleAnimation(1, 0.5, timeSpan);
            FrameCanvas.BeginAnimation(UIElement.OpacityProperty, oAnimation);

            var DALeft = new DoubleAnimation(0, 0 - this.Width, timeSpan);
            DALeft.Completed += new EventHandler(SlideFrameInLeft);
            FrameCanvas.BeginAnimation(Canvas.LeftProperty, DALeft);

            var DAHeight = new DoubleAnimation(50, 0, timeSpan);
            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);

            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Second half of the leftward turn: the canvas enters from the right edge (Width to 0)
        /// over 500 ms, shorter than the 750 ms exit.
        /// </summary>
        private void SlideFrameInLeft(object sender, EventArgs e)
        {
            Duration timeSpan = new TimeSpan(0, 0, 0, 0, 500);

            var oAnimation = new DoubleAnimation(0.5, 1, timeSpan);
            FrameCanvas.BeginAnimation(UIElement.OpacityProperty, oAnimation);

            var DALeft = new DoubleAnimation(this.Width, 0, timeSpan);
            FrameCanvas.BeginAnimation(Canvas.LeftProperty, DALeft);

            var DAHeight = new DoubleAnimation(0, 50, timeSpan);
            TitleBar.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);
        }

        public void OnlineViewer()
        {
            PageFrame.Navigate(App.FoldersPage.OnlineViewerPage);
        }

        private void ShowWaitScreen()
        {

        }

        public SSPackageList PackageList
        {
            get
            {
                return _PackageList;
            }
            set
            {
                _PackageList = value;
            }
        }

        /// <summary>
        /// Player windows start on the main window's panel rectangle. SlideDown overrides this with
        /// the cache once m_width is non-zero.
        /// </summary>
        private void LoadPlayerWindowPositionSettings()
        {
            Left = App.MainAppWindow.PanelLeft;
            Top = App.MainAppWindow.PanelTop;
            Width = App.MainAppWindow.PanelWidth;
            Height = App.MainAppWindow.PanelHeight;
        }

        /// <summary>
        /// Looks up a screen by device name, such as the one LayoutRoot_MouseDown saved. If several
        /// screens match, the last one in enumeration order is used; when none matches, or the
        /// lookup throws, the primary screen is returned.
        /// </summary>
        public static WpfScreen GetScreen(string strDeviceName)
        {
            try
            {
                var screens = WpfScreen.AllScreens(App.MainAppWindow);

                WpfScreen screen = null;
                foreach (var s in screens)
                {
                    if (s.DeviceName == strDeviceName)
                        screen = s;
                }

                if (screen == null)
                {
                    screen = WpfScreen.Primary;
                }
                return screen;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "GetScreen");
                return WpfScreen.Primary;
            }
        }

        internal void NavigateVideoEditor(EllaFen.VideoEditorControl videoEditorControl)
        {
        }

        #region PlaylistViewer

        /// <summary>
        /// Static backing fields: every SlidingFrameWindow reads and writes the same two viewer
        /// slots, so setting a viewer on one window replaces it for all of them.
        /// </summary>
        public static PlaylistViewer _PlaylistViewer;
        public static HtmlPlaylistViewer _HtmlPlaylistViewer;
        /// <summary>
        /// Item this window was opened for. CastPlaylist and ViewPlaylist2 refuse a second item
        /// while it is set, and only the Closed handler clears it, so each of those calls works
        /// once per window.
        /// </summary>
        private SSPackageListItem m_packagelistitem;

        /// <summary>
        /// Instance-looking wrapper over the shared static field.
        /// </summary>
        public PlaylistViewer PlaylistViewer
        {
            get
            {
                return _PlaylistViewer;
            }
            set
            {
                _PlaylistViewer = value;
            }
        }

        public HtmlPlaylistViewer HtmlPlaylistViewer
        {
            get
            {
                return _HtmlPlaylistViewer;
            }
            set
            {
                _HtmlPlaylistViewer = value;
            }
        }

        private bool _bIsPlayerWindow;

        public bool IsPlayerWindow
        {
            get
            {
                return _bIsPlayerWindow;
            }
            set
            {
                _bIsPlayerWindow = value;
            }
        }

        /// <summary>
        /// Opens a file in the HTML player. It releases any previous HTML viewer, closes the other
        /// player windows, places and slides this window down, then creates the viewer and
        /// navigates to it. It always returns null; on failure the message is shown to the user and
        /// written into the loading text.
        /// </summary>
        public PlaylistViewer ViewFile(string strFile)
        {
            Hideable = true;

            try
            {
                ShowWaitScreen();
                SetColors(Brushes.Black, Brushes.White);
                LoadingImage.Visibility = System.Windows.Visibility.Visible;
                // The shared viewer may belong to another window; it is cleaned up before this
                // window takes the slot.
                if (HtmlPlaylistViewer != null)
                {
                    HtmlPlaylistViewer.CleanUp();
                }

                // This handler reads HtmlPlaylistViewer when the roll-down ends, about 300 ms
                // later, by which time the viewer created below has been assigned.
                SlideDownCompleted += (w) =>
                {
                    w.Focus();
                    if (HtmlPlaylistViewer != null)
                    {
                        HtmlPlaylistViewer.Focus();
                    }
                };
                this.IsPlayerWindow = true;
                // Passes itself so CloseAllPlayerWindows can leave this window open.
                App.MainAppWindow.CloseAllPlayerWindows(this);
                LoadPlayerWindowPositionSettings();
                SlideDown(false);
                // The viewer is created after SlideDown starts, so the roll-down animation runs
                // while the viewer loads.
                PlaylistViewer = null;
                HtmlPlaylistViewer = new HtmlPlaylistViewer(this, strFile);
                
                PageFrame.Navigate(HtmlPlaylistViewer);
                LoadingImage.Visibility = System.Windows.Visibility.Collapsed;
                return null;
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
                txtLoadingMessage.Text = "ERROR:" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Plays a YouTube id in a cast page, using the thumbnail as the loading image until the
        /// roll-down ends. The thumbnail must be an absolute URI; a null or relative value makes
        /// new Uri throw, and the catch shows the error and returns null.
        /// </summary>
        public CastPackagePage CastYoutube(string id, string title, string thumbnail)
        {
            Hideable = true;

            try
            {
                ShowWaitScreen();
                SetColors(Brushes.Black, Brushes.White);
                LoadingImage.Source = new BitmapImage(new Uri(thumbnail));
                LoadingImage.Visibility = System.Windows.Visibility.Visible;
                CastPackagePage castpage = new CastPackagePage(id); ;
                PageFrame.Navigate(castpage);
                
                // Captures castpage itself, so the focus step targets this call's page even if the
                // frame has moved on.
                SlideDownCompleted += (w) =>
                {
                    LoadingImage.Visibility = System.Windows.Visibility.Collapsed;
                    w.Focus();
                    if (castpage != null)
                    {
                        castpage.Focus();
                    }
                };
                SlideDown(false);
                return castpage;
            }
            catch(Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
                txtLoadingMessage.Text = "ERROR:" + ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Opens a package item in a cast page. It returns null without doing anything if the
        /// window already holds an item. A null item is accepted, but then no thumbnail is set.
        /// </summary>
        public CastPackagePage CastPlaylist(SSPackageListItem packagelistitem)
        {
            Hideable = true;

            // Hideable is already set before this check, so a refused call still shows the
            // minimize button.
            if (m_packagelistitem != null)
                return null;

            m_packagelistitem = packagelistitem;
            
            try
            {
                ShowWaitScreen();
                SetColors(Brushes.Black, Brushes.White);

                // Thumbnail order: the item's loaded image, then its URL, then the bundled
                // question-mark image.
                if (packagelistitem != null)
                {
                    if (packagelistitem.Thumbnail != null)
                    {
                        this.LoadingImage.Source = packagelistitem.Thumbnail;
                    }
                    else if (packagelistitem.ThumbnailURL != null)
                    {
                        this.LoadingImage.Source = new BitmapImage(new Uri(packagelistitem.ThumbnailURL));
                    }
                    else
                    {
                        this.LoadingImage.Source = new BitmapImage(new Uri(App.GetImagePath("questionmark.jpg")));
                        App.LogEvent("no thumbnail for packagelistitem: " + packagelistitem.Subject + "something wrong?");
                    }
                    LoadingImage.Visibility = System.Windows.Visibility.Visible;
                }

                CastPackagePage castplayerpage = new CastPackagePage(packagelistitem);
                PageFrame.Navigate(castplayerpage);

                SlideDownCompleted += (w) =>
                {
                    LoadingImage.Visibility = System.Windows.Visibility.Collapsed;
                    w.Focus();
                    if (castplayerpage != null)
                    {
                        castplayerpage.Focus();
                    }
                };
                SlideDown(false);
                return castplayerpage;
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
                txtLoadingMessage.Text = "ERROR:" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Moves the real system cursor to (xpos, ypos) in screen pixels and sends a left press and
        /// release there, so the click reaches whatever window is under that point.
        /// </summary>
        public static void LeftMouseClick(int xpos, int ypos)
        {
            SetCursorPos(xpos, ypos);
            mouse_event(MOUSEEVENTF_LEFTDOWN, xpos, ypos, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, xpos, ypos, 0, 0);
        }

        /// <summary>
        /// Opens a package item in the shared HTML player. Unlike CastPlaylist, it replaces any
        /// item already held. It marks the item read and asks the folders page to refresh that
        /// item's folder. A null item throws on the thumbnail check; the error is shown and null is
        /// returned.
        /// </summary>
        public PlaylistViewer ViewPlaylist(SSPackageListItem packagelistitem)
        {
            
            Hideable = true;

            // Overwrites the held item with no guard, so this method works on windows that already
            // hold one.
            m_packagelistitem = packagelistitem;

            try
            {
                ShowWaitScreen();
                SetColors(Brushes.Black, Brushes.White);

                if (packagelistitem.Thumbnail != null)
                {
                    this.LoadingImage.Source = packagelistitem.Thumbnail;
                }
                else if (packagelistitem.ThumbnailURL != null)
                {
                    this.LoadingImage.Source = new BitmapImage(new Uri(packagelistitem.ThumbnailURL));
                }
                else
                {
                    this.LoadingImage.Source = new BitmapImage(new Uri(App.GetImagePath("questionmark.jpg")));
                    App.LogEvent("no thumbnail for packagelistitem: " + packagelistitem.Subject + "something wrong?");
                }
                LoadingImage.Visibility = System.Windows.Visibility.Visible;

                if (HtmlPlaylistViewer != null)
                {
                    HtmlPlaylistViewer.CleanUp();
                }

                // When the roll-down completes, this hides both the window's and the viewer's
                // loaders and focuses the viewer and the window. Errors are logged instead of
                // thrown, so one failure does not stop the handlers added after it.
                SlideDownCompleted += (w) =>
                {
                    try
                    {
                        LoadingImage.Visibility = System.Windows.Visibility.Collapsed;
                        if (HtmlPlaylistViewer != null)
                        {
                            HtmlPlaylistViewer.Loader.Visibility = System.Windows.Visibility.Collapsed;
                            HtmlPlaylistViewer.Focus();
                        }
                        w.Focus();
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex, null);
                    }
                    
                };
                this.IsPlayerWindow = true;
                App.MainAppWindow.CloseAllPlayerWindows(this);
                LoadPlayerWindowPositionSettings();
                SlideDown(false);
                PlaylistViewer = null;
                HtmlPlaylistViewer = new HtmlPlaylistViewer(this, packagelistitem);
                
                // Marks the item read before the folder refresh, so the folder view shows it as
                // read.
                packagelistitem.Read = true;
                
                App.FoldersPage.UpdateFolderForItem(packagelistitem);
                PageFrame.Navigate(HtmlPlaylistViewer);
                return null;
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
                txtLoadingMessage.Text = "ERROR:" + ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Browser page created by ViewPlaylist2; Closed, Dispose and CleanupFileViewer blank it.
        /// </summary>
        public MitarenBrowserPage mitarenBrowserPage;

        /// <summary>
        /// Opens a package item in an embedded browser page pointed at the web viewer. It returns
        /// false if the window already holds an item or if setup throws, and true once navigation
        /// and the click timer have started.
        /// </summary>
        public bool ViewPlaylist2(SSPackageListItem packagelistitem)
        {
            Background = Brushes.Black;
            Hideable = true;

            // The window background is set black even when the call is refused here.
            if (m_packagelistitem != null)
                return false;

            m_packagelistitem = packagelistitem;

            // These two lines are outside the try block, so a null item throws to the caller
            // instead of reaching the error display.
            var strLocalStoragePath = m_packagelistitem.LocalStoragePath;
            packagelistitem.LoadFileInformation();
            
            try
            {
                ShowWaitScreen();
                SetColors(Brushes.Black, Brushes.White);

                if (packagelistitem.Thumbnail != null)
                {
                    this.LoadingImage.Source = packagelistitem.Thumbnail;
                }
                else if (packagelistitem.ThumbnailURL != null)
                {
                    this.LoadingImage.Source = new BitmapImage(new Uri(packagelistitem.ThumbnailURL));
                }
                else
                {
                    this.LoadingImage.Source = new BitmapImage(new Uri(App.GetImagePath("questionmark.jpg")));
                    App.LogEvent("no thumbnail for packagelistitem: " + packagelistitem.Subject + "something wrong?");
                }
                LoadingImage.Visibility = System.Windows.Visibility.Visible;

                if (PlaylistViewer != null)
                {
                    PlaylistViewer.CleanUp();
                }

                SlideDownCompleted += (w) =>
                {
                    LoadingImage.Visibility = System.Windows.Visibility.Collapsed;
                    w.Focus();
                    if (PlaylistViewer != null)
                    {
                        PlaylistViewer.Focus();
                    }
                };
                this.IsPlayerWindow = true;
                App.MainAppWindow.CloseAllPlayerWindows(this);
                LoadPlayerWindowPositionSettings();
                SlideDown(false);

                string packageidstr = packagelistitem.PackageID;
                string ownerstr = packagelistitem.OwnerID;
                string channelstr = string.Empty;

                // The first channel is used if the item has any; otherwise the channel parameter
                // is empty.
                if (packagelistitem.Channels != null)
                {
                    if (packagelistitem.Channels.Count() > 0)
                        channelstr = packagelistitem.Channels[0];
                }
                // Query string built from owner id, package id and channel, with viewer=mitaren.
                // Example: owner "a", package "b", no channels gives
                // ".../veam?ownerid=a&packageid=b&channel=&viewer=mitaren".
                var myurl = App.WebPagesUrl + "/veam?ownerid=" + ownerstr + "&packageid=" + packageidstr + "&channel=" + channelstr + "&viewer=mitaren";

                this.mitarenBrowserPage = new MitarenBrowserPage(myurl, false);
                this.mitarenBrowserPage.BrowserAction += (page, strAction, param) =>
                {                
                    System.Console.WriteLine("SlidingFrameWindow:BrowserPage.BrowserAction" + strAction);
                };
                this.mitarenBrowserPage.BrowserEvent += (strEvent, param) =>
                {
                    System.Console.WriteLine("SlidingFrameWindow:BrowserPage.BrowserEvent" + strEvent);
                };
                packagelistitem.Read = true;
                App.FoldersPage.UpdateFolderForItem(packagelistitem);
                PageFrame.Background = Brushes.Black;
                // A 34-pixel bottom border on the frame keeps the browser's lower edge clear of
                // the window's bottom.
                PageFrame.BorderThickness = new Thickness(0, 0, 0, 34);
                PageFrame.Navigate(this.mitarenBrowserPage);
                txtTitleBar.Opacity = 0;

                // The cursor position is captured once, when the method runs, so the timer can
                // click back at that spot later.
                DispatcherTimer Timer = new DispatcherTimer();
                bool bFirstTime = true;
                System.Drawing.Point pos = System.Windows.Forms.Control.MousePosition;
                int xpos = pos.X;
                int ypos = pos.Y;
                Timer.Interval = new TimeSpan(0, 0, 3);
                // Ticks every 3 seconds. The first tick clicks the frame's centre; the second
                // clicks the captured position and stops the timer, so the timer fires exactly
                // twice.
                Timer.Tick += (sender, e) =>
                {
                    Point ptMiddle = new Point(PageFrame.ActualWidth / 2, PageFrame.ActualHeight / 2);
                    // Without a presentation source the centre stays in frame-local coordinates,
                    // and the click lands near the screen's top-left instead. Example: a 1000x600
                    // frame gives (500, 300) either way before conversion.
                    if (PresentationSource.FromVisual(PageFrame) != null)
                        ptMiddle = PageFrame.PointToScreen(ptMiddle);
                    int xmiddle = Convert.ToInt32(ptMiddle.X);
                    int ymiddle = Convert.ToInt32(ptMiddle.Y);

                    if (bFirstTime)
                    {
                        SlidingFrameWindow.LeftMouseClick(xmiddle, ymiddle);
                        bFirstTime = false;
                    }
                    else
                    {
                        SlidingFrameWindow.LeftMouseClick(xpos, ypos);
                        Timer.Stop();
                    }
                };
                Timer.Start();
                
                return true;
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
                txtLoadingMessage.Text = "ERROR:" + ex.Message;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Shows a contact's profile page, titled with the contact's name or, when that is null or
        /// empty, the email address. The page is recorded as CurrentPage, which btnClose_Click
        /// compares against.
        /// </summary>
        public ContactProfilePage OpenContactPage(Contact Contact, string tab = null)
        {
            var contactPage = new ContactProfilePage(this, Contact, tab);

            // This sets Window.Title; the visible title bar text comes from TitleBarText, which is
            // left unchanged.
            string strTitle = Contact.Name;
            if (string.IsNullOrEmpty(strTitle))
                strTitle = Contact.EmailAddress;

            this.Title = strTitle;
            CurrentPage = contactPage;
            SizeFrame();
            PageFrame.Navigate(contactPage);

            return contactPage;
        }

        public Page CurrentPage;
        /// <summary>
        /// Navigates the frame to a page, doing nothing when that exact instance is already shown,
        /// so no duplicate journal entry is made.
        /// </summary>
        public void NavigatePage(Page page)
        {
            if (PageFrame.Content == page)
                return ;

            CurrentPage = page;
            PageFrame.Navigate(page);
        }

        /// <summary>
        /// Shows search results under a fixed title with theme colours and the close button
        /// visible; only SearchPage is navigated to.
        /// </summary>
        public void NavigateYouTubeSearchPage(Page SearchPage, Page PackagePage)
        {
            Title = "Youtube search results";
            SetThemeColors();
            btnClose.Visibility = Visibility.Visible;
            this.NavigatePage(SearchPage);
        }

        /// <summary>
        /// Shows a feed page titled with the feed's own title and makes it the current page.
        /// </summary>
        public void OpenFeedPage(RSSFeedPage FeedPage)
        {
            Title = FeedPage.Title;
            btnClose.Visibility = Visibility.Visible;
            CurrentPage = FeedPage;
            PageFrame.Navigate(FeedPage);
        }

        /// <summary>
        /// Shows the shared folders page and then asks it to open strFolder inside this frame. The
        /// close button is hidden, so the view can only be left by other means.
        /// </summary>
        public void OpenFolderPage(string strFolder)
        {
            Title = strFolder;
            btnClose.Visibility = Visibility.Hidden;
            SetThemeColors();
            CurrentPage = App.FoldersPage;
            PageFrame.Navigate(CurrentPage);
            // Runs after Navigate, so the folders page can load the folder into a frame that is
            // already showing it.
            App.FoldersPage.OpenFolderPage(PageFrame, strFolder);
        }

        /// <summary>
        /// Creates and shows a search page for the given terms and returns it so the caller can
        /// drive it.
        /// </summary>
        public SearchPage NewSearchPage(string strSearchTerms)
        {
            SetThemeColors();
            var searchPage = new SearchPage(strSearchTerms);
            CurrentPage = searchPage;
            PageFrame.Navigate(CurrentPage);
            return searchPage;
        }

        /// <summary>
        /// Sets the same brushes on the window and on ColorHolder. These are fixed brushes, so
        /// later theme changes do not affect them.
        /// </summary>
        public void SetColors(Brush backgroundBrush, Brush foregroundBrush)
        {
            ColorHolder.Background = this.Background = backgroundBrush;
            ColorHolder.Foreground = this.Foreground = foregroundBrush;
        }

        /// <summary>
        /// Resource references, unlike SetColors, follow the BaseBackground and TextForeground
        /// resources when the theme changes.
        /// </summary>
        public void SetThemeColors()
        {
            this.SetResourceReference(Control.BackgroundProperty, "BaseBackground");
            this.SetResourceReference(Control.ForegroundProperty, "TextForeground");
            ColorHolder.SetResourceReference(TextBlock.BackgroundProperty, "BaseBackground");
            ColorHolder.SetResourceReference(TextBlock.ForegroundProperty, "TextForeground");
        }

        /// <summary>
        /// Opens an existing draft in a compose page with the draft's subject as title and the
        /// save-draft button shown. NewPackageWindow_SlideDownCompleted sizes the page once a
        /// roll-down completes; this method does not start one.
        /// </summary>
        public ComposePackagePage OpenDraftPackagePage(SSPlayList DraftPlaylist)
        {
            App.LogEvent("OpenDraftPackagePage");
            Hideable = true;
            SetColors(Brushes.Black, Brushes.White);
            PackagePage = new ComposePackagePage(this, DraftPlaylist);
            CurrentPage = PackagePage;
            TitleBarText = DraftPlaylist.Subject;
            ControlBox3.ShowSaveDraft = true;
            SlideDownCompleted += new SlidingFrameWindow.SlideDownCompletedHandler(NewPackageWindow_SlideDownCompleted);
            PageFrame.Navigate(PackagePage);

            return PackagePage;
        }

        public ComposePackagePage PackagePage;
        /// <summary>
        /// Command the compose page should run after the roll-down;
        /// NewPackageWindow_SlideDownCompleted consumes it and resets it to empty.
        /// </summary>
        private string m_strNewPackageType = "";

        /// <summary>
        /// Creates a blank compose page, optionally seeded with a description, and stores
        /// strPackageType to run as a command once the roll-down finishes. It returns the page at
        /// once, before that command has run.
        /// </summary>
        public ComposePackagePage CreateNewPackagePage(string strPackageType = "", string description = null)
        {
            App.LogEvent($"[SFW] CreateNewPackagePage: type='{strPackageType}', L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}, AllowsTransparency={this.AllowsTransparency}");
            Hideable = true;
            SetColors(Brushes.Black, Brushes.White);
            PackagePage = new ComposePackagePage(this, description);
            CurrentPage = PackagePage;
            m_strNewPackageType = strPackageType;
            ControlBox3.ShowSaveDraft = true;
            SlideDownCompleted += new SlidingFrameWindow.SlideDownCompletedHandler(NewPackageWindow_SlideDownCompleted);
            PageFrame.Navigate(PackagePage);

            App.LogEvent($"[SFW] CreateNewPackagePage: PageFrame navigated, PageFrame.W={PageFrame.Width}, PageFrame.H={PageFrame.Height}");

            return PackagePage;
        }

        /// <summary>
        /// Finishes a compose window after the roll-down. It fits the frame, runs any stored
        /// package-type command and takes the resulting subject as the title, then focuses the
        /// page's tagger 500 ms later. Because this handler is added on every create or open call
        /// and never removed, it can run more than once per roll-down.
        /// </summary>
        void NewPackageWindow_SlideDownCompleted(SlidingFrameWindow window)
        {
            App.LogEvent($"NewPackageWindow_SlideDownCompleted - START: L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}, ActualW={this.ActualWidth}, ActualH={this.ActualHeight}, WindowState={this.WindowState}");

            SizeFrame();

            // Re-reads the page from CurrentPage, so if the user navigated elsewhere this becomes
            // null and the tagger step is skipped.
            PackagePage = CurrentPage as ComposePackagePage;
            App.LogEvent($"NewPackageWindow_SlideDownCompleted - PackagePage is null: {PackagePage == null}");

            // The command runs before the null check below, so a stored type with a non-compose
            // current page throws to the caller of the event.
            if (!string.IsNullOrEmpty(m_strNewPackageType))
            {
                App.LogEvent($"NewPackageWindow_SlideDownCompleted - Running command: {m_strNewPackageType}");
                PackagePage.RunCommand(m_strNewPackageType);

                TitleBarText = PackagePage.txtSubject.Text;
                m_strNewPackageType = "";
            }

            if (PackagePage != null)
            {
                App.LogEvent($"NewPackageWindow_SlideDownCompleted - Tagger is null: {PackagePage.Tagger == null}");
                if (PackagePage.Tagger != null)
                {
                    App.LogEvent("NewPackageWindow_SlideDownCompleted - Starting 500ms timer for Tagger focus");
                    // The 500 ms delay gives the page time to finish its own layout before focus
                    // is set; a focus failure is only logged.
                    var timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                    timer.Tick += (s, e) =>
                    {
                        App.LogEvent("NewPackageWindow_SlideDownCompleted - Timer tick, calling SetFocus");
                        timer.Stop();
                        try
                        {
                            PackagePage.Tagger.SetFocus();
                            App.LogEvent("NewPackageWindow_SlideDownCompleted - SetFocus called successfully");
                        }
                        catch (Exception ex)
                        {
                            App.LogException(ex, "NewPackageWindow_SlideDownCompleted - SetFocus failed");
                        }
                    };
                    timer.Start();
                    App.LogEvent("NewPackageWindow_SlideDownCompleted - Timer started");
                }
                else
                {
                    App.LogEvent("NewPackageWindow_SlideDownCompleted - Tagger is NULL, cannot set focus");
                }
            }
            else
            {
                App.LogEvent("NewPackageWindow_SlideDownCompleted - PackagePage is NULL");
            }

            App.LogEvent("NewPackageWindow_SlideDownCompleted - END");
        }

        /// <summary>
        /// Builds a folder page, loads the named folder and shows it with the close button hidden,
        /// then fits the frame.
        /// </summary>
        public FolderPage CreateFolderPage(string strFolderName)
        {
            btnClose.Visibility = Visibility.Hidden;
            var folderPage = new FolderPage();
            folderPage.LoadFolder(strFolderName);
            PageFrame.Navigate(folderPage);
            CurrentPage = folderPage;
            SizeFrame();
            return folderPage;
        }

        /// <summary>
        /// A click on the title bar opens the window-picker dropdown (when its button is visible),
        /// moves focus off the compose page and puts the caret in the editable title.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnDropDownMenu_Click(null, null);
            this.Focus();
            if (PackagePage != null)
                PackagePage.LoseFocus();
            txtEditableTitleBar.SetFocus();
        }

        /// <summary>
        /// Handles every close request, including the control box, the logo and the close button. A
        /// compose page that is not on screen is brought back instead of closing. An unchanged
        /// compose page asks whether to delete or keep as a draft. A changed one deletes its
        /// draft.xml and closes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A second click while a close animation is still running is ignored; see
            // _isProcessingClose.
            if (_isProcessingClose)
            {
                App.LogEvent("btnClose_Click: Re-entrancy detected, ignoring additional close click");
                return;
            }
            _isProcessingClose = true;

            bool bCurrentPageIsChannelInfoPage = false;
            try
            {
                // A channel info page on screen gets to handle the close itself; when HandleClose
                // returns true, the window stays open.
                if (App.FoldersPage?.ChannelListPage?.CurrentChannelInfoPage != null && App.FoldersPage.ChannelListPage.CurrentChannelInfoPage == CurrentPage)
                {
                    // These windows need to be prompted so that the user has the opportunity to select from
                    // save options, eg save, save and exit, or discard, OR cancel the close altogether.
                    if (App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.HandleClose())
                        return;
                }
                // Closing from a secondary page first returns to the compose page, so the compose
                // page is never closed unseen.
                if (PackagePage != null && CurrentPage != PackagePage)
                {
                    NavigatePage(PackagePage);
                    return;
                }
                else if (PackagePage != null && PackagePage.IsDefault)
                {
                    try
                    {
                        // Yes means delete: draft.xml is removed and the close goes ahead. No
                        // means keep: the window is hidden, not closed. Any other result cancels.
                        MessageBoxResult result = MessageWindow.ShowDeleteOrDraftDialog("this veam has unsaved content", "delete or save to drafts?");
                        if (result == MessageBoxResult.Yes)
                        {
                            // A failed delete is ignored and the close still goes ahead.
                            string strDraftPath = PackagePage.PackageDirectory + "\\draft.xml";
                            try
                            {
                                System.IO.File.Delete(strDraftPath);
                            }
                            catch { }
                        }
                        else if (result == MessageBoxResult.No)
                        {
                            // The dropdown is closed before the slide-up, so it does not stay open
                            // over a hidden window.
                            App.MainAppWindow.OpenWindowCombo.IsDropDownOpen = false;
                            SlideUpAndHide();
                        }
                        // Every choice except Yes stops here, so only a delete choice reaches
                        // SlideUpAndClose.
                        if (result != MessageBoxResult.Yes)
                            return;
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex);
                    }
                }
                else if (PackagePage != null)
                {
                    try
                    {
                        // A non-default compose page is closed without prompting, and its draft
                        // file is removed if it exists.
                        string strDraftPath = PackagePage.PackageDirectory + "\\draft.xml";
                        if (System.IO.File.Exists(strDraftPath))
                            System.IO.File.Delete(strDraftPath);
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex);
                    }
                }

                SlideUpAndClose();
                // Despite its name, this flag only records that SlideUpAndClose was reached. It
                // keeps the finally block from clearing _isProcessingClose, which CloseCompleted
                // clears instead once the animation has finished.
                bCurrentPageIsChannelInfoPage = true;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
            finally { if (bCurrentPageIsChannelInfoPage == false) _isProcessingClose = false; }
        }

        /// <summary>
        /// Final step of an animated close: closes the window, which runs the Closed cleanup,
        /// removes it from the main window's list, restores the top panel and stops the browser
        /// page. The re-entrancy guard is always cleared, even when a step throws.
        /// </summary>
        public void CloseCompleted()
        {
            App.LogEvent($"[SFW] CloseCompleted: Title='{this.TitleBarText}'");
            try
            {
                // Close runs the Closed handler synchronously, so the cleanup is finished before
                // the window is removed from the list.
                this.Close();
                MainAppWindow.RemoveSlidingWindow(this);
                MainAppWindow.ShowTopPanel(true);
                App.BrowserPage.Stop();
            }
            catch(Exception ex)
            {
                App.LogException(ex);
            }finally
            {
                _isProcessingClose = false;
            }
        }

        /// <summary>
        /// Completion handler for the close storyboard, also called directly with null arguments
        /// when the storyboard is missing. It removes itself from the storyboard so the handler is
        /// not left attached, finishes the close, then parks the browser window if its centre lies
        /// over the main window.
        /// </summary>
        private void Close_Completed(object sender, EventArgs e)
        {
            // Clean up animation handler
            try
            {
                // A failed lookup here is ignored so the close still finishes.
                var scaleUpStoryboard = this.FindResource("ScaleUpAnimation") as Storyboard;
                if (scaleUpStoryboard != null)
                {
                    scaleUpStoryboard.Completed -= Close_Completed;
                }
            }
            catch { }

            // Complete the close
            CloseCompleted();

            // SleepAll runs before Hide, so the browser window's content is put to sleep before
            // the window is hidden.
            if (App.BrowserWindow != null && IsOverlappingMainWindow(App.BrowserWindow))
            {
                App.BrowserWindow.SleepAll();
                App.BrowserWindow.Hide();
            }
        }

        /// <summary>
        /// True when a visible window's centre lies inside the main window's bounds, edges
        /// included. Example: main window at (0,0) size 1000x800 and a window at Left 900 with
        /// width 300 has its centre at x=1050, so the result is false.
        /// </summary>
        private static bool IsOverlappingMainWindow(Window window)
        {
            if (window == null || !window.IsVisible || App.MainAppWindow == null)
                return false;

            var mainBounds = new Rect(App.MainAppWindow.Left, App.MainAppWindow.Top,
                App.MainAppWindow.ActualWidth, App.MainAppWindow.ActualHeight);
            var windowCenter = new Point(window.Left + window.ActualWidth / 2,
                window.Top + window.ActualHeight / 2);
            return windowCenter.X >= mainBounds.Left && windowCenter.X <= mainBounds.Right &&
                   windowCenter.Y >= mainBounds.Top && windowCenter.Y <= mainBounds.Bottom;
        }

        /// <summary>
        /// Acts only while the dropdown button is visible: selects this window in the main window's
        /// combo, opens the list and shows the top panel.
        /// </summary>
        private void btnDropDownMenu_Click(object sender, RoutedEventArgs e)
        {
            if (btnDropDownMenu.Visibility == Visibility.Visible)
            {
                App.MainAppWindow.OpenWindowCombo.SelectedItem = this;
                App.MainAppWindow.OpenWindowCombo.IsDropDownOpen = true;
                MainAppWindow.ShowTopPanel(true);
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            SlideUpAndHide();
        }

        /// <summary>
        /// Hides the window without closing it. The frame height shrinks to 0 over 800 ms while the
        /// window fades to 0.25 over 700 ms, and the fade's completion hides the window, so the
        /// hide happens before the height animation ends. The window and its page stay alive for a
        /// later SlideDown.
        /// </summary>
        public void SlideUpAndHide(bool bShowTopPanel = true)
        {
            if (_bIsDisposed)
                return;

            App.LogEvent($"[SFW] SlideUpAndHide: Title='{this.TitleBarText}', IsVisible={this.IsVisible}, L={this.Left}, T={this.Top}, W={this.Width}, H={this.Height}");

            // By default the main window is shown and activated, so focus lands on it once this
            // window disappears.
            if (bShowTopPanel)
            {
                MainAppWindow.ShowTopPanel(true);
                // Ensure main window stays visible
                if (App.MainAppWindow != null)
                {
                    App.MainAppWindow.Show();
                    App.MainAppWindow.Activate();
                }
            }

            if (CurrentWindow == this)
                CurrentWindow = null;

            FrameCanvas.Background = Brushes.Black;
            var timeSpan = new Duration(new TimeSpan(0, 0, 0, 0, 800));

            // The animation starts from the frame's actual height, so a frame still rolling down
            // shrinks from wherever it has reached.
            var DAHeight = new DoubleAnimation(PageFrame.ActualHeight, 0, timeSpan);
            PageFrame.BeginAnimation(FrameworkElement.HeightProperty, DAHeight);

            var timeSpan2 = new Duration(new TimeSpan(0, 0, 0, 0, 700));
            // The 0.25 end value is held after the fade completes; the next SlideDown starts its
            // own 0.5 to 1 fade, and Rollup removes the animation.
            var oAnimation = new DoubleAnimation(1, 0.25, timeSpan2);
            oAnimation.Completed += new EventHandler(Minimize_Completed);
            this.BeginAnimation(Window.OpacityProperty, oAnimation);
        }

        /// <summary>
        /// Hides the window with the intended-visible flag cleared, so WPF cannot show it again on
        /// its own, and reports it to the main window's combo as an open, hidden item.
        /// </summary>
        private void Minimize_Completed(object sender, EventArgs e)
        {
            _intentionallyVisible = false;
            this.Hide();
            App.MainAppWindow.SetOpenWindowComboItem(this);
        }

        #region PROPERTIES

        private bool m_bEditableTitleBar;

        /// <summary>
        /// When true, the editable title box is shown in place of the static title text. The getter
        /// also re-applies the visual state each time it is read.
        /// </summary>
        public bool IsTitleBarEditable
        {
            get
            {
                SetTitleBar();
                return m_bEditableTitleBar;
            }

            set
            {
                m_bEditableTitleBar = value;
                SetTitleBar();
            }
        }

        /// <summary>
        /// Both title elements stay in the layout and are switched by opacity. Hit testing on the
        /// editable panel is turned off when it is hidden, so clicks go through to the title bar.
        /// </summary>
        void SetTitleBar()
        {
            if (m_bEditableTitleBar)
            {
                this.txtTitleBar.Opacity = 0;
                this.EditableTitleBarPanel.Opacity = 1;
                this.EditableTitleBarPanel.IsHitTestVisible = true;
            }
            else
            {
                this.txtTitleBar.Opacity = 1;
                this.EditableTitleBarPanel.Opacity = 0;
                this.EditableTitleBarPanel.IsHitTestVisible = false;
            }
        }

        private string _StatusText;
        /// <summary>
        /// Every assignment notifies the main window, so its entry for this window can update.
        /// </summary>
        public string StatusText
        {
            get
            {
                return _StatusText;
            }
            set
            {
                _StatusText = value;
                MainAppWindow.UpdateSlidingWindow(this);
            }
        }

        private string titleBarText;
        /// <summary>
        /// One assignment updates the stored title, the static title text, the editable box's
        /// placeholder and the main window's entry.
        /// </summary>
        public string TitleBarText
        {
            get
            {
                return titleBarText;
            }
            set
            {
                titleBarText = value;
                txtTitleBar.Text = value;
                txtEditableTitleBar.txtPlaceholder.Text = value;
                MainAppWindow.UpdateSlidingWindow(this);
            }
        }

        /// <summary>
        /// Player windows are not hidden by this test. Because the viewer fields are static, a
        /// viewer open in any window makes this false for all of them.
        /// </summary>
        public bool ShouldHide()
        {
            if(this.PlaylistViewer != null || this.HtmlPlaylistViewer != null)
                return false;
            return true;
        }

        private bool m_bHideable;

        /// <summary>
        /// Whether the window can be hidden; the setter also shows the minimize button when true
        /// and hides it otherwise.
        /// </summary>
        public bool Hideable
        {
            get
            {
                return m_bHideable;
            }

            set
            {
                m_bHideable = value;
                if(value == true)
                {
                    btnMin.Visibility = Visibility.Visible;
                }
                else
                {
                    btnMin.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion

        #region MENU

        private MainMenu Menu;

        #endregion

        

        /// <summary>
        /// On activation, the dropdown button shows only when the combo lists more than one window
        /// and this window is hideable. The minimize button follows Hideable.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (App.MainAppWindow.OpenWindowCombo.Items.Count > 1 && Hideable)
            {
                btnDropDownMenu.Visibility = Visibility.Visible;
            }
            else
            {
                btnDropDownMenu.Visibility = Visibility.Hidden;
            }
            if(Hideable == true)
            {
                btnMin.Visibility = Visibility.Visible;
            }
            else
            {
                btnMin.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Turns a multi-line title into one line. Example: "Hello\r\n  world\n" becomes "Hello
        /// world ", then "Hello world " after double spaces collapse, then "Hello world" after the
        /// trim.
        /// </summary>
        private static string StripLineReturns(string text)
        {
            // Text with no CR or LF is returned unchanged: no trimming and no collapsing of
            // spaces.
            if (text == null || !(text.Contains('\r') || text.Contains('\n')))
                return text;

            text = text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            // Repeats until no double space remains, so any run of spaces ends as one space.
            while (text.Contains("  "))
                text = text.Replace("  ", " ");
            return text.Trim();
        }

        /// <summary>
        /// When the editable title loses focus, its cleaned text becomes both the window title and
        /// the compose page's subject. An empty subject switches the page to its default subject,
        /// and the page restyles and refreshes its headers.
        /// </summary>
        private void txtEditableTitleBar_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PackagePage != null)
            {
                var strSubject = StripLineReturns(txtEditableTitleBar.Text);
                txtEditableTitleBar.Text = strSubject;
                this.TitleBarText = PackagePage.txtSubject.Text = strSubject;
                
                // TitleBarText was already set to the cleaned text, so after an empty entry the
                // title bar stays empty while the edit box shows the default subject.
                if (string.IsNullOrEmpty(PackagePage.txtSubject.Text))
                {
                    PackagePage.UseDefaultSubject = true;
                    txtEditableTitleBar.Text = PackagePage.txtSubject.Text = PackagePage.DefaultSubject;
                }
                else
                {
                    PackagePage.UseDefaultSubject = false;
                }
                
                PackagePage.ApplySubjectStyling();
                PackagePage.UpdateHeaders();
            }
        }

        /// <summary>
        /// On focus, the editable title is loaded from the page's trimmed subject in normal style,
        /// and both boxes select all their text so typing replaces it.
        /// </summary>
        private void txtEditableTitleBar_GotFocus(object sender, RoutedEventArgs e)
        {

            if (PackagePage != null)
            {
                txtEditableTitleBar.Text = this.TitleBarText = PackagePage.txtSubject.Text.Trim();
                txtEditableTitleBar.FontStyle = FontStyles.Normal;
                PackagePage.txtSubject.ScrollToEnd();
                PackagePage.txtSubject.SelectAll();
                txtEditableTitleBar.SelectAll();
            }
        }

        /// <summary>
        /// Keeps the editable title and the page subject in step on every key: line breaks are
        /// stripped, the text is copied to the page, the page's own key handler runs, and whatever
        /// it leaves is copied back.
        /// </summary>
        private void txtEditableTitleBar_KeyUp(object sender, KeyEventArgs e)
        {
            if (PackagePage != null)
            {
                var stripped = StripLineReturns(txtEditableTitleBar.Text);
                if (stripped != txtEditableTitleBar.Text)
                {
                    txtEditableTitleBar.Text = stripped;
                }
                PackagePage.txtSubject.Text = txtEditableTitleBar.Text;
                // Passes this window's sender and key event straight to the page's handler, which
                // then sees the title box as its source.
                PackagePage.txtSubject_KeyUp(sender, e);
                txtEditableTitleBar.Text = PackagePage.txtSubject.Text;
            }
        }

        /// <summary>
        /// The logo opens the browser's navigation panel only while the current page is the app's
        /// Facebook page.
        /// </summary>
        private void MitarenLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPage == App.FacebookPage)
            {
                App.BrowserPage.ShowNavPanel();
            }
        }

        /// <summary>
        /// Copies a fixed string to the clipboard and beeps. Clipboard calls can throw while
        /// another process holds the clipboard, and any failure is ignored.
        /// </summary>
        private void SecretGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText("SECRET_PLACEHOLDER");
                App.Beep(10000, 500);
            }
            catch { }
        }

        /// <summary>
        /// Shrinks LayoutRoot to fit an 800 by 650 design (600 plus a 50-pixel title) and never
        /// enlarges it. Example: 640x500 gives xscale 0.8 and yscale 450/600 = 0.75, so everything
        /// is scaled by 0.75.
        /// </summary>
        private void ScaleWindow()
        {
            double yscale = (this.ActualHeight-50) / 600;
            double xscale = this.ActualWidth / 800;

            if (xscale > 1)
                xscale = 1;

            if (yscale > 1)
                yscale = 1;

            double scale = Math.Min(xscale, yscale);

            this.LayoutRoot.LayoutTransform = new ScaleTransform(scale,
                                                        scale,
                                                        this.ActualWidth / 2,
                                                        this.ActualHeight / 2);


        }



        /// <summary>
        /// Sends key presses to the shared PlaylistViewer if one exists, otherwise to the HTML
        /// viewer; with neither, the key is left unhandled.
        /// </summary>
        private void SlidingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.PlaylistViewer != null)
            {
                this.PlaylistViewer.PlaylistViewer1_KeyDown(sender, e);
                return;
            }

            if (HtmlPlaylistViewer!=null)
            {
                this.HtmlPlaylistViewer.UserControl_KeyDown(sender, e);
                return;
            }
        }

        /// <summary>
        /// Clicking the logo runs the same close path as the close button, including its prompts
        /// and guard.
        /// </summary>
        private void Logo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnClose_Click(sender, e);
        }

        private void txtEditableTitleBar_KeyUp()
        {

        }

        /// <summary>
        /// Plays the control box's dock animation and then hides the window the same way
        /// Minimize_Completed does. It also removes the opacity animation and resets opacity to 1,
        /// so the next show starts fully opaque.
        /// </summary>
        public void Rollup()
        {
            ControlBox3.PlayDockAnimation(this,
                new EventHandler((s, e) =>
                {
                    _intentionallyVisible = false;
                    this.Hide();
                    // The animation must be removed first, because a local Opacity value has no
                    // visible effect while an animation holds the property.
                    this.BeginAnimation(OpacityProperty, null);
                    this.Opacity = 1;
                    App.MainAppWindow.SetOpenWindowComboItem(this);
                }));

        }

        /// <summary>
        /// Same as Rollup without the dock animation, so the window disappears at once.
        /// </summary>
        public void RollupForCapture()
        {
            _intentionallyVisible = false;
            this.Hide();
            this.BeginAnimation(OpacityProperty, null);
            this.Opacity = 1;
            App.MainAppWindow.SetOpenWindowComboItem(this);
        }

        /// <summary>
        /// Maps control-box command names to actions; unknown names do nothing.
        /// </summary>
        private void ControlBox_ButtonClick(string strCommand)
        {
            switch (strCommand)
            {
                case "btnClose":
                    btnClose_Click(null, null);
                    break;
                case "btnRollup":
                    Rollup();
                    break;
                // Saves the draft when a compose page exists, then closes the combo dropdown and
                // hides the window.
                case "btnSaveDraft":
                    if (PackagePage != null)
                        PackagePage.SaveDraft();
                    App.MainAppWindow.OpenWindowCombo.IsDropDownOpen = false;
                    SlideUpAndHide();
                    break;
                case "btnMin":
                    btnMin_Click(null, null);
                    break;
                case "btnMax":
                    MainAppWindow.Max();
                    break;
                case "btnNormal":
                    MainAppWindow.Normal();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The control box's screen picker moves the window to the chosen screen.
        /// </summary>
        void ControlBox_DeviceClick(WpfScreen screen)
        {
            this.Move(screen);
        }

        private void ControlBox_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the new size in the diagnostic text and clamps the window to its screen after
        /// every resize. The event is left unhandled so it still reaches other listeners.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.txtSize.Text = this.Width.ToString() + "x" + this.Height.ToString();
            EnsureControlBoxVisibility();
            e.Handled = false;
        }

        /// <summary>
        /// Reacts to player activity: "activity" shows TopGrid. "inactivity" hides it and sends it
        /// to z-index -100, behind other children of the same panel. "ended", "paused" and any
        /// other command do nothing.
        /// </summary>
        public void HandleCommand(string strCommand, object parameter = null)
        {
            switch (strCommand)
            {
                case "activity":
                    TopGrid.Visibility = Visibility.Visible;
                    break;
                case "inactivity":
                    System.Windows.Controls.Panel.SetZIndex(TopGrid, -100);
                    TopGrid.Visibility = Visibility.Hidden;
                    break;
                case "ended":
                    break;
                case "paused":
                    break;

                default:
                    break;
            }
        }

        internal void SetControlBoxMode(string mode)
        {
            this.ControlBox3.SetMode(mode);
        }

        public void HandleScreenChanged()
        {
            this.EnsureControlBoxVisibility();
        }

        /// <summary>
        /// Clamps only the right and top edges to the working area of the window's current screen,
        /// so the control box in the top-right corner stays reachable. Left and bottom overflow are
        /// left alone. Example: right edge 1920, Left 1500 and Width 600 give a right edge of 2100,
        /// so Left becomes 1320.
        /// </summary>
        private void EnsureControlBoxVisibility()
        {
            try
            {
                // Check if the window is positioned within any screen's working area
                var screen = EllaFen.WpfScreen.GetScreenFrom(this);
                // Uses Width, not ActualWidth, so a pending width change counts before layout
                // runs.
                double rightEdge = this.Left + this.Width;
                double topEdge = this.Top;

                // Ensure the window is not positioned too far right or top
                if (rightEdge > screen.WorkingArea.Right || topEdge < screen.WorkingArea.Top)
                {
                    // Adjust position to ensure control box is visible
                    if (rightEdge > screen.WorkingArea.Right)
                    {
                        // Setting Left raises LocationChanged, which calls this method again. That
                        // second pass finds the window inside the bounds and changes nothing, so
                        // the calls end there.
                        this.Left = screen.WorkingArea.Right - this.Width;
                    }
                    if (topEdge < screen.WorkingArea.Top)
                    {
                        this.Top = screen.WorkingArea.Top;
                    }

                    // Log the adjustment
                    App.LogEvent($"Window position adjusted to ensure control box visibility. New position: Left={this.Left}, Top={this.Top}");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "EnsureControlBoxVisibility");
            }
        }

        // Registers the LocationChanged handler
        public void RegisterLocationChangedHandler()
        {
            // The parameterless constructor calls this; calling it again adds the handler a second
            // time, and each move then runs the clamp twice.
            this.LocationChanged += SlidingFrameWindow_LocationChanged;
        }

        // LocationChanged event handler
        private void SlidingFrameWindow_LocationChanged(object sender, EventArgs e)
        {
            // Every move is clamped to the screen and then recorded, so the recorded position is
            // the one after clamping.
            try
            {
                // Ensure window boundaries
                EnsureControlBoxVisibility();

                // Update last known position
                _previousLeft = this.Left;
                _previousTop = this.Top;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "SlidingFrameWindow_LocationChanged");
            }
        }

        /// <summary>
        /// Moves the window to a given screen. With a window manager, the manager's MoveToScreen
        /// moves it and the clamp runs 100 ms later. Without one, the window keeps Normal state but
        /// is sized and placed to fill the screen's working area, keeping its caption bar
        /// draggable. Both paths end with MainWindow.SendWinZ.
        /// </summary>
        public void Move(EllaFen.WpfScreen screen)
        {
            // Handle screen movement more carefully
            if (this._windowManager != null)
            {
                // Use the window manager's MoveToScreen method
                this._windowManager.MoveToScreen(screen);

                // Ensure control box stays visible
                var timer = new DispatcherTimer();
                // The 100 ms delay lets the manager's move settle before the clamp reads the new
                // position.
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    EnsureControlBoxVisibility();
                };
                timer.Start();
            }
            else
            {
                // Fallback if window manager not available
                try
                {
                    // Update control box state
                    ControlBox3.SetState(System.Windows.WindowState.Maximized);

                    // Don't use maximized state as it can cause issues
                    // Instead, resize and position the window directly
                    // Make this window the size of the current screen so that it looks (slightly) full screen,
                    // but with a caption bar (which allows the player window to be dragged off to a non-full-screen
                    // position on the current screen).
                    WindowState = System.Windows.WindowState.Normal;
                    // Working-area values are multiplied by the main window's scale factors;
                    // SizeToContent is switched to Manual right after so content cannot resize the
                    // window away from these values.
                    this.Width = screen.WorkingArea.Width * App.GetScaleX(App.MainAppWindow);
                    this.Height = screen.WorkingArea.Height * App.GetScaleY(App.MainAppWindow);
                    this.SizeToContent = System.Windows.SizeToContent.Manual;

                    this.Top = screen.WorkingArea.Top * App.GetScaleX(App.MainAppWindow);
                    this.Left = screen.WorkingArea.Left * App.GetScaleY(App.MainAppWindow);

                    // Activate to bring to front
                    this.Activate();

                    // Ensure control box stays visible
                    this.EnsureControlBoxVisibility();
                }
                catch (Exception ex)
                {
                    App.LogEvent(ex.Message);
                }
            }

            // Runs after either path, whether or not the fallback threw.
            MainWindow.SendWinZ();
        }

        /// <summary>
        /// True only between SlideDown's Show and a deliberate hide or close; the IsVisibleChanged
        /// handler re-hides any show that happens while it is false.
        /// </summary>
        private bool _intentionallyVisible;
        /// <summary>
        /// Button passed to the second constructor.
        /// </summary>
        public SlidingButton Button;
        public ComboBoxItem Item;
        
    }
}
