/*
 * Exposes AI, speech and storage credentials, plus the AI provider choice, as static properties
 * backed by App's installation settings. Most values are read and saved as plain text with fixed
 * defaults. The two AWS S3 keys are encrypted with Windows DPAPI for the current user and stored
 * as Base64 under setting names ending in "_enc". GetCredential routes a key name through these
 * properties, so encrypted values come back decrypted.
 */
using EmailLibrary;
using System;
using System.IO.Pipes;
using System.Text;
using System.Windows;
using System.Net.NetworkInformation;
using RecorderLibrary;
using GoogleCastLib;
using CallLibrary;
using System.Net.Http;
using System.Runtime.Remoting;
using SpeechLibrary;
using Microsoft.Shell;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.Web.WebView2.Core;
using TelmeTo;
using TelmeTo.ServiceReference;
using Calrorio;

namespace Calrorio
{
    public partial class App : System.Windows.Application, ISingleInstanceApp
    {
    }

    /// <summary>
    /// API credentials for AI and Speech services.
    /// Stored as installation settings.
    /// </summary>
    public static class AppCredentials
    {
        /// <summary>
        /// Azure Speech-to-Text subscription key.
        /// </summary>
        public static string AzureSpeechKey
        {
            // An unset key reads as an empty string.
            get => App.GetInstallationSetting("AzureSpeechKey", "");
            set => App.SaveInstallationSetting("AzureSpeechKey", value);
        }

        /// <summary>
        /// Azure Speech region (e.g., "eastus", "westus2").
        /// </summary>
        public static string AzureSpeechRegion
        {
            get => App.GetInstallationSetting("AzureSpeechRegion", "eastus");
            set => App.SaveInstallationSetting("AzureSpeechRegion", value);
        }

        /// <summary>
        /// OpenAI API key.
        /// </summary>
        public static string OpenAIApiKey
        {
            get => App.GetInstallationSetting("OpenAIApiKey", "");
            set => App.SaveInstallationSetting("OpenAIApiKey", value);
        }

        /// <summary>
        /// Anthropic API key.
        /// </summary>
        public static string AnthropicApiKey
        {
            get => App.GetInstallationSetting("AnthropicApiKey", "");
            set => App.SaveInstallationSetting("AnthropicApiKey", value);
        }

        /// <summary>
        /// AI Provider to use: "openai" or "anthropic"
        /// </summary>
        public static string AIProvider
        {
            // Defaults to "anthropic" when no provider has been saved.
            get => App.GetInstallationSetting("AIProvider", "anthropic");
            set => App.SaveInstallationSetting("AIProvider", value);
        }

        /// <summary>
        /// AWS S3 access key (encrypted at rest).
        /// </summary>
        public static string AWSS3AccessKey
        {
            // The setting name carries an "_enc" suffix, so the stored value is ciphertext and not
            // the plain key.
            get => ReadEncrypted("AWSS3AccessKey_enc");
            set => WriteEncrypted("AWSS3AccessKey_enc", value);
        }

        /// <summary>
        /// AWS S3 secret key (encrypted at rest).
        /// </summary>
        public static string AWSS3SecretKey
        {
            get => ReadEncrypted("AWSS3SecretKey_enc");
            set => WriteEncrypted("AWSS3SecretKey_enc", value);
        }

        /// <summary>
        /// An unset setting, invalid Base64, or a failed decryption (for example, data protected
        /// under another Windows user) all return "".
        /// </summary>
        private static string ReadEncrypted(string settingName)
        {
            try
            {
                var enc = App.GetInstallationSetting(settingName, "");
                if (string.IsNullOrEmpty(enc)) return "";
                var bytes = ProtectedData.Unprotect(
                    System.Convert.FromBase64String(enc), null,
                    DataProtectionScope.CurrentUser);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch { return ""; }
        }

        private static void WriteEncrypted(string settingName, string value)
        {
            // A null or empty value clears the setting instead of encrypting it, which
            // ReadEncrypted then reads back as "".
            if (string.IsNullOrEmpty(value))
            {
                App.SaveInstallationSetting(settingName, "");
                return;
            }
            // No extra entropy is used, so only the scope ties the data to the current Windows
            // user.
            var bytes = ProtectedData.Protect(
                System.Text.Encoding.UTF8.GetBytes(value), null,
                DataProtectionScope.CurrentUser);
            App.SaveInstallationSetting(settingName, System.Convert.ToBase64String(bytes));
        }

        /// <summary>
        /// Gets a credential value by key name.
        /// </summary>
        public static string GetCredential(string key)
        {
            // Routing through the properties matters for the AWS keys:
            // GetCredential("AWSS3AccessKey") decrypts the "_enc" setting, while reading the raw
            // setting would return Base64 ciphertext.
            switch (key)
            {
                case "AzureSpeechKey": return AzureSpeechKey;
                case "AzureSpeechRegion": return AzureSpeechRegion;
                case "OpenAIApiKey": return OpenAIApiKey;
                case "AnthropicApiKey": return AnthropicApiKey;
                case "AWSS3AccessKey": return AWSS3AccessKey;
                case "AWSS3SecretKey": return AWSS3SecretKey;
                case "AIProvider": return AIProvider;
                // Any other name is read as a raw installation setting with "" as the default.
                default: return App.GetInstallationSetting(key, "");
            }
        }
    }
}
