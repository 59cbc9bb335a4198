// A plain stand-in of the Android API (no Android runs here): what an app asks of its environment.
using System.IO;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// FilesDir gives a .NET DirectoryInfo here, where Xamarin.Android gives a Java.IO.File.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        protected Context()
        {
        }

        protected Context(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Context ApplicationContext { get; }

        public abstract string PackageName { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract ContentResolver ContentResolver { get; }

        public abstract AssetManager Assets { get; }

        public abstract Resources Resources { get; }

        public abstract ApplicationInfo ApplicationInfo { get; }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public abstract DirectoryInfo FilesDir { get; }

        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);

        public abstract void UnregisterReceiver(BroadcastReceiver receiver);

        public abstract void SendBroadcast(Intent intent);

        public abstract void SendOrderedBroadcast(Intent intent, string receiverPermission);

        public abstract void StartActivity(Intent intent);

        public abstract ComponentName StartService(Intent service);
    }
}
