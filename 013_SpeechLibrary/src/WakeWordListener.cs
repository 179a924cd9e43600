using System;
using System.Speech.Recognition;
using EllaFen;

namespace SpeechLibrary
{
    /// <summary>
    /// Wake word listener built on System.Speech.Recognition (SAPI).
    /// Loads a keyword grammar (wake phrase and custom commands) together with a
    /// DictationGrammar that absorbs all other speech, which is recognized and
    /// discarded, preventing false positives.
    /// </summary>
    public class WakeWordListener
    {
        // ── State ──────────────────────────────────────────────
        private SpeechRecognitionEngine engine;
        private bool isListening;
        private string wakePhrase = "Hey Mitaren";
        private string[] commands = Array.Empty<string>();
        private readonly object lockObj = new object();

        // ── Constants ──────────────────────────────────────────
        private const string KeywordGrammarName = "keywords";
        private const float ConfidenceThreshold = 0.5f;
        private const int CooldownMs = 5000; // prevent immediate re-trigger

        // ── Cooldown tracking ──────────────────────────────────
        private DateTime listenStartTime;

        // ── Events ─────────────────────────────────────────────

        /// <summary>Fires when the wake phrase is recognized.</summary>
        public event EventHandler<string> WakeWordRecognized;

        /// <summary>Fires when a custom command is recognized.</summary>
        public event EventHandler<string> CommandRecognized;

        /// <summary>Fires for lifecycle and recognition debug events.</summary>
        public event EventHandler<string> DebugMessage;

        // ── Public API ─────────────────────────────────────────

        /// <summary>Whether the listener is currently active.</summary>
        public bool IsListening => isListening;

        /// <summary>
        /// Change the wake phrase. If listening, restarts the engine.
        /// </summary>
        public void SetWakePhrase(string phrase)
        {
            // Empty or whitespace input is ignored, keeping the previous phrase and leaving a
            // running listener untouched.
            if (string.IsNullOrWhiteSpace(phrase))
                return;

            // Captured before stopping, because StopListening clears isListening and the restart
            // decision has to reflect the state on entry.
            bool wasListening = isListening;
            if (wasListening)
                StopListening();

            // Trimmed here because the result is compared as is with recognized text; surrounding
            // spaces in the stored phrase would prevent the wake phrase from ever matching.
            wakePhrase = phrase.Trim();
            LogDebug($"Wake phrase set to: \"{wakePhrase}\"");

            if (wasListening)
                StartListening();
        }

        /// <summary>
        /// Replace the full list of custom commands. If listening, restarts the engine.
        /// </summary>
        public void UpdateCommands(string[] newCommands)
        {
            bool wasListening = isListening;
            if (wasListening)
                StopListening();

            // Null becomes an empty list so BuildKeywordGrammar and the log line can enumerate
            // without a null check. The array is kept by reference, not copied.
            commands = newCommands ?? Array.Empty<string>();
            LogDebug($"Commands updated: [{string.Join(", ", commands)}]");

            if (wasListening)
                StartListening();
        }

        /// <summary>
        /// Start continuous background recognition.
        /// Loads the keyword grammar plus a DictationGrammar that absorbs other speech.
        /// </summary>
        public void StartListening()
        {
            lock (lockObj)
            {
                if (isListening) return;

                try
                {
                    // Clears an engine left behind by an earlier failed or interrupted start
                    // before a new one is created.
                    DisposeEngine();

                    engine = new SpeechRecognitionEngine();

                    // Use the default audio device
                    engine.SetInputToDefaultAudioDevice();

                    // Hook events BEFORE loading grammars
                    engine.SpeechRecognized += Engine_SpeechRecognized;
                    engine.SpeechRecognitionRejected += Engine_SpeechRecognitionRejected;

                    // Build the keyword grammar
                    var keywordGrammar = BuildKeywordGrammar();
                    // Keyword grammar is loaded first, but routing uses the grammar name, not the
                    // load order.
                    engine.LoadGrammar(keywordGrammar);

                    // Add dictation grammar so ordinary speech is matched there
                    // and ignored instead of being forced onto a keyword
                    var dictationGrammar = new DictationGrammar();
                    dictationGrammar.Name = "dictation";
                    engine.LoadGrammar(dictationGrammar);

                    // Multiple mode keeps recognizing after each result until it is cancelled in
                    // StopListening.
                    engine.RecognizeAsync(RecognizeMode.Multiple);

                    // Set only after every step above succeeds, so a failed start leaves
                    // isListening false and a later call can try again.
                    isListening = true;
                    // Start of the cooldown window checked in Engine_SpeechRecognized.
                    listenStartTime = DateTime.UtcNow;

                    LogDebug($"Listening started — wake phrase: \"{wakePhrase}\", " +
                              $"{commands.Length} commands, " +
                              $"confidence >= {ConfidenceThreshold}, {CooldownMs}ms cooldown");
                }
                catch (Exception ex)
                {
                    // Failures are not rethrown. Callers learn of them only through DebugMessage
                    // and the logger, and IsListening stays false.
                    LogDebug($"ERROR starting listener: {ex.Message}");
                    DisposeEngine();
                }
            }
        }

