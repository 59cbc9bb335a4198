/*
 * Supplies the scatter game selector with a WildMonkeysScatterPopup whose buttons are named
 * "item_0", "item_1" and so on, with a fade of 0.8, passing the total feature value in the popup's
 * totalBet argument.
 */
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysScatterGameSelectorComponent : Plugin.Common.Slot.ScatterGameSelector.ScatterGameSelectorComponent
    {
        protected override Plugin.Common.Slot.ScatterGameSelector.AbstractScatterPopup CreateScatterPopup()
        {
            var dto = new Plugin.Common.Slot.ScatterGameSelector.ScatterPopupConfigurationDto
            {
                ButtonNamePattern = "item_{0}",
                Fade = .8f
            };

            return new WildMonkeysScatterPopup(_scatterGameRequest, _contentManager, _builder, _gameFeatureManager.TotalFeatureValue, dto);
        }
    }
}
