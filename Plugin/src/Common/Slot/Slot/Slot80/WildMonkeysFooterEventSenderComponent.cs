/*
 * Sends the win message when the Stop state is entered, dividing out the response's random event
 * multiplier. Load keeps the game scene for the handler's free-spins check before base loading
 * runs. The subscribe and unsubscribe overrides pair up, so the replacement handler leaves
 * together with the base ones.
 */
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysFooterEventSenderComponent : FooterEventSenderComponent
    {
        private GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _gameScene;
        
        public override void Load(LoadContext context)
        {
            // The as cast leaves the field null when the game scene is not this generic type.
            _gameScene = context.GameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>;
            base.Load(context);
        }

        /// <summary>
        /// Replaces the base win handler so the multiplier rule is used in its place.
        /// </summary>
        protected override void SubscribeWinAmount()
        {
            base.SubscribeWinAmount();
            // Must follow base.SubscribeWinAmount, which is what adds SendWinMessage; in the other
            // order both handlers stay attached and each Stop sends two Win messages.
            _gameStateMachine.Stop.ParamedEntered -= SendWinMessage;

            _gameStateMachine.Stop.ParamedEntered += SendWinMessageWithRandomEventMultiplier;
        }

        protected override void UnSubscribeWinAmount()
        {
            base.UnSubscribeWinAmount();
            // The base call detaches only its own handlers, so this one is removed here.
            _gameStateMachine.Stop.ParamedEntered -= SendWinMessageWithRandomEventMultiplier;
        }

        void SendWinMessageWithRandomEventMultiplier(SpinResponse current, SpinResponse previous)
        {
            // Divides out the random multiplier, e.g. 500 with multiplier 5 shows 100; silly
            // monkey free spins without a multiplier show 0.
            var winAmount = current.RandomEventMultiplier > 0
                ? current.WinAmount / current.RandomEventMultiplier
                : current.freeSpinModeId == WildMonkeysConstants.SILLY_MONKEY_FREESPINS_ID && _gameScene.SlotStateListener.IsFreeSpins
                    ? 0
                    : current.WinAmount;
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(winAmount, current.FreeSpinsAmount));
        }
    }
}
