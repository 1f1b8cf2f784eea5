namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 带发送者的请求消息体
    /// </summary>
    /// <typeparam name="T">数据模型类</typeparam>
    public class IPCRequest<T> : IWithSender
    {
        /// <summary>
        /// 请求对象
        /// </summary>
        public T Content { get; set; }

        /// <summary>
        /// 发送者
        /// </summary>
        public ISender Sender { get; set; }
    }
}
