// A plain stand-in of the Android API (no Android runs here): the context the OS gives the app,
// over folders of this machine: the app's data folder and its assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;
using Android.Telephony;

namespace Android.App
{
    public class ContextImpl : Context
    {
        private readonly PackageInfo _packageInfo;
        private readonly string _dataDir;
        private readonly PackageManager _packageManager;
        private readonly AssetManager _assets;
        private readonly ContentResolver _contentResolver = new ContentResolver();
        private readonly Text.ClipboardManager _clipboard = new Text.ClipboardManager();
        private readonly Dictionary<string, SharedPreferencesImpl> _preferences = new Dictionary<string, SharedPreferencesImpl>();
        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public ContextImpl(PackageInfo packageInfo, string dataDir, string assetsDir)
        {
            _packageInfo = packageInfo;
            _dataDir = dataDir;
            _packageManager = new PackageManager(packageInfo);
            _assets = new AssetManager(assetsDir);
            Directory.CreateDirectory(Path.Combine(dataDir, "files"));
            _contentResolver.SecureSettings[Provider.Settings.Secure.AndroidId] = ReadOrCreateId("android_id", 8);
            if (packageInfo.Signatures == null)
            {
                // Like a debug build, the app is signed with a key made once on this machine.
                packageInfo.Signatures = new[] { new Signature(Convert.FromHexString(ReadOrCreateId("signature", 64))) };
            }
        }

        /// <summary>
        /// Another app (the browser, the store...) taking an intent; with no handler nothing on this
        /// device handles it, and StartActivity throws as Android does.
        /// </summary>
        public event Action<Intent, int> ActivityStarting;

        internal Application Application { get; set; }

        public override Context ApplicationContext
        {
            get { return Application != null ? (Context)Application : this; }
        }

        public override string PackageName
        {
            get { return _packageInfo.PackageName; }
        }

        public override PackageManager PackageManager
        {
            get { return _packageManager; }
        }

        public override ContentResolver ContentResolver
        {
            get { return _contentResolver; }
        }

        public override AssetManager Assets
        {
            get { return _assets; }
        }

        public override DirectoryInfo FilesDir
        {
            get { return new DirectoryInfo(Path.Combine(_dataDir, "files")); }
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService:
                    return new ActivityManager();
                case ClipboardService:
                    return _clipboard;
                case ConnectivityService:
                    return new ConnectivityManager();
                case TelephonyService:
                    return new TelephonyManager();
                case WifiService:
                    return new WifiManager();
                default:
                    return null;
            }
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (_preferences)
            {
                SharedPreferencesImpl preferences;
                if (!_preferences.TryGetValue(name, out preferences))
                {
                    preferences = new SharedPreferencesImpl(Path.Combine(_dataDir, "shared_prefs", name + ".xml"));
                    _preferences.Add(name, preferences);
                }
                return preferences;
            }
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        /// <summary>
        /// Android throws for a receiver that is not registered.
        /// </summary>
        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                if (_receivers.RemoveAll(pair => pair.Key == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>
        /// Delivers to every receiver whose filter holds the intent's action.
        /// </summary>
        public override void SendBroadcast(Intent intent)
        {
            Deliver(intent, false);
        }

        /// <summary>
        /// Delivers highest priority first, until a receiver aborts the broadcast.
        /// </summary>
        public override void SendOrderedBroadcast(Intent intent, string receiverPermission)
        {
            Deliver(intent, true);
        }

        private void Deliver(Intent intent, bool ordered)
        {
            List<KeyValuePair<BroadcastReceiver, IntentFilter>> matching;
            lock (_receivers)
            {
                matching = _receivers.FindAll(pair => pair.Value.HasAction(intent.Action));
            }
            matching.Sort((a, b) => b.Value.Priority.CompareTo(a.Value.Priority));
            foreach (var pair in matching)
            {
                pair.Key.AbortBroadcast = false;
                pair.Key.OnReceive(ApplicationContext, intent);
                if (ordered && pair.Key.AbortBroadcast)
                {
                    break;
                }
            }
        }

        public override void StartActivity(Intent intent)
        {
            StartActivity(intent, null, -1);
        }

        internal void StartActivity(Intent intent, Activity from, int requestCode)
        {
            var handler = ActivityStarting;
            if (handler == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action + " " + intent.DataString);
            }
            handler(intent, requestCode);
        }

        /// <summary>
        /// Random ids made once per install (as Android's android_id), kept in the data folder.
        /// </summary>
        private string ReadOrCreateId(string name, int size)
        {
            var path = Path.Combine(_dataDir, name);
            if (File.Exists(path))
            {
                return File.ReadAllText(path).Trim();
            }
            var bytes = new byte[size];
            new Random().NextBytes(bytes);
            var id = Convert.ToHexString(bytes).ToLowerInvariant();
            File.WriteAllText(path, id);
            return id;
        }
    }
}
