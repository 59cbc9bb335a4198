/*
 * Per machine_id, the eligibility screens of level ranges and bets.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotMachineInfoDto
    {
        public int machine_id { get; set; }
        public JackpotEligibilityScreenDto[] eligibility_screens { get; set; }
    }
}
