/*
 * Reply data of PlayMinigame: the amount won, a result type string and result numbers.
 */
using System.Collections.Generic;

namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotPlayMinigameResponse
    {
        public double win_amount { get; set; }
        public string mini_game_result_type { get; set; }
        public List<long> result { get; set; }
    }
}
