/*
 * Graphics parameters that install WildQueensIconEnumerator, with WildQueensHelper.CorrectionFunc
 * filling positions below the visible rows. They also shift the reel layout up by the height of
 * the tallest super symbol.
 */
using System.Linq;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using ReelsEngine;
using Evtero;
using Evtero.Actions;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensGraphicsSlotParams : DefaultGraphicsSlotParams
	{
		#region Public methods

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new WildQueensIconEnumerator(new DefaultIconEnumerator(SlotColumns, SlotRows), this, WildQueensHelper.CorrectionFunc);
		}

		#endregion Public methods

		#region Other public methods

		public override IReelsConfig CreateReelConfig(SceneObject so)
		{
			// Max throws on an empty SuperSymbols collection, so at least one super symbol must be
			// configured.
			int maxSuperHeight = SuperSymbols.Max(x => x.Height);
			var config = base.CreateReelConfig(so) as DefaultReelsConfig;
			if (config != null)
			{
				// The offset is the tallest super symbol's height in symbol units. With a symbol
				// height of 150 and a tallest super symbol of 3, the offset is (0, -450).
				config.Offset = new Vector2D(0, -config.SymbolSize.Y * maxSuperHeight);
			}
			return config;
		}
		#endregion Other public methods
	}
}
