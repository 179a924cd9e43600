/*
 * Checks that GetServiceClient builds a new client on each call, on BasicHttpBinding, pointed at
 * the ServiceAddress that the shared collection fixture sets to a loopback port.
 */
using System.ServiceModel;
using Xunit;

namespace TelmeTo.Tests
{
    [Collection("web service")]
    public class ServiceClientTests
    {
        [Fact]
        public void ClientIsCreatedOnBasicHttpAtTheSettingsAddress()
        {
            var client = SSManifest.GetServiceClient();

            Assert.Equal(SSManifest.ServiceAddress, client.Endpoint.Address.Uri.ToString());
            Assert.StartsWith("http://127.0.0.1:", client.Endpoint.Address.Uri.ToString());
            Assert.IsType<BasicHttpBinding>(client.Endpoint.Binding);
            Assert.NotSame(client, SSManifest.GetServiceClient());
        }
    }
}
