/*
 * Builds its whole form in code, with no XAML. Each provider button calls runCommand, which calls
 * SelectProvider. SelectProvider sets the shared _provider, fills the server box and help text,
 * and shows or hides the password row. The Add button runs SubmitAsync. SubmitAsync checks the
 * fields and builds credentials on port 993. It then takes either an OAuth token or the typed
 * password, choosing by _provider. Finally it raises OnCredentialsEntered, passing a callback that
 * writes the outcome to the status line.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EmailLibrary
{
    /// <summary>
    /// Adding a mail account: pick the provider (which fills in its IMAP server), then the address
    /// and password (an app password for Yahoo and AOL; Gmail and Outlook sign in through OAuth
    /// instead). The entered credentials go to OnCredentialsEntered, whose callback reports the
    /// login test.
    /// </summary>
    public class AddEmailAccountPage : Page
    {
        /// <summary>
        /// The subscriber tests the credentials and calls callback(ok, message); SubmitAsync wraps
        /// the callback in Dispatcher.BeginInvoke, so it may be called from any thread.
        /// </summary>
        public delegate void CredentialsEnteredHandler(EmailAccountCredentials credentials, Action<bool, string> callback);
        public event CredentialsEnteredHandler OnCredentialsEntered;

        private readonly TextBox _email = new TextBox { MinWidth = 320, Margin = new Thickness(0, 2, 0, 8) };
        private readonly PasswordBox _password = new PasswordBox { MinWidth = 320, Margin = new Thickness(0, 2, 0, 8) };
        private readonly TextBox _server = new TextBox { MinWidth = 320, Margin = new Thickness(0, 2, 0, 8) };
        private readonly TextBlock _help = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };
        private readonly StackPanel _passwordRow = new StackPanel();
        /// <summary>
        /// Until a provider button is clicked, submitting uses the password box and whatever server
        /// text has been typed.
        /// </summary>
        private string _provider = "other";

        public AddEmailAccountPage()
        {
            var providers = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            foreach (var provider in new[] { "gmail", "outlook", "yahoo", "aol", "other" })
            {
                var button = new Button { Content = provider, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 6, 0) };
                // Each foreach iteration has its own provider variable, so each button sends its
                // own name; routing clicks through runCommand gives buttons and outside callers
                // one path.
                button.Click += async (s, e) => await runCommand(provider);
                providers.Children.Add(button);
            }
            var add = new Button { Content = "Add account", Padding = new Thickness(12, 4, 12, 4), HorizontalAlignment = HorizontalAlignment.Left };
            add.Click += async (s, e) => await SubmitAsync();

            // The label and the box share one panel so SelectProvider can hide both at once.
            _passwordRow.Children.Add(new TextBlock { Text = "Password" });
            _passwordRow.Children.Add(_password);

            var panel = new StackPanel { Margin = new Thickness(30), MaxWidth = 460, HorizontalAlignment = HorizontalAlignment.Left };
            panel.Children.Add(new TextBlock { Text = "Add an email account", FontSize = 22, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(providers);
            panel.Children.Add(_help);
            panel.Children.Add(new TextBlock { Text = "Email address" });
            panel.Children.Add(_email);
            panel.Children.Add(_passwordRow);
            panel.Children.Add(new TextBlock { Text = "IMAP server" });
            panel.Children.Add(_server);
            panel.Children.Add(add);
            panel.Children.Add(_status);
            Content = new ScrollViewer { Content = panel };
        }

        /// <summary>
        /// A provider name (gmail, outlook, yahoo, aol, other) selects that provider's step;
        /// other commands (refresh, logs) have nothing to do on this page.
        /// </summary>
        public Task runCommand(string cmd)
        {
            // A null command becomes empty and the match ignores case, so "Gmail" selects gmail.
            // Unmatched commands change nothing and still return a completed task.
            switch ((cmd ?? "").ToLower())
            {
                case "gmail":
                    SelectProvider("gmail", "imap.gmail.com", "Sign in with your Google account when asked; no password is stored.");
                    break;
                case "outlook":
                    SelectProvider("outlook", "outlook.office365.com", "Sign in with your Microsoft account when asked; no password is stored.");
                    break;
                case "yahoo":
                    SelectProvider("yahoo", "imap.mail.yahoo.com", "Yahoo needs an app password: Account security > Generate app password, then paste it below.");
                    break;
                case "aol":
                    SelectProvider("aol", "imap.aol.com", "AOL needs an app password: Account security > Generate app password, then paste it below.");
                    break;
                case "other":
                    // The server box is cleared, so SubmitAsync refuses to go on until an address
                    // is typed.
                    SelectProvider("other", "", "Enter your mail server's IMAP address and your password.");
                    break;
            }
            return Task.CompletedTask;
        }

        private void SelectProvider(string provider, string server, string help)
        {
            _provider = provider;
            _server.Text = server;
            _help.Text = help;
            // Only gmail and outlook hide the password row. A password typed before is not
            // cleared, but SubmitAsync ignores it for these two.
            bool oauth = provider == "gmail" || provider == "outlook";
            _passwordRow.Visibility = oauth ? Visibility.Collapsed : Visibility.Visible;
        }

        private async Task SubmitAsync()
        {
            string email = _email.Text.Trim();
            // The check is minimal: "a@" passes because it only needs a non-empty address
            // containing "@" and a non-blank server.
            if (string.IsNullOrEmpty(email) || !email.Contains("@") || string.IsNullOrEmpty(_server.Text.Trim()))
            {
                _status.Text = "Enter the address and the server.";
                return;
            }
            // Port 993 is the standard port for IMAP over TLS and is used for every provider.
            var credentials = new EmailAccountCredentials
            {
                UserName = email,
                ServerDomain = _server.Text.Trim(),
                ServerPort = 993
            };
            // The status is set before the await, so it stays visible while an OAuth sign-in
            // window is open.
            _status.Text = "logging on...";
            try
            {
                // The branch follows _provider, not the server text: choosing gmail and then
                // editing the server still asks Google for the token.
                if (_provider == "gmail")
                    credentials.Token = await GmailToken.GetAccessTokenAsync(email);
                else if (_provider == "outlook")
                    credentials.Token = await OutlookToken.GetAccessTokenAsync(email);
                else
                    credentials.Password = _password.Password;
            }
            catch (Exception ex)
            {
                // A failed sign-in stops here and OnCredentialsEntered is not raised.
                _status.Text = "Sign-in failed: " + ex.Message;
                return;
            }
            // With no subscriber nothing is tested and the status stays "logging on...".
            OnCredentialsEntered?.Invoke(credentials, (ok, message) =>
                Dispatcher.BeginInvoke(new Action(() => _status.Text = ok ? "Account added." : "Could not log on: " + message)));
        }
    }
}
