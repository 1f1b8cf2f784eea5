namespace CALTETIX.IPC.Pipe.Helpers
{
    /// <summary>
    /// 以object参数执行的方法
    /// </summary>
    internal interface IExecuteWithObject
    {
        /// <summary>
        /// 方法的目标对象是否仍然存活
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// 执行方法，返回方法的结果（无返回值时为null）
        /// </summary>
        object Execute(object parameter);
    }
}
