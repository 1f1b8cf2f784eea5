using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using CALTETIX.IPC.Pipe.Utils;
using System.Diagnostics;

namespace CALTETIX.IPC.Pipe.Extensions
{
    internal static class EndpointStateExtensions
    {
        /// <summary>
        /// 以当前进程的信息初始化终端状态
        /// </summary>
        public static EndpointState Init(this EndpointState endpointState)
        {
            endpointState.IsOnline = true;
            endpointState.IsActive = true;
            endpointState.PID = Process.GetCurrentProcess().Id;
            endpointState.ProcessName = EnvironmentalUtil.GetProcessName();
            endpointState.SessionID = EnvironmentalUtil.GetSessionID();
            return endpointState;
        }
    }
}
