/*
 * Exposes one slice of the remote service on the client proxy: push notification setup and
 * sending, thumbnail optimization, sharing a package with a Facebook friend, and creating,
 * fetching, listing and updating packages. Every call forwards to the channel that ClientBase
 * holds. Most operations come in three forms: a blocking call, a Begin/End pair in the
 * IAsyncResult pattern, and an event-based XxxAsync method. The event-based form packs its
 * arguments into an object array and passes three delegates, created on first use, to
 * ClientBase.InvokeAsync. InvokeAsync then calls OnBeginXxx to unpack the array and start the
 * Begin call, OnEndXxx to finish it and box the result, and OnXxxCompleted to raise the
 * XxxCompleted event. Warning CS1591 about public members without XML comments is switched off
 * here and restored at the end of the file.
 */
#pragma warning disable 1591

namespace TelmeTo.ServiceReference {
public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
    /// <summary>
    /// Marked Advanced so IntelliSense hides it by default and steers callers to
    /// SendPushNotificationAsync. It starts the call on the channel and returns at once; the
    /// IAsyncResult it returns must later go to EndSendPushNotification, which yields the reply or
    /// rethrows a fault.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public System.IAsyncResult BeginSendPushNotification(TelmeToPushNotification pushNotification, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginSendPushNotification(pushNotification, callback, asyncState);
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public TelmeToPushNotification EndSendPushNotification(System.IAsyncResult result) {
        // Blocks until the operation started by BeginSendPushNotification finishes if it has not
        // already. It returns the TelmeToPushNotification the service sends back, and it is where
        // communication errors and service faults are thrown.
        return base.Channel.EndSendPushNotification(result);
    }
    
