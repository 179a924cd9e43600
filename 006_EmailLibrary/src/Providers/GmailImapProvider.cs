using MailKit;
using System;
using System.Threading;
using System.Threading.Tasks;
using EllaFen;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Gmail IMAP provider implementation.
    /// Uses Gmail's IMAP server with OAuth2 authentication.
    /// </summary>
    public class GmailImapProvider : ImapProviderBase
    {
        /// <summary>
        /// Default Gmail OAuth scope for full mail access
        /// </summary>
        public const string DefaultScope = "https://mail.google.com/";
        
        /// <summary>
        /// Gmail IMAP server
        /// </summary>
        public const string DefaultImapHost = "imap.gmail.com";
        
        /// <summary>
        /// Gmail IMAP port (SSL)
        /// </summary>
        public const int DefaultImapPort = 993;
        
        /// <summary>
        /// Gmail SMTP server
        /// </summary>
        public const string DefaultSmtpHost = "smtp.gmail.com";
        
        /// <summary>
        /// Gmail SMTP port (STARTTLS)
        /// </summary>
        public const int DefaultSmtpPort = 587;

        public override string ProviderId => "gmail";
        public override string DisplayName => "Gmail IMAP";

        /// <summary>
        /// Creates a new Gmail IMAP provider with default configuration
        /// </summary>
        public GmailImapProvider() : this(CreateDefaultConfig())
        {
        }

        /// <summary>
        /// Creates a new Gmail IMAP provider with custom configuration
        /// </summary>
        public GmailImapProvider(MailProviderConfiguration config) : base(config)
        {
        }

        /// <summary>
        /// Creates default Gmail IMAP/SMTP configuration
        /// </summary>
        public static MailProviderConfiguration CreateDefaultConfig()
        {
            // Gmail IMAP uses implicit TLS on 993, while SMTP on 587 relies on the STARTTLS path
            // fixed in the base class.
            return new MailProviderConfiguration
            {
                ProviderType = "gmail",
                ImapHost = DefaultImapHost,
                ImapPort = DefaultImapPort,
                SmtpHost = DefaultSmtpHost,
                SmtpPort = DefaultSmtpPort,
                OAuthScope = DefaultScope,
                UseSsl = true,
                TimeoutSeconds = 30
            };
        }

        /// <summary>
        /// Gets a fresh Gmail access token using MitarenOAuthHelper
        /// </summary>
        public override async Task<string> RefreshTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // Unless forceRefresh is set, only the silent path is tried, so no interactive
                // sign-in can appear.
                var token = await MitarenOAuthHelper.GetGmailTokenAsync(ConnectedEmail, silentOnly: !forceRefresh);
                
                // An empty result keeps the previous token, so callers may get back a stale or
                // null token instead of an error.
                if (!string.IsNullOrEmpty(token))
                {
                    _currentToken = token;
                    // The expiry is set five minutes short of the usual sixty-minute lifetime,
                    // leaving a margin before the token expires.
                    _tokenExpiry = DateTime.UtcNow.AddMinutes(55); // Tokens are usually valid for 60 min
                }
                
                return _currentToken;
            }
            catch (Exception ex)
            {
                OnError("TOKEN_REFRESH_FAILED", "Failed to refresh Gmail OAuth token", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Static helper to get Gmail access token
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string email, bool silentOnly = false)
        {
            return await MitarenOAuthHelper.GetGmailTokenAsync(email, silentOnly);
        }

        /// <summary>
        /// Gets user display name from cached Gmail info
        /// </summary>
        public static string GetUserDisplayName(string email)
        {
            return MitarenOAuthHelper.GetUserDisplayName(email);
        }

        /// <summary>
        /// Gets user picture URL from cached Gmail info
        /// </summary>
        public static string GetUserPictureUrl(string email)
        {
            return MitarenOAuthHelper.GetUserPictureUrl(email);
        }

        /// <summary>
        /// Clears cached OAuth tokens
        /// </summary>
        public static void ClearOAuthCache(string email = null)
        {
            MitarenOAuthHelper.ClearOAuthCache(email);
        }

        protected override MailFolderType GetFolderType(IMailFolder folder)
        {
            // Check Gmail-specific folder names
            var fullNameLower = folder.FullName.ToLowerInvariant();
            
            if (fullNameLower == "[gmail]/all mail")
                return MailFolderType.All;
            if (fullNameLower == "[gmail]/trash")
                return MailFolderType.Trash;
            if (fullNameLower == "[gmail]/spam")
                return MailFolderType.Spam;
            if (fullNameLower == "[gmail]/sent mail")
                return MailFolderType.Sent;
            if (fullNameLower == "[gmail]/drafts")
                return MailFolderType.Drafts;
            if (fullNameLower == "[gmail]/starred")
                return MailFolderType.Starred;
            if (fullNameLower == "[gmail]/important")
                return MailFolderType.Important;

            return base.GetFolderType(folder);
        }
    }
}
