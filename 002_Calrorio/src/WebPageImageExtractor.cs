using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;

namespace Calrorio
{
    /// <summary>
    /// Finds the images a web page offers as a link thumbnail: its og:image and twitter:image
    /// first, then the page's img elements, as absolute URLs without repeats.
    /// </summary>
    public static class WebPageImageExtractor
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public static async Task<List<string>> ExtractImagesAsync(string url)
        {
            var images = new List<string>();
            string html;
            try
            {
                // Any failure, including the 20 s timeout, logs and gives an empty list instead of
                // throwing.
                html = await Client.GetStringAsync(url);
            }
            catch (Exception ex)
            {
                App.LogEvent("WebPageImageExtractor: " + url + " - " + ex.Message);
                return images;
            }
            return ExtractImages(html, new Uri(url));
        }

        public static List<string> ExtractImages(string html, Uri pageUri)
        {
            var images = new List<string>();
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            // Meta images are added first, so they lead the list ahead of any img element.
            var meta = doc.DocumentNode.SelectNodes("//meta[@property='og:image' or @name='twitter:image' or @property='twitter:image']");
            if (meta != null)
                foreach (var node in meta)
                    Add(images, pageUri, node.GetAttributeValue("content", ""));
            var imgs = doc.DocumentNode.SelectNodes("//img[@src]");
            if (imgs != null)
                foreach (var node in imgs)
                    Add(images, pageUri, node.GetAttributeValue("src", ""));
            return images;
        }

        static void Add(List<string> images, Uri pageUri, string src)
        {
            // Entities such as &amp; in query strings are decoded before the URL is built.
            src = HtmlEntity.DeEntitize(src ?? "").Trim();
            // Inline data: images are skipped because they have no URL to fetch.
            if (src.Length == 0 || src.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                return;
            Uri absolute;
            // Relative sources resolve against the page's URL. Sources that cannot form a URL are
            // skipped.
            if (!Uri.TryCreate(pageUri, src, out absolute))
                return;
            // Only http and https remain, which drops schemes such as javascript: or file:.
            if (absolute.Scheme != Uri.UriSchemeHttp && absolute.Scheme != Uri.UriSchemeHttps)
                return;
            // The first occurrence keeps its place, and later repeats of the same absolute URL are
            // dropped.
            if (!images.Contains(absolute.AbsoluteUri))
                images.Add(absolute.AbsoluteUri);
        }
    }
}
