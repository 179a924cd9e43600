/*
 * Code-behind for a contact profile page shown inside a SlidingFrameWindow and bound to the
 * Contact passed in. Its buttons delete the contact, mark it edited, open the contact's folder, or
 * switch to the lobby and start a call in the contact's chat room. Most of them close the sliding
 * window afterwards. Tab changes can also hand off to the lobby, and the constructor can preselect
 * a tab by its tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelmeTo;
using System.Diagnostics;

namespace Calrorio
{
    public partial class ContactProfilePage : Page
    {
        private Contact Contact;
        private SlidingFrameWindow SlidingWindow;
        private string tab;

        public ContactProfilePage(SlidingFrameWindow window, Contact contact, string tab = null)
        {
            InitializeComponent();
            SlidingWindow = window;
            this.Contact = contact;
            // Contact is the DataContext, so the page's XAML bindings resolve against its
            // properties.
            this.DataContext = Contact;
            SetTab(tab);
        }

        private void SetTab(string tab)
        {
            if (tab != null)
            {
                // Selects the first tab whose Tag text equals the name; an unknown name leaves the
                // default tab, and every tab needs a Tag.
                foreach (TabItem item in tabControl.Items)
                {
                    if (item.Tag.ToString() == tab)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
        }
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            App.ContactsBook.DeleteAddressBookEntry(Contact);
            SlidingWindow.SlideUpAndClose(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App.LobbyPage.SelectListItem(Contact);
            App.MainAppWindow.RunCommand("lobby",null);

            // Find the chat room for this user
            string userId = Contact.ID;
            // Falls back to the contacts book lookup by email when the contact has no ID.
            if (string.IsNullOrEmpty(userId))
                userId = App.ContactsBook.GetUserIDFromEmail(Contact.EmailAddress);

            // When no lobby item or chat tab is found, no call starts, but the window still
            // closes.
            var lobbyListItem = App.LobbyPage.LobbyList?.LookupLobbyListItem(userId, false);
            if (lobbyListItem != null)
            {
                var tabItem = App.LobbyPage.GetTabForChatRoom(lobbyListItem, false);
                if (tabItem != null)
                {
                    // The tab's Tag holds the chat view model, whose page provides the toolbar
                    // handler invoked below.
                    var vm = tabItem.Tag as ChatViewModel;
                    if (vm?.ChatRoomPage != null)
                    {
                        // Simulate clicking the "call" toolbar button
                        vm.ChatRoomPage.ToolbarButton_Click(new Button { Tag = "call" }, e);
                    }
                }
            }

            SlidingWindow?.SlideUpAndClose(true);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            //This user was edited, so this ensures it is not overwritten by the service
            Contact.IsEdited = true;

            SlidingWindow.SlideUpAndClose(true);
        }

        private void AvatarImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a process on the contact's folder path; ContactDirectory creates the folder
            // first if it is missing.
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(Contact.ContactDirectory());
            p.Start();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs, hence the TabItem
            // check on the first added item.
            object item = e.AddedItems[0];
            if (item is TabItem)
            {
                TabItem tab = item as TabItem;
                string tag = tab.Tag.ToString();

                switch (tag)
                {
                    // Only chathistory acts: it selects the tab's contact in the lobby, closes the
                    // window and switches to the lobby, while the other tags do nothing here.
                    case "chathistory":
                        {
                            Contact contact = tab.DataContext as Contact;
                            App.LobbyPage.SelectListItem(contact);
                            this.SlidingWindow.SlideUpAndClose(true);
                            App.MainAppWindow.RunCommand("lobby", null);
                        }
                        break;
                    case "settings":
                        break;

                    case "callhistory":
                        break;

                    case "call":
                        break;
                }
            }
        }
    }
}
