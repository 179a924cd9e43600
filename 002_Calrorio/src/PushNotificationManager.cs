/*
 * Receives, sends and stores the app's TelmeToPushNotification objects and keeps the delivery
 * channels running. A Windows push channel is created, its URI and expiry are kept in properties
 * backed by files, and the channel is registered with App.ServiceClient, whose completion event
 * sets the lobby's connection state. Incoming notices arrive three ways: raw channel payloads, hub
 * events, and XML files in a drop folder. Each becomes a TelmeToPushNotification handed to
 * App.LobbyPage on its dispatcher, and drop files are later acknowledged and moved into per-sender
 * chat storage or deleted. Outgoing chat and package notices go out through event-based service
 * calls whose completion handlers tell their sends apart by UserState. Nearly every path touches
 * App.LobbyPage or its Dispatcher, so the lobby page must exist before these methods run.
 */
using TelmeTo;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using System.Threading.Tasks;

using TelmeTo.ServiceReference;
using System.Windows;
using System.IO;

using EllaFen;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Threading;
using Calrorio;
using System.Security.Cryptography;



namespace Calrorio
{
    class PushNotificationManager
    {
        /// <summary>
        /// Backing field for PushChannelExpirationTime. default(DateTimeOffset) means the expiry is
        /// not known yet, and that is what makes the getter fall back to the stored file.
        /// </summary>
        public static DateTimeOffset _PushChannelExpirationTime = new DateTimeOffset();
        /// <summary>
        /// Cached channel URI. While it is empty, the PushNotificationChannelUri getter tries the
        /// stored file again on each read.
        /// </summary>
        private static string _PushNotificationChannelUri = String.Empty;
        /// <summary>
        /// Holds the channel created by RequestPushNotificationChannelUri, whose
        /// PushNotificationReceived event feeds the in-process handler below.
        /// </summary>
        private static PushNotificationChannel pushNotificationChannel = null;
        /// <summary>
        /// HandleDrop stamps this with local time for each notice it decodes. MinValue means
        /// nothing has arrived since start.
        /// </summary>
        public static DateTime LastPushNotificationReceived { get; set; } = DateTime.MinValue;
        /// <summary>
        /// True only when the last stamp is under 30 minutes old. Example: a drop handled 20
        /// minutes ago gives 20 &lt; 30, so true; at 31 minutes it is false; while the stamp is
        /// still MinValue the difference is enormous, so false.
        /// </summary>
        public static bool PushNotificationsActive => ((DateTime.Now - LastPushNotificationReceived).TotalMinutes < 30);
        /// <summary>
        /// Expire time of windows notification service channel
        /// </summary>
        public static DateTimeOffset PushChannelExpirationTime
        {
            get
            {
                // Reads the file only while the field is still default. A failed TryParse sets the
                // out field back to default, so an unparsable file is read again on every get
                // instead of being cached.
                if ((_PushChannelExpirationTime == default(DateTimeOffset)) && System.IO.File.Exists(PushNotificationChannelUriExpirationFile))
                {
                    DateTimeOffset.TryParse(App.LoadFileIntoString(PushNotificationChannelUriExpirationFile), out _PushChannelExpirationTime);
                }
                return _PushChannelExpirationTime;
            }
            set
            {
                _PushChannelExpirationTime = value;
                if (value != default(DateTimeOffset))
                {
                    // Only non-default values are persisted. Assigning default clears the field
                    // but leaves the file, so the next get reloads the old expiry from disk.
                    App.WriteStringToFile(value.ToString(), PushNotificationChannelUriExpirationFile);
                }
            }
        }

        /// <summary>
        /// Guards the single subscription of ServiceClient_SetupPushNotificationsCompleted in
        /// SetupPushNotifications. It is public, and setting it back to true would attach the
        /// handler a second time, so each completion would then be handled twice.
        /// </summary>
        public static bool FirstTime = true;
        /// <summary>
        /// Shared by SendMessage and SendChatMessage, so the chat completion handler is attached
        /// once, whichever of the two sends first.
        /// </summary>
        private static bool FirstMessage = true;
        /// <summary>
        /// Guards the veam handler, which is attached to the same SendPushNotificationCompleted
        /// event as the chat handler. Both handlers see every completion and each keeps only the
        /// ones whose UserState type it expects.
        /// </summary>
        private static bool FirstVeam = true;
        /// <summary>
        /// Serializes MovePushNotificationMessageToChatDirectory, which is reached both from
        /// HandleDrop and from the acknowledgement threads started by AcknowledgePushNotification.
        /// </summary>
        private static object LockObject = new object();

        /// <summary>
        /// Write file containing expire time
        /// </summary>
        private static string PushNotificationChannelUriExpirationFile => App.GetUserRootStoragePath() + @"/PushNotificationChannelUriExpirationFile.log";
        /// <summary>
        /// Both stored values live under the user root storage path as plain text, one value per
        /// file.
        /// </summary>
        private static string PushNotificationChannelUriFile => App.GetUserRootStoragePath() + @"/PushNotificationChannelUriFile.log";

