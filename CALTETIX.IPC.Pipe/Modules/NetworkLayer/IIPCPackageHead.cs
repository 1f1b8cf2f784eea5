namespace CALTETIX.IPC.Pipe.Modules.NetworkLayer
{
    /// <summary>
    /// 数据包头
    /// </summary>
    internal interface IIPCPackageHead
    {
        /// <summary>
        /// 发送方的管道地址
        /// </summary>
        string SourceIPCAddress { get; }
    }
}
