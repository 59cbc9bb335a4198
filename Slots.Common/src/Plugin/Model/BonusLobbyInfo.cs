/*
 * Holds the list of bonus games a spin result can carry in bonusLobbyInfo.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class BonusLobbyInfo
    {
        public List<BonusGameInfo> bonusGameInfo { get; set; }
    }
}
