/*
 * Checks the email analysis helpers: EmailAnalyzerPrompt turns a raw message, given as text or as
 * a file path, into a prompt, and EmailAnalysisModel.FromJson reads a model's JSON reply into
 * typed fields. The prompt tests expect only the body text, with headers, style rules and tags
 * removed and the template placeholder filled in, and an ArgumentNullException when there is no
 * body. The verdict tests accept both a nested shape and a flat camel-case shape, and expect
 * malformed JSON to raise a Json.NET exception.
 */
using System;
using Xunit;

namespace EmailLibrary.Tests
{
    // The AI analysis: the prompt built from a message, and the model's JSON verdict read back.
    public class AnalyzerTests
    {
        [Fact]
        public void Prompt_CarriesTheBodyAsText_WithoutHeadersOrMarkup()
        {
            // The header sits before the blank CRLF pair, so it lies outside the body; the style
            // element and the b tag check that markup is removed while the text inside the tag
            // joins its sentence.
            string prompt = EmailAnalyzerPrompt.GetPrompt("Subject: secret header\r\n\r\n<style>p{color:red}</style><p>Meet <b>at noon</b></p>");
            Assert.Contains("Meet at noon", prompt);
            Assert.DoesNotContain("secret header", prompt);
            Assert.DoesNotContain("color:red", prompt);
            // The placeholder must be replaced, not left in the prompt.
            Assert.DoesNotContain("{email_with_headers}", prompt);
            // An empty message has no body, and the expected result is an exception rather than an
            // empty prompt.
            Assert.Throws<ArgumentNullException>(() => EmailAnalyzerPrompt.GetPrompt(""));
        }

        [Fact]
        public async System.Threading.Tasks.Task PromptFromFile_KeepsTheFirstParagraphOfTheBody()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // The body has two paragraphs split by a blank line, and both are asserted to
                // reach the prompt.
                System.IO.File.WriteAllText(file, "From: Ann <ann@example.com>\r\nSubject: Lunch\r\n\r\nShall we meet at noon?\r\n\r\nBest, Ann\r\n");
                string prompt = await EmailAnalyzerPrompt.GetPromptFromFile(file);
                Assert.Contains("Shall we meet at noon?", prompt);
                Assert.Contains("Best, Ann", prompt);
            }
            finally { System.IO.File.Delete(file); }
        }

        [Fact]
        public async System.Threading.Tasks.Task PromptFromFile_WithoutABody_Throws()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // Headers followed by the blank line and nothing after it give an empty body.
                System.IO.File.WriteAllText(file, "From: Ann <ann@example.com>\r\nSubject: Lunch\r\n\r\n");
                await Assert.ThrowsAsync<ArgumentNullException>(() => EmailAnalyzerPrompt.GetPromptFromFile(file));
            }
            finally { System.IO.File.Delete(file); }
        }

        [Fact]
        public void Verdict_InThePromptsShape_IsRead()
        {
            var verdict = EmailAnalysisModel.FromJson(@"{
                ""metadata"": { ""sender"": ""ann@example.com"", ""sender_name"": ""Ann"", ""subject"": ""Lunch"" },
                ""classification"": { ""spam_score"": 1, ""importance"": 4, ""sentiment"": 5, ""urgency"": 3, ""category"": ""personal"" },
                ""content"": { ""summary"": ""Lunch at noon."", ""action_items"": [ ""reply"" ] } }");
            Assert.Equal("ann@example.com", verdict.Sender);
            Assert.Equal("Ann", verdict.SenderName);
            Assert.Equal(1, verdict.SpamScore);
            Assert.Equal(4, verdict.Importance);
            Assert.Equal(3, verdict.Urgency);
            Assert.Equal(5, verdict.Sentiment);
            Assert.Equal("personal", verdict.Category);
            Assert.Equal("Lunch at noon.", verdict.Summary);
            Assert.Equal(new[] { "reply" }, verdict.ActionItems);
        }

        [Fact]
        public void Verdict_FlatShape_AndBrokenJson()
        {
            // Fields missing from the JSON keep their defaults, so Importance reads as 0.
            var verdict = EmailAnalysisModel.FromJson(@"{ ""spamScore"": 5, ""summary"": ""win a prize"" }");
            Assert.Equal(5, verdict.SpamScore);
            Assert.Equal(0, verdict.Importance);
            Assert.Equal("win a prize", verdict.Summary);
            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => EmailAnalysisModel.FromJson("{ not json"));
        }
    }
}
