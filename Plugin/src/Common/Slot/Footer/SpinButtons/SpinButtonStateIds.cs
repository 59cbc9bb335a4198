using Evtero;

namespace Plugin.Common.Slot.Footer.SpinButtons
{
	/// <summary>
	/// The events the spin button's state machine takes for each look, one set per button mode
	/// (plain spin, auto-spin, active auto-spin, and both auto-spin modes during free spins).
	/// </summary>
	public class SpinButtonStateIds
	{
		public static readonly SpinButtonStateIds Default = new SpinButtonStateIds(string.Empty);
		public static readonly SpinButtonStateIds AutoSpin = new SpinButtonStateIds("autospin_");
		public static readonly SpinButtonStateIds ActiveAutoSpin = new SpinButtonStateIds("active_autospin_");
		public static readonly SpinButtonStateIds AutoSpinOnFreeSpins = new SpinButtonStateIds("freespins_autospin_");
		public static readonly SpinButtonStateIds ActiveAutoSpinOnFreeSpins = new SpinButtonStateIds("freespins_active_autospin_");

		public readonly FastString EnabledSpin;
		public readonly FastString DiabledSpin;
		public readonly FastString EnabledStop;
		public readonly FastString DisabledStop;

		private SpinButtonStateIds(string prefix)
		{
			EnabledSpin = new FastString(prefix + "enabled_spin");
			DiabledSpin = new FastString(prefix + "disabled_spin");
			EnabledStop = new FastString(prefix + "enabled_stop");
			DisabledStop = new FastString(prefix + "disabled_stop");
		}
	}
}
