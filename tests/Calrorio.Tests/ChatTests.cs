using System;
using Xunit;

namespace Calrorio.Tests
{
    // Call-request expiry of the chat (ChatStorage.cs, ChatMessageViewModel). ChatConversation's load and save,
    // ChatViewModel and AddressBook reach App (a WPF Application) or hold WPF fields, so they do not run under Mono.
    public class ChatTests
    {
        [Fact]
        public void CallRequestIsLiveForTwoMinutes()
        {
            // Stored as LobbyPage stores an incoming call: no timestamp given.
            var incoming = new ChatMessageViewModel(new ChatMessage { SenderID = "u2", Type = ChatMessageType.CallRequest, Text = "Video call" });
            var old = new ChatMessageViewModel(new ChatMessage { Type = ChatMessageType.CallRequest, Timestamp = DateTime.UtcNow.AddMinutes(-3) });

            Assert.False(incoming.IsCallExpired);
            Assert.True(old.IsCallExpired);
        }

        [Fact]
        public void ForcedOrNonCallMessagesCountAsExpired()
        {
            var request = new ChatMessageViewModel(new ChatMessage { Type = ChatMessageType.CallRequest });
            var text = new ChatMessageViewModel(new ChatMessage { Type = ChatMessageType.Text });
            string raised = null;
            request.PropertyChanged += (s, e) => raised += e.PropertyName + ";";

            request.ForceExpired = true;

            Assert.True(request.IsCallExpired);
            Assert.Contains("IsCallExpired;", raised);
            Assert.True(text.IsCallExpired);
        }
    }
}
