/*
 * Starts AndroidTVServer on a free loopback port, fetches the root page over HTTP and checks that
 * the served HTML is the template with all its placeholders replaced; the server is stopped in
 * finally so a failed assertion still frees the port.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Calrorio;
using Xunit;

namespace Calrorio.Tests
{
    /// <summary>
    /// The Android TV page: AndroidTVServer fills in the template shipped beside the program.
    /// </summary>
    public class AndroidTVServerTests
    {
        [Fact]
        public async Task HomePageIsTheTemplateWithEveryPlaceholderFilledIn()
        {
            // Port 0 lets the system pick an unused port; stopping the listener at once frees it
            // for the server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();

            var server = new AndroidTVServer(port);
            await server.StartAsync();
            try
            {
                using (var client = new HttpClient())
                {
                    string page = await client.GetStringAsync("http://127.0.0.1:" + port + "/");

                    Assert.DoesNotContain("Template Loading", page);
                    Assert.DoesNotContain("{{", page);
                    Assert.Contains("<title>Mitaren TV</title>", page);
                    Assert.Contains("data-action=\"broadcast\"", page);
                    Assert.Contains("case 'broadcast':", page);
                    Assert.Contains("Server: ", page);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
