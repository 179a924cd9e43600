/*
 * Splits a command-line string into arguments using the shell32 CommandLineToArgvW call. Each
 * returned native string is copied into a managed array, and the native block is released with
 * LocalFree. The file also declares a window-message handler delegate and a two-value message
 * enum.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    static internal class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)]string cmdLine,
            out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            // argv starts at IntPtr.Zero so the finally block has a defined value to pass if the
            // native call throws.
            IntPtr argv = IntPtr.Zero;
            try
            {
                Int32 numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception();
                }
                var result = new string[numArgs];
                for (int i = 0; i < numArgs; ++i)
                {
                    // argv points to an array of numArgs pointers, so entry i sits i pointer-sizes
                    // in; in a 64-bit process entry 2 is read at offset 16.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }
                return result;
            }
            finally
            {
                // Runs on success and on throw, after every string has already been copied into
                // managed memory.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }

    /// <summary>
    /// Window message numbers, as a MessageHandler receives them.
    /// </summary>
    internal enum WM
    {
        NULL = 0x0000,
        COPYDATA = 0x004A,
    }
}
