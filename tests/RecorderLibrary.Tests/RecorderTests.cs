/*
 * Tests the recorder library's audio and video paths without devices, using reflection. Bare makes
 * an object without running its constructor, Set fills private fields by name, and Call invokes
 * private methods. The audio tests feed PCM buffers straight into the DataAvailable handler, then
 * check the peak events and the MP3 export, read back with ffprobe. The video tests start the
 * ffmpeg pipe and write frames through the sink method. Each test instance gets a fresh temp
 * folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using NAudio.Wave;
using OpenCvSharp;
using Xunit;

namespace RecorderLibrary.Tests
{
    // Runs under Mono: only classes that touch no WPF type and no capture device at run time.
    // Devices are not here, so the objects that would open one are made without their constructor
    // and given what StartRecording would have set up (private fields, by name).
    public class RecorderTests : IDisposable
    {
        /// <summary>
        /// Resolved from PATH, like ffmpeg in FirstFrameBgr; the VideoRecorder tests use a fixed
        /// path instead.
        /// </summary>
        const string FFProbe = "ffprobe";
        readonly string dir = Path.Combine(Path.GetTempPath(), "recorderlib-" + Guid.NewGuid().ToString("N"));

        public RecorderTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// No constructor runs and every field starts at its default, so only what a test sets is
        /// present.
        /// </summary>
        static T Bare<T>() => (T)FormatterServices.GetUninitializedObject(typeof(T));

        /// <summary>
        /// Private instance fields only. If the name matches no field, GetField returns null and
        /// SetValue throws NullReferenceException.
        /// </summary>
        static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

        /// <summary>
        /// Private instance methods only. An exception thrown inside arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

        /// <summary>
        /// Runs ffprobe with CSV output and no key prefix, and keeps only the first line; for
        /// stream entries that is the first stream.
        /// </summary>
        static string Probe(string file, string entries)
        {
            var psi = new ProcessStartInfo(FFProbe, $"-v error -show_entries {entries} -of csv=p=0 \"{file}\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output.Split('\n')[0];
            }
        }

        /// <summary>
        /// Decodes the first video frame as raw BGR24 bytes on stdout: width × height × 3 bytes,
        /// with no header.
        /// </summary>
        static byte[] FirstFrameBgr(string file)
        {
            var psi = new ProcessStartInfo("ffmpeg", $"-v error -i \"{file}\" -frames:v 1 -f rawvideo -pix_fmt bgr24 -")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            using (var frame = new MemoryStream())
            {
                // Reads all of stdout before waiting, so ffmpeg cannot stall on a full pipe.
                p.StandardOutput.BaseStream.CopyTo(frame);
                p.WaitForExit();
                return frame.ToArray();
            }
        }

        // 16-bit PCM tone: amplitude (0..1) of full scale, on every channel.
        static byte[] Tone(double seconds, int channels, double amplitude)
        {
            // The frame count at 44.1 kHz: 2 s gives 88200 frames, each taking 2 bytes per
            // channel.
            int frames = (int)(44100 * seconds);
            var bytes = new byte[frames * channels * 2];
            for (int i = 0; i < frames; i++)
            {
                // A 440 Hz sine scaled by amplitude × 32767, so 0.5 peaks near 16383.
                short s = (short)(Math.Sin(2 * Math.PI * 440 * i / 44100) * amplitude * 32767);
                for (int c = 0; c < channels; c++)
                    BitConverter.GetBytes(s).CopyTo(bytes, (i * channels + c) * 2);
            }
            return bytes;
        }

        [Fact]
        public void RecordedBuffersAreMeteredAndExportedAsMp3()
        {
            // As StartRecording sets it up: a pooled stream with a WAV writer over it, 44.1 kHz mono.
            var recorder = Bare<VideoAudioRecorder>();
            var wav = MemoryManager.StreamManager.GetStream("test");
            string mp3 = Path.Combine(dir, "out", "memo.mp3");
            Set(recorder, "wavStream", wav);
            Set(recorder, "waveWriter", new WaveFileWriter(wav, new WaveFormat(44100, 1)));
            // The export target sits in a folder that does not exist yet, so the export must
            // create it.
            Set(recorder, "strExportMp3FileName", mp3);
            var peaks = new List<float>();
            var exported = new List<bool>();
            recorder.AudioLevelChanged += peaks.Add;
            recorder.ExportFinished += exported.Add;

            // Two seconds in 100 ms buffers, as WaveInEvent hands them to DataAvailable.
            byte[] tone = Tone(2, 1, 0.5);
            // 8820 bytes is 100 ms of 16-bit mono at 44.1 kHz (4410 samples × 2). The 176400-byte
            // tone splits into exactly 20 buffers.
            for (int offset = 0; offset < tone.Length; offset += 8820)
            {
                var buffer = new byte[8820];
                Array.Copy(tone, offset, buffer, 0, 8820);
                Call(recorder, "sourceStream_DataAvailable", null, new WaveInEventArgs(buffer, 8820));
            }
            // Stopping ends the recording and exports the MP3; ExportFinished must fire once, with
            // true.
            recorder.StopRecording();

            // One AudioLevelChanged per buffer, each carrying that buffer's peak near the 0.5
            // amplitude.
            Assert.Equal(20, peaks.Count);
            Assert.All(peaks, p => Assert.InRange(p, 0.49f, 0.51f));
            Assert.Equal(new[] { true }, exported);
            Assert.Equal("mp3", Probe(mp3, "stream=codec_name"));
            // MP3 framing can pad the length, so a range is checked rather than exactly 2 s.
            Assert.InRange(double.Parse(Probe(mp3, "format=duration"), CultureInfo.InvariantCulture), 1.9, 2.2);
        }

        [Fact]
        public void PeakCoversEveryChannelAndNegativeSamples()
        {
            var recorder = Bare<VideoAudioRecorder>();
            var wav = new MemoryStream();
            Set(recorder, "wavStream", wav);
            Set(recorder, "waveWriter", new WaveFileWriter(wav, new WaveFormat(44100, 2)));
            float peak = -1;
            recorder.AudioLevelChanged += p => peak = p;

            // Stereo frames: left quiet, right reaching -24576 (0.75 of full scale).
            short[] samples = { 1000, 2000, -500, -24576, 300, 4000 };
            // The interleaved left/right shorts become raw bytes, as a capture buffer arrives.
            var buffer = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, buffer, 0, buffer.Length);
            Call(recorder, "sourceStream_DataAvailable", null, new WaveInEventArgs(buffer, buffer.Length));

            // The peak is the largest absolute sample over both channels: 24576 / 32768 = 0.75.
            Assert.Equal(0.75f, peak);
        }

        [Fact]
        public void ConvertWavToMp3RefusesMissingOrEmptyAudio()
        {
            // null throws ArgumentNullException, while a stream without samples (empty, or a
            // header only) throws InvalidOperationException.
            Assert.Throws<ArgumentNullException>(() => VideoAudioRecorder.ConvertWavToMp3(null));
            Assert.Throws<InvalidOperationException>(() => VideoAudioRecorder.ConvertWavToMp3(new MemoryStream()));

            // A WAV header with no samples in it.
            var wav = new MemoryStream();
            var writer = new WaveFileWriter(wav, new WaveFormat(44100, 1));
            // Flush writes the header without any sample data.
            writer.Flush();
            Assert.Throws<InvalidOperationException>(() => VideoAudioRecorder.ConvertWavToMp3(wav));
        }

        [Fact]
        public void ExportReportsFailureWhenNothingWasRecorded()
        {
            var recorder = Bare<VideoAudioRecorder>();
            Set(recorder, "strExportMp3FileName", Path.Combine(dir, "none.mp3"));
            var exported = new List<bool>();
            recorder.ExportFinished += exported.Add;

            // Nothing was recorded: the export reports false once and writes no file, and the
            // second stop raises no further event.
            recorder.StopRecording();
            recorder.StopRecording();

            Assert.Equal(new[] { false }, exported);
            Assert.False(File.Exists(Path.Combine(dir, "none.mp3")));
        }

        [Fact]
        public void SampleAggregatorReportsEachBlocksExtremes()
        {
            // Each block of 4 samples yields its max and min: 0.1, -0.6, 0.4, 0.2 give 0.4 and
            // -0.6; the next four give 0.3 and -0.1. The ninth sample stays pending, so no third
            // report.
            var aggregator = new SampleAggregator { NotificationCount = 4 };
            var reports = new List<MaxSampleEventArgs>();
            aggregator.MaximumCalculated += (s, e) => reports.Add(e);

            foreach (float sample in new[] { 0.1f, -0.6f, 0.4f, 0.2f, 0.05f, -0.1f, 0.3f, 0.2f, 0.9f })
                aggregator.Add(sample);

            Assert.Equal(2, reports.Count);
            Assert.Equal(0.4f, reports[0].MaxSample);
            Assert.Equal(-0.6f, reports[0].MinSample);
            Assert.Equal(0.3f, reports[1].MaxSample);
            Assert.Equal(-0.1f, reports[1].MinSample);
        }

        /// <summary>
        /// Blank, one-character, GUID-led, bare-GUID and brace-and-dash-only names count as
        /// erroneous. Ordinary names, and a GUID after the text, do not.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("   ", true)]
        [InlineData("x", true)]
        [InlineData("{938682A0-1B2C-4D5E-8F90-0123456789AB} Mic", true)]
        [InlineData("3df6d61d-e9a7-4b2c-9d1e-0123456789ab", true)]
        [InlineData("{} ---", true)]
        [InlineData("Microphone (Realtek High Definition Audio)", false)]
        [InlineData("USB Mic {938682A0-1B2C-4D5E-8F90-0123456789AB}", false)]
        public void ErroneousAudioDeviceNamesAreFiltered(string name, bool erroneous)
        {
            Assert.Equal(erroneous, Camera.IsErroneousAudioDevice(name));
        }

        [Fact]
        public void FramesArePipedToFFMpegAsH264TransportStream()
        {
            // No camera here: the recorder's camera stays closed, and the pipe is started and fed
            // as the writer thread does, with frames of the capture size.
            using (var recorder = new VideoRecorder(0, 160, 120, 10) { FFMpegPath = "/usr/bin/ffmpeg" })
            {
                // Set by hand because no camera opens to fill in the capture size.
                Set(recorder, "_captureFrameWidth", 160);
                Set(recorder, "_captureFrameHeight", 120);
                string ts = Path.Combine(dir, "clip.ts");
                Assert.True((bool)Call(recorder, "TryStartFFmpegPipe", ts));
                Set(recorder, "_usingFFmpegPipe", true);

                // A padded-row frame (the red left part of a wider, partly green image) and a packed one.
                using (var wide = new Mat(120, 200, MatType.CV_8UC3, new Scalar(0, 255, 0)))
                using (var padded = new Mat(wide, new Rect(0, 0, 160, 120)))
                using (var packed = new Mat(120, 160, MatType.CV_8UC3, new Scalar(255, 0, 0)))
                {
                    // Scalar is BGR: the view turns red while the rest of wide stays green, and
                    // packed is blue.
                    padded.SetTo(new Scalar(0, 0, 255));
                    // Ten frames, alternating padded red and packed blue, starting with padded.
                    for (int i = 0; i < 10; i++)
                        Call(recorder, "WriteFrameToSink", i % 2 == 0 ? padded : packed);
                }
                recorder.StopRecording();

                Assert.Null(recorder.Error);
                // -count_frames makes ffprobe count the decoded frames: 10 frames of h264 at
                // 160x120.
                Assert.Equal("h264,160,120,10", Probe(ts, "stream=codec_name,width,height,nb_read_frames -count_frames"));
                // The first frame is red all over: the green row padding was left out.
                byte[] first = FirstFrameBgr(ts);
                // 160 × 120 × 3 = 57600 bytes, exactly one frame with no padding bytes.
                Assert.Equal(160 * 120 * 3, first.Length);
                for (int i = 0; i < first.Length; i += 3)
                    Assert.True(first[i + 1] < 80 && first[i + 2] > 170, "pixel " + i / 3);
            }
        }

        [Fact]
        public void StartRecordingWithoutCameraReportsErrorAndWritesNothing()
        {
            using (var recorder = new VideoRecorder(0, 160, 120, 10) { FFMpegPath = "/usr/bin/ffmpeg" })
            {
                string path = Path.Combine(dir, "none.avi");
                // With no camera, StartRecording sets Error, leaves OutputFilePath null and
                // creates no .ts beside the requested path.
                recorder.StartRecording(path);

                Assert.StartsWith("error in StartRecording", recorder.Error);
                Assert.Null(recorder.OutputFilePath);
                Assert.False(File.Exists(Path.ChangeExtension(path, ".ts")));
            }
        }
    }
}
