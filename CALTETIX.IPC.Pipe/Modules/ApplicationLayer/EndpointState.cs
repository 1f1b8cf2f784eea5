using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 终端信息
    /// </summary>
    [Serializable]
    internal class EndpointState : ISender
    {
        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// 是否为激活状态
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// PID
        /// </summary>
        public int PID { get; set; }

        /// <summary>
        /// 进程名称
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 会话ID
        /// </summary>
        public int SessionID { get; set; }

        public override string ToString()
        {
            return $"{ProcessName} {SessionID} {PID}";
        }
    }
}
