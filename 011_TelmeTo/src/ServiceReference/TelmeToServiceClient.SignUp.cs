/*
 * Client-side proxy for the remote ITelmeToService contract, covering sign-up, activation, opt-in
 * and opt-out, incoming-mail filtering, new users, verification email, contacts and channel or
 * package queries. Most operations come in three calling styles. Synchronous methods forward to
 * base.Channel and block until the reply arrives. Begin/End pairs forward to the channel's
 * asynchronous pattern. Event-based ...Async methods pack their arguments into an object array and
 * hand three cached delegates to ClientBase.InvokeAsync. That path runs the OnBegin helper, which
 * unpacks the array by fixed index, then the OnEnd helper, which wraps the single return value in
 * a one-element array, and finally posts the Completed helper that raises the public event.
 */
namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        
        /// <summary>
        /// Starts the operation through the event-based pattern and returns at once. The outcome
        /// arrives only through the completion callback stored below, not as a return value. On the
        /// first call each delegate field is null, so all three are built here and kept on this
        /// instance. Later calls reuse the same three objects.
        /// </summary>
        public void IncrementPackageClientViewsAsync(string strPackageID, string strUserID, object userState) {
            if ((this.onBeginIncrementPackageClientViewsDelegate == null)) {
                this.onBeginIncrementPackageClientViewsDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginIncrementPackageClientViews);
            }
            if ((this.onEndIncrementPackageClientViewsDelegate == null)) {
                this.onEndIncrementPackageClientViewsDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndIncrementPackageClientViews);
            }
            if ((this.onIncrementPackageClientViewsCompletedDelegate == null)) {
                this.onIncrementPackageClientViewsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIncrementPackageClientViewsCompleted);
            }
            // The array order strPackageID then strUserID must match the indices the begin helper
            // reads. userState is carried through untouched so a handler can tell overlapping
            // calls apart. InvokeAsync captures the current synchronization context, so the
            // completion is posted back to the thread that made this call, for example a UI
            // thread.
            base.InvokeAsync(this.onBeginIncrementPackageClientViewsDelegate, new object[] {
                        strPackageID,
                        strUserID}, this.onEndIncrementPackageClientViewsDelegate, this.onIncrementPackageClientViewsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks the calling thread until the service replies. The string comes straight from the
        /// service with no interpretation here, and no checks are made on strUserID before it is
        /// sent. Faults and communication failures surface as exceptions from this call.
        /// </summary>
        public string ActivateUser(string strUserID) {
            return base.Channel.ActivateUser(strUserID);
        }
        
        /// <summary>
        /// Hidden from IntelliSense by the Advanced attribute. The callback and asyncState go to
        /// the channel unchanged. The caller must pass the returned IAsyncResult to EndActivateUser
        /// to obtain the string and to observe any fault.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginActivateUser(string strUserID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginActivateUser(strUserID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndActivateUser(System.IAsyncResult result) {
            return base.Channel.EndActivateUser(result);
        }
        
        private System.IAsyncResult OnBeginActivateUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // inValues is the one-element array built in ActivateUserAsync, so index 0 always
            // holds the user ID.
            string strUserID = ((string)(inValues[0]));
            return this.BeginActivateUser(strUserID, callback, asyncState);
        }
        
        private object[] OnEndActivateUser(System.IAsyncResult result) {
            // Any exception thrown by EndActivateUser here is caught by InvokeAsync and delivered
            // as the Error of the completed event, not thrown to the caller of ActivateUserAsync.
            string retVal = this.EndActivateUser(result);
            return new object[] {
                    retVal};
        }
        
        private void OnActivateUserCompleted(object state) {
            // If no handler is subscribed, the returned string and any error are both discarded
            // without notice.
            if ((this.ActivateUserCompleted != null)) {
                // state is the argument object that InvokeAsync posts to the captured context. It
                // carries the Results array from OnEndActivateUser, along with Error, Cancelled
                // and the caller's userState.
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ActivateUserCompleted(this, new ActivateUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ActivateUserAsync(string strUserID) {
            // Passes a null userState. Two such calls in flight at once therefore cannot be told
            // apart by userState in the handler.
            this.ActivateUserAsync(strUserID, null);
        }
        
        public void ActivateUserAsync(string strUserID, object userState) {
            // The null checks make delegate creation a one-time cost per client instance. All
            // later ActivateUserAsync calls share these three delegates.
            if ((this.onBeginActivateUserDelegate == null)) {
                this.onBeginActivateUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginActivateUser);
            }
            if ((this.onEndActivateUserDelegate == null)) {
                this.onEndActivateUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndActivateUser);
            }
            if ((this.onActivateUserCompletedDelegate == null)) {
                this.onActivateUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnActivateUserCompleted);
            }
            base.InvokeAsync(this.onBeginActivateUserDelegate, new object[] {
                        strUserID}, this.onEndActivateUserDelegate, this.onActivateUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the user ID and the email address in that order and blocks until the reply
        /// arrives. The returned string is passed back as the service sent it.
        /// </summary>
        public string IsUserActivated(string strUserID, string strEmailAddress) {
            return base.Channel.IsUserActivated(strUserID, strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIsUserActivated(string strUserID, string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsUserActivated(strUserID, strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndIsUserActivated(System.IAsyncResult result) {
            return base.Channel.EndIsUserActivated(result);
        }
        
        private System.IAsyncResult OnBeginIsUserActivated(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The array from IsUserActivatedAsync is {strUserID, strEmailAddress}. Index 0 becomes
            // the user ID and index 1 the email. If the order changed in only one of the two
            // places, the email would be sent as the user ID with no error on the client.
            string strUserID = ((string)(inValues[0]));
            string strEmailAddress = ((string)(inValues[1]));
            return this.BeginIsUserActivated(strUserID, strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndIsUserActivated(System.IAsyncResult result) {
            // A fault raised by the service is thrown here and turned into the completed event's
            // Error by InvokeAsync.
            string retVal = this.EndIsUserActivated(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIsUserActivatedCompleted(object state) {
            // With no subscriber, the completion is dropped, including any error.
            if ((this.IsUserActivatedCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.IsUserActivatedCompleted(this, new IsUserActivatedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsUserActivatedAsync(string strUserID, string strEmailAddress) {
            // Convenience overload. userState is null, so handlers must not rely on it to match
            // replies to requests.
            this.IsUserActivatedAsync(strUserID, strEmailAddress, null);
        }
        
        public void IsUserActivatedAsync(string strUserID, string strEmailAddress, object userState) {
            if ((this.onBeginIsUserActivatedDelegate == null)) {
                this.onBeginIsUserActivatedDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginIsUserActivated);
            }
            if ((this.onEndIsUserActivatedDelegate == null)) {
                this.onEndIsUserActivatedDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndIsUserActivated);
            }
            if ((this.onIsUserActivatedCompletedDelegate == null)) {
                this.onIsUserActivatedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsUserActivatedCompleted);
            }
            // The argument order here defines the indices OnBeginIsUserActivated reads back.
            base.InvokeAsync(this.onBeginIsUserActivatedDelegate, new object[] {
                        strUserID,
                        strEmailAddress}, this.onEndIsUserActivatedDelegate, this.onIsUserActivatedCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service answers, sending the email and the sign-up type strings exactly
        /// as given. No empty or null checks are made here, so whatever is passed reaches the
        /// service.
        /// </summary>
        public string OnlineSignUp(string strEmailAddress, string strSignupType) {
            return base.Channel.OnlineSignUp(strEmailAddress, strSignupType);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginOnlineSignUp(string strEmailAddress, string strSignupType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginOnlineSignUp(strEmailAddress, strSignupType, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndOnlineSignUp(System.IAsyncResult result) {
            return base.Channel.EndOnlineSignUp(result);
        }
        
        private System.IAsyncResult OnBeginOnlineSignUp(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 holds the email and index 1 the sign-up type, matching the order the array
            // is built in OnlineSignUpAsync.
            string strEmailAddress = ((string)(inValues[0]));
            string strSignupType = ((string)(inValues[1]));
            return this.BeginOnlineSignUp(strEmailAddress, strSignupType, callback, asyncState);
        }
        
        private object[] OnEndOnlineSignUp(System.IAsyncResult result) {
            // The string result becomes element 0 of the array. The generated
            // OnlineSignUpCompletedEventArgs is constructed from this array in
            // OnOnlineSignUpCompleted.
            string retVal = this.EndOnlineSignUp(result);
            return new object[] {
                    retVal};
        }
        
        private void OnOnlineSignUpCompleted(object state) {
            // The handler runs on the context captured when OnlineSignUpAsync was called. If no
            // handler is attached, nothing is raised.
            if ((this.OnlineSignUpCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.OnlineSignUpCompleted(this, new OnlineSignUpCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OnlineSignUpAsync(string strEmailAddress, string strSignupType) {
            this.OnlineSignUpAsync(strEmailAddress, strSignupType, null);
        }
        
        public void OnlineSignUpAsync(string strEmailAddress, string strSignupType, object userState) {
            // The delegates are created on the first call only. Later calls on the same client
            // reuse them.
            if ((this.onBeginOnlineSignUpDelegate == null)) {
                this.onBeginOnlineSignUpDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginOnlineSignUp);
            }
            if ((this.onEndOnlineSignUpDelegate == null)) {
                this.onEndOnlineSignUpDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndOnlineSignUp);
            }
            if ((this.onOnlineSignUpCompletedDelegate == null)) {
                this.onOnlineSignUpCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOnlineSignUpCompleted);
            }
            // The array order must stay in step with OnBeginOnlineSignUp: email first, sign-up
            // type second.
            base.InvokeAsync(this.onBeginOnlineSignUpDelegate, new object[] {
                        strEmailAddress,
                        strSignupType}, this.onEndOnlineSignUpDelegate, this.onOnlineSignUpCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Single-argument call that blocks until the reply arrives and returns the service's
        /// string unchanged.
        /// </summary>
        public string SecureActSignup(string strEmailAddress) {
            return base.Channel.SecureActSignup(strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSecureActSignup(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSecureActSignup(strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSecureActSignup(System.IAsyncResult result) {
            return base.Channel.EndSecureActSignup(result);
        }
        
        private System.IAsyncResult OnBeginSecureActSignup(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The array from SecureActSignupAsync holds exactly one element, the email address.
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSecureActSignup(strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndSecureActSignup(System.IAsyncResult result) {
            // Wraps the reply as the only element of the results array. An exception from the End
            // call is reported through the completed event instead.
            string retVal = this.EndSecureActSignup(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSecureActSignupCompleted(object state) {
            // If the event has no subscribers, the reply is discarded.
            if ((this.SecureActSignupCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SecureActSignupCompleted(this, new SecureActSignupCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SecureActSignupAsync(string strEmailAddress) {
            this.SecureActSignupAsync(strEmailAddress, null);
        }
        
        public void SecureActSignupAsync(string strEmailAddress, object userState) {
            // Delegates are built once and then cached on this instance for later SecureActSignup
            // calls.
            if ((this.onBeginSecureActSignupDelegate == null)) {
                this.onBeginSecureActSignupDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginSecureActSignup);
            }
            if ((this.onEndSecureActSignupDelegate == null)) {
                this.onEndSecureActSignupDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndSecureActSignup);
            }
            if ((this.onSecureActSignupCompletedDelegate == null)) {
                this.onSecureActSignupCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSecureActSignupCompleted);
            }
            base.InvokeAsync(this.onBeginSecureActSignupDelegate, new object[] {
                        strEmailAddress}, this.onEndSecureActSignupDelegate, this.onSecureActSignupCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service replies and returns its string as sent.
        /// </summary>
        public string SecureActOptOut(string strEmailAddress) {
            return base.Channel.SecureActOptOut(strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSecureActOptOut(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSecureActOptOut(strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSecureActOptOut(System.IAsyncResult result) {
            return base.Channel.EndSecureActOptOut(result);
        }
        
        private System.IAsyncResult OnBeginSecureActOptOut(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Reads index 0, the only value SecureActOptOutAsync places in the array.
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSecureActOptOut(strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndSecureActOptOut(System.IAsyncResult result) {
            // Any fault from EndSecureActOptOut is captured by InvokeAsync and becomes the Error
            // of the completed event.
            string retVal = this.EndSecureActOptOut(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSecureActOptOutCompleted(object state) {
            // A completion with no subscriber is dropped, error included.
            if ((this.SecureActOptOutCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SecureActOptOutCompleted(this, new SecureActOptOutCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SecureActOptOutAsync(string strEmailAddress) {
            this.SecureActOptOutAsync(strEmailAddress, null);
        }
        
        public void SecureActOptOutAsync(string strEmailAddress, object userState) {
            // These three delegates are created on the first call and then shared by every later
            // SecureActOptOutAsync call on this client.
            if ((this.onBeginSecureActOptOutDelegate == null)) {
                this.onBeginSecureActOptOutDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginSecureActOptOut);
            }
            if ((this.onEndSecureActOptOutDelegate == null)) {
                this.onEndSecureActOptOutDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndSecureActOptOut);
            }
            if ((this.onSecureActOptOutCompletedDelegate == null)) {
                this.onSecureActOptOutCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSecureActOptOutCompleted);
            }
            base.InvokeAsync(this.onBeginSecureActOptOutDelegate, new object[] {
                        strEmailAddress}, this.onEndSecureActOptOutDelegate, this.onSecureActOptOutCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service replies. The email is sent as given, with no checks on the
        /// client.
        /// </summary>
        public string SecureActOptIn(string strEmailAddress) {
            return base.Channel.SecureActOptIn(strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSecureActOptIn(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSecureActOptIn(strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSecureActOptIn(System.IAsyncResult result) {
            return base.Channel.EndSecureActOptIn(result);
        }
        
        private System.IAsyncResult OnBeginSecureActOptIn(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is the email placed in the array by SecureActOptInAsync.
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSecureActOptIn(strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndSecureActOptIn(System.IAsyncResult result) {
            // The string reply becomes Results[0] for SecureActOptInCompletedEventArgs.
            string retVal = this.EndSecureActOptIn(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSecureActOptInCompleted(object state) {
            // The handler is invoked on the context captured at call time. Without a subscriber,
            // nothing happens.
            if ((this.SecureActOptInCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SecureActOptInCompleted(this, new SecureActOptInCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SecureActOptInAsync(string strEmailAddress) {
            this.SecureActOptInAsync(strEmailAddress, null);
        }
        
        public void SecureActOptInAsync(string strEmailAddress, object userState) {
            // The same lazy, once-per-instance delegate setup as the other operations, keyed to
            // this operation's own fields.
            if ((this.onBeginSecureActOptInDelegate == null)) {
                this.onBeginSecureActOptInDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginSecureActOptIn);
            }
            if ((this.onEndSecureActOptInDelegate == null)) {
                this.onEndSecureActOptInDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndSecureActOptIn);
            }
            if ((this.onSecureActOptInCompletedDelegate == null)) {
                this.onSecureActOptInCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSecureActOptInCompleted);
            }
            base.InvokeAsync(this.onBeginSecureActOptInDelegate, new object[] {
                        strEmailAddress}, this.onEndSecureActOptInDelegate, this.onSecureActOptInCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends three strings: recipient, message id and timestamp. The timestamp travels as text,
        /// so no date parsing or time-zone handling happens on this side.
        /// </summary>
        public string FilterIncomingEmail(string strRecipient, string strMessageId, string strTimestamp) {
            return base.Channel.FilterIncomingEmail(strRecipient, strMessageId, strTimestamp);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginFilterIncomingEmail(string strRecipient, string strMessageId, string strTimestamp, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginFilterIncomingEmail(strRecipient, strMessageId, strTimestamp, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndFilterIncomingEmail(System.IAsyncResult result) {
            return base.Channel.EndFilterIncomingEmail(result);
        }
        
        private System.IAsyncResult OnBeginFilterIncomingEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The array from FilterIncomingEmailAsync is {recipient, messageId, timestamp}, read
            // back as indices 0, 1 and 2. For example, a call with ("R", "M", "T") gives
            // strRecipient "R", strMessageId "M" and strTimestamp "T". Swapping two entries in
            // only one place would send the values to the wrong parameters without any client
            // error.
            string strRecipient = ((string)(inValues[0]));
            string strMessageId = ((string)(inValues[1]));
            string strTimestamp = ((string)(inValues[2]));
            return this.BeginFilterIncomingEmail(strRecipient, strMessageId, strTimestamp, callback, asyncState);
        }
        
        private object[] OnEndFilterIncomingEmail(System.IAsyncResult result) {
            // The string reply becomes the sole result element. An exception here becomes the
            // event's Error.
            string retVal = this.EndFilterIncomingEmail(result);
            return new object[] {
                    retVal};
        }
        
        private void OnFilterIncomingEmailCompleted(object state) {
            // No subscriber means the filtering result is lost.
            if ((this.FilterIncomingEmailCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.FilterIncomingEmailCompleted(this, new FilterIncomingEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void FilterIncomingEmailAsync(string strRecipient, string strMessageId, string strTimestamp) {
            this.FilterIncomingEmailAsync(strRecipient, strMessageId, strTimestamp, null);
        }
        
        public void FilterIncomingEmailAsync(string strRecipient, string strMessageId, string strTimestamp, object userState) {
            if ((this.onBeginFilterIncomingEmailDelegate == null)) {
                this.onBeginFilterIncomingEmailDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginFilterIncomingEmail);
            }
            if ((this.onEndFilterIncomingEmailDelegate == null)) {
                this.onEndFilterIncomingEmailDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndFilterIncomingEmail);
            }
            if ((this.onFilterIncomingEmailCompletedDelegate == null)) {
                this.onFilterIncomingEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnFilterIncomingEmailCompleted);
            }
            // This order fixes the indices that OnBeginFilterIncomingEmail reads.
            base.InvokeAsync(this.onBeginFilterIncomingEmailDelegate, new object[] {
                        strRecipient,
                        strMessageId,
                        strTimestamp}, this.onEndFilterIncomingEmailDelegate, this.onFilterIncomingEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the email, the password and the display name in that order and blocks until the
        /// service returns its string. Values are forwarded exactly as given, so empty strings or
        /// nulls reach the service unchanged.
        /// </summary>
        public string NewUser(string strEmailAddress, string strPassword, string strName) {
            return base.Channel.NewUser(strEmailAddress, strPassword, strName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginNewUser(string strEmailAddress, string strPassword, string strName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginNewUser(strEmailAddress, strPassword, strName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndNewUser(System.IAsyncResult result) {
            return base.Channel.EndNewUser(result);
        }
        
        private System.IAsyncResult OnBeginNewUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is the email, 1 the password and 2 the name, matching the array built in
            // NewUserAsync. A mismatch would send the password in place of another field.
            string strEmailAddress = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            string strName = ((string)(inValues[2]));
            return this.BeginNewUser(strEmailAddress, strPassword, strName, callback, asyncState);
        }
        
        private object[] OnEndNewUser(System.IAsyncResult result) {
            // Any fault from EndNewUser is reported through NewUserCompleted's Error rather than
            // thrown here to the caller.
            string retVal = this.EndNewUser(result);
            return new object[] {
                    retVal};
        }
        
        private void OnNewUserCompleted(object state) {
            // The handler runs on the captured context. With no subscriber, the outcome is
            // dropped.
            if ((this.NewUserCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.NewUserCompleted(this, new NewUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void NewUserAsync(string strEmailAddress, string strPassword, string strName) {
            this.NewUserAsync(strEmailAddress, strPassword, strName, null);
        }
        
        public void NewUserAsync(string strEmailAddress, string strPassword, string strName, object userState) {
            if ((this.onBeginNewUserDelegate == null)) {
                this.onBeginNewUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginNewUser);
            }
            if ((this.onEndNewUserDelegate == null)) {
                this.onEndNewUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndNewUser);
            }
            if ((this.onNewUserCompletedDelegate == null)) {
                this.onNewUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnNewUserCompleted);
            }
            // The argument order here must match the indices in OnBeginNewUser.
            base.InvokeAsync(this.onBeginNewUserDelegate, new object[] {
                        strEmailAddress,
                        strPassword,
                        strName}, this.onEndNewUserDelegate, this.onNewUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service returns a TelmeToUser deserialized from the reply. StartTime
        /// and EndTime are passed as given, and no Kind conversion or range check is done here, so
        /// a StartTime later than EndTime is sent as is.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToUser GetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.GetUserChannelUpdates(strEmail, strPassword, strInstallationID, StartTime, EndTime);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUserChannelUpdates(strEmail, strPassword, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToUser EndGetUserChannelUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetUserChannelUpdates(result);
        }
        
        private System.IAsyncResult OnBeginGetUserChannelUpdates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The array holds three strings followed by two boxed DateTime values. The casts at
            // indices 3 and 4 unbox them, so a value of any other type at those positions would
            // throw InvalidCastException.
            string strEmail = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            System.DateTime StartTime = ((System.DateTime)(inValues[3]));
            System.DateTime EndTime = ((System.DateTime)(inValues[4]));
            return this.BeginGetUserChannelUpdates(strEmail, strPassword, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        /// <summary>
        /// The returned TelmeToUser is wrapped in a one-element array for the completed event. It
        /// may be null if the service returns none.
        /// </summary>
        private object[] OnEndGetUserChannelUpdates(System.IAsyncResult result) {
            // If the service faulted, the call here throws and the event receives the exception in
            // Error instead of a result.
            TelmeTo.ServiceReference.TelmeToUser retVal = this.EndGetUserChannelUpdates(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUserChannelUpdatesCompleted(object state) {
            // The handler runs on the captured context. The TelmeToUser from
            // OnEndGetUserChannelUpdates is inside e.Results.
            if ((this.GetUserChannelUpdatesCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUserChannelUpdatesCompleted(this, new GetUserChannelUpdatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUserChannelUpdatesAsync(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            // Null userState overload. All five values are forwarded unchanged.
            this.GetUserChannelUpdatesAsync(strEmail, strPassword, strInstallationID, StartTime, EndTime, null);
        }
        
        public void GetUserChannelUpdatesAsync(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            if ((this.onBeginGetUserChannelUpdatesDelegate == null)) {
                this.onBeginGetUserChannelUpdatesDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetUserChannelUpdates);
            }
            if ((this.onEndGetUserChannelUpdatesDelegate == null)) {
                this.onEndGetUserChannelUpdatesDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetUserChannelUpdates);
            }
            if ((this.onGetUserChannelUpdatesCompletedDelegate == null)) {
                this.onGetUserChannelUpdatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUserChannelUpdatesCompleted);
            }
            // Both DateTime values are boxed into the object array here and unboxed in
            // OnBeginGetUserChannelUpdates. The five positions must stay in the same order in both
            // places.
            base.InvokeAsync(this.onBeginGetUserChannelUpdatesDelegate, new object[] {
                        strEmail,
                        strPassword,
                        strInstallationID,
                        StartTime,
                        EndTime}, this.onEndGetUserChannelUpdatesDelegate, this.onGetUserChannelUpdatesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the current address first and the new address second, then blocks for the string
        /// reply. Swapping the arguments would reverse their roles on the service.
        /// </summary>
        public string SendVerificationEmail(string strEmail, string strNewEmail) {
            return base.Channel.SendVerificationEmail(strEmail, strNewEmail);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendVerificationEmail(string strEmail, string strNewEmail, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendVerificationEmail(strEmail, strNewEmail, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendVerificationEmail(System.IAsyncResult result) {
            return base.Channel.EndSendVerificationEmail(result);
        }
        
        private System.IAsyncResult OnBeginSendVerificationEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is the current address and index 1 the new one, as built in
            // SendVerificationEmailAsync.
            string strEmail = ((string)(inValues[0]));
            string strNewEmail = ((string)(inValues[1]));
            return this.BeginSendVerificationEmail(strEmail, strNewEmail, callback, asyncState);
        }
        
        private object[] OnEndSendVerificationEmail(System.IAsyncResult result) {
            // A fault from the End call is turned into the completed event's Error by InvokeAsync.
            string retVal = this.EndSendVerificationEmail(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSendVerificationEmailCompleted(object state) {
            // Without a subscriber, the reply and any error are dropped.
            if ((this.SendVerificationEmailCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendVerificationEmailCompleted(this, new SendVerificationEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendVerificationEmailAsync(string strEmail, string strNewEmail) {
            this.SendVerificationEmailAsync(strEmail, strNewEmail, null);
        }
        
        public void SendVerificationEmailAsync(string strEmail, string strNewEmail, object userState) {
            if ((this.onBeginSendVerificationEmailDelegate == null)) {
                this.onBeginSendVerificationEmailDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginSendVerificationEmail);
            }
            if ((this.onEndSendVerificationEmailDelegate == null)) {
                this.onEndSendVerificationEmailDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndSendVerificationEmail);
            }
            if ((this.onSendVerificationEmailCompletedDelegate == null)) {
                this.onSendVerificationEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendVerificationEmailCompleted);
            }
            // This array order must match the indices read in OnBeginSendVerificationEmail.
            base.InvokeAsync(this.onBeginSendVerificationEmailDelegate, new object[] {
                        strEmail,
                        strNewEmail}, this.onEndSendVerificationEmailDelegate, this.onSendVerificationEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Returns a single TelmeToUser object deserialized from the reply and blocks until it
        /// arrives. The first argument goes out as one string, unchanged.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToUser GetContacts(string strEmailAddressOrID, string strPassword) {
            return base.Channel.GetContacts(strEmailAddressOrID, strPassword);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetContacts(string strEmailAddressOrID, string strPassword, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetContacts(strEmailAddressOrID, strPassword, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToUser EndGetContacts(System.IAsyncResult result) {
            return base.Channel.EndGetContacts(result);
        }
        
        private System.IAsyncResult OnBeginGetContacts(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is the identifier string and index 1 the password, in the order
            // GetContactsAsync builds them.
            string strEmailAddressOrID = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            return this.BeginGetContacts(strEmailAddressOrID, strPassword, callback, asyncState);
        }
        
        /// <summary>
        /// A single TelmeToUser is wrapped as the only element of Results.
        /// </summary>
        private object[] OnEndGetContacts(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToUser retVal = this.EndGetContacts(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context. The result is a TelmeToUser wrapped by
        /// OnEndGetContacts.
        /// </summary>
        private void OnGetContactsCompleted(object state) {
            if ((this.GetContactsCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetContactsCompleted(this, new GetContactsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetContactsAsync(string strEmailAddressOrID, string strPassword) {
            this.GetContactsAsync(strEmailAddressOrID, strPassword, null);
        }
        
        public void GetContactsAsync(string strEmailAddressOrID, string strPassword, object userState) {
            // Cached after the first call, so repeated GetContactsAsync calls allocate no new
            // delegates.
            if ((this.onBeginGetContactsDelegate == null)) {
                this.onBeginGetContactsDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetContacts);
            }
            if ((this.onEndGetContactsDelegate == null)) {
                this.onEndGetContactsDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetContacts);
            }
            if ((this.onGetContactsCompletedDelegate == null)) {
                this.onGetContactsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetContactsCompleted);
            }
            // The order identifier then password defines the indices OnBeginGetContacts reads.
            base.InvokeAsync(this.onBeginGetContactsDelegate, new object[] {
                        strEmailAddressOrID,
                        strPassword}, this.onEndGetContactsDelegate, this.onGetContactsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service returns a TelmeToUser. The two DateTime bounds are sent without
        /// conversion or order checks, the same way as in GetUserChannelUpdates.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToUser GetOutgoingPackages(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.GetOutgoingPackages(strEmailAddressOrID, strPassword, StartTime, EndTime);
        }
    }
}
#pragma warning restore 1591
