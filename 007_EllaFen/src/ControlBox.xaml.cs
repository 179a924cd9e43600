using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;

namespace EllaFen
    {
    /// <summary>
    /// Window control box with navigation, snapping and window switcher
    /// </summary>
    public partial class ControlBox : UserControl
        {
        #region Static Window Registry

        /// <summary>
        /// Represents a window in the global registry
        /// </summary>
        public class WindowListItem
            {
            public Window Window { get; set; }
            public string Title { get; set; }
            public string TypeName { get; set; }
            public string TypeIcon { get; set; }
            public string TypeIconPathData { get; set; }
            public bool IsCurrentWindow { get; set; }
            public bool IsDocked { get; set; }
            public double LastLeft { get; set; }
            public double LastTop { get; set; }
            public bool IsOverlayManaged { get; set; }
            /// <summary>
            /// While set, this window's moves do not drive a pack move, but the window can still be
            /// picked up as a packed member of another window.
            /// </summary>
            public bool SuppressPackMovement { get; set; } // When true, skip pack movement logic during critical operations
            /// <summary>
            /// Drag and screen moves never carry a window where this is false.
            /// </summary>
            public bool IsPackMember { get; set; } = true; // When false, window is independent - not included in pack logic or navigation control

            /// <summary>
            /// True only for switcher placeholders built from the always-show list.
            /// </summary>
            public bool IsNotOpened => Window == null;
            public bool HasPathIcon => !string.IsNullOrEmpty(TypeIconPathData);
            }

        /// <summary>
        /// Relative position of a screen button in the compact layout
        /// </summary>
        private class ScreenPosition
            {
            public WpfScreen Screen { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            }

        /// <summary>
        /// Size of a screen button in the compact layout
        /// </summary>
        private class ScreenSize
            {
            public double Width { get; set; }
            public double Height { get; set; }
            }

        // Static registry of tracked windows (for XAML binding and cross-window communication)
        private static List<WeakReference<ControlBox>> _allControlBoxes = new List<WeakReference<ControlBox>>();
        /// <summary>
        /// Every read and write of this list is done under _windowsLock, because registration and
        /// pack movement reach it from static entry points.
        /// </summary>
        private static List<WindowListItem> _allWindows = new List<WindowListItem>();
        private static object _windowsLock = new object();

        // Windows always listed in the switcher, shown as placeholders while not registered
        private static readonly List<(string, string)> _alwaysShowWindows = new List<(string, string)>
            {
            ("EmailWindow", "Email"),
            ("BrowserWindow", "Browser"),
            ("AIWindow", "A.I.")
            };

        /// <summary>
        /// Event fired when windows are registered or unregistered
        /// </summary>
        public static event EventHandler WindowsChanged;

        /// <summary>
        /// Notifies all ControlBox instances that the window list has changed.
        /// Call this when a window is registered or unregistered.
        /// </summary>
        public static void NotifyWindowsChanged()
            {
            try
                {
                // Drops ControlBox references whose targets have been collected. Exceptions thrown
                // by subscribers are swallowed here, so one failing handler stops the rest of the
                // invocation list silently.
                _allControlBoxes.RemoveAll(wr => !wr.TryGetTarget(out _));
                WindowsChanged?.Invoke(null, EventArgs.Empty);
                }
            catch (Exception) { }
            }

        /// <summary>
        /// Registers a window with the static window registry
        /// isOverlayManaged: when true, pack movement logic will skip this window
        /// (it manages its own position, e.g., browser in overlay mode)
        /// </summary>
        public static void RegisterWindow(Window window, string name, string title = null, bool isOverlayManaged = false)
            {
            if (window == null)
                return;

            // Cleanup any stale registration for this same window instance first
            WindowPackCoordinator.Unsubscribe(window);

            lock (_windowsLock)
                {
                // Check if already in registry - remove old entry if re-registering
                _allWindows.RemoveAll(w => ReferenceEquals(w.Window, window));

                // Create new registry item
                var item = new WindowListItem
                    {
                    Window = window,
                    Title = title ?? window.Title ?? name,
                    TypeName = name,
                    TypeIcon = GetWindowTypeIcon(name),
                    TypeIconPathData = GetWindowTypeIconPathData(name),
                    IsCurrentWindow = false,
                    LastLeft = window.Left,
                    LastTop = window.Top,
                    IsOverlayManaged = isOverlayManaged
                    };

                _allWindows.Add(item);
                }

            // Subscribe to location changes for pack movement coordination
            WindowPackCoordinator.Subscribe(window);

            // Raised outside the lock, so subscribers that read the registry do not run while
            // _windowsLock is held.
            NotifyWindowsChanged();
            }

        /// <summary>
        /// Unregisters a window from the static window registry
        /// </summary>
        public static void UnregisterWindow(Window window)
            {
            if (window == null)
                return;

            // Unsubscribe from location changes
            WindowPackCoordinator.Unsubscribe(window);

            lock (_windowsLock)
                {
                _allWindows.RemoveAll(w => ReferenceEquals(w.Window, window));
                }

            NotifyWindowsChanged();
            }

        /// <summary>
        /// Gets an icon for a window type (legacy fallback)
        /// </summary>
        private static string GetWindowTypeIcon(string windowType)
            {
            if (windowType == null)
                return "🗔";

            // Common window type patterns
            if (windowType.Contains("MainWindow"))
                return "🏠";
            if (windowType.Contains("Email"))
                return "✉";
            if (windowType.Contains("Browser"))
                return "🌐";
            if (windowType.Contains("AI") || windowType.Contains("A.I."))
                return "";
            if (windowType.Contains("Message"))
                return "💬";
            if (windowType.Contains("Sliding"))
                return "📄";

            // Default
            return "🗔";
            }

        /// <summary>
        /// Programmatic icon for window types that have no standard emoji.
        /// Returns null for types that have a good emoji (fallback to GetWindowTypeIcon).
        /// </summary>
        private static string GetWindowTypeIconPathData(string windowType)
            {
            if (windowType == null)
                return null;
            if (windowType.Contains("AI") || windowType.Contains("A.I."))
                {
                return "M9.1730042,17.631012C8.0690002,17.662018 7.1400146,18.511017 7.7010193,21.404999 7.7010193,21.404999 9.6820068,29.596008 20.439026,24.094025 21.182007,23.71402 24.843018,21.72702 24.436005,21.108002 24.022003,20.47702 20.131012,21.825012 16.679016,21.404999 16.679016,21.404999 14.488007,21.074005 11.449005,18.464996 10.996002,18.076996 10.031006,17.606995 9.1730042,17.631012z M7.7940063,6.5390015C7.5620117,6.552002 7.4120178,6.9290161 7.6620178,7.1110229 8.0050049,7.3619995 8.3910217,7.4980164 8.7910156,7.5639954L8.7910156,10.766998 10.286011,10.766998C11.357025,9.335022,9.8950195,8.6500244,9.8950195,8.6500244L9.8950195,7.5610046C10.372009,7.4850159 10.837006,7.3240051 11.25,7.1110229 11.593018,6.9349976 11.291016,6.4200134 10.949005,6.5940247 10.039001,7.0630188 8.8450012,7.2380066 7.9640198,6.5940247 7.9060059,6.552002 7.8480225,6.5350037 7.7940063,6.5390015z M20.612,6.526001C20.620026,6.9060059 20.447998,7.3630066 20.331024,7.6150208 19.646027,8.848999 19.130005,8.2319946 19.130005,8.2319946 20.89801,10.796021 21.862,10.546997 22.149017,10.156006 23.335022,8.5390015 20.612,6.526001 20.612,6.526001z M20.532013,4.355011C19.983002,4.3699951 19.446014,4.5180054 18.985016,4.855011 18.676025,5.0800171 18.973999,5.5980225 19.286011,5.3710022 20.167999,4.7290039 21.362,4.9049988 22.271027,5.3710022 22.613007,5.5469971 22.915009,5.0320129 22.572998,4.855011 22.001007,4.5610046 21.328003,4.3630066 20.664001,4.355011 20.620026,4.3540039 20.576019,4.3540039 20.532013,4.355011z M16,0C24.835999,0 32,7.1640015 32,15.999023 32,24.835999 24.835999,32 16,32 7.1640015,32 0,24.835999 0,15.999023 0,7.1640015 7.1640015,0 16,0z";
                }
            return null;
            }

        #endregion

        #region Events

        /// <summary>
        /// Delegate for button click events (close, roll, etc.)
        /// </summary>
        /// <param name="strCommand">The command identifier (e.g., "btnClose", "btnRollup")</param>
        public delegate void ButtonClickDelegate(string strCommand);

        /// <summary>
        /// Event fired when a close/roll button is clicked
        /// </summary>
        public event ButtonClickDelegate ButtonClick;

        /// <summary>
        /// Delegate for device/screen click events
        /// </summary>
        /// <param name="screen">The WpfScreen that was clicked</param>
        public delegate void DeviceClickDelegate(WpfScreen screen);

        /// <summary>
        /// Event fired when a screen/device is clicked
        /// </summary>
        public event DeviceClickDelegate DeviceClick;

        /// <summary>
        /// Event fired when a window item is clicked to request opening (NeverClose windows)
        /// </summary>
        public static event Action<string> WindowOpenRequested;

        /// <summary>
        /// Event fired when switching to another window from the switcher popup
        /// </summary>
        public static event Action<string> WindowSwitching;

        /// <summary>
        /// Event fired when an action item (Drafts, Open Chat, Open Tabs) is clicked
        /// </summary>
        public static event Action<string> ActionRequested;

        /// <summary>
        /// Requests opening a window by type name (for NeverClose windows)
        /// </summary>
        public static void RequestWindowOpen(string windowType)
            {
            // Raised with the TypeName as given. Opening the window is up to subscribers.
            WindowOpenRequested?.Invoke(windowType);
            }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty ShowRollupProperty =
            DependencyProperty.Register(nameof(ShowRollup), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(false, OnShowRollupChanged));

        /// <summary>
        /// Shows or hides the rollup/dock button
        /// </summary>
        public bool ShowRollup
            {
            get => (bool)GetValue(ShowRollupProperty);
            set => SetValue(ShowRollupProperty, value);
            }

        private static void OnShowRollupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control)
                {
                control.btnRollup.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        public static readonly DependencyProperty ShowSaveDraftProperty =
            DependencyProperty.Register(nameof(ShowSaveDraft), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(false, OnShowSaveDraftChanged));

        /// <summary>
        /// Shows or hides the save draft button
        /// </summary>
        public bool ShowSaveDraft
            {
            get => (bool)GetValue(ShowSaveDraftProperty);
            set => SetValue(ShowSaveDraftProperty, value);
            }

        private static void OnShowSaveDraftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control)
                {
                control.btnSaveDraft.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        public static readonly DependencyProperty ShowMinimizeProperty =
            DependencyProperty.Register(nameof(ShowMinimize), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(true, OnShowMinimizeChanged));

        /// <summary>
        /// Shows or hides the minimize button
        /// </summary>
        public bool ShowMinimize
            {
            get => (bool)GetValue(ShowMinimizeProperty);
            set => SetValue(ShowMinimizeProperty, value);
            }

        private static void OnShowMinimizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control)
                {
                control.btnMin.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        public static readonly DependencyProperty NeverCloseProperty =
            DependencyProperty.Register(nameof(NeverClose), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(false, OnNeverCloseChanged));

        /// <summary>
        /// When true, the minimize button shows a hide icon and the close button
        /// is swapped for the rollup button while the window is docked
        /// </summary>
        public bool NeverClose
            {
            get => (bool)GetValue(NeverCloseProperty);
            set => SetValue(NeverCloseProperty, value);
            }

        private static void OnNeverCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control)
                {
                control.UpdateButtonVisibility();
                control.UpdateMinimizeIcon();
                }
            }

        /// <summary>
        /// Updates the minimize button icon based on NeverClose state
        /// </summary>
        private void UpdateMinimizeIcon()
            {
            // Guard against being called before InitializeComponent (control not ready yet)
            if (btnMinIcon == null || btnSlideDownIcon == null)
                {
                return;
                }

            // Runs from the NeverClose callback. Before InitializeComponent the guard above skips
            // it.
            if (NeverClose)
                {
                // Show hide icon
                btnMinIcon.Visibility = Visibility.Collapsed;
                btnSlideDownIcon.Visibility = Visibility.Visible;
                btnMin.ToolTip = "Hide";
                }
            else
                {
                // Show normal minimize icon
                btnMinIcon.Visibility = Visibility.Visible;
                btnSlideDownIcon.Visibility = Visibility.Collapsed;
                btnMin.ToolTip = "Minimize";
                }
            }

        public static readonly DependencyProperty ShowWindowSwitcherButtonProperty =
            DependencyProperty.Register(nameof(ShowWindowSwitcherButton), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(true, OnShowWindowSwitcherButtonChanged));

        /// <summary>
        /// Shows or hides the window switcher button
        /// </summary>
        public bool ShowWindowSwitcherButton
            {
            get => (bool)GetValue(ShowWindowSwitcherButtonProperty);
            set => SetValue(ShowWindowSwitcherButtonProperty, value);
            }

        private static void OnShowWindowSwitcherButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            }

        public static readonly DependencyProperty ShowAudioPinProperty =
            DependencyProperty.Register(nameof(ShowAudioPin), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(false, OnShowAudioPinChanged));

        public bool ShowAudioPin
            {
            get => (bool)GetValue(ShowAudioPinProperty);
            set => SetValue(ShowAudioPinProperty, value);
            }

        private static void OnShowAudioPinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control && control.btnAudioPin != null)
                {
                control.btnAudioPin.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        public static readonly DependencyProperty IsAudioPinnedProperty =
            DependencyProperty.Register(nameof(IsAudioPinned), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(false, OnIsAudioPinnedChanged));

        public bool IsAudioPinned
            {
            get => (bool)GetValue(IsAudioPinnedProperty);
            set => SetValue(IsAudioPinnedProperty, value);
            }

        private static void OnIsAudioPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control && control.btnAudioPinIcon != null)
                {
                bool pinned = (bool)e.NewValue;
                control.btnAudioPinIcon.Fill = pinned
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 200, 255))
                    : System.Windows.Media.Brushes.Transparent;
                control.btnAudioPin.ToolTip = pinned
                    ? "Audio stays on when minimized (click to disable)"
                    : "Allow audio when minimized";
                }
            }

        private static readonly DependencyPropertyKey IsDockedPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsDocked), typeof(bool), typeof(ControlBox),
                new PropertyMetadata(true, OnIsDockedChanged));

        public static readonly DependencyProperty IsDockedProperty = IsDockedPropertyKey.DependencyProperty;

        /// <summary>
        /// Indicates whether the host window is currently docked to its master window.
        /// Updated by the periodic docking check timer.
        /// </summary>
        public bool IsDocked
            {
            get => (bool)GetValue(IsDockedProperty);
            private set => SetValue(IsDockedPropertyKey, value);
            }

        private static void OnIsDockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (d is ControlBox control)
                {
                bool isDocked = (bool)e.NewValue;
                // Property callbacks fire only when the value actually changes. The default of
                // true means the first check on an undocked window raises DockStateChanged with
                // false.
                control.DockStateChanged?.Invoke(control, isDocked);
                }
            }

        /// <summary>
        /// Raised when the host window's dock state changes (undocked ↔ docked).
        /// </summary>
        public event EventHandler<bool> DockStateChanged;

        /// <summary>
        /// Play the dock/undock animation on the specified window.
        /// Undocked (IsDocked=false): CloseAnimation.
        /// Docked (IsDocked=true): CollapseAnimation.
        /// The window is NOT closed — it stays alive as a fully functional window.
        /// </summary>
        public void PlayDockAnimation(Window window, EventHandler completed = null)
            {
            if (window == null)
                return;

            // The choice follows IsDocked as last set by the docking timer. It can be up to half a
            // second old.
            string storyboardKey = IsDocked ? "CollapseAnimation" : "CloseAnimation";

            if (TryFindResource(storyboardKey) is Storyboard storyboard)
                {
                // The storyboard is cloned so the Completed handler goes on a private copy.
                // Handlers would otherwise pile up on the shared resource and run for every later
                // animation.
                Storyboard clone = storyboard.Clone();
                if (completed != null)
                    clone.Completed += completed;
                // Begin on the window makes the Opacity target the window itself, not this
                // control.
                clone.Begin(window);
                }
            else
                {
                // No storyboard found — just fire completed
                completed?.Invoke(null, EventArgs.Empty);
                }
            }


        #endregion

        #region Constructor

        public ControlBox()
            {
            InitializeComponent();

            // Initialize snap popup timer
            _snapPopupTimer = new DispatcherTimer();
            _snapPopupTimer.Interval = TimeSpan.FromMilliseconds(150);
            _snapPopupTimer.Tick += SnapPopupTimer_Tick;

            // Initialize snap popup auto-hide timer (5 seconds after showing)
            _snapPopupAutoHideTimer = new DispatcherTimer();
            _snapPopupAutoHideTimer.Interval = TimeSpan.FromSeconds(5);
            _snapPopupAutoHideTimer.Tick += SnapPopupAutoHideTimer_Tick;

            // Initialize screen map hover timer
            _screenMapHoverTimer = new DispatcherTimer();
            _screenMapHoverTimer.Interval = TimeSpan.FromMilliseconds(150);
            _screenMapHoverTimer.Tick += ScreenMapHoverTimer_Tick;

            this.Loaded += ControlBox_Loaded;
            this.Unloaded += ControlBox_Unloaded;

            // Register this instance in static registry
            _allControlBoxes.Add(new WeakReference<ControlBox>(this));

            // Subscribe to window changes
            WindowsChanged += OnWindowsChanged;

            // Add window-level mouse move handler to detect when leaving individual buttons
            this.PreviewMouseMove += ControlBox_PreviewMouseMove;

            // Initialize button state on load
            var window = Window.GetWindow(this);
            if (window != null)
                {
                SetState(window.WindowState);
                }

            // Force initial screen detection refresh
            ForceScreenRefresh();

            // Detect screens for initial visibility
            var screens = WpfScreen.AllScreens(window);
            // At this point the control is normally not yet inside a window, so window is usually
            // null and SetState above is skipped. The screens button shows only when two or more
            // screens exist.
            if (screens.Count() < 2)
                {
                btnScreens.Visibility = Visibility.Collapsed;
                }
            else
                {
                btnScreens.Visibility = Visibility.Visible;
                }

            // Start periodic docking check timer (half second interval)
            _dockingCheckTimer = new DispatcherTimer();
            _dockingCheckTimer.Interval = TimeSpan.FromMilliseconds(500);
            _dockingCheckTimer.Tick += DockingCheckTimer_Tick;
            // The timer starts in the constructor and polls every 500 ms. It is stopped on
            // Unloaded.
            _dockingCheckTimer.Start();

            // Legacy window switcher button stays hidden
            btnLighthouse.Visibility = Visibility.Collapsed;
            }

        #endregion

        #region Properties for Max and Snap Popup

        private DispatcherTimer _snapPopupTimer;
        private DispatcherTimer _snapPopupAutoHideTimer; // Auto-hide popup after pointer leaves
        private bool _isMouseOverMaxButton;
        private bool _isMouseOverSnapPopup;

        // Screen map hover tracking
        private DispatcherTimer _screenMapHoverTimer;
        private bool _isMouseOverScreenButton;
        private bool _isMouseOverScreenMap;

        // Screen map auto-dismiss timer
        private DispatcherTimer ScreenTimer;

        // Window switcher button hover tracking
        private bool _isMouseOverWindowSwitcherButton;
        private bool _isMouseOverWindowSwitcherPopup;

        // Dock state check timer (periodically checks if window is docked with tolerance)
        private DispatcherTimer _dockingCheckTimer;
        private const double DOCKING_TOLERANCE = 10.0; // 10 pixel tolerance for docking check

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles button clicks for window control operations
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
            {
            // Keeps the button clickable inside the WindowChrome caption area. Without it, the
            // chrome would treat clicks as title-bar drags.
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);

            // Get the button that was clicked
            var button = sender as Button;

            // Handle screen map button specially
            if (button.Tag.ToString() == "btnScreens")
                {
                ScreenMap(button);
                }

            // Handle window switcher button (legacy "Lighthouse" and new "WindowSwitcher")
            if (button.Tag.ToString() == "btnWindowSwitcher" || button.Tag.ToString() == "btnLighthouse")
                {
                ShowWindowSwitcherAt(button);
                return;
                }

            // Fire ButtonClick event for all buttons
            string strCommand = button.Tag.ToString();
            if (ButtonClick != null)
                {
                ButtonClick(strCommand);

                // For close and roll buttons, let the host handle it and return
                if (strCommand == "btnClose" || strCommand == "btnRollup")
                    {
                    // For close and dock, a subscribed host fully owns the action, and the
                    // window-state code below is skipped.
                    return;
                    }
                }
            else if (strCommand == "btnClose" || strCommand == "btnRollup")
                {
                // Fallback: if no host handled it, animate and hide the window
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    // This fallback runs only when nothing is subscribed to ButtonClick. The
                    // window is hidden rather than closed.
                    PlayDockAnimation(window, (s, ev) =>
                    {
                        window.Hide();
                        // The opacity animation holds its final value of 0 after it finishes. Both
                        // removing the animation and resetting Opacity are needed, or the window
                        // would be invisible when shown again.
                        window.BeginAnimation(UIElement.OpacityProperty, null);
                        window.Opacity = 1;
                    });
                }
                return;
                }

            // Window control buttons operate on the window this control is hosted in
            if (strCommand == "btnMax")
                {
                var window = Window.GetWindow(this);
                if (window != null)
                    {
                    // Maximizing also opens the snap popup right away, with no hover delay.
                    window.WindowState = WindowState.Maximized;
                    }
                // Show snap popup after maximize
                ShowSnapPopup();
                }
            else if (strCommand == "btnNormal")
                {
                var window = Window.GetWindow(this);
                if (window != null)
                    {
                    window.WindowState = WindowState.Normal;
                    }
                }
            else
                {
                // Other commands: refresh max/restore buttons from the current window state
                var window = Window.GetWindow(this);
                if (window != null)
                    {
                    SetState(window.WindowState);
                    }
                }
            }

        /// <summary>
        /// Displays the screen map popup showing available monitors
        /// </summary>
        private void ScreenMap(Button b)
            {
            // Get the parent window
            var window = Window.GetWindow(b);

            // Force a screen refresh before showing the map
            ForceScreenRefresh();

            // Get screen information with fresh data
            var screens = WpfScreen.AllScreens(window).ToList();

            // Create spatial screen layout (simulating physical monitor positions)
            CreateSpatialScreenLayout(screens);

            // Show popup
            ScreenMapPopup.IsOpen = true;

            // Auto-dismiss the popup after 5 seconds
            if (ScreenTimer != null)
                {
                ScreenTimer.Stop();
                }

            // A fresh timer is created on each show. The old one is stopped first so it cannot
            // close the newly shown popup early.
            ScreenTimer = new DispatcherTimer();
            ScreenTimer.Tick += ScreenTimer_Tick;
            ScreenTimer.Interval = new TimeSpan(0, 0, 5);
            ScreenTimer.Start();

            // Add window preview handler to close popup when clicking elsewhere in the app
            if (window != null)
                {
                window.PreviewMouseDown += Window_PreviewMouseDown_ScreenMap;
                }
            }

        /// <summary>
        /// Forces a refresh of screen detection by accessing Screen.AllScreens
        /// </summary>
        private void ForceScreenRefresh()
            {
            try
                {
                // Force Windows to refresh screen information
                var screens = System.Windows.Forms.Screen.AllScreens;
                int screenCount = screens.Length;

                // Small delay to allow Windows to update
                System.Threading.Thread.Sleep(50);

                // Check again after delay - this forces Windows to re-detect screens
                var updatedScreens = System.Windows.Forms.Screen.AllScreens;
                int updatedScreenCount = updatedScreens.Length;

                // If count changed, force another refresh
                if (screenCount != updatedScreenCount)
                    {
                    System.Threading.Thread.Sleep(50);
                    var finalScreens = System.Windows.Forms.Screen.AllScreens;
                    int finalCount = finalScreens.Length;
                    }
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Creates a spatial layout that represents the actual physical arrangement of monitors
        /// by directly positioning buttons based on their relative positions
        /// </summary>
        private void CreateSpatialScreenLayout(List<WpfScreen> screens)
            {
            if (screens == null || screens.Count == 0)
                return;

            // Clear existing children
            ScreenCanvas.Children.Clear();

            // Handle single screen
            if (screens.Count == 1)
                {
                // One screen gets a fixed, centered 60x60 button, with no scaling.
                CreateSingleScreenLayout(screens[0]);
                return;
                }

            // Calculate bounding box of all screens
            var allBounds = screens.Select(s => s.WorkingArea);
            double minLeft = allBounds.Min(r => r.Left);
            double minTop = allBounds.Min(r => r.Top);
            double maxRight = allBounds.Max(r => r.Right);
            double maxBottom = allBounds.Max(r => r.Bottom);

            double totalWidth = maxRight - minLeft;
            double totalHeight = maxBottom - minTop;

            // Calculate scale to fit in 330x230 canvas
            double scaleX = 330.0 / totalWidth;
            double scaleY = 230.0 / totalHeight;
            double scale = Math.Min(scaleX, scaleY);

            // Calculate final canvas size with some padding
            double canvasWidth = totalWidth * scale + 20;
            double canvasHeight = totalHeight * scale + 20;

            ScreenCanvas.Width = canvasWidth;
            ScreenCanvas.Height = canvasHeight;

            // Create buttons using their actual positions
            foreach (var screen in screens)
                {
                double scaledWidth = screen.WorkingArea.Width * scale;
                double scaledHeight = screen.WorkingArea.Height * scale;

                var button = CreateScreenButton(screen, scaledWidth, scaledHeight);

                // Position based on actual relative positions
                double relativeX = screen.WorkingArea.Left - minLeft;
                double relativeY = screen.WorkingArea.Top - minTop;

                // The 10 added on each side matches the 20 added to the canvas size, so the
                // outermost buttons sit 10 in from every edge.
                double scaledX = relativeX * scale + 10; // 10px padding
                double scaledY = relativeY * scale + 10;

                Canvas.SetLeft(button, scaledX);
                Canvas.SetTop(button, scaledY);

                ScreenCanvas.Children.Add(button);
                }
            }

        /// <summary>
        /// Creates a compact layout using proportional sizing and stacked positioning
        /// </summary>
        private void CreateCompactSpatialLayout(
            List<WpfScreen> screens,
            double canvasWidth,
            double canvasHeight,
            double buttonSize,
            double buttonSpacing,
            double canvasMargin)
            {

            // Calculate proportional button sizes based on actual screen dimensions
            var screenSizes = CalculateProportionalSizes(screens, buttonSize);

            // Arrange the screens in rows with proportional sizes
            var positions = CalculateCompactPositionsWithSizing(screens, screenSizes, buttonSpacing);


            // Create and position all screen buttons with proportional sizing
            foreach (var position in positions)
                {
                var screen = position.Screen;
                var screenSize = screenSizes[screen];

                var button = CreateScreenButton(screen, screenSize.Width, screenSize.Height);

                // Position within canvas bounds
                double x = position.X + canvasMargin;
                double y = position.Y + canvasMargin;

                Canvas.SetLeft(button, x);
                Canvas.SetTop(button, y);

                ScreenCanvas.Children.Add(button);

                }
            }

        /// <summary>
        /// Calculates proportional button sizes based on actual screen dimensions
        /// </summary>
        private Dictionary<WpfScreen, ScreenSize> CalculateProportionalSizes(
            List<WpfScreen> screens,
            double baseSize)
            {
            var sizes = new Dictionary<WpfScreen, ScreenSize>();

            // Find the smallest screen dimensions as our base unit
            var smallestWidth = screens.Min(s => s.WorkingArea.Width);
            var smallestHeight = screens.Min(s => s.WorkingArea.Height);


            foreach (var screen in screens)
                {
                // Calculate proportional ratios compared to the smallest screen
                double widthRatio = screen.WorkingArea.Width / smallestWidth;
                double heightRatio = screen.WorkingArea.Height / smallestHeight;

                // Apply proportional scaling to button size
                // Use a more conservative scaling to keep buttons reasonable
                double buttonWidth = Math.Max(40, Math.Min(120, baseSize * widthRatio * 0.8));
                double buttonHeight = Math.Max(40, Math.Min(80, baseSize * heightRatio * 0.8));

                sizes[screen] = new ScreenSize { Width = buttonWidth, Height = buttonHeight };


                }

            return sizes;
            }

        /// <summary>
        /// Calculates compact positions for screens with proportional sizing,
        /// arranging them to avoid overlaps while maintaining layout
        /// </summary>
        private List<ScreenPosition> CalculateCompactPositionsWithSizing(
            List<WpfScreen> screens,
            Dictionary<WpfScreen, ScreenSize> screenSizes,
            double spacing)
            {
            var positions = new List<ScreenPosition>();

            if (screens.Count == 1)
                {
                positions.Add(new ScreenPosition
                    {
                    Screen = screens[0],
                    X = 0,
                    Y = 0
                    });
                return positions;
                }

            // Group screens by vertical position (monitors on same horizontal line)
            var groupedByRow = screens
                .GroupBy(s => Math.Round(s.WorkingArea.Top / 50) * 50) // Group by rounded top position
                .OrderBy(g => g.Key)
                .ToList();

            double currentY = 0;

            foreach (var row in groupedByRow)
                {
                // Within each row, arrange screens horizontally by X position
                var rowScreens = row.OrderBy(s => s.WorkingArea.Left).ToList();

                double currentX = 0;
                double maxRowHeight = rowScreens.Max(s => screenSizes[s].Height);

                foreach (var screen in rowScreens)
                    {
                    var screenSize = screenSizes[screen];

                    // Center the button vertically within the row height
                    double yOffset = (maxRowHeight - screenSize.Height) / 2;

                    positions.Add(new ScreenPosition
                        {
                        Screen = screen,
                        X = currentX,
                        Y = currentY + yOffset
                        });

                    currentX += screenSize.Width + spacing;
                    }

                // Move to next row
                currentY += maxRowHeight + spacing;
                }

            return positions;
            }

        /// <summary>
        /// Calculates compact positions on a uniform grid of rows and columns
        /// </summary>
        private List<ScreenPosition> CalculateCompactPositions(
            List<WpfScreen> screens,
            double buttonSize,
            double spacing)
            {
            var positions = new List<ScreenPosition>();

            if (screens.Count == 1)
                {
                positions.Add(new ScreenPosition
                    {
                    Screen = screens[0],
                    X = 0,
                    Y = 0
                    });
                return positions;
                }

            // Overall bounds of all screens
            var minLeft = screens.Select(s => s.WorkingArea.Left).Min();
            var minTop = screens.Select(s => s.WorkingArea.Top).Min();
            var maxRight = screens.Select(s => s.WorkingArea.Right).Max();
            var maxBottom = screens.Select(s => s.WorkingArea.Bottom).Max();

            // Group by approximate row (within 50px of each other)
            var groupedByRow = screens
                .GroupBy(s => Math.Round(s.WorkingArea.Top / 50) * 50) // Group by rounded top position
                .OrderBy(g => g.Key)
                .ToList();

            int currentRow = 0;
            foreach (var row in groupedByRow)
                {
                var rowScreens = row.OrderBy(s => s.WorkingArea.Left).ToList();

                for (int i = 0; i < rowScreens.Count; i++)
                    {
                    var screen = rowScreens[i];

                    // Find the position of this screen among all unique left positions
                    var sortedLefts = screens.Select(s => s.WorkingArea.Left).Distinct().ToList();
                    sortedLefts.Sort();
                    int columnIndex = sortedLefts.IndexOf(screen.WorkingArea.Left);

                    double x = columnIndex * (buttonSize + spacing);
                    double y = currentRow * (buttonSize + spacing);

                    positions.Add(new ScreenPosition
                        {
                        Screen = screen,
                        X = x,
                        Y = y
                        });
                    }

                currentRow++;
                }

            return positions;
            }

        /// <summary>
        /// Creates layout for a single screen
        /// </summary>
        private void CreateSingleScreenLayout(WpfScreen screen)
            {
            ScreenCanvas.Width = 120;
            ScreenCanvas.Height = 120;

            var button = CreateScreenButton(screen, 60, 60);
            Canvas.SetLeft(button, 30);
            Canvas.SetTop(button, 30);
            ScreenCanvas.Children.Add(button);
            }

        /// <summary>
        /// Creates a button for a screen with styling
        /// </summary>
        private Button CreateScreenButton(WpfScreen screen, double width, double height)
            {
            var button = new Button
                {
                Style = this.Resources["DeviceButtonStyle"] as Style,
                Background = screen.IsActive ?
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(136, 0, 68, 0)) :
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(136, 0, 0, 0)),
                DataContext = screen
                };

            button.Click += DeviceClicked;

            // Create border
            var border = new Border
                {
                BorderBrush = screen.IsActive ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(screen.IsActive ? 2 : 1),
                CornerRadius = new CornerRadius(2),
                Height = height,
                Width = width
                };

            // Create grid for overlay
            var grid = new Grid();

            // Active screen indicator
            var overlayGrid = new Grid
                {
                Background = screen.IsActive ?
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(68, 0, 255, 0)) :
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(34, 68, 68, 68)),
                Visibility = Visibility.Visible
                };

            // Device number text
            var textBlock = new TextBlock
                {
                Text = screen.DeviceNumber,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = Math.Max(12, Math.Min(18, width / 2.5)),
                Foreground = screen.IsActive ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.White,
                FontWeight = screen.IsActive ? FontWeights.Bold : FontWeights.Normal
                };

            // Primary monitor indicator (small dot in corner)
            if (screen.IsPrimary)
                {
                var primaryIndicator = new TextBlock
                    {
                    Text = "●",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    FontSize = 8,
                    Foreground = System.Windows.Media.Brushes.Gold,
                    Margin = new Thickness(0, -2, 2, 0)
                    };
                grid.Children.Add(primaryIndicator);
                }

            // Assemble components
            grid.Children.Add(overlayGrid);
            grid.Children.Add(textBlock);
            border.Child = grid;
            button.Content = border;

            return button;
            }

        /// <summary>
        /// Timer handler for screen map - auto-dismiss after 5 seconds
        /// </summary>
        private void ScreenTimer_Tick(object sender, EventArgs e)
            {
            ScreenMapPopup.IsOpen = false;
            }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the maximize/restore button visibility based on window state
        /// </summary>
        public void SetState(WindowState state)
            {
            switch (state)
                {
                case WindowState.Normal:
                    btnMax.Visibility = Visibility.Visible;
                    btnNormal.Visibility = Visibility.Collapsed;
                    break;

                case WindowState.Maximized:
                    btnMax.Visibility = Visibility.Collapsed;
                    btnNormal.Visibility = Visibility.Visible;
                    break;

                // Minimized leaves both buttons as they were.
                case WindowState.Minimized:
                    break;
                }
            }

        /// <summary>
        /// Handles device/screen selection and reports the clicked monitor
        /// </summary>
        private void DeviceClicked(object sender, RoutedEventArgs e)
            {
            var button = sender as Button;
            var screen = button.DataContext as WpfScreen;
            // Fire DeviceClick event with the selected screen
            if (DeviceClick != null)
                {
                // DeviceClicked only reports the chosen screen. Moving the window is left to
                // DeviceClick subscribers.
                DeviceClick(screen);
                }

            // Close the screen map popup
            ScreenMapPopup.IsOpen = false;
            }

        /// <summary>
        /// Shows the screen map popup externally (called from MainWindow)
        /// </summary>
        public void ShowScreenMap()
            {
            ScreenMap(btnScreens);
            }

        /// <summary>
        /// Sets the control box mode: "package" shows rollup and hides the window state buttons,
        /// "startupwizard" hides the minimize button
        /// </summary>
        public void SetMode(string mode)
            {
            // Any other mode string is ignored, and "package" does not bring hidden buttons back
            // when changed later.
            if (mode == "package")
                {
                btnRollup.Visibility = Visibility.Visible;
                btnMax.Visibility = Visibility.Collapsed;
                btnMin.Visibility = Visibility.Collapsed;
                btnNormal.Visibility = Visibility.Collapsed;
                }
            else if (mode == "startupwizard")
                {
                btnMin.Visibility = Visibility.Collapsed;
                }
            }

        #endregion

        #region Snap Popup Methods

        /// <summary>
        /// Mouse enter handler for Maximize button - hides the screen map
        /// </summary>
        private void btnMax_MouseEnter(object sender, MouseEventArgs e)
            {
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);
            _isMouseOverMaxButton = true;
            HideScreenMap();
            }

        /// <summary>
        /// Mouse leave handler for Maximize button
        /// </summary>
        private void btnMax_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverMaxButton = false;
            // Don't hide popup on mouse leave - let auto-hide timer handle it
            // This prevents the popup from closing when moving to SnapLayoutPopup
            }

        /// <summary>
        /// Mouse enter handler for Normal/Restore button - starts timer to show snap popup
        /// </summary>
        private void btnNormal_MouseEnter(object sender, MouseEventArgs e)
            {
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);
            _isMouseOverMaxButton = true;
            HideScreenMap();
            // Snap popup appears only after a 150ms dwell so travelling across
            // the control box to reach the screen map button doesn't flash it.
            _snapPopupTimer.Start();
            }

        /// <summary>
        /// Mouse leave handler for Normal/Restore button
        /// </summary>
        private void btnNormal_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverMaxButton = false;
            _snapPopupTimer.Stop();
            // Delay before hiding - gives user time to move to SnapLayoutPopup
            Task.Delay(100).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if no longer over the button AND not over the snap popup
                    if (!_isMouseOverMaxButton && !_isMouseOverSnapPopup)
                        {
                        HideSnapPopup();
                        }
                    });
                });
            }

        /// <summary>
        /// Timer handler for snap popup - show popup if mouse is hovering over maximize button
        /// </summary>
        private void SnapPopupTimer_Tick(object sender, EventArgs e)
            {
            // Stopping in the tick makes the hover timer a one-shot dwell delay.
            _snapPopupTimer.Stop();

            // Only show if mouse is still hovering over maximize button
            if (_isMouseOverMaxButton)
                {
                ShowSnapPopup();
                }
            }

        /// <summary>
        /// Timer handler for snap popup auto-hide
        /// </summary>
        private void SnapPopupAutoHideTimer_Tick(object sender, EventArgs e)
            {
            _snapPopupAutoHideTimer.Stop();
            HideSnapPopup();
            }

        /// <summary>
        /// Shows the snap popup with layout options
        /// </summary>
        private void ShowSnapPopup()
            {
            var window = Window.GetWindow(this);

            // Position popup under the appropriate button
            if (btnNormal.Visibility == Visibility.Visible)
                {
                SnapLayoutPopup.PlacementTarget = btnNormal;
                }
            else
                {
                SnapLayoutPopup.PlacementTarget = btnMax;
                }

            SnapLayoutPopup.IsOpen = true;

            // Add event handlers for proper closing
            SnapLayoutPopup.MouseEnter += SnapLayoutPopup_MouseEnter;
            SnapLayoutPopup.MouseLeave += SnapLayoutPopup_MouseLeave;
            SnapLayoutPopup.LostFocus += SnapLayoutPopup_LostFocus;

            // Add window preview handler to close popup when clicking outside
            if (window != null)
                {
                window.PreviewMouseDown += Window_PreviewMouseDown_SnapPopup;
                }

            // Start/reset auto-hide timer (hide after 5 seconds of no interaction)
            if (_snapPopupAutoHideTimer != null)
                {
                // Stop and then Start restarts the full 5 seconds on each show.
                _snapPopupAutoHideTimer.Stop();
                _snapPopupAutoHideTimer.Start();
                }
            }

        /// <summary>
        /// Public method to show snap layout popup (called from external controls)
        /// </summary>
        public void ShowSnapLayout()
            {
            ShowSnapPopup();
            }

        /// <summary>
        /// Hides the snap popup
        /// </summary>
        private void HideSnapPopup()
            {
            SnapLayoutPopup.IsOpen = false;

            // Stop auto-hide timer
            if (_snapPopupAutoHideTimer != null)
                {
                _snapPopupAutoHideTimer.Stop();
                }

            // Remove event handlers
            SnapLayoutPopup.MouseEnter -= SnapLayoutPopup_MouseEnter;
            SnapLayoutPopup.MouseLeave -= SnapLayoutPopup_MouseLeave;
            SnapLayoutPopup.LostFocus -= SnapLayoutPopup_LostFocus;
            var window = Window.GetWindow(this);
            if (window != null)
                {
                window.PreviewMouseDown -= Window_PreviewMouseDown_SnapPopup;
                }
            }

        /// <summary>
        /// Window preview mouse down handler - closes snap popup when clicking outside it
        /// Does NOT close the main app window
        /// </summary>
        private void Window_PreviewMouseDown_SnapPopup(object sender, MouseButtonEventArgs e)
            {
            if (SnapLayoutPopup.IsOpen)
                {
                // Check if the click is outside the popup
                var popupContent = SnapLayoutPopup.Child;
                if (popupContent != null)
                    {
                    // Get the visual element under the mouse
                    var hitTestResult = e.OriginalSource as DependencyObject;
                    if (hitTestResult != null)
                        {
                        // Check if the click was on the popup content or its children
                        bool isOverPopup = false;
                        DependencyObject current = hitTestResult;

                        // Walk up the visual tree to check if we're inside the popup
                        while (current != null)
                            {
                            // The click counts as inside only if a visual ancestor of the clicked
                            // element is the popup's child.
                            if (current == popupContent)
                                {
                                isOverPopup = true;
                                break;
                                }
                            current = VisualTreeHelper.GetParent(current);
                            }

                        if (!isOverPopup)
                            {
                            // Click was outside the popup but inside main window
                            // Close only the popup, don't interfere with main window
                            LogToCalrorio("ControlBox: Click outside snap popup, closing");
                            HideSnapPopup();
                            }
                        else
                            {
                            LogToCalrorio("ControlBox: Click inside snap popup, not closing");
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Mouse enter handler for snap popup
        /// </summary>
        private void SnapLayoutPopup_MouseEnter(object sender, MouseEventArgs e)
            {
            _isMouseOverSnapPopup = true;
            }

        /// <summary>
        /// Mouse leave handler for snap popup
        /// </summary>
        private void SnapLayoutPopup_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverSnapPopup = false;

            // Delay before hiding - gives user time to move back to button
            Task.Delay(300).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if not back over button or popup
                    if (!_isMouseOverMaxButton && !_isMouseOverSnapPopup)
                        {
                        HideSnapPopup();
                        }
                    });
                });
            }

        /// <summary>
        /// Lost focus handler for snap popup - immediately close when user clicks elsewhere
        /// </summary>
        private void SnapLayoutPopup_LostFocus(object sender, RoutedEventArgs e)
            {
            HideSnapPopup();
            }

        /// <summary>
        /// Mouse enter handler for snap option - highlights the option
        /// </summary>
        private void SnapOption_MouseEnter(object sender, MouseEventArgs e)
            {
            var border = sender as Border;
            if (border != null)
                {
                border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 80, 80));
                }
            }

        /// <summary>
        /// Mouse leave handler for snap option - restores normal appearance
        /// </summary>
        private void SnapOption_MouseLeave(object sender, MouseEventArgs e)
            {
            var border = sender as Border;
            if (border != null)
                {
                border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64));
                }
            }

        /// <summary>
        /// Click handler for snap option - snaps window to selected layout position
        /// </summary>
        private void SnapOption_Click(object sender, MouseButtonEventArgs e)
            {
            LogToCalrorio("ControlBox.SnapOption_Click: Called with sender=" + sender?.GetType().Name);
            // Stop auto-hide timer
            if (_snapPopupAutoHideTimer != null)
                {
                _snapPopupAutoHideTimer.Stop();
                }

            var border = sender as Border;
            if (border != null)
                {
                string snapType = border.Tag as string;
                if (snapType != null)
                    {
                    LogToCalrorio("ControlBox.SnapOption_Click: Snap type=" + snapType + ", hiding popup");
                    HideSnapPopup();

                    // Use WindowStateManager for proper window state management
                    LogToCalrorio("ControlBox.SnapOption_Click: Calling SnapWindow(" + snapType + ")");
                    SnapWindow(snapType);
                    }
                else
                    {
                    LogToCalrorio("ControlBox.SnapOption_Click: Failed - sender not a Border or no Tag");
                    }
                }
            else
                {
                LogToCalrorio("ControlBox.SnapOption_Click: Failed - sender not a Border or no Tag");
                }
            }

        /// <summary>
        /// Snaps the window according to the selected layout option
        /// </summary>
        private void SnapWindow(string snapType)
            {
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            try
                {
                // Look up WindowStateManager via reflection and call SnapToPosition(snapType) on the window's manager
                LogToCalrorio("ControlBox.SnapWindow: SnapType=" + snapType + ", Window=" + window.GetType().Name);

                // The state manager is found at runtime, so this control builds without a
                // reference to that assembly. When it is missing, the direct-manipulation fallback
                // below is used.
                var windowManagerType = Type.GetType("Calrorio.WindowStateManager, Calrorio");
                LogToCalrorio("ControlBox.SnapWindow: windowManagerType=" + (windowManagerType != null ? "found" : "null"));

                if (windowManagerType != null)
                    {
                    var getManagerMethod = windowManagerType.GetMethod("GetManager", BindingFlags.Public | BindingFlags.Static);
                    LogToCalrorio("ControlBox.SnapWindow: getManagerMethod=" + (getManagerMethod != null ? "found" : "null"));

                    if (getManagerMethod != null)
                        {
                        // Get the WindowStateManager for this window
                        var manager = getManagerMethod.Invoke(null, new object[] { window, null });
                        LogToCalrorio("ControlBox.SnapWindow: manager=" + (manager != null ? "found" : "null"));

                        if (manager != null)
                            {
                            var snapMethod = windowManagerType.GetMethod("SnapToPosition", BindingFlags.Public | BindingFlags.Instance);
                            LogToCalrorio("ControlBox.SnapWindow: snapMethod=" + (snapMethod != null ? "found" : "null"));

                            if (snapMethod != null)
                                {
                                // Call SnapToPosition on the manager instance
                                LogToCalrorio("ControlBox.SnapWindow: Invoking WindowStateManager.SnapToPosition");
                                // After a successful reflected snap, the method returns and the
                                // direct fallback is not run.
                                snapMethod.Invoke(manager, new object[] { snapType });
                                LogToCalrorio("ControlBox.SnapWindow: Successfully invoked WindowStateManager.SnapToPosition");

                                return;
                                }
                            }
                        }
                    }

                // Fallback: direct manipulation
                LogToCalrorio("ControlBox.SnapWindow: Using direct manipulation fallback");
                var targetScreen = WpfScreen.GetScreenFrom(window);
                var screenRect = targetScreen.WorkingArea;

                // The restore bounds are saved in window.Tag only from the Normal state. Snapping
                // an already-snapped window overwrites them with the snapped bounds.
                if (window.WindowState == WindowState.Normal)
                    {
                    window.Tag = new Tuple<double, double, double, double>(
                        window.Left,
                        window.Top,
                        window.Width,
                        window.Height);
                    }

                // The window goes back to Normal before its bounds are set, because Left, Top and
                // size do not take effect while maximized. The minimum sizes are cleared so narrow
                // third layouts are not enlarged.
                window.WindowState = WindowState.Normal;
                window.MinWidth = 0;
                window.MinHeight = 0;

                // Snap types are matched without regard to case. An unknown type leaves the window
                // in Normal with its minimum sizes cleared. For example, on a working area from 0
                // to 1920, rightthird sets Left to 1280 and Width to 640.
                switch (snapType.ToLower())
                    {
                    case "fullscreen":
                    window.WindowState = WindowState.Maximized;
                    break;
                    case "lefthalf":
                        window.Left = screenRect.Left;
                        window.Top = screenRect.Top;
                        window.Width = screenRect.Width / 2;
                        window.Height = screenRect.Height;
                        break;
                    case "righthalf":
                        window.Left = screenRect.Left + screenRect.Width / 2;
                        window.Top = screenRect.Top;
                        window.Width = screenRect.Width / 2;
                        window.Height = screenRect.Height;
                        break;

                    case "leftthird":
                    window.Left = screenRect.Left;
                    window.Top = screenRect.Top;
                    window.Width = screenRect.Width / 3;
                    window.Height = screenRect.Height;
                    break;
                    case "centerthird":
                        window.Left = screenRect.Left + screenRect.Width / 3;
                        window.Top = screenRect.Top;
                        window.Width = screenRect.Width / 3;
                        window.Height = screenRect.Height;
                        break;

                    case "rightthird":
                    window.Left = screenRect.Left + screenRect.Width * 2 / 3;
                    window.Top = screenRect.Top;
                    window.Width = screenRect.Width / 3;
                    window.Height = screenRect.Height;
                    break;
                    }
                }
            catch (Exception)
                {
                }
            }

        #endregion

        #region Screen Map Hover Methods

        /// <summary>
        /// Mouse enter handler for Screens button
        /// </summary>
        private void btnScreens_MouseEnter(object sender, MouseEventArgs e)
            {
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);
            _isMouseOverScreenButton = true;
            HideSnapPopup();
            _screenMapHoverTimer.Start();
            }

        /// <summary>
        /// Mouse leave handler for Screens button
        /// </summary>
        private void btnScreens_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverScreenButton = false;
            _screenMapHoverTimer.Stop();
            // Delay before hiding - gives user time to move to ScreenMapPopup
            Task.Delay(100).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if no longer over the button AND not over the screen map
                    if (!_isMouseOverScreenButton && !_isMouseOverScreenMap)
                        {
                        HideScreenMap();
                        }
                    });
                });
            }

        /// <summary>
        /// Mouse enter handler for Screen Map popup
        /// </summary>
        private void ScreenMapPopup_MouseEnter(object sender, MouseEventArgs e)
            {
            _isMouseOverScreenMap = true;

            // Stop the 5-second auto-dismiss timer
            if (ScreenTimer != null)
                {
                ScreenTimer.Stop();
                }
            }

        /// <summary>
        /// Mouse leave handler for Screen Map popup
        /// </summary>
        private void ScreenMapPopup_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverScreenMap = false;

            // Delay before hiding - gives user time to move back to button
            Task.Delay(300).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if not back over button or popup
                    if (!_isMouseOverScreenButton && !_isMouseOverScreenMap)
                        {
                        HideScreenMap();
                        }
                    });
                });
            }

        /// <summary>
        /// Timer handler for screen map hover - show popup if mouse is hovering over screens button
        /// </summary>
        private void ScreenMapHoverTimer_Tick(object sender, EventArgs e)
            {
            _screenMapHoverTimer.Stop();

            // Only show if mouse is still hovering over screens button
            if (_isMouseOverScreenButton)
                {
                ShowScreenMapInternal();
                }
            }

        /// <summary>
        /// Shows the screen map popup (internal, called from hover timer)
        /// </summary>
        private void ShowScreenMapInternal()
            {
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            // Force a screen refresh before showing the map
            ForceScreenRefresh();

            // Get screen information with fresh data
            var screens = WpfScreen.AllScreens(window).ToList();

            // Create spatial screen layout
            CreateSpatialScreenLayout(screens);

            // Show popup
            ScreenMapPopup.IsOpen = true;

            // Start auto-dismiss timer (5 seconds)
            if (ScreenTimer != null)
                {
                ScreenTimer.Stop();
                }

            ScreenTimer = new System.Windows.Threading.DispatcherTimer();
            ScreenTimer.Tick += (s, args) =>
                {
                // Only auto-dismiss if mouse is not over the popup
                if (!_isMouseOverScreenMap && !_isMouseOverScreenButton)
                    {
                    HideScreenMap();
                    }
                };
            ScreenTimer.Interval = new TimeSpan(0, 0, 5);
            ScreenTimer.Start();

            // Add window preview handler to close popup when clicking outside
            if (window != null)
                {
                window.PreviewMouseDown += Window_PreviewMouseDown_ScreenMap;
                }
            }

        /// <summary>
        /// Hides the screen map popup
        /// </summary>
        private void HideScreenMap()
            {
            ScreenMapPopup.IsOpen = false;

            // Stop auto-dismiss timer
            if (ScreenTimer != null)
                {
                ScreenTimer.Stop();
                }

            // Remove window handler
            var window = Window.GetWindow(this);
            if (window != null)
                {
                window.PreviewMouseDown -= Window_PreviewMouseDown_ScreenMap;
                }
            }

        /// <summary>
        /// Window-level mouse move handler - detects when mouse leaves individual buttons
        /// even if the popup doesn't close automatically
        /// </summary>
        private void ControlBox_PreviewMouseMove(object sender, MouseEventArgs e)
            {
            Point mousePos = e.GetPosition(this);

            // Check if mouse is over the max button
            if (btnMax.Visibility == Visibility.Visible && IsMouseOverElement(btnMax, mousePos))
                {
                // Mouse is over max button - ensure screen map is hidden
                if (ScreenMapPopup.IsOpen)
                    {
                    HideScreenMap();
                    // Moving straight from an open screen map onto the max or restore button goes
                    // around MouseEnter timing. This sets the hover state and starts the snap
                    // dwell by hand.
                    _isMouseOverMaxButton = true;
                    _snapPopupTimer.Start();
                    }
                }
            // Check if mouse is over the normal button
            else if (btnNormal.Visibility == Visibility.Visible && IsMouseOverElement(btnNormal, mousePos))
                {
                // Mouse is over normal button - ensure screen map is hidden
                if (ScreenMapPopup.IsOpen)
                    {
                    HideScreenMap();
                    _isMouseOverMaxButton = true;
                    _snapPopupTimer.Start();
                    }
                }
            // Check if mouse is over the screens button
            else if (IsMouseOverElement(btnScreens, mousePos))
                {
                // Mouse is over screens button - ensure snap popup is hidden
                if (SnapLayoutPopup.IsOpen)
                    {
                    HideSnapPopup();
                    _isMouseOverScreenButton = true;
                    _screenMapHoverTimer.Start();
                    }
                }
            }

        /// <summary>
        /// Checks if mouse is over a specific element
        /// </summary>
        private bool IsMouseOverElement(FrameworkElement element, Point mousePos)
            {
            if (element == null || element.Visibility != Visibility.Visible)
                return false;

            // Get element position relative to control
            Point elementPos = element.TranslatePoint(new Point(0, 0), this);
            // The bounds are in this control's coordinates, the same space as mousePos.
            Rect elementBounds = new Rect(elementPos.X, elementPos.Y, element.ActualWidth, element.ActualHeight);

            return elementBounds.Contains(mousePos);
            }

        /// <summary>
        /// Window preview mouse down handler - closes popup when clicking outside it
        /// </summary>
        private void Window_PreviewMouseDown_ScreenMap(object sender, MouseButtonEventArgs e)
            {
            // Check if click is outside the popup
            if (ScreenMapPopup.IsOpen)
                {
                var popupContent = ScreenMapPopup.Child;
                if (popupContent != null)
                    {
                    Point clickPos = e.GetPosition(popupContent);
                    Rect popupBounds = new Rect(0, 0, popupContent.RenderSize.Width, popupContent.RenderSize.Height);

                    // The click position is taken relative to the popup content, so anything
                    // outside its rendered size closes the map.
                    if (!popupBounds.Contains(clickPos))
                        {
                        // Click was outside the popup
                        HideScreenMap();
                        }
                    }
                }
            }

        /// <summary>
        /// Helper method to log to Calrorio log file
        /// </summary>
        private void LogToCalrorio(string message)
            {
            try
                {
                // Try to use Calrorio.App.LogEvent if available
                var calrorioAppType = Type.GetType("Calrorio.App, Calrorio");
                if (calrorioAppType != null)
                    {
                    var logMethod = calrorioAppType.GetMethod("LogEvent", BindingFlags.Public | BindingFlags.Static);
                    if (logMethod != null)
                        {
                        // LogEvent must be a public static method taking one string. Any failure
                        // is swallowed, so logging never interrupts the caller.
                        logMethod.Invoke(null, new object[] { message });
                        }
                    }
                }
            catch
                {
                }
            }

        #endregion

        #region Window Switcher Methods

        /// <summary>
        /// Logs the current window switcher state based on whether other windows are available
        /// </summary>
        private void UpdateWindowSwitcherButton()
            {
            try
                {
                var allWindows = GetAllTrackedWindows();
                int totalWindows = allWindows.Count;
                // The current window is counted in the total, so one registered window leaves zero
                // others.
                int otherWindows = totalWindows > 0 ? totalWindows - 1 : 0;

                LogToCalrorio($"UpdateWindowSwitcherButton: {totalWindows} total windows ({otherWindows} others), button visibility: {(totalWindows >= 2 ? "Visible" : "Collapsed")}");
                }
            catch (Exception ex)
                {
                LogToCalrorio($"UpdateWindowSwitcherButton error: {ex.Message}");
                }
            }

        /// <summary>
        /// Shows the window switcher popup
        /// </summary>
        public void ShowWindowSwitcher()
            {
            try
                {
                // Hide other popups
                HideSnapPopup();
                HideScreenMap();

                // Get all tracked windows (registered + always-show placeholders)
                var allWindows = GetAllTrackedWindows();

                // Limit to maximum 4 items
                if (allWindows.Count > 4)
                    {
                    // The current window is first and placeholders are last, so trimming to four
                    // drops placeholders before registered windows. The current window always
                    // stays when it is registered.
                    allWindows = allWindows.Take(4).ToList();
                    }

                // Populate window list
                WindowsListBox.ItemsSource = allWindows;

                // Show popup
                WindowSwitcherPopup.IsOpen = true;

                LogToCalrorio($"ShowWindowSwitcher: Showing {allWindows.Count} windows");
                }
            catch (Exception ex)
                {
                LogToCalrorio($"ShowWindowSwitcher error: {ex.Message}");
                }
            }

        /// <summary>
        /// Shows the window switcher popup anchored at a specific element
        /// </summary>
        public void ShowWindowSwitcherAt(UIElement placementTarget)
            {
            WindowSwitcherPopup.PlacementTarget = placementTarget;

            // Offset the popup so it aligns with the left edge of the window
            var window = Window.GetWindow(placementTarget);
            if (window != null)
                {
                var buttonPos = placementTarget.TranslatePoint(new Point(0, 0), window);
                // A negative offset shifts the popup left by the button's distance from the window
                // edge. For example, a button at x = 600 gives -600, which aligns the popup with
                // the window's left side.
                WindowSwitcherPopup.HorizontalOffset = -buttonPos.X;
                }
            else
                {
                WindowSwitcherPopup.HorizontalOffset = 0;
                }

            ShowWindowSwitcher();
            }

        /// <summary>
        /// Shows the window switcher popup anchored at a specific element with custom horizontal offset.
        /// </summary>
        public void ShowWindowSwitcherAt(UIElement placementTarget, double horizontalOffset)
            {
            WindowSwitcherPopup.PlacementTarget = placementTarget;
            WindowSwitcherPopup.HorizontalOffset = horizontalOffset;
            ShowWindowSwitcher();
            }

        /// <summary>
        /// Sets the hover state for the external window switcher button (e.g., from ChatWindow)
        /// This allows the popup to stay open when the mouse moves from the external button to the popup
        /// </summary>
        public void SetExternalButtonHover(bool isOver)
            {
            _isMouseOverWindowSwitcherButton = isOver;

            if (isOver)
                {
                UpdateWindowSwitcherButton();
                HideSnapPopup();
                HideScreenMap();
                }
            else
                {
                // Delay before hiding - gives user time to move to popup
                Task.Delay(100).ContinueWith(_ =>
                    {
                    Dispatcher.Invoke(() =>
                        {
                        // Only hide if not back over button or popup
                        if (!_isMouseOverWindowSwitcherButton && !_isMouseOverWindowSwitcherPopup)
                            {
                            HideWindowSwitcher();
                            }
                        });
                    });
                }
            }

        /// <summary>
        /// Hides the window switcher popup
        /// </summary>
        public void HideWindowSwitcher()
            {
            WindowSwitcherPopup.IsOpen = false;
            }

        /// <summary>
        /// Gets all tracked windows from the static registry, current window first,
        /// followed by placeholders for always-show windows that are not registered
        /// </summary>
        private List<WindowListItem> GetAllTrackedWindows()
            {
            var allWindows = new List<WindowListItem>();

            try
                {
                // Get current window
                var currentWindow = Window.GetWindow(this);
                WindowListItem currentWindowItem = null;
                var otherWindows = new List<WindowListItem>();
                var registeredTypeNames = new HashSet<string>(); // Track which window types are registered

                // Split registered windows into the current window and the others
                lock (_windowsLock)
                    {
                    foreach (var item in _allWindows)
                        {
                        // Registry items are shared by every ControlBox. This flag is overwritten
                        // on each call, so it reflects the window of whichever instance built its
                        // list last.
                        item.IsCurrentWindow = item.Window == currentWindow;

                        // Track registered window types
                        registeredTypeNames.Add(item.TypeName);

                        if (item.IsCurrentWindow)
                            {
                            currentWindowItem = item;
                            }
                        else
                            {
                            otherWindows.Add(item);
                            }
                        }
                    }

                // Add current window first (shows as [selected] in popup)
                if (currentWindowItem != null)
                    {
                    // Placed first so the switcher shows the current window at the top in bold,
                    // through the IsCurrentWindow trigger.
                    allWindows.Add(currentWindowItem);
                    }

                // Add other registered windows
                allWindows.AddRange(otherWindows);

                // Add always-show placeholder windows that aren't currently registered
                foreach (var (typeName, title) in _alwaysShowWindows)
                    {
                    // A placeholder is added only when no registered window has exactly this
                    // TypeName, compared case-sensitively. Once the window registers, its real
                    // entry replaces the placeholder.
                    if (!registeredTypeNames.Contains(typeName))
                        {
                        allWindows.Add(new WindowListItem
                            {
                            Window = null,
                            Title = title,
                            TypeName = typeName,
                            TypeIcon = GetWindowTypeIcon(typeName),
                            TypeIconPathData = GetWindowTypeIconPathData(typeName),
                            IsCurrentWindow = false
                            });
                        }
                    }
                }
            catch (Exception ex)
                {
                LogToCalrorio($"GetAllTrackedWindows error: {ex.Message}");
                }

            // If an exception occurs, the list is returned as filled so far, which may be empty.
            return allWindows;
            }

        /// <summary>
        /// Handles click on a window item in the switcher popup
        /// </summary>
        private void WindowItem_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                var button = sender as Button;
                if (button == null)
                    return;

                // Get the window item from the button's Tag
                var item = button.Tag as WindowListItem;
                if (item == null)
                    return;

                var thisWindow = Window.GetWindow(this);
                var winToActivate = item.Window;

                // If item has no window reference, we need to open it
                if (winToActivate == null)
                    {
                    HideWindowSwitcher();

                    // Hide the current window if it has NeverClose enabled
                    // This ensures clean transition - current NeverClose window hides when switching
                    if (NeverClose && thisWindow != null)
                        {
                        // The NeverClose window is hidden before the open request is raised, so
                        // the newly opened window is not shown behind it.
                        thisWindow.Hide();
                        LogToCalrorio($"Hiding current NeverClose window: {thisWindow.GetType().Name}");
                        }

                    RequestWindowOpen(item.TypeName);
                    LogToCalrorio($"Requested window open: {item.TypeName}");
                    return;
                    }

                // Check if activating the current window
                if (winToActivate == thisWindow)
                    {
                    HideWindowSwitcher();

                    // Selecting the main window notifies subscribers so it can navigate home
                    if (item.TypeName == "MainWindow")
                        {
                        WindowSwitching?.Invoke(item.TypeName);
                        LogToCalrorio("Selected current window (MainWindow) - navigating home");
                        return;
                        }

                    LogToCalrorio("Selected current window - closing popup");
                    return;
                    }

                // Close popup and switch to the selected window
                HideWindowSwitcher();

                // Notify subscribers that a window switch is beginning
                WindowSwitching?.Invoke(item.TypeName);

                // Hide the current window if it has NeverClose enabled
                if (NeverClose && thisWindow != null)
                    {
                    thisWindow.Hide();
                    LogToCalrorio($"Hiding current NeverClose window: {thisWindow.GetType().Name}");
                    }

                // Restore the selected window if it is minimized
                if (winToActivate.WindowState == WindowState.Minimized)
                    {
                    // A minimized window stays minimized through Show and Activate, so it is
                    // restored to Normal first.
                    winToActivate.WindowState = WindowState.Normal;
                    }

                // Ensure window is visible - some windows (e.g. browser instances) may have
                // been hidden or set to Visibility.Hidden, which prevents Show()/Activate() from working
                if (winToActivate.Visibility != Visibility.Visible)
                    {
                    winToActivate.Visibility = Visibility.Visible;
                    }

                // Show, then Activate, then Focus: activation only works on a shown window, and
                // focus follows activation.
                winToActivate.Show();
                winToActivate.Activate();
                winToActivate.Focus();

                // If this is a BrowserWindow, auto-open the tabs panel
                if (item.TypeName == "BrowserWindow")
                    {
                    // The panel opens only when the window really is a MitarenBrowserWindow. Other
                    // windows registered under the BrowserWindow name are activated without it.
                    var browserWin = winToActivate as MitarenBrowserWindow;
                    if (browserWin != null)
                        {
                        browserWin.RunCommand("tabs", null);
                        LogToCalrorio("Opened tabs panel on browser window");
                        }
                    }

                LogToCalrorio($"Activated window: {item.Title}");
                }
            catch (Exception ex)
                {
                LogToCalrorio($"WindowItem_Click error: {ex.Message}");
                }
            }

        /// <summary>
        /// Handles click on an action item (Drafts, Open Chat, Open Tabs) in the switcher popup
        /// </summary>
        private void ActionItem_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                var button = sender as Button;
                if (button == null)
                    return;

                var actionType = button.Tag as string;
                if (actionType == null)
                    return;

                // Close the switcher popup
                HideWindowSwitcher();

                // Fire the action event
                ActionRequested?.Invoke(actionType);
                LogToCalrorio($"Action requested: {actionType}");
                }
            catch (Exception ex)
                {
                LogToCalrorio($"ActionItem_Click error: {ex.Message}");
                }
            }

        /// <summary>
        /// Handles click on the minimize button in a window item
        /// </summary>
        private void WindowMinimize_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                var button = sender as Button;
                if (button == null)
                    return;

                var item = button.Tag as WindowListItem;
                // Placeholders have no window, so their button does nothing here.
                if (item?.Window == null)
                    return;

                // Toggle dock state; docking minimizes the window
                if (item.IsDocked)
                    {
                    item.IsDocked = false;
                    LogToCalrorio($"Undocked window: {item.Title}");
                    }
                else
                    {
                    item.IsDocked = true;
                    item.Window.WindowState = WindowState.Minimized;
                    LogToCalrorio($"Docked window: {item.Title}");
                    }

                NotifyWindowsChanged();

                // Mark event as handled to prevent ItemContainer click
                e.Handled = true;
                }
            catch (Exception ex)
                {
                LogToCalrorio($"WindowMinimize_Click error: {ex.Message}");
                }
            }

        /// <summary>
        /// Mouse enter handler for Lighthouse button
        /// </summary>
        private void btnLighthouse_MouseEnter(object sender, MouseEventArgs e)
            {
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);
            _isMouseOverWindowSwitcherButton = true;
            UpdateWindowSwitcherButton();
            HideSnapPopup();
            HideScreenMap();
            }

        /// <summary>
        /// Mouse leave handler for Lighthouse button
        /// </summary>
        private void btnLighthouse_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverWindowSwitcherButton = false;

            // Delay before hiding - gives user time to move to popup
            Task.Delay(100).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if not back over button or popup
                    if (!_isMouseOverWindowSwitcherButton && !_isMouseOverWindowSwitcherPopup)
                        {
                        HideWindowSwitcher();
                        }
                    });
                });
            }

        /// <summary>
        /// Mouse enter handler for Window Switcher button
        /// </summary>
        private void btnWindowSwitcher_MouseEnter(object sender, MouseEventArgs e)
            {
            WindowChrome.SetIsHitTestVisibleInChrome(sender as UIElement, true);
            _isMouseOverWindowSwitcherButton = true;
            UpdateWindowSwitcherButton();
            HideSnapPopup();
            HideScreenMap();
            }

        /// <summary>
        /// Mouse leave handler for Window Switcher button
        /// </summary>
        private void btnWindowSwitcher_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverWindowSwitcherButton = false;

            // Delay before hiding - gives user time to move to popup
            Task.Delay(100).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if not back over button or popup
                    if (!_isMouseOverWindowSwitcherButton && !_isMouseOverWindowSwitcherPopup)
                        {
                        HideWindowSwitcher();
                        }
                    });
                });
            }

        /// <summary>
        /// Mouse enter handler for Window Switcher popup
        /// </summary>
        private void WindowSwitcherPopup_MouseEnter(object sender, MouseEventArgs e)
            {
            _isMouseOverWindowSwitcherPopup = true;
            }

        /// <summary>
        /// Mouse leave handler for Window Switcher popup
        /// </summary>
        private void WindowSwitcherPopup_MouseLeave(object sender, MouseEventArgs e)
            {
            _isMouseOverWindowSwitcherPopup = false;

            // Delay before hiding - gives user time to move to button
            Task.Delay(100).ContinueWith(_ =>
                {
                Dispatcher.Invoke(() =>
                    {
                    // Only hide if not back over button or popup
                    if (!_isMouseOverWindowSwitcherButton && !_isMouseOverWindowSwitcherPopup)
                        {
                        HideWindowSwitcher();
                        }
                    });
                });
            }

        #endregion

        #region Loaded/Unloaded Handlers

        /// <summary>
        /// Handles control loaded event - check button visibility
        /// </summary>
        private void ControlBox_Loaded(object sender, RoutedEventArgs e)
            {
            // Refresh window switcher state
            UpdateWindowSwitcherButton();

            // Update buttons for the current dock state
            UpdateButtonVisibility();
            }

        /// <summary>
        /// Handles control unloaded event - unsubscribe from window changes
        /// </summary>
        private void ControlBox_Unloaded(object sender, RoutedEventArgs e)
            {
            // Removing the handler from the static event lets a removed control be collected. The
            // static event would otherwise keep it alive.
            WindowsChanged -= OnWindowsChanged;

            // Stop docking check timer
            if (_dockingCheckTimer != null)
                {
                _dockingCheckTimer.Stop();
                }
            }

        /// <summary>
        /// Handles window list changed events
        /// </summary>
        private void OnWindowsChanged(object sender, EventArgs e)
            {
            // Use Dispatcher to ensure UI update happens on UI thread
            Dispatcher.BeginInvoke(new Action(() =>
                {
                UpdateWindowSwitcherButton();
                }));
            }

        /// <summary>
        /// Periodic timer handler - checks if window is docked with tolerance
        /// </summary>
        private void DockingCheckTimer_Tick(object sender, EventArgs e)
            {
            // Update button visibility based on current dock state
            UpdateButtonVisibility();
            }

        /// <summary>
        /// Checks if a window is currently docked (within tolerance of main window)
        /// </summary>
        private bool IsWindowDocked(Window window)
            {
            if (window == null)
                return false;

            try
                {
                var mainWindow = Application.Current?.MainWindow;
                // The main window is never docked, and neither is any window when there is no main
                // window.
                if (mainWindow == null || mainWindow == window)
                    return false; // Main window itself is not docked

                // Check if positions are within tolerance
                bool leftMatch = Math.Abs(window.Left - mainWindow.Left) <= DOCKING_TOLERANCE;
                bool topMatch = Math.Abs(window.Top - mainWindow.Top) <= DOCKING_TOLERANCE;

                return leftMatch && topMatch;
                }
            catch { }

            return false;
            }

        /// <summary>
        /// Updates button visibility based on current dock state
        /// </summary>
        private void UpdateButtonVisibility()
            {
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            bool isDocked = IsWindowDocked(window);

            // Set the read-only IsDocked dependency property
            IsDocked = isDocked;

            // NeverClose mode: toggle buttons
            if (NeverClose)
                {
                // In NeverClose mode, a docked window shows the dock button instead of close. An
                // undocked one shows close.
                btnRollup.Visibility = isDocked ? Visibility.Visible : Visibility.Collapsed;
                btnClose.Visibility = isDocked ? Visibility.Collapsed : Visibility.Visible;
                }
            }

        #endregion

        #region Window Pack Coordinator

        /// <summary>
        /// Helper class for coordinating movement of docked/packed windows
        /// </summary>
        public static class WindowPackCoordinator
            {
            private static bool _isPackMoving = false;

            /// <summary>
            /// Explicitly set a window's pack movement suppression flag.
            /// When suppress is false, the tracked position is refreshed from the actual window.
            /// </summary>
            public static void SetSuppressPackMovement(Window window, bool suppress)
                {
                if (window == null)
                    return;
                lock (_windowsLock)
                    {
                    var matchingWindow = _allWindows.FirstOrDefault(w => ReferenceEquals(w.Window, window));
                    if (matchingWindow != null)
                        {
                        matchingWindow.SuppressPackMovement = suppress;
                        }
                    }

                // If turning off suppression, refresh tracked position so pack logic has correct coordinates
                if (!suppress)
                    {
                    // Clearing suppression refreshes the tracked position. Otherwise the next
                    // LocationChanged would measure a delta from before the operation and carry
                    // the pack that far.
                    UpdateTrackedPosition(window);
                    }
                }

            /// <summary>
            /// Sets up location change monitoring for a window.
            /// Call this when a window is registered.
            /// </summary>
            public static void Subscribe(Window window)
                {
                if (window == null)
                    return;
                window.LocationChanged += OnWindowLocationChanged;
                }

            /// <summary>
            /// Removes location change monitoring for a window.
            /// Call this when a window is unregistered.
            /// </summary>
            public static void Unsubscribe(Window window)
                {
                if (window == null)
                    return;
                window.LocationChanged -= OnWindowLocationChanged;
                }

            private static void OnWindowLocationChanged(object sender, EventArgs e)
                {
                // Moving a packed window raises its own LocationChanged. This flag makes those
                // nested events return at once, so each packed window is moved once by the
                // leader's delta and does not start a pack move of its own.
                if (_isPackMoving)
                    return;

                if (!(sender is Window window))
                    return;

                // Find the tracked item for this window
                WindowListItem movedItem = null;
                lock (_windowsLock)
                    {
                    movedItem = _allWindows.FirstOrDefault(w =>
                        ReferenceEquals(w.Window, window));
                    }

                // Overlay-managed windows place themselves, and suppressed windows are in the
                // middle of a critical operation. Neither drives a pack move, and neither has its
                // tracked position refreshed here.
                if (movedItem == null || movedItem.IsOverlayManaged || movedItem.SuppressPackMovement)
                    return;

                double deltaX = window.Left - movedItem.LastLeft;
                double deltaY = window.Top - movedItem.LastTop;

                // Skip if no actual movement
                if (Math.Abs(deltaX) < 0.5 && Math.Abs(deltaY) < 0.5)
                    return;

                // Find packed windows (docked at the moved window's LAST known position),
                // using tracked positions rather than live window positions.
                List<WindowListItem> packedWindows;
                lock (_windowsLock)
                    {
                    // Packed windows are found at the moved window's old tracked position, which
                    // LastLeft/LastTop still hold at this point. For example, a leader moves from
                    // (100,100) to (150,120), giving a delta of (50,20). A window tracked at
                    // (105,95) is within 10 of (100,100), so it joins the pack and ends at
                    // (155,115). The match uses tracked positions, not live ones, because the
                    // leader's live position has already changed.
                    packedWindows = _allWindows.Where(w =>
                        !ReferenceEquals(w, movedItem) &&
                        w.Window != null &&
                        !w.IsOverlayManaged &&
                        w.IsPackMember &&
                        ArePositionsDocked(movedItem.LastLeft, movedItem.LastTop, w.LastLeft, w.LastTop)
                    ).ToList();
                    }

                // Update moved window's last position
                movedItem.LastLeft = window.Left;
                movedItem.LastTop = window.Top;

                // Move packed windows by the same delta
                if (packedWindows.Count > 0)
                    {
                    // Reset in finally so a failure while moving one window does not leave every
                    // later LocationChanged ignored.
                    _isPackMoving = true;
                    try
                        {
                        foreach (var packedItem in packedWindows)
                            {
                            if (packedItem.Window != null)
                                {
                                packedItem.Window.Left += deltaX;
                                packedItem.Window.Top += deltaY;
                                // Packed windows record their new position right away. The next
                                // leader move then compares against where they are now, so they
                                // stay in the pack on later drags.
                                packedItem.LastLeft = packedItem.Window.Left;
                                packedItem.LastTop = packedItem.Window.Top;
                                }
                            }
                        }
                    finally
                        {
                        _isPackMoving = false;
                        }
                    }
                }

            /// <summary>
            /// Move the entire pack (source window + all packed windows) to the same position
            /// Used when moving windows between screens
            /// </summary>
            public static void MovePackToScreen(Window source, object screen)
                {
                if (source == null || screen == null)
                    return;

                // Get screen working area using reflection to avoid dependency
                var workingAreaProp = screen.GetType().GetProperty("WorkingArea");
                if (workingAreaProp == null)
                    return;
                // The screen object must expose WorkingArea as a System.Windows.Rect, or this cast
                // throws.
                Rect screenWorkingArea = (Rect)workingAreaProp.GetValue(screen);

                // Find the moved window and its packed windows
                WindowListItem sourceItem = null;
                List<WindowListItem> packedWindows;

                lock (_windowsLock)
                    {
                    sourceItem = _allWindows.FirstOrDefault(w => ReferenceEquals(w.Window, source));
                    if (sourceItem == null)
                        return;

                    // Unlike drag movement, moving to another screen also requires packed windows
                    // to be visible.
                    packedWindows = _allWindows.Where(w =>
                        !ReferenceEquals(w, sourceItem) &&
                        w.Window != null &&
                        w.Window.IsVisible &&
                        !w.IsOverlayManaged &&
                        w.IsPackMember &&
                        ArePositionsDocked(sourceItem.LastLeft, sourceItem.LastTop, w.LastLeft, w.LastTop)
                    ).ToList();
                    }

                // With no pack, the method returns without updating the source window's tracked
                // position.
                if (packedWindows.Count == 0)
                    return;

                // Simple positioning: just move windows to screen position with reasonable size
                double targetLeft = source.Left;
                double targetTop = source.Top;
                double targetWidth = source.Width;
                double targetHeight = source.Height;

                try
                    {
                    var appType = Type.GetType("Calrorio.App, Calrorio");
                    if (appType != null)
                        {
                        var mainWindowProp = appType.GetProperty("MainAppWindow", BindingFlags.Public | BindingFlags.Static);
                        if (mainWindowProp != null)
                            {
                            var mainWindow = mainWindowProp.GetValue(null) as Window;
                            if (mainWindow != null)
                                {
                                var mainType = mainWindow.GetType();
                                var panelLeft = mainType.GetProperty("PanelLeft");
                                var panelTop = mainType.GetProperty("PanelTop");
                                var panelWidth = mainType.GetProperty("PanelWidth");
                                var panelHeight = mainType.GetProperty("PanelHeight");

                                if (panelLeft != null && panelTop != null && panelWidth != null && panelHeight != null)
                                    {
                                    // The PanelLeft, PanelTop, PanelWidth and PanelHeight
                                    // properties must be doubles. Any failure falls back to the
                                    // source window's own bounds.
                                    targetLeft = (double)panelLeft.GetValue(mainWindow);
                                    targetTop = (double)panelTop.GetValue(mainWindow);
                                    targetWidth = (double)panelWidth.GetValue(mainWindow);
                                    targetHeight = (double)panelHeight.GetValue(mainWindow);
                                    }
                                }
                            }
                        }
                    }
                catch (Exception)
                    {
                    // Fall back to using source position
                    }

                // Move all windows in pack to the new screen
                _isPackMoving = true;
                try
                    {
                    foreach (var item in packedWindows)
                        {
                        if (item.Window != null)
                            {
                            // Packed windows are set to Normal first so the new bounds apply. They
                            // then take the same position and size, stacked on one another.
                            item.Window.WindowState = WindowState.Normal;
                            item.Window.Left = targetLeft;
                            item.Window.Top = targetTop;
                            item.Window.Width = targetWidth;
                            item.Window.Height = targetHeight;
                            item.LastLeft = item.Window.Left;
                            item.LastTop = item.Window.Top;
                            }
                        }
                    }
                finally
                    {
                    _isPackMoving = false;
                    }

                // Update source item's last position
                sourceItem.LastLeft = source.Left;
                sourceItem.LastTop = source.Top;
                }

            /// <summary>
            /// Checks if two positions are docked (within tolerance)
            /// </summary>
            public static bool ArePositionsDocked(double left1, double top1, double left2, double top2)
                {
                // Both axes must be within DOCKING_TOLERANCE, inclusive. For example, offsets of
                // 10 and -10 are docked, but 10.5 is not.
                return Math.Abs(left1 - left2) <= DOCKING_TOLERANCE &&
                       Math.Abs(top1 - top2) <= DOCKING_TOLERANCE;
                }

            /// <summary>
            /// Updates the tracked position for a window (call after manual movement/snap)
            /// </summary>
            public static void UpdateTrackedPosition(Window window)
                {
                if (window == null)
                    return;

                lock (_windowsLock)
                    {
                    var item = _allWindows.FirstOrDefault(w => ReferenceEquals(w.Window, window));
                    if (item != null)
                        {
                        item.LastLeft = window.Left;
                        item.LastTop = window.Top;
                        }
                    }
                }
            }

        #endregion
        }
    }
