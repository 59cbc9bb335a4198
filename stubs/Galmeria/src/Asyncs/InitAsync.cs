// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// registering the app with the server cannot happen here, so it only logs what it would send.
using Android.Content;

namespace Com.Galmeria.Asyncs
{
    public class InitAsync : Java.Lang.Object
    {
        private readonly string _appKey;
        private readonly string _activityName;

        public InitAsync(Context context, string appKey, string secretKey, string activityName, bool inboxEnabled)
        {
            _appKey = appKey;
            _activityName = activityName;
        }

        public void Execute()
        {
            Utils.Utils.Log("Init: no Galmeria server to register app key '" + _appKey + "' (" + _activityName + ")");
        }
    }
}
