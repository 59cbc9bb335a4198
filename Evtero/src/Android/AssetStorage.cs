/*
 * Reads shipped asset files by name through the AssetManager; a missing file gives null instead of
 * an exception.
 */
using System.IO;
using Android.Content.Res;
using Evtero.Storage;

namespace Evtero.Android
{
    /// <summary>
    /// The files shipped in the app's assets.
    /// </summary>
    public class AssetStorage : IStorage
    {
        private readonly AssetManager _assets;

        public AssetStorage(AssetManager assets)
        {
            _assets = assets;
        }

        public Stream OpenStream(string name)
        {
            try
            {
                return _assets.Open(name);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public bool StreamExists(string name)
        {
            // Existence is tested by opening the asset and disposing it at once; using accepts the
            // null that a missing file gives.
            using (var stream = OpenStream(name))
            {
                return stream != null;
            }
        }
    }
}
