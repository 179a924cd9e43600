/*
 * Modal prompt that asks for a reason before a call starts, either typed or dictated. Prompt
 * builds the dialog, fills in the title and avatar, and blocks in ShowDialog. It then reads back
 * Accepted and Reason, which the button and key handlers set just before closing. The microphone
 * button keeps at most one borderless voice popup open, and that popup's events write recognized
 * text into the reason box. Closing the popup disposes it and clears both popup fields, so the
 * next click builds a fresh one.
 */
using SpeechLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    public partial class CallReasonDialog : Window
    {
        /// <summary>
        /// Both fields are non-null only while a voice popup is open, because the popup's Closed
        /// handler resets them to null.
        /// </summary>
        private Window _voicePopupWindow;
        private VoiceCommandPopup _voicePopup;

        /// <summary>
        /// Stays false when the window is closed with Escape or the title bar, so callers can tell
        /// a cancel apart from Call or Skip.
        /// </summary>
        public bool Accepted { get; private set; } = false;
        public string Reason { get; private set; }

        public CallReasonDialog()
        {
            InitializeComponent();

            // Shows the placeholder only while the box is empty, for example after the user
            // deletes every character.
            this.txtReason.TextChanged += (s, e) =>
                this.txtPlaceholder.Visibility = string.IsNullOrEmpty(this.txtReason.Text) ? Visibility.Visible : Visibility.Collapsed;
            this.Loaded += (s, e) => this.txtReason.Focus();
        }

        /// <summary>
        /// Blocks until the dialog closes. Returns (false, null) on cancel, (true, null) on Skip,
        /// or (true, trimmed text) on Call or Enter, and that text may be empty.
        /// </summary>
        public static (bool accepted, string reason) Prompt(Window owner, string contactName = null, string avatarPath = null)
        {
            var dlg = new CallReasonDialog();
            dlg.Owner = owner;
            if (!string.IsNullOrEmpty(contactName))
                dlg.txtTitle.Text = $"Call with {contactName}";
            if (!string.IsNullOrEmpty(avatarPath))
            {
                // An avatar path that fails to parse or load is ignored, which leaves the fallback
                // icon visible.
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage(new Uri(avatarPath, UriKind.RelativeOrAbsolute));
                    dlg.imgAvatar.Source = bmp;
                    dlg.fallbackIcon.Visibility = Visibility.Collapsed;
                }
                catch { }
            }
            dlg.ShowDialog();
            return (dlg.Accepted, dlg.Reason);
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            Accepted = true;
            // Surrounding spaces are removed, so "  hi " becomes "hi" and an all-space entry
            // becomes an empty string.
            Reason = this.txtReason.Text?.Trim();
            Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Skip still counts as accepting the call, only without a reason.
            Accepted = true;
            Reason = null;
            Close();
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the popup is open just brings it to the front instead of
            // stacking another one.
            if (_voicePopupWindow != null && _voicePopupWindow.IsLoaded)
            {
                _voicePopupWindow.Activate();
                return;
            }

            _voicePopup = new VoiceCommandPopup();

            _voicePopupWindow = new Window
            {
                Content = _voicePopup,
                Width = 700,
                Height = 100,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = this
            };

            // Submitted replaces the reason with the final text and closes the popup.
            // TextRecognized only updates the box, so the text changes while the popup stays open.
            _voicePopup.Submitted += (text) =>
            {
                this.txtReason.Text = text;
                _voicePopupWindow.Close();
            };

            _voicePopup.TextRecognized += (text) =>
            {
                this.txtReason.Text = text;
            };

            _voicePopup.Cancelled += () =>
            {
                _voicePopupWindow.Close();
            };

            // Every way of closing the popup ends here, including Submitted and Cancelled. This
            // releases the voice popup and lets the next click create a new one.
            _voicePopupWindow.Closed += (s2, e2) =>
            {
                _voicePopup.Dispose();
                _voicePopup = null;
                _voicePopupWindow = null;
            };

            _voicePopupWindow.Show();
            _voicePopup.StartListening();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Accepted = false;
                this.Close();
            }
            else if (e.Key == Key.Enter)
            {
                // Enter acts like the Call button: it stores the trimmed text, marks the dialog
                // accepted and closes it.
                CallButton_Click(sender, e);
            }
        }
    }
}
