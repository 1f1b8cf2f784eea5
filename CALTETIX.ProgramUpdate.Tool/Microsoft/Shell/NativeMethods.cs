/*
 * Splits a command line into arguments with the shell's CommandLineToArgvW function, copies each
 * argument into a managed string and then frees the native array that the call returned.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine,
            out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr pArgv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                pArgv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A null result means the call failed, and it is reported as a Win32Exception.
                if (pArgv == IntPtr.Zero)
                    throw new System.ComponentModel.Win32Exception();
                string[] argv = new string[numArgs];
                for (int i = 0; i < numArgs; ++i)
                {
                    // The result is an array of string pointers, so entry i sits at i times the
                    // pointer size: byte 16 for the third argument in a 64-bit process.
                    IntPtr pStr = Marshal.ReadIntPtr(pArgv, i * Marshal.SizeOf(typeof(IntPtr)));
                    argv[i] = Marshal.PtrToStringUni(pStr);
                }
 
                return argv;
            }
            finally
            {
                // Runs on success and on failure alike, releasing the native array with LocalFree.
                _LocalFree(pArgv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}

namespace Microsoft.Shell
{
    /// <summary>
    /// Window message identifiers.
    /// </summary>
    public enum WM
    {
        NULL = 0x0000,
        ACTIVATE = 0x0006,
        NCHITTEST = 0x0084,
        SYSCOMMAND = 0x0112
    }
}
