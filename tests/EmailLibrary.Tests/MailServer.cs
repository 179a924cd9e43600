/*
 * Runs a throwaway dovecot on loopback through start-dovecot.sh. A minimal SMTP sink on a
 * background thread records each message dovecot relays, so tests can check Relayed. The
 * constructor starts the sink before the script, so the relay port already listens, then waits for
 * the IMAPS port. As an xUnit collection fixture, one instance serves every test in the "mail
 * server" collection and is disposed after them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace EmailLibrary.Tests
{
    /// <summary>
    /// A private dovecot on 127.0.0.1 (IMAP, IMAPS, submission; start-dovecot.sh) with one test
    /// account, and the SMTP sink that dovecot relays submitted mail to. Needs Debian's
    /// dovecot-imapd, dovecot-submissiond and openssl, and root.
    /// </summary>
    public class MailServer : IDisposable
    {
        public const string User = "test@localhost";
        public const string Secret = "s3cret-token";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "emaillib-dovecot-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each port is one FreePort found free while the fixture was being built.
        /// </summary>
        public readonly int ImapPort = FreePort(), ImapsPort = FreePort(), SubmissionPort = FreePort();
        /// <summary>
        /// Holds message text, one string per DATA command. The sink thread adds to it under a lock
        /// on the list itself.
        /// </summary>
        public readonly List<string> Relayed = new List<string>();
        private readonly TcpListener _sink = new TcpListener(IPAddress.Loopback, 0);

        public MailServer()
        {
            // The server's certificate is made on the spot; loopback is trusted for these tests.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            // Started before dovecot, so the relay port passed to the script is already listening.
            _sink.Start();
            new Thread(RunSink) { IsBackground = true }.Start();
            int relay = ((IPEndPoint)_sink.LocalEndpoint).Port;
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "start-dovecot.sh");
            var p = Process.Start(new ProcessStartInfo("bash", $"\"{script}\" \"{Dir}\" {ImapPort} {ImapsPort} {SubmissionPort} {relay} {User} {Secret}")
            { UseShellExecute = false, RedirectStandardError = true });
            // Stderr is read to the end before WaitForExit, so a full pipe can't stall the script.
            // It also feeds the failure message.
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, "dovecot did not start: " + err);
            // Polls up to 50 times at 100 ms, about 5 seconds, for IMAPS to accept connections. If
            // it never does, the failure surfaces at Connect.
            for (int i = 0; i < 50 && !Listening(ImapsPort); i++) Thread.Sleep(100);
        }

        public ImapClient Connect()
        {
            var client = new ImapClient();
            // SslOnConnect because IMAPS speaks TLS from the first byte. The client logs in with
            // the fixture's account.
            client.Connect("127.0.0.1", ImapsPort, SecureSocketOptions.SslOnConnect);
            client.Authenticate(User, Secret);
            return client;
        }

        /// <summary>Puts a message straight into a folder of the test account.</summary>
        public void Deliver(string folder, string subject, string body, string from = "Ann Sender <ann@example.com>")
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(User));
            message.Subject = subject;
            message.Date = DateTimeOffset.Now;
            message.Body = new TextPart("plain") { Text = body };
            using (var client = Connect())
            {
                // Append stores the message straight in the folder without SMTP, so nothing
                // reaches Relayed.
                client.GetFolder(folder).Append(new MailKit.AppendRequest(message));
                client.Disconnect(true);
            }
        }

        public void Dispose()
        {
            Process.Start("dovecot", $"-c \"{Path.Combine(Dir, "dovecot.conf")}\" stop")?.WaitForExit();
            _sink.Stop();
        }

        /// <summary>
        /// Serves one connection at a time. It greets with 220, answers EHLO with 8BITMIME,
        /// collects DATA lines up to a lone ".", and replies 250 to anything else. Stopping the
        /// listener in Dispose makes AcceptTcpClient throw, and the catch ends the thread.
        /// </summary>
        private void RunSink()
        {
            try
            {
                while (true)
                {
                    using (var c = _sink.AcceptTcpClient())
                    using (var s = c.GetStream())
                    using (var r = new StreamReader(s, Encoding.ASCII))
                    using (var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        w.WriteLine("220 sink");
                        string line;
                        while ((line = r.ReadLine()) != null)
                        {
                            string cmd = line.ToUpperInvariant();
                            if (cmd.StartsWith("EHLO")) { w.WriteLine("250-sink"); w.WriteLine("250 8BITMIME"); }
                            else if (cmd.StartsWith("DATA"))
                            {
                                w.WriteLine("354 go");
                                var data = new StringBuilder();
                                while ((line = r.ReadLine()) != null && line != ".") data.AppendLine(line);
                                lock (Relayed) Relayed.Add(data.ToString());
                                w.WriteLine("250 queued");
                            }
                            else if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); break; }
                            else w.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port, which is released at once for
        /// dovecot to take.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            // A successful TCP connect means something listens; the client is closed straight
            // away.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }
    }

    /// <summary>
    /// Tests marked [Collection("mail server")] share one MailServer and are not run in parallel
    /// with each other.
    /// </summary>
    [CollectionDefinition("mail server")]
    public class MailServerCollection : ICollectionFixture<MailServer> { }
}
