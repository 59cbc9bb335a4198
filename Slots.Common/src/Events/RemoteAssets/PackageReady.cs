namespace Slots.Common.Events.RemoteAssets
{
    /// <summary>
    /// A remote feature package was downloaded.
    /// </summary>
    public class PackageReady
    {
        public PackageReady(LocalPackageData package)
        {
            Package = package;
        }

        public LocalPackageData Package { get; private set; }
    }
}
