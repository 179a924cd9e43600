using System.Windows;
using System.Windows.Controls;

namespace Calrorio.Tutorials
{
    /// <summary>
    /// First-run opt-ins; each box is the user setting of the same name that settings shows.
    /// </summary>
    public partial class OptInsSetupPage : Page
    {
        bool _loading = true;

        public OptInsSetupPage()
        {
            InitializeComponent();
            // Same defaults as the settings page.
            chkSendNotificationEmails.IsChecked = App.GetUserSettingBool("SendNotificationEmails", true);
            chkPlaySounds.IsChecked = App.GetUserSettingBool("PlaySounds", true);
            chkWakeWordEnabled.IsChecked = App.GetUserSettingBool("WakeWordEnabled", false);
            chkCloseToTray.IsChecked = App.GetUserSettingBool("CloseToTray", true);
            _loading = false;
        }

        private void OptIn_Changed(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            CheckBox box = (CheckBox)sender;
            // The box's name less its "chk" prefix is the setting's name.
            App.SaveUserSetting(box.Name.Substring(3), box.IsChecked == true);
        }
    }
}
