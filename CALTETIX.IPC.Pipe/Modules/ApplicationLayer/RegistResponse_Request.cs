using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 注册响应消息管理
    /// </summary>
    internal class RegistResponse_Request : ApplicationBase
    {
        /// <summary>
        /// 消息Hub
        /// </summary>
        private IEndpointMessageHub _MessageHub;

        /// <summary>
        /// 注册响应消息管理构造函数
        /// </summary>
        /// <param name="endpointMessageHub">消息Hub</param>
        /// <param name="iPCTransfer">通讯实现</param>
        public RegistResponse_Request(IEndpointMessageHub endpointMessageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = endpointMessageHub;
            IPCTransfer.GatewayBackOnLineEvent += GatewayBackOnLine;
        }

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            var registResponseResult = ObjectSerializerUtil.BytesToObject<RegistResponseResult>(data);
            if (registResponseResult == null)
                return;
            _MessageHub.TriggerResponse(registResponseResult.AssociateID, registResponseResult);
        }

        /// <summary>
        /// 请求，并返回响应任务
        /// </summary>
        /// <param name="content">消息内容</param>
        /// <returns>响应任务</returns>
        /// <exception cref="IPCChannelException"></exception>
        public async Task<RegistResponseResult> RequestAsync(RegistResponseContent content)
        {
            var id = content.ID;
            _MessageHub.PushRequest(id);
            try
            {
                Send(content);
            }
            catch(IPCChannelException ex)
            {
                var result = new RegistResponseResult
                {
                    Result = RegistResponseResultType.IPCError,
                    ResultMessage = ex.Message,
                    AssociateID = content.ID
                };
                _MessageHub.TriggerResponse(id, result);
                Logger.Log(LogLevel.Error, $"Regist response ipc error,Topic:{ content.Topic },Reason:" + ex.Message);
            }
            var message = await _MessageHub.GetRequestTask(id);
            _MessageHub.PullRequest(id);
            return (RegistResponseResult)message;
        }

        /// <summary>
        /// 注册回复接口
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="topic">主题</param>
        /// <param name="condition">触发条件</param>
        /// <param name="func">方法体</param>
        public void RegistReply<T, TRequest, TResult>(string topic, ResponseCondition condition, Func<T, TResult> func)
        {
            _MessageHub.Subscribe(topic, new RequestBuilder<TRequest>
                {
                    Condition = condition,
                    ExecuteWithObject = new WeakFunc<T, TResult>(func),
                    TriggerType = ExecuteTriggerType.Request
                });
        }

        /// <summary>
        /// 取消注册回复接口
        /// </summary>
        /// <param name="topic">主题</param>
        /// <param name="condition">触发条件</param>
        public void RemoveRegistedReply(string topic, ResponseCondition condition)
        {
            _MessageHub.RemoveSubscribe(topic, condition);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="content">消息内容</param>
        private void Send(RegistResponseContent content)
        {
            IPCTransfer?.Send(TransferType.RegistResponse_Response, ObjectSerializerUtil.ObjectToBytes(content));
        }

        /// <summary>
        /// 服务重启后，自动申请响应
        /// </summary>
        /// <param name="address">网关地址</param>
        private void GatewayBackOnLine(string address)
        {
            _MessageHub.LookupExecuteInfos(ExecuteTriggerType.Request).ToList().ForEach(async execute =>
            {
                var topic = execute.Topic;
                var condition = execute.Condition;

                var content = new RegistResponseContent()
                {
                    Topic = topic,
                    Condition = condition,
                };
                var response = await RequestAsync(content);
                if (response.Result == RegistResponseResultType.DoubleRegist)
                    RemoveRegistedReply(topic, condition);
            });
        }

        public override void Dispose()
        {
            IPCTransfer.GatewayBackOnLineEvent -= GatewayBackOnLine;
            base.Dispose();
        }
    }
}
