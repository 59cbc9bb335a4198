/*
 * Keeps the lobby's room list fetched from the lobby service and turns it into lobby scenes
 * through a LobbyRoomBuilder it creates itself. The lookups, Init and OpenRoom all read the cached
 * rooms message, so they only give useful results after UpdateRoomsInfo has stored a non-empty
 * list. After each fetch, subgames of the root game receive level and progress data from
 * non-standard rooms. OpenRoom keeps the last opened room's details, and BuildRooms later hands
 * them to the builder together with the caller's page, room and icon collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Screens.Lobby.Rooms;
using BrivaRix.Common.Stages.Lobby;
using Slots.Common.Cache;
using Slots.Common.Config;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Slots.Common.Network;

namespace BrivaRix.Common.Managers.Rooms
{
    public class RoomsManager : IRoomsManager, IDisposable
    {
        private readonly RequestFacade _requestFacade;
        private readonly LobbyService _lobbyService;
        private readonly LobbyRoomBuilder _lobbyRoomBuilder;
        private readonly PluginsManager _pluginsManager;

        /// <summary>
        /// Last non-empty rooms response. It is null until UpdateRoomsInfo gets at least one room,
        /// and a later empty response leaves the previous value in place.
        /// </summary>
        private GetRoomsMessage _roomsInfo;
        /// <summary>
        /// Details of the most recently opened room, which BuildRooms passes to the builder. It is
        /// null until OpenRoom succeeds.
        /// </summary>
        private OpenRoomMessage _openRoomInfo;

        public SceneObject MarketingAreaHolder { get { return _lobbyRoomBuilder.MarketingAreaHolder; } }
        
        public RoomsManager(Game game, ResourceManager resourceManager, CacheManager streamManager, LobbyService lobbyService,
            RequestFacade requestFacade, PluginsManager pluginsManager, IDynamicConfig dynamicConfig)
        {
            _lobbyService = lobbyService;
            _requestFacade = requestFacade;
            _pluginsManager = pluginsManager;

            // The builder and its SceneBuilder both draw from the same lobby content manager.
            _lobbyRoomBuilder = new LobbyRoomBuilder( 
                resourceManager.GetLobbyContentManager(), 
                streamManager, 
                new SceneBuilder(game, resourceManager.GetLobbyContentManager()),
                dynamicConfig
            );
        }

        public void Init(IGameIconFactory gameIconFactory, IEnumerable<GameSubType> gamesInfo, LobbyMode lobbyMode, bool featuredMachineSupported, bool goldenRoomSupported, 
            string marketingAreaType, SceneObject extraRoomPlaceholder)
        {
            // Passes the rooms message as it is at this moment, so calling Init before a
            // successful UpdateRoomsInfo hands the builder null.
            _lobbyRoomBuilder.Init(gameIconFactory, _roomsInfo, gamesInfo, lobbyMode, featuredMachineSupported, goldenRoomSupported, 
                marketingAreaType, extraRoomPlaceholder);
        }

        private void TryUpdateGamesInfo()
        {
            var rootGame = _pluginsManager.RootGame;
            // There is nothing to sync until rooms have loaded and the plugins manager has a root
            // game.
            if (_roomsInfo == null || rootGame == null) return;

            var isChanged = false;
            foreach (var room in _roomsInfo.rooms)
            {
                // Standard and Premio rooms are skipped; only other room types push data into the
                // subgames.
                if (room.typeId != RoomType.Standard && room.typeId != RoomType.Premio)
                {
                    foreach (var info in room.configuration)
                    {
                        // Matches each room configuration entry to a subgame by id. Entries with
                        // no matching subgame are ignored.
                        var foundGame = rootGame.subGames.FirstOrDefault(gInfo => gInfo.gameSubTypeId == info.subGameId);
                        if (foundGame != null)
                        {
                            isChanged = true;
                            // A feature game in a feature room is marked as fully progressed on
                            // the room side. Any other match copies the room's level onto the
                            // subgame. Both branches count as a change.
                            if (foundGame.featureGame && room.featureRoom)
                            {
                                info.progress = 100;
                            }
                            else
                            {
                                foundGame.levelTypeId = info.level;
                            }
                        }
                    }
                }
            }
            if (isChanged)
            {
                // Pushed back once after the whole scan, and only if at least one entry matched.
                _pluginsManager.SetGamesInfo(rootGame);
            }
        }

        public async Task<bool> UpdateRoomsInfo(IViewContext screen)
        {
            try
            {
                // Any exception thrown by this call, by reading a null response or by the sync
                // step turns into a false result.
                var roomsMessage = await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetRoomsAsync(), screen);
                if (roomsMessage.rooms != null && roomsMessage.rooms.Count > 0)
                {
                    _roomsInfo = roomsMessage;
                    TryUpdateGamesInfo();
                }
                // Also returns true when the response had no rooms; the cached list then stays as
                // it was.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> OpenRoom(RoomName roomName, IViewContext screen)
        {
            try
            {
                // Returns -1 when rooms are not loaded or no room name matches, which ends the
                // call with false before any request is made.
                int roomId = GetRoomIdByName(roomName);
                if (roomId == -1)
                    return false;

                var res = await _requestFacade.SafeCall(() => _lobbyService.OpenRoomAsync(roomId), screen, showProgressDlg:false);
                if (res.Success && res.Result != null)
                {
                    _openRoomInfo = res.Result;
                    // Names are compared case-insensitively by lowering both sides, so a room
                    // named "Progress" matches RoomName.progress.
                    var room = _roomsInfo.rooms.FirstOrDefault(r => r.name.ToLower() == roomName.ToString().ToLower());
                    // A feature room forces every configuration in the opened-room response to
                    // progress 100 before the builder sees it.
                    if (room != null && room.featureRoom)
                    {
                        foreach (var configuration in _openRoomInfo.configuration)
                        {
                            configuration.progress = 100;
                        }
                    }
                    UpdateRoom(roomName, _openRoomInfo);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        public RoomName GetRoomNameByRoomId(int roomId)
        {
            if (_roomsInfo != null)
            {
                foreach (var room in _roomsInfo.rooms)
                {
                    if (room.id == roomId)
                    {
                        return GetRoomNameFromString(room.name);
                    }
                }
            }
            // When no rooms are loaded or no id matches, the result is the enum value zero.
            return 0;
        }

        private RoomName GetRoomNameFromString(string name)
        {
            foreach(RoomName roomName in Enum.GetValues(typeof(RoomName)))
            {
                if (name.ToLower() == roomName.ToString().ToLower())
                {
                    return roomName;
                }
            }
            // Names that match no enum member fall back to RoomName.progress.
            return RoomName.progress;
        }

        public List<RoomName> GetRoomNames()
        {
            if (_roomsInfo == null || _roomsInfo.rooms == null)
            {
                return new List<RoomName>();
            }

            // Gives one entry per room, in server order. Because unknown names all map to
            // RoomName.progress, the list can hold duplicates.
            return _roomsInfo.rooms.Select(room => GetRoomNameFromString(room.name)).ToList();
        }

        public int GetRoomIdByName(RoomName roomName)
        {
            if (_roomsInfo != null)
            {
                var foundRoom = _roomsInfo.rooms.FirstOrDefault(r => r.name.ToLower() == roomName.ToString().ToLower());
                return foundRoom == null ? -1 : foundRoom.id;
            }
            return -1;
        }

        public void BuildRooms(ref List<SceneObject> gamesPages, ref List<LobbyRoom> lobbyRooms, ref Dictionary<int, Button> icons)
        {
            // The builder receives the lists by reference and may replace them. It also gets the
            // latest opened-room details, which are null if no room was opened.
            _lobbyRoomBuilder.BuildRooms(ref gamesPages, ref lobbyRooms, ref icons, _openRoomInfo);
        }

        private void UpdateRoom(RoomName roomName, OpenRoomMessage roomInfo)
        {
            _lobbyRoomBuilder.UpdateRoom(roomName, roomInfo);
        }

        public void Dispose()
        {
            _lobbyRoomBuilder.DisposeIfNotNull();
        }
    }
}
