/*
 * Two result containers with no logic of their own. One bundles a built package's directory,
 * player page path and URL, owner id, draft XML path, playlist and items, plus counts and flags.
 * The other carries curated items with a title, description and a no-selection flag.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;
using YoutubeExtractor;

namespace TelmeTo
{
    public class VeamBuildResult
    {
        public string PackageDirectory { get; set; }
        public string PlayerHtmlPath { get; set; }
        public string PlayerHtmlUrl { get; set; }
        public string OwnerId { get; set; }
        public string DraftXmlPath { get; set; }
        public SSPlayList PlayList { get; set; }
        public List<NewsItem> Items { get; set; }
        public bool Exhausted { get; set; }
        public int PlaceholderThumbnailCount { get; set; }
    }

    public class CurationResult
    {
        /// <summary>
        /// No initializers, so Items, Title and Description stay null until set.
        /// </summary>
        public List<NewsItem> Items { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool NoSelection { get; set; }
    }
}
