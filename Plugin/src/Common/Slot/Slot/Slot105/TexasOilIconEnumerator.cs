/*
 * Maps icon indices above MAX_ORIGINAL_ICON_INDEX down by ICON_OFFSET before the base enumerator
 * receives win tapes or initial reels. For example, 19 becomes 11 and 11 becomes 3, while 10 and
 * below stay as they are. Only one subtraction is applied. The initial reel lists are changed in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot105
{
	internal class TexasOilIconEnumerator : SymbolEnumerator
	{
		public TexasOilIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null)
			: base(reelCount, lineCount, symbols, correctFunction, symbolReels) { }

		public override void SetWinTapes(int reel, IEnumerable<int> tapes)
		{
			var list = tapes.ToList();
			ChangeIcons(list);
			base.SetWinTapes(reel, list);
		}

		public override void SetInitialReels(List<List<int>> initialReels)
		{
			foreach (var reel in initialReels)
			{
				ChangeIcons(reel);
			}
			base.SetInitialReels(initialReels);
		}

		private void ChangeIcons(List<int> icons)
		{
			for (int i = 0; i < icons.Count; i++)
			{
				if (icons[i] > TexasOilConstants.MAX_ORIGINAL_ICON_INDEX)
					icons[i] -= TexasOilConstants.ICON_OFFSET;
			}
		}
	}
}
