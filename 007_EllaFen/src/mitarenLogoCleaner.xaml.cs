using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for mitarenLogoCleaner.xaml
    /// </summary>
    public partial class mitarenLogoCleaner : UserControl
    {
        /// <summary>
        /// Reduced logo keeping only three of the paths; it has no behaviour of its own.
        /// </summary>
        public mitarenLogoCleaner()
        {
            InitializeComponent();
        }


    }


}
