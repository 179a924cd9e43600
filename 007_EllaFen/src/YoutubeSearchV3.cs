/*
 * Runs YouTube Data API v3 searches on a background thread and reports each outcome through the
 * SearchComplete event. StartSearch records the search type, parameter and keywords, then sends
 * the work to a keyword or category search. Each search builds a YouTubeService and runs a search
 * request. It wraps every item as a resultEntry, then makes a second videos request to fill in
 * durations before raising the event. The page token from each response is kept in _NextPageToken,
 * so GetMore repeats the last search and gets the next page. The Error property holds a text
 * summary of the last failure, and SearchCompleteEventArgs.Error carries the exception to
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using System.Xml;
using Google.Apis.Services;  // Install Google.Apis.YouTube.v3 using NuGet
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;


namespace EllaFen
{
    public class YoutubeSearchV3
    {
        /// <summary>
        /// Handlers get the search parameters, the results and any error in a single argument, and
        /// are called on the worker thread that ran the search.
        /// </summary>
        public delegate void SearchCompleteHandler(SearchCompleteEventArgs e);

        /// <summary>
        /// One video in a result list; only the DataMember properties are serialized, so
        /// PrevResult, NextResult and the duration setter are left out.
        /// </summary>
        [DataContract]
        public class resultEntry
        {
            /// <summary>
            /// Set only by the Video constructor and not read by any member of this class.
            /// </summary>
            Google.Apis.YouTube.v3.Data.Video m_video;
           
            /// <summary>
            /// Leaves every property at its default.
            /// </summary>
            public resultEntry()
            {
            }

            /// <summary>
            /// Copies snippet fields from a search item. Duration is not in that response, so
            /// DurationTimeSpan is still zero here and duration starts as "0:00:00" until
            /// YoutubeDuration is set.
            /// </summary>
            public resultEntry(Google.Apis.YouTube.v3.Data.SearchResult searchResult)
            {
                // Kept as the API sends it (HTML-encoded); YoutubeSearchResults.AddDataToListData
                // decodes each entry once.
                title = searchResult.Snippet.Title;
                mediaDescription = searchResult.Snippet.Description;
                id = searchResult.Id.VideoId;
                // Round-trips PublishedAt through its string form to get a DateTime.
                published = DateTime.Parse(searchResult.Snippet.PublishedAt.ToString());
                duration = DurationTimeSpan.ToString("g");
                // A thumbnail size can be absent; a missing size leaves its property null.
                if(searchResult.Snippet.Thumbnails.Medium != null)
                    LoResThumbnail = searchResult.Snippet.Thumbnails.Medium.Url;
                if (searchResult.Snippet.Thumbnails.High != null)
                    HiResThumbnail = searchResult.Snippet.Thumbnails.High.Url;
            }

            /// <summary>
            /// Keeps only the Video object; id, title, duration and the other properties stay at
            /// their defaults.
            /// </summary>
            public resultEntry(Google.Apis.YouTube.v3.Data.Video video)
            {
                m_video = video;
            }

            [DataMember] public string id { get; set; }
            TimeSpan DurationTimeSpan;
            /// <summary>
            /// Write-only; takes an ISO 8601 duration from the videos request. For example,
            /// "PT4M13S" parses to 4 minutes 13 seconds and duration becomes "0:04:13" in the "g"
            /// format. A malformed value throws FormatException from XmlConvert.
            /// </summary>
            public string YoutubeDuration
            { set { DurationTimeSpan =  XmlConvert.ToTimeSpan(value); duration = this.DurationTimeSpan.ToString("g"); } }
            [DataMember] public string duration { get; set; }
            [DataMember] public string LoResThumbnail { get; set; }
            [DataMember] public string HiResThumbnail { get; set; }
            [DataMember] public string title { get; set; }
            [DataMember] public string mediaDescription { get; set; }
            [DataMember] public DateTime published { get; set; }
            /// <summary>
            /// Links to neighbouring entries, set outside this class and not serialized.
            /// </summary>
            public resultEntry PrevResult { get; set; }
            public resultEntry NextResult { get; set; }
        }

        /// <summary>
        /// Holds results in the order they are added.
        /// </summary>
        public class youTubeSearchResults
        {
            public List<resultEntry> results = new List<resultEntry>();
            public void Clear()
            {
                results.Clear();
            }
            public void AddResult(Google.Apis.YouTube.v3.Data.SearchResult youtuberesult)
            {
                resultEntry res = new resultEntry(youtuberesult);
                results.Add(res);
            }

            public void AddResult(Google.Apis.YouTube.v3.Data.Video  youtuberesult)
            {
                resultEntry res = new resultEntry(youtuberesult);
                results.Add(res);
            }
        }

        /// <summary>
        /// Argument for SearchComplete: the constructor records category, region and keywords, and
        /// each search fills in the result list, TotalResults and Error.
        /// </summary>
        public class SearchCompleteEventArgs : EventArgs
        {
            public string Keywords;
            public string Category;
            public string Region;
            public string ResultsString;
            /// <summary>
            /// Null on success. When the search or the duration lookup fails, it is set to the
            /// exception and the results may be partly filled.
            /// </summary>
            public System.Exception Error;
            public youTubeSearchResults YoutubeSearchResults = new youTubeSearchResults();
            /// <summary>
            /// Total reported by the response's page info, not the number of entries in this page.
            /// </summary>
            public long TotalResults;

            

            public SearchCompleteEventArgs(string strCategory, string strRegion, string strKeywords)
            { Category = strCategory; Region = strRegion; Keywords = strKeywords; }
        }

        string m_strKeywords;
        
        string m_strCategory;
        
        /// <summary>
        /// Region sent through RegionCode on every request until changed.
        /// </summary>
        string m_strRegion = "US";

        public YoutubeSearchV3()
        {
        }

        public void SetKeywords(string strKeywords) { m_strKeywords = strKeywords; }

        public string Error { get; set; }

        public event YoutubeSearchV3.SearchCompleteHandler SearchComplete;

        string m_strLastSearchType;
        string m_strLastParam;
        /// <summary>
        /// Page token for the next request, where empty means the first page. StartSearch resets it
        /// when the search changes, and each response's NextPageToken replaces it.
        /// </summary>
        string _NextPageToken;
        /// <summary>
        /// Repeats the last search with the same type, parameter and keywords, so StartSearch keeps
        /// _NextPageToken and the next page is requested. Called before any StartSearch, it passes
        /// nulls and stops at the null-keywords check.
        /// </summary>
        public void GetMore()
        {
            StartSearch(m_strLastSearchType, m_strLastParam, m_strKeywords);
        }

        public void StartSearch(string strSearchType, string strParam, string strKeywords)
        {
            // A change in keywords, type or parameter starts over at the first page. For example,
            // searching "cats" after "dogs" clears the token, while calling again with "dogs"
            // continues from the stored page.
            if (m_strKeywords != strKeywords
                || m_strLastSearchType != strSearchType
                || m_strLastParam != strParam)
            {
                _NextPageToken = string.Empty;
            }
 

            // Stored before the null check, so GetMore later repeats these values even when this
            // call returns early.
            m_strLastSearchType = strSearchType;
            m_strLastParam = strParam;
            m_strKeywords = strKeywords;

            // Null keywords set Error and return without starting a thread or raising
            // SearchComplete; an empty string is accepted.
            if (m_strKeywords == null)
            {
                Error = "null? -> m_strKeywords: " + m_strKeywords;
                return;
            }

            Error = string.Empty;
            // The search runs on a new background thread so the caller returns at once; a
            // background thread does not keep the process alive at exit.
            Thread thread = new Thread( new ThreadStart(() =>
            {
                 try
                 {
                    // A null or empty type defaults to a keyword search.
                    if (string.IsNullOrEmpty(strSearchType))
                        strSearchType = "keywords";

                    // Type names are compared lower-cased, so "Keyword" and "KEYWORDS" both match.
                    switch (strSearchType.ToLower())
                    {
                        case "keywords":
                        case "keyword":
                            StartKeywordSearch();
                        break;                    

                        case "category":
                            // StartCategorySearch reads the category name from m_strCategory, so
                            // it must be set first.
                            m_strCategory = strParam;
                            StartCategorySearch();
                            break;

                        case  "regionXXX":
                            m_strRegion = strParam;
                            m_strKeywords = string.Empty;
                            StartKeywordSearch();
                            break;                         

                        // A region search reports an error through the event instead of running a
                        // search.
                        case "region":
                            {
                                Error = "region no longer implemented";
                                YoutubeSearchV3.SearchCompleteEventArgs regionArgs = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, m_strRegion, m_strRegion);
                                regionArgs.Error = new Exception(Error);
                                if (SearchComplete != null)
                                    SearchComplete(regionArgs);
                            }
                            break;

                        default:
                            {
                                Error = "invalid search type";
                                YoutubeSearchV3.SearchCompleteEventArgs invalidArgs = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, m_strRegion, m_strRegion);
                                invalidArgs.Error = new Exception(Error);
                                if (SearchComplete != null)
                                    SearchComplete(invalidArgs);
                            }
                            break;
                    }
                }
                catch (AggregateException exc)
                {
                    // Only AggregateException is caught here. The handler is raised first, then
                    // Error collects every inner message on its own line.
                    YoutubeSearchV3.SearchCompleteEventArgs ee = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, m_strRegion, m_strRegion);
                    ee.Error = exc;
                    if (SearchComplete != null)
                        SearchComplete( ee);

                    Error = "multiple exceptions:";
                    foreach (var e in exc.InnerExceptions)
                    {
                        Error += "\r\n" + e.Message;
                    }
                }
            }));
            thread.IsBackground = true;
            thread.Name = "YoutubeSearchV3";
            thread.Start();

        }

        /// <summary>
        /// Runs one page of a relevance-ordered video search for m_strKeywords in RegionCode,
        /// limited to embeddable, syndicated videos. It raises SearchComplete once whether it
        /// succeeds or fails. It clears m_strCategory, so the event reports no category.
        /// </summary>
        public void StartKeywordSearch()
        {
            m_strCategory = string.Empty;
            YoutubeSearchV3.SearchCompleteEventArgs SearchResultArgs = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, m_strRegion, m_strKeywords);

            try
            {
                var youtube = new YouTubeService(new BaseClientService.Initializer()
                {
                    ApplicationName = "Mitaren",
                    ApiKey = "YOUR_API_KEY"
                });

                // The part "id,snippet" asks for the video id and the snippet fields that
                // resultEntry reads.
                SearchResource.ListRequest searchListRequest = youtube.Search.List("id,snippet");

                searchListRequest.Q = m_strKeywords;
                searchListRequest.RegionCode = this.RegionCode;
                // 25 results per page; GetMore fetches the next 25.
                searchListRequest.MaxResults = 25;
                searchListRequest.Type = "video";
                // An empty token requests the first page.
                searchListRequest.PageToken = _NextPageToken;
                searchListRequest.Order = SearchResource.ListRequest.OrderEnum.Relevance; 
                searchListRequest.VideoEmbeddable = SearchResource.ListRequest.VideoEmbeddableEnum.True__;
                searchListRequest.VideoSyndicated = SearchResource.ListRequest.VideoSyndicatedEnum.True__;

                var searchResponse = searchListRequest.Execute();
                _NextPageToken = searchResponse.NextPageToken;
                SearchResultArgs.TotalResults = (long)searchResponse.PageInfo.TotalResults;

                // Builds a comma-separated id list such as "a,b,c,", whose trailing comma
                // AddDurationsToYoutubeSearchResults removes.
                string strVideoIDs = string.Empty;
                foreach (var searchResult in searchResponse.Items)
                {
                    SearchResultArgs.YoutubeSearchResults.AddResult(searchResult);
                    strVideoIDs += searchResult.Id.VideoId + ",";
                }

                // A second request is needed because the search response carries no duration.
                AddDurationsToYoutubeSearchResults(youtube, strVideoIDs, SearchResultArgs);

                
            }
            catch (Exception e)
            {
                // Any failure, including one in the duration lookup, is kept on the event argument
                // and in Error; results added before the failure stay in the list.
                SearchResultArgs.Error = e;
                this.Error = e.Message;
            }

            // Raised after the try, so handlers hear about success or failure exactly once.
            if (SearchComplete != null)
                SearchComplete( SearchResultArgs);
        }

        /// <summary>
        /// Fetches contentDetails for the listed ids in one videos request and writes each duration
        /// to every entry with that id. Entries whose id is not returned keep "0:00:00". An empty
        /// id list makes no request.
        /// </summary>
        private void AddDurationsToYoutubeSearchResults(YouTubeService youtube, string strVideoIDs, YoutubeSearchV3.SearchCompleteEventArgs SearchResultArgs)
        {
            if (!string.IsNullOrEmpty(strVideoIDs) )
            {
                // Drops the trailing comma, so "a,b," becomes "a,b".
                if (strVideoIDs.EndsWith(","))
                    strVideoIDs = strVideoIDs.Substring(0, strVideoIDs.Length - 1);

                VideosResource.ListRequest vlrequest = youtube.Videos.List("snippet,contentDetails");
                vlrequest.Id = strVideoIDs;
                VideoListResponse listResult = vlrequest.Execute();

                foreach (Google.Apis.YouTube.v3.Data.Video video in listResult.Items)
                {
                    // Scans every entry for each video, so a repeated id gets the duration in all
                    // its entries.
                    foreach (resultEntry entry in SearchResultArgs.YoutubeSearchResults.results)
                    {
                        if (entry.id == video.Id)
                        {
                            entry.YoutubeDuration = video.ContentDetails.Duration;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Region code sent with every request; defaults to "US".
        /// </summary>
        public string RegionCode
        {
            get { return m_strRegion; }
            set { m_strRegion = value; }
        }

        /// <summary>
        /// Finds the category id whose title contains m_strCategory, then searches videos in that
        /// category published in the last 30 days, ordered by relevance. It raises SearchComplete
        /// once.
        /// </summary>
        public void StartCategorySearch()
        {
            
            
            // The event reports an empty region, though RegionCode is still sent with the
            // requests.
            YoutubeSearchV3.SearchCompleteEventArgs SearchResultArgs = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, string.Empty, m_strKeywords);

            try
            {
                var youtube = new YouTubeService(new BaseClientService.Initializer()
                {
                    ApplicationName = "Mitaren",
                    ApiKey = "YOUR_API_KEY"
                });

               

                // Fetches the category list for RegionCode on every call to map the name to an id.
                VideoCategoriesResource.ListRequest categoriesRequest = youtube.VideoCategories.List("snippet");
                categoriesRequest.RegionCode = this.RegionCode;
                VideoCategoryListResponse categories = categoriesRequest.Execute();

                string strCategoryId = string.Empty;
                foreach (var item in categories.Items)
                {
                    // Case-insensitive substring match where the first match wins, so "music"
                    // picks a category titled "Music". With no match, strCategoryId stays empty. A
                    // null m_strCategory throws here and lands in the catch below.
                    if (item.Snippet.Title.ToLower().Contains(m_strCategory.ToLower()))
                    {
                        strCategoryId = item.Id;
                        break;
                    }
                }

                SearchResource.ListRequest searchListRequest = youtube.Search.List("snippet");

                // No query text, so results are chosen by category and date only.
                searchListRequest.Q = string.Empty;

                searchListRequest.PageToken = this._NextPageToken;
                searchListRequest.RegionCode = this.RegionCode;

                searchListRequest.Order = SearchResource.ListRequest.OrderEnum.Relevance;
                searchListRequest.VideoCategoryId = strCategoryId;
                // The cut-off is 30 days before the local current time.
                searchListRequest.PublishedAfter = DateTime.Now.Subtract(new TimeSpan(30,0,0,0));
                searchListRequest.MaxResults = 25;
                searchListRequest.Type = "video";

                searchListRequest.VideoEmbeddable = Google.Apis.YouTube.v3.SearchResource.ListRequest.VideoEmbeddableEnum.True__;
                searchListRequest.VideoSyndicated = Google.Apis.YouTube.v3.SearchResource.ListRequest.VideoSyndicatedEnum.True__;
                

                var searchResponse = searchListRequest.Execute();
                // Shares _NextPageToken with the keyword search, so GetMore continues whichever
                // search ran last.
                _NextPageToken = searchResponse.NextPageToken;
                SearchResultArgs.TotalResults = (long)searchResponse.PageInfo.TotalResults;
                string strVideoIDs = string.Empty;
                foreach (var searchResult in searchResponse.Items)
                {
                    SearchResultArgs.YoutubeSearchResults.AddResult(searchResult);
                    strVideoIDs += searchResult.Id.VideoId + ",";
                }

                AddDurationsToYoutubeSearchResults(youtube, strVideoIDs, SearchResultArgs);

                
            }
            catch (Exception e)
            {
                SearchResultArgs.Error = e;
                this.Error = e.Message;
            }

            if (SearchComplete != null)
                SearchComplete(SearchResultArgs);
        }

        /// <summary>
        /// Lists the most popular videos for RegionCode, one page of 25, and raises SearchComplete
        /// once. Entries use the Video constructor, so only the stored Video object is set on them.
        /// </summary>
        public void StartRegionSearch()
        {
            YoutubeSearchV3.SearchCompleteEventArgs SearchResultArgs = new YoutubeSearchV3.SearchCompleteEventArgs(m_strCategory, m_strRegion, m_strKeywords);
            try
            {
                var youtube = new YouTubeService(new BaseClientService.Initializer()
                {
                    ApplicationName = "Mitaren",
                    ApiKey = "YOUR_API_KEY"
                });

                
                VideosResource.ListRequest vlrequest = youtube.Videos.List("snippet");
                vlrequest.RegionCode = this.RegionCode;
                vlrequest.MaxResults = 25;
                vlrequest.Chart = VideosResource.ListRequest.ChartEnum.MostPopular;
                vlrequest.PageToken = _NextPageToken;
                VideoListResponse listResult = vlrequest.Execute();

                // The next page token and total come from the videos response here.
                _NextPageToken = listResult.NextPageToken;
                SearchResultArgs.TotalResults = (long)listResult.PageInfo.TotalResults;

                string strVideoIDs = string.Empty;
                foreach (Google.Apis.YouTube.v3.Data.Video video in listResult.Items)
                {
                    SearchResultArgs.YoutubeSearchResults.AddResult(video);
                    // Video ids come from Video.Id rather than SearchResult.Id.VideoId.
                    strVideoIDs += video.Id + ",";
                }

                AddDurationsToYoutubeSearchResults(youtube, strVideoIDs, SearchResultArgs);               

                
            }
            catch (Exception e)
            {
                SearchResultArgs.Error = e;
                this.Error = e.Message;
            }

            if (SearchComplete != null)
                SearchComplete(SearchResultArgs);
        }

        
    }
}
