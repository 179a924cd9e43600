/*
 * A toolbar whose buttons share one click handler. That handler passes each click on to
 * ButtonClicked listeners, with the clicked button as sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for PackageToolBar.xaml
    /// </summary>
    public partial class PackageToolBar : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        public PackageToolBar()
        {
            InitializeComponent();
        }

        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;

        /// <summary>
        /// When nothing is subscribed to ButtonClicked, the click is simply dropped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //  Pass the button click event on to the app.
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, e);
            }
        }

        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
