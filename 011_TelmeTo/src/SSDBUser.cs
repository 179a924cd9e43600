/*
 * Looks up a user record keyed by email address in the "Users" SimpleDB domain, and creates one
 * holding a DateAdded attribute when none exists. The constructor first makes sure the domain
 * exists and then runs a select for the item. It then either writes a new record, leaving NewUser
 * true, or reads DateAdded from the stored attributes and clears NewUser. SetupCredentials builds
 * S3 credentials, a bucket name and an upload URL from the static keys on SSCredentials, and it
 * does nothing when either key is empty.
 */
using Amazon.SimpleDB.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;
using System.IO;
using System.Globalization;
using TelmeTo.S3;
using System.Net;

using System.Net.Http;
using Microsoft.Win32;
using System.ServiceModel;
using System.ServiceModel.Security;
using Path = System.IO.Path;

namespace TelmeTo
{
    public class SSDBUser : SSDBClient
    {
        public S3Bucket Bucket;
        public SSCredentials Credentials;
        private static string DomainName = "Users";
        private string UploadDestinationPath;
        private bool NewUser = true;
        private DateTime DateAdded;

        public String UploadFolder;
        private string BucketName;

        public SSDBUser(String strEmailAddress, SSManifest.LogEventHandler LogEvent) : base(LogEvent)
        {

            

            CreateDomain(DomainName);

            // Single quotes are doubled so an address containing one stays inside the quoted
            // literal. A null address is queried as an empty name.
            string strQuery = "Select * From Users Where itemName() ='" + (strEmailAddress ?? string.Empty).Replace("'", "''") + "'";
            SelectResponse response = GetSelectResult(strQuery);
            if (response.Items.Count == 0) {
                AddNewUserRecord(strEmailAddress);
            }
            else {
                this.NewUser = false;
                Item item = response.Items[0];
                LogEvent("Retreived Record for " + strEmailAddress);

                foreach (Amazon.SimpleDB.Model.Attribute att in item.Attributes) {

                    if (att.Name == "DateAdded") {
                        // Tries the current culture first, then the invariant culture. A date that
                        // neither accepts leaves DateAdded at its default value.
                        if (!DateTime.TryParse(att.Value, out DateAdded))
                            DateTime.TryParse(att.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateAdded);
                        LogEvent("Date Added:" + DateAdded.ToString());
                    }
                    else {
                        // Any attribute other than DateAdded ends the constructor at once, so
                        // attributes listed after it are never read.
                        return;
                    }

                }


            }
        }

        private void AddNewUserRecord(string strEmailAddress) {
            Amazon.SimpleDB.Model.PutAttributesRequest request = new Amazon.SimpleDB.Model.PutAttributesRequest();
            request.DomainName = DomainName;
            request.ItemName = strEmailAddress;
            // The date is stored with the current culture's ToString format, which is why the
            // constructor tries a current-culture parse first.
            request.Attributes.Add(new Amazon.SimpleDB.Model.ReplaceableAttribute { Name="DateAdded", Value=DateTime.Now.ToString()});
            PutAttributesResponse response = SimpleDBClient.PutAttributes(request);
            LogEvent("Added Record for " + strEmailAddress);
        }

        public static SSDBUser GetUser(String strEmailAddress, SSManifest.LogEventHandler LogEvent) {
            return new SSDBUser(strEmailAddress, LogEvent);
        }


       
        /// <summary>
        /// Reads through Credentials, which this class assigns only in SetupCredentials. Until then
        /// the getter throws a NullReferenceException.
        /// </summary>
        public SSCredentials.TransportTypes TransportType { get {
                return this.Credentials.TransportType;
            } }
      
        private void SetupCredentials() {
            String AWSAccesKey = SSCredentials.AWSS3AccessKey;
            String AWSSecretkey = SSCredentials.AWSS3Key;
            if (!String.IsNullOrEmpty(AWSAccesKey) && !String.IsNullOrEmpty(AWSSecretkey)) {
                this.Credentials = new S3Credentials(AWSAccesKey, AWSSecretkey);
                BucketName = "TelmeTo";
                // Built from UploadFolder as it stands when this runs, so UploadFolder must
                // already be set to get a folder-specific URL.
                UploadDestinationPath = S3URL.GetUnsignedURL(BucketName, UploadFolder);
            }
        }
    }

}
