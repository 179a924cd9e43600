using Xunit;

namespace EllaFen.Tests
{
    public class YoutubeURLParserTests
    {
        [Fact]
        public void ParseURL_ReadsTheVideoIdAndBuildsTheLinks()
        {
            var parser = new YoutubeURLParser();
            Assert.Equal("abc123", parser.ParseURL("https://www.youtube.com/watch?v=abc123&t=10"));
            Assert.Equal("https://www.youtube.com/watch?v=abc123", parser.YouTubePageURL);
            Assert.Equal("https://youtube.googleapis.com/v/abc123?autoplay=1&showinfo=0", parser.FullScreenURL);
        }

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
            Assert.Equal("vid1", parser.ParseApiURL("http://gdata.youtube.com/feeds/api/videos/vid1"));
            Assert.Equal("plainid", parser.ParseApiURL("plainid"));
            parser.XMLDataLink = "http://gdata.youtube.com/feeds/api/videos/vid2";
            Assert.Equal("vid2", parser.YouTubeVideoID);
        }
    }
}
