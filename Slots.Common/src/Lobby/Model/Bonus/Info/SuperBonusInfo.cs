/*
 * Bonus timing plus whether a super bonus respin is available.
 */
namespace Slots.Common.Lobby.Model.Bonus.Info
{
    public class SuperBonusInfo : BonusInfo
    {
        public bool reSpinAvailable { get; set; }
    }
}
