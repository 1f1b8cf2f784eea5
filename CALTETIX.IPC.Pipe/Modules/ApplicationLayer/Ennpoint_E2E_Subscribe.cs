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
    /// 端对端订阅消息方法
    /// </summary>
    internal class Ennpoint_E2E_Subscribe : ApplicationBase
    {
        /// <summary>
        /// 消息Hub
        /// </summary>
        private IEndpointMessageHub _MessageHub;

        /// <summary>
        /// 端对端订阅消息方法构造函数
        /// </summary>
        /// <param name="messageHub">消息Hub</param>
        /// <param name="iPCTransfer">通讯实现</param>
        public Ennpoint_E2E_Subscribe(IEndpointMessageHub messageHub, IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _MessageHub = messageHub;
            IPCTransfer.GatewayBackOnLineEvent += GatewayBackOnLine;
        }
        
        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            var publish = ObjectSerializerUtil.BytesToObject<Publish>(data);
            if (publish == null)
                return;
            var topic = publish.Topic;
            var content = publish.Content;
            var sender = publish.Sender;

            _MessageHub.LookupExecuteInfos(topic).ToList().ForEach(e =>
            {
                var execute = e.ExecuteWithObject;
                var parameter = e.Build(content, sender);
                execute.Execute(parameter);
            });
            Logger.Log(LogLevel.Info, $"Publish Topic:{topic} Sender:{sender.ProcessName}{sender.PID}");
        }

        /// <summary>
        /// 订阅主题
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="subscribe">订阅</param>
        /// <param name="action">执行方法</param>
        public void Subscribe<T>(Subscribe subscribe, Action<T> action)
        {
            //订阅本地消息
            var topic = subscribe.Topic;
            _MessageHub.Subscribe(topic, new PublishBuilder<T>
                {
                    ExecuteWithObject = new WeakAction<T>(action),
                    TriggerType = ExecuteTriggerType.Publish
                });
            try
            {
                IPCTransfer?.Send(TransferType.Center_E2E_Subscribe, subscribe.ToBytes());
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, $"Subscribe ipc error,Topic:" + topic + ",Reason:" + ex.Message);
            }
        }

        /// <summary>
        /// 服务重启后，自动申请订阅
        /// </summary>
        /// <param name="address">网关地址</param>
        private void GatewayBackOnLine(string address)
        {
            var executes = _MessageHub.LookupExecuteInfos(ExecuteTriggerType.Publish);
            try
            {
                foreach (var execute in executes)
                {
                    var topic = execute.Topic;
                    var subscribe = new Subscribe
                    {
                        Topic = topic,
                    };
                    IPCTransfer?.Send(TransferType.Center_E2E_Subscribe, subscribe.ToBytes());
                    Logger.Log(LogLevel.Info, "Resubscribe Topic:" + topic + ",Address:" + address);
                }
            }
            catch (Exception) { }
        }

        public override void Dispose()
        {
            IPCTransfer.GatewayBackOnLineEvent -= GatewayBackOnLine;
            base.Dispose();
        }
    }
}
