/*
 * Turns title-bar button clicks, WindowState values and snap-layout choices into changes on an
 * attached Window. Button clicks and the public SetState both reach the private string SetState,
 * which raises StateChange so a handler can cancel the window action. It then swaps the max/normal
 * buttons and maximizes, minimizes, restores or closes WindowToSetStateOn. Before maximizing or
 * snapping, the window's normal bounds are saved in its Tag as an anonymous object, and
 * RestoreWindow reads them back through dynamic and clears the Tag. Hovering the max button fades
 * in a snap popup whose options size the window to a half or third of the monitor under its
 * centre.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for WindowControlBox.xaml
    /// </summary>
    public partial class WindowControlBox : UserControl
    {
        /// <summary>
        /// Shows the snap popup only after the pointer has rested 300 ms on the max button; it is
        /// stopped on leave and on its first tick, so it fires at most once per hover.
        /// </summary>
        private DispatcherTimer _snapPopupTimer;
        /// <summary>
        /// This flag and the next are both checked by the delayed hide, which runs only when the
        /// pointer is over neither the max button nor the popup.
        /// </summary>
        private bool _isMouseOverMaxButton = false;
        private bool _isMouseOverSnapPopup = false;

        public WindowControlBox()
        {
            InitializeComponent();

            // Setup timer for snap popup delay
            _snapPopupTimer = new DispatcherTimer();
            _snapPopupTimer.Interval = TimeSpan.FromMilliseconds(300);
            _snapPopupTimer.Tick += SnapPopupTimer_Tick;
        }

        /// <summary>
        /// The handler gets the requested state string and may set bCancel to true to stop the
        /// window action; for "max" and "normal" the buttons are still swapped.
        /// </summary>
        public delegate void StateChangeHandler(string strState, ref bool bCancel);
        public event StateChangeHandler StateChange;

        /// <summary>
        /// Maps a WindowState onto the string path, so StateChange is raised here too; any other
        /// value throws.
        /// </summary>
        public void SetState(System.Windows.WindowState state)
        {
            switch (state)
            {
                case System.Windows.WindowState.Maximized:
                    SetState("max");
                    break;
                case System.Windows.WindowState.Minimized:
                    SetState("min");
                    break;
                case System.Windows.WindowState.Normal:
                    SetState("normal");
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Buttons without a Tag do nothing; the Tag text is the state name, such as "min" or
            // "close".
            if (button.Tag == null) return;

            var strState = button.Tag.ToString();
            SetState(strState);
        }

        private System.Windows.Window m_WindowToSetStateOn;

        /// <summary>
        /// Assigning a non-null window syncs to its current state right away: Maximized reruns
        /// MaximizeOnCurrentScreen, Normal runs RestoreWindow, Minimized sets Minimized again.
        /// </summary>
        public System.Windows.Window WindowToSetStateOn
        {
            get
            {
                return m_WindowToSetStateOn;
            }
            set
            {
                m_WindowToSetStateOn = value;
                if (value != null)
                    SetState(WindowToSetStateOn.WindowState);
            }
        }

        private void SetState(string strState)
        {
            bool bCancel = false;
            // Raised before any change, so a handler still sees the window and buttons in their
            // old state.
            if (StateChange != null) StateChange(strState, ref bCancel);

            switch (strState)
            {
                case "max":
                    this.btnNormal.Visibility = System.Windows.Visibility.Visible;
                    this.btnMax.Visibility = System.Windows.Visibility.Collapsed;
                    // The swap above happens even when cancelled, so the buttons show the
                    // requested state.
                    if (bCancel) break; // Probably because the parent is managing it in another way

                    if (WindowToSetStateOn != null)
                        MaximizeOnCurrentScreen(WindowToSetStateOn);
                    break;

                case "min":
                    // Minimizing leaves the buttons alone, so they keep showing the state from
                    // before.
                    if (bCancel) break;

                    if (WindowToSetStateOn != null)
                        WindowToSetStateOn.WindowState = System.Windows.WindowState.Minimized;
                    break;

                // "windowed" and "normal" are the same request.
                case "windowed":
                case "normal":
                    this.btnNormal.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnMax.Visibility = System.Windows.Visibility.Visible;
                    if (bCancel) break; // Parent is managing it

                    if (WindowToSetStateOn != null)
                        RestoreWindow(WindowToSetStateOn);
                    break;

                case "close":
                    if (bCancel) break; // Parent is managing it

                    if (WindowToSetStateOn != null)
                        WindowToSetStateOn.Close();
                    break;

                // Unknown strings throw, but only after StateChange has been raised with them.
                default:
                    throw new NotImplementedException();
            }
        }

        private void MaximizeOnCurrentScreen(System.Windows.Window window)
        {
            try
            {
                // Bounds are saved only from the normal state and only if the Tag is empty or "0",
                // so a snap's saved bounds survive a following maximize and restore goes back to
                // the pre-snap size.
                if (window.WindowState == System.Windows.WindowState.Normal)
                {
                    if (window.Tag == null || window.Tag.ToString() == "0")
                    {
                        window.Tag = new
                        {
                            Left = window.Left,
                            Top = window.Top,
                            Width = window.Width,
                            Height = window.Height
                        };
                    }
                }

                var windowHandle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                // Measured from the current bounds, before the state changes below.
                var workingArea = GetWorkingAreaAtCenter(window);

                // The window is made normal and moved onto the target working area first, so
                // setting Maximized afterwards maximizes it on that monitor.
                window.WindowState = System.Windows.WindowState.Normal;
                window.Left = workingArea.Left;
                window.Top = workingArea.Top;
                window.Width = workingArea.Width;
                window.Height = workingArea.Height;
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            catch (Exception)
            {
                // If any step fails, for example when the window has no presentation source yet
                // and the lookup throws, a plain maximize is done instead.
                window.WindowState = System.Windows.WindowState.Maximized;
            }
        }


        /// <summary>
        /// The working area of the monitor under the window's centre, in device-independent
        /// units. The centre is turned into physical pixels for Screen, and the pixel working area
        /// back into device-independent units for the window.
        /// </summary>
        private static Rect GetWorkingAreaAtCenter(System.Windows.Window window)
        {
            // The window's own scaling is used both ways. At 150%, a centre of (800, 450) becomes
            // pixel (1200, 675), and a 2560 by 1400 pixel working area maps back to about 1706.7
            // by 933.3 units.
            var target = PresentationSource.FromVisual(window).CompositionTarget;
            var center = target.TransformToDevice.Transform(new System.Windows.Point(window.Left + window.Width / 2, window.Top + window.Height / 2));
            // The centre is truncated to whole pixels, as System.Drawing.Point holds integers.
            var pixelArea = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)center.X, (int)center.Y)).WorkingArea;
            var fromDevice = target.TransformFromDevice;
            return new Rect(fromDevice.Transform(new System.Windows.Point(pixelArea.Left, pixelArea.Top)), fromDevice.Transform(new System.Windows.Point(pixelArea.Right, pixelArea.Bottom)));
        }

        private void RestoreWindow(System.Windows.Window window)
        {
            try
            {
                // The state is set before the bounds so the saved bounds apply to the normal
                // window. A Tag without these members, such as the string "0", makes the dynamic
                // reads throw, and the catch leaves the window normal at its current bounds.
                window.WindowState = System.Windows.WindowState.Normal;

                if (window.Tag != null)
                {
                    dynamic savedState = window.Tag;
                    if (savedState != null)
                    {
                        window.Left = savedState.Left;
                        window.Top = savedState.Top;
                        window.Width = savedState.Width;
                        window.Height = savedState.Height;

                        // Cleared so the next maximize saves fresh bounds.
                        window.Tag = null;
                    }
                }
            }
            catch (Exception)
            {
                window.WindowState = System.Windows.WindowState.Normal;
            }
        }

        // Event handlers for snap layout functionality
        private void btnMax_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOverMaxButton = true;
            // Re-entering restarts the 300 ms wait from zero.
            _snapPopupTimer.Start();
        }

        private void btnMax_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOverMaxButton = false;
            // The delayed check runs on a thread-pool continuation, so Dispatcher.Invoke brings it
            // back to the UI thread to read the flags and animate. The 100 ms wait lets the
            // pointer reach the popup first.
            _snapPopupTimer.Stop();

            // Small delay to allow mouse to move to popup
            Task.Delay(100).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isMouseOverMaxButton && !_isMouseOverSnapPopup)
                    {
                        HideSnapPopup();
                    }
                });
            });
        }

        private void SnapPopupTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer is one-shot; if the pointer left during the wait, nothing
            // is shown.
            _snapPopupTimer.Stop();
            if (_isMouseOverMaxButton)
            {
                ShowSnapPopup();
            }
        }

        private void ShowSnapPopup()
        {
            // The popup is shown and hidden by opacity and hit-testing, not visibility;
            // hit-testing is turned off only when the fade-out completes.
            SnapLayoutPopup.IsHitTestVisible = true;
            var animation = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150));
            SnapLayoutPopup.BeginAnimation(OpacityProperty, animation);

            // Add mouse enter/leave events to popup
            SnapLayoutPopup.MouseEnter += SnapLayoutPopup_MouseEnter;
            // These subscriptions are removed again in HideSnapPopup.
            SnapLayoutPopup.MouseLeave += SnapLayoutPopup_MouseLeave;
        }

        private void HideSnapPopup()
        {
            // With no start value, the fade runs from the current opacity, so a popup hidden
            // mid-fade-in does not jump.
            var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
            animation.Completed += (s, e) => SnapLayoutPopup.IsHitTestVisible = false;
            SnapLayoutPopup.BeginAnimation(OpacityProperty, animation);

            // Remove mouse events
            SnapLayoutPopup.MouseEnter -= SnapLayoutPopup_MouseEnter;
            SnapLayoutPopup.MouseLeave -= SnapLayoutPopup_MouseLeave;
        }

        private void SnapLayoutPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOverSnapPopup = true;
        }

        private void SnapLayoutPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Mirrors the button's leave: the popup hides after 100 ms unless the pointer has
            // reached the max button again.
            _isMouseOverSnapPopup = false;

            // Small delay to allow mouse to move back to button
            Task.Delay(100).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isMouseOverMaxButton && !_isMouseOverSnapPopup)
                    {
                        HideSnapPopup();
                    }
                });
            });
        }

        private void SnapOption_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                // Hover lightens the option to grey 80; MouseLeave sets it to grey 64.
                border.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 80, 80));
            }
        }

        private void SnapOption_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                border.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64));
            }
        }

        private void SnapOption_Click(object sender, MouseButtonEventArgs e)
        {
            // Options without a string Tag are ignored; the popup is hidden before the window
            // moves.
            if (sender is Border border && border.Tag is string snapType)
            {
                HideSnapPopup();
                SnapWindow(snapType);
            }
        }

        private void SnapWindow(string snapType)
        {
            // Snapping raises no StateChange and does not swap the buttons, not even for
            // fullscreen.
            if (WindowToSetStateOn == null) return;

            try
            {
                var window = WindowToSetStateOn;
                // Taken before the state change, so a maximized window snaps within the monitor it
                // is maximized on.
                var workingArea = GetWorkingAreaAtCenter(window);

                // Store normal state before snapping
                if (window.WindowState == System.Windows.WindowState.Normal)
                {
                    // Unlike MaximizeOnCurrentScreen, this overwrites any saved bounds, so
                    // snapping twice and then restoring returns to the first snap's layout.
                    window.Tag = new
                    {
                        Left = window.Left,
                        Top = window.Top,
                        Width = window.Width,
                        Height = window.Height
                    };
                }

                // Forces the normal state so the bounds set below take effect.
                window.WindowState = System.Windows.WindowState.Normal;

                // Matching ignores case; an unknown type leaves the window normal and unresized.
                switch (snapType.ToLower())
                {
                    case "fullscreen":
                        // The Tag already holds the bounds saved above, so MaximizeOnCurrentScreen
                        // keeps them.
                        MaximizeOnCurrentScreen(window);
                        break;

                    case "lefthalf":
                        window.Left = workingArea.Left;
                        window.Top = workingArea.Top;
                        // The working area is in device-independent units, so halves and thirds
                        // may be fractional.
                        window.Width = workingArea.Width / 2;
                        window.Height = workingArea.Height;
                        break;

                    case "righthalf":
                        // For a working area at Left 0 and 1706.7 wide, the right half starts at
                        // 853.3 and is 853.3 wide.
                        window.Left = workingArea.Left + (workingArea.Width / 2);
                        window.Top = workingArea.Top;
                        window.Width = workingArea.Width / 2;
                        window.Height = workingArea.Height;
                        break;

                    case "leftthird":
                        window.Left = workingArea.Left;
                        window.Top = workingArea.Top;
                        window.Width = workingArea.Width / 3;
                        window.Height = workingArea.Height;
                        break;

                    case "centerthird":
                        window.Left = workingArea.Left + (workingArea.Width / 3);
                        window.Top = workingArea.Top;
                        window.Width = workingArea.Width / 3;
                        window.Height = workingArea.Height;
                        break;

                    case "rightthird":
                        // Multiplying before dividing gives 1280 for a 1920-wide area at Left 0,
                        // leaving the last 640 for this third.
                        window.Left = workingArea.Left + (workingArea.Width * 2 / 3);
                        window.Top = workingArea.Top;
                        window.Width = workingArea.Width / 3;
                        window.Height = workingArea.Height;
                        break;
                }
            }
            catch (Exception)
            {
                // Snapping is best effort; errors are ignored
            }
        }

    }
}
