/*
 * Code-behind for a package list item view. It only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Policy;

namespace TelmeTo
{
    /// <summary>
    /// Interaction logic for PackageListViewChannel.xaml
    /// </summary>
    public partial class PackageListViewChannel : UserControl
    {
        public PackageListViewChannel()
        {
            InitializeComponent();
        }

    }
}
