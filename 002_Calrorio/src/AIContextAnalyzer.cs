using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Calrorio
{
    /// <summary>
    /// Analyzes a user query and determines what local data to fetch as context.
    /// </summary>
    public static class AIContextAnalyzer
    {
        /// <summary>
        /// Analyzes a user query and returns a ContextHint describing what data is needed.
        /// </summary>
        public static ContextHint Analyze(string query)
        {
            // An empty query asks for no local data, so the result has every flag false.
            if (string.IsNullOrWhiteSpace(query))
                return new ContextHint();

            var lower = query.ToLower();

            return new ContextHint
            {
                NeedsEmail = EmailKeywords.Any(k => lower.Contains(k)),
                IsSearch = SearchKeywords.Any(k => lower.Contains(k)),
                SearchTerms = ExtractSearchTerms(lower),
                WantsUnread = lower.Contains("unread") || lower.Contains("new email") || lower.Contains("new message"),
            };
        }

        private static readonly string[] EmailKeywords = new[]
        {
            "email", "emails", "inbox", "message", "messages", "mail",
            "invoice", "unread", "sent", "draft", "drafts", "from",
            "attachment", "attachments", "reply", "forward"
        };

        private static readonly string[] SearchKeywords = new[]
        {
            "search", "find", "look for", "looking for", "recent",
            "latest", "newest", "show me", "get", "list", "what are"
        };

        private static List<string> ExtractSearchTerms(string lower)
        {
            var terms = new List<string>();

            // Named search terms: "search for X", "find emails about X"
            foreach (Match m in Regex.Matches(lower, @"""([^""]+)"""))
                terms.Add(m.Groups[1].Value);

            // Pattern: "search ... for X" or "find ... about X"
            var searchMatch = Regex.Match(lower, @"(?:for|about|regarding|from)\s+(.+?)(?:\s+in\s+|\s*$)");
            if (searchMatch.Success)
            {
                var term = searchMatch.Groups[1].Value.Trim();
                // Removes one trailing filler word such as "my" or "the" that the capture may have
                // kept.
                term = Regex.Replace(term, @"\s+(my|the|in|from|to)\s*$", "").Trim();
                // Single-character terms and exact duplicates of quoted phrases are dropped.
                if (term.Length > 1 && !terms.Contains(term))
                    terms.Add(term);
            }

            return terms;
        }
    }

    /// <summary>
    /// Encapsulates what local data should be fetched as AI context.
    /// </summary>
    public class ContextHint
    {
        public bool NeedsEmail { get; set; }
        public bool IsSearch { get; set; }
        public bool WantsUnread { get; set; }
        public bool NeedsLocalData => NeedsEmail;
        public List<string> SearchTerms { get; set; } = new List<string>();
    }
}
