/*
 * Runs the lobby scene. OnInitialized looks up the optional scene parts and creates a horizontal
 * layout inside the games scroll; the contests layout goes in first. Init has RoomsManager fill
 * the page, room and icon collections, adds the pages to the layout after the contests, and wires
 * each icon to GameClicked. Reset undoes exactly what Init built, so a mode change is a Reset
 * followed by Init. Room entry and exit go through the LobbyRoom builders and the scene's state
 * machine. Download overlays and the contest items are kept in step with the icon dictionary and
 * the contest list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.Rooms;
using BrivaRix.Common.Screens.Contests;
using BrivaRix.Common.Screens.Lobby.Rooms;
using BrivaRix.Common.Widgets;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Machines;

namespace BrivaRix.Common.Screens.Lobby
{
    /// <summary>
    /// The lobby scene: the rooms of machine icons that RoomsManager builds, the golden and extra
    /// room buttons, the featured machine and the contests list. Icon taps are reported through
    /// GameClicked; downloads are drawn on the icons by the icon factory.
    /// </summary>
    public class LobbyScreen : Screen, ILobbyScreen
    {
        /// <summary>
        /// Scene resource loaded once for each new contest item in UpdateContests.
        /// </summary>
        private const string ContestItemScene = "sceneContestItem.object";

        private readonly PluginsManager _pluginsManager;
        private readonly IMachineManager _machineManager;
        private readonly IGameIconFactory _gameIconFactory;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;

        /// <summary>
        /// These three collections are filled by RoomsManager.BuildRooms through ref and emptied
        /// only by Reset.
        /// </summary>
        private List<SceneObject> _gamesPages = new List<SceneObject>();
        private List<LobbyRoom> _lobbyRooms = new List<LobbyRoom>();
        /// <summary>
        /// Icon buttons keyed by game subtype id. The download methods can only reach games that
        /// have an icon here.
        /// </summary>
        private Dictionary<int, Button> _icons = new Dictionary<int, Button>();
        private readonly List<ContestItem> _contestItems = new List<ContestItem>();

        /// <summary>
        /// Any of these scene parts can be missing from a scene, so every use checks for null. The
        /// two layouts exist only when the games scroll exists.
        /// </summary>
        private ScrollArea _gamesScroll;
        private LinearLayout _gamesLayout;
        private SceneObject _featuredMachineHolder;
        private SceneObject _extraRoomPlaceholder;
        private Button _goldenRoomButton;
        private Button _extraRoomButton;
        private Button _contestsButton;
        private ContestItemLayout _contestsLayout;
        private TextSceneObject _goldenRoomLevelText;

        public LobbyScreen(PluginsManager pluginsManager, IMachineManager machineManager, IContentManager contentManager,
            IGameIconFactory gameIconFactory, FeaturesChecker.FeaturesChecker featuresChecker, IComponentManager componentManager,
            BrivaRixGame game, Slots.Common.DeviceInfo.IDeviceInfo deviceInfo)
            : base(contentManager, game.DeviceScreen.CreateAspectSpecificName("scene{0}.object"), componentManager)
        {
            _pluginsManager = pluginsManager;
            _machineManager = machineManager;
            _gameIconFactory = gameIconFactory;
            _featuresChecker = featuresChecker;
            // The screen starts in the lobby itself, with no room open.
            CurrentRoom = RoomName.Lobby;
        }

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<int, GameIconLocation> GameClicked = (id, location) => { };

        public event Action<int, GameIconLocation> GameLongTap = (id, location) => { };

        public event Action GoldenRoomClicked = () => { };

        public event Action ExtraRoomClicked = () => { };

        public event Action<LobbyMode, LobbyMode> ModeChanged = (oldMode, newMode) => { };

        /// <summary>
        /// No default handler: with nothing attached, back in the lobby is reported as not handled.
        /// </summary>
        public event Func<bool> OnBackRequested;

        public IRoomsManager RoomsManager { get; set; }

        public JackpotIconsStickerController JackpotIconsStickerController { get; set; }

        public RoomName CurrentRoom { get; private set; }

        public LobbyMode Mode { get; private set; }

        /// <summary>
        /// True only when the scene has a FeaturedMachine holder, and Init passes this to
        /// RoomsManager.
        /// </summary>
        public bool FeaturedMachineSupported
        {
            get { return _featuredMachineHolder != null; }
        }

        public SceneObject MarketingAreaHolder
        {
            get { return RoomsManager != null ? RoomsManager.MarketingAreaHolder : null; }
        }

        /// <summary>
        /// Reads 0 and ignores writes when the scene has no games scroll.
        /// </summary>
        public float ScrollOffset
        {
            get { return _gamesScroll != null ? _gamesScroll.GetOffset() : 0f; }
            set
            {
                if (_gamesScroll != null)
                {
                    _gamesScroll.ScrollTo(value);
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _gamesScroll = _sceneObject.FindById<ScrollArea>("GamesScroll");
            _featuredMachineHolder = _sceneObject.FindById<SceneObject>("FeaturedMachine");
            // Rooms are placed in the lobby scene itself when it has no holder for them.
            _extraRoomPlaceholder = _sceneObject.FindById<SceneObject>("ExtraRoom") ?? _sceneObject;
            _goldenRoomButton = _sceneObject.FindById<Button>("GoldenRoomBtn");
            _extraRoomButton = _sceneObject.FindById<Button>("ExtraRoomBtn");
            _contestsButton = _sceneObject.FindById<Button>("ContestsBtn");
            _goldenRoomLevelText = _sceneObject.FindById<TextSceneObject>("GoldenRoomLevel");

            if (_gamesScroll != null)
            {
                _gamesLayout = new LinearLayout(Game, _contentManager, LinearLayout.Direction.Horizontal);
                _gamesScroll.Container.AddChild(_gamesLayout);
                _contestsLayout = new ContestItemLayout(Game, _contentManager);
                // The contests layout is added before any page, so the contests sit at the start
                // of the horizontal row and the games come after them.
                _gamesLayout.Add(_contestsLayout);
            }

            // Missing buttons are skipped by Subscribe, so a scene without them still initializes.
            Subscribe(_goldenRoomButton, () => GoldenRoomClicked());
            Subscribe(_extraRoomButton, () => ExtraRoomClicked());
            Subscribe(_contestsButton, () => ScrollToContests(true));
        }

        private void Subscribe(Button button, Action onClick)
        {
            if (button == null)
            {
                return;
            }
            // Registers the button with the sound manager as well as attaching the click handler.
            _soundManager.Subscribe(button);
            button.Clicked += onClick;
        }

        /// <summary>
        /// Builds the rooms of the given mode: the lobby's own pages go into the games scroll, the
        /// other rooms are entered with EnterToRoom.
        /// </summary>
        public void Init(string marketingAreaType = "", LobbyMode lobbyMode = LobbyMode.Default)
        {
            // The old mode is kept so that ModeChanged fires only on a real change at the end.
            var oldMode = Mode;
            Mode = lobbyMode;

            RoomsManager.Init(_gameIconFactory, _pluginsManager.Games, lobbyMode, FeaturedMachineSupported,
                _featuresChecker.IsEnabled(FeatureType.GoldenRoom), marketingAreaType, _extraRoomPlaceholder);
            // RoomsManager fills the page, room and icon collections directly through the ref
            // arguments.
            RoomsManager.BuildRooms(ref _gamesPages, ref _lobbyRooms, ref _icons);

            if (_gamesLayout != null)
            {
                // Pages are appended after the contests layout, and Layout arranges them once all
                // are added.
                foreach (var page in _gamesPages)
                {
                    _gamesLayout.Add(page);
                }
                _gamesLayout.Layout();
            }

            foreach (var icon in _icons)
            {
                // Copied into a local so each click handler reports its own id rather than one
                // shared loop variable.
                var gameSubTypeId = icon.Key;
                icon.Value.Clicked += () => GameClicked(gameSubTypeId, GameIconLocation.Page);
                // An icon gets the download overlay when its machine is not downloaded yet or has
                // a pending update.
                if (!_machineManager.IsDownloaded(gameSubTypeId) || _machineManager.HasUpdate(gameSubTypeId))
                {
                    _gameIconFactory.AddDownloadIcon(icon.Value);
                }
            }

            if (oldMode != lobbyMode)
            {
                ModeChanged(oldMode, lobbyMode);
            }
        }

        public void GoToFreeSpinsState()
        {
            if (Mode == LobbyMode.FreeSpin)
            {
                return;
            }
            // Reset must run first, because Init appends to the collections rather than replacing
            // them. The free-spin lobby has no marketing area type.
            Reset();
            Init("", LobbyMode.FreeSpin);
        }

        /// <summary>
        /// Drops the built rooms and their icons; Init builds them again.
        /// </summary>
        public void Reset()
        {
            // The open room is left without transitions while _lobbyRooms still holds it, because
            // ExitFromRoom looks the room up there.
            if (CurrentRoom != RoomName.Lobby)
            {
                ExitFromRoom(false);
            }
            foreach (var page in _gamesPages)
            {
                if (_gamesLayout != null)
                {
                    // Each page is taken out of the layout and then disposed. The factory destroys
                    // each icon, and only then are the collections cleared.
                    _gamesLayout.Remove(page);
                }
                page.Dispose();
            }
            foreach (var icon in _icons.Values)
            {
                _gameIconFactory.DestroyIcon(icon);
            }
            _gamesPages.Clear();
            _lobbyRooms.Clear();
            _icons.Clear();
        }

        public void EnterToRoom(RoomName roomName, bool usingTransitions = true)
        {
            // An unknown room name leaves CurrentRoom unchanged and does nothing.
            var room = _lobbyRooms.FirstOrDefault(r => r.RoomName == roomName);
            if (room == null)
            {
                return;
            }
            var fromRoom = CurrentRoom;
            CurrentRoom = roomName;
            // The builder receives the room being left, so it can load the new room relative to
            // where the player was.
            room.Builder.LoadRoom(fromRoom, usingTransitions);
        }

        public void ExitFromRoom(bool usingTransitions = true)
        {
            var room = _lobbyRooms.FirstOrDefault(r => r.RoomName == CurrentRoom);
            // CurrentRoom is reset even when no room matches, so the screen always ends up in the
            // lobby state.
            CurrentRoom = RoomName.Lobby;
            if (room != null)
            {
                room.Builder.UnLoadRoom();
            }
            // With transitions the state machine receives "go_to_lobby"; without them it receives
            // "lobby".
            _sceneObject.PostStateMachineEvent(FastString.Make(usingTransitions ? "go_to_lobby" : "lobby"));
        }

        public void DisplayLevelLimitationForGoldenRoom(int level)
        {
            if (_goldenRoomLevelText != null)
            {
                _goldenRoomLevelText.Text = string.Format("Unlocks at level {0}", level);
            }
            // The locked state is posted even when the scene has no level text.
            _sceneObject.PostStateMachineEvent(FastString.Make("golden_room_locked"));
        }

        public void SetFeaturedMachine(SpriteSceneObject sprite)
        {
            if (_featuredMachineHolder == null)
            {
                return;
            }
            // The previous featured sprite is removed and disposed before the new one is added.
            _featuredMachineHolder.RemoveAllChildren(ComponentRemoveMode.RemoveAndDispose);
            _featuredMachineHolder.AddChild(sprite);
        }

        #region Downloads

        public void AddDownloadIcon(SceneObject icon, bool bigIcon = false)
        {
            _gameIconFactory.AddDownloadIcon(icon, bigIcon);
        }

        public void AddDownloadIconOverlay(int gameSubTypeId)
        {
            Button icon;
            if (_icons.TryGetValue(gameSubTypeId, out icon))
            {
                _gameIconFactory.AddDownloadIcon(icon);
            }
        }

        public void AddDownloadIconOverlay(int[] gameSubTypeIds)
        {
            foreach (var id in gameSubTypeIds)
            {
                AddDownloadIconOverlay(id);
            }
        }

        public void RemoveDownloadIconOverlay(int gameSubTypeId)
        {
            Button icon;
            if (_icons.TryGetValue(gameSubTypeId, out icon))
            {
                _gameIconFactory.RemoveDownloadIcon(icon);
            }
        }

        public void RemoveDownloadIconOverlay(int[] gameSubTypeIds)
        {
            foreach (var id in gameSubTypeIds)
            {
                RemoveDownloadIconOverlay(id);
            }
        }

        /// <summary>
        /// Download progress is drawn only when the factory is the concrete GameIconFactory;
        /// otherwise these calls do nothing.
        /// </summary>
        public void StartDownloading(int gameSubTypeId)
        {
            var factory = _gameIconFactory as GameIconFactory;
            if (factory != null)
            {
                factory.StartDownloading(gameSubTypeId);
            }
        }

        public void StartDownloading(int[] gameSubTypeIds)
        {
            foreach (var id in gameSubTypeIds)
            {
                StartDownloading(id);
            }
        }

        public void SetProgress(int gameSubTypeId, float progress)
        {
            var factory = _gameIconFactory as GameIconFactory;
            if (factory != null)
            {
                factory.SetProgress(gameSubTypeId, progress);
            }
        }

        public void FinishDownloading(int gameSubTypeId)
        {
            var factory = _gameIconFactory as GameIconFactory;
            if (factory != null)
            {
                factory.FinishDownloading(gameSubTypeId);
            }
        }

        public void FinishDownloading(int[] gameSubTypeIds)
        {
            foreach (var id in gameSubTypeIds)
            {
                FinishDownloading(id);
            }
        }

        #endregion

        #region Contests

        public void BlinkContestButton(bool blinking)
        {
            if (_contestsButton != null)
            {
                _contestsButton.PostStateMachineEvent(FastString.Make(blinking ? "blink" : "idle"));
            }
        }

        /// <summary>
        /// Every item's scene object leaves the layout and the item is disposed before the list is
        /// emptied.
        /// </summary>
        public void ClearContests()
        {
            foreach (var item in _contestItems)
            {
                _contestsLayout.Remove(item.SceneObject);
                item.Dispose();
            }
            _contestItems.Clear();
            if (_contestsLayout != null)
            {
                _contestsLayout.Layout();
            }
        }

        /// <summary>
        /// Items are kept by contest id: known contests are updated, new ones get an item, gone ones
        /// are removed.
        /// </summary>
        public void UpdateContests(List<ContestUserListDto> contests, bool isStandalone)
        {
            if (_contestsLayout == null)
            {
                return;
            }

            // Example: items for contests 1 and 2 and a new list with 2 and 3 remove item 1,
            // update item 2 and create item 3.
            var ids = new HashSet<int>(contests.Select(c => c.contestListEntity.subContestId));
            // ToList takes a snapshot, so removing from _contestItems inside the loop does not
            // disturb the query.
            foreach (var gone in _contestItems.Where(i => !ids.Contains(i.Id)).ToList())
            {
                _contestsLayout.Remove(gone.SceneObject);
                gone.Dispose();
                _contestItems.Remove(gone);
            }

            foreach (var contest in contests)
            {
                var item = _contestItems.FirstOrDefault(i => i.Id == contest.contestListEntity.subContestId);
                if (item != null)
                {
                    item.Update(contest);
                    continue;
                }

                // Each new contest gets a fresh scene built from ContestItemScene and is added to
                // the layout after the existing items.
                var scene = new SceneBuilder(Game, _contentManager).BuildSceneObject<SceneObject>("root",
                    _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(ContestItemScene));
                item = new ContestItem(scene, _soundManager, _gameIconFactory, isStandalone);
                item.Init(contest);
                _contestItems.Add(item);
                _contestsLayout.Add(scene);
            }
            _contestsLayout.Layout();
        }

        public void ScrollToContests(bool withAnimation)
        {
            if (_gamesScroll != null && _contestsLayout != null)
            {
                // Scrolls to the contests layout's x position inside the games row.
                _gamesScroll.ScrollTo(_contestsLayout.Model.Position.X, withAnimation);
            }
        }

        public void SctollToGames()
        {
            // Scrolls to the first page, which sits right after the contests layout. Nothing
            // happens before Init has built any page.
            if (_gamesScroll != null && _gamesPages.Count > 0)
            {
                _gamesScroll.ScrollTo(_gamesPages[0].Model.Position.X, true);
            }
        }

        #endregion

        public void Update(GameTime time)
        {
            // Passes the frame time to every contest item. The backward index still works if an
            // item leaves the list during its own Update.
            for (int i = _contestItems.Count - 1; i >= 0; i--)
            {
                _contestItems[i].Update(time);
            }
        }

        /// <summary>
        /// Back leaves the open room first; in the lobby itself the stage's handler decides.
        /// </summary>
        public override bool OnNavigateBack()
        {
            // Back first leaves an open room and reports that it was handled.
            if (CurrentRoom != RoomName.Lobby)
            {
                ExitFromRoom();
                return true;
            }
            var handler = OnBackRequested;
            return handler != null && handler();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Contests are cleared and the rooms reset before the base screen disposes the
                // scene.
                ClearContests();
                Reset();
                JackpotIconsStickerController.DisposeIfNotNull();
            }
            base.Dispose(disposing);
        }
    }
}
