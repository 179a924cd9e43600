using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;

namespace EmailLibrary
{
    /// <summary>
    /// Google sign-in in the user's default browser: the package's loopback receiver opens the
    /// authorization page with the system browser and waits for the redirect on localhost.
    /// </summary>
    public class DefaultBrowserCodeReceiver : ICodeReceiver
    {
        private readonly LocalServerCodeReceiver _receiver = new LocalServerCodeReceiver();

        public string RedirectUri => _receiver.RedirectUri;

        public Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken taskCancellationToken)
        {
            return _receiver.ReceiveCodeAsync(url, taskCancellationToken);
        }
    }
}
