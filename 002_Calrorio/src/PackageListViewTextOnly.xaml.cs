/*
 * Code-behind for a text-only package list view; it only loads its XAML content and has no
 * handlers or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewTextOnly.xaml
    /// </summary>
    public partial class PackageListViewTextOnly : System.Windows.Controls.UserControl
    {
        public PackageListViewTextOnly()
        {
            InitializeComponent();
        }
    }
}
