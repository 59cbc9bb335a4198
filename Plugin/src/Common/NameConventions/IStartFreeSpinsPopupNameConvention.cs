/*
 * Names for the start button and count text on the free spins start popup.
 */
namespace Plugin.Common.NameConventions
{
    public interface IStartFreeSpinsPopupNameConvention
    {
        string StartButton { get; }
        string FreeSpinsCountText { get; }
    }
}
