/*
 * Holds one search query's saved state for DataContract serialization: the query text, the chosen
 * engine names, a visit count and first and last visit times, along with INotifyPropertyChanged
 * plumbing for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace EllaFen
{
    [DataContract]
    public class SearchEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Only DataMember members are serialized; DataContractSerializer skips constructors and
        /// initializers when reading, so a missing list may come back null.
        /// </summary>
        [DataMember] 
        public List<string> SelectedEngines { get; set; } = new List<string>();

        public SearchEntry(string searchText) { this.SearchText = searchText; }

        [DataMember]
        public string SearchText { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [DataMember]
        public int VisitCount { get; set; }

        [DataMember]
        public DateTime FirstVisit { get; set; }

        [DataMember]
        public DateTime LastVisit { get; set; }
    }
}
