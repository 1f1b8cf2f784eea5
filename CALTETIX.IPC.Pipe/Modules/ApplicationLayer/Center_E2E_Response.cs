using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 响应转发,端到端
    /// </summary>
    internal class Center_E2E_Response : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public Center_E2E_Response(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            Response response = ObjectSerializerUtil.BytesToObject<Response>(data);
            if (response == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            ISender senderState = response.Sender;
            _MessageHub.AddOrUpdateEndpointState(address, senderState);
            Guid guid = response.AssociateID;
            string destinationAddress = _MessageHub.PullRequest(guid);
            if (string.IsNullOrEmpty(destinationAddress))
            {
                string errMsg = $"Responce没有找到对应的Request, Topic:{response.Topic}";
                Logger.Log(LogLevel.Wran, errMsg);
                throw new IPCResponseException(errMsg);
            }
            try
            {
                Send(destinationAddress, response);
            }
            catch (IPCChannelException ex)
            {
                Logger.Log(LogLevel.Error, $"Response ipc error,Topic:{response.Topic},Reason:{ex.Message}");
            }
            Logger.Log(LogLevel.Info, $"Topic:{response.Topic},收到来至{iPCPackageHead.SourceIPCAddress}的响应，已转发至{destinationAddress}");
        }


        private void Send(string address, Response response)
        {
            IPCTransfer?.Send(address, TransferType.Ennpoint_E2E_Request, response.ToBytes());
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
