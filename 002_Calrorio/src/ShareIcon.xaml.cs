/*
 * Icon control whose code only loads the layout defined in its XAML.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class ShareIcon : UserControl
    {
        public ShareIcon()
        {
            InitializeComponent();
        }
    }
}
