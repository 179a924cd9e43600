/*
 * Shows download progress for one package row. A one-second timer polls until DataContext is an
 * SSPackageListItem and App.IncomingManifest holds a package with the same ID. It then subscribes
 * to that package's percent and completion events and stops. The handlers queue UI work on the
 * control's dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Calrorio;

namespace TelmeTo
{
    /// <summary>
    /// Interaction logic for PackageListViewDownloading.xaml
    /// </summary>
    public partial class PackageListViewDownloading : UserControl
    {
        SSPackageListItem PackageListItem;
        SSPackage Package;
        DispatcherTimer Timer;

        public PackageListViewDownloading()
        {
            InitializeComponent();

            StartTimer();
        }

        private void StartTimer()
        {
            Timer = new DispatcherTimer();
            // Did use 100ms, moved project to 1s to check speed difference
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Tick += new EventHandler((sender, e) =>
            {
                // DataContext is read again on each tick, because it may be set after the
                // constructor runs.
                PackageListItem = DataContext as SSPackageListItem;  // just to be safe
                if (PackageListItem == null)
                    return;
                if (App.IncomingManifest == null)
                    return;
                // SingleOrDefault throws if more than one package shares the ID. No match keeps
                // the timer polling.
                Package = App.IncomingManifest.Packages.SingleOrDefault(p => p.ID == PackageListItem.ID);
                if (Package != null)
                {
                    Package.PercentChanged += Package_PercentChanged;
                    Package.PackageSyncComplete += Package_PackageSyncComplete;
                    // Stopping here ensures the handlers are attached once per package.
                    Timer.Stop();
                }
            }
            );
            Timer.Start();
        }

        private void Package_PackageSyncComplete(SSPackage package)
        {
            // Update the Downloads page
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Refreshes the folder page's package list at background priority once the sync
                // completes.
                App.FoldersPage.InFolderPage.UpdatePackageList(true);
            }));
        }

        private void Package_PercentChanged(float percent)
        {
            Action action = () =>
            {
                PercentCompleteProgressBar.Value = percent;
                // "P0" multiplies by 100 and shows no decimals, so 0.42 displays as about "42 %",
                // depending on culture.
                PercentCompleteProgressBarText.Text = percent.ToString("P0");
            };

            // The update is queued on the control's dispatcher, so the progress controls are
            // touched from their own thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }
    }
}
