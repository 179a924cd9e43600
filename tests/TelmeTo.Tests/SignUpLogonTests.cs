using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TelmeTo.ServiceReference;
using Xunit;

namespace TelmeTo.Tests
{
    // The service calls of 002's sign-up and logon as its pages make them: EnterEmailPage's GenerateToken,
    // EnterCodePage's IsTokenValid, StatusPage's logon with the token, and the next start's logon with App.SavedPassword,
    // which holds the token hashed (App.sha384encrypt). App is a WPF Application that does not load under Mono and no
    // other part hashes, so that hash is made here as App makes it.
    [Collection("web service")]
    public class SignUpLogonTests
    {
        static string SavedPassword(string secret)
        {
            using (var sha = new SHA384Managed())
                return string.Concat(sha.ComputeHash(new UTF8Encoding().GetBytes(secret)).Select(b => b.ToString("X2")));
        }

        /// <summary>A new user through the wizard; gives back what the program saves as its password.</summary>
        static string SignUp(TelmeToServiceClient client, string email, string installation)
        {
            TelmeToToken token = client.GenerateToken(email, installation, null);
            Assert.True(client.IsTokenValid(token.Token, email, null, installation));
            Assert.False(string.IsNullOrEmpty(client.GetUser(email, token.Token, installation, DateTime.Now.AddDays(-30), DateTime.Now).ID));
            return SavedPassword(token.Token);
        }

        [Fact]
        public void UserSignedUpThroughTheWizardLogsOnAtTheNextStart()
        {
            var client = SSManifest.GetServiceClient();
            string email = "new-" + Guid.NewGuid().ToString("N") + "@example.org";

            string saved = SignUp(client, email, "inst-new");

            TelmeToUser user = client.GetUser(email, saved, "inst-new", DateTime.Now.AddDays(-30), DateTime.Now);
            Assert.Equal(TelmeToDBResults.Success, user.Result.Results);
            Assert.Equal(email, user.EmailAddress);
            Assert.Null(client.GetUser(email, SavedPassword("made-up"), "inst-new", DateTime.Now.AddDays(-30), DateTime.Now).ID);
        }

        [Fact]
        public void SyncWithTheLogonsCredentialsGetsTheUsersChannels()
        {
            var client = SSManifest.GetServiceClient();
            string email = "sync-" + Guid.NewGuid().ToString("N") + "@example.org";
            string saved = SignUp(client, email, "inst-sync");
            TelmeToUser user = client.GetUser(email, saved, "inst-sync", DateTime.Now.AddDays(-30), DateTime.Now);
            string name = "News " + Guid.NewGuid().ToString("N");
            client.RegisterUserChannel(user, new TelmeToChannel { Name = name });

            TelmeToUser updated = client.GetUserChannelUpdates(email, saved, "inst-sync", DateTime.Now.AddMinutes(-5), DateTime.Now);

            Assert.Equal(user.ID, updated.ID);
            Assert.Contains(name, updated.UserChannels.Cast<string>());
            // The blank password a saved user holds is refused: StatusPage.SyncNow reports that as a failed sync.
            Assert.Equal(TelmeToDBResults.NotFound, client.GetUserChannelUpdates(email, "", "inst-sync", DateTime.Now, DateTime.Now).Result.Results);
        }
    }
}
