/*
 * Converts a video with the FFmpeg executable at FFMpegEXEPath and reads basic facts about the
 * input from FFmpeg's stderr. GetInputFileInfo runs FFmpeg with only the input and parses the
 * duration, the stream lines and the frame size into a VideoInfo. Convert starts DoConversion on a
 * BackgroundWorker. DoConversion builds the command line either from ManualConversionParameters or
 * from the rate, resolution and format fields, streams every output line to ConversionProgress,
 * appends the collected text to a log, and raises ConversionFinished. The running process is kept
 * in _currentProcess under _processLock so Cancel can kill it, and an output name is derived from
 * the input when none is given.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace FFMpegUtils
{
    public class VideoConverter
    {

        private string InputFile;
        /// <summary>
        /// The conversion in progress, or null; changed only under _processLock.
        /// </summary>
        private Process _currentProcess = null;
        private readonly object _processLock = new object();

        private string m_strOutputFile;
        /// <summary>
        /// With no path given, each read rebuilds the name from InputFile and the current
        /// VideoFormat, so changing the format after construction changes the output name too; a
        /// value assigned later is ignored while the derive flag is on.
        /// </summary>
        public string OutputFile
        {
            get
            {
                if (m_bDeriveOutputFileName)
                {
                    return DeriveOutputFileName();
                }
                return m_strOutputFile;
            }
            set
            {
                m_strOutputFile = value;
            }
        }


        /// <summary>
        /// Null until a log name is derived, either in the constructor or at the start of
        /// DoConversion.
        /// </summary>
        private string LogFile;
        /// <summary>
        /// Static and read by the AudioBitRate initialiser as each instance is built, so a change
        /// affects only later instances: at 1000 the default audio rate is 56 * 1000 = 56000.
        /// </summary>
        public static int Multiplier = 1000;
        /// <summary>
        /// Timing of the last DoConversion run; Duration is set only after the process part
        /// completes, so a failure before that reports the previous value or zero.
        /// </summary>
        private DateTime StartTime;
        private DateTime EndTime;
        private TimeSpan Duration;

        #region Events

        /// <summary>
        /// A null or empty output path switches on name derivation; non-empty conversion parameters
        /// later replace every generated encoding option.
        /// </summary>
        public VideoConverter(string strInputFile,
                                string strOutputFile = null,
                                string strConversionParameters = null)
        {
            ManualConversionParameters = strConversionParameters;
            InputFile = strInputFile;
            OutputFile = strOutputFile;
            m_bDeriveOutputFileName = string.IsNullOrEmpty(strOutputFile);

            // With no output path, the output name is derived from InputFile, and LogFile is set
            // when DoConversion runs.
            if (!string.IsNullOrEmpty(strOutputFile))
            {
                LogFile = DeriveLogFile();
            }
        }

        private bool m_bDeriveOutputFileName = false;
        private bool bIncludeFileInfoInFileName = false;
        /// <summary>
        /// Cuts InputFile at its last dot and appends VideoFormat, e.g. "C:\v\clip.avi" with "mp4"
        /// gives "C:\v\clip.mp4"; an input name with no dot makes Substring throw.
        /// </summary>
        private string DeriveOutputFileName()
        {
            m_bDeriveOutputFileName = true;
            int n = InputFile.LastIndexOf('.');
            string strOutputFile = InputFile.Substring(0, n);
            if (bIncludeFileInfoInFileName)
            {
                // Only when the flag is set, the settings are added to the name, e.g. "(768x432
                // 204800bps video 15fps)(44100khz 56000bps audio)".
                strOutputFile += "(" + VideoResolution + " " + VideoBitRate.ToString() + "bps video " + FrameRate.ToString() + "fps)";
                strOutputFile += "(" + AudioSamplingRate.ToString() + "khz " + AudioBitRate.ToString() + "bps audio)";
            }
            strOutputFile = strOutputFile + "." + VideoFormat;
            return strOutputFile;
        }
        /// <summary>
        /// Replaces the last four characters with ".log", so "C:\v\clip.mp4" gives "C:\v\clip.log";
        /// with no timestamp, repeated conversions to the same name share one log.
        /// </summary>
        private string DeriveLogFile()
        {
            return OutputFile.Substring(0, OutputFile.Length - 4) + ".log";
        }

        private string m_FFMpegEXEPath;
        public string FFMpegEXEPath
        {
            get { return m_FFMpegEXEPath; }
            set { m_FFMpegEXEPath = value; }
        }

        public static string DefaultManualFFMPEGArguments = " -ar 44100  -b 1024k -r 15";
        public string ManualConversionParameters;

        public int AudioBitRate = 56 * Multiplier;
        public int AudioSamplingRate = 44100;
        /// <summary>
        /// 200 * 1024 = 204800, passed to -b as bits per second.
        /// </summary>
        public int VideoBitRate = 200 * 1024;
        public int FrameRate = 15;
        /// <summary>
        /// Only the width before the "x" is used, in the scale filter.
        /// </summary>
        public string VideoResolution = "768x432";
        private string m_strFileFormat = "mp4";

        public string VideoFormat
        {
            get
            {
                return m_strFileFormat;
            }
            set
            {
                m_strFileFormat = value;
            }
        }

        private string GetFFMpegFileInfoArguments()
        {
            return "-i \"" + InputFile + "\"";
        }

        /// <summary>
        /// With the defaults and input "a.avi" this gives: -i "a.avi"  -ab 56000 -ar 44100 -b
        /// 204800 -r 15 -vf "scale=768:-2" -f mp4 -vcodec libx264 -crf 23  "a.mp4". Manual
        /// parameters are inserted as given between input and output and replace all generated
        /// options, including format and codec.
        /// </summary>
        private string GetFFMpegConversionArguments()
        {
            string strResult = string.Empty;
            strResult += " -i \"" + InputFile + "\" ";
            if (!string.IsNullOrEmpty(ManualConversionParameters))
            {
                strResult += ManualConversionParameters;
            }
            else
            {
                strResult = strResult + " -ab " + AudioBitRate.ToString();
                strResult = strResult + " -ar "
                    + AudioSamplingRate.ToString();
                strResult = strResult + " -b " + VideoBitRate.ToString();
                strResult = strResult + " -r " + FrameRate.ToString();
                // A height of -2 lets FFmpeg keep the aspect ratio while rounding the height to an
                // even number, which libx264 needs.
                strResult += " -vf \"scale=" + VideoResolution.Split('x')[0] + ":-2\"";
                strResult = strResult + " -f " + VideoFormat;
                strResult += " -vcodec libx264 -crf 23 ";
            }
            // Reading OutputFile here may derive the name again from the current settings.
            strResult = strResult + " \"" + OutputFile + "\"";
            return strResult;
        }

        private string m_strOutput;
        public string Output
        {
            get
            {
                return m_strOutput;
            }
            set
            {
                // Same line-break normalisation as in the thumbnail class: "\r\n" and a lone "\r"
                // both end up as "\r\n".
                m_strOutput = value;
                string strNewLineHolder = "xyz123";
                m_strOutput = m_strOutput.Replace("\r\n", strNewLineHolder);
                m_strOutput = m_strOutput.Replace("\r", strNewLineHolder);
                m_strOutput = m_strOutput.Replace(strNewLineHolder, "\r\n");
            }
        }

        /// <summary>
        /// Kills whichever conversion is registered and waits up to 3 seconds; with none registered
        /// it does nothing, and errors from a process that already exited are swallowed.
        /// DoConversion then sees the process end and reports through ConversionFinished as usual.
        /// </summary>
        public void Cancel()
        {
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
                catch (Exception)
                {
                    // Process already exited, fine
                }
            }
        }

        /// <summary>
        /// Returns null when no executable is set. Otherwise it runs FFmpeg with only the input,
        /// which prints the file's details on stderr, stores that text in Output and parses it; a
        /// process still running after 10 seconds is killed.
        /// </summary>
        public VideoInfo GetInputFileInfo()
        {
            if (string.IsNullOrEmpty(FFMpegEXEPath))
            {
                return null;
            }
            ProcessStartInfo cmdProcessInfo = new ProcessStartInfo(FFMpegEXEPath);
            cmdProcessInfo.UseShellExecute = false;
            cmdProcessInfo.CreateNoWindow = true;
            cmdProcessInfo.Arguments = GetFFMpegFileInfoArguments();
            cmdProcessInfo.RedirectStandardError = true;

            using (Process cmdProcess = new Process())
            {
                cmdProcess.StartInfo = cmdProcessInfo;
                cmdProcess.Start();

                StreamReader errStreamReader = cmdProcess.StandardError;
                // Reading to the end before waiting keeps FFmpeg from blocking on a full stderr
                // pipe.
                Output = errStreamReader.ReadToEnd();

                cmdProcess.WaitForExit(10000);

                if (!cmdProcess.HasExited)
                {
                    try
                    {
                        cmdProcess.Kill();
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }

            return GetVideoInfo(Output);
        }

        /// <summary>
        /// Each field comes from the first match in the whole text; missing parts stay zero, and
        /// missing stream lines become "Invalid format".
        /// </summary>
        private VideoInfo GetVideoInfo(string strInput)
        {
            VideoInfo result = new VideoInfo();
            //Duration
            Regex reDuration = new Regex("[D|d]uration:.((\\d|:|\\.)*)");
            Match match = reDuration.Match(strInput);
            if (match.Success)
            {
                string[] fields = match.Groups[1].Value.Split(new char[] { ':', '.' });

                if (fields.Length == 4)
                {
                    // The last field is hundredths, so ".45" becomes 450 ms. Any other number of
                    // fields leaves Duration at zero.
                    result.Duration = new TimeSpan(0,
                                                System.Convert.ToInt16(fields[0]),
                                                System.Convert.ToInt16(fields[1]),
                                                System.Convert.ToInt16(fields[2]),
                                                System.Convert.ToInt16(fields[3]) * 10);
                }

            }

            //Bitrate
            Regex reBitrate = new Regex("[B|b]itrate:.((\\d|:)*)");
            match = reBitrate.Match(strInput);
            double dBitrate = 0;
            if (match.Success)
            {
                double.TryParse(match.Groups[1].Value, out dBitrate);
            }

            //Audio
            Regex reAudio = new Regex("[A|a]udio:.*");
            match = reAudio.Match(strInput);
            if (match.Success)
            {
                result.AudioFormat = match.Value;
            }
            else
            {
                result.AudioFormat = "Invalid format";
            }

            //Video
            Regex reVideo = new Regex("[V|v]ideo:.*");
            match = reVideo.Match(strInput);
            if (match.Success)
            {
                // Trim drops the '\r' that ".*" picks up before the "\n" of a normalised line
                // break.
                result.VideoFormat = match.Value.Trim();
            }
            else
            {
                result.VideoFormat = "Invalid format";
            }

            //Dimensions
            Regex reDimensions = new Regex("(\\d{2,4})x(\\d{2,4})");
            // The first run of 2–4 digits, "x", 2–4 digits anywhere in the text is taken as the
            // frame size, e.g. "1920x1080" gives Width 1920 and Height 1080.
            match = reDimensions.Match(strInput);
            if (match.Success)
            {
                int nWidth = 0;
                int nHeight = 0;
                int.TryParse(match.Groups[1].Value, out nWidth);
                int.TryParse(match.Groups[2].Value, out nHeight);

                result.Width = nWidth;
                result.Height = nHeight;
            }
            return result;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Result holder filled by GetVideoInfo; zero or default values mean that part was not
        /// found.
        /// </summary>
        public class VideoInfo
        {
            public TimeSpan Duration;
            public string AudioFormat;
            public string VideoFormat;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Returns at once. Results arrive only through ConversionFinished, which DoConversion
        /// raises on the worker thread rather than from the worker's completed handler, so UI
        /// handlers have to marshal back themselves.
        /// </summary>
        public void Convert()
        {
            // The returned name is discarded; OutputFile derives it again on each read.
            if (m_bDeriveOutputFileName)
            {
                DeriveOutputFileName();
            }
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(DoConversion);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunConversionWorkerCompleted); ;
            bw.RunWorkerAsync();
        }

        public delegate void ConversionFinishedEventHandler(bool bSuccess, string strOutput, TimeSpan Duration);
        public event ConversionFinishedEventHandler ConversionFinished;

        public delegate void ConversionProgressEventHandler(string strOutput);
        public event ConversionProgressEventHandler ConversionProgress;

        /// <summary>
        /// Can also be called directly with null arguments to convert on the calling thread. Any
        /// exception, including Start failing for a missing executable path, ends in
        /// ConversionFinished(false, message, Duration); a handler that throws inside the try is
        /// called a second time that way.
        /// </summary>
        public void DoConversion(object sender, DoWorkEventArgs e)
        {
            try
            {
                StartTime = DateTime.Now;
                bool bExitedCleanly = false;
                // Derived here when the output name came from the input, so it reflects any format
                // change made before the run.
                if (LogFile == null)
                {
                    LogFile = DeriveLogFile();
                }
                // A derived name equals InputFile when the input already has the VideoFormat
                // extension; that file is the input and is not deleted.
                if (File.Exists(OutputFile) && OutputFile != InputFile)
                {
                    File.Delete(OutputFile);
                }
                using (Process process = new Process())
                {
                    lock (_processLock)
                    {
                        _currentProcess = process;
                    }
                    // A stringbuilder that can receive StdError and StdOut data
                    StringBuilder output = new StringBuilder();
                    // Stdout and stderr lines are kept apart and joined only when logged, so the
                    // log shows all of stdout (with executable, arguments and exit code) before
                    // all of stderr.
                    StringBuilder error = new StringBuilder();
                    process.StartInfo.FileName = FFMpegEXEPath;
                    output.AppendLine(FFMpegEXEPath);
                    string strArguments = GetFFMpegConversionArguments();
                    output.AppendLine(strArguments);
                    process.StartInfo.Arguments = strArguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;

                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                    using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                    {
                        // A null Data marks the end of the stream; setting the handle tells the
                        // waiting thread that every stdout line has arrived.
                        process.OutputDataReceived += (sender2, e2) =>
                        {
                            if (e2.Data == null)
                            {
                                outputWaitHandle.Set();
                            }
                            else
                            {
                                output.AppendLine(e2.Data);
                                if (ConversionProgress != null)
                                {
                                    // Raised on a thread-pool thread for each line from either
                                    // stream; FFmpeg writes its progress lines to stderr.
                                    ConversionProgress(e2.Data);
                                }
                            }
                        };
                        process.ErrorDataReceived += (sender3, e3) =>
                        {
                            if (e3.Data == null)
                            {
                                errorWaitHandle.Set();
                            }
                            else
                            {
                                error.AppendLine(e3.Data);
                                if (ConversionProgress != null)
                                {
                                    ConversionProgress(e3.Data);
                                }
                            }
                        };

                        process.Start();

                        // Reading both streams asynchronously avoids a deadlock from one pipe
                        // filling while the other is being read.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();

                        int nTimeout = 3600000; // milliseconds == 60 minutes == 1 hour
                        // Waiting for the exit and then for both end-of-stream signals ensures the
                        // builders hold all output before the exit code is recorded. Each wait may
                        // take up to an hour, so the total can exceed one hour.
                        if (process.WaitForExit(nTimeout) &&
                            outputWaitHandle.WaitOne(nTimeout) &&
                            errorWaitHandle.WaitOne(nTimeout))
                        {
                            // Process completed. Check process.ExitCode here.
                            output.AppendLine("Exit code:" + process.ExitCode.ToString());
                            // Only exit code 0 counts as clean.
                            bExitedCleanly = process.ExitCode == 0;
                        }
                        else
                        {
                            // Timed out. Terminate the process so the reader threads end.
                            output.AppendLine("Time out" + nTimeout.ToString());
                            try
                            {
                                if (!process.HasExited)
                                {
                                    process.Kill();
                                    process.WaitForExit(3000);
                                }
                            }
                            catch (Exception)
                            {
                                // Process already exited, fine
                            }
                        }

                        // Cleared before logging so Cancel never acts on a finished process.
                        lock (_processLock)
                        {
                            _currentProcess = null;
                        }

                        // connect all output and append it to the log file

                        StringBuilder sbLog = new StringBuilder();
                        sbLog.Append(output.ToString());
                        sbLog.Append(error.ToString());
                        // Appends rather than overwrites, so one log collects every run to the
                        // same output name.
                        File.AppendAllText(LogFile, sbLog.ToString());


                    }

                }
                // Name gives only the file name without its folder, and that is what the event
                // receives.
                FileInfo fi = new FileInfo(OutputFile);

                EndTime = DateTime.Now;
                Duration = (EndTime - StartTime);
                if (ConversionFinished != null)
                {
                    // Success means the tool finished in time with exit code 0 and the output
                    // file exists.
                    ConversionFinished(fi.Exists && bExitedCleanly, fi.Name, Duration);
                }
            }
            catch (Exception Ex)
            {
                if (ConversionFinished != null)
                {
                    ConversionFinished(false,
                        Ex.Message, Duration);
                }
            }
        }


        /// <summary>
        /// Reads until the reader returns null, echoing each line to the console; lines are joined
        /// with no separator, so "a" and "b" give "ab".
        /// </summary>
        private static async Task<string> ConsumeReader(TextReader reader)
        {
            string text = string.Empty;

            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                Console.WriteLine(line);
                text += line;
            }

            return text;
        }




        /// <summary>
        /// EnumUtils.stringValueOf turns a member into its Description text, and enumValueOf maps
        /// that text or the member name back to the member.
        /// </summary>
        public enum Formats
        {
            [Description("Flash video (flv)")] flv,
            [Description("Audio Video Interleave (avi)")] avi,
            [Description("Windows Media Video (wmv)")] wmv2,
            [Description("MPEG2 (mpg)")] mpg,
            [Description("MPEG4 (mp4)")] mp4,
            [Description("MP3 audio (mp3)")] mp3
        }

        /// <summary>
        /// Values are bits per second on a 1024 base, e.g. vbr128kps = 131072, the same base as the
        /// VideoBitRate default; the audio values below use a base of 1000.
        /// </summary>
        public enum VideoBitRates
        {
            [Description("16 Kbps")] vbr16kps = 16 * 1024,
            [Description("128 Kbps")] vbr128kps = 128 * 1024,
            [Description("256 Kbps")] vbr256kps = 256 * 1024,
            [Description("512 Kbps")] vbr512kps = 512 * 1024,
            [Description("1 Mbs")] vbr1mps = 1024 * 1024
        }

        public enum AudioBitRates
        {
            [Description("48 Kbps")] abr48kps = 48000,
            [Description("56 Kbps")] abr56kps = 56000,
            [Description("64 Kbps")] abr64kps = 64000,
            [Description("96 Kbps")] abr96kps = 96000,
            [Description("128 Kbps")] abr128kps = 128000,
            [Description("192 Kbps")] abr192kps = 192000
        }

        public enum AudioSamplingRates
        {
            [Description("11025 Khz")] asr11025Khz = 11025,
            [Description("22050 Khz")] asr22050Khz = 22050,
            [Description("44100 Khz")] asr44100Khz = 44100
        }

        /// <summary>
        /// No explicit values, so the members count from 0 in declaration order.
        /// </summary>
        public enum VideoResolutions
        {
            [Description("240x135 (16:9)")] s160x120,
            [Description("240x135 (4:3)")] s240x135,
            [Description("320x180 (16:9)")] s320x180,
            [Description("320x240 (4:3)")] s320x240,
            [Description("400x225 (16:9)")] s400x225,
            [Description("400x300 (4:3)")] s400x300,
            [Description("640x360 (16:9)")] s640x360,
            [Description("640x480 (4:3)")] s640x480,
            [Description("768x432 (16:9)")] s768x432,
            [Description("768x576 (4:3)")] s768x576
        }

        public enum FrameRates
        {
            [Description("8 fps")] fr8fps = 8,
            [Description("15 fps")] fr15fps = 15,
            [Description("25 fps")] fr25fps = 25,
            [Description("29.97 fps")] fr30fps = 30
        }
        #endregion

        /// <summary>
        /// Completion and errors are reported from DoConversion itself, so nothing is needed here.
        /// </summary>
        private void bw_RunConversionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Do nothing
        }
    }
}
