/*
 * Shows and edits how channel content is synchronized, reading and writing App installation
 * settings and pushing the chosen schedule into App.ChannelManager. The page switches between a
 * display grid and a change grid, and RunCommand is the single dispatcher for button tags and for
 * internal steps such as applying a sync mode. LoadSettings fills the summary text from stored
 * flags; when called with bFirstTime it also re-runs the stored manual or scheduled mode through
 * RunCommand. Schedule combo boxes are parsed into hour-based TimeSpans, saved, and the
 * ChannelManager's derived strings are shown back. The owner learns the user is done through
 * ButtonClick("ok").
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for SyncSettingsPage.xaml
    /// </summary>
    public partial class SyncSettingsPage : Page
    {
        public bool LoadedInSettingsPage = false;
        
        #region Event Handling
        public delegate void ButtonClickDelegate (string strCommand);
        public event ButtonClickDelegate ButtonClick;
        #endregion

        public SyncSettingsPage()
        {
            InitializeComponent();

            // Once a user email is known, the Next step is hidden and only the page's other
            // buttons remain.
            if (string.IsNullOrEmpty(App.CurrentUserEmail) == false)
            {
                NextButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// RunCommand("manualsync") and RunCommand("synconschedule") call LoadSettings(false)
        /// themselves, so only the outer call may pass true; passing true inside them would recurse
        /// without end.
        /// </summary>
        public void LoadSettings(bool bFirstTime = false)
        {
            txtSyncOnSchedule.Text = App.GetInstallationSettingBool("SyncOnSchedule") ? "sync on schedule" : "sync manually";
            txtSyncWhilePlaying.Text = App.GetInstallationSettingBool("SyncWhilePlaying") ? "sync while playing" : "NOT sync while playing";
            txtSyncWhileIdle.Text = App.GetInstallationSettingBool("SyncWhenIdle") ? "sync when idle" : "NOT sync when idle";
            txtSyncMinimally.Text = App.GetInstallationSettingBool("SyncMinimal") ? "sync minimally" : "sync everything";
            chkDownloadVeamFiles.IsChecked = App.GetInstallationSettingBool("DownloadVeamFiles", false);

            // The default of true means a missing setting is treated as manual sync.
            if (App.GetInstallationSettingBool("SyncManually", true))
            {
                txtTimeCalc.Text = "content will only synchronize on demand";
                txtTimeSettings.Text = "no schedule set for channel synchornization";
                txtSleepWarning.Visibility = Visibility.Collapsed;
                if(bFirstTime)
                {
                    RunCommand("manualsync");
                    // Set after RunCommand so the status page's mode reflects the command just
                    // applied.
                    App.StatusPage.CurrentChannelSyncMode = StatusPage.ChannelSyncMode.WaitingForManualSync;
                }
            }
            else
            {
                if(bFirstTime)
                {
                    // "scheduleok" re-applies the stored SyncMode flags and reloads settings, then
                    // switches to the display grid; when reached from "change", that caller sets
                    // the grids again afterwards, so the change grid stays visible.
                    RunCommand("synconschedule");
                    RunCommand("scheduleok");
                    App.StatusPage.CurrentChannelSyncMode = StatusPage.ChannelSyncMode.WaitingOnTimer;
                }

                // Stored values are the combo box strings, e.g. "3pm", so they can be restored as
                // the selection and parsed into a TimeSpan.
                string value = App.GetInstallationSetting("ScheduledSyncStartTime");
                if (string.IsNullOrEmpty(value) == false)
                {
                    StartSyncTime.SelectedValue = value;
                    App.ChannelManager.ScheduledSyncStartTime = ParseScheduledTime(value);
                }

                value = App.GetInstallationSetting("ScheduledSyncEndTime");
                if (string.IsNullOrEmpty(value) == false)
                {
                    EndSyncTime.SelectedValue = value;
                    App.ChannelManager.ScheduledSyncEndTime = ParseScheduledTime(value);
                }

                PopulateCalcStrings();
            }
        }

        private void SyncStatusButton_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.RunCommand("channelsync");
        }

        /// <summary>
        /// Selection changes are only acted on while a drop-down is open.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //ignore events raised while the page is still being initialized
            if (StartSyncTime == null || EndSyncTime == null || txtTimeCalc == null)
            {
                return;
            }

            // Assignments to SelectedValue made in code, such as in LoadSettings, happen with both
            // drop-downs closed and are skipped here, so only user choices save the schedule
            // again.
            if(StartSyncTime.IsDropDownOpen==false && EndSyncTime.IsDropDownOpen==false)
            {
                return;
            }

            PopulateCalcStrings();
        }

        /// <summary>
        /// An empty selection leaves both the ChannelManager value and the stored setting
        /// untouched; the three text boxes are refreshed from ChannelManager either way, after any
        /// new times are set.
        /// </summary>
        private void PopulateCalcStrings()
        {
            string value = StartSyncTime.SelectedValue?.ToString();
            if (string.IsNullOrEmpty(value) == false)
            {
                App.ChannelManager.ScheduledSyncStartTime = ParseScheduledTime(value);
                App.SaveInstallationSetting("ScheduledSyncStartTime", value);

            }

            value = EndSyncTime.SelectedValue?.ToString();
            if (string.IsNullOrEmpty(value) == false)
            {
                App.ChannelManager.ScheduledSyncEndTime = ParseScheduledTime(value);
                App.SaveInstallationSetting("ScheduledSyncEndTime", value);
            }

            txtTimeCalc.Text = App.ChannelManager.TimeCalcString;
            txtTimeSettings.Text = App.ChannelManager.TimeSettingsString;
            txtDebugInfo.Text = App.ChannelManager.DebugString;
        }

        /// <summary>
        /// Converts a combo box value into an hour of the day; "midnight" gives 0:00 and "noon"
        /// 12:00.
        /// </summary>
        private TimeSpan ParseScheduledTime(string s)
        {
            TimeSpan ts = new TimeSpan();

            if (s.ToString() == "midnight")
            {
                ts = new TimeSpan(0);
            }
            else if (s.ToString() == "noon")
            {
                ts = new TimeSpan(12, 0, 0);
            }
            else
            {
                // For example "3pm" sets bPM, strips to "3", becomes 15 and returns 15:00, while
                // "9am" returns 9:00; any other text makes int.Parse throw a FormatException.
                bool bPM = false;
                if (s.IndexOf("pm") > -1)
                {
                    bPM = true;
                }
                s = s.Replace("pm", "");
                s = s.Replace("am", "");
                int n = int.Parse(s);
                if (bPM)
                {
                    n += 12;
                }
                ts = new TimeSpan(n, 0, 0);
            }

            return ts;
        }

        private void ManualSync_Checked(object sender, RoutedEventArgs e)
        {

        }

        #region DebugInfo
        /// <summary>
        /// The text is refreshed on every click, even when the click hides the box.
        /// </summary>
        private void ShowDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            txtDebugInfo.Text =  App.ChannelManager.DebugString;

            if (txtDebugInfo.Visibility == Visibility.Collapsed)
            {
                txtDebugInfo.Visibility = Visibility.Visible;
            }
            else
            {
                txtDebugInfo.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick("ok");
            }
        }

        /// <summary>
        /// The button's Tag names the command and must be set; it is lower-cased here and again in
        /// RunCommand.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string s = (sender as Button).Tag.ToString().ToLower();
            RunCommand (s);
        }

        /// <summary>
        /// Every command is logged first; an unknown command throws, so the status page's sync time
        /// boxes are refreshed only after a recognised command.
        /// </summary>
        public void RunCommand (string strCommand)
        {
            App.LogEntry("commands", "SyncSettingsPage.RunCommand(" + strCommand + ")");

            switch (strCommand.ToLower())
            {
                // Applies the stored SyncMode to the idle, playing and minimal flags before
                // reloading, so the summary text shows the mode's effect.
                case "scheduleok":
                {
                    string strSyncMode = App.GetInstallationSetting("SyncMode");
                    LoadSyncMode(strSyncMode);
                    LoadSettings();
                    DisplaySettingsGrid.Visibility = Visibility.Visible;
                    ChangeSettingsGrid.Visibility = Visibility.Collapsed;
                    break;
                }
                case "manualok":
                {
                    LoadSettings();
                    DisplaySettingsGrid.Visibility = Visibility.Visible;
                    ChangeSettingsGrid.Visibility = Visibility.Collapsed;
                    break;
                }
                // Raises the same "ok" notification as the OK button.
                case "next":
                {
                    if (ButtonClick != null)
                    {
                        ButtonClick("ok");
                    }
                    break;
                }
                // LoadSettings(true) re-runs the stored manual or scheduled mode so the change
                // grid opens with that mode's panel and highlight already selected.
                case "change":
                {
                    LoadSettings(true);
                    DisplaySettingsGrid.Visibility = Visibility.Collapsed;
                    ChangeSettingsGrid.Visibility = Visibility.Visible;
                    break;
                }

                #region manualsync & synconschedule
                // Resets both mode buttons to the same unselected background, shows both
                // recommendation texts and hides both option panels.
                case "closealldetails":
                {
                    ManualSyncButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#34000000");
                    SyncOnScheduleRecomendations.Visibility = Visibility.Visible;
                    ManualSyncRecommendations.Visibility = Visibility.Visible;
                    SyncOnScheduleButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#34000000");
                    ManualSyncPanelOptions.Visibility = Visibility.Collapsed;
                    SchedulePanelOptions.Visibility = Visibility.Collapsed;
                    break;
                }
                // The chosen mode's button gets the darker background and its option panel is
                // shown, while only the other mode's recommendation text stays visible;
                // "synconschedule" mirrors this.
                case "manualsync":
                {
                    App.SaveInstallationSetting("SyncManually", true);
                    App.SaveInstallationSetting("SyncOnSchedule", false);
                    LoadSettings(false);
                    ManualSyncButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#88000000");
                    SyncOnScheduleRecomendations.Visibility = Visibility.Visible;
                    ManualSyncRecommendations.Visibility = Visibility.Collapsed;
                    SyncOnScheduleButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#34000000");
                    ManualSyncPanelOptions.Visibility = Visibility.Visible;
                    SchedulePanelOptions.Visibility = Visibility.Collapsed;
                    break;
                }
                case "synconschedule":
                {
                    App.SaveInstallationSetting("SyncManually", false);
                    App.SaveInstallationSetting("SyncOnSchedule", true);
                    LoadSettings(false);
                    SyncOnScheduleButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#88000000");
                    ManualSyncRecommendations.Visibility = Visibility.Visible;
                    SyncOnScheduleRecomendations.Visibility = Visibility.Collapsed;
                    ManualSyncButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#34000000");
                    SchedulePanelOptions.Visibility = Visibility.Visible;
                    ManualSyncPanelOptions.Visibility = Visibility.Collapsed;
                    break;
                }
                #endregion


                default:
                {
                    // The command is appended directly after "RunCommand" in the message, with no
                    // separator.
                    throw new Exception("invalid command in RunCommand"+strCommand);
                }
            }
            App.StatusPage.SetSyncTimeTextBoxes();
        }

        /// <summary>
        /// Marking the routed event handled stops it from bubbling to parent elements' click
        /// handlers.
        /// </summary>
        private void CloseDetails_Click(object sender, RoutedEventArgs e)
        {
            this.RunCommand("closealldetails");
            e.Handled = true;
        }

        /// <summary>
        /// Loaded can fire again whenever the page returns to the visual tree, so the summary is
        /// rebuilt each time.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();

        }

        /// <summary>
        /// The CheckBox's Tag picks the setting to save; untagged boxes are ignored and an unknown
        /// tag is shown in a message box.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            if (cb.Tag == null)
            {
                return;
            }

            string strTag = cb.Tag.ToString();
            // An indeterminate state (null) is saved as false.
            bool bValue = cb.IsChecked.GetValueOrDefault();

            switch (strTag)
            {
                case "sync when idle":
                {
                    App.SaveInstallationSetting("SyncWhenIdle", bValue);
                    break;
                }
                case "sync while playing":
                {
                    App.SaveInstallationSetting("SyncWhilePlaying", bValue);
                    break;
                }
                case "download veam files"://key name needs to be same as name for lack of better setup rn where option displayed
                {
                    App.SaveInstallationSetting("DownloadVeamFiles", bValue);
                    // When a manifest is already loaded, it is updated too, so it follows the new
                    // choice.
                    if (App.IncomingManifest != null)
                    {
                        App.IncomingManifest.DownloadMediaFiles = bValue;
                    }
                    break;
                }
                default:
                {
                    MessageBox.Show(strTag);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a sync mode name to three flags: "schedule only" turns all off, "sync minimally"
        /// turns all on, and any other string, null included, turns on idle and playing syncing
        /// with minimal off.
        /// </summary>
        private void LoadSyncMode(string strMode)
        {
            switch (strMode)
            {
                case "schedule only":
                {
                    App.SaveInstallationSetting("SyncWhenIdle", false);
                    App.SaveInstallationSetting("SyncWhilePlaying", false);
                    App.SaveInstallationSetting("SyncMinimal", false);
                    break;
                }
                case "sync minimally":
                {
                    App.SaveInstallationSetting("SyncWhenIdle", true);
                    App.SaveInstallationSetting("SyncWhilePlaying", true);
                    App.SaveInstallationSetting("SyncMinimal", true);
                    break;
                }
                default:
                {
                    App.SaveInstallationSetting("SyncWhenIdle", true);
                    App.SaveInstallationSetting("SyncWhilePlaying", true);
                    App.SaveInstallationSetting("SyncMinimal", false);
                    break;
                }
            }
        }

        /// <summary>
        /// Untagged radio buttons are ignored; otherwise the Tag is stored as SyncMode and its
        /// flags are applied at once.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;

            if (rb.Tag == null)
            {
                return;
            }

            string strMode = rb.Tag.ToString();
            App.SaveInstallationSetting("SyncMode", strMode);

            this.LoadSyncMode(strMode);
        }

        /// <summary>
        /// Does the same as SyncStatusButton_Click.
        /// </summary>
        private void ChannelSync_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.RunCommand("channelsync");
        }
    }
}
