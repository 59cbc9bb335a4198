/*
 * Slot parameters with four rows, where both dancer icons are super symbols of size 4 by 1 and
 * also wild icons.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeSlotParams : SymbolIconsSlotParams
    {
        public CabaretRougeSlotParams()
        {
            SlotRows = 4;
            SuperSymbols = new List<Symbol> {
                new Symbol(CabaretRougeConstants.ORDINARY_DANCER_INDEX, 4, 1),
                new Symbol(CabaretRougeConstants.FREE_SPINS_DANCER_INDEX, 4, 1)
            };
            WildIcons = new List<IconDescr> {
                new IconDescr(CabaretRougeConstants.ORDINARY_DANCER_INDEX, 4),
                new IconDescr(CabaretRougeConstants.FREE_SPINS_DANCER_INDEX, 4)
            };
            // Range(5, 7) yields seven values, 5 through 11.
            LowIcons = Enumerable.Range(5, 7).ToList();
        }

        /// <summary>
        /// The enumerator gets CorrectionFunc as the replacement function for dancer icons.
        /// </summary>
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new CabaretRougeEnumerator(
                SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
        }
    }
}
