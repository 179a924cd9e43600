using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using MimeKit.Encodings;
using TelmeTo;
using SpeechLibrary;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EmailLibrary.Providers;


namespace EmailLibrary
{
	public partial class EmailTransportModel : INotifyPropertyChanged
	{
		public DateTime LastSuccessfulSyncStartTime;

		private DateTime lastSyncStartTime;
		private Thread SyncThread;
		private CancellationTokenSource _syncCts;

		// IDLE support for real-time inbox monitoring
		private ImapClient _idleClient;
		private CancellationTokenSource _idleCancellationTokenSource;
		private CancellationTokenSource _idleDoneTokenSource;
		private bool _isIdling;
		private int _isIdleStarting; // 0 = not starting, 1 = in progress (for thread-safe guard)
		private IMailFolder _idleFolder;
		private int _lastKnownCount;
		private Task _idleTask;
		private bool _pendingIdleSync; // set during an active sync; causes immediate re-sync on finish
		public bool DoItAgain;

		private bool canCondStore;
		private bool canQuickResync;
		private bool canIdle;
		private bool showSettings;
		private bool isSyncing;
		private int syncCycleCount;
		private int totalCyclesCompleted;
		private bool isUpToDate;
		private DateTime ThrottledUntil;
		private string _lastImapError; // Stores detailed IMAP error (e.g., Gmail throttle message)
		private IReadOnlyList<EmailLibrary.Providers.MailFolder> _cachedFolderList;
		private IMailProvider _mailProvider;

		// Property change notification
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		// Allow callers to fire log events from background threads
		public event LogEvent OnLogEvent;

		public void FireLogEvent(string strEvent)
		{
			string threadTag = Application.Current?.Dispatcher.CheckAccess() == true
				? "UI"
				: $"BG-{System.Threading.Thread.CurrentThread.ManagedThreadId}";
			OnLogEvent?.Invoke($"[{threadTag}] {strEvent}");
		}

		public string Token { get; set; }

		public string UserName { get; set; }
		public string Password { get; set; }
		public string ServerDomain { get; set; }
		public int ServerPort { get; set; }
		public string Email { get; set; }

		// Account credentials for Microsoft OAuth token refresh
		public EmailAccountCredentials Credentials { get; set; }

		public string FolderPath { get; set; }

		/// <summary>
		/// Batch size for future downloads. Controls how many messages are fetched per sync cycle.
		/// - <= 10: Slow/careful, good for large mailboxes
		/// - 50: Balanced (default)
		/// - 100+: Fast for quick building up of inbox
		/// </summary>
		private int _syncBatchSize = 50;  // Defaults to 50, configurable via settings
		public int SyncBatchSize
		{
			get => _syncBatchSize;
			// Values are clamped to 1–200: 0 becomes 1 and 500 becomes 200.
			set => _syncBatchSize = Math.Max(1, Math.Min(value, 200));  // Clamp to 1-200
		}

		/// <summary>
		/// Maximum messages to sync per folder. 0 = unlimited.
		/// </summary>
		private int _maxMessagesPerFolder = 500;  // Defaults to 500
		public int MaxMessagesPerFolder
		{
			get => _maxMessagesPerFolder;
			// Negative values become 0, which means no limit.
			set => _maxMessagesPerFolder = Math.Max(0, value);  // No upper limit, 0 = unlimited
		}

		public int DownloadsPerCycle
		{
			get => SyncBatchSize;
			set => SyncBatchSize = value;  // Alias for backward compatibility
		}
		public int downloadsPerCycle = 9;

		// Track previously downloaded messages to detect when we reach bottom of chronological queue
		private HashSet<string> previouslyDownloadedUids = new HashSet<string>();

		public ObservableCollection<EmailFolderViewModel> Folders = new ObservableCollection<EmailFolderViewModel>();
		private bool _loginFailed = true;

