// A plain stand-in of the Android API (no Android runs here): a string-keyed set of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            PutAll(other);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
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

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// The value when it is a T; the default otherwise (Android logs the wrong type and gives the default).
        /// </summary>
        internal T Get<T>(string key, T defaultValue)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }
    }
}
