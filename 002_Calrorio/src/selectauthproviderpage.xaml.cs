/*
 * Drives a WPF page where the user picks an email provider, reads setup steps for it, and then
 * confirms or backs out. The host learns the outcome only through the ProviderSelected event. A
 * provider button click stores the button's Uid as the pending key in _selectedProvider, fills the
 * instructions panel through ShowProviderInstructions, and swaps that panel in for the provider
 * gallery. Continue raises the event with that key, while Cancel, ClearStatus and SetStatus return
 * to the gallery. AddInstructionStep and CreateCopyButton build each step row at run time, turning
 * http or https text into a clickable link followed by a copy button. The visibility of the two
 * panels and _selectedProvider are the state the handlers share.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;

namespace Calrorio
{
    public partial class SelectAuthProviderPage : Page
    {
        /// <summary>
        /// Provider key chosen in the gallery, kept while the instructions panel is shown so
        /// ContinueButton_Click can report it. It is null before any selection and after
        /// ClearStatus or Cancel.
        /// </summary>
        private string _selectedProvider;

        public SelectAuthProviderPage()
        {
            // Must run before the BackButton lines, because it creates the named elements they
            // set.
            InitializeComponent();

            // Show the Back button only when there are existing users
            if (App.GetUserList().Count() > 0)
            {
                // Visibility is decided once here, so users added while this page instance lives
                // do not change it.
                BackButton.Visibility = Visibility.Visible;
            }
            else
            {
                BackButton.Visibility = Visibility.Collapsed;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Start fly-in animation when page loads
            var flyInAnimation = this.Resources["FlyInAnimation"] as Storyboard;
            // The as cast yields null when the resource is absent or is not a Storyboard, and the
            // null-conditional call then skips the animation instead of throwing.
            flyInAnimation?.Begin();
        }

        // Handle button click and notify parent window
        public delegate void ProviderSelectedDelegate(string provider, string email = null, string token = null);
        /// <summary>
        /// Raised with a provider key, or with the sentinel "back" when the user leaves, so
        /// subscribers must tell the sentinel apart from real keys. Every call in this page passes
        /// only the provider, so email and token stay at their null defaults.
        /// </summary>
        public event ProviderSelectedDelegate ProviderSelected;

        private void ProviderButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler must be wired only to Buttons; any other sender makes clickedButton null
            // and the next line throws.
            var clickedButton = sender as Button;
            // The Uid carries the provider key that ShowProviderInstructions switches on. Each
            // gallery button's Uid must match a case label there, ignoring letter case, or the
            // generic default text appears.
            var provider = clickedButton.Uid.ToString();

            // Map "other" to "email" for lightweight auth
            if (provider == "other") provider = "email";

            // Stored before the panels swap so Continue later reports the same key, which is
            // already mapped to "email" rather than "other".
            _selectedProvider = provider;
            // The steps are built while the panel is still hidden, so the panel appears with its
            // content already in place.
            ShowProviderInstructions(provider);

            // Hide selection cards, show instructions panel
            ContentPanel.Visibility = Visibility.Collapsed;
            ProviderInstructionsPanel.Visibility = Visibility.Visible;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProviderSelected != null)
            {
                // The "back" sentinel travels through the same event as provider keys. The button
                // can only be clicked when the constructor found at least one user.
                ProviderSelected("back");
            }
        }

        private void LightweightLogin_Click(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "Using traditional email/password login...";
            if (ProviderSelected != null)
            {
                // Unlike the provider buttons, this path skips the instructions panel and leaves
                // _selectedProvider untouched, raising "email" directly after the status text is
                // set.
                ProviderSelected("email");
            }
        }

        // Clear status messages and state
        public void ClearStatus()
        {
            // Returns the page to its gallery state with no message and no pending choice. Unlike
            // SetStatus, it leaves ContentPanel's scale and opacity as they are.
            txtStatus.Text = string.Empty;
            ProviderInstructionsPanel.Visibility = Visibility.Collapsed;
            ContentPanel.Visibility = Visibility.Visible;
            _selectedProvider = null;
        }

        // Set status message
        public void SetStatus(string status)
        {
            // Switch view back to provider gallery
            ProviderInstructionsPanel.Visibility = Visibility.Collapsed;
            ContentPanel.Visibility = Visibility.Visible;

            // Reset visual states from instructions view
            var transform = ContentPanel.RenderTransform as ScaleTransform;
            // The scale reset applies only when RenderTransform is a plain ScaleTransform; any
            // other transform type, or none, is left as it is.
            if (transform != null)
            {
                transform.ScaleX = 1.0;
                transform.ScaleY = 1.0;
            }
            // Opacity is forced to 1 so the gallery is fully visible, whatever value it held
            // before.
            ContentPanel.Opacity = 1.0;

            // Unlike ClearStatus, _selectedProvider is kept, so the last choice stays stored while
            // the message shows.
            txtStatus.Text = status;
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Hide instructions, proceed with selected provider
            ProviderInstructionsPanel.Visibility = Visibility.Collapsed;

            // ContentPanel is not shown again here, so after Continue both panels stay hidden
            // until ClearStatus, SetStatus or Cancel brings the gallery back.
            if (ProviderSelected != null)
            {
                // Passes the key stored by ProviderButton_Click, which is already mapped from
                // "other" to "email".
                ProviderSelected(_selectedProvider);
            }
        }

        private void CancelProviderButton_Click(object sender, RoutedEventArgs e)
        {
            // Go back to provider selection
            ProviderInstructionsPanel.Visibility = Visibility.Collapsed;
            ContentPanel.Visibility = Visibility.Visible;
            // Clearing the key keeps a cancelled choice from being reported; the next provider
            // click sets it again.
            _selectedProvider = null;
        }

        /// <summary>
        /// Appends one bullet row to InstructionSteps. Plain text goes into a single Text value,
        /// while text that contains URLs is rebuilt in source order as text runs, hyperlinks and
        /// copy buttons.
        /// </summary>
        private void AddInstructionStep(string text)
        {
            // The horizontal layout puts the bullet to the left of the text, and the 6-unit top
            // margin spaces consecutive steps apart.
            var stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 6, 0, 0)
            };

            // Bullet point
            var bullet = new System.Windows.Shapes.Ellipse
            {
                Width = 20,
                Height = 20,
                Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CC2FF")),
                Margin = new Thickness(0, 3, 10, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            // The bullet is added before the text, so it always appears first in the row.
            stackPanel.Children.Add(bullet);

            // Step text
            var stepText = new TextBlock
            {
                FontSize = 18,
                Foreground = System.Windows.Media.Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                Width = 900,
                LineHeight = 26
            };

            // Split text on URLs and turn each URL into a hyperlink with a copy button
            string urlPattern = @"(https?://[^\s]+)";
            // A match runs from the scheme up to the next whitespace, so punctuation attached to a
            // URL, such as a trailing full stop or quote, becomes part of the link and of the
            // copied text.
            var matches = Regex.Matches(text, urlPattern);

            // With no match, the Text property is set directly and no inlines are built.
            if (matches.Count == 0)
            {
                stepText.Text = text;
                stackPanel.Children.Add(stepText);
            }
            else
            {
                // lastIndex marks the end of the text already emitted. Each pass first emits the
                // plain gap before the match, then the link and its copy button.
                int lastIndex = 0;
                foreach (Match match in matches)
                {
                    // The gap run is skipped when a match starts at index 0 or right where the
                    // previous match ended, so no empty runs are added.
                    if (match.Index > lastIndex)
                    {
                        // Example: for "See U then", where U is a 20-character URL at index 4,
                        // this adds "See " as Substring(0, 4). The link and button follow,
                        // lastIndex becomes 24, and " then" is added after the loop.
                        stepText.Inlines.Add(new System.Windows.Documents.Run(text.Substring(lastIndex, match.Index - lastIndex)));
                    }

                    // new Uri needs the matched text to form an absolute URI; a value it rejects
                    // throws UriFormatException out of AddInstructionStep.
                    var hyperlink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(match.Value))
                    {
                        NavigateUri = new Uri(match.Value),
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CC2FF"))
                    };
                    hyperlink.RequestNavigate += (s, e) =>
                    {
                        // Marking the routed event handled keeps it from reaching any outer
                        // navigation handling, so the link opens only through BrowserRegistration.
                        e.Handled = true;
                        // Any exception from opening the browser is swallowed, so a failed launch
                        // leaves the page unchanged and shows no message.
                        try { BrowserRegistration.OpenInDefaultBrowser(e.Uri.AbsoluteUri); } catch { }
                    };
                    stepText.Inlines.Add(hyperlink);

                    // Add copy button inline right after the URL
                    var copyButton = CreateCopyButton(match.Value);
                    // InlineUIContainer lets a Button sit inside the TextBlock's inline flow
                    // directly after its link. Centering on the baseline lines the icon up with
                    // the surrounding text.
                    stepText.Inlines.Add(new System.Windows.Documents.InlineUIContainer(copyButton)
                    {
                        BaselineAlignment = System.Windows.BaselineAlignment.Center
                    });
                    // Moving past the match keeps the next gap, or the tail, from repeating the
                    // URL text.
                    lastIndex = match.Index + match.Length;
                }

                // When the text ends with a URL, lastIndex equals text.Length and no trailing run
                // is added.
                if (lastIndex < text.Length)
                {
                    stepText.Inlines.Add(new System.Windows.Documents.Run(text.Substring(lastIndex)));
                }

                // Both branches add stepText to the row exactly once, in this branch only after
                // all inlines are built.
                stackPanel.Children.Add(stepText);
            }

            // Rows are only appended, so steps show in call order; ShowProviderInstructions clears
            // the container before adding a new set.
            InstructionSteps.Children.Add(stackPanel);
        }

        /// <summary>
        /// Each button's click handler captures its own urlToCopy, so several links in one step
        /// each copy their own address.
        /// </summary>
        private Button CreateCopyButton(string urlToCopy)
        {
            var copyIcon = new System.Windows.Shapes.Path
            {
                Data = Geometry.Parse("M4,2 L4,0 L14,0 L14,12 L12,12 L12,2 Z M0,4 L10,4 L10,16 L0,16 Z M2,6 L2,14 L8,14 L8,6 Z"),
                Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CC2FF")),
                Stretch = Stretch.Uniform,
                Width = 14,
                Height = 14
            };

            // The transparent background and border leave only the icon visible, and the hand
            // cursor and tooltip show that it can be clicked.
            var button = new Button
            {
                Content = copyIcon,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(6, 0, 0, 0),
                Cursor = Cursors.Hand,
                ToolTip = "Copy URL to clipboard",
                VerticalAlignment = VerticalAlignment.Center
            };

            button.Click += (s, e) =>
            {
                try
                {
                    // Clipboard.SetText can throw when the clipboard cannot be opened. The empty
                    // catch then skips the icon swap, so no success is shown.
                    Clipboard.SetText(urlToCopy);

                    // Change icon to checkmark
                    var checkIcon = new System.Windows.Shapes.Path
                    {
                        Data = Geometry.Parse("M1,8 L5,12 L13,2"),
                        Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#32CD32")),
                        StrokeThickness = 2,
                        Stretch = Stretch.Uniform,
                        Width = 14,
                        Height = 14
                    };
                    // The check icon and the "Copied!" tooltip stay for the life of the button,
                    // since nothing here restores the original icon. Later clicks copy again and
                    // build a fresh check icon.
                    button.Content = checkIcon;
                    button.ToolTip = "Copied!";
                }
                catch { }
            };

            return button;
        }

        private void ShowProviderInstructions(string provider)
        {
            // Cleared first because AddInstructionStep only appends; without this, a second
            // selection would list the steps of both providers.
            InstructionSteps.Children.Clear();

            // ToLower makes the keys case-insensitive, so a Uid of "Google" lands in the "google"
            // case. A null provider would throw here.
            switch (provider.ToLower())
            {
                case "outlook":
                    // Each named case sets the same group of elements: icon geometry and fill,
                    // both titles, intro text, steps, note text and note visibility. That way
                    // nothing from the previous provider survives.
                    ProviderIconPath.Data = Geometry.Parse("M29.799999,11.800001L29.799999,24.000002C29.799999,24.000002,29.9,24.500002,29.299999,24.500002L19.3,24.500002 19.3,15.500001 21.200001,17.100001C21.200001,17.100001,22,17.700002,22.9,17.100001z M9.1000001,11.800001C10.6,11.800001 11.8,13.500001 11.8,15.600001 11.8,17.700002 10.6,19.400002 9.1000001,19.400002 7.6000001,19.400002 6.4000001,17.700002 6.4000001,15.600001 6.4000001,13.500001 7.6000001,11.800001 9.1000001,11.800001z M9.2,10.300001C6.9000001,10.300001 5.1000001,12.700001 5.0999999,15.600001 5.1000001,18.500001 7,20.900002 9.2,20.900002 11.4,20.900002 13.3,18.500001 13.3,15.600001 13.3,12.700001 11.5,10.300001 9.2,10.300001z M19.2,9.6000004L29.4,9.6000004C30.100001,10.000001,29.5,10.500001,29.5,10.500001L22.600001,15.900002C22.100001,16.300002,21.700001,15.900002,21.700001,15.900002L19.2,14.000001z M19.2,7.4000006L31.100001,7.4000006C31.9,7.4000006,32,8.2000008,32,8.2000008L32,20.500002C32,21.200002,31.600001,21.200002,31.600001,21.200002L30.600001,21.200002 30.600001,9.000001 19.2,9.000001z M18.3,0L18.3,30.700003 0,27.700003 0,3.2999992z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0078D4"));
                    ProviderTitle.Text = "Outlook Setup Instructions";
                    InstructionsTitle.Text = "Before You Connect Your Outlook Account";
                    InstructionsContent.Text = "To connect your Outlook/Office 365 account, you need to enable IMAP access. Follow these steps:";

                    // This step holds two URLs, so AddInstructionStep gives it two link and
                    // copy-button pairs, separated by the plain run between them.
                    AddInstructionStep("Sign in to your Outlook account at https://outlook.live.com or https://outlook.office365.com");
                    AddInstructionStep("Click the gear icon (Settings) in the top right corner");
                    AddInstructionStep("Go to 'View all Outlook settings' at the bottom of the settings pane");
                    AddInstructionStep("Navigate to 'Mail' > 'Sync email'");
                    AddInstructionStep("Under 'POP and IMAP', make sure 'Let devices and apps use IMAP' is set to 'Yes'");
                    AddInstructionStep("Click 'Save' to apply the changes");
                    AddInstructionStep("If you're using a work or school account (Office 365), your administrator may need to enable IMAP access");

                    InstructionsNote.Text = "Note: If authentication fails, please verify that IMAP is enabled and try again. Some organizations disable IMAP for security reasons.";
                    // Each named case sets the note's visibility as well as its text, because an
                    // earlier default-branch call may have collapsed it.
                    InstructionsNote.Visibility = Visibility.Visible;
                    break;

                case "google":
                    ProviderIconPath.Data = Geometry.Parse("M17.814981,20.068008C17.652993,20.068008 17.347026,20.077011 16.892009,20.090012 16.434001,20.104004 15.887982,20.138 15.249005,20.184998 14.613996,20.236008 13.93199,20.305008 13.200973,20.388 12.478012,20.475006 11.778978,20.585999 11.114977,20.730011 10.743029,20.81601 10.262012,20.947998 9.6570321,21.126999 9.0469858,21.30101 8.4500019,21.559006 7.8519803,21.891006 7.2499911,22.223999 6.7369915,22.651001 6.3040086,23.162003 5.8660208,23.674011 5.6520316,24.290009 5.6520316,25.018005 5.6520316,25.766006 5.9059988,26.450012 6.4189984,27.062012 6.9319984,27.672012 7.6819974,28.210999 8.6559955,28.684006 9.6240121,29.151001 10.801012,29.506012 12.181015,29.74501 13.554977,29.988998 15.090009,30.109009 16.780986,30.109009 19.842017,30.109009 22.140966,29.688004 23.681003,28.850006 25.217012,28.011002 25.993011,26.942001 25.993011,25.646011 25.993011,25.126999 25.871001,24.652008 25.618011,24.218002 25.37198,23.78801 25.002961,23.37001 24.499971,22.968002 24.001985,22.567001 23.293979,22.141998 22.381992,21.693008 21.468969,21.243011 20.436011,20.733002 19.272987,20.159012 19.033973,20.100006 18.803994,20.068008 18.601968,20.068008z M14.68797,1.4170074C13.861006,1.4170074 13.038009,1.5500031 12.233994,1.8110046 11.429002,2.0740051 10.757006,2.4060059 10.241016,2.8040009 9.6910287,3.2460022 9.3279916,3.7320099 9.1320077,4.2550049 8.9440204,4.7830048 8.8439838,5.3240051 8.8439838,5.8789978 8.8439838,6.572998 9.0029794,7.3540039 9.3069955,8.2140045 9.6160165,9.076004 10.100024,9.8789978 10.757006,10.636002 11.421983,11.387009 12.241013,12.025009 13.215011,12.533005 14.197004,13.047012 15.361005,13.30101 16.722026,13.30101 17.519998,13.30101 18.298013,13.197998 19.051978,12.98201 19.798011,12.768005 20.424964,12.483002 20.911962,12.128998 21.631993,11.630005 22.074987,11.095001 22.230014,10.527008 22.389011,9.9580078 22.467013,9.4820099 22.467013,9.098999 22.467013,8.3450012 22.303989,7.526001 21.981969,6.6330109 21.661962,5.7460022 21.170018,4.9170074 20.520972,4.1490021 19.864967,3.3800049 19.051978,2.7350006 18.084024,2.2080078 17.098979,1.678009 15.975994,1.4170074 14.68797,1.4170074z M18.54197,0L31.652002,0 27.538968,1.5440063 23.540012,1.5440063 24.881013,2.3140106C25.412994,2.6269989 25.915008,3.0149994 26.394012,3.4780121 26.869964,3.9400024 27.279996,4.477005 27.615995,5.0859985 27.949002,5.697998 28.118985,6.3950043 28.118985,7.1790009 28.118985,7.9300079 27.962979,8.6009979 27.642972,9.1829987 27.331998,9.7680054 26.923003,10.294006 26.428008,10.762009 25.933013,11.231003 25.352998,11.654007 24.704011,12.025009L22.702975,13.10701C22.290012,13.395004 21.886998,13.694 21.485021,14.008011 21.087011,14.31601 20.881993,14.712006 20.881993,15.188004 20.881993,15.656998 21.118993,16.035004 21.587987,16.312012 22.059972,16.591003 22.493014,16.813004 22.876987,16.985001L25.187959,18.167007C25.822967,18.556 26.420989,18.945007 26.995999,19.34201 27.564969,19.736008 28.08096,20.161011 28.535977,20.619003 28.981959,21.07901 29.343959,21.585999 29.594997,22.137009 29.850001,22.690002 29.972011,23.324005 29.972011,24.042007 29.972011,25.044998 29.628993,26.021011 28.929958,26.964005 28.236966,27.91301 27.20596,28.763 25.837005,29.516006 24.467012,30.270004 22.772983,30.872009 20.751012,31.322006 18.718972,31.775009 16.389995,32 13.744002,32 11.413987,32 9.3920175,31.834 7.6819974,31.494003 5.9650198,31.156998 4.5320379,30.710007 3.3879961,30.150009 2.2440158,29.591003 1.3909894,28.95401 0.83099271,28.236008 0.27203323,27.520004 -1.345179E-07,26.768005 0,25.979004 -1.345179E-07,25.218002 0.34301703,24.359009 1.0410142,23.397003 1.7350441,22.436005 3.0079919,21.590012 4.8649842,20.859009 5.8480154,20.471008 6.900016,20.159012 8.0209867,19.912003 9.1390268,19.667999 10.244006,19.480011 11.343981,19.34201 12.444016,19.206009 13.486007,19.109009 14.470991,19.050003 15.452984,18.994003 16.304973,18.950012 17.010966,18.921005 16.572002,18.53801 16.161967,18.130005 15.785015,17.706009 15.415997,17.284012 15.228009,16.738007 15.228009,16.061005 15.228009,15.703003 15.290021,15.406998 15.415997,15.166 15.538006,14.925003 15.673992,14.682999 15.832989,14.44101 15.510967,14.470001 15.184003,14.490005 14.835981,14.505005 14.485029,14.519012 14.139021,14.528 13.809981,14.528 12.095994,14.528 10.587023,14.339005 9.2770273,13.956009 7.9700223,13.577011 6.8470374,13.07901 5.9310233,12.463013 5.0200135,11.846008 4.3290354,11.141998 3.8760327,10.343002 3.4139973,9.5510101 3.1849936,8.7420044 3.1849936,7.9230042 3.1849936,6.951004 3.5259966,5.9670105 4.1780344,4.9720001 4.8430115,3.9720001 5.8480154,3.0839996 7.1899935,2.2949982 9.0400278,1.2920074 10.959032,0.65901184 12.957016,0.39601135 14.954023,0.13200378 16.814006,0 18.54197,0z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EA4335"));
                    ProviderTitle.Text = "Gmail Setup Instructions";
                    InstructionsTitle.Text = "Before You Connect Your Gmail Account";
                    InstructionsContent.Text = "To connect your Gmail account, you need to enable IMAP access in your Gmail settings:";

                    // A step made of "Go to" plus a URL ending the text produces one leading run,
                    // the link and its button, with no trailing run.
                    AddInstructionStep("Go to https://mail.google.com/mail/u/0/#settings/fwdandpop");
                    AddInstructionStep("Scroll down to 'IMAP access'");
                    AddInstructionStep("Select 'Enable IMAP'");
                    AddInstructionStep("Click 'Save Changes' at the bottom of the page");

                    InstructionsNote.Text = "After enabling IMAP, click Continue and you'll be redirected to Google to sign in and grant Mitaren access to your email.";
                    InstructionsNote.Visibility = Visibility.Visible;
                    break;

                case "yahoo":
                    ProviderIconPath.Data = Geometry.Parse("M2.7669983,0.00010967408C3.9260254,0.0011167261 5.4420166,0.019121963 7.3040161,0.050127507 10.485016,-0.02586061 13.128021,-0.02586061 15.226013,0.12312508L15.068024,1.1801238 10.330017,1.2381067C11.807007,3.3500905 14.059021,6.6890855 17.08902,10.388032 21.051025,7.4420705 23.149017,5.5560675 23.226013,4.7281017L19.187012,4.1250787 18.875,2.7640962 25.634003,2.7640962 32,2.8410916 31.068024,4.1250787 27.420013,4.8800778C26.875,5.0280871 25.402008,6.0850859 22.835999,8.1240721 20.120026,10.236055 18.721008,11.595024 18.489014,12.274034L18.330017,14.160007 18.253021,15.292018 18.565002,18.158999 23.382019,18.236972 23.304016,19.668969 15.458008,19.668969 8.4670105,19.744987 8.7030029,18.383975 10.953003,18.31C12.120026,18.236972 12.819,18.084996 13.051025,17.855994 13.205017,17.706977 13.28302,16.801009 13.28302,15.215022L13.28302,14.236026 13.205017,12.274034C13.051025,11.822042 11.807007,10.163058 9.4020081,7.2960753 6.9140015,4.3500829 5.28302,2.0191069 4.506012,1.4141006L0,1.4071121 0,0.12312508C0.14001465,0.035113053,1.072998,-0.0008669016,2.7669983,0.00010967408z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6001D2"));
                    ProviderTitle.Text = "Yahoo Setup Instructions";
                    InstructionsTitle.Text = "Before You Connect Your Yahoo Account";
                    InstructionsContent.Text = "To connect your Yahoo account, you need to generate an App Password. Follow these steps:";

                    // The URL in this step gets its own hyperlink and copy button; the other steps
                    // in this case are plain text.
                    AddInstructionStep("Sign in to your Yahoo Account Security page at https://login.yahoo.com/account/security");
                    AddInstructionStep("Scroll down to 'Other ways to sign in'");
                    AddInstructionStep("Click 'Generate and manage app passwords'");
                    AddInstructionStep("Enter your Yahoo password if prompted");
                    AddInstructionStep("Select 'Other App' from the dropdown and enter 'Mitaren'");
                    AddInstructionStep("Click 'Generate password'");
                    AddInstructionStep("Copy the generated App Password");
                    AddInstructionStep("Use this App Password (not your regular password) when authenticating");

                    InstructionsNote.Text = "Note: You must use the App Password, not your regular Yahoo password. Yahoo requires App Passwords for third-party email clients.";
                    InstructionsNote.Visibility = Visibility.Visible;
                    break;

                case "aol":
                    ProviderIconPath.Data = Geometry.Parse("M0.042918837,18.352085C2.7319195,26.995096,12.384087,26.072092,12.384087,26.072092L4.4079671,30.520093 1.9779421,31.695096C-0.46007867,32.8701,0.042918755,30.270093,0.042918837,30.270093z M9.8660478,9.8220801C13.27509,9.8220801 16.044108,12.587081 16.044108,16.000093 16.044108,19.413091 13.27509,22.178092 9.8660478,22.178092 6.4539542,22.178092 3.6879258,19.413091 3.687926,16.000093 3.6879258,12.587081 6.4539542,9.8220801 9.8660478,9.8220801z M17.023126,9.103086L24.974221,13.587082 27.242257,15.051088C29.516274,16.518085,27.031255,17.444095,27.031255,17.444095L16.863151,23.656089C22.83723,16.855091,17.023126,9.103086,17.023126,9.103086z M0.8938822,7.4725634E-05C1.1668962,-0.0029237735,1.5209048,0.084074274,1.9779421,0.30507497L4.4079671,1.4810786 12.384087,5.9290871C12.384087,5.9290871,2.7319195,5.0050754,0.042918837,13.649094L0.042918837,1.730079C0.042918755,1.7300792,-0.28911693,0.01407453,0.8938822,7.4725634E-05z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0077B5"));
                    ProviderTitle.Text = "AOL Setup Instructions";
                    InstructionsTitle.Text = "Before You Connect Your AOL Account";
                    InstructionsContent.Text = "To connect your AOL account, you need to generate an App Password. Follow these steps:";

                    AddInstructionStep("Sign in to your AOL Account Security page at https://login.aol.com/account/security");
                    AddInstructionStep("Scroll down to 'Other ways to sign in'");
                    AddInstructionStep("Click 'Generate and manage app passwords'");
                    AddInstructionStep("Enter your AOL password if prompted");
                    AddInstructionStep("Select 'Other App' from the dropdown and enter 'Mitaren'");
                    AddInstructionStep("Click 'Generate password'");
                    AddInstructionStep("Copy the generated App Password");
                    AddInstructionStep("Use this App Password (not your regular password) when authenticating");

                    InstructionsNote.Text = "Note: You must use the App Password, not your regular AOL password. AOL requires App Passwords for third-party email clients.";
                    InstructionsNote.Visibility = Visibility.Visible;
                    break;

                case "email":
                    // Reached both for an "email" Uid and for "other", which ProviderButton_Click
                    // maps to "email". It shares its icon geometry and fill with the default case.
                    ProviderIconPath.Data = Geometry.Parse("M20.343994,6.3659973L21.186005,10.501007 22.127991,9.6930084C23.015991,10.535995 24.242981,11.012009 25.557983,10.869003 26.669983,10.746002 27.635986,10.209 28.321991,9.4300079L27.372986,9.0740051C26.860992,9.5449982 26.201996,9.8679962 25.457001,9.9470062 24.458984,10.056 23.526001,9.7100067 22.830994,9.0879974L24.303986,7.8249969z M0.0039978027,5.5209961L13.772003,16.951004 19.569977,12.138C21.010986,13.656006 23.040985,14.609009 25.294983,14.609009 26.05899,14.609009 26.79599,14.494003 27.494995,14.291L27.454987,21.919998 27.347992,21.888 27.453003,21.945999 0.0039978027,21.945999 0.13198853,21.872009 0,21.919998z M0.0039978027,5.5209961L17.488983,5.5209961C17.429993,5.9069977 17.389984,6.3009949 17.389984,6.7039948 17.389984,8.3209991 17.879974,9.8240051 18.716003,11.078003L13.759003,14.199997z M25.16098,2.253006C24.983002,2.25 24.802002,2.2579956 24.619995,2.2779999 23.471985,2.4020081 22.481995,2.9690094 21.793976,3.7859955L22.733002,4.1410065C23.255981,3.6320038 23.940979,3.2839966 24.720001,3.1990051 25.858978,3.0749969 26.927979,3.5359955 27.634979,4.3370056L26.268982,5.5090027 30.22699,6.9690094 29.384979,2.8359985 28.335999,3.7340088C27.552002,2.8359985,26.410004,2.272995,25.16098,2.253006z M25.294983,0C28.996979,0 32,3.0019989 32,6.7050018 32,10.406998 28.996979,13.408997 25.294983,13.408997 21.59198,13.408997 18.589996,10.406998 18.589996,6.7050018 18.589996,3.0019989 21.59198,0 25.294983,0z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CC2FF"));
                    ProviderTitle.Text = "Other Email Provider Setup";
                    InstructionsTitle.Text = "Email Account Setup";
                    InstructionsContent.Text = "You'll need the following information from your email provider:";

                    // None of these steps contains a URL, so AddInstructionStep takes its
                    // plain-text branch for each one.
                    AddInstructionStep("Your email address");
                    AddInstructionStep("Your email password (or App Password if required)");
                    AddInstructionStep("IMAP server address (e.g., imap.example.com)");
                    AddInstructionStep("IMAP port (usually 993 for SSL)");
                    AddInstructionStep("SMTP server address (e.g., smtp.example.com)");
                    AddInstructionStep("SMTP port (usually 587 or 465)");

                    InstructionsNote.Text = "Note: Contact your email provider if you're unsure about these settings.";
                    InstructionsNote.Visibility = Visibility.Visible;
                    break;

                default:
                    // Any key without a case lands here, including one that differs only by
                    // spacing, and shows generic text with no steps at all.
                    ProviderIconPath.Data = Geometry.Parse("M20.343994,6.3659973L21.186005,10.501007 22.127991,9.6930084C23.015991,10.535995 24.242981,11.012009 25.557983,10.869003 26.669983,10.746002 27.635986,10.209 28.321991,9.4300079L27.372986,9.0740051C26.860992,9.5449982 26.201996,9.8679962 25.457001,9.9470062 24.458984,10.056 23.526001,9.7100067 22.830994,9.0879974L24.303986,7.8249969z M0.0039978027,5.5209961L13.772003,16.951004 19.569977,12.138C21.010986,13.656006 23.040985,14.609009 25.294983,14.609009 26.05899,14.609009 26.79599,14.494003 27.494995,14.291L27.454987,21.919998 27.347992,21.888 27.453003,21.945999 0.0039978027,21.945999 0.13198853,21.872009 0,21.919998z M0.0039978027,5.5209961L17.488983,5.5209961C17.429993,5.9069977 17.389984,6.3009949 17.389984,6.7039948 17.389984,8.3209991 17.879974,9.8240051 18.716003,11.078003L13.759003,14.199997z M25.16098,2.253006C24.983002,2.25 24.802002,2.2579956 24.619995,2.2779999 23.471985,2.4020081 22.481995,2.9690094 21.793976,3.7859955L22.733002,4.1410065C23.255981,3.6320038 23.940979,3.2839966 24.720001,3.1990051 25.858978,3.0749969 26.927979,3.5359955 27.634979,4.3370056L26.268982,5.5090027 30.22699,6.9690094 29.384979,2.8359985 28.335999,3.7340088C27.552002,2.8359985,26.410004,2.272995,25.16098,2.253006z M25.294983,0C28.996979,0 32,3.0019989 32,6.7050018 32,10.406998 28.996979,13.408997 25.294983,13.408997 21.59198,13.408997 18.589996,10.406998 18.589996,6.7050018 18.589996,3.0019989 21.59198,0 25.294983,0z");
                    ProviderIconPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CC2FF"));
                    ProviderTitle.Text = "Setup Instructions";
                    InstructionsTitle.Text = "Provider Setup";
                    InstructionsContent.Text = "Please follow your provider's instructions to set up email access.";
                    // Only the note's visibility changes here; its previous text stays, and the
                    // next named case overwrites it and shows it again.
                    InstructionsNote.Visibility = Visibility.Collapsed;
                    break;
            }
        }
    }
}
