/*
 * Extends the popup event sender for the end-of-free-spins state. On entering that state, a
 * negative freeSpinModeId in the incoming response sets the state machine's CurrentResponse mode
 * to 0. GetFreeSpinsType then reads that mode as Ordinary instead of None.
 */
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestPopupEventSenderComponent : PopupEventSenderComponent
    {
        public override void Initialize()
        {
            base.Initialize();

            _gameStateMachine.EndOfFreeSpins.ParamedEntering += EndOfFreeSpinsOnParamedEntering;
        }

        private void EndOfFreeSpinsOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (current.freeSpinModeId < 0)
            {
                _gameStateMachine.EndOfFreeSpins.CurrentResponse.freeSpinModeId = 0; 
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // Covers the case where the state machine was never set.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.EndOfFreeSpins.ParamedEntering -= EndOfFreeSpinsOnParamedEntering;
            }
        }
    }
}
