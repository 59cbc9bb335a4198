/*
 * Server reply to a super bonus spin or respin, holding its result.
 */
namespace Slots.Common.Lobby.Model.Bonus.Info
{
    public class SpinSuperBonusResponse
    {
        public SuperBonusSpinResult spinResultDto { get; set; }
    }
}
