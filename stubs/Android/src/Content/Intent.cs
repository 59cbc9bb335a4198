// A plain stand-in of the Android API (no Android runs here): an action, its data URI, categories and extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Component is a class-name string here, where Android holds a ComponentName with the package,
    /// and the intent carries no MIME type.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// Ignores packageContext, which Android uses for the component's package; only the type's
        /// full name is kept.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type.FullName;
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString
        {
            get { return Data != null ? Data.ToString() : null; }
        }

        public string Scheme
        {
            get { return Data != null ? Data.Scheme : null; }
        }

        /// <summary>
        /// The class the intent names explicitly, if any.
        /// </summary>
        public string Component { get; private set; }

        internal Type ComponentType { get; private set; }

        public Bundle Extras
        {
            get { return _extras; }
        }

        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        /// <summary>
        /// Also ignores packageContext, unlike Android, which takes the package from it.
        /// </summary>
        public Intent SetClassName(Context packageContext, string className)
        {
            Component = className;
            ComponentType = null;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
            {
                _categories.Add(category);
            }
            return this;
        }

        internal IEnumerable<string> Categories
        {
            get { return _categories; }
        }

        public bool HasCategory(string category)
        {
            return _categories.Contains(category);
        }

        public Intent PutExtra(string name, string value)
        {
            if (_extras == null)
            {
                _extras = new Bundle();
            }
            _extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
            {
                if (_extras == null)
                {
                    _extras = new Bundle();
                }
                _extras.PutAll(extras);
            }
            return this;
        }

        private Intent Put(string name, object value)
        {
            if (_extras == null)
            {
                _extras = new Bundle();
            }
            _extras.Put(name, value);
            return this;
        }

        public long GetLongExtra(string name, long defaultValue)
        {
            return _extras != null ? _extras.Get(name, defaultValue) : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras != null ? _extras.Get(name, defaultValue) : defaultValue;
        }

        /// <summary>
        /// Equal for intent resolution: action, data, class and categories (extras do not count).
        /// </summary>
        public bool FilterEquals(Intent other)
        {
            // Android's filterEquals also compares MIME type and package; with neither kept here,
            // only action, data, component and categories count.
            return other != null && Action == other.Action && DataString == other.DataString && Component == other.Component
                && _categories.Count == other._categories.Count && _categories.TrueForAll(other._categories.Contains);
        }

        public bool HasExtra(string name)
        {
            return _extras != null && _extras.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return _extras != null ? _extras.GetString(name) : null;
        }
    }
}
