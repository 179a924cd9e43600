/*
 * Wraps kernel32 so that FlushMemory can ask Windows to trim the current process's working set.
 */
using System;
using System.Runtime.InteropServices;

namespace Calrorio
{
    class SetProcessWorkingSize
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Returns false only when a managed exception is thrown and logged; the API's own boolean
        /// result is not checked.
        /// </summary>
        public static bool FlushMemory()
        {
            try
            {
                // setting -1, -1 trims the process working set
                SetProcessWorkingSetSize(GetCurrentProcess(), new IntPtr(-1), new IntPtr(-1));
                return true;
            }
            catch (Exception e)
            {
                App.LogException(e);
                return false;
            }

        }
    }

}
