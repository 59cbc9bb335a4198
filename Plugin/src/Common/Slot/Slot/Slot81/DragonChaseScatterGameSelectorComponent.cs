/*
 * Makes the scatter selector show a DragonChaseScatterPopup. The popup is built with a default
 * configuration DTO, and the feature manager's total value is passed as the bet.
 */
using Plugin.Common.Slot.ScatterGameSelector;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseScatterGameSelectorComponent : ScatterGameSelectorComponent
	{
		protected override AbstractScatterPopup CreateScatterPopup()
		{
			var dto = new ScatterPopupConfigurationDto();
			return new DragonChaseScatterPopup(_scatterGameRequest, _contentManager, _builder, _gameFeatureManager.TotalFeatureValue, dto);
		}
	}
}
