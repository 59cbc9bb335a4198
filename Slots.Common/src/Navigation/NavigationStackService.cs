using System.Collections.Generic;

namespace Slots.Common.Navigation
{
    /// <summary>
    /// The views on screen in the order they were registered. A back press goes to the latest one
    /// that supports back navigation, then down the stack until one handles it.
    /// </summary>
    public class NavigationStackService
    {
        private readonly List<object> _views = new List<object>();

        public void RegisterView(object view)
        {
            _views.Remove(view);
            _views.Add(view);
        }

        public void UnregisterView(object view)
        {
            _views.Remove(view);
        }

        /// <summary>
        /// False when no registered view handled the press.
        /// </summary>
        public bool NavigateBack()
        {
            var views = _views.ToArray();
            for (int i = views.Length - 1; i >= 0; i--)
            {
                var view = views[i] as INavigationBackSupport;
                if (view != null && view.OnNavigateBack())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
