/*
 * Runs Microsoft 365 mailboxes over IMAP on top of ImapProviderBase, with OAuth 2.0 tokens from
 * MitarenOAuthHelper. ConnectAsync replaces any existing client and connects. It then tries
 * XOAUTH2 sign-in with a list of candidate user names: the requested address, a set Microsoft
 * account address, and a mapping remembered by the helper. It records whichever name succeeded.
 * RefreshTokenAsync and the static members forward to the same helper, whose email mappings are
 * shared by all instances. _microsoftAccountEmail links SetMicrosoftAccountEmail, ConnectAsync and
 * RefreshTokenAsync. Folder-type detection checks Outlook's exact folder names before deferring to
 * the base class.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EllaFen;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Outlook/Microsoft 365 IMAP Provider implementation using MailKit with OAuth 2.0
    /// Connects to outlook.office365.com via IMAP and smtp.office365.com via SMTP
    /// </summary>
    public class OutlookImapProvider : ImapProviderBase
    {
        public const string DefaultImapHost = "outlook.office365.com";
        /// <summary>
        /// 993 is paired with UseSsl true in the default configuration, which ConnectAsync maps to
        /// TLS from the first byte.
        /// </summary>
        public const int DefaultImapPort = 993;
        public const string DefaultSmtpHost = "smtp.office365.com";
        public const int DefaultSmtpPort = 587;
        
        /// <summary>
        /// These are joined with spaces into OAuthScope by CreateDefaultConfig. The offline_access
        /// scope lets OAuth issue a refresh token.
        /// </summary>
        public static readonly string[] DefaultScopes = new[]
        {
            "https://outlook.office365.com/IMAP.AccessAsUser.All",
            "https://outlook.office365.com/SMTP.Send",
            "https://outlook.office365.com/POP.AccessAsUser.All",
            "offline_access"
        };
        
        /// <summary>
        /// The account address to sign in as when it differs from the mailbox address. ConnectAsync
        /// may set it after a successful fallback sign-in.
        /// </summary>
        private string _microsoftAccountEmail;

        public override string ProviderId => "outlook";
        public override string DisplayName => "Outlook IMAP";

        public OutlookImapProvider()
            : this(CreateDefaultConfig())
        {
        }

        public OutlookImapProvider(MailProviderConfiguration config)
            : base(config)
        {
        }

        /// <summary>
        /// TimeoutSeconds of 30 becomes 30000 ms on the IMAP client in ConnectAsync.
        /// </summary>
        public static MailProviderConfiguration CreateDefaultConfig()
        {
            return new MailProviderConfiguration
            {
                ProviderType = "outlook",
                ImapHost = DefaultImapHost,
                ImapPort = DefaultImapPort,
                SmtpHost = DefaultSmtpHost,
                SmtpPort = DefaultSmtpPort,
                OAuthScope = string.Join(" ", DefaultScopes),
                UseSsl = true,
                TimeoutSeconds = 30
            };
        }

        /// <summary>
        /// Sets the Microsoft account email for OAuth2 SASL authentication
        /// </summary>
        public void SetMicrosoftAccountEmail(string email)
        {
            _microsoftAccountEmail = email;
            // The shared mapping is saved only when already connected. Before connecting, only the
            // field is set, and ConnectAsync picks it up as a candidate.
            if (!string.IsNullOrEmpty(ConnectedEmail) && !string.IsNullOrEmpty(email))
            {
                MitarenOAuthHelper.SetEmailMapping(ConnectedEmail, email);
            }
        }
        
        /// <summary>
        /// Gets the Microsoft account email being used for OAuth2 authentication
        /// </summary>
        public string MicrosoftAccountEmail => _microsoftAccountEmail;

        /// <summary>
        /// Override ConnectAsync to handle OAuth2 properly for Outlook
        /// </summary>
        public override async Task<bool> ConnectAsync(string email, string accessToken, CancellationToken cancellationToken = default)
        {
            // Every failure is reported through OnError and OnConnectionStateChanged and returned
            // as false, never thrown to the caller.
            try
            {
                // A new client is built on every call. The old one is detached, disconnected
                // and disposed first.
                await ReleaseImapClientAsync(cancellationToken);
                _imapClient = new ImapClient();
                // MailKit takes the timeout in milliseconds, so 30 seconds becomes 30000.
                _imapClient.Timeout = _config.TimeoutSeconds * 1000;

                // The handler is attached to each new client, so a replaced client stops
                // reporting.
                _imapClient.Disconnected += OnImapDisconnected;

                // UseSsl false still requires STARTTLS. No setting here gives an unencrypted
                // connection.
                await _imapClient.ConnectAsync(
                    _config.ImapHost,
                    _config.ImapPort,
                    _config.UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls,
                    cancellationToken
                );

                var emailsToTryAuth = new List<string> { email };
                if (!string.IsNullOrEmpty(_microsoftAccountEmail) && 
                    !email.Equals(_microsoftAccountEmail, StringComparison.OrdinalIgnoreCase))
                {
                    emailsToTryAuth.Add(_microsoftAccountEmail);
                }
                
                var mappedEmail = MitarenOAuthHelper.GetAuthenticatedEmail(email);
                if (!string.IsNullOrEmpty(mappedEmail) && 
                    !emailsToTryAuth.Any(e => e.Equals(mappedEmail, StringComparison.OrdinalIgnoreCase)))
                {
                    emailsToTryAuth.Add(mappedEmail);
                }

                bool authenticated = false;
                Exception lastException = null;
                
                // The same token is offered for each name, and the first success ends the loop.
                foreach (var saslEmail in emailsToTryAuth)
                {
                    try
                    {
                        var oauth2 = new SaslMechanismOAuth2(saslEmail, accessToken);
                        await _imapClient.AuthenticateAsync(oauth2, cancellationToken);
                        authenticated = true;
                        if (!email.Equals(saslEmail, StringComparison.OrdinalIgnoreCase))
                        {
                            // A success under a different name is remembered on this instance and
                            // in the shared mapping, so later connections for this email include
                            // that name.
                            _microsoftAccountEmail = saslEmail;
                            MitarenOAuthHelper.SetEmailMapping(email, saslEmail);
                        }
                        break;
                    }
                    catch (AuthenticationException ex)
                    {
                        // Only authentication failures move on to the next name. Network or
                        // protocol errors leave the loop and reach the outer catch.
                        lastException = ex;
                    }
                }
                
                if (!authenticated)
                {
                    // The last authentication failure is rethrown so the outer catch reports it
                    // and returns false.
                    throw lastException ?? new AuthenticationException("Authentication failed for all email variants");
                }

                // Connection state and token are recorded only after authentication has succeeded.
                ConnectedEmail = email;
                _currentToken = accessToken;
                OnConnectionStateChanged(true, "Connected successfully");

                return true;
            }
            catch (Exception ex)
            {
                OnError("CONNECTION_FAILED", $"Failed to connect to {_config.ImapHost}", ex, true);
                OnConnectionStateChanged(false, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Refresh the OAuth token using MitarenOAuthHelper
        /// </summary>
        public override async Task<string> RefreshTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // The Microsoft account address takes priority, because the token belongs to that
                // account.
                var emailToUse = !string.IsNullOrEmpty(_microsoftAccountEmail) 
                    ? _microsoftAccountEmail 
                    : ConnectedEmail;
                
                // Without forceRefresh only a silent, cached lookup is made. With it, interactive
                // sign-in is forced.
                var token = await MitarenOAuthHelper.GetOutlookTokenAsync(
                    emailToUse,
                    silentOnly: !forceRefresh,
                    forceInteractive: forceRefresh
                );
                
                // An empty result leaves the previous token and expiry unchanged, and that
                // previous token is returned.
                if (!string.IsNullOrEmpty(token))
                {
                    _currentToken = token;
                    // Expiry is set to 55 minutes from the current UTC time.
                    _tokenExpiry = DateTime.UtcNow.AddMinutes(55);
                }

                return _currentToken;
            }
            catch (Exception ex)
            {
                // Unlike ConnectAsync, a failure here is reported and then rethrown.
                OnError("TOKEN_REFRESH_FAILED", "Failed to refresh Outlook OAuth token", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Get an access token using MitarenOAuthHelper
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string email, bool silentOnly = false, bool forceInteractive = false)
        {
            // Static, so it works before any provider exists and uses none of an instance's stored
            // addresses.
            return await MitarenOAuthHelper.GetOutlookTokenAsync(email, silentOnly, forceInteractive);
        }

        /// <summary>
        /// Get OAuth result with user info
        /// </summary>
        public static async Task<(string accessToken, string email, string displayName, string pictureUrl)> GetAccessTokenWithUserInfoAsync(
            string email, 
            bool forceInteractive = false)
        {
            var result = await MitarenOAuthHelper.GetOutlookOAuthAsync(email, forceInteractive);
            
            if (result.Success)
            {
                return (result.AccessToken, result.Email, result.DisplayName, result.PictureUrl);
            }
            
            // A failed result throws its own error, or a generic exception if it carries none.
            throw result.Error ?? new Exception("Failed to get Outlook OAuth token");
        }

        /// <summary>
        /// Get display name for an email from cache
        /// </summary>
        public static string GetUserDisplayName(string email)
        {
            return MitarenOAuthHelper.GetUserDisplayName(email);
        }

        /// <summary>
        /// Get picture URL for an email from cache
        /// </summary>
        public static string GetUserPictureUrl(string email)
        {
            return MitarenOAuthHelper.GetUserPictureUrl(email);
        }

        /// <summary>
        /// Links a requested email to the actual authenticated Microsoft email
        /// </summary>
        public static void SetEmailMapping(string requestedEmail, string actualEmail)
        {
            // Writes to the shared mapping store that ConnectAsync reads when it builds its list
            // of candidate names.
            MitarenOAuthHelper.SetEmailMapping(requestedEmail, actualEmail);
        }
        
        /// <summary>
        /// Gets the actual authenticated email for a requested email address
        /// </summary>
        public static string GetAuthenticatedEmail(string requestedEmail)
        {
            return MitarenOAuthHelper.GetAuthenticatedEmail(requestedEmail);
        }

        /// <summary>
        /// Clear cached OAuth tokens
        /// </summary>
        public static void ClearOAuthCache(string email = null)
        {
            MitarenOAuthHelper.ClearOAuthCache(email);
        }
        
        /// <summary>
        /// Exact lowercase names take priority. For example, "Deleted Items" gives Trash, "Junk
        /// Email" or "Junk" gives Spam, and "Sent Items" gives Sent. Any other name is left to the
        /// base class.
        /// </summary>
        protected override MailFolderType GetFolderType(MailKit.IMailFolder folder)
        {
            var folderName = folder.Name.ToLowerInvariant();
            
            if (folderName == "deleted items") return MailFolderType.Trash;
            if (folderName == "junk email" || folderName == "junk") return MailFolderType.Spam;
            if (folderName == "sent items") return MailFolderType.Sent;
            
            return base.GetFolderType(folder);
        }
    }
}
