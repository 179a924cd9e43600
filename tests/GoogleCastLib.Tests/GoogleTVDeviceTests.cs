/*
 * Checks the TV device client and its stored device list against FakeDevice. FakeDevice is a
 * loopback HttpListener that logs each request as method plus raw URL and replies from a
 * replaceable Answer function. A test sets Answer to shape the reply, calls a GoogleTVDevice
 * method, then compares the result, PlayerStatus or LastError, and the request log. The list test
 * stores a manual device as Devices.xml in a temp folder and loads it back through a second list
 * object.
 */
using GoogleCastLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GoogleCastLib.Tests
{
    /// <summary>
    /// Stands in for the receiver app on a TV: an HttpListener on 127.0.0.1 that records each request
    /// ("POST /remote/...") and answers with the status code and body that Answer gives.
    /// </summary>
    sealed class FakeDevice : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly int Port = FreePort();
        /// <summary>
        /// The listener loop appends under a lock on the list; tests read it after awaiting each
        /// call.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// The reply rule, keyed by raw URL, defaults to 200 with an empty body. Tests replace it
        /// between calls.
        /// </summary>
        public Func<string, (int, string)> Answer = path => (200, "");

        public FakeDevice()
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            // A background loop that serves one request at a time until the listener is closed.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var ctx = await _listener.GetContextAsync();
                    // Recorded before the reply is written, so the log is complete by the time the
                    // client sees its answer.
                    lock (Requests) Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl);
                    // Answer is read for every request, so reassigning it takes effect on the next
                    // one.
                    var (code, body) = Answer(ctx.Request.RawUrl);
                    ctx.Response.StatusCode = code;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
        }

        public GoogleTVDevice Device() => new GoogleTVDevice("Den TV", "127.0.0.1", Port);

        /// <summary>
        /// Binding port 0 on loopback lets the OS pick a free port. The port is read and then
        /// released so the caller can use it.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }

    public class GoogleTVDeviceTests
    {
        [Fact]
        public async Task UpdatePlayerStatus_GivesTheStatusBodyOrAStatusWord()
        {
            using (var tv = new FakeDevice())
            {
                // With a 200 reply, its body is returned as is and PlayerStatus becomes "active";
                // the request is a GET to /status.
                tv.Answer = path => (200, "{\"state\":\"playing\"}");
                var device = tv.Device();
                Assert.Equal("{\"state\":\"playing\"}", await device.UpdatePlayerStatus());
                Assert.Equal("active", device.PlayerStatus);
                Assert.Equal("GET /status", tv.Requests.Single());

                tv.Answer = path => (503, "");
                // A non-success status code gives the word "unreachable".
                Assert.Equal("unreachable", await device.UpdatePlayerStatus());
            }
            // Nothing listens on a freshly freed port, so the connection itself fails and the word
            // is "offline".
            Assert.Equal("offline", await new GoogleTVDevice("Gone", "127.0.0.1", FakeDevice.FreePort()).UpdatePlayerStatus());
        }

        [Fact]
        public async Task CastUrl_PostsTheWholeUrlAsOneEscapedSegment()
        {
            using (var tv = new FakeDevice())
            {
                // The whole URL, with scheme, space and query, is escaped into one path segment:
                // ':' becomes %3A, '/' %2F, space %20, '?' %3F and '=' %3D.
                Assert.True(await tv.Device().CastUrl("http://media.local/clip one.mp4?t=5"));
                Assert.Equal("POST /remote/play/url/http%3A%2F%2Fmedia.local%2Fclip%20one.mp4%3Ft%3D5", tv.Requests.Single());
            }
        }

        [Fact]
        public async Task CastYoutube_UsesTheYoutubeEndpointAndFallsBackToTheWatchUrl()
        {
            using (var tv = new FakeDevice())
            {
                var device = tv.Device();
                Assert.True(await device.CastYoutube("dQw4w9WgXcQ"));
                Assert.Equal(new[] { "POST /remote/play/youtube/dQw4w9WgXcQ" }, tv.Requests);

                tv.Requests.Clear();
                // The youtube endpoint now answers 404, while every other path still gets 200.
                tv.Answer = path => path.StartsWith("/remote/play/youtube/") ? (404, "") : (200, "");
                Assert.True(await device.CastYoutube("dQw4w9WgXcQ"));
                // A refused youtube call is followed by a POST of the watch URL for the same id
                // through the url endpoint. That second call's success is what CastYoutube
                // returns.
                Assert.Equal(new[] { "POST /remote/play/youtube/dQw4w9WgXcQ",
                    "POST /remote/play/url/https%3A%2F%2Fwww.youtube.com%2Fwatch%3Fv%3DdQw4w9WgXcQ" }, tv.Requests);
            }
        }

        [Fact]
        public async Task KeyPress_PostsTheKeyAndReportsARefusal()
        {
            using (var tv = new FakeDevice())
            {
                var device = tv.Device();
                Assert.True(await device.KeyPress("up"));
                Assert.Equal("POST /remote/up", tv.Requests.Single());

                tv.Answer = path => (500, "");
                // A 500 gives false, and LastError names the status code and the key.
                Assert.False(await device.KeyPress("select"));
                Assert.Equal("Command failed (500): select", device.LastError);

                // A Cast-only receiver has no remote endpoint: nothing is sent.
                device.Source = DeviceDiscoverySource.GoogleCast;
                Assert.False(await device.KeyPress("down"));
                // The count stays at 2: only the earlier up and select requests.
                Assert.Equal(2, tv.Requests.Count);
            }
        }
    }

    public class GoogleTVDevicesTests
    {
        [Fact]
        public async Task ManualDevice_IsStoredInDevicesXmlAndLoadedBack()
        {
            // StorageFilePath is a folder; Devices.xml is created inside it.
            var dir = Path.Combine(Path.GetTempPath(), "GoogleCastLibTests-" + Guid.NewGuid().ToString("N"));
            var devices = new GoogleTVDevices { StorageFilePath = dir };
            IReadOnlyList<CastLib.ICastDevice> changed = null;
            // DevicesChanged hands over the current list. It fires during AddManualDevice, so
            // changed is already set on the next line.
            devices.DevicesChanged += list => changed = list;

            devices.AddManualDevice("Bedroom", "127.0.0.1", 8080);

            Assert.Equal("Bedroom", changed.Single().FriendlyName);
            Assert.Contains("<Host>127.0.0.1</Host>", File.ReadAllText(Path.Combine(dir, "Devices.xml")));

            // A new object over the same folder has to find the stored device through
            // SearchForDevices.
            var reloaded = new GoogleTVDevices { StorageFilePath = dir };
            await reloaded.SearchForDevices();
            var device = (GoogleTVDevice)reloaded.Devices.Single(d => d.FriendlyName == "Bedroom");
            // DeviceAddress joins host and port with a colon.
            Assert.Equal("127.0.0.1:8080", device.DeviceAddress);
            // Only the GoogleCast flag is stored, so a manual device comes back as a Mitaren one.
            Assert.Equal(DeviceDiscoverySource.MitarenApp, device.Source);
        }
    }
}
