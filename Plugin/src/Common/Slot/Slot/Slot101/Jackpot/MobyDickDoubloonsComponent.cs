/*
 * Turns a progressive jackpot hit in a spin response into an on-reel doubloon celebration followed
 * by a jackpot popup. When the state machine enters MakeRequest, the response is scanned for a
 * progressive state with checkpoints. The first such state sets the win flag, computes the prize
 * pool and counts the cells holding value 13. As each reel stops, those cells' entities go into a
 * shared grid and start a repeating animation. Run plays a rotation action over the stored cells
 * column by column, stops their animations, awaits the popup and then reports the combined win.
 * Accelerate clears the win and user-stop flags, and StopPressed sets the user-stop flag.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    using System.Collections.Generic;

    internal class MobyDickDoubloonsComponent : EnvironmentComponent, IRunnerComponent, IListener<StopPressed>, IListener<Accelerate>
    {
        #region Fields

        /// <summary>
        /// MakeRequest's ParamedEntered is hooked in ProcessEnvironment and unhooked in
        /// Unsubscribe.
        /// </summary>
        private GameStateMachine<SpinResponse> _gameStateMachine;

        private ReelEngine _reelEngine;

        /// <summary>
        /// On a spin with no jackpot win, this flag keeps OnReelStoped from animating doubloons.
        /// </summary>
        private bool _isByUserStopped;

        private IGraphicsSlotParams _slotParams;

        /// <summary>
        /// Half of icon 17's default action duration, truncated by the int cast (a duration of 1001
        /// gives 500). Run waits this long after each animated column and once more before the
        /// popup.
        /// </summary>
        private int _rotationDelay;

        /// <summary>
        /// Indexed [column, row]. OnReelStoped fills it, Run reads it, and StopEntitiesAnimation
        /// empties it.
        /// </summary>
        private Entity[,] _entities;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Decides whether Run plays the jackpot sequence. It is set only in
        /// MakeRequestOnParamedEntered and cleared only by Accelerate.
        /// </summary>
        private bool _isWin;

        private long _prizePool;

        private int _doubloonCount;

        private SpinResponse _response;

        private Evtero.Content.IContentManager _contentManager;

        private Evtero.Scene.SceneBuilder _sceneBuilder;

        private const string REPEATED_PATTERN = "repeated";

        private SceneObject _slotScene;

        #region Rotation

        /// <summary>
        /// Pairs an icon with its own IconsSceneObject and an ActionActivator that drives the
        /// icon's action stored under the empty-string key. Run fills the scene with positions and
        /// then starts the activator.
        /// </summary>
        private struct RotationInfo
        {
            public readonly SceneObject Icon;
            public readonly IconsSceneObject AnimScene;
            public readonly ActionActivator ActionActivator;

            public RotationInfo(SceneObject icon, SceneObject animHolder)
            {
                Icon = icon;

                AnimScene = new IconsSceneObject(animHolder.Game);
                // Both RotationInfo instances attach their scenes to the same holder, so both draw
                // in the same layer.
                animHolder.AddChild(AnimScene);

                ActionActivator = new ActionActivator(animHolder.Game, icon.Actions[string.Empty]);
            }
        }

        /// <summary>
        /// Run uses the first for even column indexes and the second for odd ones, which alternates
        /// icons 17 and 18.
        /// </summary>
        private RotationInfo _firstRotationInfo;
        private RotationInfo _secondRotationInfo;

        #endregion

        private ISocialService _socialService;

        #endregion

        #region Public methods

        public override void Subscribe()
        {
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        /// <summary>
        /// The null checks cover Unsubscribe running before ProcessEnvironment, which is where both
        /// handlers are attached.
        /// </summary>
        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);

            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
            }

            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= OnReelStoped;
            }
        }

        public override void Load(LoadContext context)
        {
            _slotParams = context.SlotParams;
            // The grid is sized once here, so Load must run before OnReelStoped writes into it.
            _entities = new Entity[_slotParams.SlotColumns, _slotParams.SlotRows];
            _cancellationTokenSource = context.CancellationTokenSource;

            _contentManager = context.ContentManager;
            _sceneBuilder = context.SceneBuilder;

            _slotScene = context.Scene;
            _socialService = context.SocialService;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;

            _reelEngine = environment.ReelEngine;
            _reelEngine.ReelStoped += OnReelStoped;

            // ProcessEnvironment relies on Load having set _slotParams and _slotScene.
            _rotationDelay = (int)(_reelEngine.IconModel.Icon(17).Actions[string.Empty].Duration * 0.5);

            SceneObject animIconHolder = _slotScene.BFSearch<SceneObject>(_slotParams.ResourceConvention.AnimIconHolderName);
            _firstRotationInfo = new RotationInfo(_reelEngine.IconModel.Icon(17), animIconHolder);
            _secondRotationInfo = new RotationInfo(_reelEngine.IconModel.Icon(18), animIconHolder);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The response is stored before the null check, so a null response also clears the one Run
        /// would report.
        /// </summary>
        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            _response = current;

            if (current == null)
            {
                return;
            }

            var states = current.ProgressiveStates;
            if (states != null)
            {
                foreach (var state in states)
                {
                    // Only the first state with a non-null checkpoints list counts, because the
                    // method returns after it. If no state qualifies, _isWin keeps its previous
                    // value.
                    if (state.checkpoints != null)
                    {
                        _isWin = true;

                        double coinsPrizePool = 0;
                        // Missing checkpoint types leave these defaults (multiplier 1, coin pool
                        // 0). Unknown winType values are ignored, and a repeated type keeps its
                        // last value.
                        double multyPlayer = 1;

                        foreach (var checkpoint in state.checkpoints)
                        {
                            switch (checkpoint.winType)
                            {
                                case "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE":
                                    multyPlayer = Convert.ToDouble(checkpoint.value, CultureInfo.InvariantCulture);
                                    break;
                                case "COLLECT_COINS_PRIZE_POOL":
                                    coinsPrizePool = Convert.ToDouble(checkpoint.value, CultureInfo.InvariantCulture);
                                    break;
                            }
                        }

                        // Example: bet 10, 20 lines, multiplier 5 and coin pool 300 give
                        // 10*20*5+300 = 1300. The cast drops any fraction.
                        _prizePool = (long)(current.Bet.Value * current.LinesCount * multyPlayer + coinsPrizePool);

                        // The count is reset first so it reflects only this response. It counts
                        // every visible cell equal to 13 on every reel.
                        _doubloonCount = 0;

                        foreach (List<int> list in current.ViewReels)
                        {
                            foreach (int value in list)
                            {
                                if (13 == value)
                                {
                                    _doubloonCount++;
                                }
                            }
                        }

                        return;
                    }
                }
            }
        }

        private void OnReelStoped(int reelIndex)
        {
            // Чтобы объекты правильно отображались в случае выигрыша, проигрываем анимацию у стопнувшихся объектов
            if (_isWin == false)
            {
                // On a spin with no jackpot win, nothing is animated after a user stop or on the
                // last column. On a winning spin, every reel's doubloons are animated.
                if (_isByUserStopped || reelIndex == _slotParams.SlotColumns - 1)
                {
                    return;
                }
            }

            // The cells come from the Stop state's current response, not from _response.
            List<int> colums = _gameStateMachine.Stop.CurrentResponse.ViewReels[reelIndex];
            for (int i = 0; i < colums.Count; i++)
            {
                if (colums[i] == 13)
                {
                    Entity entity = _reelEngine.GetForceStopedEntity(reelIndex, i);
                    if (entity != null)
                    {
                        _entities[reelIndex, i] = entity;
                        _reelEngine.StartAnimation(entity, REPEATED_PATTERN);
                    }
                }
            }
        }

        /// <summary>
        /// AddRef holds the runner's awaiter until Release, which runs after the popup closes.
        /// Cancellation exceptions from the waits or the popup end the method silently.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            try
            {
                if (_isWin)
                {
                    awaiter.AddRef();

                    // PopupIsOpened goes out before the rotation, and PopupIsClosed is sent only
                    // later, after the popup.
                    MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();

                    for (int rIndex = 0; rIndex < _slotParams.SlotColumns; rIndex++)
                    {
                        // rIndex walks columns and cIndex walks rows, matching the [column, row]
                        // grid.
                        RotationInfo rInfo = rIndex % 2 == 0 ? _firstRotationInfo : _secondRotationInfo;
                        var iconsInfos = new List<IconsInfo>();

                        for (int cIndex = 0; cIndex < _slotParams.SlotRows; cIndex++)
                        {
                            Entity entity = _entities[rIndex, cIndex];
                            if (entity != null)
                            {
                                var componentIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
                                Vector2D position = entity.Get<Vector2D>(componentIndex);

                                iconsInfos.Add(new IconsInfo { Icon = rInfo.Icon, Position = position });
                            }
                        }

                        // Columns without stored doubloons are skipped with no delay.
                        if (iconsInfos.Count > 0)
                        {
                            // Играем Action
                            rInfo.AnimScene.DrawableIcons.Clear();
                            // The activator is ended and the icon list rebuilt before Start, so
                            // each column plays only its own positions.
                            rInfo.ActionActivator.End();

                            foreach ( IconsInfo animIcon in iconsInfos )
                            {
                                rInfo.AnimScene.DrawableIcons.Add(animIcon);    
                            }

                            rInfo.ActionActivator.Start();

                            await GameTimer.Wait(_rotationDelay, _cancellationTokenSource.Token);
                        }
                    }

                    // Пауза перед попапом
                    await GameTimer.Wait(_rotationDelay, _cancellationTokenSource.Token);

                    // On-reel animations are stopped and the grid cleared before the popup
                    // appears.
                    StopEntitiesAnimation();

                    await ShowPopup();

                    awaiter.Release();

                    if (_response != null)
                    {
                        // The reported win adds the jackpot prize pool to the response's own
                        // WinAmount. PopupIsClosed is sent only when no scatter or bonus follows.
                        MachineEnvironment.EventAggregator.SendMessageAsync(new Win(_prizePool + _response.WinAmount));

                        if (!_response.IsScatter && !_response.IsBonus)
                        {
                            MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
                        }
                    }
                }
                else
                {
                    // A spin with no jackpot win still clears any doubloons OnReelStoped animated.
                    StopEntitiesAnimation();
                }
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Builds the popup, initializes it with the doubloon count and prize pool, and sends it
        /// with its sharing text as a ShowNormalEvent. The method returns when the popup's
        /// TaskCompletionSource completes.
        /// </summary>
        private async Task ShowPopup()
        {
            var popup = new MobyDickJackpotPopup(_contentManager, _sceneBuilder, _socialService, _cancellationTokenSource);

            var eventMessage = new ShowNormalEvent(popup.RootSceneObject, popup.TaskCompletionSource, 0.75f, true);
            popup.Init(_doubloonCount, _prizePool);

            eventMessage.SharingMessage = new SharingMessage
            {
                Desription = "I JUST WON A JACKPOT!",
                Title = "First 5 clickers get 1000 coins!",
                TotalWin = _prizePool
            };

            MachineEnvironment.EventAggregator.SendMessage(eventMessage);

            await popup.TaskCompletionSource.Task;
        }

        /// <summary>
        /// Stops each stored entity's animation by the empty-string name and nulls its cell,
        /// leaving the grid empty for the next spin.
        /// </summary>
        private void StopEntitiesAnimation()
        {
            for (int column = 0; column < _slotParams.SlotColumns; column++)
            {
                for (int row = 0; row < _slotParams.SlotRows; row++)
                {
                    if (_entities[column, row] != null)
                    {
                        _reelEngine.StopAnimation(_entities[column, row], string.Empty);
                        _entities[column, row] = null;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Accelerate resets both flags for the next spin, so a stale win from the previous
        /// response is not replayed.
        /// </summary>
        public void Handle(Accelerate message)
        {
            _isByUserStopped = false;
            _isWin = false;
        }

        public void Handle(StopPressed message)
        {
            _isByUserStopped = true;
        }
    }
}
