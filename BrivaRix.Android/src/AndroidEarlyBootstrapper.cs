/*
 * Android early startup: sets the directories and log outputs that the shared early bootstrapper
 * uses, and starts crash reporting. Constructing it builds an AndroidGoogleDeviceInfo, which
 * starts the background advertising-ID lookup. Initialize runs the base setup before it installs
 * the crash handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using BRITEVEX.Android.Common;
using Evtero.Android;
using XLog;
using XLog.Android.Targets;
using XLog.NET.Targets;
using BrivaRix.Common.Bootstrapper;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
    public class AndroidEarlyBootstrapper : EarlyBootstrapper
    {
        private readonly Activity _activity;

        public AndroidEarlyBootstrapper(AndroidActivity activity)
            : base(new AndroidGoogleDeviceInfo(activity))
        {
            _activity = activity;
        }

        public override void Initialize()
        {
            base.Initialize();
            var config = new AndroidHockeyConfig();
            // The crash handler gets AndroidHockeyConfig.HockeyAppId and keeps its crash data
            // under GetCrashesDir.
            AndroidCrashHandler.Initialize(_activity, config.HockeyAppId, GetCrashesDir());
        }

        public override string GetGameDir()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public override string GetKeyValueStoragePath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        }

        public override string GetLogDir()
        {
            string logRoot =  GetGameDir();
            // Logs go to a Logs subfolder of the game directory, so a game directory D gives
            // D/Logs.
            return System.IO.Path.Combine(logRoot, "Logs");
        }

        protected override IEnumerable<Target> GetPlatformLogTargets(IFormatter formatter, string pathLog)
        {
            var fileTarget = new SyncFileTarget(formatter, Path.Combine(pathLog,"Log.log"), false );
            var logCatTarget = new LogcatTarget(formatter, "WildLuckCasino");
            // Each log line goes both to Log.log under pathLog and to Logcat under a fixed tag.
            return new Target[] { fileTarget, logCatTarget };
        }
    }
}
