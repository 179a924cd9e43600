/*
 * Shows the first-run page. The app counts as on its first run while no FirstRun.txt exists in the
 * Themes folder under the root application path, and accepting writes that file so later starts
 * skip the page. Accepting then navigates to the logon list if any user exists, or else to
 * new-user creation; declining closes the app.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class FirstRunPage : Page
    {
        public delegate void ButtonClickDelegate(string strCommand);
        static string FirstRunFile = App.GetRootApplicationPath() + "\\Themes\\" +"FirstRun.txt";

        public static bool IsFirstRun
        {
            get 
            {
                return !File.Exists(FirstRunFile);
            }
        }

        public FirstRunPage()
        {
            InitializeComponent();
        }

        private void WriteOutFirstRunFile()
        {
            // The file holds the current time, but IsFirstRun checks only whether it exists.
            StreamWriter sw = new StreamWriter(FirstRunFile);
            sw.WriteLine(DateTime.Now);
            sw.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            WriteOutFirstRunFile();

            if (App.LogonListPage.UserCount > 0)
            {
                App.MainAppWindow.FrameNavigate(App.LogonListPage, true);
            }
            else
            {
                App.MainAppWindow.FrameNavigate(App.NewUserPage, true);
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            App.CloseApp(false);
        }

        public event ButtonClickDelegate ButtonClick;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // This raises ButtonClick with the command "ok"; nothing happens when no handler is
            // attached.
            if (ButtonClick != null)
                ButtonClick("ok");
        }

        private void EULA_Click(object sender, RoutedEventArgs e)
        {
            BrowserRegistration.OpenInDefaultBrowser("http://vendor-site.example/EULA.ASPX");
        }

        private void ResetAccount_Click(object sender, RoutedEventArgs e)
        {
            App.DeleteAllDataInAppDataFolder();
        }
    }
}
