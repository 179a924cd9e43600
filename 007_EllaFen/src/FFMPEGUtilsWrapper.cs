/*
 * Wraps an external ffmpeg executable for the app's media jobs: converting a video through the
 * FFMpegUtils VideoConverter, probing an input file, grabbing a thumbnail, merging a still photo
 * with an audio track into a video, and turning a WebP image into PNG. Every path takes the
 * executable from the static FFMpegPath, so it must be set before any call. ConvertFile keeps the
 * converter it starts so CancelConversion can reach it, and relays that converter's progress and
 * finish events through this class's own events. The nested PhotoAudioMerge runs ffmpeg itself,
 * either blocking or on a BackgroundWorker, and logs the command line and ffmpeg's stderr next to
 * the output.
 */
using System;
using System.Text;
using FFMpegUtils;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

namespace EllaFen
{
    public class FFMPEGUtilsWrapper
    {
        /// <summary>
        /// Shared by all instances and the static helpers; ConvertFile and ConvertWebPToPng check
        /// that it names an existing file, while GetFileInfo and GenerateThumbnail pass it on
        /// unchecked.
        /// </summary>
        public static string FFMpegPath { get; set; }
        /// <summary>
        /// Only the most recent converter is kept, so after a second ConvertFile call
        /// CancelConversion reaches just the newer one.
        /// </summary>
        VideoConverter _activeConverter = null;

        public bool ConvertFile( string strVideoFileIn, string strVideoFileOut,string strConversionParameters=null )
        {
            // True only means no exception was thrown before Convert returned; the encode's own
            // result reaches callers through ConversionFinished. A null FFMpegPath makes the
            // FileInfo constructor throw, which lands in the catch and gives false.
            try
            {
                FileInfo info = new FileInfo( FFMpegPath );
                if( !info.Exists )
                {
                    string str = "FFMpeg.exe not found: " + FFMpegPath;
                    return false;
                }

                VideoConverter converter = new VideoConverter( strVideoFileIn, strVideoFileOut, strConversionParameters );
                converter.FFMpegEXEPath = FFMpegPath;
                // Handlers are attached before Convert runs, so notifications raised during the
                // conversion reach them.
                converter.ConversionProgress += new VideoConverter.ConversionProgressEventHandler( Converter_ConversionProgress );
                converter.ConversionFinished += new VideoConverter.ConversionFinishedEventHandler( Converter_ConversionFinished );
                _activeConverter = converter;
                converter.Convert();
                return true;
            }

            catch( Exception ex )
            {
                return false;
            }
        }

        public void CancelConversion()
        {
            try
            {
                // Does nothing when no conversion was started, and any exception from Cancel is
                // swallowed.
                _activeConverter?.Cancel();
            }
            catch
            {

            }
        }

        public delegate void ConversionFinishedDelegate( bool bSuccess, string strOutput, TimeSpan Duration );

        public event ConversionFinishedDelegate ConversionFinished;

        /// <summary>
        /// Relays to this class's subscribers; with none attached the notification is dropped.
        /// </summary>
        private void Converter_ConversionFinished( bool bSuccess, string strOutput, TimeSpan Duration )
        {
            ConversionFinished?.Invoke( bSuccess, strOutput, Duration );
        }

        public delegate void ConversionProgressDelegate( string strOutput );

        public event ConversionProgressDelegate ConversionProgress;
        private void Converter_ConversionProgress( string strOutput )
        {
            ConversionProgress?.Invoke( strOutput );
        }

        public VideoConverter.VideoInfo GetFileInfo( string file )
        {
            VideoConverter converter = new VideoConverter( file, null, null );
            converter.FFMpegEXEPath = FFMpegPath;
            return converter.GetInputFileInfo();
        }

        public static bool GenerateThumbnail( string strSource, string strThumbnailFile=null, int nSeconds=3 )
        {
            // The default name is appended to the full source name, so clip.mp4 gets
            // clip.mp4_thumbnail.jpg beside it.
            if( string.IsNullOrEmpty( strThumbnailFile ) )
                strThumbnailFile = strSource + "_thumbnail.jpg";

            ThumbnailGenerator ggg = new ThumbnailGenerator( strSource, strThumbnailFile, nSeconds );
            ggg.FFMpegEXEPath = FFMpegPath;
            return ggg.GenerateThumbnail();
        }

        public class PhotoAudioMerge
        {
            string PhotoInputFile = null;
            string AudioInputFile = null;
            string OutputFile = null;
            string LogFile = null;
            bool MergeSucceeded = false;

            public delegate void ThumbnailGeneratorFinishedEventHandler( bool bSuccess );
            public event ThumbnailGeneratorFinishedEventHandler ThumbnailGeneratorFinished;

            public PhotoAudioMerge( string strPhotoInputFile, string strAudioInputFile, string strOutputFile )
            {
                PhotoInputFile = strPhotoInputFile;
                AudioInputFile = strAudioInputFile;
                OutputFile = strOutputFile;
                LogFile = DeriveLogFile();
            }

            /// <summary>
            /// Swaps the last four characters for .log, so out.mp4 gives out.log; it assumes a
            /// three-letter extension and throws if OutputFile is shorter than four characters.
            /// </summary>
            public string DeriveLogFile()
            {
                return OutputFile.Substring( 0, OutputFile.Length - 4 ) + ".log";
            }

