/*
 * Server reply wrapping the MegaBonus setup for a requested bonus type.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class SuperBonusInfoResponse
    {
        public MegaBonus megaBonus { get; set; }
    }
}
