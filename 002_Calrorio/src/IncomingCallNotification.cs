/*
 * Balloon content for an incoming call. It repeats a notification sound every three seconds from
 * the moment it loads until it is unloaded, accepted, declined or faded out. When a push
 * notification is attached, accepting tells the chat page the call was accepted, shows a joining
 * overlay, selects the caller in the lobby and switches to the lobby view. Declining sends a
 * CallDeclined push notification back to the caller through the service client. Both buttons stop
 * the ringing first and then close the parent taskbar balloon.
 */
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class IncomingCallNotification : UserControl
    {
        /// <summary>
        /// The notification that raised this call, whose sender fields identify the caller. When it
        /// is null, both buttons only stop the ringing and close the balloon.
        /// </summary>
        public TelmeToPushNotification PushNotification { get; set; }

        private System.Windows.Threading.DispatcherTimer _ringTimer;

        public IncomingCallNotification()
        {
            InitializeComponent();
            Loaded += (s, e) => StartRinging();
            Unloaded += (s, e) => StopRinging();
        }

        /// <summary>
        /// Plays the sound once right away, then the timer repeats it every 3 seconds, so ringing
        /// for 10 seconds plays at 0, 3, 6 and 9 seconds.
        /// </summary>
        private void StartRinging()
        {
            App.PlaySound("Notification");
            _ringTimer = new System.Windows.Threading.DispatcherTimer();
            _ringTimer.Interval = TimeSpan.FromSeconds(3);
            _ringTimer.Tick += (s, e) => App.PlaySound("Notification");
            _ringTimer.Start();
        }

        /// <summary>
        /// Does nothing when no timer is running, so the handlers below can each call it without
        /// checking first.
        /// </summary>
        private void StopRinging()
        {
            if (_ringTimer != null)
            {
                _ringTimer.Stop();
                _ringTimer = null;
            }
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            StopRinging();

            if (PushNotification != null)
            {
                // These two calls and the overlay run outside the try block, so only errors from
                // selecting the caller or switching views are ignored.
                ChatRoomPage.SendCallAcceptance(PushNotification.SenderUserID);
                ChatRoomPage.MarkCallAcceptedInChat(PushNotification.SenderUserID);

                CallStatusOverlay.Show("Joining Call", "Connecting...");

                try
                {
                    // The Contact is built from the notification's sender fields so the lobby can
                    // select the caller's list item.
                    Contact crCaller = new Contact
                    {
                        ID = PushNotification.SenderUserID,
                        Name = PushNotification.SenderName,
                        EmailAddress = PushNotification.SenderEmail
                    };

                    App.LobbyPage.SelectListItem(crCaller);
                    App.MainAppWindow.RunCommand("lobby", null);
                }
                catch { }
            }

            CloseBalloon();
            e.Handled = true;
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            StopRinging();

            if (PushNotification != null && !string.IsNullOrEmpty(PushNotification.SenderUserID))
            {
                try
                {
                    // The decline goes only to the caller, with the current user as sender. It
                    // carries a fresh id in N format (32 hex digits without hyphens) and its
                    // status is set to sending.
                    var pn = new TelmeToPushNotification
                    {
                        ID = Guid.NewGuid().ToString("N"),
                        SenderInstallationID = App.InstallationID,
                        SenderUserID = App.CurrentUserID,
                        SenderEmail = App.CurrentUser.EmailAddress,
                        SenderName = App.CurrentUser.Name,
                        RecipientUserID = new string[] { PushNotification.SenderUserID },
                        NotificationType = TelmeToPushNotification.NotificationTypeEnum.Meeting,
                        Subject = "CallDeclined",
                        DateCreated = DateTime.UtcNow,
                        Status = TelmeToPushNotification.StatusEnum.PushNotificationSending
                    };
                    // The returned task is not awaited, so only exceptions thrown while starting
                    // the send reach the logger below.
                    App.ServiceClient.SendPushNotificationAsync(pn);
                }
                catch (Exception ex)
                {
                    App.LogException(ex, "IncomingCallNotification.DeclineButton_Click");
                }
            }

            CloseBalloon();
            e.Handled = true;
        }

        /// <summary>
        /// Stops the ringing and closes the hosting popup once the fade-out finishes, when the
        /// parent is a Popup.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            StopRinging();
            var popup = this.Parent as System.Windows.Controls.Primitives.Popup;
            if (popup != null)
                popup.IsOpen = false;
        }

        private void CloseBalloon()
        {
            StopRinging();
            // Looks up the taskbar icon that shows this control as its balloon. Nothing is closed
            // when there is none.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            if (tb != null)
                tb.CloseBalloon();
        }
    }
}
