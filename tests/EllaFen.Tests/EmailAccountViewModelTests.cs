using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace EllaFen.Tests
{
    // The POP3 download's log line when nobody listens to the account's log (the class is internal).
    public class EmailAccountViewModelTests
    {
        [Fact]
        public void DownloadNewMessages_LogsWithoutASubscriber()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = Path.Combine(Path.GetTempPath(), "ellafen-pop-" + Guid.NewGuid().ToString("N"));
            try
            {
                Type type = typeof(SearchHistory).Assembly.GetType("EllaFen.EmailAccountViewModel");
                object account = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { dir, "ann", "secret", "127.0.0.1", port }, null);
                // Nothing answers on the port, so the model logs "download failed".
                type.GetMethod("DownloadNewMessages").Invoke(account, null);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
