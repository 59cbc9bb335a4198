// A plain stand-in of the Android API (no Android runs here): string preferences kept in one XML
// file (shared_prefs/<name>.xml under the app's data folder), as Android keeps them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Keeps only string values. Unlike Android, a Remove after a PutString of the same key loses
    /// to the put (removes run first), a reused editor applies its earlier changes again, and
    /// Commit returns true or throws instead of returning false when writing fails.
    /// </summary>
    internal class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly object _lock = new object();

        public SharedPreferencesImpl(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var element in XDocument.Load(path).Root.Elements("string"))
                {
                    _values[(string)element.Attribute("name")] = element.Value;
                }
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_lock)
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : defValue;
            }
        }

        public bool Contains(string key)
        {
            lock (_lock)
            {
                return _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private void Apply(bool clear, Dictionary<string, string> puts, List<string> removes)
        {
            lock (_lock)
            {
                if (clear)
                {
                    _values.Clear();
                }
                foreach (var key in removes)
                {
                    _values.Remove(key);
                }
                foreach (var pair in puts)
                {
                    _values[pair.Key] = pair.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(new XElement("map", _values.Select(pair =>
                    new XElement("string", new XAttribute("name", pair.Key), pair.Value)))).Save(_path);
            }
        }

        /// <summary>
        /// Changes are gathered and written together on Commit; Clear runs before the puts.
        /// </summary>
        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesImpl _owner;
            private readonly Dictionary<string, string> _puts = new Dictionary<string, string>();
            private readonly List<string> _removes = new List<string>();
            private bool _clear;

            public Editor(SharedPreferencesImpl owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _removes.Add(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                _owner.Apply(_clear, _puts, _removes);
                return true;
            }
        }
    }
}
