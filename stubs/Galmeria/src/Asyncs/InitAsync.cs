// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// registers the device for push with Google's services and keeps the registration id it is given;
// registering the app with the Galmeria server cannot happen here, so that is only logged.
using Android.Content;

namespace Com.Galmeria.Asyncs
{
    public class InitAsync : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly string _appKey;
        private readonly string _activityName;

        public InitAsync(Context context, string appKey, string secretKey, string activityName, bool inboxEnabled)
        {
            _context = context;
            _appKey = appKey;
            _activityName = activityName;
        }

        public void Execute()
        {
            Utils.Utils.Log("Init: no Galmeria server to register app key '" + _appKey + "' (" + _activityName + ")");
            var filter = new IntentFilter("com.google.android.c2dm.intent.REGISTRATION");
            filter.AddCategory(_context.PackageName);
            _context.RegisterReceiver(new RegistrationReceiver(), filter);
            _context.StartService(new Intent("com.google.android.c2dm.intent.REGISTER"));
        }

        /// <summary>
        /// Keeps the registration id Google's services answer with, where the SDK reads the device token.
        /// </summary>
        private class RegistrationReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.HasExtra("registration_id"))
                {
                    GalmeriaManager.GetSharedPreferences(context).Edit().PutString("registration_values_pt", intent.GetStringExtra("registration_id")).Commit();
                }
            }
        }
    }
}
