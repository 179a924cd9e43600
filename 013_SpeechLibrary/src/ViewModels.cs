/*
 * Wraps Speech SDK voice data for WPF display and runs speech synthesis. VoiceViewModel exposes
 * VoiceInfo fields plus derived display values: a brush and path chosen by gender, a two-letter
 * code taken from the end of the locale, and a flag image path. Speaker's LoadData fetches the
 * voice list once from the service and then derives one CountryFlagViewModel per code. Speaker
 * also tracks the selected voice and country, raising its own events and PropertyChanged. The
 * static Speak method synthesizes text, switching to SSML when any prosody or style option is
 * given. It registers its synthesizer in a shared static field under a lock so that StopSpeaking
 * can interrupt it.
 */
using Microsoft.CognitiveServices.Speech;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EllaFen;
namespace SpeechLibrary
{
    public class CountryFlagViewModel {
        public string Country { get; set; }
        public string Flag { get; set; }
    }
    public class VoiceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one folder is shared by every instance; it must be set before Flag is read.
        /// </summary>
        public static string FlagPath;
        public VoiceViewModel(VoiceInfo voiceInfo) {
            this.voiceInfo = voiceInfo;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public VoiceInfo voiceInfo {
            get; set;
        }
        /// <summary>
        /// Compares the gender enum's string form with "Male" and "Female"; any other value, such
        /// as unknown, falls back to purple.
        /// </summary>
        public Brush AvatarFill {
            get {
                if (Gender == "Male") {
                    return Brushes.Blue;
                } else if (Gender == "Female") {
                    return Brushes.Pink;
                }
                return Brushes.Purple;
            }
        }
        /// <summary>
        /// Chooses one of three fixed geometry strings using the same Gender comparison as
        /// AvatarFill.
        /// </summary>
        public string AvatarPathData
        {
            get
            {
                if (Gender == "Male")
                {
                    return "M14.345001,0C14.345001,0.099975586 14.746002,0 15.348,0 16.451004,0 18.156998,0.20098877 18.959,1.4039917 18.959,1.4039917 26.181999,2.2070007 21.969002,9.8309937 21.969002,9.8309937 22.972,9.9309998 22.570999,11.033997 22.570999,11.033997 22.168999,13.140991 21.567001,13.441986 21.567001,13.441986 21.567001,16.450989 19.560997,18.759003L19.560997,18.858978C20.063004,21.968994 25.278999,23.171997 25.278999,23.171997 28.790001,24.074982 32,25.980988 32,25.980988L32,29.391998 0,29.391998 0,25.078003C0.099998474,24.677002 5.4169998,22.971985 5.4169998,22.971985 8.125,22.269989 9.2290039,21.667999 9.2290039,21.667999 9.2290039,21.46698 9.7300034,21.165985 9.7300034,21.165985 10.933998,20.965973 11.536003,19.460999 11.737,18.65799 11.536003,18.457977 10.132004,16.651978 10.030998,13.240997 10.030998,13.240997 9.5299988,13.040985 9.0279999,10.432983 9.0279999,10.432983 8.9280014,9.6299744 9.8310013,9.5299988 9.8310013,9.5299988 8.6269989,5.617981 9.5299988,3.2099915 9.5299988,3.2099915 10.933998,0.60198975 14.345001,0z";
                }
                else if (Gender == "Female")
                {
                    return "M14.2,0C15.3,0 16.1,0.19999981 16.1,0.19999981 21.9,-0.40000057 22.9,9.7999998 22.9,9.7999997 22.9,10.5 25,17 25,17 25.8,18.5 23.5,18.7 23.5,18.7 24.3,19.9 21.2,20.599999 20.2,20.8L20.1,20.8C21.099999,24 27.7,25.7 27.7,25.7 30.299999,26.3 32,28.7 32,28.7L32,30.999999 0,30.999999 0,27.499999C1.3000002,25.999999 3.1999998,25.7 3.1999998,25.7 9,24.2 10.5,21.8 10.9,20.8 9.9999998,20.8 8.6999998,20.3 8.6999998,20.3 6.6999998,19.4 7,18.599999 7,18.599999 7.2999997,18.5 7.3999996,18.2 7.3999996,18.2 6.6999998,18.3 6.1999998,18.099999 6.1999998,18.099999 4.8999996,17.7 5.6999998,16.4 5.6999998,16.4 7.5999999,11.7 7.7999997,8.7999998 7.7999997,8.7999997 7.8999996,6.2999997 8.2999997,4.5999999 8.2999997,4.5999999 9.5999999,0.80000019 12.4,0 14.2,0z";
                }
                else
                {
                    return "M15.827007,0C20.406003,0 24.346007,3.1960449 24.346007,9.2930298 24.346007,13.259033 22.542005,17.289001 20.180997,19.791992L20.193005,19.791992C19.287,22.627014 20.736997,23.299011 20.966,23.376038 25.997008,25.090027 31.651002,28.317993 31.651002,31.626038L31.651002,32 0,32 0,31.626038C8.034749E-08,28.414001 5.6260008,25.161011 10.421,23.376038 10.766993,23.244995 12.422999,22.317017 11.497004,19.817993 9.1220035,17.321045 7.3279971,13.275024 7.3279971,9.2930298 7.3279971,3.1960449 11.245006,0 15.827007,0z";
                }
            }
        }
        public Brush Background {
            get {
                return Brushes.Maroon;
            }
        }
        public string Language {
            get {
                // Takes the last two characters of the locale: "en-US" gives "US" and "en-GB"
                // gives "GB". Different languages that share a region suffix, such as "es-US",
                // therefore get the same value.
                return voiceInfo.Locale.Substring(voiceInfo.Locale.Length - 2);
            }
        }
        public string Flag {
            get {
                // For example, "US" resolves to "US.png" inside FlagPath.
                return Path.Combine( FlagPath, Language + ".png");
            }
        }
        public string Locale {
            get {
                return voiceInfo.Locale;
            }
        }
        public string Name {
            get {
                return voiceInfo.Name;
            }
        }
        public string Gender {
            get {
                return voiceInfo.Gender.ToString();
            }
        }
        public string DisplayName {
            get {
                return voiceInfo.LocalName;
            }
        }
        public string ShortName {
            get {
                return voiceInfo.ShortName;
            }
        }
        public IReadOnlyList<string> StyleList {
            get {
                return voiceInfo.StyleList;
            }
        }
        public bool HasStyles {
            get {
                // False when StyleList is null or empty.
                return voiceInfo.StyleList != null &&
                    voiceInfo.StyleList.Count() > 0;
            }
        }
    }
    public class Speaker : INotifyPropertyChanged
    {
        public delegate void Callback(string message);

