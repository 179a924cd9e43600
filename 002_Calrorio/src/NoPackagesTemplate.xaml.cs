/*
 * An empty-state panel for the package list that picks its message from the unread-only checkbox
 * when it is built. Its button runs the "local" command.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class NoPackagesTemplate : UserControl
    {
        public NoPackagesTemplate()
        {
            InitializeComponent();

            // IsChecked is a nullable bool, so a null state counts as unchecked here. The panel
            // choice is made only once, so later checkbox changes don't switch it.
            if (App.FoldersPage.InFolderPage.chkUnreadOnly.IsChecked == true)
            {
                NoNewXeksMessagePanel.Visibility = Visibility.Visible;
                SearchCriteriaMessagePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                NoNewXeksMessagePanel.Visibility = Visibility.Collapsed;
                SearchCriteriaMessagePanel.Visibility = Visibility.Visible;
            }
        }

        private void btnLocalPackages_Click(object sender, RoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.RunCommand("local");
        }
    }
}
