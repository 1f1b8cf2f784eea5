using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 响应条件：只响应满足条件的请求端
    /// </summary>
    [Flags]
    public enum ResponseCondition
    {
        None = 0,
        ActiveSession = 1,
        SameSession = 2,
        SameProcessName = 4,
    }
}
