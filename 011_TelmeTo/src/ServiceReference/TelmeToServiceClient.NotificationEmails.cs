namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        
        /// <summary>
        /// Only the overload taking userState takes part here. A null userState leaves overlapping
        /// lookups indistinguishable in their completion handler.
        /// </summary>
        public void LookupNotificationEmailAsync(string strPackageID, string strViewer, object userState) {
            // The three delegates are created on first use and kept on this instance. Later calls
            // reuse them instead of allocating new ones each time.
            if ((this.onBeginLookupNotificationEmailDelegate == null)) {
                this.onBeginLookupNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginLookupNotificationEmail);
            }
            if ((this.onEndLookupNotificationEmailDelegate == null)) {
                this.onEndLookupNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndLookupNotificationEmail);
            }
            if ((this.onLookupNotificationEmailCompletedDelegate == null)) {
                this.onLookupNotificationEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLookupNotificationEmailCompleted);
            }
            // Package ID then viewer is the positional order in which the begin delegate receives
            // these arguments. Changing the order here without changing how they are read swaps
            // them silently, since both are strings.
            base.InvokeAsync(this.onBeginLookupNotificationEmailDelegate, new object[] {
                        strPackageID,
                        strViewer}, this.onEndLookupNotificationEmailDelegate, this.onLookupNotificationEmailCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocks the calling thread until the service replies. Faults and communication errors
        /// surface here as exceptions rather than through an event.
        /// </summary>
        public TelmeToEmailMessage RecordNotificationEmailAction(string strNEID, string strAction) {
            return base.Channel.RecordNotificationEmailAction(strNEID, strAction);
        }

        /// <summary>
        /// Advanced hides this from default IntelliSense lists. Callers normally use
        /// RecordNotificationEmailActionAsync, which drives this Begin/End pair itself.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRecordNotificationEmailAction(string strNEID, string strAction, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRecordNotificationEmailAction(strNEID, strAction, callback, asyncState);
        }
        
        /// <summary>
        /// Must be given the IAsyncResult returned by the matching Begin call. The service's return
        /// value, or any fault, is produced here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToEmailMessage EndRecordNotificationEmailAction(System.IAsyncResult result) {
            return base.Channel.EndRecordNotificationEmailAction(result);
        }
        
        private System.IAsyncResult OnBeginRecordNotificationEmailAction(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indices must match the array built in RecordNotificationEmailActionAsync: 0 is the
            // NEID and 1 is the action. Both are strings, so a swapped order would not fail a
            // cast.
            string strNEID = ((string)(inValues[0]));
            string strAction = ((string)(inValues[1]));
            return this.BeginRecordNotificationEmailAction(strNEID, strAction, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single return value in a one-element array, because InvokeAsync carries
        /// results as object[]. The completed event args are built from this array as e.Results.
        /// </summary>
        private object[] OnEndRecordNotificationEmailAction(System.IAsyncResult result) {
            TelmeToEmailMessage retVal = this.EndRecordNotificationEmailAction(result);
            return new object[] { retVal };
        }
        
        private void OnRecordNotificationEmailActionCompleted(object state) {
            // With no subscriber the outcome is dropped, including any Error captured from the End
            // call. A failed call therefore goes unnoticed unless a handler is attached before the
            // Async method is called.
            if ((this.RecordNotificationEmailActionCompleted != null)) {
                // ClientBase posts this callback with an InvokeAsyncCompletedEventArgs as its
                // state. It is posted through the synchronization context captured when
                // InvokeAsync ran, so a call started on a UI thread completes back on that thread.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                // e.Results is the array built by OnEndRecordNotificationEmailAction. Error and
                // Cancelled are forwarded unchanged, so handlers must check them before reading
                // the result.
                this.RecordNotificationEmailActionCompleted(this, new RecordNotificationEmailActionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so concurrent calls started through this overload cannot be
        /// told apart in the completed handler.
        /// </summary>
        public void RecordNotificationEmailActionAsync(string strNEID, string strAction) {
            this.RecordNotificationEmailActionAsync(strNEID, strAction, null);
        }
        
        public void RecordNotificationEmailActionAsync(string strNEID, string strAction, object userState) {
            // Delegates are cached on first use. The same three are reused for every later call on
            // this client.
            if ((this.onBeginRecordNotificationEmailActionDelegate == null)) {
                this.onBeginRecordNotificationEmailActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRecordNotificationEmailAction);
            }
            if ((this.onEndRecordNotificationEmailActionDelegate == null)) {
                this.onEndRecordNotificationEmailActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRecordNotificationEmailAction);
            }
            if ((this.onRecordNotificationEmailActionCompletedDelegate == null)) {
                this.onRecordNotificationEmailActionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRecordNotificationEmailActionCompleted);
            }
            // The argument order here defines the indices OnBeginRecordNotificationEmailAction
            // reads. Keep both in step.
            base.InvokeAsync(this.onBeginRecordNotificationEmailActionDelegate, new object[] {
                        strNEID,
                        strAction}, this.onEndRecordNotificationEmailActionDelegate, this.onRecordNotificationEmailActionCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Synchronous call that blocks until the service returns the updated message or throws.
        /// </summary>
        public TelmeToEmailMessage RecordViewerAction(string strPackageID, string strViewer, string strAction) {
            return base.Channel.RecordViewerAction(strPackageID, strViewer, strAction);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRecordViewerAction(string strPackageID, string strViewer, string strAction, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRecordViewerAction(strPackageID, strViewer, strAction, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToEmailMessage EndRecordViewerAction(System.IAsyncResult result) {
            return base.Channel.EndRecordViewerAction(result);
        }
        
        private System.IAsyncResult OnBeginRecordViewerAction(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indices must match the array built in RecordViewerActionAsync: package ID, viewer,
            // then action. All three are strings, so swapping viewer and action would pass the
            // casts and record against the wrong values.
            string strPackageID = ((string)(inValues[0]));
            string strViewer = ((string)(inValues[1]));
            string strAction = ((string)(inValues[2]));
            return this.BeginRecordViewerAction(strPackageID, strViewer, strAction, callback, asyncState);
        }
        
        private object[] OnEndRecordViewerAction(System.IAsyncResult result) {
            // Single result wrapped for InvokeAsync. RecordViewerActionCompletedEventArgs receives
            // it as e.Results.
            TelmeToEmailMessage retVal = this.EndRecordViewerAction(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRecordViewerActionCompleted(object state) {
            if ((this.RecordViewerActionCompleted != null)) {
                // Posted by ClientBase on the caller's captured context. Without a subscriber, the
                // result and any error are discarded.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RecordViewerActionCompleted(this, new RecordViewerActionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// A null userState leaves overlapping calls indistinguishable in
        /// RecordViewerActionCompleted.
        /// </summary>
        public void RecordViewerActionAsync(string strPackageID, string strViewer, string strAction) {
            this.RecordViewerActionAsync(strPackageID, strViewer, strAction, null);
        }
        
        public void RecordViewerActionAsync(string strPackageID, string strViewer, string strAction, object userState) {
            if ((this.onBeginRecordViewerActionDelegate == null)) {
                this.onBeginRecordViewerActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginRecordViewerAction);
            }
            if ((this.onEndRecordViewerActionDelegate == null)) {
                this.onEndRecordViewerActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndRecordViewerAction);
            }
            if ((this.onRecordViewerActionCompletedDelegate == null)) {
                this.onRecordViewerActionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRecordViewerActionCompleted);
            }
            // Positional: package ID, viewer, action. This must match the indices read in
            // OnBeginRecordViewerAction.
            base.InvokeAsync(this.onBeginRecordViewerActionDelegate, new object[] {
                        strPackageID,
                        strViewer,
                        strAction}, this.onEndRecordViewerActionDelegate, this.onRecordViewerActionCompletedDelegate, userState);
        }
        
        public TelmeToDBResult UpdateNotificationEmail(TelmeToEmailMessage email) {
            return base.Channel.UpdateNotificationEmail(email);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateNotificationEmail(TelmeToEmailMessage email, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateNotificationEmail(email, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUpdateNotificationEmail(System.IAsyncResult result) {
            return base.Channel.EndUpdateNotificationEmail(result);
        }
        
        private System.IAsyncResult OnBeginUpdateNotificationEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // A wrong type in slot 0 throws InvalidCastException here. A null email passes the
            // cast and is sent to the service as null.
            TelmeToEmailMessage email = ((TelmeToEmailMessage)(inValues[0]));
            return this.BeginUpdateNotificationEmail(email, callback, asyncState);
        }
        
        private object[] OnEndUpdateNotificationEmail(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUpdateNotificationEmail(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Error and Cancelled from the async call are forwarded into
        /// UpdateNotificationEmailCompletedEventArgs, not thrown.
        /// </summary>
        private void OnUpdateNotificationEmailCompleted(object state) {
            if ((this.UpdateNotificationEmailCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateNotificationEmailCompleted(this, new UpdateNotificationEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateNotificationEmailAsync(TelmeToEmailMessage email) {
            this.UpdateNotificationEmailAsync(email, null);
        }
        
        public void UpdateNotificationEmailAsync(TelmeToEmailMessage email, object userState) {
            if ((this.onBeginUpdateNotificationEmailDelegate == null)) {
                this.onBeginUpdateNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateNotificationEmail);
            }
            if ((this.onEndUpdateNotificationEmailDelegate == null)) {
                this.onEndUpdateNotificationEmailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdateNotificationEmail);
            }
            if ((this.onUpdateNotificationEmailCompletedDelegate == null)) {
                this.onUpdateNotificationEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateNotificationEmailCompleted);
            }
            // The one-element array must hold the email at index 0, where
            // OnBeginUpdateNotificationEmail reads it.
            base.InvokeAsync(this.onBeginUpdateNotificationEmailDelegate, new object[] {
                        email}, this.onEndUpdateNotificationEmailDelegate, this.onUpdateNotificationEmailCompletedDelegate, userState);
        }
        
        public TelmeToDBResult UpdateNotificationEmailAction(TelmeToEmailMessage email, string strAction) {
            return base.Channel.UpdateNotificationEmailAction(email, strAction);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateNotificationEmailAction(TelmeToEmailMessage email, string strAction, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateNotificationEmailAction(email, strAction, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUpdateNotificationEmailAction(System.IAsyncResult result) {
            return base.Channel.EndUpdateNotificationEmailAction(result);
        }
        
        private System.IAsyncResult OnBeginUpdateNotificationEmailAction(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Slot 0 must hold a TelmeToEmailMessage and slot 1 the action string, matching
            // UpdateNotificationEmailActionAsync.
            TelmeToEmailMessage email = ((TelmeToEmailMessage)(inValues[0]));
            string strAction = ((string)(inValues[1]));
            return this.BeginUpdateNotificationEmailAction(email, strAction, callback, asyncState);
        }
        
        private object[] OnEndUpdateNotificationEmailAction(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUpdateNotificationEmailAction(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateNotificationEmailActionCompleted(object state) {
            if ((this.UpdateNotificationEmailActionCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateNotificationEmailActionCompleted(this, new UpdateNotificationEmailActionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateNotificationEmailActionAsync(TelmeToEmailMessage email, string strAction) {
            this.UpdateNotificationEmailActionAsync(email, strAction, null);
        }
        
        public void UpdateNotificationEmailActionAsync(TelmeToEmailMessage email, string strAction, object userState) {
            if ((this.onBeginUpdateNotificationEmailActionDelegate == null)) {
                this.onBeginUpdateNotificationEmailActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateNotificationEmailAction);
            }
            if ((this.onEndUpdateNotificationEmailActionDelegate == null)) {
                this.onEndUpdateNotificationEmailActionDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdateNotificationEmailAction);
            }
            if ((this.onUpdateNotificationEmailActionCompletedDelegate == null)) {
                this.onUpdateNotificationEmailActionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateNotificationEmailActionCompleted);
            }
            // Order email then action is relied on by OnBeginUpdateNotificationEmailAction.
            // Changing one side alone breaks the cast at index 0.
            base.InvokeAsync(this.onBeginUpdateNotificationEmailActionDelegate, new object[] {
                        email,
                        strAction}, this.onEndUpdateNotificationEmailActionDelegate, this.onUpdateNotificationEmailActionCompletedDelegate, userState);
        }
        
        public TelmeToDBResult UpdateNotificationEmailActionWithStats(TelmeToEmailMessage email, string strAction, string strStats) {
            return base.Channel.UpdateNotificationEmailActionWithStats(email, strAction, strStats);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateNotificationEmailActionWithStats(TelmeToEmailMessage email, string strAction, string strStats, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateNotificationEmailActionWithStats(email, strAction, strStats, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUpdateNotificationEmailActionWithStats(System.IAsyncResult result) {
            return base.Channel.EndUpdateNotificationEmailActionWithStats(result);
        }
        
        private System.IAsyncResult OnBeginUpdateNotificationEmailActionWithStats(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indices follow UpdateNotificationEmailActionWithStatsAsync: email, action, stats.
            // Action and stats are both strings, so swapping them passes the casts unnoticed.
            TelmeToEmailMessage email = ((TelmeToEmailMessage)(inValues[0]));
            string strAction = ((string)(inValues[1]));
            string strStats = ((string)(inValues[2]));
            return this.BeginUpdateNotificationEmailActionWithStats(email, strAction, strStats, callback, asyncState);
        }
        
        private object[] OnEndUpdateNotificationEmailActionWithStats(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUpdateNotificationEmailActionWithStats(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs only when the call has finished. A missing subscriber means the outcome, including
        /// failures, is lost.
        /// </summary>
        private void OnUpdateNotificationEmailActionWithStatsCompleted(object state) {
            if ((this.UpdateNotificationEmailActionWithStatsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateNotificationEmailActionWithStatsCompleted(this, new UpdateNotificationEmailActionWithStatsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateNotificationEmailActionWithStatsAsync(TelmeToEmailMessage email, string strAction, string strStats) {
            this.UpdateNotificationEmailActionWithStatsAsync(email, strAction, strStats, null);
        }
        
        public void UpdateNotificationEmailActionWithStatsAsync(TelmeToEmailMessage email, string strAction, string strStats, object userState) {
            if ((this.onBeginUpdateNotificationEmailActionWithStatsDelegate == null)) {
                this.onBeginUpdateNotificationEmailActionWithStatsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateNotificationEmailActionWithStats);
            }
            if ((this.onEndUpdateNotificationEmailActionWithStatsDelegate == null)) {
                this.onEndUpdateNotificationEmailActionWithStatsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdateNotificationEmailActionWithStats);
            }
            if ((this.onUpdateNotificationEmailActionWithStatsCompletedDelegate == null)) {
                this.onUpdateNotificationEmailActionWithStatsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateNotificationEmailActionWithStatsCompleted);
            }
            // Email, action and stats are read back by position in
            // OnBeginUpdateNotificationEmailActionWithStats.
            base.InvokeAsync(this.onBeginUpdateNotificationEmailActionWithStatsDelegate, new object[] {
                        email,
                        strAction,
                        strStats}, this.onEndUpdateNotificationEmailActionWithStatsDelegate, this.onUpdateNotificationEmailActionWithStatsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service replies. All three flags are sent on every call, so each one is
        /// overwritten rather than left unchanged.
        /// </summary>
        public TelmeToDBResult UpdatePackageFlags(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag) {
            return base.Channel.UpdatePackageFlags(strPackageID, strViewerID, ViewedFlag, ArchivedFlag, FollowupFlag);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdatePackageFlags(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdatePackageFlags(strPackageID, strViewerID, ViewedFlag, ArchivedFlag, FollowupFlag, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUpdatePackageFlags(System.IAsyncResult result) {
            return base.Channel.EndUpdatePackageFlags(result);
        }
        
        private System.IAsyncResult OnBeginUpdatePackageFlags(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strViewerID = ((string)(inValues[1]));
            // Each flag was boxed when the argument array was built, so this cast unboxes it and
            // throws InvalidCastException unless the slot holds a bool. Slots 2, 3 and 4 must stay
            // Viewed, Archived and Followup in that order, because swapping two flags still casts
            // cleanly and silently sets the wrong one.
            bool ViewedFlag = ((bool)(inValues[2]));
            bool ArchivedFlag = ((bool)(inValues[3]));
            bool FollowupFlag = ((bool)(inValues[4]));
            return this.BeginUpdatePackageFlags(strPackageID, strViewerID, ViewedFlag, ArchivedFlag, FollowupFlag, callback, asyncState);
        }
        
        /// <summary>
        /// TelmeToDBResult is wrapped in a one-element array, which reaches
        /// UpdatePackageFlagsCompletedEventArgs as e.Results.
        /// </summary>
        private object[] OnEndUpdatePackageFlags(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUpdatePackageFlags(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdatePackageFlagsCompleted(object state) {
            if ((this.UpdatePackageFlagsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdatePackageFlagsCompleted(this, new UpdatePackageFlagsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// A null userState is passed, so results of overlapping flag updates cannot be matched to
        /// their calls.
        /// </summary>
        public void UpdatePackageFlagsAsync(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag) {
            this.UpdatePackageFlagsAsync(strPackageID, strViewerID, ViewedFlag, ArchivedFlag, FollowupFlag, null);
        }
        
        public void UpdatePackageFlagsAsync(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag, object userState) {
            if ((this.onBeginUpdatePackageFlagsDelegate == null)) {
                this.onBeginUpdatePackageFlagsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdatePackageFlags);
            }
            if ((this.onEndUpdatePackageFlagsDelegate == null)) {
                this.onEndUpdatePackageFlagsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdatePackageFlags);
            }
            if ((this.onUpdatePackageFlagsCompletedDelegate == null)) {
                this.onUpdatePackageFlagsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdatePackageFlagsCompleted);
            }
            // The array is positional. OnBeginUpdatePackageFlags reads index 0 as the package ID,
            // 1 as the viewer ID, and 2 to 4 as the three flags. Any reordering here must be
            // mirrored there, or values land in the wrong service parameters without any error.
            base.InvokeAsync(this.onBeginUpdatePackageFlagsDelegate, new object[] {
                        strPackageID,
                        strViewerID,
                        ViewedFlag,
                        ArchivedFlag,
                        FollowupFlag}, this.onEndUpdatePackageFlagsDelegate, this.onUpdatePackageFlagsCompletedDelegate, userState);
        }
        
        public TelmeToDBResult GetDownloadURL(string strYouTubeURL) {
            return base.Channel.GetDownloadURL(strYouTubeURL);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetDownloadURL(string strYouTubeURL, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDownloadURL(strYouTubeURL, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndGetDownloadURL(System.IAsyncResult result) {
            return base.Channel.EndGetDownloadURL(result);
        }
        
        private System.IAsyncResult OnBeginGetDownloadURL(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Slot 0 is the only argument. It must be the string set by GetDownloadURLAsync.
            string strYouTubeURL = ((string)(inValues[0]));
            return this.BeginGetDownloadURL(strYouTubeURL, callback, asyncState);
        }
        
        private object[] OnEndGetDownloadURL(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndGetDownloadURL(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDownloadURLCompleted(object state) {
            if ((this.GetDownloadURLCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDownloadURLCompleted(this, new GetDownloadURLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDownloadURLAsync(string strYouTubeURL) {
            this.GetDownloadURLAsync(strYouTubeURL, null);
        }
        
        public void GetDownloadURLAsync(string strYouTubeURL, object userState) {
            if ((this.onBeginGetDownloadURLDelegate == null)) {
                this.onBeginGetDownloadURLDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetDownloadURL);
            }
            if ((this.onEndGetDownloadURLDelegate == null)) {
                this.onEndGetDownloadURLDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetDownloadURL);
            }
            if ((this.onGetDownloadURLCompletedDelegate == null)) {
                this.onGetDownloadURLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDownloadURLCompleted);
            }
            // The URL is the sole entry and is read back at index 0.
            base.InvokeAsync(this.onBeginGetDownloadURLDelegate, new object[] {
                        strYouTubeURL}, this.onEndGetDownloadURLDelegate, this.onGetDownloadURLCompletedDelegate, userState);
        }
        
        public TelmeToYouTube GetYouTubeData(string strYouTubeURL, string strPackageID) {
            return base.Channel.GetYouTubeData(strYouTubeURL, strPackageID);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetYouTubeData(string strYouTubeURL, string strPackageID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetYouTubeData(strYouTubeURL, strPackageID, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToYouTube EndGetYouTubeData(System.IAsyncResult result) {
            return base.Channel.EndGetYouTubeData(result);
        }
        
        private System.IAsyncResult OnBeginGetYouTubeData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indices follow GetYouTubeDataAsync: the URL at 0, the package ID at 1. Both are
            // strings, so a swap goes undetected.
            string strYouTubeURL = ((string)(inValues[0]));
            string strPackageID = ((string)(inValues[1]));
            return this.BeginGetYouTubeData(strYouTubeURL, strPackageID, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToYouTube result travels to GetYouTubeDataCompletedEventArgs as the first
        /// element of e.Results.
        /// </summary>
        private object[] OnEndGetYouTubeData(System.IAsyncResult result) {
            TelmeToYouTube retVal = this.EndGetYouTubeData(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetYouTubeDataCompleted(object state) {
            if ((this.GetYouTubeDataCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetYouTubeDataCompleted(this, new GetYouTubeDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetYouTubeDataAsync(string strYouTubeURL, string strPackageID) {
            this.GetYouTubeDataAsync(strYouTubeURL, strPackageID, null);
        }
        
        public void GetYouTubeDataAsync(string strYouTubeURL, string strPackageID, object userState) {
            if ((this.onBeginGetYouTubeDataDelegate == null)) {
                this.onBeginGetYouTubeDataDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetYouTubeData);
            }
            if ((this.onEndGetYouTubeDataDelegate == null)) {
                this.onEndGetYouTubeDataDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetYouTubeData);
            }
            if ((this.onGetYouTubeDataCompletedDelegate == null)) {
                this.onGetYouTubeDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetYouTubeDataCompleted);
            }
            // URL then package ID, as OnBeginGetYouTubeData reads them.
            base.InvokeAsync(this.onBeginGetYouTubeDataDelegate, new object[] {
                        strYouTubeURL,
                        strPackageID}, this.onEndGetYouTubeDataDelegate, this.onGetYouTubeDataCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service returns. Five string arguments are passed straight through in
        /// declared order.
        /// </summary>
        public TelmeToDBResult CreateMailChimpCampaign(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL) {
            return base.Channel.CreateMailChimpCampaign(strListID, strSubject, strFromEmailAddress, strFromName, strURL);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateMailChimpCampaign(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateMailChimpCampaign(strListID, strSubject, strFromEmailAddress, strFromName, strURL, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndCreateMailChimpCampaign(System.IAsyncResult result) {
            return base.Channel.EndCreateMailChimpCampaign(result);
        }
        
        private System.IAsyncResult OnBeginCreateMailChimpCampaign(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indices must match the array built in CreateMailChimpCampaignAsync: list ID,
            // subject, from address, from name, then URL. All five are strings, so a mismatch
            // never fails a cast; it sends, for example, the subject as the list ID.
            string strListID = ((string)(inValues[0]));
            string strSubject = ((string)(inValues[1]));
            string strFromEmailAddress = ((string)(inValues[2]));
            string strFromName = ((string)(inValues[3]));
            string strURL = ((string)(inValues[4]));
            return this.BeginCreateMailChimpCampaign(strListID, strSubject, strFromEmailAddress, strFromName, strURL, callback, asyncState);
        }
        
        private object[] OnEndCreateMailChimpCampaign(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndCreateMailChimpCampaign(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Posted on the context captured when the call started. With no subscriber, errors from
        /// the call are dropped.
        /// </summary>
        private void OnCreateMailChimpCampaignCompleted(object state) {
            if ((this.CreateMailChimpCampaignCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateMailChimpCampaignCompleted(this, new CreateMailChimpCampaignCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateMailChimpCampaignAsync(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL) {
            this.CreateMailChimpCampaignAsync(strListID, strSubject, strFromEmailAddress, strFromName, strURL, null);
        }
        
        public void CreateMailChimpCampaignAsync(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL, object userState) {
            if ((this.onBeginCreateMailChimpCampaignDelegate == null)) {
                this.onBeginCreateMailChimpCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginCreateMailChimpCampaign);
            }
            if ((this.onEndCreateMailChimpCampaignDelegate == null)) {
                this.onEndCreateMailChimpCampaignDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndCreateMailChimpCampaign);
            }
            if ((this.onCreateMailChimpCampaignCompletedDelegate == null)) {
                this.onCreateMailChimpCampaignCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateMailChimpCampaignCompleted);
            }
            // The order list ID, subject, from address, from name, URL must match the indices in
            // OnBeginCreateMailChimpCampaign.
            base.InvokeAsync(this.onBeginCreateMailChimpCampaignDelegate, new object[] {
                        strListID,
                        strSubject,
                        strFromEmailAddress,
                        strFromName,
                        strURL}, this.onEndCreateMailChimpCampaignDelegate, this.onCreateMailChimpCampaignCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks until the service returns its TelmeToDBResult or throws.
        /// </summary>
        public TelmeToDBResult SubscribeToMitaren(string strEmailAddress) {
            return base.Channel.SubscribeToMitaren(strEmailAddress);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSubscribeToMitaren(string strEmailAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSubscribeToMitaren(strEmailAddress, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndSubscribeToMitaren(System.IAsyncResult result) {
            return base.Channel.EndSubscribeToMitaren(result);
        }
        
        private System.IAsyncResult OnBeginSubscribeToMitaren(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Slot 0 must hold the email address string passed to SubscribeToMitarenAsync.
            string strEmailAddress = ((string)(inValues[0]));
            return this.BeginSubscribeToMitaren(strEmailAddress, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the result for InvokeAsync. SubscribeToMitarenCompletedEventArgs receives it as
        /// e.Results.
        /// </summary>
        private object[] OnEndSubscribeToMitaren(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndSubscribeToMitaren(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSubscribeToMitarenCompleted(object state) {
            if ((this.SubscribeToMitarenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SubscribeToMitarenCompleted(this, new SubscribeToMitarenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so parallel subscriptions cannot be told apart when completed.
        /// </summary>
        public void SubscribeToMitarenAsync(string strEmailAddress) {
            this.SubscribeToMitarenAsync(strEmailAddress, null);
        }
        
    }
}
