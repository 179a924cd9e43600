// Local stand-in for the S3 bucket the program's package files go to (AWS can't be had here): an HttpListener on
// loopback serving the path-style S3 calls the code makes (list buckets, create bucket, list objects, PUT/GET/HEAD/
// DELETE object with Range, multipart upload), keeping the objects in memory. Requests are not checked against
// credentials; objects are readable without a signature, as the code's public-read uploads are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace TelmeToServiceStandIn
{
    public class S3StandIn : ListenerStandIn
    {
        class S3Object
        {
            public byte[] Data;
            public string ContentType;
            public string ETag;
            public DateTime LastModified;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, SortedDictionary<string, S3Object>> _buckets = new Dictionary<string, SortedDictionary<string, S3Object>>();
        private readonly Dictionary<string, SortedDictionary<int, byte[]>> _uploads = new Dictionary<string, SortedDictionary<int, byte[]>>();

        /// <summary>Listens at the URL (e.g. http://127.0.0.1:8734/), the value of the TelmeToS3ServiceUrl setting.</summary>
        public S3StandIn(string url) : base(url) { }

        /// <summary>The object's bytes, or null.</summary>
        public byte[] GetObject(string bucket, string key)
        {
            lock (_lock) return _buckets.TryGetValue(bucket, out var objects) && objects.TryGetValue(key, out var o) ? o.Data : null;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string raw = request.RawUrl;
                int q = raw.IndexOf('?');
                string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimStart('/');
                var query = System.Web.HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
                int slash = path.IndexOf('/');
                string bucket = slash < 0 ? path : path.Substring(0, slash);
                string key = slash < 0 ? "" : path.Substring(slash + 1);
                string method = request.HttpMethod;

                if (bucket == "")
                {
                    // Each bucket's CreationDate is the time of the request, where S3 gives the
                    // time the bucket was created.
                    lock (_lock)
                        Xml(response, 200, "<ListAllMyBucketsResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Owner><ID>local</ID><DisplayName>local</DisplayName></Owner><Buckets>"
                            + string.Concat(_buckets.Keys.Select(b => "<Bucket><Name>" + b + "</Name><CreationDate>" + Date(DateTime.UtcNow) + "</CreationDate></Bucket>")) + "</Buckets></ListAllMyBucketsResult>");
                    return;
                }
                if (key == "")
                {
                    if (method == "PUT")
                    {
                        lock (_lock) if (!_buckets.ContainsKey(bucket)) _buckets[bucket] = new SortedDictionary<string, S3Object>(StringComparer.Ordinal);
                        Empty(response, 200);
                        return;
                    }
                    SortedDictionary<string, S3Object> objects;
                    lock (_lock) _buckets.TryGetValue(bucket, out objects);
                    if (objects == null) { Error(response, 404, "NoSuchBucket", bucket); return; }
                    if (method == "HEAD") { Empty(response, 200); return; }
                    string prefix = query["prefix"] ?? "";
                    // All keys with the prefix come back in one response with IsTruncated false,
                    // and max-keys, marker and delimiter are ignored; S3 pages at 1000 keys and
                    // groups keys under a delimiter into CommonPrefixes.
                    lock (_lock)
                        Xml(response, 200, "<ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Name>" + bucket + "</Name><Prefix>" + SecurityElement.Escape(prefix) + "</Prefix><MaxKeys>1000</MaxKeys><IsTruncated>false</IsTruncated>"
                            + string.Concat(objects.Where(o => o.Key.StartsWith(prefix, StringComparison.Ordinal)).Select(o => "<Contents><Key>" + SecurityElement.Escape(o.Key) + "</Key><LastModified>" + Date(o.Value.LastModified)
                                + "</LastModified><ETag>&quot;" + o.Value.ETag + "&quot;</ETag><Size>" + o.Value.Data.Length + "</Size><StorageClass>STANDARD</StorageClass></Contents>"))
                            + "</ListBucketResult>");
                    return;
                }

                string uploadId = query["uploadId"];
                if (method == "POST" && (query.GetValues(null) ?? new string[0]).Contains("uploads"))
                {
                    // The bucket is not checked and the request's Content-Type is not kept, where
                    // S3 answers NoSuchBucket and gives the finished object the type set here.
                    string id = Guid.NewGuid().ToString("N");
                    lock (_lock) _uploads[id] = new SortedDictionary<int, byte[]>();
                    Xml(response, 200, "<InitiateMultipartUploadResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Bucket>" + bucket + "</Bucket><Key>" + SecurityElement.Escape(key) + "</Key><UploadId>" + id + "</UploadId></InitiateMultipartUploadResult>");
                    return;
                }
                if (uploadId != null)
                {
                    SortedDictionary<int, byte[]> parts;
                    lock (_lock) _uploads.TryGetValue(uploadId, out parts);
                    if (parts == null) { Error(response, 404, "NoSuchUpload", uploadId); return; }
                    if (method == "PUT")
                    {
                        byte[] part = Body(request);
                        // Any part number and any part size is taken, where S3 allows part numbers
                        // 1 to 10000 and, on completion, rejects parts below 5 MB other than the
                        // last.
                        lock (_lock) parts[int.Parse(query["partNumber"])] = part;
                        response.AddHeader("ETag", "\"" + Md5(part) + "\"");
                        Empty(response, 200);
                    }
                    else if (method == "POST")
                    {
                        // The part list sent to complete the upload is read and ignored: every
                        // stored part is joined in number order, and the ETag is the MD5 of the
                        // whole object, where S3 joins only the listed parts and gives an ETag
                        // made from the part MD5s with a dash and the part count.
                        Body(request);
                        byte[] data;
                        lock (_lock) { data = parts.Values.SelectMany(p => p).ToArray(); _uploads.Remove(uploadId); }
                        string etag = Put(bucket, key, data, null);
                        if (etag == null) { Error(response, 404, "NoSuchBucket", bucket); return; }
                        Xml(response, 200, "<CompleteMultipartUploadResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Bucket>" + bucket + "</Bucket><Key>" + SecurityElement.Escape(key) + "</Key><ETag>&quot;" + etag + "&quot;</ETag></CompleteMultipartUploadResult>");
                    }
                    else
                    {
                        lock (_lock) _uploads.Remove(uploadId);
                        Empty(response, 204);
                    }
                    return;
                }

                if (method == "PUT")
                {
                    string etag = Put(bucket, key, Body(request), request.ContentType);
                    if (etag == null) { Error(response, 404, "NoSuchBucket", bucket); return; }
                    response.AddHeader("ETag", "\"" + etag + "\"");
                    Empty(response, 200);
                    return;
                }
                if (method == "DELETE")
                {
                    // A DELETE in a missing bucket still gives 204, where S3 answers NoSuchBucket.
                    lock (_lock) if (_buckets.TryGetValue(bucket, out var objects)) objects.Remove(key);
                    Empty(response, 204);
                    return;
                }
                S3Object o;
                lock (_lock) o = _buckets.TryGetValue(bucket, out var objects) && objects.TryGetValue(key, out var found) ? found : null;
                if (o == null) { Error(response, 404, "NoSuchKey", key); return; }
                long from = 0, to = o.Data.Length - 1;
                string range = request.Headers["Range"];
                bool partial = range != null && range.StartsWith("bytes=");
                if (partial)
                {
                    // Only one range of the form bytes=first-last or bytes=first- is read; a
                    // suffix range like bytes=-500 fails in long.Parse and gives a 500, where S3
                    // sends the last 500 bytes.
                    string[] ends = range.Substring(6).Split('-');
                    from = long.Parse(ends[0]);
                    if (ends.Length > 1 && ends[1] != "") to = Math.Min(to, long.Parse(ends[1]));
                    if (from >= o.Data.Length) { Error(response, 416, "InvalidRange", range); return; }
                    response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + o.Data.Length);
                }
                response.StatusCode = partial ? 206 : 200;
                response.ContentType = o.ContentType ?? "application/octet-stream";
                response.AddHeader("ETag", "\"" + o.ETag + "\"");
                response.AddHeader("Last-Modified", o.LastModified.ToString("R"));
                response.ContentLength64 = to - from + 1;
                if (method != "HEAD") response.OutputStream.Write(o.Data, (int)from, (int)(to - from + 1));
                response.Close();
            }
            catch (Exception e)
            {
                try { Error(response, 500, "InternalError", e.Message); } catch (Exception) { }
            }
        }

        string Put(string bucket, string key, byte[] data, string contentType)
        {
            lock (_lock)
            {
                if (!_buckets.TryGetValue(bucket, out var objects)) return null;
                var o = new S3Object { Data = data, ContentType = contentType, ETag = Md5(data), LastModified = DateTime.UtcNow };
                objects[key] = o;
                return o.ETag;
            }
        }

        /// <summary>The request's payload; an aws-chunked body (SigV4 streaming) is decoded to its data.</summary>
        static byte[] Body(HttpListenerRequest request)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string sha = request.Headers["x-amz-content-sha256"] ?? "";
            if (!sha.StartsWith("STREAMING-") && (request.Headers["Content-Encoding"] ?? "").IndexOf("aws-chunked", StringComparison.OrdinalIgnoreCase) < 0)
                return body;
            var data = new MemoryStream();
            int pos = 0;
            while (pos < body.Length)
            {
                int eol = IndexOfCrLf(body, pos);
                if (eol < 0) break;
                string header = Encoding.ASCII.GetString(body, pos, eol - pos);
                int size = Convert.ToInt32(header.Split(';')[0].Trim(), 16);
                pos = eol + 2;
                if (size == 0) break;
                data.Write(body, pos, size);
                pos += size + 2;
            }
            return data.ToArray();
        }

        static int IndexOfCrLf(byte[] b, int start)
        {
            for (int i = start; i + 1 < b.Length; i++)
                if (b[i] == '\r' && b[i + 1] == '\n') return i;
            return -1;
        }

        static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

        static void Xml(HttpListenerResponse response, int status, string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
            response.StatusCode = status;
            response.ContentType = "application/xml";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static void Empty(HttpListenerResponse response, int status)
        {
            response.StatusCode = status;
            response.ContentLength64 = 0;
            response.Close();
        }

        static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            Xml(response, status, "<Error><Code>" + code + "</Code><Message>" + SecurityElement.Escape(message) + "</Message><RequestId>local</RequestId></Error>");
        }
    }

    /// <summary>An HttpListener on a loopback URL that hands each request to Handle on its own task.</summary>
    public abstract class ListenerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected ListenerStandIn(string url)
        {
            _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }

        protected abstract void Handle(HttpListenerContext context);
    }
}
