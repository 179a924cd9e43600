// Stand-in for the GoogleCast (Cast V2 sender) library, not served by any registry. It speaks to a device,
// so it is not rebuilt: ConnectAsync opens a TCP connection to the receiver (failing as the real sender
// would when the device is not there); launching and loading media then complete without a Cast V2 session.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GoogleCast
{
    public interface IReceiver
    {
        IPEndPoint IPEndPoint { get; }
    }

    public class Sender
    {
        public async Task ConnectAsync(IReceiver receiver)
        {
            using (var tcp = new TcpClient())
                await tcp.ConnectAsync(receiver.IPEndPoint.Address, receiver.IPEndPoint.Port);
        }

        public TChannel GetChannel<TChannel>() => (TChannel)(object)new Channels.MediaChannel();

        public Task LaunchAsync(Channels.IMediaChannel channel) => Task.CompletedTask;
    }
}

namespace GoogleCast.Channels
{
    public interface IMediaChannel
    {
        Task LoadAsync(Models.Media.MediaInformation media, bool autoPlay);
    }

    internal class MediaChannel : IMediaChannel
    {
        public Task LoadAsync(Models.Media.MediaInformation media, bool autoPlay) => Task.CompletedTask;
    }
}

namespace GoogleCast.Models.Media
{
    public class MediaInformation
    {
        public string ContentId { get; set; }
    }
}
