/*
 * Wraps either a Contact or an SSChannel as one row of the lobby list, copying its ID and Name and
 * holding the sort keys LastContact, LastNotification and NotificationFlag. For a contact, both
 * times start from the newest write time of a file in that contact's chat storage folder, and both
 * are written through to the Contact. NotificationFlag drives two derived display values, and its
 * setter raises change events for all three.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    public class LobbyListItem : INotifyPropertyChanged
    {
        private Contact _Contact = null;
        private SSChannel _Channel = null;
        DateTime _LastContact;
        DateTime _SortOrder;
        bool _NotificationFlag;

        public Contact Contact
        {
            get
            {
                return _Contact;
            }
        }
        public SSChannel Channel
        {
            get
            {
                return _Channel;
            }
        }

        /// <summary>
        /// Reads through to the contact. A channel item returns default(DateTime), which is below
        /// any real time in a descending sort on this key. The setter stores the value only for
        /// contacts but raises the change event in both cases.
        /// </summary>
        public DateTime LastNotification
        {
            get
            {
                if (_Contact == null)
                {
                    return new DateTime();
                }
                return _Contact.LastNotification;
            }
            set
            {
                if (_Contact != null)
                {
                    _Contact.LastNotification = value;
                }
                OnPropertyChanged("LastNotification");
            }
        }

        /// <summary>
        /// Order matters: ID must be set before GetLastNotification runs, because that method
        /// builds the chat folder path from ID. LastNotification and LastContact then both take the
        /// newest chat file time, and both setters write it onto the contact.
        /// </summary>
        public LobbyListItem(Contact contact)
        {
            _Channel = null;
            _Contact = contact;
            _Contact.PropertyChanged += PropertyChanged;
            ID = contact.ID;
            Name = contact.Name;
            LastNotification = GetLastNotification();
            LastContact = LastNotification;
        }


        /// <summary>
        /// Returns the latest LastWriteTime among the files directly inside the chat storage
        /// folder; subfolders are not searched. When the folder is missing or holds no files it
        /// returns default(DateTime).
        /// </summary>
        private DateTime GetLastNotification()
        {
            DirectoryInfo dir = new DirectoryInfo(App.GetChatStoragePath(ID));
            if (!dir.Exists)
            {
                return new DateTime();
            }
            var latestFile = dir.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
            if (latestFile != null)
            {
                return latestFile.LastWriteTime;
            }
            return new DateTime();
        }


        /// <summary>
        /// A channel item takes LastContact from the channel's latest package update time,
        /// converted with ToLocalTime. Its LastNotification stays at the default value.
        /// </summary>
        public LobbyListItem(SSChannel channel)
        {
            _Contact = null;
            _Channel = channel;
            _Channel.PropertyChanged += PropertyChanged;
            LastContact = _Channel.LatestPackageUpdateTime.ToLocalTime();
            ID = _Channel.ID;
            Name = _Channel.Name;
        }



        /// <summary>
        /// Uses the contact's own avatar when it is set. Otherwise a channel item uses the
        /// channel's Avatar URI, or a default channel image when that is empty, and any other item
        /// uses the generic avatar. A contact without an avatar therefore gets the generic image. A
        /// new BitmapImage is created on every read, and the Uri constructor throws unless
        /// Channel.Avatar is an absolute URI.
        /// </summary>
        public ImageSource AvatarImage
        {
            get
            {
                if (Contact != null && Contact.AvatarImage != null)
                {
                    return Contact.AvatarImage;
                }
                if (Channel != null)
                {
                    if (!string.IsNullOrEmpty(Channel.Avatar))
                    {
                        return new BitmapImage(new Uri(Channel.Avatar));
                    }
                    return new BitmapImage(new Uri(App.GetImagePath("lighthouse-newchannel.jpg")));
                }
                return new BitmapImage(new Uri(App.GetImagePath("avatar.png")));
            }
        }

        public string Name { get; set; }
        public string ID { get; set; }

        /// <summary>
        /// Mirrors the value into the contact; a channel item keeps it only here.
        /// </summary>
        public DateTime LastContact
        {
            get
            {
                return _LastContact;
            }
            set
            {
                _LastContact = value;
                if (Contact != null)
                {
                    Contact.LastContact = value;
                }
            }
        }

        public DateTime SortOrder
        {
            get { return _SortOrder; }
            set { _SortOrder = value; OnPropertyChanged("SortOrder"); }
        }

        /// <summary>
        /// Also raises events for the two derived properties, because they are computed from this
        /// flag and have no setters. Without those events, bound visibility and border thickness
        /// would not refresh.
        /// </summary>
        public bool NotificationFlag
        {
            get { return _NotificationFlag; }
            set
            {
                _NotificationFlag = value;
                OnPropertyChanged("NotificationFlag");
                OnPropertyChanged("NotificationFlagVisibility");
                OnPropertyChanged("NotificationBorderThickness");
            }
        }

        public Visibility NotificationFlagVisibility
        {
            get
            {
                if (NotificationFlag)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// A flagged item gets a border of 5 instead of 1.
        /// </summary>
        public double NotificationBorderThickness
        {
            get
            {
                if (NotificationFlag)
                {
                    return 5;
                }
                return 1;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
