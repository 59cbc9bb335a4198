// A plain stand-in of PushSharp's Android client (no registry serves it): the receiver of Google
// Cloud Messaging's broadcasts (messages and registration results); it hands each to the app's
// push service T.
using Android.Content;

namespace PushSharp.Client
{
    public class PushHandlerBroadcastReceiverBase<T> : BroadcastReceiver where T : PushHandlerServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var service = new Intent(context, typeof(T));
            service.SetAction(intent.Action);
            service.PutExtras(intent.Extras);
            context.StartService(service);
        }
    }
}
