/*
 * Scatter pick popup for BeerFest that reveals the free-spin counts after a pick. OnButtonSelected
 * runs the base selection and fills the chosen button's result text. It then triggers the
 * instruction's anim event and waits for the chosen button's win state. Finally it shows the other
 * buttons' counts and dim states, pauses for a set time and calls Finished.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.ScatterGameSelector;
using Slots.Common.Utils;
using System;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestScatterPopup : AbstractScatterPopup
    {
        private const string TEXT_PATTERN = "result";

        private const string WIN_STATE = "win_{0}";

        private const string LOSE_STATE = "dim_{0}";

        private readonly SceneObject _instruction;

        public BeerFestScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, IContentManager contentManager, SceneBuilder builder, long totalBet, ScatterPopupConfigurationDto dto)
            : base(scatterGameRequest, contentManager, builder, totalBet, dto)
        {
            _instruction = Scene.BFSearch<SceneObject>("instruction");
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);

            var selected = _buttons[index];
            selected.BFSearch<TextSceneObject>(TEXT_PATTERN).Text = _gameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString();
            _instruction.PostStateMachineEvent("anim");
            // The state name includes the selected game's Id; for example, Id 2 posts win_2.
            await selected.PostStateMachineEventAsync(string.Format(WIN_STATE, _gameSelected.SelectedInfo.Id));

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i != index)
                {
                    var button = _buttons[i];
                    // ScatterInfos is indexed by button position, so it needs an entry for every
                    // button index.
                    button.BFSearch<TextSceneObject>(TEXT_PATTERN).Text = _gameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString();
                    // This call is not awaited, so all dim animations start together and the fixed
                    // wait below sets the pause.
                    button.PostStateMachineEvent(string.Format(LOSE_STATE, _gameSelected.ScatterInfos[i].Id));
                }
            }
            await GameTimer.Wait(SHOW_UNSELECTED_ITEM_DURATION);
            Finished(_gameSelected);
        }
    }
}
