/*
 * One past contest win: amount, the contest instance and its end timestamp, the game sub types and
 * the rank reached.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class WinningHistoryItemDto
    {
        public double amount { get; set; }
        public int contestInstanceId { get; set; }
        public double contestEndTs { get; set; }
        public List<int> gameSubType { get; set; }
        public int rank { get; set; }
    }
}
