/*
 * Contest settings: the allowed client types, an availability flag and the level from which
 * contests open.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class ContestsSettingsResponse
    {
        public List<int> availableClientTypes { get; set; }
        public bool availableInSa { get; set; }
        public int contestsAvailableFromLevel { get; set; }
    }
}
