/*
 * A sign-up page that collects an email address, a name and a password typed twice, checks them,
 * and passes them to App.StatusPage.NewUser, showing the returned string as the status. The
 * constructor applies a theme and shows the data folder path. When the page loads, it runs the
 * first-run wizard and closes the app if the wizard returns false. The other buttons close or
 * minimise the window, go to a logon page, show the on-screen keyboard or open the data folders.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for NewUserPage.xaml
    /// </summary>
    public partial class NewUserPage : Page
    {
        public NewUserPage()
        {
            // Setup errors are logged rather than thrown, so the page is still built and the focus
            // call after the catch still runs.
            try
            {
                InitializeComponent();

                App.LoadTheme("BlueAndWhite", false);
                txtFolder.Text = App.GetDataPath();

            }
            catch (Exception exp)
            {
                App.LogException(exp);
            }

            txtEmailAddress.Focus();
        }



        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            App.CloseApp(true);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.HideWindow("Min");
        }

        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            // The empty-field check comes before the mismatch check, so two blank passwords report
            // missing info. Each failure plays the error sound, sets the status and returns before
            // any account is created.
            if (string.IsNullOrEmpty(txtPassword.Password) ||
                string.IsNullOrEmpty(txtPassword2.Password) ||
                string.IsNullOrEmpty(txtEmailAddress.Text) ||
                string.IsNullOrEmpty(txtName.Text))
            {
                App.PlaySound("error");
                UpdateStatus("missing info");
                return;
            }

            if (txtPassword.Password != txtPassword2.Password)
            {
                App.PlaySound("error");
                UpdateStatus("passwords don't match");
                return;
            }

            // DoEventsWPF is called between showing the notice and the synchronous NewUser call,
            // so the notice can appear first.
            MessageWindow.ShowNonModalMessage("creating new account for " + txtEmailAddress.Text, "please wait...");
            App.DoEventsWPF();
            // If NewUser throws, HideMessage on the next line is skipped and the notice stays
            // open.
            txtStatus.Text = App.StatusPage.NewUser(txtEmailAddress.Text, txtPassword.Password, txtName.Text);
            MessageWindow.HideMessage();
        }

        public void UpdateStatus(string strStatus)
        {
            txtStatus.Text = strStatus;
        }


        private void txtNDA2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowserRegistration.OpenInDefaultBrowser("http://mitaren.example/nda");
        }

        private void btnLogon_Click(object sender, RoutedEventArgs e)
        {
            // If no users are listed, the list page would be empty, so the single logon page is
            // shown instead.
            if (App.LogonListPage.UserCount == 0)
            {
                App.MainAppWindow.FrameNavigate(App.LogonPage, true);
            }
            else
            {
                App.MainAppWindow.FrameNavigate(App.LogonListPage, true);
            }
        }

        private void btnLogonUsingFacebook_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.LogonFacebook();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(true);
        }

        private void txtFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event. A false result closes the app with CloseApp(false),
            // where the close button passes true.
            if (!App.StartupWizard(StartupWizardWindow.Mode.FirstRunMessageMode))
            {
                // user cancelled
                App.CloseApp(false);
                return;
            }

        }

        private void OpenDataDir_Click(object sender, RoutedEventArgs e)
        {
            string appDataPath = App.GetAppDataPath();
            string dataPath = App.GetDataPath();

            // Process.Start on a folder path opens that folder in the shell. Two windows open: the
            // app data folder first, then the data folder.
            Process.Start(appDataPath);
            Process.Start(dataPath);
        }
    }
}
