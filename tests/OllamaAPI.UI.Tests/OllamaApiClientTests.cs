using OllamaAPI;
using OllamaStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace OllamaAPI.UI.Tests
{
    public class OllamaApiClientTests
    {
        /// <summary>
        /// Starts the Ollama stand-in on a free loopback port with the given models installed.
        /// </summary>
        static OllamaStandInServer Server(out OllamaApiClient client, params string[] models)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var server = new OllamaStandInServer(port, models);
            server.Start();
            client = new OllamaApiClient("http://localhost:" + port);
            return server;
        }

        /// <summary>
        /// Reports at once, in order (Progress&lt;T&gt; would post them to the thread pool).
        /// </summary>
        class Lines : List<string>, IProgress<string>
        {
            /// <summary>
            /// Adds under a lock on itself; the order of the list is the order of the calls.
            /// </summary>
            public void Report(string value) { lock (this) Add(value); }
        }

        [Fact]
        public async Task InstallModel_ReportsPercentProgress_AndTheModelIsThenListed()
        {
            using (Server(out var client))
            {
                // The server starts with no models installed.
                Assert.Empty((await client.ListModelsAsync()).Models);

                var progress = new Lines();
                await client.InstallModelAsync("llama3.2", progress);

                Assert.Equal("pulling manifest", progress.First());
                Assert.Equal("success", progress.Last());
                // The page reads the word before the first '%' as the percentage.
                var percents = progress.Where(p => p.Contains("%")).Select(p => double.Parse(p.Split('%')[0].Split(' ').Last())).ToList();
                Assert.Equal(new double[] { 0, 25, 50, 75, 100 }, percents);

                var model = (await client.ListModelsAsync()).Models.Single();
                // The installed name gains the :latest tag, and its family is the base name.
                Assert.Equal("llama3.2:latest", model.Name);
                Assert.Equal("llama3.2", model.Details.Family);
            }
        }

        [Fact]
        public async Task GenerateAIResponse_ReturnsTheAnswerText_OrTheServersError()
        {
            using (Server(out var client, "mistral:7b"))
            {
                var answer = await client.GenerateAIResponseAsync("Is this email urgent?", "mistral:7b", null, null);
                Assert.Contains("Is this email urgent?", answer.Text);

                // An unknown model makes the client throw HttpRequestException carrying the
                // server's "not found" message.
                var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.GenerateAIResponseAsync("Hi", "gemma2", null, null));
                Assert.Contains("not found", ex.Message);
            }
        }

        [Fact]
        public async Task DeleteModel_RemovesIt_AndAnUnknownModelFails()
        {
            using (Server(out var client, "phi3", "gemma2:2b"))
            {
                // Deleting "phi3" leaves only the tagged model.
                await client.DeleteModelAsync("phi3");
                Assert.Equal("gemma2:2b", (await client.ListModelsAsync()).Models.Single().Name);

                var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.DeleteModelAsync("phi3"));
                // A second delete of the same model fails with 404 in the exception message.
                Assert.Contains("404", ex.Message);
            }
        }

        [Fact]
        public async Task ListAvailableModels_ReadsTheShippedCatalogue()
        {
            var catalogue = await new OllamaApiClient("http://localhost:1").ListAvailableModelsAsync(true);
            // The llama3.2 entry must carry the 3b tag and a non-empty description.
            Assert.Contains(catalogue, m => m.Name == "llama3.2" && m.Tags.Contains("3b") && !string.IsNullOrEmpty(m.Description));
        }
    }
}
