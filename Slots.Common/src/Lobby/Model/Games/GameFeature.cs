/*
 * A level-bound game option with a value.
 */
namespace Slots.Common.Lobby.Model.Games
{
    public class GameFeature
    {
        public int id { get; set; }
        public int levelId { get; set; }
        public long value { get; set; }

        public GameFeature Clone()
        {
            // MemberwiseClone keeps the runtime type, so a cloned Bet is still a Bet.
            return (GameFeature)MemberwiseClone();
        }
    }
}
