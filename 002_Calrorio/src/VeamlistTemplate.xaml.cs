/*
 * Code-behind for a list-item control that shows one package's download progress and lets the user
 * open an options panel or remove the item. Clicking download starts a one-second timer that waits
 * until the DataContext is a package list item and App.IncomingManifest exists. It then looks up
 * the matching package by ID, hooks its progress events and stops. Progress updates are marshalled
 * onto the control's dispatcher to drive the progress bar and its percentage text. Overlay and
 * removal actions go to the parent through OverlayEvent, together with the item's DataContext and
 * the control itself, and removal is gated by a confirmation panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Mitaren;
using System.Threading;
using System.Windows.Threading;

using TelmeTo;
using System.ServiceModel;

using NAudio.Wave;
using NAudio.CoreAudioApi;

using EllaFen;
using System.Drawing;


using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace

using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xaml;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Documents.DocumentStructures;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;

using System.Net.Http.Headers;

using System.Text.Json;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using FormsScreen = System.Windows.Forms.Screen;
using TelmeTo.ServiceReference;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json.Serialization;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for VeamlistTemplate.xaml
    /// </summary>
    public partial class VeamlistTemplate : UserControl
    {
        #region Private Members
        /// <summary>
        /// Re-read from DataContext on every timer tick; its ID selects the package in the incoming
        /// manifest.
        /// </summary>
        private SSPackageListItem PackageListItem;
        /// <summary>
        /// Package matched by ID whose progress events feed this control; it stays null until the
        /// manifest holds a match.
        /// </summary>
        private SSPackage Package;
        private DispatcherTimer Timer;
        #endregion

        public VeamlistTemplate()
        {
            this.InitializeComponent();
        }

        #region Private Methods
        private void StartTimer()
        {
            // A DispatcherTimer ticks on the UI thread, so the handler can read DataContext and
            // application state directly.
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Tick += new EventHandler((sender, e) =>
            {
                this.PackageListItem = this.DataContext as SSPackageListItem;

                // While the data context or manifest is not ready, the tick returns without
                // stopping, so the timer retries every second.
                if (this.PackageListItem == null)
                    return;

                if (App.IncomingManifest == null)
                    return;

                // SingleOrDefault returns null when no package has this ID and throws when more
                // than one does.
                this.Package = App.IncomingManifest.Packages.SingleOrDefault(p => p.ID == this.PackageListItem.ID);

                // The timer is stopped below whether or not a package matched, so a package that
                // is missing at this point is not looked up again.
                if (this.Package != null)
                {
                    this.Package.PercentChanged += new SSPackage.PercentChangedEventHandler(Package_PercentChanged);
                    this.Package.PackageSyncComplete += new SSManifest.PackageSyncCompleteEventHandler(Package_PackageSyncComplete);
                }

                ((DispatcherTimer)sender).Stop();
            });

            Timer.Start();
        }

        private void Package_PackageSyncComplete(SSPackage package)
        {

        }

        private void Package_PercentChanged(float percent)
        {
            // Percent is used as a fraction: the bar takes the raw value, while format P0
            // multiplies by 100, so 0.42 shows as about 42%, with spacing set by the culture.
            Action action = () =>
            {
                PercentCompleteProgressBar.Value = percent;
                PercentCompleteProgressBarText.Text = percent.ToString("P0");
            };

            // BeginInvoke queues the update on the control's dispatcher without blocking, because
            // WPF elements may only be touched from their owning thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }
        #endregion

        #region Event Handlers
        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps each panel's layout space, so swapping them does
            // not resize the item.
            FlagsPanel.Visibility = Visibility.Hidden;
            OptionsPanel.Visibility = Visibility.Visible;
        }

        private void HideOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            FlagsPanel.Visibility = Visibility.Visible;
            OptionsPanel.Visibility = Visibility.Hidden;
        }

        private void HideOptions()
        {
            // Rotation, skew, slide and the moving centres run over 150 ms, while the scale to
            // zero takes 300 ms. Opacity reaches zero after 100 ms, so the panel is invisible
            // before it finishes shrinking.
            Duration duration1 = new Duration(TimeSpan.FromMilliseconds(300));
            Duration duration = new Duration(TimeSpan.FromMilliseconds(150));

            // The children apply in insertion order: rotate, then skew, then translate, then
            // scale.
            TransformGroup transformGroup = new TransformGroup();

            RotateTransform rotateTransform = new RotateTransform();
            DoubleAnimation myRotateAnimation = new DoubleAnimation(0, 15, duration);
            DoubleAnimation myRotateAnimation2 = new DoubleAnimation(0, 500, duration);
            // Animating CenterX from 0 to 0 pins the rotation's horizontal centre at zero while
            // its vertical centre moves to 500.
            DoubleAnimation myRotateAnimation3 = new DoubleAnimation(0, 0, duration);
            transformGroup.Children.Add(rotateTransform);

            SkewTransform skewTransform = new SkewTransform(0, 0);
            DoubleAnimation mySkewAnimation = new DoubleAnimation(0, 10, duration);
            transformGroup.Children.Add(skewTransform);

            TranslateTransform translateTransform = new TranslateTransform(0, 0);
            DoubleAnimation myTranslateAnimation = new DoubleAnimation(0, 100, duration);
            transformGroup.Children.Add(translateTransform);

            ScaleTransform scaleTransform = new ScaleTransform();
            DoubleAnimation myScaleAnimation = new DoubleAnimation(1, 0, duration1);
            transformGroup.Children.Add(scaleTransform);

            OptionsPanel.RenderTransform = transformGroup;

            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, myRotateAnimation);
            rotateTransform.BeginAnimation(RotateTransform.CenterYProperty, myRotateAnimation2);
            rotateTransform.BeginAnimation(RotateTransform.CenterXProperty, myRotateAnimation3);

            skewTransform.BeginAnimation(SkewTransform.AngleYProperty, mySkewAnimation);
            skewTransform.BeginAnimation(SkewTransform.AngleXProperty, mySkewAnimation);

            // The scale centre also moves from 0 to 500 on both axes during the first 150 ms, so
            // the panel shrinks toward a point that is itself moving.
            scaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, myRotateAnimation2);
            scaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, myRotateAnimation2);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, myScaleAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, myScaleAnimation);

            translateTransform.BeginAnimation(TranslateTransform.XProperty, myTranslateAnimation);
            translateTransform.BeginAnimation(TranslateTransform.YProperty, myTranslateAnimation);

            DoubleAnimation myOpacityAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));

            this.OptionsPanel.BeginAnimation(UIElement.OpacityProperty, myOpacityAnimation);
        }

        private void ShowOptions()
        {
            // Reverses HideOptions: rotation 15→0, skew 10→0, slide 100→0 and opacity 0→1 all
            // finish in 100 ms, while the scale grows from 0 to 1 over 300 ms.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Duration duration1 = new Duration(TimeSpan.FromMilliseconds(100));

            TransformGroup transformGroup = new TransformGroup();

            RotateTransform rotateTransform = new RotateTransform();
            DoubleAnimation myRotateAnimation = new DoubleAnimation(15, 0, duration1);
            DoubleAnimation myRotateAnimation2 = new DoubleAnimation(500, 0, duration1);
            DoubleAnimation myRotateAnimation3 = new DoubleAnimation(0, 0, duration1);
            transformGroup.Children.Add(rotateTransform);

            SkewTransform skewTransform = new SkewTransform(0, 0);
            DoubleAnimation mySkewAnimation = new DoubleAnimation(10, 0, duration1);
            transformGroup.Children.Add(skewTransform);

            TranslateTransform translateTransform = new TranslateTransform(0, 0);
            DoubleAnimation myTranslateAnimation = new DoubleAnimation(100, 0, duration1);
            transformGroup.Children.Add(translateTransform);

            ScaleTransform scaleTransform = new ScaleTransform();
            DoubleAnimation myScaleAnimation = new DoubleAnimation(0, 1, duration);
            transformGroup.Children.Add(scaleTransform);

            // A new TransformGroup replaces the one left by an earlier show or hide, so that
            // call's transforms no longer act on the panel.
            OptionsPanel.RenderTransform = transformGroup;

            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, myRotateAnimation);
            rotateTransform.BeginAnimation(RotateTransform.CenterYProperty, myRotateAnimation2);
            rotateTransform.BeginAnimation(RotateTransform.CenterXProperty, myRotateAnimation3);

            skewTransform.BeginAnimation(SkewTransform.AngleYProperty, mySkewAnimation);
            skewTransform.BeginAnimation(SkewTransform.AngleXProperty, mySkewAnimation);

            scaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, myRotateAnimation2);
            scaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, myRotateAnimation2);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, myScaleAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, myScaleAnimation);

            translateTransform.BeginAnimation(TranslateTransform.XProperty, myTranslateAnimation);
            translateTransform.BeginAnimation(TranslateTransform.YProperty, myTranslateAnimation);

            DoubleAnimation myOpacityAnimation = new DoubleAnimation(0, 1, duration1);

            this.OptionsPanel.BeginAnimation(UIElement.OpacityProperty, myOpacityAnimation);
        }

        private void selectedthumb_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Hides the thumbnail when its image fails to load; Hidden keeps its space in the
            // layout.
            selectedthumb.Visibility = Visibility.Hidden;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DownloadNowButton_Click(Object sender, RoutedEventArgs e)
        {
            // Each click builds a new timer, and each timer that finds the package attaches
            // another pair of handlers to it.
            StartTimer();
        }

        # region ShareToolbarOverlay_OverlayEvent

        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {

            // Only "dismiss" is matched case-insensitively, and strEvent must not be null because
            // ToLower is called on it. Dismiss plays the archive storyboard on this control and is
            // then still forwarded.
            if (strEvent.ToLower() == "dismiss")
            {
                StartStoryBoard("TestArchiveAnimation", this);
            }
            else if (strEvent == "ConfirmRemoveFromChannel")
            {
                // ConfirmRemoveFromChannel is handled here by showing the prompt and is not
                // forwarded; the removal itself is raised later by ConfirmRemove_Click.
                RemoveConfirmPanel.Visibility = Visibility.Visible;
                return;
            }

            // Every other event, dismiss included, goes to subscribers with the bound item and
            // this control; nothing happens when there are no subscribers.
            if(OverlayEvent != null)
            {
                OverlayEvent(strEvent, this.DataContext, this);
            }
        }
        #endregion ShareToolbarOverlay_OverlayEvent

        /// <summary>
        /// Carries the event name, the item bound to the row and the template that raised it, so
        /// one subscriber can serve many rows.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);

        public event OverlayEventHandler OverlayEvent;

        #endregion
        private void ShowRemoveConfirmation_Click(object sender, RoutedEventArgs e)
        {
            RemoveConfirmPanel.Visibility = Visibility.Visible;
        }

        private void ConfirmRemove_Click(object sender, RoutedEventArgs e)
        {
            // The prompt is hidden first, and then RemoveFromChannel is raised with the bound item
            // if anyone subscribes.
            RemoveConfirmPanel.Visibility = Visibility.Hidden;
            if(OverlayEvent != null)
            {
                OverlayEvent("RemoveFromChannel", this.DataContext, this);
            }
        }

        private void CancelRemove_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling only hides the prompt; no event is raised.
            RemoveConfirmPanel.Visibility = Visibility.Hidden;
        }
        private void StartStoryBoard(string strStoryBoard, DependencyObject target = null)
        {
            try
            {
                // FindResource searches this control, its ancestors and the application resources,
                // and throws when the key is missing. A resource that is not a Storyboard leaves
                // sb null, so Begin throws. Both cases are caught and logged below.
                Storyboard sb = this.FindResource(strStoryBoard) as Storyboard;
                if (target != null)
                    Storyboard.SetTarget(sb, target);
                sb.Begin();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "VeamlistTemplateStartStoryBoard");
            }
        }
        private void VeamColorBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
