/*
 * Opens an authenticated IMAP session for the partial EmailTransportModel class, or returns null
 * when the Graph API path is configured or any step fails. ConnectImapClientAsync first refreshes
 * a missing or stale OAuth token for the Outlook or Gmail server, then connects over TLS and
 * authenticates by server domain. Outlook tries each candidate login name with OAuth2, Gmail uses
 * OAuth2 with UserName, and every other domain uses UserName and Password. On success it records
 * the server's QuickResync, CondStore and Idle capabilities; on any failure a finally block
 * disconnects and disposes the partly built client. GetCurrentToken applies the same staleness
 * rule for token-only callers, without timeouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using EllaFen;

using System.ComponentModel;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using SpeechLibrary;
using MailKit.Security;
using System.Security.AccessControl;
using MimeKit;
using Microsoft.Identity.Client;



namespace EmailLibrary
{
    public partial class EmailTransportModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Connect to IMAP server with document verification and proper certificate handling
        /// </summary>
        private async Task<ImapClient> ConnectImapClientAsync()
        {
            if (UseGraphApi)
            {
                FireLogEvent("Using Microsoft Graph API instead of IMAP");
                // For Graph API, we don't need to create an IMAP client
                // Just authenticate and return success
                if (await ConnectWithProviderAsync())
                {
                    FireLogEvent("Graph API connected successfully");
                    // Null comes back from both Graph branches, so with UseGraphApi set the return
                    // value does not show whether the provider connected; only the log entries
                    // differ.
                    return null; // We don't need an IMAP client when using Graph API
                }
                else
                {
                    FireLogEvent("Graph API connection failed");
                    return null;
                }
            }

            // The flag is cleared before each attempt and set only in the authentication catch
            // below, so it never carries over from an earlier connection.
            EmailMasterPage.IsLastOAuthErrorImapRelated = false;
            // If not using Graph API, fall back to IMAP
            ImapClient imapClient = null;
            // The finally block checks this flag: every exit before it is set to true, including a
            // return inside a try, disposes the client.
            bool success = false;
            
            try
            {
                // PROACTIVELY refresh token with timeout to prevent long hangs
                var tokenTimeoutCts = new CancellationTokenSource();
                // One 30-second budget covers token refresh, connect and authenticate, because the
                // source is created before the refresh starts. For example, if the refresh takes
                // 14 seconds and the connect 10, authentication has about 6 seconds left before
                // the token cancels it.
                tokenTimeoutCts.CancelAfter(TimeSpan.FromSeconds(30));
                var cancellationToken = tokenTimeoutCts.Token;

                // Check if token needs refresh
                if (string.IsNullOrEmpty(Token) || (DateTime.Now - _tokenLastRefreshTime > _tokenRefreshInterval))
                {
                    // A refresh runs only when Token is empty or older than _tokenRefreshInterval,
                    // measured from _tokenLastRefreshTime. Every failure here is logged and the
                    // existing Token is kept.
                    try
                    {
                        Task<string> tokenRefreshTask = null;

                        switch (ServerDomain)
                        {
                            case "outlook.office365.com":
                                {
                                    // Use the stored Microsoft email if available, otherwise use EmailAddress
                                    var emailToUsePT = !string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail)
                                        ? Credentials.MicrosoftAccountEmail : UserName;
                                    if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail) && !string.IsNullOrEmpty(UserName))
                                    {
                                        // The mapping from UserName to the Microsoft account email
                                        // is recorded before requesting the token, and only when
                                        // both values are non-empty.
                                        OutlookToken.SetEmailMapping(UserName, Credentials.MicrosoftAccountEmail);
                                    }
                                    tokenRefreshTask = OutlookToken.GetAccessTokenAsync(emailToUsePT, null, true, false, UseGraphApi);
                                    break;
                                }
                            case "imap.gmail.com":
                                {
                                    tokenRefreshTask = GmailToken.GetAccessTokenAsync(UserName, true);
                                    break;
                                }
                        }

                        // The task stays null for any other server domain, so no refresh is
                        // attempted and the timestamp is left unchanged.
                        if (tokenRefreshTask != null)
                        {
                            // Await with timeout to avoid blocking forever.
                            var refreshCompleted = await Task.WhenAny(tokenRefreshTask, Task.Delay(TimeSpan.FromSeconds(15)));
                            // A result is used only if the refresh task beat the 15-second delay
                            // and did not fault. On a timeout the task keeps running unobserved
                            // and the old Token stays in use.
                            if (refreshCompleted == tokenRefreshTask && tokenRefreshTask.IsCompleted && !tokenRefreshTask.IsFaulted)
                            {
                                var result = await tokenRefreshTask;
                                Token = result;
                                _tokenLastRefreshTime = DateTime.Now;
                                
                                // Persist the refreshed token to credentials (fire and forget to avoid further blocking)
                                if (Credentials != null && !string.IsNullOrEmpty(Token))
                                {
                                    Credentials.Token = Token;
                                    // The save runs on the thread pool and is not awaited, so
                                    // connecting does not wait for disk I/O. A failed save is only
                                    // logged, and the in-memory Token is already updated.
                                    _ = Task.Run(() => 
                                    { 
                                        try { Credentials.Save(); FireLogEvent($"Refreshed token saved to credentials (length: {Token.Length})"); } 
                                        catch (Exception ex) { FireLogEvent($"Error saving refreshed token: {ex.Message}"); } 
                                    });
                                }
                            }
                            else
                            {
                                FireLogEvent("Token refresh timed out");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FireLogEvent($"Failed to refresh token: {ex.Message}");
                        // Continue with existing token on error
                    }
                }
                
                // The protocol logger writes to the file from GetLogFile and reports through
                // EmailMasterPage.LogEvent. The 15-second client timeout applies to each MailKit
                // operation, separately from the WhenAny timeouts below.
                imapClient = new ImapClient(new EmailProtocolLogger(GetLogFile(), EmailMasterPage.LogEvent));
                imapClient.Timeout = 15000; // Set a 15-second timeout on the client operations
                // The handler is attached before connecting, so it also sees disconnects that
                // happen during authentication or the cleanup in finally.
                imapClient.Disconnected += Client_Disconnected;
                
                // Connect to IMAP server
                try
                {
                    // Port 993 with SslOnConnect means TLS starts immediately, not through
                    // STARTTLS.
                    var connectTask = imapClient.ConnectAsync(ServerDomain, 993, SecureSocketOptions.SslOnConnect, cancellationToken);
                    var connectFinished = await Task.WhenAny(connectTask, Task.Delay(TimeSpan.FromSeconds(15), cancellationToken));
                    // If the delay wins, or the shared token cancels it, the method returns null
                    // and the finally block tears the client down. In that case _lastImapError is
                    // not updated.
                    if (connectFinished != connectTask)
                    {
                        // timed out (either delay or cancellation)
                        return null;
                    }

                    // The task has already completed here, so awaiting it only rethrows any
                    // connect exception into the catches below.
                    await connectTask; // observe exception if any
                }
                catch (ImapCommandException ex)
                {
                    _lastImapError = ex.Message;
                    FireLogEvent($"IMAP connection error: {ex.Message}");
                    return null;
                }
                catch (OperationCanceledException)
                {
                    _lastImapError = "Connection timed out";
                    FireLogEvent("IMAP connection timed out");
                    return null;
                }
                catch (Exception ex)
                {
                     // Any other connect failure, such as a socket or TLS error, is recorded the
                     // same way.
                     _lastImapError = ex.Message;
                     FireLogEvent($"IMAP connection exception: {ex.Message}");
                     return null;
                }
                    
                // Authenticate using appropriate method
                try
                {
                    Task authTask = null;

                    switch (ServerDomain)
                    {
                        case "outlook.office.com":
                        case "outlook.office365.com":
                            // Both Outlook host names authenticate here, but only
                            // outlook.office365.com gets the token refresh above.
                            if (string.IsNullOrEmpty(Token)) return null;
                            // Try candidate emails with SASL OAuth2 for IMAP:
                            // 1. UserName (the EmailAddress used for login)
                            // 2. MicrosoftAccountEmail (from auth flow, may differ for work/school accounts)
                            bool authSuccess = false;
                            // Candidates are UserName first, then the Microsoft account email,
                            // with case-insensitive de-duplication. Two addresses that differ only
                            // in case therefore give a single attempt.
                            var candidateEmails = new List<string>();
                            if (!string.IsNullOrEmpty(UserName)) candidateEmails.Add(UserName);
                            if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail) &&
                                !candidateEmails.Contains(Credentials.MicrosoftAccountEmail, StringComparer.OrdinalIgnoreCase))
                                candidateEmails.Add(Credentials.MicrosoftAccountEmail);

                            Exception lastAuthEx = null;
                            foreach (var candidateEmail in candidateEmails)
                            {
                                try
                                {
                                    FireLogEvent($"Trying SASL auth with email: {candidateEmail}");
                                    // A new OAuth2 mechanism is built for each candidate, pairing
                                    // that name with the same Token.
                                    var saslMechanism = new SaslMechanismOAuth2(candidateEmail, Token);
                                    var saslTask = imapClient.AuthenticateAsync(saslMechanism, cancellationToken);
                                    var saslCompleted = await Task.WhenAny(saslTask, Task.Delay(TimeSpan.FromSeconds(15), cancellationToken));
                                    // A timed-out attempt moves on to the next candidate. Once the
                                    // shared 30-second token has cancelled, the next
                                    // AuthenticateAsync throws OperationCanceledException, which
                                    // this loop does not catch, so it goes straight to the outer
                                    // catch.
                                    if (saslCompleted != saslTask)
                                    {
                                        FireLogEvent($"SASL auth timed out for {candidateEmail}");
                                        continue;
                                    }
                                    await saslTask;
                                    FireLogEvent($"SASL auth succeeded with email: {candidateEmail}");
                                    authSuccess = true;
                                    break;
                                }
                                catch (AuthenticationException authEx)
                                {
                                    FireLogEvent($"SASL auth failed for {candidateEmail}: {authEx.Message}");
                                    lastAuthEx = authEx;
                                    continue;
                                }
                            }

                            // If every candidate timed out, no exception was captured and null is
                            // returned without setting _lastImapError. A captured
                            // AuthenticationException is rethrown so the outer catch can record
                            // and classify it.
                            if (!authSuccess)
                            {
                                // All candidate emails failed, try the outer catch with the last exception
                                if (lastAuthEx != null) throw lastAuthEx;
                                return null;
                            }
                            break;

                        // Gmail gets a single OAuth2 attempt with UserName, awaited through
                        // authTask below, and returns null early when no token exists.
                        case "imap.gmail.com":
                            // Gmail IMAP with XOAUTH2 - use email-first format (most common for Gmail OAuth tokens)
                            if (string.IsNullOrEmpty(Token)) return null;
                            // Try with email first (this is the standard format - SASL mechanisms automatically handle the base64 encoding correctly)
                            authTask = imapClient.AuthenticateAsync(new SaslMechanismOAuth2(UserName, Token), cancellationToken);
                            break;

                        // Every other server domain falls back to plain username and password
                        // login.
                        default:
                            // Standard username/password authentication
                            authTask = imapClient.AuthenticateAsync(UserName, Password, cancellationToken);
                            break;
                    }

                    // Await auth with timeout
                    if (authTask != null)
                    {
                        // Only the Gmail and password paths reach this with a task. The Outlook
                        // path leaves authTask null because its attempts were awaited in the loop.
                        var authFinished = await Task.WhenAny(authTask, Task.Delay(TimeSpan.FromSeconds(15), cancellationToken));
                        if (authFinished != authTask)
                        {
                            // timed out
                            return null;
                        }
                        await authTask; // propagate exception if any
                    }
                }
                catch (Exception authEx)
                {
                    FireLogEvent($"IMAP authentication error: {authEx.Message}");
                    _lastImapError = authEx.Message;
                    // An inner exception message is appended in parentheses. For example, "Auth
                    // failed" with inner "Bad token" becomes "Auth failed (Bad token)".
                    if (authEx.InnerException != null)
                    {
                        _lastImapError += $" ({authEx.InnerException.Message})";
                        FireLogEvent($"IMAP auth inner exception: {authEx.InnerException.Message}");
                    }
                    // Check if this is likely an IMAP permission issue
                    string authErrorLower = authEx.Message.ToLower();
                    // Any message containing the substring "bad", in any case, is classified as an
                    // IMAP access problem. That sets the flag and a user-facing error text on
                    // EmailMasterPage.
                    if (authErrorLower.Contains("authenticated but not connected") || 
                        authErrorLower.Contains("bad"))
                    {
                        // This is likely an IMAP permission issue, not a token issue
                        EmailMasterPage.IsLastOAuthErrorImapRelated = true;
                        EmailMasterPage.LastOAuthError = "IMAP Error: " + _lastImapError + "\n\nThis usually means IMAP access is not enabled for your account.";
                        FireLogEvent($"*** IMAP ERROR: {_lastImapError} ***");
                        FireLogEvent("*** IMAP access may not be enabled - please enable it in your email settings ***");
                    }

                    // For a throttling message, the first run of digits in the text is read as
                    // milliseconds. For example, a message containing 5000 sets ThrottledUntil to
                    // five seconds from now; with no digits, only Throttled is set.
                    if (authEx.Message.ToLower().Contains("throttled"))
                    {
                        Throttled = true;
                        var number = Regex.Match(authEx.Message, @"\d+");
                        if (number.Success && int.TryParse(number.Value, out int milliseconds))
                        {
                            ThrottledUntil = DateTime.Now.AddMilliseconds(milliseconds);
                            FireLogEvent($"Throttled until: {ThrottledUntil}");
                        }
                    }


                    return null;
                }

                // Check capabilities
                CanQuickResync = imapClient.Capabilities.HasFlag(ImapCapabilities.QuickResync);
                CanCondStore = imapClient.Capabilities.HasFlag(ImapCapabilities.CondStore);
                CanIdle = imapClient.Capabilities.HasFlag(ImapCapabilities.Idle);
                
                // LoginFailed is cleared only on this path; failure paths above never set it.
                LoginFailed = false;
                success = true;
                return imapClient;
            }
            catch (Exception ex)
            {
                // Failures not handled by the inner catches, such as creating the client, also end
                // in null with cleanup.
                FireLogEvent($"Exception in ConnectImapClient: {ex.Message}");
                return null;
            }
            finally
            {
                // If not successful, ensure we clean up the client
                if (!success && imapClient != null)
                {
                    try
                    {
                        if (imapClient.IsConnected)
                        {
                            // Disconnect(true) sends LOGOUT before closing. Exceptions from it and
                            // from Dispose are swallowed, so cleanup never replaces the method's
                            // null result with an error.
                            imapClient.Disconnect(true);
                        }
                    }
                    catch { }
                    
                    try
                    {
                        imapClient.Dispose();
                    }
                    catch { }
                    
                    // Setting the local variable to null does not affect the returned value, which
                    // is already null on every failing path.
                    imapClient = null;
                }
            }
        }

        /// <summary>
        /// Returns the current access token, refreshing it first when it is missing or stale
        /// </summary>
        public async Task<string> GetCurrentToken()
        {
            // This uses the same staleness rule as ConnectImapClientAsync but with no timeout, so
            // a refresh that hangs blocks the caller.
            if (string.IsNullOrEmpty(Token) || (DateTime.Now - _tokenLastRefreshTime > _tokenRefreshInterval))
            {
                EmailMasterPage.LogProviderEvent($"[Transport] GetCurrentToken: refreshing for {UserName}, domain={ServerDomain}");
                try
                {
                    switch (ServerDomain)
                    {
                        // Unlike the connect path, no email mapping is recorded here before
                        // requesting the Outlook token.
                        case "outlook.office365.com":
                            {
                                var emailToUse = !string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail)
                                    ? Credentials.MicrosoftAccountEmail : UserName;
                                Token = await OutlookToken.GetAccessTokenAsync(emailToUse, null, true, false, UseGraphApi);
                                break;
                            }
                        case "imap.gmail.com":
                            {
                                Token = await GmailToken.GetAccessTokenAsync(UserName, true);
                                break;
                            }
                    }

                    // The timestamp is also set for domains the switch does not handle, so those
                    // are not rechecked until the interval passes again.
                    _tokenLastRefreshTime = DateTime.Now;
                    EmailMasterPage.LogProviderEvent($"[Transport] GetCurrentToken: SUCCESS, tokenLen={Token?.Length ?? 0}");

                    // Persist the refreshed token to credentials in the background
                    if (Credentials != null && !string.IsNullOrEmpty(Token))
                    {
                        Credentials.Token = Token;
                        _ = Task.Run(() =>
                        {
                            // Save errors are discarded silently here, unlike the connect path,
                            // which logs them.
                            try { Credentials.Save(); }
                            catch { }
                        });
                    }
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogProviderEvent($"[Transport] GetCurrentToken: FAILED {ex.GetType().Name}: {ex.Message}");
                    FireLogEvent($"Failed to refresh token: {ex.Message}");
                }
            }

            // When a refresh fails, the previous Token, possibly stale or null, is returned
            // instead of an exception.
            return Token;
        }
    }
}
