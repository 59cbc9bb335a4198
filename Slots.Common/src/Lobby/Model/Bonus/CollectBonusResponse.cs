/*
 * Server reply to collecting a bonus: the same fields as Bonus, plus an operation status and a
 * balance.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class CollectBonusResponse
    {
        public int bonusId { get; set; }
        public string bonusType { get; set; }
        public long bonusValue { get; set; }
        public string bonusOperationStatus { get; set; }
        public SpinResultSuperBonusInfo bonusInfo { get; set; }
        public long balance { get; set; }
    }
}
