/*
 * Client-side calls to a remote service for poll votes, manifest approval, push notifications, a
 * user's channels, meetings and ad campaigns. Each operation is offered three ways: a blocking
 * call forwarded to the WCF Channel, a Begin/End pair in the IAsyncResult pattern, and an
 * event-based XxxAsync call. The event-based path packs the arguments into an object array and
 * gives ClientBase.InvokeAsync three private adapters. OnBegin unpacks the array by index and
 * calls Begin, OnEnd calls End and wraps the reply in a one-element array, and OnCompleted turns
 * the outcome into a typed Completed event. The adapter delegates live in per-operation fields
 * that are created on first use and reused on later calls.
 */
namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        
        /// <summary>
        /// Finishes a BeginGetVotesForPoll call by passing its IAsyncResult to the channel's End
        /// method. It blocks until the reply arrives and rethrows any fault or communication error
        /// from the call. EditorBrowsable Advanced hides it from IntelliSense by default, which
        /// leaves the event-based GetVotesForPollAsync as the visible entry point.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToVote[] EndGetVotesForPoll(System.IAsyncResult result) {
            return base.Channel.EndGetVotesForPoll(result);
        }
        
        /// <summary>
        /// Begin adapter for InvokeAsync. inValues is the array built in GetVotesForPollAsync, so
        /// index 0 must hold the poll id as a string. Reordering or retyping that array makes this
        /// cast throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginGetVotesForPoll(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string pollId = ((string)(inValues[0]));
            // InvokeAsync's own callback and state pass through unchanged, because the base class
            // depends on them to learn that the call finished and to then invoke
            // OnEndGetVotesForPoll.
            return this.BeginGetVotesForPoll(pollId, callback, asyncState);
        }
        
        /// <summary>
        /// End adapter. InvokeAsync calls it after the Begin call completes and treats the returned
        /// array as the operation's results, which reach the completed handler as e.Results. If
        /// EndGetVotesForPoll throws, InvokeAsync catches the exception and reports it through
        /// e.Error instead of letting it escape.
        /// </summary>
        private object[] OnEndGetVotesForPoll(System.IAsyncResult result) {
            TelmeToVote[] retVal = this.EndGetVotesForPoll(result);
            // The vote array is the only element, so the results array has length 1 however many
            // votes came back; a null reply is stored as a null element.
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion adapter. InvokeAsync posts it through the SynchronizationContext captured
        /// when GetVotesForPollAsync was called, so a caller on a UI thread receives the event on
        /// that thread.
        /// </summary>
        private void OnGetVotesForPollCompleted(object state) {
            // With no subscriber, the outcome is dropped silently, including any error; nothing is
            // thrown to the caller.
            if ((this.GetVotesForPollCompleted != null)) {
                // state is the InvokeAsyncCompletedEventArgs posted by InvokeAsync. It carries the
                // results array from OnEndGetVotesForPoll, the captured error, the cancelled flag
                // and the caller's userState.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                // Copies those four values into the operation's own event args type and raises the
                // event with this client as sender.
                this.GetVotesForPollCompleted(this, new GetVotesForPollCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes a null userState, so handlers cannot use state to tell overlapping
        /// GetVotesForPoll calls apart.
        /// </summary>
        public void GetVotesForPollAsync(string pollId) {
            this.GetVotesForPollAsync(pollId, null);
        }

        /// <summary>
        /// userState travels unchanged to the completed event args, which lets a handler match a
        /// result to the call that started it.
        /// </summary>
        public void GetVotesForPollAsync(string pollId, object userState) {
            // Each adapter delegate is built on the first call and kept in its field, so later
            // calls reuse the same instance rather than allocating a new one.
            if ((this.onBeginGetVotesForPollDelegate == null)) {
                this.onBeginGetVotesForPollDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetVotesForPoll);
            }
            if ((this.onEndGetVotesForPollDelegate == null)) {
                this.onEndGetVotesForPollDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetVotesForPoll);
            }
            if ((this.onGetVotesForPollCompletedDelegate == null)) {
                this.onGetVotesForPollCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetVotesForPollCompleted);
            }
            // The order of this argument array is what OnBeginGetVotesForPoll reads by index.
            // InvokeAsync returns at once, and the votes arrive only through
            // GetVotesForPollCompleted.
            base.InvokeAsync(this.onBeginGetVotesForPollDelegate, new object[] {
                        pollId}, this.onEndGetVotesForPollDelegate, this.onGetVotesForPollCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call that sends the user id and manifest over the channel and waits for the
        /// TelmeToDBResult reply. Service faults and transport failures surface here as exceptions,
        /// not as a result value.
        /// </summary>
        public TelmeToDBResult ApproveManifest(string strUserId, TelmeToManifest manifest) {
            return base.Channel.ApproveManifest(strUserId, manifest);
        }
        
        /// <summary>
        /// Starts ApproveManifest without blocking. callback fires on completion, and the returned
        /// IAsyncResult must go to EndApproveManifest to get the result or the exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginApproveManifest(string strUserId, TelmeToManifest manifest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginApproveManifest(strUserId, manifest, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginApproveManifest. Calling it before the reply
        /// arrives blocks until the call completes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndApproveManifest(System.IAsyncResult result) {
            return base.Channel.EndApproveManifest(result);
        }
        
        /// <summary>
        /// Unpacks by position: index 0 is strUserId and index 1 is the manifest, matching the
        /// array built in ApproveManifestAsync. A null manifest passes the cast and is sent as
        /// null.
        /// </summary>
        private System.IAsyncResult OnBeginApproveManifest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserId = ((string)(inValues[0]));
            TelmeToManifest manifest = ((TelmeToManifest)(inValues[1]));
            return this.BeginApproveManifest(strUserId, manifest, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single TelmeToDBResult so InvokeAsync can deliver it in e.Results. Handlers
        /// read it back through ApproveManifestCompletedEventArgs.
        /// </summary>
        private object[] OnEndApproveManifest(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndApproveManifest(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the captured context. When no handler is attached to ApproveManifestCompleted,
        /// the result or error is discarded.
        /// </summary>
        private void OnApproveManifestCompleted(object state) {
            if ((this.ApproveManifestCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ApproveManifestCompleted(this, new ApproveManifestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts approval with no userState. Use the three-argument overload when several
        /// approvals can be in flight and handlers must tell them apart.
        /// </summary>
        public void ApproveManifestAsync(string strUserId, TelmeToManifest manifest) {
            this.ApproveManifestAsync(strUserId, manifest, null);
        }
        
        /// <summary>
        /// Uses the same lazy delegate setup as the other Async methods. The
        /// strUserId-then-manifest order in the array below must stay in step with the indexes
        /// OnBeginApproveManifest reads.
        /// </summary>
        public void ApproveManifestAsync(string strUserId, TelmeToManifest manifest, object userState) {
            if ((this.onBeginApproveManifestDelegate == null)) {
                this.onBeginApproveManifestDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginApproveManifest);
            }
            if ((this.onEndApproveManifestDelegate == null)) {
                this.onEndApproveManifestDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndApproveManifest);
            }
            if ((this.onApproveManifestCompletedDelegate == null)) {
                this.onApproveManifestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnApproveManifestCompleted);
            }
            base.InvokeAsync(this.onBeginApproveManifestDelegate, new object[] {
                        strUserId,
                        manifest}, this.onEndApproveManifestDelegate, this.onApproveManifestCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call that sends a message for one id and returns a single
        /// TelmeToPushNotification. SendUserPushNotifications takes the same two strings but
        /// returns an array.
        /// </summary>
        public TelmeToPushNotification SendSystemPushNotification(string id, string message) {
            return base.Channel.SendSystemPushNotification(id, message);
        }
        
        /// <summary>
        /// Begin half of the single push call. The id and message go to the channel unchanged, and
        /// the result must be collected with EndSendSystemPushNotification.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendSystemPushNotification(string id, string message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendSystemPushNotification(id, message, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPushNotification EndSendSystemPushNotification(System.IAsyncResult result) {
            return base.Channel.EndSendSystemPushNotification(result);
        }
        
        /// <summary>
        /// Index 0 is id and index 1 is message. Both are strings, so swapping them in
        /// SendSystemPushNotificationAsync would not fail these casts; it would send the id text as
        /// the message and the message text as the id.
        /// </summary>
        private System.IAsyncResult OnBeginSendSystemPushNotification(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string id = ((string)(inValues[0]));
            string message = ((string)(inValues[1]));
            return this.BeginSendSystemPushNotification(id, message, callback, asyncState);
        }
        
        /// <summary>
        /// The single notification becomes the one element of the results array delivered to the
        /// completed handler.
        /// </summary>
        private object[] OnEndSendSystemPushNotification(System.IAsyncResult result) {
            TelmeToPushNotification retVal = this.EndSendSystemPushNotification(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises SendSystemPushNotificationCompleted only when something is subscribed. A failed
        /// push then shows up as e.Error on the event args rather than as an exception.
        /// </summary>
        private void OnSendSystemPushNotificationCompleted(object state) {
            if ((this.SendSystemPushNotificationCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendSystemPushNotificationCompleted(this, new SendSystemPushNotificationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendSystemPushNotificationAsync(string id, string message) {
            this.SendSystemPushNotificationAsync(id, message, null);
        }
        
        /// <summary>
        /// Returns at once. The notification produced by the service, or the error, reaches
        /// SendSystemPushNotificationCompleted later on the caller's captured context.
        /// </summary>
        public void SendSystemPushNotificationAsync(string id, string message, object userState) {
            if ((this.onBeginSendSystemPushNotificationDelegate == null)) {
                this.onBeginSendSystemPushNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendSystemPushNotification);
            }
            if ((this.onEndSendSystemPushNotificationDelegate == null)) {
                this.onEndSendSystemPushNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendSystemPushNotification);
            }
            if ((this.onSendSystemPushNotificationCompletedDelegate == null)) {
                this.onSendSystemPushNotificationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendSystemPushNotificationCompleted);
            }
            base.InvokeAsync(this.onBeginSendSystemPushNotificationDelegate, new object[] {
                        id,
                        message}, this.onEndSendSystemPushNotificationDelegate, this.onSendSystemPushNotificationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call that returns the array of notifications for the given id and message. The
        /// array is returned exactly as deserialized, so whether nothing sent yields an empty array
        /// or null depends on the service reply.
        /// </summary>
        public TelmeToPushNotification[] SendUserPushNotifications(string id, string message) {
            return base.Channel.SendUserPushNotifications(id, message);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendUserPushNotifications(string id, string message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendUserPushNotifications(id, message, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPushNotification[] EndSendUserPushNotifications(System.IAsyncResult result) {
            return base.Channel.EndSendUserPushNotifications(result);
        }
        
        /// <summary>
        /// Same two-string layout as the system push adapter: id at index 0 and message at index 1,
        /// with no check beyond the casts.
        /// </summary>
        private System.IAsyncResult OnBeginSendUserPushNotifications(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string id = ((string)(inValues[0]));
            string message = ((string)(inValues[1]));
            return this.BeginSendUserPushNotifications(id, message, callback, asyncState);
        }
        
        /// <summary>
        /// The whole notification array is a single element, so e.Results has length 1 even when,
        /// for example, five notifications came back.
        /// </summary>
        private object[] OnEndSendUserPushNotifications(System.IAsyncResult result) {
            TelmeToPushNotification[] retVal = this.EndSendUserPushNotifications(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Wraps the captured outcome in SendUserPushNotificationsCompletedEventArgs only when a
        /// handler is attached.
        /// </summary>
        private void OnSendUserPushNotificationsCompleted(object state) {
            if ((this.SendUserPushNotificationsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendUserPushNotificationsCompleted(this, new SendUserPushNotificationsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendUserPushNotificationsAsync(string id, string message) {
            this.SendUserPushNotificationsAsync(id, message, null);
        }
        
        /// <summary>
        /// The id-then-message order in the array below must match what
        /// OnBeginSendUserPushNotifications reads by index.
        /// </summary>
        public void SendUserPushNotificationsAsync(string id, string message, object userState) {
            if ((this.onBeginSendUserPushNotificationsDelegate == null)) {
                this.onBeginSendUserPushNotificationsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendUserPushNotifications);
            }
            if ((this.onEndSendUserPushNotificationsDelegate == null)) {
                this.onEndSendUserPushNotificationsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendUserPushNotifications);
            }
            if ((this.onSendUserPushNotificationsCompletedDelegate == null)) {
                this.onSendUserPushNotificationsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendUserPushNotificationsCompleted);
            }
            base.InvokeAsync(this.onBeginSendUserPushNotificationsDelegate, new object[] {
                        id,
                        message}, this.onEndSendUserPushNotificationsDelegate, this.onSendUserPushNotificationsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking lookup of the channels for userId. The array is returned as deserialized, with
        /// no filtering or sorting on the client side.
        /// </summary>
        public TelmeToChannel[] GetChannelsForUser(string userId) {
            return base.Channel.GetChannelsForUser(userId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChannelsForUser(string userId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetChannelsForUser(userId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel[] EndGetChannelsForUser(System.IAsyncResult result) {
            return base.Channel.EndGetChannelsForUser(result);
        }
        
        /// <summary>
        /// Single-argument adapter, so index 0 must be the user id string; an array that is too
        /// short throws IndexOutOfRangeException here.
        /// </summary>
        private System.IAsyncResult OnBeginGetChannelsForUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userId = ((string)(inValues[0]));
            return this.BeginGetChannelsForUser(userId, callback, asyncState);
        }
        
        /// <summary>
        /// Places the channel array as the one element of the results array.
        /// </summary>
        private object[] OnEndGetChannelsForUser(System.IAsyncResult result) {
            TelmeToChannel[] retVal = this.EndGetChannelsForUser(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetChannelsForUserCompleted(object state) {
            if ((this.GetChannelsForUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetChannelsForUserCompleted(this, new GetChannelsForUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChannelsForUserAsync(string userId) {
            this.GetChannelsForUserAsync(userId, null);
        }
        
        /// <summary>
        /// userState comes back on GetChannelsForUserCompletedEventArgs. Pass a distinct value on
        /// each call when overlapping lookups for different users can finish out of order.
        /// </summary>
        public void GetChannelsForUserAsync(string userId, object userState) {
            if ((this.onBeginGetChannelsForUserDelegate == null)) {
                this.onBeginGetChannelsForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetChannelsForUser);
            }
            if ((this.onEndGetChannelsForUserDelegate == null)) {
                this.onEndGetChannelsForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetChannelsForUser);
            }
            if ((this.onGetChannelsForUserCompletedDelegate == null)) {
                this.onGetChannelsForUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChannelsForUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetChannelsForUserDelegate, new object[] {
                        userId}, this.onEndGetChannelsForUserDelegate, this.onGetChannelsForUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking join with meetingId first and userId second. Both are strings, so swapped
        /// arguments still compile and reach the service swapped.
        /// </summary>
        public TelmeToMeeting JoinMeeting(string meetingId, string userId) {
            return base.Channel.JoinMeeting(meetingId, userId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginJoinMeeting(string meetingId, string userId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJoinMeeting(meetingId, userId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToMeeting EndJoinMeeting(System.IAsyncResult result) {
            return base.Channel.EndJoinMeeting(result);
        }
        
        /// <summary>
        /// Reads meetingId at index 0 and userId at index 1, the order in which JoinMeetingAsync
        /// packs them.
        /// </summary>
        private System.IAsyncResult OnBeginJoinMeeting(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string meetingId = ((string)(inValues[0]));
            string userId = ((string)(inValues[1]));
            return this.BeginJoinMeeting(meetingId, userId, callback, asyncState);
        }
        
        private object[] OnEndJoinMeeting(System.IAsyncResult result) {
            TelmeToMeeting retVal = this.EndJoinMeeting(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Handlers get either the meeting from OnEndJoinMeeting or, if the end call threw, e.Error
        /// set on the event args.
        /// </summary>
        private void OnJoinMeetingCompleted(object state) {
            if ((this.JoinMeetingCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.JoinMeetingCompleted(this, new JoinMeetingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JoinMeetingAsync(string meetingId, string userId) {
            this.JoinMeetingAsync(meetingId, userId, null);
        }
        
        /// <summary>
        /// Caches the three JoinMeeting adapters on first use, then starts the call. The array
        /// order below feeds OnBeginJoinMeeting.
        /// </summary>
        public void JoinMeetingAsync(string meetingId, string userId, object userState) {
            if ((this.onBeginJoinMeetingDelegate == null)) {
                this.onBeginJoinMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginJoinMeeting);
            }
            if ((this.onEndJoinMeetingDelegate == null)) {
                this.onEndJoinMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndJoinMeeting);
            }
            if ((this.onJoinMeetingCompletedDelegate == null)) {
                this.onJoinMeetingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJoinMeetingCompleted);
            }
            base.InvokeAsync(this.onBeginJoinMeetingDelegate, new object[] {
                        meetingId,
                        userId}, this.onEndJoinMeetingDelegate, this.onJoinMeetingCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking start with the one-time code first and the meeting id second, unlike
        /// JoinMeeting where the meeting id comes first.
        /// </summary>
        public TelmeToMeeting StartMeeting(string oneTimeCode, string meetingId) {
            return base.Channel.StartMeeting(oneTimeCode, meetingId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartMeeting(string oneTimeCode, string meetingId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartMeeting(oneTimeCode, meetingId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToMeeting EndStartMeeting(System.IAsyncResult result) {
            return base.Channel.EndStartMeeting(result);
        }
        
        /// <summary>
        /// oneTimeCode sits at index 0 and meetingId at index 1. Keep these in step with the array
        /// in StartMeetingAsync, because string-to-string swaps are not caught by the casts.
        /// </summary>
        private System.IAsyncResult OnBeginStartMeeting(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string oneTimeCode = ((string)(inValues[0]));
            string meetingId = ((string)(inValues[1]));
            return this.BeginStartMeeting(oneTimeCode, meetingId, callback, asyncState);
        }
        
        private object[] OnEndStartMeeting(System.IAsyncResult result) {
            TelmeToMeeting retVal = this.EndStartMeeting(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context with either the started meeting or the error from
        /// EndStartMeeting.
        /// </summary>
        private void OnStartMeetingCompleted(object state) {
            if ((this.StartMeetingCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.StartMeetingCompleted(this, new StartMeetingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartMeetingAsync(string oneTimeCode, string meetingId) {
            this.StartMeetingAsync(oneTimeCode, meetingId, null);
        }
        
        /// <summary>
        /// Starts the meeting call without blocking. StartMeetingCompleted carries the
        /// TelmeToMeeting or the error.
        /// </summary>
        public void StartMeetingAsync(string oneTimeCode, string meetingId, object userState) {
            if ((this.onBeginStartMeetingDelegate == null)) {
                this.onBeginStartMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginStartMeeting);
            }
            if ((this.onEndStartMeetingDelegate == null)) {
                this.onEndStartMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndStartMeeting);
            }
            if ((this.onStartMeetingCompletedDelegate == null)) {
                this.onStartMeetingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartMeetingCompleted);
            }
            base.InvokeAsync(this.onBeginStartMeetingDelegate, new object[] {
                        oneTimeCode,
                        meetingId}, this.onEndStartMeetingDelegate, this.onStartMeetingCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking create with six arguments, forwarded without checks. duration is not
        /// range-checked, so zero or negative values are sent as given, and startTime goes to the
        /// serializer unchanged.
        /// </summary>
        public TelmeToMeeting CreateMeeting(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration) {
            return base.Channel.CreateMeeting(hostEmail, recipientEmails, topic, agenda, startTime, duration);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateMeeting(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateMeeting(hostEmail, recipientEmails, topic, agenda, startTime, duration, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToMeeting EndCreateMeeting(System.IAsyncResult result) {
            return base.Channel.EndCreateMeeting(result);
        }
        
        /// <summary>
        /// Six positional slots: 0 hostEmail, 1 recipientEmails, 2 topic, 3 agenda, 4 startTime, 5
        /// duration. Slots 4 and 5 are unboxed, so they must hold exactly a DateTime and an int.
        /// For example, a boxed long 30 in slot 5 throws InvalidCastException, and a null in slot 4
        /// throws NullReferenceException.
        /// </summary>
        private System.IAsyncResult OnBeginCreateMeeting(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string hostEmail = ((string)(inValues[0]));
            string[] recipientEmails = ((string[])(inValues[1]));
            string topic = ((string)(inValues[2]));
            string agenda = ((string)(inValues[3]));
            System.DateTime startTime = ((System.DateTime)(inValues[4]));
            int duration = ((int)(inValues[5]));
            return this.BeginCreateMeeting(hostEmail, recipientEmails, topic, agenda, startTime, duration, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the created meeting as the single element of the results array.
        /// </summary>
        private object[] OnEndCreateMeeting(System.IAsyncResult result) {
            TelmeToMeeting retVal = this.EndCreateMeeting(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Turns the captured outcome into CreateMeetingCompletedEventArgs for any subscriber.
        /// Without one, the created meeting is not reported anywhere.
        /// </summary>
        private void OnCreateMeetingCompleted(object state) {
            if ((this.CreateMeetingCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateMeetingCompleted(this, new CreateMeetingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateMeetingAsync(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration) {
            this.CreateMeetingAsync(hostEmail, recipientEmails, topic, agenda, startTime, duration, null);
        }
        
        /// <summary>
        /// startTime and duration are boxed into the object array here and unboxed in
        /// OnBeginCreateMeeting. The slot order below is what that method reads.
        /// </summary>
        public void CreateMeetingAsync(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, object userState) {
            if ((this.onBeginCreateMeetingDelegate == null)) {
                this.onBeginCreateMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginCreateMeeting);
            }
            if ((this.onEndCreateMeetingDelegate == null)) {
                this.onEndCreateMeetingDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndCreateMeeting);
            }
            if ((this.onCreateMeetingCompletedDelegate == null)) {
                this.onCreateMeetingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateMeetingCompleted);
            }
            base.InvokeAsync(this.onBeginCreateMeetingDelegate, new object[] {
                        hostEmail,
                        recipientEmails,
                        topic,
                        agenda,
                        startTime,
                        duration}, this.onEndCreateMeetingDelegate, this.onCreateMeetingCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Same as CreateMeeting plus a trailing refreshToken string, which is sent as given.
        /// </summary>
        public TelmeToMeeting CreateMeetingWithToken(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken) {
            return base.Channel.CreateMeetingWithToken(hostEmail, recipientEmails, topic, agenda, startTime, duration, refreshToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateMeetingWithToken(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateMeetingWithToken(hostEmail, recipientEmails, topic, agenda, startTime, duration, refreshToken, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToMeeting EndCreateMeetingWithToken(System.IAsyncResult result) {
            return base.Channel.EndCreateMeetingWithToken(result);
        }
        
        /// <summary>
        /// Seven slots: the six CreateMeeting slots in the same order, then refreshToken at index
        /// 6. Inserting a value earlier in the array would shift every later index and break the
        /// casts.
        /// </summary>
        private System.IAsyncResult OnBeginCreateMeetingWithToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string hostEmail = ((string)(inValues[0]));
            string[] recipientEmails = ((string[])(inValues[1]));
            string topic = ((string)(inValues[2]));
            string agenda = ((string)(inValues[3]));
            System.DateTime startTime = ((System.DateTime)(inValues[4]));
            int duration = ((int)(inValues[5]));
            string refreshToken = ((string)(inValues[6]));
            return this.BeginCreateMeetingWithToken(hostEmail, recipientEmails, topic, agenda, startTime, duration, refreshToken, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the meeting for delivery through CreateMeetingWithTokenCompletedEventArgs.
        /// </summary>
        private object[] OnEndCreateMeetingWithToken(System.IAsyncResult result) {
            TelmeToMeeting retVal = this.EndCreateMeetingWithToken(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateMeetingWithTokenCompleted(object state) {
            if ((this.CreateMeetingWithTokenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateMeetingWithTokenCompleted(this, new CreateMeetingWithTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateMeetingWithTokenAsync(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken) {
            this.CreateMeetingWithTokenAsync(hostEmail, recipientEmails, topic, agenda, startTime, duration, refreshToken, null);
        }
        
        /// <summary>
        /// The token is the last array element, matching index 6 in OnBeginCreateMeetingWithToken.
        /// </summary>
        public void CreateMeetingWithTokenAsync(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken, object userState) {
            if ((this.onBeginCreateMeetingWithTokenDelegate == null)) {
                this.onBeginCreateMeetingWithTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginCreateMeetingWithToken);
            }
            if ((this.onEndCreateMeetingWithTokenDelegate == null)) {
                this.onEndCreateMeetingWithTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndCreateMeetingWithToken);
            }
            if ((this.onCreateMeetingWithTokenCompletedDelegate == null)) {
                this.onCreateMeetingWithTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateMeetingWithTokenCompleted);
            }
            base.InvokeAsync(this.onBeginCreateMeetingWithTokenDelegate, new object[] {
                        hostEmail,
                        recipientEmails,
                        topic,
                        agenda,
                        startTime,
                        duration,
                        refreshToken}, this.onEndCreateMeetingWithTokenDelegate, this.onCreateMeetingWithTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking fetch of one campaign by strCampaignID, returned exactly as deserialized from
        /// the reply.
        /// </summary>
        public TelmeToAdCampaign GetAdCampaign(string strCampaignID) {
            return base.Channel.GetAdCampaign(strCampaignID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAdCampaign(string strCampaignID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAdCampaign(strCampaignID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToAdCampaign EndGetAdCampaign(System.IAsyncResult result) {
            return base.Channel.EndGetAdCampaign(result);
        }
        
        /// <summary>
        /// Single string slot that holds the campaign id.
        /// </summary>
        private System.IAsyncResult OnBeginGetAdCampaign(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strCampaignID = ((string)(inValues[0]));
            return this.BeginGetAdCampaign(strCampaignID, callback, asyncState);
        }
        
        private object[] OnEndGetAdCampaign(System.IAsyncResult result) {
            TelmeToAdCampaign retVal = this.EndGetAdCampaign(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetAdCampaignCompleted with the campaign or error when a handler is attached.
        /// </summary>
        private void OnGetAdCampaignCompleted(object state) {
            if ((this.GetAdCampaignCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAdCampaignCompleted(this, new GetAdCampaignCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAdCampaignAsync(string strCampaignID) {
            this.GetAdCampaignAsync(strCampaignID, null);
        }
        
        /// <summary>
        /// Starts the campaign fetch and returns immediately. The campaign arrives through
        /// GetAdCampaignCompleted.
        /// </summary>
        public void GetAdCampaignAsync(string strCampaignID, object userState) {
            if ((this.onBeginGetAdCampaignDelegate == null)) {
                this.onBeginGetAdCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetAdCampaign);
            }
            if ((this.onEndGetAdCampaignDelegate == null)) {
                this.onEndGetAdCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetAdCampaign);
            }
            if ((this.onGetAdCampaignCompletedDelegate == null)) {
                this.onGetAdCampaignCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAdCampaignCompleted);
            }
            base.InvokeAsync(this.onBeginGetAdCampaignDelegate, new object[] {
                        strCampaignID}, this.onEndGetAdCampaignDelegate, this.onGetAdCampaignCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the whole campaign object and returns the service's TelmeToAdCampaign. The
        /// returned value is a new instance built from the reply, not the object passed in, so
        /// callers that need the stored state should use the return value.
        /// </summary>
        public TelmeToAdCampaign UpdateAdCampaign(TelmeToAdCampaign campaign) {
            return base.Channel.UpdateAdCampaign(campaign);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateAdCampaign(TelmeToAdCampaign campaign, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateAdCampaign(campaign, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToAdCampaign EndUpdateAdCampaign(System.IAsyncResult result) {
            return base.Channel.EndUpdateAdCampaign(result);
        }
        
        /// <summary>
        /// Unpacks the campaign at index 0. The cast accepts null, which is then sent as the
        /// argument.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateAdCampaign(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeToAdCampaign campaign = ((TelmeToAdCampaign)(inValues[0]));
            return this.BeginUpdateAdCampaign(campaign, callback, asyncState);
        }
        
        /// <summary>
        /// The campaign returned by the service becomes the single element of the results array.
        /// </summary>
        private object[] OnEndUpdateAdCampaign(System.IAsyncResult result) {
            TelmeToAdCampaign retVal = this.EndUpdateAdCampaign(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Delivers the updated campaign, or the error, through UpdateAdCampaignCompletedEventArgs.
        /// </summary>
        private void OnUpdateAdCampaignCompleted(object state) {
            if ((this.UpdateAdCampaignCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateAdCampaignCompleted(this, new UpdateAdCampaignCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateAdCampaignAsync(TelmeToAdCampaign campaign) {
            this.UpdateAdCampaignAsync(campaign, null);
        }
        
        /// <summary>
        /// Caches the UpdateAdCampaign adapters, then starts the call with the campaign as the only
        /// array element.
        /// </summary>
        public void UpdateAdCampaignAsync(TelmeToAdCampaign campaign, object userState) {
            if ((this.onBeginUpdateAdCampaignDelegate == null)) {
                this.onBeginUpdateAdCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateAdCampaign);
            }
            if ((this.onEndUpdateAdCampaignDelegate == null)) {
                this.onEndUpdateAdCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdateAdCampaign);
            }
            if ((this.onUpdateAdCampaignCompletedDelegate == null)) {
                this.onUpdateAdCampaignCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateAdCampaignCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateAdCampaignDelegate, new object[] {
                        campaign}, this.onEndUpdateAdCampaignDelegate, this.onUpdateAdCampaignCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking list query with four string filters in the order package, owner, channel,
        /// viewer. Because all four are strings, the compiler does not check their order.
        /// </summary>
        public TelmeToAdCampaign[] GetAdCampaignList(string strPackageId, string strOwnerId, string strChannel, string strViewerId) {
            return base.Channel.GetAdCampaignList(strPackageId, strOwnerId, strChannel, strViewerId);
        }
        
        /// <summary>
        /// Begin half of the list query. It forwards the four filters in the same order as
        /// GetAdCampaignList, and the result must be collected with the matching End call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAdCampaignList(string strPackageId, string strOwnerId, string strChannel, string strViewerId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAdCampaignList(strPackageId, strOwnerId, strChannel, strViewerId, callback, asyncState);
        }
    }
}
