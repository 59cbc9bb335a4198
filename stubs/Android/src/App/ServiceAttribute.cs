// A plain stand-in of the Android API (no Android runs here): the manifest entry of a service.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}
