/*
 * Partial EmailTransportModel method that opens an IMAP connection and authenticates it for the
 * account's server, returning the ready client or null. The flow has three stages, each with its
 * own error handling: TLS connect on port 993, a provider-specific login chosen by ServerDomain,
 * and a folder listing that checks IMAP access really works. Every failure path stores a readable
 * message in EmailMasterPage.LastOAuthError and returns null rather than throwing, so callers test
 * the result for null and then read that shared static. A successful OAuth login writes the token
 * back into the account and its saved credentials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using TelmeTo;
using System.Xml.Serialization;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Interop;

using EllaFen;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EmailLibrary
{
    public partial class EmailTransportModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Delegate type for transport-level messages; it takes a single string and returns
        /// nothing.
        /// </summary>
        public delegate void TransportEvent(string strEvent);

        /// <summary>
        /// Delegate type for log lines; same string-only shape as TransportEvent.
        /// </summary>
        public delegate void LogEvent(string strEvent);

        /// <summary>
        /// Delegate type for package updates, passing the folder view model, a message string and
        /// the affected package list item together.
        /// </summary>
        public delegate void PackageUpdateEvent(EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem);

        /// <summary>
        /// Returns an authenticated ImapClient with CanQuickResync, CanCondStore and CanIdle set
        /// from its capabilities, or null once LastOAuthError explains why. It may call itself once
        /// for Outlook after asking the user for an alternate Microsoft account email.
        /// </summary>
        private async Task<ImapClient> TestOauthImapClient(AccountViewModel account)
        {
            try
            {
                // Both shared error fields are cleared first, so a null return always comes with a
                // message from this run and never a stale one from an earlier test.
                EmailMasterPage.LastOAuthError = null;
                EmailMasterPage.IsLastOAuthErrorImapRelated = false; // Reset IMAP flag
                // The protocol logger writes the IMAP exchange to the log file and forwards it to
                // EmailMasterPage.LogEvent.
                ImapClient _oauthImapClient = new ImapClient(new EmailProtocolLogger(GetLogFile(), EmailMasterPage.LogEvent));
                // The Disconnected handler is attached before connecting, so it also sees drops
                // during authentication and folder checks.
                _oauthImapClient.Disconnected += this.Client_Disconnected;
                string folderPath = FolderPath;

                try
                {
                    FireLogEvent($"Connecting to :{ServerDomain}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Connecting to {ServerDomain}:993...");
                    // SslOnConnect on port 993 starts TLS before any IMAP traffic (implicit TLS,
                    // not STARTTLS), so a server that only speaks plain IMAP on this port fails
                    // here.
                    await _oauthImapClient.ConnectAsync(ServerDomain, 993, SecureSocketOptions.SslOnConnect);
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Connected successfully to {ServerDomain}");
                }
                catch (ImapCommandException ex)
                {
                    // Connect failures are sorted by exception type only to give a different
                    // prefix in LastOAuthError; all three handlers log, append any inner message
                    // after a blank line and return null.
                    FireLogEvent($"Error trying to connect: {ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP command error connecting to {ServerDomain}: {ex.Message}");
                    EmailMasterPage.LastOAuthError = $"IMAP Command Error: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    // Nothing after a failed connect runs, so the credential and capability fields
                    // stay unchanged.
                    return null;
                }
                catch (ImapProtocolException ex)
                {
                    FireLogEvent($"Protocol error while trying to connect:{ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP protocol error connecting to {ServerDomain}: {ex.Message}");
                    EmailMasterPage.LastOAuthError = $"IMAP Protocol Error: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    FireLogEvent($"General exception while trying to connect:{ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: General exception connecting to {ServerDomain}: {ex.Message}");
                    EmailMasterPage.LastOAuthError = $"Connection Error: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }

                try
                {
                    // ServerDomain is compared exactly, case-sensitive, so a host stored in
                    // another case or with a suffix falls to the default branch and uses password
                    // login.
                    switch (ServerDomain)
                    {
                        case "imap.gmail.com":
                        {
                            FireLogEvent("Getting OAuth token from Google cache...");
                            // For Gmail the token is passed to SaslMechanismOAuth2 as returned; an
                            // empty token reaches AuthenticateAsync and fails there as an
                            // AuthenticationException.
                            Token = await GmailToken.GetAccessTokenAsync(UserName);
                            FireLogEvent($"OAuth token retrieved: {(!string.IsNullOrEmpty(Token) ? "SUCCESS" : "FAILED")}");
                            SaslMechanismOAuth2 saslMechanism = new SaslMechanismOAuth2(UserName, Token);
                            await _oauthImapClient.AuthenticateAsync(saslMechanism);
                            // The account fields and the saved credentials are updated only after
                            // AuthenticateAsync returns, so a rejected token is not stored by this
                            // branch.
                            account.Email = UserName;
                            account.Token = Token;
                            account.Credentials.UserName = UserName;
                            account.Credentials.Token = Token;
                            account.Credentials.Save();
                            break;
                        }
                        case "imap.mail.yahoo.com":
                        {
                            FireLogEvent("Getting OAuth token from Yahoo cache...");
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Getting Yahoo OAuth token for {UserName}...");
                            // For Yahoo, unlike Gmail, an empty token stops the test before any
                            // SASL exchange is attempted.
                            Token = await MitarenOAuthHelper.GetYahooTokenAsync(UserName);
                            FireLogEvent($"OAuth token retrieved: {(!string.IsNullOrEmpty(Token) ? "SUCCESS" : "FAILED")}");
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Yahoo token result: {(!string.IsNullOrEmpty(Token) ? "SUCCESS" : "FAILED")}");
                            // Returning here skips the AuthenticationException handler, so the
                            // Outlook alternate-email prompt and the token save there never run
                            // for Yahoo.
                            if (string.IsNullOrEmpty(Token))
                            {
                                EmailMasterPage.LastOAuthError = "Failed to obtain Yahoo OAuth token. Please try authenticating again.";
                                return null;
                            }
                            SaslMechanismOAuth2 saslMechanism = new SaslMechanismOAuth2(UserName, Token);
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Authenticating with Yahoo IMAP using OAuth2...");
                            await _oauthImapClient.AuthenticateAsync(saslMechanism);
                            EmailMasterPage.LogEvent($"TestOauthImapClient: ✓ Yahoo IMAP authentication successful");
                            account.Email = UserName;
                            account.Token = Token;
                            account.Credentials.UserName = UserName;
                            account.Credentials.Token = Token;
                            account.Credentials.Save();
                            break;
                        }
                        case "outlook.office365.com":
                        {
                            FireLogEvent("Getting OAuth token from MSAL cache...");
                            string tokenEmail = UserName;
                            // An account with no stored token counts as new, and a new account
                            // forces the interactive sign-in instead of relying on the token
                            // cache.
                            bool isNewAccount = string.IsNullOrEmpty(account.Credentials.Token);
                            if (!string.IsNullOrEmpty(account.Credentials.MicrosoftAccountEmail))
                            {
                                tokenEmail = account.Credentials.MicrosoftAccountEmail;
                                EmailMasterPage.LogEvent($"TestOauthImapClient: Trying alternate Microsoft account email {tokenEmail} for {UserName}");
                            }
                            else
                            {
                                EmailMasterPage.LogEvent($"TestOauthImapClient: Getting Outlook OAuth token for {tokenEmail}... (isNewAccount={isNewAccount})");
                            }
                            // The token is requested for MicrosoftAccountEmail when one is stored,
                            // otherwise for UserName; silentOnly false lets the token call fall
                            // back to interactive sign-in.
                            Token = await OutlookToken.GetAccessTokenAsync(tokenEmail, null, silentOnly: false, forceInteractive: isNewAccount);
                            FireLogEvent($"OAuth token retrieved: {(!string.IsNullOrEmpty(Token) ? "SUCCESS" : "FAILED")}");
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Outlook token result: {(!string.IsNullOrEmpty(Token) ? "SUCCESS" : "FAILED - Token is null/empty")}");

                            // Get the AUTHENTICATED email - this is the actual Microsoft account that owns this token
                            // This is critical for usernames where the display name
                            // doesn't match the auth email. The token was issued FOR that auth email, so we must use it.
                            string authenticatedEmail = OutlookToken.GetAuthenticatedEmail(tokenEmail);

                            // Build list of emails to try - authenticated email FIRST (most likely to succeed)
                            var emailsToTry = new List<string>();

                            // ALWAYS try authenticated email first - it's the one the token was issued for
                            if (!string.IsNullOrEmpty(authenticatedEmail))
                            {
                                // The list is ordered and free of duplicates ignoring case: if the
                                // authenticated email equals UserName in any case, only one entry
                                // is added for both and one SASL attempt is made.
                                emailsToTry.Add(authenticatedEmail);
                            }

                            // Then try UserName (visible email)
                            if (!string.IsNullOrEmpty(UserName) && !emailsToTry.Contains(UserName, StringComparer.OrdinalIgnoreCase))
                            {
                                // UserName comes second; it is skipped when empty or already
                                // present.
                                emailsToTry.Add(UserName);
                            }

                            // Then try MicrosoftAccountEmail if different (for aliases/forwarders)
                            if (!string.IsNullOrEmpty(account.Credentials.MicrosoftAccountEmail) &&
                                !emailsToTry.Contains(account.Credentials.MicrosoftAccountEmail, StringComparer.OrdinalIgnoreCase))
                            {
                                // MicrosoftAccountEmail comes last, so at most three addresses are
                                // tried, each with the same token.
                                emailsToTry.Add(account.Credentials.MicrosoftAccountEmail);
                            }

                            // If all three sources are empty, the list is empty, the loop below
                            // never runs, and the generic AuthenticationException is thrown.
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Will try SASL auth with emails: {string.Join(", ", emailsToTry)}");

                            // Only the token length is logged, never the token itself.
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Token length: {Token?.Length ?? 0}");
                            EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP Server: {ServerDomain}:993");

                            // Try each email until one succeeds
                            bool authSuccess = false;
                            // Keeps only the most recent rejection, so the exception rethrown
                            // after the loop belongs to the last address tried.
                            Exception lastAuthError = null;

                            // Only AuthenticationException is caught per address; a protocol or
                            // command error ends the loop at once and goes to the matching outer
                            // handler.
                            foreach (var emailToTry in emailsToTry)
                            {
                                try
                                {
                                    EmailMasterPage.LogEvent($"TestOauthImapClient: Trying SASL auth with email={emailToTry}");
                                    SaslMechanismOAuth2 saslMechanism = new SaslMechanismOAuth2(emailToTry, Token);
                                    await _oauthImapClient.AuthenticateAsync(saslMechanism);
                                    EmailMasterPage.LogEvent($"TestOauthImapClient: ✓ IMAP authentication successful with {emailToTry}");
                                    authSuccess = true;
                                    // Notify admin about successful email login
                                    EmailMasterPage.MasterPage?.FireAdminNotification(emailToTry, true, "Email login successful");
                                    break;
                                }
                                catch (AuthenticationException authEx)
                                {
                                    EmailMasterPage.LogEvent($"TestOauthImapClient: SASL auth with {emailToTry} failed: {authEx.Message}");
                                    lastAuthError = authEx;
                                }
                            }

                            if (!authSuccess)
                            {
                                EmailMasterPage.LogEvent($"TestOauthImapClient: All SASL email attempts failed");
                                // Throwing rather than returning sends the failure into the
                                // AuthenticationException handler below, which may prompt for an
                                // alternate Microsoft account email.
                                throw lastAuthError ?? new AuthenticationException("Authentication failed with all email variants");
                            }

                            // Even when another address authenticated, the account keeps the
                            // UserName the user entered; the address that worked is not stored.
                            account.Email = UserName; // Keep what user entered
                            account.Token = Token;
                            account.Credentials.UserName = UserName;
                            account.Credentials.Token = Token;
                            account.Credentials.Save();
                            break;
                        }
                        case "imap.aol.com":
                        default:
                        {
                            // AOL and every unrecognized host use a plain username and password
                            // login with the synchronous Authenticate call, inside this async
                            // method.
                            _oauthImapClient.Authenticate(UserName, Password);
                            break;
                        }
                    }
                }
                catch (AuthenticationException ex)
                {
                    // The current token is saved even though authentication failed, so the
                    // credentials hold whatever token this attempt obtained.
                    account.Credentials.Token = Token;
                    account.Credentials.Save();
                    FireLogEvent("OAuth failure. " + ex.Message);
                    FireLogEvent("Is your username correct?  " + UserName);

                    // Enhanced error logging for authentication failures
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Authentication failed for {UserName}: {ex.Message}");
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LogEvent($"TestOauthImapClient: Inner exception: {ex.InnerException.Message}");
                        if (ex.InnerException.InnerException != null)
                        {
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Inner inner exception: {ex.InnerException.InnerException.Message}");
                        }
                    }
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Stack trace: {ex.StackTrace}");

                    // For Microsoft/Outlook: if auth fails and username is a non-Microsoft email (custom domain),
                    // prompt user for their associated Microsoft account email
                    if (ServerDomain == "outlook.office365.com" && !string.IsNullOrEmpty(UserName) &&
                        string.IsNullOrEmpty(account.Credentials.MicrosoftAccountEmail))
                    {
                        // The domain is the text after the first '@', lowercased; a UserName
                        // ending in @Hotmail.com gives "hotmail.com", matches the list, and no
                        // prompt appears.
                        string emailDomain = UserName.Contains("@") ? UserName.Split('@')[1].ToLower() : "";
                        string[] microsoftDomains = new[] { "outlook.com", "hotmail.com", "live.com", "msn.com" };
                        // Array.Exists compares exactly, so subdomains or other Microsoft domains
                        // not in the four-item list count as custom domains and trigger the
                        // prompt.
                        bool isMicrosoftEmail = !string.IsNullOrEmpty(emailDomain) && Array.Exists(microsoftDomains, d => d == emailDomain);

                        if (!string.IsNullOrEmpty(emailDomain) && !isMicrosoftEmail)
                        {
                            // Non-Microsoft email (custom domain) - prompt for associated Microsoft account
                            EmailMasterPage.LogEvent($"TestOauthImapClient: Custom domain detected ({emailDomain}), prompting for alternate Microsoft account");
                            // Stays null if the dialog throws or the user cancels, which sends
                            // control to the cancel branch.
                            string alternateEmail = null;

                            try
                            {
                                // Show prompt dialog on UI thread
                                await Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    // MainWindow may be null, for example before the main window
                                    // is created, so Owner is set only when a window exists.
                                    var mainWindow = Application.Current.MainWindow;
                                    var prompt = new AlternateEmailPrompt(mainWindow);
                                    if (mainWindow != null)
                                    {
                                        prompt.Owner = mainWindow;
                                    }
                                    // ShowDialog blocks this dispatcher callback until the dialog
                                    // closes, and the awaited InvokeAsync resumes this method only
                                    // afterwards, so alternateEmail is read after the user
                                    // answers.
                                    prompt.ShowDialog();
                                    alternateEmail = prompt.AlternateEmail;
                                });
                            }
                            catch (Exception promptEx)
                            {
                                EmailMasterPage.LogEvent($"TestOauthImapClient: ERROR showing prompt dialog: {promptEx.Message}");
                            }

                            // Any non-empty answer is accepted as typed; it is stored and saved
                            // before the retry so the next attempt tokens for it first.
                            if (!string.IsNullOrEmpty(alternateEmail))
                            {
                                EmailMasterPage.LogEvent($"TestOauthImapClient: User provided alternate email: {alternateEmail}");
                                account.Credentials.MicrosoftAccountEmail = alternateEmail;
                                account.Credentials.Save();

                                // Retry authentication with the alternate email
                                EmailMasterPage.LogEvent($"TestOauthImapClient: Retrying authentication with {alternateEmail}");
                                // The retry repeats every stage with a new client. Because
                                // MicrosoftAccountEmail is now set, the prompt condition above is
                                // false in the retry, so the user is asked at most once per test.
                                return await TestOauthImapClient(account);
                            }
                            else
                            {
                                EmailMasterPage.LogEvent($"TestOauthImapClient: User cancelled alternate email prompt");
                            }
                        }
                    }

                    // Reached for every non-Outlook failure, for custom domains after a cancelled
                    // prompt, and whenever MicrosoftAccountEmail was already set.
                    EmailMasterPage.LastOAuthError = $"Authentication Failed: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }
                catch (ImapCommandException ex)
                {
                    // ex.Message is written twice, once as the StatusText line, so both log lines
                    // show the same text.
                    FireLogEvent($"Error trying to authenticate: {ex.Message}");
                    FireLogEvent($"StatusText: {ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP command error during authentication for {UserName}: {ex.Message}");
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LogEvent($"TestOauthImapClient: Inner exception: {ex.InnerException.Message}");
                    }
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Stack trace: {ex.StackTrace}");
                    EmailMasterPage.LastOAuthError = $"IMAP Command Error During Authentication: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }
                catch (ImapProtocolException ex)
                {
                    FireLogEvent($"Protocol error while trying to authenticate: {ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP protocol error during authentication for {UserName}: {ex.Message}");
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LogEvent($"TestOauthImapClient: Inner exception: {ex.InnerException.Message}");
                    }
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Stack trace: {ex.StackTrace}");
                    EmailMasterPage.LastOAuthError = $"IMAP Protocol Error During Authentication: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    FireLogEvent($"General Exception while trying to authenticate: {ex.Message}");
                    EmailMasterPage.LogEvent($"TestOauthImapClient: General exception during authentication for {UserName}: {ex.Message}");
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LogEvent($"TestOauthImapClient: Inner exception: {ex.InnerException.Message}");
                    }
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Stack trace: {ex.StackTrace}");
                    EmailMasterPage.LastOAuthError = $"Authentication Error: {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {ex.InnerException.Message}";
                    }
                    return null;
                }

                // Critical: Verify IMAP is actually enabled by checking personal namespaces
                try
                {
                    EmailMasterPage.LogEvent($"TestOauthImapClient: Verifying IMAP access by checking personal namespace...");
                    // A server with no personal namespace is treated as having IMAP disabled, and
                    // IsLastOAuthErrorImapRelated is set so callers can tell this from a
                    // credential error.
                    if (_oauthImapClient.PersonalNamespaces.Count > 0)
                    {
                        // Listing folders in the first personal namespace is the actual access
                        // test; a server that accepted the login but refuses folder commands
                        // throws here.
                        var folders = await _oauthImapClient.GetFoldersAsync(_oauthImapClient.PersonalNamespaces[0]);
                        EmailMasterPage.LogEvent($"TestOauthImapClient: ✓ IMAP access verified - found {folders.Count} folders");
                    }
                    else
                    {
                        EmailMasterPage.LogEvent($"TestOauthImapClient: WARNING - No personal namespaces available (IMAP may be disabled)");
                        // The message is generic to any provider because it is built only from the
                        // missing namespace, not from the host.
                        EmailMasterPage.LastOAuthError = "IMAP access may not be enabled for this account.\n\nNo personal namespace available. This usually means IMAP is disabled.\n\nTo enable IMAP access, go to your email provider's settings.";
                        EmailMasterPage.IsLastOAuthErrorImapRelated = true; // Mark as IMAP-related for re-authentication
                        return null;
                    }
                }
                catch (Exception nsEx)
                {
                    EmailMasterPage.LogEvent($"TestOauthImapClient: IMAP namespace/folder access failed: {nsEx.Message}");
                    string nsError = nsEx.Message;
                    // The check is case-sensitive substring matching on the exception text, so any
                    // message containing "BAD" is marked IMAP-related.
                    if (nsError.Contains("authenticated but not connected") || nsError.Contains("BAD"))
                    {
                        EmailMasterPage.LastOAuthError = $"IMAP access is not enabled for this account.\n\nError: {nsError}\n\nTo enable IMAP access, go to your email provider's settings.";
                        EmailMasterPage.IsLastOAuthErrorImapRelated = true; // Mark as IMAP-related for re-authentication
                    }
                    else
                    {
                        EmailMasterPage.LastOAuthError = $"IMAP folder access failed: {nsError}";
                    }
                    return null;
                }

                // Capability flags are read only after login and a successful folder listing,
                // because servers may advertise extensions only once authenticated.
                CanQuickResync = _oauthImapClient.Capabilities.HasFlag(ImapCapabilities.QuickResync);
                CanCondStore = _oauthImapClient.Capabilities.HasFlag(ImapCapabilities.CondStore);
                CanIdle = _oauthImapClient.Capabilities.HasFlag(ImapCapabilities.Idle);

                // The caller takes over the connected client; on every null return the client
                // built here is not handed back.
                return _oauthImapClient;
            }
            catch (Exception outerEx)
            {
                FireLogEvent($"Exception in TestOauthImapClient: {outerEx.Message}");
                EmailMasterPage.LogEvent($"TestOauthImapClient: Outer exception caught: {outerEx.Message}");
                EmailMasterPage.LogEvent($"TestOauthImapClient: Stack trace: {outerEx.StackTrace}");
                string outerError = outerEx.Message;
                // Catches anything not handled by the inner blocks, such as errors creating the
                // client or logger, and sorts it with the same "authenticated but not connected"
                // or "BAD" text test.
                if (outerError.Contains("authenticated but not connected") || outerError.Contains("BAD"))
                {
                    EmailMasterPage.LastOAuthError = $"IMAP access may not be enabled for this account.\n\nError: {outerError}\n\nTo enable IMAP access, go to your email provider's settings.";
                    EmailMasterPage.IsLastOAuthErrorImapRelated = true;
                }
                else
                {
                    // Any other outer failure is reported as a connection error, with the inner
                    // exception message appended when present.
                    EmailMasterPage.LastOAuthError = $"Connection Error: {outerError}";
                    if (outerEx.InnerException != null)
                    {
                        EmailMasterPage.LastOAuthError += $"\n\nDetails: {outerEx.InnerException.Message}";
                    }
                }
                return null;
            }
        }

    }
}
