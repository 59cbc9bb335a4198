// A plain stand-in of the Android API (no Android runs here): the actions a registered receiver listens for.
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        private readonly List<string> _categories = new List<string>();

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        /// <summary>
        /// A manifest filter; "@PACKAGE_NAME@" stands for the app's package, as in Xamarin's manifest.
        /// </summary>
        internal IntentFilter(IntentFilterAttribute attribute, string packageName)
        {
            foreach (var action in attribute.Actions)
            {
                AddAction(action.Replace("@PACKAGE_NAME@", packageName));
            }
            foreach (var category in attribute.Categories ?? new string[0])
            {
                _categories.Add(category.Replace("@PACKAGE_NAME@", packageName));
            }
            Priority = attribute.Priority;
        }

        public int Priority { get; set; }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public void AddCategory(string category)
        {
            _categories.Add(category);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }

        /// <summary>
        /// As Android matches: the action is one of the filter's, and so is each of the intent's categories.
        /// </summary>
        internal bool Matches(Intent intent)
        {
            return HasAction(intent.Action) && intent.Categories.All(_categories.Contains);
        }
    }
}
