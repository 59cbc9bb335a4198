/*
 * Handles spins with the game state machine in view. Outside the FreeSpin and GiftSpin states, a
 * spin requires enough balance and deducts the total feature value from the coins before it
 * starts. Inside those states it costs nothing. Every spin that goes ahead is reported to
 * analytics and then started on the reels game.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;

using Slots.Common.Analytics;

namespace Plugin.Common.Slot.Components
{
    class GameStateMachineLogicComponentListener : SpinGameLogicComponentListener
    {
        public GameStateMachineLogicComponentListener(FooterComponent footerComponent)
            : base(footerComponent)
        {
        }

        protected override void DoSpin()
        {
            var currentStateId = _gameStateMachine.GetActiveState().Id;
            if (currentStateId != "FreeSpin" && currentStateId != "GiftSpin")
            {
                if (!IsBalanceEnough())
                {
                    return;
                }

                _gameSession.AddToCoinsFromSlot(-_gameFeatureManager.TotalFeatureValue);
            }

            Analytics.Instance.Spin(_gameFeatureManager.LinesCount, _gameFeatureManager.FeatureValue,
                _gameFeatureManager.TotalFeatureValue);
            _reelsGame.DoSpin();
        }
    }
}
