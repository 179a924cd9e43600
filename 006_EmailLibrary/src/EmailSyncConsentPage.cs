using System.Windows;
using System.Windows.Controls;

namespace EmailLibrary
{
    /// <summary>
    /// Asks before the program connects to the user's mailbox: "Sync my email" starts the mail
    /// setup ("email" command), "Not now" closes mail.
    /// </summary>
    public class EmailSyncConsentPage : Page
    {
        public EmailSyncConsentPage()
        {
            var text = new TextBlock
            {
                Text = "Sync your email?\n\nYour messages are downloaded from your mail server and kept on this computer, " +
                       "so you can read, search and answer them here. You can remove the account at any time.",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 18,
                MaxWidth = 520,
                Margin = new Thickness(0, 0, 0, 20)
            };
            var accept = new Button { Content = "Sync my email", Padding = new Thickness(16, 6, 16, 6), Margin = new Thickness(0, 0, 10, 0) };
            var decline = new Button { Content = "Not now", Padding = new Thickness(16, 6, 16, 6) };
            accept.Click += (s, e) => EmailMasterPage.RunCommand("email");
            decline.Click += (s, e) => EmailMasterPage.RunCommand("close");

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(accept);
            buttons.Children.Add(decline);
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(text);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
