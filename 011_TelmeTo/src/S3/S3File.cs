/*
 * Uploads a local file to an S3 bucket with the AWS SDK's TransferUtility, reporting progress and
 * completion through events and logging through a handler given at construction. The SSFile-based
 * constructor derives the local path (the upload source or the download destination, chosen by the
 * package's Upload flag), the file's name and length, the bucket, and the object key parsed from
 * the upload destination URL. UploadFile adds a skip-if-done check: a status file in a SyncUp
 * folder beside the source marks the file as uploaded, and it is written after a successful
 * upload. Upload builds the client and request and runs the transfer synchronously.
 */
using System;
using System.IO;
using Amazon;
using Amazon.S3;
using Amazon.S3.Transfer;

namespace TelmeTo.S3
{
    public class S3File
    {
        /// <summary>
        /// Supplies the bucket name and the access key pair that Upload passes to the S3 client.
        /// </summary>
        public S3Bucket Bucket;
        public string Key;
        public string FilePath;
        public string FileName;
        /// <summary>
        /// LocalFileInfo and FileLength are filled only by the SSFile-only constructor. FileLength
        /// stays 0 if the file does not exist at that point.
        /// </summary>
        FileInfo LocalFileInfo;
        FileStream Stream;
        bool RestrictAccess;
        SSFile SSFile;
        long FileLength;

        public event      UploadProgressEventHandler UploadProgress;
        public delegate   void UploadProgressEventHandler(
                                int nPart,
                                long nPosition,
                                long nLength,
                                int nPercentage);
        public event      UploadFinishedEventHandler UploadFinished;
        public delegate   void UploadFinishedEventHandler(bool bSuccess);

        public event      DownloadProgressEventHandler DownloadProgress;
        public delegate   void DownloadProgressEventHandler(
                                long nPosition,
                                long nLength,
                                int nPercentage);

        public event      DownloadFinishedEventHandler DownloadFinished;
        public delegate   void DownloadFinishedEventHandler(bool bSuccess);

        public event      SSManifest.LogEventHandler FireLogEvent;

        /// <summary>
        /// CurrentPart is not changed inside this class and is passed straight through to
        /// UploadProgress. m_nCurrentPart remembers the last part that was logged, so the progress
        /// handler logs once per part change instead of once per event.
        /// </summary>
        public int CurrentPart = 1;
        int m_nCurrentPart = -1;

        void LogEvent(string strEvent)
        {
            FireLogEvent(strEvent);
        }

        /// <summary>
        /// Binds an explicit bucket and key with no SSFile; FilePath is set later by UploadFile.
        /// </summary>
        public S3File(S3Bucket bucket, string strKey, SSManifest.LogEventHandler logevent)
        {
            Bucket = bucket;
            Key = strKey;
            FireLogEvent += logevent;
        }

        public S3File(SSFile ssfile, S3Bucket bucket, string strKey, SSManifest.LogEventHandler logevent)
        {
            SSFile = ssfile;
            Bucket = bucket;
            Key = strKey;
            FireLogEvent += logevent;
        }

        public S3File(SSFile ssfile, SSManifest.LogEventHandler logevent)
        {
            SSFile = ssfile;
            FireLogEvent += logevent;
            if (ssfile.Package.Upload)
                FilePath = ssfile.UploadSourcePath;
            else
                FilePath = SSFile.DownloadDestinationPath;

            LocalFileInfo = new FileInfo(FilePath);
            FileName = LocalFileInfo.Name;
            if (LocalFileInfo.Exists)
                FileLength = LocalFileInfo.Length;

            Bucket = SSFile.Package.Bucket;
            Key = S3URL.GetKeyFromURL(SSFile.UploadDestinationPath);
        }

