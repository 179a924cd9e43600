/*
 * Wraps a literal IP address, port and display name as the GoogleCast library's IReceiver, so a
 * Sender can connect to a device known only by its address.
 */
using GoogleCast;
using System;
using System.Net;

namespace GoogleCastLib
{
    internal class GoogleCastReceiverInfo : IReceiver
    {
        public IPEndPoint IPEndPoint { get; set; }
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public string ModelName { get; set; }
        public string Uri { get; set; }

        public GoogleCastReceiverInfo(string host, int port, string friendlyName, string id = null)
        {
            // IPAddress.Parse accepts only a literal address, so a host name here throws
            // FormatException.
            IPEndPoint = new IPEndPoint(IPAddress.Parse(host), port);
            FriendlyName = friendlyName;
            // Without an explicit id, the host string doubles as Id.
            Id = id ?? host;
            ModelName = "Google TV";
            Uri = "";
        }
    }
}
