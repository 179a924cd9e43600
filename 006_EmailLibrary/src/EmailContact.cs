/*
 * Models one email correspondent for a WPF view: display name and address, first and last contact
 * dates, flag states, and a short list of recent messages, with change notices so bindings
 * refresh. Identity rests on the address alone. Equals and GetHashCode both use EmailAddress, so
 * two instances with the same address but different names count as one contact in sets and
 * dictionaries. Display helpers such as Initials, EmailDomain, ProviderType and the brushes are
 * computed from Name and EmailAddress on every read, and each read builds new objects. Properties
 * marked DataMember form the stored shape, and selection and recent emails are not among them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using MimeKit;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EmailLibrary
{
    [DataContract]
    public class EmailContact : INotifyPropertyChanged
    {
        public delegate void LogEvent(String strEvent);
        public event LogEvent OnLogEvent;
        private string name = null;
        private string emailaddress = null;
        private DateTime lastContact;
        private DateTime firstContact;
        private bool isFavorite;
        private bool isJunk;
        private bool isBulk;
        private bool isUrgent;
        private bool hasUnread;
        private bool isSelected;
        /// <summary>
        /// Holds entries newest first, capped at ten by AddRecentEmail. The MailboxAddress
        /// constructor does not set it, so it starts null on that path.
        /// </summary>
        private ObservableCollection<RecentEmail> _recentEmails;
        /// <summary>
        /// Compares the exact, case-sensitive ordinal text of EmailAddress. Any argument that is
        /// not an EmailContact, including null, gives false. The receiver's EmailAddress must be
        /// non-null for the comparison to run.
        /// </summary>
        public override bool Equals(object other)
        {
            EmailContact other_contact = other as EmailContact;

            if (other_contact == null)
            {
                return false;
            }

            return EmailAddress.Equals(other_contact.EmailAddress);
        }
        /// <summary>
        /// Kept in step with Equals so equal contacts hash alike. Because the hash follows
        /// EmailAddress, reassigning the address while the contact sits in a hash-based collection
        /// would leave it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return (EmailAddress.GetHashCode());
        }
        /// <summary>
        /// Takes the display name and address from a parsed mailbox. Unlike the parameterless
        /// constructor, it leaves RecentEmails null, which AddRecentEmail handles by creating the
        /// collection on first use.
        /// </summary>
        public EmailContact(MailboxAddress mailboxAddress)
        {
            Name = mailboxAddress.Name;
            EmailAddress = mailboxAddress.Address;
            OnPropertyChanged("Name");
            OnPropertyChanged("EmailAddress");
            OnPropertyChanged("ContactBackground");
        }
        /// <summary>
        /// Each read returns a new radial brush, blue at the centre fading to black at the rim.
        /// </summary>
        public Brush ContactBackground
        {
            get
            {
                return (new RadialGradientBrush()
                {
                    GradientStops = {new GradientStop( Colors.Blue, 0),    
                                    new GradientStop( Colors.Black, 1) }

                });
            }
        }
        /// <summary>
        /// A plain stored value whose setter raises no change notice, unlike the date and flag
        /// properties below. Initials, the avatar brush and the provider helpers read it but are
        /// not re-announced when it changes.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return (name);
            }
            set
            {
                name = value;
            }
        }
        [DataMember]
        public string EmailAddress
        {
            get
            {
                return emailaddress;
            }
            set
            {
                emailaddress = value;
            }
        }
        [DataMember]
        public int PackageCount { get; set; }
        /// <summary>
        /// Like the other notifying setters in this class, it raises PropertyChanged even when the
        /// assigned value equals the current one.
        /// </summary>
        [DataMember]
        public System.DateTime LastContact 
        { 
            get
            {
                return lastContact;
            }
            set
            {
                lastContact = value;
                OnPropertyChanged("LastContact");
            }
        }
        [DataMember]
        public System.DateTime FirstContact
        {
            get
            {
                return firstContact;
            }
            set
            {
                firstContact = value;
                OnPropertyChanged("FirstContact");
            }
        }
        [DataMember]
        public bool IsFavorite
        {
            get
            {
                return isFavorite;
            }
            set
            {
                isFavorite = value;
                OnPropertyChanged("IsFavorite");
            }
        }
        [DataMember]
        public bool IsJunk
        {
            get
            {
                return isJunk;
            }
            set
            {
                isJunk = value;
                OnPropertyChanged("IsJunk");
            }
        }
        [DataMember]
        public bool IsBulk
        {
            get
            {
                return isBulk;
            }
            set
            {
                isBulk = value;
                OnPropertyChanged("IsBulk");
            }
        }
        [DataMember]
        public bool IsUrgent
        {
            get
            {
                return isUrgent;
            }
            set
            {
                isUrgent = value;
                OnPropertyChanged("IsUrgent");
            }
        }
        [DataMember]
        public bool HasUnread
        {
            get
            {
                return hasUnread;
            }
            set
            {
                hasUnread = value;
                OnPropertyChanged("HasUnread");
            }
        }
        /// <summary>
        /// Not a DataMember, so selection is view state only. The setter raises a notice only on an
        /// actual change, which avoids redundant refreshes during list selection.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Two letters come from the first and last space-separated words of Name. For example,
        /// "Ada Byron King" splits into three parts and gives "AK", while a single word "ada" gives
        /// "A".
        /// </summary>
        public string Initials
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return EmailAddress?.Length > 0
                        ? EmailAddress[0].ToString().ToUpper()
                        : "?";

                // Splits only on spaces and drops empty entries, so runs of spaces do not create
                // empty words whose [0] would throw.
                var parts = Name.Split(
                    new[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries
                );

                if (parts.Length >= 2)
                    return (parts[0][0] + "" + parts[parts.Length - 1][0])
                           .ToUpper();

                return parts.Length > 0 ? parts[0][0].ToString().ToUpper() : "?";
            }
        }

        /// <summary>Email domain extracted from address (lowercase).</summary>
        public string EmailDomain
        {
            get
            {
                if (string.IsNullOrEmpty(EmailAddress)) return null;
                var at = EmailAddress.IndexOf('@');
                // Returns null when there is no '@' or the '@' is the last character, as in "a@",
                // so there is never an empty domain.
                if (at < 0 || at >= EmailAddress.Length - 1) return null;
                return EmailAddress.Substring(at + 1).ToLowerInvariant();
            }
        }

        /// <summary>Maps known email domains to a provider key: gmail, outlook, yahoo.</summary>
        private static readonly Dictionary<string, string> _providerDomains =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "gmail.com",      "gmail" },
                { "googlemail.com", "gmail" },
                { "outlook.com",    "outlook" },
                { "hotmail.com",    "outlook" },
                { "live.com",       "outlook" },
                { "msn.com",        "outlook" },
                { "office365.com",  "outlook" },
                { "yahoo.com",      "yahoo" },
                { "yahoo.co.uk",    "yahoo" },
                { "yahoo.ca",       "yahoo" },
                { "yahoo.com.au",   "yahoo" },
                { "ymail.com",      "yahoo" },
                { "rocketmail.com", "yahoo" },
                { "aol.com",        "yahoo" },
            };

        /// <summary>Returns "gmail", "outlook", "yahoo", or null for unknown.</summary>
        public string ProviderType
        {
            get
            {
                var domain = EmailDomain;
                // Returns the provider key only on an exact whole-domain match, so a subdomain
                // such as "mail.gmail.com" returns null. A null domain skips the lookup entirely.
                if (domain != null && _providerDomains.TryGetValue(domain, out var p))
                    return p;
                return null;
            }
        }

        /// <summary>
        /// Bindings can use this to toggle the glyph overlay. It is true exactly when ProviderType
        /// found a table match.
        /// </summary>
        public bool HasProviderLogo => ProviderType != null;

        /// <summary>Simplified SVG path data for provider glyph rendered inside the avatar.</summary>
        public string ProviderLogoPathData
        {
            // Returns geometry path markup for the matched provider's glyph, or null when no
            // provider matched, leaving a bound path with no shape.
            get
            {
                switch (ProviderType)
                {
                    // Simple envelope – works at small sizes as universal mail icon
                    case "gmail":
                        return "M20,4H4C2.9,4,2,4.9,2,6v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V6C22,4.9,21.1,4,20,4z " +
                               "M20,8l-8,5L4,8V6l8,5l8-5V8z";
                    // 4-square grid
                    case "outlook":
                        return "M11,11V2H2v9H11z M11,22V13H2v9H11z M22,11V2H13v9H22z M22,22V13H13v9H22z";
                    // Stylised Y
                    case "yahoo":
                        return "M12,2L8,10L4,2H1L7,13V22H9V13L15,2H12z M20,2L16,10H19L23,2H20z";
                    default:
                        return null;
                }
            }
        }

        /// <summary>Semi-transparent accent brush per provider for the glyph overlay.</summary>
        public System.Windows.Media.Brush ProviderLogoBrush
        {
            // Unlike the path data, this returns a brush for every case, with unknown providers
            // getting gray. Each read creates a new brush.
            get
            {
                switch (ProviderType)
                {
                    case "gmail":   return new System.Windows.Media.SolidColorBrush(
                                        System.Windows.Media.Color.FromRgb(234, 67,  53));   // Google red
                    case "outlook": return new System.Windows.Media.SolidColorBrush(
                                        System.Windows.Media.Color.FromRgb(0,   120, 212));  // Microsoft blue
                    case "yahoo":   return new System.Windows.Media.SolidColorBrush(
                                        System.Windows.Media.Color.FromRgb(111, 24,  182));  // Yahoo purple
                    default:        return new System.Windows.Media.SolidColorBrush(
                                        System.Windows.Media.Colors.Gray);
                }
            }
        }

        /// <summary>
        /// A deterministic linear-gradient avatar background derived from the
        /// contact's name/email address. The brightened shade maps to
        /// the top-left stop and a darker shade goes to the
        /// bottom-right, e.g. light blue -> dark blue.
        /// </summary>
        public Brush AvatarGradientBrush
        {
            get
            {
                // The name is the colour key when it has visible characters. Otherwise the address
                // is used, and "?" is used when both are missing.
                string key = string.IsNullOrWhiteSpace(Name) ? (EmailAddress ?? "?") : Name;
                // The hash supplies the base colour: bits 16–23 become red, 8–15 green and 0–7
                // blue. For example, a hash of 0x12345678 gives 52, 86, 120. Masking with 0xFF
                // keeps each channel in 0–255 even when the hash is negative.
                int hash = key.GetHashCode();
                byte r = (byte)((hash >> 16) & 0xFF);
                byte g = (byte)((hash >> 8)  & 0xFF);
                byte b = (byte)( hash        & 0xFF);

                // Lighten stop: add 80 to each channel (clip at 255)
                byte bri_r = (byte)Math.Min(255, r + 80);
                // Continuing the example, 52, 86, 120 becomes 132, 166, 200. A channel of 200 or
                // more would clip to 255, so the light stop can wash out towards white.
                byte bri_g = (byte)Math.Min(255, g + 80);
                byte bri_b = (byte)Math.Min(255, b + 80);

                // Darken stop: halve each channel of the lightened colour
                byte drk_r = (byte)(bri_r * 0.50);
                // Halves the lightened values and truncates, so 132, 166, 200 becomes 66, 83, 100.
                // Each dark channel is at most 127, which keeps the two stops visibly different.
                byte drk_g = (byte)(bri_g * 0.50);
                byte drk_b = (byte)(bri_b * 0.50);

                var gradient = new LinearGradientBrush
                {
                    StartPoint = new System.Windows.Point(0, 0),
                    EndPoint   = new System.Windows.Point(1, 1),
                    GradientStops =
                    {
                        new GradientStop(System.Windows.Media.Color.FromRgb(bri_r, bri_g, bri_b), 0),
                        new GradientStop(System.Windows.Media.Color.FromRgb(drk_r, drk_g, drk_b), 1)
                    }
                };
                return gradient;
            }
        }
        public ObservableCollection<RecentEmail> RecentEmails
        {
            get { return _recentEmails; }
            // Replacing the whole collection raises a notice for RecentEmails. Additions and
            // removals inside it are reported by the ObservableCollection itself.
            set { _recentEmails = value; OnPropertyChanged(nameof(RecentEmails)); }
        }
        public EmailContact()
        {
            // Starts with an empty collection so callers using this constructor can bind and add
            // without a null check.
            RecentEmails = new ObservableCollection<RecentEmail>();
        }
        /// <summary>
        /// Creates the collection if it is null, puts the new entry at index 0, then removes from
        /// the end until at most ten remain. With ten entries already present, adding one drops the
        /// oldest-positioned entry, and the list order follows call order rather than the Date
        /// values.
        /// </summary>
        public void AddRecentEmail(string subject, DateTime date, string id)
        {
            if (RecentEmails == null)
                RecentEmails = new ObservableCollection<RecentEmail>();

            RecentEmails.Insert(0, new RecentEmail
            {
                Subject = subject,
                Date = date,
                Id = id
            });

            // Keep only the 10 most recent
            while (RecentEmails.Count > 10)
                RecentEmails.RemoveAt(RecentEmails.Count - 1);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When called without an argument from a property, the compiler fills in that property's
        /// name. Handlers run synchronously on the calling thread, and nothing happens when no
        /// handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
