using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Autofac;
using Lanmeza.Android;
using Lanmeza.Common;
using Lanmeza.Common.Infrastructure;

namespace BrivaRix.Android.Activities
{
    [Activity(
        Label = "Wild Luck Casino",
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        Name = "com.telrania.wildluckcasino.WildLuckCasino",
        ScreenOrientation = ScreenOrientation.Landscape,
        LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation)]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "wildluckcasino")]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "vb1000")]
    public class AndroidMainGoogleActivity : MainGoogleActivity
    {
        #region Fields

        private AndroidAppToLanmezaCommunicator _appToLanmezaCommunicator;
        private bool _isLanmezaActivityStarted;

        private ILanmezaRequestManager _lanmezaRequestManager;

        #endregion

        #region Overrides

        // Intents can arrive before the game is initialized, while the communicator is still null.
        // Lanmeza handling is skipped then, but base deep-link handling always runs.
        protected override void HandleIntent(Intent intent)
        {
            if (_appToLanmezaCommunicator != null && _appToLanmezaCommunicator.IsValidIntent(intent))
            {
                // An intent returning from Lanmeza clears the flag, so the next OnStart does not
                // report the login as cancelled.
                _isLanmezaActivityStarted = false;
                _appToLanmezaCommunicator.HandleIntent(intent);
            }

            base.HandleIntent(intent);
        }

        protected override void AfterGameInitialized()
        {
            base.AfterGameInitialized();
            _appToLanmezaCommunicator =
                (AndroidAppToLanmezaCommunicator)Bootstrapper.Container.Resolve<IAppToLanmezaCommunicator>();
            _lanmezaRequestManager = Bootstrapper.Container.Resolve<ILanmezaRequestManager>();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The flag is set only by a result for request 777. If no Lanmeza intent clears it
            // before the next start, the login is reported as cancelled once.
            if (_appToLanmezaCommunicator != null && _isLanmezaActivityStarted)
            {
                _isLanmezaActivityStarted = false;
                _appToLanmezaCommunicator.AuthenticateCanceled();
            }
        }

        protected override void OnPause()
        {
            // The manager is null until the game has initialized. User activity is reported only
            // between OnResume and OnPause.
            if (_lanmezaRequestManager != null)
            {
                _lanmezaRequestManager.UserActivityReportingEnable(false);
            }

            base.OnPause();
        }

        protected override void OnResume()
        {
            if (_lanmezaRequestManager != null)
            {
                _lanmezaRequestManager.UserActivityReportingEnable(true);
            }

            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == AndroidAppToLanmezaCommunicator.ACTIVITY_RESULT_CODE)
            {
                _isLanmezaActivityStarted = true;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        #endregion

    }
}
