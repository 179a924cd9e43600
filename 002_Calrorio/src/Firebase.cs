/*
 * Keeps a server-sent event stream open on this user's notifications path of the Firebase
 * database. For each put or patch carrying data, it records the time of the last push and asks the
 * status page to sync. StartFirebaseListener checks the address and logon, opens the stream and
 * hands it to ReadEvents on a background task; StopFirebaseListener cancels the token they share.
 * Status and LastError hold the state for display.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Calrorio
{
    /// <summary>
    /// The first push channel (PushNotificationManager.InitWithCascade): a Firebase Realtime Database stream
    /// (server-sent events) on notifications/{user ID}. Each put or patch there means something new for this
    /// user, and a channel sync fetches it, as for the hub's PackageReceived. The database address is the
    /// appSettings key FirebaseUrl; without it the listener does not start and the cascade goes on.
    /// </summary>
    public class Firebase
    {
        /// <summary>
        /// Made anew by each start; stopping cancels the latest one, which ReadEvents checks before
        /// each line.
        /// </summary>
        private CancellationTokenSource _cts;

        public string Status { get; private set; } = "stopped";

        public string LastError { get; private set; }

        public async Task<bool> StartFirebaseListener()
        {
            string baseUrl = ConfigurationManager.AppSettings["FirebaseUrl"];
            if (string.IsNullOrEmpty(baseUrl))
            {
                Status = "not configured";
                LastError = "no FirebaseUrl in the program's settings";
                return false;
            }
            if (string.IsNullOrEmpty(App.CurrentUserID))
            {
                Status = "disconnected";
                LastError = "not logged on";
                return false;
            }

            _cts = new CancellationTokenSource();
            // No timeout, because the stream stays open for as long as the listener runs.
            var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            try
            {
                // For example, a base ending in "/" and user ID "a b" give base +
                // "/notifications/a%20b.json": the slash is trimmed and the ID escaped.
                var request = new HttpRequestMessage(HttpMethod.Get, baseUrl.TrimEnd('/') + "/notifications/" + Uri.EscapeDataString(App.CurrentUserID) + ".json");
                request.Headers.Accept.ParseAdd("text/event-stream");
                // ResponseHeadersRead returns once the headers arrive, so the open body can be
                // read as a stream.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cts.Token);
                if (!response.IsSuccessStatusCode)
                {
                    Status = response.StatusCode == System.Net.HttpStatusCode.Unauthorized ? "locked (unauthorized)" : "disconnected";
                    LastError = "HTTP " + (int)response.StatusCode;
                    client.Dispose();
                    return false;
                }
                Status = "connected";
                LastError = null;
                var stream = await response.Content.ReadAsStreamAsync();
                // The reader runs unawaited, so true is returned as soon as the stream opens;
                // ReadEvents takes over the client and disposes it.
                _ = Task.Run(() => ReadEvents(client, stream, _cts.Token));
                return true;
            }
            catch (Exception ex)
            {
                Status = "disconnected";
                LastError = ex.Message;
                client.Dispose();
                return false;
            }
        }

        public void StopFirebaseListener()
        {
            _cts?.Cancel();
            Status = "stopped";
        }

        private void ReadEvents(HttpClient client, Stream stream, CancellationToken ct)
        {
            try
            {
                using (client)
                using (var reader = new StreamReader(stream))
                {
                    string eventName = null;
                    string line;
                    while (!ct.IsCancellationRequested && (line = reader.ReadLine()) != null)
                    {
                        // The event name applies to the data lines that follow it, until the next
                        // event line.
                        if (line.StartsWith("event:"))
                            eventName = line.Substring(6).Trim();
                        else if (line.StartsWith("data:") && (eventName == "put" || eventName == "patch") && line.Substring(5).Trim() != "null")
                        {
                            // This runs on a background thread, so the sync is queued on the
                            // status page's dispatcher.
                            PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                            App.StatusPage?.Dispatcher.BeginInvoke(new Action(() => App.StatusPage.SyncNow()));
                        }
                        else if (line.StartsWith("data:") && (eventName == "auth_revoked" || eventName == "cancel"))
                        {
                            // A revoked auth or cancel event ends the loop with a locked status;
                            // the using blocks still close the reader and client.
                            Status = "locked (" + eventName + ")";
                            return;
                        }
                    }
                }
                // If the server ends the stream without a stop, the status becomes disconnected;
                // after a stop it stays stopped.
                if (!ct.IsCancellationRequested) Status = "disconnected";
            }
            catch (Exception ex)
            {
                // Errors after a stop leave Status and LastError untouched.
                if (!ct.IsCancellationRequested) { Status = "disconnected"; LastError = ex.Message; }
            }
        }
    }
}
