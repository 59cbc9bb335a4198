/*
 * Drives the scatter pick popup. After the base handles a pick, the chosen button shows its skin
 * and free-spin count and enters the win state. After a pause, each other button reveals its own
 * result in the dim state. After a second pause, the show button receives SHOW_STATE. GetSkin
 * picks the bonus, double free-spin or plain free-spin skin for each item.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.ScatterGameSelector;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseScatterPopup : AbstractScatterPopup
	{
		private const string SKINS_PATTERN = "win_mc";
		private const string TEXT_PATTERN = "win_text";

		private const string WIN_STATE = "win";
		private const string LOSE_STATE = "dim";

		private readonly SceneObject _showButton;

		public DragonChaseScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, IContentManager contentManager, SceneBuilder builder, long totalBet, ScatterPopupConfigurationDto dto)
			: base(scatterGameRequest, contentManager, builder, totalBet, dto)
		{
			// Found once by breadth-first search for "btn"; it is only shown after every result
			// has been revealed.
			_showButton = Scene.BFSearch<SceneObject>(new FastString("btn"));
		}

		protected override async Task OnButtonSelected(int index)
		{
			await base.OnButtonSelected(index);

			var button = _buttons[index];
			button.BFSearch<SceneObject>(new FastString(SKINS_PATTERN)).PostStateMachineEvent(GetSkin(_gameSelected.SelectedInfo));
			button.BFSearch<TextSceneObject>(new FastString(TEXT_PATTERN)).Text = _gameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString();
			button.PostStateMachineEvent(WIN_STATE);

			await GameTimer.Wait(SHOW_SELECTED_ITEM_DURATION);

			for (int i = 0; i < _buttons.Length; ++i)
			{
				if (i != index)
				{
					var btn = _buttons[i];
					// ScatterInfos is read by button position, so it needs at least as many
					// entries as _buttons.
					btn.BFSearch<SceneObject>(new FastString(SKINS_PATTERN)).PostStateMachineEvent(GetSkin(_gameSelected.ScatterInfos[i]));
					btn.BFSearch<TextSceneObject>(new FastString(TEXT_PATTERN)).Text = _gameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString();
					btn.PostStateMachineEvent(LOSE_STATE);
				}
			}

			await GameTimer.Wait(SHOW_UNSELECTED_ITEM_DURATION);
			_showButton.PostStateMachineEvent(SHOW_STATE);
		}

		private static string GetSkin(ScatterInfo info)
		{
			if (info.Bonus)
			{
				return "bonus";
			}

			// Bonus items skip the mode check. Otherwise a Double mode, derived from the item's id
			// and free-spin count, gives double_fs, and any other mode gives fs.
			var mode = DragonChaseUtils.Create().GetFreeSpinsMode(info.Id, info.FreeSpinCount);
			return mode == DragonsFreeSpinsMode.Double ? "double_fs" : "fs";
		}
	}
}
