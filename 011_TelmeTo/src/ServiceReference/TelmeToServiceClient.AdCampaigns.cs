/*
 * Exposes the service's operations to client code through the WCF ClientBase channel. Most
 * operations come in three forms: a blocking call, a Begin/End pair that passes straight to
 * base.Channel, and an event-based *Async method. An *Async call packs its arguments into an
 * object array and hands it to ClientBase.InvokeAsync together with three delegates. OnBegin*
 * unpacks the array by position and starts the Begin call, OnEnd* wraps the End result in a
 * one-element array, and On*Completed raises the matching *Completed event from the posted
 * InvokeAsyncCompletedEventArgs. Each delegate is created on first use and stored in an instance
 * field, so later calls on the same client share it. The order of values in each *Async array must
 * match the indexes its OnBegin* method reads.
 */
namespace TelmeTo.ServiceReference {
    
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        
        /// <summary>
        /// Completes a GetAdCampaignList call that was started through the Begin form by handing
        /// the IAsyncResult to base.Channel. The attribute keeps this Begin/End form out of default
        /// IntelliSense listings, so callers see the event-based GetAdCampaignListAsync first. The
        /// result passed in must be the IAsyncResult returned by the matching Begin call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToAdCampaign[] EndGetAdCampaignList(System.IAsyncResult result) {
            // If the remote call faulted or the connection failed, this End call rethrows that
            // exception to whoever calls it. That caller is either the user's own code or
            // OnEndGetAdCampaignList running under InvokeAsync.
            return base.Channel.EndGetAdCampaignList(result);
        }
        /// <summary>
        /// InvokeAsync calls this Begin half with the packed argument array. It restores the four
        /// typed strings from fixed positions and starts the call. It passes callback and
        /// asyncState through unchanged, so InvokeAsync can later run OnEndGetAdCampaignList and
        /// post the completion.
        /// </summary>
        private System.IAsyncResult OnBeginGetAdCampaignList(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indexes 0 to 3 mirror the order GetAdCampaignListAsync packs them. A call with ("p",
            // "o", "c", "v") gives strPackageId "p" from index 0 through strViewerId "v" from
            // index 3. All four are strings, so a mismatched order would not fail any cast; the
            // values would silently go out in the wrong parameters.
            string strPackageId = ((string)(inValues[0]));
            string strOwnerId = ((string)(inValues[1]));
            string strChannel = ((string)(inValues[2]));
            string strViewerId = ((string)(inValues[3]));
            // Goes through this.BeginGetAdCampaignList, the same entry point used by callers of
            // the Begin/End form, so both the event-based path and the manual path start the
            // channel call the same way.
            return this.BeginGetAdCampaignList(strPackageId, strOwnerId, strChannel, strViewerId, callback, asyncState);
        }
        
        /// <summary>
        /// InvokeAsync runs this End half once the call completes. It finishes the call through
        /// EndGetAdCampaignList and returns the campaign array as the only element of the array
        /// that becomes e.Results. An exception thrown by End is caught by InvokeAsync and reported
        /// as e.Error instead.
        /// </summary>
        private object[] OnEndGetAdCampaignList(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToAdCampaign[] retVal = this.EndGetAdCampaignList(result);
            // EndOperationDelegate must return an object array. If the service returns a null
            // campaign array, it is still wrapped, so Results has length 1 with null at index 0.
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// InvokeAsync posts this callback through the synchronization context captured when
        /// GetAdCampaignListAsync was called. Under a UI context, handlers therefore run on the
        /// thread that started the call.
        /// </summary>
        private void OnGetAdCampaignListCompleted(object state) {
            // With no handler attached, the completion is dropped. The campaign array and any
            // error from the call are then not reported anywhere.
            if ((this.GetAdCampaignListCompleted != null)) {
                // The parameter is typed object to fit SendOrPostCallback. InvokeAsync posts an
                // InvokeAsyncCompletedEventArgs, and this cast recovers Results, Error, Cancelled
                // and UserState from it.
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                // Repackages the generic completion data into GetAdCampaignListCompletedEventArgs,
                // the type subscribers receive, and raises the event with this client as sender.
                this.GetAdCampaignListCompleted(this, new GetAdCampaignListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that passes a null userState. Handlers then see UserState as null
        /// and cannot use it to tell overlapping calls apart.
        /// </summary>
        public void GetAdCampaignListAsync(string strPackageId, string strOwnerId, string strChannel, string strViewerId) {
            this.GetAdCampaignListAsync(strPackageId, strOwnerId, strChannel, strViewerId, null);
        }
        
        /// <summary>
        /// Event-based entry point. It returns as soon as the call is queued, and the outcome
        /// arrives only through the GetAdCampaignListCompleted event. userState is carried through
        /// untouched to e.UserState.
        /// </summary>
        public void GetAdCampaignListAsync(string strPackageId, string strOwnerId, string strChannel, string strViewerId, object userState) {
            // Each of the three delegate fields is created only when it is still null and is then
            // kept on the instance. Every later call on the same client reuses it instead of
            // allocating a new delegate.
            if ((this.onBeginGetAdCampaignListDelegate == null)) {
                this.onBeginGetAdCampaignListDelegate = new BeginOperationDelegate(this.OnBeginGetAdCampaignList);
            }
            if ((this.onEndGetAdCampaignListDelegate == null)) {
                this.onEndGetAdCampaignListDelegate = new EndOperationDelegate(this.OnEndGetAdCampaignList);
            }
            if ((this.onGetAdCampaignListCompletedDelegate == null)) {
                this.onGetAdCampaignListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAdCampaignListCompleted);
            }
            // The order in this array defines the indexes OnBeginGetAdCampaignList reads; change
            // both together. InvokeAsync takes the begin delegate, arguments, end delegate,
            // completion callback and userState in that order.
            base.InvokeAsync(this.onBeginGetAdCampaignListDelegate, new object[] {
                        strPackageId,
                        strOwnerId,
                        strChannel,
                        strViewerId}, this.onEndGetAdCampaignListDelegate, this.onGetAdCampaignListCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocking call. The calling thread waits on base.Channel until the service returns its
        /// TelmeToDBResult or the channel throws.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult DeleteAdCampaign(string campaignId) {
            return base.Channel.DeleteAdCampaign(campaignId);
        }

        /// <summary>
        /// Begin half for callers who drive the asynchronous pattern themselves. They must pass the
        /// returned IAsyncResult to EndDeleteAdCampaign, typically from callback, to get the result
        /// or the exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDeleteAdCampaign(string campaignId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteAdCampaign(campaignId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndDeleteAdCampaign(System.IAsyncResult result) {
            return base.Channel.EndDeleteAdCampaign(result);
        }
        
        /// <summary>
        /// Single-argument case of the same unpacking: DeleteAdCampaignAsync places campaignId
        /// alone at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginDeleteAdCampaign(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string campaignId = ((string)(inValues[0]));
            return this.BeginDeleteAdCampaign(campaignId, callback, asyncState);
        }
        
        /// <summary>
        /// EndDeleteAdCampaign rethrows a failed call here. InvokeAsync then reports that exception
        /// as e.Error rather than letting it escape to the thread pool.
        /// </summary>
        private object[] OnEndDeleteAdCampaign(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndDeleteAdCampaign(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Uses the same completion routing as the campaign-list operation, raising
        /// DeleteAdCampaignCompleted with arguments built from the posted
        /// InvokeAsyncCompletedEventArgs.
        /// </summary>
        private void OnDeleteAdCampaignCompleted(object state) {
            if ((this.DeleteAdCampaignCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteAdCampaignCompleted(this, new DeleteAdCampaignCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DeleteAdCampaignAsync(string campaignId) {
            this.DeleteAdCampaignAsync(campaignId, null);
        }
        
        /// <summary>
        /// A second deletion may be started before the first one completes. Both share the same
        /// cached delegates, so only the userState passed here lets a handler tell which completion
        /// belongs to which call.
        /// </summary>
        public void DeleteAdCampaignAsync(string campaignId, object userState) {
            if ((this.onBeginDeleteAdCampaignDelegate == null)) {
                this.onBeginDeleteAdCampaignDelegate = new BeginOperationDelegate(this.OnBeginDeleteAdCampaign);
            }
            if ((this.onEndDeleteAdCampaignDelegate == null)) {
                this.onEndDeleteAdCampaignDelegate = new EndOperationDelegate(this.OnEndDeleteAdCampaign);
            }
            if ((this.onDeleteAdCampaignCompletedDelegate == null)) {
                this.onDeleteAdCampaignCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteAdCampaignCompleted);
            }
            // campaignId is the only element, read back from index 0 by OnBeginDeleteAdCampaign.
            base.InvokeAsync(this.onBeginDeleteAdCampaignDelegate, new object[] {
                        campaignId}, this.onEndDeleteAdCampaignDelegate, this.onDeleteAdCampaignCompletedDelegate, userState);
        }

        /// <summary>
        /// Synchronous fetch of one ad by its ID string. The value is sent as given; nothing here
        /// checks it for null or empty.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToAd GetAd(string ID) {
            return base.Channel.GetAd(ID);
        }
        
        /// <summary>
        /// Begin half of GetAd. It must be followed by EndGetAd with the returned IAsyncResult to
        /// collect the TelmeToAd or the exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAd(string ID, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAd(ID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToAd EndGetAd(System.IAsyncResult result) {
            return base.Channel.EndGetAd(result);
        }
        
        /// <summary>
        /// GetAdAsync packs ID alone, so it is read back from index 0.
        /// </summary>
        private System.IAsyncResult OnBeginGetAd(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ID = ((string)(inValues[0]));
            return this.BeginGetAd(ID, callback, asyncState);
        }
        
        /// <summary>
        /// The ad object becomes element 0 of the results array that GetAdCompleted handlers reach
        /// through GetAdCompletedEventArgs.
        /// </summary>
        private object[] OnEndGetAd(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToAd retVal = this.EndGetAd(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The null check comes before the cast, so when nobody listens the posted state is never
        /// inspected and the ad is discarded.
        /// </summary>
        private void OnGetAdCompleted(object state) {
            if ((this.GetAdCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAdCompleted(this, new GetAdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAdAsync(string ID) {
            this.GetAdAsync(ID, null);
        }
        
        /// <summary>
        /// Worked path: GetAdAsync("a1", s) packs {"a1"}, and OnBeginGetAd reads "a1" from index 0.
        /// OnEndGetAd returns {ad}, and handlers of GetAdCompleted receive it together with
        /// UserState s.
        /// </summary>
        public void GetAdAsync(string ID, object userState) {
            if ((this.onBeginGetAdDelegate == null)) {
                this.onBeginGetAdDelegate = new BeginOperationDelegate(this.OnBeginGetAd);
            }
            if ((this.onEndGetAdDelegate == null)) {
                this.onEndGetAdDelegate = new EndOperationDelegate(this.OnEndGetAd);
            }
            if ((this.onGetAdCompletedDelegate == null)) {
                this.onGetAdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAdCompleted);
            }
            base.InvokeAsync(this.onBeginGetAdDelegate, new object[] {
                        ID}, this.onEndGetAdDelegate, this.onGetAdCompletedDelegate, userState);
        }

        /// <summary>
        /// Sends campaignID, entityID and entityType as three separate strings in that fixed order.
        /// Nothing here checks entityType against a set of allowed values.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult LinkAdCampaign(string campaignID, string entityID, string entityType) {
            return base.Channel.LinkAdCampaign(campaignID, entityID, entityType);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLinkAdCampaign(string campaignID, string entityID, string entityType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLinkAdCampaign(campaignID, entityID, entityType, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndLinkAdCampaign(System.IAsyncResult result) {
            return base.Channel.EndLinkAdCampaign(result);
        }
        
        /// <summary>
        /// Three-slot unpacking matching LinkAdCampaignAsync: campaignID at 0, entityID at 1 and
        /// entityType at 2. Swapping the last two in either place would still compile and run, but
        /// would send the two values exchanged.
        /// </summary>
        private System.IAsyncResult OnBeginLinkAdCampaign(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string campaignID = ((string)(inValues[0]));
            string entityID = ((string)(inValues[1]));
            string entityType = ((string)(inValues[2]));
            return this.BeginLinkAdCampaign(campaignID, entityID, entityType, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToDBResult returned by EndLinkAdCampaign is the single Results element handed
        /// to LinkAdCampaignCompleted.
        /// </summary>
        private object[] OnEndLinkAdCampaign(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndLinkAdCampaign(result);
            return new object[] {
                    retVal};
        }
        
        private void OnLinkAdCampaignCompleted(object state) {
            if ((this.LinkAdCampaignCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.LinkAdCampaignCompleted(this, new LinkAdCampaignCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LinkAdCampaignAsync(string campaignID, string entityID, string entityType) {
            this.LinkAdCampaignAsync(campaignID, entityID, entityType, null);
        }
        
        /// <summary>
        /// Lazily creates this operation's three delegates the same way the other *Async methods
        /// do, then queues the call with the three strings in the order OnBeginLinkAdCampaign
        /// expects.
        /// </summary>
        public void LinkAdCampaignAsync(string campaignID, string entityID, string entityType, object userState) {
            if ((this.onBeginLinkAdCampaignDelegate == null)) {
                this.onBeginLinkAdCampaignDelegate = new BeginOperationDelegate(this.OnBeginLinkAdCampaign);
            }
            if ((this.onEndLinkAdCampaignDelegate == null)) {
                this.onEndLinkAdCampaignDelegate = new EndOperationDelegate(this.OnEndLinkAdCampaign);
            }
            if ((this.onLinkAdCampaignCompletedDelegate == null)) {
                this.onLinkAdCampaignCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLinkAdCampaignCompleted);
            }
            base.InvokeAsync(this.onBeginLinkAdCampaignDelegate, new object[] {
                        campaignID,
                        entityID,
                        entityType}, this.onEndLinkAdCampaignDelegate, this.onLinkAdCampaignCompletedDelegate, userState);
        }

        /// <summary>
        /// Forwards four strings, including an image URL, and returns the service's
        /// TelmeToDBResult. The proxy itself fetches nothing from imageUrl; the value is only
        /// passed on.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult GetAdImage(string adID, string imageUrl, string ownerId, string campaignId) {
            return base.Channel.GetAdImage(adID, imageUrl, ownerId, campaignId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAdImage(string adID, string imageUrl, string ownerId, string campaignId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAdImage(adID, imageUrl, ownerId, campaignId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndGetAdImage(System.IAsyncResult result) {
            return base.Channel.EndGetAdImage(result);
        }
        
        /// <summary>
        /// Four positional values. For GetAdImageAsync("ad", "url", "own", "camp"), index 1 holds
        /// "url", which becomes imageUrl, and index 3 holds "camp", which becomes campaignId.
        /// </summary>
        private System.IAsyncResult OnBeginGetAdImage(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string adID = ((string)(inValues[0]));
            string imageUrl = ((string)(inValues[1]));
            string ownerId = ((string)(inValues[2]));
            string campaignId = ((string)(inValues[3]));
            return this.BeginGetAdImage(adID, imageUrl, ownerId, campaignId, callback, asyncState);
        }
        
        /// <summary>
        /// The result is a TelmeToDBResult rather than image bytes, and it sits at index 0 of the
        /// Results array.
        /// </summary>
        private object[] OnEndGetAdImage(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndGetAdImage(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetAdImageCompleted with GetAdImageCompletedEventArgs built from the posted
        /// state. This happens only when a handler is attached.
        /// </summary>
        private void OnGetAdImageCompleted(object state) {
            if ((this.GetAdImageCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAdImageCompleted(this, new GetAdImageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAdImageAsync(string adID, string imageUrl, string ownerId, string campaignId) {
            this.GetAdImageAsync(adID, imageUrl, ownerId, campaignId, null);
        }
        
        /// <summary>
        /// Packs adID, imageUrl, ownerId and campaignId in that order, which must match indexes 0
        /// to 3 in OnBeginGetAdImage.
        /// </summary>
        public void GetAdImageAsync(string adID, string imageUrl, string ownerId, string campaignId, object userState) {
            if ((this.onBeginGetAdImageDelegate == null)) {
                this.onBeginGetAdImageDelegate = new BeginOperationDelegate(this.OnBeginGetAdImage);
            }
            if ((this.onEndGetAdImageDelegate == null)) {
                this.onEndGetAdImageDelegate = new EndOperationDelegate(this.OnEndGetAdImage);
            }
            if ((this.onGetAdImageCompletedDelegate == null)) {
                this.onGetAdImageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAdImageCompleted);
            }
            base.InvokeAsync(this.onBeginGetAdImageDelegate, new object[] {
                        adID,
                        imageUrl,
                        ownerId,
                        campaignId}, this.onEndGetAdImageDelegate, this.onGetAdImageCompletedDelegate, userState);
        }

        /// <summary>
        /// Forwards token, emailOrId and installationId and returns the service's
        /// ServiceCredentials object. Nothing here caches the credentials, so each call goes over
        /// the channel again.
        /// </summary>
        public TelmeTo.ServiceReference.ServiceCredentials GetServiceCredentials(string token, string emailOrId, string installationId) {
            return base.Channel.GetServiceCredentials(token, emailOrId, installationId);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServiceCredentials(string token, string emailOrId, string installationId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetServiceCredentials(token, emailOrId, installationId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.ServiceCredentials EndGetServiceCredentials(System.IAsyncResult result) {
            return base.Channel.EndGetServiceCredentials(result);
        }
        
        /// <summary>
        /// Reads token, emailOrId and installationId back from indexes 0, 1 and 2, the order
        /// GetServiceCredentialsAsync packs them.
        /// </summary>
        private System.IAsyncResult OnBeginGetServiceCredentials(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string token = ((string)(inValues[0]));
            string emailOrId = ((string)(inValues[1]));
            string installationId = ((string)(inValues[2]));
            return this.BeginGetServiceCredentials(token, emailOrId, installationId, callback, asyncState);
        }
        
        /// <summary>
        /// The ServiceCredentials from End is the sole Results element. If the call failed, End
        /// throws before this array is built, and the exception reaches handlers as e.Error.
        /// </summary>
        private object[] OnEndGetServiceCredentials(System.IAsyncResult result) {
            TelmeTo.ServiceReference.ServiceCredentials retVal = this.EndGetServiceCredentials(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetServiceCredentialsCompleted on the captured synchronization context, wrapping
        /// the posted data in GetServiceCredentialsCompletedEventArgs.
        /// </summary>
        private void OnGetServiceCredentialsCompleted(object state) {
            if ((this.GetServiceCredentialsCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetServiceCredentialsCompleted(this, new GetServiceCredentialsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetServiceCredentialsAsync(string token, string emailOrId, string installationId) {
            this.GetServiceCredentialsAsync(token, emailOrId, installationId, null);
        }
        
        /// <summary>
        /// Queues the credentials request. userState lets a handler match each completion to the
        /// request that produced it.
        /// </summary>
        public void GetServiceCredentialsAsync(string token, string emailOrId, string installationId, object userState) {
            if ((this.onBeginGetServiceCredentialsDelegate == null)) {
                this.onBeginGetServiceCredentialsDelegate = new BeginOperationDelegate(this.OnBeginGetServiceCredentials);
            }
            if ((this.onEndGetServiceCredentialsDelegate == null)) {
                this.onEndGetServiceCredentialsDelegate = new EndOperationDelegate(this.OnEndGetServiceCredentials);
            }
            if ((this.onGetServiceCredentialsCompletedDelegate == null)) {
                this.onGetServiceCredentialsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServiceCredentialsCompleted);
            }
            base.InvokeAsync(this.onBeginGetServiceCredentialsDelegate, new object[] {
                        token,
                        emailOrId,
                        installationId}, this.onEndGetServiceCredentialsDelegate, this.onGetServiceCredentialsCompletedDelegate, userState);
        }

        /// <summary>
        /// Forwards five strings in order to the channel: the token, emailOrId and installationId
        /// triple also taken by GetServiceCredentials, then signalId and signalData.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult StoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData) {
            return base.Channel.StoreWebRTCSignal(token, emailOrId, installationId, signalId, signalData);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStoreWebRTCSignal(token, emailOrId, installationId, signalId, signalData, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndStoreWebRTCSignal(System.IAsyncResult result) {
            return base.Channel.EndStoreWebRTCSignal(result);
        }
        
        /// <summary>
        /// This is the largest argument array here: StoreWebRTCSignalAsync packs five strings, and
        /// this method reads indexes 0 to 4. signalData, at index 4, is passed on without being
        /// inspected.
        /// </summary>
        private System.IAsyncResult OnBeginStoreWebRTCSignal(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string token = ((string)(inValues[0]));
            string emailOrId = ((string)(inValues[1]));
            string installationId = ((string)(inValues[2]));
            string signalId = ((string)(inValues[3]));
            string signalData = ((string)(inValues[4]));
            return this.BeginStoreWebRTCSignal(token, emailOrId, installationId, signalId, signalData, callback, asyncState);
        }
        
        /// <summary>
        /// Only the TelmeToDBResult returned by the service comes back. The stored signalData is
        /// not echoed in the results array.
        /// </summary>
        private object[] OnEndStoreWebRTCSignal(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndStoreWebRTCSignal(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStoreWebRTCSignalCompleted(object state) {
            if ((this.StoreWebRTCSignalCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.StoreWebRTCSignalCompleted(this, new StoreWebRTCSignalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StoreWebRTCSignalAsync(string token, string emailOrId, string installationId, string signalId, string signalData) {
            this.StoreWebRTCSignalAsync(token, emailOrId, installationId, signalId, signalData, null);
        }
        
        /// <summary>
        /// Lazily builds the three delegates, then queues the five-string call. Keep the array
        /// order in step with OnBeginStoreWebRTCSignal, because every slot is a string and a mix-up
        /// would go unnoticed.
        /// </summary>
        public void StoreWebRTCSignalAsync(string token, string emailOrId, string installationId, string signalId, string signalData, object userState) {
            if ((this.onBeginStoreWebRTCSignalDelegate == null)) {
                this.onBeginStoreWebRTCSignalDelegate = new BeginOperationDelegate(this.OnBeginStoreWebRTCSignal);
            }
            if ((this.onEndStoreWebRTCSignalDelegate == null)) {
                this.onEndStoreWebRTCSignalDelegate = new EndOperationDelegate(this.OnEndStoreWebRTCSignal);
            }
            if ((this.onStoreWebRTCSignalCompletedDelegate == null)) {
                this.onStoreWebRTCSignalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStoreWebRTCSignalCompleted);
            }
            base.InvokeAsync(this.onBeginStoreWebRTCSignalDelegate, new object[] {
                        token,
                        emailOrId,
                        installationId,
                        signalId,
                        signalData}, this.onEndStoreWebRTCSignalDelegate, this.onStoreWebRTCSignalCompletedDelegate, userState);
        }

        /// <summary>
        /// Takes the same first four strings as StoreWebRTCSignal, without signalData, and returns
        /// a TelmeToDBResult.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult GetWebRTCSignal(string token, string emailOrId, string installationId, string signalId) {
            return base.Channel.GetWebRTCSignal(token, emailOrId, installationId, signalId);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetWebRTCSignal(string token, string emailOrId, string installationId, string signalId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetWebRTCSignal(token, emailOrId, installationId, signalId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndGetWebRTCSignal(System.IAsyncResult result) {
            return base.Channel.EndGetWebRTCSignal(result);
        }
        
        /// <summary>
        /// Reads four strings from indexes 0 to 3: token, emailOrId, installationId and then
        /// signalId.
        /// </summary>
        private System.IAsyncResult OnBeginGetWebRTCSignal(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string token = ((string)(inValues[0]));
            string emailOrId = ((string)(inValues[1]));
            string installationId = ((string)(inValues[2]));
            string signalId = ((string)(inValues[3]));
            return this.BeginGetWebRTCSignal(token, emailOrId, installationId, signalId, callback, asyncState);
        }
        
        /// <summary>
        /// The signal comes back inside a TelmeToDBResult at index 0, not as a raw string.
        /// </summary>
        private object[] OnEndGetWebRTCSignal(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndGetWebRTCSignal(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetWebRTCSignalCompleted only when subscribed. Otherwise the fetched signal is
        /// discarded after the call completes.
        /// </summary>
        private void OnGetWebRTCSignalCompleted(object state) {
            if ((this.GetWebRTCSignalCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetWebRTCSignalCompleted(this, new GetWebRTCSignalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetWebRTCSignalAsync(string token, string emailOrId, string installationId, string signalId) {
            this.GetWebRTCSignalAsync(token, emailOrId, installationId, signalId, null);
        }
        
        /// <summary>
        /// Packs the four strings in the order OnBeginGetWebRTCSignal reads them and queues the
        /// call with the cached delegates.
        /// </summary>
        public void GetWebRTCSignalAsync(string token, string emailOrId, string installationId, string signalId, object userState) {
            if ((this.onBeginGetWebRTCSignalDelegate == null)) {
                this.onBeginGetWebRTCSignalDelegate = new BeginOperationDelegate(this.OnBeginGetWebRTCSignal);
            }
            if ((this.onEndGetWebRTCSignalDelegate == null)) {
                this.onEndGetWebRTCSignalDelegate = new EndOperationDelegate(this.OnEndGetWebRTCSignal);
            }
            if ((this.onGetWebRTCSignalCompletedDelegate == null)) {
                this.onGetWebRTCSignalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetWebRTCSignalCompleted);
            }
            base.InvokeAsync(this.onBeginGetWebRTCSignalDelegate, new object[] {
                        token,
                        emailOrId,
                        installationId,
                        signalId}, this.onEndGetWebRTCSignalDelegate, this.onGetWebRTCSignalCompletedDelegate, userState);
        }

        /// <summary>
        /// Unlike most operations here, it returns a plain string. Results[0] in the async form is
        /// therefore a string and not a TelmeToDBResult.
        /// </summary>
        public string CalculateS3Usage(string target) {
            return base.Channel.CalculateS3Usage(target);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCalculateS3Usage(string target, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCalculateS3Usage(target, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndCalculateS3Usage(System.IAsyncResult result) {
            return base.Channel.EndCalculateS3Usage(result);
        }
        
        private System.IAsyncResult OnBeginCalculateS3Usage(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string target = ((string)(inValues[0]));
            return this.BeginCalculateS3Usage(target, callback, asyncState);
        }
        
        /// <summary>
        /// The string goes into the one-element array unchanged. A null string from the service
        /// stays null at index 0.
        /// </summary>
        private object[] OnEndCalculateS3Usage(System.IAsyncResult result) {
            string retVal = this.EndCalculateS3Usage(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises CalculateS3UsageCompleted with CalculateS3UsageCompletedEventArgs when a handler
        /// is attached.
        /// </summary>
        private void OnCalculateS3UsageCompleted(object state) {
            if ((this.CalculateS3UsageCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CalculateS3UsageCompleted(this, new CalculateS3UsageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CalculateS3UsageAsync(string target) {
            this.CalculateS3UsageAsync(target, null);
        }
        
        /// <summary>
        /// target is the only packed argument, read back from index 0 by OnBeginCalculateS3Usage.
        /// </summary>
        public void CalculateS3UsageAsync(string target, object userState) {
            if ((this.onBeginCalculateS3UsageDelegate == null)) {
                this.onBeginCalculateS3UsageDelegate = new BeginOperationDelegate(this.OnBeginCalculateS3Usage);
            }
            if ((this.onEndCalculateS3UsageDelegate == null)) {
                this.onEndCalculateS3UsageDelegate = new EndOperationDelegate(this.OnEndCalculateS3Usage);
            }
            if ((this.onCalculateS3UsageCompletedDelegate == null)) {
                this.onCalculateS3UsageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCalculateS3UsageCompleted);
            }
            base.InvokeAsync(this.onBeginCalculateS3UsageDelegate, new object[] {
                        target}, this.onEndCalculateS3UsageDelegate, this.onCalculateS3UsageCompletedDelegate, userState);
        }

        /// <summary>
        /// Both command and parametersJson are opaque strings to this client. The JSON is neither
        /// built, parsed nor validated here and is sent exactly as the caller wrote it.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult ExecuteCommand(string command, string parametersJson) {
            return base.Channel.ExecuteCommand(command, parametersJson);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginExecuteCommand(string command, string parametersJson, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginExecuteCommand(command, parametersJson, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndExecuteCommand(System.IAsyncResult result) {
            return base.Channel.EndExecuteCommand(result);
        }
        
        /// <summary>
        /// command is read from index 0 and parametersJson from index 1, matching the two-element
        /// array from ExecuteCommandAsync.
        /// </summary>
        private System.IAsyncResult OnBeginExecuteCommand(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string command = ((string)(inValues[0]));
            string parametersJson = ((string)(inValues[1]));
            return this.BeginExecuteCommand(command, parametersJson, callback, asyncState);
        }
        
        private object[] OnEndExecuteCommand(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndExecuteCommand(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises ExecuteCommandCompleted with ExecuteCommandCompletedEventArgs, which carries the
        /// TelmeToDBResult, any error and the caller's userState.
        /// </summary>
        private void OnExecuteCommandCompleted(object state) {
            if ((this.ExecuteCommandCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ExecuteCommandCompleted(this, new ExecuteCommandCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ExecuteCommandAsync(string command, string parametersJson) {
            this.ExecuteCommandAsync(command, parametersJson, null);
        }
        
        /// <summary>
        /// Queues the command with the two strings in the order the begin delegate expects and
        /// returns without waiting.
        /// </summary>
        public void ExecuteCommandAsync(string command, string parametersJson, object userState) {
            if ((this.onBeginExecuteCommandDelegate == null)) {
                this.onBeginExecuteCommandDelegate = new BeginOperationDelegate(this.OnBeginExecuteCommand);
            }
            if ((this.onEndExecuteCommandDelegate == null)) {
                this.onEndExecuteCommandDelegate = new EndOperationDelegate(this.OnEndExecuteCommand);
            }
            if ((this.onExecuteCommandCompletedDelegate == null)) {
                this.onExecuteCommandCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnExecuteCommandCompleted);
            }
            base.InvokeAsync(this.onBeginExecuteCommandDelegate, new object[] {
                        command,
                        parametersJson}, this.onEndExecuteCommandDelegate, this.onExecuteCommandCompletedDelegate, userState);
        }

        /// <summary>
        /// status is an enum value rather than a string. It is sent alongside the three ID strings
        /// in the same order as the synchronous signature.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult AcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status) {
            return base.Channel.AcknowledgePushNotification(strPushNotificationID, strUserID, strInstallationID, status);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAcknowledgePushNotification(strPushNotificationID, strUserID, strInstallationID, status, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndAcknowledgePushNotification(System.IAsyncResult result) {
            return base.Channel.EndAcknowledgePushNotification(result);
        }
        
        /// <summary>
        /// The first three slots are plain string casts. Slot 3 needs an unboxing cast, because the
        /// enum travels through the object array boxed.
        /// </summary>
        private System.IAsyncResult OnBeginAcknowledgePushNotification(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string strPushNotificationID = ((string)(inValues[0]));
            string strUserID = ((string)(inValues[1]));
            string strInstallationID = ((string)(inValues[2]));
            // Unboxing requires exactly the StatusEnum type. An int or a different enum at index 3
            // would throw InvalidCastException here instead of being converted.
            TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status = ((TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum)(inValues[3]));
            return this.BeginAcknowledgePushNotification(strPushNotificationID, strUserID, strInstallationID, status, callback, asyncState);
        }
        
        private object[] OnEndAcknowledgePushNotification(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = this.EndAcknowledgePushNotification(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises AcknowledgePushNotificationCompleted with
        /// AcknowledgePushNotificationCompletedEventArgs when a handler is attached.
        /// </summary>
        private void OnAcknowledgePushNotificationCompleted(object state) {
            if ((this.AcknowledgePushNotificationCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.AcknowledgePushNotificationCompleted(this, new AcknowledgePushNotificationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AcknowledgePushNotificationAsync(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status) {
            this.AcknowledgePushNotificationAsync(strPushNotificationID, strUserID, strInstallationID, status, null);
        }
        
        public void AcknowledgePushNotificationAsync(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status, object userState) {
            if ((this.onBeginAcknowledgePushNotificationDelegate == null)) {
                this.onBeginAcknowledgePushNotificationDelegate = new BeginOperationDelegate(this.OnBeginAcknowledgePushNotification);
            }
            if ((this.onEndAcknowledgePushNotificationDelegate == null)) {
                this.onEndAcknowledgePushNotificationDelegate = new EndOperationDelegate(this.OnEndAcknowledgePushNotification);
            }
            if ((this.onAcknowledgePushNotificationCompletedDelegate == null)) {
                this.onAcknowledgePushNotificationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAcknowledgePushNotificationCompleted);
            }
            // status is boxed when placed in this array. Keep it at index 3 to match the unboxing
            // cast in OnBeginAcknowledgePushNotification.
            base.InvokeAsync(this.onBeginAcknowledgePushNotificationDelegate, new object[] {
                        strPushNotificationID,
                        strUserID,
                        strInstallationID,
                        status}, this.onEndAcknowledgePushNotificationDelegate, this.onAcknowledgePushNotificationCompletedDelegate, userState);
        }
        /// <summary>
        /// Blocking call that returns a TelmeToPushNotification object from the service.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToPushNotification SendPushNotification(TelmeTo.ServiceReference.TelmeToPushNotification pushNotification) {
            return base.Channel.SendPushNotification(pushNotification);
        }

    }
}
