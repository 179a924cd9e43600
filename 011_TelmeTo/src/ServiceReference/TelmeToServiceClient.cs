/*
 * Calls the remote ITelmeToService operations through WCF's ClientBase, and offers each operation
 * shown here in three forms: a blocking call, a Begin/End pair and an event-based ...Async call.
 * Blocking and Begin/End calls go straight to base.Channel, the channel proxy ClientBase builds
 * for the endpoint chosen by the constructor. An ...Async call packs its arguments into an object
 * array and hands ClientBase.InvokeAsync three cached delegates. OnBeginX unpacks the array by
 * position and starts the Begin call, OnEndX wraps the End result in a one-element array, and
 * OnXCompleted builds the typed ...CompletedEventArgs and raises the matching ...Completed event.
 * The packing and unpacking sides must agree on array positions and types.
 */
namespace TelmeTo.ServiceReference {
    public partial class TelmeToServiceClient : System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>, TelmeTo.ServiceReference.ITelmeToService {
        
        /// <summary>
        /// Uses the single client endpoint configured for ITelmeToService in the application's
        /// configuration. ClientBase throws InvalidOperationException when there is no such
        /// endpoint, or more than one, so this form needs exactly one endpoint for the contract.
        /// </summary>
        public TelmeToServiceClient() {
        }
        
        /// <summary>
        /// Picks the client endpoint whose configuration name matches. This is the form to use when
        /// the configuration holds several endpoints for the same contract.
        /// </summary>
        public TelmeToServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Takes the binding and behaviors from the named endpoint but sends to remoteAddress
        /// instead of the configured address, so one set of settings can reach another host. The
        /// string is turned into an EndpointAddress, so it must parse as an absolute URI.
        /// </summary>
        public TelmeToServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Same as the string form, except the address is already an EndpointAddress. That type can
        /// carry an identity and headers as well as the URI.
        /// </summary>
        public TelmeToServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Needs no configuration file at all, because both the binding and the address come from
        /// code. For example, a BasicHttpBinding and an EndpointAddress can be built at run time
        /// and passed here.
        /// </summary>
        public TelmeToServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Raised by OnGetRatingsAndCommentsListCompleted when a GetRatingsAndCommentsListAsync
        /// call finishes, whether it succeeded, failed or was cancelled. A failed call still raises
        /// it, so handlers should look at e.Error before using the result.
        /// </summary>
        public event System.EventHandler<TelmeTo.ServiceReference.GetRatingsAndCommentsListCompletedEventArgs> GetRatingsAndCommentsListCompleted;
        
        /// <summary>
        /// Raised by OnGetDirectoryCompleted for each GetDirectoryAsync call. It is raised on
        /// failure as well as success, so e.Error must be checked first.
        /// </summary>
        public event System.EventHandler<TelmeTo.ServiceReference.GetDirectoryCompletedEventArgs> GetDirectoryCompleted;
        
        /// <summary>
        /// Subscribe before AddSiteAsync is called. OnAddSiteCompleted raises nothing when this
        /// event has no handlers at that moment, and the outcome of that call is then lost.
        /// </summary>
        public event System.EventHandler<TelmeTo.ServiceReference.AddSiteCompletedEventArgs> AddSiteCompleted;
        
