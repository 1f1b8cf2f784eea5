namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 传值对象标识
    /// </summary>
    internal interface IMessage
    {
    }
}
