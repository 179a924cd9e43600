/*
 * Keeps a persisted address book of email correspondents for a WPF view. Contacts are loaded from
 * contacts.xml in a Contacts folder under the given root, updated as messages are recorded through
 * AddContactToQueue or provider imports, and written back by Flush or after each import. Views
 * read them through layered projections: Contacts applies the free-text filter from SetFilter,
 * SortedContacts orders that view by the column chosen through the sort commands, and
 * RecentContacts holds a capped, newest-first snapshot narrowed by time frame, category and unread
 * flags. The filtered Contacts view and SortedContacts are rebuilt on each read, while
 * RecentContacts changes only when a refresh replaces it, so views see changes only through the
 * PropertyChanged notifications each mutating path raises. The stored collection doubles as the
 * lock for adds and recent-list rebuilds, and a static lock serializes file reads and writes.
 */
using MimeKit;
using TelmeTo;
using EllaFen.TabbedBrowser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EmailLibrary.Providers;

namespace EmailLibrary
{
    public class EmailContactsManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event LogEvent OnLogEvent;
        /// <summary>
        /// Raises PropertyChanged with the given name. Names are passed as string literals in some
        /// places and nameof in others, so renaming a property means updating every literal too, or
        /// its binding stops refreshing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The persisted store. The field initializer gives an empty store until the constructor
        /// replaces it with what was read from disk. It is public and writable, and
        /// AddContactToQueue recreates it if it is null.
        /// </summary>
        public ContactsDataStore ContactsData = new ContactsDataStore();

        /// <summary>
        /// Only the icon of the active sort column is Visible and the rest are Collapsed, so at
        /// most one icon shows at a time.
        /// </summary>
        public Visibility NameSortIconVisibility => _currentSortProperty == "Name" ? Visibility.Visible : Visibility.Collapsed;
        public Visibility EmailSortIconVisibility => _currentSortProperty == "EmailAddress" ? Visibility.Visible : Visibility.Collapsed;
        public Visibility CountSortIconVisibility => _currentSortProperty == "PackageCount" ? Visibility.Visible : Visibility.Collapsed;
        public Visibility LastContactSortIconVisibility => _currentSortProperty == "LastContact" ? Visibility.Visible : Visibility.Collapsed;
        public Visibility FirstContactSortIconVisibility => _currentSortProperty == "FirstContact" ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Each direction is 0 when that column's flag is ascending and 180 when descending. Flags
        /// keep their values while another column is active, but returning to a column resets its
        /// flag to the starting direction its sort method assigns.
        /// </summary>
        public double NameSortDirection => _isNameSortAscending ? 0 : 180;
        public double EmailSortDirection => _isEmailSortAscending ? 0 : 180;
        public double CountSortDirection => _isCountSortAscending ? 0 : 180;
        public double LastContactSortDirection => _isLastContactSortAscending ? 0 : 180;
        public double FirstContactSortDirection => _isFirstContactSortAscending ? 0 : 180;

        /// <summary>
        /// The view starts sorted by LastContact, and because _isLastContactSortAscending defaults
        /// to false, the first list shows the newest contact first.
        /// </summary>
        private string _currentSortProperty = "LastContact";
        private bool _isNameSortAscending = true;
        private bool _isEmailSortAscending = true;
        private bool _isCountSortAscending = true;
        private bool _isLastContactSortAscending;
        private bool _isFirstContactSortAscending = true;

        public string ContactListFolderPath;

        public ICommand SortByNameCommand { get; private set; }
        public ICommand SortByEmailCommand { get; private set; }
        public ICommand SortByCountCommand { get; private set; }
        public ICommand SortByLastContactCommand { get; private set; }
        public ICommand SortByFirstContactCommand { get; private set; }

        /// <summary>
        /// Creates rootPath/Contacts if it is missing, loads the store from it, and wires each sort
        /// command to its sort method. A null or invalid rootPath makes Path.Combine or
        /// CreateDirectory throw before anything is loaded.
        /// </summary>
        public EmailContactsManager(string rootPath)
        {
            ContactListFolderPath = System.IO.Path.Combine(rootPath, "Contacts");
            if (!Directory.Exists(ContactListFolderPath))
            {
                Directory.CreateDirectory(ContactListFolderPath);
            }
            // This replaces the empty store created by the field initializer. If the file is
            // unreadable, it is moved aside to a .bak copy and an empty store is used instead.
            ContactsData = LoadContactsFromFile(ContactListFolderPath);
            QueuedContacts = new ObservableCollection<EmailContact>();
            SortByNameCommand = new RelayCommand(param => SortByName(), null);
            SortByEmailCommand = new RelayCommand(param => SortByEmail(), null);
            SortByCountCommand = new RelayCommand(param => SortByCount(), null);
            SortByLastContactCommand = new RelayCommand(param => SortByLastContact(), null);
            SortByFirstContactCommand = new RelayCommand(param => SortByFirstContact(), null);
        }

