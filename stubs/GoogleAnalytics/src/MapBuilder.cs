// A plain stand-in of the Google Analytics v3 SDK (no registry serves it): builds the fields of
// one hit, under the Measurement Protocol's parameter names.
using System.Collections.Generic;

namespace Com.Google.Analytics.Tracking.Android
{
    /// <summary>
    /// Builds one hit's fields under Measurement Protocol names and leaves out null values; unlike
    /// the SDK's MapBuilder, it has no public set and only these five hit factories.
    /// </summary>
    public class MapBuilder : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _map = new Dictionary<string, string>();

        private MapBuilder Put(string key, object value)
        {
            if (value != null)
            {
                _map[key] = value.ToString();
            }
            return this;
        }

        public static MapBuilder CreateAppView()
        {
            return new MapBuilder().Put("&t", "appview");
        }

        public static MapBuilder CreateEvent(string category, string action, string label, Java.Lang.Long value)
        {
            return new MapBuilder().Put("&t", "event").Put("&ec", category).Put("&ea", action).Put("&el", label).Put("&ev", value);
        }

        public static MapBuilder CreateTiming(string category, Java.Lang.Long intervalInMilliseconds, string name, string label)
        {
            return new MapBuilder().Put("&t", "timing").Put("&utc", category).Put("&utt", intervalInMilliseconds).Put("&utv", name).Put("&utl", label);
        }

        public static MapBuilder CreateException(string exceptionDescription, Java.Lang.Boolean fatal)
        {
            return new MapBuilder().Put("&t", "exception").Put("&exd", exceptionDescription).Put("&exf", fatal != null && fatal.Value ? "1" : "0");
        }

        public static MapBuilder CreateSocial(string network, string action, string target)
        {
            return new MapBuilder().Put("&t", "social").Put("&sn", network).Put("&sa", action).Put("&st", target);
        }

        public IDictionary<string, string> Build()
        {
            return new Dictionary<string, string>(_map);
        }
    }
}
