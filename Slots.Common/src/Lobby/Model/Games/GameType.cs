/*
 * A game type grouping its sub games under an id and name.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Games
{
    public class GameType
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<GameSubType> subGames { get; set; }
    }
}
