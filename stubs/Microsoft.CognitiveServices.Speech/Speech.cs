// Stand-in for the Azure Speech SDK (Microsoft.CognitiveServices.Speech, not served by any registry). The Azure
// Speech service can't be reached here, so nothing is recognized or spoken: a recognizer reports a cancellation
// with an error (and the session's end), synthesis returns a cancelled result and the voice list comes back empty.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public enum ResultReason { NoMatch, Canceled, RecognizingSpeech, RecognizedSpeech, SynthesizingAudioCompleted, VoicesListRetrieved }

    public enum CancellationReason { Error = 1, EndOfStream = 2, CancelledByUser = 3 }

    public enum CancellationErrorCode { NoError, ConnectionFailure, ServiceUnavailable }

    public enum PropertyId { SpeechServiceResponse_JsonResult }

    public enum SynthesisVoiceGender { Unknown, Female, Male }

    public class PropertyCollection
    {
        /// <summary>No service answered, so no response (JSON or other) is held.</summary>
        public string GetProperty(PropertyId id) => string.Empty;
    }

    public class SpeechConfig
    {
        internal const string Unavailable = "The Azure Speech service is not available here (stand-in): nothing was sent.";

        public string SubscriptionKey { get; private set; }
        public string Region { get; private set; }
        public string SpeechRecognitionLanguage { get; set; }
        public string EndpointId { get; set; }
        public string SpeechSynthesisVoiceName { get; set; }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
            => new SpeechConfig { SubscriptionKey = subscriptionKey, Region = region };
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(string sessionId) { SessionId = sessionId; }
        public string SessionId { get; }
        public override string ToString() => "SessionId: " + SessionId;
    }

    public class RecognitionEventArgs : SessionEventArgs
    {
        public RecognitionEventArgs(string sessionId) : base(sessionId) { }
    }

    public class SpeechRecognitionResult
    {
        public SpeechRecognitionResult(ResultReason reason, string text)
        {
            Reason = reason;
            Text = text;
        }
        public ResultReason Reason { get; }
        public string Text { get; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
    }

    public class SpeechRecognitionEventArgs : RecognitionEventArgs
    {
        public SpeechRecognitionEventArgs(string sessionId, SpeechRecognitionResult result) : base(sessionId) { Result = result; }
        public SpeechRecognitionResult Result { get; }
    }

    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        public SpeechRecognitionCanceledEventArgs(string sessionId, CancellationReason reason, CancellationErrorCode errorCode, string errorDetails)
            : base(sessionId, new SpeechRecognitionResult(ResultReason.Canceled, string.Empty))
        {
            Reason = reason;
            ErrorCode = errorCode;
            ErrorDetails = errorDetails;
        }
        public CancellationReason Reason { get; }
        public CancellationErrorCode ErrorCode { get; }
        public string ErrorDetails { get; }
    }

    public class SpeechRecognizer : IDisposable
    {
        private readonly string sessionId = Guid.NewGuid().ToString("N");
        private int sessionOpen;

        public SpeechRecognizer(SpeechConfig config) : this(config, AudioConfig.FromDefaultMicrophoneInput()) { }

        public SpeechRecognizer(SpeechConfig config, AudioConfig audioConfig)
        {
            Config = config;
            AudioConfig = audioConfig;
        }

        public SpeechConfig Config { get; }
        public AudioConfig AudioConfig { get; }
        internal List<string> Phrases { get; } = new List<string>();

        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;
        public event EventHandler<SessionEventArgs> SessionStarted;
        public event EventHandler<SessionEventArgs> SessionStopped;
        public event EventHandler<RecognitionEventArgs> SpeechStartDetected;
        public event EventHandler<RecognitionEventArgs> SpeechEndDetected;

        /// <summary>
        /// No session can be opened with the service: like a connection that fails, this reports a cancellation
        /// with an error and then the session's end, on a thread of its own as the SDK's events arrive.
        /// </summary>
        public Task StartContinuousRecognitionAsync()
        {
            sessionOpen = 1;
            Task.Run(() =>
            {
                Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(sessionId, CancellationReason.Error,
                    CancellationErrorCode.ConnectionFailure, SpeechConfig.Unavailable));
                EndSession();
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// A session not yet reported ended is ended here, before the caller goes on.
        /// </summary>
        public Task StopContinuousRecognitionAsync()
        {
            EndSession();
            return Task.CompletedTask;
        }

        private void EndSession()
        {
            if (Interlocked.Exchange(ref sessionOpen, 0) == 1)
            {
                SessionStopped?.Invoke(this, new SessionEventArgs(sessionId));
            }
        }

        public void Dispose() { }
    }

    public class PhraseListGrammar
    {
        private readonly SpeechRecognizer recognizer;

        private PhraseListGrammar(SpeechRecognizer recognizer) { this.recognizer = recognizer; }

        public static PhraseListGrammar FromRecognizer(SpeechRecognizer recognizer) => new PhraseListGrammar(recognizer);

        public void AddPhrase(string text) => recognizer.Phrases.Add(text);
    }

    public class VoiceInfo
    {
        public string Name { get; }
        public string Locale { get; }
        public string ShortName { get; }
        public string LocalName { get; }
        public SynthesisVoiceGender Gender { get; }
        public IReadOnlyList<string> StyleList { get; } = new string[0];
    }

    public class SynthesisVoicesResult
    {
        public ResultReason Reason { get; } = ResultReason.Canceled;
        public string ErrorDetails { get; } = SpeechConfig.Unavailable;
        public IReadOnlyList<VoiceInfo> Voices { get; } = new VoiceInfo[0];
    }

    public class SpeechSynthesisResult
    {
        public ResultReason Reason { get; } = ResultReason.Canceled;
        public string ErrorDetails { get; } = SpeechConfig.Unavailable;
    }

    public class SpeechSynthesisWordBoundaryEventArgs : EventArgs
    {
        public string Text { get; }
    }

    public class SpeechSynthesisVisemeEventArgs : EventArgs
    {
        public uint VisemeId { get; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        public SpeechSynthesizer(SpeechConfig config) { Config = config; }

        public SpeechConfig Config { get; }

        public event EventHandler<SpeechSynthesisWordBoundaryEventArgs> WordBoundary;
        public event EventHandler<SpeechSynthesisVisemeEventArgs> VisemeReceived;

        public Task<SynthesisVoicesResult> GetVoicesAsync() => Task.FromResult(new SynthesisVoicesResult());

        public Task<SpeechSynthesisResult> SpeakTextAsync(string text) => Task.FromResult(new SpeechSynthesisResult());

        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml) => Task.FromResult(new SpeechSynthesisResult());

        public Task StopSpeakingAsync() => Task.CompletedTask;

        public void Dispose() { }
    }
}
