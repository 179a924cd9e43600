/*
 * Keeps one package's local-disk state next to the TelmeToPackage data it inherits. That state is
 * a per-package folder under LocalStoragePath holding package.xml, playlist.xml, thumbnails, flag
 * files and logs. The three path-based constructors fix the folder through LoadFileInformation
 * before anything else, because most bool properties read and write the SSPackageListItemFlags
 * object it creates for that folder. Display properties such as thumbnail paths, brushes,
 * visibilities and sort keys are computed on each read from the playlist reader, those flags and
 * file timestamps, and setters raise PropertyChanged so WPF bindings refresh.
 * DownloadPackageFilesInBackground fetches playlist files from the bucket on a worker task and
 * sets FullDownload once nothing has failed. DataContract members persist list state, and the
 * OnDeserialized hook rewrites storage paths that point at the session root folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using TelmeTo.ServiceReference;
using System.Runtime.CompilerServices;


namespace TelmeTo
{
    /// <summary>
    /// Of this class's own members, only those marked DataMember are written by the DataContract
    /// serializer. Values held in SSPackageListItemFlags stay in the package folder on disk and are
    /// not part of that state.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SSPackageListItem", Namespace = "http://www.mitaren.com")]
    public class SSPackageListItem : TelmeToPackage, INotifyPropertyChanged
    {
        /// <summary>
        /// Both FileInfo fields stay null until LoadFileInformation runs. ExistsLocally and Reader
        /// call LoadFileInformation on demand when PackageFileInfo is still null.
        /// </summary>
        FileInfo PackageFileInfo;
        FileInfo PlaylistFileInfo;
        /// <summary>
        /// Set by the directory and remote-package constructors before LoadFileInformation runs,
        /// and left null by the node constructor. FeedOrder and LastAccessTime treat a null value
        /// as a missing package.
        /// </summary>
        public DirectoryInfo PackageDirInfo;

        /// <summary>
        /// Callers must supply either a non-empty LocalStoragePath or PackageDirInfo, because with
        /// neither the DirectoryInfo constructor receives null and throws. The method also replaces
        /// _LocalFlags with a fresh flags object for the folder, so it must run before anything
        /// that relies on flags loaded from that folder.
        /// </summary>
        public void LoadFileInformation()
        {
            // if the directory info isnt already there, try to retrieve it
            if (String.IsNullOrEmpty(this.LocalStoragePath) && this.PackageDirInfo != null)
            {
                // This assignment goes through the LocalStoragePath setter. A later read may
                // therefore append ID when the path is not marked complete and does not already
                // contain the ID.
                this.LocalStoragePath = this.PackageDirInfo.FullName;
            }
            else if (PackageDirInfo == null)
            {
                // The read goes through the getter, which may append ID to the stored path and
                // create the directory before DirectoryInfo is built.
                this.PackageDirInfo = new DirectoryInfo(this.LocalStoragePath);
            }

            // create the path if it doesnt exist
            if (!Directory.Exists(this.LocalStoragePath))
            {
                Directory.CreateDirectory(this.LocalStoragePath);
            }

            // Both file paths are built by joining with a backslash, so the stored path is
            // expected to have no trailing separator.
            string PackageFilePath = this.LocalStoragePath + @"\package.xml";
            PackageFileInfo = new FileInfo(PackageFilePath);

            string PlaylistFilePath = this.LocalStoragePath + @"\playlist.xml";
            this.PlaylistFileInfo = new FileInfo(PlaylistFilePath);

            // The remote-package constructor later syncs Flags through _LocalFlags directly, and
            // that only works because it is created here.
            _LocalFlags = new SSPackageListItemFlags(this.LocalStoragePath);
            this.LastTimePlayed = _LocalFlags.LastViewedTime;

            
        }

        /// <summary>
        /// Holds DateTime.MinValue until LastFacebookAutoPost is first read or set. That default is
        /// the getter's signal to load the value from the flag file.
        /// </summary>
        DateTime _LastFacebookAutoPost;
        SSPackageList packageList;

        /// <summary>
        /// Returns whatever SSPlayList.DownloadPlayList returns when playlist.xml is missing, and
        /// an empty string when the file is already local. For owner u1 and package p9, the URL is
        /// the bucket root followed by u1/playlists/p9/playlist.xml.
        /// </summary>
        public string DownloadPlaylistIfNotLocal()

        {
            // load the playlist if it does not exist
            string strPlaylistPath = this.LocalStoragePath + @"\playlist.xml";
            if (!File.Exists(strPlaylistPath))
            {
                string link = S3.S3URL.GetBucketRootURL("telmeto") + OwnerID + "/playlists/" + PackageID + "/playlist.xml";
                return SSPlayList.DownloadPlayList(link, strPlaylistPath);
            }
            return string.Empty;
        }

        

        /// <summary>
        /// Empties the folder named by LocalFlags.DirectoryPath of every file and subfolder but
        /// keeps the folder itself. It then removes files matching *.rfnd* from the parent folder,
        /// a pattern that also covers the .rfndflag markers that CannotBeDownloaded looks for.
        /// </summary>
        public void Reset()
        {
            DirectoryInfo diPackage = new DirectoryInfo(LocalFlags.DirectoryPath);
            foreach (FileInfo fi in diPackage.GetFiles())
            {
                fi.Delete();
            }
            foreach (DirectoryInfo di in diPackage.GetDirectories())
            {
                di.Delete(true);
            }
            DirectoryInfo diIn = new DirectoryInfo(diPackage.Parent.FullName);
            foreach (FileInfo fi in diIn.GetFiles("*.rfnd*"))
            {
                fi.Delete();
            }
        }

        /// <summary>
        /// Writes the flag to the local store first, then merges the local flags back into the
        /// inherited Flags using LastUpdate. Reversing the order would merge the old value.
        /// </summary>
        public void SetFlag(string strFlag, bool value)
        {
            LocalFlags.SetFlag(strFlag, value);
            this.Flags = _LocalFlags.SyncFlags(this.Flags, this.LastUpdate);
            OnPropertyChanged(new PropertyChangedEventArgs("Flags"));
        }
        private string _WaitMessage = string.Empty;
        /// <summary>
        /// Derived from _WaitMessage, so the WaitMessage setter raises this name as well as its
        /// own.
        /// </summary>
        public bool WaitMessageExists { get { return !(string.IsNullOrEmpty(_WaitMessage)); } }

        public string WaitMessage
        {
            get { return _WaitMessage; }
            set
            {
                _WaitMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WaitMessageExists"));
                OnPropertyChanged(new PropertyChangedEventArgs("WaitMessage"));
            }
        }

        public bool GetFlag(string strFlagName)
        {
            return LocalFlags.GetFlag(strFlagName);
        }

        /// <summary>
        /// This lock belongs to one item, so it only orders appends made through this item's
        /// WriteStringToFile calls.
        /// </summary>
        private object lockobject = new object();


        /// <summary>
        /// One day, added to the cached last auto-post time by NextFacebookEligibility.
        /// </summary>
        private TimeSpan OneDayTimeSpan = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// This value is static and writable, so changing it alters the gap ReasonCannotPost
        /// enforces for every item at once.
        /// </summary>
        public static int HoursBetweenPackagePosts = 24;

        /// <summary>
        /// Leaves every path, FileInfo and flag object unset. LocalFlags is then built lazily from
        /// LocalStoragePath the first time a flag property is used.
        /// </summary>
        public SSPackageListItem()
        {

        }

        /// <summary>
        /// Only rewrites paths when SSPackageList.LocalStoragePathHack is set. A complete path is
        /// replaced only when it equals that root (trailing slashes ignored), so C:\x\ and C:\x
        /// match and become C:\x\g_ followed by 16 hex characters. An incomplete path becomes the
        /// root joined with the raw ID.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext c)
        {
            if (IsStoragePathComplete)
            {
                // Only fix up paths that are clearly contaminated:
                // - If LocalStoragePathHack is set (session-temporary folder)
                // - Path is the root folder (not a subfolder)
                if (
                    !string.IsNullOrEmpty(SSPackageList.LocalStoragePathHack) &&
                    !string.IsNullOrEmpty(this.ID) &&
                    !string.IsNullOrEmpty(this._LocalStoragePath) &&
                    this._LocalStoragePath.TrimEnd('\\', '/') == SSPackageList.LocalStoragePathHack.TrimEnd('\\', '/')
                )
                {
                    // The field is assigned directly rather than through the property, which keeps
                    // the getter from appending the ID to a path already marked complete. ID is
                    // non-empty here, so the hash helper always returns a name.
                    string safeFolderName = SSPackageListItem.SanitizeGraphIdForPath(this.ID);
                    if (!string.IsNullOrEmpty(safeFolderName))
                        this._LocalStoragePath = System.IO.Path.Combine(
                            SSPackageList.LocalStoragePathHack, safeFolderName);
                }
            }
            else if (!string.IsNullOrEmpty(SSPackageList.LocalStoragePathHack) && !string.IsNullOrEmpty(this.ID))
            {
                // Goes through the setter. The getter later sees the ID already in the path and
                // does not append it a second time.
                LocalStoragePath = Path.Combine(SSPackageList.LocalStoragePathHack, this.ID);
            }
        }

        [OnSerializing]
        void OnSerializing(StreamingContext c)
        {
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext c)
        {
        }

        /// <summary>
        /// The order matters. PackageDirInfo must exist before LoadFileInformation can take the
        /// path from it, and ID is still null during that call, so the folder path is used
        /// unchanged. For the folder C:\In\abc, ID becomes abc, and later getter reads find abc in
        /// the path and leave it.
        /// </summary>
        public SSPackageListItem(DirectoryInfo packageDirInfo)
        {
            this.PackageDirInfo = packageDirInfo;
            this.LoadFileInformation();
            if (this.ID == null)
            {
                this.ID = this.PackageDirInfo.Name;
            }


            // GetPackageLogPath reads LocalStoragePath, so the log location depends on the folder
            // fixed just above. PackageLogFile is only assigned in this constructor.
            this.PackageLogFile = new SSLogFile(GetPackageLogPath(), false);
            // Fills Owner, Subject, Tag, DateCreated, ThreadID and recipients from the package.xml
            // located by LoadFileInformation.
            SSNode node = new SSNode(PackageFileInfo.FullName);
            this.LoadPackageFromNode(node);

        }

        /// <summary>
        /// Records the attempt time, then measures the hours since LastFacebookAutoPost, which may
        /// be read from the flag file's write time. With a gap of 24 hours, a post 10 hours ago
        /// returns the refusal text and one 30 hours ago returns an empty string. A missing flag
        /// file gives a very early write time, so posting is allowed.
        /// </summary>
        public string ReasonCannotPost()
        {
            LastFacebookPostAttempt = DateTime.Now;
            if ((LastFacebookPostAttempt - LastFacebookAutoPost).TotalHours < HoursBetweenPackagePosts)
                return "no post... package posted less than " + HoursBetweenPackagePosts.ToString() + " hours ago";
            return string.Empty;
        }

         /// <summary>
         /// Appends one line, and StreamWriter in append mode creates the file when it is absent.
         /// Every exception is swallowed, so a failed write leaves no trace for the caller.
         /// </summary>
         public void WriteStringToFile(string str2Write, string strFile)
        {
            //This string is written to the designated file.
                
                try
            {
                lock (lockobject)
                {
                    using (StreamWriter sw = new StreamWriter(strFile, true)) //load a writer
                    {
                        //Line completed and added as item
                        sw.WriteLine(str2Write);
                    }
                }
            }
            catch (Exception)
            {
                //File was closed OR we got a weird exception...
            }
        }

        /// <summary>
        /// Creates the facebookposts subfolder on every read when it is missing. The trailing
        /// backslash lets FacebookPostsFlagPath append the file name directly.
        /// </summary>
        string FacebookPostsDirectory
        {
            get
            {
                string dirPath = LocalStoragePath + @"\facebookposts\";
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                return dirPath;

            }
        }
        string FacebookPostsFlagPath
        {
            get
            {
                return FacebookPostsDirectory + @"lastpost.flg";
            }
        }

        /// <summary>
        /// Uses the file's last write time rather than the text written into it. A fresh instance
        /// therefore recovers the last post moment from the file's timestamp.
        /// </summary>
        DateTime LastAutoPostFlagDate
        {
            get
            {
                FileInfo fi = new FileInfo(FacebookPostsFlagPath);
                return fi.LastWriteTime;
            }
        }

        public DateTime LastFacebookPostAttempt { get; set; }
 
        /// <summary>
        /// The getter reads the flag file once and caches the result in the field. The setter
        /// caches the value and appends its text to the flag file, which also updates the write
        /// time that a later instance will read.
        /// </summary>
        public DateTime LastFacebookAutoPost
        {
            get
            {
                if (this._LastFacebookAutoPost == default(DateTime))
                {
                    this._LastFacebookAutoPost = LastAutoPostFlagDate;
                }
                return _LastFacebookAutoPost;
            }
            set
            {
                this._LastFacebookAutoPost = value;
                WriteStringToFile(value.ToString(), FacebookPostsFlagPath);
            }
        }

        /// <summary>
        /// Reads the field, not the property, so it does not touch the flag file. Until
        /// LastFacebookAutoPost has been read or set, the result is DateTime.MinValue plus one day.
        /// </summary>
        public DateTime NextFacebookEligibility 
        {
            get 
            {
                return this._LastFacebookAutoPost + this.OneDayTimeSpan;
             
            }
        }

        DateTime _LastTimePlayed;

        /// <summary>
        /// LoadFileInformation copies this from the flags' LastViewedTime. Setting it raises no
        /// PropertyChanged.
        /// </summary>
        public DateTime LastTimePlayed
        {
            get { return _LastTimePlayed; }
            set
            {
                _LastTimePlayed = value;
            }
        }

        /// <summary>
        /// Package coming off a network with IsSecure = Yes
        /// </summary>
        public bool IsSecure { get; set; }

        /// <summary>
        /// Builds the folder as the list's LocalStoragePath joined with package.ID. A null
        /// package.ID makes Path.Combine throw, and packagelist must not be null.
        /// LoadFileInformation runs before ID is copied, so at that point the folder path is used
        /// exactly as built.
        /// </summary>
        public SSPackageListItem(TelmeToPackage package, SSPackageList packagelist)
        {
            this.PackageList = packagelist;

            string LocalPath = System.IO.Path.Combine(packagelist.LocalStoragePath, package.ID);
            this.PackageDirInfo = new DirectoryInfo(LocalPath);
            this.LoadFileInformation();

            this.ID = package.ID;
            this.Subject = package.Subject;
            this.Tag = package.Tag;
            OwnerID = package.OwnerID;
            OwnerName = package.OwnerName;
            OwnerEmail = package.OwnerEmail;
            LastUpdate = package.LastUpdate;
            DateCreated = package.DateCreated;
            ThumbnailURL = package.ThumbnailURL;
            LinterThumbnailURL = package.LinterThumbnailURL;
            Channels = package.Channels;
            Keywords = package.Keywords;
          

            // Remote recipients arrive as TelmeToUser values and are wrapped one by one into
            // SSContact. A null remote list leaves an empty list rather than null.
            Recipients = new List<SSContact>();
            if (package.Recipients != null)
            {
                foreach(TelmeToUser u in package.Recipients)
                {
                    Recipients.Add(new SSContact(u));
                }
            }

            // For example, Tag Trip and Subject Photos with no Keywords give the text trip photos.
            if (String.IsNullOrEmpty(Keywords))
                this.Keywords = (this.Tag + " " + this.Subject).ToLower();

            // sync beteen remote flag and local as necessary
            Flags = _LocalFlags.SyncFlags(package.Flags, package.LastUpdate);
            // These values come only from the remote copy. IsPersonal is written into the local
            // flag store through its setter, while IsSecure is kept only in memory.
            if (package.NonSyncData != null)
            {
                IsPersonal = package.NonSyncData.IsPersonal;
                IsSecure = package.NonSyncData.IsSecure;
            }
        }

        /// <summary>
        /// True when there is no first playlist item or when its path has no extension. An entry
        /// named notes counts as referenced, while clip.mp4 does not.
        /// </summary>
        public bool IsReferenced
        {
            get
            {
                if (FirstPlayListItem == null) return true;
                FileInfo fi = new FileInfo(FirstPlayListItem.ToLower());
                if (String.IsNullOrEmpty(fi.Extension)) return true;
                return false;
            }
        }

        /// <summary>
        /// Reading Thumbnail builds a BitmapImage from ThumbnailUri, and ThumbnailUri is then
        /// evaluated again for the text.png test, which ignores case. Any exception from either
        /// read yields false.
        /// </summary>
        public bool TextOnlyReply
        {
            get
            {
                try
                {
                    if (this.Thumbnail == null) return false;
                    if (ThumbnailUri.ToLower().Contains("text.png"))
                        return true;
                }
                catch
                {

                }
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used by setters that pass PropertyChangedEventArgs. The string overload below, which
        /// fills the name from the caller, is used by TextSize.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Notifies a specification that a property has changed.
        /// </summary>
        /// <param name="propertyName">
        /// The property that has changed.
        /// </param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Save a copy of the PropertyChanged event for thread safety.
            var handler = PropertyChanged;

            // Notify each attached listener.
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SSLogFile PackageLogFile;

        /// <summary>
        /// A case-sensitive substring test. Any path with In after its first character, such as
        /// C:\Data\In\p9, logs to SyncDown, while C:\Data\Out\p9 logs to SyncUp.
        /// </summary>
        string GetPackageLogPath()
        {
            if (this.LocalStoragePath.IndexOf("In") > 0)
                return this.LocalStoragePath + @"\SyncDown\package.log";
            else
                return this.LocalStoragePath + @"\SyncUp\package.log";
        }
        /// <summary>
        /// Sets no folder, FileInfo or flags. LocalStoragePath stays null, so Reader, thumbnails
        /// and other file-based properties fall back to their empty or null answers.
        /// </summary>
        public SSPackageListItem(SSNode node)
        {
            LoadPackageFromNode(node);
        }

        /// <summary>
        /// Without a Recipients element, the existing Recipients list is left untouched. Otherwise
        /// it fills two parallel collections in the same order: this class's SSContact list and the
        /// inherited TelmeToUser array.
        /// </summary>
        private void LoadRecipients(SSNode node)
        {
            XmlNode RecipientsNode = node.GetElementNode("Recipients");
            if (RecipientsNode == null) return;
            Recipients = new List<SSContact>();
            int cnt = RecipientsNode.ChildNodes.Count;
            // base.Recipients is the inherited array, separate from this class's List property of
            // the same name. Its size is the element's child count, including every child node.
            base.Recipients = new TelmeToUser[cnt];
            for(int i=0; i<cnt; i++)
            {
                // PackageList is null for items built by the node constructor, so these contacts
                // get no list reference.
                SSContact c = new SSContact(PackageList);
                SSNode nd = new SSNode(RecipientsNode.ChildNodes[i]);
                c.ID = nd.GetElementValue("ID");
                c.Name = nd.GetElementValue("Name");
                c.EmailAddress = nd.GetElementValue("EmailAddress");
                base.Recipients[i] = new TelmeToUser();
                base.Recipients[i].ID = c.ID;
                base.Recipients[i].Name = c.Name;
                base.Recipients[i].EmailAddress = c.EmailAddress;

                this.Recipients.Add(c);
            }

        }
        /// <summary>
        /// Owner is assigned first so that reads of Owner below return this new object instead of
        /// re-reading package.xml. The flat OwnerID, OwnerName and OwnerEmail fields are then
        /// copied from it.
        /// </summary>
        private void LoadPackageFromNode(SSNode node)
        {
            this.Owner = new TelmeToUser();
            this.Owner.Name = node.GetElementValue("OwnerName");
            this.Owner.EmailAddress = node.GetElementValue("OwnerEmail");
            Owner.ID = node.GetElementValue("OwnerID");
            // The avatar URL follows the bucket pattern of root, then owner ID, then
            // /userprofile/Avatar.jpg. OwnerAvatar loads from local contact storage instead.
            Owner.Avatar = S3.S3URL.GetBucketRootURL("telmeto") + Owner.ID + "/userprofile/Avatar.jpg";

            if (!string.IsNullOrEmpty(this.Owner.EmailAddress) && this.Owner.Name.Length == 0)
            {
                // Requires at least one character before the @. An email such as name@host with an
                // empty name gives the name name, while @host leaves the name empty.
                if (Owner.EmailAddress.IndexOf('@') > 0)
                {
                    Owner.Name = Owner.EmailAddress.Substring(0, Owner.EmailAddress.IndexOf('@'));
                }
            }
            this.OwnerID = this.Owner.ID;
            this.OwnerName = this.Owner.Name;
            this.OwnerEmail = this.Owner.EmailAddress;
            this.Subject = node.GetElementValue("Subject");
            this.ThumbnailURL = node.GetElementValue("Thumbnail");
            this.Tag = node.GetElementValue("Tag");
            // The parsed date is converted to local time before being stored in DateCreated.
            DateCreated = node.GetElementValueAsDate("DateCreated").ToLocalTime();
            this.ThreadID = node.GetElementValue("ThreadID");
            this.LoadRecipients(node);
        }

        /// <summary>
        /// Refresh is needed because a FileInfo caches existence from its first query. Without it,
        /// a package.xml written after that query would still report missing.
        /// </summary>
        public bool ExistsLocally
        {
            get
            {
                if (this.PackageFileInfo == null)
                {
                    this.LoadFileInformation();
                }
                PackageFileInfo.Refresh();
                return this.PackageFileInfo.Exists;
            }
        }
        /// <summary>
        /// Any .rfndflag file in the package folder marks the item as not downloadable. Reset
        /// removes those files.
        /// </summary>
        public bool CannotBeDownloaded
        {
            get
            {
                DirectoryInfo di = new DirectoryInfo(this.LocalStoragePath);
                if (di.GetFiles("*.rfndflag").Count() > 0) return true;
                return false;
            }
        }
        public string ReasonToNotDownloadLinkText
        {
            get
            {
                if (string.IsNullOrEmpty(ReasonToNotDownload))
                {
                    return string.Empty;
                }
                return ReasonToNotDownload + " [try again]";
            }
        }

        /// <summary>
        /// Joins the text of every flag file, each followed by a space, then filters it. A file
        /// saying could not parse x gives can not be downloaded: disallowed, while one saying too
        /// large keeps its text and its trailing space.
        /// </summary>
        public string ReasonToNotDownload
        {
            get
            {
                DirectoryInfo di = new DirectoryInfo(this.LocalStoragePath);
                FileInfo[] fil = di.GetFiles("*.rfndflag");
                if (fil.Count() > 0)
                {
                    string strReason = string.Empty;
                    foreach (FileInfo fi in fil)
                    {
                        strReason += SSPlayListReader.ReadFileIntoString(fi.FullName)+ " ";
                    }
                    strReason = FilterReason(strReason);
                    return "can not be downloaded: " + strReason;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Any occurrence of could not parse replaces the whole combined reason, even when other
        /// flag files held different text.
        /// </summary>
        string FilterReason(string strReason)
        {
            if (string.IsNullOrEmpty(strReason)) return string.Empty;
            if (strReason.Contains("could not parse")) return "disallowed";
            return strReason;
        }

        /// <summary>
        /// Writes the flags directly rather than through the DownloadApproved and FullDownload
        /// setters, so it raises the change notifications itself. Afterwards CurrentlyDownloading
        /// reads true.
        /// </summary>
        public void StartDownload()
        {
            this.LocalFlags.DownloadApproved = true;
            this.LocalFlags.FullDownload = false;
            OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyDownloading"));
            OnPropertyChanged(new PropertyChangedEventArgs("FullDownload"));
        }

        /// <summary>
        /// True between approval and completion. FullDownload turning true ends it, and so does
        /// DownloadApproved being cleared.
        /// </summary>
        public bool CurrentlyDownloading
        {
            get {
                return this.LocalFlags.DownloadApproved && !this.FullDownload;
            }
        }

        /// <summary>
        /// Created lazily from LocalStoragePath when LoadFileInformation has not run.
        /// LoadFileInformation replaces it whenever it runs, so flags changed on an older object
        /// stay only on that object.
        /// </summary>
        private SSPackageListItemFlags LocalFlags
        {
            get
            {
                if (_LocalFlags == null)
                {
                    _LocalFlags = new SSPackageListItemFlags(this.LocalStoragePath);
                }
                return _LocalFlags;
            }
        }

        private SSPackageListItemFlags _LocalFlags;
        /// <summary>
        /// Each child of the thread file's root becomes an item through the node constructor, so
        /// these items have no folder or flags. Every item shares the same Recipients list
        /// instance, so a change through one shows on all.
        /// </summary>
        public static List<SSPackageListItem> LoadThreadPackages(string strThreadXMLFile, List<SSContact> Recipients)
        {
            SSNode nodeSyncMessages = new SSNode(strThreadXMLFile);
            List<SSPackageListItem> threadpackages = new List<SSPackageListItem>();

            foreach (XmlNode nd in nodeSyncMessages.RootNode.ChildNodes)
            {
                SSPackageListItem pli = new SSPackageListItem(new SSNode(nd));
                pli.Recipients = Recipients;
                // The thread file's path is used to mark the package that opened the thread. This
                // is a substring test; an item without a PackageID is not marked.
                if (!string.IsNullOrEmpty(pli.PackageID) && strThreadXMLFile.Contains(pli.PackageID))
                    pli.Selected = true;
                threadpackages.Add(pli);

            }
            return threadpackages;
        }



        /// <summary>
        /// Hides the inherited Recipients array. LoadRecipients keeps both filled, while the
        /// remote-package constructor fills only this list.
        /// </summary>
        [DataMember]
        public List <SSContact> Recipients { get; set; }

        string _PercentCompleteText;

        /// <summary>
        /// Sorts a path into video, audio, photos or files by lower-cased extension, and returns
        /// error when FileInfo rejects the path. The video list matches IsVideoFile and
        /// LocalThumbnail, so adding an extension in one place leaves the others unchanged.
        /// </summary>
        string GetAttachmentTypeFromFilePath(string strFilePath)
        {
            try
            {
                FileInfo fi = new FileInfo(strFilePath);
                switch (fi.Extension.ToLower())
                {
                    case ".mp4":
                    case ".mpg":
                    case ".wmv":
                    case ".avi":
                    case ".mov":
                    case ".mts":
                    case ".mkv":
                    case ".flv":
                    case ".m4v":
                    case ".mpeg":
                    case ".webm":
                    case ".dvr-ms":
                        return "video";
                    case ".mp3":
                    case ".wma":   // windows media plaery
                    case ".m4a":   // iTunes
                    case ".wav":
                    case ".aac":
                    case ".ogg":
                    case ".flac":
                        return "audio";
                    case ".jpg":
                    case ".bmp":
                    case ".svg":
                    case ".gif":
                    case ".png":
                    case ".webp":
                    case ".jpeg":
                        return "photos";
                    default:
                        return "files";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }


        /// <summary>
        /// Reading Reader may create the reader from disk, so this check can perform file I/O and
        /// show a message box on error.
        /// </summary>
        public bool IsValidItem
        {
            get
            {
                return Reader != null;
            }
        }
        SSPlayListReader m_reader;

        /// <summary>
        /// Replaces any cached reader, whether or not the lazy getter built one. The XmlReader is
        /// passed both to the constructor and to LoadPlayList.
        /// </summary>
        public void LoadReader(string strPackageXMLURL)
        {
            
            XmlReader reader = XmlReader.Create(strPackageXMLURL);
            this.m_reader = new SSPlayListReader(strPackageXMLURL, reader);
            this.m_reader.LoadPlayList(reader);
        }
        
        /// <summary>
        /// Built only when LocalStoragePath is set and package.xml exists. A null result is not
        /// cached, so later reads retry after the file arrives. An exception shows a MessageBox on
        /// the calling thread and returns null.
        /// </summary>
        public SSPlayListReader Reader
        {
            get
            {
                try
                {
                    if (m_reader == null)
                    {
                        if (string.IsNullOrEmpty(this.LocalStoragePath))
                        {
                            return null;
                        }

                        if (string.IsNullOrEmpty(LocalStoragePath)) return null;

                        if (this.PackageFileInfo == null)
                        {
                            LoadFileInformation();
                        }
                        PackageFileInfo.Refresh();
                        if (PackageFileInfo.Exists)
                            m_reader = new SSPlayListReader(this.LocalStoragePath);
                        else
                        {
                            m_reader = null;
                        }


                    }
                    return m_reader;
                }
                catch (Exception er)
                {
                    MessageBox.Show("error in SSPackageList Reader:" + er.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// Recomputed on every read through Reader. A first name already containing the storage
        /// path, compared without case, is returned as it is. Otherwise clip.mp4 under C:\In\p9
        /// becomes C:\In\p9\clip.mp4. Any exception yields null.
        /// </summary>
        string FirstPlayListItem
        {
            get
            {
                try
                {
                    if (this.Reader != null && this.Reader.PlayListItems != null && this.Reader.PlayListItems.Count > 0)
                    {

                        string strFirstPlayListItem = null;
                        if (this.Reader.PlayListItems.Count > 0)
                        {
                            strFirstPlayListItem = this.Reader.PlayListItems[0].FileName.Trim();
                        }

                        if (strFirstPlayListItem.ToLower().Contains(LocalStoragePath.ToLower()))
                        {
                            return strFirstPlayListItem;
                        }
                        else
                        {
                            return Path.Combine(LocalStoragePath, strFirstPlayListItem);
                        }
                    }
                    return null;
                }
                catch(Exception)
                {
                    return null;
                }
            }
        }



        

        /// <summary>
        /// Builds a new BitmapImage from ThumbnailUri on each read, and reading ThumbnailUri can
        /// start a thumbnail download. When the URI cannot be used, Loading.gif from RootImagePath
        /// is shown instead.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get {
                try
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(ThumbnailUri));
                }
                catch(Exception)
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(GetImagePath("Loading.gif")));
                }
            }
            
        }

        // Helper method to asynchronously download a file and save it to a local path
        private static async Task DownloadFileAsync(string url, string destinationPath)
        {
            // This two-argument overload makes its own HttpClient, throws on a non-success status
            // and writes straight to the destination. The background download code always passes a
            // log callback, so it binds to the three-argument overload further down.
            // ResponseHeadersRead streams the body instead of buffering it.
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(string.Format("HTTP request failed with status code {0}", response.StatusCode));
                    }
                    using (System.IO.Stream contentStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (FileStream fileStream = File.Create(destinationPath))
                        {
                            await contentStream.CopyToAsync(fileStream);
                        }
                    }
                }
            }
        }

    

        /// <summary>
        /// Checks in order: no storage path, then an existing local thumbnail.jpg, then
        /// ThumbnailURL, then the default bucket URL. When only a remote copy exists, it returns
        /// the remote URL at once and hands the download to SSFile.DownloadFile, whose callback
        /// raises Thumbnail so the next read finds the local file.
        /// </summary>
        public string ThumbnailUri
        {
            get {
                try
                {
                    if (string.IsNullOrEmpty(LocalStoragePath))
                    {
                        return GetImagePath("warning.png");
                    }
                    // if its not in the folder, download it first 
                    string localFilePath = Path.Combine(LocalStoragePath, "thumbnail.jpg");
                    // When the folder name does not contain the ID, as with a hashed folder name
                    // set in OnDeserialized, the thumbnail is looked for in a further ID
                    // subfolder.
                    if (!localFilePath.Contains(ID))
                    {
                        localFilePath = Path.Combine(LocalStoragePath, ID, "thumbnail.jpg");
                    }
                    if (System.IO.File.Exists(localFilePath))
                    {
                        return localFilePath;
                    }
                    else
                    {
                        string defaultThumbnailUrl = S3.S3URL.GetBucketRootURL("telmeto") + OwnerID + "/playlists/" + PackageID + "/thumbnail.jpg";

                        if (!string.IsNullOrEmpty(ThumbnailURL))
                        {
                            if (ThumbnailURL.ToLower().Contains("error"))
                            {
                                return GetImagePath("warning.png");
                            }
                            string strThumbnailUrl = this.ThumbnailURL;
                            if (!strThumbnailUrl.ToLower().StartsWith("http"))
                            {
                                // A relative name is resolved against the package's bucket folder.
                                // For thumb.jpg with owner u1 and package p9, the result is the
                                // root followed by u1/playlists/p9/thumb.jpg.
                                strThumbnailUrl = S3.S3URL.GetBucketRootURL("telmeto") + OwnerID + "/playlists/" + PackageID + "/" + strThumbnailUrl;
                            }
                            // Ensure the directory exists — it may not if the package was never
                            // fully downloaded locally.
                            try
                            {
                                string thumbDir = System.IO.Path.GetDirectoryName(localFilePath);
                                if (!string.IsNullOrEmpty(thumbDir) && !System.IO.Directory.Exists(thumbDir))
                                    System.IO.Directory.CreateDirectory(thumbDir);
                            }
                            catch { }
                            // Each read that finds no local file calls the download again, so
                            // repeated binding reads before it lands repeat the request.
                            SSFile.DownloadFile(strThumbnailUrl, localFilePath, this.DownloadLogEvent);
                            return strThumbnailUrl;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(OwnerID) || string.IsNullOrEmpty(PackageID))
                            {
                                return GetImagePath("warning.png");
                            }
                            return defaultThumbnailUrl;
                        }
                    }
                }
                catch(Exception )
                {

                    return GetImagePath("warning.png");
                }
            }
        }
        /// <summary>
        /// Ignores the event text and only signals that Thumbnail should be re-read.
        /// </summary>
        public void DownloadLogEvent(string strEvent)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Thumbnail"));
        }

        /// <summary>
        /// Plain concatenation, so RootImagePath must end with a separator.
        /// </summary>
        string GetImagePath(string s)
        {
            return SSPackageList.RootImagePath + s;
        }


        /// <summary>
        /// Chooses by the lower-cased extension of the first playlist item. For example,
        /// C:\In\p9\Clip.MP4 matches .mp4 and returns VideoThumbnail, which keeps the original
        /// case. Without a reader it falls back to ThumbnailURL, and without a first item to
        /// Text.png.
        /// </summary>
        public string LocalThumbnail
        {
            get
            {
                try
                {
                    if (Reader == null)
                    {
                        return ThumbnailURL;
                    }

                    if (FirstPlayListItem == null)
                    {
                        return GetImagePath("Text.png");
                    }

                    FileInfo fi = new FileInfo(FirstPlayListItem.Trim().ToLower());
                    switch (fi.Extension)
                    {

                        case ".mp4":
                        case ".wmv":
                        case ".avi":
                        case ".mov":
                        case ".mts":
                        case ".mpg":
                        case ".mpeg":
                        case ".mkv":
                        case ".webm":
                        case ".flv":
                        case ".m4v":
                        case ".dvr-ms":
                            return VideoThumbnail;
                        case ".mp3":
                        case ".wma":
                        case ".flac":
                        case ".aac":
                        case ".ogg":
                        case ".m4a":   // iTunes
                            return VoiceIcon;
                        case ".wav":
                            return GetImagePath("Voicemail.png");
                        case ".jpg":
                        case ".jpeg":
                        case ".bmp":
                        case ".png":
                        case ".gif":
                        case ".webp":
                        case ".svg":
                            return FirstPlayListItem;
                        case "": // old bug.. used to have blank file names inside of email packages
                            if (!string.IsNullOrEmpty(ThumbnailURL))
                            {
                                return this.ThumbnailURL;
                            }
                            else
                            {
                                // The exception is caught below, so an item with neither an
                                // extension nor a ThumbnailURL shows text.png.
                                throw new Exception("wtf");
                            }
                        case ".html":
                        case ".htm":
                            return GetImagePath("Link.png");
                        case ".eml":
                            return GetImagePath("Email.png");
                        default:
                            return GetImagePath("Attachment.png");
                    }
                }
                catch (Exception)
                {
                    return GetImagePath("text.png");
                }

            }
        }

        /// <summary>
        /// For .mp3, the last character is swapped for 4 and _thumbnail.jpg appended, so a.mp3
        /// gives a.mp4_thumbnail.jpg, the name VideoThumbnail would use for a.mp4. Other extensions
        /// and errors give VoiceMail.png.
        /// </summary>
        public string VoiceIcon
        {
            get
            {
                if (this.FirstPlayListItem == null)
                {
                    return GetImagePath("VoiceMail.png");
                }
                try
                {
                    string strExt = Path.GetExtension(FirstPlayListItem).ToLower();
                    switch (strExt)
                    {
                        case ".mp3":
                            string strthumb  = FirstPlayListItem.Substring(0, FirstPlayListItem.Length - 1) + "4";
                            return strthumb+ "_thumbnail.jpg";
                        default:
                            return GetImagePath("VoiceMail.png");
                    }
                }
                catch
                {
                }
                return GetImagePath("VoiceMail.png");
            }
        }
        /// <summary>
        /// Returns a path only for .wmv, .mp4 and .avi. Other video types such as .mkv give null,
        /// and LocalThumbnail passes that null on.
        /// </summary>
        public string VideoThumbnail
        {
            get
            {
                if (this.FirstPlayListItem == null)
                {
                    return null;
                }
                try
                {
                    string strExt = Path.GetExtension(FirstPlayListItem).ToLower();
                    switch (strExt)
                    {
                        case ".wmv":
                        case ".mp4":
                        case ".avi":
                            return FirstPlayListItem + "_thumbnail.jpg";
                        default:
                            return null;
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Accepts only four image extensions, fewer than LocalThumbnail's seven.
        /// </summary>
        public string PhotoThumbnail
        {
            get
            {
                if (this.FirstPlayListItem == null)
                {
                    return null;
                }
                try
                {
                    string strExt = Path.GetExtension(FirstPlayListItem).ToLower();
                    switch (strExt)
                    {
                        case ".jpg":
                        case ".png":
                        case ".gif":
                        case ".bmp":
                            return FirstPlayListItem;
                        default:
                            return null;
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// True if the first playlist item is a video file with a thumbnail.
        /// </summary>
        public bool IsVideoContent
        {
            get
            {
                // The thumbnail file need not exist. Only the extension is checked through
                // VideoThumbnail.
                return this.VideoThumbnail != null;
            }
        }

        /// <summary>
        /// Looks only at the first playlist item. It is YouTube content when FileType is exactly
        /// youtube or its URL contains one of the two host names, and any error yields false.
        /// </summary>
        public bool IsYouTubeContent
        {
            get
            {
                try
                {
                    if (this.Reader != null && this.Reader.PlayListItems != null &&
                        this.Reader.PlayListItems.Count > 0)
                    {
                        SSPlayListItem item = this.Reader.PlayListItems[0];
                        if (item.FileType == "youtube") return true;
                        if (!string.IsNullOrEmpty(item.URL))
                        {
                            if (item.URL.Contains("youtube.com") || item.URL.Contains("youtu.be"))
                                return true;
                        }
                    }
                }
                catch { }
                return false;
            }
        }


        public List<SSPackageListItem> ThreadPackages { get; set; }

        /// <summary>
        /// A read-only alias, so it changes whenever ID changes.
        /// </summary>
        public string PackageID
        {
            get { return ID; }
        }

        public string ThreadID { get; set; }


        private TelmeToUser _Owner;

        
        /// <summary>
        /// When no owner is cached, it loads package.xml through PackageFileInfo, which must
        /// already be set by LoadFileInformation. Empty ID and email on the cached owner are then
        /// filled from the flat OwnerID and OwnerEmail fields, and that changes the stored object.
        /// </summary>
        public TelmeToUser Owner
        {
            get {
                if (this._Owner == null)
                {
                    SSNode node = new SSNode(this.PackageFileInfo.FullName);
                    this.LoadPackageFromNode(node);
               }
                if (string.IsNullOrEmpty(this._Owner.ID))
                {
                    this._Owner.ID = OwnerID;
                }
                if (string.IsNullOrEmpty(this._Owner.EmailAddress))
                {
                    this._Owner.EmailAddress = OwnerEmail;
                }

                return this._Owner;
            }
            set { this._Owner = value; }
        }

        /// <summary>
        /// Any primary channel name suppresses the avatar, matching PublisherName, which shows the
        /// channel instead of the owner.
        /// </summary>
        public ImageSource PublisherAvatar
        {
            get
            {
                if (!string.IsNullOrEmpty(PrimaryChannelName))
                {

                    return null;
                }
                return this.OwnerAvatar;
            }
        }

        public string PublisherName
        {
            get
            {
                if (!string.IsNullOrEmpty(PrimaryChannelName))
                {
                    return PrimaryChannelName;
                }
                return OwnerName;
               
            }
        }


        /// <summary>
        /// A plain field, so changing it notifies no binding.
        /// </summary>
        public string PrimaryChannelName;


        public TelmeToPackage Package { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        /// <summary>
        /// Set to true when the package is saved.
        /// </summary>
        [DataMember]
        public bool IsStoragePathComplete { get; set; }

        private string _LocalStoragePath;

        /// <summary>
        /// DataContract serialization reads this getter, so saving the item can append the ID to
        /// the stored path and create the folder.
        /// </summary>
        [DataMember]
        public string LocalStoragePath
        {
        
            // Reading has side effects. When the path is not complete, the ID is appended once and
            // kept in the field, so C:\Root with ID p9 becomes C:\Root\p9 and a second read leaves
            // it. The folder is created on every read when missing.
            get
            {
                if (string.IsNullOrEmpty(_LocalStoragePath))
                {
                    return null;
                }
                if (!IsStoragePathComplete && !string.IsNullOrEmpty(this.ID))
                {
                    // A substring test, so a root that already contains the ID text anywhere, such
                    // as C:\p9data for ID p9, is not extended.
                    if (!_LocalStoragePath.Contains(this.ID))
                    _LocalStoragePath = Path.Combine(_LocalStoragePath, this.ID);
                }
                // create the path if it doesnt exist
                if (!Directory.Exists(this._LocalStoragePath))
                {
                    Directory.CreateDirectory(this._LocalStoragePath);
                }
                return _LocalStoragePath;
            }
            set { _LocalStoragePath = value; }
        }


        /// <summary>
        /// Email's local storage path. This provides an entity independent way to access email's storage path.
        /// </summary>
        [DataMember]
        public string EmailStoragePath
        {
            // Passes through to LocalStoragePath, with the same side effects on read.
            get
            {
                return LocalStoragePath;
            }
            set 
            {
                LocalStoragePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EmailMessageFilePath"));
            }
        }

        /// <summary>
        /// A complete path uses the fixed name message.err. Otherwise the ID names the file, and
        /// unlike EmailMessageFilePath the ID is not passed through SanitizeForFilePath.
        /// </summary>
        public string EmailMessageErrorFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(EmailStoragePath))
                {
                    return null;
                }
                if (IsStoragePathComplete)
                {
                    return Path.Combine(this.EmailStoragePath, "message.err");
                }
                return Path.Combine(this.EmailStoragePath, this.ID + ".err");
            }
        }

        /// <summary>
        /// Email's local message file path. This is separated from the storage path, which allows future storage
        /// improvements for email messages.
        /// </summary>
        public string EmailMessageFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(EmailStoragePath))
                {
                    return null;
                }
                if (IsStoragePathComplete)
                {
                    return Path.Combine(EmailStoragePath, "message.eml");
                }
                // For example, ID ab+c/d== becomes ab-c_d.eml.
                string sanitizedId = SanitizeForFilePath(ID);
                return Path.Combine(EmailStoragePath, sanitizedId + ".eml");
            }
        }

        /// <summary>
        /// Replace characters that are unsafe in file/directory names.
        /// Gmail API uses base64url encoding for message IDs which can contain + and /
        /// even when URL-safe base64 is specified (the API may return trailing characters).
        /// </summary>
        static string SanitizeForFilePath(string id)
        {
            // Maps + to -, / to _ and removes =. A null or empty ID is returned unchanged.
            if (string.IsNullOrEmpty(id)) return id;
            return id.Replace("+", "-").Replace("/", "_").Replace("=", "");
        }

        /// <summary>
        /// Short, hash-based, filesystem-safe folder name for a Graph message ID.
        /// Graph IDs are very long and contain characters that blow Windows' 260-char
        /// MAX_PATH (especially when nested under per-user package folders). Using a
        /// 16-char SHA256 hex prefix (64 bits of entropy) keeps paths short while
        /// staying collision-resistant for the cardinality of messages we ever sync
        /// (thousands, not 2^32).
        /// </summary>
        public static string SanitizeGraphIdForPath(string graphId)
        {
            // Hashes the UTF-8 bytes with SHA-256, turns them into uppercase hex without dashes
            // and keeps 16 characters, so every result is g_ plus 16 characters. The same ID
            // always gives the same name, which lets OnDeserialized rebuild the folder name.
            if (string.IsNullOrEmpty(graphId)) return graphId;
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(graphId);
                byte[] hash = sha.ComputeHash(bytes);
                string hex = BitConverter.ToString(hash).Replace("-", "").Substring(0, 16);
                return "g_" + hex;
            }
        }

        /// <summary>
        /// Loads the avatar from local contact storage under the owner ID, not from the bucket URL
        /// set on Owner. OnLoad reads the whole file during EndInit, and IgnoreImageCache makes a
        /// changed avatar file load again. It returns null when the file is absent or cannot be
        /// decoded.
        /// </summary>
        public ImageSource OwnerAvatar
        {
            get {
                string strPath =null;
                if (!string.IsNullOrEmpty(SSPackageList.RootContactsStoragePath))
                {
                      strPath = SSPackageList.RootContactsStoragePath + "\\" + this.OwnerID + "\\Avatar.jpg";
                }

                if (!string.IsNullOrEmpty(strPath) && System.IO.File.Exists(strPath))
                {
                    try
                    {
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        logo.CacheOption = BitmapCacheOption.OnLoad;
                        logo.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        logo.UriSource = new Uri(strPath);
                        logo.EndInit();
                        return logo;
                    }
                    catch
                    {

                    }
                }
                return null;
            }
        }

        float _PercentComplete;

        public float PercentComplete
        {
            get { return _PercentComplete; }
            set
            {
                _PercentComplete = value;
        
                OnPropertyChanged(new PropertyChangedEventArgs("PercentComplete"));

                if (_PercentComplete == 0)
                    PercentCompleteText = "...";
                if (_PercentComplete == 100)
                    PercentCompleteText = "...";

                // P0 multiplies by 100 and formats with the current culture, so 0.42 gives about
                // 42 %. The value is expected as a fraction.
                PercentCompleteText = _PercentComplete.ToString("P0");
            }
        }

        public string PercentCompleteText
        {
            get
            {

                return _PercentCompleteText;
            }
            set
            {
        
                _PercentCompleteText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PercentCompleteText"));
            }
        }



        /// <summary>
        /// Lists the FileType of each item, comma-separated. The leading space and trailing comma
        /// are stripped, so video and photos give video,photos.
        /// </summary>
        public string PlaylistContents
        {
            get 
            {
                if (this.Reader == null) return "Error reading playlist.";
                if (this.Reader.PlayListItems.Count == 0) return "Nothing attached";

                string strContent = " ";
                foreach (SSPlayListItem pi in this.Reader.PlayListItems)
                {
                    strContent += pi.FileType + ",";
                }
                return strContent.Substring(0, strContent.Length - 1).Trim();
            }
        }

        public string FeedOrder
        {
            get
            {
                string strOrder = string.Empty;
                // A ZZ prefix sorts after every key starting with A or B, so items without a
                // folder fall to the end of an ascending sort.
                if (this.PackageDirInfo == null)
                {
                    return "ZZ" + DateTime.Now.ToString("s");
                }

                // The first letter puts fully downloaded items (A) before others (B). The second
                // puts unviewed (A) before viewed (B), giving keys such as AA followed by the time
                // in yyyy-MM-ddTHH:mm:ss form.
                if (this.LocalFlags.FullDownload == true) { strOrder += "A"; }
                else                                      { strOrder += "B";}

                if (!this.LocalFlags.Viewed) { strOrder += "A"; }
                else                         { strOrder += "B"; }

                DateTime fileLastAccessTime = this.PackageDirInfo.LastAccessTime.ToLocalTime();
                DateTime lastViewedTime = this.LocalFlags.LastViewedTime;
                DateTime completeTime = this.LocalFlags.DownloadCompletedTime;
                DateTime flaggedTime = this.LocalFlags.FlaggedTime;
                DateTime approvedTime = this.LocalFlags.DownloadApprovedTime;
                DateTime queuedTime = this.LocalFlags.QueuedTime;


                // Unlike LastAccessTime, this list leaves out the last-viewed time. The prefix
                // letters sort items that are downloaded and unviewed first, for example "AA",
                // ahead of "BB". The date part uses the sortable "s" format, so as text it sorts
                // in time order.
                List<DateTime> lstDates = new List<DateTime>() {completeTime, flaggedTime, approvedTime, queuedTime,fileLastAccessTime };
                DateTime _latest = lstDates.Max();
                return strOrder + _latest.ToString("s");

                

            }
        }

        /// <summary>
        /// Takes the latest of the flag times, the viewed time and the folder's access time.
        /// DateTime.MinValue stands for an item without a folder.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                if (this.PackageDirInfo == null)
                {
                    // deceased?
                    return default(DateTime);
                }
                DateTime fileLastAccessTime = this.PackageDirInfo.LastAccessTime.ToLocalTime();
                DateTime lastViewedTime = this.LocalFlags.LastViewedTime;
                DateTime completeTime = this.LocalFlags.DownloadCompletedTime;
                DateTime flaggedTime = this.LocalFlags.FlaggedTime;
                DateTime approvedTime = this.LocalFlags.DownloadApprovedTime;
                DateTime queuedTime = this.LocalFlags.QueuedTime;


                List<DateTime> lstDates = new List<DateTime>() {lastViewedTime, completeTime, flaggedTime, approvedTime, queuedTime, fileLastAccessTime };
                return lstDates.Max();

            }
        }

        public int UIDSort { get; set; }

        public DateTime HeaderDateReceived { get; set; }

        public DateTime DateReceived
        {
            get
            {

                if (this.PackageFileInfo == null)
                {
                    // deceased?
                    return default(DateTime);
                }
                // CreationTime is already local, so the conversion leaves it unchanged.
                return this.PackageFileInfo.CreationTime.ToLocalTime();
            }
        }

        /// <summary>
        /// Three days after package.xml was last written. Any error returns the current time.
        /// </summary>
        public DateTime ArchiveDate
        {
            get
            {
                try
                {
                    if (this.PackageFileInfo == null)
                    {
                        // deceased?
                        return default(DateTime);
                    }
                    DateTime localTime = this.PackageFileInfo.LastWriteTime;
                    return localTime.AddDays(3);
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
        }

        public bool Selected { get; set; }

        
        /// <summary>
        /// Backed by the on-disk flags, and raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool Removed
        {
            get
            {
                return LocalFlags.Removed;
            }
            set
            {
                if (LocalFlags.Removed != value)
                {
                    LocalFlags.Removed = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Removed"));
                }
            }
        }

        /// <summary>
        /// Changing this also changes CurrentlyDownloading and DraveliaColor, so both names are
        /// raised along with its own.
        /// </summary>
        public bool FullDownload
        {
          
            get 
            {
               
                return this.LocalFlags.FullDownload;
     
            }
            set 
            {
                if (this.LocalFlags.FullDownload != value)
                {
                    this.LocalFlags.FullDownload = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DraveliaColor"));
                    OnPropertyChanged(new PropertyChangedEventArgs("FullDownload"));
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyDownloading"));
                }
            }
        }

        public bool DownloadApproved
        {
            get
            {
                return this.LocalFlags.DownloadApproved;
            }
            set
            {
                if (this.LocalFlags.DownloadApproved != value)
                {
                    this.LocalFlags.DownloadApproved = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DownloadApproved"));
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyDownloading"));
                    OnPropertyChanged(new PropertyChangedEventArgs("DraveliaColor"));
                }
            }
        }

        public bool DownloadCanceled
        {
            get
            {
                return this.LocalFlags.DownloadCanceled;
            }
            set
            {
                if (this.LocalFlags.DownloadCanceled != value)
                {
                    this.LocalFlags.DownloadCanceled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DownloadCanceled"));
                }
            }
        }

        /// <summary>
        /// This field and the other email state below are DataMember values kept in serialized
        /// state rather than in the flag files.
        /// </summary>
        private bool emailFlag;

        [DataMember]
        public bool EmailFlag
        {
            get { return emailFlag; }
            set
            {
                emailFlag = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EmailFlag"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailFlagVisibility"));
            }
        }

        public Visibility EmailFlagVisibility
        {
            get
            {
                if (this.EmailFlag)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private bool emailViewed;

        [DataMember]
        public bool EmailViewed
        {
            get { return emailViewed; }
            set
            {
                emailViewed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EmailViewed"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailViewedVisibility"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailUnviewedVisibility"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailUnviewedVisibility"));
                OnPropertyChanged(new PropertyChangedEventArgs("MessageListOwnerNameForeground"));
                OnPropertyChanged(new PropertyChangedEventArgs("MessageListSubjectForeground"));
            }
        }

        public Visibility EmailViewedVisibility
        {
            get
            {
                if (this.EmailViewed)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private bool emailHasAttachments;

        [DataMember]
        public bool EmailHasAttachments
        {
            get { return emailHasAttachments; }
            set
            {
                emailHasAttachments = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EmailHasAttachments"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailHasAttachmentsVisibility"));
            }
        }

        public Visibility EmailHasAttachmentsVisibility
        {
            get
            {
                if (this.emailHasAttachments)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Brush MessageListItemBackground
        {
            get
            {
                // Items without an owner name get a near-opaque white background. The others are
                // tinted black when viewed and blue when not. A new brush is allocated on every
                // read.
                if (string.IsNullOrEmpty(OwnerName.Trim()))
                {
                    return new SolidColorBrush(Colors.White){Opacity = 0.88};
                }

                if (EmailViewed) return new SolidColorBrush(Colors.Black) { Opacity = 0.18 };
                return new SolidColorBrush(Colors.Blue) { Opacity = 0.18 };
            }
        }
        public Brush MessageListOwnerNameForeground
        {
            get
            {
                if (EmailViewed) return new SolidColorBrush(Colors.PowderBlue) { Opacity = 88 };
                return new SolidColorBrush(Colors.White) { Opacity = 88 };
            }
        }

        public string DisplayOwnerName
        {
            get
            {
                // Falls back from name to email to (Unknown). Whitespace-only values count as
                // missing.
                if (!string.IsNullOrWhiteSpace(this.OwnerName))
                {
                    return this.OwnerName;
                }
                if (!string.IsNullOrWhiteSpace(this.OwnerEmail))
                {
                    return this.OwnerEmail;
                }
                return "(Unknown)";
            }
        }

        public string DisplaySubject
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Subject))
                {
                    return this.Subject;
                }
                return "(No Subject)";
            }
        }

        private string replyToEmail;

        [DataMember]
        public string ReplyToEmail
        {
            get { return replyToEmail; }
            set
            {
                replyToEmail = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReplyToEmail"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowReplyTo"));
                OnPropertyChanged(new PropertyChangedEventArgs("ReplyToDisplay"));
            }
        }

        private string replyToName;

        [DataMember]
        public string ReplyToName
        {
            get { return replyToName; }
            set
            {
                replyToName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReplyToName"));
                OnPropertyChanged(new PropertyChangedEventArgs("ReplyToDisplay"));
            }
        }

        /// <summary>
        /// Shown only when both addresses are present and differ without regard to case, so two
        /// addresses differing only in capitals hide the line.
        /// </summary>
        public bool ShowReplyTo
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.ReplyToEmail))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(this.OwnerEmail))
                {
                    return false;
                }
                return !string.Equals(this.ReplyToEmail, this.OwnerEmail, StringComparison.OrdinalIgnoreCase);
            }
        }

        public Visibility ReplyToVisibility
        {
            get
            {
                if (!this.ShowReplyTo)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public string ReplyToDisplay
        {
            get
            {
                if (!this.ShowReplyTo)
                {
                    return string.Empty;
                }
                // The name is compared with the email case-sensitively. A name N with email E
                // gives Reply-To: N <E>, and a blank name gives Reply-To: E.
                if (!string.IsNullOrWhiteSpace(this.ReplyToName) && this.ReplyToName != this.ReplyToEmail)
                {
                    return "Reply-To: " + this.ReplyToName + " <" + this.ReplyToEmail + ">";
                }
                return "Reply-To: " + this.ReplyToEmail;
            }
        }
        public Brush MessageListSubjectForeground
        {
            get
            {
                if (EmailViewed) return new SolidColorBrush(Colors.LightSteelBlue) { Opacity = 88 };
                return new SolidColorBrush(Colors.Yellow) { Opacity = 88 };
            }
        }
        public Thickness MessageListItemBorder
        {
            get
            {
                if (EmailViewed) return new Thickness(0);
                return new Thickness(1);
            }
        }
      
        
        public Visibility EmailUnviewedVisibility
        {
            get
            {
                if (!EmailViewed) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }


        private bool draft;

        public bool Draft
        {
            get { return draft; }
            set
            {
                draft = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Draft"));
                OnPropertyChanged(new PropertyChangedEventArgs("DraftVisibility"));
            }
        }

        public Visibility DraftVisibility
        {
            get
            {
                if (this.Draft)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads and writes go through Read, so the value is stored in the flag files. For a sent
        /// item, setting it to false writes the flag but reading still returns true.
        /// </summary>
        [DataMember]
        public bool Viewed 
        { 
            get 
            {
                return this.Read;
            }
            set 
            {

                this.Read = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Viewed"));
                OnPropertyChanged(new PropertyChangedEventArgs("ViewedVisibility"));
                OnPropertyChanged(new PropertyChangedEventArgs("EmailViewedVisibility"));
                OnPropertyChanged(new PropertyChangedEventArgs("MessageListItemBackground"));

            }
        }

        public Visibility UnviewedVisibility
        {
            get
            {
                if (!this.Viewed)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Priority, first match wins: canceled or downloading gives Lime, follow-up gives Tomato,
        /// not fully downloaded gives LightSkyBlue, unviewed gives Yellow, and anything else
        /// Orange. A downloaded, viewed item with no follow-up is Orange.
        /// </summary>
        public Brush DraveliaColor
        {
            get
            {
                if (DownloadCanceled)
                {
                    return Brushes.Lime;
                }
                if (this.CurrentlyDownloading)
                {
                    return Brushes.Lime;
                }
                if (this.FollowUp)
                {
                    return Brushes.Tomato; 
                }
                if (!this.FullDownload)
                {
                    return Brushes.LightSkyBlue;
                }

                if (!this.Viewed)
                {
                    return Brushes.Yellow;
                }
                return Brushes.Orange;
            }
        }
        public bool FollowUp
        {
            get
            {
                return this.LocalFlags.Followup;
            }
            set
            {
                if (this.LocalFlags.Followup != value)
                {
                    this.LocalFlags.Followup = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("FollowUp"));
                    OnPropertyChanged(new PropertyChangedEventArgs("DraveliaColor"));
                }
            }
        }
        public bool Archived
        {
            get
            {
                return this.LocalFlags.Archived;
            }
            set
            {
                    // Unlike the other flag setters, this writes and raises PropertyChanged even
                    // when the value is unchanged.
                    this.LocalFlags.Archived = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Archived"));
            }
        }

        public bool IsPersonal
        {
            get
            {
                // Sent items always count as personal, whatever the stored flag says. The setter
                // below always raises PropertyChanged, even when nothing changed.
                if (this.Sent) return true;
                return this.LocalFlags.IsPersonal;
            }
            set
            {
                if (value != LocalFlags.IsPersonal)
                {
                    this.LocalFlags.IsPersonal = value;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("IsPersonal"));
            }
        }
        public DateTime QueuedTime
        {
            get
            {
                return this.LocalFlags.QueuedTime;
            }
        }
        public bool Queued
        {
            get
            {
                return this.LocalFlags.Queued;
            }
            set
            {
                if (value != LocalFlags.Queued)
                {
                    this.LocalFlags.Queued = value;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Queued"));
            }
        }

        public bool Read
        {
            get
            {
                // The setter below writes the flag only when it differs, but always raises Read
                // and DraveliaColor.
                if (this.Sent) return true;// if its sent viewed should always return true
                return this.LocalFlags.Viewed;
            }
            set
            {
                if (value != LocalFlags.Viewed)
                {
                    this.LocalFlags.Viewed = value;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Read"));
                OnPropertyChanged(new PropertyChangedEventArgs("DraveliaColor"));
            }
        }
        public bool Sent
        {
            get
            {
                 // A case-sensitive substring test on the storage path, so a path such as
                 // C:\Data\Out\p9 counts as sent. The storage path must be set, or this read
                 // throws.
                 if (this.LocalStoragePath.Contains("Out")) return true;
                 return false;

            }
        }

        public bool NewThisCycle { get; set; }

        private uint validity;

        public bool EmailMessageErrorFileExists
        {
            get
            {
                // File.Exists returns false for a null path, so an item without a storage path
                // reports no error file.
                return File.Exists(EmailMessageErrorFilePath);
            }
        }

        public bool EmailMessageFileExists
        {
            get
            {
                return File.Exists(EmailMessageFilePath);
            }
        }

        /// <summary>
        /// Existence is checked with File.Exists and nothing watches the file, so a downloader
        /// calls this to make bindings re-check EmailMessageFileExists.
        /// </summary>
        public void NotifyMessageDownloaded()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("EmailMessageFileExists"));
        }

        
        [DataMember]
        public string GmailLabels
        {
            get { return gmailLabels; }
            set
            {
                gmailLabels = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GmailLabels"));
                OnPropertyChanged(new PropertyChangedEventArgs("HasGmailLabels"));
                OnPropertyChanged(new PropertyChangedEventArgs("GmailLabelsDisplay"));
            }
        }

        public bool HasGmailLabels
        {
            get { return !String.IsNullOrEmpty(GmailLabels); }
        }

        public Visibility GmailLabelsVisibility
        {
            get
            {
                if (!HasGmailLabels)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Filtered comma-separated form of GmailLabels: drops sentinel labels that
        /// carry no semantic value for the user (INBOX is implied by position in the
        /// list; \\* system flags should not be shown). Formats CATEGORY_* labels
        /// into their UI names (Primary/Promotions/Social/etc.).
        /// </summary>
        public string GmailLabelsDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(GmailLabels))
                {
                    return string.Empty;
                }
                // Splits on commas and drops INBOX, \Inbox and every label starting with a
                // backslash, then maps category names. INBOX,CATEGORY_SOCIAL,Work,\Starred becomes
                // Social, Work. Empty segments, as from two commas in a row, pass through as empty
                // entries.
                List<string> userLabels = GmailLabels
                    .Split(',')
                    .Where(l =>
                        l.Trim().Equals("INBOX", StringComparison.OrdinalIgnoreCase) == false &&
                        l.Trim().Equals("\\Inbox", StringComparison.OrdinalIgnoreCase) == false &&
                        !l.Trim().StartsWith("\\"))
                    .Select(l => FormatGmailLabel(l.Trim()))
                    .ToList();
                return string.Join(", ", userLabels);
            }
        }

        private string FormatGmailLabel(string label)
        {
            // Only these five category names are renamed, compared without case. Any other label
            // keeps its text.
            if (label.Equals("CATEGORY_PERSONAL", StringComparison.OrdinalIgnoreCase)) return "Primary";
            if (label.Equals("CATEGORY_PROMOTIONS", StringComparison.OrdinalIgnoreCase)) return "Promotions";
            if (label.Equals("CATEGORY_SOCIAL", StringComparison.OrdinalIgnoreCase)) return "Social";
            if (label.Equals("CATEGORY_UPDATES", StringComparison.OrdinalIgnoreCase)) return "Updates";
            if (label.Equals("CATEGORY_FORUMS", StringComparison.OrdinalIgnoreCase)) return "Forums";
            return label;
        }

        public uint Validity
        {
            get { return validity; }
            set
            {
                validity = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Validity"));
            }
        }

        private bool answered;

        public bool Answered
        {
            get { return answered; }
            set
            {
                answered = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Answered"));
                OnPropertyChanged(new PropertyChangedEventArgs("AnsweredVisibility"));
            }
        }

        public Visibility AnsweredVisibility
        {
            get
            {
                if (this.Answered)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private bool deleted;

        public bool Deleted
        {
            get { return deleted; }
            set
            {
                deleted = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Deleted"));
                OnPropertyChanged(new PropertyChangedEventArgs("DeletedVisibility"));
            }
        }

        public Visibility DeletedVisibility
        {
            get
            {
                if (this.Deleted)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public SSPackageList PackageList
        {
            get { return this.packageList; }
            set { packageList = value; }
        }

        public bool Recent { get; set; }

        private string gmailLabels;

        public string AccountName
        {
            get
            {
                // Comes from the first path segment containing -at-, so a segment name-at-host
                // gives name@host. Without such a segment the result is a fixed message rather
                // than null.
                return ParseEmailFromPath(this.LocalStoragePath);
            }
        }

        private static string ParseEmailFromPath(string filePath)
        {
            // Only DirectorySeparatorChar is split on, so a path written with forward slashes is
            // treated as one segment.
            string[] components = filePath.Split(Path.DirectorySeparatorChar);
            string emailComponent = null;

            foreach (var component in components)
            {
                if (component.Contains("-at-"))
                {
                    emailComponent = component;
                    break;
                }
            }

            if (emailComponent == null)
                return "Email not found in path";

            return emailComponent.Replace("-at-", "@");
        }

        [DataMember]
        public bool SummaryFetched { get; set; }

        public double LargeTextSize 
        {
            get 
            {
                // TextSize 0 gives the small set, 1 the medium set, and any other value the
                // largest. The initial value 2 therefore starts at 48, 36 and 24 points.
                switch (this.TextSize)
                {
                    case (0d): return 18;
                    case (1d): return 24;
                    default: return 48;
                }
            }
        }
         
         public double MediumTextSize
        {
            get
            {
                switch (this.TextSize)
                {
                    case (0d): return 16;
                    case (1d): return 18;
                    default: return 36;
                }
            }
        }
         
        public double SmallTextSize
         {
             get
             {
                 switch (this.TextSize)
                 {
                     case (0d): return 9;
                     case (1d): return 12;
                     default: return 24;
                 }
             }
         }

        double textSize = 2;

        public double TextSize
        {
            get { return textSize; }
            internal set 
            { 
                textSize = value;
                this.OnPropertyChanged("LargeTextSize");
                this.OnPropertyChanged("MediumTextSize");
                this.OnPropertyChanged("TextSize");
            }
        }

        // Shared HttpClient for background package downloads
        private static readonly HttpClient _bgDownloadClient = new HttpClient()
        {
            Timeout = TimeSpan.FromMinutes(30)
        };

        /// <summary>
        /// Read again on each access. Every background URL is this root followed by owner ID,
        /// /playlists/, package ID and a file name.
        /// </summary>
        private static string CdnBase { get { return S3.S3URL.GetBucketRootURL("telmeto"); } }

        /// <summary>
        /// Download all playlist files for this package in the background.
        /// If any file fails, FullDownload stays false. Once all files download, sets FullDownload=true.
        /// </summary>
        public void DownloadPackageFilesInBackground(Action<string> logEvent = null)
        {
            // Skip if already fully downloaded
            if (FullDownload) return;

            // Captured on the calling thread before Task.Run, and the worker uses only these
            // copies for paths and URLs. If any is empty, the method returns without logging
            // anything.
            string storagePath = this.LocalStoragePath;
            string ownerId = this.OwnerID;
            string packageId = this.PackageID;

            if (string.IsNullOrEmpty(storagePath) || string.IsNullOrEmpty(ownerId) || string.IsNullOrEmpty(packageId))
                return;

            // The task is not returned, so callers cannot await it or see exceptions. Results
            // arrive only through logEvent, which runs on a thread-pool thread.
            Task.Run(async () =>
            {
                try
                {
                    logEvent?.Invoke($"BgDownload: starting for {packageId}");

                    // 1. Ensure playlist is downloaded
                    string playlistPath = Path.Combine(storagePath, "playlist.xml");
                    // playlist.xml must already be local. This method does not fetch it, while
                    // DownloadPlaylistIfNotLocal does.
                    if (!File.Exists(playlistPath))
                    {
                        logEvent?.Invoke($"BgDownload: no playlist.xml, skipping");
                        return;
                    }

                    // 2. Read playlist items
                    SSPlayList playlist = SSPlayList.LoadPlaylistFromFile(playlistPath);
                    if (playlist == null || playlist.PlayListItems == null || playlist.PlayListItems.Count == 0)
                    {
                        logEvent?.Invoke($"BgDownload: empty playlist, skipping");
                        return;
                    }

                    // 3. Download package.xml
                    string packageXmlPath = Path.Combine(storagePath, "package.xml");
                    if (!File.Exists(packageXmlPath))
                    {
                        // The result is ignored and not counted, so a missing package.xml does not
                        // block FullDownload.
                        await DownloadFileAsync(
                            CdnBase + ownerId + "/playlists/" + packageId + "/package.xml",
                            packageXmlPath, logEvent);
                    }

                    // 4. Download each playlist item
                    int downloaded = 0;
                    int skipped = 0;
                    int failed = 0;

                    foreach (SSPlayListItem item in playlist.PlayListItems)
                    {
                        // Uses Name, falls back to the file name in FilePath, and skips the item
                        // without counting it when both are empty.
                        string fileName = item.Name;
                        if (string.IsNullOrEmpty(fileName))
                        {
                            if (!string.IsNullOrEmpty(item.FilePath))
                                fileName = Path.GetFileName(item.FilePath);
                            else
                                continue;
                        }

                        // Skip URL references (YouTube, direct links — nothing to download)
                        if (fileName.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            skipped++;
                            continue;
                        }

                        // Skip if file already exists locally
                        string localFilePath = Path.Combine(storagePath, fileName);
                        // A name that resolves outside the package folder, such as ..\x.mp4 or an
                        // absolute path that Path.Combine returns unchanged, counts as failed.
                        // That keeps FullDownload false.
                        if (!IsPathInsideFolder(storagePath, localFilePath))
                        {
                            logEvent?.Invoke($"BgDownload: invalid file name {fileName}, skipping");
                            failed++;
                            continue;
                        }
                        if (File.Exists(localFilePath))
                        {
                            skipped++;
                            continue;
                        }

                        // The name is escaped as a single URL segment, so my clip.mp4 is requested
                        // as my%20clip.mp4.
                        string url = CdnBase + ownerId + "/playlists/" + packageId + "/" +
                                     System.Uri.EscapeDataString(fileName);

                        // A 404 also returns false and counts as failed, so one file missing on
                        // the server keeps FullDownload false.
                        bool success = await DownloadFileAsync(url, localFilePath, logEvent);
                        if (success) downloaded++;
                        else failed++;

                        // Also download video thumbnail if this is a video
                        if (IsVideoFile(fileName))
                        {
                            // Video thumbnails follow the name_thumbnail.jpg pattern used by
                            // VideoThumbnail. Their results are not counted.
                            string thumbName = fileName + "_thumbnail.jpg";
                            string thumbPath = Path.Combine(storagePath, thumbName);
                            if (!File.Exists(thumbPath))
                            {
                                string thumbUrl = CdnBase + ownerId + "/playlists/" + packageId + "/" +
                                                  System.Uri.EscapeDataString(thumbName);
                                await DownloadFileAsync(thumbUrl, thumbPath, logEvent);
                            }
                        }
                    }

                    // 5. Download package thumbnail if missing
                    string thumbnailPath = Path.Combine(storagePath, "thumbnail.jpg");
                    if (!File.Exists(thumbnailPath))
                    {
                        await DownloadFileAsync(
                            CdnBase + ownerId + "/playlists/" + packageId + "/thumbnail.jpg",
                            thumbnailPath, logEvent);
                    }

                    logEvent?.Invoke($"BgDownload: done for {packageId} — downloaded={downloaded} skipped={skipped} failed={failed}");

                    // 6. Mark as fully downloaded if nothing failed
                    if (failed == 0 && downloaded > 0)
                    {
                        // Outcomes: any failure leaves FullDownload false. New downloads with no
                        // failures set it. A run where every item was already local also sets it.
                        // A playlist whose items were all unnamed counts nothing and leaves it
                        // false. The setter raises PropertyChanged on this worker thread.
                        this.FullDownload = true;
                        logEvent?.Invoke($"BgDownload: marked FullDownload=true for {packageId}");
                    }
                    else if (failed == 0 && downloaded == 0 && skipped > 0)
                    {
                        // Everything already local
                        this.FullDownload = true;
                    }
                }
                catch (Exception ex)
                {
                    logEvent?.Invoke($"BgDownload: error for {packageId} — {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Uses the shared client with its 30-minute timeout. Failures are reported by returning
        /// false and never thrown. Non-404 status codes and exceptions are logged, and 404 is not.
        /// </summary>
        private static async Task<bool> DownloadFileAsync(string url, string localPath, Action<string> logEvent)
        {
            try
            {
                using (HttpResponseMessage response = await _bgDownloadClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // 404 is normal — not all files exist for every package
                        if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                            logEvent?.Invoke($"BgDownload: {response.StatusCode} for {url}");
                        return false;
                    }

                    // Ensure directory exists
                    string directory = Path.GetDirectoryName(localPath);
                    // Path.GetDirectoryName gives the folder part of the target, so nested names
                    // like sub\a.jpg get their subfolder created.
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    // Download to temp file first, then move — avoids partial files on failure
                    string tempPath = localPath + ".tmp";
                    using (System.IO.Stream stream = await response.Content.ReadAsStreamAsync())
                    using (FileStream fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await stream.CopyToAsync(fs);
                    }

                    // Replace any existing file
                    if (File.Exists(localPath))
                        File.Delete(localPath);
                    // File.Move throws when the destination exists, which is why any existing file
                    // is deleted first.
                    File.Move(tempPath, localPath);

                    logEvent?.Invoke($"BgDownload: saved {Path.GetFileName(localPath)}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                logEvent?.Invoke($"BgDownload: failed {Path.GetFileName(localPath)} — {ex.Message}");
                // Clean up temp file if it exists
                try { File.Delete(localPath + ".tmp"); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute. The base gets exactly one trailing separator, so C:\In\p9
        /// accepts C:\In\p9\a.mp4 but not C:\In\p99\a.mp4. The prefix comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string candidatePath)
        {
            string basePath = Path.GetFullPath(baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidatePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsVideoFile(string fileName)
        {
            // GetExtension returns null only for a null name, and a null extension matches none of
            // the cases below, so the result is false.
            string ext = Path.GetExtension(fileName)?.ToLowerInvariant();
            return ext == ".mp4" || ext == ".mpg" || ext == ".wmv" || ext == ".avi" ||
                   ext == ".mov" || ext == ".mts" || ext == ".mkv" || ext == ".flv" ||
                   ext == ".m4v" || ext == ".mpeg" || ext == ".webm" || ext == ".dvr-ms";
        }
    }
}
