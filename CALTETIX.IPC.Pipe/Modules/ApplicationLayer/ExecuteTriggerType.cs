namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 触发类型
    /// </summary>
    internal enum ExecuteTriggerType
    {
        Request,
        Publish,
    }
}
