/*
 * Runs a dragon chase wild feature on a slot: when the shared DragonChaseUtils reports a dragon
 * mode, one or two animated dragons cross the reels and play wild transforms on the reported wild
 * positions before the regular stop animation. Load starts loading both dragon scenes, and
 * Initialize finds scene nodes and sounds, subscribes to state machine events and wraps each stop
 * transition with a lazily built action sequence. MakeRequestOnParamedExited records the
 * positions. The sequence then splits them between the dragons and runs wait actions whose async
 * handlers drive the animations, and Run writes the wild drawable into the stopped entities and
 * resets everything. Other events keep the static dragon and pipe states in step with the free
 * spin mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.ReelsEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseSurpriseWildsComponent : SlotComponent, IRunnerComponent
    {
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private IContentManager _contentManager;
        private SlotsGame _game;
        private CancellationTokenSource _cancellationTokenSource;
        private ReelEngine _reelEngine;
        private IIconModel _iconModel;
        private GameEnvironment _gameEnvironment;
        private DragonChaseSceneLoader _sceneLoader;
        private DragonChaseFeatureHolder _dragonsHolder;
        private WaitAction _waitBlueDragonAction;
        private WaitAction _waitRedDragonAction;
        private WaitAction _startFreeSpinsAction;
        private ResponseWrapper _responseWrapper;
        private IGraphicsSlotParams _slotParams;
        /// <summary>
        /// Formats run state names: the loaded dragon scene steps through run_0 to run_3, and the
        /// dragon anim scene gets run_{wayIndex-1}.
        /// </summary>
        private const string RUN_PATTERN = "run_{0}";

        /// <summary>
        /// Each entry is (row, column, wild id) for a wild the spin reported; it is filled after
        /// the request and then consumed and cleared by Run.
        /// </summary>
        private readonly List<Tuple<int, int, int>> _positions = new List<Tuple<int, int, int>>();
        private readonly Random _random = new Random();
        private DragonChaseWildIconsRandomizer _iconsRandomizer;
        private SceneObject _animBlueDragonScene;
        private SceneObject _animRedDragonScene;
        private SceneObject _slotScene;
        private SceneObject _dragonStatic;
        private SceneObject _pipe;
        private SceneObject _sounds;
        private BaseSoundSceneObject _dragonGrowlSound;
        private BaseSoundSceneObject _dragonBackRunSound;
        private DragonChaseWildsManager _wildsBlueManager;
        private DragonChaseWildsManager _wildsRedManager;
        private DragonChaseUtils _utils;
        /// <summary>
        /// Set by GetStartFreeSpinsAction when dragons appear in ordinary spins, that is, dragon
        /// mode is active and the free spin mode id is negative; it makes the blue dragon hand the
        /// static dragon back to gold afterwards.
        /// </summary>
        private bool _isOrdinarySpinsDragon;
        private EmptyAction _disableControllsAction;
        private EmptyAction _enableControllsAction;
        /// <summary>
        /// Original draw orders are read in Initialize; double mode lifts the pipe above the static
        /// dragon, and the saved pipe value is restored after each dragon run.
        /// </summary>
        private int _pipeDrawOrder;
        private int _dragonStaticDrawOrder;

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _contentManager = context.ContentManager;
            _game = context.Game as SlotsGame;
            _slotScene = context.Scene;
            _gameEnvironment = context.GameEnvironment;
            _cancellationTokenSource = context.CancellationTokenSource;
            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
            _sounds = context.SoundsScene;

            _dragonsHolder = new DragonChaseFeatureHolder(context.GameScene);
            _sceneLoader = new DragonChaseSceneLoader(_game, _contentManager, _cancellationTokenSource);
            // Loading starts in Load so that the returned scenes can be added to the dragon holder
            // in Initialize.
            _animBlueDragonScene = _sceneLoader.StartLoad(DragonsType.Blue);
            _animRedDragonScene = _sceneLoader.StartLoad(DragonsType.Red);
        }

        public override void Initialize()
        {
            _utils = DragonChaseUtils.Create();
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _iconModel = _gameEnvironment.IconModel;
            _reelEngine = _reelsGame.ReelEngine;

            // Nodes are found by name; the dragon and way nodes are dereferenced at once, so both
            // must exist in the slot scene.
            _dragonsHolder.Initialise(_slotScene.BFSearch<SceneObject>("dragon_placeholder"));
            _dragonStatic = _slotScene.BFSearch<SceneObject>("dragon");
            _pipe = _slotScene.BFSearch<SceneObject>("way");
            _pipeDrawOrder = _pipe.DrawOrder;
            _dragonStaticDrawOrder = _dragonStatic.DrawOrder;
            var dragonGrowSoundScene = _sounds.BFSearch<SceneObject>("dragonGrow");
            // The as cast can yield null, which PlayDragonGrowSound checks before playing either
            // sound.
            _dragonGrowlSound = dragonGrowSoundScene.Components.All[0] as BaseSoundSceneObject;
            var dragonBackSoundScene = _sounds.BFSearch<SceneObject>("dragonBack");
            _dragonBackRunSound = dragonBackSoundScene.Components.All[0] as BaseSoundSceneObject;

            // The begin gift and begin free spin states share one handler, which acts only for
            // gift spins; Dispose removes every subscription made here.
            _gameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            _gameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            _gameStateMachine.EndOfFreeSpins.Entered += EndOfFreeSpinsOnEntered;
            _gameStateMachine.Scatter.Exited += ScatterOnExited;
            _gameStateMachine.BeginGiftSpins.ParamedEntering += BeginGiftSpinsOnParamedEntering;
            _gameStateMachine.BeginFreeSpins.ParamedEntering += BeginGiftSpinsOnParamedEntering;

            // These empty actions only send a message when they begin: PopupIsOpened at the start
            // of a dragon sequence and Decelerate near its end.
            _disableControllsAction = new EmptyAction();
            _disableControllsAction.Beginning += () => MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
            _enableControllsAction = new EmptyAction();
            _enableControllsAction.Beginning += () => MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();

            // The lambdas read _iconsRandomizer and the wild managers when the action begins, so
            // creating those at the end of Initialize is enough. Blue picks a way index from 1 to
            // 3 because Next's upper bound is exclusive, red always uses way 1, and both loaded
            // scenes go in at draw order 999.
            _waitBlueDragonAction = new WaitAction();
            _waitBlueDragonAction.Beginning += () => DragonAnimation(_waitBlueDragonAction, DragonsType.Blue, _random.Next(1, 4), 999, _iconsRandomizer.BlueIcons, _animBlueDragonScene, _wildsBlueManager, "blue");
            _waitRedDragonAction = new WaitAction();
            _waitRedDragonAction.Beginning += () => DragonAnimation(_waitRedDragonAction, DragonsType.Red, 1, 999, _iconsRandomizer.RedIcons, _animRedDragonScene, _wildsRedManager, "red");

            _startFreeSpinsAction = new WaitAction();
            _startFreeSpinsAction.Beginning += StartFreeSpinsActionOnBeginning;

            // Bonus and scatter stops pass false, so their sequences leave out the final
            // enable-controls action.
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBonus, false);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopScatter, false);

            // The blue anim scene sits at draw order 1001 and the red one at 1000, both above the
            // run scenes that DragonAnimation adds at 999.
            _dragonsHolder.AddChild(_animBlueDragonScene, 1001);
            _dragonsHolder.AddChild(_animRedDragonScene, 1000);

            _iconsRandomizer = new DragonChaseWildIconsRandomizer();
            CreateWildsManagers();
        }

        private void CreateWildsManagers()
        {
            // Icon 20's action length becomes the wild transform duration. The video sprite of its
            // first child supplies the video name for one shared VideoSceneObject at draw order
            // -1, and both wild managers use that object's player.
            var icon = _iconModel.Icon(20, true);
            var duration = (int)icon.GetAction().Duration;
            var iconVideoSceneObject = (icon.Components.All[0] as SceneObject).Components.All[0] as VideoSpriteSceneObject;
            var windVideoName = iconVideoSceneObject.VideoName;
            var videoSceneObject = new VideoSceneObject(_game, _contentManager)
            {
                VideoName = windVideoName
            };
            videoSceneObject.DrawOrder = -1;
            _slotScene.AddChild(videoSceneObject);
            var activeIconsCount = _slotParams.SlotColumns * _slotParams.SlotColumns;
            _wildsBlueManager = new DragonChaseWildsManager(_game, _contentManager, _iconModel, _animBlueDragonScene, videoSceneObject.VideoPlayer, duration, activeIconsCount);
            _wildsRedManager = new DragonChaseWildsManager(_game, _contentManager, _iconModel, _animRedDragonScene, videoSceneObject.VideoPlayer, duration, activeIconsCount);
        }

        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // With no free spins the mode is 0, which gives the gold state; mode 1 gives blue and
            // also turns the pipe blue, and mode 2 gives double.
            var dragonsMode = current.FreeSpins.Count == 0 ? 0 : current.freeSpinModeId;
            var dragonStateName = _utils.GetDragonStateName(dragonsMode);
            _dragonStatic.PostStateMachineEvent(dragonStateName);
            if (dragonsMode == 1)
            {
                _pipe.PostStateMachineEvent("blue");
            }
        }

        private void ScatterOnExited()
        {
            // Acts only when the response has free spins with a positive mode id and the static
            // dragon is currently in its gold state.
            var currentResponse = _gameStateMachine.Scatter.CurrentResponse;
            var mode = _utils.GetFreeSpinsMode(currentResponse.freeSpinModeId, currentResponse.FreeSpins.Count);
            if (mode == DragonsFreeSpinsMode.None || _dragonStatic.StateMachine.ActiveStates[0].Id != "gold")
            {
                return;
            }

            // GetStartFreeSpinsAction reads and clears this flag on the next stop transition, and
            // then the start free spins scene plays.
            _utils.IsStartFreeDragon = true;
            switch (mode)
            {
                case DragonsFreeSpinsMode.One:
                    _pipe.PostStateMachineEvent("blue");
                    break;
                case DragonsFreeSpinsMode.Double:
                    _dragonStatic.PostStateMachineEvent("double_gold");
                    break;
            }
        }

        private void BeginGiftSpinsOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // Gift spins reset the pipe and the static dragon the same way the end of free spins
            // does.
            if (current.FreeSpins.IsGift)
            {
                EndOfFreeSpinsOnEntered();
            }
        }

        private void EndOfFreeSpinsOnEntered()
        {
            _pipe.PostStateMachineEvent("default");
            _dragonStatic.PostStateMachineEvent("gold");
        }

        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            // DragonMode comes from the shared DragonChaseUtils instance; with no dragon mode,
            // positions from an earlier spin are left as they are.
            if (_utils.DragonMode == DragonsFreeSpinsMode.None)
            {
                return;
            }

            _positions.Clear();
            _iconsRandomizer.Clear();
            // Wild ids are mapped with SlotColumns as the divisor: with 5 columns, id 7 gives row
            // 2 and column 1. Positions whose ViewReels value is 2 are skipped.
            foreach (int wildId in _responseWrapper.SpinResult.wildIconInfo.wildIds)
            {
                var row = wildId % _slotParams.SlotColumns;
                var column = wildId / _slotParams.SlotColumns;
                if (current.ViewReels[row][column] != 2)
                {
                    _positions.Add(new Tuple<int, int, int>(row, column, wildId));
                }
            }
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition, bool isNeedEnableControlls = true)
        {
            // The transition's own animation is captured once and always ends the built sequence;
            // the builder reads the current response and dragon mode when it is invoked, not at
            // setup.
            var currentAnimation = transition.Animation;
            transition.SetLazyAnimation(() =>
            {
                var currentResponse = _gameStateMachine.Scatter.CurrentResponse;
                // Called before the mode check because it also updates _isOrdinarySpinsDragon and
                // consumes IsStartFreeDragon.
                var startFreeSpinsAction = GetStartFreeSpinsAction(currentResponse);
                if (_utils.DragonMode != DragonsFreeSpinsMode.None)
                {
                    // Both waits are re-armed on every build; DragonAnimation sets Skip back to
                    // true only after its last step.
                    _waitBlueDragonAction.Skip = false;
                    _waitRedDragonAction.Skip = false;
                    var actions = new List<AbstractIntervalAction> { _disableControllsAction, startFreeSpinsAction };
                    var wildIds = _positions.Select(t => t.Item3).ToList();
                    // Double mode splits the wild ids between the dragons and queues blue, then
                    // red; One mode hands every id to blue.
                    if (_utils.DragonMode == DragonsFreeSpinsMode.Double)
                    {
                        _iconsRandomizer.Run(wildIds, true);
                        actions.Add(_waitBlueDragonAction);
                        actions.Add(_waitRedDragonAction);
                    }
                    else
                    {
                        _iconsRandomizer.Run(wildIds, false);
                        actions.Add(_waitBlueDragonAction);
                        if (_isOrdinarySpinsDragon)
                        {
                            // When dragons appeared in ordinary spins, an extra action returns the
                            // static dragon to gold after the blue run.
                            var returnedDragonToGoldMode = new EmptyAction();
                            returnedDragonToGoldMode.Beginning += () => _dragonStatic.PostStateMachineEvent("gold");
                            actions.Add(returnedDragonToGoldMode);
                        }
                    }

                    if (isNeedEnableControlls)
                    {
                        actions.Add(_enableControllsAction);
                    }

                    // Order: disable controls, the start free spins action or an empty one, the
                    // dragon waits, the optional gold return, the optional enable-controls action,
                    // and then the transition's original animation.
                    return new SequenceAction(new SequenceAction(actions), currentAnimation);
                }

                // Without dragons, the start free spins scene can still play, wrapped between
                // disabling and enabling controls.
                if (startFreeSpinsAction is WaitAction)
                {
                    return new SequenceAction(_disableControllsAction, startFreeSpinsAction, _enableControllsAction, currentAnimation);
                }

                return currentAnimation;
            });
        }

        /// <summary>
        /// Runs as a wait action's Beginning handler; because it is async void, cancellation ends
        /// it silently in the catch block and Skip stays false.
        /// </summary>
        private async void DragonAnimation(WaitAction waitAction, DragonsType dragonsType, int wayIndex, int drawOrder, IEnumerable<int> positions, SceneObject activeAnimScene, DragonChaseWildsManager dragonChaseWildsManager, string pipeState)
        {
            try
            {
                var loadedScene = await _sceneLoader.StartLoadAsync(dragonsType, wayIndex);

                _dragonsHolder.AddChild(loadedScene, drawOrder);
                // While one dragon runs, the static dragon takes the other colour, or default in
                // One mode. In Double mode the pipe is drawn just above the static dragon, and the
                // loaded scene's head node, if found, is shown.
                var dragonState = dragonsType == DragonsType.Blue ? "red" : "blue";
                // Captured before any state change so that it can be restored at the end.
                var currentState = _dragonStatic.StateMachine.ActiveStates[0].Id;
                switch (_utils.DragonMode)
                {
                    case DragonsFreeSpinsMode.One:
                        dragonState = "default";
                        break;
                    case DragonsFreeSpinsMode.Double:
                        _pipe.DrawOrder = _dragonStaticDrawOrder + 1;
                        var dragonHeadScene = loadedScene.BFSearch<SceneObject>("head");
                        dragonHeadScene?.PostStateMachineEvent("show");
                        break;
                }

                dragonChaseWildsManager.Prepare(positions);
                _dragonsHolder.ApplyPosition(activeAnimScene);
                Utils.SetVisibility(activeAnimScene, true);
                var runIndex = 0;
                _dragonStatic.PostStateMachineEvent(dragonState);
                _pipe.PostStateMachineEvent(pipeState);
                // Step order: run_0 on the loaded scene, then the anim scene is reset and sent
                // run_{wayIndex-1} (way 3 sends run_2), then run_1, then the wilds start with the
                // growl sound, and finally run_2 and run_3.
                await RunDragon(loadedScene, runIndex++);
                activeAnimScene.PostStateMachineEvent("default");
                activeAnimScene.PostStateMachineEvent(string.Format(RUN_PATTERN, wayIndex - 1));
                await RunDragon(loadedScene, runIndex++);
                dragonChaseWildsManager.Run();
                PlayDragonGrowSound(true);
                await RunDragon(loadedScene, runIndex++);

                await RunDragon(loadedScene, runIndex);
                // A blue dragon in ordinary spins and any red dragon reset the pipe. Only the
                // former goes through the blue-to-gold scene; otherwise the captured state returns
                // and the run scene is disposed.
                var isNeedReturnGoldenDragonAfter = dragonsType == DragonsType.Blue && _isOrdinarySpinsDragon;
                if (isNeedReturnGoldenDragonAfter || dragonsType == DragonsType.Red)
                {
                    _pipe.PostStateMachineEvent("default");
                }

                if (isNeedReturnGoldenDragonAfter)
                {
                    await TransformFromBlueToGoldAnimation(loadedScene, currentState);
                }
                else
                {
                    _dragonStatic.PostStateMachineEvent(currentState);
                    _dragonsHolder.RemoveChild(loadedScene, ComponentRemoveMode.Dispose);
                }

                // Undoes the double mode draw order change; Skip is set last, after every awaited
                // step.
                _pipe.DrawOrder = _pipeDrawOrder;
                waitAction.Skip = true;
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Disposes the run scene first, shows the static dragon as blue while the finish scene
        /// plays for its anim duration, and then restores the captured state.
        /// </summary>
        private async Task TransformFromBlueToGoldAnimation(GameComponent loadedScene, FastString currentState)
        {
            _dragonStatic.PostStateMachineEvent("blue");
            _dragonsHolder.RemoveChild(loadedScene, ComponentRemoveMode.Dispose);
            var finishDragonScene = await _sceneLoader.StartLoadAsync(DragonsType.FinishDragon, 1);
            var duration = GetSceneDuration(finishDragonScene);
            _dragonsHolder.AddChild(finishDragonScene);
            await GameTimer.Wait(duration);
            _dragonStatic.PostStateMachineEvent(currentState);
            _dragonsHolder.RemoveChild(finishDragonScene, ComponentRemoveMode.Dispose);
        }

        private static async Task RunDragon(SceneObject loadedScene, int runIndex)
        {
            await loadedScene.PostStateMachineEventAsync(string.Format(RUN_PATTERN, runIndex));
        }

        private AbstractIntervalAction GetStartFreeSpinsAction(SpinResponse currentResponse)
        {
            // Side effect: dragons in ordinary spins are recognised by an active dragon mode
            // together with a negative free spin mode id.
            _isOrdinarySpinsDragon = _utils.DragonMode != DragonsFreeSpinsMode.None && currentResponse.freeSpinModeId < 0;
            AbstractIntervalAction action;
            // The shared start action is returned and re-armed when a scatter flagged a start or
            // when dragons appear in ordinary spins; clearing the flag means a scatter's start
            // plays only once.
            if (_utils.IsStartFreeDragon || _isOrdinarySpinsDragon)
            {
                _utils.IsStartFreeDragon = false;
                action = _startFreeSpinsAction;
                _startFreeSpinsAction.Skip = false;
            }
            else
            {
                action = new EmptyAction();
            }

            return action;
        }

        private async void StartFreeSpinsActionOnBeginning()
        {
            try
            {
                // The mode id is taken as an absolute value so that negative ordinary spin ids
                // still select a scene: -2 gives index 2, and the dragon ends in the double state.
                var freeSpinsModeIndex = Math.Abs(_gameStateMachine.Scatter.CurrentResponse.freeSpinModeId);
                var loadedScene = await _sceneLoader.StartLoadAsync(DragonsType.StartFreeSpins, freeSpinsModeIndex);
                var duration = GetSceneDuration(loadedScene);
                _dragonsHolder.AddChild(loadedScene);
                // The static dragon shows default while the start scene plays for the duration of
                // its anim state.
                _dragonStatic.PostStateMachineEvent("default");
                await GameTimer.Wait(duration);

                var dragonState = _utils.GetDragonStateName(freeSpinsModeIndex);
                _dragonStatic.PostStateMachineEvent(dragonState);
                _dragonsHolder.RemoveChild(loadedScene, ComponentRemoveMode.Dispose);
                _startFreeSpinsAction.Skip = true;
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static int GetSceneDuration(SceneObject loadedScene)
        {
            // Takes the enter action duration of the scene's anim state, truncated to int, as the
            // wait length for one-shot scenes.
            return (int)loadedScene.StateMachine.FindStateById<State>("anim").EnterAction.Duration;
        }

        /// <summary>
        /// Plays the growl and, when asked, the back-run sound after the growl player raises
        /// PlayingFinished, hooked through Utils.SubscribeFireOnceEvent.
        /// </summary>
        private void PlayDragonGrowSound(bool isPlayNextSound)
        {
            if (_dragonGrowlSound != null)
            {
                _dragonGrowlSound.Play();
                if (isPlayNextSound)
                {
                    Action playBackRunSound = () =>
                    {
                        if (_dragonBackRunSound != null)
                        {
                            _dragonBackRunSound.Play();
                        }
                    };
                    Utils.SubscribeFireOnceEvent(handler =>
                    {
                        _dragonGrowlSound.Player.PlayingFinished += handler;
                    }, handler =>
                    {
                        _dragonGrowlSound.Player.PlayingFinished -= handler;
                    }, playBackRunSound);
                }
            }
        }

        /// <summary>
        /// Does nothing when no wild positions were recorded. Otherwise each stopped entity at a
        /// stored row and column gets drawable index 21, both dragon anim scenes are reset and
        /// hidden, and the positions and both wild managers are cleared for the next spin.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            if (_positions.Count > 0)
            {
                foreach (var position in _positions)
                {
                    var entity = _reelEngine.GetStopedEntity(position.Item1, position.Item2);
                    if (entity != null)
                    {
                        Index drawbleIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                        entity.Set(drawbleIndex, 21);
                    }
                }

                _animBlueDragonScene.PostStateMachineEvent("default");
                _animRedDragonScene.PostStateMachineEvent("default");
                Utils.SetVisibility(_animBlueDragonScene, false);
                Utils.SetVisibility(_animRedDragonScene, false);
                _positions.Clear();
                _wildsBlueManager.Clear();
                _wildsRedManager.Clear();
            }
        }

        public override void Dispose()
        {
            // Initialize may not have run, in which case there is nothing to unsubscribe.
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
            _gameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            _gameStateMachine.EndOfFreeSpins.Entered -= EndOfFreeSpinsOnEntered;
            _gameStateMachine.Scatter.Exited -= ScatterOnExited;
            _gameStateMachine.BeginGiftSpins.ParamedEntering -= BeginGiftSpinsOnParamedEntering;
            // The shared handler was added to two states, so it is removed from both.
            _gameStateMachine.BeginFreeSpins.ParamedEntering -= BeginGiftSpinsOnParamedEntering;
            base.Dispose();
        }
    }
}
