using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EmailLibrary.Providers
{
    /// <summary>
    /// Factory for creating mail provider instances
    /// </summary>
    public static class MailProviderFactory
    {
        /// <summary>
        /// Keys ignore case, so "Gmail" and "gmail" find the same factory. The graph entry ignores
        /// the config it is given.
        /// </summary>
        private static readonly Dictionary<string, Func<MailProviderConfiguration, IMailProvider>> _providerFactories
            = new Dictionary<string, Func<MailProviderConfiguration, IMailProvider>>(StringComparer.OrdinalIgnoreCase)
            {
                { "gmail", config => new GmailImapProvider(config ?? GmailImapProvider.CreateDefaultConfig()) },
                { "outlook", config => new OutlookImapProvider(config ?? OutlookImapProvider.CreateDefaultConfig()) },
                { "graph", config => new GraphMailProvider() }
            };

        /// <summary>
        /// This looks up the full domain after '@' exactly. Subdomains and custom domains do not
        /// match and get DefaultProviderType.
        /// </summary>
        private static readonly Dictionary<string, string> _domainMappings
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "gmail.com", "gmail" },
                { "googlemail.com", "gmail" },
                { "outlook.com", "outlook" },
                { "hotmail.com", "outlook" },
                { "live.com", "outlook" },
                { "msn.com", "outlook" },
                { "outlook.office365.com", "outlook" },
            };

        /// <summary>
        /// Default provider type when none is specified
        /// </summary>
        public static string DefaultProviderType { get; set; } = "outlook";

        /// <summary>
        /// Create a provider instance by type name
        /// </summary>
        /// <param name="providerType">Provider type: gmail, outlook, or graph</param>
        /// <param name="config">Optional configuration (uses defaults if not provided)</param>
        /// <returns>Provider instance</returns>
        public static IMailProvider CreateProvider(string providerType, MailProviderConfiguration config = null)
        {
            // Null or empty uses the default type. An unknown name throws and lists the registered
            // keys.
            if (string.IsNullOrEmpty(providerType))
                providerType = DefaultProviderType;

            if (_providerFactories.TryGetValue(providerType, out var factory))
            {
                return factory(config);
            }

            throw new ArgumentException($"Unknown provider type: {providerType}. Available providers: {string.Join(", ", _providerFactories.Keys)}");
        }

        /// <summary>
        /// Create a provider instance for a specific email domain
        /// </summary>
        /// <param name="email">Email address (used to detect provider type)</param>
        /// <param name="config">Optional configuration</param>
        /// <returns>Provider instance</returns>
        public static IMailProvider CreateProviderForEmail(string email, MailProviderConfiguration config = null)
        {
            // An address with no usable domain, such as one with no '@' or nothing after it, does
            // not throw here. It resolves to the default provider.
            if (string.IsNullOrEmpty(email))
                throw new ArgumentException("Email address is required", nameof(email));

            var domain = GetEmailDomain(email);
            var providerType = GetProviderTypeForDomain(domain);

            return CreateProvider(providerType, config);
        }

        /// <summary>
        /// Create a provider instance based on IMAP host
        /// </summary>
        /// <param name="imapHost">IMAP host (e.g., imap.gmail.com, outlook.office365.com)</param>
        /// <param name="config">Optional configuration</param>
        /// <returns>Provider instance</returns>
        public static IMailProvider CreateProviderForHost(string imapHost, MailProviderConfiguration config = null)
        {
            if (string.IsNullOrEmpty(imapHost))
                throw new ArgumentException("IMAP host is required", nameof(imapHost));

            var providerType = GetProviderTypeForHost(imapHost);

            // A config is filled in here only to pick gmail or outlook defaults by host. The host
            // itself is not copied into it.
            if (config == null)
            {
                config = providerType == "gmail"
                    ? GmailImapProvider.CreateDefaultConfig()
                    : OutlookImapProvider.CreateDefaultConfig();
            }

            return CreateProvider(providerType, config);
        }

        /// <summary>
        /// Register a custom provider factory
        /// </summary>
        public static void RegisterProvider(string providerType, Func<MailProviderConfiguration, IMailProvider> factory)
        {
            if (string.IsNullOrEmpty(providerType))
                throw new ArgumentException("Provider type is required", nameof(providerType));

            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            // Registering an existing key replaces it, including the built-in entries. The static
            // dictionaries have no locking, so register during startup.
            _providerFactories[providerType] = factory;
        }

        /// <summary>
        /// Register a domain mapping to a provider type
        /// </summary>
        public static void RegisterDomainMapping(string domain, string providerType)
        {
            if (string.IsNullOrEmpty(domain))
                throw new ArgumentException("Domain is required", nameof(domain));

            if (string.IsNullOrEmpty(providerType))
                throw new ArgumentException("Provider type is required", nameof(providerType));

            _domainMappings[domain] = providerType;
        }

        /// <summary>
        /// Get the provider type for an email domain
        /// </summary>
        public static string GetProviderTypeForDomain(string domain)
        {
            if (string.IsNullOrEmpty(domain))
                return DefaultProviderType;

            if (_domainMappings.TryGetValue(domain, out var providerType))
                return providerType;

            return DefaultProviderType;
        }

        /// <summary>
        /// Get the provider type for an IMAP host
        /// </summary>
        public static string GetProviderTypeForHost(string imapHost)
        {
            if (string.IsNullOrEmpty(imapHost))
                return DefaultProviderType;

            var host = imapHost.ToLowerInvariant();

            // This is a substring test, checked in order. A host containing both "google" and
            // "outlook" resolves to gmail, and an unknown host gets the default.
            if (host.Contains("gmail") || host.Contains("google"))
                return "gmail";

            if (host.Contains("outlook") || host.Contains("office365") || host.Contains("microsoft"))
                return "outlook";

            return DefaultProviderType;
        }

        /// <summary>
        /// Gets all registered provider types
        /// </summary>
        public static IEnumerable<string> GetRegisteredProviders()
        {
            return _providerFactories.Keys;
        }

        /// <summary>
        /// Checks if a provider type is registered
        /// </summary>
        public static bool IsProviderRegistered(string providerType)
        {
            // A null providerType throws ArgumentNullException from the dictionary.
            return _providerFactories.ContainsKey(providerType);
        }

        private static string GetEmailDomain(string email)
        {
            if (string.IsNullOrEmpty(email))
                return null;

            var atIndex = email.IndexOf('@');
            // This rejects a missing '@' and a trailing '@'. With several '@', the domain starts
            // after the first one.
            if (atIndex < 0 || atIndex >= email.Length - 1)
                return null;

            return email.Substring(atIndex + 1).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Extension methods for mail provider operations
    /// </summary>
    public static class MailProviderExtensions
    {
        /// <summary>
        /// Create and connect a provider based on email address
        /// </summary>
        public static async Task<IMailProvider> CreateAndConnectAsync(string email, string accessToken)
        {
            var provider = MailProviderFactory.CreateProviderForEmail(email);

            if (!await provider.ConnectAsync(email, accessToken))
            {
                provider.Dispose();
                throw new InvalidOperationException($"Failed to connect to mail provider for {email}");
            }

            return provider;
        }

        /// <summary>
        /// Create a provider and acquire token if needed
        /// </summary>
        public static async Task<IMailProvider> CreateConnectWithTokenAsync(
            string email,
            string imapHost = null,
            bool silentOnly = false)
        {
            IMailProvider provider;

            if (!string.IsNullOrEmpty(imapHost))
            {
                provider = MailProviderFactory.CreateProviderForHost(imapHost);
            }
            else
            {
                provider = MailProviderFactory.CreateProviderForEmail(email);
            }

            // Get token based on provider type
            string token;
            if (provider.ProviderId == "gmail")
            {
                token = await GmailImapProvider.GetAccessTokenAsync(email, silentOnly);
            }
            else
            {
                token = await OutlookImapProvider.GetAccessTokenAsync(email, silentOnly);
            }

            if (string.IsNullOrEmpty(token))
            {
                provider.Dispose();
                throw new InvalidOperationException($"Failed to get OAuth token for {email}");
            }

            if (!await provider.ConnectAsync(email, token))
            {
                provider.Dispose();
                throw new InvalidOperationException($"Failed to connect to mail provider for {email}");
            }

            return provider;
        }
    }
}
