namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 请求结果
    /// </summary>
    public enum RequestResultType
    {
        Success,
        Unregistered,
        IPCError,
        ResponseInternelError,
    }
}
