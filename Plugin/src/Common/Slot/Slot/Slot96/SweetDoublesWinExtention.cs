/*
 * Maps a win state to the animation event name posted by SweetDoublesExtraWinComponent; None and
 * any other value give "default".
 */
namespace Plugin.Common.Slot.Slot.Slot96
{
	public static class SweetDoublesWinExtention
	{
		public static string GetName(this SweetDoublesWinState winState)
		{
			switch (winState)
			{
				case SweetDoublesWinState.Big:
					return "big";
				case SweetDoublesWinState.Mega:
					return "mega";
				case SweetDoublesWinState.Small:
					return "small";
			default:
					return "default";
			}
		}
	}
}
