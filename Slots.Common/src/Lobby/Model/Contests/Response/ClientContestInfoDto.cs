/*
 * One contest's header data: name, sub-contest id, jackpot, duration, eligibility threshold values
 * and ttf.
 */
namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class ClientContestInfoDto
    {
        public double ttf { get; set; }
        public double eligibilityTh { get; set; }
        public string name { get; set; }
        public long passedEligibilityThreshold { get; set; }
        public int subContestId { get; set; }
        public double jackpot { get; set; }
        public long duration { get; set; }
    }
}
