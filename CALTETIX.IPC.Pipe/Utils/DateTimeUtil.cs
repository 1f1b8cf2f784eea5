using System;

namespace CALTETIX.IPC.Pipe.Utils
{
    /// <summary>
    /// 时间工具
    /// </summary>
    internal static class DateTimeUtil
    {
        /// <summary>
        /// 获取当前时间戳（毫秒）
        /// </summary>
        public static long GetTimestamp()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }
}
