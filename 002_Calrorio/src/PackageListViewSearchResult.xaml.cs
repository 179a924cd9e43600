/*
 * Code-behind for a search-result list entry; its only logic is loading the XAML layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewSearchResult.xaml
    /// </summary>
    public partial class PackageListViewSearchResult : UserControl
    {
        public PackageListViewSearchResult()
        {
            InitializeComponent();
        }
    }
}
