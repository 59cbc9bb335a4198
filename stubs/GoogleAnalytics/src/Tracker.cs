// A plain stand-in of the Google Analytics v3 SDK (no registry serves it): a tracker; each hit
// gets the tracker's set fields, and is kept here instead of being sent.
using System.Collections.Generic;

namespace Com.Google.Analytics.Tracking.Android
{
    public class Tracker : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
        private readonly List<IDictionary<string, string>> _hits = new List<IDictionary<string, string>>();

        public Tracker(string trackingId)
        {
            _fields["&tid"] = trackingId;
        }

        public void Set(string key, string value)
        {
            lock (_hits)
            {
                _fields[key] = value;
            }
        }

        public void Send(IDictionary<string, string> parameters)
        {
            lock (_hits)
            {
                var hit = new Dictionary<string, string>(_fields);
                foreach (var pair in parameters)
                {
                    hit[pair.Key] = pair.Value;
                }
                _hits.Add(hit);
            }
        }
    }
}
