/*
 * Extension that reports a free-spins result whose scatterType is exactly the string FREE_SPINS.
 */
namespace Plugin.VideoSlot
{
    using Slots.Common.Plugin.Model;

    public static class SpinResultHelper
    {
        #region Public Methods and Operators

        public static bool IsFreeSpinsWithoutScatter(this VideoSlotPlugin plugin, SpinResult spinResult)
        {
            return plugin.IsFreeSpins(spinResult) && spinResult.scatterType == "FREE_SPINS";
        }

        #endregion
    }
}
