/*
 * Drives one speech Listener from a small popup. The mic button toggles listening. Final text from
 * the listener replaces the shown result and is checked against Commands, while interim text takes
 * its place as speech is in progress. Listener callbacks are moved onto the UI thread with
 * Dispatcher.Invoke before they touch controls or _recognizedText. The listener is created on
 * first use and detached by Dispose. Submit raises Submitted only when non-blank text was
 * recognized, and Cancel clears everything and raises Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SpeechLibrary
{
    /// <summary>
    /// A small popup overlay for text recognition.
    /// Shows a microphone button and recognized text with Cancel/Submit options.
    /// </summary>
    public partial class VoiceCommandPopup : UserControl
    {
        /// <summary>
        /// Created lazily by EnsureListener and set back to null by Dispose, after which the next
        /// start creates a fresh one.
        /// </summary>
        private Listener? _listener;
        /// <summary>
        /// The last final, trimmed result. It is cleared on each start and on cancel, and it is the
        /// value Submit passes on.
        /// </summary>
        private string _recognizedText = string.Empty;
        /// <summary>
        /// Tracked here so the mic button can toggle; it is also cleared when the listener reports
        /// an error or a disconnect.
        /// </summary>
        private bool _isListening;

        /// <summary>
        /// Raised when text is recognized
        /// </summary>
        public event Action<string>? TextRecognized;

        /// <summary>
        /// Raised when the recognized text matches a known command
        /// </summary>
        public event Action<string, string>? CommandMatched;

        /// <summary>
        /// Raised when user submits the text (clicks check or presses Submit)
        /// </summary>
        public event Action<string>? Submitted;

        /// <summary>
        /// Raised when user cancels the popup
        /// </summary>
        public event Action? Cancelled;

        /// <summary>
        /// List of commands to match against. If set, matching is case-insensitive.
        /// </summary>
        public List<string> Commands { get; set; } = new List<string>();

        public VoiceCommandPopup()
        {
            InitializeComponent();
        }

        private void EnsureListener()
        {
            // Subscribes once per Listener instance, because later calls return here before
            // reaching the subscriptions.
            if (_listener != null)
                return;

            _listener = new Listener();
            _listener.CurrentTextChanged += OnCurrentTextChanged;
            _listener.IntermediateTextChanged += OnIntermediateTextChanged;
            _listener.ModeChanged += OnModeChanged;
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            EnsureListener();

            if (_isListening)
            {
                StopListening();
            }
            else
            {
                StartListening();
            }
        }

        /// <summary>
        /// Start listening for speech
        /// </summary>
        public void StartListening()
        {
            EnsureListener();
            // The previous result is discarded before the listener starts, so Submit stays
            // disabled until new final text arrives.
            _recognizedText = string.Empty;
            RecognizedTextBlock.Text = "Listening...";
            RecognizedTextBlock.Visibility = Visibility.Visible;
            IntermediateTextBlock.Visibility = Visibility.Collapsed;
            UpdateSubmitState();

            _listener!.Start();
            _isListening = true;
            UpdateMicVisual();
        }

        /// <summary>
        /// Stop listening
        /// </summary>
        public void StopListening()
        {
            if (_listener == null)
                return;

            _listener.Stop();
            _isListening = false;
            UpdateMicVisual();

            // The placeholder comes back only if nothing was recognized; otherwise the last result
            // stays visible for submitting.
            if (string.IsNullOrWhiteSpace(_recognizedText))
            {
                RecognizedTextBlock.Text = "Press mic to speak...";
                RecognizedTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void OnCurrentTextChanged(string text)
        {
            // Blank final results are ignored, so they never clear an earlier result.
            if (string.IsNullOrWhiteSpace(text))
                return;

            // Invoke blocks the listener's calling thread until the UI work finishes, so the event
            // and command matching run on the UI thread.
            Dispatcher.Invoke(() =>
            {
                _recognizedText = text.Trim();
                RecognizedTextBlock.Text = _recognizedText;
                RecognizedTextBlock.Visibility = Visibility.Visible;
                IntermediateTextBlock.Visibility = Visibility.Collapsed;
                UpdateSubmitState();

                // Raise event for the recognized text
                TextRecognized?.Invoke(_recognizedText);

                // Check for command match
                TryMatchCommand(_recognizedText);
            });
        }

        private void OnIntermediateTextChanged(string text)
        {
            Dispatcher.Invoke(() =>
            {
                // Non-blank interim text hides the last final result for the moment; blank interim
                // text brings it back.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    IntermediateTextBlock.Text = text;
                    IntermediateTextBlock.Visibility = Visibility.Visible;
                    RecognizedTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    IntermediateTextBlock.Visibility = Visibility.Collapsed;
                    RecognizedTextBlock.Visibility = Visibility.Visible;
                }
            });
        }

        private void OnModeChanged(Listener.Mode mode)
        {
            Dispatcher.Invoke(() =>
            {
                // Only Error and Disconnecting reset the mic visuals; the listener itself is not
                // stopped here.
                if (mode == Listener.Mode.Error || mode == Listener.Mode.Disconnecting)
                {
                    _isListening = false;
                    UpdateMicVisual();
                }
            });
        }

        private void TryMatchCommand(string text)
        {
            if (Commands == null || Commands.Count == 0)
                return;

            // Both sides are lower-cased with the invariant culture and matched as substrings in
            // list order. With Commands "go" then "stop", the text "Stop going" matches "go".
            // CommandMatched receives the command as written in the list and the recognized text
            // unchanged.
            string lowerText = text.ToLowerInvariant();

            // Find the first command that matches
            string? matchedCommand = Commands.FirstOrDefault(cmd =>
                lowerText.Contains(cmd.ToLowerInvariant()));

            if (matchedCommand != null)
            {
                CommandMatched?.Invoke(matchedCommand, text);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopping already restores the placeholder when there is no text; the lines below set
            // it again so it also shows after text had been recognized.
            StopListening();
            _recognizedText = string.Empty;
            RecognizedTextBlock.Text = "Press mic to speak...";
            RecognizedTextBlock.Visibility = Visibility.Visible;
            IntermediateTextBlock.Visibility = Visibility.Collapsed;
            UpdateSubmitState();
            Cancelled?.Invoke();
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops listening first; the result stays on screen, so the popup still shows what was
            // submitted.
            StopListening();

            if (!string.IsNullOrWhiteSpace(_recognizedText))
            {
                Submitted?.Invoke(_recognizedText);
            }
        }

        private void UpdateSubmitState()
        {
            bool hasText = !string.IsNullOrWhiteSpace(_recognizedText);
            SubmitButton.IsEnabled = hasText;
            SubmitIcon.Fill = hasText
                ? new SolidColorBrush(Color.FromRgb(76, 175, 80))
                : new SolidColorBrush(Color.FromRgb(102, 102, 102));
        }

        private void UpdateMicVisual()
        {
            if (_isListening)
            {
                MicBackgroundEllipse.Fill = new SolidColorBrush(Color.FromRgb(76, 175, 80));
                ListeningRing.Visibility = Visibility.Visible;
            }
            else
            {
                MicBackgroundEllipse.Fill = new SolidColorBrush(Color.FromRgb(68, 68, 68));
                ListeningRing.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Dispose of the listener resources
        /// </summary>
        public void Dispose()
        {
            // The listener is stopped before its events are unsubscribed, and afterwards no
            // listener events reach this control.
            StopListening();
            if (_listener != null)
            {
                _listener.CurrentTextChanged -= OnCurrentTextChanged;
                _listener.IntermediateTextChanged -= OnIntermediateTextChanged;
                _listener.ModeChanged -= OnModeChanged;
                _listener = null;
            }
        }
    }
}
