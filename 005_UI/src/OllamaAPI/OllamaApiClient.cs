using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace OllamaAPI
{
    /// <summary>
    /// Client of an Ollama server's HTTP API. The address is the OllamaBaseUrl setting (Ollama's own default,
    /// http://localhost:11434, on this machine) unless one is given.
    /// </summary>
    public class OllamaApiClient
    {
        /// <summary>
        /// Ollama has no endpoint that lists the models it can pull, so the catalogue is this file beside the
        /// program.
        /// </summary>
        public const string CatalogFileName = "OllamaModels.json";

        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        private readonly HttpClient _http;
        private List<Model> _catalog;

        public OllamaApiClient() : this(UI.Properties.Settings.Default.OllamaBaseUrl) { }

        public OllamaApiClient(string baseUrl)
        {
            // Generating or pulling on a slow machine takes minutes.
            _http = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromMinutes(10) };
        }

        /// <summary>
        /// The models installed on the server (/api/tags).
        /// </summary>
        public async Task<ModelListResponse> ListModelsAsync()
        {
            return JsonConvert.DeserializeObject<ModelListResponse>(await SendAsync(HttpMethod.Get, "api/tags", null));
        }

        /// <summary>
        /// The models that can be installed, read from the catalogue file once and again when forceRefresh is set.
        /// </summary>
        public Task<List<Model>> ListAvailableModelsAsync(bool forceRefresh)
        {
            if (_catalog == null || forceRefresh)
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CatalogFileName);
                _catalog = JsonConvert.DeserializeObject<List<Model>>(File.ReadAllText(path));
            }
            return Task.FromResult(_catalog);
        }

        /// <summary>
        /// Pulls a model (/api/pull), reporting each status line the server streams; a download step ends in its
        /// percentage, e.g. "pulling 8eeb52dfb3bb 45%".
        /// </summary>
        public async Task InstallModelAsync(string name, IProgress<string> progress)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, "api/pull") { Content = Json(new { model = name, stream = true }) })
            using (var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                await EnsureSuccessAsync(response);
                using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync()))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        var status = JObject.Parse(line);
                        if (status["error"] != null)
                            throw new InvalidOperationException("Ollama: " + status["error"]);

                        var text = (string)status["status"];
                        var total = (long?)status["total"] ?? 0;
                        if (total > 0)
                            text += " " + ((long?)status["completed"] ?? 0) * 100 / total + "%";
                        progress?.Report(text);
                    }
                }
            }
        }

        public async Task DeleteModelAsync(string name)
        {
            await SendAsync(HttpMethod.Delete, "api/delete", new { model = name });
        }

        /// <summary>
        /// One whole answer of model to prompt (/api/generate, not streamed). context is the Context of an
        /// earlier answer, to go on from it; system replaces the model's system prompt. Both may be null.
        /// </summary>
        public async Task<GenerateResponse> GenerateAIResponseAsync(string prompt, string model, List<int> context, string system)
        {
            var json = await SendAsync(HttpMethod.Post, "api/generate", new { model, prompt, stream = false, context, system });
            return JsonConvert.DeserializeObject<GenerateResponse>(json);
        }

        private async Task<string> SendAsync(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null) request.Content = Json(body);
                using (var response = await _http.SendAsync(request))
                {
                    await EnsureSuccessAsync(response);
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        private static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body, _jsonSettings), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Ollama answers a failure with {"error": "..."}; that message goes into the exception.
        /// </summary>
        private static async Task EnsureSuccessAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode) return;
            var body = await response.Content.ReadAsStringAsync();
            string error = null;
            try { error = (string)JObject.Parse(body)["error"]; } catch (JsonException) { }
            throw new HttpRequestException("Ollama: " + (error ?? body) + " (" + (int)response.StatusCode + " " + response.StatusCode + ")");
        }
    }
}
