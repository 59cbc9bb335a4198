/*
 * Defines enums for dragon free spins mode and dragon type, and each starts with None.
 */
namespace Plugin.Common.Slot.Slot.Slot81
{
    enum DragonsFreeSpinsMode
    {
        None,
        One,
        Double,
    }

    enum DragonsType
    {
        None,
        Blue,
        Red,
        Gold,
        StartFreeSpins,
        FinishDragon,
    }
}
