using System;
using Android.Content;
using Newtonsoft.Json;
using Slots.Common.DeviceInfo;

namespace Slots.Android
{
	/// <summary>
	/// Key-value settings store backed by a private SharedPreferences file with the given name.
	/// Every value is stored as a JSON string, and a DateTime is stored as its tick count. Each
	/// write, removal or clear commits its own editor synchronously.
	/// </summary>
	public class SettingsStorage : IKeyValueStorage
	{
		private readonly ISharedPreferences _sharedPrefs;

		public SettingsStorage(Context context, string name)
		{
			_sharedPrefs = context.GetSharedPreferences(name, FileCreationMode.Private);
		}

		public T Get<T>(string key, T defaultValue = default(T))
		{
			var content = _sharedPrefs.GetString(key, null);

			// A missing key or an empty stored string returns the default.
			if (string.IsNullOrEmpty(content))
			{
				return defaultValue;
			}

			T result;

			if (typeof (T) == typeof (DateTime))
			{
				try
				{
					// An unreadable date falls back to the default, but for other types a
					// deserialization error propagates. The rebuilt DateTime has Unspecified kind,
					// because the stored value does not carry it.
					result = (T) (object) new DateTime(JsonConvert.DeserializeObject<long>(content));
				}
				catch (Exception)
				{
					result = defaultValue;
				}
			}
			else
			{
				result = JsonConvert.DeserializeObject<T>(content);
			}

			return result;
		}

		public void Put<T>(string key, T value)
		{
			ISharedPreferencesEditor editor = _sharedPrefs.Edit();
			string content;

			if (typeof (T) == typeof (DateTime))
			{
				// For example, a date is written as its tick count, a plain JSON number.
				content = JsonConvert.SerializeObject(((DateTime) (object) value).Ticks);
			}
			else
			{
				content = JsonConvert.SerializeObject(value);
			}

			editor.PutString(key, content);
			editor.Commit();
		}

		public bool Contains(string key)
		{
			// Checks only that the key exists, so an empty stored string counts as present even
			// though Get returns the default for it.
			return _sharedPrefs.Contains(key);
		}

		public void Remove(string key)
		{
			ISharedPreferencesEditor editor = _sharedPrefs.Edit();
			editor.Remove(key);
			editor.Commit();
		}

		public void Clear()
		{
			ISharedPreferencesEditor editor = _sharedPrefs.Edit();
			editor.Clear();
			editor.Commit();
		}
	}
}
