/*
 * Builds the text prompt that asks a language model to classify one email and answer in a fixed
 * JSON shape. Both entry points reduce the email to its body, strip markup with StripHtmlAndCss,
 * and put the result in place of the {email_with_headers} placeholder in a template built once by
 * the static constructor. GetPrompt takes raw message text and splits off the headers itself.
 * GetPromptFromFile parses a stored message with MimeKit and takes its text or HTML body. The
 * template's snake_case section names are the ones EmailAnalysisModel.FromJson reads back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MimeKit;
using System.Net;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace EmailLibrary
{
    public class EmailAnalyzerPrompt
    {
        /// <summary>
        /// Built once in the static constructor and shared by all calls. Each call produces a new
        /// string from it, so the template never changes.
        /// </summary>
        private static readonly string _promptTemplate;

        static EmailAnalyzerPrompt()
        {
            _promptTemplate = GetDefaultPromptTemplate();
        }

        /// <summary>
        /// Whole style, script and comment blocks are removed before the generic tag pattern runs;
        /// in the other order their CSS, code and comment text would survive as plain words.
        /// Whitespace runs become single spaces and entities stay encoded, so
        /// &lt;p&gt;Hi&amp;nbsp;&lt;b&gt;you&lt;/b&gt;&lt;/p&gt; becomes Hi&amp;nbsp;you. The
        /// patterns lack IgnoreCase, so an uppercase STYLE block loses only its tags. Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string StripHtmlAndCss(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                Console.WriteLine("Input is empty or null. Length: 0");
                return input;
            }

            Console.WriteLine($"Original string length: {input.Length} characters");

            // Remove CSS style blocks
            string result = Regex.Replace(input, @"<style[^>]*>[\s\S]*?</style>", string.Empty);

            // Remove script blocks
            result = Regex.Replace(result, @"<script[^>]*>[\s\S]*?</script>", string.Empty);

            // Remove HTML comments
            result = Regex.Replace(result, @"<!--[\s\S]*?-->", string.Empty);

            // Remove HTML tags
            result = Regex.Replace(result, @"<[^>]+>", string.Empty);

            // Remove extra whitespace
            result = Regex.Replace(result, @"\s+", " ").Trim();

            Console.WriteLine($"Cleaned string length: {result.Length} characters");
            // Example: 1000 characters cleaned to 250 log a reduction of 750 (75.00%).
            Console.WriteLine($"Reduced by: {input.Length - result.Length} characters ({(input.Length > 0 ? (100 * (input.Length - result.Length)) / (double)input.Length : 0):F2}%)");
            return result;
        }

        /// <summary>
        /// Splits at the first blank line, with CRLF or LF endings, into at most two parts, so
        /// blank lines inside the body are kept. Example: a Subject line, a blank line, then Hello
        /// returns Hello. Text with no blank line is treated as body only and cut to its first 5000
        /// characters; a body found after headers is not shortened.
        /// </summary>
        private static string ProcessRawEmail(string rawEmail)
        {
            if (string.IsNullOrEmpty(rawEmail))
                return string.Empty;

            // Split raw email into headers and body
            string[] parts = rawEmail.Split(new[] { "\r\n\r\n", "\n\n" }, 2, StringSplitOptions.None);

            // If we don't have both headers and a body, return the original content
            if (parts.Length < 2)
                return rawEmail.Length <= 5000 ? rawEmail : rawEmail.Substring(0, 5000);

            return parts[1];
        }

        private static string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;

            // Remove HTML tags
            html = Regex.Replace(html, @"<[^>]*>", "");

            // Decode HTML entities
            html = WebUtility.HtmlDecode(html);

            // Remove excessive whitespace
            html = Regex.Replace(html, @"\s+", " ");

            // Remove HTML comments
            html = Regex.Replace(html, @"<!--.*?-->", "");

            return html.Trim();
        }

        /// <summary>
        /// Null or empty text throws ArgumentNullException. When a blank line separates headers
        /// from body, the header lines are dropped, so the placeholder receives only the cleaned
        /// body.
        /// </summary>
        public static string GetPrompt(string emailContent)
        {
            if (string.IsNullOrEmpty(emailContent))
                throw new ArgumentNullException(nameof(emailContent));

            emailContent = ProcessRawEmail(emailContent);
            emailContent = StripHtmlAndCss(emailContent);
            // Replace scans only the template, so placeholder-like text inside the email is not
            // expanded again.
            return _promptTemplate.Replace("{email_with_headers}", emailContent);
        }

        /// <summary>
        /// Missing paths throw, and so does a file that fails to load or parse or has no body.
        /// </summary>
        public static async Task<string> GetPromptFromFile(string emailFilePath)
        {
            if (string.IsNullOrEmpty(emailFilePath))
                throw new ArgumentNullException(nameof(emailFilePath));

            if (!File.Exists(emailFilePath))
                throw new FileNotFoundException("Email file not found", emailFilePath);

            File.ReadAllText(emailFilePath);
            try
            {
                MimeMessage emailMessage = await EmailFileHelper.LoadMimeMessageAsync(emailFilePath);


                // Prefer plain text content if available, otherwise use HTML content
                string content = !string.IsNullOrEmpty(emailMessage.TextBody) ?
                    emailMessage.TextBody :
                    emailMessage.HtmlBody ?? string.Empty;

                if (string.IsNullOrEmpty(content))
                    throw new ArgumentNullException(nameof(content));

                // The body is already separated from the headers, so it is not split again.
                return _promptTemplate.Replace("{email_with_headers}", StripHtmlAndCss(content));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the active template: instructions to answer with JSON only, a skeleton with
        /// metadata, classification and content sections whose scores run from 1 to 5, and the
        /// single {email_with_headers} placeholder at the end. In this verbatim string each doubled
        /// quote stands for one quote character, so the model sees ordinary JSON with // notes.
        /// FromJson maps only sender, sender_name, recipient, subject, the four scores, category,
        /// summary and action_items; the other requested fields are not read into
        /// EmailAnalysisModel.
        /// </summary>
        private static string GetDefaultPromptTemplate()
        {
            return
@"

Respond ONLY with the requested JSON output.
Do NOT include any other text in your response.
Include reasons you can not in the error/explanation metadata fields

You are an email analysis assistant. 
Your task is to analyze the provided email (with headers) and return a structured classification with specific metrics. 
Do not include introductions, or any text outside the JSON structure.
Your analysis should be thorough and precise, capturing all email characteristics including header information, content structure, and implicit signals like tone and urgency.


## Response Format
Analyze the email below and return a JSON object with the following structure:

json
{
  ""metadata"": {
    ""error"": """",          // Error
    ""explanation"": """",          // Explanation
    ""sender"": """",          // Email address of the sender
    ""sender_name"": """",     // Name of the sender if available
    ""recipient"": """",       // Email address of the primary recipient
    ""subject"": """",         // Subject line of the email
    ""date"": """",            // Date the email was sent
    ""has_attachments"": false,  // Boolean indicating if email mentions attachments
    ""to_count"": 0,         // Number of recipients in the To field
    ""cc_count"": 0,         // Number of recipients in the CC field
    ""thread_count"": 0,     // Number of messages in the thread
    ""images"": [],          // List of image references/attachments in the email
    ""links"": [],           // List of URLs found in the email content
    ""is_reply"": false,     // Whether this email is a reply to a previous message
    ""is_forwarded"": false, // Whether this email is forwarded from another source
    ""return_path"": """",     // Return-Path header value if present
    ""message_id"": """"       // Message-ID header value if present
  },
  ""classification"": {
    ""spam_score"": 0,       // Integer from 1-5 (1: definitely not spam, 5: definitely spam)
    ""importance"": 0,       // Integer from 1-5 (1: lowest importance, 5: highest importance)
    ""sentiment"": 0,        // Integer from 1-5 (1: very negative, 3: neutral, 5: very positive)
    ""urgency"": 0,          // Integer from 1-5 (1: not urgent, 5: extremely urgent)
    ""category"": """",        // One of: ""personal"", ""professional"", ""marketing"", ""notification"", ""spam"", ""other""
    ""tone"": """",            // One of: ""formal"", ""casual"", ""promotional"", ""informative"", ""urgent"", ""friendly""
    ""sender_credibility"": 0 // Integer from 1-5 (1: suspicious, 5: highly credible)
  },
  ""content"": {
    ""summary"": """",         // Brief 1-2 sentence summary of the email content
    ""key_points"": [],      // List of 0-3 key points from the email
    ""action_items"": [],    // List of 0-3 actions the email is requesting from recipient
    ""requires_reply"": false, // Boolean indicating if the email needs a reply
    ""contains_request"": false, // Boolean indicating if the email contains a request
    ""main_topic"": """",      // The main topic or subject matter of the email
    ""word_count"": 0,       // Total number of words in the email body
    ""contains_sensitive_info"": false // Whether email contains potentially sensitive information
  }
}


Email Content:

{email_with_headers}

";
        }

        private static string GetDefaultPromptTemplatex()
        {
            return @"# Email Analysis Prompt

Respond ONLY with the requested JSON output.
Do NOT include any other text in your response.
Include reasons you can not in the error/explanation metadata fields

You are an email analysis assistant. 
Your task is to analyze the provided email (with headers) and return a structured classification with specific metrics. 
Do not include introductions, or any text outside the JSON structure.
Your analysis should be thorough and precise, capturing all email characteristics including header information, content structure, and implicit signals like tone and urgency.


## Response Format
Analyze the email below and return a JSON object with the following structure:

json
{
  ""metadata"": {
    ""error"": """",          // Error
    ""explanation"": """",          // Explanation
    ""sender"": """",          // Email address of the sender
    ""sender_name"": """",     // Name of the sender if available
    ""recipient"": """",       // Email address of the primary recipient
    ""subject"": """",         // Subject line of the email
    ""date"": """",            // Date the email was sent
    ""has_attachments"": false,  // Boolean indicating if email mentions attachments
    ""to_count"": 0,         // Number of recipients in the To field
    ""cc_count"": 0,         // Number of recipients in the CC field
    ""thread_count"": 0,     // Number of messages in the thread
    ""images"": [],          // List of image references/attachments in the email
    ""links"": [],           // List of URLs found in the email content
    ""is_reply"": false,     // Whether this email is a reply to a previous message
    ""is_forwarded"": false, // Whether this email is forwarded from another source
    ""return_path"": """",     // Return-Path header value if present
    ""message_id"": """"       // Message-ID header value if present
  },
  ""classification"": {
    ""spam_score"": 0,       // Integer from 1-5 (1: definitely not spam, 5: definitely spam)
    ""importance"": 0,       // Integer from 1-5 (1: lowest importance, 5: highest importance)
    ""sentiment"": 0,        // Integer from 1-5 (1: very negative, 3: neutral, 5: very positive)
    ""urgency"": 0,          // Integer from 1-5 (1: not urgent, 5: extremely urgent)
    ""category"": """",        // One of: ""personal"", ""professional"", ""marketing"", ""notification"", ""spam"", ""other""
    ""tone"": """",            // One of: ""formal"", ""casual"", ""promotional"", ""informative"", ""urgent"", ""friendly""
    ""sender_credibility"": 0 // Integer from 1-5 (1: suspicious, 5: highly credible)
  },
  ""content"": {
    ""summary"": """",         // Brief 1-2 sentence summary of the email content
    ""key_points"": [],      // List of 0-3 key points from the email
    ""action_items"": [],    // List of 0-3 actions the email is requesting from recipient
    ""requires_reply"": false, // Boolean indicating if the email needs a reply
    ""contains_request"": false, // Boolean indicating if the email contains a request
    ""main_topic"": """",      // The main topic or subject matter of the email
    ""word_count"": 0,       // Total number of words in the email body
    ""contains_sensitive_info"": false // Whether email contains potentially sensitive information
  }
}


Email Content:

{email_with_headers}

";
        }
    }
}
