using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Utils;
using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 传值对象
    /// </summary>
    [Serializable]
    internal class Message : IMessage, IWithSender
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 发送者信息
        /// </summary>
        public ISender Sender { get; set; } = new EndpointState().Init();

        /// <summary>
        /// Timestamp
        /// </summary>
        public long Timestamp { get; set; } = DateTimeUtil.GetTimestamp();
    }
}
