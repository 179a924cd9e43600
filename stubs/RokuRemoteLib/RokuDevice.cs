// Stand-in for RokuRemoteLib (not shipped, served by no registry): one Roku player, driven over Roku's
// External Control Protocol (HTTP on port 8060): queries, key presses and app launches.
using RokuRemoteLib.Channels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RokuRemoteLib
{
    public class RokuDevice
    {
        // The Roku app ids ECP launches: YouTube, the "Play on Roku" media player, the side-loaded Mitaren channel.
        const string YoutubeAppId = "837";
        const string MediaPlayerAppId = "15985";
        const string MitarenAppId = "dev";

        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public string FriendlyName { get; set; }
        /// <summary>The device's ECP root, e.g. http://192.168.1.20:8060/ (the SSDP LOCATION).</summary>
        public string RootLocation { get; set; }
        public DateTime LastSeen { get; set; }
        public string PlayerStatus { get; private set; }
        public string CurrentApp { get; private set; }

        public event Action<string> LogEntry;

        public RokuDevice(string rootLocation, string friendlyName)
        {
            RootLocation = rootLocation;
            FriendlyName = friendlyName;
            LastSeen = DateTime.Now;
        }

        public override string ToString() => FriendlyName + " (" + RootLocation + ")";

        Uri CommandUri(string command) => new Uri(new Uri(RootLocation), command.TrimStart('/'));

        public Task<XDocument> HandleGetCommandAsync(string command) => SendAsync(HttpMethod.Get, command, null);

        public Task<XDocument> HandlePostCommandAsync(string command, string body) => SendAsync(HttpMethod.Post, command, body ?? string.Empty);

        /// <summary>Sends one ECP request; the XML answer, or null when there is none (ECP posts answer an empty 200) or it failed.</summary>
        async Task<XDocument> SendAsync(HttpMethod method, string command, string body)
        {
            string text = await SendForTextAsync(method, command, body);
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try { return XDocument.Parse(text); }
            catch (Exception) { return null; }
        }

        async Task<string> SendForTextAsync(HttpMethod method, string command, string body)
        {
            try
            {
                var request = new HttpRequestMessage(method, CommandUri(command));
                if (body != null)
                    request.Content = new StringContent(body);
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    Log(method + " " + command + ": " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    if (!response.IsSuccessStatusCode)
                        return null;
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return text ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log(method + " " + command + " failed: " + ex.Message);
                return null;
            }
        }

        async Task<bool> PostAsync(string command) => await SendForTextAsync(HttpMethod.Post, command, string.Empty) != null;

        void Log(string entry) => LogEntry?.Invoke(FriendlyName + ": " + entry);

        static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

        public Task<bool> KeyPress(string key) => PostAsync("keypress/" + Escape(key));

        public Task<bool> RunApp(string appId) => PostAsync("launch/" + Escape(appId));

        public Task<bool> CastUrl(string url) => PostAsync("input/" + MediaPlayerAppId + "?t=v&u=" + Escape(url) + "&videoFormat=mp4");

        public Task<bool> CastYoutube(string youtubeId) => PostAsync("launch/" + YoutubeAppId + "?contentId=" + Escape(youtubeId) + "&mediaType=movie");

        public Task<bool> CastPackage(string packageId, string ownerId) =>
            PostAsync("launch/" + MitarenAppId + "?contentId=" + Escape(packageId) + "&mediaType=shortFormVideo&packageId=" + Escape(packageId) + "&ownerid=" + Escape(ownerId));

        public Task<bool> CastChannel(string channelName) =>
            PostAsync("launch/" + MitarenAppId + "?contentId=" + Escape(channelName) + "&mediaType=shortFormVideo&channelName=" + Escape(channelName));

        public Task<bool> CastHome() => PostAsync("launch/" + MitarenAppId);

        /// <summary>Reads the media player's state (play, pause, stop, ...) and the active app's name.</summary>
        public async Task<string> UpdatePlayerStatus()
        {
            var player = await HandleGetCommandAsync("query/media-player");
            if (player?.Root != null)
                PlayerStatus = (string)player.Root.Attribute("state");
            var app = await GetActiveApp();
            if (app != null)
                CurrentApp = app.Name;
            return PlayerStatus;
        }

        public async Task<List<RokuAppModel>> GetAllApps()
        {
            var doc = await HandleGetCommandAsync("query/apps");
            if (doc?.Root == null)
                return null;
            return doc.Root.Elements("app").Select(RokuAppModel.FromXml).ToList();
        }

        /// <summary>The app in front, with its icon; on the home screen the app has no id and no icon.</summary>
        public async Task<RokuAppModel> GetActiveApp()
        {
            var doc = await HandleGetCommandAsync("query/active-app");
            var app = RokuAppModel.FromXml(doc?.Root?.Element("app"));
            if (app != null && !string.IsNullOrEmpty(app.Id))
            {
                try { app.AppImage = await Client.GetByteArrayAsync(CommandUri("query/icon/" + Escape(app.Id))).ConfigureAwait(false); }
                catch (Exception ex) { Log("icon of " + app.Id + " failed: " + ex.Message); }
            }
            return app;
        }

        /// <summary>The tuner channels of a Roku TV; empty on players without a tuner.</summary>
        public async Task<List<RokuChannelModel>> GetAllChannels()
        {
            var doc = await HandleGetCommandAsync("query/tv-channels");
            if (doc?.Root == null)
                return new List<RokuChannelModel>();
            return doc.Root.Elements("channel").Select(RokuChannelModel.FromXml).ToList();
        }

        public async Task<RokuChannelModel> GetActiveChannel()
        {
            var doc = await HandleGetCommandAsync("query/tv-active-channel");
            return RokuChannelModel.FromXml(doc?.Root?.Element("channel"));
        }
    }
}
