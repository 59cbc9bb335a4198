/*
 * A contest list entry: the game sub types it covers, the level range fromLevel to toLevel,
 * jackpot, duration, threshold and ttf.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class ContestListEntity
    {
        public List<int> gameSubtypeId { get; set; }
        public string name { get; set; }
        public int fromLevel { get; set; }
        public int toLevel { get; set; }
        public double jackpot { get; set; }
        public long passedEligibilityThreshold { get; set; }
        public double ttf { get; set; }
        public int subContestId { get; set; }
        public long duration { get; set; }
    }
}
