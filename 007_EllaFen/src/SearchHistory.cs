/*
 * Keeps searched texts newest first and stores them as XML under a Browser/History folder inside
 * the given data directory. The constructor sets that path, creating missing folders, and then
 * loads any saved file. Adding an entry does not save, removing one saves, and clearing deletes
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EllaFen
{
    public class SearchHistory
    {
        /// <summary>
        /// Static, so every instance shares it and the last SetDataPath call wins.
        /// </summary>
        public static string HistoryDataPath;
        object lockobject = new object();

        public SearchHistory(string datapath)
        {
            SetDataPath(datapath);
            Load();
        }

        public void SetDataPath(string dir)
        {
            string strPath = Path.Combine(dir, "Browser");
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);
            strPath = Path.Combine(strPath, "History");
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);
            HistoryDataPath = strPath;
        }

        public ObservableCollection<SearchEntry> History = new ObservableCollection<SearchEntry>();

        public void RemoveEntry(SearchEntry entry)
        {
            History.Remove(entry);
            Save();
        }

        /// <summary>
        /// An existing entry with identical text (case-sensitive) is returned unchanged. New texts
        /// go to index 0. Nothing is saved here.
        /// </summary>
        public SearchEntry AddOrUpdateEntry(string searchText )
        {
            SearchEntry searchEntry = new SearchEntry(searchText);
            SearchEntry user = History.Where(u => u.SearchText == searchText).FirstOrDefault();
            if (user == null)
            {
                History.Insert(0, searchEntry);
            }
            else  // found history entry for point
            {
                searchEntry = user;
            }
            return searchEntry;
        }

        public void Save()
        {
            try
            {
                lock (lockobject)
                {
                    // FileMode.Create overwrites any earlier file. Any exception is swallowed, so
                    // a failed save is silent.
                    FileStream file = new FileStream(XMLFilePath, FileMode.Create);
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<SearchEntry>));
                    serializer.WriteObject(file, History);
                    file.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public string XMLFilePath { get => Path.Combine(SearchHistory.HistoryDataPath, "searchhistory.xml"); }

        public void ClearHistory()
        {
            File.Delete(XMLFilePath);
            History.Clear();
        }

        public void Load()
        {
            if (!File.Exists(XMLFilePath))
                return;

            // The lock only serializes file access within this instance.
            lock (lockobject)
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<SearchEntry>));
                FileStream file = new FileStream(XMLFilePath, FileMode.Open);

                try
                {
                    object objbrsd = serializer.ReadObject(file);
                    // History is replaced by a new collection, so anything bound to the old one
                    // keeps showing it.
                    History = objbrsd as ObservableCollection<SearchEntry>;
                    file.Close();
                }
                catch (Exception)   // may have data contract mismatch on import if we changed the data!
                {
                    file.Close();
                    // An unreadable file is deleted, so the next start begins with an empty
                    // history.
                    File.Delete(XMLFilePath);
                }
            }
        }
    }
}
