/*
 * Holds string keys for two collect prizes and two named integer shift settings; nothing here
 * computes anything.
 */
namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class JackpotConstants
    {
        public const string TOTAL_BET_MULTIPLIER = "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE";

        public const string COLLECT_COINS_PRIZE_POOL = "COLLECT_COINS_PRIZE_POOL";

        public const int SHIFT_DURATION = 500;

        public const int SHIFT_ITERATIONS = 3;
    }
}
