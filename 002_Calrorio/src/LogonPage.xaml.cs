/*
 * The plain logon page: email and password go through LogonWith, which LogonListPage shares.
 * LogonWith checks the input and then starts StatusPage.Logon with the password stored on App.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// Logon with an email address and password (App.UpdateLogonStatus reports the result here).
    /// </summary>
    public partial class LogonPage : Page
    {
        public LogonPage()
        {
            InitializeComponent();
            // The field is filled in advance with the last user's address.
            txtEmailAddress.Text = App.CurrentUserEmail;
        }

        /// <summary>Shared with LogonListPage: hashes the password and hands the logon to StatusPage.</summary>
        internal static void LogonWith(string email, PasswordBox passwordBox, TextBox emailBox, bool bSavePassword)
        {
            // A null address becomes an empty string before trimming, so the validation below
            // never sees null.
            email = (email ?? "").Trim();
            // An invalid address or an empty password only shows a message, and no logon is
            // started.
            if (!App.ValidateEmailAddress(email) || passwordBox.Password.Length == 0)
            {
                App.UpdateLogonStatus("enter your email address and password");
                return;
            }
            // Both boxes are disabled while the logon is in progress; nothing in this method
            // enables them again.
            emailBox.IsEnabled = passwordBox.IsEnabled = false;
            App.PasswordEntered = passwordBox.Password;
            App.SavePassword = bSavePassword;
            // The password is stored on App first, so the choice to save it and the password
            // itself are both set by the time StatusPage starts the logon.
            App.StatusPage.Logon(email, App.PasswordEntered, true);
        }

        private void btnLogon_Click(object sender, RoutedEventArgs e)
        {
            LogonWith(txtEmailAddress.Text, txtPassword, txtEmailAddress, chkSavePassword.IsChecked == true);
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnLogon_Click(sender, e);
        }

        private void btnNewUser_Click(object sender, RoutedEventArgs e)
        {
            // This opens the page for creating a new user instead of logging on.
            App.MainAppWindow.FrameNavigate(App.NewUserPage, true);
        }

        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            App.StartupWizard();
        }
    }
}
