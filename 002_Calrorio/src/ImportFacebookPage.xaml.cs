/*
 * Imports the signed-in user's Facebook pages, groups and friends when the page loads. ReadList
 * reads each list off the UI thread, following paging until no next address remains, and the
 * status text changes between reads. Friends whose picture has data go into App.FaceBook's address
 * book, which is then saved before the groups and pages are handed over. Every path (success,
 * missing logon or error) ends in ShowDone, which hides the progress and shows the close button
 * that collapses the host frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Facebook;

namespace Calrorio
{
    /// <summary>
    /// Reads the signed-in user's Facebook pages, groups and friends through the Graph API and
    /// hands them to the Facebook address book (App.FaceBook), whose update events close the host frame.
    /// </summary>
    public partial class ImportFacebookPage : Page
    {
        /// <summary>
        /// The frame this page is shown in; closing sets its height to zero rather than navigating.
        /// </summary>
        readonly Frame _hostFrame;

        public ImportFacebookPage(Frame hostFrame)
        {
            InitializeComponent();
            _hostFrame = hostFrame;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            FacebookClient client = App.FacebookPage?.FacebookClient;
            // A missing client or a zero FacebookID counts as not logged on, and nothing is read.
            if (client == null || App.FacebookID == 0)
            {
                ShowDone("log on to facebook first");
                return;
            }
            try
            {
                txtStatus.Text = "reading your pages...";
                // Avatar is the picture's data.url when present, else null; the whole picture
                // object is kept as AvatarObject as well.
                var pages = await Task.Run(() => ReadList(client, "me/accounts?fields=id,name,category,link,picture").Select(p => new PageResult
                {
                    ID = (string)p["id"],
                    Name = (string)p["name"],
                    Category = (string)p["category"],
                    Link = (string)p["link"],
                    AvatarObject = p["picture"] as JsonObject,
                    Avatar = ((p["picture"] as JsonObject)?["data"] as JsonObject)?["url"] as string
                }).ToList());

                txtStatus.Text = "reading your groups...";
                var groups = await Task.Run(() => ReadList(client, "me/groups?fields=id,name,picture").Select(g => new GroupResult
                {
                    ID = (string)g["id"],
                    Name = (string)g["name"],
                    Avatar = g["picture"] as JsonObject
                }).ToList());

                txtStatus.Text = "reading your friends...";
                var friends = await Task.Run(() => ReadList(client, "me/friends?fields=id,name,email,picture"));
                // Friends without a picture data object are skipped, yet they still count in the
                // total shown at the end.
                foreach (var f in friends)
                {
                    var friend = new FriendResult { id = (string)f["id"], name = (string)f["name"], email = (string)f["email"], avatar = f["picture"] as JsonObject };
                    // Contact takes its avatar from picture.data.url.
                    if (friend.avatar?["data"] is JsonObject)
                        App.FaceBook.AddOrUpdateAddressBookEntry(new Contact(friend), false);
                }
                // Saved once, after every friend has been added.
                App.FaceBook.Save();

                App.FaceBook.SetFacebookUserGroups(groups);
                App.FaceBook.SetFacebookPages(pages);
                ShowDone(pages.Count + " pages, " + groups.Count + " groups, " + friends.Count + " friends");
            }
            catch (Exception ex)
            {
                // An error at any step is logged and shown; steps already done are not undone.
                App.LogException(ex);
                ShowDone("error: " + ex.Message);
            }
        }

        /// <summary>Every item of a Graph API list, following its paging "next" addresses.</summary>
        static List<JsonObject> ReadList(FacebookClient client, string path)
        {
            var items = new List<JsonObject>();
            while (!string.IsNullOrEmpty(path))
            {
                // Each Get returns one page of results. Data that is missing or not an array adds
                // nothing, and a missing paging.next ends the loop.
                var answer = (JsonObject)client.Get(path);
                items.AddRange(((answer["data"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>());
                path = (answer["paging"] as JsonObject)?["next"] as string;
            }
            return items;
        }

        void ShowDone(string text)
        {
            txtStatus.Text = text;
            Progress.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a host frame, the button does nothing.
            if (_hostFrame != null) _hostFrame.Height = 0;
        }
    }
}
