/*
 * Collects the user's email address, validates it and asks the service for an activation token.
 * The result goes to whoever handles ButtonClick. One fixed demo address skips the service and
 * gets a locally built token. Back sends null through the same event, so the listener tells the
 * two cases apart by the argument. In test-service mode a list of test users is available, and
 * clicking one of them only fills in the email box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Security.Cryptography;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    public partial class EnterEmailPage : Page
    {
        /// <summary>
        /// The listener receives the service's token, the locally built demo token, or null when
        /// Back is pressed.
        /// </summary>
        public delegate void ButtonClickDelegate(TelmeToToken token);
        public event ButtonClickDelegate ButtonClick = null;

        public EnterEmailPage()
        {
            InitializeComponent();
            txtBuildInfo.Text = App.BuildInfo;
            this.BackButton.Visibility = Visibility.Visible;

            if (App.IsTestWebService)
                this.txtLocalServices.Visibility = Visibility.Visible;

            this.txtEmail.Focus();
        }

        

        /// <summary>
        /// A row model for testUsersList. BGColor is black when Exists is true and transparent
        /// otherwise.
        /// </summary>
        private class TestUser
        {
            public string Email { get; set; }
            public bool Exists
            {
                get;set;
            }




            public Brush BGColor
            {
                get
                {
                    if (Exists)
                        return Brushes.Black;

                    else
                        return Brushes.Transparent;
                }
            }

        }
        

        /// <summary>
        /// Adds six fixed entries, then 100 numbered addresses. Each numbered address is marked
        /// Exists when GetUserList holds a contact with exactly the same text, so the match is
        /// case-sensitive. The inner loop scans every contact for each address, so the work is 100
        /// times the contact count.
        /// </summary>
        public void PopulateTestUsers()
        {
            OKButton.IsEnabled = true;
            List<Contact> users = App.GetUserList();

            testUsersList.Items.Add(new TestUser() { Email = "tester.one@sample.example" });
            testUsersList.Items.Add(new TestUser() { Email = "tester.two@sample.example" });

            testUsersList.Items.Add(new TestUser() { Email = "tester.three@sample.example" });
            testUsersList.Items.Add(new TestUser() { Email = "tester.four@sample.example" });
            testUsersList.Items.Add(new TestUser() { Email = "tester.five@sample.example" });
            testUsersList.Items.Add(new TestUser() { Email = "tester.six@sample.example" });

            for (int i = 1; i <= 100; i++)
            {
                TestUser user = new TestUser();
                user.Email = "test" + i.ToString() + "@mitaren.com";
                foreach (Contact c in users)
                {
                    if (c.EmailAddress == user.Email)
                        user.Exists = true;
                }
                testUsersList.Items.Add(user);
            }
            testUsersList.UpdateLayout();
        }
      

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.OKButton.IsEnabled = false;

            // The address is lowercased and trimmed before validation, so leading spaces or
            // capitals do not matter. The normalized value is what gets stored and sent to the
            // service.
            string email = this.txtEmail.Text.ToLower().Trim();
            this.txtEmail.Foreground = Brushes.Gray;
            this.txtStatus.Text = "looking up " + email;
          
            if (!App.ValidateEmailAddress(email))
            {
                this.txtStatus.Text = "invalid email address";
                this.OKButton.IsEnabled = true;
                return;
            }

            // Stored before the demo check, so the demo path sets it too.
            App.CurrentUserEmail = email;

            //HACK: so demo users don't have to authenticate the email
            if (email == "demo@mitaren.com")
            {
                // The demo token carries Token "demo" and NewUser true and is built without any
                // service call. The button is re-enabled here because this path returns before the
                // later re-enable.
                App.LogEntry("commands", "EnterEmailPage: demo account, skipping auth");
                this.OKButton.IsEnabled = true;
                var demoToken = new TelmeToToken();
                demoToken.Email = email;
                demoToken.Token = "demo";
                demoToken.NewUser = true;
                if (ButtonClick != null)
                {
                    ButtonClick(demoToken);
                }
                return;
            }

            // Any token saved earlier under this email is blanked before a new one is requested.
            App.Settings.SaveSetting(email, "Token", string.Empty);

            App.DoEventsWPF();

            // Re-enabled before the service call, which runs on the UI thread and blocks it until
            // it returns or throws.
            this.OKButton.IsEnabled = true;

            try
            {
               // The listener is called only when GenerateToken returns. When it throws, the user
               // stays on this page with an error in the status box.
               TelmeToToken token = App.ServiceClient.GenerateToken(email, App.InstallationID, null);
               
                if (ButtonClick != null)
                    ButtonClick(token);
                
            }
            catch (Exception ex)
            {
                // A message containing "no endpoint" is shortened to "connection error", and any
                // other message is shown raw. Both are logged.
                if (ex.Message.Contains("no endpoint"))
                    this.txtStatus.Text = "connection error";
                else
                    this.txtStatus.Text = ex.Message;

                App.LogException(ex);
                
            }
            
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
                ButtonClick(null);
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.txtStatus.Text = "enter a valid email address";
        }


        private void txtEmail_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter takes the same path as the OK button and passes the button as the sender.
            if (e.Key == Key.Return)
                this.OKButton_Click(OKButton, e);
        }

        private void TestUserButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the clicked button's DataContext being a TestUser row from the list.
            var button = sender as Button;
            var user = button.DataContext as TestUser;
            txtEmail.Text = user.Email;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the app data folder through the shell.
            Process.Start(App.GetAppDataPath());
        }

    }

  }
