using System;
using System.Runtime.Serialization;

namespace EmailLibrary
{
    /// <summary>
    /// A message recently exchanged with a contact (EmailContact.RecentEmails).
    /// </summary>
    [DataContract]
    public class RecentEmail
    {
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string Id { get; set; }
    }
}
