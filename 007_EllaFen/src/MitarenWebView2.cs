using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace EllaFen
{
    /// <summary>
    /// Custom WebView2 wrapper that prevents initialization race conditions.
    /// Tracks readiness state.
    /// Handles WebView2 process crashes and initialization timeouts gracefully.
    /// </summary>
    public class MitarenWebView2 : WebView2
    {
        /// <summary>Whether this WebView2 is ready. Uses CoreWebView2InitializationCompleted which fires reliably.</summary>
        public bool IsReady { get; private set; }

        /// <summary>True if WebView2 initialization failed (timeout, crash, etc). The control is unusable.</summary>
        public bool HasFailed { get; set; }

        /// <summary>
        /// Timeout for WebView2 initialization. If CoreWebView2 isn't ready within this time,
        /// the control is marked as failed.
        /// Default 15 seconds.
        /// </summary>
        public static TimeSpan InitTimeout { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>Serializes initialization to prevent multiple concurrent EnsureCoreWebView2Async calls.</summary>
        private readonly object _initLock = new object();
        private TaskCompletionSource<bool> _initTcs;
        private string _instanceName;

        /// <summary>Name shown in error messages and logs.</summary>
        public string InstanceName
        {
            get => _instanceName;
            set => _instanceName = value;
        }

        /// <summary>Fired when initialization completes.</summary>
        public event EventHandler Ready;

        /// <summary>Fired if WebView2 failed to initialize.</summary>
        public event EventHandler<WebView2InitFailedEventArgs> InitFailed;

        /// <summary>Fired if WebView2 process crashed. Subscribers should recover by reloading the page.</summary>
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessCrashed;

        public MitarenWebView2()
        {
            // Subscribed in the constructor so the completion event is not missed, even when
            // initialization is started by something other than InitializeAsync.
            CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
        }

        /// <summary>
        /// Resets a failed WebView2 so InitializeAsync() can be called again to retry.
        /// Use this when a webview was disposed (e.g. via Close()) and needs to be recreated.
        /// If already ready, this is a no-op.
        /// </summary>
        public void ResetForRetry()
        {
            // A ready control keeps its state. Otherwise the failure flag and the shared
            // completion source are cleared, so the next InitializeAsync claims a fresh init slot.
            if (IsReady) return;
            HasFailed = false;
            lock (_initLock)
            {
                _initTcs = null;
            }
        }

        /// <summary>
        /// Initializes WebView2 with timeout. Returns true if initialization completed successfully.
        /// If it times out or fails, sets HasFailed=true and fires InitFailed event.
        /// Multiple calls while initialization is in progress return the same result (no duplicate init).
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            // These checks run before the lock. After a failure, every call returns false until
            // ResetForRetry clears HasFailed.
            if (IsReady) return true;
            if (HasFailed) return false;

            // Prevent concurrent EnsureCoreWebView2Async calls — use lock to safely claim the init slot
            TaskCompletionSource<bool> tcs;
            lock (_initLock)
            {
                if (_initTcs != null)
                {
                    // Another caller is already initializing — await their TCS
                    tcs = _initTcs;
                }
                else
                {
                    // We're the first caller — set the TCS under lock before any async work
                    _initTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // Leaving tcs null marks this caller as the one that runs the initialization.
                    // Later callers find _initTcs set and await it instead of calling
                    // EnsureCoreWebView2Async again.
                    tcs = null;
                }
            }

            // If we got an existing TCS, await it outside the lock (don't block other threads)
            if (tcs != null) return await tcs.Task;

            // Only the caller that claimed the slot reaches this point.
            var name = GetName();
            Log($"[{name}] InitializeAsync starting");

            try
            {
                // Wait for shared environment (may already be cached)
                var env = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();

                // Use a CancellationTokenSource to cancel the timeout after init succeeds
                using var cts = new CancellationTokenSource(InitTimeout);

                // Race: EnsureCoreWebView2Async vs timeout
                var initTask = EnsureCoreWebView2Async(env);
                // Shares the token with cts, so cancelling after a successful init ends the delay
                // early. The delay is never awaited after that, so its cancellation raises nothing
                // here.
                var timeoutTask = Task.Delay(InitTimeout, cts.Token);

                // EnsureCoreWebView2Async is not cancelled when the timeout wins. It may still
                // complete later and raise the completion event.
                var completed = await Task.WhenAny(initTask, timeoutTask);

                // If both tasks finish together, the init result wins over the timeout.
                if (completed == timeoutTask && !initTask.IsCompleted)
                {
                    // Timeout won — WebView2 took too long
                    HasFailed = true;
                    var msg = $"[{name}] WebView2 initialization TIMED OUT after {InitTimeout.TotalSeconds}s";
                    Log(msg);
                    LogEvent(msg);
                    InitFailed?.Invoke(this, new WebView2InitFailedEventArgs(msg, null));
                    // Callers waiting on the shared completion source receive false. _initTcs
                    // stays set, so only ResetForRetry allows another attempt.
                    _initTcs?.TrySetResult(false);
                    return false;
                }

                // Init finished first — cancel the timeout
                cts.Cancel();

                // Wait for CoreWebView2 to be ready (may fire just after EnsureCoreWebView2Async)
                await initTask;

                // IsReady is set only by OnCoreWebView2InitializationCompleted. If that handler
                // has not run by now, callers get false without HasFailed being set.
                _initTcs?.TrySetResult(IsReady);
                return IsReady;
            }
            catch (OperationCanceledException)
            {
                // Initialization was cancelled
                _initTcs?.TrySetResult(IsReady);
                // No failure event is raised on cancellation. The result reflects whatever
                // readiness the completion handler recorded.
                return IsReady;
            }
            catch (Exception ex)
            {
                // This also catches the InvalidOperationException thrown when the shared
                // environment cannot be created.
                HasFailed = true;
                var msg = $"[{name}] WebView2 initialization EXCEPTION: {ex.Message}";
                Log(msg);
                LogEvent(msg);
                InitFailed?.Invoke(this, new WebView2InitFailedEventArgs(msg, ex));
                _initTcs?.TrySetResult(false);
                return false;
            }
        }

        private void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            var name = GetName();

            // A success flag alone is not enough: CoreWebView2 must be non-null before
            // ProcessFailed can be hooked.
            if (e.IsSuccess && CoreWebView2 != null)
            {
                IsReady = true;
                HasFailed = false;
                Log($"[{name}] CoreWebView2 initialized OK");
                LogEvent($"[{name}] WebView2 ready");

                // Register for process failure events for crash recovery
                CoreWebView2.ProcessFailed += OnProcessFailed;

                // Ready is raised only after the crash handler is attached, so subscribers never
                // see a ready control without crash reporting.
                Ready?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                HasFailed = true;
                // InitializationException may be null, so fallback text keeps the log message
                // complete.
                var errMsg = e.InitializationException?.Message ?? "Unknown error";
                var errType = e.InitializationException?.GetType().Name ?? "?";
                var msg = $"[{name}] CoreWebView2 init FAILED: [{errType}] {errMsg}";
                Log(msg);
                LogEvent(msg);
                if (e.InitializationException != null)
                {
                    MitarenLogger.LogException(e.InitializationException, $"WebView2 init ({name})");
                }
                InitFailed?.Invoke(this, new WebView2InitFailedEventArgs(msg, e.InitializationException));
            }
        }

        /// <summary>
        /// Handles WebView2 process failures (renderer crash, renderer hang, browser process crash).
        /// For these, fires ProcessCrashed so subscribers can recover by reloading.
        /// </summary>
        private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            var name = GetName();
            var msg = $"[{name}] WebView2 PROCESS FAILED: Kind={e.ProcessFailedKind}, Reason={e.Reason}, ExitCode={e.ExitCode}";
            Log(msg);
            LogEvent(msg);

            // Only these three kinds clear readiness and raise ProcessCrashed. Any other kind is
            // logged only.
            if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
            {
                // Cleared before notifying, so subscribers that check IsUsable during recovery see
                // false.
                IsReady = false;
                ProcessCrashed?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Checks whether this WebView2 is ready AND usable (not disposed).
        /// Returns false if the control was closed/disposed rather than just pending.
        /// </summary>
        public bool IsUsable()
        {
            // A control that is not ready is reported unusable without touching the control.
            if (!IsReady) return false;
            try
            {
                // Test if the control is still alive by accessing a property
                var _ = Visibility;
                // Reading Visibility throws on a torn-down control. A live control can still
                // report null here.
                return CoreWebView2 != null;
            }
            catch (ObjectDisposedException) { return false; }
            catch (InvalidComObjectException) { return false; }
            catch (COMException) { return false; }
            catch { return false; }
        }

        private string GetName()
        {
            // Use InstanceName if set, otherwise fall back to Tag from XAML, then Name, then type
            if (!string.IsNullOrEmpty(_instanceName)) return _instanceName;
            // Tag counts as a name only when it holds a non-empty string.
            var tagObj = Tag as string;
            if (!string.IsNullOrEmpty(tagObj)) return tagObj;
            // Name may be an empty string, which is returned as is. The type name is used only
            // when Name is null.
            return Name ?? GetType().Name;
        }

        private static void Log(string message)
        {
            MitarenBrowserLog.LogEntry(message);
        }

        private static void LogEvent(string message)
        {
            MitarenLogger.LogEvent(message);
        }
    }

    /// <summary>
    /// Carries the logged message and the exception. The exception is null for a timeout and may be
    /// null for a failed completion event.
    /// </summary>
    public class WebView2InitFailedEventArgs : EventArgs
    {
        public string Message { get; }
        public Exception Exception { get; }
        public WebView2InitFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }
    }
}
