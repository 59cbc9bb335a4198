/*
 * Slot parameters with a HighIcons list, which create a Slot109SymbolEnumerator from the grid
 * size, super symbols and correction function.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot109
{
	internal class Slot109SlotParameters : SymbolIconsSlotParams
	{
		public List<int> HighIcons = new List<int>();

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new Slot109SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
		}
	}
}
