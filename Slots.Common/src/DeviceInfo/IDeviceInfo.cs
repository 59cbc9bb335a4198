namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// What the app tells the server and the analytics about the device it runs on.
    /// </summary>
    public interface IDeviceInfo
    {
        string ApplicationVersion { get; }

        ClientType StandaloneClientType { get; }

        ClientType SocialNetworkClientType { get; }

        PlatformType PlatformType { get; }

        DeviceType ResourcesDeviceType { get; }

        string DeviceName { get; }

        string MacAddress { get; }

        string OsName { get; }

        string OsVersion { get; }

        string GetAdvertisingId();
    }
}
