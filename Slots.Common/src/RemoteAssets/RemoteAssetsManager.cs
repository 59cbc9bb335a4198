using Slots.Common.Machines;

namespace Slots.Common.RemoteAssets
{
    /// <summary>
    /// Where the remote feature packages ("feature.zip") are kept on the device.
    /// </summary>
    public class RemoteAssetsManager
    {
        public RemoteAssetsManager(IStorage storage)
        {
            Storage = storage;
        }

        public IStorage Storage { get; private set; }
    }
}
