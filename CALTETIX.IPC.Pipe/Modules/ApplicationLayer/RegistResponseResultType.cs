namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 注册响应结果
    /// </summary>
    public enum RegistResponseResultType
    {
        Success,
        DoubleRegist,
        IPCError,
    }
}
