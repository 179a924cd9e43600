using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// Email and app password for an IMAP sign-in (Yahoo or AOL); the wizard tests and uses them.
    /// ButtonClick(null, null) means Back.
    /// </summary>
    public partial class YahooLoginPage : Page
    {
        public delegate void ButtonClickDelegate(string email, string password);
        public event ButtonClickDelegate ButtonClick;

        public YahooLoginPage()
        {
            InitializeComponent();
        }

        public void SetProvider(string provider)
        {
            txtTitle.Text = "sign in with " + (provider == "aol" ? "AOL" : "Yahoo");
        }

        public void SetStatus(string text)
        {
            txtStatus.Text = text ?? "";
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string email = txtEmail.Text.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains("@") || string.IsNullOrEmpty(txtPassword.Password))
            {
                SetStatus("enter your email address and app password");
                return;
            }
            ButtonClick?.Invoke(email, txtPassword.Password);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonClick?.Invoke(null, null);
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OKButton_Click(sender, e);
        }
    }
}
