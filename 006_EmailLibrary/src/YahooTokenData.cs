using System;
using Newtonsoft.Json;

namespace EmailLibrary
{
    /// <summary>
    /// Yahoo tokens and the user they were issued to, kept as JSON in the account's token file.
    /// </summary>
    public class YahooTokenData
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public DateTime ExpiresAt { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string PictureUrl { get; set; }

        [JsonIgnore]
        public bool IsExpired => DateTime.UtcNow >= ExpiresAt;
    }
}
