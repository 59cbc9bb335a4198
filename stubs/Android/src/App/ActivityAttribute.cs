// A plain stand-in of the Android API (no Android runs here): the manifest entry of an activity.
using System;
using Android.Content.PM;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }
}
