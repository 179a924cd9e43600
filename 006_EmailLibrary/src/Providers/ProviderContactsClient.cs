/*
 * Fetches and searches a user's contacts from Microsoft Graph, the Google People API and Yahoo's
 * contacts API, turning JSON entries into ProviderContact objects. Each public method builds a URL
 * and passes it with a bearer token to GetJsonWithRetryAsync. It then walks the returned JSON
 * array, skipping entries that have no email address and keeping only the first address found.
 * GetJsonWithRetryAsync owns the retry policy and reduces any failure to null, which callers turn
 * into an empty list instead of an exception. All requests share one static HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Contact row built by the fetch methods; only IsImported raises PropertyChanged, so changes
    /// to the other properties are not announced to listeners.
    /// </summary>
    public class ProviderContact : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Provider { get; set; } // "gmail", "outlook", "yahoo"
        public string PhotoUrl { get; set; }
        public string SourceId { get; set; }

        private bool _isImported;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsImported
        {
            get => _isImported;
            set { _isImported = value; OnPropertyChanged(nameof(IsImported)); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public static class ProviderContactsClient
    {
        /// <summary>
        /// Shared by every request; the token is set on each request message rather than on
        /// DefaultRequestHeaders, so calls with different tokens can share this one client.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Counts retries after the first attempt, so a request is tried at most three times.
        /// </summary>
        private const int MaxRetries = 2;
        /// <summary>
        /// First backoff wait, and also the factor that converts Retry-After seconds into
        /// milliseconds.
        /// </summary>
        private const int InitialRetryDelayMs = 1000;

        /// <summary>
        /// Returns at most 25 matching people from a single Graph request; a failed call gives an
        /// empty list, not null.
        /// </summary>
        public static async Task<List<ProviderContact>> SearchMicrosoftContactsAsync(string accessToken, string query)
        {
            var url = $"https://graph.microsoft.com/v1.0/me/people?$search=\"{Uri.EscapeDataString(query)}\"&$top=25&$select=displayName,scoredEmailAddresses";

            var data = await GetJsonWithRetryAsync(url, accessToken);
            if (data == null) return new List<ProviderContact>();

            var results = new List<ProviderContact>();
            var value = data["value"] as JArray;
            if (value == null) return results;

            foreach (var person in value)
            {
                // Get email from scoredEmailAddresses array
                var emails = person["scoredEmailAddresses"] as JArray;
                // People without any scored address are dropped because a contact here needs an
                // email.
                if (emails == null || emails.Count == 0) continue;

                // Only the first scored address is kept, even when a person has several.
                var email = emails[0]?["address"]?.ToString();
                if (string.IsNullOrEmpty(email)) continue;

                // Name falls back to an empty string when displayName is missing, while SourceId
                // may stay null.
                results.Add(new ProviderContact
                {
                    Name = person["displayName"]?.ToString() ?? "",
                    EmailAddress = email,
                    Provider = "outlook",
                    SourceId = person["id"]?.ToString()
                });
            }

            return results;
        }

        /// <summary>
        /// Reads up to 100 entries from the People endpoint and, only if that yields no usable
        /// contact, up to 100 from the contacts endpoint instead; the two sources are never merged.
        /// </summary>
        public static async Task<List<ProviderContact>> GetMicrosoftContactsAsync(string accessToken)
        {
            // Try People API first
            var url = "https://graph.microsoft.com/v1.0/me/people?$top=100&$select=displayName,scoredEmailAddresses";

            var data = await GetJsonWithRetryAsync(url, accessToken);
            var results = new List<ProviderContact>();

            // A null here means the People call failed; results then stays empty, which triggers
            // the fallback below.
            if (data != null)
            {
                var value = data["value"] as JArray;
                if (value != null)
                {
                    foreach (var person in value)
                    {
                        var emails = person["scoredEmailAddresses"] as JArray;
                        if (emails == null || emails.Count == 0) continue;

                        var email = emails[0]?["address"]?.ToString();
                        if (string.IsNullOrEmpty(email)) continue;

                        results.Add(new ProviderContact
                        {
                            Name = person["displayName"]?.ToString() ?? "",
                            EmailAddress = email,
                            Provider = "outlook",
                            SourceId = person["id"]?.ToString()
                        });
                    }
                }
            }

            // If People API returned nothing, fall back to regular contacts
            if (results.Count == 0)
            {
                // Reached both when the People call failed and when every person lacked an
                // address; contacts carry emailAddresses instead of scoredEmailAddresses, but each
                // address is still read from its address field.
                url = "https://graph.microsoft.com/v1.0/me/contacts?$top=100&$orderby=displayName&$select=id,displayName,emailAddresses";
                data = await GetJsonWithRetryAsync(url, accessToken);
                if (data != null)
                {
                    var contactValue = data["value"] as JArray;
                    if (contactValue != null)
                    {
                        foreach (var contact in contactValue)
                        {
                            var emails = contact["emailAddresses"] as JArray;
                            if (emails == null || emails.Count == 0) continue;

                            var email = emails[0]?["address"]?.ToString();
                            if (string.IsNullOrEmpty(email)) continue;

                            results.Add(new ProviderContact
                            {
                                Name = contact["displayName"]?.ToString() ?? "",
                                EmailAddress = email,
                                Provider = "outlook",
                                SourceId = contact["id"]?.ToString()
                            });
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Each search hit wraps the person under result.person, and the address sits in a value
        /// field rather than Graph's address field.
        /// </summary>
        public static async Task<List<ProviderContact>> SearchGoogleContactsAsync(string accessToken, string query)
        {
            var url = $"https://people.googleapis.com/v1/people:searchContacts?query={Uri.EscapeDataString(query)}&readMask=names,emailAddresses,photos&pageSize=25";

            var data = await GetJsonWithRetryAsync(url, accessToken);
            if (data == null) return new List<ProviderContact>();

            var results = new List<ProviderContact>();
            var resultsArray = data["results"] as JArray;
            if (resultsArray == null) return results;

            foreach (var result in resultsArray)
            {
                var person = result["person"];
                if (person == null) continue;

                var emails = person["emailAddresses"] as JArray;
                if (emails == null || emails.Count == 0) continue;

                var email = emails[0]?["value"]?.ToString();
                if (string.IsNullOrEmpty(email)) continue;

                var names = person["names"] as JArray;
                // Name and photo come from the first entry of each array; a missing names array
                // gives an empty name, and a missing photos array leaves PhotoUrl null.
                var displayName = names?.FirstOrDefault()?["displayName"]?.ToString() ?? "";

                var photos = person["photos"] as JArray;
                var photoUrl = photos?.FirstOrDefault()?["url"]?.ToString();

                // SourceId holds the person's resourceName.
                results.Add(new ProviderContact
                {
                    Name = displayName,
                    EmailAddress = email,
                    Provider = "gmail",
                    PhotoUrl = photoUrl,
                    SourceId = person["resourceName"]?.ToString()
                });
            }

            return results;
        }

        /// <summary>
        /// Reads one request of up to 100 connections sorted by first name; parsing matches
        /// SearchGoogleContactsAsync, except that each array item is the person itself.
        /// </summary>
        public static async Task<List<ProviderContact>> GetGoogleContactsAsync(string accessToken)
        {
            var url = "https://people.googleapis.com/v1/people/me/connections?personFields=names,emailAddresses,photos&pageSize=100&sortOrder=FIRST_NAME_ASCENDING";

            var data = await GetJsonWithRetryAsync(url, accessToken);
            if (data == null) return new List<ProviderContact>();

            var results = new List<ProviderContact>();
            var connections = data["connections"] as JArray;
            if (connections == null) return results;

            foreach (var person in connections)
            {
                var emails = person["emailAddresses"] as JArray;
                if (emails == null || emails.Count == 0) continue;

                var email = emails[0]?["value"]?.ToString();
                if (string.IsNullOrEmpty(email)) continue;

                var names = person["names"] as JArray;
                var displayName = names?.FirstOrDefault()?["displayName"]?.ToString() ?? "";

                var photos = person["photos"] as JArray;
                var photoUrl = photos?.FirstOrDefault()?["url"]?.ToString();

                results.Add(new ProviderContact
                {
                    Name = displayName,
                    EmailAddress = email,
                    Provider = "gmail",
                    PhotoUrl = photoUrl,
                    SourceId = person["resourceName"]?.ToString()
                });
            }

            return results;
        }

        /// <summary>
        /// Yahoo stores contact data as a fields list of type/value pairs, so each contact's fields
        /// are scanned to pick out the email and name.
        /// </summary>
        public static async Task<List<ProviderContact>> GetYahooContactsAsync(string accessToken, string yahooGuid)
        {
            // yahooGuid is escaped because it forms a path segment.
            var url = $"https://social.yahooapis.com/v1/user/{Uri.EscapeDataString(yahooGuid)}/contacts?format=json&count=100";

            var data = await GetJsonWithRetryAsync(url, accessToken);
            if (data == null) return new List<ProviderContact>();

            var results = new List<ProviderContact>();
            // Null-conditional access covers a missing contacts object, and the as cast turns a
            // non-array contact value into null, so both cases return an empty list.
            var contactsData = data["contacts"]?["contact"];
            var contacts = contactsData as JArray;
            if (contacts == null) return results;

            foreach (var contact in contacts)
            {
                var fields = contact["fields"] as JArray;
                if (fields == null) continue;

                string email = null;
                string givenName = null;
                string familyName = null;

                foreach (var field in fields)
                {
                    var type = field["type"]?.ToString();
                    var value = field["value"];

                    // The email == null test keeps the first email field that produced a value;
                    // later email fields are ignored once one is set.
                    if (type == "email" && email == null)
                        email = value?.ToString();
                    else if (type == "name")
                    {
                        // Each name field overwrites both parts, so the last name field in the
                        // list wins.
                        givenName = value?["givenName"]?.ToString();
                        familyName = value?["familyName"]?.ToString();
                    }
                }

                if (string.IsNullOrEmpty(email)) continue;

                // Joins the non-empty parts with a space: given "Ann" and family "Lee" gives "Ann
                // Lee", "Ann" alone gives "Ann", and neither gives an empty name.
                var name = string.Join(" ", new[] { givenName, familyName }.Where(s => !string.IsNullOrEmpty(s)));

                results.Add(new ProviderContact
                {
                    Name = name,
                    EmailAddress = email,
                    Provider = "yahoo",
                    SourceId = contact["id"]?.ToString()
                });
            }

            return results;
        }

        /// <summary>
        /// Sends an authorised GET and parses the body as a JSON object, retrying only on 429, 503,
        /// 504 and HttpRequestException; a non-success status, exhausted retries or a parse error
        /// all return null.
        /// </summary>
        private static async Task<JObject> GetJsonWithRetryAsync(string url, string accessToken)
        {
            int retryCount = 0;
            int delayMs = InitialRetryDelayMs;

            while (true)
            {
                try
                {
                    // A new request message is built on each pass because HttpClient refuses to
                    // send the same HttpRequestMessage twice.
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    var response = await _httpClient.SendAsync(request);

                    // Check for rate limit or transient errors
                    if ((int)response.StatusCode == 429 ||
                        response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable ||
                        response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                    {
                        // Once retries are used up, a throttled response falls through to the
                        // status check below and yields null.
                        if (retryCount < MaxRetries)
                        {
                            // Check for Retry-After header
                            if ((int)response.StatusCode == 429 &&
                                response.Headers.TryGetValues("Retry-After", out var retryAfterValues))
                            {
                                var retryAfterStr = retryAfterValues.FirstOrDefault();
                                if (int.TryParse(retryAfterStr, out var retryAfterSeconds))
                                {
                                    // Retry-After in whole seconds can only lengthen the wait: a
                                    // value of 5 gives max(1000, 5 * 1000) = 5000 ms, while a
                                    // date-form value fails int.TryParse and is ignored.
                                    delayMs = Math.Max(delayMs, retryAfterSeconds * InitialRetryDelayMs);
                                }
                            }

                            await Task.Delay(Math.Min(delayMs, 30000)); // Cap at 30 seconds
                            retryCount++;
                            // Trace with throttled replies only: the method waits 1000 ms, then
                            // 2000 ms, and a third throttled reply returns null because retryCount
                            // has reached 2.
                            delayMs *= 2; // Exponential backoff
                            continue;
                        }
                    }

                    if (!response.IsSuccessStatusCode)
                        return null;

                    var content = await response.Content.ReadAsStringAsync();
                    // JObject.Parse throws on a body that is not a JSON object, and the bare catch
                    // below turns that into null.
                    return JObject.Parse(content);
                }
                catch (HttpRequestException) when (retryCount < MaxRetries)
                {
                    // Network error; retry with backoff
                    await Task.Delay(delayMs);
                    // This path shares retryCount and delayMs with the throttle path, so both
                    // kinds of failure together get at most two retries.
                    retryCount++;
                    delayMs *= 2;
                }
                catch
                {
                    // Catches everything else, including HttpRequestException once retries are
                    // exhausted, so these failures reach callers as null.
                    return null;
                }
            }
        }
    }
}
