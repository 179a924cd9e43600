// Local stand-in for the program's web service (it can't be had here): the server side of the contract that 011's
// TelmeToServiceClient speaks, only the operations the program calls, in their synchronous shape. Contract name
// ITelmeToService and namespace http://tempuri.org/ give the client's Action strings ("http://tempuri.org/ITelmeToService/Op").
using System;
using System.ServiceModel;
using TelmeTo.ServiceReference;

namespace TelmeToServiceStandIn
{
    [ServiceContract(Name = "ITelmeToService", Namespace = "http://tempuri.org/")]
    public interface ITelmeToService
    {
        // sign-in, users and contacts
        [OperationContract] TelmeToToken GenerateToken(string emailOrId, string installationId, string returnUrl);
        [OperationContract] TelmeToToken GenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken);
        [OperationContract] bool IsTokenValid(string token, string emailOrId, string name, string installationID);
        [OperationContract] ServiceCredentials GetServiceCredentials(string token, string emailOrId, string installationId);
        [OperationContract] string NewUser(string strEmailAddress, string strPassword, string strName);
        [OperationContract] TelmeToUser GetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, DateTime StartTime, DateTime EndTime);
        [OperationContract] TelmeToUser LogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, DateTime StartTime, DateTime EndTime);
        [OperationContract] TelmeToUser GetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, DateTime StartTime, DateTime EndTime);
        [OperationContract] TelmeToDBResult UpdateUser(TelmeToUser user);
        [OperationContract] TelmeToDBResult ResetUserAccount(string strUserID);
        [OperationContract] string SendVerificationEmail(string strEmail, string strNewEmail);
        [OperationContract] TelmeToUser GetContact(string strEmailAddress);

        // channels
        [OperationContract] TelmeToChannel[] GetChannels(string strSearchString);
        [OperationContract] TelmeToChannel GetChannel(string strChannelName, DateTime OldestUpdate, DateTime LatestUpdate);
        [OperationContract] TelmeToChannel[] GetSubscriptionUpdates(TelmeToChannel[] channelsToUpdate);
        [OperationContract] TelmeToDBResult IsChannelNameAvailable(string strChannelName);
        [OperationContract] TelmeToChannel RegisterUserChannel(TelmeToUser Owner, TelmeToChannel Channel);
        [OperationContract] TelmeToChannel UnregisterUserChannel(TelmeToUser Owner, string strChannelName);
        [OperationContract] TelmeToChannel UpdateUserChannel(TelmeToUser Owner, TelmeToChannel channel);
        [OperationContract] TelmeToDBResult RenameChannel(string strOldName, string strNewName, string strOwnerID);
        [OperationContract] TelmeToDBResult SubscribeToChannel(string strUserID, string strChannelName);
        [OperationContract] TelmeToDBResult UnsubscribeFromChannel(string strUserID, string strChannelName);
        [OperationContract] TelmeToDBResult UnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments);
        [OperationContract] TelmeToDBResult RemovePackageFromChannel(string strPackageID, string strChannelName);
        [OperationContract] TelmeToPackage[] GetPackagesRemovedFromChannel(string strChannelName);
        [OperationContract] TelmeToDBResult RestorePackageToChannel(string strPackageID, string strChannelName);

        // packages
        [OperationContract] TelmeToPackage NewPackage(string strPackageID);
        [OperationContract] TelmeToPackage GetPackage(string strPackageID);
        [OperationContract] TelmeToDBResult UpdatePackage(TelmeToPackage package, bool bSend);
        [OperationContract] TelmeToDBResult IncrementPackageClientViews(string strPackageID, string strUserID);

        // push notifications, WebRTC signals, stats
        [OperationContract] TelmeToDBResult SetupPushNotifications(string strChannelUri, DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID);
        [OperationContract] TelmeToPushNotification SendPushNotification(TelmeToPushNotification pushNotification);
        [OperationContract] TelmeToDBResult AcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeToPushNotification.StatusEnum status);
        [OperationContract] TelmeToDBResult StoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData);
        [OperationContract] TelmeToDBResult GetWebRTCSignal(string token, string emailOrId, string installationId, string signalId);
        [OperationContract] TelmeToStat RecordStat(TelmeToStat stat);
    }
}
