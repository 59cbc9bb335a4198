/*
 * Holds the game's reel parameters and passes them, with the base columns, rows, super symbols and
 * correction function, to each icon enumerator it creates.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodSlotParams : SymbolIconsSlotParams
	{
		public RobinHoodReelParams Parameters
		{
			get;
			private set;
		}

		public RobinHoodSlotParams(RobinHoodReelParams parameters)
		{
			Parameters = parameters;
		}

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new RobinHoodIconEnumerator(base.SlotColumns, base.SlotRows, base.SuperSymbols, CorrectionFunc, Parameters);
		}
	}
}
