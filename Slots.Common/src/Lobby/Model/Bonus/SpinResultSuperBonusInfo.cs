/*
 * Super bonus info together with a spin result, as carried by Bonus.
 */
using Slots.Common.Lobby.Model.Bonus.Info;

namespace Slots.Common.Lobby.Model.Bonus
{
    public class SpinResultSuperBonusInfo : SuperBonusInfo
    {
        public SuperBonusSpinResult spinResultDto { get; set; }
    }
}
