using System;

namespace Calrorio
{
    /// <summary>
    /// One message of a chat conversation, as ChatConversation stores it in the contact's JSON file.
    /// Timestamp is UTC; a new message gets a new ID and the current time.
    /// </summary>
    public class ChatMessage
    {
        public string ID { get; set; } = Guid.NewGuid().ToString("N");

        public string SenderID { get; set; }

        public string SenderName { get; set; }

        public string Text { get; set; }

        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public ChatMessageType Type { get; set; }

        /// <summary>VideoCall: thumbnail; CallRequest: join URL; VeamLink: package ID.</summary>
        public string ReferenceID { get; set; }

        /// <summary>CallRequest: caller's avatar; VeamLink: thumbnail.</summary>
        public string ReferenceType { get; set; }

        public bool IsRead { get; set; }
    }
}
