using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;

namespace Plugin.Common.Slot.Footer.AutoSpin
{
	public static class AutoSpinPanelViewHelper
	{
		/// <summary>
		/// Every button in the panel is a choice; its count is the number in its id ("spins25"),
		/// or else the number its label shows. Buttons with neither are not choices.
		/// </summary>
		public static AutoSpinPanelView CreateAutoSpinPanelView(SceneObject panel, IEventAggregator eventAggregator)
		{
			var counts = new Dictionary<AbstractButton, long>();
			foreach (var button in panel.FindByType<AbstractButton>())
			{
				long count;
				if (TryReadCount(button.Id.ToString(), out count) || TryReadCount(LabelOf(button), out count))
				{
					counts.Add(button, count);
				}
			}
			return new AutoSpinPanelView(panel, eventAggregator, counts);
		}

		private static string LabelOf(AbstractButton button)
		{
			var label = button.FindByType<TextSceneObject>().FirstOrDefault();
			return label != null ? label.Text : null;
		}

		private static bool TryReadCount(string text, out long count)
		{
			count = 0;
			if (text == null)
			{
				return false;
			}
			var digits = new string(text.Where(char.IsDigit).ToArray());
			return long.TryParse(digits, out count) && count > 0;
		}
	}
}
