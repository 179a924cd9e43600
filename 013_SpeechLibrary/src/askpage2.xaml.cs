/*
 * Hosts a speech dictation page that feeds recognized text into a text box, animates a face for
 * each action, and relays every user action to its host through the SpeechCommand event. Button
 * clicks, voice commands and control-box commands all go through RunCommand, which switches on the
 * lowercased command, updates the view, then usually fires the command outward and refreshes which
 * buttons are enabled. On Loaded the page resets the shared Listener, rewires its events, awaits
 * the Speaker's voice data and only then fills the voice, rate, pitch, volume and style choices.
 * It then registers itself as the live instance, so the static BufferRecognizedSpeech can post
 * entries into its list; Unloaded undoes that registration and the Listener subscriptions. A
 * static 50-entry buffer, guarded by a lock, keeps recognized speech while no page is live, and a
 * separate path picks, drops or pastes an audio file path and transcribes it through the Listener.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;
using System.Net.Http;
using System.Windows.Threading;

namespace SpeechLibrary
{
    public partial class AskPage2 : Page
    {
        /// <summary>
        /// Static, so every AskPage2 instance shares one Listener; the getter below creates it on
        /// first read, so Listener itself never yields null.
        /// </summary>
        static Listener _listener = null;
        public static Listener Listener
        {
            get
            {
                if (_listener == null)
                    _listener = new Listener();
                return _listener;
            }
        }

        public delegate void CurrentTextChangedDelegate(string strText);
        public delegate void LogEntryHandler(string strCommand, object param);

        /// <summary>
        /// The value is this page when raised through FireSpeechEvent, a view model for voice and
        /// country changes, a string for style, rate, pitch and volume changes, and null for the
        /// host listener start and stop requests.
        /// </summary>
        public delegate void SpeechEventDelegate(string speechevent, object value = null);
        public event SpeechEventDelegate SpeechCommand;

        /// <summary>
        /// Filled from PromptTab.GetDefaultTabs in the constructor; the constructor reads index 0,
        /// so that list must hold at least one tab or construction throws.
        /// </summary>
        List<PromptTab> _promptTabs;
        PromptTab _activePromptTab;
        /// <summary>
        /// Kept in a field so a new tab click can stop the banner timer from an earlier click
        /// before starting its own.
        /// </summary>
        DispatcherTimer _noticeTimer;

        public PromptTab ActivePromptTab => _activePromptTab;

        // Static buffer to accumulate wake word detections even when log panel is closed
        private static readonly List<string> _wakeWordBuffer = new List<string>();
        /// <summary>
        /// Guards _wakeWordBuffer, which BufferRecognizedSpeech may touch from any thread;
        /// FlushWakeWordBuffer and the clearlog command take the same lock.
        /// </summary>
        private static readonly object _bufferLock = new object();

        // Track the most recently created instance so static methods can reach it
        private static AskPage2 _liveInstance = null;

        /// <summary>
        /// Created anew on every Loaded and used for voice data, style lists and stopping playback.
        /// </summary>
        public Speaker speaker;
        /// <summary>
        /// Search position for WordSpoken, passed by ref so each spoken word is searched for after
        /// the previous match; the speak command and any WordSpoken failure reset it to 0.
        /// </summary>
        private int start;
        private string text;
        /// <summary>
        /// The "medium" defaults match entries in RateOptions, PitchOptions and VolumeOptions; an
        /// empty SelectedStyle means no style.
        /// </summary>
        public string SelectedRate { get; set; } = "medium";
        public string SelectedPitch { get; set; } = "medium";
        public string SelectedStyle { get; set; } = "";
        public string SelectedVolume { get; set; } = "medium";
        /// <summary>
        /// Only the tab bar is set up here; the Listener and Speaker wiring waits for Loaded
        /// because voice data is loaded asynchronously.
        /// </summary>
        public AskPage2()
        {
            InitializeComponent();
            speechTextBox.Focus();
            this.Loaded += SpeechRecogntionPage_Loaded;
            ControlBox.DeviceClick += ControlBox_DeviceClick;
            _promptTabs = PromptTab.GetDefaultTabs();
            _activePromptTab = _promptTabs[0];
            TabBarItems.ItemsSource = _promptTabs;
        }

        /// <summary>
        /// Order matters here: the Listener is reset before events are wired, the Speaker's data is
        /// awaited before a voice is selected, and the page registers as live only after the
        /// buffered entries are shown.
        /// </summary>
        private async void SpeechRecogntionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset to known state once — must happen before any events
            Listener.Clear();

            // start Speech Recognition Listener for instructions
            Listener.OnLogEvent -= Listener_LogEvent;
            // Each -= before += keeps exactly one subscription per handler, since Loaded can be
            // raised again for the same page.
            Listener.OnLogEvent += Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.ModeChanged += Listener_ModeChanged;
            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.CurrentTextChanged += Listener_CurrentTextChanged;

            // listen for changes
            this.DataContext = Listener;
            // UpdateButtonStates later reads this mode: Speak is enabled only while the mode is
            // NotListening.
            Listener.CurrentMode = Listener.Mode.NotListening;

                   
            // SPEAKER OBJECT
            speaker = new Speaker();

            // VoiceChanged rebuilds the style list before relaying; CountryFlagsChanged is only
            // relayed.
            speaker.VoiceChanged += Speaker_VoiceChanged;
            speaker.CountryFlagsChanged += Speaker_CountryFlagsChanged;

            // load the controls first, then any settings
            Comboboxes.DataContext = speaker;

            // Awaited so SetSelectedVoice and the style list below work against loaded voice data.
            await speaker.LoadData();

            // SelectedVoice may be set by the host before Loaded; it is applied only here.
            speaker.SetSelectedVoice(SelectedVoice);

            cboRate.ItemsSource = RateOptions;
            cboPitch.ItemsSource = PitchOptions;
            cboVolume.ItemsSource = VolumeOptions;

            // An empty or null setting falls back to "medium" so each combo shows a value from its
            // option list.
            cboRate.SelectedItem = string.IsNullOrEmpty(SelectedRate) ? "medium" : SelectedRate;
            cboPitch.SelectedItem = string.IsNullOrEmpty(SelectedPitch) ? "medium" : SelectedPitch;
            cboVolume.SelectedItem = string.IsNullOrEmpty(SelectedVolume) ? "medium" : SelectedVolume;
            if (speaker.SelectedVoice != null)
                UpdateStyleList(speaker.SelectedVoice);

            speechTextBox.Expand();

            // automatically set the current state
            speechTextBox.Mode = "text";
            speechTextBox.Focus();
            UpdateButtonStates();

            // flush any wake word matches buffered before this page was loaded
            FlushWakeWordBuffer();

            // From here on BufferRecognizedSpeech posts new entries straight into this page's list
            // instead of waiting for a flush.
            _liveInstance = this;
            // The identity check keeps a newer page's registration from being cleared;
            // unsubscribing stops the static Listener from holding delegates to this page after it
            // leaves.
            this.Unloaded += (s, args) =>
            {
                if (_liveInstance == this)
                    _liveInstance = null;
                Listener.OnLogEvent -= Listener_LogEvent;
                Listener.ModeChanged -= Listener_ModeChanged;
                Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            };

      
            // Asks the host to run its own listener while this page is not dictating;
            // StartListeningFromVoiceCommand sends the matching stoplocallistener before starting.
            SpeechCommand?.Invoke("startlocallistener", null);

            // a little windowing stuff, if needed
            Window win = Window.GetWindow(this);
            // The page may not be inside a Window yet, in which case the control box state and
            // state tracking are skipped.
            if (win != null)
            {
                ControlBox.SetState(win.WindowState);
                win.StateChanged += ParentWindow_StateChanged;
            }
        }

        public string SelectedVoice { get; set; }

        public string SelectedCountry { get; set; }

        public string Text
        {
            get { return this.speechTextBox.Text; }
            set { this.speechTextBox.Text = value;  }
        }


        // events
        private void Speaker_CountryFlagsChanged(CountryFlagViewModel vm)
        {
            if (SpeechCommand != null)
            {
                SpeechCommand("countrychanged", vm);
            }
        }

        private void Speaker_VoiceChanged(VoiceViewModel vm)
        {
            UpdateStyleList(vm);
            if (SpeechCommand != null)
            {
                SpeechCommand("voicechanged", vm);
            }
        }

        /// <summary>
        /// With no voice or a voice without styles, the combo shows one disabled "(none)" entry and
        /// SelectedStyle is cleared. Otherwise the previous style is kept if the new voice offers
        /// it, else the first style is chosen: a previous "cheerful" with a new list of "angry" and
        /// "sad" lands on "angry".
        /// </summary>
        private void UpdateStyleList(VoiceViewModel vm)
        {
            if (vm == null || !vm.HasStyles)
            {
                cboStyles.ItemsSource = new List<string>() { "(none)" };
                cboStyles.SelectedIndex = 0;
                cboStyles.IsEnabled = false;
                SelectedStyle = "";
                return;
            }
            var items = new List<string>(vm.StyleList);
            cboStyles.ItemsSource = items;
            cboStyles.IsEnabled = true;
            if (!string.IsNullOrEmpty(SelectedStyle) && items.Contains(SelectedStyle))
                cboStyles.SelectedItem = SelectedStyle;
            else
                cboStyles.SelectedIndex = 0;
        }

        /// <summary>
        /// Forwarded synchronously on whatever thread the Listener raises it, before the UI update
        /// below is queued.
        /// </summary>
        public event CurrentTextChangedDelegate CurrentTextChanged;
        private void Listener_CurrentTextChanged(string strText)
        {
            if (CurrentTextChanged != null)
                CurrentTextChanged(strText);

            // Queued on the page's dispatcher so the text box and face can be touched even when
            // the Listener raises from another thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Whitespace-only fragments are dropped, so they neither add text nor trigger the
                // wink.
                if (string.IsNullOrEmpty(strText.Trim()))
                    return;

                // for now, just always add text
                speechTextBox.AddText(strText);
                this.txtInstruction.Visibility = System.Windows.Visibility.Hidden;

                // briefly wink, then return to the previous face
                string previousFace = FaceBackgound.SelectedFaceName ?? "Happy";
                FaceBackgound.LoadFace("Wink02");
                txtFaceName.Text = "Wink02";
                // One-shot timer: after 350 ms it stops itself and crossfades back to the face
                // captured above.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    FaceBackgound.CrossfadeTo(previousFace, 0.3);
                    txtFaceName.Text = previousFace;
                };
                timer.Start();
            }));
        }

        /// <summary>
        /// Any mode switch flushes the Listener, then records the new mode in both logs.
        /// </summary>
        private void Listener_ModeChanged(Listener.Mode mode)
        {
            // Flush everything out when we switch between dictation and commanding
            Listener.Flush();
            Listener_LogEvent("MODE CHANGE: " + mode.ToString());
        }

        // wire up all of the Listener events
        private void Listener_LogEvent(string strEvent)
        {
            // The list update is queued on the dispatcher and scrolls to the newest item; the
            // shared logger call below runs immediately on the caller's thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.LogList.Items.Add(strEvent);
                this.LogList.ScrollIntoView(this.LogList.Items[this.LogList.Items.Count - 1]);
            }));

            MitarenLogger.LogEvent("SpeechLibrary: " + strEvent);
        }

        // old, but still keep this as default
        private void Speak(string q)
        {
            // Raises "ask" outward with this page as the value, so the host receives "ask" for
            // both the speak and ask commands.
            this.TextElementEditor.Visibility = System.Windows.Visibility.Hidden;          
            FireSpeechEvent("ask");
        }

        /// <summary>
        /// Swaps the request panel for the response panel, shows a fixed reply, and hands that
        /// reply to Speak.
        /// </summary>
        private void Ask(string q)
        {
            // substitute the response button
            RequestPanel.Visibility = System.Windows.Visibility.Hidden;
            ResponsePanel.Visibility = System.Windows.Visibility.Visible;
            txtResponse.Text = "Our artificial intelligence platform is under development";

            Speak( "Our artificial intelligence platform is under development");
        }

        // FOR MOST CALLS
        public async Task RunCommand(string cmd)
        {
            // cmd is matched lowercased, but the string as passed is what Mode receives and what
            // is fired outward. Most cases fall through to the trailing FireSpeechEvent and
            // UpdateButtonStates; "speak" and "ask" return early, and commands without a case are
            // still fired outward.
            snarky.Visibility = System.Windows.Visibility.Hidden;
            int currentPos = speechTextBox.SelectionStart;
            int selectionLength = speechTextBox.SelectionLength;
   
            switch (cmd.ToLower())
            {
                case "browse":
                    BrowseForFile();
                    break;

                case "transcribe":
                    // Awaited so the file button has been re-enabled in TranscribeAudioFile's
                    // finally before button states are refreshed.
                    await TranscribeAudioFile();
                    break;

                // Does the same toggle as "logs" below; the two differ only in whether the face
                // changes before or after the toggle.
                case "togglelogs":
                    if (LogListGrid.Visibility == System.Windows.Visibility.Visible)
                        LogListGrid.Visibility = System.Windows.Visibility.Hidden;
                    else
                        LogListGrid.Visibility = System.Windows.Visibility.Visible;
                    SetFaceForAction("togglelogs");
                    break;

                case "speak":
                    // send this focus to the text box
                    speechTextBox.Focus();
                    speechTextBox.SetFocus();

                    SetFaceForAction("speak");
                    Listener.Stop();
                    // Resets the WordSpoken search so highlighting starts again from the beginning
                    // of the text.
                    start = 0;

                    Speak(speechTextBox.Text);
                    return;

                case "ok":
                    this.ResponsePanel.Visibility = System.Windows.Visibility.Hidden;
                    this.RequestPanel.Visibility = System.Windows.Visibility.Visible;

                    // Stops any playback before returning the page to its request view.
                    speaker.Stop();
                    // default
                    speechTextBox.Focus();
                    speechTextBox.SetFocus();
                    SetFaceForAction("ok");
                    break;

                case "tags":
                case "text":
                case "list":
                    // Button_Click and the internal callers pass lowercase, which matches the
                    // comparisons in UpdateButtonStates.
                    speechTextBox.Mode = cmd;
                    SetFaceForAction(cmd);
                    this.txtInstruction.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case "ask":
                    SetFaceForAction("ask");
                    Listener.Stop();
                    Ask(this.Text);
                    return;

                // Clears the box and its last known text, then resets the Listener and its current
                // fragment.
                case "clear":                  
                        SetFaceForAction("clear");
                        speechTextBox.ClearLastKnownText();
                        speechTextBox.Text = string.Empty;
                    Listener.Clear();
                    Listener.CurrentTextFragment = null;
                    break;

                case "paste":
                case "copy":
                case "undo":
                case "cut":
                    speechTextBox.RunCommand(cmd);
                    SetFaceForAction(cmd);
                    break;

                case "logs":
                    SetFaceForAction("logs");
                    if (LogListGrid.Visibility == System.Windows.Visibility.Visible)
                        LogListGrid.Visibility = System.Windows.Visibility.Hidden;
                    else
                        LogListGrid.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "start":
                    SetFaceForAction( "start");
                    // Hides the wake word panel and instruction before the shared Listener starts.
                    WakeWordLogPanel.Visibility = Visibility.Hidden;
                    this.txtInstruction.Visibility = System.Windows.Visibility.Hidden;
                    Listener.Start();
                    break;

                case "stop":
                    SetFaceForAction( "stop");
          
                    // Flush runs before Stop, and CurrentText is appended to the existing text
                    // rather than replacing it; the host listener is then asked to start again.
                    Listener.Flush();
                    Listener.Stop();
                    speechTextBox.Text += Listener.CurrentText;
                    speechTextBox.Visibility = System.Windows.Visibility.Visible;

                    SpeechCommand?.Invoke("startlocallistener", null);
                    break;

                case "settings":
                    // Opens the Windows Sound control panel (Mmsys.cpl) through rundll32, launched
                    // by a hidden cmd.exe /C with no shell execute.
                    string args = "rundll32.exe Shell32.dll,Control_RunDLL Mmsys.cpl,,1";
                    SetFaceForAction("settings");
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = "/C " + args,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    });
                    break;

                // Stops both recognition and playback; ControlBox_ButtonClick runs this before
                // closing the window.
                case "close":
                    SetFaceForAction("close");
                    Listener.Stop();
                    speaker.Stop();
                    break;

                case "clearlog":
                    // Both the visible list and the static buffer are cleared, so a later
                    // FlushWakeWordBuffer cannot bring the entries back.
                    lstRecognizedSpeech.Items.Clear();
                    lock (_bufferLock)
                    {
                        _wakeWordBuffer.Clear();
                    }
                    break;

                default:
                    break;
            }

            FireSpeechEvent(cmd);
            UpdateButtonStates();
        }

        /// <summary>
        /// Maps an action name to a face, matched lowercased; unknown actions get "Happy", and
        /// several actions share a face, such as paste and text both giving "Smile".
        /// </summary>
        private void SetFaceForAction(string action)
        {
            string face;
            switch (action.ToLower())
            {
                case "speak":   face = "Happy"; break;
                case "start":   face = "Happy04WF"; break;
                case "stop":    face = "Sleeping"; break;
                case "ask":     face = "Thinking"; break;
                case "clear":   face = "Whome"; break;
                case "cut":     face = "Ninja"; break;
                case "copy":    face = "Wink01"; break;
                case "paste":   face = "Smile"; break;
                case "undo":    face = "Surprised"; break;
                case "ok":      face = "Cool"; break;
                case "close":   face = "Sleepy01"; break;
                case "settings":face = "NerdyWF"; break;
                case "logs":
                case "togglelogs": face = "Secret01"; break;
                case "browse":   face = "Shifty"; break;
                case "transcribe": face = "Happy02WF"; break;
                case "text":    face = "Smile"; break;
                case "tags":    face = "NerdyWF"; break;
                case "list":    face = "Cool"; break;
                default:        face = "Happy"; break;
            }
            // The label mirrors the face name so the current face can be read as text.
            FaceBackgound.CrossfadeTo(face, 0.4);
            txtFaceName.Text = face;
        }

        /// <summary>
        /// For example, with text "hi", no selection and the Listener listening: Cut is disabled,
        /// Copy and Clear are enabled, and Speak is disabled.
        /// </summary>
        private void UpdateButtonStates()
        {
            // Mode toggle buttons — disable the button for the active mode
            string currentMode = speechTextBox.Mode;
            btnText.IsEnabled = currentMode != "text";
            btnTags.IsEnabled = currentMode != "tags";
            btnList.IsEnabled = currentMode != "list";

            // Edit buttons
            bool hasText = !string.IsNullOrEmpty(speechTextBox.Text);
            bool hasSelection = speechTextBox.SelectionLength > 0;
            btnCut.IsEnabled = hasText && hasSelection;
            btnCopy.IsEnabled = hasText;

            // Paste — enable if clipboard has text
            bool clipboardHasText = false;
            // Clipboard access can throw while another process holds the clipboard; any failure
            // leaves Paste disabled.
            try { clipboardHasText = System.Windows.Clipboard.ContainsText(); }
            catch { }
            btnPaste.IsEnabled = clipboardHasText;

            btnClear.IsEnabled = hasText;

            // Speak — only when not actively listening
            bool isListening = Listener.CurrentMode != Listener.Mode.NotListening;
            btnSpeak.IsEnabled = hasText && !isListening;
        }

        // Fire events for external events to be monitored
        private void FireSpeechEvent(string speechevent)
        {
            // Passes this page as the value so handlers can read its text, settings and active
            // tab.
            if (SpeechCommand != null)
                SpeechCommand(speechevent, this);
        }

#region BUTTON COMMANDS
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Every command button needs a Tag; its lowercased text is the command name RunCommand
            // switches on.
            string cmd = (sender as Button).Tag.ToString().ToLower();
            await RunCommand(cmd);
        }
#endregion

        /// <summary>
        /// Stops the shared Listener, which every page instance uses.
        /// </summary>
        public void Kill()
        {
            if (Listener != null)
                Listener.Stop();
        }

        /// <summary>Starts listening in response to a voice command.</summary>
        public void StartListeningFromVoiceCommand()
        {
            // Queued on the dispatcher so it can be called from a recognition thread; it logs the
            // start, asks the host to stop its own listener, then runs the normal start command.
            Dispatcher.BeginInvoke((Action)(async () =>
            {
                BufferRecognizedSpeech("starting speech recognition...");
                SpeechCommand?.Invoke("stoplocallistener", null);
                await RunCommand("start");
            }));
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var txtbox = sender as TextBox;
            // Alpha 88 of 255 gives a translucent blue tint behind the focused box.
            Color clr = Color.FromArgb(88, 12, 0, 255);
            txtbox.Background = new SolidColorBrush(clr);
        }

        private void ParagraphCollection_OnParagraphSelected(Paragraph s)
        {
        }

        private void TextElementsCollection_OnCommand(string s)
        {
            
        }

        private void TextElementsCollection_OnElementSelected(TextFragment e)
        {
        }

        private void TextElementEditor_OnTextChanged(string s)
        {
          
        }

        private void TextElementEditor_OnCommand(string s)
        {
        }

        private void cboCountries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows only voices whose Language equals the selected country's Country value.
            if(cboCountries.SelectedValue != null)
                cboVoices.ItemsSource = speaker.Voices.Where(c => c.Language == (cboCountries.SelectedValue as CountryFlagViewModel).Country).ToList();
        }

        private void cboStyles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboStyles.SelectedItem == null) return;
            string selection = cboStyles.SelectedItem.ToString();
            // The "(none)" placeholder from UpdateStyleList maps back to an empty style before it
            // is relayed.
            SelectedStyle = selection == "(none)" ? "" : selection;
            SpeechCommand?.Invoke("stylechanged", SelectedStyle);
        }

        private void cboRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboRate.SelectedItem == null) return;
            // Rate, pitch and volume choices are stored and relayed as plain strings.
            SelectedRate = cboRate.SelectedItem.ToString();
            SpeechCommand?.Invoke("ratechanged", SelectedRate);
        }

        private void cboPitch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboPitch.SelectedItem == null) return;
            SelectedPitch = cboPitch.SelectedItem.ToString();
            SpeechCommand?.Invoke("pitchchanged", SelectedPitch);
        }

        private void cboVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboVolume.SelectedItem == null) return;
            SelectedVolume = cboVolume.SelectedItem.ToString();
            SpeechCommand?.Invoke("volumechanged", SelectedVolume);
        }

        private void HighlightWord(int startIndex, int length)
        {
            // Negative start or length leaves the selection unchanged.
            if (startIndex < 0 || length < 0)
                return;

            string text = speechTextBox.Text;
            // Focus is set first so the selection is visible in the box.
            speechTextBox.Focus();
            speechTextBox.SelectionStart = startIndex;
            speechTextBox.SelectionLength = length;
        }
        public void WordSpoken(string s)
        {
            // Queued on the dispatcher. Whitespace-only words are skipped; any exception,
            // including a failed search, resets start so the next word is searched from the top.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(s.Trim()))
                        return;

                    // start carries over between calls so the search continues after the last
                    // match.
                    int found = AskPage.FindSpokenWord(speechTextBox.Text, s, ref start);
                    // end is used only in the log line.
                    int end = found + s.Length;
                    // convert to snippets
                    HighlightWord(found, s.Length);
                    Listener_LogEvent("WordSpoken: " + s + " start: " + found + " end: " + end);
                }catch(Exception)
                {
                    // reset
                    start = 0;
                }
            }));
        }

        private void RemoveListItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SpeechTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            txtInstruction.Visibility = Visibility.Hidden;
        }

        private void SpeechTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
    
        }

        #region OVERRIDE BASIC CONTROLBOX COMMANDS
        public event LogEntryHandler OverlayEvent;
        /// <summary>
        /// OverlayEvent is raised for every command before the window is looked up. Several aliases
        /// map to the same action, and the maximize command toggles between Maximized and Normal.
        /// </summary>
        private void ControlBox_ButtonClick(string strCommand)
        {
            if (OverlayEvent != null)
                OverlayEvent(strCommand, null);

            Window win = Window.GetWindow(this);
            if (win == null) return;

            switch (strCommand.ToLower())
            {
                case "max":
                case "btnmax":
                    if (win.WindowState == WindowState.Maximized)
                    {
                        win.WindowState = WindowState.Normal;
                        this.ControlBox.SetState(WindowState.Normal);
                    }
                    else
                    {
                        win.WindowState = WindowState.Maximized;
                        this.ControlBox.SetState(WindowState.Maximized);
                    }
                    break;

                case "normal":
                case "windowed":
                case "btnnormal":
                    win.WindowState = WindowState.Normal;
                    this.ControlBox.SetState(WindowState.Normal);
                    break;

                case "min":
                case "minimize":
                case "btnmin":
                    win.WindowState = WindowState.Minimized;
                    this.ControlBox.SetState(WindowState.Minimized);
                    break;

                case "close":
                case "btnclose":                  
                    // RunCommand's close path contains no await, so it runs to completion before
                    // the window closes even though the task is not awaited.
                    this.RunCommand("close");
                    win.Close();
                    break;

                default:
                    break;
            }
        }

        // override moving windows to a device
        private void ControlBox_DeviceClick(WpfScreen screen)
        {
            // Centers the window in the screen's working area, then clamps it inside. For a
            // 1920-wide area at left 1920 and an 800-wide window, Left becomes 1920 + 560 = 2480.
            // A 2000-wide window centers at 1880, is pulled to 1920, then its right edge (3920)
            // passes 3840, so Left ends at 1840.
            Window win = Window.GetWindow(this);
            if (win == null || screen == null)
                return;

            try
            {
                System.Windows.Rect workingArea = screen.WorkingArea;

                // A maximized window is restored first, since Left and Top only place a window in
                // the Normal state.
                if (win.WindowState == WindowState.Maximized)
                    win.WindowState = WindowState.Normal;

                win.Left = workingArea.Left + (workingArea.Width - win.Width) / 2;
                win.Top = workingArea.Top + (workingArea.Height - win.Height) / 2;

                if (win.Left < workingArea.Left)
                    win.Left = workingArea.Left;
                if (win.Top < workingArea.Top)
                    win.Top = workingArea.Top;
                if (win.Left + win.Width > workingArea.Right)
                    win.Left = workingArea.Right - win.Width;
                if (win.Top + win.Height > workingArea.Bottom)
                    win.Top = workingArea.Bottom - win.Height;
            }
            catch (Exception ex)
            {
                MitarenLogger.LogException(ex, "SpeechLibrary: Error moving window to screen");
            }
        }

        /// <summary>
        /// Keeps the control box's maximize and restore display in step with state changes made
        /// outside it.
        /// </summary>
        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            Window win = sender as Window;
            if (win != null)
                this.ControlBox.SetState(win.WindowState);
        }
        #endregion

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
      
        }

        private void Border_IntermediatetextMouseDown(object sender, MouseButtonEventArgs e)
        {
     
        }

        /// <summary>
        /// Buffers recognized speech to be displayed in the log panel.
        /// This method can be called even when the panel is closed - items will appear when opened.
        /// </summary>
        public static void BufferRecognizedSpeech(string text, bool isKeywordMatch = false)
        {
            // Entries read "[HH:mm:ss] MATCH: text" or "[HH:mm:ss] heard: text".
            string timestamp = DateTime.Now.ToString("HH:mm:ss");
            string prefix = isKeywordMatch ? "MATCH" : "heard";
            string entry = $"[{timestamp}] {prefix}: {text}";

            lock (_bufferLock)
            {
                // The buffer keeps the 50 newest entries: adding the 51st drops the oldest at
                // index 0.
                _wakeWordBuffer.Add(entry);
               
                // Limit buffer size to prevent memory issues
                if (_wakeWordBuffer.Count > 50)
                    _wakeWordBuffer.RemoveAt(0);
            }

            // If the page is live, add it immediately
            AskPage2 instance = _liveInstance;
            if (instance != null)
            {
                instance.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Newest entries go on top, and the list is trimmed from the bottom to 50,
                    // matching the buffer's content and order.
                    instance.lstRecognizedSpeech.Items.Insert(0, entry);

                    // Keep list size manageable
                    while (instance.lstRecognizedSpeech.Items.Count > 50)
                        instance.lstRecognizedSpeech.Items.RemoveAt(instance.lstRecognizedSpeech.Items.Count - 1);
                }));
            }
        }

        /// <summary>
        /// Flushes buffered speech items to the log panel when it becomes visible.
        /// </summary>
        private void FlushWakeWordBuffer()
        {
            // Rebuilds the list from the buffer in reverse, so the newest entry is on top,
            // matching BufferRecognizedSpeech's insert at 0; it touches UI, so it must run on the
            // dispatcher thread.
            lock (_bufferLock)
            {
                lstRecognizedSpeech.Items.Clear();
                // Add in reverse order so newest is at top
                for (int i = _wakeWordBuffer.Count - 1; i >= 0; i--)
                {
                 
                        lstRecognizedSpeech.Items.Add(_wakeWordBuffer[i]);
                }
            }
        }

        #region Prompt Tabs

        /// <summary>
        /// A tab is selected by matching the button's Tag against tab Ids; a missing Tag or unknown
        /// Id does nothing.
        /// </summary>
        private void PromptTab_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            string tabId = btn?.Tag?.ToString();
            if (string.IsNullOrEmpty(tabId)) return;

            var tab = _promptTabs.Find(t => t.Id == tabId);
            if (tab == null) return;

            _activePromptTab = tab;

            SetFaceForAction("ask");

            TabNoticeText.Text = tab.Label + " — not yet implemented. This will be a voice-driven AI mode with access to your local files.";
            TabNoticeBanner.Visibility = Visibility.Visible;

            // Stopping the earlier timer keeps its tick from hiding this newer banner before its
            // own 4 seconds are up.
            if (_noticeTimer != null)
                _noticeTimer.Stop();

            _noticeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            _noticeTimer.Tick += (s, args) =>
            {
                _noticeTimer.Stop();
                TabNoticeBanner.Visibility = Visibility.Collapsed;
            };
            _noticeTimer.Start();

            FireSpeechEvent("tabchanged");
        }

        #endregion

        public bool FileButtonIsEnabled
        {
            get { return _fileButtonIsEnabled; }
            set
            {
                _fileButtonIsEnabled = value;
                // Raises PropertyChanged so bindings to the file button pick up the new value.
                OnPropertyChanged("FileButtonIsEnabled"); // notify UI
            }
        }
        private bool _fileButtonIsEnabled;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Option lists shared by all instances and bound to the rate, pitch and volume combos on
        /// Loaded.
        /// </summary>
        private static readonly List<string> RateOptions = new List<string>
        {
            "x-slow", "slow", "medium", "fast", "x-fast"
        };

        private static readonly List<string> PitchOptions = new List<string>
        {
            "x-low", "low", "medium", "high", "x-high"
        };

        private static readonly List<string> VolumeOptions = new List<string>
        {
            "x-soft", "soft", "medium", "loud", "x-loud"
        };

        #region File Transcription

        protected override void OnDragOver(System.Windows.DragEventArgs e)
        {
            base.OnDragOver(e);
            // Only allow audio file drops
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Any file drop gets the Copy effect; other data keeps the default effect, and the
                // event is always marked handled.
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
            e.Handled = true;
        }

        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            base.OnDrop(e);
            // Handle dropped files
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Only the first dropped path is used, and the button is enabled only if
                // FileNameTextBox is found.
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    var tb = this.FindName("FileNameTextBox") as System.Windows.Controls.TextBox;
                    if (tb != null)
                    {
                        tb.Text = files[0];
                        FileButtonIsEnabled = true;
                    }
                }
            }
        }

        private void BrowseForFile()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Offers mp3, wav and m4a files, with an all-files fallback.
            openFileDialog.Filter = "Audio files (*.mp3;*.wav;*.m4a)|*.mp3;*.wav;*.m4a|All files (*.*)|*.*";
            openFileDialog.Title = "Select an audio file";

            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName;

                // Update the text box if found
                var txtBox = this.FindName("FileNameTextBox") as System.Windows.Controls.TextBox;
                if (txtBox != null)
                {
                    txtBox.Text = fileName;
                }

                // Enable file processing button
                FileButtonIsEnabled = true;
            }
        }

        private async Task TranscribeAudioFile()
        {
            try
            {
                // Find the textbox to get the filename from
                var txtBox = this.FindName("FileNameTextBox") as System.Windows.Controls.TextBox;
                // An empty path shows a prompt and returns; the finally block still re-enables the
                // file button.
                if (txtBox == null || string.IsNullOrEmpty(txtBox.Text))
                {
                    System.Windows.MessageBox.Show("Please select an audio file first.");
                    return;
                }

                // Disable file processing while processing
                FileButtonIsEnabled = false;

                // The button stays disabled during the await, which keeps a second transcription
                // from being started from it.
                string result = await Listener.TranscribeFile(txtBox.Text);

                if (!string.IsNullOrEmpty(result))
                {
                    // A non-empty result replaces the text box content and switches the box to
                    // text mode.
                    this.speechTextBox.Text = result;
                    this.speechTextBox.Mode = "text";
                }
                else
                {
                    System.Windows.MessageBox.Show("No transcription result was generated.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error during transcription: " + ex.Message);
            }
            finally
            {
                // Re-enable file processing button
                FileButtonIsEnabled = true;
            }
        }


        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Check for Ctrl+V
            if (e.Key == Key.V && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Ctrl+V replaces the whole path box with the clipboard text instead of inserting
                // at the caret, and enables the file button.
                if (System.Windows.Clipboard.ContainsText())
                {
                    // Get the text from clipboard
                    string clipboardText = System.Windows.Clipboard.GetText();
                    // Get our textbox and update it with the clipboard content
                    if (sender is System.Windows.Controls.TextBox textBox)
                    {
                        textBox.Text = clipboardText;
                        FileButtonIsEnabled = true;
                        // Marking the key handled stops the TextBox's own paste from running as
                        // well.
                        e.Handled = true; // Prevent default paste handling
                    }
                }
            }
        }

      


        #endregion
    }

}
