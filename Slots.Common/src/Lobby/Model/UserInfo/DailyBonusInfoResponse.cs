/*
 * Daily bonus setup: the segments with their win amounts, plus the maximum amount as an int.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Bonus;

namespace Slots.Common.Lobby.Model.UserInfo
{
    public class DailyBonusInfoResponse
    {
        public List<DailyBonusSegment> segments { get; set; }
        public int maxAmount { get; set; }
    }
}
