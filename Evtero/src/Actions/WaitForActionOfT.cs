using System.Collections.Generic;

namespace Evtero.Actions
{
    /// <summary>
    /// Waits until the named event of the source is raised with the given value as its argument.
    /// </summary>
    public class WaitForAction<T> : WaitForAction
    {
        private readonly T _value;

        public WaitForAction(object source, string eventName, T value)
            : base(source, eventName)
        {
            _value = value;
        }

        protected override bool Accept(object[] args)
        {
            return args.Length > 0 && args[0] is T && EqualityComparer<T>.Default.Equals((T)args[0], _value);
        }
    }
}
