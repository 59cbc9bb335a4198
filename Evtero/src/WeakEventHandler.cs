using System;

namespace Evtero
{
    /// <summary>
    /// An event handler that holds its target weakly: once the target is collected, the next
    /// event unsubscribes the handler from its source instead of calling it.
    /// </summary>
    public class WeakEventHandler<TSource, TTarget, TArg> where TTarget : class
    {
        public WeakEventHandler(TSource source, TTarget target, Action<TTarget, TArg> handler, Action<TSource, Action<TArg>> unsubscribe)
        {
            _source = source;
            _target = new WeakReference<TTarget>(target);
            _handler = handler;
            _unsubscribe = unsubscribe;
            _invoke = Invoke;
        }

        void Invoke(TArg arg)
        {
            TTarget target;
            if (_target.TryGetTarget(out target))
            {
                _handler(target, arg);
            }
            else
            {
                _unsubscribe(_source, _invoke);
            }
        }

        /// <summary>
        /// The same delegate every time, so it can be added to an event and removed again.
        /// </summary>
        public static implicit operator Action<TArg>(WeakEventHandler<TSource, TTarget, TArg> handler)
        {
            return handler._invoke;
        }

        readonly TSource _source;
        readonly WeakReference<TTarget> _target;
        readonly Action<TTarget, TArg> _handler;
        readonly Action<TSource, Action<TArg>> _unsubscribe;
        readonly Action<TArg> _invoke;
    }
}

namespace Evtero
{
    public static class WeakEventHandler
    {
        /// <summary>
        /// A weak handler of a frame-pulse-like event carrying a float.
        /// </summary>
        public static WeakEventHandler<TSource, TTarget, float> Make<TSource, TTarget>(TSource source, TTarget target, Action<TTarget, float> handler, Action<TSource, Action<float>> unsubscribe)
            where TTarget : class
        {
            return new WeakEventHandler<TSource, TTarget, float>(source, target, handler, unsubscribe);
        }
    }
}
