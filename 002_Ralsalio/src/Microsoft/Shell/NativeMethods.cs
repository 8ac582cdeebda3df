using System;
using System.Linq;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.IO.Pipes;
using System.Security.Principal;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        /// <summary>
        /// Signature for a window message hook that reports through handled whether it consumed the
        /// message.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        // Win32 API functions
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);
        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Managed wrapper for the Win32 API CommandLineToArgvW()
        /// </summary>
        /// <param name="cmdLine">The command line to be parsed</param>
        /// <returns>The parsed arguments as a string array</returns>
        /// <exception cref="Win32Exception">If the Win32 API call fails</exception>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try {
                int numArgs = 0;

                // Invoke the API to parse the command line
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // On failure the API returns a null pointer and sets the last Win32 error, which
                // the parameterless Win32Exception picks up.
                if (argv == IntPtr.Zero) {
                    throw new System.ComponentModel.Win32Exception();
                }

                // Extract args from pointer list
                string[] args = new string[numArgs];
                for (int i = 0; i < numArgs; ++i) {
                    // The result is an array of pointers to UTF-16 strings; each one is read at an
                    // offset of the pointer size, 4 or 8 bytes depending on the process.
                    IntPtr current = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    args[i] = Marshal.PtrToStringUni(current);
                }

                // The strings are copied into managed memory first, so freeing the native block in
                // finally does not affect the returned array.
                return args;
            } finally {
                // Free memory obtained by CommandLineToArgW.
                _LocalFree(argv);
            }
        }
    }
}
