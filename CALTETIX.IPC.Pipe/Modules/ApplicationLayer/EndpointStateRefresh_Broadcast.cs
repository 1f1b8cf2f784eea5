using CALTETIX.IPC.Pipe.Extensions;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    internal class EndpointStateRefresh_Broadcast : ApplicationBase
    {
        private int _CurrentSessionId = 0;
        private EndpointState _EndpointState;
        private System.Timers.Timer _Timer;

        public EndpointStateRefresh_Broadcast(IIPCTransfer iPCTransfer) : base(iPCTransfer)
        {
            _EndpointState = new EndpointState();
            _EndpointState.Init();
            SendToCenter();
            _Timer = new System.Timers.Timer(3000);
            _Timer.Elapsed += AutoTask; 
            _Timer.Start();
            Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            IPCTransfer.GatewayBackOnLineEvent += GatewayBackOnLine;
        }

        private void AutoTask(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                IPCTransfer?.Send(TransferType.EndpointStateRefresh_Broadcast_Receiver, null);
            }
            catch (Exception)
            {
            }
        }

        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock) 
            {
                _EndpointState.IsActive = false;
                SeessionChanged();
            }
            else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock)
            {
                _EndpointState.IsActive = true;
                SeessionChanged();
            }
        }

        private void GatewayBackOnLine(string address)
        {
            SendToCenter();

        }

        private void SeessionChanged()
        {
            SendToCenter();
        }

        private void SendToCenter()
        {
            try
            {
                IPCTransfer?.Send(TransferType.EndpointStateRefresh_Broadcast_Receiver, ObjectSerializerUtil.ObjectToBytes(_EndpointState));
            }
            catch (Exception)
            {
            }

        }

        public override void Dispose()
        {
            IPCTransfer.GatewayBackOnLineEvent -= GatewayBackOnLine;
            Microsoft.Win32.SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            _Timer.Dispose();
            _EndpointState.IsOnline = false;
            SendToCenter();
            IPCTransfer.Received -= EnvelopeArrival;
            IPCTransfer = null;
        }
    }
}
