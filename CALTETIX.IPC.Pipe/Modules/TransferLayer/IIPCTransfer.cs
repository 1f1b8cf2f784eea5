using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using System;

namespace CALTETIX.IPC.Pipe.Modules.TransferLayer
{
    /// <summary>
    /// 信封传输
    /// </summary>
    internal interface IIPCTransfer : IDisposable
    {
        /// <summary>
        /// 收到信封，只交给类名与传输类型相同的应用
        /// </summary>
        event Action<IIPCPackageHead, IIPCEnvelopeHead, byte[]> Received;

        /// <summary>
        /// 中心从不可达变为可达（包括第一次）
        /// </summary>
        event Action<string> GatewayBackOnLineEvent;

        /// <summary>
        /// 发送至中心
        /// </summary>
        /// <exception cref="Exceptions.IPCChannelException"></exception>
        void Send(TransferType transferType, byte[] data);

        /// <summary>
        /// 发送至指定地址
        /// </summary>
        /// <exception cref="Exceptions.IPCChannelException"></exception>
        void Send(string address, TransferType transferType, byte[] data);
    }
}
