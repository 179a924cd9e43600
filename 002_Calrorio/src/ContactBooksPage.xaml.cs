/*
 * Shows the user's address books (local contacts, Outlook and Facebook) in tabbed lists, with
 * filtering, adding, deleting and picking of contacts, and passes chosen contacts to a compose
 * package page as email recipients or Facebook share targets. Page_Loaded calls
 * InitializeAddressBooks, which copies the App-level books into fields. CurrentBook and
 * CurrentList decide which book and list the filter, delete and double-click act on, and SetTab
 * switches them when the tab control changes. When a package page is attached, selections feed it;
 * otherwise they open contact pages or previews. A final section signs into Microsoft, Google and
 * Yahoo with OAuth, lists their contacts and copies chosen ones into the local book.
 */
using EmailLibrary;
using MimeKit.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using static Calrorio.App;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ContactBooksPage.xaml
    /// </summary>
    public partial class ContactBooksPage : Page
    {
        /// <summary>
        /// Compose page that contact actions feed into. It stays null when the page is built with
        /// the parameterless constructor, until NewPackagePage creates one, so several handlers
        /// branch on it.
        /// </summary>
        private ComposePackagePage PackagePage = null;
        /// <summary>
        /// Placeholder entry. ContactToggleButton_Click compares a clicked contact's Name with this
        /// one's "New Contact" to open the New tab instead of adding a recipient.
        /// </summary>
        public Contact NewContact = new Contact("New Contact", "_", "");
        /// <summary>
        /// List that filter results and view switches are written to. It is set by
        /// InitializeAddressBooks, SetTab (contacts case) and SetMiniView.
        /// </summary>
        public ListView CurrentList;
        private AddressBook ContactsBook;
        private AddressBook OutlookBook;
        public AddressBook FaceBook;
        /// <summary>
        /// Book that filtering, deleting and UnselectContact act on. A null value also marks the
        /// books as not yet loaded for InitializeAddressBooks. SetTab can point it at the Outlook
        /// or Facebook book.
        /// </summary>
        private AddressBook CurrentBook;

        private EmailHomePage _emailContactsPage;


        /// <summary>
        /// Used when the page is hosted inside a package page. Contact picks go to that page, and
        /// the close button is shown.
        /// </summary>
        public ContactBooksPage(ComposePackagePage page)
        {
            InitializeComponent();
            // The chained assignment stores the page both in the field and in the close button's
            // Tag.
            btnClose.Tag = PackagePage = page;
            Background = new SolidColorBrush(Colors.Transparent);
            Foreground = new SolidColorBrush(Colors.White);

            LighthouseImage.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Standalone use: the close button is hidden, the Contacts tab is preselected, and
        /// PackagePage stays null, so a double-click opens the contact page instead of adding a
        /// recipient.
        /// </summary>
        public ContactBooksPage()
        {
            InitializeComponent();
            btnClose.Visibility = Visibility.Collapsed;
            ContactTabs.SelectedItem = TabContacts;
            Background = new SolidColorBrush(Colors.Transparent);
            Foreground = new SolidColorBrush(Colors.White);

        }

        /// <summary>
        /// These stats properties read through the book fields. They need InitializeAddressBooks to
        /// have filled the fields, and after Reset the fields are null again.
        /// </summary>
        public Stats ContactsStats
        {
            get { return ContactsBook.FolderStats; }
        }

        public Stats OutlookStats
        {
            get { return OutlookBook.FolderStats; }
        }
        public Stats FacebookStats
        {
            get { return FaceBook.FolderStats; }
        }

        /// <summary>
        /// Clearing CurrentBook re-arms InitializeAddressBooks, so the next page load reloads every
        /// book from App.
        /// </summary>
        public void Reset()
        {
            CurrentBook = ContactsBook = FaceBook = OutlookBook = null;
        }

        public void InitializeAddressBooks()
        {
            // Runs the load only while CurrentBook is null. Page_Loaded can fire each time the
            // page re-enters the visual tree, and this keeps it to once per Reset.
            if ((CurrentBook) == null)
            {

                ContactsBook = App.ContactsBook;
                IEnumerable<Contact> contacts = ContactsBook.GetContacts();

                OutlookBook = App.OutlookBook;
                if (OutlookBook != null)
                {
                    var OutlookEntries = OutlookBook.GetContacts().ToList();
                }

                FaceBook = App.FaceBook;

                CurrentBook = ContactsBook;
                CurrentList = (ListView)this.ContactsList;
                // Invoke runs synchronously on the UI thread, so the list is bound before the drop
                // directory is processed below. When already on the UI thread it runs inline.
                Dispatcher.Invoke(() =>
                {
                    ContactsList.DataContext = contacts;
                });
                App.MainAppWindow.DropDirectoryMonitor.ProcessDropDirectory();
            }

        }

        /// <summary>
        /// Re-reads App.ContactsBook and rebinds only the contacts list. It returns quietly when no
        /// book exists, and it leaves CurrentBook untouched. BeginInvoke queues the binding, so
        /// callers on any thread do not wait for it.
        /// </summary>
        public void RefreshContactsList()
        {
            if (App.ContactsBook == null) return;

            ContactsBook = App.ContactsBook;
            IEnumerable<Contact> contacts = ContactsBook.GetContacts();
            Dispatcher.BeginInvoke(
                (Action)(() =>
            {
                ContactsList.DataContext = contacts;
            }));
        }

        /// <summary>
        /// Makes sure a visible package page exists. A new one is made when none is held, or when
        /// the held page's sliding frame window is no longer visible. Otherwise the existing page
        /// is reused.
        /// </summary>
        public void NewPackagePage()
        {
            if (PackagePage == null)
            {
                PackagePage = App.MainAppWindow.NewPackage("Multimedia");
            }
            else if (!PackagePage.m_SlidingFrameWindow.IsVisible)
            {
                PackagePage = App.MainAppWindow.NewPackage("Multimedia");
            }
        }
        /// <summary>
        /// The button's DataContext must be a GroupResult. Anything else beeps and stops before a
        /// package page is created.
        /// </summary>
        private void PostToFacebookGroupButton_Click(object sender, RoutedEventArgs e)
        {
            GroupResult URL = (sender as Button).DataContext as GroupResult;
            if (URL == null)
            {
                App.Beep();
                return;
            }
            NewPackagePage();
            PackagePage.ShowShareOptions("Facebook");
            PackagePage.AddFacebookGroupShareOption(URL);
        }

        /// <summary>
        /// Stamps LastContact, ensures a package page, then adds the friend as a Facebook share
        /// target. Setting Handled stops the Click from bubbling to the enclosing list item.
        /// </summary>
        private void btnFacebookFriend_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as FrameworkElement).DataContext as Contact;
            contact.LastContact = DateTime.Now;
            NewPackagePage();
            PackagePage.AddFacebookShareOption(contact);
            PackagePage.ShowShareOptions("Facebook");
            e.Handled = true;
        }

        /// <summary>
        /// Always opens a fresh package page, whatever PackagePage holds. That page is not stored
        /// in the field, so later picks still go to PackagePage.
        /// </summary>
        private void btnCompose_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as Button).DataContext as Contact;
            contact.LastContact = DateTime.Now;
            var page = App.MainAppWindow.NewPackage("Multimedia");
            contact.ReverseLastSelection();
            page.AddEmailRecipient(contact, false);
            e.Handled = true;
        }

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as Button).DataContext as Contact;
            App.MainAppWindow.OpenContactPage(contact);
            e.Handled = true;
        }

        /// <summary>
        /// The Skype chat and call buttons currently do the same thing as btnDetails_Click and open
        /// the contact page.
        /// </summary>
        private void btnSkypeChat_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as Button).DataContext as Contact;
            App.MainAppWindow.OpenContactPage(contact);

            e.Handled = true;
        }

        private void btnSkypeCall_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as Button).DataContext as Contact;
            App.MainAppWindow.OpenContactPage(contact);
            e.Handled = true;
        }

        /// <summary>
        /// The prompt names the contact, or its email address when the name is empty. Deletion goes
        /// to CurrentBook, not always ContactsBook.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = (sender as Button).DataContext as Contact;
            string strName = contact.Name;
            if (string.IsNullOrEmpty(strName)) strName = contact.EmailAddress;
            if (MessageWindow.ShowMessageWindow("Are you sure you want to delete " + strName + " from your contact list?",
                "Delete contact?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CurrentBook.DeleteAddressBookEntry(contact);
            }
            // Restarts the filter debounce with null arguments, so CurrentList is requeried one
            // second later whether or not the user confirmed.
            txtFilter_TextChanged(null, null);

            e.Handled = true;
        }

        /// <summary>
        /// Debounce timer for the main filter. It is null when no filter query is pending.
        /// </summary>
        DispatcherTimer FilterChangedTimer;
        /// <summary>
        /// Cancels any pending filter query and restores the white background. With bClearTextBox,
        /// setting the text raises TextChanged, which starts a new timer. That timer is then
        /// stopped and dropped by the following lines, so clearing this way does not requery.
        /// </summary>
        private void ResetFilterTimer(bool bClearTextBox = false)
        {
            if (bClearTextBox) txtFilter.Text = "";

            if (FilterChangedTimer != null)
            {
                FilterChangedTimer.Stop();
                FilterChangedTimer = null;
            }
            txtFilter.Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Each keystroke restarts a one-second timer and paints the box yellow while a query is
        /// pending. For example, typing "ann" quickly gives a single query for "ann" one second
        /// after the last key.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ResetFilterTimer();
            txtFilter.Background = new SolidColorBrush(Colors.LightGoldenrodYellow);
            FilterChangedTimer = new DispatcherTimer();
            // A new timer with its own handler is made each time. The previous one was stopped in
            // ResetFilterTimer, so only the latest fires.
            FilterChangedTimer.Tick += new EventHandler(SearchTextChangedTimer_Tick);
            FilterChangedTimer.Interval = new TimeSpan(0, 0, 1);
            FilterChangedTimer.Start();
        }
        /// <summary>
        /// Stops the timer first so it fires once, then replaces CurrentList's items with
        /// CurrentBook's contacts filtered by the box text.
        /// </summary>
        private void SearchTextChangedTimer_Tick(object sender, EventArgs e)
        {
            ResetFilterTimer();
            CurrentList.DataContext = CurrentBook.GetContacts(txtFilter.Text);
        }
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            SetFullView();
        }
        /// <summary>
        /// FindResource searches up the element tree and throws if the "FullView" key is not found.
        /// </summary>
        public void SetFullView()
        {
            CurrentList.View = (ViewBase)this.FindResource("FullView");
        }
        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            SetMiniView();
        }
        /// <summary>
        /// Static, so the cached view object is shared by every instance of this page. It is looked
        /// up again on each call.
        /// </summary>
        private static ViewBase miniview;
        public void SetMiniView()
        {
            // Forces the main contacts list to become CurrentList before switching its view.
            CurrentList = this.ContactsList;
            miniview = (ViewBase)this.FindResource("MiniView");
            // A reference comparison skips reassigning when the mini view is already applied. Any
            // exception from setting the view is caught and ignored.
            if (CurrentList.View == miniview) return;
            try
            {
                CurrentList.View = miniview;
            }
            catch (Exception ex)
            {

            }
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            CurrentList.View = (ViewBase)this.FindResource("GridView");
        }


        /// <summary>
        /// The close button is only visible when the page was built with a package page, so
        /// PackagePage is set here.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PackagePage.CloseShareOptionsFrame();
        }

        /// <summary>
        /// Validates before adding anything. An empty box reports that the address is mandatory,
        /// and any other rejected text reports an invalid address. A valid address clears the
        /// status text.
        /// </summary>
        private void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (!App.ValidateEmailAddress(txtEmail.Text))
            {
                if (string.IsNullOrEmpty(txtEmail.Text))
                {
                    txtAddStatus.Text = "email address mandatory";
                }
                else
                {
                    txtAddStatus.Text = "invalid email address";
                }
                return;
            }
            else
            {
                txtAddStatus.Text = "";
            }

            // This local variable hides the NewContact field, so the placeholder entry stays
            // unchanged.
            Contact NewContact = new Contact();
            NewContact.Name = txtName.Text;
            NewContact.EmailAddress = txtEmail.Text;
            NewContact.DateCreated = NewContact.LastContact = DateTime.Now;
            // New entries always go to ContactsBook, whichever tab is current.
            ContactsBook.AddAddressBookEntry(NewContact);
            // Clearing the filter raises TextChanged, which also schedules a CurrentList requery
            // one second later.
            this.txtFilter.Text = "";
            ContactTabs.SelectedItem = TabContacts;

            // Background priority queues the rebind behind higher-priority dispatcher work, such
            // as the tab switch just requested.
            Dispatcher.BeginInvoke(
                (Action)(() =>
            {
                ContactsList.DataContext = ContactsBook.GetContacts();
            }),
                    DispatcherPriority.Background);

            this.txtName.Text = this.txtEmail.Text = "";
            // When hosted in a package page, the contact just added becomes a recipient, and the
            // share options are shown.
            if (PackagePage != null)
            {
                this.PackagePage.AddEmailRecipient(NewContact);
                PackagePage.ShowShareOptions();
            }
        }

        /// <summary>
        /// Reads CurrentList's selection rather than the event source. It does nothing when no
        /// Contact is selected.
        /// </summary>
        private void ContactsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Contact contact = CurrentList.SelectedItem as Contact;
            if (contact == null) return;

            if (PackagePage == null)
            {
                App.MainAppWindow.OpenContactPage(contact); ;
            }
            else
            {
                PackagePage.AddEmailRecipient(contact);
                PackagePage.ShowShareOptions();
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors such as the lists and the inner
        /// Facebook tab control. The exact type-name check passes only events whose first added
        /// item is a TabItem, and that tab's Name is handed to SetTab. The Facebook user details
        /// are copied on every call, before that filtering.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FacebookAvatar != null && App.FacebookUserPage != null)
            {
                FacebookAvatar.Source = App.FacebookUserPage.FacebookAvatar.Source;
                txtFacebookName.Text = App.FacebookUserPage.txtName.Text;
                txtFacebookEmail.Text = App.FacebookUserPage.txtEmail.Text;
            }

            if (e.AddedItems.Count == 0) return;
            if (e.AddedItems[0].GetType().ToString() != "System.Windows.Controls.TabItem") return;
            var t = e.AddedItems[0] as System.Windows.Controls.TabItem;

            SetTab(t.Name);
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first visit to the Facebook tab always triggers an
        /// import.
        /// </summary>
        DateTime LastRefresh;
        /// <summary>
        /// Accepts both tab element names and short aliases, sets the page Tag brush, and switches
        /// CurrentBook. Each case selects its tab only when it is not already selected. Selecting
        /// raises SelectionChanged, which calls back here with the same name, and the check stops
        /// that from recursing. The Outlook case changes only the brush and the book, not the list
        /// or the selected tab.
        /// </summary>
        public void SetTab(string strTabName)
        {
            switch (strTabName)
            {
                case "TabContacts":
                case "Contacts":
                case "Recent":
                case "TabRecent":
                    this.Tag = Brushes.White;
                    CurrentBook = ContactsBook;
                    CurrentList = (ListView)ContactsList;
                    if (ContactTabs.SelectedItem != TabContacts) ContactTabs.SelectedItem = TabContacts;
                    break;
                case "TabOutlook":
                case "Outlook":
                    this.Tag = Brushes.White;
                    CurrentBook = OutlookBook;
                    break;
                case "TabFacebook":
                case "Facebook":
                case "facebook":
                    this.Tag = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF3B5998"));
                    CurrentBook = FaceBook;
                    // Reimports only when more than thirty minutes have passed since the last
                    // import. Within that window the cached pages are rebound; for example,
                    // returning twenty minutes after an import just rebinds FacebookPages.
                    if (DateTime.Now - LastRefresh > new TimeSpan(0, 30, 0))
                    {
                        LastRefresh = DateTime.Now;
                        StartFacebookImport();
                    }
                    else if (FaceBook != null)
                    {
                        FacebookPagesList.DataContext = FaceBook.FacebookPages;
                    }
                    if (ContactTabs.SelectedItem != TabFacebook) ContactTabs.SelectedItem = TabFacebook;
                    break;

                case "TabNew":
                case "New":
                    this.Tag = Brushes.Black;
                    if (ContactTabs.SelectedItem != TabNew) ContactTabs.SelectedItem = TabNew;
                    break;
                case "Search":
                case "TabSearch":
                    this.Tag = Brushes.Black;
                    if (ContactTabs.SelectedItem != TabSearch) ContactTabs.SelectedItem = TabSearch;
                    break;
                case "TabEmail":
                case "Email":
                    this.Tag = Brushes.White;
                    if (ContactTabs.SelectedItem != TabEmail) ContactTabs.SelectedItem = TabEmail;

                    // Initialize the email contacts page if not already done
                    if (_emailContactsPage == null && EmailLibrary.EmailMasterPage.MasterPage != null)
                    {
                        try
                        {
                            _emailContactsPage = new EmailLibrary.EmailHomePage();
                            EmailContactsFrame.Navigate(_emailContactsPage);
                        }
                        catch
                        {
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears Selected on every contact in CurrentBook whose address matches exactly, which is
        /// a case-sensitive compare. Duplicate addresses are all cleared.
        /// </summary>
        public void UnselectContact(string strEmailAddress)
        {
            foreach (Contact contact in CurrentBook.GetContacts())
            {
                if (contact.EmailAddress == strEmailAddress)
                {
                    contact.Selected = false;
                }
            }
        }
        /// <summary>
        /// Without a package page, the toggle only previews the contact. With one, the placeholder
        /// opens the New tab and is unchecked. Other contacts are added as recipients or removed
        /// according to their Selected value.
        /// </summary>
        private void ContactToggleButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton button = sender as ToggleButton;
            Contact contact = button.DataContext as Contact;
            if (PackagePage == null)
            {
                ContactPreviewWindow.PreviewContact(contact, button);
                return;
            }

            if (contact.Name == NewContact.Name)
            {
                this.SetTab("New");
                contact.Selected = false;
            }
            else if (contact.Selected)
            {
                PackagePage.AddEmailRecipient(contact, false);
            }
            else
            {
                PackagePage.RemoveEmailRecipient(contact);
            }
        }
        /// <summary>
        /// Shows the preview at once by calling the hover handler. That handler uses
        /// MouseOverControl, the control set by the last MouseEnter, not this sender.
        /// </summary>
        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            MouseOverTimer_Tick(sender, e);
        }
        /// <summary>
        /// Starts a 300 ms hover delay before previewing. The Tick handler is attached on each
        /// enter and detached on leave, so one handler is active per hover.
        /// </summary>
        private void ContactToggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverControl = sender as System.Windows.Controls.Control;
            MouseOverTimer.Tick += new EventHandler(MouseOverTimer_Tick);
            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            MouseOverTimer.Start();
        }
        /// <summary>
        /// A single timer is shared by every contact button on the page.
        /// </summary>
        DispatcherTimer MouseOverTimer = new DispatcherTimer();

        System.Windows.Controls.Control MouseOverControl;
        Contact MouseOverContact;

        /// <summary>
        /// Stopping first makes the preview open once per hover, not every 300 ms.
        /// </summary>
        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);
        }

        /// <summary>
        /// The -= with a new delegate removes the handler attached on enter, because delegates
        /// compare equal by target and method.
        /// </summary>
        private void ContactToggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverTimer.Tick -= new EventHandler(MouseOverTimer_Tick);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeAddressBooks();
        }

        /// <summary>
        /// No debounce here: each keystroke queries the Facebook book directly.
        /// </summary>
        private void txtFacebookFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            FaceBookContactsList.DataContext = FaceBook.GetContacts(txtFacebookFilter.Text);
        }


        /// <summary>
        /// The button's Uid selects the action. "posttowall" and "publishtopage" are commands, and
        /// any other non-empty Uid is opened as a link.
        /// </summary>
        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            switch (button.Uid)
            {
                case "posttowall":
                    // Without a package page, a compose command goes to the main window. Otherwise
                    // a Facebook share option with no friend is added to the existing page.
                    if (PackagePage == null)
                    {
                        App.MainAppWindow.RunCommand("compose", "facebook");
                    }
                    else
                    {
                        PackagePage.AddFacebookShareOption(null);
                    }
                    return;

                case "publishtopage":
                    FacebookPagesTab.IsSelected = true;
                    return;
                default:
                    string strBrowseURL = button.Uid;
                    if (!string.IsNullOrEmpty(strBrowseURL)) App.NavigateURL(strBrowseURL, "facebooklink");
                    return;
            }


        }

        /// <summary>
        /// Resetting LastRefresh forces the import now. Because StartFacebookImport does not set
        /// LastRefresh, the next visit to the Facebook tab also imports again.
        /// </summary>
        private void btnUpdateFacebookContacts_Click(object sender, RoutedEventArgs e)
        {
            LastRefresh=DateTime.MinValue;
            StartFacebookImport();
        }

        private ImportFacebookPage UpdateFacebookPage;
        /// <summary>
        /// Ensures the update handlers are attached to App.FaceBook only once, so repeated imports
        /// do not run each callback several times.
        /// </summary>
        private bool bFirstFacebookImport = true;
        /// <summary>
        /// Hides the toolbar and opens a 500 by 500 frame holding a new import page. The pages and
        /// groups update handlers later collapse the frame to height 0 and bring the toolbar back.
        /// </summary>
        public void StartFacebookImport()
        {
            FacebookToolBar.Visibility = Visibility.Collapsed;
            ImportFacebookFrame.Height = 500;
            ImportFacebookFrame.Width = 500;
            if (bFirstFacebookImport)
            {
                App.FaceBook.FacebookPagesUpdated += FaceBook_FacebookPagesUpdated;
                App.FaceBook.FacebookGroupsUpdated += FaceBook_FacebookGroupsUpdated;
            }
            bFirstFacebookImport = false;

            UpdateFacebookPage = new ImportFacebookPage(ImportFacebookFrame);
            ImportFacebookFrame.Navigate(UpdateFacebookPage);
        }
        /// <summary>
        /// The update can arrive off the UI thread, so the work is queued on the dispatcher. It
        /// binds the pages, logs their count, and rebinds the friends list from App.FaceBook.
        /// Exceptions inside are caught and ignored.
        /// </summary>
        private void FaceBook_FacebookPagesUpdated(List<PageResult> FacebookPages)
        {
            Dispatcher.BeginInvoke(
            (Action)(() =>
            {
                try
                {
                    FacebookPagesList.DataContext = FacebookPages;
                    App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.LogEntry, FacebookPages.Count.ToString() + " facebook pages found");
                    FaceBookContactsList.DataContext = App.FaceBook.GetContacts();
                    FacebookToolBar.Visibility = Visibility.Visible;
                    ImportFacebookFrame.Height = 0;
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// On a groups update, only the toolbar and frame are restored. The groups themselves are
        /// not bound here.
        /// </summary>
        private void FaceBook_FacebookGroupsUpdated(List<GroupResult> FacebookUserGroups)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    FacebookToolBar.Visibility = Visibility.Visible;
                    ImportFacebookFrame.Height = 0;
                }
                catch (Exception ex)
                {
                }
            }));
        }


        private void btnChangeAvatar_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowMessageWindow("Not implemented yet");
        }

        /// <summary>
        /// Reveals the normally hidden New tab. Selecting it raises SelectionChanged, which runs
        /// SetTab for it.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            TabNew.Visibility = Visibility.Visible;
            this.ContactTabs.SelectedItem = TabNew;
        }

        /// <summary>
        /// Clearing txtFilter schedules a debounced requery, while the Facebook filter requeries at
        /// once through its own TextChanged.
        /// </summary>
        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            txtFilter.Text = "";
            txtFacebookFilter.Text = "";
        }

        /// <summary>
        /// Clears the app's Facebook data before logging off the Facebook page.
        /// </summary>
        private void btnClearFacebookContacts_Click(object sender, RoutedEventArgs e)
        {
            App.FaceBook.Reset();

            App.FacebookPage.LogoffFacebook();

        }

        /// <summary>
        /// "Recent" is one of SetTab's contacts aliases, so cancelling returns to the Contacts tab
        /// with ContactsBook current.
        /// </summary>
        private void btnCancelAddEmail_Click(object sender, RoutedEventArgs e)
        {
            txtName.Text = txtEmail.Text = txtAddStatus.Text = "";
            SetTab("Recent");
        }

        /// <summary>
        /// Wider-than-tall images get height 400 and the rest get 600; for example, width 800 and
        /// height 600 gives 400. If either property is unset (NaN), the comparison is false, so the
        /// height becomes 600.
        /// </summary>
        private void Image_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var image = sender as Image;
            if (image.Height < image.Width)
            {
                image.Height = 400;
            }
            else
            {
                image.Height = 600;
            }

        }

        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
        }





        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(true);
        }

        private void btnFacebookGroup_Click(object sender, RoutedEventArgs e)
        {
            App.Beep();
        }
        private void FacebookGroupsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Same flow as the group button, but for a PageResult DataContext and a Facebook page
        /// share option.
        /// </summary>
        private void PostToFacebookPageButton_Click(object sender, RoutedEventArgs e)
        {
            PageResult URL = (sender as Button).DataContext as PageResult;
            if (URL == null)
            {
                App.Beep();
                return;
            }
            NewPackagePage();
            PackagePage.ShowShareOptions("Facebook");
            PackagePage.AddFacebookPageShareOption(URL);
        }

        /// <summary>
        /// Refreshes the copied Facebook user details whenever the user tab is selected in the
        /// inner tab control.
        /// </summary>
        private void FacebookTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FacebookUserTab.IsSelected)
            {
                if (FacebookAvatar != null && App.FacebookUserPage != null)
                {
                    FacebookAvatar.Source = App.FacebookUserPage.FacebookAvatar.Source;
                    txtFacebookName.Text = App.FacebookUserPage.txtName.Text;
                    txtFacebookEmail.Text = App.FacebookUserPage.txtEmail.Text;
                }
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowMessageWindow(txtSearch.Text);
        }

        /// <summary>
        /// Returns early when the contact is the current user, matched by ID or email. An early
        /// return leaves Handled unset. Otherwise it selects the contact in the lobby and switches
        /// to it. The user ID comes from the contact, or from an email lookup when the contact has
        /// none. If a chat-room tab exists, a throwaway Button tagged "call" is passed to its
        /// toolbar handler to start the call.
        /// </summary>
        private void btnCall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender.AsButton();
            var contact = button.DataContext as Contact;
            if (contact != null && !string.IsNullOrEmpty(contact.ID) && contact.ID == App.CurrentUserID) return;
            if (contact != null && !string.IsNullOrEmpty(contact.EmailAddress) && contact.EmailAddress == App.CurrentUserEmail) return;

            App.LobbyPage.SelectListItem(contact);
            App.MainAppWindow.RunCommand("lobby");

            string UserID = contact.ID;
            if (string.IsNullOrEmpty(UserID))
            {
                UserID = App.ContactsBook.GetUserIDFromEmail(contact.EmailAddress);
            }
            var listItem = App.LobbyPage.LobbyList?.LookupLobbyListItem(UserID);
            if (listItem != null)
            {
                var tab = App.LobbyPage.GetTabForChatRoom(listItem);
                if (tab != null)
                {
                    var chatRoomPage = (tab.Tag as ChatViewModel)?.ChatRoomPage;
                    if (chatRoomPage != null)
                    {
                        chatRoomPage.ToolbarButton_Click(new Button { Tag = "call" }, e);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same self check and lobby selection as btnCall_Click, but it stops after opening the
        /// lobby and does not set Handled.
        /// </summary>
        private void btnChat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender.AsButton();
            var contact = button.DataContext as Contact;
            if (contact != null && !string.IsNullOrEmpty(contact.ID) && contact.ID == App.CurrentUserID) return;
            if (contact != null && !string.IsNullOrEmpty(contact.EmailAddress) && contact.EmailAddress == App.CurrentUserEmail) return;

            App.LobbyPage.SelectListItem(contact);
            App.MainAppWindow.RunCommand("lobby");
        }


        private void ContactsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
        }

        // ==================== Provider Contact Import (OAuth) ====================

        private EmailContactsManager _providerContactsManager;
        /// <summary>
        /// Access tokens are held in memory for the life of the page. A null or empty token means
        /// that provider is not connected, and its search method returns without doing anything.
        /// </summary>
        private string _microsoftToken;
        private string _googleToken;
        private string _yahooToken;
        /// <summary>
        /// Holds the Email value from the Yahoo sign-in result and is passed to the Yahoo contacts
        /// fetch.
        /// </summary>
        private string _yahooGuid;

        /// <summary>
        /// Created lazily. It returns null until the email master page exists, then caches a
        /// manager rooted at that page's email directory.
        /// </summary>
        private EmailLibrary.EmailContactsManager GetProviderManager()
        {
            if (_providerContactsManager == null && EmailLibrary.EmailMasterPage.MasterPage != null)
            {
                _providerContactsManager = new EmailContactsManager(EmailLibrary.EmailMasterPage.MasterPage.EmailRootDirectory);
            }
            return _providerContactsManager;
        }

        /// <summary>
        /// Requests an interactive sign-in with Graph contact scopes. On success it stores the
        /// token, swaps the connected panels, and loads the contacts. An unsuccessful result leaves
        /// the UI unchanged. Because this is async void, exceptions are caught here and shown in
        /// the status text.
        /// </summary>
        private async void ConnectMicrosoft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await EmailLibrary.MitarenOAuthHelper.GetOutlookOAuthAsync(
                    userNameHint: "",
                    forceInteractive: true,
                    useGraphScopes: true,
                    customScopes: EmailLibrary.MitarenOAuthHelper.GraphContactsScopes);

                if (result != null && result.Success)
                {
                    _microsoftToken = result.AccessToken;
                    MicrosoftNotConnected.Visibility = Visibility.Collapsed;
                    MicrosoftConnected.Visibility = Visibility.Visible;
                    MicrosoftStatusText.Text = $"Connected as {result.Email}";
                    await SearchMicrosoftAsync();
                }
            }
            catch (Exception ex)
            {
                MicrosoftStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Same connect flow as Microsoft, using Gmail OAuth with default scopes.
        /// </summary>
        private async void ConnectGoogle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await EmailLibrary.MitarenOAuthHelper.GetGmailOAuthAsync(
                    userNameHint: "");

                if (result != null && result.Success)
                {
                    _googleToken = result.AccessToken;
                    GoogleNotConnected.Visibility = Visibility.Collapsed;
                    GoogleConnected.Visibility = Visibility.Visible;
                    GoogleStatusText.Text = $"Connected as {result.Email}";
                    await SearchGoogleAsync();
                }
            }
            catch (Exception ex)
            {
                GoogleStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Same connect flow, using Yahoo OAuth.
        /// </summary>
        private async void ConnectYahoo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await EmailLibrary.MitarenOAuthHelper.GetYahooOAuthAsync(userNameHint: "");

                if (result != null && result.Success)
                {
                    _yahooToken = result.AccessToken;
                    _yahooGuid = result.Email; // guid not directly available; search anyway
                    YahooNotConnected.Visibility = Visibility.Collapsed;
                    YahooConnected.Visibility = Visibility.Visible;
                    YahooStatusText.Text = $"Connected as {result.Email}";
                    await SearchYahooAsync();
                }
            }
            catch (Exception ex)
            {
                YahooStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// These click wrappers rerun the provider search with the current search box text.
        /// </summary>
        private async void SearchMicrosoft_Click(object sender, RoutedEventArgs e)
        {
            await SearchMicrosoftAsync();
        }

        private async void SearchGoogle_Click(object sender, RoutedEventArgs e)
        {
            await SearchGoogleAsync();
        }

        private async void SearchYahoo_Click(object sender, RoutedEventArgs e)
        {
            await SearchYahooAsync();
        }

        /// <summary>
        /// A blank or whitespace-only query lists all Microsoft contacts, and anything else runs a
        /// search. A null Text is treated as blank. The status shows the count found or the error
        /// message.
        /// </summary>
        private async Task SearchMicrosoftAsync()
        {
            if (string.IsNullOrEmpty(_microsoftToken)) return;
            try
            {
                MicrosoftStatusText.Text = "Searching...";
                var query = MicrosoftSearchBox.Text?.Trim();
                List<EmailLibrary.Providers.ProviderContact> contacts;
                if (string.IsNullOrEmpty(query))
                    contacts = await EmailLibrary.Providers.ProviderContactsClient.GetMicrosoftContactsAsync(_microsoftToken);
                else
                    contacts = await EmailLibrary.Providers.ProviderContactsClient.SearchMicrosoftContactsAsync(_microsoftToken, query);

                MicrosoftResultsList.ItemsSource = contacts;
                MicrosoftStatusText.Text = $"{contacts.Count} contacts found";
            }
            catch (Exception ex)
            {
                MicrosoftStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Same behaviour as SearchMicrosoftAsync, using the Google endpoints and controls.
        /// </summary>
        private async Task SearchGoogleAsync()
        {
            if (string.IsNullOrEmpty(_googleToken)) return;
            try
            {
                GoogleStatusText.Text = "Searching...";
                var query = GoogleSearchBox.Text?.Trim();
                List<EmailLibrary.Providers.ProviderContact> contacts;
                if (string.IsNullOrEmpty(query))
                    contacts = await EmailLibrary.Providers.ProviderContactsClient.GetGoogleContactsAsync(_googleToken);
                else
                    contacts = await EmailLibrary.Providers.ProviderContactsClient.SearchGoogleContactsAsync(_googleToken, query);

                GoogleResultsList.ItemsSource = contacts;
                GoogleStatusText.Text = $"{contacts.Count} contacts found";
            }
            catch (Exception ex)
            {
                GoogleStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Ignores the Yahoo search box and always fetches with the stored guid, or an empty string
        /// when none is stored.
        /// </summary>
        private async Task SearchYahooAsync()
        {
            if (string.IsNullOrEmpty(_yahooToken)) return;
            try
            {
                YahooStatusText.Text = "Searching...";
                // Yahoo search uses email address as query for lookup
                var contacts = await EmailLibrary.Providers.ProviderContactsClient.GetYahooContactsAsync(
                    _yahooToken, _yahooGuid ?? "");
                YahooResultsList.ItemsSource = contacts;
                YahooStatusText.Text = $"{contacts.Count} contacts found";
            }
            catch (Exception ex)
            {
                YahooStatusText.Text = $"Error: {ex.Message}";
            }
        }

        private void ImportContact_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var contact = btn?.DataContext as EmailLibrary.Providers.ProviderContact;
            if (contact == null) return;

            // Also add to local address book
            var manager = GetProviderManager();
            if (manager != null)
            {
                manager.ImportProviderContact(contact);
            }

            // Add to local ContactsBook too
            if (ContactsBook != null && !string.IsNullOrEmpty(contact.EmailAddress))
            {
                var existing = ContactsBook.GetContacts().FirstOrDefault(c =>
                    string.Equals(c.EmailAddress, contact.EmailAddress, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    var newContact = new Contact();
                    newContact.Name = contact.Name;
                    newContact.EmailAddress = contact.EmailAddress;
                    newContact.DateCreated = newContact.LastContact = DateTime.Now;
                    ContactsBook.AddAddressBookEntry(newContact);
                }
            }

            if (btn != null)
            {
                btn.Content = "Imported";
                btn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enter runs the search for the provider named in the box's Tag, matched
        /// case-insensitively. The returned task is discarded, and each search method catches its
        /// own errors.
        /// </summary>
        private void ProviderSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            var tab = (sender as TextBox)?.Tag?.ToString()?.ToLower();
            switch (tab)
            {
                case "microsoft":
                    _ = SearchMicrosoftAsync();
                    break;
                case "google":
                    _ = SearchGoogleAsync();
                    break;
                case "yahoo":
                    _ = SearchYahooAsync();
                    break;
            }
        }
    }
}
