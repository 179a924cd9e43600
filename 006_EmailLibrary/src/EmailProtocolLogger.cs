using System;
using MailKit;

namespace EmailLibrary
{
    /// <summary>
    /// IMAP protocol log of one connection: the exchange goes to its own file (secrets masked by
    /// MailKit's logger), and each connect is also reported to the session log.
    /// </summary>
    public class EmailProtocolLogger : IProtocolLogger
    {
        private readonly ProtocolLogger _fileLogger;
        private readonly Action<string> _logEvent;

        public EmailProtocolLogger(string logFile, Action<string> logEvent)
        {
            _fileLogger = new ProtocolLogger(logFile, false);
            _logEvent = logEvent;
        }

        public IAuthenticationSecretDetector AuthenticationSecretDetector
        {
            get => _fileLogger.AuthenticationSecretDetector;
            set => _fileLogger.AuthenticationSecretDetector = value;
        }

        public void LogConnect(Uri uri)
        {
            _fileLogger.LogConnect(uri);
            _logEvent?.Invoke("IMAP connect: " + uri);
        }

        public void LogClient(byte[] buffer, int offset, int count)
        {
            _fileLogger.LogClient(buffer, offset, count);
        }

        public void LogServer(byte[] buffer, int offset, int count)
        {
            _fileLogger.LogServer(buffer, offset, count);
        }

        public void Dispose()
        {
            _fileLogger.Dispose();
        }
    }
}
