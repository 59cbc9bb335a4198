/*
 * Server reply with a single flag, respinRecover, about bonus recovery.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class BonusRecoveryInfoResponse
    {
        public bool respinRecover { get; set; }
    }
}
