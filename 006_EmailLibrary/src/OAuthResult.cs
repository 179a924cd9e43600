using System;

namespace EmailLibrary
{
    /// <summary>
    /// Outcome of a sign-in or token check: the token and who it belongs to, or the error.
    /// </summary>
    public class OAuthResult
    {
        public string AccessToken { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string PictureUrl { get; set; }
        public string Provider { get; set; }
        public Exception Error { get; set; }

        public bool Success => Error == null && !string.IsNullOrEmpty(AccessToken);
    }
}
