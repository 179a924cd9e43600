/*
 * A loading animation control whose code only loads its markup.
 */
using System.Windows.Controls;

namespace LoadingControl.Control
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
