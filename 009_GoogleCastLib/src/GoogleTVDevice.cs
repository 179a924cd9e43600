/*
 * Represents one TV that is reached either through an HTTP remote API on host:port or through the
 * Google Cast protocol, and Source decides which path each command takes. The URL-building cast
 * methods all end in CastUrl, which hands off to GoogleCastUrl for Cast devices and to PostCommand
 * for the others. CastYoutube first tries the remote endpoint and then falls back to CastUrl. A
 * failure returns false and leaves a message in LastError through SetError, while progress is
 * reported through the LogEntry event. One static HttpClient with a six-second timeout is shared
 * by every instance.
 */
using CastLib;
using System;
using System.Net;
using System.Threading.Tasks;

namespace GoogleCastLib
{
    public class GoogleTVDevice : ICastDevice
    {
        public string FriendlyName { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }
        public string DeviceAddress => Host + ":" + Port;
        /// <summary>
        /// Manual devices also report "GoogleTV", because only the GoogleCast source is singled
        /// out.
        /// </summary>
        public string DeviceType => Source == DeviceDiscoverySource.GoogleCast ? "GoogleCast" : "GoogleTV";
        public DateTime LastSeen { get; set; }
        /// <summary>
        /// Cleared at the start of CastUrl and CastYoutube and set only by SetError, so it holds
        /// the latest failure since one of those calls.
        /// </summary>
        public string LastError { get; private set; }

        public event Action<string> LogEntry;

        /// <summary>
        /// Defaults to MitarenApp, so a device built with the three-argument constructor goes
        /// through the HTTP remote endpoints until Source is set.
        /// </summary>
        public DeviceDiscoverySource Source { get; set; } = DeviceDiscoverySource.MitarenApp;

        // Internal representation of the GoogleCast IReceiver interface required by the protocol library.
        internal GoogleCast.IReceiver GoogleCastReceiver { get; set; }

        // Google Cast devices don't support remote commands.
        public bool SupportsRemote => Source != DeviceDiscoverySource.GoogleCast;

        private Uri BaseUri => new Uri("http://" + DeviceAddress);

        /// <summary>
        /// LastSeen starts at the creation time. Source keeps its default until the caller sets it,
        /// as the collection does with an object initializer.
        /// </summary>
        public GoogleTVDevice(string friendlyName, string host, int port)
        {
            FriendlyName = friendlyName;
            Host = host;
            Port = port;
            LastSeen = DateTime.Now;
        }

        public GoogleTVDevice(SerializableGoogleTVDevice s)
        {
            FriendlyName = s.FriendlyName;
            Host = s.Host;
            Port = s.Port;
            LastSeen = s.LastSeen;
            // Only the GoogleCast flag survives saving, so a device added as Manual comes back
            // from the file as MitarenApp.
            Source = s.IsGoogleCastOnly ? DeviceDiscoverySource.GoogleCast : DeviceDiscoverySource.MitarenApp;
        }

        // ── Cast commands ──────────────────────────────────────────────────────

        public async Task<bool> CastUrl(string url)
        {
            // Reset before dispatch so that a false result is paired with this call's error and
            // not an earlier one.
            LastError = null;

            if (Source == DeviceDiscoverySource.GoogleCast)
                return await GoogleCastUrl(url);

            var encoded = Uri.EscapeDataString(url);
            return await PostCommand("play/url/" + encoded);
        }

        public async Task<bool> CastYoutube(string youtubeId)
        {
            LastError = null;

            if (Source == DeviceDiscoverySource.GoogleCast)
                return await GoogleCastYoutube(youtubeId);

            // Try local Mitaren device endpoint first
            if (await PostCommand("play/youtube/" + Uri.EscapeDataString(youtubeId)))
                return true;

            // Fall back to casting the YouTube URL
            var url = "https://www.youtube.com/watch?v=" + youtubeId;
            // The fallback passes through CastUrl, which clears LastError again. An error from the
            // failed remote call is therefore dropped if the URL cast succeeds.
            return await CastUrl(url);
        }

