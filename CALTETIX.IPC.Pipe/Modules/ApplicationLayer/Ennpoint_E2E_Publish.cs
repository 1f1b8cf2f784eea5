using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;

using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 终端间发布消息管理
    /// </summary>
    internal class Ennpoint_E2E_Publish : ApplicationBase
    {
        /// <summary>
        /// 终端间发布消息管理构造函数
        /// </summary>
        /// <param name="iPCTransfer">通讯实现</param>
        public Ennpoint_E2E_Publish(IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
        }        

        protected override void EnvelopeArrival(IIPCPackageHead iPCPackageHead, IIPCEnvelopeHead iPCEnvelopeHead, byte[] data)
        {
            var response = ObjectSerializerUtil.BytesToObject<IMessage>(data);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="publish">消息内容</param>
        public void Send(Publish publish)
        {
            try
            {
                IPCTransfer?.Send(TransferType.Center_E2E_Publish, publish.ToBytes());
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, $"Publish ipc error,Topic:{publish.Topic},Reason:" + ex.Message);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
