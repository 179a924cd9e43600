// The service's data contracts, as its service reference holds them (DataContract/DataMember, namespace TelmeToServices).
namespace TelmeTo.ServiceReference {
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Name="TelmeToDBObject", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToDBObject : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Holds any XML elements the DataContractSerializer read but could not match to a member
        /// of this class, such as ones a newer service adds. Writing the object back out re-emits
        /// them instead of dropping them. NonSerialized keeps the field out of binary and SOAP
        /// formatter streams only; the data contract path still reaches it through ExtensionData.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        /// <summary>
        /// The serializer fills this during deserialization and reads it again when serializing, so
        /// clearing or replacing it between a read and a write loses every unmatched element that
        /// came from the service.
        /// </summary>
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        /// <summary>
        /// Raised by the setters of this class and of every class that derives from it. Derived
        /// classes such as TelmeToChannel declare no event of their own, so one handler attached
        /// here sees their property changes too.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call reads the delegate once. With no subscribers it does nothing,
        /// and a handler removed on another thread between the check and the call cannot cause a
        /// NullReferenceException. Callers pass the property name as a literal string, so renaming
        /// a property without changing its literal leaves listeners waiting for the old name.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        /// <summary>
        /// OptionalField lets a binary formatter read streams written before this field existed,
        /// leaving it null. The data contract serializer ignores this attribute and treats the
        /// member as optional only because DataMember leaves IsRequired false.
        /// </summary>
        [OptionalField()] private string IDField;
        /// <summary>
        /// String, array and class-typed setters compare with ReferenceEquals. A different string
        /// instance holding the same text is still stored and still raises PropertyChanged, while
        /// assigning the same instance, or null over null, does nothing. Every reference-typed
        /// property below follows this rule.
        /// </summary>
        [DataMember()]
        public string ID { get { return this.IDField; } set { if (object.ReferenceEquals(this.IDField, value) != true) { this.IDField = value; this.RaisePropertyChanged("ID"); } } }
        /// <summary>
        /// DateTime setters compare with Equals, which looks only at ticks and ignores Kind.
        /// Setting a Utc value over a Local value with the same ticks counts as no change, so the
        /// field keeps the old Kind and no event fires. When the element is absent from a message,
        /// the field stays DateTime.MinValue.
        /// </summary>
        [OptionalField()] private DateTime DateCreatedField;
        [DataMember()]
        public DateTime DateCreated { get { return this.DateCreatedField; } set { if (this.DateCreatedField.Equals(value) != true) { this.DateCreatedField = value; this.RaisePropertyChanged("DateCreated"); } } }
        /// <summary>
        /// Nothing here keeps LastUpdate at or after DateCreated; each holds whatever the service
        /// sent or the caller last set.
        /// </summary>
        [OptionalField()] private DateTime LastUpdateField;
        [DataMember()]
        public DateTime LastUpdate { get { return this.LastUpdateField; } set { if (this.LastUpdateField.Equals(value) != true) { this.LastUpdateField = value; this.RaisePropertyChanged("LastUpdate"); } } }
        /// <summary>
        /// The setter raises PropertyChanged on this object only when the reference to the nested
        /// result is swapped. Edits to that result's own Results or Message raise the result's
        /// separate event, not this object's.
        /// </summary>
        [OptionalField()] private TelmeToDBResult ResultField;
        [DataMember()]
        public TelmeToDBResult Result { get { return this.ResultField; } set { if (object.ReferenceEquals(this.ResultField, value) != true) { this.ResultField = value; this.RaisePropertyChanged("Result"); } } }
    }

    /// <summary>
    /// Members carry EnumMember without a Value, so each travels on the wire as its name, for
    /// example the text Success. A name not listed here makes deserialization throw instead of
    /// falling back to a default.
    /// </summary>
    [DataContract(Name="TelmeToDBResults", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public enum TelmeToDBResults {
        /// <summary>
        /// Error is declared first, so it has numeric value 0. That is the value of a new
        /// TelmeToDBResult and of one whose Results element was missing; moving another member to
        /// the top would change that default.
        /// </summary>
        [EnumMember()] Error,
        [EnumMember()] Success,
        [EnumMember()] NotFound,
        [EnumMember()] ObjectNotFound,
        /// <summary>
        /// Success is 1, OK is 4 and TelmeToSuccess is 5, so they are distinct values. A comparison
        /// against Success alone is false for a result carrying OK or TelmeToSuccess.
        /// </summary>
        [EnumMember()] OK,
        [EnumMember()] TelmeToSuccess,
    }

    /// <summary>
    /// Travels by member name like TelmeToDBResults. New, declared first with value 0, is the
    /// default for any field of this type that is never set.
    /// </summary>
    [DataContract(Name="PackageStatus", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public enum PackageStatus {
        /// <summary>
        /// Nothing in this class orders the transitions between New, Uploading and Complete; any
        /// member can be assigned at any time.
        /// </summary>
        [EnumMember()] New,
        [EnumMember()] Uploading,
        [EnumMember()] Complete,
    }

    [Serializable()]
    [DataContract(Name="TelmeToDBResult", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToDBResult : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// TelmeToDBResult does not derive from TelmeToDBObject, so it keeps its own extension data
        /// and its own event. TelmeToUserDBResult and TelmeToPackageDBResult derive from it, add no
        /// members, and inherit both.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        /// <summary>
        /// Enum values compare by value through Equals. On a new instance, setting Error raises
        /// nothing because the field already holds 0.
        /// </summary>
        [OptionalField()] private TelmeToDBResults ResultsField;
        [DataMember()]
        public TelmeToDBResults Results { get { return this.ResultsField; } set { if (this.ResultsField.Equals(value) != true) { this.ResultsField = value; this.RaisePropertyChanged("Results"); } } }
        /// <summary>
        /// Carries free text from the service alongside Results; nothing here ties its content to
        /// the enum value.
        /// </summary>
        [OptionalField()] private string MessageField;
        [DataMember()]
        public string Message { get { return this.MessageField; } set { if (object.ReferenceEquals(this.MessageField, value) != true) { this.MessageField = value; this.RaisePropertyChanged("Message"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToUserDBResult", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToUserDBResult : TelmeToDBResult {
    }

    [Serializable()]
    [DataContract(Name="TelmeToPackageDBResult", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToPackageDBResult : TelmeToDBResult {
    }

    [Serializable()]
    [DataContract(Name="TelmeToChannel", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToChannel : TelmeToDBObject {
        /// <summary>
        /// No member sets Order, so the serializer writes base members first in alphabetical order
        /// (DateCreated, ID, LastUpdate, Result), then this class's members alphabetically, from
        /// AdsensePublisherID to VerticalBanner. On read, elements arriving outside that order are
        /// not bound to properties and end up in ExtensionData.
        /// </summary>
        [OptionalField()] private string NameField;
        [DataMember()]
        public string Name { get { return this.NameField; } set { if (object.ReferenceEquals(this.NameField, value) != true) { this.NameField = value; this.RaisePropertyChanged("Name"); } } }
        /// <summary>
        /// Stored independently of Name; setting Name does not update LCName, and the reverse holds
        /// too.
        /// </summary>
        [OptionalField()] private string LCNameField;
        [DataMember()]
        public string LCName { get { return this.LCNameField; } set { if (object.ReferenceEquals(this.LCNameField, value) != true) { this.LCNameField = value; this.RaisePropertyChanged("LCName"); } } }
        [OptionalField()] private string AvatarField;
        [DataMember()]
        public string Avatar { get { return this.AvatarField; } set { if (object.ReferenceEquals(this.AvatarField, value) != true) { this.AvatarField = value; this.RaisePropertyChanged("Avatar"); } } }
        [OptionalField()] private string DescriptionField;
        [DataMember()]
        public string Description { get { return this.DescriptionField; } set { if (object.ReferenceEquals(this.DescriptionField, value) != true) { this.DescriptionField = value; this.RaisePropertyChanged("Description"); } } }
        [OptionalField()] private string DeactivationReasonField;
        [DataMember()]
        public string DeactivationReason { get { return this.DeactivationReasonField; } set { if (object.ReferenceEquals(this.DeactivationReasonField, value) != true) { this.DeactivationReasonField = value; this.RaisePropertyChanged("DeactivationReason"); } } }
        [OptionalField()] private string StatusField;
        [DataMember()]
        public string Status { get { return this.StatusField; } set { if (object.ReferenceEquals(this.StatusField, value) != true) { this.StatusField = value; this.RaisePropertyChanged("Status"); } } }
        /// <summary>
        /// Only replacing the whole array raises PropertyChanged; writing an element in place
        /// changes the contents silently. An absent element leaves null, while an empty element
        /// deserializes to an empty array.
        /// </summary>
        [OptionalField()] private TelmeToPackage[] PackagesField;
        [DataMember()]
        public TelmeToPackage[] Packages { get { return this.PackagesField; } set { if (object.ReferenceEquals(this.PackagesField, value) != true) { this.PackagesField = value; this.RaisePropertyChanged("Packages"); } } }
        /// <summary>
        /// False both when the service sends false and when the element is absent, so the two cases
        /// cannot be told apart here.
        /// </summary>
        [OptionalField()] private bool FeaturedField;
        [DataMember()]
        public bool Featured { get { return this.FeaturedField; } set { if (this.FeaturedField.Equals(value) != true) { this.FeaturedField = value; this.RaisePropertyChanged("Featured"); } } }
        [OptionalField()] private string OwnerIDField;
        [DataMember()]
        public string OwnerID { get { return this.OwnerIDField; } set { if (object.ReferenceEquals(this.OwnerIDField, value) != true) { this.OwnerIDField = value; this.RaisePropertyChanged("OwnerID"); } } }
        [OptionalField()] private string OwnerAvatarField;
        [DataMember()]
        public string OwnerAvatar { get { return this.OwnerAvatarField; } set { if (object.ReferenceEquals(this.OwnerAvatarField, value) != true) { this.OwnerAvatarField = value; this.RaisePropertyChanged("OwnerAvatar"); } } }
        [OptionalField()] private string OwnerEmailField;
        [DataMember()]
        public string OwnerEmail { get { return this.OwnerEmailField; } set { if (object.ReferenceEquals(this.OwnerEmailField, value) != true) { this.OwnerEmailField = value; this.RaisePropertyChanged("OwnerEmail"); } } }
        [OptionalField()] private string OwnerNameField;
        [DataMember()]
        public string OwnerName { get { return this.OwnerNameField; } set { if (object.ReferenceEquals(this.OwnerNameField, value) != true) { this.OwnerNameField = value; this.RaisePropertyChanged("OwnerName"); } } }
        /// <summary>
        /// A plain integer from the service. Nothing here derives it from Packages, so Packages may
        /// be null while PackageCount is, say, 12.
        /// </summary>
        [OptionalField()] private int PackageCountField;
        [DataMember()]
        public int PackageCount { get { return this.PackageCountField; } set { if (this.PackageCountField.Equals(value) != true) { this.PackageCountField = value; this.RaisePropertyChanged("PackageCount"); } } }
        /// <summary>
        /// Counted separately from PackageCount; no code here adds, subtracts or checks the two
        /// against each other, and either defaults to 0 when absent.
        /// </summary>
        [OptionalField()] private int DeletedPackageCountField;
        [DataMember()]
        public int DeletedPackageCount { get { return this.DeletedPackageCountField; } set { if (this.DeletedPackageCountField.Equals(value) != true) { this.DeletedPackageCountField = value; this.RaisePropertyChanged("DeletedPackageCount"); } } }
        /// <summary>
        /// Null when the element is missing and an empty array when it is present with no items;
        /// callers iterating it must handle both.
        /// </summary>
        [OptionalField()] private string[] ShareOptionsField;
        [DataMember()]
        public string[] ShareOptions { get { return this.ShareOptionsField; } set { if (object.ReferenceEquals(this.ShareOptionsField, value) != true) { this.ShareOptionsField = value; this.RaisePropertyChanged("ShareOptions"); } } }
        [OptionalField()] private string AdsensePublisherIDField;
        [DataMember()]
        public string AdsensePublisherID { get { return this.AdsensePublisherIDField; } set { if (object.ReferenceEquals(this.AdsensePublisherIDField, value) != true) { this.AdsensePublisherIDField = value; this.RaisePropertyChanged("AdsensePublisherID"); } } }
        /// <summary>
        /// Declared as object[], so the serializer writes each element with its runtime type. An
        /// element whose type is neither primitive nor known to the serializer makes serialization
        /// or deserialization throw a SerializationException.
        /// </summary>
        [OptionalField()] private object[] ModeratorsField;
        [DataMember()]
        public object[] Moderators { get { return this.ModeratorsField; } set { if (object.ReferenceEquals(this.ModeratorsField, value) != true) { this.ModeratorsField = value; this.RaisePropertyChanged("Moderators"); } } }
        /// <summary>
        /// VerticalBanner, HorizontalBanner and BannerURL are three independent strings; setting
        /// one leaves the others unchanged.
        /// </summary>
        [OptionalField()] private string VerticalBannerField;
        [DataMember()]
        public string VerticalBanner { get { return this.VerticalBannerField; } set { if (object.ReferenceEquals(this.VerticalBannerField, value) != true) { this.VerticalBannerField = value; this.RaisePropertyChanged("VerticalBanner"); } } }
        [OptionalField()] private string HorizontalBannerField;
        [DataMember()]
        public string HorizontalBanner { get { return this.HorizontalBannerField; } set { if (object.ReferenceEquals(this.HorizontalBannerField, value) != true) { this.HorizontalBannerField = value; this.RaisePropertyChanged("HorizontalBanner"); } } }
        [OptionalField()] private string BannerURLField;
        [DataMember()]
        public string BannerURL { get { return this.BannerURLField; } set { if (object.ReferenceEquals(this.BannerURLField, value) != true) { this.BannerURLField = value; this.RaisePropertyChanged("BannerURL"); } } }
        /// <summary>
        /// OldestPackageUpdateTime and LatestPackageUpdateTime are not checked against each other
        /// or against Packages. Both default to DateTime.MinValue and follow the tick-only equality
        /// rule described for DateCreated.
        /// </summary>
        [OptionalField()] private DateTime OldestPackageUpdateTimeField;
        [DataMember()]
        public DateTime OldestPackageUpdateTime { get { return this.OldestPackageUpdateTimeField; } set { if (this.OldestPackageUpdateTimeField.Equals(value) != true) { this.OldestPackageUpdateTimeField = value; this.RaisePropertyChanged("OldestPackageUpdateTime"); } } }
        [OptionalField()] private DateTime LatestPackageUpdateTimeField;
        [DataMember()]
        public DateTime LatestPackageUpdateTime { get { return this.LatestPackageUpdateTimeField; } set { if (this.LatestPackageUpdateTimeField.Equals(value) != true) { this.LatestPackageUpdateTimeField = value; this.RaisePropertyChanged("LatestPackageUpdateTime"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToPushNotification", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToPushNotification : TelmeToDBObject {
        /// <summary>
        /// The contract name includes the outer class and a dot, so the type is named
        /// TelmeToPushNotification.NotificationTypeEnum on the wire. Message is declared first and
        /// so is the default of 0.
        /// </summary>
        [DataContract(Name="TelmeToPushNotification.NotificationTypeEnum", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
        public enum NotificationTypeEnum { [EnumMember()] Message, [EnumMember()] PackageMessage, [EnumMember()] ContactNotification, [EnumMember()] Chat, [EnumMember()] Meeting, [EnumMember()] System, [EnumMember()] SystemMessage, [EnumMember()] Thumbnail, [EnumMember()] VEAM, [EnumMember()] CallDeclined }
        /// <summary>
        /// New is the default of 0. The declaration order reads like a progression, but nothing in
        /// this class enforces it; Status can be set to any member directly.
        /// </summary>
        [DataContract(Name="TelmeToPushNotification.StatusEnum", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
        public enum StatusEnum { [EnumMember()] New, [EnumMember()] Started, [EnumMember()] Sent, [EnumMember()] Unread, [EnumMember()] Complete, [EnumMember()] PushNotificationSending, [EnumMember()] PushNotificationSent, [EnumMember()] PushNotificationReceived, [EnumMember()] PackageFullDownloadComplete, [EnumMember()] ThumbnailViewed }
        /// <summary>
        /// Left at Message when the element is missing from a received notification, which cannot
        /// be told apart from a notification truly sent as Message.
        /// </summary>
        [OptionalField()] private NotificationTypeEnum NotificationTypeField;
        [DataMember()]
        public NotificationTypeEnum NotificationType { get { return this.NotificationTypeField; } set { if (this.NotificationTypeField.Equals(value) != true) { this.NotificationTypeField = value; this.RaisePropertyChanged("NotificationType"); } } }
        /// <summary>
        /// This Status is a StatusEnum, while TelmeToChannel's Status is a string. The two are
        /// separate properties in sibling classes that share only the name.
        /// </summary>
        [OptionalField()] private StatusEnum StatusField;
        [DataMember()]
        public StatusEnum Status { get { return this.StatusField; } set { if (this.StatusField.Equals(value) != true) { this.StatusField = value; this.RaisePropertyChanged("Status"); } } }
        [OptionalField()] private string SubjectField;
        [DataMember()]
        public string Subject { get { return this.SubjectField; } set { if (object.ReferenceEquals(this.SubjectField, value) != true) { this.SubjectField = value; this.RaisePropertyChanged("Subject"); } } }
        [OptionalField()] private string MessageField;
        [DataMember()]
        public string Message { get { return this.MessageField; } set { if (object.ReferenceEquals(this.MessageField, value) != true) { this.MessageField = value; this.RaisePropertyChanged("Message"); } } }
        /// <summary>
        /// Tag, Thumbnail and Flags are opaque strings here; no parsing or format check is applied
        /// on set.
        /// </summary>
        [OptionalField()] private string TagField;
        [DataMember()]
        public string Tag { get { return this.TagField; } set { if (object.ReferenceEquals(this.TagField, value) != true) { this.TagField = value; this.RaisePropertyChanged("Tag"); } } }
        [OptionalField()] private string ThumbnailField;
        [DataMember()]
        public string Thumbnail { get { return this.ThumbnailField; } set { if (object.ReferenceEquals(this.ThumbnailField, value) != true) { this.ThumbnailField = value; this.RaisePropertyChanged("Thumbnail"); } } }
        [OptionalField()] private string FlagsField;
        [DataMember()]
        public string Flags { get { return this.FlagsField; } set { if (object.ReferenceEquals(this.FlagsField, value) != true) { this.FlagsField = value; this.RaisePropertyChanged("Flags"); } } }
        /// <summary>
        /// PackageID, Channel and ChatRoomID are plain string references, not object links. A
        /// notification can name any of them without the matching object being loaded.
        /// </summary>
        [OptionalField()] private string PackageIDField;
        [DataMember()]
        public string PackageID { get { return this.PackageIDField; } set { if (object.ReferenceEquals(this.PackageIDField, value) != true) { this.PackageIDField = value; this.RaisePropertyChanged("PackageID"); } } }
        [OptionalField()] private string ChannelField;
        [DataMember()]
        public string Channel { get { return this.ChannelField; } set { if (object.ReferenceEquals(this.ChannelField, value) != true) { this.ChannelField = value; this.RaisePropertyChanged("Channel"); } } }
        [OptionalField()] private string ChatRoomIDField;
        [DataMember()]
        public string ChatRoomID { get { return this.ChatRoomIDField; } set { if (object.ReferenceEquals(this.ChatRoomIDField, value) != true) { this.ChatRoomIDField = value; this.RaisePropertyChanged("ChatRoomID"); } } }
        /// <summary>
        /// The sender fields (user ID, email, name, avatar, installation ID) are set one by one and
        /// not kept consistent with each other by this class.
        /// </summary>
        [OptionalField()] private string SenderUserIDField;
        [DataMember()]
        public string SenderUserID { get { return this.SenderUserIDField; } set { if (object.ReferenceEquals(this.SenderUserIDField, value) != true) { this.SenderUserIDField = value; this.RaisePropertyChanged("SenderUserID"); } } }
        [OptionalField()] private string SenderEmailField;
        [DataMember()]
        public string SenderEmail { get { return this.SenderEmailField; } set { if (object.ReferenceEquals(this.SenderEmailField, value) != true) { this.SenderEmailField = value; this.RaisePropertyChanged("SenderEmail"); } } }
        [OptionalField()] private string SenderNameField;
        [DataMember()]
        public string SenderName { get { return this.SenderNameField; } set { if (object.ReferenceEquals(this.SenderNameField, value) != true) { this.SenderNameField = value; this.RaisePropertyChanged("SenderName"); } } }
        [OptionalField()] private string SenderAvatarField;
        [DataMember()]
        public string SenderAvatar { get { return this.SenderAvatarField; } set { if (object.ReferenceEquals(this.SenderAvatarField, value) != true) { this.SenderAvatarField = value; this.RaisePropertyChanged("SenderAvatar"); } } }
        [OptionalField()] private string SenderInstallationIDField;
        [DataMember()]
        public string SenderInstallationID { get { return this.SenderInstallationIDField; } set { if (object.ReferenceEquals(this.SenderInstallationIDField, value) != true) { this.SenderInstallationIDField = value; this.RaisePropertyChanged("SenderInstallationID"); } } }
        /// <summary>
        /// An array that can hold several user IDs. It is null when absent, and only replacing the
        /// array raises PropertyChanged.
        /// </summary>
        [OptionalField()] private string[] RecipientUserIDField;
        [DataMember()]
        public string[] RecipientUserID { get { return this.RecipientUserIDField; } set { if (object.ReferenceEquals(this.RecipientUserIDField, value) != true) { this.RecipientUserIDField = value; this.RaisePropertyChanged("RecipientUserID"); } } }
        /// <summary>
        /// Subject to the same runtime-type rule as Moderators: each element must be of a type the
        /// serializer can resolve, or the message fails to serialize or read.
        /// </summary>
        [OptionalField()] private object[] NotifiedInstallationsField;
        [DataMember()]
        public object[] NotifiedInstallations { get { return this.NotifiedInstallationsField; } set { if (object.ReferenceEquals(this.NotifiedInstallationsField, value) != true) { this.NotifiedInstallationsField = value; this.RaisePropertyChanged("NotifiedInstallations"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToInstallation", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToInstallation : TelmeToDBObject {
        /// <summary>
        /// The four build numbers are independent integers that default to 0 when absent. Nothing
        /// here checks that a minimum is at or below the matching latest value.
        /// </summary>
        [OptionalField()] private int LatestBuildField;
        [DataMember()]
        public int LatestBuild { get { return this.LatestBuildField; } set { if (this.LatestBuildField.Equals(value) != true) { this.LatestBuildField = value; this.RaisePropertyChanged("LatestBuild"); } } }
        /// <summary>
        /// The Store variants are held apart from LatestBuild and MinimumBuild; setting one pair
        /// does not change the other.
        /// </summary>
        [OptionalField()] private int LatestStoreBuildField;
        [DataMember()]
        public int LatestStoreBuild { get { return this.LatestStoreBuildField; } set { if (this.LatestStoreBuildField.Equals(value) != true) { this.LatestStoreBuildField = value; this.RaisePropertyChanged("LatestStoreBuild"); } } }
        [OptionalField()] private int MinimumBuildField;
        [DataMember()]
        public int MinimumBuild { get { return this.MinimumBuildField; } set { if (this.MinimumBuildField.Equals(value) != true) { this.MinimumBuildField = value; this.RaisePropertyChanged("MinimumBuild"); } } }
        [OptionalField()] private int MinimumStoreBuildField;
        [DataMember()]
        public int MinimumStoreBuild { get { return this.MinimumStoreBuildField; } set { if (this.MinimumStoreBuildField.Equals(value) != true) { this.MinimumStoreBuildField = value; this.RaisePropertyChanged("MinimumStoreBuild"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToManifest", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToManifest : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToToken", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToToken : TelmeToDBObject {
        /// <summary>
        /// Token, Email, DeviceName and WelcomeMessage are carried as received. Any serialized form
        /// of this object, including the data contract XML, contains Token as plain text.
        /// </summary>
        [OptionalField()] private string TokenField;
        [DataMember()]
        public string Token { get { return this.TokenField; } set { if (object.ReferenceEquals(this.TokenField, value) != true) { this.TokenField = value; this.RaisePropertyChanged("Token"); } } }
        [OptionalField()] private string EmailField;
        [DataMember()]
        public string Email { get { return this.EmailField; } set { if (object.ReferenceEquals(this.EmailField, value) != true) { this.EmailField = value; this.RaisePropertyChanged("Email"); } } }
        [OptionalField()] private string DeviceNameField;
        [DataMember()]
        public string DeviceName { get { return this.DeviceNameField; } set { if (object.ReferenceEquals(this.DeviceNameField, value) != true) { this.DeviceNameField = value; this.RaisePropertyChanged("DeviceName"); } } }
        [OptionalField()] private string WelcomeMessageField;
        [DataMember()]
        public string WelcomeMessage { get { return this.WelcomeMessageField; } set { if (object.ReferenceEquals(this.WelcomeMessageField, value) != true) { this.WelcomeMessageField = value; this.RaisePropertyChanged("WelcomeMessage"); } } }
        /// <summary>
        /// False both when the service says so and when the element is missing, so a response
        /// without NewUser reads as not new.
        /// </summary>
        [OptionalField()] private bool NewUserField;
        [DataMember()]
        public bool NewUser { get { return this.NewUserField; } set { if (this.NewUserField.Equals(value) != true) { this.NewUserField = value; this.RaisePropertyChanged("NewUser"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToMeeting", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToMeeting : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToVote", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToVote : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToSite", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToSite : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToRatingsAndComments", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToRatingsAndComments : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToLocation", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToLocation : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToStat", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToStat : TelmeToDBObject {
        /// <summary>
        /// StatType and Action are free strings, not enums, so any value is accepted on set and on
        /// read without validation.
        /// </summary>
        [OptionalField()] private string StatTypeField;
        [DataMember()]
        public string StatType { get { return this.StatTypeField; } set { if (object.ReferenceEquals(this.StatTypeField, value) != true) { this.StatTypeField = value; this.RaisePropertyChanged("StatType"); } } }
        [OptionalField()] private string SubjectField;
        [DataMember()]
        public string Subject { get { return this.SubjectField; } set { if (object.ReferenceEquals(this.SubjectField, value) != true) { this.SubjectField = value; this.RaisePropertyChanged("Subject"); } } }
        /// <summary>
        /// Details is stored as one string; this class applies no structure to it.
        /// </summary>
        [OptionalField()] private string DetailsField;
        [DataMember()]
        public string Details { get { return this.DetailsField; } set { if (object.ReferenceEquals(this.DetailsField, value) != true) { this.DetailsField = value; this.RaisePropertyChanged("Details"); } } }
        [OptionalField()] private string ActionField;
        [DataMember()]
        public string Action { get { return this.ActionField; } set { if (object.ReferenceEquals(this.ActionField, value) != true) { this.ActionField = value; this.RaisePropertyChanged("Action"); } } }
    }

    [Serializable()]
    [DataContract(Name="TelmeToStatReport", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToStatReport : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToDBTable", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToDBTable : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToAd", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToAd : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToAdCampaign", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToAdCampaign : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="TelmeToYouTube", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class TelmeToYouTube : TelmeToDBObject {
    }

    [Serializable()]
    [DataContract(Name="ServiceCredentials", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class ServiceCredentials : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// ServiceCredentials stands alone rather than deriving from TelmeToDBObject, so it has no
        /// ID, timestamps or Result, and it raises its own PropertyChanged event.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        /// <summary>
        /// Both values travel as ordinary DataMembers. Every serialized or logged form of an
        /// instance writes them out as text, exactly as received.
        /// </summary>
        [OptionalField()] private string AWSS3AccessKeyField;
        [DataMember()]
        public string AWSS3AccessKey { get { return this.AWSS3AccessKeyField; } set { if (object.ReferenceEquals(this.AWSS3AccessKeyField, value) != true) { this.AWSS3AccessKeyField = value; this.RaisePropertyChanged("AWSS3AccessKey"); } } }
        [OptionalField()] private string AWSS3SecretKeyField;
        [DataMember()]
        public string AWSS3SecretKey { get { return this.AWSS3SecretKeyField; } set { if (object.ReferenceEquals(this.AWSS3SecretKeyField, value) != true) { this.AWSS3SecretKeyField = value; this.RaisePropertyChanged("AWSS3SecretKey"); } } }
    }

    [Serializable()]
    [DataContract(Name="AjaxServiceRecipient", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class AjaxServiceRecipient : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Declares no DataMembers, so every element the service sends for this type goes into
        /// ExtensionData. That content survives only by being written back out and cannot be read
        /// through properties.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }

    [Serializable()]
    [DataContract(Name="AjaxServiceContact", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class AjaxServiceContact : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Like AjaxServiceRecipient, it has no mapped members. Its whole payload lives in
        /// ExtensionData, and PropertyChanged is never raised because no setter calls
        /// RaisePropertyChanged.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }

    [Serializable()]
    [DataContract(Name="GoogleAnalyticsReport", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class GoogleAnalyticsReport : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Receives a report with no properties mapped; its contents are kept only as extension
        /// data for round-tripping.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }

    [Serializable()]
    [DataContract(Name="GoogleAnalyticsRecord", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class GoogleAnalyticsRecord : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Carries no mapped members of its own. A record read from the service keeps its elements
        /// only in ExtensionData.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }

    [Serializable()]
    [DataContract(Name="GoogleAnalyticsSummaryRecord", Namespace="http://schemas.datacontract.org/2004/07/TelmeToServices")]
    public partial class GoogleAnalyticsSummaryRecord : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Has the same shape as GoogleAnalyticsRecord but is a separate data contract with its own
        /// name, so the serializer never treats one as the other.
        /// </summary>
        [NonSerialized()] private ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData { get { return this.extensionDataField; } set { this.extensionDataField = value; } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) { this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }
}
