using System;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Calrorio.WakeOnLan;

namespace Calrorio
{
	public partial class ChatRoomPage : Page
	{
		public ChatViewModel ChatViewModel;
		public LobbyListItem LobbyListItem;

		// The chat page that placed the current outgoing call (cleared once the call is accepted or ends).
		private static ChatRoomPage _activeCallingPage;
		
		// Active call page — tracks if a call is in progress
		private static CallLibrary.CallPage _activeCallPage;
		private static SlidingFrameWindow _activeCallWindow;
		
		// Whether we've already received an answer for the active call (prevents duplicate handling)
		private static bool _answerReceived;
		
		// Caller side: buffered SDP offer waiting for recipient to accept
		private static string _pendingOfferSdp;
		
		// Tracks whether the remote user has accepted the call
		private static bool _callAccepted;
		
		// Ringback tone timer — plays ding repeatedly while waiting
		private static System.Windows.Threading.DispatcherTimer _ringbackTimer;
		
		// Timeout timer — auto-cancel if no answer within 30 seconds
		private static System.Windows.Threading.DispatcherTimer _callTimeoutTimer;
		
		// Delivery timeout — timeout before call is received/accepted (90 seconds)
		private static System.Windows.Threading.DispatcherTimer _deliveryTimeoutTimer;
		
		// Receiver side: timeout waiting for the caller's WebRTC offer after accepting
		private static System.Windows.Threading.DispatcherTimer _offerTimeoutTimer;
		
		// Track which remote user ID the active call is with (for hangup notification)
		private static string _activeCallRemoteUserID;
		private static string _callReason;
		
		// Email offer — shown after 10s ringing if recipient hasn't joined
		private static System.Windows.Threading.DispatcherTimer _emailPromptTimer;
		private static bool _emailCallRequestSent;

		// Cancels a pending wake-on-LAN attempt
		private static System.Threading.CancellationTokenSource _wolCts;

		// Raised whenever the active call state changes so call buttons can refresh
		private static event Action CallButtonStateChanged;

		/// <summary>
		/// Sends a call notification directly to each recipient over the SignalR hub.
		/// </summary>
		private static void SendCallViaSignalR(TelmeTo.ServiceReference.TelmeToPushNotification pn)
		{
			try
			{
				var hubClient = App.StatusPage?._notificationClient;
				if (hubClient == null || !hubClient.IsConnected)
				{
					App.LogEvent("SignalR call skip — not connected, WCF only for " + pn.Subject);
					return;
				}
				var callArgs = new CallNotificationArgs
				{
					NotificationId = pn.ID,
					SenderUserID = pn.SenderUserID,
					SenderEmail = pn.SenderEmail,
					SenderName = pn.SenderName,
					SenderAvatar = pn.SenderAvatar,
					SenderInstallationID = pn.SenderInstallationID,
					Subject = pn.Subject,
					Message = pn.Message,
					DateCreated = pn.DateCreated
				};
				if (pn.RecipientUserID != null)
				{
					foreach (var recip in (object[])pn.RecipientUserID)
					{
						var recipUserId = recip?.ToString();
						if (!string.IsNullOrEmpty(recipUserId))
							hubClient.SendCallNotificationAsync(recipUserId, callArgs);
					}
				}
			}
			catch (Exception ex)
			{
				App.LogEvent("SignalR call send error: " + ex.Message);
			}
		}

		// Tracks online-check attempts
		private int _onlineCheckAttempt = 0;

		/// <summary>
		/// First phase of video call: check if remote user is online before starting WebRTC.
		/// </summary>
		public void StartVideoCall()
		{
			var contact = LobbyListItem.Contact;
			if (contact == null || string.IsNullOrEmpty(contact.EmailAddress))
				return;

			_onlineCheckAttempt = 0;
			var name = contact.Name ?? contact.EmailAddress;

			CallStatusOverlay.Show("Calling " + name, "Connecting...");

			App.ServiceClient.GetContactCompleted += VideoCall_GetContactCompleted;
			App.ServiceClient.GetContactAsync(contact.EmailAddress);
		}

