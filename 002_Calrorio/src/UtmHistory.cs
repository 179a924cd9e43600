/*
 * Remembers the values a user has committed for each UTM field and for destination URLs, newest
 * first and at most 25 per field, in utmhistory.xml in the UTM folder. AddOrUpdate turns the value
 * into a slug, while AddOrUpdateRaw only trims a URL; both move a known value to the front or
 * insert a new one, drop the oldest past the cap, and rewrite the whole file. Load runs in the
 * constructor and replaces the public collections, so callers should get them through GetEntries
 * after construction. NormalizeSlug is also the rule the view model uses when building links.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Calrorio
{
    public class UtmHistory
    {
        public string DataPath { get; private set; }
        public string XMLFilePath { get { return System.IO.Path.Combine(DataPath, "utmhistory.xml"); } }
        /// <summary>
        /// The cap is applied only when a new value is inserted; moving an existing one never
        /// changes the count.
        /// </summary>
        private const int MaxEntriesPerField = 25;

        // Single lock — covers Load and Save,
        // which serializes the same collections via List<T>(IEnumerable<T>).
        private object lockobject = new object();

        /// <summary>
        /// Load reassigns these fields, so references to them should be taken only after loading.
        /// </summary>
        public ObservableCollection<UtmHistoryEntry> SourceEntries = new ObservableCollection<UtmHistoryEntry>();
        public ObservableCollection<UtmHistoryEntry> MediumEntries = new ObservableCollection<UtmHistoryEntry>();
        public ObservableCollection<UtmHistoryEntry> CampaignEntries = new ObservableCollection<UtmHistoryEntry>();
        public ObservableCollection<UtmHistoryEntry> ContentEntries = new ObservableCollection<UtmHistoryEntry>();
        public ObservableCollection<UtmHistoryEntry> DestinationEntries = new ObservableCollection<UtmHistoryEntry>();

        public UtmHistory(string userDataPath)
        {
            DataPath = System.IO.Path.Combine(userDataPath, "UTM");

            if (!Directory.Exists(DataPath))
                Directory.CreateDirectory(DataPath);

            Load();
        }

        public ObservableCollection<UtmHistoryEntry> GetEntries(UtmField field)
        {
            switch (field)
            {
                case UtmField.Source: return SourceEntries;
                case UtmField.Medium: return MediumEntries;
                case UtmField.Campaign: return CampaignEntries;
                case UtmField.Content: return ContentEntries;
                case UtmField.Destination: return DestinationEntries;
                // An unknown field gets a new empty collection that belongs to nothing, so changes
                // to it are neither kept nor saved.
                default: return new ObservableCollection<UtmHistoryEntry>();
            }
        }

        public void AddOrUpdate(UtmField field, string rawValue)
        {
            string normalized = NormalizeSlug(rawValue);
            if (string.IsNullOrEmpty(normalized))
                return;

            var collection = GetEntries(field);
            // The match is exact on the slug, which is already lowercase, so "Reddit" and "reddit"
            // share one entry.
            var existing = collection.FirstOrDefault(e => e.Value == normalized);

            if (existing != null)
            {
                existing.LastUsed = DateTime.Now;
                // The entry moves to index 0 so the order stays newest first, matching its new
                // LastUsed.
                collection.Remove(existing);
                collection.Insert(0, existing);
            }
            else
            {
                var entry = new UtmHistoryEntry { Value = normalized, LastUsed = DateTime.Now };
                collection.Insert(0, entry);

                // With 25 entries, a new value makes 26, and the oldest one at the end is dropped.
                while (collection.Count > MaxEntriesPerField)
                    collection.RemoveAt(collection.Count - 1);
            }

            Save();
        }

        public void AddOrUpdateRaw(UtmField field, string rawValue)
        {
            if (string.IsNullOrWhiteSpace(rawValue))
                return;

            // All trailing slashes are removed, so "site/page/ " and "site/page" become one entry;
            // the match ignores case, and the spelling stored first is kept.
            string normalized = rawValue.Trim().TrimEnd('/');
            var collection = GetEntries(field);
            var existing = collection.FirstOrDefault(e => string.Equals(e.Value, normalized, StringComparison.OrdinalIgnoreCase));

            if (existing != null)
            {
                existing.LastUsed = DateTime.Now;
                collection.Remove(existing);
                collection.Insert(0, existing);
            }
            else
            {
                var entry = new UtmHistoryEntry { Value = normalized, LastUsed = DateTime.Now };
                collection.Insert(0, entry);

                while (collection.Count > MaxEntriesPerField)
                    collection.RemoveAt(collection.Count - 1);
            }

            Save();
        }

        public void RemoveEntry(UtmField field, UtmHistoryEntry entry)
        {
            var collection = GetEntries(field);
            collection.Remove(entry);
            Save();
        }

        // Normalize: lowercase, trim, whitespace to underscores, keep only a-z, 0-9, '_' and '-'
        public static string NormalizeSlug(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // Example: "  Spring Promo! v2" becomes "spring promo! v2", then "spring_promo!_v2",
            // then "spring_promo_v2". Whitespace becomes underscores before other characters are
            // removed, and letters outside a to z, accented ones included, are dropped.
            string result = input.Trim().ToLowerInvariant();
            result = Regex.Replace(result, @"\s+", "_");
            result = Regex.Replace(result, @"[^a-z0-9_\-]", "");
            return result;
        }

        public void Save()
        {
            try
            {
                lock (lockobject)
                {
                    // Copies into plain lists are serialized; the file is truncated and rewritten
                    // each time, and a failed write is ignored.
                    var data = new UtmHistoryData
                    {
                        SourceEntries = new List<UtmHistoryEntry>(SourceEntries),
                        MediumEntries = new List<UtmHistoryEntry>(MediumEntries),
                        CampaignEntries = new List<UtmHistoryEntry>(CampaignEntries),
                        ContentEntries = new List<UtmHistoryEntry>(ContentEntries),
                        DestinationEntries = new List<UtmHistoryEntry>(DestinationEntries),
                    };

                    var serializer = new DataContractSerializer(typeof(UtmHistoryData));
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

        public void Load()
        {
            // With no file, the empty collections stay.
            if (!File.Exists(XMLFilePath))
                return;

            lock (lockobject)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(UtmHistoryData));
                    using (var reader = new FileStream(XMLFilePath, FileMode.Open))
                    {
                        var data = serializer.ReadObject(reader) as UtmHistoryData;
                        if (data != null)
                        {
                            // A list missing from the file comes back as null and becomes an empty
                            // collection.
                            SourceEntries = new ObservableCollection<UtmHistoryEntry>(data.SourceEntries ?? new List<UtmHistoryEntry>());
                            MediumEntries = new ObservableCollection<UtmHistoryEntry>(data.MediumEntries ?? new List<UtmHistoryEntry>());
                            CampaignEntries = new ObservableCollection<UtmHistoryEntry>(data.CampaignEntries ?? new List<UtmHistoryEntry>());
                            ContentEntries = new ObservableCollection<UtmHistoryEntry>(data.ContentEntries ?? new List<UtmHistoryEntry>());
                            DestinationEntries = new ObservableCollection<UtmHistoryEntry>(data.DestinationEntries ?? new List<UtmHistoryEntry>());
                        }
                    }
                }
                catch (Exception)
                {
                    // An unreadable file is deleted and the collections stay as they were, so the
                    // next Save writes a new file.
                    File.Delete(XMLFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Layout of the history file: one plain list per field.
    /// </summary>
    [DataContract]
    public class UtmHistoryData
    {
        [DataMember]
        public List<UtmHistoryEntry> SourceEntries { get; set; }
        [DataMember]
        public List<UtmHistoryEntry> MediumEntries { get; set; }
        [DataMember]
        public List<UtmHistoryEntry> CampaignEntries { get; set; }
        [DataMember]
        public List<UtmHistoryEntry> ContentEntries { get; set; }
        [DataMember]
        public List<UtmHistoryEntry> DestinationEntries { get; set; }
    }

    /// <summary>
    /// Only Value and LastUsed are written to the file; change events let bound views update when
    /// LastUsed is changed.
    /// </summary>
    [DataContract]
    public class UtmHistoryEntry : INotifyPropertyChanged
    {
        private string _value;
        private DateTime _lastUsed;

        [DataMember]
        public string Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }
        [DataMember]
        public DateTime LastUsed { get { return _lastUsed; } set { _lastUsed = value; OnPropertyChanged("LastUsed"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
