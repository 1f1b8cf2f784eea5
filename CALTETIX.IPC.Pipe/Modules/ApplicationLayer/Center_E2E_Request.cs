using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.Linq;
using CALTETIX.IPC.Pipe.Extensions;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 请求转发,端到端
    /// </summary>
    internal class Center_E2E_Request : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public Center_E2E_Request(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            Request request = ObjectSerializerUtil.BytesToObject<Request>(data);
            if (request == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            ISender senderState = request.Sender;
            _MessageHub.AddOrUpdateEndpointState(address, senderState);
            Guid guid = request.ID;
            string topic = request.Topic;
            RequestCondition condition = request.Condition;
            var addressAry = _MessageHub.GetResponseAddressAry(topic, condition, senderState).ToArray();
            if (addressAry.Length == 0)
            {
                ReturnUnregisteredResponse(address, request);
                return;
            }
            _MessageHub.PushRequest(address, guid);
            Logger.Log(LogLevel.Info, $"Topic:{request.Topic},收到来至{iPCPackageHead.SourceIPCAddress}的请求，准备转发至{string.Join(",", addressAry)}");
            ForwardRequest(addressAry, request);
        }

        private void ForwardRequest(string[] addressArr, Request request)
        {
            foreach (var ipcAddress in addressArr)
            {
                try
                {
                    IPCTransfer?.Send(ipcAddress, TransferType.Ennpoint_E2E_Response, request.ToBytes());
                    Logger.Log(LogLevel.Info, $"Request ipc forward success,Topic:{request.Topic},DestinationAddress:{ipcAddress}");
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Error, $"Request ipc forward error,Topic:{request.Topic},Reason:{ex.Message}");
                }
            }
        }

        private void ReturnUnregisteredResponse(string address, Request request)
        {
            Response response = new Response()
            {
                Topic = request.Topic,
                Content = null,
                AssociateID = request.ID,
                Result = RequestResultType.Unregistered,
            };
            try
            {
                IPCTransfer?.Send(address, TransferType.Ennpoint_E2E_Request, response.ToBytes());
            }
            catch (Exception)
            {

            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
