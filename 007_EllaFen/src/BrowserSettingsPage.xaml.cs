using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserSettingsPage.xaml
    /// </summary>
    public partial class BrowserSettingsPage : Page
    {
        /// <summary>
        /// Holds no settings logic; the page is an empty grid.
        /// </summary>
        public BrowserSettingsPage()
        {
            InitializeComponent();
        }
    }
}
