namespace Core.Storage
{
    public interface IDirectory
    {
        string Path { get; }

        void Create();

        IFile File(string name);

        /// <summary>
        /// The files directly in the directory; all of them when the pattern is null.
        /// </summary>
        IFile[] GetFiles(string pattern);
    }
}
