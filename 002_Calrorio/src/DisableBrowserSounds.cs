/*
 * Silences browser navigation sounds in two ways. DisableClickSounds turns on the navigation-sound
 * feature control through urlmon for the calling thread and for the process.
 * DisableSoundsInRegistry empties the current user's Explorer Navigating sound entry through
 * ModifyRegistry.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Calrorio
{
    public class DisableBrowserSounds
    {
        private const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;
        private const int SET_FEATURE_ON_THREAD = 0x00000001;
        private const int SET_FEATURE_ON_PROCESS = 0x00000002;
        private const int SET_FEATURE_IN_REGISTRY = 0x00000004;
        private const int SET_FEATURE_ON_THREAD_LOCALMACHINE = 0x00000008;
        private const int SET_FEATURE_ON_THREAD_INTRANET = 0x00000010;
        private const int SET_FEATURE_ON_THREAD_TRUSTED = 0x00000020;
        private const int SET_FEATURE_ON_THREAD_INTERNET = 0x00000040;
        private const int SET_FEATURE_ON_THREAD_RESTRICTED = 0x00000080;

        /// <summary>
        /// The return is marshalled as a plain int status code, and DisableClickSounds ignores it.
        /// </summary>
        [DllImport("urlmon.dll", EntryPoint = "CoInternetSetFeatureEnabled")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int CoInternetSetFeatureEnabled(int FeatureEntry, [MarshalAs(UnmanagedType.U4)] int dwFlags, bool fEnable);

        /// <summary>
        /// Writes an empty string to the unnamed value under the .Current key and returns true
        /// whatever the write does.
        /// </summary>
        public static bool DisableSoundsInRegistry()
        {
            ModifyRegistry registry = new ModifyRegistry()
            {
                BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser,
                SubKey = "AppEvents\\Schemes\\Apps\\Explorer\\Navigating\\.Default"
            };
            string strKeyName = "";
            registry.Read(strKeyName);
            registry.SubKey = "AppEvents\\Schemes\\Apps\\Explorer\\Navigating\\.Current";
            registry.Write(string.Empty, string.Empty);
            return true;
        }

        public static void DisableClickSounds()
        {
            // The thread flag covers the calling thread and the process flag covers the rest of
            // the process, so both calls are made to set both scopes.
            CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS, SET_FEATURE_ON_THREAD, true);
            CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS, SET_FEATURE_ON_PROCESS, true);
        }
    }
}
