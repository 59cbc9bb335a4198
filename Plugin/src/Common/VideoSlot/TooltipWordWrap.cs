/*
 * Chooses between automatic and manual word wrapping for tooltips.
 */
namespace Plugin.Common.VideoSlot
{
    public enum TooltipWordWrap
    {
        Auto,
        Manual
    }
}
