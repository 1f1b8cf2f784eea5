using System;
using System.Collections.Generic;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 寻找订阅主题响应
    /// </summary>
    [Serializable]
    internal class LookupTopicResult : Message
    {
        /// <summary>
        /// 主题集合
        /// </summary>
        public IEnumerable<string> Topics { get; set; }

        /// <summary>
        /// 请求关联ID
        /// </summary>
        public Guid AssociateID { get; set; }
    }
}
