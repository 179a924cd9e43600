/*
 * Controls one Roku device. It sends keypress, launch and deep-link commands as HTTP GET or POST,
 * shows each reply as text, lists the installed apps and casts media. A cast waiting in
 * CastPackagePage's static fields is copied into this class's static fields and cleared there, so
 * each pending cast is consumed once. A 3-second timer reports the device to the current
 * CastPackagePage and stops once this page is hidden. RokuDeviceCommands holds the labelled
 * commands that the button list binds to.
 */
using RokuRemoteLib;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for RokuDevicePage.xaml
    /// </summary>
    public partial class RokuDevicePage : Page
    {
        /// <summary>
        /// Also the page's DataContext, so XAML bindings read this device.
        /// </summary>
        private RokuDevice Device;
        private Page DeviceListPage;
        private RokuDeviceCommands Commands;


        /// <summary>
        /// Static, so the current cast is shared by every instance of this page and outlives any
        /// one of them.
        /// </summary>
        public static string CurrentYoutubeId;
        public static SSPackageListItem CurrentPackageListItem;
        public static PlayListItem CurrentPlaylistItem;
        public static PlayListReader CurrentPlaylistReader;

        DispatcherTimer Timer;

        public RokuDevicePage(RokuDevice device, CastDeviceListPage deviceListPage)
            : this(device, (Page)deviceListPage)
        {
        }

        public RokuDevicePage(RokuDevice device, RokuDeviceListPage deviceListPage)
            : this(device, (Page)deviceListPage)
        {
        }

        /// <summary>
        /// LoadCommands must run after InitializeComponent because it reads icon geometry from Path
        /// elements declared in the XAML.
        /// </summary>
        private RokuDevicePage(RokuDevice device, Page deviceListPage)
        {
            this.DataContext = Device = device;

            device.LogEntry += Device_LogEntry;
            DeviceListPage = deviceListPage;

            InitializeComponent();

            PathPanel.Visibility = Visibility.Collapsed;

            LoadCommands();
            CastPackagePage.CurrentCastPackagePage?.ShowPlaylist(true);
            LoadAllApps();
            LaunchPackage();
            StartTimer();
        }


        /// <summary>
        /// Runs without blocking the constructor; apps are appended when the call completes, and
        /// any exception is logged instead of being raised.
        /// </summary>
        private async void LoadAllApps()
        {
            try
            {
                var apps = await Device.GetAllApps();
                if (apps != null)
                {
                    foreach (var app in apps)
                    {
                        AppsList.Items.Add(app);
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so Timer_Tick can read IsVisible and reach other
        /// pages directly.
        /// </summary>
        private void StartTimer()
        {
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(3);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Once the page is hidden, for example after navigating away, the timer stops; nothing
            // in this class starts it again.
            if (!IsVisible)
            {
                Timer.Stop();
                return;
            }

            CastPackagePage.CurrentCastPackagePage?.UpdateDevice(Device);
        }


        /// <summary>
        /// Expects CurrentPlaylistReader to be set and i to be within PlayListItems. A YouTube URL
        /// is cast by its ID. Otherwise the file is cast from a URL built from the owner ID,
        /// package ID and file name.
        /// </summary>
        private void LaunchPlaylistItem(int i)
        {

            CurrentPlaylistItem = CurrentPlaylistReader.PlayListItems[i];
            string YoutUbeUrl = YoutubeURLParser.GetYoutubeIDFromURL(CurrentPlaylistItem.URL);

            if (!string.IsNullOrEmpty(YoutUbeUrl))
            {
                Device.CastYoutube(YoutUbeUrl);
                return;
            }

            string filename = System.IO.Path.GetFileName(CurrentPlaylistItem.FileName);
            string ext = System.IO.Path.GetExtension(filename);

            // The check is case-sensitive. For example, "C:\clips\intro.avi" gives "intro.avi",
            // which becomes "intro.avi_converted.mp4", while ".AVI" is left unchanged.
            if (ext == ".wmv" || ext == ".avi")
                filename = filename + "_converted.mp4";

            // Percent-encodes the name so it stays one path segment, e.g. "my clip.mp4" becomes
            // "my%20clip.mp4".
            filename = Uri.EscapeDataString(filename);

            string url = "https://media-storage.example/" + CurrentPackageListItem.OwnerID + "/playlists/" + CurrentPackageListItem.ID + "/" + filename;
            Device.CastUrl(url);

        }
        /// <summary>
        /// A pending YouTube ID takes precedence; otherwise a pending package plays its first
        /// playlist item; with neither, nothing is cast.
        /// </summary>
        private void LaunchPackage()
        {
            CurrentYoutubeId = CastPackagePage.YouTubeId;
            CurrentPackageListItem = CastPackagePage.PackageListItem;
            CurrentPlaylistReader = CastPackagePage.PlayListReader;

            // Clearing the source fields keeps a later page, even one for another device, from
            // replaying the same cast.
            CastPackagePage.YouTubeId = string.Empty;
            CastPackagePage.PackageListItem = null;
            CastPackagePage.PlayListReader = null;

            if (!string.IsNullOrEmpty(CurrentYoutubeId))
            {
                Device.CastYoutube(CurrentYoutubeId);
                return;
            }

            if (CurrentPackageListItem == null)
                return;

            LaunchPlaylistItem(0);
        }
        

        /// <summary>
        /// Each command pairs a label, a path relative to the device, and an icon geometry string
        /// taken from a XAML Path; the Method argument defaults to Post.
        /// </summary>
        private void LoadCommands()
        {
            Commands = new RokuDeviceCommands();

            string command;

            command = "keypress/home";
            Commands.AddCommand("Home", command, HomePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);
           
            // GetCommands returns the same List instance both times, so both assignments bind the
            // button list to one list.
            ButtonList.DataContext = Commands.GetCommands();
            

            command = "keypress/InputHDMI1";
            Commands.AddCommand("Computer", command, ComputerPath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);


            // These fixed values are spliced into the query strings of the package and channel
            // commands below.
            string packageId = "PACKAGE_ID_PLACEHOLDER";
            string ownerId = "OWNER_ID_PLACEHOLDER";
            string channelId = "testing 123";

            command = "/keypress/Power";
            Commands.AddCommand("Power", command, LightbulbPath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            command = "launch/dev/channelId?contentId=" + packageId + "&mediaType=shortFormVideo&packageId=" + packageId + "&ownerid=" + ownerId;
            Commands.AddCommand("Launch package", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            command = "input?mediaType=movie&contentId=" + packageId + "&mediaType=shortFormVideo&packageId=" + packageId + "&ownerid=" + ownerId;
            Commands.AddCommand("Deeplink package", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            command = "launch/dev/channelId?contentId=" + channelId + "&mediaType=shortFormVideo&channelName=" + channelId;
            Commands.AddCommand("Launch channel", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            command = "input?mediaType=movie&contentId=" + channelId + "&mediaType=shortFormVideo&channelName=" + channelId;
            Commands.AddCommand("Deeplink channel", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);


            command = "launch/dev";
            Commands.AddCommand("Mitaren home", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            command = "input?mediaType=movie&contentId=home&mediaType=shortFormVideo&action=home";
            Commands.AddCommand("DeepLink home", command, LighthousePath.Data.ToString(), RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post);

            ButtonList.DataContext = Commands.GetCommands();


        }

        /// <summary>
        /// Each log entry replaces the results text rather than adding to it.
        /// </summary>
        private void Device_LogEntry(string entry)
        {
            txtResults.Text = entry;
        }

        private async void Get_Click(object sender, RoutedEventArgs e)
        {
            await GetCommand(txtCommand.Text);
        }

        /// <summary>
        /// A null reply is shown as "nothing returned" rather than left blank.
        /// </summary>
        private async Task GetCommand(string command)
        {
            XDocument result = await Device.HandleGetCommandAsync(command);
            if (result != null)
                txtResults.Text = result.ToString();
            else
                txtResults.Text = "nothing returned";
        }
        private async void Post_Click(object sender, RoutedEventArgs e)
        {
            await PostCommand(txtCommand.Text);
        }

        private async Task PostCommand(string command)
        {
            XDocument result = await Device.HandlePostCommandAsync(command, string.Empty);
            if (result != null)
                txtResults.Text = result.ToString();
            else
                txtResults.Text = "nothing returned";
        }


        /// <summary>
        /// Sends the clicked command with its own HTTP method, then copies its text into the
        /// command box so it can be edited and resent with the Get or Post buttons.
        /// </summary>
        private async void ButtonList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                var command = item.DataContext as RokuDeviceCommands.RokuDeviceCommand;

                switch (command.Method)
                {
                    case RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Post:
                        await PostCommand(command.Command);
                        break;
                    case RokuDeviceCommands.RokuDeviceCommand.HttpMethod.Get:
                        await GetCommand(command.Command);
                        break;
                    default:
                        break;
                }

                txtCommand.Text = command.Command;
            }
        }

        private async void Channel_Click(object sender, RoutedEventArgs e)
        {
            string channelId = txtChannelName.Text;
            await Device.CastChannel(channelId);
        }

        private async void Youtube_Click(object sender, RoutedEventArgs e)
        {
            var youtubeId = txtYoutubeID.Text;
            await Device.CastYoutube(youtubeId);
        }

        private async void Package_Click(object sender, RoutedEventArgs e)
        {
            var packageId = txtPackageId.Text;
            var ownerId = txtOwnerId.Text;

            await Device.CastPackage(packageId, ownerId);
        }

        private async void ActiveApp_Click(object sender, RoutedEventArgs e)
        {
            var app = await Device.GetActiveApp();
            txtActiveApp.Text = app.Name;
        }

        /// <summary>
        /// Example: a button with Uid "Up" posts "/keypress/Up". The call isn't awaited, so the
        /// handler returns before the device answers, and the reply still lands in txtResults.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string command;

            // The button's Uid is the key name sent to the device; "mitaren" is the one Uid that
            // maps to a launch instead.
            string droid = (sender as Button).Uid;

            if (droid == "mitaren")
                command = "launch/dev";
            else
                command = "/keypress/" + droid;

            PostCommand(command);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_LayoutUpdated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The Uid of the newly selected ListBoxItem is the key name, e.g. "Select" posts
        /// "/keypress/Select".
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var key = (e.AddedItems[0] as ListBoxItem).Uid;

                string command = "/keypress/" + key;
                
                PostCommand(command);
            }
        }
        /// <summary>
        /// Sends the name of the released WPF Key as the key, e.g. releasing A posts "/keypress/A".
        /// </summary>
        private void Search_KeyUp(object sender, KeyEventArgs e)
        {
            var s = (e.Key).ToString();

            var command = "/keypress/" + s;

            PostCommand(command);
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {

            // Returns to the same list page instance that was passed in, so its list and log are
            // kept.
            this.NavigationService.Navigate(DeviceListPage);
            

        }
    }


    /// <summary>
    /// Keeps commands in the order they were added; GetCommands returns the Commands list itself,
    /// not a copy.
    /// </summary>
    public class RokuDeviceCommands
    {


        public RokuDeviceCommands()
        {
            Commands = new List<RokuDeviceCommand>();
        }

        public List<RokuDeviceCommand> Commands { get; set; }

        public void AddCommand(string label, string command, string pathData, RokuDeviceCommand.HttpMethod method = RokuDeviceCommand.HttpMethod.Post)
        {
            Commands.Add(new RokuDeviceCommand() { Command = command, CommandLabel = label, PathData = pathData, Method = method });
        }

        public List<RokuDeviceCommand> GetCommands()
        {
            return Commands;
        }



        /// <summary>
        /// One button entry: Command is the path sent to the device, CommandLabel the visible text,
        /// PathData the icon geometry and Method the HTTP verb used.
        /// </summary>
        public class RokuDeviceCommand
        {
            public enum HttpMethod
            {
                Post,
                Get
            }

            public string Command { get; set; }
            public string CommandLabel { get; set; }
            public string PathData { get; set; }
            public HttpMethod Method { get; set; }

        }
    }
}
