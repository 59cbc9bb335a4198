/*
 * Index of the reel engine used only for win animations, shared by the Slot107 components.
 */
namespace Plugin.Common.Slot.Slot.Slot107
{
    public class CheeseBurgerConstants
    {
        public const int AnimEngineIndex = 3;
    }
}
