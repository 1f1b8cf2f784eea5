using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 注册响应申请的处理,中心
    /// </summary>
    internal class RegistResponse_Response : ApplicationBase
    {
        private ICenterMessageHub _MessageHub;
        public RegistResponse_Response(ICenterMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            RegistResponseContent content = ObjectSerializerUtil.BytesToObject<RegistResponseContent>(data);
            if (content == null)
                return;
            //记录地址对应的状态
            string address = iPCPackageHead.SourceIPCAddress;
            _MessageHub.AddOrUpdateEndpointState(address, content.Sender);
            var (isExecution, reason) = _MessageHub.TryAddResponse(address, content);
            RegistResponseResult result = new RegistResponseResult()
            {
                AssociateID = content.ID,
                Result = isExecution ? RegistResponseResultType.Success : RegistResponseResultType.DoubleRegist,
                ResultMessage = reason,
            };
            Logger.Log(LogLevel.Info, $"RegistResponse Topic:{content.Topic},SourceAddress:{address},Result:{result.Result}{reason}");
            try
            {
                IPCTransfer?.Send(address, TransferType.RegistResponse_Request, result.ToBytes());
            }
            catch (IPCChannelException ex)
            {
                Logger.Log(LogLevel.Error, $"RegistResponse ipc error,Topic:{content.Topic},Reason:{ex.Message}");
            }
        }
    }
}
