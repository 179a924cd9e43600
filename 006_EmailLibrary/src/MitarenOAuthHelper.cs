/*
 * Obtains, caches, validates and clears OAuth access tokens for Outlook mail (through MSAL), Gmail
 * (through the Google auth library) and Yahoo (through a hand-built authorization-code flow with a
 * local HTTP listener), all through static members that share process-wide dictionaries. Tokens
 * persist on disk under the resolved base path in outlook_tokens, gmail_tokens and yahoo_tokens
 * subfolders, each named by a 16-character hash of an email or key. Validate* and *OAuthAsync
 * methods report failures as an OAuthResult with Error set, while Get*TokenAsync methods log and
 * rethrow. GetOutlookOAuthAsync depends on GetOutlookTokenAsync having just stored
 * _mostRecentAuthenticatedEmail, and a Yahoo or Gmail sign-in made without a hint is copied or
 * cached under the real email afterwards so later lookups by email find it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MailKit.Net.Imap;
using MailKit.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EmailLibrary
{
    /// <summary>
    /// OAuth helper for Mitaren email accounts.
    /// Handles Gmail, Outlook and Yahoo OAuth authentication.
    /// </summary>
    public class MitarenOAuthHelper
    {
        // Outlook OAuth2 settings
        private static string OutlookClientId = "YOUR_OUTLOOK_CLIENT_ID";
        /// <summary>
        /// Scopes for the Outlook mail resource, used by GetOutlookTokenAsync when useGraphScopes
        /// is false and no customScopes are given; ValidateOutlookTokenAsync tries them second,
        /// after GraphScopes. offline_access asks the authority for a refresh token, which is what
        /// lets later silent acquisitions succeed without a dialog.
        /// </summary>
        private static string[] OutlookScopes = new[] {
            "https://outlook.office.com/IMAP.AccessAsUser.All",
            "https://outlook.office.com/SMTP.Send",
            "https://outlook.office.com/POP.AccessAsUser.All",
            "offline_access"
        };

        // Microsoft Graph scopes for Microsoft Contacts sync
        private static string[] GraphScopes = new[] {
            "https://graph.microsoft.com/Mail.ReadWrite",
            "https://graph.microsoft.com/Mail.Send",
            "https://graph.microsoft.com/User.Read",
            "offline_access"
        };

        /// <summary>
        /// Microsoft Graph scopes including Contacts for contact sync feature
        /// </summary>
        public static string[] GraphContactsScopes = new[] {
            "https://graph.microsoft.com/Mail.ReadWrite",
            "https://graph.microsoft.com/Mail.Send",
            "https://graph.microsoft.com/User.Read",
            "https://graph.microsoft.com/People.Read",
            "https://graph.microsoft.com/Contacts.Read",
            "offline_access"
        };

        // Gmail OAuth2 scopes
        private static string[] GmailScopes = new[] {
            GmailService.Scope.MailGoogleCom,
            "openid",
            "email",
            "profile"
        };

        /// <summary>
        ///  Dictionary to track authenticated email addresses for a given requested email.
        ///  Key: email address requested by user (e.g., a custom-domain address)
        ///  Value: actual authenticated email address (e.g., the Microsoft account address)
        /// </summary>
        private static Dictionary<string, string> _lastAuthenticatedEmails = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Track the most recently authenticated email address.
        /// This is used to find the correct app instance when authenticating with empty userNameHint.
        /// </summary>
        private static string _mostRecentAuthenticatedEmail = null;

        /// <summary>
        /// Gets the authenticated email address for a requested email address.
        /// </summary>
        public static string GetAuthenticatedEmail(string requestedEmail)
        {
            // A null or empty key is rejected before TryGetValue, which would throw
            // ArgumentNullException on null; the dictionary's OrdinalIgnoreCase comparer makes the
            // lookup itself case-insensitive.
            if (string.IsNullOrEmpty(requestedEmail))
                return null;

            string authenticatedEmail;
            // Because SetEmailMapping stores both directions, passing either side of such a pair
            // returns the other side, whereas a mapping written by GetOutlookTokenAsync is one-way
            // and only resolves from the requested address.
            if (_lastAuthenticatedEmails.TryGetValue(requestedEmail, out authenticatedEmail))
            {
                return authenticatedEmail;
            }

            // Null means no forward mapping, which sends GetOutlookTokenAsync on to its reverse
            // search through GetCustomDomainFromMicrosoftAccount.
            return null;
        }

        /// <summary>
        /// Given a Microsoft account email, find the custom domain email from earlier mappings.
        /// Searches the _lastAuthenticatedEmails dictionary for a key whose value matches the Microsoft email.
        /// </summary>
        private static string GetCustomDomainFromMicrosoftAccount(string microsoftEmail)
        {
            // An empty input returns null without scanning the mappings.
            if (string.IsNullOrEmpty(microsoftEmail))
                return null;

            // Linear scan over every mapping; the first entry whose value equals the given address
            // ignoring case wins. With a pair c<->m registered by SetEmailMapping, searching for m
            // finds the entry c->m and returns c. Dictionary enumeration order is not defined, so
            // if several keys share one value the key returned is not fixed.
            foreach (var kvp in _lastAuthenticatedEmails)
            {
                if (kvp.Value.Equals(microsoftEmail, StringComparison.OrdinalIgnoreCase))
                {
                    LogEvent("GetCustomDomainFromMicrosoftAccount: Found reverse mapping " + microsoftEmail + " <- " + kvp.Key);
                    return kvp.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets an authenticated email address mapping.
        /// </summary>
        public static void SetEmailMapping(string requestedEmail, string actualEmail)
        {
            // Both addresses must be non-empty; otherwise nothing is stored and nothing is logged.
            if (string.IsNullOrEmpty(requestedEmail) || string.IsNullOrEmpty(actualEmail))
                return;

            // Addresses equal ignoring case are skipped, since a self-mapping would resolve an
            // address to itself.
            if (!requestedEmail.Equals(actualEmail, StringComparison.OrdinalIgnoreCase))
            {
                // Both directions are written, overwriting any earlier entries for either address.
                // Example: mapping a@custom to b@live makes GetAuthenticatedEmail return b@live
                // for a@custom and a@custom for b@live.
                _lastAuthenticatedEmails[requestedEmail] = actualEmail;
                _lastAuthenticatedEmails[actualEmail] = requestedEmail;
                LogEvent("SetEmailMapping: Registered bidirectional mapping " + requestedEmail + " <-> " + actualEmail);
            }
        }

        // Base paths - set via Initialize()
        private static string _baseDataPath = null;
        /// <summary>
        /// _baseDataPath and _credentialsPath stay null until Initialize sets them or
        /// GetBaseDataPath and GetCredentialsPath resolve and store a fallback; once non-null they
        /// are returned unchanged by every later call in the process.
        /// </summary>
        private static string _credentialsPath = null;

        /// <summary>
        /// Initialize the OAuth helper with custom paths.
        /// Call this once at application startup.
        /// </summary>
        /// <param name="baseDataPath">Base script data path (e.g. C:\Users\...\Mitaren)</param>
        /// <param name="credentialsPath">Credentials folder path (e.g. C:\Users\...\Mitaren\Credentials)</param>
        public static void Initialize(string baseDataPath, string credentialsPath)
        {
            // Only assigns; the folders are neither checked nor created, so later path lookups
            // return exactly what was passed. Passing null for either argument leaves the lazy
            // fallback for that path in effect.
            _baseDataPath = baseDataPath;
            _credentialsPath = credentialsPath;
            LogEvent($"MitarenOAuthHelper: Initialized");
            LogEvent($"MitarenOAuthHelper: BaseDataPath = {baseDataPath}");
            LogEvent($"MitarenOAuthHelper: CredentialsPath = {credentialsPath}");
        }

        /// <summary>
        /// Get DataPath from MasterPage (set after login)
        /// </summary>
        private static string GetBaseDataPath()
        {
            // First check if Initialize() was called
            if (_baseDataPath != null)
                return _baseDataPath;

            // Try to get DataPath from MasterPage (set after login with logged-in account)
            if (EmailMasterPage.MasterPage != null)
            {
                // Uses the parent folder of the master page's email root and caches it, so a
                // master page that appears later does not change the base path for the rest of the
                // process.
                _baseDataPath = Directory.GetParent(EmailMasterPage.MasterPage.EmailRootDirectory).FullName;
                return _baseDataPath;
            }

            // Fallback to default path
            string defaultPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Mitaren");

            // The default folder under LocalApplicationData is adopted only if it already exists;
            // this method never creates it, unlike GetCredentialsPath, which creates its own
            // fallback folder.
            if (Directory.Exists(defaultPath))
            {
                LogEvent($"MitarenOAuthHelper: Auto-initialized with default path: {defaultPath}");
                _baseDataPath = defaultPath;
                return _baseDataPath;
            }

            // Every token-path helper for Outlook, Gmail and Yahoo ends here when no base path can
            // be resolved, so the exception surfaces through each caller's own catch block.
            throw new InvalidOperationException(
                "MitarenOAuthHelper not initialized. Call Initialize() first or ensure Mitaren directory exists.");
        }

        /// <summary>
        /// Get CredentialsPath from MasterPage (set after login)
        /// </summary>
        private static string GetCredentialsPath()
        {
            // First check if Initialize() was called
            if (_credentialsPath != null)
                return _credentialsPath;

            // Try to get CredentialsPath from MasterPage (set after login with logged-in account)
            if (EmailMasterPage.MasterPage != null)
            {
                // Taken directly from the master page without checking that the folder exists.
                _credentialsPath = EmailMasterPage.MasterPage.CredentialsDirectory;
                return _credentialsPath;
            }

            // Fallback to default path
            string defaultPath = Path.Combine(GetBaseDataPath(), "Credentials");

            // The fallback folder sits under the resolved base path, so GetBaseDataPath may throw
            // here and the exception propagates to the caller; when the folder is missing it is
            // created, so it exists after the first lookup.
            if (!Directory.Exists(defaultPath))
            {
                LogEvent($"MitarenOAuthHelper: Creating credentials directory: {defaultPath}");
                Directory.CreateDirectory(defaultPath);
            }
            else
            {
                LogEvent($"MitarenOAuthHelper: Auto-initialized credentials path: {defaultPath}");
            }

            // Cached like the base path, so the directory check and creation happen at most once.
            _credentialsPath = defaultPath;
            return _credentialsPath;
        }

        /// <summary>
        /// Optional external log callback. If set, OAuth logs will also be sent here.
        /// This allows the main application to display OAuth logs in its own log window.
        /// </summary>
        public static Action<string> ExternalLogCallback { get; set; }

        /// <summary>
        /// Optional callback to get the actual application main window handle.
        /// If set, this will be used instead of GetActiveWindowHandle() to ensure proper dialog ownership.
        /// </summary>
        public static Func<IntPtr> GetMainWindowHandle { get; set; }

        /// <summary>
        /// Gets the active/foreground window handle for parenting OAuth dialogs.
        /// Tries GetMainWindowHandle first (if set), then falls back to GetForegroundWindow.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Resolution order: the GetMainWindowHandle callback when it is set and returns a non-zero
        /// handle, otherwise the current foreground window. A callback that throws is logged and
        /// treated like an unset one.
        /// </summary>
        private static IntPtr GetActiveWindowHandle()
        {
            // First, try to use the callback if set (preferred approach)
            if (GetMainWindowHandle != null)
            {
                try
                {
                    IntPtr handle = GetMainWindowHandle();
                    if (handle != IntPtr.Zero)
                    {
                        LogEvent($"GetActiveWindowHandle: Using main window handle from callback: 0x{handle.ToInt64():X}");
                        return handle;
                    }
                }
                catch (Exception ex)
                {
                    LogEvent($"GetActiveWindowHandle: Callback failed: {ex.Message}");
                }
            }

            // Fallback to foreground window
            IntPtr foregroundHandle = GetForegroundWindow();
            // The foreground window is whatever window is in front at this moment, possibly zero;
            // the value is passed unchanged to MSAL as the parent of the sign-in dialog.
            LogEvent($"GetActiveWindowHandle: Using foreground window: 0x{foregroundHandle.ToInt64():X}");
            return foregroundHandle;
        }

        /// <summary>
        /// Public logging method that can be used by OAuth providers
        /// </summary>
        internal static void LogEvent(string message)
        {
            // All three sinks share one try: Console first, then ExternalLogCallback with an
            // [OAuth] prefix, then EmailMasterPage.LogEvent. If an earlier sink throws, the later
            // ones are skipped for that message and the exception is swallowed, so a logging
            // failure never interrupts a token flow.
            try
            {
                Console.WriteLine(message);

                // Send to external callback if set
                ExternalLogCallback?.Invoke("[OAuth] " + message);

                // Also forward to EmailMasterPage for main log window
                EmailMasterPage.LogEvent(message);
            }
            catch
            {
                // Silently ignore logging errors
            }
        }

        #region Token Validation

        /// <summary>
        /// Validates a cached Outlook token by loading from disk and attempting silent refresh.
        /// </summary>
        public static async Task<OAuthResult> ValidateOutlookTokenAsync(string email)
        {
            // Works only from the on-disk MSAL cache and never opens a dialog; the MSAL app built
            // here is local to this call and is not added to _outlookAppInstances. Every failure
            // comes back as an OAuthResult with Error set rather than as an exception.
            try
            {
                LogEvent($"ValidateOutlookTokenAsync: Checking cached token for {email}");

                if (string.IsNullOrEmpty(email))
                {
                    return new OAuthResult { Error = new Exception("Email is required for validation") };
                }

                // The folder is the hash of the email text exactly as given, so it only matches a
                // folder that GetOutlookTokenAsync created with the same cacheKey text, or the
                // copy it makes after a sign-in with an empty hint.
                string credPath = GetOutlookTokenPath(email);
                string cacheFilePath = Path.Combine(credPath, "msal_cache.dat");

                if (!File.Exists(cacheFilePath))
                {
                    LogEvent($"ValidateOutlookTokenAsync: No cache file found at {cacheFilePath}");
                    return new OAuthResult { Error = new Exception("No cached token found") };
                }

                // Create minimal MSAL app for token refresh
                var app = PublicClientApplicationBuilder
                    .Create(OutlookClientId)
                    .WithAuthority("https://login.microsoftonline.com/common", true)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .WithInstanceDiscovery(false)
                    .Build();

                // Set up cache serialization to load from disk
                app.UserTokenCache.SetBeforeAccess(notificationArgs =>
                {
                    // BeforeAccess merges the file into MSAL's in-memory cache each time MSAL
                    // reads the cache; shouldClearExistingCache false keeps entries already
                    // loaded. A missing file is skipped, and a read or parse error is only logged,
                    // leaving the cache as it was.
                    try
                    {
                        if (File.Exists(cacheFilePath))
                        {
                            byte[] cacheData = File.ReadAllBytes(cacheFilePath);
                            notificationArgs.TokenCache.DeserializeMsalV3(cacheData, shouldClearExistingCache: false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogEvent($"ValidateOutlookTokenAsync: Error loading cache: {ex.Message}");
                    }
                });

                app.UserTokenCache.SetAfterAccess(notificationArgs =>
                {
                    try
                    {
                        // The file is rewritten only when MSAL reports a change, which is how a
                        // refreshed token is persisted for the next run; write errors are logged
                        // and not rethrown.
                        if (notificationArgs.HasStateChanged)
                        {
                            byte[] cacheData = notificationArgs.TokenCache.SerializeMsalV3();
                            Directory.CreateDirectory(Path.GetDirectoryName(cacheFilePath));
                            File.WriteAllBytes(cacheFilePath, cacheData);
                            LogEvent($"ValidateOutlookTokenAsync: Saved refreshed cache ({cacheData.Length} bytes)");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogEvent($"ValidateOutlookTokenAsync: Error saving cache: {ex.Message}");
                    }
                });

                // Get accounts from cache
                var accounts = await app.GetAccountsAsync();
                // Prefers the account whose username equals the email ignoring case and otherwise
                // takes the first cached account, so a cache holding only a different address
                // still validates and reports that address.
                var account = accounts.FirstOrDefault(a =>
                    a.Username.Equals(email, StringComparison.OrdinalIgnoreCase)) ?? accounts.FirstOrDefault();

                if (account == null)
                {
                    LogEvent($"ValidateOutlookTokenAsync: No account found in cache for {email}");
                    return new OAuthResult { Error = new Exception("No account found in cache") };
                }

                // Try to refresh token silently — try Graph scopes first, then IMAP scopes
                AuthenticationResult result = null;
                // Graph scopes are tried before the mail-resource scopes and the first silent
                // success ends the loop. Only MsalUiRequiredException moves on to the next set;
                // any other exception leaves the loop and reaches the outer catch blocks.
                var scopesToTry = new[] { GraphScopes, OutlookScopes };

                foreach (var scopes in scopesToTry)
                {
                    try
                    {
                        result = await app.AcquireTokenSilent(scopes, account).ExecuteAsync();
                        LogEvent($"ValidateOutlookTokenAsync: Token valid for {account.Username}, expires: {result.ExpiresOn.LocalDateTime}");
                        break;
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        LogEvent($"ValidateOutlookTokenAsync: Silent acquisition failed for [{string.Join(", ", scopes)}] - {ex.ErrorCode}");
                    }
                }

                // Null here means every scope set needed user interaction, which is reported as an
                // expired refresh token.
                if (result == null)
                {
                    LogEvent($"ValidateOutlookTokenAsync: Refresh token expired for {account.Username}");
                    return new OAuthResult { Error = new Exception("Token expired - re-authentication required") };
                }

                // The result's email is the account username MSAL returns when it has one, which
                // can differ from the requested email.
                return new OAuthResult
                {
                    AccessToken = result.AccessToken,
                    Email = result.Account?.Username ?? email,
                    Provider = "Microsoft"
                };
            }
            catch (MsalUiRequiredException ex)
            {
                // Handles a MsalUiRequiredException raised outside the per-scope loop, which
                // catches its own.
                LogEvent($"ValidateOutlookTokenAsync: Token expired or invalid - {ex.Message}");
                return new OAuthResult { Error = new Exception("Token expired - re-authentication required") };
            }
            catch (Exception ex)
            {
                LogEvent($"ValidateOutlookTokenAsync: Error - {ex.Message}");
                return new OAuthResult { Error = ex };
            }
        }

        /// <summary>
        /// Validates a cached Gmail token by loading from disk and attempting silent refresh.
        /// </summary>
        public static async Task<OAuthResult> ValidateGmailTokenAsync(string email)
        {
            // Checks three things in order: a token file exists for the email, Google accepts a
            // forced refresh, and the refreshed access token can log in to Gmail over IMAP. Each
            // failure returns an OAuthResult with a distinct Error message and no access token.
            try
            {
                LogEvent($"ValidateGmailTokenAsync: Checking cached token for {email}");

                if (string.IsNullOrEmpty(email))
                {
                    return new OAuthResult { Error = new Exception("Email is required for validation") };
                }

                // The key and folder both derive from the hash of the email as given, matching how
                // GetGmailTokenAsync and GetGmailOAuthAsync store a token for a known address.
                string storageKey = GetShortHash(email);
                string credPath = GetGmailTokenPath(email);

                if (!Directory.Exists(credPath))
                {
                    LogEvent($"ValidateGmailTokenAsync: No token directory found at {credPath}");
                    return new OAuthResult { Error = new Exception("No cached token found") };
                }

                // Check if any files exist in the directory
                var files = Directory.GetFiles(credPath, "*");
                // An existing but empty folder counts the same as no token.
                if (files.Length == 0)
                {
                    LogEvent($"ValidateGmailTokenAsync: Token directory empty");
                    return new OAuthResult { Error = new Exception("No cached token found") };
                }

                string secretsPath = Path.Combine(GetCredentialsPath(), "gmail_secrets.json");
                // Without the client secrets no flow can be built for the refresh below, so
                // validation stops with a not-configured error.
                if (!File.Exists(secretsPath))
                {
                    LogEvent($"ValidateGmailTokenAsync: Gmail secrets file not found at {secretsPath}");
                    return new OAuthResult { Error = new Exception("Gmail not configured") };
                }

                // Load client secrets
                using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
                {
                    var clientSecrets = GoogleClientSecrets.FromStream(stream).Secrets;
                    // The true flag tells FileDataStore that credPath is a full path rather than a
                    // folder name under the user's application data.
                    var dataStore = new FileDataStore(credPath, true);

                    // Try to load token from cache
                    var token = await dataStore.GetAsync<TokenResponse>(storageKey);
                    // GetAsync yields null when the folder holds no entry under storageKey, for
                    // example files written under another key.
                    if (token == null)
                    {
                        LogEvent($"ValidateGmailTokenAsync: No token found in data store");
                        return new OAuthResult { Error = new Exception("No cached token found") };
                    }

                    // Create flow with cached token
                    var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                    {
                        ClientSecrets = clientSecrets,
                        Scopes = GmailScopes,
                        DataStore = dataStore
                    });

                    // Create user credential from cached token
                    var credential = new UserCredential(flow, storageKey, token);

                    // The real test is whether the stored TokenResponse carried an access token at
                    // all; a token with only a refresh token stops here.
                    if (credential == null || string.IsNullOrEmpty(credential.Token?.AccessToken))
                    {
                        LogEvent($"ValidateGmailTokenAsync: Failed to load credential");
                        return new OAuthResult { Error = new Exception("Failed to load cached token") };
                    }

                    // Token is loaded - now try to refresh it to validate it's not expired/revoked
                    LogEvent($"ValidateGmailTokenAsync: Force refreshing token to validate with Google...");
                    // RefreshTokenAsync contacts Google even when the stored access token has not
                    // expired, so a revoked refresh token is detected now rather than at the first
                    // mail request; the flow's data store lets the library save the new token back
                    // to credPath.
                    bool refreshed = await credential.RefreshTokenAsync(CancellationToken.None);

                    if (!refreshed || string.IsNullOrEmpty(credential.Token?.AccessToken))
                    {
                        LogEvent($"ValidateGmailTokenAsync: Token refresh failed - access may be revoked");
                        return new OAuthResult { Error = new Exception("Token refresh failed - re-authentication required") };
                    }

                    LogEvent($"ValidateGmailTokenAsync: Token refreshed successfully");

                    // Actually test an IMAP connection to verify Google hasn't disabled access
                    // This catches "Application-specific password required" errors that don't appear
                    // during token refresh but prevent actual email access
                    LogEvent($"ValidateGmailTokenAsync: Testing IMAP connectivity for {email}...");
                    using (var client = new MailKit.Net.Imap.ImapClient())
                    {
                        try
                        {
                            // Port 993 with SslOnConnect starts TLS immediately; XOAUTH2 through
                            // SaslMechanismOAuth2 logs in with the email as user name and the
                            // freshly refreshed token.
                            await client.ConnectAsync("imap.gmail.com", 993, SecureSocketOptions.SslOnConnect);
                            var oauth2imap = new MailKit.Security.SaslMechanismOAuth2(email, credential.Token.AccessToken);
                            await client.AuthenticateAsync(oauth2imap);
                            // List the top-level folders to verify the token works, then disconnect
                            await client.GetFoldersAsync(client.PersonalNamespaces[0]);
                            await client.DisconnectAsync(true);
                            LogEvent($"ValidateGmailTokenAsync: IMAP connection test PASSED for {email}");
                        }
                        catch (Exception imapEx)
                        {
                            LogEvent($"ValidateGmailTokenAsync: IMAP connection test FAILED - {imapEx.Message}");

                            // Check for specific Google errors that indicate access revoked
                            if (imapEx.Message.Contains("IMAP access is disabled") ||
                                imapEx.Message.Contains("authentication failed"))
                            {
                                // Case-sensitive substring matching on the exception text maps two
                                // known fragments to an IMAP-disabled explanation; any other
                                // wording falls through to the generic message below, and in both
                                // cases no token is returned.
                                return new OAuthResult { Error = new Exception("IMAP access has been disabled for this account. Please re-enable IMAP in your Google account settings or re-authenticate.") };
                            }

                            return new OAuthResult { Error = new Exception($"IMAP connection failed: {imapEx.Message}") };
                        }
                    }

                    LogEvent($"ValidateGmailTokenAsync: Token valid for {email}");
                    return new OAuthResult
                    {
                        AccessToken = credential.Token.AccessToken,
                        Email = email,
                        Provider = "Google"
                    };
                }
            }
            catch (Exception ex)
            {
                LogEvent($"ValidateGmailTokenAsync: Error - {ex.Message}");
                return new OAuthResult { Error = ex };
            }
        }

        #endregion

        #region Path Generation

        /// <summary>
        /// Generate short, unique hash from email address for use in paths and storage keys
        /// </summary>
        private static string GetShortHash(string input)
        {
            // Example trace: SHA-256 yields 32 bytes, Base64 turns them into 44 characters ending
            // in one '=', stripping padding leaves 43, and the first 16 are kept. The input is
            // hashed as given, so two emails differing only in case get different keys and
            // folders; a null input makes GetBytes throw.
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Encode the hash as URL-safe base64 (no padding)
                string base64Hash = Convert.ToBase64String(hash).Replace("/", "_").Replace("+", "-").Replace("=", "");
                // Sixteen Base64 characters carry 96 bits of the hash; swapping '/' for '_' and
                // '+' for '-' keeps the text usable as a folder name and storage key.
                string shortHash = base64Hash.Substring(0, 16); // Use first 16 chars of base64

                return shortHash;
            }
        }

        /// <summary>
        /// Returns exactly GetShortHash(email), so a key built here matches the token folder names
        /// for the same email text.
        /// </summary>
        private static string GetValidationEmailHash(string email)
        {
                return GetShortHash(email);
        }

        /// <summary>
        /// Generate short unique storage path for Outlook account
        /// </summary>
        private static string GetOutlookTokenPath(string userName)
        {
            // Layout is base path, then outlook_tokens, then the 16-character hash of the name;
            // GetBaseDataPath may throw if no base path can be resolved.
            return Path.Combine(GetBaseDataPath(), "outlook_tokens", GetShortHash(userName));
        }

        // Track cache/in-memory instances by email
        private static Dictionary<string, IPublicClientApplication> _outlookAppInstances = new Dictionary<string, IPublicClientApplication>();
        /// <summary>
        /// Both this and _outlookAppInstances use the default case-sensitive comparer, so every
        /// writer lowercases its key. One MSAL app may sit under several keys (cacheKey, requested
        /// name, authenticated email); Gmail entries are keyed by lowercased storage hash,
        /// lowercased email or lowercased user name depending on which method wrote them.
        /// </summary>
        private static Dictionary<string, UserCredential> _gmailCredentialCache = new Dictionary<string, UserCredential>();


        /// <summary>
        /// Public wrapper for Outlook OAuth that returns full result with user info
        /// </summary>
        public static async Task<OAuthResult> GetOutlookOAuthAsync(
            string userNameHint = "",
            bool forceInteractive = false,
            bool useGraphScopes = true,
            string[] customScopes = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs in two stages: GetOutlookTokenAsync obtains a token, possibly through the
            // dialog, then this method finds the MSAL app and account that call used and repeats a
            // silent acquisition to get an AuthenticationResult that ExtractOutlookUserInfo can
            // read. Every exception is converted into an OAuthResult with Provider outlook.
            try
            {
                LogEvent($"GetOutlookOAuthAsync: Starting with userNameHint='{userNameHint}', forceInteractive={forceInteractive}, useGraphScopes={useGraphScopes}");

                // Call GetOutlookTokenAsync which sets _mostRecentAuthenticatedEmail
                LogEvent($"GetOutlookOAuthAsync: Calling GetOutlookTokenAsync for {userNameHint} with {(useGraphScopes ? "Graph" : "IMAP")} scopes");
                // silentOnly is false, so the dialog may open here; an empty token stops the
                // method before any account lookup.
                string token = await GetOutlookTokenAsync(userNameHint, silentOnly: false, forceInteractive: forceInteractive, useGraphScopes: useGraphScopes, customScopes: customScopes, cancellationToken: cancellationToken);
                if (string.IsNullOrEmpty(token))
                {
                    LogEvent($"GetOutlookOAuthAsync: ERROR - Token is null/empty after authentication");
                    return new OAuthResult
                    {
                        Error = new InvalidOperationException("Failed to acquire OAuth token"),
                        Provider = "outlook"
                    };
                }

                LogEvent($"GetOutlookOAuthAsync: Token acquired successfully (length: {token.Length})");

                // Now find the authenticated account and extract user info
                // Use the SAME lookup logic as GetOutlookTokenAsync: try _mostRecentAuthenticatedEmail, then userNameHint, then any app
                IPublicClientApplication app = null;
                string actualEmail = null;

                // First try _mostRecentAuthenticatedEmail (set by GetOutlookTokenAsync)
                string lookupEmail = !string.IsNullOrEmpty(_mostRecentAuthenticatedEmail) ? _mostRecentAuthenticatedEmail : userNameHint;
                // _mostRecentAuthenticatedEmail holds whatever the last successful
                // GetOutlookTokenAsync in this process stored, normally the call just made, and it
                // wins over the hint because the dialog may have signed in a different account.
                // Example: hint a@custom, sign-in as b@live, so lookupEmail is b@live.
                LogEvent($"GetOutlookOAuthAsync: Looking up app for email: {lookupEmail} (mostRecent={_mostRecentAuthenticatedEmail}, hint={userNameHint})");

                if (!string.IsNullOrEmpty(lookupEmail))
                {
                    // App keys are stored lowercased, so the lookup lowercases as well.
                    _outlookAppInstances.TryGetValue(lookupEmail.ToLower(), out app);
                }

                // If not found with primary lookup, try userNameHint as fallback
                if (app == null && !string.IsNullOrEmpty(userNameHint) && userNameHint != lookupEmail)
                {
                    // Only reached when the hint differs from lookupEmail, that is when the
                    // most-recent email was tried first and had no app.
                    _outlookAppInstances.TryGetValue(userNameHint.ToLower(), out app);
                }

                // If still not found, search all cached apps for any with accounts
                if (app == null)
                {
                    // Last resort: the first cached app, in dictionary enumeration order, whose
                    // token cache holds any account. Each probe awaits GetAccountsAsync, which
                    // reads that app's cache file through its BeforeAccess callback.
                    foreach (var kvp in _outlookAppInstances)
                    {
                        var testAccounts = await kvp.Value.GetAccountsAsync();
                        if (testAccounts.Any())
                        {
                            app = kvp.Value;
                            break;
                        }
                    }
                }

                if (app != null)
                {
                    var accounts = await app.GetAccountsAsync();
                    IAccount account = null;

                    // Without a lookup address any account will do; otherwise an exact match
                    // ignoring case is preferred and the first account is the fallback.
                    if (string.IsNullOrEmpty(lookupEmail))
                    {
                        // For empty lookupEmail, just get the first account
                        account = accounts.FirstOrDefault();
                    }
                    else
                    {
                        // Try to find account matching lookupEmail
                        account = accounts.FirstOrDefault(a =>
                            a.Username.Equals(lookupEmail, StringComparison.OrdinalIgnoreCase));

                        // If no exact match, use first account
                        if (account == null)
                        {
                            account = accounts.FirstOrDefault();
                        }
                    }

                    if (account != null)
                    {
                        actualEmail = account.Username;
                        LogEvent($"GetOutlookOAuthAsync: Found authenticated account: {actualEmail}");

                        // Extract user info from the account
                        try
                        {
                            // Use the same scopes as the original authentication
                            var scopesToUse = customScopes ?? (useGraphScopes ? GraphScopes : OutlookScopes);
                            // Uses the same scopes as the first stage with
                            // WithForceRefresh(false), so MSAL normally answers from the token
                            // just cached without a dialog. The access token in the returned
                            // OAuthResult comes from this second call, not from the first stage.
                            var result = await app.AcquireTokenSilent(scopesToUse, account)
                                .WithForceRefresh(false)
                                .ExecuteAsync();

                            var userInfo = ExtractOutlookUserInfo(result);
                            userInfo.Provider = "outlook";
                            LogEvent($"GetOutlookOAuthAsync: Returning full result for {userInfo.Email}");
                            return userInfo;
                        }
                        catch (Exception ex)
                        {
                            // Any failure here falls through to the minimal result, which still
                            // carries the first-stage token.
                            LogEvent($"GetOutlookOAuthAsync: Warning - Could not extract user info: {ex.Message}");
                            // Continue to return minimal result below
                        }
                    }
                }

                // If we couldn't get full user info, return minimal result
                string returnEmail = actualEmail ?? userNameHint ?? "unknown@outlook.com";
                // actualEmail is set whenever an account was found. An empty hint is not null, so
                // with no account and an empty hint the result email is empty; the literal
                // fallback only applies to a null hint.
                LogEvent($"GetOutlookOAuthAsync: Returning minimal result with email: {returnEmail}");
                return new OAuthResult
                {
                    AccessToken = token,
                    Email = returnEmail,
                    DisplayName = null,
                    PictureUrl = null,
                    Provider = "outlook"
                };
            }
            catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                // Clause order matters: MSAL's authentication_canceled client error is caught
                // first and wrapped as OperationCanceledException, a triggered cancellation token
                // lands in the next clause, and anything else reaches the general handler.
                LogEvent($"GetOutlookOAuthAsync: User cancelled authentication");
                return new OAuthResult
                {
                    Error = new OperationCanceledException("User cancelled authentication", ex),
                    Provider = "outlook"
                };
            }
            catch (OperationCanceledException ex)
            {
                LogEvent($"GetOutlookOAuthAsync: OAuth cancelled via cancellation token");
                return new OAuthResult
                {
                    Error = ex,
                    Provider = "outlook"
                };
            }
            catch (Exception ex)
            {
                LogEvent($"GetOutlookOAuthAsync: ERROR - {ex.Message}");
                LogEvent($"GetOutlookOAuthAsync: Stack trace: {ex.StackTrace}");

                string errorMessage = ex.Message;

                // Check if this is likely an IMAP-not-enabled error
                if (errorMessage.Contains("server_error") ||
                    errorMessage == "Unknown error" ||
                    (ex.GetType().Name.Contains("MsalServiceException") && errorMessage.Length < 20))
                {
                    // Heuristic: a message containing server_error, exactly Unknown error, or a
                    // message under 20 characters from an exception whose type name contains
                    // MsalServiceException is replaced by instructions for enabling IMAP; the
                    // original exception is kept as InnerException.
                    errorMessage = "IMAP access may not be enabled on your Microsoft account.\n\n" +
                                 "To enable IMAP:\n" +
                                 "1. Go to outlook.live.com and sign in\n" +
                                 "2. Click Settings (gear icon) → View all Outlook settings\n" +
                                 "3. Go to Mail → Sync email\n" +
                                 "4. Enable 'Let devices and apps use IMAP'\n" +
                                 "5. Click Save and try again";
                    LogEvent($"GetOutlookOAuthAsync: Detected likely IMAP-not-enabled error, providing instructions");
                }

                return new OAuthResult
                {
                    Error = new Exception(errorMessage, ex),
                    Provider = "outlook"
                };
            }
        }

        /// <summary>
        /// Extract user information from Outlook authentication result
        /// </summary>
        private static OAuthResult ExtractOutlookUserInfo(AuthenticationResult result)
        {
            // The username from the authentication result is the primary email; the ID token's
            // claims only fill gaps and supply the name and picture. Any parsing failure is logged
            // and leaves the fields not yet set as null, while the access token is returned
            // regardless.
            string email = result.Account?.Username;
            string displayName = null;
            string pictureUrl = null;

            // Try to extract from ID token claims
            if (result.IdToken != null && !string.IsNullOrEmpty(result.IdToken))
            {
                try
                {
                    // A JWT has three dot-separated parts, header, payload and signature; only the
                    // payload at index 1 is decoded.
                    var tokenParts = result.IdToken.Split('.');
                    if (tokenParts.Length > 1)
                    {
                        string base64 = tokenParts[1];
                        // Base64url omits '=' padding, so it is restored to a multiple of four
                        // before Convert.FromBase64String: a 22-character segment gets two '=' (22
                        // % 4 = 2), a 23-character one gets one. The '-' and '_' swaps then turn
                        // base64url back into standard Base64.
                        int modulo = base64.Length % 4;
                        if (modulo != 0)
                            base64 += new string('=', 4 - modulo);

                        string json = Encoding.UTF8.GetString(Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/')));
                        JObject claims = JObject.Parse(json);

                        LogEvent($"ExtractOutlookUserInfo: IdToken claims: {string.Join(", ", claims.Properties().Select(p => $"{p.Name}={p.Value}"))}");

                        // Extract display name
                        if (claims["name"] != null)
                        {
                            string name = claims["name"].ToString();
                            // A name containing '@' is treated as an address rather than a display
                            // name and ignored.
                            if (!string.IsNullOrEmpty(name) && !name.Contains("@"))
                                displayName = name;
                        }

                        // Extract picture
                        if (claims["picture"] != null)
                        {
                            pictureUrl = claims["picture"].ToString();
                        }

                        // Also check preferred_username and email claims for email
                        foreach (var field in new[] { "email", "preferred_username", "upn", "unique_name" })
                        {
                            // Claims are checked in the order email, preferred_username, upn,
                            // unique_name; since email is only assigned while still empty, the
                            // first claim present fills it when the account had no username, and
                            // the rest are only logged.
                            if (claims[field] != null)
                            {
                                string claimEmail = claims[field].ToString();
                                LogEvent($"ExtractOutlookUserInfo: Found {field} = {claimEmail}");
                                if (string.IsNullOrEmpty(email))
                                    email = claimEmail;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEvent($"ExtractOutlookUserInfo: Error parsing token: {ex.Message}");
                }
            }

            // Store in caches - only if we have real data
            if (!string.IsNullOrEmpty(email))
            {
                // Both caches use the lowercased email as key; an empty email leaves them
                // untouched, and an existing entry is replaced only when a new non-empty value
                // arrives.
                string key = email.ToLower();
                if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
                    _userDisplayNames[key] = displayName;
                if (!string.IsNullOrEmpty(pictureUrl))
                    _userPictureUrls[key] = pictureUrl;
            }

            return new OAuthResult
            {
                AccessToken = result.AccessToken,
                Email = email,
                DisplayName = displayName,
                PictureUrl = pictureUrl,
                Provider = "outlook"
            };
        }

        /// <summary>
        /// Enable WebView2 embedded browser for token acquisition. MUST stay in its own non-inlined method.
        /// WithWindowsEmbeddedBrowserSupport() comes from Microsoft.Identity.Client.Desktop.DesktopExtensions,
        /// which lives in a separate assembly (Microsoft.Identity.Client.Desktop.dll). If that assembly is
        /// missing, keeping the call here defers the load failure until this method runs, where the
        /// caller's try/catch turns it into a non-fatal warning instead of aborting token acquisition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PublicClientApplicationBuilder EnableWebView2EmbeddedBrowser(PublicClientApplicationBuilder builder)
        {
            return builder.WithWindowsEmbeddedBrowserSupport();
        }

        /// <summary>
        /// Gets an OAuth token for Outlook using Microsoft.Identity.Client (MSAL).
        /// </summary>
        public static async Task<string> GetOutlookTokenAsync(
            string userName,
            bool silentOnly = false,
            bool forceInteractive = false,
            bool useGraphScopes = false,
            string[] customScopes = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Steps: choose scopes; resolve which cache folder (cacheKey) to use from the email
            // mappings; reuse or build an MSAL app whose token cache is persisted to
            // msal_cache.dat in that folder; pick a cached account; try silent acquisition; on
            // MsalUiRequiredException open the embedded dialog unless silentOnly; then record
            // mappings, app aliases and _mostRecentAuthenticatedEmail. Every exception is logged
            // and rethrown.
            try
            {
                // customScopes overrides the flag; scopeType is only a label for the log lines.
                string[] scopesToUse = customScopes ?? (useGraphScopes ? GraphScopes : OutlookScopes);
                string scopeType = customScopes != null ? "Custom" : (useGraphScopes ? "Graph" : "IMAP");
                LogEvent($"========== GetOutlookTokenAsync START: userName = '{userName}', silentOnly = {silentOnly}, forceInteractive = {forceInteractive}, scopes = {scopeType} at {DateTime.Now:HH:mm:ss.fff} ==========");

                string baseDataPath = GetBaseDataPath();
                LogEvent($"GetOutlookTokenAsync: baseDataPath = {baseDataPath}");

                // Store the original hint for account selection later
                string originalUserName = userName;

                // Check if there's an email mapping (e.g., custom domain -> Microsoft account)
                // Try the userNameHint first (might be a custom domain address)
                string mappedEmail = GetAuthenticatedEmail(userName);
                // cacheKey names the token folder and the primary app key; it starts as the hint
                // and may be replaced by the mapping branches below.
                string cacheKey = userName; // Default to hint

                // Forward branch (note that != compares case-sensitively). The mapped folder is
                // preferred, then the original; when neither exists the mapped address is chosen.
                // Example: hint a@custom mapped to b@live with no folders gives cacheKey b@live.
                if (!string.IsNullOrEmpty(mappedEmail) && mappedEmail != userName)
                {
                    LogEvent($"GetOutlookTokenAsync: Found email mapping {userName} -> {mappedEmail}");

                    // Check file system for cache - prefer mapped email if it exists
                    string tokenPathMapped = GetOutlookTokenPath(mappedEmail);
                    string tokenPathOriginal = GetOutlookTokenPath(userName);

                    if (Directory.Exists(tokenPathMapped))
                    {
                        LogEvent($"GetOutlookTokenAsync: Cache found at mapped email location, using {mappedEmail}");
                        cacheKey = mappedEmail;
                    }
                    else if (Directory.Exists(tokenPathOriginal))
                    {
                        LogEvent($"GetOutlookTokenAsync: Cache found at original email location, using {userName}");
                        cacheKey = userName;
                    }
                    else
                    {
                        // No cache exists - create new cache at the actual authenticated account location
                        // The authenticated account will have the Microsoft email (mappedEmail)
                        LogEvent($"GetOutlookTokenAsync: No existing cache found, will create at mapped email location {mappedEmail}");
                        cacheKey = mappedEmail;
                    }
                }
                else
                {
                    // When the pair came from SetEmailMapping, the hint already has a forward
                    // entry, so the reverse search below only finds mappings this method stored
                    // one-way.
                    LogEvent($"GetOutlookTokenAsync: No forward mapping found for {userName}");

                    // Try REVERSE lookup - maybe user is connecting to a custom domain AFTER Microsoft auth
                    // Check if userName has a mapping as a Microsoft account (value in dictionary)
                    string customDomain = GetCustomDomainFromMicrosoftAccount(userName);
                    // Reverse branch example: a one-way mapping c@custom to m@live exists and the
                    // hint is m@live. If c@custom's folder exists, or neither folder exists,
                    // cacheKey and originalUserName become c@custom; if only m@live's folder
                    // exists, m@live is used.
                    if (!string.IsNullOrEmpty(customDomain))
                    {
                        LogEvent($"GetOutlookTokenAsync: Found REVERSE mapping {userName} <- {customDomain}");

                        // Check file system for cache
                        string tokenPathCustom = GetOutlookTokenPath(customDomain);
                        string tokenPathMicrosoft = GetOutlookTokenPath(userName);

                        if (Directory.Exists(tokenPathCustom))
                        {
                            LogEvent($"GetOutlookTokenAsync: Cache found at custom domain location, using {customDomain}");
                            cacheKey = customDomain;
                            originalUserName = customDomain; // For account selection
                        }
                        else if (Directory.Exists(tokenPathMicrosoft))
                        {
                            LogEvent($"GetOutlookTokenAsync: Cache found at Microsoft account location, using {userName}");
                            cacheKey = userName;
                        }
                        else
                        {
                            // No cache exists - create new cache at custom domain (what user wants)
                            LogEvent($"GetOutlookTokenAsync: No existing cache found, will create at custom domain location {customDomain}");
                            cacheKey = customDomain;
                            originalUserName = customDomain; // Show this account to user
                        }
                    }
                    else
                    {
                        LogEvent($"GetOutlookTokenAsync: No reverse mapping found for {userName}");
                    }
                }

                // Ensure cacheKey is not empty - this can happen when no hints are provided
                if (string.IsNullOrEmpty(cacheKey))
                {
                    // An empty hint with no mapping ends here, so all such sign-ins share the
                    // temp_outlook_user folder and app key until the post-sign-in step copies the
                    // cache to the real address.
                    cacheKey = "temp_outlook_user";
                }

                string credPath = GetOutlookTokenPath(cacheKey);
                LogEvent($"GetOutlookTokenAsync: cacheKey = {cacheKey}");
                LogEvent($"GetOutlookTokenAsync: credPath = {credPath}");

                // Ensure credentials directory exists
                Directory.CreateDirectory(credPath);

                // Try to get cached app instance - first by cacheKey, then by original userName
                IPublicClientApplication app = null;
                // App instances are keyed by lowercased cacheKey.
                if (_outlookAppInstances.TryGetValue(cacheKey.ToLower(), out app))
                {
                    LogEvent($"GetOutlookTokenAsync: Found cached app for {cacheKey}");
                }
                else
                {
                    // Try to find app that might already have this account (e.g., when userName is empty from "add another" dialog)
                    // Check temp app first (used when userName was empty)
                    IPublicClientApplication tempApp;
                    // When cacheKey has no app, an existing temp_outlook_user app is reused if its
                    // cache already holds an account matching the hint or cacheKey, and it is
                    // registered under cacheKey so the next lookup hits directly.
                    if (_outlookAppInstances.TryGetValue("temp_outlook_user", out tempApp))
                    {
                        var tempAccounts = await tempApp.GetAccountsAsync();
                        var tempAccount = tempAccounts.FirstOrDefault(a =>
                            a.Username.Equals(userName, StringComparison.OrdinalIgnoreCase) ||
                            a.Username.Equals(cacheKey, StringComparison.OrdinalIgnoreCase));
                        if (tempAccount != null)
                        {
                            LogEvent($"GetOutlookTokenAsync: Found account {tempAccount.Username} in temp app, reusing it");
                            app = tempApp;
                            _outlookAppInstances[cacheKey.ToLower()] = app;
                        }
                    }
                }

                // Create new app instance if still not found
                if (app == null)
                {
                    var storageProperties = new Microsoft.Identity.Client.Extensions.Msal.StorageCreationPropertiesBuilder(
                        "token.bin", credPath).Build();

                    LogEvent($"GetOutlookTokenAsync: Creating MSAL app with embedded webview");

                    // Same authority, native-client redirect URI and disabled instance discovery
                    // as ValidateOutlookTokenAsync, plus verbose MSAL logging routed to LogEvent
                    // with PII logging off.
                    var builder = PublicClientApplicationBuilder
                        .Create(OutlookClientId)
                        .WithAuthority("https://login.microsoftonline.com/common", true)
                        .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                        .WithInstanceDiscovery(false)
                        .WithLogging((level, message, containsPii) =>
                        {
                            LogEvent($"OAuth MSAL: {level} {message}");
                        }, LogLevel.Verbose, enablePiiLogging: false, enableDefaultPlatformLogging: true);

                    // Enable WebView2 embedded browser for better integration. Fall back to the
                    // legacy browser control if WebView2 support can't be enabled.
                    try
                    {
                        // A failure here is only logged; the app is still built, just without
                        // WebView2 support.
                        builder = EnableWebView2EmbeddedBrowser(builder);
                        LogEvent($"GetOutlookTokenAsync: WebView2 embedded browser support enabled");
                    }
                    catch (Exception ex)
                    {
                        LogEvent($"GetOutlookTokenAsync: WARNING - could not enable WebView2 embedded browser ({ex.GetType().Name}: {ex.Message}). Falling back to legacy webview.");
                    }

                    app = builder.Build();

                    LogEvent($"GetOutlookTokenAsync: App created with embedded webview redirect URI");

                    // Cache file location
                    string cacheFilePath = Path.Combine(credPath, "msal_cache.dat");
                    LogEvent($"GetOutlookTokenAsync: Setting up cache serialization to: {cacheFilePath}");

                    // Handle cache serialization - CRITICAL for token persistence!
                    app.UserTokenCache.SetBeforeAccess(notificationArgs =>
                    {
                        // BeforeAccess merges msal_cache.dat into memory whenever MSAL reads its
                        // cache, and AfterAccess below writes it back only when MSAL reports a
                        // change; without these callbacks MSAL's cache lives only in memory, so a
                        // new process would start empty and need the dialog.
                        try
                        {
                            if (File.Exists(cacheFilePath))
                            {
                                byte[] cacheData = File.ReadAllBytes(cacheFilePath);
                                notificationArgs.TokenCache.DeserializeMsalV3(cacheData, shouldClearExistingCache: false);
                                LogEvent($"GetOutlookTokenAsync: Loaded cache from file ({cacheData.Length} bytes)");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent($"GetOutlookTokenAsync: Error loading cache: {ex.Message}");
                        }
                    });
                    app.UserTokenCache.SetAfterAccess(notificationArgs =>
                    {
                        try
                        {
                            if (notificationArgs.HasStateChanged)
                            {
                                byte[] cacheData = notificationArgs.TokenCache.SerializeMsalV3();
                                Directory.CreateDirectory(Path.GetDirectoryName(cacheFilePath));
                                File.WriteAllBytes(cacheFilePath, cacheData);
                                LogEvent($"GetOutlookTokenAsync: Saved cache to file ({cacheData.Length} bytes)");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent($"GetOutlookTokenAsync: Error saving cache: {ex.Message}");
                        }
                    });
                    LogEvent($"GetOutlookTokenAsync: Cache serialization callbacks registered");

                    // Registered under lowercased cacheKey and, when the hint differs from
                    // cacheKey, also under the lowercased hint, so a later call with either text
                    // finds the same app and token cache.
                    _outlookAppInstances[cacheKey.ToLower()] = app;
                    // ALSO cache by the original userName hint (may be custom domain)
                    // This ensures future lookups with the custom domain find this app
                    if (!string.IsNullOrEmpty(userName) && !userName.Equals(cacheKey, StringComparison.OrdinalIgnoreCase))
                    {
                        _outlookAppInstances[userName.ToLower()] = app;
                        LogEvent($"GetOutlookTokenAsync: Also cached app under requested userName: {userName}");
                    }
                }

                // Try to aquire token silently
                // Prefter the mapped email (from custom domain) if available, otherwise use original hint
                var accounts = await app.GetAccountsAsync();
                LogEvent($"GetOutlookTokenAsync: Found {accounts.Count()} account(s) in cache");
                if (accounts.Any())
                {
                    // Dump the cached accounts for debugging
                    foreach (var acct in accounts)
                    {
                        LogEvent($"GetOutlookTokenAsync: Cache contains account: {acct.Username} (Environment: {acct.Environment})");
                    }
                }

                // Try to find exact match with mappedEmail or originalUserName
                IAccount account = accounts.FirstOrDefault(a =>
                    a.Username.Equals(mappedEmail, StringComparison.OrdinalIgnoreCase));

                // Account choice prefers the mapped address, then originalUserName, which the
                // reverse branch may have replaced with the custom address; a null mappedEmail
                // simply never matches.
                if (account == null)
                {
                    account = accounts.FirstOrDefault(a =>
                        a.Username.Equals(originalUserName, StringComparison.OrdinalIgnoreCase));
                }

                if (account != null)
                {
                    LogEvent($"GetOutlookTokenAsync: EXACT MATCH found: {account.Username}");
                }
                else if (accounts.Any())
                {
                    LogEvent($"GetOutlookTokenAsync: No exact match for {originalUserName} or {mappedEmail}, will use first account as fallback");
                }
                else
                {
                    LogEvent($"GetOutlookTokenAsync: No account found in cache");
                }

                // If we authenticated with empty userName and got a full account, also cache under the actual email
                if (string.IsNullOrEmpty(userName) && account != null && !string.IsNullOrEmpty(account.Username))
                {
                    // When the hint was empty and an account was matched, the app is also aliased
                    // under that account's address, without overwriting an existing key.
                    string actualEmail = account.Username;
                    LogEvent($"GetOutlookTokenAsync: Authentication with empty hint succeeded, actual email is {actualEmail}");

                    // Cache the app instance under the actual email too (if not already there)
                    if (!_outlookAppInstances.ContainsKey(actualEmail.ToLower()))
                    {
                        _outlookAppInstances[actualEmail.ToLower()] = app;
                        LogEvent($"GetOutlookTokenAsync: Cached app instance with actual email: {actualEmail}");
                    }
                }

                // Force interactive auth if requested (bypasses silent acquisition)
                // This is used when user explicitly wants to select a specific account
                if (forceInteractive)
                {
                    // First of three branches that adjust the account before the silent attempt:
                    // forceInteractive clears it; an empty hint with unmatched cached accounts
                    // also clears it so the dialog can add another account; a non-empty hint
                    // without a match falls back to the first cached account. Otherwise the
                    // matched account, or null, is kept.
                    LogEvent($"GetOutlookTokenAsync: forceInteractive=true, skipping silent auth to show account picker");
                    account = null; // Force interactive auth
                }
                else if (string.IsNullOrEmpty(userName) && account == null && accounts.Any())
                {
                    // Empty userName from "add another account" dialog, no exact match found
                    // This means we should force interactive auth to let user select a different account
                    // rather than auto-selecting an existing one
                    LogEvent($"GetOutlookTokenAsync: Empty userName with no exact match - forcing interactive auth for new account creation");
                    account = null; // Force interactive auth
                }
                else if (account == null && accounts.Any() && !string.IsNullOrEmpty(userName))
                {
                    // userName provided but no exact match found - use first account and verify email after auth
                    LogEvent($"GetOutlookTokenAsync: No exact match for {userName}, but found {accounts.Count()} account(s) in cache");
                    // The fallback may be a different address from the one requested; after
                    // success the post-sign-in step records the resulting hint-to-account mapping.
                    account = accounts.First(); // Use first account, user will select in dialog
                    LogEvent($"GetOutlookTokenAsync: Using first cached account as fallback: {account.Username}");
                }

                AuthenticationResult result;

                try
                {
                    // Try silent acquisition if we have an account
                    if (account != null)
                    {
                        // Silent acquisition returns the cached access token while valid or
                        // redeems the refresh token from msal_cache.dat; it throws
                        // MsalUiRequiredException when interaction is needed, which the catch
                        // below turns into the dialog path.
                        LogEvent($"GetOutlookTokenAsync: Attempting silent token acquisition for account: {account.Username}");

                        // The WithForceRefresh(false) is key - let MSAL try to use cached token silently
                        result = await app.AcquireTokenSilent(scopesToUse, account)
                            .WithForceRefresh(false)  // CRITICAL: false = use cached token silently
                            .ExecuteAsync();

                        LogEvent($"GetOutlookTokenAsync: ✓ Token acquired silently (cached) for {account.Username} with {scopeType} scopes");
                        LogEvent($"GetOutlookTokenAsync: Token expires at: {result.ExpiresOn.LocalDateTime:HH:mm:ss}");

                        // ExpiresOn is a UTC DateTimeOffset, so the difference is the remaining
                        // lifetime; for example, expiry at 10:45 UTC at 10:42 UTC gives 3.0
                        // minutes and triggers the log-only warning below.
                        var timeUntilExpiry = result.ExpiresOn - DateTimeOffset.UtcNow;
                        LogEvent($"GetOutlookTokenAsync: Token valid for {timeUntilExpiry.TotalMinutes:F1} more minutes");

                        if (timeUntilExpiry.TotalMinutes < 5) // Warn if token has less than 5 minutes valid
                        {
                            LogEvent($"GetOutlookTokenAsync: WARNING - Token expiring soon!");
                        }

                        LogEvent($"GetOutlookTokenAsync: Token length: {result.AccessToken?.Length ?? 0}, Scopes: {string.Join(",", result.Scopes)}");
                    }
                    else
                    {
                        // No cached account - must use interactive auth
                        LogEvent($"GetOutlookTokenAsync: No cached account available, must use interactive auth");
                        // Throwing the UI-required exception routes the no-account case into the
                        // same catch as an expired token, giving one interactive path.
                        throw new MsalUiRequiredException("NO_CACHED_ACCOUNT", "No account found in cache");
                    }
                }
                catch (MsalUiRequiredException ex)
                {
                    // No cached token or token expired - open authentication dialog
                    LogEvent($"GetOutlookTokenAsync: ✗ Silent auth failed - UI required ({ex.ErrorCode}: {ex.Message})");

                    // silentOnly callers, such as FetchMicrosoftProfilePhotoAsync, get null
                    // instead of a dialog.
                    if (silentOnly)
                    {
                        LogEvent($"GetOutlookTokenAsync: silentOnly=true, returning null (user will need to re-authenticate manually)");
                        return null;
                    }

                    LogEvent($"GetOutlookTokenAsync: Opening authentication dialog");

                    // Get the active window handle for proper embedded dialog parenting
                    IntPtr hwnd = GetActiveWindowHandle();
                    LogEvent($"GetOutlookTokenAsync: Window handle = {hwnd} (0x{((long)hwnd):X})");

                    // Prompt.SelectAccount shows the account picker even when a login hint is
                    // supplied, and the window handle parents the embedded dialog to the
                    // application's window.
                    var interactiveBuilder = app.AcquireTokenInteractive(scopesToUse)
                        .WithPrompt(Prompt.SelectAccount)  // Let user re-select account if needed
                        .WithParentActivityOrWindow(hwnd);  // Pass window handle for proper embedded dialog parenting

                    // Use embedded webview (works everywhere)
                    LogEvent("GetOutlookTokenAsync: Using embedded webview");
                    interactiveBuilder = interactiveBuilder.WithUseEmbeddedWebView(true);

                    // Set login hint - prefer mappedEmail (from custom domain) over original hint
                    string loginHint = !string.IsNullOrEmpty(mappedEmail) ? mappedEmail : originalUserName;
                    // The hint prefers the mapped address over originalUserName; with both empty
                    // no hint is sent and the user picks freely.
                    if (!string.IsNullOrEmpty(loginHint))
                    {
                        interactiveBuilder = interactiveBuilder.WithLoginHint(loginHint);
                        LogEvent($"GetOutlookTokenAsync: Using login hint: {loginHint}");
                    }
                    else
                    {
                        // For empty userName (add another account), explicitly don't use login hint
                        LogEvent($"GetOutlookTokenAsync: No login hint - user will select account");
                    }

                    LogEvent($"GetOutlookTokenAsync: About to call ExecuteAsync - WebView should open now...");
                    try
                    {
                        // The cancellation token is honoured only here, while the dialog is open;
                        // ConfigureAwait(false) lets the rest of the method continue on a
                        // thread-pool thread.
                        result = await interactiveBuilder.ExecuteAsync(cancellationToken).ConfigureAwait(false);
                        LogEvent($"GetOutlookTokenAsync: ✓ Token acquired interactively for {result.Account?.Username}");
                    }
                    catch (Exception interactiveEx)
                    {
                        LogEvent($"GetOutlookTokenAsync: ExecuteAsync threw: {interactiveEx.GetType().Name}: {interactiveEx.Message}");
                        LogEvent($"GetOutlookTokenAsync: Inner exception: {interactiveEx.InnerException?.Message}");
                        if (interactiveEx.InnerException?.InnerException != null)
                        {
                            LogEvent($"GetOutlookTokenAsync: Inner inner exception: {interactiveEx.InnerException.InnerException.Message}");
                        }
                        // Rethrown so the outer catch logs it again and rethrows;
                        // GetOutlookOAuthAsync converts it into an OAuthResult.
                        throw;
                    }
                }

                LogEvent($"GetOutlookTokenAsync: result.Account = {(result.Account != null ? "not null" : "NULL")}");
                if (result.Account != null)
                {
                    LogEvent($"GetOutlookTokenAsync: result.Account.Username = {result.Account.Username ?? "NULL"}");
                    LogEvent($"GetOutlookTokenAsync: requested userName = {userName ?? "NULL"}");
                }

                // If user authenticated a different account than requested, map it
                if (result.Account != null && !string.IsNullOrEmpty(result.Account.Username))
                {
                    // Called only to fill the display-name and picture caches; the returned
                    // OAuthResult is discarded.
                    ExtractOutlookUserInfo(result);

                    // _mostRecentAuthenticatedEmail, set just below on both silent and interactive
                    // success, is shared static state that GetOutlookOAuthAsync reads right after
                    // this method returns.
                    string authenticatedEmail = result.Account.Username;

                    // Track the most recently authenticated email for lookup in GetOutlookOAuthAsync
                    _mostRecentAuthenticatedEmail = authenticatedEmail;

                    // Only the forward entry hint-to-account is written here, unlike
                    // SetEmailMapping, which writes both directions; the app is also aliased under
                    // the account's address if that key is free.
                    if (!string.IsNullOrEmpty(userName) && !userName.Equals(authenticatedEmail, StringComparison.OrdinalIgnoreCase))
                    {
                        // Store the mapping so that when GetOutlookOAuthAsync is called with userName,
                        // it can find the app instance that has the correct authenticated account
                        _lastAuthenticatedEmails[userName] = authenticatedEmail;
                        LogEvent($"GetOutlookTokenAsync: Mapped {userName} -> {authenticatedEmail}");

                        // IMPORTANT: Also cache app instance under the authenticated email
                        // When lookup happens with the custom domain address,
                        // it will first look there, fail, then retry with the authenticated email
                        if (!_outlookAppInstances.ContainsKey(authenticatedEmail.ToLower()))
                        {
                            _outlookAppInstances[authenticatedEmail.ToLower()] = app;
                            LogEvent($"GetOutlookTokenAsync: Also cached app instance with actual email: {authenticatedEmail}");
                        }
                    }
                    else
                    {
                        // userName was empty or matches actual email - no mapping needed
                        // This happens when "Add another account" is used and user selects with no hint
                        if (string.IsNullOrEmpty(userName))
                        {
                            LogEvent($"GetOutlookTokenAsync: userName was empty, authenticated as {authenticatedEmail}");
                            LogEvent($"GetOutlookTokenAsync: Caching temp app under actual email {authenticatedEmail} for future lookups");

                            // Cache the app under the authenticated email for future lookups
                            _outlookAppInstances[authenticatedEmail.ToLower()] = app;

                            // Also copy the cache file to the correct location so it persists
                            try
                            {
                                // After an empty-hint sign-in the cache lives in the
                                // temp_outlook_user folder; copying msal_cache.dat to the
                                // account's own folder lets ValidateOutlookTokenAsync and later
                                // calls with the real address find it. An existing file there is
                                // overwritten, and a failed copy is only logged.
                                string tempTokenPath = GetOutlookTokenPath("temp_outlook_user");
                                string actualTokenPath = GetOutlookTokenPath(authenticatedEmail);
                                string tempCacheFile = Path.Combine(tempTokenPath, "msal_cache.dat");
                                string actualCacheFile = Path.Combine(actualTokenPath, "msal_cache.dat");

                                if (File.Exists(tempCacheFile))
                                {
                                    Directory.CreateDirectory(actualTokenPath);
                                    File.Copy(tempCacheFile, actualCacheFile, true);
                                    LogEvent($"GetOutlookTokenAsync: ✓ Copied cache file from temp to {authenticatedEmail}");
                                }
                                else
                                {
                                    LogEvent($"GetOutlookTokenAsync: WARNING - Temp cache file not found at {tempCacheFile}");
                                }
                            }
                            catch (Exception copyEx)
                            {
                                LogEvent($"GetOutlookTokenAsync: WARNING - Could not copy cache file: {copyEx.Message}");
                            }
                        }
                        else
                        {
                            LogEvent($"GetOutlookTokenAsync: No mapping needed - userName matches actual email");
                        }
                    }
                }

                // Token is returned - GetOutlookOAuthAsync will look up the app instance using _mostRecentAuthenticatedEmail
                LogEvent($"========== GetOutlookTokenAsync SUCCESS: Returning token for {result.Account?.Username} at {DateTime.Now:HH:mm:ss.fff} ==========");

                return result.AccessToken;
            }
            catch (Exception ex)
            {
                // Every failure is logged with its stack trace and rethrown unchanged.
                LogEvent($"========== GetOutlookTokenAsync ERROR at {DateTime.Now:HH:mm:ss.fff} ==========");
                LogEvent($"GetOutlookTokenAsync: ERROR - {ex.Message}");
                LogEvent($"GetOutlookTokenAsync: Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Public wrapper for Gmail OAuth that returns full result with user info
        /// </summary>
        public static Task<OAuthResult> GetGmailOAuthAsync(
            string userNameHint = "")
        {
            // Delegates with CancellationToken.None, so sign-ins started through this overload
            // cannot be cancelled.
            return GetGmailOAuthAsync(userNameHint, CancellationToken.None);
        }

        /// <summary>
        /// Public wrapper for Gmail OAuth that returns full result with user info
        /// </summary>
        public static async Task<OAuthResult> GetGmailOAuthAsync(
            string userNameHint,
            CancellationToken cancellationToken)
        {
            try
            {
                // With a hint the key is its hash, so the token lands in the same folder
                // GetGmailTokenAsync and ValidateGmailTokenAsync use for that address. Without one
                // a random key is made: 'g' plus the 32 hex digits of a GUID gives 33 characters,
                // cut to 12, so each empty-hint sign-in gets its own folder.
                string storageKey = string.IsNullOrEmpty(userNameHint) ? string.Format("g{0:N}", Guid.NewGuid()).Substring(0, 12) : GetShortHash(userNameHint);
                LogEvent($"GetGmailOAuthAsync: Starting with userNameHint='{userNameHint}', storageKey='{storageKey}'");

                string credPath = Path.Combine(GetBaseDataPath(), "gmail_tokens", storageKey);

                // First, check if this is a cached account with stored user info
                // Skip cache when userNameHint is empty – we need to go through OAuth to discover the actual email
                OAuthResult cachedUserInfo;
                UserCredential cachedCredential;
                // The in-memory shortcut applies only to a non-empty hint and uses the lowercased
                // hash as key; GetAccessTokenForRequestAsync may refresh the token through the
                // Google library before returning it.
                if (!string.IsNullOrEmpty(userNameHint) &&
                    _gmailCredentialCache.TryGetValue(storageKey.ToLower(), out cachedCredential))
                {
                    LogEvent($"GetGmailOAuthAsync: Using cached Gmail credential");
                    cachedUserInfo = ExtractGmailUserInfo(cachedCredential);
                    cachedUserInfo.Provider = "gmail";
                    // Still need to get the access token
                    cachedUserInfo.AccessToken = await cachedCredential.GetAccessTokenForRequestAsync();
                    LogEvent($"GetGmailOAuthAsync: Returning cached result for {cachedUserInfo.Email}");
                    return cachedUserInfo;
                }
                else
                {
                    LogEvent($"GetGmailOAuthAsync: No cached Gmail credential found - will authenticate");
                }

                // Perform OAuth flow
                string secretsPath = Path.Combine(GetCredentialsPath(), "gmail_secrets.json");
                LogEvent($"GetGmailOAuthAsync: Looking for Gmail secrets at: {secretsPath}");

                if (!File.Exists(secretsPath))
                {
                    LogEvent($"GetGmailOAuthAsync: ERROR - Gmail secrets file not found");
                    return new OAuthResult
                    {
                        Error = new FileNotFoundException($"Gmail authentication is not configured.\n\nMissing file: {secretsPath}"),
                        Provider = "gmail"
                    };
                }

                LogEvent($"GetGmailOAuthAsync: Gmail secrets file found, proceeding with authentication");

                UserCredential newCredential;
                using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
                {
                    var clientSecrets = GoogleClientSecrets.FromStream(stream);

                    LogEvent($"GetGmailOAuthAsync: Opening Google OAuth browser window...");

                    try
                    {
                        // AuthorizeAsync first looks in the FileDataStore for a token under
                        // storageKey and opens the default browser only when none is usable; the
                        // token obtained is saved under that key in credPath.
                        newCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                            clientSecrets.Secrets,
                            GmailScopes,
                            storageKey,
                            cancellationToken,
                            new FileDataStore(credPath, true),
                            new DefaultBrowserCodeReceiver());

                        LogEvent($"GetGmailOAuthAsync: Gmail authentication completed successfully");
                    }
                    catch (Exception authEx)
                    {
                        // Any failure, including cancellation through the token, is reported as
                        // OperationCanceledException with the original exception inside.
                        LogEvent($"GetGmailOAuthAsync: Gmail authentication failed or was cancelled: {authEx.Message}");
                        return new OAuthResult
                        {
                            Error = new OperationCanceledException("Google authentication was cancelled or failed", authEx),
                            Provider = "gmail"
                        };
                    }

                    // Cache the credential with the storage key (using lowercase for case-insensitive lookup)
                    _gmailCredentialCache[storageKey.ToLower()] = newCredential;
                }

                // Extract user info from the authenticated credential
                var userInfo = ExtractGmailUserInfo(newCredential);
                userInfo.Provider = "gmail";

                // Also cache by email if we got it (in case email differs from hint)
                cachedUserInfo = userInfo;
                cachedUserInfo.AccessToken = await newCredential.GetAccessTokenForRequestAsync();
                // Comparing the real email's hash with storageKey detects a token stored under a
                // different key: always true after an empty hint, and also when the user signed in
                // as an address other than the hint.
                string actualEmailHash = GetShortHash(userInfo.Email);
                if (!string.IsNullOrEmpty(userInfo.Email) && storageKey != actualEmailHash)
                {
                    LogEvent($"GetGmailOAuthAsync: Caching Gmail credential with actual email key: {userInfo.Email}");
                    // The credential is also cached under the lowercased email, the key
                    // GetGmailTokenAsync uses for that address.
                    _gmailCredentialCache[userInfo.Email.ToLower()] = newCredential;

                    // Also copy the token directory so provider can find it
                    try
                    {
                        string oldPath = Path.Combine(GetBaseDataPath(), "gmail_tokens", storageKey);
                        string newPath = GetGmailTokenPath(userInfo.Email);

                        // Files are copied only when the email's folder does not exist yet, so a
                        // folder from an earlier sign-in is kept. Any storageKey text in a file
                        // name is replaced by the email's hash, so the copies match the key
                        // GetGmailTokenAsync and ValidateGmailTokenAsync read.
                        if (Directory.Exists(oldPath) && !Directory.Exists(newPath))
                        {
                            LogEvent($"GetGmailOAuthAsync: Copying Gmail token files from temp to actual email directory");
                            Directory.CreateDirectory(newPath);

                            // Copy all files from temp to actual email directory
                            foreach (var file in Directory.GetFiles(oldPath))
                            {
                                string fileName = Path.GetFileName(file);
                                // Rename files to use actual email hash
                                string newFileName = fileName.Replace(storageKey, actualEmailHash);
                                string destFile = Path.Combine(newPath, newFileName);
                                File.Copy(file, destFile, true);
                            }
                        }
                    }
                    catch (Exception copyEx)
                    {
                        LogEvent($"GetGmailOAuthAsync: Warning - Failed to copy token files: {copyEx.Message}");
                        // Continue anyway - the credential is cached in memory
                    }
                }

                LogEvent($"GetGmailOAuthAsync: Returning result for {userInfo.Email}");
                // userInfo is the same object as cachedUserInfo, so it carries the access token
                // assigned above.
                return userInfo;
            }
            catch (Exception ex)
            {
                LogEvent($"GetGmailOAuthAsync: ERROR - {ex.Message}");
                LogEvent($"GetGmailOAuthAsync: Stack trace: {ex.StackTrace}");
                return new OAuthResult
                {
                    Error = ex,
                    Provider = "gmail"
                };
            }
        }

        /// <summary>
        /// Extract user information from Gmail UserCredential
        /// </summary>
        private static OAuthResult ExtractGmailUserInfo(UserCredential credential)
        {
            // Email, name and picture all come from the ID token payload; without an ID token all
            // three stay null. Unlike the Outlook variant there is no username or alternate-claim
            // fallback for the email.
            string email = null;
            string displayName = null;
            string pictureUrl = null;

            try
            {
                // IdToken is on the TokenResponse, not the UserCredential
                if (credential.Token != null && !string.IsNullOrEmpty(credential.Token.IdToken))
                {
                    // JWT token has 3 parts separated by dots
                    var tokenParts = credential.Token.IdToken.Split('.');
                    if (tokenParts.Length > 1)
                    {
                        // Add padding if needed for Base64 decoding
                        string base64 = tokenParts[1];
                        int modulo = base64.Length % 4;
                        if (modulo != 0)
                            base64 += new string('=', 4 - modulo);

                        // Same padding restoration and base64url-to-Base64 conversion as in
                        // ExtractOutlookUserInfo.
                        string json = Encoding.UTF8.GetString(Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/')));
                        dynamic claims = JObject.Parse(json);

                        if (claims["email"] != null)
                            email = claims["email"].ToString();

                        // Extract display name from name claim
                        if (claims["name"] != null)
                        {
                            string gName = claims["name"].ToString();
                            if (!string.IsNullOrEmpty(gName) && !gName.Contains("@"))
                                displayName = gName;
                        }

                        // Extract picture from claims
                        if (claims["picture"] != null)
                            pictureUrl = claims["picture"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent($"ExtractGmailUserInfo: Error parsing token: {ex.Message}");
            }

            // Store in caches - only if we have real data
            if (!string.IsNullOrEmpty(email))
            {
                // Cache writes follow the Outlook variant: lowercased email key, names without '@'
                // only, and non-empty picture URLs only.
                string key = email.ToLower();
                if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
                    _userDisplayNames[key] = displayName;
                if (!string.IsNullOrEmpty(pictureUrl))
                    _userPictureUrls[key] = pictureUrl;
            }

            return new OAuthResult
            {
                Email = email,
                DisplayName = displayName,
                PictureUrl = pictureUrl,
                Provider = "gmail"
            };
        }

        /// <summary>
        /// Gets an OAuth token for Gmail with persistent caching and automatic refresh.
        /// </summary>
        public static async Task<string> GetGmailTokenAsync(string userName, bool silentOnly = false)
        {
            // Resolution order: in-memory credential under the lowercased user name, then a
            // FileDataStore token that has a refresh token, then, unless silentOnly, the browser
            // sign-in. Failures are logged and rethrown, except the silentOnly cases that return
            // null.
            try
            {
                LogEvent($"GetGmailTokenAsync: Starting for {userName}, silentOnly = {silentOnly}");

                // Folder and key both derive from the hash of userName as given, matching
                // GetGmailTokenPath and ValidateGmailTokenAsync.
                string storageKey = GetShortHash(userName);
                string credPath = GetGmailTokenPath(userName);

                // Try to get cached credential by userName first (fast path)
                UserCredential credential;
                if (!_gmailCredentialCache.TryGetValue(userName.ToLower(), out credential))
                {
                    LogEvent($"GetGmailTokenAsync: No in-memory Gmail credential found");

                    // Try to load from persistent FileDataStore
                    var dataStore = new FileDataStore(credPath, true);
                    var existingToken = await dataStore.GetAsync<TokenResponse>(storageKey);

                    // A stored token without a refresh token is handled as if no token were
                    // stored, since it cannot be renewed silently.
                    if (existingToken != null && !string.IsNullOrEmpty(existingToken.RefreshToken))
                    {
                        LogEvent($"GetGmailTokenAsync: Found file-cached token, loading silently");

                        // Create flow from stored client secrets
                        string secretsPath = Path.Combine(GetCredentialsPath(), "gmail_secrets.json");
                        if (!File.Exists(secretsPath))
                        {
                            LogEvent($"GetGmailTokenAsync: ERROR - Gmail secrets file not found");
                            // With silentOnly a missing secrets file yields null instead of the
                            // FileNotFoundException.
                            if (silentOnly)
                                return null;
                            throw new FileNotFoundException($"Gmail authentication is not configured.\n\nMissing file: {secretsPath}");
                        }

                        using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
                        {
                            var clientSecrets = GoogleClientSecrets.FromStream(stream);
                            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer()
                            {
                                ClientSecrets = clientSecrets.Secrets,
                                Scopes = GmailScopes,
                                DataStore = dataStore
                            });
                            // The credential is rebuilt from the stored token and a flow whose
                            // DataStore is the same folder, so later refreshes are written back
                            // there.
                            credential = new UserCredential(flow, storageKey, existingToken);
                            _gmailCredentialCache[userName.ToLower()] = credential;
                            LogEvent($"GetGmailTokenAsync: Credential restored from file cache");
                        }
                    }
                    else
                    {
                        // No cached credential and no valid token
                        if (silentOnly)
                        {
                            LogEvent($"GetGmailTokenAsync: silentOnly=true and no cached token, returning null (user will need to re-authenticate manually)");
                            return null;
                        }

                        LogEvent($"GetGmailTokenAsync: No cached Gmail credential found - will authenticate");

                        // Perform OAuth flow for new account
                        string secretsPath = Path.Combine(GetCredentialsPath(), "gmail_secrets.json");
                        LogEvent($"GetGmailTokenAsync: Looking for Gmail secrets at: {secretsPath}");

                        if (!File.Exists(secretsPath))
                        {
                            LogEvent($"GetGmailTokenAsync: ERROR - Gmail secrets file not found");
                            throw new FileNotFoundException($"Gmail authentication is not configured.\n\nMissing file: {secretsPath}");
                        }

                        LogEvent($"GetGmailTokenAsync: Gmail secrets file found, proceeding with authentication");

                        using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
                        {
                            var clientSecrets = GoogleClientSecrets.FromStream(stream);

                            LogEvent($"GetGmailTokenAsync: Opening Google OAuth browser window...");

                            try
                            {
                                // Unlike GetGmailOAuthAsync, this sign-in cannot be cancelled and
                                // wraps any failure in a plain Exception that is rethrown.
                                credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                                    clientSecrets.Secrets,
                                    GmailScopes,
                                    storageKey,
                                    CancellationToken.None,
                                    new FileDataStore(credPath, true),
                                    new DefaultBrowserCodeReceiver());

                                LogEvent($"GetGmailTokenAsync: Gmail authentication completed successfully");
                            }
                            catch (Exception authEx)
                            {
                                LogEvent($"GetGmailTokenAsync: Gmail authentication failed or was cancelled: {authEx.Message}");
                                throw new Exception("Google authentication was cancelled or failed", authEx);
                            }

                            _gmailCredentialCache[userName.ToLower()] = credential;
                        }
                    }
                }
                else
                {
                    LogEvent($"GetGmailTokenAsync: Using cached Gmail credential");
                }

                // Extract user info from credential (helps during account switching)
                ExtractGmailUserInfo(credential);

                // Get access token (will refresh automatically if token is expired)
                try
                {
                    // GetAccessTokenForRequestAsync returns the stored access token, or refreshes
                    // it through the flow when the library judges it expired; ExtractGmailUserInfo
                    // ran just before to refresh the display caches from the ID token.
                    string accessToken = await credential.GetAccessTokenForRequestAsync();
                    LogEvent($"GetGmailTokenAsync: Token retrieved successfully");
                    return accessToken;
                }
                catch (Exception refreshEx)
                {
                    LogEvent($"GetGmailTokenAsync: Token refresh failed: {refreshEx.Message}");

                    // If silentOnly and refresh failed, return null so UI knows manual auth needed
                    if (silentOnly)
                    {
                        LogEvent($"GetGmailTokenAsync: silentOnly=true and refresh failed, returning null");
                        // The credential is dropped from memory so the next call rebuilds it from
                        // disk or asks for sign-in instead of reusing the failing one.
                        _gmailCredentialCache.Remove(userName.ToLower());
                        return null;
                    }

                    throw;
                }
            }
            catch (Exception ex)
            {
                LogEvent($"GetGmailTokenAsync: ERROR - {ex.Message}");
                LogEvent($"GetGmailTokenAsync: Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Generate short unique storage path for Gmail account
        /// </summary>
        private static string GetGmailTokenPath(string userName)
        {
            // Layout is base path, then gmail_tokens, then the 16-character hash of the name.
            return Path.Combine(GetBaseDataPath(), "gmail_tokens", GetShortHash(userName));
        }

        #endregion

        #region Contacts Sync Scopes

        /// <summary>
        /// Gmail scopes including Contacts (People API) for contact sync feature
        /// </summary>
        public static string[] GmailContactsScopes = new[] {
            GmailService.Scope.MailGoogleCom,
            "https://www.googleapis.com/auth/contacts.readonly",
            "openid",
            "email",
            "profile"
        };

        #endregion

        #region Yahoo OAuth

        // Yahoo OAuth2 endpoints
        private static string YahooAuthorizationEndpoint = "https://api.login.yahoo.com/oauth2/request_auth";
        /// <summary>
        /// The token endpoint serves both the authorization-code exchange and the refresh grant;
        /// the userinfo endpoint is queried only when the ID token yields no email.
        /// </summary>
        private static string YahooTokenEndpoint = "https://api.login.yahoo.com/oauth2/get_token";
        private static string YahooUserInfoEndpoint = "https://api.login.yahoo.com/openid/v1/userinfo";

        // Yahoo OAuth2 scopes
        private static string[] YahooScopes = new[] {
            "openid",
            "email",
            "profile",
            "mail-w"  // Mail read/write access
        };

        /// <summary>
        /// Yahoo scopes including Contacts for contact sync feature
        /// Note: Yahoo uses 'sdct-r' for read-only access to contacts API
        /// </summary>
        public static string[] YahooContactsScopes = new[] {
            "openid",
            "email",
            "profile",
            "mail-w",  // Mail read/write access
            "sdct-r"   // Contacts read-only access
        };

        // Cache for Yahoo tokens
        private static Dictionary<string, YahooTokenData> _yahooTokenCache = new Dictionary<string, YahooTokenData>();

        /// <summary>
        /// Yahoo OAuth client credentials loaded from the secrets file.
        /// </summary>
        private class YahooSecrets
        {
            /// <summary>
            /// Filled by LoadYahooSecrets, which returns an instance only when both values are
            /// non-empty.
            /// </summary>
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
        }

        /// <summary>
        /// Public wrapper for Yahoo OAuth that returns full result with user info
        /// </summary>
        public static async Task<OAuthResult> GetYahooOAuthAsync(string userNameHint = "")
        {
            // Order: in-memory token for the hint, then the file token, then the browser flow
            // through a local listener. An expired token with a refresh token is renewed; a failed
            // refresh falls through to the next source. Every failure is returned as an
            // OAuthResult instead of thrown.
            try
            {
                // Same key scheme as Gmail: the hint's hash, or 'y' plus a GUID's 32 hex digits
                // cut to 12 characters when the hint is empty.
                string storageKey = string.IsNullOrEmpty(userNameHint) ? string.Format("y{0:N}", Guid.NewGuid()).Substring(0, 12) : GetShortHash(userNameHint);
                LogEvent($"GetYahooOAuthAsync: Starting with userNameHint='{userNameHint}', storageKey='{storageKey}'");

                // First, check if this is a cached account with stored user info
                if (!string.IsNullOrEmpty(userNameHint) &&
                    _yahooTokenCache.TryGetValue(userNameHint.ToLower(), out var cachedTokenData))
                {
                    // IsExpired decides between returning the cached token and trying a refresh; a
                    // null refresh result continues to the file and interactive steps.
                    if (!cachedTokenData.IsExpired)
                    {
                        LogEvent($"GetYahooOAuthAsync: Using cached Yahoo token");
                        return new OAuthResult
                        {
                            AccessToken = cachedTokenData.AccessToken,
                            Email = cachedTokenData.Email,
                            DisplayName = cachedTokenData.DisplayName,
                            PictureUrl = cachedTokenData.PictureUrl,
                            Provider = "yahoo"
                        };
                    }
                    else if (!string.IsNullOrEmpty(cachedTokenData.RefreshToken))
                    {
                        LogEvent($"GetYahooOAuthAsync: Cached token expired, attempting refresh");
                        var refreshedToken = await RefreshYahooTokenAsync(cachedTokenData);
                        if (refreshedToken != null)
                        {
                            // In this branch the refreshed token replaces the memory entry but is
                            // not written to disk.
                            _yahooTokenCache[userNameHint.ToLower()] = refreshedToken;
                            return new OAuthResult
                            {
                                AccessToken = refreshedToken.AccessToken,
                                Email = refreshedToken.Email,
                                DisplayName = refreshedToken.DisplayName,
                                PictureUrl = refreshedToken.PictureUrl,
                                Provider = "yahoo"
                            };
                        }
                    }
                }

                // Check for file-cached token
                string tokenPath = GetYahooTokenPath(storageKey);
                // LoadYahooTokenFromFile returns null for a missing or unreadable file, so both
                // cases continue to the interactive flow; a usable file token is cached in memory
                // under the lowercased storageKey.
                var fileCachedToken = LoadYahooTokenFromFile(tokenPath);
                if (fileCachedToken != null)
                {
                    if (!fileCachedToken.IsExpired)
                    {
                        LogEvent($"GetYahooOAuthAsync: Using file-cached Yahoo token");
                        _yahooTokenCache[storageKey.ToLower()] = fileCachedToken;
                        return new OAuthResult
                        {
                            AccessToken = fileCachedToken.AccessToken,
                            Email = fileCachedToken.Email,
                            DisplayName = fileCachedToken.DisplayName,
                            PictureUrl = fileCachedToken.PictureUrl,
                            Provider = "yahoo"
                        };
                    }
                    else if (!string.IsNullOrEmpty(fileCachedToken.RefreshToken))
                    {
                        LogEvent($"GetYahooOAuthAsync: File-cached token expired, attempting refresh");
                        var refreshedToken = await RefreshYahooTokenAsync(fileCachedToken);
                        if (refreshedToken != null)
                        {
                            _yahooTokenCache[storageKey.ToLower()] = refreshedToken;
                            // A refreshed file token is saved back to the same folder so its new
                            // expiry survives a restart.
                            SaveYahooTokenToFile(tokenPath, refreshedToken);
                            return new OAuthResult
                            {
                                AccessToken = refreshedToken.AccessToken,
                                Email = refreshedToken.Email,
                                DisplayName = refreshedToken.DisplayName,
                                PictureUrl = refreshedToken.PictureUrl,
                                Provider = "yahoo"
                            };
                        }
                    }
                }

                // Perform OAuth flow
                LogEvent($"GetYahooOAuthAsync: No valid cached token, starting interactive auth");

                string secretsPath = Path.Combine(GetCredentialsPath(), "yahoo_secrets.json");

                if (!File.Exists(secretsPath))
                {
                    LogEvent($"GetYahooOAuthAsync: ERROR - Yahoo secrets file not found at {secretsPath}");
                    return new OAuthResult
                    {
                        Error = new FileNotFoundException($"Yahoo authentication is not configured.\n\nMissing file: {secretsPath}\n\nPlease create a Yahoo OAuth app and save the credentials."),
                        Provider = "yahoo"
                    };
                }

                // Load client secrets
                var clientSecrets = LoadYahooSecrets(secretsPath);
                // LoadYahooSecrets returns null when either client field is missing or the JSON
                // cannot be parsed.
                if (clientSecrets == null)
                {
                    return new OAuthResult
                    {
                        Error = new InvalidOperationException("Failed to load Yahoo secrets"),
                        Provider = "yahoo"
                    };
                }

                // Perform interactive OAuth
                var tokenData = await PerformYahooOAuthFlowAsync(clientSecrets.ClientId, clientSecrets.ClientSecret, userNameHint);

                // PerformYahooOAuthFlowAsync returns null for every failure (browser launch,
                // timeout, denial, missing code, state mismatch, exchange error), all reported
                // here as cancelled or failed.
                if (tokenData == null)
                {
                    return new OAuthResult
                    {
                        Error = new OperationCanceledException("Yahoo authentication was cancelled or failed"),
                        Provider = "yahoo"
                    };
                }

                // Cache the token
                string cacheKey = !string.IsNullOrEmpty(tokenData.Email) ? tokenData.Email.ToLower() : storageKey.ToLower();
                // The new token is cached under the lowercased email when one was obtained, else
                // under the storage key, and saved to the folder for the email (or storageKey),
                // which is where GetYahooTokenAsync and ValidateYahooTokenAsync look for that
                // email.
                _yahooTokenCache[cacheKey] = tokenData;
                SaveYahooTokenToFile(GetYahooTokenPath(tokenData.Email ?? storageKey), tokenData);

                LogEvent($"GetYahooOAuthAsync: SUCCESS - Authenticated as {tokenData.Email}");

                return new OAuthResult
                {
                    AccessToken = tokenData.AccessToken,
                    Email = tokenData.Email,
                    DisplayName = tokenData.DisplayName,
                    PictureUrl = tokenData.PictureUrl,
                    Provider = "yahoo"
                };
            }
            catch (Exception ex)
            {
                LogEvent($"GetYahooOAuthAsync: ERROR - {ex.Message}");
                return new OAuthResult
                {
                    Error = ex,
                    Provider = "yahoo"
                };
            }
        }

        /// <summary>
        /// Gets an OAuth token for Yahoo with persistent caching and automatic refresh.
        /// </summary>
        public static async Task<string> GetYahooTokenAsync(string userName, bool silentOnly = false)
        {
            // Same three-step order as GetYahooOAuthAsync but keyed directly by userName: the
            // memory key is the lowercased name and the folder is the hash of the name as given. A
            // refreshed token is saved in both places, and only the final interactive step goes
            // through GetYahooOAuthAsync; other exceptions are rethrown.
            try
            {
                LogEvent($"GetYahooTokenAsync: Starting for {userName}, silentOnly={silentOnly}");

                // Check memory cache first
                if (_yahooTokenCache.TryGetValue(userName.ToLower(), out var cachedToken))
                {
                    if (!cachedToken.IsExpired)
                    {
                        LogEvent($"GetYahooTokenAsync: Using cached token");
                        return cachedToken.AccessToken;
                    }
                    else if (!string.IsNullOrEmpty(cachedToken.RefreshToken))
                    {
                        LogEvent($"GetYahooTokenAsync: Token expired, refreshing");
                        var refreshedToken = await RefreshYahooTokenAsync(cachedToken);
                        if (refreshedToken != null)
                        {
                            _yahooTokenCache[userName.ToLower()] = refreshedToken;
                            SaveYahooTokenToFile(GetYahooTokenPath(userName), refreshedToken);
                            return refreshedToken.AccessToken;
                        }
                    }
                }

                // Check file cache
                string filePath = GetYahooTokenPath(userName);
                var fileToken = LoadYahooTokenFromFile(filePath);
                if (fileToken != null)
                {
                    if (!fileToken.IsExpired)
                    {
                        _yahooTokenCache[userName.ToLower()] = fileToken;
                        return fileToken.AccessToken;
                    }
                    else if (!string.IsNullOrEmpty(fileToken.RefreshToken))
                    {
                        var refreshedToken = await RefreshYahooTokenAsync(fileToken);
                        if (refreshedToken != null)
                        {
                            _yahooTokenCache[userName.ToLower()] = refreshedToken;
                            SaveYahooTokenToFile(filePath, refreshedToken);
                            return refreshedToken.AccessToken;
                        }
                    }
                }

                // No valid cached token
                if (silentOnly)
                {
                    LogEvent($"GetYahooTokenAsync: silentOnly=true and no valid cached token");
                    return null;
                }

                // Perform interactive OAuth
                var result = await GetYahooOAuthAsync(userName);
                // Success is read from the OAuthResult, so a failed interactive sign-in yields
                // null rather than an exception.
                return result.Success ? result.AccessToken : null;
            }
            catch (Exception ex)
            {
                LogEvent($"GetYahooTokenAsync: ERROR - {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Validates a cached Yahoo token.
        /// </summary>
        public static async Task<OAuthResult> ValidateYahooTokenAsync(string email)
        {
            // Loads or refreshes the token from memory or disk, then proves it with an IMAP login
            // to Yahoo; returns an OAuthResult in every case, with Error set when the token is
            // missing, unrefreshable or rejected.
            try
            {
                LogEvent($"ValidateYahooTokenAsync: Checking cached token for {email}");

                if (string.IsNullOrEmpty(email))
                {
                    return new OAuthResult { Error = new Exception("Email is required for validation") };
                }

                // Try memory cache first
                if (_yahooTokenCache.TryGetValue(email.ToLower(), out var cachedToken))
                {
                    // A still-valid memory token is used as is; an expired one with a refresh
                    // token is refreshed and stored only in memory; an expired one without a
                    // refresh token is an error.
                    if (!cachedToken.IsExpired)
                    {
                        LogEvent($"ValidateYahooTokenAsync: Using valid cached token");
                    }
                    else if (!string.IsNullOrEmpty(cachedToken.RefreshToken))
                    {
                        LogEvent($"ValidateYahooTokenAsync: Refreshing expired token");
                        cachedToken = await RefreshYahooTokenAsync(cachedToken);
                        if (cachedToken == null)
                        {
                            return new OAuthResult { Error = new Exception("Token refresh failed") };
                        }
                        _yahooTokenCache[email.ToLower()] = cachedToken;
                    }
                    else
                    {
                        return new OAuthResult { Error = new Exception("Token expired and no refresh token") };
                    }
                }
                else
                {
                    // Try file cache
                    string tokenPath = GetYahooTokenPath(email);
                    cachedToken = LoadYahooTokenFromFile(tokenPath);

                    if (cachedToken == null)
                    {
                        return new OAuthResult { Error = new Exception("No cached token found") };
                    }

                    // In the file branch a refreshed token is written back to its folder, and the
                    // token is cached in memory under the lowercased email in both cases.
                    if (cachedToken.IsExpired && !string.IsNullOrEmpty(cachedToken.RefreshToken))
                    {
                        cachedToken = await RefreshYahooTokenAsync(cachedToken);
                        if (cachedToken == null)
                        {
                            return new OAuthResult { Error = new Exception("Token refresh failed") };
                        }
                        SaveYahooTokenToFile(tokenPath, cachedToken);
                    }
                    else if (cachedToken.IsExpired)
                    {
                        return new OAuthResult { Error = new Exception("Token expired and no refresh token") };
                    }

                    _yahooTokenCache[email.ToLower()] = cachedToken;
                }

                // CRITICAL: Test actual IMAP connection to verify Yahoo hasn't disabled access
                // This catches "IMAP access disabled" errors that don't appear during token validation
                LogEvent($"ValidateYahooTokenAsync: Testing IMAP connectivity for {email}...");
                using (var client = new MailKit.Net.Imap.ImapClient())
                {
                    try
                    {
                        // Same IMAP check as for Gmail: TLS on port 993, XOAUTH2 with the email as
                        // user name, then listing the first personal namespace.
                        await client.ConnectAsync("imap.mail.yahoo.com", 993, SecureSocketOptions.SslOnConnect);
                        var oauth2 = new MailKit.Security.SaslMechanismOAuth2(email, cachedToken.AccessToken);
                        await client.AuthenticateAsync(oauth2);
                        await client.GetFoldersAsync(client.PersonalNamespaces[0]);
                        await client.DisconnectAsync(true);
                        LogEvent($"ValidateYahooTokenAsync: IMAP connection test PASSED");
                    }
                    catch (Exception imapEx)
                    {
                        LogEvent($"ValidateYahooTokenAsync: IMAP connection test FAILED - {imapEx.Message}");
                        // Return token info but indicate IMAP failure in error
                        // This allows the login to proceed but warns user that email won't work
                        return new OAuthResult
                        {
                            AccessToken = cachedToken.AccessToken,
                            Email = email,
                            Provider = "Yahoo",
                            Error = new Exception($"IMAP connection failed: {imapEx.Message}")
                        };
                    }
                }

                // Email falls back to the requested address when the stored token has none.
                return new OAuthResult
                {
                    AccessToken = cachedToken.AccessToken,
                    Email = cachedToken.Email ?? email,
                    DisplayName = cachedToken.DisplayName,
                    PictureUrl = cachedToken.PictureUrl,
                    Provider = "Yahoo"
                };
            }
            catch (Exception ex)
            {
                LogEvent($"ValidateYahooTokenAsync: Error - {ex.Message}");
                return new OAuthResult { Error = ex };
            }
        }

        #region Yahoo OAuth Helper Methods

        /// <summary>
        /// Performs the Yahoo OAuth flow using a local HTTP listener and browser.
        /// </summary>
        private static async Task<YahooTokenData> PerformYahooOAuthFlowAsync(string clientId, string clientSecret, string loginHint)
        {
            // Find available port for local callback
            int port = FindAvailablePort(8080, 8099);
            // The redirect URI must match exactly in the later code exchange, so this same string
            // is passed to ExchangeYahooCodeForTokenAsync.
            string redirectUri = $"http://localhost:{port}/";

            // Generate state for CSRF protection
            string state = Guid.NewGuid().ToString("N");

            // The random state of 32 hex digits is sent in the authorization URL and compared with
            // the value returned in the callback.
            LogEvent($"PerformYahooOAuthFlowAsync: Using redirect URI {redirectUri}");

            // Build authorization URL
            string authUrl = $"{YahooAuthorizationEndpoint}?" +
                $"client_id={Uri.EscapeDataString(clientId)}" +
                $"&redirect_uri={Uri.EscapeDataString(redirectUri)}" +
                $"&response_type=code" +
                $"&scope={Uri.EscapeDataString(string.Join(" ", YahooScopes))}" +
                $"&state={state}";

            // The login hint is appended only when present; each value is percent-encoded and the
            // scopes are joined by spaces as OAuth 2.0 expects.
            if (!string.IsNullOrEmpty(loginHint))
            {
                authUrl += $"&login_hint={Uri.EscapeDataString(loginHint)}";
            }

            // Start local HTTP listener for callback
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end with '/', which redirectUri does; the listener
                // starts before the browser opens so the callback cannot arrive with nobody
                // listening.
                listener.Prefixes.Add(redirectUri);
                listener.Start();

                LogEvent($"PerformYahooOAuthFlowAsync: HTTP listener started");

                // Open browser for authentication
                LogEvent($"PerformYahooOAuthFlowAsync: Opening browser for Yahoo authentication...");

                try
                {
                    // UseShellExecute true makes the operating system open the URL in the default
                    // browser.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = authUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    LogEvent($"PerformYahooOAuthFlowAsync: Failed to open browser: {ex.Message}");
                    listener.Stop();
                    return null;
                }

                // Wait for callback (with timeout)
                LogEvent($"PerformYahooOAuthFlowAsync: Waiting for callback...");

                HttpListenerContext context;
                try
                {
                    // Set timeout for waiting
                    var timeoutTask = Task.Delay(TimeSpan.FromMinutes(5));
                    var listenerTask = listener.GetContextAsync();

                    // Whichever finishes first wins: the first request reaching the listener or a
                    // five-minute delay; on timeout the listener is stopped and null returned.
                    var completedTask = await Task.WhenAny(listenerTask, timeoutTask);

                    if (completedTask == timeoutTask)
                    {
                        LogEvent($"PerformYahooOAuthFlowAsync: Timeout waiting for callback");
                        listener.Stop();
                        return null;
                    }

                    // Awaiting the already-completed task yields the context or rethrows its
                    // exception into the catch below.
                    context = await listenerTask;
                }
                catch (Exception ex)
                {
                    LogEvent($"PerformYahooOAuthFlowAsync: Error receiving callback: {ex.Message}");
                    listener.Stop();
                    return null;
                }

                // Parse response
                string code = context.Request.QueryString["code"];
                string returnedState = context.Request.QueryString["state"];
                string error = context.Request.QueryString["error"];

                // Send response to browser
                string responseHtml = "<html><body style='font-family:sans-serif;text-align:center;padding:40px;background:#fff'>" +
                    "<div style='margin-bottom:24px'><img src='https://mitaren.example/images/logo.png' alt='Mitaren' style='height:40px;filter:invert(1)' /></div>" +
                    "<h2 style='color:#34a853'>Authentication Complete</h2>" +
                    "<p style='color:#666'>You can close this window and return to Mitaren.</p>" +
                    "<script>window.close();</script></body></html>";

                // Only the first request is handled, and the browser gets the same completion page
                // whether the callback carried a code, an error or a wrong state; the checks below
                // run after the response is closed and the listener stopped.
                byte[] buffer = Encoding.UTF8.GetBytes(responseHtml);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = buffer.Length;
                await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                context.Response.Close();

                listener.Stop();

                // Check for errors
                if (!string.IsNullOrEmpty(error))
                {
                    LogEvent($"PerformYahooOAuthFlowAsync: Authorization error: {error}");
                    return null;
                }

                if (string.IsNullOrEmpty(code))
                {
                    LogEvent($"PerformYahooOAuthFlowAsync: No authorization code received");
                    return null;
                }

                // The state is compared ordinally, and a mismatch rejects the callback before any
                // code exchange.
                if (returnedState != state)
                {
                    LogEvent($"PerformYahooOAuthFlowAsync: State mismatch - possible CSRF attack");
                    return null;
                }

                // Exchange code for tokens
                LogEvent($"PerformYahooOAuthFlowAsync: Exchanging code for token...");
                return await ExchangeYahooCodeForTokenAsync(code, clientId, clientSecret, redirectUri);
            }
        }

        /// <summary>
        /// Exchanges the authorization code for access and refresh tokens.
        /// </summary>
        private static async Task<YahooTokenData> ExchangeYahooCodeForTokenAsync(string code, string clientId, string clientSecret, string redirectUri)
        {
            // Any failure, whether an HTTP error status, malformed JSON or a network exception, is
            // logged and yields null.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Yahoo uses Basic auth for token exchange
                    string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{clientId}:{clientSecret}"));
                    // Client credentials travel in an HTTP Basic header built from the Base64 of
                    // the ASCII text clientId:clientSecret; the form body carries only grant type,
                    // code and redirect URI.
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("grant_type", "authorization_code"),
                        new KeyValuePair<string, string>("code", code),
                        new KeyValuePair<string, string>("redirect_uri", redirectUri)
                    });

                    var response = await httpClient.PostAsync(YahooTokenEndpoint, content);
                    var responseText = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        LogEvent($"ExchangeYahooCodeForTokenAsync: Token request failed: {response.StatusCode} - {responseText}");
                        return null;
                    }

                    var tokenResponse = JObject.Parse(responseText);

                    // expires_in is read as seconds and defaults to 3600 when absent; for example
                    // expires_in 3600 gives ExpiresAt one hour after the current UTC time.
                    var tokenData = new YahooTokenData
                    {
                        AccessToken = tokenResponse["access_token"]?.ToString(),
                        RefreshToken = tokenResponse["refresh_token"]?.ToString(),
                        IdToken = tokenResponse["id_token"]?.ToString(),
                        ExpiresAt = DateTime.UtcNow.AddSeconds(tokenResponse["expires_in"]?.ToObject<int>() ?? 3600)
                    };

                    // Extract user info from ID token if available
                    if (!string.IsNullOrEmpty(tokenData.IdToken))
                    {
                        ExtractYahooUserInfoFromIdToken(tokenData.IdToken, tokenData);
                    }

                    // Fetch additional user info if needed
                    if (string.IsNullOrEmpty(tokenData.Email))
                    {
                        // The same HttpClient is reused; FetchYahooUserInfoAsync replaces its
                        // Basic header with a Bearer header for the userinfo request.
                        await FetchYahooUserInfoAsync(httpClient, tokenData.AccessToken, tokenData);
                    }

                    LogEvent($"ExchangeYahooCodeForTokenAsync: Token obtained for {tokenData.Email}");
                    return tokenData;
                }
            }
            catch (Exception ex)
            {
                LogEvent($"ExchangeYahooCodeForTokenAsync: Error - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Refreshes an expired Yahoo token.
        /// </summary>
        private static async Task<YahooTokenData> RefreshYahooTokenAsync(YahooTokenData existingToken)
        {
            // Reads the Yahoo secrets file on each call; a missing or incomplete file makes
            // LoadYahooSecrets return null, so the refresh is reported as failed.
            try
            {
                string secretsPath = Path.Combine(GetCredentialsPath(), "yahoo_secrets.json");
                var clientSecrets = LoadYahooSecrets(secretsPath);

                if (clientSecrets == null)
                {
                    LogEvent($"RefreshYahooTokenAsync: Failed to load Yahoo secrets");
                    return null;
                }

                using (var httpClient = new HttpClient())
                {
                    string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{clientSecrets.ClientId}:{clientSecrets.ClientSecret}"));
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("grant_type", "refresh_token"),
                        new KeyValuePair<string, string>("refresh_token", existingToken.RefreshToken)
                    });

                    var response = await httpClient.PostAsync(YahooTokenEndpoint, content);
                    var responseText = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        LogEvent($"RefreshYahooTokenAsync: Refresh failed: {response.StatusCode} - {responseText}");
                        return null;
                    }

                    var tokenResponse = JObject.Parse(responseText);

                    // Values the refresh response omits are carried over: the old refresh token
                    // and ID token stay when absent, and email, name and picture are always copied
                    // from the existing token. The expiry is recomputed from expires_in with the
                    // same 3600-second default.
                    var newTokenData = new YahooTokenData
                    {
                        AccessToken = tokenResponse["access_token"]?.ToString(),
                        RefreshToken = tokenResponse["refresh_token"]?.ToString() ?? existingToken.RefreshToken,
                        IdToken = tokenResponse["id_token"]?.ToString() ?? existingToken.IdToken,
                        ExpiresAt = DateTime.UtcNow.AddSeconds(tokenResponse["expires_in"]?.ToObject<int>() ?? 3600),
                        Email = existingToken.Email,
                        DisplayName = existingToken.DisplayName,
                        PictureUrl = existingToken.PictureUrl
                    };

                    return newTokenData;
                }
            }
            catch (Exception ex)
            {
                LogEvent($"RefreshYahooTokenAsync: Error - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Extracts user info from Yahoo's ID token (JWT).
        /// </summary>
        private static void ExtractYahooUserInfoFromIdToken(string idToken, YahooTokenData tokenData)
        {
            // Uses the same payload decoding as the Gmail and Outlook helpers but assigns claims
            // directly, so a missing claim sets the field to null, unlike FetchYahooUserInfoAsync.
            try
            {
                var tokenParts = idToken.Split('.');
                if (tokenParts.Length > 1)
                {
                    string base64 = tokenParts[1];
                    int modulo = base64.Length % 4;
                    if (modulo != 0)
                        base64 += new string('=', 4 - modulo);

                    string json = Encoding.UTF8.GetString(Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/')));
                    dynamic claims = JObject.Parse(json);

                    tokenData.Email = claims["email"]?.ToString();
                    tokenData.DisplayName = claims["name"]?.ToString();
                    tokenData.PictureUrl = claims["picture"]?.ToString();

                    LogEvent($"ExtractYahooUserInfoFromIdToken: Extracted email={tokenData.Email}, name={tokenData.DisplayName}");
                }
            }
            catch (Exception ex)
            {
                LogEvent($"ExtractYahooUserInfoFromIdToken: Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Fetches user info from Yahoo's userinfo endpoint.
        /// </summary>
        private static async Task FetchYahooUserInfoAsync(HttpClient httpClient, string accessToken, YahooTokenData tokenData)
        {
            // Each field keeps its previous value when the response lacks it, and a non-success
            // status leaves tokenData untouched.
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                var response = await httpClient.GetAsync(YahooUserInfoEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    dynamic userInfo = JObject.Parse(json);

                    tokenData.Email = userInfo["email"]?.ToString() ?? tokenData.Email;
                    tokenData.DisplayName = userInfo["name"]?.ToString() ?? tokenData.DisplayName;
                    tokenData.PictureUrl = userInfo["picture"]?.ToString() ?? tokenData.PictureUrl;

                    LogEvent($"FetchYahooUserInfoAsync: Fetched email={tokenData.Email}");
                }
            }
            catch (Exception ex)
            {
                LogEvent($"FetchYahooUserInfoAsync: Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Gets the storage path for Yahoo token.
        /// </summary>
        private static string GetYahooTokenPath(string userName)
        {
            // Layout is base path, then yahoo_tokens, then the 16-character hash of the name.
            return Path.Combine(GetBaseDataPath(), "yahoo_tokens", GetShortHash(userName));
        }

        /// <summary>
        /// Loads Yahoo token from file.
        /// </summary>
        private static YahooTokenData LoadYahooTokenFromFile(string tokenPath)
        {
            try
            {
                // A missing file returns null silently, while an unreadable file or invalid JSON
                // returns null with a log line.
                string tokenFile = Path.Combine(tokenPath, "yahoo_token.json");
                if (!File.Exists(tokenFile))
                    return null;

                var json = File.ReadAllText(tokenFile);
                return JsonConvert.DeserializeObject<YahooTokenData>(json);
            }
            catch (Exception ex)
            {
                LogEvent($"LoadYahooTokenFromFile: Error - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Saves Yahoo token to file.
        /// </summary>
        private static void SaveYahooTokenToFile(string tokenPath, YahooTokenData tokenData)
        {
            try
            {
                // The folder is created first and the whole token, refresh token included, is
                // written as indented JSON over any previous file; errors are logged and not
                // rethrown, so callers cannot tell whether the save succeeded.
                Directory.CreateDirectory(tokenPath);
                string tokenFile = Path.Combine(tokenPath, "yahoo_token.json");
                var json = JsonConvert.SerializeObject(tokenData, Formatting.Indented);
                File.WriteAllText(tokenFile, json);
                LogEvent($"SaveYahooTokenToFile: Saved token to {tokenFile}");
            }
            catch (Exception ex)
            {
                LogEvent($"SaveYahooTokenToFile: Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Loads Yahoo OAuth secrets from file.
        /// </summary>
        private static YahooSecrets LoadYahooSecrets(string secretsPath)
        {
            try
            {
                var json = File.ReadAllText(secretsPath);
                var data = JObject.Parse(json);

                // Accepts three layouts: top-level client_id and client_secret, or the same fields
                // nested under installed or web; for each value the first layout that has it wins,
                // so the two values may come from different sections.
                var clientId = data["client_id"]?.ToString() ??
                              data["installed"]?["client_id"]?.ToString() ??
                              data["web"]?["client_id"]?.ToString();

                var clientSecret = data["client_secret"]?.ToString() ??
                                  data["installed"]?["client_secret"]?.ToString() ??
                                  data["web"]?["client_secret"]?.ToString();

                if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
                {
                    LogEvent($"LoadYahooSecrets: Missing client_id or client_secret");
                    return null;
                }

                return new YahooSecrets
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret
                };
            }
            catch (Exception ex)
            {
                LogEvent($"LoadYahooSecrets: Error - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Finds an available port in the specified range.
        /// </summary>
        private static int FindAvailablePort(int startPort, int endPort)
        {
            // For the 8080 to 8099 range passed by PerformYahooOAuthFlowAsync that is 20 ports;
            // binding a TcpListener on loopback and stopping it immediately shows a port was free
            // at that moment. If every bind fails, startPort is returned anyway.
            for (int port = startPort; port <= endPort; port++)
            {
                try
                {
                    var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch
                {
                    continue;
                }
            }
            return startPort; // Fallback
        }

        #endregion

        #endregion

        #region User Info Lookup (for avatar display)

        /// <summary>
        /// Cache for user display names and pictures from OAuth providers
        /// Only populated from OAuth accounts, NOT email prefix
        /// </summary>
        private static Dictionary<string, string> _userDisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// Both maps are keyed by lowercased email and written only by ExtractOutlookUserInfo and
        /// ExtractGmailUserInfo, so Yahoo sign-ins add no entries.
        /// </summary>
        private static Dictionary<string, string> _userPictureUrls = new Dictionary<string, string>();

        /// <summary>
        /// Gets OAuth display name for a user, or the user name itself if no OAuth info is available.
        /// Returns an empty string for an empty user name.
        /// </summary>
        public static string GetUserDisplayName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return string.Empty;

            // The lookup lowercases the name to match the cache keys; without an entry the name is
            // returned in its original casing.
            string lowerName = userName.ToLower();
            if (_userDisplayNames.TryGetValue(lowerName, out var displayName))
                return displayName;

            return userName; // Return email as fallback for display
        }

        /// <summary>
        /// Gets OAuth picture URL for a user, or null if not available
        /// </summary>
        public static string GetUserPictureUrl(string userName)
        {
            // Null for empty input or when no picture URL was cached for the lowercased name.
            if (string.IsNullOrEmpty(userName))
                return null;

            string lowerName = userName.ToLower();
            if (_userPictureUrls.TryGetValue(lowerName, out var pictureUrl))
                return pictureUrl;

            return null;
        }

        /// <summary>
        /// Fetches Outlook/Microsoft profile photo from Graph API using a silent token.
        /// Returns photo bytes or null if unavailable.
        /// Uses cached silent token only — does NOT trigger interactive OAuth.
        /// </summary>
        public static async Task<byte[]> FetchMicrosoftProfilePhotoAsync(string email)
        {
            // silentOnly makes GetOutlookTokenAsync return null instead of opening a dialog;
            // exceptions it rethrows and any non-success HTTP status all end in null here.
            try
            {
                LogEvent($"FetchMicrosoftProfilePhoto: Fetching photo for {email}");

                // Get a silent token with Graph scopes (no user prompt)
                string token = await GetOutlookTokenAsync(email, silentOnly: true, useGraphScopes: true);
                if (string.IsNullOrEmpty(token))
                {
                    LogEvent($"FetchMicrosoftProfilePhoto: Could not acquire Graph token silently");
                    return null;
                }

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    // The Graph photo value endpoint returns the signed-in user's raw image bytes;
                    // a non-success status, such as when no photo exists, is only logged.
                    var response = await httpClient.GetAsync("https://graph.microsoft.com/v1.0/me/photo/$value");

                    if (response.IsSuccessStatusCode)
                    {
                        var bytes = await response.Content.ReadAsByteArrayAsync();
                        LogEvent($"FetchMicrosoftProfilePhoto: Got photo ({bytes.Length} bytes)");
                        return bytes;
                    }
                    else
                    {
                        LogEvent($"FetchMicrosoftProfilePhoto: Graph API returned {response.StatusCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent($"FetchMicrosoftProfilePhoto: Error - {ex.Message}");
            }
            return null;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Clear OAuth credential caches for a given email or all caches
        /// </summary>
        public static void ClearOAuthCache(string email = null)
        {
            // With no email every in-memory token and profile cache is emptied; the email
            // mappings, _mostRecentAuthenticatedEmail and the token files on disk are left as they
            // are.
            if (string.IsNullOrEmpty(email))
            {
                // Clear all caches
                LogEvent($"ClearOAuthCache: Clearing all OAuth credential caches");
                _gmailCredentialCache.Clear();
                _outlookAppInstances.Clear();
                _yahooTokenCache.Clear();
                _userDisplayNames.Clear();
                _userPictureUrls.Clear();
            }
            else
            {
                // Clear specific email caches
                LogEvent($"ClearOAuthCache: Clearing OAuth cache for {email}");
                // Removal uses the lowercased address, so only entries keyed by an email go;
                // entries under other keys, such as a Gmail storage hash or an Outlook cacheKey
                // alias, remain.
                string lowerEmail = email.ToLower();
                _gmailCredentialCache.Remove(lowerEmail);
                _outlookAppInstances.Remove(lowerEmail);
                _yahooTokenCache.Remove(lowerEmail);
                _userDisplayNames.Remove(lowerEmail);
                _userPictureUrls.Remove(lowerEmail);
                _gmailCredentialCache.Remove("temp_gmail_user");
            }
        }

        /// <summary>
        /// Delete OAuth token files (used when re-authenticating with a different account)
        /// </summary>
        public static void DeleteOAuthTokenFiles(string email)
        {
            // Deletes the Gmail, Outlook and Yahoo folders derived from the hash of the email as
            // given. All three steps share one try, so an exception on one folder skips the
            // remaining ones and is only logged.
            try
            {
                LogEvent($"DeleteOAuthTokenFiles: Deleting token files for {email}");

                // Delete Gmail token files
                string gmailPath = GetGmailTokenPath(email);
                if (Directory.Exists(gmailPath))
                {
                    Directory.Delete(gmailPath, true);
                    LogEvent($"DeleteOAuthTokenFiles: Deleted Gmail tokens at {gmailPath}");
                }

                // Delete Outlook token files
                string outlookPath = GetOutlookTokenPath(email);
                if (Directory.Exists(outlookPath))
                {
                    Directory.Delete(outlookPath, true);
                    LogEvent($"DeleteOAuthTokenFiles: Deleted Outlook tokens at {outlookPath}");
                }

                // Delete Yahoo token files
                string yahooPath = GetYahooTokenPath(email);
                if (Directory.Exists(yahooPath))
                {
                    Directory.Delete(yahooPath, true);
                    LogEvent($"DeleteOAuthTokenFiles: Deleted Yahoo tokens at {yahooPath}");
                }
            }
            catch (Exception ex)
            {
                LogEvent($"DeleteOAuthTokenFiles: Error deleting token files for {email}: {ex.Message}");
            }
        }

        #endregion
    }
}
