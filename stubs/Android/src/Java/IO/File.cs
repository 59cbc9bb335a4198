// A plain stand-in of the Android API (no Android runs here): a path on the file system.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
