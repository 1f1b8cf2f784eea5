using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

using System;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端对端请求消息方法
    /// </summary>
    internal class Ennpoint_E2E_Request : ApplicationBase
    {
        /// <summary>
        /// 消息仓管
        /// </summary>
        private IEndpointMessageHub _MessageHub;

        /// <summary>
        /// 端对端请求消息方法构造函数
        /// </summary>
        /// <param name="messageHub">消息Hub</param>
        /// <param name="iPCTransfer">通讯实现</param>
        public Ennpoint_E2E_Request(IEndpointMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {     
            _MessageHub = messageHub;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            var response = ObjectSerializerUtil.BytesToObject<Response>(data);
            if (response == null)
                return;
            Logger.Log(LogLevel.Info, $"Response Topic:{response.Topic}, AssociateID:{response.AssociateID}, Result:{response.Result}{response.ResultMessage}, Sender:{response.Sender.ProcessName}{response.Sender.PID}");

            _MessageHub.TriggerResponse(response.AssociateID, response);
        }

        /// <summary>
        /// 请求，并返回响应任务
        /// </summary>
        /// <param name="request">消息内容</param>
        /// <returns>响应任务</returns>
        /// <exception cref="IPCChannelException"></exception>
        public async Task<Response> RequestAsync(Request request)
        {
            var id = request.ID;
            _MessageHub.PushRequest(id);
            try
            {
                Send(request);
            }
            catch (IPCChannelException ex)
            {
                var result = new Response
                {
                    Topic = request.Topic,
                    Content = null,
                    AssociateID = request.ID,

                    Result = RequestResultType.IPCError,
                    ResultMessage = ex.Message,
                };
                _MessageHub.TriggerResponse(id, result);
                Logger.Log(LogLevel.Error, $"Request ipc error,Topic:{result.Topic},Reason:" + ex.Message);
            }
            var response = (Response)await _MessageHub.GetRequestTask(id);
            Logger.Log(LogLevel.Info, $"Request await continue Topic:{response.Topic}, AssociateID:{response.AssociateID}, Result:{response.Result}{response.ResultMessage}, Sender:{response.Sender.ProcessName}{response.Sender.PID}");
            _MessageHub.PullRequest(id);
            return response;
        }
        
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="request">消息内容</param>
        private void Send(Request request)
        {
            IPCTransfer?.Send(TransferType.Center_E2E_Request, request.ToBytes());
            Logger.Log(LogLevel.Info, $"Request Topic:{request.Topic} ID:{request.ID}");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
