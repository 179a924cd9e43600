/*
 * Runs a speech dictation page: a single shared Listener, created on first use, feeds recognized
 * text into the text box, and a Speaker supplies voices and speaking styles. Button clicks carry
 * their command name in Tag and go through RunCommand, which changes panels, picks a face and
 * background color, and then raises SpeechCommand so the host can act on the command. The Loaded
 * handler wires the listener, loads voice data, fills the rate, pitch, volume and style pickers,
 * replays buffered speech and registers the page as the live instance. Static
 * BufferRecognizedSpeech can be called from any thread: it keeps the last 50 phrases under a lock
 * and echoes them on the live page's dispatcher. Listener callbacks touch the UI only through
 * Dispatcher.BeginInvoke.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NAudio.Wave;
using Microsoft.CognitiveServices.Speech;
using EllaFen;
using System.ComponentModel;
using Microsoft.Win32;
using NAudio.Wave;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.CognitiveServices.Speech.Audio;
using System.Security.Policy;
using System.Windows.Documents;
using System.Security.Cryptography;
using System.Windows.Interop;

namespace SpeechLibrary
{
    public partial class AskPage : Page
    {
        /// <summary>
        /// Created anew in every Loaded handler; the "ok" and "close" commands call Stop on it, so
        /// they rely on Loaded having run first.
        /// </summary>
        public Speaker speaker;
        /// <summary>
        /// Search position in the text box for WordSpoken, moved past each highlighted word;
        /// "speak" resets it to 0, and so does any exception in WordSpoken.
        /// </summary>
        private int start;
        private string text;
        private Storyboard _spinnerStoryboard;
        /// <summary>
        /// Set only when "speak" starts with non-empty text and cleared by OnSpeakCompleted or
        /// Kill; while true, UpdateButtonStates keeps both speak buttons disabled.
        /// </summary>
        private bool _isSpeaking;
        private static readonly Random _bgRandom = new Random();
        /// <summary>
        /// One listener shared by every AskPage instance; Loaded removes each handler before adding
        /// it so that a page loading again is not subscribed twice.
        /// </summary>
        private static Listener _listener;
        /// <summary>
        /// The page most recently loaded; BufferRecognizedSpeech echoes phrases to it, and Unloaded
        /// clears it only while it still points at the unloading page, so an older page going away
        /// does not detach a newer one.
        /// </summary>
        private static AskPage _liveInstance;
        /// <summary>
        /// Created on first access and returned unchanged afterward, so this getter never hands
        /// back null once it has run.
        /// </summary>
        public static Listener Listener
        {
            get
            {
                if (_listener == null)
                {
                    _listener = new Listener();
                }
                return _listener;
            }
        }

        /// <summary>
        /// Default prompt tabs, bound to CommandTabsPanel; PromptTab_Click looks tabs up in this
        /// list by Id.
        /// </summary>
        private List<PromptTab> _promptTabs;
        private PromptTab _activePromptTab;
        /// <summary>
        /// Hides the tab notice banner after 4 seconds; PromptTab_Click stops and replaces it on
        /// every click.
        /// </summary>
        private DispatcherTimer? _noticeTimer;
        public PromptTab ActivePromptTab => _activePromptTab;

        /// <summary>
        /// Holds at most 50 recognized phrases, oldest at index 0; it is static and guarded by
        /// _bufferLock because BufferRecognizedSpeech is static and public and can be called before
        /// any page exists.
        /// </summary>
        private static readonly List<string> _wakeWordBuffer = new List<string>();
        private static readonly object _bufferLock = new object();
        /// <summary>
        /// Restarted for each echoed phrase; 3 seconds after the last one it fades the echo panel
        /// out.
        /// </summary>
        private DispatcherTimer? _speechEchoTimer;

        /// <summary>
        /// Fixed choices for the three prosody pickers; the chosen string is passed unchanged to
        /// the host in the ratechanged, pitchchanged and volumechanged events.
        /// </summary>
        private static readonly List<string> RateOptions = new List<string> { "x-slow", "slow", "medium", "fast", "x-fast" };
        private static readonly List<string> PitchOptions = new List<string> { "x-low", "low", "medium", "high", "x-high" };
        private static readonly List<string> VolumeOptions = new List<string> { "x-soft", "soft", "medium", "loud", "x-loud" };

        /// <summary>
        /// Defaults to "medium"; a host may set these before load, and Loaded falls back to
        /// "medium" if one is null or empty.
        /// </summary>
        public string SelectedRate { get; set; } = "medium";
        public string SelectedPitch { get; set; } = "medium";
        /// <summary>
        /// An empty string means no style; the "(none)" picker entry is mapped back to "" whenever
        /// it is selected.
        /// </summary>
        public string SelectedStyle { get; set; } = "";
        public string SelectedVolume { get; set; } = "medium";

        /// <summary>
        /// Palette for AnimateBackgroundColor, which picks one at random and never the same one
        /// twice in a row.
        /// </summary>
        private static readonly Color[] _bgColors = new Color[]
        {
            Color.FromRgb(0x1A, 0x00, 0x33), // deep purple
            Color.FromRgb(0x00, 0x1A, 0x33), // deep blue
            Color.FromRgb(0x33, 0x0A, 0x00), // deep red/brown
            Color.FromRgb(0x0A, 0x33, 0x1A), // deep teal
            Color.FromRgb(0x33, 0x00, 0x1A), // deep crimson
            Color.FromRgb(0x00, 0x33, 0x33), // deep cyan
            Color.FromRgb(0x1A, 0x1A, 0x00), // deep olive
            Color.FromRgb(0x2A, 0x00, 0x2A), // deep magenta
            Color.FromRgb(0x00, 0x0A, 0x2A), // deep navy
            Color.FromRgb(0x2A, 0x1A, 0x00), // deep amber
            Color.FromRgb(0x0A, 0x00, 0x2A), // deep indigo
            Color.FromRgb(0x00, 0x2A, 0x1A), // deep green
            Color.FromRgb(0x33, 0x00, 0x00), // deep maroon
            Color.FromRgb(0x1A, 0x00, 0x1A), // dark violet
            Color.FromRgb(0x00, 0x1A, 0x1A)  // dark teal
        };
        /// <summary>
        /// Black is not in the palette, so the first random pick is never rejected as a repeat.
        /// </summary>
        private Color _lastBgColor = Colors.Black;

        /// <summary>
        /// Fills the controls that need no asynchronous data and makes the first default tab
        /// active; listener and speaker wiring waits for the Loaded handler.
        /// </summary>
        public AskPage()
        {
            InitializeComponent();
            speechTextBox.Focus();
            this.Loaded += SpeechRecogntionPage_Loaded;
            ControlBox.DeviceClick += ControlBox_DeviceClick;
            _promptTabs = PromptTab.GetDefaultTabs();
            _activePromptTab = _promptTabs[0];
            CommandTabsPanel.ItemsSource = _promptTabs;
            // Fixed word list bound for display in the commands panel.
            CommandWordsPanel.ItemsSource = new string[] { "listen", "stop", "ask", "clear", "speak", "cut", "copy", "paste", "undo", "dictation", "tasks", "commands", "translate", "email", "summarize", "settings", "logs", "close", "browse", "list", "text" };
            // Animation names handed to FaceBackgound.Animate by the "animate" command; index 0 is
            // selected so the picker always has a value.
            cboAnimations.ItemsSource = new string[] { "SwirlIn", "BounceIn", "Materialize", "RiseUp", "FlipIn", "VortexOut", "SmokeOut", "Explode", "MeltDown", "Shatter", "Dematerialize", "FallAway", "FlipOut", "Earthquake", "Pulse", "Glitch", "Lightning", "Heartbeat", "Wobble", "Throb" };
            cboAnimations.SelectedIndex = 0;
            // Face names for the face picker; choosing one crossfades to it in
            // cboFaces_SelectionChanged.
            cboFaces.ItemsSource = FaceBackgound.AvailableFaces.ToList();
        }

        /// <summary>
        /// Single outlet to the host: an event name plus an optional value, which is the page
        /// itself from FireSpeechEvent, a view model for voice or country changes, or the chosen
        /// setting string.
        /// </summary>
        public delegate void SpeechEventDelegate(string speechevent, object value = null);
        public event SpeechEventDelegate SpeechCommand;

        /// <summary>
        /// Order matters here: the listener is reset and rebound, the speaker's data is awaited
        /// before the saved voice is applied, pickers are filled, buffered speech is replayed, and
        /// only then is the page made live and the host told to start its local listener.
        /// </summary>
        private async void SpeechRecogntionPage_Loaded(object sender, RoutedEventArgs e)
        {

            Listener.Clear();
            Listener.OnLogEvent -= Listener_LogEvent;
            Listener.OnLogEvent += Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.ModeChanged += Listener_ModeChanged;
            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.CurrentTextChanged += Listener_CurrentTextChanged;
            // Bindings on the page read the shared listener; VoiceSelectionPanel gets the speaker
            // as its own context below.
            DataContext = Listener;
            // Starting in NotListening makes UpdateButtonStates show the Start button.
            Listener.CurrentMode = Listener.Mode.NotListening;

            speaker = new Speaker();
            speaker.VoiceChanged += Speaker_VoiceChanged;
            speaker.CountryFlagsChanged += Speaker_CountryFlagsChanged;
            VoiceSelectionPanel.DataContext = speaker;
            await speaker.LoadData();
            // Runs after LoadData has completed, so the saved voice name is applied to loaded
            // voice data.
            speaker.SetSelectedVoice(SelectedVoice);

            // Populate display ComboBoxes and set selected items
            cboRate.ItemsSource = RateOptions;
            cboPitch.ItemsSource = PitchOptions;
            cboVolume.ItemsSource = VolumeOptions;
            // Setting SelectedItem raises the picker's SelectionChanged handler, so the host
            // receives the starting rate, pitch and volume as events during load.
            cboRate.SelectedItem = string.IsNullOrEmpty(SelectedRate) ? "medium" : SelectedRate;
            cboPitch.SelectedItem = string.IsNullOrEmpty(SelectedPitch) ? "medium" : SelectedPitch;
            cboVolume.SelectedItem = string.IsNullOrEmpty(SelectedVolume) ? "medium" : SelectedVolume;

            if (speaker.SelectedVoice != null)
            {
                UpdateStyleList(speaker.SelectedVoice);
            }

            speechTextBox.ContentChanged += SpeechTextBox_ContentChanged;
            speechTextBox.Mode = "text";
            speechTextBox.Expand();
            speechTextBox.Focus();
            UpdateButtonStates();
            // Replays phrases buffered while no page was live, newest first.
            FlushWakeWordBuffer();

            // Registered only after the controls are set up, so echoes from BufferRecognizedSpeech
            // land on a ready page.
            _liveInstance = this;
            Unloaded += (s, args) => { if (ReferenceEquals(_liveInstance, this)) _liveInstance = null; };
            // StartListeningFromVoiceCommand sends the matching "stoplocallistener" before this
            // page starts its own listening.
            SpeechCommand?.Invoke("startlocallistener");
            // GetWindow returns null when the page is not hosted in a window; window state syncing
            // is then skipped.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                ControlBox.SetState(window.WindowState);
                window.StateChanged += ParentWindow_StateChanged;
            }

            // Wake-up animation: fade in on the Happy face after first load renders
            var wakeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            wakeTimer.Tick += async (s, args) =>
            {
                // Stopped before the await: the animation outlasts the 100 ms interval, and a
                // running timer would start it again on the next tick.
                wakeTimer.Stop();
                await FaceBackgound.AnimateTransition("Happy", exitScript: "Pulse", entryScript: "BounceIn");
                txtFaceName.Text = "Happy";
                AnimateBackgroundColor();
            };
            wakeTimer.Start();
        }

        public string SelectedVoice { get; set; }
        public string SelectedCountry { get; set; }
        /// <summary>
        /// Reads and writes the text box directly; Ask reads the question from here.
        /// </summary>
        public string Text { get => speechTextBox.Text; set => speechTextBox.Text = value; } 

        // send notification to control interface
        private void Speaker_CountryFlagsChanged(CountryFlagViewModel vm)
        {
            if (SpeechCommand != null)
            {
                SpeechCommand("countrychanged", vm);
            }
        }

        // send notification to control interface
        private void Speaker_VoiceChanged(VoiceViewModel vm)
        {
            // The style list is rebuilt before the host is told, so SelectedStyle already fits the
            // new voice when "voicechanged" arrives.
            UpdateStyleList(vm);
            if (SpeechCommand != null)
            {
                SpeechCommand("voicechanged", vm);
            }
        }

        /// <summary>
        /// A voice without styles gets a single disabled "(none)" entry and SelectedStyle is
        /// cleared. Otherwise the voice's styles are copied in, and the previous style is kept if
        /// the new voice has it; for example, with "cheerful" selected, a voice offering ["chat",
        /// "cheerful"] keeps "cheerful", while one offering only ["chat"] selects "chat".
        /// </summary>
        private void UpdateStyleList(VoiceViewModel vm)
        {
            if (vm == null || !vm.HasStyles)
            {
                // Selecting "(none)" fires cboStyles_SelectionChanged, which also maps it to an
                // empty style.
                cboStyles.ItemsSource = new List<string> { "(none)" };
                cboStyles.SelectedIndex = 0;
                cboStyles.IsEnabled = false;
                SelectedStyle = "";
                return;
            }

            var items = new List<string>(vm.StyleList);
            cboStyles.ItemsSource = items;
            cboStyles.IsEnabled = true;
            if (!string.IsNullOrEmpty(SelectedStyle) && items.Contains(SelectedStyle))
            {
                cboStyles.SelectedItem = SelectedStyle;
            }
            else
            {
                // Selecting the first entry fires cboStyles_SelectionChanged, which stores that
                // style and raises "stylechanged".
                cboStyles.SelectedIndex = 0;
            }
        }

        public delegate void CurrentTextChangedDelegate(string strText);
        public event CurrentTextChangedDelegate CurrentTextChanged;
        /// <summary>
        /// Re-raises the fragment right away on the thread the listener used, then does all text
        /// box and face work on the UI thread.
        /// </summary>
        private void Listener_CurrentTextChanged(string strText)
        {
            if (CurrentTextChanged != null)
                CurrentTextChanged(strText);
            // Must run on UI thread due to cross-thread WPF access errors
            Dispatcher.BeginInvoke(() =>
            {
                // Whitespace-only fragments add no text and do not flash the face.
                if (string.IsNullOrEmpty(strText.Trim()))
                    return;

                speechTextBox.AddText(strText);
                // autohide the instructions up top
                txtInstruction.Visibility = Visibility.Hidden;

                // move to text mode
                if (speechTextBox.Visibility != Visibility.Visible)
                {
                    speechTextBox.Visibility = Visibility.Visible;
                    TextBoxSpacer.Visibility = Visibility.Collapsed;
                    VoiceToolbar.Visibility = Visibility.Visible;
                    ActionButtonsPanel.Visibility = Visibility.Visible;
                }
                // Flash face as speech acknowledgement
                string previousFace = FaceBackgound.SelectedFaceName ?? "Happy";
                FaceBackgound.LoadFace("Wink02");
                txtFaceName.Text = "Wink02";
                // A new one-shot timer for each fragment: the wink lasts 350 ms before the
                // crossfade back.
                var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    FaceBackgound.CrossfadeTo(previousFace, 0.3);
                    txtFaceName.Text = previousFace;
                };
                timer.Start();

            });
        }

        /// <summary>
        /// A mode change flushes the listener and logs the new mode; the button refresh is sent to
        /// the UI thread.
        /// </summary>
        private void Listener_ModeChanged(Listener.Mode mode)
        {
            Listener.Flush();
            Listener_LogEvent("MODE CHANGE: " + mode.ToString());
            Dispatcher.BeginInvoke(() =>
            {
                UpdateButtonStates();
            });
        }

        /// <summary>
        /// The log list is updated and scrolled to its newest entry on the UI thread, while the
        /// shared logger is written on the calling thread.
        /// </summary>
        private void Listener_LogEvent(string strEvent)
        {
            Dispatcher.BeginInvoke(() =>
            {
                LogList.Items.Add(strEvent);
                LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
            });
            MitarenLogger.LogEvent("SpeechLibrary: " + strEvent);
        }

        /// <summary>
        /// The text argument is not passed on: the host gets an "ask" event with this page as the
        /// value and can read Text from it.
        /// </summary>
        private void Speak(string q)
        {
            TextElementEditor.Visibility = Visibility.Hidden;
            FireSpeechEvent("ask");
        }
        /// <summary>
        /// Shows the response panel with a fixed message and sends it through Speak; because the
        /// "ask" command returns before its own event, the host receives exactly one "ask".
        /// </summary>
        private void Ask(string q)
        { 
            RequestPanel.Visibility = Visibility.Hidden;
            ResponsePanel.Visibility = Visibility.Visible;

            txtResponse.Text = "Our artificial intelligence platform is under development";
         
            Speak("Our artificial intelligence platform is under development");
        }

        /// <summary>
        /// Central dispatcher for button tags, voice commands and the control box. Matching ignores
        /// case, but the event raised at the end carries cmd as given. Most cases set a face,
        /// change panels and break, so FireSpeechEvent(cmd) and UpdateButtonStates follow; "speak"
        /// and "ask" return early and leave their event to Speak. Unknown commands only raise the
        /// event and refresh the buttons.
        /// </summary>
        public async Task RunCommand(string cmd)
        {
            snarky.Visibility = Visibility.Hidden;

            int currentCaretLocation = speechTextBox.SelectionStart;
            int saveSelectionLength = speechTextBox.SelectionLength;

            switch (cmd.ToLower())
            {
                case "browse":
                    BrowseForFile();
                    break;
                case "transcribe":
                    await TranscribeAudioFile();
                    break;
                // Swaps the voice panel and the wake-word log, so only one of the two is visible
                // at a time.
                case "togglelogs":
                    SetFaceForAction("togglelogs");
                    if (VoiceSelectionPanel.Visibility == Visibility.Visible)
                    {
                        VoiceSelectionPanel.Visibility = Visibility.Hidden;
                        WakeWordLogPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        VoiceSelectionPanel.Visibility = Visibility.Visible;
                        WakeWordLogPanel.Visibility = Visibility.Hidden;
                    }
                    break;

                // Listening stops before speaking, and highlighting restarts from the top of the
                // text. The speaking flag is set only when there is text, so an empty box never
                // leaves the speak buttons waiting for OnSpeakCompleted.
                case "speak":
                    speechTextBox.Focus();
                    speechTextBox.SetFocus();
                    SetFaceForAction("speak");
                    Listener.Stop();
                    VoiceSelectionPanel.Visibility = Visibility.Visible;
                    start = 0;
                    if (!string.IsNullOrEmpty(speechTextBox.Text))
                    {
                        _isSpeaking = true;
                        UpdateButtonStates();
                    }
                    Speak(speechTextBox.Text);
                    // Returning skips the closing "speak" event; the host gets "ask" from Speak
                    // instead.
                    return;

                // Goes back from the response panel to the request panel and stops any speech in
                // progress.
                case "ok":
                    ResponsePanel.Visibility = Visibility.Hidden;
                    RequestPanel.Visibility = Visibility.Visible;
                    speaker.Stop();
                    speechTextBox.Focus();
                    speechTextBox.SetFocus();

                    SetFaceForAction("ok");
                    break;

                case "tags":
                case "text":
                case "list":
                    speechTextBox.Visibility = Visibility.Visible;
                    // Mode receives cmd in its given casing; UpdateButtonStates compares it with
                    // lowercase names, and Button_Click already lowercases tags.
                    speechTextBox.Mode = cmd;
                    SetFaceForAction(cmd);
                    txtInstruction.Visibility = Visibility.Hidden;
                    break;
                // The three cases act as tabs: the open tab's button is disabled and the other two
                // enabled, and UpdateButtonStates reads btnDictation.IsEnabled from this.
                case "dictation":
                    SetFaceForAction("dictation");
                    btnDictation.IsEnabled = false;
                    btnTasks.IsEnabled = true;
                    btnCommands.IsEnabled = true;
                    DictationContentPanel.Visibility = Visibility.Visible;
                    TasksContentPanel.Visibility = Visibility.Collapsed;
                    CommandsContentPanel.Visibility = Visibility.Collapsed;
                    // Show text box and toolbar if there is content, otherwise show the placeholder spacer
                    bool hasDictationContent = !string.IsNullOrEmpty(speechTextBox.Text);
                    speechTextBox.Visibility = hasDictationContent ? Visibility.Visible : Visibility.Collapsed;
                    TextBoxSpacer.Visibility = hasDictationContent ? Visibility.Collapsed : Visibility.Visible;
                    VoiceToolbar.Visibility = hasDictationContent ? Visibility.Visible : Visibility.Collapsed;
                    ActionButtonsPanel.Visibility = hasDictationContent ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case "tasks":
                    SetFaceForAction("tasks");
                    btnTasks.IsEnabled = false;
                    btnDictation.IsEnabled = true;
                    btnCommands.IsEnabled = true;
                    DictationContentPanel.Visibility = Visibility.Collapsed;
                    TasksContentPanel.Visibility = Visibility.Visible;
                    CommandsContentPanel.Visibility = Visibility.Collapsed;
                    break;
                case "commands":
                    SetFaceForAction("commands");
                    btnCommands.IsEnabled = false;
                    btnDictation.IsEnabled = true;
                    btnTasks.IsEnabled = true;
                    DictationContentPanel.Visibility = Visibility.Collapsed;
                    TasksContentPanel.Visibility = Visibility.Collapsed;
                    CommandsContentPanel.Visibility = Visibility.Visible;
                    break;
                // Listening stops before answering; the return keeps a second "ask" from being
                // raised.
                case "ask":
                    SetFaceForAction("ask");
                    Listener.Stop();
                    Ask(Text);
                    return;
                // The text box, its remembered text, and the listener's text and current fragment
                // are all cleared together.
                case "clear":
                    SetFaceForAction("clear");
                    speechTextBox.ClearLastKnownText();
                    speechTextBox.Text = string.Empty;
                    Listener.Clear();
                    Listener.CurrentTextFragment = null;
                    break;
                // Editing commands are passed to the text box under their lowercase names.
                case "paste":
                case "copy":
                case "undo":
                case "cut":
                    speechTextBox.RunCommand(cmd);
                    SetFaceForAction(cmd);
                    break;
                case "logs":
                    SetFaceForAction("logs");
                    if (LogListGrid.Visibility == Visibility.Visible)
                    {
                        LogListGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LogListGrid.Visibility = Visibility.Visible;
                    }
                    break;
                // Starts the shared listener; button states then follow through ModeChanged.
                case "start":
                    SetFaceForAction("start");
                    WakeWordLogPanel.Visibility = Visibility.Hidden;
                    txtInstruction.Visibility = Visibility.Hidden;
                    Listener.Start();
                    break;
                // Flushes pending recognition before stopping, then hands listening back to the
                // host's local listener.
                case "stop":
                    SetFaceForAction("stop");
                    Listener.Flush();
                    Listener.Stop();
                    speechTextBox.Visibility = Visibility.Visible;
                    SpeechCommand?.Invoke("startlocallistener");
                    break;

                // Same as stop but without flushing; btnCancel is shown only while the listener is
                // Connecting.
                case "cancel":
                    SetFaceForAction("stop");
                    Listener.Stop();
                    SpeechCommand?.Invoke("startlocallistener");
                    break;

                case "settings":
                    SetFaceForAction("settings");
                    if (VoiceSelectionPanel.Visibility == Visibility.Visible)
                    {
                        VoiceSelectionPanel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        VoiceSelectionPanel.Visibility = Visibility.Visible;
                    }
                    break;
                // The face animation is awaited and then explicitly stopped once it finishes.
                case "animate":
                    var anim = cboAnimations.SelectedItem as string;
                    if (anim != null && !string.IsNullOrEmpty(anim))
                    {
                        AnimateBackgroundColor();
                        await FaceBackgound.Animate(anim);
                        FaceBackgound.StopAnimation();
                    }
                    break;
                // Setting the picker's item raises cboFaces_SelectionChanged, which crossfades to
                // the same face.
                case "randomface":
                    var newFace = FaceBackgound.RandomFace();
                    txtFaceName.Text = newFace;
                    if (cboFaces != null)
                        cboFaces.SelectedItem = newFace;
                     AnimateBackgroundColor();
                    break;

                // Stops both listening and speech; ControlBox_ButtonClick runs this before closing
                // the window.
                case "close":
                    SetFaceForAction("close");
                    Listener.Stop();
                    speaker.Stop();

                    break;

                // These cases only set a face; the work is left to the host through the event
                // raised below.
                case "ai":
                    SetFaceForAction("ask");
                    break;

                case "websearch":
                    SetFaceForAction("ask");
                    break;

                case "translate":
                    SetFaceForAction("translate");
                    break;

                case "email":
                    SetFaceForAction("email");
                    break;

                case "summarize":
                    SetFaceForAction("summarize");
                    break;
                case "openlogs":
                    SetFaceForAction("logs");
                    LogListGrid.Visibility = Visibility.Visible;
                    VoiceSelectionPanel.Visibility = Visibility.Hidden;
                    WakeWordLogPanel.Visibility = Visibility.Hidden;
                    break;
                // Clears both the on-screen list and the static buffer, so a later Loaded has
                // nothing to replay.
                case "clearlog":
                    lstRecognizedSpeech.Items.Clear();
                    lock (_bufferLock) { _wakeWordBuffer.Clear(); }
                    break;
            }
            // The host hears about every command that reaches here, after the page has updated
            // itself.
            FireSpeechEvent(cmd);
            UpdateButtonStates();
        }

        /// <summary>
        /// Draws a random palette color and redraws while it equals the previous pick; the length
        /// check stops the loop from spinning forever on a one-color palette. The new color becomes
        /// the center of a radial brush fading to black.
        /// </summary>
        private void AnimateBackgroundColor()
        {
            Color newColor;
            do { newColor = _bgColors[_bgRandom.Next(_bgColors.Length)]; }
            while (newColor == _lastBgColor && _bgColors.Length > 1);
            _lastBgColor = newColor;
            var dur = new Duration(TimeSpan.FromSeconds(0.6));

            var brush = new RadialGradientBrush(newColor, Colors.Black);
            MainBorder.Background = brush;

            var anim = new ColorAnimation(newColor, dur)
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            brush.GradientStops[0].BeginAnimation(GradientStop.ColorProperty, anim);
        }


        /// <summary>
        /// Maps an action name, ignoring case, to a face; unknown actions get Happy. Several
        /// callers borrow "ask" or "stop" for related commands. Every call also changes the
        /// background color.
        /// </summary>
        private void SetFaceForAction(string action)
        {
            var faceName = action.ToLower() switch
            {
                "speak" => "Happy",
                "start" => "Happy04WF",
                "stop" => "Sleeping",
                "ask" => "Thinking",
                "clear" => "Whome",
                "cut" => "Ninja",
                "copy" => "Wink01",
                "paste" => "Smile",
                "undo" => "Surprised",
                "ok" => "Cool",
                "close" => "Sleepy01",
                "settings" => "NerdyWF",
                "animate" => "Rocker",
                "logs" => "Secret01",
                "togglelogs" => "Secret01",
                "browse" => "Shifty",
                "transcribe" => "Happy02WF",
                "text" => "Smile",
                "tags" => "NerdyWF",
                "list" => "Cool",
                "commands" => "Cool",
                "tasks" => "Happy",
                "dictation" => "Smile",
                "translate" => "NerdyWF",
                "email" => "Happy",
                "summarize" => "Thinking",
                _ => "Happy"
            };

            FaceBackgound.CrossfadeTo(faceName);
            txtFaceName.Text = faceName;
            AnimateBackgroundColor();
        }

        /// <summary>
        /// Recomputes every button from the text box, clipboard, listener mode and speaking flag.
        /// Connecting is tested first because it also counts as recognizing: in Connecting both
        /// flags are true, so Cancel and the spinner are shown instead of Stop.
        /// </summary>
        private void UpdateButtonStates()
        {
            string mode = speechTextBox.Mode;

            bool hasText = !string.IsNullOrEmpty(speechTextBox.Text);
            bool hasSelection = speechTextBox.SelectionLength > 0;
            bool hasClipboard = false;
            // Clipboard access can throw when another process has the clipboard open; paste then
            // stays disabled.
            try { hasClipboard = Clipboard.ContainsText(); } catch { }
            bool isRecognizing = Listener.CurrentMode != Listener.Mode.NotListening;
            bool isConnecting = Listener.CurrentMode == Listener.Mode.Connecting;
            // True whenever the dictation button is enabled, which the "dictation" command turns
            // off while its own tab is open.
            bool isDictation = btnDictation.IsEnabled;

            if (isConnecting)
            {
                btnStart.Visibility = Visibility.Collapsed;
                btnStop.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
                StartConnectingSpinner();
            }
            else if (isRecognizing)
            {
                btnStart.Visibility = Visibility.Collapsed;
                btnStop.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Collapsed;
                StopConnectingSpinner();
            }
            else
            {
                btnStart.Visibility = Visibility.Visible;
                btnStop.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                StopConnectingSpinner();
            }

            // Each mode button is disabled while its mode is current, and all three are disabled
            // while isDictation is true.
            btnText.IsEnabled = !isDictation && mode != "text";
            btnTags.IsEnabled = !isDictation && mode != "tags";
            btnList.IsEnabled = !isDictation && mode != "list";

            btnCut.IsEnabled = hasText && hasSelection;
            btnCopy.IsEnabled = hasText;
            btnPaste.IsEnabled = hasClipboard;
            btnClear.IsEnabled = hasText;
            // Speaking needs text, an idle listener, and no speech already running.
            btnSpeak.IsEnabled = hasText && !isRecognizing && !_isSpeaking;

            btnWebSearch.IsEnabled = hasText;
            btnAI.IsEnabled = hasText;
            btnActionSpeak.IsEnabled = hasText && !isRecognizing && !_isSpeaking;
            btnTranslate.IsEnabled = hasText;
            btnEmail.IsEnabled = hasText;
            btnSummarize.IsEnabled = hasText;

            // The instructions show only when the box is empty and isDictation is false.
            txtInstruction.Visibility = (hasText || isDictation) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The null check keeps storyboards from stacking across repeated refreshes. The spinner
        /// turns 360 degrees every 1.2 seconds, and the property path requires its RenderTransform
        /// to be a RotateTransform.
        /// </summary>
        private void StartConnectingSpinner()
        {
            if (_spinnerStoryboard != null) return;
            _spinnerStoryboard = new Storyboard();
            var anim = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.2)));
            anim.RepeatBehavior = RepeatBehavior.Forever;
            Storyboard.SetTarget(anim, ConnectingSpinner);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            _spinnerStoryboard.Children.Add(anim);
            _spinnerStoryboard.Begin();
        }

        /// <summary>
        /// Clearing the field lets the next StartConnectingSpinner build a fresh storyboard.
        /// </summary>
        private void StopConnectingSpinner()
        {
            if (_spinnerStoryboard == null) return;
            _spinnerStoryboard.Stop();
            _spinnerStoryboard = null;
        }

        /// <summary>
        /// Sends the page itself as the value, so the host can read its text and settings.
        /// </summary>
        private void FireSpeechEvent(string speechevent)
        {
            if (SpeechCommand != null)
            {
                SpeechCommand(speechevent, this);
            }
        }

        /// <summary>
        /// Each command button carries its command name in Tag; it is lowercased before dispatch.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            string strCommand = ((Button)sender).Tag.ToString().ToLower();
            await RunCommand(strCommand);
        }

        /// <summary>
        /// Stops listening and clears the speaking flag without refreshing the buttons.
        /// </summary>
        public void Kill()
        {
            _isSpeaking = false;
            if (Listener != null)
            {
                Listener.Stop();
            }
        }

        /// <summary>
        /// Can be called from any thread: the flag change and button refresh run on the UI thread,
        /// re-enabling the speak buttons.
        /// </summary>
        public void OnSpeakCompleted()
        {
            Dispatcher.BeginInvoke(() =>
            {
                _isSpeaking = false;
                UpdateButtonStates();
            });
        }

        /// <summary>
        /// Also reached when the "randomface" command sets the picker.
        /// </summary>
        private void cboFaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var face = cboFaces.SelectedItem as string;
            if (face != null && !string.IsNullOrEmpty(face))
            {
                FaceBackgound.CrossfadeTo(face);
                txtFaceName.Text = face;
            }
        }

        /// <summary>
        /// Can be called from any thread. On the UI thread it logs a line to the speech echo, tells
        /// the host to stop its local listener, then runs "start", so the two listeners are not
        /// started together.
        /// </summary>
        public void StartListeningFromVoiceCommand()
        {
            Dispatcher.BeginInvoke(async () =>
            {
                BufferRecognizedSpeech("starting speech recognition...");
                SpeechCommand?.Invoke("stoplocallistener");
                await RunCommand("start");
            });
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            int red = 12;
            int green = 0;
            int blue = 255;
            // Tints a focused box semi-transparent blue, with alpha 88 out of 255.
            tb.Background = new SolidColorBrush(Color.FromArgb(88, (byte)red, (byte)green, (byte)blue));

        }

        private void ParagraphCollection_OnParagraphSelected(Paragraph s)
        {
        }
        /// <summary>
        /// Raised by ControlBox_ButtonClick with the raw command before any window handling.
        /// </summary>
        public delegate void LogEntryHandler(string strCommand, object param);
        public event LogEntryHandler OverlayEvent;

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

        /// <summary>
        /// Narrows the voice list to voices whose Language equals the selected country's Country.
        /// </summary>
        private void cboCountries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboCountries.SelectedValue != null)
            {
                cboVoices.ItemsSource = speaker.Voices.Where(c => c.Language == (cboCountries.SelectedValue as CountryFlagViewModel).Country).ToList();
            }
        }

        /// <summary>
        /// "(none)" is stored and sent as an empty style. A null selection, as can happen while
        /// ItemsSource is replaced, is ignored.
        /// </summary>
        private void cboStyles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboStyles.SelectedItem == null) return;
            var style = cboStyles.SelectedItem.ToString();
            SelectedStyle = style == "(none)" ? "" : style;
            SpeechCommand?.Invoke("stylechanged", SelectedStyle);
        }

        /// <summary>
        /// The three prosody handlers store the picked keyword and forward it unchanged to the
        /// host.
        /// </summary>
        private void cboRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboRate.SelectedItem == null) return;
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

        /// <summary>
        /// Negative values are rejected, so a word that FindSpokenWord cannot find (index -1)
        /// highlights nothing. Focus is taken first so the selection is visible.
        /// </summary>
        private void HighlightWord(int startIndex, int length)
        {
            if (startIndex < 0 || length < 0)
            {
                return;
            }

            string fullText = speechTextBox.Text;

             
            speechTextBox.Focus();
            // Highlight the word
            speechTextBox.SelectionStart = startIndex;
            speechTextBox.SelectionLength = length;
        }

        /// <summary>
        /// Finds the spoken word after the last match, or from the beginning when it is not found
        /// there, and moves start past it; start goes back to 0 when the word is not in the text.
        /// </summary>
        internal static int FindSpokenWord(string text, string word, ref int start)
        {
            // Example with "the cat and the dog" and word "the": starting at 0 finds 0 and moves
            // start to 3; the next call finds 12 and moves start to 15; the third finds nothing
            // after 15, falls back to 0, and start becomes 3 again. A start beyond the text length
            // makes IndexOf throw, which WordSpoken catches.
            int found = text.IndexOf(word, start);
            if (found < 0)
                found = text.IndexOf(word);
            start = found < 0 ? 0 : found + word.Length;
            return found;
        }

        /// <summary>
        /// Called once per spoken word; the search and highlight run on the UI thread. The
        /// emptiness test trims, but the search uses the word exactly as given.
        /// </summary>
        public void WordSpoken(string s)
        {
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if(string.IsNullOrEmpty(s.Trim())) 
                        return;

                    int found = FindSpokenWord(speechTextBox.Text, s, ref start);
                    int end = found + s.Length;
                    HighlightWord(found, s.Length);
                    Listener_LogEvent("WordSpoken: " + s + " start: " + found.ToString() + " end: " + end.ToString());

                }
                catch (Exception e)
                {
                    // Any failure, such as a search position past text that has since shrunk,
                    // restarts the next search from the top.
                    start = 0;
                }
            });
        }

        private void RemoveListItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Every content change refreshes the buttons, so edit and action buttons follow the text
        /// as it changes.
        /// </summary>
        private void SpeechTextBox_ContentChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private void SpeechTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            txtInstruction.Visibility = Visibility.Hidden;
            
        }

        private void SpeechTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public event EventHandler LighthouseClicked;

        public Button LighthouseButton => btnLighthouse;

        /// <summary>
        /// Opens the window switcher anchored at the button, spins the icon once over 0.6 seconds,
        /// then tells listeners.
        /// </summary>
        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            ControlBox.ShowWindowSwitcherAt(btnLighthouse);

            var spin = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            LighthouseRotation.BeginAnimation(RotateTransform.AngleProperty, spin);

            LighthouseClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the raw command, then maps its aliases to window states and keeps ControlBox in
        /// step. "max" toggles between maximized and normal. For close, RunCommand("close") reaches
        /// no await, so its face change, stops and host event all finish before the window closes.
        /// </summary>
        private void ControlBox_ButtonClick(string strCommand)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent(strCommand, null);
            }

            Window window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            switch (strCommand.ToLower())
            {
                case "btnmax":
                case "max":
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Normal;
                        ControlBox.SetState(WindowState.Normal);
                    }
                    else
                    {
                        window.WindowState = WindowState.Maximized;
                        ControlBox.SetState(WindowState.Maximized);
                    }
                    break;
                case "btnnormal":
                case "normal":
                case "windowed":
                    window.WindowState = WindowState.Normal;
                    ControlBox.SetState(WindowState.Normal);
                    break;
                case "btnmin":
                case "min":
                    window.WindowState = WindowState.Minimized;
                    ControlBox.SetState(WindowState.Minimized);
                    break;
                case "btnscreens":
                    break;
                case "btnclose":
                case "close":
                    RunCommand("close");
                    window.Close();
                    break;
            }
        }

        /// <summary>
        /// Moves the window to the chosen screen: it is centered in the working area and then
        /// clamped to its edges. Example: working area from 1920 to 3840 and a window 2400 wide
        /// gives Left 1680, clamped up to 1920; the right edge is then 4320, so Left becomes 1440
        /// and the right-edge clamp wins.
        /// </summary>
        private void ControlBox_DeviceClick(WpfScreen screen)
        {
            Window window = Window.GetWindow(this);
            if (window == null || screen == null)
            {
                return;
            }

            try
            {
                System.Windows.Rect workingArea = screen.WorkingArea;
                // A maximized window is restored first so the new Left and Top apply to it.
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Left = workingArea.Left + (workingArea.Width - window.Width) / 2;
                window.Top = workingArea.Top + (workingArea.Height - window.Height) / 2;
                if (window.Left < workingArea.Left)
                {
                    window.Left = workingArea.Left;
                }
                if (window.Top < workingArea.Top)
                {
                    window.Top = workingArea.Top;
                }
                if (window.Left + window.Width > workingArea.Right)
                {
                    window.Left = workingArea.Right - window.Width;
                }
                if (window.Top + window.Height > workingArea.Bottom)
                {
                    window.Top = workingArea.Bottom - window.Height;
                }
            }
            catch (Exception ex)
            {
                MitarenLogger.LogException(ex, "SpeechLibrary: Error moving window to screen");
            }
        }

        /// <summary>
        /// Keeps the control box in step with window state changes made by any means, not only
        /// through its own buttons.
        /// </summary>
        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                ControlBox.SetState(window.WindowState);
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Border_IntermediatetextMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Can be called from any thread and before a page exists. The phrase is appended under the
        /// lock and the oldest dropped past 50. If a page is live, its list gets the phrase at the
        /// top (newest first, trimmed to 50), the echo text and icon are set, and the fade timer
        /// restarts.
        /// </summary>
        public static void BufferRecognizedSpeech(string text, bool isKeywordMatch = false)
        {
            lock (_bufferLock)
            {
                _wakeWordBuffer.Add(text);
                if (_wakeWordBuffer.Count > 50)
                    _wakeWordBuffer.RemoveAt(0);
            }
            // Read once into a local, so a page unloading meanwhile does not change which page
            // this call updates.
            var instance = _liveInstance;
            if (instance != null)
            {
                instance.Dispatcher.BeginInvoke(() =>
                {
                    instance.lstRecognizedSpeech.Items.Insert(0, text);
                    while (instance.lstRecognizedSpeech.Items.Count > 50)
                        instance.lstRecognizedSpeech.Items.RemoveAt(instance.lstRecognizedSpeech.Items.Count - 1);

                    instance.txtSpeechEcho.Text = text;
                    // The icon shape and a greener fill show whether the phrase matched a keyword.
                    instance.SpeechMatchIcon.Data = Geometry.Parse(isKeywordMatch
                        ? "M9,16.17 L4.83,12 L3.41,13.41 L9,19 L21,7 L19.59,5.59 L9,16.17 Z" : "M19,6.41 L17.59,5 L12,10.59 L6.41,5 L5,6.41 L10.59,12 L5,17.59 L6.41,19 L12,13.41 L17.59,19 L19,17.59 L13.41,12 L19,6.41 Z");
                    instance.SpeechMatchIcon.Fill = new SolidColorBrush(isKeywordMatch
                        ? Color.FromArgb(0x44, 0x00, 0xFF, 0x00) : Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF));
                    instance._speechEchoTimer?.Stop();
                    instance.SpeechEchoPanel.Opacity = 1;
                    instance._speechEchoTimer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(3)
                    };
                    instance._speechEchoTimer.Tick += (s, args) =>
                    {
                        instance._speechEchoTimer.Stop();
                        var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1.5)));
                        instance.SpeechEchoPanel.BeginAnimation(OpacityProperty, fade);
                    };
                    instance._speechEchoTimer.Start();
                });
            }
        }

        /// <summary>
        /// Rebuilds the list newest first from the buffer, the same order BufferRecognizedSpeech
        /// inserts in; a buffer of [a, b, c] shows c, b, a. It holds the lock so no phrase is added
        /// mid-copy.
        /// </summary>
        private void FlushWakeWordBuffer()
        {
            lock (_bufferLock)
            {
                lstRecognizedSpeech.Items.Clear();
                for (int i = _wakeWordBuffer.Count - 1; i >= 0; i--)
                    lstRecognizedSpeech.Items.Add(_wakeWordBuffer[i]);
            }
        }

        /// <summary>
        /// The button's Tag holds the tab Id, and clicks with no tag or an unknown Id are ignored.
        /// The earlier notice timer is stopped so it cannot hide the new banner early. The host
        /// gets "tabchanged" and can read ActivePromptTab.
        /// </summary>
        private void PromptTab_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var tabId = btn?.Tag?.ToString();
            if (string.IsNullOrEmpty(tabId)) return;

            var tab = _promptTabs.Find(t => t.Id == tabId);
            if (tab == null) return;

            _activePromptTab = tab;
            SetFaceForAction("ask");
            TabNoticeText.Text = $"{tab.Label} — not yet implemented. This will be a voice-driven AI mode with access to your local files.";
            TabNoticeBanner.Visibility = Visibility.Visible;

            if (_noticeTimer != null) _noticeTimer.Stop();
            _noticeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            _noticeTimer.Tick += (s, args) =>
            {
                _noticeTimer.Stop();
                TabNoticeBanner.Visibility = Visibility.Collapsed;
            };
            _noticeTimer.Start();

            FireSpeechEvent("tabchanged");
        }

        private bool _fileButtonIsEnabled = false;
        public bool FileButtonIsEnabled
        {
            get => _fileButtonIsEnabled;
            // Raises PropertyChanged on every set, even when the value does not change.
            set { _fileButtonIsEnabled = value; OnPropertyChanged(nameof(FileButtonIsEnabled)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// File drags show the copy cursor. Handled is set for every drag, so other data keep their
        /// current Effects without further processing.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dropped path is used, and the transcribe button is enabled only when the
        /// FileNameTextBox is found.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    TextBox txtBox = this.FindName("FileNameTextBox") as TextBox;
                    if (txtBox != null)
                    {
                        txtBox.Text = files[0];
                        FileButtonIsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike a drop, a chosen file enables the transcribe button even when the text box is not
        /// found.
        /// </summary>
        private void BrowseForFile()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Audio files (*.mp3;*.wav;*.m4a)|*.mp3;*.wav;*.m4a|All files (*.*)|*.*",
                Title = "Select an audio file"
            };

            if (dialog.ShowDialog() == true)
            {
                string selectedFilePath = dialog.FileName;
                TextBox txtBox = this.FindName("FileNameTextBox") as TextBox;
                if (txtBox != null)
                {
                    txtBox.Text = selectedFilePath;
                }
                FileButtonIsEnabled = true;
            }
        }

        /// <summary>
        /// Needs a path in FileNameTextBox, and the button stays disabled during the await. The
        /// finally block runs on every exit, so after the "select a file" message the button is
        /// still set enabled. A result replaces the whole text box and switches to text mode; an
        /// empty result or an exception is reported in a message box.
        /// </summary>
        private async Task TranscribeAudioFile()
        {
            try
            {
                TextBox txtBox = this.FindName("FileNameTextBox") as TextBox;
                if (string.IsNullOrEmpty(txtBox?.Text))
                {
                    MessageBox.Show("Please select an audio file first.");
                    return;
                }

                FileButtonIsEnabled = false; // Disable button during processing

                string transcription = await Listener.TranscribeFile(txtBox.Text);
                if (!string.IsNullOrEmpty(transcription))
                {
                    speechTextBox.Text = transcription;
                    speechTextBox.Mode = "text";
                }
                else
                {
                    MessageBox.Show("No transcription result was generated.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error during transcription: {ex.Message}");
            }
            finally
            {
                FileButtonIsEnabled = true; // Re-enable button
            }
        }


        /// <summary>
        /// Ctrl+V with text on the clipboard replaces the whole box with the clipboard text instead
        /// of inserting at the caret, and enables the transcribe button.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (Clipboard.ContainsText())
                {
                    TextBox txtBox = sender as TextBox;
                    if (txtBox != null)
                    {
                        txtBox.Text = Clipboard.GetText();
                        FileButtonIsEnabled = true;
                        e.Handled = true; // Prevent default paste behavior
                    }
                }
            }
        }

    }

}
