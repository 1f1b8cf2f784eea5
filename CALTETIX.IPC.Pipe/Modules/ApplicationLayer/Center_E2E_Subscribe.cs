using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 订阅记录,端到端
    /// </summary>
    internal class Center_E2E_Subscribe : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public Center_E2E_Subscribe(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            Subscribe subscribe = ObjectSerializerUtil.BytesToObject<Subscribe>(data);
            if (subscribe == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            ISender senderState = subscribe.Sender;
            _MessageHub.AddOrUpdateEndpointState(address, senderState);
            string topic = subscribe.Topic;
            _MessageHub.RecordSubjects(address, topic);
            Logger.Log(LogLevel.Info, $"RecordSubscribe Topic:{topic},SourceAddress:{address} ");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
