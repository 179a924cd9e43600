/*
 * Wraps one S3 bucket for the rest of the program. The S3Bucket constructor builds an
 * AmazonS3Client for the US East 1 region, or for the path-style endpoint in S3URL.ServiceUrl when
 * one is set, and creates the bucket if the account's bucket list lacks it. After construction,
 * GetFileList lists keys on a BackgroundWorker and reports them through the GetFileListCompleted
 * event, RemoveFile deletes one key, and GetURL builds signed or unsigned links through S3URL.
 * S3Credentials holds the access and secret keys, which the bucket reads back through its own
 * AccessKey and SecretKey properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.S3.IO;
using System.ServiceModel;

namespace TelmeTo.S3
{
    public class S3Bucket
    {
        /// <summary>
        /// Public, built once in the constructor and used by every request method in this class.
        /// </summary>
        public AmazonS3Client s3Client;
        private string m_strBucketName;
        private S3Credentials m_credentials;

        public string BucketName
        {
            // Every request uses the lower-cased name, so "MyFiles" is sent as "myfiles"; the
            // field itself keeps the casing it was given.
            get { return m_strBucketName.ToLower(); }
            set { m_strBucketName = value; }
        }

        public string AccessKey
        {
            get { return m_credentials.AccessKey; }
        }
        public string SecretKey
        {
            get { return m_credentials.SecretKey; }
        }


        public S3Bucket(string strBucketName, S3Credentials credentials)
        {
            try
            {
                // Stored first because AccessKey and SecretKey read through m_credentials when the
                // client credentials are built below.
                m_credentials = credentials;

                AmazonS3Config Config = new AmazonS3Config();
                Config.RegionEndpoint = Amazon.RegionEndpoint.USEast1;
                // Runs before the client is created so the client is built with any endpoint
                // override already in Config.
                UseServiceUrl(Config);

                BasicAWSCredentials awsCredentials = new BasicAWSCredentials(AccessKey, SecretKey);
                s3Client = new AmazonS3Client(awsCredentials, Config);

                BucketName = strBucketName;
                ListBucketsResponse response = s3Client.ListBuckets();
                for (int i = 0; i < response.Buckets.Count; i++)
                {
                    // The match is on the name exactly as passed in; a match returns without
                    // creating anything.
                    if (response.Buckets[i].BucketName == strBucketName)
                        return;
                }

                // Reached only when no listed bucket matched; creates the bucket under the
                // lower-cased name in US East 1.
                PutBucketRequest request = new PutBucketRequest();
                request.BucketName = BucketName;
                request.BucketRegion = S3Region.USEast1;
                s3Client.PutBucket(request);

            }
            catch (AmazonS3Exception s3Exception)
            {
                throw s3Exception;
            }

        }

        /// <summary>Points the config at the local store of S3URL.ServiceUrl (path style) when that is set.</summary>
        public static void UseServiceUrl(AmazonS3Config config)
        {
            // A null or empty ServiceUrl leaves the config on the region endpoint set by the
            // caller.
            if (string.IsNullOrEmpty(S3URL.ServiceUrl)) return;
            config.ServiceURL = S3URL.ServiceUrl;
            // Path style puts the bucket in the URL path (host/bucket/key) instead of in the host
            // name.
            config.ForcePathStyle = true;
        }

        public delegate void GetFileListCompletedEventHandler(ArrayList FileList);
        public event GetFileListCompletedEventHandler GetFileListCompleted;

        public void GetFileList(string strFilter)
        {
            // Returns at once; the key list arrives later through GetFileListCompleted.
            BackgroundWorker bwUpload = new BackgroundWorker();
            bwUpload.DoWork += new DoWorkEventHandler(CallListObjects);
            bwUpload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwUpload_RunWorkerCompleted);
            bwUpload.RunWorkerAsync(strFilter);
        }

        /// <summary>
        /// Written by CallListObjects on the worker thread and read by the completion handler; each
        /// GetFileList call overwrites it.
        /// </summary>
        ListObjectsResponse Response;
        private void CallListObjects(object obj, DoWorkEventArgs e)
        {
            try
            {
                // The worker argument is the filter from GetFileList, used as a key prefix: "img/"
                // lists only keys that begin with "img/".
                string prefix = (string)e.Argument;
                ListObjectsRequest request = new ListObjectsRequest();
                request.BucketName = this.BucketName;
                request.Prefix = prefix;
                // Any exception from the call is caught below and leaves Response null.
                Response = s3Client.ListObjects(request);
            }
            catch { Response = null; }
        }

        private void bwUpload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ArrayList FileList = new ArrayList();
            // A null Response still raises the event, with an empty ArrayList.
            if (Response != null)
            foreach (S3Object obj in Response.S3Objects)
            {
                FileList.Add(obj.Key);
            }
            // Invoked with no subscriber check, so a handler must be attached before GetFileList
            // is called.
            GetFileListCompleted(FileList);
        }

        public bool RemoveFile(string strKey)
        {
            DeleteObjectRequest request = new DeleteObjectRequest();
            request.Key = strKey;
            request.BucketName = this.BucketName;
            // Exceptions from DeleteObject propagate to the caller; the true below is returned
            // only after the call completes.
            s3Client.DeleteObject(request);

            return true;
        }

        public string GetURL(string strKey, bool bSigned)
        {
            // Signed links come from S3URL.GetSignedUrl using the stored keys and a fixed expiry;
            // unsigned links carry only bucket and key.
            if (bSigned)
                return S3URL.GetSignedUrl(BucketName, strKey, new DateTime(2030, 10, 16), AccessKey, SecretKey, false);
            else
                return S3URL.GetUnsignedURL(BucketName, strKey);
        }
    }

    public class S3Credentials : SSCredentials
    {
        private string m_strAccessKey;
        private string m_strSecretKey;

        public string AccessKey
        {
            get { return m_strAccessKey; }
            // Private setters leave the constructor as the only place the keys are assigned.
            private set { m_strAccessKey = value; }
        }

        public string SecretKey
        {
            get { return m_strSecretKey; }
            private set { m_strSecretKey = value; }
        }

        public S3Credentials(string strAccessKey, string strSecretKey)
            : base(TransportTypes.S3)
        {
            // The base constructor already receives TransportTypes.S3; this assigns the same value
            // to the property again.
            TransportType = TransportTypes.S3;

            AccessKey = strAccessKey;
            SecretKey = strSecretKey;
        }
    }
}
