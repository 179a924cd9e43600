/*
 * Shows a themed startup splash window and controls its placement, status text and single
 * dismissal. The constructor applies colors from user settings. Callers then either place it over
 * the main window's saved screen and bounds through PositionOnCorrectScreen, or make it follow a
 * live window with TrackWindow, which copies that window's bounds on every move, resize or state
 * change. UpdateStatus and Dismiss may be called from any thread and marshal themselves onto the
 * dispatcher. Dismissal happens once, requested by a caller, a user double-click or a 30-second
 * fallback timer started on load; it stops the timer and tracking, fades the window out over 400
 * ms, then closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;

namespace Calrorio
{
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Set by the first Dismiss call and never cleared; later Dismiss calls and the fallback
        /// timer check it and do nothing.
        /// </summary>
        private bool _isDismissing = false;
        /// <summary>
        /// Created in Window_Loaded, so it stays null if Dismiss runs before the window has loaded;
        /// Dismiss stops it through a null-conditional call.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _fallbackTimer;

        // Diagnostic state — timestamped forensics for startup stalls.
        private readonly DateTime _createdUtc = DateTime.UtcNow;
        /// <summary>
        /// Last text passed to UpdateStatus, written into the dismiss and stuck-splash log lines to
        /// show how far startup got.
        /// </summary>
        private string _lastStatus = "(none)";
        /// <summary>
        /// Origin label of the Dismiss call that won, reported when later Dismiss calls or the
        /// fallback timer are ignored.
        /// </summary>
        private string _dismissOrigin = null;
        /// <summary>
        /// Milliseconds since this instance was created, used to timestamp each status and dismiss
        /// log entry.
        /// </summary>
        private double ElapsedMs => (DateTime.UtcNow - _createdUtc).TotalMilliseconds;

        public SplashWindow()
        {
            InitializeComponent();
            ApplyThemeColors();
            txtBuildInfo.Text = App.BuildInfo;
        }

        /// <summary>
        /// Reads ThemeColor and ThemeIsDark from user settings, keeps the built-in default color
        /// when the saved value is empty, then builds the background and turns the text and logo
        /// white.
        /// </summary>
        private void ApplyThemeColors()
        {
            Color themeColor = (Color)ColorConverter.ConvertFromString("#183466");
            bool themeIsDark = false;
            try
            {
                string savedThemeColor = App.GetUserSetting("ThemeColor", "");
                // ThemeIsDark is read only when a saved color exists; an exception from reading or
                // converting the saved color leaves the default color in place.
                if (!string.IsNullOrEmpty(savedThemeColor))
                {
                    themeColor = (Color)ColorConverter.ConvertFromString(savedThemeColor);
                    themeIsDark = App.GetUserSettingBool("ThemeIsDark", false);
                }
            }
            catch { }

            // Background gradient (lighter at center, matching themeColor)
            Color darkerColor = DarkenColor(themeColor);
            RadialGradientBrush gradientBrush = new RadialGradientBrush();
            gradientBrush.GradientStops.Add(new GradientStop(themeColor, 0));
            // The darker stop sits at offset 2, past the brush edge at 1, so the visible gradient
            // runs only about halfway from the theme color toward the darkened one at the rim.
            gradientBrush.GradientStops.Add(new GradientStop(darkerColor, 2));
            this.Background = gradientBrush;

            // White text for loading/version info
            SolidColorBrush white = new SolidColorBrush(Colors.White);
            txtBuildInfo.Foreground = white;

            // Find named logo elements and set White
            var textForWindows = this.FindName("txtForWindows") as TextBlock;
            // FindName returns null when the XAML has no element by that name, and the as-casts
            // return null for a different element type, so each lookup is checked before
            // recoloring.
            if (textForWindows != null) textForWindows.Foreground = white;

            var textCopyright = this.FindName("txtCopyright") as TextBlock;
            if (textCopyright != null) textCopyright.Foreground = white;

            // AnimatedMitarenLogo — set White
            var splashLogo = this.FindName("splashLogo") as UserControl;
            if (splashLogo != null)
                splashLogo.Foreground = white;
        }

        private static string ParseXamlColor(string xaml, string key)
        {
            string search = "x:Key=\"" + key + "\">";
            int idx = xaml.IndexOf(search);
            if (idx < 0) return null;
            int start = idx + search.Length;
            int end = xaml.IndexOf('<', start);
            if (end < 0) return null;
            return xaml.Substring(start, end - start).Trim();
        }

        /// <summary>
        /// Scales each channel by factor and truncates; with 0.3, R=200 gives 60 and 85 gives 25.
        /// FromRgb makes the result fully opaque.
        /// </summary>
        private static Color DarkenColor(Color c, double factor = 0.3)
        {
            return Color.FromRgb(
                (byte)(c.R * factor),
                (byte)(c.G * factor),
                (byte)(c.B * factor));
        }

        /// <summary>
        /// Places the 800x300 splash on the screen whose device name was saved for the main window,
        /// or on the primary screen if none matches, then clamps it into that screen's working
        /// area. Any exception is logged and the window falls back to centering on screen.
        /// </summary>
        private void PositionOnTargetScreen()
        {
            try
            {
                string savedDeviceName = App.GetInstallationSetting("ScreenDeviceName_MainWindow");
                var allScreens = WpfScreen.AllScreens(this);
                // Primary stays the target when no device name is saved or no screen has that
                // name; savedScreenFound also decides below whether saved bounds are used.
                WpfScreen targetScreen = WpfScreen.Primary;
                bool savedScreenFound = false;

                if (!string.IsNullOrEmpty(savedDeviceName))
                {
                    foreach (WpfScreen screen in allScreens)
                    {
                        if (screen.DeviceName == savedDeviceName)
                        {
                            targetScreen = screen;
                            savedScreenFound = true;
                            break;
                        }
                    }
                }

                App.LogEvent(string.Format("SplashWindow: Using screen: {0} (savedScreenFound={1})", targetScreen.DeviceName, savedScreenFound));

                Rect workArea = targetScreen.WorkingArea;
                // These sizes are used only for centering and clamping; the window's own size is
                // not set here.
                double splashWidth = 800;
                double splashHeight = 300;
                double finalLeft, finalTop;

                // Use saved MainWindow bounds if they exist and the saved screen was found
                double savedLeft = App.GetInstallationSettingDouble("WindowLeft_MainWindow", 0);
                double savedTop = App.GetInstallationSettingDouble("WindowTop_MainWindow", 0);
                double savedWidth = App.GetInstallationSettingDouble("WindowWidth_MainWindow", 0);
                double savedHeight = App.GetInstallationSettingDouble("WindowHeight_MainWindow", 0);
                // Saved bounds count only when width and height are both positive and their screen
                // still exists; left 100 and width 1200 give finalLeft 100 + (1200 - 800) / 2 =
                // 300.
                if (savedWidth > 0 && savedHeight > 0 && savedScreenFound)
                {
                    // Center over saved MainWindow bounds
                    finalLeft = savedLeft + (savedWidth - splashWidth) / 2;
                    finalTop = savedTop + (savedHeight - splashHeight) / 2;
                    App.LogEvent(string.Format("SplashWindow: Centering on saved MainWindow bounds ({0},{1} {2}x{3})", savedLeft, savedTop, savedWidth, savedHeight));
                }
                else
                {
                    // First run: center on a horizontally centered 16:9 region sized from the screen height,
                    // so ultrawide monitors don't place the splash at the center of the full width.
                    double screenWidth = workArea.Width;
                    double screenHeight = workArea.Height;
                    // Example: a 3440x1400 working area at 0,0 with device height 1440 gives a
                    // region 2560 wide at left offset 440, so finalLeft = 440 + (2560 - 800) / 2 =
                    // 1320 and finalTop = (1400 - 300) / 2 = 550.
                    double firstRegionWidth = targetScreen.DeviceBounds.Height * (16.0 / 9.0);
                    // Min keeps the region inside narrower screens, where it becomes the full
                    // working width.
                    double firstRegionWidthWork = Math.Min(screenWidth, firstRegionWidth);
                    double firstRegionLeft = (screenWidth - firstRegionWidthWork) / 2;
                    double firstRegionTop = 0;
                    finalLeft = workArea.Left + firstRegionLeft + (firstRegionWidthWork - splashWidth) / 2;
                    finalTop = workArea.Top + firstRegionTop + (screenHeight - splashHeight) / 2;
                    App.LogEvent(string.Format("SplashWindow: Centering on first-run window area ({0},{1} {2}x{3})",
                        workArea.Left + firstRegionLeft, workArea.Top, firstRegionWidthWork, screenHeight));
                }

                // Ensure splash doesn't exceed screen (including left — prevent off-screen)
                if (finalLeft < workArea.Left) finalLeft = workArea.Left;
                if (finalTop < workArea.Top) finalTop = workArea.Top;
                // The right and bottom clamps run after the left and top ones, so on a working
                // area narrower than 800 or shorter than 300 they push the position back past the
                // left or top edge.
                if (finalLeft + splashWidth > workArea.Right) finalLeft = workArea.Right - splashWidth;
                if (finalTop + splashHeight > workArea.Bottom) finalTop = workArea.Bottom - splashHeight;
                // Bail to simple center if we still can't fit
                if (finalLeft < workArea.Left || finalTop < workArea.Top)
                {
                    finalLeft = workArea.Left + (workArea.Width - splashWidth) / 2;
                    finalTop = workArea.Top + (workArea.Height - splashHeight) / 2;
                    App.LogEvent("SplashWindow: Screen too small for splash, centering on working area");
                }

                App.LogEvent(string.Format("SplashWindow: Positioning at Left={0}, Top={1} (splash size: {2}x{3})",
                    finalLeft, finalTop, splashWidth, splashHeight));

                // Manual startup location is needed for the Left and Top set here to take effect.
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = finalLeft;
                this.Top = finalTop;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "SplashWindow.PositionOnTargetScreen");
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// The fallback starts only once the window has loaded; the tick stops the timer first, so
        /// it fires at most once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.LogEvent(string.Format("SplashWindow: Loaded at {0:F0}ms after construction — starting 30s fallback timer", ElapsedMs));
            _fallbackTimer = new System.Windows.Threading.DispatcherTimer();
            _fallbackTimer.Interval = TimeSpan.FromSeconds(30);
            _fallbackTimer.Tick += (s, args) =>
            {
                _fallbackTimer.Stop();
                // A Dismiss that already ran wins; the timer then only logs which origin beat it.
                if (_isDismissing)
                {
                    App.LogEvent("SplashWindow: Fallback timer reached, but splash was already dismissed by " + (_dismissOrigin ?? "unknown") + " — no action");
                    return;
                }
                // This should never fire under normal operation. If it does, the
                // startup chain has silently stalled — the log should tell us where.
                App.LogEvent("SplashWindow: STUCK — 30s elapsed with no Dismiss() call. lastStatus='" + _lastStatus + "'; " + DescribeAppState());
                // Dismissing with this origin means any later Dismiss calls are logged as ignored
                // in favor of the timer.
                Dismiss("FallbackTimer(30s)");
            };
            _fallbackTimer.Start();
        }

        // Forensic snapshot of current window/app state for stuck-splash logging.
        private static string DescribeAppState()
        {
            // Each fragile read has its own try, so one failing property still leaves the rest of
            // the snapshot; any other failure returns the exception message instead of throwing
            // out of the timer tick.
            try
            {
                MainWindow mw = App.MainAppWindow;
                if (mw == null) return "MainWindow=null (never created)";
                string page = "(unknown)";
                string wizard;
                // page keeps "(unknown)" if reading the frame throws, while wizard is set to
                // "(unavailable)" in the same situation.
                try { page = (mw.TargetFrame?.Content == null) ? "(empty)" : mw.TargetFrame.Content.GetType().Name; } catch { }
                try { wizard = App.StartupWizardWindow == null ? "null" : App.StartupWizardWindow.Visibility.ToString(); } catch { wizard = "(unavailable)"; }
                return "MainWindow[Visibility=" + mw.Visibility + ", State=" + mw.WindowState +
                       ", IsLoaded=" + mw.IsLoaded + ", IsActive=" + mw.IsActive + "], " +
                       "Frame=" + page + ", LoggedOn=" + App.LoggedOn + ", StartupWizard=" + wizard;
            }
            catch (Exception ex) { return "state-unavailable: " + ex.Message; }
        }

        /// <summary>
        /// Public entry for callers outside the class; it only delegates to PositionOnTargetScreen.
        /// </summary>
        public void PositionOnCorrectScreen()
        {
            PositionOnTargetScreen();
        }

        /// <summary>
        /// Makes the splash cover target: it copies the target's bounds now, brings the splash to
        /// the front, then subscribes so the splash keeps following the target until Dismiss calls
        /// StopTracking.
        /// </summary>
        public void TrackWindow(Window target)
        {
            _trackedWindow = target;
            MatchTargetBounds();
            this.Activate();

            target.SizeChanged += TrackedWindow_Changed;
            target.LocationChanged += TrackedWindow_Changed;
            target.StateChanged += TrackedWindow_StateChanged;
        }

        /// <summary>
        /// Unhooks the three handlers TrackWindow added and clears the reference, so a second call
        /// does nothing.
        /// </summary>
        private void StopTracking()
        {
            if (_trackedWindow != null)
            {
                _trackedWindow.SizeChanged -= TrackedWindow_Changed;
                _trackedWindow.LocationChanged -= TrackedWindow_Changed;
                _trackedWindow.StateChanged -= TrackedWindow_StateChanged;
                _trackedWindow = null;
            }
        }

        private Window _trackedWindow;

        private void TrackedWindow_Changed(object sender, EventArgs e)
        {
            MatchTargetBounds();
        }

        private void TrackedWindow_StateChanged(object sender, EventArgs e)
        {
            // Queues the match at Render priority on the dispatcher instead of running it inside
            // the state-change event.
            this.Dispatcher.BeginInvoke(new Action(MatchTargetBounds), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void MatchTargetBounds()
        {
            try
            {
                if (_trackedWindow == null) return;

                // When maximized, the splash fills the working area of the screen holding the
                // tracked window; a minimized window leaves the splash at its last bounds.
                if (_trackedWindow.WindowState == WindowState.Maximized)
                {
                    var screen = WpfScreen.GetScreenFrom(_trackedWindow);
                    Rect workArea = screen.WorkingArea;
                    this.Left = workArea.Left;
                    this.Top = workArea.Top;
                    this.Width = workArea.Width;
                    this.Height = workArea.Height;
                }
                else if (_trackedWindow.WindowState != WindowState.Minimized)
                {
                    this.Left = _trackedWindow.Left;
                    this.Top = _trackedWindow.Top;
                    // ActualWidth and ActualHeight are 0 before first layout, so the assigned
                    // Width and Height are used until then.
                    this.Width = _trackedWindow.ActualWidth > 0 ? _trackedWindow.ActualWidth : _trackedWindow.Width;
                    this.Height = _trackedWindow.ActualHeight > 0 ? _trackedWindow.ActualHeight : _trackedWindow.Height;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "SplashWindow.MatchTargetBounds");
            }
        }

        /// <summary>
        /// Off the UI thread the call re-queues itself onto the dispatcher and returns at once, so
        /// the text appears asynchronously.
        /// </summary>
        public void UpdateStatus(string text)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => UpdateStatus(text)));
                return;
            }
            txtStatus.Text = text;
            // Kept for the dismiss and fallback-timer log lines.
            _lastStatus = text;
            App.LogEvent(string.Format("SplashWindow: Status at {0:F0}ms — '{1}'", ElapsedMs, text));
        }

        /// <summary>
        /// Ends the splash once. It marshals to the UI thread, logs and ignores repeats, stops the
        /// timer and window tracking, then fades opacity from 1 to 0 over 400 ms and closes when
        /// the fade completes. origin is only a label for logs; null becomes "unknown".
        /// </summary>
        public void Dismiss(string origin = null)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => Dismiss(origin)));
                return;
            }
            if (_isDismissing)
            {
                App.LogEvent(string.Format("SplashWindow: Dismiss from {0} ignored at {1:F0}ms — already dismissed by {2}", origin ?? "unknown", ElapsedMs, _dismissOrigin ?? "unknown"));
                return;
            }
            // The flag and origin are set before anything can fail, so a repeat call during the
            // fade is ignored.
            _isDismissing = true;
            _dismissOrigin = origin ?? "unknown";
            try { _fallbackTimer?.Stop(); } catch { }
            StopTracking();
            try
            {
                App.LogEvent(string.Format("SplashWindow: Dismissing at {0:F0}ms — requested by {1}, lastStatus='{2}'", ElapsedMs, _dismissOrigin, _lastStatus));
                var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(400));
                // Close runs only when the fade finishes; if setting up the animation throws, the
                // catch below closes at once.
                fadeOut.Completed += (s, e) =>
                {
                    try { this.Close(); } catch { }
                };
                this.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
            catch
            {
                try { this.Close(); } catch { }
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click lets the user dismiss the splash early through the same once-only
            // path.
            Dismiss("UserDoubleClick");
        }
    }
}
