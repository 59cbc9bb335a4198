/*
 * Lists plugin states, such as idle, spin, free spin, auto spin and respin.
 */
namespace Plugin.VideoSlot
{
	public enum VideoSlotPluginState
	{
		Idle,
		Spin,
		FreeSpin,
		None,
		AutoSpin,
		Init,
		Respin,
		Start
	}
}
