using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;

namespace Calrorio
{
	public class CalrorioOAuthHelper
	{
		// OAuth client ID of the public desktop app registration with Microsoft
		private static string ClientId = "00000000-0000-0000-0000-000000000000";
		private static string[] OutlookScopes = new string[] 
		{ 
			"https://outlook.office.com/IMAP.AccessAsUser.All", 
			"offline_access"
		};
		
		// Gmail scopes: Include openid/email/profile to get user info, plus Gmail API access
		// Using full scopes list ensures both display name and Gmail API access work correctly
		// Pass these to GoogleWebAuthorizationBroker via 'scopes' parameter (NOT additionalParameters as space-separated string)
		// openid email profile allows reading user info (email, name, picture)
		private static string[] GmailScopes = new string[]
		{
			GmailService.Scope.MailGoogleCom, // Full access: read, write, send, delete
			"openid", // Required for user info
			"email", // Read user's email address
			"profile" // Read user's name and picture
		};

		// Store multiple app instances (one per user) for silent refresh
		private static Dictionary<string, IPublicClientApplication> _outlookAppInstances = new Dictionary<string, IPublicClientApplication>();
		
		// Store UserCredential objects temporarily for Gmail flow (to extract access token)
		private static Dictionary<string, UserCredential> _gmailCredentialCache = new Dictionary<string, UserCredential>();
		
		// Store user display names for sender display
		private static Dictionary<string, string> _outlookUserNames = new Dictionary<string, string>();
		private static Dictionary<string, string> _gmailUserNames = new Dictionary<string, string>();
		
		// Store user picture URLs (if available from OAuth)
		private static Dictionary<string, string> _outlookPictureUrls = new Dictionary<string, string>();
		private static Dictionary<string, string> _gmailPictureUrls = new Dictionary<string, string>();

		public static async Task<OAuthResult> GetOutlookOAuthAsync(string userNameHint = "")
		{
			try
			{
				App.LogEvent($"GetOutlookOAuthAsync: Starting with userNameHint='{userNameHint}'");
				
				// First, try silent token acquisition if we have a hint AND cached credentials
				if (!string.IsNullOrEmpty(userNameHint))
				{
					try
					{
						App.LogEvent($"GetOutlookOAuthAsync: Attempting silent token acquisition for {userNameHint}");
						// Throws MsalUiRequiredException when no cached account or refresh token
						// can serve the request; that is caught below and leads to the interactive
						// sign-in.
						var token = await GetOutlookTokenAsync(userNameHint);
						
						// Try to get user info from cached app instance
						IPublicClientApplication app;
						if (_outlookAppInstances.TryGetValue(userNameHint.ToLower(), out app))
						{
							var accounts = await app.GetAccountsAsync();
							// Takes the first account without matching the hint; each per-user
							// cache normally holds one account.
							var account = accounts.FirstOrDefault();
							if (account != null)
							{
								// Try to get user info from cached account
								try
								{
									// A second silent call is made only to get an
									// AuthenticationResult with the ID token for name and picture;
									// the token from GetOutlookTokenAsync above is not reused
									// here.
									var result = await app.AcquireTokenSilent(OutlookScopes, account)
										.WithForceRefresh(false)
										.ExecuteAsync();
									return ExtractUserInfo(result);
								}
								catch
								{
									// Fall through to return token-only result
								}
							}
						}
						
						// Return result with at least the token and email
						return new OAuthResult
						{
							AccessToken = token,
							Email = userNameHint,
							DisplayName = null,
							PictureUrl = null
						};
					}
					catch (MsalUiRequiredException)
					{
						// Silent auth failed - will do interactive below
						App.LogEvent($"GetOutlookOAuthAsync: Silent auth failed for {userNameHint}, will require interactive");
					}
					catch (Exception ex)
					{
						App.LogEvent($"GetOutlookOAuthAsync: Error during silent auth: {ex.Message}");
					}
				}
				
				// Either no cached account OR silent auth failed - do interactive auth
				// Use a temporary app without the token cache for the interactive sign-in
				App.LogEvent("GetOutlookOAuthAsync: Creating temporary app for interactive auth");
				// This app has no persisted cache, so its sign-in serves only to learn the real
				// account address. The cache folder is then keyed by that address in
				// GetOutlookTokenAsync.
				var tempApp = PublicClientApplicationBuilder
					.Create(ClientId)
					.WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount)
					.WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
					.WithLogging((level, message, containsPii) => { App.LogEvent($"OAuth MSAL: {level} {message}"); }, LogLevel.Verbose, false, true)
					.Build();
				
				App.LogEvent("GetOutlookOAuthAsync: Starting interactive authentication");
				var interactiveRequest = tempApp.AcquireTokenInteractive(OutlookScopes)
					.WithPrompt(Prompt.SelectAccount);
				
				if (!string.IsNullOrEmpty(userNameHint))
				{
					App.LogEvent($"GetOutlookOAuthAsync: Adding login hint: {userNameHint}");
					interactiveRequest = interactiveRequest.WithLoginHint(userNameHint);
				}
				
				var tempResult = await interactiveRequest.ExecuteAsync();
				
				App.LogEvent("GetOutlookOAuthAsync: Interactive authentication completed");
				
				// Extract email from the temp result
				string email = tempResult.Account?.Username;
				
				if (string.IsNullOrEmpty(email))
				{
					App.LogEvent("GetOutlookOAuthAsync: ERROR - No email in authentication result");
					throw new InvalidOperationException("Could not get email from OAuth result");
				}
				
				App.LogEvent($"GetOutlookOAuthAsync: Authenticated as {email}");
				
				// Now call GetOutlookTokenAsync with the correct email to set up the proper cache
				App.LogEvent($"GetOutlookOAuthAsync: Calling GetOutlookTokenAsync to set up proper cache for {email}");
				// Hands the real address to the cached per-user app. Its cache starts empty, so
				// this may raise a second interactive prompt with the address as login hint.
				var accessToken = await GetOutlookTokenAsync(email);
				
				// Extract user info from the temp result (which has the right data)
				var finalResult = ExtractUserInfo(tempResult);
				
				// Override with our properly cached token
				finalResult.AccessToken = accessToken;
				
				App.LogEvent($"GetOutlookOAuthAsync: Returning result for {finalResult.Email}");
				return finalResult;
			}
			catch (Exception ex)
			{
				App.LogException(ex, "Outlook OAuth Error");
				throw;
			}
		}
		
