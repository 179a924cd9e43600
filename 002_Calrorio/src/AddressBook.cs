/*
 * Keeps a contact list in two linked forms: an XML document saved to a file, and an observable
 * collection of Contact objects rebuilt from that document. Loading reads the file, deletes it
 * when it is oversized or will not parse, and refills the collection. Server sync and Outlook
 * import both go through AddOrUpdateAddressBookEntry, which either updates a contact matched by
 * email or ID or appends it to both the collection and the XML. Save writes the XML through a temp
 * file under a static lock. LastContact is moved forward from chat files and an email contacts
 * store, and the collection is then sorted with the current user first and the most recent
 * contacts next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Threading;
using Meziantou.Framework.WPF.Collections;

namespace Calrorio
{
    public class AddressBook : INotifyPropertyChanged
	{
		// Dependency Properties
		public static readonly DependencyProperty HasBeenImportedProperty = DependencyProperty.Register("HasBeenImported", typeof(bool), typeof(AddressBook));

		public static readonly DependencyProperty LastTimeModifiedProperty = DependencyProperty.Register("LastTimeModified", typeof(DateTime), typeof(AddressBook));

		public static readonly DependencyProperty ContactsProperty = DependencyProperty.Register("Contacts", typeof(ConcurrentObservableCollection<Calrorio.Contact>), typeof(AddressBook));

		/// <summary>
		/// Raised when the PropertyChanged event should fire
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Creates the OnPropertyChanged event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Handlers run on whichever thread raises the change, which includes the background
			// threads started by LoadContactsFromSync and LoadContactsAsync.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		/// <summary>
		/// Notifies that a property has changed for events that are subscribed to
		/// </summary>
		/// <param name="propertyName"></param>
		private void NotifyPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Removes duplicates by grouping on the lowercased email, falling back to the lowercased
		/// name, and keeping the first contact of each group. Contacts with neither field all share
		/// one null-keyed group. A non-empty filter is a case-insensitive substring match on name
		/// or email. In both cases the result is ordered newest LastContact first.
		/// </summary>
		public IEnumerable<Contact> GetContacts(string strFilter = null)
		{
			if (string.IsNullOrEmpty(strFilter))
				return (from c in Contacts
						group c by (c.EmailAddress?.ToLower() ?? c.Name?.ToLower()) into g
						select g.First()).OrderByDescending(c => c.LastContact);
			return (from c in Contacts where (c.Name != null && c.Name.ToLower().Contains(strFilter.ToLower())) || (c.EmailAddress != null && c.EmailAddress.ToLower().Contains(strFilter.ToLower())) group c by (c.EmailAddress?.ToLower() ?? c.Name?.ToLower()) into g select g.First()).OrderByDescending(c => c.LastContact);
		}

		/// <summary>
		/// Searches the XML document, not the collection. The email must match exactly, including
		/// case. The first match with a non-empty ID wins, and an empty string means no match was
		/// found.
		/// </summary>
		public string GetUserIDFromEmail(string strEmail)
		{
			foreach (var v in (from c in Book.Descendants("Contact") where c.Element("EmailAddress") != null && c.Element("EmailAddress").Value == strEmail select c))
			{
				if (v.Element("ID") != null && !string.IsNullOrEmpty(v.Element("ID").Value.ToString()))
					return v.Element("ID").Value.ToString();
			}
			return "";
		}

		/// <summary>
		/// The in-memory view of the contacts. LoadContacts rebuilds it from Book, and the add,
		/// update and delete methods change it alongside Book.
		/// </summary>
		private ConcurrentObservableCollection<Calrorio.Contact> Contacts { get; set; }

		public Stats FolderStats = new Stats();

		/// <summary>
		/// Path of the XML file that LoadContactsFile reads and Save writes. The temp file is this
		/// path plus ".tmp".
		/// </summary>
		private string FileName;

		/// <summary>
		/// The XML mirror of the contacts: a root element holding one Contact element per entry. It
		/// is what Save writes and what LoadContacts reads.
		/// </summary>
		public XDocument Book;

		/// <summary>
		/// Set to true only when the file exists, is within the size limit and is being parsed.
		/// </summary>
		public bool HasBeenImported;

		public DateTime LastTimeModified;


		/// <summary>
		/// Static, so one LoadContacts rebuild runs at a time across every AddressBook instance.
		/// _bookLock is also static and likewise serialises Book edits and saves across all
		/// instances.
		/// </summary>
		static object lockobject = new object();
		// separate lock for Book — avoids deadlock between static lockobject and async threads
		private static readonly object _bookLock = new object();


		public AddressBook(string strFileName)
		{
			FileName = strFileName;
			this.Contacts = new ConcurrentObservableCollection<Contact>();
		}

		public bool LoadContactsFile()
		{
			System.IO.FileInfo finfo = new System.IO.FileInfo(FileName);
			if (finfo.Exists)
			{
				// Integer division is used for the log only. A 6,000,000-byte file logs as 5 MB,
				// yet it still exceeds the 5,242,880-byte limit below and is deleted.
				long fileSizeMB = finfo.Length / (1024 * 1024);
				App.LogEvent($"AddressBook.LoadContactsFile: {Path.GetFileName(FileName)} — {finfo.Length:N0} bytes ({fileSizeMB} MB)");

				// Corrupt file — unreadably large. Delete and rebuild from sync.
				if (finfo.Length > 5 * 1024 * 1024)
				{
					App.LogEvent($"AddressBook.LoadContactsFile: {Path.GetFileName(FileName)} is {fileSizeMB} MB — corrupt, deleting and rebuilding");
					// A failed delete is ignored, and the method still resets to an empty book and
					// reports failure.
					try { File.Delete(FileName); } catch { }
					this.HasBeenImported = false;
					ClearBook();
					return false;
				}

				try
				{
					this.HasBeenImported = true;

					this.LastTimeModified = finfo.LastWriteTime;

					// HasBeenImported and LastTimeModified are set before parsing. If the load
					// throws, HasBeenImported is reset and an empty Book is created while the file is deleted.
					Book = XDocument.Load(FileName);
					int contactCount = Book.Root?.Elements("Contact").Count() ?? 0;
					App.LogEvent($"AddressBook.LoadContactsFile: Loaded {contactCount} contacts from {Path.GetFileName(FileName)}");

					LoadContacts();

					return true;
				}
				catch (Exception eee)
				{
					App.LogEvent($"AddressBook.LoadContactsFile: Error loading {Path.GetFileName(FileName)}: {eee.Message}");
					// Corrupt file - delete it so it can be rebuilt
					this.HasBeenImported = false;
					ClearBook();
					File.Delete(FileName);
					return false;
				}
			}
			else
			{
				// A missing file leaves an empty AddressBook root, so later adds and saves have a
				// document to work on.
				this.HasBeenImported = false;
				ClearBook();
				return false;
			}
		}
		public void LoadContactsFromSync(TelmeTo.ServiceReference.TelmeToUser[] contacts)
		{
			// Returns at once. Clearing, adding, saving, sorting and refreshing the UI all happen
			// on the new thread.
			Thread t1 = new Thread(LoadContactsFromSyncAsync);
			t1.Start(contacts);
		}
		private void LoadContactsFromSyncAsync(Object o)
		{
			// Empties both the collection and the XML before the server list is re-added, so
			// contacts absent from the server list disappear.
			lock (_bookLock) { Clear(); ClearBook(); }

			foreach (var contact in (o as TelmeTo.ServiceReference.TelmeToUser[]))
			{
				// Stops as soon as the user logs off. In that case the partial book is neither
				// saved nor sorted.
				if (!App.LoggedOn)
					return;

				// Passing false defers saving. The single Save after the loop writes the whole
				// list at once.
				AddAddressBookEntry(contact, false);
			}

			Save();
			UpdateLastContactFromAllSources();
			Sort();
			UpdateStats();

			try
			{
				// The UI refresh is queued onto the lobby page's dispatcher because this code runs
				// on a worker thread. If LobbyPage is null, no refresh happens.
				App.LobbyPage?.Dispatcher.BeginInvoke(new Action(() =>
				{
					App.LobbyPage?.LoadLobbyListData(true, false);
					App.FoldersPage?.PeoplePage?.RefreshContactsList();
				}));
			}
			catch { }
		}
		/// <summary>
		/// Only the name and email of each contact are sent. The array is sized from the count
		/// taken before the loop starts.
		/// </summary>
		public TelmeTo.ServiceReference.TelmeToUser[] GetContactsForSync()
		{
			TelmeTo.ServiceReference.TelmeToUser[] users = new TelmeTo.ServiceReference.TelmeToUser[Contacts.Count()];
			int i = 0;
			foreach (Contact contact in Contacts)
			{
				users[i] = new TelmeTo.ServiceReference.TelmeToUser();
				users[i].Name = contact.Name;
				users[i].EmailAddress = contact.EmailAddress;
				i++;
			}
			return users;

		}


		private void LoadContactsAsync()
		{
			Thread t1 = new Thread(LoadContacts);
			t1.Start();
		}

		private void LoadContacts()
		{
			LoadContacts(string.Empty);
		}


		/// <summary>
		/// Clears the collection and rebuilds it from every Contact element in Book. Emails are
		/// lowercased, and a DateCreated that fails to parse leaves the default DateTime.
		/// </summary>
		private void LoadContacts(string strFilter)
		{
			lock (lockobject)
			{
				try
				{

					Contacts.Clear();
					foreach (XElement c in (from cc in Book.Descendants("Contact") select cc))
					{
						Contact cont = new Contact();

						if (c.Element("ID") != null)
							cont.ID = c.Element("ID").Value;
						if (c.Element("Name") != null)
							cont.Name = c.Element("Name").Value;
						if (c.Element("EmailAddress") != null)
							cont.EmailAddress = c.Element("EmailAddress").Value?.ToLower();
						DateTime dt = new DateTime();
						if (c.Element("DateCreated") != null)
						{
							DateTime.TryParse(c.Element("DateCreated").Value, out dt);
							cont.DateCreated = dt;
						}
						if (c.Element("FacebookID") != null)
							cont.FacebookID = c.Element("FacebookID").Value;
						if (c.Element("Avatar") != null)
							cont.Avatar = c.Element("Avatar").Value;
						if (c.Element("LargeAvatar") != null)
							cont.LargeAvatar = c.Element("LargeAvatar").Value;
						if (c.Element("SmallAvatar") != null)
							cont.SmallAvatar = c.Element("SmallAvatar").Value;
						if (c.Element("LastContact") != null)
						{
							var val = DateTime.Parse(c.Element("LastContact").Value);
							cont.LastContact = val;
						}
						// Skip deleted contacts
						if (cont.IsDeleted)
							continue;

						// An entry is added only when no contact already has the same email,
						// ignoring case, or, when both emails are null, the same name. The event
						// below still fires for entries that were skipped.
						if ((from cc in Contacts where (cc.EmailAddress != null && cont.EmailAddress != null && 
							cc.EmailAddress.Equals(cont.EmailAddress, StringComparison.OrdinalIgnoreCase)) || (cc.EmailAddress == null && cont.EmailAddress == null && cc.Name == cont.Name) select cc).Count() == 0)
								Contacts.Add(cont);
						if (ContactAddedOrUpdated != null)
						{
							ContactAddedOrUpdated(cont, false);
						}
					}

					// Fix LastContact from the other conversation sources
					UpdateLastContactFromAllSources();
					Sort();
					UpdateStats();
					NotifyPropertyChanged("Contacts");

				}
				catch (Exception ee)
				{
					App.LogException(ee);
				}
			}
		}

		/// <summary>
		/// Updates each contact's LastContact from the chat storage folder and
		/// from contacts.xml so contacts with recent messages sort to the top.
		/// </summary>
		private void UpdateLastContactFromAllSources()
		{
			try
			{
				// Pre-load contacts.xml for fast O(1) email lookups (optional — may not be available)
				Dictionary<string, DateTime> contactsXmlLookup = null;
				try
				{
					if (EmailLibrary.EmailMasterPage.MasterPage != null)
					{
						string emailRoot = EmailLibrary.EmailMasterPage.MasterPage.EmailRootDirectory;
						if (!string.IsNullOrEmpty(emailRoot))
						{
							string contactsFile = System.IO.Path.Combine(emailRoot, "Contacts", "contacts.xml");
							if (System.IO.File.Exists(contactsFile))
							{
								// FileShare.ReadWrite lets the read go ahead while another writer
								// still has the file open.
								using (var fs = new System.IO.FileStream(contactsFile,
									System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
								{
									var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(EmailLibrary.EmailContactsManager.ContactsDataStore));
									var store = serializer.ReadObject(fs) as EmailLibrary.EmailContactsManager.ContactsDataStore;
									if (store?.Contacts != null)
									{
										contactsXmlLookup = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
										foreach (var ec in store.Contacts)
										{
											// Entries without an email or with an unset
											// LastContact are left out. A repeated email keeps the
											// last value read.
											if (!string.IsNullOrEmpty(ec.EmailAddress) && ec.LastContact > DateTime.MinValue)
												contactsXmlLookup[ec.EmailAddress] = ec.LastContact;
										}
									}
								}
							}
						}
					}
				}
				catch { /* contacts.xml may be locked/in-use — skip XML lookup, fall back to chat folder */ }

				// LastContact only moves forward. If the newest file in the contact's chat folder,
				// or the contacts.xml date, is later than the stored value, the later time
				// replaces it. An older time never does.
				foreach (Contact c in Contacts)
				{
					DateTime mostRecent = c.LastContact;

					// Check filesystem
					try
					{
						if (!string.IsNullOrEmpty(c.ID))
						{
							var chatDir = new DirectoryInfo(App.GetChatStoragePath(c.ID));
							if (chatDir.Exists)
							{
								// The newest write time among the chat files stands for the last
								// conversation.
								var latestFile = chatDir.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
								if (latestFile != null && latestFile.LastWriteTime > mostRecent)
									mostRecent = latestFile.LastWriteTime;
							}
						}
					}
					catch { }

					// Check contacts.xml LastContact (set by EmailLibrary)
					if (contactsXmlLookup != null && !string.IsNullOrEmpty(c.EmailAddress)
						&& contactsXmlLookup.TryGetValue(c.EmailAddress, out var xmlDate) && xmlDate > mostRecent)
						mostRecent = xmlDate;


					// Update if found a more recent timestamp
					if (mostRecent > c.LastContact)
						c.LastContact = mostRecent;
				}
			}
			catch (Exception ee) { App.LogException(ee, "UpdateLastContactFromAllSources"); }
		}

		public void Sort()
		{
			Contacts.Sort(new LastContactComparer());
		}

		public class LastContactComparer : IComparer<Contact>
		{
			/// <summary>
			/// Null contacts sort last. The current user, matched by exact email, sorts first. The
			/// rest are ordered by LastContact, descending: if first is later than second the
			/// result is -1, so first comes earlier.
			/// </summary>
			public int Compare(Contact first, Contact second)
			{
				if (first == null && second == null) return 0;
				if (first == null) return 1;
				if (second == null) return -1;

				// Current user always first
				bool firstIsUser = first.EmailAddress == App.CurrentUserEmail;
				bool secondIsUser = second.EmailAddress == App.CurrentUserEmail;
				if (firstIsUser && secondIsUser) return 0;
				if (firstIsUser) return -1;
				if (secondIsUser) return 1;

				// Most recent first
				if (first.LastContact > second.LastContact) return -1;
				if (first.LastContact < second.LastContact) return 1;
				return 0;
			}
		}

		/// <summary>
		/// Sets IsDeleted first, then removes matching XML elements. With no name, every element
		/// with the same exact email is removed; otherwise both email and name must match.
		/// </summary>
		public void DeleteAddressBookEntry(Contact contact)
		{
			try
			{
				contact.IsDeleted = true;

				if (string.IsNullOrEmpty(contact.Name))
					// Remove only by email address, if name is null or empty
					(from c in Book.Descendants("Contact") where c.Element("EmailAddress") != null && c.Element("EmailAddress").Value == contact.EmailAddress select c).Remove();
				else
					(from c in Book.Descendants("Contact") where c.Element("EmailAddress") != null && c.Element("EmailAddress").Value == contact.EmailAddress && c.Element("Name") != null && c.Element("Name").Value == contact.Name select c).Remove();
			}
			catch (Exception ee)
			{
				// On failure the contact stays flagged as deleted but remains in the collection,
				// and nothing is saved.
				MessageWindow.ShowMessageWindow(ee.ToString());
				return;
			}

			Contacts.Remove(contact);
			Save();
		}

		public event ContactAddedOrUpdatedHandler ContactAddedOrUpdated;
		/// <summary>
		/// bNew is passed as true after an append, and also from the dispatched notice inside
		/// UpdateContact. It is false from LoadContacts and from the update path of
		/// AddOrUpdateAddressBookEntry.
		/// </summary>
		public delegate void ContactAddedOrUpdatedHandler(Contact contact, bool bNew);
		public event ImportErrorHandler ImportError;
		public delegate void ImportErrorHandler(String strErrorMessage);

		public void AddAddressBookEntry(TelmeTo.ServiceReference.TelmeToUser user, bool bSaveBook = true)
		{

			Contact contact = new Contact(user);

			AddOrUpdateAddressBookEntry(contact, bSaveBook);
		}

		public void AddAddressBookEntry(Contact contact)
		{

			AddOrUpdateAddressBookEntry(contact, true);
		}

		/// <summary>
		/// A false result tells AddOrUpdateAddressBookEntry to append the contact as new. That
		/// happens when Book is null or no existing contact matches. A contact with no email
		/// returns true without changes, so the caller neither adds nor updates it.
		/// </summary>
		private bool UpdateContact(Contact contact, bool bSave)
		{
			if (Book == null)
				return false;

			// Skip contacts without an email address
			if (string.IsNullOrEmpty(contact.EmailAddress))
				return true;

			try
			{
				// Lowercases the email on the caller's object too, so the same instance is stored
				// or raised in events afterwards.
				contact.EmailAddress = contact.EmailAddress.ToLower();

				if (string.IsNullOrEmpty(contact.EmailAddress))
					return false;

				contact.Name = contact.Name;
				if (string.IsNullOrEmpty(contact.Name))
					contact.Name = contact.EmailAddress.Substring(0, contact.EmailAddress.IndexOf('@'));
				if (!string.IsNullOrEmpty(contact.Name))
					contact.Name = contact.Name.Trim();

				// This lookup goes through this instance's Contacts. The first contact
				// matching by email (ignoring case) or by equal ID is the one updated.
				var r = from c in Contacts where ((c.EmailAddress != null && c.EmailAddress.Equals(contact.EmailAddress, StringComparison.OrdinalIgnoreCase)) || (c.ID != null && c.ID == contact.ID)) select c;

				// A match is the first contact whose email equals the incoming one, ignoring case,
				// or whose ID equals the incoming ID.
				if (r.Count() == 0)
					return false;

				Contact contactExisting = r.ElementAt(0);

				contactExisting.ID = contact.ID;
				contactExisting.EmailAddress = contact.EmailAddress;

				// Skip updating name if the contact was manually edited
				if (!contact.IsEdited)
				{
					if (string.IsNullOrEmpty(contact.Name))
						contactExisting.Name = contact.EmailAddress.Substring(0, contact.EmailAddress.IndexOf('@'));
					else
						contactExisting.Name = contact.Name;
				}

				if (!string.IsNullOrEmpty(contact.FacebookID))
				{
					contactExisting.FacebookID = contact.FacebookID;
				}

				// The avatars are overwritten even when the incoming values are null. FacebookID,
				// by contrast, is only replaced when it is non-empty.
				contactExisting.Avatar = contact.Avatar;
				contactExisting.SmallAvatar = contact.SmallAvatar;
				contactExisting.LargeAvatar = contact.LargeAvatar;
				// Only update LastContact if the new value is more recent.
				var oldLastContact = contactExisting.LastContact;
				// Keeps the later of the two times and writes it back into the incoming contact as
				// well, so the event sent below carries the same value.
				if (oldLastContact > contact.LastContact)
					contact.LastContact = oldLastContact;
				contactExisting.LastContact = contact.LastContact;
				lock (_bookLock)
				{
					// Finds the XML element separately, by email ignoring case or by a non-empty
					// ID. If no element matches, only the in-memory contact changes.
					var el = Book.Root?.Elements("Contact").FirstOrDefault(x =>
						(x.Element("EmailAddress") != null && x.Element("EmailAddress").Value.Equals(contact.EmailAddress, StringComparison.OrdinalIgnoreCase)) ||
						(!string.IsNullOrEmpty(contact.ID) && x.Element("ID") != null && x.Element("ID").Value == contact.ID));
					if (el != null)
					{
						el.SetElementValue("ID", contactExisting.ID);
						el.SetElementValue("Name", contactExisting.Name);
						el.SetElementValue("EmailAddress", contactExisting.EmailAddress);
						el.SetElementValue("FacebookID", contactExisting.FacebookID);
						el.SetElementValue("Avatar", contactExisting.Avatar);
						el.SetElementValue("SmallAvatar", contactExisting.SmallAvatar);
						el.SetElementValue("LargeAvatar", contactExisting.LargeAvatar);
						el.SetElementValue("LastContact", contactExisting.LastContact);
					}
				}
				Action action = delegate
				{
					if (ContactAddedOrUpdated != null)
					{
						ContactAddedOrUpdated(contact, true);
					}
				};

				// Queued to the folders page's dispatcher, so it runs after this method returns.
				// The caller then raises the event again with bNew false.
				App.FoldersPage?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);

				if (bSave)
					Save();

			}
			catch (Exception ee)
			{
				var s = ee.Message;
			}

			// contact updated
			return true;
		}

		/// <summary>
		/// Also called by Save, so the count tracks the collection after every save.
		/// </summary>
		public void UpdateStats()
		{
			this.FolderStats.ContactCount = Contacts.Count();
			NotifyPropertyChanged("Contacts");
		}

		public void ClearContacts()
		{
			// Replaces the collection with a new instance. Clear, by contrast, empties the
			// instance already in use.
			this.Contacts = new ConcurrentObservableCollection<Contact>();
		}

		public void ClearBook()
		{
			// Gives the document the root shape that Save, AddOrUpdateAddressBookEntry and Reset
			// expect.
			Book = new XDocument();
			Book.Add(new XElement("AddressBook"));
		}

		
		public delegate void FacebookPagesUpdatedHandler(List<PageResult> FacebookPages);
		/// <summary>
		/// Raised when the FacebookPages have been updated
		/// </summary>
		public event FacebookPagesUpdatedHandler FacebookPagesUpdated;

		private List<PageResult> _FacebookPages;
		public List<PageResult> FacebookPages
		{
			get
			{
				return _FacebookPages;
			}
			set
			{
				_FacebookPages = value;
			}

		}


		public delegate void FacebookGroupsUpdatedHandler(List<GroupResult> FacebookUserGroups);
		/// <summary>
		/// Raised when the FacebookGroups have been updated
		/// </summary>
		public event FacebookGroupsUpdatedHandler FacebookGroupsUpdated;

		public List<GroupResult> FacebookUserGroups { get; set; }

		/// <summary>
		/// Stores the list and raises the event synchronously on the caller's thread.
		/// SetFacebookPages works the same way.
		/// </summary>
		public void SetFacebookUserGroups(List<GroupResult> facebookUserGroups)
		{
			FacebookUserGroups = facebookUserGroups;

			if (FacebookGroupsUpdated != null)
			{
				FacebookGroupsUpdated(FacebookUserGroups);
			}
		}


		public void SetFacebookPages(List<PageResult> facebookPages)
		{
			FacebookPages = facebookPages;

			if (FacebookPagesUpdated != null)
			{
				FacebookPagesUpdated(FacebookPages);
			}

		}

		public string Error { get; set; }

		/// <summary>
		/// When bSave is true, the contact is sorted into place and the file is written. Bulk
		/// callers pass false and call Save once at the end.
		/// </summary>
		public void AddOrUpdateAddressBookEntry(Contact contact, bool bSave = true)
		{
			try
			{
				// Only update if Contact is already in address book
				if (UpdateContact(contact, bSave))
				{
					NotifyPropertyChanged("Contacts");

					if (ContactAddedOrUpdated != null)
					{
						ContactAddedOrUpdated(contact, false);
					}

					return;
				}

				Contacts.Add(contact);


				if (ContactAddedOrUpdated != null)
				{
					ContactAddedOrUpdated(contact, true);
				}
				// Sorting is skipped during bulk loads. The bulk callers sort, where they do,
				// after their loop.
				if (bSave)
					Sort();

				lock (_bookLock)
				{
					// Recreates an empty root if Book was never loaded, so the duplicate check and
					// Add below have a root to work on.
					if (Book == null || Book.Root == null)
						ClearBook();

					var emailLower = contact.EmailAddress?.ToLower();
					bool bAlreadySaved = false;
					// Check for duplicates by email OR by ID (avoids duplicate entries with same name but no email)
					if (!string.IsNullOrEmpty(emailLower) || !string.IsNullOrEmpty(contact.ID))
					{
						// The XML may already hold the entry even though the collection did not.
						// Matching by email, ignoring case, or by non-empty ID prevents a second
						// element.
						bAlreadySaved = Book.Root.Elements("Contact").Any(c =>
							(!string.IsNullOrEmpty(emailLower) && c.Element("EmailAddress")?.Value != null && c.Element("EmailAddress").Value.Equals(emailLower, StringComparison.OrdinalIgnoreCase)) ||
							(!string.IsNullOrEmpty(contact.ID) && !string.IsNullOrEmpty(c.Element("ID")?.Value) && c.Element("ID").Value == contact.ID));
					}
					if (!bAlreadySaved)
					{
						Book.Root.Add(
							new XElement("Contact",
								new XElement("ID", contact.ID),
								new XElement("Name", contact.Name),
								new XElement("EmailAddress", contact.EmailAddress),
								new XElement("DateAdded", DateTime.Now),
								new XElement("FacebookID", contact.FacebookID),
								new XElement("Avatar", contact.Avatar),
								new XElement("SmallAvatar", contact.SmallAvatar),
								new XElement("LargeAvatar", contact.LargeAvatar),
								new XElement("LastContact", contact.LastContact)
				   ));
					}
					// Save runs while this lock is held, and Save sees that the current thread
					// already owns the lock.
					if (bSave)
						Save();
				}
			}
			catch (Exception ee)
			{
				Error = ee.Message;
				App.LogException(ee);
			}
		}

		public void Save()
		{
			// Reentrant-safe: if already inside a _bookLock (e.g. when called from AddOrUpdateAddressBookEntry)
			// don't double-acquire — but DO still write the file (the outer caller may be exiting before the write happens)
			bool wasLocked = Monitor.IsEntered(_bookLock);
			// Acquires and releases the lock only when this call is the one that took it. A nested
			// call leaves the release to its caller.
			if (!wasLocked) Monitor.Enter(_bookLock);
			try
			{
				if (Book == null) return;
				// Safety: never save corrupt data
				int contactCount = Book.Root?.Elements("Contact").Count() ?? 0;
				// With more than 5000 Contact elements the method returns without writing, so the
				// file on disk stays unchanged.
				if (contactCount > 5000)
				{
					App.LogEvent($"AddressBook.Save: ABORTING — {Path.GetFileName(FileName)} has {contactCount} contacts (likely corrupt). Max expected: ~500.");
					return;
				}

				// Write to temp file first, then swap — avoids "Used by another process"
				string tempFile = FileName + ".tmp";
				Book.Save(tempFile);
				// There are four copy attempts, with waits of 0, 50, 150 and 400 ms, about 600 ms
				// in total, before the failure is logged.
				int[] delays = { 0, 50, 150, 400 };
				bool copied = false;
				IOException lastError = null;
				for (int retry = 0; retry < delays.Length; retry++)
				{
					if (delays[retry] > 0) Thread.Sleep(delays[retry]);
					try { File.Copy(tempFile, FileName, true); copied = true; break; }
					catch (IOException ioe) { lastError = ioe; }
				}
				if (!copied)
				{
					App.LogEvent($"AddressBook.Save: File.Copy failed after retry — {lastError.Message}");
				}
				// The temp file is removed whether or not the copy succeeded.
				try { File.Delete(tempFile); } catch { }
				UpdateStats();
			}
			catch (Exception saveEx)
			{
				App.LogEvent($"AddressBook.Save failed (non-fatal): {saveEx.Message}");
			}
			finally
			{
				if (!wasLocked) Monitor.Exit(_bookLock);
			}
		}

		public void Clear()
		{
			Contacts.Clear();
		}

		public void Reset()
		{
			// Only a file name containing "facebook", case-sensitive, can be reset. All Contact
			// elements are removed and the emptied book is saved. Any other file throws.
			if (FileName.Contains("facebook"))
			{
				(from c in Book.Descendants("Contact") select c).Remove();
				Contacts.Clear();

				this.Save();
			}
			else
				throw new Exception("Not implemented");
		}

		public int ImportOutlookContacts()
		{
			try
			{
				// Creates the COM object from this class ID and casts it to the Outlook
				// Application interface.
				Type appType = Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
				var outlookApp = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(appType);
				var allContactFolder = outlookApp.GetNamespace("MAPI").
					GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
				var items = allContactFolder.Items;
				int itemCount = 0;
				int contactCount = 0;

				// COM Items are 1-based, so the loop runs from 1 through Count.
				for (int i = 1; i < items.Count + 1; i++)
				{
					try
					{
						// Items that are not contact items fail this cast. They are logged and
						// skipped and do not count.
						Microsoft.Office.Interop.Outlook.ContactItem contact = (Microsoft.Office.Interop.Outlook.ContactItem)items[i];

						// Each filled email slot becomes its own contact, so one Outlook item can
						// add up to three entries.
						if (!string.IsNullOrEmpty(contact.Email1Address))
						{
							Contact c = new Contact();
							c.Name = contact.FullName;
							c.EmailAddress = contact.Email1Address;
							AddOrUpdateAddressBookEntry(c, false);
							contactCount++;
						}
						if (!string.IsNullOrEmpty(contact.Email2Address))
						{
							Contact c = new Contact();
							c.Name = contact.FullName;
							c.EmailAddress = contact.Email2Address;
							AddOrUpdateAddressBookEntry(c, false);
							contactCount++;
						}
						if (!string.IsNullOrEmpty(contact.Email3Address))
						{
							Contact c = new Contact();
							c.Name = contact.FullName;
							c.EmailAddress = contact.Email3Address;
							AddOrUpdateAddressBookEntry(c, false);
							contactCount++;
						}

						itemCount++;
					}
					catch (Exception ee)
					{
						App.LogException(ee);
					}
				}

				Save();

				// Returns the number of items processed, not the number of contacts added. Two
				// items, one of them with two emails, give contactCount 3 but a return value of 2.
				return itemCount;

			}
			catch (Exception ee)
			{
				string scontents = ee.Message;

				// When the error text contains this code, it is replaced by a message asking the
				// user to close Outlook.
				if (scontents.Contains("80080005"))
					scontents = @"Error importing Outlook contacts.  If Outlook is currently open, please close it and try again";

				if (ImportError != null)
				{
					ImportError(scontents);
				}
			}
			// Reached only after a failure, which is reported through ImportError rather than
			// thrown.
			return 0;
		}
	}
}
