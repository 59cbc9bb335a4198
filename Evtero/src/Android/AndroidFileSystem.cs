/*
 * Gives the engine a file system whose only storage is the given asset storage.
 */
using Evtero.FileSystem;
using Evtero.Storage;

namespace Evtero.Android
{
    public class AndroidFileSystem : IFileSystem
    {
        public AndroidFileSystem(IStorage assetStorage)
        {
            AssetStorage = assetStorage;
        }

        public IStorage AssetStorage { get; private set; }
    }
}
