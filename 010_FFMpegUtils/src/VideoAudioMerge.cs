/*
 * Combines a video file and an audio file into one output by running FFmpeg as a child process,
 * optionally delaying the audio by a millisecond offset. DoMergeSync and DoMergeAsync both enter
 * DoMerge, which tries video settings in order: stream copy for H.264 sources, then an encoder
 * cached across all instances, then each encoder candidate. For each setting it calls RunMerge
 * until one attempt leaves a non-empty output. RunMerge builds the arguments, registers the
 * running process so Cancel can kill it from another thread, and saves FFmpeg's stderr to a log
 * beside the output and to Output. FFMpegEXEPath must be set before merging, and only the async
 * path reports its result through ThumbnailGeneratorFinished.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace FFMpegUtils
{
    public class VideoAudioMerge
    {
        private string VideoInputFile;
        private string AudioInputFile;
        private string OutputFile;
        private string LogFile;
        /// <summary>
        /// Set only while RunMerge has a process running, and read and written under _processLock
        /// so Cancel sees either the live process or null.
        /// </summary>
        private Process _currentProcess;
        private readonly object _processLock = new object();

        /// <summary>
        /// Positive value = audio plays later than video.
        /// Converted to -itsoffset seconds for FFmpeg.
        /// </summary>
        public double AudioOffsetMs { get; set; }

        /// <summary>
        /// Set true by the caller when the source video is already H.264/AVC.
        /// When true, stream-copying the video stream is tried first
        /// instead of re-encoding it.
        /// </summary>
        public bool VideoAlreadyH264 { get; set; }

        /// <summary>
        /// Tried in this order, and each string is the whole value after -c:v: the encoder name
        /// followed by its quality options.
        /// </summary>
        private static readonly string[] VideoEncoderCandidates =
        {
            "h264_nvenc -preset p4 -cq 23",
            "h264_qsv -preset medium -global_quality 23",
            "h264_amf -quality balanced -rc cqp -qp_i 23 -qp_p 23",
            "libx264 -preset fast -crf 23"
        };

        private static readonly object _encoderLock = new object();

        // The encoder that last produced a valid output is cached across calls
        // and tried first on the next merge.
        private static string _workingVideoEncoder = null;
        /// <summary>
        /// Set by Cancel and checked by DoMerge between attempts, so a cancelled run does not move
        /// on to another encoder.
        /// </summary>
        private volatile bool _cancelled = false;
        /// <summary>
        /// Written by RunMerge and read by the completion handler, which may run on another thread.
        /// </summary>
        private volatile bool _mergeSucceeded = false;

        public VideoAudioMerge(string strVideoInputFile, string strAudioInputFile, string strOutputFile)
        {
            VideoInputFile = strVideoInputFile;
            AudioInputFile = strAudioInputFile;
            OutputFile = strOutputFile;
            LogFile = DeriveLogFile();
        }

        private string DeriveLogFile()
        {
            // Drops the last four characters, so "out.mp4" becomes "out.log"; this assumes a
            // three-letter extension.
            return OutputFile.Substring(0, OutputFile.Length - 4) + ".log";
        }

        private string m_FFMpegEXEPath;
        public string FFMpegEXEPath
        {
            get { return m_FFMpegEXEPath; }
            set { m_FFMpegEXEPath = value; }
        }

        private string GetFFMpegMergeArguments(string videoEncoderArgs)
        {
            string strArgs;

            strArgs = "-i \"" + VideoInputFile + "\" ";

            // -itsoffset is placed before the audio input so FFmpeg delays
            // audio relative to video.
            if (AudioOffsetMs > 0)
            {
                // InvariantCulture keeps '.' as the decimal separator whatever the locale, so 1500
                // ms becomes "1.500". Zero or negative offsets add no option at all.
                string offsetSeconds = (AudioOffsetMs / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
                strArgs += "-itsoffset " + offsetSeconds + " ";
            }

            // -shortest ends the output with the shorter stream, -y overwrites an existing output
            // file, and +faststart moves the index to the start of the file.
            strArgs += "-i \"" + AudioInputFile + "\" -c:v " + videoEncoderArgs + " -c:a aac -b:a 128k -movflags +faststart -shortest -y \"" + OutputFile + "\"";

            return strArgs;
        }

        public void DoMergeAsync()
        {
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(DoMerge);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunGeneratorWorkerCompleted);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Run the merge synchronously on the calling thread.
        /// </summary>
        public void DoMergeSync()
        {
            DoMerge(null, null);
        }

        /// <summary>
        /// Try stream-copy first when the source video is already H.264.
        /// Then the cached working encoder, then each encoder candidate in turn.
        /// </summary>
        private void DoMerge(object sender, DoWorkEventArgs e)
        {
            // Reset so that a success from an earlier run on this instance is not reported for
            // this one.
            _mergeSucceeded = false;
            if (VideoAlreadyH264)
            {
                // A copy success is not cached, because "copy" is not one of the encoder
                // candidates.
                if (RunMerge("copy"))
                    return;
                if (_cancelled)
                    return;
            }

            string cached;
            lock (_encoderLock) { cached = _workingVideoEncoder; }

            if (cached != null)
            {
                if (RunMerge(cached))
                    return;
                if (_cancelled)
                    return;

                // Cleared so a failing encoder is not tried first again; the loop below may store
                // a new one. The cleared encoder is still retried once in the loop if it is a
                // candidate.
                lock (_encoderLock) { _workingVideoEncoder = null; }
            }

            foreach (var candidate in VideoEncoderCandidates)
            {
                if (_cancelled)
                    return;

                if (RunMerge(candidate))
                {
                    // Static and shared, so later merges in every instance start with this
                    // encoder.
                    lock (_encoderLock) { _workingVideoEncoder = candidate; }
                    return;
                }
            }
        }

        private bool RunMerge(string videoEncoderArgs)
        {
            var startInfo = new ProcessStartInfo(FFMpegEXEPath);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.Arguments = GetFFMpegMergeArguments(videoEncoderArgs);
            startInfo.RedirectStandardError = true;

            bool completed;

            using (var process = new Process())
            {
                lock (_processLock)
                {
                    _currentProcess = process;
                }
                process.StartInfo = startInfo;
                process.Start();

                var stdError = process.StandardError;

                // Recreated on each attempt, so the log keeps only the last attempt's stderr.
                var output = File.CreateText(LogFile);
                // ReadToEnd returns only once FFmpeg closes stderr, so the pipe never fills and
                // blocks FFmpeg. The timeout below counts only from that point.
                Output = stdError.ReadToEnd();
                output.Write(Output);
                output.Close();

                const int MergeTimeoutMs = 3600000; // 1 hour ceiling
                bool did_exit = process.WaitForExit(MergeTimeoutMs);
                if (!did_exit)
                {
                    // Errors from killing a process that has already exited are ignored.
                    try { process.Kill(); process.WaitForExit(3000); } catch { }
                    completed = false;
                }
                else
                {
                    completed = process.ExitCode == 0;
                }
                lock (_processLock)
                {
                    _currentProcess = null;
                }
            }

            if (completed == false)
                return false;

            try
            {
                var fileInfo = new FileInfo(OutputFile);
                // A zero exit code is not enough on its own: the output file must also exist and
                // be non-empty.
                _mergeSucceeded = fileInfo.Exists && fileInfo.Length > 0;
                return _mergeSucceeded;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kill the FFmpeg child process if one is running. Safe to call from any thread.
        /// </summary>
        public void Cancel()
        {
            // The flag is set before the kill, so when the killed attempt fails, DoMerge stops
            // instead of trying the next encoder.
            _cancelled = true;
            lock (_processLock)
            {
                try
                {
                    if (_currentProcess != null && !_currentProcess.HasExited)
                    {
                        _currentProcess.Kill();
                        _currentProcess.WaitForExit(3000);
                    }
                }
                catch (Exception) { }
            }
        }

        private string m_strOutput;
        public string Output
        {
            get { return m_strOutput;}
            set
            {
                m_strOutput = value;

                string strNewLineHolder = "xyz123";
                // CRLF pairs are swapped for a placeholder first, so that lone CRs can become CRLF
                // without doubling the existing pairs: "a\rb\r\n" becomes "a\r\nb\r\n".
                m_strOutput = m_strOutput.Replace("\r\n", strNewLineHolder);
                m_strOutput = m_strOutput.Replace("\r", strNewLineHolder);
                m_strOutput = m_strOutput.Replace(strNewLineHolder, "\r\n");
            }
        }

        public delegate void ThumbnailGeneratorFinishedEventHandler(bool bSuccess);
        public event ThumbnailGeneratorFinishedEventHandler ThumbnailGeneratorFinished;
        private void bw_RunGeneratorWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised only when the BackgroundWorker completes; DoMergeSync never raises it.
            if (ThumbnailGeneratorFinished != null)
            {
                // Success is reported only when an attempt in this merge exited cleanly and left a
                // non-empty output file.
                ThumbnailGeneratorFinished(_mergeSucceeded);
            }
        }
    }
}
