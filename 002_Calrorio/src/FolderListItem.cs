/*
 * Code-behind for a package list item. One click handler sends the main window's frame to the
 * settings page. The other reads the clicked button's data context as a package entry and starts a
 * process on a viewing link built from that entry's owner and package IDs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelmeTo;
using DesktopBridge;
using Microsoft.Expression.Interactivity;
using Microsoft.Expression.Interactivity.Core;

namespace Calrorio
{
    public partial class FolderListItem : UserControl
    {
        public FolderListItem()
        {
            this.InitializeComponent();
        }

        private void btnArchiveSettings_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.FrameNavigate(App.SettingsPage, true);
        }

        private void btnViewOnline_Click(object sender, RoutedEventArgs e)
        {
            Button thisbutton = (Button)sender;
            // The cast throws if the button's DataContext is not an SSPackageListItem, so the
            // button must be bound to one.
            SSPackageListItem packageListItem = (SSPackageListItem)thisbutton.DataContext;

            // The IDs are appended as they stand, so owner 7 and package 42 give
            // "...view?ownerid=7&packageid=42".
            string dlink = "http://packages.example/view?ownerid=";
            dlink += packageListItem.OwnerID;
            dlink += "&packageid=";
            dlink += packageListItem.PackageID;
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(dlink);
            p.Start();
        }
    }
}
