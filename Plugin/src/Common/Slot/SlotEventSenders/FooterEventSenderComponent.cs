/*
 * Translates game state machine transitions into footer messages on the shared event aggregator.
 * Subscribe calls the base first and then attaches four groups of handlers: reel stop and speed
 * changes, win amounts, free and gift spin counters, and the states that open a popup. Unsubscribe
 * detaches the same four groups, but only when _gameStateMachine is set. Each group is a virtual
 * subscribe and unsubscribe pair, so a subclass can replace a group; overriding one half without
 * the matching other half leaves handlers attached or removes ones that were never added. The
 * handlers read only the current SpinResponse.
 */
using System;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.EventArgs.GiftSpins;
using Evtero.Events;
using static Plugin.Common.Slot.Events.ReelsEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using StopEvents = Plugin.Common.Slot.Events.ReelsEvents.Stop;
namespace Plugin.Common.Slot.SlotEventSenders
{
    class FooterEventSenderComponent : BaseEventSender
    {
        public override void Subscribe()
        {
            base.Subscribe();
            SubscribeReels();
            SubscribeWinAmount();
            SubscribeFreeGiftSpins();
            SubscribeMakeRequest();
        }

        public override void Unsubscribe()
        {
            // If the machine was never set, nothing was attached to it, and skipping the removals
            // avoids a NullReferenceException.
            if (_gameStateMachine != null)
            {
                UnSubscribeReels();
                UnSubscribeFreeGiftSpins();
                UnSubscribeWinAmount();
                UnSubscribeMakeRequest();
            }
        }

        private void SubscribeMakeRequest()
        {
            // The scatter and bonus transitions out of MakeRequest finishing, and the Scatter
            // state itself, all send PopupIsOpened.
            _gameStateMachine.MakeRequestToStopScatter.Finished += SendDisableFooterMessage;
            _gameStateMachine.MakeRequestToStopBonus.Finished += SendDisableFooterMessage;
            _gameStateMachine.Scatter.Entering += SendDisableFooterMessage;
        }
        
        protected virtual void SubscribeFreeGiftSpins()
        {
            _gameStateMachine.FreeSpinRecovery.ParamedEntering += OnFreeSpinRecovery;
            _gameStateMachine.GiftSpinRecovery.ParamedEntering += OnGiftSpinRecovery;
            // The counter is refreshed after every gift or free spin, and again when either begin
            // state exits.
            _gameStateMachine.GiftSpin.ParamedExited += SendUpdateFreeSpinsCount;
            _gameStateMachine.FreeSpin.ParamedExited += SendUpdateFreeSpinsCount;
            _gameStateMachine.BeginGiftSpins.ParamedExited += SendUpdateFreeSpinsCount;
            _gameStateMachine.BeginFreeSpins.ParamedExited += SendUpdateFreeSpinsCount;
        }
        
        protected virtual void SubscribeWinAmount()
        {
            _gameStateMachine.GiftSpin.ParamedExited    += SendWinMessage;
            _gameStateMachine.FreeSpin.ParamedExited    += SendWinMessage;
            _gameStateMachine.RegularSpin.ParamedExited += SendWinMessage;
            // Win is sent both when a spin state exits and when Stop is entered.
            _gameStateMachine.Stop.ParamedEntered       += SendWinMessage;
        }

        protected virtual void SubscribeReels()
        {
            // Stop is sent as each spin state is entered, and also on entering EndOfFreeSpins.
            _gameStateMachine.RegularSpin.Entering += SendStopMessage;
            _gameStateMachine.FreeSpin.Entering    += SendStopMessage;
            _gameStateMachine.GiftSpin.Entering    += SendStopMessage;
            _gameStateMachine.EndOfFreeSpins.Entering += SendStopMessage;

            // Every transition into MakeRequest sends Accelerate, and leaving MakeRequest sends
            // Decelerate, so each request is bracketed by the two messages.
            _gameStateMachine.IdleToMakeRequest.Triggered      += SendAccelerateMessage;
            _gameStateMachine.FreeSpinToMakeRequest.Triggered  += SendAccelerateMessage;
            _gameStateMachine.GiftSpinToMakeRequest.Triggered += SendAccelerateMessage;
            _gameStateMachine.MakeRequest.Exited += SendDeceletateMessage;
        }

