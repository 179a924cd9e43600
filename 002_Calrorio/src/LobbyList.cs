/*
 * Keeps the lobby's collection of list items, built from the contact book, from channels when
 * ShowChannels is on, and from senders of unviewed packages. LoadLobbyListItems creates the
 * collection on first use and adds any contact or channel whose ID is not yet present. It then
 * flags senders through AddUnviewedVeamSendersToFlaggedContacts and asks the lobby page to sort.
 * SortedView exposes the collection's default view ordered by flag and then by recency. Changing
 * ShowChannels updates the lobby page's checkbox and reloads the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Linq;
using System.Collections.Generic;

using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    public class LobbyList : INotifyPropertyChanged
    {
        static object lockobject = new object();

        bool _ShowChannels = false;
        /// <summary>
        /// The setter also sets the lobby page checkbox and reruns LoadLobbyListItems, so
        /// App.LobbyPage must exist before the first set. Setting the same value again still
        /// reloads.
        /// </summary>
        public bool ShowChannels
        {
            get
            {
                return _ShowChannels;
            }
            set
            {
                _ShowChannels = value;

                App.LobbyPage.chkShowChannels.IsChecked = value;
                LoadLobbyListItems();
            }
        }


        private ObservableCollection<LobbyListItem> _LobbyListItems = null;

        public LobbyList()
        {
        }

        /// <summary>
        /// Replaces the collection with an empty one rather than null. A later LoadLobbyListItems
        /// therefore refills it but returns false, and SortedView adds its sort rules again to the
        /// new collection's default view.
        /// </summary>
        public void ClearListItems()
        {
            _LobbyListItems = new ObservableCollection<LobbyListItem>();
        }

        /// <summary>
        /// Returns the first item whose ID matches, or null when none matches or the collection has
        /// not been created. The current user is not searched for: each call builds a new item from
        /// App.CurrentUser, so changes to that item do not reach the list. Any exception is logged
        /// and yields null.
        /// </summary>
        public LobbyListItem LookupLobbyListItem(string strLobbyListItemID, bool bUpdateLastContactTime = false)
        {
            try
            {
                if (strLobbyListItemID == App.CurrentUserID)
                {
                    return new LobbyListItem(new Contact(App.CurrentUser));
                }
                if (LobbyListItems == null)
                {
                    return null;
                }
                foreach (LobbyListItem lobbyitem in LobbyListItems)
                {
                    if (lobbyitem.ID == strLobbyListItemID)
                    {
                        return lobbyitem;
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                App.LogException(Ex, "LookupLobbyListItem");
                return null;
            }
        }

        /// <summary>
        /// Returns a new list of the flagged items, leaving out items with a null ID and the
        /// current user's item. Before the collection exists it returns an empty list.
        /// </summary>
        public List<LobbyListItem> GetFlaggedLobbyListItems()
        {
            if (_LobbyListItems == null)
            {
                return new List<LobbyListItem>();
            }
            return LobbyListItems.Where(item => item.ID != null && item.NotificationFlag && item.ID != App.CurrentUser.ID).ToList();
        }

        /// <summary>
        /// Flags each item whose ID matches the owner of an unviewed package on the folders page.
        /// An owner with no item gets a new contact item built from the package's owner name, email
        /// and ID, flagged and with LastContact set to now, so it sorts near the top. Later
        /// packages from the same owner then find that item instead of adding another. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void AddUnviewedVeamSendersToFlaggedContacts()
        {
            try
            {
                if (App.FoldersPage?.InFolderPage == null || LobbyListItems == null)
                {
                    return;
                }
                var unviewedItems = App.FoldersPage.InFolderPage.GetUnviewedItems();
                if (unviewedItems == null)
                {
                    return;
                }
                foreach (SSPackageListItem package in unviewedItems.ToList())
                {
                    string userid = package.OwnerID;
                    LobbyListItem foundItem = LobbyListItems.Where(c => c.ID == userid).FirstOrDefault();

                    if (foundItem != null)
                    {
                        foundItem.NotificationFlag = true;
                    }
                    else
                    {
                        App.LobbyPage.LogEvent("user not found id:" + package.OwnerID + " name:" + package.OwnerName + " email:" + package.OwnerEmail);
                        LobbyListItem item = new LobbyListItem(new Contact(package.OwnerName, package.OwnerEmail, package.OwnerID));
                        item.NotificationFlag = true;
                        item.LastContact = DateTime.Now;
                        LobbyListItems.Add(item);
                    }
                }
            }
            catch (Exception Ex)
            {
                App.LogException(Ex);
            }
        }

        /// <summary>
        /// Returns true only on the call that creates the collection. Each contact other than the
        /// current user is added when no item has its ID. When ShowChannels is on, each channel in
        /// the default channel set is added on the same terms. No line in this method removes
        /// items.
        /// </summary>
        public bool LoadLobbyListItems(bool bIncludeSelf = false)
        {
            App.LogEvent("***LoadLobbyListItems***");

            bool bInitializing = false;

            if (_LobbyListItems == null)
            {
                _LobbyListItems = new ObservableCollection<LobbyListItem>();
                bInitializing = true;
            }

            foreach (Contact contact in App.ContactsBook.GetContacts())
            {
                if (contact.ID != App.CurrentUserID)
                {
                    LobbyListItem foundItem = LobbyListItems.Where(c => c.ID == contact.ID).FirstOrDefault();

                    if (foundItem == null)
                    {
                        LobbyListItems.Add(new LobbyListItem(contact));
                    }
                }
            }



            if (ShowChannels)
            {
                IEnumerable<SSChannel> channels = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.Default);
                if (channels != null)
                {
                    foreach (SSChannel channel in channels)
                    {
                        LobbyListItem foundItem = LobbyListItems.Where(c => c.ID == channel.ID).FirstOrDefault();

                        if (foundItem == null)
                        {
                            LobbyListItems.Add(new LobbyListItem(channel));
                        }
                    }
                }
            }


            // Runs after the merge, so a sender can match a contact item added just above. It may
            // also add items for unknown senders before the sort.
            AddUnviewedVeamSendersToFlaggedContacts();

            App.LobbyPage.SortLobbyList(true);

            return bInitializing;
        }


        /// <summary>
        /// Sort rules are added only when the default view has none, so repeated reads do not stack
        /// duplicates. Flagged items come first, because true sorts above false in descending
        /// order; then newer LastContact, then newer LastNotification. For example, of two flagged
        /// items the one contacted later is listed first.
        /// </summary>
        public ICollectionView SortedView
        {
            get
            {
                var sortedView = CollectionViewSource.GetDefaultView(LobbyListItems);
                if (sortedView.SortDescriptions.Count == 0)
                {
                    sortedView.SortDescriptions.Add(new SortDescription("NotificationFlag", ListSortDirection.Descending));
                    sortedView.SortDescriptions.Add(new SortDescription("LastContact", ListSortDirection.Descending));
                    sortedView.SortDescriptions.Add(new SortDescription("LastNotification", ListSortDirection.Descending));
                }
                return sortedView;
            }
        }


        public ObservableCollection<LobbyListItem> LobbyListItems
        {
            get
            {
                return _LobbyListItems;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
