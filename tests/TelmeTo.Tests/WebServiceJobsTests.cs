/*
 * Runs the program's service and sync code end to end against local web service and S3 bucket
 * hosts. The StandIns collection fixture starts these on free loopback ports and wires them in
 * through static settings. The tests sign users up and then exercise sign-in tokens, channel
 * creation and subscription, package upload and download through SSManifest and SSPackage, keys
 * handed out after logon, held-back downloads and push notifications. Synchronize subscribes to
 * PackageSyncComplete before starting a sync and blocks until it fires. Random GUIDs in addresses
 * and names keep the tests apart on the shared hosts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using TelmeTo.S3;
using TelmeTo.ServiceReference;
using TelmeToServiceStandIn;
using Xunit;

namespace TelmeTo.Tests
{
    /// <summary>The local stand-ins for the web service and its S3 bucket on free loopback ports, reached through 011's settings.</summary>
    public class StandIns : IDisposable
    {
        readonly TelmeToServiceStandIn.TelmeToServiceStandIn _service = new TelmeToServiceStandIn.TelmeToServiceStandIn();
        readonly S3StandIn _store;

        /// <summary>
        /// Each address gets its own free port. ServiceAddress is set before Start and before any
        /// test builds a client, whose endpoint matches it. Credentials come from GetCredential as
        /// "local-" plus the name asked for, and ReloadCredentials makes SSCredentials pick them
        /// up.
        /// </summary>
        public StandIns()
        {
            SSManifest.ServiceAddress = "http://127.0.0.1:" + FreePort() + "/TelmeToService.svc";
            S3URL.ServiceUrl = "http://127.0.0.1:" + FreePort() + "/";
            _service.Start(SSManifest.ServiceAddress);
            _store = new S3StandIn(S3URL.ServiceUrl);
            _store.Start();
            SSCredentials.GetCredential = name => "local-" + name;
            SSCredentials.ReloadCredentials();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port, and the listener is stopped at once
        /// so the number can be handed to a host.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs once, after every test in the "web service" collection, and shuts down both hosts.
        /// </summary>
        public void Dispose()
        {
            _service.Dispose();
            _store.Dispose();
        }
    }

    // Not in parallel with others: the tests set 011's static service settings (ServiceAddress, S3 ServiceUrl, credentials).
    [CollectionDefinition("web service", DisableParallelization = true)]
    public class WebServiceCollection : ICollectionFixture<StandIns> { }

    [Collection("web service")]
    public partial class WebServiceJobsTests
    {
        /// <summary>
        /// Upper bound for each wait on an asynchronous completion. If the event hasn't fired by
        /// then, the test fails its assert.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Registers a unique address with password "hash-" plus the name, then logs on with
        /// installation "inst-" plus the name. Other tests log on again with those same strings.
        /// </summary>
        internal static TelmeToUser SignUp(TelmeToServiceClient client, string name)
        {
            string email = name + "-" + Guid.NewGuid().ToString("N") + "@example.org";
            client.NewUser(email, "hash-" + name, name);
            return client.GetUser(email, "hash-" + name, "inst-" + name, DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SignInTokenIsCheckedForItsAddressAndInstallation()
        {
            var client = SSManifest.GetServiceClient();
            string email = "ann-" + Guid.NewGuid().ToString("N") + "@example.org";

            // An address the service has never seen gets NewUser true, and its token is then valid
            // only for that address and installation.
            TelmeToToken token = client.GenerateToken(email, "inst-1", null);

            Assert.True(token.NewUser);
            Assert.True(client.IsTokenValid(token.Token, email, null, "inst-1"));
            Assert.False(client.IsTokenValid(token.Token, email, null, "inst-2"));
            Assert.False(client.IsTokenValid(token.Token, "bob@example.org", null, "inst-1"));
            Assert.False(client.IsTokenValid("made-up", email, null, "inst-1"));
            // The token also works as a password for GetUser. A wrong one gives a user with a null
            // ID rather than an exception.
            Assert.False(string.IsNullOrEmpty(client.GetUser(email, token.Token, "inst-1", DateTime.Now.AddDays(-1), DateTime.Now).ID));
            Assert.Null(client.GetUser(email, "wrong", "inst-1", DateTime.Now.AddDays(-1), DateTime.Now).ID);
            // A second token for the same address reports NewUser false, even under another
            // installation.
            Assert.False(client.GenerateToken(email, "inst-2", null).NewUser);
        }

        // SSChannelManager itself doesn't load under Mono (a field's type is WPF's): its calls are made as it makes them.
        [Fact]
        public void ChannelIsCreatedListedAndSubscribed()
        {
            var client = SSManifest.GetServiceClient();
            var owner = SignUp(client, "owner");
            var reader = SignUp(client, "reader");
            string name = "Cooking " + Guid.NewGuid().ToString("N");

            TelmeToChannel created = client.RegisterUserChannel(owner, new TelmeToChannel { Name = name, Description = "recipes" });

            Assert.Equal(TelmeToDBResults.Success, created.Result.Results);
            Assert.Equal(owner.ID, created.OwnerID);
            // Once registered, the name is taken. Registering it in uppercase for another user
            // also fails, so names are compared without regard to case.
            Assert.NotEqual(TelmeToDBResults.Success, client.IsChannelNameAvailable(name).Results);
            Assert.NotEqual(TelmeToDBResults.Success, client.RegisterUserChannel(reader, new TelmeToChannel { Name = name.ToUpper() }).Result.Results);

            TelmeToChannel[] latest = null;
            var listed = new ManualResetEventSlim();
            // The handler is attached before the async call so the completion can't be missed. It
            // stores the result and releases the wait.
            client.GetChannelsCompleted += (s, e) => { latest = e.Result; listed.Set(); };
            client.GetChannelsAsync("latest");
            Assert.True(listed.Wait(Wait));
            Assert.Contains(latest, c => c.Name == name && c.Description == "recipes");

            TelmeToDBResult subscribed = client.SubscribeToChannel(reader.ID, name);

            // The channel manager takes the result's message for the channel's name.
            Assert.Equal(name, subscribed.Message);
            // The subscription appears in the reader's ChannelSubscriptions, and the created
            // channel appears in the owner's UserChannels.
            Assert.Contains(name, client.GetUser(reader.EmailAddress, "hash-reader", "inst-reader", DateTime.Now, DateTime.Now).ChannelSubscriptions.Cast<string>());
            Assert.Contains(name, client.GetUser(owner.EmailAddress, "hash-owner", "inst-owner", DateTime.Now, DateTime.Now).UserChannels.Cast<string>());
        }

        /// <summary>The sender's package (a playlist, a note and a photo over 1 MB) built in the outgoing folder and synchronized up.</summary>
        static SSPackage SendPackage(TelmeToUser sender, TelmeToUser recipient, string outgoing)
        {
            string id = Guid.NewGuid().ToString("N");
            // The ID is appended with no separator, so the outgoing path is expected to end with
            // one.
            string dir = outgoing + id;
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "/note.txt", "hello from the sender");
            // These are 1,200,000 bytes cycling through 0 to 255, so the byte comparison after
            // download shows whether the large file arrived whole and in order.
            File.WriteAllBytes(dir + "/photo.jpg", Enumerable.Range(0, 1200000).Select(i => (byte)i).ToArray());
            var playlist = new SSPlayList(id, dir, sender.ID, null, s => { });
            playlist.Subject = "Trip";
            playlist.AddRecipient(new TelmeToUser { ID = recipient.ID, EmailAddress = recipient.EmailAddress, Name = recipient.Name });
            playlist.AddFileToPlayList(dir + "/note.txt");
            playlist.AddFileToPlayList(dir + "/photo.jpg");
            // SavePlaylist writes playlist.xml into the folder, and the service later lists it
            // beside the two files.
            Assert.True(playlist.SavePlaylist());

            var up = Manifest(SSManifest.SyncDirections.Upload, outgoing, sender);
            var doc = new XmlDocument();
            // The upload XML built from the saved playlist is loaded and wrapped as a package of
            // the upload manifest. Its ErrorMessage is shown if the sync reports an error state.
            doc.Load(SSPackage.CreateUploadPackageXML(playlist, outgoing, s => { }));
            var sent = new SSPackage(doc.DocumentElement, up, s => { });
            Assert.False(Synchronize(up).ErrorState, sent.ErrorMessage);
            return sent;
        }

        internal static SSManifest Manifest(SSManifest.SyncDirections direction, string root, TelmeToUser user)
        {
            // The installation ID "inst-" plus the user's name matches the one SignUp logged on
            // with.
            var manifest = new SSManifest(direction, root, null, s => { });
            manifest.CurrentUserID = user.ID;
            manifest.InstallationID = "inst-" + user.Name;
            return manifest;
        }

        /// <summary>The package to download, as AddInboundPackage adds it, from the service's record (SSPackageListItem doesn't load under Mono: WPF types).</summary>
        static SSPackage Receive(SSManifest down, TelmeToPackage package)
        {
            var node = SSPackage.CreateDownloadPackageNode(package, down.DownloadDestinationRoot, down.DownloadSourceRoot, s => { });
            return new SSPackage(node, down, s => { });
        }

        [Fact]
        public void PackageSyncsUpThroughTheServiceAndDownToItsRecipient()
        {
            var client = SSManifest.GetServiceClient();
            var sender = SignUp(client, "sender");
            var recipient = SignUp(client, "recipient");
            using (var outgoing = new TempDir())
            using (var incoming = new TempDir())
            {
                string id = SendPackage(sender, recipient, outgoing.Path).ID;

                TelmeToPackage onServer = client.GetPackage(id);
                Assert.Equal(PackageStatus.Complete, onServer.Status);
                Assert.Equal(sender.ID, onServer.OwnerID);
                // The service lists playlist.xml alongside the two content files. Sorting makes
                // the check independent of upload order.
                Assert.Equal(new[] { "note.txt", "photo.jpg", "playlist.xml" }, onServer.PlayListItems.Select(i => i.FileName).OrderBy(n => n));

                // The recipient fetches the package named in the notice the sender's program sends.
                client.SendPushNotification(new TelmeToPushNotification { ID = Guid.NewGuid().ToString("N"), NotificationType = TelmeToPushNotification.NotificationTypeEnum.VEAM, PackageID = id, Subject = "Trip", SenderUserID = sender.ID, RecipientUserID = new[] { recipient.ID } });
                // The recipient's logon returns pending notifications, and the one naming this
                // package is picked from them.
                var notice = client.GetUser(recipient.EmailAddress, "hash-recipient", "inst-recipient", DateTime.Now.AddDays(-1), DateTime.Now).PushNotifications.Single(n => n.PackageID == id);
                var down = Manifest(SSManifest.SyncDirections.Download, incoming.Path, recipient);
                var received = Receive(down, client.GetPackage(notice.PackageID));
                Synchronize(down);

                // Under Mono the sync stops after the files, where it marks the package fully
                // downloaded (SSPackageListItemFlags names WPF's MessageBox); on Windows it goes on to tell the service.
                Assert.Equal("hello from the sender", File.ReadAllText(received.DownloadDestinationPath + "note.txt"));
                // Byte-for-byte equality shows the large file arrived whole.
                Assert.Equal(File.ReadAllBytes(outgoing.Path + id + "/photo.jpg"), File.ReadAllBytes(received.DownloadDestinationPath + "photo.jpg"));
                Assert.True(received.Files.All(f => f.DownloadStatus == SSFile.DownloadStatusCode.Ready));
            }
        }

        // As StatusPage.Logon: after the logon, the S3 keys asked with what it sent, kept where SSCredentials reads them
        // (AppCredentials, through GetCredential) and reloaded; then the upload. App is WPF: its settings are a dictionary here.
        [Fact]
        public void UploadGoesWithTheKeysTheServiceHandsOutAfterLogon()
        {
            var client = SSManifest.GetServiceClient();
            var sender = SignUp(client, "sender");
            var recipient = SignUp(client, "recipient");
            // The fixture's credential source is kept here so the finally block can restore it for
            // the tests that follow.
            var fixtureKeys = SSCredentials.GetCredential;
            try
            {
                // A wrong password hash gets a credentials object with null keys rather than a
                // fault.
                Assert.Null(client.GetServiceCredentials("hash-wrong", sender.EmailAddress, "inst-sender").AWSS3AccessKey);
                ServiceCredentials keys = client.GetServiceCredentials("hash-sender", sender.EmailAddress, "inst-sender");
                var settings = new System.Collections.Generic.Dictionary<string, string> { ["AWSS3AccessKey"] = keys.AWSS3AccessKey, ["AWSS3SecretKey"] = keys.AWSS3SecretKey };
                // Names that are missing give an empty string, not null.
                SSCredentials.GetCredential = name => settings.TryGetValue(name, out var value) ? value : "";
                SSCredentials.ReloadCredentials();
                // After the reload, SSCredentials reports the access key the service handed out.
                Assert.Equal(keys.AWSS3AccessKey, SSCredentials.AWSS3AccessKey);

                using (var outgoing = new TempDir())
                    Assert.Equal(PackageStatus.Complete, client.GetPackage(SendPackage(sender, recipient, outgoing.Path).ID).Status);
            }
            finally
            {
                SSCredentials.GetCredential = fixtureKeys;
                SSCredentials.ReloadCredentials();
            }
        }

        [Fact]
        public void HeldBackDownloadFetchesOnlyThePlaylistAndReportsToTheService()
        {
            var client = SSManifest.GetServiceClient();
            var sender = SignUp(client, "sender");
            var recipient = SignUp(client, "recipient");
            using (var outgoing = new TempDir())
            using (var incoming = new TempDir())
            {
                string id = SendPackage(sender, recipient, outgoing.Path).ID;
                var down = Manifest(SSManifest.SyncDirections.Download, incoming.Path, recipient);
                // Setting a reason holds back the content files, so this sync fetches playlist.xml
                // but not the photo.
                down.ReasonNotToDownload = "metered connection";
                var received = Receive(down, client.GetPackage(id));

                Assert.False(Synchronize(down).ErrorState, received.ErrorMessage);

                Assert.True(File.Exists(received.DownloadDestinationPath + "playlist.xml"));
                Assert.False(File.Exists(received.DownloadDestinationPath + "photo.jpg"));
                // The service's package log gains an entry ending in the recipient's installation
                // and user ID, which shows the held-back download was reported.
                Assert.Contains(client.GetPackage(id).PackageLog, l => l.EndsWith("downloaded by inst-recipient-" + recipient.ID));
            }
        }

        /// <summary>Synchronizes the manifest's one package and waits for its sync to complete.</summary>
        internal static SSPackage Synchronize(SSManifest manifest)
        {
            SSPackage done = null;
            var completed = new ManualResetEventSlim();
            // The handler is attached before Synchronize so even a fast completion is caught. The
            // package from the last completion is the one returned.
            manifest.PackageSyncComplete += p => { done = p; completed.Set(); };
            manifest.Synchronize();
            // A sync that doesn't complete within Wait fails the test instead of hanging it.
            Assert.True(completed.Wait(Wait));
            return done;
        }

        [Fact]
        public void PushNotificationSentIsReadBackUntilAcknowledged()
        {
            var client = SSManifest.GetServiceClient();
            var sender = SignUp(client, "caller");
            var recipient = SignUp(client, "callee");
            var pn = new TelmeToPushNotification { ID = Guid.NewGuid().ToString("N"), NotificationType = TelmeToPushNotification.NotificationTypeEnum.Chat, Message = "hi there", SenderUserID = sender.ID, RecipientUserID = new[] { recipient.ID } };

            TelmeToPushNotification stored = null;
            var sent = new ManualResetEventSlim();
            // As with GetChannelsAsync, the handler is attached before the call so the stored
            // result is captured.
            client.SendPushNotificationCompleted += (s, e) => { stored = e.Result; sent.Set(); };
            client.SendPushNotificationAsync(pn);
            Assert.True(sent.Wait(Wait));
            Assert.Equal(pn.ID, stored.ID);

            // Each call is a fresh logon, so the list reflects the service's current pending
            // notifications.
            Func<TelmeToPushNotification[]> pending = () => client.GetUser(recipient.EmailAddress, "hash-callee", "inst-callee", DateTime.Now.AddDays(-1), DateTime.Now).PushNotifications;
            var read = pending().Single();
            Assert.Equal("hi there", read.Message);
            Assert.Equal(sender.ID, read.SenderUserID);
            // The notification goes only to its recipients, and the sender's own list stays empty.
            Assert.Empty(client.GetUser(sender.EmailAddress, "hash-caller", "inst-caller", DateTime.Now.AddDays(-1), DateTime.Now).PushNotifications);

            var ack = client.AcknowledgePushNotification(read.ID, recipient.ID, "inst-callee", TelmeToPushNotification.StatusEnum.PushNotificationReceived);
            Assert.Equal(TelmeToDBResults.Success, ack.Results);
            // Acknowledging removes the notification from the recipient's pending list.
            Assert.Empty(pending());
            // An unknown ID gives ObjectNotFound rather than a fault.
            Assert.Equal(TelmeToDBResults.ObjectNotFound, client.AcknowledgePushNotification("unknown", recipient.ID, "inst-callee", TelmeToPushNotification.StatusEnum.PushNotificationReceived).Results);
        }
    }
}
