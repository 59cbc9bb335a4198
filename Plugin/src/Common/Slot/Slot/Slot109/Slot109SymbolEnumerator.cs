/*
 * A symbol enumerator that rewrites the initial reels before passing them to the base class. Every
 * cell holding symbol 2 or 14 is replaced in place with a random symbol id. Because the caller's
 * lists are changed directly, the caller sees the replaced symbols too.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot109
{
    public class Slot109SymbolEnumerator : SymbolEnumerator
    {
        public Slot109SymbolEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            RemoveZeusIcons(initialReels);
            base.SetInitialReels(initialReels);
        }

		private void RemoveZeusIcons(List<List<int>> initialReels)
		{
		    Random r = new Random();

		    int offsetMinVal = 6;
		    int offsetMaxVal = 13;

		    List<int> replaceIcons=new List<int> { 2, 14 };

		    for (int i = 0; i < initialReels.Count; i++)
		    {
		        for (int iInd = 0; iInd < initialReels[i].Count; iInd++)
		        {
		            if (replaceIcons.Contains(initialReels[i][iInd]))
                    {
                        // Random.Next excludes its upper bound, so each replacement is a value
                        // from 6 to 12.
                        initialReels[i][iInd] = r.Next(offsetMinVal, offsetMaxVal);
		            }
		        }
		    }
		}
    }
}
