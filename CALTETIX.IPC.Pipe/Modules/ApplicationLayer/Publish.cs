using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 发布，与订阅对应
    /// </summary>
    [Serializable]
    internal class Publish : E2EMessage
    {
    }
}
