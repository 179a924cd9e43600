using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace ScreenRecorderLibrary
{
    public partial class ScreenSelectorWindow : Window
    {
        // Win32 constants
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;
        private const int VK_ESCAPE = 0x1B;
        
        // Win32 imports for window click-through
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
        
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);
        
        /// <summary>
        /// Check if Escape key is pressed globally (works when WPF window isn't focused)
        /// </summary>
        internal static bool IsEscapePressed()
        {
            // Once the overlay is click-through it cannot get keyboard focus, so PreviewKeyDown
            // stops firing. A caller has to poll this to catch Escape. Any interop failure counts
            // as "not pressed".
            try
            {
                // The high-order bit indicates if key is currently pressed
                return (GetAsyncKeyState(VK_ESCAPE) & 0x8000) != 0;
            }
            catch
            {
                return false;
            }
        }
        
        // Store the appropriate colors for each screen
        private static readonly SolidColorBrush[] ScreenColors = new SolidColorBrush[]
        {
            new SolidColorBrush(Color.FromArgb(100, 0, 100, 200)), // Blue
            new SolidColorBrush(Color.FromArgb(100, 0, 150, 100)), // Green
            new SolidColorBrush(Color.FromArgb(100, 150, 0, 150)), // Purple
            new SolidColorBrush(Color.FromArgb(100, 200, 100, 0)), // Orange
            new SolidColorBrush(Color.FromArgb(100, 200, 0, 100))  // Pink
        };

        /// <summary>
        /// This brush is kept so RestoreToSelectable can bring back the same tint the screen had at
        /// construction.
        /// </summary>
        private SolidColorBrush _selectableBackground;

        public System.Windows.Forms.Screen SelectedScreen { get; private set; }
        public bool IsSelected { get; private set; }

        public event EventHandler ScreenClicked;
        public event EventHandler SelectionCancelled;

        public ScreenSelectorWindow(System.Windows.Forms.Screen screen, int screenNumber)
        {
            InitializeComponent();
            
            // Set window to cover the screen's bounds
            Left = screen.Bounds.Left;
            Top = screen.Bounds.Top;
            Width = screen.Bounds.Width;
            Height = screen.Bounds.Height;
            
            // Set screen number
            txtScreenNumber.Text = screenNumber.ToString();
            
            // Get the color for this screen (cycle through available colors)
            _selectableBackground = ScreenColors[(screenNumber - 1) % ScreenColors.Length];
            
            // Apply background color
            mainGrid.Background = _selectableBackground;
            
            SelectedScreen = screen;
            IsSelected = false;
            
            // Handle keyboard events to cancel selection
            PreviewKeyDown += ScreenSelectorWindow_PreviewKeyDown;
            
            // Focus the window so it can receive key events
            Loaded += (s, e) => mainGrid.Focus();
        }

        private void ScreenSelectorWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Cancelling does not change IsSelected. Listeners tell cancel from select by
                // which event fires.
                SelectionCancelled?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse button selects the screen. Only the grid raises this, and it stops
            // receiving clicks once the window is click-through.
            IsSelected = true;
            ScreenClicked?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Set this window to non-selectable mode - dims it and makes it click-through
        /// </summary>
        public void SetAsNonSelected()
        {
            // Use a semi-transparent black background
            var nonSelectableBrush = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            mainGrid.Background = nonSelectableBrush;
            txtScreenNumber.Visibility = Visibility.Hidden;
            txtInstructions.Visibility = Visibility.Hidden;
            // The cursor goes back to the arrow because the window no longer accepts clicks.
            // SetAsSelected leaves the Hand cursor set, but the cursor will not show over a
            // click-through window anyway.
            Cursor = System.Windows.Input.Cursors.Arrow;
            
            // Make the window click-through so it doesn't block recording
            MakeWindowClickThrough();
        }
        
        /// <summary>
        /// Set this window as the selected one - highlight it
        /// </summary>
        public void SetAsSelected()
        {
            // Slightly lighter background to indicate selection
            var selectedBrush = new SolidColorBrush(Color.FromArgb(30, 0, 0, 0));
            mainGrid.Background = selectedBrush;
            txtScreenNumber.Visibility = Visibility.Hidden;
            txtInstructions.Visibility = Visibility.Hidden;
            
            // Make click-through
            MakeWindowClickThrough();
        }
        
        /// <summary>
        /// Make the window click-through so it doesn't interfere with recording
        /// </summary>
        private void MakeWindowClickThrough()
        {
            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                // The handle stays zero until the window has been shown. Calling this earlier
                // changes nothing, and the overlay then keeps catching clicks.
                if (hwnd == IntPtr.Zero) return;
                
                int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // Adding WS_EX_TRANSPARENT with WS_EX_LAYERED makes mouse input fall through to
                // whatever window lies below. The existing bits are OR-ed in so the styles WPF set
                // are kept.
                SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT | WS_EX_LAYERED);
            }
            catch
            {
                // Ignore if we can't set extended style
            }
        }
        
        /// <summary>
        /// Restore window to selectable state
        /// </summary>
        public void RestoreToSelectable()
        {
            // Remove click-through
            RestoreClickable();
            
            mainGrid.Background = _selectableBackground;
            txtScreenNumber.Visibility = Visibility.Visible;
            txtInstructions.Visibility = Visibility.Visible;
            Cursor = System.Windows.Input.Cursors.Hand;
            // The click-through bit is cleared before the visuals and IsSelected are reset, so the
            // window is ready to take a click again for another pick.
            IsSelected = false;
        }
        
        private void RestoreClickable()
        {
            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                if (hwnd == IntPtr.Zero) return;
                
                int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // Only WS_EX_TRANSPARENT is cleared; WS_EX_LAYERED stays set. With
                // AllowsTransparency="True", WPF already draws this window as layered, so leaving
                // that bit keeps the transparent rendering intact.
                SetWindowLong(hwnd, GWL_EXSTYLE, exStyle & ~WS_EX_TRANSPARENT);
            }
            catch
            {
                // Ignore if we can't set extended style
            }
        }
    }
}
