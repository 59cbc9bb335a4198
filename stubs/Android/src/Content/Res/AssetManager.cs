// A plain stand-in of the Android API (no Android runs here): the files shipped in the app's
// assets folder, read from a folder on this machine.
using System.IO;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        public AssetManager(string root)
        {
            _root = root;
        }

        /// <summary>
        /// Throws FileNotFoundException for a name the assets do not hold, as Android does.
        /// </summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(_root, fileName));
        }
    }
}
