/*
 * One pool of a jackpot: its id, status text, prize and rate.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotPoolDto
    {
        public long pool_id { get; set; }
        public string status { get; set; }
        public double prize { get; set; }
        public double rate { get; set; }
    }
}
