using Evtero.Scene;

using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;

using System;
using System.Collections.Generic;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
    /// <summary>
    /// Interface for classes, that implements the visual part of the room.
    /// 
    /// It is not supposed that room content is used repeatedly.
    /// </summary>
    public interface IRoomBuilder : IDisposable
    {
        /// <summary>
        /// Holder for the room's marketing area.
        /// </summary>
        SceneObject MarketingAreaHolder { get; }

        BrivaRix.Common.Widgets.ScrollArea RoomScroll { get; }

        /// <summary>
        /// The ref arguments are filled in or replaced by the builder, so callers must pass
        /// variables they own.
        /// </summary>
        void BuildRoom(int roomId,
                       ref List<SceneObject> gamesPages,
                       ref List<LobbyRoom> lobbyRooms,
                       ref Dictionary<int, Evtero.SceneV2.Widgets.Button> icons,
                       ref SceneObject marketingAreaHolder);

        /// <summary>
        /// Transitions are off by default here, while the lobby screen turns them on by default.
        /// </summary>
        void LoadRoom(RoomName fromRoom, bool usingTransitions = false);

        void UnLoadRoom();

        /// <summary>
        /// Applies a room message from the server to the room.
        /// </summary>
        void UpdateRoomInfo(OpenRoomMessage roomInfo);
    }
}
