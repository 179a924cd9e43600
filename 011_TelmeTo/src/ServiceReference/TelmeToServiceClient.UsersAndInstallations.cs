#pragma warning disable 1591

namespace TelmeTo.ServiceReference {
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        
        public void GetUsersAsync(object userState) {
            // The three delegates are created on the first call and then reused by every later
            // call on this client instance. There is no lock, so two threads making their first
            // call at once may each assign one. Both wrap the same instance method, so either
            // instance does the same work.
            if ((this.onBeginGetUsersDelegate == null)) {
                this.onBeginGetUsersDelegate = new BeginOperationDelegate(this.OnBeginGetUsers);
            }
            if ((this.onEndGetUsersDelegate == null)) {
                this.onEndGetUsersDelegate = new EndOperationDelegate(this.OnEndGetUsers);
            }
            if ((this.onGetUsersCompletedDelegate == null)) {
                this.onGetUsersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUsersCompleted);
            }
            // The operation takes no arguments, so inValues is null. OnBeginGetUsers must
            // therefore never index into it; the other parameterless begin handlers in this class
            // (SetKeywords, UpdateUserSubscriptionsForAllUsers, GetInstallations) follow the same
            // rule.
            base.InvokeAsync(this.onBeginGetUsersDelegate, null, this.onEndGetUsersDelegate, this.onGetUsersCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This call blocks until the service replies. On a UI thread, use UpdateUserAsync to keep
        /// the interface responsive.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateUser(TelmeTo.ServiceReference.TelmeToUser user) {
            return base.Channel.UpdateUser(user);
        }
        
