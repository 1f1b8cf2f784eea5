namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 带发送者
    /// </summary>
    public interface IWithSender
    {
        /// <summary>
        /// 发送者
        /// </summary>
        ISender Sender { get; set; }
    }
}