		private static OAuthResult ExtractUserInfo(AuthenticationResult result)
		{
			// Extract email
			string email = result.Account?.Username;
			
			// Try to extract name and picture from ID token
			string displayName = null;
			string pictureUrl = null;
			
			if (result.IdToken != null && !string.IsNullOrEmpty(result.IdToken))
			{
				try
				{
					var parts = result.IdToken.Split('.');
					if (parts.Length > 1)
					{
						var payload = parts[1];
						var padding = payload.Length % 4;
						if (padding > 0)
						{
							// Base64url strips trailing '=' but Convert.FromBase64String needs a
							// length that is a multiple of 4. A 22-char payload gets "==" (22 % 4
							// = 2, 4 - 2 = 2); a remainder of 1 cannot be valid and throws, which
							// the catch swallows.
							payload += new string('=', 4 - padding);
						}
						// Base64url uses '-' and '_' where standard Base64 uses '+' and '/', so
						// they are mapped back before decoding. The signature is not checked; the
						// claims are only used for display.
						var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/')));
						var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(json);
						
						// Extract name if available
						if (jsonObj["name"] != null)
						{
							string name = jsonObj["name"]?.ToString();
							// A "name" claim holding an '@' is treated as an address rather than a
							// person's name, so it is dropped and the display falls back to the
							// email.
							if (!string.IsNullOrEmpty(name) && !name.Contains("@"))
							{
								displayName = name;
							}
						}
						
						// Extract picture URL if available
						if (jsonObj["picture"] != null)
						{
							pictureUrl = jsonObj["picture"]?.ToString();
						}
						
						// If email wasn't in account, try to get it from ID token
						if (string.IsNullOrEmpty(email) && jsonObj["email"] != null)
						{
							email = jsonObj["email"]?.ToString();
						}
					}
				}
				catch
				{
					// Ignore parsing errors
				}
			}
			
			// Store display name and picture URL for the email address
			if (!string.IsNullOrEmpty(email))
			{
				App.LogEvent($"ExtractUserInfo: User email: {email}, display name: {(string.IsNullOrEmpty(displayName) ? "(none)" : displayName)}");
				if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
				{
					// Keys are lower-cased so lookups in GetUserDisplayName and HasDisplayName
					// match regardless of how the address was typed.
					_outlookUserNames[email.ToLower()] = displayName;
				}
				if (!string.IsNullOrEmpty(pictureUrl))
				{
					App.LogEvent($"ExtractUserInfo: User picture URL: {pictureUrl}");
					_outlookPictureUrls[email.ToLower()] = pictureUrl;
				}
			}
			
			return new OAuthResult
			{
				AccessToken = result.AccessToken,
				Email = email,
				DisplayName = displayName,
				PictureUrl = pictureUrl
			};
		}

