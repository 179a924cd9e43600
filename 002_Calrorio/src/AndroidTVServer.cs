/*
 * Runs a small HTTP server that serves a TV-style HTML menu page and a few JSON endpoints, and
 * forwards play requests to a receiver device over HTTP. StartAsync opens an HttpListener and
 * starts a background accept loop; each request goes to ProcessRequestAsync, which routes it to
 * page generation, the API handler or a 404. The page is built by filling placeholders in an HTML
 * template file with generated menu markup and a script fragment. A play request is read as JSON
 * and passed to SendUrlToAndroidTV, which posts the escaped URL to port 8080 on the target device.
 * The file also holds a WPF converter that formats TimeSpan values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calrorio
{
    public class AndroidTVServer
    {
        /// <summary>
        /// Created anew on each start, so a stopped server can be started again on the same
        /// instance.
        /// </summary>
        private HttpListener _listener;
        /// <summary>
        /// Read by the accept loop and by its exception filter, and cleared by Stop to end that
        /// loop.
        /// </summary>
        private bool _isRunning = false;
        private readonly int _port;
        /// <summary>
        /// Chosen once in the constructor; each page request checks again only whether this one
        /// path exists.
        /// </summary>
        private readonly string _templatePath;

        /// <summary>
        /// Raised from the accept loop and from request tasks, so handlers run on background
        /// threads, not the UI thread.
        /// </summary>
        public event Action<string> OnLog;
        public bool IsRunning => _isRunning;
        public int Port => _port;

        public AndroidTVServer(int port = 8000)
        {
            _port = port;

            string[] possiblePaths = {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "AndroidTVInterface.html"),
            Path.Combine(Directory.GetCurrentDirectory(), "Templates", "AndroidTVInterface.html"),
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "Templates", "AndroidTVInterface.html")
        };

            // Takes the first candidate that exists; if none does, the base-directory path is kept
            // so later errors report a concrete location.
            _templatePath = possiblePaths.FirstOrDefault(File.Exists) ?? possiblePaths[0];
        }

        public async Task StartAsync()
        {
            // A second call while running does nothing instead of creating another listener on the
            // same port.
            if (_isRunning) return;

            try
            {
                OnLog?.Invoke($"Attempting to start server on port {_port}...");

                _listener = new HttpListener();
                // The wildcard host prefix makes the listener accept requests sent to any host
                // name or address on this port.
                _listener.Prefixes.Add($"http://*:{_port}/");
                _listener.Start();

                _isRunning = true;
                OnLog?.Invoke($"✅ Android TV Server started successfully on port {_port}");

                // The accept loop runs unawaited, so StartAsync finishes as soon as the listener
                // has started.
                _ = Task.Run(async () =>
                {
                    while (_isRunning && _listener.IsListening)
                    {
                        try
                        {
                            var context = await _listener.GetContextAsync();
                            // Each request runs on its own task, so requests can overlap;
                            // ProcessRequestAsync catches and logs its own errors.
                            _ = Task.Run(() => ProcessRequestAsync(context));
                        }
                        catch (Exception ex) when (_isRunning)
                        {
                            // After Stop clears the flag the filter no longer matches, so the
                            // exception thrown by the stopped listener leaves the loop and ends
                            // the background task without being logged.
                            OnLog?.Invoke($"Server error: {ex.Message}");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                OnLog?.Invoke($"Failed to start server: {ex.Message}");
                throw;
            }
        }

        public void Stop()
        {
            if (!_isRunning) return;

            // The flag is cleared before the listener stops so the accept loop's filter treats the
            // resulting exception as shutdown.
            _isRunning = false;
            _listener?.Stop();
            _listener?.Close();

            OnLog?.Invoke("Android TV Server stopped");
        }

        private async Task ProcessRequestAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            try
            {
                var path = request.Url?.AbsolutePath ?? "/";
                OnLog?.Invoke($"Request: {request.HttpMethod} {path}");

                string responseContent;
                string contentType;

                // Three paths serve the same page; any other path outside /api/ gets a 404.
                if (path == "/" || path == "/index" || path == "/tv")
                {
                    responseContent = await GenerateAndroidTVInterfaceAsync();
                    contentType = "text/html";
                }
                else if (path.StartsWith("/api/"))
                {
                    responseContent = await HandleApiRequest(path, context);
                    contentType = "application/json";
                }
                else
                {
                    response.StatusCode = 404;
                    responseContent = "<h1>404 - Not Found</h1>";
                    contentType = "text/html";
                }

                // Content length is taken from the UTF-8 byte count, not the string length,
                // because the emoji and symbols in the content need several bytes each.
                var buffer = Encoding.UTF8.GetBytes(responseContent);
                response.ContentType = contentType;
                response.ContentLength64 = buffer.Length;

                // Ensure status
                if (response.StatusCode == 0) response.StatusCode = 200;

                // The 404 branch set its status before this shared write, so the same write serves
                // found and not-found pages.
                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                OnLog?.Invoke($"Request processing error: {ex.Message}");
                try
                {
                    // Changing the status only works if no body has been sent yet; any failure
                    // here is swallowed so the finally block still runs.
                    response.StatusCode = 500;
                    var errorBuffer = Encoding.UTF8.GetBytes($"<h1>500 - Internal Server Error</h1><p>{ex.Message}</p>");
                    await response.OutputStream.WriteAsync(errorBuffer, 0, errorBuffer.Length);
                }
                catch { }
            }
            finally
            {
                // Closing the response is what sends it to the client; an error on close is
                // ignored because the request is finished either way.
                try { response.Close(); } catch { }
            }
        }

        private async Task<string> GenerateAndroidTVInterfaceAsync()
        {
            try
            {
                OnLog?.Invoke($"Looking for template at: {_templatePath}");

                string template;
                if (File.Exists(_templatePath))
                {
                    template = File.ReadAllText(_templatePath);
                    OnLog?.Invoke($"Template loaded successfully, length: {template.Length}");
                }
                else
                {
                    OnLog?.Invoke($"Template file not found at: {_templatePath}");
                    OnLog?.Invoke($"Current directory: {Directory.GetCurrentDirectory()}");
                    OnLog?.Invoke($"Base directory: {AppDomain.CurrentDomain.BaseDirectory}");
                    // Thrown so the catch below returns the inline fallback page instead of
                    // failing the request.
                    throw new FileNotFoundException($"Template not found: {_templatePath}");
                }

                // Get server's IP for display
                var serverIP = GetLocalIPAddress();

                var menuItems = GenerateMenuItems();
                var menuActions = GenerateMenuActions();

                // Each placeholder is replaced at every place it appears; a placeholder missing
                // from the template is skipped without an error.
                return template
                    .Replace("{{APP_TITLE}}", "Mitaren TV")
                    .Replace("{{APP_NAME}}", "Mitaren")
                    .Replace("{{LOGO_URL}}", "https://portal.example/images/whitelogo.png")
                    .Replace("{{MENU_ITEMS}}", menuItems)
                    .Replace("{{MENU_ACTIONS}}", menuActions)
                    .Replace("{{FOOTER_TEXT}}", $"Mitaren Android TV v1.0.9 • Server: {serverIP}:{_port}");
            }
            catch (Exception ex)
            {
                OnLog?.Invoke($"Error generating interface: {ex.Message}");
                // Verbatim interpolated string: the doubled braces in the CSS produce literal
                // braces, while the exception message and address are filled in.
                return $@"<!DOCTYPE html>
<html>
<head>
    <title>Mitaren TV</title>
    <style>
        body {{ background: linear-gradient(135deg, #000000 0%, #1a237e 50%, #000051 100%); 
               color: white; font-family: Arial; text-align: center; padding: 50px; }}
    </style>
</head>
<body>
    <h1>🔧 Mitaren TV - Template Loading</h1>
    <p>Template Error: {ex.Message}</p>
    <p>Server running on {GetLocalIPAddress()}:{_port}</p>
    <p>This is a fallback page. Please check server logs.</p>
</body>
</html>";
            }
        }

        private string GenerateMenuItems()
        {
            var menuItems = new List<string>
    {
        CreateMenuItem("discover", "🔍 Discover", "Find and connect to nearby devices"),
        CreateMenuItem("broadcast", "📡 Broadcast", "Start broadcasting to connected devices"),
        CreateMenuItem("settings", "⚙️ Settings", "Configure your Mitaren preferences"),
        CreateMenuItem("help", "❓ Help", "Get support and learn more")
    };

            // The separator's spaces indent each following item in the page source, so the markup
            // lines up with the template.
            return string.Join("\n            ", menuItems);
        }

        private string CreateMenuItem(string action, string title, string description)
        {
            // Each item takes the next number from a shared counter, so the four items get rising
            // tabindex values in their list order.
            return $@"<div class=""menu-item"" tabindex=""{GetNextTabIndex()}"" data-action=""{action}"">
                <h3>{title}</h3>
                <p>{description}</p>
            </div>";
        }

        /// <summary>
        /// Never reset, so numbering carries over between pages: the first page gets 1 to 4, the
        /// next page 5 to 8.
        /// </summary>
        private int _tabIndex;
        private int GetNextTabIndex() => ++_tabIndex;

        private string GenerateMenuActions()
        {
            // return the action for the YouTube broadcast
            return @"case 'broadcast':
                    // Open YouTube player template
                    window.location.href = 'https://portal.example/PlayerTemplates/Youtubeplayertemplate.aspx?videoid=IJhgZBn-LHg';
                    break;";
        }

        private async Task<string> HandleApiRequest(string path, HttpListenerContext context)
        {
            // Only exact paths match; a trailing slash or other suffix falls to the error JSON,
            // which is still sent with status 200.
            switch (path)
            {
                case "/api/status":
                    return $"{{\"status\": \"active\", \"service\": \"AndroidTVServer\", \"port\": {_port}}}";

                case "/api/info":
                    return $"{{\"app\": \"Mitaren\", \"version\": \"1.0.9\", \"server\": \"Calrorio\", \"ip\": \"{GetLocalIPAddress()}\", \"port\": {_port}}}";

                case "/api/play":
                    return await HandlePlayRequest(context);

                default:
                    return "{\"error\": \"Unknown API endpoint\"}";
            }
        }

        private async Task<string> HandlePlayRequest(HttpListenerContext context)
        {
            try
            {
                // A non-POST request gets error JSON rather than a 405 status.
                if (context.Request.HttpMethod != "POST")
                    return "{\"error\": \"POST method required\"}";

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var body = await reader.ReadToEndAsync();

                    // Values arrive as JsonElement objects; ToString on a JSON string element
                    // returns its text. An empty or invalid body throws, and the catch below turns
                    // that into error JSON.
                    var requestData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(body);

                    if (requestData?.ContainsKey("url") == true)
                    {
                        var url = requestData["url"].ToString();
                        // A missing androidTVIP key uses the configured default; a key that is
                        // present is used as given.
                        var androidTVIP = requestData.ContainsKey("androidTVIP") ?
                            requestData["androidTVIP"].ToString() : DefaultAndroidTVAddress;

                        var success = await SendUrlToAndroidTVInternal(url, androidTVIP);

                        if (success)
                            return "{\"success\": true, \"message\": \"URL sent to Android TV\", \"url\": \"" + url + "\"}";
                        else
                            return "{\"error\": \"Failed to send URL to Android TV\"}";
                    }

                    return "{\"error\": \"URL parameter required\"}";
                }
            }
            catch (Exception ex)
            {
                OnLog?.Invoke($"Play request error: {ex.Message}");
                return $"{{\"error\": \"Internal error: {ex.Message}\"}}";
            }
        }

        /// <summary>
        /// The Android TV receiver's address: the appSetting AndroidTVAddress of Calrorio.exe.config,
        /// else this machine.
        /// </summary>
        public static string DefaultAndroidTVAddress
        {
            get
            {
                string value = null;
                // Any error while reading configuration is swallowed, and an empty value also
                // falls back to the loopback address.
                try { value = System.Configuration.ConfigurationManager.AppSettings["AndroidTVAddress"]; } catch { }
                return string.IsNullOrEmpty(value) ? "127.0.0.1" : value;
            }
        }

        public async Task<bool> SendUrlToAndroidTV(string url, string androidTVIP = null)
        {
            // Callers inside this class pass an address from the request body; a null address
            // falls back to the configured default.
            androidTVIP = androidTVIP ?? DefaultAndroidTVAddress;
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // A request that runs past ten seconds is cancelled and reaches the catch
                    // below, which returns false.
                    client.Timeout = TimeSpan.FromSeconds(10);

                    var encodedUrl = Uri.EscapeDataString(url);
                    var endpoint = $"play/url/{encodedUrl}";
                    var targetUrl = $"http://{androidTVIP}:8080/remote/{endpoint}";

                    OnLog?.Invoke($"🚀 Sending command to Android TV:");
                    OnLog?.Invoke($"   Target: {androidTVIP}:8080");
                    OnLog?.Invoke($"   Command: {endpoint}");
                    OnLog?.Invoke($"   Full URL: {targetUrl}");
                    OnLog?.Invoke($"   Original URL: {url}");

                    // The command is carried only in the path, so the POST has no body.
                    var response = await client.PostAsync(targetUrl, null);
                    var responseBody = await response.Content.ReadAsStringAsync();

                    OnLog?.Invoke($"📱 Android TV Response: {response.StatusCode}");
                    OnLog?.Invoke($"📱 Response Content: {responseBody}");

                    // Any non-2xx status counts as failure; the body is logged before the check so
                    // failures can be traced.
                    if (response.IsSuccessStatusCode)
                    {
                        OnLog?.Invoke("✅ Command sent successfully to Android TV");
                        return true;
                    }
                    else
                    {
                        OnLog?.Invoke($"❌ Android TV error: {response.StatusCode} - {responseBody}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                OnLog?.Invoke($"💥 Network error sending to Android TV: {ex.Message}");
                return false;
            }
        }

        private async Task<bool> SendUrlToAndroidTVInternal(string url, string androidTVIP)
        {
            return await SendUrlToAndroidTV(url, androidTVIP);
        }

        private string GetLocalIPAddress()
        {
            try
            {
                var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                // Returns the first IPv4 address outside the 169.254 link-local range; IPv6
                // addresses are skipped.
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                        !ip.ToString().StartsWith("169.254")) // Skip APIPA addresses
                    {
                        return ip.ToString();
                    }
                }
                // Used when no address qualifies or name lookup fails, so the page footer and API
                // info always have something to show.
                return "localhost";
            }
            catch { return "localhost"; }
        }
    }

    /// <summary>
    /// WPF binding converter that shows a TimeSpan as hours, minutes and seconds.
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or non-TimeSpan value throws here and is shown as zeros by the catch.
                TimeSpan duration = (TimeSpan)value;
                // The hh specifier gives only the hours component, so days are dropped: 1 day, 2
                // h, 3 min, 4 s shows as 02:03:04.
                return string.Format("{0:hh\\:mm\\:ss}", duration);
            }
            catch
            {
                return "00:00:00";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
