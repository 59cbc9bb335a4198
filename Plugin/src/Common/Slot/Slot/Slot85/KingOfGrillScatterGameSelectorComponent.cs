/*
 * Supplies the King of Grill scatter popup. It builds a KingOfGrillGameSelectorPopup from the
 * scatter request, content manager, builder and total feature value, with the button name pattern
 * "grill_{0}".
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.ScatterGameSelector;

namespace Plugin.Common.Slot.Slot.Slot85
{
    internal class KingOfGrillScatterGameSelectorComponent : ScatterGameSelectorComponent
    {
        protected override AbstractScatterPopup CreateScatterPopup()
        {
            var configuration = new ScatterPopupConfigurationDto
            {
                ButtonNamePattern = "grill_{0}"

            };
            return new KingOfGrillGameSelectorPopup(_scatterGameRequest, _contentManager, _builder, 
                _gameFeatureManager.TotalFeatureValue, configuration);
        }
    }
}
