// A plain stand-in of the Android API (no Android runs here): the actions a registered receiver listens for.
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public int Priority { get; set; }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }
    }
}