        /// <summary>
        /// Stop the background listener and cancel recognition.
        /// </summary>
        public void StopListening()
        {
            lock (lockObj)
            {
                if (!isListening) return;

                try
                {
                    engine?.RecognizeAsyncCancel();
                }
                catch (Exception ex)
                {
                    LogDebug($"ERROR stopping listener: {ex.Message}");
                }
                finally
                {
                    // Runs even if cancellation throws, so the engine is always released and the
                    // state always resets to not listening.
                    DisposeEngine();
                    isListening = false;
                    LogDebug("Listening stopped");
                }
            }
        }

        // ── Grammar Construction ───────────────────────────────

        /// <summary>
        /// Build a Grammar containing the wake phrase and all custom commands.
        /// </summary>
        private Grammar BuildKeywordGrammar()
        {
            var choices = new Choices();

            // The wake phrase is always present, so the Choices are never empty even with no
            // commands.
            choices.Add(wakePhrase);

            foreach (var cmd in commands)
            {
                // Blank entries are skipped. Other entries are trimmed but not deduplicated, so
                // repeats go into the Choices as given.
                if (!string.IsNullOrWhiteSpace(cmd))
                    choices.Add(cmd.Trim());
            }

            var gb = new GrammarBuilder(choices);
            return new Grammar(gb) { Name = KeywordGrammarName };
        }

        // ── Event Handlers ─────────────────────────────────────

        /// <summary>
        /// Fired when any recognized phrase matches the grammar (keywords or dictation).
        /// Routes to wake word, command, or passive-ignore based on grammar name,
        /// confidence, and cooldown.
        /// </summary>
        private void Engine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            string text = e.Result.Text;
            float confidence = e.Result.Confidence;
            // Routing depends on the grammar name. The keyword grammar must keep
            // KeywordGrammarName, or every keyword match is treated as absorbed dictation.
            string grammar = e.Result.Grammar?.Name ?? "unknown";

            // Dictation grammar matched — passive ambient speech, absorb silently
            if (grammar != KeywordGrammarName)
            {
                LogDebug($"Dictation absorbed: \"{text}\" (confidence: {confidence:F2})");
                return;
            }

            LogDebug($"Keyword match: \"{text}\" (confidence: {confidence:F2})");

            // Cooldown — ignore matches within N ms of startup
            double elapsedSinceStart = (DateTime.UtcNow - listenStartTime).TotalMilliseconds;
            // Measured from StartListening, so every restart from SetWakePhrase or UpdateCommands
            // reopens this window: keyword matches in the first 5000 ms after it are dropped, even
            // with high confidence.
            if (elapsedSinceStart < CooldownMs)
            {
                LogDebug($"In cooldown ({elapsedSinceStart:F0}ms / {CooldownMs}ms), ignoring");
                return;
            }

            // A confidence of exactly 0.5 passes; only values strictly below the threshold are
            // dropped.
            if (confidence < ConfidenceThreshold)
            {
                LogDebug($"Below threshold ({ConfidenceThreshold}), ignoring");
                return;
            }

            // Exact text match, ignoring case only. A command whose text equals the wake phrase is
            // reported as the wake phrase and never reaches CommandRecognized.
            if (string.Equals(text, wakePhrase, StringComparison.OrdinalIgnoreCase))
            {
                LogDebug($"WAKE PHRASE matched: \"{text}\"");
                WakeWordRecognized?.Invoke(this, text);
                return;
            }

            // Any other recognized text = command
            LogDebug($"Command matched: \"{text}\"");
            CommandRecognized?.Invoke(this, text);
        }

        /// <summary>
        /// Fired when speech doesn't match any grammar.
        /// Log it for debugging but don't trigger anything.
        /// </summary>
        private void Engine_SpeechRecognitionRejected(object sender, SpeechRecognitionRejectedEventArgs e)
        {
            // Logs only the top alternate and never raises an event; a rejection with no
            // alternates is ignored silently.
            if (e.Result?.Alternates != null && e.Result.Alternates.Count > 0)
            {
                var best = e.Result.Alternates[0];
                LogDebug($"Rejected: best guess \"{best.Text}\" " +
                         $"(confidence: {best.Confidence:F2})");
            }
        }

        // ── Helpers ────────────────────────────────────────────

        /// <summary>
        /// Safely dispose of the speech recognition engine and unhook events.
        /// </summary>
        private void DisposeEngine()
        {
            if (engine != null)
            {
                try
                {
                    // Handlers are detached before disposal so a disposed engine can no longer
                    // call into this instance.
                    engine.SpeechRecognized -= Engine_SpeechRecognized;
                    engine.SpeechRecognitionRejected -= Engine_SpeechRecognitionRejected;
                    engine.Dispose();
                }
                catch
                {
                    // Engine may already be disposed — safe to ignore
                }

                // Cleared even when disposal throws, so the next start always creates a fresh
                // engine.
                engine = null;
            }
        }

        /// <summary>
        /// Log a timestamped debug message and forward to both the external
        /// MitarenLogger and the internal DebugMessage event.
        /// </summary>
        private void LogDebug(string message)
        {
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            string formatted = $"[WakeWordListener {timestamp}] {message}";

            // Handlers of DebugMessage run synchronously on the caller's thread, which may be
            // inside the lock held by StartListening or StopListening.
            MitarenLogger.LogEvent(formatted);
            DebugMessage?.Invoke(this, formatted);
        }
    }
}
