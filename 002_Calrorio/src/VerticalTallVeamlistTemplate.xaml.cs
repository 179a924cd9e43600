/*
 * Shows one list item as an animated tile with a progress bar, an info panel, an expandable
 * toolbar and two hover/click areas whose icons scale, skew and flash. When StartTimer runs, a
 * one-second timer finds the matching package in App.IncomingManifest by the DataContext's ID and
 * subscribes to its progress, which then updates the bar through the dispatcher. User actions
 * leave the control through OverlayEvent as an event string plus the DataContext. Clicking the
 * play area also starts a pulsing loading overlay that keeps going until SetLoading(false) is
 * called.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Newtonsoft.Json;
using TelmeTo;
using TelmeTo.ServiceReference;
using EllaFen;

namespace Calrorio {
   /// <summary>
   /// Interaction logic for VerticalTallVeamlistTemplate.xaml
   /// </summary>
   public partial class VerticalTallVeamlistTemplate : UserControl {
      public VerticalTallVeamlistTemplate() {
         InitializeComponent();
      }


      /// <summary>
      /// The third argument is this control on the "open" and forwarded toolbar paths, but the
      /// control's Template property on the "requeue" path, so handlers should not assume one type.
      /// </summary>
      public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);
      public event OverlayEventHandler OverlayEvent;

      /// <summary>
      /// Both are filled by the timer tick; Package stays null if the manifest has no package with
      /// the item's ID.
      /// </summary>
      SSPackageListItem PackageListItem;
      SSPackage Package;

      /// <summary>
      /// A mode is copied to the share toolbar only here, and only if one was set, so a value
      /// assigned after Loaded has already run does not reach the toolbar.
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e) {
         if(!string.IsNullOrEmpty(_ShareToolBarMode)) {
            this.ShareToolBar.Mode = _ShareToolBarMode;
         }
      }

      private string _ShareToolBarMode = null;
      /// <summary>
      /// Write-only; exactly "folders", "channels" or "sentitems" are accepted, and any other
      /// value, including null, throws.
      /// </summary>
      public string ShareToolBarMode {
         set {
            if(value == "folders" || value == "channels" || value == "sentitems") {
               _ShareToolBarMode = value;
            } else {
               throw new Exception("invalid ToolBarType");
            }
         }
      }

      DispatcherTimer Timer;
      /// <summary>
      /// Each tick re-reads DataContext and returns early without stopping while there is no list
      /// item or no manifest, so it polls every second until both exist. For example, if the
      /// manifest appears at 3.2 s, the lookup happens on the 4 s tick.
      /// </summary>
      void StartTimer() {
         Timer = new DispatcherTimer();
         Timer.Interval = new TimeSpan(0, 0, 1);
         Timer.Tick += (sender, e) => {

            PackageListItem = this.DataContext as SSPackageListItem;

            if (PackageListItem == null) {
               return;
            }

            if (App.IncomingManifest == null) {
               return;
            }

            // SingleOrDefault throws if two packages share the ID, and yields null if none match.
            Package = App.IncomingManifest.Packages.SingleOrDefault(p => p.ID == PackageListItem.ID);

            if (Package != null) {
               Package.PercentChanged += Package_PercentChanged;
               Package.PackageSyncComplete += Package_PackageSyncComplete;
            }

            // Stops after the first completed lookup even when no package matched, so a package
            // added to the manifest later is never subscribed.
            this.Timer.Stop();

         };
         this.Timer.Start();
      }

      private void Package_PackageSyncComplete(SSPackage package) {

      }

      /// <summary>
      /// BeginInvoke queues the update onto this control's dispatcher, so the event may be raised
      /// from another thread. "P0" treats percent as a fraction, so 0.42 shows as 42 % in a typical
      /// culture.
      /// </summary>
      private void Package_PercentChanged(float percent) {
         Action action = () => {
            this.PercentCompleteProgressBar.Value = percent;
            this.PercentCompleteProgressBarText.Text = percent.ToString("P0");
         };
         this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
      }

      /// <summary>
      /// The toolbar's own param is discarded and replaced by this tile's DataContext and the
      /// control itself.
      /// </summary>
      void ShareToolbarOverlay_OverlayEvent(string strEvent, object param) {
         this.OverlayEvent?.Invoke(strEvent, this.DataContext, this);
      }

      private void DownloadNowButton_Click(object sender, RoutedEventArgs e) {
      }

      /// <summary>
      /// Expects the sender to be a Hyperlink whose parent is a TextBlock. That text is hidden
      /// before "requeue" is raised, so the link cannot be clicked twice.
      /// </summary>
      private void TryAgain_Click(object sender, RoutedEventArgs e) {
         var hyperlink = sender as System.Windows.Documents.Hyperlink;
         var textblock = hyperlink.Parent as TextBlock;
         textblock.Visibility = Visibility.Collapsed;

         var dataContext = this.DataContext;

         this.OverlayEvent?.Invoke("requeue", this.DataContext, this.Template);
      }


      private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
         // ClickCount is 2 only on the second press of a double-click, so single clicks return at
         // once.
         if (!e.ClickCount.Equals(2)) return;
         Timer2 = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 188)};
         Timer2.Tick += (sender2, e2) => ((DispatcherTimer)sender2).Stop();
         Timer2.Start();
      }

      /// <summary>
      /// Static, so every tile shares one field, and each double-click on any tile overwrites it.
      /// </summary>
      private static DispatcherTimer Timer2;

      private void Hyperlink_Click(object sender, RoutedEventArgs e) {
      }

      private void Hyperlink_Click_1(object sender, RoutedEventArgs e) {
      }

      bool _toolbarExpanded = false;
      
      /// <summary>
      /// Any state other than Collapsed, including Hidden, collapses both elements, so the panel
      /// and its close text always switch together.
      /// </summary>
      private void InfoButton_Click(object sender, RoutedEventArgs e) {
         if(this.InfoPanel.Visibility == Visibility.Collapsed) {
            this.InfoPanel.Visibility = Visibility.Visible;
            this.txtCloseInfo.Visibility = Visibility.Visible;
         } else {
            this.InfoPanel.Visibility = Visibility.Collapsed;
            this.txtCloseInfo.Visibility = Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Process.Start hands the storage path to the shell, which opens a folder path in the file
      /// browser.
      /// </summary>
      private void FolderButton_Click(object sender, RoutedEventArgs e) {
         var packageListItem = this.DataContext as SSPackageListItem;
         Process.Start(packageListItem.LocalStoragePath);
      }

      private void Folder(object sender, ExecutedRoutedEventArgs e) {
      }

      /// <summary>
      /// Setting ContinueRouting to false stops the CanExecute query from bubbling to ancestors, so
      /// this binding alone decides that the command is enabled.
      /// </summary>
      private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }


      /// <summary>
      /// BeginAnimation replaces any animation already running on Opacity, so a new call takes over
      /// from an unfinished fade.
      /// </summary>
      private void AnimateOpacity(FrameworkElement element, double from, double to, int durationMs) {
         var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
         anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
         element.BeginAnimation(UIElement.OpacityProperty, anim);
      }

      /// <summary>
      /// X and Y get separate but identical animations. Only the X one reports completion, and both
      /// finish at the same time. For example, 1.0 to 1.15 over 120 ms eases out on both axes.
      /// </summary>
      private void AnimateScale(ScaleTransform transform, double from, double to, int durationMs, Action completed = null) {
         var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
         anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
         if (completed != null) anim.Completed += (s, e) => completed();
         transform.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
         var anim2 = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
         anim2.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
         transform.BeginAnimation(ScaleTransform.ScaleYProperty, anim2);
      }

      /// <summary>
      /// Only AngleX is animated, so the skew is always horizontal.
      /// </summary>
      private void AnimateSkew(SkewTransform transform, double from, double to, int durationMs, Action completed = null) {
         var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
         anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
         if (completed != null) anim.Completed += (s, e) => completed();
         transform.BeginAnimation(SkewTransform.AngleXProperty, anim);
      }

      /// <summary>Flash white + bounce + skew</summary>
      private void FlashAndBounce(Border flash, ScaleTransform scale, SkewTransform skew) {
         // Flash in
         AnimateOpacity(flash, 0, 0.4, 60);
         // Bounce up then back
         AnimateScale(scale, scale.ScaleX, 1.15, 120, () => {
            // ScaleX is read when the bounce completes, so the return starts at the reached value
            // (1.15). Up and back take 220 ms in total.
            AnimateScale(scale, scale.ScaleX, 1.0, 100);
         });
         // Skew left then back
         AnimateSkew(skew, skew.AngleX, 5, 120, () => {
            AnimateSkew(skew, skew.AngleX, 0, 100);
         });
         // Flash out slightly delayed
         var flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
         // A 60 ms one-shot delay matches the 60 ms flash-in, so the fade from 0.4 to 0 over 180
         // ms starts as the flash peaks, and the whole flash lasts 240 ms.
         flashTimer.Tick += (s, a) => {
            flashTimer.Stop();
            AnimateOpacity(flash, 0.4, 0, 180);
         };
         flashTimer.Start();
      }

      // ── Play area events ──

      private void PlayArea_MouseEnter(object sender, MouseEventArgs e) {
         // Scale starts from its current value so that entering during an unfinished leave does
         // not jump. Skew restarts at 0.
         AnimateOpacity(PlayIconGrid, 0.75, 1.0, 120);
         AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 1.35, 200);
         AnimateSkew(PlayIconSkew, 0, 8, 200);
      }

      private void PlayArea_MouseLeave(object sender, MouseEventArgs e) {
         AnimateOpacity(PlayIconGrid, 1.0, 0.75, 150);
         AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 1.0, 200);
         AnimateSkew(PlayIconSkew, PlayIconSkew.AngleX, 0, 200);
      }

      /// <summary>
      /// A quick 50 ms press shrinks the icon to 0.88 and tilts it the other way; MouseUp bounces
      /// it back from there.
      /// </summary>
      private void PlayArea_MouseDown(object sender, MouseButtonEventArgs e) {
         // "Push in" — darken the overlay
         AnimateOpacity(PlayOverlay, 0, 0.25, 50);
         AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 0.88, 50);
         AnimateSkew(PlayIconSkew, PlayIconSkew.AngleX, -4, 50);
      }

      private void PlayArea_MouseUp(object sender, MouseButtonEventArgs e) {
         FlashAndBounce(PlayFlash, PlayIconScale, PlayIconSkew);
         AnimateOpacity(PlayOverlay, 0.25, 0, 200);
         // Loading starts before the 80 ms delay, so the overlay is already pulsing when "open" is
         // raised.
         this.SetLoading(true);
         // Small delay so the flash shows before the action
         var clickTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
         // Stopping inside the tick makes the timer fire once. Its 80 ms delay lets the 60 ms
         // flash-in finish before listeners react.
         clickTimer.Tick += (s, a) => {
            clickTimer.Stop();
            OverlayEvent?.Invoke("open", DataContext, this);
         };
         clickTimer.Start();
      }

      // ── More area events ──

      private void MoreArea_MouseEnter(object sender, MouseEventArgs e) {
         AnimateOpacity(MoreIconGrid, 0.75, 1.0, 120);
         AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 1.35, 200);
         AnimateSkew(MoreIconSkew, 0, 8, 200);
      }

      private void MoreArea_MouseLeave(object sender, MouseEventArgs e) {
         AnimateOpacity(MoreIconGrid, 1.0, 0.75, 150);
         AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 1.0, 200);
         AnimateSkew(MoreIconSkew, MoreIconSkew.AngleX, 0, 200);
      }

      private void MoreArea_MouseDown(object sender, MouseButtonEventArgs e) {
         AnimateOpacity(MoreOverlay, 0, 0.25, 50);
         AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 0.88, 50);
         AnimateSkew(MoreIconSkew, MoreIconSkew.AngleX, -4, 50);
      }

      private void MoreArea_MouseUp(object sender, MouseButtonEventArgs e) {
         FlashAndBounce(MoreFlash, MoreIconScale, MoreIconSkew);
         AnimateOpacity(MoreOverlay, 0.25, 0, 200);

         // Same 80 ms one-shot delay as the play area, but it toggles the toolbar instead of
         // raising an event and does not start loading.
         var clickTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
         clickTimer.Tick += (s, a) => {
            clickTimer.Stop();
            ToggleToolbar();
         };
         clickTimer.Start();
      }

      /// <summary>
      /// The flag flips at once, and each animation starts from a fixed 0 or 1, so toggling
      /// mid-animation jumps. Hit testing is turned off only when the 250 ms collapse completes, so
      /// the panel still takes clicks while it shrinks.
      /// </summary>
      private void ToggleToolbar() {
         if (!_toolbarExpanded) {
            ToolbarPanel.IsHitTestVisible = true;
            var scaleAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
            scaleAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);

            var fadeAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
            fadeAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            ToolbarPanel.BeginAnimation(OpacityProperty, fadeAnim);
            _toolbarExpanded = true;
         } else {
            var scaleAnim = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(250));
            scaleAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
            scaleAnim.Completed += (s, a) => { ToolbarPanel.IsHitTestVisible = false; };
            ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);

            var fadeAnim = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(250));
            fadeAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
            ToolbarPanel.BeginAnimation(OpacityProperty, fadeAnim);
            _toolbarExpanded = false;
         }
      }

      /// <summary>
      /// Shows or hides the pulsing loading state of this thumbnail
      /// </summary>
      public void SetLoading(bool loading) {
         // The flag must be set before pulsing starts, because PulseLoadingOverlay returns at once
         // when it is false.
         _isLoading = loading;
         if (loading) {
            PulseLoadingOverlay(true);
         } else {
            // Fading from the current opacity avoids a jump. The pulse chain stops because its
            // next step sees the flag cleared.
            AnimateOpacity(LoadingOverlay, LoadingOverlay.Opacity, 0, 200);
         }
      }

      bool _isLoading = false;

      /// <summary>
      /// Alternates 0.34 to 1.0 and back, 800 ms each way, so one full pulse takes 1.6 s. Each step
      /// starts the next from its Completed handler, so calls do not nest on the stack.
      /// </summary>
      private void PulseLoadingOverlay(bool up) {
         if (!_isLoading) return;
         double from = up ? 0.34 : 1.0;
         double to = up ? 1.0 : 0.34;
         var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(800));
         anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
         anim.Completed += (s, e) => PulseLoadingOverlay(!up);
         LoadingOverlay.BeginAnimation(OpacityProperty, anim);
      }
   }
}
