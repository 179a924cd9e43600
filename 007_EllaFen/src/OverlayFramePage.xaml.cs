using System.Windows.Controls;
using System.Windows.Navigation;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for OverlayFramePage.xaml
    /// </summary>
    public partial class OverlayFramePage : Page
    {
        public OverlayFramePage( object content )
        {
            InitializeComponent();

            // Hide Navigation Bar for this Page.
            this.PageFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            // Content is passed straight to Navigate, so the frame can show either a page object
            // or a URI.
            this.PageFrame.Navigate( content );
        }

    }
}
