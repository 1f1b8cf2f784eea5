using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

using System;
using System.Linq;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端对端响应消息方法
    /// </summary>
    internal class Ennpoint_E2E_Response : ApplicationBase
    {
        /// <summary>
        /// 消息Hub
        /// </summary>
        private IEndpointMessageHub _MessageHub;

        /// <summary>
        /// 端对端响应消息方法构造函数
        /// </summary>
        /// <param name="messageHub">消息Hub</param>
        /// <param name="iPCTransfer">通讯实现</param>
        public Ennpoint_E2E_Response(IEndpointMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {     
            _MessageHub = messageHub;
        }
        
        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            var request = ObjectSerializerUtil.BytesToObject<Request>(data);
            if (request == null)
                return;
            var topic = request.Topic;
            var sender = request.Sender;
            var content = request.Content;

            var sessionID = EnvironmentalUtil.GetSessionID();
            var processName = EnvironmentalUtil.GetProcessName();

            _MessageHub.LookupExecuteInfos(topic).ToList().ForEach(r =>
            {
                var condition = r.Condition;
                var execute = r.ExecuteWithObject;
                if (condition.HasFlag(ResponseCondition.ActiveSession) && !sender.IsActive)
                    return;
                if (condition.HasFlag(ResponseCondition.SameSession) && sender.SessionID != sessionID)
                    return;
                if (condition.HasFlag(ResponseCondition.SameProcessName) && sender.ProcessName != processName)
                    return;
                var parameter = r.Build(content, sender);
                var response = new Response
                {
                    Topic = request.Topic,
                    AssociateID = request.ID
                };
                try
                {
                    Logger.Log(LogLevel.Info, "Request Arrivaled, Topic:" + response.Topic);
                    var responseData = execute.Execute(parameter);
                    response.Content = ObjectSerializerUtil.ObjectToBytes(responseData);
                }
                catch(Exception ex)
                {
                    response.Result = RequestResultType.ResponseInternelError;
                    response.ResultMessage = ex.Message;
                    Logger.Log(LogLevel.Error, $"Execute response callback internal error,Topic:{response.Topic},Reason:" + ex.Message);
                }
                try
                {
                    Send(response);
                }
                catch(IPCChannelException ex)
                {
                    Logger.Log(LogLevel.Error, $"Response ipc error,Topic:{response.Topic},Reason:" + ex.Message);
                }
            });
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="response">消息内容</param>
        private void Send(Response response)
        {
            IPCTransfer?.Send(TransferType.Center_E2E_Response, response.ToBytes());
            Logger.Log(LogLevel.Info, "Send Response, Topic:" + response.Topic);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
