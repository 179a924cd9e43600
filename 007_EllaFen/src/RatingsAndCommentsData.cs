/*
 * Holds a user's rating, comment, category and tags for one web page, together with page details
 * copied from a WebPageData, as a data contract for serialization. The constructor assigns
 * WebPageData, whose setter copies the page's url, thumbnail, share subject and description into
 * serialized properties, while WebPageData itself is not a data member. IsDirty tells whether the
 * user has entered anything. Of all the members, only the tag methods raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace EllaFen
{
    [DataContract]
    public class RatingsAndCommentsData : INotifyPropertyChanged
    {
        public RatingsAndCommentsData(WebPageData webPageData, string action = "rate")
        {
            WebPageData = webPageData;
            Action = action;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged(string property)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(property));
        }

        WebPageData _WebPageData = null;
        public WebPageData WebPageData
        {
            get => _WebPageData;
            set
            {
                _WebPageData = value;
                // A null page is stored, and the previously copied fields keep their values.
                if (_WebPageData == null)
                    return;
                Url = _WebPageData.Url;
                Thumbnail = _WebPageData.Thumbnail;
                Subject = _WebPageData.ShareSubject;
                Description = _WebPageData.Description;
            }
        }

        [DataMember] public string Thumbnail { get; set; }
        [DataMember] public string Subject { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Url { get; set; }

        /// <summary>
        /// Any one input counts. For example, no comment, category or tags with Stars 0 gives
        /// false, while Stars 1 alone gives true.
        /// </summary>
        public bool IsDirty()
        {
            if (!string.IsNullOrEmpty(Comments))
                return true;

            if (!string.IsNullOrEmpty(Category))
                return true;

            if (Tags.Count > 0)
                return true;

            if (Stars > 0)
                return true;

            return false;
        }

        [DataMember]
        public List<string> Tags
        {
            get
            {
                return _Tags;
            }
            set
            {
                _Tags = value;
            }
        }

        List<string> _Tags = new List<string>();

        /// <summary>
        /// A duplicate tag is not added twice, but PropertyChanged is still raised.
        /// </summary>
        public void AddTag(string tag)
        {
            if (!_Tags.Contains(tag))
                _Tags.Add(tag);
            OnPropertyChanged("Tags");

        }

        public void RemoveTag(string tag)
        {
            // Removing a tag that is absent changes nothing but still notifies.
            _Tags.Remove(tag);
            OnPropertyChanged("Tags");
        }

        [DataMember] public string Comments { get; set; }
        [DataMember] public string Category  { get; set; }
        [DataMember] public int Stars { get; set;}

        [DataMember] public string Action { get; set; }
    }

}
