/*
 * Shows the share buttons for a ComposePackagePage. Each button click builds a ShareOption from
 * that button and passes it to the page given at construction. Done asks that same page to close
 * the frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class ShareOptionsPage : Page
    {
        ComposePackagePage PackagePage;

        public ShareOptionsPage(ComposePackagePage page)
        {
            this.PackagePage = page;
            InitializeComponent();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            PackagePage.CloseShareOptionsFrame();
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            ShareOption shareOption = new ShareOption();
            Button shareButton = sender as Button;
            // A tagged button uses its Tag as the service name and loads "<tag>.jpg" (for example
            // "reddit" gives reddit.jpg). An untagged button falls back to its Content text and
            // the shared Avatar.jpg.
            string serviceName = shareButton.Tag?.ToString();
            if (string.IsNullOrEmpty(serviceName))
            {
                serviceName = shareButton.Content.ToString();
                shareOption.Avatar = App.GetImagePath("Avatar.jpg");
            }
            else
            {
                shareOption.Avatar = App.GetImagePath(serviceName + ".jpg");
            }
            shareOption.ServiceName = serviceName;
            PackagePage.AddShareOption(shareOption);
        }
    }
}
