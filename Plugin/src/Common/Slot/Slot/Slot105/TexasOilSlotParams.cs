/*
 * Registers icon 2 as the super symbol and as a wild, adds icons 11 through 19 as more wild
 * descriptors, sets icons 3 through 9 as LowIcons, and creates TexasOilIconEnumerator for icon
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot105
{
	class TexasOilSlotParams : SymbolIconsSlotParams
	{
		public TexasOilSlotParams()
		{
			SuperSymbols = new List<Symbol>() { new Symbol(TexasOilConstants.WILD_ICON_INDEX, 2, 1) };
			WildIcons = new List<IconDescr>(){new IconDescr(TexasOilConstants.WILD_ICON_INDEX, 2)};
			WildIcons.AddRange(Enumerable.Range(TexasOilConstants.FEATURED_WILD_ICON_INDEX - 8, 9).Select(i => new IconDescr(i, 1)));
			LowIcons = Enumerable.Range(3, 7).ToList();
			WildEnumerator = new BaseWildEnumerator(TexasOilConstants.WILD_ICON_INDEX);
		}

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new TexasOilIconEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
		}

	}
}
