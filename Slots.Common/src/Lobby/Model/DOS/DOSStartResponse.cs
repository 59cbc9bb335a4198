/*
 * State of a started DOS game: its token, the current round index and the round limit, the
 * original win and the card history.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.DOS
{
    public class DOSStartResponse
    {
        public int currentRoundIndex { get; set; }
        public string dosToken { get; set; }
        public int maxRoundsAmount { get; set; }
        public double originalWinAmount { get; set; }
        public List<string> cardHistory { get; set; }
    }
}
