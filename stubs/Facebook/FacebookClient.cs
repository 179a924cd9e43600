// Stand-in for the Facebook C# SDK (not served by any registry): FacebookClient over the Graph API's HTTP, the members the code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        /// <summary>Graph API root; every path the caller gives is relative to it.</summary>
        public static string GraphUrl = "https://graph.facebook.com/";

        static readonly HttpClient Http = new HttpClient();

        public string AccessToken { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }

        public FacebookClient() { }

        /// <summary>
        /// A null or empty token is stored as it is in this stub, where the SDK throws
        /// ArgumentNullException.
        /// </summary>
        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public object Get(string path)
        {
            return Get(path, null);
        }

        public object Get(string path, object parameters)
        {
            var args = ToDictionary(parameters);
            return Send(HttpMethod.Get, BuildUrl(path, args), null);
        }

        public object Post(object parameters)
        {
            return Post("", parameters);
        }

        public object Post(string path, object parameters)
        {
            var args = ToDictionary(parameters);
            if (!string.IsNullOrEmpty(AccessToken) && !args.ContainsKey("access_token"))
                args["access_token"] = AccessToken;
            var body = new FormUrlEncodedContent(args.Select(p => new KeyValuePair<string, string>(p.Key, Convert.ToString(p.Value))));
            return Send(HttpMethod.Post, GraphUrl + (path ?? "").TrimStart('/'), body);
        }

        public object Delete(string path)
        {
            return Send(HttpMethod.Delete, BuildUrl(path, new Dictionary<string, object>()), null);
        }

        /// <summary>The web logout address: next and access_token as query values.</summary>
        public Uri GetLogoutUrl(object parameters)
        {
            var args = ToDictionary(parameters);
            return new Uri("https://www.facebook.com/logout.php" + Query(args, "?"));
        }

        string BuildUrl(string path, Dictionary<string, object> args)
        {
            if (!string.IsNullOrEmpty(AccessToken) && !args.ContainsKey("access_token"))
                args["access_token"] = AccessToken;
            // a full "next" paging address is used as it is
            string url = (path ?? "").StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : GraphUrl + (path ?? "").TrimStart('/');
            if (path != null && path.StartsWith("http", StringComparison.OrdinalIgnoreCase) && url.Contains("access_token="))
                return url;
            return url + Query(args, url.Contains("?") ? "&" : "?");
        }

        static string Query(Dictionary<string, object> args, string lead)
        {
            if (args.Count == 0) return "";
            return lead + string.Join("&", args.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
        }

        static object Send(HttpMethod method, string url, HttpContent body)
        {
            var request = new HttpRequestMessage(method, url) { Content = body };
            var response = Http.SendAsync(request).GetAwaiter().GetResult();
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            object result = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonObject.Convert(JToken.Parse(text));
            var error = (result as JsonObject)?["error"] as JsonObject;
            if (error != null)
            {
                string message = Convert.ToString(error["message"]);
                if (Convert.ToString(error["type"]) == "OAuthException")
                    throw new FacebookOAuthException(message);
                throw new FacebookApiException(message);
            }
            if (!response.IsSuccessStatusCode)
                throw new FacebookApiException(response.ReasonPhrase);
            return result;
        }

        /// <summary>Anonymous objects and dictionaries alike become name/value pairs.</summary>
        static Dictionary<string, object> ToDictionary(object parameters)
        {
            var result = new Dictionary<string, object>();
            if (parameters == null) return result;
            if (parameters is IDictionary<string, object> dict)
            {
                foreach (var p in dict) result[p.Key] = p.Value;
                return result;
            }
            foreach (PropertyInfo p in parameters.GetType().GetProperties())
                result[p.Name] = p.GetValue(parameters, null);
            return result;
        }
    }

    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message) { }
    }

    public class FacebookOAuthException : FacebookApiException
    {
        public FacebookOAuthException(string message) : base(message) { }
    }
}
