/*
 * Code-behind for a page whose only behaviour is relaying its button click to whoever subscribed
 * to ButtonClicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for SubscribeToChannelPage.xaml
    /// </summary>
    public partial class SubscribeToChannelPage : Page
    {
        #region Event Handling
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;
        #endregion

        public SubscribeToChannelPage()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Passes the original sender and event args on unchanged; nothing happens when no handler
        /// is attached.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, e);
            }
        }
    }
}
