using Newtonsoft.Json;
using System;

namespace EmailLibrary
{
    /// <summary>
    /// Flat result shape read from model output; names missing from the JSON keep their defaults,
    /// null for strings and arrays and 0 for integers.
    /// </summary>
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

        /// <summary>
        /// The prompt asks for 1-5 values; 0 therefore means the field was absent.
        /// </summary>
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

        public static EmailAnalysisModel FromJson(string json)
        {
            try
            {
                // Returns null for the literal "null"; parse errors are logged and rethrown to the
                // caller.
                return JsonConvert.DeserializeObject<EmailAnalysisModel>(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parsing JSON: " + ex.Message);
                throw;
            }
        }
    }
}
