namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 带请求结果
    /// </summary>
    public interface IWithRequestResult
    {
        /// <summary>
        /// 请求结果
        /// </summary>
        RequestResultType RequestResult { get; set; }

        /// <summary>
        /// 请求结果消息
        /// </summary>
        string ResultMessage { get; set; }
    }
}
