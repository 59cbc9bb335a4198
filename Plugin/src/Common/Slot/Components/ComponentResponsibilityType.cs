/*
 * Four responsibility kinds for slot components, with Slot as zero and default.
 */
namespace Plugin.Common.Slot.Components
{
	public enum ComponentResponsibilityType
	{
		Slot,
		Feature,
		GameEnviroment,
		Resource
	}
}