		void VideoCall_GetContactCompleted(object sender, TelmeTo.ServiceReference.GetContactCompletedEventArgs e)
		{
			// The completed event belongs to the shared service client. The handler removes itself
			// first so that later GetContact calls elsewhere do not re-enter the call flow, and so
			// that each retry's re-subscription does not stack.
			App.ServiceClient.GetContactCompleted -= VideoCall_GetContactCompleted;
			// Counts finished presence lookups for this call. StartVideoCall resets it to 0, and
			// RingOrEscalate allows at most 3 before offering email.
			_onlineCheckAttempt++;

			var contact = LobbyListItem.Contact;
			// A contact counts as found only if it has a non-empty ID. A service error and a null
			// result are treated the same way, as "not on the service".
			bool isOnline = e.Error == null && e.Result != null && !string.IsNullOrEmpty(e.Result.ID);
			var name = contact.Name ?? contact.EmailAddress;

			if (!isOnline)
			{
				// Cleared so that later code in this call flow cannot ring a stale recipient from
				// a previous lookup.
				_recipientUser = null;
				CallStatusOverlay.Hide();
				if (MessageWindow.ShowMessageWindow(name + " is not on Mitaren. Send an email with a call request?", "Video Call", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					VideoCall_SendEmail(name, contact.EmailAddress);
				return;
			}

			_recipientUser = e.Result;
			VideoCall_RingOrEscalate(name, contact.EmailAddress);
		}

		TelmeTo.ServiceReference.TelmeToUser _recipientUser;

		/// <summary>
		/// Determines user presence in priority order:
		///  1. Active SignalR connection
		///  2. Recent LastLogon (within 3 minutes)
		///  3. Stored MAC addresses (wake the user's machine)
		///  4. Retry the status check, then offer an email call request
		/// </summary>
		async System.Threading.Tasks.Task VideoCall_RingOrEscalate(string name, string email)
		{
			// Copied to a local because the field can be replaced by a later lookup while the
			// presence request below is being awaited.
			var recipient = _recipientUser;
			if (recipient == null) return;
			
			// STEP 1: Check if user has an active SignalR connection (fastest presence check)
			bool isConnected = await CheckHubPresenceAsync(recipient.ID);
			
			// STEP 2: Check if user recently logged on (within 3 minutes)
			var minutesSinceLogon = DateTime.UtcNow - recipient.LastLogon.ToUniversalTime();
			// Example: a LastLogon 2 minutes 30 seconds ago gives 2.5, which is at most 3, so the
			// contact is rung without a wake attempt.
			bool isRecentlyOnline = minutesSinceLogon.TotalMinutes <= 3;
			
			// STEP 3: If user is online via ANY signal, just ring them (don't wake)
			if (isConnected || isRecentlyOnline)
			{
				App.LogEvent($"VideoCall: ringing {name} (hubOnline={isConnected}, logonRecent={isRecentlyOnline})");
				// Registering the calling page here is what makes the delivery, no-answer and
				// email-prompt timers act. Each of them does nothing if _activeCallingPage is
				// null.
				_activeCallingPage = this;
				_activeCallRemoteUserID = recipient.ID;
				VideoCall_SendCallRequest();
				CallStatusOverlay.Update("Calling " + name, "Waiting for " + name + " to accept...");
				return;
			}
			
			// STEP 4: User appears offline — check for stored MAC address for WoL
			var macs = PeerMacStore.GetMacs(recipient.ID);
			if (macs != null && macs.Count > 0)
			{
				// Will wake them for the call
				WakeAndCall(recipient.ID, name, email);
				return;
			}
			
			// STEP 5: Nothing works — they appear offline
			if (_onlineCheckAttempt < 3)
			{
				// Retry status check in 10 seconds (user might come online soon)
				string statusMsg = _onlineCheckAttempt == 1
					? "Checking if " + name + " is online..."
					: "Still trying to reach " + name + "...";
				CallStatusOverlay.Update("Calling " + name, statusMsg);

				var retryTimer = new System.Windows.Threading.DispatcherTimer();
				retryTimer.Interval = TimeSpan.FromSeconds(10);
				// This is a one-shot timer: it stops itself, then re-subscribes and repeats the
				// lookup, which comes back into VideoCall_GetContactCompleted.
				retryTimer.Tick += (s, args) =>
				{
					retryTimer.Stop();
					App.ServiceClient.GetContactCompleted += VideoCall_GetContactCompleted;
					App.ServiceClient.GetContactAsync(email);
				};
				retryTimer.Start();
			}
			else
			{
				// Still not responding — offer email
				CallStatusOverlay.Hide();
				if (MessageWindow.ShowMessageWindow("send " + name + " an email with a call request?", name + " appears offline", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					VideoCall_SendEmail(name, email);
			}
		}

		/// <summary>
		/// Checks if a user's SignalR hub connection is active.
		/// Lightweight presence check with a 4-second timeout.
		/// </summary>
		private static async System.Threading.Tasks.Task<bool> CheckHubPresenceAsync(string userId)
		{
			if (string.IsNullOrEmpty(userId))
				return false;
			
			try
			{
				// The hub's address (the AIApiUrl setting, as for the SignalR connection). Presence
				// and email call requests share this base URL.
				var baseUrl = App.AIApiUrl.TrimEnd('/');
				
				// With the 4-second timeout, a slow hub delays ringing by at most about 4 s before
				// the code falls back to the LastLogon check.
				using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(4) })
				{
					var response = await client.GetAsync(baseUrl + "/presence/" + Uri.EscapeDataString(userId));
					if (!response.IsSuccessStatusCode)
						return false;
					
					var json = await response.Content.ReadAsStringAsync();
					using (var parsed = System.Text.Json.JsonDocument.Parse(json))
					{
						// Only a JSON literal true counts as online. A missing property, "true" as
						// a string, 1 or null all count as offline.
						return parsed.RootElement.TryGetProperty("online", out var onlineVal) && onlineVal.ValueKind == System.Text.Json.JsonValueKind.True;
					}
				}
			}
			catch (Exception ex)
			{
				App.LogEvent($"VideoCall: presence check failed for {userId}: {ex.Message}");
				// A network error, a timeout or malformed JSON all produce false here, so the
				// caller goes on to the LastLogon and wake checks.
				return false; // Assume offline on failure (safe: will fallback to other checks)
			}
		}

	private async void WakeAndCall(string userId, string name, string email)
	{
		// Only one wake can run at a time. Starting a new one cancels the previous token, which
		// makes the earlier WakeAndCall return through the cancellation catch.
		var cts = _wolCts;
		if (cts != null) cts.Cancel();
		_wolCts = new System.Threading.CancellationTokenSource();
		var ct = _wolCts.Token;

		CallStatusOverlay.Update("Waking " + name, "Sending wake signal...");
		App.LogEvent("WoL: attempting to wake " + name + " (" + userId + ") for call");

		var orchestrator = new PeerWakeOrchestrator();
		// The orchestrator polls presence through this delegate, using the same LastLogon rule of
		// 3 minutes or less as the ringing path.
		orchestrator.IsPeerOnlineAsync = async (uid) =>
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
			EventHandler<TelmeTo.ServiceReference.GetContactCompletedEventArgs> handler = null;
			handler = (s, e) =>
			{
				// The handler removes itself on first completion because the event is shared.
				// TrySetResult ignores any later completion.
				App.ServiceClient.GetContactCompleted -= handler;
				if (e.Error != null || e.Result == null || string.IsNullOrEmpty(e.Result.ID))
				{
					tcs.TrySetResult(false);
					return;
		}
		var lastLogon = e.Result.LastLogon.ToUniversalTime();
		var minutesSince = DateTime.UtcNow - lastLogon;
		bool online = minutesSince.TotalMinutes <= 3;
		tcs.TrySetResult(online);
	};
				// Subscribing and starting the lookup are marshalled to the UI thread so that the
				// shared service client's event is always wired from there, whichever thread the
				// orchestrator polls on.
				this.Dispatcher.Invoke(() =>
				{
					App.ServiceClient.GetContactCompleted += handler;
					App.ServiceClient.GetContactAsync(email);
				});
				// ConfigureAwait(false) lets the orchestrator continue without needing the UI
				// thread to be free.
				return await tcs.Task.ConfigureAwait(false);
			};

			// Progress<T> posts to the context it was created on, here the UI thread, so the
			// overlay update is safe.
			var progress = new Progress<WakeProgress>(p =>
			{
				// Integer division truncates. For example, an ElapsedMs of 12500 is shown as
				// "12s".
				int secs = p.ElapsedMs / 1000;
				CallStatusOverlay.Update("Waking " + name, p.Phase + " (" + secs + "s)");
			});

			WakeResult result;
			try
			{
				result = await orchestrator.EnsurePeerOnlineForCallAsync(userId, progress, ct);
			}
			catch (OperationCanceledException)
			{
				App.LogEvent("WoL: wake cancelled for " + name);
				CallStatusOverlay.Hide();
				return;
			}
			catch (Exception ex)
			{
				App.LogEvent("WoL: wake error for " + name + ": " + ex.Message);
				// An unexpected error is converted into a Failed result, so the user still gets
				// the email offer instead of a silent stop.
				result = WakeResult.From(WakeResultStatus.Failed, TimeSpan.Zero, ex.Message);
			}

			App.LogEvent($"WoL: result for {name} = {result.Status} ({result.Elapsed.TotalSeconds:F1}s)");

			// AlreadyOnline counts as success too, because the peer may have come online by itself
			// during the wake wait.
			if (result.Status == WakeResultStatus.Woke || result.Status == WakeResultStatus.AlreadyOnline)
			{
				CallStatusOverlay.Update("Calling " + name, "Waiting for " + name + " to accept...");
				_activeCallingPage = this;
				// This uses the user ID the wake was started for, not the shared _recipientUser
				// at the time the wake finishes.
				_activeCallRemoteUserID = userId;
				VideoCall_SendCallRequest();
			}
			else
			{
				CallStatusOverlay.Hide();
				if (MessageWindow.ShowMessageWindow("send " + name + " an email with a call request?", name + " appears offline", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					VideoCall_SendEmail(name, email);
			}

		}

		// ───── Send notification + create CallPage → navigate ─────
		private void VideoCall_SendCallRequest()
		{
			var contact = LobbyListItem.Contact;
			// Both the looked-up user and the contact are needed: one for routing the
			// notification, the other for logging the call in the chat.
			if (_recipientUser == null || contact == null) return;

			// --- Log outgoing call in chat immediately ---
			try
			{
				string chatRoomId = contact.ID;
				// The chat room ID falls back to the ID in the contacts book when the contact
				// record has none. If neither is found, the chat log entry is skipped, but the
				// call still proceeds.
				if (string.IsNullOrEmpty(chatRoomId))
					chatRoomId = App.ContactsBook.GetUserIDFromEmail(contact.EmailAddress);

				if (!string.IsNullOrEmpty(chatRoomId))
				{
					var contactName = contact.Name ?? contact.EmailAddress;
					var conv = ChatConversation.Load(chatRoomId, contactName);
					var callerText = "Calling " + contactName + "...";
					if (!string.IsNullOrEmpty(_callReason))
						callerText += " — " + _callReason;
					var chatMsg = new ChatMessage
					{
						SenderID = App.CurrentUserID,
						SenderName = App.CurrentUserName,
						Text = callerText,
						Type = ChatMessageType.VideoCall
					};
					conv.AddMessage(chatMsg);
					var msgVM = new ChatMessageViewModel(chatMsg);
					ChatViewModel.Messages.Add(msgVM);
					ScrollToBottom();
				}
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.VideoCall_SendCallRequest");
			}

			// --- Send call request via SignalR and push notification ---
			try
			{
				// Send notification — recipient's device will receive this
				var pn = new TelmeTo.ServiceReference.TelmeToPushNotification();
				pn.ID = Guid.NewGuid().ToString("N");
				pn.SenderInstallationID = App.InstallationID;
				pn.SenderUserID = App.CurrentUserID;
				pn.SenderEmail = App.CurrentUser.EmailAddress;
				pn.SenderName = App.CurrentUser.Name;
				pn.RecipientUserID = new[] { _recipientUser.ID };
				pn.NotificationType = TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum.Meeting;
				pn.Subject = "VideoCallRequest";
				var senderName = App.CurrentUser.Name ?? App.CurrentUserEmail;
				pn.Message = string.IsNullOrEmpty(_callReason) ? senderName + " is calling you" : senderName + " is calling you — " + _callReason;
				pn.SenderAvatar = App.CurrentUser.Avatar;
				pn.DateCreated = DateTime.UtcNow;
				pn.Status = TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum.Complete;
				// The call request goes over both SignalR and WCF push. The recipient must treat
				// repeats of this pn.ID as one call.
				SendCallViaSignalR(pn);
				App.ServiceClient.SendPushNotificationAsync(pn);
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.VideoCall_SendCallRequest.Notification");
			}

			// --- Now create the CallPage and navigate (deferred from StartVideoCall) ---
			WebRTC_StartCall();
			StartRingback();
			StartDeliveryTimeout();
			// Reset for each new call so that an email sent during a previous call does not
			// suppress this call's prompt.
			_emailCallRequestSent = false;
			StartEmailPromptTimer();
		}

		// ───── Caller side: create WebRTC offer and send via callback ─────
		private void WebRTC_StartCall()
		{
			App.LogEvent("[WebRTC] StartCall: creating CallPage (caller side)");
			var callPage = new CallLibrary.CallPage();
			_activeCallPage = callPage;
			// These three flags are per-call state and must be reset before InitiateCall, or a
			// previous call's answer or acceptance would leak into this one.
			_answerReceived = false;
			_pendingOfferSdp = null;
			_callAccepted = false;

			callPage.DiagnosticLog += (msg) => App.LogEvent("[WebRTC] " + msg);

			callPage.SignalReady += (signalType, sdp) =>
			{
				App.LogEvent($"[WebRTC] StartCall: SignalReady fired, type={signalType}, sdp length={sdp?.Length ?? 0}");
				// CallPage events may be raised off the UI thread, so all handling is posted to
				// the dispatcher.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (signalType == "offer" && _recipientUser != null)
					{
						// The offer can become ready before or after the recipient accepts. If
						// acceptance came first, it is sent immediately. Otherwise it is held in
						// _pendingOfferSdp, and HandleCallAccepted sends it.
						if (_callAccepted)
						{
							App.LogEvent("[WebRTC] StartCall: recipient already accepted, sending offer to " + _recipientUser.ID);
							WebRTC_SendSignal("WebRTCOffer", sdp, _recipientUser.ID);
						}
						else
						{
							App.LogEvent("[WebRTC] StartCall: offer ready, buffering until recipient accepts");
							// Only the most recent offer is kept. HandleCallAccepted,
							// CancelActiveCall and HandleNoAnswer clear it.
							_pendingOfferSdp = sdp;
						}
					}
					else
					{
						App.LogEvent("[WebRTC] StartCall: SignalReady ignored — signalType=" + signalType + ", recipientUser=" + (_recipientUser != null ? _recipientUser.ID : "null"));
					}
				}));
			};

			callPage.CallStateChanged += (state) =>
			{
				App.LogEvent("[WebRTC] StartCall: CallStateChanged=" + state);
				Dispatcher.BeginInvoke(new Action(() => WebRTC_OnCallStateChanged(state)));
			};

			callPage.NavigateRequested += (target) =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (target == "chat")
					{
						var contact = LobbyListItem?.Contact;
						if (contact != null)
						{
							App.MainAppWindow.RunCommand("lobby");
							App.LobbyPage?.SelectListItem(contact);
						}
					}
				}));
			};

			callPage.RecordingCompleted += (filePath) =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					WebRTC_OpenRecordingPackage(filePath, LobbyListItem?.Contact);
				}));
			};

			callPage.CropRegionRequested += () =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					var overlay = new ScreenRegionSelectorWindow();
					// The page reference is captured so the crop is applied to the page that asked
					// for it, even if _activeCallPage has changed since.
					var capturedPage = callPage;
					overlay.RegionSelected += (left, top, width, height) =>
					{
						Dispatcher.BeginInvoke(new Action(() =>
						{
							capturedPage.ApplyCrop(left, top, width, height);
						}));
					};
					overlay.Show();
				}));
			};

			callPage.CallAgainRequested += () =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					// Clean up old call window and page, then start a fresh call
					App.LogEvent("[WebRTC] CallAgainRequested: closing old call window and starting new call");
					if (_activeCallWindow != null)
					{
						_activeCallWindow.Close();
						_activeCallWindow = null;
					}
					// Cleared before StartVideoCall so the Call button and the duplicate-call
					// guards see no active call.
					_activeCallPage = null;
					StartVideoCall();
				}));
			};

			callPage.HangupInitiated += () =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					SendCallHangup();
				}));
			};

			// Pass remote user info to the call page
			string remoteName = "";
			if (LobbyListItem?.Contact != null)
			{
				remoteName = LobbyListItem.Contact.Name ?? LobbyListItem.Contact.EmailAddress ?? "";
				var remoteAvatarPath = Contact.GetAvatarFromContact(LobbyListItem.Contact);
				// An avatar path is converted to a file URI for the call page. An empty path is
				// passed as an empty string, not as an invalid URI.
				var remoteAvatarUri = !string.IsNullOrEmpty(remoteAvatarPath) ? new Uri(remoteAvatarPath).AbsoluteUri : "";
				callPage.SetRemoteUserInfo(remoteName, remoteAvatarUri);
			}
			// Pass local user info
			var localAvatarPath = App.GetRootContactsStoragePath() + "\\" + App.CurrentUserID + "\\Avatar.jpg";
			var localAvatarUri = System.IO.File.Exists(localAvatarPath) ? new System.Uri(localAvatarPath).AbsoluteUri : "";
			callPage.SetLocalUserInfo(App.CurrentUserName ?? App.CurrentUserEmail ?? "", localAvatarUri);

			callPage.Title = "Call with " + remoteName;
			_activeCallWindow = App.MainAppWindow.FrameNavigate(callPage, isOverlay: true);
			if (_activeCallWindow != null)
			{
				_activeCallWindow.StatusText = "Calling...";
				// The window can close through the user, a timer or CallAgain. State is only torn
				// down if this window's page is still the active one, so a newer call is never
				// reset by an old window closing.
				_activeCallWindow.Closed += (s, args) =>
				{
					// Only clear if this window is still the active one (not nulled by a prior explicit close)
					if (_activeCallPage == callPage)
					{
						App.LogEvent("[WebRTC] Call window closed, clearing active call state");
						_activeCallPage = null;
						_activeCallRemoteUserID = null;
						StopRingback();
						CallButtonStateChanged?.Invoke();
					}
					// Also clear the window reference so we don't leak it
					if (_activeCallWindow == (SlidingFrameWindow)s)
						_activeCallWindow = null;
				};
			}

			// Handlers are wired before InitiateCall so that an early SignalReady or state change
			// is not missed.
			callPage.InitiateCall();

			// Log the call in the active ChatRoomPage conversation
			WebRTC_LogCallInChat("Video call started");
		}

		private static void WebRTC_SendSignal(string subject, string sdp, string recipientUserID)
		{
			App.LogEvent($"[WebRTC] SendSignal: subject={subject}, sdp length={sdp?.Length ?? 0}, recipient={recipientUserID}");
			// An empty SDP is logged but still sent, so the two transports keep the same
			// behaviour.
			if (string.IsNullOrEmpty(sdp))
				App.LogEvent("[WebRTC] SendSignal: WARNING — SDP is empty! Signal will be useless.");
			
			// Send SDP directly via SignalR (instant — no storage round-trip needed)
			try
			{
				var hubClient = App.StatusPage?._notificationClient;
				if (hubClient != null && hubClient.IsConnected)
				{
					var callArgs = new CallNotificationArgs
					{
						NotificationId = Guid.NewGuid().ToString("N"),
						SenderUserID = App.CurrentUserID,
						SenderEmail = App.CurrentUser.EmailAddress,
						SenderName = App.CurrentUser.Name,
						SenderInstallationID = App.InstallationID,
						Subject = subject,
						Message = sdp,
						DateCreated = DateTime.UtcNow
					};
					// The SignalR send is fire-and-forget. The storage and push path below always
					// runs as well, even if this send succeeds.
					hubClient.SendCallNotificationAsync(recipientUserID, callArgs);
					App.LogEvent($"[WebRTC] SendSignal: {subject} sent directly via SignalR (sdp length={sdp?.Length ?? 0})");
				}
				else
				{
					App.LogEvent("[WebRTC] SendSignal: SignalR not connected, S3+WCF only");
				}
			}
			catch (Exception hubEx)
			{
				App.LogEvent("[WebRTC] SendSignal: SignalR direct send failed — " + hubEx.Message);
			}
			
			// Also store on S3 for recovery + send WCF push notification as fallback
			try
			{
				var signalId = Guid.NewGuid().ToString("N");
				App.LogEvent("[WebRTC] SendSignal: storing SDP on S3, signalId=" + signalId);

				// Store SDP on S3 for transport
				EventHandler<TelmeTo.ServiceReference.StoreWebRTCSignalCompletedEventArgs> storeHandler = null;
				storeHandler = (s, e) =>
				{
					// The handler removes itself from the shared event. The push is only sent
					// after the store succeeds, because the recipient needs the signal ID to be
					// retrievable.
					App.ServiceClient.StoreWebRTCSignalCompleted -= storeHandler;
					if (e.Error != null)
					{
						App.LogEvent("[WebRTC] SendSignal: StoreWebRTCSignal FAILED — " + e.Error.Message);
						return;
					}
					if (e.Result.Results != TelmeTo.ServiceReference.TelmeToDBResults.Success)
					{
						App.LogEvent($"[WebRTC] SendSignal: StoreWebRTCSignal returned {e.Result.Results} — {e.Result.Message}");
						return;
					}

					// Now send notification with only the small signalId
					App.LogEvent("[WebRTC] SendSignal: SDP stored on S3, sending WCF push with signalId=" + signalId);
					var pn = new TelmeTo.ServiceReference.TelmeToPushNotification();
					pn.ID = Guid.NewGuid().ToString("N");
					pn.SenderInstallationID = App.InstallationID;
					pn.SenderUserID = App.CurrentUserID;
					pn.SenderEmail = App.CurrentUser.EmailAddress;
					pn.SenderName = App.CurrentUser.Name;
					pn.RecipientUserID = new[] { recipientUserID };
					pn.NotificationType = TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum.Meeting;
					pn.Subject = subject;
					// Only the 32-character signal ID travels in the push. That is what makes the
					// length-over-100 test on the receiving side tell the two paths apart.
					pn.Message = signalId;
					pn.DateCreated = DateTime.UtcNow;
					pn.Status = TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum.Complete;
					App.LogEvent($"[WebRTC] SendSignal: sending WCF push notification ID={pn.ID}");
					App.ServiceClient.SendPushNotificationAsync(pn);
				};
				App.ServiceClient.StoreWebRTCSignalCompleted += storeHandler;
				App.ServiceClient.StoreWebRTCSignalAsync(App.Token, App.CurrentUserEmail, App.InstallationID, signalId, sdp);
			}
			catch (Exception ex)
			{
				App.LogEvent($"[WebRTC] SendSignal: FAILED — {ex.GetType().Name}: {ex.Message}");
				App.LogException(ex, "ChatRoomPage.WebRTC_SendSignal." + subject);
			}
		}

		private void WebRTC_OnCallStateChanged(string state)
		{
			App.LogEvent($"[WebRTC] OnCallStateChanged: {state}");
			switch (state)
		{
			case "connecting":
				CallStatusOverlay.Update("Video Call", "Connecting...");
				UpdateCallWindowStatus("Connecting...");
				CallButtonStateChanged?.Invoke();
				break;

			case "connected":
				App.LogEvent("[WebRTC] Call CONNECTED successfully");
				// Ringback stops only when the call connects. On "connecting", the ding keeps
				// going.
				StopRingback();
				CallStatusOverlay.Hide();
				UpdateCallWindowStatus("In Call");
				CallButtonStateChanged?.Invoke();
				break;

			case "ended":
				App.LogEvent("[WebRTC] Call ended");
				StopRingback();
				// EndCall is called before the field is cleared. The window stays open showing the
				// status and is closed 3 s later by the timer below.
				_activeCallPage?.EndCall();
				CallStatusOverlay.Hide();
				UpdateCallWindowStatus("Call Ended");
				_activeCallPage = null;
				_activeCallRemoteUserID = null;
				CallButtonStateChanged?.Invoke();
				WebRTC_LogCallInChat("Call ended");
				// This is a one-shot timer: 3 s on "Call Ended" here, 5 s on "Call Failed" below,
				// before the window is closed.
				var endTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
				endTimer.Tick += (et, ea) =>
				{
					endTimer.Stop();
					// Close the call window after showing "Call Ended"
					if (_activeCallWindow != null)
					{
						_activeCallWindow.Close();
						_activeCallWindow = null;
					}
				};
				endTimer.Start();
				break;

			case "failed":
				App.LogEvent("[WebRTC] Call FAILED — could not establish connection");
				StopRingback();
				_activeCallPage?.EndCall();
				CallStatusOverlay.ShowThenHide("Call Failed", "Could not establish connection.", 4);
				UpdateCallWindowStatus("Call Failed");
				_activeCallPage = null;
				_activeCallRemoteUserID = null;
				CallButtonStateChanged?.Invoke();
				var failTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
				failTimer.Tick += (ft, fa) =>
				{
					failTimer.Stop();
					// Close the call window after showing "Call Failed"
					if (_activeCallWindow != null)
					{
						_activeCallWindow.Close();
						_activeCallWindow = null;
					}
				};
				failTimer.Start();
				break;
		}
	}

		/// <summary>
		/// Thread-safe way to update the call window's status text.
		/// </summary>
		private static void UpdateCallWindowStatus(string status)
		{
			try
			{
				// This does nothing when no call window exists. Exceptions from setting the status
				// text are swallowed so that status updates never interrupt call teardown.
				if (_activeCallWindow != null)
					_activeCallWindow.StatusText = status;
			}
			catch { }
		}

		// ───── Ringback tone: ding every 3 seconds while waiting ─────
		private static void StartRingback()
		{
			// The previous timer is always stopped first, so two ringbacks never play over each
			// other.
			StopRingback();
			// The first ding is played immediately. After that, the timer plays one every 3 s.
			App.PlaySound("ding");
			_ringbackTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
			_ringbackTimer.Tick += (s, e) =>
			{
				App.PlaySound("ding");
			};
			_ringbackTimer.Start();
		}

		private static void StopRingback()
		{
			if (_ringbackTimer != null)
			{
				_ringbackTimer.Stop();
				_ringbackTimer = null;
			}
		}

		/// <summary>
		/// Log a call event as a chat message in the active ChatRoomPage conversation.
		/// </summary>
		private void WebRTC_LogCallInChat(string text)
		{
			var contact = LobbyListItem.Contact;
			try
			{
				string chatRoomId = contact.ID;
				if (string.IsNullOrEmpty(chatRoomId))
					chatRoomId = App.ContactsBook.GetUserIDFromEmail(contact.EmailAddress);

				if (!string.IsNullOrEmpty(chatRoomId))
				{
					var contactName = contact.Name ?? contact.EmailAddress;
					var conv = ChatConversation.Load(chatRoomId, contactName);
					var chatMsg = new ChatMessage
					{
						SenderID = App.CurrentUserID,
						SenderName = App.CurrentUserName,
						Text = text,
						Type = ChatMessageType.VideoCall
					};
					conv.AddMessage(chatMsg);
					var msgVM = new ChatMessageViewModel(chatMsg);
					ChatViewModel.Messages.Add(msgVM);
					// SortedMessages is raised by hand so that the bound list view re-sorts after
					// the Messages addition.
					ChatViewModel.OnPropertyChanged("SortedMessages");
					ScrollToBottom();
				}
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.WebRTC_LogCallInChat");
			}
		}

		/// <summary>
		/// Static version of WebRTC_LogCallInChat — logs "Call ended" to any conversation.
		/// Also adds the message to the tab's ChatViewModel when that tab is open.
		/// </summary>
		private static void WebRTC_LogCallEndedStatic(string contactID, string contactName, string text)
		{
			try
			{
				// Without a contact ID there is no conversation to load, so nothing is logged.
				if (string.IsNullOrEmpty(contactID))
					return;

				var conv = ChatConversation.Load(contactID, contactName ?? "");
				var chatMsg = new ChatMessage
				{
					SenderID = App.CurrentUserID,
					SenderName = App.CurrentUserName,
					Text = text,
					Type = ChatMessageType.VideoCall
				};
				conv.AddMessage(chatMsg);

				// If there's an active tab with loaded ViewModel, also add to live view
				try
				{
					// The message is saved to disk before the live view is checked. A failure
					// while updating an open tab is swallowed, so the saved entry is kept.
					var lobbyItem = App.LobbyPage?.LobbyList?.LookupLobbyListItem(contactID);
					if (lobbyItem != null)
					{
						// The false argument is passed so that an existing tab is only looked up,
						// not opened, just to show this message.
						var tab = App.LobbyPage.GetTabForChatRoom(lobbyItem, false);
						if (tab != null)
						{
							var crp = tab.Tag as ChatViewModel;
							if (crp != null)
							{
								var msgVM = new ChatMessageViewModel(chatMsg);
								crp.Messages.Add(msgVM);
								crp.OnPropertyChanged("SortedMessages");
								// Scroll the chat room page if available
								var crPage = crp.ChatRoomPage as ChatRoomPage;
								if (crPage != null)
									crPage.ScrollToBottom();
							}
						}
					}
				}
				catch { }
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.WebRTC_LogCallEndedStatic");
			}
		}

		/// <summary>
		/// Opens a new package in Edit mode with the recording pre-attached when the call ends.
		/// This lets the caller add notes and send the recording to the peer.
		/// </summary>
		private static void WebRTC_OpenRecordingPackage(string filePath, Contact sendToContact)
		{
			try
			{
				// Recording events with a missing or deleted file are ignored.
				if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
				{
					App.LogEvent("[WebRTC] OpenRecordingPackage: file not found — " + filePath);
					return;
				}

				var subject = "Call Recording with " + (sendToContact?.Name ?? sendToContact?.EmailAddress ?? "Unknown");

				App.LogEvent("[WebRTC] OpenRecordingPackage: opening package with recording " + filePath);

				// Open new package in Edit mode with sendTo pre-populated
				var composePage = App.MainAppWindow.NewPackage(
					categoryName: "Multimedia",
					subject: subject,
					sendToContact: sendToContact);

				if (composePage != null)
				{
					// Attach the recording immediately — it will be added as an ATTACH blob in the package
					composePage.AttachFile(filePath, "Call Recording");
				}
			}
			catch (Exception ex)
			{
				App.LogEvent("[WebRTC] OpenRecordingPackage: EXCEPTION — " + ex.GetType().Name + ": " + ex.Message);
				App.LogException(ex, "ChatRoomPage.WebRTC_OpenRecordingPackage");
			}
		}

		// ───── Email fallback: open mailto with call request ─────
		private void VideoCall_SendEmail(string recipientName, string recipientEmail)
		{
			try
			{
				var senderName = App.CurrentUser.Name ?? App.CurrentUserEmail;
				// Subject and body are escaped for the mailto URI. CRLF becomes %0D%0A, so the
				// body keeps its line breaks.
				var subject = Uri.EscapeDataString("Call Request from " + senderName);
				var body = Uri.EscapeDataString(senderName + " would like to have a video call with you.\r\n\r\nPlease open Mitaren to connect.");
				App.NavigateURL("mailto:" + recipientEmail + "?subject=" + subject + "&body=" + body, "");
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.VideoCall_SendEmail");
			}
		}

		// ───── Receiver: Accept call ─────
		public static void SendCallAcceptance(string callerUserID)
		{
			try
			{
				// Step 1: Send notification via callback FIRST (before heavy service calls)
			// The caller (sender) is waiting for this — prioritize it
			var pn = new TelmeTo.ServiceReference.TelmeToPushNotification();
			pn.ID = Guid.NewGuid().ToString("N");
			pn.SenderInstallationID = App.InstallationID;
			pn.SenderUserID = App.CurrentUserID;
			pn.SenderEmail = App.CurrentUser.EmailAddress;
			pn.SenderName = App.CurrentUser.Name;
			pn.RecipientUserID = new[] { callerUserID };
			pn.NotificationType = TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum.Meeting;
			pn.Subject = "CallAccepted";
			pn.DateCreated = DateTime.UtcNow;
			pn.Status = TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum.Complete;
			SendCallViaSignalR(pn);
			App.ServiceClient.SendPushNotificationAsync(pn);
			
			// Start retry timer: if no offer arrives within 5s, retry once
			var retryTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
			// Retry sequence: the first tick fires after 5 s and resends the acceptance. It then
			// widens the interval to 10 s, and the second tick (count 2) stops the timer. That
			// gives at most one resend, about 5 s after the first send.
			int retryCount = 0;
			retryTimer.Tick += (s, e) =>
			{
				retryCount++;
				// If a CallPage already exists, the offer has arrived, so a resend is not needed.
				if (retryCount >= 2 || _activeCallPage != null) // only retry once, and only if offer hasn't arrived
				{
					retryTimer.Stop();
					return;
				}
				App.LogEvent($"[WebRTC] SendCallAcceptance: retry #{retryCount} to {callerUserID}");
				// The same notification object, including its ID, is resent, so the resend carries
				// the same identity as the first send.
				try { SendCallViaSignalR(pn); App.ServiceClient.SendPushNotificationAsync(pn); }
				catch (Exception ex) { App.LogEvent("[WebRTC] SendCallAcceptance: retry failed — " + ex.Message); }
				retryTimer.Interval = TimeSpan.FromSeconds(10); // next tick stops the timer
			};
			retryTimer.Start();
				// The offer timeout is started in parallel with the retry timer. If no offer
				// creates a CallPage within 30 s, the user is told the call failed.
				StartOfferTimeout();
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.SendCallAcceptance");
			}
		}

		// ───── Caller receives acceptance → create pending offer on device ─────
		public static void HandleCallAccepted(string accepterName)
		{
			StopRingback();
			StopDeliveryTimeout();
			// With acceptance received, every timer that could end the call as unanswered is
			// stopped first.
			StopCallTimeout(); // Cancel no-answer timer — call is accepted
			StopEmailPromptTimer(); // Cancel email offer — they accepted
			var name = !string.IsNullOrEmpty(accepterName) ? accepterName : "User";
			CallStatusOverlay.Update("Call Connected", name + " accepted!");

			// This must be set before the flush below and before SignalReady runs, because the
			// offer-sending branch in WebRTC_StartCall reads it.
			_callAccepted = true;

			// Flush buffered offer if it's ready
			if (_pendingOfferSdp != null && _activeCallingPage?._recipientUser != null)
			{
				App.LogEvent("[WebRTC] HandleCallAccepted: flushing buffered offer to " + _activeCallingPage._recipientUser.ID);
				WebRTC_SendSignal("WebRTCOffer", _pendingOfferSdp, _activeCallingPage._recipientUser.ID);
				_pendingOfferSdp = null;
			}
			else
			{
				App.LogEvent("[WebRTC] HandleCallAccepted: offer not ready yet, will send when SignalReady fires");
			}

			// Clearing the calling page marks the outgoing call as past the ringing stage. The
			// timeout and email-prompt ticks check for null here, and HasActiveOutgoingCallTo
			// returns false from now on.
			_activeCallingPage = null;
		}

		// ───── Check if there's an active outgoing call to a specific user (session-level) ─────
		public static bool HasActiveOutgoingCallTo(string userID)
		{
			// Only calls still in the ringing stage count, because _activeCallingPage is cleared
			// on acceptance.
			return _activeCallingPage != null && _activeCallingPage._recipientUser != null
			       && _activeCallingPage._recipientUser.ID == userID;
		}

		// ───── Cancel an active outgoing call (called when navigating away) ─────
		public static void CancelActiveCall()
		{
			// The field is copied to a local so it can be cancelled even if a new wake replaces it
			// concurrently.
			var wolCts = _wolCts;
			if (wolCts != null)
			{
				wolCts.Cancel();
			}
			_wolCts = null;
			StopRingback();
			StopDeliveryTimeout();
			StopCallTimeout();
			StopOfferTimeout();
			_activeCallingPage = null;
			_pendingOfferSdp = null;
			_callAccepted = false;
			if (_activeCallPage != null)
			{
				_activeCallPage.EndCall();
				_activeCallPage = null;
			}
		}

		/// <summary>
		/// Update the local chat conversation to mark the call request as accepted,
		/// removing the Accept/Decline buttons and showing "Accepted call" text.
		/// </summary>
		public static void MarkCallAcceptedInChat(string senderUserID)
		{
			try
			{
				var tab = App.LobbyPage?.GetTabForChatRoom(App.LobbyPage.LobbyList?.LookupLobbyListItem(senderUserID));
				if (tab?.Tag is ChatViewModel vm)
				{
					foreach (ChatMessageViewModel msg in vm.Messages)
					{
						// Only call requests from this sender that are still open are changed, so
						// a request that was already accepted or declined keeps its text.
						if (msg.Type == ChatMessageType.CallRequest && msg.SenderID == senderUserID && !msg.ForceExpired)
						{
							// Mark as accepted: replace text and force expire to hide buttons
							msg.Text = "Accepted call from " + msg.SenderName;
							// Setting ForceExpired hides the Accept and Decline buttons through
							// the template's DataTrigger.
							msg.ForceExpired = true;
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Handle incoming WebRTC offer from the caller (receiver side).
		/// Called from notification dispatch when Subject = "WebRTCOffer".
		/// </summary>
		public static void HandleWebRTCOffer(string signalIdOrSdp, string senderUserID, string senderName = null)
		{
			App.LogEvent($"[WebRTC] HandleWebRTCOffer: from user={senderUserID}, data length={signalIdOrSdp?.Length ?? 0}, senderName={senderName}");
			// The offer timeout is stopped before the validity checks, so even an empty or
			// duplicate offer ends the wait.
			StopOfferTimeout(); // Cancel the offer-not-received timer
			// This is best effort. A failure to dismiss the screensaver must not block the
			// incoming call.
			try { App.ScreensaverManager?.Dismiss(); } catch { }
			
			if (string.IsNullOrEmpty(signalIdOrSdp))
			{
				App.LogEvent("[WebRTC] HandleWebRTCOffer: ERROR — received empty signalId/SDP!");
				return;
			}

			// Guard against duplicate offers (SignalR + S3 both fire for same call)
			if (_activeCallPage != null)
			{
				App.LogEvent("[WebRTC] HandleWebRTCOffer: SKIPPED — already handling an offer (duplicate notification)");
				return;
			}

			// Check if the data is a direct SDP (from SignalR) or a signalId (from S3)
			if (signalIdOrSdp.Length > 100)
			{
				// Direct SDP delivery via SignalR — no S3 fetch needed
				App.LogEvent($"[WebRTC] HandleWebRTCOffer: direct SDP via SignalR (no S3 fetch), sdp length={signalIdOrSdp.Length}");
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					ProcessOfferSdp(signalIdOrSdp, senderUserID, senderName);
				}));
				return;
			}

			// Legacy path: ID from S3 notification — fetch SDP from storage
			var signalId = signalIdOrSdp;
			App.LogEvent("[WebRTC] HandleWebRTCOffer: fetching SDP from S3, signalId=" + signalId);
			EventHandler<TelmeTo.ServiceReference.GetWebRTCSignalCompletedEventArgs> handler = null;
			handler = (s, e) =>
			{
				App.ServiceClient.GetWebRTCSignalCompleted -= handler;
				if (e.Error != null)
				{
					App.LogEvent("[WebRTC] HandleWebRTCOffer: GetWebRTCSignal FAILED — " + e.Error.Message);
					return;
				}
				if (e.Result.Results != TelmeTo.ServiceReference.TelmeToDBResults.Success)
				{
					App.LogEvent($"[WebRTC] HandleWebRTCOffer: GetWebRTCSignal returned {e.Result.Results} — {e.Result.Message}");
					return;
				}

				// SDP is stored in Results.Message
				string sdp = e.Result.Message;
				App.LogEvent($"[WebRTC] HandleWebRTCOffer: SDP retrieved from S3, sdp length={sdp?.Length ?? 0}");
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// The storage fetch can succeed and still return no SDP. That case is rejected
					// here, on the UI thread.
					if (string.IsNullOrEmpty(sdp))
					{
						App.LogEvent("[WebRTC] HandleWebRTCOffer: ERROR — retrieved empty SDP from S3!");
						return;
					}
					ProcessOfferSdp(sdp, senderUserID, senderName);
				}));
			};
			App.ServiceClient.GetWebRTCSignalCompleted += handler;
			App.ServiceClient.GetWebRTCSignalAsync(App.Token, App.CurrentUserEmail, App.InstallationID, signalId);
		}

		/// <summary>
		/// Process the actual SDP offer from the caller — creates answer and signals back.
		/// </summary>
		private static void ProcessOfferSdp(string sdp, string senderUserID, string senderName)
		{
			if (string.IsNullOrEmpty(sdp))
			{
				App.LogEvent("[WebRTC] ProcessOfferSdp: ERROR — empty SDP!");
				return;
			}

			// Also guard here in case called from multiple paths (JSON sync vs direct SDP)
			if (_activeCallPage != null)
			{
				App.LogEvent("[WebRTC] ProcessOfferSdp: SKIPPED — active call page already exists");
				return;
			}

			var callPage = new CallLibrary.CallPage();
			_activeCallPage = callPage;

			callPage.DiagnosticLog += (msg) => App.LogEvent("[WebRTC] " + msg);

			callPage.SignalReady += (signalType, answerSdp) =>
			{
				App.LogEvent($"[WebRTC] HandleWebRTCOffer: SignalReady fired, type={signalType}, sdp length={answerSdp?.Length ?? 0}");
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (signalType == "answer")
					{
						App.LogEvent("[WebRTC] HandleWebRTCOffer: sending answer to user " + senderUserID);
						WebRTC_SendSignal("WebRTCAnswer", answerSdp, senderUserID);
					}
					else
					{
						App.LogEvent("[WebRTC] HandleWebRTCOffer: ignoring signal type=" + signalType);
					}
				}));
			};

			callPage.CallStateChanged += (state) =>
			{
				App.LogEvent("[WebRTC] HandleWebRTCOffer: CallStateChanged=" + state);
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					switch (state)
					{
						case "connected":
							App.LogEvent("[WebRTC] Recipient side: call CONNECTED");
							CallStatusOverlay.Hide();
							UpdateCallWindowStatus("In Call");
							CallButtonStateChanged?.Invoke();
							break;

						case "ended":
							App.LogEvent("[WebRTC] Recipient side: call ended");
							CallStatusOverlay.Hide();
							UpdateCallWindowStatus("Call Ended");
							_activeCallPage = null;
							_activeCallRemoteUserID = null;
							CallButtonStateChanged?.Invoke();
							// The receiver has no ChatRoomPage instance here, so the static logger
							// is used to write to the caller's conversation.
							WebRTC_LogCallEndedStatic(senderUserID, senderName, "Call ended");
							// Auto-close after brief "Call Ended" display
							var endTimer2 = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
							endTimer2.Tick += (et2, ea2) =>
							{
								endTimer2.Stop();
								// Close the call window after showing "Call Ended"
								if (_activeCallWindow != null)
								{
									_activeCallWindow.Close();
									_activeCallWindow = null;
								}
							};
							endTimer2.Start();
							break;

						case "failed":
							App.LogEvent("[WebRTC] Recipient side: call FAILED");
							CallStatusOverlay.ShowThenHide("Could Not Connect", "The caller may no longer be available.", 4);
							UpdateCallWindowStatus("Could Not Connect");
							_activeCallPage = null;
							_activeCallRemoteUserID = null;
							CallButtonStateChanged?.Invoke();
							// Auto-close after brief "Could Not Connect" display
							var failTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
							failTimer.Tick += (ft, fa) =>
							{
								failTimer.Stop();
								// Close the call window after showing "Could Not Connect"
								if (_activeCallWindow != null)
								{
									_activeCallWindow.Close();
									_activeCallWindow = null;
								}
							};
							failTimer.Start();
							break;
					}
				}));
			};

			callPage.NavigateRequested += (target) =>
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (target == "chat")
					{
						var contact = App.LobbyPage?.LobbyList?.LookupLobbyListItem(senderUserID)?.Contact;
						if (contact != null)
						{
							App.MainAppWindow.RunCommand("lobby");
							App.LobbyPage?.SelectListItem(contact);
						}
					}
				}));
			};

			callPage.RecordingCompleted += (filePath) =>
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// Resolve contact for this call — peer sent it to us
					Contact contact = null;
					var lobbyItem = App.LobbyPage?.LobbyList?.LookupLobbyListItem(senderUserID);
					if (lobbyItem?.Contact != null)
						contact = lobbyItem.Contact;
					WebRTC_OpenRecordingPackage(filePath, contact);
				}));
			};

			callPage.CropRegionRequested += () =>
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					var overlay = new ScreenRegionSelectorWindow();
					var capturedPage = callPage;
					overlay.RegionSelected += (left, top, width, height) =>
					{
						System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
						{
							capturedPage.ApplyCrop(left, top, width, height);
						}));
					};
					overlay.Show();
				}));
			};

			callPage.CallAgainRequested += () =>
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// Clean up old call window and page, then start a fresh call
					App.LogEvent("[WebRTC] CallAgainRequested (receiver): closing old call window and calling back");
					if (_activeCallWindow != null)
					{
						_activeCallWindow.Close();
						_activeCallWindow = null;
					}
					_activeCallPage = null;
					// Call back the original caller
					var contact = App.LobbyPage?.LobbyList?.LookupLobbyListItem(senderUserID)?.Contact;
					if (contact != null)
					{
						App.LobbyPage?.SelectListItem(contact);
						App.LobbyPage?.CurrentChatRoomPage?.StartVideoCall();
					}
				}));
			};

			callPage.HangupInitiated += () =>
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					SendCallHangup();
				}));
			};

			// Pass remote user info (the caller we are receiving from)
			_activeCallRemoteUserID = senderUserID;

			// Pass remote user info — avatar from contacts book, name from notification
			var avatarPath = App.GetRootContactsStoragePath() + "\\" + senderUserID + "\\Avatar.jpg";
			// If the caller has no cached avatar, the bundled Avatar.png is used.
			if (!System.IO.File.Exists(avatarPath))
				avatarPath = App.GetImagePath("Avatar.png");
			var avatarUri = !string.IsNullOrEmpty(avatarPath) ? new System.Uri(avatarPath).AbsoluteUri : "";
			// Use the name from the notification (sender info is in notification header)
			string remoteName = senderName ?? senderUserID;
			callPage.SetRemoteUserInfo(remoteName, avatarUri);
			// Pass local user info
			var localAvatarPath = App.GetRootContactsStoragePath() + "\\" + App.CurrentUserID + "\\Avatar.jpg";
			var localAvatarUri = System.IO.File.Exists(localAvatarPath) ? new System.Uri(localAvatarPath).AbsoluteUri : "";
			callPage.SetLocalUserInfo(App.CurrentUserName ?? App.CurrentUserEmail ?? "", localAvatarUri);

			callPage.Title = "Call with " + remoteName;
			_activeCallWindow = App.MainAppWindow.FrameNavigate(callPage, isOverlay: true);
			if (_activeCallWindow != null)
			{
				_activeCallWindow.StatusText = "Connecting...";
				_activeCallWindow.Closed += (s2, args2) =>
				{
					// Only clear if this window is still the active one (not nulled by a prior explicit close)
					if (_activeCallPage == callPage)
					{
						App.LogEvent("[WebRTC] Call window closed (recipient), clearing active call state");
						_activeCallPage = null;
						_activeCallRemoteUserID = null;
						CallButtonStateChanged?.Invoke();
					}
					// Also clear the window reference so we don't leak it
					if (_activeCallWindow == (SlidingFrameWindow)s2)
						_activeCallWindow = null;
				};
			}

			// The offer is passed in last, after all handlers and the window are in place, so the
			// answer's SignalReady is always captured.
			callPage.ReceiveOffer(sdp);
			CallStatusOverlay.Hide(); // Will be re-shown on CallStateChanged("connected")
		}

		/// <summary>
		/// Handle incoming WebRTC answer from the recipient (caller side).
		/// Called from notification dispatch when Subject = "WebRTCAnswer".
		/// </summary>
		public static void HandleWebRTCAnswer(string signalIdOrSdp)
		{
			App.LogEvent($"[WebRTC] HandleWebRTCAnswer: data length={signalIdOrSdp?.Length ?? 0}, activeCallPage={(_activeCallPage != null ? "exists" : "NULL")}, answerReceived={_answerReceived}");
			
			// An answer is only meaningful on the caller side while its CallPage exists. Once the
			// call has ended or timed out, the answer is discarded.
			if (_activeCallPage == null)
			{
				App.LogEvent("[WebRTC] HandleWebRTCAnswer: ERROR — no active call page! Answer will be lost.");
				return;
			}
			
			// Each answer is delivered over two channels just like the offer, so only the first
			// one may reach ReceiveAnswer.
			if (_answerReceived)
			{
				App.LogEvent("[WebRTC] HandleWebRTCAnswer: SKIPPED — already received an answer (duplicate notification)");
				return;
			}
			
			// The flag is set before the SDP is fetched, so a duplicate answer that arrives while
			// the storage fetch is still pending is also rejected.
			_answerReceived = true;
			
			// Check if the data is a direct SDP (from SignalR) or a signalId (from S3)
			if (signalIdOrSdp.Length > 100)
			{
				App.LogEvent($"[WebRTC] HandleWebRTCAnswer: direct SDP via SignalR (no S3 fetch), sdp length={signalIdOrSdp.Length}");
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (_activeCallPage != null)
						_activeCallPage.ReceiveAnswer(signalIdOrSdp);
					else
						App.LogEvent("[WebRTC] HandleWebRTCAnswer: ERROR — active call page gone!");
				}));
				return;
			}
			
			// Legacy path: ID from S3 notification — fetch SDP from storage
			var signalId = signalIdOrSdp;
			App.LogEvent("[WebRTC] HandleWebRTCAnswer: fetching SDP from S3, signalId=" + signalId);
			EventHandler<TelmeTo.ServiceReference.GetWebRTCSignalCompletedEventArgs> handler = null;
			handler = (s, e) =>
			{
				App.ServiceClient.GetWebRTCSignalCompleted -= handler;
				if (e.Error != null)
				{
					App.LogEvent("[WebRTC] HandleWebRTCAnswer: GetWebRTCSignal FAILED — " + e.Error.Message);
					return;
				}
				if (e.Result.Results != TelmeTo.ServiceReference.TelmeToDBResults.Success)
				{
					App.LogEvent($"[WebRTC] HandleWebRTCAnswer: GetWebRTCSignal returned {e.Result.Results} — {e.Result.Message}");
					return;
				}

				// SDP is stored in Results.Message
				string sdp = e.Result.Message;
				App.LogEvent($"[WebRTC] HandleWebRTCAnswer: SDP retrieved from S3, sdp length={sdp?.Length ?? 0}");
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (_activeCallPage != null)
						_activeCallPage.ReceiveAnswer(sdp);
					else
						App.LogEvent("[WebRTC] HandleWebRTCAnswer: ERROR — active call page gone by the time SDP arrived!");
				}));
			};
			App.ServiceClient.GetWebRTCSignalCompleted += handler;
			App.ServiceClient.GetWebRTCSignalAsync(App.Token, App.CurrentUserEmail, App.InstallationID, signalId);
		}

		// ───── Call timeout (auto-cancel if no answer within 30 seconds) ─────
		private static void StartCallTimeout()
		{
			// Each start replaces any earlier no-answer timer instead of adding a second one.
			StopCallTimeout();
			_callTimeoutTimer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(30) // 30-second no-answer timeout
			};
			_callTimeoutTimer.Tick += (s, e) =>
			{
				StopCallTimeout();
				// Only timeout if call was not accepted (no WebRTC session)
				if (!_callAccepted && _activeCallingPage != null)
				{
					App.LogEvent("[WebRTC] Call timeout — no answer after 30 seconds");
					HandleNoAnswer();
				}
			};
			_callTimeoutTimer.Start();
		}

		private static void StopCallTimeout()
		{
			if (_callTimeoutTimer != null)
			{
				_callTimeoutTimer.Stop();
_callTimeoutTimer = null;
			}
		}

		// ───── Delivery timeout: fires if call was never received/accepted ─────
		private static void StartDeliveryTimeout()
		{
			// Delivery and no-answer timeouts are not meant to run together. The 30 s no-answer
			// timer starts only after HandleCallReceived confirms the device got the call.
			StopCallTimeout(); // cancel the no-answer timer
			StopDeliveryTimeout();
			_deliveryTimeoutTimer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(90) // 90-second delivery timeout
			};
			_deliveryTimeoutTimer.Tick += (s, e) =>
			{
				StopDeliveryTimeout();
				if (!_callAccepted && _activeCallingPage != null)
				{
					App.LogEvent("[WebRTC] Delivery timeout — call not received after 90 seconds");
					HandleNoAnswer();
				}
			};
			_deliveryTimeoutTimer.Start();
		}

		private static void StopDeliveryTimeout()
		{
			if (_deliveryTimeoutTimer != null)
			{
				_deliveryTimeoutTimer.Stop();
				_deliveryTimeoutTimer = null;
			}
		}

		// ───── Receiver: offer timeout — caller must send offer within 30 seconds ─────
		private static void StartOfferTimeout()
		{
			StopOfferTimeout();
			_offerTimeoutTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
			_offerTimeoutTimer.Tick += (s, e) =>
			{
				StopOfferTimeout();
				// Reaching here with a call page means the offer did arrive, so no failure is
				// shown.
				if (_activeCallPage == null)
				{
					App.LogEvent("[WebRTC] Offer timeout — caller did not send WebRTC offer within 30 seconds");
					App.PlaySound("drop");
					CallStatusOverlay.ShowThenHide("Call Failed", "Could not connect to caller.", 4);
				}
			};
			_offerTimeoutTimer.Start();
			App.LogEvent("[WebRTC] StartOfferTimeout: will timeout in 30 seconds if no offer arrives");
		}

		private static void StopOfferTimeout()
		{
			if (_offerTimeoutTimer != null)
			{
				_offerTimeoutTimer.Stop();
_offerTimeoutTimer = null;
			}
		}

		// ───── Email prompt: offer to email call request after 10s of ringing ─────
		private static void StartEmailPromptTimer()
		{
			StopEmailPromptTimer();
			_emailPromptTimer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(10)
			};
			_emailPromptTimer.Tick += (s, e) =>
			{
				StopEmailPromptTimer();
				// The prompt is shown only if the call is still ringing unanswered and no email
				// has been sent for this call.
				if (!_callAccepted && _activeCallingPage != null && !_emailCallRequestSent)
				{
					ShowEmailCallRequestPrompt();
				}
			};
			_emailPromptTimer.Start();
		}

		private static void StopEmailPromptTimer()
		{
			if (_emailPromptTimer != null)
			{
				_emailPromptTimer.Stop();
_emailPromptTimer = null;
			}
		}

		private static void ShowEmailCallRequestPrompt()
		{
			if (_activeCallingPage == null)
				return;

			var contact = _activeCallingPage.LobbyListItem?.Contact;
			string recipientEmail = contact?.EmailAddress ?? "";
			string recipientName = contact?.Name ?? recipientEmail;

			if (string.IsNullOrEmpty(recipientEmail))
			{
				App.LogEvent("[WebRTC] ShowEmailCallRequestPrompt: no recipient email, skipping");
				return;
			}

			App.LogEvent("[WebRTC] ShowEmailCallRequestPrompt: prompting to email " + recipientEmail);

			CallStatusOverlay.Update(
				"No Response",
				recipientName + " may be away.\nSend an email call request?",
				"Send Email",
				() => SendEmailCallRequest(recipientEmail, recipientName));
		}

		private static async void SendEmailCallRequest(string recipientEmail, string recipientName)
		{
			// The flag guards against repeated clicks on "Send Email" while the request is in
			// flight.
			if (_emailCallRequestSent)
				return;

			_emailCallRequestSent = true;

			App.LogEvent("[WebRTC] SendEmailCallRequest: sending to " + recipientEmail);
			CallStatusOverlay.Update("Sending Email", "Sending call request email...");

			try
			{
				var baseUrl = App.AIApiUrl.TrimEnd('/');

				var senderName = App.CurrentUser?.Name ?? App.CurrentUserEmail;
				// If the call has already been accepted or cancelled, the recipient ID is sent
				// empty.
				var recipientUserID = _activeCallingPage?._recipientUser?.ID ?? "";

				var payload = System.Text.Json.JsonSerializer.Serialize(new
				{
					senderUserID = App.CurrentUserID,
					senderEmail = App.CurrentUserEmail,
					senderName = senderName,
					senderAvatar = App.CurrentUser?.Avatar ?? "",
					installationID = App.InstallationID,
					recipientUserID = recipientUserID,
					recipientEmail = recipientEmail,
					recipientName = recipientName
				});

				using (var httpClient = new System.Net.Http.HttpClient())
				{
					var content = new System.Net.Http.StringContent(payload, System.Text.Encoding.UTF8, "application/json");
					var response = await httpClient.PostAsync(baseUrl + "/call-request", content);

					if (response.IsSuccessStatusCode)
					{
						App.LogEvent("[WebRTC] SendEmailCallRequest: email sent successfully");
						CallStatusOverlay.Update("Email Sent", "Call request sent to " + recipientName + ".\nWaiting for them to connect...");
						// Keep the overlay open — the person may still accept
						StopDeliveryTimeout();
						// Restart delivery timeout with a longer window for email-respondents
						_deliveryTimeoutTimer = new System.Windows.Threading.DispatcherTimer
						{
							Interval = TimeSpan.FromMinutes(30) // much longer — they'll see email
						};
						_deliveryTimeoutTimer.Tick += (s2, e2) =>
						{
							StopDeliveryTimeout();
							if (!_callAccepted && _activeCallingPage != null)
							{
								App.LogEvent("[WebRTC] Email call request timeout — no response after 30 minutes");
								HandleNoAnswer();
							}
						};
						_deliveryTimeoutTimer.Start();
					}
					else
					{
						var error = await response.Content.ReadAsStringAsync();
						App.LogEvent("[WebRTC] SendEmailCallRequest: API returned " + response.StatusCode + " — " + error);
						CallStatusOverlay.Update("Email Failed", "Could not send email. Still waiting for call...");
						// After a failure the flag is cleared so the user can press "Send Email"
						// again.
						_emailCallRequestSent = false; // allow retry
					}
				}
			}
			catch (Exception ex)
			{
				App.LogEvent("[WebRTC] SendEmailCallRequest: EXCEPTION — " + ex.Message);
				App.LogException(ex, "ChatRoomPage.SendEmailCallRequest");
				CallStatusOverlay.Update("Email Failed", "Could not send email. Still waiting for call...");
				_emailCallRequestSent = false;
			}
		}

		/// <summary>
		/// Called from notification dispatch when "CallReceived" arrives.
		/// Tells the CALLER that the recipient's device received the call request.
		/// Stops the delivery timeout and cancels the email offer timer.
		/// </summary>
		public static void HandleCallReceived(string receiverName)
		{
			App.LogEvent("[WebRTC] HandleCallReceived: " + receiverName + " received our call");
			StopDeliveryTimeout();
			StopEmailPromptTimer();

			// The delivery confirmation can arrive after acceptance. In that case no new no-answer
			// timer is started.
			if (!_callAccepted && _activeCallingPage != null)
			{
				var name = !string.IsNullOrEmpty(receiverName) ? receiverName : "User";
				CallStatusOverlay.Update("Ringing " + name, "Waiting for answer...");
				// Example: delivery is confirmed 8 s into ringing. The 90 s delivery timer stops,
				// and the call now times out at about 38 s unless it is accepted.
				StartCallTimeout(); // 30s once device confirms receipt
			}
		}

		// ───── Common handler for no answer / timeout ─────
		private static void HandleNoAnswer()
		{
			StopRingback();
			// This stops every timer, whichever one led here, so none of them can fire
			// HandleNoAnswer a second time.
			StopDeliveryTimeout(); StopCallTimeout(); StopOfferTimeout(); // Cancel delivery + no-answer + offer timers
			StopEmailPromptTimer(); // Cancel pending email offer — no point, call failed
			_activeCallingPage = null;
			_pendingOfferSdp = null;
			_callAccepted = false;
			if (_activeCallPage != null)
			{
				_activeCallPage.EndCall();
				_activeCallPage = null;
			}
			_activeCallRemoteUserID = null;
			
			App.PlaySound("drop"); // failure tone
			CallStatusOverlay.ShowThenHide("No Answer", "The call was not answered.", 4);
			UpdateCallWindowStatus("No Answer");
			CallButtonStateChanged?.Invoke();
		}

		// ───── Caller receives decline ─────
		public static void HandleCallDeclined(string declinerName)
		{
			App.LogEvent("[WebRTC] HandleCallDeclined: " + declinerName + " did not answer");
			// A decline is handled the same way as a timeout, so the caller just sees "No Answer".
			HandleNoAnswer();
		}

		// ───── Send hangup notification to remote user ─────
		private static void SendCallHangup()
		{
			// Without a known remote user there is nobody to notify. The ID is cleared after
			// sending, so a second hangup sends nothing.
			if (string.IsNullOrEmpty(_activeCallRemoteUserID))
				return;	
		try
		{
			App.LogEvent("[WebRTC] SendCallHangup: notifying remote user " + _activeCallRemoteUserID);
			var pn = new TelmeTo.ServiceReference.TelmeToPushNotification();
			pn.ID = Guid.NewGuid().ToString("N");
			pn.SenderInstallationID = App.InstallationID;
			pn.SenderUserID = App.CurrentUserID;
			pn.SenderEmail = App.CurrentUser.EmailAddress;
			pn.SenderName = App.CurrentUser.Name;
			pn.RecipientUserID = new[] { _activeCallRemoteUserID };
			pn.NotificationType = TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum.Meeting;
			pn.Subject = "CallHangup";
			pn.DateCreated = DateTime.UtcNow;
			pn.Status = TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum.Complete;
			SendCallViaSignalR(pn);
			App.ServiceClient.SendPushNotificationAsync(pn);
			App.PlaySound("drop"); // falling tone — call over
			_activeCallRemoteUserID = null;
		}
		catch (Exception ex)
		{
			App.LogException(ex, "ChatRoomPage.SendCallHangup");
		}
	}
	
	// ───── Recipient receives hangup from caller ─────
	public static void HandleCallHangup(string senderName)
	{
		App.LogEvent("[WebRTC] HandleCallHangup: remote party (" + senderName + ") hung up");
		StopRingback();
		StopOfferTimeout();
		// Both roles share this handler. It also stops ringback and the offer wait in case the
		// hangup arrives before the call connected.
		if (_activeCallPage != null)
		{
			_activeCallPage.EndCall();
			_activeCallPage = null;
		}
		_activeCallRemoteUserID = null;
		
		App.PlaySound("drop"); // falling tone — call over
		CallStatusOverlay.Hide();
		UpdateCallWindowStatus("Call Ended");
		CallButtonStateChanged?.Invoke();
		var hangupTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
		hangupTimer.Tick += (ht, ha) =>
		{
			hangupTimer.Stop();
			// Close the call window after showing "Call Ended"
			if (_activeCallWindow != null)
			{
				_activeCallWindow.Close();
				_activeCallWindow = null;
			}
		};
		hangupTimer.Start();
	}

		private void txtMessage_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Return sends immediately. The TextBox is single-line, so Enter never inserts a
			// newline.
			if (e.Key == System.Windows.Input.Key.Return)
				Send_Click(sender, e);
		}

		private void txtMessage_LostFocus(object sender, RoutedEventArgs e)
		{
			if (txtMessage.Text.Length == 0)
				txtPlaceHolder.Visibility = System.Windows.Visibility.Visible;
		}

		private void txtMessage_GotFocus(object sender, RoutedEventArgs e)
		{
			txtPlaceHolder.Visibility = System.Windows.Visibility.Collapsed;
		}

		private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
		{
			// The placeholder follows the text on every change, including text set by code such as
			// the voice popup, not only on focus changes.
			if (txtMessage.Text.Length > 0)
				txtPlaceHolder.Visibility = System.Windows.Visibility.Collapsed;
			else
				txtPlaceHolder.Visibility = System.Windows.Visibility.Visible;

			UpdateSendButtonState();
		}

		/// <summary>
		/// Handle click on a MITAREN link in a chat message.
		/// Opens the referenced package.
		/// </summary>
		private void VeamLink_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			var vm = btn?.DataContext as ChatMessageViewModel;
			if (vm == null || string.IsNullOrEmpty(vm.ReferenceID))
				return;

			try
			{
				App.PlayPackage(vm.ReferenceID);
			}
			catch (Exception ex)
			{
				App.LogException(ex, "ChatRoomPage.VeamLink_Click");
			}
		}

		/// <summary>
		/// Handle Accept button on a call-request chat message.
		/// Sends an acceptance notification back to the caller.
		/// </summary>
		private void AcceptCall_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			var vm = btn?.DataContext as ChatMessageViewModel;
			if (vm == null || string.IsNullOrEmpty(vm.SenderID))
			return;

		SendCallAcceptance(vm.SenderID);
		CallStatusOverlay.Show("Joining Call", "Connecting...");

		// The text and ForceExpired are set after sending so the buttons disappear and the request
		// cannot be accepted twice.
		vm.Text = "Accepted call from " + vm.SenderName;
		vm.ForceExpired = true;
	}

	/// <summary>
	/// Handle Decline button on a call-request chat message.
	/// Sends a decline notification back to the caller.
	/// </summary>
		private void DeclineCall_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			var vm = btn?.DataContext as ChatMessageViewModel;
			if (vm != null && !string.IsNullOrEmpty(vm.SenderID))
			{
				try
				{
					var pn = new TelmeTo.ServiceReference.TelmeToPushNotification();
					pn.ID = Guid.NewGuid().ToString("N");
					pn.SenderInstallationID = App.InstallationID;
					pn.SenderUserID = App.CurrentUserID;
					pn.SenderEmail = App.CurrentUser.EmailAddress;
					pn.SenderName = App.CurrentUser.Name;
					pn.RecipientUserID = new[] { vm.SenderID };
					pn.NotificationType = TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum.Meeting;
					pn.Subject = "CallDeclined";
					pn.DateCreated = DateTime.UtcNow;
					pn.Status = TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum.Complete;
					SendCallViaSignalR(pn);
					App.ServiceClient.SendPushNotificationAsync(pn);
				}
				catch (Exception ex)
				{
					App.LogException(ex, "ChatRoomPage.DeclineCall_Click");
				}
			}

			// The message is marked as expired even if sending the decline failed, so the buttons
			// are not offered again.
			if (vm != null)
			{
				vm.Text = "Call not answered";
				vm.ForceExpired = true;
			}
		}

		public ChatRoomPage(LobbyListItem lobbyListItem)
		{
			InitializeComponent();
			txtMessage.IsEnabled = true;
			LobbyListItem = lobbyListItem;

			// Without a contact (a channel entry, for example) there is nobody to message, so the
			// input panel is hidden.
			if (LobbyListItem.Contact == null)
			{
				SendMessagePanel.Visibility = System.Windows.Visibility.Collapsed;
			}

			// Self-chat — disable call button and hide compose for self
			if (LobbyListItem.ID == App.CurrentUserID)
			{
				btnCallToolbar.IsEnabled = false;
				btnCallToolbar.Opacity = 0.35;
				SendMessagePanel.Visibility = System.Windows.Visibility.Collapsed;
			}

			// Lightweight ViewModel: load cached conversation without network calls
			ChatViewModel = new ChatViewModel(this, lobbyListItem);
			ChatViewModel.SendingStatusChanged += new ChatViewModel.SendingStatusChangedDelegate(ChatViewModel_SendingStatusChanged);
			ChatViewModel.MessageAdded += new ChatViewModel.MessageAddedDelegate(ChatViewModel_MessageAdded);
			DataContext = ChatViewModel;

			// Set full avatar image
			if (LobbyListItem != null && LobbyListItem.AvatarImage != null)
			{
				FullAvatarImage.Source = LobbyListItem.AvatarImage;
				// Show fallback chat bubble icon if avatar is just the placeholder
				var avatarUri = (LobbyListItem.AvatarImage as System.Windows.Media.Imaging.BitmapImage)?.UriSource?.ToString() ?? "";
				// The default avatar is detected by its file name, case-insensitively. When it is
				// in use, the chat icon is shown over it.
				if (avatarUri.EndsWith("avatar.png", StringComparison.OrdinalIgnoreCase))
					ChatIconFallback.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				ChatIconFallback.Visibility = System.Windows.Visibility.Visible;
			}

			// Wire template selector
			ChatMessageList.ItemTemplateSelector = new ChatBubbleTemplateSelector();

			// Apply theme translucency
			ApplyThemeToChat();

			// Load cached conversation immediately (local disk only — no network)
			ChatViewModel.LoadConversation();

			// Show initial empty-state if no cached messages
			UpdateEmptyListVisibility();

			// Smooth scroll to bottom after cached messages are loaded
			ScrollToBottom();

			// Subscribe to call button state changes
			CallButtonStateChanged += UpdateCallButtonState;

			// CallButtonStateChanged is static. Unsubscribing on Unload stops the event from
			// holding this page alive and from updating a page that is no longer shown.
			Unloaded += (s, ev) =>
			{
				CallButtonStateChanged -= UpdateCallButtonState;
			};

			// Pages that were hidden miss nothing when shown again, because the call button state
			// is refreshed whenever the page becomes visible.
			IsVisibleChanged += (s, ev) =>
			{
				if ((bool)ev.NewValue) UpdateCallButtonState();
			};

			// Apply initial call button state
			UpdateCallButtonState();
		}

		public void ApplyThemeToChat()
		{
			bool isDark = App.Current.Resources.Contains("IsDarkTheme") && (bool)App.Current.Resources["IsDarkTheme"];
			// Theme-aware whitener behind message list
			Whitener.Background = isDark
				? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xDD, 0x10, 0x10, 0x10)) // Dark scrim
				: new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xCC, 0xF0, 0xF2, 0xF5)); // Light whitener
		}

		private void ChatViewModel_MessageAdded(ChatMessageViewModel message)
		{
			// Only the first 30 characters are logged. Math.Min avoids an out-of-range error on
			// shorter or null text.
			App.LogEvent($"ChatRoomPage.MessageAdded: text='{message?.Text?.Substring(0, Math.Min(message?.Text?.Length ?? 0, 30))}' ListView.Items={ChatMessageList.Items.Count} IsVisible={this.IsVisible}");
			UpdateEmptyListVisibility();
			ScrollToBottom();
		}

		private void UpdateEmptyListVisibility()
		{
			txtEmptyList.Visibility = ChatViewModel.Messages.Count == 0
				? System.Windows.Visibility.Visible
				: System.Windows.Visibility.Collapsed;
		}

		public void ScrollToBottom()
		{
			if (ChatMessageList.Items.Count > 0)
			{
				// The last item is scrolled to through the view's current position, so this
				// follows the sort order of SortedMessages, not the insertion order.
				ChatMessageList.Items.MoveCurrentToLast();
				ChatMessageList.ScrollIntoView(ChatMessageList.Items.CurrentItem);
			}
		}

		public void ScrollToBottomOfList()
		{
			ScrollToBottom();
		}

		public void ScrollToItem(string strID)
		{
			foreach (ChatMessageViewModel item in ChatMessageList.Items)
			{
				if (item.ID == strID)
				{
					ChatMessageList.SelectedItem = item;
					ChatMessageList.ScrollIntoView(item);
					return;
				}
			}
		}

		private void ChatMessageList_Loaded(object sender, RoutedEventArgs e)
		{
			ScrollToBottom();
		}

		private void Send_Click(object sender, RoutedEventArgs e)
		{
			// An empty message only beeps. Whitespace-only text passes this check even though the
			// Send button stays disabled for it.
			if (string.IsNullOrEmpty(txtMessage.Text))
			{
				App.Beep();
				return;
			}

			var messageText = txtMessage.Text;
			// The box is cleared before sending so that the Return-key path cannot send the same
			// text twice.
			txtMessage.Text = string.Empty;
			ChatViewModel.SendMessage(messageText);
		}

		private void ChatViewModel_SendingStatusChanged(bool bSending)
		{
			bool bError = !string.IsNullOrEmpty(ChatViewModel.Error);
			if (bSending)
			{
				EnableSending(false, false);
			}
			else
			{
				EnableSending(true, bError);
			}
		}

		public void EnableSending(bool bEnable = true, bool bError = false)
		{
			txtMessage.IsEnabled = bEnable;
		}

		private void Mic_Click(object sender, RoutedEventArgs e)
		{
			var popup = new SpeechLibrary.VoiceCommandPopup();
		// The voice window is owned by this page's window and centred on it. Closing it always
		// disposes the popup, whether the user submitted or cancelled.
		var voiceWindow = new Window
		{
			Content = popup,
			Width = 500,
			Height = 80,
			WindowStyle = WindowStyle.None,
			AllowsTransparency = true,
			Background = System.Windows.Media.Brushes.Transparent,
			Topmost = true,
			ShowInTaskbar = false,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			ResizeMode = ResizeMode.NoResize,
			Owner = Window.GetWindow(this)
		};

		popup.Submitted += (text) =>
		{
			txtMessage.Text = text;
			txtPlaceHolder.Visibility = System.Windows.Visibility.Collapsed;
			voiceWindow.Close();
		};

		popup.Cancelled += () => { voiceWindow.Close(); };

		voiceWindow.Closed += (s, ev) => { popup.Dispose(); };
		voiceWindow.Show();
		popup.StartListening();
		}

		// Send button emphasis: scale up when text is present and enabled
		private void UpdateSendButtonState()
		{
			bool hasText = !string.IsNullOrWhiteSpace(txtMessage.Text);
			bool wasEnabled = btnSend.IsEnabled;
			btnSend.IsEnabled = hasText;

			// The button animates only on the transition from disabled to enabled, not on every
			// keystroke.
			if (hasText && !wasEnabled)
			{
				// Just became enabled — animate it in
				AnimateSendButtonIn();
			}
		}

		private void AnimateSendButtonIn()
		{
			var scaleAnim = new System.Windows.Media.Animation.DoubleAnimation
			{
				From = 0.5,
				To = 1.0,
				Duration = new Duration(TimeSpan.FromMilliseconds(250)),
				EasingFunction = new System.Windows.Media.Animation.ElasticEase
				{
					EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut,
					Oscillations = 1,
					Springiness = 5
				}
			};
			SendButtonScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, scaleAnim);
			SendButtonScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, scaleAnim);
		}

		private void Attach_Click(object sender, RoutedEventArgs e)
		{
			App.ShowOSKWindow(ref txtMessage);

			// When SendOnAccept is on, text entered with the on-screen keyboard is sent right
			// away.
			if (App.GetUserSettingBool("SendOnAccept", false) && !string.IsNullOrEmpty(txtMessage.Text))
			{
				Send_Click(sender, e);
			}
		}

		private void CloseAttachmentPanel_Click(object sender, RoutedEventArgs e)
		{
			AttachmentsPanel.Visibility = Visibility.Collapsed;
		}

		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			// Reload conversation
			ChatViewModel.LoadConversation();
			UpdateEmptyListVisibility();
			ScrollToBottom();
		}

		// ─── Call button color / animation state ───
		private System.Windows.Media.Animation.Storyboard _callPulseStoryboard;

		public void StartCallButtonAnimation()
		{
			// Calling this again while the pulse runs does nothing, so there is only ever one
			// storyboard.
			if (_callPulseStoryboard != null) return;

			// Create a pulsing glow animation for the call button
			_callPulseStoryboard = new System.Windows.Media.Animation.Storyboard();
			_callPulseStoryboard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

			var colorAnim = new System.Windows.Media.Animation.ColorAnimation
			{
				From = System.Windows.Media.Color.FromRgb(0x1B, 0xC4, 0x5D), // solid green
				To = System.Windows.Media.Color.FromRgb(0x7E, 0xFF, 0x5A), // light green
				Duration = TimeSpan.FromMilliseconds(500),
				AutoReverse = true,
				EasingFunction = new System.Windows.Media.Animation.SineEase()
			};
			System.Windows.Media.Animation.Storyboard.SetTarget(colorAnim, btnCallToolbar);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(colorAnim,
				new System.Windows.PropertyPath("(Button.Background).(SolidColorBrush.Color)"));

			// Scale pulse for emphasis
			var scaleAnim = new System.Windows.Media.Animation.DoubleAnimation
			{
				From = 1.0,
				To = 1.2,
				Duration = TimeSpan.FromMilliseconds(500),
				AutoReverse = true,
				EasingFunction = new System.Windows.Media.Animation.SineEase()
			};
			System.Windows.Media.Animation.Storyboard.SetTarget(scaleAnim, btnCallToolbar);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(scaleAnim,
				new System.Windows.PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

			var scaleAnimY = new System.Windows.Media.Animation.DoubleAnimation
			{
				From = 1.0,
				To = 1.2,
				Duration = TimeSpan.FromMilliseconds(500),
				AutoReverse = true,
				EasingFunction = new System.Windows.Media.Animation.SineEase()
			};
			System.Windows.Media.Animation.Storyboard.SetTarget(scaleAnimY, btnCallToolbar);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(scaleAnimY,
				new System.Windows.PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));

			_callPulseStoryboard.Children.Add(colorAnim);
			_callPulseStoryboard.Children.Add(scaleAnim);
			_callPulseStoryboard.Children.Add(scaleAnimY);

			// Set green background and tooltip before starting
			btnCallToolbar.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1B, 0xC4, 0x5D));
			btnCallToolbar.ToolTip = "Return to Call";

			_callPulseStoryboard.Begin();
		}

		public void StopCallButtonAnimation()
		{
			if (_callPulseStoryboard != null)
			{
				_callPulseStoryboard.Stop();
				_callPulseStoryboard = null;
			}
			// Reset to default accent color
			btnCallToolbar.Background = Application.Current.Resources["Accent"] as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x18, 0x34, 0x66));
			btnCallToolbar.ToolTip = "Call";
			// Reset scale transform
			btnCallScale.ScaleX = 1.0;
			btnCallScale.ScaleY = 1.0;
		}

		public void UpdateCallButtonState()
		{
			// The button state comes from the shared static call page, so every open chat page
			// shows the same call state.
			if (_activeCallPage != null)
			{
				StartCallButtonAnimation();
			}
			else
			{
				StopCallButtonAnimation();
			}
		}

		public void ToolbarButton_Click(object sender, RoutedEventArgs e)
		{
			string tag = (sender as Button).Tag.ToString();
			switch (tag)
			{
				case "compose":
					// An entry can have a contact, a channel, or both. Each one opens its own
					// compose page.
					if (LobbyListItem.Contact != null)
						Compose(LobbyListItem.Contact);
					if (LobbyListItem.Channel != null)
						Compose(LobbyListItem.Channel);
					break;
			case "call":
				{
					// If there's an active call in progress, navigate back to it instead of starting a new one
					if (_activeCallPage != null)
					{
						App.MainAppWindow.FrameNavigate(_activeCallPage, isOverlay: true);
					}
					else
					{
						if (LobbyListItem.Contact != null)
						{
							{
						var _callName = LobbyListItem.Contact.Name ?? LobbyListItem.Contact.EmailAddress ?? "";
						var _avatarPath = Contact.GetAvatarFromContact(LobbyListItem.Contact);
						var reasonResult = CallReasonDialog.Prompt(App.MainAppWindow, _callName, _avatarPath);
						// Item1 means the dialog was confirmed. The reason in Item2 is kept in the
						// static field and added to the chat log and the notification text.
						if (reasonResult.Item1)
						{
							_callReason = reasonResult.Item2;
							StartVideoCall();
						}
					}
						}
					}
					break;
				}
				case "refresh":
					RefreshButton_Click(sender, e);
					break;
				default:
					App.MainAppWindow.OpenContactPage(LobbyListItem.Contact, tag);
					break;
			}
		}

		static void Compose(TelmeTo.SSChannel channel)
		{
			var composePage = App.MainAppWindow.NewPackage("Multimedia");
			composePage.AddUserChannelPublishTo(channel);
		}

		static void Compose(Contact contact)
		{
			contact.LastContact = DateTime.Now;
			ComposePackagePage composePage = App.MainAppWindow.NewPackage("Multimedia");
			// Move to top so it appears first in sendto list
			contact.ReverseLastSelection();
			composePage.AddEmailRecipient(contact, false);
		}
	}
}
