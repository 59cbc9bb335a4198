// A plain stand-in of the Google Analytics v3 SDK (no registry serves it): one tracker per
// tracking id; hits are kept by the tracker and sent nowhere.
using System.Collections.Generic;
using Android.Content;

namespace Com.Google.Analytics.Tracking.Android
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        private static GoogleAnalytics _instance;
        private readonly Dictionary<string, Tracker> _trackers = new Dictionary<string, Tracker>();

        public static GoogleAnalytics GetInstance(Context context)
        {
            return _instance ?? (_instance = new GoogleAnalytics());
        }

        public Tracker GetTracker(string trackingId)
        {
            lock (_trackers)
            {
                Tracker tracker;
                if (!_trackers.TryGetValue(trackingId ?? string.Empty, out tracker))
                {
                    tracker = new Tracker(trackingId);
                    _trackers.Add(trackingId ?? string.Empty, tracker);
                }
                return tracker;
            }
        }
    }
}
