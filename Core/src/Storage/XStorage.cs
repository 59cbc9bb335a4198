namespace Core.Storage
{
    /// <summary>
    /// The device's file system.
    /// </summary>
    public class XStorage
    {
        public IDirectory OpenDirectory(string path)
        {
            return new XDirectory(path);
        }
    }
}
