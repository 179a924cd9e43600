using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Search;
using MimeKit;
using TelmeTo;

namespace EmailLibrary
{
    /// <summary>
    /// One mail folder of an account: its local message list (packagelist.xml and one .eml per
    /// message under the folder's storage path) and the steps that sync it with the server:
    /// flags, headers in batches (the folder reports "yielding" while older messages remain) and
    /// message bodies. Graph folders are filled by the transport's delta sync instead.
    /// </summary>
    public class EmailFolderViewModel : INotifyPropertyChanged
    {
        private readonly EmailTransportModel _transport;
        private readonly Providers.MailFolder _graphFolder;
        private string _status = "";
        private string _lastEvent = "";
        private bool _syncing;
        private bool _isSyncing;
        private int _graphTotal;
        private int _graphUnread;
        private string _accountFolderPath;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EmailTransportModel.LogEvent LogEvent;
        public event EmailTransportModel.PackageUpdateEvent PackageUpdated;

        public EmailFolderViewModel(EmailTransportModel transport, IMailFolder folder)
        {
            _transport = transport;
            Folder = folder;
            Name = folder.Name;
            Alert = Name.ToLower().Contains("inbox");
        }

        public EmailFolderViewModel(EmailTransportModel transport, Providers.MailFolder graphFolder)
        {
            _transport = transport;
            _graphFolder = graphFolder;
            Name = graphFolder.Name;
            Alert = Name.ToLower().Contains("inbox");
            _graphTotal = graphFolder.TotalCount;
            _graphUnread = graphFolder.UnreadCount;
        }

        public string Name { get; private set; }

        /// <summary>The server folder on the sync connection of the current cycle.</summary>
        public IMailFolder Folder { get; set; }

        public SSPackageList PackageList { get; set; }

        public bool IsGraphFolder => _graphFolder != null;

        public string AccountFolderPath
        {
            get => _accountFolderPath ?? _transport.FolderPath;
            set => _accountFolderPath = value;
        }

