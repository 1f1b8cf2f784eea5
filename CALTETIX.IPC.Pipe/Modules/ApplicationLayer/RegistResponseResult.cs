using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 注册响应结果
    /// </summary>
    [Serializable]
    internal class RegistResponseResult : Message
    {
        /// <summary>
        /// 请求关联ID
        /// </summary>
        public Guid AssociateID { get; set; }

        /// <summary>
        /// 结果
        /// </summary>
        public RegistResponseResultType Result { get; set; }
        
        /// <summary>
        /// 结果消息
        /// </summary>
        public string ResultMessage { get; set; }
    }
}
