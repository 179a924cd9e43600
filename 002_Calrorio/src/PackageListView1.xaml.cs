/*
 * A list view where a contact's preview appears after the pointer rests on it for a second, or at
 * once on click, and whose options panel animates in and out. MouseEnter records the hovered
 * control and starts a shared DispatcherTimer, while MouseLeave stops it. The tick, or a click,
 * reads that control's Contact and passes both to ContactPreviewWindow.PreviewContact. ShowOptions
 * and HideOptions each build a fresh transform group for OptionsPanel and run mirror-image
 * animations on it, and the delete button only collapses the whole control.
 */
namespace Calrorio
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for PackageListView1.xaml
    /// </summary>
    public partial class PackageListView1 : UserControl
    {
        /// <summary>
        /// Shared by the hover handlers: MouseEnter sets its interval and starts it, while
        /// MouseLeave and the tick stop it, so at most one preview is pending.
        /// </summary>
        DispatcherTimer MouseOverTimer = new DispatcherTimer();
        /// <summary>
        /// The control last hovered or clicked. The tick reads its DataContext, so this must be set
        /// before the timer fires or the tick is called directly.
        /// </summary>
        System.Windows.Controls.Control MouseOverControl = null;
        /// <summary>
        /// The item last sent to the preview, or null when that control's DataContext is not a
        /// Contact.
        /// </summary>
        Contact MouseOverContact;

        public PackageListView1()
        {
            InitializeComponent();
        }

        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // The reveal animation starts before the panel is made visible, and the show button is
            // swapped out until the hide handler restores it.
            ShowOptions();
            ShowOptionsButton.Visibility = Visibility.Collapsed;
            OptionsPanel.Visibility = Visibility.Visible;
        }

        private void HideOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsButton.Visibility = Visibility.Visible;
            // HideOptions leaves OptionsPanel Visible; the panel disappears only because the
            // animations hold their end values of opacity 0 and scale 0.
            HideOptions();
        }

        /// <summary>
        /// Makes the panel vanish within 300 ms. Over 150 ms it rotates from 0 to 15 degrees, skews
        /// both axes from 0 to 10 degrees and shifts 100 units right and down, while the scale
        /// shrinks from 1 to 0 over the full 300 ms. A new group is built on every call, so the
        /// animations always start from these fixed From values rather than from wherever a running
        /// show animation had reached.
        /// </summary>
        private void HideOptions()
        {
            Duration SlowDuration = new Duration(TimeSpan.FromMilliseconds(300));
            Duration FastDuration = new Duration(TimeSpan.FromMilliseconds(150));
            TransformGroup myTransformGroup = new TransformGroup();
            RotateTransform myRotateTransform = new RotateTransform();

            DoubleAnimation myDoubleAnimationRotateTransformAngle = new DoubleAnimation(0, 15, FastDuration);

            DoubleAnimation myDoubleAnimationRotateTransformCenterY = new DoubleAnimation(0, 500, FastDuration);
            DoubleAnimation myDoubleAnimationRotateTransformCenterX = new DoubleAnimation(0, 0, FastDuration);
            // Children are composed in the order added (rotate, skew, translate, scale), so
            // reordering them changes the path the panel takes.
            myTransformGroup.Children.Add(myRotateTransform);
            SkewTransform mySkewTransform = new SkewTransform(0, 0);
            DoubleAnimation myDoubleAnimationSkewTransformAngleY = new DoubleAnimation(0, 10, FastDuration);

            myTransformGroup.Children.Add(mySkewTransform);
            TranslateTransform myTranslateTransform = new TranslateTransform(0, 0);
            DoubleAnimation myDoubleAnimationTransformX = new DoubleAnimation(0, 100, FastDuration);

            myTransformGroup.Children.Add(myTranslateTransform);
            ScaleTransform myScaleTransform = new ScaleTransform();
            DoubleAnimation myDoubleAnimationScaleTransformX = new DoubleAnimation(1, 0, SlowDuration);


            myTransformGroup.Children.Add(myScaleTransform);
            OptionsPanel.RenderTransform = myTransformGroup;

            // Use the animations to animate the appropriate properties for the appropriate transforms.

            myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, myDoubleAnimationRotateTransformAngle);
            myRotateTransform.BeginAnimation(RotateTransform.CenterYProperty, myDoubleAnimationRotateTransformCenterY);
            myRotateTransform.BeginAnimation(RotateTransform.CenterXProperty, myDoubleAnimationRotateTransformCenterX);

            mySkewTransform.BeginAnimation(SkewTransform.AngleYProperty, myDoubleAnimationSkewTransformAngleY);
            mySkewTransform.BeginAnimation(SkewTransform.AngleXProperty, myDoubleAnimationSkewTransformAngleY);

            // The scale centre reuses the 150 ms CenterY animation, moving from 0 to 500 on both
            // axes while ScaleX and ScaleY run for the whole 300 ms.
            myScaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, myDoubleAnimationRotateTransformCenterY);
            myScaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, myDoubleAnimationRotateTransformCenterY);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, myDoubleAnimationScaleTransformX);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, myDoubleAnimationScaleTransformX);

            myTranslateTransform.BeginAnimation(TranslateTransform.XProperty, myDoubleAnimationTransformX);
            myTranslateTransform.BeginAnimation(TranslateTransform.YProperty, myDoubleAnimationTransformX);

            // The fade ends at 100 ms, before any transform finishes, so the panel is invisible
            // for most of the motion.
            DoubleAnimation myDoubleAnimationFader = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));

            OptionsPanel.BeginAnimation(ListBox.OpacityProperty, myDoubleAnimationFader);
        }

        /// <summary>
        /// Mirror of HideOptions with longer timings. Transforms return to identity over 300 ms,
        /// the scale grows from 0 to 1 over 500 ms, and opacity rises from 0 to 1 over 300 ms, so
        /// the panel is fully opaque while it is still growing.
        /// </summary>
        private void ShowOptions()
        {
            Duration SlowDuration = new Duration(TimeSpan.FromMilliseconds(500));
            Duration FastDuration = new Duration(TimeSpan.FromMilliseconds(300));
            TransformGroup myTransformGroup = new TransformGroup();
            RotateTransform myRotateTransform = new RotateTransform();

            DoubleAnimation myDoubleAnimationRotateTransformAngle = new DoubleAnimation(15, 0, FastDuration);

            DoubleAnimation myDoubleAnimationRotateTransformCenterY = new DoubleAnimation(500, 0, FastDuration);
            DoubleAnimation myDoubleAnimationRotateTransformCenterX = new DoubleAnimation(0, 0, FastDuration);
            myTransformGroup.Children.Add(myRotateTransform);
            SkewTransform mySkewTransform = new SkewTransform(0, 0);
            DoubleAnimation myDoubleAnimationSkewTransformAngleY = new DoubleAnimation(10, 0, FastDuration);

            myTransformGroup.Children.Add(mySkewTransform);
            TranslateTransform myTranslateTransform = new TranslateTransform(0, 0);
            DoubleAnimation myDoubleAnimationTransformX = new DoubleAnimation(100, 0, FastDuration);

            myTransformGroup.Children.Add(myTranslateTransform);
            ScaleTransform myScaleTransform = new ScaleTransform();
            DoubleAnimation myDoubleAnimationScaleTransformX = new DoubleAnimation(0, 1, SlowDuration);


            myTransformGroup.Children.Add(myScaleTransform);
            OptionsPanel.RenderTransform = myTransformGroup;

            // Use the animations to animate the appropriate properties for the appropriate transforms.

            myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, myDoubleAnimationRotateTransformAngle);
            myRotateTransform.BeginAnimation(RotateTransform.CenterYProperty, myDoubleAnimationRotateTransformCenterY);
            myRotateTransform.BeginAnimation(RotateTransform.CenterXProperty, myDoubleAnimationRotateTransformCenterX);

            mySkewTransform.BeginAnimation(SkewTransform.AngleYProperty, myDoubleAnimationSkewTransformAngleY);
            mySkewTransform.BeginAnimation(SkewTransform.AngleXProperty, myDoubleAnimationSkewTransformAngleY);

            myScaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, myDoubleAnimationRotateTransformCenterY);
            myScaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, myDoubleAnimationRotateTransformCenterY);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, myDoubleAnimationScaleTransformX);
            myScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, myDoubleAnimationScaleTransformX);

            myTranslateTransform.BeginAnimation(TranslateTransform.XProperty, myDoubleAnimationTransformX);
            myTranslateTransform.BeginAnimation(TranslateTransform.YProperty, myDoubleAnimationTransformX);

            DoubleAnimation myDoubleAnimationFader = new DoubleAnimation(0, 1, FastDuration);


            OptionsPanel.BeginAnimation(ListBox.OpacityProperty, myDoubleAnimationFader);
        }

        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            // A click shows the preview at once by calling the tick handler directly. It first
            // sets MouseOverControl to the clicked button, so it does not rely on MouseEnter.
            MouseOverControl = sender as Control;
            MouseOverTimer_Tick(sender, e);
        }

        private void ContactButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseOverControl = sender as Control;
            // Each enter adds a handler and each leave removes one equal delegate, so the timer
            // holds one subscription per hover. The 1000 ms interval makes the preview wait for
            // one second of hovering.
            MouseOverTimer.Tick += new EventHandler(MouseOverTimer_Tick);

            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            MouseOverTimer.Start();
        }

        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per hover instead of every second.
            MouseOverTimer.Stop();
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);

        }

        private void ContactButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving before the second elapses cancels the pending preview.
            MouseOverTimer.Stop();
            MouseOverTimer.Tick -= new EventHandler(MouseOverTimer_Tick);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // This only hides the control; it stays in its parent with its state, so setting
            // Visibility back to Visible shows it again.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
