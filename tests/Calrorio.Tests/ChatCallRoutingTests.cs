using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TelmeTo;
using TelmeTo.ServiceReference;
using Xunit;

namespace Calrorio.Tests
{
    // A chat message from A to B as the program sends and takes it: PushNotificationManager builds it, A's 011 client
    // sends it to the web-service stand-in, B's sync fetches it with B's contacts (StatusPage.SyncNow), and the lobby's
    // test (PushNotificationManager.IsChatMessage) decides the bubble. SendChatMessage itself, SyncNotifications,
    // HandleDrop and the lobby reach App or WPF types, which do not load under Mono; so do the call senders
    // (ChatRoomPage, IncomingCallNotification) and the lobby's Meeting routing of call signals.
    public class ChatCallRoutingTests : IDisposable
    {
        readonly TelmeToServiceStandIn.TelmeToServiceStandIn _service = new TelmeToServiceStandIn.TelmeToServiceStandIn();

        public ChatCallRoutingTests()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            SSManifest.ServiceAddress = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/TelmeToService.svc";
            l.Stop();
            _service.Start(SSManifest.ServiceAddress);
        }

        public void Dispose() { _service.Dispose(); }

        // As StatusPage.Logon: the account, then the user with the hashed password on this installation.
        static TelmeToUser LogOn(TelmeToServiceClient client, string name)
        {
            string email = name + "-" + Guid.NewGuid().ToString("N") + "@example.org";
            client.NewUser(email, "hash-" + name, name);
            return client.GetUser(email, "hash-" + name, "inst-" + name, DateTime.Now.AddDays(-30), DateTime.Now);
        }

        [Fact]
        public void ChatMessageFromAReachesBAsABubble()
        {
            TelmeToServiceClient clientA = SSManifest.GetServiceClient(), clientB = SSManifest.GetServiceClient();
            TelmeToUser a = LogOn(clientA, "ann"), b = LogOn(clientB, "bob");

            // As SendChatMessage, from A's chat room with B.
            TelmeToPushNotification pushNotification = PushNotificationManager.NewChatMessage("hello Bob");
            pushNotification.ChatRoomID = b.ID;
            pushNotification.SenderInstallationID = "inst-ann";
            pushNotification.SenderUserID = a.ID;
            pushNotification.SenderEmail = a.EmailAddress;
            pushNotification.SenderName = a.Name;
            pushNotification.RecipientUserID = new[] { b.ID };
            pushNotification.Status = TelmeToPushNotification.StatusEnum.PushNotificationSent;
            pushNotification.DateCreated = DateTime.UtcNow;
            pushNotification.Result = new TelmeToDBResult { Results = TelmeToDBResults.Success, Message = "sending..." };
            TelmeToPushNotification echo = null;
            var sent = new ManualResetEventSlim();
            clientA.SendPushNotificationCompleted += (s, e) => { echo = e.Result; sent.Set(); };
            clientA.SendPushNotificationAsync(pushNotification, "chat room");
            Assert.True(sent.Wait(TimeSpan.FromSeconds(60)));

            // A's lobby takes the service's copy as its own chat message: sending done, no error shown.
            Assert.True(PushNotificationManager.IsChatMessage(echo));
            Assert.True(string.IsNullOrEmpty(echo.Result.Message));

            // B's sync: A is among B's contacts (the lobby's list), the message among the pending pushes.
            TelmeToUser updated = clientB.GetUserChannelUpdates(b.EmailAddress, "hash-bob", "inst-bob", DateTime.Now.AddDays(-30), DateTime.Now);
            Assert.Contains(updated.Contacts, c => c.ID == a.ID && c.Name == "ann");
            TelmeToPushNotification received = updated.PushNotifications.Single();
            Assert.True(PushNotificationManager.IsChatMessage(received));
            Assert.Equal(new object[] { b.ID }, received.RecipientUserID);
            Assert.Equal(a.ID, received.SenderUserID);
            Assert.Equal("hello Bob", received.Message);

            // HandleDrop acknowledges it for B's installation: the next sync does not bring it again.
            Assert.Equal(TelmeToDBResults.Success, clientB.AcknowledgePushNotification(received.ID, b.ID, "inst-bob", TelmeToPushNotification.StatusEnum.PushNotificationReceived).Results);
            Assert.Empty(clientB.GetUserChannelUpdates(b.EmailAddress, "hash-bob", "inst-bob", DateTime.Now.AddDays(-30), DateTime.Now).PushNotifications);
        }
    }
}
