/*
 * Tracks the packages synchronising in one direction, plus the files that belong to them, in two
 * lists guarded by one lock; readers get copies through Packages. AddInboundPackage builds a
 * download package against this manifest. FirePackageAddedEvent stores a package, replacing any
 * with the same ID, and subscribes to its completion. On completion the manifest raises
 * PackageSyncComplete and then RemovePackage, which drops the package's files, marks it Removed
 * and raises PackageRemoved. Static helpers create a service client, pump the current thread's
 * dispatcher and keep the machine awake during transfers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;

namespace TelmeTo
{
    /// <summary>
    /// The set of packages synchronised in one direction: inbound packages are downloaded into
    /// DownloadDestinationRoot from DownloadSourceRoot, outbound ones uploaded from UploadSourceRoot.
    /// A package registers itself when it is built; once its sync completes it is removed again.
    /// </summary>
    public class SSManifest
    {
        public delegate void LogEventHandler(string strEvent);
        public delegate void PackageAddedEventHandler(SSPackage package);
        public delegate void PackageSyncCompleteEventHandler(SSPackage package);

        public enum SyncDirections { Upload, Download }

        public event LogEventHandler FireLogEvent;
        public event PackageAddedEventHandler PackageAdded;
        /// <summary>
        /// Shares PackageAddedEventHandler's signature; RemovePackage raises it once for each
        /// removed package, after releasing the lock.
        /// </summary>
        public event PackageAddedEventHandler PackageRemoved;
        public event PackageSyncCompleteEventHandler PackageSyncComplete;

        /// <summary>The web service address every client is created with (setting TelmeToServiceAddress).</summary>
        public static string ServiceAddress = Properties.Settings.Default.TelmeToServiceAddress;

        /// <summary>
        /// Guards both m_Packages and m_Files; every event is raised outside it, so handlers never
        /// run while it is held.
        /// </summary>
        private readonly object lockobject = new object();
        /// <summary>
        /// FirePackageAddedEvent removes any package with the same ID before adding, so each ID
        /// appears at most once.
        /// </summary>
        private readonly List<SSPackage> m_Packages = new List<SSPackage>();
        /// <summary>
        /// Filled by AddFileToList and UpdateManifestList; RemovePackage drops every file whose
        /// Package is one of the removed packages.
        /// </summary>
        private readonly List<SSFile> m_Files = new List<SSFile>();

        /// <summary>
        /// The direction decides which root strLocalRoot fills; the other root stays null. A null
        /// strLocalRoot throws at EndsWith.
        /// </summary>
        public SSManifest(SyncDirections direction, string strLocalRoot, string strDownloadSourceRoot, LogEventHandler logevent)
        {
            this.SyncDirection = direction;
            // A trailing backslash is added so paths can be appended directly, e.g. "C:\Data"
            // becomes "C:\Data\".
            if (!strLocalRoot.EndsWith("\\")) strLocalRoot += "\\";
            if (direction == SyncDirections.Upload) this.UploadSourceRoot = strLocalRoot;
            else this.DownloadDestinationRoot = strLocalRoot;
            // With no source root given, the bucket root URL built for "telmeto" is used.
            this.DownloadSourceRoot = strDownloadSourceRoot ?? S3.S3URL.GetBucketRootURL("telmeto");
            this.FireLogEvent += logevent;
            this.DownloadMediaFiles = true;
            // Defaults: media files are downloaded, and the limit on actively synchronising
            // packages is 2.
            this.MaxPackagesActivelySynchronizing = 2;
        }

        public SyncDirections SyncDirection { get; private set; }
        public string DownloadDestinationRoot { get; private set; }
        public string UploadSourceRoot { get; private set; }
        public string DownloadSourceRoot { get; set; }
        public string CurrentUserID { get; set; }
        public string CurrentUserEmail { get; set; }
        public string CurrentUserName { get; set; }
        public string InstallationID { get; set; }
        public SSPackageList PackageList { get; set; }
        public bool DownloadMediaFiles { get; set; }
        public int MaxPackagesActivelySynchronizing { get; set; }

        /// <summary>Set to hold back downloads (e.g. a metered connection); empty lets them run.</summary>
        public string ReasonNotToDownload { get; set; }

        public bool ShouldDownload
        {
            // True for both null and "", so clearing the reason with either value lets downloads
            // run.
            get { return String.IsNullOrEmpty(this.ReasonNotToDownload); }
        }

        public List<SSPackage> Packages
        {
            // Returns a copy made under the lock, so callers can iterate it while other threads
            // add or remove packages.
            get { lock (lockobject) return new List<SSPackage>(m_Packages); }
        }

        public int PackagesActivelySynchronizing
        {
            // Counts only packages that are synchronising and not queued, taken from the snapshot
            // at the moment of the call.
            get { return this.Packages.Count(p => p.Synchronizing && !p.Queued); }
        }

        /// <summary>
        /// Adds the item's package for download, or returns the one already there. An approved
        /// download is marked in the package's flags.xml, so it runs whatever ReasonNotToDownload says.
        /// </summary>
        public SSPackage AddInboundPackage(SSPackageListItem item, bool bApproved)
        {
            // A package with the same ID is returned as it is; bApproved is then ignored and no
            // flags file is written.
            SSPackage existing = this.Packages.FirstOrDefault(p => p.ID == item.ID);
            if (existing != null) return existing;
            try
            {
                // The XML node is built from the item and both roots; then the package is built on
                // that node with this manifest as its owner.
                System.Xml.XmlNode node = SSPackage.CreateDownloadPackageNode(item, this.DownloadDestinationRoot, this.DownloadSourceRoot, this.LogEvent);
                SSPackage package = new SSPackage(node, this, this.LogEvent);
                if (bApproved)
                {
                    // Opens or creates flags.xml in the package's download folder with auto-save
                    // on, so SaveSetting writes the file immediately.
                    SSSettings flags = new SSSettings(package.DownloadDestinationPath + "\\flags.xml", "Settings", true);
                    // true is stored as "True", which GetSettingBool parses back to true.
                    flags.SaveSetting("SSPackageListItemFlags", "DownloadApproved", true);
                }
                return package;
            }
            catch (Exception e)
            {
                // Any failure while building the node, the package or the flags file is logged
                // with its stack trace, and null is returned, so callers must check for null.
                this.LogException(e, "AddInboundPackage");
                return null;
            }
        }

        public void FirePackageAddedEvent(SSPackage package)
        {
            lock (lockobject)
            {
                // Replaces an earlier package with the same ID, so adding a package again keeps
                // one entry and that entry is the newer object.
                m_Packages.RemoveAll(p => p.ID == package.ID);
                m_Packages.Add(package);
            }
            package.PackageSyncComplete += Package_PackageSyncComplete;
            this.PackageAdded?.Invoke(package);
        }

        /// <summary>
        /// PackageSyncComplete is raised before removal, so its handlers still find the package in
        /// Packages; PackageRemoved follows from RemovePackage.
        /// </summary>
        private void Package_PackageSyncComplete(SSPackage package)
        {
            this.PackageSyncComplete?.Invoke(package);
            this.RemovePackage(package.ID);
        }

        public void Synchronize()
        {
            // Works on a snapshot, so a package removed while another is synchronising is still
            // visited in this pass.
            foreach (SSPackage package in this.Packages)
            {
                package.Synchronize();
            }
        }

        public void CancelDownload(SSPackageListItem item)
        {
            this.AbortPackageDownload(item.ID);
        }

        public void CancelDownload(SSPackage package)
        {
            this.AbortPackageDownload(package.ID);
        }

        /// <summary>
        /// An unknown ID does nothing; otherwise the package is stopped first and then removed,
        /// which raises PackageRemoved but not PackageSyncComplete.
        /// </summary>
        public void AbortPackageDownload(string strPackageID)
        {
            SSPackage package = this.Packages.FirstOrDefault(p => p.ID == strPackageID);
            if (package == null) return;
            package.Stop();
            this.RemovePackage(strPackageID);
        }

        public void RemovePackage(string strPackageID)
        {
            List<SSPackage> removed;
            lock (lockobject)
            {
                // The removed packages are collected before deletion so their files can be matched
                // by package reference in the next step.
                removed = m_Packages.Where(p => p.ID == strPackageID).ToList();
                m_Packages.RemoveAll(p => p.ID == strPackageID);
                m_Files.RemoveAll(f => removed.Contains(f.Package));
            }
            // Each removed package is flagged and unsubscribed, so a later completion from a
            // stopped package raises no manifest events.
            foreach (SSPackage package in removed)
            {
                package.Removed = true;
                package.PackageSyncComplete -= Package_PackageSyncComplete;
                this.PackageRemoved?.Invoke(package);
            }
        }

        public void AddFileToList(SSFile file)
        {
            lock (lockobject)
            {
                // Duplicates are rejected by SSFile's equality, so reporting the same file again
                // leaves one entry.
                if (!m_Files.Contains(file)) m_Files.Add(file);
            }
        }

        /// <summary>Rebuilds the manifest's file list from its packages' current file lists.</summary>
        public void UpdateManifestList()
        {
            // Packages whose Files is null are skipped. The new list is built outside the lock and
            // swapped in under it, so readers never see a half-filled list.
            List<SSFile> files = this.Packages.Where(p => p.Files != null).SelectMany(p => p.Files).ToList();
            lock (lockobject)
            {
                m_Files.Clear();
                m_Files.AddRange(files);
            }
        }

        public void UpdateFileStatus(SSFile file)
        {
            // Every reported file is recorded; only a file with a non-empty Error is also logged.
            this.AddFileToList(file);
            if (!String.IsNullOrEmpty(file.Error))
            {
                this.LogEvent("file " + file.Name + ": " + file.Error);
            }
        }

        public void LogEvent(string strEvent)
        {
            // With no subscribers the message is dropped.
            this.FireLogEvent?.Invoke(strEvent);
        }

        public void LogException(Exception e, string strWhere)
        {
            // Logs as "exception in <where>: <message>" followed by a line break and the stack
            // trace.
            this.LogEvent("exception in " + strWhere + ": " + e.Message + "\r\n" + e.StackTrace);
        }

        /// <summary>A new web-service client on basicHttpBinding at ServiceAddress; each caller gets its own, so its Completed events are its own.</summary>
        public static ServiceReference.TelmeToServiceClient GetServiceClient()
        {
            BasicHttpBinding binding = new BasicHttpBinding(ServiceAddress.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // The default receive limit is 65536 bytes; raising it, the buffer size and the reader
            // quotas to their maximum lets large replies through. In buffered mode MaxBufferSize
            // must match MaxReceivedMessageSize.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            return new ServiceReference.TelmeToServiceClient(binding, new EndpointAddress(ServiceAddress));
        }

        /// <summary>Lets the current thread's dispatcher run pending work; a thread without one just yields.</summary>
        public static void DoEvents()
        {
            // Dispatcher.FromThread returns null for a thread without a dispatcher, so none is
            // created here; such a thread only gives up its time slice.
            if (Dispatcher.FromThread(Thread.CurrentThread) != null) DoEventsWPF();
            else Thread.Sleep(0);
        }

        public static void DoEventsWPF()
        {
            // A Background-priority callback that ends the frame is posted; PushFrame runs the
            // queued work of higher priority until that callback runs and returns. Called directly
            // on a thread without one, CurrentDispatcher creates a dispatcher.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>Keeps the machine from sleeping while a transfer runs (ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_AWAYMODE_REQUIRED).</summary>
        public static void SetAwayMode()
        {
            try
            {
                // ES_CONTINUOUS keeps these flags in force until another SetThreadExecutionState
                // call with ES_CONTINUOUS replaces them; they are not cleared when one transfer
                // ends.
                SetThreadExecutionState(0x80000000 | 0x00000001 | 0x00000040);
            }
            catch (Exception)
            {
                // not on Windows
            }
        }
    }
}
