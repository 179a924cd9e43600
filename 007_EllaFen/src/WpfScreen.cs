using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

//====================================================================
// WpfScreen
//====================================================================


namespace EllaFen
{
    /// <summary>
    /// Monitor/screen information to help solving multi screen issues.
    /// </summary>
    /// <remarks>Works with <b>WPF applications</b> (<see cref="System.Drawing.Rectangle"/> values
    /// are converted to <c>Location</c> and <c>Size</c> accounting any DPI mismatches for all monitors).
    /// Use <see cref="WpfScreen"/> objects instead <see cref="WinForms.Screen"/> to avoid multi-monitor issues for WPF apps.
    /// </remarks>
    public class WpfScreen
    {
        #region [ Fields ] 

        private readonly WinForms.Screen screen;

        #endregion|       |Fields|

        #region [ .ctor ] 

        /// <summary>
        /// The index defaults to 0 when no index is supplied, as in Primary.
        /// </summary>
        internal WpfScreen(WinForms.Screen screen, int displayIndex = 0)
        {
            this.screen = screen;
            this._displayIndex = displayIndex;
        }

        #endregion|     |.ctor|

        #region [ Public ] 

        /// <summary>
        /// Determines whether monitor is primary.
        /// </summary>
        /// <value><c>true</c> if monitor is primary; otherwise, <c>false</c>.</value>
        public bool IsPrimary
        {
            get { return screen.Primary; }
        }

        /// <summary>
        /// Gets the device name associated with a monitor.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName
        {
            get { return screen.DeviceName; }
        }

        /// <summary>
        /// Gets the device number/order (<c>1</c>, <c>2</c>, ...). <c>Primary</c> is always 1. Other monitors are numbered as they appear left to right.
        /// </summary>
        /// <value>The device number ('1', '2', ...).</value>
        public string DeviceNumber
        {
            get
            {
                if (IsPrimary)
                    return "1";
                // Non-primary screens use _displayIndex, so their number depends on the index the
                // creator passed.
                return _displayIndex.ToString();
            }
        }

        private bool _isActive;
        /// <summary>
        /// Determines whether this screen is the one currently used by a specific window.
        /// </summary>
        /// <value><c>true</c> if this screen is used by the specifiied window is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// XAML visibility helper. Gets <see cref="System.Windows.Visibility.Visible"/>  if <see cref="IsActive"/>; otherwise <see cref="System.Windows.Visibility.Collapsed"/>.
        /// </summary>
        /// <value>The window visibility.</value>
        public Visibility ActiveVisibility
        {
            get
            {
                return IsActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the device <b>bounds</b> (<see cref="System.Windows.Rect"/> - monitor rectangle in WPF device-independent units) of a monitor.
        /// </summary>
        /// <value>The device bounds (<see cref="System.Windows.Rect"/>).</value>
        public Rect DeviceBounds
        {
            get { return GetRect(screen.Bounds); }
        }

        /// <summary>
        /// Gets the <b>working area</b> -bounds without the taskbar (<see cref="System.Windows.Rect"/> - monitor rectangle in WPF device-independent units) of a monitor.
        /// </summary>
        /// <value>The working area (<see cref="System.Windows.Rect"/>).</value>
        public Rect WorkingArea
        {
            get { return GetRect(screen.WorkingArea); }
        }

        /// <summary>
        /// Gets the per-monitor scaling factor (physical pixels / WPF device-independent pixels).
        /// Derived from the monitor's actual effective DPI via <c>GetDpiForMonitor</c>, falling
        /// back to the process-wide DPI (<c>Graphics.DpiX / 96</c>) when the per-monitor value
        /// cannot be retrieved (older Windows versions), and to <c>1.0</c> if that fails too.
        /// </summary>
        /// <value>Scaling factor. DPI scaling (100% => <c>1.0</c>, 150% => <c>1.5</c>, ...)).</value>
        public double ScalingFactor
        {
            get
            {
                // Use the monitor's effective DPI rather than the process-wide DPI, so the
                // device-independent units are scaled correctly when monitors have different
                // scaling.
                try
                {
                    // The monitor is found from the screen's top-left corner in physical pixels.
                    // The nearest monitor is used if that point falls outside every monitor.
                    var hmonitor = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left, screen.Bounds.Top), MONITOR_DEFAULTTONEAREST);
                    // GetDpiForMonitor returns 0 on success. Only the horizontal DPI is used, so
                    // uniform scaling is assumed.
                    if (hmonitor != IntPtr.Zero && GetDpiForMonitor(hmonitor, MDT_EFFECTIVE_DPI, out uint dpiX, out _) == 0)
                    {
                        return dpiX / 96.0; // 96 DPI == 100% scaling
                    }
                }
                catch { }

                try
                {
                    // A zero handle gives a graphics context for the desktop, which carries the
                    // process-wide DPI.
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        return g.DpiX / 96.0;   // 96 DPI == 100% scaling
                    }
                }
                catch
                {
                    return 1.0;
                }
            }
        }

        // Per-monitor DPI (user32 / Shcore) used by ScalingFactor.
        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const int MDT_EFFECTIVE_DPI = 0;