        public event CountryFlagsChangedHandler CountryFlagsChanged;
        public event VoiceChangedHandler VoiceChanged;
        public delegate void CountryFlagsChangedHandler(CountryFlagViewModel vm);
        public delegate void VoiceChangedHandler(VoiceViewModel vm);
        CountryFlagViewModel selectedCountry;
        VoiceViewModel selectedVoice;
        /// <summary>
        /// The credentials and region are shared by GetVoices and Speak.
        /// </summary>
        private const string subscriptionKey = "YOUR_SPEECH_SUBSCRIPTION_KEY";
        private const string serviceRegion = "eastus";
        public Speaker() {

        }



        /// <summary>
        /// Order matters here, because GetCountryFlags groups the Voices that the first await
        /// fills. Exceptions from the service call propagate to the caller.
        /// </summary>
        public async Task<bool> LoadData()
        {
           
            Voices = await GetVoices();
            OnPropertyChanged("Voices");
            CountryFlags = await GetCountryFlags();
            OnPropertyChanged("CountryFlags");
            return true;
        }


        public List<CountryFlagViewModel> CountryFlags { get; set; }
        public async Task<List<CountryFlagViewModel>> GetCountryFlags()
        {
           
            // Builds the list only once, since LoadData stores the result back in CountryFlags.
            // The list groups voices by Language and keeps the first voice's flag for each group.
            // For example, en-US, es-US and en-GB give the flags GB and US.
            if (CountryFlags == null)
            {
                CountryFlags = new List<CountryFlagViewModel>();
                foreach(var item in Voices.GroupBy(v => v.Language).Select(g => g.First()).OrderByDescending(g => g.Language).ToList()) {
                    CountryFlags.Add(new CountryFlagViewModel() { Country = item.Language, Flag = item.Flag});
                }
                await Task.Delay(1);
            }   
            // Returns a new list sorted by code on every call, but the items in it are the cached
            // objects.
            return CountryFlags.OrderBy(c => c.Country).ToList();
        }
        #region Voices
       
