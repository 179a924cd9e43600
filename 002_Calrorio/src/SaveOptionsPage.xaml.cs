/*
 * A page shown inside a compose-package page; its Done button asks that page to close the
 * share-options frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class SaveOptionsPage : Page
    {
        ComposePackagePage PackagePage;

        public SaveOptionsPage(ComposePackagePage page)
        {
            this.PackagePage = page;

            this.InitializeComponent();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            this.PackagePage.CloseShareOptionsFrame();

        }
    }
}