        [DllImport("Shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, uint dwFlags);

        private Rect GetRect(Rectangle value)
        {
            // The factor is queried on every access, so DeviceBounds and WorkingArea follow live
            // DPI changes. At 150%, a 2880-pixel width becomes 2880 / 1.5 = 1920 units.
            var scale = ScalingFactor;
            return new Rect
            {
                X = value.X / scale,
                Y = value.Y / scale,
                Width = value.Width / scale,
                Height = value.Height / scale
            };
        }

        /// <summary>
        /// Determines whether this instance is equal to provided screen.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <returns>bool</returns>
        public bool Equals(WpfScreen screen)
        {
            if (screen == null)
                return false;

            // Screens are compared by the text of their working area, so two monitors with
            // identical working areas compare equal.
            return screen.WorkingArea.ToString() == this.WorkingArea.ToString();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"{this.DeviceName} - Working: {this.WorkingArea}, Bounds: {this.DeviceBounds}, Primary: {this.IsPrimary}";
        }

        #endregion      |      |Public|

        #region [ Static ] 

        /// <summary>
        /// Gets the primary monitor.
        /// </summary>
        public static WpfScreen Primary
        {
            // Built without an index, so _displayIndex stays 0.
            get { return new WpfScreen(WinForms.Screen.PrimaryScreen); }
        }

        private int _displayIndex;

        /// <summary>
        /// Gets the all monitors/screens.
        /// </summary>
        public static IEnumerable<WpfScreen> AllScreens(Window? window = null)
        {
            WpfScreen activeScreen = null;
            if (window is not null)
            {
                //// Get the current display
                activeScreen = GetScreenFrom(window);
            }

            var screens = WinForms.Screen.AllScreens;
            List<WpfScreen> vScreens = new List<WpfScreen>();

            // The primary screen always takes index 1, whatever its position in the system list.
            WinForms.Screen primaryScreen = screens.FirstOrDefault(s => s.Primary);
            if(primaryScreen != null)
            {
                var newScreen = new WpfScreen(primaryScreen, 1);
                // Without a window, no screen is marked active.
                newScreen.IsActive = activeScreen != null && newScreen.Equals(activeScreen);
                vScreens.Add(newScreen);
            }
            // Non-primary screens are numbered from 2 in the order Screen.AllScreens returns them.
            int displayIndex = 2;

            foreach (var screen in (screens.Where(s => !s.Primary)))
            {
                var newScreen = new WpfScreen(screen, displayIndex);
                newScreen.IsActive = activeScreen != null && newScreen.Equals(activeScreen);
                vScreens.Add(newScreen);
                displayIndex++;
            }
            return vScreens;
        }

        /// <summary>
        /// Gets all monitors/screens as a list.
        /// </summary>
        /// <returns>List&lt;WpfScreen&gt;.</returns>
        public static List<WpfScreen> GetAllScreens(Window? window = null)
        {
            return AllScreens(window).ToList();
        }

        /// <summary>
        /// Gets monitor/screen from a specific window.
        /// </summary>
        /// <returns>WpfScreen.</returns>
        public static WpfScreen GetScreenFrom(Window window)
        {
            var windowInteropHelper = new WindowInteropHelper(window);
            // Uses the native window handle, so the result reflects the monitor Windows assigns to
            // that window.
            var screen = WinForms.Screen.FromHandle(windowInteropHelper.Handle);
            var screens = WinForms.Screen.AllScreens;

            var displayIndex = 1;
            // Same numbering as AllScreens: primary is 1, and the others count from 2 in system
            // order.
            if(!screen.Primary)
            {
                displayIndex = 2;
                foreach (var s in screens.Where(s => !s.Primary))
                {
                    if(s.Equals(screen))
                        break;
                    displayIndex++;
                }
            }
            return new WpfScreen(screen, displayIndex);
        }

        /// <summary>
        /// Gets monitor/screen from specific point (i.e. window location => <c>System.Windows.Point p = new System.Windows.Point(window.Left, window.Top)</c>).
        /// </summary>
        /// <param name="point">The window position/location.</param>
        /// <returns></returns>
        public static WpfScreen GetScreenFrom(System.Windows.Point point)
        {
            // WPF coordinates are matched against each screen's device-independent bounds; when no
            // screen contains the point, they are rounded and passed to Screen.FromPoint.
            int x = (int)Math.Round(point.X);
            int y = (int)Math.Round(point.Y);

            var screen = WinForms.Screen.AllScreens.FirstOrDefault(s => new WpfScreen(s).DeviceBounds.Contains(point))
                ?? WinForms.Screen.FromPoint(new System.Drawing.Point(x, y));
            var screens = WinForms.Screen.AllScreens;
            var displayIndex = 1;
            if (!screen.Primary)
            {
                displayIndex = 2;
                foreach (var s in screens.Where(s => !s.Primary))
                {
                    if (s.Equals(screen))
                        break;
                    displayIndex++;
                }
            }
            return new WpfScreen(screen, displayIndex);
        }

        public static WpfScreen FromScreen(WinForms.Screen screen)
        {
            var screens = WinForms.Screen.AllScreens;

            var displayIndex = 1;
            // Same numbering rule as AllScreens. A screen that is missing from AllScreens gets 2
            // plus the count of non-primary screens.
            if (!screen.Primary)
            {
                displayIndex = 2;
                foreach (var s in screens.Where(s => !s.Primary))
                {
                    if (s.Equals(screen))
                        break;
                    displayIndex++;
                }
            }
            return new WpfScreen(screen, displayIndex);
        }

        #endregion    |   |Static|
    }
}
