using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 接收请求的传值对象
    /// </summary>
    [Serializable]
    internal class Request : E2EMessage
    {
        /// <summary>
        /// 响应条件
        /// </summary>
        public RequestCondition Condition { get; set; }
    }
}
