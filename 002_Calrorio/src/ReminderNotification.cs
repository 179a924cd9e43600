/*
 * Reminder balloon content. A click brings up the main window and then closes the balloon, while
 * the close button only closes it. Hovering restarts the balloon's close timer until closing has
 * begun, and when the fade-out ends the hosting popup is closed.
 */
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    public partial class ReminderNotification : UserControl
    {
        /// <summary>
        /// Set by CloseBalloon, and once it is true, hovering no longer restarts the close timer.
        /// </summary>
        private bool isClosing = false;

        public ReminderNotification()
        {
            InitializeComponent();
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.isClosing)
                return;

            TaskbarIcon taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbar != null)
                taskbar.ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // Closes the hosting popup only when the parent is a Popup.
            if (this.Parent is System.Windows.Controls.Primitives.Popup popup)
                popup.IsOpen = false;
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any error while restoring the window is ignored, so the balloon still closes.
                App.MainAppWindow?.Max();
            }
            catch { }
            CloseBalloon();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseBalloon();
            e.Handled = true;
        }

        private void CloseBalloon()
        {
            // The flag is set before closing so a hover during the fade-out cannot restart the
            // timer.
            this.isClosing = true;
            TaskbarIcon taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbar != null)
                taskbar.CloseBalloon();
        }
    }
}
