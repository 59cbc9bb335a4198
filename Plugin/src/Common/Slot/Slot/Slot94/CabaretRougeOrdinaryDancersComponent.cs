/*
 * Ordinary variant of the dancer, using icon 12 and the first wild scene; a dancer appears only
 * when the whole last reel is this icon. The walk is added to the idle and gift-spin request
 * transitions. Respins are restored on init or from a Restored message, and a spin then starts on
 * its own once the slot starts or free spins end to idle.
 */
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Events;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeOrdinaryDancersComponent : CabaretRougeBaseDancersComponent,
                                                 IListener<CabaretRougeRespins.Restored>
    {
        protected override int PathIndex { get { return 1; } }
        protected override int IconIndex { get { return 12; } }
        /// <summary>
        /// Set by IsRecoveryRespins. OnSlotStarted spins while it is true, and the
        /// end-of-free-spins handler spins once and clears it.
        /// </summary>
        private bool _isRecoveryRespins;

        protected override bool IsNeedRun(List<int> lastReel)
        {
            return lastReel.Count(icon => icon == IconIndex) == lastReel.Count;
        }

        public override void Initialize()
        {
            AddAnimation(_gameStateMachine.IdleToMakeRequest);
            AddAnimation(_gameStateMachine.GiftSpinToMakeRequest);
            _gameStateMachine.Scatter.Entering += ScatterOnEntering;
            _gameStateMachine.EndFreeSpinToIdle.Triggered += EndFreeSpinToIdleOnTriggered;
            _gameStateMachine.IdleToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _gameStateMachine.GiftSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
        }

        private void EndFreeSpinToIdleOnTriggered(Event @event)
        {
            if (_isRecoveryRespins)
            {
                _isRecoveryRespins = false;
                _gameStateMachine.DoSpin();
            }
        }

        /// <summary>
        /// On entering scatter, each reel recorded by the reference object is redrawn with this
        /// component's own index, clearing the reference object on each call; the record is then
        /// emptied.
        /// </summary>
        private void ScatterOnEntering()
        {
            foreach (var i in _referenceObject.ReelIndexes)
            {
                ApplayShift(true, i);
            }
            _referenceObject.ReelIndexes.Clear();
        }

        protected override bool IsRecoveryRespins(List<List<int>> viewReels)
        {
            _isRecoveryRespins = base.IsRecoveryRespins(viewReels);
            return _isRecoveryRespins;
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            if (_isRecoveryRespins)
            {
                _gameStateMachine.DoSpin();
            }
        }

        /// <summary>
        /// base.Run returns at its first await, so this check can run while the appearance is still
        /// playing. It redraws reel 0 without clearing the reference object.
        /// </summary>
        public override void Run(Awaiter<bool> awaiter)
        {
            base.Run(awaiter);
            if (_gameStateMachine.Stop.CurrentResponse.ReSpinCount == 0 && _referenceObject.IsNeedTransform)
            {
                ApplayShift(true, 0, false);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_gameStateMachine != null)
            {
                _gameStateMachine.EndFreeSpinToIdle.Triggered -= EndFreeSpinToIdleOnTriggered;
                _gameStateMachine.Scatter.Entering -= ScatterOnEntering;
                _gameStateMachine.IdleToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
                _gameStateMachine.GiftSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
            }
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        /// <summary>
        /// Restored reels go through the same check as init, so a restore also sets the recovery
        /// flag.
        /// </summary>
        public void Handle(CabaretRougeRespins.Restored message)
        {
            IsRecoveryRespins(message.ViewReels);
        }
    }
}
