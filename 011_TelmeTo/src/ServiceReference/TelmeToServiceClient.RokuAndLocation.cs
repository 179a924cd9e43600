/*
 * Forwards TelmeTo service operations to the WCF channel held by ClientBase<ITelmeToService>:
 * record deactivation and activation, template email, analytics reports, tweeting a URL, Roku
 * device users, device association and logon, package manifests, and location lookup and update.
 * Most operations come in three forms: a blocking call, a Begin/End pair built around
 * IAsyncResult, and an event-based XAsync method. The event-based form packs its arguments into an
 * object array and hands it to ClientBase.InvokeAsync. InvokeAsync then runs the OnBegin unpacker
 * and the OnEnd repacker, and posts the OnCompleted handler, which raises the matching Completed
 * event. Each operation's three delegates are created on first use and kept in instance fields for
 * reuse.
 */
namespace TelmeTo.ServiceReference {
    using System;
    
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        
        /// <summary>
        /// Finishes a call that BeginDeactivateRecord started, so it must receive the same
        /// IAsyncResult that Begin returned. A service fault or communication error shows up as an
        /// exception here, not at Begin. EditorBrowsableState.Advanced hides the member from
        /// default IntelliSense listings.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndDeactivateRecord(System.IAsyncResult result) {
            return base.Channel.EndDeactivateRecord(result);
        }
        
        /// <summary>
        /// Reads the array built in DeactivateRecordAsync by position: index 0 is the record type,
        /// 1 the record id and 2 the reason. All three are strings, so a reordering on either side
        /// still compiles but sends the values to the wrong parameters. InvokeAsync supplies its
        /// own callback here, and that callback later calls OnEndDeactivateRecord.
        /// </summary>
        private System.IAsyncResult OnBeginDeactivateRecord(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strRecordType = ((string)(inValues[0]));
            string RecordID = ((string)(inValues[1]));
            string strReason = ((string)(inValues[2]));
            return this.BeginDeactivateRecord(strRecordType, RecordID, strReason, callback, asyncState);
        }
        
        /// <summary>
        /// InvokeAsync calls this after the channel finishes. The single TelmeToDBResult is wrapped
        /// in a one-element array, which becomes e.Results in OnDeactivateRecordCompleted. If
        /// EndDeactivateRecord throws, InvokeAsync catches the exception and reports it as e.Error,
        /// so it does not escape on the channel thread.
        /// </summary>
        private object[] OnEndDeactivateRecord(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndDeactivateRecord(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// InvokeAsync posts this callback to the synchronization context that was current when
        /// DeactivateRecordAsync ran. In a UI application that is the UI thread, so handlers can
        /// touch controls. When no handler is attached, the result and any error are dropped
        /// without notice.
        /// </summary>
        private void OnDeactivateRecordCompleted(object state) {
            if ((this.DeactivateRecordCompleted != null)) {
                // The state object is the InvokeAsyncCompletedEventArgs that InvokeAsync built.
                // Its Results, Error, Cancelled and UserState are passed on unchanged to the
                // operation's own EventArgs type.
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.DeactivateRecordCompleted(this, new DeactivateRecordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so handlers cannot tell overlapping DeactivateRecord calls
        /// apart by e.UserState.
        /// </summary>
        public void DeactivateRecordAsync(string strRecordType, string RecordID, string strReason) {
            this.DeactivateRecordAsync(strRecordType, RecordID, strReason, null);
        }
        
        /// <summary>
        /// Returns at once without waiting for the service, and the outcome arrives only through
        /// DeactivateRecordCompleted. Each delegate is created on the first call and reused
        /// afterwards, so repeated calls do not build new delegate objects. userState comes back
        /// untouched as e.UserState; give each overlapping call a distinct object to match replies
        /// to requests.
        /// </summary>
        public void DeactivateRecordAsync(string strRecordType, string RecordID, string strReason, object userState) {
            if ((this.onBeginDeactivateRecordDelegate == null)) {
                this.onBeginDeactivateRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginDeactivateRecord);
            }
            if ((this.onEndDeactivateRecordDelegate == null)) {
                this.onEndDeactivateRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndDeactivateRecord);
            }
            if ((this.onDeactivateRecordCompletedDelegate == null)) {
                this.onDeactivateRecordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeactivateRecordCompleted);
            }
            // The order of this array is what OnBeginDeactivateRecord reads: [strRecordType,
            // RecordID, strReason] at indices 0, 1 and 2.
            base.InvokeAsync(this.onBeginDeactivateRecordDelegate, new object[] {
                        strRecordType,
                        RecordID,
                        strReason}, this.onEndDeactivateRecordDelegate, this.onDeactivateRecordCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks the calling thread until the service replies, and any service fault is thrown
        /// directly to the caller. Unlike DeactivateRecord, it sends only the record type and id,
        /// with no reason.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult ActivateRecord(string strRecordType, string RecordID) {
            return base.Channel.ActivateRecord(strRecordType, RecordID);
        }
        
        /// <summary>
        /// Starts the request and returns immediately. The callback runs on a channel thread, not
        /// on the caller's context, and it, or some other code, must pass the returned IAsyncResult
        /// to EndActivateRecord.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginActivateRecord(string strRecordType, string RecordID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginActivateRecord(strRecordType, RecordID, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks if the operation has not finished yet, and rethrows any fault the call produced.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndActivateRecord(System.IAsyncResult result) {
            return base.Channel.EndActivateRecord(result);
        }
        
        /// <summary>
        /// Unpacks two slots: index 0 is the record type and index 1 the record id, matching the
        /// array in ActivateRecordAsync.
        /// </summary>
        private System.IAsyncResult OnBeginActivateRecord(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strRecordType = ((string)(inValues[0]));
            string RecordID = ((string)(inValues[1]));
            return this.BeginActivateRecord(strRecordType, RecordID, callback, asyncState);
        }
        
        /// <summary>
        /// The one-element array returned here is what e.Results holds when ActivateRecordCompleted
        /// fires.
        /// </summary>
        private object[] OnEndActivateRecord(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndActivateRecord(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the context captured when ActivateRecordAsync was called. An exception from
        /// EndActivateRecord reaches handlers as e.Error instead of being thrown.
        /// </summary>
        private void OnActivateRecordCompleted(object state) {
            if ((this.ActivateRecordCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ActivateRecordCompleted(this, new ActivateRecordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void ActivateRecordAsync(string strRecordType, string RecordID) {
            this.ActivateRecordAsync(strRecordType, RecordID, null);
        }
        
        /// <summary>
        /// Creates the begin, end and completion delegates lazily, then lets ClientBase.InvokeAsync
        /// drive the whole begin, end and post cycle.
        /// </summary>
        public void ActivateRecordAsync(string strRecordType, string RecordID, object userState) {
            if ((this.onBeginActivateRecordDelegate == null)) {
                this.onBeginActivateRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginActivateRecord);
            }
            if ((this.onEndActivateRecordDelegate == null)) {
                this.onEndActivateRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndActivateRecord);
            }
            if ((this.onActivateRecordCompletedDelegate == null)) {
                this.onActivateRecordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnActivateRecordCompleted);
            }
            // Two-element array [strRecordType, RecordID]; its order must match the indices in
            // OnBeginActivateRecord.
            base.InvokeAsync(this.onBeginActivateRecordDelegate, new object[] {
                        strRecordType,
                        RecordID}, this.onEndActivateRecordDelegate, this.onActivateRecordCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends the template URL string as given and returns the service's string reply; this
        /// client neither checks nor changes the URL.
        /// </summary>
        public string SendCorporateEmailFromTemplate(string strTemplateURL) {
            return base.Channel.SendCorporateEmailFromTemplate(strTemplateURL);
        }
        
        /// <summary>
        /// Starts the email request without blocking; the result must be collected with
        /// EndSendCorporateEmailFromTemplate.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendCorporateEmailFromTemplate(string strTemplateURL, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendCorporateEmailFromTemplate(strTemplateURL, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string reply from the service, or throws the fault the call produced.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndSendCorporateEmailFromTemplate(System.IAsyncResult result) {
            return base.Channel.EndSendCorporateEmailFromTemplate(result);
        }
        
        /// <summary>
        /// The array holds a single slot: index 0 is the template URL.
        /// </summary>
        private System.IAsyncResult OnBeginSendCorporateEmailFromTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strTemplateURL = ((string)(inValues[0]));
            return this.BeginSendCorporateEmailFromTemplate(strTemplateURL, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string reply in a one-element array, so e.Results[0] holds that string.
        /// </summary>
        private object[] OnEndSendCorporateEmailFromTemplate(System.IAsyncResult result) {
            string retVal = this.EndSendCorporateEmailFromTemplate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the caller's captured context; if nothing is subscribed, the reply is
        /// discarded.
        /// </summary>
        private void OnSendCorporateEmailFromTemplateCompleted(object state) {
            if ((this.SendCorporateEmailFromTemplateCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendCorporateEmailFromTemplateCompleted(this, new SendCorporateEmailFromTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void SendCorporateEmailFromTemplateAsync(string strTemplateURL) {
            this.SendCorporateEmailFromTemplateAsync(strTemplateURL, null);
        }
        
        /// <summary>
        /// Fills the three cached delegate fields if they are still null, then starts the call
        /// through InvokeAsync with a one-element argument array.
        /// </summary>
        public void SendCorporateEmailFromTemplateAsync(string strTemplateURL, object userState) {
            if ((this.onBeginSendCorporateEmailFromTemplateDelegate == null)) {
                this.onBeginSendCorporateEmailFromTemplateDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginSendCorporateEmailFromTemplate);
            }
            if ((this.onEndSendCorporateEmailFromTemplateDelegate == null)) {
                this.onEndSendCorporateEmailFromTemplateDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndSendCorporateEmailFromTemplate);
            }
            if ((this.onSendCorporateEmailFromTemplateCompletedDelegate == null)) {
                this.onSendCorporateEmailFromTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendCorporateEmailFromTemplateCompleted);
            }
            // InvokeAsync receives the argument array, the begin and end delegates, the completion
            // callback and userState in that order.
            base.InvokeAsync(this.onBeginSendCorporateEmailFromTemplateDelegate, new object[] {
                        strTemplateURL}, this.onEndSendCorporateEmailFromTemplateDelegate, this.onSendCorporateEmailFromTemplateCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocks until the report returns. StartDate and EndDate are sent as DateTime values, and
        /// their Kind (Utc, Local or Unspecified) affects how the serializer writes them.
        /// </summary>
        public GoogleAnalyticsReport GetAnalyticsReport(System.DateTime StartDate, System.DateTime EndDate, string strReportType) {
            return base.Channel.GetAnalyticsReport(StartDate, EndDate, strReportType);
        }
        
        /// <summary>
        /// Starts the report request and returns an IAsyncResult that must later be passed to
        /// EndGetAnalyticsReport.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAnalyticsReport(System.DateTime StartDate, System.DateTime EndDate, string strReportType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAnalyticsReport(StartDate, EndDate, strReportType, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the deserialized GoogleAnalyticsReport, or throws if the call failed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.GoogleAnalyticsReport EndGetAnalyticsReport(System.IAsyncResult result) {
            return base.Channel.EndGetAnalyticsReport(result);
        }
        
        /// <summary>
        /// Indices 0 and 1 are unboxed as DateTime and index 2 is cast to string.
        /// GetAnalyticsReportAsync boxes real DateTime values, so the unboxing succeeds; a value of
        /// any other type in those slots would throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginGetAnalyticsReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.DateTime StartDate = ((System.DateTime)(inValues[0]));
            System.DateTime EndDate = ((System.DateTime)(inValues[1]));
            string strReportType = ((string)(inValues[2]));
            return this.BeginGetAnalyticsReport(StartDate, EndDate, strReportType, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the report in a one-element array, which becomes e.Results.
        /// </summary>
        private object[] OnEndGetAnalyticsReport(System.IAsyncResult result) {
            TelmeTo.ServiceReference.GoogleAnalyticsReport retVal = this.EndGetAnalyticsReport(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context with the report, the error, the cancel flag and the
        /// caller's userState.
        /// </summary>
        private void OnGetAnalyticsReportCompleted(object state) {
            if ((this.GetAnalyticsReportCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAnalyticsReportCompleted(this, new GetAnalyticsReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void GetAnalyticsReportAsync(System.DateTime StartDate, System.DateTime EndDate, string strReportType) {
            this.GetAnalyticsReportAsync(StartDate, EndDate, strReportType, null);
        }
        
        /// <summary>
        /// Boxes both DateTime arguments into the object array; OnBeginGetAnalyticsReport unboxes
        /// them by position.
        /// </summary>
        public void GetAnalyticsReportAsync(System.DateTime StartDate, System.DateTime EndDate, string strReportType, object userState) {
            if ((this.onBeginGetAnalyticsReportDelegate == null)) {
                this.onBeginGetAnalyticsReportDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetAnalyticsReport);
            }
            if ((this.onEndGetAnalyticsReportDelegate == null)) {
                this.onEndGetAnalyticsReportDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetAnalyticsReport);
            }
            if ((this.onGetAnalyticsReportCompletedDelegate == null)) {
                this.onGetAnalyticsReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAnalyticsReportCompleted);
            }
            // The array order [StartDate, EndDate, strReportType] must match indices 0 to 2 in
            // OnBeginGetAnalyticsReport. Both dates have the same type, so swapping them compiles
            // without warning.
            base.InvokeAsync(this.onBeginGetAnalyticsReportDelegate, new object[] {
                        StartDate,
                        EndDate,
                        strReportType}, this.onEndGetAnalyticsReportDelegate, this.onGetAnalyticsReportCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends the URL string to the service's TweetURL operation and blocks until a
        /// TelmeToDBResult comes back.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult TweetURL(string strURL) {
            return base.Channel.TweetURL(strURL);
        }
        
        /// <summary>
        /// Non-blocking start of TweetURL; EndTweetURL must receive the IAsyncResult returned here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginTweetURL(string strURL, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginTweetURL(strURL, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToDBResult, or throws the fault raised by the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndTweetURL(System.IAsyncResult result) {
            return base.Channel.EndTweetURL(result);
        }
        
        /// <summary>
        /// The single slot, index 0, is the URL.
        /// </summary>
        private System.IAsyncResult OnBeginTweetURL(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strURL = ((string)(inValues[0]));
            return this.BeginTweetURL(strURL, callback, asyncState);
        }
        
        /// <summary>
        /// The result becomes e.Results[0] in OnTweetURLCompleted.
        /// </summary>
        private object[] OnEndTweetURL(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndTweetURL(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the caller's context; without a subscriber the outcome is lost.
        /// </summary>
        private void OnTweetURLCompleted(object state) {
            if ((this.TweetURLCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.TweetURLCompleted(this, new TweetURLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void TweetURLAsync(string strURL) {
            this.TweetURLAsync(strURL, null);
        }
        
        /// <summary>
        /// Same lazy delegate setup as the other XAsync methods, followed by a single InvokeAsync
        /// call.
        /// </summary>
        public void TweetURLAsync(string strURL, object userState) {
            if ((this.onBeginTweetURLDelegate == null)) {
                this.onBeginTweetURLDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginTweetURL);
            }
            if ((this.onEndTweetURLDelegate == null)) {
                this.onEndTweetURLDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndTweetURL);
            }
            if ((this.onTweetURLCompletedDelegate == null)) {
                this.onTweetURLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnTweetURLCompleted);
            }
            base.InvokeAsync(this.onBeginTweetURLDelegate, new object[] {
                        strURL}, this.onEndTweetURLDelegate, this.onTweetURLCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service returns the TelmeToUser array for the given device id.
        /// </summary>
        public TelmeToUser[] GetUsersForRokuDevice(string deviceId) {
            return base.Channel.GetUsersForRokuDevice(deviceId);
        }
        
        /// <summary>
        /// Starts the device lookup; the returned IAsyncResult must be passed to
        /// EndGetUsersForRokuDevice.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUsersForRokuDevice(string deviceId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUsersForRokuDevice(deviceId, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the deserialized user array, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToUser[] EndGetUsersForRokuDevice(System.IAsyncResult result) {
            return base.Channel.EndGetUsersForRokuDevice(result);
        }
        
        /// <summary>
        /// Index 0 holds the device id.
        /// </summary>
        private System.IAsyncResult OnBeginGetUsersForRokuDevice(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string deviceId = ((string)(inValues[0]));
            return this.BeginGetUsersForRokuDevice(deviceId, callback, asyncState);
        }
        
        /// <summary>
        /// The whole array becomes the single element of the result array, not a flattened list.
        /// For example, with three users, e.Results.Length is 1 and e.Results[0] is a TelmeToUser[]
        /// of length 3.
        /// </summary>
        private object[] OnEndGetUsersForRokuDevice(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToUser[] retVal = this.EndGetUsersForRokuDevice(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context with the nested result described above.
        /// </summary>
        private void OnGetUsersForRokuDeviceCompleted(object state) {
            if ((this.GetUsersForRokuDeviceCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUsersForRokuDeviceCompleted(this, new GetUsersForRokuDeviceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void GetUsersForRokuDeviceAsync(string deviceId) {
            this.GetUsersForRokuDeviceAsync(deviceId, null);
        }
        
        /// <summary>
        /// Creates the delegates on first use, then starts the lookup with the device id as the
        /// only argument.
        /// </summary>
        public void GetUsersForRokuDeviceAsync(string deviceId, object userState) {
            if ((this.onBeginGetUsersForRokuDeviceDelegate == null)) {
                this.onBeginGetUsersForRokuDeviceDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetUsersForRokuDevice);
            }
            if ((this.onEndGetUsersForRokuDeviceDelegate == null)) {
                this.onEndGetUsersForRokuDeviceDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetUsersForRokuDevice);
            }
            if ((this.onGetUsersForRokuDeviceCompletedDelegate == null)) {
                this.onGetUsersForRokuDeviceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUsersForRokuDeviceCompleted);
            }
            base.InvokeAsync(this.onBeginGetUsersForRokuDeviceDelegate, new object[] {
                        deviceId}, this.onEndGetUsersForRokuDeviceDelegate, this.onGetUsersForRokuDeviceCompletedDelegate, userState);
        }

        /// <summary>
        /// Parameter order is device id first, then user id. Both are strings, so a caller that
        /// swaps them still compiles.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult AssociateRokuDeviceWithUser(string deviceId, string userId) {
            return base.Channel.AssociateRokuDeviceWithUser(deviceId, userId);
        }
        
        /// <summary>
        /// Starts the association request without blocking.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAssociateRokuDeviceWithUser(string deviceId, string userId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAssociateRokuDeviceWithUser(deviceId, userId, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToDBResult for the association, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndAssociateRokuDeviceWithUser(System.IAsyncResult result) {
            return base.Channel.EndAssociateRokuDeviceWithUser(result);
        }
        
        /// <summary>
        /// Index 0 is the device id and index 1 the user id, the same order that
        /// AssociateRokuDeviceWithUserAsync packs them.
        /// </summary>
        private System.IAsyncResult OnBeginAssociateRokuDeviceWithUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string deviceId = ((string)(inValues[0]));
            string userId = ((string)(inValues[1]));
            return this.BeginAssociateRokuDeviceWithUser(deviceId, userId, callback, asyncState);
        }
        
        /// <summary>
        /// The single TelmeToDBResult becomes e.Results[0].
        /// </summary>
        private object[] OnEndAssociateRokuDeviceWithUser(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndAssociateRokuDeviceWithUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the caller's context; e.Error is set instead when the end call threw.
        /// </summary>
        private void OnAssociateRokuDeviceWithUserCompleted(object state) {
            if ((this.AssociateRokuDeviceWithUserCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.AssociateRokuDeviceWithUserCompleted(this, new AssociateRokuDeviceWithUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void AssociateRokuDeviceWithUserAsync(string deviceId, string userId) {
            this.AssociateRokuDeviceWithUserAsync(deviceId, userId, null);
        }
        
        /// <summary>
        /// Sets up the delegates lazily, then hands [deviceId, userId] to InvokeAsync.
        /// </summary>
        public void AssociateRokuDeviceWithUserAsync(string deviceId, string userId, object userState) {
            if ((this.onBeginAssociateRokuDeviceWithUserDelegate == null)) {
                this.onBeginAssociateRokuDeviceWithUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginAssociateRokuDeviceWithUser);
            }
            if ((this.onEndAssociateRokuDeviceWithUserDelegate == null)) {
                this.onEndAssociateRokuDeviceWithUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndAssociateRokuDeviceWithUser);
            }
            if ((this.onAssociateRokuDeviceWithUserCompletedDelegate == null)) {
                this.onAssociateRokuDeviceWithUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAssociateRokuDeviceWithUserCompleted);
            }
            base.InvokeAsync(this.onBeginAssociateRokuDeviceWithUserDelegate, new object[] {
                        deviceId,
                        userId}, this.onEndAssociateRokuDeviceWithUserDelegate, this.onAssociateRokuDeviceWithUserCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends email, device id and password in that order and blocks until a TelmeToUser comes
        /// back. All three are strings, so argument order is not checked by the compiler.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToUser RokuLogon(string email, string deviceId, string password) {
            return base.Channel.RokuLogon(email, deviceId, password);
        }
        
        /// <summary>
        /// Starts the logon request; EndRokuLogon must be called with the returned IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRokuLogon(string email, string deviceId, string password, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRokuLogon(email, deviceId, password, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToUser from the service, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToUser EndRokuLogon(System.IAsyncResult result) {
            return base.Channel.EndRokuLogon(result);
        }
        
        /// <summary>
        /// Reads three string slots by position: 0 is the email, 1 the device id and 2 the
        /// password, matching the array in RokuLogonAsync.
        /// </summary>
        private System.IAsyncResult OnBeginRokuLogon(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string email = ((string)(inValues[0]));
            string deviceId = ((string)(inValues[1]));
            string password = ((string)(inValues[2]));
            return this.BeginRokuLogon(email, deviceId, password, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToUser result becomes e.Results[0].
        /// </summary>
        private object[] OnEndRokuLogon(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToUser retVal = this.EndRokuLogon(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context; a failed logon that surfaces as a fault arrives as
        /// e.Error.
        /// </summary>
        private void OnRokuLogonCompleted(object state) {
            if ((this.RokuLogonCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RokuLogonCompleted(this, new RokuLogonCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void RokuLogonAsync(string email, string deviceId, string password) {
            this.RokuLogonAsync(email, deviceId, password, null);
        }
        
        /// <summary>
        /// Builds the delegates on first use, then starts the logon through InvokeAsync.
        /// </summary>
        public void RokuLogonAsync(string email, string deviceId, string password, object userState) {
            if ((this.onBeginRokuLogonDelegate == null)) {
                this.onBeginRokuLogonDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginRokuLogon);
            }
            if ((this.onEndRokuLogonDelegate == null)) {
                this.onEndRokuLogonDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndRokuLogon);
            }
            if ((this.onRokuLogonCompletedDelegate == null)) {
                this.onRokuLogonCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRokuLogonCompleted);
            }
            // The array holds the email, device id and password in that order; OnBeginRokuLogon
            // depends on these positions.
            base.InvokeAsync(this.onBeginRokuLogonDelegate, new object[] {
                        email,
                        deviceId,
                        password}, this.onEndRokuLogonDelegate, this.onRokuLogonCompletedDelegate, userState);
        }

        /// <summary>
        /// Passes seven values through to the channel and blocks until a TelmeToManifest returns.
        /// nLimit is a plain int, so its range is whatever the service accepts.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToManifest GetPackagesForRokuUser(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            return base.Channel.GetPackagesForRokuUser(strUserID, strDeviceId, StartDate, EndDate, strKeywords, strFilter, nLimit);
        }
        
        /// <summary>
        /// Non-blocking start that takes the same seven arguments plus the callback and state.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetPackagesForRokuUser(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPackagesForRokuUser(strUserID, strDeviceId, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the manifest, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToManifest EndGetPackagesForRokuUser(System.IAsyncResult result) {
            return base.Channel.EndGetPackagesForRokuUser(result);
        }
        
        /// <summary>
        /// Unpacks seven slots in a fixed order: 0 user id, 1 device id, 2 start date, 3 end date,
        /// 4 keywords, 5 filter, 6 limit. For example, GetPackagesForRokuUserAsync("u1", "d1", s,
        /// e, "news", null, 25) gives inValues[6] as a boxed int 25, which unboxes to nLimit = 25.
        /// A null string slot casts to null without error.
        /// </summary>
        private System.IAsyncResult OnBeginGetPackagesForRokuUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strUserID = ((string)(inValues[0]));
            string strDeviceId = ((string)(inValues[1]));
            System.DateTime StartDate = ((System.DateTime)(inValues[2]));
            System.DateTime EndDate = ((System.DateTime)(inValues[3]));
            string strKeywords = ((string)(inValues[4]));
            string strFilter = ((string)(inValues[5]));
            int nLimit = ((int)(inValues[6]));
            return this.BeginGetPackagesForRokuUser(strUserID, strDeviceId, StartDate, EndDate, strKeywords, strFilter, nLimit, callback, asyncState);
        }
        
        /// <summary>
        /// The manifest becomes e.Results[0].
        /// </summary>
        private object[] OnEndGetPackagesForRokuUser(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToManifest retVal = this.EndGetPackagesForRokuUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the caller's context with the manifest, or with the error.
        /// </summary>
        private void OnGetPackagesForRokuUserCompleted(object state) {
            if ((this.GetPackagesForRokuUserCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetPackagesForRokuUserCompleted(this, new GetPackagesForRokuUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void GetPackagesForRokuUserAsync(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit) {
            this.GetPackagesForRokuUserAsync(strUserID, strDeviceId, StartDate, EndDate, strKeywords, strFilter, nLimit, null);
        }
        
        /// <summary>
        /// Lazily creates the three delegates, then packs all seven arguments for InvokeAsync.
        /// </summary>
        public void GetPackagesForRokuUserAsync(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, object userState) {
            if ((this.onBeginGetPackagesForRokuUserDelegate == null)) {
                this.onBeginGetPackagesForRokuUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackagesForRokuUser);
            }
            if ((this.onEndGetPackagesForRokuUserDelegate == null)) {
                this.onEndGetPackagesForRokuUserDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetPackagesForRokuUser);
            }
            if ((this.onGetPackagesForRokuUserCompletedDelegate == null)) {
                this.onGetPackagesForRokuUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackagesForRokuUserCompleted);
            }
            // Slot order here must match indices 0 to 6 in OnBeginGetPackagesForRokuUser. The two
            // DateTime slots and the strings can each be swapped with one another without a
            // compile error.
            base.InvokeAsync(this.onBeginGetPackagesForRokuUserDelegate, new object[] {
                        strUserID,
                        strDeviceId,
                        StartDate,
                        EndDate,
                        strKeywords,
                        strFilter,
                        nLimit}, this.onEndGetPackagesForRokuUserDelegate, this.onGetPackagesForRokuUserCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends the ip string as given and blocks until a TelmeToLocation returns.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToLocation GetLocation(string ip) {
            return base.Channel.GetLocation(ip);
        }
        
        /// <summary>
        /// Starts the location lookup without blocking.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLocation(string ip, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLocation(ip, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToLocation, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToLocation EndGetLocation(System.IAsyncResult result) {
            return base.Channel.EndGetLocation(result);
        }
        
        /// <summary>
        /// Index 0 holds the ip string.
        /// </summary>
        private System.IAsyncResult OnBeginGetLocation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ip = ((string)(inValues[0]));
            return this.BeginGetLocation(ip, callback, asyncState);
        }
        
        /// <summary>
        /// The location becomes e.Results[0].
        /// </summary>
        private object[] OnEndGetLocation(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToLocation retVal = this.EndGetLocation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured context; without a subscriber the result is dropped.
        /// </summary>
        private void OnGetLocationCompleted(object state) {
            if ((this.GetLocationCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetLocationCompleted(this, new GetLocationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void GetLocationAsync(string ip) {
            this.GetLocationAsync(ip, null);
        }
        
        /// <summary>
        /// Sets up the cached delegates, then starts the lookup with a one-element array.
        /// </summary>
        public void GetLocationAsync(string ip, object userState) {
            if ((this.onBeginGetLocationDelegate == null)) {
                this.onBeginGetLocationDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetLocation);
            }
            if ((this.onEndGetLocationDelegate == null)) {
                this.onEndGetLocationDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetLocation);
            }
            if ((this.onGetLocationCompletedDelegate == null)) {
                this.onGetLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLocationCompleted);
            }
            base.InvokeAsync(this.onBeginGetLocationDelegate, new object[] {
                        ip}, this.onEndGetLocationDelegate, this.onGetLocationCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends a TelmeToLocation and blocks until the service returns a TelmeToLocation.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToLocation UpdateLocation(TelmeTo.ServiceReference.TelmeToLocation location) {
            return base.Channel.UpdateLocation(location);
        }
        
        /// <summary>
        /// Starts the update without blocking; EndUpdateLocation collects the reply.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateLocation(TelmeTo.ServiceReference.TelmeToLocation location, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateLocation(location, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the TelmeToLocation the service sent back, or throws the fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToLocation EndUpdateLocation(System.IAsyncResult result) {
            return base.Channel.EndUpdateLocation(result);
        }
        
        /// <summary>
        /// Index 0 is cast to TelmeToLocation; a null slot casts to null, and any other type throws
        /// InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateLocation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToLocation location = ((TelmeTo.ServiceReference.TelmeToLocation)(inValues[0]));
            return this.BeginUpdateLocation(location, callback, asyncState);
        }
        
        /// <summary>
        /// The returned location becomes e.Results[0].
        /// </summary>
        private object[] OnEndUpdateLocation(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToLocation retVal = this.EndUpdateLocation(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the caller's context with the returned location, or with the error.
        /// </summary>
        private void OnUpdateLocationCompleted(object state) {
            if ((this.UpdateLocationCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateLocationCompleted(this, new UpdateLocationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState.
        /// </summary>
        public void UpdateLocationAsync(TelmeTo.ServiceReference.TelmeToLocation location) {
            this.UpdateLocationAsync(location, null);
        }
        
        /// <summary>
        /// Builds the delegates once, then hands the location to InvokeAsync as the only array
        /// element.
        /// </summary>
        public void UpdateLocationAsync(TelmeTo.ServiceReference.TelmeToLocation location, object userState) {
            if ((this.onBeginUpdateLocationDelegate == null)) {
                this.onBeginUpdateLocationDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateLocation);
            }
            if ((this.onEndUpdateLocationDelegate == null)) {
                this.onEndUpdateLocationDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndUpdateLocation);
            }
            if ((this.onUpdateLocationCompletedDelegate == null)) {
                this.onUpdateLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateLocationCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateLocationDelegate, new object[] {
                        location}, this.onEndUpdateLocationDelegate, this.onUpdateLocationCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocking call that forwards email, notificationType and smtpResponse in that order and
        /// returns the service's TelmeToDBResult. All three are strings, so argument order is not
        /// checked by the compiler.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateUserEmailStatus(string email, string notificationType, string smtpResponse) {
            return base.Channel.UpdateUserEmailStatus(email, notificationType, smtpResponse);
        }
    }
}
