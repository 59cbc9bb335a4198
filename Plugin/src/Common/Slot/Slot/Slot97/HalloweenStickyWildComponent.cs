/*
 * Makes wilds sticky during free spins. When MakeRequest exits, ProcessWildIcons turns the spin
 * result's restored icon indexes into reel/line cells. Cells with no sticky entity yet go into
 * _stickyIcons and set _isNeedRun. Run then plays the ordinary wild animation on those cells,
 * waits for its duration and replaces them with sticky wild entities. On free-spin recovery,
 * RecoveryWilds places the entities without animating them. When free spins end, every sticky
 * entity is removed. Load must run before Initialize and Subscribe, because both use the
 * references it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin;
using Plugin.Common.Slot.Events;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenStickyWildComponent : StickyIconComponent, IRunnerComponent
    {
        /// <summary>
        /// Picks the replacement symbols that ProcessWildIcons writes under cells that already hold
        /// a sticky wild.
        /// </summary>
        private readonly System.Random _random = new System.Random();
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly int _stickyIcon;
        private readonly int[] _simpleIcons;
        /// <summary>
        /// Cells showing this icon index keep their value in ViewReels when ProcessWildIcons
        /// rewrites them.
        /// </summary>
        private const int LONG_ICON_INDEX = 14;
        /// <summary>
        /// Supplies the animation duration, the animation played in Run and the sound played there.
        /// </summary>
        private const int ORDINARY_WILD_INDEX = 2;

        private ResponseWrapper _responseWrapper;
        private GameEnvironment _gameEnvironment;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private List<IconIndex> _stickyIcons;
        private IGraphicsSlotParams _slotParams;

        private int _animationDuration;
        /// <summary>
        /// Set by ProcessWildIcons when at least one new sticky cell is found. Cleared by Run and
        /// by RecoveryWilds.
        /// </summary>
        private bool _isNeedRun;

        private SpinResult SpinResponse
        {
            // Falls back to the game response's last spin result whenever SpinResult is null.
            get { return _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult; }
        }

        public HalloweenStickyWildComponent(int stickyIcon, List<int> simpleIcons, HalloweenFreeSpinStateProvider freeSpinStateProvider)
        {
            _stickyIcon = stickyIcon;
            _freeSpinStateProvider = freeSpinStateProvider;
            _simpleIcons = simpleIcons.ToArray();
        }
        #region StickyIcons
        public override void Load(LoadContext context)
        {
            _responseWrapper = context.ResponseWrapper;
            _gameEnvironment = context.GameEnvironment;
            _slotParams = context.SlotParams;
            _gameStateMachine = _gameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public override void Initialize()
        {
            // Duration of the wild's default ("" action) animation, truncated to int. Run waits
            // this long before swapping in the sticky entities.
            _animationDuration = (int)_gameEnvironment.IconModel.Icon(ORDINARY_WILD_INDEX, true).Actions[string.Empty].Duration;
        }

        public override void Subscribe()
        {
            // Recomputes the sticky cells after each request state exits, before Run is asked to
            // animate them.
            _gameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedEntering;
            _gameStateMachine.FreeSpinRecovery.Entered += FreeSpinRecoveryOnParamedEntered;
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
        }
        private void FreeSpinRecoveryOnParamedEntered()
        {
            _stickyIcons = ProcessWildIcons();
            // The recovery transition places the sticky wilds through RecoveryWilds instead of
            // animating them.
            _gameStateMachine.FreeSpinRecoveryToFreeSpin.Animation = new Evtero.Actions.FuncAction(RecoveryWilds, true);
        }
        private void MakeRequestOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            _stickyIcons = ProcessWildIcons();
        }
        private void OnEndFreeSpin()
        {
            _gameEnvironment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }
        public async void Run(Awaiter<bool> awaiter)
        {
            // Clearing the flag first means a repeated Run call does nothing until the next spin
            // flags new cells.
            if (!_isNeedRun)
                return;

            _isNeedRun = false;
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            // Holds the awaiter until Release, after the animation has finished and the entities
            // exist.
            awaiter.AddRef();
            var reelEngine = _gameEnvironment.ReelEngine;
            foreach (var icon in _stickyIcons)
            {
                // Skips cells that gained a sticky entity after the list was built.
                if (IsRunSticky(reelEngine, icon))
                {
                    var entity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                    _gameEnvironment.ReelEngine.StartAnimation(entity, string.Empty);
                }
            }
            var sound = _gameEnvironment.ReelEngine.IconModel.GetIconSound(ORDINARY_WILD_INDEX);
            if (sound != null)
            {
                sound.Play();
            }
            await GameTimer.Wait(_animationDuration);

            foreach (var icon in _stickyIcons)
            {
                if (IsRunSticky(reelEngine, icon))
                {
                    var entity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                    reelEngine.StopAnimation(entity, string.Empty);
                    reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, _stickyIcon);
                }
            }
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            awaiter.Release();
        }
        private static bool IsRunSticky(ReelEngine reelEngine, IconIndex icon)
        {
            // Searches by the icon's DrawableIndex, which ProcessWildIcons sets to _stickyIcon.
            var entity = reelEngine.GetStickyIconEntity(icon.Reel, icon.Line, icon.DrawableIndex);
            return entity == null;
        }
        private void RecoveryWilds()
        {
            foreach (var icon in _stickyIcons)
            {
                if (IsRunSticky(_gameEnvironment.ReelEngine, icon))
                {
                    _gameEnvironment.ReelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, _stickyIcon);
                }
            }
            // Prevents Run from animating wilds that recovery has already placed.
            _isNeedRun = false;
        }
        private List<IconIndex> ProcessWildIcons()
        {
            var stickyIcons = new List<IconIndex>();
            if (SpinResponse.restoredIconsIndexes != null)
            {
                foreach (var index in SpinResponse.restoredIconsIndexes)
                {
                    var reelNum = index % _slotParams.SlotColumns;
                    var lineNum = index / _slotParams.SlotColumns;
                    var stickyIconEntity = _gameEnvironment.ReelEngine.GetStickyIconEntity(reelNum, lineNum, _stickyIcon);
                    if (stickyIconEntity == null)
                    {
                        stickyIcons.Add(new IconIndex(reelNum, lineNum, _stickyIcon, true));
                        _isNeedRun = true;
                    }
                    else if (_gameStateMachine.Stop.CurrentResponse.ViewReels[reelNum][lineNum] != LONG_ICON_INDEX)
                    {
                        // Cell already holds a sticky wild, so the symbol the Stop state shows
                        // there is overwritten with a random entry of _simpleIcons.
                        _gameStateMachine.Stop.CurrentResponse.ViewReels[reelNum][lineNum] = _simpleIcons[_random.Next(_simpleIcons.Length)];
                    }
                }
            }
            return stickyIcons;
        }
        public override void Unsubscribe()
        {
            // Guards against Unsubscribe being called before Load. The provider handler is removed
            // without a guard because the constructor sets that field.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedEntering;
                _gameStateMachine.FreeSpinRecovery.Entered -= FreeSpinRecoveryOnParamedEntered;
            }
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
        }
        #endregion
    }
}
