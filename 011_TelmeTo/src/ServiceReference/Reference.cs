namespace TelmeTo.ServiceReference {
    
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TelmeToPackage", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(object[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(string[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToRatingsAndComments[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToRatingsAndComments))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBObject))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBResults))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToSite[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToSite))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToVote))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToVote[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToManifest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackage[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.NoSyncData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPlaylistItem[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPlaylistItem))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToUser[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToUser))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToEmailMessage[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToEmailMessage))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification.NotificationTypeEnum))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBResult[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPushNotification.StatusEnum))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.PackageStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToChannel[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToChannel))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToMeeting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAdCampaign))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAd[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAd))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAdCampaign[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceCredentials))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeTo.ServiceReference.TelmeToPackage.DraveliaLocalSendItem))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToInstallation))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToInstallation[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AjaxServiceRecipient[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AjaxServiceRecipient))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AjaxServiceContact))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToStat))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBTable))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToYouTube))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToStatReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToStat[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GoogleAnalyticsReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GoogleAnalyticsRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GoogleAnalyticsRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GoogleAnalyticsSummaryRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GoogleAnalyticsSummaryRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToLocation))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToUserDBResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackageDBResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToToken))]
    public class TelmeToPackage : TelmeToDBObject {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AdCampaignIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BaseBackgroundColorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CanBeViewedWithSilverlightField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ChannelsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ClientViewsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ConversionCompleteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DownloadInstallationIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FlagsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstallationIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeywordsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LastAutoTweetField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LinterThumbnailURLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool NeedsValidationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool NeedsZencodingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TelmeTo.ServiceReference.TelmeToPackage.NoSyncData NonSyncDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int OnlineViewsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OwnerAvatarField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OwnerEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OwnerIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OwnerNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] PackageLogField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TelmeToPlaylistItem[] PlayListItemsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PushNotificationIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TelmeToUser[] RecipientsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ResetDownloadInstallationIDsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ResetViewerIDsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ShareOptionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TelmeTo.ServiceReference.PackageStatus StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StatusDetailsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SubjectField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SubmittedForConversionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SuccessField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SuppressServerEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TagField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThreadIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object[] ThreadPackageIDsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TelmeToPackage[] ThreadPackagesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThumbnailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThumbnailURLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object[] ViewerIDsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ViewerUserIDField;
        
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BaseBackgroundColor {
            get {
                return this.BaseBackgroundColorField;
            }
            set {
                if ((object.ReferenceEquals(this.BaseBackgroundColorField, value) != true)) {
                    this.BaseBackgroundColorField = value;
                    this.RaisePropertyChanged("BaseBackgroundColor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanBeViewedWithSilverlight {
            get {
                return this.CanBeViewedWithSilverlightField;
            }
            set {
                if ((this.CanBeViewedWithSilverlightField.Equals(value) != true)) {
                    this.CanBeViewedWithSilverlightField = value;
                    this.RaisePropertyChanged("CanBeViewedWithSilverlight");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Channels {
            get {
                return this.ChannelsField;
            }
            set {
                if ((object.ReferenceEquals(this.ChannelsField, value) != true)) {
                    this.ChannelsField = value;
                    this.RaisePropertyChanged("Channels");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ClientViews {
            get {
                return this.ClientViewsField;
            }
            set {
                if ((this.ClientViewsField.Equals(value) != true)) {
                    this.ClientViewsField = value;
                    this.RaisePropertyChanged("ClientViews");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ConversionComplete {
            get {
                return this.ConversionCompleteField;
            }
            set {
                if ((this.ConversionCompleteField.Equals(value) != true)) {
                    this.ConversionCompleteField = value;
                    this.RaisePropertyChanged("ConversionComplete");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadInstallationID {
            get {
                return this.DownloadInstallationIDField;
            }
            set {
                if ((object.ReferenceEquals(this.DownloadInstallationIDField, value) != true)) {
                    this.DownloadInstallationIDField = value;
                    this.RaisePropertyChanged("DownloadInstallationID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Flags {
            get {
                return this.FlagsField;
            }
            set {
                if ((object.ReferenceEquals(this.FlagsField, value) != true)) {
                    this.FlagsField = value;
                    this.RaisePropertyChanged("Flags");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Keywords {
            get {
                return this.KeywordsField;
            }
            set {
                if ((object.ReferenceEquals(this.KeywordsField, value) != true)) {
                    this.KeywordsField = value;
                    this.RaisePropertyChanged("Keywords");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LastAutoTweet {
            get {
                return this.LastAutoTweetField;
            }
            set {
                if ((this.LastAutoTweetField.Equals(value) != true)) {
                    this.LastAutoTweetField = value;
                    this.RaisePropertyChanged("LastAutoTweet");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LinterThumbnailURL {
            get {
                return this.LinterThumbnailURLField;
            }
            set {
                if ((object.ReferenceEquals(this.LinterThumbnailURLField, value) != true)) {
                    this.LinterThumbnailURLField = value;
                    this.RaisePropertyChanged("LinterThumbnailURL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedsValidation {
            get {
                return this.NeedsValidationField;
            }
            set {
                if ((this.NeedsValidationField.Equals(value) != true)) {
                    this.NeedsValidationField = value;
                    this.RaisePropertyChanged("NeedsValidation");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedsZencoding {
            get {
                return this.NeedsZencodingField;
            }
            set {
                if ((this.NeedsZencodingField.Equals(value) != true)) {
                    this.NeedsZencodingField = value;
                    this.RaisePropertyChanged("NeedsZencoding");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TelmeTo.ServiceReference.TelmeToPackage.NoSyncData NonSyncData {
            get {
                return this.NonSyncDataField;
            }
            set {
                if ((object.ReferenceEquals(this.NonSyncDataField, value) != true)) {
                    this.NonSyncDataField = value;
                    this.RaisePropertyChanged("NonSyncData");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OnlineViews {
            get {
                return this.OnlineViewsField;
            }
            set {
                if ((this.OnlineViewsField.Equals(value) != true)) {
                    this.OnlineViewsField = value;
                    this.RaisePropertyChanged("OnlineViews");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OwnerAvatar {
            get {
                return this.OwnerAvatarField;
            }
            set {
                if ((object.ReferenceEquals(this.OwnerAvatarField, value) != true)) {
                    this.OwnerAvatarField = value;
                    this.RaisePropertyChanged("OwnerAvatar");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OwnerEmail {
            get {
                return this.OwnerEmailField;
            }
            set {
                if ((object.ReferenceEquals(this.OwnerEmailField, value) != true)) {
                    this.OwnerEmailField = value;
                    this.RaisePropertyChanged("OwnerEmail");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OwnerID {
            get {
                return this.OwnerIDField;
            }
            set {
                if ((object.ReferenceEquals(this.OwnerIDField, value) != true)) {
                    this.OwnerIDField = value;
                    this.RaisePropertyChanged("OwnerID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OwnerName {
            get {
                return this.OwnerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.OwnerNameField, value) != true)) {
                    this.OwnerNameField = value;
                    this.RaisePropertyChanged("OwnerName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] PackageLog {
            get {
                return this.PackageLogField;
            }
            set {
                if ((object.ReferenceEquals(this.PackageLogField, value) != true)) {
                    this.PackageLogField = value;
                    this.RaisePropertyChanged("PackageLog");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TelmeToPlaylistItem[] PlayListItems {
            get {
                return this.PlayListItemsField;
            }
            set {
                if ((object.ReferenceEquals(this.PlayListItemsField, value) != true)) {
                    this.PlayListItemsField = value;
                    this.RaisePropertyChanged("PlayListItems");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PushNotificationID {
            get {
                return this.PushNotificationIDField;
            }
            set {
                if ((object.ReferenceEquals(this.PushNotificationIDField, value) != true)) {
                    this.PushNotificationIDField = value;
                    this.RaisePropertyChanged("PushNotificationID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TelmeToUser[] Recipients {
            get {
                return this.RecipientsField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientsField, value) != true)) {
                    this.RecipientsField = value;
                    this.RaisePropertyChanged("Recipients");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ResetDownloadInstallationIDs {
            get {
                return this.ResetDownloadInstallationIDsField;
            }
            set {
                if ((object.ReferenceEquals(this.ResetDownloadInstallationIDsField, value) != true)) {
                    this.ResetDownloadInstallationIDsField = value;
                    this.RaisePropertyChanged("ResetDownloadInstallationIDs");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ResetViewerIDs {
            get {
                return this.ResetViewerIDsField;
            }
            set {
                if ((object.ReferenceEquals(this.ResetViewerIDsField, value) != true)) {
                    this.ResetViewerIDsField = value;
                    this.RaisePropertyChanged("ResetViewerIDs");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ShareOptions {
            get {
                return this.ShareOptionsField;
            }
            set {
                if ((object.ReferenceEquals(this.ShareOptionsField, value) != true)) {
                    this.ShareOptionsField = value;
                    this.RaisePropertyChanged("ShareOptions");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TelmeTo.ServiceReference.PackageStatus Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StatusDetails {
            get {
                return this.StatusDetailsField;
            }
            set {
                if ((object.ReferenceEquals(this.StatusDetailsField, value) != true)) {
                    this.StatusDetailsField = value;
                    this.RaisePropertyChanged("StatusDetails");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Subject {
            get {
                return this.SubjectField;
            }
            set {
                if ((object.ReferenceEquals(this.SubjectField, value) != true)) {
                    this.SubjectField = value;
                    this.RaisePropertyChanged("Subject");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SubmittedForConversion {
            get {
                return this.SubmittedForConversionField;
            }
            set {
                if ((this.SubmittedForConversionField.Equals(value) != true)) {
                    this.SubmittedForConversionField = value;
                    this.RaisePropertyChanged("SubmittedForConversion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Success {
            get {
                return this.SuccessField;
            }
            set {
                if ((object.ReferenceEquals(this.SuccessField, value) != true)) {
                    this.SuccessField = value;
                    this.RaisePropertyChanged("Success");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SuppressServerEmail {
            get {
                return this.SuppressServerEmailField;
            }
            set {
                if ((this.SuppressServerEmailField.Equals(value) != true)) {
                    this.SuppressServerEmailField = value;
                    this.RaisePropertyChanged("SuppressServerEmail");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Tag {
            get {
                return this.TagField;
            }
            set {
                if ((object.ReferenceEquals(this.TagField, value) != true)) {
                    this.TagField = value;
                    this.RaisePropertyChanged("Tag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ThreadID {
            get {
                return this.ThreadIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ThreadIDField, value) != true)) {
                    this.ThreadIDField = value;
                    this.RaisePropertyChanged("ThreadID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object[] ThreadPackageIDs {
            get {
                return this.ThreadPackageIDsField;
            }
            set {
                if ((object.ReferenceEquals(this.ThreadPackageIDsField, value) != true)) {
                    this.ThreadPackageIDsField = value;
                    this.RaisePropertyChanged("ThreadPackageIDs");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TelmeToPackage[] ThreadPackages {
            get {
                return this.ThreadPackagesField;
            }
            set {
                if ((object.ReferenceEquals(this.ThreadPackagesField, value) != true)) {
                    this.ThreadPackagesField = value;
                    this.RaisePropertyChanged("ThreadPackages");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Thumbnail {
            get {
                return this.ThumbnailField;
            }
            set {
                if ((object.ReferenceEquals(this.ThumbnailField, value) != true)) {
                    this.ThumbnailField = value;
                    this.RaisePropertyChanged("Thumbnail");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ThumbnailURL {
            get {
                return this.ThumbnailURLField;
            }
            set {
                if ((object.ReferenceEquals(this.ThumbnailURLField, value) != true)) {
                    this.ThumbnailURLField = value;
                    this.RaisePropertyChanged("ThumbnailURL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object[] ViewerIDs {
            get {
                return this.ViewerIDsField;
            }
            set {
                if ((object.ReferenceEquals(this.ViewerIDsField, value) != true)) {
                    this.ViewerIDsField = value;
                    this.RaisePropertyChanged("ViewerIDs");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViewerUserID {
            get {
                return this.ViewerUserIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ViewerUserIDField, value) != true)) {
                    this.ViewerUserIDField = value;
                    this.RaisePropertyChanged("ViewerUserID");
                }
            }
        }

        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="TelmeToPackage.NoSyncData", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
        public class NoSyncData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IsPersonalField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private bool IsSecureField;

            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsPersonal {
                get {
                    return this.IsPersonalField;
                }
                set {
                    if ((this.IsPersonalField.Equals(value) != true)) {
                        this.IsPersonalField = value;
                        this.RaisePropertyChanged("IsPersonal");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsSecure {
                get {
                    return this.IsSecureField;
                }
                set {
                    if ((this.IsSecureField.Equals(value) != true)) {
                        this.IsSecureField = value;
                        this.RaisePropertyChanged("IsSecure");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="TelmeToPackage.DraveliaLocalSendItem", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
        public class DraveliaLocalSendItem : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
            
            [System.NonSerializedAttribute()]
            private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string BodyS3UrlField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string RecipientEmailField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string RecipientIDField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string SenderEmailField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string SenderNameField;
            
            [System.Runtime.Serialization.OptionalFieldAttribute()]
            private string SubjectField;
            
            public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
                get {
                    return this.extensionDataField;
                }
                set {
                    this.extensionDataField = value;
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string BodyS3Url {
                get {
                    return this.BodyS3UrlField;
                }
                set {
                    if ((object.ReferenceEquals(this.BodyS3UrlField, value) != true)) {
                        this.BodyS3UrlField = value;
                        this.RaisePropertyChanged("BodyS3Url");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string RecipientEmail {
                get {
                    return this.RecipientEmailField;
                }
                set {
                    if ((object.ReferenceEquals(this.RecipientEmailField, value) != true)) {
                        this.RecipientEmailField = value;
                        this.RaisePropertyChanged("RecipientEmail");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string RecipientID {
                get {
                    return this.RecipientIDField;
                }
                set {
                    if ((object.ReferenceEquals(this.RecipientIDField, value) != true)) {
                        this.RecipientIDField = value;
                        this.RaisePropertyChanged("RecipientID");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string SenderEmail {
                get {
                    return this.SenderEmailField;
                }
                set {
                    if ((object.ReferenceEquals(this.SenderEmailField, value) != true)) {
                        this.SenderEmailField = value;
                        this.RaisePropertyChanged("SenderEmail");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string SenderName {
                get {
                    return this.SenderNameField;
                }
                set {
                    if ((object.ReferenceEquals(this.SenderNameField, value) != true)) {
                        this.SenderNameField = value;
                        this.RaisePropertyChanged("SenderName");
                    }
                }
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Subject {
                get {
                    return this.SubjectField;
                }
                set {
                    if ((object.ReferenceEquals(this.SubjectField, value) != true)) {
                        this.SubjectField = value;
                        this.RaisePropertyChanged("Subject");
                    }
                }
            }
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            
            protected void RaisePropertyChanged(string propertyName) {
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if ((propertyChanged != null)) {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TelmeToPlaylistItem", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public class TelmeToPlaylistItem : TelmeToDBObject {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CompleteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FileNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OutputURLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PackageIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SubmittedForZencodingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UrlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ZencoderJobIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ZencoderStateField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Complete {
            get {
                return this.CompleteField;
            }
            set {
                if ((this.CompleteField.Equals(value) != true)) {
                    this.CompleteField = value;
                    this.RaisePropertyChanged("Complete");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FileNameField, value) != true)) {
                    this.FileNameField = value;
                    this.RaisePropertyChanged("FileName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OutputURL {
            get {
                return this.OutputURLField;
            }
            set {
                if ((object.ReferenceEquals(this.OutputURLField, value) != true)) {
                    this.OutputURLField = value;
                    this.RaisePropertyChanged("OutputURL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PackageID {
            get {
                return this.PackageIDField;
            }
            set {
                if ((object.ReferenceEquals(this.PackageIDField, value) != true)) {
                    this.PackageIDField = value;
                    this.RaisePropertyChanged("PackageID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SubmittedForZencoding {
            get {
                return this.SubmittedForZencodingField;
            }
            set {
                if ((this.SubmittedForZencodingField.Equals(value) != true)) {
                    this.SubmittedForZencodingField = value;
                    this.RaisePropertyChanged("SubmittedForZencoding");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url {
            get {
                return this.UrlField;
            }
            set {
                if ((object.ReferenceEquals(this.UrlField, value) != true)) {
                    this.UrlField = value;
                    this.RaisePropertyChanged("Url");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ZencoderJobID {
            get {
                return this.ZencoderJobIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ZencoderJobIDField, value) != true)) {
                    this.ZencoderJobIDField = value;
                    this.RaisePropertyChanged("ZencoderJobID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ZencoderState {
            get {
                return this.ZencoderStateField;
            }
            set {
                if ((object.ReferenceEquals(this.ZencoderStateField, value) != true)) {
                    this.ZencoderStateField = value;
                    this.RaisePropertyChanged("ZencoderState");
                }
            }
        }
    }
}
