/*
 * Wraps the Microsoft Graph REST API behind IMailProvider so the rest of the library can list
 * folders, page through or delta-sync messages, read, send, flag, move and delete mail over HTTPS.
 * ConnectAsync must succeed first: it puts the bearer token on the shared HttpClient and sets the
 * connected flag that every public mail operation checks through EnsureConnected. Folder names are
 * turned into Graph folder IDs by GetFolderIdAsync, and JSON items become MailMessage objects in
 * ConvertToMailMessage. The folder listing and both message-listing paths go through
 * ExecuteWithRetryAsync for backoff and 429 handling, and a 429 records a process-wide throttle
 * deadline in static state shared by every instance. Failures are reported through the Error event
 * and are then rethrown or turned into a false/empty result, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Mail provider implementation using Microsoft Graph API.
    /// Supports delta queries for efficient sync and OAuth 2.0 authentication.
    /// </summary>
    /// <remarks>
    /// <para><b>Key features:</b></para>
    /// <list type="bullet">
    /// <item>Delta queries for efficient change detection (Graph-specific)</item>
    /// <item>Built-in OAuth 2.0 helper via MitarenOAuthHelper</item>
    /// </list>
    /// </remarks>
    public class GraphMailProvider : IMailProvider, IDisposable
    {
        /// <summary>
        /// Global throttle timestamp protected by lock
        /// </summary>
        private static DateTime _throttledUntil = DateTime.MinValue;
        /// <summary>
        /// Guards the static _throttledUntil deadline, which every instance reads and writes. The
        /// 429 handler, SetGlobalThrottle and GetThrottleWaitTime all take this lock, and the
        /// deadline only ever moves later.
        /// </summary>
        private static readonly object _throttleLock = new object();
        /// <summary>
        /// One client per provider instance, created in the constructor and disposed in Dispose.
        /// The bearer header set on it applies to every request, so changing the token affects all
        /// later calls on this instance.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Holds the last token given to ConnectAsync or obtained by RefreshTokenAsync. Cleared on
        /// disconnect; the HttpClient Authorization header carries the value that requests actually
        /// send.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Set only after the /me check succeeds. IsConnected also requires a live HttpClient, so a
        /// disposed instance reports not connected even if this flag were left true.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Every relative URL in this class is built from this prefix. Delta and next links
        /// returned by the API are absolute URLs and are used exactly as received.
        /// </summary>
        private const string GraphBaseUrl = "https://graph.microsoft.com/v1.0";

        /// <summary>
        /// OAuth scopes required by this provider.
        /// </summary>
        public static readonly string[] RequiredScopes = new string[]
        {
            "https://graph.microsoft.com/Mail.ReadWrite",
            "https://graph.microsoft.com/Mail.Send",
            "https://graph.microsoft.com/User.Read",
            "offline_access"
        };

        // Retry configuration
        private const int MaxRetries = 3;
        /// <summary>
        /// Starting backoff for 5xx and network retries, doubled after each retry: 1000 ms, then
        /// 2000 ms, then 4000 ms, up to MaxRetryDelayMs. With MaxRetries = 3, at most two waits
        /// happen before the last response or exception is returned.
        /// </summary>
        private const int InitialRetryDelayMs = 1000;
        /// <summary>
        /// Upper bound for the doubled delay. It is never reached with three attempts, but it keeps
        /// the doubling bounded if MaxRetries grows.
        /// </summary>
        private const int MaxRetryDelayMs = 30000;
        /// <summary>
        /// Per-attempt cancellation deadline in ExecuteWithRetryAsync. It is longer than the
        /// HttpClient Timeout of 60 s set in the constructor.
        /// </summary>
        private const int HardTimeoutSeconds = 90;  // Hard timeout for operations that may hang (antivirus, etc.)

        /// <summary>
        /// Unique identifier for this provider.
        /// </summary>
        public string ProviderId => "graph";

        /// <summary>
        /// Display name for UI.
        /// </summary>
        public string DisplayName => "Microsoft Graph API";

        /// <summary>
        /// True if currently connected and authenticated.
        /// </summary>
        public bool IsConnected => _isConnected && _httpClient != null;

        /// <summary>
        /// Graph API does not support IMAP IDLE.
        /// </summary>
        public bool SupportsIdle => false; // Graph uses webhooks instead

        /// <summary>
        /// The email address that this provider is currently connected to.
        /// </summary>
        public string ConnectedEmail { get; private set; }

        /// <summary>
        /// Raised by OnError. In this class every raise passes IsRecoverable = true.
        /// </summary>
        public event EventHandler<MailProviderErrorEventArgs> Error;
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<NewMessagesEventArgs> NewMessagesDetected;

        /// <summary>
        /// Backward-compatible logging for GraphMailProvider.
        /// </summary>
        private static void Log(string message)
        {
            // Static, so it can be called from any method without an instance. Each line gets a
            // "[Graph]" prefix to tell it apart from other providers in the shared log.
            EmailMasterPage.LogProviderEvent($"[Graph] {message}");
        }

        /// <summary>
        /// Only builds the client. No token is attached and no request is sent until ConnectAsync
        /// runs.
        /// </summary>
        public GraphMailProvider()
        {
            // Requests that run longer than 60 s are cancelled by the client itself, which
            // surfaces as a TaskCanceledException.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Connect using an OAuth access token.
        /// </summary>
        public async Task<bool> ConnectAsync(string email, string accessToken, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Logs only the token length, never the token itself; a null token is logged as length
            // 0.
            Log($"ConnectAsync: email={email}, tokenLen={accessToken?.Length ?? 0}");
            try
            {
                // The header is set before the verification call because /me needs it. On failure
                // it stays set.
                _accessToken = accessToken;
                _httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);

                // Verify connection by getting user info
                var response = await _httpClient.GetAsync($"{GraphBaseUrl}/me", cancellationToken);

                // Any non-success status, for example 401 for an expired token, takes the else
                // branch. It returns false rather than throwing, so callers must check the result.
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var user = JObject.Parse(content);
                    // Prefers the mailbox address, then the sign-in name, and only then the email
                    // passed in. ConnectedEmail can therefore differ from the argument, and
                    // RefreshTokenAsync later uses this value.
                    ConnectedEmail = user["mail"]?.ToString() ?? user["userPrincipalName"]?.ToString() ?? email;
                    _isConnected = true;
                    Log($"ConnectAsync: SUCCESS, connectedEmail={ConnectedEmail}");
                    OnConnectionStateChanged(true, "Connected to Microsoft Graph");
                    return true;
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    Log($"ConnectAsync: FAILED, status={response.StatusCode}");
                    // The response body is read but not included in the error message. Only the
                    // status code is reported.
                    OnError("AUTH_FAILED", $"Graph API authentication failed: {response.StatusCode}", null, true);
                    OnConnectionStateChanged(false, $"Authentication failed: {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Network and parse failures land here. They are reported as CONNECTION_FAILED,
                // not AUTH_FAILED, and also return false.
                Log($"ConnectAsync: EXCEPTION {ex.GetType().Name}: {ex.Message}");
                OnError("CONNECTION_FAILED", "Failed to connect to Microsoft Graph", ex, true);
                OnConnectionStateChanged(false, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Disconnect from Graph API.
        /// </summary>
        public Task DisconnectAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Local state only: no request is sent to Graph. The provider can reconnect later with
            // ConnectAsync on the same HttpClient.
            _isConnected = false;
            _accessToken = null;

            if (_httpClient != null)
            {
                // Removes the bearer header so a later request on this client carries no old
                // token.
                _httpClient.DefaultRequestHeaders.Authorization = null;
            }

            // Raised even when the provider was not connected.
            OnConnectionStateChanged(false, "Disconnected");
            return Task.CompletedTask;
        }

        /// <summary>
        /// List all mail folders via Graph API.
        /// </summary>
        public async Task<IReadOnlyList<MailFolder>> ListFoldersAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Throws InvalidOperationException before the try block, so a not-connected call does
            // not raise the Error event.
            EnsureConnected();
            Log("ListFoldersAsync: requesting folders");

            try
            {
                // Requests a single page of at most 100 folders. Any @odata.nextLink in the
                // response is not followed, and GetFolderIdAsync searches only this page.
                var url = $"{GraphBaseUrl}/me/mailFolders?$top=100";
                string content;
                using (var response = await ExecuteWithRetryAsync(url, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();
                }

                var json = JObject.Parse(content);
                var folders = new List<MailFolder>();

                // Every folder is reported as selectable, and FullName repeats the display name
                // because no parent path is built.
                foreach (var item in json["value"])
                {
                    folders.Add(new MailFolder
                    {
                        Id = item["id"]?.ToString(),
                        Name = item["displayName"]?.ToString(),
                        FullName = item["displayName"]?.ToString(), // Graph doesn't have path concept
                        TotalCount = item["totalItemCount"]?.Value<int>() ?? 0,
                        UnreadCount = item["unreadItemCount"]?.Value<int>() ?? 0,
                        FolderType = GetFolderType(item["displayName"]?.ToString()),
                        IsSelectable = true
                    });
                }

                // The count here is what GetFolderIdAsync searches when a name is not one of the
                // well-known aliases.
                Log($"ListFoldersAsync: returned {folders.Count} folders");
                return folders;
            }
            catch (Exception ex)
            {
                Log($"ListFoldersAsync: EXCEPTION {ex.GetType().Name}: {ex.Message}");
                OnError("LIST_FOLDERS_FAILED", "Failed to list folders", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Fetch messages from a specific folder with pagination.
        /// </summary>
        public async Task<IReadOnlyList<MailMessage>> FetchMessagesAsync(string folderName, int count, int offset = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Offset paging uses $skip over a list sorted newest first, so new mail arriving
            // between calls shifts later pages.
            EnsureConnected();

            try
            {
                // Get folder ID first
                var folderId = await GetFolderIdAsync(folderName, cancellationToken);
                // An unknown folder name gives an empty list instead of an error, so callers
                // cannot tell a missing folder from an empty one.
                if (string.IsNullOrEmpty(folderId))
                {
                    return new List<MailMessage>();
                }

                // count and offset go straight into $top and $skip. The $select list omits body,
                // internetMessageId, isDraft and replyTo, so those MailMessage fields stay at
                // their defaults here.
                var url = $"{GraphBaseUrl}/me/mailFolders/{folderId}/messages" +
                         $"?$top={count}&$skip={offset}" +
                         $"&$orderby=receivedDateTime desc" +
                         $"&$select=id,subject,from,toRecipients,ccRecipients,receivedDateTime,isRead,flag,hasAttachments,bodyPreview,importance";

                string content;
                using (var response = await ExecuteWithRetryAsync(url, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();
                }

                var json = JObject.Parse(content);
                var messages = new List<MailMessage>();

                // Each message is tagged with the caller's folder name, not the resolved folder
                // ID.
                foreach (var item in json["value"])
                {
                    messages.Add(ConvertToMailMessage(item, folderName));
                }

                return messages;
            }
            catch (Exception ex)
            {
                // Also reached for non-success statuses, because EnsureSuccessStatusCode throws
                // HttpRequestException after ExecuteWithRetryAsync returns the final response.
                OnError("FETCH_MESSAGES_FAILED", $"Failed to fetch messages from {folderName}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Fetch messages using Graph delta query (efficient sync).
        /// </summary>
        public async Task<DeltaSyncResult> FetchMessagesDeltaAsync(string folderName, string deltaLink = null, int maxMessages = 500, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns new and changed messages plus removed IDs, and a link to resume from. The
            // link is either the API's deltaLink or, when the initial-sync cap is hit, the last
            // nextLink.
            EnsureConnected();
            Log($"FetchMessagesDeltaAsync: folder={folderName}, hasDeltaLink={!string.IsNullOrEmpty(deltaLink)}");

            // An empty deltaLink means a first sync. Only first syncs are capped by maxMessages; a
            // resumed call passes a non-empty link and pages until the API ends.
            var result = new DeltaSyncResult { IsInitialSync = string.IsNullOrEmpty(deltaLink) };

            try
            {
                string url;
                // A stored link already contains the folder and query, so folderName is then used
                // only to tag messages and in log text.
                if (string.IsNullOrEmpty(deltaLink))
                {
                    // Initial sync — get folder ID and build delta query
                    var folderId = await GetFolderIdAsync(folderName, cancellationToken);
                    if (string.IsNullOrEmpty(folderId))
                    {
                        return result;
                    }
                    // Pages of 50 items. With maxMessages = 500 and full pages, the cap is checked
                    // after the tenth page.
                    url = $"{GraphBaseUrl}/me/mailFolders/{folderId}/messages/delta" +
                         $"?$top=50&$select=id,subject,from,toRecipients,ccRecipients,receivedDateTime,isRead,flag,hasAttachments,bodyPreview,importance";
                }
                else
                {
                    // Used verbatim, whether it came from an earlier deltaLink or from a nextLink
                    // saved when the cap was hit.
                    url = deltaLink;
                }

                // Counts only changed messages, not removals, so pages made up only of deletions
                // never move the loop toward the cap.
                int totalFetched = 0;
                string lastNextLink = null;
                // The loop ends when a deltaLink arrives, when a page has neither link, or at the
                // cap on an initial sync.
                while (!string.IsNullOrEmpty(url))
                {
                    // Stop when we hit maxMessages
                    if (result.IsInitialSync && totalFetched >= maxMessages)
                    {
                        // Return the nextLink so caller can resume later
                        if (string.IsNullOrEmpty(lastNextLink))
                        {
                            // No nextLink available — no more to fetch.
                            break;
                        }
                        // Returns the nextLink in place of a deltaLink. Example: 10 full pages
                        // give totalFetched = 500, the next pass stops here, and the caller's next
                        // call resumes from page 11 as a non-initial sync.
                        result.DeltaLink = lastNextLink;
                        break;
                    }

                    string content;
                    using (var response = await ExecuteWithRetryAsync(url, cancellationToken))
                    {
                        response.EnsureSuccessStatusCode();
                        content = await response.Content.ReadAsStringAsync();
                    }

                    var json = JObject.Parse(content);
                    // A missing or non-array "value" is treated as an empty page; the links are
                    // still read below.
                    var values = json["value"] as JArray;

                    if (values != null)
                    {
                        foreach (var item in values)
                        {
                            // Check for deleted messages
                            if (item["@removed"] != null)
                            {
                                // Removal entries carry only the ID and an @removed marker. An
                                // entry without an ID is dropped.
                                var messageId = item["id"]?.ToString();
                                if (!string.IsNullOrEmpty(messageId))
                                {
                                    result.DeletedMessageIds.Add(messageId);
                                }
                            }
                            else
                            {
                                // Delta responses can repeat or change earlier items, so the
                                // caller must merge by Id rather than append.
                                var message = ConvertToMailMessage(item, folderName);
                                // Partial delta items (Graph delta returns only changed fields) lack subject/from/date
                                if (message.From == null && string.IsNullOrEmpty(message.Subject) && !message.ReceivedDate.HasValue)
                                {
                                    // Logs at most the first 30 characters of the ID. The partial
                                    // item is still added below, so the caller must not overwrite
                                    // a full local copy with empty subject, sender and date.
                                    Log($"FetchMessagesDeltaAsync: Partial delta item (no subject/from/date) - ID={message.Id?.Substring(0, Math.Min(30, message.Id?.Length ?? 0))}..., isRead={message.IsRead}");
                                }
                                // A partial item also counts toward the cap.
                                result.ChangedMessages.Add(message);
                                totalFetched++;
                            }
                        }
                    }

                    // Check for next page or delta link
                    var nextLink = json["@odata.nextLink"]?.ToString();
                    // Graph ends a delta round with a deltaLink and ends intermediate pages with a
                    // nextLink. The deltaLink branch is checked first so a final page ends the
                    // loop.
                    var newDeltaLink = json["@odata.deltaLink"]?.ToString();

                    // Track the nextLink for potential resume later
                    if (!string.IsNullOrEmpty(nextLink))
                        lastNextLink = nextLink;

                    // The deltaLink replaces any capped nextLink, because it is only reached when
                    // the loop did not break at the top.
                    if (!string.IsNullOrEmpty(newDeltaLink))
                    {
                        result.DeltaLink = newDeltaLink;
                        Log($"FetchMessagesDeltaAsync: '{folderName}' - API returned deltaLink after {totalFetched} messages (initial={result.IsInitialSync})");
                        url = null; // Got deltaLink, done
                    }
                    else if (!string.IsNullOrEmpty(nextLink))
                    {
                        url = nextLink; // Continue paging
                        // Logs only when the running total is a multiple of 100. With 50-item
                        // pages that is every second full page, and also 0 when every page so far
                        // held only removals.
                        if (totalFetched % 100 == 0) // Log every 100
                            Log($"FetchMessagesDeltaAsync: '{folderName}' - progress: {totalFetched} messages fetched");
                    }
                    else
                    {
                        // Leaves DeltaLink unset unless an earlier page set it, so the caller's
                        // next run starts a fresh initial sync.
                        Log($"FetchMessagesDeltaAsync: '{folderName}' - NO nextLink or deltaLink after {totalFetched} messages");
                        url = null;
                    }
                }

                // The final summary is logged on every non-exception exit, including the cap
                // break.
                Log($"FetchMessagesDeltaAsync: folder={folderName}, changed={result.ChangedMessages.Count}, deleted={result.DeletedMessageIds.Count}, hasDeltaLink={!string.IsNullOrEmpty(result.DeltaLink)}");
                return result;
            }
            catch (Exception ex)
            {
                Log($"FetchMessagesDeltaAsync: EXCEPTION folder={folderName}, {ex.GetType().Name}: {ex.Message}");
                OnError("DELTA_SYNC_FAILED", $"Failed to delta sync folder {folderName}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Fetch a single message by ID.
        /// </summary>
        public async Task<MailMessage> FetchMessageAsync(string folderName, string messageId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Calls the HttpClient directly, so this path and the attachment fetch get no retry,
            // 429 handling or 90 s per-attempt cancellation.
            EnsureConnected();

            try
            {
                // Fetches the full item without $select, so this path also fills
                // internetMessageId, isDraft and replyTo through ConvertToMailMessage.
                var url = $"{GraphBaseUrl}/me/messages/{messageId}";
                var response = await _httpClient.GetAsync(url, cancellationToken);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(content);

                var message = ConvertToMailMessage(json, folderName);

                // Get body content
                message.HtmlBody = json["body"]?["content"]?.ToString();
                // The body is first placed in HtmlBody. When Graph labels it "text" it moves to
                // TextBody, so exactly one of the two holds the content.
                if (json["body"]?["contentType"]?.ToString() == "text")
                {
                    message.TextBody = message.HtmlBody;
                    message.HtmlBody = null;
                }

                // Get attachments if any
                if (message.HasAttachments)
                {
                    // Attachments are fetched only when the item's flag says so. Errors there are
                    // reported but not thrown, so a message can come back with fewer attachments
                    // than the flag suggests.
                    message.Attachments = await FetchAttachmentsAsync(messageId, cancellationToken);
                }

                return message;
            }
            catch (Exception ex)
            {
                OnError("FETCH_MESSAGE_FAILED", $"Failed to fetch message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Fetch attachments for a message.
        /// </summary>
        private async Task<List<MailAttachment>> FetchAttachmentsAsync(string messageId, CancellationToken cancellationToken)
        {
            // Returned even on failure: it may be empty, or partly filled if an item failed
            // mid-loop.
            var attachments = new List<MailAttachment>();

            try
            {
                var url = $"{GraphBaseUrl}/me/messages/{messageId}/attachments";
                var response = await _httpClient.GetAsync(url, cancellationToken);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(content);

                // Items without contentBytes keep Content null, but are still listed with their
                // name and size.
                foreach (var item in json["value"])
                {
                    var attachment = new MailAttachment
                    {
                        Id = item["id"]?.ToString(),
                        FileName = item["name"]?.ToString(),
                        ContentType = item["contentType"]?.ToString(),
                        Size = item["size"]?.Value<long>() ?? 0,
                        IsInline = item["isInline"]?.Value<bool>() ?? false,
                        ContentId = item["contentId"]?.ToString()
                    };

                    // Content is base64 encoded
                    var contentBytes = item["contentBytes"]?.ToString();
                    if (!string.IsNullOrEmpty(contentBytes))
                    {
                        // Decodes the base64 payload into bytes. A malformed string throws into
                        // the catch below and ends the loop.
                        attachment.Content = Convert.FromBase64String(contentBytes);
                    }

                    attachments.Add(attachment);
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so FetchMessageAsync still returns the message.
                OnError("FETCH_ATTACHMENTS_FAILED", $"Failed to fetch attachments for {messageId}", ex, true);
            }

            return attachments;
        }

        /// <summary>
        /// Download the raw content of a message ($value) to a file.
        /// </summary>
        public async Task<bool> DownloadMimeContentAsync(string messageId, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnected();

            try
            {
                // $value returns the raw MIME source of the message rather than JSON.
                var url = $"{GraphBaseUrl}/me/messages/{messageId}/$value";
                var response = await _httpClient.GetAsync(url, cancellationToken);
                response.EnsureSuccessStatusCode();

                // Ensure directory exists
                var dir = System.IO.Path.GetDirectoryName(filePath);
                // GetDirectoryName returns empty for a bare file name, which means the current
                // directory; there is nothing to create then.
                if (!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);

                // Stream response to a temp file, then rename
                var tempPath = filePath + ".tmp";
                // Writing to "<filePath>.tmp" first means an interrupted download never leaves a
                // half-written file under the final name.
                using (var fileStream = System.IO.File.Create(tempPath))
                {
                    await response.Content.CopyToAsync(fileStream);
                }

                // Replace the target file
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
                // Delete then Move, because File.Move refuses an existing target. Between the two
                // calls the target briefly does not exist.
                System.IO.File.Move(tempPath, filePath);

                return true;
            }
            catch (Exception ex)
            {
                // Failure returns false instead of throwing, unlike the listing and fetch methods.
                OnError("DOWNLOAD_MIME_FAILED", $"Failed to download MIME content for message {messageId}", ex, true);
                return false;
            }
        }

        /// <summary>
        /// Send a message via Graph API.
        /// </summary>
        public async Task<bool> SendMessageAsync(MailMessage message, CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnected();

            try
            {
                // Sends HTML when HtmlBody is non-empty and plain text otherwise. Example:
                // HtmlBody = "" and TextBody = "Hi" gives contentType "text" with content "Hi".
                // Bcc, ReplyTo and attachments on the MailMessage are not included.
                var draft = new
                {
                    subject = message.Subject,
                    body = new
                    {
                        contentType = string.IsNullOrEmpty(message.HtmlBody) ? "text" : "html",
                        content = string.IsNullOrEmpty(message.HtmlBody) ? message.TextBody : message.HtmlBody
                    },
                    toRecipients = message.To.Select(t => new
                    {
                        emailAddress = new { address = t.Email, name = t.DisplayName }
                    }).ToArray(),
                    ccRecipients = message.Cc.Select(c => new
                    {
                        emailAddress = new { address = c.Email, name = c.DisplayName }
                    }).ToArray()
                };

                // saveToSentItems = true asks Graph to keep a copy in Sent Items.
                var content = new StringContent(
                    JsonConvert.SerializeObject(new { message = draft, saveToSentItems = true }),
                    System.Text.Encoding.UTF8,
                    "application/json"
                );

                // A successful sendMail returns 202 Accepted, which IsSuccessStatusCode treats as
                // success.
                var response = await _httpClient.PostAsync($"{GraphBaseUrl}/me/sendMail", content, cancellationToken);

                // Only the status is checked; no message ID comes back, so the sent copy cannot be
                // linked to this MailMessage here.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    // SEND_FAILED carries the API's error body, while SEND_MESSAGE_FAILED below
                    // covers exceptions. Both return false.
                    OnError("SEND_FAILED", $"Failed to send message: {errorContent}", null, true);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A null To or Cc collection on the message would also end up here, through the
                // Select calls.
                OnError("SEND_MESSAGE_FAILED", "Failed to send message", ex, true);
                return false;
            }
        }

        /// <summary>
        /// Set the read status of a message (PATCH /me/messages/{id}).
        /// </summary>
        public async Task SetMessageReadStatusAsync(string folderName, string messageId, bool isRead, CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnected();

            try
            {
                // PATCH sends only the changed property, so the other fields of the message are
                // left untouched.
                var updateContent = new
                {
                    isRead = isRead
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(updateContent),
                    System.Text.Encoding.UTF8,
                    "application/json"
                );

                // Built by hand with new HttpMethod("PATCH") and sent with SendAsync, since there
                // is no PatchAsync helper used here.
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), $"{GraphBaseUrl}/me/messages/{messageId}")
                {
                    Content = content
                };

                // folderName is not used: Graph addresses messages by ID alone.
                var response = await _httpClient.SendAsync(request, cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                OnError("SET_READ_STATUS_FAILED", $"Failed to set read status for {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Move a message to another folder.
        /// </summary>
        public async Task MoveMessageAsync(string sourceFolderName, string destinationFolderName, string messageId, CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnected();

            try
            {
                // Aliases such as "trash" resolve without a request. Other names cost a folder
                // listing and return null if no match exists.
                var destFolderId = await GetFolderIdAsync(destinationFolderName, cancellationToken);

                var moveContent = new
                {
                    destinationId = destFolderId
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(moveContent),
                    System.Text.Encoding.UTF8,
                    "application/json"
                );

                // Graph's move creates the message in the destination with a new ID, so IDs held
                // for the old copy no longer apply.
                var response = await _httpClient.PostAsync($"{GraphBaseUrl}/me/messages/{messageId}/move", content, cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                OnError("MOVE_MESSAGE_FAILED", $"Failed to move message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Delete a message (move to trash or permanent delete).
        /// </summary>
        public async Task DeleteMessageAsync(string folderName, string messageId, bool permanent = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnected();

            try
            {
                // Permanent delete removes the item directly. Otherwise it is moved and stays
                // recoverable from Deleted Items.
                if (permanent)
                {
                    // A 404 for an already deleted message throws here like any other failure.
                    var response = await _httpClient.DeleteAsync($"{GraphBaseUrl}/me/messages/{messageId}", cancellationToken);
                    response.EnsureSuccessStatusCode();
                }
                else
                {
                    // Move to deleted items folder
                    await MoveMessageAsync(folderName, "deleteditems", messageId, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // When the move path fails, MoveMessageAsync has already raised
                // MOVE_MESSAGE_FAILED, so listeners see two errors for one call.
                OnError("DELETE_MESSAGE_FAILED", $"Failed to delete message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Refresh OAuth token.
        /// </summary>
        public async Task<string> RefreshTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // A forced refresh allows interactive sign-in; otherwise only a silent attempt is
                // made. The account is the ConnectedEmail resolved in ConnectAsync, which is null
                // before a successful connect.
                var token = await MitarenOAuthHelper.GetOutlookTokenAsync(ConnectedEmail, silentOnly: !forceRefresh, forceInteractive: forceRefresh);

                // An empty result keeps the previous token and header in place.
                if (!string.IsNullOrEmpty(token))
                {
                    _accessToken = token;
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                }

                // Returns the current token, which is the old one when no new token came back, so
                // callers cannot tell a refresh from a no-op by the value.
                return _accessToken;
            }
            catch (Exception ex)
            {
                OnError("TOKEN_REFRESH_FAILED", "Failed to refresh Graph token", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Get access token interactively or silently.
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string email, bool silentOnly = false)
        {
            // Static helper for obtaining a token before any provider exists, for example to pass
            // to ConnectAsync.
            return await MitarenOAuthHelper.GetOutlookTokenAsync(email, silentOnly);
        }

        #region Helpers

        /// <summary>
        /// Resolves a folder name to an ID Graph accepts in URLs: well-known names map to Graph's
        /// fixed aliases, anything else is looked up by display name. Returns null when nothing
        /// matches.
        /// </summary>
        private async Task<string> GetFolderIdAsync(string folderName, CancellationToken cancellationToken)
        {
            // Standard folder ID mappings
            var standardFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "inbox", "inbox" },
                { "drafts", "drafts" },
                { "sent", "sentitems" },
                { "sentitems", "sentitems" },
                { "sent items", "sentitems" },
                { "deleted", "deleteditems" },
                { "deleteditems", "deleteditems" },
                { "deleted items", "deleteditems" },
                { "trash", "deleteditems" },
                { "junk", "junkemail" },
                { "junkemail", "junkemail" },
                { "spam", "junkemail" },
                { "archive", "archive" }
            };

            // The lookup ignores case, so "Sent", "SENT" and "sent items" all give "sentitems"
            // without a network call.
            if (standardFolders.TryGetValue(folderName, out string wellKnownId))
            {
                return wellKnownId;
            }

            // Look up custom folder by name
            var folders = await ListFoldersAsync(cancellationToken);
            // Takes the first display-name match, ignoring case, among the folders returned by
            // ListFoldersAsync. Two folders with the same name give the first one.
            return folders.FirstOrDefault(f => f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        /// <summary>
        /// Maps one Graph message JSON object to MailMessage. Missing properties fall back to null,
        /// false or defaults, so it handles both full items and the partial items that delta
        /// returns.
        /// </summary>
        private MailMessage ConvertToMailMessage(JToken item, string folderName)
        {
            var message = new MailMessage
            {
                Id = item["id"]?.ToString(),
                MessageId = item["internetMessageId"]?.ToString(),
                FolderId = folderName,
                Subject = item["subject"]?.ToString(),
                Preview = item["bodyPreview"]?.ToString(),
                IsRead = item["isRead"]?.Value<bool>() ?? false,
                IsFlagged = item["flag"]?["flagStatus"]?.ToString() == "flagged",
                IsDraft = item["isDraft"]?.Value<bool>() ?? false,
                HasAttachments = item["hasAttachments"]?.Value<bool>() ?? false,
                Priority = item["importance"]?.ToString() == "high" ? 1 : 3
            };

            // Parse dates
            var receivedDateToken = item["receivedDateTime"];
            // Skips both an absent property and an explicit JSON null. In either case ReceivedDate
            // stays empty, which the partial-item check in the delta loop relies on.
            if (receivedDateToken != null && receivedDateToken.Type != JTokenType.Null)
            {
                try
                {
                    // The explicit cast handles values the parser has already read as dates as
                    // well as ISO 8601 strings. Any value it cannot convert throws into the empty
                    // catch.
                    var dateOffset = (DateTimeOffset)receivedDateToken;
                    message.ReceivedDate = dateOffset;
                    message.Date = dateOffset;
                }
                catch
                {
                    // Leave the dates unset if the value cannot be converted
                }
            }

            // Parse from
            var fromAddress = item["from"]?["emailAddress"];
            // Only a present from.emailAddress creates a sender. Otherwise From stays null, as for
            // partial delta items.
            if (fromAddress != null)
            {
                message.From = new MailAddress(
                    fromAddress["address"]?.ToString(),
                    fromAddress["name"]?.ToString()
                );
            }

            // Parse to recipients
            var toRecipients = item["toRecipients"] as JArray;
            // Recipients are appended to the existing To list, so a null To collection on a new
            // MailMessage would throw here.
            if (toRecipients != null)
            {
                foreach (var recipient in toRecipients)
                {
                    var addr = recipient["emailAddress"];
                    message.To.Add(new MailAddress(
                        addr?["address"]?.ToString(),
                        addr?["name"]?.ToString()
                    ));
                }
            }

            // Parse cc recipients
            var ccRecipients = item["ccRecipients"] as JArray;
            if (ccRecipients != null)
            {
                foreach (var recipient in ccRecipients)
                {
                    var addr = recipient["emailAddress"];
                    message.Cc.Add(new MailAddress(
                        addr?["address"]?.ToString(),
                        addr?["name"]?.ToString()
                    ));
                }
            }

            // Parse reply-to
            var replyToArray = item["replyTo"] as JArray;
            // Only the first reply-to address is kept, because ReplyTo holds a single address.
            if (replyToArray != null && replyToArray.Count > 0)
            {
                // An entry without emailAddress leaves ReplyTo unset rather than creating an empty
                // address.
                var replyTo = replyToArray[0]["emailAddress"];
                if (replyTo != null)
                {
                    message.ReplyTo = new MailAddress(
                        replyTo["address"]?.ToString(),
                        replyTo["name"]?.ToString()
                    );
                }
            }

            return message;
        }

        /// <summary>
        /// Classifies a folder by its display name, not by ID. Only the English names listed map to
        /// a type; everything else, including localized names, is Other. Example: "Junk Email"
        /// lowercases to "junk email" and gives Spam.
        /// </summary>
        private MailFolderType GetFolderType(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                return MailFolderType.Other;

            // Lowercasing with invariant rules makes the comparisons case-insensitive regardless
            // of the current culture.
            var lower = folderName.ToLowerInvariant();
            if (lower == "inbox") return MailFolderType.Inbox;
            if (lower == "sent items" || lower == "sentitems") return MailFolderType.Sent;
            if (lower == "drafts") return MailFolderType.Drafts;
            if (lower == "deleted items" || lower == "deleteditems") return MailFolderType.Trash;
            if (lower == "junk email" || lower == "junkemail") return MailFolderType.Spam;
            if (lower == "archive") return MailFolderType.Archive;

            return MailFolderType.Other;
        }

        /// <summary>
        /// Virtual so a subclass can intercept errors. With no subscribers the event is skipped
        /// because of the null-conditional invoke.
        /// </summary>
        protected virtual void OnError(string errorCode, string message, Exception exception, bool isRecoverable)
        {
            Error?.Invoke(this, new MailProviderErrorEventArgs
            {
                ErrorCode = errorCode,
                Message = message,
                Exception = exception,
                IsRecoverable = isRecoverable
            });
        }

        /// <summary>
        /// Raised on connect success and failure and on disconnect. Disconnect raises it even when
        /// the provider was already disconnected.
        /// </summary>
        protected virtual void OnConnectionStateChanged(bool isConnected, string reason)
        {
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs
            {
                IsConnected = isConnected,
                Reason = reason
            });
        }

        /// <summary>
        /// Called before each public operation's try block, so the exception reaches the caller
        /// directly, without an Error event.
        /// </summary>
        private void EnsureConnected()
        {
            // False after DisconnectAsync, after Dispose, and before a successful ConnectAsync.
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected. Call ConnectAsync first.");
            }
        }

        /// <summary>
        /// Execute an HTTP request with retry logic and exponential backoff.
        /// Handles HTTP 429 (RetryAfter), 5xx errors, and network timeouts.
        /// Includes hard timeout to prevent UI hangs from antivirus or network issues.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteWithRetryAsync(string url, CancellationToken cancellationToken)
        {
            // attempt counts requests made, including throttled ones. delayMs doubles only after
            // 5xx or network failures, not after 429.
            int attempt = 0;
            int delayMs = InitialRetryDelayMs;

            while (true)
            {
                // Each pass makes one GET. The loop exits only by returning a response or
                // throwing.
                attempt++;

                // Create linked token source with hard timeout for this attempt
                using (var hardTimeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(HardTimeoutSeconds)))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, hardTimeoutCts.Token))
                {
                    try
                    {
                        // The linked token cancels on either the caller's token or this attempt's
                        // 90 s deadline, and a fresh deadline is created for each attempt.
                        var response = await _httpClient.GetAsync(url, linkedCts.Token);

                        // HTTP 429 - Too Many Requests
                        if ((int)response.StatusCode == 429)
                        {
                            // Uses the Retry-After delta when present, otherwise the current
                            // backoff. Example: a 429 without Retry-After on the first attempt
                            // waits 1000 / 1000.0 = 1.0 s, and because delayMs is not doubled
                            // here, every later 429 without the header also waits 1 s.
                            double waitTime = response.Headers.RetryAfter?.Delta?.TotalSeconds ?? (delayMs / 1000.0);
                            System.Diagnostics.Debug.WriteLine($"[Graph] Throttled (429). Waiting {waitTime:F1}s before retry {attempt}/{MaxRetries}");

                            // Cap the wait time
                            if (waitTime > 120) waitTime = 120;

                            // Store global throttle so other threads honor this wait
                            lock (_throttleLock)
                            {
                                // Records the deadline for other callers through
                                // GetThrottleWaitTime, keeping whichever end time is later.
                                // Example: a 30 s wait recorded while 60 s remain from an earlier
                                // 429 leaves the earlier deadline in place.
                                var throttleUntil = DateTime.Now.AddSeconds(waitTime);
                                if (throttleUntil > _throttledUntil)
                                    _throttledUntil = throttleUntil;
                            }

                            // This wait honours only the caller's token, not the 90 s per-attempt
                            // deadline. It also runs after the final attempt, before the 429
                            // response is returned.
                            await Task.Delay((int)(waitTime * 1000), cancellationToken);

                            // After three 429s the 429 response itself is returned; the callers'
                            // EnsureSuccessStatusCode then throws.
                            if (attempt >= MaxRetries)
                                return response; // Return the 429 response after max retries

                            continue;
                        }

                        // Success or non-retryable error - return immediately
                        if (response.IsSuccessStatusCode ||
                            response.StatusCode == System.Net.HttpStatusCode.NotFound ||
                            response.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                            (int)response.StatusCode >= 400 && (int)response.StatusCode < 500)
                        {
                            // All 4xx statuses, including 404 and 401, come back at once without
                            // retry, because resending the same request would not change the
                            // outcome.
                            return response;
                        }

                        // 5xx server errors - retry if under max attempts
                        if (attempt >= MaxRetries)
                            return response;

                        // Only 5xx and other non-2xx, non-4xx statuses reach here. Example: two
                        // 503s wait 1000 ms and then 2000 ms, and a third 503 is returned.
                        System.Diagnostics.Debug.WriteLine($"[Graph] Retryable error ({response.StatusCode}). Waiting {delayMs}ms before retry {attempt}/{MaxRetries}");
                        await Task.Delay(delayMs, cancellationToken);
                        delayMs = Math.Min(delayMs * 2, MaxRetryDelayMs); // Exponential backoff
                    }
                    catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        // Hard timeout reached (likely antivirus or network issue) - don't retry
                        System.Diagnostics.Debug.WriteLine($"[Graph] Hard timeout ({HardTimeoutSeconds}s) reached for {url}");
                        // Reached for any cancellation the caller did not ask for, which includes
                        // the client's own 60 s timeout as well as the 90 s per-attempt token. It
                        // is not retried. A caller-requested cancellation skips this filter and
                        // propagates as a TaskCanceledException.
                        throw new HttpRequestException($"Graph API request timed out after {HardTimeoutSeconds} seconds. This may indicate an antivirus issue or network blocking. Please ensure {url} is allowed and try again.");
                    }
                    catch (HttpRequestException ex) when (attempt < MaxRetries)
                    {
                        // Network failures are retried on attempts 1 and 2. On the third attempt
                        // the filter is false, so the HttpRequestException propagates to the
                        // caller.
                        System.Diagnostics.Debug.WriteLine($"[Graph] Network error: {ex.Message}. Waiting {delayMs}ms before retry {attempt}/{MaxRetries}");
                        await Task.Delay(delayMs, cancellationToken);
                        delayMs = Math.Min(delayMs * 2, MaxRetryDelayMs); // Exponential backoff
                    }
                }
            }
        }

        /// <summary>
        /// Get the remaining throttle wait time from a previous 429 response.
        /// Returns TimeSpan.Zero if not throttled.
        /// </summary>
        public static TimeSpan GetThrottleWaitTime()
        {
            // Returns how long remains until the shared deadline, or zero once it has passed.
            // Callers can use this to wait before starting another round of requests.
            lock (_throttleLock)
            {
                // Uses local time to match how the deadline was written. The clock is read twice,
                // so the returned span can be slightly shorter than the gap at the moment of the
                // check.
                if (DateTime.Now < _throttledUntil)
                    return _throttledUntil - DateTime.Now;
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Force a global throttle for all Graph provider instances.
        /// </summary>
        public static void SetGlobalThrottle(TimeSpan duration)
        {
            // Lets code outside a 429 response impose a pause on every instance. Like the 429
            // path, it can only push the deadline later, never shorten it.
            lock (_throttleLock)
            {
                // A zero or negative duration gives a time at or before now, which never replaces
                // a later deadline.
                var throttleUntil = DateTime.Now.Add(duration);
                if (throttleUntil > _throttledUntil)
                    _throttledUntil = throttleUntil;
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// After this, IsConnected is false and every public mail operation throws
        /// InvalidOperationException. A second call is harmless because the client reference is
        /// null.
        /// </summary>
        public void Dispose()
        {
            // Clearing the reference after disposal is what makes IsConnected report false, even
            // if _isConnected were set again.
            _httpClient?.Dispose();
            _httpClient = null;
            _isConnected = false;
        }

        #endregion
    }
}
