/*
 * Each button in the counts map is wired once to OnClicked, which hides the panel and sends an
 * auto-spin Start with that button's count. Show and Hide switch visibility and touch together.
 */
using System.Collections.Generic;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using static Plugin.Common.Slot.Events.AutoSpinEvents;

namespace Plugin.Common.Slot.Footer.AutoSpin
{
	/// <summary>
	/// The footer's panel of auto-spin choices: each button starts that many auto spins and closes
	/// the panel.
	/// </summary>
	public class AutoSpinPanelView
	{
		private readonly SceneObject _panel;
		private readonly IEventAggregator _eventAggregator;
		private readonly Dictionary<AbstractButton, long> _counts;

		public AutoSpinPanelView(SceneObject panel, IEventAggregator eventAggregator, Dictionary<AbstractButton, long> counts)
		{
			_panel = panel;
			_eventAggregator = eventAggregator;
			_counts = counts;
			foreach (var button in _counts.Keys)
			{
				// Each handler is bound to its own button.
				var pressed = button;
				pressed.Clicked += () => OnClicked(pressed);
			}
			// The panel starts hidden and untouchable.
			Hide();
		}

		public bool IsShown
		{
			get { return _panel.Visible; }
		}

		public void Show()
		{
			_panel.Visible = true;
			_panel.IsTouchable = true;
		}

		public void Hide()
		{
			_panel.Visible = false;
			_panel.IsTouchable = false;
		}

		private void OnClicked(AbstractButton button)
		{
			Hide();
			// The panel hides before the Start message goes out asynchronously.
			_eventAggregator.SendMessageAsync(new Start(_counts[button]));
		}
	}
}
