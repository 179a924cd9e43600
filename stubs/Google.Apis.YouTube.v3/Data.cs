// Stand-in for Google.Apis.YouTube.v3 (not served by any registry): the response shapes of the YouTube Data API list calls, read from its JSON.
using System.Collections.Generic;
using Google.Apis.Requests;

namespace Google.Apis.YouTube.v3.Data
{
    public class PageInfo
    {
        public virtual int? TotalResults { get; set; }
    }

    public class Thumbnail
    {
        public virtual string Url { get; set; }
    }

    public class ThumbnailDetails
    {
        public virtual Thumbnail Medium { get; set; }
        public virtual Thumbnail High { get; set; }
    }

    public class ResourceId
    {
        public virtual string VideoId { get; set; }
    }

    public class SearchResultSnippet
    {
        public virtual string Title { get; set; }
        public virtual string Description { get; set; }
        public virtual string PublishedAt { get; set; }
        public virtual ThumbnailDetails Thumbnails { get; set; }
    }

    public class SearchResult
    {
        public virtual ResourceId Id { get; set; }
        public virtual SearchResultSnippet Snippet { get; set; }
    }

    public class SearchListResponse : IDirectResponseSchema
    {
        public virtual IList<SearchResult> Items { get; set; }
        public virtual string NextPageToken { get; set; }
        public virtual PageInfo PageInfo { get; set; }
        public virtual string ETag { get; set; }
    }

    public class VideoContentDetails
    {
        public virtual string Duration { get; set; }
    }

    public class Video
    {
        public virtual string Id { get; set; }
        public virtual VideoContentDetails ContentDetails { get; set; }
    }

    public class VideoListResponse : IDirectResponseSchema
    {
        public virtual IList<Video> Items { get; set; }
        public virtual string NextPageToken { get; set; }
        public virtual PageInfo PageInfo { get; set; }
        public virtual string ETag { get; set; }
    }

    public class VideoCategorySnippet
    {
        public virtual string Title { get; set; }
    }

    public class VideoCategory
    {
        public virtual string Id { get; set; }
        public virtual VideoCategorySnippet Snippet { get; set; }
    }

    public class VideoCategoryListResponse : IDirectResponseSchema
    {
        public virtual IList<VideoCategory> Items { get; set; }
        public virtual string ETag { get; set; }
    }
}
