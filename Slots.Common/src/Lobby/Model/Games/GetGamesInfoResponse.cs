/*
 * Server reply with the list of game types.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Games
{
    public class GetGamesInfoResponse
    {
        public List<GameType> games { get; set; }
    }
}
