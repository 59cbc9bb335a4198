namespace Slots.Common
{
    /// <summary>
    /// Opens a web page outside the game.
    /// </summary>
    public interface IBrowser
    {
        void BrowseUri(string uri);
    }
}