        /// <summary>
        /// Returns true without uploading when the status file already exists. Returns false for a
        /// missing source file, or when writing the status file fails after a successful upload.
        /// </summary>
        public bool UploadFile(string strSourceFile, string strDestination)
        {
            FilePath = strSourceFile;
            if (!File.Exists(strSourceFile))
                return false;

            // For a source file C:\data\a.bin, the status file is C:\data\SyncUp\a.bin_status.log.
            string strStatusFile = Path.GetDirectoryName(strSourceFile) + "\\SyncUp\\" + Path.GetFileName(strSourceFile) + "_status.log";
            if (File.Exists(strStatusFile))
            {
                LogEvent(strSourceFile + " already uploaded to " + strDestination);
                return true;
            }

            LogEvent("Uploading " + strSourceFile + " to " + strDestination);
            bool bSuccess = Upload();
            if (bSuccess)
            {
                try
                {
                    // Without a bound SSFile no status file is written, so the skip check above
                    // cannot trigger on later calls.
                    if (SSFile != null)
                        SSFile.WriteStringToFile("ok", strStatusFile);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns true only if TransferUtility.Upload completes without throwing. ETag is then set
        /// to the text "not available" instead of a value from the server.
        /// </summary>
        public bool Upload()
        {
            // Used below for both the client timeout and the read/write timeout.
            int nTimeoutMinutes = 1;
            TransferUtilityConfig transferConfig = new TransferUtilityConfig();
            // Two parts upload at once. Files under 1,000,000 bytes go in a single request; larger
            // ones go in 5,242,880-byte parts. For example, a 12,000,000-byte file splits into
            // parts of 5,242,880, 5,242,880 and 1,514,240 bytes.
            transferConfig.ConcurrentServiceRequests = 2;
            transferConfig.MinSizeBeforePartUpload = 1000000;

            AmazonS3Config s3Config = new AmazonS3Config();
            s3Config.RegionEndpoint = RegionEndpoint.USEast1;
            S3Bucket.UseServiceUrl(s3Config);
            s3Config.Timeout = TimeSpan.FromMinutes(nTimeoutMinutes);
            s3Config.ReadWriteTimeout = TimeSpan.FromMinutes(nTimeoutMinutes);

            TransferUtility fileTransferUtility = new TransferUtility(new AmazonS3Client(Bucket.AccessKey, Bucket.SecretKey, s3Config), transferConfig);
            TransferUtilityUploadRequest uploadRequest = null;
            try
            {
                uploadRequest = new TransferUtilityUploadRequest();
                uploadRequest.BucketName = Bucket.BucketName;
                uploadRequest.Key = Key;
                uploadRequest.Metadata["filename"] = FileName;
                uploadRequest.Metadata["fileDesc"] = "mitaren upload";
                uploadRequest.CannedACL = S3CannedACL.PublicRead;
                uploadRequest.StorageClass = S3StorageClass.ReducedRedundancy;
                uploadRequest.FilePath = FilePath;
                uploadRequest.PartSize = 5242880; // 5 MB
                LogEvent("using TransferUtilityUploadRequest to upload " + FileName);
                // The SDK raises progress events during the transfer, and they are relayed through
                // the handler below.
                uploadRequest.UploadProgressEvent += uploadRequest_UploadPartProgressEvent;
                fileTransferUtility.Upload(uploadRequest);

                if (UploadFinished != null)
                    UploadFinished(true);
                if (SSFile != null)
                    SSFile.ETag = "not available";
                return true;
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                // Credential error codes get a specific hint in the log. Every S3 failure raises
                // UploadFinished(false) and returns false.
                if (amazonS3Exception.ErrorCode != null &&
                    (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") ||
                     amazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
                    LogEvent("amazonS3Exception: Please check the provided AWS Credentials.");
                else
                    LogEvent("amazonS3Exception:" + amazonS3Exception.Message);

                if (UploadFinished != null)
                    UploadFinished(false);
                return false;
            }
            catch (Exception e)
            {
                // Any other exception is reported the same way, with its message logged.
                if (UploadFinished != null)
                    UploadFinished(false);
                LogEvent(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless UploadProgress has a subscriber; the part-change log line and the
        /// size warning also happen only then.
        /// </summary>
        void uploadRequest_UploadPartProgressEvent(object sender, UploadProgressArgs e)
        {
            if (UploadProgress != null)
            {
                if (m_nCurrentPart != CurrentPart)
                {
                    m_nCurrentPart = CurrentPart;
                    LogEvent("UploadPartProgressEvent: CurrentPart=" + CurrentPart + " TransferredBytes=" + e.TransferredBytes + " TotalBytes=" + e.TotalBytes + " PercentDone=" + e.PercentDone);
                }
                // A TotalBytes above the length captured at construction means the file grew since
                // then, or FileLength was never set and is still 0.
                if (FileLength < e.TotalBytes)
                    LogEvent("file size less than total bytes");
                UploadProgress(CurrentPart, e.TransferredBytes, e.TotalBytes, e.PercentDone);
            }
        }
    }
}
