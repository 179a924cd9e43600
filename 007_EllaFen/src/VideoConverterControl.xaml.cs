/*
 * Runs a video conversion panel. Setting SourceFilePath builds a VideoEditorViewModel, shows the
 * source name and size, and derives the output path by appending "_converted.mp4". A convert click
 * starts an FFMPEGUtilsWrapper run whose progress lines are logged and re-raised. Its finish
 * callback makes a thumbnail, stops the spinning image, then on the dispatcher either refreshes
 * the output fields or shows the error before raising ConversionFinished. Control updates from
 * these callbacks are queued with BeginInvoke so they can be called from any thread, and
 * ButtonClicked hands some clicks to the host.
 */
using FFMpegUtils;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Path = System.IO.Path;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for VideoConverterControl.xaml
    /// </summary>
    /// 

    public partial class VideoConverterControl : UserControl, INotifyPropertyChanged
    {


        /// <summary>
        /// Backing store for ConvertedFilePath; assign through the property so the output fields
        /// stay in step with it.
        /// </summary>
        private String _strConvertedFilePath;

        /// <summary>
        /// Matches a routed click handler so the original sender and arguments pass to the host
        /// unchanged.
        /// </summary>
        public delegate void ButtonEventHandler(Object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;

        public event ConversionFinishedDelegate ConversionFinished;
        public event ConversionProgressDelegate ConversionProgress;
        /// <summary>
        /// On failure strOutput carries the error text that is also shown in txtError.
        /// </summary>
        public delegate void ConversionFinishedDelegate(Boolean bSuccess, String strOutput, TimeSpan Duration);
        /// <summary>
        /// Raised with each progress line on the thread the wrapper calls back on, without
        /// dispatching.
        /// </summary>
        public delegate void ConversionProgressDelegate(String strOutput);

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);

            }
        }

        /// <summary>
        /// Shared by every AnimateGraphic call: one three-second turn from 360 down to 0 degrees,
        /// so the image spins counter-clockwise; RepeatBehavior is set when the spin starts.
        /// </summary>
        DoubleAnimation da = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(3)));
        /// <summary>
        /// The same transform is reused, so stopping its animation stops whatever spin was started
        /// earlier.
        /// </summary>
        RotateTransform rt = new RotateTransform();

        public VideoConverterControl()
        {
            InitializeComponent();
            InitFFMpegTestWindow();

        }

        public String ConvertedFilePath
        {
            get { return _strConvertedFilePath; }
            // Null or empty is stored but returns before any control changes or PropertyChanged.
            // An existing file fills name, preview and size and shows PlayButton; a missing file
            // blanks name and size and hides PlayButton but leaves RotatingImage as it is.
            set
            {
                _strConvertedFilePath = value;
                if (string.IsNullOrEmpty(value))
                    return;
                FileInfo file = new FileInfo(value);
                if (file.Exists)
                {
                    txtConvertedFileName.Text = ConvertedFilePath;
                    ConvertedVideoProperties.VideoSource = value;
                    txtConvertedFileSize.Text = VideoOptions.GetFileSizeString(file.Length);
                    PlayButton.Visibility = Visibility.Visible;
                    RotatingImage.Visibility = Visibility.Hidden;

                }
                else
                {
                    txtConvertedFileSize.Text = txtConvertedFileName.Text = string.Empty;
                    PlayButton.Visibility = Visibility.Hidden;

                }
                if (PropertyChanged != null)
                {
                    // The sender is the text box, not this control, with property name "Text".
                    PropertyChanged(txtConvertedFileName, new PropertyChangedEventArgs("Text"));
                }

            }
        }

        VideoEditorViewModel viewModel;
        public VideoEditorViewModel ViewModel
        {
            get
            {
                // Lazily adopts DataContext when it is a VideoEditorViewModel; otherwise it stays
                // null and SourceFilePath's getter throws NullReferenceException.
                if (viewModel == null)
                    viewModel = DataContext as VideoEditorViewModel;
                return viewModel;
            }
            set
            {
                viewModel = value;
                // Setting DataContext lets XAML bindings pick up the new model.
                DataContext = viewModel;
            }

        }

        public String SourceFilePath
        {
            get
            {
                return ViewModel.FilePath;
            }
            set
            {
                // Each assignment replaces the view model, dropping any state held by the previous
                // one.
                ViewModel = new VideoEditorViewModel(value);

                txtSourceFileName.Text = value;
                OriginalVideoProperties.VideoSource = value;
                FileInfo file = new FileInfo(value);
                // When the file is missing, the previous size text is left in place.
                if (file.Exists)
                {
                    txtSourceFileSize.Text = VideoOptions.GetFileSizeString(file.Length);
                }
                // For "clip.avi" this gives "clip.avi_converted.mp4"; the setter only fills the
                // output fields if that file already exists.
                ConvertedFilePath = GetConversionFileName(value);
            }
        }

        String GetDirectory(String strFile)
        {
            return Path.GetDirectoryName(strFile);
        }

        void ConvertUsingFFMpegUtils()
        {
            AnimateGraphic(true);

            // Same name GetConversionFileName builds, so the finish handler's ConvertedFilePath
            // points at this output; txtCmdLine supplies the user's options.
            String strNewFile = SourceFilePath + "_converted.mp4";
            // A new wrapper per run, so these handlers are attached only to this run's events.
            FFMPEGUtilsWrapper converter = new FFMPEGUtilsWrapper();
            converter.ConversionProgress += converter_ConversionProgress;
            converter.ConversionFinished += converter_ConversionFinished;
            converter.ConvertFile(SourceFilePath, strNewFile, txtCmdLine.Text);

        }



        void converter_ConversionProgress(String strOutput)
        {
            if (ConversionProgress != null)
                ConversionProgress(strOutput);
            LogEntry(strOutput);
        }

        void converter_ConversionFinished(Boolean bSuccess, String strOutput, TimeSpan Duration)
        {
            // Runs on the converted path even when bSuccess is false; null and 3 are passed as
            // given.
            FFMPEGUtilsWrapper.GenerateThumbnail(ConvertedFilePath, null, 3);
            // Logs the converter's output text after the thumbnail call has been made on the
            // converted file. On success this text is not the converted file path; that path comes from
            // ConvertedFilePath.
            LogEntry(strOutput);
            LogEntry(Duration.ToString());
            // Stopping the spin and showing PlayButton are queued before the outcome action, so at
            // equal priority they run first.
            AnimateGraphic(false);
            ShowPlayAttachRevertButtons();
            System.Action ca = delegate
            {
                if (!bSuccess)
                {
                    txtError.Text = strOutput;
                }
                else
                {
                    // Reassigning reruns the setter now that the file exists, refilling name,
                    // size, preview and PlayButton.
                    ConvertedFilePath = ConvertedFilePath;
                    RotatingImage.Visibility = Visibility.Hidden;
                }
                if (ConversionFinished != null)
                    ConversionFinished(bSuccess, strOutput, Duration);

            };
            // The outcome and ConversionFinished run on the UI thread, so subscribers can touch
            // controls.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);

        }

        void LogEntry(String strEntry, System.Object o)
        {
            // strEntry is a format string with {0}; a malformed placeholder makes String.Format
            // throw FormatException.
            String strLog = String.Format(strEntry, o);
            LogEntry(strLog);
        }

        void LogEntry(String strEntry)
        {
            System.Action ca = delegate
            {
                try
                {

                    // Inserting at index 0 keeps the newest entry on top; any exception is
                    // swallowed so logging never breaks a conversion callback.
                    ProgressListBox.Items.Insert(0, strEntry);
                }
                catch (Exception) { }
            };
            ProgressListBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);
            // The console write happens at once, before the queued list insert runs.
            Console.Write(strEntry + " ");
        }

        private void ShowPlayAttachRevertButtons(Boolean bShow = true)
        {
            System.Action ca = delegate
            {
                // Default true shows PlayButton; false hides it.
                if (bShow) { PlayButton.Visibility = Visibility.Visible; }
                else
                {
                    PlayButton.Visibility = Visibility.Hidden;

                }
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);

        }

        void SetProgressBar(Double value)
        {
            System.Action ca = delegate
            {
                // Queued so the bar can be set from a non-UI thread.
                progressBar.Value = value;
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);

        }

        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }

        static public string GetConversionFileName(String strSourceFile)
        {
            // Appends a suffix instead of replacing the extension, so the source extension stays
            // in the name.
            return strSourceFile + "_converted.mp4";
        }

        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            ConvertUsingFFMpegUtils();

        }
        public void InitFFMpegTestWindow()
        {
            InitializeComponent();
            // Clears the file box and fixes the output format text to "mp4".
            txtFileName.Text = "";

            txtOutputVideoFormat.Text = "mp4";
        }

        private string GetFileNameFromOpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = @"C:\Photos from 2010\Great Video\";
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            // Cancel returns an empty string, which callers must check.
            return "";
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
        }

        public Boolean ValidateFileNames()
        {
            // Checks the source first, so no overwrite prompt appears for a missing source.
            if (!File.Exists(SourceFilePath))
            {
                MessageWindow.ShowMessageWindow(this, SourceFilePath + " does not exist.\r\n\r\nCannot continue.", "File not found");
                return false;
            }
            if (File.Exists(ConvertedFilePath))
            {
                // Declining keeps the existing file and returns false; accepting deletes it now so
                // the next run writes a new file.
                if (MessageWindow.ShowMessageWindow(this, ConvertedFilePath + " exists.  Overwrite?",
                    "Overwrite existing file?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
                try
                {
                    File.Delete(ConvertedFilePath);
                }
                catch (Exception ee)
                {
                    // A failed delete is reported and stops the check instead of leaving the old
                    // file in place.
                    MessageWindow.ShowMessageWindow(this, ee.Message, "Can not continue");
                    return false;
                }

            }
            return true;
        }


        void Converter_ConversionProgress(String strOutput)
        {
            // Same top-insert as LogEntry but without console output, queued on this control's
            // Dispatcher.
            System.Action ca = delegate
            {
                try
                {
                    ProgressListBox.Items.Insert(0, strOutput);
                }
                catch (Exception) { }
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

        }



        void AnimateGraphic(Boolean bRotate)
        {
            System.Action ca = delegate
            {
                try
                {
                    // True shows the image, spins it forever around its centre and hides
                    // PlayButton; false only stops the spin, and callers hide the image.
                    if (bRotate)
                    {
                        RotatingImage.Visibility = Visibility.Visible;
                        RotatingImage.RenderTransform = rt;
                        RotatingImage.RenderTransformOrigin = new Point(.5, .5);

                        da.RepeatBehavior = RepeatBehavior.Forever;
                        rt.BeginAnimation(RotateTransform.AngleProperty, da);
                        PlayButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // Passing null clears the animation, so the angle falls back to its base
                        // value.
                        rt.BeginAnimation(RotateTransform.AngleProperty, null);
                    }
                }
                catch (Exception) { }
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ca);


        }

        private void btnGenerateThumbnail_Click(object sender, RoutedEventArgs e)
        {

        }

        void generator_ThumbnailGeneratorFinished(bool bSuccess)
        {
            // Shows the flag as "True" or "False".
            MessageBox.Show(bSuccess.ToString());
        }
        static public string GetEXEPath()
        {
            // Full path of the running process's main module, not the working directory.
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        static public string GetImagePath(String strImageFileName)
        {
            // With root "C:\x" and "logo.png" this gives "C:\x\Images\logo.png".
            return GetRootApplicationPath() + "\\Images\\" + strImageFileName;
        }
        static public string GetAppPath()
        {
            return Path.GetDirectoryName(GetEXEPath());
        }

        static public string GetRootApplicationPath()
        {
            String strPath = GetAppPath();

            // Cuts the last three segments: "C:\a\b\c\d" becomes "C:\a". With fewer than three
            // backslashes LastIndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
            for (int i = 0; i < 3; i++)
            {
                int nPos = strPath.LastIndexOf(@"\");
                strPath = strPath.Substring(0, nPos);
            }
            return strPath;
        }



        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        private void FFMPEGInfo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the ffmpeg documentation page through the shell's default handler.
            Process.Start("https://ffmpeg.org/ffmpeg.html");

        }

        private void QuickConvertButton_Click(object sender, RoutedEventArgs e)
        {
            // Same conversion path as Convert_Click.
            ConvertUsingFFMpegUtils();

        }

        private void LearnMoreAboutFFMpeg_Click(object sender, RoutedEventArgs e)
        {
            // Forwarded like Button_Click so the host decides what to do.
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }
    }
}
