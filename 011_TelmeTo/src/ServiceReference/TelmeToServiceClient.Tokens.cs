/*
 * Extends the TelmeToServiceClient WCF proxy with calls for email status updates, user and package
 * queries, token generation, validation and status checks, token generation for OAuth users, and
 * posting ratings and comments. Every operation has a Begin/End pair that forwards the
 * asynchronous pattern straight to Channel and an event-based Async method; all but
 * UpdateUserEmailStatus also have a blocking method. Each Async method hands
 * ClientBase.InvokeAsync a begin delegate, a positional argument array, an end delegate and a
 * completion callback. InvokeAsync runs the OnBegin method, which unpacks that array by index,
 * then the OnEnd method, which wraps the single result in an object[], then posts the OnCompleted
 * method, which raises the matching Completed event. The three delegates per operation are created
 * on first use and kept in instance fields.
 */
namespace TelmeTo.ServiceReference {
    using System;
    
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<ITelmeToService>, ITelmeToService {
        
        /// <summary>
        /// Passes the arguments straight to the channel; the callback runs when the reply arrives
        /// and must hand the IAsyncResult to EndUpdateUserEmailStatus to obtain the
        /// TelmeToDBResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateUserEmailStatus(string email, string notificationType, string smtpResponse, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginUpdateUserEmailStatus(email, notificationType, smtpResponse, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a call started by BeginUpdateUserEmailStatus; a fault or communication error
        /// from the call is thrown here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndUpdateUserEmailStatus(System.IAsyncResult result) {
            return Channel.EndUpdateUserEmailStatus(result);
        }
        
