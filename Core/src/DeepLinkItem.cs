namespace Core
{
    /// <summary>
    /// A link the app was opened with, queued until the game can handle it.
    /// </summary>
    public abstract class DeepLinkItem
    {
    }
}
