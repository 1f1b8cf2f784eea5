using System;

namespace CALTETIX.IPC.Pipe.Helpers
{
    /// <summary>
    /// 弱引用的Action
    /// </summary>
    internal class WeakAction<T> : WeakDelegate<Action<T>>, IExecuteWithObject
    {
        public WeakAction(Action<T> action) : base(action)
        {
        }

        public object Execute(object parameter)
        {
            GetDelegate()?.Invoke((T)parameter);
            return null;
        }
    }
}
