/*
 * Grades wins as none, small, big or mega, in that order of declaration.
 */
namespace Plugin.Common.Slot.Slot.Slot96
{
    public enum SweetDoublesWinState
    {
        None,

        Small,

        Big,

        Mega,
    }
}
