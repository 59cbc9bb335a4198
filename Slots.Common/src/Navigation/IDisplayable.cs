namespace Slots.Common.Navigation
{
    /// <summary>
    /// A view that is shown on the screen (a plugin, a popup, a panel).
    /// </summary>
    public interface IDisplayable
    {
    }
}
