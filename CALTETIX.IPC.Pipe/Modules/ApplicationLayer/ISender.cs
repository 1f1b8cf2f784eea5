namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 发送者信息
    /// </summary>
    public interface ISender
    {
        /// <summary>
        /// 是否在线
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// 是否为激活状态
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// PID
        /// </summary>
        int PID { get; }

        /// <summary>
        /// 进程名称
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// 会话ID
        /// </summary>
        int SessionID { get; }
    }
}
