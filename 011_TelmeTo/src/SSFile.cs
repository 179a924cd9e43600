/*
 * Represents one file of a package and drives its upload to S3 or its download over HTTP. The
 * file's state lives in an XML node and is saved to a per-file status XML file. A constructor
 * attaches the package, which picks a transport, and then restores saved progress from the status
 * file. Synchronize starts a transfer unless the derived status is already Ready; the progress and
 * finish callbacks update the byte counters and rewrite the status file through UpdateFileStatus,
 * which also notifies the package. Static helpers upload installation, profile, channel and
 * package files to fixed bucket keys, list installation objects, and run background single-URL
 * downloads that swap in a temp file.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Security.Cryptography;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using TelmeTo.S3;
using TelmeTo.HTTP;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;
using Amazon.Runtime;
using S3Bucket = TelmeTo.S3.S3Bucket;




namespace TelmeTo
{
    /// <summary>
    /// Name, Checksum, FileSize, the byte counters and the part ETags are all child elements read
    /// and written through GetElementValue and SetElementValue, so WriteTo saves them together into
    /// the status file.
    /// </summary>
    public class SSFile : SSNode
    {
        /// <summary>
        /// Created for each upload in UploadFile, and also by CreateTransport when the package uses
        /// S3 credentials.
        /// </summary>
        S3File S3File;
        /// <summary>
        /// Created by CreateTransport for HTTP packages, and replaced on every download for S3
        /// packages.
        /// </summary>
        HTTPFile HTTPFile;
        public SSLogFile LogFile;
        SSPackage m_Package;
        public bool Stopped;
        public bool Downloading;
        public bool Uploading;
        /// <summary>
        /// Cached SHA-1 hex of the local file, or null when it must be recomputed. LoadFileStatus
        /// seeds it from the status file, and both reset methods clear it.
        /// </summary>
        public string StatusChecksum;
        string m_strError = "";
        /// <summary>
        /// Limits status writes from UploadProgress to at most one per second; MinValue makes the
        /// first progress call write.
        /// </summary>
        DateTime LastStatusWriteTime = DateTime.MinValue;
        /// <summary>
        /// Path segment placed before /logs or /exceptions in installation upload keys.
        /// </summary>
        public static string InstallationFilesDateRange;
        /// <summary>
        /// Message of the last exception caught by ListInstallationFiles.
        /// </summary>
        public static string LastListError;
        /// <summary>
        /// Diagnostic text built by ListInstallationFiles describing the bucket, prefix and base
        /// directory of the last request.
        /// </summary>
        public static string LastListDiag;

        /// <summary>
        /// When true, BytesUploaded holds the bytes of completed parts and CurrentBytesUploaded the
        /// position in the current part; when false, BytesUploaded is the whole position.
        /// </summary>
        bool MultiPartUploads = false;
        long CurrentBytesUploaded = 0;
        /// <summary>
        /// Fed each upload position by UploadProgress; BytesPerSecond reads its rate.
        /// </summary>
        SpeedCalc SpeedCalc = new SpeedCalc();
        /// <summary>
        /// Set by CancelDownload, which clears DownloadCancelComplete at the same time.
        /// </summary>
        public bool DownloadCanceled;
        public bool DownloadCancelComplete;

        /// <summary>
        /// Raised by LogEvent after each line has been written to the log file.
        /// </summary>
        public event SSManifest.LogEventHandler FireLogEvent;

        /// <summary>
        /// Order matters: Package is set first because the log path and LoadFileStatus both build
        /// paths from the package's status directory, and setting it also creates the transport.
        /// </summary>
        public SSFile(XmlNode node, SSPackage package, SSManifest.LogEventHandler logevent)
            : base(node)
        {
            FireLogEvent += logevent;
            Package = package;
            LogFile = new SSLogFile(LogFilePath, true);
            LoadFileStatus();
        }
        /// <summary>
        /// Builds a node from an XML file with no package, handlers or log. It is used to read a
        /// status file or to wrap a local file for the static upload helpers; members that
        /// dereference Package need a package assigned first.
        /// </summary>
        public SSFile(string strXMLFilePath)
            : base(strXMLFilePath)
        {
        }
        /// <summary>
        /// Unlike the node constructor this one does not create LogFile; LogEvent creates it on
        /// first use.
        /// </summary>
        public SSFile(string strXMLFilePath, SSPackage package, SSManifest.LogEventHandler logevent)
            : base(strXMLFilePath)
        {
            FireLogEvent += logevent;
            Package = package;
            LoadFileStatus();
        }
        public void LogEvent(string strEvent)
        {
            if (Package == null) return; //don't log to null path

            // Created lazily because the path-only constructors leave it null.
            if (LogFile == null)
                LogFile = new SSLogFile(LogFilePath, true);
            LogFile.LogEntry(strEvent);
            if (FireLogEvent != null)
                FireLogEvent(strEvent);
        }
        public SSPackage Package
        {
            get { return m_Package; }
            set
            {
                // Every assignment rebuilds the transport objects, so the package's transport type
                // and credentials must already be set when it is assigned.
                m_Package = value;
                CreateTransport();
            }
        }
        void CreateTransport()
        {
            // A transport object is created only for HTTP, or for S3 with S3Credentials; any other
            // combination leaves both fields as they were.
            switch (Package.TransportType)
            {
                case SSCredentials.TransportTypes.HTTP:
                    HTTPFile = new HTTPFile(this, LogEvent);
                    break;
                case SSCredentials.TransportTypes.S3:
                    if (Package.Credentials is S3Credentials)
                        S3File = new S3File(this, LogEvent);
                    break;
            }
        }
        public virtual string Name
        {
            get
            {
                // The raw Name element is cleaned on every read, so every path built from Name
                // uses the cleaned form.
                return CleanBadCharsFromFileName(GetElementValue("Name"));
            }
        }
        public static string CleanBadCharsFromFileName(string strName)
        {
            // Example: "a/b.txt" becomes "ab.txt", because '/' is in the invalid set; the set as a
            // whole depends on the operating system.
            string strBadChars = new string(System.IO.Path.GetInvalidFileNameChars());
            string strNewName = string.Empty;
            foreach (char mychar in strName)
            {
                if (strBadChars.IndexOf(mychar) >= 0)
                    continue;
                strNewName += mychar.ToString();
            }
            return strNewName;
        }

        public string Description
        {
            get { return GetElementValue("Description"); }
        }
        public string Checksum
        {
            get { return GetElementValue("Checksum"); }
        }
        public string DownloadDestinationPath
        {
            get
            {
                // The base path and the name are joined with no separator, so the package path
                // must already end in one. The literal name "unknown" yields just the base
                // directory.
                string strLocalBasePath = Package.DownloadDestinationPath;
                string strPath = strLocalBasePath;
                if (Name != "unknown")
                    strPath += Name;
                return strPath;
            }
        }
        public string LogFilePath
        {
            get
            {
                // The fallback to "unknown.log" is taken only when Name is null.
                if (Name != null)
                    return Package.StatusLogsDirectoryPath + Name + ".log";
                return Package.StatusLogsDirectoryPath + "unknown.log";
            }
        }
        public string StatusFilePath
        {
            // Each file keeps its own status XML beside its log; for example, "clip.mp4" gives
            // "clip.mp4_status.xml" in the status directory.
            get { return Package.StatusLogsDirectoryPath + Name + "_status.xml"; }
        }
        public string UploadSourcePath
        {
            get { return Package.UploadSourcePath + Name; }
        }
        public string UploadDestinationPath
        {
            get { return Package.UploadDestinationPath + Name; }
        }
        public string URL
        {
            get { return GetElementValue("URL"); }
        }
        public string DownloadSourcePath
        {
            get
            {
                // An explicit URL element overrides the package source; an empty or missing one
                // falls back to the package path plus the name.
                if (string.IsNullOrEmpty(URL))
                    return Package.DownloadSourcePath + Name;
                else
                    return URL;
            }
        }
        public string Error
        {
            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                if (value == null)
                    m_strError = "";
                else m_strError = value;
                // The status file is rewritten on every assignment, including clearing to empty,
                // but only a non-empty message is logged.
                UpdateFileStatus();
                if (value == null || value.Length == 0)
                    return;
                LogEvent("Error in SSFile.Error: " + value);
            }
            get { return m_strError; }
        }
        public enum UploadStatusCode { Ready, FileSizeMismatch, NotFound, Uploading, Stopped, Error, OutOfSync };
        /// <summary>
        /// Checks run in priority order and the first match wins: an error, a completed ratio of
        /// exactly 1, a remote URL, the Stopped and Uploading flags, a missing source, a size
        /// mismatch, then a stored ETag. Example: FileSize 1000, a 1000-byte source, no error, not
        /// uploading and an ETag set returns Ready. As a side effect it also writes 1000 into
        /// BytesUploaded.
        /// </summary>
        public UploadStatusCode UploadStatus
        {
            get
            {
                if (Error != null && Error.Length > 0)
                    return UploadStatusCode.Error;
                // With FileSize 0 the float division gives NaN or infinity, neither of which
                // equals 1, so this check passes only for a known size.
                if (UploadPercentage == 1)
                    return UploadStatusCode.Ready;
                // A file with its own URL is not sent from disk, so it counts as Ready.
                if (!string.IsNullOrEmpty(URL))
                    return UploadStatusCode.Ready;
                if (Stopped)
                    return UploadStatusCode.Stopped;
                if (Uploading)
                    return UploadStatusCode.Uploading;
                if (!Exists)
                    return UploadStatusCode.NotFound;
                long nFileSize = GetFileSize(UploadSourcePath);
                // FileSize is the expected size from the node; any difference from the file on
                // disk stops the upload from being attempted.
                if (FileSize != nFileSize)
                    return UploadStatusCode.FileSizeMismatch;
                // A stored ETag means the object already reached the server, so the counter is
                // brought up to the full size.
                if (!string.IsNullOrEmpty(ETag))
                {
                    BytesUploaded = nFileSize;
                    return UploadStatusCode.Ready;
                }
                // The file is present with a matching size but has no ETag yet, so it still needs
                // uploading.
                return UploadStatusCode.OutOfSync;
            }
        }
        public enum DownloadStatusCode { Ready, NotFound, CheckSumMismatch, FileSizeMismatch, Downloading, Stopped, Error };
        /// <summary>
        /// The first match wins: error, Stopped, Downloading, missing destination, size mismatch,
        /// checksum mismatch; anything else is Ready.
        /// </summary>
        public virtual DownloadStatusCode DownloadStatus
        {
            get
            {
                if (Error != null && Error.Length > 0)
                    return DownloadStatusCode.Error;
                if (Stopped)
                    return DownloadStatusCode.Stopped;
                if (Downloading)
                    return DownloadStatusCode.Downloading;
                if (!Exists)
                    return DownloadStatusCode.NotFound;
                // The size check is skipped when FileSize is zero or negative, meaning unknown,
                // and for draft.xml.
                if (FileSize > 0 && FileSize != GetFileSize(DownloadDestinationPath) && Name != "draft.xml")
                    return DownloadStatusCode.FileSizeMismatch;
                // If draft.xml is updated, playlist.xml no longer matches downloaded file

                if (!string.IsNullOrEmpty(Checksum) && LocalChecksum != Checksum && Name != "playlist.xml")
                    return DownloadStatusCode.CheckSumMismatch;
                // Reaching here means the file is accepted, so the counter is synced to the size
                // on disk; the setter compares against that same size, so no reset follows. The
                // checksum test above evaluates LocalChecksum before the name test, so
                // playlist.xml is still hashed once when Checksum is set.
                BytesDownloaded = GetFileSize(DownloadDestinationPath);
                return DownloadStatusCode.Ready;
            }
        }
        /// <summary>
        /// Picks download or upload wording from the package direction. Reading it evaluates
        /// DownloadStatus or UploadStatus, so it can hash the file or change byte counters.
        /// </summary>
        public virtual string StatusText
        {
            get
            {
                string strStatus;

                if (Package.Download)
                {
                    switch (DownloadStatus)
                    {
                        case DownloadStatusCode.Downloading:
                            if (BytesDownloaded > 0)
                            {
                                // Example: 2,621,440 of 10,485,760 bytes gives 0.25, which P0
                                // shows as 25 percent in the current culture's format. The ratio
                                // is computed before the zero check but only used when FileSize is
                                // positive.
                                float nPercent = ((float)BytesDownloaded / (float)FileSize);
                                if (FileSize > 0)
                                {
                                    strStatus = "downloading... " + GetFileSizeString(BytesDownloaded) + "/" + GetFileSizeString(FileSize);
                                    strStatus += "  " + nPercent.ToString("P0") + " complete";
                                }
                                else
                                    strStatus = "downloading... " + GetFileSizeString(BytesDownloaded) + " (file size unknown)";
                            }
                            else
                                strStatus = "initializing";
                            break;
                        case DownloadStatusCode.Stopped:
                            strStatus = "stopped";
                            break;
                        case DownloadStatusCode.Ready:
                            // Shows the size that DownloadStatus has just read from disk.
                            strStatus = "ready..." + GetFileSizeString(BytesDownloaded);
                            break;
                        case DownloadStatusCode.NotFound:
                            strStatus = "queued..." + GetFileSizeString(FileSize);
                            break;
                        case DownloadStatusCode.FileSizeMismatch:
                            strStatus = "file sizes don't match";
                            break;
                        case DownloadStatusCode.CheckSumMismatch:
                            strStatus = "checksums don't match";
                            break;
                        case DownloadStatusCode.Error:
                            strStatus = m_strError;
                            break;
                        default:
                            strStatus = "unknown";
                            break;
                    }
                }
                else
                {
                    switch (UploadStatus)
                    {
                        case UploadStatusCode.Uploading:
                            // In multipart mode the total includes the current part. Setting Error
                            // below rewrites the status file; the nested StatusText call then sees
                            // the Error state and returns the message, so it goes no deeper.
                            float nPercent = ((float)TotalBytesUploaded / (float)FileSize);
                            if (TotalBytesUploaded > FileSize)
                                Error = "total bytes uploaded greater than file size";
                            strStatus = "uploading... " + GetFileSizeString(TotalBytesUploaded) + "/" + GetFileSizeString(FileSize);
                            strStatus += " " + nPercent.ToString("P0") + " complete";
                            break;
                        case UploadStatusCode.Stopped:
                            strStatus = "stopped";
                            break;
                        case UploadStatusCode.Ready:
                            // Ready with a URL means there is nothing local to send.
                            if (!string.IsNullOrEmpty(URL))
                                strStatus = "file is not local";
                            else strStatus = "ready..." + GetFileSizeString(FileSize);
                            break;
                        case UploadStatusCode.NotFound:
                            strStatus = "local file not found";
                            break;
                        case UploadStatusCode.FileSizeMismatch:
                            strStatus = "file sizes don't match";
                            break;
                        case UploadStatusCode.Error:
                            strStatus = m_strError;
                            break;
                        case UploadStatusCode.OutOfSync:
                            strStatus = "queued..." + GetFileSizeString(FileSize);
                            break;
                        default:
                            strStatus = "unknown";
                            break;
                    }
                }
                return strStatus;
            }
        }
        public string ETag
        {
            get
            {
                // ETag of the uploaded object, kept in the node so it survives through the status
                // file.
                return GetElementValue("ETag");
            }
            set
            {
                SetElementValue("ETag", value);
            }
        }
        /// <summary>
        /// Multipart upload identifier; LoadFileStatus restores it only in multipart mode.
        /// </summary>
        public string UploadID
        {
            get
            {
                return GetElementValue("UploadID");
            }
            set
            {
                SetElementValue("UploadID", value);
            }
        }
        /// <summary>
        /// Part ETags are stored as numbered elements, numbered from 1; for example, part 3 goes to
        /// "UploadPart3".
        /// </summary>
        public void AddUploadPart(int nPartNumber, string strETag)
        {
            SetElementValue("UploadPart" + nPartNumber.ToString(), strETag);
        }
        public string GetUploadPartETag(int nPartNumber)
        {
            return GetElementValue("UploadPart" + nPartNumber.ToString());
        }
        /// <summary>
        /// The setter ties the counter to the file on disk. Any value other than the destination's
        /// current size triggers ResetDownload, which deletes the file, status and log and then
        /// assigns 0. Example: a value of 500 with 1000 bytes on disk resets; the nested assignment
        /// of 0 then matches the deleted file's size of 0 and stops.
        /// </summary>
        public virtual long BytesDownloaded
        {
            get
            {
                return GetElementValueAsLong("BytesDownloaded");
            }
            set
            {
                SetElementValue("BytesDownloaded", value);
                long nFileSize = GetFileSize(DownloadDestinationPath);
                if (value != nFileSize)
                    ResetDownload();

            }
        }
        /// <summary>
        /// Plain stored counter; unlike BytesDownloaded it does no disk check.
        /// </summary>
        public long BytesUploaded
        {
            get { return GetElementValueAsLong("BytesUploaded"); }
            set { SetElementValue("BytesUploaded", value); }
        }
        /// <summary>
        /// Expected size from the node. A value of 0 means unknown to the download checks and is
        /// filled in by DownloadFinished.
        /// </summary>
        public virtual long FileSize
        {
            get { return GetElementValueAsLong("FileSize"); }
            set { SetElementValue("FileSize", value); }
        }
        public float DownloadPercentage
        {
            get
            {
                // Gives NaN or infinity when FileSize is 0.
                return ((float)BytesDownloaded / (float)FileSize);
            }
        }
        public float UploadPercentage
        {
            get
            {
                return ((float)TotalBytesUploaded / (float)FileSize);
            }
        }
        /// <summary>
        /// Checks whichever side must exist locally: the source for uploads, the destination for
        /// downloads.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (Package == null)
                    return false;
                if (Package.Upload == true)
                    return System.IO.File.Exists(UploadSourcePath);
                else return System.IO.File.Exists(DownloadDestinationPath);
            }
        }
        /// <summary>
        /// Hashes the file with SHA-1 in 1024-byte reads, yielding to the message loop between
        /// reads. A read shorter than 1024 bytes is treated as the end and goes to
        /// TransformFinalBlock, so a file whose size is a multiple of 1024 ends with an empty final
        /// block. The result is uppercase hexadecimal, and opening a missing file throws.
        /// </summary>
        public static string GetFileCheckSum(string strFilePath)
        {
            FileStream fs = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite, 256000);



            System.Security.Cryptography.SHA1CryptoServiceProvider cryptoProvider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            int nBytes;
            int nBufferSize = 1024;

            byte[] bytes = new byte[nBufferSize];
            while (true)
            {
                SSManifest.DoEvents();
                nBytes = fs.Read(bytes, 0, bytes.Length);

                if (nBytes == nBufferSize) //more bytes to read
                    cryptoProvider.TransformBlock(bytes, 0, nBytes, bytes, 0);
                else //this is the last bytes to read
                    break;
            }
            cryptoProvider.TransformFinalBlock(bytes, 0, nBytes);
            fs.Close();

            byte[] hash = cryptoProvider.Hash;
            StringBuilder hashString = new StringBuilder();

            foreach (byte b in hash)
            {
                SSManifest.DoEvents();
                hashString.Append(string.Format("{0:X1}", b));
            }
            return hashString.ToString();
        }

        /// <summary>
        /// Returns 0 both for a missing file and when FileInfo throws, so callers cannot tell an
        /// empty file from an absent or unreadable one.
        /// </summary>
        public static long GetFileSize(string strFilePath)
        {
            if (!System.IO.File.Exists(strFilePath))
                return 0;
            try
            {
                System.IO.FileInfo info = new System.IO.FileInfo(strFilePath);
                return info.Length;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Parts are numbered from 1: a stored or assigned 0 is read and written as 1.
        /// </summary>
        public int CurrentPart
        {
            get
            {
                int nPart = GetElementValueAsInt("CurrentPart");
                if (nPart == 0)
                    nPart = 1;
                return nPart;
            }
            set
            {
                if (value == 0) value = 1;
                SetElementValue("CurrentPart", value);
            }
        }
        /// <summary>
        /// Hashes the upload source or download destination only when nothing is cached, so the
        /// first read can be slow for large files.
        /// </summary>
        public string LocalChecksum
        {
            get
            {
                if (StatusChecksum != null)
                    return StatusChecksum;
                LogEvent("Performing checksum verification on " + Name);
                if (Package.Upload == true)
                    StatusChecksum = GetFileCheckSum(UploadSourcePath);
                else StatusChecksum = GetFileCheckSum(DownloadDestinationPath);

                // we can call updatefilestatus here because we have a valid statuschecksum
                // if we call updatefilestatus when status checksum is null, it was causing the file to be tagged with
                // checksum mismatch and an infinite loop of downloads
                UpdateFileStatus();

                return StatusChecksum;
            }
        }
        /// <summary>
        /// Restores progress saved by UpdateFileStatus by reading the status XML as a separate
        /// package-less SSFile. Its stored Checksum becomes the cached local checksum. Saved byte
        /// counts are kept only if that checksum equals the manifest's Checksum; otherwise the
        /// transfer is reset. Package must already be set, as both constructors that call this
        /// ensure.
        /// </summary>
        public void LoadFileStatus()
        {

            if (!System.IO.File.Exists(StatusFilePath))
                return;
            SSFile file = new SSFile(StatusFilePath);
            if (file.IsNull())
                return;
            StatusChecksum = file.Checksum;
            // A download also needs the saved count to equal the size on disk; otherwise the
            // partial file is discarded and the download starts over.
            if (Package.Download)
            {
                if (StatusChecksum == Checksum)
                    BytesDownloaded = file.BytesDownloaded;
                else ResetDownload();
                if (BytesDownloaded != GetFileSize(DownloadDestinationPath))
                    ResetDownload();
            }
            else
            {
                ETag = file.ETag;
                if (MultiPartUploads)
                {
                    UploadID = file.UploadID;
                    CurrentPart = file.CurrentPart;
                    // Parts below CurrentPart are complete, so their ETags are copied; for
                    // example, CurrentPart 4 copies parts 1 to 3.
                    for (int nPart = 1; nPart < CurrentPart; nPart++)
                    {
                        AddUploadPart(nPart, file.GetUploadPartETag(nPart));
                    }
                }
                if (StatusChecksum == Checksum)
                    BytesUploaded = file.BytesUploaded;
                else ResetUpload();
                // In single-part mode a saved count is kept only when it equals the whole source
                // size; a partial upload restarts from zero.
                if (!MultiPartUploads)
                {
                    if (BytesUploaded != GetFileSize(UploadSourcePath))
                        ResetUpload();
                }
            }
        }
        /// <summary>
        /// Deletes the status and log files and clears the cached checksum, so the next status
        /// check hashes the source again.
        /// </summary>
        private void ResetUpload()
        {
            System.IO.File.Delete(StatusFilePath);
            System.IO.File.Delete(LogFilePath);
            StatusChecksum = null; // cache
            BytesUploaded = 0; //transient
        }
        /// <summary>
        /// The partial download is deleted before its status. An exception, such as from a locked
        /// file, is logged and leaves the remaining steps undone.
        /// </summary>
        private void ResetDownload()
        {
            try
            {
                System.IO.File.Delete(DownloadDestinationPath);
                System.IO.File.Delete(StatusFilePath);
                System.IO.File.Delete(LogFilePath);
                StatusChecksum = null; // cache
                BytesDownloaded = 0; //transient
            }
            catch (System.Exception ex)
            {
                LogEvent("Exception in ResetDownload" + ex.Message);
            }
        }

        private static Object lockobject = new Object();
        /// <summary>
        /// Copies Error, ETag and the current StatusText into the node, then serializes the whole
        /// node to StatusFilePath. It waits at most one second for the monitor on this instance; if
        /// it cannot acquire it, nothing is written but the package is still notified. The monitor
        /// is re-entrant, so nested calls on the same thread still get in, such as from
        /// UploadProgress inside lock(this) or from LocalChecksum while StatusText is computed.
        /// </summary>
        public void UpdateFileStatus()
        {
            XmlWriter writer = null;
            bool bLocked = false;
            try
            {
                bLocked = Monitor.TryEnter(this, 1000);

                try
                {
                    if (bLocked == true)
                    {
                        if (Error != null)
                            SetElementValue("Error", Error);
                        if (ETag != null)
                            SetElementValue("ETag", ETag);
                        // StatusText is computed under the lock and may itself hash the file or
                        // change byte counters before the write.
                        SetElementValue("StatusText", StatusText);

                        writer = XmlWriter.Create(StatusFilePath);
                        WriteTo(writer);
                    }
                }
                catch (Exception ex)
                {
                    LogEvent("Error updating status file1: " + ex.Message);
                }
                // Closing flushes the file; an exception thrown by Close is caught by the outer
                // handler.
                if (writer != null)
                    writer.Close();
            }
            catch (Exception ex)
            {
                LogEvent("Error updating status file2: " + ex.Message);
            }
            finally
            {
                if (bLocked == true)
                {
                    Monitor.Exit(this);
                }
            }
            // Runs outside the lock, even when the write was skipped or failed.
            Package.UpdateFileStatus(this);
        }
        /// <summary>
        /// Starts a background download and returns true as soon as the thread starts, so the
        /// result says nothing about whether the transfer succeeds.
        /// </summary>
        public static bool DownloadFile(string strURL, string strDestinationFilePath, SSManifest.LogEventHandler LogEvent = null)
        {
            try
            {
                FileDownload dl = new FileDownload(strURL, strDestinationFilePath, LogEvent);
                dl.Finished += Download_Finished;
                dl.StartBackgroundDownload();
                return true;

            }
            catch (Exception ex)
            {
                LogEvent(("Error in SSFile:DownloadFile:" + ex.Message));
                return false;
            }
        }



        private static void Download_Finished(object sender, EventArgs e)
        {

        }
        /// <summary>
        ///  used to download a user's Facebook profile picture
        ///  putting these in an /avatars folder was causing Dropbox issues
        /// </summary>
        /// <param name="strDestinationFilePath"></param>
        /// <param name="nFacebookID"></param>
        /// <param name="LogEvent"></param>
        /// <returns></returns>
        public static bool DownloadUserFacebookAvatar(string strDestinationFilePath, long nFacebookID, SSManifest.LogEventHandler LogEvent)
        {
            try
            {
                FileInfo info = new FileInfo(strDestinationFilePath);

                // Builds the picture URL from the numeric ID and starts the same temp-file
                // background download; it returns before the download completes.
                FileDownload dl = new FileDownload("http://graph.facebook.com/" + nFacebookID.ToString() + "/picture?type=large", strDestinationFilePath, LogEvent);
                dl.StartBackgroundDownload();

                return true;

            }
            catch (Exception ex)
            {
                LogEvent(("Error in DownloadUserAvatar:" + ex.Message));
                return false;
            }
        }


        public static bool DownloadUserAvatar(string strDestinationFilePath, string strUserID, SSManifest.LogEventHandler LogEvent)
        {
            try
            {
                bool bFacebook = strDestinationFilePath.Contains("@");
                FileInfo info = new FileInfo(strDestinationFilePath);

                // The remote key is the user ID, then userprofile, then the destination's file
                // name, so the local and remote file names must match.
                FileDownload dl = new FileDownload(S3URL.GetBucketRootURL("telmeto") + strUserID + "/userprofile/" + info.Name, strDestinationFilePath, LogEvent);
                dl.StartBackgroundDownload();

                return true;

            }
            catch (Exception ex)
            {
                LogEvent(("Error in DownloadUserAvatar:" + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Downloads one URL to one path on its own thread. The data goes first to a _tmp file,
        /// which replaces the destination only when the transfer reports success, and the previous
        /// version is kept as .backup.
        /// </summary>
        public class FileDownload
        {
            public string URL;
            public string DownloadDestinationPath;
            public string DownloadDestinationBackupPath { get { return DownloadDestinationPath + ".backup"; } }
            public SSManifest.LogEventHandler LogEvent;
            public Exception DownloadException;
            public FileDownload(string strURL, string strDownloadDestinationPath, SSManifest.LogEventHandler inLogEvent)
            {
                this.URL = strURL;
                this.DownloadDestinationPath = strDownloadDestinationPath;
                LogEvent = inLogEvent;
            }

            public void StartBackgroundDownload()
            {
                // Threads are foreground by default, so a running download keeps the process alive
                // until it ends.
                Thread DownloadThread = new Thread(ExecuteDownload);
                DownloadThread.Start();
            }
            private void ExecuteDownload()
            {
                try
                {
                    string strDownloadDestinationTmpPath = DownloadDestinationPath + "_tmp";
                    // An existing temp file left behind by an earlier attempt is removed first; if
                    // another download to the same path still holds it open, the delete throws and
                    // this one ends without downloading.
                    if (System.IO.File.Exists(strDownloadDestinationTmpPath))
                        System.IO.File.Delete(strDownloadDestinationTmpPath);
                    // Only a successful transfer touches the destination; on failure the old file
                    // stays in place.
                    if (HTTPFile.Download(this.URL, strDownloadDestinationTmpPath, LogEvent))
                    {
                        //just in case a previous backup still exists
                        FileInfo fileExisting = new FileInfo(this.DownloadDestinationPath);
                        FileInfo fileTmp = new FileInfo(strDownloadDestinationTmpPath);
                        FileInfo fileBackup = new FileInfo(this.DownloadDestinationBackupPath);
                        if (fileExisting.Exists)
                        {
                            // A copy with overwrite set replaces any older backup before the
                            // current file is removed.
                            File.Copy(this.DownloadDestinationPath, this.DownloadDestinationBackupPath, true);
                            File.Delete(this.DownloadDestinationPath);
                        }
                        // If the temp file is gone, the backup is moved back so the destination is
                        // not left missing.
                        if (fileTmp.Exists)
                            File.Move(strDownloadDestinationTmpPath, this.DownloadDestinationPath);
                        else if (fileBackup.Exists)
                            File.Move(this.DownloadDestinationBackupPath, this.DownloadDestinationPath);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is stored rather than left to escape the thread, which would
                    // end the process.
                    DownloadException = ex;
                }
                // Runs after success, failure and exceptions alike, and only writes a log line.
                OnFinished();
            }
            public event EventHandler Finished;
            protected virtual void OnFinished()
            {
                if (LogEvent != null) LogEvent("TelmeTo.SSFile.FileDownload OnFinished()");
            }
        }
        public static bool UploadInstallationLogFile(string strFileSource, string InstallationID, SSManifest.LogEventHandler LogEvent)
        {
            // Example: installation "i" and date range "r" upload x.log to
            // _installations/i/r/logs/x.log.
            string strFileType = InstallationFilesDateRange + "/logs";
            return UploadInstallationFile(strFileType, strFileSource, InstallationID, LogEvent);
        }

        public static bool UploadInstallationException(string strFileSource, string InstallationID, SSManifest.LogEventHandler LogEvent)
        {
            string strFileType = InstallationFilesDateRange + "/exceptions";
            return UploadInstallationFile(strFileType, strFileSource, InstallationID, LogEvent);
        
        }

        /// <summary>
        /// Returns false without uploading when the source is missing, and false on any exception;
        /// otherwise it returns the result of S3File.UploadFile. The key is built from the
        /// installation ID, the file-type path and the source file name.
        /// </summary>
        public static bool UploadInstallationFile(string strFileType, string strFileSource, string InstallationID, SSManifest.LogEventHandler LogEvent)
        {
            try
            {
                FileInfo info = new FileInfo(strFileSource);
                if (info.Exists == false) return false;

                // these credentials have administrator privilegs to write to the buckets
                string strAccessKeyID = SSCredentials.AWSS3AccessKey;
                string strAccessSecretKey = SSCredentials.AWSS3Key;
                string strBucketName = "telmeto";
                SSCredentials creds = new S3Credentials(strAccessKeyID, strAccessSecretKey);
                S3Bucket bk = new S3Bucket(strBucketName, (S3Credentials)creds);

                string strFilePath = "_installations/" + InstallationID + "/" + strFileType + "/" + info.Name;

                S3File f = new S3File(bk, strFilePath, LogEvent);

                string strUploadDestinationPath = S3URL.GetUnsignedURL(strBucketName, strFilePath);

                if (LogEvent != null)
                    LogEvent("Uploading " + strFileSource + " to " + strUploadDestinationPath);
                // The finish handler is empty, so callers only see the value returned by
                // UploadFile.
                f.UploadFinished += S3File_UploadFinished;
                return f.UploadFile(strFileSource, strUploadDestinationPath);

            }
            catch (Exception ex)
            {
                LogEvent("Exception in UploadInstallationFile:" + ex.Message);
                return false;
            }
        }

        // Returns the individual S3 objects under _installations/{id}/.
        public static List<S3LogEntry> ListInstallationFiles(string installationId)
        {
            // Entries added before a failure are still returned, because the list is returned
            // after the catch; the error text goes to LastListError and nothing is thrown.
            var results = new List<S3LogEntry>();
            try
            {
                string prefix = "_installations/" + installationId + "/";
                string strAccessKeyID = SSCredentials.AWSS3AccessKey;
                LastListDiag = "key=" + (strAccessKeyID != null ? strAccessKeyID.Substring(0, Math.Min(6, strAccessKeyID.Length)) + "..." : "null")
                    + " bucket=telmeto prefix=" + prefix
                    + " baseDir=" + System.AppDomain.CurrentDomain.BaseDirectory;
                // Uses the AWS SDK client directly, in the US East 1 region, rather than the
                // S3Bucket wrapper.
                var credentials = new BasicAWSCredentials(strAccessKeyID, SSCredentials.AWSS3Key);
                var client = new AmazonS3Client(credentials, RegionEndpoint.USEast1);

                var request = new ListObjectsV2Request
                {
                    BucketName = "telmeto",
                    Prefix = prefix
                };

                ListObjectsV2Response response;
                // Pages through the listing: each response's continuation token is fed back until
                // IsTruncated is false.
                do
                {
                    response = client.ListObjectsV2(request);
                    foreach (var obj in response.S3Objects)
                    {
                        if (obj.Size == 0) continue; // skip key sentinels
                        // Example: the key _installations/abc/logs/x.log gives FileName x.log and
                        // Folder logs; a key directly under the prefix gets an empty Folder.
                        string rel = obj.Key.Substring(prefix.Length);
                        results.Add(new S3LogEntry
                        {
                            Key          = obj.Key,
                            FileName     = System.IO.Path.GetFileName(obj.Key),
                            Url          = S3URL.GetBucketRootURL("telmeto") + obj.Key,
                            Size         = obj.Size,
                            Folder       = System.IO.Path.GetDirectoryName(rel)?.Replace("\\", "/"),
                            LastModified = obj.LastModified
                        });
                    }
                    request.ContinuationToken = response.NextContinuationToken;
                } while (response.IsTruncated);
            }
            catch (Exception ex)
            {
                LastListError = ex.Message;
                // Return empty list
            }
            return results;
        }

        /// <summary>
        /// One listed object; Folder is relative to the installation prefix and uses forward
        /// slashes.
        /// </summary>
        public class S3LogEntry
        {
            public string   Key;
            public string   FileName;
            public string   Url;
            public long     Size;
            public DateTime LastModified;
            public string   Folder;
        }

        // for user profile and playlist files (root level of channel)
        public static bool UploadUserProfileFile(string strFileSource, string UserID, SSManifest.LogEventHandler LogEvent)
        {
            try
            {
                FileInfo info = new FileInfo(strFileSource);
                if (info.Exists == false) return false;

                // these credentials have administrator privilegs to write to the buckets
                string strAccessKeyID = SSCredentials.AWSS3AccessKey;
                string strAccessSecretKey = SSCredentials.AWSS3Key;
                string strBucketName = "telmeto";
                SSCredentials creds = new S3Credentials(strAccessKeyID, strAccessSecretKey);
                S3Bucket bk = new S3Bucket(strBucketName, (S3Credentials)creds);

                // Key layout is {user}/userprofile/{file name}, the same place DownloadUserAvatar
                // reads from.
                string strFilePath = UserID + "/userprofile/" + info.Name;

                S3File f = new S3File(bk, strFilePath, LogEvent);

                string strUploadDestinationPath = S3URL.GetUnsignedURL(strBucketName, strFilePath);

                if (LogEvent != null)
                    LogEvent("Uploading " + strFileSource + " to " + strUploadDestinationPath);

                f.UploadFinished += S3File_UploadFinished;
                return f.UploadFile(strFileSource, strUploadDestinationPath);

            }
            catch (Exception ex)
            {
                LogEvent("error uploading user profile file: " + ex.Message);
                return false;
            }
        }

        private static void  S3File_UploadFinished(bool bSuccess)
        {
            
        }

        /// <summary>
        /// Uploads to {user}/channels/{channel}/{file name}. Unlike the profile upload it catches
        /// nothing, so exceptions reach the caller.
        /// </summary>
        public static bool UploadUserChannelFile(string strFileSource, string UserID, string strChannelName, SSManifest.LogEventHandler LogEvent)
        {
            FileInfo info = new FileInfo(strFileSource);
            if (info.Exists == false) return false;

            // these credentials have administrator privilegs to write to the buckets
            string strAccessKeyID = SSCredentials.AWSS3AccessKey;
            string strAccessSecretKey = SSCredentials.AWSS3Key;
            string strBucketName = "telmeto";
            SSCredentials creds = new S3Credentials(strAccessKeyID, strAccessSecretKey);
            S3Bucket bk = new S3Bucket(strBucketName, (S3Credentials)creds);

            string strFilePath = UserID + "/channels/" + strChannelName + "/" + info.Name;

            S3File f = new S3File(bk, strFilePath, LogEvent);

            string strUploadDestinationPath = S3URL.GetUnsignedURL(strBucketName, strFilePath);

            if (LogEvent != null)
                LogEvent("Uploading " + strFileSource + " to " + strUploadDestinationPath);

            return f.UploadFile(strFileSource, strUploadDestinationPath);

        }

        /// <summary>
        /// Copies SyncUp\package.log up into the sent-items folder, unless a copy is already there,
        /// and uploads the copy to {user}/playlists/{package id}/package.log. A failed upload or an
        /// exception deletes the copy, so the next call copies the current log again. Returns false
        /// for a missing log or a non-S3 package.
        /// </summary>
        public static bool UploadPackageLogFile(SSPackage Package, string strSentItemsPath, SSManifest.LogEventHandler LogEvent)
        {
            string strLocalPackageLogPath = strSentItemsPath + "\\SyncUp\\package.log";
            if (!System.IO.File.Exists(strLocalPackageLogPath))
                return false;
            string strLocalPackageLogMovePath = strSentItemsPath + "\\package.log";

            try
            {
                if (!System.IO.File.Exists(strLocalPackageLogMovePath))
                    System.IO.File.Copy(strLocalPackageLogPath, strLocalPackageLogMovePath);

                string strUploadDestinationPath = Package.UploadDestinationPath + "package.log";

                if (Package.TransportType == SSCredentials.TransportTypes.S3)
                {
                    string strFilePath = Package.Manifest.CurrentUserID + "/playlists/" + Package.ID + "/package.log";
                    // The SSFile wrapper is built from the path only and has no package; S3File
                    // receives the bucket and key separately.
                    S3File s3file = new S3File(new SSFile(strLocalPackageLogMovePath), Package.Bucket, strFilePath, LogEvent);
                    bool bSuccess = s3file.UploadFile(strLocalPackageLogMovePath, strUploadDestinationPath);
                    if (!bSuccess)
                        System.IO.File.Delete(strLocalPackageLogMovePath);
                    return bSuccess;
                }
                LogEvent("HTTP Uploads not implemented");
                return false;
            }
            catch (Exception ex)
            {
                if (System.IO.File.Exists(strLocalPackageLogMovePath))
                    System.IO.File.Delete(strLocalPackageLogMovePath);
                LogEvent("error uploading package.log: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Uploads package.xml from the package's source folder to {user}/playlists/{package
        /// id}/package.xml; only S3 is handled.
        /// </summary>
        public static bool UploadPackageXMLFile(SSPackage Package, SSManifest.LogEventHandler LogEvent)
        {
            string strLocalPackagePath = Package.UploadSourcePath + @"package.xml";
            string strUploadDestinationPath = Package.UploadDestinationPath + @"package.xml";

            if (Package.TransportType == SSCredentials.TransportTypes.S3)
            {
                string strFilePath = Package.Manifest.CurrentUserID + "/playlists/" + Package.ID + @"/package.xml";
                S3File s3file = new S3File(new SSFile(strLocalPackagePath), Package.Bucket, strFilePath, LogEvent);
                return s3file.UploadFile(strLocalPackagePath, strUploadDestinationPath);
            }
            LogEvent("HTTP Uploads not implemented");
            return false;
        }
        public static bool UploadPackageBinaryFile(string strLocalPath, SSPackage Package, SSManifest.LogEventHandler LogEvent)
        {
            string strSourcePath = strLocalPath;
            // The remote name is the local file name; for example, a\cover.jpg goes to
            // .../cover.jpg under the package folder.
            string strUploadDestinationPath = Package.UploadDestinationPath + System.IO.Path.GetFileName(strLocalPath);

            if (Package.TransportType == SSCredentials.TransportTypes.S3)
            {
                string strFilePath = Package.Manifest.CurrentUserID + "/playlists/" + Package.ID + @"/" + System.IO.Path.GetFileName(strLocalPath);
                S3File s3file = new S3File(new SSFile(strSourcePath), Package.Bucket, strFilePath, LogEvent);
                return s3file.UploadFile(strSourcePath, strUploadDestinationPath);
            }
            LogEvent("HTTP Uploads not implemented");
            return false;
        }
        /// <summary>
        /// Marks the file Uploading and writes status before starting, so the package sees the
        /// change. It then uploads through a fresh S3File with progress and finish handlers
        /// attached. The final status write runs once Upload returns.
        /// </summary>
        public void UploadFile()
        {
            Uploading = true;
            UpdateFileStatus(); //calls package as well
            if(Name == "ErrorTest.mp4x")//testing only
            { 
                Error = "Testing error mechanism";
            }
            else if (Package.TransportType == SSCredentials.TransportTypes.S3)
            {
                this.S3File = new S3File(this, LogEvent);
                S3File.UploadProgress += UploadProgress;
                S3File.UploadFinished += UploadFinished;

                // A one-shot 60-second watchdog: if nothing has been uploaded by then, the upload
                // is marked failed.
                System.Timers.Timer tUploadTimeout = new System.Timers.Timer(1000 * 60); // 60 seconds
                tUploadTimeout.Elapsed += Timer_Elapsed;
                tUploadTimeout.Start();
                S3File.Upload();



            }
            else
            {
                Error = "HTTP Uploads not yet implemented";
            }
            UpdateFileStatus();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread. All three conditions must hold, so an upload that is
            // finished or has made any progress is left alone.
            if (UploadStatus == UploadStatusCode.Uploading && this.Uploading && this.BytesUploaded == 0)
            {
                Package.ErrorMessage = "Timer elapsed and no data uploaded for " + Name;
                Package.ErrorState = true;
                Error = "Timer elapsed and no data uploaded";
                LogEvent(Error);
                // Clears Uploading and rewrites status, just as a failed finish reported by S3File
                // would.
                UploadFinished(false);
            }
            // Stops the timer after its first tick, whatever the outcome.
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            timer.Stop();
        }

        /// <summary>
        /// For S3 packages a new HTTPFile downloads a signed URL made from DownloadSourcePath and
        /// the package credentials. For HTTP packages the HTTPFile made by CreateTransport
        /// downloads its own source.
        /// </summary>
        public void DownloadFile()
        {
            Downloading = true;
            LogEvent("downloading " + DownloadSourcePath);
            UpdateFileStatus();
            if (Package.TransportType == SSCredentials.TransportTypes.S3)
            {
                HTTPFile = new HTTPFile(this, LogEvent);
                HTTPFile.DownloadProgress += DownloadProgress;
                HTTPFile.DownloadFinished += DownloadFinished;
                string strNewURL = S3URL.GetSignedUrl(DownloadSourcePath, Package.Credentials);
                HTTPFile.Download(strNewURL);
            }
            else
            {
                HTTPFile.DownloadProgress += DownloadProgress;
                HTTPFile.DownloadFinished += DownloadFinished;
                HTTPFile.Download();
            }
            UpdateFileStatus();
        }
        /// <summary>
        /// In multipart mode this is the finished parts plus the current part; in single-part mode
        /// it is just BytesUploaded.
        /// </summary>
        public long TotalBytesUploaded
        {
            get
            {
                if (MultiPartUploads == true)
                    return BytesUploaded + this.CurrentBytesUploaded;
                else
                    return BytesUploaded;
            }
        }
        /// <summary>
        /// Runs under the instance monitor. A change of part number first adds the previous part's
        /// last position to BytesUploaded. Example: part 1 last reported 5,242,880, then part 2
        /// reports 0; BytesUploaded grows by 5,242,880 and CurrentBytesUploaded restarts at 0.
        /// </summary>
        void UploadProgress(int nPart, long nPosition, long nLength, int nPercentage)
        {
            lock (this)
            {
                if (CurrentPart != nPart)
                {
                    CurrentPart = nPart;
                    BytesUploaded += CurrentBytesUploaded;
                }
                if (MultiPartUploads)
                    CurrentBytesUploaded = nPosition;
                else BytesUploaded = nPosition;

                SpeedCalcEntry(nPosition);
                SSManifest.SetAwayMode();
                // Status is written at most once a second because progress can arrive far more
                // often.
                if ((DateTime.Now - LastStatusWriteTime).TotalMilliseconds > 1000)
                {
                    LastStatusWriteTime = DateTime.Now;
                    UpdateFileStatus();
                }

            }
        }

        /// <summary>
        /// In multipart mode a success adds the last part's bytes. In single-part mode a failure
        /// resets the count so the upload restarts, while a success keeps the last reported
        /// position.
        /// </summary>
        void UploadFinished(bool bSuccess)
        {
            Uploading = false;
            if (MultiPartUploads == true)
            {
                if (bSuccess)
                    BytesUploaded += CurrentBytesUploaded;
            }
            else
            {
                if (!bSuccess)
                    BytesUploaded = 0;
            }
            UpdateFileStatus();
        }
        void DownloadProgress(long nPosition, long nLength, int nPercentage)
        {
            // Goes through the BytesDownloaded setter, which resets the download when the value
            // differs from the destination's size on disk.
            BytesDownloaded = nPosition;
            SSManifest.SetAwayMode();
            UpdateFileStatus();

        }
        void DownloadFinished(bool bSuccess)
        {
            Downloading = false;
            // Fills in an unknown expected size with the bytes received, so later size checks have
            // a value.
            if (FileSize <= 0)
                FileSize = BytesDownloaded;
            UpdateFileStatus();
        }
        /// <summary>
        /// Only downloads are cancelled; an upload keeps running.
        /// </summary>
        public void Stop()
        {
            if (Downloading)
                CancelDownload();
        }
        /// <summary>
        /// Only sets flags; nothing here stops a transfer directly.
        /// </summary>
        public void CancelDownload()
        {
            this.DownloadCanceled = true;
            this.DownloadCancelComplete = false;
        }
        /// <summary>
        /// Clears any previous error first, because either status getter reports Error while a
        /// message is set and no transfer would start. An upload writes status and then starts
        /// unless Ready; a download starts unless it is Ready, Downloading or Stopped. Exceptions
        /// are logged and rethrown.
        /// </summary>
        public void Synchronize(bool bUpload)
        {
            try
            {
                Error = "";
                if (bUpload)
                {
                    UpdateFileStatus();
                    if (UploadStatus != UploadStatusCode.Ready)
                        UploadFile();
                }
                else
                    if (DownloadStatus != DownloadStatusCode.Ready &&
                        DownloadStatus != DownloadStatusCode.Downloading &&
                        DownloadStatus != DownloadStatusCode.Stopped)
                    DownloadFile();
            }
            catch (System.Exception ex)
            {
                LogEvent("Exception in SSFile:Synchronize for " + Name + ": " + ex.Message);
                throw ex;
            }
        }
        public long BytesPerSecond
        {
            get { return SpeedCalc.BytesPerSecond; }
        }
        public void SpeedCalcEntry(long nBytes)
        {
            SpeedCalc.AddEntry(nBytes);
        }
        /// <summary>
        /// Chooses a unit by size; 0 or a negative count gives "0 bytes". Examples: 2,684,354,560
        /// gives "2.5gb", 5,242,880 gives "5mb", 1536 gives "02kb" because {0:00} rounds 1.5 to two
        /// digits, and 5 gives "05 bytes".
        /// </summary>
        public static string GetFileSizeString(double byteCount)
        {
            string strFileSize = "0 bytes";

            if (byteCount >= 1073741824.0)
                strFileSize = String.Format("{0:##.#}", byteCount / 1073741824.0) + "gb";
            else if (byteCount >= 11048576.0)
                strFileSize = String.Format("{0:##.#}", byteCount / 1048576.0) + "mb";
            else if (byteCount >= 1048576.0)
                strFileSize = String.Format("{0:##.#}", byteCount / 1048576.0) + "mb";
            else if (byteCount >= 1024.0)
                strFileSize = String.Format("{0:00}", byteCount / 1024.0) + "kb";
            else if (byteCount > 0 && byteCount < 1024.0)
                strFileSize = String.Format("{0:00}", byteCount) + " bytes";
            return strFileSize;
        }
        public static string LoadFileIntoString(string strFileName)
        {
            // A missing file gives an empty string; otherwise the whole text is returned with
            // leading and trailing whitespace removed.
            if (!File.Exists(strFileName))
                return "";
            string text;
            using (var streamReader = new StreamReader(strFileName))
            {
                text = streamReader.ReadToEnd();
                streamReader.Close();
            }
            return text.Trim();
        }
        public void WriteStringToFile(string str2Write, string strFile)
        {
            // Appends one line, creating the file if it does not exist.
            using (StreamWriter writer = new StreamWriter(strFile, true))
                writer.WriteLine(str2Write);
        }

    }

}
