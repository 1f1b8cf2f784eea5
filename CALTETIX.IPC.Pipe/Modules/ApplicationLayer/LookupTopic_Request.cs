using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 查看主题 客户端请求
    /// </summary>
    internal class LookupTopic_Request : ApplicationBase
    {
        private IEndpointMessageHub _MessageHub;

        public LookupTopic_Request(IEndpointMessageHub endpointMessageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = endpointMessageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            LookupTopicResult result = ObjectSerializerUtil.BytesToObject<LookupTopicResult>(data);
            if (result == null)
                return;
            _MessageHub.TriggerResponse(result.AssociateID, result);
        }

        public async Task<LookupTopicResult> RequestAsync(LookupTopicContent content)
        {
            Guid guid = content.ID;
            _MessageHub.PushRequest(guid);
            try
            {
                Send(content);
            }
            catch (IPCChannelException ex)
            {
                Response response = new Response()
                {
                    Topic = content.Topic,
                    Content = null,
                    AssociateID = content.ID,
                    Result = RequestResultType.IPCError,
                    ResultMessage = ex.Message,
                };
                _MessageHub.TriggerResponse(guid, response);
            }
            var msg = await _MessageHub.GetRequestTask(guid);
            _MessageHub.PullRequest(guid);
            return (LookupTopicResult)msg;
        }

        private void Send(LookupTopicContent content)
        {
            IPCTransfer?.Send(TransferType.LookupTopic_Response, ObjectSerializerUtil.ObjectToBytes(content));
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
