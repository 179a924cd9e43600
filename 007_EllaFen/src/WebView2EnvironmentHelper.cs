using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EllaFen
{
    /// <summary>
    /// Creates and caches a shared WebView2 environment for all WebView2 controls in the app.
    /// Call PreWarm() at app startup to create the environment eagerly.
    /// </summary>
    public static class WebView2EnvironmentHelper
    {
        private static readonly object _lock = new object();
        private static CoreWebView2Environment _sharedEnvironment;
        private static Task<CoreWebView2Environment> _initTask;

        /// <summary>
        /// Creates the shared environment eagerly. Call once at app startup to pre-warm WebView2.
        /// </summary>
        public static void PreWarm()
        {
            // Fire-and-forget. A failure is logged inside CreateEnvironmentAsync and resets the
            // cached task, so a later call retries.
            _ = GetSharedEnvironmentAsync();
        }

        public static Task<CoreWebView2Environment> GetSharedEnvironmentAsync()
        {
            // Lock-free fast path once an environment exists. Until then, callers share one
            // pending task.
            if (_sharedEnvironment != null)
                return Task.FromResult(_sharedEnvironment);

            Task<CoreWebView2Environment> task;
            lock (_lock)
            {
                // Only one creation task is started, however many callers arrive before it
                // finishes.
                task = _initTask ??= CreateEnvironmentAsync();
                if (task.IsFaulted)
                    _initTask = null;
            }

            return task;
        }

        private static async Task<CoreWebView2Environment> CreateEnvironmentAsync()
        {
            try
            {
                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren", "WebView2Cache");

                var options = new CoreWebView2EnvironmentOptions();

                // A null browser folder selects the installed WebView2 Runtime. The user data
                // folder is per user and shared by every control that uses this environment.
                _sharedEnvironment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
                return _sharedEnvironment;
            }
            catch (Exception ex)
            {
                // Log the environment creation failure so we know exactly what's wrong
                MitarenLogger.LogException(ex, "WebView2EnvironmentHelper.CreateEnvironmentAsync");

                // Reset so next call retries instead of returning a cached failed task
                lock (_lock) { _initTask = null; }
                // Wraps the failure with an install hint while keeping the original exception as
                // the inner exception.
                throw new InvalidOperationException(
                    "WebView2 runtime failed to initialize. Ensure the WebView2 Runtime is installed.\n\n" +
                    ex.Message, ex);
            }
        }
    }
}
