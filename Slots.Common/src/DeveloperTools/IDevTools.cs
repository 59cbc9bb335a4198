namespace Slots.Common.DeveloperTools
{
    /// <summary>
    /// Developer switches; they take effect only in a dev build.
    /// </summary>
    public interface IDevTools
    {
        bool IsDevMode { get; }
    }
}
