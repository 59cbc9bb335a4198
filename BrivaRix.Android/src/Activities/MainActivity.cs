/*
 * Base activity for the game on Android, with a subclass supplying the bootstrapper. The first
 * OnCreate in a process runs the early bootstrapper and creates a shared Chartboost service, and
 * each lifecycle callback is then passed to that service. Launch intents and later ones go through
 * HandleIntent into the deeplinking service. CreateGame builds the game, and its Initialized event
 * triggers AfterGameInitialized, which registers a connectivity receiver that OnDestroy
 * unregisters. While the activity is resumed it registers itself on MainApplication and clears
 * itself on pause or destroy.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Autofac;
using BrivaRix.Android.Analytics;
using BrivaRix.Android.BroadcastReceivers;
using BrivaRix.Common;
using BrivaRix.Common.Bootstrapper;
using Evtero;
using Evtero.Android;
using Evtero.Src.Utils;
using Slots.Common;
using Slots.Common.DeveloperTools.Dev;
using System;
using System.Diagnostics;
using XLog;

namespace BrivaRix.Android.Activities
{
    public abstract class MainActivity : AndroidActivity
    {
        #region Fields

        private AndroidBootstrapper _bootstrapper;

        private NetworkConnectionTypeBroadcastReceiver _connectionTypeBroadcastReceiver;

        private static ChartboostService _chartboostService;
        protected static EarlyBootstrapper _earlyBootstrapper;
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(MainActivity).Name);

        private MainApplication _mainApplication;
        /// <summary>
        /// Static, so it outlives a recreated activity: the early bootstrapper and the shared
        /// Chartboost service are set up once per process, not once per instance.
        /// </summary>
        private static bool _isInitialized;

        #endregion

        #region Protected Abstract Methods

        protected abstract AndroidBootstrapper CreateBootstrapper();

        #endregion

        #region Protected Properties

        protected AndroidBootstrapper Bootstrapper
        {
            get { return _bootstrapper; }
        }

        #endregion

        #region Overrides

        protected override void OnCreate(Bundle bundle)
        {
            if (!_isInitialized)
            {
                _earlyBootstrapper = new AndroidEarlyBootstrapper(this);
                _earlyBootstrapper.Initialize();
                _chartboostService = new ChartboostService();
                _isInitialized = true;
                Log.Info(string.Format("OnCreate initialize early bootstrapper"));
            }
            // Runs for every instance, even when the one-time setup was skipped, so the service is
            // always bound to the current activity. The id and signature are null unless a
            // subclass overrides them.
            _chartboostService.OnCreate(this, this.ChartboostAppId, this.ChartboostAppSignature);

            PerformanceMeasure.Restart();
            base.OnCreate(bundle);
            SetupActivityToApplication(true);
            // Handles the intent that launched the activity; intents delivered to an existing
            // instance arrive through OnNewIntent instead.
            HandleIntent(Intent);
        }

        protected virtual string ChartboostAppId
        {
            get { return null; }
        }

        protected virtual string ChartboostAppSignature
        {
            get { return null; }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            HandleIntent(intent);
        }

        protected virtual void HandleIntent(Intent intent)
        {
            // Two kinds of intent are accepted, both needing a non-empty data string: any action
            // starting with "com.facebook.application", or a VIEW action with the browsable
            // category. A browsable VIEW intent with no data is ignored.
            if ( (intent.Action != null && intent.Action.StartsWith("com.facebook.application") && !string.IsNullOrEmpty(intent.DataString))
                || (intent.Action == Intent.ActionView && intent.HasCategory(Intent.CategoryBrowsable) && !string.IsNullOrEmpty(intent.DataString)))
            {
                // The link is appended even when no controller exists yet; processing is triggered
                // here only if a controller is already set.
                Static.DeeplinkingService.AppendLink(intent.DataString);

                if (Static.DeeplinkController != null)
                {
                    Static.DeeplinkController.ProcessDeeplinks();
                }
            }
        }

        public override void OnBackPressed()
        {
            Log.Info("OnBackPressed");

            // Back presses are ignored before the game exists or after it is disposed, so the
            // checks below never touch a missing game.
            if (Static.Game == null || Static.Game.IsDisposed)
            {
                return;
            }

            // Chartboost gets the first chance; a true result means it consumed the press.
            if (_chartboostService.OnBackPressed())
            {
                return;
            }

            try
            {
                // False means the game did not handle the press itself, so an exit confirmation is
                // shown instead.
                if (!Static.Game.ProcessBackButton())
                {
                    Log.Info("OnBackPressed - Are you sure");

                    var alert = new AlertDialog.Builder(this);
                    alert.SetMessage("Are you sure you want to exit the application?");
                    alert.SetTitle(string.Format("Exit {0}", "Wild Luck Casino"));

                    alert.SetPositiveButton("Yes", (sender, e) =>
                        {
                            Log.Info("OnBackPressed - Yes");
                            KillApplication();
                        });

                    alert.SetNegativeButton("No", (IDialogInterfaceOnClickListener) null);

                    alert.SetCancelable(true);
                    alert.Create().Show();
                }
            }
            catch (Exception e)
            {
                // Any failure while handling back ends the process after logging it.
                Log.Error("OnBackPressed - error", e);
                KillApplication();
            }
        }

        private void KillApplication()
        {
            Log.Info("Kill application");

            if (LogManager.Default != null)
            {
                // Flushes buffered logs first, because the process is killed right after and
                // pending entries would be lost.
                LogManager.Default.Flush();
            }

            Process.GetCurrentProcess().Kill();
            System.Environment.Exit(10);
        }

        protected override void OnStop()
        {
            base.OnStop();
            _chartboostService.OnStop(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _chartboostService.OnStart(this);
        }

        protected override void OnDestroy()
        {
            if (LogManager.Default != null)
            {
                LogManager.Default.Flush();
            }

            SetupActivityToApplication(false);
            _chartboostService.OnDestroy(this);

            // Null when the game never finished initializing, since the receiver is only created
            // in AfterGameInitialized.
            if (_connectionTypeBroadcastReceiver != null)
            {
                UnregisterReceiver(_connectionTypeBroadcastReceiver);
            }

            PerformanceMeasure.Stop();
            PerformanceMeasure.Reset();
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            // Paired with OnPause, so MainApplication refers to this activity only while it is
            // resumed.
            SetupActivityToApplication(true);
            base.OnResume();
        }

        protected override void OnPause()
        {
            if (LogManager.Default != null)
            {
                LogManager.Default.Flush();
            }

            SetupActivityToApplication(false);
            base.OnPause();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
        }

        #endregion

        #region Override Methods

        public override Game CreateGame()
        {
            // The bootstrapper exists only from here on; the Bootstrapper property returns null
            // before CreateGame runs.
            _bootstrapper = CreateBootstrapper();

            Guard.Initialize(Platform.GameThreadEnvironment);

            var brivaRixGame = new BrivaRixGame(Platform, _bootstrapper);
            // This subscription is what later leads to AfterGameInitialized, once the game reports
            // it is initialized.
            brivaRixGame.Initialized += OnGameInitialized;

            return brivaRixGame;
        }

        /// <summary>
        /// Overrides should call the base version so the connectivity receiver is still registered.
        /// </summary>
        protected virtual void AfterGameInitialized()
        {
            var eventAggregator = _bootstrapper.Container.Resolve<EventAggregator>();
            _connectionTypeBroadcastReceiver = new NetworkConnectionTypeBroadcastReceiver(eventAggregator);
            RegisterReceiver(_connectionTypeBroadcastReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        #endregion

        private void OnGameInitialized()
        {
            AfterGameInitialized();
        }

        private void SetupActivityToApplication(bool setup)
        {
            // The application object is looked up once and cached; if the context is not a
            // MainApplication, registration does nothing.
            if(_mainApplication == null)
            {
                _mainApplication = ApplicationContext as MainApplication;
            }

            if (_mainApplication != null)
            {
                _mainApplication.MainActivity = setup ? this : null;
            }
        }
    }
}
