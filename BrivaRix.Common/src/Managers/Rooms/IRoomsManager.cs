/*
 * Disposable room manager. Init takes the icon factory, the game list, the lobby mode and layout
 * flags. Rooms are then opened or refreshed through awaited calls in a view context. Room names
 * and ids map both ways.
 */
namespace BrivaRix.Common.Managers.Rooms
{
    using System;
    using System.Threading.Tasks;
    using Evtero.Scene;
    using Evtero.SceneV2.Widgets;
    using Slots.Common.Lobby.Model;
    using Slots.Common.Lobby.Model.Games;
    using Screens;
    using System.Collections.Generic;
    using Evtero.Graphics;
    using Screens.Lobby.Rooms;
    using Screens.Popups;
    using Slots.Common.Lobby;
    using XLog;
    using Screens.Lobby;

    public interface IRoomsManager : IDisposable
    {
        SceneObject MarketingAreaHolder { get; }

        void Init(IGameIconFactory gameIconFactory, IEnumerable<GameSubType> gamesInfo, LobbyMode lobbyMode, bool featuredMachineSupported, bool goldenRoomSupported, string marketingAreaType, SceneObject extraRoomPlaceholder);
        
        Task<bool> UpdateRoomsInfo(IViewContext screen);
        Task<bool> OpenRoom(RoomName roomName, IViewContext screen);

        RoomName GetRoomNameByRoomId(int roomId);

        List<RoomName> GetRoomNames();

        int GetRoomIdByName(RoomName roomName);

        /// <summary>
        /// The parameters are ref, so the implementation may assign new list or dictionary
        /// instances to the caller's variables as well as filling them.
        /// </summary>
        void BuildRooms(ref List<SceneObject> gamesPages, ref List<LobbyRoom> lobbyRooms, ref Dictionary<int, Button> icons);
    }
}