        /// <summary>
        /// Push notification channel uri
        /// This must be passed so that TelmeTo can register the channel
        /// Local storage is used to store it in case of network failure
        /// </summary>
        public static string PushNotificationChannelUri
        {
            get
            {
                // Same lazy pattern as the expiry. If the file exists but is empty, the field
                // stays empty and the file is re-read on every get.
                if (String.IsNullOrEmpty(_PushNotificationChannelUri) && System.IO.File.Exists(PushNotificationChannelUriFile))
                {
                    _PushNotificationChannelUri = App.LoadFileIntoString(PushNotificationChannelUriFile);
                }
                return _PushNotificationChannelUri;
            }
            set
            {
                _PushNotificationChannelUri = value;
                // Null or empty values are not written, so the file keeps the previous URI and the
                // next get after clearing restores it.
                if (!String.IsNullOrEmpty(value))
                {
                    App.WriteStringToFile(value, PushNotificationChannelUriFile);
                }
            }
        }
        /// <summary>
        /// Create Windows push notification chanel
        /// </summary>
        /// <returns>Success/Failure</returns>
        public async static Task<bool> RequestPushNotificationChannelUri()
        {
            // Creates the channel, persists its URI and expiry through the properties, then
            // registers them with the service. On any exception it reports through the lobby's
            // Error state and returns false.
            try
            {

                PushNotificationManager.LogNotificationEvent("creating push notification channel...");
                // Connecting is shown first; the final state is set later by the setup completion
                // handler or by the catch below.
                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Connecting);
                pushNotificationChannel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                // Each successful call subscribes on the new channel object returned for this
                // call. The handler handles payloads while the app is running.
                pushNotificationChannel.PushNotificationReceived += PushNotificationChannel_PushNotificationReceived;
                // Assigning through the properties rather than the fields writes both values to
                // disk, so a later failure to create a channel can still report the cached URI and
                // expiry.
                PushNotificationManager.PushNotificationChannelUri = pushNotificationChannel.Uri;
                PushNotificationManager.PushChannelExpirationTime = pushNotificationChannel.ExpirationTime;
                LogNotificationEvent("...push notification channel created :" + PushNotificationChannelUri + " expires: " + PushChannelExpirationTime.ToString());
                // The result is that of SetupPushNotifications, which is true once the
                // registration request has been sent, not once the server has accepted it.
                return await SetupPushNotifications();
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                LogNotificationEvent("can not create push notification channel  :" + err);

                // When a URI is cached, err is replaced by a note about it, so the lobby shows
                // that note instead of the exception text. Example: no cache and message "X" gives
                // "X messaging may be delayed."; a cached, unexpired URI gives "using cached
                // channel uri. expires:... messaging may be delayed."
                if (!String.IsNullOrEmpty(PushNotificationChannelUri))
                {
                    err = "using cached channel uri.";
                    if (DateTimeOffset.Now > PushChannelExpirationTime)
                    {
                        err += " expired:" + PushChannelExpirationTime.ToString();
                    }
                    else
                    {
                        err += " expires:" + PushChannelExpirationTime.ToString();
                    }
                    LogNotificationEvent(err + " :" + PushNotificationChannelUri);
                }
                // Tested on ex.Message rather than err, because err may already have been replaced
                // by the cached-URI note.
                if (ex.Message.Contains("Element not found"))
                {
                    err += " can not recieve push notifications. ";
                }
                err += " messaging may be delayed.";

                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, err);
                return false;
            }
        }

        private static void PushNotificationChannel_PushNotificationReceived(PushNotificationChannel sender, PushNotificationReceivedEventArgs args)
        {
            try
            {
                //Note: must use type: raw in notification payload
                args.Cancel = true;
                String strMessage = args.RawNotification.Content;
                LogNotificationEvent("In-process WNS notification received");

                // Deserialize on background thread — XML parsing doesn't need UI thread
                TelmeToPushNotification pushNotification = DeserializePushNotificationXML(strMessage);

                // Null covers a missing, empty, truncated or invalid payload, and also a
                // PackageMessage without SenderUserID. The temporary file has already been removed
                // by then.
                if (pushNotification is null)
                {
                    LogNotificationEvent("In-process WNS: deserialization returned null");
                    return;
                }
                LogNotificationEvent("In-process WNS: type=" + pushNotification.NotificationType.ToString() + " status=" + pushNotification.Status.ToString());

                // Dispatch UI updates (HandleNotification, binding updates) to the UI thread
                Action act = () =>
                {
                    // LobbyList is tested inside the action, on the dispatcher thread, so the test
                    // reflects the lobby when the action runs, not when the payload arrived.
                    if (App.LobbyPage.LobbyList != null)
                    {
                        // Lobby is ready, handle directly
                        App.LobbyPage.HandleNotification(pushNotification);
                    }
                    else
                    {
                        // Lobby not ready yet, serialize to drop folder for later pickup
                        LogNotificationEvent("In-process WNS: LobbyList not ready, writing to drop folder");
                        // The "inproc_" prefix and a Ticks value make the file name; the file sits
                        // in the drop directory, where HandleDrop reads XML notices.
                        string xmlFile = App.GetDropDirectory() + @"\inproc_" + DateTime.Now.Ticks.ToString() + ".xml";
                        SerializePushNotificationToXMLFile(xmlFile, pushNotification);

                    }
                } ;

                // BeginInvoke only queues the action and returns, so exceptions thrown inside it
                // are not caught by the catch below.
                App.LobbyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PushNotificationChannel_PushNotificationReceived");
            }
            return;
        }

        private static TelmeToPushNotification DeserializePushNotificationXML(String xml)
        {
            // A subfolder of the user's temp path is used. A failure to create it is ignored here,
            // and the write below then runs against the missing folder.
            String strTempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Mitaren");
            try
            {
                if (!Directory.Exists(strTempDirectory))
                {
                    Directory.CreateDirectory(strTempDirectory);
                }
            }
            catch
            {
            }
            // Writing the payload to a file lets the single file-based deserializer, with its lock
            // and content checks, handle in-process payloads as well as drop files.
            String strXMLFile = System.IO.Path.Combine(strTempDirectory, "wns_" + DateTime.Now.Ticks.ToString() + ".xml");
            App.WriteStringToFile(xml, strXMLFile);
            TelmeToPushNotification pushNotification = DeserializePushNotificationXMLFile(strXMLFile);
            // The deserializer may already have deleted a bad file; File.Delete does not throw for
            // a missing file, so this call still returns true.
            DeleteFile(strXMLFile);
            return pushNotification;
        }
        /// <summary>
        /// Setup push notification wit TelmeTo
        /// Pass in the channel uri , calls the ServiceClient_SetupPushNotificationsCompleted event handler
        /// </summary>
        /// <returns>Success/Failure</returns>
        public async static Task<bool> SetupPushNotifications()
        {
            try
            {
                // Without an installation ID no request is sent and false is returned, so
                // RequestPushNotificationChannelUri reports failure even though the channel itself
                // was created.
                if (String.IsNullOrEmpty(App.InstallationID))
                {
                    PushNotificationManager.LogNotificationEvent("InstallationID is null... Will not call SetupPushNotifications");
                    return false;
                }
                if (FirstTime)
                {
                    App.ServiceClient.SetupPushNotificationsCompleted += ServiceClient_SetupPushNotificationsCompleted;
                    FirstTime = false;
                }
                PushNotificationManager.LogNotificationEvent("Calling SetupPushNotifications uri:: " + PushNotificationChannelUri + " expires: " + PushChannelExpirationTime.UtcDateTime);
                // Event-based async call: it returns at once and the outcome arrives in
                // ServiceClient_SetupPushNotificationsCompleted. The expiry is sent as UTC, for
                // example a local expiry at 12:00 +02:00 is sent as 10:00 UTC.
                App.ServiceClient.SetupPushNotificationsAsync(PushNotificationChannelUri, PushChannelExpirationTime.UtcDateTime, App.InstallationID, App.CurrentUserID);
                return true;
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the request land here; server-side
                // failures come back through the completion handler instead.
                App.PlaySound("error");
                PushNotificationManager.LogNotificationEvent("!!!SetupPushNotifications threw: " + ex.Message);
                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Text of the most recent setup outcome, written alongside each log entry in the
        /// completion handler.
        /// </summary>
        private static string SetupPushNotificationsResult;

        private static void ServiceClient_SetupPushNotificationsCompleted(object sender, SetupPushNotificationsCompletedEventArgs e)
        {
            // Three failure shapes, a transport error, a null result and a non-Success result,
            // each set the Error state. Only a Success result sets Connected.
            if (e.Error != null)
            {
                SetupPushNotificationsResult = "SetupPushNotifications error: " + e.Error.Message;  
                LogNotificationEvent(SetupPushNotificationsResult);

                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, e.Error.Message);
            }
            else
            {
                TelmeToDBResult result = e.Result;
                if (result == null)
                {
                    SetupPushNotificationsResult = "SetupPushNotifications error: result == null";
                    LogNotificationEvent(SetupPushNotificationsResult);
                    App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, "result == null");
                }
                else
                {
                    if (result.Results != TelmeToDBResults.Success)
                    {
                        SetupPushNotificationsResult = "SetupPushNotifications error: " + result.Message;
                        LogNotificationEvent(SetupPushNotificationsResult);

                        App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, result.Message);
                    }
                    else
                    {
                        SetupPushNotificationsResult = "SetupPushNotifications OK";
                        LogNotificationEvent(SetupPushNotificationsResult);
                        App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Connected);
                    }
                }
            }
        }

        /// <summary>
        /// Last outcome texts for chat sends and package sends respectively, each written together
        /// with its log entry.
        /// </summary>
        private static string SendPushNotificationMessageResult;
        private static string SendPushNotificationVeamResult;

        /// <summary>
        /// A chat message as SendMessage and SendChatMessage send it; the lobby shows it as a bubble
        /// (IsChatMessage).
        /// </summary>
        public static TelmeToPushNotification NewChatMessage(string strMessage)
        {
            // The "N" format gives 32 hexadecimal digits without hyphens. This ID is the key a hub
            // copy and the service copy of the same message share.
            return new TelmeToPushNotification { ID = Guid.NewGuid().ToString("N"), NotificationType = TelmeToPushNotification.NotificationTypeEnum.Message, Message = strMessage };
        }

        /// <summary>Whether the lobby takes the notification as a chat message (a bubble in the sender's chat room).</summary>
        public static bool IsChatMessage(TelmeToPushNotification pushNotification)
        {
            return pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.Message;
        }

        public static bool SendMessage(ChatRoomViewModel chatRoomViewModel, string strMessage)
        {
            try
            {
                // SendMessage sends to a chat room: the notice carries the room ID and the current
                // user's identity, and every ID listed by the room becomes a recipient.
                TelmeToPushNotification pushNotification = NewChatMessage(strMessage);
                pushNotification.ChatRoomID = chatRoomViewModel.ID;
                pushNotification.SenderInstallationID = App.InstallationID;
                pushNotification.SenderUserID = App.CurrentUserID;
                pushNotification.SenderEmail = App.CurrentUser.EmailAddress;
                pushNotification.SenderName = App.CurrentUser.Name;
                pushNotification.SenderAvatar = App.CurrentUser.Avatar;

                List<string> strList = new List<string>();
                // The room's IDs are copied into a new array, so later changes to LobbyListIDs do
                // not alter the notice being sent.
                foreach (string str in chatRoomViewModel.LobbyListIDs)
                {
                    strList.Add(str);
                }
                
                pushNotification.RecipientUserID = strList.ToArray();

                if (FirstMessage)
                {
                    App.ServiceClient.SendPushNotificationCompleted += ServiceClient_SendPushNotificationCompleted;
                }
                // Cleared after the check so that both SendMessage and SendChatMessage skip the
                // subscription from then on.
                FirstMessage = false;
                chatRoomViewModel.Sending = true;
                // The status and a Success result with "sending..." are filled in before sending,
                // so the local copies written below carry that provisional state until the
                // server's result replaces it.
                pushNotification.Status = TelmeToPushNotification.StatusEnum.PushNotificationSent;
                pushNotification.Result = new TelmeToDBResult();
                pushNotification.Result.Results = TelmeToDBResults.Success;
                pushNotification.Result.Message = "sending...";
                foreach (string recipientUserID in pushNotification.RecipientUserID)
                {
                    String strFile = App.GetChatStoragePath(null, null) + @"\" + recipientUserID;
                    App.CreateDirectoryIfItDoesntExist(strFile);
                    WritePushNotificationToFile(strFile + @"\" + pushNotification.ID + ".xml", pushNotification);
                }


                // The view model travels as UserState; the completion handler uses its type to
                // tell this send from package sends and to update the right view model.
                App.ServiceClient.SendPushNotificationAsync(pushNotification, chatRoomViewModel);
                return true;
            }
            catch (Exception ex)
            {
                chatRoomViewModel.Error = "error in SendMessage: " + ex.Message;
                return false;
            }
        }

        public static bool SendChatMessage(ChatViewModel chatViewModel, string strMessage)
        {
            try
            {
                // SendChatMessage differs from SendMessage: it stamps DateCreated in UTC, writes
                // no local copy, and also sends over the hub.
                TelmeToPushNotification pushNotification = NewChatMessage(strMessage);
                pushNotification.ChatRoomID = chatViewModel.ID;
                pushNotification.SenderInstallationID = App.InstallationID;
                pushNotification.SenderUserID = App.CurrentUserID;
                pushNotification.SenderEmail = App.CurrentUser.EmailAddress;
                pushNotification.SenderName = App.CurrentUser.Name;
                pushNotification.SenderAvatar = App.CurrentUser.Avatar;

                List<string> strList = new List<string>();
                foreach (string str in chatViewModel.LobbyListIDs)
                {
                    strList.Add(str);
                }
                
                pushNotification.RecipientUserID = strList.ToArray();

                if (FirstMessage)
                {
                    App.ServiceClient.SendPushNotificationCompleted += ServiceClient_SendPushNotificationCompleted;
                }
                FirstMessage = false;
                chatViewModel.Sending = true;
                pushNotification.Status = TelmeToPushNotification.StatusEnum.PushNotificationSent;
                pushNotification.DateCreated = DateTime.UtcNow;
                pushNotification.Result = new TelmeToDBResult();
                pushNotification.Result.Results = TelmeToDBResults.Success;
                pushNotification.Result.Message = "sending...";

                // Send via SignalR for real-time delivery (don't await - fire and forget)
                SendChatViaSignalR(pushNotification);

                // The ChatViewModel is the UserState, which the completion handler uses to reset
                // Sending on this view model.
                App.ServiceClient.SendPushNotificationAsync(pushNotification, chatViewModel);
                return true;
            }
            catch (Exception ex)
            {
                chatViewModel.Error = "error in SendChatMessage: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A chat message that came over the hub, handed to the lobby as the push notification it carries
        /// (the WCF copy of the same message has the same ID and is skipped as a duplicate).
        /// </summary>
        public static void HandleHubChatMessage(ChatMessageArgs args)
        {
            // A hub chat message becomes a Message-type notice with status Unread; RecipientUserID
            // is filled in by HandleHubNotification.
            HandleHubNotification(new TelmeToPushNotification
            {
                ID = args.MessageId,
                ChatRoomID = args.ChatRoomID,
                SenderUserID = args.SenderUserID,
                SenderEmail = args.SenderEmail,
                SenderName = args.SenderName,
                SenderAvatar = args.SenderAvatar,
                SenderInstallationID = args.SenderInstallationID,
                Message = args.Message,
                DateCreated = args.DateCreated,
                NotificationType = TelmeToPushNotification.NotificationTypeEnum.Message,
                Status = TelmeToPushNotification.StatusEnum.Unread
            });
        }

        /// <summary>
        /// A call request or call signal (Subject CallAccepted, WebRTCOffer, ...) that came over the hub,
        /// handed to the lobby as the meeting notification it carries.
        /// </summary>
        public static void HandleHubCallNotification(CallNotificationArgs args)
        {
            // A hub call signal becomes a Meeting-type notice with status Sent and no ChatRoomID;
            // its Subject carries the signal name.
            HandleHubNotification(new TelmeToPushNotification
            {
                ID = args.NotificationId,
                SenderUserID = args.SenderUserID,
                SenderEmail = args.SenderEmail,
                SenderName = args.SenderName,
                SenderAvatar = args.SenderAvatar,
                SenderInstallationID = args.SenderInstallationID,
                Subject = args.Subject,
                Message = args.Message,
                DateCreated = args.DateCreated,
                NotificationType = TelmeToPushNotification.NotificationTypeEnum.Meeting,
                Status = TelmeToPushNotification.StatusEnum.Sent
            });
        }

        private static void HandleHubNotification(TelmeToPushNotification pushNotification)
        {
            // Hub events are sent to this user only.
            pushNotification.RecipientUserID = new string[] { App.CurrentUserID };
            // With no lobby page the notice is dropped: nothing is queued or written to disk. The
            // action reads App.LobbyPage again when it runs on the dispatcher.
            App.LobbyPage?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => App.LobbyPage.HandleNotification(pushNotification)));
        }

        private static void SendChatViaSignalR(TelmeToPushNotification pushNotification)
        {
            try
            {
                // The hub client comes from the status page. When it is absent or not connected,
                // this method returns quietly and the service call in SendChatMessage still
                // carries the message.
                var client = App.StatusPage?._notificationClient;
                if (client == null || !client.IsConnected)
                    return;

                var args = new ChatMessageArgs
                {
                    MessageId = pushNotification.ID,
                    ChatRoomID = pushNotification.ChatRoomID,
                    SenderUserID = pushNotification.SenderUserID,
                    SenderEmail = pushNotification.SenderEmail,
                    SenderName = pushNotification.SenderName,
                    SenderAvatar = pushNotification.SenderAvatar,
                    SenderInstallationID = pushNotification.SenderInstallationID,
                    Message = pushNotification.Message,
                    DateCreated = pushNotification.DateCreated
                };

                // Send to each recipient except self
                foreach (object recipientObj in pushNotification.RecipientUserID)
                {
                    // Recipients are read as objects and converted with ToString; empty IDs and
                    // the current user are skipped. Example: recipients u1, u2 and the sender's
                    // own ID give two hub sends.
                    string recipientId = recipientObj?.ToString();
                    if (!string.IsNullOrEmpty(recipientId) && recipientId != App.CurrentUserID)
                    {
                        // The task is discarded, not awaited, so the catch below sees only
                        // exceptions thrown while the call is being started.
                        _ = client.SendChatMessageAsync(recipientId, args);
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogEvent("SendChatViaSignalR error: " + ex.Message);
            }
        }

        /// <summary>
        /// Send Message Push Notification completed event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event args</param>
        private static void ServiceClient_SendPushNotificationCompleted(object sender, SendPushNotificationCompletedEventArgs e)
        {
            // Exactly one of these casts succeeds for a chat send. Package sends carry an
            // SSPackage, so both are null and the handler returns at the first check.
            ChatRoomViewModel chatRoomViewModel = e.UserState as ChatRoomViewModel;
            ChatViewModel chatViewModel = e.UserState as ChatViewModel;
            try
            {
                if (chatRoomViewModel == null && chatViewModel == null)
                {
                    SendPushNotificationMessageResult = "SendPushNotificationMessage viewmodel is null:normal?";
                    return;
                }

                if (e.Error != null)
                {
                    SendPushNotificationMessageResult = "SendPushNotificationMessage error: " + e.Error.Message;
                    LogNotificationEvent(SendPushNotificationMessageResult);
                    if (chatRoomViewModel != null)
                    {
                        // The error text goes to SendingStatus and Sending is cleared, so the view
                        // shows the failure instead of an endless send.
                        chatRoomViewModel.SendingStatus = e.Error.Message;
                        chatRoomViewModel.Sending = false;
                    }
                    if (chatViewModel != null)
                    {
                        chatViewModel.SendingStatus = e.Error.Message;
                        chatViewModel.Sending = false;
                    }
                    return;
                }

                TelmeToPushNotification pushNotification = e.Result;
                // A null result has no text to show, so only the Sending flag is cleared.
                if (pushNotification == null)
                {
                    SendPushNotificationMessageResult = "SendPushNotificationMessage error: result null";
                    LogNotificationEvent(SendPushNotificationMessageResult);
                    if (chatRoomViewModel != null)
                        chatRoomViewModel.Sending = false;
                    if (chatViewModel != null)
                        chatViewModel.Sending = false;
                    return;
                }

                Action act = () =>
                {
                    App.LobbyPage.HandleNotification(pushNotification);
                } ;

                // The server's returned copy is handed to the lobby before its Result is checked,
                // so failed results also reach HandleNotification.
                App.LobbyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal,act);
                if (pushNotification.Result.Results != TelmeToDBResults.Success)
                {
                    SendPushNotificationMessageResult = "SendPushNotificationMessage error: " + pushNotification.Result.Message;
                    LogNotificationEvent(SendPushNotificationMessageResult);
                    if (chatRoomViewModel != null)
                        chatRoomViewModel.Sending = false;
                    if (chatViewModel != null)
                        chatViewModel.Sending = false;
                    return;
                }

                SendPushNotificationMessageResult = "SendPushNotificationMessage OK";
                if (chatRoomViewModel != null)
                    SerializePushNotificationToXMLFile(App.GetChatStoragePath(((object[])pushNotification.RecipientUserID)[0].ToString(), pushNotification.ID + ".xml"), pushNotification);
                if (chatViewModel != null)
                    chatViewModel.Sending = false;
                LogNotificationEvent(SendPushNotificationMessageResult);
                return;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                SendPushNotificationMessageResult = "Exception in ServiceClient_SendPushNotificationMessageCompleted:" + ex.Message;
                if (chatRoomViewModel != null)
                {
                    chatRoomViewModel.Sending = false;
                }
                if (chatViewModel != null)
                {
                    chatViewModel.Sending = false;
                }
                // The flags are reset first and the exception is then rethrown to whatever raised
                // the completion event.
                throw;
            }
        }

        public static TelmeToPushNotification GetPushNotificationForPackageListItem(SSPackageListItem packagelistitem)
        {
            // Builds a notice from a package list item for the lobby, addressed only to the
            // current user, with the package's owner as sender. Any exception is logged and null
            // is returned.
            try
            {

                var pushNotification = new TelmeToPushNotification();
                pushNotification.ID = packagelistitem.ID;
                pushNotification.DateCreated = packagelistitem.DateCreated;
                pushNotification.NotificationType = TelmeToPushNotification.NotificationTypeEnum.PackageMessage;

                pushNotification.Result = new TelmeToDBResult();
                pushNotification.Result.Results = TelmeToDBResults.Success;

                List<string> strList = new List<string>();
                strList.Add(App.CurrentUserID);
                pushNotification.RecipientUserID = strList.ToArray();
                pushNotification.SenderUserID = packagelistitem.OwnerID;
                pushNotification.SenderName = packagelistitem.OwnerName;
                // The avatar reference is built from the owner ID rather than taken from the list
                // item.
                pushNotification.SenderAvatar = "https://storage.example/" + packagelistitem.OwnerID + "/userprofile/Avatar.jpg";
                pushNotification.SenderEmail = packagelistitem.OwnerEmail;

                pushNotification.PackageID = packagelistitem.ID;
                // FullDownload picks the status: PackageFullDownloadComplete when set,
                // ThumbnailViewed otherwise.
                if (packagelistitem.FullDownload)
                    pushNotification.Status = TelmeToPushNotification.StatusEnum.PackageFullDownloadComplete;
                else
                    pushNotification.Status = TelmeToPushNotification.StatusEnum.ThumbnailViewed;

                // V and N exclude each other, and F and Q are added after them. Example: viewed,
                // follow-up, not fully downloaded gives "VF"; unviewed and fully downloaded gives
                // "NQ".
                pushNotification.Flags = string.Empty;
                if (packagelistitem.Viewed)
                    pushNotification.Flags += "V";
                if (!(packagelistitem.Viewed))
                    pushNotification.Flags += "N";
                if (packagelistitem.FollowUp)
                    pushNotification.Flags += "F";
                if (packagelistitem.FullDownload)
                    pushNotification.Flags += "Q";
                pushNotification.Subject = packagelistitem.Subject;
                pushNotification.Tag = packagelistitem.Tag;
                pushNotification.Thumbnail = packagelistitem.ThumbnailURL;
                return pushNotification;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "GetPushNotificationForPackageListItem");
                return null;
            }
        }

        public static bool SendVeam(SSPackage package, TelmeToPushNotification.StatusEnum status)
        {
            // SendVeam announces a package to its recipients. It sends to the service only for the
            // PushNotificationSent status, and it updates the lobby only when at least one
            // recipient ID was found.
            TelmeToPushNotification pushNotification = new TelmeToPushNotification();

            pushNotification.ID = package.ID;
            pushNotification.DateCreated = DateTime.Now;
            pushNotification.NotificationType = TelmeToPushNotification.NotificationTypeEnum.PackageMessage;
            pushNotification.Status = status;
            pushNotification.Result = new TelmeToDBResult();
            pushNotification.Result.Results = TelmeToDBResults.Success;
            pushNotification.Result.Message = status.ToString();
            List<string> strList = new List<string>();
            foreach (TelmeToUser user in package.Recipients)
            {
                // Recipients with an ID are used as they are. The others are looked up by email
                // address; a match is added to the contacts book and used, and an address with no
                // match gets no notice.
                if (!String.IsNullOrEmpty(user.ID))
                {
                    strList.Add(user.ID);
                }
                else
                {
                    TelmeToUser u = SSContact.GetContactFromEmailAddress(user.EmailAddress);
                    if (u != null)
                    {
                        App.ContactsBook.AddOrUpdateAddressBookEntry(new Contact(u), true);
                        strList.Add(u.ID);
                    }

                }
            }
            pushNotification.RecipientUserID = strList.ToArray();
            pushNotification.SenderInstallationID = App.InstallationID;
            pushNotification.SenderUserID = App.CurrentUserID;
            pushNotification.SenderName = App.CurrentUser.Name;
            pushNotification.SenderAvatar = App.CurrentUser.Avatar;
            pushNotification.SenderEmail = App.CurrentUser.EmailAddress;
            pushNotification.PackageID = package.ID;
            pushNotification.Status = TelmeToPushNotification.StatusEnum.PushNotificationSent;

            pushNotification.Subject = package.Subject;
            pushNotification.Tag = package.Tag;
            pushNotification.Thumbnail = package.Thumbnail;
            // Only the first of the package's channels is carried in the notice.
            if (package.Channels != null)
            {
                if (package.Channels.Count > 0)
                {
                    pushNotification.Channel = package.Channels[0];
                }

            }
            if (FirstVeam)
            {
                // Attached once; from then on this handler and the chat handler both receive every
                // SendPushNotificationCompleted event.
                App.ServiceClient.SendPushNotificationCompleted += ServiceClient_SendPushNotificationVeamCompleted;
            }
            FirstVeam = false;


            // Other statuses skip the service call and only update the lobby below.
            if (status == TelmeToPushNotification.StatusEnum.PushNotificationSent)
            {
                App.ServiceClient.SendPushNotificationAsync(pushNotification, package);
            }

            // With no resolved recipient IDs the lobby is left untouched; the existing comment
            // marks this as the email-only case.
            if (strList.Count == 0)
            {
                return true;   //for emails only
            }
            Action act = () =>
            {
                App.LobbyPage.HandleNotification(pushNotification);
            };
            App.LobbyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
            return true;
        }
        /// <summary>
        /// Send Veam Push Notification Completed event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event args</param>
        private static void ServiceClient_SendPushNotificationVeamCompleted(object sender, SendPushNotificationCompletedEventArgs e)
        {
            try
            {
                // Only completions whose UserState is an SSPackage belong here; chat completions
                // are turned away at this check.
                SSPackage package = e.UserState as SSPackage;
                if (package == null)
                {
                    SendPushNotificationMessageResult = "SendPushNotificationMessage package is null:normal?";
                    return;
                }

                if (e.Error != null)
                {
                    SendPushNotificationVeamResult = "SendPushNotificationVeam error: " + e.Error.Message;
                    LogNotificationEvent(SendPushNotificationVeamResult);
                    return;
                }

                TelmeToPushNotification pushNotification = e.Result;
                if (pushNotification == null)
                {
                    SendPushNotificationVeamResult = "SendPushNotificationVeam error: result null";
                    LogNotificationEvent(SendPushNotificationVeamResult);
                    return;
                }

                // As with chat sends, the lobby receives the server's copy before its Result is
                // checked.
                Action act = () =>
                {
                    App.LobbyPage.HandleNotification(pushNotification);
                };
                App.LobbyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);

                if (pushNotification.Result.Results != TelmeToDBResults.Success)
                {
                    SendPushNotificationVeamResult = "SendPushNotificationVeam error: " + pushNotification.Result.Message;
                    LogNotificationEvent(SendPushNotificationVeamResult);
                    return;
                }

                SendPushNotificationVeamResult = "SendPushNotificationVeam OK";
                // A successful copy is stored under the chat path of the first recipient and named
                // by the notification ID.
                SerializePushNotificationToXMLFile(App.GetChatStoragePath(((object[])pushNotification.RecipientUserID)[0].ToString(), pushNotification.ID + ".xml"), pushNotification);

                LogNotificationEvent(SendPushNotificationVeamResult);
                return;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                SendPushNotificationVeamResult = "Exception in ServiceClient_SendPushNotificationVeamCompleted:" + ex.Message;
                // Logged and recorded in SendPushNotificationVeamResult, then rethrown to the
                // event's raiser.
                throw;

            }
        }

        public static bool WritePushNotificationToFile(string strFileName, TelmeToPushNotification pushNotification)
        {
            // Serializes with DataContractSerializer into the given path. It returns true on
            // success and false after logging any exception, so callers continue either way.
            try
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate))
                {
                    new DataContractSerializer(typeof(TelmeToPushNotification)).WriteObject(fileStream, pushNotification);
                }
                return true;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                return false;
            }
        }

        public static bool MovePushNotificationMessageToChatDirectory(string strFilePath, string strSenderUserID, string strPushNotificationID)
        {
            // Moves a notice file into the sender's chat folder, named by its ID. It returns false
            // when the source is missing, the target falls outside chat storage, or the move
            // throws.
            lock (LockObject)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(strFilePath);
                    // A missing source is not an error. In HandleDrop, several non-self recipients
                    // each try the move, and only the first finds the file still there.
                    if (!fileInfo.Exists)
                    {
                        return false;
                    }

                    String strFileName = App.GetChatStoragePath(strSenderUserID, strPushNotificationID + ".xml");
                    // The target is built from sender and notification IDs taken from the file
                    // itself, so it is checked to lie inside the chat storage root before anything
                    // is deleted or moved.
                    if (!IsInChatStorage(strFileName))
                    {
                        App.LogEvent("MovePushNotificationMessageToChatDirectory: path outside chat storage: " + strFileName);
                        return false;
                    }
                    // File.Move throws when the destination exists, so an older copy with the same
                    // ID is removed first and the newest file wins.
                    if (System.IO.File.Exists(strFileName))
                    {
                        System.IO.File.Delete(strFileName);
                    }
                    System.IO.File.Move(strFilePath, strFileName);
                    return true;
                }
                catch (Exception ex)
                {
                    App.LobbyPage.LogEvent(ex.Message);
                    App.LogException(ex);
                    return false;
                }
            }
        }
       
        private static bool IsInChatStorage(string strPath)
        {
            string strBase = Path.GetFullPath(App.GetChatStoragePath(null, null)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        public string InitBackgroundTasksResult { get; set; }
public static async Task<bool> InitFirebaseOnly()
        {
            // Any previous listener is stopped before a new Firebase instance replaces it, so
            // repeated calls leave one listener running.
            firebase?.StopFirebaseListener();
            firebase = new Firebase();
            var result = await firebase.StartFirebaseListener();
            if (result)
            {
                LogNotificationEvent("Firebase listener started successfully");
                // Success sets Connected here; failure only logs and leaves the connection state
                // to the caller.
                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Connected);
            }
            else
            {
                LogNotificationEvent("Firebase listener failed to start");
            }
            return result;
        }

        /// <summary>
        /// Init push notification services with cascade failure:
        /// Firebase → WNS (Windows Notification Service) → SignalR (already running)
        /// </summary>
        public static async Task InitWithCascade()
        {
            // All channels are tried in turn: WNS is attempted even when Firebase connected, and
            // the hub is checked last. A failure in one is logged and does not stop the next.
            App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Connecting);

            bool anyConnected = false;

            // Try Firebase first
            LogNotificationEvent("Init: Attempting Firebase...");
            try
            {
                if (await InitFirebaseOnly())
                {
                    LogNotificationEvent("Init: Firebase connected");
                    anyConnected = true;
                }
                else
                {
                    LogNotificationEvent("Init: Firebase failed");
                }
            }
            catch (Exception ex)
            {
                LogNotificationEvent("Init: Firebase error: " + ex.Message);
            }

            LogNotificationEvent("Init: Attempting WNS...");
            try
            {
                // The push-triggered background task is registered before the channel is
                // requested; its result text is not examined.
                await InitBackgroundTasks();
                // A false result already set the Error state inside
                // RequestPushNotificationChannelUri; the block at the end overrides it if any
                // channel counted as connected.
                if (await RequestPushNotificationChannelUri())
                {
                    LogNotificationEvent("Init: WNS connected");
                    anyConnected = true;
                }
                else
                {
                    LogNotificationEvent("Init: WNS failed");
                }
            }
            catch (Exception ex)
            {
                LogNotificationEvent("Init: WNS error: " + ex.Message);
            }

            // Check if SignalR is already connected (it starts independently)
            var signalRClient = App.StatusPage?._notificationClient;
            // The hub client is only inspected here, never started; it connects on its own.
            if (signalRClient != null && signalRClient.IsConnected)
            {
                LogNotificationEvent("Init: SignalR already connected");
                anyConnected = true;
            }
            else
            {
                LogNotificationEvent("Init: SignalR not yet connected (will update state when ready)");
            }

            // If any channel connected, set lobby to Connected immediately
            if (anyConnected)
            {
                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Connected);
                LogNotificationEvent("Init: At least one channel connected");
            }
            else
            {
                // SignalR might connect shortly via its own background task
                LogNotificationEvent("Init: No channels connected yet — SignalR may still connect");
                App.LobbyPage.SetConnectionState(LobbyPage.ConnectionState.Error, "Push notifications connecting — SignalR may still connect");
            }
        }

        public static async Task<string> InitBackgroundTasks()
        {
            // Registers the single push-triggered task this code uses under a fixed name.
            return await InitBackgroundTask("NotificationTask");
        }

        public static async Task<string> InitBackgroundTask(string strTaskName)
        {
            try
            {
                // Background access is requested before registering, as Windows expects for
                // background tasks.
                var access = await BackgroundExecutionManager.RequestAccessAsync();
                int count = 0;
                // Every registered task is logged, and any with the same name is unregistered, so
                // re-running this method leaves one registration rather than piling up duplicates.
                foreach (var task in BackgroundTaskRegistration.AllTasks)
                {
                    var value = task.Value;
                    App.LogEvent("BackgroundTaskRegistration.AllTasks (" + (++count).ToString() + ") : " + value.Name + " " + value.TaskId.ToString() + " " + task.Key.ToString());
                    if (value.Name == strTaskName)
                    {
                        App.LogEvent("InitBackgroundTasks:Task already registered:" + strTaskName + "... unregistering");
                        // Passing false lets an instance that is already running finish instead of
                        // being cancelled.
                        value.Unregister(false);
                    }
                }
                var builder = new BackgroundTaskBuilder();
                builder.Name = strTaskName;
                builder.TaskEntryPoint = "MitarenUWPTasks.NotificationTask";
                // The trigger runs the task for raw push notifications that the in-process handler
                // has not cancelled.
                var trigger = new PushNotificationTrigger();
                builder.SetTrigger(trigger);

                // Only the newest registration is kept in newtask, with completion and progress
                // handlers attached.
                newtask = builder.Register();
                newtask.Completed += OnCompleted;
                newtask.Progress += OnProgress;
                App.LogEvent("InitBackgroundTasks: " + strTaskName + " registered");
                return strTaskName + " registered";
            }
            catch (Exception ex)
            {
                App.LogEvent("Exception in InitBackgroundTasks:" + strTaskName + "..." + ex.Message);
                // The exception text is returned in place of the success text, so callers can tell
                // failure only by the string's content.
                return ex.Message;
            }
        }

        static BackgroundTaskRegistration newtask;

        static void OnCompleted(IBackgroundTaskRegistration task, BackgroundTaskCompletedEventArgs args)
        {
        }
        private static void OnProgress(IBackgroundTaskRegistration task, BackgroundTaskProgressEventArgs args)
        {
            // Progress reports from the background task are passed to App.Beep with a marker
            // string.
            App.Beep("*********************************************************OnProgress");
        }

        /// <summary>
        /// The current Firebase listener, replaced on each InitFirebaseOnly call.
        /// </summary>
        internal static Firebase firebase;

        public static void LogNotificationEvent(string strStatus)
        {
            // Can be called from any thread: the action is queued on the lobby's dispatcher, where
            // it updates the status text, the lobby log and the app log in that order.
            Action act = () =>
            {
                App.LobbyPage.txtStatus.Text = strStatus;
                App.LobbyPage.LogEvent(strStatus);
                App.LogEvent(strStatus);
            };
            App.LobbyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }

        /// <summary>
        /// Lets one deserialization run at a time, whether it comes from an in-process payload or
        /// from a drop file.
        /// </summary>
        static readonly object deserializeLock = new object();

        public static bool DeleteFile(String strXMLFile)
        {
            // Deletes a file, returning false and logging on failure. A missing file does not
            // count as failure, because File.Delete does not throw for it.
            try
            {
                System.IO.File.Delete(strXMLFile);
                return true;
            }
            catch (Exception ex)
            {
                App.LogEvent("error deleting file in HandleDrop:" + ex.Message + " " + strXMLFile);
            }
            return false;
        }

        public static String SerializePushNotificationToXMLFile(String strXMLFile, TelmeToPushNotification pushNotification)
        {
            // Writes the notice with DataContractSerializer and returns the path, or null after
            // logging, so a caller such as SyncNotifications carries on with its next notice.
            try
            {
                DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(TelmeToPushNotification));
                using (System.IO.FileStream fileStream = new System.IO.FileStream(strXMLFile, System.IO.FileMode.OpenOrCreate))
                {
                    dataContractSerializer.WriteObject(fileStream, pushNotification);
                }
                return strXMLFile;
            }
            catch (Exception ex)
            {
                LogNotificationEvent("error in SerializeXMLFile: " + ex.Message);
                return null;
            }
        }

        public static TelmeToPushNotification DeserializePushNotificationXMLFile(String strPath)
        {
            // Checks, under the lock, that the file exists, is not empty, and ends in '>', then
            // deserializes it and applies per-type rules. A file that fails a check or throws is
            // deleted, except a missing file or a PackageMessage without a sender, for which null
            // is returned and the file is left as it is.
            TelmeToPushNotification pushNotification = new TelmeToPushNotification();
            lock (deserializeLock)
            {
                try
                {
                    // Check if file exists and has valid content
                    FileInfo fileInfo = new FileInfo(strPath);
                    if (!fileInfo.Exists)
                    {
                        LogNotificationEvent("File does not exist: " + strPath);
                        return null;
                    }

                    if (fileInfo.Length == 0)
                    {
                        LogNotificationEvent("File is empty (0 bytes): " + strPath);
                        DeleteFile(strPath);
                        return null;
                    }

                    // Validate XML content
                    string xmlContent = App.LoadFileIntoString(strPath);
                    // A cheap truncation check: content whose trimmed end is not '>' is treated as
                    // a partial write. Example: "<a><b" fails and is deleted, while "...</a>  "
                    // passes on to the serializer.
                    if (string.IsNullOrWhiteSpace(xmlContent) || !xmlContent.TrimEnd().EndsWith(">"))
                    {
                        LogNotificationEvent("File has incomplete XML content: " + strPath + " (length: " + xmlContent.Length + ")");
                        DeleteFile(strPath);
                        return null;
                    }

                    DataContractSerializer serializer = new DataContractSerializer(typeof(TelmeToPushNotification));
                    // Read-only access with FileShare.Read, so other readers of the same file are
                    // not blocked while it is parsed.
                    using (FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        pushNotification = serializer.ReadObject(fileStream) as TelmeToPushNotification;
                    }

                    // A failed cast to TelmeToPushNotification leaves null and throws here, which
                    // the catch logs and deletes like any other bad file.
                    if (string.IsNullOrEmpty(pushNotification.ID))
                    {
                        throw (new Exception("no ID"));
                    }
                    // Message needs both Message and SenderUserID, SystemMessage needs Message,
                    // and PackageMessage without a sender returns null. Other types pass with only
                    // an ID.
                    switch (pushNotification.NotificationType)
                    {
                        case TelmeToPushNotification.NotificationTypeEnum.Message:
                            if (string.IsNullOrEmpty(pushNotification.Message))
                            {
                                throw (new Exception("Message pushNotification with no Message"));
                            }
                            else if (string.IsNullOrEmpty(pushNotification.SenderUserID))
                            {
                                throw (new Exception("NotificationTypeEnum.Message: no SenderUserID"));
                            }
                            break;
                        case TelmeToPushNotification.NotificationTypeEnum.PackageMessage:

                            if (string.IsNullOrEmpty(pushNotification.SenderUserID))
                            {
                                // This null return does not delete the file; HandleDrop deletes it
                                // on null, and DeserializePushNotificationXML removes its
                                // temporary file.
                                return null;        //not all veams have this (one-time emails)
                            }
                            break;
                        case TelmeToPushNotification.NotificationTypeEnum.SystemMessage:
                            if (string.IsNullOrEmpty(pushNotification.Message))
                            {
                                throw (new Exception("System Message pushNotification with no Message"));
                            }
                            break;
                    }
                    return pushNotification;
                }
                catch (Exception ex)
                {
                    LogNotificationEvent("error in DeserializeXMLFile: " + ex.Message + " File: " + strPath);
                    
                    // Log detailed info about the problem file
                    string errorDetails = ex.Message;
                    // Details are collected in a nested try, because the file that failed may also
                    // fail to load; that failure is appended instead of escaping.
                    try
                    {
                        FileInfo fileInfo = new FileInfo(strPath);
                        errorDetails += " | File: " + strPath;
                        errorDetails += " | Size: " + fileInfo.Length + " bytes";
                        string content = App.LoadFileIntoString(strPath);
                        bool isXML = content.TrimStart().StartsWith("<");
                        errorDetails += " | IsXML: " + isXML;
                        errorDetails += " | ContentLength: " + content.Length;
                    }
                    catch (Exception innerEx)
                    {
                        errorDetails += " | LoadError: " + innerEx.Message;
                    }
                    
                    // Log to server
                    TelmeToStat stat = new TelmeToStat
                    {
                        StatType = "XMLDeserializeError",
                        Subject = "DeserializePushNotificationXMLFile",
                        Details = errorDetails,
                        Action = "error"
                    };
                    // The error is sent to the server as an XMLDeserializeError stat without
                    // waiting for the call, then the file is deleted.
                    App.ServiceClient.RecordStatAsync(stat);
                    
                    DeleteFile(strPath);
                }
                return null;
            }
        }

        /// <summary>
        /// Handle Drop of XML file
        /// </summary>
        /// <param name="strXMLFile">File name</param>
        /// <returns></returns>
        public static bool HandleDrop(string strXMLFile, bool bAlert = true)
        {
            // Processes one drop file: decodes it, passes it to the lobby or system message, then
            // acknowledges, moves or deletes it. It returns false for a missing file, a failed
            // decode, or a notice settled here by acknowledgement or move, and true otherwise.
            if (!(System.IO.File.Exists(strXMLFile)))
            {
                return false;
            }
            TelmeToPushNotification pushNotification = DeserializePushNotificationXMLFile(strXMLFile);
            if (pushNotification is null)
            {
                App.LogEvent("error handling drop of file: deserializer returned null ->" + strXMLFile);
                DeleteFile(strXMLFile);
                return false;
            }
            // Only successfully decoded notices update the activity time that
            // PushNotificationsActive reads.
            LastPushNotificationReceived = DateTime.Now;
            App.LobbyPage?.LogEvent("HandleDrop pushNotification : " + pushNotification.NotificationType.ToString() + " : " + pushNotification.Subject + " <-- " + pushNotification.Message);
                switch (pushNotification.NotificationType)
            {
                // Thumbnail and meeting notices are deleted at once; if the lobby list is not
                // ready, the notice is dropped without being shown.
                case TelmeToPushNotification.NotificationTypeEnum.Thumbnail:
                case TelmeToPushNotification.NotificationTypeEnum.Meeting:
                    if (App.LobbyPage.LobbyList != null)
                        App.LobbyPage.HandleNotification(pushNotification);

                    DeleteFile(strXMLFile);
                    break;
                case TelmeToPushNotification.NotificationTypeEnum.SystemMessage:
                    App.SystemMessage(pushNotification.Message);
                    DeleteFile(strXMLFile);
                    break;
                // Package notices keep their file; the acknowledgement further down moves it to
                // chat storage or deletes it.
                case TelmeToPushNotification.NotificationTypeEnum.PackageMessage:
                    if (App.LobbyPage.LobbyList != null)
                        App.LobbyPage.HandleNotification(pushNotification);
                    break;

                case TelmeToPushNotification.NotificationTypeEnum.Message:

                    if (App.LobbyPage.LobbyList != null)
                    {
                        App.LobbyPage.HandleNotification(pushNotification);
                    }


                    // show pushed messages so users can instantly acknoledge the messages
                    // but if we try to diplay all messages, users may quit the app
                    if ((DateTime.Now - pushNotification.DateCreated).TotalMinutes < 1440)
                    {
                        // Only messages under 24 hours (1440 minutes) old raise a balloon, and
                        // only when bAlert is set. Example: created 2 hours ago gives 120 < 1440,
                        // so a balloon is shown; created 2 days ago gives 2880, so none.
                        if (bAlert)
                        {
                            App.ShowNewMessageBalloon(pushNotification);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Each recipient entry is compared with the current user; an entry for the current
            // user leads to acknowledgement, and any other entry leads to moving the file into the
            // sender's chat folder.
            if (pushNotification.RecipientUserID != null)
            {
                foreach (object RecipientUserID in pushNotification.RecipientUserID)
                {
                    if ((string)RecipientUserID == App.CurrentUserID)
                    {

                        if (pushNotification.NotifiedInstallations != null)
                            foreach (object installationID in pushNotification.NotifiedInstallations)
                            {

                                // Installation entries have the form installation ID, hyphen, user
                                // ID, for example "abc-u1". A match means this installation was
                                // already notified, so the file is only filed away.
                                if (installationID.ToString() == App.InstallationID + "-" + App.CurrentUserID)
                                {
                                    MovePushNotificationMessageToChatDirectory(strXMLFile, pushNotification.SenderUserID, pushNotification.ID);
                                    return false;        //this push notification does not need to be processed further
                                }
                            }

                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.Message)
                        {
                            App.LobbyPage.LogEvent("pushNotification  Type=Message Status: " + pushNotification.Status.ToString() + " Message: " + pushNotification.Message);
                            // The file path goes with the acknowledgement, so a successful
                            // acknowledgement moves the message into the sender's chat folder.
                            AcknowledgePushNotification(pushNotification, TelmeToPushNotification.StatusEnum.PushNotificationReceived, strXMLFile);
                        }
                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.Thumbnail || pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.Meeting)
                        {
                            // No file path is passed, so a thumbnail or call file is never moved by the
                            // acknowledgement; it was already deleted in the switch above.
                            AcknowledgePushNotification(pushNotification, TelmeToPushNotification.StatusEnum.PushNotificationReceived, null);
                        }
                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.PackageMessage)
                        {
                            // The acknowledged status reflects the local package:
                            // PackageFullDownloadComplete when it is fully downloaded,
                            // ThumbnailViewed otherwise, including when the package is not found.
                            SSPackageListItem lobbyPackage = App.GetPackageListItem(pushNotification.PackageID, false);
                            TelmeToPushNotification.StatusEnum status = TelmeToPushNotification.StatusEnum.PushNotificationReceived;
                            if (lobbyPackage != null && lobbyPackage.FullDownload)
                            {
                                status = TelmeToPushNotification.StatusEnum.PackageFullDownloadComplete;
                            }
                            else
                            {
                                status = TelmeToPushNotification.StatusEnum.ThumbnailViewed;
                            }

                            App.LobbyPage.LogEvent("pushNotification Type=Veam Status: " + pushNotification.Status.ToString() + " Subject: " + pushNotification.Subject);
                            AcknowledgePushNotification(pushNotification, status, strXMLFile);
                            return false;
                        }
                    }
                    else
                    {
                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.Message)
                            App.LobbyPage.LogEvent("pushNotification FROM US  Type=Message Status: " + pushNotification.Status.ToString() + "Message: " + pushNotification.Message);
                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.PackageMessage)
                            App.LobbyPage.LogEvent("pushNotification FROM US Type=Veam Status: " + pushNotification.Status.ToString() + " Subject: " + pushNotification.Subject);
                        // Runs for every non-self recipient entry, usually a copy of the user's
                        // own sent notice; after the first move the file is gone, so later
                        // attempts return false.
                        MovePushNotificationMessageToChatDirectory(strXMLFile, pushNotification.SenderUserID, pushNotification.ID);
                    }
                }
            }
            // Reached when no path above settled the file; for a message acknowledged here, the
            // file move happens later on the acknowledgement thread.
            return true;
        }
        public static bool SyncNotifications(List<TelmeToPushNotification> pushNotifications)
        {
            // Writes every notice to the drop directory, where HandleDrop takes them up later. A
            // notice that fails to serialize returns null inside
            // SerializePushNotificationToXMLFile and does not stop the loop.
            try
            {
                foreach (TelmeToPushNotification pushNotification in pushNotifications)
                {
                    // Each notice is queued as a file in the drop folder to be picked up later by
                    // HandleDrop, named by its ID, so notices written within one clock tick do not
                    // share a file.
                    PushNotificationManager.SerializePushNotificationToXMLFile(App.GetDropDirectory() + @"\queued_" + pushNotification.ID + ".xml", pushNotification);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Acknowledge the notification to the server
        /// </summary>
        /// <param name="pushNotification">Push Notification object</param>
        /// <param name="status">New status</param>
        /// <returns>Server acknowledged</returns>
        public static bool AcknowledgePushNotification(TelmeToPushNotification pushNotification, TelmeToPushNotification.StatusEnum status, String strFilePath = null)
        {
            // The service call is synchronous, so it runs on a new background thread, and the
            // method returns true before the server answers. IsBackground lets the process exit
            // without waiting for it.
            new Thread(() =>
            {
                try
                {
                    var r = App.ServiceClient.AcknowledgePushNotification(pushNotification.ID, App.CurrentUserID, App.InstallationID, status);
                    if (r.Results == TelmeToDBResults.Success)
                    {
                        App.LobbyPage.LogEvent("AcknowledgePushNotification ok: " + status.ToString());
                        // On success the file, when a path was given, is moved into the sender's
                        // chat folder, under the same lock as other moves.
                        if (!String.IsNullOrEmpty(strFilePath))
                        {
                            MovePushNotificationMessageToChatDirectory(strFilePath, pushNotification.SenderUserID, pushNotification.ID);
                        }
                    }
                    else
                    {
                        App.LobbyPage.LogEvent("AcknowledgePushNotification returned:" + r.Message + " " + r.Results.ToString() + " status:" + status.ToString());
                        if (!String.IsNullOrEmpty(strFilePath))
                        {
                            // ObjectNotFound means the server has no such notice, so its file is
                            // deleted; other failures leave the file where it is.
                            if (r.Results == TelmeToDBResults.ObjectNotFound)
                            {
                                DeleteFile(strFilePath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.LogException(ex);
                }
            })
            { IsBackground = true }.Start();
            return true;
        }
    }
}
