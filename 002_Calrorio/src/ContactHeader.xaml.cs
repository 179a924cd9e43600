/*
 * Code-behind for the ContactHeader user control; it only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Calrorio
{
    public partial class ContactHeader : UserControl
    {
        public ContactHeader()
        {
            InitializeComponent();
        }
    }
}
