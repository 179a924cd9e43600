/*
 * Runs the FFmpeg wrapper against a real ffmpeg binary, using media generated into a fresh temp
 * folder for each test. The constructor points the wrapper's static FFMpegPath at ffmpeg and
 * renders a short test clip that every test can use. A test that changes FFMpegPath relies on the
 * next constructor setting it back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FFMpegUtils;
using Xunit;

namespace EllaFen.Tests
{
    // The wrapper's jobs against Debian's ffmpeg, on a short clip, a still and a tone made here.
    public class FFMPEGUtilsWrapperTests : IDisposable
    {
        const string FFMpeg = "/usr/bin/ffmpeg";
        readonly string dir = Path.Combine(Path.GetTempPath(), "ellafen-ff-" + Guid.NewGuid().ToString("N"));
        string Video => Path.Combine(dir, "video.mp4");

        public FFMPEGUtilsWrapperTests()
        {
            Directory.CreateDirectory(dir);
            FFMPEGUtilsWrapper.FFMpegPath = FFMpeg;
            // lavfi's testsrc renders the clip with no input file: 4 seconds at 10 fps, 160x120,
            // in H.264 with yuv420p.
            Run("-f lavfi -i testsrc=duration=4:size=160x120:rate=10 -c:v libx264 -pix_fmt yuv420p \"" + Video + "\"");
        }

        public void Dispose() => Directory.Delete(dir, true);

        static void Run(string args)
        {
            // -y lets outputs be overwritten and -loglevel error keeps the output quiet. The exit
            // code isn't checked, so a failed generation shows up as a later failing assertion.
            using (var p = Process.Start(new ProcessStartInfo(FFMpeg, "-hide_banner -loglevel error -y " + args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        VideoConverter.VideoInfo Info(string file) => new FFMPEGUtilsWrapper().GetFileInfo(file);

        [Fact]
        public void ConvertFile_RelaysFinishedAndWritesOutput()
        {
            string output = Path.Combine(dir, "out.mp4");
            var wrapper = new FFMPEGUtilsWrapper();
            bool success = false;
            using (var done = new ManualResetEvent(false))
            {
                // ConversionFinished is awaited through an event, up to two minutes, before
                // success is read.
                wrapper.ConversionFinished += (ok, name, duration) => { success = ok; done.Set(); };
                Assert.True(wrapper.ConvertFile(Video, output, "-vf scale=320:-2 -c:v libx264"));
                Assert.True(done.WaitOne(120000));
            }
            Assert.True(success);
            // scale=320:-2 keeps the aspect ratio with an even height, so the 160x120 source
            // becomes 320x240.
            Assert.Equal(320, Info(output).Width);
        }

        [Fact]
        public void ConvertFile_MissingEncoderReturnsFalse()
        {
            // A path with no executable behind it makes both the instance conversion and the
            // static WebP conversion return false.
            FFMPEGUtilsWrapper.FFMpegPath = Path.Combine(dir, "no-ffmpeg");
            Assert.False(new FFMPEGUtilsWrapper().ConvertFile(Video, Path.Combine(dir, "x.mp4")));
            Assert.False(FFMPEGUtilsWrapper.ConvertWebPToPng(Video, Path.Combine(dir, "x.png")));
        }

        [Fact]
        public void GenerateThumbnail_DefaultsToSourceNameBeside()
        {
            // With a null output name, the thumbnail is written beside the source as
            // "<source>_thumbnail.jpg".
            Assert.True(FFMPEGUtilsWrapper.GenerateThumbnail(Video, null, 1));
            Assert.True(File.Exists(Video + "_thumbnail.jpg"));
        }

        [Fact]
        public void PhotoAudioMerge_MakesH264AacVideoAndLog()
        {
            string photo = Path.Combine(dir, "photo.png"), tone = Path.Combine(dir, "tone.wav"), output = Path.Combine(dir, "merged.mp4");
            // An odd-sized 161x121 still; the merged video is expected at width 160, the even size
            // yuv420p H.264 needs.
            Run("-f lavfi -i testsrc=size=161x121 -frames:v 1 \"" + photo + "\"");
            Run("-f lavfi -i sine=duration=2 \"" + tone + "\"");
            var merge = new FFMPEGUtilsWrapper.PhotoAudioMerge(photo, tone, output) { FFMpegEXEPath = FFMpeg };
            Assert.True(merge.MergeFiles());
            var info = Info(output);
            Assert.Contains("h264", info.VideoFormat);
            Assert.Contains("aac", info.AudioFormat);
            Assert.Equal(160, info.Width);
            // The merge also writes a log named after the output file.
            Assert.True(File.Exists(Path.Combine(dir, "merged.log")));
        }

        [Fact]
        public void PhotoAudioMerge_FailedMergeOverAnEarlierOutputIsReportedFailed()
        {
            string photo = Path.Combine(dir, "photo2.png"), output = Path.Combine(dir, "earlier.mp4");
            Run("-f lavfi -i testsrc=size=64x48 -frames:v 1 \"" + photo + "\"");
            // An output file already exists, so its presence can't stand for success. The missing
            // audio file must make MergeFiles return false.
            File.WriteAllText(output, "earlier run");
            var merge = new FFMPEGUtilsWrapper.PhotoAudioMerge(photo, Path.Combine(dir, "missing.wav"), output) { FFMpegEXEPath = FFMpeg };
            Assert.False(merge.MergeFiles());
        }

        [Fact]
        public void ConvertWebPToPng_WritesPng()
        {
            string webp = Path.Combine(dir, "image.webp"), png = Path.Combine(dir, "image.png");
            Run("-f lavfi -i testsrc=size=64x48 -frames:v 1 \"" + webp + "\"");
            Assert.True(FFMPEGUtilsWrapper.ConvertWebPToPng(webp, png));
            Assert.Equal(64, Info(png).Width);
        }
    }
}
