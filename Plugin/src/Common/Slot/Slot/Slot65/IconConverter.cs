/*
 * Replaces every cell of the reel grid equal to the given ID with a random regular icon; a null
 * grid is left as it is.
 */
using System.Collections.Generic;
using System;

namespace Plugin.Common.Slot.Slot.Slot65
{
	static class IconConverter
	{
		private static Random _random = new Random();

		public static void ConvertIcons(List<List<int>> viewReels, int id)
		{
			if (viewReels == null)
			{
				return;
			}

			for (var i = 0; i < viewReels.Count; i++)
			{
				for (var j = 0; j < viewReels[i].Count; j++)
				{
					if (viewReels[i][j] == id)
					{
						// Random.Next excludes its upper bound, so the values run from 8 to 11.
						viewReels[i][j] = _random.Next(Slot65.MusketeerHelper.REGULAR_ICON_START_ID, Slot65.MusketeerHelper.REGULAR_ICON_END_ID);
					}
				}
			}
		}
	}
}
