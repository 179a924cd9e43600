/*
 * Code-behind for a package list item whose options panel opens and closes with an animated
 * transform. ShowOptionsButton_Click plays ShowOptions and hides its own button, and
 * HideOptionsButton_Click restores that button and plays HideOptions. Each animation method builds
 * a new rotate, skew, translate and scale TransformGroup for OptionsPanel and animates it along
 * with the panel's opacity. The two methods differ only in their from and to values and their
 * durations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewUserOwnedOptions.xaml
    /// </summary>
    public partial class PackageListViewUserOwnedOptions : System.Windows.Controls.UserControl
    {
        public PackageListViewUserOwnedOptions()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The animation starts before the panel is set Visible; the trigger button stays collapsed
        /// until HideOptionsButton_Click shows it again.
        /// </summary>
        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions();
            ShowOptionsButton.Visibility = Visibility.Collapsed;
            OptionsPanel.Visibility = Visibility.Visible;
        }

        private void HideOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsButton.Visibility = Visibility.Visible;
            HideOptions();
        }

        /// <summary>
        /// Over 150 ms the panel turns from 0 to 15 degrees, skews from 0 to 10 degrees on both
        /// axes and shifts 100 units right and down; over 300 ms it scales from 1 to 0; over 100 ms
        /// it fades out. It stays Visible but unseen, since the held end values are scale 0 and
        /// opacity 0.
        /// </summary>
        void HideOptions()
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(150));

            // Children apply in the order added: rotate, then skew, then translate, then scale.
            // Replacing RenderTransform on each call means a show or hide starts from its
            // from-values even if the previous animation was still running.
            TransformGroup grp = new TransformGroup();
            RotateTransform rt = new RotateTransform();
            DoubleAnimation da2 = new DoubleAnimation(0, 15, duration2);
            DoubleAnimation da4 = new DoubleAnimation(0, 500, duration2);
            DoubleAnimation da4x = new DoubleAnimation(0, 0, duration2);
            grp.Children.Add(rt);

            SkewTransform st = new SkewTransform(0, 0);
            DoubleAnimation da5 = new DoubleAnimation(0, 10, duration2);

            grp.Children.Add(st);

            TranslateTransform tt = new TranslateTransform(0, 0);
            DoubleAnimation da5x = new DoubleAnimation(0, 100, duration2);

            grp.Children.Add(tt);

            ScaleTransform sct = new ScaleTransform();
            DoubleAnimation da5y = new DoubleAnimation(1, 0, duration);

            grp.Children.Add(sct);
            OptionsPanel.RenderTransform = grp;

            // The same da4 animation moves the rotation pivot's Y and both scale pivot coordinates
            // from 0 to 500, while da4x keeps the rotation pivot's X at 0.
            rt.BeginAnimation(RotateTransform.AngleProperty, da2);
            rt.BeginAnimation(RotateTransform.CenterYProperty, da4);
            rt.BeginAnimation(RotateTransform.CenterXProperty, da4x);
            st.BeginAnimation(SkewTransform.AngleYProperty, da5);
            st.BeginAnimation(SkewTransform.AngleXProperty, da5);
            sct.BeginAnimation(ScaleTransform.CenterXProperty, da4);
            sct.BeginAnimation(ScaleTransform.CenterYProperty, da4);
            sct.BeginAnimation(ScaleTransform.ScaleXProperty, da5y);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, da5y);
            tt.BeginAnimation(TranslateTransform.XProperty, da5x);
            tt.BeginAnimation(TranslateTransform.YProperty, da5x);

            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));
            OptionsPanel.BeginAnimation(OpacityProperty, da);
        }


        /// <summary>
        /// Mirror of HideOptions with longer timing: 300 ms to undo rotation, skew and offset, 500
        /// ms to grow from scale 0 to 1 as the scale pivot slides from (500, 500) to (0, 0), and
        /// 300 ms to fade in, leaving identity transforms.
        /// </summary>
        void ShowOptions()
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(500));
            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(300));

            TransformGroup grp = new TransformGroup();
            RotateTransform rt = new RotateTransform();
            DoubleAnimation da2 = new DoubleAnimation(15, 0, duration2);
            DoubleAnimation da4 = new DoubleAnimation(500, 0, duration2);
            DoubleAnimation da4x = new DoubleAnimation(0, 0, duration2);
            grp.Children.Add(rt);

            SkewTransform st = new SkewTransform(0, 0);
            DoubleAnimation da5 = new DoubleAnimation(10, 0, duration2);

            grp.Children.Add(st);

            TranslateTransform tt = new TranslateTransform(0, 0);
            DoubleAnimation da5x = new DoubleAnimation(100, 0, duration2);

            grp.Children.Add(tt);

            ScaleTransform sct = new ScaleTransform();
            DoubleAnimation da5y = new DoubleAnimation(0, 1, duration);

            grp.Children.Add(sct);
            OptionsPanel.RenderTransform = grp;

            rt.BeginAnimation(RotateTransform.AngleProperty, da2);
            rt.BeginAnimation(RotateTransform.CenterYProperty, da4);
            rt.BeginAnimation(RotateTransform.CenterXProperty, da4x);
            st.BeginAnimation(SkewTransform.AngleYProperty, da5);
            st.BeginAnimation(SkewTransform.AngleXProperty, da5);
            sct.BeginAnimation(ScaleTransform.CenterXProperty, da4);
            sct.BeginAnimation(ScaleTransform.CenterYProperty, da4);
            sct.BeginAnimation(ScaleTransform.ScaleXProperty, da5y);
            sct.BeginAnimation(ScaleTransform.ScaleYProperty, da5y);
            tt.BeginAnimation(TranslateTransform.XProperty, da5x);
            tt.BeginAnimation(TranslateTransform.YProperty, da5x);

            // Opacity is animated on the panel itself rather than through the transform group, so
            // it runs independently of the transform timings.
            DoubleAnimation da = new DoubleAnimation(0, 1, duration2);
            OptionsPanel.BeginAnimation(OpacityProperty, da);
        }
    }
}
