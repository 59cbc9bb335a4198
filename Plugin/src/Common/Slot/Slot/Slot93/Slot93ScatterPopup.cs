/*
 * Scatter pick popup for Slot 93 that changes no text. After the base selection it waits for the
 * chosen button's win event and posts dim to every other button without waiting. It then pauses
 * for SHOW_UNSELECTED_ITEM_DURATION and reports the selected game through Finished.
 */
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using Plugin.Common.Slot.ScatterGameSelector;
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot93
{
    class Slot93ScatterPopup : AbstractScatterPopup
    {
        public Slot93ScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest,
            IContentManager contentManager, SceneBuilder builder, long totalBet, ScatterPopupConfigurationDto dto)
            : base(scatterGameRequest, contentManager, builder, totalBet, dto)
        {
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);

            await _buttons[index].PostStateMachineEventAsync("win");
            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i != index)
                {
                    // This call is not awaited, so all dim animations start at once.
                    _buttons[i].PostStateMachineEvent("dim");
                }
            }
            await GameTimer.Wait(SHOW_UNSELECTED_ITEM_DURATION);
            Finished(_gameSelected);
        }
    }
}
