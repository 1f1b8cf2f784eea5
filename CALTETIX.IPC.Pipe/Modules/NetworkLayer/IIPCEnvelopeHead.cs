using CALTETIX.IPC.Pipe.Modules.TransferLayer;

namespace CALTETIX.IPC.Pipe.Modules.NetworkLayer
{
    /// <summary>
    /// 信封头
    /// </summary>
    internal interface IIPCEnvelopeHead
    {
        /// <summary>
        /// 传输类型
        /// </summary>
        TransferType TransferType { get; }
    }
}
