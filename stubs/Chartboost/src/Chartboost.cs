// A plain stand-in of the Chartboost ads SDK (no registry serves it): it keeps its settings and
// session state and shows no ads.
using System;
using Android.App;

namespace Com.Chartboost.Sdk
{
    public class Chartboost : Java.Lang.Object
    {
        private static readonly Chartboost Shared = new Chartboost();
        private bool _sessionStarted;

        public static Chartboost SharedChartboost()
        {
            return Shared;
        }

        public string AppID { get; set; }

        public string AppSignature { get; set; }

        public bool ImpressionsUseActivities { get; set; }

        public void OnCreate(Activity activity, string appId, string appSignature, IChartboostDelegate chartboostDelegate)
        {
            AppID = appId;
            AppSignature = appSignature;
        }

        public void OnStart(Activity activity)
        {
        }

        public void OnStop(Activity activity)
        {
            _sessionStarted = false;
        }

        public void OnDestroy(Activity activity)
        {
        }

        /// <summary>
        /// No ad is ever on screen, so the press is never used.
        /// </summary>
        public bool OnBackPressed()
        {
            return false;
        }

        /// <summary>
        /// Chartboost throws when a session is started twice without the activity stopping between.
        /// </summary>
        public void StartSession()
        {
            if (_sessionStarted)
            {
                throw new InvalidOperationException("Chartboost session already started");
            }
            _sessionStarted = true;
        }

        public void ShowInterstitial()
        {
        }
    }
}
