/*
 * Daily bonus collection reply: the amount with its friends and like parts, a multiplier and the
 * id of the winning segment.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class CollectDailyBonusResponse
    {
        public long amount { get; set; }
        public long friendsAmount { get; set; }
        public long likeAmount { get; set; }
        public long likePercent { get; set; }
        public int multiplier { get; set; }
        public int winningSegmentId { get; set; }
    }
}
