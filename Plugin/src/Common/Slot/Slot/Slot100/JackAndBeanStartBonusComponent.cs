/*
 * Supplies the bonus state machine's start parameters: the start round is bonusChoosenRoom of the
 * current SpinResult, or of the game response's lastSpinResult when SpinResult is null, with line
 * count and bet taken from the feature manager.
 */
using Evtero.Content;
using Plugin.Common.Slot.Slot;
using Plugin.MiniGame;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanStartBonusComponent : Components.StateMachineStartBonusComponent
    {
        protected override StartParams GetStartParams(bool isRestored)
        {
            int button = (_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).bonusChoosenRoom;
            return new StartParams
            {
                IsRestored = isRestored,
                StartRound = button,
                LinesCount = _gameFeatureManager.LinesCount,
                Bet = _gameFeatureManager.Feature,
            };
        }
    }
}
