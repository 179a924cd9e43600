/*
 * Shows a taskbar balloon that carries context set by its creator through the public fields and,
 * when clicked, sends the user to the matching part of the app. Closing goes through the parent
 * TaskbarIcon's CloseBalloon. Hovering restarts that icon's close timer unless closing has already
 * begun. When the fade-out finishes, the hosting Popup is shut. The fields must be filled in
 * before the user can click.
 */
using EmailLibrary;
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelmeTo;
using TelmeTo.ServiceReference;


namespace Calrorio
{
	/// <summary>
	/// Interaction logic for NewEmailNotification.xaml
	/// </summary>
	public partial class NewEmailNotification : UserControl
	{
		/// <summary>
		/// Set once closing starts, so that a later mouse-enter cannot restart the close timer and
		/// keep a closing balloon on screen.
		/// </summary>
		bool isClosing;

		/// <summary>
		/// Filled in by whoever creates the balloon. NotificationClicked checks them in a fixed
		/// order: account first, then package item, then push notification, and lastly the message
		/// text.
		/// </summary>
		public AccountViewModel _account;
		public EmailFolderViewModel _folderViewModel;
		public string _event;
		public SSPackageListItem _packageListItem;
		public TelmeToPushNotification _pushNotification;

		public NewEmailNotification()
		{
			InitializeComponent();
		}

		private void OnBalloonClosing(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			isClosing = true;
		}

		private void imgClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			TaskbarIcon.GetParentTaskbarIcon(this).CloseBalloon();
			e.Handled = true;
        }

        private void grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (isClosing) return;
			// Restarts the icon's auto-close countdown, so the balloon stays while the pointer is
			// over it.
			TaskbarIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
		}

		private void OnFadeOutCompleted(object sender, EventArgs e)
		{
			// The control sits directly inside a Popup. Closing that popup after the fade keeps an
			// invisible popup from staying open.
			System.Windows.Controls.Primitives.Popup pop = (System.Windows.Controls.Primitives.Popup)this.Parent;
			if (pop != null)
			{
				pop.IsOpen = false;
			}
		}

        private void grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

			NotificationClicked();
        }

		private void NotificationClicked()
        {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            // Null-checked here so a click still routes the user even when no parent icon is
            // found.
            if (tb != null) tb.CloseBalloon();

            // Any account makes this an email notification: the email window is restored or
            // opened, all context goes to the master page, and the remaining branches are skipped.
            if (_account != null)
            {
                if (App.EmailWindow != null) 
				{
                    // Restored from minimized before Show and Activate, so the window actually
                    // comes forward.
                    if (App.EmailWindow.WindowState == WindowState.Minimized) App.EmailWindow.WindowState = WindowState.Normal;
                    App.EmailWindow.Show();
                    App.EmailWindow.Activate();
                }
				else
				{
                    App.ShowEmailPage("email");
                }

                App.EmailMasterPage.NotificationEvent(_account, _folderViewModel, _event, _packageListItem);
                return;
            }

			App.MainAppWindow.Max();

			if (_packageListItem != null)
			{
                App.PlayPackage(_packageListItem);   
            }
			else if (_pushNotification != null)
			{
				App.LobbyPage.PushNotificationClicked(_pushNotification);

            } else if (this.txtMessage.Text == "New chat messages!") {

                App.MainAppWindow.RunCommand("lobby", null);
            }
			else
			{
                
				App.MainAppWindow.RunCommand("folders", null);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
			TaskbarIcon.GetParentTaskbarIcon(this).CloseBalloon();
            e.Handled = true;
        }
    }
}
