/*
 * A plain data holder for one news entry. Every string property starts as an empty string rather
 * than null, and PublishedDate starts at the UTC time the object is created.
 */
using System;
using System.Net.Http;
using System.Web.UI;
using System.Windows;
using YoutubeExtractor;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace TelmeTo
{
    public class NewsItem
    {
        public string Title { get; set; } = "";
        public string URL { get; set; } = "";
        public string Description { get; set; } = "";
        public string ThumbnailURL { get; set; } = "";
        public string Source { get; set; } = "";
        public string SourceURL { get; set; } = "";
        public string Year { get; set; } = "";
        public DateTime PublishedDate { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// ThumbnailPlaceholderReason is a separate string, so it keeps whatever value it is given
        /// even when ThumbnailIsPlaceholder is false.
        /// </summary>
        public bool ThumbnailIsPlaceholder { get; set; }
        public string ThumbnailPlaceholderReason { get; set; } = "";
    }
}
