/*
 * Sets, clears and reads the current user's screensaver settings under Control Panel\Desktop in
 * HKEY_CURRENT_USER. Writes are followed by SystemParametersInfo calls so the running session
 * picks up the change. Every method catches exceptions and returns false or 0 instead of throwing.
 * All values are stored as registry strings.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Calrorio;

public static class ScreensaverRegistration
{
    private const string DesktopKey = @"Control Panel\Desktop";
    private const string ScrExeValue = "SCRNSAVE.EXE";
    private const string ActiveValue = "ScreenSaveActive";
    private const string TimeoutValue = "ScreenSaveTimeOut";
    /// <summary>
    /// In seconds, so 600 is ten minutes.
    /// </summary>
    private const int DefaultTimeout = 600;

    private const int SPI_SETSCREENSAVEACTIVE = 0x0011;
    private const int SPI_SETSCREENSAVETIMEOUT = 0x000F;
    /// <summary>
    /// UPDATEINIFILE saves the setting to the user profile, and SENDCHANGE broadcasts the change to
    /// top-level windows.
    /// </summary>
    private const int SPIF_UPDATEINIFILE = 0x0001;
    private const int SPIF_SENDCHANGE = 0x0002;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SystemParametersInfo(int uiAction, int uiParam, nint pvParam, int fWinIni);

    /// <summary>
    /// Returns true whenever no exception occurs. The results of SystemParametersInfo do not affect
    /// the return value. A timeout of 300 is written as the string "300".
    /// </summary>
    public static bool SetAsDefault(string scrPath, int timeoutSeconds = DefaultTimeout)
    {
        try
        {
            // Opens the key for writing, creating it if it does not exist.
            using (var key = Registry.CurrentUser.CreateSubKey(DesktopKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(ScrExeValue, scrPath, RegistryValueKind.String);
                key.SetValue(ActiveValue, "1", RegistryValueKind.String);
                key.SetValue(TimeoutValue, timeoutSeconds.ToString(), RegistryValueKind.String);
            }

            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 1, System.IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
            SystemParametersInfo(SPI_SETSCREENSAVETIMEOUT, timeoutSeconds, System.IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);

            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    public static bool RemoveAsDefault()
    {
        try
        {
            using (var key = Registry.CurrentUser.CreateSubKey(DesktopKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // Passing false means an absent value raises no exception, so removing an unset
                // screensaver still returns true.
                key.DeleteValue(ScrExeValue, false);
                // The stored timeout is left unchanged.
                key.SetValue(ActiveValue, "0", RegistryValueKind.String);
            }

            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 0, System.IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);

            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    public static bool IsDefault()
    {
        try
        {
            // Opened read-only. A missing key counts as not being the default.
            using var key = Registry.CurrentUser.OpenSubKey(DesktopKey);
            if (key == null) return false;

            var value = key.GetValue(ScrExeValue);
            if (value == null) return false;

            var path = value.ToString();
            if (string.IsNullOrEmpty(path)) return false;

            // Matches by substring, ignoring case, so any configured path that contains the marker
            // anywhere counts as this screensaver.
            return path.IndexOf("WelveZa", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns 0 when the key or value is missing, when the value does not parse as an integer, or
    /// when reading fails. A result of 0 therefore cannot be told apart from a stored zero.
    /// </summary>
    public static int GetTimeout()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(DesktopKey);
            if (key == null) return 0;

            var value = key.GetValue(TimeoutValue);
            if (value != null && int.TryParse(value.ToString(), out var seconds))
                return seconds;
        }
        catch { }

        return 0;
    }
}
