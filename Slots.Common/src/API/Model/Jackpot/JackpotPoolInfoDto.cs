/*
 * Gives the pool_name for a pool_id in a jackpot's static data.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotPoolInfoDto
    {
        public long pool_id { get; set; }
        public string pool_name { get; set; }
    }
}