        /// <summary>
        /// e.UserState carries the object given to UpdateRatingsAndCommentRecordAsync. One handler
        /// can use it to tell apart several calls that are running at the same time on this client.
        /// </summary>
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateRatingsAndCommentRecordCompletedEventArgs> UpdateRatingsAndCommentRecordCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.PostVoteCompletedEventArgs> PostVoteCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetVotesForPollCompletedEventArgs> GetVotesForPollCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ApproveManifestCompletedEventArgs> ApproveManifestCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendSystemPushNotificationCompletedEventArgs> SendSystemPushNotificationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendUserPushNotificationsCompletedEventArgs> SendUserPushNotificationsCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetChannelsForUserCompletedEventArgs> GetChannelsForUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.JoinMeetingCompletedEventArgs> JoinMeetingCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.StartMeetingCompletedEventArgs> StartMeetingCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.CreateMeetingCompletedEventArgs> CreateMeetingCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.CreateMeetingWithTokenCompletedEventArgs> CreateMeetingWithTokenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetAdCampaignCompletedEventArgs> GetAdCampaignCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateAdCampaignCompletedEventArgs> UpdateAdCampaignCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetAdCampaignListCompletedEventArgs> GetAdCampaignListCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.DeleteAdCampaignCompletedEventArgs> DeleteAdCampaignCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetAdCompletedEventArgs> GetAdCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.LinkAdCampaignCompletedEventArgs> LinkAdCampaignCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetAdImageCompletedEventArgs> GetAdImageCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetServiceCredentialsCompletedEventArgs> GetServiceCredentialsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.StoreWebRTCSignalCompletedEventArgs> StoreWebRTCSignalCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetWebRTCSignalCompletedEventArgs> GetWebRTCSignalCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.CalculateS3UsageCompletedEventArgs> CalculateS3UsageCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.ExecuteCommandCompletedEventArgs> ExecuteCommandCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.AcknowledgePushNotificationCompletedEventArgs> AcknowledgePushNotificationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendPushNotificationCompletedEventArgs> SendPushNotificationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SetupPushNotificationsCompletedEventArgs> SetupPushNotificationsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.OptimizeThumbnailCompletedEventArgs> OptimizeThumbnailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendPackageToFacebookFriendCompletedEventArgs> SendPackageToFacebookFriendCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.NewPackageCompletedEventArgs> NewPackageCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackageCompletedEventArgs> GetPackageCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackageWithStatsCompletedEventArgs> GetPackageWithStatsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackageExCompletedEventArgs> GetPackageExCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackageEmailFormatQueryStringCompletedEventArgs> GetPackageEmailFormatQueryStringCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackagesCompletedEventArgs> GetPackagesCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdatePackageCompletedEventArgs> UpdatePackageCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdatePackageWithBaseObjectCompletedEventArgs> UpdatePackageWithBaseObjectCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetDraveliaSendPayloadCompletedEventArgs> GetDraveliaSendPayloadCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ReportDraveliaLocalSendCompletedEventArgs> ReportDraveliaLocalSendCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.InitiatePackageDownloadCompletedEventArgs> InitiatePackageDownloadCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ResetPackageDownloadCompletedEventArgs> ResetPackageDownloadCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.CreatePackageCompletedEventArgs> CreatePackageCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SubmitPackageForConversionCompletedEventArgs> SubmitPackageForConversionCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.IsPackageConversionCompleteCompletedEventArgs> IsPackageConversionCompleteCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.TranscoderNotificationCompletedEventArgs> TranscoderNotificationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ZencoderNotificationCompletedEventArgs> ZencoderNotificationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.IncrementPackageClientViewsCompletedEventArgs> IncrementPackageClientViewsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ActivateUserCompletedEventArgs> ActivateUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.IsUserActivatedCompletedEventArgs> IsUserActivatedCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.OnlineSignUpCompletedEventArgs> OnlineSignUpCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SecureActSignupCompletedEventArgs> SecureActSignupCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SecureActOptOutCompletedEventArgs> SecureActOptOutCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SecureActOptInCompletedEventArgs> SecureActOptInCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.FilterIncomingEmailCompletedEventArgs> FilterIncomingEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.NewUserCompletedEventArgs> NewUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetUserChannelUpdatesCompletedEventArgs> GetUserChannelUpdatesCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendVerificationEmailCompletedEventArgs> SendVerificationEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetContactsCompletedEventArgs> GetContactsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetOutgoingPackagesCompletedEventArgs> GetOutgoingPackagesCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetUserCompletedEventArgs> GetUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.LogonAsFacebookCompletedEventArgs> LogonAsFacebookCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.LogonWithFacebookTokenCompletedEventArgs> LogonWithFacebookTokenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetContactCompletedEventArgs> GetContactCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetContactsForUserCompletedEventArgs> GetContactsForUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SearchUserPackagesForKeywordsCompletedEventArgs> SearchUserPackagesForKeywordsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackagesForUserCompletedEventArgs> GetPackagesForUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackagesForOnlineUserCompletedEventArgs> GetPackagesForOnlineUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetUsersCompletedEventArgs> GetUsersCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateUserCompletedEventArgs> UpdateUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateUserFieldsNoTimestampCompletedEventArgs> UpdateUserFieldsNoTimestampCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ResetUserAccountCompletedEventArgs> ResetUserAccountCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SetKeywordsCompletedEventArgs> SetKeywordsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateUserSubscriptionsForAllUsersCompletedEventArgs> UpdateUserSubscriptionsForAllUsersCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetInstallationCompletedEventArgs> GetInstallationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetInstallationsCompletedEventArgs> GetInstallationsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetInstallationsByEmailCompletedEventArgs> GetInstallationsByEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateInstallationCompletedEventArgs> UpdateInstallationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateInstallationWithBaseObjectCompletedEventArgs> UpdateInstallationWithBaseObjectCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendResetPasswordEmailCompletedEventArgs> SendResetPasswordEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendDownloadLinkCompletedEventArgs> SendDownloadLinkCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendInvitationCompletedEventArgs> SendInvitationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.QueueInvitationCompletedEventArgs> QueueInvitationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.QueueInvitationExCompletedEventArgs> QueueInvitationExCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.AddRecipientToPackageCompletedEventArgs> AddRecipientToPackageCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ForwardDraveliaCompletedEventArgs> ForwardDraveliaCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ReplyToDraveliaCompletedEventArgs> ReplyToDraveliaCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ChangePasswordCompletedEventArgs> ChangePasswordCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ChangePasswordUpdateNameCompletedEventArgs> ChangePasswordUpdateNameCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetItemNamesFromQueryCompletedEventArgs> GetItemNamesFromQueryCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.DeleteDatabaseItemCompletedEventArgs> DeleteDatabaseItemCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.PopulateDataCompletedEventArgs> PopulateDataCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendAdminEmailCompletedEventArgs> SendAdminEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendEmailCompletedEventArgs> SendEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendSubscriptionEmailCompletedEventArgs> SendSubscriptionEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RecordStatCompletedEventArgs> RecordStatCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RecordViewStatCompletedEventArgs> RecordViewStatCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RunNumericQueryCompletedEventArgs> RunNumericQueryCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetTableFromQueryWithTokenCompletedEventArgs> GetTableFromQueryWithTokenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetTableFromQueryCompletedEventArgs> GetTableFromQueryCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetNotificationEmailCompletedEventArgs> GetNotificationEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.LookupNotificationEmailCompletedEventArgs> LookupNotificationEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RecordNotificationEmailActionCompletedEventArgs> RecordNotificationEmailActionCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RecordViewerActionCompletedEventArgs> RecordViewerActionCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateNotificationEmailCompletedEventArgs> UpdateNotificationEmailCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateNotificationEmailActionCompletedEventArgs> UpdateNotificationEmailActionCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateNotificationEmailActionWithStatsCompletedEventArgs> UpdateNotificationEmailActionWithStatsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdatePackageFlagsCompletedEventArgs> UpdatePackageFlagsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetDownloadURLCompletedEventArgs> GetDownloadURLCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetYouTubeDataCompletedEventArgs> GetYouTubeDataCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.CreateMailChimpCampaignCompletedEventArgs> CreateMailChimpCampaignCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SubscribeToMitarenCompletedEventArgs> SubscribeToMitarenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SubscribeToChannelCompletedEventArgs> SubscribeToChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UnsubscribeFromChannelCompletedEventArgs> UnsubscribeFromChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UnsubscribeFromChannelWithCommentsCompletedEventArgs> UnsubscribeFromChannelWithCommentsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RegisterUserChannelCompletedEventArgs> RegisterUserChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UnregisterUserChannelCompletedEventArgs> UnregisterUserChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.IsChannelNameAvailableCompletedEventArgs> IsChannelNameAvailableCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetUserOwnedChannelsCompletedEventArgs> GetUserOwnedChannelsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetChannelsCompletedEventArgs> GetChannelsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetChannelDetailsCompletedEventArgs> GetChannelDetailsCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ChangeChannelOwnerCompletedEventArgs> ChangeChannelOwnerCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RenameChannelCompletedEventArgs> RenameChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetChannelCompletedEventArgs> GetChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateUserChannelCompletedEventArgs> UpdateUserChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetSubscriptionUpdatesCompletedEventArgs> GetSubscriptionUpdatesCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RemovePackageFromChannelCompletedEventArgs> RemovePackageFromChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackagesRemovedFromChannelCompletedEventArgs> GetPackagesRemovedFromChannelCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RestorePackageToChannelCompletedEventArgs> RestorePackageToChannelCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetStatsForReportCompletedEventArgs> GetStatsForReportCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendTestStatReportCompletedEventArgs> SendTestStatReportCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendSummaryUserReportCompletedEventArgs> SendSummaryUserReportCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendTestChannelUpdateCompletedEventArgs> SendTestChannelUpdateCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.DeactivateRecordCompletedEventArgs> DeactivateRecordCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ActivateRecordCompletedEventArgs> ActivateRecordCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.SendCorporateEmailFromTemplateCompletedEventArgs> SendCorporateEmailFromTemplateCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetAnalyticsReportCompletedEventArgs> GetAnalyticsReportCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.TweetURLCompletedEventArgs> TweetURLCompleted;

