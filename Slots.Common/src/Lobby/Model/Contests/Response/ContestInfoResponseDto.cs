/*
 * A contest's standings: the user's own entry, the contest header, the high scores, the lists of
 * previous and next users, and the prize for each rank.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class ContestInfoResponseDto
    {
        public UserInfoDto userInfoDto { get; set; }
        public ClientContestInfoDto clientContestInfoDto { get; set; }
        public List<UserInfoDto> highScores { get; set; }
        public List<double> prizesDistribution { get; set; }
        public List<UserInfoDto> nextUsers { get; set; }
        public List<UserInfoDto> prevUsers { get; set; }

        /// <summary>
        /// The prize of a zero-based rank; ranks outside the distribution win nothing.
        /// </summary>
        public double GetPrize(int rank)
        {
            // Negative ranks, ranks past the list and a missing list all yield 0; with three
            // prizes, for example, rank 3 returns 0.
            if (prizesDistribution == null || rank < 0 || rank >= prizesDistribution.Count)
            {
                return 0;
            }
            return prizesDistribution[rank];
        }
    }
}
