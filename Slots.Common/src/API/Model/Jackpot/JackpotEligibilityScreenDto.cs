/*
 * A from_level and to_level pair with the bet values listed.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotEligibilityScreenDto
    {
        public int from_level { get; set; }
        public int to_level { get; set; }
        public double[] bets { get; set; }
    }
}
