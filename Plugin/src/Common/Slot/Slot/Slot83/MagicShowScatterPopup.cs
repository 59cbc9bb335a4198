/*
 * Scatter popup that, when a button is chosen, sends the button's Id to the "girl" scene object.
 * It plays the button's "win" state alongside the base selection handling, waits FINISH_DELAY on
 * the game timer, then reports the selected game through Finished.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.ScatterGameSelector;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowScatterPopup : AbstractScatterPopup
  {
    private Evtero.Scene.SceneObject _girl;
    private const int FINISH_DELAY = 1000;

    public MagicShowScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, IContentManager contentManager, SceneBuilder builder, long totalBet, ScatterPopupConfigurationDto initDto)
      : base(scatterGameRequest, contentManager, builder, totalBet, initDto)
    {
    }

    protected override void Initiliaze()
    {
      base.Initiliaze();
      // Found after base initialization. OnButtonSelected uses it without a null check.
      _girl = Scene.BFSearch<Evtero.Scene.SceneObject>("girl");
    }

    protected override async Task OnButtonSelected(int index)
    {
      var item = _buttons[index];

      _girl.PostStateMachineEvent(item.Id);

      // Both tasks start before anything is awaited, so the win state and the base handling run
      // together. The delay begins only after both have completed.
      var task1 = item.PostStateMachineEventAsync("win");
      var task2 = base.OnButtonSelected(index);
      await Task.WhenAll(task1, task2);

      await GameTimer.Wait(FINISH_DELAY);

      // _gameSelected is read only after the base handler's task has finished.
      Finished(_gameSelected);
    }
  }
}
