/*
 * Produces JPEG thumbnails from a video by running the FFmpeg executable at FFMpegEXEPath as a
 * child process. The constructor settles where output goes and fixes a per-instance log name. The
 * single-frame path writes one scaled frame to OutputFile. The multiple-frame path first probes
 * the video length with a separate FFmpeg run, then samples frames into a thumbnail folder. Each
 * path can run on the calling thread or on a BackgroundWorker, with completion reported through an
 * event. The running process is held in _currentProcess under _processLock so Cancel can kill it
 * from another thread, and its stderr text is written to the log and kept in Output.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace FFMpegUtils
{
    public class ThumbnailGenerator
    {

        private string InputFile, OutputFile;
        /// <summary>
        /// The FFmpeg run in progress, or null; read and written only under _processLock so Cancel
        /// sees a consistent value.
        /// </summary>
        private Process _currentProcess = null;
        private readonly object _processLock = new object();
        /// <summary>
        /// Folder for the multi-frame images: the output folder itself when the caller gave a
        /// directory, else a "Thumbnails" subfolder beside the output file, e.g. "C:\out\a.jpg"
        /// gives "C:\out\Thumbnails". Each read creates the folder if it is missing, so reading it
        /// has a side effect.
        /// </summary>
        private string ThumbnailDirectory
        {
            get
            {
                string thumbnailDirectory;
                if (OutputIsDirectory)
                {
                    thumbnailDirectory = OutputDirectory;
                }
                else
                {
                    thumbnailDirectory = Path.Combine(OutputDirectory, "Thumbnails");
                }
                if (!Directory.Exists(thumbnailDirectory))
                {
                    Directory.CreateDirectory(thumbnailDirectory);
                }
                return thumbnailDirectory;
            }
        }

        /// <summary>
        /// Set once in the constructor; tells whether OutputDirectory was given by the caller or
        /// taken from a file path.
        /// </summary>
        private bool OutputIsDirectory;
        private string OutputDirectory;
        private string LogFile;
        /// <summary>
        /// Seek position for the single thumbnail, in whole seconds.
        /// </summary>
        private int Seconds;
        private string m_FFMpegEXEPath;

        /// <summary>
        /// The output is treated as a directory when it already exists as one or has no extension:
        /// "C:\out\clips" gives OutputFile "C:\out\clips\thumbnail.jpg", while "C:\out\a.jpg" gives
        /// OutputDirectory "C:\out". The directory is created here, and the log name is fixed now,
        /// so every run of this instance overwrites the same log.
        /// </summary>
        public ThumbnailGenerator(string strInputFile, string strOutputFile, int nSeconds = 3)
        {
            InputFile = strInputFile;
            Seconds = nSeconds;
            OutputIsDirectory = Directory.Exists(strOutputFile) || string.IsNullOrEmpty(Path.GetExtension(strOutputFile));
            if (OutputIsDirectory)
            {
                OutputDirectory = strOutputFile;
                OutputFile = Path.Combine(OutputDirectory, "thumbnail.jpg");
            }
            else
            {
                OutputFile = strOutputFile;
                FileInfo oFileInfo = new FileInfo(strOutputFile);
                OutputDirectory = oFileInfo.DirectoryName;
            }

            if (!Directory.Exists(OutputDirectory))
            {
                Directory.CreateDirectory(OutputDirectory);
            }

            LogFile = DeriveLogFile();
        }

        /// <summary>
        /// Drops the last four characters and adds the current tick count, so "C:\out\a.jpg"
        /// becomes "C:\out\a-&lt;ticks&gt;.log"; an OutputFile shorter than four characters makes
        /// Substring throw.
        /// </summary>
        private string DeriveLogFile()
        {
            return OutputFile.Substring(0, OutputFile.Length - 4) + "-" + DateTime.Now.Ticks.ToString() + ".log";
        }

        public string FFMpegEXEPath
        {
            get { return m_FFMpegEXEPath; }
            set { m_FFMpegEXEPath = value; }
        }

        /// <summary>
        /// Returns the input length in seconds by running FFmpeg with only "-i" and reading the
        /// "Duration:" line it prints on stderr. Returns 0 when the executable or input is not set,
        /// when no four-part duration is found, or on any exception, and the caller treats 0 as
        /// unknown.
        /// </summary>
        private double GetVideoDurationSeconds()
        {
            try
            {
                if (string.IsNullOrEmpty(FFMpegEXEPath) || string.IsNullOrEmpty(InputFile))
                {
                    return 0;
                }

                ProcessStartInfo cmdProcessInfo = new ProcessStartInfo(FFMpegEXEPath);
                cmdProcessInfo.UseShellExecute = false;
                cmdProcessInfo.CreateNoWindow = true;
                cmdProcessInfo.Arguments = "-i \"" + InputFile + "\"";
                cmdProcessInfo.RedirectStandardError = true;

                string strOutput;
                using (Process cmdProcess = new Process())
                {
                    cmdProcess.StartInfo = cmdProcessInfo;
                    cmdProcess.Start();

                    // FFmpeg writes file info to stderr.
                    StreamReader errStreamReader = cmdProcess.StandardError;
                    // Stderr is read to its end before waiting, so FFmpeg never blocks on a full
                    // redirected pipe while this thread waits for it to exit.
                    strOutput = errStreamReader.ReadToEnd();

                    // A process still running after 10 seconds is killed; a failed kill is ignored
                    // and parsing goes on with whatever text was read.
                    if (!cmdProcess.WaitForExit(10000))
                    {
                        try
                        {
                            cmdProcess.Kill();
                            cmdProcess.WaitForExit(3000);
                        }
                        catch
                        {
                            // Ignore kill failure
                        }
                    }
                }

                //Duration
                Regex reDuration = new Regex("[D|d]uration:.((\\d|:|\\.)*)");
                Match match = reDuration.Match(strOutput);
                if (match.Success)
                {
                    // For example "00:01:23.45" splits into 00, 01, 23, 45 and yields 0*3600 +
                    // 1*60 + 23 + 0.45 = 83.45.
                    string[] fields = match.Groups[1].Value.Split(new char[] { ':', '.' });
                    if (fields.Length == 4)
                    {
                        int hours = int.Parse(fields[0]);
                        int minutes = int.Parse(fields[1]);
                        int seconds = int.Parse(fields[2]);
                        int hundredths = int.Parse(fields[3]);
                        return (hours * 3600) + (minutes * 60) + seconds + (hundredths / 100.0);
                    }
                }
            }
            catch (Exception)
            {
                // Fall through to default
            }
            return 0;
        }

        /// <summary>
        /// Aims at about 20 frames: a 120 s video gives 20/120 ≈ 0.167 fps, while a 30 s video
        /// would give 0.667 and is capped at 0.34, yielding about 10 frames. Shorter videos
        /// therefore get fewer than 20 frames.
        /// </summary>
        private string GetFFMpegMultipleThumbnailGenerationArguments()
        {
            // Extract ~20 frames from any video via fps=N/duration. If duration is
            // unknown, fall back to ~0.34 fps (one frame per ~3s).
            double fpsOut = 0.34;
            double durationSec = GetVideoDurationSeconds();
            if (durationSec > 0)
            {
                double computed = 20.0 / durationSec;
                fpsOut = Math.Min(0.34, computed);
            }
            string strResult = "-i \"" + InputFile + "\"";
            // Invariant culture keeps the decimal point a dot, so FFmpeg gets "0.34" rather than
            // "0,34" under cultures that use a comma.
            strResult += "  -vf fps=" + fpsOut.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // FFmpeg replaces %d with a running frame number; reading ThumbnailDirectory here
            // creates the folder before FFmpeg writes into it.
            strResult += " \"" + Path.Combine(ThumbnailDirectory, "thumbnail%d.jpg") + "\"";
            return strResult;
        }

        /// <summary>
        /// Returns at once; the work runs on a thread-pool thread and
        /// GenerateMultipleThumbnailsCompleted is raised from the completed handler. An exception
        /// thrown by the work is held by BackgroundWorker, and that handler raises the event
        /// without looking at it.
        /// </summary>
        public void GenerateMultipleThumbnailAsync()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(DoMultipleThumbnailGeneration);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunMultipleGeneratorWorkerCompleted);
            bw.RunWorkerAsync();
        }


        public event GenerateMultipleThumbnailsDelegate GenerateMultipleThumbnailsCompleted;

        /// <summary>
        /// Convenience wrapper with the default 3-second offset; it always returns 0, so the result
        /// carries no success information.
        /// </summary>
        public static int GenerateMultipleThumbnails(string strInputFile, string strOutputDirectory, string strFFMpegEXEPath)
        {
            ThumbnailGenerator tgGenerator = new ThumbnailGenerator(strInputFile, strOutputDirectory)
            {
                FFMpegEXEPath = strFFMpegEXEPath
            };
            tgGenerator.GenerateMultipleThumbnails();
            return 0;
        }

        /// <summary>
        /// Runs the whole job on the calling thread, then raises the completion event on that same
        /// thread; always returns 0.
        /// </summary>
        public int GenerateMultipleThumbnails()
        {
            DoMultipleThumbnailGeneration(null, null);
            if (GenerateMultipleThumbnailsCompleted != null)
            {
                GenerateMultipleThumbnailsCompleted();
            }
            return 0;
        }

        /// <summary>
        /// Shared by the synchronous and BackgroundWorker paths, which is why it takes sender and
        /// event arguments it does not use.
        /// </summary>
        private void DoMultipleThumbnailGeneration(object sender, DoWorkEventArgs e)
        {
            ProcessStartInfo cmdProcessInfo = new ProcessStartInfo(FFMpegEXEPath);
            cmdProcessInfo.UseShellExecute = false;
            cmdProcessInfo.CreateNoWindow = true;
            cmdProcessInfo.Arguments = GetFFMpegMultipleThumbnailGenerationArguments(); ;
            cmdProcessInfo.RedirectStandardError = true;

            using (Process cmdProcess = new Process())
            {
                lock (_processLock)
                {
                    // The process is registered before Start; a Cancel in that gap finds HasExited
                    // throwing, swallows it, and kills nothing.
                    _currentProcess = cmdProcess;
                }
                cmdProcess.StartInfo = cmdProcessInfo;
                cmdProcess.Start();

                StreamReader errStreamReader = cmdProcess.StandardError;
                StreamWriter sw;
                sw = new StreamWriter(LogFile);
                // ReadToEnd returns only when FFmpeg closes stderr, normally at exit. The text
                // goes through the Output setter, which normalises line breaks, before it is
                // logged.
                Output = errStreamReader.ReadToEnd();
                sw.Write(Output);
                sw.Close();

                // Waits up to 10 minutes, after which the process is killed.
                if (!cmdProcess.WaitForExit(600000))
                {
                    try
                    {
                        cmdProcess.Kill();
                        cmdProcess.WaitForExit(3000);
                    }
                    catch
                    {
                        // Ignore kill failure
                    }
                }


                // Cleared under the lock so a later Cancel does not touch a disposed process.
                lock (_processLock)
                {
                    _currentProcess = null;
                }

            }
        }

        /// <summary>
        /// For Seconds = 3 this gives: -itsoffset -4 -i "in" -vcodec mjpeg -vframes 1 -ss 00:00:03
        /// -an -f rawvideo -s 320x240 "out". -itsoffset -4 shifts the input timestamps back four
        /// seconds; -ss placed after the input seeks on the output side; one MJPEG frame at 320x240
        /// with no audio is written.
        /// </summary>
        private string GetFFMpegThumbnailGenerationArguments()
        {
            string strResult = "-itsoffset -4 -i \"" + InputFile + "\"";
            strResult += " -vcodec mjpeg -vframes 1 -ss ";
            // TimeSpan formats as hh:mm:ss, e.g. 75 seconds becomes "00:01:15".
            TimeSpan oTS = new TimeSpan(0, 0, Seconds);
            strResult += oTS.ToString();
            strResult += " -an -f rawvideo -s 320x240 ";

            strResult += " \"" + OutputFile;
            strResult += "\"";
            return strResult;
        }

        /// <summary>
        /// Runs on the calling thread; success is judged only by OutputFile existing afterwards,
        /// not by FFmpeg's exit code.
        /// </summary>
        public bool GenerateThumbnail()
        {
            DoThumbnailGeneration(null, null);
            return File.Exists(OutputFile);
        }

        /// <summary>
        /// Completion is reported through ThumbnailGeneratorFinished from the worker's completed
        /// handler.
        /// </summary>
        public void GenerateThumbnailAsync()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(DoThumbnailGeneration);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunGeneratorWorkerCompleted);
            bw.RunWorkerAsync();
        }

        public delegate void ThumbnailGeneratorFinishedEventHandler(bool bSuccess);
        public delegate void GenerateMultipleThumbnailsDelegate();


        private void DoThumbnailGeneration(object sender, DoWorkEventArgs e)
        {
            ProcessStartInfo cmdProcessInfo = new ProcessStartInfo(FFMpegEXEPath);
            cmdProcessInfo.UseShellExecute = false;
            cmdProcessInfo.CreateNoWindow = true;
            cmdProcessInfo.Arguments = GetFFMpegThumbnailGenerationArguments(); ;
            cmdProcessInfo.RedirectStandardError = true;

            using (Process cmdProcess = new Process())
            {
                lock (_processLock)
                {
                    _currentProcess = cmdProcess;
                }
                cmdProcess.StartInfo = cmdProcessInfo;
                cmdProcess.Start();

                StreamReader errStreamReader = cmdProcess.StandardError;
                StreamWriter sw;
                sw = new StreamWriter(LogFile);
                Output = errStreamReader.ReadToEnd();
                sw.Write(Output);
                sw.Close();

                // Waits up to 5 minutes for the single frame, then kills the process.
                if (!cmdProcess.WaitForExit(300000))
                {
                    try
                    {
                        cmdProcess.Kill();
                        cmdProcess.WaitForExit(3000);
                    }
                    catch
                    {
                        // Ignore kill failure
                    }
                }

                lock (_processLock)
                {
                    _currentProcess = null;
                }
            }
        }

        /// <summary>
        /// Kill any FFmpeg process currently running via this generator.
        /// Idempotent and safe to call from any thread.
        /// </summary>
        public void Cancel()
        {
            // Holding the lock keeps the generation methods from swapping _currentProcess while it
            // is being killed. With no process registered this does nothing. If the process has
            // already exited or was never started, Kill or HasExited throws, and that exception is
            // swallowed.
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

        private string m_strOutput;

        public string Output
        {
            get
            {
                return m_strOutput;
            }
            // Rewrites every "\r\n" and lone "\r" as "\r\n" through a placeholder, so "a\rb\r\nc"
            // becomes "a\r\nb\r\nc"; replacing "\r" directly would turn an existing "\r\n" into
            // "\r\n\n". A lone "\n" is left as it is.
            set
            {
                m_strOutput = value;
                string strNewLineHolder = "xyz123";
                m_strOutput = m_strOutput.Replace("\r\n", strNewLineHolder);
                m_strOutput = m_strOutput.Replace("\r", strNewLineHolder);
                m_strOutput = m_strOutput.Replace(strNewLineHolder, "\r\n");
            }
        }


        public event ThumbnailGeneratorFinishedEventHandler ThumbnailGeneratorFinished;

        private void bw_RunGeneratorWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This is raised for the single async run and checks the single OutputFile.
            if (ThumbnailGeneratorFinished != null)
            {

                // BackgroundWorker raises this on the context that was current when the worker
                // started, so a caller on a UI thread receives it there; success is again only the
                // file's existence.
                ThumbnailGeneratorFinished(File.Exists(OutputFile));

            }
        }

        /// <summary>
        /// Raises the multi-frame completion event without any success flag or error details.
        /// </summary>
        private void bw_RunMultipleGeneratorWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (GenerateMultipleThumbnailsCompleted != null)
            {
                GenerateMultipleThumbnailsCompleted();
            }
        }
    }
}
