using System;
using System.Reflection;

namespace CALTETIX.IPC.Pipe.Helpers
{
    /// <summary>
    /// 弱引用委托：只弱引用委托的目标对象，不阻止其被回收
    /// </summary>
    internal abstract class WeakDelegate<TDelegate> where TDelegate : Delegate
    {
        private readonly TDelegate _StaticDelegate;
        private readonly WeakReference _Target;
        private readonly MethodInfo _Method;

        protected WeakDelegate(TDelegate @delegate)
        {
            if (@delegate.Target == null)
            {
                _StaticDelegate = @delegate;
            }
            else
            {
                _Target = new WeakReference(@delegate.Target);
                _Method = @delegate.Method;
            }
        }

        public bool IsAlive => _StaticDelegate != null || _Target.IsAlive;

        /// <summary>
        /// 获取委托，目标对象已被回收时返回null
        /// </summary>
        protected TDelegate GetDelegate()
        {
            if (_StaticDelegate != null)
                return _StaticDelegate;
            object target = _Target.Target;
            return target == null ? null : (TDelegate)_Method.CreateDelegate(typeof(TDelegate), target);
        }
    }
}