		// Per-sync-run cache of EmailFolderViewModel by folder name, so ProcessFolder
		// can look up folders in O(1) instead of O(n) LINQ scanning the entire
		// Folders collection for every IMAP folder.
		private readonly Dictionary<string, EmailFolderViewModel> _syncFolderCache = new Dictionary<string, EmailFolderViewModel>(StringComparer.OrdinalIgnoreCase);
		public bool LoginFailed
		{
			get => _loginFailed;
			internal set 
			{ 
				_loginFailed = value;
				// Log diagnostic event when login fails
				if (value)
				{
					if (string.IsNullOrEmpty(LoginFailedReason))
					{
						LoginFailedReason = "Unknown login failure";
					}
					FireLogEvent($"LoginFailed set: {LoginFailedReason}");
					EmailLibrary.EmailMasterPage.MasterPage?.FireDiagnosticEvent($"Email login failed: {UserName}", LoginFailedReason);
				}
			}
		}
		public string LoginFailedReason { get; set; }

		private readonly object _syncLock = new object();

		private DateTime syncStartedAt = DateTime.MinValue;
		public event TransportEvent OnTransportEvent;

		public void FireTransportEvent(string strEvent)
		{
			// This throws if nothing has subscribed, unlike FireLogEvent.
			OnTransportEvent(strEvent);
		}

		private string currentSyncDuration = "--:--";
		private string lastSyncDuration = "--:--";
		private DateTime _tokenLastRefreshTime = DateTime.MinValue;
		/// <summary>
		/// 50 minutes leaves a 10-minute margin before the usual one-hour token expiry.
		/// </summary>
		private TimeSpan _tokenRefreshInterval = TimeSpan.FromMinutes(50); // Refresh 10 min before 1-hour expiry

		/// <summary>
		/// How long to cache the IMAP folder list before re-fetching it from the
		/// server, avoiding a folder list request on every cycle. Set to 0 to
		/// disable caching (i.e. fetch the list every cycle). Default 10 min.
		/// </summary>
		public TimeSpan FolderListRefreshInterval { get; set; } = TimeSpan.FromMinutes(10);
		private DateTime _folderListLastRefreshTime = DateTime.MinValue;

		public EmailTransportModel(string folderpath, string username, string password, string serverdomain, int port)
		{
			FolderPath = folderpath;
			ServerDomain = serverdomain;
			ServerPort = port;
			UserName = username;
			Password = password;

			// For OAuth servers, password is actually the access token
			if (!string.IsNullOrEmpty(password) &&
			    (serverdomain == "outlook.office365.com" || serverdomain == "imap.gmail.com"))
			{
				Token = password;
			}
			
			// Load totalCyclesCompleted from storage
			LoadTotalCyclesCompleted();
		}

		
		public DateTime LastSyncStartTime
		{
			get { return lastSyncStartTime; }
			private set
			{
				lastSyncStartTime = value;
				OnPropertyChanged("LastSyncStartTime");
			}
		}

		/// <summary>
		/// Indicates whether IDLE push notification is currently active
		/// </summary>
		public bool IsIdling
		{
			get => _isIdling;
			private set 
			{ 
				_isIdling = value; 
				OnPropertyChanged("IsIdling"); 
			}
		}

