// Stand-in for YoutubeExtractor (not served by any registry): the members 011 and 007 call, handing on to the served YoutubeExplode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;

namespace YoutubeExtractor
{
    public enum VideoType { Mobile, Flash, Mp4, WebM, Unknown }

    public class VideoInfo
    {
        public string DownloadUrl { get; set; }
        public string Title { get; set; }
        public int Resolution { get; set; }
        public int AudioBitrate { get; set; }
        public VideoType VideoType { get; set; }
        internal IStreamInfo Stream { get; set; }

        public string VideoExtension
        {
            get
            {
                switch (VideoType)
                {
                    case VideoType.Mp4: return ".mp4";
                    case VideoType.WebM: return ".webm";
                    case VideoType.Mobile: return ".3gp";
                    case VideoType.Flash: return ".flv";
                    default: return null;
                }
            }
        }
    }

    public static class DownloadUrlResolver
    {
        internal static readonly YoutubeClient Client = new YoutubeClient();

        /// <summary>Lists the muxed (video with audio) streams of a video page URL.</summary>
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature = true)
        {
            // The decryptSignature argument is ignored in this stub, unlike YoutubeExtractor,
            // which leaves the URLs to be decrypted later when it is false; here the URLs are used
            // as YoutubeExplode gives them.
            return Task.Run(async () =>
            {
                var video = await Client.Videos.GetAsync(videoUrl);
                var manifest = await Client.Videos.Streams.GetManifestAsync(video.Id);
                return manifest.GetMuxedStreams().Select(s => new VideoInfo
                {
                    DownloadUrl = s.Url,
                    Title = video.Title,
                    Resolution = s.VideoQuality.MaxHeight,
                    AudioBitrate = (int)(s.Bitrate.KiloBitsPerSecond),
                    VideoType = s.Container == Container.Mp4 ? VideoType.Mp4 : s.Container == Container.WebM ? VideoType.WebM : s.Container == Container.Tgpp ? VideoType.Mobile : VideoType.Unknown,
                    Stream = s
                }).ToList();
            }).GetAwaiter().GetResult();
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progressPercentage) { ProgressPercentage = progressPercentage; }
        public bool Cancel { get; set; }
        public double ProgressPercentage { get; private set; }
    }

    public class VideoDownloader
    {
        public event EventHandler DownloadStarted;
        public event EventHandler DownloadFinished;
        public event EventHandler<ProgressEventArgs> DownloadProgressChanged;

        public VideoDownloader(VideoInfo video, string savePath, int? bytesToDownload = null)
        {
            Video = video;
            SavePath = savePath;
            BytesToDownload = bytesToDownload;
        }

        public VideoInfo Video { get; private set; }
        public string SavePath { get; private set; }
        public int? BytesToDownload { get; private set; }

        /// <summary>Downloads the stream to SavePath, blocking; a handler that sets Cancel stops it.</summary>
        public void Execute()
        {
            DownloadStarted?.Invoke(this, EventArgs.Empty);
            var cts = new CancellationTokenSource();
            var progress = new SyncProgress(p =>
            {
                var args = new ProgressEventArgs(p * 100);
                DownloadProgressChanged?.Invoke(this, args);
                if (args.Cancel) cts.Cancel();
            });
            try
            {
                // BytesToDownload is ignored in this stub, so the whole stream is saved, unlike
                // YoutubeExtractor, which requests only that many bytes.
                Task.Run(async () => await DownloadUrlResolver.Client.Videos.Streams.DownloadAsync(Video.Stream, SavePath, progress, cts.Token)).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException) { }
            DownloadFinished?.Invoke(this, EventArgs.Empty);
        }

        private class SyncProgress : IProgress<double>
        {
            private readonly Action<double> report;
            public SyncProgress(Action<double> report) { this.report = report; }
            public void Report(double value) { report(value); }
        }
    }
}
