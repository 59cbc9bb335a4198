/*
 * Builds one room of the lobby from page scene templates. BuildRoom loads pages one after another
 * and collects their numbered machine holders until there are enough for the room's games. It
 * fills each holder with a game icon or a coming-soon icon. Pages of the lobby's own room go back
 * to the caller; any other room lays its pages out side by side in a scroll area under its holder
 * in the lobby scene. LoadRoom later rewinds that scroll and posts a state machine event named
 * after the room to the lobby scene, and Dispose removes the scroll area again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using BrivaRix.Common.Widgets;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
    /// <summary>
    /// Draws a room as pages of machine icons. The lobby's own room hands its pages to the lobby
    /// screen; every other room keeps them in a scroll area inside its holder of the lobby scene,
    /// and the lobby scene's state machine moves between the rooms.
    /// </summary>
    public class RegularRoomBuilder : IRoomBuilder
    {
        protected const string BACKGROUND_FILENAME = "background_{0}.jpg";

        /// <summary>
        /// Page templates: the first page uses the featured variant when FeaturedMachineSupported
        /// is set, and every later page uses PageScene; MachineScene is loaded only by
        /// LoadMachineHolderObject.
        /// </summary>
        private const string FirstPageScene = "sceneFirstPage.object";
        private const string FirstPageFeaturedScene = "sceneFirstPageFeatured.object";
        private const string PageScene = "scenePage.object";
        private const string MachineScene = "sceneMachine.object";

        protected readonly IGameIconFactory _gameIconFactory;
        protected readonly LobbyMode _lobbyMode;
        protected readonly SceneObject _rootLobbyScene;
        /// <summary>
        /// All games the builder knows of; BuildRoom may narrow it to the free-spin subset, and
        /// GetGameSubType picks one room's games out of it.
        /// </summary>
        protected IEnumerable<GameSubType> _gamesInfo;
        /// <summary>
        /// Set by BuildRoom; its RoomLayout holds the pages of a room other than the lobby.
        /// </summary>
        protected LobbyRoom _lobbyRoom;
        /// <summary>
        /// _roomHolder and _roomScroll stay null for the lobby's own room, because BuildRoom calls
        /// CreateRoomHolder only for other rooms; LoadRoom and Dispose check for that.
        /// </summary>
        protected SceneObject _roomHolder;
        protected ScrollArea _roomScroll;

        /// <summary>
        /// Null means the builder stands for the lobby itself: GetRoomName then gives Lobby and
        /// GetRoomType gives Standard.
        /// </summary>
        private readonly Room _room;
        /// <summary>
        /// The first page's child with id MarketingArea, or null when that page has none.
        /// </summary>
        private SceneObject _marketingAreaHolder;

        public RegularRoomBuilder(IContentManager contentManager, SceneBuilder sceneBuilder, IGameIconFactory gameIconFactory,
            IEnumerable<GameSubType> gamesInfo, LobbyMode lobbyMode, SceneObject rootScene, Room room = null)
        {
            RoomContentManager = contentManager;
            RoomSceneBuilder = sceneBuilder;
            _gameIconFactory = gameIconFactory;
            _gamesInfo = gamesInfo;
            _lobbyMode = lobbyMode;
            _rootLobbyScene = rootScene;
            _room = room;
            // Game is read from the root scene, so rootScene must not be null.
            Game = rootScene.Game;
        }

        protected Game Game { get; private set; }

        protected IContentManager RoomContentManager { get; private set; }

        protected SceneBuilder RoomSceneBuilder { get; private set; }

        public bool FeaturedMachineSupported { get; set; }

        public string MarketingAreaType { get; set; }

        public SceneObject MarketingAreaHolder
        {
            get { return _marketingAreaHolder; }
        }

        public ScrollArea RoomScroll
        {
            get { return _roomScroll; }
        }

        #region IRoomBuilder implementation

        /// <summary>
        /// Pages are added until their "MachineN" holders cover every game of the room; holders
        /// left over get a coming-soon icon.
        /// </summary>
        public virtual void BuildRoom(int roomId, ref List<SceneObject> gamesPages, ref List<LobbyRoom> lobbyRooms,
            ref Dictionary<int, Button> icons, ref SceneObject marketingAreaHolder)
        {
            // Decided once: the lobby room gets no holder or scroll and returns its pages through
            // gamesPages instead of its own layout.
            var isLobby = GetRoomName() == RoomName.Lobby;
            if (!isLobby)
            {
                CreateRoomHolder();
            }

            // A new LobbyRoom is made on every call, and its horizontal layout is filled only for
            // rooms other than the lobby.
            _lobbyRoom = new LobbyRoom(roomId, GetRoomType(), GetRoomName(), new LinearLayout(Game, RoomContentManager, LinearLayout.Direction.Horizontal), this);
            if (_lobbyMode == LobbyMode.FreeSpin)
            {
                // The filter is deferred and stored back into the field; calling BuildRoom again
                // in free-spin mode stacks the same condition, which leaves the set unchanged.
                _gamesInfo = _gamesInfo.Where(game => game.IsFreeSpinEnabled);
            }

            // The room's games sorted by index; the position in this array decides which holder
            // each game lands in.
            var roomGames = GetGameSubType(roomId);
            var machineHolders = new List<SceneObject>(roomGames.Length);
            var pageIndex = 0;
            // At least one page is tried, even for a room without games, which then shows one page
            // of coming-soon icons. Example: with 14 games, 6 holders on the first page and 8 on
            // later ones, the second page brings the count to 14 and the loop stops.
            do
            {
                var page = CreatePages(pageIndex, FeaturedMachineSupported, MarketingAreaType);
                if (page == null)
                {
                    break;
                }
                if (pageIndex == 0)
                {
                    // Only the first page is searched for the marketing area.
                    _marketingAreaHolder = page.FindById<SceneObject>("MarketingArea");
                }

                var holdersOnPage = 0;
                // Holders are numbered Machine1, Machine2 and so on per page; the scan stops at
                // the first missing number, so holders after a gap are not used.
                for (int i = 0; ; ++i)
                {
                    var machineHolder = page.FindById<SceneObject>(string.Format("Machine{0}", i + 1));
                    if (machineHolder == null)
                    {
                        break;
                    }
                    machineHolders.Add(machineHolder);
                    holdersOnPage++;
                }

                if (isLobby)
                {
                    gamesPages.Add(page);
                }
                else
                {
                    // These pages reach the scroll area later, when AddRoomToScrollContainer adds
                    // the whole layout.
                    _lobbyRoom.RoomLayout.Add(page);
                }
                ++pageIndex;

                // A page template without holders would never end the loop.
                if (holdersOnPage == 0)
                {
                    break;
                }
            }
            while (machineHolders.Count < roomGames.Length);

            // Holders beyond the last game, and games for which the factory returned no icon, get
            // a coming-soon icon.
            for (int i = 0; i < machineHolders.Count; ++i)
            {
                var gameSubType = i < roomGames.Length ? roomGames[i] : null;
                var icon = gameSubType != null ? CreateIcon(gameSubType.gameSubTypeId, GameIconLocation.Page) : null;
                if (icon == null)
                {
                    icon = CreateComingSoonIcon();
                }
                if (gameSubType != null && !icons.ContainsKey(gameSubType.gameSubTypeId))
                {
                    icons.Add(gameSubType.gameSubTypeId, icon);
                }
                machineHolders[i].AddChild(icon);
            }

            if (isLobby)
            {
                // The lobby hands back its marketing holder and is neither added to lobbyRooms nor
                // put in a scroll.
                marketingAreaHolder = _marketingAreaHolder;
                return;
            }

            lobbyRooms.Add(_lobbyRoom);
            // Needs the scroll area made by CreateRoomHolder, which only rooms other than the
            // lobby reach.
            AddRoomToScrollContainer();
        }

        public virtual void LoadRoom(RoomName fromRoom, bool usingTransitions = false)
        {
            if (_roomScroll != null)
            {
                // Each entry into the room starts at its first page.
                _roomScroll.ScrollTo(0);
            }
            RunState(fromRoom, usingTransitions);
        }

        public virtual void UnLoadRoom()
        {
        }

        /// <summary>
        /// The icons of the room's machines are redrawn for the levels and progress the server
        /// sent.
        /// </summary>
        public virtual void UpdateRoomInfo(OpenRoomMessage roomInfo)
        {
            if (roomInfo == null || roomInfo.configuration == null)
            {
                return;
            }
            foreach (var configuration in roomInfo.configuration)
            {
                _gameIconFactory.UpdateIconOverlay(configuration.subGameId);
            }
        }

        public virtual void Dispose()
        {
            if (_roomHolder != null && _roomScroll != null)
            {
                // Only the scroll area is removed; _roomHolder itself stays in the lobby scene.
                _roomHolder.RemoveChild(_roomScroll, ComponentRemoveMode.RemoveAndDispose);
            }
            // Cleared in every case, so a second Dispose removes nothing.
            _roomScroll = null;
        }

        #endregion

        #region RegularRoomBuilder

        protected virtual SceneObject CreatePages(int pageIndex, bool featuredMachineSupported = false, string marketingAreaType = "")
        {
            // Example: pageIndex 0 with featuredMachineSupported true gives
            // FirstPageFeaturedScene; pageIndex 2 gives PageScene whatever the flag.
            var sceneName = pageIndex > 0 ? PageScene : (featuredMachineSupported ? FirstPageFeaturedScene : FirstPageScene);
            var resource = RoomContentManager.Load<Evtero.SceneV2.Resource.SceneResource>(sceneName);
            return RoomSceneBuilder.BuildSceneObject<SceneObject>("root", resource);
        }

        protected virtual GameSubType[] GetGameSubType(int roomId)
        {
            // OrderBy is stable, so games with equal index keep their order in _gamesInfo.
            return _gamesInfo
                .Where(g => g.roomId == roomId)
                .OrderBy(g => g.index)
                .ToArray();
        }

        protected virtual void CreateRoomHolder()
        {
            // The holder id is the room name as the enum prints it, so a name that fell back to
            // progress looks up the holder "progress".
            _roomHolder = CreateRoomHolder(GetRoomName().ToString());
            _roomScroll = CreateScrollArea();
            _roomHolder.AddChild(_roomScroll);
        }

        /// <summary>
        /// The room's holder in the lobby scene, by its id; an empty one is added when the scene
        /// has none.
        /// </summary>
        protected SceneObject CreateRoomHolder(string holderName)
        {
            // An existing holder of that id is reused, so a room placed in the scene template
            // keeps its position there.
            var holder = _rootLobbyScene.FindById<SceneObject>(holderName);
            if (holder == null)
            {
                holder = new SceneObject(Game, RoomContentManager) { Id = holderName };
                _rootLobbyScene.AddChild(holder);
            }
            return holder;
        }

        protected ScrollArea CreateScrollArea()
        {
            // The scroll moves only sideways and spans the whole lobby coordinate system.
            var scroll = new ScrollArea(Game, RoomContentManager)
            {
                ScrollDirection = ScrollArea.ScrollFlags.Horizontal
            };
            var lobbySize = Static.DeviceScreen.LobbyCoordinateSystem;
            scroll.Model.Size = new Size(lobbySize.Width, lobbySize.Height);
            return scroll;
        }

        protected void AddRoomToScrollContainer()
        {
            _roomScroll.Container.AddChild(_lobbyRoom.RoomLayout);
            // Layout runs after the layout is added, so the pages are placed side by side inside
            // the container.
            _lobbyRoom.RoomLayout.Layout();
        }

        protected virtual void RunState(RoomName fromRoom, bool usingTransitions = false)
        {
            // Example: RoomName.progress gives "progress_room", posted as "go_to_progress_room"
            // when transitions are used; the lobby gives "lobby_room".
            var state = GetRoomName().ToString().ToLower() + "_room";
            _rootLobbyScene.PostStateMachineEvent(FastString.Make(usingTransitions ? "go_to_" + state : state));
        }

        protected virtual RoomType GetRoomType()
        {
            return _room != null ? _room.typeId : RoomType.Standard;
        }

        protected virtual RoomName GetRoomName()
        {
            if (_room == null)
            {
                return RoomName.Lobby;
            }
            RoomName roomName;
            // Room names are matched without regard to case; any name that is not a RoomName
            // member falls back to progress.
            return Enum.TryParse(_room.name, true, out roomName) ? roomName : RoomName.progress;
        }

        /// <summary>
        /// Builds one holder from MachineScene and gives it the id Machine{machineIndex1}, the
        /// pattern that BuildRoom looks for on pages.
        /// </summary>
        protected virtual SceneObject LoadMachineHolderObject(int machineIndex1 = -1, int machineIndex2 = -1)
        {
            var resource = RoomContentManager.Load<Evtero.SceneV2.Resource.SceneResource>(MachineScene);
            var holder = RoomSceneBuilder.BuildSceneObject<SceneObject>("root", resource);
            if (holder != null)
            {
                holder.Id = string.Format("Machine{0}", machineIndex1);
            }
            return holder;
        }

        protected Button CreateIcon(int gameSubTypeId, GameIconLocation location)
        {
            return _gameIconFactory.CreateIcon(gameSubTypeId, location, false);
        }

        protected Button CreateComingSoonIcon()
        {
            return _gameIconFactory.CreateComingSoonIcon(false);
        }

        #endregion
    }
}
