using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Document Type : Partial Class definition for the VideoPropertiesControl class
    /// XAML file : VideoPropertiesControl.xaml
    /// Description : This Document contains the members related to the VideoPropertiesControl class.
    /// VideoPropertiesControl is a user control that serves to display the properties of a video file.
    /// </summary>
    public partial class VideoPropertiesControl : UserControl
    {
        /// <summary>
        /// Registered with a null default and a change callback, so setting the property through
        /// a binding or directly fills the path and reads the file details.
        /// </summary>
        public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register("VideoSource", typeof(string), typeof(VideoPropertiesControl),
                new PropertyMetadata(null, OnVideoSourceChanged));

        private static void OnVideoSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoPropertiesControl control = (VideoPropertiesControl)d;
            string value = e.NewValue as string;
            control.txtSourceFilePath.Text = value;
            control.GetFileInfo(value);
        }

        public VideoPropertiesControl()
        {
            InitializeComponent();
        }

        public string VideoSource
        {
            get
            {
                return GetValue(VideoSourceProperty) as string;
            }
            set
            {
                // The change callback fills the path and reads the file details. Setting the same
                // path again raises no callback, so the details are re-read here (the file may
                // have been rewritten, as after a conversion).
                if (VideoSource == value)
                    GetFileInfo(value);
                SetValue(VideoSourceProperty, value);
            }
        }

        private FFMpegUtils.VideoConverter.VideoInfo GetFileInfo(string strFilename)
        {
            FFMPEGUtilsWrapper f = new FFMPEGUtilsWrapper();
            FFMpegUtils.VideoConverter.VideoInfo vi = f.GetFileInfo(strFilename);
            // When no file info comes back, the resolution, duration and format fields keep
            // whatever they showed before.
            if (vi == null)
                return null;
            txtResolution.Text = vi.Width.ToString() + "x" + vi.Height.ToString();
            string s = string.Empty;
            // Duration is built as, for example, "1 hours 5 minutes 3 seconds"; under an hour the
            // hours part is dropped.
            if (vi.Duration.Hours > 0)
                s += vi.Duration.Hours.ToString() + " hours ";
            // TotalMinutes is fractional, so any nonzero duration adds the minutes part, for 30
            // seconds giving "0 minutes 30 seconds".
            if(vi.Duration.TotalMinutes > 0)
                s += vi.Duration.Minutes.ToString() + " minutes ";
            s += vi.Duration.Seconds.ToString() + " seconds";
            txtDuration.Text = s;
            txtAudioFormat.Text = vi.AudioFormat;
			txtVideoFormat.Text = vi.VideoFormat;

            return vi;
        }
    }
}
