/*
 * Holds the daily bonus info response and the user info that the daily bonus sub-stage passes to
 * its screen's Show call. Both properties stay publicly settable after construction.
 */
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.UserInfo;

namespace BrivaRix.Common.Stages.Lobby.DailyBonus
{
    public class DailyBonusStageParams : StageParamsBase
    {
        public DailyBonusInfoResponse DailyBonusInfo { get; set; }

        public UserInfo UserInfo { get; set; }

        public DailyBonusStageParams(DailyBonusInfoResponse dailyBonusInfo, UserInfo userInfo)
        {
            DailyBonusInfo = dailyBonusInfo;
            UserInfo = userInfo;
        }
    }
}
