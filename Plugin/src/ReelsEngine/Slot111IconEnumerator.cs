/*
 * Chooses the icon for a reel position. It takes a mapped win icon first, then a random mystery
 * symbol when one is set, and otherwise the spun strip row.
 */
using Evtero;
using System;

namespace ReelsEngine
{
	public class Slot111IconEnumerator : DefaultIconEnumerator
	{
		public int MisterySymbol { get; set; }
		private Random _rnd = new Random ();

		public Slot111IconEnumerator (int reelCount, int lineCount)
			: base (reelCount, lineCount)
		{
			MisterySymbol = -1;
		}

		public override int GetNext (int reelIndex, uint enumerationIndex)
		{
			if (spinedReels.Count == 0)
			{
				return 0;
			}

			int winIndex = -1;
			if (mappedWinIndex[reelIndex] != null)
			{
				winIndex = Array.FindIndex( mappedWinIndex[reelIndex], delegate(uint arg) { return arg == enumerationIndex; } );
			}

			if (winIndex != -1)
			{
				return winTapes[reelIndex] [winIndex];
			}
			if (MisterySymbol != -1)
			{
				int dice = _rnd.Next (0, 100);
				// Any mystery symbol other than 2 appears with a 50% chance on every reel; 2
				// appears only on reels after the first, with a 10% chance.
				bool commonChance = dice < 50 && MisterySymbol != 2;
				bool rareChance = dice < 10 && reelIndex > 0;
				if (commonChance || rareChance)
				{
					return MisterySymbol;
				}
			}

			// Rows repeat: with 3 rows, enumeration index 7 reads row 1.
			int lineIndex = (int)(enumerationIndex % spinedReels.Count);
			if (reelIndex < spinedReels[lineIndex].Count)
			{
				return spinedReels [lineIndex] [reelIndex];
			}

			return 0;
		}
	}
}
