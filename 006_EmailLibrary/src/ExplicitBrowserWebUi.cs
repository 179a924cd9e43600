/*
 * Carries out the interactive step of an MSAL sign-in. It listens on the redirect URI with
 * HttpListener and opens the authorization URI in the default browser. It takes the first request
 * that arrives, answers it with a completion page and returns that request's URL to MSAL. Progress
 * and errors go to an optional log callback with a fixed prefix, and the listener is stopped on
 * success, on failure and on cancellation.
 */
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EmailLibrary
{
    /// <summary>
    /// Custom WebUI that explicitly opens the default browser and handles the redirect.
    /// This works around issues where MSAL fails to auto-launch the browser.
    /// </summary>
    internal class ExplicitBrowserWebUi : ICustomWebUi
    {
        /// <summary>
        /// Optional sink; while it is null, Log does nothing.
        /// </summary>
        private readonly Action<string> _logCallback;

        public ExplicitBrowserWebUi(Action<string> logCallback = null)
        {
            _logCallback = logCallback;
        }

        private void Log(string message)
        {
            _logCallback?.Invoke("[CustomWebUi] " + message);
        }

        /// <summary>
        /// The redirect URI must be an address HttpListener can bind, such as an http localhost
        /// address.
        /// </summary>
        public async Task<Uri> AcquireAuthorizationCodeAsync(
            Uri authorizationUri,
            Uri redirectUri,
            CancellationToken cancellationToken)
        {
            Log("AcquireAuthorizationCodeAsync called");
            Log($"Authorization URI: {authorizationUri}");
            Log($"Redirect URI: {redirectUri}");

            // Start HTTP listener to capture the redirect
            string listenUrl = redirectUri.ToString();
            if (!listenUrl.EndsWith("/"))
                listenUrl += "/";

            Log($"Starting HTTP listener on: {listenUrl}");

            using (var listener = new HttpListener())
            {
                try
                {
                    // Adding the prefix or starting can fail, for example when the port is in use.
                    // The error is rethrown as InvalidOperationException with the original
                    // exception as the inner one.
                    listener.Prefixes.Add(listenUrl);
                    listener.Start();
                    Log("HTTP listener started successfully");
                }
                catch (Exception ex)
                {
                    Log($"ERROR: Failed to start HTTP listener: {ex.Message}");
                    throw new InvalidOperationException($"Failed to start local HTTP listener: {ex.Message}", ex);
                }

                // Open browser explicitly - this is the key!
                Log("Launching browser...");
                try
                {
                    // UseShellExecute lets the OS open the URL with its default handler, since a
                    // URL is not an executable file.
                    var psi = new ProcessStartInfo
                    {
                        FileName = authorizationUri.ToString(),
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                    Log("Browser launched successfully");
                }
                catch (Exception ex)
                {
                    Log($"ERROR: Failed to launch browser: {ex.Message}");
                    // The listener is stopped before throwing, so the port is released.
                    listener.Stop();
                    throw new InvalidOperationException($"Failed to open browser: {ex.Message}", ex);
                }

                // Wait for the callback
                Log("Waiting for authorization callback...");
                try
                {
                    // Only the first request to the prefix is taken and returned as the redirect.
                    // Cancelling the token stops the listener, which ends this wait.
                    HttpListenerContext context;
                    using (cancellationToken.Register(() => listener.Stop()))
                        context = await listener.GetContextAsync();
                    // If cancellation comes in as the request arrives, OperationCanceledException
                    // is raised instead of a result being returned.
                    cancellationToken.ThrowIfCancellationRequested();
                    string responseUrl = context.Request.Url.ToString();

                    Log($"Received callback: {responseUrl}");

                    // Send response to browser
                    string responseHtml = "<html><body style='font-family:sans-serif;text-align:center;padding:40px;background:#fff'>" +
                        "<div style='margin-bottom:24px'>" +
                            "<img src='https://media.example/images/logo.png' alt='Mitaren' style='height:40px;filter:invert(1)' />" +
                        "</div>" +
                        "<h2 style='color:#34a853'>Authentication Complete</h2>" +
                        "<p style='color:#666'>You can close this window and return to Mitaren.</p>" +
                        "<script>window.close();</script>" +
                    "</body></html>";

                    // ContentLength64 is the UTF-8 byte count of the page, not its character
                    // count.
                    byte[] buffer = Encoding.UTF8.GetBytes(responseHtml);
                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                    context.Response.Close();

                    Log("Sent response to browser, returning authorization URI");
                    // The full URL, query string included, goes back to MSAL, which reads the
                    // authorization code or the error from it.
                    return new Uri(responseUrl);
                }
                catch (Exception ex)
                {
                    Log($"ERROR: Failed to receive callback: {ex.Message}");
                    // When the failure came from cancellation stopping the listener, it is
                    // reported as OperationCanceledException; otherwise the original exception is
                    // rethrown with its stack.
                    cancellationToken.ThrowIfCancellationRequested();
                    throw;
                }
                finally
                {
                    // Also runs after a successful return, before the using block disposes the
                    // listener.
                    listener.Stop();
                    Log("HTTP listener stopped");
                }
            }
        }
    }
}
