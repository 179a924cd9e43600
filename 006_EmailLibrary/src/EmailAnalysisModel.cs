/*
 * Holds an AI analysis result for one email and builds it from JSON text. FromJson first fills the
 * flat camelCase fields through their JsonProperty names. If the JSON contains the nested
 * metadata, classification or content sections that EmailAnalyzerPrompt's template requests, their
 * snake_case values are laid over the flat fields.
 */
using Newtonsoft.Json;
using System;

namespace EmailLibrary
{
    public class EmailAnalysisModel
    {
        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("senderName")]
        public string SenderName { get; set; }

        [JsonProperty("recipient")]
        public string Recipient { get; set; }

        [JsonProperty("recipientName")]
        public string RecipientName { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("spamScore")]
        public int SpamScore { get; set; }

        [JsonProperty("importance")]
        public int Importance { get; set; }

        [JsonProperty("urgency")]
        public int Urgency { get; set; }

        [JsonProperty("sentiment")]
        public int Sentiment { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("actionItems")]
        public string[] ActionItems { get; set; }

        [JsonProperty("attachments")]
        public int AttachmentCount { get; set; }

        /// <summary>
        /// A nested value replaces a flat one only when present, so {"metadata":{"sender":"s"}}
        /// gives Sender s and leaves SpamScore at 0. RecipientName and AttachmentCount come only
        /// from the flat names. The JSON text null yields a null model and skips the overlay. Any
        /// parse or conversion error is written to the console and rethrown.
        /// </summary>
        public static EmailAnalysisModel FromJson(string json)
        {
            try
            {
                var model = JsonConvert.DeserializeObject<EmailAnalysisModel>(json);
                // The analyzer prompt asks for metadata/classification/content sections in
                // snake_case; those values fill the flat fields.
                var root = model == null ? null : Newtonsoft.Json.Linq.JToken.Parse(json) as Newtonsoft.Json.Linq.JObject;
                if (root?["classification"] != null || root?["metadata"] != null || root?["content"] != null)
                {
                    var meta = root["metadata"]; var verdict = root["classification"]; var content = root["content"];
                    model.Sender = (string)meta?["sender"] ?? model.Sender;
                    model.SenderName = (string)meta?["sender_name"] ?? model.SenderName;
                    model.Recipient = (string)meta?["recipient"] ?? model.Recipient;
                    model.Subject = (string)meta?["subject"] ?? model.Subject;
                    model.SpamScore = (int?)verdict?["spam_score"] ?? model.SpamScore;
                    model.Importance = (int?)verdict?["importance"] ?? model.Importance;
                    model.Urgency = (int?)verdict?["urgency"] ?? model.Urgency;
                    model.Sentiment = (int?)verdict?["sentiment"] ?? model.Sentiment;
                    model.Category = (string)verdict?["category"] ?? model.Category;
                    model.Summary = (string)content?["summary"] ?? model.Summary;
                    model.ActionItems = content?["action_items"]?.ToObject<string[]>() ?? model.ActionItems;
                }
                return model;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parsing JSON: " + ex.Message);
                throw;
            }
        }
    }
}
