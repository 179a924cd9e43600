using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.IO;
using System.IO.IsolatedStorage;

namespace SpeechLibrary
{
	/// <summary>
	/// The main logic control for your continuous speech recognition tool, this main logic control contains code to import
	/// your speech recognition service subscription key/credentials, determine the selected recognition language, determine 
	/// the recognition type (Plain Text or Custom Speech), as well as the code to create the speech recognition caller.
	/// </summary>
	/// <remarks> 
	/// For more information on Setting up your Development Environment and configuring features such as region paramaters and proxy settings, 
	/// please read the following related subtopics: 
	/// https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/quickstart-csharp-uwp?tabs=uwp
	/// and https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/speech-sdk
	/// </remarks>
	public class Listener : INotifyPropertyChanged
	{
        /// <summary>
        /// Credential lookup supplied by the host application
        /// </summary>
        public static Func<string, string>? GetCredential { get; set; }

        /// <summary>
        /// INotifyPropertyChanged interface declaration and associated event.
        /// </summary>
		public event PropertyChangedEventHandler? PropertyChanged;
		/// <summary>
		/// The type argument plays no part. CallerMemberName supplies the property name when this
		/// is called from a setter.
		/// </summary>
		private void OnPropertyChanged<T>([CallerMemberName] string? caller = null)
		{
			// Copying the handler to a local keeps the null check and the call on the same
			// delegate, even if the last subscriber leaves in between.
			PropertyChangedEventHandler? handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(caller));
			}
		}
        private void OnPropertyChanged(string s)
        {
            PropertyChangedEventHandler? handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(s));
            }
        }

        /// <summary>
        /// Raises a timestamped log message to listeners and appends it to the debug log file
        /// </summary>
        public delegate void LogEventDelegate(string strEvent);
        public event LogEventDelegate? OnLogEvent;
		public void LogEvent(string e)
        {
			// Handlers receive a time-of-day stamp with invariant formatting. LogEvent is called
			// directly from recognizer events, so OnLogEvent handlers may run on SDK threads.
			string str = $"{DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)} {e}";
			
			// Write to debug log file
			try
			{
				string logPath = @"C:\Repos\TelmeTo\speech_recognition_debug.log";
				string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {e}{Environment.NewLine}";
				// Write failures are swallowed so logging never throws to its caller.
				System.IO.File.AppendAllText(logPath, logMessage);
			}
			catch { }
			
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8600
            // Notify
            if (OnLogEvent != null)
            {
                OnLogEvent(str);
            }
#pragma warning restore CS8602
#pragma warning restore CS8600
        }

        #region Fields

        private readonly Dispatcher uiDispatcher;

		// Default speech recognition service language and its associated alpha-2 ISO 639-1 code
		private const string defaultLocale = "en-US";

		#region User preferences

		/// <summary>
		/// Set microphone Input
		/// </summary>
		public bool UseMicrophone { get; set; }

		/// <summary>
		/// Set file Input
		/// </summary>
		public bool UseFileInput { get; set; }

		/// <summary>
		/// Use base model as a speech recognition service.
		/// </summary>
		public bool UseBaseModel { get; set; }

		/// <summary>
		/// Use custom model as a speech recognition service.
		/// </summary>
		public bool UseCustomModel { get; set; }

		/// <summary>
		/// use both base model and custom model as a speech recognition service in parallel
		/// </summary>
		public bool UseBaseAndCustomModels { get; set; }

		// Default Microphone name for speech dictation
		public string CurrentMicrophoneName
		{
			get
			{
				try { return "Default Microphone"; }
				catch { return "Default Mic"; }
			}
		}

		private string? subscriptionKey;
		public string? SubscriptionKey
		{
			get { return subscriptionKey; }
			// Trimming removes whitespace around a pasted key, which matters because AreKeysValid
			// requires exactly 32 characters. Null stays null.
			set { subscriptionKey = value?.Trim(); OnPropertyChanged<string>(); }
		}

		/* supported regiom paramater
         * https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/regions#speech-to-text-and-translation
         */
		public string? Region { get; set; }

		public string? RecognitionLanguage { get; set; }

		/// <summary>
		/// Custom Model End Point ID - this value is found in the STS in the "Endpoint ID:"
		/// </summary>
		/// <remarks>
		/// If you want to use free rate key, Get free trial from Microsoft Azure portal.
		/// https://azure.microsoft.com/en-us/try/cognitive-services/?api=speech-services
		/// </remarks>
		private string? endpointId;
		public string? CustomModelEndpointId
		{
			get { return endpointId; }
			set { endpointId = value?.Trim(); OnPropertyChanged<string>(); }
		}

		private const string endpointIdFileName = @"CustomModelEndpointId.txt";

		private const string subscriptionKeyFileName = @"SubscriptionKey.txt";

		#endregion User preferences

		private string? wavFileName;

		// Task to signal end of continuous recognition
		private TaskCompletionSource<int> stopBaseRecognitionTaskCompletionSource = default(TaskCompletionSource<int>);
		private TaskCompletionSource<int> stopCustomRecognitionTaskCompletionSource = default(TaskCompletionSource<int>);

		/// <summary>
		/// Whether listening has been requested,
		/// not to be confused with IsListening below
		/// </summary>
		private bool shouldListen;

        // Hypothesis text for the phrase in progress
        private string intermediateText = string.Empty;

        /// <summary>
        /// This is the real stuff typed thus far in Mitaren PTT
        /// </summary>
        private string currentText = string.Empty;

        /// <summary>
        /// Count of consecutive empty recognition results
        /// </summary>
        private int emptyResponses;

		/// <summary>
		/// Currently listening, used by various bits such as BackgroundBrush
		/// not to be confused with ShouldListen
		/// </summary>
		private bool isListening;

		/// <summary>
		/// Number of times the MitaRen PTT listener has disconnected in the last session
		/// resets at startup.
		/// </summary>
		private int disconnects;

		/// <summary>
		/// CurrentMode of listener, Connecting, Disconnecting, Editing, Listening,  NotListening, Timeout
		/// </summary>
		private Mode currentMode;

		// Track consecutive failures to prevent "too many requests" errors
		private int consecutiveFailures = 0;
		private bool isReconnecting = false;
		private bool normalEndOfStream = false;

		// Simple initialization that doesn't depend on storage path resolution
		private void Initialize()
		{
			// Start in PTT mode with Microphone as the input default
			UseMicrophone = true;
			UseFileInput = false;
			UseBaseModel = true;
			UseCustomModel = false;
			UseBaseAndCustomModels = false;

			// Credentials come from the host-supplied lookup, with defaults

			Region = GetCredential?.Invoke("AzureSpeechRegion");
			// A missing or empty region falls back to "eastus". A missing key becomes an empty
			// string, which AreKeysValid rejects.
			if (string.IsNullOrEmpty(Region))
			{
				Region = "eastus";
			}
			RecognitionLanguage = defaultLocale;
			SubscriptionKey = GetCredential?.Invoke("AzureSpeechKey");
			if (string.IsNullOrEmpty(SubscriptionKey))
			{
				SubscriptionKey = "";
			}
			CustomModelEndpointId = "";

			LogEvent($"Initialized with Region={Region}, Language={RecognitionLanguage}");
			LogEvent("Initialized");
		}

		#endregion Fields

		public Listener()
		{
			Initialize();

			// Dispatcher.CurrentDispatcher binds to the constructing thread. The Listener must be
			// created on the UI thread, because timers and Invoke calls post to this dispatcher.
			uiDispatcher = Dispatcher.CurrentDispatcher;
		}
		public Mode CurrentMode
        {
			get { return currentMode; }
			// BackgroundBrush is raised here as well as from IsListening.
			set { currentMode = value; OnPropertyChanged("CurrentMode"); OnPropertyChanged("BackgroundBrush"); }

		}

		public bool ShouldListen
        {
			get { return shouldListen; }
			set
			{
				shouldListen = value; OnPropertyChanged("ShouldListen");
				OnPropertyChanged("StartButtonIsEnabled");
				OnPropertyChanged("StopButtonIsEnabled");
			}
		}

		// Start listeing for the speech to convert to text
		public void Start()
		{
			ShouldListen = true;
			StartListening();
		}

		// Stop listening for the speech to convert to text
		public void Stop()
		{
			ShouldListen = false;
			// Reset failure counters when manually stopping
			consecutiveFailures = 0;
			isReconnecting = false;
			// Stop the recording process
			StopListening();
		}

		private void StartListening()
		{
			// Refresh credentials at start time
			var subscriptionKey = GetCredential?.Invoke("AzureSpeechKey");
			if (!string.IsNullOrEmpty(subscriptionKey))
			{
				SubscriptionKey = subscriptionKey;
			}
			var region = GetCredential?.Invoke("AzureSpeechRegion");
			if (!string.IsNullOrEmpty(region))
			{
				Region = region;
			}

			LogEvent($"StartListening called. ShouldListen={ShouldListen}, isReconnecting={isReconnecting}, consecutiveFailures={consecutiveFailures}");
			LogEvent($"Using Region={Region}, Language={RecognitionLanguage}, SubscriptionKey={(string.IsNullOrEmpty(SubscriptionKey) ? "empty" : "***set***")}");

			// With invalid keys nothing is started and the mode goes to NotListening. Base-only
			// mode only logs; the custom modes also show a message box.
			if (!AreKeysValid())
			{
				if (UseBaseModel)
				{
					LogEvent("--- Error : Subscription Key is wrong or missing! ---");
				}
				else if (UseCustomModel)
				{
					MessageBox.Show("Subscription Key or Custom Model Endpoint ID is missing or wrong! If you do not need the custom model, please change Settings->Recognition Type.");
					LogEvent("--- Error : Subscription Key or Custom Model endpoint ID is wrong or missing! ---");
				}
				else if (UseBaseAndCustomModels)
				{
					MessageBox.Show("Subscription Key or Custom Model endpoint ID is missing or wrong! If you do not need the custom model, please change Settings->Recognition Type.");
					LogEvent("--- Error : Subscription Key or Custom Model endpoint ID is wrong or missing! ---");
					LogEvent("--- Error : Subscription Key or Custom Model endpoint ID is wrong or missing! ---");
				}
				SetMode(Mode.NotListening);
				return;
			}
			// Listening sessions always use the microphone, so wavFileName is never read on this
			// path.
			UseMicrophone = true;
			// Custom and base recognizers may both run in parallel, each with its own completion
			// source. The source is replaced before the task starts so the recognizer awaits the
			// new one and StopListening signals it.
			if (UseCustomModel || UseBaseAndCustomModels)
			{
				// Create task for custom model to wait until we signal cancellation
				stopCustomRecognitionTaskCompletionSource = new TaskCompletionSource<int>();
				Task.Run(async () =>
					{
						await CreateCustomReco().ConfigureAwait(false);
					});
			}

			if (UseBaseModel || UseBaseAndCustomModels)
			{
				//Create task for base model to wait until we signal cancellation
				stopBaseRecognitionTaskCompletionSource = new TaskCompletionSource<int>();
				// The task is not awaited. StartListening returns before the recognizer connects,
				// and session events report the outcome later.
				Task.Run(async () =>
					{
						await CreateBaseReco().ConfigureAwait(false);
					});
			}
			emptyResponses = 0;
		}

        /// <summary>
		/// Stops listening to speech recognition
		/// </summary>
		private void StopListening()
		{
			SetMode(Mode.Disconnecting);
			// The fields start as null, so before the first start this does nothing. TrySetResult
			// tolerates a source that session events have already completed.
			if (stopBaseRecognitionTaskCompletionSource != null || stopCustomRecognitionTaskCompletionSource != null) // if we started a session
			{
				// Signal to tasks that we want to stop continuous recognition startListening and wait for final result
				// Multiple threads can potentially set the result, so attempt to set without
				// causing an exception if already set.
				if (UseBaseModel || UseBaseAndCustomModels)
				{
					stopBaseRecognitionTaskCompletionSource?.TrySetResult(0);
				}
				if (UseCustomModel || UseBaseAndCustomModels)
				{
					stopCustomRecognitionTaskCompletionSource?.TrySetResult(0);
				}
			}
		}

		/// <summary>
        /// Create speech recognizer for speech-to-text
        /// ... For speech recognition with base model
        /// </summary>
        private async Task CreateBaseReco()
		{
			try
			{
				// create config for speech recogniction with Subscription Key and Region
				LogEvent($"CreateBaseReco: Creating config with Key=***, Region={Region}");
				var config = SpeechConfig.FromSubscription(SubscriptionKey, Region);

				// set recognition language
				config.SpeechRecognitionLanguage = RecognitionLanguage;
				LogEvent($"CreateBaseReco: Config created successfully, Language={RecognitionLanguage}");

				SpeechRecognizer speechRecognizer;
				if (UseMicrophone)
				{
					LogEvent("CreateBaseReco: Using microphone input, creating speech recognizer...");

					// create speech recognizer with config and default microphone for speech dictation
					using (speechRecognizer = new SpeechRecognizer(config))
					{
						LogEvent("CreateBaseReco: Speech recognizer created, adding phrases...");

						// add phraselist
						var phraseList = PhraseListGrammar.FromRecognizer(speechRecognizer);
						phraseList.AddPhrase("Mitaren");
						phraseList.AddPhrase("Hey Mitaren");
						phraseList.AddPhrase("Dravelia");
						phraseList.AddPhrase("Sam Porter");

						LogEvent("CreateBaseReco: Starting recognition...");
						// run speech recognizer
						await RunRecognizer(speechRecognizer, RecoType.Base, stopBaseRecognitionTaskCompletionSource).ConfigureAwait(false);
						LogEvent("CreateBaseReco: Recognition completed.");
					}
				}
				else
				{
					//create speech recognizer with config and audio source
					using (var audioInput = AudioConfig.FromWavFileInput(wavFileName))
					{
						using (speechRecognizer = new SpeechRecognizer(config, audioInput))
						{
							//run speech recognizer
							await RunRecognizer(speechRecognizer, RecoType.Base, stopBaseRecognitionTaskCompletionSource).ConfigureAwait(false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				SetMode(Mode.Error);
				LogEvent($"CreateBaseReco EXCEPTION: {ex.ToString()}");
				LogEvent($"CreateBaseReco Exception Type: {ex.GetType().Name}");
				LogEvent($"CreateBaseReco Exception Message: {ex.Message}");
				if (ex.InnerException != null)
				{
					LogEvent($"CreateBaseReco Inner Exception: {ex.InnerException.Message}");
				}
			}
		}

		private async Task CreateCustomReco()
		{
			// create config for speech recogniction with Subscription Key and Region
			var config = SpeechConfig.FromSubscription(SubscriptionKey, Region);

			// set recognition language
			config.SpeechRecognitionLanguage = RecognitionLanguage;
			config.EndpointId = CustomModelEndpointId;

			SpeechRecognizer speechRecognizer;
			// use file input if UseMicrophone is false
			if (UseMicrophone)
			{
				using (speechRecognizer = new SpeechRecognizer(config))
				{
					// add phraselist
					var phraseList = PhraseListGrammar.FromRecognizer(speechRecognizer);
					phraseList.AddPhrase("Mitaren");
					phraseList.AddPhrase("Hey Mitaren");
					phraseList.AddPhrase("Dravelia");

					await RunRecognizer(speechRecognizer, RecoType.Custom, stopCustomRecognitionTaskCompletionSource).ConfigureAwait(false);
				}
			}
			else
			{
				using (var audioInput = AudioConfig.FromWavFileInput(wavFileName))
				{
					using (speechRecognizer = new SpeechRecognizer(config, audioInput))
					{
						await RunRecognizer(speechRecognizer, RecoType.Custom, stopCustomRecognitionTaskCompletionSource).ConfigureAwait(false);
					}
				}
			}
		}

		private async Task RunRecognizer(SpeechRecognizer recognizer, RecoType recoType, TaskCompletionSource<int> source)
		{
			LogEvent($"RunRecognizer: Starting {recoType} recognizer");

			// receive hypotheses which are the temporary speech recognition results.
			EventHandler<SpeechRecognitionEventArgs> recognizingHandler = (sender, e) => RecognizingEventHandler(e, recoType);

			// receive confirmed speech recognition results
			EventHandler<SpeechRecognitionEventArgs> recognizedHandler = (sender, e) => RecognizedEventHandler(e, recoType);

			// receive error result when cancel the recognition
			EventHandler<SpeechRecognitionCanceledEventArgs> canceledHandler = (sender, e) => CanceledEventHandler(e, recoType, source);

			// notify when start the recognition
			EventHandler<SessionEventArgs> sessionStartedHandler = (sender, e) => SessionStartedEventHandler(e, recoType);

			// notify when end the recognition
			EventHandler<SessionEventArgs> sessionStoppedHandler = (sender, e) => SessionStoppedEventHandler(e, recoType, source);

			// notify when speech is detected
			EventHandler<RecognitionEventArgs> speechStartDetectedHandler = (sender, e) => SpeechDetectedEventHandler(e, recoType, "start");

			// notify when detection of speech ends
			EventHandler<RecognitionEventArgs> speechEndDetectedHandler = (sender, e) => SpeechDetectedEventHandler(e, recoType, "end");

			// attach event handler to the speech recognizer
			recognizer.Recognizing += recognizingHandler;   // Hypotheses / temp
			recognizer.Recognized += recognizedHandler;     // Final result
			recognizer.Canceled += canceledHandler;         // Error/Failure
			recognizer.SessionStarted += sessionStartedHandler;
			recognizer.SessionStopped += sessionStoppedHandler;
			recognizer.SpeechStartDetected += speechStartDetectedHandler;  // Starting
			recognizer.SpeechEndDetected += speechEndDetectedHandler;      // Ending

			// start speech recognition
			LogEvent($"RunRecognizer: Starting continuous recognition for {recoType}");
			await recognizer.StartContinuousRecognitionAsync().ConfigureAwait(false);
			LogEvent($"RunRecognizer: Continuous recognition started, waiting for completion for {recoType}");

			//Wait startListening a signal indication to stop the task either from session stopped startListening a cancel call startListening or from timeout.
			await source.Task.ConfigureAwait(false);
			LogEvent($"RunRecognizer: Task completed, stopping continuous recognition for {recoType}");

			// stop recognition
			await recognizer.StopContinuousRecognitionAsync().ConfigureAwait(false);

			// if mode is error (wrong credential, no microphone detected), then set mode not listening
			if (CurrentMode == Mode.Error)
			{
				SetMode(Mode.NotListening);
			}

			// unattach event handler from the speech recognizer
			recognizer.Recognizing -= recognizingHandler;
			recognizer.Recognized -= recognizedHandler;
			recognizer.Canceled -= canceledHandler;
			recognizer.SessionStarted -= sessionStartedHandler;
			recognizer.SessionStopped -= sessionStoppedHandler;
			recognizer.SpeechStartDetected -= speechStartDetectedHandler;
			recognizer.SpeechEndDetected -= speechEndDetectedHandler;
		}

        /// <summary>
        /// Transcribe speech from a audio file and write to the UI.
        /// </summary>
        /// <param name="fileName">The name of the audio file to transcribe</param>
        /// <returns>The transcribed text</returns>
        public async Task<string> TranscribeFile(string fileName)
        {
	        string? tempWavFile = null;
	        try
	        {
		        if (!File.Exists(fileName))
		        {
			        throw new FileNotFoundException("Audio file not found", fileName);
		        }

		        // Check if file is already WAV format
		        string audioFile = fileName;
		        // The extension check is case-insensitive. A file named .wav goes straight to the
		        // service unconverted; a bad header there surfaces as the SPXERR_INVALID_HEADER
		        // case below.
		        if (!fileName.ToLower().EndsWith(".wav"))
		        {
			        // Convert to WAV using NAudio
			        try
			        {
				        tempWavFile = Path.ChangeExtension(Path.GetTempFileName(), ".wav");
				        uiDispatcher.Invoke(() =>
				        {
					        LogEvent($"Converting {fileName} to WAV format...");
				        });

				        using (var reader = new AudioFileReader(fileName))
				        {
					        // Convert to 16kHz mono PCM
					        ISampleProvider sampleProvider = reader;

					        // Convert to mono if needed
					        if (reader.WaveFormat.Channels > 1)
					        {
						        // Channels are mixed to mono before resampling, so only one
						        // channel is resampled. For example, 44.1 kHz stereo becomes 44.1
						        // kHz mono, then 16 kHz mono.
						        sampleProvider = new StereoToMonoSampleProvider(sampleProvider);
					        }

					        // Downsample to 16kHz if needed
					        if (reader.WaveFormat.SampleRate != 16000)
					        {
						        sampleProvider = new WdlResamplingSampleProvider(sampleProvider, 16000);
					        }

					        // Write to WAV file
					        WaveFileWriter.CreateWaveFile16(tempWavFile, sampleProvider);
				        }

				        audioFile = tempWavFile;
				        uiDispatcher.Invoke(() =>
				        {
					        LogEvent($"Converted audio to WAV: {tempWavFile}");
				        });
			        }
			        catch (Exception convEx)
			        {
				        uiDispatcher.Invoke(() =>
				        {
					        LogEvent($"WAV conversion failed: {convEx.Message}");
				        });
				        throw new Exception($"Failed to convert audio to WAV format: {convEx.Message}", convEx);
			        }
		        }

		        // Create a speech config
		        var config = SpeechConfig.FromSubscription(SubscriptionKey, Region);
		        config.SpeechRecognitionLanguage = RecognitionLanguage;

		        // Create an audio input from the file
		        AudioConfig? audioInput = null;
		        SpeechRecognizer? speechRecognizer = null;
		        
		        try
		        {
			        audioInput = AudioConfig.FromWavFileInput(audioFile);

			        // Create a speech recognizer
			        speechRecognizer = new SpeechRecognizer(config, audioInput);

			        // Collect transcription results
			        StringBuilder transcriptionText = new StringBuilder();

			        // Set up a TaskCompletionSource to signal when transcription is complete
			        var transcriptionCompleted = new TaskCompletionSource<bool>();

			        // Process each recognized phrase
			        speechRecognizer.Recognized += (s, e) =>
			        {
				        if (e.Result.Reason == ResultReason.RecognizedSpeech)
				        {
					        // Recognizer events arrive on SDK threads. Invoke marshals to the
					        // dispatcher thread, so the StringBuilder is only touched there.
					        uiDispatcher.Invoke(() =>
					        {
						        transcriptionText.AppendLine(e.Result.Text);
						        LogEvent($"Transcribed: {e.Result.Text}");
					        });
				        }
			        };

			        // Set up handlers for transcription completion
			        speechRecognizer.SessionStopped += (s, e) =>
			        {
				        uiDispatcher.Invoke(() =>
				        {
					        LogEvent("Transcription completed.");
					        transcriptionCompleted.TrySetResult(true);
				        });
			        };

			        // Handle errors
			        speechRecognizer.Canceled += (s, e) =>
			        {
				        uiDispatcher.Invoke(() =>
				        {
					        LogEvent($"Transcription canceled. Reason: {e.Reason}");
					        if (e.Reason == CancellationReason.Error)
					        {
						        LogEvent($"Transcription error: {e.ErrorCode} - {e.ErrorDetails}");
					        }
					        transcriptionCompleted.TrySetResult(false);
				        });
			        };

			        // Start continuous recognition
			        uiDispatcher.Invoke(() =>
			        {
				        LogEvent("Starting transcription with Region=" + Region + ", Key=" + (string.IsNullOrEmpty(SubscriptionKey) ? "empty" : "***set***"));
			        });
			        await speechRecognizer.StartContinuousRecognitionAsync();

			        // Wait until transcription completes or times out
			        await Task.WhenAny(
				        transcriptionCompleted.Task,
				        Task.Delay(TimeSpan.FromMinutes(5)) // Max timeout of 5 minutes
			        );

			        // Stop recognition
			        await speechRecognizer.StopContinuousRecognitionAsync();

			        // Return the collected transcription
			        string result = string.Empty;
			        // Read on the dispatcher thread for the same reason the builder was written
			        // there.
			        uiDispatcher.Invoke(() =>
			        {
				        result = transcriptionText.ToString().Trim();
			        });

			        // An empty transcript yields a fixed message rather than an empty string.
			        return string.IsNullOrEmpty(result) ? "No speech detected in the audio file." : result;
		        }
		        catch (Exception ex)
		        {
			        uiDispatcher.Invoke(() =>
			        {
				        LogEvent($"Transcription process error: {ex.Message}");
			        });
			        throw; // Rethrow to be caught by outer try-catch
		        }
		        finally
		        {
			        // Cleanup resources
			        speechRecognizer?.Dispose();
			        audioInput?.Dispose();
			        
			        // Clean up temp file if it was created
			        if (tempWavFile != null && File.Exists(tempWavFile))
			        {
				        try { File.Delete(tempWavFile); } catch { }
			        }
		        }
	        }
	        catch (Exception ex)
	        {
		        // Every failure, including a missing file, ends here. The method returns an error
		        // string instead of throwing.
		        string errorMessage;

		        // Special case for invalid header error
		        if (ex.Message.Contains("SPXERR_INVALID_HEADER"))
		        {
			        errorMessage = "Error: Invalid audio format. Please ensure the file is a properly formatted audio file.";
		        }
		        else
		        {
			        errorMessage = "Transcription Error: " + ex.Message;
		        }

		        uiDispatcher.Invoke(() =>
		        {
			        LogEvent(errorMessage);
		        });

		        return errorMessage;
	        }
        }

        /// <summary>
        /// Raised when the hypothesis text changes.
        /// </summary>
        public event TextChangedDelegate? IntermediateTextChanged;

        private void RecognizingEventHandler(SpeechRecognitionEventArgs e, RecoType rt)
		{
			IntermediateText = e.Result.Text;
			LogEvent("Intermediate result: " + e.Result.Text);
		}
        public string IntermediateText
        {
            get
            {
                return intermediateText;
            }
            set
            {
                // A null value is ignored: the previous text is kept and no notifications are
                // raised.
                if (value == null) return;

                if (value.Contains("Cortana"))
                    value = String.Empty;

                if (value == "play")
                    value = String.Empty;

                intermediateText = value;
                if (IntermediateTextChanged != null)
                {
                    IntermediateTextChanged(value); // Event for parent when this changes
                }
                
                // When intermediate text appears, always clear the final text to prevent accumulation
                if (!string.IsNullOrEmpty(intermediateText))
                {
                    // The two setters clear each other, but only when their own new value is
                    // non-empty. Clearing assigns an empty string, which does not trigger the
                    // other side, so the pair never recurses.
                    CurrentText = string.Empty;
                }
                OnPropertyChanged<string>();
                OnPropertyChanged("IntermediateText");
                OnPropertyChanged("IntermediateTextVisibility");
            }
        }

        public Visibility IntermediateTextVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(IntermediateText.Trim()))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public TextFragment CurrentTextFragment
        {
            get
            {
                // A new fragment is built on each read.
                return new TextFragment() { Text = CurrentText };
            }
            set
            {
                if (value == null) return;
                TextFragment tf;
                tf = (TextFragment)value;
                this.CurrentText = tf.Text;
                OnPropertyChanged("CurrentText");
                OnPropertyChanged("CurrentTextFragment");
            }
        }

        public System.Windows.Media.Brush BackgroundBrush
		{
			get
            {
				// A new brush is created on each read.
				if (IsListening)
					return new System.Windows.Media.RadialGradientBrush(System.Windows.Media.Colors.Navy, System.Windows.Media.Colors.Black);

				return			new System.Windows.Media.RadialGradientBrush(System.Windows.Media.Colors.Maroon, System.Windows.Media.Colors.Black);
			}
		}
		public string CurrentText
		{
			get { return currentText; }

			set
			{
				currentText = value;

				// Prevent accumulation: clear intermediate text when final text is set
				if (!string.IsNullOrEmpty(currentText))
				{
					// Final text replaces the hypothesis, so only one of the two is non-empty
					// after a set, unless both are being cleared.
					IntermediateText = string.Empty;
				}
				OnPropertyChanged<string>();
				OnPropertyChanged("CurrentText");
				OnPropertyChanged("CurrentTextFragment");
				OnPropertyChanged("IsListeningText");

			}

		}

		private void RecognizedEventHandler(SpeechRecognitionEventArgs e, RecoType rt)
		{
			string s = e.Result.Text;
			// Final results drop text containing the full phrase, while IntermediateText drops any
			// hypothesis containing its shorter word. A result of exactly "play" is dropped in
			// both.
			if (s.Contains("Hey, Cortana"))
				s = String.Empty;
			if (s == "play")
				s = String.Empty;

			// Update the text and notify listeners
			SetCurrentText(s);
			LogEvent(" --- Final result received. Reason: " + e.Result.Reason.ToString() + ". --- ");
			// This tests the raw result text, not the filtered one. A result reduced to empty by
			// the filters above still resets the empty counter.
			if (!string.IsNullOrEmpty(e.Result.Text))
			{
				LogEvent(s);

                emptyResponses = 0;
			}
			else
			{
				// Post-increment logs the count before it rises. The fifth consecutive empty
				// result takes the counter to 5 and stops listening; logged values run 0 to 4.
				LogEvent("-empty recognized- " + emptyResponses++);
				if (emptyResponses > 4)
				{
					// Stop clears ShouldListen first, so the session stop that follows does not
					// reconnect. Timeout is set afterwards so it replaces the Disconnecting mode
					// set inside Stop.
					Stop();
					Console.Beep(18346, 188);
					SetMode(Mode.Timeout);
				}
			}

			// Read the JSON result
            e.Result.Properties.GetProperty(PropertyId.SpeechServiceResponse_JsonResult);
        }

		private void CanceledEventHandler(SpeechRecognitionCanceledEventArgs e, RecoType rt, TaskCompletionSource<int> source)
		{
			// The source is completed before anything else, so RunRecognizer stops the recognizer
			// whichever branch below runs.
			source.TrySetResult(0);

			LogEvent("--- recognition canceled ---");
			LogEvent("CancellationReason: " + e.Reason.ToString() + ". ErrorDetails: " + e.ErrorDetails + ".");

			// Check for EndOfStream specifically (expected behavior)
			if (e.Reason == CancellationReason.EndOfStream)
			{
				LogEvent("Speech recognition ended normally (EndOfStream). This is expected behavior when no speech is detected.");
				normalEndOfStream = true; // Set flag for SessionStoppedEventHandler
				SetMode(Mode.NotListening);
				// We'll restart in SessionStoppedEventHandler after it properly stops the recognizer
				return;
			}

			// Check for specific error types
			bool isTransientError = false;

			// Only Error cancellations that carry details are classified. An Error with empty
			// details is retried like a network drop.
			if (e.Reason == CancellationReason.Error && !string.IsNullOrEmpty(e.ErrorDetails))
			{
				// Lower-casing makes the substring checks below case-insensitive.
				string errorDetails = e.ErrorDetails.ToLower();

				// Check for authentication errors - these are NOT transient
				if (errorDetails.Contains("401") ||
					errorDetails.Contains("authentication error") ||
					errorDetails.Contains("unauthorized"))
				{
					LogEvent("Authentication error detected. Please check your subscription key and region.");
					isTransientError = true;
				}
				// Check for forbidden errors - also NOT transient
				else if (errorDetails.Contains("forbidden") && errorDetails.Contains("403"))
				{
					LogEvent("Access forbidden. Please check your subscription key and region.");
					isTransientError = true;
				}
				// Check for quota exceeded - NOT transient (at least not quickly)
				else if (errorDetails.Contains("quota exceeded"))
				{
					LogEvent("Quota exceeded. Your Azure subscription has reached its usage limit. Please check your Azure portal or upgrade your subscription.");
					isTransientError = true;
				}
				else
				{
					LogEvent($"Transient error: {e.ErrorDetails}. Will retry connection.");
				}
			}

			// If it's a serious error (auth, forbidden, quota), stop trying
			if (isTransientError)
			{
				// Set to maximum failures to prevent further attempts in SessionStoppedEventHandler
				consecutiveFailures = 10; // Max allowed is 10, so this prevents ANY more attempts
				
				// Also stop listening entirely - no point in retrying auth/quota errors
				ShouldListen = false; // Disable "ShouldListen" to prevent ANY retry attempts (this overrides everything else)
				
				SetMode(Mode.Error);
				LogEvent("Stopping reconnection attempts due to authentication error.");
				return;
			}

			// For transient errors, don't auto-restart here - let SessionStoppedEventHandler handle it
			// This prevents duplicate restart attempts
			// ONLY for transient network errors, NOT for auth/quota errors
			if (e.Reason == CancellationReason.Error)
			{
				SetMode(Mode.Error);
				LogEvent("Error occurred but will attempt to reconnect.");
				// Don't restart here - SessionStoppedEventHandler will handle reconnection
			}
			else
			{
				LogEvent($"Recognition canceled: {e.Reason}. Not reconnecting.");
				SetMode(Mode.NotListening);
				ShouldListen = false;
			}
		}

        #region UI properties

        /// <summary>
        /// Actually listening
        /// </summary>
        public bool IsListening
        {
			get
			{
				return isListening;
			}
            set
            {
				isListening = value;
                OnPropertyChanged("IsListening");
				OnPropertyChanged("IsListeningText");
				OnPropertyChanged("IsListeningVisibility");
				OnPropertyChanged("IsListeningPathData");
				OnPropertyChanged("BackgroundBrush");

			}
        }

		public string IsListeningText
		{
			get
			{
				if (CurrentMode == Mode.Connecting)
				{
					return "Connecting";
				}
					
				// Connecting takes precedence over all other text. Timeout is appended to the
				// not-listening text.
				var s = $"{(IsListening ? "Listening via " + CurrentMicrophoneName : "Not Listening via Azure")}";
				if (CurrentMode == Mode.Timeout)
				{
					s += " Timeout";
				}
				
				// Add live word count for MITAREN PTT
				if (IsListening && !string.IsNullOrEmpty(currentText))
				{
					// Only spaces, CR and LF separate words, so tabs do not split them. For
					// example, "hello  world\n" counts 2 and reads "2 words"; a single word reads
					// "1 word".
					int wordCount = currentText.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
					s += $" • {wordCount} word{(wordCount == 1 ? "" : "s")}";
				}
				
				return s;
			}
		}

		public Visibility IsListeningVisibility
        {
			get
			{
				if (!IsListening)
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		public bool AskButtonIsEnabled
        {
			get
			{
				return CurrentText.Length > 0;
			}
        }

		public bool SpeakButtonIsEnabled
        {
			get
			{
				return CurrentText.Length > 0;
			}
		}
		
		public bool PasteButtonIsEnabled
        {
			get
			{
				// Always enabled for MITAREN PTT - user can paste any time
				return true;
			}
		}
		
		public bool StartButtonIsEnabled
        {
			get
			{
				return !ShouldListen;
			}
		}

		public bool StopButtonIsEnabled
		{
			get
			{
				return ShouldListen;
			}
		}

		// Audio bars data
		public string IsListeningPathData
		{
			get
			{
				if (!IsListening)
                    return @"M0,3.9998862 L0,11.999886 L3.999998,11.999886 L3.999998,3.9998862 L0,3.9998862 z M0,0 L3.999998,0 L3.999998,2.9998864 L0,2.9998864 z M5.0000007,0 L8.9999985,0 L8.9999985,8.9998865 L5.0000007,8.9998865 z M10.000001,0 L14,0 L14,5.9998858 L10.000001,5.9998858 z";

				return @"M4.9999998,6 L4.9999998,13 7.999999,13 7.999999,6 z M0,3.9999998 L0,14.999998 2.9999999,14.999998 2.9999999,3.9999998 z M9.9999999,3.9999998 L9.9999999,14.999998 12.999999,14.999998 12.999999,3.9999998 z M14.999999,0 L14.999999,18.999998 18,18.999998 18,0 z";
			}
		}
		#endregion UI properties

		public int Disconnects
        {
            get { return disconnects; }
            set { disconnects = value; OnPropertyChanged("Disconnects"); }
        }

		// Speech recognition Events
		private void SessionStartedEventHandler(SessionEventArgs e, RecoType rt)
		{
			// A started session counts as a successful connection, so failure count and reconnect
			// flag reset here, before the mode changes.
			IsListening = true;
			// Reset failure counter on successful connection
			consecutiveFailures = 0;
			isReconnecting = false;
			LogEvent(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Speech recognition: Session started event: {0}.", e.ToString()));
			SetMode(Mode.Listening);
		}

		public System.Windows.Visibility CurrentTextNotEmptyVisiblity
        {
            get
            {
                if (String.IsNullOrEmpty(CurrentText))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        private void SessionStoppedEventHandler(SessionEventArgs e, RecoType rt, TaskCompletionSource<int> source)
		{
			IsListening = false;
			LogEvent(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Speech recognition: Session stopped event: {0}.", e.ToString()));
			LogEvent($"SessionStoppedEventHandler: ShouldListen={ShouldListen}, isReconnecting={isReconnecting}, consecutiveFailures={consecutiveFailures}, normalEndOfStream={normalEndOfStream}");

			// Ensure the continuous recognition task gets released so we don't leak recognizers
			source.TrySetResult(0);

			// If we hit EndOfStream, restart continuous listening
			if (normalEndOfStream)
			{
				LogEvent("SessionStoppedEventHandler: EndOfStream detected, restarting continuous listening...");
				normalEndOfStream = false; // Reset flag
				
				if (ShouldListen)
				{
					LogEvent("SessionStoppedEventHandler: Restarting recognition for continuous listening");
					consecutiveFailures = 0; // Reset failures for normal end-of-stream
					
					// Small delay to ensure clean restart
					DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, uiDispatcher);
					timer.Interval = TimeSpan.FromMilliseconds(100);
					timer.Tick += (s1, e1) =>
					{
						timer.Stop();
						if (ShouldListen)
						{
							LogEvent("SessionStoppedEventHandler: Restarting recognition now");
							Start();
						}
					};
					timer.Start();
				}
				else
				{
					SetMode(Mode.NotListening);
				}
			}
			else if (ShouldListen && !isReconnecting && consecutiveFailures < 10)
			{
				// If still set to listen, try to reconnect (but not for normal EndOfStream)
				isReconnecting = true;
				consecutiveFailures++;
				SetMode(Mode.Connecting);
				LogEvent($"Disconnected... Attempting reconnection #{consecutiveFailures}");
				// Counts every scheduled reconnect. It is only incremented here.
				Disconnects++;

				// Back off longer after each failure
				int delayMs = Math.Min(2000 + (consecutiveFailures * 1000), 10000); // Max 10 seconds

				LogEvent($"Waiting {delayMs}ms before reconnection attempt #{consecutiveFailures}");

				// Use dispatcher timer for delay
				DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, uiDispatcher);
				timer.Interval = TimeSpan.FromMilliseconds(delayMs);
				timer.Tick += (s1, e1) =>
				{
					timer.Stop();
					// The flag is cleared before restarting so the next session stop can schedule
					// another attempt. consecutiveFailures is kept until SessionStarted resets it,
					// which lets the back-off grow across failed attempts.
					isReconnecting = false; // Reset flag
					if (ShouldListen)
					{
						LogEvent("Attempting to restart speech recognition");
						Start(); // Use Start() instead of StartListening() to ensure proper state
					}
					else
					{
						SetMode(Mode.NotListening);
						// Reset failure counter when manually stopped
						consecutiveFailures = 0;
					}
				};
				timer.Start();
			}
			else
			{
				// Safety check - if we somehow get here with too many failures, stop
				SetMode(Mode.NotListening);
				// This branch is reached when listening is no longer wanted, when a reconnect is
				// already pending, or after 10 failed attempts. Only the last case sets Error and
				// clears ShouldListen.
				if (consecutiveFailures >= 10)
				{
					LogEvent("Too many consecutive failures. Speech recognition disabled. Please check your credentials and connection.");
					SetMode(Mode.Error);
					ShouldListen = false;
				}
			}
		}

		private void SpeechDetectedEventHandler(RecognitionEventArgs e, RecoType rt, string eventType)
		{
			LogEvent(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Speech recognition: Speech {0} detected event: {1}.",
				eventType, e.ToString()));
		}

        /// <summary>
		/// Gets text from storage
		/// </summary>
		/// <param name="fileName">name of file to read the text from</param>
		/// <returns>the text that has been retrieved</returns>
		private string GetValueFromIsolatedStorage(string fileName)
        {
            string retval = null;

            // The store is scoped per user and per assembly.
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                try
                {
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Open, isoFile))
                    {
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            // Only the first line is read. A missing file yields null; other IO
                            // errors propagate to the caller.
                            retval = reader.ReadLine();
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    retval = null;
                }
            }
            return retval;
        }

		/// <summary>
		/// Saves text to storage
		/// </summary>
		/// <param name="fileName">name of file to save the text</param>
		/// <param name="key">text to save</param>
		private static void SaveKeyToIsolatedStorage(string fileName, string key)
        {
            // A null file name or key skips the write silently.
            if (fileName != null && key != null)
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                {
                    // FileMode.Create overwrites any earlier value.
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, isoFile))
                    {
                        using (StreamWriter writer = new StreamWriter(fileStream))
                        {
                            writer.WriteLine(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the save button.
        /// Saves key and ednpoint id to isolated storage
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Details about the event.</param>
        private void SaveKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveKeyToIsolatedStorage(subscriptionKeyFileName, this.SubscriptionKey);
                SaveKeyToIsolatedStorage(endpointIdFileName, this.CustomModelEndpointId);
                MessageBox.Show("Keys are saved to your disk.\nYou do not need to paste it next time.", "Keys");
            }
            catch (Exception exp)
            {
                MessageBox.Show("Fail to save Keys. Error message: " + exp.Message, "Keys", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

        }

		/// <summary>
		/// Check to see if Subscription Key and Custom Model Endpoint Ids are valid
		/// </summary>
		/// <returns>true if keys are vlaid</returns>
		private bool AreKeysValid()
		{
			// Check if subscription key is null, empty, or wrong length
			if (subscriptionKey == null || subscriptionKey.Length <= 0)
			{
				LogEvent("AreKeysValid: Subscription key is null or empty");
				return false;
			}
			
			// Azure subscription keys are typically 32 hex characters
			if (subscriptionKey.Length != 32)
			{
				LogEvent($"AreKeysValid: Subscription key has invalid length ({subscriptionKey.Length}), expected 32 characters");
				return false;
			}
			
			// Check endpoint only if custom model is enabled
			if (UseCustomModel || UseBaseAndCustomModels)
			{
				// The endpoint ID is only checked for being non-empty, and only when a custom
				// model is in use.
				if (endpointId == null || endpointId.Length <= 0)
				{
					LogEvent("AreKeysValid: Custom model enabled but endpoint ID is missing");
					return false;
				}
			}
			
			LogEvent("AreKeysValid: Keys validation passed");
			return true;
		}

		/// <summary>
		/// Clears the current text and logs the start of speech recognition.
		/// </summary>
		/// <param name="currentText">the text block control where recognition results are shown.</param>
		private void LogRecognitionStart(TextBlock currentText)
		{
			// textbox content
			SetCurrentText(string.Empty);

			string usedConfig = string.Empty;
			LogEvent("\n--- Start speech recognition using " + usedConfig + " in " + defaultLocale + " language ----\n\n");
		}

        /// <summary>
        /// Handler signature for text change notifications
        /// </summary>
        /// <param name="strText">speech text thus far</param>
        public delegate void TextChangedDelegate(string strText);

        // Allow parent to listen to speech recognition in progress
        public event TextChangedDelegate? CurrentTextChanged;

		// Common text setter
		private void SetCurrentText(string text)
		{
			// CurrentTextChanged is raised only through this method, after the property
			// notifications.
			this.CurrentText = text;
			// Allow parent to listen to speech recognition in progress
			if (CurrentTextChanged != null)
			{
				CurrentTextChanged(text);
			}
		}

		// Expose the mode to the outside world so it appears in connecting state at startup
		public delegate void ModeChangedDelegate(Mode mode);
		public event ModeChangedDelegate? ModeChanged;
		private void SetMode(Mode mode)
		{
			CurrentMode = mode;
			if (ModeChanged != null)
			{
				ModeChanged(mode);
			}
		}

		public enum Mode
		{
			NotListening = 0,
			Listening = 1,
			Error = 2,
			Connecting = 3,
			Disconnecting = 4,
			Timeout = 5,
			Editing = 6
		}

		/// <summary>
		/// Clears both the intermediate and the current text.
		/// </summary>
		public void Clear()
		{
			// Assignment runs right to left: CurrentText is cleared first, then IntermediateText.
			// Neither empty value triggers the cross-clearing.
			IntermediateText = CurrentText = string.Empty;
		}

		internal void Flush()
		{
			// If we havent found anything then assume it is caught (no settling time)
			if (string.IsNullOrEmpty(CurrentText) && !string.IsNullOrEmpty(IntermediateText))
			{
				// Promotes the hypothesis only when there is no final text. This bypasses
				// SetCurrentText, so CurrentTextChanged is not raised; only property notifications
				// are.
				CurrentText = IntermediateText;
				IntermediateText = string.Empty;
			}
		}

		private enum RecoType
		{
			Base = 1,
			Custom = 2
		}
	}
}
