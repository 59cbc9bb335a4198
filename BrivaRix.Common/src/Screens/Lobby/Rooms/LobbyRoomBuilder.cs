/*
 * Builds the lobby and its rooms from the stored room list. Init only records the inputs;
 * BuildRooms then disposes the previous builders and builds the lobby first, taking its marketing
 * area holder. After that it builds one builder for each other listed room, skipping golden rooms
 * where unsupported. Every builder is recorded with its id, type and name, so UpdateRoom can
 * forward room info by name and Dispose can release them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

using Slots.Common.Cache;
using Slots.Common.Config;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
    /// <summary>
    /// Chooses a builder for the lobby and for each room the server lists (the Christmas room gets
    /// its own, the golden room only where it is supported) and builds them all.
    /// </summary>
    public class LobbyRoomBuilder : IDisposable
    {
        private readonly IContentManager _contentManager;
        /// <summary>
        /// Passed only to the Christmas room builder.
        /// </summary>
        private readonly CacheManager _streamManager;
        private readonly SceneBuilder _sceneBuilder;
        /// <summary>
        /// Builders of the latest BuildRooms call, and the only place where they are disposed.
        /// </summary>
        private readonly List<RoomBuilder> _builders = new List<RoomBuilder>();

        private IGameIconFactory _gameIconFactory;
        private GetRoomsMessage _roomsInfo;
        private IEnumerable<GameSubType> _gamesInfo;
        private LobbyMode _lobbyMode;
        private bool _featuredMachineSupported;
        private bool _goldenRoomSupported;
        private string _marketingAreaType;
        private SceneObject _roomsPlaceholder;
        private SceneObject _marketingAreaHolder;

        public LobbyRoomBuilder(IContentManager contentManager, CacheManager streamManager, SceneBuilder sceneBuilder, IDynamicConfig dynamicConfig)
        {
            _contentManager = contentManager;
            _streamManager = streamManager;
            _sceneBuilder = sceneBuilder;
        }

        /// <summary>
        /// Null until BuildRooms has built the lobby, and replaced on every rebuild.
        /// </summary>
        public SceneObject MarketingAreaHolder
        {
            get { return _marketingAreaHolder; }
        }

        /// <summary>
        /// Only stores the values. Nothing is built until BuildRooms, so Init has to come first.
        /// </summary>
        public void Init(IGameIconFactory gameIconFactory, GetRoomsMessage roomsInfo, IEnumerable<GameSubType> gamesInfo, LobbyMode lobbyMode,
            bool featuredMachineSupported, bool goldenRoomSupported, string marketingAreaType, SceneObject extraRoomPlaceholder)
        {
            _gameIconFactory = gameIconFactory;
            _roomsInfo = roomsInfo;
            _gamesInfo = gamesInfo;
            _lobbyMode = lobbyMode;
            _featuredMachineSupported = featuredMachineSupported;
            _goldenRoomSupported = goldenRoomSupported;
            _marketingAreaType = marketingAreaType;
            _roomsPlaceholder = extraRoomPlaceholder;
        }

        /// <summary>
        /// Builders of an earlier build are disposed first, so a lobby that rebuilds its rooms
        /// keeps one set.
        /// </summary>
        public void BuildRooms(ref List<SceneObject> gamesPages, ref List<LobbyRoom> lobbyRooms, ref Dictionary<int, Button> icons, OpenRoomMessage openRoomInfo)
        {
            // Earlier builders are released first, so repeated builds keep a single set.
            DisposeBuilders();

            var lobby = new RegularRoomBuilder(_contentManager, _sceneBuilder, _gameIconFactory, _gamesInfo, _lobbyMode, _roomsPlaceholder)
            {
                FeaturedMachineSupported = _featuredMachineSupported,
                MarketingAreaType = _marketingAreaType
            };
            var lobbyRoom = FindRoom(RoomName.Lobby);
            // The lobby takes the id of the listed room named Lobby, compared case-insensitively,
            // or 0 when there is no such room or no list.
            Build(lobby, lobbyRoom != null ? lobbyRoom.id : 0, RoomType.Standard, RoomName.Lobby, ref gamesPages, ref lobbyRooms, ref icons);
            _marketingAreaHolder = lobby.MarketingAreaHolder;

            // Without a room list only the lobby is built.
            if (_roomsInfo == null || _roomsInfo.rooms == null)
            {
                return;
            }

            // The Lobby entry is skipped here because the lobby was already built above.
            foreach (var room in _roomsInfo.rooms.Where(r => !string.Equals(r.name, RoomName.Lobby.ToString(), StringComparison.OrdinalIgnoreCase)))
            {
                if (room.typeId == RoomType.Golden && !_goldenRoomSupported)
                {
                    continue;
                }

                IRoomBuilder builder = room.typeId == RoomType.Xmas
                    ? new XMasRoomBuilder(_contentManager, _sceneBuilder, _gameIconFactory, room, _gamesInfo, _lobbyMode, _roomsPlaceholder, _streamManager)
                    : new RegularRoomBuilder(_contentManager, _sceneBuilder, _gameIconFactory, _gamesInfo, _lobbyMode, _roomsPlaceholder, room);
                RoomName roomName;
                if (!Enum.TryParse(room.name, true, out roomName))
                {
                    // A name that is not a RoomName member is recorded as RoomName.progress.
                    // Several such rooms therefore share that name in UpdateRoom.
                    roomName = RoomName.progress;
                }
                Build(builder, room.id, room.typeId, roomName, ref gamesPages, ref lobbyRooms, ref icons);
                if (openRoomInfo != null)
                {
                    // Open-room info goes to every listed room's builder, but not to the lobby's.
                    builder.UpdateRoomInfo(openRoomInfo);
                }
            }
        }

        private void Build(IRoomBuilder builder, int roomId, RoomType type, RoomName name, ref List<SceneObject> gamesPages,
            ref List<LobbyRoom> lobbyRooms, ref Dictionary<int, Button> icons)
        {
            // The room's own marketing area holder is received into a local and dropped. Only the
            // lobby's holder is kept.
            SceneObject marketingAreaHolder = null;
            builder.BuildRoom(roomId, ref gamesPages, ref lobbyRooms, ref icons, ref marketingAreaHolder);
            // The record lets UpdateRoom find the builder by name and DisposeBuilders release it.
            _builders.Add(new RoomBuilder { Id = roomId, Type = type, Name = name, Builder = builder });
        }

        private Room FindRoom(RoomName roomName)
        {
            if (_roomsInfo == null || _roomsInfo.rooms == null)
            {
                return null;
            }
            return _roomsInfo.rooms.FirstOrDefault(r => string.Equals(r.name, roomName.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public void UpdateRoom(RoomName roomName, OpenRoomMessage roomInfo)
        {
            foreach (var builder in _builders.Where(b => b.Name == roomName))
            {
                builder.Builder.UpdateRoomInfo(roomInfo);
            }
        }

        private void DisposeBuilders()
        {
            foreach (var builder in _builders)
            {
                builder.Builder.Dispose();
            }
            _builders.Clear();
        }

        public void Dispose()
        {
            DisposeBuilders();
        }
    }
}
