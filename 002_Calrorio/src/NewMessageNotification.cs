/*
 * Balloon content for a new message. A click restores the main window, closes the balloon and runs
 * one action, chosen in priority order: a custom click action, playing an attached package,
 * handing an attached push notification to the lobby, or opening the lobby or folders view based
 * on the message text. Hovering restarts the balloon's close timer unless closing has already
 * begun. The close image and the close button close the balloon at once.
 */
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calrorio;

namespace Calrorio
{
    public partial class NewMessageNotification : UserControl
    {
        /// <summary>
        /// Set when the balloon starts closing, and from then on hovering no longer restarts its
        /// close timer.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// NotificationClicked checks OnClickAction first, then this package item, then the push
        /// notification. The first non-null one decides what a click does, and the others are
        /// ignored.
        /// </summary>
        public SSPackageListItem _packageListItem;
        public TelmeToPushNotification _pushNotification;
        public Action OnClickAction;

        public NewMessageNotification()
        {
            InitializeComponent();
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.isClosing = true;
        }

        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbar.CloseBalloon();
            e.Handled = true;
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.isClosing)
                return;

            var taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbar.ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // Closes the hosting popup once the fade-out animation finishes.
            var popup = (System.Windows.Controls.Primitives.Popup)this.Parent;
            if (popup != null)
                popup.IsOpen = false;
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NotificationClicked();
        }

        private void NotificationClicked()
        {
            // The main window is brought up before the balloon closes and before the chosen action
            // runs.
            App.MainAppWindow.Max();

            TaskbarIcon taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbar != null)
                taskbar.CloseBalloon();

            if (this.OnClickAction != null)
            {
                this.OnClickAction();
            }
            else if (this._packageListItem != null)
            {
                App.PlayPackage(this._packageListItem);
            }
            else if (this._pushNotification != null)
            {
                App.LobbyPage.PushNotificationClicked(this._pushNotification);
            }
            else
            {
                // With no action or payload set, the message text picks the view: exactly "New
                // chat messages!" opens the lobby, and any other text opens folders.
                if (txtMessage.Text == "New chat messages!")
                    App.MainAppWindow.RunCommand("lobby", null);
                else
                    App.MainAppWindow.RunCommand("folders", null);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            TaskbarIcon taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbar.CloseBalloon();
            e.Handled = true;
        }
    }
}
