using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 发送请求的传值对象
    /// </summary>
    [Serializable]
    internal class Response : E2EMessage
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid AssociateID { get; set; }

        /// <summary>
        /// 结果
        /// </summary>
        public RequestResultType Result { get; set; }

        /// <summary>
        /// 结果消息
        /// </summary>
        public string ResultMessage { get; set; }
    }
}
