// A plain stand-in of the Android API (no Android runs here): the app's access to the system settings provider.
using System.Collections.Generic;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _secureSettings = new Dictionary<string, string>();

        internal IDictionary<string, string> SecureSettings
        {
            get { return _secureSettings; }
        }
    }
}
