// Stand-in for an Ollama server (Ollama itself can't be had here), for runs and tests: an HttpListener on
// localhost answering /api/tags, /api/pull (streamed progress), /api/delete and /api/generate from what it has
// been given. Pulled models are then listed and deleted ones go; it runs no model: a generated answer is only
// built from the prompt and says it comes from this stand-in.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OllamaStandIn
{
    public class OllamaStandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, JObject> _models = new Dictionary<string, JObject>();

        public OllamaStandInServer(int port, IEnumerable<string> installedModels = null)
        {
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            foreach (var name in installedModels ?? Enumerable.Empty<string>())
                Add(FullName(name));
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

        public void Dispose() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var body = request.HasEntityBody
                    ? JObject.Parse(new System.IO.StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())
                    : new JObject();
                var route = request.HttpMethod + " " + request.Url.AbsolutePath;
                Console.WriteLine(route + " " + body.ToString(Formatting.None));
                switch (route)
                {
                    case "GET /api/tags":
                        lock (_models) Write(response, 200, new JObject { ["models"] = new JArray(_models.Values.ToArray()) });
                        break;
                    case "POST /api/pull":
                        // Unlike Ollama, which downloads from its registry and fails for a name it
                        // can't find there, any name without whitespace succeeds here, and a
                        // "stream": false in the body is ignored, so progress is always streamed.
                        Pull(response, (string)body["model"] ?? (string)body["name"]);
                        break;
                    case "DELETE /api/delete":
                        bool removed;
                        lock (_models) removed = _models.Remove(FullName((string)body["model"] ?? (string)body["name"] ?? ""));
                        if (removed) Write(response, 200, null);
                        else Write(response, 404, Error("model '" + body["model"] + "' not found"));
                        break;
                    case "POST /api/generate":
                        Generate(response, body);
                        break;
                    default:
                        Write(response, 404, Error("not found"));
                        break;
                }
            }
            catch (Exception ex)
            {
                Write(response, 500, Error(ex.Message));
            }
        }

        private void Pull(HttpListenerResponse response, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Any(char.IsWhiteSpace))
            {
                Write(response, 400, Error("invalid model name"));
                return;
            }
            var model = FullName(name);
            var digest = Digest(model);
            // The total is a figure made from the name's length, not a real size: "llama3:latest"
            // has 13 characters and gives 1000000 * 23 = 23,000,000 bytes.
            var total = 1000000L * (model.Length + 10);

            response.StatusCode = 200;
            response.ContentType = "application/x-ndjson";
            response.SendChunked = true;
            void Line(JObject o)
            {
                var bytes = Encoding.UTF8.GetBytes(o.ToString(Formatting.None) + "\n");
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Flush();
                Thread.Sleep(50);
            }

            Line(new JObject { ["status"] = "pulling manifest" });
            for (var completed = 0L; completed <= total; completed += total / 4)
                Line(new JObject { ["status"] = "pulling " + digest.Substring(0, 12), ["digest"] = "sha256:" + digest, ["total"] = total, ["completed"] = completed });
            Line(new JObject { ["status"] = "verifying sha256 digest" });
            Line(new JObject { ["status"] = "writing manifest" });
            Add(model, total);
            Line(new JObject { ["status"] = "success" });
            response.Close();
        }

        /// <summary>
        /// Ollama streams the answer by default, one JSON line per piece; this stub ignores
        /// "stream" and always sends one object with done set to true.
        /// </summary>
        private void Generate(HttpListenerResponse response, JObject body)
        {
            var model = FullName((string)body["model"] ?? "");
            bool known;
            lock (_models) known = _models.ContainsKey(model);
            if (!known)
            {
                Write(response, 404, Error("model '" + body["model"] + "' not found, try pulling it first"));
                return;
            }
            var prompt = (string)body["prompt"] ?? "";
            var words = prompt.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var text = "[Ollama stand-in, " + model + "] Your prompt has " + words.Length + " words: \""
                + string.Join(" ", words.Take(20)) + (words.Length > 20 ? " ..." : "") + "\"";
            var context = (body["context"] as JArray ?? new JArray());
            // In Ollama the context holds the conversation's token encoding; here only the
            // prompt's word count is appended to the array sent in.
            context.Add(words.Length);
            Write(response, 200, new JObject
            {
                ["model"] = model,
                ["created_at"] = DateTime.UtcNow.ToString("o"),
                ["response"] = text,
                ["done"] = true,
                ["context"] = context
            });
        }

        private void Add(string model, long size = 0)
        {
            var parts = model.Split(':');
            var details = new JObject { ["format"] = "gguf", ["family"] = parts[0] };
            // A tag such as "7b" tells the size.
            if (System.Text.RegularExpressions.Regex.IsMatch(parts[1], @"^\d+(\.\d+)?b$"))
                details["parameter_size"] = parts[1].ToUpperInvariant();
            lock (_models)
                _models[model] = new JObject
                {
                    ["name"] = model,
                    ["model"] = model,
                    ["modified_at"] = DateTime.UtcNow.ToString("o"),
                    ["size"] = size,
                    ["digest"] = Digest(model),
                    ["details"] = details
                };
        }

        /// <summary>
        /// A name without a tag means its "latest" tag, as in Ollama.
        /// </summary>
        private static string FullName(string name) => name.Contains(":") ? name : name + ":latest";

        private static string Digest(string model)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(model)).Select(b => b.ToString("x2")));
        }

        private static JObject Error(string message) => new JObject { ["error"] = message };

        private static void Write(HttpListenerResponse response, int status, JObject json)
        {
            response.StatusCode = status;
            response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(json == null ? "" : json.ToString(Formatting.None));
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
