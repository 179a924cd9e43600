using Microsoft.Win32;

namespace Calrorio
{
    /// <summary>
    /// Reads and writes one value under SubKey of BaseRegistryKey (the current user's hive by default).
    /// </summary>
    public class ModifyRegistry
    {
        public RegistryKey BaseRegistryKey { get; set; } = Registry.CurrentUser;
        public string SubKey { get; set; }

        /// <summary>The value, or null when the key or value is missing.</summary>
        public string Read(string keyName)
        {
            using (RegistryKey key = BaseRegistryKey.OpenSubKey(SubKey))
                return key?.GetValue(keyName)?.ToString();
        }

        public bool Write(string keyName, object value)
        {
            using (RegistryKey key = BaseRegistryKey.CreateSubKey(SubKey))
            {
                if (key == null) return false;
                key.SetValue(keyName, value);
                return true;
            }
        }
    }
}
