/*
 * Internal card states, with None as the zero and default value.
 */
namespace Plugin.Common.Minigame
{
	internal enum CardState
	{
		None,
		Start,
		NotVisible,
		Restored
	}
}
