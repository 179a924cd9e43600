/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ReelCountdown
{
    public partial class ReelCountdownUsercontrol : UserControl
    {
        public ReelCountdownUsercontrol()
        {
            InitializeComponent();
        }
    }
}
