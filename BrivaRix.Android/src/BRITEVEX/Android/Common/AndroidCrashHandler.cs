/*
 * Sets up process-wide crash reporting. Initialize records the installer package, builds platform
 * info, configures the shared CrashCollector to store reports and send them to HockeyApp, hooks
 * the crash handler, and then sends any stored reports. On a crash, Collect writes the report,
 * with a description holding the installer name and recent app log, and Die flushes logs and ends
 * the process. Collect and SendCrashes go through CrashCollector.Current, so Initialize must have
 * run successfully before either one is useful.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Content.PM;
using Android.OS;
using BrivaRix.Log;
using Core.Crashes;
using Core.Storage;
using SYDENOR.Common.Crashes;

namespace BRITEVEX.Android.Common
{
    public static class AndroidCrashHandler
    {
        private static readonly XLog.Logger Log;
        private static readonly CrashHandler CrashHander;
        private static string _installerPackageName;

        static AndroidCrashHandler()
        {
            Log = XLog.LogManager.Default.GetLogger(typeof(AndroidCrashHandler).Name);
            // Collect and Die are the handler's callbacks; they run only after CrashHander.Init is
            // called in Initialize.
            CrashHander = new CrashHandler(Collect, Die, false);
        }

        public static void Initialize(global::Android.Content.Context context, string hockeyAppId, string crashReportsPath)
        {
            var storage = new XStorage();
            var crashReportsDir = storage.OpenDirectory(crashReportsPath);

            try
            {
                // Failure here is only logged; the name stays null, and DescriptionLoader then
                // reports SIDE_LOADED.
                _installerPackageName = context.PackageManager.GetInstallerPackageName(context.PackageName);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to retrieve installer package name.", e);
            }

            try
            {
                var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

                // The SDK name, version and user agent defined here are also passed to the sender,
                // so they stay consistent between stored reports and uploads.
                var platformInfo = new PlatformInfo
                {
                    AppPackageName = packageInfo.PackageName,
                    AppVersion = packageInfo.VersionCode.ToString(),
                    AppVersionName = packageInfo.VersionName,
                    Manufacturer = Build.Manufacturer,
                    Model = Build.Model,
                    OsPlatform = "Android",
                    OsVersionKey = "Android",
                    OsVersion = Build.VERSION.Release,
                    SdkName = "HockeySDKWinForms",
                    SdkVersion = "2.2.0",
                    UserAgentString = "Hockey/WinForms",
                };

                var platformStorage = new PlatformStorage(crashReportsDir);
                var platformInfoWriter = new PlatformInfoWriter(platformInfo);
                var crashSender = new HockeyAppCrashSender(hockeyAppId, platformInfo.SdkName, platformInfo.SdkVersion, platformInfo.UserAgentString);
                // Init configures the collector that Collect and SendCrashes later reach through
                // CrashCollector.Current.
                var collector = CrashCollector
                    .Init(platformStorage, platformInfoWriter, crashSender)
                    .SetExceptionWriter(new MonoExceptionWriter())
                    .SetDescriptionLoader(DescriptionLoader)
                    .SetContactInfo(null, string.Format("Ver: {0}", Assembly.GetExecutingAssembly().GetName().Version.Revision));

                // The handler is hooked only after the collector is ready, and any reports stored
                // by earlier runs are then uploaded in the background.
                CrashHander.Init();
                SendCrashes();
            }
            catch (Exception e)
            {
                Log.Error("Failed to setup crash logging", e);
            }
        }

        private static void Die()
        {
            // Logs are flushed before the process is killed so the final entries reach storage;
            // the exit with code 10 follows the kill.
            if (XLog.LogManager.Default != null)
            {
                XLog.LogManager.Default.Flush();
            }

            System.Diagnostics.Process.GetCurrentProcess().Kill();
            System.Environment.Exit(10);
        }

        public static void Collect(Exception e)
        {
            try
            {
                // The internal-error handler is subscribed only for this call and removed in
                // finally, so repeated calls do not stack duplicate handlers.
                CrashCollector.Current.InternalExceptionOccured += OnCrashCollectorInternalExceptionOccured;

                CrashCollector.Current.Collect(e);
            }
            catch (Exception ex)
            {
                Log.Error("Collect failed", ex);
            }
            finally
            {
                CrashCollector.Current.InternalExceptionOccured -= OnCrashCollectorInternalExceptionOccured;
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its errors; every failure is logged
        /// here instead, and after ConfigureAwait(false) the logging runs off the caller's context.
        /// </summary>
        public static async void SendCrashes()
        {
            try
            {
                CrashCollector.Current.InternalExceptionOccured += OnCrashCollectorInternalExceptionOccured;

                var sentCrashes = await CrashCollector.Current.Sender.Send().ConfigureAwait(false);
                Log.Info(string.Format("{0} crashes sent", sentCrashes), null);
            }
            catch (Exception ce)
            {
                Log.Error("SendCrashes failed", ce);
            }
            finally
            {
                CrashCollector.Current.InternalExceptionOccured -= OnCrashCollectorInternalExceptionOccured;
            }
        }

        private static void OnCrashCollectorInternalExceptionOccured(Exception e)
        {
            Log.Warn("CrashCollector internal error", e);
        }

        private static string DescriptionLoader(Exception exception)
        {
            // Only the first entry of the recent log string is used; if there is none, the
            // description carries only the installer line.
            string appLog = LogProvider.GetLogsString(1).FirstOrDefault();

            var desc = string.Format("Package Installer Name: {0}\r\n\r\n", _installerPackageName ?? "SIDE_LOADED");
            desc += appLog ?? "";

            return desc;
        }
    }
}
