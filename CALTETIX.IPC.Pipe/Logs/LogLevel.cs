namespace CALTETIX.IPC.Pipe.Logs
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Info,
        Wran,
        Error,
    }
}
