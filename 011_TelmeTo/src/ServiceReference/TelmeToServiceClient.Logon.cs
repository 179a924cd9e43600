namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        
        /// <summary>
        /// EditorBrowsableState.Advanced hides the Begin/End pair from IntelliSense when advanced
        /// members are filtered out, but both stay public. The event-based GetOutgoingPackagesAsync
        /// wraps them.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetOutgoingPackages(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            // This follows the Begin/End pattern. EndGetOutgoingPackages must receive the
            // IAsyncResult returned here, and service faults for the call are thrown from the End
            // call.
            return base.Channel.BeginGetOutgoingPackages(strEmailAddressOrID, strPassword, StartTime, EndTime, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser EndGetOutgoingPackages(System.IAsyncResult result) {
            // This blocks if the operation has not finished yet. Pass only an IAsyncResult
            // produced by BeginGetOutgoingPackages on this client.
            return base.Channel.EndGetOutgoingPackages(result);
        }
        
        private System.IAsyncResult OnBeginGetOutgoingPackages(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddressOrID = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            // Unboxing with (System.DateTime) needs the boxed value to be exactly a DateTime. Any
            // other boxed type throws InvalidCastException here, after the call was queued.
            System.DateTime StartTime = ((System.DateTime)(inValues[2]));
            System.DateTime EndTime = ((System.DateTime)(inValues[3]));
            return this.BeginGetOutgoingPackages(strEmailAddressOrID, strPassword, StartTime, EndTime, callback, asyncState);
        }
        
        private object[] OnEndGetOutgoingPackages(System.IAsyncResult result) {
            // If EndGetOutgoingPackages throws, the exception leaves this method. ClientBase
            // catches it and reports it as e.Error in the completed event instead of throwing to
            // the caller of GetOutgoingPackagesAsync.
            TelmeToUser retVal = this.EndGetOutgoingPackages(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetOutgoingPackagesCompleted(object state) {
            // With no handler attached, the result is dropped, including any error captured in
            // e.Error. A failed call then goes unnoticed.
            if ((this.GetOutgoingPackagesCompleted != null)) {
                // ClientBase hands an InvokeAsyncCompletedEventArgs to this SendOrPostCallback, so
                // the cast holds for calls started through InvokeAsync. Calling this method with
                // any other state object throws InvalidCastException. InvokeAsync posts the
                // callback through the synchronization context captured when the call began, so in
                // a UI application the handler runs on that thread.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOutgoingPackagesCompleted(this, new GetOutgoingPackagesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetOutgoingPackagesAsync(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime) {
            // This overload passes null as the user state. Two concurrent calls made through it
            // cannot be told apart in the completed handler.
            this.GetOutgoingPackagesAsync(strEmailAddressOrID, strPassword, StartTime, EndTime, null);
        }
        
        public void GetOutgoingPackagesAsync(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            // The three delegates are created on first use and kept in fields. Later calls on the
            // same client reuse them instead of allocating new ones.
            if ((this.onBeginGetOutgoingPackagesDelegate == null)) {
                this.onBeginGetOutgoingPackagesDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetOutgoingPackages);
            }
            if ((this.onEndGetOutgoingPackagesDelegate == null)) {
                this.onEndGetOutgoingPackagesDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetOutgoingPackages);
            }
            if ((this.onGetOutgoingPackagesCompletedDelegate == null)) {
                this.onGetOutgoingPackagesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOutgoingPackagesCompleted);
            }
            // userState goes through unchanged and comes back as e.UserState in
            // GetOutgoingPackagesCompleted. Every outstanding call raises that same event, so this
            // value is the only way to tell several concurrent calls apart.
            base.InvokeAsync(this.onBeginGetOutgoingPackagesDelegate, new object[] {
                        strEmailAddressOrID,
                        strPassword,
                        StartTime,
                        EndTime}, this.onEndGetOutgoingPackagesDelegate, this.onGetOutgoingPackagesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous. It blocks the calling thread until the reply arrives or the
        /// binding's send timeout expires, then throws TimeoutException. On a UI thread it freezes
        /// the interface for that whole wait.
        /// </summary>
        public TelmeToUser GetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.GetUser(strEmailAddressOrID, strPassword, strInstallationID, StartTime, EndTime);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUser(strEmailAddressOrID, strPassword, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser EndGetUser(System.IAsyncResult result) {
            return base.Channel.EndGetUser(result);
        }
        
        private System.IAsyncResult OnBeginGetUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddressOrID = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            System.DateTime StartTime = ((System.DateTime)(inValues[3]));
            System.DateTime EndTime = ((System.DateTime)(inValues[4]));
            return this.BeginGetUser(strEmailAddressOrID, strPassword, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        private object[] OnEndGetUser(System.IAsyncResult result) {
            TelmeToUser retVal = this.EndGetUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a GetUserCompleted
        /// handler, the result and any error are discarded.
        /// </summary>
        private void OnGetUserCompleted(object state) {
            if ((this.GetUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUserCompleted(this, new GetUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUserAsync(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            // This overload passes null as the user state, so concurrent GetUser calls started
            // this way look the same to the completed handler.
            this.GetUserAsync(strEmailAddressOrID, strPassword, strInstallationID, StartTime, EndTime, null);
        }
        
        public void GetUserAsync(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            if ((this.onBeginGetUserDelegate == null)) {
                this.onBeginGetUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetUser);
            }
            if ((this.onEndGetUserDelegate == null)) {
                this.onEndGetUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetUser);
            }
            if ((this.onGetUserCompletedDelegate == null)) {
                this.onGetUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetUserDelegate, new object[] {
                        strEmailAddressOrID,
                        strPassword,
                        strInstallationID,
                        StartTime,
                        EndTime}, this.onEndGetUserDelegate, this.onGetUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous and blocks like GetUser. The Facebook ID goes in the second
        /// position, where GetUser takes the password.
        /// </summary>
        public TelmeToUser LogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.LogonAsFacebook(strEmailAddressOrID, strFacebookID, strInstallationID, StartTime, EndTime);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLogonAsFacebook(strEmailAddressOrID, strFacebookID, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser EndLogonAsFacebook(System.IAsyncResult result) {
            return base.Channel.EndLogonAsFacebook(result);
        }
        
        private System.IAsyncResult OnBeginLogonAsFacebook(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddressOrID = ((string)(inValues[0]));
            string strFacebookID = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            System.DateTime StartTime = ((System.DateTime)(inValues[3]));
            System.DateTime EndTime = ((System.DateTime)(inValues[4]));
            return this.BeginLogonAsFacebook(strEmailAddressOrID, strFacebookID, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        private object[] OnEndLogonAsFacebook(System.IAsyncResult result) {
            TelmeToUser retVal = this.EndLogonAsFacebook(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a
        /// LogonAsFacebookCompleted handler, the result and any error are discarded.
        /// </summary>
        private void OnLogonAsFacebookCompleted(object state) {
            if ((this.LogonAsFacebookCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.LogonAsFacebookCompleted(this, new LogonAsFacebookCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LogonAsFacebookAsync(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            // This overload passes null as the user state. Use the overload with userState when
            // more than one logon may be outstanding.
            this.LogonAsFacebookAsync(strEmailAddressOrID, strFacebookID, strInstallationID, StartTime, EndTime, null);
        }
        
        public void LogonAsFacebookAsync(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            if ((this.onBeginLogonAsFacebookDelegate == null)) {
                this.onBeginLogonAsFacebookDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginLogonAsFacebook);
            }
            if ((this.onEndLogonAsFacebookDelegate == null)) {
                this.onEndLogonAsFacebookDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndLogonAsFacebook);
            }
            if ((this.onLogonAsFacebookCompletedDelegate == null)) {
                this.onLogonAsFacebookCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLogonAsFacebookCompleted);
            }
            base.InvokeAsync(this.onBeginLogonAsFacebookDelegate, new object[] {
                        strEmailAddressOrID,
                        strFacebookID,
                        strInstallationID,
                        StartTime,
                        EndTime}, this.onEndLogonAsFacebookDelegate, this.onLogonAsFacebookCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous. The token comes first, ahead of the email address, unlike the other
        /// logon calls, which start with the email address or ID.
        /// </summary>
        public TelmeToUser LogonWithFacebookToken(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.LogonWithFacebookToken(strToken, strEmailAddress, strFacebookID, strInstallationID, StartTime, EndTime);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLogonWithFacebookToken(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLogonWithFacebookToken(strToken, strEmailAddress, strFacebookID, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser EndLogonWithFacebookToken(System.IAsyncResult result) {
            return base.Channel.EndLogonWithFacebookToken(result);
        }
        
        private System.IAsyncResult OnBeginLogonWithFacebookToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strToken = ((string)(inValues[0]));
            string strEmailAddress = ((string)(inValues[1]));
            string strFacebookID = ((string)(inValues[2]));
            string strInstallationID = ((string)(inValues[3]));
            System.DateTime StartTime = ((System.DateTime)(inValues[4]));
            System.DateTime EndTime = ((System.DateTime)(inValues[5]));
            return this.BeginLogonWithFacebookToken(strToken, strEmailAddress, strFacebookID, strInstallationID, StartTime, EndTime, callback, asyncState);
        }
        
        private object[] OnEndLogonWithFacebookToken(System.IAsyncResult result) {
            TelmeToUser retVal = this.EndLogonWithFacebookToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a
        /// LogonWithFacebookTokenCompleted handler, the result and any error are discarded.
        /// </summary>
        private void OnLogonWithFacebookTokenCompleted(object state) {
            if ((this.LogonWithFacebookTokenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.LogonWithFacebookTokenCompleted(this, new LogonWithFacebookTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LogonWithFacebookTokenAsync(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime) {
            // This overload passes null as the user state. Use the overload with userState when
            // more than one logon may be outstanding.
            this.LogonWithFacebookTokenAsync(strToken, strEmailAddress, strFacebookID, strInstallationID, StartTime, EndTime, null);
        }
        
        public void LogonWithFacebookTokenAsync(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            if ((this.onBeginLogonWithFacebookTokenDelegate == null)) {
                this.onBeginLogonWithFacebookTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginLogonWithFacebookToken);
            }
            if ((this.onEndLogonWithFacebookTokenDelegate == null)) {
                this.onEndLogonWithFacebookTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndLogonWithFacebookToken);
            }
            if ((this.onLogonWithFacebookTokenCompletedDelegate == null)) {
                this.onLogonWithFacebookTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLogonWithFacebookTokenCompleted);
            }
            base.InvokeAsync(this.onBeginLogonWithFacebookTokenDelegate, new object[] {
                        strToken,
                        strEmailAddress,
                        strFacebookID,
                        strInstallationID,
                        StartTime,
                        EndTime}, this.onEndLogonWithFacebookTokenDelegate, this.onLogonWithFacebookTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous and blocks until the service replies or the binding times out.
        /// </summary>
        public TelmeToUser GetContact(string strEmailAddress) {
            return base.Channel.GetContact(strEmailAddress);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetContact(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetContact(strEmailAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser EndGetContact(System.IAsyncResult result) {
            return base.Channel.EndGetContact(result);
        }
        
        private System.IAsyncResult OnBeginGetContact(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginGetContact(strEmailAddress, callback, asyncState);
        }
        
        private object[] OnEndGetContact(System.IAsyncResult result) {
            TelmeToUser retVal = this.EndGetContact(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a GetContactCompleted
        /// handler, the result and any error are discarded.
        /// </summary>
        private void OnGetContactCompleted(object state) {
            if ((this.GetContactCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetContactCompleted(this, new GetContactCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetContactAsync(string strEmailAddress) {
            this.GetContactAsync(strEmailAddress, null);
        }
        
        public void GetContactAsync(string strEmailAddress, object userState) {
            if ((this.onBeginGetContactDelegate == null)) {
                this.onBeginGetContactDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetContact);
            }
            if ((this.onEndGetContactDelegate == null)) {
                this.onEndGetContactDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetContact);
            }
            if ((this.onGetContactCompletedDelegate == null)) {
                this.onGetContactCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetContactCompleted);
            }
            base.InvokeAsync(this.onBeginGetContactDelegate, new object[] {
                        strEmailAddress}, this.onEndGetContactDelegate, this.onGetContactCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous. The admin password is sent as a plain call argument alongside the
        /// email address.
        /// </summary>
        public TelmeToUser[] GetContactsForUser(string strEmailAddress, string strAdminPassword) {
            return base.Channel.GetContactsForUser(strEmailAddress, strAdminPassword);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetContactsForUser(string strEmailAddress, string strAdminPassword, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetContactsForUser(strEmailAddress, strAdminPassword, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser[] EndGetContactsForUser(System.IAsyncResult result) {
            return base.Channel.EndGetContactsForUser(result);
        }
        
        private System.IAsyncResult OnBeginGetContactsForUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmailAddress = ((string)(inValues[0]));
            string strAdminPassword = ((string)(inValues[1]));
            return this.BeginGetContactsForUser(strEmailAddress, strAdminPassword, callback, asyncState);
        }
        
        private object[] OnEndGetContactsForUser(System.IAsyncResult result) {
            // The array returned by the service is itself the one element here, so e.Results has
            // length 1 whatever the number of contacts.
            TelmeToUser[] retVal = this.EndGetContactsForUser(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetContactsForUserCompleted(object state) {
            if ((this.GetContactsForUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetContactsForUserCompleted(this, new GetContactsForUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetContactsForUserAsync(string strEmailAddress, string strAdminPassword) {
            this.GetContactsForUserAsync(strEmailAddress, strAdminPassword, null);
        }
        
        public void GetContactsForUserAsync(string strEmailAddress, string strAdminPassword, object userState) {
            if ((this.onBeginGetContactsForUserDelegate == null)) {
                this.onBeginGetContactsForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetContactsForUser);
            }
            if ((this.onEndGetContactsForUserDelegate == null)) {
                this.onEndGetContactsForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetContactsForUser);
            }
            if ((this.onGetContactsForUserCompletedDelegate == null)) {
                this.onGetContactsForUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetContactsForUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetContactsForUserDelegate, new object[] {
                        strEmailAddress,
                        strAdminPassword}, this.onEndGetContactsForUserDelegate, this.onGetContactsForUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous and blocks until the service replies or the binding times out.
        /// </summary>
        public TelmeToPackage[] SearchUserPackagesForKeywords(string strUserID, string strKeywords) {
            return base.Channel.SearchUserPackagesForKeywords(strUserID, strKeywords);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSearchUserPackagesForKeywords(string strUserID, string strKeywords, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSearchUserPackagesForKeywords(strUserID, strKeywords, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPackage[] EndSearchUserPackagesForKeywords(System.IAsyncResult result) {
            return base.Channel.EndSearchUserPackagesForKeywords(result);
        }
        
        private System.IAsyncResult OnBeginSearchUserPackagesForKeywords(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strKeywords = ((string)(inValues[1]));
            return this.BeginSearchUserPackagesForKeywords(strUserID, strKeywords, callback, asyncState);
        }
        
        private object[] OnEndSearchUserPackagesForKeywords(System.IAsyncResult result) {
            TelmeToPackage[] retVal = this.EndSearchUserPackagesForKeywords(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSearchUserPackagesForKeywordsCompleted(object state) {
            if ((this.SearchUserPackagesForKeywordsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SearchUserPackagesForKeywordsCompleted(this, new SearchUserPackagesForKeywordsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SearchUserPackagesForKeywordsAsync(string strUserID, string strKeywords) {
            this.SearchUserPackagesForKeywordsAsync(strUserID, strKeywords, null);
        }
        
        public void SearchUserPackagesForKeywordsAsync(string strUserID, string strKeywords, object userState) {
            if ((this.onBeginSearchUserPackagesForKeywordsDelegate == null)) {
                this.onBeginSearchUserPackagesForKeywordsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSearchUserPackagesForKeywords);
            }
            if ((this.onEndSearchUserPackagesForKeywordsDelegate == null)) {
                this.onEndSearchUserPackagesForKeywordsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSearchUserPackagesForKeywords);
            }
            if ((this.onSearchUserPackagesForKeywordsCompletedDelegate == null)) {
                this.onSearchUserPackagesForKeywordsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSearchUserPackagesForKeywordsCompleted);
            }
            base.InvokeAsync(this.onBeginSearchUserPackagesForKeywordsDelegate, new object[] {
                        strUserID,
                        strKeywords}, this.onEndSearchUserPackagesForKeywordsDelegate, this.onSearchUserPackagesForKeywordsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous. StartDate and EndDate are adjacent DateTime parameters, so passing
        /// them in reverse order compiles without complaint.
        /// </summary>
        public TelmeToManifest GetPackagesForUser(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            return base.Channel.GetPackagesForUser(strUserID, strPassword, StartDate, EndDate, strKeywords, strFilter, nLimit);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetPackagesForUser(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPackagesForUser(strUserID, strPassword, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToManifest EndGetPackagesForUser(System.IAsyncResult result) {
            return base.Channel.EndGetPackagesForUser(result);
        }
        
        private System.IAsyncResult OnBeginGetPackagesForUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strPassword = ((string)(inValues[1]));
            System.DateTime StartDate = ((System.DateTime)(inValues[2]));
            System.DateTime EndDate = ((System.DateTime)(inValues[3]));
            string strKeywords = ((string)(inValues[4]));
            string strFilter = ((string)(inValues[5]));
            int nLimit = ((int)(inValues[6]));
            return this.BeginGetPackagesForUser(strUserID, strPassword, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        private object[] OnEndGetPackagesForUser(System.IAsyncResult result) {
            TelmeToManifest retVal = this.EndGetPackagesForUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a
        /// GetPackagesForUserCompleted handler, the result and any error are discarded.
        /// </summary>
        private void OnGetPackagesForUserCompleted(object state) {
            if ((this.GetPackagesForUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetPackagesForUserCompleted(this, new GetPackagesForUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetPackagesForUserAsync(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            this.GetPackagesForUserAsync(strUserID, strPassword, StartDate, EndDate, strKeywords, strFilter, nLimit, null);
        }
        
        /// <summary>
        /// The delegates are cached per client instance, as in GetOutgoingPackagesAsync. userState
        /// comes back unchanged as e.UserState.
        /// </summary>
        public void GetPackagesForUserAsync(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, object userState) {
            if ((this.onBeginGetPackagesForUserDelegate == null)) {
                this.onBeginGetPackagesForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackagesForUser);
            }
            if ((this.onEndGetPackagesForUserDelegate == null)) {
                this.onEndGetPackagesForUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackagesForUser);
            }
            if ((this.onGetPackagesForUserCompletedDelegate == null)) {
                this.onGetPackagesForUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackagesForUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetPackagesForUserDelegate, new object[] {
                        strUserID,
                        strPassword,
                        StartDate,
                        EndDate,
                        strKeywords,
                        strFilter,
                        nLimit}, this.onEndGetPackagesForUserDelegate, this.onGetPackagesForUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous. It differs from GetPackagesForUser by taking a token and an
        /// installation ID in place of a password, so the remaining arguments move one position
        /// later.
        /// </summary>
        public TelmeToManifest GetPackagesForOnlineUser(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            return base.Channel.GetPackagesForOnlineUser(strUserID, strToken, strInstallationId, StartDate, EndDate, strKeywords, strFilter, nLimit);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetPackagesForOnlineUser(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPackagesForOnlineUser(strUserID, strToken, strInstallationId, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToManifest EndGetPackagesForOnlineUser(System.IAsyncResult result) {
            return base.Channel.EndGetPackagesForOnlineUser(result);
        }
        
        private System.IAsyncResult OnBeginGetPackagesForOnlineUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strToken = ((string)(inValues[1]));
            string strInstallationId = ((string)(inValues[2]));
            System.DateTime StartDate = ((System.DateTime)(inValues[3]));
            System.DateTime EndDate = ((System.DateTime)(inValues[4]));
            string strKeywords = ((string)(inValues[5]));
            string strFilter = ((string)(inValues[6]));
            int nLimit = ((int)(inValues[7]));
            return this.BeginGetPackagesForOnlineUser(strUserID, strToken, strInstallationId, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        private object[] OnEndGetPackagesForOnlineUser(System.IAsyncResult result) {
            TelmeToManifest retVal = this.EndGetPackagesForOnlineUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a
        /// GetPackagesForOnlineUserCompleted handler, the result and any error are discarded.
        /// </summary>
        private void OnGetPackagesForOnlineUserCompleted(object state) {
            if ((this.GetPackagesForOnlineUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetPackagesForOnlineUserCompleted(this, new GetPackagesForOnlineUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetPackagesForOnlineUserAsync(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            this.GetPackagesForOnlineUserAsync(strUserID, strToken, strInstallationId, StartDate, EndDate, strKeywords, strFilter, nLimit, null);
        }
        
        /// <summary>
        /// The delegates are cached per client instance. userState is the only way to match this
        /// call to its GetPackagesForOnlineUserCompleted event.
        /// </summary>
        public void GetPackagesForOnlineUserAsync(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, object userState) {
            if ((this.onBeginGetPackagesForOnlineUserDelegate == null)) {
                this.onBeginGetPackagesForOnlineUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackagesForOnlineUser);
            }
            if ((this.onEndGetPackagesForOnlineUserDelegate == null)) {
                this.onEndGetPackagesForOnlineUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackagesForOnlineUser);
            }
            if ((this.onGetPackagesForOnlineUserCompletedDelegate == null)) {
                this.onGetPackagesForOnlineUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackagesForOnlineUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetPackagesForOnlineUserDelegate, new object[] {
                        strUserID,
                        strToken,
                        strInstallationId,
                        StartDate,
                        EndDate,
                        strKeywords,
                        strFilter,
                        nLimit}, this.onEndGetPackagesForOnlineUserDelegate, this.onGetPackagesForOnlineUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is synchronous and takes no arguments. The whole user array comes back in one
        /// reply.
        /// </summary>
        public TelmeToUser[] GetUsers() {
            return base.Channel.GetUsers();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUsers(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUsers(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUser[] EndGetUsers(System.IAsyncResult result) {
            return base.Channel.EndGetUsers(result);
        }
        
        /// <summary>
        /// inValues is ignored because the operation takes no inputs. The array is still part of
        /// the BeginOperationDelegate signature.
        /// </summary>
        private System.IAsyncResult OnBeginGetUsers(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetUsers(callback, asyncState);
        }
        
        private object[] OnEndGetUsers(System.IAsyncResult result) {
            TelmeToUser[] retVal = this.EndGetUsers(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase supplies an InvokeAsyncCompletedEventArgs here. Without a GetUsersCompleted
        /// handler, the result and any error are discarded.
        /// </summary>
        private void OnGetUsersCompleted(object state) {
            if ((this.GetUsersCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUsersCompleted(this, new GetUsersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUsersAsync() {
            // This passes null as the user state, so concurrent GetUsers calls started this way
            // share an indistinguishable completion.
            this.GetUsersAsync(null);
        }
    }
}
