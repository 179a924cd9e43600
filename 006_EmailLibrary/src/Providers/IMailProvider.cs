using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EmailLibrary.Providers
{
    #region Event Args

    /// <summary>
    /// Event arguments for new messages arrival.
    /// </summary>
    public class NewMessagesEventArgs : EventArgs
    {
        public string FolderName { get; set; }
        public int NewCount { get; set; }
        /// <summary>
        /// May list fewer ids than NewCount when a provider reports only a count.
        /// </summary>
        public IReadOnlyList<string> NewMessageIds { get; set; }
    }

    /// <summary>
    /// Event arguments for connection state changes.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Event arguments for provider errors.
    /// </summary>
    public class MailProviderErrorEventArgs : EventArgs
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        /// <summary>
        /// Tells listeners whether the provider can continue after this error.
        /// </summary>
        public bool IsRecoverable { get; set; }
    }

    #endregion

    #region Mail Models

    /// <summary>
    /// Represents a mail folder with metadata and message counts.
    /// </summary>
    public class MailFolder
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public int TotalCount { get; set; }
        public int UnreadCount { get; set; }
        /// <summary>
        /// Defaults to true, so folders are selectable unless a provider marks them otherwise.
        /// </summary>
        public bool IsSelectable { get; set; } = true;
        public string ParentId { get; set; }
        public MailFolderType FolderType { get; set; }
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Represents an email message with metadata and content.
    /// </summary>
    public class MailMessage
    {
        /// <summary>Unique identifier within the mailbox.</summary>
        public string Id { get; set; }

        /// <summary>RFC 822 Message-ID header (globally unique).</summary>
        public string MessageId { get; set; }

        /// <summary>Thread/conversation identifier for grouping.</summary>
        public string ThreadId { get; set; }

        /// <summary>Folder/label ID this message belongs to.</summary>
        public string FolderId { get; set; }

        /// <summary>Subject line.</summary>
        public string Subject { get; set; }

        /// <summary>Sender address.</summary>
        public MailAddress From { get; set; }

        /// <summary>To recipients.</summary>
        public List<MailAddress> To { get; set; } = new List<MailAddress>();

        /// <summary>CC recipients.</summary>
        public List<MailAddress> Cc { get; set; } = new List<MailAddress>();

        /// <summary>BCC recipients.</summary>
        public List<MailAddress> Bcc { get; set; } = new List<MailAddress>();

        /// <summary>Reply-To address.</summary>
        public MailAddress ReplyTo { get; set; }

        /// <summary>Date the message was sent.</summary>
        public DateTimeOffset? Date { get; set; }

        /// <summary>Date the message was received.</summary>
        public DateTimeOffset? ReceivedDate { get; set; }

        /// <summary>Plain text body.</summary>
        public string TextBody { get; set; }

        /// <summary>HTML body.</summary>
        public string HtmlBody { get; set; }

        /// <summary>Snippet/preview text.</summary>
        public string Preview { get; set; }

        /// <summary>Whether the message has been read.</summary>
        public bool IsRead { get; set; }

        /// <summary>Whether the message is flagged/starred.</summary>
        public bool IsFlagged { get; set; }

        /// <summary>Whether the message is a draft.</summary>
        public bool IsDraft { get; set; }

        /// <summary>Whether the message has been replied to.</summary>
        public bool IsReplied { get; set; }

        /// <summary>Whether the message has been forwarded.</summary>
        public bool IsForwarded { get; set; }

        /// <summary>Whether the message has attachments.</summary>
        public bool HasAttachments { get; set; }

        /// <summary>Attachment metadata.</summary>
        public List<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();

        /// <summary>Message priority (defaults to 3).</summary>
        public int Priority { get; set; } = 3;

        /// <summary>Message size in bytes.</summary>
        public long Size { get; set; }

        /// <summary>Message labels/tags.</summary>
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>Raw RFC 822 content.</summary>
        public byte[] RawContent { get; set; }

        /// <summary>Provider-specific metadata.</summary>
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Represents an email address with optional display name.
    /// </summary>
    public class MailAddress
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }

        public MailAddress() { }

        public MailAddress(string email, string displayName = null)
        {
            Email = email;
            DisplayName = displayName;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Email : $"\"{DisplayName}\" <{Email}>";
        }

        /// <summary>
        /// Parses an email address string in the format "Display Name &lt;email@example.com&gt;" or just "email@example.com".
        /// </summary>
        public static MailAddress Parse(string address)
        {
            // Null, empty or whitespace input yields null rather than an empty address, so callers
            // must check for null.
            if (string.IsNullOrWhiteSpace(address))
                return null;

            var match = Regex.Match(address.Trim(), @"^(?:""?([^""<>]*)""?\s*<)?([^<>\s]+@[^<>\s]+)>?$");
            if (match.Success)
            {
                return new MailAddress
                {
                    DisplayName = match.Groups[1].Value.Trim().Trim('"'),
                    Email = match.Groups[2].Value.Trim()
                };
            }

            // Input that fails the pattern, such as text with no "@", is still returned as an
            // address holding the trimmed text, so a non-null result does not mean the address is
            // valid.
            return new MailAddress { Email = address.Trim() };
        }
    }

    /// <summary>
    /// Represents an email attachment with metadata and content.
    /// </summary>
    public class MailAttachment
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        public bool IsInline { get; set; }
        public string ContentId { get; set; }
        public byte[] Content { get; set; }
        public Func<byte[]> ContentLoader { get; set; }

        /// <summary>Loads content lazily through the content loader.</summary>
        public byte[] GetContent()
        {
            // A loaded or preset Content always wins, so the loader runs at most once per instance
            // while it returns non-null.
            if (Content != null) return Content;
            // The loader result is cached; a null result leaves Content null and the loader runs
            // again on the next call.
            if (ContentLoader != null) Content = ContentLoader();
            return Content;
        }

        /// <summary>Saves the attachment to a file on disk.</summary>
        public void SaveToFile(string filePath)
        {
            var content = GetContent();
            // With no content and no loader nothing is written, and no file is created.
            if (content != null)
                File.WriteAllBytes(filePath, content);
        }
    }

    #endregion

    #region MailProviderConfiguration

    /// <summary>
    /// Strongly-typed configuration for mail provider connections.
    /// Supports OAuth2 and IMAP/SMTP settings.
    /// </summary>
    public class MailProviderConfiguration
    {
        /// <summary>Provider type identifier.</summary>
        public string ProviderType { get; set; }

        // ── IMAP ──
        public string ImapHost { get; set; }
        /// <summary>
        /// 993 is the standard IMAP-over-TLS port and 587 is the SMTP submission port.
        /// </summary>
        public int ImapPort { get; set; } = 993;

        // ── SMTP ──
        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; } = 587;

        // ── OAuth2 ──
        public string OAuthScope { get; set; }
        public string ClientId { get; set; }
        public string TenantId { get; set; }

        // ── Connection ──
        public int TimeoutSeconds { get; set; } = 30;
        /// <summary>
        /// Defaults to true, matching the implicit-TLS IMAP default port.
        /// </summary>
        public bool UseSsl { get; set; } = true;

        /// <summary>Additional provider-specific settings.</summary>
        public Dictionary<string, string> AdditionalSettings { get; set; } = new Dictionary<string, string>();
    }

    #endregion

    #region DeltaSyncResult

    /// <summary>Result from a delta sync operation, containing changed and deleted messages.</summary>
    public class DeltaSyncResult
    {
        public List<MailMessage> ChangedMessages { get; set; } = new List<MailMessage>();
        public List<string> DeletedMessageIds { get; set; } = new List<string>();
        /// <summary>
        /// Kept so the next delta request can resume from where this sync ended.
        /// </summary>
        public string DeltaLink { get; set; }
        public bool IsInitialSync { get; set; }
        /// <summary>
        /// Changed and deleted entries are counted separately, so 4 changed and 2 deleted give 6
        /// even if ids overlap.
        /// </summary>
        public int TotalChanges => ChangedMessages.Count + DeletedMessageIds.Count;
    }

    #endregion

    /// <summary>
    /// Generic interface for all email providers (Gmail, Outlook, Yahoo, IMAP/SMTP).
    /// </summary>
    public interface IMailProvider : IDisposable
    {
        /// <summary>
        /// Identifies the provider implementation, unlike ConnectedEmail which is the signed-in
        /// account.
        /// </summary>
        string ProviderId { get; }
        string DisplayName { get; }
        bool IsConnected { get; }
        /// <summary>
        /// Tells callers whether the provider can push new-message notifications rather than
        /// needing polling.
        /// </summary>
        bool SupportsIdle { get; }
        string ConnectedEmail { get; }

        /// <summary>
        /// Authenticate with the provider.
        /// For IMAP: password is the app password.
        /// For Gmail/Outlook/Yahoo: accessToken is the OAuth token.
        /// </summary>
        Task<bool> ConnectAsync(string email, string accessToken, CancellationToken cancellationToken = default);

        Task DisconnectAsync(CancellationToken cancellationToken = default);

        /// <summary>Returns all available mail folders.</summary>
        Task<IReadOnlyList<MailFolder>> ListFoldersAsync(CancellationToken cancellationToken = default);

        /// <summary>Fetch messages from a folder, paged with count & offset.</summary>
        Task<IReadOnlyList<MailMessage>> FetchMessagesAsync(
            string folderName,
            int count,
            int offset = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Fetch a single message by its provider-specific ID.
        /// Returns null if the message cannot be retrieved.
        /// </summary>
        Task<MailMessage> FetchMessageAsync(
            string folderName,
            string messageId,
            CancellationToken cancellationToken = default);

        /// <summary>Send a new message.</summary>
        Task<bool> SendMessageAsync(MailMessage message, CancellationToken cancellationToken = default);

        /// <summary>Mark a message as read or unread.</summary>
        Task SetMessageReadStatusAsync(
            string folderName,
            string messageId,
            bool isRead,
            CancellationToken cancellationToken = default);

        /// <summary>Move a message to another folder.</summary>
        Task MoveMessageAsync(
            string sourceFolderName,
            string destinationFolderName,
            string messageId,
            CancellationToken cancellationToken = default);

        /// <summary>Delete a message (move to trash or permanent delete).</summary>
        Task DeleteMessageAsync(
            string folderName,
            string messageId,
            bool permanent = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Refresh the access token using the stored refresh token.
        /// Returns the new access token, or null if refresh failed.
        /// </summary>
        Task<string> RefreshTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Failures may be reported through this event rather than thrown, so callers should
        /// subscribe.
        /// </summary>
        event EventHandler<MailProviderErrorEventArgs> Error;
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<NewMessagesEventArgs> NewMessagesDetected;
    }
}
