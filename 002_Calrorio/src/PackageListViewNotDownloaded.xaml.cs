/*
 * Code-behind for a list entry that shows a short fading notice when a download is requested, and
 * previews a contact after a one-second hover on a contact button or at once on a click. The hover
 * handlers share MouseOverControl and MouseOverTimer: enter records the control and starts the
 * timer, tick stops it and passes the control's Contact data context to
 * ContactPreviewWindow.PreviewContact, and leave stops the timer and detaches the tick handler.
 * DownloadNowButton_Click shows SendingRequestPanel and dims Border, and a completion callback
 * collapses the panel when its fade ends.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewNotDownloaded.xaml
    /// </summary>
    public partial class PackageListViewNotDownloaded : UserControl
    {
        Control MouseOverControl;
        /// <summary>
        /// One timer per control instance; each mouse enter sets its interval to 1000 ms and starts
        /// it.
        /// </summary>
        DispatcherTimer MouseOverTimer = new DispatcherTimer();
        Contact MouseOverContact;
        public PackageListViewNotDownloaded()
        {
            InitializeComponent();
        }
        #region Mouse events



        //MOUSE EVENT FOR PROFILE
        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the tick handler directly so a click previews without waiting; the clicked
            // control becomes MouseOverControl first.
            MouseOverControl = sender as Control;
            MouseOverTimer_Tick(sender, e);
        }

        private void ContactButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseOverControl = sender as Control;
            MouseOverTimer.Tick += new EventHandler(MouseOverTimer_Tick);
            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            MouseOverTimer.Start();
        }

        /// <summary>
        /// Stopping first limits the preview to one per hover. A DataContext that is not a Contact
        /// reaches PreviewContact as null.
        /// </summary>
        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);
        }

        private void ContactButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverTimer.Tick -= new EventHandler(MouseOverTimer_Tick);
        }


        #endregion

        /// <summary>
        /// The notice fades from 1 to 0 over 3000 ms. Border stays at 0.40 opacity after the notice
        /// has gone, because only the panel is reset.
        /// </summary>
        private void DownloadNowButton_Click(object sender, RoutedEventArgs e)
        {
            SendingRequestPanel.Visibility = Visibility.Visible;
            this.Border.Opacity = 0.40;

            Duration duration = new Duration(TimeSpan.FromMilliseconds(3000));
            DoubleAnimation myDAOpacity = new DoubleAnimation(1, 0, duration);
            // The Completed handler is attached before the animation begins, so it runs when the
            // fade reaches 0. Collapsing the panel then takes it out of layout and hit testing.
            myDAOpacity.Completed += DAOpacity_Completed;
            SendingRequestPanel.BeginAnimation(Border.OpacityProperty, myDAOpacity);
        }

        private void DAOpacity_Completed(object sender, EventArgs e)
        {
            SendingRequestPanel.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Not implemented yet");
        }

        private void CancelDownloadButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
