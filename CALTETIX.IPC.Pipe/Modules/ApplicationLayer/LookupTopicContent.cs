using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 寻找订阅主题请求
    /// </summary>
    [Serializable]
    internal class LookupTopicContent : Message
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 查询类型
        /// </summary>
        public string Pattern { get; set; }
    }
}
