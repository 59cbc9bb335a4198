/*
 * Rewrites icon indexes above MAX_ORDINARY_ICON_INDEX (11) to a random index from 3 to 11 (Next
 * excludes 12). This happens before win tapes or initial reels reach the base enumerator.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseIconEnumerator : DefaultIconEnumerator
	{
		private readonly Random _random = new Random();

		public DragonChaseIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
		{
		}

		public override void SetWinTapes(int reel, IEnumerable<int> tapes)
		{
			// Copies the tapes into a list so entries can be replaced without touching the
			// caller's sequence.
			var list = new List<int>(tapes);
			for (int i = 0; i < list.Count; i++)
			{
				CorrectionIconIndexes(list, i);
			}
			base.SetWinTapes(reel, list);
		}

		private void CorrectionIconIndexes(IList<int> icons, int i)
		{
			if (icons[i] > DragonChaseConstats.MAX_ORDINARY_ICON_INDEX)
			{
				icons[i] = _random.Next(3, 12);
			}
		}

		/// <summary>
		/// Unlike SetWinTapes, this changes the caller's reel lists in place.
		/// </summary>
		public override void SetInitialReels(List<List<int>> initialReels)
		{
			foreach (var reel in initialReels)
			{
				for (int i = 0; i < reel.Count; i++)
				{
					CorrectionIconIndexes(reel, i);
				}
			}
			base.SetInitialReels(initialReels);
		}
	}
}
