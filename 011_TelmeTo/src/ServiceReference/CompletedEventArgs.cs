// The completed-event arguments of the service operations, as the service reference generates them: Result is the operation's return value.
namespace TelmeTo.ServiceReference {

    public partial class GetRatingsAndCommentsListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// Holds the reply values of the call in order; only index 0, the return value, is ever
        /// read.
        /// </summary>
        private object[] results;
        /// <summary>
        /// The error, the cancel flag and the caller's state object go to AsyncCompletedEventArgs.
        /// The same array object is kept, not a copy, so Result reads whatever it holds at read
        /// time.
        /// </summary>
        public GetRatingsAndCommentsListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// RaiseExceptionIfNecessary runs first: a set Error is rethrown wrapped in a
        /// TargetInvocationException, and a cancelled call throws InvalidOperationException, so
        /// check Error and Cancelled before reading. Otherwise results[0] is cast to a
        /// TelmeToRatingsAndComments array; a null element stays null and an element of another
        /// type throws InvalidCastException.
        /// </summary>
        public TelmeToRatingsAndComments[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToRatingsAndComments[])(this.results[0])); } }
    }

    public partial class GetDirectoryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// Unlike Result, the constructor does no checks, so an args object can be built for a
        /// failed call with a null results array.
        /// </summary>
        public GetDirectoryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The TelmeToSite array from results[0], or null when the reply holds none; with a null
        /// results array the getter throws NullReferenceException.
        /// </summary>
        public TelmeToSite[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToSite[])(this.results[0])); } }
    }

    public partial class AddSiteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public AddSiteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToDBResult rather than an array; a failed AddSite call makes this getter throw
        /// instead of returning null.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateRatingsAndCommentRecordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateRatingsAndCommentRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Casts results[0] to TelmeToDBResult on every read, since nothing is cached, after
        /// re-checking Error and Cancelled each time.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class PostVoteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public PostVoteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// After an error this throws TargetInvocationException with the original exception as
        /// InnerException, rather than returning a TelmeToDBResult.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetVotesForPollCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetVotesForPollCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A null element passes through the cast unchanged, so callers see null rather than an
        /// empty TelmeToVote array.
        /// </summary>
        public TelmeToVote[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToVote[])(this.results[0])); } }
    }

    public partial class ApproveManifestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ApproveManifestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0]; reading it on a cancelled call throws
        /// InvalidOperationException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendSystemPushNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendSystemPushNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToPushNotification, unlike the array returned by the user variant below.
        /// </summary>
        public TelmeToPushNotification Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPushNotification)(this.results[0])); } }
    }

    public partial class SendUserPushNotificationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendUserPushNotificationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToPushNotification array; the array object is the one stored in results, not a
        /// copy.
        /// </summary>
        public TelmeToPushNotification[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPushNotification[])(this.results[0])); } }
    }

    public partial class GetChannelsForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetChannelsForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToChannel array at index 0; any error on the call surfaces here as an exception.
        /// </summary>
        public TelmeToChannel[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel[])(this.results[0])); } }
    }

    public partial class JoinMeetingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public JoinMeetingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToMeeting, of the same type that StartMeeting, CreateMeeting and
        /// CreateMeetingWithToken return.
        /// </summary>
        public TelmeToMeeting Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToMeeting)(this.results[0])); } }
    }

    public partial class StartMeetingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public StartMeetingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Returns the TelmeToMeeting at results[0], or throws when Error is set or the call was
        /// cancelled.
        /// </summary>
        public TelmeToMeeting Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToMeeting)(this.results[0])); } }
    }

    public partial class CreateMeetingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateMeetingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Casts index 0 to TelmeToMeeting; an element of another type throws InvalidCastException.
        /// </summary>
        public TelmeToMeeting Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToMeeting)(this.results[0])); } }
    }

    public partial class CreateMeetingWithTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateMeetingWithTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same TelmeToMeeting result as CreateMeeting; check Error and Cancelled before reading to
        /// avoid the thrown exception.
        /// </summary>
        public TelmeToMeeting Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToMeeting)(this.results[0])); } }
    }

    public partial class GetAdCampaignCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAdCampaignCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToAdCampaign from results[0]; null passes through the cast as null.
        /// </summary>
        public TelmeToAdCampaign Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToAdCampaign)(this.results[0])); } }
    }

    public partial class UpdateAdCampaignCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateAdCampaignCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToAdCampaign, the same type GetAdCampaign returns, so one handler can take either
        /// result.
        /// </summary>
        public TelmeToAdCampaign Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToAdCampaign)(this.results[0])); } }
    }

    public partial class GetAdCampaignListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAdCampaignListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An array of TelmeToAdCampaign at index 0; a failed call throws here rather than giving
        /// an empty list.
        /// </summary>
        public TelmeToAdCampaign[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToAdCampaign[])(this.results[0])); } }
    }

    public partial class DeleteAdCampaignCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public DeleteAdCampaignCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult for the delete; the getter re-checks Error and Cancelled on each read.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetAdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToAd, not an array; null when index 0 holds null.
        /// </summary>
        public TelmeToAd Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToAd)(this.results[0])); } }
    }

    public partial class LinkAdCampaignCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public LinkAdCampaignCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0]; an error on the call is rethrown inside
        /// TargetInvocationException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetAdImageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAdImageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Returns TelmeToDBResult rather than an image type; the cast is to TelmeToDBResult alone.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetServiceCredentialsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetServiceCredentialsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A ServiceCredentials object from index 0; after a cancelled call this throws
        /// InvalidOperationException.
        /// </summary>
        public ServiceCredentials Result { get { base.RaiseExceptionIfNecessary(); return ((ServiceCredentials)(this.results[0])); } }
    }

    public partial class StoreWebRTCSignalCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public StoreWebRTCSignalCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at results[0]; a null results array throws NullReferenceException here.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetWebRTCSignalCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetWebRTCSignalCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Read side of the signal pair, typed TelmeToDBResult like the store call above.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class CalculateS3UsageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CalculateS3UsageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A plain string rather than a structured result; null when index 0 holds null.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ExecuteCommandCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ExecuteCommandCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from index 0; each read repeats the error check and the cast.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class AcknowledgePushNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public AcknowledgePushNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Casts index 0 to TelmeToDBResult after the error and cancel checks.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendPushNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendPushNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToPushNotification, like the system variant; an error is rethrown on read.
        /// </summary>
        public TelmeToPushNotification Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPushNotification)(this.results[0])); } }
    }

    public partial class SetupPushNotificationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SetupPushNotificationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0]; check Error first to avoid the thrown
        /// TargetInvocationException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class OptimizeThumbnailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public OptimizeThumbnailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; the getter throws InvalidCastException when index 0 holds another type.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendPackageToFacebookFriendCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendPackageToFacebookFriendCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at index 0; a failed call throws here instead of returning null or empty text.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class NewPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// Stores the caller's results array as it is; UserState, Error and Cancelled come from the
        /// base class.
        /// </summary>
        public NewPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToPackage, the type shared by the other single-package reads that follow.
        /// </summary>
        public TelmeToPackage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage)(this.results[0])); } }
    }

    public partial class GetPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Returns the TelmeToPackage at index 0, or throws when Error is set or the call was
        /// cancelled.
        /// </summary>
        public TelmeToPackage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage)(this.results[0])); } }
    }

    public partial class GetPackageWithStatsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackageWithStatsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same TelmeToPackage type as GetPackage; only the cast at index 0 is done here.
        /// </summary>
        public TelmeToPackage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage)(this.results[0])); } }
    }

    public partial class GetPackageExCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackageExCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToPackage from results[0]; null passes through, other types throw
        /// InvalidCastException.
        /// </summary>
        public TelmeToPackage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage)(this.results[0])); } }
    }

    public partial class GetPackageEmailFormatQueryStringCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackageEmailFormatQueryStringCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at results[0]; with a cancelled call this throws InvalidOperationException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class GetPackagesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackagesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An array of TelmeToPackage; the array object stored in results is returned as it is.
        /// </summary>
        public TelmeToPackage[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage[])(this.results[0])); } }
    }

    public partial class UpdatePackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdatePackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0 after the usual error and cancel checks.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdatePackageWithBaseObjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdatePackageWithBaseObjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Also TelmeToDBResult, the same type UpdatePackage returns.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetDraveliaSendPayloadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// The results array is kept as passed; nothing is validated until Result is read.
        /// </summary>
        public GetDraveliaSendPayloadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An array of DraveliaLocalSendItem, the type nested in TelmeToPackage; null passes
        /// through the cast unchanged.
        /// </summary>
        public TelmeToPackage.DraveliaLocalSendItem[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage.DraveliaLocalSendItem[])(this.results[0])); } }
    }

    public partial class ReportDraveliaLocalSendCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ReportDraveliaLocalSendCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from index 0; read Error first, since a failure is thrown from here.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class InitiatePackageDownloadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public InitiatePackageDownloadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at index 0; null stays null, and an error is rethrown wrapped in
        /// TargetInvocationException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ResetPackageDownloadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ResetPackageDownloadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String result, cast from results[0] after the cancel check.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class CreatePackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreatePackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToPackage; the getter does not cache, so each read casts again.
        /// </summary>
        public TelmeToPackage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage)(this.results[0])); } }
    }

    public partial class SubmitPackageForConversionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SubmitPackageForConversionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0] once Error and Cancelled have been checked.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class IsPackageConversionCompleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IsPackageConversionCompleteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The answer comes back as a TelmeToDBResult, not a bool.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class TranscoderNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public TranscoderNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0; a failed call throws on read.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class ZencoderNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ZencoderNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult typed like TranscoderNotification, so both can be handled alike.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class IncrementPackageClientViewsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IncrementPackageClientViewsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; an error is rethrown inside TargetInvocationException on each read.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class ActivateUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ActivateUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string from results[0]; this throws when the call was cancelled.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class IsUserActivatedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IsUserActivatedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string rather than a bool, so callers compare text.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class OnlineSignUpCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public OnlineSignUpCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String at index 0; null stays null.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SecureActSignupCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SecureActSignupCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String result cast from index 0 after the error check.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SecureActOptOutCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SecureActOptOutCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at index 0, the same shape as the sign-up and opt-in results.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SecureActOptInCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SecureActOptInCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String from results[0]; reading after a failed call throws.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class FilterIncomingEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public FilterIncomingEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at index 0; an element of another type throws InvalidCastException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class NewUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public NewUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string, not a TelmeToUser; each read re-checks Error.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class GetUserChannelUpdatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUserChannelUpdatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToUser at results[0]; null when the reply holds none.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class SendVerificationEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendVerificationEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String from index 0 after the cancel and error checks.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class GetContactsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetContactsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToUser rather than an array, unlike GetContactsForUser below.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class GetOutgoingPackagesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetOutgoingPackagesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToUser, the same type as GetContacts and GetUser.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class GetUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToUser at index 0; a failure is rethrown on read.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class LogonAsFacebookCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public LogonAsFacebookCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToUser cast from results[0]; a cancelled call throws InvalidOperationException.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class LogonWithFacebookTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public LogonWithFacebookTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToUser, typed like LogonAsFacebook.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class GetContactCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetContactCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToUser from index 0; null passes through.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class GetContactsForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetContactsForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An array of TelmeToUser; the stored array object is returned, not a copy.
        /// </summary>
        public TelmeToUser[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser[])(this.results[0])); } }
    }

    public partial class SearchUserPackagesForKeywordsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SearchUserPackagesForKeywordsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToPackage array at index 0; a failed call throws rather than giving an empty
        /// array.
        /// </summary>
        public TelmeToPackage[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage[])(this.results[0])); } }
    }

    public partial class GetPackagesForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackagesForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToManifest rather than a package array.
        /// </summary>
        public TelmeToManifest Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToManifest)(this.results[0])); } }
    }

    public partial class GetPackagesForOnlineUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackagesForOnlineUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToManifest at index 0, the same type as GetPackagesForUser.
        /// </summary>
        public TelmeToManifest Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToManifest)(this.results[0])); } }
    }

    public partial class GetUsersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUsersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToUser array from results[0] after the error and cancel checks.
        /// </summary>
        public TelmeToUser[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser[])(this.results[0])); } }
    }

    public partial class UpdateUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0; throws when Error is set.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateUserFieldsNoTimestampCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateUserFieldsNoTimestampCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, the same type as UpdateUser.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class ResetUserAccountCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ResetUserAccountCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0]; null stays null.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SetKeywordsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SetKeywordsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; an element of another type throws InvalidCastException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateUserSubscriptionsForAllUsersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateUserSubscriptionsForAllUsersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from index 0 once the cancel check has passed.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetInstallationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// Passes the caller's state object to the base class, where it is read back as UserState.
        /// </summary>
        public GetInstallationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToInstallation from results[0]; it may be null.
        /// </summary>
        public TelmeToInstallation Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToInstallation)(this.results[0])); } }
    }

    public partial class GetInstallationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetInstallationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToInstallation array at index 0.
        /// </summary>
        public TelmeToInstallation[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToInstallation[])(this.results[0])); } }
    }

    public partial class GetInstallationsByEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetInstallationsByEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Also a TelmeToInstallation array; the getter throws after a failed or cancelled call.
        /// </summary>
        public TelmeToInstallation[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToInstallation[])(this.results[0])); } }
    }

    public partial class UpdateInstallationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateInstallationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0], rechecked and recast on every read.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateInstallationWithBaseObjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateInstallationWithBaseObjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, the same type UpdateInstallation returns.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendResetPasswordEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendResetPasswordEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String at index 0; a failed call throws here.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SendDownloadLinkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendDownloadLinkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string from results[0]; null passes through.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SendInvitationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendInvitationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String result; a cancelled call throws InvalidOperationException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class QueueInvitationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public QueueInvitationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult rather than the string that SendInvitation returns.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class QueueInvitationExCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public QueueInvitationExCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, typed like QueueInvitation.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class AddRecipientToPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public AddRecipientToPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string at index 0 after the error check.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ForwardDraveliaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ForwardDraveliaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String from results[0]; null stays null.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ReplyToDraveliaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ReplyToDraveliaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String, typed like ForwardDravelia.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ChangePasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ChangePasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String at index 0; a failed call throws when read.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class ChangePasswordUpdateNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ChangePasswordUpdateNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String, typed like ChangePassword; each read repeats the checks.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class GetItemNamesFromQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetItemNamesFromQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string array from index 0; the stored array object is returned as it is.
        /// </summary>
        public string[] Result { get { base.RaiseExceptionIfNecessary(); return ((string[])(this.results[0])); } }
    }

    public partial class DeleteDatabaseItemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public DeleteDatabaseItemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0].
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class PopulateDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public PopulateDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A System.Data.DataSet from index 0; null passes through, and an error is thrown on read.
        /// </summary>
        public System.Data.DataSet Result { get { base.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    public partial class SendAdminEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendAdminEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String at index 0 after the cancel check.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SendEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String from results[0]; any error is rethrown wrapped in TargetInvocationException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class SendSubscriptionEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendSubscriptionEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String, typed like SendEmail.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class RecordStatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RecordStatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToStat rather than a TelmeToDBResult.
        /// </summary>
        public TelmeToStat Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToStat)(this.results[0])); } }
    }

    public partial class RecordViewStatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RecordViewStatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, unlike the TelmeToStat that RecordStat returns.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class RunNumericQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RunNumericQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0; the number is carried inside it, not returned directly.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetTableFromQueryWithTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetTableFromQueryWithTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToDBTable from results[0].
        /// </summary>
        public TelmeToDBTable Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBTable)(this.results[0])); } }
    }

    public partial class GetTableFromQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetTableFromQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBTable, the same type as the token variant above.
        /// </summary>
        public TelmeToDBTable Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBTable)(this.results[0])); } }
    }

    public partial class GetNotificationEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// The array is held as passed; a null array only fails when Result is read.
        /// </summary>
        public GetNotificationEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToEmailMessage at index 0; null when the reply holds none.
        /// </summary>
        public TelmeToEmailMessage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToEmailMessage)(this.results[0])); } }
    }

    public partial class LookupNotificationEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public LookupNotificationEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToEmailMessage, typed like GetNotificationEmail.
        /// </summary>
        public TelmeToEmailMessage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToEmailMessage)(this.results[0])); } }
    }

    public partial class RecordNotificationEmailActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RecordNotificationEmailActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToEmailMessage rather than a TelmeToDBResult.
        /// </summary>
        public TelmeToEmailMessage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToEmailMessage)(this.results[0])); } }
    }

    public partial class RecordViewerActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RecordViewerActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Also a TelmeToEmailMessage; throws when the call failed or was cancelled.
        /// </summary>
        public TelmeToEmailMessage Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToEmailMessage)(this.results[0])); } }
    }

    public partial class UpdateNotificationEmailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateNotificationEmailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateNotificationEmailActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateNotificationEmailActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; each read re-checks Error and Cancelled.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdateNotificationEmailActionWithStatsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateNotificationEmailActionWithStatsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, the same type as the variant without stats.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UpdatePackageFlagsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdatePackageFlagsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0].
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetDownloadURLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetDownloadURLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToDBResult, not a string, so the URL is carried inside it.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetYouTubeDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetYouTubeDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToYouTube from index 0; null passes through.
        /// </summary>
        public TelmeToYouTube Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToYouTube)(this.results[0])); } }
    }

    public partial class CreateMailChimpCampaignCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateMailChimpCampaignCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0; a failed call throws.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SubscribeToMitarenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SubscribeToMitarenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0] after the cancel check.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SubscribeToChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SubscribeToChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; an element of another type throws InvalidCastException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UnsubscribeFromChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UnsubscribeFromChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UnsubscribeFromChannelWithCommentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UnsubscribeFromChannelWithCommentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, the same type as the plain unsubscribe.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class RegisterUserChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RegisterUserChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToChannel rather than a TelmeToDBResult.
        /// </summary>
        public TelmeToChannel Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel)(this.results[0])); } }
    }

    public partial class UnregisterUserChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UnregisterUserChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToChannel, typed like RegisterUserChannel.
        /// </summary>
        public TelmeToChannel Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel)(this.results[0])); } }
    }

    public partial class IsChannelNameAvailableCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IsChannelNameAvailableCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToDBResult, not a bool, so availability is read from inside it.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetUserOwnedChannelsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUserOwnedChannelsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToChannel array from index 0.
        /// </summary>
        public TelmeToChannel[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel[])(this.results[0])); } }
    }

    public partial class GetChannelsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetChannelsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToChannel array; a failed call throws here.
        /// </summary>
        public TelmeToChannel[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel[])(this.results[0])); } }
    }

    public partial class GetChannelDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetChannelDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToChannel from results[0].
        /// </summary>
        public TelmeToChannel Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel)(this.results[0])); } }
    }

    public partial class ChangeChannelOwnerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ChangeChannelOwnerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class RenameChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RenameChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; each read repeats the cast.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToChannel, like GetChannelDetails.
        /// </summary>
        public TelmeToChannel Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel)(this.results[0])); } }
    }

    public partial class UpdateUserChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateUserChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToChannel from index 0; null passes through.
        /// </summary>
        public TelmeToChannel Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel)(this.results[0])); } }
    }

    public partial class GetSubscriptionUpdatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetSubscriptionUpdatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToChannel array at results[0].
        /// </summary>
        public TelmeToChannel[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToChannel[])(this.results[0])); } }
    }

    public partial class RemovePackageFromChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RemovePackageFromChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0 after the error check.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetPackagesRemovedFromChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackagesRemovedFromChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToPackage array from index 0; the stored array object is returned.
        /// </summary>
        public TelmeToPackage[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackage[])(this.results[0])); } }
    }

    public partial class RestorePackageToChannelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RestorePackageToChannelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, the counterpart of the remove call's result.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetStatsForReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetStatsForReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToStatReport from results[0].
        /// </summary>
        public TelmeToStatReport Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToStatReport)(this.results[0])); } }
    }

    public partial class SendTestStatReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendTestStatReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendSummaryUserReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendSummaryUserReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult; throws when Error is set.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendTestChannelUpdateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendTestChannelUpdateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0].
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class DeactivateRecordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public DeactivateRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class ActivateRecordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ActivateRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, typed like DeactivateRecord.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class SendCorporateEmailFromTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public SendCorporateEmailFromTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// String at index 0; a cancelled call throws InvalidOperationException.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    public partial class GetAnalyticsReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAnalyticsReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A GoogleAnalyticsReport from results[0]; null passes through.
        /// </summary>
        public GoogleAnalyticsReport Result { get { base.RaiseExceptionIfNecessary(); return ((GoogleAnalyticsReport)(this.results[0])); } }
    }

    public partial class TweetURLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public TweetURLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class GetUsersForRokuDeviceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUsersForRokuDeviceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToUser array from index 0.
        /// </summary>
        public TelmeToUser[] Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser[])(this.results[0])); } }
    }

    public partial class AssociateRokuDeviceWithUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public AssociateRokuDeviceWithUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult cast from results[0].
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class RokuLogonCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public RokuLogonCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single TelmeToUser; a failed call throws on read.
        /// </summary>
        public TelmeToUser Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUser)(this.results[0])); } }
    }

    public partial class GetPackagesForRokuUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetPackagesForRokuUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToManifest, like the other package-list calls for a user.
        /// </summary>
        public TelmeToManifest Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToManifest)(this.results[0])); } }
    }

    public partial class GetLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// One TelmeToLocation from index 0.
        /// </summary>
        public TelmeToLocation Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToLocation)(this.results[0])); } }
    }

    public partial class UpdateLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToLocation, the same type GetLocation returns.
        /// </summary>
        public TelmeToLocation Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToLocation)(this.results[0])); } }
    }

    public partial class UpdateUserEmailStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UpdateUserEmailStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult at index 0.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class UserQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UserQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToUserDBResult rather than a plain TelmeToDBResult.
        /// </summary>
        public TelmeToUserDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToUserDBResult)(this.results[0])); } }
    }

    public partial class PackageQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public PackageQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToPackageDBResult, the package counterpart of the user query result.
        /// </summary>
        public TelmeToPackageDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToPackageDBResult)(this.results[0])); } }
    }

    public partial class GenerateTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A TelmeToToken from results[0].
        /// </summary>
        public TelmeToToken Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToToken)(this.results[0])); } }
    }

    public partial class ValidateTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ValidateTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult, unlike the bool that IsTokenValid returns.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }

    public partial class IsTokenValidCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// Kept like the other results arrays, but Result below unboxes a value type.
        /// </summary>
        public IsTokenValidCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The only value-type result here: results[0] is unboxed to bool, so a null element throws
        /// NullReferenceException instead of giving false.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }

    public partial class CheckTokenStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CheckTokenStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToToken from index 0, the same type GenerateToken returns.
        /// </summary>
        public TelmeToToken Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToToken)(this.results[0])); } }
    }

    public partial class GenerateTokenForOAuthUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateTokenForOAuthUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToToken; a failed or cancelled call throws on read.
        /// </summary>
        public TelmeToToken Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToToken)(this.results[0])); } }
    }

    public partial class PostRatingsAndCommentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public PostRatingsAndCommentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// TelmeToDBResult from results[0]; Error is rethrown inside TargetInvocationException.
        /// </summary>
        public TelmeToDBResult Result { get { base.RaiseExceptionIfNecessary(); return ((TelmeToDBResult)(this.results[0])); } }
    }
}
