// A plain stand-in of the Android API (no Android runs here): the manifest entry of a receiver;
// with its [IntentFilter]s the system delivers matching broadcasts to a new instance of it.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Permission { get; set; }
    }
}
