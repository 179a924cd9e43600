namespace TelmeTo.ServiceReference
{
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService
    {

        /// <summary>
        /// Begin adapter that InvokeAsync calls with the packed argument array. The indexes must
        /// match the order built in UpdatePackageWithBaseObjectAsync: package, base object, send
        /// flag.
        /// </summary>
        private System.IAsyncResult OnBeginUpdatePackageWithBaseObject(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            TelmeToPackage package = ((TelmeToPackage)(inValues[0]));
            TelmeTo.ServiceReference.TelmeToDBObject baseobject = ((TelmeTo.ServiceReference.TelmeToDBObject)(inValues[1]));
            // Unboxing only succeeds for a boxed bool. Moving another value into slot 2 throws
            // InvalidCastException at Begin time rather than at the service.
            bool bSend = ((bool)(inValues[2]));
            return this.BeginUpdatePackageWithBaseObject(package, baseobject, bSend, callback, asyncState);
        }
        
        /// <summary>
        /// End adapter. It wraps the single return value in a one-element array, which InvokeAsync
        /// passes on as the Results of the completion state.
        /// </summary>
        private object[] OnEndUpdatePackageWithBaseObject(System.IAsyncResult result)
        {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndUpdatePackageWithBaseObject(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs through the SendOrPostCallback that InvokeAsync posts, so it runs on the
        /// synchronization context that was current when the Async method was called.
        /// </summary>
        private void OnUpdatePackageWithBaseObjectCompleted(object state)
        {
            // With no subscriber the outcome is dropped, including any error from the End call.
            // Nothing is thrown to the caller of the Async method.
            if ((this.UpdatePackageWithBaseObjectCompleted != null))
            {
                // The state is always the completion record built by InvokeAsync. When End threw,
                // Error is set and Results carries no return value.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdatePackageWithBaseObjectCompleted(this, new UpdatePackageWithBaseObjectCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the call without a caller token, so handlers receive a null UserState.
        /// </summary>
        public void UpdatePackageWithBaseObjectAsync(TelmeToPackage package, TelmeTo.ServiceReference.TelmeToDBObject baseobject, bool bSend)
        {
            this.UpdatePackageWithBaseObjectAsync(package, baseobject, bSend, null);
        }
        
        public void UpdatePackageWithBaseObjectAsync(TelmeToPackage package, TelmeTo.ServiceReference.TelmeToDBObject baseobject, bool bSend, object userState)
        {
            // The three delegates are created once per client instance and reused by every later
            // call of this operation. Only the first call allocates them.
            if ((this.onBeginUpdatePackageWithBaseObjectDelegate == null))
            {
                this.onBeginUpdatePackageWithBaseObjectDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdatePackageWithBaseObject);
            }
            if ((this.onEndUpdatePackageWithBaseObjectDelegate == null))
            {
                this.onEndUpdatePackageWithBaseObjectDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdatePackageWithBaseObject);
            }
            if ((this.onUpdatePackageWithBaseObjectCompletedDelegate == null))
            {
                this.onUpdatePackageWithBaseObjectCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdatePackageWithBaseObjectCompleted);
            }
            // The array order here is the contract read back by index in
            // OnBeginUpdatePackageWithBaseObject. Change both together.
            this.InvokeAsync(this.onBeginUpdatePackageWithBaseObjectDelegate, new object[] {
                        package,
                        baseobject,
                        bSend}, this.onEndUpdatePackageWithBaseObjectDelegate, this.onUpdatePackageWithBaseObjectCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocking call over the client channel. It returns whatever array the service sends back,
        /// and any fault surfaces here as an exception.
        /// </summary>
        public TelmeToPackage.DraveliaLocalSendItem[] GetDraveliaSendPayload(string strPackageID)
        {
            return this.Channel.GetDraveliaSendPayload(strPackageID);
        }
        
        /// <summary>
        /// Asynchronous begin/end pair for callers that use the IAsyncResult pattern directly. The
        /// attribute only hides the pair from default editor listings, and
        /// OnBeginGetDraveliaSendPayload builds on it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetDraveliaSendPayload(string strPackageID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginGetDraveliaSendPayload(strPackageID, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult returned by BeginGetDraveliaSendPayload on this same
        /// client. The service result, or its fault, comes back from here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPackage.DraveliaLocalSendItem[] EndGetDraveliaSendPayload(System.IAsyncResult result)
        {
            return this.Channel.EndGetDraveliaSendPayload(result);
        }
        
        /// <summary>
        /// Slot 0 is the package id packed by GetDraveliaSendPayloadAsync.
        /// </summary>
        private System.IAsyncResult OnBeginGetDraveliaSendPayload(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            return this.BeginGetDraveliaSendPayload(strPackageID, callback, asyncState);
        }
        
        /// <summary>
        /// The array element is the array returned by the service, passed through unchanged to the
        /// completed event args.
        /// </summary>
        private object[] OnEndGetDraveliaSendPayload(System.IAsyncResult result)
        {
            TelmeToPackage.DraveliaLocalSendItem[] retVal = this.EndGetDraveliaSendPayload(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The event fires on the posting context only when a handler is attached. Otherwise the
        /// payload and any error are discarded.
        /// </summary>
        private void OnGetDraveliaSendPayloadCompleted(object state)
        {
            if ((this.GetDraveliaSendPayloadCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDraveliaSendPayloadCompleted(this, new GetDraveliaSendPayloadCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDraveliaSendPayloadAsync(string strPackageID)
        {
            this.GetDraveliaSendPayloadAsync(strPackageID, null);
        }
        
        /// <summary>
        /// userState is handed back unchanged in the completed event. It lets one handler tell
        /// overlapping calls of this operation apart.
        /// </summary>
        public void GetDraveliaSendPayloadAsync(string strPackageID, object userState)
        {
            if ((this.onBeginGetDraveliaSendPayloadDelegate == null))
            {
                this.onBeginGetDraveliaSendPayloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetDraveliaSendPayload);
            }
            if ((this.onEndGetDraveliaSendPayloadDelegate == null))
            {
                this.onEndGetDraveliaSendPayloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetDraveliaSendPayload);
            }
            if ((this.onGetDraveliaSendPayloadCompletedDelegate == null))
            {
                this.onGetDraveliaSendPayloadCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDraveliaSendPayloadCompleted);
            }
            this.InvokeAsync(this.onBeginGetDraveliaSendPayloadDelegate, new object[] {
                        strPackageID}, this.onEndGetDraveliaSendPayloadDelegate, this.onGetDraveliaSendPayloadCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends the package id, the failed recipient ids and a summary text to the service in one
        /// call. The array is passed through as given, including null or empty.
        /// </summary>
        public TelmeToDBResult ReportDraveliaLocalSend(string strPackageID, string[] failedRecipientIDs, string strClientSummary)
        {
            return this.Channel.ReportDraveliaLocalSend(strPackageID, failedRecipientIDs, strClientSummary);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginReportDraveliaLocalSend(string strPackageID, string[] failedRecipientIDs, string strClientSummary, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginReportDraveliaLocalSend(strPackageID, failedRecipientIDs, strClientSummary, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndReportDraveliaLocalSend(System.IAsyncResult result)
        {
            return this.Channel.EndReportDraveliaLocalSend(result);
        }
        
        /// <summary>
        /// Slot order is package id, failed recipient ids, summary. It must stay in step with
        /// ReportDraveliaLocalSendAsync.
        /// </summary>
        private System.IAsyncResult OnBeginReportDraveliaLocalSend(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            // A null array casts to null without error, so a null list reaches the service as
            // null.
            string[] failedRecipientIDs = ((string[])(inValues[1]));
            string strClientSummary = ((string)(inValues[2]));
            return this.BeginReportDraveliaLocalSend(strPackageID, failedRecipientIDs, strClientSummary, callback, asyncState);
        }
        
        private object[] OnEndReportDraveliaLocalSend(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndReportDraveliaLocalSend(result);
            return new object[] {
                    retVal};
        }
        
        private void OnReportDraveliaLocalSendCompleted(object state)
        {
            if ((this.ReportDraveliaLocalSendCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ReportDraveliaLocalSendCompleted(this, new ReportDraveliaLocalSendCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Shorthand for the overload below with no caller token.
        /// </summary>
        public void ReportDraveliaLocalSendAsync(string strPackageID, string[] failedRecipientIDs, string strClientSummary)
        {
            this.ReportDraveliaLocalSendAsync(strPackageID, failedRecipientIDs, strClientSummary, null);
        }
        
        /// <summary>
        /// Follows the same lazy-delegate and InvokeAsync sequence as the other Async methods. The
        /// completion callback is the only place the result is observed.
        /// </summary>
        public void ReportDraveliaLocalSendAsync(string strPackageID, string[] failedRecipientIDs, string strClientSummary, object userState)
        {
            if ((this.onBeginReportDraveliaLocalSendDelegate == null))
            {
                this.onBeginReportDraveliaLocalSendDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginReportDraveliaLocalSend);
            }
            if ((this.onEndReportDraveliaLocalSendDelegate == null))
            {
                this.onEndReportDraveliaLocalSendDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndReportDraveliaLocalSend);
            }
            if ((this.onReportDraveliaLocalSendCompletedDelegate == null))
            {
                this.onReportDraveliaLocalSendCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnReportDraveliaLocalSendCompleted);
            }
            this.InvokeAsync(this.onBeginReportDraveliaLocalSendDelegate, new object[] {
                        strPackageID,
                        failedRecipientIDs,
                        strClientSummary}, this.onEndReportDraveliaLocalSendDelegate, this.onReportDraveliaLocalSendCompletedDelegate, userState);
        }

        /// <summary>
        /// Returns the service's string result for this package, user and installation. Callers
        /// interpret its content, not this client.
        /// </summary>
        public string InitiatePackageDownload(string strPackageID, string strUserID, string strInstallationID)
        {
            return this.Channel.InitiatePackageDownload(strPackageID, strUserID, strInstallationID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginInitiatePackageDownload(string strPackageID, string strUserID, string strInstallationID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginInitiatePackageDownload(strPackageID, strUserID, strInstallationID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndInitiatePackageDownload(System.IAsyncResult result)
        {
            return this.Channel.EndInitiatePackageDownload(result);
        }
        
        /// <summary>
        /// Both ids after the package id are plain strings. Swapping slots 1 and 2 here or in
        /// InitiatePackageDownloadAsync would compile and run, but send the user id as the
        /// installation id.
        /// </summary>
        private System.IAsyncResult OnBeginInitiatePackageDownload(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            string strUserID = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            return this.BeginInitiatePackageDownload(strPackageID, strUserID, strInstallationID, callback, asyncState);
        }
        
        private object[] OnEndInitiatePackageDownload(System.IAsyncResult result)
        {
            string retVal = this.EndInitiatePackageDownload(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the result only to attached handlers, on the context captured when
        /// InitiatePackageDownloadAsync ran.
        /// </summary>
        private void OnInitiatePackageDownloadCompleted(object state)
        {
            if ((this.InitiatePackageDownloadCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.InitiatePackageDownloadCompleted(this, new InitiatePackageDownloadCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void InitiatePackageDownloadAsync(string strPackageID, string strUserID, string strInstallationID)
        {
            this.InitiatePackageDownloadAsync(strPackageID, strUserID, strInstallationID, null);
        }
        
        public void InitiatePackageDownloadAsync(string strPackageID, string strUserID, string strInstallationID, object userState)
        {
            if ((this.onBeginInitiatePackageDownloadDelegate == null))
            {
                this.onBeginInitiatePackageDownloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginInitiatePackageDownload);
            }
            if ((this.onEndInitiatePackageDownloadDelegate == null))
            {
                this.onEndInitiatePackageDownloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndInitiatePackageDownload);
            }
            if ((this.onInitiatePackageDownloadCompletedDelegate == null))
            {
                this.onInitiatePackageDownloadCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnInitiatePackageDownloadCompleted);
            }
            this.InvokeAsync(this.onBeginInitiatePackageDownloadDelegate, new object[] {
                        strPackageID,
                        strUserID,
                        strInstallationID}, this.onEndInitiatePackageDownloadDelegate, this.onInitiatePackageDownloadCompletedDelegate, userState);
        }

        /// <summary>
        /// Takes the same three identifiers, in the same order, as InitiatePackageDownload.
        /// </summary>
        public string ResetPackageDownload(string strPackageID, string strUserID, string strInstallationID)
        {
            return this.Channel.ResetPackageDownload(strPackageID, strUserID, strInstallationID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginResetPackageDownload(string strPackageID, string strUserID, string strInstallationID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginResetPackageDownload(strPackageID, strUserID, strInstallationID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndResetPackageDownload(System.IAsyncResult result)
        {
            return this.Channel.EndResetPackageDownload(result);
        }
        
        /// <summary>
        /// Slot order is package id, user id, installation id, matching the array in
        /// ResetPackageDownloadAsync. All three are strings, so a mismatch is not caught by the
        /// casts.
        /// </summary>
        private System.IAsyncResult OnBeginResetPackageDownload(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            string strUserID = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            return this.BeginResetPackageDownload(strPackageID, strUserID, strInstallationID, callback, asyncState);
        }
        
        private object[] OnEndResetPackageDownload(System.IAsyncResult result)
        {
            string retVal = this.EndResetPackageDownload(result);
            return new object[] {
                    retVal};
        }
        
        private void OnResetPackageDownloadCompleted(object state)
        {
            if ((this.ResetPackageDownloadCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ResetPackageDownloadCompleted(this, new ResetPackageDownloadCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ResetPackageDownloadAsync(string strPackageID, string strUserID, string strInstallationID)
        {
            this.ResetPackageDownloadAsync(strPackageID, strUserID, strInstallationID, null);
        }
        
        public void ResetPackageDownloadAsync(string strPackageID, string strUserID, string strInstallationID, object userState)
        {
            if ((this.onBeginResetPackageDownloadDelegate == null))
            {
                this.onBeginResetPackageDownloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginResetPackageDownload);
            }
            if ((this.onEndResetPackageDownloadDelegate == null))
            {
                this.onEndResetPackageDownloadDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndResetPackageDownload);
            }
            if ((this.onResetPackageDownloadCompletedDelegate == null))
            {
                this.onResetPackageDownloadCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnResetPackageDownloadCompleted);
            }
            this.InvokeAsync(this.onBeginResetPackageDownloadDelegate, new object[] {
                        strPackageID,
                        strUserID,
                        strInstallationID}, this.onEndResetPackageDownloadDelegate, this.onResetPackageDownloadCompletedDelegate, userState);
        }

        /// <summary>
        /// Returns the package object built by the service from the five strings. The parameter
        /// order is fixed by the service contract.
        /// </summary>
        public TelmeToPackage CreatePackage(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem)
        {
            return this.Channel.CreatePackage(strFrom, strTo, strSubject, strTag, strPlayListItem);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreatePackage(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginCreatePackage(strFrom, strTo, strSubject, strTag, strPlayListItem, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPackage EndCreatePackage(System.IAsyncResult result)
        {
            return this.Channel.EndCreatePackage(result);
        }
        
        /// <summary>
        /// Five string slots unpacked by position. A reordering in CreatePackageAsync would
        /// silently shift sender, recipient, subject, tag and playlist item.
        /// </summary>
        private System.IAsyncResult OnBeginCreatePackage(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strFrom = ((string)(inValues[0]));
            string strTo = ((string)(inValues[1]));
            string strSubject = ((string)(inValues[2]));
            string strTag = ((string)(inValues[3]));
            string strPlayListItem = ((string)(inValues[4]));
            return this.BeginCreatePackage(strFrom, strTo, strSubject, strTag, strPlayListItem, callback, asyncState);
        }
        
        private object[] OnEndCreatePackage(System.IAsyncResult result)
        {
            TelmeToPackage retVal = this.EndCreatePackage(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreatePackageCompleted(object state)
        {
            if ((this.CreatePackageCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreatePackageCompleted(this, new CreatePackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreatePackageAsync(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem)
        {
            this.CreatePackageAsync(strFrom, strTo, strSubject, strTag, strPlayListItem, null);
        }
        
        public void CreatePackageAsync(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem, object userState)
        {
            if ((this.onBeginCreatePackageDelegate == null))
            {
                this.onBeginCreatePackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginCreatePackage);
            }
            if ((this.onEndCreatePackageDelegate == null))
            {
                this.onEndCreatePackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndCreatePackage);
            }
            if ((this.onCreatePackageCompletedDelegate == null))
            {
                this.onCreatePackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreatePackageCompleted);
            }
            // Element order must match the reads in OnBeginCreatePackage.
            this.InvokeAsync(this.onBeginCreatePackageDelegate, new object[] {
                        strFrom,
                        strTo,
                        strSubject,
                        strTag,
                        strPlayListItem}, this.onEndCreatePackageDelegate, this.onCreatePackageCompletedDelegate, userState);
        }

        /// <summary>
        /// Only hands the package id to the service. This client does not wait for the conversion;
        /// IsPackageConversionComplete reports on it separately.
        /// </summary>
        public TelmeToDBResult SubmitPackageForConversion(string strPackageID)
        {
            return this.Channel.SubmitPackageForConversion(strPackageID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSubmitPackageForConversion(string strPackageID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginSubmitPackageForConversion(strPackageID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndSubmitPackageForConversion(System.IAsyncResult result)
        {
            return this.Channel.EndSubmitPackageForConversion(result);
        }
        
        private System.IAsyncResult OnBeginSubmitPackageForConversion(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            return this.BeginSubmitPackageForConversion(strPackageID, callback, asyncState);
        }
        
        private object[] OnEndSubmitPackageForConversion(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndSubmitPackageForConversion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSubmitPackageForConversionCompleted(object state)
        {
            if ((this.SubmitPackageForConversionCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SubmitPackageForConversionCompleted(this, new SubmitPackageForConversionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SubmitPackageForConversionAsync(string strPackageID)
        {
            this.SubmitPackageForConversionAsync(strPackageID, null);
        }
        
        /// <summary>
        /// Each call starts an independent operation. Several may be outstanding at once,
        /// distinguished only by userState.
        /// </summary>
        public void SubmitPackageForConversionAsync(string strPackageID, object userState)
        {
            if ((this.onBeginSubmitPackageForConversionDelegate == null))
            {
                this.onBeginSubmitPackageForConversionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSubmitPackageForConversion);
            }
            if ((this.onEndSubmitPackageForConversionDelegate == null))
            {
                this.onEndSubmitPackageForConversionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSubmitPackageForConversion);
            }
            if ((this.onSubmitPackageForConversionCompletedDelegate == null))
            {
                this.onSubmitPackageForConversionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubmitPackageForConversionCompleted);
            }
            this.InvokeAsync(this.onBeginSubmitPackageForConversionDelegate, new object[] {
                        strPackageID}, this.onEndSubmitPackageForConversionDelegate, this.onSubmitPackageForConversionCompletedDelegate, userState);
        }

        /// <summary>
        /// Queries the service once per call and returns its result object. Any repeated checking
        /// is left to the caller.
        /// </summary>
        public TelmeToDBResult IsPackageConversionComplete(string strPackageID)
        {
            return this.Channel.IsPackageConversionComplete(strPackageID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIsPackageConversionComplete(string strPackageID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginIsPackageConversionComplete(strPackageID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndIsPackageConversionComplete(System.IAsyncResult result)
        {
            return this.Channel.EndIsPackageConversionComplete(result);
        }
        
        private System.IAsyncResult OnBeginIsPackageConversionComplete(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            return this.BeginIsPackageConversionComplete(strPackageID, callback, asyncState);
        }
        
        private object[] OnEndIsPackageConversionComplete(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndIsPackageConversionComplete(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIsPackageConversionCompleteCompleted(object state)
        {
            if ((this.IsPackageConversionCompleteCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.IsPackageConversionCompleteCompleted(this, new IsPackageConversionCompleteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsPackageConversionCompleteAsync(string strPackageID)
        {
            this.IsPackageConversionCompleteAsync(strPackageID, null);
        }
        
        public void IsPackageConversionCompleteAsync(string strPackageID, object userState)
        {
            if ((this.onBeginIsPackageConversionCompleteDelegate == null))
            {
                this.onBeginIsPackageConversionCompleteDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginIsPackageConversionComplete);
            }
            if ((this.onEndIsPackageConversionCompleteDelegate == null))
            {
                this.onEndIsPackageConversionCompleteDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndIsPackageConversionComplete);
            }
            if ((this.onIsPackageConversionCompleteCompletedDelegate == null))
            {
                this.onIsPackageConversionCompleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsPackageConversionCompleteCompleted);
            }
            this.InvokeAsync(this.onBeginIsPackageConversionCompleteDelegate, new object[] {
                        strPackageID}, this.onEndIsPackageConversionCompleteDelegate, this.onIsPackageConversionCompleteCompletedDelegate, userState);
        }

        /// <summary>
        /// The key is forwarded as given. Nothing is checked or transformed on this side.
        /// </summary>
        public TelmeToDBResult TranscoderNotification(string strKey)
        {
            return this.Channel.TranscoderNotification(strKey);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginTranscoderNotification(string strKey, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginTranscoderNotification(strKey, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndTranscoderNotification(System.IAsyncResult result)
        {
            return this.Channel.EndTranscoderNotification(result);
        }
        
        private System.IAsyncResult OnBeginTranscoderNotification(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strKey = ((string)(inValues[0]));
            return this.BeginTranscoderNotification(strKey, callback, asyncState);
        }
        
        private object[] OnEndTranscoderNotification(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndTranscoderNotification(result);
            return new object[] {
                    retVal};
        }
        
        private void OnTranscoderNotificationCompleted(object state)
        {
            if ((this.TranscoderNotificationCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.TranscoderNotificationCompleted(this, new TranscoderNotificationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void TranscoderNotificationAsync(string strKey)
        {
            this.TranscoderNotificationAsync(strKey, null);
        }
        
        public void TranscoderNotificationAsync(string strKey, object userState)
        {
            if ((this.onBeginTranscoderNotificationDelegate == null))
            {
                this.onBeginTranscoderNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginTranscoderNotification);
            }
            if ((this.onEndTranscoderNotificationDelegate == null))
            {
                this.onEndTranscoderNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndTranscoderNotification);
            }
            if ((this.onTranscoderNotificationCompletedDelegate == null))
            {
                this.onTranscoderNotificationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnTranscoderNotificationCompleted);
            }
            this.InvokeAsync(this.onBeginTranscoderNotificationDelegate, new object[] {
                        strKey}, this.onEndTranscoderNotificationDelegate, this.onTranscoderNotificationCompletedDelegate, userState);
        }

        /// <summary>
        /// Five strings sent in contract order: job id, input URL, output URL, output id, state.
        /// </summary>
        public TelmeToDBResult ZencoderNotification(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState)
        {
            return this.Channel.ZencoderNotification(strJobID, strInputURL, strOutputURL, strOutputID, strState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginZencoderNotification(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginZencoderNotification(strJobID, strInputURL, strOutputURL, strOutputID, strState, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndZencoderNotification(System.IAsyncResult result)
        {
            return this.Channel.EndZencoderNotification(result);
        }
        
        /// <summary>
        /// Slot order mirrors the array in ZencoderNotificationAsync. Every slot is a string, so a
        /// misplaced value still passes the casts.
        /// </summary>
        private System.IAsyncResult OnBeginZencoderNotification(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strJobID = ((string)(inValues[0]));
            string strInputURL = ((string)(inValues[1]));
            string strOutputURL = ((string)(inValues[2]));
            string strOutputID = ((string)(inValues[3]));
            string strState = ((string)(inValues[4]));
            return this.BeginZencoderNotification(strJobID, strInputURL, strOutputURL, strOutputID, strState, callback, asyncState);
        }
        
        private object[] OnEndZencoderNotification(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndZencoderNotification(result);
            return new object[] {
                    retVal};
        }
        
        private void OnZencoderNotificationCompleted(object state)
        {
            if ((this.ZencoderNotificationCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ZencoderNotificationCompleted(this, new ZencoderNotificationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ZencoderNotificationAsync(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState)
        {
            this.ZencoderNotificationAsync(strJobID, strInputURL, strOutputURL, strOutputID, strState, null);
        }
        
        public void ZencoderNotificationAsync(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState, object userState)
        {
            if ((this.onBeginZencoderNotificationDelegate == null))
            {
                this.onBeginZencoderNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginZencoderNotification);
            }
            if ((this.onEndZencoderNotificationDelegate == null))
            {
                this.onEndZencoderNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndZencoderNotification);
            }
            if ((this.onZencoderNotificationCompletedDelegate == null))
            {
                this.onZencoderNotificationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnZencoderNotificationCompleted);
            }
            // The elements are read back by index in OnBeginZencoderNotification.
            this.InvokeAsync(this.onBeginZencoderNotificationDelegate, new object[] {
                        strJobID,
                        strInputURL,
                        strOutputURL,
                        strOutputID,
                        strState}, this.onEndZencoderNotificationDelegate, this.onZencoderNotificationCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends one request per call with the package and user ids. The client does no counting or
        /// deduplication of its own.
        /// </summary>
        public TelmeToDBResult IncrementPackageClientViews(string strPackageID, string strUserID)
        {
            return this.Channel.IncrementPackageClientViews(strPackageID, strUserID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIncrementPackageClientViews(string strPackageID, string strUserID, System.AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginIncrementPackageClientViews(strPackageID, strUserID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndIncrementPackageClientViews(System.IAsyncResult result)
        {
            return this.Channel.EndIncrementPackageClientViews(result);
        }
        
        private System.IAsyncResult OnBeginIncrementPackageClientViews(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string strPackageID = ((string)(inValues[0]));
            string strUserID = ((string)(inValues[1]));
            return this.BeginIncrementPackageClientViews(strPackageID, strUserID, callback, asyncState);
        }
        
        private object[] OnEndIncrementPackageClientViews(System.IAsyncResult result)
        {
            TelmeToDBResult retVal = this.EndIncrementPackageClientViews(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIncrementPackageClientViewsCompleted(object state)
        {
            if ((this.IncrementPackageClientViewsCompleted != null))
            {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.IncrementPackageClientViewsCompleted(this, new IncrementPackageClientViewsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null caller token, so completion handlers receive a null UserState.
        /// </summary>
        public void IncrementPackageClientViewsAsync(string strPackageID, string strUserID)
        {
            this.IncrementPackageClientViewsAsync(strPackageID, strUserID, null);
        }
    }
}
