/*
 * Small window placed in the bottom-right corner of the screen. Both buttons hide it, and one
 * first calls Max on the main window. ShowWindow keeps the public Showing flag matched to its
 * visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for TrayWindow.xaml
    /// </summary>
    public partial class TrayWindow : Window
    {
        public bool Showing = false;

        public TrayWindow()
        {
            InitializeComponent();
            // Width and Height are read from the XAML, so this placement must follow
            // InitializeComponent.
            this.Left = App.ScreenWidth - this.Width;
            this.Top = App.ScreenHeight - this.Height;
        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.Max();
            this.ShowWindow(false);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWindow(false);
        }

        public void ShowWindow(bool bShow)
        {
            this.Showing = bShow;
            if (bShow)
            {
                this.Show();
                this.Topmost = true;
            }
            else
            {
                this.Hide();
            }
        }
    }
}
