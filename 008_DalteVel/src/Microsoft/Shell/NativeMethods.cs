/*
 * Splits a command line into arguments with the shell's CommandLineToArgvW, copies them into
 * managed strings, and frees the native array afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        /// <summary>
        /// Signature for a window-message callback that reports through handled whether it consumed
        /// the message.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        #region CommandLineToArgvW
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)]
            string cmdLine,
            out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// The native result is one block that holds numArgs pointers to UTF-16 strings. Each
        /// pointer is read at offset i times the pointer size (8 bytes in a 64-bit process) and its
        /// string is copied. A zero return throws Win32Exception.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine) {
            IntPtr argv = IntPtr.Zero;
            try {
                Int32 numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero) {
                    throw new System.ComponentModel.Win32Exception();
                }
                var result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally {
                // Runs in finally, so the block is freed even if copying throws. LocalFree on
                // IntPtr.Zero, the value after a failed call, does nothing.
                IntPtr p = _LocalFree(argv);
            }
        }
        #endregion
    }
}
