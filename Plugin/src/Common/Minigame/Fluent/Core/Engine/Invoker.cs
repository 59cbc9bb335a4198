using System;

namespace Plugin.Common.Minigame.Fluent.Core.Engine
{
    /// <summary>
    /// Runs the actions given to Then once Invoke is called; after that, at once.
    /// </summary>
    public class Invoker : IOnDoneInvoker
    {
        private Action _actions;
        private bool _isDone;

        public IOnDoneInvoker Then(Action action)
        {
            if (_isDone)
            {
                action();
            }
            else
            {
                _actions += action;
            }
            return this;
        }

        public void Invoke()
        {
            _isDone = true;
            var actions = _actions;
            _actions = null;
            if (actions != null)
            {
                actions();
            }
        }
    }
}
