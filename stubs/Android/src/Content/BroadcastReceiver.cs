// A plain stand-in of the Android API (no Android runs here): receives the broadcasts its filter matches.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
