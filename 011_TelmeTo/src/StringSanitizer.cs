using System.Text.RegularExpressions;

namespace TelmeTo
{
    // Handles string sanitization for WCF
    public static class StringSanitizer
    {
        /// <summary>
        /// Keeps only letters, digits, punctuation and separators, so symbols, control characters
        /// and marks are dropped.
        /// </summary>
        public static string SanitizeForWcf(string input)
        {
            // Replace any characters that might cause issues with WCF serialization
            return Regex.Replace(input, @"[^\p{L}\p{N}\p{P}\p{Z}]", "");
        }
    }
}
