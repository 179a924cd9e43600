/*
 * Shows a contact list beside a set of chat-room tabs whose headers are hidden, so picking a list
 * item decides which chat is visible, and turns push notifications into chat bubbles, call
 * signalling and package downloads. HandleNotification stores the sender in the address book and
 * queues HandleNotificationOnUiThread on the dispatcher. That method finds or opens the right tab,
 * adds bubbles, flags the sender and routes meeting subjects to static ChatRoomPage handlers.
 * SelectListItem ties the list, the tabs and CurrentChatRoomPage together and ends by requesting a
 * sort. SortLobbyList merges bursts of sort requests into one sort that runs 500 ms after the last
 * request. LogEvent writes timestamped lines, newest first, into an on-page log list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Drawing.Imaging;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Win32;
using TelmeTo;
using TelmeTo.ServiceReference;
using EllaFen;

namespace Calrorio
{
    public partial class LobbyPage : Page
    {
        /// <summary>
        /// Created on the first SortLobbyList call and reused after that. Each request stops and
        /// restarts it, so the sort runs only once 500 ms pass with no new request.
        /// </summary>
        private DispatcherTimer _sortDebounceTimer;
        /// <summary>
        /// Holds the OR of the select flags from every request in the current burst. The Tick
        /// handler clears it after the single sort it triggers.
        /// </summary>
        private bool _pendingSortSelectCurrentItem;

        private int SortOrder = 9999;

        // ── Handled meeting URL deduplication (WebRTC + HTTP paths) ──
        private static readonly HashSet<string> _handledMeetingUrls = new HashSet<string>();
        /// <summary>
        /// Chooses which of the three status icons SetConnectionState makes visible.
        /// </summary>
        public enum ConnectionState
        {
            Connecting,
            Connected,
            Error
        }
        public LobbyPage()
        {
            InitializeComponent();

            //// hide tabs 
            Style style = new Style();
            // The only setter in this style collapses every tab container, which hides the tab
            // headers. Tabs are switched from code through IsSelected or SelectedIndex, not by the
            // user clicking a header.
            style.Setters.Add(new Setter(Control.VisibilityProperty, Visibility.Collapsed));
            Tabs.ItemContainerStyle = style;
        }
        /// <summary>
        /// IsChecked is a nullable bool, so both an unchecked and an indeterminate (null) checkbox
        /// give false.
        /// </summary>
        public bool IsDiagnoticMode
        {
            get {
                if (chkDiagnosticMode.IsChecked == true) 
                { 
                    return true; 
                } 
                return false; 
            }
        }

        /// <summary>
        /// Same rule as IsDiagnoticMode: only an explicit true from the checkbox counts.
        /// </summary>
        public bool ShowOnlyUnviewed
        {
            get
            {
                if (chkShowOnlyUnviewed.IsChecked == true)
                {
                    return true;
                }
                return false;
            }
        }

        private LobbyList _LobbyList;
        /// <summary>
        /// Returns the field as it is, so the value is null until LoadLobbyListData or
        /// ClearLobbyList runs. HandleNotificationOnUiThread, SelectFirstListItem and
        /// GetFlaggedLobbyListItems check for that null first.
        /// </summary>
        public LobbyList LobbyList
        {
            get { 
                return _LobbyList; 
            }
        }

        /// <summary>
        /// Swaps in a new, empty list. It stays empty until LoadLobbyListData loads items into it.
        /// </summary>
        public void ClearLobbyList()
        {
            _LobbyList = new LobbyList();
        }
        /// <summary>
        /// Creates the list on first use and then loads items into it. bIncludeSelf is passed
        /// straight through, and chkShowSelf_Click supplies the checkbox state for it.
        /// </summary>
        public void LoadLobbyListData(bool bSelectCurrentItem = true, bool bIncludeSelf = false)
        {
            if (_LobbyList == null) { _LobbyList = new LobbyList(); }

            try
            {
                LobbyList.LoadLobbyListItems(bIncludeSelf);
            }
            catch (Exception ex)
            {
                // A failed load is logged and not rethrown. The list keeps whatever
                // LoadLobbyListItems left in it, and callers go on as if the load had worked.
                App.LogException(ex);
            }
        }
        /// <summary>
        /// Merges bursts of requests into one sort. Trace: calls at 0, 200 and 400 ms each stop and
        /// restart the timer, so Tick fires once at about 900 ms. If any of those calls passed
        /// true, that single sort also selects the current item.
        /// </summary>
        public void SortLobbyList(bool bSelectCurrentItem = false)
        {
            // The OR keeps a true from an earlier call in the burst even when later calls pass
            // false.
            _pendingSortSelectCurrentItem |= bSelectCurrentItem;

            if (_sortDebounceTimer == null)
            {
                _sortDebounceTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(500)
                };

                // The handler is attached only once, because this block runs only while the timer
                // is still null.
                _sortDebounceTimer.Tick += (s, e) =>
                {
                    // The timer is stopped first so it fires once per burst instead of every 500
                    // ms.
                    _sortDebounceTimer.Stop();

                    ExecuteSortLobbyList(_pendingSortSelectCurrentItem);

                    // Cleared after the sort is queued, so the next burst starts with no pending
                    // selection.
                    _pendingSortSelectCurrentItem = false;
                };
            }

            // Stop followed by Start restarts the 500 ms interval from now. This is what pushes
            // the sort back while requests keep coming.
            _sortDebounceTimer.Stop();
            _sortDebounceTimer.Start();
        }
        /// <summary>
        /// Chooses the item to keep selected. That is the open chat room's item, stamped with the
        /// current time, or else the first item of the sorted view. Returns without rebinding when
        /// no chat room is open and the view is empty.
        /// </summary>
        private void ExecuteSortLobbyList(bool bSelectCurrentItem)
        {
            LobbyListItem lobbyListItem;

            App.LogEvent("SortLobbyList");

            var sortView = LobbyList.SortedView;

            if (CurrentChatRoomPage != null && CurrentChatRoomPage.LobbyListItem != null)
            {
                lobbyListItem = CurrentChatRoomPage.LobbyListItem;
                // The open conversation's item gets the current time before the view is rebound.
                lobbyListItem.LastContact = DateTime.Now;
            }
            else
            {
                lobbyListItem = sortView
                    .Cast<LobbyListItem>()
                    .FirstOrDefault();

                if (lobbyListItem == null)
                    return;
            }

            // Rebinds the list to SortedView and optionally selects the chosen item again. It is
            // queued at Normal priority, so it runs after the dispatcher work already waiting.
            void Refresh()
            {
                LobbyItemsList.DataContext = LobbyList.SortedView;

                if (bSelectCurrentItem && lobbyListItem != null)
                {
                    // SelectListItem calls SortLobbyList again with no select flag. That queues
                    // one more sort 500 ms later, and because it passes false, the second sort
                    // does not select again, which ends the chain.
                    SelectListItem(lobbyListItem);
                }
            }

            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                (Action)Refresh
            );
        }
        /// <summary>
        /// Shows the loader, lets the UI update, then hands the selection to a background thread.
        /// That thread posts the actual work back to the dispatcher.
        /// </summary>
        private void LobbyList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                LobbyListItem item = button.DataContext as LobbyListItem;

                Loader.Visibility = Visibility.Visible;

                App.DoEventsWPF();

                // Create new Thread and start it
                Thread t = new Thread(async () =>
                {
                    // Because the thread's delegate is an async lambda, the thread ends at this
                    // first await. The rest of the delegate continues on a thread-pool thread.
                    await Task.Run(() => App.DoEvents());

                     

                    // Background priority makes the scroll, the selection and the hiding of the
                    // loader wait until higher-priority UI work such as rendering is done.
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Called when work is finished
                        LobbyLogList.ScrollIntoView(item);
                        // Selecting the item also shows its chat tab and sets CurrentChatRoomPage,
                        // which is used by the next line.
                        SelectListItem(item);

                        // ensure tab reflects current state of list 
                        CurrentChatRoomPage.ScrollToBottomOfList();

                        // Hides the loader that was shown before the thread started.
                        Loader.Visibility = Visibility.Collapsed;
                                                                          
                    }));
                });

                t.Start();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Does nothing while the list is unloaded or the page is hidden. Otherwise it selects the
        /// first flagged item, or only scrolls the open chat when no item is flagged.
        /// </summary>
        public void SelectFirstListItem()
        {
            try
            {
                if (LobbyList == null) { return; }

                // IsVisible is false while the page is not shown, for example when the main window
                // shows another page.
                if (!IsVisible) { return; }

                List<LobbyListItem> items = LobbyList.GetFlaggedLobbyListItems();

                // FirstOrDefault gives null for an empty flagged list, which leads to the
                // scroll-only branch.
                LobbyListItem item = items.FirstOrDefault();
                if (item != null)
                {
                    SelectListItem(item);
                }
                else
                {   
                    // ensure tab reflects current state of list 
                    CurrentChatRoomPage.ScrollToBottomOfList();
                }

            }
            catch (Exception ex)
            {

                // The error is reported three ways: the page log, App.Beep and the exception log.
                // It is not rethrown.
                string strMessage = "error in SelectFirstListTime :" + ex.Message;
                LogEvent(strMessage);
                App.Beep(strMessage);
                App.LogException(ex);
            }
        }
        /// <summary>
        /// Wraps the contact in a new LobbyListItem. Whether the list finds it depends on how
        /// LobbyListItem compares for equality, because SelectListItem looks it up with IndexOf.
        /// </summary>
        public void SelectListItem(Contact contact)
        {
            LobbyListItem item = new LobbyListItem(contact);
            SelectListItem(item);
        }
        /// <summary>
        /// Selects the item in the list, shows its chat tab (opening one if needed), clears its
        /// notification flag, copies the page and last notification from the tab's view model, then
        /// requests a debounced sort.
        /// </summary>
        private void SelectListItem(LobbyListItem lobbylistitem)
        {
            try
            {
                if (lobbylistitem == null) { return; }

                // IndexOf returns -1 when the item is not in Items. Setting SelectedIndex to -1
                // clears the list selection, but the chat tab below is still opened and shown.
                int myIndex = LobbyItemsList.Items.IndexOf(lobbylistitem);
                if (LobbyItemsList.SelectedIndex != myIndex)
                {
                    LobbyItemsList.SelectedIndex = myIndex;
                }


                // bOpenNew defaults to true, so a tab is created when none matches the item's ID.
                TabItem tabItem = GetTabForChatRoom(lobbylistitem);

                // Chat tabs keep their ChatViewModel in Tag. Error tabs have no Tag, so the cast
                // gives null and CurrentChatRoomPage is left unchanged.
                ChatViewModel chatViewModel = tabItem.Tag as ChatViewModel;

                // With the headers collapsed, setting IsSelected is the way a chat is brought into
                // view.
                tabItem.IsSelected = true;


                // Clear the notification flag
                lobbylistitem.NotificationFlag = false;

                // Ensure LastNotification is properly set
                if (chatViewModel != null)
                {
                    // Ensure ChatRoomPage is set properly first
                    CurrentChatRoomPage = chatViewModel.ChatRoomPage;

                    // Ensure LastNotification is properly set
                    lobbylistitem.LastNotification = chatViewModel.LastNotification;
                }

                // Passes no select flag, so the sort this triggers does not call back into
                // SelectListItem.
                SortLobbyList();

                // Brings the chosen item into view first; the next call then brings the first item
                // into view.
                LobbyItemsList.ScrollIntoView(lobbylistitem);
                LobbyItemsList.ScrollIntoView(LobbyItemsList.Items[0]);

            }
            catch (Exception ex)
            {
                // Besides logging, the full exception text is shown to the user in a message
                // window.
                App.LogException(ex);
                MessageWindow.ShowMessageWindow(ex.ToString());
            }
        }

        /// <summary>
        /// Sets up one TransformGroup that both Tabs and LobbyItemsList render through. It animates
        /// skew from -6 to 0 degrees on both axes and rotation from 3 to 0 degrees, each over one
        /// second, and fades the page in from opacity 0 to 1. The translate and scale parts stay at
        /// their identity values.
        /// </summary>
        private void StartAnimation()
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(1000.0));
            var transformGroup = new TransformGroup();
            var rotateTransform = new RotateTransform();
            transformGroup.Children.Add(rotateTransform);
            var skewTransform = new SkewTransform(0.0, 0.0);
            var skewAnimation = new DoubleAnimation(-6, 0, duration);
            transformGroup.Children.Add(skewTransform);

            var translateTransform = new TranslateTransform(0.0, 0.0);
            transformGroup.Children.Add(translateTransform);
            var scaleTransform = new ScaleTransform();

            transformGroup.Children.Add(scaleTransform);

            Tabs.RenderTransform = transformGroup;
            // Both controls get the same TransformGroup instance, so each animation below moves
            // them together.
            LobbyItemsList.RenderTransform = transformGroup;

            var rotateAnimation = new DoubleAnimation(3, 0, duration);
            var scaleAnimation = new DoubleAnimation(ActualWidth, 0, duration);

            var heightAnimation = new DoubleAnimation(ActualHeight, 0, duration);

            // The same animation object drives AngleX and AngleY, so both skew angles move in
            // step.
            skewTransform.BeginAnimation(SkewTransform.AngleXProperty, skewAnimation);
            skewTransform.BeginAnimation(SkewTransform.AngleYProperty, skewAnimation);

            // Create a second DoubleAnimation to drive the rotation.
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);

            var opacityAnimation = new DoubleAnimation(0,1, duration);
            // Opacity starts at 0, so the page flashes transparent each time this runs.
            BeginAnimation(Page.OpacityProperty, opacityAnimation);

        }

        /// <summary>
        /// Queues at Background priority the animation, scrolling to the selected item, selecting
        /// it again (which opens its tab), scrolling the chat and hiding the loader.
        /// </summary>
        private void AnimateSelectedListItem()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                StartAnimation();

                LobbyListItem item = LobbyItemsList.SelectedItem as LobbyListItem;
                LobbyLogList.ScrollIntoView(item);
                SelectListItem(item);

                // ensure tab reflects current state of list 
                CurrentChatRoomPage.ScrollToBottomOfList();

                Loader.Visibility = Visibility.Collapsed;
            }));
        }

        public bool HandlePackageUpdate(TelmeTo.SSPackageListItem packagelistitem)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                throw;
            }

        }



        /// <summary>
        /// Can be called from any thread. The contact is built and added to the address book on the
        /// calling thread. The rest is queued on the dispatcher and this method returns without
        /// waiting, so the bool from HandleNotificationOnUiThread is discarded.
        /// </summary>
        public void HandleNotification(TelmeToPushNotification pushNotification)
        {
            // Build a Contact from the notification sender info
            var contact = new Contact();
            contact.EmailAddress = pushNotification.SenderEmail;
            contact.Name = pushNotification.SenderName;
            contact.ID = pushNotification.SenderUserID;
            // LastContact is set to the time the notification is handled, not to the
            // notification's own creation time.
            contact.LastContact = DateTime.Now;

            // Add to local address book for future name lookups
            if (App.ContactsBook != null)
            {
                App.ContactsBook.AddAddressBookEntry(contact);
            }


            // Process the notification on the UI thread
            var act = new Action(() =>
            {
                HandleNotificationOnUiThread(pushNotification);
            });
            // BeginInvoke returns at once. Notifications queued at the same priority are handled
            // on the UI thread in the order they arrived.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, act);

        }

        /// <summary>
        /// Returns false when the notification is skipped or handling fails, and true otherwise,
        /// including when a package is skipped on purpose.
        /// </summary>
        private bool HandleNotificationOnUiThread(TelmeTo.ServiceReference.TelmeToPushNotification pushNotification)
        {
            try
            {
                if (_LobbyList == null)
                {
                    return false;
                }

                // Only notifications with exactly one recipient are handled. A missing list, an
                // empty list or a list with two or more IDs makes the method return false.
                if (pushNotification.RecipientUserID == null || pushNotification.RecipientUserID.Count() != 1)
                {
                    return false;
                }

                // A null recipient entry is rejected here, so the ToString below cannot be called
                // on null.
                if (pushNotification.RecipientUserID[0] == null)
                {
                    return false;
                }
                string strRecipient = pushNotification.RecipientUserID[0].ToString();

                // With exactly one recipient, Contains is the same as comparing that single ID
                // with the current user.
                bool bToUs = pushNotification.RecipientUserID.Contains(App.CurrentUserID);
                bool bFromUs = pushNotification.SenderUserID == App.CurrentUserID;

                var owner = pushNotification.SenderUserID;

                // The sender lookup passes true and the recipient lookup passes false. Either may
                // return null, and the log line below then reports the raw ID in place of a name.
                LobbyListItem lobbyListOwner = this.LobbyList.LookupLobbyListItem(owner, true);
                LobbyListItem lobbyListItemRecipient = this.LobbyList.LookupLobbyListItem(strRecipient, false);

                // Only messages that we sent or that are addressed to us go further.
                if (!bToUs && !bFromUs)
                {
                    LogEvent("NOT handling VEAM notification.... user not sender or in recipients list");
                    return false;
                }

                // Chooses the tab. A message to ourselves uses the recipient's item, which is also
                // us. An incoming message uses the sender's item and an outgoing one the
                // recipient's item. Example: user B sends to us (A), so bToUs is true, bFromUs is
                // false, and B's tab is used.
                TabItem tabItem;

                /// add to tab list 
                if (bFromUs == true && bToUs == true)
                {
                    // this is a message from ourself, lets create a tam item in the chat room
                    tabItem = GetTabForChatRoom(lobbyListItemRecipient);
                }
                else if (bToUs)
                {
                    // this is another user sending us a message,lets create a tab item for them in the chat room
                    tabItem = GetTabForChatRoom(lobbyListOwner);
                }
                else
                {
                    // this is us sending another user a message,lets create a tab item for them in the chat room
                    tabItem = GetTabForChatRoom(lobbyListItemRecipient);
                }
                // Built on the UI thread and sent to the page log. It shows status, type, and
                // names, or raw IDs when a lookup failed.
                string strLog = "HandleNotification status: " + pushNotification.Status.ToString() + " type:" + pushNotification.NotificationType.ToString();
                if (lobbyListOwner != null) { strLog = strLog + " sender: " + lobbyListOwner.Name; }
                else strLog = strLog + " sender null: " + pushNotification.SenderUserID;

                if (lobbyListItemRecipient != null) { strLog = strLog + " recipient: " + lobbyListItemRecipient.Name; }
                else strLog = strLog + " recipient null: " + strRecipient;

                LogEvent(strLog);

                if (tabItem != null)
                {
                    // Error tabs carry no ChatViewModel, so every bubble, flag and status update
                    // below is skipped for them.
                    ChatViewModel model = tabItem.Tag as ChatViewModel;

                    if (model != null)
                    {
                        // An incoming chat bubble is added at once from the notification's own
                        // fields. The ID falls back to a new GUID without dashes, and the creation
                        // time is converted to UTC.
                        if (PushNotificationManager.IsChatMessage(pushNotification) && bToUs && !bFromUs)
                        {
                            // Incoming chat message — show the bubble immediately before fetching
                            var chatMsg = new ChatMessage
                            {
                                ID = pushNotification.ID ?? Guid.NewGuid().ToString("N"),
                                SenderID = pushNotification.SenderUserID,
                                SenderName = pushNotification.SenderName ?? "Unknown",
                                Text = pushNotification.Message ?? string.Empty,
                                Timestamp = pushNotification.DateCreated.ToUniversalTime(),
                                Type = ChatMessageType.Text,
                                IsRead = false
                            };
                            model.ReceiveMessage(chatMsg);
                        }

                        // An incoming package appears as a link bubble. Its ID is "veam-" plus the
                        // PackageID, or the notification ID when PackageID is null. The text
                        // prefers Subject over Message, and the thumbnail is kept in
                        // ReferenceType.
                        if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.VEAM && bToUs && !bFromUs)
                        {
                            // Incoming VEAM package notification — show as a chat bubble
                            var veamMsg = new ChatMessage
                            {
                                ID = "veam-" + (pushNotification.PackageID ?? pushNotification.ID),
                                SenderID = pushNotification.SenderUserID,
                                SenderName = pushNotification.SenderName ?? "Unknown",
                                Text = pushNotification.Subject ?? pushNotification.Message ?? string.Empty,
                                Timestamp = pushNotification.DateCreated.ToUniversalTime(),
                                Type = ChatMessageType.VeamLink,
                                ReferenceID = pushNotification.PackageID,
                                ReferenceType = pushNotification.Thumbnail,
                                IsRead = false
                            };
                            model.ReceiveMessage(veamMsg);
                        }

                        // Also true for a message to ourselves, so that case flags and stamps the
                        // sender's item as well.
                        if (bToUs)
                        {
                            lobbyListOwner.NotificationFlag = true;
                            lobbyListOwner.LastContact = DateTime.Now;

                            // Lets the welcome page refresh the user information after the sender
                            // was flagged.
                            App.WelcomePage.UpdateUserInfo();

                            LogEvent(string.Format("ToUs: sender={0}, type={1}, status={2}", pushNotification.SenderUserID, pushNotification.NotificationType, pushNotification.Status));

                            // Update single item only
                            if (pushNotification.SenderUserID != App.CurrentUserID
                                && PushNotificationManager.IsChatMessage(pushNotification)
                                && pushNotification.Status == TelmeToPushNotification.StatusEnum.Unread)
                            {
                                // The balloon appears only for an unread chat message from another
                                // user.
                                LogEvent("ShowNewMessageBalloon: calling for " + (lobbyListOwner?.Name ?? "null"));
                                App.ShowNewMessageBalloon(lobbyListOwner, pushNotification);

                                // When a chat message is also a VEAM notification, both sort calls
                                // fall within the 500 ms window and give a single sort.
                                SortLobbyList();
                            }

                            if (pushNotification.NotificationType == TelmeToPushNotification.NotificationTypeEnum.VEAM)
                            {
                                SortLobbyList();
                            }
                        }

                        // Our own send comes back from the server. Its Result message, or null
                        // when Result is null, replaces the view model's error text.
                        if (bFromUs)
                        {
                            // Show error from server response if any
                            model.Error = pushNotification.Result?.Message;

                            // Chat message send confirmed by server — clear sending indicator
                            if (PushNotificationManager.IsChatMessage(pushNotification))
                            {
                                // Clears the sending indicator only for chat messages; other types
                                // sent by us leave it as it is.
                                model.Sending = false;
                            }
                        }
                    }
                }
                else
                {
                    LogEvent("tabItem is null");
                }

                // Runs after the tab work above, for every type of notification that got past the
                // recipient checks.
                switch (pushNotification.NotificationType)
                {
                    case TelmeToPushNotification.NotificationTypeEnum.Meeting:
                        // Only meeting notifications from another user to us are handled; any
                        // other combination does nothing here.
                        if (bToUs && !bFromUs)
                        {
                            // Reject stale meeting notifications (>5 min old)
                            TimeSpan notifAge = DateTime.UtcNow - pushNotification.DateCreated;
                            // Age is the UTC now minus DateCreated, and DateTime subtraction
                            // ignores Kind, so DateCreated has to hold UTC for this to be right.
                            // Example: created 10:00, now 10:06, 6 minutes is more than 5, so the
                            // notification is dropped.
                            if (notifAge.TotalMinutes > 5)
                                break;

                            // ── WebRTC signaling messages (routed via Subject) ──
                            string subject = pushNotification.Subject ?? "";

                            // Each signalling subject is passed to a static ChatRoomPage handler.
                            // The display name falls back to the sender's email when SenderName is
                            // null.
                            if (subject == "CallAccepted")
                            {
                                string calleeName = pushNotification.SenderName ?? pushNotification.SenderEmail;
                                App.LogEvent("[WebRTC] LobbyPage: received CallAccepted from " + calleeName);
                                // Reports that the other side accepted the call, identified by its
                                // display name.
                                ChatRoomPage.HandleCallAccepted(calleeName);
                            }
                            else if (subject == "CallHangup")
                            {
                                string remoteName = pushNotification.SenderName ?? pushNotification.SenderEmail;
                                App.LogEvent("[WebRTC] LobbyPage: received CallHangup from " + remoteName);
                                // Reports that the other side hung up.
                                ChatRoomPage.HandleCallHangup(remoteName);
                            }
                            else if (subject == "CallDeclined")
                            {
                                string declinerName = pushNotification.SenderName ?? pushNotification.SenderEmail;
                                App.LogEvent("[WebRTC] LobbyPage: received CallDeclined from " + declinerName);
                                // Reports that the other side declined the call.
                                ChatRoomPage.HandleCallDeclined(declinerName);
                            }
                            else if (subject == "CallReceived")
                            {
                                string calleeName = pushNotification.SenderName ?? pushNotification.SenderEmail;
                                App.LogEvent("[WebRTC] LobbyPage: received CallReceived from " + calleeName);
                                // This is the acknowledgement the other side sends after it shows
                                // our call request, built the same way as the ack further down.
                                ChatRoomPage.HandleCallReceived(calleeName);
                            }
                            else if (subject == "WebRTCOffer")
                            {
                                // For offers and answers, the signal ID is carried in Message,
                                // with an empty string when that is null.
                                string signalId = pushNotification.Message ?? "";
                                string fromUser = pushNotification.SenderUserID;
                                App.LogEvent(string.Format("[WebRTC] LobbyPage: received WebRTCOffer from user={0}, signalId={1}, age={2:F1}s",
                                    fromUser, signalId, notifAge.TotalSeconds));
                                ChatRoomPage.HandleWebRTCOffer(signalId, fromUser, pushNotification.SenderName ?? pushNotification.SenderEmail);
                            }
                            else if (subject == "WebRTCAnswer")
                            {
                                string signalId = pushNotification.Message ?? "";
                                App.LogEvent(string.Format("[WebRTC] LobbyPage: received WebRTCAnswer, signalId={0}, age={1:F1}s",
                                    signalId, notifAge.TotalSeconds));
                                // Unlike an offer, an answer passes on only the signal ID.
                                ChatRoomPage.HandleWebRTCAnswer(signalId);
                            }
                            else
                            {
                                // Reject stale meeting balloons (>2 min old)
                                TimeSpan balloonAge = DateTime.UtcNow - pushNotification.DateCreated;
                                // Any other subject counts as a call invitation and must be under
                                // 2 minutes old. Example: a notification 3 minutes old passes the
                                // 5-minute check but is dropped here.
                                if (balloonAge.TotalMinutes > 2)
                                    break;

                                // ── Meeting URL: initiate incoming call notification ──
                                string meetingUrl = pushNotification.ID ?? "";
                                // Add returns false for an ID already in the static set, so a
                                // repeat of the same invitation is dropped. The set is shared by
                                // every LobbyPage and is not cleared in this class. An empty ID
                                // skips the check and is handled each time.
                                if (!string.IsNullOrEmpty(meetingUrl) && !_handledMeetingUrls.Add(meetingUrl))
                                    break;

                                // Simultaneous call: both sides dialed each other at the same time.
                                // Tie-break by user ID: higher ID wins as caller.
                                if (ChatRoomPage.HasActiveOutgoingCallTo(pushNotification.SenderUserID))
                                {
                                    // The name is used only in the log lines of the tie-break.
                                    string senderName = pushNotification.SenderName ?? pushNotification.SenderEmail;

                                    // Break the tie deterministically: person with larger user ID wins as caller.
                                    // String comparison is stable — both machines compute the same result.
                                    bool weWin = string.Compare(App.CurrentUserID, pushNotification.SenderUserID, StringComparison.Ordinal) > 0;

                                    // Example: our ID "b7" and the sender's "a3" give a positive
                                    // ordinal result, so we win, while the other machine compares
                                    // "a3" with "b7", gets a negative result and gives way.
                                    // Ordinal order goes by character, not by number, so "9" sorts
                                    // above "10". Equal IDs would leave both sides losing.
                                    if (weWin)
                                    {
                                        App.LogEvent("[WebRTC] Simultaneous call with " + senderName + " — we win as caller, flushing offer");
                                        // The winner treats the crossing invitation as acceptance
                                        // of its own outgoing call.
                                        ChatRoomPage.HandleCallAccepted(senderName);
                                    }
                                    else
                                    {
                                        // Their outgoing call wins — cancel our call.
                                        App.LogEvent("[WebRTC] Simultaneous call with " + senderName + " — we become recipient, cancelling our call");
                                        ChatRoomPage.CancelActiveCall();
                                    }
                                    // After the tie-break there is no bubble, balloon or
                                    // acknowledgement for this invitation.
                                    break;
                                }

                                // Ordinary incoming call. The request is saved, shown as a bubble
                                // when the caller's tab is open, shown as a balloon, and
                                // acknowledged to the caller.
                                try
                                {
                                    string callerUserId = pushNotification.SenderUserID;
                                    string callerName = pushNotification.SenderName ?? pushNotification.SenderEmail;

                                    // Store as a properly typed chat message so app restart restores the bubble
                                    var conv = ChatConversation.Load(callerUserId, callerName);
                                    // Message defaults to "Video call from" plus the name, and the
                                    // caller's avatar goes in ReferenceType.
                                    var callMsg = new ChatMessage
                                    {
                                        SenderID = callerUserId,
                                        SenderName = callerName,
                                        Text = pushNotification.Message ?? "Video call from " + callerName,
                                        Type = ChatMessageType.CallRequest,
                                        ReferenceType = pushNotification.SenderAvatar
                                    };
                                    conv.AddMessage(callMsg);

                                    // Show the CallRequest bubble directly on the correct ChatViewModel,
                                    // independent of what room is open in the UI.
                                    var lobbyListItem = this.LobbyList.LookupLobbyListItem(callerUserId, false);
                                    // bOpenNew is false here, so a call from someone with no open
                                    // tab only gets a saved message and a balloon, not a bubble.
                                    var callTabItem = lobbyListItem != null ? GetTabForChatRoom(lobbyListItem, false) : null;
                                    if (callTabItem != null)
                                    {
                                        var vm = callTabItem.Tag as ChatViewModel;
                                        if (vm != null)
                                        {
                                            // Mark any existing CallRequest bubbles as expired first
                                            // so the new one immediately looks active
                                            foreach (var existing in vm.Messages)
                                            {
                                                // Every earlier call-request bubble in the
                                                // conversation is forced to expire, so only the
                                                // newest one looks active.
                                                if (existing.Type == ChatMessageType.CallRequest)
                                                    existing.ForceExpired = true;
                                            }

                                            var newVm = new ChatMessageViewModel(callMsg);
                                            vm.Messages.Add(newVm);
                                            // ChatRoomPage may be null on the view model, in which
                                            // case no scroll happens.
                                            vm.ChatRoomPage?.ScrollToBottom();
                                        }
                                    }

                                    // Show balloon notification on top of the bubble
                                    App.ShowIncomingCallBalloon(pushNotification);

                                    // Send async ACK back to caller (best-effort)
                                    // so the caller's app knows we received the CallRequest
                                    try
                                    {
                                        // The ack has a single recipient and the Meeting type, so
                                        // it passes the one-recipient check on the caller's side
                                        // and reaches the CallReceived branch there.
                                        var ack = new TelmeToPushNotification
                                        {
                                            ID = Guid.NewGuid().ToString("N"),
                                            SenderInstallationID = App.InstallationID,
                                            SenderUserID = App.CurrentUserID,
                                            SenderEmail = App.CurrentUser.EmailAddress,
                                            SenderName = App.CurrentUser.Name,
                                            RecipientUserID = new string[] { callerUserId },
                                            NotificationType = TelmeToPushNotification.NotificationTypeEnum.Meeting,
                                            Subject = "CallReceived",
                                            DateCreated = DateTime.UtcNow,
                                            Status = TelmeToPushNotification.StatusEnum.Sent
                                        };
                                        // The send is not waited for on purpose. The try around it only
                                        // catches exceptions raised while the request is being
                                        // built; a failure inside the asynchronous send is not
                                        // logged here.
                                        App.ServiceClient.SendPushNotificationAsync(ack);
                                    }
                                    catch (Exception ex) { App.LogException(ex, "LobbyPage.SendCallReceivedAck"); }
                                }
                                catch (Exception ex)
                                {
                                    // Failures in the call-request path are logged, and the method
                                    // still goes on to return true.
                                    App.LogException(ex, "LobbyPage.HandleNotification.Meeting");
                                }
                            }
                        }
                        break;

                    // A Started or New package from another user to us is handled as an incoming
                    // package. Our own sends, and other statuses, only refresh the package item
                    // through GetPackageListItem.
                    case TelmeToPushNotification.NotificationTypeEnum.VEAM:
                        if (pushNotification.Status == TelmeToPushNotification.StatusEnum.Started 
                            || pushNotification.Status == TelmeToPushNotification.StatusEnum.New)
                        {
                            // handle new VEAM
                            if (!bFromUs)
                            {
                                if (!bToUs)
                                {
                                    LogEvent("NOT handling VEAM notification.... user not sender or in recipients list");
                                    return false;
                                }

                                // Looks up the package by PackageID. The dereference below assumes
                                // the lookup returned an item.
                                TelmeTo.SSPackageListItem packageListItem = App.GetPackageListItem(pushNotification.PackageID, false);
                                DirectoryInfo profileDirectory = new DirectoryInfo(App.GetUserProfileStoragePath());

                                // The creation time of the user profile folder is the cut-off. A
                                // package created before it is logged and skipped, and the method
                                // returns true.
                                if (packageListItem.DateCreated < profileDirectory.CreationTime)
                                {
                                    LogEvent("Skipping VEAM notification — package " + pushNotification.PackageID + " predates install (" + packageListItem.DateCreated.ToString("s") + " < " + profileDirectory.CreationTime.ToString("s") + ")");
                                    return true;
                                }

                                // An unread package is queued in the incoming manifest under the
                                // sender, and the manifest is then synchronized. A package already
                                // read only shows a notification when its folder exists in local
                                // storage.
                                if (!packageListItem.Read)
                                {
                                    packageListItem.OwnerID = pushNotification.SenderUserID;
                                    App.IncomingManifest.AddInboundPackage(packageListItem, false);
                                    App.IncomingManifest.Synchronize();
                                }
                                else
                                {
                                    // The package ID is appended directly to the storage path,
                                    // with no separator added here.
                                    String strFilePath = App.GetPackageStoragePath("In") + pushNotification.PackageID;

                                    if (Directory.Exists(strFilePath))
                                    {
                                        App.ShowNewPackageNotification(strFilePath);
                                    }

                                }
                                // Leaving here skips the status refresh that follows, which is
                                // meant for our own sends and other statuses.
                                break;
                            }
                        }

                        // handle package send status update
                        App.GetPackageListItem(pushNotification.PackageID, false);

                        break;

                    // Chat and System notifications need nothing beyond the tab and bubble
                    // handling above.
                    case TelmeToPushNotification.NotificationTypeEnum.Chat:
                        break;

                    case TelmeToPushNotification.NotificationTypeEnum.System:
                        // Notification system messages, new contacts, etc 
                        break;
                    default:
                        break;
                }

                return true;
            }
            catch (Exception ex)

            {
                // Any exception while handling the notification is written to the page log and to
                // the exception log, and false is returned.
                LogEvent("failure handling message:" + ex.Message);
                App.LogException(ex, "HandleNotification");

                return false;
            }

        }
        /// <summary>
        /// Logs the change, sets the status text, hides all three icons and then shows only the one
        /// that matches. A null strError clears the text.
        /// </summary>
        internal void SetConnectionState(ConnectionState connectionState, string strError = null)
        {

            PushNotificationManager.LogNotificationEvent("SetConnectionState: " + connectionState.ToString() + (String.IsNullOrEmpty(strError)? "" : ": " + strError));

            txtConnectionState.Text = strError;

            ConnectionStateConnecting.Visibility = Visibility.Collapsed;
            ConnectionStateConnected.Visibility = Visibility.Collapsed;
            ConnectionStateError.Visibility = Visibility.Collapsed;

            switch (connectionState)
            {
                case ConnectionState.Connected:
                    ConnectionStateConnected.Visibility = Visibility.Visible;
                    break;

                case ConnectionState.Connecting:
                    ConnectionStateConnecting.Visibility = Visibility.Visible;
                    break;

                case ConnectionState.Error:
                    ConnectionStateError.Visibility = Visibility.Visible;
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Switches the main window to the lobby and selects the sender's item. A lookup that
        /// returns null makes SelectListItem return without doing anything.
        /// </summary>
        public void PushNotificationClicked(TelmeToPushNotification pushNotification)
        {

            if (LobbyList != null)
            {
                // switch to the lobby tab
                App.MainAppWindow.RunCommand("lobby");

                // select the particular user

                LobbyListItem item = this.LobbyList.LookupLobbyListItem(pushNotification.SenderUserID, false);
                SelectListItem(item);
            }


        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var activeTab = ((TabControl)sender).SelectedItem as TabItem;
        }

        /// <summary>
        /// Set by SelectListItem from the tab's view model. The sort and scroll calls in this class
        /// read it.
        /// </summary>
        public ChatRoomPage CurrentChatRoomPage { get; set; }

        /// <summary>
        /// Wraps the contact in a new item. The tab search compares IDs, so an existing tab for
        /// that contact is still found.
        /// </summary>
        private TabItem GetTabForChatRoom(Contact contact)
        {
            LobbyListItem item = new LobbyListItem(contact);
            return GetTabForChatRoom(item);
        }

        /// <summary>
        /// Dispatcher.Invoke waits for the action to finish, so the tab can be returned to callers
        /// on any thread. Each call also refreshes the user-name text from App.CurrentUserName.
        /// </summary>
        public TabItem GetTabForChatRoom(LobbyListItem lobbyListItem, bool bOpenNew = true)
        {
            TabItem _returnItem = null;

            var action = new Action(() =>
            {
                _returnItem = GetTabForChatRoomAction(lobbyListItem, bOpenNew);
                txtUserName.Text = App.CurrentUserName;
            });
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);

            return _returnItem;
        }

        /// <summary>
        /// Looks for a chat tab whose view model lists the item's ID. When none matches, it returns
        /// null if bOpenNew is false, or opens a new tab hosting a ChatRoomPage in a Frame.
        /// </summary>
        public TabItem GetTabForChatRoomAction(LobbyListItem lobbyListItem, bool bOpenNew = true)
        {
            try
            {
                // A null item or an empty ID gives a new error tab showing a MessagePage. It is
                // never reused, because it has no Tag, so each such call adds another error tab.
                if (lobbyListItem == null || string.IsNullOrEmpty(lobbyListItem.ID))
                {
                    var errItem = new TabItem();
                    var errFrame = new Frame();
                    string errMsg = string.Empty;
                    if (lobbyListItem == null)
                        errMsg += "lobbyListItem is null. ";
                    else if (string.IsNullOrEmpty(lobbyListItem.ID))
                        errMsg += "ID missing for : " + lobbyListItem.Name;
                    var messagepage = new MessagePage(errMsg);
                    errFrame.Navigate(messagepage);
                    errItem.Content = errFrame;
                    errItem.Header = errMsg;
                    Tabs.Items.Add(errItem);
                    return errItem;
                }

                // Searches in tab order and returns the first match. Error tabs are passed over
                // because their Tag is not a ChatViewModel.
                foreach (TabItem tab in Tabs.Items)
                {
                    var viewModel = tab.Tag as ChatViewModel;

                    if (viewModel != null && viewModel.LobbyListIDs.Contains(lobbyListItem.ID))
                    {
                        return tab;
                    }
                }

                if (bOpenNew == false)
                {
                    return null;
                }

                var tabItem = new TabItem();
                var frame = new Frame();
                var chatroompage = GetChatRoomPage(lobbyListItem);

                frame.Navigate(chatroompage);
                tabItem.Content = frame;
                tabItem.Header = lobbyListItem.Name;
                // Other methods find the view model through Tag, so a chat tab needs it set here.
                tabItem.Tag = chatroompage.ChatViewModel;

                Tabs.Items.Add(tabItem);

                return tabItem;
            }
            catch (Exception ex)
            {
                // Errors also produce an error tab, so even a call with bOpenNew set to false gets
                // a tab back instead of null.
                App.LogException(ex, "GetTabForChatRoom");
                var errItem = new TabItem();
                var errFrame = new Frame();
                string errMsg = ex.Message;
                var messagepage = new MessagePage(errMsg);
                errFrame.Navigate(messagepage);
                errItem.Content = errFrame;
                errItem.Header = errMsg;
                Tabs.Items.Add(errItem);
                return errItem;
            }

        }

        private ChatRoomPage GetChatRoomPage(LobbyListItem item)
        {
            return new ChatRoomPage(item);
        }



        /// <summary>
        /// Can be called from any thread. The time is read when the queued action runs on the UI
        /// thread, not when the method is called. Lines are inserted at the top, for example
        /// "14:03:07.125 text" in UTC.
        /// </summary>
        public void LogEvent(string strEvent)
        {
            var action = new Action(() =>
            {
                string strTime = DateTime.UtcNow.ToString("HH:mm:ss.fff");

                LobbyLogList.Items.Insert(0, strTime + " " + strEvent);
            });
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Runs the main window's push-notification setup again.
        /// </summary>
        private async void btnReload_Click(object sender, RoutedEventArgs e)
        {
            await App.MainAppWindow.InitPushNotifications();
        }

        /// <summary>
        /// Showing the log also selects the first tab, and hiding it selects the second.
        /// </summary>
        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            if (LobbyLogList.Visibility != Visibility.Visible)
            {
                LobbyLogList.Visibility = Visibility.Visible;
                Tabs.SelectedIndex = 0;
            }
            else
            {
                LobbyLogList.Visibility = Visibility.Collapsed;
                Tabs.SelectedIndex = 1;
            }
        }

        private void btnChatFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the chat storage folder and then the drop folder through the shell.
            Process.Start(App.GetChatStoragePath());
            Process.Start(App.GetDropDirectory()); 
        }

        /// <summary>
        /// The visibility of btnShowToolbar shows which state is current. Hiding the toolbar also
        /// hides the log and selects the second tab.
        /// </summary>
        private void btnShowToolbar_Click(object sender, RoutedEventArgs e)
        {
            if (btnShowToolbar.Visibility == Visibility.Visible)
            {
                Toolbar.Visibility = Visibility.Visible;
                btnReload.Visibility = Visibility.Visible;
                btnShowToolbar.Visibility = Visibility.Collapsed;

            }
            else
            {
                Toolbar.Visibility = Visibility.Collapsed;
                btnReload.Visibility = Visibility.Collapsed;
                btnShowToolbar.Visibility = Visibility.Visible;

                // reset window to list and log 
                LobbyLogList.Visibility = Visibility.Collapsed;
                Tabs.SelectedIndex = 1;
            }

        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnClearLog_Click(object sender, RoutedEventArgs e)
        {
            LobbyLogList.Items.Clear();
        }

        /// <summary>
        /// Returns null while the list is unloaded, so callers have to check the result.
        /// </summary>
        public List<LobbyListItem> GetFlaggedLobbyListItems()
        {
            if (LobbyList == null) { return null; }

            return LobbyList.GetFlaggedLobbyListItems();
        }

        /// <summary>
        /// Deletes the chat storage folder and everything in it, tells the user, then closes the
        /// app.
        /// </summary>
        private void btnChatClearFolder_Click(object sender, RoutedEventArgs e)
        {
            System.IO.Directory.Delete(App.GetChatStoragePath(), true);
            MessageBox.Show("chat directory removed... restart the app");
            App.CloseApp(true);
        }

        /// <summary>
        /// The panel's Tag string is passed to the main window as the name of a command.
        /// </summary>
        private void Arrow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tag = ((Panel)sender).Tag as string;
            App.MainAppWindow.RunCommand(tag);
        }

        private void AvatarImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            App.MainAppWindow.RunCommand("settings");
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void ConnectingIcon_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void ScrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Finds the first ScrollViewer in the list's visual tree and scrolls ten lines to the
            // left.
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(LobbyItemsList);
            for (int i = 0; i < 10; ++i)
                scrollViewer.LineLeft();
        }

        private void ScrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as the left button, scrolling ten lines to the right.
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(LobbyItemsList);
            for (int i = 0; i < 10; ++i)
                scrollViewer.LineRight();
        }

        /// <summary>
        /// Walks the visual tree depth-first and returns each match before its descendants, nested
        /// matches included. Because this is an iterator, the walk happens only as far as the
        /// caller enumerates.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {

                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first match of the depth-first walk, or null when the tree has none. It
        /// stops as soon as the first match is found.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            foreach (childItem child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }
            return null;
        }

        public void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Only shows the panel; CloseSettings or the status text hides it again.
            SettingsPanel.Visibility = Visibility.Visible;
        }

        private void CloseSettings_Click(object sender, RoutedEventArgs e)
        {
            CloseSettings();
        }
        /// <summary>
        /// This scrolls the open chat page, if any; the checkbox handlers call this on every change.
        /// </summary>
        public void CloseSettings()
        {
            // ensure value is updated
            LobbyList.OnPropertyChanged("DiagnosticsVisibilityConverter");
            SettingsPanel.Visibility = Visibility.Collapsed;

            // ensure tab reflects current state of list 
            CurrentChatRoomPage?.ScrollToBottomOfList();
        }

        /// <summary>
        /// Works on the sorted view's current item and opens a tab for it if needed. A null view
        /// model and channel chat rooms both return early, which leaves the settings panel open.
        /// Otherwise the status text shows the filter state and the panel is closed.
        /// </summary>
        private void chkShowOnlyUnviewed_Checked(object sender, RoutedEventArgs e)
        {
            LobbyListItem item = LobbyList.SortedView.CurrentItem as LobbyListItem;

            // When CurrentItem is null, this returns an error tab with no view model, so the log
            // line below is written and the method returns.
            TabItem tabItem = GetTabForChatRoom(item);

            if (tabItem != null)
            {
                ChatViewModel vm = tabItem.Tag as ChatViewModel;
                if (vm == null)
                {
                    LogEvent("chatViewModel is null");
                    return;
                }

                // A chat room with a Channel returns here, before the status text is set or the
                // panel is closed.
                if (vm.Channel != null)
                {
                    // do not turn off veams on channel chatroom view 
                    return;
                }

                if (chkShowOnlyUnviewed.IsChecked == true)
                {
                    txtCheckBoxStatus.Text = "only showing unviewed veams";
                }
                else
                {
                    txtCheckBoxStatus.Text = "";
                }
            }

            // Passes nulls, which the close handler does not read.
            CloseSettings_Click(null, null);
        }
        /// <summary>
        /// Reloads the list with the current user included when the box is checked, closes the
        /// settings panel and updates the status text.
        /// </summary>
        private void chkShowSelf_Click(object sender, RoutedEventArgs e)
        {
            // reload lobby list 
            LoadLobbyListData(true, chkShowSelf.IsChecked == true);

            CloseSettings_Click(null, null);

            if (chkShowSelf.IsChecked == true)
            {
                txtCheckBoxStatus.Text = "showing self";
            }
            else
            {
                txtCheckBoxStatus.Text = "";
            }
        }

        /// <summary>
        /// Reloads the list with self excluded, whatever chkShowSelf says. The status text appears
        /// only when channels are turned off.
        /// </summary>
        private void chkShowChannels_Click(object sender, RoutedEventArgs e)
        {
            // reload lobby list 
            LoadLobbyListData(true, false);

            CloseSettings_Click(null, null);

            if (chkShowChannels.IsChecked == true)
            {
                txtCheckBoxStatus.Text = "";
            }
            else
            {
                txtCheckBoxStatus.Text = "not showing channels";
            }
        }

        /// <summary>
        /// Clicking the status text opens or closes the settings panel.
        /// </summary>
        private void txtCheckBoxStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SettingsPanel.Visibility == Visibility.Visible)
            {
                SettingsPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                SettingsPanel.Visibility= Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs the unviewed-filter handler again, which updates the status text and may close the
        /// settings panel.
        /// </summary>
        private void chkDiagnosticMode_Click(object sender, RoutedEventArgs e)
        {
            chkShowOnlyUnviewed_Checked(null, null);
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void Grid_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void LobbyItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {
                throw;
            }

        }

    }
}
