using CALTETIX.IPC.Pipe.Modules.TransferLayer;

namespace CALTETIX.IPC.Pipe.Modules.NetworkLayer
{
    /// <summary>
    /// 管道上传输的数据包：包头、信封头与数据
    /// </summary>
    internal class IPCPackage : IIPCPackageHead, IIPCEnvelopeHead
    {
        public string SourceIPCAddress { get; set; }

        public TransferType TransferType { get; set; }

        public byte[] Data { get; set; }
    }
}
