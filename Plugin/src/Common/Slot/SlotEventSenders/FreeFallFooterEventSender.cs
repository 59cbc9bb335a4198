/*
 * Footer sender for a free-fall game, built on FooterEventSenderComponent. Its win messages carry
 * CollapsingWinAmount instead of WinAmount. In place of the base stop, accelerate and decelerate
 * wiring it sends a single Accelerate when MakeRequest is entered. It also reports the win when
 * the respin recovery state exits, which requires the state machine to be a
 * FreeFallGameStateMachine<SpinResponse>; any other machine makes the cast throw
 * InvalidCastException.
 */
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.Slot.Slot57;

namespace Plugin.Common.Slot.SlotEventSenders
{
    class FreeFallFooterEventSender : FooterEventSenderComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            ((FreeFallGameStateMachine<SpinResponse>) _gameStateMachine).RespinRecovery.ParamedExited += SendWinAmountMessage;
        }

        public override void Unsubscribe()
        {
            // Base removal runs first and is guarded by its own null check; the cast below needs
            // the same guard.
            base.Unsubscribe();
            
            if (_gameStateMachine != null)
            {
                ((FreeFallGameStateMachine<SpinResponse>) _gameStateMachine).RespinRecovery.ParamedExited -= SendWinAmountMessage;
            }
        }

        protected override void SubscribeReels()
        {
            // This replaces the whole base reel group, so no Stop or Decelerate message is sent by
            // this sender.
            _gameStateMachine.MakeRequest.Entering += MakeRequestOnEntering;
        }

        protected override void SubscribeWinAmount()
        {
            _gameStateMachine.GiftSpin.ParamedExited    += SendWinAmountMessage;
            _gameStateMachine.FreeSpin.ParamedExited    += SendWinAmountMessage;
            _gameStateMachine.RegularSpin.ParamedExited += SendWinAmountMessage;
            _gameStateMachine.Stop.ParamedEntered       += SendWinAmountMessage;
        }

        protected override void UnSubscribeReels()
        {
            _gameStateMachine.MakeRequest.Entering -= MakeRequestOnEntering;
        }

        protected override void UnSubscribeWinAmount()
        {
            _gameStateMachine.GiftSpin.ParamedExited -= SendWinAmountMessage;
            _gameStateMachine.FreeSpin.ParamedExited -= SendWinAmountMessage;
            _gameStateMachine.RegularSpin.ParamedExited -= SendWinAmountMessage;
            _gameStateMachine.Stop.ParamedEntered -= SendWinAmountMessage;
        }

        private void SendWinAmountMessage(SpinResponse current, SpinResponse previous)
        {
            // Sends the collapsing win rather than WinAmount, together with FreeSpinsAmount.
            MachineEnvironment.EventAggregator.SendMessageAsync(new Events.SlotEvents.Win(current.CollapsingWinAmount, current.FreeSpinsAmount));
        }

        private void MakeRequestOnEntering() {
            MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();
        }
    }
}
