/*
 * Holds one email account's settings and secrets, saves them with DataContractSerializer to a
 * per-account credentials.xml file, and raises change notifications so a WPF view can switch its
 * login panels. The secret properties are plain in memory, while private DataMember twins encrypt
 * them with DPAPI during Save and decrypt them during LoadCredentialsFromFile. The account folder
 * comes from the root directory held by EmailMasterPage.MasterPage plus Name or UserName, and
 * reading SettingsFilePath creates that folder. Save and LoadCredentialsFromFile share one static
 * lock, and loading validates the record, sets OAuth from the server domain and registers
 * Office365 email mappings.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace EmailLibrary
{
    [DataContract]
    public class EmailAccountCredentials : INotifyPropertyChanged
    {
        //API
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property and does nothing when no handler is
        /// attached, as on an object the serializer is still filling.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        // Log handler
        public delegate void LogEvent(string strEvent);
        public event LogEvent OnLogEvent;
        
        /// <summary>
        /// Explicit account name; when empty, Name falls back to a path built from UserName.
        /// </summary>
        private string _name;

        private bool isImapError;
        private string token;
        private string userName;
        private string password;
        private string microsoftAccountEmail;
        private string outlookRefreshToken;
        private string serverDomain;
        private int serverPort;
        private string folderPath;
        private string providerType; // "graph", "outlook", "imap", "gmail"
        /// <summary>
        /// Set by LoadCredentialsFromFile to the path the record was read from; it is not
        /// serialized.
        /// </summary>
        public string FilePath;
        private bool firstSyncComplete = false;

        [DataMember]
        public string UserName { get { return userName; } set { userName = value; OnPropertyChanged("UserName"); } }

        public string Token { get { return token; } set { token = value; OnPropertyChanged("Token"); } }

        [DataMember]
        public string MicrosoftAccountEmail { get { return microsoftAccountEmail; } set { microsoftAccountEmail = value; OnPropertyChanged("MicrosoftAccountEmail"); } }

        public string OutlookRefreshToken { get { return outlookRefreshToken; } set { outlookRefreshToken = value; OnPropertyChanged("OutlookRefreshToken"); } }

        public string Password { get { return password; } set { password = value; OnPropertyChanged("Password"); } }

        // The secrets are written encrypted with DPAPI for the current Windows user, under their
        // former element names; a file written before holds them as plain text, which is read as is.
        [DataMember(Name = "Token")]
        private string ProtectedToken { get { return Protect(token); } set { token = Unprotect(value); } }

        [DataMember(Name = "OutlookRefreshToken")]
        private string ProtectedOutlookRefreshToken { get { return Protect(outlookRefreshToken); } set { outlookRefreshToken = Unprotect(value); } }

        [DataMember(Name = "Password")]
        private string ProtectedPassword { get { return Protect(password); } set { password = Unprotect(value); } }

        /// <summary>
        /// Null or empty values are returned unchanged, so an absent secret stays empty in the
        /// file; any other value is UTF-8 encoded, encrypted for the current Windows user with no
        /// extra entropy, and Base64-encoded.
        /// </summary>
        private static string Protect(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Plain text that is not valid Base64 raises FormatException, and Base64 text that
            // DPAPI cannot decrypt raises CryptographicException; either way the stored string is
            // kept as the value.
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return value;
            }
        }

        [DataMember]
        public string ServerDomain { get { return serverDomain; } set { serverDomain = value; OnPropertyChanged("ServerDomain"); } }

        [DataMember]
        public int ServerPort { get { return serverPort; } set { serverPort = value; OnPropertyChanged("ServerPort"); } }

        
        /// <summary>
        /// The getter is what gets serialized, so a record saved while _name is empty stores the
        /// computed path; after loading, _name holds that path and the fallback no longer runs.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(_name))
                    return _name;

                // replace the @ so the email can be used as a folder name
                var strippedname = UserName.Replace("@", "-at-");
                return Path.Combine(EmailRootDirectory, strippedname);
            }
            set
            {
                _name = value;
            }
        }


        /// <summary>
        /// Combines the root with Name a second time; when Name is already a rooted path, as its
        /// fallback can produce, Path.Combine returns Name unchanged. Every read creates the
        /// directory if it is missing.
        /// </summary>
        public string FolderPath
        {
            get
            {
                // turn email into workable folder name and prepend root folder to it
                string folder = Path.Combine(EmailRootDirectory, Name);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }

        /// <summary>
        /// Reading FolderPath here creates the account folder, so Save can open the file with
        /// FileMode.Create in an existing directory.
        /// </summary>
        public string SettingsFilePath
        {
            get
            {
                if (FolderPath == null)
                    return null;
                return Path.Combine(FolderPath, "credentials.xml");
            }
        }

        public EmailAccountCredentials()
        {
        }

        public string EmailRootDirectory
        {
            get
            {
                return EmailMasterPage.MasterPage.EmailRootDirectory;
            }
        }

        /// <summary>
        /// DataContractSerializer does not run field initializers, so on a loaded object this
        /// starts false until LoadCredentialsFromFile assigns OAuth.
        /// </summary>
        private bool oAuth = true;
        public bool SSL = true;

        /// <summary>
        /// An IMAP error hides the basic-auth panel whatever OAuth is; otherwise the panel shows
        /// only for non-OAuth accounts.
        /// </summary>
        public Visibility BasicAuthPanelVisibilty
        {
            get
            {
                if (IsImapError)
                    return Visibility.Collapsed;
                if (!OAuth)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility OauthPanelVisibilty
        {
            get
            {
                if (OAuth)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raises notifications for each visibility property that reads IsImapError, so bound
        /// panels refresh together.
        /// </summary>
        public bool IsImapError { 
            get { return isImapError; } 
            set { 
                isImapError = value; 
                OnPropertyChanged("IsImapError"); 
                OnPropertyChanged("ImapPanelVisibility"); 
                OnPropertyChanged("OauthPanelVisibiltyNonImap"); 
                OnPropertyChanged("BasicAuthPanelVisibilty");
            } 
        }

        public Visibility ImapPanelVisibility
        {
            get
            {
                if (IsImapError)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility OauthPanelVisibiltyNonImap
        {
            get
            {
                if (OAuth && !IsImapError)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The setter also notifies the two panel visibilities computed from OAuth.
        /// </summary>
        public bool OAuth { get { return oAuth; } 
            set 
            { 
                oAuth = value; 
                OnPropertyChanged("BasicAuthPanelVisibilty");
                OnPropertyChanged("OAuth");
                OnPropertyChanged("OauthPanelVisibilty");
            } 
        }

        /// <summary>
        /// Provider type: "graph", "outlook", "imap", "gmail"
        /// If not set, will be inferred from other properties
        /// </summary>
        [DataMember]
        public string ProviderType
        {
            get
            {
                // Inference runs on each read and does not store its result; because ProviderType
                // is a DataMember, Save writes the inferred value and later loads use it directly.
                // Example: serverDomain "imap.mail.yahoo.com" matches neither exact domain but
                // contains "yahoo", giving "yahoo", while a null domain falls through to "imap".
                if (string.IsNullOrEmpty(providerType))
                {
                    // Infer from existing properties for backward compatibility
                    if (serverDomain == "imap.gmail.com")
                        return "gmail";
                    else if (serverDomain == "outlook.office365.com")
                        return "graph";
                    else if (serverDomain?.Contains("yahoo") == true)
                        return "yahoo";
                    else if (serverDomain?.Contains("aol") == true)
                        return "aol";
                    else
                        return "imap";
                }
                return providerType;
            }
            set
            {
                providerType = value;
                // UseGraphApi is computed from ProviderType, so its change is announced here as
                // well.
                OnPropertyChanged("ProviderType");
                OnPropertyChanged("UseGraphApi");
            }
        }

        /// <summary>
        /// Whether to use Microsoft Graph API for Outlook/M365 accounts
        /// </summary>
        public bool UseGraphApi
        {
            get
            {
                return ProviderType == "graph";
            }
            // Only Office365 accounts are affected: true selects "graph" and false selects
            // "outlook"; for any other serverDomain the assignment changes nothing.
            set
            {
                if (value && serverDomain == "outlook.office365.com")
                {
                    ProviderType = "graph";
                }
                else if (!value && serverDomain == "outlook.office365.com")
                {
                    ProviderType = "outlook";
                }
            }
        }

        /// <summary>
        /// Static, so saves and loads of all accounts in the process are serialized against each
        /// other and one thread cannot read a credentials file while another rewrites it.
        /// </summary>
        static object lockObject = new object();

        public void Save()
        {
            try
            {
                lock (lockObject)
                {
                    var ser = new DataContractSerializer(typeof(EmailAccountCredentials));
                    // FileMode.Create truncates an existing file, so the whole record is
                    // rewritten; serializing reads the Protected properties, which encrypts the
                    // secrets.
                    var ms = new FileStream(SettingsFilePath, FileMode.Create);
                    ser.WriteObject(ms, this);
                    ms.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when the file is missing, fails validation or cannot be read; a record that
        /// passes comes back with FilePath and OAuth set.
        /// </summary>
        public static EmailAccountCredentials LoadCredentialsFromFile(string filePath)
        {
            FileStream ms = null;
            try
            {
                lock (lockObject)
                {
                    if (File.Exists(filePath))
                    {
                        var ser = new DataContractSerializer(typeof(EmailAccountCredentials));
                        ms = new FileStream(filePath, FileMode.Open);
                        // Deserializing calls the private Protected setters, which decrypt the
                        // secrets into the plain fields.
                        var credentials = ser.ReadObject(ms) as EmailAccountCredentials;
                        ms.Close();

                        // Validate that this is actually a valid account credentials file
                        // Must have at least ServerDomain, UserName and (Password or Token)
                        if (string.IsNullOrEmpty(credentials.ServerDomain))
                        {
                            EmailMasterPage.LogEvent("LoadCredentialsFromFile: Skipping " + filePath + " - no ServerDomain");
                            return null;
                        }
                        if (string.IsNullOrEmpty(credentials.UserName))
                        {
                            EmailMasterPage.LogEvent("LoadCredentialsFromFile: Skipping " + filePath + " - no UserName");
                            return null;
                        }
                        
                        // For Gmail/Office365, credentials are held by the OAuth helper, not in this file
                        // So we allow missing password/token for those providers
                        bool isOAuthProvider = credentials.ServerDomain == "outlook.office365.com" || 
                                               credentials.ServerDomain == "imap.gmail.com";
                        
                        // Only non-OAuth accounts need a password or token: ServerDomain
                        // "imap.gmail.com" with neither passes, while "mail.b.com" with neither is
                        // skipped.
                        if (string.IsNullOrEmpty(credentials.Password) && string.IsNullOrEmpty(credentials.Token) && !isOAuthProvider)
                        {
                            EmailMasterPage.LogEvent("LoadCredentialsFromFile: Skipping " + credentials.UserName + " - no password or token for " + credentials.ServerDomain);
                            return null;
                        }

                        credentials.FilePath = filePath;
                        // OAuth is not a DataMember, so it is derived from the domain on every
                        // load.
                        credentials.OAuth = isOAuthProvider;
                        
                        // Restore email mapping for Office365 accounts loaded from disk
                        if (!string.IsNullOrEmpty(credentials.MicrosoftAccountEmail) && 
                            !string.IsNullOrEmpty(credentials.UserName) &&
                            credentials.ServerDomain == "outlook.office365.com")
                        {
                            // Passes the saved UserName and Microsoft account email pair to
                            // MitarenOAuthHelper each time an Office365 record with both values is
                            // loaded.
                            MitarenOAuthHelper.SetEmailMapping(credentials.UserName, credentials.MicrosoftAccountEmail);
                        }
                        
                        return credentials;
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes the stream if the failure happened after it was opened.
                if (ms != null)
                    ms.Close();

                // A file the serializer cannot parse is deleted, so later loads do not read it
                // again; other errors, such as I/O failures, leave the file in place.
                if (ex is SerializationException)
                    File.Delete(filePath);

                return null;
            }
            // Reached only when the file does not exist.
            if (ms != null)
                ms.Close();
            return null;
        }

        [DataMember]
        public bool FirstSyncComplete
        {
            get { return firstSyncComplete; }
            set
            {
                // Only a real change is logged and raises PropertyChanged; assigning the current
                // value does nothing. During deserialization a stored true also passes through
                // here and is logged.
                if (firstSyncComplete != value)
                {
                    EmailMasterPage.LogEvent($"EmailAccountCredentials: FirstSyncComplete changing from {firstSyncComplete} to {value}");
                    firstSyncComplete = value;
                    OnPropertyChanged("FirstSyncComplete");
                    EmailMasterPage.LogEvent($"EmailAccountCredentials: PropertyChanged event fired for FirstSyncComplete");
                }
            }
        }

    }
}
