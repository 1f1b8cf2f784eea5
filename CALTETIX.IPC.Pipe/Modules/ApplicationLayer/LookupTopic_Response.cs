using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 查看主题 中心响应
    /// </summary>
    internal class LookupTopic_Response : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public LookupTopic_Response(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            LookupTopicContent content = ObjectSerializerUtil.BytesToObject<LookupTopicContent>(data);
            if (content == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            _MessageHub.AddOrUpdateEndpointState(address, content.Sender);
            LookupTopicResult result = new LookupTopicResult()
            {
                Topics = _MessageHub.LookupTopics(content.Topic),
                AssociateID = content.ID,
            };
            try
            {
                IPCTransfer?.Send(address, TransferType.LookupTopic_Request, result.ToBytes());
            }
            catch (IPCChannelException ex)
            {
                Logger.Log(LogLevel.Error, $"LookupTopic ipc error,Topic:{content.Topic},Reason:{ex.Message}");
            }
        }
    }
}
