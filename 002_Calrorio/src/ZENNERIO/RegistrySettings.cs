using Microsoft.Win32;

namespace ZENNERIO
{
    /// <summary>
    /// Provides a Registry-interface for the Settings class.
    /// </summary>
    public class RegistrySettings
    {
        RegistryKey AppKey; // Root application path.
        /// <summary>
        /// Settings live under HKEY_CURRENT_USER\Software\&lt;strAppName&gt;, and the key is
        /// created if missing.
        /// </summary>
        public RegistrySettings( string strAppName )
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey( "Software", true );
            AppKey = rk.CreateSubKey( strAppName );
        }

        /// <summary>
        /// Removes a setting from the registry.
        /// </summary>
        /// <param name="strSetting">The name of the setting to remove (i.e. "PageTitle").</param>
        /// <param name="strGroup">The parent name to search for to remove the setting from 
        /// (i.e. "General" or "TestControl/Column").</param>
        public bool RemoveSetting( string strGroup, string strSetting )
        {
            try
            {
                // CreateSubKey is used even for reads and removals, so any group name used becomes
                // an empty key. '/' is an ordinary character in key names, so "TestControl/Column"
                // is one key, not two. A missing value makes DeleteValue throw, which returns
                // false.
                AppKey.CreateSubKey( strGroup ).DeleteValue( strSetting );
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value of the setting at the given index.
        /// </summary>
        /// <param name="strSetting">The name of the setting to retrieve value.</param>
        /// <param name="nIndex">The zero-based node position.</param>
        public void GetSetting( string strGroup, int nIndex, ref string strSetting, ref string strValue )
        {
            RegistryKey r = AppKey.CreateSubKey( strGroup );
            // Order follows what the registry returns. An index past the end throws
            // IndexOutOfRangeException.
            string[] s = r.GetValueNames();
            strSetting = s[ nIndex ];
            strValue = r.GetValue( strSetting ).ToString();
        }

        /// <summary>
        /// Retrieves the number of child nodes a particular section (strGroup).
        /// </summary>
        /// <param name="strGroup">The group of settings.</param>
        public int GetSettingCount( string strGroup )
        {
            // Counts values only, not subkeys.
            return AppKey.CreateSubKey( strGroup ).ValueCount;
        }

        /// <summary>
        /// Retrieves a setting from the registry as a string.
        /// </summary>
        /// <param name="strSetting">The name of the setting to retrieve (ie "PageTitle").</param>
        /// <param name="strGroup">The parent node (ie "CMNSiteOptions/General").</param>
        /// <param name="strDefault">The value to return if the setting was not found.</param>
        /// <returns>The setting value as a string.</returns>
        public string GetSetting( string strGroup, string strSetting, string strDefault )
        {
            // Unlike the XML settings, the default is not written back. A DWORD value comes back
            // as decimal text.
            return AppKey.CreateSubKey( strGroup ).GetValue( strSetting, strDefault ).ToString();
        }

        /// <summary>
        /// Saves a setting to the registry.
        /// </summary>
        /// <param name="strSetting">The name of the setting to store [Any format].</param>
        /// <param name="strGroup">The parent name to store the setting to.</param>
        public void SaveSetting( string strGroup, string strSetting, object objValue )
        {
            // The stored kind follows the runtime type: int becomes DWORD, string becomes a string
            // value, and other types such as bool are stored as their ToString text, e.g. "True".
            AppKey.CreateSubKey( strGroup ).SetValue( strSetting, objValue );
        }

        /// <summary>
        /// Retrieves a setting from the registry as a boolean.
        /// </summary>
        /// <param name="strSetting">The name of the setting to retrieve (ie "PageTitle").</param>
        /// <param name="strGroup">The parent node (ie "CMNSiteOptions/General").</param>
        /// <param name="bDefault">The value to return if the setting was not found.</param>
        /// <returns>The setting value as a boolean.</returns>
        public bool GetSettingBool( string strGroup, string strSetting )
        {
            return GetSettingBool( strGroup, strSetting, false );
        }
        public bool GetSettingBool( string strGroup, string strSetting, bool bDefault )
        {
            try
            {
                // bool.Parse accepts "True" or "false" in any case. A failure returns false, not
                // bDefault.
                return bool.Parse( GetSetting( strGroup, strSetting, bDefault.ToString() ) );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a setting from the registry as an integer.
        /// </summary>
        /// <param name="strSetting">The name of the setting to retrieve (ie "Top").</param>
        /// <param name="strGroup">The parent node (ie "CMNSIteOptions/Position").</param>
        /// <returns>The setting value as a integer.</returns>
        public int GetSettingInt( string strGroup, string strSetting, int nDefault )
        {
            try
            {
                return int.Parse( GetSetting( strGroup, strSetting, nDefault.ToString() ) );
            }
            catch
            {
                // A parse failure returns 0 rather than nDefault.
                return 0;
            }
        }

        /// <summary>
        /// Retrieves a setting from the registry as a float.
        /// </summary>
        /// <param name="strSetting">The name of the setting to retrieve (ie "Days").</param>
        /// <param name="strGroup">The parent node (ie "Testcontrol/EmailDistro/ChinaCronJob").</param>
        /// <returns>The setting value as a float.</returns>
        public float GetSettingFloat( string strGroup, string strSetting, float fDefault )
        {
            try
            {
               return float.Parse( GetSetting( strGroup, strSetting, fDefault.ToString() ) );
            }
            catch
            {
                // A parse failure returns 0 rather than fDefault.
                return 0;
            }
        }
    }
}
