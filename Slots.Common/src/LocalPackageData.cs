namespace Slots.Common
{
    /// <summary>
    /// Where a downloaded feature package is kept in the device storage.
    /// </summary>
    public class LocalPackageData
    {
        public LocalPackageData(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
