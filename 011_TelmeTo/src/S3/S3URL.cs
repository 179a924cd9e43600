using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace TelmeTo.S3
{
   public class S3URL
   {
        /// <summary>
        /// Host suffix used both to build virtual-host URLs and to find the bucket and key when
        /// parsing URLs.
        /// </summary>
        public static string s3endpoint = "s3.amazonaws.com";

        /// <summary>A local S3-compatible store used instead of AWS (setting TelmeToS3ServiceUrl); empty: AWS.</summary>
        public static string ServiceUrl = Properties.Settings.Default.TelmeToS3ServiceUrl;

        /// <summary>The bucket's objects over plain HTTP: https://bucket.s3.amazonaws.com/, or path style on the local store.</summary>
        public static string GetBucketRootURL(string bucket)
        {
            return string.IsNullOrEmpty(ServiceUrl) ? "https://" + bucket + "." + s3endpoint + "/" : ServiceUrl.TrimEnd('/') + "/" + bucket + "/";
        }
        /// <summary>
        /// Reads the server clock from the Date header of a HEAD request. An error reply is used
        /// too, because the WebException still carries the response and its Date header.
        /// </summary>
        static DateTime AmazonUtcNow(string endpoint, bool useSSL)
        {
            if (string.IsNullOrEmpty(endpoint))
                endpoint = s3endpoint;

            var s3 = (HttpWebRequest)WebRequest.Create((useSSL ? "https://" : "http://") + endpoint);
            s3.Method = "HEAD";
            NameValuePairs headers= new NameValuePairs();
            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)s3.GetResponse();
            }
            catch (WebException e)
            {
                resp= (HttpWebResponse)e.Response;
            }
            return DateTime.SpecifyKind(DateTime.Parse(resp.Headers["Date"]).ToUniversalTime(), DateTimeKind.Utc);
            
        }

        /// <summary>
        /// Builds the resource part of the URL: the bucket only for path style, then the key. ASCII
        /// letters, digits and '.' are kept; '-', '_' and '/' are kept only when
        /// generatingSignedUrl is set; every other character becomes '%' plus the lowercase hex of
        /// each UTF-8 byte. For example, key "a b/é.txt" gives a%20b/%c3%a9.txt (VHost) or
        /// bucket/a%20b/%c3%a9.txt (Path).
        /// </summary>
        static string S3Resource(string bucket, string key, string qs, RequestStyle style, bool generatingSignedUrl)
        {
            StringBuilder buf = new StringBuilder();
            if (style == RequestStyle.VHost)
            {
                //It's in the host already
            }
            else//path
                buf.Append(bucket);
            if (key != null)
            {
                if (style == RequestStyle.Path)
                    buf.Append('/');
                foreach (char c in key)
                    if (c <= 128 && (char.IsLetterOrDigit(c) || c == '.'))
                        buf.Append(c);
                    else if (generatingSignedUrl && Utils.In(c, '-', '_'))
                        buf.Append(c);
                    else if (generatingSignedUrl && Utils.In(c, '/'))
                        buf.Append(c);
                    else
                        foreach (byte b in Encoding.UTF8.GetBytes(new char[] { c }))
                            buf.Append("%" + Utils.ToBase16(b));
            }
            if (qs != null)
                buf.Append("?" + qs);
            return buf.ToString();
        }


        /// <summary>
        /// Builds the text to sign: the method, then one line per selected header, then '/' plus
        /// the resource with any query dropped. For GetSignedUrl, with no headers and expiry E,
        /// this gives "GET\n\n\nE\n/bucket/key". Header values appear alone, except x-amz-*
        /// headers, which are written as lowercased name:value.
        /// </summary>
        private static string MakeCanonicalString(RequestStyle style, string method, string resource, NameValuePairs headers, string expires)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(method);
            buf.Append("\n");

            NameValuePairs interestingHeaders = new NameValuePairs();
            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    if (key.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase) ||
                        key.Equals("Content-MD5", StringComparison.InvariantCultureIgnoreCase) ||
                        key.Equals("Date", StringComparison.InvariantCultureIgnoreCase) ||
                        key.StartsWith("x-amz-", true,CultureInfo.InvariantCulture))
                    {
                        interestingHeaders[key] = headers[key];
                    }
                }
            }

            //use the expires value as the timestamp if it has been specified
            if (interestingHeaders.ContainsKey("x-amz-date"))
                interestingHeaders["Date".ToLower()] = string.Empty;
            // When an expiry is given it fills the date slot, which is how signed URLs carry their
            // timestamp.
            if (expires != null)
                interestingHeaders["Date".ToLower()] = expires;

            // Content-Type and Content-MD5 always get a line, empty if absent, so each keeps a
            // fixed position in the string.
            foreach (string key in new string[] { "Content-Type", "Content-MD5" })
            {
                if (!interestingHeaders.ContainsKey(key))
                    interestingHeaders[key] = string.Empty;
            }

            // The ordinal sort orders Content-MD5, Content-Type, date and then x-amz-* keys,
            // because uppercase letters sort before lowercase ones.
            Comparison<string> comp = delegate (string lhs, string rhs) { return string.Compare(lhs, rhs, StringComparison.Ordinal); };
            foreach (string key in Utils.Sort(interestingHeaders.Keys, comp))
            {
                if (key.StartsWith("x-amz-",true,CultureInfo.InvariantCulture))
                {
                    buf.Append(key.ToLower());
                    buf.Append(":");
                    buf.Append(interestingHeaders[key].Trim());
                }
                else
                    buf.Append(interestingHeaders[key]);
                buf.Append("\n");
            }

            Converter<string, string> f = item => item.Replace(" ", "%20");
            // Anything after '?' is left out of the signed resource.
            var q = resource.IndexOf('?');
            if (q == -1)
                buf.Append("/" + f(resource));
            else
                buf.Append("/" + f(resource.Substring(0, q)));
            //okay, is a hack but I don't have time to re-work out how to get the canonical string right when building from the root folder, i.e. not specifying the name of
            //an object in the bucket; in which case the canonicalized resource should have a trailing '/' but this method doesn't provide this so I do it manually..
            if (style == RequestStyle.VHost)
                if (!resource.Contains("/"))
                    buf.Append("/");

            return buf.ToString();
        }

        public static string GetUnsignedURL(string bucket, string key)
        {
            var style = RequestStyle.VHost;
            S3Resource(bucket, key, null, style, true);
            S3Resource(bucket, key, null, RequestStyle.Path, true);
            return "http://" + bucket + "." + s3endpoint + "/" + key;
        }

        public static string GetSignedUrl(string strUnsignedURL, SSCredentials sscredentials)
        {
            S3Credentials s3Credentials = (S3Credentials)sscredentials;
            string sBucket = GetBucketNameFromURL(strUnsignedURL);
            string sKey = GetKeyFromURL(strUnsignedURL);
            DateTime dt = DateTime.Now.AddMinutes(1);
            return GetSignedUrl(sBucket, sKey, dt, s3Credentials.AccessKey, s3Credentials.SecretKey, false);
        }
        public static string GetBucketNameFromURL(string strURL)
        {
            strURL = strURL.Substring(7); // cut off http://
            int nPeriodOffset = strURL.IndexOf("." + s3endpoint, StringComparison.Ordinal);
            return strURL.Substring(0, nPeriodOffset);
        }
        public static string GetKeyFromURL(string strURL)
        {
            int offset = strURL.IndexOf(s3endpoint);
            if (offset < 0)
                throw new Exception("Invalid S3 URL");
            offset += s3endpoint.Length + 1; // add one because of the slash before the end point 
            return strURL.Substring(offset);
        }

        public static string GetSignedUrl(
            string bucket,
            string key,
            DateTime expirationTime,
            string accessKeyId,
            string secretAccessKey,
            bool useSSL)
        {
            var style = RequestStyle.VHost;
            string method = "GET";
            string canonicalResource = S3Resource(bucket, key, null, style, true);
            string canonicalResourceForPath = S3Resource(bucket, key, null, RequestStyle.Path, true);

            string url = (useSSL ? "https://" : "http://") + bucket + "." + s3endpoint + "/"; // for static website hosting bucket is "site1.yourdomain.com", 

            // Expiry as whole seconds since 1970-01-01 UTC; the cast to long drops any fraction of
            // a second.
            string expires = ((long)(expirationTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                              .TotalSeconds).ToString();

            string canonicalString = MakeCanonicalString(style, method, canonicalResourceForPath, null, expires);
            // The signature is the Base64 text of an HMAC-SHA1 over the canonical string, keyed by
            // the secret. It is URL-encoded below because Base64 can contain '+', '/' and '='.
            string signature = Utils.ToBase64(Utils.ToHMACSHA1(Encoding.UTF8, secretAccessKey, canonicalString));
            NameValuePairs parameters = new NameValuePairs();
            parameters["AWSAccessKeyId"] = accessKeyId;
            parameters["Expires"] = expires;
            parameters["Signature"] = signature;

            return url + canonicalResource + "?" + Utils.Join("&", parameters.ConvertAll(item => item.Key + "=" + UrlEncoding.Encode(item.Value)));
        }

        class Utils
        {
            
            /// <summary>
            /// Sorts a new list built from the input, so the source collection is left unchanged.
            /// </summary>
            public static IEnumerable<T> Sort<T>(IEnumerable<T> values, Comparison<T> comparison)
            {
                List<T> list = new List<T>(values);
                list.Sort(comparison);
                return list;
            }

            /// <summary>
            /// Converts lazily: each element is cast to X and converted only as the result is
            /// enumerated.
            /// </summary>
            public static IEnumerable<Y> ConvertAll<X, Y>(IEnumerable enumerable, Converter<X, Y> converter)
            {
                foreach (X x in enumerable)
                    yield return converter(x);
            }

            /// <summary>
            /// The separator goes before every item except the first; Convert.ToString turns a null
            /// item into an empty string.
            /// </summary>
            public static string Join<T>(string separator, IEnumerable<T> values)
            {
                StringBuilder buf = new StringBuilder();
                int i = 0;
                foreach (T value in values)
                {
                    if (i++ > 0) buf.Append(separator);
                    buf.Append(Convert.ToString(value));
                }

                return buf.ToString();
            }

            /// <summary>
            /// Array.IndexOf compares with Equals, so a boxed char matches another boxed char of
            /// the same value.
            /// </summary>
            public static bool In(object target, params object[] values)
            {
                return Array.IndexOf(values, target) > -1;
            }

            /// <summary>
            /// Keys the HMAC with the encoded key bytes and returns the 20-byte digest of the
            /// encoded input.
            /// </summary>
            public static byte[] ToHMACSHA1(Encoding encoding, string key, string input)
            {
                HMACSHA1 hashAlgorithm = new HMACSHA1(encoding.GetBytes(key));
                return hashAlgorithm.ComputeHash(encoding.GetBytes(input.ToCharArray()));
            }

            /// <summary>
            /// Two lowercase hex digits per byte; for example, byte 0xC3 becomes c3.
            /// </summary>
            public static string ToBase16(params byte[] bytes)
            {
                StringBuilder buf = new StringBuilder();
                foreach (byte b in bytes)
                    buf.Append(b.ToString("x2"));
                return buf.ToString();
            }

            public static string ToBase64(byte[] bytes)
            {
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Case-sensitive string-to-string dictionary when built with the default constructor.
        /// </summary>
        class NameValuePairs : Dictionary<string, string>
        {
            public NameValuePairs()
            {
            }

            public NameValuePairs(NameValuePairs other) : base(other)
            {
            }

            public NameValuePairs(IEqualityComparer<string> comparer) : base(comparer)
            {
            }

            /// <summary>
            /// For a name with several values, NameValueCollection returns them joined by commas.
            /// </summary>
            public static NameValuePairs From(NameValueCollection values)
            {
                NameValuePairs pairs = new NameValuePairs();
                foreach (string name in values.AllKeys)
                    pairs[name] = values[name];
                return pairs;
            }

            public void SetIfNotExists(string name, string value)
            {
                if (!ContainsKey(name))
                    this[name] = value;
            }

            public string GetIfExists(string name)
            {
                if (!ContainsKey(name))
                    return null;
                return this[name];
            }
            /// <summary>
            /// Joins the entries with commas, each written as KeyValuePair's "[key, value]" text.
            /// </summary>
            public override string ToString()
            {
                return Utils.Join(",", this);
            }

            public bool ContainsKeys(params string[] keys)
            {
                foreach (string key in keys)
                {
                    if (!ContainsKey(key))
                        return false;
                }
                return true;
            }

            public IEnumerable<TOutput> ConvertAll<TOutput>(Converter<KeyValuePair<string, string>, TOutput> converter)
            {
                return Utils.ConvertAll(this, converter);
            }

            /// <summary>
            /// Uses Add, so a key that is already present throws ArgumentException.
            /// </summary>
            public void AddRange(IEnumerable<KeyValuePair<string, string>> values)
            {
                foreach (KeyValuePair<string, string> kvp in values)
                    Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Path puts the bucket in the resource (bucket/key); VHost leaves the bucket to the host
        /// name.
        /// </summary>
        enum RequestStyle
        {
            Path,
            VHost
        }
   }
}
