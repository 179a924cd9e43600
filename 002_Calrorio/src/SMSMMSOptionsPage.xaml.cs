/*
 * Page hosted in a compose page's share-options frame; its Done button asks the owning page,
 * passed to the constructor, to close that frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class SMSMMSOptionsPage : Page
    {
        ComposePackagePage PackagePage;

        public SMSMMSOptionsPage(ComposePackagePage page)
        {
            this.PackagePage = page;
            this.InitializeComponent();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            PackagePage.CloseShareOptionsFrame();
        }
    }
}
