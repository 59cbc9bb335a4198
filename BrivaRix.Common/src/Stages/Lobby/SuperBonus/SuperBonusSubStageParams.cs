/*
 * Carries the inputs for a super bonus sub-stage: the bonus info, optional spin-result bonus
 * details, and recovery and respin flags. The flags are fixed at construction; the two info
 * objects stay settable.
 */
using Slots.Common.Lobby.Model.Bonus;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public class SuperBonusSubStageParams : StageParamsBase
    {
        public SuperBonusInfoResponse SuperBonusInfo { get; set; }
        public SpinResultSuperBonusInfo SpinResultSBRInfo { get; set; }
        public bool IsRecovery { get; private set; }
        public bool IsRespin { get; private set; }

        public SuperBonusSubStageParams(SuperBonusInfoResponse superBonusInfo,
            SpinResultSuperBonusInfo spinResultSBRInfo = null,
            bool recovery = false,
            bool isRespin = false)
        {
            SuperBonusInfo = superBonusInfo;
            SpinResultSBRInfo = spinResultSBRInfo;
            IsRecovery = recovery;
            IsRespin = isRespin;
        }
    }
}
