using System;
using System.Diagnostics;

namespace CALTETIX.IPC.Pipe.Logs
{
    /// <summary>
    /// 通信日志，写入跟踪输出
    /// </summary>
    internal static class Logger
    {
        public static void Log(LogLevel level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}", "CALTETIX.IPC.Pipe");
        }
    }
}
