/*
 * Extracts a YouTube video id from a page URL, an API feed URL or a data link, keeps it in
 * YouTubeVideoID, and builds watch and player URLs from that id. ParseURL, ParseApiURL and the
 * XMLDataLink setter each overwrite the shared YouTubeVideoID. The URL properties read whatever
 * was stored last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Web;

namespace EllaFen
{
    public class YoutubeURLParser
    {
        private string m_strXMLDataLink;
        public string YouTubeVideoID;
        private string BaseAPIURL = @"http://gdata.youtube.com/feeds/api/videos/";

        public YoutubeURLParser()
        {
            
        }

        public string XMLDataLink
        {
            get { return m_strXMLDataLink; }
            set 
            { 
                m_strXMLDataLink = value;
                // A null link leaves YouTubeVideoID unchanged.
                if (value == null)
                    return;
                // Takes the text after the last slash, so "videos/abc123" gives "abc123"; with no
                // slash the whole value is the id.
                int lastslash = m_strXMLDataLink.LastIndexOf("/");
                if (lastslash != -1)
                {
                    YouTubeVideoID = m_strXMLDataLink.Substring(lastslash + 1);
                }
                else
                    YouTubeVideoID = value;


            }
        }

        public string YouTubePageURL
        {
            get
            {
                return @"https://www.youtube.com/watch?v=" + YouTubeVideoID;

            }
        }


        public string ParseURL(string strURL)
        {
            YouTubeVideoID = GetYoutubeIDFromURL(strURL);
            return YouTubeVideoID;
        }

        /// <summary>
        /// Strips BaseAPIURL from the front; any other string is taken as the id unchanged, and a
        /// null argument throws.
        /// </summary>
        public string ParseApiURL(string strURL)
        {
            if (strURL.StartsWith(BaseAPIURL))
            {
                YouTubeVideoID = strURL.Substring(BaseAPIURL.Length);
            }
            else
                YouTubeVideoID = strURL;
            return YouTubeVideoID;
        }

       
        public string FullScreenURL
        {
            get
            {
                return @"https://youtube.googleapis.com/v/" + YouTubeVideoID + @"?autoplay=1&showinfo=0";

            }
        }

        public static string GetHTMLTemplatePath(string strTemplateFileName)
        {
            return @"https://templates.example/PlayerTemplates/" + strTemplateFileName;
        } 

        public string GetYouPlayerTemplateURL
        {
            get
            {
                return @"https://youtube.googleapis.com/v/" + YouTubeVideoID + @"?autoplay=1&showinfo=0";
            }

        }

       
        /// <summary>
        /// Returns the v query value, or the text after "v=" in a query parameter named "query", so
        /// query=watch?v=abc gives "abc". Empty, relative or non-YouTube input returns null. The
        /// second block also accepts URLs whose host lacks "youtube." but whose full text contains
        /// it.
        /// </summary>
        public static string GetYoutubeIDFromURL(string YouTubePageURL)
        {
            if (string.IsNullOrEmpty(YouTubePageURL))
                return null;

            if(!Uri.IsWellFormedUriString(YouTubePageURL, UriKind.Absolute))
                return null;

            // A plain substring check before parsing; the host is checked below.
            if(!YouTubePageURL.Contains("youtube"))
                return null;

            var myUri = new Uri(YouTubePageURL);

            if (myUri.Host.Contains("youtube."))
            {
                string id = HttpUtility.ParseQueryString(new Uri(YouTubePageURL).Query)["v"];
                if (!string.IsNullOrEmpty(id))
                    return id;
            }

            if (myUri.AbsoluteUri.Contains("youtube."))
            {
                string id = HttpUtility.ParseQueryString(new Uri(YouTubePageURL).Query)["v"];
                if (!string.IsNullOrEmpty(id))
                    return id;

                string id2 = HttpUtility.ParseQueryString(new Uri(YouTubePageURL).Query)["query"];
                if (!string.IsNullOrEmpty(id2))
                {
                    int index;
                    if ((index = id2.IndexOf(@"v=")) > -1)
                    {
                        return id2.Substring(index + 2);
                    }
                }

                
            }



            return null;
        }

    }
}
