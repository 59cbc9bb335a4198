/*
 * Plays the cloner respin feature on the slot. After a spin with win lines, Run queues a sequence
 * that shows the line wins, asks the server for a respin, and then plays the cloning animation. In
 * that animation the cloner icon in column 2 throws a flying copy of each cloned symbol onto its
 * target cell. Targets are kept in _cloningPositions: UpdateCloningPositions fills them by
 * comparing the respin reels with the stop response reels, and the animation reads and clears
 * them. Recovery of an interrupted respin enters through the RespinRecovery state and replays the
 * same animation. Load must run before Initialize, which uses the requestor and the scenes that
 * Load sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Slot.Slot83.Respin;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using XLog;
using GameSession = Slots.Common.GameSession;

namespace Plugin.Common.Slot.Slot.Slot83
{
    /// <summary>
    /// Works as a runner component: Run takes an awaiter, holds a reference on it and releases it
    /// when its queued sequence finishes.
    /// </summary>
    class MagicShowIconsCloningComponent : SlotComponent, IRunnerComponent
    {
        private MagicShowGameStateMachine<SpinResponse> _gameStateMachine;
        private BaseReelsGame _reelsGame;
        private MagicShowRespinRequestor _respinRequestor;
        private MagicShowUtils _utils;
        private WaitAction _currentAnimation;
        private GameEnvironment _gameEnvironment;
        private IIconModel _iconModel;
        private ReelEngine _reelEngine;
        private GameSession _gameSession;
        private SceneObject _sounds;

        /// <summary>
        /// _iconsOffset is the icons holder position and turns reel entity coordinates into slot
        /// scene coordinates. _iconsCenterOffset is half the slot_start size and moves a cell
        /// position to its centre. _manOffset is the drop placeholder's position inside the cloner
        /// icon.
        /// </summary>
        private Vector2D _iconsOffset, _iconsCenterOffset, _manOffset;
        private SceneObject _slotScene, _flyItem, _boomObject, _glowBg;
        /// <summary>
        /// Component indexes are resolved once in Initialize, to read an entity position and to set
        /// the symbol it draws; drawing -1 hides the entity.
        /// </summary>
        private Index _positionIndex, _drawIdx;
        /// <summary>
        /// Action lengths are read once from icon actions in Initialize and used as GameTimer wait
        /// times.
        /// </summary>
        private int _cloningAnimIconDuration;
        private int _drop0Duration;
        private int _drop1Duration;
        private int _finalManDuration;

        /// <summary>
        /// Filled with GetFlyItemIndex: an index of 5 gives "fly_5" and "boom_5", and an unlisted
        /// index gives "fly_0".
        /// </summary>
        private const string FLY_PATTERN = "fly_{0}";
        private const string BOOM_PATTERN = "boom_{0}";
        /// <summary>
        /// The cloner entity is looked up only in this zero-based column.
        /// </summary>
        private const int CLONER_COLUMN = 2;

        /// <summary>
        /// Each tuple is (column, row, symbol to draw). Run clears the list before a new request,
        /// UpdateCloningPositions fills it, and the animation clears it after the final man
        /// animation.
        /// </summary>
        private List<Tuple<int, int, int>> _cloningPositions = new List<Tuple<int, int, int>>();

        private AbstractCheatArea _cheatArea;

        //Sounds
        private SceneObject _bgSound;
        private SceneObject _throwIconSound;
        private SceneObject _transferIconSound;
        private SceneObject _applauseScene;
        private SceneObject _fsBgSound;
        private SceneObject _gameScene;

        private CancellationTokenSource _cancellationTokenSource;

        private MagicShowActionPlanBuilder _actionPlanBuilder;
        private ActionActivator _actionActivator;

        /// <summary>
        /// Holds the latest respin, or the recovery respin; its WinAmount is copied into the stop
        /// response when the animation ends.
        /// </summary>
        public SpinResponse Respin { get; private set; }

        public override void Load(LoadContext context)
        {
            _gameScene = context.GameScene;
            _sounds = context.SoundsScene;
            _gameSession = context.GameSession;
            _slotScene = context.Scene;
            _gameEnvironment = context.GameEnvironment;
            _reelsGame = context.ReelsGame;

            // The same source is given to the requestor, so one cancel stops both the server
            // request and the animation awaits.
            _cancellationTokenSource = context.CancellationTokenSource;

            _respinRequestor = new MagicShowRespinRequestor(
                context.RequestFacade,
                context.GameService,
                context.GameInfo,
                context.GameEnvironment.ResponseConverter,
                _cancellationTokenSource);
        }

        public override void Initialize()
        {
            // The cheat area is switched off while the cloning animation plays and switched back
            // on when it completes.
            _cheatArea = MachineEnvironment.CheatArea;

            _respinRequestor.Initialize(MachineEnvironment.BetManager);

            // Initializing of state machine.
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine
                <MagicShowGameStateMachine<SpinResponse>>();
            // Both handlers are removed again in Unsubscribe.
            _gameStateMachine.InitGame.Entering += InitGameOnEntering;
            _gameStateMachine.RespinRecovery.Entered += RespinRecoveryOnParamedEntered;

            // Utils.
            _utils = MagicShowUtils.Create();

            // Logic entry-point.
            _currentAnimation = new WaitAction();
            // The wait action is the entry point: when a sequence reaches it, Beginning starts the
            // async animation. Skip is false while it plays and is set true on completion.
            _currentAnimation.Beginning += CurrentAnimationOnBeginning;

            _iconModel = _gameEnvironment.IconModel;
            _reelEngine = _reelsGame.ReelEngine;

            // Preparing animation durations.
            var man = _iconModel.Icon(15);
            // Icon model entry 15 supplies the drop placeholder offset and the drop_0, drop_2 and
            // final_anim lengths. Note that _drop1Duration reads the drop_2 action.
            _manOffset = man.BFSearch<SceneObject>(new FastString("drop_man_placeholder")).Model.Position;
            _drop0Duration = (int)man.Actions[new FastString("drop_0")].Duration;
            _drop1Duration = (int)man.Actions[new FastString("drop_2")].Duration;
            _finalManDuration = (int)man.Actions[new FastString("final_anim")].Duration;

            var clone = _iconModel.Icon((int)RegularSymbol.TheCloner);
            // The cloner's idle length is how long StartCloningAnimation keeps the glow shown.
            _cloningAnimIconDuration = (int)clone.Actions[AbstractAnimatedView.IdleAction].Duration;

            // Preparing offsets.
            var slotIconHolder = _slotScene.BFSearch<SceneObject>(new FastString("icons_holder"));
            _iconsOffset = slotIconHolder.Model.Position;
            _flyItem = _slotScene.BFSearch<SceneObject>(new FastString("fly_object"));
            _boomObject = _slotScene.BFSearch<SceneObject>(new FastString("final_boom"));
            var iconsBgSize = slotIconHolder.BFSearch<SceneObject>(new FastString("slot_start")).Model.Size;
            // For a slot_start of 500 by 300 this gives (250, 150), the centre of a cell measured
            // from its corner.
            _iconsCenterOffset = new Vector2D(iconsBgSize.Width * 0.5f, iconsBgSize.Height * 0.5f);

            _glowBg = _slotScene.BFSearch<SceneObject>(new FastString("glow_bg"));

            _positionIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            //Sounds
            _bgSound = _sounds.BFSearch<SceneObject>(new FastString("mgsh_bg_sound"));
            _throwIconSound = _sounds.BFSearch<SceneObject>(new FastString("throw_icon_sound"));
            _transferIconSound = _sounds.BFSearch<SceneObject>(new FastString("icon_transf"));
            _fsBgSound = _sounds.BFSearch<SceneObject>(new FastString("fs_sound"));

            _actionPlanBuilder = _gameEnvironment.GetActionPlanBuilder<MagicShowActionPlanBuilder>();

            _actionActivator = new ActionActivator(_slotScene.Game);
        }

        private void InitGameOnEntering()
        {
            // The applause object is resolved on InitGame entering, not in Initialize. The
            // animation uses it near its end.
            _applauseScene = _gameScene.BFSearch<SceneObject>(new FastString("applause"));
        }

        private void PlaySound(SceneObject sceneObject)
        {
            // Default is posted before on, so the sound machine is returned to default and then
            // turned on. StopSound posts only default.
            sceneObject.PostStateMachineEvent("default");
            sceneObject.PostStateMachineEvent("on");
        }

        private void StopSound(SceneObject sceneObject)
        {
            sceneObject.PostStateMachineEvent("default");
        }

        /// <summary>
        ///  Main respin animation.
        /// </summary>
        private async void CurrentAnimationOnBeginning()
        {
            // Cancellation exceptions end the animation silently. Each await below is followed by
            // a token check, so a cancel stops the sequence at that point and skips the restoring
            // steps at the end.
            try
            {
                var token = _cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                    return;

                _currentAnimation.Skip = false;

                PlaySound(_bgSound);
                EnableCheatArea(false);

                bool isStoppedFsBgSound = false;

                // If the free-spin music is playing it is silenced for the animation, and the flag
                // restores it near the end.
                if (_fsBgSound.StateMachine.ActiveStates[0].Id == new FastString("on"))
                {
                    isStoppedFsBgSound = true;
                    _fsBgSound.PostStateMachineEvent("default");
                }

                // A win of 0 clears the shown win before the respin plays; the respin win is sent
                // at the end.
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(0));

                // Pick-up man.
                var man = _reelEngine.GetStopedEntity(CLONER_COLUMN, GetRowIndex());
                // The cloner is the stopped entity in column 2 at the row found by GetRowIndex.
                if (man == null)
                    return;

                await StartCloningAnimation();

                // Return;
                token = _cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                    return;

                // Back off clone icon.
                man.Set(_drawIdx, (int)RegularSymbol.Wild);

                // For each target in turn: the fly item starts at the cloner, which plays drop_0.
                // After drop_0's length, drop_2 starts with its own timer while the fly item
                // travels a Bezier curve to the target cell centre. The target is then hidden, the
                // boom plays, and once both timers end the target draws the cloned symbol.
                var manPosition = man.Get<Vector2D>(_positionIndex);
                for (int i = 0; i < _cloningPositions.Count; ++i)
                {
                    var iconInfo = _cloningPositions[i];
                    SetPosition(_flyItem, manPosition);

                    _reelEngine.StopAnimation(man, new FastString("static_anim"));
                    _reelEngine.StartAnimation(man, new FastString("drop_0"));

                    var clonedEntity = _reelEngine.GetStopedEntity(iconInfo.Item1, iconInfo.Item2);

                    if (clonedEntity == null || _cancellationTokenSource.Token.IsCancellationRequested)
                        return;

                    var entityPosition = clonedEntity.Get<Vector2D>(_positionIndex);
                    var endPosition = entityPosition + _iconsOffset + _iconsCenterOffset;
                    var startPosition = _flyItem.Model.Position;
                    // The control point is midway in x at y 0, which bends the path toward y 0.
                    // Start (100, 400) and end (500, 300) give a control point of (300, 0).
                    var middlePosition = new Vector2D((startPosition.X + endPosition.X) * 0.5f, 0);

                    await GameTimer.Wait(_drop0Duration, _cancellationTokenSource.Token);

                    // Return;
                    token = _cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                        return;

                    // The drop_2 timer starts before the flight, so its length overlaps the flight
                    // and the boom instead of following them.
                    var manAnimation = GameTimer.Wait(_drop1Duration, _cancellationTokenSource.Token);

                    _reelEngine.StopAnimation(man, new FastString("drop_0"));
                    _reelEngine.StartAnimation(man, new FastString("drop_2"));

                    PlaySound(_throwIconSound);
                    // The fly state's length becomes the flight time.
                    var time = SetFlyItemSkin(iconInfo.Item1, iconInfo.Item3);

                    await ActionHelpers.QuadraticBezierMoveAsync(_flyItem, time, startPosition, middlePosition, endPosition);

                    // Return;
                    token = _cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                        return;

                    // The target stays hidden while the boom plays and is drawn with the cloned
                    // symbol at the end of the iteration.
                    clonedEntity.Set(_drawIdx, -1);
                    _flyItem.PostStateMachineEvent("default");
                    // The boom is started without being awaited; it is awaited after the man's
                    // timer, so the two run at the same time.
                    var boomAnimationTask = BoomAnimation(endPosition, iconInfo.Item3);

                    await manAnimation;

                    // Return;
                    token = _cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                        return;

                    _reelEngine.StopAnimation(man, new FastString("drop_2"));
                    _reelEngine.StartAnimation(man, new FastString("static_anim"));

                    await boomAnimationTask;

                    // Return;
                    token = _cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                        return;

                    clonedEntity.Set(_drawIdx, iconInfo.Item3);
                }

                // Return;
                token = _cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                    return;

                _reelEngine.StopAnimation(man, new FastString("static_anim"));
                _reelEngine.StartAnimation(man, new FastString("final_anim"));
                // This wait has no token; the check after it catches a cancel.
                await GameTimer.Wait(_finalManDuration);

                // Return;
                token = _cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                    return;

                _reelEngine.StopAnimation(man, new FastString("final_anim"));
                // Clearing here means a later animation with no new UpdateCloningPositions throws
                // nothing.
                _cloningPositions.Clear();

                _applauseScene.PostStateMachineEvent("off");
                // Applause is turned off first so that the awaited on event plays it from the
                // start.
                await _applauseScene.PostStateMachineEventAsync("on");

                // Return;
                token = _cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                    return;

                // Make clone icon visible.
                man.Set(_drawIdx, (int)RegularSymbol.TheCloner);
                // The cheat area is switched on again, to match the switch-off at the start.
                EnableCheatArea(true);
                
                StopSound(_bgSound);
                if (isStoppedFsBgSound)
                    _fsBgSound.PostStateMachineEvent("on");   

                // Mark as completed.
                _currentAnimation.Skip = true;

                // A live respin already showed the balance less the respin win in Run; this sends
                // the full balance. Recovery skips it.
                if (_utils.RecoveryRespin == null)
                {
                    UserStausEventModel.Aggregator.SendMessageAsync(new UserStatusMessage(_gameSession.serverBalance.Balance));
                }
                // The respin win replaces the stop response's win, so later steps read the respin
                // total.
                _gameStateMachine.Stop.CurrentResponse.WinAmount = Respin.WinAmount; 

                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(Respin.WinAmount));
                
                // Resetting here means a later argument-free UpdateCloningPositions does not reuse
                // this recovery respin.
                _utils.ResetRecoveryRespin();
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {           
            }
        }

        private async Task StartCloningAnimation()
        {
            // Shows the cloner symbol with its default animation and the glow for the idle length,
            // then stops both.
            var man = _reelEngine.GetStopedEntity(CLONER_COLUMN, GetRowIndex());
            if (man == null)
                return;

            man.Set(_drawIdx, (int)RegularSymbol.TheCloner);
            _reelEngine.StartAnimation(man,FastString.Default);
            _glowBg.PostStateMachineEvent("show");
            await GameTimer.Wait(_cloningAnimIconDuration);

            var token = _cancellationTokenSource.Token;
            if (token.IsCancellationRequested)
                return;

            _reelEngine.StopAnimation(man, FastString.Default);
            _glowBg.PostStateMachineEvent("default");
        }

        private int GetRowIndex()
        {
            // Scans column 2 top down for the first Wild or TheCloner and falls back to row 0. A
            // column of [3, 7, Wild] gives 2.
            var columnData = _gameStateMachine.Stop.CurrentResponse.ViewReels[CLONER_COLUMN];
            int rowIndex = 0;
            for (int i = 0; i < columnData.Count; ++i)
            {
                if (columnData[i] == (int)RegularSymbol.Wild || 
                    columnData[i] == (int)RegularSymbol.TheCloner)
                {
                    rowIndex = i;
                    break;
                }
            }

            return rowIndex;
        }

        /// <summary>
        /// Returns main respin animation.
        /// </summary>
        public AbstractIntervalAction Animation { get { return _currentAnimation; } }

        /// <summary>
        /// Sends request to server and stores the received respin.
        /// </summary>
        public async Task RespinRequest()
        {
            var response = await _respinRequestor.DoRespinRequest();
            // A null response clears IsRunCloning. Otherwise the targets are refreshed only when
            // IsNeedRunCloning says so; if not, the list stays as Run cleared it, and the count
            // check in Run sees zero.
            if (response == null)
            {
                _utils.IsRunCloning = false;
            }
            else
            {
                Respin = response;
                if (MagicShowUtils.IsNeedRunCloning(response))
                    UpdateCloningPositions(response);
            }
        }

        public void UpdateCloningPositions(SpinResponse response = null)
        {
            // With no argument, falls back to the recovery respin kept in the utils. Respin is
            // overwritten in both cases.
            Respin = response ?? _utils.RecoveryRespin;

            // Targets come from comparing the respin reels with the reels of the current stop
            // response.
            _cloningPositions = _respinRequestor.GetCloningPotitions(Respin.ViewReels, _gameStateMachine.Stop.CurrentResponse.ViewReels);
        }

        private void SetPosition(SceneObject item, Vector2D position)
        {
            // Places the item at the cloner's position, moved into scene coordinates and then onto
            // the drop placeholder.
            item.Model.Position = position + _iconsOffset + _manOffset;
        }

        private async Task BoomAnimation(Vector2D position, int index)
        {
            PlaySound(_transferIconSound);

            _boomObject.Model.Position = position;
            var flyIndex = GetFlyItemIndex(index);
            var boomState = string.Format(BOOM_PATTERN, flyIndex);

            _boomObject.PostStateMachineEvent("default");

            // Waits only 70% of the boom state's length, so 1000 becomes 700; the rest of the boom
            // plays while the loop goes on.
            int time = (int)(_boomObject.FindStateDuration(boomState) * 0.7f);
            _boomObject.PostStateMachineEvent(boomState);

            await GameTimer.Wait(time);
        }

        private int SetFlyItemSkin(int columnIndex, int iconIndex)
        {
            var flyIndex = GetFlyItemIndex(iconIndex);
            var flyState = string.Format(FLY_PATTERN, flyIndex);

            // The flipped state is used only for targets right of the cloner and only for a listed
            // fly item; index 0 is never flipped.
            if(columnIndex > CLONER_COLUMN && flyIndex > 0)
                flyState += "_flip";

            int time = (int)_flyItem.FindStateDuration(flyState);

            _flyItem.PostStateMachineEvent("default");
            _flyItem.PostStateMachineEvent(flyState);

            return time;
        }

        private static int GetFlyItemIndex(int iconIndex)
        {
            // The icon index is shifted by one and kept only if it is in FLY_ITEM_INDEXES. Icon 4
            // gives 5 if 5 is listed, else 0.
            int iconId = iconIndex + 1;
            if (!MagicShowConstats.FLY_ITEM_INDEXES.Contains(iconId))
                iconId = 0;

            return iconId;
        }
        /// <summary>
        /// Awaits for a new respin and updates reels view.
        /// </summary>
        /// <param name="awaiter">Awaiter object to signal that action is completed.</param>
        public void Run(Awaiter<bool> awaiter)
        {
            // With IsRunCloning false, nothing is queued and the awaiter gets no reference.
            if (!_utils.IsRunCloning)
                return;

            var spinResponse = _gameStateMachine.Stop.CurrentResponse;
            
            // Only a spin with win lines starts the cloning sequence; any other spin clears
            // IsRunCloning at the end of the method.
            if(spinResponse != null && spinResponse.WinLines != null && spinResponse.WinLines.Count > 0)
            {   
                // The reference is released by the sequence's Done event, so the caller waits for
                // the whole sequence.
                awaiter.AddRef();

                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());

                EnableCheatArea(false);

                // Cleared so that the count check after the request sees only this respin's
                // targets.
                _cloningPositions.Clear();

                var actions = new List<AbstractIntervalAction>();
                // Sequence order: popup opened, twink, win lines, clearing of the lines, respin
                // request, cloning animation, then, in some cases, popup closed.
                actions.Add(new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>()));
                actions.Add(_utils.TwinkAction);
                var winAction = _actionPlanBuilder.BuildCustomLinesAnimation(spinResponse.WinLines, spinResponse.ViewReels);
                actions.Add(winAction);
                actions.Add(ActionPlans.Line.ClearLines(_gameEnvironment.LineRenderObject));
                actions.Add(new FuncAction(async () =>
                {
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                        return;

                    await RespinRequest();

                    // Return;
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                        return;

                    // The shown balance leaves out the respin win until the animation ends: a
                    // balance of 1000 with a win of 50 shows 950.
                    UserStausEventModel.Aggregator.SendMessageAsync(new UserStatusMessage(_gameSession.serverBalance.Balance - (Respin?.WinAmount ?? 0)));

                    // When cloning happens, one free spin is used. When the count is then 0, for
                    // example 1 going to 0, the respin win is added to FreeSpinsAmount.
                    if (_cloningPositions.Count > 0)
                    {
                        if (spinResponse.FreeSpins.Count > 0)
                            --spinResponse.FreeSpins.Count;

                        if (spinResponse.FreeSpins.Count == 0)
                            spinResponse.FreeSpinsAmount += Respin.WinAmount;
                    }
                }));

                actions.Add(_currentAnimation);

                // Popup closed is queued only when the spin is not one with a free-spin count of
                // 1, a bonus, a scatter or the start of free spins.
                if (spinResponse.FreeSpins.Count != 1 && !spinResponse.IsBonus && !spinResponse.IsScatter && !spinResponse.FreeSpins.IsBegin)
                {
                    actions.Add(new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>()));
                }

                var action = new SequenceAction(actions);

                // Ties the awaiter release to the end of the whole sequence.
                action.Done += awaiter.Release;
                _actionActivator.Action = action;
                _actionActivator.Start();

                return;
            }

            _utils.IsRunCloning = false;
        }

        private void RespinRecoveryOnParamedEntered()
        {
            // Recovery rebuilds the targets from the stored recovery respin, then replays the
            // cloning animation followed by popup closed.
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();

            UpdateCloningPositions();

            var actions = new List<AbstractIntervalAction>();
            actions.Add(Animation);
            actions.Add(new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>()));

            // With no free spins, the state machine is resumed after the animation, and the
            // regular line animation is handed to MagicShowRespinToIdle. With free spins, the
            // custom win lines play and are cleared before resuming.
            if (_gameStateMachine.InitGame.CurrentResponse.TotalFreeSpins == 0)
            {
                actions.Add(new FuncAction(() => _gameStateMachine.Resume()));
                var winActions = _actionPlanBuilder.BuildRegularLineAnimation(
                    Respin.WinLines,
                    Respin.ViewReels,
                    _reelsGame.GameConfig.RegularSpinConfig,
                    _gameEnvironment.RegularSpinSoundModel);
                
                StartRestoreActions(actions);
                _gameStateMachine.MagicShowRespinToIdle.Animation = winActions;
                return;
            }

            {
                var winAction = _actionPlanBuilder.BuildCustomLinesAnimation(
                    Respin.WinLines,
                    Respin.ViewReels);
                actions.Add(winAction);
                actions.Add(ActionPlans.Line.ClearLines(_gameEnvironment.LineRenderObject));
                actions.Add(new FuncAction(() => _gameStateMachine.Resume()));
            }

            StartRestoreActions(actions);
        }

        private void StartRestoreActions(List<AbstractIntervalAction> actions)
        {
            // Unlike Run, this sequence has no awaiter attached.
            var action = new SequenceAction(actions);
            _actionActivator.Action = action;
            _actionActivator.Start();
        }

        private void EnableCheatArea(bool enable)
        {
            // Touch and activity are switched together so the area can neither be touched nor act
            // while the animation plays.
            _cheatArea.IsTouchable = enable;
            _cheatArea.Active = enable;
        }

        public override void Unsubscribe()
        {
            // If Initialize never ran, the state machine is null and there is nothing to remove.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.RespinRecovery.Entered -= RespinRecoveryOnParamedEntered;
                _gameStateMachine.InitGame.Entering -= InitGameOnEntering;
            }
        }
    }
}
