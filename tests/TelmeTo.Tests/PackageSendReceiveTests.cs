using System;
using System.IO;
using System.Linq;
using System.Xml;
using TelmeTo.ServiceReference;
using Xunit;

namespace TelmeTo.Tests
{
    // A composed package sent from one user to another through the 011 calls that 002's
    // StatusPage.AddOutboundPlaylist and SyncNow make (the WPF pages don't load under Mono).
    [Collection("web service")]
    public class PackageSendReceiveTests
    {
        [Fact]
        public void ComposedPackageReachesTheRecipientsInboxWithItsSubject()
        {
            var client = SSManifest.GetServiceClient();
            var a = WebServiceJobsTests.SignUp(client, "a");
            var b = WebServiceJobsTests.SignUp(client, "b");
            using (var outgoing = new TempDir())
            using (var incoming = new TempDir())
            {
                string id = Guid.NewGuid().ToString("N");
                string dir = outgoing.Path + id;
                Directory.CreateDirectory(dir);
                File.WriteAllText(dir + "/note.txt", "see you at noon");
                File.WriteAllBytes(dir + "/photo.jpg", Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray());
                var playlist = new SSPlayList(id, dir, a.ID, null, s => { });
                playlist.Subject = "Lunch";
                // As the compose page adds a contact: name and address, no ID.
                playlist.AddRecipient(new TelmeToUser { Name = b.Name, EmailAddress = b.EmailAddress });
                playlist.AddFileToPlayList(dir + "/note.txt");
                playlist.AddFileToPlayList(dir + "/photo.jpg");
                Assert.True(playlist.SavePlaylist());

                // AddOutboundPlaylist
                var up = WebServiceJobsTests.Manifest(SSManifest.SyncDirections.Upload, outgoing.Path, a);
                var doc = new XmlDocument();
                doc.Load(SSPackage.CreateUploadPackageXML(playlist, outgoing.Path, s => { }));
                var package = new SSPackage(doc.DocumentElement, up, s => { });
                package.Subject = playlist.Subject;
                playlist.Recipients.ForEach(r => package.AddRecipient(doc.DocumentElement, r));
                Assert.False(WebServiceJobsTests.Synchronize(up).ErrorState, package.ErrorMessage);

                var onServer = client.GetPackage(id);
                Assert.Equal("Lunch", onServer.Subject);
                Assert.Equal(b.EmailAddress, onServer.Recipients.Single().EmailAddress);

                // SyncNow: B's updates list the package, it goes into the inbox list and is downloaded.
                var updated = client.GetUserChannelUpdates(b.EmailAddress, "hash-b", "inst-b", DateTime.Now.AddDays(-30), DateTime.Now);
                var inbox = SSPackageList.ReadPackageListFromXML(b.EmailAddress, incoming.Path, incoming.Path, incoming.Path);
                // UpdatePackages adds each so, then saves the list (its save needs WPF's assemblies).
                foreach (var p in updated.Packages)
                    inbox.UpdateOrAddPackage(p);
                var item = inbox.PackageListItems.Single(i => i.ID == id);
                Assert.Equal("Lunch", item.Subject);
                var down = WebServiceJobsTests.Manifest(SSManifest.SyncDirections.Download, incoming.Path, b);
                var received = down.AddInboundPackage(item, false);
                WebServiceJobsTests.Synchronize(down);
                Assert.Equal("see you at noon", File.ReadAllText(received.DownloadDestinationPath + "note.txt"));
                Assert.Equal(File.ReadAllBytes(dir + "/photo.jpg"), File.ReadAllBytes(received.DownloadDestinationPath + "photo.jpg"));
            }
        }
    }
}
