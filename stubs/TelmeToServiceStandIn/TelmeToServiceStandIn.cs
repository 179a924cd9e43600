// Local stand-in for the program's web service (it can't be had here): keeps in memory what it is given (users,
// sign-in tokens, channels, packages, push notifications, WebRTC signals, stats) and answers from it. No mail is
// sent: a token is valid from the start for the address and installation it was made for (as a password too, raw or
// hashed as the program saves it), and a verification email is only recorded. Users it logs on get one S3 key pair,
// made at start (its S3 part takes any signed request). Hosted with ServiceHost on basicHttpBinding at the address given to Start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using TelmeTo.ServiceReference;

namespace TelmeToServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class TelmeToServiceStandIn : ITelmeToService, IDisposable
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, TelmeToUser> _users = new Dictionary<string, TelmeToUser>();
        private readonly Dictionary<string, TelmeToToken> _tokens = new Dictionary<string, TelmeToToken>();
        private readonly Dictionary<string, TelmeToChannel> _channels = new Dictionary<string, TelmeToChannel>();
        private readonly Dictionary<string, HashSet<string>> _removed = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, TelmeToPackage> _packages = new Dictionary<string, TelmeToPackage>();
        private readonly Dictionary<string, TelmeToPushNotification> _pushes = new Dictionary<string, TelmeToPushNotification>();
        private readonly Dictionary<string, string> _pushChannels = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _signals = new Dictionary<string, string>();
        private readonly List<TelmeToStat> _stats = new List<TelmeToStat>();
        private readonly ServiceCredentials _keys = new ServiceCredentials { AWSS3AccessKey = "LOCAL" + NewID().Substring(0, 16).ToUpperInvariant(), AWSS3SecretKey = NewID() + NewID() };
        private ServiceHost _host;

        /// <summary>Hosts this service on basicHttpBinding at the address (e.g. http://127.0.0.1:8733/TelmeToService.svc).</summary>
        public void Start(string address)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            _host = new ServiceHost(this, new Uri(address));
            _host.AddServiceEndpoint(typeof(ITelmeToService), binding, "");
            _host.Open();
        }

        public void Dispose()
        {
            try { _host?.Close(); } catch (Exception) { _host?.Abort(); }
        }

        #region store helpers
        static T Copy<T>(T o) where T : class
        {
            if (o == null) return null;
            var dcs = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                dcs.WriteObject(ms, o);
                ms.Position = 0;
                return (T)dcs.ReadObject(ms);
            }
        }

        static TelmeToDBResult Result(TelmeToDBResults results, string message)
        {
            return new TelmeToDBResult { Results = results, Message = message };
        }

        static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>SHA-384 of the UTF-8 text in upper-case hex, the hash the program keeps a saved password or token as.</summary>
        static string Hash(string s)
        {
            using (var sha = System.Security.Cryptography.SHA384.Create())
                return string.Concat(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }

        TelmeToUser FindUser(string emailOrId)
        {
            if (string.IsNullOrEmpty(emailOrId)) return null;
            if (_users.TryGetValue(emailOrId, out var user)) return user;
            return _users.Values.FirstOrDefault(u => Same(u.EmailAddress, emailOrId));
        }

        TelmeToUser AddUser(string email, string password, string name)
        {
            var user = new TelmeToUser { ID = NewID(), EmailAddress = email, Password = password, Name = name ?? email, DateCreated = DateTime.UtcNow, LastUpdate = DateTime.UtcNow, ChannelSubscriptions = new object[0], UserChannels = new object[0] };
            _users[user.ID] = user;
            return user;
        }

        TelmeToChannel FindChannel(string name)
        {
            _channels.TryGetValue((name ?? "").ToLowerInvariant(), out var channel);
            return channel;
        }

        static object[] With(object[] list, string name)
        {
            var names = (list ?? new object[0]).Cast<string>().Where(n => !Same(n, name)).ToList();
            names.Add(name);
            return names.Cast<object>().ToArray();
        }

        static object[] Without(object[] list, string name)
        {
            return (list ?? new object[0]).Cast<string>().Where(n => !Same(n, name)).Cast<object>().ToArray();
        }

        bool TokenValid(string token, string emailOrId, string installationId)
        {
            var user = FindUser(emailOrId);
            return token != null && user != null && _tokens.TryGetValue(token, out var t)
                && Same(t.Email, user.EmailAddress) && (installationId == null || Same(t.DeviceName, installationId));
        }

        /// <summary>The channel's packages (those not removed from it) updated outside [oldest, latest], the range the caller holds already.</summary>
        TelmeToChannel WithPackages(TelmeToChannel channel, DateTime oldest, DateTime latest)
        {
            var copy = Copy(channel);
            _removed.TryGetValue(channel.LCName, out var removed);
            var packages = _packages.Values.Where(p => p.Channels != null && p.Channels.Any(c => Same(c, channel.Name))
                && (removed == null || !removed.Contains(p.ID))).ToList();
            copy.PackageCount = packages.Count;
            copy.DeletedPackageCount = removed?.Count ?? 0;
            if (packages.Count > 0)
            {
                copy.OldestPackageUpdateTime = packages.Min(p => p.LastUpdate);
                copy.LatestPackageUpdateTime = packages.Max(p => p.LastUpdate);
            }
            copy.Packages = packages.Where(p => p.LastUpdate > latest || p.LastUpdate < oldest).OrderByDescending(p => p.LastUpdate).Select(Copy).ToArray();
            return copy;
        }

        /// <summary>A user as the service gives out a contact.</summary>
        static TelmeToUser ContactOf(TelmeToUser user)
        {
            return new TelmeToUser { ID = user.ID, EmailAddress = user.EmailAddress, Name = user.Name, Avatar = user.Avatar, InstallationID = user.InstallationID, LastLogon = user.LastLogon, Activated = user.Activated };
        }

        /// <summary>The user's contacts: everyone the user has sent a push notification to or had one from.</summary>
        TelmeToUser[] ContactsOf(TelmeToUser user)
        {
            var ids = _pushes.Values.Where(n => n.SenderUserID == user.ID).SelectMany(n => (n.RecipientUserID ?? new object[0]).Cast<string>())
                .Concat(_pushes.Values.Where(n => n.RecipientUserID != null && n.RecipientUserID.Contains(user.ID)).Select(n => n.SenderUserID));
            return ids.Where(id => id != user.ID).Distinct().Select(FindUser).Where(u => u != null).Select(ContactOf).ToArray();
        }

        /// <summary>The user as the service gives it out: their contacts, packages sent to them in the time range and push notifications this installation has not acknowledged.</summary>
        TelmeToUser Logon(TelmeToUser user, string installationId, DateTime start, DateTime end)
        {
            user.LastLogon = DateTime.UtcNow;
            user.InstallationID = installationId;
            var copy = Copy(user);
            copy.Password = null;
            copy.Contacts = ContactsOf(user);
            copy.Packages = _packages.Values.Where(p => p.Recipients != null && p.Recipients.Any(r => Same(r.ID, user.ID) || Same(r.EmailAddress, user.EmailAddress))
                && p.LastUpdate >= start.ToUniversalTime() && p.LastUpdate <= end.ToUniversalTime()).Select(Copy).ToArray();
            copy.PushNotifications = _pushes.Values.Where(n => n.RecipientUserID != null && n.RecipientUserID.Contains(user.ID)
                && (n.NotifiedInstallations == null || !n.NotifiedInstallations.Contains(installationId))).OrderBy(n => n.DateCreated).Select(Copy).ToArray();
            copy.Result = Result(TelmeToDBResults.Success, "");
            return copy;
        }

        /// <summary>The logon's check: the user's password, or a token of theirs (for the installation, if one is named), raw or hashed as the program saves it.</summary>
        bool Recognised(TelmeToUser user, string emailOrId, string secret, string installationId)
        {
            return user != null && !string.IsNullOrEmpty(secret)
                && (secret == user.Password || TokenValid(secret, emailOrId, installationId)
                    || _tokens.Keys.Any(t => Hash(t) == secret && TokenValid(t, emailOrId, installationId)));
        }

        static TelmeToUser NotRecognised()
        {
            return new TelmeToUser { Result = Result(TelmeToDBResults.NotFound, "email address or password not recognised") };
        }
        #endregion

        #region sign-in, users and contacts
        public TelmeToToken GenerateToken(string emailOrId, string installationId, string returnUrl)
        {
            lock (_lock)
            {
                var user = FindUser(emailOrId);
                bool isNew = user == null;
                if (isNew) user = AddUser(emailOrId, null, null);
                var token = new TelmeToToken { ID = NewID(), Token = NewID(), Email = user.EmailAddress, DeviceName = installationId, NewUser = isNew, DateCreated = DateTime.UtcNow, WelcomeMessage = "welcome " + user.Name };
                _tokens[token.Token] = token;
                token.Result = Result(TelmeToDBResults.Success, "");
                return token;
            }
        }

        public TelmeToToken GenerateTokenForOAuthUser(string emailOrId, string installationId, string oauthProvider, string oauthToken)
        {
            if (string.IsNullOrEmpty(oauthToken))
                return new TelmeToToken { Result = Result(TelmeToDBResults.Error, "no " + oauthProvider + " token") };
            var token = GenerateToken(emailOrId, installationId, null);
            lock (_lock) FindUser(emailOrId).SignupType = oauthProvider;
            return token;
        }

        public bool IsTokenValid(string token, string emailOrId, string name, string installationID)
        {
            lock (_lock)
            {
                if (!TokenValid(token, emailOrId, installationID)) return false;
                var user = FindUser(emailOrId);
                user.Activated = true;
                if (!string.IsNullOrEmpty(name)) user.Name = name;
                return true;
            }
        }

        /// <summary>The S3 keys for a user the logon recognises (with what the logon sent); none for anyone else.</summary>
        public ServiceCredentials GetServiceCredentials(string token, string emailOrId, string installationId)
        {
            lock (_lock)
                return Recognised(FindUser(emailOrId), emailOrId, token, installationId) ? _keys : new ServiceCredentials();
        }

        public string NewUser(string strEmailAddress, string strPassword, string strName)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(strEmailAddress)) return "an email address is needed";
                if (FindUser(strEmailAddress) != null) return "an account for " + strEmailAddress + " exists already";
                AddUser(strEmailAddress, strPassword, strName);
                return "account created for " + strEmailAddress;
            }
        }

        public TelmeToUser GetUser(string strEmailAddressOrID, string strPassword, string strInstallationID, DateTime StartTime, DateTime EndTime)
        {
            lock (_lock)
            {
                var user = FindUser(strEmailAddressOrID);
                if (!Recognised(user, strEmailAddressOrID, strPassword, null))
                    return NotRecognised();
                return Logon(user, strInstallationID, StartTime, EndTime);
            }
        }

        public TelmeToUser LogonAsFacebook(string strEmailAddressOrID, string strFacebookID, string strInstallationID, DateTime StartTime, DateTime EndTime)
        {
            lock (_lock)
            {
                var user = FindUser(strEmailAddressOrID);
                if (user == null || string.IsNullOrEmpty(strFacebookID) || user.FacebookID != strFacebookID)
                    return NotRecognised();
                return Logon(user, strInstallationID, StartTime, EndTime);
            }
        }

        public TelmeToUser GetUserChannelUpdates(string strEmail, string strPassword, string strInstallationID, DateTime StartTime, DateTime EndTime)
        {
            return GetUser(strEmail, strPassword, strInstallationID, StartTime, EndTime);
        }

        /// <summary>Stores the user's own fields; ID, password, channels and subscriptions stay the service's.</summary>
        public TelmeToDBResult UpdateUser(TelmeToUser user)
        {
            lock (_lock)
            {
                var stored = user == null ? null : FindUser(user.ID);
                if (stored == null) return Result(TelmeToDBResults.ObjectNotFound, "no such user");
                var copy = Copy(user);
                copy.Password = stored.Password;
                copy.ChannelSubscriptions = stored.ChannelSubscriptions;
                copy.UserChannels = stored.UserChannels;
                copy.DateCreated = stored.DateCreated;
                copy.LastUpdate = DateTime.UtcNow;
                _users[stored.ID] = copy;
                return Result(TelmeToDBResults.Success, "user updated");
            }
        }

        /// <summary>Empties the account: its channels, subscriptions, packages and notifications go; the sign-in stays.</summary>
        public TelmeToDBResult ResetUserAccount(string strUserID)
        {
            lock (_lock)
            {
                var user = FindUser(strUserID);
                if (user == null) return Result(TelmeToDBResults.ObjectNotFound, "no such user");
                foreach (var name in (user.UserChannels ?? new object[0]).Cast<string>()) _channels.Remove(name.ToLowerInvariant());
                foreach (var id in _packages.Values.Where(p => p.OwnerID == user.ID).Select(p => p.ID).ToList()) _packages.Remove(id);
                foreach (var id in _pushes.Values.Where(n => n.SenderUserID == user.ID || (n.RecipientUserID != null && n.RecipientUserID.Contains(user.ID))).Select(n => n.ID).ToList()) _pushes.Remove(id);
                user.UserChannels = new object[0];
                user.ChannelSubscriptions = new object[0];
                return Result(TelmeToDBResults.Success, "account reset");
            }
        }

        public string SendVerificationEmail(string strEmail, string strNewEmail)
        {
            lock (_lock)
            {
                var user = FindUser(strEmail);
                if (user == null) return "no account for " + strEmail;
                user.StorageMessage = "verification of " + strNewEmail + " pending";
                return "a verification email would go to " + strNewEmail + " (not sent by this stand-in)";
            }
        }

        public TelmeToUser GetContact(string strEmailAddress)
        {
            lock (_lock)
            {
                var user = FindUser(strEmailAddress);
                if (user == null) return new TelmeToUser { EmailAddress = strEmailAddress, Result = Result(TelmeToDBResults.ObjectNotFound, "no such contact") };
                var contact = ContactOf(user);
                contact.Result = Result(TelmeToDBResults.Success, "");
                return contact;
            }
        }
        #endregion

        #region channels
        /// <summary>"latest" (newest first), "featured", "keywords:k" or "categories:c" (in name or description), else a name search.</summary>
        public TelmeToChannel[] GetChannels(string strSearchString)
        {
            lock (_lock)
            {
                var s = strSearchString ?? "";
                IEnumerable<TelmeToChannel> found = _channels.Values;
                if (s == "featured") found = found.Where(c => c.Featured);
                else if (s != "latest")
                {
                    var word = s.Contains(":") ? s.Substring(s.IndexOf(':') + 1) : s;
                    found = found.Where(c => (c.Name ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0
                        || (c.Description ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                return found.OrderByDescending(c => c.DateCreated).Select(c => WithPackages(c, DateTime.MinValue, DateTime.MinValue)).ToArray();
            }
        }

        public TelmeToChannel GetChannel(string strChannelName, DateTime OldestUpdate, DateTime LatestUpdate)
        {
            lock (_lock)
            {
                var channel = FindChannel(strChannelName);
                if (channel == null) return new TelmeToChannel { Name = strChannelName, Result = Result(TelmeToDBResults.ObjectNotFound, "no such channel") };
                var copy = WithPackages(channel, OldestUpdate, LatestUpdate);
                copy.Result = Result(TelmeToDBResults.Success, "");
                return copy;
            }
        }

        public TelmeToChannel[] GetSubscriptionUpdates(TelmeToChannel[] channelsToUpdate)
        {
            lock (_lock)
            {
                return (channelsToUpdate ?? new TelmeToChannel[0]).Select(c => new { asked = c, stored = FindChannel(c.Name) })
                    .Where(x => x.stored != null).Select(x => WithPackages(x.stored, x.asked.OldestPackageUpdateTime, x.asked.LatestPackageUpdateTime)).ToArray();
            }
        }

        public TelmeToDBResult IsChannelNameAvailable(string strChannelName)
        {
            lock (_lock)
            {
                if (string.IsNullOrWhiteSpace(strChannelName)) return Result(TelmeToDBResults.Error, "a name is needed");
                return FindChannel(strChannelName) == null ? Result(TelmeToDBResults.Success, strChannelName) : Result(TelmeToDBResults.Error, strChannelName + " is taken");
            }
        }

        public TelmeToChannel RegisterUserChannel(TelmeToUser Owner, TelmeToChannel Channel)
        {
            lock (_lock)
            {
                var owner = FindUser(Owner?.ID) ?? FindUser(Owner?.EmailAddress);
                if (owner == null || Channel == null || string.IsNullOrWhiteSpace(Channel.Name))
                    return new TelmeToChannel { Name = Channel?.Name, Result = Result(TelmeToDBResults.Error, "owner and channel name are needed") };
                if (FindChannel(Channel.Name) != null)
                    return new TelmeToChannel { Name = Channel.Name, Result = Result(TelmeToDBResults.Error, Channel.Name + " is taken") };
                var channel = Copy(Channel);
                channel.ID = NewID();
                channel.LCName = channel.Name.ToLowerInvariant();
                channel.OwnerID = owner.ID;
                channel.OwnerEmail = owner.EmailAddress;
                channel.OwnerName = owner.Name;
                channel.OwnerAvatar = owner.Avatar;
                channel.Packages = null;
                channel.DateCreated = channel.LastUpdate = DateTime.UtcNow;
                channel.Status = "active";
                _channels[channel.LCName] = channel;
                owner.UserChannels = With(owner.UserChannels, channel.Name);
                var copy = Copy(channel);
                copy.Result = Result(TelmeToDBResults.Success, channel.Name);
                return copy;
            }
        }

        public TelmeToChannel UnregisterUserChannel(TelmeToUser Owner, string strChannelName)
        {
            lock (_lock)
            {
                var channel = FindChannel(strChannelName);
                if (channel == null) return new TelmeToChannel { Name = strChannelName, Result = Result(TelmeToDBResults.ObjectNotFound, "no such channel") };
                if (Owner == null || channel.OwnerID != Owner.ID) return new TelmeToChannel { Name = strChannelName, Result = Result(TelmeToDBResults.Error, "not the channel's owner") };
                _channels.Remove(channel.LCName);
                foreach (var user in _users.Values)
                {
                    user.UserChannels = Without(user.UserChannels, channel.Name);
                    user.ChannelSubscriptions = Without(user.ChannelSubscriptions, channel.Name);
                }
                var copy = Copy(channel);
                copy.Status = "deleted";
                copy.Result = Result(TelmeToDBResults.Success, channel.Name);
                return copy;
            }
        }

        /// <summary>Stores the channel's description, art, share options and so on; its name, owner and ID stay.</summary>
        public TelmeToChannel UpdateUserChannel(TelmeToUser Owner, TelmeToChannel channel)
        {
            lock (_lock)
            {
                var stored = FindChannel(channel?.Name);
                if (stored == null) return new TelmeToChannel { Name = channel?.Name, Result = Result(TelmeToDBResults.ObjectNotFound, "no such channel") };
                if (Owner == null || stored.OwnerID != Owner.ID) return new TelmeToChannel { Name = channel.Name, Result = Result(TelmeToDBResults.Error, "not the channel's owner") };
                var updated = Copy(channel);
                updated.ID = stored.ID;
                updated.Name = stored.Name;
                updated.LCName = stored.LCName;
                updated.OwnerID = stored.OwnerID;
                updated.OwnerEmail = stored.OwnerEmail;
                updated.OwnerName = stored.OwnerName;
                updated.DateCreated = stored.DateCreated;
                updated.LastUpdate = DateTime.UtcNow;
                updated.Packages = null;
                _channels[stored.LCName] = updated;
                var copy = Copy(updated);
                copy.Result = Result(TelmeToDBResults.Success, updated.Name);
                return copy;
            }
        }

        public TelmeToDBResult RenameChannel(string strOldName, string strNewName, string strOwnerID)
        {
            lock (_lock)
            {
                var channel = FindChannel(strOldName);
                if (channel == null) return Result(TelmeToDBResults.ObjectNotFound, "no such channel");
                if (channel.OwnerID != strOwnerID) return Result(TelmeToDBResults.Error, "not the channel's owner");
                if (string.IsNullOrWhiteSpace(strNewName) || (FindChannel(strNewName) != null && FindChannel(strNewName) != channel))
                    return Result(TelmeToDBResults.Error, strNewName + " is taken");
                _channels.Remove(channel.LCName);
                if (_removed.TryGetValue(channel.LCName, out var removed)) { _removed.Remove(channel.LCName); _removed[strNewName.ToLowerInvariant()] = removed; }
                string oldName = channel.Name;
                channel.Name = strNewName;
                channel.LCName = strNewName.ToLowerInvariant();
                channel.LastUpdate = DateTime.UtcNow;
                _channels[channel.LCName] = channel;
                foreach (var user in _users.Values)
                {
                    if (user.UserChannels != null && user.UserChannels.Cast<string>().Any(n => Same(n, oldName))) user.UserChannels = With(Without(user.UserChannels, oldName), strNewName);
                    if (user.ChannelSubscriptions != null && user.ChannelSubscriptions.Cast<string>().Any(n => Same(n, oldName))) user.ChannelSubscriptions = With(Without(user.ChannelSubscriptions, oldName), strNewName);
                }
                foreach (var package in _packages.Values.Where(p => p.Channels != null))
                    package.Channels = package.Channels.Select(c => Same(c, oldName) ? strNewName : c).ToArray();
                return Result(TelmeToDBResults.Success, strNewName);
            }
        }

        /// <summary>The result's Message is the channel's name (the client matches it).</summary>
        public TelmeToDBResult SubscribeToChannel(string strUserID, string strChannelName)
        {
            lock (_lock)
            {
                var user = FindUser(strUserID);
                var channel = FindChannel(strChannelName);
                if (user == null || channel == null) return Result(TelmeToDBResults.ObjectNotFound, strChannelName);
                user.ChannelSubscriptions = With(user.ChannelSubscriptions, channel.Name);
                return Result(TelmeToDBResults.Success, channel.Name);
            }
        }

        public TelmeToDBResult UnsubscribeFromChannel(string strUserID, string strChannelName)
        {
            lock (_lock)
            {
                var user = FindUser(strUserID);
                if (user == null || user.ChannelSubscriptions == null || !user.ChannelSubscriptions.Cast<string>().Any(n => Same(n, strChannelName)))
                    return Result(TelmeToDBResults.ObjectNotFound, strChannelName);
                user.ChannelSubscriptions = Without(user.ChannelSubscriptions, strChannelName);
                return Result(TelmeToDBResults.Success, strChannelName);
            }
        }

        public TelmeToDBResult UnsubscribeFromChannelWithComments(string strUserID, string strChannelName, string strComments)
        {
            var result = UnsubscribeFromChannel(strUserID, strChannelName);
            if (result.Results == TelmeToDBResults.Success)
                RecordStat(new TelmeToStat { StatType = "unsubscribe", Subject = strChannelName, Details = strComments, Action = strUserID });
            return result;
        }

        public TelmeToDBResult RemovePackageFromChannel(string strPackageID, string strChannelName)
        {
            lock (_lock)
            {
                var channel = FindChannel(strChannelName);
                if (channel == null || !_packages.ContainsKey(strPackageID ?? "")) return Result(TelmeToDBResults.ObjectNotFound, strPackageID);
                if (!_removed.TryGetValue(channel.LCName, out var removed)) _removed[channel.LCName] = removed = new HashSet<string>();
                removed.Add(strPackageID);
                return Result(TelmeToDBResults.Success, strPackageID);
            }
        }

        public TelmeToPackage[] GetPackagesRemovedFromChannel(string strChannelName)
        {
            lock (_lock)
            {
                var channel = FindChannel(strChannelName);
                if (channel == null || !_removed.TryGetValue(channel.LCName, out var removed)) return new TelmeToPackage[0];
                return removed.Where(_packages.ContainsKey).Select(id => Copy(_packages[id])).ToArray();
            }
        }

        public TelmeToDBResult RestorePackageToChannel(string strPackageID, string strChannelName)
        {
            lock (_lock)
            {
                var channel = FindChannel(strChannelName);
                if (channel == null || !_removed.TryGetValue(channel.LCName, out var removed) || !removed.Remove(strPackageID ?? ""))
                    return Result(TelmeToDBResults.ObjectNotFound, strPackageID);
                return Result(TelmeToDBResults.Success, strPackageID);
            }
        }
        #endregion

        #region packages
        /// <summary>Registers a package under the sender's own ID (or gives back the one registered already).</summary>
        public TelmeToPackage NewPackage(string strPackageID)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(strPackageID)) strPackageID = NewID();
                if (!_packages.TryGetValue(strPackageID, out var package))
                    _packages[strPackageID] = package = new TelmeToPackage { ID = strPackageID, Status = PackageStatus.New, DateCreated = DateTime.UtcNow, LastUpdate = DateTime.UtcNow };
                return Copy(package);
            }
        }

        public TelmeToPackage GetPackage(string strPackageID)
        {
            lock (_lock)
            {
                _packages.TryGetValue(strPackageID ?? "", out var package);
                return Copy(package);
            }
        }

        /// <summary>Stores the package as given (its views stay the service's); a receiver's report (not bSend) adds its DownloadInstallationID to the package's log.</summary>
        public TelmeToDBResult UpdatePackage(TelmeToPackage package, bool bSend)
        {
            lock (_lock)
            {
                if (package == null || !_packages.TryGetValue(package.ID ?? "", out var stored)) return Result(TelmeToDBResults.ObjectNotFound, "no such package");
                var updated = Copy(package);
                updated.DateCreated = stored.DateCreated;
                updated.LastUpdate = DateTime.UtcNow;
                updated.ClientViews = stored.ClientViews;
                updated.ViewerIDs = stored.ViewerIDs;
                if (!bSend && !string.IsNullOrEmpty(package.DownloadInstallationID))
                    updated.PackageLog = (stored.PackageLog ?? new string[0]).Concat(new[] { DateTime.UtcNow.ToString("o") + " downloaded by " + package.DownloadInstallationID }).ToArray();
                _packages[updated.ID] = updated;
                return Result(TelmeToDBResults.Success, updated.ID);
            }
        }

        public TelmeToDBResult IncrementPackageClientViews(string strPackageID, string strUserID)
        {
            lock (_lock)
            {
                if (!_packages.TryGetValue(strPackageID ?? "", out var package)) return Result(TelmeToDBResults.ObjectNotFound, "no such package");
                package.ClientViews++;
                if (!string.IsNullOrEmpty(strUserID) && (package.ViewerIDs == null || !package.ViewerIDs.Contains(strUserID)))
                    package.ViewerIDs = (package.ViewerIDs ?? new object[0]).Concat(new object[] { strUserID }).ToArray();
                return Result(TelmeToDBResults.Success, package.ClientViews.ToString());
            }
        }
        #endregion

        #region push notifications, WebRTC signals, stats
        public TelmeToDBResult SetupPushNotifications(string strChannelUri, DateTime notificationChannelURIExpiration, string strInstallationID, string strUserID)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(strChannelUri) || string.IsNullOrEmpty(strInstallationID)) return Result(TelmeToDBResults.Error, "channel URI and installation are needed");
                _pushChannels[strInstallationID] = strChannelUri;
                return Result(TelmeToDBResults.Success, strInstallationID);
            }
        }

        /// <summary>Keeps the notification as sent (its own ID, or a new one) for its recipients to read back with their user.</summary>
        public TelmeToPushNotification SendPushNotification(TelmeToPushNotification pushNotification)
        {
            lock (_lock)
            {
                if (pushNotification == null || pushNotification.RecipientUserID == null || pushNotification.RecipientUserID.Length == 0)
                    return new TelmeToPushNotification { Result = Result(TelmeToDBResults.Error, "no recipient") };
                var push = Copy(pushNotification);
                if (string.IsNullOrEmpty(push.ID)) push.ID = NewID();
                if (push.DateCreated == default(DateTime)) push.DateCreated = DateTime.UtcNow;
                push.LastUpdate = DateTime.UtcNow;
                _pushes[push.ID] = push;
                var copy = Copy(push);
                copy.Result = Result(TelmeToDBResults.Success, "");
                return copy;
            }
        }

        public TelmeToDBResult AcknowledgePushNotification(string strPushNotificationID, string strUserID, string strInstallationID, TelmeToPushNotification.StatusEnum status)
        {
            lock (_lock)
            {
                if (!_pushes.TryGetValue(strPushNotificationID ?? "", out var push) || push.RecipientUserID == null || !push.RecipientUserID.Contains(strUserID))
                    return Result(TelmeToDBResults.ObjectNotFound, "no such notification for this user");
                push.Status = status;
                push.LastUpdate = DateTime.UtcNow;
                push.NotifiedInstallations = (push.NotifiedInstallations ?? new object[0]).Concat(new object[] { strInstallationID }).ToArray();
                return Result(TelmeToDBResults.Success, status.ToString());
            }
        }

        public TelmeToDBResult StoreWebRTCSignal(string token, string emailOrId, string installationId, string signalId, string signalData)
        {
            lock (_lock)
            {
                if (!TokenValid(token, emailOrId, installationId)) return Result(TelmeToDBResults.Error, "token not valid");
                if (string.IsNullOrEmpty(signalId)) return Result(TelmeToDBResults.Error, "no signal ID");
                _signals[signalId] = signalData;
                return Result(TelmeToDBResults.Success, signalId);
            }
        }

        /// <summary>The signal's data comes back in the result's Message.</summary>
        public TelmeToDBResult GetWebRTCSignal(string token, string emailOrId, string installationId, string signalId)
        {
            lock (_lock)
            {
                if (!TokenValid(token, emailOrId, installationId)) return Result(TelmeToDBResults.Error, "token not valid");
                return _signals.TryGetValue(signalId ?? "", out var data) ? Result(TelmeToDBResults.Success, data) : Result(TelmeToDBResults.ObjectNotFound, "no such signal");
            }
        }

        public TelmeToStat RecordStat(TelmeToStat stat)
        {
            lock (_lock)
            {
                var stored = Copy(stat) ?? new TelmeToStat();
                stored.ID = NewID();
                stored.DateCreated = stored.LastUpdate = DateTime.UtcNow;
                _stats.Add(stored);
                var copy = Copy(stored);
                copy.Result = Result(TelmeToDBResults.Success, stored.ID);
                return copy;
            }
        }
        #endregion
    }
}
