using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 请求条件：只转发给满足条件的响应端
    /// </summary>
    [Flags]
    public enum RequestCondition
    {
        None = 0,
        ActiveSession = 1,
        SameSession = 2,
        SameProcessName = 4,
    }
}