        /// <summary>
        /// Called by InvokeAsync with the array built in UpdateUserEmailStatusAsync, so these
        /// indexes must follow that array's order: email at 0, notificationType at 1, smtpResponse
        /// at 2.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateUserEmailStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string email = ((string)(inValues[0]));
            string notificationType = ((string)(inValues[1]));
            string smtpResponse = ((string)(inValues[2]));
            return this.BeginUpdateUserEmailStatus(email, notificationType, smtpResponse, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the one result in an array because ClientBase passes the end delegate's array on
        /// as e.Results.
        /// </summary>
        private object[] OnEndUpdateUserEmailStatus(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndUpdateUserEmailStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Posted by ClientBase once the call finishes; with no subscriber the result and any error
        /// are dropped.
        /// </summary>
        private void OnUpdateUserEmailStatusCompleted(object state) {
            if ((this.UpdateUserEmailStatusCompleted != null)) {
                // The state is the InvokeAsyncCompletedEventArgs built by ClientBase, carrying the
                // results, any error, the cancel flag and the caller's userState.
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateUserEmailStatusCompleted(this, new UpdateUserEmailStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the four-argument overload with a null userState.
        /// </summary>
        public void UpdateUserEmailStatusAsync(string email, string notificationType, string smtpResponse) {
            this.UpdateUserEmailStatusAsync(email, notificationType, smtpResponse, null);
        }
        
        /// <summary>
        /// Each delegate is created only when its field is null, so the first call builds all three
        /// and later calls reuse them.
        /// </summary>
        public void UpdateUserEmailStatusAsync(string email, string notificationType, string smtpResponse, object userState) {
            if ((this.onBeginUpdateUserEmailStatusDelegate == null)) {
                this.onBeginUpdateUserEmailStatusDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateUserEmailStatus);
            }
            if ((this.onEndUpdateUserEmailStatusDelegate == null)) {
                this.onEndUpdateUserEmailStatusDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUpdateUserEmailStatus);
            }
            if ((this.onUpdateUserEmailStatusCompletedDelegate == null)) {
                this.onUpdateUserEmailStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateUserEmailStatusCompleted);
            }
            // InvokeAsync returns before the service replies; the argument order here fixes the
            // indexes read in OnBeginUpdateUserEmailStatus.
            this.InvokeAsync(this.onBeginUpdateUserEmailStatusDelegate, new object[] {
                        email,
                        notificationType,
                        smtpResponse}, this.onEndUpdateUserEmailStatusDelegate, this.onUpdateUserEmailStatusCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocks the calling thread until the service replies; query and token are sent unchanged.
        /// </summary>
        public TelmeToUserDBResult UserQuery(string query, string token) {
            return Channel.UserQuery(query, token);
        }
        
        /// <summary>
        /// Starts the same request without blocking; EndUserQuery must be called with the returned
        /// IAsyncResult to obtain the TelmeToUserDBResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUserQuery(string query, string token, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginUserQuery(query, token, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToUserDBResult EndUserQuery(System.IAsyncResult result) {
            return Channel.EndUserQuery(result);
        }
        
        /// <summary>
        /// Index 0 holds query and index 1 holds token, matching the array built in UserQueryAsync.
        /// </summary>
        private System.IAsyncResult OnBeginUserQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string query = ((string)(inValues[0]));
            string token = ((string)(inValues[1]));
            return this.BeginUserQuery(query, token, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToUserDBResult becomes the only element of e.Results.
        /// </summary>
        private object[] OnEndUserQuery(System.IAsyncResult result) {
            TelmeToUserDBResult retVal = this.EndUserQuery(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUserQueryCompleted(object state) {
            // Skips the cast and the event entirely when nothing is subscribed to
            // UserQueryCompleted.
            if ((this.UserQueryCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UserQueryCompleted(this, new UserQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void UserQueryAsync(string query, string token) {
            this.UserQueryAsync(query, token, null);
        }
        
        /// <summary>
        /// The userState given here comes back unchanged as UserState on the completed event args,
        /// which lets a caller match replies when several queries are in flight.
        /// </summary>
        public void UserQueryAsync(string query, string token, object userState) {
            if ((this.onBeginUserQueryDelegate == null)) {
                this.onBeginUserQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginUserQuery);
            }
            if ((this.onEndUserQueryDelegate == null)) {
                this.onEndUserQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndUserQuery);
            }
            if ((this.onUserQueryCompletedDelegate == null)) {
                this.onUserQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUserQueryCompleted);
            }
            // Two-element array; its order must agree with OnBeginUserQuery.
            this.InvokeAsync(this.onBeginUserQueryDelegate, new object[] {
                        query,
                        token}, this.onEndUserQueryDelegate, this.onUserQueryCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; returns the service's TelmeToPackageDBResult for the query and token.
        /// </summary>
        public TelmeToPackageDBResult PackageQuery(string query, string token) {
            return Channel.PackageQuery(query, token);
        }
        
        /// <summary>
        /// Channel-level begin call; pairs with EndPackageQuery on the same IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPackageQuery(string query, string token, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginPackageQuery(query, token, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToPackageDBResult EndPackageQuery(System.IAsyncResult result) {
            return Channel.EndPackageQuery(result);
        }
        
        /// <summary>
        /// query comes from index 0 and token from index 1, the order PackageQueryAsync writes
        /// them.
        /// </summary>
        private System.IAsyncResult OnBeginPackageQuery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string query = ((string)(inValues[0]));
            string token = ((string)(inValues[1]));
            return this.BeginPackageQuery(query, token, callback, asyncState);
        }
        
        /// <summary>
        /// EndPackageQuery throws if the call failed; ClientBase then reports that exception as
        /// e.Error instead of results.
        /// </summary>
        private object[] OnEndPackageQuery(System.IAsyncResult result) {
            TelmeToPackageDBResult retVal = this.EndPackageQuery(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Converts the ClientBase state into PackageQueryCompletedEventArgs so handlers receive
        /// the typed event.
        /// </summary>
        private void OnPackageQueryCompleted(object state) {
            if ((this.PackageQueryCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.PackageQueryCompleted(this, new PackageQueryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PackageQueryAsync(string query, string token) {
            this.PackageQueryAsync(query, token, null);
        }
        
        /// <summary>
        /// Reuses cached begin, end and completion delegates after the first call, as the other
        /// Async methods do.
        /// </summary>
        public void PackageQueryAsync(string query, string token, object userState) {
            if ((this.onBeginPackageQueryDelegate == null)) {
                this.onBeginPackageQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginPackageQuery);
            }
            if ((this.onEndPackageQueryDelegate == null)) {
                this.onEndPackageQueryDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndPackageQuery);
            }
            if ((this.onPackageQueryCompletedDelegate == null)) {
                this.onPackageQueryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPackageQueryCompleted);
            }
            // Argument array for OnBeginPackageQuery: query first, token second.
            this.InvokeAsync(this.onBeginPackageQueryDelegate, new object[] {
                        query,
                        token}, this.onEndPackageQueryDelegate, this.onPackageQueryCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; sends emailOrId, installationId and returnUrl and returns the
        /// TelmeToToken from the service.
        /// </summary>
        public TelmeToToken GenerateToken(string emailOrId, string installationId, string returnUrl) {
            return Channel.GenerateToken(emailOrId, installationId, returnUrl);
        }
        
        /// <summary>
        /// Begin half of GenerateToken; EndGenerateToken on the returned IAsyncResult yields the
        /// TelmeToToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateToken(string emailOrId, string installationId, string returnUrl, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginGenerateToken(emailOrId, installationId, returnUrl, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToToken EndGenerateToken(System.IAsyncResult result) {
            return Channel.EndGenerateToken(result);
        }
        
        /// <summary>
        /// Three positional values: emailOrId at 0, installationId at 1, returnUrl at 2, as
        /// GenerateTokenAsync orders them.
        /// </summary>
        private System.IAsyncResult OnBeginGenerateToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string emailOrId = ((string)(inValues[0]));
            string installationId = ((string)(inValues[1]));
            string returnUrl = ((string)(inValues[2]));
            return this.BeginGenerateToken(emailOrId, installationId, returnUrl, callback, asyncState);
        }
        
        /// <summary>
        /// The single TelmeToToken is boxed into a one-element array.
        /// </summary>
        private object[] OnEndGenerateToken(System.IAsyncResult result) {
            TelmeToToken retVal = this.EndGenerateToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// GenerateTokenCompleted carries a TelmeToToken taken from e.Results[0].
        /// </summary>
        private void OnGenerateTokenCompleted(object state) {
            if ((this.GenerateTokenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateTokenCompleted(this, new GenerateTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the four-argument overload with a null userState.
        /// </summary>
        public void GenerateTokenAsync(string emailOrId, string installationId, string returnUrl) {
            this.GenerateTokenAsync(emailOrId, installationId, returnUrl, null);
        }
        
        /// <summary>
        /// Delegates are built lazily on first use and kept in their fields for every later call.
        /// </summary>
        public void GenerateTokenAsync(string emailOrId, string installationId, string returnUrl, object userState) {
            if ((this.onBeginGenerateTokenDelegate == null)) {
                this.onBeginGenerateTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGenerateToken);
            }
            if ((this.onEndGenerateTokenDelegate == null)) {
                this.onEndGenerateTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGenerateToken);
            }
            if ((this.onGenerateTokenCompletedDelegate == null)) {
                this.onGenerateTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateTokenCompleted);
            }
            // The array order here must stay in step with the indexes read in
            // OnBeginGenerateToken.
            this.InvokeAsync(this.onBeginGenerateTokenDelegate, new object[] {
                        emailOrId,
                        installationId,
                        returnUrl}, this.onEndGenerateTokenDelegate, this.onGenerateTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; sends the code with emailOrId and installationID and returns the
        /// service's TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult ValidateToken(string code, string emailOrId, string installationID) {
            return Channel.ValidateToken(code, emailOrId, installationID);
        }
        
        /// <summary>
        /// Begin half of ValidateToken; pairs with EndValidateToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginValidateToken(string code, string emailOrId, string installationID, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginValidateToken(code, emailOrId, installationID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndValidateToken(System.IAsyncResult result) {
            return Channel.EndValidateToken(result);
        }
        
        /// <summary>
        /// code at 0, emailOrId at 1, installationID at 2, matching ValidateTokenAsync.
        /// </summary>
        private System.IAsyncResult OnBeginValidateToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string code = ((string)(inValues[0]));
            string emailOrId = ((string)(inValues[1]));
            string installationID = ((string)(inValues[2]));
            return this.BeginValidateToken(code, emailOrId, installationID, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the TelmeToDBResult for e.Results.
        /// </summary>
        private object[] OnEndValidateToken(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndValidateToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises ValidateTokenCompleted only when a handler is attached.
        /// </summary>
        private void OnValidateTokenCompleted(object state) {
            if ((this.ValidateTokenCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.ValidateTokenCompleted(this, new ValidateTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ValidateTokenAsync(string code, string emailOrId, string installationID) {
            this.ValidateTokenAsync(code, emailOrId, installationID, null);
        }
        
        /// <summary>
        /// Lazy creation of the three delegates, then InvokeAsync with three arguments.
        /// </summary>
        public void ValidateTokenAsync(string code, string emailOrId, string installationID, object userState) {
            if ((this.onBeginValidateTokenDelegate == null)) {
                this.onBeginValidateTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginValidateToken);
            }
            if ((this.onEndValidateTokenDelegate == null)) {
                this.onEndValidateTokenDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndValidateToken);
            }
            if ((this.onValidateTokenCompletedDelegate == null)) {
                this.onValidateTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnValidateTokenCompleted);
            }
            // Order: code, emailOrId, installationID.
            this.InvokeAsync(this.onBeginValidateTokenDelegate, new object[] {
                        code,
                        emailOrId,
                        installationID}, this.onEndValidateTokenDelegate, this.onValidateTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; returns the service's bool for the four values.
        /// </summary>
        public bool IsTokenValid(string token, string emailOrId, string name, string installationID) {
            return Channel.IsTokenValid(token, emailOrId, name, installationID);
        }
        
        /// <summary>
        /// Begin half of IsTokenValid; EndIsTokenValid returns the bool.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIsTokenValid(string token, string emailOrId, string name, string installationID, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginIsTokenValid(token, emailOrId, name, installationID, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndIsTokenValid(System.IAsyncResult result) {
            return Channel.EndIsTokenValid(result);
        }
        
        /// <summary>
        /// Four positional values: token at 0, emailOrId at 1, name at 2, installationID at 3;
        /// swapping two strings here would still compile but send them in the wrong parameters.
        /// </summary>
        private System.IAsyncResult OnBeginIsTokenValid(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string token = ((string)(inValues[0]));
            string emailOrId = ((string)(inValues[1]));
            string name = ((string)(inValues[2]));
            string installationID = ((string)(inValues[3]));
            return this.BeginIsTokenValid(token, emailOrId, name, installationID, callback, asyncState);
        }
        
        /// <summary>
        /// The bool result is boxed into the array, so e.Results[0] holds a boxed bool such as
        /// true.
        /// </summary>
        private object[] OnEndIsTokenValid(System.IAsyncResult result) {
            bool retVal = this.EndIsTokenValid(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Builds IsTokenValidCompletedEventArgs from the ClientBase state and raises the event
        /// when subscribed.
        /// </summary>
        private void OnIsTokenValidCompleted(object state) {
            if ((this.IsTokenValidCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.IsTokenValidCompleted(this, new IsTokenValidCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the five-argument overload with a null userState.
        /// </summary>
        public void IsTokenValidAsync(string token, string emailOrId, string name, string installationID) {
            this.IsTokenValidAsync(token, emailOrId, name, installationID, null);
        }
        
        public void IsTokenValidAsync(string token, string emailOrId, string name, string installationID, object userState) {
            if ((this.onBeginIsTokenValidDelegate == null)) {
                this.onBeginIsTokenValidDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginIsTokenValid);
            }
            if ((this.onEndIsTokenValidDelegate == null)) {
                this.onEndIsTokenValidDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndIsTokenValid);
            }
            if ((this.onIsTokenValidCompletedDelegate == null)) {
                this.onIsTokenValidCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsTokenValidCompleted);
            }
            // Four-element array in the order OnBeginIsTokenValid reads it.
            this.InvokeAsync(this.onBeginIsTokenValidDelegate, new object[] {
                        token,
                        emailOrId,
                        name,
                        installationID}, this.onEndIsTokenValidDelegate, this.onIsTokenValidCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; returns a TelmeToToken for emailOrId and installationId.
        /// </summary>
        public TelmeToToken CheckTokenStatus(string emailOrId, string installationId) {
            return Channel.CheckTokenStatus(emailOrId, installationId);
        }
        
        /// <summary>
        /// Begin half of CheckTokenStatus; pairs with EndCheckTokenStatus.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckTokenStatus(string emailOrId, string installationId, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginCheckTokenStatus(emailOrId, installationId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToToken EndCheckTokenStatus(System.IAsyncResult result) {
            return Channel.EndCheckTokenStatus(result);
        }
        
        /// <summary>
        /// emailOrId at 0 and installationId at 1, matching CheckTokenStatusAsync.
        /// </summary>
        private System.IAsyncResult OnBeginCheckTokenStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string emailOrId = ((string)(inValues[0]));
            string installationId = ((string)(inValues[1]));
            return this.BeginCheckTokenStatus(emailOrId, installationId, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToToken becomes the only element of e.Results.
        /// </summary>
        private object[] OnEndCheckTokenStatus(System.IAsyncResult result) {
            TelmeToToken retVal = this.EndCheckTokenStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises CheckTokenStatusCompleted with the results, error, cancel flag and userState when
        /// a handler is attached.
        /// </summary>
        private void OnCheckTokenStatusCompleted(object state) {
            if ((this.CheckTokenStatusCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckTokenStatusCompleted(this, new CheckTokenStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckTokenStatusAsync(string emailOrId, string installationId) {
            this.CheckTokenStatusAsync(emailOrId, installationId, null);
        }
        
        /// <summary>
        /// Creates the three delegates on first use; later calls go straight to InvokeAsync.
        /// </summary>
        public void CheckTokenStatusAsync(string emailOrId, string installationId, object userState) {
            if ((this.onBeginCheckTokenStatusDelegate == null)) {
                this.onBeginCheckTokenStatusDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginCheckTokenStatus);
            }
            if ((this.onEndCheckTokenStatusDelegate == null)) {
                this.onEndCheckTokenStatusDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndCheckTokenStatus);
            }
            if ((this.onCheckTokenStatusCompletedDelegate == null)) {
                this.onCheckTokenStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckTokenStatusCompleted);
            }
            this.InvokeAsync(this.onBeginCheckTokenStatusDelegate, new object[] {
                        emailOrId,
                        installationId}, this.onEndCheckTokenStatusDelegate, this.onCheckTokenStatusCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; sends the user identity with the OAuth provider and token and returns a
        /// TelmeToToken.
        /// </summary>
        public TelmeToToken GenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken) {
            return Channel.GenerateTokenForOAuthUser(emailOrId, installationId, oauthProvider, oauthToken);
        }
        
        /// <summary>
        /// Begin half of GenerateTokenForOAuthUser; EndGenerateTokenForOAuthUser returns the
        /// TelmeToToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginGenerateTokenForOAuthUser(emailOrId, installationId, oauthProvider, oauthToken, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToToken EndGenerateTokenForOAuthUser(System.IAsyncResult result) {
            return Channel.EndGenerateTokenForOAuthUser(result);
        }
        
        /// <summary>
        /// Four positional strings: emailOrId, installationId, oauthProvider, oauthToken, indexed 0
        /// to 3 as GenerateTokenForOAuthUserAsync writes them.
        /// </summary>
        private System.IAsyncResult OnBeginGenerateTokenForOAuthUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string emailOrId = ((string)(inValues[0]));
            string installationId = ((string)(inValues[1]));
            string oauthProvider = ((string)(inValues[2]));
            string oauthToken = ((string)(inValues[3]));
            return this.BeginGenerateTokenForOAuthUser(emailOrId, installationId, oauthProvider, oauthToken, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the TelmeToToken for e.Results.
        /// </summary>
        private object[] OnEndGenerateTokenForOAuthUser(System.IAsyncResult result) {
            TelmeToToken retVal = this.EndGenerateTokenForOAuthUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GenerateTokenForOAuthUserCompleted when subscribed; otherwise the result is
        /// dropped.
        /// </summary>
        private void OnGenerateTokenForOAuthUserCompleted(object state) {
            if ((this.GenerateTokenForOAuthUserCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateTokenForOAuthUserCompleted(this, new GenerateTokenForOAuthUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateTokenForOAuthUserAsync(string emailOrId, string installationId, string oauthProvider, string oauthToken) {
            this.GenerateTokenForOAuthUserAsync(emailOrId, installationId, oauthProvider, oauthToken, null);
        }
        
        /// <summary>
        /// Lazily builds the delegates, then starts the call with a four-element array.
        /// </summary>
        public void GenerateTokenForOAuthUserAsync(string emailOrId, string installationId, string oauthProvider, string oauthToken, object userState) {
            if ((this.onBeginGenerateTokenForOAuthUserDelegate == null)) {
                this.onBeginGenerateTokenForOAuthUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginGenerateTokenForOAuthUser);
            }
            if ((this.onEndGenerateTokenForOAuthUserDelegate == null)) {
                this.onEndGenerateTokenForOAuthUserDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndGenerateTokenForOAuthUser);
            }
            if ((this.onGenerateTokenForOAuthUserCompletedDelegate == null)) {
                this.onGenerateTokenForOAuthUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateTokenForOAuthUserCompleted);
            }
            // This order must match the indexes read in OnBeginGenerateTokenForOAuthUser.
            this.InvokeAsync(this.onBeginGenerateTokenForOAuthUserDelegate, new object[] {
                        emailOrId,
                        installationId,
                        oauthProvider,
                        oauthToken}, this.onEndGenerateTokenForOAuthUserDelegate, this.onGenerateTokenForOAuthUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking form; sends one TelmeToRatingsAndComments object and returns the service's
        /// TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult PostRatingsAndComments(TelmeToRatingsAndComments telmeToRatingsAndComments) {
            return Channel.PostRatingsAndComments(telmeToRatingsAndComments);
        }
        
        /// <summary>
        /// Begin half of PostRatingsAndComments; pairs with EndPostRatingsAndComments.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPostRatingsAndComments(TelmeToRatingsAndComments telmeToRatingsAndComments, System.AsyncCallback callback, object asyncState) {
            return Channel.BeginPostRatingsAndComments(telmeToRatingsAndComments, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeToDBResult EndPostRatingsAndComments(System.IAsyncResult result) {
            return Channel.EndPostRatingsAndComments(result);
        }
        
        /// <summary>
        /// The array holds a single element, cast back to TelmeToRatingsAndComments.
        /// </summary>
        private System.IAsyncResult OnBeginPostRatingsAndComments(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeToRatingsAndComments telmeToRatingsAndComments = ((TelmeToRatingsAndComments)(inValues[0]));
            return this.BeginPostRatingsAndComments(telmeToRatingsAndComments, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the TelmeToDBResult for e.Results.
        /// </summary>
        private object[] OnEndPostRatingsAndComments(System.IAsyncResult result) {
            TelmeToDBResult retVal = this.EndPostRatingsAndComments(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises PostRatingsAndCommentsCompleted when a handler is attached.
        /// </summary>
        private void OnPostRatingsAndCommentsCompleted(object state) {
            if ((this.PostRatingsAndCommentsCompleted != null)) {
                System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.PostRatingsAndCommentsCompleted(this, new PostRatingsAndCommentsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the two-argument overload with a null userState.
        /// </summary>
        public void PostRatingsAndCommentsAsync(TelmeToRatingsAndComments telmeToRatingsAndComments) {
            this.PostRatingsAndCommentsAsync(telmeToRatingsAndComments, null);
        }
        
        /// <summary>
        /// Delegates are created on first use and reused for later calls.
        /// </summary>
        public void PostRatingsAndCommentsAsync(TelmeToRatingsAndComments telmeToRatingsAndComments, object userState) {
            if ((this.onBeginPostRatingsAndCommentsDelegate == null)) {
                this.onBeginPostRatingsAndCommentsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.BeginOperationDelegate(this.OnBeginPostRatingsAndComments);
            }
            if ((this.onEndPostRatingsAndCommentsDelegate == null)) {
                this.onEndPostRatingsAndCommentsDelegate = new System.ServiceModel.ClientBase<ITelmeToService>.EndOperationDelegate(this.OnEndPostRatingsAndComments);
            }
            if ((this.onPostRatingsAndCommentsCompletedDelegate == null)) {
                this.onPostRatingsAndCommentsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostRatingsAndCommentsCompleted);
            }
            // One-element argument array; InvokeAsync returns before the service replies.
            this.InvokeAsync(this.onBeginPostRatingsAndCommentsDelegate, new object[] {
                        telmeToRatingsAndComments}, this.onEndPostRatingsAndCommentsDelegate, this.onPostRatingsAndCommentsCompletedDelegate, userState);
        }
    }
}
