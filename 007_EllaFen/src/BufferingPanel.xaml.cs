/*
 * A user control that hides itself when clicked anywhere on it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BufferingPanel.xaml
    /// </summary>
    public partial class BufferingPanel : UserControl
    {
        public BufferingPanel()
        {
            InitializeComponent();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapsed rather than Hidden, so the panel gives up its layout space; other code
            // must set it Visible again.
            Visibility = Visibility.Collapsed;
        }
    }
}
