/*
 * A lobby room: its id, name, type, feature flag, background and the per-game configuration
 * entries listed for it.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Games;

namespace Slots.Common.Lobby.Model
{
    public class Room
    {
        public int id { get; set; }
        public string name { get; set; }
        public RoomType typeId { get; set; }
        public bool featureRoom { get; set; }
        public string backgroundUrl { get; set; }
        public List<RoomConfiguration> configuration { get; set; }
    }
}
