/*
 * Checks YoutubeURLParser's video id extraction and link building, and that YouTube search results
 * keep their title and description text as given.
 */
using Xunit;

namespace EllaFen.Tests
{
    public class YoutubeURLParserTests
    {
        [Fact]
        public void ParseURL_ReadsTheVideoIdAndBuildsTheLinks()
        {
            var parser = new YoutubeURLParser();
            // The id is the v parameter's value, ending at "&". The page and full-screen links are
            // rebuilt from that id.
            Assert.Equal("abc123", parser.ParseURL("https://www.youtube.com/watch?v=abc123&t=10"));
            Assert.Equal("https://www.youtube.com/watch?v=abc123", parser.YouTubePageURL);
            Assert.Equal("https://youtube.googleapis.com/v/abc123?autoplay=1&showinfo=0", parser.FullScreenURL);
        }

        /// <summary>
        /// In the m. host case the id is read from "v=" inside query text. The other inputs give
        /// null: a host other than YouTube, text with no URL, a YouTube URL without v=, and null.
        /// </summary>
        [Theory]
        [InlineData("https://m.youtube.com/results?query=x%20v=xyz9", "xyz9")]
        [InlineData("https://vimeo.com/watch?v=abc", null)]
        [InlineData("not a url youtube", null)]
        [InlineData("https://www.youtube.com/feed/trending", null)]
        [InlineData(null, null)]
        public void GetYoutubeIDFromURL_Cases(string url, string id)
        {
            Assert.Equal(id, YoutubeURLParser.GetYoutubeIDFromURL(url));
        }

        [Fact]
        public void ApiAndDataLinks_TakeTheLastPart()
        {
            var parser = new YoutubeURLParser();
            // For API links the id is the part after the last slash. Text without a slash comes
            // back unchanged.
            Assert.Equal("vid1", parser.ParseApiURL("http://gdata.youtube.com/feeds/api/videos/vid1"));
            Assert.Equal("plainid", parser.ParseApiURL("plainid"));
            // Setting XMLDataLink makes YouTubeVideoID read its last part the same way.
            parser.XMLDataLink = "http://gdata.youtube.com/feeds/api/videos/vid2";
            Assert.Equal("vid2", parser.YouTubeVideoID);
        }

        [Fact]
        public void SearchResult_TitleAndDescriptionKeepPlusAndPercentSigns()
        {
            var results = new YoutubeSearchV3.youTubeSearchResults();
            results.AddResult(new Google.Apis.YouTube.v3.Data.SearchResult
            {
                Id = new Google.Apis.YouTube.v3.Data.ResourceId { VideoId = "vid3" },
                Snippet = new Google.Apis.YouTube.v3.Data.SearchResultSnippet
                {
                    Title = "C++ tips: 100% faster",
                    Description = "1+1 and 50%25 off",
                    PublishedAt = "2024-01-02T03:04:05Z",
                    Thumbnails = new Google.Apis.YouTube.v3.Data.ThumbnailDetails()
                }
            });
            // The text is not URL-decoded: "+" stays and "%25" is not turned into "%".
            Assert.Equal("C++ tips: 100% faster", results.results[0].title);
            Assert.Equal("1+1 and 50%25 off", results.results[0].mediaDescription);
        }
    }
}
