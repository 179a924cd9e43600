/*
 * Keeps one user's list of package items in memory, offers many filtered and sorted views of it,
 * and saves it to and loads it from an XML file with DataContractSerializer. Service packages
 * enter through UpdatePackages, which passes each one to UpdateOrAddPackage and then writes the
 * file once. Items built from folders may be dropped by ArchiveItem before they are merged.
 * FilterCommand turns a command word into one of the LINQ views and sets EmptyListMessage to
 * match. All file reads and writes share one static lock, and a lazily built ID dictionary is
 * dropped whenever the update or remove methods change the list.
 */
using Meziantou.Framework.WPF.Collections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;

namespace TelmeTo
{

    /// <summary>
    /// Only the members marked DataMember in this class, PackageListItems and LastUidIndex, are
    /// written by the DataContractSerializer used below. On read, that serializer builds the object
    /// without running constructors or field initializers. The other fields of a loaded list
    /// (EmptyListMessage, the ID lists, User, the index) therefore start as null or zero.
    /// </summary>
    [Serializable()]
    [DataContract(Name = "SSPackageList", Namespace = "http://www.packagehub.example")]

    public class SSPackageList : ServiceReference.TelmeToManifest, INotifyPropertyChanged
    {
        /// <summary>
        /// The master list behind every view; ConcurrentObservableCollection lets it change off the
        /// UI thread while bound WPF views follow. Most views read it through
        /// UnarchivedPackageListItems. A few read it directly and so include archived items: the
        /// summary, email and search views, the counts and the update times.
        /// </summary>
        [DataMember]
        public ConcurrentObservableCollection<SSPackageListItem> PackageListItems = new ConcurrentObservableCollection<SSPackageListItem>();
        /// <summary>
        /// Filled only by BuildFilters, with "All" as the first entry, and null until that runs.
        /// AddItemToSendersList and AddItemToThreadsList therefore need BuildFilters to have run
        /// first.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SSContact> SendersList;
        public System.Collections.ObjectModel.ObservableCollection<string> ThreadsList;
        private IEnumerable<SSPackageListItem> _UnarchivedPackageListItems = null;
        /// <summary>
        /// Overwritten by every FilterCommand call; the commands "sent", "inbox" and
        /// "unviewedinbox" leave it as "no match: " plus the command.
        /// </summary>
        public string EmptyListMessage = "no emails to display";
        public int NewPackageCount;
        private List<string> NewPackageIds = new List<string>();
        public int FlaggedPackageCount;
        private List<string> FlaggedPackageIds = new List<string>();
        /// <summary>
        /// Both XML readers assign this just before ReadObject. During and after a read it holds
        /// the folder of the most recent read, shared by all instances.
        /// </summary>
        public static string LocalStoragePathHack;
        /// <summary>
        /// While false, DownloadPackagesIfRequired logs only the packages it approves and drops its
        /// per-package trace line.
        /// </summary>
        private bool bLog_DownloadPackagesIfRequired = false;
        /// <summary>
        /// Set by UpdatePackages and used by PackageListXMLFile to pick the file name. It is not a
        /// data member, so a list loaded from disk has it null until UpdatePackages runs.
        /// </summary>
        public ServiceReference.TelmeToUser User;
        private List<SSPackageListItem> CurrentPackageListItems;
        /// <summary>
        /// Static, so each four-argument constructor call or four-argument read replaces the value
        /// for every instance.
        /// </summary>
        public static string RootContactsStoragePath { get; set; }
        public static string RootImagePath { get; set; }
        /// <summary>
        /// Rebuilds the Where query on every get and stores it in the field. The query is deferred,
        /// so each enumeration reads the current Archived flags and list contents rather than a
        /// snapshot.
        /// </summary>
        private IEnumerable<SSPackageListItem> UnarchivedPackageListItems
        {
            get
            {
                _UnarchivedPackageListItems = PackageListItems.Where(p => !p.Archived);
                return _UnarchivedPackageListItems;
            }
        }

        /// <summary>
        /// Refreshes the cached query field without returning it; the readers and the writer call
        /// it after loading or saving. The property getter rebuilds the same query on its own, so
        /// this call only sets the field ahead of the first get.
        /// </summary>
        public void UpdateUnarchivedItemsList()
        {
            _UnarchivedPackageListItems = PackageListItems.Where(p => !p.Archived);
        }

        /// <summary>
        /// Static list shared by all instances and used by GetPreviousPackage and GetNextPackage;
        /// it is set from outside and may be null.
        /// </summary>
        private static List<SSPackageListItem> _CurrentPackageList = null;
        public static List<SSPackageListItem> CurrentPackageList
        {
            get
            {
                return _CurrentPackageList;
            }
            set
            {
                _CurrentPackageList = value;
            }
        }

