/*
 * Drives a companion app by launching mitarenuwp: links, one link per operation, with every input
 * carried in the link's query string. Only SendURLToMitarenUWP returns the launch result; the
 * other methods are async void, so callers cannot await them or observe their failures.
 */
using System;
using System.Windows;

namespace Calrorio
{
    /// <summary>
    /// Each method hands work to the companion app by launching a mitarenuwp: link, so every value
    /// it needs travels in that link's query string.
    /// </summary>
    public class MitarenUWPInterface
    {
        public async System.Threading.Tasks.Task<bool> SendURLToMitarenUWP(string strURL, string strTitle)
        {
            // Null arguments become empty strings before escaping, so a null title still yields a
            // well-formed title= pair.
            return await Windows.System.Launcher.LaunchUriAsync(new Uri("mitarenuwp://navigate?url=" + Uri.EscapeDataString(strURL ?? string.Empty) + "&title=" + Uri.EscapeDataString(strTitle ?? string.Empty)));
        }

        public async void InitPushNotifications()
        {
            // The App values are joined into the query exactly as they are, with no escaping.
            await Windows.System.Launcher.LaunchUriAsync(new Uri("mitarenuwp://initpushnotifications?wpfapppath=" + App.GetAppPath() +
                "&wpfdatapath=" + App.GetDataPath() + "&installationid=" + App.InstallationID +
                "&userid=" + App.CurrentUserID + "&username=" + App.CurrentUserName + "&useremail=" + App.CurrentUserEmail));
        }
        public async void InitUWPAppSettings()
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("mitarenuwp://settings?wpfapppath=" + App.GetAppPath() +
                "&wpfdatapath=" + App.GetDataPath() + "&installationid=" + App.InstallationID +
                "&userid=" + App.CurrentUserID + "&username=" + App.CurrentUserName + "&useremail=" + App.CurrentUserEmail));

        }
        /// <summary>
        /// A null strParameter joins as an empty string, which produces "param=".
        /// </summary>
        public async void RunUWPAppCommand(string strAction, string strParameter = null)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("mitarenuwp://command?action=" + strAction + "&param=" + strParameter));

        }
        public async void ShowOSK(bool bShow = true)
        {
            // bool.ToString produces "True" or "False", so the link ends in show=True or
            // show=False.
            await Windows.System.Launcher.LaunchUriAsync(new Uri("mitarenuwp://osk?show=" + bShow.ToString()));

        }
    }
}
