/*
 * Re-raises the inner ComboBox's SelectionChanged as this control's own event, passing the
 * original sender and arguments unchanged; with no subscribers nothing happens.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ChannelSubscriptionListFilterDropDown.xaml
    /// </summary>
    public partial class ChannelSubscriptionListFilterDropDown : UserControl
    {
        public delegate void SelectionChangedHandler(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedHandler SelectionChanged;

        public ChannelSubscriptionListFilterDropDown()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }
    }
}
