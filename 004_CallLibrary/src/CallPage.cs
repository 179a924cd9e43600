/*
 * Hosts a WebView2 control that loads a local call.html page and bridges it to .NET: public
 * methods push commands into the page as JavaScript calls, and JSON messages the page posts back
 * are turned into .NET events. Script is only called directly once the page has posted a "ready"
 * message. Until then, user info and one call action (initiate or an incoming offer) wait in
 * fields that ProcessPendingAction flushes. Loaded initializes WebView2, wires the message and
 * permission handlers, and navigates. Unloaded sets a flag that silences every message except logs
 * and asks the page to end the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using EllaFen;

namespace CallLibrary
{
    /// <summary>
    /// Page that hosts the WebRTC video call.
    /// </summary>
    public partial class CallPage : Page
    {
        /// <summary>Raised when the local SDP offer/answer is ready for signaling.</summary>
        public event Action<string, string> SignalReady;

        /// <summary>Raised when the call state changes.</summary>
        public event Action<string> CallStateChanged;

        /// <summary>Raised for diagnostic logging.</summary>
        public event Action<string> DiagnosticLog;

        /// <summary>Raised when the page asks to navigate elsewhere.</summary>
        public event Action<string> NavigateRequested;

        /// <summary>Raised when a recording is saved. Passes the file path.</summary>
        public event Action<string> RecordingCompleted;

        /// <summary>Raised when user clicks Crop to resize the video frame.</summary>
        public event Action CropRegionRequested;

        /// <summary>Raised when user asks to call again.</summary>
        public event Action CallAgainRequested;

        /// <summary>Raised when the caller initiates hanging up.</summary>
        public event Action HangupInitiated;

        /// <summary>
        /// Set true only by the page's "ready" message and never reset here; it gates InitiateCall,
        /// ReceiveOffer and both Set*UserInfo methods.
        /// </summary>
        private bool _webViewReady;
        /// <summary>
        /// Set once in Unloaded and never cleared; after that only "log" messages from the page are
        /// handled.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// A single slot holding either "initiate" or "offer:" followed by the raw SDP. A later
        /// call overwrites an earlier one, so InitiateCall then ReceiveOffer before ready leaves
        /// only the offer queued.
        /// </summary>
        private string _pendingAction;
        /// <summary>
        /// A non-null name is what triggers the flush; a stored avatar without a name is never
        /// sent.
        /// </summary>
        private string _pendingRemoteUserName;
        private string _pendingRemoteUserAvatar;
        /// <summary>
        /// Set only while the page is not ready, whereas the local avatar field is written on every
        /// SetLocalUserInfo call.
        /// </summary>
        private string _pendingLocalUserName;
        private string _pendingLocalUserAvatar;

        private void Log(string message)
        {
            // Prefixes each line with the local time to milliseconds (HH:mm:ss.fff) so host and
            // page logs can be ordered.
            var ts = $"[CallPage {DateTime.Now:HH:mm:ss.fff}] {message}";
            DiagnosticLog?.Invoke(ts);
        }

        public CallPage()
        {
            InitializeComponent();
            Loaded += CallPage_Loaded;
            Unloaded += CallPage_Unloaded;
            Log("CallPage created");
        }

        private async void CallPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log("Loaded: initializing WebView2");
                // A false result is treated as failure: the status text is shown, "failed" is
                // raised, and no handlers are attached.
                var ok = await CallWebView.InitializeAsync();
                if (!ok)
                {
                    Log("Loaded: WebView2 init FAILED (timeout or error)");
                    StatusText.Text = "WebView2 init failed (timeout)";
                    CallStateChanged?.Invoke("failed");
                    return;
                }
                Log("Loaded: WebView2 core initialized");

                // Subscribed before navigation so the page's "ready" message cannot arrive before
                // anything is listening.
                CallWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                CallWebView.CoreWebView2.PermissionRequested += (s, args) =>
                {
                    Log($"Loaded: permission requested: {args.PermissionKind}");
                    // Camera and microphone are granted without a prompt; other permission kinds
                    // are left unchanged, so WebView2's default handling applies to them.
                    if (args.PermissionKind == CoreWebView2PermissionKind.Camera ||
                        args.PermissionKind == CoreWebView2PermissionKind.Microphone)
                    {
                        args.State = CoreWebView2PermissionState.Allow;
                        Log($"Loaded: auto-allowed {args.PermissionKind}");
                    }
                };

                // Prefer local WebRTC folder (same directory as the DLL)
                var dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Looks first in a WebRTC folder beside the executing assembly, then in one under
                // the application base directory.
                var folder = Path.Combine(dllDir, "WebRTC");
                var path = Path.Combine(folder, "call.html");
                if (!File.Exists(path))
                {
                    Log("Loaded: call.html not at " + path + ", trying app base");
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebRTC");
                    path = Path.Combine(folder, "call.html");
                }

                if (File.Exists(path))
                {
                    string uri = new Uri(path).AbsoluteUri;
                    Log("Loaded: navigating to " + uri);
                    CallWebView.CoreWebView2.Navigate(uri);
                }
                else
                {
                    Log("Loaded: ERROR — call.html not found at " + path);
                    StatusText.Text = "Error: call.html not found";
                    CallStateChanged?.Invoke("failed");
                }
            }
            catch (Exception ex)
            {
                // Because the handler is async void, any exception must be caught here or it would
                // escape to the dispatcher.
                Log("Loaded: EXCEPTION — " + ex.GetType().Name + ": " + ex.Message);
                StatusText.Text = "WebView2 init failed: " + ex.Message;
                CallStateChanged?.Invoke("failed");
            }
        }

        private void CallPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before ending the call so any messages the page posts while shutting
            // down are dropped.
            _disposed = true;
            try
            {
                Log("Unloaded: ending call (disposed=true, events suppressed)");
                // The null-conditional skips the script when WebView2 never initialized; the
                // script call is not awaited.
                CallWebView.CoreWebView2?.ExecuteScriptAsync("endCall()");
            }
            catch (Exception ex) { Log("Unloaded: EXCEPTION — " + ex.GetType().Name + ": " + ex.Message); }
        }

        // ── Public API ────────────────────────────────────────────────────────

        public void InitiateCall()
        {
            if (_webViewReady)
            {
                Log("InitiateCall: WebView ready, executing initiateCall()");
                CallWebView.CoreWebView2.ExecuteScriptAsync("initiateCall()");
            }
            else
            {
                Log("InitiateCall: WebView NOT ready, queuing as pending action");
                _pendingAction = "initiate";
            }
        }

        public void ReceiveOffer(string sdp)
        {
            // The null-safe length reports 0 for a null SDP before the emptiness check rejects it.
            Log($"ReceiveOffer: sdp length={sdp?.Length ?? 0}, webViewReady={_webViewReady}");
            if (string.IsNullOrEmpty(sdp))
            {
                Log("ReceiveOffer: ERROR — SDP is null or empty!");
                CallStateChanged?.Invoke("failed");
                return;
            }
            if (_webViewReady)
            {
                // Serializing turns the SDP into one double-quoted JavaScript literal with
                // newlines and quotes escaped, so multi-line SDP fits inside the call.
                var safeSdp = JsonConvert.SerializeObject(sdp);
                Log($"ReceiveOffer: executing receiveOffer(), escaped length={safeSdp.Length}");
                CallWebView.CoreWebView2.ExecuteScriptAsync($"receiveOffer({safeSdp})");
            }
            else
            {
                Log("ReceiveOffer: WebView NOT ready, queuing as pending action");
                // The raw SDP is kept; escaping happens later in ProcessPendingAction, which
                // strips the six-character prefix.
                _pendingAction = "offer:" + sdp;
            }
        }

        public void ReceiveAnswer(string sdp)
        {
            Log($"ReceiveAnswer: sdp length={sdp?.Length ?? 0}");
            if (string.IsNullOrEmpty(sdp))
            {
                Log("ReceiveAnswer: ERROR — SDP is null or empty!");
                CallStateChanged?.Invoke("failed");
                return;
            }
            // Unlike an offer, an answer is never queued; it is sent whenever the core object
            // exists.
            if (CallWebView.CoreWebView2 == null)
            {
                Log("ReceiveAnswer: ERROR — CoreWebView2 is null!");
                CallStateChanged?.Invoke("failed");
                return;
            }
            var safeSdp = JsonConvert.SerializeObject(sdp);
            Log($"ReceiveAnswer: executing receiveAnswer(), escaped length={safeSdp.Length}");
            CallWebView.CoreWebView2.ExecuteScriptAsync($"receiveAnswer({safeSdp})");
        }

        public void SetLocalUserInfo(string name, string avatarUrl = null)
        {
            // Only the first 60 characters of the avatar are logged; Math.Min guards shorter
            // values, and a null avatar logs as empty.
            Log($"SetLocalUserInfo: name={name}, avatar={avatarUrl?.Substring(0, Math.Min(avatarUrl?.Length ?? 0, 60))}");
            // Stored before the readiness check; it is only used later if a pending local name
            // also exists.
            _pendingLocalUserAvatar = avatarUrl;
            if (_webViewReady)
            {
                // A null name becomes the empty string literal "" in the script call.
                var safeName = JsonConvert.SerializeObject(name ?? "");
                var safeAvatar = JsonConvert.SerializeObject(avatarUrl ?? "");
                CallWebView.CoreWebView2.ExecuteScriptAsync($"setLocalUser({safeName}, {safeAvatar})");
            }
            else
            {
                // A null name leaves this field null, so nothing is flushed for the local user on
                // ready.
                _pendingLocalUserName = name;
            }
        }

        public void SetRemoteUserInfo(string name, string avatarUrl)
        {
            Log($"SetRemoteUserInfo: name={name}, avatar={avatarUrl?.Substring(0, Math.Min(avatarUrl?.Length ?? 0, 60))}");
            if (_webViewReady)
            {
                var safeName = JsonConvert.SerializeObject(name ?? "");
                var safeAvatar = JsonConvert.SerializeObject(avatarUrl ?? "");
                CallWebView.CoreWebView2.ExecuteScriptAsync($"setRemoteUser({safeName}, {safeAvatar})");
            }
            else
            {
                Log("SetRemoteUserInfo: WebView NOT ready, storing as pending");
                // As with the local user, a null name here means the pending remote info is not
                // sent on ready.
                _pendingRemoteUserName = name;
                _pendingRemoteUserAvatar = avatarUrl;
            }
        }

        public void EndCall()
        {
            Log("EndCall: executing endCall()");
            // A no-op when WebView2 was never created.
            CallWebView.CoreWebView2?.ExecuteScriptAsync("endCall()");
        }

        public void ApplyCrop(int left, int top, int width, int height)
        {
            Log($"ApplyCrop: {left},{top},{width},{height}");
            // Integers are interpolated directly because they need no escaping.
            CallWebView.CoreWebView2?.ExecuteScriptAsync($"applyCrop({left},{top},{width},{height})");
        }

        // ── WebMessage handler ────────────────────────────────────────────────

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // The page must post flat objects of string values. A bare string or a nested
                // object fails to deserialize into the dictionary and ends in the catch block.
                var json = e.WebMessageAsJson;
                var msg = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                if (msg == null || !msg.ContainsKey("type"))
                {
                    // The raw JSON is truncated to 200 characters in the log.
                    Log("WebMessage: received unrecognized message: " + json?.Substring(0, Math.Min(json?.Length ?? 0, 200)));
                    return;
                }
                var type = msg["type"];

                // Log messages still pass after Unloaded so shutdown diagnostics are kept.
                if (_disposed && type != "log")
                {
                    Log("WebMessage: SUPPRESSED (disposed) type=" + type);
                    return;
                }

                switch (type)
                {
                    case "ready":
                        Log("WebMessage: JS signaled ready");
                        // The flag is set before flushing so the queued scripts are not re-queued.
                        _webViewReady = true;
                        StatusText.Visibility = Visibility.Collapsed;
                        ProcessPendingAction();
                        break;
                    case "signal":
                        // Missing keys default to the empty string here and in the cases below.
                        var signalType = msg.ContainsKey("signalType") ? msg["signalType"] : "";
                        var sdp = msg.ContainsKey("sdp") ? msg["sdp"] : "";
                        Log($"WebMessage: signal type={signalType}, sdp length={sdp.Length}");
                        if (string.IsNullOrEmpty(sdp))
                        {
                            Log("WebMessage: WARNING — signal SDP is empty!");
                        }
                        // Forwarded even with an empty SDP; only a warning is logged.
                        SignalReady?.Invoke(signalType, sdp);
                        break;
                    case "state":
                        var state = msg.ContainsKey("state") ? msg["state"] : "";
                        Log("WebMessage: state=" + state);
                        CallStateChanged?.Invoke(state);
                        break;
                    case "navigate":
                        var target = msg.ContainsKey("target") ? msg["target"] : "";
                        Log("WebMessage: navigate target=" + target);
                        NavigateRequested?.Invoke(target);
                        break;
                    case "recording":
                        var recordingData = msg.ContainsKey("data") ? msg["data"] : "";
                        // Defaults to "audio/webm" when the page omits a MIME type.
                        var mimeType = msg.ContainsKey("mimeType") ? msg["mimeType"] : "audio/webm";
                        Log($"WebMessage: recording data received, base64 length={recordingData.Length}, mimeType={mimeType}");
                        SaveRecording(recordingData, mimeType);
                        break;
                    case "requestCrop":
                        Log("WebMessage: crop region requested by user");
                        CropRegionRequested?.Invoke();
                        break;
                    case "callAgain":
                        Log("WebMessage: call again requested by user");
                        CallAgainRequested?.Invoke();
                        break;
                    case "hangup":
                        Log("WebMessage: user initiated hangup");
                        HangupInitiated?.Invoke();
                        break;
                    case "screenShareState":
                        // Only logged; no event is raised for screen-share changes.
                        var sharing = msg.ContainsKey("sharing") ? msg["sharing"] : "";
                        Log("WebMessage: screenShareState sharing=" + sharing);
                        break;
                    case "log":
                        var logMsg = msg.ContainsKey("message") ? msg["message"] : "";
                        // Forwarded as sent, without the CallPage timestamp prefix.
                        DiagnosticLog?.Invoke(logMsg);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("WebMessage: EXCEPTION parsing message — " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void SaveRecording(string base64Data, string mimeType)
        {
            try
            {
                if (string.IsNullOrEmpty(base64Data))
                {
                    Log("SaveRecording: no data to save");
                    return;
                }

                // Any MIME type containing "webm" gets .webm and all others get .ogg. For example,
                // "video/webm;codecs=vp8" gives .webm, while "audio/mp4" also gives .ogg.
                var extension = mimeType.Contains("webm") ? ".webm" : ".ogg";
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren", "Recordings");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(dir);

                // Names have one-second resolution, and WriteAllBytes overwrites, so two
                // recordings saved in the same second share one file.
                var filename = $"call_{DateTime.Now:yyyyMMdd_HHmmss}{extension}";
                var filePath = Path.Combine(dir, filename);
                // Invalid base64 throws FormatException, which the catch logs, and
                // RecordingCompleted is not raised.
                var audioBytes = Convert.FromBase64String(base64Data);
                File.WriteAllBytes(filePath, audioBytes);

                Log($"SaveRecording: saved {audioBytes.Length} bytes to {filePath}");
                RecordingCompleted?.Invoke(filePath);
            }
            catch (Exception ex)
            {
                Log("SaveRecording: EXCEPTION — " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void ProcessPendingAction()
        {
            // Remote info, then local info, then the call action, so both users are set in the
            // page before a call starts or an offer is handled.
            if (_pendingRemoteUserName != null)
            {
                var safeName = JsonConvert.SerializeObject(_pendingRemoteUserName);
                var safeAvatar = JsonConvert.SerializeObject(_pendingRemoteUserAvatar ?? "");
                Log($"ProcessPendingAction: sending pending remote user info: {_pendingRemoteUserName}");
                CallWebView.CoreWebView2.ExecuteScriptAsync($"setRemoteUser({safeName}, {safeAvatar})");
                _pendingRemoteUserName = null;
                _pendingRemoteUserAvatar = null;
            }

            if (_pendingLocalUserName != null)
            {
                var safeName = JsonConvert.SerializeObject(_pendingLocalUserName);
                var safeAvatar = JsonConvert.SerializeObject(_pendingLocalUserAvatar ?? "");
                CallWebView.CoreWebView2.ExecuteScriptAsync($"setLocalUser({safeName}, {safeAvatar})");
                _pendingLocalUserName = null;
                // The local avatar is cleared together with the name.
                _pendingLocalUserAvatar = null;
            }

            if (_pendingAction == null)
            {
                return;
            }

            // Long values such as an SDP are cut to 50 characters plus "..." in the log.
            Log("ProcessPendingAction: action=" + (_pendingAction.Length > 50 ? _pendingAction.Substring(0, 50) + "..." : _pendingAction));

            if (_pendingAction == "initiate")
            {
                CallWebView.CoreWebView2.ExecuteScriptAsync("initiateCall()");
            }
            else if (_pendingAction.StartsWith("offer:"))
            {
                // Six is the length of "offer:"; the remaining text is the SDP stored by
                // ReceiveOffer.
                var sdp = _pendingAction.Substring(6);
                Log($"ProcessPendingAction: processing queued offer, sdp length={sdp.Length}");
                var safeSdp = JsonConvert.SerializeObject(sdp);
                CallWebView.CoreWebView2.ExecuteScriptAsync($"receiveOffer({safeSdp})");
            }

            // Cleared whatever the value was, so an unrecognized action is dropped after one
            // attempt.
            _pendingAction = null;
        }
    }
}
