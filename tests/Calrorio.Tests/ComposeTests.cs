/*
 * Each test works in a fresh temporary folder, makes its input media with ffmpeg's generated
 * sources, runs the program's package or media classes on them, and checks the results through
 * ffmpeg's stream listing or the upload XML. The constructor writes the path-mapping wrapper that
 * the program's classes get through FFMpegEXEPath, while the test helpers call /usr/bin/ffmpeg
 * directly because their own paths already use forward slashes. ShareLinkTests checks how a pasted
 * address splits into a base URL and utm selections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using FFMpegUtils;
using TelmeTo;
using Xunit;

namespace Calrorio.Tests
{
    // Composing a package: the attach steps hand the recorded files to 010 (thumbnails, merge),
    // and the send path builds the package with 011's SSPlayList and describes it for upload with
    // SSPackage, as ComposePackagePage.PreparePackage and StatusPage.AddOutboundPlaylist do.
    // Debian's ffmpeg does the media work. The package code joins paths with "\\" (MONO_IOMAP
    // maps them for Mono, as .ci/run sets it); ffmpeg is called through a script that maps them too.
    public class ComposeTests : IDisposable
    {
        const string DebianFFMpeg = "/usr/bin/ffmpeg";
        /// <summary>
        /// Root ends with a slash so file names are appended by plain concatenation; the Guid keeps
        /// concurrent runs apart.
        /// </summary>
        readonly string Root = Path.Combine(Path.GetTempPath(), "compose-" + Guid.NewGuid().ToString("N")) + "/";
        readonly string FFMpeg;

        public ComposeTests()
        {
            Directory.CreateDirectory(Root);
            FFMpeg = Root + "ffmpeg";
            // The script turns every backslash in each argument into a forward slash, then execs
            // the Debian ffmpeg with the rewritten arguments.
            File.WriteAllText(FFMpeg, "#!/bin/bash\nargs=(); for a in \"$@\"; do args+=(\"${a//\\\\//}\"); done; exec " + DebianFFMpeg + " \"${args[@]}\"\n");
            // WriteAllText sets no execute bit, so chmod must run before the script can be
            // started.
            Process.Start("chmod", "+x " + FFMpeg).WaitForExit();
        }
        public void Dispose() { Directory.Delete(Root, true); }

        static void FFMpegRun(string args)
        {
            // -y overwrites existing outputs and -loglevel error keeps the output short; a failed
            // run shows only through the files the test checks next.
            using (var p = Process.Start(new ProcessStartInfo(DebianFFMpeg, "-hide_banner -loglevel error -y " + args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        string Clip(string name, double seconds)
        {
            string file = Root + name;
            // testsrc generates a test picture, here 160x120 at 10 frames per second for the given
            // seconds, encoded as H.264 in yuv420p.
            FFMpegRun($"-f lavfi -i testsrc=duration={seconds}:size=160x120:rate=10 -c:v libx264 -pix_fmt yuv420p \"{file}\"");
            return file;
        }

        string Tone(string name, double seconds)
        {
            string file = Root + name;
            FFMpegRun($"-f lavfi -i sine=duration={seconds} \"{file}\"");
            return file;
        }

        static string Streams(string file)
        {
            // Given an input but no output, ffmpeg prints the stream list to standard error and
            // exits, so that text serves as the file's description.
            var info = new ProcessStartInfo(DebianFFMpeg, "-hide_banner -i \"" + file.Replace('\\', '/') + "\"") { UseShellExecute = false, RedirectStandardError = true };
            using (var p = Process.Start(info))
            {
                string text = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void PackageFromFewFilesIsConvertedAndListedForUpload()
        {
            string photo = Root + "photo.png";
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            string video = Clip("clip.mp4", 10);
            string note = Root + "notes.txt";
            File.WriteAllText(note, "see you");

            string outgoing = Root + "Outgoing/";
            var playlist = new SSPlayList("pkg1", outgoing + "pkg1/", "owner1", null, s => { });
            playlist.Subject = "beach day";
            playlist.Tag = "summer";
            foreach (var file in new[] { photo, video, note })
                Assert.True(playlist.AddItemToPlayList(new SSPlayListItem { Name = Path.GetFileName(file), FilePath = file, Description = Path.GetFileNameWithoutExtension(file) }));

            playlist.FFMpegEXEPath = FFMpeg;
            // playlist.Error becomes the assertion message when conversion or template generation
            // returns false.
            Assert.True(playlist.ConvertFiles(), playlist.Error);
            Assert.True(playlist.GenerateTemplates(), playlist.Error);

            string packageXml = SSPackage.CreateUploadPackageXML(playlist, outgoing, s => { });
            var doc = new XmlDocument();
            doc.Load(packageXml);
            Assert.Equal("owner1/playlists/pkg1", doc.SelectSingleNode("//Folder").InnerText);
            // Names carry a leading backslash, trimmed here; ToDictionary would throw on two File
            // entries with one name.
            var files = doc.SelectNodes("//File").Cast<XmlNode>()
                .ToDictionary(f => f.SelectSingleNode("Name").InnerText.TrimStart('\\'), f => f.SelectSingleNode("Checksum").InnerText);
            // The video gets its thumbnail from 010; the playlist file is written beside the media.
            Assert.Equal(new[] { "clip.mp4", "clip.mp4_thumbnail.jpg", "notes.txt", "photo.png", "playlist.xml" }, files.Keys.OrderBy(k => k).ToArray());
            // The listed checksum must match the converted file in the package folder under the
            // same SSFile routine.
            Assert.Equal(SSFile.GetFileCheckSum(playlist.PackageDirectory + "clip.mp4"), files["clip.mp4"]);
        }

        [Fact]
        public void VoiceNoteWithPictureIsSentAsVideo()
        {
            string audio = Tone("voice.mp3", 2);
            // The frame is saved as voice.mp3_thumbnail.jpg beside the recording, the picture the
            // voice note is sent with.
            FFMpegRun($"-f lavfi -i testsrc=size=320x240 -frames:v 1 \"{audio}_thumbnail.jpg\"");

            var playlist = new SSPlayList("pkg2", Root + "Outgoing/pkg2/", "owner1", null, s => { });
            playlist.AddItemToPlayList(new SSPlayListItem { Name = "voice.mp3", FilePath = audio, FileType = "audio" });
            playlist.FFMpegEXEPath = FFMpeg;
            Assert.True(playlist.ConvertFiles(), playlist.Error);

            var item = playlist.PlayListItems.Single();
            // Conversion swaps the item's path for an MP4 that holds a video and an audio stream.
            Assert.EndsWith("voice.mp4", item.FilePath);
            string streams = Streams(item.FilePath);
            Assert.Contains("Video:", streams);
            Assert.Contains("Audio:", streams);
        }

        [Fact]
        public void WebcamRecordingIsMergedWithDelayedAudioAndGetsThumbnails()
        {
            string video = Clip("webcam.mp4", 10);
            string audio = Tone("webcam.wav", 10);
            string export = Root + "export/recording.mp4";
            Directory.CreateDirectory(Root + "export");

            // The clip was encoded with libx264, which VideoAlreadyH264 states; AudioOffsetMs
            // gives the audio a 250 ms offset.
            new VideoAudioMerge(video, audio, export) { FFMpegEXEPath = FFMpeg, AudioOffsetMs = 250, VideoAlreadyH264 = true }.DoMergeSync();
            string streams = Streams(export);
            Assert.Contains("Video: h264", streams);
            Assert.Contains("Audio:", streams);

            // As the webcam page's GenerateThumbnails: one frame at 3 s, then the frame series beside it.
            var thumbnails = new ThumbnailGenerator(export, export + "_generatedthumbnail.jpg", 3) { FFMpegEXEPath = FFMpeg };
            Assert.True(thumbnails.GenerateThumbnail());
            thumbnails.GenerateMultipleThumbnails();
            Assert.NotEmpty(Directory.GetFiles(Root + "export/Thumbnails", "thumbnail*.jpg"));
        }
    }

    // The share-link editor (ShareLinkPanel, PackageOptionsPage): a pasted address keeps its own
    // parameters as they were, and its utm tags become the selections.
    public class ShareLinkTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "calrorio-share-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, so the check covers a run that wrote
            // nothing there.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void PastedAddressKeepsARepeatedParameter()
        {
            var vm = new ShareLinkViewModel(new UtmHistory(_dir), "");
            vm.SetBaseUrl("https://example.org/list?tag=a&tag=b&utm_source=mail");
            // Both tag values stay in order, while utm_source leaves the base address and becomes
            // the selected source.
            Assert.Equal("https://example.org/list?tag=a&tag=b", vm.BaseUrl);
            Assert.Equal("mail", vm.SelectedSource);
        }
    }
}
