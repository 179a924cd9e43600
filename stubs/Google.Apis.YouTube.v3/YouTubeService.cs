// Stand-in for Google.Apis.YouTube.v3 (not served by any registry): the search, video and category list calls, made over the YouTube Data API's HTTP by the served Google.Apis client library.
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService : BaseClientService
    {
        public YouTubeService(Initializer initializer) : base(initializer)
        {
            Search = new SearchResource(this);
            Videos = new VideosResource(this);
            VideoCategories = new VideoCategoriesResource(this);
        }

        public override IList<string> Features => new string[0];
        public override string Name => "youtube";
        public override string BaseUri => BaseUriOverride ?? "https://youtube.googleapis.com/";
        public override string BasePath => "";
        public override string BatchUri => BaseUri + "batch";
        public override string BatchPath => "batch";

        public virtual SearchResource Search { get; }
        public virtual VideosResource Videos { get; }
        public virtual VideoCategoriesResource VideoCategories { get; }
    }

    /// <summary>
    /// A GET on youtube/v3/{resource}; every property marked RequestParameter goes into the query.
    /// </summary>
    public abstract class YouTubeListRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        readonly string resource;

        protected YouTubeListRequest(IClientService service, string resource, string part) : base(service)
        {
            this.resource = resource;
            Part = part;
            InitParameters();
        }

        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; private set; }

        public override string MethodName => "list";
        public override string HttpMethod => "GET";
        public override string RestPath => "youtube/v3/" + resource;

        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (var property in GetType().GetProperties())
            {
                foreach (RequestParameterAttribute attribute in property.GetCustomAttributes(typeof(RequestParameterAttribute), true))
                    RequestParameters[attribute.Name] = new Parameter { Name = attribute.Name, IsRequired = attribute.Name == "part", ParameterType = "query" };
            }
        }
    }

    public class SearchResource
    {
        readonly IClientService service;
        public SearchResource(IClientService service) { this.service = service; }

        public virtual ListRequest List(string part) { return new ListRequest(service, part); }

        public class ListRequest : YouTubeListRequest<SearchListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, "search", part) { }

            [RequestParameter("q", RequestParameterType.Query)] public virtual string Q { get; set; }
            [RequestParameter("regionCode", RequestParameterType.Query)] public virtual string RegionCode { get; set; }
            [RequestParameter("maxResults", RequestParameterType.Query)] public virtual long? MaxResults { get; set; }
            [RequestParameter("type", RequestParameterType.Query)] public virtual string Type { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            [RequestParameter("order", RequestParameterType.Query)] public virtual OrderEnum? Order { get; set; }
            [RequestParameter("videoCategoryId", RequestParameterType.Query)] public virtual string VideoCategoryId { get; set; }
            [RequestParameter("videoEmbeddable", RequestParameterType.Query)] public virtual VideoEmbeddableEnum? VideoEmbeddable { get; set; }
            [RequestParameter("videoSyndicated", RequestParameterType.Query)] public virtual VideoSyndicatedEnum? VideoSyndicated { get; set; }

            [RequestParameter("publishedAfter", RequestParameterType.Query)] public virtual string PublishedAfterRaw { get; private set; }

            /// <summary>Sent in RFC 3339 form (UTC).</summary>
            public virtual DateTime? PublishedAfter
            {
                get { return PublishedAfterRaw == null ? (DateTime?)null : DateTime.Parse(PublishedAfterRaw); }
                set { PublishedAfterRaw = value?.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"); }
            }

            public enum OrderEnum
            {
                [StringValue("date")] Date,
                [StringValue("rating")] Rating,
                [StringValue("relevance")] Relevance,
                [StringValue("title")] Title,
                [StringValue("videoCount")] VideoCount,
                [StringValue("viewCount")] ViewCount,
            }

            public enum VideoEmbeddableEnum
            {
                [StringValue("any")] Any,
                [StringValue("true")] True__,
            }

            public enum VideoSyndicatedEnum
            {
                [StringValue("any")] Any,
                [StringValue("true")] True__,
            }
        }
    }

    public class VideosResource
    {
        readonly IClientService service;
        public VideosResource(IClientService service) { this.service = service; }

        public virtual ListRequest List(string part) { return new ListRequest(service, part); }

        public class ListRequest : YouTubeListRequest<VideoListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, "videos", part) { }

            [RequestParameter("id", RequestParameterType.Query)] public virtual string Id { get; set; }
            [RequestParameter("chart", RequestParameterType.Query)] public virtual ChartEnum? Chart { get; set; }
            [RequestParameter("regionCode", RequestParameterType.Query)] public virtual string RegionCode { get; set; }
            [RequestParameter("maxResults", RequestParameterType.Query)] public virtual long? MaxResults { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }

            public enum ChartEnum
            {
                [StringValue("mostPopular")] MostPopular,
            }
        }
    }

    public class VideoCategoriesResource
    {
        readonly IClientService service;
        public VideoCategoriesResource(IClientService service) { this.service = service; }

        public virtual ListRequest List(string part) { return new ListRequest(service, part); }

        public class ListRequest : YouTubeListRequest<VideoCategoryListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, "videoCategories", part) { }

            [RequestParameter("regionCode", RequestParameterType.Query)] public virtual string RegionCode { get; set; }
        }
    }
}
