/*
 * Scatter game selector for BeerFest: it builds the BeerFest popup with item_{0} button names and
 * a 0.75 fade, passing the total feature value as the popup's bet. Load caches the game
 * environment and column count. PrepareSlot then uses them to stop every anticipator activator on
 * each reel, so Load must run first.
 */
using Plugin.Common.Slot.ScatterGameSelector;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestScatterGameSelectorComponent : ScatterGameSelectorComponent
    {
        private GameEnvironment _gameEnvironment;
        private int _slotColumns;

        protected override AbstractScatterPopup CreateScatterPopup()
        {
            var dto = new ScatterPopupConfigurationDto
            {
                ButtonNamePattern = "item_{0}",
                Fade = 0.75f
            };

            return new BeerFestScatterPopup(_scatterGameRequest, _contentManager, _builder, _gameFeatureManager.TotalFeatureValue, dto);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameEnvironment = context.GameEnvironment;
            _slotColumns = context.SlotParams.SlotColumns;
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
