/*
 * Provides an overlay control that hosts the package-compose flow in its frame, shown on demand
 * and hidden on any mouse press on the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public partial class ShareScreen : UserControl
    {
        
        
        public ShareScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call navigates to a new ComposePackagePage, passing this control to it, so earlier
        /// compose state is not reused.
        /// </summary>
        public void ShowShareScreen()
        {
            PageFrame.Navigate(new ComposePackagePage(this));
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
                LayoutRoot.Visibility = Visibility.Collapsed;
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Show(false);
        }
    }
}
