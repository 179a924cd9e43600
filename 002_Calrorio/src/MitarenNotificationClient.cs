/*
 * Keeps a SignalR connection to the API's notification hub and turns its server pushes into .NET
 * events. ConnectAsync wires six push handlers, registers the user, and then reports this PC's MAC
 * addresses. ConnectForInstallationAsync handles only token validation and registers the
 * installation. Both build a new HubConnection each call, throwing away any earlier one, and
 * repeat their registration after every automatic reconnect. The connection and the two ids are
 * shared by the registration, MAC-report and send methods, which return early, or return false,
 * unless the connection is currently Connected.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Calrorio.WakeOnLan;

namespace Calrorio
{
    /// <summary>
    /// SignalR client that connects to the Mitaren API hub for real-time notifications.
    /// Receives push-style events for new packages, call/chat notifications, and channel updates.
    /// </summary>
    public class MitarenNotificationClient : IDisposable
    {
        /// <summary>
        /// Null until the first connect call, then replaced by every later ConnectAsync or
        /// ConnectForInstallationAsync call.
        /// </summary>
        private HubConnection? _connection;
        /// <summary>
        /// Set only by ConnectAsync. It is read later by RegisterUserAsync and
        /// ReportLocalMacsAsync, including after reconnects.
        /// </summary>
        private string? _userId;
        /// <summary>
        /// Set by both connect modes. It is sent with user registration, installation registration
        /// and MAC reports.
        /// </summary>
        private string? _installationId;
        /// <summary>
        /// Only guards Dispose against running twice. Connect and send methods do not check it.
        /// </summary>
        private bool _disposed;

        // ------------------------------------------------------------------ //
        //  Events                                                             //
        // ------------------------------------------------------------------ //

        /// <summary>A new email, chat, or call notification package is available to fetch.</summary>
        public event Action<PackageReceivedArgs>? PackageReceived;

        /// <summary>A channel's metadata (name, icon, etc.) has been updated.</summary>
        public event Action<ChannelUpdatedArgs>? ChannelUpdated;

        /// <summary>Call notification received via hybrid SignalR event.</summary>
        public event Action<CallNotificationArgs>? CallNotificationReceived;

        /// <summary>Chat message received via hybrid SignalR event.</summary>
        public event Action<ChatMessageArgs>? ChatMessageReceived;

        /// <summary>A hybrid callback token was validated (e.g. proxy activation).</summary>
        public event Action<TokenValidatedArgs>? TokenValidated;

        /// <summary>MAC addresses reported by a peer from their subnet scan.</summary>
        public event Action<PeerMacsReportedArgs>? PeerMacsReceived;

        /// <summary>SignalR connection state changed (true = connected).</summary>
        public event Action<bool>? ConnectionStateChanged;

        /// <summary>True when the underlying SignalR connection is in the Connected state.</summary>
        public bool IsConnected => _connection?.State == HubConnectionState.Connected;

        // ------------------------------------------------------------------ //
        //  Connection Management                                              //
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Connect to the API notification hub and register the user for targeted notifications.
        /// </summary>
        public async Task ConnectAsync(string apiUrl, string userId, string installationId)
        {
            // The ids are stored before the connection exists, so the Reconnected handler's
            // RegisterUserAsync always sends the values from the latest ConnectAsync call.
            _userId = userId;
            _installationId = installationId;

            // Trailing slashes are trimmed so the path is not doubled, e.g. "base/" and "base"
            // both give "base/notificationHub".
            var hubUrl = $"{apiUrl.TrimEnd('/')}/notificationHub";

            // Each call builds a fresh connection and disposes any earlier one first, so its
            // handlers stop firing.
            if (_connection != null) { try { await _connection.DisposeAsync(); } catch (Exception) { } }
            // Automatic reconnect retries after 0, 2, 5, 10, 30 and 60 seconds. If all six
            // attempts fail, the connection closes and the Closed handler below runs.
            _connection = new HubConnectionBuilder()
                .WithUrl(hubUrl)
                .WithAutomaticReconnect(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5),
                                                TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60) })
                .Build();

            // Event handlers
            _connection.On<PackageReceivedArgs>("PackageReceived", args =>
            {
                // Each user-mode push handler does the same three steps: it logs, stamps
                // PushNotificationManager.LastPushNotificationReceived with local time, and then
                // raises the matching event. The stamp is set even when nothing subscribes.
                App.LogEvent($"SignalR: PackageReceived - pkg={args.PackageId} type={args.NotificationType} subject=\"{args.Subject}\" from={args.SenderEmail} ts={args.Timestamp:o}");
                PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                PackageReceived?.Invoke(args);
            });

            _connection.On<ChannelUpdatedArgs>("ChannelUpdated", args =>
            {
                App.LogEvent($"SignalR: ChannelUpdated - channel={args.ChannelId} name=\"{args.ChannelName}\" ts={args.Timestamp:o}");
                PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                ChannelUpdated?.Invoke(args);
            });

            _connection.On<CallNotificationArgs>("CallNotification", args =>
            {
                App.LogEvent($"SignalR: CallNotification - id={args.NotificationId} subject=\"{args.Subject}\" from={args.SenderEmail} sender={args.SenderUserID}");
                PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                CallNotificationReceived?.Invoke(args);
            });

            _connection.On<ChatMessageArgs>("ChatMessage", args =>
            {
                App.LogEvent($"SignalR: ChatMessage - id={args.MessageId} room={args.ChatRoomID} from={args.SenderEmail} sender={args.SenderUserID}");
                PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                ChatMessageReceived?.Invoke(args);
            });

            _connection.On<TokenValidatedArgs>("TokenValidated", args =>
            {
                App.LogEvent($"SignalR: TokenValidated - {args.Email}");
                PushNotificationManager.LastPushNotificationReceived = DateTime.Now;
                TokenValidated?.Invoke(args);
            });

            // Unlike the other handlers, this one does not stamp LastPushNotificationReceived. It
            // passes the report to PeerMacStore.Save before raising the event. Macs may be null,
            // and the log then counts 0.
            _connection.On<PeerMacsReportedArgs>("PeerMacsReported", args =>
            {
                App.LogEvent($"SignalR: PeerMacsReported from user {args.UserId} ({args.Macs?.Count ?? 0} MACs)");
                PeerMacStore.Save(args);
                PeerMacsReceived?.Invoke(args);
            });

            // Reconnect handlers
            _connection.Reconnecting += error =>
            {
                // While reconnecting, listeners are told the connection is down. The hub passes
                // the error that caused the drop, and a null error is logged as "transport lost".
                App.LogEvent($"SignalR: Reconnecting... ({error?.Message ?? "transport lost"})");
                ConnectionStateChanged?.Invoke(false);
                return Task.CompletedTask;
            };

            // A reconnect brings a new connection id, so the user is registered again before
            // listeners hear true. This means they are never told "connected" for a connection the
            // hub has not yet seen registered.
            _connection.Reconnected += async connectionId =>
            {
                App.LogEvent($"SignalR: Reconnected ({connectionId})");
                await RegisterUserAsync();
                ConnectionStateChanged?.Invoke(true);
            };

            // Runs after DisconnectAsync, with a null error logged as "clean", or after the
            // reconnect schedule above runs out.
            _connection.Closed += error =>
            {
                App.LogEvent($"SignalR: Connection closed ({error?.Message ?? "clean"})");
                ConnectionStateChanged?.Invoke(false);
                return Task.CompletedTask;
            };

            // If StartAsync throws, the failure is only logged and reported as false. Automatic
            // reconnect does not retry a first start that failed, so the caller must call a
            // connect method again.
            try
            {
                await _connection.StartAsync();
                // RegisterUserAsync catches its own errors, so "connected" is logged and raised
                // even when registration or the MAC report failed.
                await RegisterUserAsync();
                App.LogEvent($"SignalR: Connected to {hubUrl}");
                ConnectionStateChanged?.Invoke(true);
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: Failed to connect - {ex.Message}");
                ConnectionStateChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Connect in proxy / activation mode: register only for token-validation events
        /// for the given installation, without registering as a normal user.
        /// </summary>
        public async Task ConnectForInstallationAsync(string apiUrl, string installationId)
        {
            // _userId is left as it was, so a later ReportLocalMacsAsync call in this mode sends
            // whatever the last ConnectAsync stored, or null.
            _installationId = installationId;
            var hubUrl = $"{apiUrl.TrimEnd('/')}/notificationHub";

            if (_connection != null) { try { await _connection.DisposeAsync(); } catch (Exception) { } }
            _connection = new HubConnectionBuilder()
                .WithUrl(hubUrl)
                .WithAutomaticReconnect(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5),
                                                TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60) })
                .Build();

            // TokenValidated is the only hub message handled in this mode. Unlike the user-mode
            // handler, it does not stamp LastPushNotificationReceived.
            _connection.On<TokenValidatedArgs>("TokenValidated", args =>
            {
                App.LogEvent($"SignalR: TokenValidated (activation) - {args.Email}");
                TokenValidated?.Invoke(args);
            });

            _connection.Reconnecting += error =>
            {
                App.LogEvent($"SignalR activation: Reconnecting... ({error?.Message ?? "transport lost"})");
                ConnectionStateChanged?.Invoke(false);
                return Task.CompletedTask;
            };

            _connection.Reconnected += async connectionId =>
            {
                App.LogEvent($"SignalR activation: Reconnected ({connectionId})");
                // Installation registration is repeated on each reconnect for the same reason as
                // user registration in ConnectAsync.
                await RegisterInstallationAsync();
                ConnectionStateChanged?.Invoke(true);
            };

            _connection.Closed += error =>
            {
                App.LogEvent($"SignalR activation: Connection closed ({error?.Message ?? "clean"})");
                ConnectionStateChanged?.Invoke(false);
                return Task.CompletedTask;
            };

            try
            {
                await _connection.StartAsync();
                await RegisterInstallationAsync();
                App.LogEvent($"SignalR activation: Connected to {hubUrl}");
                ConnectionStateChanged?.Invoke(true);
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR activation: Failed to connect - {ex.Message}");
                ConnectionStateChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Register this connection as an activation/callback target for token
        /// validation events.
        /// </summary>
        private async Task RegisterInstallationAsync()
        {
            try
            {
                // Returns without invoking when there is no connection or it is not Connected, for
                // example when called during a reconnect. Hub errors are logged, not thrown.
                if (_connection?.State != HubConnectionState.Connected) return;
                await _connection.InvokeAsync("RegisterInstallation", _installationId);
                App.LogEvent($"SignalR: Registered installation {_installationId}");
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: RegisterInstallation failed - {ex.Message}");
            }
        }

        /// <summary>
        /// Sends the user and installation ids to the hub, then reports local MACs. If the
        /// RegisterUser call throws, the MAC report is skipped for this connection.
        /// </summary>
        private async Task RegisterUserAsync()
        {
            try
            {
                if (_connection?.State != HubConnectionState.Connected) return;

                // Arguments are sent in this order: user id, then installation id. InvokeAsync
                // completes only after the hub method has finished.
                await _connection.InvokeAsync("RegisterUser", _userId, _installationId);
                App.LogEvent($"SignalR: Registered as user {_userId}");

                // Report this PC's MAC addresses so the API can associate them with
                // the user for Wake-on-LAN routing. Best-effort.
                await ReportLocalMacsAsync();
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: RegisterUser failed - {ex.Message}");
            }
        }

        /// <summary>
        /// Send this PC's detected local MAC addresses to the API. Best-effort —
        /// failures are logged and otherwise ignored.
        /// </summary>
        public async Task ReportLocalMacsAsync()
        {
            try
            {
                // Public so callers can resend MACs at any time. It quietly does nothing while
                // disconnected.
                if (_connection?.State != HubConnectionState.Connected) return;

                var macs = WakeOnLanService.GetLocalMacs();
                // With no detected adapters, nothing is sent and nothing is logged.
                if (macs.Count == 0) return;

                var entries = new System.Collections.Generic.List<PeerMacEntry>();
                foreach (var m in macs)
                {
                    // Each local adapter becomes one entry, with its NIC type sent as the enum's
                    // name. For example, two adapters give two entries and the log line "Reported
                    // 2 local MAC(s)".
                    entries.Add(new PeerMacEntry
                    {
                        MacAddress = m.MacAddress,
                        NicType = m.NicType.ToString(),
                        IpV4 = m.LastIpV4
                    });
                }

                // The user id goes first, which is null when only installation mode has been used.
                // Any hub error ends in the catch below and is logged, not thrown.
                await _connection.InvokeAsync("ReportMacs", _userId, _installationId, entries);
                App.LogEvent($"SignalR: Reported {entries.Count} local MAC(s)");
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: ReportMacs failed — {ex.Message}");
            }
        }

        /// <summary>Disconnect from the hub.</summary>
        public async Task DisconnectAsync()
        {
            // Stops the connection but keeps the object, so IsConnected turns false and a later
            // connect call disposes it.
            if (_connection != null)
            {
                try
                {
                    // Stopping raises Closed, so listeners get ConnectionStateChanged(false).
                    // Errors from stopping are swallowed.
                    await _connection.StopAsync();
                }
                catch (Exception) { }
            }
        }

        // ------------------------------------------------------------------ //
        //  Hybrid Send Methods                                                //
        // ------------------------------------------------------------------ //

        /// <summary>Send a call notification via hybrid SignalR, targeting a specific user or broadcasting.</summary>
        public async Task<bool> SendCallNotificationAsync(string targetUserId, CallNotificationArgs args)
        {
            try
            {
                // Returns false for three cases: no connection, not Connected, or a hub error. It
                // returns true only after the hub invocation completes. The skip for "not
                // connected" is logged.
                if (_connection?.State != HubConnectionState.Connected)
                {
                    App.LogEvent("SignalR: SendCallNotification skipped — not connected");
                    return false;
                }
                await _connection.InvokeAsync("SendCallNotification", targetUserId, args);
                App.LogEvent($"SignalR: SendCallNotification sent to {targetUserId} ({args.Subject})");
                return true;
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: SendCallNotification failed — {ex.Message}");
                return false;
            }
        }

        /// <summary>Send a chat message via hybrid SignalR, targeting a specific user or broadcasting.</summary>
        public async Task<bool> SendChatMessageAsync(string targetUserId, ChatMessageArgs args)
        {
            try
            {
                // Same contract as SendCallNotificationAsync, except that being disconnected
                // returns false without a log entry.
                if (_connection?.State != HubConnectionState.Connected) return false;
                await _connection.InvokeAsync("SendChatMessage", targetUserId, args);
                App.LogEvent($"SignalR: ChatMessage sent to {targetUserId}");
                return true;
            }
            catch (Exception ex)
            {
                App.LogEvent($"SignalR: SendChatMessage failed — {ex.Message}");
                return false;
            }
        }

        // ------------------------------------------------------------------ //
        //  Dispose                                                            //
        // ------------------------------------------------------------------ //

        public void Dispose()
        {
            // A second call returns at once. The flag is set before disposal starts.
            if (_disposed) return;
            _disposed = true;
            try
            {
                // Dispose is synchronous, so the connection's asynchronous disposal is started
                // without waiting for it to finish. _connection still refers to the disposed
                // object afterwards.
                _connection?.DisposeAsync();
            }
            catch (Exception) { }
        }
    }

    // ---------------------------------------------------------------------- //
    //  Event Data Models                                                     //
    // ---------------------------------------------------------------------- //

    public class PackageReceivedArgs
    {
        /// <summary>
        /// Filled by name from the hub's PackageReceived payload. Missing string fields stay null.
        /// </summary>
        public string? UserId { get; set; }
        public string? PackageId { get; set; }
        public string? NotificationType { get; set; }
        public string? SenderEmail { get; set; }
        public string? Subject { get; set; }
        /// <summary>
        /// A missing timestamp leaves DateTime's default value, which the handler's log then prints
        /// in round-trip "o" format.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Payload of ChannelUpdated, logged with channel id and name before the ChannelUpdated event
    /// is raised.
    /// </summary>
    public class ChannelUpdatedArgs
    {
        public string? UserId { get; set; }
        public string? ChannelId { get; set; }
        public string? ChannelName { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Used in both directions: it is received through the CallNotification handler and sent as the
    /// second argument of SendCallNotification.
    /// </summary>
    public class CallNotificationArgs
    {
        public string? NotificationId { get; set; }
        public string? SenderUserID { get; set; }
        public string? SenderEmail { get; set; }
        public string? SenderName { get; set; }
        public string? SenderAvatar { get; set; }
        public string? SenderInstallationID { get; set; }
        public string? Subject { get; set; }
        public string? Message { get; set; }
        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// Used in both directions: it is received through the ChatMessage handler and sent by
    /// SendChatMessageAsync.
    /// </summary>
    public class ChatMessageArgs
    {
        public string? MessageId { get; set; }
        public string? ChatRoomID { get; set; }
        public string? SenderUserID { get; set; }
        public string? SenderEmail { get; set; }
        public string? SenderName { get; set; }
        public string? SenderAvatar { get; set; }
        public string? SenderInstallationID { get; set; }
        public string? Message { get; set; }
        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// Raised in both connect modes. Only the email is written to the log.
    /// </summary>
    public class TokenValidatedArgs
    {
        public string? InstallationId { get; set; }
        public string? Email { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>One MAC address reported for an installation.</summary>
    public class PeerMacEntry
    {
        /// <summary>
        /// Locally built entries take this from the adapter's MAC. Entries from peers keep whatever
        /// the hub sent.
        /// </summary>
        public string? MacAddress { get; set; }
        /// <summary>
        /// The NIC type is carried as text, the enum's name, rather than the enum itself.
        /// </summary>
        public string? NicType { get; set; }
        public string? IpV4 { get; set; }
    }

    /// <summary>
    /// Payload of PeerMacsReported. It is stored through PeerMacStore before subscribers are
    /// called.
    /// </summary>
    public class PeerMacsReportedArgs
    {
        public string? UserId { get; set; }
        public string? InstallationId { get; set; }
        /// <summary>
        /// May be null in a received payload. The handler's log treats a null list as zero MACs.
        /// </summary>
        public System.Collections.Generic.List<PeerMacEntry>? Macs { get; set; }
    }
}
