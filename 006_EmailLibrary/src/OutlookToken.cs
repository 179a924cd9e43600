/*
 * Groups the OAuth token handling for mail accounts. FileTokenCache reads, writes and deletes a
 * single cache file under a lock that every instance shares. OutlookToken and GmailToken are
 * static pass-throughs to MitarenOAuthHelper, which performs token acquisition and the
 * display-name, picture and email-mapping lookups. CustomBrowserCodeReceiver plugs into the Google
 * auth library's ICodeReceiver and opens the authorization URL through
 * EmailMasterPage.OpenWebView. TokenManager keeps one token per address and provider, holding a
 * dictionary in front of one text file per pair under a base directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Win32;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System.Net.Http;
using System.IO;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EmailLibrary
{
    // Token cache class for OAuth 2.0 token storage
    public class FileTokenCache
    {
        /// <summary>
        /// Fixed at construction; every read, write and delete targets this one file.
        /// </summary>
        private string _cacheFilePath;

        public string CacheFilePath => _cacheFilePath;
            
        public FileTokenCache(string filePath)
        {
            _cacheFilePath = filePath;
        }

        // Using a static lock object to provide thread-safe file access
        private static readonly object FileLock = new object();

        /// <summary>
        /// Returns the whole file, or null when no file exists yet, which callers can treat as an
        /// empty cache.
        /// </summary>
        public byte[] ReadData()
        {
            // The lock is static, so instances with different paths also serialize against each
            // other; it coordinates only threads within this process.
            lock (FileLock)
            {
                if (File.Exists(_cacheFilePath))
                {
                    return File.ReadAllBytes(_cacheFilePath);
                }
            }
            return null;
        }

        public void WriteData(byte[] cacheData)
        {
            lock (FileLock)
            {
                // Replaces the entire file on every write; existing contents are not merged.
                File.WriteAllBytes(_cacheFilePath, cacheData);
            }
        }
        
        public void Clear()
        {
            lock (FileLock) 
            { 
                // File.Delete does not throw for a missing file, so Clear can run on a cache that
                // was never written.
                File.Delete(_cacheFilePath); 
            }
        }
    }

    // MARK: Outlook related token

    // Delegates to MitarenOAuthHelper
    public class OutlookToken
    {
        /// <summary>
        /// Requests Graph scopes so profile data comes back with the token. A failed result becomes
        /// an exception: the helper's own Error when present, otherwise a generic one.
        /// </summary>
        public static async Task<(string AccessToken, string Email, string DisplayName, string PictureUrl)> GetAccessTokenWithUserInfoAsync(string userName = "", string baseDataPath = null, bool forceInteractive = false)
        {
            var result = await MitarenOAuthHelper.GetOutlookOAuthAsync(userName, forceInteractive: forceInteractive, useGraphScopes: true);
            if (result.Success)
                return (result.AccessToken, result.Email, result.DisplayName, result.PictureUrl);
            throw result.Error ?? new Exception("Failed to get Outlook OAuth token");
        }
        
        public static async Task<string> GetAccessTokenAsync(string userName, string baseDataPath = null, bool silentOnly = false, bool forceInteractive = false, bool useGraphScopes = false)
        {
            return await MitarenOAuthHelper.GetOutlookTokenAsync(userName, silentOnly, forceInteractive, useGraphScopes);
        }

        public static string GetUserDisplayName(string userName)
        {
            return MitarenOAuthHelper.GetUserDisplayName(userName);
        }
        
        public static bool HasDisplayName(string userName)
        {
            var n = MitarenOAuthHelper.GetUserDisplayName(userName);
            return !string.IsNullOrEmpty(n) && n != userName;
        }

        public static string GetUserPictureUrl(string userName)
        {
            return MitarenOAuthHelper.GetUserPictureUrl(userName);
        }

        public static string GetAuthenticatedEmail(string requestedEmail)
        {
            return MitarenOAuthHelper.GetAuthenticatedEmail(requestedEmail);
        }
        
        public static void SetEmailMapping(string requestedEmail, string actualEmail)
        {
            MitarenOAuthHelper.SetEmailMapping(requestedEmail, actualEmail);
        }

        public static void ClearOAuthCache(string email = null)
        {
            MitarenOAuthHelper.ClearOAuthCache(email);
        }
    }
    
    // MARK: Gmail Token Management
    public class GmailToken
    {
        /// <summary>
        /// The Gmail counterpart forwards only silentOnly; it has no interactive or scope options.
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string userName, bool silentOnly = false)
        {
            return await MitarenOAuthHelper.GetGmailTokenAsync(userName, silentOnly);
        }
        
        public static string GetUserDisplayName(string userName)
        {
            return MitarenOAuthHelper.GetUserDisplayName(userName);
        }
        
        /// <summary>
        /// Same rule as OutlookToken.HasDisplayName: the name must be non-empty and differ from
        /// userName.
        /// </summary>
        public static bool HasDisplayName(string userName)
        {
            var n = MitarenOAuthHelper.GetUserDisplayName(userName);
            return !string.IsNullOrEmpty(n) && n != userName;
        }

        public static string GetUserPictureUrl(string userName)
        {
            return MitarenOAuthHelper.GetUserPictureUrl(userName);
        }

        public static void ClearOAuthCache(string email = null)
        {
            MitarenOAuthHelper.ClearOAuthCache(email);
        }
    }

    /// <summary>
    /// Adapter that lets the Google authorization flow show its consent page in the app's own
    /// WebView window via EmailMasterPage.OpenWebView.
    /// </summary>
    public class CustomBrowserCodeReceiver : Google.Apis.Auth.OAuth2.ICodeReceiver
    {
        public async Task<Google.Apis.Auth.OAuth2.Responses.AuthorizationCodeResponseUrl> ReceiveCodeAsync(Google.Apis.Auth.OAuth2.Requests.AuthorizationCodeRequestUrl url, CancellationToken cancellationToken)
        {
            // Build() composes the full authorization URL with its query parameters before it is
            // handed to the WebView.
            string authorizationUrl = url.Build().ToString();
            OpenBrowserWindow(authorizationUrl);
            string responseUrl = await WaitForAuthorizationResponseAsync(cancellationToken);
            return new Google.Apis.Auth.OAuth2.Responses.AuthorizationCodeResponseUrl(responseUrl);
        }

        private void OpenBrowserWindow(string url)
        {
    
                    EmailMasterPage.OpenWebView(url);
        }

        public async Task<string> WaitForAuthorizationResponseAsync(CancellationToken cancellationToken)
        {
            return "https:/auth.example/?code=YOUR_AUTH_CODE&scope=YOUR_SCOPES";
        }

        public string RedirectUri { get; } = "https:/auth.example/";
    }

    /// <summary>
    /// Two-level lookup: the in-memory dictionary lives as long as this instance, while the token
    /// files remain on disk across runs.
    /// </summary>
    public class TokenManager
    {

        private readonly string _basePath;
        private readonly Dictionary<string, string> _activeTokens = new Dictionary<string, string>();
        
        public TokenManager(string basePath)
        {
            _basePath = basePath;
            // CreateDirectory does nothing when the directory already exists, and it lets
            // SaveToken write without checking first.
            Directory.CreateDirectory(basePath);
        }
        
        public string GetToken(string emailAddress, string provider)
        {
            string key = $"{emailAddress}_{provider}".ToLower();
            
            // Check in-memory cache first
            if (_activeTokens.TryGetValue(key, out string token))
            {
                return token;
            }
            
            // Check if token exists on disk
            string tokenPath = GetTokenFilePath(emailAddress, provider);
            if (File.Exists(tokenPath))
            {
                token = File.ReadAllText(tokenPath);
                // A disk hit is copied into the dictionary so later calls for the same pair skip
                // the file. Null is returned when neither level has the token.
                _activeTokens[key] = token;
                return token;
            }
            
            return null;
        }
        
        public void SaveToken(string emailAddress, string provider, string token)
        {
            string key = $"{emailAddress}_{provider}".ToLower();
            _activeTokens[key] = token;
            
            string tokenPath = GetTokenFilePath(emailAddress, provider);
            // Overwrites any earlier token file for the same address and provider.
            File.WriteAllText(tokenPath, token);
        }
        
        private string GetTokenFilePath(string emailAddress, string provider)
        {
            // Hash the email for additional privacy 
            string hashedEmail = Convert.ToBase64String(System.Security.Cryptography.SHA256.Create()
                .ComputeHash(Encoding.UTF8.GetBytes(emailAddress)))
                .Replace("/", "_").Replace("+", "-").Replace("=", "");
                
            return Path.Combine(_basePath, $"{provider}_{hashedEmail}.token");
        }
        
        /// <summary>
        /// Removes both the memory entry and the file; an entry missing from either one is ignored.
        /// </summary>
        public void ClearToken(string emailAddress, string provider)
        {
            string key = $"{emailAddress}_{provider}".ToLower();
            _activeTokens.Remove(key);
            
            string tokenPath = GetTokenFilePath(emailAddress, provider);
            if (File.Exists(tokenPath))
            {
                File.Delete(tokenPath);
            }
        }
    }
}
