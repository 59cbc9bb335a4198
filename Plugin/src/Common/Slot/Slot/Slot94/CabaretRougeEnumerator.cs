/*
 * Symbol enumerator that replaces dancer icons on every reel except the last before the win tapes
 * reach the base class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeEnumerator : SymbolEnumerator
    {
        public CabaretRougeEnumerator(
            int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
        }

        /// <summary>
        /// Works on a copied list. For a reel whose index plus one differs from ReelCount, each 12
        /// or 13 is replaced by _correctFunction(reel); the last reel passes through unchanged.
        /// </summary>
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            var icons = tapes.ToList();
            if (ReelCount != reel + 1)
            {
                ChangeIcons(reel, icons);
            }
            base.SetWinTapes(reel, icons);
        }

        private void ChangeIcons(int reel, List<int> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] == CabaretRougeConstants.FREE_SPINS_DANCER_INDEX ||
                    icons[i] == CabaretRougeConstants.ORDINARY_DANCER_INDEX)
                {
                    icons[i] = _correctFunction(reel);
                }
            }
        }
    }
}
