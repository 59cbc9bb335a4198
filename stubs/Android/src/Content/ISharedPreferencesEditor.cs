// A plain stand-in of the Android API (no Android runs here).
namespace Android.Content
{
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();
    }
}
