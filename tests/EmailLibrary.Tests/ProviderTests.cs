/*
 * Runs the mail provider end to end against a shared mail server fixture. Each test gets a
 * provider from ConnectAsync, which points IMAP and SMTP at the fixture's loopback ports and signs
 * in with the fixture's user and token. Messages are planted with Deliver and looked up by subject
 * through FindAsync. They are then read, flagged, moved or deleted, and each change is checked by
 * fetching again. The send test instead polls the fixture's Relayed list until the submitted
 * message appears. Subjects differ per test, so FindAsync never matches another test's message on
 * the shared server.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EmailLibrary.Providers;
using Xunit;

namespace EmailLibrary.Tests
{
    // The provider layer as the transport creates it (MailProviderFactory), against the local dovecot:
    // XOAUTH2 sign-in over IMAPS, and SMTP submission with STARTTLS.
    [Collection("mail server")]
    public class ProviderTests
    {
        /// <summary>
        /// The server fixture injected by xUnit for the whole collection. Its ports, user, secret,
        /// Deliver and Relayed list are what the tests work with.
        /// </summary>
        private readonly MailServer _server;
        public ProviderTests(MailServer server) { _server = server; }

        /// <summary>
        /// Builds a provider through the factory: IMAP over SSL on the fixture's IMAPS port, SMTP
        /// on its submission port, and a 10 s timeout. It checks that IsConnected agrees with the
        /// sign-in result but does not require success, so a caller can pass any token and still
        /// get the provider back.
        /// </summary>
        private async Task<IMailProvider> ConnectAsync(string token = MailServer.Secret)
        {
            var provider = MailProviderFactory.CreateProvider("gmail", new MailProviderConfiguration
            {
                ImapHost = "127.0.0.1", ImapPort = _server.ImapsPort, UseSsl = true,
                SmtpHost = "127.0.0.1", SmtpPort = _server.SubmissionPort, TimeoutSeconds = 10
            });
            bool connected = await provider.ConnectAsync(MailServer.User, token);
            // IsConnected must mirror the bool that ConnectAsync returned, whether sign-in worked
            // or not.
            Assert.Equal(connected, provider.IsConnected);
            return provider;
        }

        /// <summary>
        /// Fetches at most 50 messages from the folder and returns the first whose subject matches
        /// exactly, or null if none does. The move and delete tests rely on that null to show a
        /// message left a folder.
        /// </summary>
        private static async Task<MailMessage> FindAsync(IMailProvider provider, string folder, string subject)
        {
            var messages = await provider.FetchMessagesAsync(folder, 50);
            return messages.FirstOrDefault(m => m.Subject == subject);
        }

        [Fact]
        public async Task Connect_ListsFolders_AndRefusesABadToken()
        {
            using (var provider = await ConnectAsync())
            {
                var folders = await provider.ListFoldersAsync();
                // INBOX must also be recognised as the inbox type; Trash and Archive are only
                // checked by name.
                Assert.Contains(folders, f => f.Name == "INBOX" && f.FolderType == MailFolderType.Inbox);
                Assert.Contains(folders, f => f.Name == "Trash");
                Assert.Contains(folders, f => f.Name == "Archive");
            }
            string error = null;
            // A second provider without UseSsl or SMTP settings, used only to see a refused
            // sign-in.
            using (var provider = MailProviderFactory.CreateProvider("gmail", new MailProviderConfiguration { ImapHost = "127.0.0.1", ImapPort = _server.ImapsPort, TimeoutSeconds = 10 }))
            {
                // Keeps the error code raised through the Error event, so the failure reason can
                // be checked after ConnectAsync returns false.
                provider.Error += (s, e) => error = e.ErrorCode;
                Assert.False(await provider.ConnectAsync(MailServer.User, "wrong"));
                Assert.Equal("CONNECTION_FAILED", error);
                // After a failed sign-in, listing folders throws InvalidOperationException rather
                // than returning an empty list.
                await Assert.ThrowsAsync<InvalidOperationException>(() => provider.ListFoldersAsync());
            }
        }

        [Fact]
        public async Task ListFolders_CountsTheUnreadMessages()
        {
            using (var provider = await ConnectAsync())
            {
                // The count is read before delivering, so the check holds whatever earlier tests
                // left unread: 3 before gives 5 after the two deliveries.
                int before = (await provider.ListFoldersAsync()).Single(f => f.Name == "INBOX").UnreadCount;
                _server.Deliver("INBOX", "unread one", "x");
                _server.Deliver("INBOX", "unread two", "x");
                Assert.Equal(before + 2, (await provider.ListFoldersAsync()).Single(f => f.Name == "INBOX").UnreadCount);
            }
        }

        [Fact]
        public async Task FetchInbox_ThenOneMessageWithItsBody()
        {
            // Delivered before connecting, so the first fetch already holds it.
            _server.Deliver("INBOX", "fetch me", "the body text");
            using (var provider = await ConnectAsync())
            {
                var header = await FindAsync(provider, "INBOX", "fetch me");
                Assert.NotNull(header);
                // The sender is the address that the fixture's Deliver writes, and a freshly
                // delivered message is unread.
                Assert.Equal("ann@example.com", header.From.Email);
                Assert.False(header.IsRead);

                // The body is checked on the message fetched singly by Id, not on the header taken
                // from the list.
                var full = await provider.FetchMessageAsync("INBOX", header.Id);
                Assert.Equal("fetch me", full.Subject);
                Assert.Contains("the body text", full.TextBody);
            }
        }

        [Fact]
        public async Task MarkRead_AndUnreadAgain()
        {
            _server.Deliver("INBOX", "mark me", "x");
            using (var provider = await ConnectAsync())
            {
                var message = await FindAsync(provider, "INBOX", "mark me");
                // Each flag change is verified through a fresh fetch, so the server's state is
                // what is checked, not the local object.
                await provider.SetMessageReadStatusAsync("INBOX", message.Id, true);
                Assert.True((await FindAsync(provider, "INBOX", "mark me")).IsRead);
                await provider.SetMessageReadStatusAsync("INBOX", message.Id, false);
                Assert.False((await FindAsync(provider, "INBOX", "mark me")).IsRead);
            }
        }

        [Fact]
        public async Task Move_PutsTheMessageInTheOtherFolder()
        {
            _server.Deliver("INBOX", "move me", "x");
            using (var provider = await ConnectAsync())
            {
                var message = await FindAsync(provider, "INBOX", "move me");
                // Uses the INBOX Id; afterwards the subject must be gone from INBOX and found in
                // Archive.
                await provider.MoveMessageAsync("INBOX", "Archive", message.Id);
                Assert.Null(await FindAsync(provider, "INBOX", "move me"));
                Assert.NotNull(await FindAsync(provider, "Archive", "move me"));
            }
        }

        [Fact]
        public async Task Delete_GoesToTrash_PermanentDeleteRemoves()
        {
            _server.Deliver("INBOX", "delete me", "x");
            using (var provider = await ConnectAsync())
            {
                var message = await FindAsync(provider, "INBOX", "delete me");
                // A plain delete moves the message to Trash. The permanent delete below uses the
                // trashed copy's Id, taken from a fetch of Trash.
                await provider.DeleteMessageAsync("INBOX", message.Id);
                Assert.Null(await FindAsync(provider, "INBOX", "delete me"));
                var trashed = await FindAsync(provider, "Trash", "delete me");
                Assert.NotNull(trashed);

                // With permanent: true the message leaves Trash too, with nothing left to find by
                // subject.
                await provider.DeleteMessageAsync("Trash", trashed.Id, permanent: true);
                Assert.Null(await FindAsync(provider, "Trash", "delete me"));
            }
        }

        [Fact]
        public async Task Send_SubmitsTheMessage()
        {
            using (var provider = await ConnectAsync())
            {
                // From is the signed-in user; the recipient also carries a display name.
                var message = new MailMessage { Subject = "sent through submission", TextBody = "hello there", From = new MailAddress(MailServer.User) };
                message.To.Add(new MailAddress { Email = "bob@example.com", DisplayName = "Bob" });
                Assert.True(await provider.SendMessageAsync(message));
            }
            // The relayed copy may show up only after SendMessageAsync returns, so this polls up
            // to 50 times at 100 ms, about 5 s in all.
            for (int i = 0; i < 50 && _server.Relayed.Count(m => m.Contains("sent through submission")) == 0; i++)
                Thread.Sleep(100);
            string relayed;
            lock (_server.Relayed) relayed = _server.Relayed.FirstOrDefault(m => m.Contains("sent through submission"));
            Assert.NotNull(relayed);
            // The relayed text must contain both the recipient's address and the body.
            Assert.Contains("bob@example.com", relayed);
            Assert.Contains("hello there", relayed);
        }
    }
}
