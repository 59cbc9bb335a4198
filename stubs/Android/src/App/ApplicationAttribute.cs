// A plain stand-in of the Android API (no Android runs here): the manifest entry of the application class.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public string Icon { get; set; }
    }
}
