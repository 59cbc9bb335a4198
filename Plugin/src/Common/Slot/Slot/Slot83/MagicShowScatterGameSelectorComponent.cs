/*
 * Gives the scatter game selector a MagicShowScatterPopup with two buttons named from the
 * "item_{0}" pattern and a 0.8 fade. The feature manager's total feature value is passed as the
 * popup's total bet.
 */
using Evtero.Content;
using Evtero.SceneV2;
using Plugin.Common.Slot.ScatterGameSelector;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowScatterGameSelectorComponent : ScatterGameSelectorComponent
  {
    protected override AbstractScatterPopup CreateScatterPopup()
    {
      var dto = new ScatterPopupConfigurationDto
      {
        ButtonCount = 2,
        ButtonNamePattern = "item_{0}",
        Fade = 0.8f
      };
      return new MagicShowScatterPopup(_scatterGameRequest, _contentManager, _builder, _gameFeatureManager.TotalFeatureValue, dto);
    }
  }
}
