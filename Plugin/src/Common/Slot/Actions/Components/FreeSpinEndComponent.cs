using Evtero.Actions;

namespace Plugin.Common.Slot.Actions.Components
{
	/// <summary>
	/// The action run on entering EndOfFreeSpins. The end-of-free-spins popup itself is shown by
	/// PopupEventSenderComponent, which holds the state machine until the popup closes, so this
	/// action adds no second popup and finishes at once.
	/// </summary>
	internal static class FreeSpinEndComponent
	{
		public static AbstractIntervalAction AddPopupAction()
		{
			return new EmptyAction(0f);
		}
	}
}
