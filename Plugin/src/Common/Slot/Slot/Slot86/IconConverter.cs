/*
 * Rewrites icon ids in place in a grid where each inner list is one reel's column of ids, and the
 * spin and start-game response providers call it after their base conversion. Every method returns
 * at once on a null grid.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot86
{
	internal static class IconConverter
	{
		private static Random _random = new Random();

		public static void ConvertIcons(List<List<int>> viewReels, int id)
		{
			if (viewReels == null)
			{
				return;
			}

			for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
			{
				for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
				{
					if (viewReels[reelIndex][lineIndex] == id)
					{
						// Random.Next excludes its upper bound, so each match independently gets
						// an id from 3 to 10.
						viewReels[reelIndex][lineIndex] = _random.Next(3, 11);
					}
				}
			}
		}

		public static void ConvertLowIconsToHigh(List<List<int>> viewReels)
		{
			if (viewReels == null)
			{
				return;
			}

			for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
			{
				for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
				{
					int iconId = viewReels[reelIndex][lineIndex];
					if (iconId >= 8 && iconId <= 11)
					{
						// Ids 8 to 11 become a random id from 3 to 6.
						viewReels[reelIndex][lineIndex] = _random.Next(3, 7);
					}
				}
			}
		}

		public static void ConvertTarzanIcons(List<List<int>> viewReels)
		{
			if (viewReels == null)
			{
				return;
			}

			// Runs only when every entry of reel 2 is 28, and then the 28s on reels 1 and 3 become
			// 31. It needs at least four reels.
			if (viewReels[2].FindAll(x => x == 28).Count == viewReels[2].Count)
			{
				for (int lineIndex = 0; lineIndex < viewReels[3].Count; lineIndex++)
				{
					if (viewReels[3][lineIndex] == 28)
					{
						viewReels[3][lineIndex] = 31;
					}
				}

				for (int lineIndex = 0; lineIndex < viewReels[1].Count; lineIndex++)
				{
					if (viewReels[1][lineIndex] == 28)
					{
						viewReels[1][lineIndex] = 31;
					}
				}
			}
		}
	}
}
