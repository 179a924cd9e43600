using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EmailLibrary.Providers
{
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
