/*
 * Slot settings for long icons: the line model comes from a provider given the expanded wilds,
 * icons are enumerated as long icons, and the reels are shifted by a number of symbol heights.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot
{
	internal class LongIconsSlotParams : DefaultGraphicsSlotParams
	{
		public List<int> ExpandedWilds;
		public int OffSet { get; set; }

		public override ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
		{
			_lineModelProvider = new Plugin.Common.Slot.Common.LineModel.LongIconsLineModelProvider(ExpandedWilds);
			return _lineModelProvider.Create(scene, contentManager, ResourceConvention);
		}

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new LongIconEnumerator(SlotColumns, SlotRows, LongIcons);
		}

		public override IReelsConfig CreateReelConfig(SceneObject so)
		{
			// The base must build a DefaultReelsConfig; otherwise the as-cast yields null and the
			// next line throws.
			var reelConfig = base.CreateReelConfig(so) as DefaultReelsConfig;
			// With a symbol height of 200 and OffSet 1 the offset is (0, -200).
			reelConfig.Offset = new Vector2D(0, -reelConfig.SymbolSize.Y * OffSet);
			return reelConfig;
		}
	}
}
