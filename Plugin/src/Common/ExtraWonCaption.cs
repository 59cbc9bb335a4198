/*
 * Lists extra win kinds, with None first as the default value, and the two fade directions.
 */
namespace Plugin.Common
{
	public enum ExtraWinType
	{
		None,
		BigWin,
		MegaWin,
		FiveOfKinde,
	}

	public enum Fade
	{
		In,
		Out
	}
}
