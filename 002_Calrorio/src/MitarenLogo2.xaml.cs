using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MitarenLogo2.xaml
    /// </summary>
    public partial class MitarenLogo2 : UserControl
    {
        /// <summary>
        /// All layout lives in the markup; this class only loads it.
        /// </summary>
        public MitarenLogo2()
        {
            InitializeComponent();

        }
    }
}
