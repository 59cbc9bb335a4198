// A plain stand-in of the Android API (no Android runs here): receives the broadcasts its filter matches.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>
        /// Set while an ordered broadcast is delivered to this receiver, when it stops the broadcast
        /// from reaching receivers of lower priority.
        /// </summary>
        internal bool AbortBroadcast { get; set; }

        public abstract void OnReceive(Context context, Intent intent);

        public void InvokeAbortBroadcast()
        {
            AbortBroadcast = true;
        }
    }
}
