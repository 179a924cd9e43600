/*
 * ShowWaitScreen puts the given text in txtMessage and makes LayoutRoot visible. A mouse press on
 * the grid collapses it again, so any click dismisses the message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace EllaFen
{
    public partial class WaitScreen : UserControl
    {
        public WaitScreen()
        {
            InitializeComponent();
        }

        public void ShowWaitScreen(string s)
        {
            txtMessage.Text = s;
            Show(true);
        }

        private void Show(bool bShow)
        {
            if (bShow)
            {
                LayoutRoot.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed rather than Hidden, so the hidden panel takes no layout space.
                LayoutRoot.Visibility = Visibility.Collapsed;
            }
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Show(false);
        }
    }
}
