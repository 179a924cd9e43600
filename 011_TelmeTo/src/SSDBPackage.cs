/*
 * Ties an SSPackage to the shared SimpleDB client and, each time an instance is built, sends a
 * CreateDomain request for the Packages domain and then logs it.
 */
using Amazon.SimpleDB;
using Amazon.SimpleDB.Model;
using System.Windows;

namespace TelmeTo
{
	public class SSDBPackage : SSDBClient
	{
		SSPackage Package;
		static private string DomainName = "Packages";

		public SSDBPackage(SSPackage package, SSManifest.LogEventHandler LogEvent)
			: base(LogEvent)
		{
			Package = package;

			CreateDomainRequest request = new CreateDomainRequest()
			{
				DomainName = DomainName,
			};

			SimpleDBClient.CreateDomain(request);
			LogEvent("Creating Domain: " + DomainName);
			return;
		}
	}
}
