/*
 * Code-behind for a package list item that lets the user open and close an options panel with a
 * combined rotate, skew, move, scale and fade animation. It also opens a contact preview after the
 * pointer rests on a contact button for one second. Show and hide each build a fresh
 * TransformGroup for OptionsPanel and drive its parts with DoubleAnimations, and the show button
 * stays hidden until the hide button brings it back. The hover path keeps its state in three
 * fields: MouseEnter records the control and starts the timer, MouseLeave stops it, and the tick
 * or a click reads the control's DataContext as a Contact and passes both to ContactPreviewWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageListViewSent.xaml
    /// </summary>
    public partial class PackageListViewSent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the contact to preview through its DataContext; set on hover or click, and it
        /// must be set before MouseOverTimer_Tick runs because the tick dereferences it.
        /// </summary>
        private System.Windows.Controls.Control MouseOverControl;
        private Contact MouseOverContact;
        /// <summary>
        /// One timer shared by every contact button in this control; its Tick handler is attached
        /// on enter and detached on leave.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer MouseOverTimer = new System.Windows.Threading.DispatcherTimer();
        public PackageListViewSent()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Starts the show animation, then hides the trigger button while the panel is open;
        /// HideOptionsButton_Click makes it visible again.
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
        /// Over 150 ms the panel rotates from 0 to 15 degrees, skews from 0 to 10 degrees on both
        /// axes and moves 100 units right and down; over 300 ms it shrinks from scale 1 to 0; over
        /// 100 ms it fades out. Visibility is left Visible, and the panel disappears only because
        /// the animations hold their end values of scale 0 and opacity 0.
        /// </summary>
        void HideOptions()
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(150));

            // TransformGroup applies its children in the order added, so the panel is rotated,
            // then skewed, then moved, then scaled; a new group replaces any previous one, so each
            // run starts from the from-values rather than from the panel's current pose.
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

            // da4 drives the rotation's CenterY and the scale's CenterX and CenterY together, so
            // the rotation pivot moves from (0, 0) to (0, 500) and the scale pivot from (0, 0) to
            // (500, 500).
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
        /// Plays the hide sequence backwards: rotation from 15 to 0 degrees, skew from 10 to 0
        /// degrees and the offset from 100 to 0 over 300 ms, scale from 0 to 1 over 500 ms as the
        /// pivots slide from 500 back to 0, and opacity from 0 to 1 over 300 ms, ending with
        /// identity transforms.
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

            DoubleAnimation da = new DoubleAnimation(0, 1, duration2);
            OptionsPanel.BeginAnimation(OpacityProperty, da);
        }
        /// <summary>
        /// A click skips the one-second hover delay and opens the preview at once, using the
        /// clicked control.
        /// </summary>
        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the control from the sender instead of relying on an earlier MouseEnter;
            // because the tick handler stops the timer, a hover already in progress will not open
            // the preview a second time.
            MouseOverControl = sender as Control;
            MouseOverTimer_Tick(sender, e);
        }

        private void ContactButton_MouseEnter(object sender, MouseEventArgs e)
        {

           // Each entry overwrites the recorded control, so the preview targets the button entered
           // or clicked most recently.
           MouseOverControl = sender as Control;
           MouseOverTimer.Tick += MouseOverTimer_Tick; 
            // With a 1000 ms interval, the preview opens only if the pointer stays on the button
            // for a full second.
            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            
           MouseOverTimer.Start();

        }

        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the preview fire once per hover instead of every second while
            // the pointer stays on the button.
            MouseOverTimer.Stop();
            // The as cast yields null when the DataContext is not a Contact, and that null is
            // passed on to PreviewContact.
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);
        }

        private void ContactButton_MouseLeave(object sender, MouseEventArgs e)
        {
           // Stopping before the second elapses cancels the pending preview; removing the handler
           // pairs it with the subscription added in MouseEnter.
           MouseOverTimer.Stop();
           MouseOverTimer.Tick -= MouseOverTimer_Tick;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CancelArchiveButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
