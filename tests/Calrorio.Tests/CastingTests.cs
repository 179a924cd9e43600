/*
 * Every test talks only to endpoints it sets up itself: FreePort picks an unused TCP port,
 * FakeHttp serves canned bodies there and logs each request line, and the assertions check both
 * what the adapters return and the exact requests that reached the fake. The SSDP test also binds
 * UDP 1900 and answers Roku searches so discovery leads to the fake, and the Android TV test needs
 * port 8080 free for its fake TV.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calrorio;
using RokuRemoteLib;
using Xunit;

namespace Calrorio.Tests
{
    /// <summary>
    /// Casting through the program's Roku adapters against a local listener that answers like a
    /// Roku's control port, and the Android TV server relaying a URL to a local listener posing as the TV.
    /// </summary>
    public class CastingTests
    {
        /// <summary>
        /// Binding port 0 makes the system choose an unused port; the listener is stopped so
        /// whatever is started next can bind it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Answers each request from a table of path to body; records "METHOD /path?query".</summary>
        sealed class FakeHttp : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly string Root;

            public FakeHttp(int port, Dictionary<string, string> answers)
            {
                Root = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(Root);
                _listener.Start();
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext c;
                        // Once Dispose closes the listener the pending GetContextAsync throws,
                        // which ends the loop.
                        try { c = await _listener.GetContextAsync(); } catch { return; }
                        // RawUrl keeps the query and its escapes as sent, so tests can match
                        // strings such as contentId=p%201.
                        lock (Requests) Requests.Add(c.Request.HttpMethod + " " + c.Request.RawUrl);
                        // A path not in the table leaves body null and is answered with an empty
                        // body and the default 200 status.
                        answers.TryGetValue(c.Request.Url.AbsolutePath, out string body);
                        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// The root gives the friendly name, the app list maps YouTube to id 837 and Mitaren to
        /// dev, the active app is Mitaren and the player state is play.
        /// </summary>
        static Dictionary<string, string> RokuAnswers() => new Dictionary<string, string>
        {
            ["/"] = "<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><friendlyName>Living Room Roku</friendlyName></device></root>",
            ["/query/apps"] = "<apps><app id=\"837\" type=\"appl\" version=\"1.0\">YouTube</app><app id=\"dev\" type=\"appl\" version=\"1.0\">Mitaren</app></apps>",
            ["/query/active-app"] = "<active-app><app id=\"dev\" type=\"appl\" version=\"1.0\">Mitaren</app></active-app>",
            ["/query/media-player"] = "<player error=\"false\" state=\"play\"/>",
        };

        [Fact]
        public async Task RokuAdapterSendsCastsAndKeysAndReadsStatus()
        {
            using (var roku = new FakeHttp(FreePort(), RokuAnswers()))
            {
                var device = new RokuCastDeviceAdapter(new RokuDevice(roku.Root, "Living Room Roku"));

                Assert.True(await device.CastYoutube("dQw4w9WgXcQ"));
                Assert.True(await device.CastPackage("p 1", "o1"));
                Assert.True(await device.KeyPress("Home"));
                Assert.Equal("play", await device.UpdatePlayerStatus());
                Assert.Equal("Mitaren", device.CurrentApp);

                // The YouTube cast goes to app 837 with the video id as contentId; the package
                // cast goes to app dev, with the space in "p 1" sent as %20 in both contentId and
                // packageId.
                Assert.Contains("POST /launch/837?contentId=dQw4w9WgXcQ&mediaType=movie", roku.Requests);
                Assert.Contains("POST /launch/dev?contentId=p%201&mediaType=shortFormVideo&packageId=p%201&ownerid=o1", roku.Requests);
                Assert.Contains("POST /keypress/Home", roku.Requests);
            }
        }

        [Fact]
        public async Task RokuAdapterReportsFailureWhenDeviceDoesNotAnswer()
        {
            // Nothing listens on a fresh free port, so each request is refused; the adapter
            // reports this as false and a null status rather than throwing.
            var device = new RokuCastDeviceAdapter(new RokuDevice("http://127.0.0.1:" + FreePort() + "/", "Gone"));
            Assert.False(await device.CastHome());
            Assert.Null(await device.UpdatePlayerStatus());
        }

        [Fact]
        public async Task RokuCollectionFindsDeviceBySsdp()
        {
            using (var roku = new FakeHttp(FreePort(), RokuAnswers()))
            using (var ssdp = new UdpClient())
            {
                // Answers M-SEARCH for roku:ecp as a player would, pointing at the fake control port.
                ssdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                ssdp.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
                // Joining the SSDP multicast group lets the socket receive the program's M-SEARCH.
                ssdp.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
                var cts = new CancellationTokenSource();
                var responder = Task.Run(async () =>
                {
                    while (!cts.IsCancellationRequested)
                    {
                        var r = await ssdp.ReceiveAsync();
                        if (!Encoding.ASCII.GetString(r.Buffer).Contains("ST: roku:ecp")) continue;
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: roku:ecp\r\nLOCATION: " + roku.Root + "\r\nUSN: uuid:roku:ecp:TEST\r\n\r\n");
                        await ssdp.SendAsync(answer, answer.Length, r.RemoteEndPoint);
                    }
                });

                var devices = new RokuCastDeviceCollectionAdapter(new RokuDevices());
                IReadOnlyList<CastLib.ICastDevice> changed = null;
                // The handler keeps the last list raised, which is read after SearchForDevices
                // returns.
                devices.DevicesChanged += d => changed = d;
                await devices.SearchForDevices();
                cts.Cancel();

                // Real Rokus on the network may answer too, so only the device at the fake's
                // address must appear, exactly once.
                var found = Assert.Single(changed, d => d.DeviceAddress == roku.Root);
                Assert.Equal("Living Room Roku", found.FriendlyName);
                Assert.Equal("Roku", found.DeviceType);
            }
        }

        [Fact]
        public async Task AndroidTVServerRelaysPlayRequestToTheTV()
        {
            // The receiver app on the TV listens on 8080; a listener on this machine stands in for it.
            using (var tv = new FakeHttp(8080, new Dictionary<string, string>()))
            {
                int port = FreePort();
                var server = new AndroidTVServer(port);
                await server.StartAsync();
                try
                {
                    using (var client = new HttpClient())
                    {
                        string status = await client.GetStringAsync("http://127.0.0.1:" + port + "/api/status");
                        Assert.Contains("\"active\"", status);

                        var body = new StringContent("{\"url\": \"http://example.org/a b.mp4\"}", Encoding.UTF8, "application/json");
                        var response = await client.PostAsync("http://127.0.0.1:" + port + "/api/play", body);
                        Assert.Contains("\"success\": true", await response.Content.ReadAsStringAsync());

                        // GetStringAsync throws on an error status, so the wrong method is
                        // answered with a success status and the message in the body.
                        string wrongMethod = await client.GetStringAsync("http://127.0.0.1:" + port + "/api/play");
                        Assert.Contains("POST method required", wrongMethod);
                    }
                    // One request only, so the GET above was not relayed; EscapeDataString makes
                    // the URL a single path segment, http%3A%2F%2Fexample.org%2Fa%20b.mp4.
                    Assert.Equal(new[] { "POST /remote/play/url/" + Uri.EscapeDataString("http://example.org/a b.mp4") }, tv.Requests);
                }
                finally
                {
                    server.Stop();
                }
            }
        }
    }
}
