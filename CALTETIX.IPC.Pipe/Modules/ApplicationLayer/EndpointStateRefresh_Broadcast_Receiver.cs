using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端点状态的接收,中心：记录状态，离线状态移除端点，无数据的心跳时清理不在线的端点
    /// </summary>
    internal class EndpointStateRefresh_Broadcast_Receiver : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public EndpointStateRefresh_Broadcast_Receiver(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            string address = iPCPackageHead.SourceIPCAddress;
            if (data == null)
            {
                _MessageHub.TryRemoveOfflineEndpoint();
                return;
            }
            EndpointState endpointState = ObjectSerializerUtil.BytesToObject<EndpointState>(data);
            if (endpointState == null)
                return;
            if (endpointState.IsOnline)
            {
                _MessageHub.AddOrUpdateEndpointState(address, endpointState);
            }
            else
            {
                _MessageHub.RemoveEndpoint(address);
                Logger.Log(LogLevel.Info, $"Endpoint offline {address}");
            }
        }
    }
}
