using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for LightHouseSquare.xaml
    /// </summary>
    public partial class LightHouseSquare : UserControl
    {
        public LightHouseSquare()
        {
            // Builds the XAML tree, which creates the lighthousecontrol content host.
            InitializeComponent();
        }
    }
}
