using System.Diagnostics;

namespace CALTETIX.ProgramUpdate.Common.Models.IPC
{
    public static class IPCStrings
    {
        /// <summary>
        /// The pipe of the Background's IPC center: one Background runs per session, so one center each.
        /// </summary>
        public static readonly string IPC_CENTER_NAME = "CALTETIX.ProgramUpdate.IPCCenter." + Process.GetCurrentProcess().SessionId;
    }
}
