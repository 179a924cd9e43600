/*
 * Keeps the user's saved share links in memory, newest first, and copies the whole list to
 * sharelinks.xml in the UTM folder after each change. The constructor creates the folder and loads
 * the file; Add and MarkPosted change the list and then rewrite the file through Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Calrorio
{
    public class ShareLinkStore
    {
        private readonly string _dataPath;
        public string XMLFilePath { get { return System.IO.Path.Combine(_dataPath, "sharelinks.xml"); } }
        private readonly object _lock = new object();
        private List<SavedShareLink> _links = new List<SavedShareLink>();

        public ShareLinkStore(string userDataPath)
        {
            _dataPath = System.IO.Path.Combine(userDataPath, "UTM");
            if (!Directory.Exists(_dataPath))
                Directory.CreateDirectory(_dataPath);
            Load();
        }

        public void Add(SavedShareLink link)
        {
            // Inserting at index 0 keeps the list newest first, the order GetAll returns.
            _links.Insert(0, link);
            Save();
        }

        public void MarkPosted(SavedShareLink link)
        {
            // Local time, unlike the UTC time that ShareLinkApiClient sends.
            link.PostedAt = DateTime.Now;
            Save();
        }

        public IReadOnlyList<SavedShareLink> GetAll()
        {
            // A read-only view over the live list, so later Adds appear in it.
            return _links.AsReadOnly();
        }

        public void Save()
        {
            try
            {
                lock (_lock)
                {
                    // A copy taken under the lock is serialized; FileMode.Create truncates the old
                    // file, and a failed write is ignored, so the in-memory list is left as the
                    // only record.
                    var data = new SavedShareLinkData { Links = new List<SavedShareLink>(_links) };
                    var serializer = new DataContractSerializer(typeof(SavedShareLinkData));
                    using (var writer = new FileStream(XMLFilePath, FileMode.Create))
                    {
                        serializer.WriteObject(writer, data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing file, or one with no links, keeps the current list; a file that cannot be read
        /// is deleted, so the next Save writes a new one.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(XMLFilePath))
                return;

            lock (_lock)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(SavedShareLinkData));
                    using (var reader = new FileStream(XMLFilePath, FileMode.Open))
                    {
                        var data = serializer.ReadObject(reader) as SavedShareLinkData;
                        if (data?.Links != null)
                        {
                            _links = data.Links;
                        }
                    }
                }
                catch (Exception)
                {
                    File.Delete(XMLFilePath);
                }
            }
        }
    }
}
