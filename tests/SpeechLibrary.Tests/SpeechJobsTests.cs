/*
 * Tests the speech library without a live Azure recognizer. SSML building is checked against exact
 * strings. Keyword matching is driven by handing SpeechRecognitionResult objects to
 * AzureSpeechListener's private OnSpeechRecognized handler through reflection. The KeywordListener
 * wrapper's stop-during-start race is staged by blocking inside its DebugMessage event.
 * Paragraph's sentence splitting is checked on a sample that contains a decimal number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using SpeechLibrary;
using Xunit;

namespace SpeechLibrary.Tests
{
    public class SpeechJobsTests
    {
        [Fact]
        public void BuildSsml_WrapsEscapedTextInStyleAndGivenProsody()
        {
            // The text is escaped (& becomes &amp;, < and > become &lt; and &gt;); the style
            // element wraps one prosody element that carries both rate and volume, all inside the
            // voice element.
            string ssml = Speaker.BuildSsml("Fish & <chips>", "en-US-JennyNeural", rate: "fast", style: "cheerful", volume: "loud");

            Assert.Equal("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xmlns:mstts=\"https://www.w3.org/2001/mstts\" xml:lang=\"en-US\">"
                + "<voice name=\"en-US-JennyNeural\"><mstts:express-as style=\"cheerful\"><prosody rate=\"fast\" volume=\"loud\">"
                + "Fish &amp; &lt;chips&gt;</prosody></mstts:express-as></voice></speak>", ssml);
        }

        [Fact]
        public void BuildSsml_WithoutOptions_HasNoStyleOrProsody()
        {
            // Without rate, style or volume, the text sits directly inside voice, with no
            // express-as or prosody element.
            string ssml = Speaker.BuildSsml("Hello", "en-GB-RyanNeural");

            Assert.EndsWith("<voice name=\"en-GB-RyanNeural\">Hello</voice></speak>", ssml);
        }

        /// <summary>
        /// The cases cover an exact keyword, a match that ignores case and is reported in the
        /// list's spelling, and two phrases without any listed word that the listener still maps to
        /// Mitaren; "hello there" matches nothing.
        /// </summary>
        [Theory]
        [InlineData("turn on the lights", "lights")]
        [InlineData("MITAREN what time is it", "Mitaren")]
        [InlineData("hey beam cast open mail", "Mitaren")]
        [InlineData("ok dream cat", "Mitaren")]
        [InlineData("hello there", null)]
        public async Task KeywordListener_MatchesKeywordsAndMisHearings(string heard, string expected)
        {
            var listener = new AzureSpeechListener("0123456789abcdef0123456789abcdef", "eastus");
            var keywords = new List<string>();
            var speech = new List<string>();
            listener.KeywordRecognized += (s, k) => keywords.Add(k);
            listener.SpeechRecognized += (s, t) => speech.Add(t);
            // Start reports success with a key and region given.
            Assert.True(await listener.StartListeningAsync(new[] { "Mitaren", "Solreria", "lights" }));

            Recognize(listener, new SpeechRecognitionResult(ResultReason.RecognizedSpeech, heard));
            await listener.StopListeningAsync();

            // Every recognized phrase is raised as SpeechRecognized with its full text, keyword or
            // not; KeywordRecognized receives at most one name, spelled as in the list.
            Assert.Equal(new[] { heard }, speech);
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, keywords);
        }

        [Fact]
        public async Task KeywordListener_IgnoresNoMatchAndNeedsCredentials()
        {
            // An empty key makes start report false.
            Assert.False(await new AzureSpeechListener("", "eastus").StartListeningAsync(new[] { "Mitaren" }));

            var listener = new AzureSpeechListener("0123456789abcdef0123456789abcdef", "eastus");
            int events = 0;
            listener.SpeechRecognized += (s, t) => events++;
            await listener.StartListeningAsync(new[] { "Mitaren" });
            // A NoMatch result raises nothing, even though its text is a keyword.
            Recognize(listener, new SpeechRecognitionResult(ResultReason.NoMatch, "Mitaren"));
            await listener.StopListeningAsync();

            Assert.Equal(0, events);
        }

        [Fact]
        public void KeywordListener_StopRightAfterStart_StopsOnceStartCompletes()
        {
            // Builds KeywordListener, the wrapper around the Azure listener; the test checks that
            // a stop issued before start finishes still stops the inner listener once start
            // completes.
            var listener = new KeywordListener();
            listener.SetAzureCredentials("0123456789abcdef0123456789abcdef", "eastus");
            var stopCalled = new ManualResetEventSlim();
            var innerStopped = new ManualResetEventSlim();
            listener.DebugMessage += (s, m) =>
            {
                // Hold the start back until the stop is issued, as a real connection takes a while.
                if (m.EndsWith("Initializing Azure Speech Services...")) stopCalled.Wait(5000);
                if (m.EndsWith("Azure Speech recognition stopped successfully")) innerStopped.Set();
            };

            // The handler blocks start at its initializing message until stopCalled is set.
            // StopListening can only be reached, and stopCalled set, if StartListening returns
            // before initialization finishes.
            listener.StartListening(new[] { "Mitaren" });
            listener.StopListening();
            stopCalled.Set();

            // innerStopped is set only when the wrapped listener reports a successful stop, which
            // shows that the deferred stop reached it.
            Assert.True(innerStopped.Wait(5000));
            Assert.True(SpinWait.SpinUntil(() => !listener.IsListening, 5000));
        }

        [Fact]
        public void Paragraph_SplitsSentencesAndJoinsThem()
        {
            // Splits after ., ? or ! followed by whitespace, so the dot inside 3.14 does not
            // split. The double space does not create an empty fragment, and the unpunctuated
            // "done" becomes a fragment of its own. OutputText puts one space after every
            // fragment, including the last.
            var paragraph = new Paragraph { InputText = "Pi is 3.14. Is it?  Yes! done" };

            Assert.Equal(new[] { "Pi is 3.14.", "Is it?", "Yes!", "done" }, paragraph.TextFragments.Select(f => f.Text));
            Assert.Equal("Pi is 3.14. Is it? Yes! done ", paragraph.OutputText);

            // Setting empty input clears the fragments.
            paragraph.InputText = "";
            Assert.Empty(paragraph.TextFragments);
        }

        // The service can't be reached here, so a recognized phrase is handed to the listener's
        // own handler as the recognizer would raise it.
        private static void Recognize(AzureSpeechListener listener, SpeechRecognitionResult result)
        {
            typeof(AzureSpeechListener).GetMethod("OnSpeechRecognized", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(listener, new object[] { null, new SpeechRecognitionEventArgs("test", result) });
        }
    }
}
