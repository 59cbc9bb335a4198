/*
 * Classifies a spin response into a BeerFest free-spin type. Zero TotalFreeSpins gives None
 * whatever the mode. Otherwise modes 0, 1 and 2 give Ordinary, Sticky and Cloning, and any other
 * mode gives None; for example, 5 spins with mode 1 is Sticky.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot92
{
    static class BeerFestUtils
    {
        public static BeerFestFreeSpinsType GetFreeSpinsType(this SpinResponse response)
        {
            if (response.TotalFreeSpins == 0)
            {
                return BeerFestFreeSpinsType.None;
            }

            switch (response.freeSpinModeId)
            {
                case 0:
                    return BeerFestFreeSpinsType.Ordinary;
                case 1:
                    return BeerFestFreeSpinsType.Sticky;
                case 2:
                    return BeerFestFreeSpinsType.Cloning;
                default:
                    return BeerFestFreeSpinsType.None;
            }
        }
    }
}
