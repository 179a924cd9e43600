/*
 * A WPF control that records from a capture device into an in-memory WAV, shows a live level meter
 * and waveform plot, counts elapsed time against a minute limit, and writes an MP3 file when
 * recording stops. StartRecording maps the selected WASAPI endpoint to a WaveIn device by name and
 * opens a 44.1 kHz capture. It then creates the WAV writer over a pooled memory stream, sets up
 * the plot and starts capture. Each captured buffer has gain applied in place, is appended to the
 * WAV, is copied into the plot array and is fed to a sample aggregator whose peak events drive the
 * meter. StopRecording raises the stopped flag, which the capture thread reads, waits, stops
 * capture, then converts and saves the file before disposing the writer. DeviceIndex indexes the
 * same AudioDevices array for both device mapping and endpoint volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NAudio.Wave;
using System.IO;
using NAudio.Lame;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Drawing;
using ScottPlot.Plottable;
using System.Reflection;
using System.Reflection.Emit;
using NAudio.CoreAudioApi;
using System.Windows.Media.Media3D;
using System.Media;
using NAudio.Dsp;
using System.Windows.Controls.Primitives;
using Color = System.Drawing.Color;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;

namespace RecorderLibrary
{
    /// <summary>
    /// Interaction logic for AudioRecorder.xaml
    /// </summary>
    public partial class AudioRecorder : UserControl
    {

        /// <summary>
        /// In minutes; TickTimer_Tick multiplies it by 60, so the default of 3 gives a 180 s limit
        /// with the countdown starting after 170 s.
        /// </summary>
        public int TimeLimit = 3;

        /// <summary>
        /// Raised by ConvertFile with true, including when there was no stream to convert.
        /// </summary>
        public delegate void ExportFinishedEventHandler(bool bSuccess);
        public event ExportFinishedEventHandler ExportFinished;

        /// <summary>
        /// Carries text messages, such as exceptions caught on the capture thread or a missing WAV
        /// stream.
        /// </summary>
        public delegate void RecorderEventDelegate(string strEvent, object param = null);

        public event RecorderEventDelegate OnRecorderEvent;
        /// <summary>
        /// Receives the countdown text in the last ten seconds and "Time limit reached" once the
        /// limit is passed.
        /// </summary>
        public delegate void StatusChangedEventHandler(string strNewStatus);
        public event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Created fresh in each StartRecording and set to null in StopRecording; DataAvailable
        /// reaches it through ?. for that reason.
        /// </summary>
        SampleAggregator sampleAggregator;
        /// <summary>
        /// The capture source for the current recording; AudioDevice returns it, and its WaveFormat
        /// sizes the plot and selects the sample decoding in DataAvailable.
        /// </summary>
        WaveInEvent
            sourceStream;
        DirectSoundOut waveOut; 
        
        /// <summary>
        /// Writes RIFF WAV data into wavStream; it is null before the first recording and after
        /// StopRecording, which DataAvailable checks before writing.
        /// </summary>
        WaveFileWriter waveWriter;

        BufferedWaveProvider waveProvider;
        NAudio.CoreAudioApi.WasapiCapture capture;

        /// <summary>
        /// Obtained from the shared stream manager per recording; ConvertFile hands it to the MP3
        /// conversion.
        /// </summary>
        MemoryStream wavStream;
        private string strExportMp3FileName;
        /// <summary>
        /// The clock is computed from this wall-clock start, not by counting ticks, so a resumed
        /// recording keeps counting from the original start, including paused time.
        /// </summary>
        private DateTime StartTime;
        private DateTime EndTime;
        private DispatcherTimer TickTimer;
        /// <summary>
        /// Recomputed on each tick and set back to 0 by ResetTimer.
        /// </summary>
        public int Seconds = 0;
        float lastPeak = 0;

        /// <summary>
        /// Both flags are read on the capture callback thread in DataAvailable and written from the
        /// calling thread.
        /// </summary>
        bool stopped = false;
        bool paused = false;

        /// <summary>
        /// The SignalPlot keeps this array, so values written in DataAvailable show on the next
        /// plot refresh without re-adding the signal.
        /// </summary>
        double[] AudioValues;
        /// <summary>
        /// Enumerated once when the control is created and limited to active capture endpoints; its
        /// order defines what DeviceIndex and GetInputDevices refer to.
        /// </summary>
        public readonly NAudio.CoreAudioApi.MMDevice[] AudioDevices = new NAudio.CoreAudioApi.MMDeviceEnumerator()
                .EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture,
                NAudio.CoreAudioApi.DeviceState.Active).ToArray();
        private int _DeviceIndex;
        /// <summary>
        /// Keeps a moving average over the last 5 values passed to it.
        /// </summary>
        public AverageCalculator averageCalculator = new AverageCalculator(5);

        /// <summary>
        /// Configures the gain slider for 0 to 2 in steps of 0.1, with 1.0 leaving samples
        /// unchanged, and styles an empty dark plot before any recording exists.
        /// </summary>
        public AudioRecorder()
        {
            InitializeComponent();
            GainLevel.Maximum = 2.0;
            GainLevel.Minimum = 0.0;
            GainLevel.TickFrequency = 0.1;
            GainLevel.SmallChange = 0.1;
            GainLevel.LargeChange = 0.5;
            GainLevel.Foreground = Brushes.Lime;
            plot.Plot.Style(ScottPlot.Style.Black);
            plot.Plot.Style(ScottPlot.Style.Black);

            // add grid lines
            plot.Plot.XAxis.MajorGrid(color: Color.FromArgb(100, Color.Black));
                
                plot.Plot.YAxis.MajorGrid(lineWidth: 2, lineStyle: ScottPlot.LineStyle.Dash, color: Color.Black);
            double[] xs = {0 };
            string[] labels = { "" };
            // A single tick at 0 with an empty label replaces the automatic ticks, so neither axis
            // shows numbers.
            plot.Plot.XAxis.ManualTickPositions(xs, labels);
            double[] Yxs = { 0 };
            string[] Ylabels = { "" };
            plot.Plot.YAxis.ManualTickPositions(Yxs, Ylabels);
            plot.Refresh();
            // Stops the once-per-second clock when the control leaves the visual tree.
            this.Unloaded += AudioRecorder_Unloaded;
        }

        private void AudioRecorder_Unloaded(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }
        /// <summary>
        /// Gives event-driven shared capture with a 10 ms buffer for input endpoints, and loopback
        /// capture for render endpoints.
        /// </summary>
        private NAudio.CoreAudioApi.WasapiCapture
          GetSelectedDevice()
        {
            var selectedDevice = AudioDevices[this.DeviceIndex];
            if (selectedDevice.DataFlow != NAudio.CoreAudioApi.DataFlow.Render)
            {
                return new NAudio.CoreAudioApi.WasapiCapture(selectedDevice, true, 10);
            }
            return new NAudio.Wave.WasapiLoopbackCapture(selectedDevice);
        }

        /// <summary>
        /// Must run after sourceStream has its WaveFormat, since the plot is sized from it. At
        /// 44100 Hz the array holds 441 points (10 ms). The integer division passes 44 points per X
        /// unit, so the X axis reads roughly in milliseconds.
        /// </summary>
        private void InitPlotter()
        {
            var format = AudioDevice.WaveFormat;

            AudioValues = new double[(format.SampleRate) * 10 / 1000];

            for (int i = 0; i < AudioValues.Length; i++)
            {
                if (AudioValues[i] == double.NaN)
                {
                    AudioValues[i] = 0;
                }
            }

            SignalPlot p = plot.Plot.AddSignal(AudioValues, format.SampleRate / 1000, color: Color.Lime);
            plot.Plot.YLabel("");
            plot.Plot.XLabel("");
            plot.Plot.Title("", bold: true);
            // A fixed range stops the trace from auto-scaling; the limits are in the raw integer
            // sample units written into AudioValues.
            plot.Plot.SetAxisLimitsY(-18340, 18340);
            plot.Plot.Style(ScottPlot.Style.Black);

            // add grid lines
            plot.Plot.XAxis.MajorGrid(color: Color.FromArgb(100, Color.Black));
                plot.Plot.YAxis.MajorGrid(lineWidth: 2, lineStyle: ScottPlot.LineStyle.Dash, color: Color.Black);

            double[] xs = { 0 };
            string[] labels = { "" };
            plot.Plot.XAxis.ManualTickPositions(xs, labels);
            double[] Yxs = { 0 };
            string[] Ylabels = { "" };
            plot.Plot.YAxis.ManualTickPositions(Yxs, Ylabels);
            plot.Refresh();

            // Redraws the plot every 18 ms from whatever DataAvailable last wrote, independently
            // of capture timing.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();

            dispatcherTimer.Tick += (sender, e) =>
            {
                plot.RefreshRequest();
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 18); // every 18 ms, update the waveform plot
            dispatcherTimer.Start();


        }
        public string UserMessage { get; set; }

        /// <summary>
        /// Set true in StartRecording and false at the end of StopRecording.
        /// </summary>
        public bool IsRecording
        {
            get; private set;
        } = false;
        public bool IsPlaying
        {
            get; private set;
        } = false;

        #region Methods

        /// <summary>
        /// ResetTimer stops any previous timer and zeroes Seconds before a new one-second timer
        /// replaces it.
        /// </summary>
        public void StartTimer()
        {
            ResetTimer();
            TickTimer = new DispatcherTimer();
            TickTimer.Tick += TickTimer_Tick;
            TickTimer.Interval = new TimeSpan(0, 0, 1);
            TickTimer.Start();
        }
        /// <summary>
        /// Safe to call before any timer exists; it only stops and never clears the reference.
        /// </summary>
        public void StopTimer()
        {
            if (TickTimer != null)
            {
                TickTimer.Stop();
            }
        }
        public void ResetTimer()
        {
            StopTimer();
            Seconds = 0;
        }

        /// <summary>
        /// Worked example with TimeLimit 3: at Seconds 172 the limit is 180, TimeLeft is 8 and the
        /// beep frequency is 134 + 8 × 340 = 2854 Hz for 188 ms. The beep only sounds on even
        /// seconds, and its pitch falls to 474 Hz at one second left. StatusChanged receives the
        /// countdown, but for Seconds up to 180 the clock formatting below then overwrites
        /// txtTimer.
        /// </summary>
        private void TickTimer_Tick(object sender, EventArgs e)
        {
            Seconds = (int)(DateTime.Now - StartTime).TotalSeconds;
            if (Seconds > (TimeLimit * 60) - 10)

            {
                int TimeLeft = (TimeLimit * 60) - Seconds;
                if (TimeLeft < 0)
                {
                    TimeLeft = 0;
                }

                txtTimer.Text = $"{TimeLimit} minute time limit in " + TimeLeft + " seconds";
                StatusChanged?.Invoke(txtTimer.Text);

                if (TimeLeft > 0)
                {
                    int period = 134 + TimeLeft * 340;
                    if (Seconds % 2 == 0)
                        System.Console.Beep(period, 188);
                }
                else
                {
                    txtTimer.Text = $"{TimeLimit} minute time limit reached...";
                }

            }
            // Past the limit only the text changes and the clock display is skipped; this handler
            // does not stop capture.
            if (Seconds > (TimeLimit * 60))
            {
                txtTimer.Text = $"{TimeLimit} minute time limit reached";
                StatusChanged?.Invoke("Time limit reached");
                return;
            }
            TimeSpan span = new TimeSpan(0, 0, Seconds);
            // Hours are shown only past one hour; shorter recordings show mm:ss, e.g. 125 s as
            // 02:05.
            if (span.TotalHours > 1)
            {
                txtTimer.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
            }
            else
            {
                txtTimer.Text = string.Format("{0:D2}:{1:D2}",
                   span.Minutes, span.Seconds);

            }
        }

        /// <summary>
        /// Returns the first WaveIn device whose product name equals the endpoint's friendly name,
        /// ignoring case. Failing that, it returns the first whose name is a prefix of, or
        /// contained in, the other either way, and otherwise -1, which WaveIn treats as the default
        /// device. A device with an empty product name counts as a partial match, since every
        /// string starts with and contains the empty string. A device whose capabilities query
        /// throws is logged and skipped.
        /// </summary>
        private int MapToWaveInDevice(int wasapiIndex)
        {
            if (wasapiIndex < 0 || wasapiIndex >= AudioDevices.Length)
            {
                LogDebug($"MapToWaveInDevice: invalid wasapiIndex {wasapiIndex}, using WaveIn default (-1)");
                return -1;
            }

            var wasapiName = AudioDevices[wasapiIndex].DeviceFriendlyName ?? "";
            LogDebug($"MapToWaveInDevice: mapping WASAPI[{wasapiIndex}] '{wasapiName}' to WaveIn device");
            LogDebug($"MapToWaveInDevice: WaveIn.DeviceCount={WaveIn.DeviceCount}");

            int partialMatch = -1;
            for (int waveInIndex = 0; waveInIndex < WaveIn.DeviceCount; waveInIndex++)
            {
                try
                {
                    var caps = WaveIn.GetCapabilities(waveInIndex);
                    var waveInName = caps.ProductName ?? "";

                    LogDebug($"MapToWaveInDevice: WaveIn[{waveInIndex}] = '{waveInName}'");

                    if (string.Equals(wasapiName, waveInName, StringComparison.OrdinalIgnoreCase))
                    {
                        LogDebug($"MapToWaveInDevice: EXACT match -> WaveIn[{waveInIndex}]");
                        return waveInIndex;
                    }

                    if (partialMatch < 0)
                    {
                        if (wasapiName.StartsWith(waveInName, StringComparison.OrdinalIgnoreCase) ||
                            waveInName.StartsWith(wasapiName, StringComparison.OrdinalIgnoreCase) ||
                            wasapiName.IndexOf(waveInName, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            waveInName.IndexOf(wasapiName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            partialMatch = waveInIndex;
                            LogDebug($"MapToWaveInDevice: PARTIAL match -> WaveIn[{waveInIndex}]");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug($"MapToWaveInDevice: error at WaveIn[{waveInIndex}]: {ex.Message}");
                }
            }

            if (partialMatch >= 0)
            {
                LogDebug($"MapToWaveInDevice: using partial match WaveIn[{partialMatch}]");
                return partialMatch;
            }

            LogDebug($"MapToWaveInDevice: no match found for '{wasapiName}', using system default (-1)");
            return -1; // system default
        }

        /// <summary>
        /// The order matters: the writer must exist before capture starts, or early buffers are
        /// dropped. InitPlotter must follow the WaveFormat assignment, and endpoint volume is
        /// applied once capture runs. The method always returns "Recording".
        /// </summary>
        public string StartRecording(string strExportFileName)
        {
            EllaFen.MitarenLogger.LogEvent($"[AudioRecorder] StartRecording: file={strExportFileName}, deviceIndex={DeviceIndex}");
            txtPressRecordToBegin.Visibility = System.Windows.Visibility.Collapsed;

            StartTime = DateTime.Now;
            stopped = false;
            IsRecording = true;
            StartTimer();
            sampleAggregator = new SampleAggregator();
            sourceStream = new WaveInEvent();
            int waveInDevice = MapToWaveInDevice(DeviceIndex);
            sourceStream.DeviceNumber = waveInDevice;
            LogDebug($"StartRecording: WASAPI DeviceIndex={DeviceIndex} -> WaveIn DeviceNumber={waveInDevice}");
            // With no mapped device, the channel count is read from device 0 while capture uses
            // the default device.
            int channelQueryDevice = waveInDevice >= 0 ? waveInDevice : 0;
            // This constructor gives 16-bit PCM, so DataAvailable always takes its 16-bit decoding
            // branch.
            sourceStream.WaveFormat = new WaveFormat(44100, NAudio.Wave.WaveIn.GetCapabilities(channelQueryDevice).Channels);
            // One tenth of the sample rate, 4410 at 44.1 kHz.
            sampleAggregator.NotificationCount = sourceStream.WaveFormat.SampleRate / 10;

            sourceStream.DataAvailable += sourceStream_DataAvailable;
            sourceStream.RecordingStopped += SourceStream_RecordingStopped;
            sampleAggregator.MaximumCalculated += SampleAggregator_MaximumCalculated;

            strExportMp3FileName = strExportFileName;
            wavStream = MemoryManager.StreamManager.GetStream("AudioRecorder");
            waveWriter = new WaveFileWriter(wavStream, sourceStream.WaveFormat);

            InitPlotter();


            sourceStream.StartRecording();
            VolumeControl();
            return "Recording";
        }

        /// <summary>
        /// The peak is the larger magnitude of the two extremes; for example, max 0.4 and min -0.7
        /// give 0.7. Invoke blocks the calling thread until the meter is updated on the UI thread.
        /// </summary>
        private void SampleAggregator_MaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            lastPeak = Math.Max(e.MaxSample, Math.Abs(e.MinSample));


            this.Dispatcher.Invoke(() =>
            {
                CurrentLevel.Value = lastPeak;
            });

            Console.WriteLine("lastPeak:" + (lastPeak).ToString());
        }

        private void SourceStream_RecordingStopped(object sender, StoppedEventArgs e)
        {

        }

        /// <summary>
        /// An indeterminate check box counts as off.
        /// </summary>
        public bool AutoLevel => chkAutoLevel.IsChecked ?? false;

        /// <summary>
        /// Reports 1.0 under auto level, otherwise the slider value; DataAvailable reads the slider
        /// directly.
        /// </summary>
        public double LastGainLevel => AutoLevel ? 1.0 : GainLevel.Value;

        public bool IsPaused => paused;

        /// <summary>
        /// Capture keeps running while paused. DataAvailable only updates the meter, so paused
        /// audio never reaches the WAV. The call does nothing once stopped or when already paused.
        /// </summary>
        public void PauseRecording()
        {
            if (!paused && !stopped)
            {
                EllaFen.MitarenLogger.LogEvent($"[AudioRecorder] PauseRecording at {Seconds}s");
                paused = true;
                StopTimer();
                CurrentState = VisiblityStates.IDLE_DIRTY;
            }
        }

        /// <summary>
        /// StartTimer zeroes Seconds, but the next tick recomputes it from StartTime.
        /// </summary>
        public void ResumeRecording()
        {
            if (paused && !stopped)
            {
                EllaFen.MitarenLogger.LogEvent($"[AudioRecorder] ResumeRecording at {Seconds}s");
                paused = false;
                StartTimer();
                CurrentState = VisiblityStates.RECORDING;
            }
        }

        /// <summary>
        /// Runs on the capture callback thread for each buffer, so UI access goes through
        /// Dispatcher.Invoke. Any exception is caught here and reported rather than thrown back
        /// into the capture loop.
        /// </summary>
        private void sourceStream_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (stopped)
                {
                    return;
                }

                // If paused, just update the level meter but don't record
                if (paused)
                {
                    // Reads the buffer as 16-bit little-endian values scaled to -1..1. A
                    // full-scale -32768 reads as exactly 1.0 on the meter.
                    float pausedMaxSample = 0f;
                    for (int index = 0; index < e.BytesRecorded; index += 2)
                    {
                        float sample = BitConverter.ToInt16(e.Buffer, index) / 32768f;
                        pausedMaxSample = Math.Max(pausedMaxSample, Math.Abs(sample));
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        CurrentLevel.Value = pausedMaxSample;
                    });
                    return;
                }

                if (waveWriter == null)
                {
                    LogDebug("AudioRecorder.DataAvailable: waveWriter is null — audio data dropped");
                    return;
                }

                // The peak before gain, in the range 0 to 1.
                float maxSample = 0f;
                for (int index = 0; index < e.BytesRecorded; index += 2)
                {
                    float sample = BitConverter.ToInt16(e.Buffer, index) / 32768f;
                    maxSample = Math.Max(maxSample, Math.Abs(sample));
                }

                // The gain is read on the UI thread through a synchronous Invoke, so the scaling
                // loop below uses the slider value current for this buffer. The inner Invoke
                // already runs on the UI thread and executes directly.
                float gain = 0.0F;
                this.Dispatcher.Invoke(() =>
                {
                    GainLevel.IsEnabled = true;
                    gain = (float)GainLevel.Value;
                    float adjSample = maxSample * gain;
                    this.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Media.LinearGradientBrush newbrush = ProgressBarBrushes.ProgressBarForegroundNormal;

                        // The meter colour follows the gained peak. For example, a peak of 0.5 at
                        // gain 1.5 gives 0.75, above 0.66, so the warning brush is used; above
                        // 0.88 gives peak, and above 0.96 gives over-peak.
                        if (adjSample > 0.96)
                        {
                            newbrush = ProgressBarBrushes.ProgressBarForegroundOverPeak;

                        }
                        else if (adjSample > 0.88)
                        {
                            newbrush = ProgressBarBrushes.ProgressBarForegroundPeak;
                        }
                        else if (adjSample > 0.66)
                        {
                            newbrush = ProgressBarBrushes.ProgressBarForegroundWarning;
                        }
                        else
                        {
                            newbrush = ProgressBarBrushes.ProgressBarForegroundNormal;
                        }

                        // The escaped percent sign is a literal character, so the format does not
                        // multiply by 100 again; 0.423 shows as "42%". The level shown is before
                        // gain.
                        txtLevel.Text = $"microphone level: {(maxSample * 100).ToString("0\\%")} gain: {gain}";

                        CurrentLevel.Foreground = newbrush;

                    });
                });

                for (int index = 0; index < e.BytesRecorded; index += 2)
                {
                    // Gain is applied in place, so the WAV, the waveform and the aggregator all
                    // see the gained samples. For example, a sample of 10000 at gain 1.5 becomes
                    // 15000, and 30000 at gain 1.5 is held at 32767.
                    Array.Copy(BitConverter.GetBytes((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, BitConverter.ToInt16(e.Buffer, index) * gain))), 0, e.Buffer, index, 2);
                }


                if (waveWriter == null)
                {
                    System.Console.Beep();
                }
                else
                {
                    // Writing and flushing each buffer keeps the memory stream current, so
                    // conversion can read it while the writer is still open.
                    waveWriter.Write(e.Buffer, 0, e.BytesRecorded);
                    waveWriter.Flush();

                    wavStream.Flush();

                    // startPos is the byte size of one frame, 4 for 16-bit stereo. The frame count
                    // comes from the full buffer length and is capped at the plot size. Only the
                    // first channel of each frame is plotted; for example, 17640 bytes give 4410
                    // frames, capped to 441.
                    int intSampleSize = (AudioDevice.WaveFormat.BitsPerSample / 8);
                    int startPos = intSampleSize * AudioDevice.WaveFormat.Channels;
                    int bufferPos = e.Buffer.Length / startPos;
                    if (bufferPos >= AudioValues.Length)
                        bufferPos = AudioValues.Length;

                    // buffer to audio values
                    if (intSampleSize == 2 && AudioDevice.WaveFormat.Encoding == WaveFormatEncoding.Pcm)
                    {
                        for (var index = 0; index < bufferPos; index++)
                        {
                            AudioValues[index] = BitConverter.ToInt16(e.Buffer, index * startPos);
                        }
                    }
                    else if (intSampleSize == 4 && AudioDevice.WaveFormat.Encoding == WaveFormatEncoding.Pcm)
                    {
                        for (var index = 0; index < bufferPos; index++)
                        {
                            AudioValues[index] = BitConverter.ToInt32(e.Buffer, index * startPos);
                        }
                    }
                    else if (intSampleSize == 4 && AudioDevice.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat)
                    {
                        for (var index = 0; index < bufferPos; index++)
                        {
                            AudioValues[index] = BitConverter.ToSingle(e.Buffer, index * startPos);
                        }
                    }
                    else
                    {
                        // Caught below, so an unexpected format is reported to the user rather
                        // than ending capture.
                        throw new NotSupportedException(AudioDevice.WaveFormat.ToString());
                    }

                    // Decodes the same little-endian values as BitConverter and feeds every
                    // interleaved value, across all channels, to the aggregator. The ?. covers
                    // StopRecording clearing the aggregator while a buffer is in flight.
                    var buffer = e.Buffer;
                    for (int index = 0; index < e.BytesRecorded; index += 2)
                    {
                        short sample = (short)((buffer[index + 1] << 8) | buffer[index + 0]);
                        float sample32 = sample / 32768f;
                        sampleAggregator?.Add(sample32);
                    }
                }

            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    txtError.Text = ex.Message;

                });
                OnRecorderEvent?.Invoke("sourceStream_DataAvailable:" + ex.Message);
            }

        }

        public static byte[] ConvertWavToMp3(byte[] wavFile)
        {
            // The whole WAV is held in memory and encoded at 128 kbit/s. The input must be a
            // complete RIFF WAV.
            // The bytes are taken after the writer is disposed, which writes the final frames.
            using (var retMs = new MemoryStream())
            {
                using (var ms = new MemoryStream(wavFile))
                using (var rdr = new WaveFileReader(ms))
                using (var wtr = new LameMP3FileWriter(retMs, rdr.WaveFormat, 128))
                {
                    rdr.CopyTo(wtr);
                }
                return retMs.ToArray();
            }
        }

        /// <summary>
        /// stopped is set first, so callbacks arriving during the two half-second sleeps return
        /// before any Dispatcher.Invoke and cannot block on a UI thread that is sleeping. The
        /// handler is detached before capture stops. ConvertFile runs before the source and writer
        /// are disposed, so the conversion relies on the per-buffer flushes. The pause flag is
        /// cleared for the next recording.
        /// </summary>
        public void StopRecording()
        {
            EllaFen.MitarenLogger.LogEvent($"[AudioRecorder] StopRecording: duration={Seconds}s, exportFile={strExportMp3FileName}");
            stopped = true;
            StopTimer();
            // added this delay to fix when recording is quickly stopped  audio is lost
            System.Threading.Thread.Sleep(500);

            EndTime = DateTime.Now; // current date and time



            if (waveOut != null)
            {
                waveOut.Stop();
                waveOut.Dispose();
                waveOut = null;

            }
            if (sourceStream != null)
            {
                sourceStream.DataAvailable -= sourceStream_DataAvailable;
                sourceStream.StopRecording();
                sampleAggregator = null;

                // added this delay to fix when recording is quickly stopped  audio is lost
                System.Threading.Thread.Sleep(500);

                ConvertFile();

                sourceStream.Dispose();
                sourceStream = null;
            }


            if (waveWriter != null)
            {
                waveWriter.Dispose();
                waveWriter = null;

            }
            IsRecording = false;
            paused = false;
            RecordingStopped?.Invoke();

        }

        /// <summary>
        /// File.Create replaces any existing file of that name. ExportFinished reports true whether
        /// or not a stream was available.
        /// </summary>
        private void ConvertFile()
        {
            if (wavStream != null)
            {
                byte[] newFile = VideoAudioRecorder.ConvertWavToMp3(wavStream);


                BinaryWriter bw = new BinaryWriter(File.Create(strExportMp3FileName));
                bw.Write(newFile);
                bw.Dispose();


            }
            else
            {
                OnRecorderEvent?.Invoke("wavStream is null");
            }
            ExportFinished?.Invoke(true);

        }

        /// <summary>
        /// Null outside a recording, so format reads in InitPlotter and DataAvailable need an
        /// active capture.
        /// </summary>
        private WaveInEvent AudioDevice
        {
            get
            {
                return sourceStream;
            }
        }

        #endregion

        #region Device enumaration


        /// <summary>
        /// Returns a new list on each call, in the order DeviceIndex uses.
        /// </summary>
        public List<MMDevice> GetInputDevices()
        {
            return AudioDevices.ToList<MMDevice>();
        }

        #endregion


        /// <summary>
        /// Exporting is done as part of StopRecording.
        /// </summary>
        public void StartExport()
        {
            StopRecording();
        }

        /// <summary>
        /// An index past the end is reset to 0 and stored; for example, index 5 with 3 devices
        /// becomes 0. Values below zero are returned unchanged.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                if (_DeviceIndex > AudioDevices.Count() - 1)
                {
                    _DeviceIndex = 0;
                }
                return _DeviceIndex;

            }
            set { _DeviceIndex = value; }
        }
        /// <summary>
        /// The second group of names are aliases sharing the first five values, so PausedState
        /// equals IDLE_DIRTY.
        /// </summary>
        public enum VisiblityStates
        {
            NEW_MESSAGE,
            IDLE_CLEAN,
            IDLE_DIRTY,
            PLAYBACK,
            RECORDING,
            InitialState = NEW_MESSAGE,
            StandardState = IDLE_CLEAN,
            PausedState = IDLE_DIRTY,
            PlayingState = PLAYBACK,
            RecordingState = RECORDING
        }

        public delegate void GraphicsVisiblityStateChangedEventHandler(VisiblityStates state);
        public event GraphicsVisiblityStateChangedEventHandler GraphicsVisiblityStateChanged;
        private VisiblityStates _CurrentState;
        /// <summary>
        /// The setter raises the event on every assignment, even when the value is unchanged.
        /// </summary>
        public VisiblityStates CurrentState
        {
            get { return _CurrentState; }
            set
            {
                _CurrentState = value;
                GraphicsVisiblityStateChanged?.Invoke(value);
            }
        }
        /// <summary>
        /// Keeps only the last maxValues inputs. With 5, after feeding 1 to 6 the queue holds 2 to
        /// 6 and returns 4. With maxValues of 0 the queue empties and Average throws on the empty
        /// sequence.
        /// </summary>
        public class AverageCalculator
        {
            private readonly int maxValues;
            private readonly Queue<double> valueQueue = new Queue<double>();

            public AverageCalculator(int maxValues)
            {
                this.maxValues = maxValues;
            }

            public double GetAverageOfLast(double newValue)
            {
                valueQueue.Enqueue(newValue);
                if (valueQueue.Count > maxValues)
                {
                    valueQueue.Dequeue();
                }
                return valueQueue.Average();
            }
        }

        /// <summary>
        /// A percentage, 0 to 100, kept between recordings and applied to the endpoint by
        /// VolumeControl.
        /// </summary>
        private double desiredVolume = 100;

        /// <summary>
        /// Appends to a file beside the executing assembly and swallows every exception, so logging
        /// never interrupts capture or device setup.
        /// </summary>
        private void LogDebug(string message)
        {
            try
            {
                var logPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "AudioRecorderDebug.log");
                File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {message}\r\n");
            }
            catch { }
        }

        /// <summary>
        /// The value is stored even with no endpoint yet, and VolumeControl applies it later. The
        /// percentage is scaled to the endpoint's 0 to 1 scalar, so 75 becomes 0.75, and any
        /// exception from the endpoint is logged.
        /// </summary>
        public double MicrophoneLevel
        {
            get
            {
                return desiredVolume;
            }
            set
            {
                desiredVolume = value;
                if (_endpointVolume != null)
                {
                    try
                    {
                        // WASAPI endpoint volume: immediate, no clipping
                        _endpointVolume.MasterVolumeLevelScalar = (float)(value / 100.0);
                        LogDebug($"MicrophoneLevel set to {value}% via WASAPI");
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"MicrophoneLevel ERROR setting to {value}%: {ex.GetType().Name}: {ex.Message}");
                    }
                }
            }
        }

        // Keep reference to endpoint volume for direct manipulation
        private NAudio.CoreAudioApi.AudioEndpointVolume _endpointVolume = null;

        /// <summary>
        /// Targets the WASAPI endpoint at DeviceIndex, not the mapped WaveIn device, so it acts on
        /// the selected endpoint even when capture fell back to the default. The current volume is
        /// read only for the log, then desiredVolume is applied through MicrophoneLevel. A failure
        /// clears the reference so later sets skip the endpoint.
        /// </summary>
        private void VolumeControl()
        {
            LogDebug($"VolumeControl: Attempting WASAPI volume control, DeviceIndex={DeviceIndex}");

            try
            {
                // Use WASAPI endpoint volume directly — immediate, no driver clipping
                var audioDevice = AudioDevices[DeviceIndex];
                if (audioDevice != null)
                {
                    _endpointVolume = audioDevice.AudioEndpointVolume;
                    float currentVol = _endpointVolume.MasterVolumeLevelScalar * 100f;
                    LogDebug($"VolumeControl: WASAPI endpoint '{audioDevice.DeviceFriendlyName}', current volume={currentVol:F0}%, setting to {desiredVolume}%");
                    MicrophoneLevel = desiredVolume;
                }
                else
                {
                    LogDebug($"VolumeControl: No device at index {DeviceIndex}");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"VolumeControl ERROR: {ex.GetType().Name}: {ex.Message}");
                _endpointVolume = null;
            }
        }


    }
    /// <summary>
    /// Each getter builds a new horizontal gradient on every access. The stops at 0.66 and 0.88
    /// match the level thresholds used in DataAvailable, so colour bands line up with meter
    /// position.
    /// </summary>
    public static class ProgressBarBrushes
    {
        public static System.Windows.Media.LinearGradientBrush ProgressBarForegroundNormal { get { return new System.Windows.Media.LinearGradientBrush
{
    StartPoint = new Point(0, 0),
    EndPoint = new Point(1, 0),
    GradientStops =
    {
        new System.Windows.Media.GradientStop(Colors.Yellow, 1.0),
        new System.Windows.Media.GradientStop(Colors.Yellow, 0.88),
        new System.Windows.Media.GradientStop(Colors.Lime, 0.66),
                new System.Windows.Media.GradientStop(Colors.Lime, 0.0),
            }
}; } }
        public static System.Windows.Media.LinearGradientBrush ProgressBarForegroundOverPeak { get { return new System.Windows.Media.LinearGradientBrush
{
    StartPoint = new Point(0, 0),
    EndPoint = new Point(1, 0),
    GradientStops =
    {
        new System.Windows.Media.GradientStop(Colors.Maroon, 1.0),
        new System.Windows.Media.GradientStop(Colors.Maroon, 0.88),
        new System.Windows.Media.GradientStop(Colors.Red, 0.66),
                new System.Windows.Media.GradientStop(Colors.Red, 0.0),
            }
}; } }
        public static System.Windows.Media.LinearGradientBrush ProgressBarForegroundPeak { get { return new System.Windows.Media.LinearGradientBrush
{
    StartPoint = new Point(0, 0),
    EndPoint = new Point(1, 0),
    GradientStops =
    {
        new System.Windows.Media.GradientStop(Colors.Red, 1.0),
        new System.Windows.Media.GradientStop(Colors.Orange, 0.88),
        new System.Windows.Media.GradientStop(Colors.Orange, 0.66),
                new System.Windows.Media.GradientStop(Colors.Lime, 0.0),
            }
}; } }
        public static System.Windows.Media.LinearGradientBrush ProgressBarForegroundWarning { get { return new System.Windows.Media.LinearGradientBrush
{
    StartPoint = new Point(0, 0),
    EndPoint = new Point(1, 0),
    GradientStops =
    {
        new System.Windows.Media.GradientStop(Colors.Orange, 1.0),
        new System.Windows.Media.GradientStop(Colors.Yellow, 0.88),
        new System.Windows.Media.GradientStop(Colors.Yellow, 0.66),
                new System.Windows.Media.GradientStop(Colors.Lime, 0.0),
            }
}; } }
    }
}