        /// <summary>Where this folder's list and messages are stored: one subfolder of the account folder.</summary>
        public string FolderPath
        {
            get
            {
                string name = string.Join("_", Name.Split(Path.GetInvalidFileNameChars()));
                string path = Path.Combine(AccountFolderPath, name);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public string Status { get => _status; set { _status = value; OnPropertyChanged(nameof(Status)); } }
        public string LastEvent { get => _lastEvent; set { _lastEvent = value; OnPropertyChanged(nameof(LastEvent)); } }
        public bool Syncing { get => _syncing; set { _syncing = value; OnPropertyChanged(nameof(Syncing)); } }
        public bool IsSyncing { get => _isSyncing; set { _isSyncing = value; OnPropertyChanged(nameof(IsSyncing)); } }

        /// <summary>New mail in this folder raises a notification (the inbox only, by default).</summary>
        public bool Alert { get; set; }

        /// <summary>A folder marked ignored (marker file in its storage folder) is left out of sync.</summary>
        public bool Ignore
        {
            get => File.Exists(Path.Combine(FolderPath, "ignore.marker"));
            set
            {
                string marker = Path.Combine(FolderPath, "ignore.marker");
                if (value && !File.Exists(marker)) File.Create(marker).Close();
                if (!value && File.Exists(marker)) File.Delete(marker);
                OnPropertyChanged(nameof(Ignore));
            }
        }

        /// <summary>Graph delta link of the last sync, kept beside the folder's list.</summary>
        public string DeltaLink
        {
            get
            {
                string file = Path.Combine(FolderPath, "deltalink.txt");
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }
            set => File.WriteAllText(Path.Combine(FolderPath, "deltalink.txt"), value ?? "");
        }

        /// <summary>Bodies are fetched during sync for the inbox, sent and drafts; other folders on opening.</summary>
        public bool ShouldAutoDownloadMessages
        {
            get
            {
                string n = Name.ToLower();
                return n.Contains("inbox") || n.Contains("sent") || n.Contains("draft");
            }
        }

        public int Count => IsGraphFolder && PackageList == null ? _graphTotal : PackageList?.PackageListItems?.Count ?? 0;

        public int UnviewedCount => IsGraphFolder ? _graphUnread : PackageList?.PackageListItems?.Count(p => !p.EmailViewed) ?? 0;

        public void SetFolder(IMailFolder folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// Reads the stored list; a list already loaded is kept unless reload is asked for.
        /// </summary>
        public void LoadPackageList(string accountFolderPath, bool reload)
        {
            if (!string.IsNullOrEmpty(accountFolderPath) && _accountFolderPath == null)
                _accountFolderPath = accountFolderPath;
            if (PackageList != null && !reload) return;
            string path = FolderPath;
            var list = SSPackageList.ReadPackageListFromXML(path);
            list.LocalStoragePath = path;
            PackageList = list;
            OnPropertyChanged(nameof(PackageList));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(UnviewedCount));
        }

        private void EnsurePackageList()
        {
            if (PackageList == null) LoadPackageList(null, false);
        }

        private void Log(string strEvent)
        {
            LastEvent = strEvent;
            LogEvent?.Invoke(strEvent);
        }

        /// <summary>
        /// Opens the folder; a changed UIDVALIDITY means the stored UIDs no longer name the same
        /// messages, so the local list is emptied and filled again.
        /// </summary>
        private void OpenFolder(FolderAccess access)
        {
            if (!Folder.IsOpen || Folder.Access != access)
                Folder.Open(access);
            EnsurePackageList();
            if (PackageList.UidValidity != 0 && PackageList.UidValidity != Folder.UidValidity)
            {
                Log($"{Name}: UIDVALIDITY changed, reloading all headers");
                PackageList.PackageListItems.Clear();
                PackageList.HighestUid = 0;
            }
            PackageList.UidValidity = Folder.UidValidity;
        }

        private SSPackageListItem FindItem(UniqueId uid)
        {
            string id = uid.Id.ToString();
            return PackageList.PackageListItems.FirstOrDefault(p => p.ID == id);
        }

        /// <summary>
        /// Brings the read, flagged, answered and deleted flags of stored messages up to date, and
        /// drops the stored messages the server no longer has.
        /// </summary>
        public void SyncFolderFlags()
        {
            if (Folder == null) return;
            OpenFolder(FolderAccess.ReadOnly);
            if (PackageList.PackageListItems.Count == 0) return;

            var summaries = Folder.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags);
            var onServer = new HashSet<string>();
            int changed = 0;
            foreach (var summary in summaries)
            {
                onServer.Add(summary.UniqueId.Id.ToString());
                var item = FindItem(summary.UniqueId);
                if (item == null || summary.Flags == null) continue;
                var flags = summary.Flags.Value;
                bool seen = flags.HasFlag(MessageFlags.Seen), flagged = flags.HasFlag(MessageFlags.Flagged);
                if (item.EmailViewed != seen || item.EmailFlag != flagged) changed++;
                item.EmailViewed = seen;
                item.EmailFlag = flagged;
                item.Answered = flags.HasFlag(MessageFlags.Answered);
                item.Deleted = flags.HasFlag(MessageFlags.Deleted);
            }
            var gone = PackageList.PackageListItems.Where(p => !onServer.Contains(p.ID)).ToList();
            foreach (var item in gone)
            {
                PackageList.PackageListItems.Remove(item);
                PackageUpdated?.Invoke(this, "Deleted", item);
            }
            if (changed > 0 || gone.Count > 0)
            {
                PackageList.SaveToXML();
                Log($"{Name}: {changed} flag changes, {gone.Count} removed");
            }
            OnPropertyChanged(nameof(UnviewedCount));
            OnPropertyChanged(nameof(Count));
        }

        /// <summary>
        /// Stores the headers of messages not yet in the list, newest first, one batch
        /// (SyncBatchSize) per call and no more than MaxMessagesPerFolder in all. While older
        /// messages remain, Status starts with "yielding" and the transport runs another cycle.
        /// </summary>
        public void SyncMessageSummaries()
        {
            if (Folder == null) return;
            OpenFolder(FolderAccess.ReadOnly);
            var known = new HashSet<string>(PackageList.PackageListItems.Select(p => p.ID));
            var missing = Folder.Search(SearchQuery.All).Where(u => !known.Contains(u.Id.ToString())).OrderByDescending(u => u.Id).ToList();
            int room = _transport.MaxMessagesPerFolder > 0 ? Math.Max(0, _transport.MaxMessagesPerFolder - known.Count) : missing.Count;
            int batch = Math.Min(Math.Min(_transport.SyncBatchSize, room), missing.Count);
            AddSummaries(missing.Take(batch).ToList(), known.Count > 0);
            int left = Math.Min(missing.Count, room) - batch;
            Status = left > 0 ? $"yielding ({left} left)" : "synced";
            Log($"{Name}: {batch} headers stored, {left} left");
        }

        /// <summary>Stores the headers of the newest messages only, for a quick first look at the inbox.</summary>
        public void QuickSyncLatestMessages(int messageLimit)
        {
            if (Folder == null) return;
            OpenFolder(FolderAccess.ReadOnly);
            var known = new HashSet<string>(PackageList.PackageListItems.Select(p => p.ID));
            var latest = Folder.Search(SearchQuery.All).OrderByDescending(u => u.Id).Take(messageLimit)
                .Where(u => !known.Contains(u.Id.ToString())).ToList();
            AddSummaries(latest, known.Count > 0);
            Log($"{Name}: quick sync stored {latest.Count} new headers");
        }

        /// <summary>
        /// Fetches envelopes and flags for the given UIDs into new list items. Messages arriving in
        /// a list that already had mail are announced as "New"; senders go to the contacts.
        /// </summary>
        private void AddSummaries(IList<UniqueId> uids, bool announce)
        {
            if (uids.Count == 0) return;
            var items = new List<SSPackageListItem>();
            var contacts = new List<(MailboxAddress, SSPackageListItem)>();
            var summaries = Folder.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate | MessageSummaryItems.BodyStructure);
            foreach (var summary in summaries)
            {
                string id = summary.UniqueId.Id.ToString();
                var env = summary.Envelope;
                var from = env?.From?.Mailboxes.FirstOrDefault();
                var replyTo = env?.ReplyTo?.Mailboxes.FirstOrDefault();
                var flags = summary.Flags ?? MessageFlags.None;
                var item = new SSPackageListItem
                {
                    ID = id,
                    FolderName = Folder.FullName,
                    Subject = string.IsNullOrEmpty(env?.Subject) ? "(No Subject)" : env.Subject,
                    OwnerName = string.IsNullOrEmpty(from?.Name) ? from?.Address : from.Name,
                    OwnerEmail = from?.Address,
                    ReplyToEmail = replyTo?.Address,
                    ReplyToName = replyTo?.Name,
                    DateCreated = (env?.Date ?? summary.InternalDate ?? DateTimeOffset.Now).LocalDateTime,
                    EmailViewed = flags.HasFlag(MessageFlags.Seen),
                    EmailFlag = flags.HasFlag(MessageFlags.Flagged),
                    EmailHasAttachments = summary.Attachments != null && summary.Attachments.Any(),
                    LastUpdate = DateTime.Now,
                    EmailStoragePath = Path.Combine(FolderPath, id),
                    IsStoragePathComplete = true,
                    UIDSort = (int)summary.UniqueId.Id,
                    Validity = Folder.UidValidity
                };
                item.Answered = flags.HasFlag(MessageFlags.Answered);
                items.Add(item);
                if (from != null) contacts.Add((from, item));
            }
            PackageList.AddNewPackagesBatch(items);
            PackageList.HighestUid = Math.Max(PackageList.HighestUid, uids.Max(u => u.Id));
            PackageList.SaveToXML();
            if (announce)
                foreach (var item in items.Where(i => !i.EmailViewed))
                    PackageUpdated?.Invoke(this, "New", item);
            if (contacts.Count > 0)
                _transport.QueueContactsFromBatch(contacts);
            OnPropertyChanged(nameof(PackageList));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(UnviewedCount));
        }