        /// <summary>
        /// Builds a player URL from both ids and hands it to CastUrl, so it follows the same
        /// Source-based route as any URL.
        /// </summary>
        public async Task<bool> CastPackage(string packageId, string ownerId)
        {
            var url = "https://castportal.example/player?packageId=" + packageId + "&ownerId=" + ownerId;
            return await CastUrl(url);
        }

        public async Task<bool> CastChannel(string channelName)
        {
            // The channel name is escaped, so "News 24" appears as "News%2024" in the query.
            var url = "https://castportal.example/channel?name=" + Uri.EscapeDataString(channelName);
            return await CastUrl(url);
        }

        public async Task<bool> CastHome()
        {
            // Cast devices have no remote endpoint, so this returns false without setting
            // LastError.
            if (Source == DeviceDiscoverySource.GoogleCast) return false;
            return await PostCommand("launch/mitaren");
        }

        public async Task<bool> KeyPress(string key)
        {
            if (Source == DeviceDiscoverySource.GoogleCast) return false;
            // The key is appended after /remote/ as given, so a value such as "volume/up" posts to
            // /remote/volume/up.
            return await PostCommand(key);
        }

        // ── Status ─────────────────────────────────────────────────────────────

        public string PlayerStatus { get; private set; } = "unknown";
        public string CurrentApp { get; private set; } = "";

        /// <summary>
        /// Returns the raw JSON body on success and otherwise the new PlayerStatus, "unreachable"
        /// or "offline". Cast devices return "active", "unreachable" or "offline" instead of JSON.
        /// </summary>
        public async Task<string> UpdatePlayerStatus()
        {
            if (Source == DeviceDiscoverySource.GoogleCast)
                return await CheckGoogleCastReachable();

            try
            {
                // Any exception, including the shared client's six-second timeout, lands in the
                // catch and marks the device offline.
                var response = await _http.GetAsync(new Uri(BaseUri, "/status"));
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    PlayerStatus = "active";
                    return json;
                }
                else
                {
                    PlayerStatus = "unreachable";
                }
            }
            catch
            {
                PlayerStatus = "offline";
            }
            return PlayerStatus;
        }

        // ── Private helpers ────────────────────────────────────────────────────

