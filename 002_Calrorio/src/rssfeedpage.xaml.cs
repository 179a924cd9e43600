/*
 * Shows a page that downloads an RSS or Atom feed from a URL and lists its item titles, with a
 * status line that reports progress or the error message. The constructor starts loading at once;
 * the feed is read off the UI thread, and the list and status are then updated back on it, one
 * item at a time through a shared counter.
 */
using System;
using System.ServiceModel.Syndication;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for RSSFeedPage.xaml
    /// </summary>
    public partial class RSSFeedPage : Page
    {
        public string URL;
        public string Title;
        /// <summary>
        /// Counts titles added, and each addition rewrites the status with it: three items end at
        /// "3 items found.", while with none the loaded message stays.
        /// </summary>
        int itemsFound = 0;

        public RSSFeedPage(string strTitle, string strURL)
        {
            this.URL = strURL;
            this.Title = strTitle;

            InitializeComponent();

            txtURL.Text = strURL;
            LoadFeed();
        }

        /// <summary>
        /// Reads the RSS or Atom feed with the framework's SyndicationFeed and lists its item titles.
        /// </summary>
        async void LoadFeed()
        {
            try
            {
                SyndicationFeed feed = await Task.Run(() =>
                {
                    using (var reader = System.Xml.XmlReader.Create(URL))
                        return SyndicationFeed.Load(reader);
                });
                rssReader_FeedLoaded(this, EventArgs.Empty);
                foreach (SyndicationItem item in feed.Items)
                {
                    FeedListView.Items.Add(item.Title?.Text);
                    rssReader_ItemAdded(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
            }
        }

        void rssReader_FeedLoaded(object sender, EventArgs e)
        {
            txtStatus.Text = "Feed loaded successfully.";
        }

        void rssReader_ItemAdded(object sender, EventArgs e)
        {
            itemsFound += 1;
            txtStatus.Text = itemsFound + " items found.";

        }

    }
}
