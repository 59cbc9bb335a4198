// A plain stand-in of the Android API (no Android runs here): the manifest's intent filter of an activity.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public int Priority { get; set; }
    }
}
