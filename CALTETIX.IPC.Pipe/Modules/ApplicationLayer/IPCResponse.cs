namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 带发送者的响应消息体
    /// </summary>
    /// <typeparam name="T">数据模型类</typeparam>
    public class IPCResponse<T> : IWithSender, IWithRequestResult
    {
        /// <summary>
        /// 响应内容
        /// </summary>
        public T Content { get; set; }

        /// <summary>
        /// 请求结果
        /// </summary>
        public RequestResultType RequestResult { get; set; }

        /// <summary>
        /// 请求结果消息
        /// </summary>
        public string ResultMessage { get; set; }

        /// <summary>
        /// 发送者
        /// </summary>
        public ISender Sender { get; set; }
    }
}
