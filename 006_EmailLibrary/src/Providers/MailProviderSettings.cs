/*
 * Holds the default provider type, a provider configuration for each type, and domain-to-type
 * mappings. These can be loaded from JSON, from XML (converted through JSON), or from environment
 * variables, and saved back to either file format. MailProviderService keeps one settings instance
 * for the whole process behind a lock. Its Initialize method loads from an explicit path, from a
 * default file in the application base directory, or from built-in defaults. It then overlays the
 * environment settings key by key and pushes the default type and domain mappings into
 * MailProviderFactory. The Settings property creates defaults lazily if Initialize was never
 * called. CreateProvider resolves the type through these settings' mappings and passes the
 * matching configuration to the factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Mail provider settings loaded from configuration files
    /// </summary>
    public class MailProviderSettings
    {
        /// <summary>
        /// Default provider: gmail, outlook, or graph
        /// </summary>
        public string DefaultProvider { get; set; } = "outlook";

        /// <summary>
        /// Provider configurations by type
        /// </summary>
        public Dictionary<string, MailProviderConfiguration> Providers { get; set; }
            = new Dictionary<string, MailProviderConfiguration>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Domain-to-provider mappings
        /// </summary>
        public Dictionary<string, string> DomainMappings { get; set; }
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets configuration for a specific provider type
        /// </summary>
        public MailProviderConfiguration GetProviderConfig(string providerType)
        {
            // A type with no entry returns null, and the factory then falls back to that
            // provider's built-in defaults. A null providerType makes the dictionary lookup throw.
            if (Providers.TryGetValue(providerType, out var config))
                return config;

            return null;
        }

        /// <summary>
        /// Loads settings from a JSON file
        /// </summary>
        public static MailProviderSettings LoadFromJson(string filePath)
        {
            // A missing file gives a bare instance: default type "outlook" and empty dictionaries,
            // with none of the CreateDefault entries.
            if (!File.Exists(filePath))
                return new MailProviderSettings();

            var json = File.ReadAllText(filePath);
            // JSON that deserializes to null, such as the literal null, also falls back to a bare
            // instance.
            return JsonConvert.DeserializeObject<MailProviderSettings>(json) ?? new MailProviderSettings();
        }

        /// <summary>
        /// Loads settings from an XML file
        /// </summary>
        public static MailProviderSettings LoadFromXml(string filePath)
        {
            // As with JSON, a missing file gives a bare instance rather than CreateDefault.
            if (!File.Exists(filePath))
                return new MailProviderSettings();

            // XmlSerializer cannot handle the Dictionary properties, so the XML (one element per
            // property, one per key) is read through the JSON form; empty elements keep the defaults.
            var document = new XmlDocument();
            document.Load(filePath);
            // Passing true drops the root element's name, so its child elements become top-level
            // JSON properties. For example, a root holding a DefaultProvider element with the text
            // gmail becomes {"DefaultProvider":"gmail"}.
            var json = JsonConvert.SerializeXmlNode(document.DocumentElement, Newtonsoft.Json.Formatting.None, true);
            return JsonConvert.DeserializeObject<MailProviderSettings>(json, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) ?? new MailProviderSettings();
        }

        /// <summary>
        /// Loads settings from environment variables
        /// </summary>
        public static MailProviderSettings LoadFromEnvironment()
        {
            // The default provider stays unset without MAIL_DEFAULT_PROVIDER, so that merging these
            // settings does not replace the file's with "outlook".
            var settings = new MailProviderSettings { DefaultProvider = null };

            // Only a non-empty value overrides the null set above.
            var defaultProvider = Environment.GetEnvironmentVariable("MAIL_DEFAULT_PROVIDER");
            if (!string.IsNullOrEmpty(defaultProvider))
                settings.DefaultProvider = defaultProvider;

            // Gmail settings
            var gmailHost = Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_HOST");
            // A Gmail entry is created only when the host variable is set. The client id alone
            // does not create one, unlike the Outlook block below.
            if (!string.IsNullOrEmpty(gmailHost))
            {
                // The whole entry later replaces the file's Gmail configuration during the merge,
                // so unset variables fall back to these built-in values, not to values from the
                // file.
                settings.Providers["gmail"] = new MailProviderConfiguration
                {
                    ProviderType = "gmail",
                    ImapHost = gmailHost,
                    ImapPort = ParseInt(Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_PORT"), 993),
                    SmtpHost = Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_SMTP_HOST") ?? "smtp.gmail.com",
                    SmtpPort = ParseInt(Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_SMTP_PORT"), 587),
                    ClientId = Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_CLIENTID"),
                    OAuthScope = Environment.GetEnvironmentVariable("MAIL_PROVIDER_GMAIL_SCOPE") ?? "https://mail.google.com/"
                };
            }

            // Outlook settings
            var outlookHost = Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_HOST");
            // Either the host or the client id is enough to create the Outlook entry. The host
            // then defaults to the standard Office 365 server.
            if (!string.IsNullOrEmpty(outlookHost) || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_CLIENTID")))
            {
                settings.Providers["outlook"] = new MailProviderConfiguration
                {
                    ProviderType = "outlook",
                    ImapHost = outlookHost ?? "outlook.office365.com",
                    ImapPort = ParseInt(Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_PORT"), 993),
                    SmtpHost = Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_SMTP_HOST") ?? "smtp.office365.com",
                    SmtpPort = ParseInt(Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_SMTP_PORT"), 587),
                    ClientId = Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_CLIENTID"),
                    TenantId = Environment.GetEnvironmentVariable("MAIL_PROVIDER_OUTLOOK_TENANTID")
                };
            }

            // The result holds only the entries whose variables were found. This lets
            // MergeSettings touch only those keys.
            return settings;
        }

        /// <summary>
        /// Saves settings to a JSON file
        /// </summary>
        public void SaveToJson(string filePath)
        {
            // Every public property is written, and an existing file is overwritten.
            var json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Saves settings to an XML file
        /// </summary>
        public void SaveToXml(string filePath)
        {
            // The root element is named MailProviderSettings and each dictionary key becomes a
            // child element, which is the shape LoadFromXml reads back after dropping the root.
            JsonConvert.DeserializeXmlNode(JsonConvert.SerializeObject(this), "MailProviderSettings").Save(filePath);
        }

        /// <summary>
        /// Applies settings to the MailProviderFactory
        /// </summary>
        public void ApplyToFactory()
        {
            // A null or empty default leaves the factory's current default in place.
            if (!string.IsNullOrEmpty(DefaultProvider))
                MailProviderFactory.DefaultProviderType = DefaultProvider;

            // Mappings are added or overwritten in the factory but never removed, so the factory's
            // built-in mappings stay active.
            foreach (var mapping in DomainMappings)
            {
                MailProviderFactory.RegisterDomainMapping(mapping.Key, mapping.Value);
            }
        }

        /// <summary>
        /// Creates default settings for all providers
        /// </summary>
        public static MailProviderSettings CreateDefault()
        {
            // A complete starting set: configurations for both IMAP providers and the common
            // consumer domains mapped to their provider types.
            return new MailProviderSettings
            {
                DefaultProvider = "outlook",
                Providers = new Dictionary<string, MailProviderConfiguration>(StringComparer.OrdinalIgnoreCase)
                {
                    { "gmail", GmailImapProvider.CreateDefaultConfig() },
                    { "outlook", OutlookImapProvider.CreateDefaultConfig() }
                },
                DomainMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "gmail.com", "gmail" },
                    { "googlemail.com", "gmail" },
                    { "outlook.com", "outlook" },
                    { "hotmail.com", "outlook" },
                    { "live.com", "outlook" },
                    { "msn.com", "outlook" }
                }
            };
        }

        /// <summary>
        /// Null, empty or non-numeric text gives the fallback. For example, "abc" with a fallback
        /// of 993 returns 993.
        /// </summary>
        private static int ParseInt(string value, int defaultValue)
        {
            return int.TryParse(value, out var result) ? result : defaultValue;
        }
    }

    /// <summary>
    /// Configuration service for mail providers
    /// </summary>
    public class MailProviderService
    {
        /// <summary>
        /// Serializes lazy creation and both Initialize overloads, so a load, merge and apply
        /// sequence is never interleaved with another.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Read without the lock on the fast path of Settings. It is replaced as a whole by
        /// Initialize.
        /// </summary>
        private static MailProviderSettings _settings;

        public static MailProviderSettings Settings
        {
            get
            {
                // Double-checked creation: the second null test inside the lock stops two threads
                // from both creating defaults.
                if (_settings == null)
                {
                    lock (_lock)
                    {
                        if (_settings == null)
                        {
                            _settings = MailProviderSettings.CreateDefault();
                        }
                    }
                }
                return _settings;
            }
        }

        /// <summary>
        /// Initializes the mail provider service with settings
        /// </summary>
        public static void Initialize(string configPath = null)
        {
            // The lock is held through loading, merging and applying, so readers of the factory
            // see a complete configuration.
            lock (_lock)
            {
                // Try to load from config file
                if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
                {
                    // Only a ".xml" extension, in any letter case, selects the XML loader. Every
                    // other extension is read as JSON.
                    if (configPath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        _settings = MailProviderSettings.LoadFromXml(configPath);
                    }
                    else
                    {
                        _settings = MailProviderSettings.LoadFromJson(configPath);
                    }
                }
                else
                {
                    // Try default locations
                    var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                    var jsonPath = Path.Combine(baseDir, "mailproviders.json");
                    var xmlPath = Path.Combine(baseDir, "mailproviders.xml");

                    // If both default files exist, the JSON file wins and the XML file is ignored.
                    if (File.Exists(jsonPath))
                    {
                        _settings = MailProviderSettings.LoadFromJson(jsonPath);
                    }
                    else if (File.Exists(xmlPath))
                    {
                        _settings = MailProviderSettings.LoadFromXml(xmlPath);
                    }
                    else
                    {
                        // Fall back to defaults
                        _settings = MailProviderSettings.CreateDefault();
                    }
                }

                // Override with environment variables
                var envSettings = MailProviderSettings.LoadFromEnvironment();
                // Environment values overlay whatever was loaded: the default type only when its
                // variable is set, and provider and mapping entries key by key.
                MergeSettings(_settings, envSettings);

                // Apply to factory
                _settings.ApplyToFactory();
            }
        }

        /// <summary>
        /// Initializes with specific settings object
        /// </summary>
        public static void Initialize(MailProviderSettings settings)
        {
            lock (_lock)
            {
                // A null argument gives CreateDefault. This overload skips the environment
                // overlay.
                _settings = settings ?? MailProviderSettings.CreateDefault();
                _settings.ApplyToFactory();
            }
        }

        /// <summary>
        /// Creates a provider for the given email address
        /// </summary>
        public static IMailProvider CreateProvider(string email)
        {
            var domain = email?.Contains("@") == true ? email.Substring(email.IndexOf('@') + 1) : null;

            // Get provider type from domain mapping
            var providerType = Settings.DefaultProvider;
            // The settings' own mappings are used here rather than the factory's table, so the
            // factory's built-in mappings that the settings lack do not apply.
            if (!string.IsNullOrEmpty(domain) && Settings.DomainMappings.TryGetValue(domain, out var mappedType))
            {
                providerType = mappedType;
            }

            // A type with no configuration passes null, and the factory substitutes that
            // provider's defaults. An unregistered type makes CreateProvider throw.
            var config = Settings.GetProviderConfig(providerType);
            return MailProviderFactory.CreateProvider(providerType, config);
        }

        /// <summary>
        /// Provider entries are replaced whole rather than merged field by field. For example, an
        /// environment Gmail entry discards every Gmail value from the file.
        /// </summary>
        private static void MergeSettings(MailProviderSettings target, MailProviderSettings source)
        {
            if (!string.IsNullOrEmpty(source.DefaultProvider))
                target.DefaultProvider = source.DefaultProvider;

            foreach (var kvp in source.Providers)
            {
                target.Providers[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in source.DomainMappings)
            {
                target.DomainMappings[kvp.Key] = kvp.Value;
            }
        }
    }
}
