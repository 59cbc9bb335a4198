/*
 * Opens the start and end free spin popups when the state machine enters the Scatter or
 * EndOfFreeSpins state, and resumes the machine only after the popup's awaiter completes. Handlers
 * are attached in Initialize and detached in Unload before base.Unload runs. Each popup handler
 * makes an Awaiter, takes one reference on it, and sends it inside a Start or End message. It then
 * awaits that Awaiter before calling Resume, so the machine moves on only once the awaiter
 * completes.
 */
using System;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.SlotEventSenders
{
    class PopupEventSenderComponent : BaseEventSender
    {
        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.Scatter.ParamedEntered += ScatterOnParamedEntered;
            _gameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndFreeSpinPopup;
        }

        public override void Unload(Slot.LoadContext context)
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.Scatter.ParamedEntered -= ScatterOnParamedEntered;
                _gameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndFreeSpinPopup;
            }

            base.Unload(context);
        }

        private void ScatterOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Mini-game scatters open no popup, and a null previous is excluded because
            // OnStartFreeSpinPopup reads previous directly.
            if (current.ScatterType != "MINI_GAME" && previous != null)
            {
                OnStartFreeSpinPopup(current, previous);
            }
        }

        protected virtual async void OnEndFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            var awaiter = new Awaiter();
            // The reference is taken before the message is sent, so the awaiter is already held
            // when a receiver gets it.
            awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(new End(awaiter, current.FreeSpinsAmount, current.TotalFreeSpins, current.freeSpinModeId));
            await awaiter;
            _gameStateMachine.Resume();
        }

        protected virtual async void OnStartFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            var awaiter = new Awaiter();
            awaiter.AddRef();
            var freeSpinQuantity = CalculateFreeSpinsQuantity(current, previous);
            // Shows 0 when the previous spin was a gift whose count equals giftFreeSpins, for
            // example 5 gift spins out of 5; otherwise it shows previous.CurrentFreeSpins.
            var freepsinCount = previous.FreeSpins.IsGift && previous.FreeSpins.Count == previous.giftFreeSpins ? 0 : previous.CurrentFreeSpins;
            MachineEnvironment.EventAggregator.SendMessage(
                new Start(awaiter, freepsinCount, current.TotalFreeSpins, freeSpinQuantity,
                    current.freeSpinModeId));
            await awaiter;
            _gameStateMachine.Resume();
        }

        protected virtual int CalculateFreeSpinsQuantity(SpinResponse current, SpinResponse previous)
        {
            var freeSpinCount = 0;

            // A null previous counts as zero spins, so a first response with 4 free spins gives a
            // diff of 4.
            var lastFreeSpinCount = previous == null ? 0 : previous.FreeSpins.Count;
            var diff = current.FreeSpins.Count - lastFreeSpinCount;
    
            // A diff of 0 or 1 yields 0; for example, going from 3 to 8 spins gives 5, or 6 when
            // TotalFreeSpins exceeds 8.
            if (diff > 1)
            {
                freeSpinCount = current.TotalFreeSpins > current.FreeSpins.Count ? diff + 1 : diff;
            }
            return freeSpinCount;
        }
    }
}
