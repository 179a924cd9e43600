/*
 * Exposes each ITelmeToService operation in three calling styles over one channel: a blocking
 * method, a Begin/End pair, and an event-based XxxAsync method. The blocking and Begin/End members
 * pass their arguments straight to base.Channel. An XxxAsync call packs its arguments into an
 * object array, and ClientBase.InvokeAsync hands that array to the private OnBeginXxx, which
 * unpacks it by position and calls BeginXxx. When the call finishes, OnEndXxx calls EndXxx and
 * wraps the result in a one-element array, and OnXxxCompleted turns the framework's completion
 * args into the operation's typed args and raises XxxCompleted. The three delegates for each
 * operation are built on first use and kept in instance fields.
 */
namespace TelmeTo.ServiceReference {
    using System;
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        /// <summary>
        /// Starts the call on the channel and returns at once. callback runs when the reply or a
        /// failure arrives, and asyncState comes back on the IAsyncResult. Each Begin call needs
        /// exactly one EndSendDownloadLink call with the returned IAsyncResult to collect the
        /// string or the exception. The Advanced attribute only hides the member from some editor
        /// completion lists; it stays callable.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendDownloadLink(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendDownloadLink(strEmailAddress, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call tied to result has finished, then returns the service's string. A
        /// fault or communication error raised during the call is thrown here, not by
        /// BeginSendDownloadLink.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendDownloadLink(System.IAsyncResult result) {
            return base.Channel.EndSendDownloadLink(result);
        }
        
        /// <summary>
        /// InvokeAsync calls this with the array built in SendDownloadLinkAsync, so index 0 must
        /// hold the email string. asyncState here is the context object InvokeAsync uses to route
        /// the completion, not the caller's userState. It must be passed on unchanged.
        /// </summary>
        private System.IAsyncResult OnBeginSendDownloadLink(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSendDownloadLink(strEmailAddress, callback, asyncState);
        }
        
        /// <summary>
        /// Runs after the channel signals completion. The returned string becomes Results[0] in the
        /// completion args that InvokeAsync hands to OnSendDownloadLinkCompleted.
        /// </summary>
        private object[] OnEndSendDownloadLink(System.IAsyncResult result) {
            string retVal = this.EndSendDownloadLink(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Posted through the SynchronizationContext that was current when SendDownloadLinkAsync
        /// was called, so in a UI application the handlers run on that UI thread. Results, Error,
        /// Cancelled and UserState are copied into the typed args. If there is no subscriber, the
        /// outcome is dropped, and so is any error.
        /// </summary>
        private void OnSendDownloadLinkCompleted(object state) {
            if ((this.SendDownloadLinkCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendDownloadLinkCompleted(this, new SendDownloadLinkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload without userState. Handlers then see a null UserState, so callers with several
        /// overlapping requests cannot tell them apart by state.
        /// </summary>
        public void SendDownloadLinkAsync(string strEmailAddress) {
            this.SendDownloadLinkAsync(strEmailAddress, null);
        }
        
        /// <summary>
        /// The delegates are created only while their fields are null, then reused, so later calls
        /// allocate no new delegates. The method returns without waiting, and the string arrives
        /// only through SendDownloadLinkCompleted.
        /// </summary>
        public void SendDownloadLinkAsync(string strEmailAddress, object userState) {
            if ((this.onBeginSendDownloadLinkDelegate == null)) {
                this.onBeginSendDownloadLinkDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendDownloadLink);
            }
            if ((this.onEndSendDownloadLinkDelegate == null)) {
                this.onEndSendDownloadLinkDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendDownloadLink);
            }
            if ((this.onSendDownloadLinkCompletedDelegate == null)) {
                this.onSendDownloadLinkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendDownloadLinkCompleted);
            }
            // The one-element array is the contract with OnBeginSendDownloadLink. userState stays
            // on the client and comes back as UserState in the completion; it is not sent to the
            // service.
            base.InvokeAsync(this.onBeginSendDownloadLinkDelegate, new object[] {
                        strEmailAddress}, this.onEndSendDownloadLinkDelegate, this.onSendDownloadLinkCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call that sends the eight strings in this order and returns the service's
        /// string reply. Faults and communication errors are thrown to the caller. Every parameter
        /// is a string, so the compiler cannot catch swapped arguments.
        /// </summary>
        public string SendInvitation(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template) {
            return base.Channel.SendInvitation(strSendTo, recipientName, strSendFrom, senderName, strMessage, channel, packageId, template);
        }
        
        /// <summary>
        /// Takes the same eight arguments as SendInvitation plus callback and asyncState. The
        /// string result is only available by calling EndSendInvitation with the returned
        /// IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendInvitation(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendInvitation(strSendTo, recipientName, strSendFrom, senderName, strMessage, channel, packageId, template, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until that invitation call completes and rethrows any failure from it. Call it
        /// once for each BeginSendInvitation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendInvitation(System.IAsyncResult result) {
            return base.Channel.EndSendInvitation(result);
        }
        
        /// <summary>
        /// Reads the strings back by position, indexes 0 through 7, in the order
        /// SendInvitationAsync wrote them. A reordering made in one place but not the other still
        /// compiles and runs, but it sends values in the wrong fields. An array shorter than eight
        /// elements throws IndexOutOfRangeException.
        /// </summary>
        private System.IAsyncResult OnBeginSendInvitation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strSendTo = ((string)(inValues[0]));
            string recipientName = ((string)(inValues[1]));
            string strSendFrom = ((string)(inValues[2]));
            string senderName = ((string)(inValues[3]));
            string strMessage = ((string)(inValues[4]));
            string channel = ((string)(inValues[5]));
            string packageId = ((string)(inValues[6]));
            string template = ((string)(inValues[7]));
            return this.BeginSendInvitation(strSendTo, recipientName, strSendFrom, senderName, strMessage, channel, packageId, template, callback, asyncState);
        }
        
        /// <summary>
        /// The reply string is the only element. SendInvitationCompletedEventArgs receives this
        /// array as Results.
        /// </summary>
        private object[] OnEndSendInvitation(System.IAsyncResult result) {
            string retVal = this.EndSendInvitation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The cast relies on state being the InvokeAsyncCompletedEventArgs that InvokeAsync posts
        /// to this callback. Posting any other object here would throw InvalidCastException.
        /// </summary>
        private void OnSendInvitationCompleted(object state) {
            if ((this.SendInvitationCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendInvitationCompleted(this, new SendInvitationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState. The request is sent just the same.
        /// </summary>
        public void SendInvitationAsync(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template) {
            this.SendInvitationAsync(strSendTo, recipientName, strSendFrom, senderName, strMessage, channel, packageId, template, null);
        }
        
        /// <summary>
        /// Each call starts an independent request. The cached delegates are shared between calls,
        /// but every call gets its own argument array and its own completion.
        /// </summary>
        public void SendInvitationAsync(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template, object userState) {
            if ((this.onBeginSendInvitationDelegate == null)) {
                this.onBeginSendInvitationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendInvitation);
            }
            if ((this.onEndSendInvitationDelegate == null)) {
                this.onEndSendInvitationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendInvitation);
            }
            if ((this.onSendInvitationCompletedDelegate == null)) {
                this.onSendInvitationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendInvitationCompleted);
            }
            // The order is strSendTo, recipientName, strSendFrom, senderName, strMessage, channel,
            // packageId, template, which matches indexes 0 to 7 in OnBeginSendInvitation.
            base.InvokeAsync(this.onBeginSendInvitationDelegate, new object[] {
                        strSendTo,
                        recipientName,
                        strSendFrom,
                        senderName,
                        strMessage,
                        channel,
                        packageId,
                        template}, this.onEndSendInvitationDelegate, this.onSendInvitationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Returns a TelmeToDBResult rather than a string, unlike the mail-sending operations.
        /// </summary>
        public TelmeToDBResult QueueInvitation(string email, string fullname, string location, string source, string invitationStatus) {
            // The five strings are sent as given. The service's outcome comes back as a
            // TelmeToDBResult, while a failure of the call itself is thrown as an exception.
            return base.Channel.QueueInvitation(email, fullname, location, source, invitationStatus);
        }
        
        /// <summary>
        /// Starts QueueInvitation without blocking. The TelmeToDBResult is collected later through
        /// EndQueueInvitation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginQueueInvitation(string email, string fullname, string location, string source, string invitationStatus, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginQueueInvitation(email, fullname, location, source, invitationStatus, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToDBResult for the call behind result and rethrows any failure from
        /// that call. Call it once for each BeginQueueInvitation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndQueueInvitation(System.IAsyncResult result) {
            return base.Channel.EndQueueInvitation(result);
        }
        
        /// <summary>
        /// Unpacks five strings at indexes 0 to 4, the layout QueueInvitationAsync builds.
        /// QueueInvitationEx uses the same first five positions with zipCode added at index 5.
        /// </summary>
        private System.IAsyncResult OnBeginQueueInvitation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string email = ((string)(inValues[0]));
            string fullname = ((string)(inValues[1]));
            string location = ((string)(inValues[2]));
            string source = ((string)(inValues[3]));
            string invitationStatus = ((string)(inValues[4]));
            return this.BeginQueueInvitation(email, fullname, location, source, invitationStatus, callback, asyncState);
        }
        
        /// <summary>
        /// The single TelmeToDBResult is placed at index 0, where
        /// QueueInvitationCompletedEventArgs expects it.
        /// </summary>
        private object[] OnEndQueueInvitation(System.IAsyncResult result) {
            // If EndQueueInvitation throws, no array is returned, and the completion carries the
            // exception instead of a result.
            TelmeToDBResult retVal = this.EndQueueInvitation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Wraps the framework args in QueueInvitationCompletedEventArgs and raises the event only
        /// if at least one handler is attached when the completion is posted.
        /// </summary>
        private void OnQueueInvitationCompleted(object state) {
            if ((this.QueueInvitationCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.QueueInvitationCompleted(this, new QueueInvitationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState, so handlers get UserState as null.
        /// </summary>
        public void QueueInvitationAsync(string email, string fullname, string location, string source, string invitationStatus) {
            this.QueueInvitationAsync(email, fullname, location, source, invitationStatus, null);
        }
        
        /// <summary>
        /// Builds or reuses the three QueueInvitation delegates, then hands the five-element array
        /// to InvokeAsync and returns without waiting.
        /// </summary>
        public void QueueInvitationAsync(string email, string fullname, string location, string source, string invitationStatus, object userState) {
            if ((this.onBeginQueueInvitationDelegate == null)) {
                this.onBeginQueueInvitationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginQueueInvitation);
            }
            if ((this.onEndQueueInvitationDelegate == null)) {
                this.onEndQueueInvitationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndQueueInvitation);
            }
            if ((this.onQueueInvitationCompletedDelegate == null)) {
                this.onQueueInvitationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnQueueInvitationCompleted);
            }
            // The element order email, fullname, location, source, invitationStatus must match the
            // indexes read in OnBeginQueueInvitation.
            base.InvokeAsync(this.onBeginQueueInvitationDelegate, new object[] {
                        email,
                        fullname,
                        location,
                        source,
                        invitationStatus}, this.onEndQueueInvitationDelegate, this.onQueueInvitationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Like QueueInvitation with a sixth string, zipCode, but it goes to its own channel
        /// operation. The caller chooses between the two; an empty zipCode does not send this call
        /// to QueueInvitation.
        /// </summary>
        public TelmeToDBResult QueueInvitationEx(string email, string fullname, string location, string source, string invitationStatus, string zipCode) {
            return base.Channel.QueueInvitationEx(email, fullname, location, source, invitationStatus, zipCode);
        }
        
        /// <summary>
        /// Starts QueueInvitationEx. Pair it with exactly one EndQueueInvitationEx call to get the
        /// TelmeToDBResult or the exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginQueueInvitationEx(string email, string fullname, string location, string source, string invitationStatus, string zipCode, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginQueueInvitationEx(email, fullname, location, source, invitationStatus, zipCode, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call finishes. It returns the service's TelmeToDBResult or rethrows the
        /// call's failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndQueueInvitationEx(System.IAsyncResult result) {
            return base.Channel.EndQueueInvitationEx(result);
        }
        
        /// <summary>
        /// zipCode is read from index 5, after the five fields it shares with QueueInvitation. The
        /// array from QueueInvitationExAsync must therefore have six elements.
        /// </summary>
        private System.IAsyncResult OnBeginQueueInvitationEx(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string email = ((string)(inValues[0]));
            string fullname = ((string)(inValues[1]));
            string location = ((string)(inValues[2]));
            string source = ((string)(inValues[3]));
            string invitationStatus = ((string)(inValues[4]));
            string zipCode = ((string)(inValues[5]));
            return this.BeginQueueInvitationEx(email, fullname, location, source, invitationStatus, zipCode, callback, asyncState);
        }
        
        /// <summary>
        /// Stores the TelmeToDBResult at index 0, where QueueInvitationExCompletedEventArgs looks
        /// for it.
        /// </summary>
        private object[] OnEndQueueInvitationEx(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndQueueInvitationEx(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the context captured by QueueInvitationExAsync. Results, Error, Cancelled and
        /// UserState are copied into the typed args.
        /// </summary>
        private void OnQueueInvitationExCompleted(object state) {
            if ((this.QueueInvitationExCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.QueueInvitationExCompleted(this, new QueueInvitationExCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with no userState.
        /// </summary>
        public void QueueInvitationExAsync(string email, string fullname, string location, string source, string invitationStatus, string zipCode) {
            this.QueueInvitationExAsync(email, fullname, location, source, invitationStatus, zipCode, null);
        }
        
        /// <summary>
        /// Lazily creates the three QueueInvitationEx delegates and then starts the request through
        /// InvokeAsync. The TelmeToDBResult arrives through QueueInvitationExCompleted.
        /// </summary>
        public void QueueInvitationExAsync(string email, string fullname, string location, string source, string invitationStatus, string zipCode, object userState) {
            if ((this.onBeginQueueInvitationExDelegate == null)) {
                this.onBeginQueueInvitationExDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginQueueInvitationEx);
            }
            if ((this.onEndQueueInvitationExDelegate == null)) {
                this.onEndQueueInvitationExDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndQueueInvitationEx);
            }
            if ((this.onQueueInvitationExCompletedDelegate == null)) {
                this.onQueueInvitationExCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnQueueInvitationExCompleted);
            }
            // The six-element order here is the one OnBeginQueueInvitationEx unpacks.
            base.InvokeAsync(this.onBeginQueueInvitationExDelegate, new object[] {
                        email,
                        fullname,
                        location,
                        source,
                        invitationStatus,
                        zipCode}, this.onEndQueueInvitationExDelegate, this.onQueueInvitationExCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call that passes the package ID, email address and channel strings unchanged
        /// and returns the service's string reply.
        /// </summary>
        public string AddRecipientToPackage(string strPackageID, string strEmailAddress, string strChannel) {
            return base.Channel.AddRecipientToPackage(strPackageID, strEmailAddress, strChannel);
        }
        
        /// <summary>
        /// Non-blocking start of AddRecipientToPackage. The reply is read with
        /// EndAddRecipientToPackage.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddRecipientToPackage(string strPackageID, string strEmailAddress, string strChannel, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddRecipientToPackage(strPackageID, strEmailAddress, strChannel, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the reply string or rethrows the failure of the call behind result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndAddRecipientToPackage(System.IAsyncResult result) {
            return base.Channel.EndAddRecipientToPackage(result);
        }
        
        /// <summary>
        /// Index 0 is the package ID, 1 is the email address and 2 is the channel. All three are
        /// strings, so a reordering is not caught by the casts.
        /// </summary>
        private System.IAsyncResult OnBeginAddRecipientToPackage(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strEmailAddress = ((string)(inValues[1]));
            string strChannel = ((string)(inValues[2]));
            return this.BeginAddRecipientToPackage(strPackageID, strEmailAddress, strChannel, callback, asyncState);
        }
        
        /// <summary>
        /// The single reply string is placed at index 0 for
        /// AddRecipientToPackageCompletedEventArgs.
        /// </summary>
        private object[] OnEndAddRecipientToPackage(System.IAsyncResult result) {
            string retVal = this.EndAddRecipientToPackage(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised only when a handler exists. Otherwise the reply and any error are discarded.
        /// </summary>
        private void OnAddRecipientToPackageCompleted(object state) {
            if ((this.AddRecipientToPackageCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddRecipientToPackageCompleted(this, new AddRecipientToPackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void AddRecipientToPackageAsync(string strPackageID, string strEmailAddress, string strChannel) {
            this.AddRecipientToPackageAsync(strPackageID, strEmailAddress, strChannel, null);
        }
        
        /// <summary>
        /// Reuses the cached delegates after the first call and returns at once. The outcome
        /// arrives through AddRecipientToPackageCompleted.
        /// </summary>
        public void AddRecipientToPackageAsync(string strPackageID, string strEmailAddress, string strChannel, object userState) {
            if ((this.onBeginAddRecipientToPackageDelegate == null)) {
                this.onBeginAddRecipientToPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginAddRecipientToPackage);
            }
            if ((this.onEndAddRecipientToPackageDelegate == null)) {
                this.onEndAddRecipientToPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndAddRecipientToPackage);
            }
            if ((this.onAddRecipientToPackageCompletedDelegate == null)) {
                this.onAddRecipientToPackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddRecipientToPackageCompleted);
            }
            // The array order must stay strPackageID, strEmailAddress, strChannel to match
            // OnBeginAddRecipientToPackage.
            base.InvokeAsync(this.onBeginAddRecipientToPackageDelegate, new object[] {
                        strPackageID,
                        strEmailAddress,
                        strChannel}, this.onEndAddRecipientToPackageDelegate, this.onAddRecipientToPackageCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends sender, password, the AjaxServiceRecipient array, package ID and message to the
        /// service and returns its string reply. The password string is passed through unchanged.
        /// </summary>
        public string ForwardDravelia(string strSender, string strPassword, AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage) {
            return base.Channel.ForwardDravelia(strSender, strPassword, Recipients, strPackageID, strMessage);
        }
        
        /// <summary>
        /// Starts ForwardDravelia on the channel. callback and asyncState follow the usual
        /// Begin/End pattern.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginForwardDravelia(string strSender, string strPassword, AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginForwardDravelia(strSender, strPassword, Recipients, strPackageID, strMessage, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks for the call behind result and returns its string, or throws the call's failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndForwardDravelia(System.IAsyncResult result) {
            return base.Channel.EndForwardDravelia(result);
        }
        
        /// <summary>
        /// Index 2 is the only element not cast to string. Moving the Recipients position in
        /// ForwardDraveliaAsync without moving it here makes this cast throw.
        /// </summary>
        private System.IAsyncResult OnBeginForwardDravelia(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strSender = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            // Casting null to an array type succeeds, so a null Recipients reaches
            // BeginForwardDravelia unchanged.
            AjaxServiceRecipient[] Recipients = ((AjaxServiceRecipient[])(inValues[2]));
            string strPackageID = ((string)(inValues[3]));
            string strMessage = ((string)(inValues[4]));
            return this.BeginForwardDravelia(strSender, strPassword, Recipients, strPackageID, strMessage, callback, asyncState);
        }
        
        /// <summary>
        /// The reply string becomes Results[0]. When EndForwardDravelia throws, this array is never
        /// built.
        /// </summary>
        private object[] OnEndForwardDravelia(System.IAsyncResult result) {
            string retVal = this.EndForwardDravelia(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the context captured at ForwardDraveliaAsync. Errors reach only subscribers to
        /// ForwardDraveliaCompleted.
        /// </summary>
        private void OnForwardDraveliaCompleted(object state) {
            if ((this.ForwardDraveliaCompleted != null)) {
                // When the call failed, e.Error holds the exception and e.Results is null, because
                // OnEndForwardDravelia returned nothing.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ForwardDraveliaCompleted(this, new ForwardDraveliaCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void ForwardDraveliaAsync(string strSender, string strPassword, AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage) {
            this.ForwardDraveliaAsync(strSender, strPassword, Recipients, strPackageID, strMessage, null);
        }
        
        /// <summary>
        /// Builds the ForwardDravelia delegates the first time and reuses them afterwards, then
        /// starts the request without blocking.
        /// </summary>
        public void ForwardDraveliaAsync(string strSender, string strPassword, AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage, object userState) {
            if ((this.onBeginForwardDraveliaDelegate == null)) {
                this.onBeginForwardDraveliaDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginForwardDravelia);
            }
            if ((this.onEndForwardDraveliaDelegate == null)) {
                this.onEndForwardDraveliaDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndForwardDravelia);
            }
            if ((this.onForwardDraveliaCompletedDelegate == null)) {
                this.onForwardDraveliaCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnForwardDraveliaCompleted);
            }
            // Recipients sits at index 2 between four strings, which is the position
            // OnBeginForwardDravelia casts back to an array.
            base.InvokeAsync(this.onBeginForwardDraveliaDelegate, new object[] {
                        strSender,
                        strPassword,
                        Recipients,
                        strPackageID,
                        strMessage}, this.onEndForwardDraveliaDelegate, this.onForwardDraveliaCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Unlike ForwardDravelia, this takes a single recipient string instead of an array.
        /// </summary>
        public string ReplyToDravelia(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage) {
            // Blocking call that returns the service's string reply. Faults and transport errors
            // are thrown.
            return base.Channel.ReplyToDravelia(strSender, strPassword, strRecipient, strPackageID, strMessage);
        }
        
        /// <summary>
        /// Starts ReplyToDravelia without blocking. The reply is read through EndReplyToDravelia.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginReplyToDravelia(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginReplyToDravelia(strSender, strPassword, strRecipient, strPackageID, strMessage, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string from the call behind result, or rethrows its failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndReplyToDravelia(System.IAsyncResult result) {
            return base.Channel.EndReplyToDravelia(result);
        }
        
        /// <summary>
        /// The five strings are read by position. Sender and recipient are both strings, so
        /// swapping them in ReplyToDraveliaAsync would go unnoticed.
        /// </summary>
        private System.IAsyncResult OnBeginReplyToDravelia(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strSender = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            // Index 2 holds a single recipient string here, while ForwardDravelia keeps its
            // recipient array in the same slot.
            string strRecipient = ((string)(inValues[2]));
            string strPackageID = ((string)(inValues[3]));
            string strMessage = ((string)(inValues[4]));
            return this.BeginReplyToDravelia(strSender, strPassword, strRecipient, strPackageID, strMessage, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the reply string in a one-element array for ReplyToDraveliaCompletedEventArgs.
        /// </summary>
        private object[] OnEndReplyToDravelia(System.IAsyncResult result) {
            string retVal = this.EndReplyToDravelia(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Not raised when ReplyToDraveliaCompleted has no handlers; the result is then discarded.
        /// </summary>
        private void OnReplyToDraveliaCompleted(object state) {
            if ((this.ReplyToDraveliaCompleted != null)) {
                // The cast assumes state is the InvokeAsyncCompletedEventArgs posted by
                // InvokeAsync.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ReplyToDraveliaCompleted(this, new ReplyToDraveliaCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with no userState.
        /// </summary>
        public void ReplyToDraveliaAsync(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage) {
            this.ReplyToDraveliaAsync(strSender, strPassword, strRecipient, strPackageID, strMessage, null);
        }
        
        /// <summary>
        /// Lazily creates the three ReplyToDravelia delegates, then hands the five strings to
        /// InvokeAsync.
        /// </summary>
        public void ReplyToDraveliaAsync(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage, object userState) {
            if ((this.onBeginReplyToDraveliaDelegate == null)) {
                this.onBeginReplyToDraveliaDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginReplyToDravelia);
            }
            if ((this.onEndReplyToDraveliaDelegate == null)) {
                this.onEndReplyToDraveliaDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndReplyToDravelia);
            }
            if ((this.onReplyToDraveliaCompletedDelegate == null)) {
                this.onReplyToDraveliaCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnReplyToDraveliaCompleted);
            }
            // The order strSender, strPassword, strRecipient, strPackageID, strMessage must match
            // the indexes read in OnBeginReplyToDravelia.
            base.InvokeAsync(this.onBeginReplyToDraveliaDelegate, new object[] {
                        strSender,
                        strPassword,
                        strRecipient,
                        strPackageID,
                        strMessage}, this.onEndReplyToDraveliaDelegate, this.onReplyToDraveliaCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The three strings are passed unchanged. This method does no hashing or checking of its
        /// own and returns the service's string reply.
        /// </summary>
        public string ChangePassword(string strUserID, string strHashedPassword, string strNewPassword) {
            return base.Channel.ChangePassword(strUserID, strHashedPassword, strNewPassword);
        }
        
        /// <summary>
        /// Starts ChangePassword. Pair it with one EndChangePassword call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginChangePassword(string strUserID, string strHashedPassword, string strNewPassword, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginChangePassword(strUserID, strHashedPassword, strNewPassword, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the reply string or rethrows the failure of the call behind result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndChangePassword(System.IAsyncResult result) {
            return base.Channel.EndChangePassword(result);
        }
        
        /// <summary>
        /// Reads user ID, hashed password and new password from indexes 0 to 2. All are strings, so
        /// a mismatched order would go unnoticed.
        /// </summary>
        private System.IAsyncResult OnBeginChangePassword(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strHashedPassword = ((string)(inValues[1]));
            string strNewPassword = ((string)(inValues[2]));
            return this.BeginChangePassword(strUserID, strHashedPassword, strNewPassword, callback, asyncState);
        }
        
        /// <summary>
        /// The reply string is placed at index 0 for ChangePasswordCompletedEventArgs.
        /// </summary>
        private object[] OnEndChangePassword(System.IAsyncResult result) {
            string retVal = this.EndChangePassword(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured at ChangePasswordAsync, and only when handlers exist.
        /// </summary>
        private void OnChangePasswordCompleted(object state) {
            if ((this.ChangePasswordCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ChangePasswordCompleted(this, new ChangePasswordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void ChangePasswordAsync(string strUserID, string strHashedPassword, string strNewPassword) {
            this.ChangePasswordAsync(strUserID, strHashedPassword, strNewPassword, null);
        }
        
        /// <summary>
        /// Reuses the cached delegates and returns immediately. The reply arrives through
        /// ChangePasswordCompleted.
        /// </summary>
        public void ChangePasswordAsync(string strUserID, string strHashedPassword, string strNewPassword, object userState) {
            if ((this.onBeginChangePasswordDelegate == null)) {
                this.onBeginChangePasswordDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginChangePassword);
            }
            if ((this.onEndChangePasswordDelegate == null)) {
                this.onEndChangePasswordDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndChangePassword);
            }
            if ((this.onChangePasswordCompletedDelegate == null)) {
                this.onChangePasswordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnChangePasswordCompleted);
            }
            // The three-element order here defines the indexes OnBeginChangePassword reads.
            base.InvokeAsync(this.onBeginChangePasswordDelegate, new object[] {
                        strUserID,
                        strHashedPassword,
                        strNewPassword}, this.onEndChangePasswordDelegate, this.onChangePasswordCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Like ChangePassword with a fourth string, strName, and sent to its own channel
        /// operation. It returns the service's string reply.
        /// </summary>
        public string ChangePasswordUpdateName(string strUserID, string strHashedPassword, string strNewPassword, string strName) {
            return base.Channel.ChangePasswordUpdateName(strUserID, strHashedPassword, strNewPassword, strName);
        }
        
        /// <summary>
        /// Starts ChangePasswordUpdateName. The reply is collected through
        /// EndChangePasswordUpdateName.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginChangePasswordUpdateName(string strUserID, string strHashedPassword, string strNewPassword, string strName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginChangePasswordUpdateName(strUserID, strHashedPassword, strNewPassword, strName, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call completes, then returns the string or rethrows the call's failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndChangePasswordUpdateName(System.IAsyncResult result) {
            return base.Channel.EndChangePasswordUpdateName(result);
        }
        
        /// <summary>
        /// strName comes from index 3, after the three values shared with ChangePassword.
        /// </summary>
        private System.IAsyncResult OnBeginChangePasswordUpdateName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strHashedPassword = ((string)(inValues[1]));
            string strNewPassword = ((string)(inValues[2]));
            string strName = ((string)(inValues[3]));
            return this.BeginChangePasswordUpdateName(strUserID, strHashedPassword, strNewPassword, strName, callback, asyncState);
        }
        
        /// <summary>
        /// Places the reply string at index 0.
        /// </summary>
        private object[] OnEndChangePasswordUpdateName(System.IAsyncResult result) {
            string retVal = this.EndChangePasswordUpdateName(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Builds ChangePasswordUpdateNameCompletedEventArgs from the framework args and raises the
        /// event if anyone is subscribed.
        /// </summary>
        private void OnChangePasswordUpdateNameCompleted(object state) {
            if ((this.ChangePasswordUpdateNameCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ChangePasswordUpdateNameCompleted(this, new ChangePasswordUpdateNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with no userState.
        /// </summary>
        public void ChangePasswordUpdateNameAsync(string strUserID, string strHashedPassword, string strNewPassword, string strName) {
            this.ChangePasswordUpdateNameAsync(strUserID, strHashedPassword, strNewPassword, strName, null);
        }
        
        /// <summary>
        /// Creates the delegates on first use, then starts the request without waiting.
        /// </summary>
        public void ChangePasswordUpdateNameAsync(string strUserID, string strHashedPassword, string strNewPassword, string strName, object userState) {
            if ((this.onBeginChangePasswordUpdateNameDelegate == null)) {
                this.onBeginChangePasswordUpdateNameDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginChangePasswordUpdateName);
            }
            if ((this.onEndChangePasswordUpdateNameDelegate == null)) {
                this.onEndChangePasswordUpdateNameDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndChangePasswordUpdateName);
            }
            if ((this.onChangePasswordUpdateNameCompletedDelegate == null)) {
                this.onChangePasswordUpdateNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnChangePasswordUpdateNameCompleted);
            }
            // The four-element order must match OnBeginChangePasswordUpdateName.
            base.InvokeAsync(this.onBeginChangePasswordUpdateNameDelegate, new object[] {
                        strUserID,
                        strHashedPassword,
                        strNewPassword,
                        strName}, this.onEndChangePasswordUpdateNameDelegate, this.onChangePasswordUpdateNameCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends strDomain and strQuery verbatim and returns the string array taken from the
        /// service's reply.
        /// </summary>
        public string[] GetItemNamesFromQuery(string strDomain, string strQuery) {
            return base.Channel.GetItemNamesFromQuery(strDomain, strQuery);
        }
        
        /// <summary>
        /// Starts GetItemNamesFromQuery. The array is read later with EndGetItemNamesFromQuery.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetItemNamesFromQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetItemNamesFromQuery(strDomain, strQuery, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string array for the call behind result, or rethrows its failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string[] EndGetItemNamesFromQuery(System.IAsyncResult result) {
            return base.Channel.EndGetItemNamesFromQuery(result);
        }
        
        /// <summary>
        /// Index 0 is the domain and index 1 is the query. Both are strings, so swapping them
        /// compiles but sends the wrong values.
        /// </summary>
        private System.IAsyncResult OnBeginGetItemNamesFromQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strDomain = ((string)(inValues[0]));
            string strQuery = ((string)(inValues[1]));
            return this.BeginGetItemNamesFromQuery(strDomain, strQuery, callback, asyncState);
        }
        
        /// <summary>
        /// The whole string array is stored as one element at index 0 rather than spread across
        /// Results, so Results has length 1 whatever the number of names.
        /// </summary>
        private object[] OnEndGetItemNamesFromQuery(System.IAsyncResult result) {
            string[] retVal = this.EndGetItemNamesFromQuery(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context only when handlers exist. Otherwise the names are
        /// discarded.
        /// </summary>
        private void OnGetItemNamesFromQueryCompleted(object state) {
            if ((this.GetItemNamesFromQueryCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetItemNamesFromQueryCompleted(this, new GetItemNamesFromQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetItemNamesFromQueryAsync(string strDomain, string strQuery) {
            this.GetItemNamesFromQueryAsync(strDomain, strQuery, null);
        }
        
        /// <summary>
        /// Reuses the cached delegates after the first call and returns immediately.
        /// </summary>
        public void GetItemNamesFromQueryAsync(string strDomain, string strQuery, object userState) {
            if ((this.onBeginGetItemNamesFromQueryDelegate == null)) {
                this.onBeginGetItemNamesFromQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetItemNamesFromQuery);
            }
            if ((this.onEndGetItemNamesFromQueryDelegate == null)) {
                this.onEndGetItemNamesFromQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetItemNamesFromQuery);
            }
            if ((this.onGetItemNamesFromQueryCompletedDelegate == null)) {
                this.onGetItemNamesFromQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetItemNamesFromQueryCompleted);
            }
            // The two-element order must match OnBeginGetItemNamesFromQuery.
            base.InvokeAsync(this.onBeginGetItemNamesFromQueryDelegate, new object[] {
                        strDomain,
                        strQuery}, this.onEndGetItemNamesFromQueryDelegate, this.onGetItemNamesFromQueryCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call. The item name is passed through unchanged, and the outcome is reported in
        /// the returned TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult DeleteDatabaseItem(string strItemName) {
            // A failure of the call itself is thrown rather than reported in the TelmeToDBResult.
            return base.Channel.DeleteDatabaseItem(strItemName);
        }
        
        /// <summary>
        /// Starts DeleteDatabaseItem. Pair it with one EndDeleteDatabaseItem call using the
        /// returned IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDeleteDatabaseItem(string strItemName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteDatabaseItem(strItemName, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the deletion call finishes and returns the service's TelmeToDBResult, or
        /// rethrows the call's failure.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndDeleteDatabaseItem(System.IAsyncResult result) {
            return base.Channel.EndDeleteDatabaseItem(result);
        }
        
        /// <summary>
        /// The item name is the only input, read from index 0.
        /// </summary>
        private System.IAsyncResult OnBeginDeleteDatabaseItem(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strItemName = ((string)(inValues[0]));
            return this.BeginDeleteDatabaseItem(strItemName, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToDBResult is wrapped at index 0, the same way as the other operations.
        /// </summary>
        private object[] OnEndDeleteDatabaseItem(System.IAsyncResult result) {
            // When EndDeleteDatabaseItem throws, no array is built, and the exception travels with
            // the completion instead.
            TelmeToDBResult retVal = this.EndDeleteDatabaseItem(result);
            return new object[] {
                    retVal};
        }
    }
}