        protected virtual void UnSubscribeReels()
        {
            _gameStateMachine.EndOfFreeSpins.Entering -= SendStopMessage;
            _gameStateMachine.RegularSpin.Entering -= SendStopMessage;
            _gameStateMachine.FreeSpin.Entering -= SendStopMessage;
            _gameStateMachine.GiftSpin.Entering -= SendStopMessage;
            
            _gameStateMachine.IdleToMakeRequest.Triggered -= SendAccelerateMessage;
            _gameStateMachine.FreeSpinToMakeRequest.Triggered -= SendAccelerateMessage;
            _gameStateMachine.GiftSpinToMakeRequest.Triggered -= SendAccelerateMessage;
            _gameStateMachine.MakeRequest.Exited -= SendDeceletateMessage;
        }

        protected virtual void UnSubscribeFreeGiftSpins()
        {
            _gameStateMachine.FreeSpinRecovery.ParamedEntering -= OnFreeSpinRecovery;
            _gameStateMachine.GiftSpinRecovery.ParamedEntering -= OnGiftSpinRecovery;
            _gameStateMachine.GiftSpin.ParamedExited -= SendUpdateFreeSpinsCount;
            _gameStateMachine.FreeSpin.ParamedExited -= SendUpdateFreeSpinsCount;
            _gameStateMachine.BeginGiftSpins.ParamedExited -= SendUpdateFreeSpinsCount;
            _gameStateMachine.BeginFreeSpins.ParamedExited -= SendUpdateFreeSpinsCount;
        }

        protected virtual void UnSubscribeWinAmount()
        {
            _gameStateMachine.GiftSpin.ParamedExited -= SendWinMessage;
            _gameStateMachine.FreeSpin.ParamedExited -= SendWinMessage;
            _gameStateMachine.RegularSpin.ParamedExited -= SendWinMessage;
            _gameStateMachine.Stop.ParamedEntered -= SendWinMessage;
        }

        protected virtual void UnSubscribeMakeRequest()
        {
            _gameStateMachine.MakeRequestToStopScatter.Finished -= SendDisableFooterMessage;
            _gameStateMachine.MakeRequestToStopBonus.Finished -= SendDisableFooterMessage;
            _gameStateMachine.Scatter.Entering -= SendDisableFooterMessage;
        }
        
        protected virtual void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            // Sent asynchronously, and carries the current WinAmount together with
            // FreeSpinsAmount.
            MachineEnvironment.EventAggregator
                .SendMessageAsync(new Events.SlotEvents.Win(current.WinAmount, current.FreeSpinsAmount));
        }
        
        private void SendUpdateFreeSpinsCount(SpinResponse current, SpinResponse previous)
        {
            // The multiplier is sent plus one, so a response value of 0 is sent as 1 and a value
            // of 2 as 3.
            MachineEnvironment.EventAggregator
                .SendMessage(new UpdateCount(current.FreeSpins.Count, current.TotalFreeSpins,
                    current.IncreasingFreeSpinMultiplier + 1));
        }
        
        private void OnGiftSpinRecovery(SpinResponse current, SpinResponse previous)
        {
            // The Recovery event is sent before the counter update, in that order.
            MachineEnvironment.EventAggregator.SendMessage(new ReelsEngine.EventArgs.GiftSpins.Recovery());
            MachineEnvironment.EventAggregator
                .SendMessage(new UpdateCount(current.FreeSpins.Count, current.TotalFreeSpins,
                    current.IncreasingFreeSpinMultiplier + 1));
        }
        
        private void OnFreeSpinRecovery(SpinResponse current, SpinResponse previous)
        {
            // Passes the full restored free spin state, including whether the next spin is a gift
            // and the mode id.
            MachineEnvironment.EventAggregator
                .SendMessage(new ReelsEngine.EventArgs.FreeSpins.Recovery(current.IsNextSpinWillBeGift, current.CurrentFreeSpins,
                    current.TotalFreeSpins, current.FreeSpinsAmount, current.freeSpinModeId, current.IncreasingFreeSpinMultiplier));
            MachineEnvironment.EventAggregator.SendMessage(
                new UpdateCount(current.FreeSpins.Count, current.TotalFreeSpins,
                    current.IncreasingFreeSpinMultiplier + 1));
        }
        
        protected virtual void SendStopMessage()
        {
            MachineEnvironment.EventAggregator.SendMessage<StopEvents>();
        }

        protected virtual void SendAccelerateMessage(Event e)
        {
            MachineEnvironment.EventAggregator.SendMessage<Accelerate>();
        }

        protected virtual void SendDeceletateMessage()
        {
            // Unlike Accelerate, which is sent synchronously, Decelerate goes through
            // SendMessageAsync.
            MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
        }

        private void SendDisableFooterMessage()
        {
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
        }
    }
}
