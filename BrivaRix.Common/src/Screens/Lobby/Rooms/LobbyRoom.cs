using BrivaRix.Common.Widgets;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
    /// <summary>
    /// One room of the lobby: its server id, type and name, the layout its pages go into and the
    /// builder that draws it. The builder belongs to LobbyRoomBuilder, which disposes it.
    /// </summary>
    public class LobbyRoom
    {
        public LobbyRoom(int roomId, RoomType roomType, RoomName roomName, LinearLayout roomLayout, IRoomBuilder builder)
        {
            RoomId = roomId;
            RoomType = roomType;
            RoomName = roomName;
            RoomLayout = roomLayout;
            Builder = builder;
        }

        public int RoomId { get; private set; }

        public RoomType RoomType { get; private set; }

        public RoomName RoomName { get; private set; }

        public LinearLayout RoomLayout { get; private set; }

        public IRoomBuilder Builder { get; private set; }
    }
}
