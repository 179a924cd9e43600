/*
 * Shows the users that App.GetUserList knows, preselects the current one, and logs the picked user
 * on through LogonPage.LogonWith. It also forgets a user's profile after asking, and refreshes the
 * list on screen when one exists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// The users known on this machine (App.GetUserList); one is picked and logged on.
    /// </summary>
    public partial class LogonListPage : Page
    {
        public LogonListPage()
        {
            InitializeComponent();
            UpdateUserList();
        }

        /// <summary>
        /// MainWindow.ShowLogon reads this to choose between this page and the setup wizard, so the
        /// list must already be filled, which the constructor does.
        /// </summary>
        public int UserCount
        {
            get { return lstUsers.Items.Count; }
        }

        public void UpdateUserList()
        {
            // Before any settings are loaded, the page builds with an empty list instead of
            // calling GetUserList.
            var users = App.Settings == null ? new System.Collections.Generic.List<Contact>() : App.GetUserList();
            lstUsers.ItemsSource = users;
            // The user whose email matches App.CurrentUserEmail is preselected, otherwise the
            // first user. An empty list leaves nothing selected.
            var current = users.FirstOrDefault(u => u.EmailAddress == App.CurrentUserEmail) ?? users.FirstOrDefault();
            lstUsers.SelectedItem = current;
        }

        /// <summary>Forgets a user on this machine: its settings and saved password (its data folder stays).</summary>
        public static void RemoveProfile(string email)
        {
            if (string.IsNullOrEmpty(email))
                return;
            // The profile goes from the settings; the optional refresh below runs only if the list
            // page has been created.
            App.Settings.RemoveGroup(email);
            App.LogonListPage?.UpdateUserList();
        }

        private void lstUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var user = lstUsers.SelectedItem as Contact;
            if (user == null)
                return;
            txtEmailAddress.Text = user.EmailAddress;
            // Choosing another user clears any password typed for the previous one and moves the
            // focus to the password box.
            txtPassword.Password = "";
            txtPassword.Focus();
        }

        private void btnLogon_Click(object sender, RoutedEventArgs e)
        {
            // The email box is passed so that LogonWith can disable it along with the password box
            // while the logon runs.
            LogonPage.LogonWith(txtEmailAddress.Text, txtPassword, txtEmailAddress, chkSavePassword.IsChecked == true);
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnLogon_Click(sender, e);
        }

        private void btnOtherUser_Click(object sender, RoutedEventArgs e)
        {
            // This opens the plain logon page, where an address not in the list can be typed.
            App.MainAppWindow.FrameNavigate(App.LogonPage, true);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var user = lstUsers.SelectedItem as Contact;
            if (user != null && MessageWindow.ShowMessageWindow("remove " + user.EmailAddress + " from this computer?", "remove user", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                RemoveProfile(user.EmailAddress);
        }
    }
}
