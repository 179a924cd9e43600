/*
 * Looks up a YouTube channel from the text the user typed, lists up to 200 of its uploads as
 * tickable entries, and can turn the ticked entries into outgoing packages. FindButton_Click
 * resolves the text through FindChannelAsync, refills VideoList (which is bound to VideoListBox),
 * and passes the channel's name and avatar to the callback that StartBrowseInWindow stored. For
 * the floating-window use, StartBrowseInWindow must be called first: it stores the channel-name
 * reader, the info callback and the close action, and it shows the Done button. DoneButton_Click
 * then calls PublishYoutubePackage once for each ticked entry and closes the window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelmeTo;
using YoutubeExplode;
using YoutubeExplode.Channels;
using YoutubeExplode.Common;

namespace Calrorio
{
    /// <summary>
    /// Lists the uploads of a YouTube channel; the channel editor publishes the ticked ones as
    /// packages of the channel being edited and takes the channel's name and avatar.
    /// </summary>
    public partial class ImportYoutubePage : Page
    {
        public class YoutubeVideoEntry
        {
            /// <summary>
            /// Every listed upload starts out ticked, so pressing Done straight away publishes the
            /// whole list.
            /// </summary>
            public bool Selected { get; set; } = true;
            public string Title { get; set; }
            public string Url { get; set; }
            public string ThumbnailUrl { get; set; }
            /// <summary>
            /// Each read builds a new BitmapImage from the URL. An entry with no thumbnail URL
            /// gives null instead of throwing on an empty Uri.
            /// </summary>
            public ImageSource ThumbnailImage => string.IsNullOrEmpty(ThumbnailUrl) ? null : new BitmapImage(new Uri(ThumbnailUrl));
        }

        /// <summary>
        /// FindButton_Click fills only Name and Avatar; Description is never set in this page.
        /// </summary>
        public class ImportedChannelInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Avatar { get; set; }
        }

        /// <summary>Most uploads read from one channel.</summary>
        const int MaxVideos = 200;

        public ObservableCollection<YoutubeVideoEntry> VideoList { get; } = new ObservableCollection<YoutubeVideoEntry>();

        /// <summary>Reads the channel name being edited, when the page publishes itself.</summary>
        public Func<string> GetChannelName;

        /// <summary>
        /// These stay null until StartBrowseInWindow runs, which is why every use goes through
        /// ?.Invoke.
        /// </summary>
        Action<ImportedChannelInfo> _applyChannelInfo;
        Action _close;

        public ImportYoutubePage()
        {
            InitializeComponent();
            VideoListBox.ItemsSource = VideoList;
        }

        /// <summary>
        /// Used as a floating window: the channel's identity goes to applyInfo, and "done"
        /// publishes the ticked videos to the channel named by getChannelName, then closes.
        /// </summary>
        public void StartBrowseInWindow(Func<string> getChannelName, Action<ImportedChannelInfo> applyInfo, Action close)
        {
            GetChannelName = getChannelName;
            _applyChannelInfo = applyInfo;
            _close = close;
            DoneButton.Visibility = Visibility.Visible;
        }

        private async void FindButton_Click(object sender, RoutedEventArgs e)
        {
            string text = txtChannel.Text.Trim();
            if (string.IsNullOrEmpty(text)) return;
            // The button stays disabled across the awaits below, so a second click can't start
            // another lookup that would fill the same list at the same time.
            FindButton.IsEnabled = false;
            txtStatus.Text = "looking up " + text + "...";
            try
            {
                var youtube = new YoutubeClient();
                Channel channel = await FindChannelAsync(youtube, text);
                // The list is cleared only after the channel has been found, so a failed lookup
                // leaves the previous results on screen.
                VideoList.Clear();
                int count = 0;
                await foreach (var video in youtube.Channels.GetUploadsAsync(channel.Id))
                {
                    VideoList.Add(new YoutubeVideoEntry
                    {
                        Title = video.Title,
                        Url = video.Url,
                        ThumbnailUrl = video.Thumbnails.TryGetWithHighestResolution()?.Url
                    });
                    // The pre-increment counts the entry just added: on the 200th upload, count
                    // becomes 200 and the loop stops, so no more than MaxVideos entries are ever
                    // read.
                    if (++count >= MaxVideos) break;
                }
                txtStatus.Text = channel.Title + ": " + VideoList.Count + " videos";
                _applyChannelInfo?.Invoke(new ImportedChannelInfo
                {
                    Name = channel.Title,
                    Avatar = channel.Thumbnails.TryGetWithHighestResolution()?.Url
                });
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                txtStatus.Text = "couldn't read the channel: " + ex.Message;
            }
            // The catch swallows every failure, so the button is re-enabled on both the success
            // and the error path.
            FindButton.IsEnabled = true;
        }

        /// <summary>
        /// The text is tried as a channel ID first, then as a handle, then as a user name, and
        /// finally as a slug. ChannelSlug.Parse has no null result to test, so text that fits none
        /// of the forms ends as an exception, which FindButton_Click catches and shows.
        /// </summary>
        static async Task<Channel> FindChannelAsync(YoutubeClient youtube, string text)
        {
            ChannelId? id = ChannelId.TryParse(text);
            if (id != null) return await youtube.Channels.GetAsync(id.Value);
            ChannelHandle? handle = ChannelHandle.TryParse(text);
            if (handle != null) return await youtube.Channels.GetByHandleAsync(handle.Value);
            UserName? user = UserName.TryParse(text);
            if (user != null) return await youtube.Channels.GetByUserAsync(user.Value);
            return await youtube.Channels.GetBySlugAsync(ChannelSlug.Parse(text));
        }

        private void txtChannel_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) FindButton_Click(sender, e);
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // If any entry is unticked, all are ticked; if all are ticked, all are unticked. For
            // example, with three entries and one unticked, all three end up ticked.
            bool select = VideoList.Any(v => !v.Selected);
            // YoutubeVideoEntry raises no change notification. The entries are therefore removed
            // and added back so that the bound list shows the new Selected values.
            var all = VideoList.ToList();
            VideoList.Clear();
            foreach (var v in all)
            {
                v.Selected = select;
                VideoList.Add(v);
            }
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a reader this is null, and PublishYoutubePackage then adds the packages to
            // no channel.
            string channelName = GetChannelName?.Invoke();
            foreach (var video in VideoList.Where(v => v.Selected))
            {
                // One video that fails to publish is logged, and the remaining ticked videos are
                // still processed.
                try { PublishYoutubePackage(video, channelName); }
                catch (Exception ex) { App.LogException(ex); }
            }
            _close?.Invoke();
        }

        /// <summary>One package per video: a single YouTube item, sent to the named channel.</summary>
        public static void PublishYoutubePackage(YoutubeVideoEntry video, string channelName)
        {
            SSPlayList package = App.NewPlaylist();
            package.Subject = video.Title;
            package.Tag = "YouTube";
            package.OwnerID = App.CurrentUserID;
            package.OwnerEmail = App.CurrentUserEmail;
            package.OwnerName = App.CurrentUserName;

            SSPlayListItem item = new SSPlayListItem();
            item.URL = video.Url;
            // The download address is the same video page URL as the play address.
            item.DownloadURL = video.Url;
            item.ThumbnailURL = video.ThumbnailUrl;
            item.Name = video.Title;
            item.Description = video.Title;
            package.AddItemToPlayList(item);

            if (!string.IsNullOrEmpty(channelName))
                package.AddChannel(channelName);
            // A package whose templates fail to generate is not queued for sending, and nothing
            // tells the user.
            if (package.GenerateTemplates())
                App.AddOutboundPlaylist(package);
        }
    }
}
