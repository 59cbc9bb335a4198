/*
 * Scatter game selector for Slot 93: it builds a four-button popup from a fixed scene path and
 * hooks a recovery handler onto the free-fall state machine. Before the popup it stops
 * anticipation on all reels. Load caches the environment, column count and state machine, so it
 * must run before Subscribe and PrepareSlot.
 */
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.ScatterGameSelector;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot93
{
    class Slot93ScatterGameSelectorComponent : ScatterGameSelectorComponent
    {
        private int _slotColumns;
        private GameEnvironment _gameEnvironment;
        private FreeFallGameStateMachine<SpinResponse> _gStateMachine;

        protected override AbstractScatterPopup CreateScatterPopup()
        {
            var dto = new ScatterPopupConfigurationDto
            {
                ButtonCount = 4,
                ButtonNamePattern = "item_{0}",
                ScenePath = "slot/popups/scatter/scatter.object",
                Fade = 0.75f
            };

            return new Slot93ScatterPopup(_scatterGameRequest, _contentManager, _builder, _gameFeatureManager.TotalFeatureValue, dto);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameEnvironment = context.GameEnvironment;
            _slotColumns = context.SlotParams.SlotColumns;
            // Subscribe and Unsubscribe skip the handler when this is null.
            _gStateMachine = context.GameEnvironment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();

            if (_gStateMachine != null)
            {
                // Unsubscribe removes this same handler. Calling Subscribe twice without
                // Unsubscribe in between would attach the handler twice.
                _gStateMachine.RespinRecovery.ParamedEntered += CheckScatterRecovery;
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            if (_gStateMachine != null)
            {
                _gStateMachine.RespinRecovery.ParamedEntered -= CheckScatterRecovery;
            }
        }

        protected override void PrepareSlot()
        {
            foreach (IReelAnimationActivator activator in _gameEnvironment.AnticipatorActivator)
            {
                for (int reelIndex = 0; reelIndex < _slotColumns; reelIndex++)
                {
                    activator.Stop(reelIndex, 0, 0, 0);
                }
            }
        }
    }
}
