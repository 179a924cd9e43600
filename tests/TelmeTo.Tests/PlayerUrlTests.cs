/*
 * Sends a package from one new user to another, then deletes the sender's local copy. The package
 * is received with ReasonNotToDownload set, so its files are expected to stay off this machine.
 * The player page generated from the received playlist must list each item's cdnUrl under the
 * sender's playlist folder in the telmeto bucket. Each of those URLs must serve data.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using TelmeTo.S3;
using Xunit;

namespace TelmeTo.Tests
{
    public partial class WebServiceJobsTests
    {
        // A received package whose files are not on this machine: the player's items are the files in the package store.
        [Fact]
        public void ReceivedPackagePlaysItsItemsFromTheConfiguredStore()
        {
            var client = SSManifest.GetServiceClient();
            var sender = SignUp(client, "sender");
            var recipient = SignUp(client, "recipient");
            using (var outgoing = new TempDir())
            using (var incoming = new TempDir())
            {
                string id = SendPackage(sender, recipient, outgoing.Path).ID;
                // With the sender's folder gone, local file paths cannot supply the player's
                // items.
                Directory.Delete(outgoing.Path + id, true);
                var down = Manifest(SSManifest.SyncDirections.Download, incoming.Path, recipient);
                down.ReasonNotToDownload = "metered connection";
                var received = Receive(down, client.GetPackage(id));
                Synchronize(down);

                string player = VeamPlayerGenerator.GeneratePlayerFiles(SSPlayList.LoadPlaylistFromFile(received.DownloadDestinationPath + "playlist.xml"));

                var urls = Regex.Matches(File.ReadAllText(player), "\"cdnUrl\":\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                // Items follow the playlist order, note.txt then photo.jpg, compared by the last
                // path segment of each URL.
                Assert.Equal(new[] { "note.txt", "photo.jpg" }, urls.Select(u => u.Substring(u.LastIndexOf('/') + 1)));
                using (var web = new WebClient())
                    foreach (string url in urls)
                    {
                        Assert.StartsWith(S3URL.GetBucketRootURL("telmeto") + sender.ID + "/playlists/" + id + "/", url);
                        // A non-empty download shows the file is actually present in the store.
                        Assert.NotEmpty(web.DownloadData(url));
                    }
            }
        }
    }
}
