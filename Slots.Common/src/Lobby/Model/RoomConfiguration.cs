/*
 * Per-game room entry: sub game id, level and progress.
 */
namespace Slots.Common.Lobby.Model
{
    public class RoomConfiguration
    {
        public int subGameId { get; set; }
        public int level { get; set; }
        public int progress { get; set; }
    }
}
