/*
 * Sends the user to an update download when the update button is clicked, then closes the
 * application. Store-packaged installs go to the store listing; others go to the beta site with
 * query parameters identifying the install.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for UpdatePage.xaml
    /// </summary>
    public partial class UpdatePage : Page
    {

        private const string StoreDownloadURL = "https://www.microsoft.com/store/apps/YOUR_STORE_PRODUCT_ID";
        private const string BetaDownloadURL = "https://updates.example/beta";

        public UpdatePage()
        {
            InitializeComponent();
        }

        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string downloadUrl;
                
                if (App.IsRunningAsUwp())
                {
                    // Store apps (including UWP Stable) should update through the Store
                    downloadUrl = StoreDownloadURL;
                }
                else
                {
                    // Beta users update through the beta website
                    downloadUrl = BetaDownloadURL;
                    // The query carries the current tick count as text with each 7 replaced by a
                    // dash, followed by the installation ID and build number.
                    downloadUrl += "?tid=" + DateTime.Now.Ticks.ToString().Replace("7", "-");
                    downloadUrl += "&iid=" + App.InstallationID;
                    downloadUrl += "&buildnumber=" + App.BuildNumber.ToString();
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                // Shell execution lets the operating system open the URL in its default handler
                // instead of treating it as an executable path.
                psi.UseShellExecute = true;
                psi.FileName = downloadUrl;

                Process downloadNow = new Process();
                downloadNow.StartInfo = psi;
                downloadNow.Start();

                // The app closes only after the process starts; if anything before this throws,
                // the exception is logged and the app stays open.
                App.CloseApp(false);

            }
            catch (Exception Ex)
            {
                App.LogException(Ex, null);
            }
        }
    }
}
