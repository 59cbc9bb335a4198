/*
 * A contest list entry paired with a rank and a prize.
 */
namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class ContestUserListDto
    {
        public ContestListEntity contestListEntity { get; set; }
        public int rank { get; set; }
        public double prize { get; set; }
    }
}
