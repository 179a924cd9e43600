/*
 * Shows a page listing channels, plus WPF value converters that decide, per channel row, which
 * buttons are visible, what action a button carries and what colour the row takes. The constructor
 * hooks App.ChannelManager events, shows any cached list from disk at once, then asks the manager
 * for featured channels. Results arrive later through ChannelSetUpdateComplete and are passed to
 * the UI thread through the Dispatcher, then saved to the cache and bound to ChannelListView.
 * Drop-down choices, refresh and search buttons all lead to RunCommand or the manager's search
 * call, and each clears the list first. Most converters share one pattern: compute a boolean, then
 * let an optional bool parameter invert which result maps to Visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Web;
using System.Windows.Data;
using System.Windows.Media.Effects;
using System.ServiceModel;
using System.Linq;


using System.Windows.Controls.Primitives;

using TelmeTo;

using System.Windows.Media.Animation;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;
using MessageBox = System.Windows.MessageBox;


namespace Calrorio
{
    public partial class ChannelSubscriptionPage : Page {

        ChannelListPage _ChannelListPage;

        public ChannelSubscriptionPage(ChannelListPage channellistpage)
        {
            _ChannelListPage = channellistpage;
            InitializeComponent();
            // The handler is attached before GetFeaturedChannels is called, so even a quick reply
            // reaches it.
            App.ChannelManager.ChannelSetUpdateComplete += ChannelManager_ChannelSetUpdateComplete;

            txtNoChannels.Text = "getting featured channels...";
            // Shows the last saved list straight away while the fresh request runs; if the cache
            // file is missing or unreadable, nothing is shown yet.
            LoadChannelCache("featured");
            App.ChannelManager.GetFeaturedChannels();

            App.ChannelManager.FireLogEvent += ChannelManager_FireLogEvent;
        }
        /// <summary>
        /// One lock object guards both cache reads and writes, so a save queued on the dispatcher
        /// cannot overlap a load of the same file.
        /// </summary>
        private object LoadChannelLock = new object();

        /// <summary>
        /// Reads a List&lt;SSChannel&gt; from the cache file for strSet with DataContractSerializer
        /// and binds it to the list view. A missing file returns quietly. Any read or
        /// deserialisation error is logged and leaves the current DataContext as it was.
        /// </summary>
        private void LoadChannelCache(string strSet)
        {
            lock (LoadChannelLock)
            {
                try
                {
                    string path = App.GetCachedSearchesStoragePath(strSet);
                    if (File.Exists(path) == false)
                    {
                        return;
                    }

                    DataContractSerializer serializer = new DataContractSerializer(typeof(List<SSChannel>));
                    object obj;
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        obj = serializer.ReadObject(fs);
                    }
                    // The as-cast gives null if the file holds some other type, and then nothing
                    // is bound.
                    List<SSChannel> channels = obj as List<SSChannel>;

                    if (channels != null)
                    {
                        ChannelListView.DataContext = channels;
                    }
                }
                catch (Exception ex)
                {
                    App.LogException(ex, null);
                }
            }
        }

        /// <summary>
        /// Writes the channel list to the cache path for strSet, and FileMode.Create replaces any
        /// earlier file. Errors are logged, not thrown, so the caller still goes on to bind the
        /// list.
        /// </summary>
        private void SaveChannelCache(string strSet, List<SSChannel> channels)
        {
            lock (LoadChannelLock)
            {
                try
                {
                    string path = App.GetCachedSearchesStoragePath(strSet);
                    DataContractSerializer serializer = new DataContractSerializer(typeof(List<SSChannel>));


                    FileStream fs = new FileStream(path, FileMode.Create);
                    serializer.WriteObject(fs, channels);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    App.LogException(ex, null);
                }
            }
        }

        /// <summary>
        /// Status messages from the manager may come from any thread, so the text update is queued
        /// on this page's Dispatcher instead of being set directly.
        /// </summary>
        private void ChannelManager_FireLogEvent(string strEvent)
        {
            Action action = new Action(() =>
            {
                txtStatus.Text = strEvent;
            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }


        /// <summary>
        /// Receives the manager's completion event for every channel set but acts only on the
        /// recent set; strSet becomes both the status text and the cache key. The work is queued on
        /// the Dispatcher because it touches controls and the event may be raised off the UI
        /// thread.
        /// </summary>
        private void ChannelManager_ChannelSetUpdateComplete(TelmeTo.SSChannelManager.ChannelSet currentSet, string strSet)
        {
            if (currentSet != TelmeTo.SSChannelManager.ChannelSet.recent)
            {
                return;
            }
            Action action = new Action(() =>
            {

                txtNoChannels.Text = strSet;
                // The filtered channels are fetched inside the dispatched action, so they reflect
                // the manager's state when the action runs, not when the event fired.
                var thechannels = App.ChannelManager.FilterCommand(TelmeTo.SSChannelManager.ChannelSet.recent, null);
                // A null result leaves the new status text in place but keeps the list and the
                // cache unchanged.
                if (thechannels == null)
                {
                    return;
                }
                // Materialised once, so the same list is both written to disk and bound, and the
                // filter result is enumerated only once.
                var channelList = thechannels.ToList();
                // Saving comes before binding; the save handles its own errors, so a failed write
                // still lets the list show.
                SaveChannelCache(strSet, channelList);
                ChannelListView.DataContext = channelList;
            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }


        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchPanel.Visibility = Visibility.Visible;
        }

        private void ChannelListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Holds the last command given to RunCommand, and refresh replays it. It stays null until
        /// the drop-down first changes. A switch on a null string takes the default branch, so
        /// refreshing before any choice plays the error sound and clears the list.
        /// </summary>
        private string m_CurrentCommand;
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand(m_CurrentCommand);
        }


        /// <summary>
        /// Maps a drop-down label to an action. The two list commands clear the list, show a
        /// waiting message and ask the manager, whose answer comes back later through its events.
        /// Search only reveals the search panels. Any other label plays an error sound and empties
        /// the list. The label is stored first so refresh can repeat it.
        /// </summary>
        private void RunCommand(string strCommand)
        {
            App.LogEntry("commands", "ChannelSubscriptionPage.RunCommand(" + strCommand + ")");

            m_CurrentCommand = strCommand;

            switch (strCommand)
            {
                case "featured channels":

                    txtNoChannels.Text = "getting " + strCommand + "...";
                    // Clearing the binding empties the list until a new answer is bound.
                    ChannelListView.DataContext = null;
                    App.ChannelManager.GetFeaturedChannels();

                    break;


                case "recent channels":

                    txtNoChannels.Text = "getting recently updated channels...";
                    ChannelListView.DataContext = null;
                    App.ChannelManager.GetLatestChannels();
                    break;


                case "search":
                    SearchPanel.Visibility = Visibility.Visible;
                    SearchPanel2.Visibility = Visibility.Visible;
                    break;

                default:
                    App.PlaySound("error");
                    txtNoChannels.Text = "categories and search are not implemented yet (" + strCommand+")";

                    ChannelListView.DataContext = null;
                    break;

            }

        }

        private void ChannelSubscriptionListFilterDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first newly selected item's content is the command text; for example,
                // choosing the item labelled 'recent channels' runs that case. If nothing was
                // added or the item isn't a ComboBoxItem, the index or null access throws and the
                // message is shown in a box instead.
                string strCommand = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
                RunCommand(strCommand);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void StartSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty keywords are rejected with an error sound and no request. Whitespace-only text
            // is not empty, so it is sent.
            if (string.IsNullOrEmpty(txtKeywords.Text))
            {
                App.PlaySound("error");
                return;            
            }

            txtNoChannels.Text = "searching for channels '" + txtKeywords.Text + "'";
            ChannelListView.DataContext = null;
            App.ChannelManager.SearchChannelsByKeywords(txtKeywords.Text);

        }

        private void CloseSearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchPanel.Visibility = Visibility.Collapsed;
        }


        private void ShowSearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchPanel.Visibility = Visibility.Visible;
        }
    }


    /// <summary>
    /// Shows or hides a play control based on the channel name in value, using IsChannelReadyToPlay
    /// as the result. A target type other than Visibility gives null. A null value, or any
    /// exception such as an unparseable parameter, gives Visible.
    /// </summary>
    public class PlaySyncButtonVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(Visibility))
                {
                    return null;
                }
                if (value == null)
                {
                    return Visibility.Visible;
                }

                string strChannel = value.ToString();

                bool result = false;
                if( App.ChannelManager.IsChannelReadyToPlay(strChannel))
                {
                    result = true;
                }

                // With no parameter, ready maps to Visible. With parameter 'False' (bool.Parse
                // ignores case), ready maps to Collapsed and not-ready maps to Visible.
                bool expected_result_value = true;

                if (parameter != null)
                {
                    expected_result_value = bool.Parse(parameter.ToString());
                }

                if (expected_result_value == true)
                {
                    if (result == true)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (result == false)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }


            }
            catch (Exception e)
            {
                App.LogException(e, "PlaySyncButtonVisibilityConverter");
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converters work one way only; converting back from the target value is not
            // supported.
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Decides visibility from whether the channel name in value is among the current user's
    /// subscriptions or, failing that, among the user's own channels. Either match counts as true,
    /// and then the same parameter inversion applies as in the play converter.
    /// </summary>
    public class SubscribeButtonVisibilityConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(Visibility))
                {
                    return null;
                }
                if (value == null)
                {
                    return Visibility.Visible;
                }

                string strChannel = value.ToString();

                bool result = false;
                // The collections are cast to object[] and searched with LINQ Contains, which uses
                // the default equality comparer, so a string entry equal to the name matches. A
                // null App.CurrentUser, or an object[] cast that gives null, makes this throw, and
                // the catch returns Visible.
                if ((App.CurrentUser.ChannelSubscriptions != null)
                    && (App.CurrentUser.ChannelSubscriptions as object[]).Contains(strChannel)
                   )
                {
                    result = true;
                }

                if ((result == false)
                    && (App.CurrentUser.UserChannels != null)
                    && (App.CurrentUser.UserChannels as object[]).Contains(strChannel)
                   )
                {
                    result = true;
                }

                bool expected_result_value = true;

                if (parameter != null)
                {
                    expected_result_value = bool.Parse(parameter.ToString());
                }

                if (expected_result_value == true)
                {
                    if (result == true)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (result == false)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }


            }
            catch (Exception e)
            {
                App.LogException(e, "SubscribeButtonVisibilityConverter");
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// The result is true only when the channel name is among the current user's own channels.
    /// Unlike the subscribe converter, a missing current user is checked explicitly and gives
    /// Visible without going through the catch.
    /// </summary>
    public class ModerateButtonVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(Visibility))
                {
                    return null;
                }
                if (value == null)
                {
                    return Visibility.Visible;
                }

                if (App.CurrentUser == null)
                {
                    return Visibility.Visible;
                }

                string strChannel = value.ToString();

                bool result = false;
                if (App.CurrentUser.UserChannels != null)
                {
                    result = (App.CurrentUser.UserChannels as object[]).Contains(strChannel);
                }

                bool expected_result_value = true;

                if (parameter != null)
                {
                    expected_result_value = bool.Parse(parameter.ToString());
                }

                if (expected_result_value == true)
                {
                    if (result == true)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (result == false)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }


            }
            catch (Exception e)
            {
                App.LogException(e, "ModerateButtonVisibilityConverter");
                return Visibility.Visible;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Reads a moderate-mode flag either from a bool value or from a ChannelInfoPage's
    /// ModerateMode; any other value counts as false. A null value gives Collapsed here, whereas
    /// the play, subscribe and moderate-button converters give Visible for null.
    /// </summary>
    public class ModerateModeVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(Visibility))
                {
                    return null;
                }
                if (value == null)
                {
                    return Visibility.Collapsed;
                }

                bool result = false;

                if( value is bool)
                {
                    result = (bool)value;
                }
                else
                {
                    var myChannelInfoPage = value as ChannelInfoPage;
                    if( myChannelInfoPage != null)
                    {
                        result = myChannelInfoPage.ModerateMode;
                    }
                }
                bool expected_result_value = true;

                if (parameter != null)
                {
                    expected_result_value = bool.Parse(parameter.ToString());
                }

                if (expected_result_value == true)
                {
                    if (result == true)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (result == false)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }


            }
            catch (Exception e)
            {
                App.LogException(e, "ModerateModeVisibilityConverter");
                return Visibility.Visible;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Turns a row's value into an action keyword. An SSChannel with PublishPanelShowing set gives
    /// 'addchannel', and this is checked before the current user. Otherwise, a name in the user's
    /// own channels gives 'moderate', and any other name gives 'info'. With no current user, or on
    /// any exception, the result is 'error'.
    /// </summary>
    public class ChannelListViewButtonActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                SSChannel channel = value as SSChannel;
                // Value may be an SSChannel or a plain name string. If it is neither,
                // strChannelName stays null, and the result is 'moderate' only if the own-channels
                // array holds a null entry.
                string strChannelName = value as string;
                if ( channel != null)
                {
                    strChannelName = channel.Name;
                    if (channel.PublishPanelShowing)
                    {
                        return "addchannel";
                    }                    
                }

                if (App.CurrentUser == null)
                {
                    return "error";
                }

                bool isModerator = false;
                if (App.CurrentUser.UserChannels != null)
                {
                    isModerator = (App.CurrentUser.UserChannels as object[]).Contains(strChannelName);
                }
                if (isModerator)
                {
                    return "moderate";
                }
                else
                {
                    return "info";
                }
            }
            catch (Exception e)
            {
                App.LogException(e, "ChannelListViewButtonActionConverter");
                return "error";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Hides the logo when value isn't an SSChannel or its ShareOptions are null, empty or start
    /// with 'none'. Every other path, including a non-Visibility target or a logged exception,
    /// falls through to Visible. For example, ShareOptions ['none', 'x'] gives Collapsed because
    /// only the first entry is checked.
    /// </summary>
    public class ChannelListFacebookLogoVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(Visibility))
                {
                    return Visibility.Visible;
                }

                var channel = value as SSChannel;
                if (channel == null)
                {
                    return Visibility.Collapsed;
                }

                if (channel.ShareOptions == null)
                {
                    return Visibility.Collapsed;
                }
                if (channel.ShareOptions.Count() == 0)
                {
                    return Visibility.Collapsed;
                }
                if (channel.ShareOptions[0] == "none")
                {
                    return Visibility.Collapsed;
                }

            }
            catch(Exception e)
            {
                App.LogException(e, "ChannelListFacebookLogoVisibilityConverter");
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }



    /// <summary>
    /// Picks a brush for a channel row. With the parameter absent or true, an own channel is
    /// Maroon, otherwise a subscribed channel is Navy, otherwise Silver. With parameter false, only
    /// ownership counts: Maroon for own, Navy for everything else. A null or non-SSChannel value,
    /// or no current user, gives Black; a non-Brush target gives null; an exception gives Red.
    /// </summary>
    public class ChannelColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (targetType != typeof(System.Windows.Media.Brush))
                {
                    return null;
                }
                if (value == null)
                {
                    return Brushes.Black;
                }

                SSChannel myChannel = value as SSChannel;

                if (myChannel == null)
                {
                    return Brushes.Black;
                }

                if (App.CurrentUser == null)
                {
                    return Brushes.Black;
                }
                //calculation
                bool isModerator = false;
                if (App.CurrentUser.UserChannels != null)
                {
                    isModerator = (App.CurrentUser.UserChannels as object[]).Contains(myChannel.Name);
                }
                // Subscription here comes from the channel's own Subscribed flag, not from
                // App.CurrentUser.ChannelSubscriptions as in SubscribeButtonVisibilityConverter.
                bool isSubscribed = myChannel.Subscribed;

                bool iscolor = true;
                if (parameter != null)
                {
                    iscolor = bool.Parse(parameter.ToString());
                }

                if (iscolor == true)
                {


                    // Ownership wins over subscription, so a channel that is both owned and
                    // subscribed is Maroon.
                    if (isModerator)
                    {
                        return Brushes.Maroon;
                    }

                    if (isSubscribed)
                    {
                        return Brushes.Navy;
                    }
                    return Brushes.Silver;
                }
                else
                {
                    if( isModerator == false)
                    {
                        return Brushes.Navy;
                    }
                    return Brushes.Maroon;
                }


            }
            catch (Exception e)
            {
                App.LogException(e, "ChannelColorConverter");
                return Brushes.Red;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