        public event System.EventHandler<TelmeTo.ServiceReference.GetUsersForRokuDeviceCompletedEventArgs> GetUsersForRokuDeviceCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.AssociateRokuDeviceWithUserCompletedEventArgs> AssociateRokuDeviceWithUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.RokuLogonCompletedEventArgs> RokuLogonCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetPackagesForRokuUserCompletedEventArgs> GetPackagesForRokuUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GetLocationCompletedEventArgs> GetLocationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateLocationCompletedEventArgs> UpdateLocationCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UpdateUserEmailStatusCompletedEventArgs> UpdateUserEmailStatusCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.UserQueryCompletedEventArgs> UserQueryCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.PackageQueryCompletedEventArgs> PackageQueryCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GenerateTokenCompletedEventArgs> GenerateTokenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.ValidateTokenCompletedEventArgs> ValidateTokenCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.IsTokenValidCompletedEventArgs> IsTokenValidCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.CheckTokenStatusCompletedEventArgs> CheckTokenStatusCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.GenerateTokenForOAuthUserCompletedEventArgs> GenerateTokenForOAuthUserCompleted;
        
        public event System.EventHandler<TelmeTo.ServiceReference.PostRatingsAndCommentsCompletedEventArgs> PostRatingsAndCommentsCompleted;

