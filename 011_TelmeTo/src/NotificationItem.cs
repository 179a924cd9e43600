using System;
using System.Runtime.Serialization;

namespace TelmeTo
{
    /// <summary>
    /// A data contract class that represents a single notification item.
    /// This will be serialized to XML for the notification summary file.
    /// </summary>
    [DataContract(Name = "NotificationItem")]
    public class NotificationItem
    {
        /// <summary>
        /// A unique identifier for this notification
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        
        /// <summary>
        /// The main title of the notification (e.g., video title)
        /// </summary>
        [DataMember]
        public string Title { get; set; }
        
        /// <summary>
        /// Additional detail for the notification (e.g., download progress)
        /// </summary>
        [DataMember]
        public string Subtitle { get; set; }
        
        /// <summary>
        /// The timestamp when this notification was created
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }
        
        /// <summary>
        /// Indicates the source of this notification (e.g., "YouTube", "AWS", "R2")
        /// </summary>
        [DataMember]
        public string Source { get; set; }
        
        /// <summary>
        /// The specific source detail (e.g., channel name, operation)
        /// </summary>
        [DataMember]
        public string SourceDetail { get; set; }
        
        /// <summary>
        /// Indicates whether this notification has been read
        /// </summary>
        [DataMember]
        public bool IsRead { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationItem"/> class.
        /// </summary>
        public NotificationItem()
        {
        }
    }
}
