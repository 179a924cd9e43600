namespace TelmeTo.ServiceReference {
    using System.Data;
    
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        
        /// <summary>
        /// InvokeAsync posts this callback to the SynchronizationContext captured when the call
        /// started, so a call begun on a UI thread raises its event on that thread. With no
        /// subscriber, the result is dropped and no event args are built.
        /// </summary>
        private void OnDeleteDatabaseItemCompleted(object state) {
            if ((this.DeleteDatabaseItemCompleted != null)) {
                // state is always the InvokeAsyncCompletedEventArgs built by ClientBase. Results
                // is the array from the matching OnEnd method, and it is null when the call failed
                // and Error is set.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteDatabaseItemCompleted(this, new DeleteDatabaseItemCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Passes a null userState. With several calls in flight, completions then cannot be told
        /// apart, because they all raise the same event.
        /// </summary>
        public void DeleteDatabaseItemAsync(string strItemName) {
            this.DeleteDatabaseItemAsync(strItemName, null);
        }

        public void DeleteDatabaseItemAsync(string strItemName, object userState) {
            // The three delegates are built on first use and reused for every later call of this
            // operation.
            if ((this.onBeginDeleteDatabaseItemDelegate == null)) {
                this.onBeginDeleteDatabaseItemDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginDeleteDatabaseItem);
            }
            if ((this.onEndDeleteDatabaseItemDelegate == null)) {
                this.onEndDeleteDatabaseItemDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndDeleteDatabaseItem);
            }
            if ((this.onDeleteDatabaseItemCompletedDelegate == null)) {
                this.onDeleteDatabaseItemCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteDatabaseItemCompleted);
            }
            // The argument array must list values in the order OnBeginDeleteDatabaseItem reads
            // them by index.
            base.InvokeAsync(this.onBeginDeleteDatabaseItemDelegate, new object[] {
                        strItemName}, this.onEndDeleteDatabaseItemDelegate, this.onDeleteDatabaseItemCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks the calling thread until the reply arrives or the binding times out. Service
        /// faults and communication failures surface here as exceptions. The first call on a client
        /// opens its channel.
        /// </summary>
        public System.Data.DataSet PopulateData() {
            return base.Channel.PopulateData();
        }
        
        /// <summary>
        /// Begin/End pair in the IAsyncResult pattern: each End call must receive the IAsyncResult
        /// returned by its own Begin. The attribute only hides the member from IntelliSense.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPopulateData(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPopulateData(callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any fault or communication error from the call started by BeginPopulateData.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Data.DataSet EndPopulateData(System.IAsyncResult result) {
            return base.Channel.EndPopulateData(result);
        }
        
        /// <summary>
        /// inValues is ignored because PopulateData takes no arguments; PopulateDataAsync passes
        /// null for it.
        /// </summary>
        private System.IAsyncResult OnBeginPopulateData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginPopulateData(callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single return value so the completion args can read it at index 0 of Results.
        /// </summary>
        private object[] OnEndPopulateData(System.IAsyncResult result) {
            System.Data.DataSet retVal = this.EndPopulateData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised through the captured SynchronizationContext, as with the other completions. The
        /// DataSet reaches the handler only through the event args.
        /// </summary>
        private void OnPopulateDataCompleted(object state) {
            if ((this.PopulateDataCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.PopulateDataCompleted(this, new PopulateDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null userState; see DeleteDatabaseItemAsync.
        /// </summary>
        public void PopulateDataAsync() {
            this.PopulateDataAsync(null);
        }
        
        /// <summary>
        /// Nothing here stops a second call while the first is running. Each call raises
        /// PopulateDataCompleted on its own.
        /// </summary>
        public void PopulateDataAsync(object userState) {
            if ((this.onBeginPopulateDataDelegate == null)) {
                this.onBeginPopulateDataDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginPopulateData);
            }
            if ((this.onEndPopulateDataDelegate == null)) {
                this.onEndPopulateDataDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndPopulateData);
            }
            if ((this.onPopulateDataCompletedDelegate == null)) {
                this.onPopulateDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPopulateDataCompleted);
            }
            // A null argument array is accepted here because OnBeginPopulateData never reads
            // inValues.
            base.InvokeAsync(this.onBeginPopulateDataDelegate, null, this.onEndPopulateDataDelegate, this.onPopulateDataCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Returns the service's reply string unchanged; nothing here interprets it.
        /// </summary>
        public string SendAdminEmail(string strSubject, string strBody) {
            return base.Channel.SendAdminEmail(strSubject, strBody);
        }
        
        /// <summary>
        /// Must be paired with EndSendAdminEmail on the same IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendAdminEmail(string strSubject, string strBody, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendAdminEmail(strSubject, strBody, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendAdminEmail(System.IAsyncResult result) {
            return base.Channel.EndSendAdminEmail(result);
        }
        
        /// <summary>
        /// Index 0 is the subject and index 1 the body, in the order SendAdminEmailAsync packs
        /// them. Both are strings, so swapping them would not fail the cast.
        /// </summary>
        private System.IAsyncResult OnBeginSendAdminEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strSubject = ((string)(inValues[0]));
            string strBody = ((string)(inValues[1]));
            return this.BeginSendAdminEmail(strSubject, strBody, callback, asyncState);
        }
        
        /// <summary>
        /// One-element array, read at index 0 by the completion args.
        /// </summary>
        private object[] OnEndSendAdminEmail(System.IAsyncResult result) {
            string retVal = this.EndSendAdminEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured at the start of the call. Results is null when Error is
        /// set.
        /// </summary>
        private void OnSendAdminEmailCompleted(object state) {
            if ((this.SendAdminEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendAdminEmailCompleted(this, new SendAdminEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null userState, so concurrent sends cannot be matched to their completions.
        /// </summary>
        public void SendAdminEmailAsync(string strSubject, string strBody) {
            this.SendAdminEmailAsync(strSubject, strBody, null);
        }
        
        public void SendAdminEmailAsync(string strSubject, string strBody, object userState) {
            // Delegates are built once per client and reused for every later call.
            if ((this.onBeginSendAdminEmailDelegate == null)) {
                this.onBeginSendAdminEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendAdminEmail);
            }
            if ((this.onEndSendAdminEmailDelegate == null)) {
                this.onEndSendAdminEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendAdminEmail);
            }
            if ((this.onSendAdminEmailCompletedDelegate == null)) {
                this.onSendAdminEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendAdminEmailCompleted);
            }
            // Order must match OnBeginSendAdminEmail: subject, then body.
            base.InvokeAsync(this.onBeginSendAdminEmailDelegate, new object[] {
                        strSubject,
                        strBody}, this.onEndSendAdminEmailDelegate, this.onSendAdminEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service replies. The arguments go out in the order To, From, Subject,
        /// Body, and the returned string is passed back as is.
        /// </summary>
        public string SendEmail(string strTo, string strFrom, string strSubject, string strBody) {
            return base.Channel.SendEmail(strTo, strFrom, strSubject, strBody);
        }
        
        /// <summary>
        /// Pair with EndSendEmail on the IAsyncResult returned here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendEmail(string strTo, string strFrom, string strSubject, string strBody, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendEmail(strTo, strFrom, strSubject, strBody, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendEmail(System.IAsyncResult result) {
            return base.Channel.EndSendEmail(result);
        }
        
        /// <summary>
        /// Four strings are unpacked by position: To, From, Subject, Body. All casts succeed for
        /// any string, so swapping entries in the SendEmailAsync array would send the message with
        /// fields exchanged and no error.
        /// </summary>
        private System.IAsyncResult OnBeginSendEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strTo = ((string)(inValues[0]));
            string strFrom = ((string)(inValues[1]));
            string strSubject = ((string)(inValues[2]));
            string strBody = ((string)(inValues[3]));
            return this.BeginSendEmail(strTo, strFrom, strSubject, strBody, callback, asyncState);
        }
        
        /// <summary>
        /// Single result, read at index 0 by the completion args.
        /// </summary>
        private object[] OnEndSendEmail(System.IAsyncResult result) {
            string retVal = this.EndSendEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Dispatched on the captured SynchronizationContext; no subscriber means no event args are
        /// built.
        /// </summary>
        private void OnSendEmailCompleted(object state) {
            if ((this.SendEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendEmailCompleted(this, new SendEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null userState; see DeleteDatabaseItemAsync.
        /// </summary>
        public void SendEmailAsync(string strTo, string strFrom, string strSubject, string strBody) {
            this.SendEmailAsync(strTo, strFrom, strSubject, strBody, null);
        }
        
        public void SendEmailAsync(string strTo, string strFrom, string strSubject, string strBody, object userState) {
            if ((this.onBeginSendEmailDelegate == null)) {
                this.onBeginSendEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendEmail);
            }
            if ((this.onEndSendEmailDelegate == null)) {
                this.onEndSendEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendEmail);
            }
            if ((this.onSendEmailCompletedDelegate == null)) {
                this.onSendEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendEmailCompleted);
            }
            // Order must stay To, From, Subject, Body to match OnBeginSendEmail.
            base.InvokeAsync(this.onBeginSendEmailDelegate, new object[] {
                        strTo,
                        strFrom,
                        strSubject,
                        strBody}, this.onEndSendEmailDelegate, this.onSendEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Same argument order as SendEmail. This is a separate service operation, not an overload
        /// of it.
        /// </summary>
        public string SendSubscriptionEmail(string strTo, string strFrom, string strSubject, string strBody) {
            return base.Channel.SendSubscriptionEmail(strTo, strFrom, strSubject, strBody);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendSubscriptionEmail(string strTo, string strFrom, string strSubject, string strBody, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendSubscriptionEmail(strTo, strFrom, strSubject, strBody, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendSubscriptionEmail(System.IAsyncResult result) {
            return base.Channel.EndSendSubscriptionEmail(result);
        }
        
        /// <summary>
        /// Same positional rule as OnBeginSendEmail. A reordered array would send swapped values
        /// without a cast failure.
        /// </summary>
        private System.IAsyncResult OnBeginSendSubscriptionEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strTo = ((string)(inValues[0]));
            string strFrom = ((string)(inValues[1]));
            string strSubject = ((string)(inValues[2]));
            string strBody = ((string)(inValues[3]));
            return this.BeginSendSubscriptionEmail(strTo, strFrom, strSubject, strBody, callback, asyncState);
        }
        
        /// <summary>
        /// Single result at index 0.
        /// </summary>
        private object[] OnEndSendSubscriptionEmail(System.IAsyncResult result) {
            string retVal = this.EndSendSubscriptionEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured when the call started.
        /// </summary>
        private void OnSendSubscriptionEmailCompleted(object state) {
            if ((this.SendSubscriptionEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendSubscriptionEmailCompleted(this, new SendSubscriptionEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendSubscriptionEmailAsync(string strTo, string strFrom, string strSubject, string strBody) {
            this.SendSubscriptionEmailAsync(strTo, strFrom, strSubject, strBody, null);
        }
        
        /// <summary>
        /// Each call builds its own argument array, so later changes to the caller's variables do
        /// not affect a call already queued.
        /// </summary>
        public void SendSubscriptionEmailAsync(string strTo, string strFrom, string strSubject, string strBody, object userState) {
            if ((this.onBeginSendSubscriptionEmailDelegate == null)) {
                this.onBeginSendSubscriptionEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendSubscriptionEmail);
            }
            if ((this.onEndSendSubscriptionEmailDelegate == null)) {
                this.onEndSendSubscriptionEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendSubscriptionEmail);
            }
            if ((this.onSendSubscriptionEmailCompletedDelegate == null)) {
                this.onSendSubscriptionEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendSubscriptionEmailCompleted);
            }
            // Order must match OnBeginSendSubscriptionEmail.
            base.InvokeAsync(this.onBeginSendSubscriptionEmailDelegate, new object[] {
                        strTo,
                        strFrom,
                        strSubject,
                        strBody}, this.onEndSendSubscriptionEmailDelegate, this.onSendSubscriptionEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The return value is a new instance deserialized from the reply. The stat passed in is
        /// not updated with anything the service assigns, so callers must use the returned object.
        /// </summary>
        public TelmeToStat RecordStat(TelmeToStat stat) {
            return base.Channel.RecordStat(stat);
        }
        
        /// <summary>
        /// Pair with EndRecordStat on the same IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRecordStat(TelmeToStat stat, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRecordStat(stat, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToStat EndRecordStat(System.IAsyncResult result) {
            return base.Channel.EndRecordStat(result);
        }
        
        /// <summary>
        /// The only element of inValues is the stat packed by RecordStatAsync. The cast fails if
        /// anything else is put there.
        /// </summary>
        private System.IAsyncResult OnBeginRecordStat(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeToStat stat = ((TelmeToStat)(inValues[0]));
            return this.BeginRecordStat(stat, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the service's copy of the stat, not the argument.
        /// </summary>
        private object[] OnEndRecordStat(System.IAsyncResult result) {
            TelmeToStat retVal = this.EndRecordStat(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Results holds the returned stat at index 0, or is null when Error is set.
        /// </summary>
        private void OnRecordStatCompleted(object state) {
            if ((this.RecordStatCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RecordStatCompleted(this, new RecordStatCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RecordStatAsync(TelmeToStat stat) {
            this.RecordStatAsync(stat, null);
        }
        
        /// <summary>
        /// The stat object is referenced, not copied, until serialization. Changing it before the
        /// request is sent can change what is sent.
        /// </summary>
        public void RecordStatAsync(TelmeToStat stat, object userState) {
            if ((this.onBeginRecordStatDelegate == null)) {
                this.onBeginRecordStatDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRecordStat);
            }
            if ((this.onEndRecordStatDelegate == null)) {
                this.onEndRecordStatDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRecordStat);
            }
            if ((this.onRecordStatCompletedDelegate == null)) {
                this.onRecordStatCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRecordStatCompleted);
            }
            base.InvokeAsync(this.onBeginRecordStatDelegate, new object[] {
                        stat}, this.onEndRecordStatDelegate, this.onRecordStatCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The outcome arrives as a TelmeToDBResult. Check Results, whose zero value is Error,
        /// rather than assuming success.
        /// </summary>
        public TelmeToDBResult RecordViewStat(string strUrl) {
            return base.Channel.RecordViewStat(strUrl);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRecordViewStat(string strUrl, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRecordViewStat(strUrl, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndRecordViewStat(System.IAsyncResult result) {
            return base.Channel.EndRecordViewStat(result);
        }
        
        /// <summary>
        /// Single URL argument at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginRecordViewStat(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUrl = ((string)(inValues[0]));
            return this.BeginRecordViewStat(strUrl, callback, asyncState);
        }
        
        private object[] OnEndRecordViewStat(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndRecordViewStat(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured when the call started.
        /// </summary>
        private void OnRecordViewStatCompleted(object state) {
            if ((this.RecordViewStatCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RecordViewStatCompleted(this, new RecordViewStatCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RecordViewStatAsync(string strUrl) {
            this.RecordViewStatAsync(strUrl, null);
        }
        
        public void RecordViewStatAsync(string strUrl, object userState) {
            if ((this.onBeginRecordViewStatDelegate == null)) {
                this.onBeginRecordViewStatDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRecordViewStat);
            }
            if ((this.onEndRecordViewStatDelegate == null)) {
                this.onEndRecordViewStatDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRecordViewStat);
            }
            if ((this.onRecordViewStatCompletedDelegate == null)) {
                this.onRecordViewStatCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRecordViewStatCompleted);
            }
            base.InvokeAsync(this.onBeginRecordViewStatDelegate, new object[] {
                        strUrl}, this.onEndRecordViewStatDelegate, this.onRecordViewStatCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Both strings are passed through unchanged, and the outcome arrives as a TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult RunNumericQuery(string strDomain, string strQuery) {
            return base.Channel.RunNumericQuery(strDomain, strQuery);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRunNumericQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRunNumericQuery(strDomain, strQuery, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndRunNumericQuery(System.IAsyncResult result) {
            return base.Channel.EndRunNumericQuery(result);
        }
        
        /// <summary>
        /// Domain at index 0, query at index 1. Both are strings, so a swapped order would not fail
        /// the cast.
        /// </summary>
        private System.IAsyncResult OnBeginRunNumericQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strDomain = ((string)(inValues[0]));
            string strQuery = ((string)(inValues[1]));
            return this.BeginRunNumericQuery(strDomain, strQuery, callback, asyncState);
        }
        
        private object[] OnEndRunNumericQuery(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndRunNumericQuery(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Dispatched through the captured SynchronizationContext.
        /// </summary>
        private void OnRunNumericQueryCompleted(object state) {
            if ((this.RunNumericQueryCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RunNumericQueryCompleted(this, new RunNumericQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RunNumericQueryAsync(string strDomain, string strQuery) {
            this.RunNumericQueryAsync(strDomain, strQuery, null);
        }
        
        /// <summary>
        /// Order must stay domain, then query.
        /// </summary>
        public void RunNumericQueryAsync(string strDomain, string strQuery, object userState) {
            if ((this.onBeginRunNumericQueryDelegate == null)) {
                this.onBeginRunNumericQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRunNumericQuery);
            }
            if ((this.onEndRunNumericQueryDelegate == null)) {
                this.onEndRunNumericQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRunNumericQuery);
            }
            if ((this.onRunNumericQueryCompletedDelegate == null)) {
                this.onRunNumericQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRunNumericQueryCompleted);
            }
            base.InvokeAsync(this.onBeginRunNumericQueryDelegate, new object[] {
                        strDomain,
                        strQuery}, this.onEndRunNumericQueryDelegate, this.onRunNumericQueryCompletedDelegate, userState);
        }
        
        /// <summary>
        /// All three strings, including strNextToken, are passed through unchanged; their meaning
        /// is set by the service.
        /// </summary>
        public TelmeToDBTable GetTableFromQueryWithToken(string strDomain, string strQuery, string strNextToken) {
            return base.Channel.GetTableFromQueryWithToken(strDomain, strQuery, strNextToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetTableFromQueryWithToken(string strDomain, string strQuery, string strNextToken, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTableFromQueryWithToken(strDomain, strQuery, strNextToken, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBTable EndGetTableFromQueryWithToken(System.IAsyncResult result) {
            return base.Channel.EndGetTableFromQueryWithToken(result);
        }
        
        /// <summary>
        /// Three strings by position: domain, query, token. A mismatched order would not fail any
        /// cast and would send the wrong values.
        /// </summary>
        private System.IAsyncResult OnBeginGetTableFromQueryWithToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strDomain = ((string)(inValues[0]));
            string strQuery = ((string)(inValues[1]));
            string strNextToken = ((string)(inValues[2]));
            return this.BeginGetTableFromQueryWithToken(strDomain, strQuery, strNextToken, callback, asyncState);
        }
        
        /// <summary>
        /// Single result at index 0.
        /// </summary>
        private object[] OnEndGetTableFromQueryWithToken(System.IAsyncResult result) {
            TelmeToDBTable retVal = this.EndGetTableFromQueryWithToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured when the call started.
        /// </summary>
        private void OnGetTableFromQueryWithTokenCompleted(object state) {
            if ((this.GetTableFromQueryWithTokenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetTableFromQueryWithTokenCompleted(this, new GetTableFromQueryWithTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetTableFromQueryWithTokenAsync(string strDomain, string strQuery, string strNextToken) {
            this.GetTableFromQueryWithTokenAsync(strDomain, strQuery, strNextToken, null);
        }
        
        /// <summary>
        /// The array order must match OnBeginGetTableFromQueryWithToken.
        /// </summary>
        public void GetTableFromQueryWithTokenAsync(string strDomain, string strQuery, string strNextToken, object userState) {
            if ((this.onBeginGetTableFromQueryWithTokenDelegate == null)) {
                this.onBeginGetTableFromQueryWithTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetTableFromQueryWithToken);
            }
            if ((this.onEndGetTableFromQueryWithTokenDelegate == null)) {
                this.onEndGetTableFromQueryWithTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetTableFromQueryWithToken);
            }
            if ((this.onGetTableFromQueryWithTokenCompletedDelegate == null)) {
                this.onGetTableFromQueryWithTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTableFromQueryWithTokenCompleted);
            }
            // Domain, query, token, in that order.
            base.InvokeAsync(this.onBeginGetTableFromQueryWithTokenDelegate, new object[] {
                        strDomain,
                        strQuery,
                        strNextToken}, this.onEndGetTableFromQueryWithTokenDelegate, this.onGetTableFromQueryWithTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Takes only domain and query, so it is a separate service operation rather than an
        /// overload of the token form.
        /// </summary>
        public TelmeToDBTable GetTableFromQuery(string strDomain, string strQuery) {
            return base.Channel.GetTableFromQuery(strDomain, strQuery);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetTableFromQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTableFromQuery(strDomain, strQuery, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBTable EndGetTableFromQuery(System.IAsyncResult result) {
            return base.Channel.EndGetTableFromQuery(result);
        }
        
        /// <summary>
        /// Domain at index 0, query at index 1.
        /// </summary>
        private System.IAsyncResult OnBeginGetTableFromQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strDomain = ((string)(inValues[0]));
            string strQuery = ((string)(inValues[1]));
            return this.BeginGetTableFromQuery(strDomain, strQuery, callback, asyncState);
        }
        
        private object[] OnEndGetTableFromQuery(System.IAsyncResult result) {
            TelmeToDBTable retVal = this.EndGetTableFromQuery(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Results is null when Error is set.
        /// </summary>
        private void OnGetTableFromQueryCompleted(object state) {
            if ((this.GetTableFromQueryCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetTableFromQueryCompleted(this, new GetTableFromQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetTableFromQueryAsync(string strDomain, string strQuery) {
            this.GetTableFromQueryAsync(strDomain, strQuery, null);
        }
        
        /// <summary>
        /// Delegates are built once and reused for each call.
        /// </summary>
        public void GetTableFromQueryAsync(string strDomain, string strQuery, object userState) {
            if ((this.onBeginGetTableFromQueryDelegate == null)) {
                this.onBeginGetTableFromQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetTableFromQuery);
            }
            if ((this.onEndGetTableFromQueryDelegate == null)) {
                this.onEndGetTableFromQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetTableFromQuery);
            }
            if ((this.onGetTableFromQueryCompletedDelegate == null)) {
                this.onGetTableFromQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTableFromQueryCompleted);
            }
            base.InvokeAsync(this.onBeginGetTableFromQueryDelegate, new object[] {
                        strDomain,
                        strQuery}, this.onEndGetTableFromQueryDelegate, this.onGetTableFromQueryCompletedDelegate, userState);
        }
        
        /// <summary>
        /// strNEID is passed through unchanged.
        /// </summary>
        public TelmeToEmailMessage GetNotificationEmail(string strNEID) {
            return base.Channel.GetNotificationEmail(strNEID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetNotificationEmail(string strNEID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNotificationEmail(strNEID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToEmailMessage EndGetNotificationEmail(System.IAsyncResult result) {
            return base.Channel.EndGetNotificationEmail(result);
        }
        
        /// <summary>
        /// Single argument at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginGetNotificationEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strNEID = ((string)(inValues[0]));
            return this.BeginGetNotificationEmail(strNEID, callback, asyncState);
        }
        
        private object[] OnEndGetNotificationEmail(System.IAsyncResult result) {
            TelmeToEmailMessage retVal = this.EndGetNotificationEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the context captured when the call started.
        /// </summary>
        private void OnGetNotificationEmailCompleted(object state) {
            if ((this.GetNotificationEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetNotificationEmailCompleted(this, new GetNotificationEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetNotificationEmailAsync(string strNEID) {
            this.GetNotificationEmailAsync(strNEID, null);
        }
        
        /// <summary>
        /// The delegates are built on the first call and reused afterwards.
        /// </summary>
        public void GetNotificationEmailAsync(string strNEID, object userState) {
            if ((this.onBeginGetNotificationEmailDelegate == null)) {
                this.onBeginGetNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetNotificationEmail);
            }
            if ((this.onEndGetNotificationEmailDelegate == null)) {
                this.onEndGetNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetNotificationEmail);
            }
            if ((this.onGetNotificationEmailCompletedDelegate == null)) {
                this.onGetNotificationEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNotificationEmailCompleted);
            }
            base.InvokeAsync(this.onBeginGetNotificationEmailDelegate, new object[] {
                        strNEID}, this.onEndGetNotificationEmailDelegate, this.onGetNotificationEmailCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Package ID and viewer, in that order. Both are strings, so the compiler will not catch
        /// them being swapped.
        /// </summary>
        public TelmeToEmailMessage LookupNotificationEmail(string strPackageID, string strViewer) {
            return base.Channel.LookupNotificationEmail(strPackageID, strViewer);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLookupNotificationEmail(string strPackageID, string strViewer, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLookupNotificationEmail(strPackageID, strViewer, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToEmailMessage EndLookupNotificationEmail(System.IAsyncResult result) {
            return base.Channel.EndLookupNotificationEmail(result);
        }
        
        /// <summary>
        /// Index 0 is the package ID and index 1 the viewer.
        /// </summary>
        private System.IAsyncResult OnBeginLookupNotificationEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strViewer = ((string)(inValues[1]));
            return this.BeginLookupNotificationEmail(strPackageID, strViewer, callback, asyncState);
        }
        
        private object[] OnEndLookupNotificationEmail(System.IAsyncResult result) {
            TelmeToEmailMessage retVal = this.EndLookupNotificationEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Results holds the email message at index 0, or is null when Error is set.
        /// </summary>
        private void OnLookupNotificationEmailCompleted(object state) {
            if ((this.LookupNotificationEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.LookupNotificationEmailCompleted(this, new LookupNotificationEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState, so concurrent lookups cannot be matched to their
        /// completions.
        /// </summary>
        public void LookupNotificationEmailAsync(string strPackageID, string strViewer) {
            this.LookupNotificationEmailAsync(strPackageID, strViewer, null);
        }
    }
}