		public static async Task<string> GetOutlookTokenAsync(string userName)
		{
			try
			{
				// Get or create app instance for this user
				var dataPath = App.GetDataPath();
				App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: App.GetDataPath() = {dataPath}");
				var credPath = Path.Combine(
					dataPath,
					userName, "outlook_token");
				// Create safe cache directory name
				credPath = Path.Combine(credPath, System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(userName))).Replace("/", "_").Replace("+", "-").Replace("=", ""));
				App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: credPath = {credPath}");
				// MsalCacheHelper writes token.bin into this folder; it must exist before the
				// helper is created.
				Directory.CreateDirectory(credPath);

				IPublicClientApplication app;
				if (!_outlookAppInstances.TryGetValue(userName.ToLower(), out app))
				{
					// One persisted cache file per user: the app instance, its cache file and the
					// dictionary key are tied together, so the app is only stored after the cache
					// registers.
					var storageProperties = new Microsoft.Identity.Client.Extensions.Msal.StorageCreationPropertiesBuilder("token.bin", credPath).Build();
					app = PublicClientApplicationBuilder
						.Create(ClientId)
						.WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount)
						.WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
						.WithLogging((level, message, containsPii) => { App.LogEvent($"OAuth MSAL: {level} {message}"); }, LogLevel.Verbose, false, true)
						.Build();
					
					// Set up token cache storage with error handling
					try
					{
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: Creating MsalCacheHelper with path: {credPath}");
						var cacheHelper = await Microsoft.Identity.Client.Extensions.Msal.MsalCacheHelper.CreateAsync(storageProperties);
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: MsalCacheHelper created successfully");
						
						cacheHelper.RegisterCache(app.UserTokenCache);
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: Token cache registered successfully");
					}
					catch (Exception cacheEx)
					{
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: CRITICAL - Failed to create or register cache helper: {cacheEx.Message}");
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: Cache exception type: {cacheEx.GetType().Name}");
						App.LogEvent($"CalrorioOAuthHelper.GetOutlookTokenAsync: Stack trace: {cacheEx.StackTrace}");
						// Still throw so the error is visible rather than silently failing
						throw new Exception($"Failed to initialize token cache at {credPath}: {cacheEx.Message}", cacheEx);
					}
					
