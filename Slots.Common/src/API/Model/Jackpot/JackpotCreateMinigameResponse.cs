/*
 * Reply data of CreateMinigame: the new mini game's id and its state.
 */
namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotCreateMinigameResponse
    {
        public string mini_game_id { get; set; }
        public JackpotMinigameDto mini_game { get; set; }
    }
}
