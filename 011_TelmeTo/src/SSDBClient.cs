/*
 * Wraps one process-wide SimpleDB client, built lazily from SSCredentials, for subclasses that run
 * select queries and log through a supplied handler.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.SimpleDB;
using Amazon.SimpleDB.Model;
using System.Windows;

namespace TelmeTo
{
	public class SSDBClient
	{
		public event SSManifest.LogEventHandler FireLogEvent;

		/// <summary>
		/// Credentials are read once, when the client is first built; later changes to them do not
		/// reach this client.
		/// </summary>
		static readonly Lazy<AmazonSimpleDBClient> _lazySimpleDBClient =
			new Lazy<AmazonSimpleDBClient>(() =>
				new AmazonSimpleDBClient(SSCredentials.AWSS3AccessKey, SSCredentials.AWSS3Key));
		protected static AmazonSimpleDBClient SimpleDBClient => _lazySimpleDBClient.Value;
		public AmazonSimpleDBClient Client => SimpleDBClient;
	
		public bool CreateDomain(string strDomainName)
		{
			LogEvent("NOT Creating Domain: " + strDomainName);
			return true;
		}

		protected SelectResponse GetSelectResult(string strQuery)
		{
			SelectRequest request = new SelectRequest();
			request.SelectExpression = strQuery;
			return SimpleDBClient.Select(request);
		}

		public void LogEvent(string strEvent)
		{
			FireLogEvent(strEvent);
		}

		public SSDBClient(SSManifest.LogEventHandler LogEvent)
		{
			FireLogEvent = LogEvent;
			// The next statement creates the client, so normally only the first instance logs
			// this.
			if (!_lazySimpleDBClient.IsValueCreated)
				LogEvent("Creating SimpleDB Client");
			var _ = SimpleDBClient; // force init on this thread if needed
		}
	}
}
