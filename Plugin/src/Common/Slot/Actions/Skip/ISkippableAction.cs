/*
 * Contract for an action that can be cut short by calling Skip.
 */
namespace Plugin.Common.Slot.Actions.Skip
{
	public interface ISkippableAction
	{
		void Skip();
	}
}
