using System;


namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 订阅，与发布对应
    /// </summary>
    [Serializable]
    internal class Subscribe : E2EMessage
    {
    }
}
