using System;

namespace TelmeTo.ServiceReference
{
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "TelmeToEmailMessage", Namespace = "http://schemas.datacontract.org/2004/07/TelmeToServices")]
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
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackage))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackage.NoSyncData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPlaylistItem[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPlaylistItem))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToUser[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToUser))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToEmailMessage[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification.NotificationTypeEnum))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToDBResult[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPushNotification.StatusEnum))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PackageStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToChannel[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToChannel))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToMeeting))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAdCampaign))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAd[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAd))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToAdCampaign[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceCredentials))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackage.DraveliaLocalSendItem[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TelmeToPackage.DraveliaLocalSendItem))]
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
    public class TelmeToEmailMessage : TelmeToDBObject
    {

        [System.Runtime.Serialization.OptionalField()]
        private object[] ActionsField;

        [System.Runtime.Serialization.OptionalField()]
        private string BodyS3UrlField;

        [System.Runtime.Serialization.OptionalField()]
        private bool CanBeViewedWithSilverlightField;

        [System.Runtime.Serialization.OptionalField()]
        private int ClientViewsField;

        [System.Runtime.Serialization.OptionalField()]
        private string EmailResultField;

        [System.Runtime.Serialization.OptionalField()]
        private int FacebookViewsField;

        [System.Runtime.Serialization.OptionalField()]
        private string FlagsField;

        [System.Runtime.Serialization.OptionalField()]
        private string LocationInfoField;

        [System.Runtime.Serialization.OptionalField()]
        private bool NeedsZencodingField;

        [System.Runtime.Serialization.OptionalField()]
        private int OnlineViewsField;

        [System.Runtime.Serialization.OptionalField()]
        private string PackageIDField;

        [System.Runtime.Serialization.OptionalField()]
        private object[] PixelViewedDateField;

        [System.Runtime.Serialization.OptionalField()]
        private string RecipientIDField;

        [System.Runtime.Serialization.OptionalField()]
        private string SenderEmailField;

        [System.Runtime.Serialization.OptionalField()]
        private string SenderIDField;

        [System.Runtime.Serialization.OptionalField()]
        private string SenderNameField;

        [System.Runtime.Serialization.OptionalField()]
        private string SmtpNotificationTypeField;

        [System.Runtime.Serialization.OptionalField()]
        private string SmtpResponseField;

        [System.Runtime.Serialization.OptionalField()]
        private string SubjectField;

        [System.Runtime.Serialization.OptionalField()]
        private string TagField;

        [System.Runtime.Serialization.OptionalField()]
        private string ThumbnailURLField;

        [System.Runtime.Serialization.OptionalField()]
        private string ToField;

        [System.Runtime.Serialization.OptionalField()]
        private string ViewURLField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public object[] Actions
        {
            get
            {
                return this.ActionsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ActionsField, value) != true))
                {
                    this.ActionsField = value;
                    this.RaisePropertyChanged("Actions");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BodyS3Url
        {
            get
            {
                return this.BodyS3UrlField;
            }
            set
            {
                if ((object.ReferenceEquals(this.BodyS3UrlField, value) != true))
                {
                    this.BodyS3UrlField = value;
                    this.RaisePropertyChanged("BodyS3Url");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanBeViewedWithSilverlight
        {
            get
            {
                return this.CanBeViewedWithSilverlightField;
            }
            set
            {
                if ((this.CanBeViewedWithSilverlightField.Equals(value) != true))
                {
                    this.CanBeViewedWithSilverlightField = value;
                    this.RaisePropertyChanged("CanBeViewedWithSilverlight");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ClientViews
        {
            get
            {
                return this.ClientViewsField;
            }
            set
            {
                if ((this.ClientViewsField.Equals(value) != true))
                {
                    this.ClientViewsField = value;
                    this.RaisePropertyChanged("ClientViews");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailResult
        {
            get
            {
                return this.EmailResultField;
            }
            set
            {
                if ((object.ReferenceEquals(this.EmailResultField, value) != true))
                {
                    this.EmailResultField = value;
                    this.RaisePropertyChanged("EmailResult");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FacebookViews
        {
            get
            {
                return this.FacebookViewsField;
            }
            set
            {
                if ((this.FacebookViewsField.Equals(value) != true))
                {
                    this.FacebookViewsField = value;
                    this.RaisePropertyChanged("FacebookViews");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Flags
        {
            get
            {
                return this.FlagsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FlagsField, value) != true))
                {
                    this.FlagsField = value;
                    this.RaisePropertyChanged("Flags");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocationInfo
        {
            get
            {
                return this.LocationInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.LocationInfoField, value) != true))
                {
                    this.LocationInfoField = value;
                    this.RaisePropertyChanged("LocationInfo");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedsZencoding
        {
            get
            {
                return this.NeedsZencodingField;
            }
            set
            {
                if ((this.NeedsZencodingField.Equals(value) != true))
                {
                    this.NeedsZencodingField = value;
                    this.RaisePropertyChanged("NeedsZencoding");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OnlineViews
        {
            get
            {
                return this.OnlineViewsField;
            }
            set
            {
                if ((this.OnlineViewsField.Equals(value) != true))
                {
                    this.OnlineViewsField = value;
                    this.RaisePropertyChanged("OnlineViews");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PackageID
        {
            get
            {
                return this.PackageIDField;
            }
            set
            {
                if ((object.ReferenceEquals(this.PackageIDField, value) != true))
                {
                    this.PackageIDField = value;
                    this.RaisePropertyChanged("PackageID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public object[] PixelViewedDate
        {
            get
            {
                return this.PixelViewedDateField;
            }
            set
            {
                if ((object.ReferenceEquals(this.PixelViewedDateField, value) != true))
                {
                    this.PixelViewedDateField = value;
                    this.RaisePropertyChanged("PixelViewedDate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RecipientID
        {
            get
            {
                return this.RecipientIDField;
            }
            set
            {
                if ((object.ReferenceEquals(this.RecipientIDField, value) != true))
                {
                    this.RecipientIDField = value;
                    this.RaisePropertyChanged("RecipientID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenderEmail
        {
            get
            {
                return this.SenderEmailField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SenderEmailField, value) != true))
                {
                    this.SenderEmailField = value;
                    this.RaisePropertyChanged("SenderEmail");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenderID
        {
            get
            {
                return this.SenderIDField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SenderIDField, value) != true))
                {
                    this.SenderIDField = value;
                    this.RaisePropertyChanged("SenderID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenderName
        {
            get
            {
                return this.SenderNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SenderNameField, value) != true))
                {
                    this.SenderNameField = value;
                    this.RaisePropertyChanged("SenderName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmtpNotificationType
        {
            get
            {
                return this.SmtpNotificationTypeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SmtpNotificationTypeField, value) != true))
                {
                    this.SmtpNotificationTypeField = value;
                    this.RaisePropertyChanged("SmtpNotificationType");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmtpResponse
        {
            get
            {
                return this.SmtpResponseField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SmtpResponseField, value) != true))
                {
                    this.SmtpResponseField = value;
                    this.RaisePropertyChanged("SmtpResponse");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Subject
        {
            get
            {
                return this.SubjectField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SubjectField, value) != true))
                {
                    this.SubjectField = value;
                    this.RaisePropertyChanged("Subject");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Tag
        {
            get
            {
                return this.TagField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TagField, value) != true))
                {
                    this.TagField = value;
                    this.RaisePropertyChanged("Tag");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ThumbnailURL
        {
            get
            {
                return this.ThumbnailURLField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ThumbnailURLField, value) != true))
                {
                    this.ThumbnailURLField = value;
                    this.RaisePropertyChanged("ThumbnailURL");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string To
        {
            get
            {
                return this.ToField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ToField, value) != true))
                {
                    this.ToField = value;
                    this.RaisePropertyChanged("To");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViewURL
        {
            get
            {
                return this.ViewURLField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ViewURLField, value) != true))
                {
                    this.ViewURLField = value;
                    this.RaisePropertyChanged("ViewURL");
                }
            }
        }
    }
}
