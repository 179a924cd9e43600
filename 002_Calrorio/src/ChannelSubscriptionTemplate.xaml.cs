/*
 * Handles a single channel item: when its image loads, it asks ChannelListPage to fill the image
 * for TelmeToChannel contexts. Its buttons pick a lower-cased action keyword and then subscribe,
 * open the channel page in moderate or info mode, or show a placeholder message. The keyword comes
 * from the button's Tag, falling back to its Content text when Tag is absent or empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

using System.Windows.Resources;

using TelmeTo;
using TelmeTo.ServiceReference;
using System.Windows.Threading;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using CastLib;





namespace Calrorio
{
    public partial class ChannelSubscriptionTemplate : System.Windows.Controls.UserControl
    {
    
       
        public ChannelSubscriptionTemplate()
        {
            InitializeComponent();

        }

        private void Image_Loaded(Object sender, RoutedEventArgs e)
        {
            Image myImage = sender as Image;

            if (myImage == null)
            {
                return;
            }

            // Only TelmeToChannel contexts get an image; SSChannel rows leave the Image empty.
            TelmeToChannel myChannel = myImage.DataContext as TelmeToChannel;

            if (myChannel == null)
            {
                return;
            }

            ChannelListPage.UpdateChannelImage(myChannel, myImage);

        }



        /// <summary>
        /// Every button in the template routes here, and the pressed one is painted yellow first.
        /// For example, a button with Tag 'Moderate' runs the moderate case, and a button with no
        /// Tag and content 'Info' runs the info case. Both open-page cases go through
        /// App.FoldersPage.ChannelListPage, with true selecting moderate mode.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.Background = Brushes.Yellow;

            string strAction = string.Empty;
            if (btn.Tag != null)
            {
                strAction = btn.Tag.ToString().ToLower();
            }

            string strText = btn.Content.ToString().ToLower();
            // The row's DataContext is taken as an SSChannel; for any other context, myChannel is
            // null and is passed on as null.
            SSChannel myChannel = btn.DataContext as SSChannel;

            string actionToRun = strAction;
            if (string.IsNullOrEmpty(actionToRun))
            {
                actionToRun = strText;
            }
            switch (actionToRun)
            {
                case "subscribe":

                    App.ChannelManager.SubscribeToChannel(myChannel);
                    break;

                case "unsubscribe":
                    MessageWindow.ShowMessageWindow("this functionality has been moved... ");
                    break;

                case "moderate":
                    App.FoldersPage.ChannelListPage.OpenChannelPage(myChannel, true);
                    break;

                case "info":
                    App.FoldersPage.ChannelListPage.OpenChannelPage(myChannel, false);

                    break;

                case "dismiss":
                    MessageBox.Show("here we need to set the channelFromServer flag so they won't see it anymore (unless searching)");
                    break;

                default:
                    MessageWindow.ShowMessageWindow(actionToRun, "not implemented yet");

                    break;
            }
        }

    }
}
