/*
 * One daily bonus segment: its id and the amount it wins.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class DailyBonusSegment
    {
        public int id { get; set; }
        public long winAmount { get; set; }
    }
}
