/*
 * A scatter mini game's possible wins, its options (held in fatures), the choice made, and the
 * progressive prize pool.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class ScatterMiniGameMessage
    {
        public List<long> possibleWins { get; set; }
        public List<ScatterMiniGameFeatures> fatures { get; set; }
        public int choose { get; set; }
        public double progressivePrizePool { get; set; }
    }
}
