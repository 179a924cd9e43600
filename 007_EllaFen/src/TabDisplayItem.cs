/*
 * Holds the values that one tab row shows, with StatusText derived from the live and suspended
 * flags.
 */
namespace EllaFen
{
    public class TabDisplayItem
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsCurrentPage { get; set; }
        public bool IsPlayingAudio { get; set; }
        public bool IsMuted { get; set; }
        public bool IsSuspended { get; set; }
        public bool IsLive { get; set; }
        public string MemoryDisplay { get; set; }
        public WebPageData PageData { get; set; }
        public MitarenBrowserPage BrowserPage { get; set; }

        /// <summary>
        /// Inactive takes precedence over Suspended: IsLive false with IsSuspended true gives
        /// "Inactive", and a live, unsuspended tab gives an empty string.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (!IsLive)
                {
                    return "Inactive";
                }
                if (IsSuspended)
                {
                    return "Suspended";
                }
                return "";
            }
        }
    }
}
