using System;

namespace Evtero.Actions
{
    /// <summary>
    /// Calls a function on its first step and is done. When the action is ended before it ran, the
    /// function is called only if callOnEnd was given.
    /// </summary>
    public class FuncAction : AbstractIntervalAction
    {
        private readonly Action _func;
        private readonly bool _callOnEnd;
        private bool _called;

        public FuncAction(Action func)
            : this(func, false)
        {
        }

        public FuncAction(Action func, bool callOnEnd)
        {
            _func = func;
            _callOnEnd = callOnEnd;
        }

        public override void Begin()
        {
            _called = false;
            base.Begin();
        }

        public override void End()
        {
            if (!IsDone && _callOnEnd)
            {
                Call();
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            Call();
        }

        private void Call()
        {
            if (!_called)
            {
                _called = true;
                _func();
            }
        }
    }
}