        /// <summary>
        /// This explicit interface member is where the call for this operation goes out, through
        /// base.Channel. It blocks until the reply or a fault arrives, and service faults and
        /// communication errors come out of it as exceptions.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToRatingsAndComments[] TelmeTo.ServiceReference.ITelmeToService.GetRatingsAndCommentsList(string channelOrUrl) {
            return base.Channel.GetRatingsAndCommentsList(channelOrUrl);
        }

        /// <summary>
        /// Goes through the explicit interface member above by casting this to ITelmeToService, not
        /// to base.Channel directly. That keeps the public method and the interface form on one
        /// code path.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToRatingsAndComments[] GetRatingsAndCommentsList(string channelOrUrl) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).GetRatingsAndCommentsList(channelOrUrl);
        }

        /// <summary>
        /// Begin/End follow the IAsyncResult pattern. The IAsyncResult returned here must be handed
        /// to EndGetRatingsAndCommentsList, usually inside callback, to collect the array or the
        /// exception. Unlike the Async form, callback is not marshalled to the caller's
        /// SynchronizationContext, so UI code must switch threads itself.
        /// EditorBrowsableState.Advanced hides this pair from IntelliSense by default.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetRatingsAndCommentsList(string channelOrUrl, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetRatingsAndCommentsList(channelOrUrl, callback, asyncState);
        }

        /// <summary>
        /// Blocks if the call is still running. A fault from the service is thrown here, not from
        /// BeginGetRatingsAndCommentsList.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToRatingsAndComments[] EndGetRatingsAndCommentsList(System.IAsyncResult result) {
            return base.Channel.EndGetRatingsAndCommentsList(result);
        }
        
        /// <summary>
        /// ClientBase.InvokeAsync calls this with the array packed by
        /// GetRatingsAndCommentsListAsync. callback and asyncState belong to ClientBase and are
        /// passed on unchanged, because ClientBase needs them to run OnEndGetRatingsAndCommentsList
        /// when the call finishes.
        /// </summary>
        private System.IAsyncResult OnBeginGetRatingsAndCommentsList(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 holds channelOrUrl, the only element GetRatingsAndCommentsListAsync packs. A
            // non-string value at this position would make the cast throw InvalidCastException.
            string channelOrUrl = ((string)(inValues[0]));
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).BeginGetRatingsAndCommentsList(channelOrUrl, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single return value in a one-element array. ClientBase stores that array as
        /// InvokeAsyncCompletedEventArgs.Results, which OnGetRatingsAndCommentsListCompleted passes
        /// to the typed event args. If the End call throws, ClientBase keeps the exception and
        /// reports it as e.Error instead.
        /// </summary>
        private object[] OnEndGetRatingsAndCommentsList(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToRatingsAndComments[] retVal = ((TelmeTo.ServiceReference.ITelmeToService)(this)).EndGetRatingsAndCommentsList(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase posts this callback through the SynchronizationContext that was current when
        /// GetRatingsAndCommentsListAsync was called. In a UI application the handlers therefore
        /// run on the UI thread, so they can touch controls.
        /// </summary>
        private void OnGetRatingsAndCommentsListCompleted(object state) {
            // With no subscribers at this moment, nothing is raised, and the result or error of
            // this call is dropped without notice.
            if ((this.GetRatingsAndCommentsListCompleted != null)) {
                // state is the InvokeAsyncCompletedEventArgs that ClientBase builds for this call.
                // It carries the Results array from OnEndGetRatingsAndCommentsList together with
                // Error, Cancelled and the caller's UserState.
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetRatingsAndCommentsListCompleted(this, new TelmeTo.ServiceReference.GetRatingsAndCommentsListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so e.UserState in the handler is null and cannot be used to
        /// tell calls apart.
        /// </summary>
        public void GetRatingsAndCommentsListAsync(string channelOrUrl) {
            this.GetRatingsAndCommentsListAsync(channelOrUrl, null);
        }
        
        public void GetRatingsAndCommentsListAsync(string channelOrUrl, object userState) {
            // Each of the three delegates is created on the first Async call and kept in a field.
            // Every later call on this client instance reuses them instead of allocating new ones.
            if ((this.onBeginGetRatingsAndCommentsListDelegate == null)) {
                this.onBeginGetRatingsAndCommentsListDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetRatingsAndCommentsList);
            }
            if ((this.onEndGetRatingsAndCommentsListDelegate == null)) {
                this.onEndGetRatingsAndCommentsListDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetRatingsAndCommentsList);
            }
            if ((this.onGetRatingsAndCommentsListCompletedDelegate == null)) {
                this.onGetRatingsAndCommentsListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRatingsAndCommentsListCompleted);
            }
            // Returns at once, and the outcome arrives later through
            // GetRatingsAndCommentsListCompleted. channelOrUrl goes in as inValues[0], so this
            // array must keep the order that OnBeginGetRatingsAndCommentsList reads.
            base.InvokeAsync(this.onBeginGetRatingsAndCommentsListDelegate, new object[] {
                        channelOrUrl}, this.onEndGetRatingsAndCommentsListDelegate, this.onGetRatingsAndCommentsListCompletedDelegate, userState);
        }

        /// <summary>
        /// Takes no input and returns the TelmeToSite array as the channel hands it back. No check
        /// is made here, so callers must be ready for a null or empty array.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToSite[] TelmeTo.ServiceReference.ITelmeToService.GetDirectory() {
            return base.Channel.GetDirectory();
        }
        
        /// <summary>
        /// Blocking call. It goes through the explicit interface member above, just as
        /// GetRatingsAndCommentsList does.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToSite[] GetDirectory() {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).GetDirectory();
        }

        /// <summary>
        /// Same IAsyncResult contract as BeginGetRatingsAndCommentsList, but with only callback and
        /// state, because the operation takes no arguments.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetDirectory(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDirectory(callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetDirectory. It blocks until the reply arrives
        /// and throws any fault from the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToSite[] EndGetDirectory(System.IAsyncResult result) {
            return base.Channel.EndGetDirectory(result);
        }
        
        /// <summary>
        /// inValues is null here, because GetDirectoryAsync passes null to InvokeAsync. Indexing it
        /// would throw NullReferenceException, so it is never read.
        /// </summary>
        private System.IAsyncResult OnBeginGetDirectory(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).BeginGetDirectory(callback, asyncState);
        }
        
        /// <summary>
        /// The site array, null included, becomes the only element of the Results array that
        /// reaches GetDirectoryCompletedEventArgs.
        /// </summary>
        private object[] OnEndGetDirectory(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToSite[] retVal = ((TelmeTo.ServiceReference.ITelmeToService)(this)).EndGetDirectory(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Same flow as OnGetRatingsAndCommentsListCompleted: it runs on the captured
        /// synchronization context and does nothing when GetDirectoryCompleted has no handlers.
        /// </summary>
        private void OnGetDirectoryCompleted(object state) {
            if ((this.GetDirectoryCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDirectoryCompleted(this, new TelmeTo.ServiceReference.GetDirectoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience form with a null userState.
        /// </summary>
        public void GetDirectoryAsync() {
            this.GetDirectoryAsync(null);
        }
        
        /// <summary>
        /// Several GetDirectoryAsync calls may run on one client before any of them finishes.
        /// Giving each call its own userState lets the handler match each GetDirectoryCompleted to
        /// the call that caused it.
        /// </summary>
        public void GetDirectoryAsync(object userState) {
            if ((this.onBeginGetDirectoryDelegate == null)) {
                this.onBeginGetDirectoryDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginGetDirectory);
            }
            if ((this.onEndGetDirectoryDelegate == null)) {
                this.onEndGetDirectoryDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndGetDirectory);
            }
            if ((this.onGetDirectoryCompletedDelegate == null)) {
                this.onGetDirectoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDirectoryCompleted);
            }
            // null stands for the empty argument list. That matches OnBeginGetDirectory, which
            // never looks at inValues.
            base.InvokeAsync(this.onBeginGetDirectoryDelegate, null, this.onEndGetDirectoryDelegate, this.onGetDirectoryCompletedDelegate, userState);
        }

        /// <summary>
        /// AddSite forwards to this explicit interface member, which sends the TelmeToSite over
        /// base.Channel and waits for the reply.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToDBResult TelmeTo.ServiceReference.ITelmeToService.AddSite(TelmeTo.ServiceReference.TelmeToSite site) {
            return base.Channel.AddSite(site);
        }
        
        /// <summary>
        /// This blocks until the service answers. The TelmeToDBResult is returned as the service
        /// sent it, with no check made on this side.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult AddSite(TelmeTo.ServiceReference.TelmeToSite site) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).AddSite(site);
        }

        /// <summary>
        /// Starts the AddSite call and returns at once. The TelmeToDBResult is fetched by passing
        /// the returned IAsyncResult to EndAddSite, and that End call throws if the call failed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddSite(TelmeTo.ServiceReference.TelmeToSite site, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddSite(site, callback, asyncState);
        }
        
        /// <summary>
        /// Throws any fault from the AddSite call and blocks until the reply has arrived.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndAddSite(System.IAsyncResult result) {
            return base.Channel.EndAddSite(result);
        }
        
        /// <summary>
        /// inValues[0] must be the TelmeToSite packed by AddSiteAsync. Any other type makes the
        /// cast throw.
        /// </summary>
        private System.IAsyncResult OnBeginAddSite(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToSite site = ((TelmeTo.ServiceReference.TelmeToSite)(inValues[0]));
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).BeginAddSite(site, callback, asyncState);
        }
        
        /// <summary>
        /// Whatever the End call returns, null included, is wrapped as the single element of the
        /// array that ClientBase stores as Results.
        /// </summary>
        private object[] OnEndAddSite(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = ((TelmeTo.ServiceReference.ITelmeToService)(this)).EndAddSite(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Builds AddSiteCompletedEventArgs from ClientBase's own outcome object. Results, Error,
        /// Cancelled and UserState are passed on exactly as ClientBase set them.
        /// </summary>
        private void OnAddSiteCompleted(object state) {
            if ((this.AddSiteCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddSiteCompleted(this, new TelmeTo.ServiceReference.AddSiteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience form with a null userState, so e.UserState is null in the AddSiteCompleted
        /// handler.
        /// </summary>
        public void AddSiteAsync(TelmeTo.ServiceReference.TelmeToSite site) {
            this.AddSiteAsync(site, null);
        }
        
        /// <summary>
        /// The outcome, a TelmeToDBResult, arrives through AddSiteCompleted. Service faults are
        /// reported in e.Error, not thrown.
        /// </summary>
        public void AddSiteAsync(TelmeTo.ServiceReference.TelmeToSite site, object userState) {
            // The delegates are created only on the first AddSiteAsync call and then reused for
            // the lifetime of this client.
            if ((this.onBeginAddSiteDelegate == null)) {
                this.onBeginAddSiteDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginAddSite);
            }
            if ((this.onEndAddSiteDelegate == null)) {
                this.onEndAddSiteDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndAddSite);
            }
            if ((this.onAddSiteCompletedDelegate == null)) {
                this.onAddSiteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddSiteCompleted);
            }
            // The site object is passed by position. OnBeginAddSite reads it back from index 0 and
            // casts it to TelmeToSite.
            base.InvokeAsync(this.onBeginAddSiteDelegate, new object[] {
                        site}, this.onEndAddSiteDelegate, this.onAddSiteCompletedDelegate, userState);
        }

        /// <summary>
        /// Both strings are passed to the channel unchanged. No check on id or action is made on
        /// this side, so empty or null values reach the service as they are.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToDBResult TelmeTo.ServiceReference.ITelmeToService.UpdateRatingsAndCommentRecord(string id, string action) {
            return base.Channel.UpdateRatingsAndCommentRecord(id, action);
        }
        
        /// <summary>
        /// Blocking form. It returns the TelmeToDBResult through the explicit interface member
        /// above.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToDBResult UpdateRatingsAndCommentRecord(string id, string action) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).UpdateRatingsAndCommentRecord(id, action);
        }

        /// <summary>
        /// Starts the update and returns at once. The caller must keep the IAsyncResult and pass it
        /// to EndUpdateRatingsAndCommentRecord to get the TelmeToDBResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateRatingsAndCommentRecord(string id, string action, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateRatingsAndCommentRecord(id, action, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndUpdateRatingsAndCommentRecord(System.IAsyncResult result) {
            return base.Channel.EndUpdateRatingsAndCommentRecord(result);
        }
        
        /// <summary>
        /// Both values are strings, so a mismatch in order would not throw. For example,
        /// UpdateRatingsAndCommentRecordAsync("42", "approve") packs "42" at index 0 and "approve"
        /// at index 1, giving id "42" and action "approve". If either side swapped the order,
        /// "approve" would be sent as the id, with no error on this side.
        /// </summary>
        private System.IAsyncResult OnBeginUpdateRatingsAndCommentRecord(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string id = ((string)(inValues[0]));
            string action = ((string)(inValues[1]));
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).BeginUpdateRatingsAndCommentRecord(id, action, callback, asyncState);
        }
        
        /// <summary>
        /// The TelmeToDBResult from the End call becomes Results[0] for
        /// UpdateRatingsAndCommentRecordCompletedEventArgs.
        /// </summary>
        private object[] OnEndUpdateRatingsAndCommentRecord(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = ((TelmeTo.ServiceReference.ITelmeToService)(this)).EndUpdateRatingsAndCommentRecord(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Does nothing when UpdateRatingsAndCommentRecordCompleted has no handlers. Otherwise it
        /// passes on ClientBase's outcome for this one call.
        /// </summary>
        private void OnUpdateRatingsAndCommentRecordCompleted(object state) {
            if ((this.UpdateRatingsAndCommentRecordCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateRatingsAndCommentRecordCompleted(this, new TelmeTo.ServiceReference.UpdateRatingsAndCommentRecordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience form with a null userState.
        /// </summary>
        public void UpdateRatingsAndCommentRecordAsync(string id, string action) {
            this.UpdateRatingsAndCommentRecordAsync(id, action, null);
        }
        
        public void UpdateRatingsAndCommentRecordAsync(string id, string action, object userState) {
            if ((this.onBeginUpdateRatingsAndCommentRecordDelegate == null)) {
                this.onBeginUpdateRatingsAndCommentRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginUpdateRatingsAndCommentRecord);
            }
            if ((this.onEndUpdateRatingsAndCommentRecordDelegate == null)) {
                this.onEndUpdateRatingsAndCommentRecordDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndUpdateRatingsAndCommentRecord);
            }
            if ((this.onUpdateRatingsAndCommentRecordCompletedDelegate == null)) {
                this.onUpdateRatingsAndCommentRecordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateRatingsAndCommentRecordCompleted);
            }
            // id goes in at index 0 and action at index 1, the same order that
            // OnBeginUpdateRatingsAndCommentRecord reads them back in.
            base.InvokeAsync(this.onBeginUpdateRatingsAndCommentRecordDelegate, new object[] {
                        id,
                        action}, this.onEndUpdateRatingsAndCommentRecordDelegate, this.onUpdateRatingsAndCommentRecordCompletedDelegate, userState);
        }

        /// <summary>
        /// The vote and the allowChange flag are passed to the channel unchanged. Neither is
        /// checked on this side.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToDBResult TelmeTo.ServiceReference.ITelmeToService.PostVote(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange) {
            return base.Channel.PostVote(vote, allowChange);
        }
        
        public TelmeTo.ServiceReference.TelmeToDBResult PostVote(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).PostVote(vote, allowChange);
        }

        /// <summary>
        /// Starts the vote call and returns an IAsyncResult. That IAsyncResult must later be handed
        /// to EndPostVote, which returns the TelmeToDBResult or throws the call's fault.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPostVote(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPostVote(vote, allowChange, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TelmeTo.ServiceReference.TelmeToDBResult EndPostVote(System.IAsyncResult result) {
            return base.Channel.EndPostVote(result);
        }
        
        /// <summary>
        /// Reads the arguments back in the order PostVoteAsync packed them: the TelmeToVote at
        /// index 0 and the flag at index 1.
        /// </summary>
        private System.IAsyncResult OnBeginPostVote(object[] inValues, System.AsyncCallback callback, object asyncState) {
            TelmeTo.ServiceReference.TelmeToVote vote = ((TelmeTo.ServiceReference.TelmeToVote)(inValues[0]));
            // allowChange was boxed when PostVoteAsync built the object array, and this cast
            // unboxes it. If index 1 held anything other than a bool, such as the string "true",
            // the cast would throw InvalidCastException.
            bool allowChange = ((bool)(inValues[1]));
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).BeginPostVote(vote, allowChange, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the TelmeToDBResult as the only element of the Results array that ClientBase hands
        /// to OnPostVoteCompleted.
        /// </summary>
        private object[] OnEndPostVote(System.IAsyncResult result) {
            TelmeTo.ServiceReference.TelmeToDBResult retVal = ((TelmeTo.ServiceReference.ITelmeToService)(this)).EndPostVote(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the synchronization context captured by PostVoteAsync. It does nothing when
        /// PostVoteCompleted has no handlers.
        /// </summary>
        private void OnPostVoteCompleted(object state) {
            if ((this.PostVoteCompleted != null)) {
                System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.InvokeAsyncCompletedEventArgs)(state));
                this.PostVoteCompleted(this, new TelmeTo.ServiceReference.PostVoteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience form with a null userState.
        /// </summary>
        public void PostVoteAsync(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange) {
            this.PostVoteAsync(vote, allowChange, null);
        }
        
        /// <summary>
        /// This is the event-based form of PostVote. The TelmeToDBResult arrives through
        /// PostVoteCompleted.
        /// </summary>
        public void PostVoteAsync(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange, object userState) {
            if ((this.onBeginPostVoteDelegate == null)) {
                this.onBeginPostVoteDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.BeginOperationDelegate(this.OnBeginPostVote);
            }
            if ((this.onEndPostVoteDelegate == null)) {
                this.onEndPostVoteDelegate = new System.ServiceModel.ClientBase<TelmeTo.ServiceReference.ITelmeToService>.EndOperationDelegate(this.OnEndPostVote);
            }
            if ((this.onPostVoteCompletedDelegate == null)) {
                this.onPostVoteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostVoteCompleted);
            }
            // vote goes in at index 0, and allowChange is boxed at index 1. Both positions must
            // match the casts in OnBeginPostVote.
            base.InvokeAsync(this.onBeginPostVoteDelegate, new object[] {
                        vote,
                        allowChange}, this.onEndPostVoteDelegate, this.onPostVoteCompletedDelegate, userState);
        }

        /// <summary>
        /// Returns the TelmeToVote array for pollId exactly as the channel hands it back. No null
        /// or empty check is made here.
        /// </summary>
        TelmeTo.ServiceReference.TelmeToVote[] TelmeTo.ServiceReference.ITelmeToService.GetVotesForPoll(string pollId) {
            return base.Channel.GetVotesForPoll(pollId);
        }
        
        /// <summary>
        /// Blocking form. It goes through the explicit interface member above, like the other
        /// operations in this client.
        /// </summary>
        public TelmeTo.ServiceReference.TelmeToVote[] GetVotesForPoll(string pollId) {
            return ((TelmeTo.ServiceReference.ITelmeToService)(this)).GetVotesForPoll(pollId);
        }
        
        /// <summary>
        /// Starts the fetch for pollId and returns at once. The callback runs on whatever thread
        /// completes the call, not on the caller's context. The returned IAsyncResult is what the
        /// matching End call needs to collect the votes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetVotesForPoll(string pollId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetVotesForPoll(pollId, callback, asyncState);
        }
    }
}
