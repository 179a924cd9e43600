/*
 * A WPF user control for a video's options: choosing a thumbnail, overlay text and a
 * transcription, all bound to a VideoEditorViewModel. The view model is taken from DataContext
 * when first used. Tagged buttons go to RunCommand, and commands it does not fully handle are
 * passed on to ButtonClicked subscribers. For "attach" and "play", the selected thumbnail grid is
 * first rendered to a PNG at the view model's Thumbnail path, and the thumbnail properties are
 * raised so bindings reload it. Transcription runs at most once per view model, through a factory
 * the view model supplies.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net.Mail;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EllaFen;

namespace EllaFen 
{
    /// <summary>
    /// Interaction logic for VideoOptions.xaml
    /// </summary>
    public partial class VideoOptions : UserControl
    {
        FileInfo _FileInfo = null;
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;

        /// <summary>
        /// Picks a unit by size and divides by it. For example, 3758096384 becomes 3.5gb, 5242880
        /// becomes 5mb, and 1536 becomes 1.5 KB, which "00" rounds to "02kb". Zero or negative
        /// input falls through every branch and returns "0 bytes".
        /// </summary>
        public static string GetFileSizeString(double byteCount)
        {
            string size = "0 bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.#}", byteCount / 1073741824.0) + "gb";
            else if (byteCount >= 10485760)
                size = String.Format("{0:##.#}", byteCount / 1048576) + "mb";
            else if (byteCount >= 1048576)
                size = String.Format("{0:##.#}", byteCount / 1048576) + "mb";
            else if (byteCount >= 1024)
                size = String.Format("{0:00}", byteCount / 1024.0) + "kb";
            else if (byteCount > 0 && byteCount < 1024)
                size = String.Format("{0:00}", byteCount) + " bytes";

            return size;
        }


  

        public VideoOptions()
        {
            InitializeComponent();
            LoadFonts();
        }

        private VideoEditorViewModel viewModel;

        /// <summary>
        /// Fills the font box with installed System.Drawing family names. The "Arial" preselection
        /// only matches if that name is in the list.
        /// </summary>
        private void LoadFonts()
        {
            List<string> list = new List<string>();
            foreach (System.Drawing.FontFamily font in System.Drawing.FontFamily.Families)
            {
                list.Add(font.Name);
            }

            fontComboBox.ItemsSource = list;
            fontComboBox.SelectedItem = "Arial";
        }

        public VideoEditorViewModel ViewModel
        {
            get
            {
                // Assigning through the setter keeps viewModel and DataContext the same object. If
                // DataContext is not a VideoEditorViewModel, this stays null and is checked again
                // on the next access.
                if (viewModel == null) ViewModel = this.DataContext as VideoEditorViewModel;
                return viewModel;
            }
            set
            {
                this.viewModel = value;
                this.DataContext = viewModel;
            }
        }

        /// <summary>
        /// TranscriptionStarted is set here and never cleared, so later clicks return at the guard
        /// even after a failure.
        /// </summary>
        private async void TranscribeHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Guard: must have factory and not already running
            if (ViewModel?.TranscriptionFactory == null || ViewModel.TranscriptionStarted)
                return;

            ViewModel.TranscriptionStarted = true;
            ViewModel.IsTranscribing = true;

            try
            {
                // The result is kept only if it is non-empty and does not begin with "Error" or
                // "No speech". Those strings and any exception leave Transcription unchanged.
                var result = await ViewModel.TranscriptionFactory();

                if (!string.IsNullOrEmpty(result) &&
                    !result.StartsWith("Error") &&
                    !result.StartsWith("No speech"))
                {
                    ViewModel.Transcription = result;
                }
            }
            catch { }

            // Runs on both the success and the failure path, so the busy state is always cleared.
            ViewModel.IsTranscribing = false;
        }

        private void ThumbnailPicker_ThumbnailClickedEvent(ThumbnailPicker.ThumbnailViewModel thumbnailViewModel)
        {
            // The selected thumbnail is hidden while its file and background color change, then
            // shown again.
            selectedThumbnmail.Visibility = Visibility.Hidden;

            this.ViewModel.SetThumbnail(thumbnailViewModel.FilePath);
            // Copies the picked thumbnail's solid background color into the color picker.
            BackgroundColorPicker.SelectedColor = (thumbnailViewModel.BackgroundBrush as SolidColorBrush).Color;

            selectedThumbnmail.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used so the Button that was actually clicked supplies the Tag.
            Button b = e.OriginalSource as Button;

            if (b != null && b.Tag != null)
            {
                string strTag = b.Tag.ToString();


                // Commands handled entirely here stop the event. Unknown tags, "attach" and "play"
                // continue on to ButtonClicked.
                if (RunCommand(strTag)) return;
            }
            else
            {
                // Clicks without a tagged Button show a message but still reach ButtonClicked
                // below.
                MessageBox.Show("no tag" + sender.ToString());
            }

            if (ButtonClicked != null) ButtonClicked(sender, e);
        }

        /// <summary>
        /// this opens up the windows dialog for you to select an image file
        /// to use as the thumbnail file on the video
        /// </summary>
        private void AttachFile()
        {
            try
            {
                var d = new System.Windows.Forms.OpenFileDialog();
                d.Multiselect = false;
                d.FilterIndex = 2;
                d.RestoreDirectory = true;
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Multiselect is off, so this adds the one chosen file to the picker. Dialog
                    // errors are swallowed.
                    foreach (var f in d.FileNames)
                    {
                        this.thumbnailPicker.AddThumbnail(f);
                    }
                }
            }
            catch
            {

            }
        }

        private System.Windows.Media.Brush PickColorBrush()
        {
            return null;
        }

        public void ReloadThumbnails()
        {
            this.thumbnailPicker.ReloadThumbnails();
        }

        /// <summary>
        /// Every command is logged first. Returning true means the command was fully handled here.
        /// </summary>
        private bool RunCommand(string strCommand)
        {
            EllaFen.MitarenLogger.LogCommand("VideoOptions.RunCommand(" + strCommand + ")");

            switch (strCommand)
            {
                case "backgroundcolor":
                    OverlayTextBox.Background = PickColorBrush();
                    return true;

                case "textcolor":
                    OverlayTextBox.Foreground = PickColorBrush();
                    return true;

                case "accentcolor":
                    return true;

                case "browse":
                    AttachFile();
                    return true;

                case "clearoverlaytext":
                    OverlayTextBox.Text = "";
                    return true;

                // After the grid is written to disk, the thumbnail properties are raised so
                // bindings reload the image. The break makes this return false, so Button_Click
                // still raises ButtonClicked.
                case "attach":
                case "play":
                    try
                    {
                        WriteSelectedThumbnailGridToFile();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }

                    ViewModel.OnPropertyChanged("Thumbnail");
                    ViewModel.OnPropertyChanged("ThumbnailImage");
                    break;
            }

            return false;
        }

    
        public void WriteSelectedThumbnailGridToFile()
        {
            var visual = this.SelectedThumbnailGrid as UIElement;
            // The grid is rendered at its laid-out size at 96 DPI, so one pixel equals one
            // device-independent unit.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)visual.RenderSize.Width, (int)visual.RenderSize.Height, 96d, 96d, PixelFormats.Pbgra32);
            rtb.Render(visual);

            System.Windows.Media.Imaging.PngBitmapEncoder pngImage = new System.Windows.Media.Imaging.PngBitmapEncoder();
            System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(rtb);
            
            pngImage.Frames.Add(frame);

            // Save the bitmap as PNG
            using (var fs = File.OpenWrite(this.ViewModel.Thumbnail))
            {
                pngImage.Save(fs);
            }

            // A one-shot timer raises the same thumbnail notifications again two seconds later. It
            // stops itself on its first tick.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (a,b)  =>
            {
                timer.Stop();
                ViewModel.OnPropertyChanged("Thumbnail");
                ViewModel.OnPropertyChanged("ThumbnailImage");
            };

            timer.Start();
        }

        private void TranscriptionTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // On focus, the box turns into an editable white field with a border.
            TranscriptionTextBox.IsReadOnly = false;
            TranscriptionTextBox.Cursor = null;
            TranscriptionTextBox.Background = new SolidColorBrush(Colors.White);
            TranscriptionTextBox.Foreground = new SolidColorBrush(Colors.DarkGray);
            TranscriptionTextBox.BorderBrush = new SolidColorBrush(Colors.Silver);
            TranscriptionTextBox.BorderThickness = new Thickness(1);
        }

        private void TranscriptionTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // On losing focus, it goes back to a read-only, borderless display with white text.
            TranscriptionTextBox.IsReadOnly = true;
            TranscriptionTextBox.Cursor = System.Windows.Input.Cursors.Arrow;
            TranscriptionTextBox.Background = Brushes.Transparent;
            TranscriptionTextBox.Foreground = new SolidColorBrush(Colors.White);
            TranscriptionTextBox.BorderBrush = Brushes.Transparent;
            TranscriptionTextBox.BorderThickness = new Thickness(0);
        }
    }
}
