/*
 * Listens to the default microphone through Azure Speech continuous recognition and turns final
 * transcripts into two events: one with the full text, and one with the first configured keyword
 * found in it. AzureSpeechListener owns the recognizer. It biases recognition with phrase hints,
 * matches keywords case-insensitively as substrings, and maps some listed misheard phrases to
 * "Mitaren". KeywordListener wraps a single AzureSpeechListener and re-raises its events with
 * itself as sender. It chains every start and stop onto one task, so requests run in the order
 * they were made, even though its public methods return before the work is done.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using EllaFen;

namespace SpeechLibrary
{
    /// <summary>
    /// Unified speech listener that uses Azure Speech Services for keyword recognition.
    /// </summary>
    public class AzureSpeechListener
    {
        /// <summary>
        /// Created in StartListeningAsync and set back to null by StopListeningAsync; a non-null
        /// value means a recognizer still has to be stopped and disposed.
        /// </summary>
        private SpeechRecognizer recognizer;
        private bool isListening = false;
        private string[] currentKeywords;
        public event EventHandler<string> KeywordRecognized;
        public event EventHandler<string> SpeechRecognized;
        public event EventHandler<string> DebugMessage;
        /// <summary>
        /// Captured once in the constructor; nothing in this class changes them later.
        /// </summary>
        private string subscriptionKey;
        private string region;

        public AzureSpeechListener(string subscriptionKey, string region)
        {
            this.subscriptionKey = subscriptionKey;
            this.region = region;
        }

        /// <summary>
        /// Prefixes the message with the class name and a millisecond timestamp, then sends the
        /// same text to MitarenLogger, the console and DebugMessage subscribers, in that order.
        /// </summary>
        private void LogDebug(string message)
        {
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            string fullMessage = $"[AzureSpeechListener {timestamp}] {message}";
            MitarenLogger.LogEvent(fullMessage);
            Console.WriteLine(fullMessage);
            DebugMessage?.Invoke(this, fullMessage);
        }

        /// <summary>
        /// Returns false instead of throwing: missing credentials and any exception during setup
        /// are logged and reported only through the result.
        /// </summary>
        public async Task<bool> StartListeningAsync(string[] keywords)
        {
            try
            {
                if (string.IsNullOrEmpty(subscriptionKey) || string.IsNullOrEmpty(region))
                {
                    LogDebug("ERROR: Azure Speech subscription key and region must be provided");
                    LogDebug("Please configure your Azure Speech Service credentials");
                    return false;
                }

                // Stored before the recognizer exists, so OnSpeechRecognized matches against the
                // list from the latest call. A null array makes the join below throw, which the
                // catch turns into a false result.
                currentKeywords = keywords;
                LogDebug($"Starting Azure Speech recognition with keywords: [{String.Join(", ", keywords)}]");

                // Create speech config
                var speechConfig = SpeechConfig.FromSubscription(subscriptionKey, region);
                // The recognition language is fixed to US English whatever the keywords are.
                speechConfig.SpeechRecognitionLanguage = "en-US";

                using (var audioConfig = AudioConfig.FromDefaultMicrophoneInput())
                {
                    // Calling this method twice stops and disposes the earlier recognizer before
                    // replacing it.
                    if (recognizer != null)
                    {
                        // StopListeningAsync catches and logs its own exceptions, so setup
                        // continues even if stopping the old recognizer failed.
                        await StopListeningAsync();
                    }
                    recognizer = new SpeechRecognizer(speechConfig, audioConfig);

                    // Set up grammar with priority on brand name variations
                    var phraseList = PhraseListGrammar.FromRecognizer(recognizer);
                    
                    // Add multiple variations with HIGH priority for Mitaren
                    phraseList.AddPhrase("Mitaren");          // Primary target
                    // Phrase hints only raise the chance of these words appearing in the
                    // transcript. They do not make recognition return only these words.
                    phraseList.AddPhrase("Hey Mitaren");      // Full phrase
                    phraseList.AddPhrase("Solreria");           // Alternative brand
                    
                    // Add other keywords
                    foreach (var keyword in keywords)
                    {
                        // Each caller keyword becomes a hint as well, in addition to the three
                        // fixed phrases above.
                        phraseList.AddPhrase(keyword);
                    }
                    
                    LogDebug("Added phrase list hints for keyword recognition");

                    // Set up event handlers
                    recognizer.Recognized += OnSpeechRecognized;
                    // Handlers are attached before recognition starts, so the first session and
                    // recognition events are not missed.
                    recognizer.Recognizing += OnSpeechRecognizing;
                    recognizer.Canceled += OnSpeechCanceled;
                    recognizer.SessionStarted += OnSessionStarted;
                    recognizer.SessionStopped += OnSessionStopped;

                    // Start continuous recognition
                    LogDebug("Starting Azure Speech continuous recognition...");
                    // isListening is set only after the start completes. If the start throws, the
                    // flag keeps its previous value and the method returns false.
                    await recognizer.StartContinuousRecognitionAsync();
                    isListening = true;
                    LogDebug("Azure Speech recognition started successfully!");

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogDebug($"ERROR starting Azure Speech recognition: {ex.Message}");
                LogDebug($"Stack trace: {ex.StackTrace}");
                return false;
            }
        }

        private void OnSessionStarted(object sender, SessionEventArgs e)
        {
            LogDebug($"Azure Speech session started: {e.SessionId}");
        }

        private void OnSessionStopped(object sender, SessionEventArgs e)
        {
            LogDebug($"Azure Speech session stopped: {e.SessionId}");
        }

        /// <summary>
        /// Partial hypotheses are only logged. They never raise SpeechRecognized or
        /// KeywordRecognized, so a keyword fires only once a final result arrives.
        /// </summary>
        private void OnSpeechRecognizing(object sender, SpeechRecognitionEventArgs e)
        {
            // This provides partial results as you speak
            if (!string.IsNullOrEmpty(e.Result.Text))
            {
                LogDebug($"Azure Speech recognizing: '{e.Result.Text}'");
            }
        }

        private void OnSpeechRecognized(object sender, SpeechRecognitionEventArgs e)
        {
            try
            {
                // Only final results with the RecognizedSpeech reason and non-empty text reach the
                // events. NoMatch is logged, and any other reason is ignored.
                if (e.Result.Reason == ResultReason.RecognizedSpeech && !string.IsNullOrEmpty(e.Result.Text))
                {
                    var recognizedText = e.Result.Text;
                    // The value labelled as confidence is the service's raw JSON result property,
                    // written into the log unchanged.
                    LogDebug($"Azure Speech recognized: '{recognizedText}' (Confidence: {e.Result.Properties.GetProperty(PropertyId.SpeechServiceResponse_JsonResult)})");
                    
                    // Always fire the general speech recognized event
                    SpeechRecognized?.Invoke(this, recognizedText);

                    // Check for keyword matches
                    if (currentKeywords != null)
                    {
                        // Keywords are checked in array order, and the first hit ends the search.
                        // For example, with keywords ["Mitaren", "stop"] and the text "stop via
                        // cast", "Mitaren" is not in the text, but its variation "via cast" is, so
                        // "Mitaren" fires and "stop" is never checked.
                        foreach (var keyword in currentKeywords)
                        {
                            // This is a case-insensitive substring test, so "stop" also matches
                            // "Unstoppable". An empty keyword matches any text, because IndexOf
                            // with an empty string returns 0.
                            if (recognizedText.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                LogDebug($"*** KEYWORD MATCH: '{keyword}' found in '{recognizedText}' ***");
                                KeywordRecognized?.Invoke(this, keyword);
                                break; // Only trigger once per recognition
                            }
                            
                            // Also check for common misrecognitions of Mitaren
                            if (keyword.Equals("Mitaren", StringComparison.OrdinalIgnoreCase))
                            {
                                // The variation lists are only checked when a keyword equal to
                                // "Mitaren" or "Solreria" is configured. They are not checked
                                // otherwise, even though those two names are always added as
                                // phrase hints.
                                var variations = new[] { 
                                    "viam cast", "via cast", "beam cast", "v cast", "be cast", 
                                    "dream cast", "steam cast", "team cast", "cream cast",
                                    "veem cast", "vim cast", "vem cast", "fee cast", "the cast",
                                    "we cast", "me cast", "see cast"
                                };
                                foreach (var variation in variations)
                                {
                                    if (recognizedText.IndexOf(variation, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LogDebug($"*** MITAREN VARIATION MATCH: '{variation}' found in '{recognizedText}' -> mapped to Mitaren ***");
                                        // A mishearing is reported under the canonical name
                                        // "Mitaren", not as the text that was heard.
                                        KeywordRecognized?.Invoke(this, "Mitaren");
                                        return; // Exit early to prevent multiple triggers
                                    }
                                }
                            }
                            
                            // Also check for "Solreria" as an alternative brand name for Mitaren
                            if (keyword.Equals("Solreria", StringComparison.OrdinalIgnoreCase))
                            {
                                var variations = new[] { 
                                    "viam cat", "via cat", "beam cat", "v cat", "be cat", 
                                    "dream cat", "steam cat", "team cat", "cream cat",
                                    "veem cat", "vim cat", "vem cat", "fee cat"
                                };
                                foreach (var variation in variations)
                                {
                                    if (recognizedText.IndexOf(variation, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LogDebug($"*** SOLRERIA VARIATION MATCH: '{variation}' found in '{recognizedText}' -> mapped to Mitaren ***");
                                        // Solreria variations are also reported as "Mitaren", so
                                        // subscribers cannot tell which brand name triggered the
                                        // event.
                                        KeywordRecognized?.Invoke(this, "Mitaren");
                                        return; // Exit early to prevent multiple triggers
                                    }
                                }
                            }
                        }
                    }
                }
                else if (e.Result.Reason == ResultReason.NoMatch)
                {
                    // A NoMatch result raises no event. It is only logged.
                    LogDebug("Azure Speech: No speech could be recognized");
                }
            }
            catch (Exception ex)
            {
                // The events are raised inside this try, so an exception thrown by a subscriber is
                // caught and logged here, and it ends matching for that result.
                LogDebug($"ERROR in Azure Speech recognition event: {ex.Message}");
            }
        }

        /// <summary>
        /// Cancellation only clears the flag. The recognizer stays assigned, so the next start or
        /// stop still stops and disposes it.
        /// </summary>
        private void OnSpeechCanceled(object sender, SpeechRecognitionCanceledEventArgs e)
        {
            LogDebug($"Azure Speech canceled: Reason={e.Reason}");

            if (e.Reason == CancellationReason.Error)
            {
                LogDebug($"Azure Speech error: {e.ErrorCode} - {e.ErrorDetails}");
                LogDebug("Check your Azure Speech Service subscription key and region");
            }

            isListening = false;
        }

        public async Task StopListeningAsync()
        {
            try
            {
                if (recognizer != null)
                {
                    LogDebug("Stopping Azure Speech recognition...");
                    // Handlers are detached only after the stop has finished, so results that
                    // arrive while stopping are still handled.
                    await recognizer.StopContinuousRecognitionAsync();

                    // Unhook event handlers
                    recognizer.Recognized -= OnSpeechRecognized;
                    recognizer.Recognizing -= OnSpeechRecognizing;
                    recognizer.Canceled -= OnSpeechCanceled;
                    recognizer.SessionStarted -= OnSessionStarted;
                    recognizer.SessionStopped -= OnSessionStopped;

                    recognizer.Dispose();
                    // Clearing the field makes repeated stop calls skip this block and only reset
                    // the flag.
                    recognizer = null;
                }

                // The flag is cleared even when no recognizer existed, but not when the stop
                // threw, because the catch skips this line.
                isListening = false;
                LogDebug("Azure Speech recognition stopped successfully");
            }
            catch (Exception ex)
            {
                LogDebug($"ERROR stopping Azure Speech recognition: {ex.Message}");
            }
        }

        public bool IsListening => isListening;

        public void Dispose()
        {
            // Runs the stop on the thread pool and blocks until it finishes, so the awaits inside
            // do not have to resume on the caller's synchronization context.
            Task.Run(async () => await StopListeningAsync()).Wait();
        }
    }

    /// <summary>
    /// Public facade that holds the credentials and queues each start and stop onto azureOperation.
    /// The methods return at once, and the outcome shows up later in the log and in IsListening.
    /// </summary>
    public class KeywordListener
    {
        private AzureSpeechListener azureSpeechListener; // Only using Azure Speech Services
        /// <summary>
        /// Starts as a completed task, so the first queued operation runs without waiting. Each new
        /// start or stop replaces it with a task that first awaits the one before.
        /// </summary>
        private Task azureOperation = Task.CompletedTask;
        private bool isListening = false;
        private string[] currentKeywords;
        public event EventHandler<string> KeywordRecognized;
        public event EventHandler<string> SpeechRecognized;
        public event EventHandler<string> DebugMessage;

        // Azure Speech configuration
        private string azureSubscriptionKey = null;
        private string azureRegion = null;

        private void LogDebug(string message)
        {
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            string fullMessage = $"[KeywordListener {timestamp}] {message}";
            MitarenLogger.LogEvent(fullMessage);
            Console.WriteLine(fullMessage);
            DebugMessage?.Invoke(this, fullMessage);
        }

        /// <summary>
        /// keywords must not be null: the join below runs outside the try, so a null array throws
        /// to the caller.
        /// </summary>
        public void StartListening(string[] keywords)
        {
            LogDebug($"StartListening called with keywords: [{String.Join(", ", keywords)}]");
            try
            {
                // isListening becomes true only inside the queued start task, so a call made while
                // an earlier start is still pending skips this stop. The new start still runs
                // after the old one, and AzureSpeechListener stops the previous recognizer itself.
                if (isListening)
                {
                    LogDebug("Already listening, stopping first...");
                    StopListening();
                }

                // The keywords are stored even if the credential check below returns early, so
                // CurrentKeywords can show a list that is not being listened for.
                currentKeywords = keywords;

                // Check if Azure credentials are configured
                if (string.IsNullOrEmpty(azureSubscriptionKey) || string.IsNullOrEmpty(azureRegion))
                {
                    LogDebug("ERROR: Azure Speech credentials not configured!");
                    LogDebug("Please call SetAzureCredentials() before starting listening");
                    return;
                }

                LogDebug("Starting Azure Speech Services...");
                // Start Azure Speech listening
                 
                if (TryStartAzureListening(keywords))
                {
                    LogDebug("Successfully started Azure listening");
                }
                else
                {
                    LogDebug("ERROR: Failed to start Azure Speech Services");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"ERROR in StartListening: {ex.Message}");
                LogDebug($"Stack trace: {ex.StackTrace}");
            }
        }

        private bool TryStartAzureListening(string[] keywords)
        {
            try
            {
                // Attempt to configure Azure Speech if credentials are available
                if (string.IsNullOrEmpty(azureSubscriptionKey) || string.IsNullOrEmpty(azureRegion))
                {
                    LogDebug("ERROR: Azure Speech subscription key and region must be configured");
                    LogDebug("Please call SetAzureCredentials() before starting Azure listening");
                    return false;
                }

                // The listener is created once and reused, and it keeps the key and region it was
                // built with. Credentials set after the first start therefore do not reach it.
                if (azureSpeechListener == null)
                {
                    LogDebug("Creating AzureSpeechListener instance...");
                    azureSpeechListener = new AzureSpeechListener(azureSubscriptionKey, azureRegion);
                    
                    // Subscribe to Azure events with logging
                    azureSpeechListener.KeywordRecognized += (s, e) => {
                        KeywordRecognized?.Invoke(this, e);
                    };
                    azureSpeechListener.SpeechRecognized += (s, e) => {
                        SpeechRecognized?.Invoke(this, e);
                    };
                    // Inner messages are logged again with this class's prefix and an "Azure: "
                    // marker, so a DebugMessage subscriber here receives text carrying both
                    // timestamps.
                    azureSpeechListener.DebugMessage += (s, e) => {
                        LogDebug($"Azure: {e}");
                    };
                }

                // Start Azure Speech Services
                var previousOperation = azureOperation;
                azureOperation = Task.Run(async () => {
                    try
                    {
                        await previousOperation;
                        LogDebug("Initializing Azure Speech Services...");
                        // keywords is captured by the closure, so this start uses the array passed
                        // to this call even if another call follows before it runs.
                        var success = await azureSpeechListener.StartListeningAsync(keywords);
                        if (success)
                        {
                            LogDebug("Azure Speech Services started successfully!");
                            // Set from a thread-pool thread once the start really succeeds; a
                            // failed start leaves the flag unchanged.
                            isListening = true;
                        }
                        else
                        {
                            LogDebug("ERROR: Failed to start Azure Speech Services");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"ERROR starting Azure Speech: {ex.Message}");
                        LogDebug($"Azure stack trace: {ex.StackTrace}");
                    }
                });

                return true;
            }
            catch (Exception ex)
            {
                // Only synchronous setup, such as creating the inner listener, can reach this
                // catch. Failures inside the queued task are logged there instead.
                LogDebug($"ERROR: Failed to start Azure Speech: {ex.Message}");
                LogDebug($"Azure setup stack trace: {ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Set Azure Speech Services credentials
        /// </summary>
        /// <param name="subscriptionKey">Azure Speech subscription key</param>
        /// <param name="region">Azure Speech region</param>
        public void SetAzureCredentials(string subscriptionKey, string region)
        {
            // Values are stored without validation, and only the region is written to the log.
            azureSubscriptionKey = subscriptionKey;
            azureRegion = region;
            LogDebug($"Azure credentials configured - Region: {region}");
            LogDebug("Azure Speech Services is now available for use");
        }

        /// <summary>
        /// Enable or disable Azure Speech Services
        /// </summary>
        /// <param name="enable">True to enable Azure, false to disable</param>
        public void EnableAzure(bool enable = true)
        {
            // Changes no state. It only logs, and warns when credentials are missing.
            LogDebug($"Azure Speech Services {(enable ? "enabled" : "disabled")}");
            if (enable)
            {
                if (string.IsNullOrEmpty(azureSubscriptionKey) || string.IsNullOrEmpty(azureRegion))
                {
                    LogDebug("WARNING: Azure enabled but credentials not set. Call SetAzureCredentials() first.");
                }
            }
        }

        /// <summary>
        /// Stop listening for keywords
        /// </summary>
        public void StopListening()
        {
            LogDebug("StopListening called");
            try
            {
                // The stop is queued behind any pending start, so a start still in progress is
                // stopped once it completes.
                if (azureSpeechListener != null)
                {
                    LogDebug("Stopping Azure Speech listener...");
                    // The stop is not awaited, but a StartListening call that follows right away
                    // runs only after this stop has finished.
                    var previousOperation = azureOperation;
                    // Runs after any pending start, so a recognizer that is still being created is
                    // stopped once it exists.
                    azureOperation = Task.Run(async () => {
                        await previousOperation;
                        await azureSpeechListener.StopListeningAsync();
                        isListening = false;
                    });
                }

                isListening = false;
                LogDebug("KeywordListener stopped successfully");
            }
            catch (Exception ex)
            {
                LogDebug($"ERROR in StopListening: {ex.Message}");
                LogDebug($"Stack trace: {ex.StackTrace}");
            }
        }

        public bool IsListening => isListening;
        /// <summary>
        /// Returns a copy, so callers cannot change the stored list; the result is null if
        /// StartListening has never set it.
        /// </summary>
        public string[] CurrentKeywords => currentKeywords?.ToArray();
    }
}