        /// <summary>
        /// Builds a new ordered copy on every read. It reflects adds or filter changes only when a
        /// SortedContacts notification makes the view read it again.
        /// </summary>
        public ObservableCollection<EmailContact> SortedContacts
        {
            get
            {
                if (Contacts == null)
                    return null;

                try
                {
                    // Sorting starts from Contacts, so an active text filter is applied before
                    // ordering. Null entries sort as an empty string, a count of 0 or
                    // DateTime.MinValue, which puts them first when ascending and last when
                    // descending.
                    var sortedList = Contacts.AsEnumerable();

                    switch (_currentSortProperty)
                    {
                        case "Name":
                            sortedList = _isNameSortAscending
                                ? sortedList.OrderBy(c => c == null ? "" : c.Name)
                                : sortedList.OrderByDescending(c => c == null ? "" : c.Name);
                            break;
                        case "EmailAddress":
                            sortedList = _isEmailSortAscending
                                ? sortedList.OrderBy(c => c == null ? "" : c.EmailAddress)
                                : sortedList.OrderByDescending(c => c == null ? "" : c.EmailAddress);
                            break;
                        case "PackageCount":
                            sortedList = _isCountSortAscending
                                ? sortedList.OrderBy(c => c?.PackageCount ?? 0)
                                : sortedList.OrderByDescending(c => c?.PackageCount ?? 0);
                            break;
                        case "LastContact":
                            sortedList = _isLastContactSortAscending
                                ? sortedList.OrderBy(c => c?.LastContact ?? DateTime.MinValue)
                                : sortedList.OrderByDescending(c => c?.LastContact ?? DateTime.MinValue);
                            break;
                        case "FirstContact":
                            sortedList = _isFirstContactSortAscending
                                ? sortedList.OrderBy(c => c?.FirstContact ?? DateTime.MinValue)
                                : sortedList.OrderByDescending(c => c?.FirstContact ?? DateTime.MinValue);
                            break;
                        // Reached only for a sort name outside the five cases. It orders by name
                        // and breaks ties with the higher package count first.
                        default:
                            sortedList = sortedList.OrderBy(c => c == null ? "" : c.Name)
                                                   .ThenByDescending(c => c?.PackageCount ?? 0);
                            break;
                    }

                    // LINQ ordering is stable, so contacts with equal keys keep their stored
                    // order.
                    return new ObservableCollection<EmailContact>(sortedList);
                }
                catch (Exception ex)
                {
                    // A failure while sorting, for example the list changing during enumeration,
                    // is logged and the view gets an empty list instead of an exception in the
                    // binding.
                    OnLogEvent?.Invoke("Exception in SortedContacts: " + ex.Message);
                    return new ObservableCollection<EmailContact>();
                }
            }
        }
        /// <summary>
        /// Choosing the active column flips its direction, and choosing another column makes it
        /// active and starts ascending. For example, with LastContact descending active, SortByName
        /// gives Name ascending, and a second SortByName gives Name descending.
        /// </summary>
        private void SortByName()
        {
            if (_currentSortProperty == "Name")
            {
                _isNameSortAscending = !_isNameSortAscending;
            }
            else
            {
                _currentSortProperty = "Name";
                _isNameSortAscending = true;
            }
            UpdateSortingUI();
        }

        private void SortByEmail()
        {
            if (_currentSortProperty == "EmailAddress")
            {
                _isEmailSortAscending = !_isEmailSortAscending;
            }
            else
            {
                _currentSortProperty = "EmailAddress";
                _isEmailSortAscending = true;
            }
            UpdateSortingUI();
        }

        /// <summary>
        /// Unlike Name and Email, a newly chosen count column starts descending, so the contacts
        /// with the most packages come first.
        /// </summary>
        private void SortByCount()
        {
            if (_currentSortProperty == "PackageCount")
            {
                _isCountSortAscending = !_isCountSortAscending;
            }
            else
            {
                _currentSortProperty = "PackageCount";
                _isCountSortAscending = false;
            }
            UpdateSortingUI();
        }

        /// <summary>
        /// A newly chosen LastContact column also starts descending, which matches the initial
        /// newest-first state.
        /// </summary>
        private void SortByLastContact()
        {
            if (_currentSortProperty == "LastContact")
            {
                _isLastContactSortAscending = !_isLastContactSortAscending;
            }
            else
            {
                _currentSortProperty = "LastContact";
                _isLastContactSortAscending = false;
            }
            UpdateSortingUI();
        }

        /// <summary>
        /// A newly chosen FirstContact column starts ascending, so the contact seen earliest comes
        /// first.
        /// </summary>
        private void SortByFirstContact()
        {
            if (_currentSortProperty == "FirstContact")
            {
                _isFirstContactSortAscending = !_isFirstContactSortAscending;
            }
            else
            {
                _currentSortProperty = "FirstContact";
                _isFirstContactSortAscending = true;
            }
            UpdateSortingUI();
        }

        /// <summary>
        /// All ten icon properties are raised because a column change moves the visible icon from
        /// one column to another. SortedContacts is raised last so the view reads a freshly ordered
        /// copy.
        /// </summary>
        private void UpdateSortingUI()
        {
            OnPropertyChanged("NameSortIconVisibility");
            OnPropertyChanged("EmailSortIconVisibility");
            OnPropertyChanged("CountSortIconVisibility");
            OnPropertyChanged("LastContactSortIconVisibility");
            OnPropertyChanged("FirstContactSortIconVisibility");
            OnPropertyChanged("NameSortDirection");
            OnPropertyChanged("EmailSortDirection");
            OnPropertyChanged("CountSortDirection");
            OnPropertyChanged("LastContactSortDirection");
            OnPropertyChanged("FirstContactSortDirection");
            OnPropertyChanged("SortedContacts");
        }

        /// <summary>
        /// Writes the whole store to contacts.xml, replacing the previous file. Exceptions pass to
        /// the caller: Flush catches them, while ImportProviderContact lets them propagate.
        /// </summary>
        private void SaveToXML()
        {
            string path = System.IO.Path.Combine(ContactListFolderPath, "contacts.xml");
            WriteContactListXML(ContactsData, path);
        }

