using System.Diagnostics;

namespace CALTETIX.IPC.Pipe.Utils
{
    /// <summary>
    /// 当前进程的环境信息
    /// </summary>
    internal static class EnvironmentalUtil
    {
        public static int GetSessionID()
        {
            return Process.GetCurrentProcess().SessionId;
        }

        public static string GetProcessName()
        {
            return Process.GetCurrentProcess().ProcessName;
        }
    }
}
