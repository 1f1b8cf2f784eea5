using System;

namespace CALTETIX.IPC.Pipe.Helpers
{
    /// <summary>
    /// 弱引用的Func
    /// </summary>
    internal class WeakFunc<T, TResult> : WeakDelegate<Func<T, TResult>>, IExecuteWithObject
    {
        public WeakFunc(Func<T, TResult> func) : base(func)
        {
        }

        public object Execute(object parameter)
        {
            var func = GetDelegate();
            return func == null ? null : func((T)parameter);
        }
    }
}
