/*
 * Keeps at most one status window, owned by the main application window, that shows a caption, a
 * fading status line and an optional action button. Each public entry point is static and posts
 * its work to a dispatcher at Normal priority, so callers need not be on the UI thread, and posted
 * blocks run in the order they were posted. _instance is shared by all of them and is cleared both
 * by the window's Closed handler and by Hide. _pendingAction holds the callback the action button
 * runs once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class CallStatusOverlay : Window
    {
        /// <summary>
        /// The one live overlay, or null; queued blocks check it again because the window can close
        /// between posting and running.
        /// </summary>
        private static CallStatusOverlay _instance = null;
        /// <summary>
        /// Callback for ActionButton; the plain Update clears it and a click consumes it, so a
        /// stale action cannot fire under a newer caption.
        /// </summary>
        private static Action _pendingAction = null;

        public CallStatusOverlay()
        {
            InitializeComponent();
        }
        
        public static void Show(string caption, string status)
        {
            // A visible overlay is reused, with the caption switched at once while the status
            // fades; otherwise a new owned window is built.
            App.MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_instance != null && _instance.IsVisible)
                {
                    AnimateStatusText(_instance, status);
                    _instance.txtCaption.Text = caption;
                }
                else
                {
                    _instance = new CallStatusOverlay();
                    _instance.txtCaption.Text = caption;
                    _instance.txtStatus.Text = status;
                    _instance.Owner = App.MainAppWindow;
                    // Clears the shared reference when the window closes by any route, including
                    // the user closing it, so the next Show builds a new one.
                    _instance.Closed += (s, e) => { _instance = null; };
                    _instance.Show();
                }
            }));
        }
        
        public static void UpdateStatus(string status)
        {
            // Does nothing when no overlay exists; unlike Update it never creates one.
            if (_instance == null) return;
            _instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_instance == null || !_instance.IsVisible) return;
                AnimateStatusText(_instance, status);
            }));
        }

        public static void Update(string caption, string status)
        {
            // With no overlay this falls back to Show, so Update also works as the first call.
            if (_instance == null)
            {
                Show(caption, status);
                return;
            }
            _instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_instance == null || !_instance.IsVisible)
                {
                    Show(caption, status);
                    return;
                }
                _instance.txtCaption.Text = caption;
                AnimateStatusText(_instance, status);
                // Dropping the callback and hiding the button means a status without an action
                // never leaves an earlier action clickable.
                _pendingAction = null;
                _instance.ActionButton.Visibility = Visibility.Hidden;
            }));
        }

        public static void Update(string caption, string status, string actionLabel, Action action)
        {
            // Stored in the queued work, so it comes after any earlier queued update and is set
            // when the button appears.
            if (_instance == null)
            {
                Show(caption, status);
                // Show posted its creation to this same dispatcher at the same priority, so this
                // block runs after it and finds the new window.
                App.MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _pendingAction = action;
                    if (_instance != null)
                    {
                        _instance.ActionButton.Content = actionLabel;
                        _instance.ActionButton.Visibility = Visibility.Visible;
                    }
                }));
                return;
            }
            _instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _pendingAction = action;
                if (_instance == null || !_instance.IsVisible)
                {
                    Show(caption, status);
                    if (_instance != null)
                    {
                        _instance.ActionButton.Content = actionLabel;
                        _instance.ActionButton.Visibility = Visibility.Visible;
                    }
                    return;
                }
                _instance.txtCaption.Text = caption;
                AnimateStatusText(_instance, status);
                _instance.ActionButton.Content = actionLabel;
                _instance.ActionButton.Visibility = Visibility.Visible;
            }));
        }
        
        public static void Hide()
        {
            if (_instance == null) return;
            // Exceptions from Close are swallowed and the reference is cleared either way, so a
            // later Show always starts a new window.
            _instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (_instance != null && _instance.IsVisible)
                        _instance.Close();
                }
                catch { }
                _instance = null;
            }));
        }
        
        public static void ShowThenHide(string caption, string status, int delaySeconds = 2)
        {
            Update(caption, status);
            // The timer runs on the calling thread's dispatcher and fires once because it stops
            // itself; with the default of 2 it hides after two seconds, acting on whichever
            // overlay is current then.
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(delaySeconds);
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Hide();
            };
            timer.Start();
        }
        
        private static void AnimateStatusText(CallStatusOverlay overlay, string newText)
        {
            // Fades out over 150 ms, swaps the text only if the overlay is still visible, then
            // fades in over 150 ms, so a status change takes about 300 ms.
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(150));
            fadeOut.Completed += (s, e) =>
            {
                if (overlay == null || !overlay.IsVisible) return;
                overlay.txtStatus.Text = newText;
                var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150));
                overlay.txtStatus.BeginAnimation(OpacityProperty, fadeIn);
            };
            overlay.txtStatus.BeginAnimation(OpacityProperty, fadeOut);
        }
        
        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            ActionButton.Visibility = Visibility.Hidden;
            // The callback is taken and cleared before it runs, so it cannot run twice, and the
            // callback can set a new pending action without having it wiped afterwards.
            var action = _pendingAction;
            _pendingAction = null;
            action?.Invoke();
        }
        
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancels the active call first, then closes the overlay.
            ChatRoomPage.CancelActiveCall();
            Hide();
        }
    }
}
