namespace Slots.Common.Events.RemoteAssets
{
    public class PackageReady
    {
    }
}