        /// <summary>
        /// The Begin/End pair is hidden from IntelliSense in favour of the event-based Async
        /// methods. It is still public and goes straight to the channel, bypassing the cached
        /// delegates and the completion event.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateUser(TelmeTo.ServiceReference.TelmeToUser user, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateUser(user, callback, asyncState);
        }
        
        /// <summary>
        /// Pass the IAsyncResult returned by BeginUpdateUser. Unlike the event-based path, a
        /// service fault or communication error is thrown from this call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUser(System.IAsyncResult result) {
            return base.Channel.EndUpdateUser(result);
        }
        
        /// <summary>
        /// Index 0 is the only slot that UpdateUserAsync fills.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToUser user = ((TelmeTo.ServiceReference.TelmeToUser)(inValues[0]));
            return this.BeginUpdateUser(user, callback, asyncState);
        }
        
        private object[] OnEndUpdateUser(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdateUser(result);
            // The end delegate has to return an object array. The single result is wrapped at
            // index 0, and the completion handler receives this array as e.Results.
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateUserCompleted(object state) {
            // If nothing is subscribed when the completion is posted, the result is discarded and
            // so is any error in e.Error. Subscribe to UpdateUserCompleted before calling
            // UpdateUserAsync, or a failed update goes unnoticed.
            if ((this.UpdateUserCompleted != null)) {
                // The state is always the InvokeAsyncCompletedEventArgs that ClientBase builds
                // once the end delegate has run. Any exception from EndUpdateUser reaches
                // subscribers through e.Error and is not thrown to the caller of UpdateUserAsync.
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateUserCompleted(this, new UpdateUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateUserAsync(TelmeTo.ServiceReference.TelmeToUser user) {
            // Passing a null userState means the completions of several overlapping calls cannot
            // be told apart by e.UserState. Use the two-argument overload when more than one reset
            // may be pending.
            this.UpdateUserAsync(user, null);
        }
        
        /// <summary>
        /// The user object is sent as the only element of inValues and cast back in
        /// OnBeginUpdateUser.
        /// </summary>
        public void UpdateUserAsync(TelmeTo.ServiceReference.TelmeToUser user, object userState) {
            if ((this.onBeginUpdateUserDelegate == null)) {
                this.onBeginUpdateUserDelegate = new BeginOperationDelegate(this.OnBeginUpdateUser);
            }
            if ((this.onEndUpdateUserDelegate == null)) {
                this.onEndUpdateUserDelegate = new EndOperationDelegate(this.OnEndUpdateUser);
            }
            if ((this.onUpdateUserCompletedDelegate == null)) {
                this.onUpdateUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateUserCompleted);
            }
            // ClientBase posts the completion through the synchronization context captured when
            // this call is made. When the call starts on a UI thread, UpdateUserCompleted is
            // raised on that thread.
            base.InvokeAsync(this.onBeginUpdateUserDelegate, new object[] {
                        user}, this.onEndUpdateUserDelegate, this.onUpdateUserCompletedDelegate, userState);
        }
        
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateUserFieldsNoTimestamp(string email, string location, string zipCode, string invitationSource) {
            return base.Channel.UpdateUserFieldsNoTimestamp(email, location, zipCode, invitationSource);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateUserFieldsNoTimestamp(string email, string location, string zipCode, string invitationSource, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateUserFieldsNoTimestamp(email, location, zipCode, invitationSource, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUserFieldsNoTimestamp(System.IAsyncResult result) {
            return base.Channel.EndUpdateUserFieldsNoTimestamp(result);
        }
        
        private System.IAsyncResult OnBeginUpdateUserFieldsNoTimestamp(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The indexes must match the order in which UpdateUserFieldsNoTimestampAsync builds
            // inValues. The string casts cannot catch a swap, because every slot holds a string.
            string email = ((string)(inValues[0]));
            string location = ((string)(inValues[1]));
            string zipCode = ((string)(inValues[2]));
            string invitationSource = ((string)(inValues[3]));
            return this.BeginUpdateUserFieldsNoTimestamp(email, location, zipCode, invitationSource, callback, asyncState);
        }
        
        private object[] OnEndUpdateUserFieldsNoTimestamp(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdateUserFieldsNoTimestamp(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When no handler is attached, the result of the field update and any error are dropped
        /// without notice.
        /// </summary>
        private void OnUpdateUserFieldsNoTimestampCompleted(object state) {
            if ((this.UpdateUserFieldsNoTimestampCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateUserFieldsNoTimestampCompleted(this, new UpdateUserFieldsNoTimestampCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateUserFieldsNoTimestampAsync(string email, string location, string zipCode, string invitationSource) {
            this.UpdateUserFieldsNoTimestampAsync(email, location, zipCode, invitationSource, null);
        }
        
        /// <summary>
        /// The delegates are cached per instance, the same as in the other Async methods.
        /// </summary>
        public void UpdateUserFieldsNoTimestampAsync(string email, string location, string zipCode, string invitationSource, object userState) {
            if ((this.onBeginUpdateUserFieldsNoTimestampDelegate == null)) {
                this.onBeginUpdateUserFieldsNoTimestampDelegate = new BeginOperationDelegate(this.OnBeginUpdateUserFieldsNoTimestamp);
            }
            if ((this.onEndUpdateUserFieldsNoTimestampDelegate == null)) {
                this.onEndUpdateUserFieldsNoTimestampDelegate = new EndOperationDelegate(this.OnEndUpdateUserFieldsNoTimestamp);
            }
            if ((this.onUpdateUserFieldsNoTimestampCompletedDelegate == null)) {
                this.onUpdateUserFieldsNoTimestampCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateUserFieldsNoTimestampCompleted);
            }
            // The four strings go into the array in the order email, location, zipCode,
            // invitationSource, and OnBeginUpdateUserFieldsNoTimestamp reads them back by index 0
            // to 3. All four are strings, so if the two orders disagree no cast fails; the values
            // just reach the service in the wrong fields, for example the zip code stored as the
            // location.
            base.InvokeAsync(this.onBeginUpdateUserFieldsNoTimestampDelegate, new object[] {
                        email,
                        location,
                        zipCode,
                        invitationSource}, this.onEndUpdateUserFieldsNoTimestampDelegate, this.onUpdateUserFieldsNoTimestampCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The user id is passed as a string and is not checked here. Empty or null values go to
        /// the service unchanged.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult ResetUserAccount(string strUserID) {
            return base.Channel.ResetUserAccount(strUserID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginResetUserAccount(string strUserID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginResetUserAccount(strUserID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndResetUserAccount(System.IAsyncResult result) {
            return base.Channel.EndResetUserAccount(result);
        }
        
        private System.IAsyncResult OnBeginResetUserAccount(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            return this.BeginResetUserAccount(strUserID, callback, asyncState);
        }
        
        private object[] OnEndResetUserAccount(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndResetUserAccount(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ResetUserAccountCompleted has to be subscribed before the call, or the outcome of the
        /// reset is lost.
        /// </summary>
        private void OnResetUserAccountCompleted(object state) {
            if ((this.ResetUserAccountCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ResetUserAccountCompleted(this, new ResetUserAccountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ResetUserAccountAsync(string strUserID) {
            this.ResetUserAccountAsync(strUserID, null);
        }
        
        /// <summary>
        /// strUserID is the only element of inValues, and OnBeginResetUserAccount reads it from
        /// index 0.
        /// </summary>
        public void ResetUserAccountAsync(string strUserID, object userState) {
            if ((this.onBeginResetUserAccountDelegate == null)) {
                this.onBeginResetUserAccountDelegate = new BeginOperationDelegate(this.OnBeginResetUserAccount);
            }
            if ((this.onEndResetUserAccountDelegate == null)) {
                this.onEndResetUserAccountDelegate = new EndOperationDelegate(this.OnEndResetUserAccount);
            }
            if ((this.onResetUserAccountCompletedDelegate == null)) {
                this.onResetUserAccountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnResetUserAccountCompleted);
            }
            base.InvokeAsync(this.onBeginResetUserAccountDelegate, new object[] {
                        strUserID}, this.onEndResetUserAccountDelegate, this.onResetUserAccountCompletedDelegate, userState);
        }
        
        public TelmeTo.ServiceReference.TelmeToDBResult SetKeywords() {
            return base.Channel.SetKeywords();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetKeywords(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetKeywords(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndSetKeywords(System.IAsyncResult result) {
            return base.Channel.EndSetKeywords(result);
        }
        
        /// <summary>
        /// inValues is null here because SetKeywordsAsync passes null. Only the callback and state
        /// are forwarded.
        /// </summary>
        private System.IAsyncResult OnBeginSetKeywords(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginSetKeywords(callback, asyncState);
        }
        
        private object[] OnEndSetKeywords(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndSetKeywords(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// As with the other completion handlers, an unsubscribed event causes the result and any
        /// error to be ignored.
        /// </summary>
        private void OnSetKeywordsCompleted(object state) {
            if ((this.SetKeywordsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SetKeywordsCompleted(this, new SetKeywordsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetKeywordsAsync() {
            this.SetKeywordsAsync(null);
        }
        
        /// <summary>
        /// A parameterless operation, so the argument array is null and only userState goes with
        /// the call.
        /// </summary>
        public void SetKeywordsAsync(object userState) {
            if ((this.onBeginSetKeywordsDelegate == null)) {
                this.onBeginSetKeywordsDelegate = new BeginOperationDelegate(this.OnBeginSetKeywords);
            }
            if ((this.onEndSetKeywordsDelegate == null)) {
                this.onEndSetKeywordsDelegate = new EndOperationDelegate(this.OnEndSetKeywords);
            }
            if ((this.onSetKeywordsCompletedDelegate == null)) {
                this.onSetKeywordsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetKeywordsCompleted);
            }
            base.InvokeAsync(this.onBeginSetKeywordsDelegate, null, this.onEndSetKeywordsDelegate, this.onSetKeywordsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The call blocks until the service has finished the update for every user, so its
        /// duration depends on the service side.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateUserSubscriptionsForAllUsers() {
            return base.Channel.UpdateUserSubscriptionsForAllUsers();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateUserSubscriptionsForAllUsers(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateUserSubscriptionsForAllUsers(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUserSubscriptionsForAllUsers(System.IAsyncResult result) {
            return base.Channel.EndUpdateUserSubscriptionsForAllUsers(result);
        }
        
        private System.IAsyncResult OnBeginUpdateUserSubscriptionsForAllUsers(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginUpdateUserSubscriptionsForAllUsers(callback, asyncState);
        }
        
        private object[] OnEndUpdateUserSubscriptionsForAllUsers(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdateUserSubscriptionsForAllUsers(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// With no subscriber, a failure of the bulk subscription update is never reported to the
        /// caller.
        /// </summary>
        private void OnUpdateUserSubscriptionsForAllUsersCompleted(object state) {
            if ((this.UpdateUserSubscriptionsForAllUsersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateUserSubscriptionsForAllUsersCompleted(this, new UpdateUserSubscriptionsForAllUsersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateUserSubscriptionsForAllUsersAsync() {
            this.UpdateUserSubscriptionsForAllUsersAsync(null);
        }
        
        /// <summary>
        /// The argument array is null because the operation takes no parameters.
        /// </summary>
        public void UpdateUserSubscriptionsForAllUsersAsync(object userState) {
            if ((this.onBeginUpdateUserSubscriptionsForAllUsersDelegate == null)) {
                this.onBeginUpdateUserSubscriptionsForAllUsersDelegate = new BeginOperationDelegate(this.OnBeginUpdateUserSubscriptionsForAllUsers);
            }
            if ((this.onEndUpdateUserSubscriptionsForAllUsersDelegate == null)) {
                this.onEndUpdateUserSubscriptionsForAllUsersDelegate = new EndOperationDelegate(this.OnEndUpdateUserSubscriptionsForAllUsers);
            }
            if ((this.onUpdateUserSubscriptionsForAllUsersCompletedDelegate == null)) {
                this.onUpdateUserSubscriptionsForAllUsersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateUserSubscriptionsForAllUsersCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateUserSubscriptionsForAllUsersDelegate, null, this.onEndUpdateUserSubscriptionsForAllUsersDelegate, this.onUpdateUserSubscriptionsForAllUsersCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The result is a single installation, unlike GetInstallations and
        /// GetInstallationsByEmail, which return arrays.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToInstallation GetInstallation(string strInstallationID) {
            return base.Channel.GetInstallation(strInstallationID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetInstallation(string strInstallationID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetInstallation(strInstallationID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToInstallation EndGetInstallation(System.IAsyncResult result) {
            return base.Channel.EndGetInstallation(result);
        }
        
        private System.IAsyncResult OnBeginGetInstallation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strInstallationID = ((string)(inValues[0]));
            return this.BeginGetInstallation(strInstallationID, callback, asyncState);
        }
        
        private object[] OnEndGetInstallation(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToInstallation retVal = this.EndGetInstallation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The installation reaches subscribers through e.Results when it arrives, and nothing is
        /// raised if GetInstallationsCompleted is unsubscribed.
        /// </summary>
        private void OnGetInstallationCompleted(object state) {
            if ((this.GetInstallationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetInstallationCompleted(this, new GetInstallationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetInstallationAsync(string strInstallationID) {
            this.GetInstallationAsync(strInstallationID, null);
        }
        
        /// <summary>
        /// strInstallationID is placed at index 0 for OnBeginGetInstallation.
        /// </summary>
        public void GetInstallationAsync(string strInstallationID, object userState) {
            if ((this.onBeginGetInstallationDelegate == null)) {
                this.onBeginGetInstallationDelegate = new BeginOperationDelegate(this.OnBeginGetInstallation);
            }
            if ((this.onEndGetInstallationDelegate == null)) {
                this.onEndGetInstallationDelegate = new EndOperationDelegate(this.OnEndGetInstallation);
            }
            if ((this.onGetInstallationCompletedDelegate == null)) {
                this.onGetInstallationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetInstallationCompleted);
            }
            base.InvokeAsync(this.onBeginGetInstallationDelegate, new object[] {
                        strInstallationID}, this.onEndGetInstallationDelegate, this.onGetInstallationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The array comes from the service as received, with no paging or filtering in this class.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToInstallation[] GetInstallations() {
            return base.Channel.GetInstallations();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetInstallations(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetInstallations(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToInstallation[] EndGetInstallations(System.IAsyncResult result) {
            return base.Channel.EndGetInstallations(result);
        }
        
        private System.IAsyncResult OnBeginGetInstallations(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetInstallations(callback, asyncState);
        }
        
        /// <summary>
        /// The array itself is stored at index 0 of the results array. It is not spread across the
        /// results array, so e.Results always has one element.
        /// </summary>
        private object[] OnEndGetInstallations(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToInstallation[] retVal = this.EndGetInstallations(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetInstallationsCompleted(object state) {
            if ((this.GetInstallationsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetInstallationsCompleted(this, new GetInstallationsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetInstallationsAsync() {
            this.GetInstallationsAsync(null);
        }
        
        /// <summary>
        /// inValues is null, and OnBeginGetInstallations ignores it.
        /// </summary>
        public void GetInstallationsAsync(object userState) {
            if ((this.onBeginGetInstallationsDelegate == null)) {
                this.onBeginGetInstallationsDelegate = new BeginOperationDelegate(this.OnBeginGetInstallations);
            }
            if ((this.onEndGetInstallationsDelegate == null)) {
                this.onEndGetInstallationsDelegate = new EndOperationDelegate(this.OnEndGetInstallations);
            }
            if ((this.onGetInstallationsCompletedDelegate == null)) {
                this.onGetInstallationsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetInstallationsCompleted);
            }
            base.InvokeAsync(this.onBeginGetInstallationsDelegate, null, this.onEndGetInstallationsDelegate, this.onGetInstallationsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The email is forwarded unchanged. Any matching or case handling happens on the service
        /// side.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToInstallation[] GetInstallationsByEmail(string strEmail) {
            return base.Channel.GetInstallationsByEmail(strEmail);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetInstallationsByEmail(string strEmail, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetInstallationsByEmail(strEmail, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToInstallation[] EndGetInstallationsByEmail(System.IAsyncResult result) {
            return base.Channel.EndGetInstallationsByEmail(result);
        }
        
        private System.IAsyncResult OnBeginGetInstallationsByEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmail = ((string)(inValues[0]));
            return this.BeginGetInstallationsByEmail(strEmail, callback, asyncState);
        }
        
        private object[] OnEndGetInstallationsByEmail(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToInstallation[] retVal = this.EndGetInstallationsByEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The matched installations reach subscribers through e.Results, and nothing is raised if
        /// no handler is attached.
        /// </summary>
        private void OnGetInstallationsByEmailCompleted(object state) {
            if ((this.GetInstallationsByEmailCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetInstallationsByEmailCompleted(this, new GetInstallationsByEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetInstallationsByEmailAsync(string strEmail) {
            this.GetInstallationsByEmailAsync(strEmail, null);
        }
        
        /// <summary>
        /// strEmail is the only element of inValues, read back at index 0.
        /// </summary>
        public void GetInstallationsByEmailAsync(string strEmail, object userState) {
            if ((this.onBeginGetInstallationsByEmailDelegate == null)) {
                this.onBeginGetInstallationsByEmailDelegate = new BeginOperationDelegate(this.OnBeginGetInstallationsByEmail);
            }
            if ((this.onEndGetInstallationsByEmailDelegate == null)) {
                this.onEndGetInstallationsByEmailDelegate = new EndOperationDelegate(this.OnEndGetInstallationsByEmail);
            }
            if ((this.onGetInstallationsByEmailCompletedDelegate == null)) {
                this.onGetInstallationsByEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetInstallationsByEmailCompleted);
            }
            base.InvokeAsync(this.onBeginGetInstallationsByEmailDelegate, new object[] {
                        strEmail}, this.onEndGetInstallationsByEmailDelegate, this.onGetInstallationsByEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The installation object is serialized and sent as is. Later changes to the local object
        /// do not affect a call that has already been made.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateInstallation(TelmeTo.ServiceReference.TelmeToInstallation installation) {
            return base.Channel.UpdateInstallation(installation);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateInstallation(TelmeTo.ServiceReference.TelmeToInstallation installation, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateInstallation(installation, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateInstallation(System.IAsyncResult result) {
            return base.Channel.EndUpdateInstallation(result);
        }
        
        private System.IAsyncResult OnBeginUpdateInstallation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToInstallation installation = ((TelmeTo.ServiceReference.TelmeToInstallation)(inValues[0]));
            return this.BeginUpdateInstallation(installation, callback, asyncState);
        }
        
        private object[] OnEndUpdateInstallation(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdateInstallation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// An unsubscribed UpdateInstallationCompleted drops both the result and any error.
        /// </summary>
        private void OnUpdateInstallationCompleted(object state) {
            if ((this.UpdateInstallationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateInstallationCompleted(this, new UpdateInstallationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateInstallationAsync(TelmeTo.ServiceReference.TelmeToInstallation installation) {
            this.UpdateInstallationAsync(installation, null);
        }
        
        /// <summary>
        /// installation is the only entry of inValues, and OnBeginUpdateInstallation casts it back
        /// from index 0.
        /// </summary>
        public void UpdateInstallationAsync(TelmeTo.ServiceReference.TelmeToInstallation installation, object userState) {
            if ((this.onBeginUpdateInstallationDelegate == null)) {
                this.onBeginUpdateInstallationDelegate = new BeginOperationDelegate(this.OnBeginUpdateInstallation);
            }
            if ((this.onEndUpdateInstallationDelegate == null)) {
                this.onEndUpdateInstallationDelegate = new EndOperationDelegate(this.OnEndUpdateInstallation);
            }
            if ((this.onUpdateInstallationCompletedDelegate == null)) {
                this.onUpdateInstallationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateInstallationCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateInstallationDelegate, new object[] {
                        installation}, this.onEndUpdateInstallationDelegate, this.onUpdateInstallationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Both objects are sent in the one call, so the service receives them together and not as
        /// two separate updates.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateInstallationWithBaseObject(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject) {
            return base.Channel.UpdateInstallationWithBaseObject(installation, dbObject);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateInstallationWithBaseObject(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateInstallationWithBaseObject(installation, dbObject, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateInstallationWithBaseObject(System.IAsyncResult result) {
            return base.Channel.EndUpdateInstallationWithBaseObject(result);
        }
        
        private System.IAsyncResult OnBeginUpdateInstallationWithBaseObject(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The casts are by position against the array built in
            // UpdateInstallationWithBaseObjectAsync. A null in either slot casts without error and
            // is passed on to the channel as null.
            TelmeTo.ServiceReference.TelmeToInstallation installation = ((TelmeTo.ServiceReference.TelmeToInstallation)(inValues[0]));
            TelmeTo.ServiceReference.TelmeToDBObject dbObject = ((TelmeTo.ServiceReference.TelmeToDBObject)(inValues[1]));
            return this.BeginUpdateInstallationWithBaseObject(installation, dbObject, callback, asyncState);
        }
        
        private object[] OnEndUpdateInstallationWithBaseObject(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdateInstallationWithBaseObject(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When nothing is subscribed, neither the TelmeToDBResult nor an error from the combined
        /// update reaches the caller.
        /// </summary>
        private void OnUpdateInstallationWithBaseObjectCompleted(object state) {
            if ((this.UpdateInstallationWithBaseObjectCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateInstallationWithBaseObjectCompleted(this, new UpdateInstallationWithBaseObjectCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateInstallationWithBaseObjectAsync(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject) {
            this.UpdateInstallationWithBaseObjectAsync(installation, dbObject, null);
        }
        
        public void UpdateInstallationWithBaseObjectAsync(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject, object userState) {
            if ((this.onBeginUpdateInstallationWithBaseObjectDelegate == null)) {
                this.onBeginUpdateInstallationWithBaseObjectDelegate = new BeginOperationDelegate(this.OnBeginUpdateInstallationWithBaseObject);
            }
            if ((this.onEndUpdateInstallationWithBaseObjectDelegate == null)) {
                this.onEndUpdateInstallationWithBaseObjectDelegate = new EndOperationDelegate(this.OnEndUpdateInstallationWithBaseObject);
            }
            if ((this.onUpdateInstallationWithBaseObjectCompletedDelegate == null)) {
                this.onUpdateInstallationWithBaseObjectCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateInstallationWithBaseObjectCompleted);
            }
            // The installation goes in slot 0 and dbObject in slot 1, the order
            // OnBeginUpdateInstallationWithBaseObject casts them back in. The two slots have
            // different types, so a swap fails with an InvalidCastException when the begin
            // delegate runs, not at compile time.
            base.InvokeAsync(this.onBeginUpdateInstallationWithBaseObjectDelegate, new object[] {
                        installation,
                        dbObject}, this.onEndUpdateInstallationWithBaseObjectDelegate, this.onUpdateInstallationWithBaseObjectCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The reply is a plain string, not a TelmeToDBResult.
        /// </summary>
        public string SendResetPasswordEmail(string strEmailAddress) {
            return base.Channel.SendResetPasswordEmail(strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendResetPasswordEmail(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendResetPasswordEmail(strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendResetPasswordEmail(System.IAsyncResult result) {
            return base.Channel.EndSendResetPasswordEmail(result);
        }
        
        private System.IAsyncResult OnBeginSendResetPasswordEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSendResetPasswordEmail(strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndSendResetPasswordEmail(System.IAsyncResult result) {
            // SendResetPasswordEmail returns a string, not a TelmeToDBResult. It travels through
            // e.Results the same way and is handed to SendResetPasswordEmailCompletedEventArgs.
            string retVal = this.EndSendResetPasswordEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// If SendResetPasswordEmailCompleted has no subscriber, the string returned by the service
        /// is discarded.
        /// </summary>
        private void OnSendResetPasswordEmailCompleted(object state) {
            if ((this.SendResetPasswordEmailCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SendResetPasswordEmailCompleted(this, new SendResetPasswordEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendResetPasswordEmailAsync(string strEmailAddress) {
            this.SendResetPasswordEmailAsync(strEmailAddress, null);
        }
        
        /// <summary>
        /// strEmailAddress is the only element of inValues, read back at index 0 by
        /// OnBeginSendResetPasswordEmail.
        /// </summary>
        public void SendResetPasswordEmailAsync(string strEmailAddress, object userState) {
            if ((this.onBeginSendResetPasswordEmailDelegate == null)) {
                this.onBeginSendResetPasswordEmailDelegate = new BeginOperationDelegate(this.OnBeginSendResetPasswordEmail);
            }
            if ((this.onEndSendResetPasswordEmailDelegate == null)) {
                this.onEndSendResetPasswordEmailDelegate = new EndOperationDelegate(this.OnEndSendResetPasswordEmail);
            }
            if ((this.onSendResetPasswordEmailCompletedDelegate == null)) {
                this.onSendResetPasswordEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendResetPasswordEmailCompleted);
            }
            base.InvokeAsync(this.onBeginSendResetPasswordEmailDelegate, new object[] {
                        strEmailAddress}, this.onEndSendResetPasswordEmailDelegate, this.onSendResetPasswordEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This blocks until the service replies and returns its string unchanged.
        /// </summary>
        public string SendDownloadLink(string strEmailAddress) {
            return base.Channel.SendDownloadLink(strEmailAddress);
        }
    }
}

#pragma warning restore 1591
