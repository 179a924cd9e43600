/*
 * Keeps the browser's saved logins in an observable collection and mirrors it to credentials.xml
 * under <dir>/Browser/Credentials with DataContractSerializer. The constructor sets the path
 * before loading because Load and Save both read XMLFilePath. Lookups search only the in-memory
 * collection. Add/update, delete and clear each write the whole collection back through Save. If
 * the file cannot be read, it is copied to a timestamped .bak; if that copy also fails, saving is
 * switched off for this instance so the unreadable file is not overwritten.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    public class BrowserCredentialManager
    {
        public ObservableCollection<SavedCredential> Credentials { get; private set; }
        public string XMLFilePath { get; private set; }
        private object lockObject = new object();
        /// <summary>
        /// Set only by Load when an unreadable file could not be backed up; once true, Save returns
        /// without writing.
        /// </summary>
        private bool keepExistingFile = false;
       
        public BrowserCredentialManager(string userDataDir)
        {
            Credentials = new ObservableCollection<SavedCredential>();     
            SetDataPath(userDataDir);
            Load();
        }

        /// <summary>
        /// Static, so it holds the folder from the most recent SetDataPath call of any instance,
        /// while XMLFilePath is kept per instance.
        /// </summary>
        public static string CredentialsDataPath;
        public void SetDataPath(string dir)
        {
            // create directories if they do not exist
            var mitarenBrowserDir = Path.Combine(dir, "Browser");
            if (!Directory.Exists(mitarenBrowserDir))
            {
                Directory.CreateDirectory(mitarenBrowserDir);
            }

            var datapath = Path.Combine(mitarenBrowserDir, "Credentials");
            if (!Directory.Exists(datapath))
            {
                Directory.CreateDirectory(datapath);
            }

            CredentialsDataPath = datapath;
            XMLFilePath = System.IO.Path.Combine(datapath, "credentials.xml");
        }
        
        public void Load()
        {
            if (!File.Exists(XMLFilePath))
            {
                return;
            }

            try
            {
                lock (lockObject)
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<SavedCredential>));
                    using (FileStream fileIn = new FileStream(XMLFilePath, FileMode.Open))
                    {
                        object readObject = serializer.ReadObject(fileIn);
                        // Replaces the collection object rather than filling the existing one, so
                        // anything bound to the earlier Credentials instance still sees the old
                        // collection.
                        Credentials = readObject as ObservableCollection<SavedCredential>;
                    }
                }
            }
            catch (Exception)
            {
                Credentials = new ObservableCollection<SavedCredential>();
                try
                {
                    // The timestamp has one-second resolution and overwrite is true, so two failed
                    // loads within the same second leave a single backup.
                    File.Copy(XMLFilePath, XMLFilePath + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak", true);
                }
                catch (Exception)
                {
                    keepExistingFile = true;
                }
            }
        }
        
        public void Save()
        {
            if (keepExistingFile)
            {
                return;
            }
            // Any write error is ignored and the in-memory collection stays as it is.
            try
            {
                lock (lockObject)
                {
                    using (FileStream fileOut = new FileStream(XMLFilePath, FileMode.Create))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<SavedCredential>));
                        serializer.WriteObject(fileOut, Credentials);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
      
        public SavedCredential GetCredentialForDomain(string domain)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return null;
            }
           
            var credential = Credentials.FirstOrDefault(c => c.Domain == domain);
            if (credential != null)
            {
                return credential;
            }
            
            if (!domain.StartsWith("www."))
            {
                credential = Credentials.FirstOrDefault(c => c.Domain == "www." + domain);
                if (credential != null)
                {
                    return credential;
                }
            }
         
            if (domain.StartsWith("www."))
            {
                var domainWithoutWww = domain.Substring(4);
                credential = Credentials.FirstOrDefault(c => c.Domain == domainWithoutWww);
                if (credential != null)
                {
                    return credential;
                }
            }
            
            return null;
        }
        
        public void AddOrUpdateCredential(SavedCredential credential)
        {
            if (credential == null)
            {
                return;
            }          
            
            // Look for existing credential with same domain and username
            var existing = Credentials.FirstOrDefault(c => 
                c.Domain == credential.Domain && 
                c.Username == credential.Username);
            
            // A matched entry keeps its Id and object identity; only the password, field ids, Url
            // and usage figures change. A new credential is added exactly as passed in, with no
            // LastUsed or UseCount update.
            if (existing != null)
            {
                existing.Password = credential.Password;
                existing.LastUsed = DateTime.Now;
                existing.UseCount++;
                existing.PasswordFieldId = credential.PasswordFieldId;
                existing.UsernameFieldId = credential.UsernameFieldId;
                existing.Url = credential.Url;
            }
            else
            {
                // Add new credential
                Credentials.Add(credential);
            }
            
            Save();
        }
      
        public void DeleteCredential(string id)
        {
            // Only the first entry with this Id is removed, and the file is rewritten only when
            // something was actually removed.
            var credential = Credentials.FirstOrDefault(c => c.Id == id);
            if (credential != null)
            {
                Credentials.Remove(credential);
                Save();
            }
        }

        public void ClearAll()
        {
            // Save then writes an empty collection to the file rather than deleting it.
            Credentials.Clear();
            Save();
        }
    }
}
