/*
 * Drives a trim and split editor for one video: a two-thumb range slider and paired star-sized
 * grid columns show which parts will be kept or deleted, and the chosen ranges are turned into cut
 * start and length values in seconds. Most changes go through the same path: a new playback
 * position, a finished drag, Swap, Split, Cancel or a reset calls SetMode, which recolours the
 * grids, stores the option (which recomputes the cuts) and then calls ResizeGrids. ResizeGrids
 * recomputes the cuts again to get the status text and resizes the columns. Cut or OK freezes the
 * position by setting _Splitting, builds two output paths next to the source, and leaves
 * SetPercentage to report progress on the UI thread and raise Split as each clip finishes.
 */
using FFMpegUtils;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for VideoSplitterControl.xaml
    /// </summary>
    public partial class VideoSplitterControl : UserControl, INotifyPropertyChanged
    {
        private VideoEditorViewModel viewModel;

        /// <summary>
        /// Playing only hides the splitter. The three other values pick which side of the lower
        /// thumb is deleted, or keep both halves around it.
        /// </summary>
        private enum Mode
        {
            Playing,
            DeleteLeft,
            DeleteRight,
            KeepBoth
        }

        private Mode CurrentMode;
        private double _VideoLength = 0f;
        /// <summary>
        /// Exposed only through IsMediaPlaying, whose setter also switches the play/pause and
        /// overlay visibility.
        /// </summary>
        public bool _IsMediaPlaying = false;
        private double _PlayerPosition = 0f;
        /// <summary>
        /// Set by SplitVideo and cleared only by SetDefaults; while true, the PlayerPosition setter
        /// ignores new values.
        /// </summary>
        private bool _Splitting = false;

        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Propogates the PropertyChanged event
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);

            }
        }

        private Mode _CurrentSplitterOption = Mode.DeleteLeft;

        public VideoSplitterControl()
        {
            InitializeComponent();
            SetDefaults();
        }

        /// <summary>
        /// Returns the control to its first state: no cuts, the slider across the full range,
        /// progress bars hidden and all option buttons shown. The slider is reset before SetMode so
        /// that ResizeGrids sees UpperValue 1.0 and collapses the right splitter. When the control
        /// is built, VideoLength is still 0, so ResizeGrids sets LowerValue to 0/0 = NaN.
        /// SetCutParameters then falls back to PlayerPosition.
        /// </summary>
        public void SetDefaults()
        {
            this.cut1start = this.cut1length = this.cut2start = this.cut2length = 0;
            this.cut1executed = this.cut2executed = false;
            this.Cut1.Text = this.Cut2.Text = string.Empty;
            this.Slider.UpperValue = 1.0f;
            this.Slider.LowerValue = 0.0f;
            this.Clip1ProgressBar.Visibility = this.Clip2ProgressBar.Visibility = Visibility.Collapsed;
            this.CutButton.Visibility = this.SwapButton.Visibility = this.SplitButton.Visibility = this.SplitterOptions.Visibility = Visibility.Visible;
            // default fase
            SetMode(Mode.DeleteLeft);
            this._bLeftSliderDecoupled = false;
            this._Splitting = false;
            
            // Unlike Slider_DragCompleted, this passes the position and length values rather than
            // the slider fractions.
            if (this.SlidersChanged != null)
                this.SlidersChanged(this.PlayerPosition, this.VideoLength);
        }

        public VideoEditorViewModel ViewModel
        {
            get
            {
                // Lazily adopts a VideoEditorViewModel that was set as DataContext elsewhere, for
                // example from XAML; any other DataContext type leaves it null.
                if (this.viewModel == null)
                    this.ViewModel = this.DataContext as VideoEditorViewModel;
                return this.viewModel;
            }

            set
            {
                this.viewModel = value;
                this.DataContext = this.viewModel;
            }
        }

        public String SourceFilePath
        {
            get { return this.ViewModel.FilePath; }
            // The reset runs before the new model is created, so the old cuts and slider positions
            // never apply to the new file.
            set {                this.SetDefaults();
                this.ViewModel = new VideoEditorViewModel(value);
            }
        }

        public string StatusMessage
        {
            get { return this.txtStatusMessage.Text;  }
            set { this.txtStatusMessage.Text = value; }
        }


        private void Swap_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Toggles which side is deleted: DeleteLeft becomes DeleteRight, and both DeleteRight and
        /// KeepBoth go back to DeleteLeft. Playing matches no case and stays unchanged.
        /// </summary>
        private void Swap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            switch (this.CurrentSplitterOption)
            {
                case Mode.DeleteLeft:
                    this.SetMode(Mode.DeleteRight);
                    break;
                case Mode.DeleteRight:
                case Mode.KeepBoth:
                    this.SetMode(Mode.DeleteLeft);
                    break;
            }
        }

        private Mode CurrentSplitterOption
        {
            get { return this._CurrentSplitterOption; }
            // SetCutParameters runs with the new mode before the field is stored, so the cut
            // values and labels are always current when the option changes.
            set
            {
                this.SetCutParameters(value);
                this._CurrentSplitterOption = value;
            } 
        }
        /// <summary>
        /// Applies a mode to the colour grids and labels, then stores it and resizes. Playing
        /// returns early, so it keeps the previous CurrentSplitterOption and skips the resize.
        /// </summary>
        private void SetMode(Mode mode)
        {
            this.CurrentMode = mode;
            Visibility splitVisibility = Visibility.Visible;
            switch (mode)
            {   case Mode.Playing:
                    Splitter.Visibility = Visibility.Collapsed;
                    return;
                case Mode.DeleteLeft:
                    LeftColorGrid.Background = DeleteColorGrid.Background;
                    RightColorGrid.Background = KeepColorGrid.Background;
                    LeftDelete.Visibility = Visibility.Visible;
                    LeftKeep.Visibility = Visibility.Collapsed;
                    RightKeep.Visibility = Visibility.Visible;
                    RightDelete.Visibility = Visibility.Collapsed;
                    RightLeftColorGrid.Background = Brushes.Transparent;
                    // The area beyond the upper thumb copies the left area's colour, which was
                    // just set to the delete colour, so both outer ends show as deleted and the
                    // middle is kept.
                    RightRightColorGrid.Background = LeftColorGrid.Background;
                    RightLeftDelete.Visibility = Visibility.Collapsed;
                    RightLeftKeep.Visibility = Visibility.Visible;
                    RightRightKeep.Visibility = Visibility.Collapsed;
                    RightRightDelete.Visibility = Visibility.Visible;
                    this.Splitter.Visibility = splitVisibility;
                    break;
                case Mode.DeleteRight:
                    RightColorGrid.Background = DeleteColorGrid.Background;
                    LeftColorGrid.Background = KeepColorGrid.Background;
                    LeftDelete.Visibility = Visibility.Collapsed;
                    LeftKeep.Visibility = Visibility.Visible;
                    RightKeep.Visibility = Visibility.Collapsed;
                    RightDelete.Visibility = Visibility.Visible;
                    RightLeftColorGrid.Background = Brushes.Transparent;
                    // Here LeftColorGrid was just set to the keep colour, so the area beyond the
                    // upper thumb shows as kept, like the start.
                    RightRightColorGrid.Background = LeftColorGrid.Background;
                    RightLeftDelete.Visibility = Visibility.Visible;
                    RightLeftKeep.Visibility = Visibility.Collapsed;
                    RightRightKeep.Visibility = Visibility.Visible;
                    RightRightDelete.Visibility = Visibility.Collapsed;
                    this.Splitter.Visibility = splitVisibility;
                    break;
                // The RightLeft and RightRight grids are not touched here, so they keep whatever a
                // previous mode left.
                case Mode.KeepBoth:
                    LeftColorGrid.Background = KeepColorGrid.Background;
                    RightColorGrid.Background = KeepColorGrid.Background;
                    LeftDelete.Visibility = Visibility.Collapsed;
                    LeftKeep.Visibility = Visibility.Visible;
                    RightKeep.Visibility = Visibility.Visible;
                    RightDelete.Visibility = Visibility.Collapsed;
                    this.Splitter.Visibility = splitVisibility;
                    break;
            }
            this.CurrentSplitterOption = mode;
            this.ResizeGrids();
        }
        public double VideoLength { 
            get { return this._VideoLength; }
            set { this._VideoLength = value; } 
        }
        public bool IsMediaPlaying
        {
            get
            {
                return _IsMediaPlaying;
            }
            set
            {
                _IsMediaPlaying = value;
                // While playing, the dark overlay and splitter controls are hidden. On pause,
                // SetSliderVisiblity shows the splitter controls again only if a thumb has been
                // moved off its default.
                if (value)
                {
                    this.Darkener.Visibility = Visibility.Collapsed;
                    this.SplitterControls.Visibility = Visibility.Hidden;
                    this.PlayButton.Visibility = Visibility.Hidden;
                    this.PauseButton.Visibility = Visibility.Visible;
                }
                else 
                {
                    this.Darkener.Visibility = Visibility.Visible;
                    this.SetSliderVisiblity();
                    this.PlayButton.Visibility = Visibility.Visible;
                    this.PauseButton.Visibility = Visibility.Hidden;
                }
            }

        }
        public double PlayerPosition
        {
            get
            {
                return this._PlayerPosition;
            }
            set
            {
                if (!this._Splitting)
                {
                    // The new value is stored before SetMode, so the layout it builds uses it.
                    this._PlayerPosition = value;
                    this.SetMode(CurrentSplitterOption);
                }
            }
        }
        /// <summary>
        /// Converts seconds into the slider fraction and column weights. Example: position 30,
        /// length 120, not decoupled gives LowerValue 0.25, LeftCol 30* and RightCol 90*. An
        /// UpperValue of 0.75 gives RightLeftCol 0.75* and RightRightCol 0.25*.
        /// </summary>
        private void ResizeGrids()
        {
            double width = this._PlayerPosition;
            double totalWidth = this._VideoLength;

            StatusMessage = this.SetCutParameters(this.CurrentMode);
            // Once the user has dragged the lower thumb, it keeps its own fraction instead of
            // following playback.
            if (this._bLeftSliderDecoupled)
            {
                width = this.Slider.LowerValue * totalWidth;
            }
            this.Slider.LowerValue = width / totalWidth;
            double left;
            double right;
            GridLength leftWidth;
            GridLength rightWidth;
            if (this.Slider.UpperValue != 1.0f)
            {
                this.RightSplitter.Visibility = Visibility.Visible;
                GridLength r1 = new GridLength((this.Slider.UpperValue), GridUnitType.Star);
                GridLength r2 = new GridLength((1.0f - this.Slider.UpperValue), GridUnitType.Star);
                this.RightLeftCol.Width = r1;
                this.RightRightCol.Width = r2;
                this.SplitButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SplitButton.Visibility = Visibility.Visible;
                this.RightSplitter.Visibility = Visibility.Collapsed;
            }
            left = width;
            // Negative weights are clamped because GridLength rejects negative values.
            if (left < 0)
                left = 0;
            right = totalWidth - width;
            if (right < 0)
                right = 0;
            leftWidth = new GridLength(left, GridUnitType.Star);
            this.LeftCol.Width = leftWidth;
            rightWidth = new GridLength(right, GridUnitType.Star);
            this.RightCol.Width = rightWidth;
        }

        private void Split_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true; 
        }

        private void Split_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.SetMode(Mode.KeepBoth);
        }

        private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.CurrentMode == Mode.Playing);
        }

        /// <summary>
        /// Creates the directory if it is missing. Any failure is only shown in a message box, and
        /// the path is returned either way.
        /// </summary>
        public static String ValidatePath(string strPath)
        {
            try
            {
                if (!System.IO.Directory.Exists(strPath))
                    System.IO.Directory.CreateDirectory(strPath);
            }
            catch (Exception exe)
            {
                MessageBox.Show(exe.Message);
            }
            return strPath;
        }

        /// <summary>
        /// True after a mode whose second range has a length, such as DeleteRight with the upper
        /// thumb moved, or KeepBoth with the position before the end.
        /// </summary>
        public bool TwoCuts
        {
            get
            {
                return this.cut2length > 0;
            }
        }

        /// <summary>
        /// Called with a fraction where 1.0 means a clip has finished. The work is queued on the
        /// Dispatcher so that it can touch controls from any thread. The first 1.0 marks clip 1
        /// done and raises Split with path 1; any later 1.0 marks clip 2 and raises TwoOfTwo.
        /// </summary>
        private void SetPercentage( double percentage)
        {
            try
            {
                Action action = new Action(() => {
                    if (percentage == 1.0)
                    {
                        if (!this.cut1executed)
                        {
                            this.cut1executed = true;
                            if (this.Split != null)
                                if (this.TwoCuts)
                                    this.Split(DestinationFilePath1, SplitStatus.OneOfTwo);
                                else
                                    this.Split(DestinationFilePath1, SplitStatus.OneOfOne);
                        }
                        else
                        {
                            this.cut2executed = true;
                            if (this.Split != null)
                                this.Split(DestinationFilePath2, SplitStatus.TwoOfTwo);
                        }
                    }
                    if (this.cut1executed)
                    {
                        this.Clip2ProgressBar.Visibility = Visibility.Visible;
                        this.Clip2ProgressBar.Value = percentage;
                    }
                    else
                    {
                        this.Clip1ProgressBar.Visibility = Visibility.Visible;
                        this.Clip1ProgressBar.Value = percentage;
                    }
                });
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
            }
            catch (Exception)
            { }
        }
        public delegate void SplitEventHandler(string strFilePath, SplitStatus Status);
        public event SplitEventHandler Split;
        /// <summary>
        /// OneOfOne and OneOfTwo both signal that the first output is ready. They differ only in
        /// whether a second one will follow.
        /// </summary>
        public enum SplitStatus { OneOfOne, OneOfTwo = 1, TwoOfTwo, Error };

        private string DestinationFilePath1;
        private string DestinationFilePath2;

        private bool RightSliderIsUsed;

        private double cut1start, cut1length;
        private bool cut1executed;
        private double cut2start, cut2length;
        private bool cut2executed;

        /// <summary>
        /// Derives both output paths and blocks further position updates. The folder is the full
        /// source path plus "_edits": for dir\clip.mp4 this gives dir\clip.mp4_edits\clip(1).mp4
        /// and dir\clip.mp4_edits\clip(2).mp4.
        /// </summary>
        private bool SplitVideo()
        {
            this._Splitting = true;
            string SourceFilePath;
            string SourceFileDir;
            string NewFileBaseName;
            string SourceFileName;
            String NewFileExt;
            String OutFilePath;

            SourceFilePath = this.SourceFilePath;

            SourceFileDir = Path.GetDirectoryName(SourceFilePath);
            SourceFileName = Path.GetFileName(SourceFilePath);
            NewFileBaseName = Path.GetFileNameWithoutExtension(SourceFilePath);
            NewFileExt = Path.GetExtension(SourceFilePath);
            OutFilePath = SourceFilePath + "_edits\\";
            ValidatePath(OutFilePath);
            this.DestinationFilePath1 = OutFilePath + NewFileBaseName + "(1)" + NewFileExt;
            this.DestinationFilePath2 = OutFilePath + NewFileBaseName + "(2)" + NewFileExt;

            Console.Beep(1000, 500) ;  

            return true;
        }

        private void Beep( int frequency, int duration)
        {
            Console.Beep(frequency, duration);
        }

        private string FormatCutText(double start, double length)
        {
            double end = start + length;
            return this.FormatSecondsAsTimeStamp(start) + " to " + this.FormatSecondsAsTimeStamp(end) + " (" + length.ToString("0.00") + "s)";
        }

        /// <summary>
        /// Formats seconds as mm:ss.hh, with hundredths from integer division of the milliseconds;
        /// 75.456 gives 01:15.45. TimeSpan.Minutes excludes hours, so 3725 s shows as 02:05.00.
        /// </summary>
        private string FormatSecondsAsTimeStamp(double d)
        {
            TimeSpan t = TimeSpan.FromSeconds(d);
            return string.Format("{0:00}:{1:00}.{2:00}", t.Minutes, t.Seconds, t.Milliseconds/10);
        }

        /// <summary>
        /// Turns the slider fractions into cut ranges in seconds, fills the Cut1/Cut2 labels and
        /// returns their combined text. Left is the lower thumb in seconds, or PlayerPosition when
        /// the fraction is NaN; right is the upper thumb, or the full length. Example: length 120,
        /// lower 0.25, upper 1.0 in DeleteLeft gives cut1 30 to 120, shown as "00:30.00 to 02:00.00
        /// (90.00s)". Playing matches no case and returns an empty string.
        /// </summary>
        private string SetCutParameters(Mode mode)
        {
            string mes = string.Empty;
            Double left = this.PlayerPosition;
            double right = this.VideoLength;
            if (!double.IsNaN(this.Slider.LowerValue))
            {
                left = this.VideoLength * this.Slider.LowerValue;
            }
            this.RightSliderIsUsed = (this.Slider.UpperValue != 1.0f);
            if (this.RightSliderIsUsed)
            {
                right = this.VideoLength * this.Slider.UpperValue;
            }
            else
            {
                // Without the upper thumb there is no second range, so TwoCuts becomes false.
                this.cut2start = this.cut2length = 0;
            }
            switch (mode)
            {   
                case Mode.DeleteLeft:
                    // DeleteLeft keeps the part between the thumbs: with upper at 0.75 it keeps 30
                    // to 90 and is labelled as a crop.
                    this.cut1start = left;
                    this.Cut1.Text = this.FormatCutText(this.cut1start, (this.cut1length = right - left));
                    mes = mes + this.Cut1.Text;
                    this.cut2start = 0;
                    this.cut2length = 0;
                    this.Cut2.Text = string.Empty;
                    if (this.RightSliderIsUsed)
                    {
                        this.SetMessage("crop");
                        this.SplitButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.SetMessage("keep end");
                        this.SplitButton.Visibility = Visibility.Visible;
                    }
                    this.SwapButton.Visibility = Visibility.Visible;
                    break;
                case Mode.DeleteRight:
                    // DeleteRight keeps the start up to the lower thumb and, if the upper thumb
                    // moved, also the part from it to the end.
                    this.cut1start = 0;
                    this.Cut1.Text = this.FormatCutText(this.cut1start, (this.cut1length = left));
                    mes = mes + this.Cut1.Text;
                    if (this.RightSliderIsUsed)
                    {
                        this.cut2start = right;
                        this.Cut2.Text = " " + this.FormatCutText(this.cut2start, (this.cut2length = this.VideoLength - this.cut2start));
                        mes = mes + this.Cut2.Text;
                        this.SetMessage("keep beginning", "keep end");
                        this.SwapButton.Visibility = Visibility.Visible;
                        this.SplitButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.SwapButton.Visibility = Visibility.Visible;
                        this.SetMessage("keep beginning");
                    }
                    break;
                case Mode.KeepBoth:
                    // KeepBoth splits at the playback position itself, not at the slider fraction.
                    this.cut1start = 0;
                    this.Cut1.Text = " " + this.FormatCutText(this.cut1start, (this.cut1length = this.PlayerPosition));
                    this.cut2start = this.PlayerPosition;
                    this.Cut2.Text = " " + this.FormatCutText(this.cut2start, (this.cut2length = this.VideoLength - this.cut2start));
                    this.SetMessage("keep beginning", "keep end");
                    mes = mes + "keep both";
                    this.SwapButton.Visibility = Visibility.Visible;
                    this.SplitButton.Visibility = Visibility.Collapsed;
                    break;
            }
            return mes;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.SplitterOptions.Visibility = Visibility.Collapsed;
            this.SplitVideo();
        }

        /// <summary>
        /// The cuts are recomputed first, so SplitVideo and any later progress reporting work from
        /// the current slider state.
        /// </summary>
        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.SplitterOptions.Visibility = Visibility.Collapsed;
            this.SetCutParameters(this.CurrentMode);
            this.SplitVideo();
        }
        private void SetMessage( string strMessage1, string strMessage2 = null )
        {
            this.Cut1Message.Text = strMessage1;
            this.Cut2Message.Text = strMessage2;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.SplitterOptions.Visibility = Visibility.Visible;
            this.SetMode(Mode.DeleteLeft);
        }

        /// <summary>
        /// The tags "hideallexceptplayer" and "done" reset the editor before the click is passed on
        /// to ButtonClicked listeners.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (button.Tag != null)
            {
                if (button.Tag.ToString() == "hideallexceptplayer" || button.Tag.ToString() == "done")
                {
                    this.SetDefaults();
                }
            }
            if ( this.ButtonClicked != null )
            {
                this.ButtonClicked(sender, e);
            }
        }

        /// <summary>
        /// A lower thumb that differs from PlayerPosition is decoupled from playback for the rest
        /// of the session, until SetDefaults clears the flag.
        /// </summary>
        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            if ( this.Slider.LowerValue != this.PlayerPosition)
                this.DecoupleLeftSlider(true);
            this.userIsDraggingSlider = true;
        }

        public delegate void SlidersChangedEventHandler(double low, double high);
        public event SlidersChangedEventHandler SlidersChanged;
        /// <summary>
        /// The splitter controls stay hidden only while both thumbs are at their defaults, 0 and 1.
        /// </summary>
        private void SetSliderVisiblity()
        {
            if (this.Slider.LowerValue == 0.0f && this.Slider.UpperValue == 1.0f)
            {
                this.SplitterControls.Visibility = Visibility.Hidden;
            }
            else
            {
                this.SplitterControls.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// The layout is rebuilt with the current option when the drag ends. Listeners get the
        /// slider fractions only in DeleteLeft; in every other mode they get 0 and 0.
        /// </summary>
        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.userIsDraggingSlider = false;
            this.SetMode(CurrentSplitterOption);
            this.SetSliderVisiblity();
            if (this.SlidersChanged != null)
            {
                if (this.CurrentMode == Mode.DeleteLeft)
                    this.SlidersChanged(this.Slider.LowerValue, this.Slider.UpperValue);
                else
                    this.SlidersChanged(0.0f, 0.0f);
            }
        }
        private bool userIsDraggingSlider = false;

        private bool _bLeftSliderDecoupled = false;

        /// <summary>
        /// Passing false leaves the flag unchanged; only SetDefaults sets it back to false.
        /// </summary>
        private void DecoupleLeftSlider( bool bDecouple = true)
        {
            if (bDecouple)
            {
                this._bLeftSliderDecoupled = true;
            }
        }
    }
}
