/*
 * Lists free spins variants for this slot: none, ordinary, sticky and cloning.
 */
namespace Plugin.Common.Slot.Slot.Slot92
{
    public enum BeerFestFreeSpinsType
    {
        None,
        Ordinary,
        Sticky,
        Cloning
    }
}
