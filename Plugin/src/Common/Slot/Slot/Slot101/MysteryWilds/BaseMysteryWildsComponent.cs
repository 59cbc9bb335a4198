/*
 * Runs a "mystery wilds" reveal when a spin stops with the wild symbol given by the subclass on
 * screen. Load, ProcessEnvironment, OnSlotStarted and Initialize gather scene objects, sounds and
 * state-machine transitions in that order. Initialize wraps each stop transition so that, when
 * wilds are found, a series of actions runs before the original animation. The series locks
 * controls, fades in a dark overlay, shows a popup, runs the subclass's WildsAnimation, fades out
 * and unlocks controls. Subclasses turn each wild into a sticky icon through StickyAnimation. Run
 * later hands these back to the reel engine and clears them.
 */
namespace Plugin.Common.Slot.Slot.Slot101.MysteryWilds
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Entities;
    using Evtero.Scene;
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Components;
    using ReelsEngine.ReelsSceneObjects;
    using Slots.Common.Utils;
    using Slots.Common;
    using Plugin.Common.Slot.Common.Infra;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.EnvironmentComponents;
    using static Plugin.Common.Slot.Events.ReelsEvents;
    using static Plugin.Common.Slot.Events.SlotEvents;
    using Plugin.Common.Slot.ReelEngineExtentions;
    using Plugin.Common.Slot.Slot.Slot92;
    using BrivaRix.Common.Utils;

    internal abstract class BaseMysteryWildsComponent : StickyIconComponent, IRunnerComponent
    {
        /// <summary>
        /// Peak alpha of the dark overlay, out of 255.
        /// </summary>
        private const byte MAX_FADE = 150;
        private const int FADE_EFFECT_DURATION = 250;
        private const string SHOW_PATTERN = "show";
        private const string MYSTERY_POPUP_PATTERN = "mystery_popup";
        protected const string DEFAULT_PATTERN = "default";

        private GameStateMachine<SpinResponse> _gameStateMachine;
        private FuncAction _disableControllsAction;
        private FuncAction _enableControllsAction;
        /// <summary>
        /// Reel and row of each sticky wild created since the last Run, which uses them to re-index
        /// the stopped entities.
        /// </summary>
        private readonly List<System.Tuple<int, int>> _stickyPositions = new List<System.Tuple<int, int>>();
        private WaitAction _wildsAction;
        protected IGraphicsSlotParams _slotParams;
        protected CancellationTokenSource _cancellationTokenSource;
        private Vector2D _symbolSize;
        /// <summary>
        /// Grid indexed [reel, row], filled by IsFindWildsPositions. A 1 marks a wild and a 0 marks
        /// any other symbol.
        /// </summary>
        private int[,] _wildsPositions;
        protected SceneObject _slotScene;
        private SceneObject _notification;
        private ColoringSceneObject _fade;
        private ReelEngine _reelEngine;
        protected SceneObject _iconsHolder;
        private int _stickyIconAnimDuration;
        private IconsSceneObject _stickyIconsScene;
        private SceneObject _stickyIcon;
        private SceneObject _gameScene;
        protected SceneObject _soundsScene;
        private BaseSoundSceneObject _notificationSound;
        protected BaseSoundSceneObject _bgSound;
        protected BaseSoundSceneObject _nextBgSound;
        private IReelSoundModel _regularSpinSoundModel;
        private SlotStateProvider _slotState;
        private SceneObject _freeSpinsBgContainer;

        protected abstract int WildIndex { get; }

        /// <summary>
        /// Subclasses override this to play their reveal, then call base. Setting Skip here marks
        /// the _wildsAction step in the stop series as done.
        /// </summary>
        protected virtual void WildsAnimation()
        {
            _wildsAction.Skip = true;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameScene = context.GameScene;
            _slotParams = context.SlotParams;
            _slotScene = context.Scene;
            _cancellationTokenSource = context.CancellationTokenSource;
            // Sized from the slot's columns and rows, so each stopped view must fit within those
            // dimensions.
            _wildsPositions = new int[_slotParams.SlotColumns, _slotParams.SlotRows];
            _soundsScene = context.SoundsScene;
            _slotState = context.SlotState;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);
            _regularSpinSoundModel = environment.RegularSpinSoundModel;
            _symbolSize = environment.ReelConfig.SymbolSize;
            _reelEngine = environment.ReelEngine;
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            // Controls are locked by announcing an open popup and unlocked by sending Decelerate.
            // Both run as steps of the stop series.
            _disableControllsAction = new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>());
            _enableControllsAction = new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>());
            _wildsAction = new WaitAction();
            // WildsAnimation starts when the series reaches this wait step.
            _wildsAction.Beginning += WildsAnimation;
            // Each sticky wild waits for the full length of icon 15's unnamed action before it is
            // frozen in place.
            _stickyIconAnimDuration = (int)environment.IconModel.Icon(15, true, 0).Actions[string.Empty].Duration;

            _notificationSound = _soundsScene.BFSearch<SceneObject>("mystery_dlg").FindByType<BaseSoundSceneObject>().First();

            _bgSound = _soundsScene.BFSearch<SceneObject>("crab_bg").FindByType<BaseSoundSceneObject>().First();
            _nextBgSound = _soundsScene.BFSearch<SceneObject>("wild_stop").FindByType<BaseSoundSceneObject>().First();
            _freeSpinsBgContainer = _soundsScene.BFSearch<SceneObject>("fs_bg_sound");
            // The after-reveal background sound loops until Run stops it.
            _nextBgSound.Loop = true;
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            _notification = _slotScene.BFSearch<SceneObject>(MYSTERY_POPUP_PATTERN);
            // If the popup is not under the slot scene, the copy in the game scene is used as it
            // is. Otherwise it is moved into the game scene, centred and given alpha blending.
            if (_notification == null)
            {
                _notification = _gameScene.BFSearch<SceneObject>(MYSTERY_POPUP_PATTERN);
            }
            else
            {
                _notification.SceneParent.RemoveChild(_notification);
                _gameScene.AddChild(_notification);
                _notification.BlendState = _slotScene.RenderSupport.BlendStatesManager.AlphaBlend;
                _notification.CenterScene();
                _notification.FixSlotCoordinateSystemPosition();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopScatter);

            // The holder and the sticky-icon layer must exist under the names given by the
            // resource convention.
            _iconsHolder = _slotScene.BFSearch<SceneObject>(_slotParams.ResourceConvention.IconsHolderName);
            var stickyIconsHolder = _slotScene.BFSearch<SceneObject>(_slotParams.ResourceConvention.AnimIconHolderName);

            var game = _slotScene.Game;
            var rect = game.GraphicsDevice.CoordinateSystem;

            // The overlay starts fully transparent black. Its origin is offset by the negated
            // holder position, so as a child of the holder it covers the whole coordinate system.
            _fade = new ColoringSceneObject(game, new Color(0, 0, 0, 0), new RectangleF(
                -_iconsHolder.Model.Position.X, -_iconsHolder.Model.Position.Y, rect.Width, rect.Height));

            _iconsHolder.AddChild(_fade);

            _stickyIconsScene = new IconsSceneObject(game);
            stickyIconsHolder.AddChild(_stickyIconsScene);
            _stickyIcon = _reelEngine.IconModel.Icon(15, false, 0);
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // The original animation is captured once and reused, either alone or as the last step
            // of the wilds series.
            var baseAnimation = transition.Animation;
            transition.SetLazyAnimation<ResponseTransition<SpinResponse>>(() =>
            {
                // Evaluated lazily when the transition runs, so the check uses the response that
                // just stopped. It also refills _wildsPositions for GetWildsInReel.
                if (IsFindWildsPositions(_gameStateMachine.Stop.CurrentResponse.ViewReels))
                {
                    // Reset so the wait step holds until WildsAnimation sets Skip again.
                    _wildsAction.Skip = false;
                    return new SeriesAction(new List<AbstractIntervalAction>()
                    {
                        _disableControllsAction,
                        ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(_regularSpinSoundModel.GetStartSpinSound()),
                        new FuncAction(() => _freeSpinsBgContainer.PostStateMachineEvent("stop_sound")),
                        CreateFadeAction(0, MAX_FADE),
                        ReelsEngine.BaseGame.ActionPlans.Sounds.Play(_notificationSound),
                        _notification.PostStateMachineEventAndWait(SHOW_PATTERN),
                        new FuncAction(() => _notification.PostStateMachineEvent(DEFAULT_PATTERN)),
                        ReelsEngine.BaseGame.ActionPlans.Sounds.PlayLooping(_bgSound),
                        _wildsAction,
                        CreateFadeAction(MAX_FADE, 0),
                        _enableControllsAction,
                        baseAnimation,
                    });
                }

                return baseAnimation;
            });
        }

        private bool IsFindWildsPositions(IReadOnlyList<List<int>> viewReels)
        {
            bool hasWilds = false;
            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
                {
                    // Every visited cell is rewritten, so marks from the previous spin do not
                    // linger.
                    _wildsPositions[reelIndex, lineIndex] = 0;
                    if (viewReels[reelIndex][lineIndex] == WildIndex)
                    {
                        _wildsPositions[reelIndex, lineIndex] = 1;
                        hasWilds = true;
                    }
                }
            }

            return hasWilds;
        }

        /// <summary>
        /// Row indices of the marked wilds in one reel, top to bottom. An empty list means the reel
        /// has no wild.
        /// </summary>
        protected List<int> GetWildsInReel(int reelIndex)
        {
            var result = new List<int>();
            for (int lineIndex = 0; lineIndex < _slotParams.SlotRows; lineIndex++)
            {
                if (_wildsPositions[reelIndex, lineIndex] != 0)
                {
                    result.Add(lineIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when cancellation was requested during the wait. Callers then stop their
        /// reveal at once. On false the animated entity is replaced by a static icon 15 drawn in
        /// the sticky layer.
        /// </summary>
        protected async Task<bool> StickyAnimation(int reelIndex, int rowIndex)
        {
            var stickyEntities = _reelEngine.CreateStickyWildIconEntity(reelIndex, rowIndex, 15);

            // Recorded before the wait, so Run also cleans up a wild whose animation was cut
            // short.
            _stickyPositions.Add(new System.Tuple<int,int>(reelIndex, rowIndex));
            _reelEngine.StartAnimation(stickyEntities, string.Empty);
            await GameTimer.Wait(_stickyIconAnimDuration);

            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return true;
            }

            _stickyIconsScene.DrawableIcons.Add(new IconsInfo()
            { Icon = _stickyIcon, Id = 15, Position = PositionInReels(reelIndex, rowIndex) });
            _reelEngine.StopAnimation(stickyEntities, string.Empty);

            return false;
        }

        /// <summary>
        /// Linearly interpolates the overlay alpha over 250 ms. For example, 0 to 150 halfway
        /// through gives an alpha of 75.
        /// </summary>
        private InterpolateAction<float> CreateFadeAction(byte start, byte stop)
        {
            var shiftAction = new InterpolateAction<float>()
                .WithParameters(FADE_EFFECT_DURATION, start, stop, MathHelper.LinearInterpolation);

            shiftAction.ValueChange += f =>
            {
                if (_fade != null)
                {
                    _fade.Color.A = (byte)f;
                }
            };

            return shiftAction;
        }

        /// <summary>
        /// Local offset of a cell. With a symbol size of (200, 180), reel 2 and row 1 give (400,
        /// 180).
        /// </summary>
        protected Vector2D PositionInReels(int reelIndex, int rowIndex)
        {
            return new Vector2D(_symbolSize.X * reelIndex, _symbolSize.Y * rowIndex);
        }

        /// <summary>
        /// Runs only when wilds were made sticky. It stops the looping sound and, during free or
        /// auto spins, restarts the free-spins background. It drops the drawn sticky icons, gives
        /// each stopped entity at those positions draw index 14, and removes the sticky entities.
        /// </summary>
        public void Run(ReelsEngine.Awaiter<bool> awaiter)
        {
            if (_stickyPositions.Count > 0)
            {
                _nextBgSound.Stop();
                if (_slotState.IsFreespins || _slotState.IsAutospins)
                {
                    _freeSpinsBgContainer.PostStateMachineEvent("sound");
                }

                _stickyIconsScene.DrawableIcons.Clear();
                foreach (var stickyPosition in _stickyPositions)
                {
                    var entity = _reelEngine.GetStopedEntity(stickyPosition.Item1, stickyPosition.Item2);
                    if (entity != null)
                    {
                        entity.AddComponent(ComponentNames.DrawableIndex, 14);
                    }
                }

                _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
                _stickyPositions.Clear();
            }
        }
    }
}
