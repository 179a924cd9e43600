/*
 * Shows three channel lists (subscriptions, the user's own channels and Mitaren channels), bound
 * through SetData, and passes user actions to the host as ButtonClick(command, channel). Buttons
 * send their Tag as the command, hyperlinks send their first Run's text with a null channel, and a
 * double click on an item border sends "open" after a short timer. SetCurrentChannel and
 * SetPercentOnPackage queue their work on the dispatcher, so it runs later on the UI thread.
 * List_SelectionChanged keeps a selection in only one of the three lists at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for ChannelSyncList.xaml
    /// </summary>
    public partial class ChannelSyncList : UserControl
    {
        /// <summary>
        /// Handler signature for ButtonClick: strCommand is a button's Tag text, a hyperlink's text
        /// or "open", and channel is null for hyperlink clicks.
        /// </summary>
        public delegate void ButtonClickDelegate(string strCommand, SSChannel channel);
        public event ButtonClickDelegate ButtonClick;

        public ChannelSyncList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only assigns each collection as the DataContext of its list, so the XAML bindings show
        /// the caller's collections, and later changes to those collections show up in the lists.
        /// </summary>
        public void SetData(ServiceReference.TelmeToUser User, ref ObservableCollection<SSChannel> ChannelSubscriptions, ref ObservableCollection<SSChannel> UserChannels, ref ObservableCollection<SSChannel> MitarenChannels)
        {
            SubscriptionChannelList.DataContext = ChannelSubscriptions;
            UserChannelList.DataContext = UserChannels;
            MitarenChannelList.DataContext = MitarenChannels;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button control = sender as Button;
            // The button's DataContext is the SSChannel of the list row it sits in, and its Tag
            // supplies the command name.
            SSChannel channel = control.DataContext as SSChannel;
            string strControlTag = control.Tag.ToString();
            if (ButtonClick != null)
            {
                ButtonClick(strControlTag, channel);
            }
            else
            {
                MessageBox.Show("no ButtonClick event set... " + strControlTag + ":" + channel.Name);
            }
        }

        private DispatcherTimer DoubleClickTimer;
        /// <summary>
        /// On the second click of a double click, waits 188 ms on a DispatcherTimer, then reports
        /// "open" for the channel bound to the border and stops the timer so it fires once.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                DoubleClickTimer = new DispatcherTimer();
                // The arguments are days, hours, minutes, seconds and milliseconds, so the delay
                // is 188 ms.
                DoubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 188);
                DoubleClickTimer.Tick += new EventHandler(delegate (object sender2, EventArgs e2)
                {
                    // Here sender is the Border captured from the outer handler; the timer is
                    // sender2.
                    SSChannel channel = ((sender as Border).DataContext as SSChannel);
                    if (channel != null)
                    {
                        ButtonClick("open", channel);
                    }
                    (sender2 as DispatcherTimer).Stop();
                });
                DoubleClickTimer.Start();
            }
        }

        /// <summary>
        /// Selects the matching channel in every list that holds one with the same Name and
        /// deselects the other rows; each list is handled in its own queued dispatcher call.
        /// </summary>
        public void SetCurrentChannel(SSChannel channel)
        {
            SetCurrentChannel(this.SubscriptionChannelList, channel);
            SetCurrentChannel(this.UserChannelList, channel);
            SetCurrentChannel(this.MitarenChannelList, channel);
        }

        /// <summary>
        /// Depth-first search below obj that checks each child before descending into it and
        /// returns the first descendant of type childItem, or null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        public void SetCurrentChannel(ListBox listbox, SSChannel channel)
        {
            // Matching is by Name rather than by reference, so a channel object taken from another
            // collection still selects its entry. ContainerFromItem returns null for rows whose
            // container has not been generated, so those rows are skipped when deselecting. Any
            // exception is swallowed, and the list stays as it was at that point.
            Action action = () => { 
                try
                {
                    foreach (SSChannel item in listbox.Items)
                    {
                        ListBoxItem listbox_item = listbox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                        if (item.Name == channel.Name)
                        {
                            // Scrolls the outer scroll viewer to the bottom before bringing the
                            // item into view inside its own list.
                            this.ChannelListsScrollViewer.ScrollToBottom();
                            listbox.SelectedItem = item;
                            listbox.ScrollIntoView(item);
                        }
                        else if (listbox_item != null)
                        {
                            listbox_item.IsSelected = false;
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            };

            // Queued instead of run directly, so the caller need not be on the UI thread; it runs
            // later at Normal priority.
            listbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Returns o itself if it is a ScrollViewer, otherwise the first ScrollViewer found by a
        /// depth-first search of its visual children, or null.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
            {
                return o;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);
                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void HyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The command is the text of the hyperlink's first inline when that inline is a Run,
            // otherwise an empty string; no channel is attached.
            Run run = (sender as Hyperlink).Inlines.FirstOrDefault() as Run;
            string sTagValue = run == null ? string.Empty : run.Text;
            if (ButtonClick != null)
            {
                ButtonClick(sTagValue, null);
            }
        }

        /// <summary>
        /// Keeps a selection in one list at a time. When a list gains a selection it keeps it, and
        /// the other two are cleared.
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events that only remove items, such as those raised by UnselectAll below, so
            // clearing the other lists does not start another round of clearing.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            ListBox currentbox = sender as ListBox;
            this.ClearListSelection(this.SubscriptionChannelList, currentbox);
            this.ClearListSelection(this.UserChannelList, currentbox);
            this.ClearListSelection(this.MitarenChannelList, currentbox);
        }

        private void ClearListSelection(ListBox box, ListBox currentbox)
        {
            if (box == currentbox)
            {
                return;
            }

            box.UnselectAll();
        }

        public void SetPercentOnPackage(SSPackage package, float percent)
        {
            // doesn't matter which list we search in as they all point to the same underlying SSChannel objects

            Action action = () => {
                if (SetPercentOnPackage(this.SubscriptionChannelList, package, percent))
                {
                    return;
                }

                if (SetPercentOnPackage(this.UserChannelList, package, percent))
                {
                    return;
                }

                SetPercentOnPackage(this.MitarenChannelList, package, percent);
            };

            // Runs later on the UI thread, and the search stops at the first list that has a
            // match.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Finds the first channel whose PackageCurrentlySyncingSubject equals package.Subject,
        /// sets its percent and selects its row if the row container exists, then returns true;
        /// returns false when no channel in box matches.
        /// </summary>
        private bool SetPercentOnPackage(ListBox box, SSPackage package, float percent)
        {
            foreach (var item in box.Items)
            {
                var channel = item as SSChannel;
                var listbox_item = box.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;

                if (channel.PackageCurrentlySyncingSubject == package.Subject)
                {
                    channel.CurrentlySyncingPackagePercent = percent;

                    if (listbox_item != null)
                    {
                        listbox_item.IsSelected = true;
                    }

                    return true;
                }
            }
            return false;
        }
    }
}
