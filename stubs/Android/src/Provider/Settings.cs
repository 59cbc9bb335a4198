// A plain stand-in of the Android API (no Android runs here): system settings read through the
// app's content resolver.
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                string value;
                return resolver.SecureSettings.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
