#pragma warning disable 1591

namespace TelmeTo.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.ITelmeToService")]
    public interface ITelmeToService {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetRatingsAndCommentsList", ReplyAction="http://tempuri.org/ITelmeToService/GetRatingsAndCommentsListResponse")]
        TelmeTo.ServiceReference.TelmeToRatingsAndComments[] GetRatingsAndCommentsList(string channelOrUrl);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetRatingsAndCommentsList", ReplyAction="http://tempuri.org/ITelmeToService/GetRatingsAndCommentsListResponse")]
        System.IAsyncResult BeginGetRatingsAndCommentsList(string channelOrUrl, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToRatingsAndComments[] EndGetRatingsAndCommentsList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetDirectory", ReplyAction="http://tempuri.org/ITelmeToService/GetDirectoryResponse")]
        TelmeTo.ServiceReference.TelmeToSite[] GetDirectory();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetDirectory", ReplyAction="http://tempuri.org/ITelmeToService/GetDirectoryResponse")]
        System.IAsyncResult BeginGetDirectory(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToSite[] EndGetDirectory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/AddSite", ReplyAction="http://tempuri.org/ITelmeToService/AddSiteResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult AddSite(TelmeTo.ServiceReference.TelmeToSite site);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/AddSite", ReplyAction="http://tempuri.org/ITelmeToService/AddSiteResponse")]
        System.IAsyncResult BeginAddSite(TelmeTo.ServiceReference.TelmeToSite site, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndAddSite(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateRatingsAndCommentRecord", ReplyAction="http://tempuri.org/ITelmeToService/UpdateRatingsAndCommentRecordResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateRatingsAndCommentRecord(string id, string action);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateRatingsAndCommentRecord", ReplyAction="http://tempuri.org/ITelmeToService/UpdateRatingsAndCommentRecordResponse")]
        System.IAsyncResult BeginUpdateRatingsAndCommentRecord(string id, string action, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateRatingsAndCommentRecord(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/PostVote", ReplyAction="http://tempuri.org/ITelmeToService/PostVoteResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult PostVote(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/PostVote", ReplyAction="http://tempuri.org/ITelmeToService/PostVoteResponse")]
        System.IAsyncResult BeginPostVote(TelmeTo.ServiceReference.TelmeToVote vote, bool allowChange, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndPostVote(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetVotesForPoll", ReplyAction="http://tempuri.org/ITelmeToService/GetVotesForPollResponse")]
        TelmeTo.ServiceReference.TelmeToVote[] GetVotesForPoll(string pollId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetVotesForPoll", ReplyAction="http://tempuri.org/ITelmeToService/GetVotesForPollResponse")]
        System.IAsyncResult BeginGetVotesForPoll(string pollId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToVote[] EndGetVotesForPoll(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ApproveManifest", ReplyAction="http://tempuri.org/ITelmeToService/ApproveManifestResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ApproveManifest(string strUserId, TelmeTo.ServiceReference.TelmeToManifest manifest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ApproveManifest", ReplyAction="http://tempuri.org/ITelmeToService/ApproveManifestResponse")]
        System.IAsyncResult BeginApproveManifest(string strUserId, TelmeTo.ServiceReference.TelmeToManifest manifest, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndApproveManifest(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendSystemPushNotification", ReplyAction="http://tempuri.org/ITelmeToService/SendSystemPushNotificationResponse")]
        TelmeTo.ServiceReference.TelmeToPushNotification SendSystemPushNotification(string id, string message);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendSystemPushNotification", ReplyAction="http://tempuri.org/ITelmeToService/SendSystemPushNotificationResponse")]
        System.IAsyncResult BeginSendSystemPushNotification(string id, string message, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPushNotification EndSendSystemPushNotification(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendUserPushNotifications", ReplyAction="http://tempuri.org/ITelmeToService/SendUserPushNotificationsResponse")]
        TelmeTo.ServiceReference.TelmeToPushNotification[] SendUserPushNotifications(string id, string message);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendUserPushNotifications", ReplyAction="http://tempuri.org/ITelmeToService/SendUserPushNotificationsResponse")]
        System.IAsyncResult BeginSendUserPushNotifications(string id, string message, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPushNotification[] EndSendUserPushNotifications(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetChannelsForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelsForUserResponse")]
        TelmeTo.ServiceReference.TelmeToChannel[] GetChannelsForUser(string userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetChannelsForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelsForUserResponse")]
        System.IAsyncResult BeginGetChannelsForUser(string userId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel[] EndGetChannelsForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/JoinMeeting", ReplyAction="http://tempuri.org/ITelmeToService/JoinMeetingResponse")]
        TelmeTo.ServiceReference.TelmeToMeeting JoinMeeting(string meetingId, string userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/JoinMeeting", ReplyAction="http://tempuri.org/ITelmeToService/JoinMeetingResponse")]
        System.IAsyncResult BeginJoinMeeting(string meetingId, string userId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToMeeting EndJoinMeeting(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/StartMeeting", ReplyAction="http://tempuri.org/ITelmeToService/StartMeetingResponse")]
        TelmeTo.ServiceReference.TelmeToMeeting StartMeeting(string oneTimeCode, string meetingId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/StartMeeting", ReplyAction="http://tempuri.org/ITelmeToService/StartMeetingResponse")]
        System.IAsyncResult BeginStartMeeting(string oneTimeCode, string meetingId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToMeeting EndStartMeeting(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CreateMeeting", ReplyAction="http://tempuri.org/ITelmeToService/CreateMeetingResponse")]
        TelmeTo.ServiceReference.TelmeToMeeting CreateMeeting(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CreateMeeting", ReplyAction="http://tempuri.org/ITelmeToService/CreateMeetingResponse")]
        System.IAsyncResult BeginCreateMeeting(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToMeeting EndCreateMeeting(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CreateMeetingWithToken", ReplyAction="http://tempuri.org/ITelmeToService/CreateMeetingWithTokenResponse")]
        TelmeTo.ServiceReference.TelmeToMeeting CreateMeetingWithToken(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CreateMeetingWithToken", ReplyAction="http://tempuri.org/ITelmeToService/CreateMeetingWithTokenResponse")]
        System.IAsyncResult BeginCreateMeetingWithToken(string hostEmail, string[] recipientEmails, string topic, string agenda, System.DateTime startTime, int duration, string refreshToken, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToMeeting EndCreateMeetingWithToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/GetAdCampaignResponse")]
        TelmeTo.ServiceReference.TelmeToAdCampaign GetAdCampaign(string strCampaignID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/GetAdCampaignResponse")]
        System.IAsyncResult BeginGetAdCampaign(string strCampaignID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToAdCampaign EndGetAdCampaign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/UpdateAdCampaignResponse")]
        TelmeTo.ServiceReference.TelmeToAdCampaign UpdateAdCampaign(TelmeTo.ServiceReference.TelmeToAdCampaign campaign);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/UpdateAdCampaignResponse")]
        System.IAsyncResult BeginUpdateAdCampaign(TelmeTo.ServiceReference.TelmeToAdCampaign campaign, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToAdCampaign EndUpdateAdCampaign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetAdCampaignList", ReplyAction="http://tempuri.org/ITelmeToService/GetAdCampaignListResponse")]
        TelmeTo.ServiceReference.TelmeToAdCampaign[] GetAdCampaignList(string strPackageId, string strOwnerId, string strChannel, string strViewerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetAdCampaignList", ReplyAction="http://tempuri.org/ITelmeToService/GetAdCampaignListResponse")]
        System.IAsyncResult BeginGetAdCampaignList(string strPackageId, string strOwnerId, string strChannel, string strViewerId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToAdCampaign[] EndGetAdCampaignList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/DeleteAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/DeleteAdCampaignResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult DeleteAdCampaign(string campaignId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/DeleteAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/DeleteAdCampaignResponse")]
        System.IAsyncResult BeginDeleteAdCampaign(string campaignId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndDeleteAdCampaign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetAd", ReplyAction="http://tempuri.org/ITelmeToService/GetAdResponse")]
        TelmeTo.ServiceReference.TelmeToAd GetAd(string ID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetAd", ReplyAction="http://tempuri.org/ITelmeToService/GetAdResponse")]
        System.IAsyncResult BeginGetAd(string ID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToAd EndGetAd(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/LinkAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/LinkAdCampaignResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult LinkAdCampaign(string campaignID, string entityID, string entityType);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/LinkAdCampaign", ReplyAction="http://tempuri.org/ITelmeToService/LinkAdCampaignResponse")]
        System.IAsyncResult BeginLinkAdCampaign(string campaignID, string entityID, string entityType, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndLinkAdCampaign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetAdImage", ReplyAction="http://tempuri.org/ITelmeToService/GetAdImageResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult GetAdImage(string adID, string imageUrl, string ownerId, string campaignId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetAdImage", ReplyAction="http://tempuri.org/ITelmeToService/GetAdImageResponse")]
        System.IAsyncResult BeginGetAdImage(string adID, string imageUrl, string ownerId, string campaignId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndGetAdImage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetServiceCredentials", ReplyAction="http://tempuri.org/ITelmeToService/GetServiceCredentialsResponse")]
        TelmeTo.ServiceReference.ServiceCredentials GetServiceCredentials(string token, string emailOrId, string installationId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetServiceCredentials", ReplyAction="http://tempuri.org/ITelmeToService/GetServiceCredentialsResponse")]
        System.IAsyncResult BeginGetServiceCredentials(string token, string emailOrId, string installationId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.ServiceCredentials EndGetServiceCredentials(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/StoreWebRTCSignal", ReplyAction="http://tempuri.org/ITelmeToService/StoreWebRTCSignalResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult StoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/StoreWebRTCSignal", ReplyAction="http://tempuri.org/ITelmeToService/StoreWebRTCSignalResponse")]
        System.IAsyncResult BeginStoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndStoreWebRTCSignal(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetWebRTCSignal", ReplyAction="http://tempuri.org/ITelmeToService/GetWebRTCSignalResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult GetWebRTCSignal(string token, string emailOrId, string installationId, string signalId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetWebRTCSignal", ReplyAction="http://tempuri.org/ITelmeToService/GetWebRTCSignalResponse")]
        System.IAsyncResult BeginGetWebRTCSignal(string token, string emailOrId, string installationId, string signalId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndGetWebRTCSignal(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CalculateS3Usage", ReplyAction="http://tempuri.org/ITelmeToService/CalculateS3UsageResponse")]
        string CalculateS3Usage(string target);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CalculateS3Usage", ReplyAction="http://tempuri.org/ITelmeToService/CalculateS3UsageResponse")]
        System.IAsyncResult BeginCalculateS3Usage(string target, System.AsyncCallback callback, object asyncState);
        
        string EndCalculateS3Usage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ExecuteCommand", ReplyAction="http://tempuri.org/ITelmeToService/ExecuteCommandResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ExecuteCommand(string command, string parametersJson);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ExecuteCommand", ReplyAction="http://tempuri.org/ITelmeToService/ExecuteCommandResponse")]
        System.IAsyncResult BeginExecuteCommand(string command, string parametersJson, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndExecuteCommand(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/AcknowledgePushNotification", ReplyAction="http://tempuri.org/ITelmeToService/AcknowledgePushNotificationResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult AcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/AcknowledgePushNotification", ReplyAction="http://tempuri.org/ITelmeToService/AcknowledgePushNotificationResponse")]
        System.IAsyncResult BeginAcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum status, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndAcknowledgePushNotification(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendPushNotification", ReplyAction="http://tempuri.org/ITelmeToService/SendPushNotificationResponse")]
        TelmeTo.ServiceReference.TelmeToPushNotification SendPushNotification(TelmeTo.ServiceReference.TelmeToPushNotification pushNotification);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendPushNotification", ReplyAction="http://tempuri.org/ITelmeToService/SendPushNotificationResponse")]
        System.IAsyncResult BeginSendPushNotification(TelmeTo.ServiceReference.TelmeToPushNotification pushNotification, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPushNotification EndSendPushNotification(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SetupPushNotifications", ReplyAction="http://tempuri.org/ITelmeToService/SetupPushNotificationsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SetupPushNotifications(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SetupPushNotifications", ReplyAction="http://tempuri.org/ITelmeToService/SetupPushNotificationsResponse")]
        System.IAsyncResult BeginSetupPushNotifications(string strChannelUri, System.DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSetupPushNotifications(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/OptimizeThumbnail", ReplyAction="http://tempuri.org/ITelmeToService/OptimizeThumbnailResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult OptimizeThumbnail(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/OptimizeThumbnail", ReplyAction="http://tempuri.org/ITelmeToService/OptimizeThumbnailResponse")]
        System.IAsyncResult BeginOptimizeThumbnail(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndOptimizeThumbnail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendPackageToFacebookFriend", ReplyAction="http://tempuri.org/ITelmeToService/SendPackageToFacebookFriendResponse")]
        string SendPackageToFacebookFriend(string strPackageID, string strFacebookFriendID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendPackageToFacebookFriend", ReplyAction="http://tempuri.org/ITelmeToService/SendPackageToFacebookFriendResponse")]
        System.IAsyncResult BeginSendPackageToFacebookFriend(string strPackageID, string strFacebookFriendID, System.AsyncCallback callback, object asyncState);
        
        string EndSendPackageToFacebookFriend(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/NewPackage", ReplyAction="http://tempuri.org/ITelmeToService/NewPackageResponse")]
        TelmeTo.ServiceReference.TelmeToPackage NewPackage(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/NewPackage", ReplyAction="http://tempuri.org/ITelmeToService/NewPackageResponse")]
        System.IAsyncResult BeginNewPackage(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage EndNewPackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackage", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageResponse")]
        TelmeTo.ServiceReference.TelmeToPackage GetPackage(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackage", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageResponse")]
        System.IAsyncResult BeginGetPackage(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage EndGetPackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackageWithStats", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageWithStatsResponse")]
        TelmeTo.ServiceReference.TelmeToPackage GetPackageWithStats(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackageWithStats", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageWithStatsResponse")]
        System.IAsyncResult BeginGetPackageWithStats(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage EndGetPackageWithStats(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackageEx", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageExResponse")]
        TelmeTo.ServiceReference.TelmeToPackage GetPackageEx(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackageEx", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageExResponse")]
        System.IAsyncResult BeginGetPackageEx(string strPackageID, bool bPopulateThread, bool bPopulatePlaylist, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage EndGetPackageEx(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackageEmailFormatQueryString", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageEmailFormatQueryStringResponse")]
        string GetPackageEmailFormatQueryString(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackageEmailFormatQueryString", ReplyAction="http://tempuri.org/ITelmeToService/GetPackageEmailFormatQueryStringResponse")]
        System.IAsyncResult BeginGetPackageEmailFormatQueryString(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        string EndGetPackageEmailFormatQueryString(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackages", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesResponse")]
        TelmeTo.ServiceReference.TelmeToPackage[] GetPackages(int nLimit);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackages", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesResponse")]
        System.IAsyncResult BeginGetPackages(int nLimit, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage[] EndGetPackages(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdatePackage", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdatePackage(TelmeTo.ServiceReference.TelmeToPackage package, bool bSend);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdatePackage", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageResponse")]
        System.IAsyncResult BeginUpdatePackage(TelmeTo.ServiceReference.TelmeToPackage package, bool bSend, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdatePackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdatePackageWithBaseObject", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageWithBaseObjectResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdatePackageWithBaseObject(TelmeTo.ServiceReference.TelmeToPackage package, TelmeTo.ServiceReference.TelmeToDBObject baseobject, bool bSend);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdatePackageWithBaseObject", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageWithBaseObjectResponse")]
        System.IAsyncResult BeginUpdatePackageWithBaseObject(TelmeTo.ServiceReference.TelmeToPackage package, TelmeTo.ServiceReference.TelmeToDBObject baseobject, bool bSend, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdatePackageWithBaseObject(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetVeamSendPayload", ReplyAction="http://tempuri.org/ITelmeToService/GetVeamSendPayloadResponse")]
        TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem[] GetDraveliaSendPayload(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetVeamSendPayload", ReplyAction="http://tempuri.org/ITelmeToService/GetVeamSendPayloadResponse")]
        System.IAsyncResult BeginGetDraveliaSendPayload(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem[] EndGetDraveliaSendPayload(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ReportVeamLocalSend", ReplyAction="http://tempuri.org/ITelmeToService/ReportVeamLocalSendResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ReportDraveliaLocalSend(string strPackageID, string[] failedRecipientIDs, string strClientSummary);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ReportVeamLocalSend", ReplyAction="http://tempuri.org/ITelmeToService/ReportVeamLocalSendResponse")]
        System.IAsyncResult BeginReportDraveliaLocalSend(string strPackageID, string[] failedRecipientIDs, string strClientSummary, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndReportDraveliaLocalSend(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/InitiatePackageDownload", ReplyAction="http://tempuri.org/ITelmeToService/InitiatePackageDownloadResponse")]
        string InitiatePackageDownload(string strPackageID, string strUserID, string strInstallationID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/InitiatePackageDownload", ReplyAction="http://tempuri.org/ITelmeToService/InitiatePackageDownloadResponse")]
        System.IAsyncResult BeginInitiatePackageDownload(string strPackageID, string strUserID, string strInstallationID, System.AsyncCallback callback, object asyncState);
        
        string EndInitiatePackageDownload(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ResetPackageDownload", ReplyAction="http://tempuri.org/ITelmeToService/ResetPackageDownloadResponse")]
        string ResetPackageDownload(string strPackageID, string strUserID, string strInstallationID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ResetPackageDownload", ReplyAction="http://tempuri.org/ITelmeToService/ResetPackageDownloadResponse")]
        System.IAsyncResult BeginResetPackageDownload(string strPackageID, string strUserID, string strInstallationID, System.AsyncCallback callback, object asyncState);
        
        string EndResetPackageDownload(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CreatePackage", ReplyAction="http://tempuri.org/ITelmeToService/CreatePackageResponse")]
        TelmeTo.ServiceReference.TelmeToPackage CreatePackage(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CreatePackage", ReplyAction="http://tempuri.org/ITelmeToService/CreatePackageResponse")]
        System.IAsyncResult BeginCreatePackage(string strFrom, string strTo, string strSubject, string strTag, string strPlayListItem, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage EndCreatePackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SubmitPackageForConversion", ReplyAction="http://tempuri.org/ITelmeToService/SubmitPackageForConversionResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SubmitPackageForConversion(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SubmitPackageForConversion", ReplyAction="http://tempuri.org/ITelmeToService/SubmitPackageForConversionResponse")]
        System.IAsyncResult BeginSubmitPackageForConversion(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSubmitPackageForConversion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/IsPackageConversionComplete", ReplyAction="http://tempuri.org/ITelmeToService/IsPackageConversionCompleteResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult IsPackageConversionComplete(string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/IsPackageConversionComplete", ReplyAction="http://tempuri.org/ITelmeToService/IsPackageConversionCompleteResponse")]
        System.IAsyncResult BeginIsPackageConversionComplete(string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndIsPackageConversionComplete(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/TranscoderNotification", ReplyAction="http://tempuri.org/ITelmeToService/TranscoderNotificationResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult TranscoderNotification(string strKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/TranscoderNotification", ReplyAction="http://tempuri.org/ITelmeToService/TranscoderNotificationResponse")]
        System.IAsyncResult BeginTranscoderNotification(string strKey, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndTranscoderNotification(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ZencoderNotification", ReplyAction="http://tempuri.org/ITelmeToService/ZencoderNotificationResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ZencoderNotification(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ZencoderNotification", ReplyAction="http://tempuri.org/ITelmeToService/ZencoderNotificationResponse")]
        System.IAsyncResult BeginZencoderNotification(string strJobID, string strInputURL, string strOutputURL, string strOutputID, string strState, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndZencoderNotification(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/IncrementPackageClientViews", ReplyAction="http://tempuri.org/ITelmeToService/IncrementPackageClientViewsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult IncrementPackageClientViews(string strPackageID, string strUserID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/IncrementPackageClientViews", ReplyAction="http://tempuri.org/ITelmeToService/IncrementPackageClientViewsResponse")]
        System.IAsyncResult BeginIncrementPackageClientViews(string strPackageID, string strUserID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndIncrementPackageClientViews(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ActivateUser", ReplyAction="http://tempuri.org/ITelmeToService/ActivateUserResponse")]
        string ActivateUser(string strUserID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ActivateUser", ReplyAction="http://tempuri.org/ITelmeToService/ActivateUserResponse")]
        System.IAsyncResult BeginActivateUser(string strUserID, System.AsyncCallback callback, object asyncState);
        
        string EndActivateUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/IsUserActivated", ReplyAction="http://tempuri.org/ITelmeToService/IsUserActivatedResponse")]
        string IsUserActivated(string strUserID, string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/IsUserActivated", ReplyAction="http://tempuri.org/ITelmeToService/IsUserActivatedResponse")]
        System.IAsyncResult BeginIsUserActivated(string strUserID, string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndIsUserActivated(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/OnlineSignUp", ReplyAction="http://tempuri.org/ITelmeToService/OnlineSignUpResponse")]
        string OnlineSignUp(string strEmailAddress, string strSignupType);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/OnlineSignUp", ReplyAction="http://tempuri.org/ITelmeToService/OnlineSignUpResponse")]
        System.IAsyncResult BeginOnlineSignUp(string strEmailAddress, string strSignupType, System.AsyncCallback callback, object asyncState);
        
        string EndOnlineSignUp(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SecureActSignup", ReplyAction="http://tempuri.org/ITelmeToService/SecureActSignupResponse")]
        string SecureActSignup(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SecureActSignup", ReplyAction="http://tempuri.org/ITelmeToService/SecureActSignupResponse")]
        System.IAsyncResult BeginSecureActSignup(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndSecureActSignup(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SecureActOptOut", ReplyAction="http://tempuri.org/ITelmeToService/SecureActOptOutResponse")]
        string SecureActOptOut(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SecureActOptOut", ReplyAction="http://tempuri.org/ITelmeToService/SecureActOptOutResponse")]
        System.IAsyncResult BeginSecureActOptOut(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndSecureActOptOut(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SecureActOptIn", ReplyAction="http://tempuri.org/ITelmeToService/SecureActOptInResponse")]
        string SecureActOptIn(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SecureActOptIn", ReplyAction="http://tempuri.org/ITelmeToService/SecureActOptInResponse")]
        System.IAsyncResult BeginSecureActOptIn(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndSecureActOptIn(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/FilterIncomingEmail", ReplyAction="http://tempuri.org/ITelmeToService/FilterIncomingEmailResponse")]
        string FilterIncomingEmail(string strRecipient, string strMessageId, string strTimestamp);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/FilterIncomingEmail", ReplyAction="http://tempuri.org/ITelmeToService/FilterIncomingEmailResponse")]
        System.IAsyncResult BeginFilterIncomingEmail(string strRecipient, string strMessageId, string strTimestamp, System.AsyncCallback callback, object asyncState);
        
        string EndFilterIncomingEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/NewUser", ReplyAction="http://tempuri.org/ITelmeToService/NewUserResponse")]
        string NewUser(string strEmailAddress, string strPassword, string strName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/NewUser", ReplyAction="http://tempuri.org/ITelmeToService/NewUserResponse")]
        System.IAsyncResult BeginNewUser(string strEmailAddress, string strPassword, string strName, System.AsyncCallback callback, object asyncState);
        
        string EndNewUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetUserChannelUpdates", ReplyAction="http://tempuri.org/ITelmeToService/GetUserChannelUpdatesResponse")]
        TelmeTo.ServiceReference.TelmeToUser GetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetUserChannelUpdates", ReplyAction="http://tempuri.org/ITelmeToService/GetUserChannelUpdatesResponse")]
        System.IAsyncResult BeginGetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);

        TelmeTo.ServiceReference.TelmeToUser EndGetUserChannelUpdates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendVerificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendVerificationEmailResponse")]
        string SendVerificationEmail(string strEmail, string strNewEmail);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendVerificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendVerificationEmailResponse")]
        System.IAsyncResult BeginSendVerificationEmail(string strEmail, string strNewEmail, System.AsyncCallback callback, object asyncState);
        
        string EndSendVerificationEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetContacts", ReplyAction="http://tempuri.org/ITelmeToService/GetContactsResponse")]
        TelmeTo.ServiceReference.TelmeToUser GetContacts(string strEmailAddressOrID, string strPassword);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetContacts", ReplyAction="http://tempuri.org/ITelmeToService/GetContactsResponse")]
        System.IAsyncResult BeginGetContacts(string strEmailAddressOrID, string strPassword, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndGetContacts(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetOutgoingPackages", ReplyAction="http://tempuri.org/ITelmeToService/GetOutgoingPackagesResponse")]
        TelmeTo.ServiceReference.TelmeToUser GetOutgoingPackages(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetOutgoingPackages", ReplyAction="http://tempuri.org/ITelmeToService/GetOutgoingPackagesResponse")]
        System.IAsyncResult BeginGetOutgoingPackages(string strEmailAddressOrID, string strPassword, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndGetOutgoingPackages(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetUser", ReplyAction="http://tempuri.org/ITelmeToService/GetUserResponse")]
        TelmeTo.ServiceReference.TelmeToUser GetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetUser", ReplyAction="http://tempuri.org/ITelmeToService/GetUserResponse")]
        System.IAsyncResult BeginGetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndGetUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/LogonAsFacebook", ReplyAction="http://tempuri.org/ITelmeToService/LogonAsFacebookResponse")]
        TelmeTo.ServiceReference.TelmeToUser LogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/LogonAsFacebook", ReplyAction="http://tempuri.org/ITelmeToService/LogonAsFacebookResponse")]
        System.IAsyncResult BeginLogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndLogonAsFacebook(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/LogonWithFacebookToken", ReplyAction="http://tempuri.org/ITelmeToService/LogonWithFacebookTokenResponse")]
        TelmeTo.ServiceReference.TelmeToUser LogonWithFacebookToken(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/LogonWithFacebookToken", ReplyAction="http://tempuri.org/ITelmeToService/LogonWithFacebookTokenResponse")]
        System.IAsyncResult BeginLogonWithFacebookToken(string strToken, string strEmailAddress, string strFacebookID, string strInstallationID, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndLogonWithFacebookToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetContact", ReplyAction="http://tempuri.org/ITelmeToService/GetContactResponse")]
        TelmeTo.ServiceReference.TelmeToUser GetContact(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetContact", ReplyAction="http://tempuri.org/ITelmeToService/GetContactResponse")]
        System.IAsyncResult BeginGetContact(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndGetContact(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetContactsForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetContactsForUserResponse")]
        TelmeTo.ServiceReference.TelmeToUser[] GetContactsForUser(string strEmailAddress, string strAdminPassword);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetContactsForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetContactsForUserResponse")]
        System.IAsyncResult BeginGetContactsForUser(string strEmailAddress, string strAdminPassword, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser[] EndGetContactsForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SearchUserPackagesForKeywords", ReplyAction="http://tempuri.org/ITelmeToService/SearchUserPackagesForKeywordsResponse")]
        TelmeTo.ServiceReference.TelmeToPackage[] SearchUserPackagesForKeywords(string strUserID, string strKeywords);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SearchUserPackagesForKeywords", ReplyAction="http://tempuri.org/ITelmeToService/SearchUserPackagesForKeywordsResponse")]
        System.IAsyncResult BeginSearchUserPackagesForKeywords(string strUserID, string strKeywords, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage[] EndSearchUserPackagesForKeywords(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackagesForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForUserResponse")]
        TelmeTo.ServiceReference.TelmeToManifest GetPackagesForUser(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackagesForUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForUserResponse")]
        System.IAsyncResult BeginGetPackagesForUser(string strUserID, string strPassword, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToManifest EndGetPackagesForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackagesForOnlineUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForOnlineUserResponse")]
        TelmeTo.ServiceReference.TelmeToManifest GetPackagesForOnlineUser(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackagesForOnlineUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForOnlineUserResponse")]
        System.IAsyncResult BeginGetPackagesForOnlineUser(string strUserID, string strToken, string strInstallationId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToManifest EndGetPackagesForOnlineUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetUsers", ReplyAction="http://tempuri.org/ITelmeToService/GetUsersResponse")]
        TelmeTo.ServiceReference.TelmeToUser[] GetUsers();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetUsers", ReplyAction="http://tempuri.org/ITelmeToService/GetUsersResponse")]
        System.IAsyncResult BeginGetUsers(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser[] EndGetUsers(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateUser", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateUser(TelmeTo.ServiceReference.TelmeToUser user);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateUser", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserResponse")]
        System.IAsyncResult BeginUpdateUser(TelmeTo.ServiceReference.TelmeToUser user, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateUserFieldsNoTimestamp", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserFieldsNoTimestampResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateUserFieldsNoTimestamp(string email, string location, string zipCode, string invitationSource);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateUserFieldsNoTimestamp", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserFieldsNoTimestampResponse")]
        System.IAsyncResult BeginUpdateUserFieldsNoTimestamp(string email, string location, string zipCode, string invitationSource, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUserFieldsNoTimestamp(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ResetUserAccount", ReplyAction="http://tempuri.org/ITelmeToService/ResetUserAccountResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ResetUserAccount(string strUserID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ResetUserAccount", ReplyAction="http://tempuri.org/ITelmeToService/ResetUserAccountResponse")]
        System.IAsyncResult BeginResetUserAccount(string strUserID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndResetUserAccount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SetKeywords", ReplyAction="http://tempuri.org/ITelmeToService/SetKeywordsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SetKeywords();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SetKeywords", ReplyAction="http://tempuri.org/ITelmeToService/SetKeywordsResponse")]
        System.IAsyncResult BeginSetKeywords(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSetKeywords(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateUserSubscriptionsForAllUsers", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserSubscriptionsForAllUsersResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateUserSubscriptionsForAllUsers();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateUserSubscriptionsForAllUsers", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserSubscriptionsForAllUsersResponse")]
        System.IAsyncResult BeginUpdateUserSubscriptionsForAllUsers(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUserSubscriptionsForAllUsers(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetInstallation", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationResponse")]
        TelmeTo.ServiceReference.TelmeToInstallation GetInstallation(string strInstallationID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetInstallation", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationResponse")]
        System.IAsyncResult BeginGetInstallation(string strInstallationID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToInstallation EndGetInstallation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetInstallations", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationsResponse")]
        TelmeTo.ServiceReference.TelmeToInstallation[] GetInstallations();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetInstallations", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationsResponse")]
        System.IAsyncResult BeginGetInstallations(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToInstallation[] EndGetInstallations(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetInstallationsByEmail", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationsByEmailResponse")]
        TelmeTo.ServiceReference.TelmeToInstallation[] GetInstallationsByEmail(string strEmail);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetInstallationsByEmail", ReplyAction="http://tempuri.org/ITelmeToService/GetInstallationsByEmailResponse")]
        System.IAsyncResult BeginGetInstallationsByEmail(string strEmail, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToInstallation[] EndGetInstallationsByEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateInstallation", ReplyAction="http://tempuri.org/ITelmeToService/UpdateInstallationResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateInstallation(TelmeTo.ServiceReference.TelmeToInstallation installation);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateInstallation", ReplyAction="http://tempuri.org/ITelmeToService/UpdateInstallationResponse")]
        System.IAsyncResult BeginUpdateInstallation(TelmeTo.ServiceReference.TelmeToInstallation installation, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateInstallation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateInstallationWithBaseObject", ReplyAction="http://tempuri.org/ITelmeToService/UpdateInstallationWithBaseObjectResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateInstallationWithBaseObject(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateInstallationWithBaseObject", ReplyAction="http://tempuri.org/ITelmeToService/UpdateInstallationWithBaseObjectResponse")]
        System.IAsyncResult BeginUpdateInstallationWithBaseObject(TelmeTo.ServiceReference.TelmeToInstallation installation, TelmeTo.ServiceReference.TelmeToDBObject dbObject, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateInstallationWithBaseObject(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendResetPasswordEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendResetPasswordEmailResponse")]
        string SendResetPasswordEmail(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendResetPasswordEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendResetPasswordEmailResponse")]
        System.IAsyncResult BeginSendResetPasswordEmail(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndSendResetPasswordEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendDownloadLink", ReplyAction="http://tempuri.org/ITelmeToService/SendDownloadLinkResponse")]
        string SendDownloadLink(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendDownloadLink", ReplyAction="http://tempuri.org/ITelmeToService/SendDownloadLinkResponse")]
        System.IAsyncResult BeginSendDownloadLink(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        string EndSendDownloadLink(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendInvitation", ReplyAction="http://tempuri.org/ITelmeToService/SendInvitationResponse")]
        string SendInvitation(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendInvitation", ReplyAction="http://tempuri.org/ITelmeToService/SendInvitationResponse")]
        System.IAsyncResult BeginSendInvitation(string strSendTo, string recipientName, string strSendFrom, string senderName, string strMessage, string channel, string packageId, string template, System.AsyncCallback callback, object asyncState);
        
        string EndSendInvitation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/QueueInvitation", ReplyAction="http://tempuri.org/ITelmeToService/QueueInvitationResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult QueueInvitation(string email, string fullname, string location, string source, string invitationStatus);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/QueueInvitation", ReplyAction="http://tempuri.org/ITelmeToService/QueueInvitationResponse")]
        System.IAsyncResult BeginQueueInvitation(string email, string fullname, string location, string source, string invitationStatus, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndQueueInvitation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/QueueInvitationEx", ReplyAction="http://tempuri.org/ITelmeToService/QueueInvitationExResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult QueueInvitationEx(string email, string fullname, string location, string source, string invitationStatus, string zipCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/QueueInvitationEx", ReplyAction="http://tempuri.org/ITelmeToService/QueueInvitationExResponse")]
        System.IAsyncResult BeginQueueInvitationEx(string email, string fullname, string location, string source, string invitationStatus, string zipCode, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndQueueInvitationEx(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/AddRecipientToPackage", ReplyAction="http://tempuri.org/ITelmeToService/AddRecipientToPackageResponse")]
        string AddRecipientToPackage(string strPackageID, string strEmailAddress, string strChannel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/AddRecipientToPackage", ReplyAction="http://tempuri.org/ITelmeToService/AddRecipientToPackageResponse")]
        System.IAsyncResult BeginAddRecipientToPackage(string strPackageID, string strEmailAddress, string strChannel, System.AsyncCallback callback, object asyncState);
        
        string EndAddRecipientToPackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ForwardVeam", ReplyAction="http://tempuri.org/ITelmeToService/ForwardVeamResponse")]
        string ForwardDravelia(string strSender, string strPassword, TelmeTo.ServiceReference.AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ForwardVeam", ReplyAction="http://tempuri.org/ITelmeToService/ForwardVeamResponse")]
        System.IAsyncResult BeginForwardDravelia(string strSender, string strPassword, TelmeTo.ServiceReference.AjaxServiceRecipient[] Recipients, string strPackageID, string strMessage, System.AsyncCallback callback, object asyncState);
        
        string EndForwardDravelia(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ReplyToVeam", ReplyAction="http://tempuri.org/ITelmeToService/ReplyToVeamResponse")]
        string ReplyToDravelia(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ReplyToVeam", ReplyAction="http://tempuri.org/ITelmeToService/ReplyToVeamResponse")]
        System.IAsyncResult BeginReplyToDravelia(string strSender, string strPassword, string strRecipient, string strPackageID, string strMessage, System.AsyncCallback callback, object asyncState);
        
        string EndReplyToDravelia(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ChangePassword", ReplyAction="http://tempuri.org/ITelmeToService/ChangePasswordResponse")]
        string ChangePassword(string strUserID, string strHashedPassword, string strNewPassword);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ChangePassword", ReplyAction="http://tempuri.org/ITelmeToService/ChangePasswordResponse")]
        System.IAsyncResult BeginChangePassword(string strUserID, string strHashedPassword, string strNewPassword, System.AsyncCallback callback, object asyncState);
        
        string EndChangePassword(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ChangePasswordUpdateName", ReplyAction="http://tempuri.org/ITelmeToService/ChangePasswordUpdateNameResponse")]
        string ChangePasswordUpdateName(string strUserID, string strHashedPassword, string strNewPassword, string strName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ChangePasswordUpdateName", ReplyAction="http://tempuri.org/ITelmeToService/ChangePasswordUpdateNameResponse")]
        System.IAsyncResult BeginChangePasswordUpdateName(string strUserID, string strHashedPassword, string strNewPassword, string strName, System.AsyncCallback callback, object asyncState);
        
        string EndChangePasswordUpdateName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetItemNamesFromQuery", ReplyAction="http://tempuri.org/ITelmeToService/GetItemNamesFromQueryResponse")]
        string[] GetItemNamesFromQuery(string strDomain, string strQuery);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetItemNamesFromQuery", ReplyAction="http://tempuri.org/ITelmeToService/GetItemNamesFromQueryResponse")]
        System.IAsyncResult BeginGetItemNamesFromQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState);
        
        string[] EndGetItemNamesFromQuery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/DeleteDatabaseItem", ReplyAction="http://tempuri.org/ITelmeToService/DeleteDatabaseItemResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult DeleteDatabaseItem(string strItemName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/DeleteDatabaseItem", ReplyAction="http://tempuri.org/ITelmeToService/DeleteDatabaseItemResponse")]
        System.IAsyncResult BeginDeleteDatabaseItem(string strItemName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndDeleteDatabaseItem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/PopulateData", ReplyAction="http://tempuri.org/ITelmeToService/PopulateDataResponse")]
        System.Data.DataSet PopulateData();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/PopulateData", ReplyAction="http://tempuri.org/ITelmeToService/PopulateDataResponse")]
        System.IAsyncResult BeginPopulateData(System.AsyncCallback callback, object asyncState);
        
        System.Data.DataSet EndPopulateData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendAdminEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendAdminEmailResponse")]
        string SendAdminEmail(string strSubject, string strBody);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendAdminEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendAdminEmailResponse")]
        System.IAsyncResult BeginSendAdminEmail(string strSubject, string strBody, System.AsyncCallback callback, object asyncState);
        
        string EndSendAdminEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendEmailResponse")]
        string SendEmail(string strTo, string strFrom, string strSubject, string strBody);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendEmailResponse")]
        System.IAsyncResult BeginSendEmail(string strTo, string strFrom, string strSubject, string strBody, System.AsyncCallback callback, object asyncState);
        
        string EndSendEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendSubscriptionEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendSubscriptionEmailResponse")]
        string SendSubscriptionEmail(string strTo, string strFrom, string strSubject, string strBody);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendSubscriptionEmail", ReplyAction="http://tempuri.org/ITelmeToService/SendSubscriptionEmailResponse")]
        System.IAsyncResult BeginSendSubscriptionEmail(string strTo, string strFrom, string strSubject, string strBody, System.AsyncCallback callback, object asyncState);
        
        string EndSendSubscriptionEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RecordStat", ReplyAction="http://tempuri.org/ITelmeToService/RecordStatResponse")]
        TelmeTo.ServiceReference.TelmeToStat RecordStat(TelmeTo.ServiceReference.TelmeToStat stat);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RecordStat", ReplyAction="http://tempuri.org/ITelmeToService/RecordStatResponse")]
        System.IAsyncResult BeginRecordStat(TelmeTo.ServiceReference.TelmeToStat stat, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToStat EndRecordStat(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RecordViewStat", ReplyAction="http://tempuri.org/ITelmeToService/RecordViewStatResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult RecordViewStat(string strUrl);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RecordViewStat", ReplyAction="http://tempuri.org/ITelmeToService/RecordViewStatResponse")]
        System.IAsyncResult BeginRecordViewStat(string strUrl, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndRecordViewStat(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RunNumericQuery", ReplyAction="http://tempuri.org/ITelmeToService/RunNumericQueryResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult RunNumericQuery(string strDomain, string strQuery);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RunNumericQuery", ReplyAction="http://tempuri.org/ITelmeToService/RunNumericQueryResponse")]
        System.IAsyncResult BeginRunNumericQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndRunNumericQuery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetTableFromQueryWithToken", ReplyAction="http://tempuri.org/ITelmeToService/GetTableFromQueryWithTokenResponse")]
        TelmeTo.ServiceReference.TelmeToDBTable GetTableFromQueryWithToken(string strDomain, string strQuery, string strNextToken);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetTableFromQueryWithToken", ReplyAction="http://tempuri.org/ITelmeToService/GetTableFromQueryWithTokenResponse")]
        System.IAsyncResult BeginGetTableFromQueryWithToken(string strDomain, string strQuery, string strNextToken, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBTable EndGetTableFromQueryWithToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetTableFromQuery", ReplyAction="http://tempuri.org/ITelmeToService/GetTableFromQueryResponse")]
        TelmeTo.ServiceReference.TelmeToDBTable GetTableFromQuery(string strDomain, string strQuery);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetTableFromQuery", ReplyAction="http://tempuri.org/ITelmeToService/GetTableFromQueryResponse")]
        System.IAsyncResult BeginGetTableFromQuery(string strDomain, string strQuery, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBTable EndGetTableFromQuery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/GetNotificationEmailResponse")]
        TelmeTo.ServiceReference.TelmeToEmailMessage GetNotificationEmail(string strNEID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/GetNotificationEmailResponse")]
        System.IAsyncResult BeginGetNotificationEmail(string strNEID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToEmailMessage EndGetNotificationEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/LookupNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/LookupNotificationEmailResponse")]
        TelmeTo.ServiceReference.TelmeToEmailMessage LookupNotificationEmail(string strPackageID, string strViewer);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/LookupNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/LookupNotificationEmailResponse")]
        System.IAsyncResult BeginLookupNotificationEmail(string strPackageID, string strViewer, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToEmailMessage EndLookupNotificationEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RecordNotificationEmailAction", ReplyAction="http://tempuri.org/ITelmeToService/RecordNotificationEmailActionResponse")]
        TelmeTo.ServiceReference.TelmeToEmailMessage RecordNotificationEmailAction(string strNEID, string strAction);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RecordNotificationEmailAction", ReplyAction="http://tempuri.org/ITelmeToService/RecordNotificationEmailActionResponse")]
        System.IAsyncResult BeginRecordNotificationEmailAction(string strNEID, string strAction, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToEmailMessage EndRecordNotificationEmailAction(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RecordViewerAction", ReplyAction="http://tempuri.org/ITelmeToService/RecordViewerActionResponse")]
        TelmeTo.ServiceReference.TelmeToEmailMessage RecordViewerAction(string strPackageID, string strViewer, string strAction);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RecordViewerAction", ReplyAction="http://tempuri.org/ITelmeToService/RecordViewerActionResponse")]
        System.IAsyncResult BeginRecordViewerAction(string strPackageID, string strViewer, string strAction, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToEmailMessage EndRecordViewerAction(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateNotificationEmail(TelmeTo.ServiceReference.TelmeToEmailMessage email);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmail", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailResponse")]
        System.IAsyncResult BeginUpdateNotificationEmail(TelmeTo.ServiceReference.TelmeToEmailMessage email, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateNotificationEmail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmailAction", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateNotificationEmailAction(TelmeTo.ServiceReference.TelmeToEmailMessage email, string strAction);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmailAction", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionResponse")]
        System.IAsyncResult BeginUpdateNotificationEmailAction(TelmeTo.ServiceReference.TelmeToEmailMessage email, string strAction, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateNotificationEmailAction(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionWithStats", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionWithStatsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateNotificationEmailActionWithStats(TelmeTo.ServiceReference.TelmeToEmailMessage email, string strAction, string strStats);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionWithStats", ReplyAction="http://tempuri.org/ITelmeToService/UpdateNotificationEmailActionWithStatsResponse")]
        System.IAsyncResult BeginUpdateNotificationEmailActionWithStats(TelmeTo.ServiceReference.TelmeToEmailMessage email, string strAction, string strStats, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateNotificationEmailActionWithStats(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdatePackageFlags", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageFlagsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdatePackageFlags(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdatePackageFlags", ReplyAction="http://tempuri.org/ITelmeToService/UpdatePackageFlagsResponse")]
        System.IAsyncResult BeginUpdatePackageFlags(string strPackageID, string strViewerID, bool ViewedFlag, bool ArchivedFlag, bool FollowupFlag, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdatePackageFlags(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetDownloadURL", ReplyAction="http://tempuri.org/ITelmeToService/GetDownloadURLResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult GetDownloadURL(string strYouTubeURL);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetDownloadURL", ReplyAction="http://tempuri.org/ITelmeToService/GetDownloadURLResponse")]
        System.IAsyncResult BeginGetDownloadURL(string strYouTubeURL, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndGetDownloadURL(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetYouTubeData", ReplyAction="http://tempuri.org/ITelmeToService/GetYouTubeDataResponse")]
        TelmeTo.ServiceReference.TelmeToYouTube GetYouTubeData(string strYouTubeURL, string strPackageID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetYouTubeData", ReplyAction="http://tempuri.org/ITelmeToService/GetYouTubeDataResponse")]
        System.IAsyncResult BeginGetYouTubeData(string strYouTubeURL, string strPackageID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToYouTube EndGetYouTubeData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CreateMailChimpCampaign", ReplyAction="http://tempuri.org/ITelmeToService/CreateMailChimpCampaignResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult CreateMailChimpCampaign(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CreateMailChimpCampaign", ReplyAction="http://tempuri.org/ITelmeToService/CreateMailChimpCampaignResponse")]
        System.IAsyncResult BeginCreateMailChimpCampaign(string strListID, string strSubject, string strFromEmailAddress, string strFromName, string strURL, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndCreateMailChimpCampaign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SubscribeToMitaren", ReplyAction="http://tempuri.org/ITelmeToService/SubscribeToMitarenResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SubscribeToMitaren(string strEmailAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SubscribeToMitaren", ReplyAction="http://tempuri.org/ITelmeToService/SubscribeToMitarenResponse")]
        System.IAsyncResult BeginSubscribeToMitaren(string strEmailAddress, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSubscribeToMitaren(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SubscribeToChannel", ReplyAction="http://tempuri.org/ITelmeToService/SubscribeToChannelResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SubscribeToChannel(string strUserID, string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SubscribeToChannel", ReplyAction="http://tempuri.org/ITelmeToService/SubscribeToChannelResponse")]
        System.IAsyncResult BeginSubscribeToChannel(string strUserID, string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSubscribeToChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UnsubscribeFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UnsubscribeFromChannel(string strUserID, string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UnsubscribeFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelResponse")]
        System.IAsyncResult BeginUnsubscribeFromChannel(string strUserID, string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUnsubscribeFromChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelWithComments", ReplyAction="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelWithCommentsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelWithComments", ReplyAction="http://tempuri.org/ITelmeToService/UnsubscribeFromChannelWithCommentsResponse")]
        System.IAsyncResult BeginUnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUnsubscribeFromChannelWithComments(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RegisterUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/RegisterUserChannelResponse")]
        TelmeTo.ServiceReference.TelmeToChannel RegisterUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel Channel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RegisterUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/RegisterUserChannelResponse")]
        System.IAsyncResult BeginRegisterUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel Channel, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel EndRegisterUserChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UnregisterUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/UnregisterUserChannelResponse")]
        TelmeTo.ServiceReference.TelmeToChannel UnregisterUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UnregisterUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/UnregisterUserChannelResponse")]
        System.IAsyncResult BeginUnregisterUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel EndUnregisterUserChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/IsChannelNameAvailable", ReplyAction="http://tempuri.org/ITelmeToService/IsChannelNameAvailableResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult IsChannelNameAvailable(string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/IsChannelNameAvailable", ReplyAction="http://tempuri.org/ITelmeToService/IsChannelNameAvailableResponse")]
        System.IAsyncResult BeginIsChannelNameAvailable(string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndIsChannelNameAvailable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetUserOwnedChannels", ReplyAction="http://tempuri.org/ITelmeToService/GetUserOwnedChannelsResponse")]
        TelmeTo.ServiceReference.TelmeToChannel[] GetUserOwnedChannels(string strEmail);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetUserOwnedChannels", ReplyAction="http://tempuri.org/ITelmeToService/GetUserOwnedChannelsResponse")]
        System.IAsyncResult BeginGetUserOwnedChannels(string strEmail, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel[] EndGetUserOwnedChannels(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetChannels", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelsResponse")]
        TelmeTo.ServiceReference.TelmeToChannel[] GetChannels(string strSearchString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetChannels", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelsResponse")]
        System.IAsyncResult BeginGetChannels(string strSearchString, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel[] EndGetChannels(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetChannelDetails", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelDetailsResponse")]
        TelmeTo.ServiceReference.TelmeToChannel GetChannelDetails(string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetChannelDetails", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelDetailsResponse")]
        System.IAsyncResult BeginGetChannelDetails(string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel EndGetChannelDetails(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ChangeChannelOwner", ReplyAction="http://tempuri.org/ITelmeToService/ChangeChannelOwnerResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ChangeChannelOwner(string strChannelName, string strNewOwnerEmail);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ChangeChannelOwner", ReplyAction="http://tempuri.org/ITelmeToService/ChangeChannelOwnerResponse")]
        System.IAsyncResult BeginChangeChannelOwner(string strChannelName, string strNewOwnerEmail, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndChangeChannelOwner(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RenameChannel", ReplyAction="http://tempuri.org/ITelmeToService/RenameChannelResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult RenameChannel(string strOldName, string strNewName, string strOwnerID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RenameChannel", ReplyAction="http://tempuri.org/ITelmeToService/RenameChannelResponse")]
        System.IAsyncResult BeginRenameChannel(string strOldName, string strNewName, string strOwnerID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndRenameChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetChannel", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelResponse")]
        TelmeTo.ServiceReference.TelmeToChannel GetChannel(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetChannel", ReplyAction="http://tempuri.org/ITelmeToService/GetChannelResponse")]
        System.IAsyncResult BeginGetChannel(string strChannelName, System.DateTime OldestUpdate, System.DateTime LatestUpdate, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel EndGetChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserChannelResponse")]
        TelmeTo.ServiceReference.TelmeToChannel UpdateUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateUserChannel", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserChannelResponse")]
        System.IAsyncResult BeginUpdateUserChannel(TelmeTo.ServiceReference.TelmeToUser Owner, TelmeTo.ServiceReference.TelmeToChannel channel, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel EndUpdateUserChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetSubscriptionUpdates", ReplyAction="http://tempuri.org/ITelmeToService/GetSubscriptionUpdatesResponse")]
        TelmeTo.ServiceReference.TelmeToChannel[] GetSubscriptionUpdates(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetSubscriptionUpdates", ReplyAction="http://tempuri.org/ITelmeToService/GetSubscriptionUpdatesResponse")]
        System.IAsyncResult BeginGetSubscriptionUpdates(TelmeTo.ServiceReference.TelmeToChannel[] channelsToUpdate, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToChannel[] EndGetSubscriptionUpdates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RemovePackageFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/RemovePackageFromChannelResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult RemovePackageFromChannel(string strPackageID, string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RemovePackageFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/RemovePackageFromChannelResponse")]
        System.IAsyncResult BeginRemovePackageFromChannel(string strPackageID, string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndRemovePackageFromChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackagesRemovedFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesRemovedFromChannelResponse")]
        TelmeTo.ServiceReference.TelmeToPackage[] GetPackagesRemovedFromChannel(string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackagesRemovedFromChannel", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesRemovedFromChannelResponse")]
        System.IAsyncResult BeginGetPackagesRemovedFromChannel(string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackage[] EndGetPackagesRemovedFromChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RestorePackageToChannel", ReplyAction="http://tempuri.org/ITelmeToService/RestorePackageToChannelResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult RestorePackageToChannel(string strPackageID, string strChannelName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RestorePackageToChannel", ReplyAction="http://tempuri.org/ITelmeToService/RestorePackageToChannelResponse")]
        System.IAsyncResult BeginRestorePackageToChannel(string strPackageID, string strChannelName, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndRestorePackageToChannel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetStatsForReport", ReplyAction="http://tempuri.org/ITelmeToService/GetStatsForReportResponse")]
        TelmeTo.ServiceReference.TelmeToStatReport GetStatsForReport(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetStatsForReport", ReplyAction="http://tempuri.org/ITelmeToService/GetStatsForReportResponse")]
        System.IAsyncResult BeginGetStatsForReport(string strPackageID, string strOwnerID, string strChannel, System.DateTime StartTime, System.DateTime EndTime, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToStatReport EndGetStatsForReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendTestStatReport", ReplyAction="http://tempuri.org/ITelmeToService/SendTestStatReportResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SendTestStatReport();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendTestStatReport", ReplyAction="http://tempuri.org/ITelmeToService/SendTestStatReportResponse")]
        System.IAsyncResult BeginSendTestStatReport(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSendTestStatReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendSummaryUserReport", ReplyAction="http://tempuri.org/ITelmeToService/SendSummaryUserReportResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SendSummaryUserReport();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendSummaryUserReport", ReplyAction="http://tempuri.org/ITelmeToService/SendSummaryUserReportResponse")]
        System.IAsyncResult BeginSendSummaryUserReport(System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSendSummaryUserReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendTestChannelUpdate", ReplyAction="http://tempuri.org/ITelmeToService/SendTestChannelUpdateResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult SendTestChannelUpdate(string strEmail, string strUserID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendTestChannelUpdate", ReplyAction="http://tempuri.org/ITelmeToService/SendTestChannelUpdateResponse")]
        System.IAsyncResult BeginSendTestChannelUpdate(string strEmail, string strUserID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndSendTestChannelUpdate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/DeactivateRecord", ReplyAction="http://tempuri.org/ITelmeToService/DeactivateRecordResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult DeactivateRecord(string strRecordType, string RecordID, string strReason);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/DeactivateRecord", ReplyAction="http://tempuri.org/ITelmeToService/DeactivateRecordResponse")]
        System.IAsyncResult BeginDeactivateRecord(string strRecordType, string RecordID, string strReason, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndDeactivateRecord(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ActivateRecord", ReplyAction="http://tempuri.org/ITelmeToService/ActivateRecordResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ActivateRecord(string strRecordType, string RecordID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ActivateRecord", ReplyAction="http://tempuri.org/ITelmeToService/ActivateRecordResponse")]
        System.IAsyncResult BeginActivateRecord(string strRecordType, string RecordID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndActivateRecord(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/SendCorporateEmailFromTemplate", ReplyAction="http://tempuri.org/ITelmeToService/SendCorporateEmailFromTemplateResponse")]
        string SendCorporateEmailFromTemplate(string strTemplateURL);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/SendCorporateEmailFromTemplate", ReplyAction="http://tempuri.org/ITelmeToService/SendCorporateEmailFromTemplateResponse")]
        System.IAsyncResult BeginSendCorporateEmailFromTemplate(string strTemplateURL, System.AsyncCallback callback, object asyncState);
        
        string EndSendCorporateEmailFromTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetAnalyticsReport", ReplyAction="http://tempuri.org/ITelmeToService/GetAnalyticsReportResponse")]
        TelmeTo.ServiceReference.GoogleAnalyticsReport GetAnalyticsReport(System.DateTime StartDate, System.DateTime EndDate, string strReportType);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetAnalyticsReport", ReplyAction="http://tempuri.org/ITelmeToService/GetAnalyticsReportResponse")]
        System.IAsyncResult BeginGetAnalyticsReport(System.DateTime StartDate, System.DateTime EndDate, string strReportType, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.GoogleAnalyticsReport EndGetAnalyticsReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/TweetURL", ReplyAction="http://tempuri.org/ITelmeToService/TweetURLResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult TweetURL(string strURL);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/TweetURL", ReplyAction="http://tempuri.org/ITelmeToService/TweetURLResponse")]
        System.IAsyncResult BeginTweetURL(string strURL, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndTweetURL(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetUsersForRokuDevice", ReplyAction="http://tempuri.org/ITelmeToService/GetUsersForRokuDeviceResponse")]
        TelmeTo.ServiceReference.TelmeToUser[] GetUsersForRokuDevice(string deviceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetUsersForRokuDevice", ReplyAction="http://tempuri.org/ITelmeToService/GetUsersForRokuDeviceResponse")]
        System.IAsyncResult BeginGetUsersForRokuDevice(string deviceId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser[] EndGetUsersForRokuDevice(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/AssociateRokuDeviceWithUser", ReplyAction="http://tempuri.org/ITelmeToService/AssociateRokuDeviceWithUserResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult AssociateRokuDeviceWithUser(string deviceId, string userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/AssociateRokuDeviceWithUser", ReplyAction="http://tempuri.org/ITelmeToService/AssociateRokuDeviceWithUserResponse")]
        System.IAsyncResult BeginAssociateRokuDeviceWithUser(string deviceId, string userId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndAssociateRokuDeviceWithUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/RokuLogon", ReplyAction="http://tempuri.org/ITelmeToService/RokuLogonResponse")]
        TelmeTo.ServiceReference.TelmeToUser RokuLogon(string email, string deviceId, string password);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/RokuLogon", ReplyAction="http://tempuri.org/ITelmeToService/RokuLogonResponse")]
        System.IAsyncResult BeginRokuLogon(string email, string deviceId, string password, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUser EndRokuLogon(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetPackagesForRokuUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForRokuUserResponse")]
        TelmeTo.ServiceReference.TelmeToManifest GetPackagesForRokuUser(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetPackagesForRokuUser", ReplyAction="http://tempuri.org/ITelmeToService/GetPackagesForRokuUserResponse")]
        System.IAsyncResult BeginGetPackagesForRokuUser(string strUserID, string strDeviceId, System.DateTime StartDate, System.DateTime EndDate, string strKeywords, string strFilter, int nLimit, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToManifest EndGetPackagesForRokuUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GetLocation", ReplyAction="http://tempuri.org/ITelmeToService/GetLocationResponse")]
        TelmeTo.ServiceReference.TelmeToLocation GetLocation(string ip);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GetLocation", ReplyAction="http://tempuri.org/ITelmeToService/GetLocationResponse")]
        System.IAsyncResult BeginGetLocation(string ip, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToLocation EndGetLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateLocation", ReplyAction="http://tempuri.org/ITelmeToService/UpdateLocationResponse")]
        TelmeTo.ServiceReference.TelmeToLocation UpdateLocation(TelmeTo.ServiceReference.TelmeToLocation location);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateLocation", ReplyAction="http://tempuri.org/ITelmeToService/UpdateLocationResponse")]
        System.IAsyncResult BeginUpdateLocation(TelmeTo.ServiceReference.TelmeToLocation location, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToLocation EndUpdateLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UpdateUserEmailStatus", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserEmailStatusResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult UpdateUserEmailStatus(string email, string notificationType, string smtpResponse);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UpdateUserEmailStatus", ReplyAction="http://tempuri.org/ITelmeToService/UpdateUserEmailStatusResponse")]
        System.IAsyncResult BeginUpdateUserEmailStatus(string email, string notificationType, string smtpResponse, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndUpdateUserEmailStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/UserQuery", ReplyAction="http://tempuri.org/ITelmeToService/UserQueryResponse")]
        TelmeTo.ServiceReference.TelmeToUserDBResult UserQuery(string query, string token);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/UserQuery", ReplyAction="http://tempuri.org/ITelmeToService/UserQueryResponse")]
        System.IAsyncResult BeginUserQuery(string query, string token, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToUserDBResult EndUserQuery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/PackageQuery", ReplyAction="http://tempuri.org/ITelmeToService/PackageQueryResponse")]
        TelmeTo.ServiceReference.TelmeToPackageDBResult PackageQuery(string query, string token);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/PackageQuery", ReplyAction="http://tempuri.org/ITelmeToService/PackageQueryResponse")]
        System.IAsyncResult BeginPackageQuery(string query, string token, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToPackageDBResult EndPackageQuery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GenerateToken", ReplyAction="http://tempuri.org/ITelmeToService/GenerateTokenResponse")]
        TelmeTo.ServiceReference.TelmeToToken GenerateToken(string emailOrId, string installationId, string returnUrl);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GenerateToken", ReplyAction="http://tempuri.org/ITelmeToService/GenerateTokenResponse")]
        System.IAsyncResult BeginGenerateToken(string emailOrId, string installationId, string returnUrl, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToToken EndGenerateToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/ValidateToken", ReplyAction="http://tempuri.org/ITelmeToService/ValidateTokenResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult ValidateToken(string code, string emailOrId, string installationID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/ValidateToken", ReplyAction="http://tempuri.org/ITelmeToService/ValidateTokenResponse")]
        System.IAsyncResult BeginValidateToken(string code, string emailOrId, string installationID, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndValidateToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/IsTokenValid", ReplyAction="http://tempuri.org/ITelmeToService/IsTokenValidResponse")]
        bool IsTokenValid(string token, string emailOrId, string name, string installationID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/IsTokenValid", ReplyAction="http://tempuri.org/ITelmeToService/IsTokenValidResponse")]
        System.IAsyncResult BeginIsTokenValid(string token, string emailOrId, string name, string installationID, System.AsyncCallback callback, object asyncState);
        
        bool EndIsTokenValid(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/CheckTokenStatus", ReplyAction="http://tempuri.org/ITelmeToService/CheckTokenStatusResponse")]
        TelmeTo.ServiceReference.TelmeToToken CheckTokenStatus(string emailOrId, string installationId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/CheckTokenStatus", ReplyAction="http://tempuri.org/ITelmeToService/CheckTokenStatusResponse")]
        System.IAsyncResult BeginCheckTokenStatus(string emailOrId, string installationId, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToToken EndCheckTokenStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/GenerateTokenForOAuthUser", ReplyAction="http://tempuri.org/ITelmeToService/GenerateTokenForOAuthUserResponse")]
        TelmeTo.ServiceReference.TelmeToToken GenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/GenerateTokenForOAuthUser", ReplyAction="http://tempuri.org/ITelmeToService/GenerateTokenForOAuthUserResponse")]
        System.IAsyncResult BeginGenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToToken EndGenerateTokenForOAuthUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITelmeToService/PostRatingsAndComments", ReplyAction="http://tempuri.org/ITelmeToService/PostRatingsAndCommentsResponse")]
        TelmeTo.ServiceReference.TelmeToDBResult PostRatingsAndComments(TelmeTo.ServiceReference.TelmeToRatingsAndComments telmeToRatingsAndComments);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ITelmeToService/PostRatingsAndComments", ReplyAction="http://tempuri.org/ITelmeToService/PostRatingsAndCommentsResponse")]
        System.IAsyncResult BeginPostRatingsAndComments(TelmeTo.ServiceReference.TelmeToRatingsAndComments telmeToRatingsAndComments, System.AsyncCallback callback, object asyncState);
        
        TelmeTo.ServiceReference.TelmeToDBResult EndPostRatingsAndComments(System.IAsyncResult result);
    }
}

#pragma warning restore 1591
