using Evtero.Storage;

namespace Evtero.FileSystem
{
    /// <summary>
    /// The platform's storages; AssetStorage holds the files shipped with the app.
    /// </summary>
    public interface IFileSystem
    {
        IStorage AssetStorage { get; }
    }
}
