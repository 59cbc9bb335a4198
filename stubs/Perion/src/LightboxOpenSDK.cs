// A plain stand-in of the Perion Lightbox SDK (no registry serves it): shows no ads; it only knows
// whether it was initialised and with which key.
using Android.Content;

namespace Com.Perion.Lightbox
{
    public class LightboxOpenSDK : Java.Lang.Object
    {
        private static readonly LightboxOpenSDK Shared = new LightboxOpenSDK();

        public static LightboxOpenSDK Instance
        {
            get { return Shared; }
        }

        private string _appKey;

        public void Initialize(Context context, string appKey)
        {
            _appKey = appKey;
        }
    }
}
