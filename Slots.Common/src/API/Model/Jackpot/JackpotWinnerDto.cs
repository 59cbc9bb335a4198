/*
 * A winner entry in the GetJackpots reply: the pool and its prize.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotWinnerDto
    {
        public long pool_id { get; set; }
        public double prize { get; set; }
    }
}