					// Only reached when the cache registered; a failed registration throws above
					// and leaves no entry, so the next call retries setup.
					_outlookAppInstances[userName.ToLower()] = app;
				}

				var accounts = await app.GetAccountsAsync();
				// Try to find matching account by email, or use first available
				var account = accounts.FirstOrDefault(a => a.Username.Equals(userName, StringComparison.OrdinalIgnoreCase)) ?? accounts.FirstOrDefault();
				
				AuthenticationResult result;
				try
				{
					// Try to silently acquire token using cached refresh token
					result = await app.AcquireTokenSilent(OutlookScopes, account)
						.WithForceRefresh(false)
						.ExecuteAsync();
					
					App.LogEvent("OAuth: Outlook token acquired silently (cached)");
				}
				catch (MsalUiRequiredException)
				{
					App.LogEvent("OAuth: UI required - opening embedded authentication");
					
					// Interactive authentication required - use embedded browser
					result = await app.AcquireTokenInteractive(OutlookScopes)
						.WithPrompt(Prompt.SelectAccount)
						.WithLoginHint(userName) // Pre-select the account
						.ExecuteAsync();
					
					App.LogEvent("OAuth: Outlook token acquired interactively");
				}
				
				// Extract user's actual display name from ID token
				if (result.Account != null && !string.IsNullOrEmpty(result.Account.Username))
				{
					// Try to get display name from ID token claims
					string displayName = null;
					string pictureUrl = null;
					if (result.IdToken != null && !string.IsNullOrEmpty(result.IdToken))
					{
						try
						{
							var parts = result.IdToken.Split('.');
							if (parts.Length > 1)
							{
								var payload = parts[1];
								var padding = payload.Length % 4;
								if (padding > 0)
								{
									payload += new string('=', 4 - padding);
								}
								var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/')));
								var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(json);
								if (jsonObj["name"] != null)
								{
									string name = jsonObj["name"]?.ToString();
									if (!string.IsNullOrEmpty(name) && !name.Contains("@"))
									{
										displayName = name;
									}
								}
								if (jsonObj["picture"] != null)
								{
									pictureUrl = jsonObj["picture"]?.ToString();
								}
							}
						}
						catch { }
					}
					
					App.LogEvent($"OAuth: User display name: {(string.IsNullOrEmpty(displayName) ? "(none)" : displayName)}");
					if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
					{
						// Stored under the requested userName, not result.Account.Username, so
						// lookups only hit when the caller uses the same address it signed in
						// with.
						_outlookUserNames[userName.ToLower()] = displayName;
					}
					if (!string.IsNullOrEmpty(pictureUrl))
					{
						App.LogEvent($"OAuth: User picture URL: {pictureUrl}");
						_outlookPictureUrls[userName.ToLower()] = pictureUrl;
					}
				}
				
				return result.AccessToken;
			}
			catch (Exception ex)
			{
				App.LogException(ex, "Outlook OAuth Error");
				throw;
			}
		}


		public static async Task<OAuthResult> GetGmailOAuthAsync(string userNameHint = "")
		{
			try
			{
				// Use hint if provided, otherwise use temp identifier
				var storageKey = string.IsNullOrEmpty(userNameHint) ? "temp_gmail_user" : userNameHint;
				
				// Without a hint, drop any credential left under the temp key so a new account can be picked
				if (string.IsNullOrEmpty(userNameHint))
				{
					_gmailCredentialCache.Remove(storageKey);
					var tempGmailPath = Path.Combine(App.GetDataPath(), storageKey, "gmail_token");
					if (Directory.Exists(tempGmailPath))
					{
						Directory.Delete(tempGmailPath, true);
					}
				}
				
				App.LogEvent($"OAuth: Gmail authentication starting (hint: {(string.IsNullOrEmpty(userNameHint) ? "none" : userNameHint)})");
				
				// Check cache first
				var tokenPath = Path.Combine(App.GetDataPath(), storageKey, "gmail_token");
				var safeKey = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(storageKey))).Replace("/", "_").Replace("+", "-").Replace("=", "");
				tokenPath = Path.Combine(tokenPath, safeKey);
				
				UserCredential credential;
				if (!_gmailCredentialCache.TryGetValue(storageKey.ToLower(), out credential))
				{
					App.LogEvent($"OAuth: No cached Gmail credential found - will authenticate");
					
					// Must authenticate
					var secretsPath = App.GetCredentialsPath("gmail_secrets.json");
					App.LogEvent($"OAuth: Looking for Gmail secrets at: {secretsPath}");
					
					if (!File.Exists(secretsPath))
					{
						App.LogEvent($"OAuth: ERROR - Gmail secrets file not found at: {secretsPath}");
						throw new FileNotFoundException(
							$"Gmail authentication is not configured.\n\n" +
							$"Missing file: {secretsPath}\n\n" +
							$"Please contact support to enable Gmail authentication.");
					}
					
					App.LogEvent($"OAuth: Gmail secrets file found, proceeding with authentication");
					using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
					{
						var secrets = GoogleClientSecrets.FromStream(stream);

						// Open browser for OAuth (Google Apps doesn't work well in embedded browser)
					App.LogEvent($"OAuth: Opening Google OAuth browser window...");
					App.LogEvent($"OAuth: Using storage path: {tokenPath}");
					// Only for the log; the string passed to AuthorizeAsync below is always
					// storageKey, placeholder or not.
					App.LogEvent($"OAuth: User hint for Google: {(string.IsNullOrEmpty(storageKey) || storageKey == "temp_gmail_user" ? "(none - will show account picker)" : storageKey)}");
					
					try
					{
						// Which GmailScopes are requested:
						// - https://mail.google.com/ (GmailService.Scope.MailGoogleCom) - Full Gmail access
						// - openid (OpenID Connect - provides user identity)
						// - email (Email address)
						// - profile (Name, picture)
						credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
							secrets.Secrets,
							GmailScopes,
							storageKey, // hint to pre-select account if available, otherwise temp key
							System.Threading.CancellationToken.None,
							new FileDataStore(tokenPath, true),
							null); // Use default browser
					App.LogEvent($"OAuth: Gmail authentication completed successfully");
				}
				catch (Exception ex)
				{
					App.LogEvent($"OAuth: Gmail authentication failed or was cancelled: {ex.Message}");
					throw new Exception("Google authentication was cancelled or failed. Please try again.", ex);
				}

						// Cache the credential with the initial storage key
						_gmailCredentialCache[storageKey.ToLower()] = credential;
					}
				}
				else
				{
					App.LogEvent($"OAuth: Using cached Gmail credential");
				}

				// Extract actual email and display name from the credential token
				string actualEmail = null;
				string displayName = null;
				string pictureUrl = null;
				
				try
				{
					App.LogEvent($"OAuth: Checking credential for email. Credential is null: {credential == null}, Token is null: {credential?.Token == null}, IdToken is null/empty: {string.IsNullOrEmpty(credential?.Token?.IdToken)}");
					
					// Only a token from a fresh authorization code exchange is known to carry an
					// IdToken. A credential reloaded from the file store may still have one;
					// otherwise no email is found and the address-keyed steps are skipped.
					if (credential.Token != null && !string.IsNullOrEmpty(credential.Token.IdToken))
					{
						App.LogEvent($"OAuth: Parsing IdToken (length: {credential.Token.IdToken.Length})");
						
						// IdToken is a JWT token - decode it
						var parts = credential.Token.IdToken.Split('.');
						App.LogEvent($"OAuth: IdToken has {parts.Length} parts");
						
						if (parts.Length > 1)
						{
							// Decode the payload (base64url encoded)
							var payload = parts[1];
							var padding = payload.Length % 4;
							if (padding > 0)
							{
								payload += new string('=', 4 - padding);
							}
							var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/')));
							// Logs the whole decoded claim set, including address and name.
							App.LogEvent($"OAuth: Decoded JWT payload: {json}");
							
							var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(json);
							
							// Extract email
							if (jsonObj["email"] != null)
							{
								actualEmail = jsonObj["email"]?.ToString();
							}
							else
							{
								App.LogEvent($"OAuth: WARNING - 'email' claim not found in IdToken");
							}
							
							// Extract name
							if (jsonObj["name"] != null)
							{
								string name = jsonObj["name"]?.ToString();
								if (!string.IsNullOrEmpty(name) && !name.Contains("@"))
								{
									displayName = name;
								}
							}
							
							// Extract picture URL
							if (jsonObj["picture"] != null)
							{
								pictureUrl = jsonObj["picture"]?.ToString();
							}
						}
					}
				}
				catch (Exception ex)
				{
					// If we can't get email from token, log it
					App.LogEvent($"OAuth: Could not extract Gmail info from token: {ex.Message}");
				}

				// CRITICAL: Cache the OAuth credential with the actual email, not the temp key
				if (!string.IsNullOrEmpty(actualEmail))
				{
					App.LogEvent($"OAuth: Gmail user email: {actualEmail}, display name: {(string.IsNullOrEmpty(displayName) ? "(none)" : displayName)}");
					if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
					{
						_gmailUserNames[actualEmail.ToLower()] = displayName;
					}
					
					// Always cache with actual email so GetGmailTokenAsync can find it later
					// Also cache with temp key if they're different (for immediate reuse)
					if (storageKey != actualEmail)
					{
						App.LogEvent($"OAuth: Caching Gmail credential with actual email key: {actualEmail}");
						_gmailCredentialCache[actualEmail.ToLower()] = credential;
						
						// CRITICAL: Copy token files from temp directory to actual email directory
						// so GetGmailTokenAsync can find them later
						try
						{
							var tempSafeKey = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(storageKey))).Replace("/", "_").Replace("+", "-").Replace("=", "");
							var emailSafeKey = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(actualEmail))).Replace("/", "_").Replace("+", "-").Replace("=", "");
							
							var tempTokenPath = Path.Combine(App.GetDataPath(), storageKey, "gmail_token", tempSafeKey);
							var emailTokenPath = Path.Combine(App.GetDataPath(), actualEmail, "gmail_token", emailSafeKey);
							
							// Never overwrites an existing folder for the real address, so an
							// older token there takes precedence over the one just obtained.
							if (Directory.Exists(tempTokenPath) && !Directory.Exists(emailTokenPath))
							{
								App.LogEvent($"OAuth: Copying Gmail token files from {tempTokenPath} to {emailTokenPath}");
								Directory.CreateDirectory(emailTokenPath);
								
								// Copy all files from temp directory to email directory
								foreach (var file in Directory.GetFiles(tempTokenPath))
								{
									// FileDataStore names files after the data type and key, so
									// the temp key in the name is swapped for the real address.
									// Without this, a lookup by the real address would not find
									// the copied token.
									var fileName = Path.GetFileName(file).Replace(storageKey, actualEmail);
									var destFile = Path.Combine(emailTokenPath, fileName);
									File.Copy(file, destFile, true);
									App.LogEvent($"OAuth: Copied token file: {fileName}");
								}
							}
						}
						catch (Exception copyEx)
						{
							App.LogEvent($"OAuth: Warning - Failed to copy token files: {copyEx.Message}");
						}
						
						// Now trigger GetGmailTokenAsync with the actual email so it finds our cached credential
						// and refreshes the token before storing it in EmailLibrary's cache
						await GetGmailTokenAsync(actualEmail);
						
						// CRITICAL: Also populate EmailLibrary's Gmail cache so other code can retrieve the valid token
						try
						{
							App.LogEvent($"OAuth: Populating EmailLibrary cache for {actualEmail}");
							// Runs after GetGmailTokenAsync so the copied files and cache entry
							// exist first. A failure here is logged and does not fail sign-in.
							await EmailLibrary.GmailToken.GetAccessTokenAsync(actualEmail, false);
							App.LogEvent($"OAuth: EmailLibrary cache populated successfully");
						}
						catch (Exception emailEx)
						{
							App.LogEvent($"OAuth: Warning - Failed to populate EmailLibrary cache: {emailEx.Message}");
						}
					}
				}
				else
				{
					App.LogEvent($"OAuth: WARNING - No email address was extracted from Gmail token");
				}
				
				if (!string.IsNullOrEmpty(pictureUrl))
				{
					App.LogEvent($"OAuth: Gmail user picture URL: {pictureUrl}");
					// Reached only with a picture, which only exists after a decoded ID token;
					// actualEmail can still be null if the token had "picture" but no "email", and
					// ToLower would then throw.
					_gmailPictureUrls[actualEmail.ToLower()] = pictureUrl;
				}

				// Refreshes through the refresh token when the access token is expired, so the
				// returned token is current.
				var accessToken = await credential.GetAccessTokenForRequestAsync();
				App.LogEvent($"OAuth: Gmail token retrieved: {(string.IsNullOrEmpty(accessToken) ? "NULL" : "SUCCESS")}");
				
				return new OAuthResult
				{
					AccessToken = accessToken,
					Email = actualEmail, // Will be null/empty if not found from token
					DisplayName = displayName,
					PictureUrl = pictureUrl
				};
			}
			catch (Exception ex)
			{
				App.LogException(ex, "Gmail OAuth Error");
				throw;
			}
		}

		public static async Task<string> GetGmailTokenAsync(string userName)
		{
			try
			{
				App.LogEvent($"OAuth: Gmail authentication starting for: {userName}");
				
				// Check cache first for token refresh
				var tokenPath = Path.Combine(
					App.GetDataPath(),
					userName, "gmail_token");
				var safeKey = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(userName))).Replace("/", "_").Replace("+", "-").Replace("=", "");
				tokenPath = Path.Combine(tokenPath, safeKey);
				
				UserCredential credential;
				// Only a prior sign-in in this process fills this cache; otherwise AuthorizeAsync
				// loads the token from tokenPath or opens the browser.
				if (!_gmailCredentialCache.TryGetValue(userName.ToLower(), out credential))
				{
					App.LogEvent($"OAuth: No cached Gmail credential found - will authenticate");
					
					// Must authenticate
					var secretsPath = App.GetCredentialsPath("gmail_secrets.json");
					App.LogEvent($"OAuth: Looking for Gmail secrets at: {secretsPath}");
					
					if (!File.Exists(secretsPath))
					{
						App.LogEvent($"OAuth: ERROR - Gmail secrets file not found at: {secretsPath}");
						throw new FileNotFoundException(
							$"Gmail authentication is not configured.\n\n" +
							$"Missing file: {secretsPath}\n\n" +
							$"Please contact support to enable Gmail authentication.");
					}
					
					App.LogEvent($"OAuth: Gmail secrets file found, proceeding with authentication");
					using (var stream = new FileStream(secretsPath, FileMode.Open, FileAccess.Read))
					{
						var secrets = GoogleClientSecrets.FromStream(stream);

						// Open browser for OAuth (Google Apps doesn't work well in embedded browser)
						App.LogEvent($"OAuth: Opening Google OAuth browser window...");
						App.LogEvent($"OAuth: Using storage path: {tokenPath}");
						App.LogEvent($"OAuth: User hint for Google: {userName}");
						
						try
						{
							credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
								secrets.Secrets,
								GmailScopes,
								userName, // hint to Google to pre-select this account
								System.Threading.CancellationToken.None,
								new FileDataStore(tokenPath, true),
								null); // Use default browser
							App.LogEvent($"OAuth: Gmail authentication completed successfully");
						}
						catch (Exception ex)
						{
							App.LogEvent($"OAuth: Gmail authentication failed or was cancelled: {ex.Message}");
							throw new Exception("Google authentication was cancelled or failed. Please try again.", ex);
						}

						// Cache the credential for future refresh
						_gmailCredentialCache[userName.ToLower()] = credential;
					}
				}
				else
				{
					App.LogEvent($"OAuth: Using cached Gmail credential");
				}

				// Extract user's actual display name and picture from credential
				string displayName = null;
				string pictureUrl = null;
				try
				{
					if (credential.Token != null && !string.IsNullOrEmpty(credential.Token.IdToken))
					{
						var parts = credential.Token.IdToken.Split('.');
						if (parts.Length > 1)
						{
							var payload = parts[1];
							var padding = payload.Length % 4;
							if (padding > 0)
							{
								payload += new string('=', 4 - padding);
							}
							var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/')));
							var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(json);
							
							// Extract name
							if (jsonObj["name"] != null)
							{
								string name = jsonObj["name"]?.ToString();
								if (!string.IsNullOrEmpty(name) && !name.Contains("@"))
								{
									displayName = name;
								}
							}
							
							// Extract picture URL
							if (jsonObj["picture"] != null)
							{
								pictureUrl = jsonObj["picture"]?.ToString();
							}
						}
					}
				}
				catch (Exception ex)
				{
					App.LogEvent($"OAuth: Could not extract Gmail display name/picture: {ex.Message}");
				}
				
				App.LogEvent($"OAuth: Gmail user display name: {(string.IsNullOrEmpty(displayName) ? "(none)" : displayName)}");
				if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("@"))
				{
					_gmailUserNames[userName.ToLower()] = displayName;
				}
				
				if (!string.IsNullOrEmpty(pictureUrl))
				{
					App.LogEvent($"OAuth: Gmail user picture URL: {pictureUrl}");
					_gmailPictureUrls[userName.ToLower()] = pictureUrl;
				}

				var accessToken = await credential.GetAccessTokenForRequestAsync();
				App.LogEvent($"OAuth: Gmail token retrieved: {(string.IsNullOrEmpty(accessToken) ? "NULL" : "SUCCESS")}");
				
				return accessToken;
			}
			catch (Exception ex)
			{
				App.LogException(ex, "Gmail OAuth Error");
				throw;
			}
		}

		/// <summary>
		/// Returns userName itself when no name is stored, so callers always get something to show;
		/// empty input gives an empty string.
		/// </summary>
		public static string GetUserDisplayName(string userName, string provider)
		{
			if (string.IsNullOrEmpty(userName))
				return string.Empty;

			var userNameLower = userName.ToLower();
			string displayName = null;
			
			// Try to match based on provider first (most reliable)
			if (provider != null && provider.ToLower().Contains("outlook"))
			{
				_outlookUserNames.TryGetValue(userNameLower, out displayName);
			}
			else if (provider != null && provider.ToLower().Contains("gmail"))
			{
				_gmailUserNames.TryGetValue(userNameLower, out displayName);
			}
			else
			{
				// Fallback: check both dictionaries if provider is not specified
				if (userNameLower.EndsWith("@outlook.com") || userNameLower.EndsWith("@hotmail.com") || userNameLower.EndsWith("@live.com"))
				{
					_outlookUserNames.TryGetValue(userNameLower, out displayName);
				}
				else if (userNameLower.EndsWith("@gmail.com"))
				{
					_gmailUserNames.TryGetValue(userNameLower, out displayName);
				}
			}
			
			return displayName ?? userName;
		}

		public static bool HasDisplayName(string userName)
		{
			if (string.IsNullOrEmpty(userName))
				return false;
			
			var userNameLower = userName.ToLower();
			// True only when a real name was stored; names with '@' are never stored, so this also
			// means the name is not an address.
			return _outlookUserNames.ContainsKey(userNameLower) || _gmailUserNames.ContainsKey(userNameLower);
		}
		
		public static string GetUserPictureUrl(string userName, string provider)
		{
			if (string.IsNullOrEmpty(userName))
				return null;
			
			var userNameLower = userName.ToLower();
			string pictureUrl = null;
			
			// Try to match based on provider first (most reliable)
			if (provider != null && provider.ToLower().Contains("outlook"))
			{
				_outlookPictureUrls.TryGetValue(userNameLower, out pictureUrl);
			}
			else if (provider != null && provider.ToLower().Contains("gmail"))
			{
				_gmailPictureUrls.TryGetValue(userNameLower, out pictureUrl);
			}
			else
			{
				// Fallback: check both dictionaries if provider is not specified
				if (userNameLower.EndsWith("@outlook.com") || userNameLower.EndsWith("@hotmail.com") || userNameLower.EndsWith("@live.com"))
				{
					_outlookPictureUrls.TryGetValue(userNameLower, out pictureUrl);
				}
				else if (userNameLower.EndsWith("@gmail.com"))
				{
					_gmailPictureUrls.TryGetValue(userNameLower, out pictureUrl);
				}
			}
			
			return pictureUrl;
		}

		/// <summary>
		/// Only in-memory state is cleared; files on disk remain, so the next call can still sign
		/// in silently from them. Use DeleteOAuthTokenFiles to force a fresh prompt.
		/// </summary>
		public static void ClearOAuthCache(string email = null)
		{
			if (string.IsNullOrEmpty(email))
			{
				// Clear all caches
				App.LogEvent("OAuth: Clearing all OAuth credential caches");
				_gmailCredentialCache.Clear();
				_outlookAppInstances.Clear();
				_gmailUserNames.Clear();
				_outlookUserNames.Clear();
				_gmailPictureUrls.Clear();
				_outlookPictureUrls.Clear();
			}
			else
			{
				// Clear cache for specific email
				App.LogEvent($"OAuth: Clearing OAuth cache for {email}");
				var emailLower = email.ToLower();
				_gmailCredentialCache.Remove(emailLower);
				_outlookAppInstances.Remove(emailLower);
				_gmailUserNames.Remove(emailLower);
				_outlookUserNames.Remove(emailLower);
				_gmailPictureUrls.Remove(emailLower);
				_outlookPictureUrls.Remove(emailLower);
				
				// Also clear temp keys that might be associated
				_gmailCredentialCache.Remove("temp_gmail_user");
				_outlookAppInstances.Remove("temp_outlook_user");
			}
		}
		
		/// <summary>
		/// Delete token files for a specific email to force fresh OAuth prompt
		/// </summary>
		public static void DeleteOAuthTokenFiles(string email)
		{
			try
			{
				App.LogEvent($"OAuth: Deleting token files for {email}");
				
				// Delete Gmail token files
				var gmailPath = Path.Combine(App.GetDataPath(), email, "gmail_token");
				if (Directory.Exists(gmailPath))
				{
					// Deletes the whole gmail_token folder for this address, including every
					// hashed subfolder.
					Directory.Delete(gmailPath, true);
					App.LogEvent($"OAuth: Deleted Gmail tokens at {gmailPath}");
				}
				
				// Also delete any temp Gmail tokens
				var tempGmailPath = Path.Combine(App.GetDataPath(), "temp_gmail_user", "gmail_token");
				if (Directory.Exists(tempGmailPath))
				{
					Directory.Delete(tempGmailPath, true);
					App.LogEvent($"OAuth: Deleted temp Gmail tokens at {tempGmailPath}");
				}
				
				// Delete Outlook token files
				var outlookPath = Path.Combine(App.GetDataPath(), email, "outlook_token");
				if (Directory.Exists(outlookPath))
				{
					Directory.Delete(outlookPath, true);
					App.LogEvent($"OAuth: Deleted Outlook tokens at {outlookPath}");
				}
				
				// Also delete any temp Outlook tokens
				var tempOutlookPath = Path.Combine(App.GetDataPath(), "temp_outlook_user", "outlook_token");
				if (Directory.Exists(tempOutlookPath))
				{
					Directory.Delete(tempOutlookPath, true);
					App.LogEvent($"OAuth: Deleted temp Outlook tokens at {tempOutlookPath}");
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, not rethrown, so a locked or missing file leaves the
				// remaining deletions skipped without notifying the caller.
				App.LogException(ex, $"OAuth: Error deleting token files for {email}");
			}
		}
	}
}
