using Slots.Common;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.FooterEvents;

namespace Plugin.Common.Slot.Footer.AutoSpin
{
	/// <summary>
	/// Opens the auto-spin panel on a long press of the spin button, and closes it when auto spins
	/// start or the spin button is pressed again.
	/// </summary>
	public class AutoSpinPanelController :
		IListener<LongSpinPressed>,
		IListener<SpinPressed>,
		IListener<Start>
	{
		private readonly AutoSpinPanelView _view;

		public AutoSpinPanelController(AutoSpinPanelView view)
		{
			_view = view;
		}

		public void Handle(LongSpinPressed message)
		{
			_view.Show();
		}

		public void Handle(SpinPressed message)
		{
			if (_view.IsShown)
			{
				_view.Hide();
			}
		}

		public void Handle(Start message)
		{
			_view.Hide();
		}
	}
}
