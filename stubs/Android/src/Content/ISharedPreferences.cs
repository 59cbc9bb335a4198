// A plain stand-in of the Android API (no Android runs here).
namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        bool Contains(string key);

        ISharedPreferencesEditor Edit();
    }
}
