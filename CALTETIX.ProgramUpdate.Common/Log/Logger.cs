using System;
using System.Diagnostics;
using System.IO;
using CALTETIX.ProgramUpdate.Common.Models;

namespace CALTETIX.ProgramUpdate.Common.Log
{
    /// <summary>
    /// Writes log lines to Logs\{process name}.log under AppConfig's CommonApplicationData, one file
    /// per program, so the Tool and the Background never write the same file.
    /// </summary>
    public static class Logger
    {
        private static readonly object fileLock = new object();
        private static readonly string processName = Process.GetCurrentProcess().ProcessName;

        public static void Log(LogLevel level, string message)
        {
            Log(level, message, null);
        }

        public static void Log(LogLevel level, string message, string method)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}]{(string.IsNullOrEmpty(method) ? "" : $" [{method}]")} {message}{Environment.NewLine}";
            try
            {
                lock (fileLock)
                {
                    var folder = Path.Combine(AppConfig.Instance.CommonApplicationData, "Logs");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, processName + ".log"), line);
                }
            }
            catch
            {
                // Logging never stops the caller.
            }
        }
    }
}
