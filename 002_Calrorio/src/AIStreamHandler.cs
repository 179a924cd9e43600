using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Calrorio
{
    /// <summary>
    /// Streams AI chat responses from the context-aware MitarenAPI endpoint to the WebView2 frontend.
    /// Analyzes user queries to determine which local data (email, calendar, contacts) to fetch,
    /// pre-builds context in memory, then POSTs the enriched prompt to the API.
    /// API failures are returned as responses prefixed with [no-key], [auth], [connection],
    /// or [server-error] so the WebView2 JS layer can handle them gracefully.
    /// </summary>
    public class AIStreamHandler
    {
        private static readonly HttpClient httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(120)
        };

        private static bool _servicePointConfigured;

        private readonly AIContextBridge _contextBridge;
        private readonly Action<string> _postMessage;
        private CancellationTokenSource _cts;

        private const string SystemPrompt =
            "You are Mitaren Assistant, integrated into the Mitaren desktop app. " +
            "When local data is provided in <context> tags, use it to answer the user's question. " +
            "Reference specific emails by subject and sender when relevant. Be concise and helpful.";

        // Conversation history accumulates across calls until cleared.
        private readonly List<ChatMessageEntry> _conversationHistory = new List<ChatMessageEntry>();

        public AIStreamHandler(AIContextBridge contextBridge, Action<string> postMessage)
        {
            _contextBridge = contextBridge;
            _postMessage = postMessage;
        }

        /// <summary>
        /// Analyzes the query locally, pre-builds context if needed, then streams from the API.
        /// Each failure mode produces a distinct response so the JS can dispatch the right UX.
        /// </summary>
        public async Task HandleAsync(string query, string requestId, string pageContent = null)
        {
            // Starting a new request cancels the previous one's token. The earlier stream then
            // throws OperationCanceledException at its next check and ends silently, without
            // sending a done message.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            try
            {
                // Resolve provider from settings and use its key
                string provider = AppCredentials.AIProvider;
                // Any provider value other than "openai" is treated as Anthropic, both when
                // choosing the key and when falling back.
                string apiKey = provider == "openai"
                    ? AppCredentials.OpenAIApiKey
                    : AppCredentials.AnthropicApiKey;

                // If the preferred provider has no key, try the other one
                if (string.IsNullOrEmpty(apiKey))
                {
                    if (provider == "openai")
                    {
                        apiKey = AppCredentials.AnthropicApiKey;
                        provider = "anthropic";
                    }
                    else
                    {
                        apiKey = AppCredentials.OpenAIApiKey;
                        provider = "openai";
                    }
                }

                // Reached only when neither provider has a key. At this point nothing has been
                // added to history yet.
                if (string.IsNullOrEmpty(apiKey))
                {
                    SendDone(requestId, null, "[no-key] No API key is configured. Go to Settings > Accounts & Credentials and enter your Anthropic or OpenAI API key.");
                    return;
                }

                // 1. Analyze query locally — no LLM call
                var hint = AIContextAnalyzer.Analyze(query);

                // 2. If query needs local data, pre-build context on the WPF thread
                string enrichedQuery = query;
                if (hint.NeedsLocalData)
                {
                    string context = null;
                    try
                    {
                        // Context building runs on the WPF dispatcher thread. Any exception there
                        // is swallowed, and the query goes out without enrichment.
                        context = await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                            _contextBridge.BuildContextForQuery(hint)
                        );
                    }
                    catch (Exception)
                    {
                        // Data access failed — proceed without context rather than blocking the user
                    }

                    // Wraps the context in <context> tags because the system prompt tells the
                    // model to look for local data in that form.
                    if (!string.IsNullOrEmpty(context))
                    {
                        enrichedQuery = "<context>\n" + context + "\n</context>\n\nUser question: " + query;
                    }
                }

                // 3. Append user message to conversation history
                _conversationHistory.Add(new ChatMessageEntry { role = "user", content = query });

                // 4. POST to /AI/stream
                string apiUrl = App.AIApiUrl;
                // A null result (error already reported through SendDone) or an empty reply leaves
                // the user turn in history with no assistant turn after it. The next request then
                // sends two user messages in a row.
                string fullResponse = await StreamResponseAsync(apiUrl, apiKey, provider, enrichedQuery, requestId, ct, pageContent);

                // 5. Append assistant response to conversation history
                if (!string.IsNullOrEmpty(fullResponse))
                {
                    _conversationHistory.Add(new ChatMessageEntry { role = "assistant", content = fullResponse });
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Silently ignore cancelled requests
            }
            catch (HttpRequestException)
            {
                // Reached for connection failures thrown outside the retry loop. This includes the
                // second failed attempt, because the retry filter no longer matches then.
                string apiUrl = App.AIApiUrl;
                SendDone(requestId, null, "[connection] Could not connect to MitarenAPI at " + apiUrl + ". Make sure the MitarenAPI IIS site is running and the machine is reachable.");
            }
            catch (Exception ex)
            {
                // Timeouts from the 120-second client limit usually show up as
                // TaskCanceledException. That type derives from OperationCanceledException, but the
                // first catch only takes it when this request's token was cancelled, so it ends here.
                SendDone(requestId, null, "AI request failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancel any in-flight streaming request.
        /// </summary>
        public void Cancel()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Clear conversation history.
        /// </summary>
        public void ClearHistory()
        {
            _conversationHistory.Clear();
        }

        // ===== Streaming =====

        private async Task<string> StreamResponseAsync(
            string apiUrl, string apiKey, string provider, string prompt, string requestId,
            CancellationToken ct, string pageContent = null)
        {
            // Use keep-alive connections for faster TLS
            ConfigureServicePoint(apiUrl);

            // Build conversation messages: history + new prompt
            var messages = new List<ChatMessageEntry>();
            // Stops one short of the history's end because HandleAsync has already appended the
            // raw user query as the last entry. It is replaced below by the prompt, which may
            // carry context, so the context is sent for this turn only and is never stored. With 5
            // entries, indices 0..3 are copied.
            for (int i = 0; i < _conversationHistory.Count - 1; i++)
            {
                messages.Add(_conversationHistory[i]);
            }
            // Always add the (possibly enriched) user prompt
            messages.Add(new ChatMessageEntry { role = "user", content = prompt });

            var body = new
            {
                provider = provider,
                prompt = prompt,
                // The caller's page content and web research go after the assistant's own instructions.
                systemPrompt = string.IsNullOrEmpty(pageContent) ? SystemPrompt : SystemPrompt + "\n\n" + pageContent,
                messages = messages
            };

            string json = JsonConvert.SerializeObject(body);
            string streamUrl = apiUrl.TrimEnd('/') + "/AI/stream";

            var fullResponse = new StringBuilder();

            HttpResponseMessage response = null;
            int maxRetries = 1;
            
            // Two attempts in total. Only HttpRequestException triggers a retry; cancellation and
            // other errors propagate at once.
            for (int attempt = 0; attempt <= maxRetries; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                
                // A new request and content are built on each attempt because an
                // HttpRequestMessage cannot be sent twice.
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var request = new HttpRequestMessage(HttpMethod.Post, streamUrl)
                {
                    Content = content
                };
                request.Headers.Add("X-AI-ApiKey", apiKey);

                try
                {
                    response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
                    break;
                }
                catch (HttpRequestException) when (attempt < maxRetries)
                {
                    request.Dispose();
                    continue;
                }
            }

            // Every path out of the loop either assigns response or throws, so this null branch is
            // not reached by the shown code.
            if (response == null)
            {
                SendDone(requestId, null, "[connection] Could not connect to MitarenAPI at " + apiUrl + ". Make sure the MitarenAPI IIS site is running.");
                return null;
            }

            // Failures are reported through SendDone and return null, so HandleAsync records no
            // assistant turn for them.
            if (!response.IsSuccessStatusCode)
            {
                string errorBody = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    SendDone(requestId, null, "[auth] MitarenAPI rejected the API key. The key may be missing or invalid. Check Settings > Accounts & Credentials.");
                }
                else
                {
                    SendDone(requestId, null, "[server-error] MitarenAPI returned " + (int)response.StatusCode + ". " + errorBody);
                }
                return null;
            }

            // Read SSE stream
            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var reader = new System.IO.StreamReader(stream))
            {
                object usage = null;

                while (true)
                {
                    ct.ThrowIfCancellationRequested();

                    string line = await reader.ReadLineAsync();
                    if (line == null) break;
                    if (string.IsNullOrEmpty(line)) continue;

                    // SSE format: "data: {json}" or "data: [DONE]"
                    if (!line.StartsWith("data: ")) continue;
                    // Removes the 6-character "data: " prefix.
                    string data = line.Substring(6);

                    if (data == "[DONE]") break;

                    // Checked before the JSON parse because a raw error string is not valid JSON.
                    if (data.StartsWith("[Error:"))
                    {
                        SendDone(requestId, null, "[server-error] " + data);
                        return null;
                    }

                    try
                    {
                        var jsonValue = JsonConvert.DeserializeObject<dynamic>(data);
                        // Each data payload is expected to be a JSON string literal, which decodes
                        // escaped newlines and quotes.
                        string chunk = (string)jsonValue;

                        if (chunk != null && chunk.StartsWith("[AuthError:"))
                        {
                            SendDone(requestId, null, "[auth] Your " + provider + " API key was rejected. It may be expired or revoked. Go to Settings > Accounts & Credentials to update it.");
                            return null;
                        }

                        if (chunk != null && chunk.StartsWith("[Error:"))
                        {
                            SendDone(requestId, null, "[server-error] " + chunk);
                            return null;
                        }

                        if (chunk != null && chunk.StartsWith("[Usage: "))
                        {
                            // For "[Usage: {...}]" this skips the 8-character prefix and drops the
                            // trailing ']', keeping only the JSON object.
                            string usageJson = chunk.Substring(8, chunk.Length - 9);
                            usage = JsonConvert.DeserializeObject(usageJson);
                            continue;
                        }

                        if (chunk != null)
                        {
                            fullResponse.Append(chunk);
                            SendChunk(chunk);
                        }
                    }
                    catch
                    {
                        // Payloads that are not a JSON string, or whose usage JSON fails to parse,
                        // are passed through unchanged as text.
                        if (!string.IsNullOrEmpty(data))
                        {
                            fullResponse.Append(data);
                            SendChunk(data);
                        }
                    }
                }

                // Sent both on [DONE] and when the stream ends without it, so the JS side always
                // gets exactly one completion on success.
                SendDone(requestId, usage, null);
            }

            return fullResponse.ToString();
        }

        // ===== Messaging helpers =====

        private void SendChunk(string text)
        {
            string msg = JsonConvert.SerializeObject(new
            {
                type = "mitaren-ai-chunk",
                text = text
            });
            _postMessage(msg);
        }

        /// <summary>
        /// Every outcome posts two messages. The first resolves the JS promise for requestId, the
        /// second ends the streaming UI. On success, error is null.
        /// </summary>
        private void SendDone(string requestId, object usage, string error)
        {
            // mitaren-response — for HandleSyncRequest promise resolution
            string responseMsg = JsonConvert.SerializeObject(new
            {
                type = "mitaren-response",
                requestId = requestId,
                data = (object)null,
                error = error
            });
            _postMessage(responseMsg);

            // mitaren-ai-done — for streaming-specific callbacks
            string doneMsg = JsonConvert.SerializeObject(new
            {
                type = "mitaren-ai-done",
                usage = usage,
                error = error
            });
            _postMessage(doneMsg);
        }

        private static void ConfigureServicePoint(string apiUrl)
        {
            // Set only after a successful configuration, so a failed attempt is retried on the
            // next call. The settings apply to the first URL seen.
            if (_servicePointConfigured) return;
            try
            {
                var uri = new Uri(apiUrl);
                var sp = ServicePointManager.FindServicePoint(uri);
                // Recycles connections after 60 s and drops idle ones after 30 s, so DNS or server
                // changes are eventually picked up.
                sp.ConnectionLeaseTimeout = 60000;
                sp.MaxIdleTime = 30000;
                _servicePointConfigured = true;
            }
            catch (Exception)
            {
                // Service point config is best-effort for connection reuse
            }
        }
    }

    /// <summary>
    /// A single message in the conversation history.
    /// </summary>
    public class ChatMessageEntry
    {
        public string role { get; set; }
        public string content { get; set; }
    }
}
