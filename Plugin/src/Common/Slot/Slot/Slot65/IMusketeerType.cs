/*
 * Declares a query for a musketeer type; None is minus one and the named values start at zero.
 */
namespace Plugin.Common.Slot.Slot.Slot65
{
    public interface IMusketeerType
    {
        MusketeerType GetMusketeerType();
    }

    public enum MusketeerType
    {
        None = -1,
        Athos = 0,
        Porthos = 1,
        Aramis = 2
    }
}