        /// <summary>
        /// Static, so file reads and writes are serialized across every manager instance in the
        /// process; LoadContactsFromFile takes the same lock.
        /// </summary>
        private static object lockObject = new object();
        private static object lockObject2 = new object();
        /// <summary>
        /// Serializes the full store with DataContractSerializer, so the file holds a
        /// ContactsDataStore root with its Contacts list, and it must be read back as that same
        /// type.
        /// </summary>
        private static void WriteContactListXML(ContactsDataStore contactlist, string strXMLFilePath)
        {
            lock (lockObject)
            {
                // FileMode.Create truncates the existing file before writing. If serialization
                // throws partway through, the file is left partial, and the next load moves it aside.
                using (var stream = new FileStream(strXMLFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    DataContractSerializer obj = new DataContractSerializer(typeof(ContactsDataStore));
                    obj.WriteObject(stream, contactlist);
                }  
            }
        }

        /// <summary>
        /// Values run 0 to 4 through implicit increments. This numbering is separate from
        /// CategoryFilter, where 1 to 4 mean Favorites, Urgent, Bulk and Junk.
        /// </summary>
        public enum EmailSenderCategories
        {
            Alert = 0,
            Feed,
            Digest,
            Bulk,
            Junk
        }


        /// <summary>
        /// Root object of the XML file. The constructor gives new stores an empty list, while a
        /// store read from disk holds whatever the file contained; the Contacts getter tolerates a
        /// null list.
        /// </summary>
        public class ContactsDataStore
        {
            public ContactsDataStore()
            {
                this.Contacts = new ObservableCollection<EmailContact>();
            }
            public ObservableCollection<EmailContact> Contacts { get; set; }
        }

        /// <summary>
        /// Returns the deserialized store when contacts.xml exists and reads cleanly, and a fresh
        /// empty store when the file is missing or unreadable. The static lock covers only the open
        /// and read; the fallback copy and delete run outside it.
        /// </summary>
        private static ContactsDataStore LoadContactsFromFile(string contactListFolderPath)
        {
            string path = System.IO.Path.Combine(contactListFolderPath, "contacts.xml");
            ContactsDataStore out_value = new ContactsDataStore();
            FileStream? fileStream = null;
            try
            {
                lock (lockObject)
                {
                    if (File.Exists(path))
                    {
                        fileStream = new FileStream(path, FileMode.Open);
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(ContactsDataStore));
                        ContactsDataStore obj = dataContractSerializer.ReadObject(fileStream) as ContactsDataStore;
                        // The stream is closed here on success, in the catch on failure, and once
                        // more after the try; closing a FileStream twice has no further effect.
                        fileStream.Close();
                        return obj;
                    }
                }
            }
            catch (Exception)
            {
                if (fileStream != null)
                    fileStream.Close();
                // Any read or parse failure copies contacts.xml to contacts.xml.bak before removing
                // it, and loading continues with an empty store. Deserialization can also return
                // null if the root is not a ContactsDataStore. In that case the null is returned as
                // is, and the Contacts getter falls back to an empty list.
                try
                {
                    // Overwrites any earlier .bak, so only the latest unreadable file is kept. If
                    // the copy fails, the delete is skipped, the error is dropped, and the empty
                    // store is still returned.
                    File.Copy(path, path + ".bak", true);
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
            if (fileStream != null)
                fileStream.Close();
            return out_value;
        }

        /// <summary>
        /// With no filter this returns the stored collection itself, so changes made through it
        /// persist. With a filter it returns a new copy on each read, so items added to that copy
        /// are not stored.
        /// </summary>
        public ObservableCollection<EmailContact> Contacts
        {
            get
            {
                // A missing store or list yields a fresh empty collection on every read, and
                // nothing added to it is kept.
                if (ContactsData == null || ContactsData.Contacts == null)
                {
                    return new ObservableCollection<EmailContact>();
                }

                if (string.IsNullOrEmpty(this.filter))
                {
                    return ContactsData.Contacts;
                }

                // The match is a case-insensitive substring of Name or EmailAddress. For example,
                // the filter "ann" keeps a contact named "Joanne" and any contact whose address
                // contains "ANN".
                return new ObservableCollection<EmailContact>(
                    ContactsData.Contacts.Where(c => c != null &&
                            ((!string.IsNullOrEmpty(c.Name) && c.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) ||
                             (!string.IsNullOrEmpty(c.EmailAddress) && c.EmailAddress.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))));
            }
            // Replaces the stored list without raising any notification, so callers must raise
            // Contacts, SortedContacts and ContactCount themselves. The value is ignored while
            // ContactsData is null.
            set
            {
                if (ContactsData != null)
                    ContactsData.Contacts = value;
            }
        }


        /// <summary>
        /// Created empty in the constructor. AddContactToQueue adds to the stored contacts, not to
        /// this collection.
        /// </summary>
        public ObservableCollection<EmailContact> QueuedContacts { get; set; }

        /// <summary>
        /// Counts the filtered view, so with a filter set this is the number of matches rather than
        /// the stored total.
        /// </summary>
        public int ContactCount => Contacts.Count;

        /// <summary>
        /// Records one message from mailboxAddress. A stored contact with the same address,
        /// compared case-insensitively, gets its count raised and its date range widened; otherwise
        /// a new contact is added with a count of 1. The change stays in memory until Flush writes
        /// it. packagelistItem is read without a null check, so it must be supplied.
        /// </summary>
        public void AddContactToQueue(MailboxAddress mailboxAddress, SSPackageListItem packagelistItem, EmailFolderViewModel emailFolderViewModel)
        {
            //  Dont Add empty email addresses
            if (((mailboxAddress == null) || (string.IsNullOrEmpty(mailboxAddress.Address?.Trim()))))
                return;

            EmailContact emailContact = new EmailContact(mailboxAddress);
            string strEmailAddress = mailboxAddress.Address;
            EmailContact? existingContact = null;

            // The stored collection is used for the lock, the lookup and the Add, so an active
            // filter does not affect where the contact goes.
            if (ContactsData == null)
                ContactsData = new ContactsDataStore();
            if (ContactsData.Contacts == null)
                ContactsData.Contacts = new ObservableCollection<EmailContact>();
            // The stored collection is also the lock object RefreshRecentContacts uses, so a
            // recent-list rebuild cannot run in the middle of this update.
            var allContacts = ContactsData.Contacts;
            lock (allContacts)
            {
                existingContact = allContacts.FirstOrDefault(c => c != null && 
                    !string.IsNullOrEmpty(c.EmailAddress) && 
                    c.EmailAddress.Equals(strEmailAddress, StringComparison.OrdinalIgnoreCase));

                // A new contact takes the item's DateCreated as its dates unless the EmailContact
                // constructor already set a later LastContact or an earlier FirstContact. A
                // FirstContact of DateTime.MinValue counts as unset.
                if (existingContact == null)
                {
                    emailContact.PackageCount = 1;
                    if (emailContact.LastContact < packagelistItem.DateCreated)
                        emailContact.LastContact = packagelistItem.DateCreated;
                    if (emailContact.FirstContact == DateTime.MinValue)
                        emailContact.FirstContact = packagelistItem.DateCreated;
                    else if (emailContact.FirstContact > packagelistItem.DateCreated)
                        emailContact.FirstContact = packagelistItem.DateCreated;

                    allContacts.Add(emailContact);
                    OnLogEvent?.Invoke("New contact added: " + emailContact.Name + " (" + emailContact.EmailAddress + ")");
                }
                else
                {
                    // For example, an existing count of 4 with FirstContact on day 5 and
                    // LastContact on day 10, given an item dated day 12, becomes count 5 with
                    // LastContact day 12 and FirstContact still day 5. With an item dated day 3
                    // instead, it becomes count 5 with LastContact still day 10 and FirstContact
                    // day 3.
                    existingContact.PackageCount++;
                    if (existingContact.LastContact < packagelistItem.DateCreated)
                        existingContact.LastContact = packagelistItem.DateCreated;
                    if (existingContact.FirstContact == DateTime.MinValue)
                        existingContact.FirstContact = packagelistItem.DateCreated;
                    else if (existingContact.FirstContact > packagelistItem.DateCreated)
                        existingContact.FirstContact = packagelistItem.DateCreated;

                    // A stored name is never overwritten; a display name from the message only
                    // fills in a blank one.
                    if (string.IsNullOrEmpty(existingContact.Name) && !string.IsNullOrEmpty(emailContact.Name))
                        existingContact.Name = emailContact.Name;

                    OnLogEvent?.Invoke($"Updated contact: {existingContact.Name} ({existingContact.EmailAddress}) - Count: {existingContact.PackageCount}");
                }
            }

            // Raised after the lock is released. The recent snapshot is not rebuilt here, so a
            // newly added contact appears in RecentContacts only after a later refresh.
            OnPropertyChanged(nameof(RecentContacts));
            OnPropertyChanged(nameof(Contacts));
            OnPropertyChanged(nameof(SortedContacts));
            OnPropertyChanged(nameof(ContactCount));
        }

        /// <summary>
        /// Persists the in-memory store and then re-notifies the views. Any failure, including a
        /// write that stops partway, is logged through OnLogEvent instead of thrown, so callers get
        /// no exception when the save fails.
        /// </summary>
        public void Flush()
        {
            try
            {
                SaveToXML();
                OnPropertyChanged(nameof(RecentContacts));
                OnPropertyChanged(nameof(Contacts));
                OnPropertyChanged(nameof(ContactCount));
                OnPropertyChanged(nameof(SortedContacts));
            }
            catch (Exception ex)
            {
                OnLogEvent?.Invoke("error EmailContactsManagers::Flush " + ex.Message);
            }
        }

        /// <summary>
        /// Null or empty means no filter. SetFilter keeps it trimmed, and both the Contacts getter
        /// and RefreshRecentContacts read it.
        /// </summary>
        private string filter;
        /// <summary>
        /// Trimming makes whitespace-only input clear the filter. The recent list is rebuilt right
        /// away without the time-frame debounce, and every projection that depends on the filter is
        /// notified.
        /// </summary>
        internal void SetFilter(string keywords)
        {
            filter = keywords?.Trim();
            if (!string.IsNullOrEmpty(filter))
            {
                OnLogEvent?.Invoke("Applying contact filter: '" + filter + "'");
            }
            _recentContactsDirty = true;
            RefreshRecentContacts();
            OnPropertyChanged("Contacts");
            OnPropertyChanged("SortedContacts");
            OnPropertyChanged("RecentContacts");
            OnPropertyChanged("RecentContactsCount");
            OnPropertyChanged("ContactCount");
        }

        private DispatcherTimer? _filterDebounceTimer;
        private int _timeFrameFilter = 4; // 0=Today, 1=This Week, 2=This Month, 3=This Year, 4=All Time

        /// <summary>
        /// The label updates on every change, but the recent list is rebuilt only after 300 ms pass
        /// with no further change, because each set stops and restarts the timer. For example,
        /// moving the slider 4 to 3 to 2 within 200 ms gives one rebuild with 2, 300 ms after the
        /// last move.
        /// </summary>
        public int TimeFrameFilter
        {
            get => _timeFrameFilter;
            set
            {
                int rounded = (int)Math.Round((double)value);
                if (_timeFrameFilter != rounded)
                {
                    _timeFrameFilter = rounded;
                    OnPropertyChanged(nameof(TimeFrameFilter));
                    OnPropertyChanged(nameof(TimeFrameLabel));
                    // Debounce to coalesce rapid slider changes
                    if (_filterDebounceTimer == null)
                    {
                        // DispatcherTimer ticks on the dispatcher of the thread that creates it.
                        // The first change must therefore happen on a thread running a dispatcher,
                        // normally the UI thread, or the tick never runs.
                        _filterDebounceTimer = new DispatcherTimer
                        {
                            Interval = TimeSpan.FromMilliseconds(300)
                        };
                        _filterDebounceTimer.Tick += (s, e) =>
                        {
                            _filterDebounceTimer.Stop();
                            // The tick rebuilds RecentContacts and raises notifications.
                            _recentContactsDirty = true;
                            RefreshRecentContacts();
                            OnPropertyChanged(nameof(RecentContacts));
                            OnPropertyChanged(nameof(RecentContactsCount));
                            OnPropertyChanged(nameof(RecentContactsDescription));
                        };
                    }
                    _filterDebounceTimer.Stop();
                    _filterDebounceTimer.Start();
                }
            }
        }

        /// <summary>
        /// Any value other than 0 to 3, negative values included, reads as All Time, which matches
        /// the default of GetTimeFrameCutoff.
        /// </summary>
        public string TimeFrameLabel
        {
            get
            {
                switch (_timeFrameFilter)
                {
                    case 0: return "Today";
                    case 1: return "This Week";
                    case 2: return "This Month";
                    case 3: return "This Year";
                    default: return "All Time";
                }
            }
        }

        private int _categoryFilter;
        /// <summary>
        /// Rebuilds the recent list immediately on change, with no debounce. Values outside 1 to 4
        /// apply no category restriction.
        /// </summary>
        public int CategoryFilter
        {
            get => _categoryFilter;
            set
            {
                if (_categoryFilter != value)
                {
                    _categoryFilter = value;
                    OnPropertyChanged(nameof(CategoryFilter));
                    OnPropertyChanged(nameof(CategoryLabel));
                    _recentContactsDirty = true;
                    RefreshRecentContacts();
                    OnPropertyChanged(nameof(RecentContacts));
                    OnPropertyChanged(nameof(RecentContactsCount));
                    OnPropertyChanged(nameof(RecentContactsDescription));
                }
            }
        }

        public string CategoryLabel
        {
            get
            {
                switch (_categoryFilter)
                {
                    case 1: return "Favorites";
                    case 2: return "Urgent";
                    case 3: return "Bulk";
                    case 4: return "Junk";
                    default: return "All";
                }
            }
        }

        private bool _showUnreadOnly;
        /// <summary>
        /// Turning this on rebuilds the recent list at once, keeping only contacts whose HasUnread
        /// is set.
        /// </summary>
        public bool ShowUnreadOnly
        {
            get => _showUnreadOnly;
            set
            {
                if (_showUnreadOnly != value)
                {
                    _showUnreadOnly = value;
                    _recentContactsDirty = true;
                    RefreshRecentContacts();
                    OnPropertyChanged(nameof(ShowUnreadOnly));
                    OnPropertyChanged(nameof(RecentContacts));
                    OnPropertyChanged(nameof(RecentContactsCount));
                    OnPropertyChanged(nameof(RecentContactsDescription));
                }
            }
        }

        /// <summary>
        /// Returns the local-time start of the chosen period, and RefreshRecentContacts keeps
        /// contacts whose LastContact is at or after it. Weeks start on Sunday because
        /// DayOfWeek.Sunday is 0: on a Wednesday DayOfWeek is 3, so the cutoff is midnight three
        /// days earlier.
        /// </summary>
        private DateTime GetTimeFrameCutoff()
        {
            DateTime now = DateTime.Now;
            switch (_timeFrameFilter)
            {
                case 0: return now.Date; // Today
                case 1: return now.Date.AddDays(-(int)now.DayOfWeek); // This Week
                case 2: return new DateTime(now.Year, now.Month, 1); // This Month
                case 3: return new DateTime(now.Year, 1, 1); // This Year
                default: return DateTime.MinValue; // All Time
            }
        }

        /// <summary>
        /// A snapshot that each refresh replaces as a whole rather than editing in place, so a view
        /// sees the new list only after a RecentContacts notification.
        /// </summary>
        private ObservableCollection<EmailContact>? _recentContacts;
        public ObservableCollection<EmailContact> RecentContacts
        {
            get
            {
                // Created empty on first read before any refresh, so bindings never receive null.
                if (_recentContacts == null)
                    _recentContacts = new ObservableCollection<EmailContact>();
                return _recentContacts;
            }
        }

        /// <summary>
        /// Rebuilds the snapshot without raising any notification; InitializeRecentContacts raises
        /// them after calling this.
        /// </summary>
        public void LoadRecentContacts()
        {
            RefreshRecentContacts();
            _recentContactsDirty = false;
        }

        /// <summary>
        /// Drops null entries and keeps contacts at or after the time-frame cutoff, then applies
        /// the text filter, the unread flag and the category. It keeps the 255 with the latest
        /// LastContact and raises no notifications; the setters and SetFilter raise them after
        /// calling it. Locking on ContactsData.Contacts needs a non-null store and list, otherwise
        /// the lock throws.
        /// </summary>
        private void RefreshRecentContacts()
        {
            List<EmailContact>? contactsList = null;
            var cutoffDate = GetTimeFrameCutoff();

            // The lock is on the stored collection, the one AddContactToQueue locks. Contacts is
            // evaluated on every use here; with a filter set, each read builds a new filtered copy.
            lock (ContactsData.Contacts)
            {
                if (Contacts != null && Contacts.Count > 0)
                {
                    var filtered = Contacts.Where(c => c != null)
                                           .Where(c => c.LastContact >= cutoffDate);

                    if (!string.IsNullOrEmpty(filter))
                    {
                        filtered = filtered.Where(c =>
                            (!string.IsNullOrEmpty(c.Name) && c.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) ||
                            (!string.IsNullOrEmpty(c.EmailAddress) && c.EmailAddress.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0));
                    }

                    if (_showUnreadOnly)
                        filtered = filtered.Where(c => c.HasUnread);

                    switch (_categoryFilter)
                    {
                        case 1: filtered = filtered.Where(c => c.IsFavorite); break;
                        case 2: filtered = filtered.Where(c => c.IsUrgent); break;
                        case 3: filtered = filtered.Where(c => c.IsBulk); break;
                        case 4: filtered = filtered.Where(c => c.IsJunk); break;
                    }

                    // For example, if 300 contacts pass the filters, the 255 with the newest
                    // LastContact are kept, newest first. Contacts whose LastContact is
                    // DateTime.MinValue sort last and pass only when the time frame is All Time.
                    contactsList = filtered
                        .OrderByDescending(c => c.LastContact == DateTime.MinValue ? DateTime.MinValue : c.LastContact)
                        .Take(255)
                        .ToList();
                }
            }

            // Assigned after the lock is released. When the store is empty or nothing qualifies,
            // the snapshot becomes a new empty collection.
            _recentContacts = new ObservableCollection<EmailContact>();
            if (contactsList != null)
            {
                foreach (var contact in contactsList)
                    _recentContacts.Add(contact);
            }

            _recentContactsDirty = false;
        }

        /// <summary>
        /// Set whenever the inputs of the recent list change, and cleared by RefreshRecentContacts.
        /// </summary>
        private bool _recentContactsDirty = true;

        /// <summary>
        /// Only sets the flag; it neither rebuilds the list nor raises notifications.
        /// </summary>
        public void MarkRecentContactsDirty()
        {
            _recentContactsDirty = true;
        }

        /// <summary>
        /// Counts the current snapshot, so it reflects the filters as of the last refresh.
        /// </summary>
        public int RecentContactsCount => _recentContacts?.Count ?? 0;

        /// <summary>
        /// Builds a summary from the count and the active filters. For example, 1 contact with
        /// category 2, time frame 1 and unread only gives "1 urgent contact from this week (unread
        /// only)", and 3 contacts with every filter at its default give "3 contacts".
        /// </summary>
        public string RecentContactsDescription
        {
            get
            {
                int count = RecentContactsCount;
                string category = _categoryFilter switch
                {
                    1 => "favorite",
                    2 => "urgent",
                    3 => "bulk",
                    4 => "junk",
                    _ => ""
                };
                string contactWord = count == 1 ? "contact" : "contacts";
                string categoryPart = string.IsNullOrEmpty(category) ? contactWord : $"{category} {contactWord}";
                string timeFrame = _timeFrameFilter switch
                {
                    0 => "from today",
                    1 => "from this week",
                    2 => "from this month",
                    3 => "from this year",
                    _ => ""
                };
                string unreadPart = _showUnreadOnly ? "(unread only)" : "";
                var parts = new List<string> { count.ToString(), categoryPart };
                if (!string.IsNullOrEmpty(timeFrame)) parts.Add(timeFrame);
                if (!string.IsNullOrEmpty(unreadPart)) parts.Add(unreadPart);
                return string.Join(" ", parts);
            }
        }

        /// <summary>
        /// Marks the list dirty and asks the view to re-read RecentContacts without rebuilding the
        /// snapshot, so the view gets the same collection back.
        /// </summary>
        public void UpdateRecentContactsList(EmailContact contact)
        {
            _recentContactsDirty = true;
            OnPropertyChanged(nameof(RecentContacts));
        }

        /// <summary>
        /// Has the same effect as UpdateRecentContactsList and leaves the contact unchanged.
        /// packageItem must be non-null because its Subject is read.
        /// </summary>
        public void AddEmailToContact(EmailContact contact, SSPackageListItem packageItem, EmailFolderViewModel folderViewModel)
        {
            string subject = packageItem.Subject;
            UpdateRecentContactsList(contact);
        }

        /// <summary>
        /// Built from Contacts on each read, so the text filter applies. ProviderType is matched
        /// exactly against the provider keys that SetProviderConnection and
        /// SearchProviderContactsAsync switch on.
        /// </summary>
        public ObservableCollection<EmailContact> MicrosoftContacts
        {
            get
            {
                if (Contacts == null) return new ObservableCollection<EmailContact>();
                return new ObservableCollection<EmailContact>(
                    Contacts.Where(c => c != null && c.ProviderType == "outlook"));
            }
        }

        public ObservableCollection<EmailContact> GoogleContacts
        {
            get
            {
                if (Contacts == null) return new ObservableCollection<EmailContact>();
                return new ObservableCollection<EmailContact>(
                    Contacts.Where(c => c != null && c.ProviderType == "gmail"));
            }
        }

        public ObservableCollection<EmailContact> YahooContacts
        {
            get
            {
                if (Contacts == null) return new ObservableCollection<EmailContact>();
                return new ObservableCollection<EmailContact>(
                    Contacts.Where(c => c != null && c.ProviderType == "yahoo"));
            }
        }

        private bool _isMicrosoftConnected;
        /// <summary>
        /// This setter and its siblings raise PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsMicrosoftConnected
        {
            get => _isMicrosoftConnected;
            set { _isMicrosoftConnected = value; OnPropertyChanged("IsMicrosoftConnected"); }
        }

        private bool _isGoogleConnected;
        public bool IsGoogleConnected
        {
            get => _isGoogleConnected;
            set { _isGoogleConnected = value; OnPropertyChanged("IsGoogleConnected"); }
        }

        private bool _isYahooConnected;
        public bool IsYahooConnected
        {
            get => _isYahooConnected;
            set { _isYahooConnected = value; OnPropertyChanged("IsYahooConnected"); }
        }

        /// <summary>
        /// SearchProviderContactsAsync replaces each result list wholesale, and every replacement
        /// raises its own notification.
        /// </summary>
        private ObservableCollection<ProviderContact> _microsoftSearchResults = new ObservableCollection<ProviderContact>();
        public ObservableCollection<ProviderContact> MicrosoftSearchResults
        {
            get => _microsoftSearchResults;
            set { _microsoftSearchResults = value; OnPropertyChanged("MicrosoftSearchResults"); }
        }

        private ObservableCollection<ProviderContact> _googleSearchResults = new ObservableCollection<ProviderContact>();
        public ObservableCollection<ProviderContact> GoogleSearchResults
        {
            get => _googleSearchResults;
            set { _googleSearchResults = value; OnPropertyChanged("GoogleSearchResults"); }
        }

        private ObservableCollection<ProviderContact> _yahooSearchResults = new ObservableCollection<ProviderContact>();
        public ObservableCollection<ProviderContact> YahooSearchResults
        {
            get => _yahooSearchResults;
            set { _yahooSearchResults = value; OnPropertyChanged("YahooSearchResults"); }
        }

        private string _microsoftSearchText = "";
        public string MicrosoftSearchText
        {
            get => _microsoftSearchText;
            set { _microsoftSearchText = value; OnPropertyChanged("MicrosoftSearchText"); }
        }

        private string _googleSearchText = "";
        public string GoogleSearchText
        {
            get => _googleSearchText;
            set { _googleSearchText = value; OnPropertyChanged("GoogleSearchText"); }
        }

        private string _yahooSearchText = "";
        public string YahooSearchText
        {
            get => _yahooSearchText;
            set { _yahooSearchText = value; OnPropertyChanged("YahooSearchText"); }
        }

        private string _microsoftStatus = "";
        public string MicrosoftStatus
        {
            get => _microsoftStatus;
            set { _microsoftStatus = value; OnPropertyChanged("MicrosoftStatus"); }
        }

        private string _googleStatus = "";
        public string GoogleStatus
        {
            get => _googleStatus;
            set { _googleStatus = value; OnPropertyChanged("GoogleStatus"); }
        }

        private string _yahooStatus = "";
        public string YahooStatus
        {
            get => _yahooStatus;
            set { _yahooStatus = value; OnPropertyChanged("YahooStatus"); }
        }

        /// <summary>
        /// Set only by SetProviderConnection. SearchProviderContactsAsync returns without doing
        /// anything while the matching token is null or empty, and Yahoo also needs _yahooGuid.
        /// </summary>
        private string _microsoftAccessToken;
        private string _googleAccessToken;
        private string _yahooAccessToken;
        private string _yahooGuid;

        /// <summary>
        /// Stores the token for one provider key (outlook, gmail or yahoo), marks that provider
        /// connected and shows the account in its status. yahooGuid is stored only for yahoo. An
        /// unrecognized key changes nothing but still raises the three provider-list notifications.
        /// </summary>
        public void SetProviderConnection(string provider, string accessToken, string email, string yahooGuid = null)
        {
            switch (provider)
            {
                case "outlook":
                    _microsoftAccessToken = accessToken;
                    IsMicrosoftConnected = true;
                    MicrosoftStatus = "Connected as " + email;
                    break;
                case "gmail":
                    _googleAccessToken = accessToken;
                    IsGoogleConnected = true;
                    GoogleStatus = "Connected as " + email;
                    break;
                case "yahoo":
                    _yahooAccessToken = accessToken;
                    _yahooGuid = yahooGuid;
                    IsYahooConnected = true;
                    YahooStatus = "Connected as " + email;
                    break;
            }
            OnPropertyChanged("MicrosoftContacts");
            OnPropertyChanged("GoogleContacts");
            OnPropertyChanged("YahooContacts");
        }

        /// <summary>
        /// Microsoft and Google are queried remotely: blank search text fetches the full list, and
        /// otherwise the text is sent as a search. Yahoo always fetches the full list and filters
        /// it locally by a case-insensitive substring of the trimmed text in name or address.
        /// Results are then flagged against local contacts, published as a new collection and
        /// counted in the status. An unknown provider key does nothing.
        /// </summary>
        public async Task SearchProviderContactsAsync(string provider)
        {
            try
            {
                List<ProviderContact> results = null;
                switch (provider)
                {
                    case "outlook":
                        if (string.IsNullOrEmpty(_microsoftAccessToken)) return;
                        MicrosoftStatus = "Searching...";
                        if (string.IsNullOrWhiteSpace(MicrosoftSearchText))
                            results = await ProviderContactsClient.GetMicrosoftContactsAsync(_microsoftAccessToken);
                        else
                            results = await ProviderContactsClient.SearchMicrosoftContactsAsync(_microsoftAccessToken, MicrosoftSearchText);
                        MarkImportedContacts(results);
                        MicrosoftSearchResults = new ObservableCollection<ProviderContact>(results);
                        MicrosoftStatus = $"{results.Count} results";
                        break;
                    case "gmail":
                        if (string.IsNullOrEmpty(_googleAccessToken)) return;
                        GoogleStatus = "Searching...";
                        if (string.IsNullOrWhiteSpace(GoogleSearchText))
                            results = await ProviderContactsClient.GetGoogleContactsAsync(_googleAccessToken);
                        else
                            results = await ProviderContactsClient.SearchGoogleContactsAsync(_googleAccessToken, GoogleSearchText);
                        MarkImportedContacts(results);
                        GoogleSearchResults = new ObservableCollection<ProviderContact>(results);
                        GoogleStatus = $"{results.Count} results";
                        break;
                    case "yahoo":
                        if (string.IsNullOrEmpty(_yahooAccessToken) || string.IsNullOrEmpty(_yahooGuid)) return;
                        YahooStatus = "Fetching contacts...";
                        results = await ProviderContactsClient.GetYahooContactsAsync(_yahooAccessToken, _yahooGuid);
                        if (!string.IsNullOrWhiteSpace(YahooSearchText))
                        {
                            var q = YahooSearchText.Trim();
                            results = results.Where(c =>
                                (c.Name != null && c.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                (c.EmailAddress != null && c.EmailAddress.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0))
                                .ToList();
                        }
                        MarkImportedContacts(results);
                        YahooSearchResults = new ObservableCollection<ProviderContact>(results);
                        YahooStatus = $"{results.Count} results";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from the client ends here, including a null result list, which
                // throws when copied into the collection. The failure is logged, that provider's
                // status shows "Search failed", and its previous results stay in place.
                OnLogEvent?.Invoke("SearchProviderContacts error (" + provider + "): " + ex.Message);
                switch (provider)
                {
                    case "outlook": MicrosoftStatus = "Search failed"; break;
                    case "gmail": GoogleStatus = "Search failed"; break;
                    case "yahoo": YahooStatus = "Search failed"; break;
                }
            }
        }

        /// <summary>
        /// Flags each provider result whose address matches a local contact case-insensitively, and
        /// clears the flag on results that do not match. The set comes from Contacts, so while a
        /// text filter is active, contacts it hides are not counted as imported.
        /// </summary>
        private void MarkImportedContacts(List<ProviderContact> providerContacts)
        {
            if (providerContacts == null || Contacts == null) return;
            var existingEmails = new HashSet<string>(
                Contacts.Where(c => c != null && !string.IsNullOrEmpty(c.EmailAddress))
                    .Select(c => c.EmailAddress), StringComparer.OrdinalIgnoreCase);
            foreach (var pc in providerContacts)
            {
                pc.IsImported = existingEmails.Contains(pc.EmailAddress);
            }
        }

        /// <summary>
        /// Adds a provider contact to the stored list unless its address already exists, compared
        /// case-insensitively, and flags the result as imported either way. ContactsData and its
        /// list are read directly, so both must exist. A new entry is saved at once, so a write
        /// failure propagates to the caller.
        /// </summary>
        public void ImportProviderContact(ProviderContact providerContact)
        {
            if (providerContact == null || string.IsNullOrEmpty(providerContact.EmailAddress)) return;

            // The stored collection is used, so an active filter does not affect the lookup or the Add.
            var allContacts = ContactsData.Contacts;
            var existing = allContacts.FirstOrDefault(c => c != null && !string.IsNullOrEmpty(c.EmailAddress) &&
                c.EmailAddress.Equals(providerContact.EmailAddress, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                providerContact.IsImported = true;
                return;
            }
            // Wrapping the address in a MailboxAddress builds the contact with the same
            // EmailContact constructor AddContactToQueue uses. A count of 0 separates imported
            // contacts from ones seen in messages, and both dates start at the current time.
            var emailContact = new EmailContact(
                new MailboxAddress(providerContact.Name, providerContact.EmailAddress));
            emailContact.PackageCount = 0;
            emailContact.FirstContact = DateTime.Now;
            emailContact.LastContact = DateTime.Now;

            lock (allContacts)
            {
                allContacts.Add(emailContact);
            }
            providerContact.IsImported = true;
            SaveToXML();
            OnPropertyChanged("Contacts");
            OnPropertyChanged("SortedContacts");
            OnPropertyChanged("ContactCount");
            OnPropertyChanged("MicrosoftContacts");
            OnPropertyChanged("GoogleContacts");
            OnPropertyChanged("YahooContacts");
            OnLogEvent?.Invoke("Imported contact: " + providerContact.Name + " (" + providerContact.EmailAddress + ")");
        }

        /// <summary>
        /// Initializes recent contacts in the background without blocking the UI.
        /// Call this when all dependencies are ready.
        /// </summary>
        public void InitializeRecentContacts()
        {
            // The refresh runs on a thread-pool thread under the contacts lock, replacing the
            // snapshot from that thread. Notifications are posted to the UI dispatcher and are
            // skipped when no Application is running.
            Task.Run(() =>
            {
                // Load data on background thread
                LoadRecentContacts();

                // Notify UI on main thread
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    OnPropertyChanged(nameof(RecentContacts));
                    OnPropertyChanged(nameof(RecentContactsCount));
                    OnPropertyChanged(nameof(RecentContactsDescription));
                }));
            });
        }

        /// <summary>
        /// Handlers receive plain text messages. Every call site uses the null-conditional
        /// operator, so nothing is logged when no handler is attached.
        /// </summary>
        public delegate void LogEvent(string strEvent);
    }
}
