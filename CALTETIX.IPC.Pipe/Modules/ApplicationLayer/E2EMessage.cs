using CALTETIX.IPC.Pipe.Extensions;
using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端对端的传值对象
    /// </summary>
    [Serializable]
    internal class E2EMessage : Message
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public byte[] Content { get; set; }
    }
}
