using Evtero.SceneV2.Widgets;

namespace Plugin.Common.Slot.Footer.SpinButtons.MaxLines
{
	/// <summary>
	/// The max-lines (max bet) button of a footer. A footer built without max bet keeps it
	/// disabled.
	/// </summary>
	public class MaxLinesView
	{
		private readonly bool _maxBetEnabled;

		public MaxLinesView(Button button, bool maxBetEnabled)
		{
			Button = button;
			_maxBetEnabled = maxBetEnabled;
		}

		public Button Button { get; private set; }

		public void Enable(bool enable)
		{
			Plugin.Utils.EnableControl(Button, enable && _maxBetEnabled);
		}
	}
}