		/// <summary>
		/// Starts IMAP IDLE monitoring for real-time inbox updates.
		/// When a new message arrives, this will trigger SyncImapAccount.
		/// </summary>
		public async Task StartIdleAsync()
		{
			if (IsIdling)
			{
				FireLogEvent("IDLE: Already running");
				return;
			}

			// Thread-safe guard against concurrent StartIdleAsync calls
			if (System.Threading.Interlocked.CompareExchange(ref _isIdleStarting, 1, 0) != 0)
			{
				FireLogEvent("IDLE: StartIdleAsync already in progress, skipping");
				return;
			}

			try
			{
				FireLogEvent("IDLE: Starting real-time inbox monitoring...");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Starting real-time inbox monitoring...");
				
				// Dispose any existing idle client first
				if (_idleClient != null)
				{
					try
					{
						if (_idleClient.IsConnected)
						{
							_idleClient.Disconnect(true);
						}
					}
					catch { /* ignore */ }
					try { _idleClient.Dispose(); } catch { /* ignore */ }
					_idleClient = null;
				}
				
				_idleClient = new ImapClient();
				_idleCancellationTokenSource = new CancellationTokenSource();

				// Connect and authenticate
				await _idleClient.ConnectAsync(ServerDomain, 993, SecureSocketOptions.SslOnConnect);
				FireLogEvent($"IDLE: Connected to {ServerDomain}");

				// Always refresh the OAuth token before IDLE authentication.
				// The stored Token may have expired since the initial sync (1-hour lifetime).
				string idleToken = Token;

				// For these two hosts a fresh token is fetched every time, because the stored
				// Token may be older than its lifetime. If the refresh fails, the stored Token is
				// still used.
				if (ServerDomain == "outlook.office365.com" || ServerDomain == "imap.gmail.com")
				{
					try
					{
						// Use UserName (the actual login email) as the account key, NOT Email
						string accountEmail = UserName;

						// For Outlook: use MicrosoftAccountEmail from credentials if available
						if (ServerDomain == "outlook.office365.com")
						{
							if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail))
							{
								accountEmail = Credentials.MicrosoftAccountEmail;
							}
							idleToken = await OutlookToken.GetAccessTokenAsync(accountEmail, null, true, false, false);
						}
						else if (ServerDomain == "imap.gmail.com")
						{
							idleToken = await GmailToken.GetAccessTokenAsync(UserName, true);
						}
						FireLogEvent($"IDLE: Refreshed OAuth token for IMAP, length={idleToken?.Length ?? 0}");
					}
					catch (Exception ex)
					{
						FireLogEvent($"IDLE: Failed to refresh OAuth token - {ex.Message}");
						// Continue with the stored Token as fallback
					}
				}

				// Any non-empty token takes the OAuth2 path before password auth is tried, so a
				// token set for another host also goes this way.
				if (!string.IsNullOrEmpty(idleToken) && !string.IsNullOrEmpty(UserName))
				{
					// OAuth2 SASL authentication
					// Try UserName first (the actual login email), then MicrosoftAccountEmail fallback,
					// since OAuth tokens are bound to the account email used when they were issued.
					var emailsToTry = new List<string> { UserName };

					if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail) &&
						!string.Equals(UserName, Credentials.MicrosoftAccountEmail, StringComparison.OrdinalIgnoreCase))
					{
						emailsToTry.Add(Credentials.MicrosoftAccountEmail);
					}

