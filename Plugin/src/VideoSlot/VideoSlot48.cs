/*
 * Customizes slot 48, which has a selectable scatter game. A scatter start plays the scatter sound
 * and waits on a 5000-duration EmptyAction before the base scatter begins. Free spins add a goblin
 * scene object that receives every event of ContestSceneObject. During free spins, each new wild
 * 13 position becomes a sticky sprite: StopSpin waits for the goblin explosion and one explosion
 * video per position, and only then lets the base stop the spin. _addedWildPositions and
 * _stickyWildSprites hold that sticky state. They are cleared on a gift-only free-spins spin, at
 * the end of free spins and on Destroy. Line counts change in steps of 10, capped by a level
 * maximum rounded down to a multiple of 10.
 */
namespace Plugin.VideoSlot
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Evtero;
    using Evtero.Actions;
    using Evtero.AudioPlayers;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Scene;
    using Evtero.States;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;
    using Evtero.Video;
    using Slots.Common;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using Slots.Common.Utils;
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;

    public class VideoSlot48 : SelectableVideoSlot
    {
        /// <summary>
        /// Both wild ids are skipped when picking a line's icon, but only Wild2Id becomes sticky.
        /// </summary>
        private const int Wild1Id = 2;
        private const int Wild2Id = 13;
        /// <summary>
        /// Step for line changes and also the smallest line count allowed.
        /// </summary>
        private const int LinesCountOnChange = 10;

        /// <summary>
        /// Level line maximum rounded down to a multiple of LinesCountOnChange in Init.
        /// </summary>
        private int _maxLinesAvaibleByLevels;
        /// <summary>
        /// Positions (row * ReelsCount + column) that are already sticky; GetWildPositions skips
        /// them, so each position reveals only once.
        /// </summary>
        private readonly List<int> _addedWildPositions = new List<int>();
        /// <summary>
        /// Sprites drawn over sticky positions; RemoveStickyWilds takes them out of _container.
        /// </summary>
        private readonly List<SpriteSceneObject> _stickyWildSprites = new List<SpriteSceneObject>();

        /// <summary>
        /// Non-null while a delayed scatter start is pending.
        /// </summary>
        private ActionActivator m_delayActionActivator;
        private const string ICON_NAME = "slot/_i_15.spr";

        private SceneObject _container;
        /// <summary>
        /// Set to one below the "bg.sprite" draw order; sticky sprites use this value.
        /// </summary>
        private int _drawOrder;

        private SceneObject _sceneGoblin;
        private SceneObject _goblinContainer;
        private GoblinEventFilter _goblinEventFilter;

        /// <summary>
        /// Set when a delayed scatter starts; OnWinLineAnimationStarted then skips one icon sound
        /// and clears it.
        /// </summary>
        private bool _isWinLinesAfterScatter;

        public VideoSlot48(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(48, gameService, userSettings, gameSession, true)
        {
        }

        protected override int ScatterIconId
        {
            get
            {
                return 3;
            }
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // The free-spins popup offset is half the contest object's width.
            _offsetStartFreeSpinsPopup = ContestSceneObject.Model.Size.Width * 0.5f;

            _container = m_scene.FindById<SceneObject>("container");
            _drawOrder = m_scene.FindById<SceneObject>("bg.sprite").DrawOrder - 1;

            // Swaps the "darkscatter.placeholder" for a dim object, hidden until needed.
            m_scatterObj = CreateScatterDimObject();
            m_scatterObj.SetVisibility(false);

            // The goblin goes into the contest object's parent when that parent is a SceneObject,
            // otherwise into Scene.
            _goblinContainer = ContestSceneObject.Parent as SceneObject ?? Scene;
        }

        public override void Load(CancellationToken cancellationToken)
        {
            base.Load(cancellationToken);

            // The goblin exists only between LaunchGoblin and RemoveGoblin, so its graphics are
            // loaded only while it is present.
            if (_sceneGoblin != null)
                _sceneGoblin.LoadGfxContent();
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // Free spins without a scatter go straight to the intro popup, with no delay.
                ShowFreeSpinIntroPopup(action, true);
            }
            else if (m_delayActionActivator == null)
            {
                // A pending delayed start blocks a second one. The flag stops the next win-line
                // sound once after the scatter.
                _isWinLinesAfterScatter = true;

                var delay = new EmptyAction { Duration = 5000f };
                // Declared as null first so the lambda can refer to itself and unsubscribe from
                // delay.Done.
                Action startScatter = null;
                startScatter = () =>
                {
                    delay.Done -= startScatter;
                    m_delayActionActivator = null;
                    // Skips the base scatter when the plugin was disposed during the delay.
                    if (!IsDisposed)
                    {
                        base.OnStartScatter(action);
                    }
                };
                delay.Done += startScatter;

                m_soundManager.PlayStreamedSound(String.Format("_i_{0:00}", ScatterIconId));

                m_delayActionActivator = new ActionActivator(m_game, delay);
                m_delayActionActivator.Start();
            }
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A BARREL!";
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            // The mini-game sound manager loads from the common package zip under
            // "slot/scatter/sounds"; bg_music loops until OnChooseAnimationStarted stops it.
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame,
                                                             new PackageInfo(this.GetGameCommonPacakgeName() + ".zip",
                                                                             "slot/scatter/sounds"));
            m_scatterSoundManager.Play("bg_music", true);

            base.OnStartScatterProcessing(action);
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot48(game, commonContentManager);
        }

        private SceneObject CreateScatterDimObject()
        {
            var placeholder = m_slot.Scene.FindById<SceneObject>("darkscatter.placeholder");
            // The dim object takes the placeholder's draw order and parent, and the placeholder is
            // then removed.
            var dimObject = new FadeSceneObject(m_game, m_contentManager, 0.5f) { Id = "loadingSprite.spr", DrawOrder = placeholder.DrawOrder };
            placeholder.SceneParent.AddChild(dimObject);
            placeholder.SceneParent.RemoveChild(placeholder);

            return dimObject;
        }

        protected override void OnSelectScatterSlot(int selected)
        {
            // do not play sounds here
        }

        protected override void PlayStopPressedSound()
        {
            m_soundManager.PlaySound("spin_stop");
        }

        protected override void OnChooseAnimationStarted()
        {
            if (m_scatterSoundManager != null)
            {
                // Swaps the looping background for a single "item" sound when the choose animation
                // starts.
                m_scatterSoundManager.Stop("bg_music");
                m_scatterSoundManager.Play("item", loop: false);
            }
        }

        /// <summary>
        /// Returns the first cell on the line that is neither wild id. If all are wild, it returns
        /// the last cell's id; with no positions, it returns the given value. With ReelsCount 5,
        /// pos 12 reads viewReels[2][2].
        /// </summary>
        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            var arrViewReels = m_spinResult.viewReels;
            foreach (var pos in line.icons)
            {
                var x = pos % Slot.ReelsCount;
                var y = pos / Slot.ReelsCount;

                winIconInTheRow = arrViewReels[y][x];

                if (winIconInTheRow == Wild1Id || winIconInTheRow == Wild2Id)
                {
                    continue;
                }

                break;
            }
            return winIconInTheRow;
        }

        protected override void OnFreeSpinsStarted()
        {
            base.OnFreeSpinsStarted();

            // Five-of-a-kind stays off during free spins; OnFreeSpinsFinished turns it back on.
            _pluginFeatures.IsFiveOfKindEnabled = false;
            LaunchGoblin();
        }

        private void LaunchGoblin()
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var sceneResource = m_contentManager.Load<SceneResource>("slot_addition/goblin.object");
            // Builds the goblin from the "root" object of "slot_addition/goblin.object" and draws
            // it one step above the contest object.
            _sceneGoblin = builder.BuildSceneObject<SceneObject>("root", sceneResource);

            _sceneGoblin.DrawOrder = ContestSceneObject.DrawOrder + 1;
            _goblinContainer.AddChild(_sceneGoblin);

            // The "fall" event starts the goblin's entrance.
            _sceneGoblin.StateMachine.PostEvent(new ParamEvent<FastString>("fall"));

            _goblinEventFilter = new GoblinEventFilter(_sceneGoblin);
            // Registers the filter that sends every contest-object event to the goblin;
            // RemoveGoblin removes it.
            ContestSceneObject.EventFilters.Add(_goblinEventFilter);
        }

        protected override void StopSpin(SpinGameResponse spinResult, bool force)
        {
            if (spinResult != null && spinResult.spinResult != null)
            {
                var result = spinResult.spinResult;
                if (result.giftFreeSpins == result.freeSpins && result.giftFreeSpins > 0L)
                {
                    // A spin where gift free spins equal free spins drops all sticky wilds before
                    // the base stop.
                    RemoveStickyWilds();
                }
                else if (result.randomWilds)
                {
                    // StickWilds calls base.StopSpin itself once the explosion videos end, so this
                    // path returns without calling it.
                    StickWilds(spinResult, force);
                    return;
                }
            }

            base.StopSpin(spinResult, force);
        }

        private void StickWilds(SpinGameResponse spinResult, bool force)
        {
            // Passes false so new positions are only recorded here; their sprites are made below,
            // hidden.
            var positions = GetWildPositions(spinResult.spinResult.viewReels, false);
            if (positions.Count > 0)
            {
                // Uses the goblin built in LaunchGoblin; the handler below runs after the
                // explosion state's enter action is done.
                var stateExplosion = _sceneGoblin.StateMachine.FindStateById<State>("explosion");
                Utils.SubscribeFireOnceEvent
                (
                    (a) => stateExplosion.EnterAction.Done += a,
                    (a) => stateExplosion.EnterAction.Done -= a,
                    () =>
                    {
                        foreach (var pos in positions)
                        {
                            // Positions are unique, because each is added to _addedWildPositions
                            // when found, so only the final position's video stops the spin.
                            var last = pos == positions.Last();
                            var video = new VideoSceneObject(m_game, m_contentManager, null)
                            {
                                VideoName = "slot/wildExplosion.bik",
                                VideoPlayer = { Loop = false },
                                DrawOrder = int.MaxValue
                            };

                            video.Initialize();

                            var x = pos % Slot.ReelsCount;
                            var y = pos / Slot.ReelsCount;

                            var placeholder = m_slot.ReelsSceneObjects[x].GetIconPlaceholder(y);
                            // The sprite starts hidden; when an explosion video ends, every sticky
                            // sprite is made visible.
                            var icon = CreateAndAddIconSprite(placeholder, false);

                            var description = video.VideoPlayer.VideoDecoder.Description;
                            // Centers the video on the icon: its origin is half the frame and its
                            // position is the icon's centered position.
                            video.Model.Origin = new Vector2D(description.FrameWidth * 0.5f, description.FrameHeight * 0.5f);
                            video.Model.Position = icon.Model.Position;

                            _container.AddChild(video);

                            Utils.SubscribeFireOnceEvent
                            (
                                (a) => video.VideoPlayer.Done += a,
                                (a) => video.VideoPlayer.Done -= a,
                                () =>
                                {
                                    video.Dispose();
                                    _container.RemoveChild(video);

                                    _stickyWildSprites.ForEach((sprite) => sprite.SetVisibility(true));

                                    if (last)
                                        base.StopSpin(spinResult, force);
                                }
                            );

                            m_soundManager.PlaySound("special_wild");
                            video.VideoPlayer.Start(0);
                        }

                        m_soundManager.PlaySound("spin_click");
                        // "wait" is posted after all videos have started.
                        _sceneGoblin.StateMachine.PostEvent(new ParamEvent<FastString>("wait"));
                    }
                );

                // Posting the explosion state's id enters that state, which triggers the handler
                // subscribed above.
                _sceneGoblin.StateMachine.PostEvent(new ParamEvent<FastString>(stateExplosion.Id));

                return;
            }

            // With no new wild positions, the spin stops at once through the base.
            base.StopSpin(spinResult, force);
        }

        private void RemoveStickyWilds()
        {
            foreach (var icon in _stickyWildSprites)
                _container.RemoveChild(icon);

            _stickyWildSprites.Clear();
            _addedWildPositions.Clear();
        }

        /// <summary>
        /// Both parts are null-checked and then nulled, so repeated calls do nothing.
        /// </summary>
        private void RemoveGoblin()
        {
            if (_sceneGoblin != null)
            {
                _goblinContainer.RemoveChild(_sceneGoblin);
                _sceneGoblin = null;
            }

            if (_goblinEventFilter != null)
            {
                ContestSceneObject.EventFilters.Remove(_goblinEventFilter);
                _goblinEventFilter = null;
            }
        }

        private SpriteSceneObject CreateAndAddIconSprite(SceneObject placeholder, bool isVisible)
        {
            var icon = new SpriteSceneObject(m_game, m_contentManager, ICON_NAME);
            icon.Initialize();

            // The origin is set to the frame center and the position to the placeholder center, so
            // the sprite sits centered on the cell.
            var frameSize = icon.Sprite.SpriteFrameSheet[icon.Sprite.Frame].Dimension;
            icon.Model.Origin = new Vector2D(frameSize.Width * 0.5f, frameSize.Height * 0.5f);
            icon.Model.Position = new Vector2D
            (
                placeholder.Model.Position.X + placeholder.Model.Size.Width * 0.5f,
                placeholder.Model.Position.Y + placeholder.Model.Size.Height * 0.5f
            );

            icon.DrawOrder = _drawOrder;

            // Every created sprite is tracked so RemoveStickyWilds can take it out later.
            _stickyWildSprites.Add(icon);

            icon.SetVisibility(isVisible);
            _container.AddChild(icon);
            return icon;
        }

        protected override void OnFreeSpinsFinished()
        {
            base.OnFreeSpinsFinished();
            RemoveStickyWilds();

            // The goblin plays its "disappear" state first; RemoveGoblin runs only once that
            // state's enter action is done.
            if (_sceneGoblin != null)
            {
                var stateDisappear = _sceneGoblin.StateMachine.FindStateById<State>("disappear");
                Utils.SubscribeFireOnceEvent
                (
                    (a) => stateDisappear.EnterAction.Done += a,
                    (a) => stateDisappear.EnterAction.Done -= a,
                    RemoveGoblin
                );

                _sceneGoblin.StateMachine.PostEvent(new ParamEvent<FastString>(stateDisappear.Id));
            }

            _pluginFeatures.IsFiveOfKindEnabled = true;
        }

        protected override void Init(StartGameResponse config)
        {
            base.Init(config);

            _maxLinesAvaibleByLevels = GameFeatureManager.MaxLinesCount;

            // A maximum of 47 gives mod 7 and a cap of 40.
            var mod = _maxLinesAvaibleByLevels % LinesCountOnChange;
            _maxLinesAvaibleByLevels -= mod;

            // Restores the previous line count, or the cap when no previous count (0) exists.
            GameFeatureManager.SetLinesCount(GameFeatureManager.PrevLinesCount == 0 ? _maxLinesAvaibleByLevels : GameFeatureManager.PrevLinesCount);
            UpdateBetsAndLines();

            // Refill the _addedWildPositions list after loading the game
            if (m_spinResult.scatterType == "FREE_SPINS")
            {
                // Passing true also creates visible sprites for the restored positions.
                GetWildPositions(m_spinResult.viewReels, true);
            }
        }

        protected override void OnLinesDecreasePressed()
        {
            var linesCount = GameFeatureManager.LinesCount - LinesCountOnChange;
            // Below 10 wraps to the cap; from 10 lines, 10 - 10 = 0 gives the cap, for example 40.
            if (linesCount < 10)
            {
                SetLinesCount(_maxLinesAvaibleByLevels, "increase");
            }
            else
            {
                SetLinesCount(linesCount, "decrease");
            }
        }

        protected override void OnLinesIncreasePressed()
        {
            var linesCount = GameFeatureManager.LinesCount + LinesCountOnChange;

            // Compares against the unrounded MaxLinesCount and wraps to 10 past it; with a maximum
            // of 47, going from 40 to 50 gives 10.
            if (linesCount <= GameFeatureManager.MaxLinesCount)
            {
                SetLinesCount(linesCount, "increase");
            }
            else
            {
                SetLinesCount(LinesCountOnChange, "decrease");
            }
        }

        protected override void OnLinesIncreaseMaxPressed()
        {
            SetLinesCount(_maxLinesAvaibleByLevels, "increase");
        }

        protected override void OnLinesDecreaseMaxPressed()
        {
            SetLinesCount(LinesCountOnChange, "decrease");
        }

        private void SetLinesCount(int count, string soundName)
        {
            // Clears the shown win, stops all sounds before the button sound, then refreshes bets
            // and redraws the lines.
            m_footer.SetWin(0L);

            GameFeatureManager.SetLinesCount(count);

            m_soundManager.Stop();
            m_soundManager.PlaySound(soundName);

            UpdateBetsAndLines();
            m_slot.ShowLines(GameFeatureManager.LinesCount);
        }

        /// <summary>
        /// Each list in viewReels is a row (it) and j is a column, matching pos / ReelsCount and
        /// pos % ReelsCount elsewhere. Row 2, column 3 with ReelsCount 5 gives 13. Only Wild2Id
        /// positions not yet recorded are returned and recorded.
        /// </summary>
        private List<int> GetWildPositions(IEnumerable<List<int>> viewReels, bool isNeedAddIcon)
        {
            var result = new List<int>();

            var it = 0;
            foreach (var reel in viewReels)
            {
                for (var j = 0; j < reel.Count; j++)
                {
                    var position = Slot.ReelsCount * it + j;
                    if (reel[j] == Wild2Id && !_addedWildPositions.Contains(position))
                    {
                        if (isNeedAddIcon)
                        {
                            // ReelsSceneObjects is indexed by column, and the placeholder by row.
                            var iconPlaceholder = m_slot.ReelsSceneObjects[j].GetIconPlaceholder(it);
                            CreateAndAddIconSprite(iconPlaceholder, true);
                        }

                        _addedWildPositions.Add(position);
                        result.Add(position);
                    }
                }

                it++;
            }

            return result;
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            if (IsFreeSpinsOnly())
            {
                return;
            }

            // Plays the sound of the first icon that is not Wild1Id; Wild2Id is not excluded here.
            foreach (var icon in icons)
            {
                if (icon != Wild1Id)
                {
                    // The first such sound after a delayed scatter is skipped once.
                    if (_isWinLinesAfterScatter)
                    {
                        _isWinLinesAfterScatter = false;
                        return;
                    }
                    m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", icon));
                    return;
                }
            }

            // Reached when every icon is Wild1Id or the array is empty.
            m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", Wild1Id));
        }

        public override void Destroy()
        {
            RemoveStickyWilds();
            RemoveGoblin();
            base.Destroy();
        }

        /// <summary>
        /// Forwards every event to the goblin scene and returns true for each one.
        /// </summary>
        private class GoblinEventFilter : IEventFilter
        {
            private readonly SceneObject m_popupScene;

            public GoblinEventFilter(SceneObject popupScene)
            {
                m_popupScene = popupScene;
            }

            public bool FilterEvent(IEventListener listener, Event e)
            {
                m_popupScene.SendEvent(e);

                return true;
            }
        }
    }
}
