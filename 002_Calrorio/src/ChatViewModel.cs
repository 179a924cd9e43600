using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Data;
using System.Text.Json;
using System.Threading.Tasks;
using Calrorio.WakeOnLan;

namespace Calrorio
{
    public class ChatViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used for its Dispatcher to marshal collection changes to the UI thread.
        /// </summary>
        public ChatRoomPage ChatRoomPage;

        /// <summary>
        /// Collection of lobby list items
        /// </summary>
        public ObservableCollection<LobbyListItem> LobbyListItems { get; set; }
        public Contact Contact;
        public TelmeTo.SSChannel Channel;

        /// <summary>
        /// The contact or channel ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The conversation for this chat
        /// </summary>
        private ChatConversation _conversation;
        
        /// <summary>
        /// Collection of ChatMessage objects for the UI binding
        /// </summary>
        private ObservableCollection<ChatMessageViewModel> _messages;
        public ObservableCollection<ChatMessageViewModel> Messages
        {
            get => _messages;
            set
            {
                _messages = value;
                // A new collection needs a new view, so the cached sorted view is dropped and
                // rebuilt on the next SortedMessages read.
                _sortedMessages = null;
                OnPropertyChanged("Messages");
                OnPropertyChanged("SortedMessages");
            }
        }

        private ICollectionView _sortedMessages;
        public ICollectionView SortedMessages
        {
            get
            {
                if (_sortedMessages == null)
                {
                    // Sort on Timestamp so messages keep chronological order regardless of arrival order.
                    _sortedMessages = CollectionViewSource.GetDefaultView(_messages);
                    // The sort uses the local-time Timestamp of the wrapper, so synthetic entries
                    // inserted out of order still appear in time order.
                    _sortedMessages.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Ascending));
                }
                return _sortedMessages;
            }
        }

        /// <summary>
        /// The IDs of the list items in the lobby
        /// </summary>
        public List<string> LobbyListIDs
        {
            get 
            { 
                List<string> value = new List<string>();
                foreach (LobbyListItem li in LobbyListItems) value.Add(li.ID);
                return value;
            }
        }
       
        /// <summary>
        /// Gets a human-readable string showing how long ago the last message was received
        /// </summary>
        public string LastNotificationAgo
        {
            get
            {
                DateTime lastNotif = LastNotification;
                // Both checks test the same value, because default(DateTime) equals
                // DateTime.MinValue; an empty chat shows no label.
                if (lastNotif == DateTime.MinValue || lastNotif == default(DateTime)) return "";

                // Determine label prefix from the last message type
                string prefix = "Last message";
                if (_messages != null && _messages.Count > 0)
                {
                    // Uses the last item added, not the newest by time, so the prefix can come
                    // from a different message than the time shown.
                    var lastMsg = _messages[_messages.Count - 1];
                    if (lastMsg.Type == ChatMessageType.VideoCall ||
                        lastMsg.Type == ChatMessageType.System)
                    {
                        string txt = lastMsg.Text?.ToLowerInvariant() ?? "";
                        // Any video call or system text containing "call" in any casing switches
                        // the label, for example "Last call 2:30 PM".
                        if (txt.Contains("call")) prefix = "Last call";
                    }
                }

                // Format the time portion
                if (lastNotif.Date == DateTime.Today)
                    return $"{prefix} {lastNotif:h:mm tt}";
                if (lastNotif.Date == DateTime.Today.AddDays(-1))
                    return $"{prefix} yesterday {lastNotif:h:mm tt}";
                return $"{prefix} {lastNotif:MMM d, h:mm tt}";
            }
        }
        
        /// <summary>
        /// Gets the timestamp of the last message sent or received in this chat
        /// </summary>
        public DateTime LastNotification
        {
            get
            {
                // A full scan instead of the last item, because synthetic entries and received
                // messages can arrive out of time order.
                if (_messages != null && _messages.Count > 0)
                {
                    // Find the most recent message timestamp
                    var lastMessageTime = DateTime.MinValue;
                    foreach (var message in _messages)
                    {
                        if (message.Timestamp > lastMessageTime)
                        {
                            lastMessageTime = message.Timestamp;
                        }
                    }
                    return lastMessageTime;
                }
                
                return default(DateTime);
            }
        }

        public Visibility ContactPanelVisibility { get; set; }
        public Visibility ChannelPanelVisibility { get; set; }
        public Visibility UserChannelPanelVisibility { get; set; }

        public Visibility SendingVisibility => Sending ? Visibility.Visible : Visibility.Collapsed;

        public bool Sending
        {
            get => _sending;
            set
            {
                _sending = value;
                OnPropertyChanged("Sending");
                OnPropertyChanged("SendingVisibility");
                
                // The status text and the SendingStatusChanged event follow every set, even when
                // the value is unchanged.
                if (value)
                {
                    SendingStatus = "sending";
                }
                else
                {
                    SendingStatus = string.Empty;
                }
                SendingStatusChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Error message for this chat. Empty string when there is none.
        /// </summary>
        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        private string _error = string.Empty;

        public string SendingStatus
        {
            get => _sendingStatus;
            set
            {
                _sendingStatus = value;
                OnPropertyChanged("SendingStatus");
            }
        }

        public string ChatDirectory => App.GetChatStoragePath(ID);

        // Delegates
        public delegate void MessageAddedDelegate(ChatMessageViewModel message);
        public delegate void SendingStatusChangedDelegate(bool bSending);

        // Events
        public event SendingStatusChangedDelegate SendingStatusChanged;
        public event MessageAddedDelegate MessageAdded;
        
        /// <summary>
        /// Initializes a new instance of the ChatViewModel class
        /// </summary>
        public ChatViewModel(ChatRoomPage page, LobbyListItem lobbyListItem)
        {
            ChatRoomPage = page;
            
            // Initialize collections
            LobbyListItems = new ObservableCollection<LobbyListItem>();
            // The collection exists before LoadConversation fills it, so bindings made earlier see
            // an empty list instead of null.
            _messages = new ObservableCollection<ChatMessageViewModel>();
            
            // Add the lobby list item if provided
            if (lobbyListItem != null)
            {
                AddLobbyListItem(lobbyListItem);
            }
            
            // Set the ID from the lobby list item
            ID = lobbyListItem.ID;
            // The conversation is loaded later via LoadConversation()
        }

        public void AddLobbyListItem(LobbyListItem lobbyListItem)
        {
            LobbyListItems.Add(lobbyListItem);

            // All panels are reset to visible and then collapsed from this item's data; the last
            // item added decides what is shown.
            ContactPanelVisibility = Visibility.Visible;
            ChannelPanelVisibility = Visibility.Visible;
            UserChannelPanelVisibility = Visibility.Visible;

            Contact = lobbyListItem.Contact;
            if (Contact == null) ContactPanelVisibility = Visibility.Collapsed;

            Channel = lobbyListItem.Channel;
            if (Channel == null) ChannelPanelVisibility = Visibility.Collapsed;
            else if (Channel.OwnerID != App.CurrentUserID) UserChannelPanelVisibility = Visibility.Collapsed;

            OnPropertyChanged("UserChannelPanelVisibility");
            OnPropertyChanged("ChannelPanelVisibility");
            OnPropertyChanged("ContactPanelVisibility");
        }

        /// <summary>
        /// Load the conversation from storage
        /// </summary>
        public void LoadConversation()
        {
            // A contact name wins over a channel name; an empty string keeps any name already
            // stored in the file.
            string contactName = Contact?.Name ?? Channel?.Name ?? string.Empty;
            _conversation = ChatConversation.Load(ID, contactName);
            
            // Cleared first, so calling this twice does not duplicate messages.
            _messages.Clear();
            foreach (var message in _conversation.Messages)
            {
                _messages.Add(new ChatMessageViewModel(message));
            }

            // Merge synthetic VeamLink messages for any Veams already stored with this contact
            LoadVeamsForContact();

            // Mark live expired cards after conversation is fully loaded
            ExpireOldCallRequests();

            // Update UI
            OnPropertyChanged("SortedMessages");
            // Raised after the synthetic entries and expiry pass, so the labels reflect the merged
            // list.
            OnPropertyChanged("LastNotification");
            OnPropertyChanged("LastNotificationAgo");
        }

        /// <summary>
        /// Search already-loaded Veam page lists for packages exchanged with this contact
        /// and insert synthetic VeamLink timeline entries for any not already in the conversation.
        /// </summary>
        private void LoadVeamsForContact()
        {
            try
            {
                var allPackages = new List<TelmeTo.SSPackageListItem>();

                // Packages received from and sent to this contact
                if (Contact != null)
                {
                    // Null-conditional access, because the folder pages may not be created yet;
                    // then there is nothing to merge.
                    var inPkgs = App.FoldersPage?.InFolderPage?.GetPackagesFromUser(ID);
                    if (inPkgs != null) allPackages.AddRange(inPkgs);

                    var outPkgs = App.FoldersPage?.OutFolderPage?.GetPackagesToUser(ID);
                    if (outPkgs != null) allPackages.AddRange(outPkgs);
                }

                // Channel messages: package lives in the channel's own PackageList
                if (Channel?.PackageList != null)
                {
                    // The argument 0 is passed as is to GetAllItems.
                    var chanPkgs = Channel.PackageList.GetAllItems(0);
                    if (chanPkgs != null) allPackages.AddRange(chanPkgs);
                }

                // Collect already-stored VeamLink ReferenceIDs to avoid duplicates
                var existingRefs = new HashSet<string>(
                    System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(_messages, m => m.Type == ChatMessageType.VeamLink && !string.IsNullOrEmpty(m.ReferenceID)),
                        m => m.ReferenceID));

                foreach (var pkg in allPackages)
                {
                    // Packages without an ID are skipped. The set also grows inside the loop, so
                    // the same package listed in both the in and out folders is added once.
                    if (string.IsNullOrEmpty(pkg.ID) || existingRefs.Contains(pkg.ID)) continue;

                    // Prefer ThumbnailUri, fall back to ThumbnailURL
                    string thumbUri = null;
                    // A throwing getter is ignored so that one bad package does not stop the
                    // others.
                    try { thumbUri = pkg.ThumbnailUri; } catch { }
                    if (string.IsNullOrEmpty(thumbUri)) thumbUri = pkg.ThumbnailURL;

                    // These entries are only added to the UI list, never to _conversation, so they
                    // are rebuilt from the package lists on every load and are not saved.
                    var synthMsg = new ChatMessage
                    {
                        ID          = "veam-" + pkg.ID,
                        SenderID    = pkg.OwnerID,
                        SenderName  = pkg.OwnerName,
                        Text        = string.IsNullOrEmpty(pkg.Tag)
                                        ? pkg.Subject
                                        : $"{pkg.Subject} — {pkg.Tag}",
                        Timestamp   = pkg.DateCreated.ToUniversalTime(),
                        Type        = ChatMessageType.VeamLink,
                        ReferenceID   = pkg.ID,
                        ReferenceType = thumbUri,
                        IsRead        = true,
                    };

                    // Any exception abandons the remaining packages, but messages already added
                    // stay.
                    existingRefs.Add(pkg.ID);
                    _messages.Add(new ChatMessageViewModel(synthMsg));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Marks all but the most recent CallRequest message as expired.</summary>
        public void ExpireOldCallRequests()
        {
            // Two passes: the newest request must be known before any older one is forced to
            // expire. On equal timestamps the first one found is kept.
            ChatMessageViewModel latestCallRequest = null;
            foreach (var m in _messages)
            {
                if (m.Type == ChatMessageType.CallRequest)
                {
                    if (latestCallRequest == null || m.Timestamp > latestCallRequest.Timestamp)
                        latestCallRequest = m;
                }
            }
            foreach (var m in _messages)
            {
                // Only ever sets the flag, never clears it, so the newest request still expires
                // after two minutes on its own.
                if (m.Type == ChatMessageType.CallRequest && !ReferenceEquals(m, latestCallRequest))
                    m.ForceExpired = true;
            }
        }

        /// <summary>
        /// Send a text message in the chat
        /// </summary>
        public void SendMessage(string text)
        {
            // Blank or whitespace-only input sends nothing and stores nothing.
            if (string.IsNullOrWhiteSpace(text)) return;

            // Create and store the message immediately
            var message = new ChatMessage
            {
                SenderID = App.CurrentUserID,
                SenderName = App.CurrentUser?.Name ?? "Me",
                Text = text,
                // Timestamp is stored in UTC and converted to local time for display.
                Timestamp = DateTime.UtcNow,
                Type = ChatMessageType.Text,
                IsRead = true
            };

            // Add to conversation and save immediately
            _conversation.AddMessage(message);
            
            // Create view model and add to UI collection
            var messageViewModel = new ChatMessageViewModel(message);
            
            // Update UI on the main thread
            Action uiAction = () =>
            {
                _messages.Add(messageViewModel);
                OnPropertyChanged("SortedMessages");
                OnPropertyChanged("LastNotification");
                OnPropertyChanged("LastNotificationAgo");
                
                // Trigger MessageAdded event to refresh UI
                MessageAdded?.Invoke(messageViewModel);
            };
            
            // Synchronous Invoke, so the bubble is in the list before the push and the wake start.
            // Calling this from the UI thread runs the action inline.
            ChatRoomPage.Dispatcher.Invoke(DispatcherPriority.Normal, uiAction);

            // Send to recipient - this happens in background
            PushNotificationManager.SendChatMessage(this, text);

            // Fire-and-forget: wake recipients that have stored MAC addresses.
            TryWakePeersForChat();
        }

        /// <summary>
        /// Fire-and-forget wake of this chat's peers that have stored MAC addresses.
        /// Errors are logged and never reach the caller.
        /// </summary>
        private async void TryWakePeersForChat()
        {
            try
            {
                // The property builds a new list each time, so this check never fails; the loop
                // reads LobbyListItems again.
                if (LobbyListIDs == null) return;
                foreach (string receiverID in LobbyListIDs)
                {
                    // The current user's own ID is skipped, so only other members are woken.
                    if (string.IsNullOrEmpty(receiverID) || receiverID == App.CurrentUserID) continue;

                    var macs = PeerMacStore.GetMacs(receiverID);
                    // Peers without stored MAC addresses cannot be woken, so no orchestrator is
                    // created for them.
                    if (macs == null || macs.Count == 0) continue;

                    App.LogEvent($"WoL: fire-and-forget wake for chat recipient {receiverID}");
                    // The returned task is not awaited; faults inside it do not reach the catch
                    // below.
                    new PeerWakeOrchestrator
                    {
                        IsPeerOnlineAsync = uid => IsPeerOnlineViaServiceAsync(uid)
                    }.EnsurePeerOnlineForChatAsync(receiverID);
                }
            }
            catch (Exception ex)
            {
                App.LogEvent($"WoL: TryWakePeersForChat error: {ex.Message}");
            }
        }

        /// <summary>
        /// Asks the service for the contact and treats a logon within the last
        /// three minutes as online. Returns false when the contact has no e-mail address
        /// or the lookup fails.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> IsPeerOnlineViaServiceAsync(string remotePeerID)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

            // Always uses this chat's Contact, whatever remotePeerID is passed, so in channel
            // chats every peer resolves to false.
            string contactEmail = Contact?.EmailAddress;
            if (string.IsNullOrEmpty(contactEmail))
            {
                tcs.TrySetResult(false);
                return await tcs.Task.ConfigureAwait(false);
            }

            System.EventHandler<TelmeTo.ServiceReference.GetContactCompletedEventArgs> handler = null;
            handler = (s, e) =>
            {
                // Unsubscribes on the first completion, whichever call it belongs to, so
                // overlapping lookups can consume each other's results.
                App.ServiceClient.GetContactCompleted -= handler;
                if ((e as System.ComponentModel.AsyncCompletedEventArgs)?.Error != null || e.Result == null)
                {
                    tcs.TrySetResult(false);
                    return;
                }
                // Online means a logon within the last three minutes, for example 2.5 minutes ago
                // gives true and 3.1 minutes gives false.
                var elapsed = DateTime.UtcNow - e.Result.LastLogon.ToUniversalTime();
                tcs.TrySetResult(elapsed.TotalMinutes <= 3);
            };

            // The service call is started on the UI thread.
            ChatRoomPage.Dispatcher.Invoke(() =>
            {
                App.ServiceClient.GetContactCompleted += handler;
                App.ServiceClient.GetContactAsync(contactEmail);
            });

            return await tcs.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Receive a message from another user or the system
        /// </summary>
        public void ReceiveMessage(ChatMessage message)
        {
            // Skip messages already in this conversation so a redelivery can't add them twice.
            foreach (var existing in _messages)
            {
                // Matching uses ID only; two messages with a null ID also count as duplicates.
                if (existing.ID == message.ID)
                {
                    App.LogEvent($"ChatViewModel.ReceiveMessage: duplicate {message.ID} — skipped");
                    return;
                }
            }

            // Add to conversation and save immediately
            _conversation.AddMessage(message);

            var messageViewModel = new ChatMessageViewModel(message);
            App.LogEvent($"ChatViewModel.ReceiveMessage: adding message from {message.SenderName} ({_messages.Count + 1} total)");

            Action uiAction = () =>
            {
                _messages.Add(messageViewModel);
                // Refresh re-sorts the view, because a message can arrive with an older timestamp
                // than those already shown.
                _sortedMessages?.Refresh();   // force the view to re-sort
                OnPropertyChanged("SortedMessages");
                OnPropertyChanged("LastNotification");
                OnPropertyChanged("LastNotificationAgo");
                App.LogEvent($"ChatViewModel.ReceiveMessage: UI action ran — _messages={_messages.Count}, sortedView={_sortedMessages?.Cast<object>().Count()}, subscribers={(MessageAdded != null ? "yes" : "no")}");
                MessageAdded?.Invoke(messageViewModel);
            };

            // The add runs on the UI thread because ObservableCollection changes must happen on
            // the dispatcher thread that owns the view.
            ChatRoomPage.Dispatcher.Invoke(DispatcherPriority.Normal, uiAction);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _sending;
        private string _sendingStatus;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
