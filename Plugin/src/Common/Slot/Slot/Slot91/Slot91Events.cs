/*
 * Holds this slot's own event types; the skip event carries no data.
 */
namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91Events
{
    public class SkipButtonPressed
    {
    }
}
