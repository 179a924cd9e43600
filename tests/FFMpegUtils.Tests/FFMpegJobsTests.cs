/*
 * Drives the FFMpegUtils wrappers through real ffmpeg runs on a short generated clip. ClipFixture
 * makes the video and the tone once per class in a fresh temp folder and deletes the folder
 * afterwards. Its Info helper reads duration, size and stream formats back through VideoConverter.
 * Conversions go through the Convert helper, which starts the converter and waits on
 * ConversionFinished. Thumbnail and merge runs are checked both synchronously and through their
 * completion events. All outputs share the fixture folder, so each test writes under its own file
 * or folder name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace FFMpegUtils.Tests
{
    // Makes an 8.5 s test clip (video only) and a tone with Debian's ffmpeg in a temp folder.
    public class ClipFixture : IDisposable
    {
        /// <summary>
        /// The fixed tool path, handed to each wrapper whose run should start a process.
        /// </summary>
        public const string FFMpeg = "/usr/bin/ffmpeg";
        /// <summary>
        /// A GUID makes the folder unique per fixture instance, so runs never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ffmpegutils-" + Guid.NewGuid().ToString("N"));
        public string Video => Path.Combine(Dir, "video.mp4");
        public string Tone => Path.Combine(Dir, "tone.wav");

        public ClipFixture()
        {
            Directory.CreateDirectory(Dir);
            // A 10 fps test pattern at 160x120, 8.5 s long, encoded as h264 in yuv420p. It has no
            // audio stream, which GetInputFileInfo reports below.
            Run("-f lavfi -i testsrc=duration=8.5:size=160x120:rate=10 -c:v libx264 -pix_fmt yuv420p \"" + Video + "\"");
            // An 8.5 s sine tone as WAV, the audio source for the merge tests.
            Run("-f lavfi -i sine=duration=8.5 \"" + Tone + "\"");
        }

        /// <summary>
        /// -y lets a rerun overwrite files, and -loglevel error keeps the console quiet; the call
        /// blocks until ffmpeg exits.
        /// </summary>
        static void Run(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(FFMpeg, "-hide_banner -loglevel error -y " + args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>
        /// Reads file properties back through the library itself, with the tool path set.
        /// </summary>
        public VideoConverter.VideoInfo Info(string file) =>
            new VideoConverter(file) { FFMpegEXEPath = FFMpeg }.GetInputFileInfo();

        /// <summary>
        /// Removes the folder together with everything the tests wrote into it.
        /// </summary>
        public void Dispose() => Directory.Delete(Dir, true);
    }

    public class FFMpegJobsTests : IClassFixture<ClipFixture>
    {
        readonly ClipFixture clip;
        public FFMpegJobsTests(ClipFixture clip) { this.clip = clip; }

        [Fact]
        public void GetInputFileInfo_ReadsDurationSizeAndStreams()
        {
            var info = clip.Info(clip.Video);
            // The duration matches the generated 8.5 s exactly. With no audio stream, AudioFormat
            // holds the text "Invalid format".
            Assert.Equal(TimeSpan.FromSeconds(8.5), info.Duration);
            Assert.Equal(160, info.Width);
            Assert.Equal(120, info.Height);
            Assert.Contains("h264", info.VideoFormat);
            Assert.Equal("Invalid format", info.AudioFormat);

            // Without a tool path no process is started.
            Assert.Null(new VideoConverter(clip.Video).GetInputFileInfo());
        }

        /// <summary>
        /// Runs one conversion and blocks until ConversionFinished reports its result, failing if
        /// that takes over 120 s. setup lets a test change the converter or hook its events before
        /// Convert starts.
        /// </summary>
        bool Convert(string output, string parameters, Action<VideoConverter> setup = null)
        {
            var converter = new VideoConverter(clip.Video, output, parameters) { FFMpegEXEPath = ClipFixture.FFMpeg };
            setup?.Invoke(converter);
            bool success = false;
            using (var done = new ManualResetEvent(false))
            {
                // The handler stores the result before Set, so success is read only after the wait
                // has seen the event.
                converter.ConversionFinished += (ok, name, duration) => { success = ok; done.Set(); };
                converter.Convert();
                Assert.True(done.WaitOne(120000));
            }
            return success;
        }

        [Fact]
        public void Convert_ScalesTo768WideAndWritesLog()
        {
            string output = Path.Combine(clip.Dir, "converted.mp4");
            // With no parameters and no resolution, the 160x120 clip comes out 768x576. A .log
            // named after the output is written next to it.
            Assert.True(Convert(output, null));
            var info = clip.Info(output);
            Assert.Equal(768, info.Width);
            Assert.Equal(576, info.Height);
            Assert.True(File.Exists(Path.Combine(clip.Dir, "converted.log")));
        }

        [Fact]
        public void Convert_ScalesToTheSetVideoResolutionWidth()
        {
            string output = Path.Combine(clip.Dir, "converted320.mp4");
            // The width from VideoResolution drives the scaling: "320x240" gives a width of 320.
            Assert.True(Convert(output, null, c => c.VideoResolution = "320x240"));
            Assert.Equal(320, clip.Info(output).Width);
        }

        [Fact]
        public void Convert_CancelledRunWithPartialOutputIsReportedFailed()
        {
            // The realtime filter keeps the run going for the clip's 8.5 s, so it is cancelled
            // after it has started writing the output file.
            string output = Path.Combine(clip.Dir, "cancelled.mp4");
            // Progress lines carry ffmpeg's time= field. The first line at one second of output
            // triggers Cancel, so the converter must report failure even though the output file
            // exists.
            Assert.False(Convert(output, "-vf realtime -c:v libx264", c =>
                c.ConversionProgress += line => { if (line.Contains("time=00:00:01")) c.Cancel(); }));
            Assert.True(File.Exists(output));
        }

        [Fact]
        public void Convert_ManualParametersReplaceGeneratedSettings()
        {
            string output = Path.Combine(clip.Dir, "manual.mp4");
            // Manual parameters replace the generated 768-wide scaling; this scale filter gives a
            // width of 320.
            Assert.True(Convert(output, "-vf scale=320:-2 -c:v libx264"));
            Assert.Equal(320, clip.Info(output).Width);
        }

        [Fact]
        public void GenerateThumbnail_WritesOneJpeg()
        {
            string output = Path.Combine(clip.Dir, "thumb.jpg");
            // A single thumbnail comes out 320x240 from the 160x120 source.
            var generator = new ThumbnailGenerator(clip.Video, output) { FFMpegEXEPath = ClipFixture.FFMpeg };
            Assert.True(generator.GenerateThumbnail());
            var info = clip.Info(output);
            Assert.Equal(320, info.Width);
            Assert.Equal(240, info.Height);
        }

        [Fact]
        public void GenerateMultipleThumbnails_WritesNumberedFramesIntoFolder()
        {
            string folder = Path.Combine(clip.Dir, "thumbs");
            // The static form takes the tool path directly. The folder is not created beforehand.
            ThumbnailGenerator.GenerateMultipleThumbnails(clip.Video, folder, ClipFixture.FFMpeg);
            // 8.5 s at the 0.34 fps cap gives three frames.
            Assert.Equal(3, Directory.GetFiles(folder, "thumbnail*.jpg").Length);
            // Frames are numbered from 1 and keep the source width of 160.
            Assert.Equal(160, clip.Info(Path.Combine(folder, "thumbnail1.jpg")).Width);
        }

        [Fact]
        public void GenerateMultipleThumbnailAsync_RaisesCompletedWithTheFrames()
        {
            string folder = Path.Combine(clip.Dir, "thumbsAsync");
            // Here the output argument is a folder, not a file.
            var generator = new ThumbnailGenerator(clip.Video, folder) { FFMpegEXEPath = ClipFixture.FFMpeg };
            using (var done = new ManualResetEvent(false))
            {
                generator.GenerateMultipleThumbnailsCompleted += () => done.Set();
                // The async run signals only through GenerateMultipleThumbnailsCompleted, so the
                // test waits up to 60 s for it.
                generator.GenerateMultipleThumbnailAsync();
                Assert.True(done.WaitOne(60000));
            }
            Assert.Equal(3, Directory.GetFiles(folder, "thumbnail*.jpg").Length);
        }

        [Fact]
        public void VideoAudioMerge_FailedMergeOverAnEarlierOutputIsReportedFailed()
        {
            string output = Path.Combine(clip.Dir, "remerged.mp4");
            // An earlier copy sits at the output path, so the mere presence of a file afterwards
            // proves nothing.
            File.Copy(clip.Video, output);
            // The audio file is gone, so every encoder fails; the earlier output stays.
            var merge = new VideoAudioMerge(clip.Video, Path.Combine(clip.Dir, "missing.wav"), output) { FFMpegEXEPath = ClipFixture.FFMpeg };
            bool? success = null;
            using (var done = new ManualResetEvent(false))
            {
                // The merge's completion event is named ThumbnailGeneratorFinished and carries the
                // success flag.
                merge.ThumbnailGeneratorFinished += ok => { success = ok; done.Set(); };
                merge.DoMergeAsync();
                Assert.True(done.WaitOne(120000));
            }
            // success is a nullable bool, so an event that never fired cannot read as false.
            Assert.False(success);
        }

        [Fact]
        public void VideoAudioMerge_FallsBackToLibx264WithAacAudio()
        {
            string output = Path.Combine(clip.Dir, "merged.mp4");
            var merge = new VideoAudioMerge(clip.Video, clip.Tone, output) { FFMpegEXEPath = ClipFixture.FFMpeg };
            // A blocking run; afterwards Output holds the text of the ffmpeg run.
            merge.DoMergeSync();
            var info = clip.Info(output);
            Assert.Contains("h264", info.VideoFormat);
            // The audio from the WAV is encoded to AAC.
            Assert.Contains("aac", info.AudioFormat);
            // No hardware encoder here: the log holds the last candidate's run.
            Assert.Contains("libx264", merge.Output);
        }

        [Fact]
        public void VideoAudioMerge_CopiesH264VideoWhenToldItIsH264()
        {
            string output = Path.Combine(clip.Dir, "copied.mp4");
            // With VideoAlreadyH264 set, the video stream is copied, which shows as "(copy)" in
            // the log; the audio still becomes AAC.
            var merge = new VideoAudioMerge(clip.Video, clip.Tone, output) { FFMpegEXEPath = ClipFixture.FFMpeg, VideoAlreadyH264 = true };
            merge.DoMergeSync();
            Assert.Contains("(copy)", merge.Output);
            Assert.Contains("aac", clip.Info(output).AudioFormat);
        }
    }
}
