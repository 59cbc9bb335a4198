// A plain stand-in of PushSharp's Android client (no registry serves it): the service that turns
// Google Cloud Messaging intents into calls of the app's handlers.
using Android.App;
using Android.Content;

namespace PushSharp.Client
{
    public abstract class PushHandlerServiceBase : IntentService
    {
        public const string ActionRegistration = "com.google.android.c2dm.intent.REGISTRATION";
        public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";

        protected PushHandlerServiceBase() : base("PushHandlerServiceBase")
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnError(Context context, string errorId);

        protected abstract void OnMessage(Context context, Intent intent);

        /// <summary>
        /// A registration result carries registration_id, unregistered or error; anything received is a message.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            var context = ApplicationContext;
            if (intent.Action == ActionRegistration)
            {
                if (intent.HasExtra("error"))
                {
                    OnError(context, intent.GetStringExtra("error"));
                }
                else if (intent.HasExtra("unregistered"))
                {
                    OnUnRegistered(context, intent.GetStringExtra("unregistered"));
                }
                else if (intent.HasExtra("registration_id"))
                {
                    OnRegistered(context, intent.GetStringExtra("registration_id"));
                }
            }
            else if (intent.Action == ActionReceive)
            {
                OnMessage(context, intent);
            }
        }
    }
}
