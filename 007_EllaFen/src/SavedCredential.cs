/*
 * A serializable record of one saved login: where it applies, the username and password, the page
 * field ids they came from, and when it was saved, last used and how often.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace EllaFen
{
    [DataContract]
    public class SavedCredential : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public DateTime DateSaved { get; set; }

        [DataMember]
        public DateTime LastUsed { get; set; }

        [DataMember]
        public int UseCount { get; set; }

        // keep track of how we got it just for debugging
        [DataMember]
        public string PasswordFieldId { get; set; }

        [DataMember]
        public string UsernameFieldId { get; set; }



        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults apply only to new
        /// credentials. A fresh Id is made and both times are stamped in local time.
        /// </summary>
        public SavedCredential()
        {
            Id        = Guid.NewGuid().ToString();
            DateSaved = DateTime.Now;
            LastUsed = DateTime.Now;
            UseCount = 0;
        }

    }
}