    /// <summary>
    /// InvokeAsync calls this with the array built in SendPushNotificationAsync, so index 0 is
    /// always the notification. The callback is InvokeAsync's own, which lets it run
    /// OnEndSendPushNotification when the channel completes.
    /// </summary>
    private System.IAsyncResult OnBeginSendPushNotification(object[] inValues, System.AsyncCallback callback, object asyncState) {
        TelmeToPushNotification pushNotification = ((TelmeToPushNotification)(inValues[0]));
        return this.BeginSendPushNotification(pushNotification, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the typed reply in a one-element array. InvokeAsync passes that array through as
    /// e.Results, and SendPushNotificationCompletedEventArgs is built from it. If
    /// EndSendPushNotification throws, InvokeAsync records the exception as Error instead of
    /// letting it escape.
    /// </summary>
    private object[] OnEndSendPushNotification(System.IAsyncResult result) {
        TelmeToPushNotification retVal = this.EndSendPushNotification(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Runs as a SendOrPostCallback, so ClientBase posts it to the synchronization context captured
    /// when the Async call began, which is the UI thread where one exists. With no subscribers the
    /// result, including any error, is silently dropped.
    /// </summary>
    private void OnSendPushNotificationCompleted(object state) {
        if ((this.SendPushNotificationCompleted != null)) {
            System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
            // Error, Cancelled and UserState are copied through unchanged, so a handler must check
            // Error before reading the result, and can use UserState to match a reply to the call
            // that made it.
            this.SendPushNotificationCompleted(this, new SendPushNotificationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <remarks/>
    public void SendPushNotificationAsync(TelmeToPushNotification pushNotification) {
        // Passes a null userState. Handlers then cannot tell overlapping SendPushNotification
        // calls apart, so use the other overload when more than one may be in flight.
        this.SendPushNotificationAsync(pushNotification, null);
    }
    
    /// <remarks/>
    public void SendPushNotificationAsync(TelmeToPushNotification pushNotification, object userState) {
        // The three delegate fields are created on the first Async call and then reused by later
        // calls on this client instance, which avoids allocating new delegates for every request.
        if ((this.onBeginSendPushNotificationDelegate == null)) {
            this.onBeginSendPushNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendPushNotification);
        }
        if ((this.onEndSendPushNotificationDelegate == null)) {
            this.onEndSendPushNotificationDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendPushNotification);
        }
        if ((this.onSendPushNotificationCompletedDelegate == null)) {
            this.onSendPushNotificationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendPushNotificationCompleted);
        }
        // Argument order in this array must match the indices read back in
        // OnBeginSendPushNotification. Here that is a single element, the notification at index 0.
        base.InvokeAsync(this.onBeginSendPushNotificationDelegate, new object[] {
                    pushNotification}, this.onEndSendPushNotificationDelegate, this.onSendPushNotificationCompletedDelegate, userState);
    }
    
    /// <remarks/>
public TelmeToDBResult SetupPushNotifications(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID) {
    // Blocks the calling thread until the service replies with a TelmeToDBResult for registering
    // the channel URI, its expiration, installation and user. Faults are thrown directly to the
    // caller.
    return base.Channel.SetupPushNotifications(strChannelUri, notificationChannelURIExpiration, strInstallationID, strUserID);
}

/// <summary>
/// Starts SetupPushNotifications without blocking and returns the handle that
/// EndSetupPushNotifications needs. It is hidden from IntelliSense by default in favour of
/// SetupPushNotificationsAsync.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginSetupPushNotifications(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginSetupPushNotifications(strChannelUri, notificationChannelURIExpiration, strInstallationID, strUserID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToDBResult EndSetupPushNotifications(System.IAsyncResult result) {
    // Completes the call begun by BeginSetupPushNotifications, blocking if it is still running. It
    // returns the service's TelmeToDBResult or throws the fault.
    return base.Channel.EndSetupPushNotifications(result);
}

/// <summary>
/// Unpacks the four values by position, matching the array built in SetupPushNotificationsAsync.
/// Index 0 is the channel URI, 1 the expiration, 2 the installation ID and 3 the user ID.
/// </summary>
private System.IAsyncResult OnBeginSetupPushNotifications(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strChannelUri = ((string)(inValues[0]));
    // An unboxing cast, so inValues[1] must be a boxed System.DateTime exactly; anything else
    // would throw InvalidCastException. The array built in SetupPushNotificationsAsync always puts
    // a DateTime there.
    System.DateTime notificationChannelURIExpiration = ((System.DateTime)(inValues[1]));
    string strInstallationID = ((string)(inValues[2]));
    string strUserID = ((string)(inValues[3]));
    return this.BeginSetupPushNotifications(strChannelUri, notificationChannelURIExpiration, strInstallationID, strUserID, callback, asyncState);
}

/// <summary>
/// Boxes the TelmeToDBResult into the single-element array that becomes e.Results for
/// SetupPushNotificationsCompletedEventArgs.
/// </summary>
private object[] OnEndSetupPushNotifications(System.IAsyncResult result) {
    TelmeToDBResult retVal = this.EndSetupPushNotifications(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raised through the captured synchronization context once the call ends, whether it succeeded or
/// failed. Nothing happens when SetupPushNotificationsCompleted has no handlers.
/// </summary>
private void OnSetupPushNotificationsCompleted(object state) {
    if ((this.SetupPushNotificationsCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        // The event args carry the result array, any exception from EndSetupPushNotifications, the
        // cancelled flag and the caller's userState.
        this.SetupPushNotificationsCompleted(this, new SetupPushNotificationsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void SetupPushNotificationsAsync(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID) {
    // Convenience overload that supplies a null userState.
    this.SetupPushNotificationsAsync(strChannelUri, notificationChannelURIExpiration, strInstallationID, strUserID, null);
}

/// <remarks/>
public void SetupPushNotificationsAsync(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID, object userState) {
    // The begin, end and completion delegates for this operation are cached in fields after their
    // first creation, one set per client instance.
    if ((this.onBeginSetupPushNotificationsDelegate == null)) {
        this.onBeginSetupPushNotificationsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSetupPushNotifications);
    }
    if ((this.onEndSetupPushNotificationsDelegate == null)) {
        this.onEndSetupPushNotificationsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSetupPushNotifications);
    }
    if ((this.onSetupPushNotificationsCompletedDelegate == null)) {
        this.onSetupPushNotificationsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetupPushNotificationsCompleted);
    }
    // The four arguments are stored in the order OnBeginSetupPushNotifications reads them. If a
    // parameter is reordered or added, both places must change together or the casts there will
    // fail.
    base.InvokeAsync(this.onBeginSetupPushNotificationsDelegate, new object[] {
                strChannelUri,
                notificationChannelURIExpiration,
                strInstallationID,
                strUserID}, this.onEndSetupPushNotificationsDelegate, this.onSetupPushNotificationsCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToDBResult OptimizeThumbnail(string strPackageID) {
    // Synchronous request for the service to act on the thumbnail of the package with this ID. It
    // waits for and returns the TelmeToDBResult.
    return base.Channel.OptimizeThumbnail(strPackageID);
}

/// <summary>
/// Begin half of the asynchronous pattern for OptimizeThumbnail. The returned IAsyncResult is the
/// token EndOptimizeThumbnail needs.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginOptimizeThumbnail(string strPackageID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginOptimizeThumbnail(strPackageID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToDBResult EndOptimizeThumbnail(System.IAsyncResult result) {
    // Collects the TelmeToDBResult of a started OptimizeThumbnail call, blocking if needed and
    // rethrowing any fault.
    return base.Channel.EndOptimizeThumbnail(result);
}

/// <summary>
/// Index 0 holds the package ID, placed there by OptimizeThumbnailAsync.
/// </summary>
private System.IAsyncResult OnBeginOptimizeThumbnail(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    return this.BeginOptimizeThumbnail(strPackageID, callback, asyncState);
}

/// <summary>
/// The one-element array is the shape InvokeAsync expects from an end delegate; its first entry is
/// the TelmeToDBResult.
/// </summary>
private object[] OnEndOptimizeThumbnail(System.IAsyncResult result) {
    TelmeToDBResult retVal = this.EndOptimizeThumbnail(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Delivers the outcome to OptimizeThumbnailCompleted subscribers on the captured context. It is
/// skipped entirely when there are none.
/// </summary>
private void OnOptimizeThumbnailCompleted(object state) {
    if ((this.OptimizeThumbnailCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.OptimizeThumbnailCompleted(this, new OptimizeThumbnailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void OptimizeThumbnailAsync(string strPackageID) {
    // Overload with a null userState.
    this.OptimizeThumbnailAsync(strPackageID, null);
}

/// <remarks/>
public void OptimizeThumbnailAsync(string strPackageID, object userState) {
    // Delegates are built lazily and reused across calls on the same client.
    if ((this.onBeginOptimizeThumbnailDelegate == null)) {
        this.onBeginOptimizeThumbnailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginOptimizeThumbnail);
    }
    if ((this.onEndOptimizeThumbnailDelegate == null)) {
        this.onEndOptimizeThumbnailDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndOptimizeThumbnail);
    }
    if ((this.onOptimizeThumbnailCompletedDelegate == null)) {
        this.onOptimizeThumbnailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOptimizeThumbnailCompleted);
    }
    // Single-argument array; the package ID must sit at index 0 to match OnBeginOptimizeThumbnail.
    base.InvokeAsync(this.onBeginOptimizeThumbnailDelegate, new object[] {
                strPackageID}, this.onEndOptimizeThumbnailDelegate, this.onOptimizeThumbnailCompletedDelegate, userState);
}
    
    /// <remarks/>
public string SendPackageToFacebookFriend(string strPackageID, string strFacebookFriendID) {
    // Blocking call that asks the service to send a package to a Facebook friend. It returns the
    // service's string reply unchanged.
    return base.Channel.SendPackageToFacebookFriend(strPackageID, strFacebookFriendID);
}

/// <summary>
/// Starts SendPackageToFacebookFriend asynchronously; pair it with EndSendPackageToFacebookFriend.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginSendPackageToFacebookFriend(string strPackageID, string strFacebookFriendID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginSendPackageToFacebookFriend(strPackageID, strFacebookFriendID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public string EndSendPackageToFacebookFriend(System.IAsyncResult result) {
    // Returns the string reply of the started call, or throws the fault it produced.
    return base.Channel.EndSendPackageToFacebookFriend(result);
}

/// <summary>
/// Reads the package ID from index 0 and the friend ID from index 1, the order
/// SendPackageToFacebookFriendAsync writes them in. Both are reference casts, so a null in either
/// slot passes through unchanged.
/// </summary>
private System.IAsyncResult OnBeginSendPackageToFacebookFriend(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    string strFacebookFriendID = ((string)(inValues[1]));
    return this.BeginSendPackageToFacebookFriend(strPackageID, strFacebookFriendID, callback, asyncState);
}

/// <summary>
/// Boxes the string reply into the result array passed on as e.Results.
/// </summary>
private object[] OnEndSendPackageToFacebookFriend(System.IAsyncResult result) {
    string retVal = this.EndSendPackageToFacebookFriend(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises SendPackageToFacebookFriendCompleted on the captured context, or does nothing without
/// subscribers.
/// </summary>
private void OnSendPackageToFacebookFriendCompleted(object state) {
    if ((this.SendPackageToFacebookFriendCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.SendPackageToFacebookFriendCompleted(this, new SendPackageToFacebookFriendCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void SendPackageToFacebookFriendAsync(string strPackageID, string strFacebookFriendID) {
    // Overload with a null userState.
    this.SendPackageToFacebookFriendAsync(strPackageID, strFacebookFriendID, null);
}

/// <remarks/>
public void SendPackageToFacebookFriendAsync(string strPackageID, string strFacebookFriendID, object userState) {
    // The delegate trio for this operation is created only on the first call from this client.
    if ((this.onBeginSendPackageToFacebookFriendDelegate == null)) {
        this.onBeginSendPackageToFacebookFriendDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginSendPackageToFacebookFriend);
    }
    if ((this.onEndSendPackageToFacebookFriendDelegate == null)) {
        this.onEndSendPackageToFacebookFriendDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndSendPackageToFacebookFriend);
    }
    if ((this.onSendPackageToFacebookFriendCompletedDelegate == null)) {
        this.onSendPackageToFacebookFriendCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendPackageToFacebookFriendCompleted);
    }
    // Package ID first, then friend ID. This order is the contract with
    // OnBeginSendPackageToFacebookFriend.
    base.InvokeAsync(this.onBeginSendPackageToFacebookFriendDelegate, new object[] {
                strPackageID,
                strFacebookFriendID}, this.onEndSendPackageToFacebookFriendDelegate, this.onSendPackageToFacebookFriendCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToPackage NewPackage(string strPackageID) {
    // Blocking call that returns the TelmeToPackage the service produces for the given package ID.
    return base.Channel.NewPackage(strPackageID);
}

/// <summary>
/// Begin half of NewPackage; finish with EndNewPackage.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginNewPackage(string strPackageID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginNewPackage(strPackageID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToPackage EndNewPackage(System.IAsyncResult result) {
    // Returns the TelmeToPackage from a started NewPackage call, or rethrows its fault.
    return base.Channel.EndNewPackage(result);
}

/// <summary>
/// The package ID is the only argument, at index 0.
/// </summary>
private System.IAsyncResult OnBeginNewPackage(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    return this.BeginNewPackage(strPackageID, callback, asyncState);
}

/// <summary>
/// Wraps the new TelmeToPackage for NewPackageCompletedEventArgs.
/// </summary>
private object[] OnEndNewPackage(System.IAsyncResult result) {
    TelmeToPackage retVal = this.EndNewPackage(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Fires NewPackageCompleted on the captured context when handlers exist.
/// </summary>
private void OnNewPackageCompleted(object state) {
    if ((this.NewPackageCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.NewPackageCompleted(this, new NewPackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void NewPackageAsync(string strPackageID) {
    // Overload with a null userState.
    this.NewPackageAsync(strPackageID, null);
}

/// <remarks/>
public void NewPackageAsync(string strPackageID, object userState) {
    // Delegates for NewPackage are cached per client after the first call.
    if ((this.onBeginNewPackageDelegate == null)) {
        this.onBeginNewPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginNewPackage);
    }
    if ((this.onEndNewPackageDelegate == null)) {
        this.onEndNewPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndNewPackage);
    }
    if ((this.onNewPackageCompletedDelegate == null)) {
        this.onNewPackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnNewPackageCompleted);
    }
    // Builds the one-element argument array read back by OnBeginNewPackage.
    base.InvokeAsync(this.onBeginNewPackageDelegate, new object[] {
                strPackageID}, this.onEndNewPackageDelegate, this.onNewPackageCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToPackage GetPackage(string strPackageID) {
    // Blocking fetch of the TelmeToPackage for the given ID.
    return base.Channel.GetPackage(strPackageID);
}

/// <summary>
/// Begin half of GetPackage; its IAsyncResult goes to EndGetPackage.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginGetPackage(string strPackageID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginGetPackage(strPackageID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToPackage EndGetPackage(System.IAsyncResult result) {
    // Completes GetPackage, returning the package or throwing the fault.
    return base.Channel.EndGetPackage(result);
}

/// <summary>
/// Unpacks the package ID from index 0.
/// </summary>
private System.IAsyncResult OnBeginGetPackage(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    return this.BeginGetPackage(strPackageID, callback, asyncState);
}

/// <summary>
/// Boxes the fetched package as the single result entry.
/// </summary>
private object[] OnEndGetPackage(System.IAsyncResult result) {
    TelmeToPackage retVal = this.EndGetPackage(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises GetPackageCompleted through the captured context when handlers are attached.
/// </summary>
private void OnGetPackageCompleted(object state) {
    if ((this.GetPackageCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.GetPackageCompleted(this, new GetPackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void GetPackageAsync(string strPackageID) {
    // Overload with a null userState.
    this.GetPackageAsync(strPackageID, null);
}

/// <remarks/>
public void GetPackageAsync(string strPackageID, object userState) {
    // First call creates and caches the GetPackage delegates; later calls reuse them.
    if ((this.onBeginGetPackageDelegate == null)) {
        this.onBeginGetPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackage);
    }
    if ((this.onEndGetPackageDelegate == null)) {
        this.onEndGetPackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackage);
    }
    if ((this.onGetPackageCompletedDelegate == null)) {
        this.onGetPackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackageCompleted);
    }
    // The package ID at index 0 matches what OnBeginGetPackage reads.
    base.InvokeAsync(this.onBeginGetPackageDelegate, new object[] {
                strPackageID}, this.onEndGetPackageDelegate, this.onGetPackageCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToPackage GetPackageWithStats(string strPackageID) {
    // Blocking fetch of a package through the GetPackageWithStats operation. It has the same
    // signature as GetPackage but maps to a separate service operation.
    return base.Channel.GetPackageWithStats(strPackageID);
}

/// <summary>
/// Begin half of GetPackageWithStats.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginGetPackageWithStats(string strPackageID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginGetPackageWithStats(strPackageID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToPackage EndGetPackageWithStats(System.IAsyncResult result) {
    // Completes GetPackageWithStats and returns the package or throws.
    return base.Channel.EndGetPackageWithStats(result);
}

/// <summary>
/// Package ID from index 0.
/// </summary>
private System.IAsyncResult OnBeginGetPackageWithStats(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    return this.BeginGetPackageWithStats(strPackageID, callback, asyncState);
}

/// <summary>
/// Single-entry result array for GetPackageWithStatsCompletedEventArgs.
/// </summary>
private object[] OnEndGetPackageWithStats(System.IAsyncResult result) {
    TelmeToPackage retVal = this.EndGetPackageWithStats(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises GetPackageWithStatsCompleted on the captured context if anyone listens.
/// </summary>
private void OnGetPackageWithStatsCompleted(object state) {
    if ((this.GetPackageWithStatsCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.GetPackageWithStatsCompleted(this, new GetPackageWithStatsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void GetPackageWithStatsAsync(string strPackageID) {
    // Overload with a null userState.
    this.GetPackageWithStatsAsync(strPackageID, null);
}

/// <remarks/>
public void GetPackageWithStatsAsync(string strPackageID, object userState) {
    // The GetPackageWithStats delegates are cached after first creation.
    if ((this.onBeginGetPackageWithStatsDelegate == null)) {
        this.onBeginGetPackageWithStatsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackageWithStats);
    }
    if ((this.onEndGetPackageWithStatsDelegate == null)) {
        this.onEndGetPackageWithStatsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackageWithStats);
    }
    if ((this.onGetPackageWithStatsCompletedDelegate == null)) {
        this.onGetPackageWithStatsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackageWithStatsCompleted);
    }
    // The package ID goes at index 0, matching OnBeginGetPackageWithStats.
    base.InvokeAsync(this.onBeginGetPackageWithStatsDelegate, new object[] {
                strPackageID}, this.onEndGetPackageWithStatsDelegate, this.onGetPackageWithStatsCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToPackage GetPackageEx(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist) {
    // Blocking fetch that passes the two flags to the service along with the package ID. What they
    // change in the reply is decided by the service.
    return base.Channel.GetPackageEx(strPackageID, bPopulateThread, bPopulatePlaylist);
}

/// <summary>
/// Begin half of GetPackageEx, taking the same ID and two flags.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginGetPackageEx(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginGetPackageEx(strPackageID, bPopulateThread, bPopulatePlaylist, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToPackage EndGetPackageEx(System.IAsyncResult result) {
    // Completes GetPackageEx, returning the package or rethrowing the fault.
    return base.Channel.EndGetPackageEx(result);
}

/// <summary>
/// Three positional values: package ID at 0, bPopulateThread at 1, bPopulatePlaylist at 2.
/// </summary>
private System.IAsyncResult OnBeginGetPackageEx(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    // Unboxing casts, so slots 1 and 2 must hold boxed bools. GetPackageExAsync guarantees this by
    // boxing its bool parameters.
    bool bPopulateThread = ((bool)(inValues[1]));
    bool bPopulatePlaylist = ((bool)(inValues[2]));
    return this.BeginGetPackageEx(strPackageID, bPopulateThread, bPopulatePlaylist, callback, asyncState);
}

/// <summary>
/// Wraps the returned package for GetPackageExCompletedEventArgs.
/// </summary>
private object[] OnEndGetPackageEx(System.IAsyncResult result) {
    TelmeToPackage retVal = this.EndGetPackageEx(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises GetPackageExCompleted on the captured context when subscribed.
/// </summary>
private void OnGetPackageExCompleted(object state) {
    if ((this.GetPackageExCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.GetPackageExCompleted(this, new GetPackageExCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void GetPackageExAsync(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist) {
    // Overload with a null userState that keeps both flags as given.
    this.GetPackageExAsync(strPackageID, bPopulateThread, bPopulatePlaylist, null);
}

/// <remarks/>
public void GetPackageExAsync(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist, object userState) {
    // GetPackageEx delegates are built once per client and reused.
    if ((this.onBeginGetPackageExDelegate == null)) {
        this.onBeginGetPackageExDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackageEx);
    }
    if ((this.onEndGetPackageExDelegate == null)) {
        this.onEndGetPackageExDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackageEx);
    }
    if ((this.onGetPackageExCompletedDelegate == null)) {
        this.onGetPackageExCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackageExCompleted);
    }
    // The two bools are boxed into the array in the order OnBeginGetPackageEx unpacks them.
    // Swapping them here would silently swap their meaning at the service.
    base.InvokeAsync(this.onBeginGetPackageExDelegate, new object[] {
                strPackageID,
                bPopulateThread,
                bPopulatePlaylist}, this.onEndGetPackageExDelegate, this.onGetPackageExCompletedDelegate, userState);
}
    
    /// <remarks/>
public string GetPackageEmailFormatQueryString(string strPackageID) {
    // Blocking call that returns the service's string for the given package ID without changing
    // it.
    return base.Channel.GetPackageEmailFormatQueryString(strPackageID);
}

/// <summary>
/// Begin half of GetPackageEmailFormatQueryString.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginGetPackageEmailFormatQueryString(string strPackageID, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginGetPackageEmailFormatQueryString(strPackageID, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public string EndGetPackageEmailFormatQueryString(System.IAsyncResult result) {
    // Returns the string from a started call, or throws its fault.
    return base.Channel.EndGetPackageEmailFormatQueryString(result);
}

/// <summary>
/// Package ID from index 0.
/// </summary>
private System.IAsyncResult OnBeginGetPackageEmailFormatQueryString(object[] inValues, System.AsyncCallback callback, object asyncState) {
    string strPackageID = ((string)(inValues[0]));
    return this.BeginGetPackageEmailFormatQueryString(strPackageID, callback, asyncState);
}

/// <summary>
/// Boxes the string result as the single entry in e.Results.
/// </summary>
private object[] OnEndGetPackageEmailFormatQueryString(System.IAsyncResult result) {
    string retVal = this.EndGetPackageEmailFormatQueryString(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises GetPackageEmailFormatQueryStringCompleted on the captured context when handlers exist.
/// </summary>
private void OnGetPackageEmailFormatQueryStringCompleted(object state) {
    if ((this.GetPackageEmailFormatQueryStringCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.GetPackageEmailFormatQueryStringCompleted(this, new GetPackageEmailFormatQueryStringCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void GetPackageEmailFormatQueryStringAsync(string strPackageID) {
    // Overload with a null userState.
    this.GetPackageEmailFormatQueryStringAsync(strPackageID, null);
}

/// <remarks/>
public void GetPackageEmailFormatQueryStringAsync(string strPackageID, object userState) {
    // These delegates are created lazily and cached per client.
    if ((this.onBeginGetPackageEmailFormatQueryStringDelegate == null)) {
        this.onBeginGetPackageEmailFormatQueryStringDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackageEmailFormatQueryString);
    }
    if ((this.onEndGetPackageEmailFormatQueryStringDelegate == null)) {
        this.onEndGetPackageEmailFormatQueryStringDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackageEmailFormatQueryString);
    }
    if ((this.onGetPackageEmailFormatQueryStringCompletedDelegate == null)) {
        this.onGetPackageEmailFormatQueryStringCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackageEmailFormatQueryStringCompleted);
    }
    // The one-element array carries the package ID to OnBeginGetPackageEmailFormatQueryString.
    base.InvokeAsync(this.onBeginGetPackageEmailFormatQueryStringDelegate, new object[] {
                strPackageID}, this.onEndGetPackageEmailFormatQueryStringDelegate, this.onGetPackageEmailFormatQueryStringCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToPackage[] GetPackages(int nLimit) {
    // Blocking call that passes nLimit to the service and returns the array of packages it sends
    // back. The proxy itself applies no bound or check to nLimit.
    return base.Channel.GetPackages(nLimit);
}

/// <summary>
/// Begin half of GetPackages.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginGetPackages(int nLimit, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginGetPackages(nLimit, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToPackage[] EndGetPackages(System.IAsyncResult result) {
    // Returns the package array from a started GetPackages call, or throws.
    return base.Channel.EndGetPackages(result);
}

/// <summary>
/// Unboxes nLimit from index 0; it must be a boxed int, which GetPackagesAsync ensures.
/// </summary>
private System.IAsyncResult OnBeginGetPackages(object[] inValues, System.AsyncCallback callback, object asyncState) {
    int nLimit = ((int)(inValues[0]));
    return this.BeginGetPackages(nLimit, callback, asyncState);
}

/// <summary>
/// The whole TelmeToPackage array becomes the single entry of the result array, not one entry per
/// package.
/// </summary>
private object[] OnEndGetPackages(System.IAsyncResult result) {
    TelmeToPackage[] retVal = this.EndGetPackages(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises GetPackagesCompleted on the captured context when subscribed.
/// </summary>
private void OnGetPackagesCompleted(object state) {
    if ((this.GetPackagesCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.GetPackagesCompleted(this, new GetPackagesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void GetPackagesAsync(int nLimit) {
    // Overload with a null userState.
    this.GetPackagesAsync(nLimit, null);
}

/// <remarks/>
public void GetPackagesAsync(int nLimit, object userState) {
    // GetPackages delegates are created on first use and kept for reuse.
    if ((this.onBeginGetPackagesDelegate == null)) {
        this.onBeginGetPackagesDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGetPackages);
    }
    if ((this.onEndGetPackagesDelegate == null)) {
        this.onEndGetPackagesDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGetPackages);
    }
    if ((this.onGetPackagesCompletedDelegate == null)) {
        this.onGetPackagesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPackagesCompleted);
    }
    // nLimit is boxed into index 0 for OnBeginGetPackages.
    base.InvokeAsync(this.onBeginGetPackagesDelegate, new object[] {
                nLimit}, this.onEndGetPackagesDelegate, this.onGetPackagesCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToDBResult UpdatePackage(TelmeToPackage package, bool bSend) {
    // Blocking call that sends the whole package object and the bSend flag to the service and
    // returns its TelmeToDBResult.
    return base.Channel.UpdatePackage(package, bSend);
}

/// <summary>
/// Begin half of UpdatePackage.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginUpdatePackage(TelmeToPackage package, bool bSend, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginUpdatePackage(package, bSend, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToDBResult EndUpdatePackage(System.IAsyncResult result) {
    // Completes UpdatePackage, returning the TelmeToDBResult or throwing.
    return base.Channel.EndUpdatePackage(result);
}

/// <summary>
/// Package at index 0, bSend at index 1; the bool is unboxed and must be a real bool.
/// </summary>
private System.IAsyncResult OnBeginUpdatePackage(object[] inValues, System.AsyncCallback callback, object asyncState) {
    TelmeToPackage package = ((TelmeToPackage)(inValues[0]));
    bool bSend = ((bool)(inValues[1]));
    return this.BeginUpdatePackage(package, bSend, callback, asyncState);
}

/// <summary>
/// Wraps the TelmeToDBResult for UpdatePackageCompletedEventArgs.
/// </summary>
private object[] OnEndUpdatePackage(System.IAsyncResult result) {
    TelmeToDBResult retVal = this.EndUpdatePackage(result);
    return new object[] {
            retVal};
}

/// <summary>
/// Raises UpdatePackageCompleted on the captured context if there are handlers.
/// </summary>
private void OnUpdatePackageCompleted(object state) {
    if ((this.UpdatePackageCompleted != null)) {
        System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
        this.UpdatePackageCompleted(this, new UpdatePackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
    }
}

/// <remarks/>
public void UpdatePackageAsync(TelmeToPackage package, bool bSend) {
    // Overload with a null userState.
    this.UpdatePackageAsync(package, bSend, null);
}

/// <remarks/>
public void UpdatePackageAsync(TelmeToPackage package, bool bSend, object userState) {
    // UpdatePackage delegates are cached per client after the first call.
    if ((this.onBeginUpdatePackageDelegate == null)) {
        this.onBeginUpdatePackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdatePackage);
    }
    if ((this.onEndUpdatePackageDelegate == null)) {
        this.onEndUpdatePackageDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdatePackage);
    }
    if ((this.onUpdatePackageCompletedDelegate == null)) {
        this.onUpdatePackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdatePackageCompleted);
    }
    // Package first, then bSend, matching the casts in OnBeginUpdatePackage.
    base.InvokeAsync(this.onBeginUpdatePackageDelegate, new object[] {
                package,
                bSend}, this.onEndUpdatePackageDelegate, this.onUpdatePackageCompletedDelegate, userState);
}
    
    /// <remarks/>
public TelmeToDBResult UpdatePackageWithBaseObject(TelmeToPackage package, TelmeToDBObject baseobject, bool bSend) {
    // Blocking call that sends the package, a separate TelmeToDBObject and the bSend flag together
    // in one request, and returns the TelmeToDBResult.
    return base.Channel.UpdatePackageWithBaseObject(package, baseobject, bSend);
}

/// <summary>
/// Begin half of UpdatePackageWithBaseObject, using the standard IAsyncResult pattern.
/// </summary>
[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public System.IAsyncResult BeginUpdatePackageWithBaseObject(TelmeToPackage package, TelmeToDBObject baseobject, bool bSend, System.AsyncCallback callback, object asyncState) {
    return base.Channel.BeginUpdatePackageWithBaseObject(package, baseobject, bSend, callback, asyncState);
}

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
public TelmeToDBResult EndUpdatePackageWithBaseObject(System.IAsyncResult result) {
    // Completes UpdatePackageWithBaseObject, blocking until done and returning the TelmeToDBResult
    // or rethrowing the fault.
    return base.Channel.EndUpdatePackageWithBaseObject(result);
}
    }
}

#pragma warning restore 1591
