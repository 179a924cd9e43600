// Local stand-in for the program's AI service (it can't be had here): an HttpListener on loopback answering
// POST /AI/stream as AIWindow calls it (JSON with provider and prompt, header X-AI-ApiKey) with server-sent
// "data: {"response": ...}" lines and "data: [DONE]". It runs no model: the answer is built from the prompt
// and says it comes from this stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelmeToServiceStandIn
{
    public class AIStandIn : ListenerStandIn
    {
        /// <summary>Listens at the URL (e.g. http://127.0.0.1:8735/), the value of the program's AIApiUrl.</summary>
        public AIStandIn(string url) : base(url) { }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/AI/stream")
                    Write(response, 404, "not found");
                else if (string.IsNullOrEmpty(request.Headers["X-AI-ApiKey"]))
                    Write(response, 401, "no API key");
                else
                    Stream(response, JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()));
            }
            catch (Exception ex)
            {
                Write(response, 500, ex.Message);
            }
        }

        void Stream(HttpListenerResponse response, JObject body)
        {
            var prompt = (string)body["prompt"] ?? "";
            var words = prompt.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var text = "[AI stand-in, " + ((string)body["provider"] ?? "no provider") + "] Your prompt has " + words.Length + " words: \""
                + string.Join(" ", words.Take(20)) + (words.Length > 20 ? " ..." : "") + "\"";

            response.StatusCode = 200;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            void Line(string data)
            {
                var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Flush();
                Thread.Sleep(20);
            }
            // One fragment a word, as a model's answer streams in.
            foreach (var piece in text.Split(' ').Select((w, i) => i == 0 ? w : " " + w))
                Line(new JObject { ["response"] = piece }.ToString(Formatting.None));
            Line("[DONE]");
            response.Close();
        }

        static void Write(HttpListenerResponse response, int status, string message)
        {
            response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(message);
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
