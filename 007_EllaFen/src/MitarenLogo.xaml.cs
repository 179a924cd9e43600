using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MitarenLogo.xaml
    /// </summary>
    public partial class MitarenLogo : UserControl
    {
        /// <summary>
        /// Static logo with no code-behind logic; everything it shows is laid out in the XAML.
        /// </summary>
        public MitarenLogo()
        {
            InitializeComponent();
        }


    }


}
