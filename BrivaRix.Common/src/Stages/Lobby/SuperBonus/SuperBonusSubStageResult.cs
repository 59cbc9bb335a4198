/*
 * Outcome of a super bonus sub-stage: success, amount won and flags for sharing and reloading, on
 * top of the base result's exception.
 */
namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public class SuperBonusSubStageResult : StageResultWithException
    {
        public bool Success { get; set; }
        public long BonusAmount { get; set; }
        public bool ShareInSocialNetwork { get; set; }
        public bool ShouldReload { get; set; }
    }
}
