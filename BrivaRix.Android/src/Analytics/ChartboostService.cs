/*
 * Forwards activity lifecycle calls, back presses and interstitial requests to the shared
 * Chartboost SDK instance, logging and swallowing every exception the SDK throws. OnCreate must
 * run first: it sets IsEnabled from the app id and signature and configures the instance. Until
 * then, or when either value is empty, every other method returns immediately, with OnBackPressed
 * returning false. OnStart forwards to the SDK and then opens a session.
 */
using System;
using Android.App;
using Com.Chartboost.Sdk;

using System.Diagnostics.CodeAnalysis;
using XLog;

namespace BrivaRix.Android.Analytics
{
    public class ChartboostService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(ChartboostService).Name);
        /// <summary>
        /// Assigned only in OnCreate, from the SDK's shared instance.
        /// </summary>
        private Chartboost _chartboost;
        public bool IsEnabled { get; set; }

        public void OpenSession()
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.StartSession(); // Exception will be thrown by chartboost if open session is invoked second time without closing.
            }
            catch (Exception e)
            {
                Log.Error("OpenSession", e);
            }
        }

        public void OnStop(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnStop(activity);
            }
            catch (Exception e)
            {
                Log.Error("OnStop", e);
            }
        }

        public void OnStart(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnStart(activity);
                // OpenSession has its own catch, so a session error is logged under "OpenSession"
                // and does not reach the catch below.
                OpenSession();
            }
            catch (Exception e)
            {
                Log.Error("OnStart", e);
            }
        }

        public void OnDestroy(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnDestroy(activity);
            }
            catch (Exception e)
            {
                Log.Error("OnDestroy", e);
            }
        }

        public bool OnBackPressed()
        {
            if (!IsEnabled)
            {
                return false;
            }

            try
            {
                // Returns the SDK's answer; a disabled service or a failing call reports false.
                return _chartboost.OnBackPressed();
            }
            catch (Exception e)
            {
                Log.Error("OnBackPressed", e);
                return false;
            }
        }

        public void ShowAds()
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                if (_chartboost != null)
                {
                    _chartboost.ShowInterstitial();
                }
            }
            catch (Exception ex)
            {
                Log.Error("ShowAds", ex);
            }
        }

        [SuppressMessage("Android.Lint.AndroidLintLogconditional", "AndroidLintLogconditional", Justification = "Android managed code")]
        public void OnCreate(Activity activity, string appId, string appSignature)
        {
            // Recomputed on every OnCreate call, and both values are required; e.g. appId "x" with
            // an empty signature disables the service, and every later call becomes a no-op.
            IsEnabled = !string.IsNullOrEmpty(appId) && !string.IsNullOrEmpty(appSignature);
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost = Chartboost.SharedChartboost();
                _chartboost.AppID = appId;
                _chartboost.AppSignature = appSignature;
                _chartboost.ImpressionsUseActivities = true;

                // The settings above are applied to the shared instance before its OnCreate runs.
                _chartboost.OnCreate(activity, appId, appSignature, null);
            }
            catch (Exception e)
            {
                Log.Error("OnCreate", e);
            }
        }
    }
}