        /// <summary>
        /// Finds CurrentItem by reference, not by ID, and steps back one without wrapping. With
        /// [A,B,C], B gives A and A gives null. An item not in the list leaves Index at Count, so
        /// it gives C. A neighbour with the same ID as CurrentItem also gives null, and any
        /// exception, such as a null CurrentItem reaching .ID, becomes null.
        /// </summary>
        public static SSPackageListItem GetPreviousPackage(SSPackageListItem CurrentItem)
        {
            try
            {
                if (CurrentPackageList == null || CurrentPackageList.Count == 0)
                {
                    return null;
                }
                int Index = CurrentPackageList.Count;
                for (int i = 0; i < CurrentPackageList.Count; i++)
                {
                    if (CurrentPackageList[i] == CurrentItem)
                    {
                        Index = i;
                        break;
                    }
                }
                if (Index > 0)
                {
                    Index--;
                    SSPackageListItem NewPackageListItem = CurrentPackageList[Index];
                    if (NewPackageListItem.ID != CurrentItem.ID)
                        return NewPackageListItem;
                    else return null;
                }
                return null;
            }
            catch (Exception Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same reference search, but steps forward and wraps. With [A,B,C], A gives B and
        /// C wraps to A. An item that is not found starts from Index -1, so it gives A. A one-item
        /// list holding CurrentItem wraps to itself, and the same-ID check then returns null.
        /// </summary>
        public static SSPackageListItem GetNextPackage(SSPackageListItem CurrentItem)
        {
            try
            {
                if (CurrentPackageList == null || CurrentPackageList.Count == 0)
                {
                    return null;
                }
                int Index = -1;
                for (int i = 0; i < CurrentPackageList.Count; i++)
                {
                    if (CurrentPackageList[i] == CurrentItem)
                    {
                        Index = i;
                        break;
                    }
                }
                Index++;
                if (Index >= CurrentPackageList.Count)
                    Index = 0;
                SSPackageListItem NewPackageListItem = CurrentPackageList[Index];
                if (NewPackageListItem.ID != CurrentItem.ID)
                    return NewPackageListItem;
                else return null;
            }
            catch (Exception Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a command word to a view; any word not listed is taken as a channel name for
        /// GetItemsForChannel. "ready" and "cached" give the same view, as do "new" and "unviewed",
        /// and "sent" returns the recent view. The message is set before the switch, so unlisted
        /// words keep "no match: " plus the word.
        /// </summary>
        public IEnumerable<SSPackageListItem> FilterCommand(string strCommand, object parameter = null)
        {
            EmptyListMessage = "no match: " + strCommand;

            switch (strCommand)
            {
                case "flagged": EmptyListMessage = "nothing flagged"; return GetFlaggedItems();
                case "available": EmptyListMessage = "none available"; return GetAvailableItems();
                case "ready": EmptyListMessage = "nothing cached"; return GetCachedItems();
                case "cached": EmptyListMessage = "nothing cached"; return GetCachedItems();
                case "queued": EmptyListMessage = "nothing queued"; return GetQueuedItems();
                case "sent": return GetRecentItems();
                case "pending": EmptyListMessage = "none pending"; return GetPendingItems();
                case "new": EmptyListMessage = "nothing unviewed"; return GetUnviewedItems();
                case "unviewed": EmptyListMessage = "nothing unviewed"; return GetUnviewedItems();
                case "unviewedcached": EmptyListMessage = "nothing unviewed"; return GetCachedAndUnviewedItems();
                case "feed": EmptyListMessage = "empty feed"; return GetFeedItems();
                case "recent": EmptyListMessage = "nothing recent"; return GetRecentItems();
                case "unviewedinbox": return GetUnviewedPersonalItems();
                case "inbox": return GetPersonalItems();
                default: return GetItemsForChannel(strCommand);
            }
        }

        /// <summary>
        /// LINQ sorts are stable, so the second OrderBy becomes the main key and the first survives
        /// only as a tie-breaker. The item with the earliest LastFacebookAutoPost wins, and ties go
        /// to the earliest LastFacebookPostAttempt. An empty unarchived set gives null.
        /// </summary>
        public SSPackageListItem GetNextItemToPost()
        {
            return UnarchivedPackageListItems.OrderBy(p => p.LastFacebookPostAttempt).OrderBy(p => p.LastFacebookAutoPost).FirstOrDefault();
        }

        /// <summary>
        /// Includes archived items. After the chained stable sorts, DateCreated descending is the
        /// main key and DateReceived descending breaks ties; the repeated DateCreated sort changes
        /// nothing. An nLimit of 0 means no limit, and a negative nLimit makes Take return nothing.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetAllItems(int nLimit = 0)
        {
            if (nLimit == 0)
            {
                return PackageListItems.OrderByDescending(p => p.DateReceived).OrderByDescending(p => p.DateCreated).OrderByDescending(p => p.DateCreated);
            }
            else return PackageListItems.OrderByDescending(p => p.DateReceived).OrderByDescending(p => p.DateCreated).OrderByDescending(p => p.DateCreated).Take(nLimit);
        }

        /// <summary>
        /// Keys on NewMessageIds, the public property, so a null or empty id list, as on a freshly
        /// loaded list, gives an empty result. Items still downloading are left out.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetUnviewedPersonalItems()
        {
            return GetNewItems(NewMessageIds).Where(p => p.IsPersonal == true && p.CurrentlyDownloading == false).OrderByDescending(p => p.DateCreated).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetPersonalItems()
        {
            return UnarchivedPackageListItems.Where(p => p.IsPersonal == true).OrderByDescending(p => p.DateCreated).OrderByDescending(p => p.DateCreated); ;
        }

        public IEnumerable<SSPackageListItem> GetFeedItems(int nLimit = 0)
        {
            if (nLimit == 0)
            {
                return UnarchivedPackageListItems.OrderBy(p => p.FeedOrder);
            }
            else return UnarchivedPackageListItems.OrderBy(p => p.FeedOrder).Take(nLimit);
        }
        /// <summary>
        /// Reads the full list, archived items included. It picks items whose summary was not
        /// fetched or whose subject is empty or the literal "no subject", newest first, at most
        /// pageSize of them.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetPackagesForSummaryUpdate(int pageSize)
        {
            return PackageListItems.Where(p => !p.SummaryFetched || string.IsNullOrEmpty(p.Subject) || p.Subject == "no subject")
            .OrderByDescending(p => p.DateCreated).Take(pageSize);
        }

        /// <summary>
        /// Skips null entries, which the other views do not, and includes archived items.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetEmailItems()
        {
            if (PackageListItems == null)
            {
                return Enumerable.Empty<SSPackageListItem>();
            }

            return PackageListItems.Where(p => p!=null).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetRecentItems(int nLimit = 0)
        {
            if (nLimit == 0)
            {
                return UnarchivedPackageListItems.OrderByDescending(p => p.DateCreated);
            }
            else return UnarchivedPackageListItems.OrderByDescending(p => p.DateCreated).Take(nLimit);
        }

        /// <summary>
        /// The Archived test repeats the unarchived filter; what selects items is FullDownload
        /// being false.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetAvailableItems()
        {
            return UnarchivedPackageListItems.Where(p => p.FullDownload == false && p.Archived == false).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Calls File.Exists for every item each time the result is enumerated, and a null or empty
        /// path counts as absent. Archived items are included.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetDownloadedEmailItems()
        {
            return PackageListItems.Where(p => File.Exists(p.EmailMessageFilePath)).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// ToList forces the query inside the try. An exception while enumerating is caught here
        /// and gives an empty list instead of reaching the caller later.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetSummaryEmailItems()
        {
            try
            {
                return PackageListItems.Where(p => !string.IsNullOrEmpty(p.Subject)).OrderByDescending(p => p.DateCreated).ToList();
            }
            catch (Exception Ex)
            {
                return new List<SSPackageListItem>();
            }
        }

        /// <summary>
        /// Ordered by LastTimePlayed ascending, so the least recently played cached item comes
        /// first.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetCachedItems()
        {
            return UnarchivedPackageListItems.Where(p => p.FullDownload == true && p.Archived == false && p.DownloadCanceled == false && p.CannotBeDownloaded == false).OrderBy(p => p.LastTimePlayed);
        }

        public IEnumerable<SSPackageListItem> GetItemsWithDownloadCanceled()
        {
            return UnarchivedPackageListItems.Where(p => p.DownloadCanceled == true).OrderBy(p => p.LastTimePlayed);
        }

        /// <summary>
        /// Prefers the newest fully downloaded personal item and falls back to the newest
        /// unarchived item of any kind; null only when no unarchived item exists. The Count call
        /// walks the whole list once before the real query.
        /// </summary>
        public SSPackageListItem GetLastPackageListItem()
        {
            if (UnarchivedPackageListItems == null)
                return null;

            if (UnarchivedPackageListItems.Count() == 0)
                return null;

            SSPackageListItem packageListItem = UnarchivedPackageListItems.Where(p => p.FullDownload == true && p.IsPersonal == true).OrderByDescending(p => p.DateCreated).FirstOrDefault();

            if (packageListItem == null)
            {
                packageListItem = UnarchivedPackageListItems.OrderByDescending(p => p.DateCreated).FirstOrDefault();
            }
            return packageListItem;
        }

        /// <summary>
        /// Static, so the first GetUncachedItems call in the process, on any instance, takes the
        /// wider filter, and every later call takes the narrow one.
        /// </summary>
        static bool bFirstTime = true;
        /// <summary>
        /// The first call also returns items marked CannotBeDownloaded even when they are fully
        /// downloaded or downloading. Later calls return only items that are neither downloaded nor
        /// downloading, whatever their CannotBeDownloaded flag. Both order by LastTimePlayed
        /// ascending.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetUncachedItems()
        {
            if (bFirstTime)
            {
                bFirstTime = false;
                return UnarchivedPackageListItems.Where(p => (p.FullDownload == false && p.CurrentlyDownloading == false && p.Archived == false) || p.CannotBeDownloaded == true).OrderBy(p => p.LastTimePlayed);
            }
            else return UnarchivedPackageListItems.Where(p => p.FullDownload == false && p.CurrentlyDownloading == false && p.Archived == false).OrderBy(p => p.LastTimePlayed);
        }

        public IEnumerable<SSPackageListItem> GetQueuedItems()
        {
            var packagelistitems = UnarchivedPackageListItems.Where(p => p.Queued == true && p.Archived == false).OrderBy(p => p.LastTimePlayed);

            return AddPackagesFromSubscriptionsAndUserChannels("queued", packagelistitems);
        }

        /// <summary>
        /// With no ChannelManager, the input query is returned as is, still deferred. Otherwise the
        /// channel set packages for the command are appended after the local items, reduced with
        /// DistinctItemComparer and copied to a list. Distinct keeps the first occurrence, so a
        /// local item wins over a matching channel item and the local order comes first. When the
        /// channel manager returns null, only the dedup and copy happen.
        /// </summary>
        private IEnumerable<SSPackageListItem> AddPackagesFromSubscriptionsAndUserChannels(string strCommand, IEnumerable<SSPackageListItem> packagelistitems)
        {
            if (ChannelManager == null)
            {
                return packagelistitems;
            }

            IEnumerable<SSPackageListItem> collPackages = ChannelManager.GetChannelSetPackages(strCommand);
            if (collPackages != null)
            {
                List<SSPackageListItem> coll = packagelistitems.ToList();
                coll.AddRange(collPackages);
                packagelistitems = coll;
            }
            return packagelistitems.Distinct(new DistinctItemComparer()).ToList();
        }

        /// <summary>
        /// Needs a non-empty ID as well as CurrentlyDownloading, so items without an ID never count
        /// as pending.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetPendingItems()
        {
            return UnarchivedPackageListItems.Where(p => !string.IsNullOrEmpty(p.ID) && p.CurrentlyDownloading == true && p.Archived == false).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetItemsForChannel(string strChannel)
        {
            return UnarchivedPackageListItems.Where(p => p.Channels != null && p.Channels.Contains(strChannel)).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetCachedAndUnviewedItems()
        {
            return UnarchivedPackageListItems.Where(p => p.Viewed == false && p.FullDownload == true && p.CannotBeDownloaded == false && p.DownloadCanceled == false).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetCanceledItems()
        {
            return UnarchivedPackageListItems.Where(p => p.DownloadCanceled == true).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// ToList copies the unarchived set at call time, so items added or archived later do not
        /// change which items the result draws from. The Where and the sort still run when the
        /// result is enumerated.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetItemsThatCannotBeDownloaded()
        {
            return UnarchivedPackageListItems.ToList().Where(p => p.CannotBeDownloaded == true).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Takes the same call-time snapshot as GetItemsThatCannotBeDownloaded. It picks items that
        /// are not viewed, downloaded, downloading, refused or canceled.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetUnviewedAndUncachedItems()
        {
            return UnarchivedPackageListItems.ToList().Where(p => p.Viewed == false && p.FullDownload == false && p.CurrentlyDownloading == false && p.CannotBeDownloaded == false && p.DownloadCanceled == false).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Scans recipients by contact ID and adds the item once per matching contact, so an item
        /// listing the user twice appears twice. The result is a ready list in collection order,
        /// not sorted by date, and items with a null ID are skipped.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetPackagesToUser(string strUserID)
        {
            IEnumerable<SSPackageListItem> items = UnarchivedPackageListItems.Where(p => p.ID != null);
            List<SSPackageListItem> itemsFound = new List<SSPackageListItem>();
            foreach (SSPackageListItem item in items)
            {
                List<SSContact> lstContacts = item.Recipients;
                if (lstContacts != null)
                {
                    foreach (SSContact contact in lstContacts)
                    {
                        if (contact.ID == strUserID)
                        {
                            itemsFound.Add(item);
                        }
                    }
                }
            }
            return itemsFound;
        }

        public IEnumerable<SSPackageListItem> GetPackagesFromUser(string strUserID)
        {
            return UnarchivedPackageListItems.Where(p => p.OwnerID == strUserID).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetUnviewedEmailItems()
        {
            return PackageListItems.Where(p => string.IsNullOrEmpty(p.Subject) == false && p.EmailViewed == false).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Calls List.Contains for each item, so the cost grows with items times ids. Null or empty
        /// ids give an empty list.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetNewItems(List<string> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return new List<SSPackageListItem>();
            }
            return UnarchivedPackageListItems.Where(p => ids.Contains(p.ID)).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Tests Viewed, not Read, and leaves out items still downloading.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetUnviewedItems()
        {
            return UnarchivedPackageListItems.Where(p => p.Viewed == false && p.CurrentlyDownloading == false).OrderByDescending(p => p.DateCreated);
        }

        public IEnumerable<SSPackageListItem> GetFlaggedItems()
        {
            var packagelistitems = UnarchivedPackageListItems.Where(p => p.FollowUp == true).OrderByDescending(p => p.DateCreated);

            return AddPackagesFromSubscriptionsAndUserChannels("flagged", packagelistitems);

        }

        /// <summary>
        /// Single throws both when nothing matches and when several items match, and both cases
        /// become null. An ID held twice therefore looks the same as a missing one;
        /// GetPackageListItem returns the first match instead.
        /// </summary>
        public SSPackageListItem GetItemWithID(string strPackageID)
        {
            try
            {
                return PackageListItems.Single(p => p.ID == strPackageID);
            }
            catch (Exception Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Null Packages gives null, and an empty array gives an empty list. LocalStoragePath is
        /// assigned while the list is still empty, so its setter reaches no items; each item is
        /// built with the list passed in.
        /// </summary>
        public static SSPackageList GetPackageListFromPackages(string strLocalStorageRoot, ServiceReference.TelmeToPackage[] Packages)
        {
            if (Packages == null)
            {
                return null;
            }
            SSPackageList packagelist = new SSPackageList();

            packagelist.LocalStoragePath = strLocalStorageRoot;
            foreach (ServiceReference.TelmeToPackage package in Packages)
            {
                SSPackageListItem item = new SSPackageListItem(package, packagelist);
                packagelist.PackageListItems.Add(item);
            }
            return packagelist;
        }

        /// <summary>
        /// Only the search term is lowercased; Keywords is used as stored. A null search term
        /// throws when the result is enumerated, not when this is called.
        /// </summary>
        public IEnumerable<SSPackageListItem> SearchResults(string strSearchTerms)
        {
            return PackageListItems.Where(p => p.Keywords != null && p.Keywords.Contains(strSearchTerms.ToLower())).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// The attribute is uppercased before matching, and items with null Flags are skipped. This
        /// view is not sorted.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetItemsWithFlagAttributes(string strAttributes)
        {
            return UnarchivedPackageListItems.Where(p => p.Flags != null && p.Flags.Contains(strAttributes.ToUpper()));
        }

        /// <summary>
        /// Items with null Flags are left out here too, so this is not the exact complement of
        /// GetItemsWithFlagAttributes.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetItemsWithOutFlagAttributes(string strAttributes)
        {
            return UnarchivedPackageListItems.Where(p => (p.Flags != null && !(p.Flags.Contains(strAttributes.ToUpper())))).OrderByDescending(p => p.DateCreated);
        }

        /// <summary>
        /// Counts archived items too. LocalPackageCount returns the same number but catches and
        /// logs errors.
        /// </summary>
        public int TotalPackageCount
        {
            get
            {
                return PackageListItems.Count();
            }
        }
        public int UnarchivedPackageCount
        {
            get
            {
                return UnarchivedPackageListItems.Count();
            }
        }
        /// <summary>
        /// Each of these counts logs any exception through FireLogEvent and returns 0 rather than
        /// throwing to the caller.
        /// </summary>
        public int UnviewedPackageCount
        {
            get
            {
                try
                {
                    return GetUnviewedPersonalItems().Count();
                }
                catch (Exception Ex)
                {
                    LogEvent(Ex.Message);
                    return 0;
                }
            }
        }
        public int LocalPackageCount
        {
            get
            {
                try
                {
                    return PackageListItems.Count();
                }
                catch (Exception Ex)
                {
                    LogEvent(Ex.Message);
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts GetFlaggedItems, so channel set packages are included when a ChannelManager is
        /// set; QueuedPackageCount does the same with GetQueuedItems.
        /// </summary>
        public int FollowUpPackageCount
        {
            get
            {
                try
                {
                    return GetFlaggedItems().Count();
                }
                catch (Exception Ex)
                {
                    LogEvent(Ex.Message);
                    return 0;
                }
            }
        }
        public int PersonalItemCount
        {
            get
            {
                try
                {
                    return GetPersonalItems().Count();
                }
                catch (Exception Ex)
                {
                    LogEvent(Ex.Message);
                    return 0;
                }
            }
        }
        public int QueuedPackageCount
        {
            get
            {
                try
                {
                    return GetQueuedItems().Count();
                }
                catch (Exception Ex)
                {
                    LogEvent(Ex.Message);
                    return 0;
                }
            }
        }
        /// <summary>
        /// A null or empty list gives default(DateTime), while GetLatestPackageUpdateTime gives
        /// DateTime.Now for the same input.
        /// </summary>
        public static DateTime GetOldestPackageUpdateTime(List<ServiceReference.TelmeToPackage> packages)
        {
            if (packages == null || packages.Count == 0)
                return new DateTime();
            DateTime dt = packages.Select(d => d.LastUpdate).Min();

            return dt; ;
        }

        public static DateTime GetLatestPackageUpdateTime(List<ServiceReference.TelmeToPackage> packages)
        {
            if (packages == null || packages.Count == 0)
                return DateTime.Now;
            DateTime dt = packages.Select(d => d.LastUpdate).Max();

            return dt; ;
        }

        /// <summary>
        /// An empty list gives default(DateTime). Items that never got a LastUpdate hold the
        /// default value and would win the Min, so the minimum is taken again over items with a set
        /// value. With LastUpdate values [default, t2, t1] and t1 &lt; t2, the result is t1. If
        /// every item holds the default, the default is returned.
        /// </summary>
        public DateTime OldestItemUpdateTime
        {
            get
            {
                if (PackageListItems == null || PackageListItems.Count == 0)
                    return new DateTime();

                DateTime dt = PackageListItems.Select(d => d.LastUpdate).Min();
                if (dt == new DateTime())
                {
                    int count = PackageListItems.Where(d => d.LastUpdate != new DateTime()).Count();
                    if (count > 0)
                    {
                        dt = PackageListItems.Where(d => d.LastUpdate != new DateTime()).Select(d => d.LastUpdate).Min();
                    }
                }
                return dt;

            }
        }

        public DateTime LatestItemUpdateTime
        {
            get
            {
                if (PackageListItems == null || PackageListItems.Count == 0)
                    return new DateTime();
                DateTime dt = PackageListItems.Select(d => d.LastUpdate).Max();

                return dt;

            }
        }

        /// <summary>
        /// Sets the static root paths for all instances. The field initializer has already created
        /// PackageListItems, so the LocalStoragePath setter runs over an empty list here.
        /// </summary>
        public SSPackageList(string strCurrentUserEmail, string strLocalPath, string strRootContactsPath, string strRootImagePath)
        {
            CurrentUserEmail = strCurrentUserEmail;
            LocalStoragePath = strLocalPath;
            RootContactsStoragePath = strRootContactsPath;
            RootImagePath = strRootImagePath;
        }
        /// <summary>
        /// Leaves LocalStoragePath and CurrentUserEmail null; the one-argument reader returns lists
        /// built this way.
        /// </summary>
        public SSPackageList() : base()
        {
        }

        /// <summary>
        /// Removes every lowercase "re:" anywhere in the string, then trims the ends; "re: re:
        /// Plan" becomes "Plan". "Re: Plan" is unchanged because Replace is case-sensitive. A null
        /// argument throws.
        /// </summary>
        public static string MassageThreadString(string strThread)
        {
            string str = strThread.Replace("re:", "");
            return str.Trim();
        }

        #region xml file handling
        /// <summary>
        /// One static lock for both readers and the writer, across all instances and all files,
        /// within this process only.
        /// </summary>
        private static object monitorLockObject = new object();

        /// <summary>
        /// Reads packagelist.xml from the folder. Only a failed lock wait of 5 seconds leads to
        /// another pass; a missing file, a good read or any exception returns on that pass. After
        /// three failed waits, about 15 seconds, an empty list is returned. Unlike the
        /// four-argument overload, it does not set LocalStoragePath or the static roots on the
        /// loaded list.
        /// </summary>
        public static SSPackageList ReadPackageListFromXML(string LocalStoragePath)
        {
            string strXMLFilePath = Path.Combine(LocalStoragePath, "packagelist.xml");

            for (int i = 0; i < 3; i++) // Retry up to 3 times
            {
                bool lockTaken = false;
                try
                {
                    lockTaken = Monitor.TryEnter(monitorLockObject, TimeSpan.FromSeconds(5));
                    if (!lockTaken)
                    {
                        continue;
                    }
                    if (File.Exists(strXMLFilePath) != false)
                    {
                        FileInfo fileInfo = new FileInfo(strXMLFilePath);
                        using (FileStream fs = new FileStream(strXMLFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            DataContractSerializer ser = new DataContractSerializer(typeof(SSPackageList));
                            LocalStoragePathHack = LocalStoragePath;
                            // The as cast gives null, not an exception, when the file holds some
                            // other root type.
                            return ser.ReadObject(fs) as SSPackageList;
                        }
                    }
                    else
                    {
                        return new SSPackageList();
                    }
                }
                catch (Exception Ex)
                {
                    // Any failure while reading, including a malformed file, keeps the file beside
                    // as .bad and returns an empty list.
                    File.Copy(strXMLFilePath, strXMLFilePath + ".bad", true);
                    File.Delete(strXMLFilePath);
                    return new SSPackageList();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(monitorLockObject);
                    }
                }
            }
            return new SSPackageList();
        }

        /// <summary>
        /// Reads the email-prefixed file, the name SaveToXML uses once User is set with the same
        /// address. A loaded list has LocalStoragePath applied to its items, its unarchived query
        /// refreshed and the static roots set. A missing file or a failed read gives a new list
        /// built with the same four values, whose constructor sets the roots.
        /// </summary>
        public static SSPackageList ReadPackageListFromXML(string strCurrentUserEmail, string strLocalStoragePath, string strRootContactsStoragePath, string strRootImagePath)
        {
            string strXMLFilePath = Path.Combine(strLocalStoragePath, strCurrentUserEmail + "_packagelist.xml");

            for (int i = 0; i < 3; i++) // Retry up to 3 times
            {
                bool lockTaken = false;
                try
                {
                    lockTaken = Monitor.TryEnter(monitorLockObject, TimeSpan.FromSeconds(5));
                    if (!lockTaken)
                    {
                        continue;
                    }
                    if (File.Exists(strXMLFilePath) != false)
                    {
                        FileInfo fileInfo = new FileInfo(strXMLFilePath);
                        using (FileStream fs = new FileStream(strXMLFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            DataContractSerializer ser = new DataContractSerializer(typeof(SSPackageList));
                            LocalStoragePathHack = strLocalStoragePath;
                            // If the root is another type, pl is null and the next line throws;
                            // the catch then moves the file aside as .bad like any other read
                            // error.
                            SSPackageList pl = ser.ReadObject(fs) as SSPackageList;
                            pl.LocalStoragePath = strLocalStoragePath;
                            pl.UpdateUnarchivedItemsList();
                            SSPackageList.RootImagePath = strRootImagePath;
                            SSPackageList.RootContactsStoragePath = strRootContactsStoragePath;
                            return pl;
                        }
                    }
                    else
                    {
                        return new SSPackageList(strCurrentUserEmail, strLocalStoragePath, strRootContactsStoragePath, strRootImagePath);
                    }
                }
                catch (Exception Ex)
                {
                    // Handles errors as the one-argument reader does: the file is copied to .bad,
                    // removed, and a fresh list is returned.
                    File.Copy(strXMLFilePath, strXMLFilePath + ".bad", true);
                    File.Delete(strXMLFilePath);
                    return new SSPackageList(strCurrentUserEmail, strLocalStoragePath, strRootContactsStoragePath, strRootImagePath);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(monitorLockObject);
                    }
                }
            }
            return new SSPackageList(strCurrentUserEmail, strLocalStoragePath, strRootContactsStoragePath, strRootImagePath);
        }

        /// <summary>
        /// Writes under the same lock as the readers. FileMode.Create truncates the existing file,
        /// so a failure mid-write leaves a partial file that the next read keeps beside as .bad. Exceptions
        /// are rethrown; the only failure mode raised here is not getting the lock three times.
        /// </summary>
        private static void WritePackageListXML(SSPackageList packagelist, string strXMLFilePath)
        {
            for (int i = 0; i < 3; i++) // Retry up to 3 times
            {
                bool lockTaken = false;
                try
                {
                    lockTaken = Monitor.TryEnter(monitorLockObject, TimeSpan.FromSeconds(5));
                    if (!lockTaken)
                    {
                        continue;
                    }
                    using (FileStream fs = new FileStream(strXMLFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        DataContractSerializer ser = new DataContractSerializer(typeof(SSPackageList));
                        ser.WriteObject(fs, packagelist);
                    }
                    // Refreshes the unarchived query after the stream is closed, while the lock is
                    // still held.
                    packagelist.UpdateUnarchivedItemsList();
                    return; // Success, so return here.
                }
                catch (Exception Ex)
                {
                    // The bare throw keeps the original stack, and the finally block still
                    // releases the lock first.
                    throw;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(monitorLockObject);
                    }
                }
            }
            throw new InvalidOperationException($"Failed to save package list to {strXMLFilePath}: could not acquire lock after {3} attempts.");
        }
        #endregion

        /// <summary>
        /// With no User, the plain name is used, which the one-argument reader loads; with a User,
        /// the email-prefixed name matches the four-argument reader. User is not a data member, so
        /// saving a freshly loaded list before UpdatePackages writes the plain name.
        /// </summary>
        private string PackageListXMLFile
        {
            get
            {
                if (User == null)
                {
                    return Path.Combine(LocalStoragePath, "packagelist.xml");
                }
                else
                {
                    return Path.Combine(LocalStoragePath, User.EmailAddress + "_packagelist.xml");
                }
            }
        }

        /// <summary>
        /// Removes every item with the same ID, then re-inserts the given item. The last removed
        /// duplicate decides whether it counts as new: new if that one had an empty Subject, and
        /// always new when none existed. New items are inserted by DateCreated and updated items go
        /// to the end. The ID index is cleared, and the file is written only if bSaveFile is set.
        /// </summary>
        public bool UpdateOrAddPackageListItem(SSPackageListItem package, bool bSaveFile = false)
        {
            bool bIsNewItem = true;
            var key = package.ID;
            List<SSPackageListItem> existingpackages = PackageListItems.Where(p => p.ID == package.ID).ToList();
            if (existingpackages.Count > 0)
            {
                foreach (SSPackageListItem existingpackage in existingpackages)
                {
                    if (string.IsNullOrEmpty(existingpackage.Subject))
                    {
                        bIsNewItem = true;
                    }
                    else bIsNewItem = false;
                    PackageListItems.Remove(existingpackage);
                    LogEvent("(update) SSPackageList::PackageListUpdateOrAddPackage:" + package.ID + " " + package.Subject + " " + package.Flags + " " + package.LastUpdate.ToString("s"));
                }
            }
            else
            {
                bIsNewItem = true;
                LogEvent("(add) SSPackageList::PackageListUpdateOrAddPackage:" + package.ID + " " + package.Subject + " " + package.Flags + " " + package.LastUpdate.ToString("s"));
            }
            if (bIsNewItem)
            {
                // Walks from the front while items are newer, which keeps a list sorted newest
                // first in order. With DateCreated [10, 8, 5] and a new 7, the loop stops at 5
                // with index 2, giving [10, 8, 7, 5]. In an unsorted list, it stops at the first
                // item that is not newer.
                int index = 0;
                for (int i = 0; i < PackageListItems.Count; i++)
                {
                    if (PackageListItems[i].DateCreated > package.DateCreated)
                    {
                        index = i + 1;
                        continue;
                    }
                    break;
                }
                PackageListItems.Insert(index, package);
            }
            else
            {
                PackageListItems.Add(package);
            }
            _packageItemsById = null;
            if (bSaveFile)
            {
                SaveToXML();
            }
            return bIsNewItem;
        }

        /// <summary>
        /// Replaces or adds an item built from a service package. Returns true only when a new ID
        /// is added. A skipped or replaced item, or any exception, including one from SaveToXML,
        /// gives false.
        /// </summary>
        public bool UpdateOrAddPackage(ServiceReference.TelmeToPackage package, bool bSaveFile = false)
        {
            try
            {
                bool bIsNewItem = true;
                var key = package.ID;
                SSPackageListItem existingpackage = null;
                try
                {
                    // SingleOrDefault throws when the ID appears more than once. The catch
                    // archives every copy and leaves existingpackage null, so the package is then
                    // added as a new item beside the archived copies.
                    existingpackage = PackageListItems.SingleOrDefault(p => p.ID == package.ID);
                }
                catch (Exception Ex)
                {
                    // More than one item with same key.
                    foreach (SSPackageListItem dupItem in PackageListItems.Where(p => p.ID == package.ID))
                    {
                        LogEvent("(error) PackageListUpdateOrAddPackage:" + package.ID + Ex.Message + " more than one item with id?");
                        dupItem.Archived = true;
                    }
                }
                if (existingpackage != null)
                {
                    // Skips the incoming package when the stored one is at least as recent and was
                    // not created later. A stored LastUpdate t5 against an incoming t4 with the
                    // same DateCreated returns false with no change. A later LastUpdate or an
                    // earlier DateCreated on the incoming side replaces it.
                    if (existingpackage.LastUpdate >= package.LastUpdate && existingpackage.DateCreated <= package.DateCreated)
                    {
                        return false;
                    }
                    SSPackageListItem item = new SSPackageListItem(package, this); // Dont want to include logmarks
                    item.Viewed = existingpackage.Viewed; // Viewed is the only thing under my control so make sure it doesn't get overwritten.
                    PackageListItems.Remove(existingpackage);
                    // The replacement goes to the end of the list, not to the old position.
                    PackageListItems.Add(item);
                    bIsNewItem = false;
                    LogEvent("(update) PackageListUpdateOrAddPackage:" + package.ID + " " + package.Subject + " " + package.Flags + " " + package.LastUpdate.ToString("s"));
                }
                else
                {
                    SSPackageListItem item = new SSPackageListItem(package, this); // Dont want to include logmarks
                    PackageListItems.Add(item);
                    LogEvent("( add  ) PackageListUpdateOrAddPackage:" + package.ID + " " + package.Subject + " " + package.Flags + " " + package.LastUpdate.ToString("s"));
                }
                _packageItemsById = null;
                if (bSaveFile)
                {
                    this.SaveToXML();
                }
                return bIsNewItem;
            }
            catch (Exception Ex)
            {
                return false;
            }
        }

        public delegate void LogEventHandler(string strEvent);
        public event LogEventHandler FireLogEvent;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void LogEvent(string strEvent)
        {
            if (FireLogEvent != null)
            {
                FireLogEvent(strEvent);
            }
        }

        /// <summary>
        /// For each incoming package, finds the unarchived item with that ID and sets
        /// DownloadApproved when it was created after FirstTimeUserLoggedOnThisInstall and is
        /// neither read nor archived. Returns how many were approved, and packages with no local
        /// item are skipped. Two unarchived items sharing an ID make SingleOrDefault throw out of
        /// this method, and a null packages list throws.
        /// </summary>
        public int DownloadPackagesIfRequired(List<ServiceReference.TelmeToPackage> packages, DateTime FirstTimeUserLoggedOnThisInstall)
        {
            int nDownloadedPackageCount = 0;
            int nCount = 0;
            foreach (ServiceReference.TelmeToPackage package in packages)
            {
                string strID = package.ID;
                string strLog = "checking package " + (++nCount).ToString() + " id:" + strID + " ";
                SSPackageListItem existingitem = UnarchivedPackageListItems.SingleOrDefault(p => p.ID == package.ID);
                if (existingitem != null)
                {
                    if (existingitem.DateCreated > FirstTimeUserLoggedOnThisInstall)
                    {
                        if (existingitem.Read == false && existingitem.Archived == false)
                        {
                            LogEvent("DownloadPackagesIfRequired TRUE - package count:" + packages.Count().ToString() + " FirstTimeUserLoggedOnThisInstall:" + FirstTimeUserLoggedOnThisInstall.ToString());
                            existingitem.DownloadApproved = true;
                            nDownloadedPackageCount++;
                            strLog += " set for download";
                        }
                        else
                        {
                            strLog += " not set for download - read or achived";
                        }
                    }
                    else
                    {
                        strLog += " not set for download - older than installation date";
                    }
                }
                else
                {
                    strLog += " existingitem null";
                }
                if (bLog_DownloadPackagesIfRequired)
                {
                    LogEvent(strLog);
                }
            }
            return nDownloadedPackageCount;
        }

        /// <summary>
        /// User is set first so the final save goes to the email-prefixed file, and null Packages
        /// returns 0 without saving. Each package is merged without a save, then the file is
        /// written once. The return counts only newly added IDs, and save errors reach the caller.
        /// </summary>
        public int UpdatePackages(ServiceReference.TelmeToUser user)
        {
            LogEvent("UpdatePackages: " + user.EmailAddress);
            User = user;
            List<ServiceReference.TelmeToPackage> packages = user.Packages?.ToList();
            int nNewItemCount = 0;
            if (packages == null)
            {
                return nNewItemCount;
            }
            for (int i = 0; i < packages.Count; i++)
            {
                if (UpdateOrAddPackage(packages[i]))
                {
                    nNewItemCount++;
                }
            }
            SaveToXML();
            return nNewItemCount;
        }

        public void SaveToXML()
        {
            WritePackageListXML(this, PackageListXMLFile);
        }

        /// <summary>
        /// Serializes with DataContractJsonSerializer into memory and decodes the bytes with
        /// Encoding.Default.
        /// </summary>
        private string OutputToJsonString(object o)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(o.GetType());
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, o);
            return Encoding.Default.GetString(ms.ToArray());
        }

        private static IEnumerable<SSPackageListItem> GetCurrentPackageList(string strFolderOrChannelName)
        {
            return null;
        }

        /// <summary>
        /// "search" is treated as "recent" and "refresh" as "unviewed". For "unviewed",
        /// CurrentItem.Read is set to false before the view is built, though the view itself
        /// filters on Viewed. An empty view gives null; otherwise the next item by ID is returned,
        /// with wrap-around.
        /// </summary>
        public SSPackageListItem GetNextPackageToPlay(SSPackageListItem CurrentItem, string strFolderOrChannelName, bool bLocalOnly = true)
        {
            if (strFolderOrChannelName == "search")
            {
                strFolderOrChannelName = "recent";
            }
            if (strFolderOrChannelName == "refresh")
            {
                strFolderOrChannelName = "unviewed";
            }
            if (strFolderOrChannelName == "unviewed")
            {
                CurrentItem.Read = false;
            }
            var packageListItems = FilterCommand(strFolderOrChannelName);
            if (packageListItems == null)
            {
                return null;
            }
            var packageListItemList = packageListItems.ToList();
            if (packageListItemList == null || packageListItemList.Count() == 0)
            {
                return null;
            }
            return GetNextPackageToPlayFromPackages(CurrentItem, packageListItemList);
        }

        /// <summary>
        /// Matches by ID and wraps the first item to the last; null when CurrentItem's ID is not in
        /// the list.
        /// </summary>
        public SSPackageListItem GetPreviousPackageToPlayFromPackages(SSPackageListItem CurrentItem, List<SSPackageListItem> packages)
        {
            // Searching from the end finds the last copy when an ID is repeated. With [A, B, C], B
            // gives A and A wraps to C.
            for (int i = packages.Count() - 1; i >= 0; i--)

            {
                if (packages[i].ID == CurrentItem.ID)
                {
                    if (i > 0)
                    {
                        return packages[i - 1];
                    }
                    else
                    {
                        return packages[packages.Count - 1];
                    }

                }
            }
            return null;
        }
        /// <summary>
        /// Searches from the front, so the first copy of a repeated ID is used. With [A, B, C], C
        /// wraps to A. A one-item list returns that same item, unlike GetNextPackage, which returns
        /// null when the neighbour has the same ID. Returns null when the ID is absent.
        /// </summary>
        public SSPackageListItem GetNextPackageToPlayFromPackages(SSPackageListItem CurrentItem, List<SSPackageListItem> packages)
        {
            for (int i = 0; i < packages.Count(); i++)
            {
                if (packages[i].ID == CurrentItem.ID)
                {
                    if (i < packages.Count - 1)
                    {
                        return packages[i + 1];
                    }
                    else
                    {
                        return packages[0];
                    }

                }
            }
            return null;
        }

        private string _CurrentUserEmail;
        public string CurrentUserEmail
        {
            get
            {
                return _CurrentUserEmail;
            }
            set
            {
                _CurrentUserEmail = value;
            }
        }

        /// <summary>
        /// When null, the flagged and queued views use only local items.
        /// </summary>
        public SSChannelManager ChannelManager { get; set; }

        /// <summary>
        /// Only items present when the path is set receive it; items added later do not get it from
        /// here.
        /// </summary>
        private string m_strLocalStoragePath;
        public string LocalStoragePath
        {
            get
            {
                return m_strLocalStoragePath;
            }
            set
            {
                m_strLocalStoragePath = value;
                // The local storage path can be applied to the PackageListItems...
                foreach (SSPackageListItem item in PackageListItems)
                {
                    // Dont apply if the path was complete.
                    if (item.IsStoragePathComplete == false)
                    {
                        item.LocalStoragePath = value;
                    }
                }
            }
        }
        [DataMember]
        public int LastUidIndex { get; set; }
        /// <summary>
        /// Not a data member, so null after a load until assigned; GetUnviewedPersonalItems treats
        /// null as empty.
        /// </summary>
        public List<string> NewMessageIds { get; set; }
        public List<string> FlaggedMessageIds { get; set; }

        /// <summary>
        /// Rebuilds both lists from scratch on each call, "All" first, from every item including
        /// archived ones. Senders are kept unique by EmailAddress and threads by the cleaned
        /// subject, so "re: Plan" and "Plan" share one "Plan" entry.
        /// </summary>
        public void BuildFilters()
        {
            SendersList = new System.Collections.ObjectModel.ObservableCollection<SSContact>();
            var allsender = new SSContact("All", "");
            SendersList.Add(allsender);
            
            ThreadsList = new System.Collections.ObjectModel.ObservableCollection<string>();
            ThreadsList.Add("All");
            foreach (var item in PackageListItems)
            {
                var sendercontact = new SSContact(item.Owner);
                AddItemToSendersList(sendercontact);
                AddItemToThreadsList(item.Subject);
            }
        }

        /// <summary>
        /// Always sorts after adding.
        /// </summary>
        public void AddDirectoryItem(DirectoryInfo PackageDirInfo)
        {
            UpdatePackageListItemFromDirectoryInfo(PackageDirInfo, true);
        }

        /// <summary>
        /// Compares the cleaned form of the subject, so a null subject returns false and a cleaned
        /// subject already listed is not added again.
        /// </summary>
        public bool AddItemToThreadsList(string strThread)
        {
            if (strThread == null) return false;
            foreach (string str in ThreadsList)
            {
                if (str == SSPackageList.MassageThreadString(strThread))
                {
                    return false;
                }
            }
            ThreadsList.Add(MassageThreadString(strThread));
            return true;
        }

        /// <summary>
        /// The first contact with a given EmailAddress stays, and later ones are refused with
        /// false.
        /// </summary>
        public bool AddItemToSendersList(SSContact contact)
        {
            foreach (SSContact dir in SendersList)
            {
                if (dir.EmailAddress == contact.EmailAddress)
                {
                    return false;
                }
            }
            SendersList.Add(contact);
            return true;
        }

        public uint UidValidity { get; set; }
        public uint HighestUid { get; set; }

        /// <summary>
        /// Returns true when it tried to delete the item's folder; it does not change Archived or
        /// remove the item from the list. Items already archived or not valid are forced. A flagged
        /// item is never archived, even when forced, and an unread item only when forced. Otherwise
        /// an ArchiveDate before today, or a force, deletes the folder: a read, unflagged item
        /// dated yesterday gives true, one dated today gives false.
        /// </summary>
        public bool ArchiveItem(SSPackageListItem packagelistitem, bool bForceArchive = false)
        {
            // Archived already. Force the archive.
            if (packagelistitem.Archived)
            {
                bForceArchive = true;
            }
            // Not listed right. Archive it.
            if (!packagelistitem.IsValidItem)
            {
                bForceArchive = true;
            }
            if (packagelistitem.FollowUp && bForceArchive == false)
            {
                return false;
            }
            if (packagelistitem.Read == false && bForceArchive == false)
                return false;
            if (packagelistitem.FollowUp == true)
                return false;
            if (packagelistitem.ArchiveDate < DateTime.Today || bForceArchive == true)
            {
                try
                {
                    // Deletes the whole folder recursively; the result is true whether or not the
                    // delete succeeds.
                    Directory.Delete(packagelistitem.LocalStoragePath, true);
                    SSManifest.DoEventsWPF();
                    return true;
                }
                catch
                {
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Builds an item from the folder, and an unflagged item that ArchiveItem removes is not
        /// added. Otherwise the item is merged with saving on, so the XML file is written once per
        /// folder. The list is sorted with SentTimeComparer when bSort is set.
        /// </summary>
        public void UpdatePackageListItemFromDirectoryInfo(DirectoryInfo PackageDirInfo, bool bSort)
        {
            SSPackageListItem packagelistitem = new SSPackageListItem(PackageDirInfo);

            // See if its supposed to be archived anyway.
            if (packagelistitem.FollowUp == false)
            {
                bool bDidArchive = ArchiveItem(packagelistitem, false);
                if (bDidArchive)
                {
                    return; // Nothing more to do with this one.
                }
            }
            UpdateOrAddPackage(packagelistitem, true);

            if (bSort)
            {
                PackageListItems.Sort(new SentTimeComparer());
            }
        }

        /// <summary>
        /// Clears the ID index so the next lookup rebuilds it.
        /// </summary>
        public void RemoveItem(SSPackageListItem item)
        {
            PackageListItems.Remove(item);
            _packageItemsById = null;
        }

        /// <summary>
        /// A linear search returning the first match, archived or not. Unlike GetItemWithID it
        /// tolerates duplicate IDs, and unlike GetPackageById it does not use the index.
        /// </summary>
        public SSPackageListItem GetPackageListItem(string uid)
        {
            return PackageListItems.Where(p => p.ID == uid).FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Lookup by ID, where null means the index must be rebuilt. Code that changes
        /// PackageListItems directly, rather than through the update, remove and add methods, has
        /// to set it to null for lookups to stay right.
        /// </summary>
        private Dictionary<string, SSPackageListItem> _packageItemsById;

        /// <summary>
        /// Built lazily and rebuilt after the update and remove methods clear it. The first item
        /// wins when IDs repeat.
        /// </summary>
        public void EnsurePackageIndex()
        {
            // Items with a null or empty ID are left out of the index.
            if (_packageItemsById != null) return;
            _packageItemsById = new Dictionary<string, SSPackageListItem>();
            foreach (var package in PackageListItems)
            {
                if (package.ID != null && package.ID != "" && !_packageItemsById.ContainsKey(package.ID))
                {
                    _packageItemsById[package.ID] = package;
                }
            }
        }

        /// <summary>
        /// A null or empty id gives null; otherwise this is one dictionary lookup once the index
        /// exists.
        /// </summary>
        public SSPackageListItem GetPackageById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            EnsurePackageIndex();
            _packageItemsById.TryGetValue(id, out var package);
            return package;
        }

        /// <summary>
        /// Like the batch method, this builds the index from existing items first, so an ID
        /// already in the list is not added again.
        /// </summary>
        public void AddNewPackage(SSPackageListItem package)
        {
            // A null ID makes the dictionary throw, while an empty ID is accepted here, unlike in
            // the batch method.
            EnsurePackageIndex();
            if (_packageItemsById.ContainsKey(package.ID)) return;
            _packageItemsById[package.ID] = package;
            PackageListItems.Add(package);
        }

        public void AddNewPackagesBatch(List<SSPackageListItem> packages)
        {
            EnsurePackageIndex();
            List<SSPackageListItem> newPackages = new List<SSPackageListItem>();
            // Adds each accepted ID to the index as it goes, so an ID repeated within the batch is
            // kept once, and null and empty IDs are skipped. The accepted items are then added in
            // one AddRange.
            foreach (var p in packages)
            {
                if (!string.IsNullOrEmpty(p.ID) && !_packageItemsById.ContainsKey(p.ID))
                {
                    _packageItemsById[p.ID] = p;
                    newPackages.Add(p);
                }
            }
            if (newPackages.Count > 0)
            {
                PackageListItems.AddRange(newPackages);
            }
        }

        /// <summary>
        /// Returns the newest DateCreated across all items, archived included, converted to UTC.
        /// </summary>
        public DateTime GetMostRecentPackageDate()
        {
            var recentpackage = PackageListItems.OrderByDescending(p => p.DateCreated).FirstOrDefault();
            // An empty list gives the default DateTime, as LatestItemUpdateTime does.
            if (recentpackage == null)
                return new DateTime();
            return recentpackage.DateCreated.ToUniversalTime(); ;
        }

        /// <summary>
        /// Returns the newest DateCreated in UTC; a null or empty list gives DateTime.Now, which is
        /// local time.
        /// </summary>
        public static DateTime GetMostRecentPackageUpdate(List<SSPackageListItem> mypackages)
        {
            if (mypackages == null || mypackages.Count == 0)
                return DateTime.Now;
            var recentpackage = mypackages.OrderByDescending(p => p.DateCreated).FirstOrDefault();
            return recentpackage.DateCreated.ToUniversalTime();
        }
        /// <summary>
        /// Returns the oldest DateCreated in UTC; a null or empty list gives default(DateTime).
        /// </summary>
        public static DateTime GetOldestPackageUpdate(List<SSPackageListItem> mypackages)
        {
            if (mypackages == null || mypackages.Count == 0)
                return new DateTime();
            var recentpackage = mypackages.OrderBy(p => p.DateCreated).FirstOrDefault();
            return recentpackage.DateCreated.ToUniversalTime(); ;
        }

        double textSize = 0;
        /// <summary>
        /// Items added after a set keep their own value. The setter raises change notifications for
        /// both TextSize and Packages.
        /// </summary>
        public double TextSize
        {
            get
            {
                return textSize;
            }
            set
            {
                textSize = value;
                // Needs to go through the package list and reset text size on each message too.
                foreach (SSPackageListItem packagelistitem in PackageListItems)
                {
                    packagelistitem.TextSize = textSize;
                }
                OnPropertyChanged("TextSize");
                OnPropertyChanged("Packages");
            }
        }
    }
}
