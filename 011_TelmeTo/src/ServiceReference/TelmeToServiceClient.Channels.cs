/*
 * Exposes the remote TelmeTo operations for subscribing, registering, looking up, re-owning and
 * renaming channels, and forwards each call to the WCF channel that ClientBase holds. Most
 * operations come in three shapes: a blocking method, a Begin/End pair in the asynchronous
 * programming model, and an event-based XxxAsync method with a matching XxxCompleted event. The
 * event-based shape runs through ClientBase.InvokeAsync. The arguments are packed into an object
 * array, an OnBeginXxx helper unpacks them by index and calls BeginXxx, OnEndXxx calls EndXxx and
 * wraps the reply in a one-element array, and OnXxxCompleted raises the event with typed
 * arguments. Each operation's three delegate fields are created on first use and then reused by
 * every later call on the same client instance.
 */
namespace TelmeTo.ServiceReference {
    using System;
    
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {

        /// <summary>
        /// Starts the event-based call with a single argument, the e-mail address, at index 0 of
        /// the argument array, which is the slot the OnBeginSubscribeToMitaren helper reads. Each
        /// delegate field is built only while it is still null. The first call on a client
        /// therefore creates them, and later calls reuse the same instances. userState is handed
        /// back unchanged in the completion event, which lets a caller tell overlapping calls
        /// apart.
        /// </summary>
        public void SubscribeToMitarenAsync(string strEmailAddress, object userState) {
            if ((this.onBeginSubscribeToMitarenDelegate == null)) {
                this.onBeginSubscribeToMitarenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSubscribeToMitaren);
            }
            if ((this.onEndSubscribeToMitarenDelegate == null)) {
                this.onEndSubscribeToMitarenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSubscribeToMitaren);
            }
            if ((this.onSubscribeToMitarenCompletedDelegate == null)) {
                this.onSubscribeToMitarenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubscribeToMitarenCompleted);
            }
            // InvokeAsync returns at once. The Begin delegate sends the request, the End delegate
            // collects the reply, and the SendOrPostCallback is posted through the synchronization
            // context captured when the call started. A caller on a UI thread therefore gets its
            // completion on that thread.
            base.InvokeAsync(this.onBeginSubscribeToMitarenDelegate, new object[] {
                        strEmailAddress}, this.onEndSubscribeToMitarenDelegate, this.onSubscribeToMitarenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call: the calling thread waits for the service reply. The TelmeToDBResult comes
        /// back as deserialized from that reply, and transport or fault errors are thrown from the
        /// channel call.
        /// </summary>
        public TelmeToDBResult SubscribeToChannel(string strUserID, string strChannelName) {
            return base.Channel.SubscribeToChannel(strUserID, strChannelName);
        }
        
        /// <summary>
        /// The Advanced browsable state hides this from the default IntelliSense list. A caller who
        /// uses it must pass the returned IAsyncResult to EndSubscribeToChannel to obtain the
        /// reply.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSubscribeToChannel(string strUserID, string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSubscribeToChannel(strUserID, strChannelName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndSubscribeToChannel(System.IAsyncResult result) {
            // Gives the outcome of the matching Begin call and waits if that call is still
            // running. An error from the request is thrown here, not from the Begin method.
            return base.Channel.EndSubscribeToChannel(result);
        }
        
        /// <summary>
        /// Adapter for InvokeAsync that expects the user ID at index 0 and the channel name at
        /// index 1, which is the order SubscribeToChannelAsync builds. Both slots are strings, so a
        /// swapped packing order would still cast cleanly but would send each value to the other
        /// parameter.
        /// </summary>
        private System.IAsyncResult OnBeginSubscribeToChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            return this.BeginSubscribeToChannel(strUserID, strChannelName, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single reply so InvokeAsync can carry it as its Results array, with the
        /// TelmeToDBResult at index 0 when the call succeeds.
        /// </summary>
        private object[] OnEndSubscribeToChannel(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndSubscribeToChannel(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs with the InvokeAsyncCompletedEventArgs that ClientBase posts as state. When no
        /// handler is attached, the outcome, including any Error, is dropped and nothing reports
        /// it.
        /// </summary>
        private void OnSubscribeToChannelCompleted(object state) {
            if ((this.SubscribeToChannelCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                // Error, Cancelled and UserState are copied across unchanged. When Error is set,
                // the Results array cannot be relied on to hold a reply.
                this.SubscribeToChannelCompleted(this, new SubscribeToChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that passes a null userState. Completions of overlapping calls
        /// started this way cannot be told apart by their state.
        /// </summary>
        public void SubscribeToChannelAsync(string strUserID, string strChannelName) {
            this.SubscribeToChannelAsync(strUserID, strChannelName, null);
        }
        
        /// <summary>
        /// Uses the same lazy delegate setup as the other event-based methods. The packing order,
        /// user ID then channel name, must stay in step with the indexes in
        /// OnBeginSubscribeToChannel.
        /// </summary>
        public void SubscribeToChannelAsync(string strUserID, string strChannelName, object userState) {
            if ((this.onBeginSubscribeToChannelDelegate == null)) {
                this.onBeginSubscribeToChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSubscribeToChannel);
            }
            if ((this.onEndSubscribeToChannelDelegate == null)) {
                this.onEndSubscribeToChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSubscribeToChannel);
            }
            if ((this.onSubscribeToChannelCompletedDelegate == null)) {
                this.onSubscribeToChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubscribeToChannelCompleted);
            }
            base.InvokeAsync(this.onBeginSubscribeToChannelDelegate, new object[] {
                        strUserID,
                        strChannelName}, this.onEndSubscribeToChannelDelegate, this.onSubscribeToChannelCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Takes the same two identifiers as SubscribeToChannel and returns a TelmeToDBResult. The
        /// proxy does no checking of either string before the request is sent.
        /// </summary>
        public TelmeToDBResult UnsubscribeFromChannel(string strUserID, string strChannelName) {
            return base.Channel.UnsubscribeFromChannel(strUserID, strChannelName);
        }
        
        /// <summary>
        /// Advanced-browsable start of the asynchronous unsubscribe; pair it with
        /// EndUnsubscribeFromChannel on the IAsyncResult it returns.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUnsubscribeFromChannel(string strUserID, string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUnsubscribeFromChannel(strUserID, strChannelName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUnsubscribeFromChannel(System.IAsyncResult result) {
            return base.Channel.EndUnsubscribeFromChannel(result);
        }
        
        /// <summary>
        /// Unpacks index 0 as the user ID and index 1 as the channel name, which is the order
        /// UnsubscribeFromChannelAsync packs them in.
        /// </summary>
        private System.IAsyncResult OnBeginUnsubscribeFromChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            return this.BeginUnsubscribeFromChannel(strUserID, strChannelName, callback, asyncState);
        }
        
        /// <summary>
        /// The one-element array becomes the Results that OnUnsubscribeFromChannelCompleted hands
        /// to the typed event arguments.
        /// </summary>
        private object[] OnEndUnsubscribeFromChannel(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUnsubscribeFromChannel(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Reached through the posted callback once the call ends, whether it succeeded, failed or
        /// was cancelled. Only the event's handlers learn which of these happened.
        /// </summary>
        private void OnUnsubscribeFromChannelCompleted(object state) {
            if ((this.UnsubscribeFromChannelCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UnsubscribeFromChannelCompleted(this, new UnsubscribeFromChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null-userState overload of the method below.
        /// </summary>
        public void UnsubscribeFromChannelAsync(string strUserID, string strChannelName) {
            this.UnsubscribeFromChannelAsync(strUserID, strChannelName, null);
        }
        
        /// <summary>
        /// For UnsubscribeFromChannelAsync("u7", "news", tag), the argument array is ["u7",
        /// "news"], and tag comes back as UserState in UnsubscribeFromChannelCompleted.
        /// </summary>
        public void UnsubscribeFromChannelAsync(string strUserID, string strChannelName, object userState) {
            if ((this.onBeginUnsubscribeFromChannelDelegate == null)) {
                this.onBeginUnsubscribeFromChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUnsubscribeFromChannel);
            }
            if ((this.onEndUnsubscribeFromChannelDelegate == null)) {
                this.onEndUnsubscribeFromChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUnsubscribeFromChannel);
            }
            if ((this.onUnsubscribeFromChannelCompletedDelegate == null)) {
                this.onUnsubscribeFromChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUnsubscribeFromChannelCompleted);
            }
            base.InvokeAsync(this.onBeginUnsubscribeFromChannelDelegate, new object[] {
                        strUserID,
                        strChannelName}, this.onEndUnsubscribeFromChannelDelegate, this.onUnsubscribeFromChannelCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Works like UnsubscribeFromChannel but also sends free-text comments as a third argument.
        /// The reply type is the same TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult UnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments) {
            return base.Channel.UnsubscribeFromChannelWithComments(strUserID, strChannelName, strComments);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUnsubscribeFromChannelWithComments(strUserID, strChannelName, strComments, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUnsubscribeFromChannelWithComments(System.IAsyncResult result) {
            return base.Channel.EndUnsubscribeFromChannelWithComments(result);
        }
        
        /// <summary>
        /// Reads three string slots: 0 is the user ID, 1 the channel name and 2 the comments. For
        /// the array ["u1", "news", "too many posts"] this calls
        /// BeginUnsubscribeFromChannelWithComments("u1", "news", "too many posts", callback,
        /// asyncState). Reordering the packing in UnsubscribeFromChannelWithCommentsAsync without
        /// changing these indexes would silently move text between parameters.
        /// </summary>
        private System.IAsyncResult OnBeginUnsubscribeFromChannelWithComments(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            string strComments = ((string)(inValues[2]));
            return this.BeginUnsubscribeFromChannelWithComments(strUserID, strChannelName, strComments, callback, asyncState);
        }
        
        /// <summary>
        /// A one-element result array; index 0 holds the TelmeToDBResult.
        /// </summary>
        private object[] OnEndUnsubscribeFromChannelWithComments(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUnsubscribeFromChannelWithComments(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises UnsubscribeFromChannelWithCommentsCompleted only when a handler is attached. The
        /// event arguments reuse the Results array built by
        /// OnEndUnsubscribeFromChannelWithComments.
        /// </summary>
        private void OnUnsubscribeFromChannelWithCommentsCompleted(object state) {
            if ((this.UnsubscribeFromChannelWithCommentsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UnsubscribeFromChannelWithCommentsCompleted(this, new UnsubscribeFromChannelWithCommentsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState, so handlers see UserState as null for calls started
        /// here.
        /// </summary>
        public void UnsubscribeFromChannelWithCommentsAsync(string strUserID, string strChannelName, string strComments) {
            this.UnsubscribeFromChannelWithCommentsAsync(strUserID, strChannelName, strComments, null);
        }
        
        /// <summary>
        /// The three delegate fields below belong to this operation alone. Sharing them with
        /// UnsubscribeFromChannel would route completions to the wrong event.
        /// </summary>
        public void UnsubscribeFromChannelWithCommentsAsync(string strUserID, string strChannelName, string strComments, object userState) {
            if ((this.onBeginUnsubscribeFromChannelWithCommentsDelegate == null)) {
                this.onBeginUnsubscribeFromChannelWithCommentsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUnsubscribeFromChannelWithComments);
            }
            if ((this.onEndUnsubscribeFromChannelWithCommentsDelegate == null)) {
                this.onEndUnsubscribeFromChannelWithCommentsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUnsubscribeFromChannelWithComments);
            }
            if ((this.onUnsubscribeFromChannelWithCommentsCompletedDelegate == null)) {
                this.onUnsubscribeFromChannelWithCommentsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUnsubscribeFromChannelWithCommentsCompleted);
            }
            // The array order user ID, channel name, comments is the contract that
            // OnBeginUnsubscribeFromChannelWithComments relies on.
            base.InvokeAsync(this.onBeginUnsubscribeFromChannelWithCommentsDelegate, new object[] {
                        strUserID,
                        strChannelName,
                        strComments}, this.onEndUnsubscribeFromChannelWithCommentsDelegate, this.onUnsubscribeFromChannelWithCommentsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends a user object and a channel object and returns the TelmeToChannel from the reply.
        /// That object is deserialized separately from the Channel argument, so any values the
        /// service sets appear only in the returned instance.
        /// </summary>
        public TelmeToChannel RegisterUserChannel(TelmeToUser Owner, TelmeToChannel Channel) {
            // base.Channel is ClientBase's proxy channel. Here the base qualifier is what reaches
            // it, because the parameter named Channel hides the inherited property inside this
            // method.
            return base.Channel.RegisterUserChannel(Owner, Channel);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRegisterUserChannel(TelmeToUser Owner, TelmeToChannel Channel, System.AsyncCallback callback, object asyncState) {
            // As in the method above, base.Channel selects the proxy and Channel is the caller's
            // TelmeToChannel argument.
            return base.Channel.BeginRegisterUserChannel(Owner, Channel, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel EndRegisterUserChannel(System.IAsyncResult result) {
            return base.Channel.EndRegisterUserChannel(result);
        }
        
        /// <summary>
        /// Casts index 0 to TelmeToUser and index 1 to TelmeToChannel. Because the two types
        /// differ, a wrong packing order in RegisterUserChannelAsync fails here with an
        /// InvalidCastException instead of sending mixed-up data.
        /// </summary>
        private System.IAsyncResult OnBeginRegisterUserChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeToUser Owner = ((TelmeToUser)(inValues[0]));
            TelmeToChannel Channel = ((TelmeToChannel)(inValues[1]));
            return this.BeginRegisterUserChannel(Owner, Channel, callback, asyncState);
        }
        
        /// <summary>
        /// Carries the returned channel in a one-element array for the completion event.
        /// </summary>
        private object[] OnEndRegisterUserChannel(System.IAsyncResult result) {
            TelmeToChannel retVal = this.EndRegisterUserChannel(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Builds RegisterUserChannelCompletedEventArgs from the posted state. A handler should
        /// check Error and Cancelled before using the channel.
        /// </summary>
        private void OnRegisterUserChannelCompleted(object state) {
            if ((this.RegisterUserChannelCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RegisterUserChannelCompleted(this, new RegisterUserChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RegisterUserChannelAsync(TelmeToUser Owner, TelmeToChannel Channel) {
            this.RegisterUserChannelAsync(Owner, Channel, null);
        }
        
        /// <summary>
        /// Owner goes into slot 0 and Channel into slot 1, matching the casts in
        /// OnBeginRegisterUserChannel.
        /// </summary>
        public void RegisterUserChannelAsync(TelmeToUser Owner, TelmeToChannel Channel, object userState) {
            if ((this.onBeginRegisterUserChannelDelegate == null)) {
                this.onBeginRegisterUserChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRegisterUserChannel);
            }
            if ((this.onEndRegisterUserChannelDelegate == null)) {
                this.onEndRegisterUserChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRegisterUserChannel);
            }
            if ((this.onRegisterUserChannelCompletedDelegate == null)) {
                this.onRegisterUserChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRegisterUserChannelCompleted);
            }
            base.InvokeAsync(this.onBeginRegisterUserChannelDelegate, new object[] {
                        Owner,
                        Channel}, this.onEndRegisterUserChannelDelegate, this.onRegisterUserChannelCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Returns the channel the service reports for the removal as a TelmeToChannel. A failure
        /// surfaces as an exception, not as a status value.
        /// </summary>
        public TelmeToChannel UnregisterUserChannel(TelmeToUser Owner, string strChannelName) {
            // Owner is sent as a whole TelmeToUser object, while the channel to remove is
            // identified only by its name string.
            return base.Channel.UnregisterUserChannel(Owner, strChannelName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUnregisterUserChannel(TelmeToUser Owner, string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUnregisterUserChannel(Owner, strChannelName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel EndUnregisterUserChannel(System.IAsyncResult result) {
            return base.Channel.EndUnregisterUserChannel(result);
        }
        
        /// <summary>
        /// Mixed slot types: index 0 is cast to TelmeToUser and index 1 to string, the order that
        /// UnregisterUserChannelAsync packs.
        /// </summary>
        private System.IAsyncResult OnBeginUnregisterUserChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeToUser Owner = ((TelmeToUser)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            return this.BeginUnregisterUserChannel(Owner, strChannelName, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the channel returned by EndUnregisterUserChannel as element 0 of the Results
        /// array.
        /// </summary>
        private object[] OnEndUnregisterUserChannel(System.IAsyncResult result) {
            TelmeToChannel retVal = this.EndUnregisterUserChannel(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to UnregisterUserChannelCompleted handlers. If none are attached,
        /// the reply and any error are discarded.
        /// </summary>
        private void OnUnregisterUserChannelCompleted(object state) {
            if ((this.UnregisterUserChannelCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UnregisterUserChannelCompleted(this, new UnregisterUserChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UnregisterUserChannelAsync(TelmeToUser Owner, string strChannelName) {
            this.UnregisterUserChannelAsync(Owner, strChannelName, null);
        }
        
        /// <summary>
        /// The delegate fields are created on the first call and kept, so repeated unregister calls
        /// on one client allocate no new delegates.
        /// </summary>
        public void UnregisterUserChannelAsync(TelmeToUser Owner, string strChannelName, object userState) {
            if ((this.onBeginUnregisterUserChannelDelegate == null)) {
                this.onBeginUnregisterUserChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUnregisterUserChannel);
            }
            if ((this.onEndUnregisterUserChannelDelegate == null)) {
                this.onEndUnregisterUserChannelDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUnregisterUserChannel);
            }
            if ((this.onUnregisterUserChannelCompletedDelegate == null)) {
                this.onUnregisterUserChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUnregisterUserChannelCompleted);
            }
            base.InvokeAsync(this.onBeginUnregisterUserChannelDelegate, new object[] {
                        Owner,
                        strChannelName}, this.onEndUnregisterUserChannelDelegate, this.onUnregisterUserChannelCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The answer arrives as a TelmeToDBResult, not a bool, so the caller reads that object to
        /// interpret it.
        /// </summary>
        public TelmeToDBResult IsChannelNameAvailable(string strChannelName) {
            return base.Channel.IsChannelNameAvailable(strChannelName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIsChannelNameAvailable(string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsChannelNameAvailable(strChannelName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndIsChannelNameAvailable(System.IAsyncResult result) {
            return base.Channel.EndIsChannelNameAvailable(result);
        }
        
        /// <summary>
        /// Uses a single slot: index 0 holds the channel name to check.
        /// </summary>
        private System.IAsyncResult OnBeginIsChannelNameAvailable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strChannelName = ((string)(inValues[0]));
            return this.BeginIsChannelNameAvailable(strChannelName, callback, asyncState);
        }
        
        /// <summary>
        /// Places the TelmeToDBResult at index 0 of the Results array.
        /// </summary>
        private object[] OnEndIsChannelNameAvailable(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndIsChannelNameAvailable(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises IsChannelNameAvailableCompleted with the posted results, error, cancel flag and
        /// user state.
        /// </summary>
        private void OnIsChannelNameAvailableCompleted(object state) {
            if ((this.IsChannelNameAvailableCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.IsChannelNameAvailableCompleted(this, new IsChannelNameAvailableCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsChannelNameAvailableAsync(string strChannelName) {
            this.IsChannelNameAvailableAsync(strChannelName, null);
        }
        
        /// <summary>
        /// Packs only the channel name. The completion lands on the synchronization context current
        /// when this method is called.
        /// </summary>
        public void IsChannelNameAvailableAsync(string strChannelName, object userState) {
            if ((this.onBeginIsChannelNameAvailableDelegate == null)) {
                this.onBeginIsChannelNameAvailableDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginIsChannelNameAvailable);
            }
            if ((this.onEndIsChannelNameAvailableDelegate == null)) {
                this.onEndIsChannelNameAvailableDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndIsChannelNameAvailable);
            }
            if ((this.onIsChannelNameAvailableCompletedDelegate == null)) {
                this.onIsChannelNameAvailableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsChannelNameAvailableCompleted);
            }
            base.InvokeAsync(this.onBeginIsChannelNameAvailableDelegate, new object[] {
                        strChannelName}, this.onEndIsChannelNameAvailableDelegate, this.onIsChannelNameAvailableCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Returns the channel array from the service reply for the given e-mail. The proxy passes
        /// through whatever array arrives, whether empty or null.
        /// </summary>
        public TelmeToChannel[] GetUserOwnedChannels(string strEmail) {
            return base.Channel.GetUserOwnedChannels(strEmail);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUserOwnedChannels(string strEmail, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUserOwnedChannels(strEmail, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel[] EndGetUserOwnedChannels(System.IAsyncResult result) {
            return base.Channel.EndGetUserOwnedChannels(result);
        }
        
        /// <summary>
        /// Index 0 is the e-mail string that GetUserOwnedChannelsAsync packed.
        /// </summary>
        private System.IAsyncResult OnBeginGetUserOwnedChannels(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmail = ((string)(inValues[0]));
            return this.BeginGetUserOwnedChannels(strEmail, callback, asyncState);
        }
        
        /// <summary>
        /// The reply is itself an array, so Results is an object array whose element 0 is the
        /// TelmeToChannel[]. A handler must not treat Results as the channel list directly.
        /// </summary>
        private object[] OnEndGetUserOwnedChannels(System.IAsyncResult result) {
            TelmeToChannel[] retVal = this.EndGetUserOwnedChannels(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs once per completed call and forwards to GetUserOwnedChannelsCompleted when it has
        /// handlers.
        /// </summary>
        private void OnGetUserOwnedChannelsCompleted(object state) {
            if ((this.GetUserOwnedChannelsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUserOwnedChannelsCompleted(this, new GetUserOwnedChannelsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUserOwnedChannelsAsync(string strEmail) {
            this.GetUserOwnedChannelsAsync(strEmail, null);
        }
        
        /// <summary>
        /// Packs the e-mail alone. userState lets a caller match each completion to the e-mail it
        /// asked about.
        /// </summary>
        public void GetUserOwnedChannelsAsync(string strEmail, object userState) {
            if ((this.onBeginGetUserOwnedChannelsDelegate == null)) {
                this.onBeginGetUserOwnedChannelsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetUserOwnedChannels);
            }
            if ((this.onEndGetUserOwnedChannelsDelegate == null)) {
                this.onEndGetUserOwnedChannelsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetUserOwnedChannels);
            }
            if ((this.onGetUserOwnedChannelsCompletedDelegate == null)) {
                this.onGetUserOwnedChannelsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUserOwnedChannelsCompleted);
            }
            base.InvokeAsync(this.onBeginGetUserOwnedChannelsDelegate, new object[] {
                        strEmail}, this.onEndGetUserOwnedChannelsDelegate, this.onGetUserOwnedChannelsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the search string through unchanged. Any matching rules belong to the service.
        /// </summary>
        public TelmeToChannel[] GetChannels(string strSearchString) {
            return base.Channel.GetChannels(strSearchString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChannels(string strSearchString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetChannels(strSearchString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel[] EndGetChannels(System.IAsyncResult result) {
            return base.Channel.EndGetChannels(result);
        }
        
        /// <summary>
        /// Index 0 holds the search string.
        /// </summary>
        private System.IAsyncResult OnBeginGetChannels(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strSearchString = ((string)(inValues[0]));
            return this.BeginGetChannels(strSearchString, callback, asyncState);
        }
        
        /// <summary>
        /// As with GetUserOwnedChannels, the TelmeToChannel[] sits whole at element 0 of the
        /// Results array, which is not the list itself.
        /// </summary>
        private object[] OnEndGetChannels(System.IAsyncResult result) {
            TelmeToChannel[] retVal = this.EndGetChannels(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetChannelsCompleted only when a handler is attached.
        /// </summary>
        private void OnGetChannelsCompleted(object state) {
            if ((this.GetChannelsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetChannelsCompleted(this, new GetChannelsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChannelsAsync(string strSearchString) {
            this.GetChannelsAsync(strSearchString, null);
        }
        
        /// <summary>
        /// With several searches in flight, distinct userState values are how handlers tell the
        /// result sets apart, since completions can arrive in any order.
        /// </summary>
        public void GetChannelsAsync(string strSearchString, object userState) {
            if ((this.onBeginGetChannelsDelegate == null)) {
                this.onBeginGetChannelsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetChannels);
            }
            if ((this.onEndGetChannelsDelegate == null)) {
                this.onEndGetChannelsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetChannels);
            }
            if ((this.onGetChannelsCompletedDelegate == null)) {
                this.onGetChannelsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChannelsCompleted);
            }
            base.InvokeAsync(this.onBeginGetChannelsDelegate, new object[] {
                        strSearchString}, this.onEndGetChannelsDelegate, this.onGetChannelsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Fetches one channel by name and returns the TelmeToChannel from the reply.
        /// </summary>
        public TelmeToChannel GetChannelDetails(string strChannelName) {
            return base.Channel.GetChannelDetails(strChannelName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChannelDetails(string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetChannelDetails(strChannelName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToChannel EndGetChannelDetails(System.IAsyncResult result) {
            return base.Channel.EndGetChannelDetails(result);
        }
        
        /// <summary>
        /// Index 0 holds the channel name.
        /// </summary>
        private System.IAsyncResult OnBeginGetChannelDetails(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strChannelName = ((string)(inValues[0]));
            return this.BeginGetChannelDetails(strChannelName, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single channel in a one-element array for the completion event.
        /// </summary>
        private object[] OnEndGetChannelDetails(System.IAsyncResult result) {
            TelmeToChannel retVal = this.EndGetChannelDetails(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to GetChannelDetailsCompleted handlers.
        /// </summary>
        private void OnGetChannelDetailsCompleted(object state) {
            if ((this.GetChannelDetailsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetChannelDetailsCompleted(this, new GetChannelDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChannelDetailsAsync(string strChannelName) {
            this.GetChannelDetailsAsync(strChannelName, null);
        }
        
        /// <summary>
        /// Same lazy setup and single-slot packing as GetChannelsAsync, with its own delegate
        /// fields.
        /// </summary>
        public void GetChannelDetailsAsync(string strChannelName, object userState) {
            if ((this.onBeginGetChannelDetailsDelegate == null)) {
                this.onBeginGetChannelDetailsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetChannelDetails);
            }
            if ((this.onEndGetChannelDetailsDelegate == null)) {
                this.onEndGetChannelDetailsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetChannelDetails);
            }
            if ((this.onGetChannelDetailsCompletedDelegate == null)) {
                this.onGetChannelDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChannelDetailsCompleted);
            }
            base.InvokeAsync(this.onBeginGetChannelDetailsDelegate, new object[] {
                        strChannelName}, this.onEndGetChannelDetailsDelegate, this.onGetChannelDetailsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The new owner is given by e-mail, and success or failure comes back as a
        /// TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult ChangeChannelOwner(string strChannelName, string strNewOwnerEmail) {
            return base.Channel.ChangeChannelOwner(strChannelName, strNewOwnerEmail);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginChangeChannelOwner(string strChannelName, string strNewOwnerEmail, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginChangeChannelOwner(strChannelName, strNewOwnerEmail, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndChangeChannelOwner(System.IAsyncResult result) {
            return base.Channel.EndChangeChannelOwner(result);
        }
        
        /// <summary>
        /// Index 0 is the channel name and index 1 the new owner's e-mail. Both are strings, so the
        /// packing order in ChangeChannelOwnerAsync is the only thing that keeps them apart.
        /// </summary>
        private System.IAsyncResult OnBeginChangeChannelOwner(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strChannelName = ((string)(inValues[0]));
            string strNewOwnerEmail = ((string)(inValues[1]));
            return this.BeginChangeChannelOwner(strChannelName, strNewOwnerEmail, callback, asyncState);
        }
        
        /// <summary>
        /// Places the TelmeToDBResult at index 0 of the Results array.
        /// </summary>
        private object[] OnEndChangeChannelOwner(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndChangeChannelOwner(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Handlers receive Error, Cancelled and UserState as posted by ClientBase.
        /// </summary>
        private void OnChangeChannelOwnerCompleted(object state) {
            if ((this.ChangeChannelOwnerCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ChangeChannelOwnerCompleted(this, new ChangeChannelOwnerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ChangeChannelOwnerAsync(string strChannelName, string strNewOwnerEmail) {
            this.ChangeChannelOwnerAsync(strChannelName, strNewOwnerEmail, null);
        }
        
        public void ChangeChannelOwnerAsync(string strChannelName, string strNewOwnerEmail, object userState) {
            if ((this.onBeginChangeChannelOwnerDelegate == null)) {
                this.onBeginChangeChannelOwnerDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginChangeChannelOwner);
            }
            if ((this.onEndChangeChannelOwnerDelegate == null)) {
                this.onEndChangeChannelOwnerDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndChangeChannelOwner);
            }
            if ((this.onChangeChannelOwnerCompletedDelegate == null)) {
                this.onChangeChannelOwnerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnChangeChannelOwnerCompleted);
            }
            base.InvokeAsync(this.onBeginChangeChannelOwnerDelegate, new object[] {
                        strChannelName,
                        strNewOwnerEmail}, this.onEndChangeChannelOwnerDelegate, this.onChangeChannelOwnerCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the old name, the new name and the owner ID, all strings, in that order, and
        /// returns the TelmeToDBResult from the reply.
        /// </summary>
        public TelmeToDBResult RenameChannel(string strOldName, string strNewName, string strOwnerID) {
            return base.Channel.RenameChannel(strOldName, strNewName, strOwnerID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRenameChannel(string strOldName, string strNewName, string strOwnerID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRenameChannel(strOldName, strNewName, strOwnerID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndRenameChannel(System.IAsyncResult result) {
            return base.Channel.EndRenameChannel(result);
        }
        
        /// <summary>
        /// Uses the same index order as the parameters: 0 is the old name, 1 the new name and 2 the
        /// owner ID. The array ["alpha", "beta", "42"] becomes BeginRenameChannel("alpha", "beta",
        /// "42", callback, asyncState).
        /// </summary>
        private System.IAsyncResult OnBeginRenameChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strOldName = ((string)(inValues[0]));
            string strNewName = ((string)(inValues[1]));
            string strOwnerID = ((string)(inValues[2]));
            return this.BeginRenameChannel(strOldName, strNewName, strOwnerID, callback, asyncState);
        }
        
        /// <summary>
        /// Packs the reply into slot 0 of a one-element array, the shape InvokeAsync expects back
        /// from an EndOperationDelegate.
        /// </summary>
        private object[] OnEndRenameChannel(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndRenameChannel(result);
            return new object[] {
                    retVal};
        }
    }
}
