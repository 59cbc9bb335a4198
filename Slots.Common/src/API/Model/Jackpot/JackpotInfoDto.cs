/*
 * Static data for one jackpot id: its machines' eligibility screens and pool names.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotInfoDto
    {
        public long jackpot_id { get; set; }
        public JackpotMachineInfoDto[] MachinesInfo { get; set; }
        public JackpotPoolInfoDto[] PoolsInfo { get; set; }
    }
}
