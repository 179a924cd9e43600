/*
 * Code-behind for the local package list item view. It only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace TelmeTo
{
    /// <summary>
    /// Interaction logic for PackageListViewChannelLocal.xaml
    /// </summary>
    public partial class PackageListViewChannelLocal : UserControl
    {
        public PackageListViewChannelLocal()
        {
            InitializeComponent();
        }

    }
}