        private async Task<bool> GoogleCastUrl(string url)
        {
            try
            {
                Log("GoogleCast: casting URL to " + FriendlyName + ": " + url);

                var sender = new GoogleCast.Sender();
                // A new Sender is created per call. It uses the stored receiver when one is set
                // and otherwise builds one from Host.
                await sender.ConnectAsync(GoogleCastReceiver ?? CreateReceiverFromHost());

                var mediaChannel = sender.GetChannel<GoogleCast.Channels.IMediaChannel>();
                // The media channel's application is launched before LoadAsync so that the load
                // request goes to a running receiver app.
                await sender.LaunchAsync(mediaChannel);

                // ContentId carries the URL itself, and the true argument asks the receiver to
                // start playback after loading.
                await mediaChannel.LoadAsync(new GoogleCast.Models.Media.MediaInformation { ContentId = url }, true);

                Log("GoogleCast: media loaded successfully on " + FriendlyName);
                return true;
            }
            catch (Exception ex)
            {
                SetError("Google Cast failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Tries a DIAL launch of the YouTube app first and uses Cast media loading only when that
        /// does not succeed. Only the second failure sets LastError.
        /// </summary>
        private async Task<bool> GoogleCastYoutube(string youtubeId)
        {
            // Primary: Google TV DIAL server (port 8008, HTTP)
            // Launches YouTube app natively — correct protocol for Google TV.
            Log("DIAL: launching YouTube on " + FriendlyName + " (video: " + youtubeId + ")");
            try
            {
                // DIAL uses port 8008 whatever Port holds, because Port for Cast devices is 8009.
                var dialUrl = new Uri("http://" + Host + ":8008/apps/YouTube");
                // The body is form-encoded, for example "v=abc123" for video id abc123.
                var content = new System.Net.Http.StringContent(
                    "v=" + Uri.EscapeDataString(youtubeId),
                    System.Text.Encoding.UTF8,
                    "application/x-www-form-urlencoded");
                var response = await _http.PostAsync(dialUrl, content);
                if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    Log("DIAL: YouTube launched successfully on " + FriendlyName);
                    return true;
                }
                // A non-success status does not return. It is logged, and control falls through to
                // the Cast fallback, as it does after any exception.
                Log("DIAL: YouTube launch returned " + (int)response.StatusCode + " " + response.StatusCode);
            }
            catch (Exception ex)
            {
                Log("DIAL: YouTube launch failed on " + FriendlyName + ": " + ex.Message);
            }

            // Fallback: GoogleCast protocol — may fail on Google TV devices but worth trying
            Log("GoogleCast: falling back to Cast V2 for YouTube on " + FriendlyName);
            // The fallback loads the watch URL as ordinary media, the same way GoogleCastUrl does.
            var url = "https://www.youtube.com/watch?v=" + youtubeId;
            try
            {
                var sender = new GoogleCast.Sender();
                await sender.ConnectAsync(GoogleCastReceiver ?? CreateReceiverFromHost());
                var mediaChannel = sender.GetChannel<GoogleCast.Channels.IMediaChannel>();
                await sender.LaunchAsync(mediaChannel);
                await mediaChannel.LoadAsync(new GoogleCast.Models.Media.MediaInformation { ContentId = url }, true);
                Log("GoogleCast: Cast V2 fallback succeeded on " + FriendlyName);
                return true;
            }
            catch (Exception ex)
            {
                SetError("YouTube cast failed — DIAL and Cast V2 both failed: " + ex.Message);
                return false;
            }
        }

        private async Task<string> CheckGoogleCastReachable()
        {
            // Google Cast devices don't expose a status HTTP endpoint.
            // Check TCP:8009 reachability as a proxy.
            try
            {
                using (var tcp = new System.Net.Sockets.TcpClient())
                {
                    // The connect attempt races a three-second delay. If the delay wins, the using
                    // block disposes the client and the status becomes "unreachable".
                    var connectTask = tcp.ConnectAsync(Host, 8009);
                    var timeoutTask = Task.Delay(3000);
                    // A faulted connect task also completes first, so tcp.Connected is checked as
                    // well; in that case the result is "unreachable", not "offline".
                    if (await Task.WhenAny(connectTask, timeoutTask) == connectTask && tcp.Connected)
                    {
                        PlayerStatus = "active";
                        return "active";
                    }
                }
                PlayerStatus = "unreachable";
                Log("GoogleCast: " + FriendlyName + " unreachable on port 8009");
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the race, such as from starting the connection,
                // mark the device offline.
                PlayerStatus = "offline";
                Log("GoogleCast: " + FriendlyName + " offline: " + ex.Message);
            }
            return PlayerStatus;
        }

        private GoogleCast.IReceiver CreateReceiverFromHost()
        {
            // Always targets port 8009, independent of Port. With no id passed, the receiver's Id
            // is the host.
            return new GoogleCastReceiverInfo(Host, 8009, FriendlyName);
        }

        private async Task<bool> PostCommand(string command)
        {
            try
            {
                var url = new Uri(BaseUri, "/remote/" + command);
                var response = await _http.PostAsync(url, null);
                // Any non-2xx status and any exception, timeouts included, produce false with
                // LastError set.
                if (!response.IsSuccessStatusCode)
                {
                    SetError("Command failed (" + (int)response.StatusCode + "): " + command);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SetError("Command failed: " + ex.Message);
                return false;
            }
        }

        private void SetError(string message)
        {
            LastError = message;
            Log("ERROR: " + message);
        }

        private void Log(string message)
        {
            // The device name prefix, as in "[Living Room] ERROR: ...", tells entries from several
            // devices apart when they share one log.
            LogEntry?.Invoke("[" + FriendlyName + "] " + message);
        }

        /// <summary>
        /// Shared by all instances. The six-second timeout bounds every remote command, status
        /// request and DIAL launch.
        /// </summary>
        private static readonly System.Net.Http.HttpClient _http = new System.Net.Http.HttpClient
        {
            Timeout = TimeSpan.FromSeconds(6)
        };
    }
}
