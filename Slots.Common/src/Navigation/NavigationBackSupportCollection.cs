using System.Collections.Generic;

namespace Slots.Common.Navigation
{
    /// <summary>
    /// Back handlers in the order they were registered. A back press goes to the latest one first,
    /// then down the list until one handles it.
    /// </summary>
    public class NavigationBackSupportCollection
    {
        private readonly List<INavigationBackSupport> _handlers = new List<INavigationBackSupport>();

        public void Register(INavigationBackSupport handler)
        {
            _handlers.Remove(handler);
            _handlers.Add(handler);
        }

        public void UnRegister(INavigationBackSupport handler)
        {
            _handlers.Remove(handler);
        }

        /// <summary>
        /// False when no handler took the press.
        /// </summary>
        public bool OnNavigateBack()
        {
            var handlers = _handlers.ToArray();
            for (int i = handlers.Length - 1; i >= 0; i--)
            {
                if (handlers[i].OnNavigateBack())
                {
                    return true;
                }
            }
            return false;
        }

        public void Clear()
        {
            _handlers.Clear();
        }
    }
}
