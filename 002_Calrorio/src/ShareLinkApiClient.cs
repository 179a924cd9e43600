/*
 * Sends share-link records to a web service as hand-built JSON and reports back the new id or a
 * success flag. SaveShareLinkAsync has BuildJson add the current user, machine name and a UTC time
 * to the caller's fields, posts the result to savesharelink and reads the id out of the reply.
 * MarkPostedAsync later posts that id to marksharelinkposted. Both work out the endpoint root from
 * App.WebServiceURL on each call, share one static HttpClient, and log any exception and return
 * null or false instead.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Calrorio
{
    public static class ShareLinkApiClient
    {
        /// <summary>
        /// One client serves every call; the 15 second timeout makes a slow server end in an
        /// exception, which the callers catch and log.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Cuts the service address at the last "/TelmeToService.svc" (case ignored) and drops
        /// everything after it, so "host/app/TelmeToService.svc" becomes
        /// "host/app/api/telmetoservices/". No match, or a match at position 0, gives the fixed
        /// fallback root.
        /// </summary>
        private static string GetApiBase()
        {
            var svcUrl = App.WebServiceURL;
            int idx = svcUrl.LastIndexOf("/TelmeToService.svc", StringComparison.OrdinalIgnoreCase);
            if (idx > 0)
                return svcUrl.Substring(0, idx) + "/api/telmetoservices/";
            return "https://Mitaren.example/TelmeToServices/api/telmetoservices/";
        }

        /// <summary>
        /// Returns the id the service assigned, or null on an exception, a non-success status, or a
        /// reply without an id in the expected form.
        /// </summary>
        public static async Task<string> SaveShareLinkAsync(
            string packageId, string ownerId, string channel, string subject,
            string baseUrl, string fullUrl, string destinationUrl,
            string utmSource, string utmMedium, string utmCampaign, string utmContent)
        {
            try
            {
                var json = BuildJson(packageId, ownerId, channel, subject, baseUrl, fullUrl,
                    destinationUrl, utmSource, utmMedium, utmCampaign, utmContent);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(GetApiBase() + "savesharelink", content);
                if (response.IsSuccessStatusCode)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    // Parse id from json: {"id":"..."}
                    int idx = str.IndexOf("\"id\":\"", StringComparison.Ordinal);
                    if (idx >= 0)
                    {
                        // The search token is six characters, so idx now points at the id: for
                        // {"id":"abc"} the token starts at 1, idx becomes 7, the closing quote is
                        // at 10 and "abc" is returned. An empty id or a space after the colon
                        // gives null.
                        idx += 6;
                        int end = str.IndexOf("\"", idx, StringComparison.Ordinal);
                        if (end > idx)
                            return str.Substring(idx, end - idx);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "ShareLinkApiClient.SaveShareLinkAsync");
                return null;
            }
        }

        /// <summary>
        /// True only for a success status; the posted time is UTC in round-trip format.
        /// </summary>
        public static async Task<bool> MarkPostedAsync(string shareLinkId)
        {
            try
            {
                var json = "{\"ShareLinkID\":\"" + shareLinkId + "\",\"PostedAt\":\"" + DateTime.UtcNow.ToString("o") + "\"}";
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(GetApiBase() + "marksharelinkposted", content);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "ShareLinkApiClient.MarkPostedAsync");
                return false;
            }
        }

        /// <summary>
        /// The CreatedBy fields and MachineName come from the running app rather than the caller;
        /// CopiedAt needs no escaping, as round-trip format has no quotes or backslashes.
        /// </summary>
        private static string BuildJson(
            string packageId, string ownerId, string channel, string subject,
            string baseUrl, string fullUrl, string destinationUrl,
            string utmSource, string utmMedium, string utmCampaign, string utmContent)
        {
            var sb = new StringBuilder(512);
            sb.Append("{");
            AppendField(sb, "PackageID", packageId, first: true);
            AppendField(sb, "OwnerID", ownerId);
            AppendField(sb, "Channel", channel);
            AppendField(sb, "Subject", subject);
            AppendField(sb, "BaseUrl", baseUrl);
            AppendField(sb, "FullUrl", fullUrl);
            AppendField(sb, "DestinationUrl", destinationUrl);
            AppendField(sb, "UtmSource", utmSource);
            AppendField(sb, "UtmMedium", utmMedium);
            AppendField(sb, "UtmCampaign", utmCampaign);
            AppendField(sb, "UtmContent", utmContent);
            AppendField(sb, "CreatedByUserID", App.CurrentUserID);
            AppendField(sb, "CreatedByEmail", App.CurrentUserEmail);
            AppendField(sb, "CreatedByName", App.CurrentUserName);
            AppendField(sb, "MachineName", Environment.MachineName);
            sb.Append(",\"CopiedAt\":\"" + DateTime.UtcNow.ToString("o") + "\"");
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Only the first field skips the leading comma; a null value becomes JSON null, not an
        /// empty string.
        /// </summary>
        private static void AppendField(StringBuilder sb, string name, string value, bool first = false)
        {
            if (!first) sb.Append(",");
            sb.Append("\"" + name + "\":");
            if (value == null) { sb.Append("null"); return; }
            sb.Append("\"" + EscapeJson(value) + "\"");
        }

        /// <summary>
        /// Backslashes are doubled first so the ones added for quotes and line breaks are not
        /// doubled again.
        /// </summary>
        private static string EscapeJson(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        }
    }
}
