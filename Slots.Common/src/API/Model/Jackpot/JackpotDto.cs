/*
 * One jackpot in the GetJackpots reply: its id and pools.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotDto
    {
        public long jackpot_id { get; set; }
        public JackpotPoolDto[] pools { get; set; }
    }
}