            string m_FFMpegEXEPath;
            public string FFMpegEXEPath
            {
                get
                {
                    return m_FFMpegEXEPath;
                }
                set
                {
                    m_FFMpegEXEPath = value;
                }
            }

            private string GetFFMpegMergeArguments()
            {

                // -loop 1 repeats the single image and -shortest ends the video when the audio
                // ends. The crop trims an odd width or height to an even one, which yuv420p H.264
                // needs, so 1001x751 becomes 1000x750. -y overwrites an existing output.
                return $@"-y -loop 1 -i ""{PhotoInputFile}"" -i ""{AudioInputFile}"" " +
                               $@"-c:v libx264 -tune stillimage -c:a aac -b:a 192k " +
                               $@"-pix_fmt yuv420p -shortest " +
                               $@"-vf ""crop=trunc(iw/2)*2:trunc(ih/2)*2"" ""{OutputFile}""";
            }

            /// <summary>
            /// Runs the merge on a worker thread and raises ThumbnailGeneratorFinished when done,
            /// with true only if the encoder exited cleanly and the output file exists.
            /// </summary>
            public void DoMergeAsync()
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler( DoMerge );
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler( bw_RunGeneratorWorkerCompleted );
                bw.RunWorkerAsync();
            }

            /// <summary>
            /// Success needs a clean exit of the encoder and the output file.
            /// </summary>
            public bool MergeFiles()    // create the file synchronously
            {
                // DoMerge ignores its arguments, so passing nulls runs it on the calling thread
                // and blocks until ffmpeg finishes.
                DoMerge( null, null );
                return MergeSucceeded && File.Exists( OutputFile );
            }

            private void DoMerge( object sender, DoWorkEventArgs e )
            {
                // Reset first, so an exception or timeout later in this run leaves the result
                // false instead of a previous run's value.
                MergeSucceeded = false;
                ProcessStartInfo psi = new ProcessStartInfo( FFMpegEXEPath );
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.Arguments = GetFFMpegMergeArguments();
                psi.RedirectStandardError = true;

                using( Process proc = new Process() )
                {
                    proc.StartInfo = psi;
                    proc.Start();
                    // Only stderr is redirected, because ffmpeg writes its log there. Reading it
                    // to the end blocks until ffmpeg closes the stream, so the wait below normally
                    // returns at once.
                    StreamReader sr = proc.StandardError;
                    // The log holds the argument line, a --- separator and the normalized stderr
                    // text, and each run overwrites it.
                    StreamWriter logwriter = new StreamWriter( LogFile );
                    Output = sr.ReadToEnd();
                    logwriter.Write( psi.Arguments );
                    logwriter.WriteLine( "---" );
                    logwriter.Write( Output );
                    logwriter.Close();

                    // Gives ffmpeg up to one hour (3,600,000 ms). On timeout it is killed and
                    // MergeSucceeded stays false; otherwise exit code 0 counts as success.
                    if( !proc.WaitForExit( 3600_000 ) )
                    {
                        try
                        {
                            proc.Kill();
                            proc.WaitForExit( 3000 );
                        }
                        catch
                        {

                        }
                    }
                    else
                        MergeSucceeded = proc.ExitCode == 0;
                }
            }

            public string Output
            {
                get
                {
                    return m_strOutput;
                }

                set
                {
                    m_strOutput = value;
                    string strNewLineHolder = "xyz123";
                    // Turns every line break into CRLF without doubling existing ones. CRLF is
                    // first parked as a placeholder, then lone CRs are replaced too, so a\rb\r\nc
                    // becomes a\r\nb\r\nc.
                    m_strOutput = m_strOutput.Replace( "\r\n", strNewLineHolder );
                    m_strOutput = m_strOutput.Replace( "\r", strNewLineHolder );
                    m_strOutput = m_strOutput.Replace( strNewLineHolder, "\r\n" );
                }
            }

            string m_strOutput = null;

            void bw_RunGeneratorWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
            {
                // Applies the same test as MergeFiles, so an exception on the worker, which leaves
                // MergeSucceeded false, is reported as false.
                if( ThumbnailGeneratorFinished != null )
                    ThumbnailGeneratorFinished( MergeSucceeded && File.Exists( OutputFile ) );
            }

            public void LaunchLogFile()
            {
                // Does nothing when no merge has written the log yet.
                string strLogFile = DeriveLogFile();

                if( File.Exists( strLogFile ) )
                {
                    Process.Start( strLogFile );
                }
            }
        }

        public static bool ConvertWebPToPng( string inputWebP, string outputPng )
        {
            if( string.IsNullOrEmpty( FFMpegPath ) || !File.Exists( FFMpegPath ) )
                return false;
            try
            {
                var psi = new ProcessStartInfo( FFMpegPath );
                psi.Arguments = "-i \"" + inputWebP + "\" -y \"" + outputPng + "\"";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardError = true;

                using( var proc = Process.Start( psi ) )
                {
                    proc.StandardError.ReadToEnd(); // drain stderr
                    // Each image gets ten seconds, and a process still running after that is
                    // killed. The result depends only on whether the PNG exists afterwards, not on
                    // ffmpeg's exit code.
                    if( !proc.WaitForExit( 10000 ) )
                    {
                        try { proc.Kill(); proc.WaitForExit( 3000 ); }
                        catch { }
                    }
                }

                return File.Exists( outputPng );
            }
            catch
            {
                return false;
            }
        }
    }
}
