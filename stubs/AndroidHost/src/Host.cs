// The host's part of Android (no Android runs here): what the OS does to launch the app. As
// Android reads the manifest, it finds the application class and the launcher activity by their
// [Application] and [Activity(MainLauncher = true)] attributes in the app's assembly, creates them
// on a context over folders of this machine, hands the activity its launch intent, calls its
// lifecycle and draws its frames.
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Opengl;

namespace AndroidHost
{
    public class Host
    {
        // The manifest's package name (the Name of the application and activity attributes).
        public const string PackageName = "com.telrania.wildluckcasino";
        public const string AppAssembly = "BrivaRix.Android";

        private static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(1.0 / 60);

        private readonly Instrumentation _instrumentation = new Instrumentation();
        private readonly ContextImpl _context;
        private volatile bool _stopped;

        /// <summary>
        /// The app's data folder is dataDir; its assets are the folder assetsDir. As on Android, HOME
        /// (the app's personal folder) is the data folder's files/.
        /// </summary>
        public Host(string dataDir, string assetsDir)
        {
            var info = new PackageInfo { PackageName = PackageName, VersionName = "1.0", VersionCode = 1 };
            _context = new ContextImpl(info, dataDir, assetsDir);
            // No other app or activity runs here: what the app asks to open is only reported.
            _context.ActivityStarting += (intent, requestCode) =>
                Console.WriteLine("Host: the app asks to open " + (intent.Action ?? intent.Component) + " " + intent.DataString);
            var files = _context.FilesDir.FullName;
            Environment.SetEnvironmentVariable("HOME", files);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(files, ".config"));
            Directory.CreateDirectory(Path.Combine(files, ".config"));
            // .NET reads the personal folder (Android's files/) as the XDG documents folder.
            File.WriteAllText(Path.Combine(files, ".config", "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + files + "\"\n");
        }

        public Application Application { get; private set; }

        public Activity Activity { get; private set; }

        /// <summary>
        /// Starts the app from the launcher, or from a link when dataUri is given.
        /// </summary>
        public void Launch(string dataUri)
        {
            var types = Assembly.Load(AppAssembly).GetTypes();
            var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            var activityType = types.FirstOrDefault(t =>
            {
                var activity = t.GetCustomAttribute<ActivityAttribute>();
                return activity != null && activity.MainLauncher;
            });
            if (activityType == null)
            {
                throw new InvalidOperationException("No launcher activity in " + AppAssembly);
            }

            Application = _instrumentation.NewApplication(applicationType, _context);
            _instrumentation.CallApplicationOnCreate(Application);

            Intent intent;
            if (string.IsNullOrEmpty(dataUri))
            {
                intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            }
            else
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(dataUri))
                    .AddCategory(Intent.CategoryBrowsable).AddCategory(Intent.CategoryDefault);
            }

            Activity = _instrumentation.NewActivity(activityType, _context, Application, intent);
            _instrumentation.CallActivityOnCreate(Activity, null);
            _instrumentation.CallActivityOnStart(Activity);
            _instrumentation.CallActivityOnResume(Activity);
        }

        public void DrawFrame()
        {
            ((GLSurfaceView)Activity.Window.DecorView).RequestRender();
        }

        /// <summary>
        /// Draws frames at 60 a second until Stop is called or the activity finishes.
        /// </summary>
        public void Run()
        {
            var clock = new Stopwatch();
            while (!_stopped && !Activity.IsFinishing)
            {
                clock.Restart();
                DrawFrame();
                var rest = FrameTime - clock.Elapsed;
                if (rest > TimeSpan.Zero)
                {
                    System.Threading.Thread.Sleep(rest);
                }
            }
        }

        public void Stop()
        {
            _stopped = true;
        }

        public void Close()
        {
            _instrumentation.CallActivityOnPause(Activity);
            _instrumentation.CallActivityOnStop(Activity);
            _instrumentation.CallActivityOnDestroy(Activity);
        }
    }
}
