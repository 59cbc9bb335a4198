using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidTests
{
    /// <summary>
    /// The app on the Android stand-in, as the host launches it: its context over a data folder of
    /// its own, its application (an Application, or the given subclass: its assembly is the app's)
    /// and one activity.
    /// </summary>
    internal sealed class AndroidRig : IDisposable
    {
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "android-tests-" + Guid.NewGuid().ToString("N"));

        public AndroidRig(Type applicationType = null)
        {
            var instrumentation = new Instrumentation();
            Context = new ContextImpl(new PackageInfo { PackageName = "com.telrania.wildluckcasino", VersionName = "1.0", VersionCode = 1 }, _dataDir, _dataDir);
            Application = instrumentation.NewApplication(applicationType ?? typeof(Application), Context);
            Activity = instrumentation.NewActivity(typeof(Activity), Context, Application, new Intent(Intent.ActionMain));
        }

        public ContextImpl Context { get; private set; }

        public Application Application { get; private set; }

        public Activity Activity { get; private set; }

        public void Dispose()
        {
            Directory.Delete(_dataDir, true);
        }
    }
}
