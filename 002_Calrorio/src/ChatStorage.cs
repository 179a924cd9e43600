using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Threading.Tasks;

namespace Calrorio
{
    /// <summary>
    /// Handles storing and retrieving chat conversations with JSON serialization
    /// </summary>
    public class ChatConversation
    {
        /// <summary>
        /// One lock shared by every conversation, so loads and saves for different contacts also
        /// wait on each other; this keeps a background save from racing a load of the same file.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// PropertyNamingPolicy null keeps the C# property names as written, matching the
        /// JsonPropertyName attributes below; indented output makes the files larger but readable.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = null
        };
        
        /// <summary>
        /// The contact ID
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ContactID")]
        public string ContactID { get; set; }
        
        /// <summary>
        /// The contact name
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ContactName")]
        public string ContactName { get; set; }
        
        /// <summary>
        /// The list of messages in this conversation
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Messages")]
        public List<ChatMessage> Messages { get; set; } = new List<ChatMessage>();

        /// <summary>
        /// Get the file path for this conversation
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        private string FilePath => App.GetChatStoragePath(ContactID) + ContactID + ".json";

        /// <summary>
        /// Set when the stored file existed but could not be read, so Save does not replace it
        /// until the stored messages have been read back in.
        /// </summary>
        private bool _loadFailed;

