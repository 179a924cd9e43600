/*
 * Hosts the speech page in a window laid over the main app window and relays the page's speech
 * events. Ask sizes and places the window over the main window, reuses one static AskPage across
 * every AskWindow, rewires its handlers, loads the saved voice settings into it and navigates the
 * frame to it. AskPage_SpeechCommand acts on each event, such as speaking text, saving a changed
 * voice setting or starting the wake-word listener, then forwards it to this window's subscribers.
 * OnClosed stops the page and speech and detaches handlers so the shared page can outlive the
 * window.
 */
using SpeechLibrary;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class AskWindow : Window
    {
        /// <summary>
        /// Same shape as AskPage_SpeechCommand, so page events can be passed straight on to
        /// subscribers.
        /// </summary>
        public delegate void SpeechEventDelegate(string speechevent, object value = null);
        public event SpeechEventDelegate SpeechCommand;

        /// <summary>
        /// Static, so one page and its state are kept across every AskWindow opened and closed.
        /// </summary>
        private static SpeechLibrary.AskPage _askPage;

        public AskWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies Width and Height, the main window's set size, rather than its rendered size.
        /// </summary>
        internal void Ask(string q=null)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            var sourceWindow = App.MainAppWindow;
            var sw = sourceWindow.Width;
            var sh = sourceWindow.Height;
            var sl = sourceWindow.Left;
            var st = sourceWindow.Top;
            this.Width = sw;
            this.Height = sh;
            this.Left = sl;
            this.Top = st;
            this.Owner = App.MainAppWindow;

            if (_askPage == null)
                _askPage = new AskPage();

            // Removing before adding keeps one subscription per handler even when Ask runs again
            // on this window.
            _askPage.SpeechCommand -= AskPage_SpeechCommand;
            _askPage.SpeechCommand += AskPage_SpeechCommand;
            _askPage.LighthouseClicked -= AskPage_LighthouseClicked;
            _askPage.LighthouseClicked += AskPage_LighthouseClicked;

            // Each setting falls back when none is saved: the named voice, medium rate, pitch and
            // volume, and no style.
            string voice = "en-US-AriaNeural";
            _askPage.SelectedVoice = App.GetUserSetting("Voice", voice);
            _askPage.SelectedRate = App.GetUserSetting("VoiceRate", "medium");
            _askPage.SelectedPitch = App.GetUserSetting("VoicePitch", "medium");
            _askPage.SelectedStyle = App.GetUserSetting("VoiceStyle", "");
            _askPage.SelectedVolume = App.GetUserSetting("VoiceVolume", "medium");

            AskFrame.Navigate(_askPage);

            Show();

            // Force position after show to override WPF DPI repositioning
            var _sl = sl;
            var _st = st;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
                this.Left = _sl;
                this.Top = _st;
            }));


        }

        /// <summary>
        /// Handed to App.SpeakAloud so spoken words reach the page's WordSpoken.
        /// </summary>
        void Callback(string s)
        {
            _askPage?.WordSpoken(s);
        }

        private void AskPage_LighthouseClicked(object sender, EventArgs e)
        {
            App.MainAppWindow.StripMenu.SpinLighthouse();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Each cleanup step is wrapped on its own so one failure does not skip the rest.
            try { _askPage?.Kill(); } catch { }
            try { Speaker.StopSpeaking(); } catch { }
            if (_askPage != null)
            {
                _askPage.SpeechCommand -= AskPage_SpeechCommand;
                _askPage.LighthouseClicked -= AskPage_LighthouseClicked;
            }
            // Clearing the content detaches the shared page from this window's frame.
            try { if (AskFrame != null) AskFrame.Content = null; } catch { }
        }

        /// <summary>
        /// Every event except an "ai" request with text falls through to the forward at the end
        /// after its own handling.
        /// </summary>
        private void AskPage_SpeechCommand(string speechevent, object value = null)
        {
            switch (speechevent)
            {
                case "ask":
                    var text = _askPage?.Text;
                    string voiceName = App.GetUserSetting("Voice");
                    // Speaks the page text in the saved voice; the last argument calls
                    // OnSpeakCompleted on the page when speech finishes.
                    App.SpeakAloud(text, voiceName, Callback, () => _askPage?.OnSpeakCompleted());
                    break;
                case "ai":
                    string prompt = _askPage?.Text?.Trim();
                    if (!string.IsNullOrEmpty(prompt))
                    {
                        SpeechCommand?.Invoke("ai", prompt);
                        Close();
                        return;
                    }
                    break;
                case "voicechanged":
                    // The value is expected to be a VoiceViewModel; only its ShortName is saved.
                    var voiceName2 = (value as VoiceViewModel).ShortName;
                    App.SaveUserSetting("Voice", voiceName2);
                    break;
                case "countrychanged":
                    var country = (value as CountryFlagViewModel).Country;
                    App.SaveUserSetting("VoiceCountry", country);
                    break;
                case "ratechanged":
                    // A null value saves the same default Ask loads, so saved and loaded defaults
                    // agree.
                    App.SaveUserSetting("VoiceRate", value?.ToString() ?? "medium");
                    break;
                case "pitchchanged":
                    App.SaveUserSetting("VoicePitch", value?.ToString() ?? "medium");
                    break;
                case "stylechanged":
                    App.SaveUserSetting("VoiceStyle", value?.ToString() ?? "");
                    break;
                case "volumechanged":
                    App.SaveUserSetting("VoiceVolume", value?.ToString() ?? "medium");
                    break;
                case "startlocallistener":
                    // Narrows the wake-word commands to Listen alone, then starts listening
                    // through the main window only if not already listening.
                    App.WakeWordListener?.UpdateCommands(new[] { "Listen" });
                    if (App.WakeWordListener != null && !App.WakeWordListener.IsListening)
                    {
                        var winSpeechLibrary = App.MainAppWindow;
                        if (winSpeechLibrary != null)
                            winSpeechLibrary.StartWakeWordListening();
                    }
                    break;
                case "stoplocallistener":
                    App.MainAppWindow?.StopWakeWordListening();
                    break;
            }

            if (SpeechCommand != null)
                SpeechCommand(speechevent, value);
        }

        internal void HandleVoiceCommand(string command)
        {
            // Case-insensitive, so "listen" or "LISTEN" also starts the page listening; other
            // commands are ignored.
            if (command.Equals("Listen", StringComparison.OrdinalIgnoreCase))
                _askPage?.StartListeningFromVoiceCommand();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
