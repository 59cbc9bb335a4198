/*
 * A list of rewards, plus winRewardIndex giving the position of the winning one.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Bonus.MGAP
{
    public class CollectMGapMessage
    {
        public List<MGapReward> rewards { get; set; }
        public int winRewardIndex { get; set; }
    }
}
