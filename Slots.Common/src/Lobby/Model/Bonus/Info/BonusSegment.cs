/*
 * One segment of a super bonus spin: its id and value.
 */
namespace Slots.Common.Lobby.Model.Bonus.Info
{
    public class BonusSegment
    {
        public int segmentId { get; set; }
        public int value { get; set; }
    }
}
