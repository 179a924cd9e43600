/*
 * Code-behind for a list-item control that shows one package: it checks a toolbar mode set before
 * loading and applies it on Loaded. It can poll once a second until the item's package is found in
 * the app's incoming manifest, then mirror that package's progress into a progress bar. Toolbar,
 * confirm, retry and double-click actions become OverlayEvent calls that carry the item's
 * DataContext. Item clicks walk up the visual tree to the enclosing ListBoxItem to change its
 * selection, and remove-from-channel first goes through an inline yes/no confirm border.
 */
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for VerticalVeamlistTemplate.xaml
    /// </summary>
    public partial class VerticalVeamlistTemplate : UserControl
    {
        /// <summary>
        /// Set on each timer tick from DataContext, as an SSPackageListItem or null.
        /// </summary>
        private TelmeTo.SSPackageListItem PackageListItem;
        /// <summary>
        /// Manifest package matching the list item's ID, whose progress and completion events this
        /// control subscribes to.
        /// </summary>
        private TelmeTo.SSPackage Package;

        /// <summary>
        /// Kept until Loaded applies it to ShareToolBar; only the setter writes it, so it is null
        /// or one of the four accepted modes.
        /// </summary>
        string _ShareToolBarMode;

        DispatcherTimer Timer = null;
        /// <summary>
        /// Static, so one field serves every instance, and each double-click replaces whatever
        /// timer it held.
        /// </summary>
        static DispatcherTimer Timer2;

        /// <summary>
        /// Listeners receive the event name, this item's DataContext and either this control or its
        /// Template.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, object DataContext, Object Template);   // delegate
        public event OverlayEventHandler OverlayEvent;          // event


        public VerticalVeamlistTemplate()
        {
            InitializeComponent();
           
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When no mode was set, the toolbar keeps its own default.
            if (!string.IsNullOrEmpty(_ShareToolBarMode))
            {
                ShareToolBar.Mode=_ShareToolBarMode;
            }
        }

        public string ShareToolBarMode
        {
            set
            {
                // Only these four strings are accepted; any other value, including null, throws.
                if (value == "folders" || value == "channels" || value == "userchannels" || value == "sentitems")
                {
                    _ShareToolBarMode = value;
                }
                else
                    throw new Exception("invalid ToolBarType");
            }
        }

        public bool IsChannelMode
        {
            get
            {
                // Both channel modes count; "folders" and "sentitems" do not.
                return _ShareToolBarMode == "channels" || _ShareToolBarMode == "userchannels";
            }
        }

        /// <summary>
        /// Ticks once a second and keeps ticking while DataContext or the manifest is null. It
        /// stops on the first tick that gets past both checks, whether or not a matching package
        /// was found, and never retries after that.
        /// </summary>
        void StartTimer()
        {
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Tick += new EventHandler((object sender, EventArgs e) =>
            {
                PackageListItem = (this.DataContext as TelmeTo.SSPackageListItem);

                if (PackageListItem == null)
                    return;

                if (App.IncomingManifest == null) return;

                // make sure that package still exists
                Package = App.IncomingManifest.Packages.SingleOrDefault(p => p.ID == PackageListItem.ID);

                // SingleOrDefault gives null when no package has this ID, so there is nothing to
                // subscribe to; it throws if two share the ID.
                if (Package != null)
                {
                    Package.PercentChanged+=Package_PercentChanged;
                    Package.PackageSyncComplete+=Package_PackageSyncComplete;                    
                }    

                Timer.Stop();



            });
            Timer.Start();
        }

        /// <summary>
        /// Event handler when a package sync is complete
        /// </summary>
        /// <param name="package"></param>
        void Package_PackageSyncComplete(SSPackage package)
        {

        }

        /// <summary>
        /// Marshals the update onto this control's dispatcher with BeginInvoke before touching the
        /// UI elements. The text treats percent as a fraction: "P0" turns 0.42 into 42 %, with
        /// culture-dependent spacing.
        /// </summary>
        void Package_PercentChanged(float percent)
        {
            Action action = new Action(() =>
            {
                PercentCompleteProgressBar.Value = percent;
                PercentCompleteProgressBarText.Text = percent.ToString("P0");

            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);

        }


        /// <summary>
        /// "ConfirmRemoveFromChannel" is handled here by showing the confirm border. Every other
        /// event name is forwarded, with this control as the template argument.
        /// </summary>
        void ShareToolbarOverlay_OverlayEvent(string strEvent, Object param)
        {
            // if an event is from overlay
            if (strEvent == "ConfirmRemoveFromChannel")
            {
                RemoveConfirmBorder.Visibility = Visibility.Visible;
            }
            else
            {
                if (OverlayEvent != null)
                    OverlayEvent(strEvent, this.DataContext, this);
            }
        }

        /// <summary>
        /// Confirm a remove from channel/private me... yes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ConfirmRemoveYes_Click(object sender, RoutedEventArgs e)
        {
            // Hides the confirm border, then raises "RemoveFromChannel" so listeners act only
            // after a yes.
            RemoveConfirmBorder.Visibility = Visibility.Collapsed;
            
            if (OverlayEvent != null)
                OverlayEvent("RemoveFromChannel", this.DataContext, this);

        }

        /// <summary>
        /// Confirm a remove from channel/private me... no
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ConfirmRemoveNo_Click(object sender, RoutedEventArgs e)
        {
           RemoveConfirmBorder.Visibility = Visibility.Collapsed;
           
        }


        /// <summary>
        /// Unselect this item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Unselect_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the visual parents until a ListBoxItem is reached; if none exists, nothing
            // is deselected, but the event is still marked handled.
            DependencyObject obj = sender as DependencyObject;
            while (obj != null && !(obj is ListBoxItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            ListBoxItem lbi = obj as ListBoxItem;
            if (lbi != null)
            {
                lbi.IsSelected = false;

            }
            // Stops the routed event from bubbling any further.
            e.Handled = true;
        }

        void DownloadNowButton_Click(object sender, RoutedEventArgs e)
        {
        }

        void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Expects the sender to be a Hyperlink inside a TextBlock; it hides that text, then
            // raises "requeue" passing this.Template rather than this.
            Hyperlink retryLink = sender as Hyperlink;
            TextBlock retryLinkParent = retryLink.Parent as TextBlock;
            retryLinkParent.Visibility = Visibility.Collapsed;

            if (OverlayEvent != null)
                OverlayEvent("requeue", this.DataContext, this.Template);
        }

        void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click on a selected item deselects it and handles the event. On an
            // unselected item the event is left unhandled, so the list's normal selection goes
            // ahead.
            if (e.ClickCount == 1)
            {
                DependencyObject obj = sender as DependencyObject;
                while (obj != null && !(obj is ListBoxItem))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                ListBoxItem lbi = obj as ListBoxItem;
                if (lbi != null)
                {
                    if (lbi.IsSelected)
                    {
                        lbi.IsSelected = false;
                        e.Handled = true;
                    }
                }

            }
            else if (e.ClickCount == 2)
            {
                // user double-clicked - open this veam
                // after a short delay

                Timer2 = new DispatcherTimer();
                // After a 188 ms delay, "open" goes through the overlay handler with a null
                // parameter and is forwarded as OverlayEvent; the timer stops after its first
                // tick.
                Timer2.Interval = new TimeSpan(0, 0, 0, 0, 188);
                Timer2.Tick += new EventHandler((object sender2, EventArgs e2) =>
                {
                    ShareToolbarOverlay_OverlayEvent("open", null);

                    ((DispatcherTimer)sender2).Stop();

                });
                Timer2.Start();
            }
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Open the details panel for this package.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the info panel and its close text together, so the two always share
            // one visibility.
            if (InfoPanel.Visibility == Visibility.Collapsed)
            {
                InfoPanel.Visibility = Visibility.Visible;
                this.txtCloseInfo.Visibility = Visibility.Visible;
            }
            else            
            {
                 InfoPanel.Visibility = Visibility.Collapsed;
                 this.txtCloseInfo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sites folder - open Windows, browse to the folder on the local machine where
        /// this package lives
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the item's LocalStoragePath to Process.Start; this needs the DataContext to
            // be an SSPackageListItem.
            SSPackageListItem ss = (this.DataContext as SSPackageListItem);
            Process.Start(ss.LocalStoragePath);
        }

        void Folder(object sender, ExecutedRoutedEventArgs e)
        {
        }

        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always allows the command, and stops routing so ancestor bindings do not decide
            // CanExecute.
            e.CanExecute = true;
            e.ContinueRouting = false;
        }
    }
}
