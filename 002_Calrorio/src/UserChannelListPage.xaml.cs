/*
 * Lists the current user's channels and lets the user create, edit, delete, publish to and
 * moderate them. The page is built either from a compose page or from a channel list page, and the
 * field that is set decides where edit and create requests go and whether the publish panel shows.
 * The static helpers keep each channel's local folder and its channel.xml file. Reads and writes
 * of that file share one lock. Deletion runs in two steps: the button unregisters the channel, and
 * the local folder is removed only when the channel manager reports success.
 */
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for UserChannelListPage.xaml
    /// </summary>
    public partial class UserChannelListPage : Page
    {
        /// <summary>
        /// Static, so every instance shares it. It serializes ReadUserChannelXML and
        /// WriteOutUserChannelXML, so a read never sees a half-written channel.xml.
        /// </summary>
        private static object lockobject = new object();
        /// <summary>
        /// Only one of these two references is set, depending on which constructor ran. The click
        /// handlers test them in order to choose a navigation target.
        /// </summary>
        public ComposePackagePage m_ComposePage = null;
        public ChannelListPage m_ChannelListPage = null;

        public UserChannelListPage(ComposePackagePage page)
        {
            m_ComposePage = page;
            InitializeComponent();

            // In compose mode the list starts hidden behind the loading overlay. The first load
            // happens after Loaded, not in the constructor.
            MakeMoneyButton.Visibility = Visibility.Visible;

            PublishPanelShowing = true;
            LoadingOverlay.Visibility = Visibility.Visible;
            ChannelListView.Visibility = Visibility.Hidden;
            Loaded += UserChannelListPage_LoadedFromCompose;
            // Removing before adding keeps this instance's handler registered at most once.
            App.ChannelManager.UserChannelDeletedComplete -= ChannelManager_UserChannelDeletedComplete;
            App.ChannelManager.UserChannelDeletedComplete += ChannelManager_UserChannelDeletedComplete;
        }

        private void UserChannelListPage_LoadedFromCompose(object sender, RoutedEventArgs e)
        {
            // The handler unhooks itself, so a page that is loaded again does not refresh a second
            // time. At Background priority the refresh runs after the page has rendered, and only
            // then does the overlay give way to the list.
            Loaded -= UserChannelListPage_LoadedFromCompose;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                RefreshChannelList();
                ChannelListView.Visibility = Visibility.Visible;
                LoadingOverlay.Visibility = Visibility.Hidden;
            }));
        }

        public UserChannelListPage(ChannelListPage page)
        {
            m_ChannelListPage = page;
            InitializeComponent();
            PublishPanelShowing = false;
            // This list is filled at once. If it is empty it stays hidden until the channel set
            // update below makes it visible.
            RefreshChannelList();
            if (!ChannelListView.HasItems) ChannelListView.Visibility = Visibility.Hidden;
            App.ChannelManager.ChannelSetUpdateComplete += UserChannelListPage_ChannelSetUpdateComplete;
            App.ChannelManager.UserChannelDeletedComplete -= ChannelManager_UserChannelDeletedComplete;
            App.ChannelManager.UserChannelDeletedComplete += ChannelManager_UserChannelDeletedComplete;
        }

        public static void AddChannelFolder(string strChannelName)
        {
            // Builds the path with an explicit backslash. Any failure to create the folder is
            // shown to the user in a message box.
            string strChannelPath = App.GetChannelStoragePath() + @"\" + strChannelName;
            if (!Directory.Exists(strChannelPath))
            {
                try
                {
                    Directory.CreateDirectory(strChannelPath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the folder and all its contents. Every exception is swallowed, so a missing or
        /// locked folder gives no error.
        /// </summary>
        public static void DeleteChannelFolder(string strChannelName)
        {
            string strChannelPath = App.GetChannelStoragePath() + @"\" + strChannelName;
            try
            {
                if (Directory.Exists(strChannelPath)) Directory.Delete(strChannelPath, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when the folder or channel.xml is missing, or when reading fails. If the
        /// file does not hold a TelmeToChannel, the `as` cast gives null and setting LastUpdate
        /// throws, which the catch turns into a null result.
        /// </summary>
        public static TelmeToChannel ReadUserChannelXML(string strChannelName)
        {
            lock (lockobject)
            {
                TelmeToChannel channel;
                try
                {
                    string channelPath = App.GetChannelStoragePath(strChannelName);
                    if (!Directory.Exists(channelPath)) return null;

                    // The file name is appended directly to the path returned for the channel
                    // name, with no separator added here.
                    string channelFile = channelPath + @"channel.xml";
                    FileInfo fi = new FileInfo(channelFile);

                    if (!fi.Exists) return null;

                    DataContractSerializer serializer = new DataContractSerializer(typeof(TelmeToChannel));

                    App.LogEvent("Reading the channel from a file." + strChannelName);

                    using (FileStream reader = new FileStream(channelFile, FileMode.Open))
                    {
                        channel = serializer.ReadObject(reader) as TelmeToChannel;
                        // LastUpdate comes from the file's last write time, not from the
                        // serialized data.
                        channel.LastUpdate = fi.LastWriteTime;
                    }

                    return channel;
                }
                catch (Exception e)
                {
                    App.LogException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates the channel folder if needed. FileMode.Create replaces any existing channel.xml.
        /// Errors are logged, not rethrown, so callers cannot tell whether the write succeeded.
        /// </summary>
        public static void WriteOutUserChannelXML(TelmeToChannel channel)
        {
            lock (lockobject)
            {
                try
                {
                    string channelPath = App.GetChannelStoragePath(channel.Name);
                    if (!Directory.Exists(channelPath)) Directory.CreateDirectory(channelPath);

                    string channelFile = channelPath + @"channel.xml";

                    DataContractSerializer serializer = new DataContractSerializer(typeof(TelmeToChannel));

                    using (FileStream writer = new FileStream(channelFile, FileMode.Create))
                    {
                        serializer.WriteObject(writer, channel);
                    }
                }
                catch (Exception e)
                {
                    App.LogException(e);
                }
            }
        }

        /// <summary>
        /// Always navigates in the app-wide channel list frame, whichever constructor built this
        /// page.
        /// </summary>
        public void NewChannel()
        {
            EditUserChannelPage page = new EditUserChannelPage(this);
            App.FoldersPage.ChannelListPage.PageFrame.Navigate(page);
        }

        private void DiscoverButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("ok");
        }

        private void NewChannelButton_Click(object sender, RoutedEventArgs e)
        {
            // In compose mode the compose page handles creation. Otherwise the pivot text is set
            // to the command and the same command is run. If neither reference is set, nothing
            // happens.
            if (m_ComposePage != null)
            {
                m_ComposePage.NewUserChannel(this);
                return;
            }

            if (m_ChannelListPage != null)
            {
                m_ChannelListPage.Pivot.SetCommand(@"create a channel");
                m_ChannelListPage.RunCommand(@"create a channel");
            }
        }

        public bool PublishPanelShowing { get; set; }

        /// <summary>
        /// Runs the refresh on this page's dispatcher and then unsubscribes, so only the first
        /// channel set update after construction affects this page.
        /// </summary>
        private void UserChannelListPage_ChannelSetUpdateComplete(SSChannelManager.ChannelSet set, string strSet)
        {
            Action action = new Action(() =>
            {
                RefreshChannelList();
                ChannelListView.Visibility = Visibility.Visible;
                App.ChannelManager.ChannelSetUpdateComplete -= UserChannelListPage_ChannelSetUpdateComplete;
            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// If the filter returns null, the previous DataContext stays. Each channel gets this
        /// page's publish-panel flag and compose page, which is null when the page came from the
        /// channel list.
        /// </summary>
        public void RefreshChannelList()
        {
            IEnumerable<SSChannel> list = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.UserChannels, App.CurrentUser);
            if (list == null) return;
            foreach (SSChannel channel in list)
            {
                channel.PublishPanelShowing = PublishPanelShowing;
                channel.PublishPage = m_ComposePage;
            }
            ChannelListView.DataContext = list;
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            SSChannel channel = (sender as Button).DataContext as SSChannel;
            App.FoldersPage.ChannelListPage.OpenChannelPage(channel, false);
        }

        /// <summary>
        /// Rebinds the list after DeleteUserChannel, which has already rebound it, including when
        /// the user declines.
        /// </summary>
        private void DeleteChannelButton_Click(object sender, RoutedEventArgs e)
        {
            TelmeToChannel channel = (sender as Button).DataContext as TelmeToChannel;
            DeleteUserChannel(channel);
            ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.UserChannels, App.CurrentUser);
        }

        /// <summary>
        /// Returns without change unless the user confirms with Yes. The local folder is not
        /// touched here; ChannelManager_UserChannelDeletedComplete removes it once the manager
        /// reports a result.
        /// </summary>
        public void DeleteUserChannel(TelmeToChannel channel)
        {
            if (MessageBoxResult.Yes != MessageWindow.ShowMessageWindow("delete " + channel.Name, @"delete this channel?", MessageBoxButton.YesNo)) return;

            App.ChannelManager.UnregisterUserChannel(channel);
            App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(channel.Name, false);
            ChannelListView.DataContext = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.UserChannels, App.CurrentUser);
        }

        /// <summary>
        /// On any result other than Success, the server message is shown and the local folder is
        /// kept. On success, the open channel window is closed, the folder is deleted, the user
        /// channel list is synced, and the "userchannels" command is run again to redraw.
        /// </summary>
        private void ChannelManager_UserChannelDeletedComplete(TelmeToChannel channel)
        {
            if (channel.Result.Results != TelmeToDBResults.Success)
            {
                MessageWindow.ShowMessageWindow("error deleting channel", channel.Result.Message);
                return;
            }

            if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
            {
                App.FoldersPage.ChannelListPage.CurrentChannelInfoPage.HideWaitMessage();
            }

            if (App.FoldersPage.ChannelListPage.CurrentChannelWindow != null)
                App.FoldersPage.ChannelListPage.CurrentChannelWindow.SlideUpAndClose(true);

            DeleteChannelFolder(channel.Name);
            App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(channel.Name, false);
            App.FoldersPage.ChannelListPage.RunCommand(@"userchannels");
        }

        /// <summary>
        /// A data context that is not a TelmeToChannel is reported instead of edited. Compose mode
        /// navigates in the compose page's ChannelsFrame, otherwise the channel list page's
        /// PageFrame. If neither reference is set, the page is built but never shown.
        /// </summary>
        private void EditChannelButton_Click(object sender, RoutedEventArgs e)
        {
            TelmeToChannel channel = (sender as Button).DataContext as TelmeToChannel;
            if (channel == null)
            {
                MessageWindow.ShowMessageWindow("null channel");
                return;
            }

            EditUserChannelPage page;
            if (m_ComposePage != null)
            {
                page = new EditUserChannelPage(this, m_ComposePage);
                page.EditChannel(channel);
                m_ComposePage.ChannelsFrame.Navigate(page);
                return;
            }
            page = new EditUserChannelPage(this);
            page.EditChannel(channel);

            if (m_ChannelListPage != null)
            {
                m_ChannelListPage.PageFrame.Navigate(page);
                return;
            }
            MessageWindow.ShowMessageWindow("error... unexpected null : UserChannelListPage");
        }

        /// <summary>
        /// The avatar is replaced with the television image before use. Without a compose page, a
        /// new "Multimedia" package is started with this channel as its target.
        /// </summary>
        private void PublishChannelButton_Click(object sender, RoutedEventArgs e)
        {
            TelmeToChannel channel = (sender as Button).DataContext as TelmeToChannel;
            channel.Avatar = App.GetImagePath("Television.png");
            if (m_ComposePage != null)
            {
                m_ComposePage.AddUserChannelPublishTo(channel);
                return;
            }
            App.MainAppWindow.NewPackage("Multimedia", null, null, null, channel);
        }

        /// <summary>
        /// Opens the clicked channel's info page in moderate mode. Its data is updated before
        /// navigation, so it is shown already loaded.
        /// </summary>
        private void ModerateButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            string channelName = String.Empty;

            if (button.Tag != null)
                channelName = button.Tag.ToString().ToLower();
            channelName = button.Content.ToString().ToLower();

            ChannelInfoPage page = new ChannelInfoPage(button.DataContext as SSChannel);
            page.ModerateMode = true;
            page.UpdateChannelData();

            App.MainAppWindow.FrameNavigate(page);
        }

        /// <summary>
        /// Opens the broadcaster web address with the system's default handler.
        /// </summary>
        private void MakeMoney_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"http://castportal.example/broadcasters");
        }

        private void ChannelListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Delegates entirely to the app-level Facebook user page.
        /// </summary>
        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            App.ShowFacebookUserPage();
        }
    }
}
