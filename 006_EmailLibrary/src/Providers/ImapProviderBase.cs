/*
 * Wraps a MailKit ImapClient and an SmtpClient created on first send to read, flag, move, delete
 * and send mail for one account signed in with an OAuth2 access token. ConnectAsync must succeed
 * first: it replaces the IMAP client and records the email and token that sending later reuses,
 * and the folder and message methods call EnsureConnected. Each message operation finds a folder
 * by name, opens it, acts on one message by its IMAP UID string, and closes the folder in a
 * finally block. Failures go to the Error event and are then rethrown, except in ConnectAsync and
 * SendMessageAsync, which return false. Subclasses supply identity and token refresh, and may
 * refine how folders are classified.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Security;
using MailKit.Search;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Base implementation for IMAP email providers.
    /// </summary>
    public abstract class ImapProviderBase : IMailProvider, IDisposable
    {
        private readonly object _syncLock = new object();
        
        /// <summary>
        /// Replaced on every ConnectAsync call after the previous instance is released; null before
        /// the first connect and again after Dispose.
        /// </summary>
        protected ImapClient _imapClient;
        /// <summary>
        /// Created on the first send, or when the previous one is no longer connected, and
        /// authenticated with ConnectedEmail and _currentToken rather than with a token passed in.
        /// </summary>
        protected SmtpClient _smtpClient;
        protected readonly MailProviderConfiguration _config;
        /// <summary>
        /// Set by ConnectAsync and by subclass refreshes (the Gmail provider stores each non-empty
        /// refreshed token here); SendMessageAsync reads it when its SMTP client is not yet
        /// authenticated.
        /// </summary>
        protected string _currentToken;
        protected DateTime _tokenExpiry;
        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Unique identifier for this provider type (e.g., "gmail", "outlook", "imap")
        /// </summary>
        public abstract string ProviderId { get; }

        /// <summary>
        /// Display name for this provider (e.g., "Gmail", "Outlook.com")
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Refreshes the OAuth access token
        /// </summary>
        public abstract Task<string> RefreshTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default);

        protected ImapProviderBase(MailProviderConfiguration config)
        {
            // A null configuration throws here at construction, so every later member can read
            // _config without checking it.
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Whether currently connected to an IMAP server
        /// </summary>
        public bool IsConnected => _imapClient?.IsConnected == true && _imapClient?.IsAuthenticated == true;

        /// <summary>
        /// Whether the server supports IMAP IDLE for push notifications
        /// </summary>
        public bool SupportsIdle => _imapClient?.Capabilities.HasFlag(ImapCapabilities.Idle) ?? false;

        /// <summary>
        /// Email address of connected account
        /// </summary>
        public string ConnectedEmail { get; protected set; }

        #region Events

        /// <summary>
        /// Raised from each catch block below before that method rethrows or returns false, so a
        /// listener sees failures even when the caller swallows the exception.
        /// </summary>
        public event EventHandler<MailProviderErrorEventArgs> Error;
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<NewMessagesEventArgs> NewMessagesDetected;

        /// <summary>
        /// In this class IsRecoverable is false only for disconnect failures; every other call site
        /// passes true.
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
        /// Raised from ConnectAsync and DisconnectAsync, and through OnImapDisconnected whenever
        /// the current IMAP client reports a requested or unexpected disconnect.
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
        /// NewMessageIds stays null when the caller has no ids to report.
        /// </summary>
        protected virtual void OnNewMessagesDetected(string folderName, int newCount, IReadOnlyList<string> messageIds = null)
        {
            NewMessagesDetected?.Invoke(this, new NewMessagesEventArgs
            {
                FolderName = folderName,
                NewCount = newCount,
                NewMessageIds = messageIds
            });
        }

        #endregion

        #region Connection

        /// <summary>
        /// Returns true only after both the network connection and XOAUTH2 authentication succeed;
        /// any exception, including cancellation, is reported and turned into false rather than
        /// thrown.
        /// </summary>
        public virtual async Task<bool> ConnectAsync(string email, string accessToken, CancellationToken cancellationToken = default)
        {
            try
            {
                // A new client is created on every call. The old one is detached, disconnected
                // and disposed first.
                await ReleaseImapClientAsync(cancellationToken);
                _imapClient = new ImapClient();
                // TimeoutSeconds is converted to the milliseconds that ImapClient.Timeout expects:
                // the default 30 becomes 30000.
                _imapClient.Timeout = _config.TimeoutSeconds * 1000;
                
                // Subscribed before connecting so that a drop at any later point raises
                // ConnectionStateChanged; ReleaseImapClientAsync removes the handler again before
                // the client is discarded.
                _imapClient.Disconnected += OnImapDisconnected;

                // UseSsl chooses TLS from the first byte, as on port 993, over a plain connection
                // upgraded with STARTTLS; with the StartTls option MailKit fails the connect if
                // the server cannot upgrade.
                await _imapClient.ConnectAsync(_config.ImapHost, _config.ImapPort, 
                    _config.UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls, 
                    cancellationToken);

                // The OAuth2 SASL mechanism sends the email as the user and the access token as
                // the bearer credential; no password is involved.
                var oauth2 = new SaslMechanismOAuth2(email, accessToken);
                await _imapClient.AuthenticateAsync(oauth2, cancellationToken);

                // Email and token are stored only after authentication succeeds, so a failed
                // connect keeps the previous values while _imapClient already holds the new,
                // unauthenticated client and IsConnected reports false.
                ConnectedEmail = email;
                _currentToken = accessToken;
                
                OnConnectionStateChanged(true, "Connected successfully");
                return true;
            }
            catch (Exception ex)
            {
                // The caller gets false, and listeners get both a recoverable error and a
                // disconnected state that carries the exception message.
                OnError("CONNECTION_FAILED", $"Failed to connect to {_config.ImapHost}", ex, true);
                OnConnectionStateChanged(false, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Detaches, disconnects and disposes the current client, if any, before a new one
        /// replaces it.
        /// </summary>
        protected async Task ReleaseImapClientAsync(CancellationToken cancellationToken)
        {
            // With no client yet, as on the first connect, there is nothing to release.
            if (_imapClient == null) return;
            // The handler is detached before disconnecting so that tearing down the old client
            // raises no disconnected notification in the middle of a reconnect.
            _imapClient.Disconnected -= OnImapDisconnected;
            // The true argument asks MailKit to send LOGOUT before closing the socket; any error
            // from it is ignored because the client is disposed next either way.
            try { if (_imapClient.IsConnected) await _imapClient.DisconnectAsync(true, cancellationToken); } catch { }
            // The field still points at the disposed client afterwards; ConnectAsync overwrites it
            // on its next line.
            _imapClient.Dispose();
        }

        /// <summary>
        /// e.IsRequested tells a disconnect this code asked for apart from a drop by the server or
        /// the network.
        /// </summary>
        protected void OnImapDisconnected(object sender, DisconnectedEventArgs e)
        {
            OnConnectionStateChanged(false, e.IsRequested ? "Disconnected by request" : "Connection lost");
        }

        /// <summary>
        /// Disconnects IMAP and then SMTP but disposes neither, so ConnectAsync or Dispose can
        /// still release them; if the IMAP disconnect throws, the SMTP disconnect and the state
        /// event are skipped and only a non-recoverable error is raised, with nothing thrown.
        /// </summary>
        public virtual async Task DisconnectAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                if (_imapClient?.IsConnected == true)
                {
                    await _imapClient.DisconnectAsync(true, cancellationToken);
                }
                
                if (_smtpClient?.IsConnected == true)
                {
                    await _smtpClient.DisconnectAsync(true, cancellationToken);
                }
                
                OnConnectionStateChanged(false, "Disconnected by request");
            }
            catch (Exception ex)
            {
                OnError("DISCONNECT_FAILED", "Error during disconnect", ex, false);
            }
        }

        #endregion

        #region Folders

        /// <summary>
        /// Lists every folder in the first personal namespace, subscribed or not, and opens each
        /// one to read its counts, so the cost is one open and one STATUS round trip per folder.
        /// </summary>
        public virtual async Task<IReadOnlyList<MailFolder>> ListFoldersAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            var folders = new List<MailFolder>();
            
            try
            {
                // Indexing [0] throws if the server reports no personal namespace; that exception
                // is reported and rethrown like any other.
                var personal = _imapClient.PersonalNamespaces[0];
                var allFolders = await _imapClient.GetFoldersAsync(personal, false, cancellationToken);

                foreach (var folder in allFolders)
                {
                    // Folders are converted one after another because a single ImapClient carries
                    // one command at a time; a folder that cannot be opened still appears in the
                    // list, with zero counts.
                    var mailFolder = await ConvertToMailFolderAsync(folder, cancellationToken);
                    folders.Add(mailFolder);
                }
            }
            catch (Exception ex)
            {
                OnError("LIST_FOLDERS_FAILED", "Failed to list folders", ex, true);
                throw;
            }

            return folders;
        }

        #endregion

        #region Messages

        /// <summary>
        /// Pages through a folder newest first: offset skips that many of the newest messages and
        /// count limits the page; the folder is opened read-only and closed in finally, also on the
        /// early returns.
        /// </summary>
        public virtual async Task<IReadOnlyList<MailMessage>> FetchMessagesAsync(string folderName, int count, int offset = 0, CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            var messages = new List<MailMessage>();
            
            try
            {
                var folder = await GetFolderAsync(folderName, cancellationToken);
                // An unknown folder name yields an empty list, not an error.
                if (folder == null) return messages;

                await folder.OpenAsync(FolderAccess.ReadOnly, cancellationToken);
                
                try
                {
                    var totalMessages = folder.Count;
                    if (totalMessages == 0) return messages;

                    // Calculate range (newest first)
                    var startIndex = Math.Max(0, totalMessages - offset - count);
                    // With 100 messages, offset 10 and count 20, start is max(0, 70) = 70 and end
                    // is 89, twenty zero-based sequence indexes; with 5 messages, offset 3 and
                    // count 10, start clamps to 0 and end is 1, giving two.
                    var endIndex = totalMessages - offset - 1;
                    
                    // An offset at or beyond the folder size, or a count of zero, puts start past
                    // end: 5 messages with offset 10 give end -6, and 100 messages with offset 10
                    // and count 0 give start 90 and end 89, so both return empty.
                    if (startIndex > endIndex) return messages;

                    // BodyStructure is requested because MailKit derives summary.Attachments from
                    // it, which ConvertToMailMessage uses for HasAttachments; UniqueId supplies
                    // the Id that callers pass back to the single-message methods. Results come in
                    // ascending sequence order, which the loop below reverses.
                    var summaries = await folder.FetchAsync(startIndex, endIndex, 
                        MessageSummaryItems.UniqueId | 
                        MessageSummaryItems.Flags | 
                        MessageSummaryItems.Envelope | 
                        MessageSummaryItems.Size |
                        MessageSummaryItems.PreviewText |
                        MessageSummaryItems.BodyStructure, cancellationToken);

                    // Reverse to get newest first
                    foreach (var summary in summaries.Reverse())
                    {
                        var mailMessage = ConvertToMailMessage(summary, folderName);
                        messages.Add(mailMessage);
                    }
                }
                finally
                {
                    // Closing with false does not expunge, so reading a folder never removes
                    // messages flagged Deleted.
                    await folder.CloseAsync(false, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                OnError("FETCH_MESSAGES_FAILED", $"Failed to fetch messages from {folderName}", ex, true);
                throw;
            }

            return messages;
        }

        /// <summary>
        /// Downloads the whole MIME message, bodies and attachments included, and converts it; an
        /// unknown folder yields null.
        /// </summary>
        public virtual async Task<MailMessage> FetchMessageAsync(string folderName, string messageId, CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            try
            {
                var folder = await GetFolderAsync(folderName, cancellationToken);
                if (folder == null) return null;

                await folder.OpenAsync(FolderAccess.ReadOnly, cancellationToken);
                
                try
                {
                    // messageId must be the decimal UID string produced by ConvertToMailMessage,
                    // and any other text makes uint.Parse throw, which is reported and rethrown; a
                    // UID is only meaningful in the folder it came from, so folderName must name
                    // that folder.
                    var uid = new UniqueId(uint.Parse(messageId));
                    // The folder was opened read-only, so fetching the body here leaves the Seen
                    // flag unchanged on the server.
                    var message = await folder.GetMessageAsync(uid, cancellationToken);
                    
                    return ConvertMimeMessageToMailMessage(message, messageId, folderName);
                }
                finally
                {
                    await folder.CloseAsync(false, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                OnError("FETCH_MESSAGE_FAILED", $"Failed to fetch message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Does not call EnsureConnected: it reuses ConnectedEmail and _currentToken from an
        /// earlier ConnectAsync or token refresh, and reports failure as false instead of throwing.
        /// </summary>
        public virtual async Task<bool> SendMessageAsync(MailMessage message, CancellationToken cancellationToken = default)
        {
            try
            {
                // Ensure SMTP client is connected
                if (_smtpClient == null || !_smtpClient.IsConnected)
                {
                    _smtpClient = new SmtpClient();
                    _smtpClient.Timeout = _config.TimeoutSeconds * 1000;
                    
                    // SMTP always uses STARTTLS, whatever UseSsl says, which suits a submission
                    // port such as 587 rather than one that expects TLS from the first byte.
                    await _smtpClient.ConnectAsync(_config.SmtpHost, _config.SmtpPort, 
                        SecureSocketOptions.StartTls, cancellationToken);
                    
                }

                // A client that is still connected keeps its authenticated session, so the token
                // is sent once per SMTP connection, and a token refreshed later takes effect only
                // after a reconnect.
                if (!_smtpClient.IsAuthenticated)
                {
                    var oauth2 = new SaslMechanismOAuth2(ConnectedEmail, _currentToken);
                    await _smtpClient.AuthenticateAsync(oauth2, cancellationToken);
                }

                // Conversion errors, such as an attachment content type that cannot be parsed,
                // land in the same catch and also return false.
                var mimeMessage = ConvertToMimeMessage(message);
                await _smtpClient.SendAsync(mimeMessage, cancellationToken);
                
                return true;
            }
            catch (Exception ex)
            {
                OnError("SEND_MESSAGE_FAILED", "Failed to send message", ex, true);
                return false;
            }
        }

        /// <summary>
        /// Adds or removes only the Seen flag and leaves other flags alone; the folder is opened
        /// read-write because a flag change is a write, and an unknown folder returns with no error
        /// and no change.
        /// </summary>
        public virtual async Task SetMessageReadStatusAsync(string folderName, string messageId, bool isRead, CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            try
            {
                var folder = await GetFolderAsync(folderName, cancellationToken);
                if (folder == null) return;

                await folder.OpenAsync(FolderAccess.ReadWrite, cancellationToken);
                
                try
                {
                    // Same UID rule as FetchMessageAsync: the decimal UID string from this folder,
                    // or uint.Parse throws.
                    var uid = new UniqueId(uint.Parse(messageId));
                    
                    // The true argument makes the flag change silent, so the server does not send
                    // the updated flags back.
                    if (isRead)
                        await folder.AddFlagsAsync(uid, MessageFlags.Seen, true, cancellationToken);
                    else
                        await folder.RemoveFlagsAsync(uid, MessageFlags.Seen, true, cancellationToken);
                }
                finally
                {
                    await folder.CloseAsync(false, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                OnError("SET_READ_STATUS_FAILED", $"Failed to set read status for message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Both names are resolved first, each with its own folder listing; if either is unknown
        /// the call returns without error and the message stays put. Only the source needs to be
        /// open, since the destination is named in the move command.
        /// </summary>
        public virtual async Task MoveMessageAsync(string sourceFolderName, string destinationFolderName, 
            string messageId, CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            try
            {
                var sourceFolder = await GetFolderAsync(sourceFolderName, cancellationToken);
                var destFolder = await GetFolderAsync(destinationFolderName, cancellationToken);

                if (sourceFolder == null || destFolder == null) return;

                await sourceFolder.OpenAsync(FolderAccess.ReadWrite, cancellationToken);
                
                try
                {
                    var uid = new UniqueId(uint.Parse(messageId));
                    await sourceFolder.MoveToAsync(uid, destFolder, cancellationToken);
                }
                finally
                {
                    await sourceFolder.CloseAsync(false, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                OnError("MOVE_MESSAGE_FAILED", $"Failed to move message {messageId}", ex, true);
                throw;
            }
        }

        /// <summary>
        /// A permanent delete flags and expunges; otherwise the message goes to the first folder
        /// that GetTrashFolderAsync recognises, or, with none found, is only flagged Deleted and
        /// stays in the folder until something expunges it.
        /// </summary>
        public virtual async Task DeleteMessageAsync(string folderName, string messageId, 
            bool permanent = false, CancellationToken cancellationToken = default)
        {
            EnsureConnected();

            try
            {
                var folder = await GetFolderAsync(folderName, cancellationToken);
                if (folder == null) return;

                await folder.OpenAsync(FolderAccess.ReadWrite, cancellationToken);
                
                try
                {
                    var uid = new UniqueId(uint.Parse(messageId));
                    
                    if (permanent)
                    {
                        await folder.AddFlagsAsync(uid, MessageFlags.Deleted, true, cancellationToken);
                        // Without a UID list, EXPUNGE removes every message in this folder that
                        // carries the Deleted flag, including ones flagged earlier, not only the
                        // one just flagged.
                        await folder.ExpungeAsync(cancellationToken);
                    }
                    else
                    {
                        // Move to trash
                        var trashFolder = await GetTrashFolderAsync(cancellationToken);
                        if (trashFolder != null)
                        {
                            await folder.MoveToAsync(uid, trashFolder, cancellationToken);
                        }
                        else
                        {
                            // No trash folder, just mark as deleted
                            await folder.AddFlagsAsync(uid, MessageFlags.Deleted, true, cancellationToken);
                        }
                    }
                }
                finally
                {
                    // Closing without expunge keeps a message that was only flagged Deleted in the
                    // folder.
                    await folder.CloseAsync(false, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                OnError("DELETE_MESSAGE_FAILED", $"Failed to delete message {messageId}", ex, true);
                throw;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// INBOX is matched ignoring case and returned from the client's own Inbox property, since
        /// IMAP treats that one name case-insensitively.
        /// </summary>
        protected virtual async Task<IMailFolder> GetFolderAsync(string folderName, CancellationToken cancellationToken = default)
        {
            if (folderName.Equals("INBOX", StringComparison.OrdinalIgnoreCase))
            {
                return _imapClient.Inbox;
            }

            // Any other name lists the whole first personal namespace again, and the first folder
            // whose short Name or FullName equals folderName wins; if two folders share a short
            // name under different parents, the one listed first is returned. A null folderName
            // throws at the Equals call above.
            var personal = _imapClient.PersonalNamespaces[0];
            var folders = await _imapClient.GetFoldersAsync(personal, false, cancellationToken);

            return folders.FirstOrDefault(f => 
                f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase) ||
                f.FullName.Equals(folderName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Trash is found by name only, not by the special-use attribute; the first folder in
        /// listing order whose Name or FullName matches any of the names, ignoring case, wins, and
        /// a Gmail "[Gmail]/Trash" matches both by FullName and by its short name "Trash".
        /// </summary>
        protected virtual async Task<IMailFolder> GetTrashFolderAsync(CancellationToken cancellationToken = default)
        {
            var personal = _imapClient.PersonalNamespaces[0];
            var folders = await _imapClient.GetFoldersAsync(personal, false, cancellationToken);

            // Common trash folder names
            var trashNames = new[] { "Trash", "Deleted Items", "Deleted", "[Gmail]/Trash" };
            
            return folders.FirstOrDefault(f => 
                trashNames.Any(n => 
                    f.Name.Equals(n, StringComparison.OrdinalIgnoreCase) ||
                    f.FullName.Equals(n, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Counts stay 0 when the folder cannot be opened, for example one marked NoSelect, and the
        /// rest of the record is still built.
        /// </summary>
        protected virtual async Task<MailFolder> ConvertToMailFolderAsync(IMailFolder folder, CancellationToken cancellationToken = default)
        {
            var totalCount = 0;
            var unreadCount = 0;

            try
            {
                await folder.OpenAsync(FolderAccess.ReadOnly, cancellationToken);
                totalCount = folder.Count;
                // Opening fills in the count, not the unread count: that is asked for.
                await folder.StatusAsync(StatusItems.Unread, cancellationToken);
                unreadCount = folder.Unread;
                // Closing without expunge, so listing folders never removes messages.
                await folder.CloseAsync(false, cancellationToken);
            }
            catch
            {
                // Some folders can't be opened
            }

            // Id and FullName both hold the server's full path, which GetFolderAsync accepts back
            // as a folder name; IsSelectable needs the folder to exist and not carry NoSelect.
            return new MailFolder
            {
                Id = folder.FullName,
                Name = folder.Name,
                FullName = folder.FullName,
                TotalCount = totalCount,
                UnreadCount = unreadCount,
                FolderType = GetFolderType(folder),
                IsSelectable = folder.Exists && !folder.Attributes.HasFlag(FolderAttributes.NoSelect)
            };
        }

        /// <summary>
        /// Special-use attributes are tested before names and the first match wins, so a folder
        /// marked as Sent is Sent whatever it is called.
        /// </summary>
        protected virtual MailFolderType GetFolderType(IMailFolder folder)
        {
            // Check special folder attributes
            if (folder.Attributes.HasFlag(FolderAttributes.Inbox))
                return MailFolderType.Inbox;
            if (folder.Attributes.HasFlag(FolderAttributes.Sent))
                return MailFolderType.Sent;
            if (folder.Attributes.HasFlag(FolderAttributes.Drafts))
                return MailFolderType.Drafts;
            if (folder.Attributes.HasFlag(FolderAttributes.Trash))
                return MailFolderType.Trash;
            if (folder.Attributes.HasFlag(FolderAttributes.Junk))
                return MailFolderType.Spam;
            if (folder.Attributes.HasFlag(FolderAttributes.Archive))
                return MailFolderType.Archive;
            if (folder.Attributes.HasFlag(FolderAttributes.Flagged))
                return MailFolderType.Starred;
            if (folder.Attributes.HasFlag(FolderAttributes.All))
                return MailFolderType.All;

            // Check by name
            var nameLower = folder.Name.ToLowerInvariant();
            // The name checks look for substrings of the short name, in this order: "Sent Drafts"
            // becomes Sent because sent is tested before draft, and "Deleted Junk" becomes Trash;
            // Important is recognised here by name only.
            if (nameLower.Contains("inbox")) return MailFolderType.Inbox;
            if (nameLower.Contains("sent")) return MailFolderType.Sent;
            if (nameLower.Contains("draft")) return MailFolderType.Drafts;
            if (nameLower.Contains("trash") || nameLower.Contains("deleted")) return MailFolderType.Trash;
            if (nameLower.Contains("spam") || nameLower.Contains("junk")) return MailFolderType.Spam;
            if (nameLower.Contains("archive")) return MailFolderType.Archive;
            if (nameLower.Contains("important")) return MailFolderType.Important;
            if (nameLower.Contains("starred") || nameLower.Contains("flagged")) return MailFolderType.Starred;

            return MailFolderType.Other;
        }

        /// <summary>
        /// Builds a light message from a fetched summary without bodies: Id is the UID as a string,
        /// Size falls back to 0, missing flags count as false and a missing subject becomes "(No
        /// Subject)".
        /// </summary>
        protected virtual MailMessage ConvertToMailMessage(IMessageSummary summary, string folderName)
        {
            var message = new MailMessage
            {
                Id = summary.UniqueId.ToString(),
                MessageId = summary.Envelope?.MessageId,
                FolderId = folderName,
                Subject = summary.Envelope?.Subject ?? "(No Subject)",
                Date = summary.Envelope?.Date,
                Size = summary.Size ?? 0,
                Preview = summary.PreviewText,
                IsRead = summary.Flags?.HasFlag(MessageFlags.Seen) ?? false,
                IsFlagged = summary.Flags?.HasFlag(MessageFlags.Flagged) ?? false,
                IsDraft = summary.Flags?.HasFlag(MessageFlags.Draft) ?? false,
                IsReplied = summary.Flags?.HasFlag(MessageFlags.Answered) ?? false,
                HasAttachments = summary.Attachments?.Any() ?? false
            };

            // Set From address
            if (summary.Envelope?.From?.Count > 0)
            {
                // Only the first sender is kept; a group address has no single Address, so its
                // ToString text takes the place of the email.
                var from = summary.Envelope.From[0];
                message.From = new MailAddress(
                    (from as MailboxAddress)?.Address ?? from.ToString(),
                    from.Name);
            }

            // Set To addresses
            if (summary.Envelope?.To != null)
            {
                // OfType keeps only mailbox addresses, so group entries in To and Cc are dropped
                // rather than expanded.
                foreach (var to in summary.Envelope.To.OfType<MailboxAddress>())
                {
                    message.To.Add(new MailAddress(to.Address, to.Name));
                }
            }

            // Set Cc addresses
            if (summary.Envelope?.Cc != null)
            {
                foreach (var cc in summary.Envelope.Cc.OfType<MailboxAddress>())
                {
                    message.Cc.Add(new MailAddress(cc.Address, cc.Name));
                }
            }

            // Set ReplyTo
            if (summary.Envelope?.ReplyTo?.Count > 0)
            {
                var replyTo = summary.Envelope.ReplyTo[0];
                message.ReplyTo = new MailAddress(
                    (replyTo as MailboxAddress)?.Address ?? replyTo.ToString(),
                    replyTo.Name);
            }

            return message;
        }

        /// <summary>
        /// Converts a fully downloaded message; unlike the summary path it fills the text and HTML
        /// bodies and attachment content, and HasAttachments follows from the attachments actually
        /// collected.
        /// </summary>
        protected virtual MailMessage ConvertMimeMessageToMailMessage(MimeMessage mimeMessage, string id, string folderName)
        {
            var message = new MailMessage
            {
                Id = id,
                MessageId = mimeMessage.MessageId,
                FolderId = folderName,
                Subject = mimeMessage.Subject ?? "(No Subject)",
                Date = mimeMessage.Date,
                TextBody = mimeMessage.TextBody,
                HtmlBody = mimeMessage.HtmlBody
            };

            // Set From
            if (mimeMessage.From?.Count > 0)
            {
                var from = mimeMessage.From[0];
                message.From = new MailAddress(
                    (from as MailboxAddress)?.Address ?? from.ToString(),
                    from.Name);
            }

            // Set To
            foreach (var to in mimeMessage.To.OfType<MailboxAddress>())
            {
                message.To.Add(new MailAddress(to.Address, to.Name));
            }

            // Set Cc
            foreach (var cc in mimeMessage.Cc.OfType<MailboxAddress>())
            {
                message.Cc.Add(new MailAddress(cc.Address, cc.Name));
            }

            // Set ReplyTo
            if (mimeMessage.ReplyTo?.Count > 0)
            {
                var replyTo = mimeMessage.ReplyTo[0];
                message.ReplyTo = new MailAddress(
                    (replyTo as MailboxAddress)?.Address ?? replyTo.ToString(),
                    replyTo.Name);
            }

            // Extract attachments
            foreach (var attachment in mimeMessage.Attachments)
            {
                // A missing Content-Disposition file name becomes "attachment", and IsInline is
                // true only for an explicit inline disposition.
                var mailAttachment = new MailAttachment
                {
                    FileName = attachment.ContentDisposition?.FileName ?? "attachment",
                    ContentType = attachment.ContentType.MimeType,
                    IsInline = attachment.ContentDisposition?.Disposition == ContentDisposition.Inline,
                    ContentId = attachment.ContentId
                };

                // Only a MimePart carries content to decode; an attached message part is added
                // with no Content and its Size left unset.
                if (attachment is MimePart mimePart)
                {
                    using (var stream = new MemoryStream())
                    {
                        // DecodeTo undoes the transfer encoding, such as base64, so Content holds
                        // the file's bytes, and the whole attachment is held in memory.
                        mimePart.Content.DecodeTo(stream);
                        mailAttachment.Content = stream.ToArray();
                        mailAttachment.Size = mailAttachment.Content.Length;
                    }
                }

                message.Attachments.Add(mailAttachment);
            }

            message.HasAttachments = message.Attachments.Count > 0;

            return message;
        }

        /// <summary>
        /// Builds the outgoing MIME message; a sender or recipient without a display name uses the
        /// email address as its name.
        /// </summary>
        protected virtual MimeMessage ConvertToMimeMessage(MailMessage message)
        {
            var mimeMessage = new MimeMessage();

            // From
            if (message.From != null)
            {
                mimeMessage.From.Add(new MailboxAddress(message.From.DisplayName ?? message.From.Email, message.From.Email));
            }

            // To
            foreach (var to in message.To)
            {
                mimeMessage.To.Add(new MailboxAddress(to.DisplayName ?? to.Email, to.Email));
            }

            // Cc
            foreach (var cc in message.Cc)
            {
                mimeMessage.Cc.Add(new MailboxAddress(cc.DisplayName ?? cc.Email, cc.Email));
            }

            // Bcc
            foreach (var bcc in message.Bcc)
            {
                mimeMessage.Bcc.Add(new MailboxAddress(bcc.DisplayName ?? bcc.Email, bcc.Email));
            }

            // Subject
            mimeMessage.Subject = message.Subject;

            // Body
            var bodyBuilder = new BodyBuilder();
            
            // Empty bodies are skipped, so a message with only HTML goes out without a text part;
            // BodyBuilder makes a multipart/alternative only when both bodies are set.
            if (!string.IsNullOrEmpty(message.TextBody))
            {
                bodyBuilder.TextBody = message.TextBody;
            }
            
            if (!string.IsNullOrEmpty(message.HtmlBody))
            {
                bodyBuilder.HtmlBody = message.HtmlBody;
            }

            // Attachments
            foreach (var attachment in message.Attachments)
            {
                // An attachment whose content is null is skipped without any error.
                var content = attachment.GetContent();
                if (content != null)
                {
                    // Inline parts go to LinkedResources under their ContentId so HTML can point
                    // at them with a cid: reference, and the rest become ordinary attachments;
                    // ContentType.Parse throws on a malformed type, which fails the whole send.
                    if (attachment.IsInline)
                    {
                        var linkedResource = bodyBuilder.LinkedResources.Add(
                            attachment.FileName, 
                            content, 
                            ContentType.Parse(attachment.ContentType));
                        linkedResource.ContentId = attachment.ContentId;
                    }
                    else
                    {
                        bodyBuilder.Attachments.Add(
                            attachment.FileName, 
                            content, 
                            ContentType.Parse(attachment.ContentType));
                    }
                }
            }

            // ToMessageBody assembles the bodies, linked resources and attachments into the nested
            // multipart structure.
            mimeMessage.Body = bodyBuilder.ToMessageBody();

            return mimeMessage;
        }

        /// <summary>
        /// Throws before the callers' try blocks, so a missing connection reaches the caller
        /// without raising the Error event.
        /// </summary>
        protected void EnsureConnected()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected. Call ConnectAsync first.");
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disconnects each client synchronously with LOGOUT, ignoring errors, then disposes and
        /// clears it; ConnectedEmail and the token keep their values, and the object is marked
        /// disposed even when called with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                if (_imapClient != null)
                {
                    if (_imapClient.IsConnected)
                    {
                        // The Disconnected handler is still attached at this point, so disposing a
                        // connected provider can still raise ConnectionStateChanged.
                        try { _imapClient.Disconnect(true); } catch { }
                    }
                    _imapClient.Dispose();
                    _imapClient = null;
                }

                if (_smtpClient != null)
                {
                    if (_smtpClient.IsConnected)
                    {
                        try { _smtpClient.Disconnect(true); } catch { }
                    }
                    _smtpClient.Dispose();
                    _smtpClient = null;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
