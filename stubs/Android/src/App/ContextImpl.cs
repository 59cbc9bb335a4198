// A plain stand-in of the Android API (no Android runs here): the context the OS gives the app,
// over folders of this machine: the app's data folder and its assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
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
        private readonly AlarmManager _alarmManager = new AlarmManager();
        private readonly NotificationManager _notificationManager = new NotificationManager();
        private Resources _resources;
        private List<Assembly> _appAssemblies;
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private List<Type> _components;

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
            // As Android does, a change of this machine's network is broadcast to the app.
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged +=
                (sender, e) => SendBroadcast(new Intent(ConnectivityManager.ConnectivityAction));
        }

        /// <summary>
        /// Another app (the browser, the store...) taking an intent; with no handler nothing on this
        /// device handles it, and StartActivity throws as Android does.
        /// </summary>
        public event Action<Intent, int> ActivityStarting;

        internal Application Application { get; set; }

        public override Context ApplicationContext
        {
            get { return Application != null ? Application : this; }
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

        public override Resources Resources
        {
            get { return _resources ?? (_resources = new Resources(AppAssemblies)); }
        }

        public override ApplicationInfo ApplicationInfo
        {
            get { return new ApplicationInfo { PackageName = PackageName }; }
        }

        /// <summary>
        /// The app's assemblies: the application's and those it references that use this API (as
        /// the Android build merges their manifests and resources into the app's).
        /// </summary>
        private List<Assembly> AppAssemblies
        {
            get
            {
                if (_appAssemblies == null)
                {
                    var assemblies = new List<Assembly>();
                    if (Application != null)
                    {
                        var app = Application.GetType().Assembly;
                        var api = typeof(Context).Assembly.GetName().Name;
                        assemblies.Add(app);
                        assemblies.AddRange(app.GetReferencedAssemblies().Select(Assembly.Load)
                            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == api)));
                    }
                    _appAssemblies = assemblies;
                }
                return _appAssemblies;
            }
        }

        /// <summary>
        /// The app's components, as its manifest lists them: its receivers and services.
        /// </summary>
        private List<Type> Components
        {
            get
            {
                return _components ?? (_components = AppAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract
                    && (t.IsDefined(typeof(BroadcastReceiverAttribute)) || t.IsDefined(typeof(ServiceAttribute)))).ToList());
            }
        }

        /// <summary>
        /// Starts the service the intent names (one instance of it, made at its first start); null
        /// when the app has none.
        /// </summary>
        public override ComponentName StartService(Intent service)
        {
            if (service.Action == "com.google.android.c2dm.intent.REGISTER")
            {
                // The device's Google services framework answers a push registration (later, as it
                // would once Google's servers have) with an id made on this device.
                var answer = new Intent("com.google.android.c2dm.intent.REGISTRATION").AddCategory(PackageName)
                    .PutExtra("registration_id", ReadOrCreateId("gcm_registration_id", 32));
                Task.Run(() => SendBroadcast(answer));
                return new ComponentName("com.google.android.gsf", null);
            }
            var type = service.ComponentType ?? Components.FirstOrDefault(t => t.FullName == service.Component);
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return null;
            }
            Service running;
            lock (_services)
            {
                if (!_services.TryGetValue(type, out running))
                {
                    running = (Service)Activator.CreateInstance(type);
                    _services.Add(type, running);
                }
            }
            running.PerformStart(ApplicationContext, service);
            return new ComponentName(PackageName, type.FullName);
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
                case AlarmService:
                    return _alarmManager;
                case NotificationService:
                    return _notificationManager;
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

        /// <summary>
        /// Registered receivers and (on a new instance each time) the manifest's, whose filter holds
        /// the intent's action and categories.
        /// </summary>
        private void Deliver(Intent intent, bool ordered)
        {
            List<KeyValuePair<BroadcastReceiver, IntentFilter>> matching;
            lock (_receivers)
            {
                matching = _receivers.FindAll(pair => pair.Value.Matches(intent));
            }
            foreach (var type in Components.Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute))))
            {
                foreach (var attribute in type.GetCustomAttributes<IntentFilterAttribute>())
                {
                    var filter = new IntentFilter(attribute, PackageName);
                    if (filter.Matches(intent))
                    {
                        matching.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>((BroadcastReceiver)Activator.CreateInstance(type), filter));
                        break;
                    }
                }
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
