/*
 * Fills HTML templates read from disk by replacing $$Name$$ placeholders with the supplied values,
 * saves the filled page as credits_current.html in the template's folder, and returns the filled
 * HTML. When the template file does not exist, each method returns the text "<path> not found"
 * instead of HTML, so callers always receive a string.
 */
using System;
using System.IO;
using System.Net;
using System.Security.AccessControl;

namespace EllaFen
{
    public class SlideShowElementHtmlFormatter
    {
        /// <summary>
        /// The two colours go into the template as given, while title, url, thumbnail, source and
        /// avatar are HTML-encoded first, so characters like &lt; or &amp; in them appear as text.
        /// </summary>
        public static string FormatCreditsHtml(string htmlTemplatePath, string title, string url, string thumbnail, 
            string source, string avatar, string background, string foreground)
        {
            if (System.IO.File.Exists(htmlTemplatePath))
            {
                string path = System.IO.Path.Combine(htmlTemplatePath);
                string s = System.IO.File.ReadAllText(path);

                s = s.Replace("$$CreditsForeground$$", foreground);
                s = s.Replace("$$CreditsBackground$$", background);
                s = s.Replace("$$CreditsTitle$$", WebUtility.HtmlEncode(title));
                s = s.Replace("$$CreditsUrl$$", WebUtility.HtmlEncode(url));
                s = s.Replace("$$CreditsThumbnail$$", WebUtility.HtmlEncode(thumbnail));
                s = s.Replace("$$CreditsSource$$", WebUtility.HtmlEncode(source));
                s = s.Replace("$$CreditsAvatar$$", WebUtility.HtmlEncode(avatar));

                string currentPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(htmlTemplatePath), "credits_current.html");
                System.IO.File.WriteAllText(currentPath, s);
                return s;
            }
            return htmlTemplatePath + " not found";
        }
        /// <summary>
        /// All values, including alert, text and icon, are inserted as given without encoding; the
        /// colours default to white on black. The result is saved to the same credits_current.html
        /// file that FormatCreditsHtml writes.
        /// </summary>
        public static string FormatAlertHtml(
            string htmlTemplatePath, string icon, string alert, string text, string background = "white", string foreground = "black")
        {
            if (System.IO.File.Exists(htmlTemplatePath))
            {
                string path = System.IO.Path.Combine(htmlTemplatePath);
                string s = System.IO.File.ReadAllText(path);

                s = s.Replace("$$AlertForeground$$", foreground);
				s = s.Replace("$$AlertBackground$$", background);
				s = s.Replace("$$AlertAlert$$", alert);
                s = s.Replace("$$AlertText$$", text);
                s = s.Replace("$$AlertIcon$$", icon);

                string currentPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(htmlTemplatePath), "credits_current.html");
                System.IO.File.WriteAllText(currentPath, s);
                return s;
            }
            return htmlTemplatePath + " not found";
        }
    }
}