        /// <summary>
        /// Downloads the bodies of stored messages that have no .eml file yet, newest first, one
        /// batch per call.
        /// </summary>
        public void SyncMessages()
        {
            if (Folder == null) return;
            OpenFolder(FolderAccess.ReadOnly);
            var pending = PackageList.PackageListItems.Where(p => !p.EmailMessageFileExists)
                .OrderByDescending(p => p.DateCreated).Take(_transport.SyncBatchSize).ToList();
            int done = 0;
            foreach (var item in pending)
            {
                if (!uint.TryParse(item.ID, out uint uid)) continue;
                try
                {
                    var message = Folder.GetMessage(new UniqueId(uid));
                    message.WriteTo(item.EmailMessageFilePath);
                    item.NotifyMessageDownloaded();
                    done++;
                }
                catch (MessageNotFoundException)
                {
                    File.WriteAllText(item.EmailMessageErrorFilePath, "message not found on server");
                }
            }
            if (done > 0) Log($"{Name}: {done} messages downloaded");
        }

        /// <summary>Sets the read state on the server first, then in the stored list.</summary>
        public async Task<bool> MarkPackageAsViewed(SSPackageListItem item, bool isRead, CancellationToken cancellationToken)
        {
            bool ok = await _transport.MarkMessageReadStatus(item, isRead, cancellationToken);
            if (ok)
            {
                PackageList?.SaveToXML();
                OnPropertyChanged(nameof(UnviewedCount));
            }
            return ok;
        }

        /// <summary>Deletes the message on the server, then drops it from the stored list.</summary>
        public async Task<bool> DeleteMessage(SSPackageListItem item)
        {
            bool ok = await _transport.DeleteMessage(item);
            if (ok && PackageList != null)
            {
                PackageList.PackageListItems.Remove(item);
                PackageList.SaveToXML();
                OnPropertyChanged(nameof(Count));
                OnPropertyChanged(nameof(UnviewedCount));
                PackageUpdated?.Invoke(this, "Deleted", item);
            }
            return ok;
        }

        public void UpdateGraphFolderCounts(int totalCount, int unreadCount)
        {
            _graphTotal = totalCount;
            _graphUnread = unreadCount;
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(UnviewedCount));
        }

        /// <summary>Called on the UI thread when the transport finished this folder.</summary>
        public void OnSyncCompleted(bool packagesChanged)
        {
            IsSyncing = false;
            Syncing = false;
            if (packagesChanged) OnPropertyChanged(nameof(PackageList));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(UnviewedCount));
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
