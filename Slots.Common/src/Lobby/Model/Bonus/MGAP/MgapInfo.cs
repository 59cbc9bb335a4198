/*
 * Holds the transactions list of integers that UserInfo carries as mgapInfo.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Bonus.MGAP
{
    public class MgapInfo
    {
        public List<int> transactions { get; set; }
    }
}
