/*
 * Carries the reel values, the won amount and the win details for the compensation minigame
 * sub-stage. The setters are private, so the values are fixed at construction. The sub-stage reads
 * only ReelValues and WinInfo.
 */
using BrivaRix.Common.Managers.Jackpot;

namespace BrivaRix.Common.Stages.Jackpot
{
    public class CompensationMinigameStageParams : StageParamsBase
    {
        public double WinAmount { get; private set; }
        public JackpotWinInfo WinInfo { get; private set; }
        public JackpotWinInfo[] ReelValues { get; private set; }

        public CompensationMinigameStageParams(JackpotWinInfo[] values, double winAmount, JackpotWinInfo winInfo)
        {
            ReelValues = values;
            WinAmount = winAmount;
            WinInfo = winInfo;
        }
    }
}
