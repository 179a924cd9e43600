/*
 * Represents one package, a folder of files described by an XML node, and synchronizes it in the
 * direction the owning manifest sets: either uploading a local folder to an S3 bucket, or
 * downloading a remote package over plain or signed URLs. Synchronize starts a worker running
 * BeginSync, which waits for a free slot, loads the file list, syncs each file, checks
 * AllFilesReady and calls NotifyServer. The server calls chain asynchronously into UpdatePackage,
 * whose handler records success or a counted failure. Status markers and logs persist in a hidden
 * SyncUp or SyncDown folder, and PackageSyncComplete ends each attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using TelmeTo.ServiceReference;

namespace TelmeTo
{
    /// <summary>
    /// Inherits element access from SSNode, so most string properties below read and write child
    /// elements of this package's XML node through GetElementValue and SetElementValue.
    /// </summary>
    public class SSPackage : SSNode
    {
        /// <summary>
        /// Assigned only in BeginSync on the upload path, from BucketName and the S3 credentials;
        /// it stays null for downloads.
        /// </summary>
        public TelmeTo.S3.S3Bucket Bucket;
        /// <summary>
        /// Set by SetupCredentials: plain HTTP credentials for downloads, S3Credentials when upload
        /// keys exist, or a base SSCredentials marked S3 that BeginSync reads as "keys not received
        /// yet".
        /// </summary>
        public SSCredentials Credentials;
        /// <summary>
        /// Assigned only when real S3 keys are present; it is used both for the upload URL and for
        /// the S3Bucket created in BeginSync.
        /// </summary>
        private String BucketName;

        /// <summary>
        /// Filled lazily by the ServiceClient property; the constructor attaches the completion
        /// handlers to this instance, so every async call made through it reports back to this
        /// package.
        /// </summary>
        private ServiceReference.TelmeToServiceClient _ServiceClient;

        /// <summary>
        /// Per-package log inside the status folder; LogEvent writes lower-cased entries to it.
        /// </summary>
        public SSLogFile LogFile;
        /// <summary>
        /// Serializes appends made by WriteStringToFile within one instance; ShareOptionLogEntry
        /// uses the static lockObject instead.
        /// </summary>
        private object lockobject = new object();

        /// <summary>
        /// Marker file name; IsPackageMarkedForDeletion only checks whether a file with this name
        /// exists in the package folder.
        /// </summary>
        private const string strMarkedForDeletionFile = "deleteme._x";

        private SSManifest m_Manifest;
        /// <summary>
        /// Backing value for UploadDestinationPath; the setter always stores it with a trailing
        /// slash.
        /// </summary>
        private string m_strUploadDestinationPath;

        private bool _errorState;
        /// <summary>
        /// Set by Synchronize before the worker starts and cleared by the completion and failure
        /// paths; the Synchronizing getter combines it with the file states.
        /// </summary>
        private bool m_bSynchronizing;
        /// <summary>
        /// Public backing field for Removed; while it is true, Synchronize returns without starting
        /// a run.
        /// </summary>
        public bool _Removed;
        /// <summary>
        /// True while BeginSync waits for a manifest slot; Synchronize returns early while it is
        /// set, so a queued package is not started twice.
        /// </summary>
        public bool Queued;
        /// <summary>
        /// Created fresh in BeginSync on a full download; Stop and the terminate timer check it for
        /// null before use.
        /// </summary>
        private List<SSYoutubeExtractor> Extractors;
        /// <summary>
        /// Background thread started by NotifyServerOfPackageAbort to send the abort to the server
        /// without blocking the caller.
        /// </summary>
        private System.Threading.Thread m_AbortThread;

        /// <summary>
        /// Caps the number of times a package's "server notified" call will be retried before
        /// the failure is parked until the reset interval has passed (or the app is restarted).
        /// </summary>
        public const int MaxNotificationRetries = 3;

        /// <summary>
        /// How long a parked notification failure must age before the stale retry state is
        /// wiped and the package is reattempted.
        /// </summary>
        public static readonly TimeSpan NotificationRetryResetInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// Backing field for ReasonNotToDownload. Read it via the property (which prefers the
        /// owning manifest's reason) rather than this field directly.
        /// </summary>
        private string _strReasonNotToDownload;

        /// <summary>
        /// Worker thread running BeginSync; the terminate timer aborts it if it is still alive
        /// after Stop.
        /// </summary>
        private System.Threading.Thread m_SynchronizeThread;
        /// <summary>
        /// Created by StartTerminateThreadTimer; it ticks once a second until the sync thread has
        /// ended.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer TerminateThreadTimer;

        /// <summary>
        /// Counts timer ticks while the sync thread is still alive; it is reset to zero once the
        /// thread is gone.
        /// </summary>
        private int nTerminateThreadTimerTicks;

        /// <summary>
        /// Channel values read from the text of the Channels element's children; m_ChannelsNode
        /// keeps that element so AddChannel can append to it.
        /// </summary>
        public List<String> Channels;
        private System.Xml.XmlNode m_ChannelsNode;

        /// <summary>
        /// Share option names, taken from the element names under ShareOptions; each name also
        /// names that option's .log, -fail.log and -error.log files in the status folder.
        /// </summary>
        public List<String> ShareOptions;
        private System.Xml.XmlNode m_ShareOptionsNode;

        /// <summary>
        /// Recipients parsed from the Recipients element; NewPackageCompleted reloads them before
        /// copying them into the server package.
        /// </summary>
        public List<TelmeToUser> Recipients;
        private System.Xml.XmlNode m_RecipientsNode;

        
        /// <summary>
        /// Reads through Credentials, so it depends on SetupCredentials having assigned them for
        /// this package's direction.
        /// </summary>
        public TelmeTo.SSCredentials.TransportTypes TransportType
        {
            get
            {
                return this.Credentials.TransportType;
            }
        }
        /// <summary>
        /// Chooses credentials by sync direction. A download always uses HTTP transport. An upload
        /// uses the AWS S3 keys when both are non-empty, fixes the bucket name and derives the
        /// upload destination from the bucket and Folder. With either key missing, it stores a base
        /// SSCredentials marked S3, which BeginSync recognizes because it is not an S3Credentials,
        /// and then it calls this method again. When the direction is neither, Credentials is left
        /// unchanged.
        /// </summary>
        private void SetupCredentials()
        {
            if(this.Download)
            {
                this.Credentials = new TelmeTo.SSCredentials(TelmeTo.SSCredentials.TransportTypes.HTTP);
            }
            else if(this.Upload)
            {
                string strAccessKey = TelmeTo.SSCredentials.AWSS3AccessKey;
                string strSecretKey = TelmeTo.SSCredentials.AWSS3Key;

                // Both keys must be present; one empty key sends this to the placeholder branch
                // below.
                if (!String.IsNullOrEmpty(strAccessKey) && !String.IsNullOrEmpty(strSecretKey))
                {
                    this.Credentials = new TelmeTo.S3.S3Credentials(strAccessKey, strSecretKey);
                    this.BucketName = "TelmeTo";
                    // Unsigned bucket URL plus Folder; the UploadDestinationPath setter appends a
                    // trailing slash if the URL lacks one.
                    this.UploadDestinationPath = TelmeTo.S3.S3URL.GetUnsignedURL(this.BucketName, this.Folder);
                }
                else
                {
                    this.Credentials = new TelmeTo.SSCredentials(TelmeTo.SSCredentials.TransportTypes.S3);
                }
            }
        }

        /// <summary>
        /// LogEvent invokes this event without a null check, so a handler has to be attached before
        /// any step that can log.
        /// </summary>
        public event SSManifest.LogEventHandler FireLogEvent;
        public delegate void PercentChangedEventHandler(float percent);
        /// <summary>
        /// Raised by UpdateStatus with the done-to-total byte fraction, e.g. 0.5 when half the
        /// bytes are transferred, not with a 0 to 100 percentage.
        /// </summary>
        public event PercentChangedEventHandler PercentChanged;

        /// <summary>
        /// Minimal constructor that only records the ID in an empty node; Manifest, Files,
        /// credentials and the list fields stay unset until assigned elsewhere.
        /// </summary>
        public SSPackage(String id)
            : base("")
        {
            this.ID = id;
        }

        /// <summary>
        /// Builds a package from its XML node in a fixed order. It copies the header values and
        /// sets Manifest, which Upload, Download and StatusLogsDirectoryPath depend on. It then
        /// opens the log, attaches the log handler, parses recipients, share options and channels,
        /// and picks credentials. Finally it announces itself to the manifest, loads the file list
        /// and subscribes the web-service completion handlers.
        /// </summary>
        public SSPackage(System.Xml.XmlNode node, SSManifest manifest,SSManifest.LogEventHandler logevent)
            : base(node)
        {
            // 1. assign all properties first before subscribing to events, in
            // the event that assignment of properties
            // causes a notification containing a property we have not set yet

            this.m_node = node;
            // A separate SSNode wrapper reads from the incoming node; the values are then written
            // through this package's own setters, so Subject normalization applies to them.
            SSNode Node = new SSNode(node);
            this.Subject = Node.GetElementValue("Subject");
            this.Tag = Node.GetElementValue("Tag");
            this.OwnerID = Node.GetElementValue("OwnerID");
            this.OwnerEmail = Node.GetElementValue("OwnerEmail");
            this.OwnerName = Node.GetElementValue("OwnerName");
            // The source element is ThumbnailURL, but the value is stored under Thumbnail, which
            // is the element the Thumbnail property reads.
            this.Thumbnail = Node.GetElementValue("ThumbnailURL");
            // Must come before the log file is opened: StatusLogsDirectoryPath asks Upload, which
            // reads Manifest.SyncDirection.
            this.Manifest = manifest;

            // The log lives under SyncUp or SyncDown inside the package folder; reading
            // StatusLogsDirectoryPath creates that hidden folder on first use.
            this.LogFile = new TelmeTo.SSLogFile(this.StatusLogsDirectoryPath + "package.log", true);

            // this could be a problem for packages created within the client
            // when we have no manifest to give to the package.. and therefor
            // the CONSTRUCTOR won't or can't assign this package's event to the parent manifest
            this.FireLogEvent += logevent;
            // Starts empty here; LoadFiles fills it only after the package has registered with the
            // manifest.
            this.Files = new List<SSFile>();

            // These loaders can reach LogEvent on error, which is why the handler was attached
            // just above.
            this.LoadRecipients();
            this.LoadShareOptions();
            this.LoadChannels();

            // Needs Manifest for the direction and, for uploads, the Folder element already
            // present in the node.
            this.SetupCredentials();

            // 2. register with parent manifest
            this.Manifest.FirePackageAddedEvent(this);

            // 3. load file list which will bubble up events to us
            this.LoadFiles();
            
            // 4. setup callbacks we want
            this.SetupWebServiceCallbacks();
        }

        
        /// <summary>
        /// Obtained once from SSManifest.GetServiceClient and then reused, so the handlers attached
        /// in SetupWebServiceCallbacks stay on the same client that makes every call.
        /// </summary>
        public ServiceReference.TelmeToServiceClient ServiceClient
        {
            get
            {
                if (this._ServiceClient == null)
                {
                    this._ServiceClient = SSManifest.GetServiceClient();
                }
                return this._ServiceClient;
            }
        }
        /// <summary>
        /// Attaches the handlers for the notification chain: GetPackage (downloads) and NewPackage
        /// (uploads) each continue into UpdatePackage, whose handler closes the attempt.
        /// </summary>
        private void SetupWebServiceCallbacks()
        {
            this.ServiceClient.GetPackageCompleted += new EventHandler<GetPackageCompletedEventArgs>(ServiceClient_GetPackageCompleted);
            this.ServiceClient.NewPackageCompleted += new EventHandler<NewPackageCompletedEventArgs>(ServiceClient_NewPackageCompleted);
            this.ServiceClient.UpdatePackageCompleted += new EventHandler<UpdatePackageCompletedEventArgs>(ServiceClient_UpdatePackageCompleted);
        }
        /// <summary>
        /// Writes the lower-cased text to this package's log file, and raises FireLogEvent with the
        /// original text prefixed by the ID, e.g. "package 42: Synchronizing".
        /// </summary>
        public void LogEvent(string strEvent)
        {
            this.LogFile.LogEntry(strEvent.ToLower());
            this.FireLogEvent("package " + this.ID + ": " + strEvent);
        }

        /// <summary>
        /// Looks for the deletion marker directly inside the given folder; the path is expected
        /// without a trailing backslash, since one is added here.
        /// </summary>
        public static bool IsPackageMarkedForDeletion(string strPackageDirectory)
        {
            return File.Exists(strPackageDirectory + "\\" + strMarkedForDeletionFile);
        }
        /// <summary>
        /// Counts files only, so a folder holding just the hidden SyncUp or SyncDown subfolder
        /// still counts as empty; DirectoryInfo.GetFiles throws if the folder does not exist.
        /// </summary>
        public static bool IsDirectoryEmpty(string strPackageDirectory)
        {
            DirectoryInfo info = new DirectoryInfo(strPackageDirectory);
            return info.GetFiles().Length == 0;
        }
        /// <summary>
        /// Marks the package folder for deletion: the upload source folder for uploads, otherwise
        /// the download folder. Failures are only logged.
        /// </summary>
        public void MarkForDeletion()
        {
            try
            {
                string strPath;

                if (this.Upload)
                {
                    strPath = this.UploadSourcePath + strMarkedForDeletionFile;
                }
                else
                {
                    strPath = this.DownloadDestinationPath + strMarkedForDeletionFile;
                }

                // Opened in append mode, so each marking adds another timestamp line instead of
                // replacing the file.
                using (StreamWriter file = new StreamWriter(strPath, true))
                {
                    file.WriteLine(System.DateTime.Now.ToString());
                }
            }
            catch (Exception e)
            {
                this.LogEvent("Error in MarkForDeletion(): " + e.Message);
            }
        }
        /// <summary>
        /// Resolves to SourcePath\SyncUp\ for uploads or DownloadDestinationPath\SyncDown\ for
        /// downloads, and creates that folder as hidden if it is missing. Every status marker in
        /// this class is built from this path. Exceptions are swallowed, and the computed path is
        /// returned anyway; it stays empty if computing it threw.
        /// </summary>
        public string StatusLogsDirectoryPath
        {
            get
            {
                string strPath = "";
                try
                {
                    if (this.Upload)
                    {
                        strPath = this.UploadSourcePath + "SyncUp\\";
                    }
                    else
                    {
                        strPath = this.DownloadDestinationPath + "SyncDown\\";
                    }
                    if (!Directory.Exists(strPath))
                    {
                        // The hidden attribute is applied only when the folder is first created;
                        // the attributes of an existing folder are left alone.
                        Directory.CreateDirectory(strPath).Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                    }
                }
                catch (Exception e)
                {
                    e.Message.ToString();
                    // we swallow all the exceptions, there could be many, we just want to move on past a package that we are not allowed to create file/directories for
                }
                return strPath;
            }
        }
        public SSManifest Manifest
        {
            get
            {
                return this.m_Manifest;
            }
            set
            {
                this.m_Manifest = value;
            }
        }

        public bool Upload
        {
            get
            {
                // Reads Manifest on every call, so it throws on an instance whose Manifest was
                // never set.
                return (this.Manifest.SyncDirection == SSManifest.SyncDirections.Upload);
            }
        }
        public bool Download
        {
            get
            {
                return (this.Manifest.SyncDirection == SSManifest.SyncDirections.Download);
            }
        }

        
        /// <summary>
        /// Stored in the node's ID element; DownloadDestinationPath and all log messages use it.
        /// </summary>
        public String ID
        {
            set
            {
                this.SetElementValue("ID", value);
            }

            get
            {
                return this.GetElementValue("ID");
            }
        }
        /// <summary>
        /// Remote key such as owner/playlists/id, written by CreateUploadPackageXML;
        /// SetupCredentials appends it to the bucket URL.
        /// </summary>
        public String Folder
        {
            get
            {
                return this.GetElementValue("Folder");
            }
        }
        /// <summary>
        /// Reads the current m_node, which LoadLocalFileList or LoadFileListFromSource may have
        /// replaced with a downloaded document.
        /// </summary>
        public String UpdateDirectory
        {
            get
            {
                return new SSNode(this.m_node).GetElementValue("UpdateDirectory");
            }
        }
        /// <summary>
        /// Parsed by GetElementValueAsInt; WriteOutVersionFile writes this value into version.dat.
        /// </summary>
        public int UpdateVersion
        {
            get
            {
                return new SSNode(this.m_node).GetElementValueAsInt("UpdateVersion");
            }
        }
        /// <summary>
        /// Reads the same SourcePath element as UploadSourcePath, but as a URL. A missing or empty
        /// value gives an empty string; otherwise a forward slash is appended when absent, e.g.
        /// "src/o1/playlists/p9" becomes "src/o1/playlists/p9/", so file names can be appended
        /// directly.
        /// </summary>
        public string DownloadSourcePath
        {
            get
            {
                string strSourcePath = GetElementValue("SourcePath");
                if (String.IsNullOrEmpty(strSourcePath))
                {
                    return "";
                }
                // Compares the final character only; a value already ending in "/" is returned
                // unchanged.
                if (strSourcePath.Substring((strSourcePath.Length - 1), 1) != "/")
                { // tack on trailing slash if needed
                    strSourcePath += "/";
                }
                return strSourcePath;
            }
            set
            {
                this.SetElementValue("SourcePath", value);
            }
        }
        /// <summary>
        /// Reads the SourcePath element as a local folder and appends a backslash when absent, e.g.
        /// "D:\Out\p9" becomes "D:\Out\p9\".
        /// </summary>
        public String UploadSourcePath
        {
            get
            {
                String strSourcePath = GetElementValue("SourcePath");
                if (strSourcePath.Substring((strSourcePath.Length - 1), 1) != "\\")
                { // tack on trailing slash if needed
                    strSourcePath += "\\";
                }
                return strSourcePath;
            }
            set
            {
                this.SetElementValue("SourcePath", value);
            }
        }
        /// <summary>
        /// Held in memory only and not in the XML node, so it has to be set again after
        /// construction, as SetupCredentials does.
        /// </summary>
        public String UploadDestinationPath
        {
            get
            {
                return this.m_strUploadDestinationPath;
            }
            set
            {
                String strPath = value;
                // Adds a trailing slash so file names can be concatenated, e.g.
                // "bucket/o1/playlists/p9" becomes "bucket/o1/playlists/p9/".
                if (strPath.Substring((strPath.Length - 1), 1) != "/")
                { // tack on trailing slash if needed
                    strPath += "/";
                }
                this.m_strUploadDestinationPath = strPath;
            }
        }
        /// <summary>
        /// True only when the RemoteFileList element reads "true" in any letter case; LoadFiles
        /// then uses the locally saved package.xml instead of the node's own File elements.
        /// </summary>
        public bool RemoteFileList
        {
            get
            {
                if (GetElementValue("RemoteFileList").ToLower() == "true")
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Builds root\ID\ from the manifest's DownloadDestinationRoot, adding a backslash after
        /// the root when it is missing, and creates the ID folder on every access. Example: root
        /// "D:\Down" and ID "p9" give "D:\Down\p9\". Merely reading this property can therefore
        /// create a folder on disk.
        /// </summary>
        public string DownloadDestinationPath
        {
            get
            {
                String strPath = Manifest.DownloadDestinationRoot;
                if (strPath.Substring((strPath.Length - 1), 1) != "\\")
                {
                    strPath += "\\";
                }
                strPath += this.ID;
                // The folder is created before the trailing backslash is added, so the existence
                // check works on the bare folder path.
                if (!System.IO.Directory.Exists(strPath))
                {
                    System.IO.Directory.CreateDirectory(strPath);
                }
                strPath += "\\";
                return strPath;
            }
        }

        /// <summary>
        /// Case-insensitive name match; returns the first matching file's description, or an empty
        /// string when nothing matches.
        /// </summary>
        public String GetFileDescription(String strFileName)
        {
            foreach (SSFile file in Files)
            {
                if (file.Name.ToLower() == strFileName.ToLower())
                {
                    return file.Description;
                }
            }
            return "";
        }
        /// <summary>
        /// Zero-based position of the first case-insensitive match. With no match it returns
        /// Files.Count, e.g. 3 for a three-file package, which is one past the last valid index.
        /// </summary>
        public int GetFileIndexPosition(String strFileName)
        {
            int index = 0;
            foreach (SSFile file in Files)
            {
                if (file.Name.ToLower() == strFileName.ToLower())
                    break;
                index++;
            }
            return index;
        }
        public String GetBaseColor()
        {
            return "Blue";
        }
        /// <summary>
        /// Classifies the package by file extension, and the last recognized file wins: each match
        /// overwrites the result, while unknown extensions leave it as it is. Example: files a.jpg,
        /// b.txt, c.mp3 give "Audio". A package with no recognized files, or with no files at all,
        /// gives "None".
        /// </summary>
        public String PackageType
        {
            get
            {
                string strPackageType = "None";
                foreach (SSFile file in Files)
                {
                    // GetExtension keeps the dot and the result is lower-cased, so "A.MP4" matches
                    // ".mp4"; a name without an extension gives an empty string and falls to
                    // default.
                    String strExtension = System.IO.Path.GetExtension(file.Name).ToLower();
                    switch (strExtension)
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
                            {
                                strPackageType = "Video";
                                break;
                            }
                        case ".mp3":
                        case ".wma":
                        case ".m4a":
                        case ".wav":
                        case ".aac":
                        case ".ogg":
                        case ".flac":
                            {
                                strPackageType = "Audio";
                                break;
                            }
                        case ".jpg":
                        case ".bmp":
                        case ".svg":
                        case ".gif":
                        case ".png":
                        case ".webp":
                        case ".jpeg":
                            {
                                strPackageType = "Photos";
                                break;
                            }
                        default:
                            break;
                    }
                }
                return strPackageType;
            }
        }
        /// <summary>
        /// True when every file that is still downloading reports Stopped. Files that are not
        /// downloading are ignored, so an empty or idle package counts as stopped; Stop polls this
        /// property.
        /// </summary>
        public bool Stopped
        {
            get
            {
                
                foreach (SSFile file in Files)
                {
                    if (file.Downloading)
                    {
                        if (!file.Stopped)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Filled by LoadFileListFromNode, which clears it first; AddFile also registers each entry
        /// with the manifest.
        /// </summary>
        public List<SSFile> Files
        {
            get;
            set;
        }
        
       
       
       /// <summary>
       /// The owner fields are copied from the incoming node by the constructor and written into
       /// generated XML by CreateDownloadPackageNode.
       /// </summary>
       public String OwnerName
        {
            get
            {
                return this.GetElementValue("OwnerName");
            }
            set
            {
                this.SetElementValue("OwnerName", value);
            }
        }
        public String OwnerEmail
        {
            get
            {
                return this.GetElementValue("OwnerEmail");
            }
            set
            {
                this.SetElementValue("OwnerEmail", value);
            }
        }
        public String OwnerID
        {
            get
            {
                return this.GetElementValue("OwnerID");
            }
            set
            {
                this.SetElementValue("OwnerID", value);
            }
        }
        /// <summary>
        /// Concatenates OwnerID and ID into the query string as they are, without URL-encoding
        /// either value.
        /// </summary>
        public string ViewingURL
        {
            get
            {
                return "https://viewer.example/watch?ownerid=" + this.OwnerID + "&packageid=" + this.ID;
            }
        }
        /// <summary>
        /// Stored in the Subject element; NewPackageCompleted trims and sanitizes it before sending
        /// it to the server.
        /// </summary>
        public String Subject
        {
            get
            {
                return this.GetElementValue("Subject");
            }

            set
            {
                String value2 = value;
                
                // Normalize CRs and LFs to spaces
                if (value2 != null)
                {
                    // Only values containing a CR or an LF are rewritten: CRLF pairs and lone CR
                    // or LF become spaces, runs of spaces collapse to one, and the ends are
                    // trimmed. Example: "Hi\r\n\r\nthere" becomes "Hi  there" and then "Hi there".
                    // A value without line breaks is stored untouched, extra spaces included.
                    if (value2.Contains('\r') || value2.Contains('\n'))
                    {
                        // CRLF is replaced first so that one line break yields one space, not two.
                        value2 = value2.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
                        while (value2.Contains("  "))
                        { // get down to single spaces
                            // Repeats until no double space is left, e.g. four spaces become two
                            // and then one.
                            value2 = value2.Replace("  ", " ");
                        }
                        value2 = value2.Trim();
                    }
                }
                this.SetElementValue("Subject", value2);
            }
        }
        public String Tag
        {
            get
            {
                return this.GetElementValue("Tag");
            }
            set
            {
                this.SetElementValue("Tag", value);
            }
        }
        public String ThreadID
        {
            get
            {
                return this.GetElementValue("ThreadID");
            }
            set
            {
                this.SetElementValue("ThreadID", value);
            }
        }
        public String BaseBackgroundColor
        {
            get
            {
                return this.GetElementValue("BaseBackgroundColor");
            }
            set
            {
                this.SetElementValue("BaseBackgroundColor", value);
            }
        }
        public String Thumbnail
        {
            get
            {
                return this.GetElementValue("Thumbnail");
            }
            set
            {
                this.SetElementValue("Thumbnail", value);
            }
        }
        /// <summary>
        /// Written in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, without an offset; the getter
        /// applies ToLocalTime to the parsed value.
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                return this.GetElementValueAsDate("DateCreated").ToLocalTime();
            }
            set
            {
                this.SetElementValue("DateCreated",value.ToString("s"));
            }
        }
        /// <summary>
        /// Walks Files from last to first, so the result is in reverse order, keeping only files
        /// whose DownloadStatus is Ready.
        /// </summary>
        public List<SSFile> PlayList
        {
            get
            {
                List<SSFile> files = new List<SSFile>();
                for (int index = this.Files.Count - 1; index >= 0; index--)
                {
                    SSFile file = this.Files[index];
                    if (file.DownloadStatus == SSFile.DownloadStatusCode.Ready)
                    {
                        files.Add(file);
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Records a successful post for one share option. It logs the post and overwrites the
        /// option's .log file, whose existence is what DoesShareOptionLogExist and
        /// AllShareOptionsPosted test. It then deletes any -fail.log and -error.log so that earlier
        /// failures no longer count. Any exception is swallowed.
        /// </summary>
        public void ShareOptionLogEntry(string strShareOption, string strLogEntry)
        {
            try
            {
                LogEvent(strShareOption + "-" + strLogEntry);

                // Characters not allowed in file names are stripped from the option name before it
                // becomes part of the path.
                string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + ".log";
             
                // Uses the static lockObject, which is shared across all packages, not the
                // per-instance lockobject.
                lock (lockObject)
                {
                    // Not opened for append, so each success replaces the previous entry rather
                    // than adding to it.
                    StreamWriter sw = new StreamWriter(strLogFile);
                    sw.WriteLine(System.DateTime.Now.ToString() + " : " + strLogEntry);
                    sw.Close();
                }
                // reset failure detection for facebook, etc.
                string strFailFile = StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-fail.log";
                // With no fail log left, GetShareOptionFailReason no longer reports this option,
                // and SharePostWarning drops it.
                if (File.Exists(strFailFile))
                {
                    File.Delete(strFailFile);
                }

                // reset failure detection for facebook, etc.
                string strErrorFile = StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-error.log";
                if (File.Exists(strErrorFile))
                {
                    File.Delete(strErrorFile);
                }



            }
            catch (Exception){}
        }

        /// <summary>
        /// Appends a reason to the option's -fail.log; a non-empty fail log makes
        /// IsSharePostingDone treat that option as finished.
        /// </summary>
        public void WriteShareOptionFailRead(string strShareOption, string strReason)
        {
            string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-fail.log";

            WriteStringToFile(strReason, strLogFile);
        }
        /// <summary>
        /// Appends to the option's -error.log. Unlike a fail log, this does not count as finished
        /// in IsSharePostingDone; its age is what IsShareOptionErrorLogLessThanOneMinuteOld checks.
        /// </summary>
        public void WriteShareOptionErrorRead(string strShareOption, string strReason)
        {

            string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-error.log";

            WriteStringToFile(strReason, strLogFile);
        }

        /// <summary>
        /// Appends one line under the instance lock; any I/O error is swallowed, so callers get no
        /// sign that the write failed.
        /// </summary>
        public void WriteStringToFile(string str2Write, string strFile)
        {
            try
            {
                lock (lockobject)
                {
                    using (StreamWriter sw = new StreamWriter(strFile, true))
                    {
                        sw.WriteLine(str2Write);
                    }
                }

            }
            catch (Exception){}
        }

        /// <summary>
        /// Returns the text of the -fail.log, as loaded by SSFile.LoadFileIntoString.
        /// </summary>
        public string GetShareOptionFailReason(string strShareOption)
        {

            string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-fail.log";
            return SSFile.LoadFileIntoString(strLogFile);
        }
        public string GetShareOptionErrorReason(string strShareOption)
        {
            string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-error.log";
            return SSFile.LoadFileIntoString(strLogFile);
        }
        /// <summary>
        /// Prefers the fail reason and falls back to the error reason only when the fail text is
        /// null or empty.
        /// </summary>
        public string GetShareOptionFailOrErrorReason(string strShareOption)
        {
            string s = GetShareOptionFailReason(strShareOption);

            if (String.IsNullOrEmpty(s) == false)
            {
                return s;
            }
            return GetShareOptionErrorReason(strShareOption);
        }

        /// <summary>
        /// The existence of the .log file alone is the success signal; its content is not read.
        /// </summary>
        public bool DoesShareOptionLogExist(string strShareOption)
        {
            string strLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + ".log";
            return File.Exists(strLogFile);
        }

        /// <summary>
        /// Shared by every package instance; it guards the success logs written by
        /// ShareOptionLogEntry.
        /// </summary>
        static object lockObject = new object();
        /// <summary>
        /// Removes each character that Path.GetInvalidFileNameChars lists for the platform, one
        /// Replace per character; on Windows "a:b/c" becomes "abc".
        /// </summary>
        private static string GetValidFileName(string fileName)
        {
            return System.IO.Path.GetInvalidFileNameChars()
                        .Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Uses the error log's last write time: a log written 30 seconds ago gives true, while one
        /// written 90 seconds ago, or no log at all, gives false.
        /// </summary>
        public bool IsShareOptionErrorLogLessThanOneMinuteOld(string strShareOption)
        {
            string strErrorLogFile = this.StatusLogsDirectoryPath + GetValidFileName(strShareOption) + "-error.log";

            var fi = new FileInfo(strErrorLogFile);

            if (fi.Exists)
            {
                TimeSpan tspan = DateTime.Now.Subtract(fi.LastWriteTime);
                if (tspan.TotalSeconds < 60)
                {
                    LogEvent("error log less than 1 minute old: " + strErrorLogFile);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins each option's fail-or-error reason with its CRLF pairs removed and no separator
        /// between options, then trims the result; it is empty when no option has a reason.
        /// </summary>
        public String SharePostWarning
        {
            get
            {
                string strSharePostWarning = String.Empty;

                foreach (string strShareOption in ShareOptions)
                {
                    strSharePostWarning += GetShareOptionFailOrErrorReason(strShareOption).Replace("\r\n", "");
                }
                strSharePostWarning = strSharePostWarning.Trim();
                return strSharePostWarning;
            }
        }

        /// <summary>
        /// Joins the option and the reason with a hyphen, e.g. "opt" and "timeout" give
        /// "opt-timeout".
        /// </summary>
        public String FormatSharePostWarning(string strShareOption, string strReason)
        {
            return String.Format("{0}-{1}",strShareOption,strReason);
        }
        /// <summary>
        /// An option counts as done when it has a non-empty fail reason or a success log. One
        /// option with neither makes the whole result false, and error logs do not count. Example:
        /// option A with a success log and option B with only an -error.log give false. With no
        /// options the result is true.
        /// </summary>
        public bool IsSharePostingDone
        {
            get
            {
                foreach (string strShareOption in ShareOptions)
                {
                    // CRLF pairs are removed before the emptiness test, so a fail log holding only
                    // line breaks counts as no reason.
                    if (String.IsNullOrEmpty(GetShareOptionFailReason(strShareOption).Replace("\r\n","")) && (!DoesShareOptionLogExist(strShareOption)))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Delegates to SSFile.UploadPackageLogFile, passing LogEvent for its messages.
        /// </summary>
        public bool UploadLogs(String strSentItemsPath)
        {
            return SSFile.UploadPackageLogFile(this, strSentItemsPath, LogEvent);
        }

        /// <summary>
        /// Adds the option only if an identical, case-sensitive string is not already present, and
        /// returns false for a duplicate; only the list changes, not the XML node.
        /// </summary>
        public bool AddChannelShareOptions(String strShareOption)
        {
            foreach (string strChannelShareOption in ShareOptions)
            { 
                if (strChannelShareOption == strShareOption)
                {
                    return false;
                }
            }
            ShareOptions.Add(strShareOption);
            return true;
        }
        
        /// <summary>
        /// Skips "none" and any option starting with "facebook"; every other option must have its
        /// success .log. With no options, or only skipped ones, the result is true.
        /// </summary>
        public bool AllShareOptionsPosted
        {
            get
            {
                foreach (string strShareOption in ShareOptions)
                {
                    if(strShareOption == "none")
                    {
                        continue;
                    }

                    if (strShareOption.StartsWith("facebook"))
                    {
                        continue;
                    }
                 
                    if (!DoesShareOptionLogExist(strShareOption))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Requires, in this order: no error state, no recorded notification failure, the
        /// server-notified marker on disk, and AllFilesReady. Because &amp;&amp; short-circuits,
        /// the file scan runs only when the earlier checks pass.
        /// </summary>
        public bool SyncSuccessful
        {
            get
            {
                if (this.ErrorState)
                {
                    return false;
                }
                if (this.NotificationFailureCount > 0)
                {
                    // notification was attempted but the server reported a failure
                    return false;
                }
                return this.ServerNotified && AllFilesReady;
            }
        }
        /// <summary>
        /// For downloads, a package that should not be downloaded is ready at once. Otherwise each
        /// file must be Ready; with DownloadMediaFiles off only .xml files are checked, and
        /// extractor entries are judged by their completion file. For uploads, each file must have
        /// UploadStatus Ready and playlist.xml must load. Any exception yields false.
        /// </summary>
        private bool AllFilesReady
        {
            get
            {
                try
                {
                    // A package that is not approved or not allowed to download counts as ready,
                    // so the notification can still proceed.
                    if (this.Download && (!this.ShouldDownload))
                    {
                        return true;
                    }

                    // check that all files are ready
                    for (int i = this.Files.Count - 1; i >= 0; i--)
                    {
                        SSFile file = this.Files[i];
                        if (this.Download)
                        {
                            // Mirrors the skip in BeginSync: media files that were never fetched
                            // must not hold up completion.
                            if (!this.Manifest.DownloadMediaFiles)
                            {
                                String lower = (file.Name ?? string.Empty).ToLower();
                                if (!lower.EndsWith(".xml"))
                                {
                                    // media files are not downloaded -- don't block completion on their status
                                    continue;
                                }
                            }
                            // Extractor entries are judged by their completion file instead of
                            // DownloadStatus.
                            SSYoutubeExtractor ytFile = file as SSYoutubeExtractor;
                            if (ytFile != null)
                            {
                                if (!ytFile.DoesCompletionFileExist())
                                {
                                    this.LogEvent(ytFile.Name + " not ready: " + ytFile.DownloadStatus);
                                    return false;
                                }
                            }
                            else
                            {
                                if (file.DownloadStatus != SSFile.DownloadStatusCode.Ready)
                                {
                                    this.LogEvent(file.Name + " not ready: " + file.DownloadStatus);
                                    return false;
                                }
                            }
                        }
                        if (this.Upload)
                        {
                            if (file.UploadStatus != SSFile.UploadStatusCode.Ready)
                            {
                                this.LogEvent(file.Name + " not ready: " + file.Error + " UploadStatus: " + file.UploadStatus);
                                return false;
                            }
                        }
                    }

                    // A second pass, run only when media is downloaded, that reads the saved
                    // playlist and looks for item URLs containing youtube.com.
                    if(Download && Manifest.DownloadMediaFiles)
                    {
                        List <SSYoutubeExtractor> ytFiles = new List<SSYoutubeExtractor>();

                        SSPlayList playlist = SSPlayList.LoadPlaylistFromFile(this.DownloadDestinationPath + "playlist.xml");
                        if (playlist != null)
                        {
                            foreach (SSPlayListItem playListItem in playlist.PlayListItems)
                            {
                                // do we have any youtube urls? if so lets add them
                                if (!String.IsNullOrEmpty(playListItem.URL))
                                {
                                    
                                    if (playListItem.URL.Contains("youtube.com"))
                                    {
                                        // Any one such URL triggers a check of every extractor
                                        // file in the package; each must have no error and a
                                        // completion file.
                                        foreach (SSFile file in Files)
                                        {
                                            SSYoutubeExtractor ytFile = file as SSYoutubeExtractor;
                                            if (ytFile != null)
                                            {
                                                if (String.IsNullOrEmpty(ytFile.Error))
                                                {
                                                    if (!ytFile.DoesCompletionFileExist())
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    LogEvent("Error with YouTube..." + ytFile.Error);
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (this.Upload)
                    {
                        // The upload is not ready until the local playlist.xml loads; a missing or
                        // unreadable playlist returns false.
                        SSPlayList playlist = SSPlayList.LoadPlaylistFromFile(this.UploadSourcePath + "playlist.xml");
                        if (playlist == null)
                        {
                            return false;
                        }
                        // Side effect: BeginSync reads AllFilesReady just before NotifyServer, so
                        // these flags are set before NewPackageCompleted copies them to the server
                        // package.
                        this.CanBeViewedWithSilverlight = playlist.CanBeViewedWithSilverlight;
                        this.NeedsZencoding = playlist.NeedsZencoding;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // Reported both to the manifest's exception log and to this package's log
                    // before returning false.
                    this.Manifest.LogException(e, "AllFilesReady");
                    this.LogEvent("AllFilesReady:" + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Setting true fills in "Unknown error" when no message was given and logs the message.
        /// Setting false leaves ErrorMessage as it is, which is why BeginSync and NotifyServer
        /// clear the message separately.
        /// </summary>
        public bool ErrorState
        {
            get
            {
                return this._errorState;
            }
            set
            {
                this._errorState = value;
                if (value)
                {
                    if (String.IsNullOrEmpty(this.ErrorMessage))
                    {
                        this.ErrorMessage = "Unknown error";
                    }
                    this.LogEvent("ErrorState set: " + this.ErrorMessage);
                }
            }
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Returns true while any file is downloading, even if the flag was cleared, and also on an
        /// exception, so Synchronize holds back from starting another run in both cases.
        /// </summary>
        public bool Synchronizing
        {
            get
            {
                try
                {
                    foreach (SSFile file in this.Files)
                    {
                        if (file.Downloading)
                        {
                            return true;
                        }
                    }
                    return this.m_bSynchronizing;
                }
                catch (Exception e)
                {
                    this.LogEvent("Exception in SSPackage Synchronizing get accessor:" + e.Message);
                    return true;
                }
            }
            set
            {
                this.m_bSynchronizing = value;
            }
        }
        public event SSManifest.PackageSyncCompleteEventHandler PackageSyncComplete;
        public bool Removed
        {
            get
            {
                return this._Removed;
            }
            set
            {
                this._Removed = value;
            }
        }
        /// <summary>
        /// Runs on the thread started by Synchronize. Each failure path clears Synchronizing, sets
        /// ErrorState and raises PackageSyncComplete so the manifest can move on. The normal path
        /// ends in NotifyServer, which decides when completion is raised. An exception caused by
        /// the terminate timer's Thread.Abort is logged as an abort and is not sent to
        /// LogException.
        /// </summary>
        private void BeginSync()
        {
            try
            {
                this.LogEvent("Sync beginning... packagelistitem ID: " + this.ID);
                // Clears the previous attempt's error before waiting; setting ErrorState to false
                // leaves the message alone, hence the separate reset.
                this.ErrorState = false;
                this.ErrorMessage = null;
                this.Queued = true;
                // Polls once a second until the manifest reports fewer active packages than its
                // limit; with a limit of 2 and 2 active, this thread sleeps until one of them
                // finishes.
                while (this.Manifest.PackagesActivelySynchronizing >= this.Manifest.MaxPackagesActivelySynchronizing)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                this.Queued = false;
                if (this.Download)
                {
                    // Prefers the package.xml already saved in the download folder; the source is
                    // fetched only when that file is missing or lists no files.
                    if (!this.LoadLocalFileList())
                    { // load the local package list first
                        if (!this.LoadFileListFromSource())
                        { // otherwise bail out as we don't know what files to download...yet
                            this.Synchronizing = false;
                            this.ErrorMessage = "Failed to load file list for package " + this.ID;
                            this.ErrorState = true;
                            this.LogEvent("Failed to load file list... packagelistitem ID: " + this.ID);
                            if (this.PackageSyncComplete != null)
                            {
                                this.PackageSyncComplete(this);
                            }
                            return;
                        }
                        // The manifest list is refreshed only after a fresh fetch from the source.
                        this.Manifest.UpdateManifestList();
                    }

                    this.WriteOutThreadFile();

                    // Approval or the manifest's policy decides between a full download and
                    // fetching the playlist alone.
                    if (this.ShouldDownload)
                    {
                        foreach (SSFile file in this.Files)
                        {
                            // With DownloadMediaFiles off, only .xml files such as the playlist
                            // and package files are fetched, so the package can still be shown
                            // without its media.
                            if (!this.Manifest.DownloadMediaFiles)
                            {
                                String lower = (file.Name ?? string.Empty).ToLower();
                                if (!lower.EndsWith(".xml"))
                                {
                                    // still fetch .xml (playlist, package, manifest, ...) for
                                    // the web player, but skip media files
                                    this.LogEvent("Skipping media file download (DownloadMediaFiles=false): " + file.Name);
                                    continue;
                                }
                            }
                            // Passes false here, while the upload loop below passes true.
                            file.Synchronize(false);
                        }

                        // After the files, playlist.xml must exist locally and parse without
                        // error; otherwise the attempt ends as a failure.
                        SSPlayList playlist = SSPlayList.LoadPlaylistFromFile(this.DownloadDestinationPath + "playlist.xml");
                        if (playlist == null || !String.IsNullOrEmpty(playlist.Error))
                        {
                            this.Synchronizing = false;
                            this.ErrorMessage = "Failed to load playlist for package " + this.ID;
                            this.ErrorState = true;
                            if (this.PackageSyncComplete != null)
                            {
                                this.PackageSyncComplete(this);
                            }
                            if (playlist == null)
                            {
                                this.LogEvent("error in SSPlayList.LoadPlaylistFromFile: playlist is null");
                                return;
                            }
                            else
                            {
                                this.LogEvent("error in SSPlayList.LoadPlaylistFromFile:" + playlist.Error);
                                return;
                            }
                        }

                        // A new list on every full download, so Stop and the terminate timer see
                        // only this run's extractors.
                        this.Extractors = new List<SSYoutubeExtractor>();

                        // Records in the download folder's flags that this package was fully
                        // downloaded.
                        SSPackageListItemFlags flags = new SSPackageListItemFlags(this.DownloadDestinationPath);
                        flags.FullDownload = true;
                        this.DeleteObsoleteDownloadedFiles();
                    }
                    else
                    { // we don't want to download, but lets at least get a new playlist copy to be viewed
                        // Not downloading the package: only playlist.xml is refreshed, so the
                        // package can still be listed and viewed.
                        foreach (SSFile file in this.Files)
                        {
                            if (file.Name.ToLower() == "playlist.xml")
                            {
                                file.Synchronize(false);
                            }
                        }
                    }
                }
                if (this.Upload)
                {
                    // Keys may arrive from the server after construction, so the credentials are
                    // rebuilt once before giving up.
                    if (!(this.Credentials is TelmeTo.S3.S3Credentials))
                    {
                        // credentials may have arrived after the package was constructed
                        this.SetupCredentials();
                    }
                    // Still no real keys: this attempt ends as an error, and a later Synchronize
                    // call tries again.
                    if (!(this.Credentials is TelmeTo.S3.S3Credentials))
                    {
                        this.LogEvent("BeginSync:S3 credentials not available yet. Upload will retry after credentials are received from server.");
                        this.Synchronizing = false;
                        this.ErrorMessage = "S3 credentials not available yet";
                        this.ErrorState = true;
                        if (this.PackageSyncComplete != null)
                        {
                            this.PackageSyncComplete(this);
                        }
                        return;
                    }
                    try
                    {
                        this.Bucket = new S3.S3Bucket(this.BucketName, (S3.S3Credentials)this.Credentials);
                    }
                    catch (Exception e)
                    {
                        // Exceptions caused by an abort are logged locally but not reported
                        // through LogException.
                        if (!e.Message.Contains("Thread was being aborted"))
                        {
                            this.Manifest.LogException(e, "BeginSync");
                        }
                        this.LogEvent("BeginSync:" + e.Message);
                        this.Synchronizing = false;
                        this.ErrorMessage = "S3 bucket error: " + e.Message;
                        this.ErrorState = true;
                        if (this.PackageSyncComplete != null)
                        {
                            this.PackageSyncComplete(this);
                        }
                        return;
                    }
                    // package.xml is uploaded first, and the files only if that succeeds; either
                    // way the flow continues to the readiness check, which then reports the files
                    // that are not uploaded.
                    if (this.UploadFileListToDestination())
                    {
                        foreach (SSFile file in this.Files)
                        {
                            file.Synchronize(true);
                        }
                    }
                    else
                    {
                        this.LogEvent("Failure uploading package file");
                    }
                }
                // Readiness is computed once and passed in, so NotifyServer does not rescan; for
                // uploads this call also sets the viewing flags.
                bool bAllFilesReady = this.AllFilesReady;
                this.LogEvent("AllFilesReady=" + bAllFilesReady);
                this.NotifyServer(bAllFilesReady);
            }
            catch (Exception e)
            {
                // Any other exception is reported to the manifest and its message kept; an abort
                // only records the subject.
                if (e.Message != "Thread was being aborted")
                {
                    this.Manifest.LogException(e, "BeginSync");
                    this.LogEvent("BeginSync:" + e.Message);
                    this.ErrorMessage = e.Message;
                }
                else
                {
                    this.LogEvent("thread aborted" + this.Subject);
                    this.ErrorMessage = "Thread aborted: " + this.Subject;
                }
                this.Synchronizing = false;
                this.ErrorState = true;
                if (this.PackageSyncComplete != null)
                {
                    this.PackageSyncComplete(this);
                }
            }
        }

        /// <summary>
        /// Decides whether the server must be told about this package, and starts the async call.
        /// Files that are not ready end the attempt as an error. If the notified marker exists, the
        /// failure count picks the branch: below MaxNotificationRetries the marker is removed and
        /// delivery repeats, at or above it delivery is parked until ShouldResetNotificationRetries
        /// allows another try, and with no failures the package is already done.
        /// </summary>
        private void NotifyServer(bool bAllFilesReady)
        {
            // Completion is raised before the error fields are set here; listeners that read
            // ErrorState during PackageSyncComplete see the previous value.
            if (!bAllFilesReady)
            {
                this.LogEvent("All files are not ready");
                this.Synchronizing = false;
                if (this.PackageSyncComplete != null)
                {
                    this.PackageSyncComplete(this);
                }
                this.ErrorMessage = "Not all files are ready";
                this.ErrorState = true;
                return;
            }

            if (this.ServerNotified)
            {
                // Retry a failed notification only up to MaxNotificationRetries times;
                // after that, wait until the reset interval has passed (or the app restarts).
                int nFailures = this.NotificationFailureCount;
                // Example: after the first failed update the count is 1, so "1 of 3" is logged and
                // the marker is removed; after the third failure the count is 3, and the parked
                // branch below applies instead.
                if (nFailures > 0 && this.NotificationRetriesExhausted == false)
                {
                    this.LogEvent("Server was notified but reported a failure (" + nFailures + " of " + MaxNotificationRetries + "): " + this.NotificationFailureMessage + " -- retrying notification");
                    // Deleting the marker lets the code below send the notification again.
                    this.ServerNotified = false; // let us notify again
                }
                else if (this.NotificationRetriesExhausted)
                {
                    // Once the parked failure is old enough (or the app restarted since),
                    // wipe it and fall through to reattempt delivery.
                    string strResetReason;
                    // A reset clears the failure file, the notified marker and the error state, so
                    // the code below sends again in this same call.
                    if (this.ShouldResetNotificationRetries(out strResetReason))
                    {
                        this.LogEvent("Notification retries reset (" + strResetReason + ") -- reattempting delivery. Last error: " + this.NotificationFailureMessage);
                        this.ClearNotificationFailure();
                        this.ServerNotified = false;
                        this.ErrorState = false;
                        this.ErrorMessage = string.Empty;
                        // fall through: re-send the notification for this package now
                    }
                    else
                    {
                        // Shows when parked delivery becomes eligible again: a failure recorded at
                        // 10:15 with the one-hour interval gives 11:15.
                        DateTime dtResetAt = this.NotificationFailureTime + NotificationRetryResetInterval;
                        this.LogEvent("Delivery parked after " + nFailures + " failed attempts, next reattempt " + dtResetAt.ToString("h:mm tt") + " (or on restart): " + this.NotificationFailureMessage);
                        this.Synchronizing = false;
                        this.ErrorMessage = "Delivery failed after " + nFailures + " attempts: " + this.NotificationFailureMessage;
                        this.ErrorState = true;
                        if (this.PackageSyncComplete != null)
                        {
                            this.PackageSyncComplete(this);
                        }
                        return;
                    }
                }
                else
                {
                    // Marker present with no recorded failure means the server already confirmed
                    // this package, so the attempt ends without any call.
                    this.LogEvent("Server already notified");
                    this.Synchronizing = false;
                    if (this.PackageSyncComplete != null)
                    {
                        this.PackageSyncComplete(this);
                    }
                    return;
                }
            }
            try
            {
                // Downloads go through GetPackage and uploads through NewPackage; both handlers
                // continue into UpdatePackageAsync.
                if (this.Manifest.SyncDirection == SSManifest.SyncDirections.Download)
                {
                    this.LogEvent("NotifyServer...Calling GetPackageAsync package id:" + this.ID + " on server");
                    this.ServiceClient.GetPackageAsync(this.ID);
                }
                else
                {
                    this.LogEvent("NotifyServer...Calling NewPackageAsync package id:" + this.ID + " on server");
                    this.ServiceClient.NewPackageAsync(this.ID);
                }

                // When share options remain unposted, completion is raised here, right after the
                // async call starts and before the server answers; the UpdatePackage handler
                // raises it again when the reply arrives.
                if (this.AllShareOptionsPosted == false)
                {
                    this.Synchronizing = false;
                    if (this.PackageSyncComplete != null)
                    {
                        this.PackageSyncComplete(this);
                    }
                    if (this.AllShareOptionsPosted == false)
                    {
                        // Distinguishes options that failed for good, recorded in a fail log, from
                        // options that are still pending.
                        if (IsSharePostingDone)
                        {
                            this.LogEvent("share posting failed and will not retry");
                        }
                        else
                        {
                            this.LogEvent("all share options not posted");
                        }

                    }
                    else
                    {
                        this.LogEvent("all share options posted");
                    }
                }
            }
            catch (Exception e)
            {
                // Only a synchronous failure to start the call lands here; failures of the call
                // itself arrive in the completion handlers.
                this.Manifest.LogException(e, "NotifyServer");
                this.LogEvent("NotifyServer: " + e.Message);
                this.Synchronizing = false;
                this.ErrorMessage = "NotifyServer error: " + e.Message;
                this.ErrorState = true;
                if (this.PackageSyncComplete != null)
                {
                    this.PackageSyncComplete(this);
                }
            }
        }
        /// <summary>
        /// Final step of the notification chain. The notified marker is written even when the
        /// result is null, unsuccessful or throws, and each of those cases records a counted
        /// failure, so the next NotifyServer sees the marker together with a non-zero count and
        /// retries up to the cap. Success clears the failure file and Synchronizing.
        /// PackageSyncComplete is raised on each path through this handler.
        /// </summary>
        private void ServiceClient_UpdatePackageCompleted(object sender, UpdatePackageCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the call itself failed, which sends that case to
                // the catch below.
                ServiceReference.TelmeToDBResult result = e.Result;

                if (result == null)
                {
                    // treat a null result the same as a failed update
                    this.LogEvent("ServiceClient_UpdatePackageCompleted: result was null");
                    // The marker is set before the failure is recorded so NotifyServer takes its
                    // retry branch instead of treating the package as never notified.
                    this.ServerNotified = true;
                    this.RecordNotificationFailure("Server update returned null");
                    this.Synchronizing = false;
                    this.ErrorMessage = "Server update returned null";
                    this.ErrorState = true;
                    if (this.PackageSyncComplete != null)
                    {
                        this.PackageSyncComplete(this);
                    }
                    return;
                }
                // Set before the result is checked, so a failed update still counts as notified
                // and is retried through the failure count.
                this.ServerNotified = true; // don't keep notifying the server
                if (result.Results != ServiceReference.TelmeToDBResults.Success)
                {
                    this.LogEvent("error in ServiceClient_UpdatePackageCompleted :" + result.Message);
                    // Increments the count in notificationfailure.log; the third recorded failure
                    // parks further delivery.
                    this.RecordNotificationFailure(result.Message);
                    this.Synchronizing = false;
                    this.ErrorMessage = "Server update failed: " + result.Message;
                    this.ErrorState = true;
                    if (this.PackageSyncComplete != null)
                    {
                        this.PackageSyncComplete(this);
                    }
                    return;
                }

                // success clears any earlier failure record
                this.ClearNotificationFailure();

                // Success path: completion is raised after the try block, below.
                this.LogEvent("Finishing Sync of packagelistitem:" + this.ID);
                this.Synchronizing = false;

            }
            catch (Exception e2)
            {
                // Same bookkeeping as a failed result, so an exception also counts toward the
                // retry cap.
                this.ServerNotified = true; // don't keep notifying the server
                this.RecordNotificationFailure("Server update exception: " + e2.Message);
                this.Synchronizing = false;
                this.ErrorMessage = "Server update exception: " + e2.Message;
                this.ErrorState = true;
                this.LogEvent("Exception in SSPackage:ServiceClient_UpdatePackageCompleted: " + e2.Message);
            }
            // Reached after success and after an exception; the null and failed-result paths have
            // already raised it and returned.
            if (this.PackageSyncComplete != null)
            {
                this.PackageSyncComplete(this);
            }
        }
        /// <summary>
        /// Upload path. The server returns a package record, and this handler fills it with the
        /// current user, installation, sanitized subject and tag, thumbnails, viewing flags,
        /// recipients, share options, channels and one playlist item per file name. It then sends
        /// the record back with UpdatePackageAsync. A reported error or any exception ends the
        /// attempt as a failure, without counting a notification failure.
        /// </summary>
        private void ServiceClient_NewPackageCompleted(object sender, NewPackageCompletedEventArgs e)
        {
            try
            {
                // Checked before Result is read, since reading Result on a failed call would
                // throw.
                if (e.Error != null)
                {
                    this.LogEvent("Error in SSPackage:ServiceClient_NewPackageCompleted" + e.Error.ToString());
                    this.Synchronizing = false;
                    this.ErrorMessage = "Server error: " + e.Error.Message;
                    this.ErrorState = true;
                    if (this.PackageSyncComplete != null)
                    {
                        this.PackageSyncComplete(this);
                    }
                    return;
                }
                ServiceReference.TelmeToPackage package = e.Result;

                package.Status = ServiceReference.PackageStatus.Complete;
                package.OwnerID = this.Manifest.CurrentUserID;
                package.OwnerEmail = this.Manifest.CurrentUserEmail;
                package.OwnerName = this.Manifest.CurrentUserName;
                package.InstallationID = this.Manifest.InstallationID;
                package.Subject = StringSanitizer.SanitizeForWcf(this.Subject.Trim());
                package.Tag = StringSanitizer.SanitizeForWcf(this.Tag.Trim());

                package.ThreadID = this.ThreadID;
                package.Thumbnail = this.Thumbnail;

                package.ThumbnailURL = this.Thumbnail;

                package.CanBeViewedWithSilverlight = this.CanBeViewedWithSilverlight;
                package.NeedsZencoding = this.NeedsZencoding;
                package.BaseBackgroundColor = this.BaseBackgroundColor;

                // get recipients
                this.LoadRecipients();
                package.Recipients = new ServiceReference.TelmeToUser[this.Recipients.Count];

                // Recipients were re-read from the XML node just above, so changes made with
                // AddRecipient since construction are included; the array is filled in list order.
                int i = 0;
                foreach (TelmeToUser Recipient in Recipients)
                {
                    package.Recipients[i] = new ServiceReference.TelmeToUser();
                    package.Recipients[i].Name = Recipient.Name;
                    package.Recipients[i].ID = Recipient.ID;
                    package.Recipients[i].EmailAddress = Recipient.EmailAddress;
                    i++;
                }
                
                package.ShareOptions = new string[this.ShareOptions.Count];
                i = 0;
                // Copies by position i, so the array keeps the list order.
                foreach (string strChannel in this.ShareOptions)
                {
                    package.ShareOptions[i] = this.ShareOptions[i];
                    i++;
                }

                package.Channels = new string[this.Channels.Count];
                i = 0;
                foreach (string strChannel in this.Channels)
                {
                    package.Channels[i] = this.Channels[i];
                    i++;
                }

                // Logs the ID the server assigned in its reply, which need not match this
                // package's local ID.
                this.LogEvent("calling UpdatePackageAsync for server package id:" + package.ID);

                package.PlayListItems = new ServiceReference.TelmeToPlaylistItem[this.Files.Count];
                i = 0;
                // Only file names are sent; the playlist items built here carry no size or
                // checksum.
                foreach (SSFile file in this.Files)
                {
                    package.PlayListItems[i] = new ServiceReference.TelmeToPlaylistItem();
                    package.PlayListItems[i].FileName = StringSanitizer.SanitizeForWcf(file.Name.Trim());
                    i++;
                }

                // Passes true on the upload path, while the download handler passes false.
                this.ServiceClient.UpdatePackageAsync(package,true);
            }
            catch (Exception e2)
            {
                this.LogEvent("Exception in SSPackage:ServiceClient_NewPackageCompleted" + e2.ToString());
                this.Synchronizing = false;
                this.ErrorMessage = "New package exception: " + e2.Message;
                this.ErrorState = true;
                if (this.PackageSyncComplete != null)
                {
                    this.PackageSyncComplete(this);
                }
            }
        }
        /// <summary>
        /// Download path: marks the server's package Complete, stamps it with this installation and
        /// user, and sends it back with UpdatePackageAsync(package, false). There is no separate
        /// e.Error check; a failed call surfaces when e.Result is read and lands in the catch.
        /// </summary>
        private void ServiceClient_GetPackageCompleted(object sender, GetPackageCompletedEventArgs e)
        {
            try
            {
                TelmeToPackage telmeToPackage = e.Result;

                telmeToPackage.Status = PackageStatus.Complete;
                // Joins installation and user with a hyphen, e.g. "inst1" and "u7" give
                // "inst1-u7".
                telmeToPackage.DownloadInstallationID = this.Manifest.InstallationID + "-" + this.Manifest.CurrentUserID;
                this.LogEvent("calling UpdatePackageAsync for server package id:" + telmeToPackage.ID);
                this.ServiceClient.UpdatePackageAsync(telmeToPackage, false);
            }
            catch (Exception e2)
            {
                this.LogEvent("Exception in SSPackage:ServiceClient_GetPackageCompleted" + e2.Message);
                this.Synchronizing = false;
                this.ErrorMessage = "Get package exception: " + e2.Message;
                this.ErrorState = true;
                if (this.PackageSyncComplete != null)
                {
                    this.PackageSyncComplete(this);
                }
            }
        }

        #region "IsAborted"
        
       /// <summary>
       /// The getter treats abort.log in the download folder as "aborted", and finding it also
       /// calls NotifyServerOfPackageAbort, so each read while the file exists starts another
       /// background notification. The setter with true logs and creates abort.log if absent; with
       /// false it deletes the file.
       /// </summary>
       public bool IsAborted
        {
            get
            {
                bool bAborted = File.Exists(this.DownloadDestinationPath + "abort.log");
                if (bAborted)
                {
                    NotifyServerOfPackageAbort();
                }
                return bAborted;
            }
            set
            {
                if (value)
                {
                    String s = "packagelistitem: " + this.ID + " aborted";
                    LogEvent(s);
                    // Written only once; a second abort leaves the existing file and its text as
                    // they are.
                    if (!File.Exists(this.DownloadDestinationPath + "abort.log"))
                    {
                        SSLogFile.WriteTextFile(this.DownloadDestinationPath + "abort.log", s);
                    }
                }
                else
                    if (File.Exists(this.DownloadDestinationPath + "abort.log"))
                    {
                        File.Delete(this.DownloadDestinationPath + "abort.log");
                    }
            }
        }

        /// <summary>
        /// Marks the package removed, so Synchronize will not start it again, and aborted. It then
        /// notifies the server on a low-priority background thread, so the caller does not wait for
        /// the blocking web calls.
        /// </summary>
        public void NotifyServerOfPackageAbort()
        {
            Removed = true;
            IsAborted = true;

            m_AbortThread = new System.Threading.Thread(NotifyServerOfPackageAbortThread);
            m_AbortThread.IsBackground = true;
            m_AbortThread.Priority = System.Threading.ThreadPriority.Lowest;
            m_AbortThread.Start();
            return;
        }
        /// <summary>
        /// Uses the blocking service calls: fetches the server package, stamps the download
        /// installation and user, and sends it back with the current Upload flag. Any exception,
        /// including one from a null package, is only logged.
        /// </summary>
        private void NotifyServerOfPackageAbortThread()
        {
            try
            {
                String s = "Aborting packagelistitem: " + this.ID + "... notifying server";
                LogEvent(s);
                TelmeToPackage package = this.ServiceClient.GetPackage(this.ID);
                package.DownloadInstallationID = this.Manifest.InstallationID + "-" + this.Manifest.CurrentUserID;
                TelmeToDBResult result = this.ServiceClient.UpdatePackage(package,Upload);
                s = "Aborting packagelistitem result for package ID: " + this.ID + "=" + result.Results.ToString();
            }
            catch (Exception e)
            {
                this.LogEvent("Exception in NotifyServerOfPackageAbort:" + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Persisted as servernotificationtime.log in the status folder, so it survives restarts.
        /// Setting true writes the current time, replacing the file; setting false deletes the
        /// file.
        /// </summary>
        public bool ServerNotified
        {
            get
            {
                string strLogFile = this.StatusLogsDirectoryPath + "servernotificationtime.log";
                if (File.Exists(strLogFile))
                {
                    return true;
                }
                return false;
            }
            set
            {
                string strLogFile = this.StatusLogsDirectoryPath + "servernotificationtime.log";
                if (value)
                {
                    StreamWriter sw = new StreamWriter(strLogFile);
                    sw.WriteLine(System.DateTime.Now.ToString());
                    sw.Close();
                }
                else
                {
                    if (File.Exists(strLogFile))
                    {
                        File.Delete(strLogFile);
                    }
                }
            }
        }

        private string NotificationFailureLogPath
        {
            get
            {
                // One file per package holds the count, the message and the time of failed
                // notifications, on three lines.
                return this.StatusLogsDirectoryPath + "notificationfailure.log";
            }
        }

        /// <summary>
        /// Number of failed "server notification" attempts recorded for this package.
        /// Zero means the most recent notification attempt succeeded.
        /// </summary>
        public int NotificationFailureCount
        {
            get
            {
                try
                {
                    string strLogFile = this.NotificationFailureLogPath;
                    // No file means no recorded failure, which is also the state after
                    // ClearNotificationFailure.
                    if (!File.Exists(strLogFile))
                    {
                        return 0;
                    }
                    string[] lines = File.ReadAllLines(strLogFile);
                    if (lines.Length == 0)
                    {
                        return 0;
                    }
                    int nCount = 0;
                    // Only the first line is parsed; a blank or non-numeric line gives 0, because
                    // TryParse leaves nCount at 0 when it fails.
                    int.TryParse(lines[0].Trim(), out nCount);
                    return nCount;
                }
                catch (Exception e)
                {
                    this.LogEvent("NotificationFailureCount: " + e.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// The error message returned by the most recent failed notification attempt,
        /// or an empty string if the last attempt was successful.
        /// </summary>
        public string NotificationFailureMessage
        {
            get
            {
                try
                {
                    string strLogFile = this.NotificationFailureLogPath;
                    if (!File.Exists(strLogFile))
                    {
                        return string.Empty;
                    }
                    string[] lines = File.ReadAllLines(strLogFile);
                    // Fewer than two lines, e.g. a file holding only a count, yields an empty
                    // message.
                    if (lines.Length < 2)
                    {
                        return string.Empty;
                    }
                    return lines[1];
                }
                catch (Exception e)
                {
                    this.LogEvent("NotificationFailureMessage: " + e.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// True once the package has failed notification attempts up to the cap and
        /// further attempts should be suppressed until the reset interval has passed
        /// (or an app restart) clears the stale retry state.
        /// </summary>
        public bool NotificationRetriesExhausted
        {
            get
            {
                // Example: counts 0 to 2 still allow automatic retries, while 3 or more parks
                // delivery.
                return this.NotificationFailureCount >= SSPackage.MaxNotificationRetries;
            }
        }

        /// <summary>
        /// When the parked notification failure was recorded. Read from the third line
        /// of notificationfailure.log, falling back to the file's last-write time.
        /// </summary>
        public DateTime NotificationFailureTime
        {
            get
            {
                try
                {
                    string strLogFile = this.NotificationFailureLogPath;
                    if (!File.Exists(strLogFile))
                    {
                        return DateTime.MinValue;
                    }
                    string[] lines = File.ReadAllLines(strLogFile);
                    if (lines.Length >= 3)
                    {
                        DateTime dt;
                        // A missing or unparseable third line falls back to the file's last write
                        // time; a read error gives DateTime.MinValue, which
                        // ShouldResetNotificationRetries treats as grounds to reset.
                        if (DateTime.TryParse(lines[2].Trim(), out dt))
                        {
                            return dt;
                        }
                    }
                    return File.GetLastWriteTime(strLogFile);
                }
                catch (Exception e)
                {
                    this.LogEvent("NotificationFailureTime: " + e.Message);
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Whether the stale notification-retry state should be wiped so one more delivery
        /// attempt can be made. Parked failures are cleared when no timestamp is recorded,
        /// after an app restart, or once the reset interval has passed.
        /// </summary>
        private bool ShouldResetNotificationRetries(out string strReason)
        {
            strReason = string.Empty;
            DateTime dtFailed = this.NotificationFailureTime;
            // No timestamp on record: the reset is allowed at once, rather than parking delivery
            // forever.
            if (dtFailed == DateTime.MinValue)
            {
                strReason = "no failure timestamp on record";
                return true;
            }
            try
            {
                // A failure older than this process's start means the app has restarted since, so
                // another attempt is allowed immediately. A failure to read the start time is
                // logged, and the age check below still runs.
                DateTime dtProcessStart = System.Diagnostics.Process.GetCurrentProcess().StartTime;
                if (dtFailed < dtProcessStart)
                {
                    strReason = "app restarted since the failure";
                    return true;
                }
            }
            catch (Exception e)
            {
                this.LogEvent("ShouldResetNotificationRetries: " + e.Message);
            }
            // Example: a failure at 10:00 checked at 10:40 is 40 minutes old and stays parked; at
            // 11:05 it is 65 minutes old and resets with "parked 65 minutes".
            TimeSpan tsElapsed = DateTime.Now - dtFailed;
            if (tsElapsed >= SSPackage.NotificationRetryResetInterval)
            {
                strReason = "parked " + (int)tsElapsed.TotalMinutes + " minutes";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites notificationfailure.log as three lines: the incremented count, the message, and
        /// the current time. Example: a prior count of 2 writes 3, which makes
        /// NotificationRetriesExhausted true. Errors are only logged, in which case the count does
        /// not advance.
        /// </summary>
        public void RecordNotificationFailure(string strMessage)
        {
            try
            {
                int nFailures = this.NotificationFailureCount + 1;
                using (TextWriter tw = new StreamWriter(this.NotificationFailureLogPath))
                {
                    tw.WriteLine(nFailures.ToString());
                    // CR and LF become spaces so the message stays on line two and the timestamp
                    // stays on line three.
                    tw.WriteLine((strMessage ?? string.Empty).Replace("\r", " ").Replace("\n", " "));
                    tw.WriteLine(DateTime.Now.ToString());
                }
                this.LogEvent("Recorded notification failure " + nFailures + " of " + MaxNotificationRetries + ": " + strMessage);
            }
            catch (Exception e)
            {
                this.LogEvent("RecordNotificationFailure: " + e.Message);
            }
        }

        public void ClearNotificationFailure()
        {
            try
            {
                string strLogFile = this.NotificationFailureLogPath;
                // Deleting the file resets the count to 0, the message to empty and the time to
                // DateTime.MinValue.
                if (File.Exists(strLogFile))
                {
                    File.Delete(strLogFile);
                    this.LogEvent("Cleared notification failure marker");
                }
            }
            catch (Exception e)
            {
                this.LogEvent("ClearNotificationFailure: " + e.Message);
            }
        }

        /// <summary>
        /// Set by AllFilesReady from the upload playlist, and copied to the server package in
        /// NewPackageCompleted.
        /// </summary>
        public bool CanBeViewedWithSilverlight
        { get; set; }

        public bool NeedsZencoding
        { get; set; }

        
        /// <summary>
        /// Uploads the package description through SSFile; BeginSync uploads the files only when
        /// this returns true.
        /// </summary>
        private bool UploadFileListToDestination()
        {
            return SSFile.UploadPackageXMLFile(this, LogEvent);
        }
        private void DeleteVersionFile()
        {
            // DownloadDestinationPath already ends in a backslash, so the joined path contains a
            // doubled separator before version.dat.
            File.Delete(this.DownloadDestinationPath + "\\version.dat");
        }
        private void WriteOutVersionFile()
        {
            SSLogFile.WriteTextFile(this.DownloadDestinationPath + "\\version.dat", this.UpdateVersion.ToString());
        }
        private static void WriteOutVersionFile(string strPath, int nVersion)
        {
            SSLogFile.WriteTextFile(strPath + "\\version.dat", nVersion.ToString());
        }
        /// <summary>
        /// Returns 0 when version.dat is missing, unreadable or not an integer, because every
        /// exception is caught.
        /// </summary>
        static public int ReadVersion(string strPath)
        {
            try
            {
                return int.Parse(SSLogFile.ReadFileIntoString(strPath + "\\version.dat"));
            }
            catch
            {
                return 0;
            }
        }
        private void DeleteObsoleteDownloadedFiles()
        {
            DirectoryInfo di = new DirectoryInfo(this.DownloadDestinationPath);
            // Looks only at files directly in the download folder; .xml and .log files are passed
            // over.
            foreach (FileInfo downloadedfileinfo in di.GetFiles())
            {
                // do not delete xml files!
                if (downloadedfileinfo.Extension == ".xml")
                {
                    continue;
                }
                if (downloadedfileinfo.Extension == ".log")
                {
                    continue;
                }
                bool bKeeper = false;
                if (File.Exists(this.DownloadDestinationPath + "SyncDown\\" + Path.GetFileNameWithoutExtension(downloadedfileinfo.Name) + ".complete"))
                {
                    bKeeper = true;
                    break;
                }

                foreach (SSFile file in this.Files)
                {
                    String s = "Checking " + file.DownloadDestinationPath + " against " + downloadedfileinfo.FullName;
                    if (file.DownloadDestinationPath == downloadedfileinfo.FullName)
                    {
                        bKeeper = true;
                        break;
                    }
                    else
                    {
                        s.ToString();
                    }

                }
                if (bKeeper == false)
                {
                    String statusfile = downloadedfileinfo.FullName + "_status.xml";
                    if (File.Exists(statusfile))
                    {
                        SSFile file = new SSFile(statusfile, this, LogEvent);
                        // obsolete files are left in place for now
                    }
                    String s = "NOT Removing obsolete file: " + downloadedfileinfo.FullName;
                    return;
                }
            }
       }
        /// <summary>
        /// With RemoteFileList set, the node carries no file list, so the locally saved package.xml
        /// is tried, and BeginSync fetches it from the source if needed. Otherwise the File
        /// elements come from this package's own node.
        /// </summary>
        private void LoadFiles()
        {
            if (this.RemoteFileList)
            {
                this.LogEvent("Loading local package file before attempting download");
                this.LoadLocalFileList();
            }
            else
            {
                this.LoadFileListFromNode(this.m_node);
            }
        }
        /// <summary>
        /// Reads package.xml from the download folder, makes its root element this package's node
        /// and loads its File elements. A file that yields no files is deleted, so the next
        /// BeginSync fetches a fresh copy from the source. Returns false for a missing file, for no
        /// files, or for any exception.
        /// </summary>
        private bool LoadLocalFileList()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                string strPackageFileToLoad = this.DownloadDestinationPath + "package.xml";
                this.LogEvent("Loading " + strPackageFileToLoad);
                if (!File.Exists(strPackageFileToLoad))
                {
                    this.LogEvent(strPackageFileToLoad + " does not exist.");
                    return false;
                }
                doc.Load(strPackageFileToLoad);
                // When the first child is the XML declaration, the package element is taken as its
                // next sibling.
                if (doc.FirstChild.NodeType == System.Xml.XmlNodeType.XmlDeclaration)
                {
                    this.m_node = doc.FirstChild.NextSibling;
                }
                else
                {
                    this.m_node = doc.FirstChild;
                }
                this.LoadFileListFromNode(this.m_node);
                if (this.Files.Count > 0)
                {
                    return true;
                }
                else
                {
                    this.LogEvent("Error no file definitions found in " + strPackageFileToLoad);
                    // Removing the empty description makes the caller fall back to
                    // LoadFileListFromSource.
                    File.Delete(strPackageFileToLoad);
                    return false;
                }
            }
            catch (Exception e)
            {
                this.Manifest.LogException(e, "LoadLocalFileList");
                this.LogEvent("LoadLocalFileList:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends package.xml to DownloadSourcePath and signs the URL only for S3 transport; HTTP,
        /// null credentials and other types use it unsigned. An exception gives an empty string,
        /// which both loaders treat as failure.
        /// </summary>
        private string GetPackageXmlUrl()
        {
            try
            {
                string strFileSource = this.DownloadSourcePath + "package.xml";
                if (this.Credentials == null)
                {
                    return strFileSource;
                }
                switch (this.Credentials.TransportType)
                {
                    case SSCredentials.TransportTypes.HTTP:
                        {
                            return strFileSource;
                        }
                    case SSCredentials.TransportTypes.S3:
                        {
                            return TelmeTo.S3.S3URL.GetSignedUrl(strFileSource, this.Credentials);
                        }
                    default:
                        return strFileSource;
                }
            }
            catch (Exception e)
            {
                this.LogEvent("Failure loading PackageXML for " + this.ID + ":" + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Fetches package.xml from the source URL with XmlResolver set to null, so no external
        /// resources are resolved while parsing. It makes the downloaded root this package's node,
        /// saves a copy to the download folder for LoadLocalFileList, and loads the File elements.
        /// A result with no files sets ErrorMessage and returns false without retrying; an
        /// exception leads to one retry.
        /// </summary>
        public bool LoadFileListFromSource()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;

            // Read before m_node is replaced, then written back into the downloaded node once it
            // is in place.
            string strSourcePathSave = this.DownloadSourcePath;
            string url = this.GetPackageXmlUrl();
            if (url.Length == 0)
            {
                return false;
            }
            try
            {
                this.LogEvent("Loading " + url);
                doc.Load(url);
                this.LogEvent("Saved as " + this.DownloadDestinationPath + "package.xml");
                if (doc.FirstChild.NodeType == System.Xml.XmlNodeType.XmlDeclaration)
                {
                    this.m_node = doc.FirstChild.NextSibling;
                }
                else
                {
                    this.m_node = doc.FirstChild;
                }
                this.DownloadSourcePath = strSourcePathSave;
                // The saved copy is what LoadLocalFileList reads on later runs, so the source is
                // not fetched again while it lists files.
                doc.Save(this.DownloadDestinationPath + "package.xml");
                this.LoadFileListFromNode(this.m_node);
                if (this.Files.Count > 0)
                {
                    return true;
                }
                else
                {
                    this.LogEvent("Failure loading package: " + this.ID + "- file count zero");
                    this.ErrorMessage = "Package contains no files";
                }
            }
            catch (Exception e)
            {
                this.LogEvent("Failure loading package: " + this.ID + "-" + e.Message);
                this.ErrorMessage = e.Message;
                // Only a thrown exception retries; an empty file list does not.
                return this.LoadFileListFromSourceRetry();
            }
            return false;
        }
        /// <summary>
        /// Second attempt through WebClient.DownloadString, trimming the text before parsing so
        /// leading or trailing whitespace does not make LoadXml reject it. After the download it
        /// follows the same steps as LoadFileListFromSource.
        /// </summary>
        private bool LoadFileListFromSourceRetry()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;

            string strSourcePathSave = this.DownloadSourcePath;

            string url = this.GetPackageXmlUrl();
            if (url.Length == 0)
            {
                return false;
            }
            try
            {
                this.LogEvent("Retrying " + url);
                string strXMLFile;
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    strXMLFile = wc.DownloadString(url);
                }
                System.Xml.XmlDocument newDoc = new System.Xml.XmlDocument();
                doc.LoadXml(strXMLFile.Trim());
                this.LogEvent("Saved as " + this.DownloadDestinationPath + "package.xml");
                if (doc.FirstChild.NodeType == System.Xml.XmlNodeType.XmlDeclaration)
                {
                    this.m_node = doc.FirstChild.NextSibling;
                }
                else
                {
                    this.m_node = doc.FirstChild;
                }
                this.DownloadSourcePath = strSourcePathSave;
                doc.Save(this.DownloadDestinationPath + "package.xml");
                this.LoadFileListFromNode(this.m_node);
                if (this.Files.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                this.LogEvent("Failure retrying package: " + this.ID + "-" + e.Message);
                this.ErrorMessage = e.Message;
            }
            return false;
        }
        /// <summary>
        /// Registers the file with the manifest, which collects every package's files for overall
        /// progress, and adds it to this package's list.
        /// </summary>
        private void AddFile(SSFile file)
        {
            this.Manifest.AddFileToList(file); // collect everything in the manifest for overall progress
            this.Files.Add(file);
        }
        /// <summary>
        /// Rebuilds Files from the node's direct children whose name is exactly "File", each
        /// becoming an SSFile tied to this package and its log. Exceptions are logged and leave
        /// whatever files were added before the failure.
        /// </summary>
        private void LoadFileListFromNode(System.Xml.XmlNode node)
        {
            try
            {
                //clear out any existing file collection
                this.Files.Clear();

                foreach (System.Xml.XmlNode fileNode in node.ChildNodes)
                {
                    if (fileNode.Name.Equals("File"))
                    {
                        SSFile file = new SSFile(fileNode, this, LogEvent);
                        this.AddFile(file);
                        this.Manifest.AddFileToList(file);
                    }
                    if (fileNode.Name.Equals("Link"))
                    {
                        SSFile file = new SSFile(fileNode, this, LogEvent);
                    }
                }
                this.LogEvent(this.Files.Count.ToString() + " file definitions loaded from package:" + this.ID);
            }
            catch (Exception e)
            {
                this.Manifest.LogException(e, "LoadFileListFromNode");
                this.LogEvent("LoadFileListFromNode:" + e.Message);
            }
        }
        /// <summary>
        /// Downloads only: reads the DownloadApproved boolean from the SSPackageListItemFlags
        /// section of flags.xml in the download folder; a missing flags file means not approved.
        /// </summary>
        public Boolean DownloadApproved
        {
            get
            {
                if (!this.Download)
                {
                    return false;
                }

                string strFlagFilePath = this.DownloadDestinationPath + "\\flags.xml";
                if (!File.Exists(strFlagFilePath))
                {
                    return false;
                }

                SSSettings settings = new SSSettings(strFlagFilePath, "Settings", true);
                return settings.GetSettingBool("SSPackageListItemFlags", "DownloadApproved");
            }
        }
        /// <summary>
        /// Sum of each file's FileSize; PackageSizeText formats the total through
        /// SSFile.GetFileSizeString.
        /// </summary>
        public long PackageSize
        {
            get
            {
                long nTotal = 0;
                foreach (SSFile file in Files)
                {
                    nTotal += file.FileSize;
                }
                return nTotal;
            }
        }
        public String PackageSizeText
        {
            get
            {
                return SSFile.GetFileSizeString(this.PackageSize);
            }
        }
        /// <summary>
        /// A non-empty manifest reason always wins, so a value set on this package shows only when
        /// the manifest has none.
        /// </summary>
        public string ReasonNotToDownload
        {
            get
            {
                // prefer the manifest's reason, falling back to the
                // last value set directly on this package
                if (!String.IsNullOrEmpty(Manifest.ReasonNotToDownload))
                {
                    return Manifest.ReasonNotToDownload;
                }
                return this._strReasonNotToDownload;
            }
            set
            {
                this._strReasonNotToDownload = value;
            }
        }
        /// <summary>
        /// Order matters: user approval in flags.xml overrides the manifest's refusal and clears
        /// this package's reason, and only without approval does the manifest decide. Uploads
        /// always get false. Each call logs its outcome, so repeated reads repeat the log lines.
        /// </summary>
        public bool ShouldDownload
        {
            get
            {
                if (this.Download == false)
                {
                    return false;
                }
                if (this.DownloadApproved)
                {
                    // Clears the package-level reason; the getter still reports the manifest's
                    // reason if it has one.
                    this.ReasonNotToDownload = String.Empty;
                    this.LogEvent("download has been user approved.");
                    return true;
                }

                if (this.Manifest.ShouldDownload == false)
                {
                    this.LogEvent("Manifest reason not to download: " + this.Manifest.ReasonNotToDownload);
                    return false;
                }
                return true;
            }
        }
        private bool SanityCheck()
        {
            bool bIsSane = true;
            String strAlerts = String.Empty;
            foreach (TelmeToUser Recipient in this.Recipients)
            {
                if(String.IsNullOrEmpty(Recipient.EmailAddress))
                {
                    strAlerts += "\r\nBlank email for recipient";
                }
                
            }
            if (String.IsNullOrEmpty(this.Subject))
            {
                strAlerts += "\r\nBlank subject";
            }
            if (String.IsNullOrEmpty(this.OwnerEmail) || String.IsNullOrEmpty(this.OwnerEmail))
            {
                strAlerts += "\r\nOwnerEmail blank or invalid ";
            }
            return bIsSane;
        }
        /// <summary>
        /// Returns at once if a run is active, the package was removed, or it is waiting for a
        /// slot. Synchronizing is set on the calling thread before the worker starts, so an
        /// immediate second call sees it and returns.
        /// </summary>
        public void Synchronize()
        {
            this.SanityCheck();
            if (this.Synchronizing || this.Removed || this.Queued)
            {
                return;
            }
            this.Synchronizing = true;
            this.LogEvent("Synchronizing");
            
            this.m_SynchronizeThread = new System.Threading.Thread(this.BeginSync);
            // A background thread does not keep the process alive on exit.
            this.m_SynchronizeThread.IsBackground = true;
            this.m_SynchronizeThread.Priority = System.Threading.ThreadPriority.Normal;
            this.m_SynchronizeThread.Start();
        }
        /// <summary>
        /// Asks each file to stop and cancels the extractors, then polls Stopped every 100 ms for
        /// at most 11 sleeps, about 1.1 seconds. It then hands off to the terminate timer, which
        /// aborts the sync thread if it is still running.
        /// </summary>
        public void Stop()
        {
            foreach (SSFile file in this.Files)
            {
                file.Stop();
            }

            if (this.Extractors != null)
            {
                foreach (SSYoutubeExtractor Extractor in this.Extractors)
                {
                    Extractor.Cancel();
                }
            }

            
            int nCount = 0;
            while (this.Stopped == false)
            {
                // nCount starts at 0 and the loop breaks once its pre-increment value exceeds 10,
                // which is on the twelfth check, after 11 sleeps.
                if (nCount++ > 10)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
                if (this.Extractors != null)
                {
                    foreach (SSYoutubeExtractor Extractor in this.Extractors)
                    {
                        if (Extractor.DownloadCancelComplete)
                        {
                            break;
                        }
                    }
                }
            }
           StartTerminateThreadTimer();
        }

        /// <summary>
        /// A DispatcherTimer ticks every second on the dispatcher of the thread that created it.
        /// While the sync thread is alive, each tick bumps the counter, and once the pre-increment
        /// value exceeds 5 (the seventh live tick) the thread is aborted, again on each later live
        /// tick. When the thread is gone, the counter resets, the timer stops and the reference is
        /// dropped.
        /// </summary>
        private void StartTerminateThreadTimer()
        {
            this.TerminateThreadTimer = new System.Windows.Threading.DispatcherTimer();
            this.TerminateThreadTimer.Interval = new TimeSpan(0, 0, 1);
            this.TerminateThreadTimer.Tick += delegate(object sender, EventArgs e)
            {
                if (this.Extractors != null)
                {
                    foreach (SSYoutubeExtractor Extractor in this.Extractors)
                    {
                        if (Extractor.DownloadCancelComplete)
                        {
                            break;
                        }
                    }
                }

                if ((this.m_SynchronizeThread != null) && (this.m_SynchronizeThread.IsAlive))
                {
                    if (this.nTerminateThreadTimerTicks++ > 5)
                    {
                        this.m_SynchronizeThread.Abort();
                    }
                }
                else
                {
                    this.nTerminateThreadTimerTicks = 0;
                    this.TerminateThreadTimer.Stop();
                    if (this.m_SynchronizeThread != null)
                    {
                        this.m_SynchronizeThread.Abort();
                    }
                    this.m_SynchronizeThread = null;
                }
            };
            this.TerminateThreadTimer.Start();
        } 
        private void WriteOutThreadFile()
        {
            XmlDocument thread = new XmlDocument();
       
            return;
        }
        /// <summary>
        /// Ensures the root+ID download folder exists and builds a detached packagelistitem element
        /// in a new document, holding the ID, subject, thumbnail URL, owner name and email, and
        /// SourcePath. The element is returned, not saved.
        /// </summary>
        public static XmlNode CreateDownloadPackageNode(SSPackageListItem PackageListItem, string strDownloadDestinationRoot, String strDownloadSourceRoot, SSManifest.LogEventHandler LogEvent)
        {
            if (!Directory.Exists(strDownloadDestinationRoot + PackageListItem.ID))
            {
                Directory.CreateDirectory(strDownloadDestinationRoot + PackageListItem.ID);
            }
            // 1. write out the package info that is known at this time
            XmlDocument doc = new XmlDocument();

            XmlNode PackageXMLNode = doc.CreateElement("packagelistitem");

            XmlNode ID = doc.CreateElement("ID");
            ID.InnerXml = PackageListItem.ID;
            // Each InsertAfter targets the current first child. A null reference inserts at the
            // start, so the first element goes first, and each later one lands right after it.
            // Later elements therefore appear in reverse order after ID, e.g. ID, Subject,
            // ThumbnailURL are stored as ID, ThumbnailURL, Subject.
            PackageXMLNode.InsertAfter(ID, PackageXMLNode.FirstChild);

            XmlNode Subject = doc.CreateElement("Subject");
            // HTML-encoded and set as InnerXml, so markup characters in the subject are stored as
            // text rather than parsed as elements.
            Subject.InnerXml = System.Web.HttpUtility.HtmlEncode(PackageListItem.Subject);
            PackageXMLNode.InsertAfter(Subject, PackageXMLNode.FirstChild);

            XmlNode ThumbnailURL = doc.CreateElement("ThumbnailURL");
            ThumbnailURL.InnerText = PackageListItem.ThumbnailURL;
            PackageXMLNode.InsertAfter(ThumbnailURL, PackageXMLNode.FirstChild);

            //insert our own name and email into package.. we need it when we write out received package XML
            XmlNode OwnerName = doc.CreateElement("OwnerName");
            OwnerName.InnerText = PackageListItem.OwnerName;
            PackageXMLNode.InsertAfter(OwnerName, PackageXMLNode.FirstChild);


            XmlNode OwnerEmail = doc.CreateElement("OwnerEmail");
            OwnerEmail.InnerText = PackageListItem.OwnerEmail;
            PackageXMLNode.InsertAfter(OwnerEmail, PackageXMLNode.FirstChild);

            // Source root + OwnerID + "/playlists/" + ID, e.g. "src/o1/playlists/p9";
            // DownloadSourcePath later adds the trailing slash.
            String strSource = strDownloadSourceRoot + PackageListItem.OwnerID + "/playlists/" + PackageListItem.ID;

            XmlNode SourcePath = doc.CreateElement("SourcePath");
            SourcePath.InnerText = strSource;
            PackageXMLNode.InsertAfter(SourcePath, PackageXMLNode.FirstChild);

            return PackageXMLNode;
        }
        /// <summary>
        /// Same layout built from a server package; here the subject is set with InnerText instead
        /// of being encoded into InnerXml.
        /// </summary>
        public static XmlNode CreateDownloadPackageNode(TelmeToPackage Package, string strDownloadDestinationRoot, String strDownloadSourceRoot, SSManifest.LogEventHandler LogEvent)
        {
            if (!Directory.Exists(strDownloadDestinationRoot + Package.ID))
            {
                Directory.CreateDirectory(strDownloadDestinationRoot + Package.ID);
            }
            // 1. write out the package info that is known at this time
            XmlDocument doc = new XmlDocument();

            XmlNode PackageXMLNode = doc.CreateElement("packagelistitem");

            XmlNode ID = doc.CreateElement("ID");
            ID.InnerXml = Package.ID;
            PackageXMLNode.InsertAfter(ID, PackageXMLNode.FirstChild);

            String strSource = strDownloadSourceRoot + Package.OwnerID + "/playlists/" + Package.ID;

            XmlNode SourcePath = doc.CreateElement("SourcePath");
            SourcePath.InnerText = strSource;
            PackageXMLNode.InsertAfter(SourcePath, PackageXMLNode.FirstChild);

            XmlNode Subject = doc.CreateElement("Subject");
            Subject.InnerText = Package.Subject;
            PackageXMLNode.InsertAfter(Subject, PackageXMLNode.FirstChild);

            XmlNode ThumbnailURL = doc.CreateElement("ThumbnailURL");
            ThumbnailURL.InnerText = Package.ThumbnailURL;
            PackageXMLNode.InsertAfter(ThumbnailURL, PackageXMLNode.FirstChild);

            //insert our own name and email into package.. we need it when we write out received package XML
            XmlNode OwnerName = doc.CreateElement("OwnerName");
            OwnerName.InnerText = Package.OwnerName;
            PackageXMLNode.InsertAfter(OwnerName, PackageXMLNode.FirstChild);


            XmlNode OwnerEmail = doc.CreateElement("OwnerEmail");
            OwnerEmail.InnerText = Package.OwnerEmail;
            PackageXMLNode.InsertAfter(OwnerEmail, PackageXMLNode.FirstChild);

            return PackageXMLNode;
        }


        /// <summary>
        /// Describes a local package folder for upload. It throws if strSourceRoot + playlist ID
        /// does not exist. It then writes the ID (the folder name), Folder "owner/playlists/id",
        /// SourcePath and the playlist's flags, followed by one File element per eligible file. The
        /// result is saved as package.xml in that folder, and the path is returned. Skipped:
        /// draft.xml, package.xml, .log files and hidden files.
        /// </summary>
        public static String CreateUploadPackageXML(SSPlayList Playlist, String strSourceRoot, SSManifest.LogEventHandler LogEvent)
        {
            // get the filelist into the SSPackages document so that we can make the upload thread easily

            String strPackageDir = strSourceRoot + Playlist.ID;
            if (!Directory.Exists(strPackageDir))
            {
                throw new Exception("LocalStoragePath doesn't exist");
            }
            XmlDocument doc = new XmlDocument();

            XmlNode PackageXMLNode = doc.CreateElement("packagelistitem");

            XmlNode nodeID = doc.CreateElement("ID");
            DirectoryInfo di = new DirectoryInfo(strPackageDir);
            // Given derived package name is encoded within xml the following encoding is needed.
            nodeID.InnerXml = System.Web.HttpUtility.HtmlEncode(di.Name);
            PackageXMLNode.InsertAfter(nodeID, PackageXMLNode.FirstChild);

            // Becomes the Folder that SetupCredentials appends to the bucket URL.
            String strFolder = Playlist.OwnerID + "/playlists/" + Playlist.ID;

            XmlNode Folder = doc.CreateElement("Folder");
            Folder.InnerText = strFolder;
            PackageXMLNode.InsertAfter(Folder, PackageXMLNode.FirstChild);

            XmlNode SourcePath = doc.CreateElement("SourcePath");
            SourcePath.InnerText = strPackageDir;
            PackageXMLNode.InsertAfter(SourcePath, PackageXMLNode.FirstChild);

            XmlNode NeedsZencoding = doc.CreateElement("NeedsZencoding");
            NeedsZencoding.InnerXml = System.Web.HttpUtility.HtmlEncode(Playlist.NeedsZencoding);
            PackageXMLNode.InsertAfter(NeedsZencoding, PackageXMLNode.FirstChild);
            XmlNode CanBeViewedWithSilverlight = doc.CreateElement("CanBeViewedWithSilverlight");
            CanBeViewedWithSilverlight.InnerXml = System.Web.HttpUtility.HtmlEncode(Playlist.CanBeViewedWithSilverlight);
            PackageXMLNode.InsertAfter(CanBeViewedWithSilverlight, PackageXMLNode.FirstChild);


            #region "Write out files"

            DirectoryInfo DownloadDir = new DirectoryInfo(strPackageDir);

            int nFiles = 0;
            foreach (FileInfo fi in DownloadDir.GetFiles())
            {
                if (fi.Name == "draft.xml")
                {
                    continue;
                }

                if (fi.Name == "package.xml")
                {
                    continue;
                }

                if (fi.Extension == ".log")
                {
                    continue;
                }

                // Hidden files are left out of the upload list.
                if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    continue;
                }

                XmlNode fileNode = doc.CreateElement("File");

                // Files whose names start with "reference" are XML descriptions of external links:
                // their Name, URL, FileSize and CheckSum are copied rather than computed from the
                // file itself.
                if (fi.Name.StartsWith("reference")) // external link
                {
                    SSNode Reference = new SSNode(fi.FullName);

                    XmlNode Name = doc.CreateElement("Name");
                    Name.InnerXml = Reference.GetElementValue("Name");
                    fileNode.InsertAfter(Name, fileNode.FirstChild);

                    XmlNode URL = doc.CreateElement("URL");
                    String strURL = Reference.GetElementValue("URL");
                    URL.InnerText = strURL;
                    fileNode.InsertAfter(URL, fileNode.FirstChild);



                    // Align with Youtube extractor
                    XmlNode FileSize = doc.CreateElement("FileSize");
                    FileSize.InnerXml = Reference.GetElementValue("FileSize");
                    // Inserting after LastChild appends, so FileSize and CheckSum follow the
                    // elements inserted before them.
                    fileNode.InsertAfter(FileSize, fileNode.LastChild);

                    XmlNode CheckSum = doc.CreateElement("CheckSum");
                    CheckSum.InnerXml = Reference.GetElementValue("CheckSum");
                    fileNode.InsertAfter(CheckSum, fileNode.LastChild);

                    LogEvent("Adding reference to  " + Reference.GetElementValue("URL"));

                } // external link
                else
                {
                    XmlNode Name = doc.CreateElement("Name");
                    Name.InnerXml = System.Web.HttpUtility.HtmlEncode(fi.Name);
                    fileNode.InsertAfter(Name, fileNode.FirstChild);
                    // define the CRC checksum element of the file element
                    LogEvent("Adding " + fi.Name + "...calcuating checksum");
                    XmlNode Checksum = doc.CreateElement("Checksum");
   
                    // The checksum comes from SSFile.GetFileCheckSum, and is logged after it is
                    // computed.
                    String strCRC = SSFile.GetFileCheckSum(fi.FullName);
                    Checksum.InnerXml = System.Web.HttpUtility.HtmlEncode(strCRC);
                    fileNode.InsertAfter(Checksum, fileNode.FirstChild);
                    LogEvent("Checksum " + strCRC);

                    XmlNode Tag = doc.CreateElement("Tag");
                    Tag.InnerXml = System.Web.HttpUtility.HtmlEncode(Playlist.Tag);
                    fileNode.InsertAfter(Tag, fileNode.FirstChild);

                   
                    XmlNode Description = doc.CreateElement("Description");
                    // Description starts as placeholder text naming the file.
                    Description.InnerXml = System.Web.HttpUtility.HtmlEncode("(Insert Description of " + fi.Name + ")");
                    fileNode.InsertAfter(Description, fileNode.FirstChild);

                    XmlNode FileSize = doc.CreateElement("FileSize");
                    FileSize.InnerXml = System.Web.HttpUtility.HtmlEncode(SSFile.GetFileSize(fi.FullName).ToString());
                    fileNode.InsertAfter(FileSize, fileNode.LastChild);
                }

                // Appends each File element after everything already in the package element, so
                // files keep the directory listing's order.
                PackageXMLNode.InsertAfter(fileNode, PackageXMLNode.LastChild);
                nFiles++;
                LogEvent(nFiles + " processed in " + strPackageDir);
            }
            #endregion

            doc.InsertBefore(PackageXMLNode, doc.FirstChild);
            String strPackageSourceXML = strPackageDir + "\\package.xml";
            // Written with XmlWriter.Create, replacing any earlier package.xml; the writer is
            // flushed and closed before the path is returned.
            XmlWriter writer = XmlWriter.Create(strPackageSourceXML);
            doc.WriteTo(writer);
            writer.Flush();
            writer.Close();
            return strPackageSourceXML;

        }

        /// <summary>
        /// Each child of the given node becomes a user built from its ID, Name and EmailAddress
        /// elements. On any exception the message goes to strError and null is returned, so callers
        /// have to check for null.
        /// </summary>
        public static List<TelmeToUser> LoadRecipients(XmlNode RecipientsNode, ref string strError)
        {
            try
            {
                List<TelmeToUser> Recipients = new List<TelmeToUser>();
                int nCount = RecipientsNode.ChildNodes.Count;
                for (int i = 0; i < nCount; i++)
                {
                    TelmeToUser Contact = new TelmeToUser();
                    SSNode RecipientNode = new SSNode(RecipientsNode.ChildNodes[i]);
                    Contact.ID = RecipientNode.GetElementValue("ID");
                    Contact.Name = RecipientNode.GetElementValue("Name");
                    Contact.EmailAddress = RecipientNode.GetElementValue("EmailAddress");
                    Recipients.Add(Contact);
                }
                return Recipients;
            }
            catch (Exception e)
            {
                strError = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Channel values are the text of each child of Channels; a missing element leaves an empty
        /// list rather than null.
        /// </summary>
        private void LoadChannels()
        {
            try
            {
                this.Channels = new List<string>();
                this.m_ChannelsNode = this.GetElementNode("Channels");
                if (m_ChannelsNode == null)
                {
                    return;
                }
                if (m_ChannelsNode.ChildNodes == null)
                {
                    return;
                }
                int nCount = m_ChannelsNode.ChildNodes.Count;
                for (int i = 0; i < nCount; i++)
                {

                    string strChannel = m_ChannelsNode.ChildNodes[i].InnerText;
                    Channels.Add(strChannel);
                }

            }
            catch (Exception e)
            {
                this.Manifest.LogException(e, "LoadChannels");
                this.LogEvent("LoadChannels: " + e.Message);
            }
        }
        /// <summary>
        /// Option names are the element names of the children, not their text, e.g.
        /// &lt;ShareOptions&gt;&lt;email/&gt;&lt;/ShareOptions&gt; yields "email"; a missing
        /// element leaves an empty list.
        /// </summary>
        private void LoadShareOptions()
        {
            try
            {
                this.ShareOptions = new List<string>();
                this.m_ShareOptionsNode = this.GetElementNode("ShareOptions");
                if (m_ShareOptionsNode == null)
                {
                    return;
                }
                if (m_ShareOptionsNode.ChildNodes == null)
                {
                    return;
                }
                int nCount = m_ShareOptionsNode.ChildNodes.Count;
                for (int i = 0; i < nCount; i++)
                {

                    string strChannel = m_ShareOptionsNode.ChildNodes[i].Name;
                    ShareOptions.Add(strChannel);
                }
                bool bNothingLeft = IsSharePostingDone;

            }
            catch (Exception e)
            {
                this.Manifest.LogException(e, "LoadShareOptions");
                this.LogEvent("LoadShareOptions: " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds Recipients from the current node; NewPackageCompleted calls it again so the
        /// list sent to the server matches the XML.
        /// </summary>
        private void LoadRecipients()
        {
            try
            {
                this.Recipients = new List<TelmeToUser>();
                this.m_RecipientsNode = this.GetElementNode("Recipients");
                if (m_RecipientsNode == null)
                {
                    return;
                }
                if (m_RecipientsNode.ChildNodes == null)
                {
                    return;
                }
                int nCount = m_RecipientsNode.ChildNodes.Count;
                for (int i = 0; i < nCount; i++)
                {
                    TelmeToUser Recipient = new TelmeToUser();
                    SSNode RecipientNode = new SSNode(m_RecipientsNode.ChildNodes[i]);
                    Recipient.ID = RecipientNode.GetElementValue("ID");
                    Recipient.Name = RecipientNode.GetElementValue("Name");
                    Recipient.EmailAddress = RecipientNode.GetElementValue("EmailAddress");
                    Recipients.Add(Recipient);
                }

            }
            catch (Exception e)
            {
                this.Manifest.LogException(e, "LoadRecipients");
                this.LogEvent("LoadRecipients:" + e.Message);
            }
        }


        /// <summary>
        /// Adds the channel to the list and to the XML. It creates the Channels element if this
        /// package has none, inserts the new Channel after the container's first child, then
        /// inserts the container after the package node's first child. InsertAfter moves a node
        /// that is already in the tree, so the container is not duplicated.
        /// </summary>
        public void AddChannel(XmlNode PackageNode, string strChannel)
        {
            if (this.Channels == null)
            {
                Channels = new List<String>();
            }
            Channels.Add(strChannel);
            if (m_ChannelsNode == null)
            {
                m_ChannelsNode = PackageNode.OwnerDocument.CreateElement("Channels");
            }
            XmlNode ChannelNode = PackageNode.OwnerDocument.CreateElement("Channel");
            ChannelNode.InnerText = strChannel;
            m_ChannelsNode.InsertAfter(ChannelNode, m_ChannelsNode.FirstChild);

            PackageNode.InsertAfter(m_ChannelsNode, PackageNode.FirstChild);


        }
        /// <summary>
        /// The option string becomes an element name, so it must be a valid XML name or
        /// CreateElement throws; placement follows the same rule as AddChannel.
        /// </summary>
        public void AddShareOption(XmlNode PackageNode, string strOption)
        {
            if (this.ShareOptions == null)
            {
                ShareOptions = new List<String>();
            }
            ShareOptions.Add(strOption);
            if (m_ShareOptionsNode == null)
            {
                m_ShareOptionsNode = PackageNode.OwnerDocument.CreateElement("ShareOptions");
            }
            XmlNode ShareOption = PackageNode.OwnerDocument.CreateElement(strOption);
            m_ShareOptionsNode.InsertAfter(ShareOption, m_ShareOptionsNode.FirstChild);
            PackageNode.InsertAfter(m_ShareOptionsNode, PackageNode.FirstChild);


        }

        /// <summary>
        /// Same pattern as AddChannel, with the Recipient element built by CreateRecipientsNode in
        /// the package node's document.
        /// </summary>
        public void AddRecipient(XmlNode PackageNode, TelmeToUser Recipient)
        {
            if (this.Recipients == null)
            {
                Recipients = new List<TelmeToUser>();
            }
            Recipients.Add(Recipient);
            if (m_RecipientsNode == null)
            {
                m_RecipientsNode = PackageNode.OwnerDocument.CreateElement("Recipients");
            }
            XmlNode RecipientNode = CreateRecipientsNode(ref this.m_RecipientsNode, Recipient);
            m_RecipientsNode.InsertAfter(RecipientNode, m_RecipientsNode.FirstChild);

            PackageNode.InsertAfter(m_RecipientsNode, PackageNode.FirstChild);
        }
        /// <summary>
        /// Builds a Recipient element in the container's document and omits null fields. Inserting
        /// after the first child gives the order ID, EmailAddress, Name when all three are present.
        /// The ref parameter is never reassigned here.
        /// </summary>
        public static XmlNode CreateRecipientsNode(ref XmlNode RecipientsNode, TelmeToUser Recipient)
        {
            XmlNode RecipientNode = RecipientsNode.OwnerDocument.CreateElement("Recipient");
            if (Recipient.ID != null)
            {
                XmlNode node = RecipientsNode.OwnerDocument.CreateElement("ID");
                node.InnerXml = System.Web.HttpUtility.HtmlEncode(Recipient.ID);
                RecipientNode.InsertAfter(node, RecipientNode.FirstChild);
            }
            if (Recipient.Name != null)
            {
                XmlNode node = RecipientsNode.OwnerDocument.CreateElement("Name");
                node.InnerXml = System.Web.HttpUtility.HtmlEncode(Recipient.Name);
                RecipientNode.InsertAfter(node, RecipientNode.FirstChild);
            }
            if (Recipient.EmailAddress != null)
            {
                XmlNode node = RecipientsNode.OwnerDocument.CreateElement("EmailAddress");
                node.InnerXml = System.Web.HttpUtility.HtmlEncode(Recipient.EmailAddress);
                RecipientNode.InsertAfter(node, RecipientNode.FirstChild);
            }
            return RecipientNode;
        }

        /// <summary>
        /// Accepts a name only if it is not made of dots and spaces alone and contains no character
        /// that is invalid in file names, which includes the path separators. Examples: "p9"
        /// passes, ".." and "a\b" fail. Null or empty returns true.
        /// </summary>
        private static bool IsSinglePathSegment(string strName)
        {
            if (String.IsNullOrEmpty(strName))
            {
                return true;
            }
            return strName.Trim('.', ' ').Length > 0 && strName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Rejects a package ID that is not a single path segment and ensures the package folder
        /// exists. It then writes recipients.xml there, plus contact.xml under contacts\ID for each
        /// recipient whose ID passes the same check. Returns false when the server package has no
        /// recipient array.
        /// </summary>
        public static bool WriteOutRecipientsXML(TelmeToPackage Package, string strDownloadDestinationRoot, String strContactsDirectory)
        {
            if (!IsSinglePathSegment(Package.ID))
            {
                return false;
            }
            if (!Directory.Exists(strDownloadDestinationRoot + Package.ID))
            {
                Directory.CreateDirectory(strDownloadDestinationRoot + Package.ID);
            }
            // 2. write out recipients
            // RECIPIENTS 
            if (Package.Recipients != null)
            {
                XmlDocument doc = new XmlDocument();

                XmlNode RecipientsNode = doc.CreateElement("Recipients");
                foreach (TelmeToUser Recipient in Package.Recipients)
                {

                    XmlNode RecipientNode = CreateRecipientsNode(ref RecipientsNode, Recipient);
                    // Same first-child insertion, so recipients after the first appear in reverse
                    // order: r1, r2, r3 become r1, r3, r2.
                    RecipientsNode.InsertAfter(RecipientNode, RecipientsNode.FirstChild);

                    if (!String.IsNullOrEmpty(Recipient.ID) && IsSinglePathSegment(Recipient.ID))
                    {
                        String strContact = strContactsDirectory + "\\" + Recipient.ID;
                        if (!Directory.Exists(strContact))
                        {
                            Directory.CreateDirectory(strContact);
                        }
                        XmlWriter contactwriter = XmlWriter.Create(strContact + "\\contact.xml");
                        RecipientNode.WriteTo(contactwriter);
                        contactwriter.Close();
                    }
                }
                // Written after the loop, so the file holds every recipient, including those whose
                // contact file was skipped.
                XmlWriter recipientswriter = XmlWriter.Create(strDownloadDestinationRoot + Package.ID + "\\recipients.xml");
                RecipientsNode.WriteTo(recipientswriter);
                recipientswriter.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Letters in strFlags set the flags, case-sensitively: "V" for viewed and "A" for
        /// archived. Both flags are assigned every time, so a missing letter clears its flag, e.g.
        /// "V" sets viewed and clears archived. Returns false only when the folder is missing.
        /// </summary>
        public static bool UpdateFlags(string strDirectory, string strFlags)
        {
            if (!Directory.Exists(strDirectory))
            {
                return false;
            }
            bool bViewed = strFlags.Contains("V");
            bool bArchived = strFlags.Contains("A");

            SSPackageListItemFlags flags = new SSPackageListItemFlags(strDirectory);
            flags.Viewed = bViewed; // so there will only be one viewed record
            flags.Archived = bArchived; // so there will only be one viewed record			
            return true;
        }
        /// <summary>
        /// Sets Viewed to true only when the current user's ID appears in ViewerIDs and never
        /// clears it. The folder comes from PackageDirInfo or, when that is null, from the
        /// manifest's root plus the ID. Returns false when the list item has no server package.
        /// </summary>
        public static bool SyncFlags(SSManifest manifest, SSPackageListItem packagelistitem)
        {
            // for now lets just set the viewed record since nothing else requires syncing
            string strSourcePath;
            if (packagelistitem.PackageDirInfo == null)
            {
                strSourcePath = manifest.DownloadDestinationRoot + packagelistitem.ID;
            }
            else
            {
                strSourcePath = packagelistitem.PackageDirInfo.FullName;
            }
            SSPackageListItemFlags flags = new SSPackageListItemFlags(strSourcePath);

            if (packagelistitem.Package == null)
            {
                return false;
            }
            if (packagelistitem.Package.ViewerIDs != null)
            {
                foreach (String id in packagelistitem.Package.ViewerIDs)
                {
                    if (manifest.CurrentUserID == id)
                    {
                        flags.Viewed = true;
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Writes the thread packages of the given package to thread.xml
        /// in the package's download directory.
        /// </summary>
        public static bool WriteOutThreadXML(TelmeToPackage Package, string strDownloadDestinationRoot)
        {
            // Same single-segment guard as WriteOutRecipientsXML; the method returns false when
            // the server sent no thread packages.
            if (!IsSinglePathSegment(Package.ID))
            {
                return false;
            }
            if (!Directory.Exists(strDownloadDestinationRoot + Package.ID))
            {
                Directory.CreateDirectory(strDownloadDestinationRoot + Package.ID);
            }

            String strThreadID = Package.ThreadID;
            if (Package.ThreadPackages != null)
            {
                XmlDocument doc = new XmlDocument();

                XmlNode ThreadPackagesNode = doc.CreateElement("ThreadPackages");
                foreach (TelmeToPackage ThreadPackage in Package.ThreadPackages)
                {
                    XmlNode ThreadPackageNode = doc.CreateElement("ThreadPackage");

                    XmlNode IDNode = doc.CreateElement("ID");
                    IDNode.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.ID);
                    ThreadPackageNode.InsertAfter(IDNode, ThreadPackageNode.FirstChild);

                    XmlNode OwnerName = doc.CreateElement("OwnerName");
                    OwnerName.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.OwnerName);
                    ThreadPackageNode.InsertAfter(OwnerName, ThreadPackageNode.FirstChild);

                    XmlNode OwnerEmail = doc.CreateElement("OwnerEmail");
                    OwnerEmail.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.OwnerEmail);
                    ThreadPackageNode.InsertAfter(OwnerEmail, ThreadPackageNode.FirstChild);

                    XmlNode Owner = doc.CreateElement("Owner");
                    // The text is encoded again here, so the saved element's text keeps the
                    // literal sequences &lt; and &gt; around the email.
                    Owner.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.OwnerName + "&lt;" + ThreadPackage.OwnerEmail + "&gt;");
                    ThreadPackageNode.InsertAfter(Owner, ThreadPackageNode.FirstChild);

                    XmlNode TagNode = doc.CreateElement("Tag");
                    TagNode.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.Tag);
                    ThreadPackageNode.InsertAfter(TagNode, ThreadPackageNode.FirstChild);

                    XmlNode node = doc.CreateElement("DateCreated");
                    node.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.DateCreated.ToString());
                    ThreadPackageNode.InsertAfter(node, ThreadPackageNode.FirstChild);

                    XmlNode SubjectNode = doc.CreateElement("Subject");
                    SubjectNode.InnerXml = System.Web.HttpUtility.HtmlEncode(ThreadPackage.Subject);
                    ThreadPackageNode.InsertAfter(SubjectNode, ThreadPackageNode.FirstChild);

                    // Same first-child insertion as recipients, so thread packages after the first
                    // appear in reverse order.
                    ThreadPackagesNode.InsertAfter(ThreadPackageNode, ThreadPackagesNode.FirstChild);

                }
                XmlWriter writer = XmlWriter.Create(strDownloadDestinationRoot + Package.ID + "\\thread.xml");
                ThreadPackagesNode.WriteTo(writer);
                writer.Close();

                return true;
            }
            return false;
        }

        public float PercentComplete
        {
            get
            {
                return this._PercentComplete;
            }
            set
            {
                this._PercentComplete = value;
            }
        }
        private float _PercentComplete = 0;
        private DateTime LastPercentageChangeTime;
        /// <summary>
        /// Computes bytes done over total file size, using downloaded bytes for downloads and
        /// uploaded bytes otherwise. It publishes the value only when it rose by more than 0.01 or
        /// fell. Example: sizes 100, 200 and 700 with 500 bytes done give 0.5, so a stored 0.48
        /// changes by 0.02 and fires PercentChanged, while a stored 0.495 does not. An empty
        /// package uses total 1 and yields 0.
        /// </summary>
        private void UpdateStatus()
        {
            double total = 0;
            double downloadedTotal = 0;
            if (this.Files.Count > 0)
            {
                foreach (SSFile file in this.Files)
                {
                    total += file.FileSize;
                    if (this.Download)
                    {
                        downloadedTotal += file.BytesDownloaded;
                    }
                    else
                    {
                        downloadedTotal += file.TotalBytesUploaded;
                    }
                }
            }
            else
            {
                total = 1;
                downloadedTotal = 0;
            }
            float fPercent = this.PercentComplete;
           
            float fPercentCalc = (float)downloadedTotal / (float)total;
            float f = fPercentCalc - fPercent;
            // Any decrease is published at once, e.g. after a restart resets a file's progress,
            // while small increases are held back.
            if ((f > .01) || (f < 0))
            {
                if (f != 1)
                {
                    this.PercentComplete = fPercentCalc;
                    this.LastPercentageChangeTime = DateTime.Now;

                    if (this.PercentChanged != null)
                    {
                        this.PercentChanged(this.PercentComplete);
                    }
                }
            }
        }
        /// <summary>
        /// Forwards the file's status to the manifest first, then recomputes this package's
        /// percentage.
        /// </summary>
        public void UpdateFileStatus(SSFile file)
        {
            this.Manifest.UpdateFileStatus(file);
            this.UpdateStatus();
        }

        /// <summary>
        /// Recursively copies Src into Dst, creating Dst and adding a trailing separator if
        /// missing, overwriting existing files, and skipping .scc files. Errors are not thrown: the
        /// returned message starts with "UpdatePackage failed:" instead of reporting completion, so
        /// callers have to inspect the text.
        /// </summary>
        public static string CopyDirectory(String Src, String Dst)
        {
            try
            {
                if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                    Dst += Path.DirectorySeparatorChar;
                if (!Directory.Exists(Dst))
                    Directory.CreateDirectory(Dst);
                // Lists both files and subfolders; subfolders are recursed into with the same
                // rules.
                String[] Files = Directory.GetFileSystemEntries(Src);
                foreach (String Element in Files)
                {
                    // Sub directories
                    if (Directory.Exists(Element))
                        CopyDirectory(Element, Dst + Path.GetFileName(Element));
                    else
                    { // Files in directory
                        FileInfo finfo = new FileInfo(Element);
                        if (finfo.Extension != ".scc")
                        {
                            File.Copy(Element, Dst + Path.GetFileName(Element), true);
                        }
                    }
                }
                DirectoryInfo dinfo = new DirectoryInfo(Dst);
                return "UpdatePackage to " + dinfo.Name + " complete.";
            }
            catch (Exception e)
            {
                return "UpdatePackage failed:" + e.Message;
            }

        }
    }
}