        /// <summary>
        /// Load a conversation from storage
        /// </summary>
        public static ChatConversation Load(string contactID, string contactName = null)
        {
            // Built the same way as FilePath, so Load and Save agree on the file name; the storage
            // path is expected to end with a separator because the ID is appended directly.
            string path = App.GetChatStoragePath(contactID) + contactID + ".json";
            
            // The Exists check and the read happen under the lock, so a Save cannot delete or
            // replace the file between them.
            lock (_fileLock)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        string json = File.ReadAllText(path);
                        // Deserialize can return null, for example when the file holds the JSON
                        // literal null; that case falls through to a fresh, empty conversation.
                        var conversation = JsonSerializer.Deserialize<ChatConversation>(json, _jsonOptions);
                        
                        if (conversation != null)
                        {
                            // The caller's ID always wins over the stored one, so a file renamed
                            // or copied under another contact still loads as that contact.
                            conversation.ContactID = contactID;
                            // A stored name is kept unless the caller passes a non-empty one, so a
                            // missing name at load time never blanks it out.
                            if (!string.IsNullOrEmpty(contactName))
                            {
                                conversation.ContactName = contactName;
                            }
                            return conversation;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A corrupt or unreadable file is logged, so the chat opens empty instead
                        // of failing. A corrupt file is treated as missing and the next Save
                        // overwrites it; a file that cannot be read now (for example held open by
                        // another process) is kept by Save until it can be read and merged.
                        App.LogException(ex, "ChatConversation.Load");
                        if (ex is IOException || ex is UnauthorizedAccessException)
                            return new ChatConversation { ContactID = contactID, ContactName = contactName ?? string.Empty, _loadFailed = true };
                    }
                }
            }
            
            // Return a new conversation if file doesn't exist or couldn't be loaded
            return new ChatConversation { ContactID = contactID, ContactName = contactName ?? string.Empty };
        }
        
        /// <summary>
        /// Save the conversation to storage
        /// </summary>
        public void Save()
        {
            // Save runs on thread-pool threads from AddMessage; the lock keeps two saves from
            // writing the same temp file at once.
            lock (_fileLock)
            {
                try
                {
                    if (_loadFailed)
                    {
                        var stored = Load(ContactID, ContactName);
                        if (stored._loadFailed) return;
                        Messages.InsertRange(0, stored.Messages);
                        _loadFailed = false;
                    }

                    // The directory must exist before the temp file is written, or WriteAllText
                    // throws for a first-time contact.
                    App.CreateDirectoryIfItDoesntExist(App.GetChatStoragePath(ContactID));

                    // Write to a temp file first, then replace the conversation file with it.
                    string tempPath = FilePath + ".tmp";
                    // Serializing inside the lock also means another thread must not modify
                    // Messages while this runs, or the enumeration throws and the save is only
                    // logged.
                    string json = JsonSerializer.Serialize(this, _jsonOptions);
                    File.WriteAllText(tempPath, json);

                    // File.Move on .NET Framework fails if the target exists, so the old file is
                    // deleted first. A crash between the delete and the move leaves only the .tmp
                    // file, which Load does not read.
                    if (File.Exists(FilePath))
                        File.Delete(FilePath);
                    File.Move(tempPath, FilePath);
                }
                catch (Exception ex)
                {
                    // Failures are only logged; the in-memory messages stay as they are and are
                    // written again on the next successful save.
                    App.LogException(ex, "ChatConversation.Save");
                }
            }
        }
        
        /// <summary>
        /// Add a message to the conversation and save
        /// </summary>
        public void AddMessage(ChatMessage message)
        {
            // The list is changed on the caller's thread before the background save starts, so the
            // save includes this message.
            Messages.Add(message);
            // Save asynchronously to avoid blocking the UI thread
            Task.Run(() => Save());
        }
    }
    
    /// <summary>
    /// Wrapper class for ChatMessage that implements INotifyPropertyChanged for UI binding
    /// </summary>
    public class ChatMessageViewModel : INotifyPropertyChanged
    {
        private readonly ChatMessage _message;
        private bool _forceExpired;

        /// <summary>
        /// The wrapper holds the stored message itself, so setters such as Text and IsRead change
        /// the same object the conversation saves.
        /// </summary>
        public ChatMessageViewModel(ChatMessage message)
        {
            _message = message;
        }
        
        /// <summary>
        /// Gets the message ID
        /// </summary>
        public string ID => _message.ID;
        
        /// <summary>
        /// Gets the message text
        /// </summary>
        public string Text
        {
            get => _message.Text;
            set
            {
                _message.Text = value;
                OnPropertyChanged("Text");
            }
        }
        
        /// <summary>
        /// Gets the sender's name
        /// </summary>
        public string SenderName => _message.SenderName;
        
        /// <summary>
        /// Gets the message timestamp
        /// </summary>
        public DateTime Timestamp => _message.Timestamp.ToLocalTime();
        
        /// <summary>
        /// Gets the message type
        /// </summary>
        public ChatMessageType Type => _message.Type;

        /// <summary>
        /// Gets the reference ID for special messages
        /// </summary>
        public string ReferenceID => _message.ReferenceID;

        /// <summary>
        /// Gets the reference type for special messages
        /// </summary>
        public string ReferenceType => _message.ReferenceType;

        /// <summary>
        /// Gets the sender's ID
        /// </summary>
        public string SenderID => _message.SenderID;

        /// <summary>
        /// Gets the formatted time string for display (e.g. "2:30 PM")
        /// </summary>
        public string FormattedTime => Timestamp.ToString("h:mm tt");

        /// <summary>
        /// Gets the formatted date-and-time string for display (shows date only for messages older than today)
        /// </summary>
        public string FormattedDate
        {
            get
            {
                // Compared against the local date because Timestamp is already converted to local
                // time. Today gives "2:30 PM", yesterday "Yesterday 2:30 PM", this year "Mar 5
                // 2:30 PM", otherwise "Mar 5, 2024 2:30 PM".
                if (Timestamp.Date == DateTime.Today) return FormattedTime;
                if (Timestamp.Date == DateTime.Today.AddDays(-1)) return "Yesterday " + FormattedTime;
                if (Timestamp.Year == DateTime.Today.Year) return Timestamp.ToString("MMM d") + " " + FormattedTime;
                return Timestamp.ToString("MMM d, yyyy") + " " + FormattedTime;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this message was sent by the current user
        /// </summary>
        public bool IsSentByMe => _message.SenderID == App.CurrentUserID;

        /// <summary>
        /// Gets the bubble alignment based on who sent the message
        /// </summary>
        public System.Windows.HorizontalAlignment BubbleAlignment => 
            IsSentByMe ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;

        /// <summary>
        /// Returns false when the resource is missing; the cast throws if the resource exists but
        /// is not a bool.
        /// </summary>
        private static bool IsDarkTheme =>
            System.Windows.Application.Current.Resources.Contains("IsDarkTheme") &&
            (bool)System.Windows.Application.Current.Resources["IsDarkTheme"];

        /// <summary>
        /// Gets the bubble background brush derived from the user's AccentColor setting.
        /// Sent messages use the accent darkened to 65 % of its value; received messages
        /// use the accent lightened 40 % toward white.
        /// </summary>
        public System.Windows.Media.Brush BubbleBackground
        {
            get
            {
                // Falls back to a fixed colour when AccentColor is missing or is not a Color, for
                // example a Brush.
                var accent = System.Windows.Application.Current.Resources["AccentColor"]
                             is System.Windows.Media.Color c ? c
                             : System.Windows.Media.Color.FromRgb(24, 52, 102);

                if (IsSentByMe)
                {
                    // Darken the accent to 65 % of its value
                    const double alpha = 0.35;
                    // Truncating cast, for example R 200 gives 200 × 0.65 = 130. The result is
                    // always 0 to 255, so no overflow is possible.
                    byte r = (byte)(accent.R * (1 - alpha));
                    byte g = (byte)(accent.G * (1 - alpha));
                    byte b = (byte)(accent.B * (1 - alpha));
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
                }

                // Received: accent blended 40 % toward white
                const double mix = 0.40;
                // Moves each channel 40 % of its distance to 255, for example R 100 gives 100 +
                // 155 × 0.4 = 162. The maximum is 255, so the byte cast cannot overflow.
                byte r2 = (byte)(accent.R + (255 - accent.R) * mix);
                byte g2 = (byte)(accent.G + (255 - accent.G) * mix);
                byte b2 = (byte)(accent.B + (255 - accent.B) * mix);

                // A new brush is created on every read, so each binding refresh allocates a new
                // brush.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r2, g2, b2));
            }
        }

        /// <summary>Bubble text is always white.</summary>
        public System.Windows.Media.Brush TextForeground =>
            System.Windows.Media.Brushes.White;

        /// <summary>White at ~67 % opacity for the timestamp inside the bubble.</summary>
        public System.Windows.Media.Brush TimestampForeground =>
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(170, 255, 255, 255));

        /// <summary>
        /// Thumbnail image for VideoCall, CallRequest and VeamLink messages.
        /// VideoCall uses ReferenceID; CallRequest and VeamLink use ReferenceType.
        /// Returns null for other message types.
        /// </summary>
        public System.Windows.Media.ImageSource ThumbnailSource
        {
            get
            {
                string uri = null;
                // Each message type keeps its thumbnail in a different field; any other type
                // leaves uri null and shows no thumbnail.
                if (Type == ChatMessageType.VideoCall && !string.IsNullOrEmpty(ReferenceID))
                {
                    uri = ReferenceID;
                }
                else if (Type == ChatMessageType.CallRequest && !string.IsNullOrEmpty(ReferenceType))
                {
                    uri = ReferenceType;   // CallRequest: thumbnail is in ReferenceType
                }
                else if (Type == ChatMessageType.VeamLink && !string.IsNullOrEmpty(ReferenceType))
                {
                    uri = ReferenceType;   // VeamLink: ReferenceType holds the thumbnail URI

                    // Normalise plain filenames to a full storage URL using SenderID + ReferenceID
                    if (!string.IsNullOrEmpty(uri) && !uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        var ownerID     = SenderID;
                        var packageID   = ReferenceID;
                        if (!string.IsNullOrEmpty(ownerID) && !string.IsNullOrEmpty(packageID))
                            uri = $"https://files.example/{ownerID}/playlists/{packageID}/{uri}";
                    }
                }

                // Checked before constructing, because new Uri(null) throws.
                if (uri == null) return null;
                try
                {
                    // A new BitmapImage is built on every read, and ThumbnailVisibility reads this
                    // too, so the image is created more than once per bind.
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(uri, UriKind.RelativeOrAbsolute));
                }
                catch
                {
                    // A malformed URI or failed image setup yields no thumbnail instead of an
                    // exception in the binding.
                    return null;
                }
            }
        }

        /// <summary>
        /// Visibility of the thumbnail panel.  Visible when ThumbnailSource is available.
        /// </summary>
        public Visibility ThumbnailVisibility =>
            ThumbnailSource != null ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The join URL for CallRequest messages (stored in ReferenceID).
        /// </summary>
        public string JoinUrl =>
            Type == ChatMessageType.CallRequest ? ReferenceID : null;
        
        /// <summary>
        /// When set by ViewModel, forces IsCallExpired = true for this message.
        /// </summary>
        public bool ForceExpired
        {
            get => _forceExpired;
            // IsCallExpired and the two visibilities are computed from this flag, so they are
            // raised as well or bound buttons would not update.
            set { _forceExpired = value; OnPropertyChanged("ForceExpired"); OnPropertyChanged("IsCallExpired"); OnPropertyChanged("AcceptButtonVisibility"); OnPropertyChanged("ExpiredLabelVisibility"); }
        }

        /// <summary>
        /// Gets a value indicating whether this call request has expired
        /// </summary>
        public bool IsCallExpired
        {
            get
            {
                // Non-call messages count as expired, so only CallRequest bubbles can ever show
                // the Accept button.
                if (Type != ChatMessageType.CallRequest) return true;
                if (ForceExpired) return true;
                // Compared in UTC against the stored UTC timestamp. Nothing raises a change when
                // two minutes pass, so the UI only updates when ForceExpired changes or the view
                // rebinds.
                return (DateTime.UtcNow - _message.Timestamp).TotalMinutes > 2;
            }
        }
        
        /// <summary>
        /// Gets the visibility of the Accept button for call requests
        /// </summary>
        public Visibility AcceptButtonVisibility => 
            (Type == ChatMessageType.CallRequest && !IsCallExpired) ? Visibility.Visible : Visibility.Collapsed;
            
        /// <summary>
        /// Gets the visibility of the "Call expired" label for call requests
        /// </summary>
        public Visibility ExpiredLabelVisibility => 
            (Type == ChatMessageType.CallRequest && IsCallExpired) ? Visibility.Visible : Visibility.Collapsed;
        
        /// <summary>
        /// Gets or sets whether this message has been read
        /// </summary>
        public bool IsRead
        {
            get => _message.IsRead;
            set
            {
                _message.IsRead = value;
                OnPropertyChanged("IsRead");
            }
        }
        
        /// <summary>
        /// Gets the raw message object
        /// </summary>
        public ChatMessage Message => _message;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
