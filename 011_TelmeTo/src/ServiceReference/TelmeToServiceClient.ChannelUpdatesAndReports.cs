/*
 * Wraps the service's channel, package, statistics-report and record-deactivation operations so
 * callers can use each one as a blocking call, a Begin/End pair or an event-based XxxAsync call.
 * The blocking and Begin/End members forward straight to base.Channel. Each XxxAsync method lazily
 * builds three cached delegates and hands them to ClientBase.InvokeAsync. InvokeAsync calls the
 * OnBeginXxx adapter with the packed argument array, then the OnEndXxx adapter to box the reply
 * into an object array, and finally posts OnXxxCompleted to raise the XxxCompleted event. The
 * argument order packed in XxxAsync must match the indexes OnBeginXxx reads back.
 */
namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        #region RenameChannel
        /// <summary>
        /// Runs as the SendOrPostCallback that ClientBase.InvokeAsync posts once the rename round
        /// trip ends, on the synchronization context captured when RenameChannelAsync was called.
        /// state is the InvokeAsyncCompletedEventArgs built by the base class, and its Results,
        /// Error, Cancelled and UserState are copied into the typed
        /// RenameChannelCompletedEventArgs.
        /// </summary>
        private void OnRenameChannelCompleted(object state) {
            // With no subscriber the outcome, including any Error, is dropped without being
            // observed.
            if ((this.RenameChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RenameChannelCompleted(this, new RenameChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Passes a null userState, so handlers cannot tell overlapping rename calls apart by
        /// UserState.
        /// </summary>
        public void RenameChannelAsync(string strOldName, string strNewName, string strOwnerID) {
            this.RenameChannelAsync(strOldName, strNewName, strOwnerID, null);
        }

        /// <summary>
        /// Starts the rename without blocking and returns at once; the outcome arrives only through
        /// the RenameChannelCompleted event.
        /// </summary>
        public void RenameChannelAsync(string strOldName, string strNewName, string strOwnerID, object userState) {
            // The three delegates are created on the first Async call of this client instance and
            // reused on later calls, so repeated calls allocate no new delegates.
            if ((this.onBeginRenameChannelDelegate == null)) {
                this.onBeginRenameChannelDelegate = new BeginOperationDelegate(this.OnBeginRenameChannel);
            }
            if ((this.onEndRenameChannelDelegate == null)) {
                this.onEndRenameChannelDelegate = new EndOperationDelegate(this.OnEndRenameChannel);
            }
            if ((this.onRenameChannelCompletedDelegate == null)) {
                this.onRenameChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRenameChannelCompleted);
            }
            // Arguments are packed by position: index 0 is the old name, 1 the new name and 2 the
            // owner ID. OnBeginRenameChannel reads them back by these indexes, so the order must
            // stay identical in both places.
            base.InvokeAsync(this.onBeginRenameChannelDelegate, new object[] {
                        strOldName,
                        strNewName,
                        strOwnerID}, this.onEndRenameChannelDelegate, this.onRenameChannelCompletedDelegate, userState);
        }
        #endregion

        #region GetChannel
        /// <summary>
        /// Blocks the calling thread until the service replies and returns its TelmeToChannel. Both
        /// DateTime bounds are sent as given, with no check here that OldestUpdate is earlier than
        /// LatestUpdate.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToChannel GetChannel(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate) {
            return base.Channel.GetChannel(strChannelName, OldestUpdate, LatestUpdate);
        }

        /// <summary>
        /// Starts the call and returns immediately; callback fires when the reply is ready, and
        /// asyncState comes back through the IAsyncResult. The Advanced attribute keeps this pair
        /// out of default IntelliSense listings.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChannel(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetChannel(strChannelName, OldestUpdate, LatestUpdate, callback, asyncState);
        }

        /// <summary>
        /// Completes a BeginGetChannel call and must receive the IAsyncResult that call returned. A
        /// fault or transport error from the round trip is thrown here rather than in Begin, and a
        /// call made before the operation finishes blocks until it does.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToChannel EndGetChannel(System.IAsyncResult result) {
            return base.Channel.EndGetChannel(result);
        }

        /// <summary>
        /// Matches the BeginOperationDelegate shape InvokeAsync uses and unpacks inValues in the
        /// order GetChannelAsync packed them (0 name, 1 oldest, 2 latest). The DateTime values were
        /// boxed into the object array, so these casts unbox them; reading a wrong index would
        /// throw InvalidCastException here.
        /// </summary>
        private System.IAsyncResult OnBeginGetChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strChannelName = ((string)(inValues[0]));
            System.DateTime OldestUpdate = ((System.DateTime)(inValues[1]));
            System.DateTime LatestUpdate = ((System.DateTime)(inValues[2]));
            return this.BeginGetChannel(strChannelName, OldestUpdate, LatestUpdate, callback, asyncState);
        }

        /// <summary>
        /// Matches the EndOperationDelegate shape. InvokeAsync expects the results as an object
        /// array, so the single return value is wrapped at index 0, where the completed-event
        /// arguments find it. An exception from EndGetChannel propagates out and InvokeAsync
        /// reports it as the event's Error.
        /// </summary>
        private object[] OnEndGetChannel(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToChannel retVal = this.EndGetChannel(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Posted back after the GetChannel round trip; converts the base-class completion state
        /// into GetChannelCompletedEventArgs and raises GetChannelCompleted on the context captured
        /// at call time.
        /// </summary>
        private void OnGetChannelCompleted(object state) {
            if ((this.GetChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetChannelCompleted(this, new GetChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with userState null, so the Completed event's UserState is null for calls made
        /// through this overload.
        /// </summary>
        public void GetChannelAsync(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate) {
            this.GetChannelAsync(strChannelName, OldestUpdate, LatestUpdate, null);
        }

        /// <summary>
        /// Event-based form of GetChannel that returns immediately and delivers the TelmeToChannel
        /// through GetChannelCompleted. userState is carried unchanged and comes back as the
        /// event's UserState, which lets a handler match replies to requests when several calls
        /// overlap.
        /// </summary>
        public void GetChannelAsync(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate, object userState) {
            // The null checks create one instance of each delegate per client; a field that is
            // null is simply built again.
            if ((this.onBeginGetChannelDelegate == null)) {
                this.onBeginGetChannelDelegate = new BeginOperationDelegate(this.OnBeginGetChannel);
            }
            if ((this.onEndGetChannelDelegate == null)) {
                this.onEndGetChannelDelegate = new EndOperationDelegate(this.OnEndGetChannel);
            }
            if ((this.onGetChannelCompletedDelegate == null)) {
                this.onGetChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChannelCompleted);
            }
            // Trace: GetChannelAsync("news", d1, d2, tag) packs {"news", d1, d2}. InvokeAsync
            // passes that array to OnBeginGetChannel, which starts BeginGetChannel; on completion
            // OnEndGetChannel returns {channel}, and OnGetChannelCompleted raises the event with
            // UserState tag.
            base.InvokeAsync(this.onBeginGetChannelDelegate, new object[] {
                        strChannelName,
                        OldestUpdate,
                        LatestUpdate}, this.onEndGetChannelDelegate, this.onGetChannelCompletedDelegate, userState);
        }
        #endregion

        #region UpdateUserChannel
        /// <summary>
        /// The service returns a TelmeToChannel. Callers should use the returned instance rather
        /// than assume the argument they passed was changed.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToChannel UpdateUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel) {
            // Both arguments are sent as given, with no null check here; the call blocks the
            // calling thread until the service replies or the binding's timeout expires.
            return base.Channel.UpdateUserChannel(Owner, channel);
        }

        /// <summary>
        /// Starts UpdateUserChannel asynchronously; the service's channel is read only from
        /// EndUpdateUserChannel, using the IAsyncResult returned here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateUserChannel(Owner, channel, callback, asyncState);
        }

        /// <summary>
        /// Blocks until the matching Begin call finishes, then yields the service's channel or
        /// throws the call's fault or transport exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToChannel EndUpdateUserChannel(System.IAsyncResult result) {
            return base.Channel.EndUpdateUserChannel(result);
        }

        /// <summary>
        /// Reads Owner from index 0 and channel from index 1, matching the array built in
        /// UpdateUserChannelAsync. The two types differ, so swapping the order there would fail
        /// here with InvalidCastException rather than send wrong data.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateUserChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToUser Owner = ((TelmeTo.ServiceReference.TelmeToUser)(inValues[0]));
            TelmeTo.ServiceReference.TelmeToChannel channel = ((TelmeTo.ServiceReference.TelmeToChannel)(inValues[1]));
            return this.BeginUpdateUserChannel(Owner, channel, callback, asyncState);
        }

        /// <summary>
        /// Wraps the returned channel as the single result element at index 0 so
        /// UpdateUserChannelCompletedEventArgs can hand it to the handler.
        /// </summary>
        private object[] OnEndUpdateUserChannel(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToChannel retVal = this.EndUpdateUserChannel(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Completion callback for UpdateUserChannelAsync. It raises UpdateUserChannelCompleted
        /// only when a handler is attached, passing the result array, the error, the cancel flag
        /// and the caller's userState.
        /// </summary>
        private void OnUpdateUserChannelCompleted(object state) {
            if ((this.UpdateUserChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateUserChannelCompleted(this, new UpdateUserChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void UpdateUserChannelAsync(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel) {
            this.UpdateUserChannelAsync(Owner, channel, null);
        }

        /// <summary>
        /// Non-blocking form of UpdateUserChannel. The reply is reported through
        /// UpdateUserChannelCompleted on the synchronization context current when this method is
        /// called, or on a thread-pool thread when there is none.
        /// </summary>
        public void UpdateUserChannelAsync(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel, object userState) {
            // Each delegate is built once and cached in its field for this client.
            if ((this.onBeginUpdateUserChannelDelegate == null)) {
                this.onBeginUpdateUserChannelDelegate = new BeginOperationDelegate(this.OnBeginUpdateUserChannel);
            }
            if ((this.onEndUpdateUserChannelDelegate == null)) {
                this.onEndUpdateUserChannelDelegate = new EndOperationDelegate(this.OnEndUpdateUserChannel);
            }
            if ((this.onUpdateUserChannelCompletedDelegate == null)) {
                this.onUpdateUserChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateUserChannelCompleted);
            }
            // Index 0 holds Owner and index 1 holds channel; OnBeginUpdateUserChannel depends on
            // this order.
            base.InvokeAsync(this.onBeginUpdateUserChannelDelegate, new object[] {
                        Owner,
                        channel}, this.onEndUpdateUserChannelDelegate, this.onUpdateUserChannelCompletedDelegate, userState);
        }
        #endregion

        #region GetSubscriptionUpdates
        /// <summary>
        /// Sends the whole array in one request and returns the service's array. A null or empty
        /// channelsToUpdate is passed through unchanged, and the length and order of the reply are
        /// set by the service, not by this method.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToChannel[] GetSubscriptionUpdates(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate) {
            return base.Channel.GetSubscriptionUpdates(channelsToUpdate);
        }

        /// <summary>
        /// Starts the batch request and returns at once; the reply array is obtained only from
        /// EndGetSubscriptionUpdates.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetSubscriptionUpdates(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSubscriptionUpdates(channelsToUpdate, callback, asyncState);
        }

        /// <summary>
        /// Finishes the call; exceptions from the round trip surface here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToChannel[] EndGetSubscriptionUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetSubscriptionUpdates(result);
        }

        /// <summary>
        /// inValues holds a single element, the array itself, at index 0. The channels are not
        /// spread across inValues, so the cast is to TelmeToChannel[].
        /// </summary>
        private System.IAsyncResult OnBeginGetSubscriptionUpdates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate = ((TelmeTo.ServiceReference.TelmeToChannel[])(inValues[0]));
            return this.BeginGetSubscriptionUpdates(channelsToUpdate, callback, asyncState);
        }

        /// <summary>
        /// The reply array becomes element 0 of a one-element object array, so the completed
        /// event's result is the whole array.
        /// </summary>
        private object[] OnEndGetSubscriptionUpdates(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToChannel[] retVal = this.EndGetSubscriptionUpdates(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises GetSubscriptionUpdatesCompleted with the typed arguments; nothing happens when
        /// there is no handler.
        /// </summary>
        private void OnGetSubscriptionUpdatesCompleted(object state) {
            if ((this.GetSubscriptionUpdatesCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetSubscriptionUpdatesCompleted(this, new GetSubscriptionUpdatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetSubscriptionUpdatesAsync(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate) {
            this.GetSubscriptionUpdatesAsync(channelsToUpdate, null);
        }

        /// <summary>
        /// Event-based form of GetSubscriptionUpdates that returns at once; the updated array
        /// arrives in GetSubscriptionUpdatesCompleted.
        /// </summary>
        public void GetSubscriptionUpdatesAsync(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate, object userState) {
            if ((this.onBeginGetSubscriptionUpdatesDelegate == null)) {
                this.onBeginGetSubscriptionUpdatesDelegate = new BeginOperationDelegate(this.OnBeginGetSubscriptionUpdates);
            }
            if ((this.onEndGetSubscriptionUpdatesDelegate == null)) {
                this.onEndGetSubscriptionUpdatesDelegate = new EndOperationDelegate(this.OnEndGetSubscriptionUpdates);
            }
            if ((this.onGetSubscriptionUpdatesCompletedDelegate == null)) {
                this.onGetSubscriptionUpdatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSubscriptionUpdatesCompleted);
            }
            // The wrapping is needed. Array covariance would let channelsToUpdate itself be passed
            // as inValues, but OnBeginGetSubscriptionUpdates would then find a single
            // TelmeToChannel at index 0, and the cast to an array would throw.
            base.InvokeAsync(this.onBeginGetSubscriptionUpdatesDelegate, new object[] {
                        channelsToUpdate}, this.onEndGetSubscriptionUpdatesDelegate, this.onGetSubscriptionUpdatesCompletedDelegate, userState);
        }
        #endregion

        #region RemovePackageFromChannel
        /// <summary>
        /// A TelmeToDBResult comes back as the result. A fault or transport failure is thrown as
        /// an exception rather than returned in that result.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult RemovePackageFromChannel(string strPackageID, string strChannelName) {
            // Package ID goes first and channel name second. Both are strings, so swapped
            // arguments are not caught by the compiler and would be sent as such.
            return base.Channel.RemovePackageFromChannel(strPackageID, strChannelName);
        }

        /// <summary>
        /// Starts the removal; the TelmeToDBResult is read through EndRemovePackageFromChannel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemovePackageFromChannel(string strPackageID, string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemovePackageFromChannel(strPackageID, strChannelName, callback, asyncState);
        }

        /// <summary>
        /// Returns the service's result for the removal, blocking until the Begin call completes if
        /// it has not yet.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndRemovePackageFromChannel(System.IAsyncResult result) {
            return base.Channel.EndRemovePackageFromChannel(result);
        }

        /// <summary>
        /// Index 0 is the package ID and 1 the channel name. Since both are strings, a swapped
        /// order in RemovePackageFromChannelAsync would not fail here but would send the values to
        /// the wrong parameters.
        /// </summary>
        private System.IAsyncResult OnBeginRemovePackageFromChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            return this.BeginRemovePackageFromChannel(strPackageID, strChannelName, callback, asyncState);
        }

        /// <summary>
        /// Boxes the TelmeToDBResult into the one-element array InvokeAsync expects.
        /// </summary>
        private object[] OnEndRemovePackageFromChannel(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndRemovePackageFromChannel(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raised on the captured context after the removal completes. When the End call threw,
        /// Error holds that exception and no result array comes with it, so a handler should check
        /// Error first.
        /// </summary>
        private void OnRemovePackageFromChannelCompleted(object state) {
            if ((this.RemovePackageFromChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemovePackageFromChannelCompleted(this, new RemovePackageFromChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with userState null.
        /// </summary>
        public void RemovePackageFromChannelAsync(string strPackageID, string strChannelName) {
            this.RemovePackageFromChannelAsync(strPackageID, strChannelName, null);
        }

        /// <summary>
        /// Event-based removal that returns immediately, with the outcome delivered through
        /// RemovePackageFromChannelCompleted.
        /// </summary>
        public void RemovePackageFromChannelAsync(string strPackageID, string strChannelName, object userState) {
            // Delegates are created on first use and then reused by later removals on this client.
            if ((this.onBeginRemovePackageFromChannelDelegate == null)) {
                this.onBeginRemovePackageFromChannelDelegate = new BeginOperationDelegate(this.OnBeginRemovePackageFromChannel);
            }
            if ((this.onEndRemovePackageFromChannelDelegate == null)) {
                this.onEndRemovePackageFromChannelDelegate = new EndOperationDelegate(this.OnEndRemovePackageFromChannel);
            }
            if ((this.onRemovePackageFromChannelCompletedDelegate == null)) {
                this.onRemovePackageFromChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemovePackageFromChannelCompleted);
            }
            // Packed as {package ID, channel name}, the order OnBeginRemovePackageFromChannel
            // reads.
            base.InvokeAsync(this.onBeginRemovePackageFromChannelDelegate, new object[] {
                        strPackageID,
                        strChannelName}, this.onEndRemovePackageFromChannelDelegate, this.onRemovePackageFromChannelCompletedDelegate, userState);
        }
        #endregion

        #region GetPackagesRemovedFromChannel
        /// <summary>
        /// Blocks and returns the TelmeToPackage array the service sends for strChannelName; the
        /// client adds no filtering or ordering.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToPackage[] GetPackagesRemovedFromChannel(string strChannelName) {
            return base.Channel.GetPackagesRemovedFromChannel(strChannelName);
        }

        /// <summary>
        /// Starts the call; pair it with EndGetPackagesRemovedFromChannel using the IAsyncResult
        /// returned here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetPackagesRemovedFromChannel(string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPackagesRemovedFromChannel(strChannelName, callback, asyncState);
        }

        /// <summary>
        /// Yields the package array or throws the round trip's exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToPackage[] EndGetPackagesRemovedFromChannel(System.IAsyncResult result) {
            return base.Channel.EndGetPackagesRemovedFromChannel(result);
        }

        /// <summary>
        /// Only one argument travels in inValues, at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginGetPackagesRemovedFromChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strChannelName = ((string)(inValues[0]));
            return this.BeginGetPackagesRemovedFromChannel(strChannelName, callback, asyncState);
        }

        /// <summary>
        /// The whole package array is stored as element 0, not spread across the result array, so
        /// the event's single result is the array.
        /// </summary>
        private object[] OnEndGetPackagesRemovedFromChannel(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToPackage[] retVal = this.EndGetPackagesRemovedFromChannel(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises GetPackagesRemovedFromChannelCompleted when a handler is attached.
        /// </summary>
        private void OnGetPackagesRemovedFromChannelCompleted(object state) {
            if ((this.GetPackagesRemovedFromChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetPackagesRemovedFromChannelCompleted(this, new GetPackagesRemovedFromChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetPackagesRemovedFromChannelAsync(string strChannelName) {
            this.GetPackagesRemovedFromChannelAsync(strChannelName, null);
        }

        /// <summary>
        /// Event-based form; the package array arrives through
        /// GetPackagesRemovedFromChannelCompleted.
        /// </summary>
        public void GetPackagesRemovedFromChannelAsync(string strChannelName, object userState) {
            if ((this.onBeginGetPackagesRemovedFromChannelDelegate == null)) {
                this.onBeginGetPackagesRemovedFromChannelDelegate = new BeginOperationDelegate(this.OnBeginGetPackagesRemovedFromChannel);
            }
            if ((this.onEndGetPackagesRemovedFromChannelDelegate == null)) {
                this.onEndGetPackagesRemovedFromChannelDelegate = new EndOperationDelegate(this.OnEndGetPackagesRemovedFromChannel);
            }
            if ((this.onGetPackagesRemovedFromChannelCompletedDelegate == null)) {
                this.onGetPackagesRemovedFromChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackagesRemovedFromChannelCompleted);
            }
            // Single-element argument array with the channel name at index 0.
            base.InvokeAsync(this.onBeginGetPackagesRemovedFromChannelDelegate, new object[] {
                        strChannelName}, this.onEndGetPackagesRemovedFromChannelDelegate, this.onGetPackagesRemovedFromChannelCompletedDelegate, userState);
        }
        #endregion

        #region RestorePackageToChannel
        /// <summary>
        /// Takes the same argument order as RemovePackageFromChannel, package ID then channel name,
        /// and returns the same TelmeToDBResult type. The call blocks until the service answers.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult RestorePackageToChannel(string strPackageID, string strChannelName) {
            return base.Channel.RestorePackageToChannel(strPackageID, strChannelName);
        }

        /// <summary>
        /// Starts the restore and returns at once; the result is read through
        /// EndRestorePackageToChannel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRestorePackageToChannel(string strPackageID, string strChannelName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRestorePackageToChannel(strPackageID, strChannelName, callback, asyncState);
        }

        /// <summary>
        /// Completes the restore call and returns its TelmeToDBResult, or throws if the round trip
        /// failed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndRestorePackageToChannel(System.IAsyncResult result) {
            return base.Channel.EndRestorePackageToChannel(result);
        }

        /// <summary>
        /// Reads the package ID at 0 and the channel name at 1. Both are strings, so an order
        /// mismatch with RestorePackageToChannelAsync would pass silently.
        /// </summary>
        private System.IAsyncResult OnBeginRestorePackageToChannel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strChannelName = ((string)(inValues[1]));
            return this.BeginRestorePackageToChannel(strPackageID, strChannelName, callback, asyncState);
        }

        /// <summary>
        /// Wraps the result in the one-element array InvokeAsync expects.
        /// </summary>
        private object[] OnEndRestorePackageToChannel(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndRestorePackageToChannel(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises RestorePackageToChannelCompleted with the result, error, cancel flag and
        /// userState.
        /// </summary>
        private void OnRestorePackageToChannelCompleted(object state) {
            if ((this.RestorePackageToChannelCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.RestorePackageToChannelCompleted(this, new RestorePackageToChannelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void RestorePackageToChannelAsync(string strPackageID, string strChannelName) {
            this.RestorePackageToChannelAsync(strPackageID, strChannelName, null);
        }

        /// <summary>
        /// Event-based restore that returns before the service has replied.
        /// </summary>
        public void RestorePackageToChannelAsync(string strPackageID, string strChannelName, object userState) {
            if ((this.onBeginRestorePackageToChannelDelegate == null)) {
                this.onBeginRestorePackageToChannelDelegate = new BeginOperationDelegate(this.OnBeginRestorePackageToChannel);
            }
            if ((this.onEndRestorePackageToChannelDelegate == null)) {
                this.onEndRestorePackageToChannelDelegate = new EndOperationDelegate(this.OnEndRestorePackageToChannel);
            }
            if ((this.onRestorePackageToChannelCompletedDelegate == null)) {
                this.onRestorePackageToChannelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRestorePackageToChannelCompleted);
            }
            // Packed as {package ID, channel name}, matching OnBeginRestorePackageToChannel.
            base.InvokeAsync(this.onBeginRestorePackageToChannelDelegate, new object[] {
                        strPackageID,
                        strChannelName}, this.onEndRestorePackageToChannelDelegate, this.onRestorePackageToChannelCompletedDelegate, userState);
        }
        #endregion

        #region GetStatsForReport
        /// <summary>
        /// Sends five values in one request: package, owner and channel identifiers as strings,
        /// plus the StartTime and EndTime bounds. Nothing here orders the bounds or tests the
        /// strings for null, so all validation rests with the service.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToStatReport GetStatsForReport(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime) {
            return base.Channel.GetStatsForReport(strPackageID, strOwnerID, strChannel, StartTime, EndTime);
        }

        /// <summary>
        /// Starts the report request; callback and asyncState follow the usual Begin pattern, and
        /// the report is obtained from EndGetStatsForReport.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetStatsForReport(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetStatsForReport(strPackageID, strOwnerID, strChannel, StartTime, EndTime, callback, asyncState);
        }

        /// <summary>
        /// Returns the TelmeToStatReport, or throws if the call failed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToStatReport EndGetStatsForReport(System.IAsyncResult result) {
            return base.Channel.EndGetStatsForReport(result);
        }

        /// <summary>
        /// Unpacks the five values by fixed index: 0 package ID, 1 owner ID, 2 channel, 3
        /// StartTime, 4 EndTime. The three leading strings can be swapped without an error, while
        /// moving a DateTime into a string slot would throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginGetStatsForReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPackageID = ((string)(inValues[0]));
            string strOwnerID = ((string)(inValues[1]));
            string strChannel = ((string)(inValues[2]));
            System.DateTime StartTime = ((System.DateTime)(inValues[3]));
            System.DateTime EndTime = ((System.DateTime)(inValues[4]));
            return this.BeginGetStatsForReport(strPackageID, strOwnerID, strChannel, StartTime, EndTime, callback, asyncState);
        }

        /// <summary>
        /// Stores the report at index 0 of the result array.
        /// </summary>
        private object[] OnEndGetStatsForReport(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToStatReport retVal = this.EndGetStatsForReport(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises GetStatsForReportCompleted on the captured context when subscribed.
        /// </summary>
        private void OnGetStatsForReportCompleted(object state) {
            if ((this.GetStatsForReportCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetStatsForReportCompleted(this, new GetStatsForReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with userState null.
        /// </summary>
        public void GetStatsForReportAsync(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime) {
            this.GetStatsForReportAsync(strPackageID, strOwnerID, strChannel, StartTime, EndTime, null);
        }

        /// <summary>
        /// Event-based form of the report query; the report arrives through
        /// GetStatsForReportCompleted.
        /// </summary>
        public void GetStatsForReportAsync(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime, object userState) {
            if ((this.onBeginGetStatsForReportDelegate == null)) {
                this.onBeginGetStatsForReportDelegate = new BeginOperationDelegate(this.OnBeginGetStatsForReport);
            }
            if ((this.onEndGetStatsForReportDelegate == null)) {
                this.onEndGetStatsForReportDelegate = new EndOperationDelegate(this.OnEndGetStatsForReport);
            }
            if ((this.onGetStatsForReportCompletedDelegate == null)) {
                this.onGetStatsForReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStatsForReportCompleted);
            }
            // Trace: GetStatsForReportAsync(p, o, c, s, e, tag) packs {p, o, c, s, e}. The
            // DateTime values are boxed here and unboxed in OnBeginGetStatsForReport, and tag
            // returns as UserState.
            base.InvokeAsync(this.onBeginGetStatsForReportDelegate, new object[] {
                        strPackageID,
                        strOwnerID,
                        strChannel,
                        StartTime,
                        EndTime}, this.onEndGetStatsForReportDelegate, this.onGetStatsForReportCompletedDelegate, userState);
        }
        #endregion

        #region SendTestStatReport
        /// <summary>
        /// Takes no arguments and blocks until the service returns its TelmeToDBResult.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult SendTestStatReport() {
            return base.Channel.SendTestStatReport();
        }

        /// <summary>
        /// Starts the call; only callback and asyncState are passed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendTestStatReport(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendTestStatReport(callback, asyncState);
        }

        /// <summary>
        /// Returns the TelmeToDBResult of the call started by BeginSendTestStatReport.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndSendTestStatReport(System.IAsyncResult result) {
            return base.Channel.EndSendTestStatReport(result);
        }

        /// <summary>
        /// inValues is ignored, which is why SendTestStatReportAsync can pass null for it. Adding a
        /// parameter to the operation would require both to change together.
        /// </summary>
        private System.IAsyncResult OnBeginSendTestStatReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginSendTestStatReport(callback, asyncState);
        }

        /// <summary>
        /// Wraps the result in a one-element array.
        /// </summary>
        private object[] OnEndSendTestStatReport(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndSendTestStatReport(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises SendTestStatReportCompleted with the typed arguments when a handler is attached.
        /// </summary>
        private void OnSendTestStatReportCompleted(object state) {
            if ((this.SendTestStatReportCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendTestStatReportCompleted(this, new SendTestStatReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with userState null.
        /// </summary>
        public void SendTestStatReportAsync() {
            this.SendTestStatReportAsync(null);
        }

        /// <summary>
        /// Event-based form that returns immediately; the outcome arrives through
        /// SendTestStatReportCompleted.
        /// </summary>
        public void SendTestStatReportAsync(object userState) {
            if ((this.onBeginSendTestStatReportDelegate == null)) {
                this.onBeginSendTestStatReportDelegate = new BeginOperationDelegate(this.OnBeginSendTestStatReport);
            }
            if ((this.onEndSendTestStatReportDelegate == null)) {
                this.onEndSendTestStatReportDelegate = new EndOperationDelegate(this.OnEndSendTestStatReport);
            }
            if ((this.onSendTestStatReportCompletedDelegate == null)) {
                this.onSendTestStatReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendTestStatReportCompleted);
            }
            // inValues is passed as null because the operation takes no inputs and
            // OnBeginSendTestStatReport never reads the array.
            base.InvokeAsync(this.onBeginSendTestStatReportDelegate, null, this.onEndSendTestStatReportDelegate, this.onSendTestStatReportCompletedDelegate, userState);
        }
        #endregion

        #region SendSummaryUserReport
        /// <summary>
        /// Parameterless call returning a TelmeToDBResult; it blocks until the service answers.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult SendSummaryUserReport() {
            return base.Channel.SendSummaryUserReport();
        }

        /// <summary>
        /// Starts the call; the result is read through EndSendSummaryUserReport.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendSummaryUserReport(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendSummaryUserReport(callback, asyncState);
        }

        /// <summary>
        /// Returns the result or throws the round trip's exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndSendSummaryUserReport(System.IAsyncResult result) {
            return base.Channel.EndSendSummaryUserReport(result);
        }

        /// <summary>
        /// Ignores inValues; SendSummaryUserReportAsync passes null for it.
        /// </summary>
        private System.IAsyncResult OnBeginSendSummaryUserReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginSendSummaryUserReport(callback, asyncState);
        }

        /// <summary>
        /// Boxes the single result at index 0.
        /// </summary>
        private object[] OnEndSendSummaryUserReport(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndSendSummaryUserReport(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises SendSummaryUserReportCompleted when subscribed; with no handler, any error is
        /// dropped.
        /// </summary>
        private void OnSendSummaryUserReportCompleted(object state) {
            if ((this.SendSummaryUserReportCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendSummaryUserReportCompleted(this, new SendSummaryUserReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with userState null.
        /// </summary>
        public void SendSummaryUserReportAsync() {
            this.SendSummaryUserReportAsync(null);
        }

        /// <summary>
        /// Event-based form that returns at once; the outcome arrives through
        /// SendSummaryUserReportCompleted.
        /// </summary>
        public void SendSummaryUserReportAsync(object userState) {
            if ((this.onBeginSendSummaryUserReportDelegate == null)) {
                this.onBeginSendSummaryUserReportDelegate = new BeginOperationDelegate(this.OnBeginSendSummaryUserReport);
            }
            if ((this.onEndSendSummaryUserReportDelegate == null)) {
                this.onEndSendSummaryUserReportDelegate = new EndOperationDelegate(this.OnEndSendSummaryUserReport);
            }
            if ((this.onSendSummaryUserReportCompletedDelegate == null)) {
                this.onSendSummaryUserReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendSummaryUserReportCompleted);
            }
            // The operation has no inputs, so null is passed as the argument array.
            base.InvokeAsync(this.onBeginSendSummaryUserReportDelegate, null, this.onEndSendSummaryUserReportDelegate, this.onSendSummaryUserReportCompletedDelegate, userState);
        }
        #endregion

        #region SendTestChannelUpdate
        /// <summary>
        /// Sends strEmail and strUserID in that order and returns the service's TelmeToDBResult,
        /// blocking until it arrives.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult SendTestChannelUpdate(string strEmail, string strUserID) {
            return base.Channel.SendTestChannelUpdate(strEmail, strUserID);
        }

        /// <summary>
        /// Starts the call with the same two strings and returns at once.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendTestChannelUpdate(string strEmail, string strUserID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendTestChannelUpdate(strEmail, strUserID, callback, asyncState);
        }

        /// <summary>
        /// Completes the call and returns the TelmeToDBResult, or throws the round trip's
        /// exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndSendTestChannelUpdate(System.IAsyncResult result) {
            return base.Channel.EndSendTestChannelUpdate(result);
        }

        /// <summary>
        /// Index 0 is the email and 1 the user ID. Both are strings, so the order must be kept in
        /// step with SendTestChannelUpdateAsync by hand.
        /// </summary>
        private System.IAsyncResult OnBeginSendTestChannelUpdate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strEmail = ((string)(inValues[0]));
            string strUserID = ((string)(inValues[1]));
            return this.BeginSendTestChannelUpdate(strEmail, strUserID, callback, asyncState);
        }

        /// <summary>
        /// Places the result at index 0 of the result array.
        /// </summary>
        private object[] OnEndSendTestChannelUpdate(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndSendTestChannelUpdate(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises SendTestChannelUpdateCompleted on the captured context when a handler is
        /// attached.
        /// </summary>
        private void OnSendTestChannelUpdateCompleted(object state) {
            if ((this.SendTestChannelUpdateCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.SendTestChannelUpdateCompleted(this, new SendTestChannelUpdateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void SendTestChannelUpdateAsync(string strEmail, string strUserID) {
            this.SendTestChannelUpdateAsync(strEmail, strUserID, null);
        }

        /// <summary>
        /// Event-based form that returns before the reply; the outcome arrives through
        /// SendTestChannelUpdateCompleted.
        /// </summary>
        public void SendTestChannelUpdateAsync(string strEmail, string strUserID, object userState) {
            if ((this.onBeginSendTestChannelUpdateDelegate == null)) {
                this.onBeginSendTestChannelUpdateDelegate = new BeginOperationDelegate(this.OnBeginSendTestChannelUpdate);
            }
            if ((this.onEndSendTestChannelUpdateDelegate == null)) {
                this.onEndSendTestChannelUpdateDelegate = new EndOperationDelegate(this.OnEndSendTestChannelUpdate);
            }
            if ((this.onSendTestChannelUpdateCompletedDelegate == null)) {
                this.onSendTestChannelUpdateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendTestChannelUpdateCompleted);
            }
            // Packed as {email, user ID}, the order OnBeginSendTestChannelUpdate reads.
            base.InvokeAsync(this.onBeginSendTestChannelUpdateDelegate, new object[] {
                        strEmail,
                        strUserID}, this.onEndSendTestChannelUpdateDelegate, this.onSendTestChannelUpdateCompletedDelegate, userState);
        }
        #endregion

        #region DeactivateRecord
        /// <summary>
        /// Sends the record type, record ID and reason as three strings in that order and blocks
        /// for the TelmeToDBResult. The strings pass through without checks, so what counts as a
        /// valid record type is decided by the service.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult DeactivateRecord(string strRecordType, string RecordID, string strReason) {
            return base.Channel.DeactivateRecord(strRecordType, RecordID, strReason);
        }

        /// <summary>
        /// Starts the deactivation without blocking; callback runs when the reply is ready, and
        /// asyncState is carried through the returned IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDeactivateRecord(string strRecordType, string RecordID, string strReason, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeactivateRecord(strRecordType, RecordID, strReason, callback, asyncState);
        }
        #endregion
    }
}
