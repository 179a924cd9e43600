namespace TelmeTo.ServiceReference
{
	using System.Runtime.Serialization;
	using System;

	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="TelmeToUser", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(object[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(string[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToRatingsAndComments[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToRatingsAndComments))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToDBObject))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToDBResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToDBResults))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToSite[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToSite))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToVote))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToVote[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToManifest))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.NoSyncData))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPlaylistItem[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPlaylistItem))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToUser[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToEmailMessage[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToEmailMessage))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToDBResult[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.PackageStatus))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToChannel[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToChannel))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToMeeting))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToAdCampaign))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToAd[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToAd))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToAdCampaign[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.ServiceCredentials))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToInstallation))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToInstallation[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.AjaxServiceRecipient[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.AjaxServiceRecipient))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.AjaxServiceContact))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToStat))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToDBTable))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToYouTube))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToStatReport))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToStat[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.GoogleAnalyticsReport))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.GoogleAnalyticsRecord[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.GoogleAnalyticsRecord))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.GoogleAnalyticsSummaryRecord[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.GoogleAnalyticsSummaryRecord))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToLocation))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToUserDBResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackageDBResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToToken))]
	public class TelmeToUser : TelmeTo.ServiceReference.TelmeToDBObject {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string AdCampaignIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool ActivatedField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string AvatarField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private object[] ChannelSubscriptionsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private TelmeToUser[] ContactsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool DisableChannelUpdateEmailsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool DisableFFDraveliaEmailsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool DisableSecureActEmailsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string DisableSecureActEmailsReasonField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool DisableDraveliaEmailsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string DisableDraveliaEmailsReasonField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int DupeMessageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string EmailAddressField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string FacebookIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime FacebookLegalBlastSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime FkzkBlast2SentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime FkzkBlastSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int FlaggedMessageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string[] FlaggedMessageIdsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string InstallationIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private object[] InvitationChannelsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime InvitationSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string InvitationSourceField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string InvitationStatusField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LargeAvatarField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LastCampaignEmailSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LastChannelUpdateEmailSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LastContactField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LastLogonField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LastNotificationTypeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LastSMTPResponseField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LastSMTPResponseTimeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime LatestPackageUpdateTimeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LocationField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string NameField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int NewMessageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string[] NewMessageIdsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime OldestPackageUpdateTimeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime OwnTheNetwork1SentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private TelmeToEmailMessage[] PackageUpdatesField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private TelmeToPackage[] PackagesField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string PasswordField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private TelmeToPushNotification[] PushNotificationsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime PeldalixBlastSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private object[] RokuDevicesField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private long S3StorageBytesField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime SecureActSentDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string SignupTypeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string SmallAvatarField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string StorageMessageField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int TotalMessageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int TotalOutgoingPackageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int TotalPackageCountField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private object[] UserChannelsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int ViewedField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int ViewsField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string ZipCodeField;
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string AdCampaignID {
			get {
				return this.AdCampaignIDField;
			}
			set {
				if ((object.ReferenceEquals(this.AdCampaignIDField, value) != true)) {
					this.AdCampaignIDField = value;
					this.RaisePropertyChanged("AdCampaignID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1)]
		public bool Activated {
			get {
				return this.ActivatedField;
			}
			set {
				if ((this.ActivatedField.Equals(value) != true)) {
					this.ActivatedField = value;
					this.RaisePropertyChanged("Activated");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2)]
		public string Avatar {
			get {
				return this.AvatarField;
			}
			set {
				if ((object.ReferenceEquals(this.AvatarField, value) != true)) {
					this.AvatarField = value;
					this.RaisePropertyChanged("Avatar");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=3)]
		public object[] ChannelSubscriptions {
			get {
				return this.ChannelSubscriptionsField;
			}
			set {
				if ((object.ReferenceEquals(this.ChannelSubscriptionsField, value) != true)) {
					this.ChannelSubscriptionsField = value;
					this.RaisePropertyChanged("ChannelSubscriptions");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=4)]
		public TelmeTo.ServiceReference.TelmeToUser[] Contacts {
			get {
				return this.ContactsField;
			}
			set {
				if ((object.ReferenceEquals(this.ContactsField, value) != true)) {
					this.ContactsField = value;
					this.RaisePropertyChanged("Contacts");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=5)]
		public bool DisableChannelUpdateEmails {
			get {
				return this.DisableChannelUpdateEmailsField;
			}
			set {
				if ((this.DisableChannelUpdateEmailsField.Equals(value) != true)) {
					this.DisableChannelUpdateEmailsField = value;
					this.RaisePropertyChanged("DisableChannelUpdateEmails");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=6)]
		public bool DisableFFDraveliaEmails {
			get {
				return this.DisableFFDraveliaEmailsField;
			}
			set {
				if ((this.DisableFFDraveliaEmailsField.Equals(value) != true)) {
					this.DisableFFDraveliaEmailsField = value;
					this.RaisePropertyChanged("DisableFFDraveliaEmails");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=7)]
		public bool DisableSecureActEmails {
			get {
				return this.DisableSecureActEmailsField;
			}
			set {
				if ((this.DisableSecureActEmailsField.Equals(value) != true)) {
					this.DisableSecureActEmailsField = value;
					this.RaisePropertyChanged("DisableSecureActEmails");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=8)]
		public string DisableSecureActEmailsReason {
			get {
				return this.DisableSecureActEmailsReasonField;
			}
			set {
				if ((object.ReferenceEquals(this.DisableSecureActEmailsReasonField, value) != true)) {
					this.DisableSecureActEmailsReasonField = value;
					this.RaisePropertyChanged("DisableSecureActEmailsReason");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=9)]
		public bool DisableDraveliaEmails {
			get {
				return this.DisableDraveliaEmailsField;
			}
			set {
				if ((this.DisableDraveliaEmailsField.Equals(value) != true)) {
					this.DisableDraveliaEmailsField = value;
					this.RaisePropertyChanged("DisableDraveliaEmails");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=10)]
		public string DisableDraveliaEmailsReason {
			get {
				return this.DisableDraveliaEmailsReasonField;
			}
			set {
				if ((object.ReferenceEquals(this.DisableDraveliaEmailsReasonField, value) != true)) {
					this.DisableDraveliaEmailsReasonField = value;
					this.RaisePropertyChanged("DisableDraveliaEmailsReason");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=11)]
		public int DupeMessageCount {
			get {
				return this.DupeMessageCountField;
			}
			set {
				if ((this.DupeMessageCountField.Equals(value) != true)) {
					this.DupeMessageCountField = value;
					this.RaisePropertyChanged("DupeMessageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=12)]
		public string EmailAddress {
			get {
				return this.EmailAddressField;
			}
			set {
				if ((object.ReferenceEquals(this.EmailAddressField, value) != true)) {
					this.EmailAddressField = value;
					this.RaisePropertyChanged("EmailAddress");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=13)]
		public string FacebookID {
			get {
				return this.FacebookIDField;
			}
			set {
				if ((object.ReferenceEquals(this.FacebookIDField, value) != true)) {
					this.FacebookIDField = value;
					this.RaisePropertyChanged("FacebookID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=14)]
		public System.DateTime FacebookLegalBlastSentDate {
			get {
				return this.FacebookLegalBlastSentDateField;
			}
			set {
				if ((this.FacebookLegalBlastSentDateField.Equals(value) != true)) {
					this.FacebookLegalBlastSentDateField = value;
					this.RaisePropertyChanged("FacebookLegalBlastSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=15)]
		public System.DateTime FkzkBlast2SentDate {
			get {
				return this.FkzkBlast2SentDateField;
			}
			set {
				if ((this.FkzkBlast2SentDateField.Equals(value) != true)) {
					this.FkzkBlast2SentDateField = value;
					this.RaisePropertyChanged("FkzkBlast2SentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=16)]
		public System.DateTime FkzkBlastSentDate {
			get {
				return this.FkzkBlastSentDateField;
			}
			set {
				if ((this.FkzkBlastSentDateField.Equals(value) != true)) {
					this.FkzkBlastSentDateField = value;
					this.RaisePropertyChanged("FkzkBlastSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=17)]
		public int FlaggedMessageCount {
			get {
				return this.FlaggedMessageCountField;
			}
			set {
				if ((this.FlaggedMessageCountField.Equals(value) != true)) {
					this.FlaggedMessageCountField = value;
					this.RaisePropertyChanged("FlaggedMessageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=18)]
		public string[] FlaggedMessageIds {
			get {
				return this.FlaggedMessageIdsField;
			}
			set {
				if ((object.ReferenceEquals(this.FlaggedMessageIdsField, value) != true)) {
					this.FlaggedMessageIdsField = value;
					this.RaisePropertyChanged("FlaggedMessageIds");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=19)]
		public string InstallationID {
			get {
				return this.InstallationIDField;
			}
			set {
				if ((object.ReferenceEquals(this.InstallationIDField, value) != true)) {
					this.InstallationIDField = value;
					this.RaisePropertyChanged("InstallationID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=20)]
		public object[] InvitationChannels {
			get {
				return this.InvitationChannelsField;
			}
			set {
				if ((object.ReferenceEquals(this.InvitationChannelsField, value) != true)) {
					this.InvitationChannelsField = value;
					this.RaisePropertyChanged("InvitationChannels");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=21)]
		public System.DateTime InvitationSentDate {
			get {
				return this.InvitationSentDateField;
			}
			set {
				if ((this.InvitationSentDateField.Equals(value) != true)) {
					this.InvitationSentDateField = value;
					this.RaisePropertyChanged("InvitationSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=22)]
		public string InvitationSource {
			get {
				return this.InvitationSourceField;
			}
			set {
				if ((object.ReferenceEquals(this.InvitationSourceField, value) != true)) {
					this.InvitationSourceField = value;
					this.RaisePropertyChanged("InvitationSource");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=23)]
		public string InvitationStatus {
			get {
				return this.InvitationStatusField;
			}
			set {
				if ((object.ReferenceEquals(this.InvitationStatusField, value) != true)) {
					this.InvitationStatusField = value;
					this.RaisePropertyChanged("InvitationStatus");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=24)]
		public string LargeAvatar {
			get {
				return this.LargeAvatarField;
			}
			set {
				if ((object.ReferenceEquals(this.LargeAvatarField, value) != true)) {
					this.LargeAvatarField = value;
					this.RaisePropertyChanged("LargeAvatar");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=25)]
		public System.DateTime LastCampaignEmailSentDate {
			get {
				return this.LastCampaignEmailSentDateField;
			}
			set {
				if ((this.LastCampaignEmailSentDateField.Equals(value) != true)) {
					this.LastCampaignEmailSentDateField = value;
					this.RaisePropertyChanged("LastCampaignEmailSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=26)]
		public System.DateTime LastChannelUpdateEmailSentDate {
			get {
				return this.LastChannelUpdateEmailSentDateField;
			}
			set {
				if ((this.LastChannelUpdateEmailSentDateField.Equals(value) != true)) {
					this.LastChannelUpdateEmailSentDateField = value;
					this.RaisePropertyChanged("LastChannelUpdateEmailSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=27)]
		public System.DateTime LastContact {
			get {
				return this.LastContactField;
			}
			set {
				if ((this.LastContactField.Equals(value) != true)) {
					this.LastContactField = value;
					this.RaisePropertyChanged("LastContact");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=28)]
		public System.DateTime LastLogon {
			get {
				return this.LastLogonField;
			}
			set {
				if ((this.LastLogonField.Equals(value) != true)) {
					this.LastLogonField = value;
					this.RaisePropertyChanged("LastLogon");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=29)]
		public string LastNotificationType {
			get {
				return this.LastNotificationTypeField;
			}
			set {
				if ((object.ReferenceEquals(this.LastNotificationTypeField, value) != true)) {
					this.LastNotificationTypeField = value;
					this.RaisePropertyChanged("LastNotificationType");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=30)]
		public string LastSMTPResponse {
			get {
				return this.LastSMTPResponseField;
			}
			set {
				if ((object.ReferenceEquals(this.LastSMTPResponseField, value) != true)) {
					this.LastSMTPResponseField = value;
					this.RaisePropertyChanged("LastSMTPResponse");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=31)]
		public System.DateTime LastSMTPResponseTime {
			get {
				return this.LastSMTPResponseTimeField;
			}
			set {
				if ((this.LastSMTPResponseTimeField.Equals(value) != true)) {
					this.LastSMTPResponseTimeField = value;
					this.RaisePropertyChanged("LastSMTPResponseTime");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=32)]
		public System.DateTime LatestPackageUpdateTime {
			get {
				return this.LatestPackageUpdateTimeField;
			}
			set {
				if ((this.LatestPackageUpdateTimeField.Equals(value) != true)) {
					this.LatestPackageUpdateTimeField = value;
					this.RaisePropertyChanged("LatestPackageUpdateTime");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=33)]
		public string Location {
			get {
				return this.LocationField;
			}
			set {
				if ((object.ReferenceEquals(this.LocationField, value) != true)) {
					this.LocationField = value;
					this.RaisePropertyChanged("Location");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=34)]
		public string Name {
			get {
				return this.NameField;
			}
			set {
				if ((object.ReferenceEquals(this.NameField, value) != true)) {
					this.NameField = value;
					this.RaisePropertyChanged("Name");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=35)]
		public int NewMessageCount {
			get {
				return this.NewMessageCountField;
			}
			set {
				if ((this.NewMessageCountField.Equals(value) != true)) {
					this.NewMessageCountField = value;
					this.RaisePropertyChanged("NewMessageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=36)]
		public string[] NewMessageIds {
			get {
				return this.NewMessageIdsField;
			}
			set {
				if ((object.ReferenceEquals(this.NewMessageIdsField, value) != true)) {
					this.NewMessageIdsField = value;
					this.RaisePropertyChanged("NewMessageIds");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=37)]
		public System.DateTime OldestPackageUpdateTime {
			get {
				return this.OldestPackageUpdateTimeField;
			}
			set {
				if ((this.OldestPackageUpdateTimeField.Equals(value) != true)) {
					this.OldestPackageUpdateTimeField = value;
					this.RaisePropertyChanged("OldestPackageUpdateTime");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=38)]
		public System.DateTime OwnTheNetwork1SentDate {
			get {
				return this.OwnTheNetwork1SentDateField;
			}
			set {
				if ((this.OwnTheNetwork1SentDateField.Equals(value) != true)) {
					this.OwnTheNetwork1SentDateField = value;
					this.RaisePropertyChanged("OwnTheNetwork1SentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=39)]
		public TelmeToEmailMessage[] PackageUpdates {
			get {
				return this.PackageUpdatesField;
			}
			set {
				if ((object.ReferenceEquals(this.PackageUpdatesField, value) != true)) {
					this.PackageUpdatesField = value;
					this.RaisePropertyChanged("PackageUpdates");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=40)]
		public TelmeToPackage[] Packages {
			get {
				return this.PackagesField;
			}
			set {
				if ((object.ReferenceEquals(this.PackagesField, value) != true)) {
					this.PackagesField = value;
					this.RaisePropertyChanged("Packages");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=41)]
		public string Password {
			get {
				return this.PasswordField;
			}
			set {
				if ((object.ReferenceEquals(this.PasswordField, value) != true)) {
					this.PasswordField = value;
					this.RaisePropertyChanged("Password");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=42)]
		public TelmeToPushNotification[] PushNotifications {
			get {
				return this.PushNotificationsField;
			}
			set {
				if ((object.ReferenceEquals(this.PushNotificationsField, value) != true)) {
					this.PushNotificationsField = value;
					this.RaisePropertyChanged("PushNotifications");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=43)]
		public System.DateTime PeldalixBlastSentDate {
			get {
				return this.PeldalixBlastSentDateField;
			}
			set {
				if ((this.PeldalixBlastSentDateField.Equals(value) != true)) {
					this.PeldalixBlastSentDateField = value;
					this.RaisePropertyChanged("PeldalixBlastSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=44)]
		public object[] RokuDevices {
			get {
				return this.RokuDevicesField;
			}
			set {
				if ((object.ReferenceEquals(this.RokuDevicesField, value) != true)) {
					this.RokuDevicesField = value;
					this.RaisePropertyChanged("RokuDevices");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=45)]
		public long S3StorageBytes {
			get {
				return this.S3StorageBytesField;
			}
			set {
				if ((this.S3StorageBytesField.Equals(value) != true)) {
					this.S3StorageBytesField = value;
					this.RaisePropertyChanged("S3StorageBytes");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=46)]
		public System.DateTime SecureActSentDate {
			get {
				return this.SecureActSentDateField;
			}
			set {
				if ((this.SecureActSentDateField.Equals(value) != true)) {
					this.SecureActSentDateField = value;
					this.RaisePropertyChanged("SecureActSentDate");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=47)]
		public string SignupType {
			get {
				return this.SignupTypeField;
			}
			set {
				if ((object.ReferenceEquals(this.SignupTypeField, value) != true)) {
					this.SignupTypeField = value;
					this.RaisePropertyChanged("SignupType");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=48)]
		public string SmallAvatar {
			get {
				return this.SmallAvatarField;
			}
			set {
				if ((object.ReferenceEquals(this.SmallAvatarField, value) != true)) {
					this.SmallAvatarField = value;
					this.RaisePropertyChanged("SmallAvatar");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=49)]
		public string StorageMessage {
			get {
				return this.StorageMessageField;
			}
			set {
				if ((object.ReferenceEquals(this.StorageMessageField, value) != true)) {
					this.StorageMessageField = value;
					this.RaisePropertyChanged("StorageMessage");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=50)]
		public int TotalMessageCount {
			get {
				return this.TotalMessageCountField;
			}
			set {
				if ((this.TotalMessageCountField.Equals(value) != true)) {
					this.TotalMessageCountField = value;
					this.RaisePropertyChanged("TotalMessageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=51)]
		public int TotalOutgoingPackageCount {
			get {
				return this.TotalOutgoingPackageCountField;
			}
			set {
				if ((this.TotalOutgoingPackageCountField.Equals(value) != true)) {
					this.TotalOutgoingPackageCountField = value;
					this.RaisePropertyChanged("TotalOutgoingPackageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=52)]
		public int TotalPackageCount {
			get {
				return this.TotalPackageCountField;
			}
			set {
				if ((this.TotalPackageCountField.Equals(value) != true)) {
					this.TotalPackageCountField = value;
					this.RaisePropertyChanged("TotalPackageCount");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=53)]
		public object[] UserChannels {
			get {
				return this.UserChannelsField;
			}
			set {
				if ((object.ReferenceEquals(this.UserChannelsField, value) != true)) {
					this.UserChannelsField = value;
					this.RaisePropertyChanged("UserChannels");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=54)]
		public int Viewed {
			get {
				return this.ViewedField;
			}
			set {
				if ((this.ViewedField.Equals(value) != true)) {
					this.ViewedField = value;
					this.RaisePropertyChanged("Viewed");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=55)]
		public int Views {
			get {
				return this.ViewsField;
			}
			set {
				if ((this.ViewsField.Equals(value) != true)) {
					this.ViewsField = value;
					this.RaisePropertyChanged("Views");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=56)]
		public string ZipCode {
			get {
				return this.ZipCodeField;
			}
			set {
				if ((object.ReferenceEquals(this.ZipCodeField, value) != true)) {
					this.ZipCodeField = value;
					this.RaisePropertyChanged("ZipCode");
				}
			}
		}
	}
}
