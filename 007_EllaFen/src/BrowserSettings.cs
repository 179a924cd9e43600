/*
 * Routes settings reads and writes to whoever handles SettingsEvent, passing "save" or "get" with
 * the value by reference. With no subscriber, saves are dropped and every read returns an empty
 * string.
 */
namespace EllaFen
{
    public class BrowserSettings
    {
        public delegate void SettingsEventDelegate(string strEvent, string setting, ref string value);
        public event SettingsEventDelegate SettingsEvent;

        public void SaveSetting(string setting, string value)
        {
            if (this.SettingsEvent != null)
                this.SettingsEvent("save", setting, ref value);
        }

        public string GetSetting(string setting)
        {
            string returnValue = string.Empty;
            if (this.SettingsEvent != null)
                this.SettingsEvent("get", setting, ref returnValue);

            return returnValue;
        }
    }
}
