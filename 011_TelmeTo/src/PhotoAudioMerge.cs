using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace TelmeTo
{
    public class PhotoAudioMerge
    {
        private string PhotoInputFile;
        private string AudioInputFile;
        private string OutputFile;
        private string LogFile;
        private bool _mergeSucceeded;
        public PhotoAudioMerge(string strPhotoInputFile, string strAudioInputFile, string strOutputFile)
        {
            PhotoInputFile = strPhotoInputFile;
            AudioInputFile = strAudioInputFile;
            OutputFile = strOutputFile;
            LogFile = DeriveLogFile();
        }
        /// <summary>
        /// Assumes OutputFile ends in a dot plus a three-letter extension, so "out.mp4" becomes
        /// "out.log". A path shorter than four characters throws.
        /// </summary>
        public string DeriveLogFile()
        {
            return OutputFile.Substring(0, OutputFile.Length - 4) + ".log";
        }

        public string FFMpegEXEPath { get; set; }

        /// <summary>
        /// Wraps the value in double quotes and backslash-escapes any inner quotes. A null value
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        private string GetFFMpegMergeArguments()
        {
            // ffmpeg -loop 1 -i image.jpg -i audio.mp3 -c:v libx264 -tune stillimage -c:a aac -b:a 192k -pix_fmt yuv420p -shortest output.mp4
            // ffmpeg -loop 1 -i image.jpg -i audio.mp3 -c:v libx264 -tune stillimage -c:a aac -b:a 192k -pix_fmt yuv420p -shortest -vf "crop=trunc(iw/2)*2:trunc(ih/2)*2" output.mp4
            String Args = "-y -loop 1 -i " + QuoteArgument(PhotoInputFile) + " -i " + QuoteArgument(AudioInputFile) + " -c:v libx264 -tune stillimage -c:a aac -b:a 192k -pix_fmt yuv420p -shortest -vf \"crop=trunc(iw/2)*2:trunc(ih/2)*2\" " + QuoteArgument(OutputFile);
            // -loop 1 repeats the still image without end, so -shortest stops the video when the
            // audio ends. The crop trims width and height down to even numbers, which yuv420p
            // requires; for example 1001x751 becomes 1000x750.
            return Args;
        }
        /// <summary>
        /// Runs the encoder synchronously on the calling thread. Success needs a clean exit and the
        /// output file afterwards.
        /// </summary>
        public bool MergeFiles()
        {
            DoMerge(null, null);
            return _mergeSucceeded && File.Exists(OutputFile);
         }

        private void DoMerge(object sender, DoWorkEventArgs e)
        {
            _mergeSucceeded = false;
           

            var ffInfo = new ProcessStartInfo(FFMpegEXEPath);
            ffInfo.UseShellExecute = false;
            ffInfo.CreateNoWindow = true;
            ffInfo.Arguments = GetFFMpegMergeArguments();
            ffInfo.RedirectStandardError = true;

            using (var ff = new Process()) {
                // run process
                ff.StartInfo = ffInfo;
                ff.Start();

                // manage output
                var outputReader = ff.StandardError;
                // Creating the writer overwrites any earlier log for the same output.
                var outputWriter = new StreamWriter(LogFile);
                // All of stderr is read before WaitForExit, so the encoder cannot stall on a full
                // pipe. ReadToEnd returns only when the process closes stderr.
                Output = outputReader.ReadToEnd();

                // The log holds the command-line arguments, a "---" separator, then the encoder's
                // stderr.
                outputWriter.Write(ffInfo.Arguments);
                outputWriter.WriteLine("---");
                outputWriter.Write(Output);
                outputWriter.Close();

                // wait for exit (one hour timeout)
                var exited = ff.WaitForExit(1000 * 3600);

                // Kill job if timeout exceeded
                if (!exited) {
                    try {
                        ff.Kill();
                        ff.WaitForExit(1000 * 3);
                        return;
                       
                    } catch {
                        // ignored
                        return;
                    }
                    
                }
                _mergeSucceeded = ff.ExitCode == 0;
            }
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
                m_strOutput = value;
                // Need to get rid of carriage returns that FFMpeg puts into its output, so that we have a properly formatted string
                String StrCR = "xyz123";
                m_strOutput = m_strOutput.Replace("\r\n", StrCR);
                m_strOutput = m_strOutput.Replace("\r", StrCR);
                m_strOutput = m_strOutput.Replace(StrCR, "\r\n");

            }

        }


        public void LaunchLogFile()
        {
            String StrPath = DeriveLogFile();
            if (File.Exists(StrPath))
            {
                Process.Start(StrPath);

            }

        }

    }
}
