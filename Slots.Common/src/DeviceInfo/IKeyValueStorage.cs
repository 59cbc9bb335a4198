namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// Values kept on the device under string keys, across runs.
    /// </summary>
    public interface IKeyValueStorage
    {
        T Get<T>(string key, T defaultValue = default(T));

        void Put<T>(string key, T value);

        bool Contains(string key);

        void Remove(string key);

        void Clear();
    }
}
