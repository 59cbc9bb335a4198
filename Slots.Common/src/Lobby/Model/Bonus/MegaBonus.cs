/*
 * Mega bonus setup: the MaxWin amount and the lists of segment and multiplier values.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Bonus
{
    public class MegaBonus
    {
        public long MaxWin { get; set; }
        public List<int> segments { get; set; }
        public List<int> multipliers { get; set; }
    }
}
