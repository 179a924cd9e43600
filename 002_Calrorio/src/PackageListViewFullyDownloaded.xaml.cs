/*
 * Code-behind for a list entry that animates an options panel in and out, and that previews a
 * contact after the pointer rests on a contact button for one second, or at once on a click.
 * ShowOptionsButton_Click runs ShowOptions, then hides the show button and makes OptionsPanel
 * visible. HideOptionsButton_Click restores the show button and runs HideOptions, which only
 * animates the panel away. The hover handlers share MouseOverControl and MouseOverTimer. Enter
 * records the control and starts the timer, tick stops it and passes the control's Contact data
 * context to ContactPreviewWindow.PreviewContact, and leave stops the timer and detaches the tick
 * handler.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.IO.Packaging;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewFullyDownloaded.xaml
    /// </summary>
    public partial class PackageListViewFullyDownloaded : UserControl
    {
        /// <summary>
        /// The control last hovered or clicked; the tick handler reads its DataContext, so it must
        /// be set before the timer fires or the click path runs.
        /// </summary>
        Control MouseOverControl;
        /// <summary>
        /// One timer per control instance; its interval is set again to 1000 ms on every mouse
        /// enter.
        /// </summary>
        DispatcherTimer MouseOverTimer = new DispatcherTimer();
        /// <summary>
        /// Holds the last previewed contact; the as-cast leaves it null when the DataContext is not
        /// a Contact.
        /// </summary>
        Contact MouseOverContact;
        public PackageListViewFullyDownloaded()
        {
            InitializeComponent();
        }
        #region Controls
        /// <summary>
        /// The entrance animation starts before the panel is made visible, and its From values put
        /// the panel at scale 0 and opacity 0, so it grows in rather than appearing at full size
        /// first.
        /// </summary>
        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions();
            ShowOptionsButton.Visibility = Visibility.Hidden;
            OptionsPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// OptionsPanel is left Visible here; it vanishes only because HideOptions drives its
        /// opacity and scale to 0 and the animations hold those end values.
        /// </summary>
        private void HideOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsButton.Visibility = Visibility.Visible;
            HideOptions();
        }

        /// <summary>
        /// A new TransformGroup replaces any earlier RenderTransform on each call, so a show
        /// animation still running is dropped rather than reversed. Rotate, skew, translate and
        /// scale apply in the order they are added to the group.
        /// </summary>
        private void HideOptions()
        {
            // Scale runs over 300 ms, and rotation, skew, translation and pivot movement over 150
            // ms, so the panel keeps shrinking after the other motions have stopped.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(150));
            TransformGroup myTransformGroup = new TransformGroup();

            RotateTransform myRotateTransform = new RotateTransform();
            DoubleAnimation RotateAnimation = new DoubleAnimation(0, 15, duration2);
            // The rotation pivot slides down from 0 to 500 while the angle turns 0 to 15 degrees;
            // the CenterX animation runs from 0 to 0, which pins the pivot to the left edge.
            DoubleAnimation RotateCenterYAnimation = new DoubleAnimation(0, 500, duration2);
            DoubleAnimation RotateCenterXAnimation = new DoubleAnimation(0, 0, duration2);
            myTransformGroup.Children.Add(myRotateTransform);

            SkewTransform mySkewTransform = new SkewTransform(0, 0);
            // One animation drives both skew angles, so the X and Y skew grow together from 0 to
            // 10 degrees.
            DoubleAnimation SkewAnimation = new DoubleAnimation(0, 10, duration2);
            myTransformGroup.Children.Add(mySkewTransform);

            TranslateTransform myTranslateTransform = new TranslateTransform(0, 0);
            DoubleAnimation TranslateAnimation = new DoubleAnimation(0, 100, duration2);
            myTransformGroup.Children.Add(myTranslateTransform);

            ScaleTransform myScaleTransform = new ScaleTransform();
            DoubleAnimation ScaleAnimation = new DoubleAnimation(1, 0, duration);
            myTransformGroup.Children.Add(myScaleTransform);

            // Set the Transform property of the object to myTransformGroup.
            OptionsPanel.RenderTransform = myTransformGroup;
            myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, RotateAnimation);
            myRotateTransform.BeginAnimation(RotateTransform.CenterYProperty, RotateCenterYAnimation);
            myRotateTransform.BeginAnimation(RotateTransform.CenterXProperty, RotateCenterXAnimation);

            mySkewTransform.BeginAnimation(SkewTransform.AngleYProperty, SkewAnimation);
            mySkewTransform.BeginAnimation(SkewTransform.AngleXProperty, SkewAnimation);

            // The scale centre reuses the pivot animation on both axes, so it moves from (0,0) to
            // (500,500) in 150 ms while the scale falls linearly over 300 ms. At 75 ms the centre
            // is at (250,250) and the scale is 0.75.
            myScaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, RotateCenterYAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, RotateCenterYAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, ScaleAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, ScaleAnimation);

            // A single animation moves the panel 100 units right and 100 units down together.
            myTranslateTransform.BeginAnimation(TranslateTransform.XProperty, TranslateAnimation);
            myTranslateTransform.BeginAnimation(TranslateTransform.YProperty, TranslateAnimation);

            // The 100 ms fade ends before every transform animation, so the panel is already
            // invisible while it is still shrinking.
            DoubleAnimation myDoubleAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));
            OptionsPanel.BeginAnimation(Border.OpacityProperty, myDoubleAnimation);
        }

        /// <summary>
        /// Mirrors HideOptions with every From and To swapped and slower timing: 300 ms for
        /// rotation, skew, translation, pivot and fade, and 500 ms for scale.
        /// </summary>
        private void ShowOptions()
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(500));
            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(300));
            TransformGroup myTransformGroup = new TransformGroup();

            RotateTransform myRotateTransform = new RotateTransform();
            DoubleAnimation RotateAnimation = new DoubleAnimation(15, 0, duration2);
            DoubleAnimation RotateCenterYAnimation = new DoubleAnimation(500, 0, duration2);
            DoubleAnimation RotateCenterXAnimation = new DoubleAnimation(0, 0, duration2);
            myTransformGroup.Children.Add(myRotateTransform);

            SkewTransform mySkewTransform = new SkewTransform(0, 0);
            DoubleAnimation SkewAnimation = new DoubleAnimation(10, 0, duration2);
            myTransformGroup.Children.Add(mySkewTransform);

            TranslateTransform myTranslateTransform = new TranslateTransform(0, 0);
            DoubleAnimation TranslateAnimation = new DoubleAnimation(100, 0, duration2);
            myTransformGroup.Children.Add(myTranslateTransform);

            ScaleTransform myScaleTransform = new ScaleTransform();
            DoubleAnimation ScaleAnimation = new DoubleAnimation(0, 1, duration);
            myTransformGroup.Children.Add(myScaleTransform);

            // Set the Transform property of the object to myTransformGroup.
            OptionsPanel.RenderTransform = myTransformGroup;
            myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, RotateAnimation);
            myRotateTransform.BeginAnimation(RotateTransform.CenterYProperty, RotateCenterYAnimation);
            myRotateTransform.BeginAnimation(RotateTransform.CenterXProperty, RotateCenterXAnimation);

            mySkewTransform.BeginAnimation(SkewTransform.AngleYProperty, SkewAnimation);
            mySkewTransform.BeginAnimation(SkewTransform.AngleXProperty, SkewAnimation);

            // The scale centre returns from (500,500) to (0,0) in 300 ms while the scale grows
            // from 0 to 1 over 500 ms, so the panel settles around its top-left corner.
            myScaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, RotateCenterYAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, RotateCenterYAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, ScaleAnimation);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, ScaleAnimation);

            myTranslateTransform.BeginAnimation(TranslateTransform.XProperty, TranslateAnimation);
            myTranslateTransform.BeginAnimation(TranslateTransform.YProperty, TranslateAnimation);

            DoubleAnimation myDoubleAnimation = new DoubleAnimation(0, 1, duration2);
            OptionsPanel.BeginAnimation(Border.OpacityProperty, myDoubleAnimation);
        }


        #endregion

        #region Mouse events



        //MOUSE EVENT FOR PROFILE
        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            // A click skips the one-second hover delay by calling the tick handler at once;
            // MouseOverControl is taken from the clicked control first.
            MouseOverControl = sender as Control;
            MouseOverTimer_Tick(sender, e);
        }

        /// <summary>
        /// Each enter adds one tick subscription and each leave removes one. The 1000 ms interval
        /// sets how long the pointer must rest before the preview opens.
        /// </summary>
        private void ContactButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseOverControl = sender as Control;
            MouseOverTimer.Tick += new EventHandler(MouseOverTimer_Tick);
            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            MouseOverTimer.Start();
        }

        /// <summary>
        /// Stopping the timer first makes the preview open once per hover instead of every second.
        /// A non-Contact DataContext is passed on as null.
        /// </summary>
        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);
        }

        /// <summary>
        /// Leaving before the second is up cancels the pending preview. The -= works with a new
        /// delegate because delegate equality compares the target and method, not the instance.
        /// </summary>
        private void ContactButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverTimer.Tick -= new EventHandler(MouseOverTimer_Tick);
        }


        #endregion

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CancelArchiveButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
