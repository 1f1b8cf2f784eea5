using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 应用基类：接收以本类名为传输类型的信封
    /// </summary>
    internal abstract class ApplicationBase : IDisposable
    {
        protected IIPCTransfer IPCTransfer { get; set; }

        protected ApplicationBase(IIPCTransfer iPCTransfer)
        {
            IPCTransfer = iPCTransfer;
            IPCTransfer.Received += EnvelopeArrival;
        }

        protected virtual void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
        }

        public virtual void Dispose()
        {
            IPCTransfer.Received -= EnvelopeArrival;
            IPCTransfer = null;
        }
    }
}
