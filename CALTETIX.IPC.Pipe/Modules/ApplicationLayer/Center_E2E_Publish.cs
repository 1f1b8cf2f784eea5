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
    /// 订阅转发消息,端到端
    /// </summary>
    internal class Center_E2E_Publish : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public Center_E2E_Publish(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            Publish publish = ObjectSerializerUtil.BytesToObject<Publish>(data);
            if (publish == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            ISender senderState = publish.Sender;
            _MessageHub.AddOrUpdateEndpointState(address, senderState);
            string topic = publish.Topic;
            var addressAry = _MessageHub.GetSubjectAddressAry(topic).ToArray();
            Logger.Log(LogLevel.Info, $"Topic:{publish.Topic},收到来至{iPCPackageHead.SourceIPCAddress}的发布，准备转发至{string.Join(",", addressAry)}");
            Send(addressAry, publish);
        }

        private void Send(string[] addressArr, Publish publish)
        {
            foreach (var ipcAddress in addressArr)
            {
                try
                {
                    IPCTransfer?.Send(ipcAddress, TransferType.Ennpoint_E2E_Subscribe, publish.ToBytes());
                    Logger.Log(LogLevel.Info, $"Publish ipc forward success,Topic:{publish.Topic},DestinationAddress:{ipcAddress}");
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Error, $"Publish ipc forward error,Topic:{publish.Topic},Reason:{ex.Message}");
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
