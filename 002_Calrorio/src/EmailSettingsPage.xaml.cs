/*
 * Lets the user choose an email address or URL and a colour for the email view, and stores both as
 * user settings. Each radio button's Tag holds a ready-made URL; the tag "other" unlocks the text
 * box for typing one instead. The checked button's border brush is copied onto btnGo, which then
 * carries the colour until Go saves it. Page_Loaded reads both settings back, and
 * EmailBackgroundBrush falls back to Silver whenever the stored colour can't be parsed.
 */
using System;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for EmailSettingsPage.xaml
    /// </summary>
    public partial class EmailSettingsPage : Page
    {
        /// <summary>
        /// Overwritten on every successful read of EmailBackgroundBrush; the failure path returns
        /// Silver without touching it.
        /// </summary>
        private static Brush _EmailBackgroundBrush;
        public EmailSettingsPage()
        {
            InitializeComponent();
        }

        public static string GetEmailURL()
        {
            return string.Empty; 
        }

        /// <summary>
        /// Parses the stored string on every read rather than caching it, so a newly saved colour
        /// shows at once. With no setting saved, the default is Silver's hex form "#FFC0C0C0". Any
        /// exception from reading or converting yields Silver.
        /// </summary>
        public static Brush EmailBackgroundBrush
        {
            get
            {
                    try
                    {
                        string strBrush = App.GetUserSetting("EmailBrush", BrushToHexColor(Brushes.Silver));
                        _EmailBackgroundBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(strBrush);
                        return _EmailBackgroundBrush;
                    }
                    catch (Exception)
                    {
                        return Brushes.Silver;
                    }
            }
        }
        /// <summary>
        /// A null or non-solid brush becomes Silver. Each channel is written as two hex digits in
        /// ARGB order, so opaque red gives "#FFFF0000", the form BrushConverter reads back.
        /// </summary>
        public static string BrushToHexColor(Brush brush)
        {
            if (!(brush is SolidColorBrush solidColorBrush))
                solidColorBrush = Brushes.Silver;

            var color = solidColorBrush.Color;
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }


        /// <summary>
        /// The Tag decides the mode: "other" means free entry, and any other tag is itself the URL
        /// shown in the greyed-out box.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.Tag.ToString() == "other")
            {
                txtURL.IsEnabled = true;
                txtURL.Focus();
                txtURL.Foreground = (System.Windows.Media.Brush)System.Windows.Media.Brushes.Black;
            }
            else
            {
                txtURL.IsEnabled =false;
                txtURL.Foreground = (System.Windows.Media.Brush)System.Windows.Media.Brushes.Silver;
                txtURL.Text=rb.Tag.ToString();
            }
            // The colour travels with btnGo's border so that btnGo_Click can save it.
            btnGo.BorderBrush =rb.BorderBrush;
        }

        private void btnGo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both settings are written before the email page is requested again.
            App.SaveUserSetting("EmailURL", txtURL.Text);
            App.SaveUserSetting("EmailBrush", EmailSettingsPage.BrushToHexColor(btnGo.BorderBrush));
            App.EmailPage = null;
            App.ShowEmailPage("email");
	    }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtURL.Text = App.GetUserSetting("EmailURL");
            btnGo.BorderBrush =EmailBackgroundBrush;
        }
    }
}
