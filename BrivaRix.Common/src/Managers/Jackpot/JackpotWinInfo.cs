/*
 * Read-only result of one jackpot minigame choice: its win type, label, option value and the
 * amount the player actually receives.
 */
using Slots.Common.API.Model.Jackpot;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotWinInfo
    {
        public WinType WinType { get; private set; }
        public string WinLable { get; private set; }
        /// <summary>
        /// Holds the option's value. GetPrizeValues passes 0 here, and only GetWinInfo fills it in.
        /// </summary>
        public double WinValue { get; private set; }
        public double WinAmount { get; private set; } //real win that user will get after minigame done

        public JackpotWinInfo(WinType winType, string winLable, double winValue, double winAmount)
        {
            WinType = winType;
            WinLable = winLable;
            WinAmount = winAmount;
            WinValue = winValue;
        }
    }
}
