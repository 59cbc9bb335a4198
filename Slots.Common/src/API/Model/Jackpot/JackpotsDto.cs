/*
 * GetJackpots reply: live jackpots with pools, the static data, and winner entries.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotsDto
    {
        public JackpotDto[] jackpots { get; set; }
        public JackpotStaticDataDto static_data { get; set; }
        public JackpotWinnerDto[] winners { get; set; }
    }
}