        public List<VoiceViewModel> Voices { get; set; }

        public async Task<List<VoiceViewModel>> GetVoices() {
            // Voices is assigned before the service call, so every later call returns the same
            // list without querying again.
            if (Voices == null)
            {
                Voices = new List<VoiceViewModel>();
                SpeechConfig    speechConfig = SpeechConfig.FromSubscription(subscriptionKey, serviceRegion);
                // A temporary synthesizer is used only to list the voices and is disposed straight
                // afterwards.
                using (var synthesizer = new SpeechSynthesizer(speechConfig)) {
                    var voicesResult = await synthesizer.GetVoicesAsync();

                    foreach (var voiceInfo in voicesResult.Voices) {

                        VoiceViewModel vm = new VoiceViewModel(voiceInfo);
                        Voices.Add(vm);
                    }
                }

            }
            return Voices;
        }

        /// <summary>
        /// There is no equality check, so assigning the same voice fires VoiceChanged and then
        /// PropertyChanged again.
        /// </summary>
        public VoiceViewModel SelectedVoice {
            get => selectedVoice;
            set {
                selectedVoice = value;
                VoiceChanged?.Invoke(selectedVoice);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedVoice)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        public CountryFlagViewModel SelectedCountry { get => selectedCountry;
            set {
                selectedCountry = value;
                CountryFlagsChanged?.Invoke(selectedCountry);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCountry)));
            } }

       
        /// <summary>
        /// Guards every read and write of _currentSynthesizer, which Speak and StopSpeaking may
        /// touch from different threads.
        /// </summary>
        private static readonly object _synthLock = new object();

        /// <summary>
        /// Copies the reference under the lock and calls stop outside it. The stop is not awaited,
        /// and any exception is swallowed. When nothing is speaking, this does nothing.
        /// </summary>
        public static void StopSpeaking() {
            SpeechSynthesizer synth;
            lock (_synthLock) {
                synth = _currentSynthesizer;
            }
            try {
                synth?.StopSpeakingAsync();
            } catch { }
        }

        /// <summary>
        /// Only the text is escaped with SecurityElement.Escape; voice, style and prosody values
        /// are inserted as given. Elements nest as voice, then express-as, then prosody, and close
        /// in reverse order. For example, ("Hi", "v", rate "+10%") gives &lt;voice
        /// name="v"&gt;&lt;prosody rate="+10%"&gt;Hi&lt;/prosody&gt;&lt;/voice&gt; inside the speak
        /// element. xml:lang is fixed.
        /// </summary>
        public static string BuildSsml(string text, string voice,
            string rate = null, string pitch = null, string style = null, string volume = null) {
            string escaped = System.Security.SecurityElement.Escape(text);
            var sb = new StringBuilder();
            sb.Append("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xmlns:mstts=\"https://www.w3.org/2001/mstts\" xml:lang=\"en-US\">");
            sb.Append("<voice name=\"" + voice + "\">");
            if (!string.IsNullOrEmpty(style)) {
                sb.Append("<mstts:express-as style=\"" + style + "\">");
            }
            bool hasProsody = !string.IsNullOrEmpty(rate) || !string.IsNullOrEmpty(pitch) || !string.IsNullOrEmpty(volume);
            if (hasProsody) {
                sb.Append("<prosody");
                if (!string.IsNullOrEmpty(rate)) sb.Append(" rate=\"" + rate + "\"");
                if (!string.IsNullOrEmpty(pitch)) sb.Append(" pitch=\"" + pitch + "\"");
                if (!string.IsNullOrEmpty(volume)) sb.Append(" volume=\"" + volume + "\"");
                sb.Append(">");
            }
            sb.Append(escaped);
            if (hasProsody) sb.Append("</prosody>");
            if (!string.IsNullOrEmpty(style)) sb.Append("</mstts:express-as>");
            sb.Append("</voice></speak>");
            return sb.ToString();
        }

        private static CancellationToken cancellationToken;
        private static SpeechSynthesizer _currentSynthesizer;

        /// <summary>
        /// Creates a new config and synthesizer on every call. Each WordBoundary event passes the
        /// word's text to the callback as synthesis progresses. Failures and exceptions are logged,
        /// not thrown, and onCompleted runs in every case.
        /// </summary>
        public static async Task Speak(string text, string voice, Callback callback,
            string rate = null, string pitch = null, string style = null,
            string volume = null, Action onCompleted = null) {
            // For logging only: text longer than 80 characters is cut to 80 and followed by "...",
            // and null stays null.
            string txt = text?.Length > 80 ? text.Substring(0, 80) + "..." : text;
            MitarenLogger.LogEvent($"[Speaker] Speak: voice={voice}, text={txt}, rate={rate}, pitch={pitch}, style={style}, volume={volume}");
            var cancellationToken = SpeechLibrary.Speaker.cancellationToken;
            SpeechConfig speechConfig = SpeechConfig.FromSubscription(subscriptionKey, serviceRegion);
            speechConfig.SpeechSynthesisVoiceName = voice;

            SpeechSynthesizer synthesizer = null;
            try {
                synthesizer = new SpeechSynthesizer(speechConfig);

                // Register as current synthesizer so StopSpeaking can cancel us
                lock (_synthLock) {
                    // The last caller wins, so a newer Speak replaces this one and StopSpeaking
                    // reaches only the newest.
                    _currentSynthesizer = synthesizer;
                }

                synthesizer.VisemeReceived += (sender, e) =>
                {
                    // Ignore visemes
                };

                synthesizer.WordBoundary += (sender, e) =>
                {
                    callback?.Invoke(e.Text);
                };

                SpeechSynthesisResult result;
                // SSML is used only when at least one of rate, pitch, style or volume is
                // non-empty; otherwise the plain text is spoken with the configured voice.
                if (!string.IsNullOrEmpty(rate) || !string.IsNullOrEmpty(pitch)
                    || !string.IsNullOrEmpty(style) || !string.IsNullOrEmpty(volume)) {
                    string ssml = BuildSsml(text, voice, rate, pitch, style, volume);
                    result = await synthesizer.SpeakSsmlAsync(ssml);
                } else {
                    result = await synthesizer.SpeakTextAsync(text);
                }

                // Any other reason is logged, including a cancellation caused by StopSpeaking.
                if (result.Reason == ResultReason.SynthesizingAudioCompleted) {
                    MitarenLogger.LogEvent($"[Speaker] Speak completed: voice={voice}");
                    System.Console.WriteLine("Speech synthesized successfully!");
                } else {
                    MitarenLogger.LogEvent($"[Speaker] Speak failed: voice={voice}, reason={result.Reason}");
                    System.Console.WriteLine($"Error: {result.Reason}");
                }
            } catch (Exception ex) {
                MitarenLogger.LogEvent($"[Speaker] Speak exception: {ex.Message}");
            } finally {
                // Clear current synthesizer only if it's still us
                lock (_synthLock) {
                    // The identity check stops a call that finishes late from unregistering a
                    // newer synthesizer.
                    if (_currentSynthesizer == synthesizer) {
                        _currentSynthesizer = null;
                    }
                }
                synthesizer?.Dispose();
                onCompleted?.Invoke();
            }
        }

        #region Setup
        /// <summary>
        /// Matches the exact Country string and does nothing for empty input, before the flags have
        /// loaded, or when no entry matches. Iterating over a copy keeps the loop valid if setter
        /// handlers change CountryFlags.
        /// </summary>
        internal void SetSelectedCountry(string selectedCountry)
        {
            if (string.IsNullOrEmpty(selectedCountry)) { return; }
            if (CountryFlags == null) { return; }
            foreach (var item in CountryFlags.ToList()) {
                if (item.Country == selectedCountry) {
                    SelectedCountry = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on ShortName, selects the voice's country first and then the voice.
        /// CountryFlagsChanged therefore fires before VoiceChanged.
        /// </summary>
        internal void SetSelectedVoice(string selectedVoice)
        {
            if (string.IsNullOrEmpty(selectedVoice)) { return; }

            if (Voices == null) { return; }
            foreach (var item in Voices.ToList()) {
                if (item.ShortName == selectedVoice) {
                    SetSelectedCountry(item.Language);
                    SelectedVoice = item;
                    return;
                }
            }
        }
        #endregion
        /// <summary>
        /// Because the synthesizer field is static, this stops the current speech no matter which
        /// Speaker started it.
        /// </summary>
        internal void Stop() {
            StopSpeaking();
        }
    }
}
