/*
 * Exposes the Win32 SetThreadExecutionState call and its flag constants. Callers combine the flags
 * with bitwise OR to keep the system or display from sleeping.
 */
namespace TelmeTo
{
    static class SleepUtil
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState( uint esFlags );

        // Friendly name of the thread state flags.
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
    }
}
