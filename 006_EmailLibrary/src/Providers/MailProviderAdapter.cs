/*
 * Builds IMAP providers from a server host name, gets an OAuth token and connects them, and copies
 * MailKit folder and message summaries into the library's MailFolder and MailMessage models.
 * CreateForTransport picks the provider type from the host through MailProviderFactory and starts
 * from that type's default configuration. ConnectAsync builds on it: it fetches a token through
 * the static helper of the concrete provider class, connects, and disposes the provider on every
 * failure path. ConvertFolder relies on DetectFolderType, which checks server folder attributes
 * before it matches on names. GetImapClient reads the client out of a provider by reflection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Adapter to bridge new provider architecture with existing Transport interface
    /// </summary>
    public static class MailProviderAdapter
    {
        /// <summary>
        /// Creates a provider suitable for use with existing Transport usage patterns
        /// </summary>
        public static IMailProvider CreateForTransport(string serverDomain, string email = null)
        {
            // Matching works on substrings of the lowercased host. For example, "imap.gmail.com"
            // gives "gmail", while "mail.example.org" falls through to
            // MailProviderFactory.DefaultProviderType.
            var providerType = MailProviderFactory.GetProviderTypeForHost(serverDomain);

            MailProviderConfiguration config;
            // Any type other than "gmail" starts from the Outlook defaults, including a
            // DefaultProviderType that has been changed to another name.
            if (providerType == "gmail")
            {
                config = GmailImapProvider.CreateDefaultConfig();
            }
            else
            {
                config = OutlookImapProvider.CreateDefaultConfig();
            }

            // Only the host is replaced, so port, SSL, scope and timeout still come from the
            // defaults. For example, "imap.googlemail.com" keeps the Gmail port and scope but uses
            // that host.
            config.ImapHost = serverDomain;
            
            // CreateProvider throws ArgumentException if the resolved type has no registered
            // factory.
            return MailProviderFactory.CreateProvider(providerType, config);
        }

        /// <summary>
        /// Returns the provider's underlying ImapClient for direct operations
        /// </summary>
        public static global::MailKit.Net.Imap.ImapClient GetImapClient(IMailProvider provider)
        {
            // A provider that does not derive from ImapProviderBase gives null.
            if (provider is ImapProviderBase imapProvider)
            {
                // The private instance field is found by its name. If no field has that name,
                // GetField returns null and the method returns null instead of throwing.
                var fieldInfo = typeof(ImapProviderBase)
                    .GetField("_imapClient",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic);
                return fieldInfo?.GetValue(imapProvider) as global::MailKit.Net.Imap.ImapClient;
            }
            return null;
        }

        /// <summary>
        /// Connects a provider using the same token acquisition pattern as existing code
        /// </summary>
        public static async Task<IMailProvider> ConnectAsync(
            string serverDomain,
            string email,
            string microsoftAccountEmail = null,
            bool silentOnly = false)
        {
            // The provider is created before the try block, so if creation throws there is nothing
            // to dispose.
            var provider = CreateForTransport(serverDomain, email);

            try
            {
                string token = null;

                // The Microsoft account email is stored on the provider so its ConnectAsync can
                // try it as the SASL user name. It is also the account used to look up the token,
                // with email as the fallback.
                if (provider is OutlookImapProvider outlookProvider)
                {
                    if (!string.IsNullOrEmpty(microsoftAccountEmail))
                    {
                        outlookProvider.SetMicrosoftAccountEmail(microsoftAccountEmail);
                    }

                    // Interactive sign-in is never forced here. With silentOnly set and no cached
                    // token, the result can be empty, and the method then returns null.
                    token = await OutlookImapProvider.GetAccessTokenAsync(
                        microsoftAccountEmail ?? email,
                        silentOnly: silentOnly,
                        forceInteractive: false);
                }
                else if (provider is GmailImapProvider)
                {
                    token = await GmailImapProvider.GetAccessTokenAsync(email, silentOnly: silentOnly);
                }

                // The token also stays null when the provider is neither Outlook nor Gmail, so
                // such a provider is disposed and null is returned.
                if (string.IsNullOrEmpty(token))
                {
                    provider.Dispose();
                    return null;
                }

                // A failed connection comes back as false rather than an exception, so it is
                // handled like a missing token: dispose, then return null.
                if (!await provider.ConnectAsync(email, token))
                {
                    provider.Dispose();
                    return null;
                }

                return provider;
            }
            catch
            {
                // Exceptions from getting the token or connecting still release the provider, and
                // the bare throw keeps the original stack trace.
                provider.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Converts MailKit folder to our MailFolder model
        /// </summary>
        public static MailFolder ConvertFolder(global::MailKit.IMailFolder folder)
        {
            // Id and FullName both hold the folder's full path. A folder is selectable only if it
            // exists and does not carry the NoSelect attribute. The counts are whatever values the
            // MailKit folder object currently holds.
            return new MailFolder
            {
                Id = folder.FullName,
                Name = folder.Name,
                FullName = folder.FullName,
                TotalCount = folder.Count,
                UnreadCount = folder.Unread,
                IsSelectable = folder.Exists && !folder.Attributes.HasFlag(global::MailKit.FolderAttributes.NoSelect),
                FolderType = DetectFolderType(folder)
            };
        }

        /// <summary>
        /// Converts MailKit message summary to our MailMessage model
        /// </summary>
        public static MailMessage ConvertMessage(global::MailKit.IMessageSummary summary, string folderName)
        {
            // Id is the IMAP UID as text, and Subject falls back to "(No Subject)". Missing flags,
            // size or attachment data become false or 0 instead of failing.
            var message = new MailMessage
            {
                Id = summary.UniqueId.ToString(),
                MessageId = summary.Envelope?.MessageId,
                FolderId = folderName,
                Subject = summary.Envelope?.Subject ?? "(No Subject)",
                Date = summary.Envelope?.Date,
                Size = (int)(summary.Size ?? 0),
                Preview = summary.PreviewText,
                IsRead = summary.Flags?.HasFlag(global::MailKit.MessageFlags.Seen) ?? false,
                IsFlagged = summary.Flags?.HasFlag(global::MailKit.MessageFlags.Flagged) ?? false,
                IsDraft = summary.Flags?.HasFlag(global::MailKit.MessageFlags.Draft) ?? false,
                IsReplied = summary.Flags?.HasFlag(global::MailKit.MessageFlags.Answered) ?? false,
                HasAttachments = summary.Attachments?.Any() ?? false
            };

            // Only the first sender is kept. For an address that is not a MailboxAddress (such as
            // a group), its ToString() text is used as the address.
            if (summary.Envelope?.From?.Count > 0)
            {
                var from = summary.Envelope.From[0];
                message.From = new MailAddress(
                    (from as global::MimeKit.MailboxAddress)?.Address ?? from.ToString(),
                    from.Name);
            }

            if (summary.Envelope?.To != null)
            {
                // Recipients that are not MailboxAddress entries are skipped here, unlike the From
                // and Reply-To handling, which falls back to ToString().
                foreach (var to in summary.Envelope.To.OfType<global::MimeKit.MailboxAddress>())
                {
                    message.To.Add(new MailAddress(to.Address, to.Name));
                }
            }

            if (summary.Envelope?.ReplyTo?.Count > 0)
            {
                var replyTo = summary.Envelope.ReplyTo[0];
                message.ReplyTo = new MailAddress(
                    (replyTo as global::MimeKit.MailboxAddress)?.Address ?? replyTo.ToString(),
                    replyTo.Name);
            }

            return message;
        }

        /// <summary>
        /// Special-use attributes win first, in the order Inbox, Sent, Drafts, Trash, Junk. After
        /// that, lowercase substring checks run in the same order. For example, "Unsent Drafts"
        /// contains "sent" and so is classed as Sent before the draft check is reached, and
        /// "Deleted Messages" is classed as Trash.
        /// </summary>
        private static MailFolderType DetectFolderType(global::MailKit.IMailFolder folder)
        {
            if (folder.Attributes.HasFlag(global::MailKit.FolderAttributes.Inbox))
                return MailFolderType.Inbox;
            if (folder.Attributes.HasFlag(global::MailKit.FolderAttributes.Sent))
                return MailFolderType.Sent;
            if (folder.Attributes.HasFlag(global::MailKit.FolderAttributes.Drafts))
                return MailFolderType.Drafts;
            if (folder.Attributes.HasFlag(global::MailKit.FolderAttributes.Trash))
                return MailFolderType.Trash;
            if (folder.Attributes.HasFlag(global::MailKit.FolderAttributes.Junk))
                return MailFolderType.Spam;

            var name = folder.Name.ToLowerInvariant();
            if (name.Contains("inbox")) return MailFolderType.Inbox;
            if (name.Contains("sent")) return MailFolderType.Sent;
            if (name.Contains("draft")) return MailFolderType.Drafts;
            if (name.Contains("trash") || name.Contains("deleted")) return MailFolderType.Trash;
            if (name.Contains("spam") || name.Contains("junk")) return MailFolderType.Spam;

            return MailFolderType.Other;
        }
    }

    /// <summary>
    /// Migration guide for existing Transport class users
    /// </summary>
    public class MigrationGuide
    {
    }
}
