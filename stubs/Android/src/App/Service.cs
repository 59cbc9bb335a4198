// A plain stand-in of the Android API (no Android runs here): an app component that runs without a screen.
using Android.Content;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        /// <summary>
        /// The first start attaches the service to the app's context.
        /// </summary>
        internal virtual void PerformStart(Context context, Intent intent)
        {
            if (BaseContext == null)
            {
                Attach(context);
            }
        }
    }
}
