using System;
using System.Linq;
using System.IO;

namespace TelmeTo
{
	public class SSCredentials
	{
		public enum TransportTypes { HTTP, FTP, S3, Rackspace };
		public TransportTypes TransportType;

		// Lazy-loaded credentials — resolved on first access from:
		// 1. GetCredential (server-provided, set after login)
		// 2. TELMETO_AWS_ACCESS_KEY / TELMETO_AWS_SECRET_KEY env vars
		// 3. keys\ directory files (local dev fallback)
		// 4. Otherwise OnCredentialsMissing is notified and nothing is cached
		private static string _awsS3AccessKey;
		private static string _awsS3SecretKey;
		private static bool _keysLoaded;
		private static readonly object _lock = new object();

		/// <summary>UI layer sets this to provide server-fetched credentials.</summary>
		public static Func<string, string> GetCredential;

		/// <summary>
		/// Called when credentials cannot be loaded. Allows the UI layer to prompt
		/// the user and inject credentials rather than crashing on first access.
		/// </summary>
		public static Action<string> OnCredentialsMissing;

		public SSCredentials(TransportTypes Type)
		{
			TransportType = Type;
		}

		public static string AWSS3AccessKey
		{
			get
			{
				EnsureKeysLoaded();
				return _awsS3AccessKey;
			}
		}

		public static string AWSS3Key
		{
			get
			{
				EnsureKeysLoaded();
				return _awsS3SecretKey;
			}
		}

		/// <summary>
		/// Clears cached credentials so GetCredential is re-queried on next access.
		/// Call this after the credential provider has been updated (e.g. after login).
		/// </summary>
		public static void ReloadCredentials()
		{
			lock (_lock)
			{
				_keysLoaded = false;
				_awsS3AccessKey = null;
				_awsS3SecretKey = null;
			}
		}

		private static void EnsureKeysLoaded()
		{
			// Unlocked fast path; the second check inside the lock stops two threads loading at
			// once.
			if (_keysLoaded) return;

			lock (_lock)
			{
				if (_keysLoaded) return;

				// 1. From credential provider
				var provider = GetCredential;
				if (provider != null)
				{
					var key = provider("AWSS3AccessKey");
					var secret = provider("AWSS3SecretKey");
					// Both values must be present; a provider giving only one falls through to the
					// environment variables.
					if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(secret))
					{
						_awsS3AccessKey = key;
						_awsS3SecretKey = secret;
						_keysLoaded = true;
						return;
					}
				}

				// 2. From env vars
				_awsS3AccessKey = Environment.GetEnvironmentVariable("TELMETO_AWS_ACCESS_KEY");
				_awsS3SecretKey = Environment.GetEnvironmentVariable("TELMETO_AWS_SECRET_KEY");
				if (!string.IsNullOrEmpty(_awsS3AccessKey) && !string.IsNullOrEmpty(_awsS3SecretKey))
				{
					_keysLoaded = true;
					return;
				}

				// 3. From keys\ directory (local dev)
				var keysDir = FindKeysDirectory();
				if (keysDir != null)
				{
					_awsS3AccessKey = ReadKeyFile(Path.Combine(keysDir, "webservices_access_key.txt"));
					_awsS3SecretKey = ReadKeyFile(Path.Combine(keysDir, "webservices.txt"));
					// Each key falls back to its own older file name separately, so access and
					// secret may come from different files.
					if (string.IsNullOrEmpty(_awsS3AccessKey))
						_awsS3AccessKey = ReadKeyFile(Path.Combine(keysDir, "s3_access_key.txt"));
					if (string.IsNullOrEmpty(_awsS3SecretKey))
						_awsS3SecretKey = ReadKeyFile(Path.Combine(keysDir, "s3_secret_key.txt"));
					if (string.IsNullOrEmpty(_awsS3SecretKey))
						_awsS3SecretKey = ReadKeyFile(Path.Combine(keysDir, "uploader.txt"));
				}

				// Nothing is cached on failure, so every later property read retries the whole
				// chain and may raise OnCredentialsMissing again.
				if (string.IsNullOrEmpty(_awsS3AccessKey) || string.IsNullOrEmpty(_awsS3SecretKey))
				{
					var msg = "AWS S3 credentials not found. They will be loaded from the server after login.";
					OnCredentialsMissing?.Invoke(msg);
					return;
				}

				_keysLoaded = true;
			}
		}

		private static string FindKeysDirectory()
		{
			var baseDir = AppDomain.CurrentDomain.BaseDirectory;

			var candidates = new[]
			{
				Path.Combine(baseDir, "keys"),
				Path.Combine(baseDir, "..", "keys"),
				Path.Combine(baseDir, "..", "..", "keys"),
				Path.Combine(baseDir, "..", "TelmeToServices", "keys"),
				Path.Combine(baseDir, "..", "calrorio", "TelmeToServices", "keys"),
				Path.Combine(baseDir, "TelmeToServices", "keys"),
				Path.Combine(baseDir, "..", "..", "..", "..", "TelmeToServices", "keys"),
			};

			// The first existing folder wins even if it holds no key files; later candidates are
			// not tried.
			foreach (var candidate in candidates)
			{
				if (Directory.Exists(candidate))
					return Path.GetFullPath(candidate);
			}

			return null;
		}

		private static string ReadKeyFile(string filePath)
		{
			if (!File.Exists(filePath))
				return null;

			return File.ReadAllText(filePath).Trim();
		}
	}
}
