// A plain stand-in of the Android API (no Android runs here): a string-keyed set of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value as string : null;
        }
    }
}
