/*
 * Reports whether the daily bonus was collected, its total amount, and whether the user chose to
 * share it.
 */
using Core;

namespace BrivaRix.Common.Stages.Lobby.DailyBonus
{
    public class DailyBonusSubStageResult : StageResultWithException
    {
        public bool Success { get; set; }

        public long BonusAmount { get; set; }

        public bool ShareInSocialNetwork { get; set; }
    }
}