					foreach (var saslEmail in emailsToTry)
					{
						try
						{
							FireLogEvent($"IDLE: Trying SASL auth with {saslEmail}");
							var oauth2 = new SaslMechanismOAuth2(saslEmail, idleToken);
							await _idleClient.AuthenticateAsync(oauth2);
							FireLogEvent($"IDLE: SASL auth succeeded with {saslEmail}");
							break; // Success — stop trying other emails
						}
						catch (MailKit.Security.AuthenticationException ex)
						{
							FireLogEvent($"IDLE: SASL auth failed for {saslEmail}: {ex.Message}");
							// If this was the last email to try, rethrow
							if (saslEmail == emailsToTry.Last()) throw;
							// Otherwise try next email in the list
						}
					}
				}
				else if (!string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(UserName))
				{
					// Password authentication
					await _idleClient.AuthenticateAsync(UserName, Password);
				}
				else
				{
					FireLogEvent("IDLE: Cannot authenticate - UserName or credentials not provided");
					await _idleClient.DisconnectAsync(true);
					_idleClient.Dispose();
					_idleClient = null;
					return;
				}
				
				FireLogEvent("IDLE: Authenticated successfully");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Authenticated to {ServerDomain}");

				// Check if server supports IDLE
				if (!_idleClient.Capabilities.HasFlag(ImapCapabilities.Idle))
				{
					FireLogEvent("IDLE: Server does not support IDLE - falling back to polling");
					EmailMasterPage.LogEvent($"IDLE [{UserName}]: Server does not support IDLE");
					await _idleClient.DisconnectAsync(true);
					_idleClient.Dispose();
					_idleClient = null;
					return;
				}

				// Get the Inbox folder
				_idleFolder = _idleClient.Inbox;
				if (_idleFolder == null)
				{
					// Try to find INBOX by name
					var folders = _idleClient.GetFolders(_idleClient.PersonalNamespaces[0]);
					_idleFolder = folders.FirstOrDefault(f => f.Name.ToLower().Contains("inbox"));
				}

				if (_idleFolder == null)
				{
					FireLogEvent("IDLE: Could not find Inbox folder!");
					await _idleClient.DisconnectAsync(true);
					_idleClient.Dispose();
					_idleClient = null;
					return;
				}

				FireLogEvent($"IDLE: Opening folder '{_idleFolder.FullName}' for monitoring...");
				
				// Open the folder
				_idleFolder.Open(FolderAccess.ReadOnly);
				_lastKnownCount = _idleFolder.Count;
				
				FireLogEvent($"IDLE: Inbox opened with {_lastKnownCount} messages");

				// Subscribe to CountChanged event for new mail notification
				_idleFolder.CountChanged += IdleFolder_CountChanged;

				// Start IDLE monitoring in background
				IsIdling = true;
				_idleTask = Task.Run(() => IdleLoopAsync(_idleCancellationTokenSource.Token));
				
				FireLogEvent("IDLE: Now monitoring inbox for new messages in real-time");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Now monitoring inbox ({_lastKnownCount} messages)");
			}
			catch (Exception ex)
			{
				FireLogEvent($"IDLE: Failed to start - {ex.Message}");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Failed to start - {ex.Message}");
				await StopIdleAsync();
			}
			finally
			{
				// Reset guard so future StartIdleAsync calls can proceed (e.g., restart after failure)
				System.Threading.Interlocked.Exchange(ref _isIdleStarting, 0);
			}
		}

		/// <summary>
		/// Stops IMAP IDLE monitoring
		/// </summary>
		public async Task StopIdleAsync()
		{
			if (!IsIdling && _idleClient == null)
				return;

			FireLogEvent("IDLE: Stopping...");

			try
			{
				// Cancel idle operation
				_idleDoneTokenSource?.Cancel();
				_idleCancellationTokenSource?.Cancel();

				// Wait briefly for idle task to complete
				if (_idleTask != null)
				{
					try
					{
						await Task.WhenAny(_idleTask, Task.Delay(5000));
					}
					catch { /* ignore */ }
				}

				// Unsubscribe from events
				if (_idleFolder != null)
				{
					_idleFolder.CountChanged -= IdleFolder_CountChanged;
					
					if (_idleFolder.IsOpen)
					{
						try
						{
							_idleFolder.Close();
						}
						catch { /* ignore */ }
					}
				}

				// Disconnect client
				if (_idleClient != null)
				{
					if (_idleClient.IsConnected)
					{
						try
						{
							await _idleClient.DisconnectAsync(true);
						}
						catch { /* ignore */ }
					}
					_idleClient.Dispose();
					_idleClient = null;
				}

				_idleDoneTokenSource?.Dispose();
				_idleCancellationTokenSource?.Dispose();
				_idleDoneTokenSource = null;
				_idleCancellationTokenSource = null;
				_idleFolder = null;
			}
			catch (Exception ex)
			{
				FireLogEvent($"IDLE: Error during stop - {ex.Message}");
			}
			finally
			{
				IsIdling = false;
				FireLogEvent("IDLE: Stopped");
			}
		}

		/// <summary>
		/// Background loop that enters IMAP IDLE and waits for server notifications
		/// </summary>
		private async Task IdleLoopAsync(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					// Create done token for this IDLE session
					_idleDoneTokenSource = new CancellationTokenSource();
					
					// RFC 2177 recommends refreshing IDLE every 29 minutes
					// Use 9 minutes for more responsive detection
					var idleTimeout = TimeSpan.FromMinutes(9);
					
					// Start timeout task
					var timeoutTask = Task.Delay(idleTimeout, cancellationToken);
					
					// Enter IDLE mode
					FireLogEvent($"IDLE: Entering IDLE mode (timeout: {idleTimeout.TotalMinutes} min)");
					var idleTask = _idleClient.IdleAsync(_idleDoneTokenSource.Token, cancellationToken);
					
					// Wait for either new message notification, timeout, or cancellation
					var completedTask = await Task.WhenAny(idleTask, timeoutTask);
					
					// Signal IDLE to stop
					if (!_idleDoneTokenSource.IsCancellationRequested)
					{
						_idleDoneTokenSource.Cancel();
					}
					
					// Wait for IDLE to complete
					try
					{
						// Awaiting the IDLE task after signalling done keeps the connection from
						// being reused while the server is still in IDLE; cancellation here is the
						// normal way out.
						await idleTask;
					}
					catch (OperationCanceledException)
					{
						// Expected when done
					}
					
					// A new done source is made each pass, so this one is disposed and cleared
					// before the loop either exits or builds the next.
					_idleDoneTokenSource.Dispose();
					_idleDoneTokenSource = null;
					
					if (cancellationToken.IsCancellationRequested)
					{
						break;
					}
					
					// IDLE ended (either timeout or new mail) - restart
					FireLogEvent("IDLE: Restarting IDLE session...");
				}
				catch (ImapProtocolException protocolEx)
				{
					FireLogEvent($"IDLE: Protocol error - {protocolEx.Message}");
					break;
				}
				catch (IOException ioEx)
				{
					FireLogEvent($"IDLE: Connection lost - {ioEx.Message}");
					break;
				}
				catch (OperationCanceledException)
				{
					FireLogEvent("IDLE: Cancelled");
					break;
				}
				catch (Exception ex)
				{
					FireLogEvent($"IDLE: Unexpected error - {ex.Message}");
					// Wait before retrying
					await Task.Delay(5000, cancellationToken);
				}
			}
			
			// If the connection was lost (not user-cancelled) while IDLE was active,
			// attempt to reconnect after a short delay.
			if (!cancellationToken.IsCancellationRequested && IsIdling)
			{
				FireLogEvent($"IDLE: Connection lost - attempting to reconnect...");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Connection lost - reconnecting...");
				IsIdling = false; // Reset state before reconnecting
				await Task.Delay(2000); // Brief pause before reconnect
				// The returned task is not awaited, so a failure inside StartIdleAsync is handled
				// only by its own catch, which calls StopIdleAsync.
				StartIdleAsync(); // Fire-and-forget reconnect (will set IsIdling back to true)
			}
		}

		/// <summary>
		/// Handler for when new mail arrives (CountChanged event)
		/// </summary>
		private void IdleFolder_CountChanged(object sender, EventArgs e)
		{
			EmailMasterPage.LogEvent($"IDLE [{UserName}]: CountChanged event fired");
			FireLogEvent("IDLE: >>> CountChanged EVENT FIRED <<<");
			
			// CountChanged is raised from the IDLE connection's thread, so the count update and
			// the new-mail check happen there, and the sync is handed to the thread pool to keep
			// the IDLE loop free.
			if (sender is IMailFolder folder)
			{
				var newCount = folder.Count;
				var oldCount = _lastKnownCount;
				_lastKnownCount = newCount;
				
				FireLogEvent($"IDLE: Count changed from {oldCount} to {newCount}");
				EmailMasterPage.LogEvent($"IDLE [{UserName}]: Count {oldCount} → {newCount}");
				
				// Only growth triggers a sync; a drop (expunge) just updates the stored count. Two
				// messages arriving while the count stands at 100 gives 102 and a newMessages of
				// 2.
				if (newCount > oldCount)
				{
					var newMessages = newCount - oldCount;
					FireLogEvent($"IDLE: {newMessages} NEW MESSAGE(S) ARRIVED! Triggering sync now...");
					EmailMasterPage.LogEvent($"IDLE [{UserName}]: {newMessages} NEW MESSAGE(S) — triggering sync");
					
					// SyncImapAccount takes _syncLock and may start a thread, so it runs off the
					// IDLE event thread.
					Task.Run(() => OnNewMessagesDetected(newMessages));
				}
				else if (newCount < oldCount)
				{
					FireLogEvent($"IDLE: Messages deleted (count: {oldCount} → {newCount})");
				}
			}
			else
			{
				FireLogEvent("IDLE: CountChanged - folder is null!");
			}
		}

		/// <summary>
		/// Called when IDLE detects new messages - triggers sync immediately
		/// </summary>
		private void OnNewMessagesDetected(int newMessageCount)
		{
			try
			{
				FireLogEvent($"IDLE: {newMessageCount} new message(s) detected - triggering sync...");

				// Force immediate re-sync
				FireLogEvent("IDLE: Calling SyncImapAccount(force: true)...");
				SyncImapAccount(force: true);
				FireLogEvent("IDLE: SyncImapAccount call completed");
			}
			catch (Exception ex)
			{
				FireLogEvent($"IDLE: Error handling new messages - {ex.Message}");
			}
		}




		/// <summary>
		/// Quick sync for inbox only - loads latest messages without full folder scan.
		/// </summary>
		/// <param name="messageLimit">Number of messages to sync. Defaults to SyncBatchSize.</param>
		private void QuickSyncInbox(IMailFolder folder, IList<IMailFolder> allFolders, string folderPath, int messageLimit = 0)
		{
			if (folder == null) return;
			
			// Find the matching EmailFolderViewModel
			var emailFolder = EmailMasterPage.MasterPage.Dispatcher.Invoke(() => Folders.Where(f => f.Name == folder.Name).FirstOrDefault());
			if (emailFolder == null)
			{
				EmailMasterPage.LogEvent($"QuickSyncInbox: folder '{folder.Name}' not found in Folders collection — not initialized yet");
				return;
			}
			
			// Use configured batch size if not specified
			if (messageLimit <= 0) messageLimit = SyncBatchSize;
			
			try
			{
				emailFolder.Syncing = true;
				emailFolder.Folder = allFolders.Where(f => f.Name == emailFolder.Name).First();
				
				FireLogEvent($"Quick Inbox Sync: Loading latest {messageLimit} messages");
				emailFolder.QuickSyncLatestMessages(messageLimit);
			}
			catch (Exception ex)
			{
				FireLogEvent($"Error QuickSyncInbox: {ex.Message}");
			}
			finally
			{
				emailFolder.Syncing = false;
				Application.Current?.Dispatcher?.BeginInvoke(new Action(() => OnPropertyChanged("Folders")), DispatcherPriority.Background);
			}
		}

		private void ProcessFolder(IMailFolder folder, IList<IMailFolder> allFolders, string folderPath, bool isInbox)
		{
			// Skip system/metadata folders (they start with '[' like [Airmail], [Gmail], etc.)
			if (folder.Name.StartsWith("["))
			{
				FireLogEvent($"Skipping System Folder: {folder.Name}");
				return;
			}

			// Skip Trash folder during sync - no value in syncing deleted messages
			if (folder.Name.ToLower().Contains("deleted"))
			{
				FireLogEvent($"Skipping Folder: {folder.Name}");
				return;
			}

			EmailFolderViewModel emailFolder;
			// The cache is checked first, and the Folders collection is scanned only on a miss. A
			// new view model goes into the cache at once because Folders.Add runs later on the
			// dispatcher.
			if (!_syncFolderCache.TryGetValue(folder.Name, out emailFolder))
			{
				emailFolder = EmailMasterPage.MasterPage.Dispatcher.Invoke(() => Folders.Where(f => f.Name == folder.Name).FirstOrDefault());
			}

			if (emailFolder == null)
			{
				emailFolder = new EmailFolderViewModel(this, folder);
				emailFolder.LogEvent += EmailFolderViewModel_OnLogEvent;
				emailFolder.PackageUpdated += EmailFolderViewModel_PackageUpdateEvent;
				emailFolder.PropertyChanged += EmailFolderViewModel_PropertyChanged;
				_syncFolderCache[folder.Name] = emailFolder; // keep sync cache coherent

				var vm = emailFolder;
				var folderName = folder.Name;
				EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(new Action(delegate ()
				{
					// The check is repeated on the UI thread because a queued add for the same
					// name may already have run.
					if (!Folders.Any(f => f.Name == folderName))
					{
						Folders.Add(vm);
					}
				}), DispatcherPriority.Background);
				
				FireLogEvent($"Adding Folder: {folder.Name}");
			}
			else
			{
				FireLogEvent($"Loading Folder: {folder.Name}");
				emailFolder.SetFolder(folder);
			}

			if (emailFolder.Ignore)
			{
				emailFolder.Status = emailFolder.LastEvent = "Ignoring";
				return;
			}

			// On the first cycle the Inbox package list is loaded fully (if not loaded yet);
			// otherwise the package list is loaded incrementally
			bool isFirstCycle = SyncCycleCount == 1;
			bool isKeyFolder = folder.Name.ToLower().Contains("sent") ||
							   folder.Name.ToLower().Contains("draft") ||
							   folder.Name.ToLower().Contains("inbox");
			
			// Only the Inbox on the first cycle gets a full load, and then only if nothing is
			// loaded yet; every other case is incremental.
			if ((isFirstCycle && isKeyFolder) && folder.Name.ToLower().Contains("inbox"))
			{
				if (emailFolder.PackageList == null)
				{
					emailFolder.LoadPackageList(folderPath, true);
				}
			}
			else
			{
				emailFolder.LoadPackageList(folderPath, false);
			}

			Application.Current?.Dispatcher?.BeginInvoke(new Action(() => OnPropertyChanged("Folders")), DispatcherPriority.Background);

			// 1. SYNC FLAGS
			try
			{
				FireLogEvent("Syncing Flags: " + emailFolder.Name);
				emailFolder.SyncFolderFlags();
			}
			catch (Exception exc)
			{
				FireLogEvent("Error SyncFolderFlags " + emailFolder.Name + " : " + exc.Message);
			}

			// 2. SYNC HEADERS (METADATA)
			try
			{
				emailFolder.Syncing = true;
				// First() throws when the folder is missing from allFolders; the catch below logs
				// it and header sync is skipped.
				emailFolder.Folder = allFolders.Where(f => f.Name == emailFolder.Name).First();
				FireLogEvent("Syncing Headers: " + emailFolder.Name);
				emailFolder.SyncMessageSummaries();
			}
			catch (Exception exc)
			{
				FireLogEvent("Error SyncMessageSummaries " + emailFolder.Name + " : " + exc.Message);
			}
			finally
			{
				emailFolder.Syncing = false;
				Application.Current?.Dispatcher?.BeginInvoke(new Action(() => OnPropertyChanged("Folders")), DispatcherPriority.Background);
			}

			// 3. SYNC MESSAGES (Downloads the FULL Body)
			if (emailFolder.ShouldAutoDownloadMessages)
			{
				try
				{
					emailFolder.Syncing = true;
					FireLogEvent("Syncing Messages: " + emailFolder.Name);
					emailFolder.SyncMessages();
				}
				catch (Exception exc)
				{
					FireLogEvent("Error SyncMessages " + emailFolder.Name + " : " + exc.Message);
				}
				finally
				{
					emailFolder.Syncing = false;
					Application.Current?.Dispatcher?.BeginInvoke(new Action(() => OnPropertyChanged("Folders")), DispatcherPriority.Background);
				}
			}
		}

		public void SyncImapAccount(bool force = false)
		{
			EmailMasterPage.LogEvent($"SyncImapAccount: Called with force={force}, UserName={UserName}");
			FireLogEvent($"SyncImapAccount: Called with force={force}, UserName={UserName}");
			
			lock (_syncLock)
			{
				// Check if already syncing
				if (IsSyncing || isSyncing)
				{
					if (force)
					{
						// If forced (manual refresh), we can't stop the current thread easily,
						// but we can queue another sync to run right after.
						FireLogEvent("Force refresh requested - setting pending sync flag");
						EmailMasterPage.LogEvent($"SyncImapAccount: Force requested while syncing — queuing re-sync for {UserName}");
						// A forced request during a running sync is not dropped; this flag asks
						// for another run once the current one ends. A request without force is
						// simply ignored.
						_pendingIdleSync = true;
						return;
					}

					// Otherwise return to prevent concurrent sync
					FireLogEvent("Account is already syncing (use force=true to override)");
					return;
				}

				// Start new sync
				isSyncing = true;
				syncStartedAt = DateTime.Now;
				LastSyncStartTime = DateTime.Now;
				CurrentSyncDuration = "00:00"; // Start at zero
				IsUpToDate = false; // Clear previous status
				
				// Create new cancellation token source
				_syncCts?.Dispose();
				_syncCts = new CancellationTokenSource();

				// Start sync thread
				SyncThread = new Thread(() => SyncImapAccountWorker().Wait());
				// As a background thread the sync never keeps the process alive on exit.
				SyncThread.IsBackground = true;
				EmailMasterPage.LogEvent($"SyncImapAccount: Starting sync thread for {UserName}");
				FireLogEvent($"SyncImapAccount: Starting sync thread for {UserName}");
				SyncThread.Start();
				EmailMasterPage.LogEvent($"SyncImapAccount: Sync thread started, IsAlive={SyncThread.IsAlive}");
				FireLogEvent($"SyncImapAccount: Sync thread started, IsAlive={SyncThread.IsAlive}");
			}
		}

		// Helper property for internal checks
		private bool IsSyncing
		{
			get
			{
				// Check if thread is actually running
				if (SyncThread == null) return false;
				// A finished thread reports not alive, so a sync that has ended no longer blocks a
				// new one, even if its flag was not cleared.
				return SyncThread.IsAlive;
			}
		}






		public async Task<ObservableCollection<IMailFolder>> GetImapFolders()
		{
			ImapClient client = await ConnectImapClientAsync();
			ObservableCollection<IMailFolder> folders = new ObservableCollection<IMailFolder>();

			if (client != null)
			{
				try
				{

					// Only the first personal namespace is listed; an empty namespace list is
					// caught and an empty collection is returned.
					FolderNamespace ns = client.PersonalNamespaces[0];
					IList<IMailFolder> paths = client.GetFolders(ns);

					foreach (IMailFolder fld in paths)
					{
						folders.Add(fld);
					}
				}
				catch (Exception exc)
				{
					FireLogEvent("Exception in GetImapFolders:" + exc.Message);

				}


			}

			return folders;

		}

		public bool CanIdle
		{
			get { return canIdle; }
			set { canIdle = value; OnPropertyChanged("CanIdle"); }
		}


		public bool CanCondStore
		{
			get { return canCondStore; }
			set { canCondStore = value; OnPropertyChanged("CanCondStore"); }
		}



		public bool CanQuickResync
		{
			get { return canQuickResync; }
			set { canQuickResync = value; OnPropertyChanged("CanQuickResync"); }
		}

		private void Client_Disconnected(object sender, MailKit.DisconnectedEventArgs e)
		{
			FireLogEvent("Client Disconnected :" + e.Host + " requested:" + e.IsRequested.ToString());
		}

		/// <summary>
		/// Public accessor for sync state used by IsSyncInProgress in AccountViewModel
		/// </summary>
		public bool IsSyncingPublic => isSyncing || IsSyncing;
	}
}
