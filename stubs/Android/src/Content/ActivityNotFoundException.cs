// A plain stand-in of the Android API (no Android runs here): no app on the device handles an intent.
namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
