namespace Evtero.Zip
{
    /// <summary>
    /// Compression method numbers as the zip headers store them.
    /// </summary>
    public enum CompressionMethod
    {
        Store = 0,
        Deflate = 8
    }
}
