/*
 * Static helpers and notification plumbing for the WPF application object. Saved credentials are
 * kept per user in settings, keyed by CurrentUserEmail, and passwords are stored as a 96-character
 * SHA-384 hex string. Playback requests are routed to MainAppWindow or the channel pages, and
 * _PlayQueue holds an optional list that later navigation can step through. Most balloon methods
 * do contact-book updates and image downloads on a thread-pool task, then marshal to
 * MainAppWindow.Dispatcher to build the control and hand it to ShowCustomBalloon. LastNewMessage,
 * _balloonShowing, _lastBalloonTime and _lastCallBalloonTime are shared to throttle sounds and
 * duplicate balloons, and loglockobject serialises exception logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EmailLibrary;
using Microsoft.Shell;
using TelmeTo;
using TelmeTo.ServiceReference;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        #region Helper Methods

        public static bool ValidateEmailAddressOLD(string strEmailAddress)
        {
            if (strEmailAddress == null) return false;

            return Regex.IsMatch(strEmailAddress, "^[-a-zA-Z0-9][-.a-zA-Z0-9]*@[-.a-zA-Z0-9]+(\\.[-.a-zA-Z0-9]+)*\\.(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|[a-zA-Z]{2})$", RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Encodes the phrase as UTF-8, hashes it with SHA-384 (48 bytes) and hex-encodes the
        /// result, so every output is exactly 96 characters. SavedPassword relies on that length.
        /// Callers normally go through HashString, which screens out null before GetBytes would
        /// reject it.
        /// </summary>
        public static string sha384encrypt(string phrase)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            SHA384Managed sha384hasher = new SHA384Managed();
            byte[] hashedDataBytes = sha384hasher.ComputeHash(encoder.GetBytes(phrase));
            return byteArrayToString(hashedDataBytes);
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so bytes {0x0A, 0xFF} give "0AFF" and an
        /// empty array gives an empty string.
        /// </summary>
        public static string byteArrayToString(byte[] inputArray)
        {
            StringBuilder output = new StringBuilder("");
            for (int i = 0; i < inputArray.Length; i++)
            {
                output.Append(inputArray[i].ToString("X2"));
            }
            return output.ToString();
        }

        /// <summary>
        /// Null or empty input returns an empty string rather than a hash, so "no password" stays
        /// empty instead of becoming the 96-character hash of nothing.
        /// </summary>
        public static string HashString(string string2Hash)
        {
            if (string.IsNullOrEmpty(string2Hash)) return string.Empty;
            return sha384encrypt(string2Hash);
        }

        /// <summary>
        /// Stored per user under the "Token" key. With no current user the getter returns null (not
        /// ""), while a user with no saved token gets "". The setter silently drops the value when
        /// no user is signed in.
        /// </summary>
        public static string Token
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentUserEmail)) return null;
                return Settings.GetSetting(CurrentUserEmail, "Token", "");
            }
            set
            {
                if (!string.IsNullOrEmpty(CurrentUserEmail))
                    Settings.SaveSetting(CurrentUserEmail, "Token", value);
            }
        }

        /// <summary>
        /// Stored per user under "SavedPassword". Any stored value of exactly 96 characters is
        /// treated as already hashed and returned as is. A non-empty value of any other length is
        /// hashed, written back and returned, so the plain value is replaced on its first read.
        /// With no current user the getter returns an empty string.
        /// </summary>
        public static string SavedPassword
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentUserEmail)) return string.Empty;

                string strPassword = Settings.GetSetting(CurrentUserEmail, "SavedPassword", "");
                if (!string.IsNullOrEmpty(strPassword))
                {
                    if (strPassword.Length != 96)
                    {
                        // hash this password and re-save
                        string strHashedPassword = HashString(strPassword);
                        Settings.SaveSetting(CurrentUserEmail, "SavedPassword", strHashedPassword);
                        strPassword = strHashedPassword;
                    }
                }

                return strPassword;
            }
            set
            {
                string strPasswordToSave = value;
                if (!string.IsNullOrEmpty(strPasswordToSave))
                {
                    // Uses the same 96-character rule as the getter, so passing in a value that
                    // was already hashed does not hash it twice. Null or empty is saved unchanged,
                    // and nothing is saved when no user is signed in.
                    if (strPasswordToSave.Length != 96)
                    {
                        strPasswordToSave = HashString(strPasswordToSave);
                    }
                }

                if (!string.IsNullOrEmpty(CurrentUserEmail))
                    Settings.SaveSetting(CurrentUserEmail, "SavedPassword", strPasswordToSave);
            }
        }

        /// <summary>
        /// A null channel is ignored. The channel page is opened first, with a flag saying whether
        /// the current user owns the channel, because RunAction acts on CurrentChannelInfoPage,
        /// which only refers to this channel after OpenChannelPage has run.
        /// </summary>
        public static void PlayChannel(SSChannel channel)
        {
            if (channel == null) return;

                FoldersPage.ChannelListPage.OpenChannelPage(channel, channel.IsUserOwned(App.CurrentUser));
                FoldersPage.ChannelListPage.CurrentChannelInfoPage.RunAction("play");
        }

        public static void PlayPackage(SSPackageListItem item)
        {
            // Clearing first means a single package opened here cannot inherit up/down navigation
            // from a list that was queued earlier.
            ClearPlayQueue();
            MainAppWindow.ViewPackage(item);
        }

        /// <summary>
        /// Sets the play queue
        /// </summary>
        public static void SetPlayQueue(IEnumerable<SSPackageListItem> items)
        {
            // Copies the items into a new list, so later changes to the caller's collection do not
            // alter the queue. Passing null clears it, just as ClearPlayQueue does.
            _PlayQueue = items == null ? null : new List<SSPackageListItem>(items);
        }

        /// <summary>
        /// Clears the play queue
        /// </summary>
        public static void ClearPlayQueue()
        {
            _PlayQueue = null;
        }

        /// <summary>
        /// Plays a single package but allows up/down navigation across the passed list order
        /// </summary>
        public static void PlayPackages(IList<SSPackageListItem> items)
        {
            // Null or empty input does nothing. A single item goes through PlayPackage, which also
            // clears any old queue.
            if (items == null || items.Count == 0)
                return;

            // If only one item, just play it normally
            if (items.Count == 1)
            {
                PlayPackage(items[0]);
                return;
            }

            // Set the play queue and navigate to the first one
            SetPlayQueue(items);
            // Calls ViewPackage directly rather than PlayPackage, because PlayPackage would clear
            // the queue that was just set.
            MainAppWindow.ViewPackage(items[0]);
        }

        public static void ViewOnline(SSPackageListItem item)
        {
            MainAppWindow.ViewOnline(item);
        }

        public static void CastPackage(SSPackageListItem item)
        {
            MainAppWindow.CastPackage(item);
        }

        public static void CastYoutube()
        {
            // The YouTube ID, title and thumbnail are all read from whatever page the browser
            // window currently shows.
            var PageData = BrowserWindow.CurrentPageData;
            MainAppWindow.CastYoutube(PageData.YouTubeID, PageData.Title, PageData.Thumbnail);
        }
        #endregion

        #region Notifications 

        /// <summary>
        /// Measured in local time from LastNewMessage. The balloon methods use it to throttle the
        /// new-message sound: 10 seconds for email, 30 seconds for push messages.
        /// </summary>
        public static double SecondsSinceLastNewMessage
        {
            get
            {
                return (DateTime.Now - LastNewMessage).TotalSeconds;
            }
        }

        /// <summary>
        /// Returns early for a null item, and for a folder that is not marked for alerts. A null
        /// folder is allowed through. A call made while a balloon is flagged as showing, or within
        /// 500 ms of the previous one, is dropped. The flags are set before any work is queued, so
        /// a second call arriving straight after this one is rejected. The contact-book update runs
        /// on a thread-pool task and the balloon is built on the UI dispatcher, and the two run
        /// independently of each other.
        /// </summary>
        public static void ShowEmailMessageBalloon(AccountViewModel account, EmailLibrary.EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem)
        {
            if (packagelistitem == null)
            {
                Console.WriteLine("ShowEmailMessageBalloon: packagelistitem is null, skipping notification");
                return;
            }

            if (folderViewModel != null && !folderViewModel.Alert)
            {
                Console.WriteLine("ShowEmailMessageBalloon: Folder '" + folderViewModel.Name + "' not marked for alerts, skipping notification");
                return;
            }

            // Thread-safe debounce
            if (_balloonShowing || (DateTime.Now - _lastBalloonTime).TotalMilliseconds < 500)
                return;
            _balloonShowing = true;
            _lastBalloonTime = DateTime.Now;

            System.Threading.Tasks.Task.Run(() => 
            {
                try 
                {
                    if(packagelistitem != null && !string.IsNullOrEmpty(packagelistitem.OwnerEmail))
                    {
                        // Only senders with an owner email are added. LastContact is stamped with
                        // the current time so the address book records the most recent contact.
                        var contact = new Contact 
                        { 
                            EmailAddress = packagelistitem.OwnerEmail, 
                            Name = packagelistitem.OwnerName,
                            ID = packagelistitem.OwnerID,
                            LastContact = DateTime.Now 
                        };
                        
                        if (ContactsBook != null)
                        {
                            ContactsBook.AddAddressBookEntry(contact);
                        }
                    }
                } 
                catch (Exception ex)
                {
                    App.LogException(ex, "ShowEmailMessageBalloon: Failed to add contact");
                }
            });

            MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                try
                {
                    // LastNewMessage is updated whether or not the sound plays, so steady traffic
                    // stays silent. For example, with messages at 0, 5 and 12 seconds, the one at
                    // 0 can play the sound, 5 is only 5 s later, and 12 is only 7 s after the
                    // update made at 5, so neither of those plays it.
                    if (SecondsSinceLastNewMessage > 10)
                        PlaySound(@"NewMessage");

                    LastNewMessage = DateTime.Now;

                    // The nested initializers set Text on the notification's existing txtFrom,
                    // txtMessage and txtTag controls rather than replacing them, and missing
                    // values become empty strings.
                    var item = new NewEmailNotification()
                    {
                        _packageListItem = packagelistitem,
                        _account = account,
                        _folderViewModel = folderViewModel,
                        _event = strEvent,
                        txtFrom = {
                            Text = packagelistitem?.OwnerName ?? ""
                        },
                        txtMessage = {
                            Text = packagelistitem?.Subject ?? ""
                        },
                        txtTag = {
                            Text = packagelistitem?.Tag ?? ""
                        }
                    };

                    if (account != null)
                    {
                        // ImagePathData is parsed as path-geometry markup into the balloon's
                        // ImagePath shape. A malformed string throws here and is logged by the
                        // catch below.
                        item.ImagePath.Data = Geometry.Parse(account.ImagePathData);
                    }

                    if (folderViewModel != null)
                        item.txtFolderName.Text = folderViewModel.Name;

                    // Show balloon WITH timeout
                    ShowCustomBalloon(item, PopupAnimation.Slide, 8800);
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
                finally
                {
                    // Placed in finally so that a failure while building the balloon still
                    // re-enables notifications. The flag is cleared on a thread-pool continuation
                    // 500 ms after this callback finishes.
                    Task.Delay(500).ContinueWith(_ => _balloonShowing = false);
                }
            }));
        }

        /// <summary>
        /// Everything runs on a thread-pool task: the contact is recorded, the thumbnail address is
        /// resolved and both images are downloaded, and only then does work move to the dispatcher
        /// to build the balloon. The contact is added even when the sender email is empty.
        /// </summary>
        public static void ShowNewMessageBalloon(TelmeToPushNotification pushNotification)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Contact contact = new Contact();
                    contact.EmailAddress = pushNotification.SenderEmail;
                    contact.Name = pushNotification.SenderName;
                    contact.ID = pushNotification.SenderUserID;
                    contact.LastContact = DateTime.Now;

                    if (ContactsBook != null)
                    {
                        ContactsBook.AddAddressBookEntry(contact);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "ShowNewMessageBalloon: Failed to add contact");
                }

                string uriString = pushNotification.Thumbnail;
                // A thumbnail that is not an absolute http or https URL is treated as a file name
                // inside the sender's playlist folder. For example, "t.jpg" from user "u1" for
                // package "p9" becomes bucket root + "u1/playlists/p9/t.jpg". An empty thumbnail
                // falls back to a fixed default image address.
                if (!Uri.TryCreate(uriString, UriKind.Absolute, out Uri uriResult) ||
                    (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
                {
                    string strPackageID = pushNotification.PackageID;
                    string strUserID = pushNotification.SenderUserID;

                    if (!string.IsNullOrEmpty(uriString))
                    {
                        uriString = (TelmeTo.S3.S3URL.GetBucketRootURL("telmeto") + strUserID + "/playlists/" + strPackageID + "/" + uriString);
                    }
                    else
                    {
                        uriString = "http://media.example/images/text.png";
                    }
                }

                // Pre-load images on background thread
                BitmapImage avatarImage = null;
                BitmapImage thumbnailImage = null;

                try
                {
                    // Each image load has its own catch, so a failed avatar or thumbnail leaves
                    // that image null and the balloon keeps its default picture instead of being
                    // skipped.
                    if (!string.IsNullOrEmpty(pushNotification.SenderAvatar))
                    {
                        avatarImage = LoadAndFreezeImage(pushNotification.SenderAvatar);
                    }
                }
                catch
                {
                    avatarImage = null;
                }

                try
                {
                    if (!string.IsNullOrEmpty(uriString))
                    {
                        thumbnailImage = LoadAndFreezeImage(uriString);
                    }
                }
                catch
                {
                    thumbnailImage = null;
                }

                MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    try
                    {
                        // This path waits 30 seconds between sounds, compared with 10 seconds for
                        // email balloons, and it shares the same LastNewMessage timestamp.
                        if (SecondsSinceLastNewMessage > 30)
                            PlaySound(@"NewMessage");

                        LastNewMessage = DateTime.Now;

                        NewMessageNotification item = new NewMessageNotification();
                        // No package is attached; the push notification itself is what the balloon
                        // carries.
                        item._packageListItem = null;
                        item._pushNotification = pushNotification;

                        // Use pre-loaded UI elements
                        item.txtFrom.Text = pushNotification.SenderName ?? "";

                        if (avatarImage != null)
                        {
                            item.OwnerAvatar.Source = avatarImage;
                        }

                        if (thumbnailImage != null)
                        {
                            item.ThumbnailImage.Source = thumbnailImage;
                        }

                        item.txtMessage.Text = pushNotification.Message ?? "";
                        item.txtTag.Text = pushNotification.Tag ?? "";

                        ShowCustomBalloon(item, PopupAnimation.Slide, 8800);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "ShowNewMessageBalloon: Error showing balloon");
                    }
                }));
            });
        }

        /// <summary>
        /// Runs entirely on the UI dispatcher. The sound always plays, but the balloon is
        /// suppressed when the open chat room's contact ID matches the sender's, the lobby page is
        /// the frame's current content, and the window is not minimised.
        /// </summary>
        public static void ShowNewMessageBalloon(LobbyListItem item, TelmeToPushNotification pushNotification)
        {
       
            var action = new Action(() =>
            {
                try
                {
                    PlaySound(@"NewMessage");

                    // Check if user is already viewing this chat.
                    bool alreadyViewingThisChat = false;
                    // Any exception while checking the open chat leaves alreadyViewingThisChat
                    // false, so an error shows the balloon rather than hiding it.
                    try
                    {
                        Contact currentContact = LobbyPage?.CurrentChatRoomPage?.LobbyListItem?.Contact;
                        if (currentContact != null)
                        {
                            // Check if the currently open chat matches the sender
                            if (item?.Contact != null && currentContact.ID == item.Contact.ID)
                            {
                                // Chat is open for this user - check if they're actually viewing it
                                bool lobbyPageVisible = App.MainAppWindow?.TargetFrame?.Content == App.LobbyPage;
                                bool windowNotMinimized = App.MainAppWindow.WindowState != System.Windows.WindowState.Minimized;
                                alreadyViewingThisChat = lobbyPageVisible && windowNotMinimized;
                            }
                        }
                    }
                    catch { }

                    // Logs at most the first 50 characters of the message; for example, a
                    // 120-character message logs only 50. A null message logs as empty.
                    App.LogEvent($"ShowNewMessageBalloon: from={item?.Name}, alreadyViewing={alreadyViewingThisChat}, msg={pushNotification.Message?.Substring(0, Math.Min(pushNotification.Message?.Length ?? 0, 50))}");

                    // Show notification if not already viewing
                    if (!alreadyViewingThisChat)
                    {
                        var balloonItem = new NewMessageNotification();
                        balloonItem._packageListItem = null;
                        balloonItem._pushNotification = pushNotification;
                        // The lobby item's name is preferred, then the push sender's name. The
                        // avatar comes from the contact and the thumbnail is a fixed local image.
                        balloonItem.txtFrom.Text = item?.Name ?? pushNotification.SenderName ?? "";
                        balloonItem.OwnerAvatar.Source = Contact.GetAvatarBitmapFromContact(item?.Contact);
                        balloonItem.ThumbnailImage.Source = new BitmapImage(new Uri(App.GetImagePath(@"lighthouse-dark.png")));
                        balloonItem.txtMessage.Text = pushNotification.Message ?? "";
                        balloonItem.txtTag.Text = pushNotification.Tag ?? "";
                        App.LogEvent("ShowNewMessageBalloon: showing balloon now");
                        ShowCustomBalloon(balloonItem, PopupAnimation.Slide, 8800);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "ShowNewMessageBalloon(LobbyListItem)");
                }
            });

            MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Any call balloon within 30 seconds of the previous one is dropped entirely, including
        /// the CallNotificationWriter record. UTC is used so that clock-zone changes do not affect
        /// the gap. The throttle time is updated before the record is written and before the
        /// balloon is shown.
        /// </summary>
        public static void ShowIncomingCallBalloon(TelmeToPushNotification pushNotification)
        {
            // Prevent duplicate notifications
            TimeSpan timeSinceLastCall = DateTime.UtcNow - _lastCallBalloonTime;
            if (timeSinceLastCall.TotalSeconds < 30)
            {
                return;
            }
            _lastCallBalloonTime = DateTime.UtcNow;
            // The call is recorded to the notifications folder on the calling thread, before any
            // UI work is queued.
            CallNotificationWriter.Record(GetNotificationsFolder(), pushNotification.ID, pushNotification.SenderName, pushNotification.Message, DateTime.Now);

            // Incoming call invite is the highest-priority notification.
            // Dismiss the screensaver synchronously so the balloon is visible underneath.
            try { ScreensaverManager?.Dismiss(); } catch { }

            MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                try
                {
                    PlaySound(@"NewMessage");

                    // The message defaults to "Incoming Video Call" when the push carries none.
                    var item = new IncomingCallNotification();
                    item.PushNotification = pushNotification;
                    item.txtFrom.Text = pushNotification.SenderName ?? "";
                    item.txtMessage.Text = pushNotification.Message ?? "Incoming Video Call";

                    // Set caller avatar
                    if (!string.IsNullOrEmpty(pushNotification.SenderAvatar))
                    {
                        // An avatar string that is not a valid URI throws here, and the catch
                        // below logs it, so no call balloon is shown.
                        item.CallerAvatar.Source = new BitmapImage(new Uri(pushNotification.SenderAvatar));
                    }

                    // Passes no timeout, unlike every other balloon in this class, which all pass
                    // a fixed number of milliseconds.
                    ShowCustomBalloon(item, PopupAnimation.Slide, timeout: null);
                }
                catch (Exception ex)
                {
                    LogException(ex, "ShowIncomingCallBalloon");
                }
            }));
        }

        /// <summary>
        /// Shows a generic notice on the dispatcher. The sender panel and lighthouse are hidden and
        /// the logo is shown instead. strTag may be null, and it is assigned to the tag text as is.
        /// </summary>
        public static void ShowBalloonNotification(string strNotification, string strTag = null)
        {
            var action = new Action(() =>
            {
                PlaySound(@"Notification");

                var item = new NewMessageNotification();
                item._packageListItem = null;

                Image avatar = new Image();

                item.ThumbnailImage.Source = new BitmapImage(new Uri(App.GetImagePath(@"lighthouse-dark.png")));
                item.FromPanel.Visibility = System.Windows.Visibility.Collapsed;
                item.LightHouse.Visibility = System.Windows.Visibility.Collapsed;
                item.MitarenLogo.Visibility = System.Windows.Visibility.Visible;
                item.txtMessage.Text = strNotification;
                item.txtTag.Text = strTag;

                ShowCustomBalloon(item, PopupAnimation.Slide, timeout: 8800);
            });

            MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Plays the notification sound and shows the message in a reminder balloon that closes
        /// after 8800 ms.
        /// </summary>
        public static void ShowReminderBalloon(string message)
        {
            var action = new Action(() =>
            {
               
                PlaySound(@"Notification");

                var item = new ReminderNotification();
                item.txtMessage.Text = message;

                ShowCustomBalloon(item, PopupAnimation.Slide, timeout: 8800);
            });

            MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Create a BitmapImage from a remote image URL that is cached in app memory
        /// this avoids problem images getting stuck in the cache
        /// </summary>
        /// <param name="bIgnoreCache">if true images stay out of cache</param>
        /// <returns></returns>
        public static BitmapImage LoadCachedBitmap(Uri uri, bool bIgnoreCache = false)
        {
            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                if (bIgnoreCache)
                    bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = uri;

                bmp.EndInit();
                return bmp;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Create a BitmapImage from a remote image URL that is cached in app memory
        /// this avoids problem images getting stuck in the cache
        /// </summary>
        /// <param name="strUri">the Uri of an image</param>
        /// <param name="bIgnoreCache">if true images stay out of cache</param>
        /// <returns></returns>
        public static BitmapImage LoadCachedBitmap(string strUri, bool bIgnoreCache = false)
        {
            // The Uri is built before the overload's try block, so a null or malformed string
            // throws to the caller instead of returning null.
            return LoadCachedBitmap(new Uri(strUri), bIgnoreCache);
        }

        public static void ShowToastNotification()
        {
            try
            {
                // A fixed generic toast template with two text lines; it takes no caller data.
                var template = @"<toast>
                    <visual>
                        <binding template='ToastGeneric'>
                            <text>Desktop Bridge</text>
                            <text>The file has been created</text>
                        </binding>
                    </visual>
                </toast>";

                var doc = new Windows.Data.Xml.Dom.XmlDocument();
                doc.LoadXml(template);

                // Shown through the Windows Runtime toast notifier. Any failure is logged and also
                // reported to the user in a message box.
                var notification = new Windows.UI.Notifications.ToastNotification(doc);
                global::Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier().Show(notification);
            }
            catch (Exception ex)
            {
                LogException(ex);
                MessageBox.Show("toast notification failed");
            }
        }
        #endregion

        #region  App Items

        public static string GetAppVersion()
        {
            try
            {
                var v = global::Windows.ApplicationModel.Package.Current.Id.Version;

                BuildNumber = v.Build;

                return $"version {v.Major}.{v.Minor} build: {v.Build} rev: {v.Revision}";
            }
            catch (Exception)
            {
                Deployed = false;
                IsDesktopVersion = true;
                return "desktop version non-deployed";
            }
        }

        public static void PlayPackage(string strPackageID)
        {
            // Looks the package up in inbound storage only.
            PlayPackage(GetPackageListItem(strPackageID));
        }

        /// <summary>
        /// The item is built from the folder "&lt;storage path&gt;\&lt;id&gt;", where the path is
        /// for "Out" or "In". Outbound items have their owner, owner ID and owner email set to the
        /// current user.
        /// </summary>
        public static SSPackageListItem GetPackageListItem(string strPackageID, bool Outbound = false)
        {
            DirectoryInfo di = new DirectoryInfo(App.GetPackageStoragePath(Outbound ? "Out" : "In") + "\\" + strPackageID);

            SSPackageListItem packagelistitem = new SSPackageListItem(di);

            if (Outbound)
            {
                packagelistitem.Owner = App.CurrentUser;
                packagelistitem.OwnerID = App.CurrentUserID;
                packagelistitem.OwnerEmail = App.CurrentUserEmail;
            }

            return packagelistitem;
        }

        /// <summary>
        /// Returns immediately when no user is signed in. The remaining checks, the contact update
        /// and the image loads all run on a thread-pool task.
        /// </summary>
        public static void ShowNewPackageNotification(string strPackageFolderPath)
        {
            if (CurrentUser == null) return;

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(strPackageFolderPath);
                    SSPackageListItem PackageListItem = new SSPackageListItem(di);

                    // this new package for the logged in user is still being downloaded,
                    // so skip the notification for now
                    if (ChannelManager.CurrentlySyncingChannel != null && ChannelManager.CurrentlySyncingChannel.CurrentlySyncingPackage != null && ChannelManager.CurrentlySyncingChannel.CurrentlySyncingPackage.ID == PackageListItem.ID)
                    {
                        return;
                    }

                    // Ignore packages that pre-date the creation of the
                    // user profile storage folder.
                    try
                    {
                        // Packages dated before the profile storage folder was created are
                        // skipped. If this check itself fails, the failure is only logged and the
                        // notification continues.
                        var installCreation = new DirectoryInfo(GetUserProfileStoragePath()).CreationTime;
                        if (PackageListItem.DateCreated < installCreation)
                        {
                            App.LogEvent($"Skipping new-package balloon — package {PackageListItem.ID} predates install ({PackageListItem.DateCreated:s} < {installCreation:s})");
                            return;
                        }
                    }
                    catch (Exception ex) { App.LogEvent("ShowNewPackageNotification age-guard skipped: " + ex.Message); }

                    PackageListItem.Read = false;

                    Contact contact = new Contact();
                    contact.EmailAddress = PackageListItem.OwnerEmail;
                    contact.Name = PackageListItem.OwnerName;
                    contact.ID = PackageListItem.OwnerID;
                    contact.LastContact = DateTime.Now;

                    if (ContactsBook != null)
                    {
                        ContactsBook.AddAddressBookEntry(contact);
                    }

                    // Pre-load images on background thread to avoid blocking UI
                    BitmapImage avatarImage = null;
                    BitmapImage thumbnailImage = null;

                    try
                    {
                        if (!string.IsNullOrEmpty(PackageListItem.Owner.Avatar))
                        {
                            avatarImage = LoadAndFreezeImage(PackageListItem.Owner.Avatar);
                        }
                    }
                    catch
                    {
                        avatarImage = null;
                    }

                    try
                    {
                        string thumbnailUri = PackageListItem.ThumbnailUri;
                        if (!string.IsNullOrEmpty(thumbnailUri))
                        {
                            thumbnailImage = LoadAndFreezeImage(thumbnailUri);
                        }
                    }
                    catch
                    {
                        thumbnailImage = null;
                    }

                    // Now marshal to UI thread with pre-loaded images
                    string subject = PackageListItem.Subject;
                    string tag = PackageListItem.Tag;
                    string ownerName = PackageListItem.Owner.Name;
                    bool isPersonal = PackageListItem.IsPersonal;
                    bool fullDownload = PackageListItem.FullDownload;
                    bool viewed = PackageListItem.Viewed;

                    MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                    {
                        try
                        {
                            MainAppWindow.ShowInTaskbar = true;
                            WelcomePage.UpdateUserInfo();

                            var item = new NewMessageNotification();
                            item._packageListItem = PackageListItem;
                            item.txtMessage.Text = subject;
                            item.txtTag.Text = tag;
                            item.txtFrom.Text = ownerName;

                            // Use pre-loaded images - no network calls on UI thread!
                            if (avatarImage != null)
                            {
                                item.OwnerAvatar.Source = avatarImage;
                            }

                            if (thumbnailImage != null)
                            {
                                item.ThumbnailImage.Source = thumbnailImage;
                            }

                            // Personal packages get an 18-second balloon and a tray-icon alert,
                            // and play "NewVeam.wav" only when fully downloaded and not yet
                            // viewed. Other packages show no balloon and just play "ding.wav" when
                            // unviewed.
                            if (isPersonal)
                            {
                                ShowCustomBalloon(item, PopupAnimation.Slide, timeout: 18000);
                                MainAppWindow.SetTrayIconAlert(true);

                                if (fullDownload && !viewed)
                                    PlaySound("NewVeam.wav");
                            }
                            else
                            {
                                if (!viewed)
                                    PlaySound("ding.wav");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }));
                }
                catch (Exception exx)
                {
                    // Failures in the background part are logged only as a message, through
                    // LogEvent rather than LogException.
                    LogEvent(exx.Message);
                }
            });
        }

        /// <summary>
        /// Every balloon in this class goes through here. Any exception from the tray icon is
        /// logged and not rethrown.
        /// </summary>
        public static void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            try
            {
                MainAppWindow.TrayIcon.ShowCustomBalloon(balloon, animation, timeout);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Reads a local file directly or downloads remote data synchronously, which is why its
        /// callers here run it on thread-pool tasks. It throws on a bad URI or a failed read, and
        /// every caller catches that.
        /// </summary>
        private static BitmapImage LoadAndFreezeImage(string uriString)
        {
            Uri uri = new Uri(uriString);

            byte[] imageBytes;

            // Check if it's a local file
            if (uri.IsFile || uri.Scheme == "file")
            {
                imageBytes = File.ReadAllBytes(uri.LocalPath);
            }
            else
            {
                using (var webClient = new WebClient())
                {
                    imageBytes = webClient.DownloadData(uri);
                }
            }

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();

            // Create a COPY of the data in a new stream
            var memoryStream = new MemoryStream(imageBytes);
            bitmap.StreamSource = memoryStream;

            // OnLoad decodes the whole image at EndInit. Freeze then makes the bitmap read-only,
            // so it can be handed from the background thread to the UI thread.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            return bitmap;
        }


        /// <summary>
        /// Each dimension is divided by the page's minimum size and capped at 1, and the smaller
        /// ratio is applied as a uniform layout scale. For example, MinWidth 1000, MinHeight 800 at
        /// 800x800 gives 0.8 and 1.0, so the scale is 0.8 and the result is true. Returns true only
        /// when the page is shrunk. Null pages and negative sizes return false.
        /// </summary>
        public static bool ScalePage(Page page, double w, double h)
        {
            try
            {
                if (page == null) return false;

                if (w < 0 || h < 0) return false;

                double w2 = w / page.MinWidth;
                double h2 = h / page.MinHeight;
                if (w2 > 1.0) w2 = 1.0;
                if (h2 > 1.0) h2 = 1.0;
                double dRatio = Math.Min(w2, h2);

                page.LayoutTransform = new ScaleTransform(dRatio, dRatio, w / 2, h / 2);
                // A ratio of exactly 1 still replaces the transform, resetting any earlier shrink,
                // but it reports false.
                if (dRatio == 1.0)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        public static void SetNowPlayingTimeText(string strTime)
        {
            // Passes the display time straight to the main window.
            MainAppWindow.SetNowPlayingTimeText(strTime);
        }

        /// <summary>
        /// Both NowPlaying overloads pass the viewer to the main window and return its answer.
        /// </summary>
        public static bool NowPlaying(PlaylistViewer viewer)
        {
            return MainAppWindow.NowPlaying(viewer);
        }

        public static bool NowPlaying(HtmlPlaylistViewer viewer)
        {
            return MainAppWindow.NowPlaying(viewer);
        }

        /// <summary>
        /// Waits up to one second for loglockobject. If the lock is not taken, only a note is
        /// logged and null is returned. A null exception returns null, and the finally block still
        /// releases the lock.
        /// </summary>
        public static string LogException(Exception ex, string strCallingFunctionData = null)
        {
            if (Monitor.TryEnter(loglockobject, new TimeSpan(0, 0, 1)))
            {
                try
                {
                    if (ex == null) return null;

                    LogEvent("App.LogException: " + ex.Message + " " + strCallingFunctionData);

                    // Surface it in the Status page diagnostics panel before
                    // FilterException can skip writing it to disk.
                    try
                    {
                        // The diagnostics entry is prefixed with the caller's text when one is
                        // supplied, and it is added before filtering, so filtered exceptions still
                        // show up on the Status page.
                        var diagMessage = (string.IsNullOrEmpty(strCallingFunctionData))
                            ? ex.Message
                            : strCallingFunctionData + ": " + ex.Message;
                        App.StatusPage?.AddDiagnosticEntry(diagMessage, ex.ToString(), isException: true);
                    }
                    catch { /* diagnostics panel is best-effort */ }

                    // Filtered exceptions are not written to the log file.
                    if (FilterException(ex)) return null;

                    // Each exception gets its own file in the exceptions log folder, named with
                    // the day-month-year and a time down to ten-thousandths of a second. The path
                    // is returned so callers can refer to the file.
                    string strPath = GetExceptionsLogPath() + "\\Exception " + DateTime.Now.ToString("d-M-yyyy HH.mm.ss.ffff tt") + ".log";
                    string strFile = SSLogFile.FormatExceptionForLogging(ex, strCallingFunctionData);
                    SSLogFile.WriteTextFile(strPath, strFile);
                    return strPath;
                }
                catch (Exception exx)
                {
                    LogEvent("Exception in LogException:" + exx.Message);
                    return null;
                }
                finally
                {
                    Monitor.Exit(loglockobject);
                }
            }
            else
            {
                LogEvent("Monitor.TryEnter returned false");
            }
            return null;
        }

        /// <summary>
        /// this function can be used on a schedule to move old log files out of the live log path
        /// into a per-session directory
        /// </summary>
        private static string MoveLogFiles()
        {
            string strPath = GetLogPath();
            DirectoryInfo di = new DirectoryInfo(strPath);
            if (!di.Exists)
                return null;

            if (GetInstallationSettingBool("UploadInstallationLogFiles", true) == false)
            {
                // If we shouldn't upload, just delete the old log files
                foreach (FileInfo fi in di.GetFiles())
                {
                    File.Delete(fi.FullName);
                }
                return null;
            }

            string strSessionDirectoryName = null;

            // The oldest creation time starts at now and the newest write time starts at the
            // DateTime minimum, so any real file moves each bound. An empty folder leaves the name
            // null and returns null.
            DateTime oldestCreationTime = DateTime.Now;
            DateTime newestModifiedTime = new DateTime();

            foreach (FileInfo fi in di.GetFiles())
            {
                fi.Refresh();
                if (oldestCreationTime > fi.CreationTime)
                    oldestCreationTime = fi.CreationTime;
                if (newestModifiedTime < fi.LastWriteTime)
                    newestModifiedTime = fi.LastWriteTime;
                // Rebuilt on every pass, so only the final value, covering all files, is used. Its
                // form is "<oldest> to <newest>" in sortable date-time format.
                strSessionDirectoryName = oldestCreationTime.ToString("s") + " to " + newestModifiedTime.ToString("s");
            }
            if (string.IsNullOrEmpty(strSessionDirectoryName))
                return null;

            // Colons are replaced with hyphens because Windows does not allow them in directory
            // names. The range is also kept in SSFile.InstallationFilesDateRange for other code to
            // read.
            SSFile.InstallationFilesDateRange = strSessionDirectoryName.Replace(":", "-");
            string strSessionDir = strPath + "\\" + SSFile.InstallationFilesDateRange;

			CreateDirectoryIfItDoesntExist(strSessionDir);

            // Only top-level files are moved, so earlier session folders stay where they are. A
            // same-named file already in the session folder is deleted first, so File.Move does
            // not fail.
            foreach (FileInfo fi in di.GetFiles())
            {
                string strNewPath = strSessionDir + "\\" + fi.Name;

                if (File.Exists(strNewPath))
                    File.Delete(strNewPath);

                File.Move(fi.FullName, strNewPath);
            }
            return strSessionDir;
        }
        #endregion
    }
}
