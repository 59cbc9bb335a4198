/*
 * Result of one DOS bet: the chosen card, a win flag, a lose option and level-up info.
 */
namespace Slots.Common.Lobby.Model.DOS
{
    public class DosBetResponse
    {
        public LoseOption loseOption { get; set; }
        public DosLevelUpInfo dosLevelUpInfo { get; set; }
        public string chosenCard { get; set; }
        public bool userWin { get; set; }
    }
}
