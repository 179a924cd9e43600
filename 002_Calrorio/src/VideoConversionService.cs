/*
 * Converts videos whose extension is on a fixed list into H.264/AAC MP4 files by running ffmpeg as
 * a child process, with progress reports and per-file cancellation. ConvertAsync builds the output
 * path and arguments from the stored quality setting. It registers a linked
 * CancellationTokenSource in a shared dictionary keyed by input path. Then, on a worker thread, it
 * probes the duration with a first ffmpeg run and turns the encoder's stderr "time=" stamps into
 * percentages. CancelConversion and CancelAll signal those sources; the worker sees this between
 * stderr reads, kills ffmpeg and deletes the partial output, and worker failures come back as a
 * null result instead of an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EllaFen;
using Calrorio;

namespace Calrorio
{
    public static class VideoConversionService
    {
        /// <summary>
        /// Keyed by input path ignoring case; a second conversion of the same path overwrites the
        /// earlier entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CancellationTokenSource> _activeConversions = new ConcurrentDictionary<string, CancellationTokenSource>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Compared against a lowercased extension, so entries must stay lowercase and include the
        /// dot.
        /// </summary>
        private static readonly string[] ForeignExtensions = new[]
        {
            ".avi", ".wmv", ".mov", ".mts", ".mkv", ".webm",
            ".flv", ".mpg", ".mpeg", ".m4v", ".dvr-ms"
        };

        /// <summary>
        /// Persisted as the enum name in installation settings. A missing value defaults to
        /// "Medium", and an unparseable one also falls back to Medium. ConvertAsync reads it once
        /// at start, so a change affects only later conversions.
        /// </summary>
        public static VideoConversionQuality CurrentQuality
        {
            get
            {
                VideoConversionQuality quality;
                if (Enum.TryParse(App.GetInstallationSetting("VideoConversionQuality", "Medium"), out quality))
                    return quality;
                return VideoConversionQuality.Medium;
            }
            set
            {
                App.SaveInstallationSetting("VideoConversionQuality", value.ToString());
            }
        }

        /// <summary>
        /// Null or empty gives false. "Clip.MOV" lowercases to ".mov" and gives true, while ".mp4"
        /// or a file with no extension gives false.
        /// </summary>
        public static bool NeedsConversion(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            var ext = Path.GetExtension(filePath).ToLower();
            foreach (var foreign in ForeignExtensions)
            {
                if (ext == foreign)
                    return true;
            }
            return false;
        }

        public static string GetConvertedFilePath(string originalPath)
        {
            // ChangeExtension with null strips the extension, so "C:\v\clip.avi" becomes
            // "C:\v\clip_converted.mp4" next to the source; the -y flag overwrites any existing
            // file there.
            return Path.ChangeExtension(originalPath, null) + "_converted.mp4";
        }

        public static string GetFFmpegArgs(string inputFile, string outputFile, VideoConversionQuality quality)
        {
            string scale;
            string bitrate;

            // scale=-2:H fixes the height and lets ffmpeg pick an even width that keeps the aspect
            // ratio. Original passes neither a scale nor a bitrate option, keeping the source
            // size.
            switch (quality)
            {
                case VideoConversionQuality.Low:
                    scale = "-vf \"scale=-2:480\"";
                    bitrate = "-b:v 1000k";
                    break;
                case VideoConversionQuality.High:
                    scale = "-vf \"scale=-2:1080\"";
                    bitrate = "-b:v 4000k";
                    break;
                case VideoConversionQuality.Original:
                    scale = "";
                    bitrate = "";
                    break;
                default: // Medium
                    scale = "-vf \"scale=-2:720\"";
                    bitrate = "-b:v 2500k";
                    break;
            }

            // The Replace narrows the runs of spaces left when Original supplies two empty
            // options.
            return $"-i \"{inputFile}\" -c:v libx264 -preset fast -crf 23 {scale} {bitrate} -c:a aac -b:a 128k -movflags +faststart -y \"{outputFile}\"".Replace("  ", " ");
        }

        public static Task<string> ConvertAsync(string inputFile, Action<double, string> progressCallback, CancellationToken cancellationToken)
        {
            var outputFile = GetConvertedFilePath(inputFile);
            var quality = CurrentQuality;
            var args = GetFFmpegArgs(inputFile, outputFile, quality);

            // Linking lets either the caller's token or CancelConversion/CancelAll cancel this one
            // conversion.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Registered before the task is queued, so a cancel can find the entry as soon as
            // ConvertAsync returns.
            _activeConversions[inputFile] = cts;

            return Task.Run(() =>
            {
                Process process = null;
                try
                {
                    var ffmpegPath = FFMPEGUtilsWrapper.FFMpegPath;

                    // Get duration for progress tracking
                    var duration = GetDuration(inputFile);

                    // If the duration probe failed, duration is zero and no intermediate
                    // percentages are reported, only the final result.
                    var startInfo = new ProcessStartInfo(ffmpegPath)
                    {
                        Arguments = args,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardError = true
                    };

                    process = new Process();
                    process.StartInfo = startInfo;
                    process.Start();

                    // Only stderr is redirected, because ffmpeg writes its banner and progress
                    // lines there.
                    var reader = process.StandardError;
                    var buffer = new char[256];
                    var currentLine = "";

                    // Cancellation is checked once per chunk, so a blocked Read delays noticing it
                    // until ffmpeg prints again or exits.
                    while (!reader.EndOfStream)
                    {
                        if (cts.Token.IsCancellationRequested)
                        {
                            try { process.Kill(); } catch { }
                            CleanupFile(outputFile);
                            return null;
                        }

                        var read = reader.Read(buffer, 0, buffer.Length);
                        if (read <= 0) continue;

                        currentLine += new string(buffer, 0, read);

                        // FFmpeg progress uses \r to overwrite lines
                        var crIndex = currentLine.LastIndexOf('\r');
                        // Text after the last \r is kept as a partial line for the next chunk. A
                        // segment may hold several updates, and Regex.Match uses the first one.
                        if (crIndex >= 0)
                        {
                            var segment = currentLine.Substring(0, crIndex);
                            currentLine = currentLine.Substring(crIndex + 1);

                            // Extract time= from progress output
                            var timeMatch = Regex.Match(segment, @"time=(\d+):(\d+):(\d+)\.(\d+)");
                            if (timeMatch.Success && duration.TotalSeconds > 0)
                            {
                                var hours = int.Parse(timeMatch.Groups[1].Value);
                                var minutes = int.Parse(timeMatch.Groups[2].Value);
                                var seconds = int.Parse(timeMatch.Groups[3].Value);
                                // The fractional seconds group is ignored. With a 200 s duration,
                                // "time=00:01:40.37" gives 100 s and 50 %; the cap at 99 keeps 100
                                // for the "Done" report.
                                var encoded = hours * 3600.0 + minutes * 60.0 + seconds;
                                var percent = Math.Min(99, (encoded / duration.TotalSeconds) * 100);
                                progressCallback?.Invoke(percent, "Converting...");
                            }
                        }
                    }

                    // Waits up to 60 s after stderr ends; if ffmpeg is still running, reading
                    // ExitCode throws InvalidOperationException, and the general catch reports it
                    // as an error.
                    process.WaitForExit(60000);

                    // Catches a cancel that arrived after the last stderr read.
                    if (cts.Token.IsCancellationRequested)
                    {
                        CleanupFile(outputFile);
                        return null;
                    }

                    // Success needs exit code 0 and an existing, non-empty output file; anything
                    // else deletes the output and reports failure.
                    if (process.ExitCode == 0 && File.Exists(outputFile) && new FileInfo(outputFile).Length > 0)
                    {
                        progressCallback?.Invoke(100, "Done");
                        return outputFile;
                    }
                    else
                    {
                        progressCallback?.Invoke(0, "Conversion failed");
                        CleanupFile(outputFile);
                        return null;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Kills ffmpeg only if it is still running, then removes the partial output.
                    if (process != null && !process.HasExited)
                    {
                        try { process.Kill(); } catch { }
                    }
                    CleanupFile(outputFile);
                    return null;
                }
                catch (Exception ex)
                {
                    progressCallback?.Invoke(0, "Error: " + ex.Message);
                    CleanupFile(outputFile);
                    return null;
                }
                finally
                {
                    // Runs on every exit path of the worker, unregistering the path and disposing
                    // the process.
                    _activeConversions.TryRemove(inputFile, out _);
                    process?.Dispose();
                }
            }, cts.Token);
        }

        public static void CancelConversion(string inputFile)
        {
            // Removes before cancelling, so the worker's own TryRemove in its finally block finds
            // nothing.
            if (_activeConversions.TryRemove(inputFile, out var cts))
            {
                cts.Cancel();
            }
        }

        public static void CancelAll()
        {
            // Enumerating a ConcurrentDictionary tolerates concurrent changes; each listed source
            // is cancelled, then the dictionary is emptied.
            foreach (var kvp in _activeConversions)
            {
                kvp.Value.Cancel();
            }
            _activeConversions.Clear();
        }

        /// <summary>
        /// Runs ffmpeg with only an input, which prints the stream header, including the Duration
        /// line, to stderr. ReadToEnd comes before WaitForExit so a full pipe cannot stall the
        /// child.
        /// </summary>
        private static TimeSpan GetDuration(string filePath)
        {
            try
            {
                var ffmpegPath = FFMPEGUtilsWrapper.FFMpegPath;
                var startInfo = new ProcessStartInfo(ffmpegPath)
                {
                    Arguments = $"-i \"{filePath}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };

                using (var process = Process.Start(startInfo))
                {
                    var stderr = process.StandardError.ReadToEnd();
                    process.WaitForExit(5000);

                    // Duration: 00:01:23.45
                    var durMatch = Regex.Match(stderr, @"Duration:\s*(\d+):(\d+):(\d+)\.(\d+)");
                    if (durMatch.Success)
                    {
                        var hours = int.Parse(durMatch.Groups[1].Value);
                        var minutes = int.Parse(durMatch.Groups[2].Value);
                        var seconds = int.Parse(durMatch.Groups[3].Value);
                        // The hundredths group is multiplied by 10: "00:01:23.45" gives 45 × 10 =
                        // 450 ms, for 83.45 s in total.
                        var ms = int.Parse(durMatch.Groups[4].Value) * 10;
                        return new TimeSpan(0, hours, minutes, seconds, ms);
                    }
                }
            }
            catch { }

            // Any exception or a missing Duration line yields zero, which ConvertAsync treats as
            // "no progress percentages".
            return TimeSpan.Zero;
        }

        private static void CleanupFile(string path)
        {
            // Errors are swallowed so cleanup never throws out of the failure and cancel paths
            // that call it.
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }
    }
}
